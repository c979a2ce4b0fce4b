/*
 * Response message that adds one UInt32 event id after the base response fields, so Size adds 4.
 */
using System.IO;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x44701Fu )]
    public class OIP_ResponseReportFault : OpenInterfaceResponseMessage
    {
        /// <summary>
        /// Zero until the event id constructor or Unmarshal sets it.
        /// </summary>
        private uint m_eventId;
        #region Accessors
        public uint EventId
        {
            get
            {
                return m_eventId;
            }
        }
        #endregion
        public override int Size
        {
            get
            {
                return base.Size + 4;
            }
        }
        public OIP_ResponseReportFault()
        {

        }
        public OIP_ResponseReportFault( uint eventId )
        {
            m_eventId = eventId;
        }
        public override void Marshal( BinaryWriter w )
        {
            base.Marshal( w );
            // Written immediately after the base fields, which is the same place Unmarshal reads
            // it from.
            w.Write( m_eventId );
        }

        public override void Unmarshal( BinaryReader r )
        {
            base.Unmarshal( r );
            m_eventId = r.ReadUInt32();
        }
    }
}
