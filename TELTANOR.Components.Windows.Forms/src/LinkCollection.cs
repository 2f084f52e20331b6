/*
 * Keeps a label's links and re-applies link formatting whenever the set of links changes. Adding
 * or replacing an item makes this collection's label its owner.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace TELTANOR.Components.Windows.Forms
{
	public class LinkCollection : ObservableCollection<Link>
	{
		#region Member Variables

		private readonly ExtendedLinkLabel owner;

		#endregion

		#region Constructors

		public LinkCollection(ExtendedLinkLabel owner)
		{
			this.owner = owner;
		}
		#endregion

		#region Insert

		protected override void InsertItem(int index, Link item)
		{
			item.Owner = owner;
			base.InsertItem(index, item);
		}

		protected override void SetItem(int index, Link item)
		{
			item.Owner = owner;
			base.SetItem(index, item);
		}
		#endregion

		#region Overrides

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnCollectionChanged(e);
			// Moves are skipped because the refresh result does not depend on order: every range
			// is marked independently after a full clear.
			if (e.Action != NotifyCollectionChangedAction.Move)
			{
				owner.RefreshLinks();
			}
		}
		#endregion
	}
}
