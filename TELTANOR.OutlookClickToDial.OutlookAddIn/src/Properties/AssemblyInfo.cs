using TELTANOR.Components.Activation.BusinessLogic;

// The activation code reads the product ID from the add-in's assembly.
[assembly: AssemblyProductID("OCD01")]
