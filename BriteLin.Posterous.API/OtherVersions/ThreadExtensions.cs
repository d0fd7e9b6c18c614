/*
 * Keeps a process-wide map from managed thread id to a synchronization context, so code running on
 * a thread can find where to post its callbacks. AsyncHelper registers the caller's context on a
 * pool thread before running work and removes it afterwards. The entity classes look it up to
 * raise their completion events.
 */
using System.Collections.Concurrent;
using System.Threading;
using System;

namespace BriteLin.Posterous.API {
    internal static class ThreadExtensions {
        public static void SetCurrentSynchronizationContext(this Thread thread, SynchronizationContext context) {
            checkThreadNotNull(thread);
            _syncContexts[thread.ManagedThreadId] = context;
        }

        public static SynchronizationContext GetCurrentSynchronizationContext(this Thread thread) {
            checkThreadNotNull(thread);

            SynchronizationContext result = null;
            if(!_syncContexts.TryGetValue(thread.ManagedThreadId, out result)) {
                // Unregistered threads share one plain context, whose Post queues the callback to
                // the thread pool.
                return _defaultContext;
            }
            return result;
        }

        public static void RemoveCurrentSynchronizationContext(this Thread thread) {
            checkThreadNotNull(thread);
            // Pool threads are reused, so a leftover entry would give a later work item on the
            // same thread a stale context.
            _syncContexts.TryRemove(thread.ManagedThreadId, out _);
        }

        private static void checkThreadNotNull(Thread thread) {
            if(thread == null) {
                throw new ArgumentNullException("thread");
            }
        }

        /// <summary>
        /// Shared by every thread, so a dictionary that is safe for concurrent use.
        /// </summary>
        private static ConcurrentDictionary<int, SynchronizationContext> _syncContexts = 
            new ConcurrentDictionary<int, SynchronizationContext>();
        private static SynchronizationContext _defaultContext = new SynchronizationContext();
    }
}
