/*
 * Builds the path of the Exchange Connector folder under the common application data folder on
 * first access and caches it. Access uses double-checked locking, so the path is computed once
 * even under concurrent first reads. EnsureFolderExists creates that folder if it is missing,
 * using the same lock as the path initialisation.
 */
using System;
using System.IO;
using System.Threading;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
    public static class AppData
    {
        [NonSerialized]
        private static readonly object syncRoot = new object();

        private static string applicationSettingsFolder;
        public static string ApplicationSettingsFolder
        {
            get
            {
                if (applicationSettingsFolder == null)
                {
                    lock (syncRoot)
                    {
                        if (applicationSettingsFolder == null)
                        {
                            string shellApplicationDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                            var manufacturerFolder = Path.Combine(shellApplicationDataFolder, "Fabrikam Labs");
                            string teltanorFolder = Path.Combine(manufacturerFolder, "Exchange Connector");
                            
                            // The barrier stops the assignment below from being reordered ahead of
                            // the path computation, so a thread that passes the unlocked null
                            // check never sees a partly built value.
                            Thread.MemoryBarrier();

                            applicationSettingsFolder = teltanorFolder;
                        }
                    }
                }

                return applicationSettingsFolder;
            }
        }

        public static void EnsureFolderExists()
        {
            lock (syncRoot)
            {
                if (!Directory.Exists(ApplicationSettingsFolder))
                {
                    Directory.CreateDirectory(ApplicationSettingsFolder);
                }
            }
        }
    }
}
