/*
 * Runs the activation wizard as one dialog that holds a single page at a time in its panel, with
 * Next choosing its action by which page is current. The welcome page branches to entering an
 * activation code or a trial extension code, and each entered code goes through CheckCode to the
 * product. The transfer page checks credentials and then completes the transfer. The dialog ends
 * with OK after an activation or a completed transfer, and with Cancel after choosing the trial,
 * finishing a trial extension or pressing Cancel.
 */
using System;
using System.Drawing;
using System.Net;
using System.Web.Services.Protocols;
using System.Windows.Forms;

namespace TELTANOR.Components.Activation.Windows.Forms
{
	/// <summary>
	/// The activation wizard's form. It hosts the pages and moves between them with Back and Next, and closes
	/// with OK once the product was activated or its activation transferred, otherwise with Cancel.
	/// </summary>
	internal class MainForm : Form
	{
		#region Declarations
		private readonly ActivationWizard activationWizard;
		private readonly WelcomePage welcomePage;
		private readonly EnterCodePage enterActivationCodePage;
		private readonly EnterCodePage enterTrialExtensionCodePage;
		private readonly TrialExtendedPage trialExtendedPage;
		private readonly TransferActivationPage transferActivationPage;
		private readonly ActivationTransferredPage activationTransferredPage;
		/// <summary>
		/// The page now shown in pagePanel; nextButton_Click compares it by reference to pick what
		/// Next does.
		/// </summary>
		private ActivationWizardPage currentPage;
		private Panel pagePanel;
		private Button backButton;
		private Button nextButton;
		private Button cancelButton;
		#endregion

		#region Constructors
		public MainForm(ActivationWizard activationWizard)
		{
			InitializeComponent();

			this.activationWizard = activationWizard;
			Text = AppInformation.ProductName + " Activation";

			// Each page is built once and reused, so going back to a page shows the same control
			// instance.
			welcomePage = new WelcomePage { ParentWizard = activationWizard };
			enterActivationCodePage = new EnterCodePage(activationWizard, "Enter Activation Code",
				"Enter the Activation Code you received when you purchased. The Activation Code is issued for the " +
				"Request Code of this computer.", "&Activation Code:");
			enterTrialExtensionCodePage = new EnterCodePage(activationWizard, "Extend Trial",
				"To request an extension of your trial, contact us with the Request Code of this computer. Enter the " +
				"Trial Extension code you receive.", "Trial &Extension Code:");
			trialExtendedPage = new TrialExtendedPage { ParentWizard = activationWizard };
			transferActivationPage = new TransferActivationPage { ParentWizard = activationWizard };
			activationTransferredPage = new ActivationTransferredPage { ParentWizard = activationWizard };

			// The welcome page is initialized only here; Back later shows it again without calling
			// InitializePage.
			welcomePage.InitializePage();
			ShowPage(welcomePage);
		}
		#endregion

		#region Navigation
		/// <summary>
		/// Opens the wizard on the Enter Activation Code page; Back leads to the welcome page.
		/// </summary>
		public void ShowEnterActivationCodePage()
		{
			// No InitializePage call is needed here, because ShowPage initializes every
			// EnterCodePage it shows.
			ShowPage(enterActivationCodePage);
		}

		/// <summary>
		/// Opens the wizard on the Transfer Activation page.
		/// </summary>
		public void ShowTransferActivationPage()
		{
			transferActivationPage.InitializePage();
			ShowPage(transferActivationPage);
		}

		/// <summary>
		/// Shows a page. Back leads from the code and trial extended pages to the welcome page; the transfer pages
		/// have no way back.
		/// </summary>
		private void ShowPage(ActivationWizardPage page)
		{
			// Code pages are reinitialized on every showing, including after Back; other pages are
			// initialized by whoever shows them.
			var enterCodePage = page as EnterCodePage;
			if (enterCodePage != null)
			{
				enterCodePage.InitializePage();
			}

			// Removing the old page first keeps one page in the panel; currentPage is null only on
			// the first call, from the constructor.
			if (currentPage != null)
			{
				pagePanel.Controls.Remove(currentPage);
			}
			currentPage = page;
			pagePanel.Controls.Add(page);

			backButton.Enabled = page == enterActivationCodePage || page == enterTrialExtensionCodePage || page == trialExtendedPage;
			nextButton.Text = page == trialExtendedPage || page == activationTransferredPage ? "&Finish" : "&Next >";
			cancelButton.Enabled = page != activationTransferredPage;
		}

		private void backButton_Click(object sender, EventArgs e)
		{
			ShowPage(welcomePage);
		}

		private void nextButton_Click(object sender, EventArgs e)
		{
			var product = activationWizard.ActivationService.ActivationProduct;

			if (currentPage == welcomePage)
			{
				if (welcomePage.Next())
				{
					// Next() returning false means the trial was chosen; true leads to the code
					// page that ExtendTrial selects.
					ShowPage(welcomePage.ExtendTrial ? enterTrialExtensionCodePage : enterActivationCodePage);
				}
				else
				{
					// The trial was chosen: the wizard closes and the trial goes on.
					DialogResult = DialogResult.Cancel;
				}
			}
			else if (currentPage == enterActivationCodePage)
			{
				// Setting DialogResult on the modal form closes it, while a refused code leaves
				// the user on this page to try again.
				if (CheckCode(enterActivationCodePage, product.Activate, "Activation Code"))
				{
					DialogResult = DialogResult.OK;
				}
			}
			else if (currentPage == enterTrialExtensionCodePage)
			{
				if (CheckCode(enterTrialExtensionCodePage, product.ExtendTrial, "Trial Extension code"))
				{
					ShowPage(trialExtendedPage);
				}
			}
			else if (currentPage == transferActivationPage)
			{
				// The && means CompleteTransfer runs only after ValidateCredentials succeeds.
				if (transferActivationPage.ValidateCredentials() && transferActivationPage.CompleteTransfer())
				{
					ShowPage(activationTransferredPage);
				}
			}
			else if (currentPage == trialExtendedPage)
			{
				// Finish after a trial extension closes with Cancel, because the product is still
				// not activated.
				DialogResult = DialogResult.Cancel;
			}
			else if (currentPage == activationTransferredPage)
			{
				DialogResult = DialogResult.OK;
			}
		}

		/// <summary>
		/// Passes the entered code to the product, and tells the user when it is refused.
		/// </summary>
		private bool CheckCode(EnterCodePage page, Func<string, bool> accept, string codeName)
		{
			// An empty code is refused before the product is asked; for example, a blank entry
			// shows "You must enter the Activation Code." and returns false without calling
			// accept.
			if (page.Code.Length == 0)
			{
				MessageBox.Show(this, "You must enter the " + codeName + ".", "Activate Product", MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation);
				return false;
			}

			// The wait cursor covers the possibly slow accept call, and the finally block restores
			// it on every exit.
			Cursor = Cursors.WaitCursor;
			// Only WebException and SoapException become a message and a false result; any other
			// exception reaches the caller after the cursor is reset.
			try
			{
				if (accept(page.Code))
				{
					return true;
				}

				MessageBox.Show(this, "The " + codeName + " entered is not valid for the Request Code of this " +
					"computer.\r\nPlease check the code, or contact support@contoso.example for assistance.",
					"Activate Product", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			catch (Exception exception) when (exception is WebException || exception is SoapException)
			{
				MessageBox.Show(this, "An error occurred while communicating with the Activation web service.\r\n" +
					"Please ensure that this computer is connected to the internet.\r\n\r\n" + exception.Message,
					"Activate Product", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// The page panel fills the top 408 of the 456-pixel client height, with the buttons in a
		/// row below it; Enter presses Next, and Escape presses Cancel, whose DialogResult closes
		/// the dialog.
		/// </summary>
		private void InitializeComponent()
		{
			pagePanel = new Panel();
			backButton = new Button();
			nextButton = new Button();
			cancelButton = new Button();
			SuspendLayout();
			//
			// pagePanel
			//
			pagePanel.BackColor = Color.White;
			pagePanel.Location = new Point(0, 0);
			pagePanel.Name = "pagePanel";
			pagePanel.Size = new Size(656, 408);
			pagePanel.TabIndex = 0;
			//
			// backButton
			//
			backButton.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			backButton.Location = new Point(392, 420);
			backButton.Name = "backButton";
			backButton.Size = new Size(75, 23);
			backButton.TabIndex = 1;
			backButton.Text = "< &Back";
			backButton.UseVisualStyleBackColor = true;
			backButton.Click += backButton_Click;
			//
			// nextButton
			//
			nextButton.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			nextButton.Location = new Point(472, 420);
			nextButton.Name = "nextButton";
			nextButton.Size = new Size(75, 23);
			nextButton.TabIndex = 2;
			nextButton.Text = "&Next >";
			nextButton.UseVisualStyleBackColor = true;
			nextButton.Click += nextButton_Click;
			//
			// cancelButton
			//
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			cancelButton.Location = new Point(568, 420);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new Size(75, 23);
			cancelButton.TabIndex = 3;
			cancelButton.Text = "Cancel";
			cancelButton.UseVisualStyleBackColor = true;
			//
			// MainForm
			//
			AcceptButton = nextButton;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			ClientSize = new Size(656, 456);
			Controls.Add(cancelButton);
			Controls.Add(nextButton);
			Controls.Add(backButton);
			Controls.Add(pagePanel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "MainForm";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ResumeLayout(false);
		}
		#endregion
	}
}
