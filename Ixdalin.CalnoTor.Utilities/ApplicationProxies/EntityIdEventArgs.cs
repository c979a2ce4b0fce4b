/*
 * Event data carrying one integer entity id, fixed at construction and exposed read-only.
 */
namespace Ixdalin.CalnoTor.Utilities.ApplicationProxies
{
    using System;

    public class EntityIdEventArgs : EventArgs
    {
        private int m_id;

        public EntityIdEventArgs(int id)
        {
            m_id = id;
        }

        public int Id
        {
            get
            {
                return m_id;
            }
        }
    }
}
