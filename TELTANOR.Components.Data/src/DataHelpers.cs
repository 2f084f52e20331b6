/*
 * Assembles connection strings from separate settings, one for OLE DB providers and one for the
 * SQL Server client, as semicolon-terminated key=value pairs. The two builders differ only in the
 * leading Provider entry.
 */
using System.Text;

namespace TELTANOR.Components.Data {
    public sealed class DataHelpers {

        /// <summary>
        /// The constructor is private, so the class is used only through its static builders.
        /// </summary>
        private DataHelpers() {
        }

        /// <summary>
        /// Null or empty database, user and password are left out, while provider and data source
        /// are always written. For example ("P", "S", null, "", null, true) gives "Provider=P;Data
        /// Source=S;Integrated Security=SSPI;".
        /// </summary>
        public static string GetOleDbConnectionString(string provider, string dataSource, string database, string userID, string password, bool useIntegratedSecurity) {

            StringBuilder result = new StringBuilder();

            result.AppendFormat("Provider={0};", provider);
            result.AppendFormat("Data Source={0};", dataSource);

            if (database != null && database.Length > 0) {
                result.AppendFormat("Database={0};", database);
            }

            if (userID != null && userID.Length > 0) {
                result.AppendFormat("User ID={0};", userID);
            }

            if (password != null && password.Length > 0) {
                result.AppendFormat("Password={0};", password);
            }

            // This entry is added independently of the credentials, so user and password entries
            // may appear beside it.
            if (useIntegratedSecurity) {
                result.Append("Integrated Security=SSPI;");
            }

            return result.ToString();
        }

        public static string GetSqlClientConnectionString(string dataSource, string database, string userID, string password, bool useIntegratedSecurity) {

            StringBuilder result = new StringBuilder();

            result.AppendFormat("Data Source={0};", dataSource);

            if (database != null && database.Length > 0) {
                result.AppendFormat("Database={0};", database);
            }

            if (userID != null && userID.Length > 0) {
                result.AppendFormat("User ID={0};", userID);
            }

            if (password != null && password.Length > 0) {
                result.AppendFormat("Password={0};", password);
            }

            if (useIntegratedSecurity) {
                result.Append("Integrated Security=SSPI;");
            }

            return result.ToString();
        }
    }
}
