/*
 * Payload-free command: it adds no fields, so base serialization applies unchanged.
 */
using Ixdalin.PRAESENSA.OpenInterface;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485176)]
    public class OIP_CancelAll : OpenInterfaceCommandMessage
    {
      
    }
}
