using System;
using System.IO;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    /// <summary>
    /// Message class for OpenInterface notify message for diagnostic event change.
    /// </summary>
    [ClassId((uint)TOIClassId.OIPID_NOTIFY_DIAG_EVENT)]
    public class OIP_NotifyDiagEvent : OpenInterfaceNotifyMessage
    {
        private TOIActionType m_actionType = TOIActionType.OIACT_ACKNOWLEDGED;
        /// <summary>
        /// This is null until a constructor or Unmarshal sets it. Size and Marshal both use it, so
        /// it must be set before either is called.
        /// </summary>
        private DiagEvent m_diagEvent = null;

        /// <summary>
        /// Property for Action. Defined in TOIActionType.
        /// </summary>
        public TOIActionType Action
        {
            get
            {
                return m_actionType;
            }
        }

        /// <summary>
        /// Property for DiagEvent. Defined in DiagEvent.
        /// </summary>
        public DiagEvent DiagEvent
        {
            get
            {
                return m_diagEvent;
            }
        }

        /// <inheritdoc />
        public override Int32 Size
        {
            get
            {
                // The nested event's Size already covers its own class id and length fields, so
                // nothing extra is added for them here.
                return base.Size +
                                4 +  // m_actionType
                                m_diagEvent.Size; // m_diagEvent (Size includes unique class id and length field)
            }
        }


        /// <summary>
        /// The Default constructor.
        /// </summary>
        public OIP_NotifyDiagEvent() { }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="action">Defined in TOIActionType.</param>
        /// <param name="diagEvent">Defined in DiagEvent.</param>
        public OIP_NotifyDiagEvent (TOIActionType action, DiagEvent diagEvent)
        {
            m_actionType = action;
            m_diagEvent = diagEvent;
        }

        /// <inheritdoc />
        public override void Marshal (BinaryWriter w)
        {
            base.Marshal(w);
            w.Write((Int32)m_actionType);
            // The nested event writes its own class id and length header, which Unmarshal reads
            // back explicitly.
            m_diagEvent.Marshal(w);

        }

        /// <inheritdoc />
        public override void Unmarshal (BinaryReader r)
        {
            base.Unmarshal(r);
            m_actionType = (TOIActionType)r.ReadInt32();
            // The class id and length are read here and handed to the marshaller, which builds the
            // nested object from the rest of the stream.
            UInt32 classId = r.ReadUInt32();        // Unique class id
            UInt32 expectedLength = r.ReadUInt32(); // Length of the serialized data.
            // The as cast gives null when the resulting object is not a DiagEvent.
            m_diagEvent = OpenInterfaceClassMarshaller.GetMessage(classId, expectedLength, r) as DiagEvent;
        }
    }
}
