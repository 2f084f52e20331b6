/*
 * Reverses composite formatting: FormattedString holds an input text and, given a format such as
 * "Age: {0} years", recovers the typed values that fill its placeholders. GetFormatTokens splits
 * the format into literal and placeholder tokens. The private Parse walks the text, matching each
 * literal exactly and taking each placeholder's value as the text up to the next literal's first
 * occurrence. ParseValueToken then converts that text after raising ParseArgument. The generic
 * Parse overloads, for one to ten values, build the type list, run this process and cast the
 * results. FormatStringUtility separately extracts or builds a "{index:format}" item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTANOR.Components.Text
{
	public static class FormatStringUtility
	{
		/// <summary>
		/// Needs '{', '}' and ':' somewhere in the text and returns the third piece of a split on
		/// those characters; "{0:N2}" splits into "", "0", "N2", "" and gives "N2". Otherwise it
		/// returns null.
		/// </summary>
		public static string ExtractFormatString (string compositeFormatString)
		{
			if (compositeFormatString.IndexOf ("{") >= 0 && compositeFormatString.IndexOf ("}") >= 0 && compositeFormatString.IndexOf (":") >= 0)
			{
				var tokens = compositeFormatString.Split ('{', ':', '}');
				var formatString = tokens [2];
				return formatString;
			}
			else
			{
				return null;
			}
		}

		public static string CreateCompositeFormatString (string formatString, int index = 0)
		{
			// Doubled braces are written as literal braces, so ("N2", 1) gives "{1:N2}".
			return string.Format ("{{{0}:{1}}}", index, formatString);
		}
	}

	public class FormattedString
	{
		/// <summary>
		/// Raised for each value that is neither a string nor blank, before conversion; the value
		/// converted is read back from the event args afterwards.
		/// </summary>
		public event EventHandler<ParseEventArgs> ParseArgument;

		/// <summary>
		/// When true, Parse throws if fewer placeholders were reached in the text than types were
		/// requested.
		/// </summary>
		public bool RequireAllArguments { get; set; } = true;

		public FormattedString (string value)
		{
			Value = value;
		}

		public string Value { get; }

		/// <summary>
		/// When set, surrounding whitespace is removed from each captured value before conversion,
		/// string values included.
		/// </summary>
		public bool TrimArguments { get; set; }

		/// <summary>
		/// When false, a value that fails with a format or overflow error is left unset and comes
		/// back as the type's default.
		/// </summary>
		public bool ThrowExceptionOnInvalidFormat { get; set; }

		protected virtual void OnParseArgument (ParseEventArgs e)
		{
			ParseArgument?.Invoke (this, e);
		}

		/// <summary>
		/// Produces tokens in format order. A placeholder opens at a digit that follows an
		/// unescaped '{' and closes when the loop reaches its '}', which sets Length. "{{" and "}}"
		/// start literal tokens that hold a single brace.
		/// </summary>
		private List<FormattedStringToken> GetFormatTokens (string format, Type[] argTypes)
		{
			var tokens = new List<FormattedStringToken> (argTypes.Length);

			//Can't determine ambiguity until after the close of the argument token
			bool waitingForCloseBrace = false;

			FormattedStringToken currentToken = null;

			for (int i = 0; i < format.Length; i++)
			{
				char c = format [i];
				switch (c)
				{
					case '{':
						if (format.Length > i + 1 && format [i + 1] == '{')
						{
							//Escape characters - interpret as literal
							currentToken = CreateLiteralToken (format, i);
							tokens.Add (currentToken);
							i = currentToken.EndIndex - 1;
							continue;
						}
						else
						{
							waitingForCloseBrace = true;
							continue;
						}

					case '}':
						if (waitingForCloseBrace)
						{
							//Found argument - adjust token length
							waitingForCloseBrace = false;
							currentToken.Length = i - currentToken.StartIndex + 1;
							continue;
						}
						else if (format.Length > i + 1 && format [i + 1] == '}')
						{
							//Escape characters - interpret as literal
							i++;
							// i now points at the second '}', which CreateLiteralToken keeps as
							// one literal brace.
							currentToken = CreateLiteralToken (format, i);
							tokens.Add (currentToken);
							i = currentToken.EndIndex - 1;
							continue;
						}
						else
						{
							// A lone '}' outside a placeholder is skipped and produces no token.
							continue;
						}

					default:
						// Only a digit right after '{' opens a placeholder; any other character
						// starts a literal, even one that follows '{'.
						if (waitingForCloseBrace && char.IsNumber (c))
						{
							//Conditions for ambiguity - look for consecutive numeric characters, which indicate a multi-digit argument index
							if (currentToken?.ArgumentType != null)
							{
								//Two argument tokens back-to-back is ambiguous
								throw new
									ArgumentException ("The format string cannot contain consecutive arguments without separating characters.",
										nameof (format));
							}
							// The placeholder index must be below the number of requested types,
							// because it indexes argTypes.
							currentToken = CreateArgumentToken (format, argTypes, i);
							//Repeated argument index is ambiguous per the standard parsing algorithm
							if (!currentToken.ArgumentIndex.HasValue ||
								!tokens.Any (t => t.ArgumentIndex == currentToken.ArgumentIndex))
							{
								tokens.Add (currentToken);
							}
							else
							{
								throw new ArgumentException ("Arguments cannot be repeated in the format string.", nameof (format));
							}
							// Stops just before the '}' so the next pass takes the '}' case and
							// sets the token's Length; for "{12}" that is 4.
							i = currentToken.EndIndex - 1;
						}
						else
						{
							currentToken = CreateLiteralToken (format, i);
							tokens.Add (currentToken);
							i = currentToken.EndIndex - 1;
						}
						continue;
				}
			}

			return tokens;
		}

		/// <summary>
		/// Scans from the first digit to the next '}', and everything between must convert to an
		/// integer, so a placeholder may hold only its index. Literal, StartIndex and EndIndex
		/// cover the braces, with EndIndex at the '}'.
		/// </summary>
		private FormattedStringToken CreateArgumentToken (string format, Type[] argTypes, int i)
		{
			//Go until close brace or end of string, whichever comes first
			var j = i + 1;
			while (j < format.Length)
			{
				char t = format [j];
				if (t == '}')
				{
					break;
				}
				else
				{
					j++;
					continue;
				}
			}

			var rawArgIndex = format.Substring (i, j - i);

			var argToken = new FormattedStringToken
			{
				Literal = format.Substring (i - 1, j - i + 2),
				StartIndex = i - 1,
				EndIndex = j,
				ArgumentIndex = Convert.ToInt32 (rawArgIndex),
				ArgumentType = argTypes [Convert.ToInt32 (rawArgIndex)]
			};
			return argToken;
		}

		/// <summary>
		/// Copies from i up to the next unescaped '{', turning "{{" and "}}" into one brace each.
		/// Length is the copied count, which is what the text is matched against; EndIndex is the
		/// first format position not consumed. For "a{{b{0}" it gives "a{b", Length 3, EndIndex 4.
		/// </summary>
		private FormattedStringToken CreateLiteralToken (string format, int i)
		{
			var literalChars = new char [format.Length - i + 1];

			//Copy characters until unescaped open brace or end of string, whichever comes first
			int j;
			int k = 0;
			for (j = i; j < format.Length && k < literalChars.Length; j++)
			{
				char c = format [j];
				if (c == '{')
				{
					if (j < format.Length - 1 && format [j + 1] == '{')
					{
						//Escaped open brace - insert as literal
						literalChars [k] = c;
						j++;
						k++;
					}
					else
					{
						//End of literal
						break;
					}
				}
				else if (c == '}')
				{
					if (j < format.Length - 1 && format [j + 1] == '}')
					{
						//Escaped close brace - insert as literal
						literalChars [k] = c;
						j++;
					}
					else
					{
						//Insert as literal
						literalChars [k] = c;
					}
					k++;
				}
				else
				{
					literalChars [k] = c;
					k++;
				}
			}

			var literalToken = new FormattedStringToken
			{
				Literal = new string (literalChars, 0, k),
				StartIndex = i,
				EndIndex = j,
				Length = k
			};
			return literalToken;
		}

		/// <summary>
		/// True only when all Length characters of the literal appear in the text starting at i; a
		/// match cut off by the end of the text fails.
		/// </summary>
		private bool ParseLiteralToken (FormattedStringToken token, int i)
		{
			if (Value [i] == token.Literal [0])
			{
				int j;
				for (j = 0; j < token.Length && i + j < Value.Length; j++)
				{
					if (Value [i + j] != token.Literal [j])
					{
						break;
					}
				}

				var foundMatch = j == token.Length;
				return foundMatch;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Takes the text from i up to the first full occurrence of the following literal, or to
		/// the end when the placeholder is last. If that literal never appears, count stays 0 and
		/// the slot is left unset.
		/// </summary>
		private void ParseValueToken (FormattedStringToken token, FormattedStringToken nextToken, int i, object[] argValues)
		{
			int count;

			//No next token means run to end of string
			if (nextToken == null)
			{
				count = Value.Length - i;
			}
			else
			{
				//Find next matching character
				int j = 0;
				int k;
				for (k = i; k < Value.Length; k++)
				{
					if (Value [k] == nextToken.Literal [0])
					{
						//Possible match - verify
						for (j = 1; j < nextToken.Length && k + j < Value.Length; j++)
						{
							if (Value [k + j] != nextToken.Literal [j])
							{
								break;
							}
						}

						if (j == nextToken.Length)
						{
							//Found match
							break;
						}
					}
				}

				if (j == nextToken.Length)
				{
					//Found string
					count = k - i;
				}
				else
				{
					//No string found
					count = 0;
				}
			}

			//Parse out argument
			if (count > 0)
			{
				string rawArgValue = Value.Substring (i, count);

				//Trim
				if (TrimArguments)
				{
					rawArgValue = rawArgValue.Trim ();
				}

				Type argType = token.ArgumentType;
				object argValue;
				//Check for string; treat as special case
				if (argType == typeof (string))
				{
					// Strings skip both the event and conversion, so whitespace-only text is kept
					// as it is.
					argValue = rawArgValue;
				}
				else if (!string.IsNullOrWhiteSpace(rawArgValue))
				{
					//Check for nullable argument
					if (argType.IsGenericType && argType.GetGenericTypeDefinition () == typeof (Nullable<>))
					{
						// A nullable type is converted through its underlying type, so int? is
						// converted as int.
						argType = argType.GetGenericArguments () [0];
					}

					try
					{
						//Parse argument event
						var parseArgumentEventArgs = new ParseEventArgs (argType, rawArgValue);
						OnParseArgument (parseArgumentEventArgs);

						//Parse and cast primitive types
						argValue = Convert.ChangeType (parseArgumentEventArgs.Value, argType);
					}
					catch (Exception ex) when (ex is FormatException || ex is OverflowException)
					{
						// Only format and overflow errors reach this point; other exception types
						// propagate.
						if (ThrowExceptionOnInvalidFormat)
						{
							throw;
						}
						else
						{
							argValue = null;
						}
					}
				}
				else
				{
					argValue = null;
				}

				//Set argument value
				if (argValue != null)
				{
					// A null value leaves the slot null, which the generic Parse overloads turn
					// into default(T).
					argValues [token.ArgumentIndex.Value] = argValue;
				}
			}
		}

		/// <summary>
		/// Consumes formatTokens front to back while i walks the text. A literal that does not
		/// match at i is retried at i+1, so leading text and each placeholder's value are passed
		/// over by this scan; a placeholder itself does not advance i. The return counts
		/// placeholders reached, including those left empty.
		/// </summary>
		private int Parse (string format, Type[] argTypes, object[] argValues)
		{
			var formatTokens = GetFormatTokens (format, argTypes);

			int parsedArguments = 0;

			// With "Age: 42 years" and "Age: {0} years", the first literal ends at 4, the
			// placeholder at 5 captures "42", and " years" is found at 7 after failed tries at 5
			// and 6; the result is 1.
			for (int i = 0; i < Value.Length && formatTokens.Count > 0; i++)
			{
				FormattedStringToken token = formatTokens [0];
				if (token.ArgumentType == null)
				{
					//Parse and advance i past literal
					if (ParseLiteralToken (token, i))
					{
						i += token.Length - 1;
						formatTokens.RemoveAt (0);
					}
					else
					{
						continue;
					}
				}
				else
				{
					//Get trailing literal token, if following
					FormattedStringToken nextToken;
					if (formatTokens.Count > 1)
					{
						nextToken = formatTokens [1];
					}
					else
					{
						nextToken = null;
					}

					//Parse out argument
					ParseValueToken (token, nextToken, i, argValues);

					//Advance
					formatTokens.RemoveAt (0);
					parsedArguments++;
					//Re-examine this position so a literal directly after an empty value still matches
					i--;
				}
			}

			// Placeholders still queued when the text runs out are not counted: "Age: " against
			// "Age: {0}" returns 0.
			return parsedArguments;
		}

		private object[] Parse (string format, Type[] argTypes)
		{
			var argValues = new object [argTypes.Length];
			var parsedArguments = Parse (format, argTypes, argValues);

			if (RequireAllArguments && parsedArguments < argValues.Length)
			{
				throw new ArgumentException ("One or more arguments did not match the format string, and RequireAllArguments is set to true.",
					nameof (format));
			}

			return argValues;
		}

		/// <summary>
		/// Placeholder {n} fills the n-th out parameter, and slots left null come back as
		/// default(T0). The larger overloads follow the same pattern.
		/// </summary>
		public void Parse<T0> (string format, out T0 arg0)
		{
			var argTypes = new [] { typeof (T0) };

			var argValues = Parse (format, argTypes);

			arg0 = (T0) (argValues [0] ?? default (T0));
		}

		public void Parse<T0, T1> (string format, out T0 arg0, out T1 arg1)
		{
			var argTypes = new [] { typeof (T0), typeof (T1) };

			var argValues = Parse (format, argTypes);

			arg0 = (T0) (argValues [0] ?? default (T0));
			arg1 = (T1) (argValues [1] ?? default (T1));
		}

		public void Parse<T0, T1, T2> (string format, out T0 arg0, out T1 arg1, out T2 arg2)
		{
			var argTypes = new [] { typeof (T0), typeof (T1), typeof (T2) };

			var argValues = Parse (format, argTypes);

			arg0 = (T0) (argValues [0] ?? default (T0));
			arg1 = (T1) (argValues [1] ?? default (T1));
			arg2 = (T2) (argValues [2] ?? default (T2));
		}

		public void Parse<T0, T1, T2, T3> (string format, out T0 arg0, out T1 arg1, out T2 arg2, out T3 arg3)
		{
			var argTypes = new [] { typeof (T0), typeof (T1), typeof (T2), typeof (T3) };

			var argValues = Parse (format, argTypes);

			arg0 = (T0) (argValues [0] ?? default (T0));
			arg1 = (T1) (argValues [1] ?? default (T1));
			arg2 = (T2) (argValues [2] ?? default (T2));
			arg3 = (T3) (argValues [3] ?? default (T3));
		}

		public void Parse<T0, T1, T2, T3, T4> (string format, out T0 arg0, out T1 arg1, out T2 arg2, out T3 arg3, out T4 arg4)
		{
			var argTypes = new [] { typeof (T0), typeof (T1), typeof (T2), typeof (T3), typeof (T4) };

			var argValues = Parse (format, argTypes);

			arg0 = (T0) (argValues [0] ?? default (T0));
			arg1 = (T1) (argValues [1] ?? default (T1));
			arg2 = (T2) (argValues [2] ?? default (T2));
			arg3 = (T3) (argValues [3] ?? default (T3));
			arg4 = (T4) (argValues [4] ?? default (T4));
		}

		public void Parse<T0, T1, T2, T3, T4, T5> (string format, out T0 arg0, out T1 arg1, out T2 arg2, out T3 arg3, out T4 arg4, out T5 arg5)
		{
			var argTypes = new [] { typeof (T0), typeof (T1), typeof (T2), typeof (T3), typeof (T4), typeof (T5) };

			var argValues = Parse (format, argTypes);

			arg0 = (T0) (argValues [0] ?? default (T0));
			arg1 = (T1) (argValues [1] ?? default (T1));
			arg2 = (T2) (argValues [2] ?? default (T2));
			arg3 = (T3) (argValues [3] ?? default (T3));
			arg4 = (T4) (argValues [4] ?? default (T4));
			arg5 = (T5) (argValues [5] ?? default (T5));
		}

		public void Parse<T0, T1, T2, T3, T4, T5, T6> (string format, out T0 arg0, out T1 arg1, out T2 arg2, out T3 arg3, out T4 arg4,
			out T5 arg5, out T6 arg6)
		{
			var argTypes = new [] { typeof (T0), typeof (T1), typeof (T2), typeof (T3), typeof (T4), typeof (T5), typeof (T6) };

			var argValues = Parse (format, argTypes);

			arg0 = (T0) (argValues [0] ?? default (T0));
			arg1 = (T1) (argValues [1] ?? default (T1));
			arg2 = (T2) (argValues [2] ?? default (T2));
			arg3 = (T3) (argValues [3] ?? default (T3));
			arg4 = (T4) (argValues [4] ?? default (T4));
			arg5 = (T5) (argValues [5] ?? default (T5));
			arg6 = (T6) (argValues [6] ?? default (T6));
		}

		public void Parse<T0, T1, T2, T3, T4, T5, T6, T7> (string format, out T0 arg0, out T1 arg1, out T2 arg2, out T3 arg3, out T4 arg4,
			out T5 arg5, out T6 arg6, out T7 arg7)
		{
			var argTypes = new [] { typeof (T0), typeof (T1), typeof (T2), typeof (T3), typeof (T4), typeof (T5), typeof (T6),
				typeof (T7) };

			var argValues = Parse (format, argTypes);

			arg0 = (T0) (argValues [0] ?? default (T0));
			arg1 = (T1) (argValues [1] ?? default (T1));
			arg2 = (T2) (argValues [2] ?? default (T2));
			arg3 = (T3) (argValues [3] ?? default (T3));
			arg4 = (T4) (argValues [4] ?? default (T4));
			arg5 = (T5) (argValues [5] ?? default (T5));
			arg6 = (T6) (argValues [6] ?? default (T6));
			arg7 = (T7) (argValues [7] ?? default (T7));
		}

		public void Parse<T0, T1, T2, T3, T4, T5, T6, T7, T8> (string format, out T0 arg0, out T1 arg1, out T2 arg2, out T3 arg3,
			out T4 arg4, out T5 arg5, out T6 arg6, out T7 arg7, out T8 arg8)
		{
			var argTypes = new [] { typeof (T0), typeof (T1), typeof (T2), typeof (T3), typeof (T4), typeof (T5), typeof (T6),
				typeof (T7), typeof (T8) };

			var argValues = Parse (format, argTypes);

			arg0 = (T0) (argValues [0] ?? default (T0));
			arg1 = (T1) (argValues [1] ?? default (T1));
			arg2 = (T2) (argValues [2] ?? default (T2));
			arg3 = (T3) (argValues [3] ?? default (T3));
			arg4 = (T4) (argValues [4] ?? default (T4));
			arg5 = (T5) (argValues [5] ?? default (T5));
			arg6 = (T6) (argValues [6] ?? default (T6));
			arg7 = (T7) (argValues [7] ?? default (T7));
			arg8 = (T8) (argValues [8] ?? default (T8));
		}

		public void Parse<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> (string format, out T0 arg0, out T1 arg1, out T2 arg2, out T3 arg3,
			out T4 arg4, out T5 arg5, out T6 arg6, out T7 arg7, out T8 arg8, out T9 arg9)
		{
			var argTypes = new [] { typeof (T0), typeof (T1), typeof (T2), typeof (T3), typeof (T4), typeof (T5), typeof (T6),
				typeof (T7), typeof (T8), typeof (T9) };

			var argValues = Parse (format, argTypes);

			arg0 = (T0) (argValues [0] ?? default (T0));
			arg1 = (T1) (argValues [1] ?? default (T1));
			arg2 = (T2) (argValues [2] ?? default (T2));
			arg3 = (T3) (argValues [3] ?? default (T3));
			arg4 = (T4) (argValues [4] ?? default (T4));
			arg5 = (T5) (argValues [5] ?? default (T5));
			arg6 = (T6) (argValues [6] ?? default (T6));
			arg7 = (T7) (argValues [7] ?? default (T7));
			arg8 = (T8) (argValues [8] ?? default (T8));
			arg9 = (T9) (argValues [9] ?? default (T9));
		}
	}

	/// <summary>
	/// A token with a null ArgumentType is a literal; placeholder tokens carry the index and the
	/// requested type.
	/// </summary>
	internal class FormattedStringToken
	{
		public string Literal { get; set; }

		public int? ArgumentIndex { get; set; }

		public Type ArgumentType { get; set; }

		public int StartIndex { get; set; }
		public int EndIndex { get; set; }
		/// <summary>
		/// For literals, the number of characters after unescaping; for placeholders, the width of
		/// "{n}" in the format.
		/// </summary>
		public int Length { get; set; }

		public string Format { get; set; }
	}
}
