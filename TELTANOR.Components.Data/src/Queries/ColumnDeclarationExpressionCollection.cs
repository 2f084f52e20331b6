/*
 * Keeps an ordered, typed list of column declaration expressions on top of CollectionBase, passing
 * every call to its inner untyped list.
 */
namespace TELTANOR.Components.Data.Queries {

    using System;
    using System.Collections;

    public class ColumnDeclarationExpressionCollection :
        System.Collections.CollectionBase {

        public int Add(
            ColumnDeclarationExpression value) {

            // Returns the new item's position, which equals the count before the add;
            // CollectionBase rejects a null value.
            return base.List.Add(value);
        }

        public void Remove(
            ColumnDeclarationExpression value) {

            base.List.Remove(value);
        }

        public int IndexOf(
            ColumnDeclarationExpression value) {

            return base.List.IndexOf(value);
        }

        public void Insert(
            int index,
            ColumnDeclarationExpression value) {

            base.List.Insert(index, value);
        }

        public bool Contains(
            ColumnDeclarationExpression value) {

            return base.List.Contains(value);
        }

        public void CopyTo(
            ColumnDeclarationExpression[] array,
            int index) {

            ((ICollection)base.List).CopyTo(array, index);
        }

        public ColumnDeclarationExpression this[int index] {
            get {
                // An element of another type, which can only get in through the untyped IList
                // interface, reads back as null instead of throwing.
                return base.List[index] as
                    ColumnDeclarationExpression;
            }
        }
    }
}
