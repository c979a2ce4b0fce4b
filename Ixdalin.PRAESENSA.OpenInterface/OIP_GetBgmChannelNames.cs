/*
 * Payload-free request; base Size, Marshal and Unmarshal apply as is.
 */
using Ixdalin.PRAESENSA.OpenInterface;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485167)]
    public class OIP_GetBgmChannelNames : OpenInterfaceCommandMessage
    {
      
    }
}
