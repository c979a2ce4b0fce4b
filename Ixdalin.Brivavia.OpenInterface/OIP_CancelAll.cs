/*
 * Command message with no fields of its own beyond its base class.
 */
namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId(0x447038u)]    // UID equals OIP_CANCEL_ALL
    public class OIP_CancelAll : OpenInterfaceCommandMessage
    {
        public OIP_CancelAll()
        {

        }
    }
}
