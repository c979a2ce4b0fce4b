/*
 * Service contract for managing broker users by integer id: listing, reading, adding, changing,
 * deleting, locking and unlocking them. Every call that changes an existing user also takes a
 * connectionId, while AddUser takes only the new configuration.
 */
using System.ServiceModel;
using Ixdalin.CalnoTor.Utilities.WebInterfaces;
using Ixdalin.MosquittoAdmin.ConfigurationInterface.SystemProperties;

namespace Ixdalin.MosquittoAdmin.ConfigurationInterface;

[ServiceContract]
public interface IMosquittoAdminConfiguration : IAuthorizedApplicationConfiguration
{
    /// <summary>
    /// Returns ids only; the details of each user come from GetUserConfiguration.
    /// </summary>
    [OperationContract]
    IList<int> GetUsers();

    [OperationContract]
    UserConfiguration GetUserConfiguration(int userId);

    [OperationContract]
    ConfigurationResult SetUserConfiguration(string connectionId, int userId, UserConfiguration configuration);

    [OperationContract]
    ConfigurationResult AddUser(UserConfiguration configuration);

    [OperationContract]
    ConfigurationResult DeleteUser(string connectionId, int userId);

    [OperationContract]
    ConfigurationResult DeleteUsers(string connectionId, IList<int> userIds);

    [OperationContract]
    ConfigurationResult LockUser(string connectionId, int userId);

    [OperationContract]
    ConfigurationResult UnlockUser(string connectionId, int userId);
}
