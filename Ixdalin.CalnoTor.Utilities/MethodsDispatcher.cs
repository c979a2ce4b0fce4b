/*
 * Runs delegates one at a time, in the order they were queued, on a single dedicated thread.
 * ExecuteMethod enqueues a delegate and its arguments under a lock and signals an AutoResetEvent.
 * The Run loop then wakes, drains the queue and invokes each entry, logging exceptions instead of
 * letting them end the thread. MethodsDispatcher exposes one shared Dispatcher, so queued work
 * runs only after Initialize and stops at Terminate.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Ixdalin.Omneo.Helpers;

namespace Ixdalin.CalnoTor.Utilities
{
    public class Dispatcher : BaseClass
    {
        /// <summary>
        /// Terminates a running thread before closing the signal handle, because Terminate sets
        /// that handle to wake the thread.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!Disposed)
                {
                    if (disposing)
                    {
                        if (m_dispatcherThread != null)
                        {
                            Terminate();
                        }

                        if (m_signaller != null)
                        {
                            m_signaller.Close();
                            m_signaller = null;
                        }
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Copies the caller's cultures to the new thread so culture-sensitive code behaves the
        /// same there. The thread is not a background thread, so a running dispatcher keeps the
        /// process alive until Terminate.
        /// </summary>
        public void Initialize(ILogging logger)
        {
            m_logger = logger;
            m_dispatcherThread = new Thread(Run)
            {
                Name = "Dispatcher",
                CurrentCulture = Thread.CurrentThread.CurrentCulture,
                CurrentUICulture = Thread.CurrentThread.CurrentUICulture
            };
            m_bRunning = true;
            m_dispatcherThread.Start();
        }

        /// <summary>
        /// Clears the running flag and signals so Run wakes from WaitOne and leaves its loops. It
        /// then waits for the method in progress to finish and discards anything still queued.
        /// </summary>
        public void Terminate()
        {
            m_bRunning = false;
            m_signaller.Set();
            if (m_dispatcherThread != null)
                m_dispatcherThread.Join();

            lock (m_methodsQ)
            {
                m_methodsQ.Clear();
            }

            m_dispatcherThread = null;
        }

        /// <summary>
        /// A null method is ignored. If enqueueing or signalling throws, the failure is logged and
        /// rethrown to the caller.
        /// </summary>
        public void ExecuteMethod(MethodToInvoke method, params object[] args)
        {
            if (method != null)
            {
                MethodMessage message = new MethodMessage()
                {
                    method = method,
                    args = args
                };
                try
                {
                    lock (m_methodsQ)
                    {
                        m_methodsQ.Enqueue(message);
                    }
                    m_signaller.Set();
                }
                catch (Exception ex)
                {
                    if(m_logger != null)
                        m_logger.LogFatal("MethodsDispatcher.ExecuteMethod [{0}.{1} - {2} - ARGS: {3}] unhandled exception: {4}",
                            message.method.Method.DeclaringType.FullName, message.method.Method.Name,
                            message.method.Target.ToString(), string.Join(",", message.args),
                            ex.ToString());
                    throw;
                }
            }
        }
        #region Private

        private struct MethodMessage
        {
            public MethodToInvoke method;
            public object[] args;
        };

        private void Run()
        {
            while (m_bRunning)
            {
                // The event is auto-reset, so several ExecuteMethod calls between wakes may leave
                // only one signal; the inner loop therefore drains every queued entry on each
                // wake.
                m_signaller.WaitOne();

                while (m_bRunning && m_methodsQ.Count != 0)
                {
                    MethodMessage message;
                    lock (m_methodsQ)
                    {
                        message = m_methodsQ.Dequeue();
                    }
                    if (message.method != null)
                    {
                        try
                        {
                            // Exceptions are caught and logged so that one failing method does not
                            // stop later ones. The args may be null, hence the empty-array
                            // fallback when joining them for the log.
                            message.method(message.args);
                        }
                        catch (Exception ex)
                        {
                            if (m_logger != null)
                                m_logger.LogFatal("MethodsDispatcher [{0} - {1} - ARGS: {2}] unhandled exception: {3}",
                                    message.method.Method.Name,
                                    message.method.Target, string.Join(",", message.args ?? Array.Empty<object>()),
                                    ex.ToString());
                        }
                    }
                }
            }
        }

        #endregion

        #region Private fields

        private Queue<MethodMessage> m_methodsQ = new Queue<MethodMessage>();
        private AutoResetEvent m_signaller = new AutoResetEvent(false);
        private bool m_bRunning;
        private Thread m_dispatcherThread;
        private ILogging m_logger;

        #endregion
    }

    /// <summary>
    /// Service that invokes a method on a single thread
    /// </summary>
    public static class MethodsDispatcher
    {
        public static void Initialize(ILogging logger)
        {
            m_dispatcher.Initialize(logger);
        }

        public static void Terminate()
        {
            m_dispatcher.Terminate();
        }

        public static void ExecuteMethod(MethodToInvoke method, params object[] args)
        {
            m_dispatcher.ExecuteMethod(method, args);
        }

        #region Private fields

        /// <summary>
        /// The single instance shared by all callers, including Logger.
        /// </summary>
        private static Dispatcher m_dispatcher = new Dispatcher();

        #endregion
    }
}
