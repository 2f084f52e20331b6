/*
 * Keeps users in a keyed in-memory collection that is loaded from an XML file in the common
 * application data folder. Each subclass names its own file and exposes one lazily created shared
 * instance, so its file is read once, on the first use of Current. Changes stay in memory until
 * SaveChanges writes the whole list back.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

namespace TELTANOR.ExchangeCustomSender.BusinessLogic
{
    /// <summary>
    /// Users keyed by e-mail address (case-insensitive), kept in an XML file beside the product's activation store.
    /// </summary>
    public abstract class UserCollection : KeyedCollection<string, User>
    {
        private readonly string filePath;

        protected UserCollection(string fileName) : base(StringComparer.OrdinalIgnoreCase)
        {
            filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                    "Brightline Labs", "Exchange Custom Sender", fileName);

            // A missing file leaves the collection empty.
            if (File.Exists(filePath))
            {
                using (FileStream stream = File.OpenRead(filePath))
                {
                    foreach (User user in (User[])new XmlSerializer(typeof(User[])).Deserialize(stream))
                    {
                        Add(user);
                    }
                }
            }
        }

        protected override string GetKeyForItem(User item)
        {
            return item.EmailAddress;
        }

        public void SaveChanges()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            // Copying into an array makes the serializer write the same User[] shape that the
            // constructor reads.
            User[] users = new User[Count];
            CopyTo(users, 0);

            // File.Create replaces any earlier content of the file.
            using (FileStream stream = File.Create(filePath))
            {
                new XmlSerializer(typeof(User[])).Serialize(stream, users);
            }
        }
    }

    /// <summary>
    /// The users who hold a licence seat.
    /// </summary>
    public sealed class LicensedUserCollection : UserCollection
    {
        /// <summary>
        /// Lazy delays reading the file until Current is first used and creates a single instance
        /// even when threads race.
        /// </summary>
        private static readonly Lazy<LicensedUserCollection> current =
            new Lazy<LicensedUserCollection>(() => new LicensedUserCollection());

        private LicensedUserCollection() : base("LicensedUsers.xml")
        {
        }

        public static LicensedUserCollection Current => current.Value;
    }

    /// <summary>
    /// The users who are never given a seat automatically.
    /// </summary>
    public sealed class ExcludedUserCollection : UserCollection
    {
        private static readonly Lazy<ExcludedUserCollection> current =
            new Lazy<ExcludedUserCollection>(() => new ExcludedUserCollection());

        private ExcludedUserCollection() : base("ExcludedUsers.xml")
        {
        }

        public static ExcludedUserCollection Current => current.Value;
    }
}
