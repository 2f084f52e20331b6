using System.Windows.Controls;

namespace TELTANOR.Components.Windows
{
    /// <summary>
    /// A page of a wizard hosted in a frame of its wizard window.
    /// </summary>
    public class WizardPage : Page
    {
        /// <summary>
        /// Gets or sets whether the page can go back to the previous page.
        /// </summary>
        public bool IsBackEnabled { get; set; } = true;

        /// <summary>
        /// Gets the window hosting the page.
        /// </summary>
        public System.Windows.Window Owner => System.Windows.Window.GetWindow(this);

        /// <summary>
        /// Moves to the next page.
        /// </summary>
        public virtual void Next()
        {
        }

        /// <summary>
        /// Goes back to the previous page, when going back is enabled and there is one.
        /// </summary>
        public virtual void Back()
        {
            if (IsBackEnabled && NavigationService != null && NavigationService.CanGoBack)
                NavigationService.GoBack();
        }
    }

    /// <summary>
    /// A wizard page bound to a view model.
    /// </summary>
    /// <typeparam name="TViewModel">The view model type.</typeparam>
    public class WizardPage<TViewModel> : WizardPage where TViewModel : class, new()
    {
        private TViewModel viewModel;

        /// <summary>
        /// Creates the page with a new view model as its data context, so that its bindings work
        /// from the start.
        /// </summary>
        public WizardPage()
        {
            ViewModel = new TViewModel();
        }

        /// <summary>
        /// Gets or sets the view model, which is also the page's data context.
        /// </summary>
        public TViewModel ViewModel
        {
            get => viewModel;
            set
            {
                viewModel = value;
                DataContext = value;
            }
        }
    }
}
