using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
  /// <summary>
  /// <see cref="ExtendedVirtualListView.QueryItemImage"/> event arguments.  This event is 
  /// fired when a subitem is to be drawn but there is no associated <see cref="ListViewItem.ImageIndex"/> value.
  /// This event can then be used to retrieve an appropriate image index value.
  /// </summary>
  public class QueryItemImageEventArgs
  {
    /// <summary>
    /// The item index is fixed at construction. Only ImageIndex is written by handlers.
    /// </summary>
    private int itemIndex;
    public int ItemIndex
    {
      get
      {
        return itemIndex;
      }
    }

    /// <summary>
    /// The index of an image the <see cref="ImageList"/> on the <see cref="ListView"/> control.  
    /// This value can then be used to associate the corresponding image with the item that's being drawn.
    /// </summary>
    public int ImageIndex
    {
      get
      {
        return imageIndex;
      }
      set
      {
        imageIndex = value;
      }
    }
    /// <summary>
    /// Starts at -1, so an event that no handler answers returns -1 rather than image 0.
    /// </summary>
    private int imageIndex = -1;

    public QueryItemImageEventArgs(int itemIndex)
    {
      this.itemIndex = itemIndex;
    }
  }
}
