/*
 * Flags for directory object classes. Each is a distinct power of two, so values can be combined.
 * The DirectoryAttributeTag on each holds the objectClass text that is written into LDAP filters.
 */
using System;

namespace TELTANOR.Components.Exchange.Ldap {
    [Flags]
    public enum DirectoryObjectClass {
        [DirectoryAttributeTag("user")]
        User = 1,

        [DirectoryAttributeTag("person")]
        Person = 2,

        [DirectoryAttributeTag("organizationalPerson")]
        OrganizationalPerson = 4,

        [DirectoryAttributeTag("contact")]
        Contact = 8,

        [DirectoryAttributeTag("publicFolder")]
        PublicFolder = 16,

        [DirectoryAttributeTag("group")]
        Group = 32,

        [DirectoryAttributeTag("msExchDynamicDistributionList")]
        DynamicDistributionList = 64
    }
}
