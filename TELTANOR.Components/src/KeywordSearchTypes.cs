/*
 * Lists keyword match modes, numbered from 1 so the default value 0 matches no named mode.
 */
namespace TELTANOR.Components
{
    public enum KeywordSearchTypes
    {
        StartsWith = 1,

        Contains = 2,

        Exact = 3
    }
}
