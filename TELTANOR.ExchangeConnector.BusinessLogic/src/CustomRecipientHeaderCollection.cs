/*
 * Keeps a set of header names as the keys of a concurrent dictionary whose values are always null,
 * and exposes them through both the generic and non-generic collection interfaces. Adding a name
 * that is already present does nothing, so each name appears once. Names are compared with the
 * default string comparer, which is exact and case-sensitive.
 */
using System.Linq ;
using System.Collections ;
using System.Collections.Concurrent ;
using System.Collections.Generic ;
   
namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class CustomRecipientHeaderCollection : ICollection<string> , ICollection
    {
        private readonly ConcurrentDictionary<string , string> customRecipientHeaders = new ConcurrentDictionary<string , string>() ;

        /// <summary>
        /// Indices follow the dictionary's current key enumeration order, which is not insertion
        /// order, so an index is a position in a snapshot. ElementAt walks the keys on every call,
        /// and an index past the end throws ArgumentOutOfRangeException.
        /// </summary>
        public string this[int index]
        {
            get => customRecipientHeaders.Keys.ElementAt( index ) ;
            // Replaces a name by removing the key at the index and adding the new name, so the new
            // name may land at a different index.
            set
            {
                var key = customRecipientHeaders.Keys.ElementAt( index ) ;
                customRecipientHeaders.TryRemove( key , out _ ) ;
                customRecipientHeaders.TryAdd( value , null ) ;
            }
        }

        /// <summary>
        /// Adds three common recipient headers; any that are already present stay in the set once.
        /// </summary>
        internal void SetDefaultValues()
        {
            Add( "X-Original-To" ) ;
            Add( "Delivered-To" ) ;
            Add( "Envelope-To" ) ;
        }

        /// <summary>
        /// A null name in the sequence makes the dictionary throw ArgumentNullException, and the
        /// names before it stay added.
        /// </summary>
        public void AddRange( IEnumerable<string> customRecipientHeaders )
        {
            foreach ( var customRecipientHeader in customRecipientHeaders )
            {
                this.customRecipientHeaders.TryAdd( customRecipientHeader , null ) ;
            }
        }

        public bool IsReadOnly => false ;

        public void Add( string header )
        {
            customRecipientHeaders.TryAdd( header , null ) ;
        }

        public bool Contains( string header )
        {
            return customRecipientHeaders.ContainsKey( header ) ;
        }
        public bool Remove( string header )
        {
            return customRecipientHeaders.TryRemove( header , out _ ) ;
        }

        public void CopyTo( string[] array , int index )
        {
            ICollection<string> collection = customRecipientHeaders.Keys ;
            collection.CopyTo( array , index ) ;
        }

        public int Count => customRecipientHeaders.Count ;

        public object SyncRoot
        {
            get
            {
                ICollection collection = customRecipientHeaders ;
                return collection.SyncRoot ;
            }
        } 

        public bool IsSynchronized
        {
            get
            {
                ICollection collection = customRecipientHeaders ;
                return collection.IsSynchronized ;
            }
        } 

        /// <summary>
        /// Copies a snapshot of the keys into a temporary string array first, so the target can be
        /// any array type that accepts strings.
        /// </summary>
        public void CopyTo( System.Array array , int index )
        {
            var keyArray = customRecipientHeaders.Keys.ToArray() ;
            keyArray.CopyTo( array , index ) ;
        }

        public void Clear()
        {
            customRecipientHeaders.Clear() ;
        }

        public IEnumerator<string> GetEnumerator()
        {
            return customRecipientHeaders.Keys.GetEnumerator() ;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator() ;
        }
    }
}
