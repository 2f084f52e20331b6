/*
 * Lists keyword match modes; numbering starts at 1, so default(KeywordSearchType) is no member.
 */
namespace TELTANOR.Components
{
    public enum KeywordSearchType
    {
        Exact = 1,
        StartsWith = 2,
        Contains = 3,
        All = 4
    }
}
