using TELTANOR.Components.Activation.BusinessLogic;

// The product whose licence the agents check (read by ActivationService.Initialize).
[assembly: AssemblyProductID("EXCSA")]
