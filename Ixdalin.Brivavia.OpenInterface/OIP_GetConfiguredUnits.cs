/*
 * Command message with no added state, so its serialization is entirely inherited.
 */
namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x447046u )]  // UID equals OIP_GET_CONFIGURED_UNITS
    public class OIP_GetConfiguredUnits : OpenInterfaceCommandMessage
    {
        public OIP_GetConfiguredUnits()
        {
        }
    }
}
