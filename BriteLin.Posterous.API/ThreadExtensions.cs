using System;
using System.Collections.Concurrent;
using System.Threading;
#if SILVERLIGHT
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

#endif

namespace BriteLin.Posterous.API
{
    internal static class ThreadExtensions
    {
        //thread static storages
        private static ConcurrentDictionary<int, SynchronizationContext> _syncContexts =
            new ConcurrentDictionary<int, SynchronizationContext>();

        private static SynchronizationContext _defaultContext = new SynchronizationContext();

        public static void SetCurrentSynchronizationContext(this Thread thread, SynchronizationContext context)
        {
            checkThreadNotNull(thread);
            _syncContexts[thread.ManagedThreadId] = context;
        }

        public static SynchronizationContext GetCurrentSynchronizationContext(this Thread thread)
        {
            checkThreadNotNull(thread);
            SynchronizationContext context;
            if (!_syncContexts.TryGetValue(thread.ManagedThreadId, out context))
            {
                return _defaultContext;
            }
            return context;
        }

        public static void RemoveCurrentSynchronizationContext(this Thread thread)
        {
            checkThreadNotNull(thread);
            _syncContexts.TryRemove(thread.ManagedThreadId, out _);
        }

        private static void checkThreadNotNull(Thread thread)
        {
            if (thread == null)
            {
                throw new ArgumentNullException("thread");
            }
        }
    }
}
