/*
 * Lists the four ways a date can be compared against a search value.
 */
namespace TELTANOR.Components
{
    public enum DateSearchType
    {
        Before,
        After,
        Equal,
        Between
    }
}
