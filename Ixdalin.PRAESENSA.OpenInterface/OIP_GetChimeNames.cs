/*
 * Adds no fields, so only the inherited command serialization is used.
 */
using Ixdalin.PRAESENSA.OpenInterface;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485165)]
    public class OIP_GetChimeNames : OpenInterfaceCommandMessage
    {
      
    }
}
