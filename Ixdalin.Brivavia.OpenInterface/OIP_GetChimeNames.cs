/*
 * Command message without fields of its own, so marshalling and size are inherited unchanged.
 */
namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x44702Du )]  // UID equals OIP_GET_CHIME_NAMES
    public class OIP_GetChimeNames : OpenInterfaceCommandMessage
    {      
        public OIP_GetChimeNames()
        {
        }
    }
}
