/*
 * Shows an integer cell value as an image from an ImageList in a DataGrid column that cannot be
 * edited. The editing overrides do nothing, and ReadOnly is pinned to true. Row height follows the
 * image list's image height plus two pixels. The four- and five-argument Paint overloads pass down
 * to the seven-argument one, which clears the cell, looks up the image, aligns it, and scales it
 * down when it does not fit.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;

namespace TELTANOR.Components.Windows.Forms
{
  public class ExtendedDataGridImageColumn : System.Windows.Forms.DataGridColumnStyle
  {
    /// <summary>
    /// Null until assigned; the size and paint methods then treat the images as absent.
    /// </summary>
    private System.Windows.Forms.ImageList imageList;
    private System.ComponentModel.Container components = null;

    public ExtendedDataGridImageColumn()
    {
      // This call is required by the Windows Form Designer.
      InitializeComponent();
      base.ReadOnly = true;
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    { 
			components = new System.ComponentModel.Container();
    }

    [Category("Display")]
    public ImageList ImageList
    {
      get { return imageList; }
      set { imageList = value; }
    }

    #region Sychronize All ReadOnly Properties

    [Browsable(false)]
    public override bool ReadOnly
    {
      get
      {
        return base.ReadOnly;
      }
      set
      {
        // The assigned value is ignored, so neither code nor the designer can make the column
        // editable.
        base.ReadOnly = true;
      }
    }

    #endregion

    protected override void Abort(int rowNum)
    {
    }

    /// <summary>
    /// Reports that nothing was saved, since no cell value is ever changed.
    /// </summary>
    protected override bool Commit(CurrencyManager dataSource, int rowNum)
    {
      return false;
    }

    protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
    {
      // nothing to edit
    }

    protected override int GetMinimumHeight()
    {
      // Rows get two pixels beyond the image height, so 16x16 images give rows at least 18 pixels
      // tall; before an image list is assigned the images count as empty.
      return (imageList?.ImageSize.Height ?? 0) + 2;
    }

    protected override int GetPreferredHeight(Graphics g, object value)
    {
      return (imageList?.ImageSize.Height ?? 0) + 2;
    }

    protected override Size GetPreferredSize(Graphics g, object value)
    {
      // Width is the bare image width with no padding; 16x16 images give a preferred size of
      // 16x18.
      return new Size(imageList?.ImageSize.Width ?? 0, (imageList?.ImageSize.Height ?? 0) + 2);
    }

    protected override void Paint(System.Drawing.Graphics g, System.Drawing.Rectangle bounds, System.Windows.Forms.CurrencyManager source, int rowNum)
    {
      Paint(g, bounds, source, rowNum, false);
    }

    protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, bool alignToRight)
    {
      // Brushes are built from the table style colors and disposed after the drawing call returns.
      SolidBrush backBrush = new SolidBrush(DataGridTableStyle.BackColor);
      SolidBrush foreBrush = new SolidBrush(DataGridTableStyle.ForeColor);

      Paint(g, bounds, source, rowNum, backBrush, foreBrush, alignToRight);

      backBrush.Dispose();
      foreBrush.Dispose();
    }

    protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
    {
      // clear cell each time
      SolidBrush emptyBrush = new SolidBrush(Color.White);
      // The fill happens before any early return, so null, DBNull or non-integer values leave a
      // blank white cell.
      g.FillRectangle(emptyBrush, bounds);

      if ((imageList != null) && (imageList.Images.Count > 0))
      {
        object image = GetColumnValueAtRow(source, rowNum);
        if ((image == DBNull.Value) || (image == null))
          return;

        // Only a boxed int is drawn; values of other numeric types, such as long or short, are
        // skipped.
        if (!(image is int))
          return;

        int imageIndex = (int)image;

        // Indexes past the end fall back to the first image: with three images, a value of 5 shows
        // image 0.
        if (imageList.Images.Count <= imageIndex)
          imageIndex = 0;

        // After lookup, alignment moves only X: in a 100-pixel cell, a centered 16-pixel image
        // gets X increased by 42, and a right-aligned one by 84.
        Image currentImage = imageList.Images[imageIndex];

        // align image
        if (Alignment == HorizontalAlignment.Center)
          bounds.X = bounds.X + ((bounds.Width - currentImage.Width) / 2);
        else if (Alignment == HorizontalAlignment.Right)
          bounds.X = bounds.X + bounds.Width - currentImage.Width;

        // scale image if too big
        if ((currentImage.Height > bounds.Height) || (currentImage.Width > bounds.Width))
        {
          int newWidth;
          int newHeight;

          // scale image
          if (currentImage.Width > currentImage.Height)
          {
            // A wider image fills the cell width and keeps its aspect ratio: 32x16 in a
            // 20-pixel-wide cell becomes 20x10.
            newWidth = bounds.Width;
            newHeight = System.Convert.ToInt32(((double)currentImage.Height / (double)currentImage.Width) * bounds.Width);
          }
          else
          {
            // A tall or square image fills the cell height instead: 16x24 in an 18-pixel-tall cell
            // becomes 12x18.
            newHeight = bounds.Height;
            newWidth = System.Convert.ToInt32(((double)currentImage.Width / (double)currentImage.Height) * bounds.Height);
          }
          // set scale options
          g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
          // These quality settings stay on the Graphics object after the method returns.
          g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
          g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
          
          // paint image
          g.DrawImage(currentImage, bounds.X, bounds.Y, newWidth, newHeight);
        }
        else
        {
          // paint image
          g.DrawImageUnscaled(currentImage, bounds);
        }
      }
    }

  }
}
