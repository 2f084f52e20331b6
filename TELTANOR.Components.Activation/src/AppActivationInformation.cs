/*
 * Reads the product code and trial length from custom attributes on the entry assembly and caches
 * them in static fields. Each getter uses double-checked locking: an unlocked check, then a second
 * check under syncRoot. The memory barrier before each store makes the computed value visible
 * before other threads can see the field as set.
 */
namespace TELTANOR.Components.Activation
{
    public static class AppActivationInformation
    {
        private static string productCode;
        private static int trialPeriodDays;
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Stays null when the entry assembly has no product code attribute, so every later call
        /// repeats the lookup.
        /// </summary>
        public static string ProductCode
        {
            get
            {
                if (productCode == null)
                {
                    lock (syncRoot)
                    {
                        if (productCode == null)
                        {
                            var customAttributes = AppInformation.EntryAssembly.GetCustomAttributes(typeof(AssemblyProductCodeAttribute), false);
                            if (customAttributes.Length > 0)
                            {
                                var assemblyProductCode = (AssemblyProductCodeAttribute)customAttributes[0];
                                var exactValue = assemblyProductCode.ProductCode;
                                System.Threading.Thread.MemoryBarrier();
                                productCode = exactValue;
                            }
                        }
                    }
                }

                return productCode;
            }
        }

        public static int TrialPeriodDays
        {
            get
            {
                // Zero means not yet read. Without the attribute the default is 30 days, and an
                // attribute declaring 0 days is read again on every call.
                if (trialPeriodDays == 0)
                {
                    lock (syncRoot)
                    {
                        if (trialPeriodDays == 0)
                        {
                            var customAttributes = AppInformation.EntryAssembly.GetCustomAttributes(typeof(AssemblyProductTrialPeriodAttribute), false);
                            int value;
                            if (customAttributes.Length > 0)
                            {
                                var assemblyTrialPeriodDays = (AssemblyProductTrialPeriodAttribute)customAttributes[0];
                                value = assemblyTrialPeriodDays.Days;
                            }
                            else
                            {
                                value = 30;
                            }
                            System.Threading.Thread.MemoryBarrier();
                            trialPeriodDays = value;
                        }
                    }
                }

                return trialPeriodDays;
            }
        }
    }
}
