namespace TELTANOR.Components.Activation
{
    /// <summary>
    /// The outcome of checking an activation code; the default value is a refusal.
    /// </summary>
    public enum ActivationValidationResult
    {
        Invalid = 0,
        Valid,
        OfflineValid,
        Tampered,
        Expired
    }
}
