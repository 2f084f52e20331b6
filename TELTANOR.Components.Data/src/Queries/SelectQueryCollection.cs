/*
 * Holds SelectQueryBuilder instances in order through CollectionBase, exposing typed add, search,
 * copy and indexed read.
 */
namespace TELTANOR.Components.Data.Queries {

    using System;
    using System.Collections;

    public class SelectQueryCollection :
        System.Collections.CollectionBase {

        public int Add(
            SelectQueryBuilder value) {

            // Returns the position the builder was stored at; for example, it returns 3 when three
            // were already present.
            return base.List.Add(value);
        }

        public void Remove(
            SelectQueryBuilder value) {

            base.List.Remove(value);
        }

        public int IndexOf(
            SelectQueryBuilder value) {

            return base.List.IndexOf(value);
        }

        public void Insert(
            int index,
            SelectQueryBuilder value) {

            // Shifts the item at index and those after it up by one; index may equal Count to
            // append.
            base.List.Insert(index, value);
        }

        public bool Contains(
            SelectQueryBuilder value) {

            return base.List.Contains(value);
        }

        public void CopyTo(
            SelectQueryBuilder[] array,
            int index) {

            ((ICollection)base.List).CopyTo(array, index);
        }

        public SelectQueryBuilder this[int index] {
            get {
                return base.List[index] as
                    SelectQueryBuilder;
            }
        }
    }
}
