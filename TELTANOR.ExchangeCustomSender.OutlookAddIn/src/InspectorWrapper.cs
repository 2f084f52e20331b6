using System;
using System.Collections.ObjectModel;
using System.Linq;
using TELTANOR.ExchangeCustomSender.OutlookAddIn.Configuration;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
   /// <summary>
   /// Wrapper class for an Outlook Inspector object.
   /// </summary>
   public partial class InspectorWrapper : IDisposable
   {
      private CommandBarsWrapper commandBarsWrapper;
      private Outlook.Inspector inspector;
      private IItemWrapper currentItemWrapper;

      #region Public properties

      /// <summary>
      /// Gets the native interface to the Outlook object.
      /// </summary>
      /// <value>The inspector.</value>
      public Outlook.Inspector Inspector
      {
         get { return inspector; }
      }

      /// <summary>
      /// Gets a collection of strings with the available signatures.
      /// </summary>
      /// <value>The signatures.</value>
      public Collection<string> Signatures
      {
         get { return commandBarsWrapper.Signatures; }
      }

      /// <summary>
      /// The wrapper is created on first access and reused after that; it stays null for item types
      /// the factory does not support, so each access retries the factory.
      /// </summary>
      public IItemWrapper CurrentItemWrapper
      {
         get
         {
            if (currentItemWrapper == null)
            {
               object currentItem = inspector.CurrentItem;
               currentItemWrapper = ItemWrapperFactory.GetItemWrapper(currentItem);
            }
            return currentItemWrapper;
         }
      }

      #endregion

      #region Initialization

      /// <summary>
      /// The command bars are only created for unsent supported items, so RefreshSignatures and
      /// SetSignature throw a NullReferenceException if called on a read-only or unsupported
      /// inspector.
      /// </summary>
      private void Initialize()
      {
         // Initialize this item (only for outgoing mails)
         if (CurrentItemWrapper != null && !CurrentItemWrapper.Sent)
         {
            // Process the command bars
            commandBarsWrapper = new CommandBarsWrapper(inspector.CommandBars);

            if (CurrentItemWrapper != null)
            {
               #region Try to guess the sender address

               // An address that is already set is never overwritten; the appointment is tried
               // first and the configured default is only a fallback.
               if (!CurrentItemWrapper.HasForceFromAddress)
               {
                  // Use the associated appointment's sender address if possible
                  MeetingItemWrapper meetingItem = CurrentItemWrapper as MeetingItemWrapper;
                  if (meetingItem != null)
                     meetingItem.SetFromAddressFromParentAppointment();
                  else
                  {
                     AppointmentItemWrapper appointmentItem = CurrentItemWrapper as AppointmentItemWrapper;
                     if (appointmentItem != null)
                        appointmentItem.SetFromAddressFromParentAppointment();
                  }

                  // Checked again because the parent appointment may have supplied an address in
                  // the step above.
                  if (!CurrentItemWrapper.HasForceFromAddress &&
                      !string.IsNullOrEmpty(Properties.Settings.Default.DefaultFromAddress))
                  {
                     CurrentItemWrapper.ForceFromAddress = Properties.Settings.Default.DefaultFromAddress;
                  }
               }
               #endregion

               #region Select signature

               // The signature step runs after the guessing step so that an address found there
               // also picks its signature.
               if (CurrentItemWrapper.HasForceFromAddress && Properties.Settings.Default.FromAddressSettings != null)
               {
                  // Check whether a default signature has been specified for the "from" address
                  FromAddressSettingsCollection collection = Properties.Settings.Default.FromAddressSettings;
                  // The match is exact and case-sensitive, and only the first entry for a
                  // duplicated address is used.
                  FromAddressSettings fromSettings = collection.FirstOrDefault(s => s.FromAddress == CurrentItemWrapper.ForceFromAddress);
                  if (fromSettings != null && fromSettings.DefaultSignature != null)
                     this.SetSignature(fromSettings.DefaultSignature);
               }
               #endregion
            }
         }
      }

      #endregion

      #region Public methods

      /// <summary>
      /// Refreshes the buttons and menu listing the available signatures.
      /// </summary>
      public void RefreshSignatures()
      {
         commandBarsWrapper.RefreshSignatures();
      }

      /// <summary>
      /// Selects the specified signature.
      /// </summary>
      /// <param name="signatureName">Name of the signature.</param>
      public void SetSignature(string signatureName)
      {
         commandBarsWrapper.SelectSignature(signatureName);
      }

      #endregion
   }
}
