using System;
using System.Windows;
using TELTANOR.Components.AutoUpdate.Windows;
using TELTANOR.Components.Windows;

namespace TELTANOR.Components.Activation.Windows.ViewModels
{
    public class AboutViewModel : ActivationViewModel
    {
        public Version ProductVersion => AppInformation.Version;

        public string Copyright => AppInformation.Copyright;

        public bool ShowActivateButton { get; set; } = true;

        /// <summary>
        /// The transfer button shows only when activation is allowed and a code is present. After
        /// Activate succeeds, ShowActivateButton becomes false, so both buttons hide.
        /// </summary>
        public bool ShowTransferActivationButton => ShowActivateButton && IsActivated;

        public bool IsActivated => !string.IsNullOrEmpty(ActivationCode);

        public void CheckForUpdates()
        {
            var client = new AutoUpdateWindowsClient();

            client.CheckForUpdate(WindowManagement.ActiveWindow);
        }

        public void Activate()
        {
            if (ActivationWizard.Current.ShowEnterActivationCode())
            {
                ShowActivateButton = false;
                ActivationCode = ActivationWizard.Current.ActivationService.ActivationProduct.ActivationCode;
                RaisePropertyChanged(nameof(ShowActivateButton));
                RaisePropertyChanged(nameof(ShowTransferActivationButton));
            }
        }

        public void TransferActivation()
        {
            if (ActivationWizard.Current.ShowTransferActivation())
            {
                ShowActivateButton = true;
                ActivationCode = null;
                RaisePropertyChanged(nameof(ShowActivateButton));
                RaisePropertyChanged(nameof(ShowTransferActivationButton));
            }
        }
    }
}
