/*
 * Works the active menu bar's Insert > Signature submenu to read signature captions and to run one
 * of them by caption. RefreshSignatures and SelectSignature walk the same path: menu bar, its
 * controls, the Insert popup, then the Signature popup. Each call releases the COM objects it
 * holds in variables and then forces a garbage collection. Signatures fills its cached list only
 * when it is empty. Dispose releases the wrapped CommandBars and sets it to null, so no other
 * member may be used afterwards.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Office.Core;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
    public class CommandBarsWrapper : IDisposable
    {
        /// <summary>
        /// Cached captions; RefreshSignatures appends to this list and never clears it.
        /// </summary>
        private readonly Collection<string> signatures = new Collection<string>();
        private CommandBars commandBars;

        public CommandBarsWrapper(CommandBars commandBars)
        {
            this.commandBars = commandBars;
        }

        public CommandBars CommandBars
        {
            get { return commandBars; }
        }

        public Collection<string> Signatures
        {
            get
            {
                // An empty list is read as not yet loaded.
                if (signatures.Count == 0)
                {
                    RefreshSignatures();
                }

                return signatures;
            }
        }

        public void RefreshSignatures()
        {
            CommandBar menuBar = commandBars.ActiveMenuBar;
            CommandBarControls commandBarControls = menuBar.Controls;
            var insertPopup = (CommandBarPopup)commandBarControls.FindByCaption("Insert");

            if (insertPopup != null)
            {
                // Restores the Insert popup to its built-in state before its Signature entry is
                // searched.
                insertPopup.Reset();

                var signaturePopup = (CommandBarPopup)insertPopup.Controls.FindByCaption("Signature");

                if (signaturePopup != null)
                {
                    CommandBarControls subcommandBarControls = signaturePopup.Controls;

                    foreach (CommandBarControl control in subcommandBarControls.GetComEnumerator<CommandBarControl>())
                    {
                        // The bound counts entries already cached and excludes the popup's last
                        // control; with 4 controls an empty list gets the first 3 captions, while
                        // a list already holding 3 gets none.
                        if (signatures.Count < subcommandBarControls.Count - 1)
                        {
                            string caption = control.Caption;
                            signatures.Add(caption);
                        }
                    }

                    signaturePopup.SafelyReleaseComObject();
                }

                insertPopup.SafelyReleaseComObject();
            }

            commandBarControls.SafelyReleaseComObject();
            menuBar.SafelyReleaseComObject();
            
            // Finalizes COM wrappers not released above, such as the Controls collections read
            // inline, now rather than later.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public void SelectSignature(string signatureName)
        {
            CommandBar menuBar = commandBars.ActiveMenuBar;
            CommandBarControls commandBarControls = menuBar.Controls;
            var insertPopup = (CommandBarPopup)commandBarControls.FindByCaption("Insert");

            if (insertPopup != null)
            {
                var signaturePopup = (CommandBarPopup)insertPopup.Controls.FindByCaption("Signature");

                if (signaturePopup != null)
                {
                    signaturePopup.Reset();

                    foreach (CommandBarControl control in signaturePopup.Controls.GetComEnumerator<CommandBarControl>())
                    {
                        // Exact match, ampersands included, unlike FindByCaption; the break runs
                        // at most one control.
                        if (control.Caption == signatureName)
                        {
                            control.Execute();
                            break;
                        }
                    }

                    signaturePopup.SafelyReleaseComObject();
                }

                insertPopup.SafelyReleaseComObject();
            }

            commandBarControls.SafelyReleaseComObject();
            menuBar.SafelyReleaseComObject();
            
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public void Dispose()
        {
            // Releases the CommandBars passed to the constructor, so the caller must not use that
            // object after disposal.
            commandBars.SafelyReleaseComObject();
            commandBars = null;
            
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
