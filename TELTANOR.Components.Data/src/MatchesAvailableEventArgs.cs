/*
 * Event data that hands subscribers the bound list of matches given at construction, read-only
 * through Matches.
 */
using System;
using System.ComponentModel;

namespace TELTANOR.Components.Data {
	public class MatchesAvailableEventArgs : EventArgs {
		private readonly IBindingList matches;

		public MatchesAvailableEventArgs(IBindingList matches) {
			this.matches = matches;
		}

		public IBindingList Matches {
			get { return matches; }
		}
	}
}
