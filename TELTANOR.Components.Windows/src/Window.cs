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
        /// Creates the window with a new view model as its data context, so that its bindings work
        /// from the start.
        /// </summary>
        public Window()
        {
            ViewModel = new TViewModel();
        }

        /// <summary>
        /// Gets or sets the view model, which is also the window's data context.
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
