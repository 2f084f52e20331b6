using System;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;

namespace TELTANOR.Components.Activation
{
    /// <summary>
    /// Loads the product's licence state from the computer's activation store and checks it with the licence server.
    /// </summary>
    public class ActivationService : IDisposable
    {
        private ActivationStore activationStore;
        private Task backgroundValidation;

        public ActivationProduct ActivationProduct { get; private set; }

        /// <summary>
        /// Loads the store of the entry assembly's product (a fresh store starts the trial).
        /// </summary>
        /// <param name="assembly">The product's assembly, when it is not the process's entry assembly.</param>
        /// <returns>True while the product is activated or its trial has days left.</returns>
        /// <exception cref="ActivationException">The store could not be read or written.</exception>
        public bool Initialize(Assembly assembly = null)
        {
            if (assembly != null)
            {
                AppInformation.EntryAssembly = assembly;
            }

            if (activationStore == null)
            {
                activationStore = new ActivationStore(AppActivationInformation.ProductCode, AppInformation.ProductName, AppActivationInformation.TrialPeriodDays, this);
            }

            ActivationProduct = activationStore.LoadXml();

            return ActivationProduct.IsActivated || ActivationProduct.DaysRemaining > 0;
        }

        /// <summary>
        /// Checks an activated product with the licence server once, in the background.
        /// </summary>
        public void InitializeBackgroundValidation()
        {
            if (backgroundValidation == null)
            {
                backgroundValidation = Task.Run(ValidateInBackground);
            }
        }

        private async Task ValidateInBackground()
        {
            var product = ActivationProduct;
            if (product == null || !product.IsActivated)
            {
                return;
            }

            try
            {
                await product.ValidateActivationCode(product.ActivationCode, true).ConfigureAwait(false);
            }
            catch (ActivationException)
            {
                // the licence server could not be reached: its last answer stands
            }
        }

        /// <summary>
        /// True for an activated product, or while trial days remain and the licence server accepts this
        /// computer's trial; an unreachable server refuses.
        /// </summary>
        public async Task<bool> IsTrialValid()
        {
            var product = ActivationProduct;
            if (product.IsActivated)
            {
                return true;
            }

            if (product.DaysRemaining <= 0)
            {
                return false;
            }

            try
            {
                return await LicenseService.Current.ValidateTrial(ComputerName, DnsDomainName, product.ProductCode, AppInformation.Version).ConfigureAwait(false);
            }
            catch (Exception ex) when (IsCommunicationError(ex))
            {
                return false;
            }
        }

        /// <summary>
        /// Activates the product with a code that matches this computer's request code and that the licence server
        /// accepts.
        /// </summary>
        /// <exception cref="ActivationException">The licence server could not be reached.</exception>
        public async Task<ActivationValidationResult> Activate(string activationCode)
        {
            var product = ActivationProduct;
            var result = await product.ValidateActivationCode(activationCode, true).ConfigureAwait(false);
            if (result == ActivationValidationResult.Valid)
            {
                product.ActivationCode = ActivationProduct.NormalizeCode(activationCode);
                Save();
            }

            return result;
        }

        /// <summary>
        /// Restarts the trial with an unused trial extension code for this computer.
        /// </summary>
        public bool ExtendTrial(string trialExtendCode)
        {
            var product = ActivationProduct;
            if (!product.ValidateTrialExtendCode(trialExtendCode))
            {
                return false;
            }

            product.Identifiers.Add(ActivationProduct.NormalizeCode(trialExtendCode));
            product.ExtensionCount++;
            product.TrialStartDate = DateTime.UtcNow;
            Save();

            return true;
        }

        /// <summary>
        /// Asks the licence server to release this computer's activation to the account given.
        /// </summary>
        public async Task<LicenseTransferResult> TransferActivation(string email, string password)
        {
            var product = ActivationProduct;
            if (!product.IsActivated)
            {
                return LicenseTransferResult.Invalid;
            }

            var codeGenerator = product.CodeGenerator;
            return await LicenseService.Current.Transfer(email, password, product.RequestCode, product.ActivationCode, codeGenerator.TransferActivationChallenge).ConfigureAwait(false);
        }

        /// <summary>
        /// Completes a transfer with the licence server; on its success the activation is removed from this computer.
        /// </summary>
        public async Task<bool> CompleteActivationTransfer(string email, string password)
        {
            var product = ActivationProduct;
            if (!product.IsActivated)
            {
                return false;
            }

            var codeGenerator = product.CodeGenerator;
            var result = await LicenseService.Current.CompleteTransfer(email, password, product.RequestCode, product.ActivationCode, codeGenerator.CompleteActivationTransferChallenge).ConfigureAwait(false);
            if (result != LicenseTransferResult.Success)
            {
                return false;
            }

            product.ActivationCode = null;
            product.LastValidationDate = null;
            Save();

            return true;
        }

        internal void Save()
        {
            activationStore.SaveXml(ActivationProduct);
        }

        internal static string ComputerName
        {
            get { return Environment.MachineName; }
        }

        internal static string DnsDomainName
        {
            get { return IPGlobalProperties.GetIPGlobalProperties().DomainName; }
        }

        internal static bool IsCommunicationError(Exception ex)
        {
            return ex is HttpRequestException || ex is OperationCanceledException || ex is WebException || ex is SocketException;
        }

        public void Dispose()
        {
            activationStore?.Dispose();
        }
    }
}
