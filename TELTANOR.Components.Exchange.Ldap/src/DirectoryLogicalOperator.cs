/*
 * Chooses whether a filter collection joins its parts with AND or OR.
 */
namespace TELTANOR.Components.Exchange.Ldap {
    public enum DirectoryLogicalOperator {
        And,
        Or
    }
}
