using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("TELTANOR Exchange Connector Files")]
[assembly: AssemblyDescription("Library of Business Logic for Exchange Connector.")]
[assembly: ComVisible(false)]
#if DEBUG
[assembly: AssemblyConfiguration("Debug")]
#else
[assembly: AssemblyConfiguration("Release")]
#endif

[assembly: AssemblyProduct("TELTANOR Exchange Connector")]
[assembly: AssemblyCompany("Northwind Software, Inc.")]
[assembly: AssemblyTrademark("TELTANOR™")]

[assembly: AssemblyVersion("4.2.9.36791")]
[assembly: AssemblyFileVersion("4.2.9")]
