/*
 * Field-less command. The empty constructor does nothing, and the inherited serialization covers
 * the whole message.
 */
using Ixdalin.PRAESENSA.OpenInterface;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485191)]
    public class OIP_GetConnectedUnits : OpenInterfaceCommandMessage
    {
        public OIP_GetConnectedUnits()
        { 
	       
		
        }
    }
}
