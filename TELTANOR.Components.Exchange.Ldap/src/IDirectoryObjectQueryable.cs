using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TELTANOR.Components.Exchange.Ldap {
    /// <summary>
    /// A queryable that carries the filter built so far, the naming context, and whether hidden
    /// entries are included.
    /// </summary>
    public interface IDirectoryObjectQueryable : IQueryable, IEnumerable {
        string NamingContext { get; }

        DirectoryFilter DirectoryFilter { get; }

        bool IncludeHidden { get; set; }
    }

    /// <summary>
    /// The typed form of a directory queryable, yielding objects of type T.
    /// </summary>
    public interface IDirectoryObjectQueryable<T> : IDirectoryObjectQueryable, IQueryable<T>, IEnumerable<T> {
    }
}
