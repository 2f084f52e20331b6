/*
 * A FIFO of mailboxes awaiting download that refuses a mailbox whose UniqueId is already waiting.
 * Each collection is concurrent on its own, and the lock makes them change together, so a key is
 * present exactly while its mailbox is queued.
 */
using System.Collections.Concurrent;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class MailboxQueue
    {
        private readonly object syncRoot = new object();

        private readonly ConcurrentQueue<Pop3Mailbox> queue = new ConcurrentQueue<Pop3Mailbox>();

        /// <summary>
        /// Serves as a set of waiting UniqueIds; values are always null.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> keyedMailboxes = new ConcurrentDictionary<string, object>();

        public bool Enqueue(Pop3Mailbox mailbox)
        {
            lock (syncRoot)
            {
                if (this.keyedMailboxes.TryAdd(mailbox.UniqueId, null))
                {
                    this.queue.Enqueue(mailbox);
                    return true;
                }
            }

            return false;
        }

        public Pop3Mailbox Dequeue()
        {
            Pop3Mailbox mailbox;
            lock (syncRoot)
            {
                this.queue.TryDequeue(out mailbox);
                if (mailbox != null)
                {
                    object nul;
                    // Dropping the key on dequeue lets the same mailbox be queued again while it
                    // is still being relayed.
                    this.keyedMailboxes.TryRemove(mailbox.UniqueId, out nul);
                }
            }

            return mailbox;
        }

        public void Clear()
        {
            lock (syncRoot)
            {
                this.keyedMailboxes.Clear();
                while (!this.queue.IsEmpty)
                {
                    Pop3Mailbox discard;
                    this.queue.TryDequeue(out discard);
                }
            }
        }
    }
}
