/*
 * Read-only identity of a directory entry: its path, common name and SID.
 */
namespace TELTANOR.Components.Exchange.Ldap {
    public interface IDirectoryEntry {
        string Path { get; }

        string CommonName { get; }

        string Sid { get; }
    }
}
