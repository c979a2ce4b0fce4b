/*
 * Declares two string conversions, Wrap and Unwrap, for implementations to supply.
 */
namespace Ixdalin.System2SystemAdapter.S2SInterfaces
{
    public interface IKeyWrapper
    {
        string Wrap(string unsafeText);

        string Unwrap(string safeText);
    }
}
