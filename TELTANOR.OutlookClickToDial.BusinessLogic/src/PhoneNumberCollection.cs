namespace TELTANOR.OutlookClickToDial.BusinessLogic
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Represents a collection of user contact phone numbers.
    /// </summary>
    public class PhoneNumberCollection : Collection<PhoneNumber>
    {
        /// <summary>
        /// Adds a collection of phone numbers to the end of the collection.
        /// </summary>
        /// <param name="phoneNumbers">The phone numbers to add.</param>
        public void AddRange(IEnumerable<PhoneNumber> phoneNumbers)
        {
            // This relies on Collection's default List backing store. If Items were some other
            // type, nothing would be added.
            var items = this.Items as List<PhoneNumber>;
            if (items != null)
            {
                // The whole range is added without calling InsertItem, so any per-item override in
                // a subclass does not run.
                items.AddRange(phoneNumbers);
            }
        }
    }
}
