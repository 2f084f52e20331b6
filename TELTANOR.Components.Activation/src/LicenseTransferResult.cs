namespace TELTANOR.Components.Activation
{
    /// <summary>
    /// The licence server's answer to a transfer; the default value (an empty or unreadable answer) is an error.
    /// </summary>
    public enum LicenseTransferResult
    {
        Error = 0,
        Success,
        UnknownUser,
        UnknownCredentials,
        Invalid,
        TooRecent
    }
}
