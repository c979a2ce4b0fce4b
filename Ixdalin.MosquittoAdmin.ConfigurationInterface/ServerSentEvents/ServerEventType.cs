/*
 * Event type codes sent on the wire. Their implicit values run from 0 to 4, so the order of
 * members matters.
 */
namespace Ixdalin.MosquittoAdmin.ConfigurationInterface.ServerSentEvents;

internal enum ServerEventType
{
    UserAdded,
    UserChanged,
    UserDeleted,
    UserLocked,
    UserUnlocked
}
