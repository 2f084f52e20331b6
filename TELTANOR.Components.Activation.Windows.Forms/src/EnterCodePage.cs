/*
 * Wizard page that shows the computer's Request Code, read-only, for the user to pass on, and
 * takes the code issued for it. The constructor sets the title, information and caption texts, so
 * the same class serves different code-entry steps. InitializePage must run only after the
 * wizard's ActivationService has loaded its product.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TELTANOR.Components.Activation.Windows.Forms
{
	/// <summary>
	/// Wizard page that shows the computer's Request Code and takes a code issued for it: the Activation Code,
	/// or a Trial Extension code.
	/// </summary>
	internal class EnterCodePage : ActivationWizardPage
	{
		#region Declarations
		private Label titleLabel;
		private Label informationLabel;
		private Label requestCodeLabel;
		private TextBox requestCodeTextBox;
		private Label codeLabel;
		private TextBox codeTextBox;
		#endregion

		#region Constructors
		public EnterCodePage(ActivationWizard wizard, string title, string information, string codeCaption) : base(wizard)
		{
			InitializeComponent();

			titleLabel.Text = title;
			informationLabel.Text = information;
			codeLabel.Text = codeCaption;
		}
		#endregion

		/// <summary>
		/// The code as entered.
		/// </summary>
		public string Code
		{
			// The text is trimmed here. The box itself already forces upper case and limits input
			// to 29 characters.
			get { return codeTextBox.Text.Trim(); }
		}

		/// <summary>
		/// Shows the Request Code and gives the focus to the code box.
		/// </summary>
		public void InitializePage()
		{
			// ActivationProduct stays null until ActivationService.Initialize has run.
			requestCodeTextBox.Text = ParentWizard.ActivationService.ActivationProduct.RequestCode;
			ActiveControl = codeTextBox;
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			titleLabel = new Label();
			informationLabel = new Label();
			requestCodeLabel = new Label();
			requestCodeTextBox = new TextBox();
			codeLabel = new Label();
			codeTextBox = new TextBox();
			SuspendLayout();
			//
			// titleLabel
			//
			titleLabel.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
			titleLabel.Location = new Point(16, 16);
			titleLabel.Name = "titleLabel";
			titleLabel.Size = new Size(616, 16);
			titleLabel.TabIndex = 0;
			//
			// informationLabel
			//
			informationLabel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			informationLabel.Location = new Point(16, 40);
			informationLabel.Name = "informationLabel";
			informationLabel.Size = new Size(616, 48);
			informationLabel.TabIndex = 1;
			//
			// requestCodeLabel
			//
			requestCodeLabel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			requestCodeLabel.Location = new Point(16, 99);
			requestCodeLabel.Name = "requestCodeLabel";
			requestCodeLabel.Size = new Size(136, 16);
			requestCodeLabel.TabIndex = 2;
			requestCodeLabel.Text = "Request Code:";
			//
			// requestCodeTextBox
			//
			requestCodeTextBox.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			requestCodeTextBox.Location = new Point(160, 96);
			requestCodeTextBox.Name = "requestCodeTextBox";
			requestCodeTextBox.ReadOnly = true;
			requestCodeTextBox.Size = new Size(232, 22);
			requestCodeTextBox.TabIndex = 3;
			//
			// codeLabel
			//
			codeLabel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			codeLabel.Location = new Point(16, 131);
			codeLabel.Name = "codeLabel";
			codeLabel.Size = new Size(136, 16);
			codeLabel.TabIndex = 4;
			//
			// codeTextBox
			//
			codeTextBox.CharacterCasing = CharacterCasing.Upper;
			codeTextBox.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			codeTextBox.Location = new Point(160, 128);
			codeTextBox.MaxLength = 29;
			codeTextBox.Name = "codeTextBox";
			codeTextBox.Size = new Size(232, 22);
			codeTextBox.TabIndex = 5;
			//
			// EnterCodePage
			//
			AutoScaleDimensions = new SizeF(6F, 13F);
			Controls.Add(codeTextBox);
			Controls.Add(codeLabel);
			Controls.Add(requestCodeTextBox);
			Controls.Add(requestCodeLabel);
			Controls.Add(informationLabel);
			Controls.Add(titleLabel);
			Name = "EnterCodePage";
			Size = new Size(656, 408);
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
	}
}
