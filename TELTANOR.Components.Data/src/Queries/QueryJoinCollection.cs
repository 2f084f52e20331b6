/*
 * Typed, ordered list of QueryJoin entries built on CollectionBase, in which each member forwards
 * to the inner list.
 */
namespace TELTANOR.Components.Data.Queries {

    using System;
    using System.Collections;

    public class QueryJoinCollection :
        System.Collections.CollectionBase {

        public int Add(
            QueryJoin value) {

            // CollectionBase refuses a null join.
            return base.List.Add(value);
        }

        public void Remove(
            QueryJoin value) {

            // Removes only the first matching entry; a missing entry makes CollectionBase throw an
            // ArgumentException.
            base.List.Remove(value);
        }

        public int IndexOf(
            QueryJoin value) {

            return base.List.IndexOf(value);
        }

        public void Insert(
            int index,
            QueryJoin value) {

            base.List.Insert(index, value);
        }

        public bool Contains(
            QueryJoin value) {

            return base.List.Contains(value);
        }

        public void CopyTo(
            QueryJoin[] array,
            int index) {

            ((ICollection)base.List).CopyTo(array, index);
        }

        public QueryJoin this[int index] {
            get {
                // An index outside 0 to Count-1 throws ArgumentOutOfRangeException from the inner
                // list.
                return base.List[index] as
                    QueryJoin;
            }
        }
    }
}
