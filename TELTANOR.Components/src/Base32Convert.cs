using System;
using System.Text;

namespace TELTANOR.Components
{
  /// <summary>
  /// quick and dirty base32 conversion class.
  /// </summary>
  public sealed class Base32Convert
  {
    private const string baseNums = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

    // Disallow instance creation
    private Base32Convert()
    {

    }
  

    /// <summary>
    /// Takes a byte array and returns its Base32 representation
    /// </summary>
  
    public static string ToBase32String(byte[] bytes)
    {
      var result = 0L; 
      var sb = new StringBuilder();

      // Reads only bytes 0 to 7, in machine byte order; an array shorter than eight bytes throws.
      result = System.BitConverter.ToInt64(bytes, 0);
      // The sign is dropped, so a value and its negation give the same code.
      result = Math.Abs(result);

      // A zero value skips the loop and returns an empty string.
      while (result > 0)
      {
        // Only the first 32 characters (0-9, A-V) can be picked; for example, 40 gives 1 remainder
        // 8, so "18".
        var rem = result - (32 * (result / 32));	// Calculate remainder
        sb.Insert(0, baseNums.Substring((int) rem, 1)); // Insert new number into return
        result /= 32;                               // Reset total to be used again.
      }

      return sb.ToString();
    }

    /// <summary>
    /// Takes a Base32 String and returns the decoded bytes
    /// </summary>
    public static Byte[] FromBase32String(string text)
    {
      var result = 0L;      

      for (var i = 0; i != text.Length; i++)
      {
        // Turns each character, from the last one on, into its value and adds that value times its weight to result.
        result =  (long) ((baseNums.IndexOf(text.Substring(text.Length - i - 1, 1))) * Math.Pow(32, i)) + result;
      }

      // The bytes come back in machine byte order.
      return  BitConverter.GetBytes(result);
    }
    }
}
