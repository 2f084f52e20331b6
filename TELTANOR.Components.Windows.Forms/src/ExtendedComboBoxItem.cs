using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Extended combo box item.
	/// </summary>
	[
	ToolboxItem(false),
	DesignTimeVisible(false),
	DefaultProperty("Text")
	]
	public class ExtendedComboBoxItem
	{
		#region private fields

		private string text;
		private Font font;
		private int imageIndex = -1;
		private object tag;
		private ExtendedComboBox extendedComboBox;

		#endregion

		#region constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="ExtendedComboBoxItem"/> class.
		/// </summary>
		public ExtendedComboBoxItem()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExtendedComboBoxItem"/> class.
		/// </summary>
		/// <param name="text">The text of the item.</param>
		/// <param name="tag">An object that contains data about the item.</param>
		public ExtendedComboBoxItem(string text, object tag)
		{
			this.text = text;
			this.tag = tag;		
		}

		#endregion

		#region public properties

		/// <summary>
		/// Gets or sets the item's text.
		/// </summary>
		/// <value>The item's text.</value>
		[
		DefaultValue("")
		]
		public string Text
		{
			get { return this.text; }
			set { this.text = value; }
		}

		/// <summary>
		/// Gets or sets the font of the item's text.
		/// </summary>
		/// <value>
		/// The <see cref="Font"/> of the item's text.
		/// </value>
		[
		TypeConverter(typeof(FontConverter))
		]
		public Font Font
		{
			get
			{
				// With no font of its own, the item follows the owning combo box, or the control
				// default while it has no owner, so the getter never returns a null font.
				if (this.font == null)
				{
					if (this.extendedComboBox == null)
						return Control.DefaultFont;
					else
						return this.extendedComboBox.Font;
				}
				else
					return this.font;
			}
			set
			{
				if ((this.font != value))
				{
					if (this.extendedComboBox == null)
					{
						this.font = value;
					}
					else
					{
						if (value == this.extendedComboBox.Font)
							this.font = null;
						else
							this.font = value;

						// A null own font returns the owner to its default draw mode; any own font
						// switches it to OwnerDrawFixed so the item's font can be drawn.
						if (this.font == null)
							this.extendedComboBox.ResetDrawMode();
						else
							this.extendedComboBox.DrawMode = DrawMode.OwnerDrawFixed;
					}
				}
			}
		}

		/// <summary>
		/// The designer writes Font only when the item holds its own font, not when it is inherited
		/// from the owner.
		/// </summary>
		internal bool ShouldSerializeFont()
		{
			return !(this.font == null);
		}

		/// <summary>
		/// Clearing the field makes the item inherit the owner's font again.
		/// </summary>
		private void ResetFont()
		{
			this.font = null;
		}
		
		/// <summary>
		/// Gets or sets the combo box image index.
		/// </summary>
		/// <value>The combo box image index.</value>
		[
		DefaultValue(-1),
		Editor("Design.ImageIndexEditor", typeof(UITypeEditor)),
		TypeConverter(typeof(ImageIndexConverter))
		]
		public int ImageIndex
		{
			get { return this.imageIndex; }
			set 
			{
				// The index is stored unchecked; it is resolved against the owner's ImageList,
				// which is null while the item has no owner.
				this.imageIndex = value;
			}
		}

		/// <summary>
		/// Gets the combo box image list.
		/// </summary>
		/// <value>The combo box image list.</value>
		[
		Browsable(false)
		]
		public ImageList ImageList
		{
			get
			{
				// An item that has not been added to a collection has no owner and so no image
				// list.
				if (this.extendedComboBox == null)
					return null;
				else
					return this.extendedComboBox.ImageList;
			}
		}

		/// <summary>
		/// Gets or sets an object that contains data about the item.
		/// </summary>
		/// <value>An object that contains data about the item.</value>
		[
		Description("The object that contains data about the item."),
		Category("Data"),
		DefaultValue(null)
		]
		public object Tag
		{
			get { return this.tag; }
			set { this.tag = value; }
		}

		/// <summary>
		/// Write-only; the collection sets this when the item is inserted, so items learn their
		/// owner only through the collection.
		/// </summary>
		internal ExtendedComboBox ExtendedComboBox
		{
			set { this.extendedComboBox = value; }
		}

		#endregion

		#region public methods

		/// <summary>
		/// Returns a string that represents the current <see cref="ExtendedComboBoxItem"/>.
		/// </summary>
		/// <returns>
		/// A string that represents the current <see cref="ExtendedComboBoxItem"/>.
		/// </returns>
		public override string ToString()
		{
			// A null text is shown as an empty string, so the combo box never receives null from
			// ToString.
			if (this.text == null)
				return string.Empty;
			else
				return this.text;
		}

		#endregion
	}
}
