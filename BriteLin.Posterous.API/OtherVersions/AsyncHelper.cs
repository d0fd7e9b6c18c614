using System.Threading;
using System;




namespace BriteLin.Posterous.API {
    public static class AsyncHelper {
        public static void RunDelegateAsync(Delegate del, Action<Exception> excHandler, Action doneHandler, params object[] delArgs) {
            if(del == null) {
                throw new ArgumentNullException("del");
            }
            // Captured on the calling thread so completion and error callbacks are posted back to
            // it rather than run on the pool thread; a thread without one gets a plain context,
            // whose Post runs the callback on the pool.
            var context = SynchronizationContext.Current ?? new SynchronizationContext();

            ThreadPool.QueueUserWorkItem((o) => {
                try {
                    // Lets code inside the delegate, such as the completion event raisers, find
                    // the caller's context through the thread extensions.
                    Thread.CurrentThread.SetCurrentSynchronizationContext(context);
                    del.Method.Invoke(del.Target, delArgs);
                    if(doneHandler != null) {
                        context.Post((_) => {
                            doneHandler();
                        }, null);
                    }
                } catch(Exception exc) {
									
                    if(excHandler != null) {
                        context.Post((_) => {
                            excHandler(exc);
                        }, null);
                    }
                } finally {
                    // Removes the entry in all cases, because pool threads are reused and a stale
                    // context would be picked up by later work.
                    Thread.CurrentThread.RemoveCurrentSynchronizationContext();
                }
            });
        }
        /// <summary>
        /// Blocks the calling thread until the begin/end pair completes, and rethrows any
        /// begin- or end-method failure wrapped in a PosterousException.
        /// </summary>
        public static R RunAsync<R>(Func<AsyncCallback, object, IAsyncResult> beginMethod, Func<IAsyncResult, R> endMethod) {
            // Must run before the wait below, since blocking the UI thread on a web callback
            // cannot complete there.
            ThrowIfUiThread();

            if(beginMethod == null) {
                throw new ArgumentNullException("beginMethod");
            }

            if(endMethod == null) {
                throw new ArgumentNullException("endMethod");
            }

            Exception exc = null;
            R result = default(R);


            var mre = new ManualResetEvent(false);
				// Begin is started from a pool thread, so the callback never needs the thread that
				// is waiting on the event.
				ThreadPool.QueueUserWorkItem((obj)=> {
					try {
						beginMethod((ar) => {
							try {
								result = endMethod(ar);
							} catch(Exception endExc) {
								exc = endExc;
							} finally {
								mre.Set();
							}

						}, null);
					} catch(Exception beginExc) {
						exc = beginExc;
						mre.Set();
					}
				});
            mre.WaitOne();
            mre.Close();
            if(exc != null) {
                throw new PosterousException(GlobalConstants.ASYNC_EXCEPTION_TEXT, exc);
            }
            return result;
        }



        public static void ThrowIfUiThread() {
            if(SilverlightSpecificHelper.IsUiThread()) {
                throw new PosterousException(GlobalConstants.INVALID_SYNC_CALL_SILVERLIGHT_EX);
            }
        }
    }
}
