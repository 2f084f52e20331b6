/*
 * Names two kinds of resource: equipment and room.
 */
namespace TELTANOR.Components.Exchange.Ldap {
    public enum ExchangeResourceType {
        Equipment,
        Room
    }
}
