namespace Ixdalin.CalnoTor.Utilities.Controllers
{
    using System;
    using System.Linq;
    using Microsoft.Extensions.Logging;

    /// <summary>
    /// Provides authorization support via the HTTP <code>Authorization</code> header.
    /// </summary>
    /// <typeparam name="TAuthorizations">The type of the enum to use for all the supported authorization flags.
    /// The enum members should have flag values ordered from 2^0 to 2^63 (using the leftshift operator: 1L 
    /// [long data type] and the shift values 0 to 63).
    /// </typeparam>
    public abstract class AuthorizedController<TAuthorizations> : DiagnosticsController
        where TAuthorizations : Enum
    {
        /// <summary>
        /// In the derived <code>AuthorizedController</code> this method parses individual member names
        /// into the enum <code>TAuthorizations</code>. A typical use cases would be parsing permissions.
        /// </summary>
        /// <param name="scope">Member name of enum <code>TAuthorizations</code></param>
        /// <returns>Flags marked in the enum <code>TAuthorizations</code></returns>
        protected abstract TAuthorizations ParseAuthorizationScope(string scope);

        /// <summary>
        /// Supplies the value that stands for all authorizations. It is handed to the parser
        /// together with ParseAuthorizationScope.
        /// </summary>
        protected abstract TAuthorizations GetAllAuthorizationsValue();

        /// <summary>
        /// Parse the HTTP <code>Authorization</code> header and return the contents as enum <code>TAuthorizations</code>
        /// where all <code>OR</code>'d member names specified in the "scope" value of the header are present,
        /// i.e. marked by their flag values.
        /// </summary>
        /// <param name="userLoggedIn">Outputs true if the access token returned is for a UPN user, false otherwise</param>
        /// <returns>UPN or application authorizations found in the <code>Authorization</code> header</returns>
        protected TAuthorizations GetAuthorizations(out bool userLoggedIn)
        {
            return AuthorizationParser.ParseWebAuthorizations<TAuthorizations>(
                Logger,
                HttpContext.Request.Headers.Authorization,
                ParseAuthorizationScope,
                GetAllAuthorizationsValue,
                out userLoggedIn);
        }

        /// <summary>
        /// Checks if the caller permissions contain any of a set of target permissions.
        /// </summary>
        /// <param name="allowedAuthorizations">The set of permissions to compare with</param>
        /// <returns>true if the caller permissions contain at least one of the allowed permissions</returns>
        protected bool IsAuthorized(params TAuthorizations[] allowedAuthorizations)
        {
            // The Authorization header is parsed again on every call. Whether a user is logged in
            // is ignored here.
            TAuthorizations webAuthorizations = GetAuthorizations(out _);
            bool isAuthorized = false;
            // An empty allowedAuthorizations array leaves isAuthorized false, so the call returns
            // false and sets 403. A zero-valued member always matches, because HasFlag with no
            // bits set returns true.
            foreach (TAuthorizations authorization in allowedAuthorizations)
            {
                // After the first match the short-circuit skips HasFlag, but the loop still runs
                // to the end.
                isAuthorized = isAuthorized || webAuthorizations.HasFlag(authorization);
            }

            Logger?.LogDebug(
                "webAuthorizations = [{0}], allowedAuthorizations = [{1}], isAuthorized = {2}",
                webAuthorizations,
                string.Join(", ", allowedAuthorizations.Select(a => a.ToString())),
                isAuthorized);
            if (!isAuthorized)
            {
                // Only the status code is set here. Callers must stop on false themselves.
                HttpContext.Response.StatusCode = 403;
            }

            return isAuthorized;
        }
    }
}
