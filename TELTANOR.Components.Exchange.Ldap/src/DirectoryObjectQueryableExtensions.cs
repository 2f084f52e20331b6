/*
 * Extension methods that narrow a directory queryable by object class or by attribute presence, or
 * that let hidden entries through. Each filtering method ANDs its new condition after any existing
 * filter. It returns a new DirectoryObjectQueryable with the same naming context and does not
 * change the input. The new queryables get only the filter and naming context, not IncludeHidden,
 * which only IncludeHiddenFromAddressLists sets. CreateDirectoryFilter is the read side, which the
 * query provider calls when a query runs.
 */
using System;

namespace TELTANOR.Components.Exchange.Ldap {
    public static class DirectoryObjectQueryableExtensions {
        /// <summary>
        /// ORs the objectClass tags of all seven DirectoryObjectClass values. This is the same
        /// filter IncludeObjectClasses builds when every flag is set, so an entry matches if any
        /// one of its object classes is among them.
        /// </summary>
        public static IDirectoryObjectQueryable<T> IncludeMailObjectClasses<T>(this IDirectoryObjectQueryable<T> queryable) where T : DirectoryObject, new() {
            var directoryFilter = new DirectoryFilterCollection(DirectoryLogicalOperator.Or);
            directoryFilter.Add(DirectoryFilter.Equal(KnownDirectoryAttribute.ObjectClass, DirectoryObjectClass.User.GetDirectoryAttributeTag(), true));
            directoryFilter.Add(DirectoryFilter.Equal(KnownDirectoryAttribute.ObjectClass, DirectoryObjectClass.Person.GetDirectoryAttributeTag(), true));
            directoryFilter.Add(DirectoryFilter.Equal(KnownDirectoryAttribute.ObjectClass, DirectoryObjectClass.OrganizationalPerson.GetDirectoryAttributeTag(), true));
            directoryFilter.Add(DirectoryFilter.Equal(KnownDirectoryAttribute.ObjectClass, DirectoryObjectClass.Contact.GetDirectoryAttributeTag(), true));
            directoryFilter.Add(DirectoryFilter.Equal(KnownDirectoryAttribute.ObjectClass, DirectoryObjectClass.PublicFolder.GetDirectoryAttributeTag(), true));
            directoryFilter.Add(DirectoryFilter.Equal(KnownDirectoryAttribute.ObjectClass, DirectoryObjectClass.Group.GetDirectoryAttributeTag(), true));
            directoryFilter.Add(DirectoryFilter.Equal(KnownDirectoryAttribute.ObjectClass, DirectoryObjectClass.DynamicDistributionList.GetDirectoryAttributeTag(), true));

            DirectoryFilter newDirectoryFilter;
            if (queryable.DirectoryFilter != null) {
                newDirectoryFilter = DirectoryFilter.And(queryable.DirectoryFilter, directoryFilter);
            } else {
                newDirectoryFilter = directoryFilter;
            }

            return new DirectoryObjectQueryable<T>(newDirectoryFilter, queryable.NamingContext);
        }

        /// <summary>
        /// Adds one objectClass equality for each flag set in objectClasses, in ascending value
        /// order. For User | Group (33) the OR holds user and group. For 0 no flag matches and the
        /// OR collection stays empty.
        /// </summary>
        public static IDirectoryObjectQueryable<T> IncludeObjectClasses<T>(this IDirectoryObjectQueryable<T> queryable, DirectoryObjectClass objectClasses) where T : DirectoryObject, new() {
            var directoryFilter = new DirectoryFilterCollection(DirectoryLogicalOperator.Or);
            foreach (DirectoryObjectClass directoryObjectClass in Enum.GetValues(typeof(DirectoryObjectClass))) {
                if (objectClasses.HasFlag(directoryObjectClass)) {
                    string directoryObjectClassTag = directoryObjectClass.GetDirectoryAttributeTag();
                    directoryFilter.Add(DirectoryFilter.Equal(KnownDirectoryAttribute.ObjectClass, directoryObjectClassTag, true));
                }
            }

            DirectoryFilter newDirectoryFilter;
            if (queryable.DirectoryFilter != null) {
                newDirectoryFilter = DirectoryFilter.And(queryable.DirectoryFilter, directoryFilter);
            } else {
                newDirectoryFilter = directoryFilter;
            }

            return new DirectoryObjectQueryable<T>(newDirectoryFilter, queryable.NamingContext);
        }

        /// <summary>
        /// Copies the filter and naming context into a new queryable and sets IncludeHidden through
        /// the IDirectoryObjectQueryable interface. CreateDirectoryFilter then leaves out the
        /// not-hidden condition for it.
        /// </summary>
        public static IDirectoryObjectQueryable<T> IncludeHiddenFromAddressLists<T>(this IDirectoryObjectQueryable<T> queryable) where T : DirectoryObject, new() {
            var newQueryable = new DirectoryObjectQueryable<T>(queryable.DirectoryFilter, queryable.NamingContext);
            ((IDirectoryObjectQueryable)newQueryable).IncludeHidden = true;
            return newQueryable;
        }

        /// <summary>
        /// Adds a presence test for the attribute, ANDed after any existing filter.
        /// </summary>
        public static IDirectoryObjectQueryable<T> HasAttribute<T>(this IDirectoryObjectQueryable<T> queryable, KnownDirectoryAttribute knownDirectoryAttribute) where T : DirectoryObject, new() {
            DirectoryFilter directoryFilter = DirectoryFilter.HasAttribute(knownDirectoryAttribute);

            DirectoryFilter newDirectoryFilter;
            if (queryable.DirectoryFilter != null) {
                newDirectoryFilter = DirectoryFilter.And(queryable.DirectoryFilter, directoryFilter);
            } else {
                newDirectoryFilter = directoryFilter;
            }

            return new DirectoryObjectQueryable<T>(newDirectoryFilter, queryable.NamingContext);
        }

        /// <summary>
        /// Three cases. With IncludeHidden set, the stored filter is returned as is, possibly null.
        /// With no stored filter, the not-hidden condition stands alone. Otherwise the two are
        /// ANDed.
        /// </summary>
        internal static DirectoryFilter CreateDirectoryFilter(this IDirectoryObjectQueryable queryable) {
            DirectoryFilter directoryFilter;
            if (queryable.IncludeHidden) {
                directoryFilter = queryable.DirectoryFilter;
            } else if (queryable.DirectoryFilter == null) {
                directoryFilter = DirectoryFilter.NotHiddenFromAddressLists;
            } else {
                directoryFilter = DirectoryFilter.And(queryable.DirectoryFilter, DirectoryFilter.NotHiddenFromAddressLists);
            }

            return directoryFilter;
        }
    }
}
