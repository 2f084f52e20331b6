/*
 * Runs mailbox downloads on a pool of worker threads. Each newly queued mailbox adds one pool
 * task, which takes the next waiting mailbox and relays its messages under a shared cancellation
 * token. Stop cancels the token, drops waiting mailboxes and stops the workers.
 */
using System;
using System.Threading;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class MailRelayScheduler : IDisposable
    {
        private readonly DynamicThreadPool dynamicThreadPool = new DynamicThreadPool();

        private readonly MailboxQueue mailboxQueue = new MailboxQueue();

        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public void Start()
        {
            // one worker per mailbox, at most the maximum outbound connections, and one even without mailboxes yet
            var workerThreadCount = Math.Min(Math.Max(Settings.AppSettings.Current.Download.Mailboxes.Count, 1), Settings.AppSettings.Current.Download.MaximumOutboundConnections);
            // For example, 5 mailboxes with a maximum of 3 start 3 workers; no mailboxes start 1.
            this.dynamicThreadPool.StartWorkerThreads(workerThreadCount);
        }

        public void QueueMailbox(Pop3Mailbox mailbox)
        {
            // false means the mailbox is already waiting, so no extra task is queued and tasks
            // match queued mailboxes one for one.
            if (this.mailboxQueue.Enqueue(mailbox))
            {
                this.dynamicThreadPool.QueueTask(this.ProcessQueue);
            }
        }

        private void ProcessQueue()
        {
            if (!this.cancellationTokenSource.IsCancellationRequested)
            {
                // May not be the mailbox whose enqueue queued this task; null means the queue is
                // empty, as after Stop clears it.
                Pop3Mailbox mailbox = mailboxQueue.Dequeue();
                if (mailbox != null)
                {
                    MailboxRelayAgent agent = new MailboxRelayAgent(mailbox);
                    agent.RelayMessages(this.cancellationTokenSource.Token);
                }
            }
        }

        public void Stop()
        {
            // Cancelling first lets running relays and pending tasks see the stop before the queue
            // is emptied.
            this.cancellationTokenSource.Cancel();
            this.mailboxQueue.Clear();
            this.dynamicThreadPool.StopWorkerThreads();
        }

        public void Dispose()
        {
            this.dynamicThreadPool?.Dispose();
            this.cancellationTokenSource?.Dispose();
        }
    }
}
