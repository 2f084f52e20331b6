/*
 * Keeps a set of SMTP response code strings as the keys of a concurrent dictionary whose values
 * are always null, so adding a code that is already present does nothing. The type exposes generic
 * and non-generic collection interfaces and an index accessor that walks the key sequence.
 * SetDefaultValues loads nine codes. Key order is whatever the dictionary enumerates, not
 * insertion order.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
    public class SmtpResponseCodeCollection : ICollection<string>, ICollection
    {
        private readonly ConcurrentDictionary<string, string> smtpResponseCodes = new ConcurrentDictionary<string, string>();

        public string this[int index]
        {
            get
            {
                // ElementAt walks the keys, so indexing costs linear time and positions can shift
                // after any add or remove.
                return smtpResponseCodes.Keys.ElementAt(index);
            }
            set
            {
                // Removes the old key, then adds value; with keys {A, B}, setting [0] to B removes
                // A, the add of B fails, and only {B} remains.
                var key = smtpResponseCodes.Keys.ElementAt(index);
                smtpResponseCodes.TryRemove(key, out _);
                smtpResponseCodes.TryAdd(value, null);
            }
        }

        public void AddRange(IEnumerable<string> smtpResponseCodes)
        {
            foreach (var code in smtpResponseCodes)
            {
                Add(code);
            }
        }

        internal void SetDefaultValues()
        {
            // Each of 550, 553 and 554 is paired with enhanced codes 5.1.0, 5.7.1 and 5.7.9,
            // giving nine entries.
            Add("550 5.1.0");
            Add("553 5.1.0");
            Add("554 5.1.0");

            Add("550 5.7.1");
            Add("553 5.7.1");
            Add("554 5.7.1");

            Add("550 5.7.9");
            Add("553 5.7.9");
            Add("554 5.7.9");
        }

        public bool IsReadOnly => false;

        public void Add(string smtpResponseCode)
        {
            // TryAdd returns false for an existing code, so duplicates are dropped; a null code
            // throws ArgumentNullException.
            smtpResponseCodes.TryAdd(smtpResponseCode, null);
        }

        public bool Contains(string smtpResponseCode)
        {
            // Matching is exact and case-sensitive because the dictionary uses the default string
            // comparer.
            return smtpResponseCodes.ContainsKey(smtpResponseCode);
        }

        public bool Remove(string smtpResponseCode)
        {
            return smtpResponseCodes.TryRemove(smtpResponseCode, out _);
        }

        public void CopyTo(string[] array, int index)
        {
            smtpResponseCodes.Keys.CopyTo(array, index);
        }

        public int Count => smtpResponseCodes.Count;

        public object SyncRoot => ((ICollection)smtpResponseCodes).SyncRoot;

        public bool IsSynchronized => ((ICollection)smtpResponseCodes).IsSynchronized;

        public void CopyTo(Array array, int index)
        {
            // Takes the keys as an array so the non-generic Array target can be filled by
            // Array.CopyTo.
            var keys = smtpResponseCodes.Keys.ToArray();
            keys.CopyTo(array, index);
        }

        public void Clear()
        {
            smtpResponseCodes.Clear();
        }

        public IEnumerator<string> GetEnumerator()
        {
            // Enumerates the Keys snapshot, so codes added or removed during enumeration are not
            // seen.
            return smtpResponseCodes.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
