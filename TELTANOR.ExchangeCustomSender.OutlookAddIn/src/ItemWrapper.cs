/*
 * Works out which of the user's own SMTP addresses a message was sent to, and makes that address
 * the sender of a reply or forward. ReceivedEmailAddress gathers addresses from the To, Cc and Bcc
 * header fields and from the "for <address>" clauses of Received fields. It keeps those that match
 * an address resolved from Recipient. SetDefaultAddressForReplyOrForward tries that result first,
 * then ForceFromAddress, then SentToAddress, and applies the choice to the response only if
 * Recipient resolves to it. Subclasses supply the abstract item properties and the disposal.
 */
namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
  using System;
  using System.Collections.Generic;
  using System.Text;
  using System.Text.RegularExpressions;
  using Microsoft.Office.Interop.Outlook;
  using NameSpace = Microsoft.Office.Interop.Outlook.NameSpace;

  public abstract partial class ItemWrapper : IDisposable
  {
    /// <summary>
    /// Captures the recipient address from the "for &lt;address&gt;" clause of a Received header field.
    /// </summary>
    private const string ReceivedFieldRegex = @"(?im:^Received:[^:]+?for\s+<(.+?@.+?)>)";
    /// <summary>
    /// {0} takes a field name. Singleline mode lets the lazy value run across folded continuation
    /// lines until a newline followed by another "Name:" or by a blank line. The whole match
    /// therefore includes the field's own name and the next field's name, but neither contains '@'.
    /// </summary>
    private const string FieldRegex = @"(?ism:^{0}:\s(.+?)\r?\n(?:(?:[\w-]+?\:)|(?:\r?\n)))";
    /// <summary>
    /// Quoted display names are removed before address matching, so "a@b" &lt;c@d&gt; leaves only
    /// c@d to match.
    /// </summary>
    private const string QuotesRegex = "\".+?\"";
    private const string EmailAddressRegex = @"(?ims:[^\s\<\;\,\""\@\'\\\(]+@[^\s\>\;\,\""\@\'\\\)]+)";

    public abstract Recipient Recipient { get; }
    public abstract string ForceFromAddress { get; set; }
    public abstract bool HasForceFromAddress { get; }
    public abstract string InternetHeaders { get; }
    public abstract bool HasInternetHeaders { get; }
    public abstract string SentToAddress { get; }
    public abstract string ConversationTopic { get; }
    public abstract string ConversationIndex { get; }
    protected abstract NameSpace Session { get; }
    public abstract void Dispose();
    /// <summary>
    /// Returns true only when the first value returned for the property is a string, so a value of
    /// any other type also gives false. The returned object is released either way.
    /// </summary>
    protected bool PropertyExists(PropertyAccessor propertyAccessor, string propertyName)
    {
      Logging.LogInfoMessage("PropertyExists called");
      Logging.LogInfoMessage("PropertyName=" + propertyName);
      object[] properties = (object[])propertyAccessor.GetProperties(new object[] { propertyName });
      bool exists;
      if (properties.Length > 0)
      {
        Logging.LogInfoMessage("Property count > 0");
        object property = properties[0];
        exists = property is string;
        ComObjectExtensions.SafelyReleaseComObject(property);
        Logging.LogInfoMessage("Property object released");
      }
      else
        exists = false;
      Logging.LogInfoMessage("PropertyExists=" + exists);
      Logging.LogInfoMessage("PropertyExists completed");
      return exists;
    }

    public void SetDefaultAddressForReplyOrForward(object response)
    {
      Logging.LogInfoMessage("SetDefaultAddressForReplyOrForward called");
      // The factory result is checked for null below. The wrapper is disposed when the block ends.
      using (IItemWrapper replyOrFwdItem = ItemWrapperFactory.GetItemWrapper(response))
      {
        Logging.LogInfoMessage("ItemWrapper created");
        if (replyOrFwdItem != null)
        {
          string desiredFromAddress;
          // Each read of ReceivedEmailAddress parses the headers again and resolves the Recipient
          // addresses again.
          if (HasInternetHeaders && !string.IsNullOrEmpty(ReceivedEmailAddress))
          {
            Logging.LogInfoMessage("HasInternetHeaders=True");
            Logging.LogInfoMessage(string.Format("ReceivedEmailAddress={0}", ReceivedEmailAddress));
            desiredFromAddress = ReceivedEmailAddress.Split(';')[0].Trim();
          }
          else if (HasForceFromAddress)
          {
            Logging.LogInfoMessage("HasForceFromAddress=True");
            desiredFromAddress = ForceFromAddress;
          }
          else if (!string.IsNullOrEmpty(SentToAddress))
          {
            Logging.LogInfoMessage(string.Format("SentToAddress={0}", SentToAddress));
            desiredFromAddress = SentToAddress;
          }
          else
            desiredFromAddress = null;
          Logging.LogInfoMessage(string.Format("desiredFromAddress={0}", desiredFromAddress));
          // Nothing is applied when the choice equals the configured default. This comparison is
          // case-sensitive.
          if (desiredFromAddress != null && desiredFromAddress != Properties.Settings.Default.DefaultFromAddress)
          {
            Logging.LogInfoMessage("Applying desiredFromAddress to reply/forward");
            OutlookAddressResolver addressResolver = new OutlookAddressResolver(Recipient);
            SmtpAddressList addressList = addressResolver.GetSmtpAddresses();
            // The sender is forced only when Recipient resolves to the chosen address, compared
            // without regard to case. The first hit ends the loop.
            foreach (string emailAddr in addressList)
            {
              if (desiredFromAddress.Equals(emailAddr, StringComparison.InvariantCultureIgnoreCase))
              {
                replyOrFwdItem.ForceFromAddress = desiredFromAddress;
                Logging.LogInfoMessage("ForceFromAddress property set");
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns the wrapper of the item in the folder whose conversation index is this item's index
    /// with its last reply block removed. The caller receives that wrapper. The method returns null
    /// when this item has no index or no item matches.
    /// </summary>
    public IItemWrapper SearchFolderForParentItemByConversationIndex(MAPIFolder folder)
    {
      if (!string.IsNullOrEmpty(ConversationIndex))
      {
        IItemWrapper conversationItem = null;
        Items items = folder.Items;
        // Double quotes in the topic are doubled so the Restrict filter string stays well formed.
        // A null topic is treated as an empty one.
        Items restrictedItems = items.Restrict(@"[ConversationTopic] = ""{qstring}""".Replace(@"{qstring}", (ConversationTopic ?? string.Empty).Replace("\"", "\"\"")));
        // Dropping the last 10 hex characters, one child block, gives the parent's index. An index
        // shorter than 10 characters makes Substring throw.
        string parentIndex = ConversationIndex.Substring(0, ConversationIndex.Length - 10);
        foreach (object item in restrictedItems.GetComEnumerator<object>(false))
        {
          IItemWrapper itemWrapper = ItemWrapperFactory.GetItemWrapper(item);
          if (itemWrapper != null)
          {
            if (itemWrapper.ConversationIndex == parentIndex)
            {
              conversationItem = itemWrapper;
              break;
            }
            else
              ComObjectExtensions.SafelyReleaseComObject(item);
          }
        }
        return conversationItem;
      }
      return null;
    }

    /// <summary>
    /// Returns null without headers. Otherwise it returns the matching addresses joined by "; ", or
    /// an empty string when none match.
    /// </summary>
    public string ReceivedEmailAddress
    {
      get
      {
        if (!string.IsNullOrEmpty(InternetHeaders))
        {
          HashSet<string> matchedEmailAddrs = new HashSet<string>();
          // Regex.Match finds only the first To field. The same holds for Cc and Bcc below.
          Match fieldMatch = Regex.Match(InternetHeaders, string.Format(FieldRegex, "To"));
          if (fieldMatch.Success)
          {
            string fieldValue = fieldMatch.Value;
            fieldValue = Regex.Replace(fieldValue, QuotesRegex, string.Empty);
            MatchCollection matches = Regex.Matches(fieldValue, EmailAddressRegex);
            foreach (Match match in matches)
            {
              if (!matchedEmailAddrs.Contains(match.Value))
                matchedEmailAddrs.Add(match.Value);
            }
          }
          fieldMatch = Regex.Match(InternetHeaders, string.Format(FieldRegex, "Cc"));
          if (fieldMatch.Success)
          {
            string fieldValue = fieldMatch.Value;
            fieldValue = Regex.Replace(fieldValue, QuotesRegex, string.Empty);
            MatchCollection matches = Regex.Matches(fieldValue, EmailAddressRegex);
            foreach (Match match in matches)
            {
              if (!matchedEmailAddrs.Contains(match.Value))
                matchedEmailAddrs.Add(match.Value);
            }
          }
          fieldMatch = Regex.Match(InternetHeaders, string.Format(FieldRegex, "Bcc"));
          if (fieldMatch.Success)
          {
            string fieldValue = fieldMatch.Value;
            fieldValue = Regex.Replace(fieldValue, QuotesRegex, string.Empty);
            MatchCollection matches = Regex.Matches(fieldValue, EmailAddressRegex);
            foreach (Match match in matches)
            {
              if (!matchedEmailAddrs.Contains(match.Value))
                matchedEmailAddrs.Add(match.Value);
            }
          }
          MatchCollection receivedFields = Regex.Matches(InternetHeaders, ReceivedFieldRegex);
          if (receivedFields.Count > 0)
          {
            foreach (Match receivedField in receivedFields)
            {
              string match = receivedField.Groups[1].Value;
              if (!matchedEmailAddrs.Contains(match))
                matchedEmailAddrs.Add(match);
            }
          }
          OutlookAddressResolver addressResolver = new OutlookAddressResolver(Recipient);
          SmtpAddressList addressList = addressResolver.GetSmtpAddresses();
          StringBuilder receivedEmailAddress = new StringBuilder();
          foreach (string emailAddr in addressList)
          {
            foreach (string match in matchedEmailAddrs)
            {
              if (match.Equals(emailAddr, StringComparison.InvariantCultureIgnoreCase))
              {
                if (receivedEmailAddress.Length > 0)
                  receivedEmailAddress.Append("; ");
                receivedEmailAddress.Append(emailAddr);
              }
            }
          }
          return receivedEmailAddress.ToString();
        }
        return null;
      }
    }
  }
}
