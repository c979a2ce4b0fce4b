/*
 * Adds no fields to the base command message; its whole payload is what the base class writes.
 */
namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x44702Fu )]  // UID equals OIP_GET_BGM_CHANNEL_NAMES
    public class OIP_GetBGMChannelNames : OpenInterfaceCommandMessage
    {
        public OIP_GetBGMChannelNames()
        {
        }
    }
}
