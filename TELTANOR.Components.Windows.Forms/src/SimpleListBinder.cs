/*
 * Wraps an IEnumerable<T> as an IListSource. Each element becomes a SimpleListItem, whose Value
 * holds the data and whose Text holds ToString(), so a list control can bind to those two
 * properties. GetList enumerates the source again and builds a new BindingList on every call;
 * nothing is cached.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace TELTANOR.Components.Windows.Forms
{
    internal struct SimpleListItem<T>
    {
        public T Value { get; set; }
        public string Text { get; set; }
    }

    public class SimpleListBinder<T> : IListSource
    {
        private readonly IEnumerable<T> list;

        public SimpleListBinder(IEnumerable<T> list)
        {
            this.list = list;
        }

        public IEnumerable<T> List
        {
            get { return list; }
        }

        /// <summary>
        /// False tells binding that GetList returns the items themselves, not a list of lists.
        /// </summary>
        public bool ContainsListCollection
        {
            get { return false; }
        }

        public IList GetList()
        {
            var itemType = typeof(T);
        
            // For strings, Value is the zero-based position. For example, {"a", null, "c"} gives
            // (0,"a"), (0,""), (2,"c"): the null keeps the default 0, but the counter still
            // advances.
            if (itemType == typeof(string))
            {
                var bindingStringList = new BindingList<SimpleListItem<int>>();
        
                var counter = 0;
        
                foreach (var item in list)
                {
                    var stringItem = new SimpleListItem<int>();
        
                    if (item == null)
                        stringItem.Text = string.Empty;
                    else
                    {
                        stringItem.Value = counter;
                        stringItem.Text = item.ToString();
                    }
        
                    bindingStringList.Add(stringItem);
        
                    counter++;
                }
        
                return bindingStringList;
            }

            var bindingList = new BindingList<SimpleListItem<T>>();

            foreach (var item in list)
            {
                var simpleListItem = new SimpleListItem<T>();

                // A null element gives Text "" and Value default(T), and it still takes a row.
                if (item == null)
                    simpleListItem.Text = string.Empty;
                else
                {
                    simpleListItem.Value = item;
                    simpleListItem.Text = item.ToString();
                }

                bindingList.Add(simpleListItem);
            }

            return bindingList;
        }
    }
}
