/*
 * Event type codes; LicensesChanged is 0 and is compared against incoming event types.
 */
namespace Ixdalin.LicenseServer.ConfigurationInterface.ServerSentEvents
{
    internal enum ServerEventType
    {
        LicensesChanged
    }
}
