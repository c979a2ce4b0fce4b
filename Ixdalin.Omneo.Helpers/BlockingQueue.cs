using System;
using System.Collections.Generic;
using System.Threading;

namespace Ixdalin.Omneo.Helpers
{
    /// <summary>
    /// Thread-safe queue whose Dequeue blocks until an item is available or the queue is closed.
    /// </summary>
    /// <typeparam name="T">Type of the queued items.</typeparam>
    public class BlockingQueue<T>
    {
        #region Class members

        private readonly Queue<T> m_queue = new Queue<T>();
        private bool m_closed;

        #endregion Class members

        #region Instance methods (public)

        /// <summary>
        /// Adds an item to the end of the queue and wakes up a waiting reader.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Enqueue(T item)
        {
            lock (m_queue)
            {
                m_queue.Enqueue(item);
                // One item was added, so waking a single reader is enough.
                Monitor.Pulse(m_queue);
            }
        }

        /// <summary>
        /// Removes and returns the item at the start of the queue, waiting until there is one.
        /// </summary>
        /// <returns>The dequeued item.</returns>
        /// <exception cref="InvalidOperationException">The queue is closed.</exception>
        public T Dequeue()
        {
            lock (m_queue)
            {
                // This is a loop, not an if. A woken reader may find the item already taken by
                // another reader, and Close also wakes it.
                while (!m_closed && (m_queue.Count == 0))
                {
                    Monitor.Wait(m_queue);
                }
                // Being closed wins over queued items. An Enqueue after Close still adds its item,
                // but no reader can get it.
                if (m_closed)
                {
                    throw new InvalidOperationException("The queue is closed");
                }
                return m_queue.Dequeue();
            }
        }

        /// <summary>
        /// Indicates whether the queue holds the item.
        /// </summary>
        /// <param name="item">The item to look for.</param>
        /// <returns>True when the item is queued.</returns>
        public bool Contains(T item)
        {
            lock (m_queue)
            {
                return m_queue.Contains(item);
            }
        }

        /// <summary>
        /// Closes the queue: waiting and later readers get an InvalidOperationException.
        /// </summary>
        public void Close()
        {
            lock (m_queue)
            {
                m_closed = true;
                // Items not yet read are discarded, and PulseAll wakes every waiting reader so
                // each one throws.
                m_queue.Clear();
                Monitor.PulseAll(m_queue);
            }
        }

        #endregion Instance methods (public)
    }
}
