/*
 * Looks up a command bar control by the caption text a user sees.
 */
using System.Linq;
using Microsoft.Office.Core;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
    public static class CommandBarControlsExtensions
    {
        public static CommandBarControl FindByCaption(this CommandBarControls commandBarControls, string caption)
        {
            // Ampersands are removed before comparing, so "&Insert" matches "Insert"; yields null
            // when nothing matches.
            return commandBarControls.GetComEnumerator<CommandBarControl>().FirstOrDefault(control => control.Caption.Replace("&", string.Empty) == caption);
        }
    }
}
