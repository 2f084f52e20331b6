/*
 * Joins child filters into one LDAP filter string under a single logical operator and exposes the
 * children as an editable collection. ToString wraps each child in parentheses unless its text
 * already starts and ends with them. It then places the result in an outer pair led by the
 * operator sign. Children are rendered only when ToString is called, so changes made after
 * construction appear in the next rendering.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace TELTANOR.Components.Exchange.Ldap
{
    public class DirectoryFilterCollection : DirectoryFilter, ICollection<DirectoryFilter>
    {
        private readonly List<DirectoryFilter> filters = new List<DirectoryFilter>();

        /// <summary>
        /// Passing no filters gives an empty group.
        /// </summary>
        internal DirectoryFilterCollection(DirectoryLogicalOperator logicalOperator, params DirectoryFilter[] filters)
        {
            LogicalOperator = logicalOperator;
            this.filters.AddRange(filters);
        }

        public DirectoryLogicalOperator LogicalOperator { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("(");

            // And gives "&", Or gives "|", and any other operator adds no sign. An And over
            // "objectClass=user" and "(mail=*)" renders "(&(objectClass=user)(mail=*))", and an
            // empty And renders "(&)".
            if (LogicalOperator == DirectoryLogicalOperator.And)
            {
                sb.Append("&");
            }
            else if (LogicalOperator == DirectoryLogicalOperator.Or)
            {
                sb.Append("|");
            }

            foreach (DirectoryFilter filter in filters)
            {
                string expression = filter.ToString();
                if (expression.StartsWith("(") && expression.EndsWith(")"))
                {
                    sb.Append(expression);
                }
                else
                {
                    sb.Append("(" + expression + ")");
                }
            }

            sb.Append(")");
            return sb.ToString();
        }

        #region ICollection<DirectoryFilter> Members

        public void Add(DirectoryFilter filter)
        {
            filters.Add(filter);
        }

        public void Clear()
        {
            filters.Clear();
        }

        public bool Contains(DirectoryFilter filter)
        {
            return filters.Contains(filter);
        }

        public void CopyTo(DirectoryFilter[] array, int arrayIndex)
        {
            filters.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return filters.Count; }
        }

        public bool IsReadOnly
        {
            // Always writable: Add, Remove and Clear change the list that ToString renders.
            get { return false; }
        }

        public bool Remove(DirectoryFilter filter)
        {
            return filters.Remove(filter);
        }

        #endregion

        #region IEnumerable<DirectoryFilter> Members

        public IEnumerator<DirectoryFilter> GetEnumerator()
        {
            return filters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return filters.GetEnumerator();
        }

        #endregion
    }
}
