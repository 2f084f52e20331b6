/*
 * Shows a fixed confirmation page after a trial extension: a bold heading, two message labels and
 * an image read from the page's resources, with no logic beyond building and disposing its
 * controls.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TELTANOR.Components.Activation.Windows.Forms
{
	/// <summary>Wizard page shown once the trial has been extended.</summary>
	internal class TrialExtendedPage : ActivationWizardPage
    {
        #region Class Members

        private Container components;
        private Label activationCompleteLabel;
        private Label activatedSuccessfullyLabel;
        private Label featureRequestLabel;
        /// <summary>
        /// Its image is read from the embedded resource entry through ComponentResourceManager.
        /// </summary>
        private PictureBox pictureBox1;

        #endregion Class Members

        #region Constructor

        /// <summary>Constructor.</summary>
        public TrialExtendedPage()
		{
			InitializeComponent();
		}

        #endregion Constructor

        #region Windows Form Designer generated code

        /// <summary><see cref="M:System.Windows.Forms.UserControl.Dispose(System.Boolean)" /></summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes components only when disposing is true; the base class Dispose always runs.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
        }
        
        /// <summary>Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TrialExtendedPage));
            this.activationCompleteLabel = new System.Windows.Forms.Label();
            this.activatedSuccessfullyLabel = new System.Windows.Forms.Label();
            this.featureRequestLabel = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // activationCompleteLabel
            // 
            this.activationCompleteLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.activationCompleteLabel.Location = new System.Drawing.Point(56, 16);
            this.activationCompleteLabel.Name = "activationCompleteLabel";
            this.activationCompleteLabel.Size = new System.Drawing.Size(104, 16);
            this.activationCompleteLabel.TabIndex = 0;
            this.activationCompleteLabel.Text = "Trial Extended";
            // 
            // activatedSuccessfullyLabel
            // 
            this.activatedSuccessfullyLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.activatedSuccessfullyLabel.Location = new System.Drawing.Point(56, 40);
            this.activatedSuccessfullyLabel.Name = "activatedSuccessfullyLabel";
            this.activatedSuccessfullyLabel.Size = new System.Drawing.Size(576, 32);
            this.activatedSuccessfullyLabel.TabIndex = 1;
            this.activatedSuccessfullyLabel.Text = "The trial was successfully extended. There are 30 days remaining on the trial. Yo" +
                "u will see the activation dialog each time you run the software until it is acti" +
                "vated.";
            // 
            // featureRequestLabel
            // 
            this.featureRequestLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.featureRequestLabel.Location = new System.Drawing.Point(56, 80);
            this.featureRequestLabel.Name = "featureRequestLabel";
            this.featureRequestLabel.Size = new System.Drawing.Size(576, 16);
            this.featureRequestLabel.TabIndex = 2;
            this.featureRequestLabel.Text = "To purchase, click the Back button and select a purchasing method.";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(16, 16);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 24);
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            // 
            // TrialExtendedPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.featureRequestLabel);
            this.Controls.Add(this.activatedSuccessfullyLabel);
            this.Controls.Add(this.activationCompleteLabel);
            this.Name = "TrialExtendedPage";
            this.Size = new System.Drawing.Size(656, 408);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

		#endregion Windows Form Designer generated code
	}
}
