/*
 * Joins the base server link with the user configuration contract and adds events for user changes
 * that the server pushes.
 */
using Ixdalin.CalnoTor.Utilities.ApplicationProxies;
using Ixdalin.CalnoTor.Utilities.WebInterfaces;

namespace Ixdalin.MosquittoAdmin.ConfigurationInterface;

public interface IServerCommunication : IBaseServerCommunication, IMosquittoAdminConfiguration
{
    event EventHandler<UserConfigurationEventArgs> UserAdded;
    event EventHandler<UserConfigurationEventArgs> UserChanged;
    event EventHandler<EntityIdEventArgs> UserDeleted;
    event EventHandler<LockEventArgs> UserLocked;
    event EventHandler<EntityIdEventArgs> UserUnlocked;
}
