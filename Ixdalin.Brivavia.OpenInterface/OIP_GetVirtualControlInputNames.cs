/*
 * Command message without a body of its own; every byte it sends comes from the base class.
 */
namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x447043u )]                      // UID equals OIP_GET_VCI_NAMES
    public class OIP_GetVirtualControlInputNames : OpenInterfaceCommandMessage
    {
        public OIP_GetVirtualControlInputNames()
        {
        }
    }
}
