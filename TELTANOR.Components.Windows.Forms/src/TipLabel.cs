using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Provides a Label with a tip, the image can be set from a set of standard images.
	/// </summary>
	[ToolboxBitmap(typeof(TipLabel), "Resources.TipLabel.bmp")]
	public class TipLabel : UserControl
	{
		private Label textLabel;
		private PictureBox pictureBox;
		private TipLabelImageType imageType;

		/// <summary>
		/// Initializes a new instance of the <see cref="TipLabel"/> class.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public TipLabel()
		{
			this.InitializeComponent();

			// This matches the default imageType of Information (enum value 0), which the
			// ImageType setter's equality check would otherwise skip.
			this.pictureBox.Image = GdiHelpers.IconToAlphaBitmap(SystemIcons.Information);
		}

		/// <summary>
		/// Gets or sets the text that will be displayed in the label.
		/// </summary>
		/// <value>The label text.</value>
		[Bindable(true), Browsable(true), Category("Appearance"), Description("The text displayed on the control."), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), EditorBrowsable(EditorBrowsableState.Always), DefaultValue("")]
		public override string Text
		{
			get { return this.textLabel.Text; }
			set { this.textLabel.Text = value; }
		}

		/// <summary>
		/// Gets or sets the type of the image.
		/// </summary>
		/// <value>The type of the image.</value>
		[Category("Appearance"), Description("The type of image to display."), RefreshProperties(RefreshProperties.Repaint), DefaultValue(TipLabelImageType.Information)]
		public TipLabelImageType ImageType
		{
			get { return this.imageType; }
			set
			{
				// Setting the current type does nothing, so reassigning Custom never clears an
				// image set through Image.
				if (this.imageType != value)
				{
					this.imageType = value;

					switch (this.imageType)
					{
						case TipLabelImageType.Information:
							this.pictureBox.Image = GdiHelpers.IconToAlphaBitmap(SystemIcons.Information);
							break;
						case TipLabelImageType.Warning:
							this.pictureBox.Image = GdiHelpers.IconToAlphaBitmap(SystemIcons.Warning);
							break;
						case TipLabelImageType.Error:
							this.pictureBox.Image = GdiHelpers.IconToAlphaBitmap(SystemIcons.Error);
							break;
						case TipLabelImageType.Custom:
							// Custom shows nothing until an image is assigned through Image.
							this.pictureBox.Image = null;
							break;
						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the image that will be displayed, if this image is set from outside, the <see cref="TipLabel.ImageType"/> will be set to <see cref="TipLabelImageType.Custom"/>.
		/// If the <see cref="TipLabel.ImageType"/> is <see cref="TipLabelImageType.Custom"/> the image will not be serialized in the designer as per design standard guidelines.
		/// </summary>
		/// <value>The image.</value>
		[Category("Appearance"), Description("The image displayed on the control."), RefreshProperties(RefreshProperties.Repaint)]
		public Image Image
		{
			get { return this.pictureBox.Image; }
			set
			{
				if (this.pictureBox.Image != value)
				{
					this.pictureBox.Image = value;
					// This bypasses the ImageType setter, so no stock icon is loaded. Assigning
					// the same image reference leaves the type unchanged.
					this.imageType = TipLabelImageType.Custom;
				}
			}
		}

		/// <summary>
		/// The designer finds this and ResetImage by the ShouldSerialize/Reset naming convention
		/// for Image.
		/// </summary>
		private bool ShouldSerializeImage()
		{
			// only serialize a custom image
			return (this.imageType == TipLabelImageType.Custom);
		}

		private void ResetImage()
		{
			// default to information
			this.imageType = TipLabelImageType.Information;
		}

		private void InitializeComponent()
		{
			this.textLabel = new System.Windows.Forms.Label();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// textLabel
			// 
			this.textLabel.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right)));
			this.textLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.textLabel.Location = new System.Drawing.Point(32, 8);
			this.textLabel.Name = "textLabel";
			this.textLabel.Size = new System.Drawing.Size(96, 23);
			this.textLabel.TabIndex = 0;
			this.textLabel.Click += new System.EventHandler(this.textLabel_Click);
			// 
			// pictureBox
			// 
			this.pictureBox.Location = new System.Drawing.Point(8, 8);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(16, 16);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox.TabIndex = 1;
			this.pictureBox.TabStop = false;
			this.pictureBox.Click += new System.EventHandler(this.pictureBox_Click);
			// 
			// TipLabel
			// 
			this.BackColor = System.Drawing.Color.LightYellow;
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.textLabel);
			this.Name = "TipLabel";
			this.Size = new System.Drawing.Size(136, 32);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Child clicks are forwarded so that clicking the icon or the text raises this control's
		/// Click.
		/// </summary>
		private void pictureBox_Click(object sender, EventArgs e)
		{
			OnClick(e);
		}

		private void textLabel_Click(object sender, EventArgs e)
		{
			OnClick(e);
		}

		/// <summary>
		/// Performs the work of setting the specified bounds of this control.
		/// </summary>
		/// <param name="x">The new <see cref="P:System.Windows.Forms.Control.Left"/> property value of the control.</param>
		/// <param name="y">The new <see cref="P:System.Windows.Forms.Control.Top"/> property value of the control.</param>
		/// <param name="width">The new <see cref="P:System.Windows.Forms.Control.Width"/> property value of the control.</param>
		/// <param name="height">The new <see cref="P:System.Windows.Forms.Control.Height"/> property value of the control.</param>
		/// <param name="specified">A bitwise combination of the <see cref="T:System.Windows.Forms.BoundsSpecified"/> values.</param>
		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			// enforce a minimum size
			if (width < 136)
			{
				// The minimum of 136 by 32 matches the size set in InitializeComponent, and
				// smaller requests are raised to it.
				width = 136;
			}
			if (height < 32)
			{
				height = 32;
			}

			base.SetBoundsCore(x, y, width, height, specified);
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.Paint"/> event.
		/// </summary>
		/// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			SolidBrush sb = new SolidBrush(Color.Black);
			Pen p = new Pen(sb);

			// One is subtracted because a pen-drawn rectangle covers its right and bottom edge,
			// which would otherwise fall outside the client area.
			e.Graphics.DrawRectangle(p, 0, 0, this.Width - 1, this.Height - 1);
		}
	}
}
