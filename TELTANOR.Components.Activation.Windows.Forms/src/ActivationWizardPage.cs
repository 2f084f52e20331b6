using System.Windows.Forms;
using TELTANOR.Components.Activation.BusinessLogic;
using TELTANOR.Components.Windows.Forms;

namespace TELTANOR.Components.Activation.Windows.Forms
{
    /// <summary>
    /// Extends the UserControl class by implementing the basic
    /// functionality required by a page in an ActivationWizard.
    /// </summary>
    class ActivationWizardPage : UserControl
    {
        #region Private Members ///////////////////////////
        /// <summary>
        /// This stays null when the parameterless designer constructor is used, until the property
        /// is set.
        /// </summary>
        private ActivationWizard parentWizard;
        #endregion /////////////////////////////////////////

        #region Construction //////////////////////////////

        /// <summary>
        /// Empty constructor specifically for supporting
        /// the designer.
        /// </summary>
        public ActivationWizardPage()
        { }

        /// <summary>
        /// Creates a new instance of the ActivationWizardPage class.
        /// </summary>
        public ActivationWizardPage(ActivationWizard wizard) : this()
        {
            // The wizard chains to the empty constructor first, then records the owning wizard so
            // the page can reach its ActivationService.
            this.parentWizard = wizard;
        }

        #endregion ////////////////////////////////////////

        #region Public Members ////////////////////////////

        /// <summary>
        /// Gets the Parent Wizard Control.
        /// </summary>
        public ActivationWizard ParentWizard
        {
            get { return parentWizard; }
            // The setter lets pages created by the designer be attached to a wizard after
            // construction.
            set { parentWizard = value; }
        }

        #endregion ////////////////////////////////////////
    }
}
