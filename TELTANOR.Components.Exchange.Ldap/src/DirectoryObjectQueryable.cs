/*
 * LINQ queryable over directory objects of type T that holds a naming context and an optional base
 * filter. Query operators go through a DirectoryQueryProvider created on first use with this
 * object as its source. Expression is a constant node for this object, so the provider's
 * expression tree starts here. Enumerating runs a new search through a new ActiveDirectory for the
 * naming context, so it returns at most 100 results and fetches them again each time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace TELTANOR.Components.Exchange.Ldap
{
    public class DirectoryObjectQueryable<T> : IDirectoryObjectQueryable<T>
    {
        private DirectoryQueryProvider ldapQueryProvider;
        private readonly DirectoryFilter directoryFilter;

        public DirectoryObjectQueryable(string namingContext = null)
        {
            // A null context falls back to the process-wide default, which may contact the
            // directory on first use.
            NamingContext = namingContext ?? ActiveDirectory.DefaultNamingContext;
        }

        internal DirectoryObjectQueryable(DirectoryFilter directoryFilter, string namingContext)
        {
            NamingContext = namingContext;
            this.directoryFilter = directoryFilter;
        }

        private DirectoryQueryProvider LdapQueryProvider => ldapQueryProvider ?? (ldapQueryProvider = new DirectoryQueryProvider(this));

        public string NamingContext { get; }

        DirectoryFilter IDirectoryObjectQueryable.DirectoryFilter
        {
            get { return directoryFilter; }
        }

        bool IDirectoryObjectQueryable.IncludeHidden { get; set; }

        #region IQueryable members

        public Expression Expression => Expression.Constant(this);

        public Type ElementType => typeof(T);

        public IQueryProvider Provider => LdapQueryProvider;

        #endregion

        #region IEnumerable<T> members

        public IEnumerator<T> GetEnumerator()
        {
            // Without a base filter nothing is searched and the sequence is empty, as for any
            // queryable made with the public constructor.
            if (directoryFilter != null)
            {
                var activeDirectory = new ActiveDirectory(NamingContext);
                DirectoryFilter filter = this.CreateDirectoryFilter();
                return activeDirectory.FindObjects<T>(filter).GetEnumerator();
            }
            return Enumerable.Empty<T>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
