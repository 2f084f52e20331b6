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
            // Cancellation is checked only between tasks. A task that throws is logged, and the
            // thread goes on with the next task.
            while ( !cancellationTokenSource.IsCancellationRequested )
            {
                try
                {
                    var queuedTask = dynamicThreadPool.DequeueAction() ;
                    queuedTask.Invoke() ;
                }
                catch ( Exception ex )
                {
                    // A stopped pool that is disposed throws in the workers still waiting for a task.
                    if ( !cancellationTokenSource.IsCancellationRequested )
                    {
                        Logging.Logger.LogException( ex.Message , ex ) ;
                    }
                }
            }
        }

        public void Dispose()
        {
            cancellationTokenSource?.Dispose() ;
        }
    }
}
