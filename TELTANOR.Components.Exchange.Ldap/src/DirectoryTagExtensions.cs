/*
 * Reads the DirectoryAttributeTag text of an enum value, or falls back to the value's name when
 * the tag is missing or empty. It expects a single named value: a combined flags value has no
 * matching field, and the attribute lookup then receives null.
 */
using System;

namespace TELTANOR.Components.Exchange.Ldap {
    internal static class DirectoryTagExtensions {
        public static string GetDirectoryAttributeTag(this Enum enumValue) {
            Type type = enumValue.GetType();
            string name = enumValue.ToString();
            string tag = ((DirectoryAttributeTag)Attribute.GetCustomAttribute(type.GetField(name), typeof(DirectoryAttributeTag)))?.Tag;
            if (string.IsNullOrEmpty(tag)) {
                tag = enumValue.ToString();
            }
            return tag;
        }
    }
}
