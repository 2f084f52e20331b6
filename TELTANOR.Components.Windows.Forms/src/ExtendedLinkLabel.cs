/*
 * Turns a read-only rich text box into a label whose text, or chosen ranges of it, act as
 * hyperlinks. The Links collection holds ranges of the text. RefreshLinks repaints them whenever
 * the text, font, back colour, visibility, window handle or the collection changes. On Windows,
 * ranges are marked with the rich edit link character effect, so the native control raises
 * LinkClicked. Elsewhere, links are drawn blue and underlined, and OnMouseUp raises LinkClicked
 * itself. Focus messages are rewritten so the label never holds a caret.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	[DefaultEvent("LinkClicked")]
	[Designer("TELTANOR.Components.Windows.Forms.Design.ExtendedLinkLabelDesigner, TELTANOR.Components.Windows.Forms.Design")]
	public class ExtendedLinkLabel : RichTextBox
	{
		/// <summary>
		/// CFM_LINK is the mask bit that tells EM_SETCHARFORMAT to read only the link flag, and
		/// CFE_LINK is that same bit in the effects field, so a set or clear touches no other
		/// formatting.
		/// </summary>
		private const uint CFM_LINK = 0x00000020;
		private const uint CFE_LINK = 0x00000020;
		private const int SCF_SELECTION = 0x0001;
		private const int EM_SETCHARFORMAT = 0x0444;
		private const int WM_SETFOCUS = 0x0007;
		private const int WM_KILLFOCUS = 0x0008;

		private LinkCollection linkCollection;
		/// <summary>
		/// Empty means no colour was set explicitly, and the BackColor getter then falls back to
		/// the parent's colour.
		/// </summary>
		private Color backColor;

		/// <summary>
		/// The base properties are set directly because this class hides or shadows several of
		/// them. With BackColor empty the label takes its parent's colour, and with ReadOnly and no
		/// border or scroll bars it looks like plain text.
		/// </summary>
		public ExtendedLinkLabel()
		{
			linkCollection = new LinkCollection(this);

			base.DetectUrls = false;
			base.BackColor = Color.Empty;
			base.ReadOnly = true;
			base.BorderStyle = BorderStyle.None;
			base.Cursor = Cursors.Default;
			base.ScrollBars = RichTextBoxScrollBars.None;
		}

		#region Links Property
		[Category("Behavior")]
		[Description("The links contained within the ExtendedLinkLabel.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public LinkCollection Links
		{
			get
			{
				if (linkCollection == null)
				{
					linkCollection = new LinkCollection(this);
				}
				return linkCollection;
			}
		}
		#endregion

		#region Refresh Links
		/// <summary>
		/// Clears the link effect from the whole text, then marks each valid range as a link. When
		/// Links is empty, it marks the entire text instead. The user's selection is saved first
		/// and put back afterwards, because each step works by moving the selection.
		/// </summary>
		internal void RefreshLinks()
		{
			// Character formatting needs a window handle, and empty text has nothing to mark.
			// OnHandleCreated calls this again, so changes made before the handle exists are
			// applied then.
			if (IsHandleCreated && Text.Length > 0)
			{
				SuspendLayout();

				// store the selection range
				int selStart = SelectionStart;
				int selLength = SelectionLength;

				if (linkCollection.Count > 0)
				{
					// Every link is cleared first so that ranges removed or shrunk since the last
					// refresh lose their styling.
					SelectAll();
					RemoveSelectionLink();

					foreach (Link link in linkCollection)
					{
						LinkArea linkArea = link.LinkArea;
						if (linkArea.Length > 0)
						{
							// A range is marked only if it lies inside the text. With Text "Click
							// here now" (length 14), Start 6 and Length 4 gives 10, which is at
							// most 14, so "here" is marked. Start 12 and Length 4 gives 16, so
							// that range is skipped.
							if (Text.Length >= (link.LinkArea.Start + link.LinkArea.Length))
							{
								Select(link.LinkArea.Start, link.LinkArea.Length);
								SetSelectionLink();
							}
						}
					}
				}
				else // no links, set all the text to a link style
				{
					// An empty Links collection makes the whole text one link, which matches
					// OnMouseUp reporting the full text in that case.
					SelectAll();
					SetSelectionLink();
				}

				// restore the selection range
				if (selLength > 0)
				{
					// Only a non-empty selection is put back.
					Select(selStart, selLength);
				}

				ResumeLayout();
			}
		}
		#endregion

		#region Set the style of the current selection

		private void SetSelectionLink()
		{
			SetSelectionStyle(CFM_LINK, CFE_LINK);
		}

		private void RemoveSelectionLink()
		{
			SetSelectionStyle(CFM_LINK, 0);
		}

		/// <summary>
		/// Applies or clears the link effect on the current selection, chosen by whether effect
		/// carries the CFE_LINK bit.
		/// </summary>
		private void SetSelectionStyle(uint mask, uint effect)
		{
			// Off Windows the rich text box has no link effect: a link is shown blue and
			// underlined, and OnMouseUp raises LinkClicked.
			if (!NativeMethods.IsWindows)
			{
				bool isLink = (effect & CFE_LINK) != 0;
				SelectionColor = isLink ? Color.Blue : ForeColor;
				SelectionFont = new Font(Font, isLink ? Font.Style | FontStyle.Underline : Font.Style);
				return;
			}

			// modify the current selection
			CHARFORMAT2_STRUCT cf;
			cf = new CHARFORMAT2_STRUCT();
			// cbSize tells the rich edit control which version of the character format structure
			// it is reading.
			cf.cbSize = (uint)Marshal.SizeOf(cf);
			cf.dwMask = mask;
			cf.dwEffects = effect;

			IntPtr wpar = new IntPtr(SCF_SELECTION);
			// The structure is copied into unmanaged memory, because the message takes a pointer
			// in lParam. StructureToPtr is told not to free old contents, since the block is
			// freshly allocated.
			IntPtr lpar = Marshal.AllocCoTaskMem(Marshal.SizeOf(cf));
			Marshal.StructureToPtr(cf, lpar, false);

			HandleRef hWnd = new HandleRef(this, Handle);
			NativeMethods.SendMessage(hWnd, EM_SETCHARFORMAT, wpar, lpar);

			// SendMessage returns only after the control has handled the message, so the block can
			// be freed right away.
			Marshal.FreeCoTaskMem(lpar);
		}
		#endregion

		#region Control Overrides

		#region Back Color
		/// <summary>
		/// The getter returns the parent's colour while no colour is set. The setter compares the
		/// effective colour before and after, and raises OnBackColorChanged only when it differs,
		/// which in turn re-applies the links.
		/// </summary>
		public override Color BackColor
		{
			get
			{
				if (backColor.IsEmpty && Parent != null)
				{
					return Parent.BackColor;
				}
				return backColor;
			}
			set
			{
				Color oldColor = BackColor;
				base.BackColor = value;
				backColor = value;
				if (!oldColor.Equals(BackColor))
				{
					OnBackColorChanged(EventArgs.Empty);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void ResetBackColor()
		{
			// Clearing the field makes the getter return the parent's colour again.
			backColor = Color.Empty;
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);
			RefreshLinks();
		}

		/// <summary>
		/// The designer persists BackColor only when one was set explicitly, so a colour inherited
		/// from the parent is not written out.
		/// </summary>
		private bool ShouldSerializeBackColor()
		{
			return !backColor.IsEmpty;
		}
		#endregion

		#region Border Style
		[DefaultValue(BorderStyle.None)]
		public BorderStyle BorderStyle
		{
			get { return base.BorderStyle; }
			set { base.BorderStyle = value; }
		}
		#endregion

		#region Read Only
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool ReadOnly
		{
			get { return base.ReadOnly; }
			set { base.ReadOnly = value; }
		}
		#endregion

		#region Font
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			RefreshLinks();
		}
		#endregion

		#region Text
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			RefreshLinks();
		}
		#endregion

		#region Cursor
		public new Cursor Cursor
		{
			get { return base.Cursor; }
			set { base.Cursor = value; }
		}

		public override void ResetCursor()
		{
			base.Cursor = Cursors.Default;
		}

		/// <summary>
		/// The cursor is persisted only when it differs from the default set in the constructor.
		/// </summary>
		private bool ShouldSerializeCursor()
		{
			return base.Cursor != Cursors.Default;
		}
		#endregion

		#region Visible
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			RefreshLinks();
		}
		#endregion

		#region Unsupported Properties

		/// <summary>
		/// Each of these members redeclares a base property as getter-only and hidden from the
		/// designer and IntelliSense. Code typed as ExtendedLinkLabel therefore cannot change the
		/// settings that keep the control looking like a label.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new bool AcceptsTab
		{
			get { return base.AcceptsTab; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new bool DetectUrls
		{
			get { return base.DetectUrls; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new string[] Lines
		{
			get { return base.Lines; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new int BulletIndent
		{
			get { return base.BulletIndent; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new bool HideSelection
		{
			get { return base.HideSelection; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new bool Multiline
		{
			get { return base.Multiline; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new RichTextBoxScrollBars ScrollBars
		{
			get { return base.ScrollBars; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new bool AutoWordSelection
		{
			get { return base.AutoWordSelection; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new ImeMode ImeMode
		{
			get { return base.ImeMode; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new bool EnableAutoDragDrop
		{
			get { return base.EnableAutoDragDrop; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new int RightMargin
		{
			get { return base.RightMargin; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new bool ShowSelectionMargin
		{
			get { return base.ShowSelectionMargin; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new bool WordWrap
		{
			get { return base.WordWrap; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new float ZoomFactor
		{
			get { return base.ZoomFactor; }
		}

		#endregion

		/// <summary>
		/// Off Windows a click on a link range (or anywhere when Links is empty) raises LinkClicked
		/// with the link's text, as the native control does.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// On Windows the native link effect raises LinkClicked, so this path runs only
			// elsewhere, and only for left clicks on non-empty text.
			if (NativeMethods.IsWindows || e.Button != MouseButtons.Left || Text.Length == 0)
				return;

			if (linkCollection.Count == 0)
			{
				OnLinkClicked(new LinkClickedEventArgs(Text));
				return;
			}
			// The first link whose range holds the clicked character wins. In "Click here now",
			// index 7 falls in Start 6, Length 4 (6 ≤ 7 < 10), so "here" is reported. A click
			// outside every range raises nothing.
			int index = GetCharIndexFromPosition(e.Location);
			foreach (Link link in linkCollection)
			{
				LinkArea linkArea = link.LinkArea;
				if (linkArea.Length > 0 && index >= linkArea.Start && index < linkArea.Start + linkArea.Length
					&& Text.Length >= linkArea.Start + linkArea.Length)
				{
					OnLinkClicked(new LinkClickedEventArgs(Text.Substring(linkArea.Start, linkArea.Length)));
					return;
				}
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			RefreshLinks();
		}

		protected override void WndProc(ref Message m)
		{
			// change the set focus message into a kill focus message so that the label never
			// takes the focus and shows a caret.
			if (m.Msg == WM_SETFOCUS)
			{
				m.Msg = WM_KILLFOCUS;
			}

			base.WndProc(ref m);
		}
		#endregion
	}
}
