/*
 * Downloads one POP3 message on a background thread and exposes its raw source, plain text and
 * filtered HTML. LoadMessage cancels any earlier run and starts LoadMessageWorker, which connects,
 * logs in, fetches the message data and parses it with MimeKit. It sets the text properties before
 * raising IsMessageLoaded. The HTML body passes through an HtmlToHtml converter whose tag callback
 * drops scripting elements and attributes, and then non-ASCII characters become numeric entities.
 * Status and progress are reset when the worker ends, whether it succeeds or fails.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using MimeKit;
using MimeKit.Text;
using TELTANOR.Components;
using TELTANOR.Components.Windows.Mvvm;
using TELTANOR.ExchangeConnector.BusinessLogic;

namespace TELTANOR.ExchangeConnector.ServerMessageViewer.ViewModels {

  public class MessageDetailsViewModel : ViewModel {

    #region Properties

    #region Fields

    private Thread workerThread;
    /// <summary>
    /// Replaced by each LoadMessageWorker run; CancelActiveDownloads cancels whichever source is
    /// current.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource;

    /// <summary>
    /// These fields are volatile because the worker thread writes them through the properties while
    /// the UI thread reads them.
    /// </summary>
    private volatile bool isMessageLoaded;
    private volatile int progressPercent;
    private volatile bool isDownloading;
    private volatile string statusText = "Logging into mailbox...";
    private volatile string messageSource;
    private volatile string messagePlainText;
    private volatile string messageHtml;

    #endregion

    public Pop3Mailbox Mailbox { get; set; }
    public Pop3MailMessage Message { get; set; }

    public bool IsMessageLoaded {
      get => isMessageLoaded;
      private set {
        if (isMessageLoaded != value) {
          isMessageLoaded = value;
          RaisePropertyChanged("IsMessageLoaded");
        }
      }
    }

    public string StatusText {
      get => statusText;
      set {
        if (statusText != value) {
          statusText = value;
          RaisePropertyChanged("StatusText");
        }
      }
    }
    public int ProgressPercent {
      get => progressPercent;
      set {
        if (progressPercent != value) {
          progressPercent = value;
          RaisePropertyChanged("ProgressPercent");
        }
      }
    }
    public bool IsDownloading {
      get => isDownloading;
      set {
        if (isDownloading != value) {
          isDownloading = value;
          RaisePropertyChanged("IsDownloading");
        }
      }
    }
    public string MessageSource {
      get => messageSource;
      set {
        if (messageSource != value) {
          messageSource = value;
          RaisePropertyChanged("MessageSource");
        }
      }
    }
    public string MessagePlainText {
      get => messagePlainText;
      set {
        if (messagePlainText != value) {
          messagePlainText = value;
          RaisePropertyChanged("MessagePlainText");
        }
      }
    }
    /// <summary>
    /// The window listens for this name and navigates its browser to the value. The setter raises
    /// only on change, so on a first load with no HTML body the value stays null and no navigation
    /// happens.
    /// </summary>
    public string MessageHtml {
      get => messageHtml;
      set {
        if (messageHtml != value) {
          messageHtml = value;
          RaisePropertyChanged("MessageHtml");
        }
      }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Retrieve the specified message in a seperate thread.
    /// </summary>
    public void LoadMessage() {
      // With no message nothing starts; otherwise a running download is cancelled before a new
      // thread replaces workerThread.
      if (Message != null) {
        CancelActiveDownloads();

        // Start the thread to retrieve the messages.
        ThreadStart theProcess = LoadMessageWorker;
        workerThread = new Thread(theProcess);
        workerThread.Priority = ThreadPriority.BelowNormal;
        workerThread.Start();
      }
    }
    public void CancelActiveDownloads() {
      // An already cancelled source is not cancelled again. IsDownloading drops at once instead of
      // waiting for the worker's finally.
      if (cancellationTokenSource != null && !cancellationTokenSource.IsCancellationRequested) {
        cancellationTokenSource.Cancel();
      }

      IsDownloading = false;
    }
    #endregion

    #region Helper Methods

    /// <summary>
    /// Download the message now.
    /// </summary>
    private void LoadMessageWorker() {
      // Each run makes and stores its own source, so CancelActiveDownloads reaches the latest run.
      cancellationTokenSource = new CancellationTokenSource();

      try {
        IsDownloading = true;

        // Connect to the POP3 Server.
        using (Pop3Connection conn = new Pop3Connection(
            Mailbox.Name,
            Mailbox.ServerName,
            Mailbox.ServerPort,
            Mailbox.SslMode,
            Mailbox.IgnoreSslTrust,
            Mailbox.Timeout,
            Mailbox.DisableAPop)
        ) {
          // Connect.
          conn.Open(cancellationTokenSource.Token);
          this.UpdateStatus("Logging into mailbox...", 2);

          // Login.
          if (conn.Login(Mailbox.Password, cancellationTokenSource.Token)) {
            this.UpdateStatus("Downloading message...", 5);

            // Get the entire message data.
            conn.GetMessageData(Message, cancellationTokenSource.Token);

            // Load MimeMessage.
            using (FileStream fs = new FileStream(Message.MessageDataPath, FileMode.Open)) {
              // The file at MessageDataPath is parsed once by MimeKit for its bodies and is read
              // again below as raw text.
              MimeMessage item = MimeMessage.Load(fs);

              // Strip scripting content, then encode non-ASCII characters as HTML entities.
              char[] htmlChars = (item.HtmlBody != null ? FilterHtmlBody(item.HtmlBody) : string.Empty).ToCharArray();
              StringBuilder filteredChars = new StringBuilder();

              foreach (var ch in htmlChars) {
                // Characters above 127 become numeric entities, so NavigateToString does not
                // depend on the page's encoding. For example, 'é' (233) becomes "&#233;".
                if (Convert.ToInt32(ch) > 127) {
                  filteredChars.Append("&#" + Convert.ToInt32(ch) + ";");
                }
                else {
                  filteredChars.Append(ch);
                }
              }

              // Load message text data.
              fs.Position = 0;
              // The rewind above is needed because MimeMessage.Load has already read the stream;
              // without it, ReadToEnd would start where parsing left off.
              using (StreamReader sr = new StreamReader(fs)) {
                MessageSource = sr.ReadToEnd();
              }

              // Load string(s).
              MessageHtml = item.HtmlBody != null ? filteredChars.ToString() : null;
              MessagePlainText = item.TextBody;

              // Flip flag.
              IsMessageLoaded = true;
            }
          }
        }
      }
      catch (Exception) {
        // Connection, login, timeout and cancellation failures end this download only; the message
        // stays unloaded.
      }
      finally {
        // Runs on success, failure and cancellation alike, setting the status text to null and
        // progress to 0.
        UpdateStatus(null, 0);
        IsDownloading = false;
      }
    }
    private void UpdateStatus(string statusText, int progressPercent) {
      StatusText = statusText;
      ProgressPercent = progressPercent;
    }
    /// <summary>
    /// FilterHtml = true has HtmlToHtml pass each tag to FilterHtmlTag, so the output's tags are
    /// only those the callback writes.
    /// </summary>
    private static string FilterHtmlBody(string html) {
      var converter = new HtmlToHtml {
        FilterHtml = true,
        HtmlTagCallback = FilterHtmlTag
      };
      return converter.Convert(html);
    }
    private static void FilterHtmlTag(HtmlTagContext ctx, HtmlWriter htmlWriter) {
      // For the first group, a start tag sets DeleteEndTag and SuppressInnerContent, so the
      // element, its content and its end tag are all dropped, and an end tag of that group returns
      // with nothing written. The second group drops only the tag itself, keeping whatever follows
      // it.
      switch (ctx.TagId) {
        case HtmlTagId.Script:
        case HtmlTagId.Object:
        case HtmlTagId.Applet:
        case HtmlTagId.IFrame:
        case HtmlTagId.FrameSet:
        case HtmlTagId.Style:
          if (!ctx.IsEndTag) {
            ctx.DeleteEndTag = true;
            ctx.SuppressInnerContent = true;
          }
          return;
        case HtmlTagId.Embed:
        case HtmlTagId.Frame:
        case HtmlTagId.Meta:
        case HtmlTagId.Link:
        case HtmlTagId.Base:
          return;
      }

      if (ctx.IsEndTag) {
        ctx.WriteTag(htmlWriter, true);
        return;
      }

      // End tags above are written whole. For a start tag, false writes only the tag, leaving each
      // attribute to the checks below.
      ctx.WriteTag(htmlWriter, false);
      foreach (var attribute in ctx.Attributes) {
        string name = attribute.Name ?? string.Empty;
        // The checks use a value stripped of whitespace and control characters, but the original
        // attribute is what gets written. For example, "java script:x" becomes "javascript:x" and
        // is dropped.
        string value = NormalizeAttributeValue(attribute.Value);

        // Any attribute whose name starts with "on", such as onclick, is dropped.
        if (name.StartsWith("on", StringComparison.OrdinalIgnoreCase)) {
          continue;
        }
        if (value.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase) ||
            value.StartsWith("vbscript:", StringComparison.OrdinalIgnoreCase)) {
          continue;
        }
        // A style attribute is dropped when its stripped value contains expression, javascript: or
        // vbscript: anywhere, not only at the start.
        if (name.Equals("style", StringComparison.OrdinalIgnoreCase) &&
            (value.IndexOf("expression", StringComparison.OrdinalIgnoreCase) >= 0 ||
             value.IndexOf("javascript:", StringComparison.OrdinalIgnoreCase) >= 0 ||
             value.IndexOf("vbscript:", StringComparison.OrdinalIgnoreCase) >= 0)) {
          continue;
        }

        htmlWriter.WriteAttribute(attribute);
      }
    }
    private static string NormalizeAttributeValue(string value) {
      StringBuilder sb = new StringBuilder();
      // A null value becomes an empty string, so the checks above always get text.
      foreach (char ch in value ?? string.Empty) {
        if (!char.IsWhiteSpace(ch) && !char.IsControl(ch)) {
          sb.Append(ch);
        }
      }
      return sb.ToString();
    }
    #endregion

  }
}
