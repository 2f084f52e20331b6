/*
 * Runs LDAP searches and binds against one naming context and turns each found entry into a typed
 * object. Each constructor fixes the naming context and the LDAP root path built from it.
 * FindObjects, FindObject and Exists search below that root with the string form of a
 * DirectoryFilter, while BindObject goes straight to an entry by its SID. Found entries are
 * wrapped in a DirectoryEntryWrapper and passed to DirectoryObject.Load. The DNS domain and the
 * default naming context are looked up once per process, cached in static fields under one shared
 * lock, and reused afterwards. COM and argument errors from the searches and binds are rethrown as
 * ActiveDirectoryException.
 */
using System;
using System.Collections.ObjectModel;
using System.DirectoryServices;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;

namespace TELTANOR.Components.Exchange.Ldap
{
    public class ActiveDirectory
    {
        private readonly string rootPath;

        [NonSerialized]
        private static readonly object syncRoot = new Object();
        /// <summary>
        /// Cached per process; it stays null while no domain can be found, so the lookup is tried
        /// again on the next read.
        /// </summary>
        private static string dnsDomainName;
        /// <summary>
        /// Cached per process and set only after a successful read.
        /// </summary>
        private static string defaultNamingContext;

        /// <summary>
        /// Built on first read and kept for the life of the instance; creation is not locked.
        /// </summary>
        private IDirectoryObjectQueryable<ExchangeRecipient> mailRecipients;
        private IDirectoryObjectQueryable<ExchangeRecipient> mailboxes;

        #region Constructors

        /// <summary>
        /// Reads DefaultNamingContext, so the first construction in a process may contact the
        /// directory and can throw ActiveDirectoryException.
        /// </summary>
        public ActiveDirectory()
        {
            NamingContext = DefaultNamingContext;
            rootPath = "LDAP://" + NamingContext;
        }

        /// <summary>
        /// The given context is used as is; nothing checks it until a query runs against it.
        /// </summary>
        public ActiveDirectory(string namingContext)
        {
            NamingContext = namingContext;
            rootPath = "LDAP://" + NamingContext;
        }

        #endregion

        #region Properties

        public string NamingContext { get; }

        public static string DnsDomainName
        {
            get
            {
                // The unlocked test skips the lock once a value is cached. The locked test stops a
                // thread that waited on the lock from repeating a lookup that another thread has
                // just finished.
                if (dnsDomainName == null)
                {
                    lock (syncRoot)
                    {
                        if (dnsDomainName == null)
                        {
                            string domainName;

                            try
                            {
                                // First source is the domain name the network stack reports for
                                // this host.
                                domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                            }
                            catch (System.Net.NetworkInformation.NetworkInformationException)
                            {
                                domainName = null;
                            }

                            // Linux reports a machine outside a domain as "(none)".
                            if (string.IsNullOrEmpty(domainName) || domainName == "(none)")
                            {
                                try
                                {
                                    // The fallback resolves this machine's name and keeps
                                    // everything after the first dot. For "host1.corp.example",
                                    // firstDot is 5 and the result is "corp.example". With no dot,
                                    // IndexOf returns -1, so the whole host name is kept.
                                    var hostName = Dns.GetHostEntry(Environment.MachineName).HostName;

                                    var firstDot = hostName.IndexOf(".");
                                    domainName = hostName.Substring(firstDot + 1, hostName.Length - (firstDot + 1));
                                }
                                catch (SocketException)
                                {
                                    // A failed name lookup leaves the cache null instead of
                                    // throwing.
                                    domainName = null;
                                }
                            }

                            // The barrier makes sure the value is fully written before it shows up
                            // in the static field, which other threads read without taking the
                            // lock.
                            Thread.MemoryBarrier();
                            dnsDomainName = domainName;
                        }
                    }
                }

                return dnsDomainName;
            }
        }

        public static string DefaultNamingContext
        {
            get
            {
                if (defaultNamingContext == null)
                {
                    lock (syncRoot)
                    {
                        if (defaultNamingContext == null)
                        {
                            try
                            {
                                // Reads the defaultNamingContext attribute of RootDSE through the
                                // global catalog provider.
                                using (var rootDirectoryEntry = new DirectoryEntry("GC://RootDSE"))
                                {
                                    var namingContext = (string) rootDirectoryEntry.Properties["defaultNamingContext"].Value;

                                    Thread.MemoryBarrier();
                                    defaultNamingContext = namingContext;
                                }
                            }
                            catch (UriFormatException)
                            {
                                // Mono has no "GC:" provider and reads a naming context without a
                                // host as a host name; its serverless entry is the default naming
                                // context of the default LDAP server (mainsoft.directoryservices
                                // settings), so the context is kept with that host and port.
                                using (var rootDirectoryEntry = new DirectoryEntry())
                                using (var directorySearcher = new DirectorySearcher(rootDirectoryEntry) { SearchScope = SearchScope.Base })
                                {
                                    var namingContext = directorySearcher.FindOne().Path.Substring("ldap://".Length);

                                    Thread.MemoryBarrier();
                                    defaultNamingContext = namingContext;
                                }
                            }
                            catch (Exception ex) when (ex is COMException || ex is ArgumentException)
                            {
                                // Only failures of the global catalog read are wrapped here. The
                                // cache stays null, so a later read tries again.
                                throw new ActiveDirectoryException(ex);
                            }
                        }
                    }
                }

                return defaultNamingContext;
            }
        }

        public IDirectoryObjectQueryable<ExchangeRecipient> MailRecipients
        {
            get
            {
                // Mail-enabled recipients: objects of the mail object classes that carry a mail
                // nickname attribute.
                return mailRecipients ??
                       (mailRecipients = new DirectoryObjectQueryable<ExchangeRecipient>(NamingContext).IncludeMailObjectClasses().HasAttribute(KnownDirectoryAttribute.MailNickName));
            }
        }

        public IDirectoryObjectQueryable<ExchangeRecipient> Mailboxes
        {
            get
            {
                // User objects that carry a home mailbox database attribute.
                return mailboxes ??
                       (mailboxes = new DirectoryObjectQueryable<ExchangeRecipient>(NamingContext).IncludeObjectClasses(DirectoryObjectClass.User).HasAttribute(KnownDirectoryAttribute.HomeMailboxDatabase));
            }
        }

        #endregion

        #region Methods

        public SecurityIdentifier GetSidFromUsername(string username, string domain)
        {
            NTAccount ntAccount;

            if (domain != null)
            {
                ntAccount = new NTAccount(domain, username);
            }
            else
            {
                ntAccount = new NTAccount(username);
            }

            return (SecurityIdentifier) ntAccount.Translate(typeof (SecurityIdentifier));
        }

        public Collection<T> FindObjects<T>(DirectoryFilter directoryFilter)
        {
            var result = new Collection<T>();

            try
            {
                using (var directoryEntry = new DirectoryEntry(rootPath))
                {
                    using (var directorySearcher = new DirectorySearcher(directoryEntry))
                    {
                        // Asks for 101 results but keeps at most 100. A search with 250 matches
                        // therefore returns 100 objects, and the 101st result is dropped.
                        directorySearcher.SizeLimit = 101;
                        directorySearcher.Filter = directoryFilter.ToString();

                        using (var searchResults = directorySearcher.FindAll())
                        {
                            var count = searchResults.Count > 100 ? 100 : searchResults.Count;

                            for (int i = 0; i < count; i++)
                            {
                                // Bound by path: under Mono the entries GetDirectoryEntry gives share
                                // the search's connection, and disposing one closes it for the rest.
                                using (var results = new DirectoryEntry(searchResults[i].Path))
                                {
                                    using (var wrapper = new DirectoryEntryWrapper(results))
                                    {
                                        // T needs a public parameterless constructor. A T that is
                                        // not a DirectoryObject is added in its default state
                                        // without being loaded.
                                        var item = Activator.CreateInstance<T>();

                                        if (item is DirectoryObject)
                                        {
                                            ((DirectoryObject) (object) item).Load(wrapper);
                                        }

                                        result.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is COMException || ex is ArgumentException)
            {
                throw new ActiveDirectoryException(ex);
            }
            finally
            {
                // Runs on success and on failure alike; the optimized mode leaves it to the
                // runtime whether a collection actually happens.
                GC.Collect(2, GCCollectionMode.Optimized);
            }

            return result;
        }

        /// <summary>
        /// Returns the first match loaded into a new T, or default(T) when nothing matches. Unlike
        /// FindObjects, it sets no size limit and takes the entry from GetDirectoryEntry.
        /// </summary>
        public T FindObject<T>(DirectoryFilter directoryFilter)
        {
            try
            {
                using (var directoryEntry = new DirectoryEntry(rootPath))
                {
                    using (var directorySearcher = new DirectorySearcher(directoryEntry))
                    {
                        directorySearcher.Filter = directoryFilter.ToString();

                        var searchResult = directorySearcher.FindOne();
                        if (searchResult != null)
                        {
                            using (var results = searchResult.GetDirectoryEntry())
                            {
                                using (var wrapper = new DirectoryEntryWrapper(results))
                                {
                                    var item = Activator.CreateInstance<T>();

                                    if (item is DirectoryObject)
                                    {
                                        ((DirectoryObject) (object) item).Load(wrapper);
                                    }

                                    return item;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is COMException || ex is ArgumentException)
            {
                throw new ActiveDirectoryException(ex);
            }
            finally
            {
                GC.Collect(2, GCCollectionMode.Optimized);
            }

            return default(T);
        }

        public bool Exists(DirectoryFilter directoryFilter)
        {
            try
            {
                using (var directoryEntry = new DirectoryEntry(rootPath))
                {
                    using (var directorySearcher = new DirectorySearcher(directoryEntry))
                    {
                        directorySearcher.Filter = directoryFilter.ToString();

                        // True when at least one entry matches; nothing is loaded.
                        return directorySearcher.FindOne() != null;
                    }
                }
            }
            catch (Exception ex) when (ex is COMException || ex is ArgumentException)
            {
                throw new ActiveDirectoryException(ex);
            }
            finally
            {
                GC.Collect(2, GCCollectionMode.Optimized);
            }
        }

        public T BindObject<T>(SecurityIdentifier securityIdentifier) where T : DirectoryObject, new()
        {
            string path = "LDAP://<SID=" + securityIdentifier.Value + ">";

            try
            {
                using (var directoryEntry = new DirectoryEntry(path))
                {
                    using (var wrapper = new DirectoryEntryWrapper(directoryEntry))
                    {
                        var item = new T();
                        // DirectoryEntry binds lazily, so an unknown SID raises a COMException
                        // when Load reads the first property, and that error is rethrown as
                        // ActiveDirectoryException.
                        item.Load(wrapper);
                        return item;
                    }
                }
            }
            catch (Exception ex) when (ex is COMException || ex is ArgumentException)
            {
                throw new ActiveDirectoryException(ex);
            }
            finally
            {
                GC.Collect(2, GCCollectionMode.Optimized);
            }
        }

        #endregion
    }
}
