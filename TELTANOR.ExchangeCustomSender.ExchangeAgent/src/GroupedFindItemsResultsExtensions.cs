/*
 * Returns the first item of the first group in a grouped EWS result, or null when TotalCount is
 * zero or there is no group. With the descending grouping built in ExchangeServiceWrapper, this is
 * the most recently received match.
 */
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace TELTANOR.ExchangeCustomSender.ExchangeAgent
{
    internal static class GroupedFindItemsResultsExtensions
    {
        public static Item FirstOrDefaultGroupItem(this GroupedFindItemsResults<Item> findItemsResults)
        {
            if (findItemsResults.TotalCount > 0)
            {
                ItemGroup<Item> earliestGroup = findItemsResults.FirstOrDefault();

                if (earliestGroup != null)
                {
                    return earliestGroup.Items.FirstOrDefault();
                }
            }

            return null;
        }
    }
}
