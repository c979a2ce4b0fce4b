/*
 * Request with no fields of its own beyond the base command.
 */
namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485194)]
    public class OIP_GetProtocolVersion : OpenInterfaceCommandMessage
    {
        public OIP_GetProtocolVersion()
        {
            
        }
    }
}
