/*
 * Writes a DataTable as comma-separated text, optionally beginning with a line of column captions,
 * then one line per row ended by a bare "\n". WriteToString collects the same output in a
 * StringWriter.
 */
using System.Data;
using System.IO;

namespace TELTANOR.Components.Text
{
    public static class CsvWriter
    {
        public static string WriteToString(DataTable dataTable, bool header, bool quoteAll)
        {
            var sw = new StringWriter();
            WriteToStream(sw, dataTable, header, quoteAll);
            return sw.ToString();
        }

        public static void WriteToStream(TextWriter textWriter, DataTable dataTable, bool header, bool quoteAll)
        {
            if (header)
            {
                for (int index = 0; index < dataTable.Columns.Count; ++index)
                {
                    WriteItem(textWriter, dataTable.Columns[index].Caption, quoteAll);
                    // The last column is followed by the line end instead of a comma.
                    if (index < dataTable.Columns.Count - 1)
                        textWriter.Write(',');
                    else
                        textWriter.Write('\n');
                }
            }
            foreach (DataRow row in dataTable.Rows)
            {
                for (int index = 0; index < dataTable.Columns.Count; ++index)
                {
                    WriteItem(textWriter, row[index], quoteAll);
                    if (index < dataTable.Columns.Count - 1)
                        textWriter.Write(',');
                    else
                        textWriter.Write('\n');
                }
            }
        }

        private static void WriteItem(TextWriter textWriter, object item, bool quoteAll)
        {
            // A null item writes nothing, leaving an empty field between the commas.
            if (item == null)
                return;
            var str = item.ToString();

            // Quotes the value when quoteAll is set or when it holds a quote, comma, CR or LF,
            // doubling inner quotes: say "hi" becomes "say ""hi""".
            if (quoteAll || str.IndexOfAny("\",\n\r".ToCharArray()) > -1)
            {
                textWriter.Write("\"" + str.Replace("\"", "\"\"") + "\"");
            }
            else
            {
                textWriter.Write(str);
            }
        }
    }
}
