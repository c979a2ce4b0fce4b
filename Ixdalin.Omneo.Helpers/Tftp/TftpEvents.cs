/*
 * Defines the event argument types for TFTP transfers. A base type names the host, port and file,
 * one subclass adds a progress value and another adds a finished state. Each is immutable after
 * construction. The subclass Equals methods first apply the base field comparison, then require
 * the other object to be of the same subclass and compare their own field. As a result, a progress
 * instance and a finished instance are never equal, even with matching host, port and file.
 */
using System;

namespace Ixdalin.Omneo.Helpers.Tftp
{
    public class TftpEventArgs : EventArgs
    {
        #region variables
        private string m_host;
        private int m_port;
        private string m_fileName;
        #endregion

        #region properties
        public string Host
        {
            get
            {
                return m_host;
            }
        }

        public int Port
        {
            get
            {
                return m_port;
            }
        }

        public string FileName
        {
            get
            {
                return m_fileName;
            }
        }
        #endregion

        #region constructor
        /// <summary>
        /// Protected, so only the derived types can be created.
        /// </summary>
        protected TftpEventArgs(string host, int port, string fileName)
        {
            m_host = host;
            m_port = port;
            m_fileName = fileName;
        }
        #endregion

        #region public functions
        public override bool Equals(object obj)
        {
            // Starts true, so the result depends only on the type test and the three field
            // comparisons below.
            bool isEqual = true;

            TftpEventArgs compareEventArgs = obj as TftpEventArgs;
            if (isEqual && compareEventArgs != null)
            {
                // Ordinal comparison is exact and case-sensitive; String.Compare treats two null
                // strings as equal, so null fields do not throw here.
                if (String.Compare(compareEventArgs.m_host, m_host, StringComparison.Ordinal) != 0 ||
                    compareEventArgs.m_port != m_port ||
                    String.Compare(compareEventArgs.m_fileName, m_fileName, StringComparison.Ordinal) != 0)
                {
                    isEqual = false;
                }
            }
            else
            {
                isEqual = false;
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ m_host.GetHashCode() ^ m_port ^ m_fileName.GetHashCode();
        }
        #endregion
    }

    public class TftpProgressEventArgs : TftpEventArgs
    {
        #region variables
        private double m_progress;
        #endregion

        #region properties
        public double Progress
        {
            get
            {
                return m_progress;
            }
        }
        #endregion

        #region constructor
        public TftpProgressEventArgs(string host, int port, string fileName, double progress)
            : base(host, port, fileName)
        {
            m_progress = progress;
        }
        #endregion

        #region public functions
        public override bool Equals(object obj)
        {
            bool isEqual = base.Equals(obj);


            // Passing the base check is not enough: an object that is only a TftpEventArgs, or
            // another subclass, fails this cast and is rejected.
            TftpProgressEventArgs compareEventArgs = obj as TftpProgressEventArgs;
            if (isEqual && compareEventArgs != null)
            {
                // Exact double comparison, so progress values that differ only by rounding make
                // the instances unequal.
                if (compareEventArgs.m_progress != m_progress)
                {
                    isEqual = false;
                }
            }
            else
            {
                isEqual = false;
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ m_progress.GetHashCode();
        }
        #endregion
    }

    public class TftpFinishedEventArgs : TftpEventArgs
    {
        #region enums
        /// <summary>
        /// Outcome carried by the finished event; Success is the first member and therefore also
        /// the default value of the enum.
        /// </summary>
        public enum TftpFinishedState
        {
            Success,
            UnknownFailure,
            NoAckreceived,
            TimeOut
        }
        #endregion

        #region variables
        TftpFinishedState m_state;
        #endregion

        #region properties
        public TftpFinishedState State
        {
            get { return m_state; }
        }
        #endregion

        #region constructor
        public TftpFinishedEventArgs(string host, int port, string fileName, TftpFinishedState state)
            : base(host, port, fileName)
        {
            m_state = state;
        }
        #endregion

        #region public functions
        public override bool Equals(object obj)
        {
            bool isEqual = base.Equals(obj);


            // Same pattern as the progress type: the base fields must match, and the other object
            // must be a finished-event instance with the same state.
            TftpFinishedEventArgs compareEventArgs = obj as TftpFinishedEventArgs;
            if (isEqual && compareEventArgs != null)
            {
                if (compareEventArgs.m_state != m_state)
                {
                    isEqual = false;
                }
            }
            else
            {
                isEqual = false;
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ m_state.GetHashCode();
        }
        #endregion
    }
}
