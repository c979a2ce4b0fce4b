using System;

namespace Ixdalin.Omneo.Helpers
{
    /// <summary>
    /// Base class for classes that hold resources and implement the dispose pattern.
    /// </summary>
    public abstract class BaseClass : IDisposable
    {
        #region Class members

        private bool m_disposed;

        #endregion Class members

        #region Properties

        /// <summary>
        /// Indicates whether this object has been disposed.
        /// </summary>
        protected bool Disposed
        {
            get { return m_disposed; }
        }

        #endregion Properties

        #region Instance methods (public)

        /// <summary>
        /// Releases the resources of this object.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) runs first, then finalization is suppressed, so the object is not
            // cleaned up a second time by the finalizer.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Instance methods (public)

        #region Instance methods (protected)

        /// <summary>
        /// Releases the resources of this object; derived classes release their own and then call the base.
        /// </summary>
        /// <param name="disposing">True when called from Dispose, false when called from a finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag is set whether or not disposing is true. Nothing here guards against a
            // repeated call, so an override that releases resources has to check Disposed itself.
            m_disposed = true;
        }

        #endregion Instance methods (protected)
    }
}
