namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
  using Microsoft.Office.Interop.Outlook;

  public abstract partial class ItemWrapper
  {
    /// <summary>
    /// A named property in the internet headers property set: Exchange writes it into the message
    /// as the X-TELTANOR-ForceFromAddress header, which the Exchange agent reads.
    /// </summary>
    protected const string ForceFromAddressPropertyName = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/X-TELTANOR-ForceFromAddress";
    /// <summary>
    /// PR_TRANSPORT_MESSAGE_HEADERS: the headers of a received message.
    /// </summary>
    protected const string InternetHeadersPropertyName = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";
    /// <summary>
    /// PR_RECEIVED_BY_SMTP_ADDRESS: the SMTP address of the mailbox that received the message.
    /// </summary>
    protected const string ReceivedBySmtpAddressPropertyName = "http://schemas.microsoft.com/mapi/proptag/0x5D07001F";

    /// <summary>
    /// Returns the string property, or null when the item does not have it.
    /// </summary>
    protected string GetStringProperty(PropertyAccessor propertyAccessor, string propertyName)
    {
      return PropertyExists(propertyAccessor, propertyName) ? (string)propertyAccessor.GetProperty(propertyName) : null;
    }
  }
}
