namespace TELTANOR.Components.Activation.BusinessLogic
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// The activation state of one product on this computer, as kept in the activation store.
  /// </summary>
  public class ActivationProduct
  {
    #region FieldsAndCtors
    /// <summary>
    /// The length of the trial in days, as the wizard's texts give it.
    /// </summary>
    public const int TrialPeriodDays = 30;

    private static readonly Version storeVersion = new Version(5, 0);

    private readonly string productID;
    private readonly string productName;
    private readonly ActivationService activationService;

    public ActivationProduct(string productID, string productName, ActivationService activationService)
    {
      this.productID = productID;
      this.productName = productName;
      this.activationService = activationService;

      this.IsValid = true;
      this.Version = storeVersion;
      this.Identifiers = new List<string>();
      this.UserLicences = new List<UserLicence>();
    }
    #endregion FieldsAndCtors

    #region Properties
    public string ProductID
    {
      get { return this.productID; }
    }

    public bool IsNew { get; internal set; }

    public Version Version { get; internal set; }

    public int ExtensionCount { get; internal set; }

    public string RequestCode { get; internal set; }

    public string ActivationCode { get; internal set; }

    public DateTime? LastValidationDate { get; internal set; }

    /// <summary>
    /// False when the store was damaged or the clock was set back since the last run.
    /// </summary>
    public bool IsValid { get; internal set; }

    public DateTime TrialStartDate { get; internal set; }

    public DateTime DateLastRun { get; internal set; }

    public ICollection<string> Identifiers { get; private set; }

    public ICollection<UserLicence> UserLicences { get; private set; }

    /// <summary>
    /// True when the store is sound, the licence web service accepted the stored activation code and that code
    /// belongs to this computer's request code.
    /// </summary>
    public bool IsActivated
    {
      get
      {
        return this.IsValid && this.LastValidationDate.HasValue && !string.IsNullOrEmpty(this.ActivationCode)
          && this.ActivationCode == this.CreateCodeGenerator().ActivationCode;
      }
    }

    /// <summary>
    /// The days left of the trial, from 0 to <see cref="TrialPeriodDays"/>; 0 when the store is not valid.
    /// </summary>
    public int DaysRemaining
    {
      get
      {
        if (!this.IsValid)
        {
          return 0;
        }

        int daysRemaining = TrialPeriodDays - (DateTime.UtcNow.Date - this.TrialStartDate.Date).Days;
        return Math.Max(0, Math.Min(TrialPeriodDays, daysRemaining));
      }
    }
    #endregion Properties

    #region Store
    internal void SetDefaultValues()
    {
      this.IsNew = true;
      this.Version = storeVersion;
      this.ExtensionCount = 0;
      this.TrialStartDate = DateTime.UtcNow.Date;
      this.DateLastRun = DateTime.UtcNow.Date;
    }

    internal void Initialize()
    {
      // The request code is always this computer's, so a store copied from another computer does not activate.
      this.RequestCode = new CodeGenerator(this.productID, this.productName, this.ExtensionCount, null, Environment.MachineName).RequestCode;

      if (!this.IsValid)
      {
        // A damaged store or a clock set back ends the trial, and the store is saved that way.
        this.TrialStartDate = DateTime.UtcNow.Date.AddDays(-(TrialPeriodDays + 1));
      }

      // Only the date is kept, so that a later start on the same day does not look like a clock set back.
      this.DateLastRun = DateTime.UtcNow.Date;
    }

    internal void Upgrade()
    {
      this.Version = storeVersion;
    }
    #endregion Store

    #region Activation
    /// <summary>
    /// Activates the product with a code the licence web service issued for this computer's request code.
    /// </summary>
    /// <returns>True if the code was accepted and stored.</returns>
    public bool Activate(string activationCode)
    {
      activationCode = activationCode.Trim().ToUpperInvariant();

      using (var webService = new ActivationWebService())
      {
        if (!webService.ValidateActivationCode(this.productID, this.RequestCode, activationCode)
          || activationCode != this.CreateCodeGenerator().ActivationCode)
        {
          return false;
        }
      }

      this.ActivationCode = activationCode;
      this.LastValidationDate = DateTime.UtcNow;
      this.activationService.Save();
      return true;
    }

    /// <summary>
    /// Starts a new trial period with a trial extension code issued for this computer's request code.
    /// </summary>
    /// <returns>True if the code was accepted.</returns>
    public bool ExtendTrial(string trialExtendCode)
    {
      trialExtendCode = trialExtendCode.Trim().ToUpperInvariant();

      using (var webService = new ActivationWebService())
      {
        if (!webService.ValidateTrialExtendCode(this.productID, this.RequestCode, trialExtendCode, this.ExtensionCount)
          || trialExtendCode != this.CreateCodeGenerator().TrialExtendCode)
        {
          return false;
        }
      }

      this.ExtensionCount++;
      this.TrialStartDate = DateTime.UtcNow.Date;
      this.activationService.Save();
      return true;
    }

    /// <summary>
    /// Asks the licence web service whether the stored activation is still valid.
    /// </summary>
    internal bool Validate()
    {
      using (var webService = new ActivationWebService())
      {
        if (!webService.ValidateActivationCode(this.productID, this.RequestCode, this.ActivationCode))
        {
          return false;
        }
      }

      this.LastValidationDate = DateTime.UtcNow;
      this.activationService.Save();
      return true;
    }

    /// <summary>
    /// Asks the licence web service to release this computer's activation to the given account.
    /// </summary>
    public ActivationTransferResult TransferActivation(string email, string password)
    {
      if (!this.IsActivated)
      {
        return ActivationTransferResult.InvalidActivationCode;
      }

      CodeGenerator codeGenerator = this.CreateCodeGenerator();
      using (var webService = new ActivationWebService())
      {
        return webService.TransferActivation(email, EncryptionHelpers.HashPassword(password), this.RequestCode,
          this.ActivationCode, codeGenerator.TransferActivationChallenge);
      }
    }

    /// <summary>
    /// Completes a transfer the licence web service agreed to; the product then returns to its trial.
    /// </summary>
    public bool CompleteActivationTransfer(string email, string password)
    {
      if (!this.IsActivated)
      {
        return false;
      }

      CodeGenerator codeGenerator = this.CreateCodeGenerator();
      using (var webService = new ActivationWebService())
      {
        if (!webService.CompleteActivationTransfer(email, EncryptionHelpers.HashPassword(password), this.RequestCode,
          this.ActivationCode, codeGenerator.CompleteActivationTransferChallenge))
        {
          return false;
        }
      }

      this.ActivationCode = null;
      this.LastValidationDate = null;
      this.activationService.Save();
      this.activationService.OnActivationTransferred();
      return true;
    }

    private CodeGenerator CreateCodeGenerator()
    {
      return new CodeGenerator(this.productID, this.productName, this.ExtensionCount, this.RequestCode, Environment.MachineName);
    }
    #endregion Activation
  }
}
