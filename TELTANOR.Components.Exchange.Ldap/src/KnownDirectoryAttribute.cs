/*
 * Names the directory attributes that queries can filter on; each DirectoryObject property's
 * DirectoryAttributeTag points to one member, and the query provider turns comparisons and string
 * calls on that property into filters on this member.
 */
namespace TELTANOR.Components.Exchange.Ldap {
    /// <summary>
    /// Each member's tag is the directory attribute name that DirectoryFilter uses, so renaming a
    /// tag changes every query built on that member.
    /// </summary>
    public enum KnownDirectoryAttribute {
        #region IDirectoryEntry

        [DirectoryAttributeTag("objectSid")]
        Sid,

        [DirectoryAttributeTag("cn")]
        CommonName,

        #endregion

        [DirectoryAttributeTag("displayName")]
        DisplayName,

        [DirectoryAttributeTag("mail")]
        Mail,

        [DirectoryAttributeTag("mailNickName")]
        MailNickName,

        [DirectoryAttributeTag("homeMDB")]
        HomeMailboxDatabase,

        /// <summary>
        /// The query provider ORs a match on this attribute into Mail, TelephoneNumber and
        /// FacsimileTelephoneNumber filters, with SMTP: or EUM: patterns.
        /// </summary>
        [DirectoryAttributeTag("proxyAddresses")]
        ProxyAddresses,

        [DirectoryAttributeTag("objectClass")]
        ObjectClass,

        [DirectoryAttributeTag("objectCategory")]
        ObjectCategory,

        [DirectoryAttributeTag("sAMAccountName")]
        LegacyUserName,

        [DirectoryAttributeTag("telephoneNumber")]
        TelephoneNumber,

        /// <summary>
        /// Unlike TelephoneNumber, Mobile gets no EUM proxy match, so only the attribute itself is
        /// searched.
        /// </summary>
        [DirectoryAttributeTag("mobile")]
        Mobile,

        [DirectoryAttributeTag("facsimileTelephoneNumber")]
        FacsimileTelephoneNumber,

        [DirectoryAttributeTag("msExchResourceDisplay")]
        ResourceDisplay,

        [DirectoryAttributeTag("msExchHideFromAddressLists")]
        HideFromAddressLists,

        [DirectoryAttributeTag("anr")]
        AmbiguousName
    }
}
