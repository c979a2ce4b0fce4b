/*
 * Command without fields of its own; it relies entirely on inherited serialization.
 */
using Ixdalin.PRAESENSA.OpenInterface;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485177)]
    public class OIP_CancelLast : OpenInterfaceCommandMessage
    {
      
    }
}
