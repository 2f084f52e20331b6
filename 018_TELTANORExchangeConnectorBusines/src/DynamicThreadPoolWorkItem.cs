using System ;
using System.Threading ;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    /// <summary>
    /// The loop run by one pool thread, repeatedly taking and running queued actions until it is
    /// cancelled.
    /// </summary>
    internal class DynamicThreadPoolWorkItem : IDisposable
    {
        private readonly DynamicThreadPool dynamicThreadPool ;

        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource() ;

        public DynamicThreadPoolWorkItem( DynamicThreadPool dynamicThreadPool )
        {
            this.dynamicThreadPool = dynamicThreadPool ;
        }

        public void Cancel()
        {
            cancellationTokenSource.Cancel() ;
        }

        internal void DoWork()
        {
            // Cancellation is checked only between tasks. A task that throws ends this thread,
            // because nothing here catches the exception.
            while ( !cancellationTokenSource.IsCancellationRequested )
            {
                var queuedTask = dynamicThreadPool.DequeueAction() ;
                queuedTask.Invoke() ;
            }
        }

        public void Dispose()
        {
            cancellationTokenSource?.Dispose() ;
        }
    }
}
