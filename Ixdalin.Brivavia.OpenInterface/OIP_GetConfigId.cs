/*
 * Parameterless command message whose content is only the inherited base fields.
 */
namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x447030u )]  // UID equals OIP_GET_CONFIG_ID
    public class OIP_GetConfigId : OpenInterfaceCommandMessage
    {        
        public OIP_GetConfigId()
        {
        }
    }
}
