using System;
using System.Collections.Generic;
using System.Threading;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary
{
    /// <summary>
    /// The CancellationToken timeout helper class.
    /// </summary>
    public class CancellationTokenHelper : ICancellationTokenHelper, IDisposable
    {
        /// <summary>
        /// Makes repeated Dispose calls do nothing.
        /// </summary>
        private bool m_bDisposed;
        /// <summary>
        /// Holds each source from GetToken until it is released; every access locks this list.
        /// </summary>
        private List<CancellationTokenSource> m_cancellationTokens = new List<CancellationTokenSource>();

        /// <summary>
        /// The CancellationToken timeout helper class constructor.
        /// </summary>
        public CancellationTokenHelper()
        {
            // Do nothing
        }

        /// <summary>
        /// Release all cancellation tokens.
        /// </summary>
        public void ReleaseAllTokens()
        {
            if (m_cancellationTokens != null)
            {
                lock (m_cancellationTokens)
                {
                    foreach (CancellationTokenSource token in m_cancellationTokens)
                    {
                        try
                        {
                            // Cancel throws AggregateException if a registered callback throws,
                            // and ObjectDisposedException if the source was already disposed;
                            // either way the loop still reaches every source.
                            token.Cancel();
                        }
                        catch (AggregateException)
                        {
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                    }
                    // Sources are dropped here without being disposed.
                    m_cancellationTokens.Clear();
                }
            }
        }

        /// <summary>
        /// Get a cancellation token with specified timout.
        /// </summary>
        /// <param name="timeout">The specified timout in seconds.</param>
        /// <returns>The cancellation token source.</returns>
        public CancellationTokenSource GetToken(int timeout)
        {
            // Calculate the timeout with millisecond
            CancellationTokenSource token = new CancellationTokenSource(timeout * 1000);
            lock (m_cancellationTokens)
            {
                m_cancellationTokens.Add(token);
            }

            // Timeout is in seconds: 30 gives a source that cancels itself after 30000 ms.
            return token;
        }

        /// <summary>
        /// Release a token.
        /// </summary>
        /// <param name="token">The token to release.</param>
        public void ReleaseToken(CancellationTokenSource token)
        {
            if (token == null)
            {
                throw new ArgumentNullException("token");
            }

            lock (m_cancellationTokens)
            {
                try
                {
                    // Dispose alone does not cancel, so Cancel first wakes anything still waiting
                    // on the token. A source released twice ends in a caught
                    // ObjectDisposedException, and the Contains check then finds nothing to
                    // remove.
                    token.Cancel();
                    token.Dispose();
                }
                catch (AggregateException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                if (m_cancellationTokens.Contains(token))
                {
                    m_cancellationTokens.Remove(token);
                }
            }
        }

        /// <summary>
        /// Release all resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release all resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            //do dispose
            if (!m_bDisposed)
            {
                if (disposing)
                {
                    //release all resources
                    ReleaseAllTokens();
                }

                m_bDisposed = true;
            }
        }
    }
}
