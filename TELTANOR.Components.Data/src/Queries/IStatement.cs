/*
 * Exposes the text of a statement through a single read-only Code property.
 */
namespace TELTANOR.Components.Data.Queries {

    public interface IStatement {

        string Code {
            get;
        }
    }
}
