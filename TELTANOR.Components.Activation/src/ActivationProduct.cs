using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELTANOR.Components.Activation
{
    /// <summary>
    /// The licence state of one product as held in the activation store.
    /// </summary>
    public class ActivationProduct
    {
        /// <summary>
        /// The store layout this code writes; older stores are upgraded when saved.
        /// </summary>
        private static readonly Version currentVersion = new Version(5, 0);

        private readonly ActivationService activationService;

        public ActivationProduct(string productCode, string productName, int trialPeriodDays, ActivationService activationService)
        {
            ProductCode = productCode;
            ProductName = productName;
            TrialPeriodDays = trialPeriodDays;
            this.activationService = activationService;
        }

        public string ProductCode { get; }

        public string ProductName { get; }

        public int TrialPeriodDays { get; }

        internal bool IsNew { get; set; }

        public Version Version { get; internal set; } = currentVersion;

        public int ExtensionCount { get; internal set; }

        public string RequestCode { get; internal set; }

        public string ActivationCode { get; internal set; }

        /// <summary>
        /// When the licence server last accepted the activation code; null if it never did or refused it since.
        /// </summary>
        public DateTime? LastValidationDate { get; internal set; }

        /// <summary>
        /// False when the store was tampered with or the clock was wound back.
        /// </summary>
        public bool IsValid { get; internal set; } = true;

        public DateTime TrialStartDate { get; internal set; }

        public DateTime DateLastRun { get; internal set; }

        /// <summary>
        /// The trial extension codes already used.
        /// </summary>
        public ICollection<string> Identifiers { get; } = new List<string>();

        public ICollection<UserLicense> UserLicenses { get; } = new List<UserLicense>();

        /// <summary>
        /// Activated only while the store is sound, the stored code is the one for this computer's request code and
        /// the licence server accepted it when last asked.
        /// </summary>
        public bool IsActivated
        {
            get { return IsValid && LastValidationDate.HasValue && IsActivationCodeOf(ActivationCode); }
        }

        /// <summary>
        /// The trial days left, from 0 to the trial period; 0 for a store that is not valid.
        /// </summary>
        public int DaysRemaining
        {
            get
            {
                if (!IsValid)
                {
                    return 0;
                }

                var days = TrialPeriodDays - (DateTime.UtcNow.Date - TrialStartDate.Date).Days;
                return Math.Max(0, Math.Min(days, TrialPeriodDays));
            }
        }

        internal CodeGenerator CodeGenerator
        {
            get { return new CodeGenerator(ProductCode, ProductName, ExtensionCount, RequestCode, Environment.MachineName); }
        }

        /// <summary>
        /// A fresh store: the trial starts today.
        /// </summary>
        internal void SetDefaultValues()
        {
            IsNew = true;
            Version = currentVersion;
            ExtensionCount = 0;
            ActivationCode = null;
            LastValidationDate = null;
            TrialStartDate = DateTime.UtcNow;
            DateLastRun = DateTime.UtcNow.Date;
            Identifiers.Clear();
            UserLicenses.Clear();
        }

        /// <summary>
        /// Takes this computer's request code and records today as the last run; the date alone is kept, so that a
        /// later run on the same day does not look like a clock wound back.
        /// </summary>
        internal void Initialize()
        {
            RequestCode = new CodeGenerator(ProductCode, ProductName, ExtensionCount, null, Environment.MachineName).RequestCode;
            DateLastRun = DateTime.UtcNow.Date;
        }

        internal void Upgrade()
        {
            Version = currentVersion;
        }

        public bool ValidateTrialExtendCode(string trialExtendCode)
        {
            if (!IsValid || String.IsNullOrEmpty(trialExtendCode))
            {
                return false;
            }

            var code = NormalizeCode(trialExtendCode);
            return !Identifiers.Contains(code) && code == CodeGenerator.TrialExtendCode;
        }

        /// <summary>
        /// Checks a code against this computer's request code and, online, with the licence server, whose answer
        /// is kept in <see cref="LastValidationDate" />. Offline, only a code the server accepted before is valid.
        /// </summary>
        /// <exception cref="ActivationException">The licence server could not be reached.</exception>
        public async Task<ActivationValidationResult> ValidateActivationCode(string activationCode, bool online)
        {
            if (!IsValid)
            {
                return ActivationValidationResult.Tampered;
            }

            if (!IsActivationCodeOf(activationCode))
            {
                return ActivationValidationResult.Invalid;
            }

            var code = NormalizeCode(activationCode);
            if (!online)
            {
                return LastValidationDate.HasValue && code == ActivationCode ? ActivationValidationResult.OfflineValid : ActivationValidationResult.Invalid;
            }

            bool isValid;
            try
            {
                isValid = await LicenseService.Current.Validate(RequestCode, code, ActivationService.ComputerName, ActivationService.DnsDomainName, AppInformation.Version).ConfigureAwait(false);
            }
            catch (Exception ex) when (ActivationService.IsCommunicationError(ex))
            {
                throw new ActivationException("The activation server could not be reached.", ex);
            }

            LastValidationDate = isValid ? DateTime.UtcNow : (DateTime?)null;
            activationService.Save();

            return isValid ? ActivationValidationResult.Valid : ActivationValidationResult.Invalid;
        }

        private bool IsActivationCodeOf(string activationCode)
        {
            return !String.IsNullOrEmpty(activationCode) && NormalizeCode(activationCode) == CodeGenerator.ActivationCode;
        }

        internal static string NormalizeCode(string code)
        {
            return code.Trim().ToUpperInvariant();
        }
    }
}
