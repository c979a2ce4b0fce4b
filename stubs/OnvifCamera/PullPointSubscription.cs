// Stands in for an ONVIF camera: one pull point subscription of the event service,
// with the notifications queued for it and the time at which it ends unless it is used.
namespace OnvifCameraStandIn
{
    public sealed class PullPointSubscription
    {
        private readonly object m_lock = new();
        private readonly Queue<Notification> m_queue = new();
        private readonly SemaphoreSlim m_signal = new(0);
        private readonly TimeSpan m_keepAlive;
        private DateTime m_terminationTime;

        public PullPointSubscription(string id, TimeSpan keepAlive)
        {
            Id = id;
            m_keepAlive = keepAlive;
            m_terminationTime = DateTime.UtcNow + keepAlive;
        }

        public string Id { get; }

        public DateTime TerminationTime { get { lock (m_lock) { return m_terminationTime; } } }

        public bool Expired => DateTime.UtcNow > TerminationTime;

        public void Enqueue(Notification notification)
        {
            lock (m_lock)
            {
                m_queue.Enqueue(notification);
            }
            m_signal.Release();
        }

        /// <summary>
        /// Wait until there are notifications or the timeout passes, then take up to <paramref name="limit"/> of them.
        /// A pull keeps the subscription alive for its keep-alive time from now.
        /// </summary>
        public async Task<List<Notification>> PullAsync(TimeSpan timeout, int limit, CancellationToken cancellationToken)
        {
            Touch();
            var taken = new List<Notification>();
            DateTime end = DateTime.UtcNow + timeout;
            while (taken.Count == 0)
            {
                lock (m_lock)
                {
                    while (m_queue.Count > 0 && taken.Count < Math.Max(1, limit))
                    {
                        taken.Add(m_queue.Dequeue());
                    }
                }
                TimeSpan left = end - DateTime.UtcNow;
                if (taken.Count > 0 || left <= TimeSpan.Zero)
                {
                    break;
                }
                try
                {
                    await m_signal.WaitAsync(left, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
            Touch();
            return taken;
        }

        private void Touch()
        {
            lock (m_lock)
            {
                m_terminationTime = DateTime.UtcNow + m_keepAlive;
            }
        }
    }
}
