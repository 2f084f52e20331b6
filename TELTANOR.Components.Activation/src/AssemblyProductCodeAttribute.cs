using System;

namespace TELTANOR.Components.Activation
{
    /// <summary>
    /// The 5-character product code of the entry assembly, which leads its request and activation codes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyProductCodeAttribute : Attribute
    {
        public AssemblyProductCodeAttribute(string productCode)
        {
            ProductCode = productCode;
        }

        public string ProductCode
        {
            get;
            private set;
        }
    }
}
