/*
 * Command with no payload. Its empty constructor leaves base serialization to do all the work.
 */
using Ixdalin.PRAESENSA.OpenInterface;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485187)]
    public class OIP_GetVirtualControlInputNames : OpenInterfaceCommandMessage
    {
        public OIP_GetVirtualControlInputNames()
        { 
	       
		
        }
    }
}
