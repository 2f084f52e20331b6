using System;
using System.ComponentModel;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// A list searched by keyword for the lookup controls, at once or in the background.
	/// </summary>
	public interface IAsyncLookupList
	{
		/// <summary>
		/// Gets the matches of the last search, or null before any search.
		/// </summary>
		IBindingList Matches { get; }

		/// <summary>
		/// Occurs when the matches of a search are available.
		/// </summary>
		event EventHandler<MatchesAvailableEventArgs> MatchesAvailable;

		/// <summary>
		/// Occurs when the underlying list has been refreshed.
		/// </summary>
		event EventHandler Refreshed;

		/// <summary>
		/// Searches the list and fills <see cref="Matches"/> before returning.
		/// </summary>
		void FillMatches(string keyword, KeywordSearchType searchType);

		/// <summary>
		/// Starts a search; <see cref="MatchesAvailable"/> is raised when it is done.
		/// </summary>
		void FillMatchesAsync(string keyword, KeywordSearchType searchType);

		/// <summary>
		/// Gets the display name of the item with the value.
		/// </summary>
		string GetDisplayName(object value);
	}
}
