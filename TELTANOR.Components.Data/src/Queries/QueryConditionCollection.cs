/*
 * Ordered list of query conditions that wraps CollectionBase, casting between QueryCondition and
 * the untyped inner list in each member.
 */
namespace TELTANOR.Components.Data.Queries {

    using System;
    using System.Collections;

    public class QueryConditionCollection :
        System.Collections.CollectionBase {

        public int Add(
            QueryCondition value) {

            return base.List.Add(value);
        }

        public void Remove(
            QueryCondition value) {

            base.List.Remove(value);
        }

        public int IndexOf(
            QueryCondition value) {

            return base.List.IndexOf(value);
        }

        public void Insert(
            int index,
            QueryCondition value) {

            base.List.Insert(index, value);
        }

        public bool Contains(
            QueryCondition value) {

            // Compares with Equals, which is reference identity unless QueryCondition overrides
            // it.
            return base.List.Contains(value);
        }

        /// <summary>
        /// Copies in list order starting at index of the target array, which must have room for
        /// every item or an ArgumentException follows.
        /// </summary>
        public void CopyTo(
            QueryCondition[] array,
            int index) {

            ((ICollection)base.List).CopyTo(array, index);
        }

        public QueryCondition this[int index] {
            get {
                return base.List[index] as
                    QueryCondition;
            }
        }
    }
}
