/*
 * Exposes an overall warning and per-property warnings looked up by name.
 */
namespace TELTANOR.Components.Data
{
    public interface IDataWarningInfo
    {
        string Warning { get; }
        string this[string propertyName] { get; }
    }
}
