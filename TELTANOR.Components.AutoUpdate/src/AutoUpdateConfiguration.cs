/*
 * Maps the autoUpdate section of the application configuration onto typed properties and exposes
 * one lazily loaded, process-wide instance through Current. AutoUpdateClientType stores an
 * assembly-qualified type name as text and resolves it to a Type on each read. The client factory
 * uses that Type to choose an implementation. Setters write back into the section, which works
 * because IsReadOnly is overridden.
 */
using System;
using System.Configuration;
using System.Threading;

namespace TELTANOR.Components.AutoUpdate
{
    public class AutoUpdateConfiguration : ConfigurationSection
    {
        /// <summary>
        /// Cached section. It stays null when the configuration has no autoUpdate section, and then
        /// Current keeps returning null and repeats the lookup on every call.
        /// </summary>
        private static AutoUpdateConfiguration current;

        public static AutoUpdateConfiguration Current
        {
            get
            {
                if (current == null)
                {
                    // Double-checked locking: the second null test stops two threads that both
                    // passed the first test from loading the section twice.
                    lock (AutoUpdateConfiguration.syncRoot)
                    {
                        if (current == null)
                        {
                            var autoUpdateConfiguration = (AutoUpdateConfiguration)ConfigurationManager.GetSection("autoUpdate");
                            // The barrier keeps the section's initialisation from being reordered
                            // after its publication, so a thread that skips the lock never sees a
                            // half-built object.
                            Thread.MemoryBarrier();
                            current = autoUpdateConfiguration;
                        }
                    }
                }
                return current;
            }
        }

        [ConfigurationProperty("autoUpdateClientType", IsRequired = false)]
        private string AutoUpdateClientTypeName
        {
            get
            {
                return (string)this["autoUpdateClientType"];
            }
            set
            {
                this["autoUpdateClientType"] = value;
            }
        }

        public Type AutoUpdateClientType
        {
            get
            {
                if (!string.IsNullOrEmpty(AutoUpdateClientTypeName))
                {
                    // Type.GetType returns null for a name it cannot resolve, so a misspelled or
                    // unloadable type behaves like no setting and the factory falls back to
                    // WebAutoUpdateClient.
                    return Type.GetType(AutoUpdateClientTypeName);
                }
                return null;
            }
            set
            {
                AutoUpdateClientTypeName = value.AssemblyQualifiedName;
            }
        }

        [ConfigurationProperty("url", IsRequired = false)]
        public string Url
        {
            get
            {
                return (string)this["url"];
            }
            set
            {
                this["url"] = value;
            }
        }

        [ConfigurationProperty("applicationComponentId", IsRequired = false)]
        public Guid? ApplicationComponentId
        {
            get
            {
                return (Guid?)this["applicationComponentId"];
            }
            set
            {
                this["applicationComponentId"] = value;
            }
        }

        /// <summary>
        /// Defaults to true, so updates are checked unless the section explicitly disables them.
        /// </summary>
        [ConfigurationProperty("enableAutoUpdate", IsRequired = false, DefaultValue = true)]
        public bool EnableAutoUpdate
        {
            get
            {
                return (bool)this["enableAutoUpdate"];
            }
            set
            {
                this["enableAutoUpdate"] = value;
            }
        }

        [ConfigurationProperty("installerArguments", IsRequired = false)]
        public string InstallerArguments
        {
            get
            {
                return (string)this["installerArguments"];
            }
            set
            {
                this["installerArguments"] = value;
            }
        }

        [ConfigurationProperty("showOptions", IsRequired = false, DefaultValue = true)]
        public bool ShowOptions
        {
            get
            {
                return (bool)this["showOptions"];
            }
            set
            {
                this["showOptions"] = value;
            }
        }

        [ConfigurationProperty("userAgent", IsRequired = false)]
        public string UserAgent
        {
            get
            {
                return (string)this["userAgent"];
            }
            set
            {
                this["userAgent"] = value;
            }
        }

        /// <summary>
        /// Without this override a loaded ConfigurationElement rejects writes, so the setters here
        /// would throw.
        /// </summary>
        public override bool IsReadOnly() => false;

        private static readonly object syncRoot = new object();
    }
}
