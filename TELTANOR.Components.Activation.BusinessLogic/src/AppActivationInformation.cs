using System.Reflection;

namespace TELTANOR.Components.Activation.BusinessLogic
{
    /// <summary>
    /// Provides static properties that help simplify access to application information.
    /// </summary>
    public static class AppActivationInformation
    {
        private static string productID;
        private static string productName;

        /// <summary>
        /// Gets the product ID defined in assembly metadata using the
        /// <see cref="AssemblyProductIDAttribute"/> assembly attribute.
        /// </summary>
        public static string ProductID
        {
            get
            {
                // The value is cached only once the attribute is found; without it the field stays
                // null, so each call repeats the reflection lookup and returns null.
                if (productID == null)
                {
                    // Get all ProductID attributes on this assembly.
                    object[] attributes = AppInformation.Assembly.GetCustomAttributes(typeof(AssemblyProductIDAttribute), false);
                    
                    // A missing attribute yields null rather than an exception; only the first
                    // attribute is read.
                    if (attributes.Length > 0)
                    {
                        // If there is a ProductID attribute, return its value.
                        AssemblyProductIDAttribute attribute = (AssemblyProductIDAttribute)attributes[0];
                        productID = attribute.ProductID;
                    }
                }

                return productID;
            }
        }

        /// <summary>
        /// Gets the product name defined in assembly metadata using the
        /// <see cref="AssemblyProductAttribute"/> assembly attribute.
        /// </summary>
        public static string ProductName
        {
            get
            {
                // Same caching rule as ProductID: a missing AssemblyProductAttribute keeps
                // returning null and re-runs the lookup.
                if (productName == null)
                {
                    // Get all Product attributes on this assembly.
                    object[] attributes = AppInformation.Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);

                    if (attributes.Length > 0)
                    {
                        // If there is a Product attribute, return its value.
                        AssemblyProductAttribute attribute = (AssemblyProductAttribute)attributes[0];
                        productName = attribute.Product;
                    }
                }

                return productName;
            }
        }
    }
}
