using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms {
	/// <summary>
	/// User control that always uses the Segoe UI font.
	/// </summary>
	public class Windows8UserControl : UserControl {
		/// <summary>
		/// One font instance is shared, and the getter always returns it, so the control's font
		/// cannot be changed.
		/// </summary>
		private readonly Font font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
		/// <summary>
		/// Initializes a new instance of the <see cref="Windows8UserControl"/> class.
		/// </summary>
		public Windows8UserControl() {
			// Font scaling is based on the fixed 8.25 pt font, so scaling does not vary with an
			// inherited font.
			AutoScaleMode = AutoScaleMode.Font;
			base.Font = font;
		}

		/// <summary>
		/// Overridden to prevent control's font from being serialized to resx file.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public override Font Font {
			get {
				return font;
			}
		}
	}
}
