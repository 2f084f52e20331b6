using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
  /// <summary>
  /// <see cref="ExtendedVirtualListView.QueryItemText"/> event arguments.  This event is 
  /// fired when a <see cref="ExtendedVirtualListView"/> requires new item text.
  /// </summary>
  public class QueryItemTextEventArgs
  {
    /// <summary>
    /// Both indexes are fixed at construction. Only Text is written by handlers.
    /// </summary>
    private int itemIndex;
    /// <summary>
    /// The index of the item who's text needs to be created.
    /// </summary>
    public int ItemIndex
    {
      get
      {
        return itemIndex;
      }
    }

    private int subItemIndex;
    /// <summary>
    /// The index of the subitem for which the text needs to be created.
    /// </summary>
    public int SubItemIndex
    {
      get
      {
        return subItemIndex;
      }
    }

    /// <summary>
    /// The new text is returned in this object.
    /// </summary>
    public string Text
    {
      get
      {
        return text;
      }
      set
      {
        text = value;
      }
    }
    /// <summary>
    /// Null until a handler assigns text, so the raiser must allow for a null result.
    /// </summary>
    private string text;

    public QueryItemTextEventArgs(int itemIndex, int subItemIndex)
    {
      this.itemIndex = itemIndex;
      this.subItemIndex = subItemIndex;
    }
  }
}
