/*
 * Defines a warning contract shaped like IDataErrorInfo: one overall message plus one message per
 * property.
 */
namespace TELTANOR.Components
{
    public interface IDataWarningInfo
    {
        string Warning { get; }

        string this[string propertyName] { get; }
    }
}
