/*
 * A list of Recipient objects that adds bulk insert, case-sensitive lookup and removal by Name,
 * and a PageSizeReached flag kept for callers.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class RecipientCollection : Collection<Recipient>
    {
        private bool pageSizeReached;

        public bool PageSizeReached
        {
            get { return this.pageSizeReached; }
            set { this.pageSizeReached = value; }
        }

        public void AddRange(IEnumerable<Recipient> collection)
        {
            // A Collection<T> built with its default constructor wraps a List<T>, so the cast
            // succeeds; this bulk add skips InsertItem.
            List<Recipient> list = this.Items as List<Recipient>;
            list?.AddRange(collection);
        }

        public bool Contains(string name)
        {
            foreach (Recipient rec in this)
            {
                if (rec.Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        public void Remove(string name)
        {
            foreach (Recipient rec in this)
            {
                if (rec.Name == name)
                {
                    Remove(rec);
                    // Stopping after the first match removes only one recipient and avoids
                    // changing the collection mid-enumeration, which would throw.
                    break;
                }
            }
        }
    }
}
