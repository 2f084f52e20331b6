/*
 * Exposes Exchange Web Services connection settings, read from the executing assembly's own
 * .config file, through one shared instance. The Configuration object is opened on first access
 * using double-checked locking. Every setting getter reads through that object, so the file is
 * opened at most once per process and later edits on disk are not seen. Each getter returns null
 * when its key is missing from appSettings.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Threading;

namespace TELTANOR.ExchangeCustomSender.ExchangeAgent
{
	public class AppConfiguration
	{
        private static readonly AppConfiguration defaultInstance = new AppConfiguration();
		
		private AppConfiguration()
		{
		}
		
		public static AppConfiguration DefaultInstance
		{
			get
			{
				return defaultInstance;
			}
		}

        [NonSerialized]
        private static readonly object syncRoot = new Object();
		
		private static Configuration configuration;		
		public static Configuration Configuration
		{
			get
			{
                // The outer null check skips the lock once the configuration is loaded. The inner
                // check under syncRoot stops a thread that waited on the lock from opening the
                // file a second time.
                if (configuration == null)
			    {
			        lock (syncRoot)
			        {
                        if (configuration == null)
                        {
                            Configuration newConfiguration = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
				            // The barrier stops the finished configuration from being published to
				            // other threads before its construction is visible. A thread that
				            // passes the unlocked outer check therefore never sees a partly built
				            // object.
				            Thread.MemoryBarrier();
                            configuration = newConfiguration;
                        }
                    }
                }
			    
				return configuration;
			}
		}

        public string ExchangeWebServicesUrl
		{
			get
			{
				// The Settings indexer yields null for a missing key, which is why the result is
				// checked before the cast. The other three getters follow the same pattern with
				// their own keys.
				object setting = Configuration.AppSettings.Settings["exchangeWebServicesUrl"];
			
				if (setting != null)
				{
					return ((KeyValueConfigurationElement) setting).Value;
				}
			
				return null;
			}
		}

        public string ExchangeUsername
        {
            get
            {
                object setting = Configuration.AppSettings.Settings["exchangeUsername"];

                if (setting != null)
                {
                    return ((KeyValueConfigurationElement)setting).Value;
                }

                return null;
            }
        }

        public string ExchangePassword
        {
            get
            {
                object setting = Configuration.AppSettings.Settings["exchangePassword"];

                if (setting != null)
                {
                    return ((KeyValueConfigurationElement)setting).Value;
                }

                return null;
            }
        }

        public string ExchangeDomain
        {
            get
            {
                object setting = Configuration.AppSettings.Settings["exchangeDomain"];

                if (setting != null)
                {
                    return ((KeyValueConfigurationElement)setting).Value;
                }

                return null;
            }
        }
	}
}
