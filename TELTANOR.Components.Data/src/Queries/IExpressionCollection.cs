/*
 * Ordered list of IExpression items built on CollectionBase, with typed wrappers around its inner
 * list.
 */
namespace TELTANOR.Components.Data.Queries {

    using System;
    using System.Collections;

    public class IExpressionCollection :
        System.Collections.CollectionBase {

        public int Add(
            IExpression value) {

            return base.List.Add(value);
        }

        public void Remove(
            IExpression value) {

            // CollectionBase throws an ArgumentException when the value is not in the list, rather
            // than ignoring it.
            base.List.Remove(value);
        }

        public int IndexOf(
            IExpression value) {

            // Matches items by Equals and returns -1 when the value is absent.
            return base.List.IndexOf(value);
        }

        public void Insert(
            int index,
            IExpression value) {

            // An index equal to Count appends; a negative or larger index throws.
            base.List.Insert(index, value);
        }

        public bool Contains(
            IExpression value) {

            return base.List.Contains(value);
        }

        public void CopyTo(
            IExpression[] array,
            int index) {

            ((ICollection)base.List).CopyTo(array, index);
        }

        public IExpression this[int index] {
            get {
                return base.List[index] as
                    IExpression;
            }
        }
    }
}
