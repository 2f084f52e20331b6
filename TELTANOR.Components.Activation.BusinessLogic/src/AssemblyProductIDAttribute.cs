namespace TELTANOR.Components.Activation.BusinessLogic
{
  using System;

  /// <summary>
  /// Gives the five-character product ID that starts the product's request and activation codes.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly)]
  public sealed class AssemblyProductIDAttribute : Attribute
  {
    public AssemblyProductIDAttribute(string productID)
    {
      this.ProductID = productID;
    }

    public string ProductID { get; private set; }
  }
}
