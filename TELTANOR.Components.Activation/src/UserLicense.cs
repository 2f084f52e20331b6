using System;

namespace TELTANOR.Components.Activation
{
    /// <summary>
    /// A block of user licences held in the activation store.
    /// </summary>
    public class UserLicense
    {
        private readonly ActivationService activationService;

        public UserLicense(ActivationService activationService)
        {
            this.activationService = activationService;
        }

        public Guid LicenseId { get; set; }

        public int UserCount { get; set; }

        public DateTime? LastValidationDate { get; set; }
    }
}
