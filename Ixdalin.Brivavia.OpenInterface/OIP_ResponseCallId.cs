/*
 * Response message that appends one UInt32 call id to the base response fields, which gives the 4
 * extra bytes in Size.
 */
using System.IO;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x44701Du )]
    public class OIP_ResponseCallId : OpenInterfaceResponseMessage
    {
        /// <summary>
        /// Holds 0xFFFFFFFF until the id constructor or Unmarshal assigns a value.
        /// </summary>
        private uint m_uCallId = 0xFFFFFFFFu;

        #region Accessor
        public uint CallId
        {
            get
            {
                return m_uCallId;
            }
        }
        #endregion

        public OIP_ResponseCallId()
        {

        }
        public OIP_ResponseCallId( uint id )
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

        public override void Marshal( BinaryWriter w )
        {
            base.Marshal( w );
            // Must follow base.Marshal, because Unmarshal reads the base fields before it reads
            // the id.
            w.Write( m_uCallId );
        }

        public override void Unmarshal( BinaryReader r )
        {
            base.Unmarshal( r );
            m_uCallId = r.ReadUInt32();
        }
    }
}
