using System;

namespace Ixdalin.LicenseServer.ConfigurationInterface
{
    // ReSharper disable once InvalidXmlDocComment
    /// <summary>
    /// side: com.devicemanager-webapp/src/js/adapters/authorizationAdapter.js
    /// </summary>
    [Flags]
    public enum WebAuthorizations
    {
        None = 0,
        ViewLicenses = 1 << 0,
        EditLicenses = 1 << 1,
        
        // Special cases make it easier on the web authorizationAdapter how the byte's parsed
        ViewAll = ViewLicenses,
        EditAll =  EditLicenses,
 
        /// <summary>
        /// All = ViewLicenses | EditLicenses = 1 | 2 = 3; a new permission needs the next free bit.
        /// </summary>
        All = ViewAll | EditAll
    }
}
