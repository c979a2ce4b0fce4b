/*
 * Carries nothing beyond the fields of the base command message.
 */
namespace Ixdalin.Brivavia.OpenInterface
{
[ClassId( 0x447047u )]  // UID equals OIP_GET_CONNECTED_UNITS
    public class OIP_GetConnectedUnits : OpenInterfaceCommandMessage
    {
        public OIP_GetConnectedUnits()
        {
        }
    }
}
