/*
 * Request with no body; base serialization is unchanged.
 */
using Ixdalin.PRAESENSA.OpenInterface;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485163)]
    public class OIP_GetZoneGroupNames : OpenInterfaceCommandMessage
    {
      
    }
}
