/*
 * Event data that wraps a UserConfiguration; a null configuration throws ArgumentNullException as
 * soon as the args are constructed.
 */
using Ixdalin.MosquittoAdmin.ConfigurationInterface.SystemProperties;

namespace Ixdalin.MosquittoAdmin.ConfigurationInterface;

public class UserConfigurationEventArgs(UserConfiguration userConfiguration) : EventArgs
{
    private readonly UserConfiguration m_userConfiguration = userConfiguration ?? throw new ArgumentNullException(nameof(userConfiguration));

    public UserConfiguration UserConfiguration => m_userConfiguration;
}
