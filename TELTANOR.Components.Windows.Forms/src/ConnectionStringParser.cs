/*
 * Parses a connection string once with DbConnectionStringBuilder and reads its values under either
 * of the common key spellings. A null string parses as empty, so every property then returns null.
 */
using System;
using System.Data.Common;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Reads the parts of an OLE DB or SQL Server connection string.
	/// </summary>
	internal class ConnectionStringParser
	{
		private readonly DbConnectionStringBuilder builder = new DbConnectionStringBuilder();

		public ConnectionStringParser(string connectionString)
		{
			builder.ConnectionString = connectionString ?? string.Empty;
		}

		/// <summary>
		/// Keys are tried in order and the first one present wins. For "Server=a;Data Source=b",
		/// DataSource returns "b", and the lookup ignores the case of keys.
		/// </summary>
		private string Get(params string[] keys)
		{
			foreach (string key in keys)
			{
				object value;
				if (builder.TryGetValue(key, out value))
					return Convert.ToString(value);
			}
			return null;
		}

		public string DataSource { get { return Get("Data Source", "Server"); } }

		public string UserID { get { return Get("User ID", "UID"); } }

		public string Password { get { return Get("Password", "PWD"); } }

		public string InitialCatalog { get { return Get("Initial Catalog", "Database"); } }

		public string Provider { get { return Get("Provider"); } }

		/// <summary>
		/// True for integrated security (SSPI, true or yes).
		/// </summary>
		public bool Sspi
		{
			get
			{
				// "Integrated Security=SSPI" or "Trusted_Connection=yes" give true, while false,
				// no or a missing key give false.
				string value = Get("Integrated Security", "Trusted_Connection");
				return value != null && (value.Equals("SSPI", StringComparison.OrdinalIgnoreCase)
					|| value.Equals("true", StringComparison.OrdinalIgnoreCase)
					|| value.Equals("yes", StringComparison.OrdinalIgnoreCase));
			}
		}
	}
}
