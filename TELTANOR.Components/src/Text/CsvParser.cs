/*
 * Reads comma-separated text into a DataTable whose columns are all strings. CsvStream pulls
 * characters from a TextReader through a fixed buffer and splits them into fields, handling quotes
 * and CR, LF or CRLF line ends. Its eol, eos, pos and length fields carry state between calls, and
 * GetNextItem returns null once after each line end so GetNextRow knows the row is over. Parse can
 * take the first row as headers, then adds the remaining rows, generating "ColumnN" columns for
 * blank or repeated headers and for rows wider than the table.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;

namespace TELTANOR.Components.Text
{
    public static class CsvParser
    {
        public static void Parse(DataTable dataTable, string data, bool hasHeaders)
        {
            var stringReader = new StringReader(data);
            Parse(dataTable, stringReader, hasHeaders);
        }

        public static void Parse(DataTable dataTable, string data)
        {
            var stringReader = new StringReader(data);
            Parse(dataTable, stringReader);
        }

        /// <summary>
        /// Without the header flag every line, including the first, becomes a data row.
        /// </summary>
        public static void Parse(DataTable dataTable, TextReader textReader)
        {
            Parse(dataTable, textReader, false);
        }

        public static void Parse(DataTable dataTable, TextReader textReader, bool hasHeaders)
        {
            var csvStream = new CsvStream(textReader);
            object[] row = csvStream.GetNextRow();
            // Empty input gives no row and leaves the table untouched.
            if (row != null)
            {
                if (hasHeaders)
                {
                    foreach (string header in row)
                    {
                        // A blank or already-used header gets a generated name, so the column
                        // count still matches the header row.
                        if (!string.IsNullOrEmpty(header) && !dataTable.Columns.Contains(header))
                        {
                            dataTable.Columns.Add(header, typeof (string));
                        }
                        else
                        {
                            string str = GetNextColumnHeaderName(dataTable);
                            dataTable.Columns.Add(str, typeof (string));
                        }
                    }
                    row = csvStream.GetNextRow();
                }
                while (row != null)
                {
                    // Widens the table first, because adding a row with more values than columns
                    // fails.
                    while (row.Length > dataTable.Columns.Count)
                    {
                        string str = GetNextColumnHeaderName(dataTable);
                        dataTable.Columns.Add(str, typeof (string));
                    }
                    dataTable.Rows.Add(row);
                    row = csvStream.GetNextRow();
                }
            }
        }

        /// <summary>
        /// Returns the first unused name counting up from Column1; with Column1 and Column2 present
        /// it returns Column3.
        /// </summary>
        private static string GetNextColumnHeaderName(DataTable table)
        {
            int nextIndex = 1;
            string columnName;
            do
            {
                columnName = "Column" + (nextIndex++);
            }
            while (table.Columns.Contains(columnName));
            return columnName;
        }
    }

    public class CsvStream
    {
        /// <summary>
        /// Filled in blocks by GetNextChar; pos is the next unread index and length is the number
        /// of valid characters.
        /// </summary>
        private readonly char[] buffer = new char[4096];
        private TextReader textReader;
        /// <summary>
        /// Set once the reader returns no more characters, and never cleared.
        /// </summary>
        private bool eos;
        /// <summary>
        /// Set after a line break so the next GetNextItem call returns null to end the row, then
        /// cleared.
        /// </summary>
        private bool eol;
        private int pos;
        private int length;

        public CsvStream(TextReader textReader)
        {
            this.textReader = textReader;
        }

        public object[] GetNextRow()
        {
            var arrayList = new ArrayList();
            while (true)
            {
                string nextItem = GetNextItem();
                if (nextItem != null)
                {
                    arrayList.Add(nextItem);
                }
                else
                {
                    break;
                }
            }
            // A null result tells Parse that the input is used up; a blank line still gives one
            // empty field.
            return arrayList.Count == 0 ? null : arrayList.ToArray();
        }

        private string GetNextItem()
        {
            if (eol)
            {
                eol = false;
                return null;
            }
            bool lookingForEndQuote = false;
            bool firstChar = true;
            bool isEndQuoted = false;
            var stringBuilder = new System.Text.StringBuilder();
            while (true)
            {
                char ch = GetNextChar(true);
                if (eos)
                {
                    // An empty pending field at end of input becomes null, so a trailing comma on
                    // the last line adds no field.
                    return stringBuilder.Length > 0 ? stringBuilder.ToString() : null;
                }
                // A comma ends the field except inside an open quoted section.
                if ((isEndQuoted || !lookingForEndQuote) && ch == ',')
                {
                    return stringBuilder.ToString();
                }
                if ((firstChar | isEndQuoted || !lookingForEndQuote) && (ch == '\n' || ch == '\r'))
                {
                    eol = true;
                    // Peeks ahead so CRLF counts as one line end instead of producing an extra
                    // empty row.
                    if (ch == '\r' && GetNextChar(false) == '\n')
                    {
                        GetNextChar(true);
                    }
                    return stringBuilder.ToString();
                }
                // Spaces before a field's first character are dropped; spaces later in the field
                // are kept.
                if (firstChar && ch == ' ')
                {
                    continue;
                }
                if (firstChar && ch == '"')
                {
                    lookingForEndQuote = true;
                    firstChar = false;
                }
                else if (firstChar)
                {
                    firstChar = false;
                    stringBuilder.Append(ch);
                }
                else if (ch == '"' && lookingForEndQuote)
                {
                    // Inside quotes a doubled quote becomes one literal quote: "a""b" gives a"b.
                    if (GetNextChar(false) == '"')
                    {
                        stringBuilder.Append(GetNextChar(true));
                    }
                    else
                    {
                        // The closing quote itself is not stored; characters after it, up to the
                        // next comma or line end, are still appended.
                        isEndQuoted = true;
                    }
                }
                else
                {
                    stringBuilder.Append(ch);
                }
            }
        }

        /// <summary>
        /// Returns the next buffered character and advances only when eat is true. It refills the
        /// buffer when it is used up, and at end of input returns '\0' and sets eos.
        /// </summary>
        private char GetNextChar(bool eat)
        {
            if (pos >= length)
            {
                length = textReader.ReadBlock(buffer, 0, buffer.Length);
                if (length == 0)
                {
                    eos = true;
                    return '\0';
                }
                pos = 0;
            }
            if (eat)
            {
                return buffer[pos++];
            }
            return buffer[pos];
        }
    }
}
