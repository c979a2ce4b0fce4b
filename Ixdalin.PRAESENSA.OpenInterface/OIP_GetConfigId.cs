/*
 * Request with no body beyond the base command fields.
 */
using Ixdalin.PRAESENSA.OpenInterface;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485168)]
    public class OIP_GetConfigId : OpenInterfaceCommandMessage
    {
      
    }
}
