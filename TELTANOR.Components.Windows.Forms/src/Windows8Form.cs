using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms {
	/// <summary>
	/// Form that always uses the Segoe UI font.
	/// </summary>
	public class Windows8Form : Form {
		/// <summary>
		/// One font instance is shared, and the getter always returns it, so the form's font
		/// cannot be changed.
		/// </summary>
		private readonly Font font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
		/// <summary>
		/// Initializes a new instance of the <see cref="Windows8Form"/> class.
		/// </summary>
		public Windows8Form() {
			AutoScaleMode = AutoScaleMode.Font;
			base.Font = font;
		}

		/// <summary>
		/// Overridden to prevent form's font from being serialized to resx file.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public override Font Font {
			get {
				return font;
			}
		}
	}
}
