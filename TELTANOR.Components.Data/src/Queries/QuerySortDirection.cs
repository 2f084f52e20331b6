/*
 * The two sort orders; Ascending has the value 0 and so is the default.
 */
namespace TELTANOR.Components.Data.Queries {

    public enum QuerySortDirection {

        Ascending,

        Descending
    }
}
