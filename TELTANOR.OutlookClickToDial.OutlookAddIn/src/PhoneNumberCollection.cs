/*
 * Adds bulk appending of phone numbers to a standard collection by writing straight into its
 * backing list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TELTANOR.OutlookClickToDial.BusinessLogic;

namespace TELTANOR.OutlookClickToDial.OutlookAddIn
{
    public class PhoneNumberCollection:Collection<PhoneNumber>
    {
        public void AddRange(IEnumerable<PhoneNumber> phoneNumbers)
        {

            // Default construction backs Items with a List, so this cast succeeds; any other
            // backing list adds nothing.
            List<PhoneNumber> items = this.Items as List<PhoneNumber>;
            if (items != null)
            {
                items.AddRange(phoneNumbers);
            }
        }
    }
}
