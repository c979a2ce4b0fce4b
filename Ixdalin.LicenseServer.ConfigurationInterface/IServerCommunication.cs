/*
 * Internal contract that joins the configuration operations and base server communication with a
 * LicensesChanged notification.
 */
using Ixdalin.CalnoTor.Utilities.WebInterfaces;
using System;

namespace Ixdalin.LicenseServer.ConfigurationInterface
{
    internal interface IServerCommunication : ILicenseServerConfiguration, IBaseServerCommunication
    {
        event EventHandler<EventArgs> LicensesChanged;
    }
}
