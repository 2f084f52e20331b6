/*
 * Base for all activation view models. Product details are read live from
 * ActivationWizard.Current's activation product on every get, except ActivationCode, which is
 * copied once at construction and then changed by subclasses.
 */
using TELTANOR.Components.Windows.Mvvm;

namespace TELTANOR.Components.Activation.Windows.ViewModels
{
    public class ActivationViewModel : ViewModel
    {
        public bool IsAboutVisible { get; set; } = true;

        public ActivationViewModel()
        {
            // Capture the current activation code.
            ActivationCode = ActivationWizard.Current.ActivationService.ActivationProduct.ActivationCode;
        }

        public string ProductName => AppInformation.ProductName;

        public int TrialPeriodDays => ActivationWizard.Current.ActivationService.ActivationProduct.TrialPeriodDays;

        public string ProductId => ActivationWizard.Current.ActivationService.ActivationProduct.ProductCode;

        public int DaysRemaining => ActivationWizard.Current.ActivationService.ActivationProduct.DaysRemaining;

        public string RequestCode => ActivationWizard.Current.ActivationService.ActivationProduct.RequestCode;

        /// <summary>
        /// Entry screens submit this value, so it starts as the stored code rather than empty.
        /// </summary>
        public string ActivationCode { get; set; }
    }
}
