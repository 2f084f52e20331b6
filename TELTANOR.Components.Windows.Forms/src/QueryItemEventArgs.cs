using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
  /// <summary>
  /// <see cref="ExtendedVirtualListView.QueryItem"/> event arguments.  This event is fired
  /// when a <see cref="ExtendedVirtualListView"/> requires a new <see cref="ListViewItem"/> 
  /// when the control's RetrieveVirtualItem property is true.
  /// </summary>
  public class QueryItemEventArgs
  {
    /// <summary>
    /// Fixed by the constructor. Handlers can read it but not change it.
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
    /// The new item to use.
    /// </summary>
    public ListViewItem Item
    {
      get
      {
        return item;
      }
      set
      {
        item = value;
      }
    }
    /// <summary>
    /// Stays null unless a handler assigns an item, so the raiser must allow for a null result.
    /// </summary>
    private ListViewItem item;

    public QueryItemEventArgs(int itemIndex)
    {
      this.itemIndex = itemIndex;
    }
  }
}
