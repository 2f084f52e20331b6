using System;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace TELTANOR.Components {
    /// <summary>
    /// Provides an object with the assembly from the entry point of the process.
    /// </summary>
    public static class AppInformation {
        /// <summary>
        /// One lock is shared by every lazy property. Version takes it again through AssemblyName,
        /// which works because Monitor locks are reentrant on the same thread.
        /// </summary>
        private static readonly object syncRoot = new object();
        
        private static Assembly entryAssembly;
        private static AssemblyName assemblyName;
        
        private static string productName;
        private static Version version;
        private static string copyright;
        private static string company;
        private static string description;
        private static string title;
        
        /// <summary>
        /// The Assembly from the entry point of the process.
        /// </summary>
        public static Assembly EntryAssembly {
            get {
                if (entryAssembly == null) {
                    // Use a double checked lock to ensure fast access for object locks.
                    lock (syncRoot) {
                        if (entryAssembly == null) {
                            Assembly localEntryAssembly = Assembly.GetEntryAssembly();

                            // GetEntryAssembly returns null when the process was not started by a
                            // managed executable, for example when hosted by ASP.NET. The web
                            // lookup below handles that case.
                            if (localEntryAssembly == null) {
                                Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

                                // The trailing comma and space in the prefix match only System.Web
                                // itself, not assemblies such as System.Web.Extensions.
                                Assembly webAssembly = loadedAssemblies.FirstOrDefault(
                                    a => a.FullName.StartsWith("System.Web, "));

                                if (webAssembly != null) {
                                    Type httpContextType = webAssembly.GetType("System.Web.HttpContext");

                                    if (httpContextType != null) {
                                        PropertyInfo currentPropertyInfo = httpContextType.GetProperty("Current", 
                                            BindingFlags.Public | BindingFlags.Static);

                                        // HttpContext.Current should have a registered object instance, but this may
                                        // still return null if initialization has not yet completed.
                                        // ReSharper disable once PossibleNullReferenceException
                                        object httpContextInstance = currentPropertyInfo.GetValue(null, null);

                                        // Current is null outside a request. The lookup then falls
                                        // through to the calling-assembly fallback.
                                        if (httpContextInstance != null) {
                                            PropertyInfo applicationInstancePropertyInfo = 
                                                httpContextType.GetProperty("ApplicationInstance", 
                                                    BindingFlags.Public | BindingFlags.Instance);
                                            // ReSharper disable once PossibleNullReferenceException
                                            object httpApplicationInstance =
                                                applicationInstancePropertyInfo.GetValue(httpContextInstance, null);

                                            if (httpApplicationInstance != null) {
                                                Type httpApplicationType = httpApplicationInstance.GetType();
                                                // The base type's assembly is preferred. When that
                                                // base type lives in System.Web, because the
                                                // instance derives directly from a System.Web class,
                                                // the instance type's own assembly is used instead.
                                                Assembly httpApplicationAssembly = 
                                                    httpApplicationType.BaseType?.Assembly;

                                                localEntryAssembly = httpApplicationAssembly == webAssembly 
                                                    ? httpApplicationType.Assembly : httpApplicationAssembly;
                                            }
                                        }
                                    }
                                }

                                if (localEntryAssembly == null) {
                                    // This yields the assembly that called this getter. When this
                                    // getter is reached through the other properties of this
                                    // class, that is this assembly itself. JIT inlining can also
                                    // change the result.
                                    localEntryAssembly = Assembly.GetCallingAssembly();
                                }
                            }

                            // Without this barrier the object's contents might not be fully
                            // visible before the field is set, because the fields are not
                            // volatile. Readers that skip the lock in the outer check could then
                            // see a partly initialized value.
                            Thread.MemoryBarrier();

                            entryAssembly = localEntryAssembly;
                        }
                    }
                }

                return entryAssembly;
            }
            // The setter takes no lock and does not reset values already cached from the earlier
            // assembly. Setting it before the first read overrides detection. Setting null makes
            // the next read detect again.
            set => entryAssembly = value;
        }

        internal static AssemblyName AssemblyName {
            get {
                if (assemblyName == null) {
                    // Use a double checked lock to ensure fast access for object locks.
                    lock (syncRoot) {
                        if (assemblyName == null) {
                            AssemblyName localAssemblyName =
                                EntryAssembly?.GetName();

                            Thread.MemoryBarrier();

                            assemblyName = localAssemblyName;
                        }
                    }
                }

                return assemblyName;
            }
        }

        /// <summary>
        /// The product name from the AssemblyProductAttribute.
        /// </summary>
        public static string ProductName {
            get {
                if (productName == null) {
                    // Use a double checked lock to ensure fast access for object locks.
                    lock (syncRoot) {
                        if (productName == null) {
                            AssemblyProductAttribute productAttribute = EntryAssembly?.GetCustomAttributes(
                                false).OfType<AssemblyProductAttribute>().FirstOrDefault();

                            // When the attribute is absent nothing is cached. Every later call
                            // then takes the lock, repeats the lookup and returns null.
                            if (productAttribute != null) {
                                string localProductName = productAttribute.Product;

                                Thread.MemoryBarrier();

                                productName = localProductName;
                            }
                        }
                    }
                }

                return productName;
            }
        }

        /// <summary>
        /// The version number from the AssemblyVersionAttribute.
        /// </summary>
        public static Version Version {
            get {
                if (version == null) {
                    // Use a double checked lock to ensure fast access for object locks.
                    lock (syncRoot) {
                        if (version == null) {
                            Version localVersion = AssemblyName?.Version;

                            Thread.MemoryBarrier();

                            version = localVersion;
                        }
                    }
                }

                return version;
            }
        }

        /// <summary>
        /// The copyright value from the AssemblyCopyrightAttribute.
        /// </summary>
        public static string Copyright {
            get {
                if (copyright == null) {
                    // Use a double checked lock to ensure fast access for object locks.
                    lock (syncRoot) {
                        if (copyright == null) {
                            AssemblyCopyrightAttribute productAttribute = EntryAssembly?.GetCustomAttributes(
                                false).OfType<AssemblyCopyrightAttribute>().FirstOrDefault();

                            if (productAttribute != null) {
                                string localCopyright = productAttribute.Copyright;

                                Thread.MemoryBarrier();

                                copyright = localCopyright;
                            }
                        }
                    }
                }

                return copyright;
            }
        }

        /// <summary>
        /// The name of the company from the AssemblyCompanyAttribute.
        /// </summary>
        public static string Company {
            get {
                if (company == null) {
                    // Use a double checked lock to ensure fast access for object locks.
                    lock (syncRoot) {
                        if (company == null) {
                            AssemblyCompanyAttribute productAttribute = EntryAssembly?.GetCustomAttributes(
                                false).OfType<AssemblyCompanyAttribute>().FirstOrDefault();

                            if (productAttribute != null) {
                                string localCompanyName = productAttribute.Company;

                                Thread.MemoryBarrier();

                                company = localCompanyName;
                            }
                        }
                    }
                }

                return company;
            }
        }

        /// <summary>
        /// The description from the AssemblyDescriptionAttribute.
        /// </summary>
        public static string Description {
            get {
                if (description == null) {
                    // Use a double checked lock to ensure fast access for object locks.
                    lock (syncRoot) {
                        if (description == null) {
                            AssemblyDescriptionAttribute productAttribute = EntryAssembly?.GetCustomAttributes(
                                false).OfType<AssemblyDescriptionAttribute>().FirstOrDefault();

                            if (productAttribute != null) {
                                string localDescription = productAttribute.Description;

                                Thread.MemoryBarrier();

                                description = localDescription;
                            }
                        }
                    }
                }

                return description;
            }
        }

        /// <summary>
        /// The title from the AssemblyTitleAttribute.
        /// </summary>
        public static string Title {
            get {
                if (title == null) {
                    // Use a double checked lock to ensure fast access for object locks.
                    lock (syncRoot) {
                        if (title == null) {
                            AssemblyTitleAttribute productAttribute = EntryAssembly?.GetCustomAttributes(false)
                                .OfType<AssemblyTitleAttribute>().FirstOrDefault();

                           if (productAttribute != null) {
                                string localTitle = productAttribute.Title;

                                Thread.MemoryBarrier();

                                title = localTitle;
                            }
                        }
                    }
                }

                return title;
            }
        }
    }
}
