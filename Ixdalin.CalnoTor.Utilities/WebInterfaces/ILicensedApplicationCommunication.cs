namespace Ixdalin.CalnoTor.Utilities.WebInterfaces
{
    using System;

    /// <summary>
    /// Events of a licensed application.
    /// </summary>
    /// <typeparam name="TLicense">The type that describes a license</typeparam>
    public interface ILicensedApplicationCommunication<TLicense>
    {
        /// <summary>
        /// Raised when the licenses of the application changed.
        /// </summary>
        event EventHandler<EventArgs>? LicensesChanged;
    }
}
