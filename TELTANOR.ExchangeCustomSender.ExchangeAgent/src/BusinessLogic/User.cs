namespace TELTANOR.ExchangeCustomSender.BusinessLogic
{
    /// <summary>
    /// A user known to the agent by the default e-mail address; IsAutoUser marks one the agent registered itself.
    /// </summary>
    public class User
    {
        public string EmailAddress { get; set; }

        public bool IsAutoUser { get; set; }
    }
}
