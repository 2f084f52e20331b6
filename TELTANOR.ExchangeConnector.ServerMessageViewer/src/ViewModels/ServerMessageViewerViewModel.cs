/*
 * Backs the server message viewer: it lists the configured POP3 mailboxes, fetches the header list
 * of the selected one on a background thread, and deletes the selected message on another thread.
 * LoadMessages and DeleteSelectedMessage each cancel the current run and start a thread whose
 * worker installs a new CancellationTokenSource. A worker resets status and IsDownloading at the
 * end only while its source is still the current one. ShowMessages, shared by both workers, fills
 * at most 100 messages into a collection that is added to on the dispatcher thread. The setters
 * raise the derived flags, such as CanConnect and CanDelete, that depend on them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using TELTANOR.Components;
using TELTANOR.Components.Windows.Mvvm;
using TELTANOR.ExchangeConnector.BusinessLogic;
using TELTANOR.ExchangeConnector.BusinessLogic.Settings;

namespace TELTANOR.ExchangeConnector.ServerMessageViewer.ViewModels {
  public class ServerMessageViewerViewModel : ViewModel {

    #region Fields
    #region Properties
    #region View Data Source Properties
    public Pop3MailboxCollection Mailboxes { get; private set; }

    private Pop3Mailbox selectedMailbox;
    private ObservableCollection<Pop3MailMessage> messages;
    /// <summary>
    /// Volatile fields are written by worker threads through their properties and read by the UI.
    /// </summary>
    private volatile bool hasMoreMessages = false;
    private Pop3MailMessage selectedMessage;
    private volatile string statusText;
    private volatile int progressPercent = 0;
    private volatile bool isDownloading = false;
    #endregion
    #endregion

    private Thread workerThread;
    private CancellationTokenSource cancellationTokenSource;
    #endregion
    #region Constructor

    /// <summary>
    /// Default Constructor
    /// </summary>
    public ServerMessageViewerViewModel() {
      // The mailbox list is taken from AppSettings.Current.Download.Mailboxes through Clone, once,
      // at construction.
      Pop3MailboxCollection mailboxes = AppSettings.Current.Download.Mailboxes.Clone();

      Mailboxes = mailboxes;
    }

    #endregion
    #region View Data Source Properties

    public Pop3Mailbox SelectedMailbox {
      get => selectedMailbox;
      set {
        if (selectedMailbox != value) {
          selectedMailbox = value;
          // Changing mailbox clears the list and the more-messages flag, so nothing from the
          // previous mailbox stays shown until LoadMessages runs again.
          Messages = null;
          HasMoreMessages = false;

          RaisePropertyChanged("SelectedMailbox");
          // These computed properties have no setters, so their change is raised here by name. A
          // new flag that depends on SelectedMailbox must be added to this list.
          OnPropertyChanged(new PropertyChangedEventArgs("IsMailboxSelected"));
          OnPropertyChanged(new PropertyChangedEventArgs("CanConnect"));
          OnPropertyChanged(new PropertyChangedEventArgs("CanDelete"));
          OnPropertyChanged(new PropertyChangedEventArgs("HasRetrievedMessages"));
        }
      }
    }
    public bool IsMailboxSelected => SelectedMailbox != null;

    /// <summary>
    /// False while a download runs; IsDownloading's setter raises this name when it changes.
    /// </summary>
    public bool CanConnect => IsMailboxSelected && !IsDownloading;

    public ObservableCollection<Pop3MailMessage> Messages {
      get => messages;
      private set {
        if (messages != value) {
          messages = value;

          RaisePropertyChanged("Messages");
          OnPropertyChanged(new PropertyChangedEventArgs("HasZeroMessages"));
          OnPropertyChanged(new PropertyChangedEventArgs("HasRetrievedMessages"));
        }
      }
    }
    /// <summary>
    /// True for both a null list and an empty one. HasRetrievedMessages tells them apart, being
    /// true only when a list exists.
    /// </summary>
    public bool HasZeroMessages => this.messages == null || this.messages.Count == 0;

    public bool HasRetrievedMessages => IsMailboxSelected && this.messages != null;

    public bool HasMoreMessages {
      get => hasMoreMessages;
      private set {
        if (hasMoreMessages != value) {
          hasMoreMessages = value;
          RaisePropertyChanged("HasMoreMessages");
        }
      }
    }

    public Pop3MailMessage SelectedMessage {
      get => selectedMessage;
      set {
        if (selectedMessage != value) {
          selectedMessage = value;

          RaisePropertyChanged("SelectedMessage");
          OnPropertyChanged(new PropertyChangedEventArgs("IsMessageSelected"));
          OnPropertyChanged(new PropertyChangedEventArgs("CanDelete"));
        }
      }
    }
    public bool IsMessageSelected => SelectedMessage != null;

    /// <summary>
    /// Needs a selected mailbox, no running download and a selected message.
    /// </summary>
    public bool CanDelete => CanConnect && IsMessageSelected;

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
          // Raising CanConnect and CanDelete here re-enables the buttons as soon as
          // CancelActiveDownloads clears the flag.
          OnPropertyChanged(new PropertyChangedEventArgs("CanConnect"));
          OnPropertyChanged(new PropertyChangedEventArgs("CanDelete"));
        }
      }
    }
    #endregion

    public void LoadMessages() {
      // The mailbox is passed as the thread argument, so the worker keeps the one selected at call
      // time even if the selection changes.
      if (SelectedMailbox != null) {
        CancelActiveDownloads();

        // Start the thread to retrieve the messages.
        ParameterizedThreadStart theProcess = LoadMessagesWorker;
        workerThread = new Thread(theProcess);
        workerThread.Priority = ThreadPriority.BelowNormal;
        workerThread.Start(selectedMailbox);
      }
    }
    public void CancelActiveDownloads() {
      // IsDownloading is cleared at once while the cancelled worker may still be running. That
      // worker's finally then leaves the status alone, because a newer source has replaced the
      // field.
      if (cancellationTokenSource != null && !cancellationTokenSource.IsCancellationRequested) {
        cancellationTokenSource.Cancel();
      }

      IsDownloading = false;
    }

    #region Helper Methods

    private void LoadMessagesWorker(object parameter) {
      // A new source per run, kept by this run: cancelling the previous run does not stop this one,
      // and a later run that replaces the field does not lift this run's cancellation.
      var cancellationTokenSource = this.cancellationTokenSource = new CancellationTokenSource();
      try {
        // Parameters.
        Pop3Mailbox mailbox = (Pop3Mailbox)parameter;

        // Connect to the POP3 Server.
        using (Pop3Connection conn = new Pop3Connection(
            mailbox.Name,
            mailbox.ServerName,
            mailbox.ServerPort,
            mailbox.SslMode,
            mailbox.IgnoreSslTrust,
            mailbox.Timeout,
            mailbox.DisableAPop)
        ) {
          try {
            IsDownloading = true;
            // HasMoreMessages is reset for each run; ShowMessages sets it again when the count
            // exceeds 100.
            HasMoreMessages = false;

            this.UpdateStatus("Connecting to server...", 1);

            // Connect.
            conn.Open(cancellationTokenSource.Token);
            this.UpdateStatus("Logging into mailbox...", 2);

            // Login.
            if (conn.Login(mailbox.Password, cancellationTokenSource.Token)) {
              ShowMessages(conn, cancellationTokenSource);
            }
            else {
              // A failed login caused by the user cancelling needs no error box, and leaves the
              // list to the run that follows.
              if (!cancellationTokenSource.IsCancellationRequested) {
                MessageBox.Show(
                    "Unable to log into the mailbox. This could be because the service is currently downloading from this mailbox.",
                    AppInformation.ProductName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );

                Messages = null;
              }
            }
          }
          catch (Pop3Exception ex) {
            // CancelActiveDownloads clears IsDownloading, so an exception that follows a cancel
            // shows no box, even before the token check.
            if (IsDownloading && !cancellationTokenSource.IsCancellationRequested) {
              MessageBox.Show(
                  ex.Message,
                  AppInformation.ProductName,
                  MessageBoxButton.OK,
                  MessageBoxImage.Error
              );
            }
          }
          finally {
            // The connection is closed whether listing succeeded or threw, and the using block
            // then disposes it.
            conn.Close(false, cancellationTokenSource.Token);
          }
        }
      }
      finally {
        // Only the latest run clears the status; a cancelled run ending late leaves it to the new one.
        if (this.cancellationTokenSource == cancellationTokenSource) {
          UpdateStatus(null, 0);
          IsDownloading = false;
        }
      }
    }
    private void ShowMessages(Pop3Connection conn, CancellationTokenSource cancellationTokenSource) {
      // Get the message count.
      this.UpdateStatus("Retrieving headers...", 3);
      int cnt = conn.GetMessageCount(cancellationTokenSource.Token);

      // A count of 0 or less takes the else branch, which sets an empty collection so the view
      // shows zero messages instead of no list.
      if (cnt > 0) {
        // Only the first 100 entries get headers, and this flag tells the view that more exist.
        // For example, a count of 250 sets it and 100 are shown.
        HasMoreMessages = cnt > 100;

        // Get the message list (sort by newest first).
        Pop3MailMessage[] messages = conn.GetMessageList(0, cancellationTokenSource.Token);
        ObservableCollection<Pop3MailMessage> messageList = new ObservableCollection<Pop3MailMessage>();
        // The empty collection is published before any headers arrive, so the view shows each
        // message as it is added.
        this.Messages = messageList;

        int cnt2 = Math.Min(messages.Length, 100);
        for (int i = 0; i < cnt2; i++) {
          // Ignore if cancelled.
          if (cancellationTokenSource.IsCancellationRequested) {
            // A cancel stops the loop, and the messages added so far stay in the list.
            return;
          }

          // Get the message.
          Pop3MailMessage message = messages[i];

          // Get the headers and top-lines.
          conn.GetMessageTopLines(message, 100, cancellationTokenSource.Token);

          // Set on the UI thread.
          (Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher).Invoke(() => {
            // A bound ObservableCollection must be changed on the dispatcher thread, so each add
            // is marshalled there with Invoke.
            messageList.Add(message);
          });

          // Raise events to refresh UI.
          OnPropertyChanged(new PropertyChangedEventArgs("IsMailboxSelected"));
          OnPropertyChanged(new PropertyChangedEventArgs("HasRetrievedMessages"));
          OnPropertyChanged(new PropertyChangedEventArgs("HasZeroMessages"));

          // Show progress.
          int progress = (int)((((decimal)i) / (decimal)cnt2) * 100.0m);

          // Progress is i out of cnt2, truncated: with 100 messages, i = 50 gives 50 and the last
          // message gives 99. Values of 3 or less are skipped so the bar does not fall back below
          // the connect, login and header steps 1 to 3.
          if (progress > 3) {
            this.UpdateStatus("Retrieving headers...", progress);
          }
        }
      }
      else {
        this.Messages = new ObservableCollection<Pop3MailMessage>();

        OnPropertyChanged(new PropertyChangedEventArgs("IsMailboxSelected"));
        OnPropertyChanged(new PropertyChangedEventArgs("HasRetrievedMessages"));
        OnPropertyChanged(new PropertyChangedEventArgs("HasZeroMessages"));
      }
    }
    public void DeleteSelectedMessage() {
      if (selectedMessage != null) {
        CancelActiveDownloads();

        // Start the thread to delete the message.
        ThreadStart theProcess = DeleteSelectedMessageWorker;
        workerThread = new Thread(theProcess);
        workerThread.Priority = ThreadPriority.BelowNormal;
        workerThread.Start();
      }
    }
    public void DeleteSelectedMessageWorker() {
      // The message and mailbox are read once, so a selection the UI thread changes while this runs
      // does not reach it.
      var selectedMessage = this.selectedMessage;
      var selectedMailbox = this.selectedMailbox;
      if (selectedMessage != null) {
        // This run's own source, as in LoadMessagesWorker.
        var cancellationTokenSource = this.cancellationTokenSource = new CancellationTokenSource();
        try {
          // Connect to the POP3 Server.
          using (Pop3Connection conn = new Pop3Connection(
              selectedMailbox.Name,
              selectedMailbox.ServerName,
              selectedMailbox.ServerPort,
              selectedMailbox.SslMode,
              selectedMailbox.IgnoreSslTrust,
              selectedMailbox.Timeout,
              selectedMailbox.DisableAPop)
             ) {
            try {
              IsDownloading = true;

              this.UpdateStatus("Connecting to server...", 1);

              // Connect.
              conn.Open(cancellationTokenSource.Token);
              this.UpdateStatus("Logging into mailbox...", 2);

              // Login.
              if (conn.Login(selectedMailbox.Password, cancellationTokenSource.Token)) {
                // Message could have been deleted from another terminal, download again before deleting.
                string realMessageId = conn.GetMessageIdByMessageNumber(selectedMessage.Number, cancellationTokenSource.Token);

                // A null id, or one that differs, means the number now points at another message
                // or at none. The list is then refreshed and nothing is deleted.
                if (realMessageId == null || realMessageId != selectedMessage.MessageId) {
                  // Show new messages.
                  ShowMessages(conn, cancellationTokenSource);

                  return;
                }

                // Delete message.
                this.UpdateStatus("Deleting message...", 2);
                conn.DeleteMessage(selectedMessage, cancellationTokenSource.Token);

                // Update UI.
                this.UpdateStatus("Logging into mailbox...", 2);
                // After the delete, this session is closed, and a new one is opened and logged in
                // to rebuild the list.
                conn.Close(false, cancellationTokenSource.Token);

                conn.Open(cancellationTokenSource.Token);
                if (conn.Login(selectedMailbox.Password, cancellationTokenSource.Token)) {
                  ShowMessages(conn, cancellationTokenSource);
                }
                // A login that failed because the user cancelled leaves the list to the run that follows.
                else if (!cancellationTokenSource.IsCancellationRequested) {
                  Messages = null;

                  OnPropertyChanged(new PropertyChangedEventArgs("HasRetrievedMessages"));
                  OnPropertyChanged(new PropertyChangedEventArgs("HasZeroMessages"));
                }
              }
              else if (!cancellationTokenSource.IsCancellationRequested) {
                Messages = null;

                OnPropertyChanged(new PropertyChangedEventArgs("HasRetrievedMessages"));
                OnPropertyChanged(new PropertyChangedEventArgs("HasZeroMessages"));
              }
            }
            finally {
              conn.Close(false, cancellationTokenSource.Token);
            }
          }
        }
        catch (Pop3Exception ex) {
          // As when the messages are listed, errors raised after the user cancelled are not
          // reported.
          if (IsDownloading && !cancellationTokenSource.IsCancellationRequested) {
            MessageBox.Show(
                ex.Message,
                AppInformation.ProductName,
                MessageBoxButton.OK,
                MessageBoxImage.Error
            );
          }
        }
        finally {
          // As in LoadMessagesWorker, the status is cleared only if no newer run has replaced the
          // source.
          if (this.cancellationTokenSource == cancellationTokenSource) {
            UpdateStatus(null, 0);
            IsDownloading = false;
          }
        }
      }
    }
    /// <summary>
    /// Sets text and percent together; UpdateStatus(null, 0) is the idle state the workers restore.
    /// </summary>
    private void UpdateStatus(string statusText, int progressPercent) {
      StatusText = statusText;
      ProgressPercent = progressPercent;
    }
    #endregion

  }
}
