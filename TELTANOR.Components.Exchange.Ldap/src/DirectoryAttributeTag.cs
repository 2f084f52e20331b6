/*
 * Attribute that ties a member to a directory attribute name, given either as a
 * KnownDirectoryAttribute value or as a raw string; Tag returns the string when one was given and
 * otherwise the enum value's tag.
 */
using System;

namespace TELTANOR.Components.Exchange.Ldap
{
    public class DirectoryAttributeTag : Attribute
    {
        private readonly string tag;

        public DirectoryAttributeTag(KnownDirectoryAttribute knownDirectoryAttribute)
        {
            KnownDirectoryAttribute = knownDirectoryAttribute;
        }

        public DirectoryAttributeTag(string tag)
        {
            this.tag = tag;
        }

        public KnownDirectoryAttribute KnownDirectoryAttribute { get; }

        public string Tag
        {
            get { return tag ?? KnownDirectoryAttribute.GetDirectoryAttributeTag(); }
        }
    }
}
