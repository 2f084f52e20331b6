/*
 * Lists the date comparisons a search can use; the members take the implicit values 0, 1 and 2.
 */
namespace TELTANOR.Components
{
    public enum DateSearchTypes
    {
        Before,

        After,

        Equal
    }
}
