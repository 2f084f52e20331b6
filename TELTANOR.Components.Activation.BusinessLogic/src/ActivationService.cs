namespace TELTANOR.Components.Activation.BusinessLogic
{
  using System;
  using System.Net;
  using System.Reflection;
  using System.Threading;

  /// <summary>
  /// Loads a product's activation state from the activation store and keeps it there.
  /// </summary>
  public sealed class ActivationService : IDisposable
  {
    #region FieldsAndEvents
    private ActivationStore activationStore;

    /// <summary>
    /// Raised when the licence web service no longer accepts the product's activation.
    /// </summary>
    public event EventHandler BackgroundValidationFailed;

    /// <summary>
    /// Raised when the product's activation was transferred away from this computer.
    /// </summary>
    public event EventHandler ActivationTransferred;
    #endregion FieldsAndEvents

    #region Properties
    /// <summary>
    /// The product's activation state; set by <see cref="Initialize(Assembly)"/>.
    /// </summary>
    public ActivationProduct ActivationProduct { get; private set; }
    #endregion Properties

    #region Initialize
    /// <summary>
    /// Loads the activation state of the application's product.
    /// </summary>
    /// <returns>False if the store was damaged or the clock was set back.</returns>
    public bool Initialize()
    {
      return this.Initialize(AppInformation.Assembly);
    }

    /// <summary>
    /// Loads the activation state of the product named by the assembly's product and product ID attributes.
    /// </summary>
    /// <returns>False if the store was damaged or the clock was set back.</returns>
    public bool Initialize(Assembly assembly)
    {
      // Read from the given assembly, not the cached AppInformation, as one process may host several products.
      object[] productIDAttributes = assembly.GetCustomAttributes(typeof(AssemblyProductIDAttribute), false);
      object[] productAttributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
      string productID = productIDAttributes.Length > 0 ? ((AssemblyProductIDAttribute)productIDAttributes[0]).ProductID : null;
      string productName = productAttributes.Length > 0 ? ((AssemblyProductAttribute)productAttributes[0]).Product : null;

      return this.Initialize(productID, productName);
    }

    internal bool Initialize(string productID, string productName)
    {
      if (this.activationStore != null)
      {
        this.activationStore.Dispose();
      }

      this.activationStore = new ActivationStore(productID, productName, this);
      this.ActivationProduct = this.activationStore.LoadXml();
      return this.ActivationProduct.IsValid;
    }

    /// <summary>
    /// Asks the licence web service, on a worker thread, whether the product's activation is still valid.
    /// </summary>
    public void InitializeBackgroundValidation()
    {
      ThreadPool.QueueUserWorkItem(state => this.ValidateInBackground());
    }

    private void ValidateInBackground()
    {
      ActivationProduct activationProduct = this.ActivationProduct;
      if (activationProduct == null || !activationProduct.IsActivated)
      {
        return;
      }

      bool isValid;
      try
      {
        isValid = activationProduct.Validate();
      }
      catch (WebException)
      {
        // Not reachable now; the activation is checked again on the next start.
        return;
      }

      if (!isValid && this.BackgroundValidationFailed != null)
      {
        this.BackgroundValidationFailed(this, EventArgs.Empty);
      }
    }
    #endregion Initialize

    #region Store
    internal void Save()
    {
      this.activationStore.SaveXml(this.ActivationProduct);
    }

    internal void OnActivationTransferred()
    {
      if (this.ActivationTransferred != null)
      {
        this.ActivationTransferred(this, EventArgs.Empty);
      }
    }
    #endregion Store

    #region Dispose
    public void Dispose()
    {
      if (this.activationStore != null)
      {
        this.activationStore.Dispose();
      }
    }
    #endregion Dispose
  }
}
