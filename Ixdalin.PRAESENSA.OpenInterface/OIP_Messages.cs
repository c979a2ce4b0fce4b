/*
 * Response and error messages, each derived from OpenInterfaceResponseMessage. Each class adds at
 * most one value after the base fields: a call id, a release or version string, an event id, an
 * error position, a configuration id, a names string or a units string. OIP_Response adds nothing
 * and instead passes an OI_ERROR to the base constructor. In every class, Marshal writes the base
 * part first and Unmarshal reads in the same order. Size adds 4 for a uint, or 4 plus the
 * StringLength for a string.
 */
using System;
using System.IO;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    #region OIP Response Messages

    [ClassId(4485148)]
    public class OIP_Response : OpenInterfaceResponseMessage
    {
        public OIP_Response()
        {
        }

        /// <summary>
        /// Only this class forwards an error code to the base constructor. The other responses here
        /// implicitly call the parameterless base constructor.
        /// </summary>
        public OIP_Response(OI_ERROR error) : base(error) { }
    }

    [ClassId(4485149)]
    public class OIP_ResponseCallId : OpenInterfaceResponseMessage
    {
        /// <summary>
        /// The parameterless constructor leaves this default in place, so a response built that way
        /// sends it on the wire.
        /// </summary>
        private uint m_uCallId = 0xffffffff; // Max uint
        public uint CallId
        {
            get { return m_uCallId; }
        }
        public OIP_ResponseCallId()
        {
        }
        public OIP_ResponseCallId(uint id)
        {
            m_uCallId = id;
        }


        public override int Size
        {
            get
            {
                return base.Size + 4;
            }
        }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_uCallId);
        }

        /// <summary>
        /// Reads the call id after the base part, mirroring Marshal. If the stream ends first,
        /// ReadUInt32 throws EndOfStreamException.
        /// </summary>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_uCallId = r.ReadUInt32();
        }
    }

    [ClassId(4485150)]
    public class OIP_ResponseGetNcoVersion : OpenInterfaceResponseMessage
    {

        private String m_sRelease = String.Empty;
        public OIP_ResponseGetNcoVersion()
        { }

        public OIP_ResponseGetNcoVersion(String release)
        {
            m_sRelease = release;
        }

        public String Release { get { return m_sRelease; } }

        /// <summary>
        /// The release string's StringLength plus 4 for its length prefix. For example, a
        /// StringLength of 9 gives base.Size + 13.
        /// </summary>
        public override int Size { get { return base.Size + OpenInterfaceMessage.StringLength(m_sRelease) + 4; } }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            OpenInterfaceMessage.WriteString(w, m_sRelease);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sRelease = OpenInterfaceMessage.ReadString(r);
        }
    }

    [ClassId(4485151)]
    public class OIP_ResponseReportFault : OpenInterfaceResponseMessage
    {

        /// <summary>
        /// Zero until the constructor or Unmarshal sets it.
        /// </summary>
        private uint m_eventId;
        public OIP_ResponseReportFault()
        {
        }
        public OIP_ResponseReportFault(uint eventId)
        {
            m_eventId = eventId;
        }
        public uint EventId { get { return m_eventId; } }

        public override int Size { get { return base.Size + 4; } }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_eventId);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_eventId = r.ReadUInt32();
        }
    }

    #endregion

    #region OIP Error Messages

    [ClassId(4485152)]
    public class OIP_ProtocolError : OpenInterfaceResponseMessage
    {
        /// <summary>
        /// Defaults to the largest uint value when no position is supplied, and is sent as 4 bytes
        /// after the base part.
        /// </summary>
        private uint m_errorPosition = 0xffffffff;

        public OIP_ProtocolError()
        {
        }

        public OIP_ProtocolError(uint errPos)
        {
            m_errorPosition = errPos;
        }

        public uint ErrorPosition
        {
            get { return m_errorPosition; }
        }

        public override int Size
        {
            get
            {
                return base.Size + 4;
            }
        }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_errorPosition);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_errorPosition = r.ReadUInt32();
        }
    }
    #endregion

    #region OIP Set Messages

    [ClassId(4485170)]
    public class OIP_ResponseGetConfigId : OpenInterfaceResponseMessage
    {
        /// <summary>
        /// Kept at this default when the parameterless constructor is used and no Unmarshal
        /// follows.
        /// </summary>
        private uint m_uConfigId = 0xffffffff; // Max uint
        public uint ConfigurationId
        {
            get { return m_uConfigId; }
        }
        public OIP_ResponseGetConfigId()
        {
        }
        public OIP_ResponseGetConfigId(uint configId)
        {
            m_uConfigId = configId;
        }


        public override int Size
        {
            get
            {
                return base.Size + 4;
            }
        }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_uConfigId);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_uConfigId = r.ReadUInt32();
        }
    }

    [ClassId(4485171)]
    public class OIP_ResponseNames : OpenInterfaceResponseMessage
    {
        /// <summary>
        /// Holds all the names as one string; a single WriteString call sends it.
        /// </summary>
        private String m_sNames = string.Empty;
        public OIP_ResponseNames()
        {
        }

        public OIP_ResponseNames(String sNames)
        {
            m_sNames = sNames;
        }
        public String Names { get { return m_sNames; } }

        /// <summary>
        /// 4 prefix bytes plus the StringLength of the names string. For example, a length of 30
        /// gives base.Size + 34.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sNames); } }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            OpenInterfaceMessage.WriteString(w, m_sNames);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sNames = OpenInterfaceMessage.ReadString(r);
        }
    }

    [ClassId(4485192)]
    public class OIP_ResponseUnits : OpenInterfaceResponseMessage
    {
        private String m_sUnits = string.Empty;
        public OIP_ResponseUnits()
        {
        }

        public OIP_ResponseUnits(String sUnits)
        {
            m_sUnits = sUnits;
        }
        public String Units { get { return m_sUnits; } }

        /// <summary>
        /// Same layout as OIP_ResponseNames: one length-prefixed string after the base part. For
        /// example, a StringLength of 20 gives base.Size + 24.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sUnits); } }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            OpenInterfaceMessage.WriteString(w, m_sUnits);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sUnits = OpenInterfaceMessage.ReadString(r);
        }
    }

    [ClassId(4485195)]
    public class OIP_ResponseGetProtocolVersion : OpenInterfaceResponseMessage
    {
        private String m_sVersion = String.Empty;
        public OIP_ResponseGetProtocolVersion()
        {
            
        }

        public OIP_ResponseGetProtocolVersion(String version)
        {
            m_sVersion = version;
        }

        public String Version { get { return m_sVersion; } }

        /// <summary>
        /// The prefix plus the string length, arranged as in OIP_ResponseGetNcoVersion.
        /// </summary>
        public override int Size { get { return base.Size + OpenInterfaceMessage.StringLength(m_sVersion) + 4; } }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            OpenInterfaceMessage.WriteString(w, m_sVersion);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sVersion = OpenInterfaceMessage.ReadString(r);
        }
    }
    #endregion

}
