/*
 * Response message holding one UInt32 configuration id, written after the base response fields and
 * counted as 4 bytes in Size.
 */
using System.IO;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x447032u )]
    public class OIP_ResponseGetConfigId : OpenInterfaceResponseMessage
    {
        /// <summary>
        /// Holds 0xFFFFFFFF when the message is constructed without an id and before Unmarshal
        /// runs.
        /// </summary>
        private uint m_uConfigId = 0xFFFFFFFFu;

        #region Accessor
        public uint ConfigurationId
        {
            get
            {
                return m_uConfigId;
            }
        }
        #endregion

        public OIP_ResponseGetConfigId()
        {

        }
        public OIP_ResponseGetConfigId( uint configId )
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

        public override void Marshal( BinaryWriter w )
        {
            base.Marshal( w );
            w.Write( m_uConfigId );
        }

        public override void Unmarshal( BinaryReader r )
        {
            base.Unmarshal( r );
            // Read right after the base fields, which is the position Marshal writes it to.
            m_uConfigId = r.ReadUInt32();
        }
    }
}
