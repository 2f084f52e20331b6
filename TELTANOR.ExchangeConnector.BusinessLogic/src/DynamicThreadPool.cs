/*
 * Runs queued actions on dedicated background threads that all take work from one blocking queue.
 * StartWorkerThreads creates the threads, and each one is driven by a work item whose loop takes
 * and runs actions until the item is cancelled. The work items are kept on a stack, so lowering
 * MaximumThreads cancels the most recently started ones first. StopWorkerThreads cancels every
 * work item and completes the queue, after which QueueTask can no longer add work. Dispose stops
 * the workers and then disposes the queue.
 */
using System ;
using System.Collections.Concurrent ;
using System.Threading ;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class DynamicThreadPool : IDisposable
    {
        [NonSerialized]
        private readonly object syncRoot = new object() ;

        private readonly ConcurrentStack<DynamicThreadPoolWorkItem> workerThreads = new ConcurrentStack<DynamicThreadPoolWorkItem>() ;

        private readonly BlockingCollection<Action> queuedTasks = new BlockingCollection<Action>() ;

        /// <summary>
        /// Starts at 10. The value only decides how many threads are added or removed when it
        /// changes after the pool has started; StartWorkerThreads does not read it.
        /// </summary>
        private volatile int maximumThreads = 10 ;

        private bool hasStarted ;

        public int MaximumThreads
        {
            get => maximumThreads ;
            set
            {
                if ( maximumThreads != value )
                {
                    lock ( syncRoot )
                    {
                        // Checked again under the lock so that two concurrent setters cannot both
                        // adjust the threads for the same change. Example: with 10 threads
                        // running, setting 13 starts 3 more, and then setting 7 cancels 6 work
                        // items.
                        if ( maximumThreads != value )
                        {
                            // increasing the max threads
                            if ( maximumThreads < value )
                            {
                                if ( hasStarted )
                                {
                                    var threadsToStart = value - maximumThreads ;
                                    StartWorkerThreads( threadsToStart ) ;
                                }
                            }
                            else if ( maximumThreads > value ) // decreasing the max threads
                            {
                                if ( hasStarted )
                                {
                                    var threadsToStop = maximumThreads - value ;
                                    if ( threadsToStop > 0 )
                                    {
                                        for ( int x = 0 ; x < threadsToStop ; x++ )
                                        {
                                            workerThreads.TryPop( out var workItem ) ;
                                            // A cancelled worker leaves its loop only after its
                                            // pending Take returns and that action has run,
                                            // because cancellation is checked between actions.
                                            workItem?.Cancel() ;
                                            workItem?.Dispose() ;
                                        }
                                    }
                                }
                            }

                            maximumThreads = value ;
                        }
                    }
                }
            }
        }

        public void StartWorkerThreads( int threadCount )
        {
            for ( var i = 0 ; i < threadCount ; i++ )
            {
                var workItem = new DynamicThreadPoolWorkItem( this ) ;
                var workerThread = new ThreadStart( workItem.DoWork ) ;
                // Thread names use the loop index, so each call numbers its threads from 0 again.
                var thread = new Thread( workerThread )
                {
                    Name = "Dynamic Thread Pool Thread " + i ,
                    IsBackground = true ,
                    Priority = ThreadPriority.BelowNormal
                } ;
                workerThreads.Push( workItem ) ;
                thread.Start() ;
            }

            hasStarted = true ;
        }

        public void StopWorkerThreads()
        {
            // Each worker exits after the task it is running; completing the queue wakes the idle
            // ones, so that none is left waiting on a queue that is disposed later.
            while ( !workerThreads.IsEmpty )
            {
                workerThreads.TryPop( out var workItem ) ;
                workItem?.Cancel() ;
                workItem?.Dispose() ;
            }

            // Idle workers blocked in Take now get an exception, which their loop does not log
            // because they are already cancelled. Any later QueueTask throws
            // InvalidOperationException.
            queuedTasks.CompleteAdding() ;

            hasStarted = false ;
        }

        public void QueueTask( Action action )
        {
            queuedTasks.Add( action ) ;
        }

        internal Action DequeueAction()
        {
            return queuedTasks.Take() ;
        }

        public void Dispose()
        {
            lock ( syncRoot )
            {
                StopWorkerThreads() ;
            }

            queuedTasks?.Dispose() ;
        }
    }
}
