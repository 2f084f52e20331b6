/*
 * Event data that pairs a value with the name of the data member it belongs to; both are plain
 * settable properties.
 */
using System;

namespace TELTANOR.Components.Windows.Forms
{
    public class RowBindingEventArgs : EventArgs
    {
        private object value;
        private string dataMember;

        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public string DataMember
        {
            get { return dataMember; }
            set { dataMember = value; }
        }
    }
}
