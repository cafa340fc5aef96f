/*
 * Any exception from _Run or _RunAfter is logged and reported as ifSucceed false with
 * default(TOut). It never reaches the caller. Invoke marshals each call synchronously with Send,
 * so the pool thread waits until the UI side has run. Cancel only sets a flag that _Run can poll
 * through IfCancel, and then calls _Cancel. Progress goes through OnWorkerProgress and reaches
 * handlers on the same captured context.
 */
using System;
using System.Reflection;
using System.Threading;
using Microsoft.Extensions.Logging;
using PELDEBEX.ClientLibrary.Log;

namespace PELDEBEX.Client.Framework.BaseWorker
{
    /// <summary>
    /// Runs _Run on a pool thread, then _RunAfter and WorkerCompleted on the context of the caller
    /// of RunAsync (directly on the pool thread when the caller has none).
    /// </summary>
    public abstract class AsyncWorker<TIn, TOut>
    {
        public delegate void WorkerCompletedDelegate(object sender, bool ifSucceed, TOut result);

        public delegate void WorkerProgressDelegate(object sender, int current, int total, string message);

        public event WorkerCompletedDelegate WorkerCompleted;

        public event WorkerProgressDelegate WorkerProgress;

        protected ILogger m_logger;

        private SynchronizationContext m_context;

        /// <summary>
        /// Cancel writes this on the caller's thread and _Run reads it on the pool thread. Volatile
        /// makes the pool thread see the write.
        /// </summary>
        private volatile bool m_ifCancel;

        protected bool IfCancel
        {
            get
            {
                return m_ifCancel;
            }
        }

        protected AsyncWorker()
        {
            m_logger = LogManager.GetLogger(GetType().FullName);
        }

        public void RunAsync(TIn param)
        {
            // Captured on each call, so a second RunAsync replaces the context that later calls to
            // Invoke use.
            m_context = SynchronizationContext.Current;
            // Cleared so that a Cancel from an earlier run does not stop this one.
            m_ifCancel = false;
            ThreadPool.QueueUserWorkItem(delegate
            {
                bool ifSucceed = false;
                TOut result = default(TOut);
                try
                {
                    result = _Run(param);
                    // _RunAfter runs on the captured context, and its return value replaces _Run's
                    // result.
                    result = (TOut)Invoke(new Func<TOut, TOut>(_RunAfter), result);
                    ifSucceed = true;
                }
                catch (Exception ex)
                {
                    m_logger.LogError(ex, GetType().Name);
                    // Resets the result, so a value _Run produced before _RunAfter threw is not
                    // reported.
                    result = default(TOut);
                }
                // Completion is raised on the captured context whether the job succeeded or
                // failed. The handler is copied to a local first, so a concurrent unsubscribe
                // cannot null it between the check and the call.
                Invoke(new Action(delegate
                {
                    WorkerCompletedDelegate handler = WorkerCompleted;
                    if (handler != null)
                    {
                        handler(this, ifSucceed, result);
                    }
                }));
            });
        }

        public void Cancel()
        {
            m_ifCancel = true;
            _Cancel();
        }

        protected abstract TOut _Run(TIn param);

        protected virtual TOut _RunAfter(TOut result)
        {
            return result;
        }

        protected virtual void _Cancel()
        {
        }

        protected void OnWorkerProgress(int current, int total, string message)
        {
            Invoke(new Action(delegate
            {
                WorkerProgressDelegate handler = WorkerProgress;
                if (handler != null)
                {
                    handler(this, current, total, message);
                }
            }));
        }

        /// <summary>
        /// Runs method on the caller's context, waits for it and returns its result. An exception
        /// that it throws is thrown here.
        /// </summary>
        protected object Invoke(Delegate method, params object[] args)
        {
            if (m_context == null)
            {
                return Call(method, args);
            }
            object result = null;
            Exception error = null;
            // Send blocks the pool thread until the delegate has run on the context's thread. That
            // thread must keep processing messages while the worker runs.
            m_context.Send(delegate
            {
                try
                {
                    result = Call(method, args);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }, null);
            if (error != null)
            {
                throw error;
            }
            return result;
        }

        private static object Call(Delegate method, object[] args)
        {
            try
            {
                return method.DynamicInvoke(args);
            }
            catch (TargetInvocationException ex)
            {
                // Unwraps DynamicInvoke's wrapper, so callers and the log see the method's own
                // exception.
                throw ex.InnerException;
            }
        }
    }
}
