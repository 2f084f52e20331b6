using System.Reflection;
using System.Runtime.InteropServices;
using TELTANOR.Components.Activation.BusinessLogic;

[assembly: AssemblyTitle("Cisco XML Authentication Service License Manager")]
[assembly: AssemblyDescription("Shows and manages the license of the Cisco XML Authentication Service.")]
[assembly: AssemblyCompany("TELTANOR")]
[assembly: AssemblyProduct("Cisco XML Authentication Service")]
[assembly: AssemblyCopyright("Copyright © TELTANOR")]
[assembly: ComVisible(false)]

// The activation code reads the product and its five-character product ID.
[assembly: AssemblyProductID("CXAUT")]

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
