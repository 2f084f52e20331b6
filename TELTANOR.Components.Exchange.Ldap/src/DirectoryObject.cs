/*
 * Base directory object whose properties are filled from a DirectoryEntryWrapper by Load and
 * cannot be set by code outside the class. Each DirectoryAttributeTag mark links a property to its
 * directory attribute. Load is virtual, so derived types can read further attributes from the same
 * wrapper.
 */
using System.Security.Principal;
using TELTANOR.Components.Text;

namespace TELTANOR.Components.Exchange.Ldap
{
    public class DirectoryObject : IDirectoryEntry
    {
        #region Properties

        public string Path { get; private set; }

        [DirectoryAttributeTag(KnownDirectoryAttribute.Sid)]
        public string Sid { get; private set; }

        [DirectoryAttributeTag(KnownDirectoryAttribute.CommonName)]
        public string CommonName { get; private set; }

        [DirectoryAttributeTag(KnownDirectoryAttribute.DisplayName)]
        public string DisplayName { get; private set; }

        [DirectoryAttributeTag(KnownDirectoryAttribute.ObjectClass)]
        public DirectoryObjectClass? ObjectClass { get; private set; }

        [DirectoryAttributeTag(KnownDirectoryAttribute.ObjectCategory)]
        public string ObjectCategory { get; private set; }

        #endregion

        #region Methods

        protected internal virtual void Load(DirectoryEntryWrapper directoryEntryWrapper)
        {
            Path = directoryEntryWrapper.Path;
            Sid = directoryEntryWrapper.Sid;
            CommonName = directoryEntryWrapper.CommonName;
            DisplayName = directoryEntryWrapper.DisplayName;
            // Each read of the wrapper's ObjectClass fetches and converts the attribute again, so
            // it is read three times here.
            if (directoryEntryWrapper.ObjectClass != null && directoryEntryWrapper.ObjectClass.Length > 0)
            {
                // The last objectClass value is taken as the object's class. For ["top", "person",
                // "organizationalPerson", "user"], that is "user", which is parsed to
                // DirectoryObjectClass.User.
                string clazz = directoryEntryWrapper.ObjectClass[directoryEntryWrapper.ObjectClass.Length - 1];
                // Parses ignoring case; a class missing from the enumeration depends on the Parse
                // helper's handling. A dynamic distribution list's class is its tag, not its name.
                ObjectClass = clazz == DirectoryObjectClass.DynamicDistributionList.GetDirectoryAttributeTag() ? DirectoryObjectClass.DynamicDistributionList : clazz.Parse<DirectoryObjectClass>(true);
            }
            ObjectCategory = directoryEntryWrapper.ObjectCategory;
        }

        #endregion
    }
}
