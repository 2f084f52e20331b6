/*
 * Builds semicolon-terminated connection strings by appending key=value pairs in a fixed order.
 * The OLE DB method adds a leading Provider entry; otherwise both methods apply the same rules for
 * optional entries.
 */
using System.Text;


namespace TELTANOR.Components.Data
{
    public static class ConnectionStringFactory
    {
        public static string GetOleDbConnectionString(string provider, string dataSource, string database, string userID, string password, bool useIntegratedSecurity)
        {
            var builder = new StringBuilder();
            // Provider and Data Source are always written, even when null or empty, which yields
            // for example "Provider=;".
            builder.AppendFormat("Provider={0};", provider);
            builder.AppendFormat("Data Source={0};", dataSource);

            if (!string.IsNullOrEmpty(database))
            {
                builder.AppendFormat("Database={0};", database);
            }

            if (!string.IsNullOrEmpty(userID))
            {
                builder.AppendFormat("User ID={0};", userID);
            }

            if (!string.IsNullOrEmpty(password))
            {
                builder.AppendFormat("Password={0};", password);
            }

            if (useIntegratedSecurity)
            {
                builder.Append("Integrated Security=SSPI;");
            }

            return builder.ToString();
        }

        public static string GetSqlClientConnectionString(string dataSource, string database, string userID, string password, bool useIntegratedSecurity)
        {
            var builder = new StringBuilder();
            builder.AppendFormat("Data Source={0};", dataSource);

            // Database, User ID and Password are each skipped when null or empty, so dataSource
            // "srv" with only useIntegratedSecurity true gives "Data Source=srv;Integrated
            // Security=SSPI;".
            if (!string.IsNullOrEmpty(database))
            {
                builder.AppendFormat("Database={0};", database);
            }

            if (!string.IsNullOrEmpty(userID))
            {
                builder.AppendFormat("User ID={0};", userID);
            }

            if (!string.IsNullOrEmpty(password))
            {
                builder.AppendFormat("Password={0};", password);
            }

            // Checked independently of the credentials, so User ID, Password and SSPI can all
            // appear together.
            if (useIntegratedSecurity)
            {
                builder.Append("Integrated Security=SSPI;");
            }

            return builder.ToString();
        }
    }
}
