namespace TELTANOR.OutlookClickToDial.BusinessLogic
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Threading;
    using Microsoft.Win32;

    /// <summary>
    /// A singleton class which determines the installation paths of various software telephone applications.
    /// </summary>
    internal class TelephoneAppInstallationChecker
    {
        /// <summary>
        /// All threads share this lock object to guard the one-time creation of the singleton.
        /// </summary>
        [NonSerialized]
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Stays null until the first read of Current, so the registry and file-system scan runs
        /// lazily, at most once per process.
        /// </summary>
        private static TelephoneAppInstallationChecker current;

        private string skypeForBusiness2016Path;
        private string lync2013Path;
        private string lync2010Path;
        private string skypePath;
        private string outlookClickToDialPath;

        /// <summary>
        /// Prevents a default instance of the <see cref="TelephoneAppInstallationChecker"/> class from being created.
        /// </summary>
        private TelephoneAppInstallationChecker()
        {
        }

        /// <summary>
        /// Gets the current singleton instance of the <see cref="TelephoneAppInstallationChecker"/> class.
        /// </summary>
        public static TelephoneAppInstallationChecker Current
        {
            get
            {
                // This first check skips the lock on every call once the instance has been
                // published.
                if (current == null)
                {
                    lock (syncRoot)
                    {
                        // Re-checked inside the lock so that two threads racing past the outer
                        // check do not both run the scan.
                        if (current == null)
                        {
                            // The instance is fully built in a local variable first, so that no
                            // other thread can see a half-filled object through the static field.
                            var newSingleInstance = new TelephoneAppInstallationChecker();
                            // Every path is found here, once. An application installed or removed
                            // later is not noticed until the process restarts.
                            newSingleInstance.CheckInstallationPaths();
                            // The memory barrier keeps the field writes made by the scan from
                            // being reordered after the publish. Without it, a thread taking the
                            // unlocked fast path could see null paths.
                            Thread.MemoryBarrier();
                            current = newSingleInstance;
                        }
                    }
                }

                // Always non-null here. A path property can still be null when that application
                // was not found.
                return current;
            }
        }

        /// <summary>
        /// Gets the installation path to Skype for Business 2016 Lync.exe. May be null.
        /// </summary>
        public string SkypeForBusiness2016Path
        {
            get { return this.skypeForBusiness2016Path; }
        }

        /// <summary>
        /// Gets the installation path to Lync Client 2013 Lync.exe. May be null.
        /// </summary>
        public string Lync2013Path
        {
            get { return this.lync2013Path; }
        }

        /// <summary>
        /// Gets the installation path to Lync 2010 communicator.exe. May be null.
        /// </summary>
        public string Lync2010Path
        {
            get { return this.lync2010Path; }
        }

        /// <summary>
        /// Gets the installation path to Skype Phone. May be null.
        /// </summary>
        public string SkypePath
        {
            get { return this.skypePath; }
        }

        /// <summary>
        /// Gets the installation path to Outlook Click to Dial. May be null.
        /// </summary>
        public string OutlookClickToDialPath
        {
            get { return this.outlookClickToDialPath; }
        }

        /// <summary>
        /// Checks the installation paths of the supported telephone applications.
        /// </summary>
        private void CheckInstallationPaths()
        {
            // Skype for Business 2016 can be installed in a variety of locations
            var skypeForBusiness2016PathCollection = SearchPathKeys(new[,]
            {
                { @"SOFTWARE\Microsoft\Office\16.0\Lync\InstallRoot", "Path" },
                { @"SOFTWARE\WOW6432Node\Microsoft\Office\16.0\Lync\InstallRoot", "Path" },
                { @"SOFTWARE\Microsoft\Office\16.0\Common\InstallRoot", "Path" },
                { @"SOFTWARE\WOW6432Node\Microsoft\Office\16.0\Common\InstallRoot", "Path" },
            });

            // Lync Client 2013 can be installed in a variety of locations
            var lyncClient2013PathCollection = SearchPathKeys(new[,]
            {
                { @"SOFTWARE\Microsoft\Office\15.0\Lync", "InstallationDirectory" },
                { @"SOFTWARE\WOW6432Node\Microsoft\Office\15.0\Lync", "InstallationDirectory" },
                { @"SOFTWARE\Microsoft\Office\15.0\Common\InstallRoot", "Path" },
                { @"SOFTWARE\WOW6432Node\Microsoft\Office\15.0\Common\InstallRoot", "Path" },
            });

            // Lync 2010 can be installed in a variety of locations
            var lync2010PathCollection = SearchPathKeys(new[,]
            {
                { @"SOFTWARE\Microsoft\Communicator", "InstallationDirectory" },
                { @"SOFTWARE\Microsoft\Office\14.0\Lync", "InstallationDirectory" },
                { @"SOFTWARE\WOW6432Node\Microsoft\Office\14.0\Lync", "InstallationDirectory" },
                { @"SOFTWARE\Microsoft\Office\14.0\Common\InstallRoot", "Path" },
                { @"SOFTWARE\WOW6432Node\Microsoft\Office\14.0\Common\InstallRoot", "Path" },
            });

            // The 64-bit Program Files folder is needed because a 32-bit process gets the x86
            // folder from SpecialFolder.ProgramFiles.
            string programFilesDir;
            try
            {
                // ProgramW6432 is set on 64-bit Windows even inside a 32-bit process. On 32-bit
                // Windows it is absent, so the special folder is used instead.
                programFilesDir = Environment.GetEnvironmentVariable("ProgramW6432") ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
            catch (SecurityException)
            {
                // The environment read can throw when the caller lacks permission. The scan then
                // falls back to the folder the process itself sees.
                programFilesDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }

            // On 32-bit Windows this can be the same folder as programFilesDir. PathCollection
            // keeps the duplicate entries down to one.
            var programFilesX86Dir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

            // These file-system guesses are added after the registry results, and together they
            // cover MSI and Click-to-Run layouts for both bitnesses.
            skypeForBusiness2016PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office\Office16"));
            skypeForBusiness2016PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office 16\Office16"));
            skypeForBusiness2016PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office\ClientX86\Root\Office16"));
            skypeForBusiness2016PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office 16\ClientX86\Root\Office16"));
            skypeForBusiness2016PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office\Root\Office16"));
            skypeForBusiness2016PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office 16\Root\Office16"));
            skypeForBusiness2016PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office\Office16"));
            skypeForBusiness2016PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office 16\Office16"));
            skypeForBusiness2016PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office\ClientX64\Root\Office16"));
            skypeForBusiness2016PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office 16\ClientX64\Root\Office16"));
            skypeForBusiness2016PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office\Root\Office16"));
            skypeForBusiness2016PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office 16\Root\Office16"));

            // Same layout list as above, with Office15 in place of Office16.
            lyncClient2013PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office\Office15"));
            lyncClient2013PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office 15\Office15"));
            lyncClient2013PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office\ClientX86\Root\Office15"));
            lyncClient2013PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office 15\ClientX86\Root\Office15"));
            lyncClient2013PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office\Root\Office15"));
            lyncClient2013PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office 15\Root\Office15"));
            lyncClient2013PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office\Office15"));
            lyncClient2013PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office 15\Office15"));
            lyncClient2013PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office\ClientX64\Root\Office15"));
            lyncClient2013PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office 15\ClientX64\Root\Office15"));
            lyncClient2013PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office\Root\Office15"));
            lyncClient2013PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office 15\Root\Office15"));

            // Lync 2010 also has a standalone Microsoft Lync folder in addition to the Office14
            // layouts.
            lync2010PathCollection.AddPath(Path.Combine(programFilesX86Dir, "Microsoft Lync"));
            lync2010PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office\Office14"));
            lync2010PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office 14\Office14"));
            lync2010PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office\ClientX86\Root\Office14"));
            lync2010PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office 14\ClientX86\Root\Office14"));
            lync2010PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office\Root\Office14"));
            lync2010PathCollection.AddPath(Path.Combine(programFilesX86Dir, @"Microsoft Office 14\Root\Office14"));
            lync2010PathCollection.AddPath(Path.Combine(programFilesDir, "Microsoft Lync"));
            lync2010PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office\Office14"));
            lync2010PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office 14\Office14"));
            lync2010PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office\ClientX64\Root\Office14"));
            lync2010PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office 14\ClientX64\Root\Office14"));
            lync2010PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office\Root\Office14"));
            lync2010PathCollection.AddPath(Path.Combine(programFilesDir, @"Microsoft Office 14\Root\Office14"));

            // Skype for Business 2016 is the first directory that holds Lync.exe
            foreach (var directory in skypeForBusiness2016PathCollection)
            {
                // Skype for Business 2016 and Lync 2013 both use Lync.exe. They are told apart
                // only by which version's folders are searched.
                var skypeForBusiness2016FilePath = Path.Combine(directory, "Lync.exe");
                if (File.Exists(skypeForBusiness2016FilePath))
                {
                    // Stored lower-cased, the same way as the paths in PathCollection, so callers
                    // compare without regard to case.
                    this.skypeForBusiness2016Path = skypeForBusiness2016FilePath.ToLower();
                    break;
                }
            }

            // Lync Client 2013 is the first directory that holds Lync.exe
            foreach (var directory in lyncClient2013PathCollection)
            {
                var lync2013FilePath = Path.Combine(directory, "Lync.exe");
                if (File.Exists(lync2013FilePath))
                {
                    this.lync2013Path = lync2013FilePath.ToLower();
                    break;
                }
            }

            // Lync 2010 is the first directory that holds Communicator.exe
            foreach (var directory in lync2010PathCollection)
            {
                var lync2010FilePath = Path.Combine(directory, "Communicator.exe");
                if (File.Exists(lync2010FilePath))
                {
                    this.lync2010Path = lync2010FilePath.ToLower();
                    break;
                }
            }

            // Skype 4+ can be installed in a variety of locations, but the Phone value always points to the main executable
            foreach (var file in SearchPathKeys(new[,]
                {
                    { @"SOFTWARE\Skype", "Phone" },
                    { @"SOFTWARE\WOW6432Node\Skype", "Phone" },
                }))
            {
                // Unlike the other applications, this registry value already names the executable,
                // so no file name is appended.
                if (File.Exists(file))
                {
                    this.skypePath = file.ToLower();
                    break;
                }
            }

            // Outlook Click to Dial can be installed in a variety of locations, but the main executable is always on the path pointed to by the InstallPath value
            foreach (var file in SearchPathKeys(new[,] { { @"SOFTWARE\Northwind Telecom Tools\Outlook Click to Dial", "InstallPath" }, { @"SOFTWARE\WOW6432Node\Northwind Telecom Tools\Outlook Click to Dial", "InstallPath" } }))
            {
                // InstallPath holds a folder, so the tray executable name is appended before the
                // existence check.
                var outlookClickToDialFilePath = Path.Combine(file, "ClickToDialTray.exe");
                if (File.Exists(outlookClickToDialFilePath))
                {
                    this.outlookClickToDialPath = outlookClickToDialFilePath.ToLower();
                    break;
                }
            }
        }

        /// <summary>
        /// Extracts installation paths from the registry.
        /// </summary>
        /// <param name="keyPaths">A two dimensional array of registry paths to search for, each with their own value name.</param>
        /// <returns>
        /// The installation paths listed in the registry.
        /// </returns>
        private static PathCollection SearchPathKeys(string[,] keyPaths)
        {
            // Each row is a pair of key path and value name. A row whose key or value is missing
            // adds nothing.
            var pathCollection = new PathCollection();
            for (int i = 0; i < keyPaths.GetLength(0); i++)
            {
                var keyName = keyPaths[i, 0];
                var keyValueName = keyPaths[i, 1];
                // A null result is dropped by AddPath, so missing keys leave no empty entries.
                var keyPath = ReadLocalMachineRegistryValue(keyName, keyValueName);
                pathCollection.AddPath(keyPath);
            }

            return pathCollection;
        }

        /// <summary>
        /// Reads a LocalMachine registry value.
        /// </summary>
        /// <param name="registryKeyName">Name of the registry key.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <returns>The value or null.</returns>
        private static string ReadLocalMachineRegistryValue(string registryKeyName, string valueName)
        {
            try
            {
                // A 32-bit process reading HKLM is redirected to WOW6432Node, which is why the
                // callers list both forms of each key.
                using (var key = Registry.LocalMachine.OpenSubKey(registryKeyName))
                {
                    if (key != null)
                    {
                        // GetValue returns null when the value name does not exist under an
                        // existing key.
                        return (string)key.GetValue(valueName);
                    }
                }
            }
            catch (SecurityException)
            {
            }

            // Reached when the key is missing or access is denied. Callers treat both as "not
            // installed here".
            return null;
        }
    }
}
