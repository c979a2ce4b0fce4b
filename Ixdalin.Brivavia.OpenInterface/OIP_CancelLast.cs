/*
 * Command message that adds no fields, so what it sends is only the inherited base message.
 */
namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x447039u )]      // UID equals OIP_CANCEL_LAST     
    public class OIP_CancelLast : OpenInterfaceCommandMessage
    {
        public OIP_CancelLast()
        {

        }
    }
}
