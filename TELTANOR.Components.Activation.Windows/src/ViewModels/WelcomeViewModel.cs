/*
 * Picks the welcome screen's preselected option from the trial state: expired products start on
 * Purchase, and others start on Trial.
 */
namespace TELTANOR.Components.Activation.Windows.ViewModels
{
    public class WelcomeViewModel : ActivationViewModel
    {
        public WelcomeViewModel()
        {
            if (IsExpired)
            {
                Purchase = true;
            }
            else
            {
                Trial = true;
            }
        }

        public bool Purchase { get; set; }

        public bool Activate { get; set; }

        public bool ExtendTrial { get; set; }

        public bool Trial { get; set; }

        public bool IsTrialEnabled => DaysRemaining > 0;

        /// <summary>
        /// A DaysRemaining of 0 counts as expired, so for the same value IsTrialEnabled and
        /// IsExpired are opposites.
        /// </summary>
        public bool IsExpired => DaysRemaining <= 0;
    }
}
