using System;
using System.Threading;
#if SILVERLIGHT
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
#endif

namespace BriteLin.Posterous.API
{
    /// <summary>
    /// Helper class for managing the asynchronous job handling transparently for synchronous calling.
    /// </summary>
    public static class AsyncHelper
    {
        #region Async and UI

        /// <summary>
        /// Runs the delegate asynchronously on a worker thread, marshaling exceptions back and preventing any access violations 
        /// in UI applications when this method is called on the UI thread.
        /// </summary>
        /// <param name="del">The delegate to run asynchronously.</param>
        /// <param name="excHandler">In case of exceptions happened in the worker thread (i.e. thread started in this method)
        /// this handler is called on UI thread context to handle the exception.</param>
        /// <param name="doneHandler">When the delegate has finished, th is handler is called on the UI thread.</param>
        /// <param name="delArgs">An array of argument values to pass to the <paramref name="del"/>If the delegate expects no arguments, then use an empty array rather than null.</param>
        /// <remarks>This method can be called safely on UI and any other thread - however the provided handlers are called on the UI thread.</remarks>
        public static void RunDelegateAsync(Delegate del, Action<Exception> excHandler, Action doneHandler
            , params object[] delArgs)
        {
            if (del==null)
            {
                throw new ArgumentNullException("del");
            }
            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            ThreadPool.QueueUserWorkItem(
                delegate
                    {
                        try
                        {
                            ThreadExtensions.SetCurrentSynchronizationContext(Thread.CurrentThread, context);
                            del.Method.Invoke(del.Target, delArgs);
                            if (doneHandler != null)
                            {
                                context.Post(delegate { doneHandler(); }, null);
                            }
                        }
                        catch (Exception e)
                        {
                            System.Diagnostics.Debug.WriteLine(e);
                            if (excHandler != null)
                            {
                                context.Post(delegate { excHandler(e); }, null);
                            }
                        }
                        finally
                        {
                            ThreadExtensions.RemoveCurrentSynchronizationContext(Thread.CurrentThread);
                        }
                    }
                );
        }

        /// <summary>
        /// Runs a request asynchronously and waits (blocks) for the operation to finish.
        /// </summary>
        /// <typeparam name="R">The expected return type of the asynchronous IO operation.</typeparam>
        /// <param name="beginMethod">Delegate for the beginMethod that is called asynchronously.</param>
        /// <param name="endMethod">Delegate for the endMethod that is called after the asynchronous operation 
        /// to retrieve the return parameter.</param>
        /// <returns>An instance of <typeparamref name="R"/>return type of the asynchronous IO operation.</returns>
        public static R RunAsync<R>(Func<AsyncCallback, object, IAsyncResult> beginMethod, Func<IAsyncResult,R> endMethod)
        {
            ThrowIfUiThread();

            if (beginMethod == null)
            {
                throw new ArgumentNullException("beginMethod");
            }
            if (endMethod == null)
            {
                throw new ArgumentNullException("endMethod");
            }
            Exception ex = null;
            R result = default(R);
            var mre = new ManualResetEvent(false);
            ThreadPool.QueueUserWorkItem(
                obj =>
                {
                    try
                    {
                        beginMethod(
                            ar =>
                                {
                                    try
                                    {
                                        result = endMethod(ar);
                                    }
                                    catch (Exception e)
                                    {
                                        ex = e;
                                    }
                                    finally
                                    {
                                        mre.Set();
                                    }
                                }, null
                            );
                    }
                    catch (Exception e)
                    {
                        ex = e;
                        mre.Set();
                    }
                });

            mre.WaitOne();
            mre.Close();
            if (ex != null)
            {
                throw new PosterousException(GlobalConstants.ASYNC_EXCEPTION_TEXT, ex);
            }
            return result;
        }

        public static void ThrowIfUiThread()
        {
            if (SilverlightSpecificHelper.IsUiThread())
            {
                throw new PosterousException(GlobalConstants.INVALID_SYNC_CALL_SILVERLIGHT_EX);
            }
        }

        #endregion
    }
}
