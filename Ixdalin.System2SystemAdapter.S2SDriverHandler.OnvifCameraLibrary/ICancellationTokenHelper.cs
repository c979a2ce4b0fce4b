using System.Threading;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary
{
    /// <summary>
    /// Hands out cancellation tokens with a timeout for the requests to a device and takes them back.
    /// </summary>
    public interface ICancellationTokenHelper
    {
        /// <summary>
        /// Get a cancellation token with specified timout.
        /// </summary>
        /// <param name="timeout">The specified timout in seconds.</param>
        /// <returns>The cancellation token source.</returns>
        CancellationTokenSource GetToken(int timeout);

        /// <summary>
        /// Release a token.
        /// </summary>
        /// <param name="token">The token to release.</param>
        void ReleaseToken(CancellationTokenSource token);
    }
}
