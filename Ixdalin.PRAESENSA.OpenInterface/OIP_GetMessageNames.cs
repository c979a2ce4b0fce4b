/*
 * Payload-free request that relies only on the inherited serialization.
 */
using Ixdalin.PRAESENSA.OpenInterface;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485164)]
    public class OIP_GetMessageNames : OpenInterfaceCommandMessage
    {
      
    }
}
