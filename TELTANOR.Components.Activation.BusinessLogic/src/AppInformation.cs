namespace TELTANOR.Components.Activation.BusinessLogic
{
  using System;
  using System.Reflection;

  public static class AppInformation
  {
    #region Fields
    private static Assembly assembly;
    private static AssemblyName assemblyName;
    private static string productID;
    private static string productName;
    private static Version version;
    private static string copyright;
    #endregion Fields

    #region Properties
    /// <summary>
    /// Gets the application assembly object.
    /// </summary>
    public static Assembly Assembly
    {
      get
      {
        if (assembly == null)
        {
          assembly = Assembly.GetEntryAssembly();
          if (assembly == null)
          {
            // GetCallingAssembly returns the assembly whose code called this getter, which may be
            // this library itself rather than the application.
            assembly = Assembly.GetCallingAssembly();
          }
        }

        return assembly;
      }

      set
      {
        assembly = value;
      }
    }

    /// <summary>
    /// Gets the application assembly name.
    /// </summary>
    internal static AssemblyName AssemblyName
    {
      get
      {
        if (assemblyName == null)
        {
          assemblyName = Assembly.GetName();
        }

        return assemblyName;
      }
    }

    /// <summary>
    /// Gets the application product ID.
    /// </summary>
    public static string ProductID
    {
      get
      {
        if (productID == null)
        {
          object[] customAttributes = Assembly.GetCustomAttributes(typeof(AssemblyProductIDAttribute), false);
          // When the attribute is absent, the field stays null, so the lookup is repeated on every
          // read.
          if (customAttributes.Length > 0)
          {
            AssemblyProductIDAttribute productIDAttribute = (AssemblyProductIDAttribute)customAttributes[0];
            productID = productIDAttribute.ProductID;
          }
        }

        return productID;
      }
    }

    /// <summary>
    /// Gets the application name.
    /// </summary>
    public static string ProductName
    {
      get
      {
        if (productName == null)
        {
          object[] customAttributes = Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
          if (customAttributes.Length > 0)
          {
            AssemblyProductAttribute productAttribute = (AssemblyProductAttribute)customAttributes[0];
            productName = productAttribute.Product;
          }
        }

        return productName;
      }
    }

    /// <summary>
    /// Gets the application version.
    /// </summary>
    public static Version Version
    {
      get
      {
        if (version == null)
        {
          // Taken from AssemblyName, which is also cached, so both reflect the assembly in use at
          // first access.
          version = AssemblyName.Version;
        }
        return version;
      }
    }

    /// <summary>
    /// Gets the application copyright.
    /// </summary>
    public static string Copyright
    {
      get
      {
        // Not cached: the attributes are read again on each access, and the field keeps the last
        // value found.
        object[] customAttributes = Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
        if (customAttributes.Length > 0)
        {
          AssemblyCopyrightAttribute copyrightAttribute = (AssemblyCopyrightAttribute)customAttributes[0];
          copyright = copyrightAttribute.Copyright;
        }

        return copyright;
      }
    }
    #endregion Properties

    #region Initialize
    /// <summary>
    /// Use this method to ensure the correct assembly is loaded. 
    /// </summary>
    public static void Initialize(Assembly assembly)
    {
      // Replaces only the assembly. Values already read, such as ProductID, ProductName,
      // AssemblyName and Version, stay cached, so call this before anything reads them.
      AppInformation.assembly = assembly;
    }
    #endregion Initialize
  }
}
