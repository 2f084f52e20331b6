namespace TELTANOR.Components.Windows
{
    /// <summary>
    /// Base window of the product's WPF windows.
    /// </summary>
    public class Window : System.Windows.Window
    {
    }

    /// <summary>
    /// A window bound to a view model.
    /// </summary>
    /// <typeparam name="TViewModel">The view model type.</typeparam>
    public class Window<TViewModel> : Window where TViewModel : class, new()
    {
        private TViewModel viewModel;

        /// <summary>
        /// Gets or sets the view model, which is also the window's data context. A new view model
        /// is created on first use when none was set.
        /// </summary>
        public TViewModel ViewModel
        {
            get
            {
                if (viewModel == null)
                    ViewModel = new TViewModel();
                return viewModel;
            }
            set
            {
                viewModel = value;
                DataContext = value;
            }
        }
    }
}
