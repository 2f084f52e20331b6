using System;
using System.Text;
using System.Collections.Specialized;

namespace TELTANOR.Components.Data
{
	/// <summary>
	/// Parts are kept in the order added and joined with " + " only at ToString; with no parts
	/// added the result is an empty string.
	/// </summary>
	public class StringConcatenationExpression
	{
		const string singleQuote = "'";
		const string twoSingleQuotes = "''";
		const string spaceInSingleQuotes = "' '";
		private StringCollection values = new StringCollection();

		/// <summary>
		/// Adds a value to the string concatenation expression. If <code>encloseQuotes</code>
		/// is true, single quotes will be added around the value, and any existing single quotes
		/// in the string will be doubled.
		/// </summary>
		public void Add(String value, Boolean encloseQuotes)
		{
			if (encloseQuotes == true)
			{
				// Doubling each quote keeps the value inside one literal, e.g. O'Neil becomes
				// 'O''Neil'. A null value throws here.
				values.Add(singleQuote + value.Replace(singleQuote, twoSingleQuotes) + singleQuote);
			}
			else
			{
				// Unquoted parts go in exactly as given, so they are read as SQL rather than as
				// literal text.
				values.Add(value);
			}
		}

		/// <summary>
		/// Adds a single space string to the string concatenation expression.
		/// </summary>
		public void AddSpace()
		{
			values.Add(spaceInSingleQuotes);
		}

		/// <summary>
		/// Returns the string formatted so it can be executed in a SQL expression.
		/// </summary>
		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();
			Boolean first = true;

			foreach (String value in values)
			{
				if (first == true)
				{
					first = false;
					sb.Append(value);
				}
				else
				{
					// The separator goes before every part except the first, so there is no
					// leading or trailing " + ".
					sb.AppendFormat(" + {0}", value);
				}
			}
			return sb.ToString();
		}
	}
}
