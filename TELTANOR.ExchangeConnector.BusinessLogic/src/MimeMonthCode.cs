/*
 * Maps three-letter month abbreviations to month numbers 1 to 12, so parsing the name Mar as this
 * enum yields 3.
 */
namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public enum MimeMonthCode : int
    {
        Jan = 1,
        Feb = 2,
        Mar = 3,
        Apr = 4,
        May = 5,
        Jun = 6,
        Jul = 7,
        Aug = 8,
        Sep = 9,
        Oct = 10,
        Nov = 11,
        Dec = 12
    }
}
