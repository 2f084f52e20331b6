/*
 * Returns true when a match found at indexOfValue would end exactly at the string's end. For
 * example, with a string of length 10 and a value of length 3, index 7 gives true.
 */
namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public static class StringExtensions
    {
        public static bool EndsWith(this string theString, int indexOfValue, int lengthOfValue)
        {
            return (indexOfValue == (theString.Length - lengthOfValue));
        }
    }
}
