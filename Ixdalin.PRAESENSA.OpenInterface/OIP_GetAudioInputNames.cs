/*
 * Request without payload; it inherits header serialization from OpenInterfaceCommandMessage
 * unchanged.
 */
using Ixdalin.PRAESENSA.OpenInterface;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485166)]
    public class OIP_GetAudioInputNames : OpenInterfaceCommandMessage
    {
      
    }
}
