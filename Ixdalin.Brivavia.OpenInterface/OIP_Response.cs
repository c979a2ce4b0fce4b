/*
 * Response message with no fields of its own; the error-taking constructor just forwards the
 * OI_ERROR value to the base class.
 */
namespace Ixdalin.Brivavia.OpenInterface
{
    [ClassId( 0x44701Cu )]
    public class OIP_Response : OpenInterfaceResponseMessage
    {
        public OIP_Response()
            : base()
        {
        }
        public OIP_Response( OI_ERROR error )
            : base( error )
        {

        }
    }
}
