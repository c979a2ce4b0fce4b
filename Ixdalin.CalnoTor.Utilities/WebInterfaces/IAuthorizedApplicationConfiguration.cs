namespace Ixdalin.CalnoTor.Utilities.WebInterfaces
{
    using Ixdalin.CalnoTor.Utilities.Json;

    /// <summary>
    /// Web API of an application that grants its functions by the authorization scopes of the caller.
    /// </summary>
    public interface IAuthorizedApplicationConfiguration
    {
        /// <summary>
        /// Gets the authorizations of the caller.
        /// </summary>
        Authorizations? GetAuthorizations();
    }
}
