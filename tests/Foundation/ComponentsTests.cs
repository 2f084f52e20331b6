/*
 * Checks four helpers against fixed inputs: CSV parsing into a DataTable, case-insensitive enum
 * parsing, pattern parsing of a formatted string, and building SQL client connection strings. Each
 * test calls one helper and compares its output with literal expected values.
 */
using System.Data;
using TELTANOR.Components.Data;
using TELTANOR.Components.Text;
using Xunit;

namespace TELTANOR.Tests.Foundation
{
    public class ComponentsTests
    {
        [Fact]
        public void CsvWithHeadersFillsTableWithQuotedFields()
        {
            var table = new DataTable();
            // The third argument takes the first record as column names. The input mixes a comma
            // inside quotes, doubled quotes standing for one quote, and a last record with one
            // field more than the header.
            CsvParser.Parse(table, "Name,Address\r\n\"Smith, J\",\"say \"\"hi\"\"\"\r\nx,y,extra\r\n", true);

            Assert.Equal(new[] { "Name", "Address" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName });
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("Smith, J", table.Rows[0][0]);
            Assert.Equal("say \"hi\"", table.Rows[0][1]);
            // The third column exists only because the record "x,y,extra" is wider than the
            // header, so the table grows instead of dropping the field.
            Assert.Equal(3, table.Columns.Count);
            Assert.Equal("extra", table.Rows[1][2]);
        }

        [Fact]
        public void EnumNamesParseIgnoringCase()
        {
            Assert.Equal(System.DayOfWeek.Friday, "friday".Parse<System.DayOfWeek>(true));
            // Without the true argument the match is case-sensitive, so "friday" is rejected.
            Assert.Throws<System.ArgumentException>(() => "friday".Parse<System.DayOfWeek>());
        }

        [Fact]
        public void FormattedStringReadsTheValueAfterAnEmptyOne()
        {
            new FormattedString("-20").Parse<string, int>("{0}-{1}", out var first, out var second);
            Assert.Null(first);
            Assert.Equal(20, second);
        }

        [Fact]
        public void ConnectionStringsLeaveOutEmptyParts()
        {
            Assert.Equal("Data Source=srv;Database=db;Integrated Security=SSPI;",
                DataHelpers.GetSqlClientConnectionString("srv", "db", "", null, true));
            Assert.Equal("Data Source=srv;Database=db;User ID=sa;Password=pw;",
                DataHelpers.GetSqlClientConnectionString("srv", "db", "sa", "pw", false));
        }
    }
}
