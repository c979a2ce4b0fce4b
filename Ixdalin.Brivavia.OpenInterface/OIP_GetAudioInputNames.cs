/*
 * Request with no fields beyond the base command message, so it adds nothing to Size or to the
 * wire.
 */
namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x44702Eu )]  // UID equals OIP_GET_AUDIO_INPUT_NAMES
    public class OIP_GetAudioInputNames : OpenInterfaceCommandMessage
    {
        public OIP_GetAudioInputNames()
        {
        }
    }
}
