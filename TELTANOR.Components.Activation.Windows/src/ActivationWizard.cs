using System.Threading.Tasks;
using TELTANOR.Components.Activation.Windows.Views;
using TELTANOR.Components.Windows;
using System;
using TELTANOR.Components.Rest;
using System.Windows.Threading;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace TELTANOR.Components.Activation.Windows;

/// <summary>
/// Single process-wide wizard; it owns the activation service and hooks the credential events of
/// both licence services once, on first access.
/// </summary>
public sealed class ActivationWizard : IDisposable
{
    #region Singleton Implementation

    private static ActivationWizard current;
    private static readonly object syncRoot = new();

    /// <summary>
    /// Guards against stacking a second wizard dialog when Show is entered again while one is
    /// already modal.
    /// </summary>
    bool isActivationDialogVisible = false;

    /// <summary>
    /// Provides a global access point to the one and only instance of the <see cref="ActivationWizard" /> class.
    /// </summary>
    public static ActivationWizard Current
    {
        get
        {
            // Double-checked locking: the outer check skips the lock once the instance exists, the
            // inner one stops two threads that both saw null from each building an instance.
            if (current == null)
            {
                lock (syncRoot)
                {
                    if (current == null)
                    {
                        var instance = new ActivationWizard();
                        // Publishes the fully constructed instance only after the barrier, so
                        // another thread cannot read a non-null field before the constructor's
                        // writes are visible.
                        System.Threading.Thread.MemoryBarrier();
                        current = instance;
                    }
                }
            }

            return current;
        }
    }

    private ActivationWizard()
    {
        // Both services raise the same event and share one handler; these subscriptions are never
        // removed, so they last as long as the instance.
        LicenseService.Current.CredentialsRequired += LicenseService_CredentialsRequired;
        UserLicenseService.Current.CredentialsRequired += LicenseService_CredentialsRequired;
    }

    #endregion

    public ActivationService ActivationService { get; } = new();

    /// <summary>
    /// Asynchronously shows the product activation wizard dialog.
    /// </summary>
    public async Task<bool> Show(bool validateBackground)
    {
        ActivationWizardWindow window = null;

        try
        {
            // Initialize activation
            var assembly = AppInformation.EntryAssembly; // Main executable
            // Initialize runs before the activation check; if it returns false, the product is
            // treated as not activated and the wizard is shown.
            var initialized = ActivationService.Initialize(assembly);

            // Background validation starts before the early return, so it also runs for products
            // that are already activated.
            if (validateBackground)
            {
                // Start background service to validate license and check for new features
                ActivationService.InitializeBackgroundValidation();
            }

            if (initialized && ActivationService.ActivationProduct.IsActivated)
            {
                // Product is already activated.
                return true;
            }

            // Show the activation wizard window
            window = new ActivationWizardWindow();
            window.Activate();

            // If a dialog is already up, this call returns false without showing the new window.
            if (!isActivationDialogVisible)
            {
                isActivationDialogVisible = true;
                var result = window.ShowDialog();
                // Not reset if ShowDialog throws, so after an ActivationException from the dialog
                // later calls also return false without showing anything.
                isActivationDialogVisible = false;

                // A dialog closed without a true result still reaches the trial check when days
                // remain on an earlier trial.
                if (result == true || ActivationService.ActivationProduct.DaysRemaining > 0)
                {
                    // The user has either activated the trial or used a trial before and needs to re-validate the trial each time we run.
                    if (await ActivationService.IsTrialValid())
                    {
                        // Trial is still valid.
                        return true;
                    }

                    // Reached only when the trial check failed while days remain, meaning the
                    // trial was already used on this machine.
                    if (ActivationService.ActivationProduct.DaysRemaining > 0)
                    {
                        MessageBox.Show("You have already used a free trial of this product. Please contact support@vendor.example to obtain a Trial Extension Code.", "Product Activation", MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }


                    return false;
                }

                // The user has exhausted the trial period and will now need to purchase the product.
                return false;
            }

            return false;
        }
        catch (ActivationException ex)
        {
            var message = ex.Message;

            // Adds only the first inner exception's message; deeper causes are not shown.
            if (ex.InnerException != null)
            {
                message += "\r\nDetails: " + ex.InnerException.Message;
            }

            // Owning the message box by the wizard keeps it in front of the modal window when that
            // window exists.
            if (window != null)
            {
                MessageBox.Show(window, message, "Product Activation", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                MessageBox.Show(message, "Product Activation", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return false;
        }
    }

    public bool ShowEnterActivationCode()
    {
        // The pages' view models read the product, which only Initialize loads.
        if (ActivationService.ActivationProduct == null)
        {
            ActivationService.Initialize(AppInformation.EntryAssembly);
        }

        // Show the activation wizard window
        var window = new ActivationWizardWindow();
        window.ViewModel.IsAboutVisible = false;
        window.CurrentPage = new EnterActivationCodePage
        {
            IsBackEnabled = false
        };
        // The owner becomes whichever window is active at call time; if none is, the dialog has no
        // owner.
        window.Owner = WindowManagement.ActiveWindow; // Owner will render as child window so should not have more than one activation window open

        try
        {
            var result = window.ShowDialog();

            if (result == true)
            {
                // Activation was successful
                return true;
            }

            return false;
        }
        catch (ActivationException ex)
        {
            MessageBox.Show(window, ex.Message, "Activate Product", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
    }

    public bool ShowTransferActivation()
    {
        if (ActivationService.ActivationProduct == null)
        {
            ActivationService.Initialize(AppInformation.EntryAssembly);
        }

        // Show the activation wizard window
        var window = new ActivationWizardWindow();
        window.ViewModel.IsAboutVisible = false;
        window.CurrentPage = new TransferActivationPage
        {
            IsBackEnabled = false
        };
        window.Owner = WindowManagement.ActiveWindow; // Owner will render as child window so should not have more than one activation window open

        try
        {
            var result = window.ShowDialog();

            if (result == true)
            {
                // Activation was successful
                return true;
            }

            return false;
        }
        catch (ActivationException ex)
        {
            MessageBox.Show(window, ex.Message, "Transfer Activation", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
    }

    private void LicenseService_CredentialsRequired(object sender, CredentialsEventArgs e)
    {
        // Falls back to the calling thread's dispatcher when no WPF application exists, so the
        // prompt is created on a thread that can host UI.
        var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        // Invoke blocks the raising thread until the prompt closes, so the credentials are set on
        // the args before the raiser reads them.
        dispatcher.Invoke(new Action(() =>
        {
            // Show a credentials prompt if supported
            if (Components.Windows.CredentialsPromptDialog.IsSupported)
            {
                try
                {
                    var prompt = new Components.Windows.CredentialsPromptDialog();
                    prompt.Target = "delivery.vendor.example";
                    prompt.Title = "Proxy Authentication Required";
                    prompt.Message = "Connecting to delivery.vendor.example";
                    // Always prompts, without saving credentials or offering to save them.
                    prompt.AlwaysDisplay = true;
                    prompt.SaveInCredentialManager = false;
                    prompt.ShowSaveCheckBox = false;
                    if (prompt.ShowDialog(WindowManagement.ActiveWindow))
                    {
                        e.UserName = prompt.UserName;
                        e.Password = prompt.Password;
                        e.Domain = prompt.Domain;
                    }
                }
                catch (InvalidOperationException ex)
                {
                    MessageBox.Show(ex.Message, AppInformation.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }));
    }

    public void Dispose()
    {
        ActivationService.Dispose();
    }
}
