/*
 * Response message that adds one UInt32 error position after the base response fields, so Size
 * grows by 4.
 */
using System.IO;

namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x447020u )]
    public class OIP_ProtocolError : OpenInterfaceResponseMessage
    {
        /// <summary>
        /// Stays 0xFFFFFFFF when the message is built with the parameterless constructor and has
        /// not yet been unmarshalled.
        /// </summary>
        private uint m_errorPosition = 0xFFFFFFFFu;
        #region Accessors
        public uint ErrorPosition
        {
            get
            {
                return m_errorPosition;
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
        public OIP_ProtocolError()
        {

        }
        public OIP_ProtocolError( uint errPos )
        {
            m_errorPosition = errPos;
        }
        public override void Marshal( BinaryWriter w )
        {
            base.Marshal( w );
            // Written last, after base.Marshal, and Unmarshal reads it from the same position.
            w.Write( m_errorPosition );
        }

        public override void Unmarshal( BinaryReader r )
        {
            base.Unmarshal( r );
            m_errorPosition = r.ReadUInt32();
        }


    }
}
