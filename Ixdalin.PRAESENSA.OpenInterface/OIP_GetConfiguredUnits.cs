/*
 * Command without payload fields. Its empty constructor adds nothing, so base serialization
 * applies as is.
 */
using Ixdalin.PRAESENSA.OpenInterface;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    [ClassId(4485190)]
    public class OIP_GetConfiguredUnits : OpenInterfaceCommandMessage
    {
        public OIP_GetConfiguredUnits()
        { 
	       
		
        }
    }
}
