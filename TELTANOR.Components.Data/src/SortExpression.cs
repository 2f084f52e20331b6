/*
 * Builds a sort string one column at a time by appending each column and its direction to a shared
 * builder, and ToString returns the joined text.
 */
using System.ComponentModel;
using System.Text;

namespace TELTANOR.Components.Data {
	public class SortExpression {
		private StringBuilder stringBuilder = new StringBuilder();
		
		public SortExpression() {}

		public SortExpression(string column) {
			AddColumn(column);
		}

		public SortExpression(string column, ListSortDirection sortDirection) {
			AddColumn(column, sortDirection);
		}
		
		public void AddColumn(string column) {
			AddColumn(column, ListSortDirection.Ascending);
		}

		public void AddColumn(string column, ListSortDirection sortDirection) {
			// The comma goes only between entries, so two calls give "Name ASC,Age DESC" with no
			// leading separator.
			if (stringBuilder.Length > 0) {
				stringBuilder.Append(",");
			}

			// Any direction other than Ascending maps to DESC.
			var direction = (sortDirection == ListSortDirection.Ascending) ? "ASC" : "DESC";
			stringBuilder.AppendFormat("{0} {1}", column, direction);
		}

		/// <summary>
		/// Converts expression to a string for use with DataView.
		/// </summary>
		public override string ToString() {
			return stringBuilder.ToString();
		}
	}
}
