/*
 * Window that lists the messages on a chosen POP3 mailbox and hands its buttons to
 * ServerMessageViewerViewModel. Connect loads the list in the background, and cancel or closing
 * the window stops running downloads. View opens a MessageDetailsWindow, and delete asks for
 * confirmation first.
 */
using System.ComponentModel;
using System.Windows;
using TELTANOR.Components;
using TELTANOR.Components.Windows;
using TELTANOR.ExchangeConnector.BusinessLogic;
using TELTANOR.ExchangeConnector.ServerMessageViewer.ViewModels;

namespace TELTANOR.ExchangeConnector.ServerMessageViewer {
  /// <summary>
  /// Interaction logic for ServerMessageViewerWindow.xaml
  /// </summary>
  public partial class ServerMessageViewerWindow : Window<ServerMessageViewerViewModel> {

    public ServerMessageViewerWindow() {
      InitializeComponent();

      this.DataContext = ViewModel;
    }

    private void Window_Closing(object sender, CancelEventArgs e) {
      // Cancel any downloads.
      ViewModel.CancelActiveDownloads();
    }

    private void connectButton_Click(object sender, RoutedEventArgs e) {
      ViewModel.LoadMessages();
    }

    private void cancelButton_Click(object sender, RoutedEventArgs e) {
      ViewModel.CancelActiveDownloads();
    }

    private void viewCompleteMessageButton_Click(object sender, RoutedEventArgs e) {
      // The detail dialog gets the mailbox and message selected at this moment and is modal, so
      // this handler returns only after that dialog closes.
      var viewer = new MessageDetailsWindow(ViewModel.SelectedMailbox, ViewModel.SelectedMessage) {
        Owner = Application.Current.MainWindow
      };
      viewer.ShowDialog();
    }

    private void deleteMessageButton_Click(object sender, RoutedEventArgs e) {
      // The selection check short-circuits before the confirmation box, so with no message
      // selected no box appears.
      if (
        ViewModel.SelectedMessage != null &&
        MessageBox.Show(
        "Are you sure you want to permanently delete the selected message?",
        AppInformation.ProductName,
        MessageBoxButton.OKCancel,
        MessageBoxImage.Warning) == MessageBoxResult.OK) {
        this.Cursor = System.Windows.Input.Cursors.Wait;

        try {
          ViewModel.DeleteSelectedMessage();
        }
        catch (Pop3Exception ex) {
          // A Pop3Exception is shown as an error box, and the cursor is reset below in both cases.
          MessageBox.Show(ex.Message, AppInformation.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        this.Cursor = System.Windows.Input.Cursors.Arrow;
      }
    }
  }
}
