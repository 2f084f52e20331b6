/*
 * Holds one text range of an ExtendedLinkLabel to show as a hyperlink. Changing the range asks the
 * owning label to re-apply its link formatting. The owner is assigned by LinkCollection when the
 * link is added.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	public class Link
	{
		#region Member Variables

		private ExtendedLinkLabel owner;
		private LinkArea linkArea;

		#endregion

		#region Constructors

		public Link()
		{
		}

		internal Link(ExtendedLinkLabel owner)
		{
			this.owner = owner;
		}
		#endregion

		#region Properties

		internal ExtendedLinkLabel Owner
		{
			get { return owner; }
			set { owner = value; }
		}

		[Category("Behavior")]
		[Description("Portion of the text in the label to render as a hyperlink.")]
		[Localizable(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Editor("System.Windows.Forms.Design.LinkAreaEditor, System.Design", typeof(UITypeEditor))]
		public LinkArea LinkArea
		{
			get { return linkArea; }
			set
			{
				// Assigning an equal range does nothing, which avoids a needless refresh.
				if (linkArea != value)
				{
					linkArea = value;
					if (owner != null)
					{
						owner.RefreshLinks();
					}
				}
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string Text
		{
			// Returns the owner's whole text, not just the linked part, or null when the link has
			// no owner.
			get
			{
				if (owner != null)
				{
					return owner.Text;
				}
				return null;
			}
		}
		#endregion
	}
}
