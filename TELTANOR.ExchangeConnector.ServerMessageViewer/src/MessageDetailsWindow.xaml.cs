/*
 * Shows one POP3 message in a dialog. The constructor fills a MessageDetailsViewModel with the
 * mailbox and message, and the Loaded handler starts the view model's background download. Each
 * change of MessageHtml is pushed into the embedded WebBrowser on the dispatcher thread, and
 * closing the window detaches that handler.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TELTANOR.Components.Windows;
using TELTANOR.ExchangeConnector.BusinessLogic;
using TELTANOR.ExchangeConnector.ServerMessageViewer.ViewModels;

namespace TELTANOR.ExchangeConnector.ServerMessageViewer {

  /// <summary>
  /// Interaction logic for MessageDetailsWindow.xaml
  /// </summary>
  public partial class MessageDetailsWindow : Window<MessageDetailsViewModel> {

    #region Constructor

    /// <summary>
    /// Create the window for the specified mailbox and message.
    /// </summary>
    public MessageDetailsWindow(Pop3Mailbox pop3Mailbox, Pop3MailMessage pop3MailMessage) {
      ViewModel = new MessageDetailsViewModel();
      ViewModel.Mailbox = pop3Mailbox;
      ViewModel.Message = pop3MailMessage;

      InitializeComponent();
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Handle the <see cref="Window.Loaded"/> event.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e) {
      this.RemoveMaximizeButton();
      this.RemoveMinimizeButton();

      // The handler is attached before LoadMessage starts the worker, so a MessageHtml change
      // raised by that thread is not missed.
      ViewModel.PropertyChanged += ViewModel_PropertyChanged;
      ViewModel.LoadMessage();
    }
    private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      // PropertyChanged arrives on the worker thread, so Invoke runs the navigation on the
      // application dispatcher, or on the calling thread's dispatcher when there is no
      // Application.
      if (e.PropertyName == "MessageHtml") {
        (Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher).Invoke(() => htmlViewWebBrowser.NavigateToString(ViewModel.MessageHtml));
      }
    }
    protected override void OnClosed(EventArgs e) {
      ViewModel.PropertyChanged -= ViewModel_PropertyChanged;

      base.OnClosed(e);
    }

    #endregion

  } // End Class MessageDetailsWindow



} // End Namespace
