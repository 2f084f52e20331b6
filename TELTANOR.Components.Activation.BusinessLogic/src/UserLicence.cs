namespace TELTANOR.Components.Activation.BusinessLogic
{
  using System;

  /// <summary>
  /// A licence for a number of users, kept in the activation store with its product.
  /// </summary>
  public class UserLicence
  {
    private readonly ActivationService activationService;

    public UserLicence(ActivationService activationService)
    {
      this.activationService = activationService;
    }

    public string LicenceCode { get; set; }

    public int UserCount { get; set; }

    public DateTime? LastValidationDate { get; set; }
  }
}
