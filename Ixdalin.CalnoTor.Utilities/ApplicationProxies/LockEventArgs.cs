namespace Ixdalin.CalnoTor.Utilities.ApplicationProxies
{
    /// <summary>
    /// An entity was locked by a client with the given event stream connection id.
    /// </summary>
    public class LockEventArgs : EntityIdEventArgs
    {
        private string m_connectionId;

        /// <summary>
        /// connectionId is stored as given, without a null check.
        /// </summary>
        public LockEventArgs(int id, string connectionId)
            : base(id)
        {
            m_connectionId = connectionId;
        }

        public string ConnectionId
        {
            get
            {
                return m_connectionId;
            }
        }
    }
}
