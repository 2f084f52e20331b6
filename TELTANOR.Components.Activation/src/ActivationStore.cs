/*
 * Keeps each product's activation and trial state in one XML file in the machine-wide common
 * application data folder, with one product element per product code. LoadXml decrypts this
 * store's element into an ActivationProduct and marks it invalid when data is missing or
 * malformed. It then calls SaveXml, so the file is created or migrated on the first load. The
 * parsed XmlDocument is held in a field and reused by later SaveXml calls, which rewrite only this
 * product's element and keep the others. A lock serializes threads in this process, and a named
 * global mutex serializes file writes across processes. Each stored value is encrypted separately
 * with one static key, and date text depends on the stored version.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using TELTANOR.Components.Activation.BusinessLogic;

namespace TELTANOR.Components.Activation
{
    /// <summary>
    /// Holds an operating-system mutex handle, so instances should be disposed to close it.
    /// </summary>
    internal sealed class ActivationStore : IDisposable
    {
        internal ActivationStore(string productCode, string productName, int trialPeriodDays, ActivationService activationService)
        {
            // The product code is the id that picks this product's element in the shared file, so
            // a null or empty code is rejected before anything is opened.
            if (String.IsNullOrEmpty(productCode))
            {
                throw new ArgumentException("productCode");
            }

            this.productCode = productCode;
            this.productName = productName;
            this.trialPeriodDays = trialPeriodDays;
            this.activationService = activationService;

            // Full control for the World SID lets processes running under any account open the
            // same named mutex, not only the account that created it.
            var securityIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            var mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(new MutexAccessRule(securityIdentifier, MutexRights.FullControl, AccessControlType.Allow));

            bool fileAccessMutexWasCreated;
            // Opens the existing machine-wide mutex or creates it unowned. Every store in every
            // process ends up with a handle to the same object.
            fileAccessMutex = new Mutex(false, GlobalMutexAccessName, out fileAccessMutexWasCreated, mutexSecurity);
        }

        public ActivationProduct LoadXml()
        {
            lock (syncRoot)
            {
                // A new product object is built on every load. Its fields come from the file
                // below, or from SetDefaultValues when there is no file or no element for this
                // code.
                var activationProduct = new ActivationProduct(productCode, productName, trialPeriodDays, activationService);

                // test whether service can access to read/write the activation store (in commonApplicationData)
                try
                {
                    // The vendor folder is created here so the SaveXml call at the end can write.
                    // Access failures surface as the exceptions caught at the bottom and are
                    // rethrown as ActivationException.
                    if (!Directory.Exists(VendorDataPath))
                    {
                        Directory.CreateDirectory(VendorDataPath);
                    }

                    if (File.Exists(ActivationFilePath))
                    {
                        try
                        {
                            // The document goes into the field rather than a local, so SaveXml
                            // updates this same tree and keeps other products' elements.
                            xmlDoc = new XmlDocument();
                            xmlDoc.Load(ActivationFilePath);

                            // For example, code ABC gives the path product[@id='ABC'], which is
                            // evaluated under the root element.
                            var productPath = string.Format("product[@id='{0}']", productCode);
                            var productNode = xmlDoc.DocumentElement.SelectSingleNode(productPath);
                            // A file that has no element for this product gets defaults. IsNew is
                            // set, to false, only when the element is found.
                            if (productNode == null)
                            {
                                activationProduct.SetDefaultValues();
                            }
                            else
                            {
                                activationProduct.IsNew = false;
                                try
                                {
                                    // A missing version attribute means the older layout, which is
                                    // read as 4.0. A present but empty attribute leaves Version as
                                    // it was.
                                    if (productNode.Attributes["version"] != null)
                                    {
                                        var versionattribute = productNode.Attributes["version"];
                                        if (versionattribute != null && !String.IsNullOrEmpty(versionattribute.Value))
                                        {
                                            activationProduct.Version = new Version(versionattribute.Value);
                                        }
                                    }
                                    else
                                    {
                                        activationProduct.Version = new Version(4, 0);
                                    }

                                    // The major version selects both the attribute set read here
                                    // and the date text format DecryptDate expects. The version 5
                                    // layout adds extension count, request code, validation date,
                                    // identifiers and user licenses.
                                    if (activationProduct.Version.Major >= 5)
                                    {
                                        // version 5 onwards
                                        var extensionCountAttribute = productNode.Attributes["extensionCount"];
                                        if (extensionCountAttribute != null && !String.IsNullOrEmpty(extensionCountAttribute.Value))
                                        {
                                            activationProduct.ExtensionCount = DecryptInt32(extensionCountAttribute.Value);
                                        }

                                        var requestCodeAttribute = productNode.Attributes["requestCode"];
                                        if (requestCodeAttribute != null && !String.IsNullOrEmpty(requestCodeAttribute.Value))
                                        {
                                            activationProduct.RequestCode = EncryptionHelpers.Decrypt(requestCodeAttribute.Value, encryptionKey);
                                        }

                                        var lastValidationDateAttribute = productNode.Attributes["lastValidationDate"];
                                        if (lastValidationDateAttribute != null && !String.IsNullOrEmpty(lastValidationDateAttribute.Value))
                                        {
                                            try
                                            {
                                                // Decrypted text that is not a valid date
                                                // invalidates the product. Empty decrypted text
                                                // gives a null date.
                                                activationProduct.LastValidationDate = DecryptDate(lastValidationDateAttribute.Value, activationProduct.Version);
                                            }
                                            catch (FormatException)
                                            {
                                                activationProduct.IsValid = false;
                                            }
                                        }

                                        // Each identifier is a separate child element whose text
                                        // is encrypted on its own, and only element nodes are
                                        // read.
                                        var identifierNodes = productNode.SelectNodes("identifiers/identifier");
                                        if (identifierNodes != null && identifierNodes.Count > 0)
                                        {
                                            foreach (XmlNode identifierNode in identifierNodes)
                                            {
                                                if (identifierNode.NodeType == XmlNodeType.Element)
                                                {
                                                    var identifier = EncryptionHelpers.Decrypt(identifierNode.InnerText, encryptionKey);
                                                    activationProduct.Identifiers.Add(identifier);
                                                }
                                            }
                                        }

                                        var userLicenseNodes = productNode.SelectNodes("userLicenses/userLicense");
                                        if (userLicenseNodes != null && userLicenseNodes.Count > 0)
                                        {
                                            foreach (XmlNode userLicenseNode in userLicenseNodes)
                                            {
                                                if (userLicenseNode.NodeType == XmlNodeType.Element)
                                                {
                                                    var userLicense = new UserLicense(activationService);

                                                    var licenseIdAttribute = userLicenseNode.Attributes["licenseId"];
                                                    if (licenseIdAttribute != null && !String.IsNullOrEmpty(licenseIdAttribute.Value))
                                                    {
                                                        // licenseId is kept as plain GUID text, matching
                                                        // SaveXml, which writes LicenseId.ToString() without
                                                        // encryption.
                                                        userLicense.LicenseId = new Guid(licenseIdAttribute.Value);
                                                    }

                                                    var userCountAttribute = userLicenseNode.Attributes["userCount"];
                                                    if (userCountAttribute != null && !String.IsNullOrEmpty(userCountAttribute.Value))
                                                    {
                                                        userLicense.UserCount = DecryptInt32(userCountAttribute.Value);
                                                    }

                                                    var lastValidationAttribute = userLicenseNode.Attributes["lastValidationDate"];
                                                    if (lastValidationAttribute != null && !String.IsNullOrEmpty(lastValidationAttribute.Value))
                                                    {
                                                        // User license dates use the product's version
                                                        // format, the same format SaveXml writes them in.
                                                        userLicense.LastValidationDate = DecryptDate(lastValidationAttribute.Value, activationProduct.Version);
                                                    }

                                                    activationProduct.UserLicenses.Add(userLicense);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // versions 4.0 and below
                                        var hasExtendedAttribute = productNode.Attributes["hasExtended"];
                                        // Older files store a boolean hasExtended in place of a
                                        // count. True maps to one extension and false to zero, and
                                        // SaveXml later removes hasExtended and writes
                                        // extensionCount.
                                        if (hasExtendedAttribute != null && !String.IsNullOrEmpty(hasExtendedAttribute.Value))
                                        {
                                            var hasExtendedValue = DecryptBoolean(hasExtendedAttribute.Value);
                                            if (hasExtendedValue)
                                            {
                                                activationProduct.ExtensionCount = 1;
                                            }
                                            else
                                            {
                                                activationProduct.ExtensionCount = 0;
                                            }
                                        }
                                    }

                                    // The activation code is read for every version, after the
                                    // version-specific attributes.
                                    var commercialCodeAttribute = productNode.Attributes["activationCode"];
                                    if (commercialCodeAttribute != null && !String.IsNullOrEmpty(commercialCodeAttribute.Value))
                                    {
                                        activationProduct.ActivationCode = EncryptionHelpers.Decrypt(commercialCodeAttribute.Value, encryptionKey);
                                    }

                                    var trialStartDateAttribute = productNode.Attributes["trialStartDate"];
                                    // A product element without a trial start date is marked
                                    // invalid, and the start date is pushed into the past further
                                    // down.
                                    if (trialStartDateAttribute == null || String.IsNullOrEmpty(trialStartDateAttribute.Value))
                                    {
                                        activationProduct.IsValid = false;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // DecryptDate returns null only for empty decrypted
                                            // text, and the check above has already ruled out an
                                            // empty attribute.
                                            activationProduct.TrialStartDate = DecryptDate(trialStartDateAttribute.Value, activationProduct.Version).Value;
                                        }
                                        catch (FormatException)
                                        {
                                            activationProduct.IsValid = false;
                                        }
                                    }

                                    // test that the last run date is not in the future
                                    // attempt to foil clock wind back hack
                                    var dateLastRunAttribute = productNode.Attributes["dateLastRun"];
                                    // A missing or empty dateLastRun invalidates the product the
                                    // same way as a last run in the future.
                                    if (dateLastRunAttribute == null || String.IsNullOrEmpty(dateLastRunAttribute.Value))
                                    {
                                        activationProduct.IsValid = false;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            var dateLastRun = DecryptDate(dateLastRunAttribute.Value, activationProduct.Version);
                                            if (dateLastRun.HasValue)
                                            {
                                                activationProduct.DateLastRun = dateLastRun.Value;

                                                if (activationProduct.Version.Major >= 5)
                                                {
                                                    // version 5 onwards
                                                    if (activationProduct.DateLastRun > DateTime.UtcNow.Date.AddHours(1))
                                                    {
                                                        activationProduct.IsValid = false;
                                                    }
                                                }
                                                else
                                                {
                                                    // versions 4.0 and below
                                                    if (activationProduct.DateLastRun > DateTime.Now.Date.AddHours(1))
                                                    {
                                                        activationProduct.IsValid = false;
                                                    }
                                                }
                                            }
                                        }
                                        catch (FormatException)
                                        {
                                            activationProduct.IsValid = false;
                                        }
                                    }
                                }
                                catch (CryptographicException)
                                {
                                    activationProduct.IsValid = false;
                                }
                            }
                        }
                        catch (XmlException)
                        {
                            // Unparsable XML also invalidates rather than throws. xmlDoc still
                            // refers to the document created for this attempt, and SaveXml reuses
                            // it.
                            activationProduct.IsValid = false;
                        }
                    }
                    else
                    {
                        activationProduct.SetDefaultValues();
                    }

                    // Initialize runs on every path, whether the data was loaded or defaulted, and
                    // before IsValid is checked below.
                    activationProduct.Initialize();

                    if (!activationProduct.IsValid)
                    {
                        // An invalid store is forced into an expired trial by starting it one day
                        // past the period. For example, with 30 trial days the start becomes 31
                        // days before now, in UTC.
                        activationProduct.TrialStartDate = DateTime.UtcNow.AddDays(-(trialPeriodDays + 1));
                    }

                    // Saving straight after loading writes back the defaults, the expired start
                    // date and any layout migration, so the file matches the returned object.
                    SaveXml(activationProduct);

                    return activationProduct;
                }
                catch (IOException ex)
                {
                    // Directory, file, security and platform failures are all rethrown as
                    // ActivationException with the same message naming the common data folder.
                    var message = string.Format("Write access to the shared application data folder ({0}) was denied.", CommonAppDataPath);
                    throw new ActivationException(message, ex);
                }
                catch (System.Security.SecurityException ex)
                {
                    var message = string.Format("Write access to the shared application data folder ({0}) was denied.", CommonAppDataPath);
                    throw new ActivationException(message, ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    var message = string.Format("Write access to the shared application data folder ({0}) was denied.", CommonAppDataPath);
                    throw new ActivationException(message, ex);
                }
                catch (PlatformNotSupportedException ex)
                {
                    var message = string.Format("Write access to the shared application data folder ({0}) was denied.", CommonAppDataPath);
                    throw new ActivationException(message, ex);
                }
            }
        }

        internal void SaveXml(ActivationProduct activationProduct)
        {
            // When called from LoadXml the thread already holds syncRoot. Monitor locks are
            // reentrant for the same thread, so the nested lock does not block.
            lock (syncRoot)
            {
                try
                {
                    // Waits up to five seconds for the cross-process mutex around the file. An
                    // AbandonedMutexException means a previous owner exited without releasing it,
                    // and the wait still takes ownership.
                    fileAccessMutex.WaitOne(5000);
                }
                catch (AbandonedMutexException)
                {
                    // this will unblock waiters
                }

                try
                {
                    if (File.Exists(ActivationFilePath))
                    {
                        // Clears the Hidden and System flags left by the previous save. Windows
                        // refuses to overwrite a hidden or system file with FileMode.Create.
                        File.SetAttributes(ActivationFilePath, FileAttributes.Normal);
                    }

                    // xmlDoc is null when LoadXml found no file. The new document gets an XML 1.0
                    // declaration before the root is added.
                    if (xmlDoc == null)
                    {
                        xmlDoc = new XmlDocument();
                        var declaration = xmlDoc.CreateXmlDeclaration("1.0", null, null);
                        xmlDoc.AppendChild(declaration);
                    }

                    // The root products element is looked up at document level and created when
                    // absent, so DocumentElement below refers to it.
                    XmlNode productListNode = xmlDoc.SelectSingleNode("products");
                    if (productListNode == null)
                    {
                        productListNode = xmlDoc.CreateElement("products");
                        // NB the compact framework 2.0 (or XMLDOM for Win CE) does not allow entities to be added toXmlElement decendents - hence append to XMLDoc
                        xmlDoc.AppendChild(productListNode);
                    }

                    XmlAttribute licensedIdAttribute;
                    XmlAttribute trialStartDateAttribute;
                    XmlAttribute dateLastRunAttribute;
                    XmlAttribute requestCodeAttribute;
                    XmlAttribute activationCodeAttribute;
                    XmlAttribute extensionCountAttribute;
                    XmlAttribute lastValidationDateAttribute;
                    XmlAttribute versionAttribute;
                    XmlNode identifiersNode;
                    XmlNode userLicensesNode;

                    var productPath = string.Format("product[@id='{0}']", productCode);
                    var productNode = xmlDoc.DocumentElement.SelectSingleNode(productPath);
                    // A new element gets every attribute and both child containers at once, so
                    // none of the assignments below sees null.
                    if (productNode == null)
                    {
                        productNode = xmlDoc.CreateElement("product");

                        licensedIdAttribute = xmlDoc.CreateAttribute("id");
                        productNode.Attributes.Append(licensedIdAttribute);

                        trialStartDateAttribute = xmlDoc.CreateAttribute("trialStartDate");
                        productNode.Attributes.Append(trialStartDateAttribute);

                        dateLastRunAttribute = xmlDoc.CreateAttribute("dateLastRun");
                        productNode.Attributes.Append(dateLastRunAttribute);

                        requestCodeAttribute = xmlDoc.CreateAttribute("requestCode");
                        productNode.Attributes.Append(requestCodeAttribute);

                        activationCodeAttribute = xmlDoc.CreateAttribute("activationCode");
                        productNode.Attributes.Append(activationCodeAttribute);

                        extensionCountAttribute = xmlDoc.CreateAttribute("extensionCount");
                        productNode.Attributes.Append(extensionCountAttribute);

                        lastValidationDateAttribute = xmlDoc.CreateAttribute("lastValidationDate");
                        productNode.Attributes.Append(lastValidationDateAttribute);

                        versionAttribute = xmlDoc.CreateAttribute("version");
                        productNode.Attributes.Append(versionAttribute);

                        productListNode.AppendChild(productNode);

                        identifiersNode = xmlDoc.CreateElement("identifiers");
                        userLicensesNode = xmlDoc.CreateElement("userLicenses");

                        productNode.AppendChild(identifiersNode);
                        productNode.AppendChild(userLicensesNode);
                    }
                    else
                    {
                        // For an existing element, id, trialStartDate and dateLastRun are taken as
                        // found. Each other attribute and container is added if absent, which
                        // migrates older elements.
                        licensedIdAttribute = productNode.Attributes["id"];
                        trialStartDateAttribute = productNode.Attributes["trialStartDate"];
                        dateLastRunAttribute = productNode.Attributes["dateLastRun"];
                        requestCodeAttribute = productNode.Attributes["requestCode"];
                        if (requestCodeAttribute == null)
                        {
                            requestCodeAttribute = xmlDoc.CreateAttribute("requestCode");
                            productNode.Attributes.Append(requestCodeAttribute);
                        }

                        activationCodeAttribute = productNode.Attributes["activationCode"];
                        if (activationCodeAttribute == null)
                        {
                            activationCodeAttribute = xmlDoc.CreateAttribute("activationCode");
                            productNode.Attributes.Append(activationCodeAttribute);
                        }

                        extensionCountAttribute = productNode.Attributes["extensionCount"];
                        if (extensionCountAttribute == null)
                        {
                            extensionCountAttribute = xmlDoc.CreateAttribute("extensionCount");
                            productNode.Attributes.Append(extensionCountAttribute);
                        }

                        // extensionCount replaces the legacy hasExtended flag, which LoadXml has
                        // already converted into a count.
                        var hasExtendedAttribute = productNode.Attributes["hasExtended"];
                        if (hasExtendedAttribute != null)
                        {
                            productNode.Attributes.Remove(hasExtendedAttribute);
                        }

                        lastValidationDateAttribute = productNode.Attributes["lastValidationDate"];
                        if (lastValidationDateAttribute == null)
                        {
                            lastValidationDateAttribute = xmlDoc.CreateAttribute("lastValidationDate");
                            productNode.Attributes.Append(lastValidationDateAttribute);
                        }

                        versionAttribute = productNode.Attributes["version"];
                        if (versionAttribute == null)
                        {
                            versionAttribute = xmlDoc.CreateAttribute("version");
                            productNode.Attributes.Append(versionAttribute);
                        }

                        identifiersNode = productNode.SelectSingleNode("identifiers");
                        if (identifiersNode == null)
                        {
                            identifiersNode = xmlDoc.CreateElement("identifiers");
                            productNode.AppendChild(identifiersNode);
                        }

                        userLicensesNode = productNode.SelectSingleNode("userLicenses");
                        if (userLicensesNode == null)
                        {
                            userLicensesNode = xmlDoc.CreateElement("userLicenses");
                            productNode.AppendChild(userLicensesNode);
                        }
                    }

                    // Upgrade runs before any value is written, so the dates below are encoded for
                    // whatever Version it leaves. That Version is written to the version attribute
                    // at the end, and LoadXml uses it to pick the decode format.
                    if (activationProduct.Version.Major < 5)
                    {
                        activationProduct.Upgrade();
                    }

                    // Every save rewrites all of this product's fields from the object, so values
                    // held only in the file are overwritten.
                    licensedIdAttribute.Value = productCode;
                    trialStartDateAttribute.Value = EncryptDate(activationProduct.TrialStartDate, activationProduct.Version);
                    dateLastRunAttribute.Value = EncryptDate(activationProduct.DateLastRun, activationProduct.Version);
                    if (activationProduct.RequestCode != null)
                    {
                        requestCodeAttribute.Value = EncryptionHelpers.Encrypt(activationProduct.RequestCode, encryptionKey);
                    }
                    else
                    {
                        // A null code leaves the attribute with no text, and LoadXml skips
                        // attributes whose value is empty.
                        requestCodeAttribute.Value = null;
                    }

                    if (activationProduct.ActivationCode != null)
                    {
                        activationCodeAttribute.Value = EncryptionHelpers.Encrypt(activationProduct.ActivationCode, encryptionKey);
                    }
                    else
                    {
                        activationCodeAttribute.Value = null;
                    }

                    extensionCountAttribute.Value = EncryptInt32(activationProduct.ExtensionCount);
                    // A null last validation date is stored as the encryption of an empty string,
                    // which DecryptDate turns back into null.
                    lastValidationDateAttribute.Value = EncryptDate(activationProduct.LastValidationDate, activationProduct.Version);

                    // The container is emptied and rebuilt, so identifiers removed from the object
                    // also disappear from the file.
                    identifiersNode.RemoveAll();
                    foreach (var identifier in activationProduct.Identifiers)
                    {
                        var identifierNode = xmlDoc.CreateElement("identifier");
                        identifierNode.InnerText = EncryptionHelpers.Encrypt(identifier, encryptionKey);
                        identifiersNode.AppendChild(identifierNode);
                    }

                    userLicensesNode.RemoveAll();
                    foreach (var userLicense in activationProduct.UserLicenses)
                    {
                        var userLicenseNode = xmlDoc.CreateElement("userLicense");

                        var licenseIdAttribute = xmlDoc.CreateAttribute("licenseId");
                        // The license id stays plain GUID text, which is the form LoadXml parses
                        // with new Guid.
                        licenseIdAttribute.Value = userLicense.LicenseId.ToString();
                        userLicenseNode.Attributes.Append(licenseIdAttribute);

                        var userCountAttribute = xmlDoc.CreateAttribute("userCount");
                        userCountAttribute.Value = EncryptInt32(userLicense.UserCount);
                        userLicenseNode.Attributes.Append(userCountAttribute);

                        var userLastValidationDateAttribute = xmlDoc.CreateAttribute("lastValidationDate");
                        userLastValidationDateAttribute.Value = EncryptDate(userLicense.LastValidationDate, activationProduct.Version);
                        userLicenseNode.Attributes.Append(userLastValidationDateAttribute);

                        userLicensesNode.AppendChild(userLicenseNode);
                    }

                    versionAttribute.Value = activationProduct.Version.ToString();

                    // FileMode.Create truncates or creates the file. The whole document is
                    // written, including the elements of other products.
                    using (var fileStream = new FileStream(ActivationFilePath, FileMode.Create))
                    {
                        xmlDoc.Save(fileStream);
                        fileStream.Close();
                    }

                    // The file is hidden and marked as a system file after each write. The next
                    // save clears these flags before overwriting.
                    File.SetAttributes(ActivationFilePath, FileAttributes.System | FileAttributes.Hidden);
                }
                catch (IOException ex)
                {
                    var message = string.Format("Write access to the shared application data folder ({0}) was denied.", CommonAppDataPath);
                    throw new ActivationException(message, ex);
                }
                catch (System.Security.SecurityException ex)
                {
                    var message = string.Format("Write access to the shared application data folder ({0}) was denied.", CommonAppDataPath);
                    throw new ActivationException(message, ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    var message = string.Format("Write access to the shared application data folder ({0}) was denied.", CommonAppDataPath);
                    throw new ActivationException(message, ex);
                }
                catch (XmlException ex)
                {
                    // An XmlException here is reported with the same access-denied message as the
                    // I/O failures.
                    var message = string.Format("Write access to the shared application data folder ({0}) was denied.", CommonAppDataPath);
                    throw new ActivationException(message, ex);
                }
                finally
                {
                    try
                    {
                        // ReleaseMutex throws ApplicationException when this thread does not own
                        // the mutex, for example after the five-second wait timed out. Catching it
                        // keeps the finally block from replacing the original exception.
                        fileAccessMutex.ReleaseMutex();
                    }
                    catch (ApplicationException)
                    {
                        // this will protect from not being able to release the mutex
                    }
                }
            }
        }

        /// <summary>
        /// Decrypts the text, then parses it by version. Version 5 and later expect an XmlConvert
        /// UTC string, and older versions use Convert.ToDateTime with the current culture. Empty
        /// text gives null, and malformed text throws FormatException, which LoadXml catches for
        /// each product date.
        /// </summary>
        private static DateTime? DecryptDate(string dateTimeString, Version version)
        {
            string dateString = EncryptionHelpers.Decrypt(dateTimeString, encryptionKey);
            if (!String.IsNullOrEmpty(dateString))
            {
                if (version.Major >= 5)
                {
                    return XmlConvert.ToDateTime(dateString, XmlDateTimeSerializationMode.Utc);
                }
                else
                {
                    return Convert.ToDateTime(dateString);
                }
            }

            return null;
        }

        /// <summary>
        /// The decrypted text is parsed with Convert.ToInt32. Non-numeric or out-of-range text
        /// throws FormatException or OverflowException to the caller.
        /// </summary>
        private static int DecryptInt32(string int32String)
        {
            string intString = EncryptionHelpers.Decrypt(int32String, encryptionKey);
            return Convert.ToInt32(intString);
        }

        /// <summary>
        /// Convert.ToBoolean accepts True or False in any letter case. Other text throws
        /// FormatException.
        /// </summary>
        private static bool DecryptBoolean(string booleanString)
        {
            string boolString = EncryptionHelpers.Decrypt(booleanString, encryptionKey);
            return Convert.ToBoolean(boolString);
        }

        /// <summary>
        /// Produces the text that DecryptDate expects for the same version. Below version 5 only
        /// the date is kept, in the current culture's short pattern, so the time of day is lost.
        /// </summary>
        private static string EncryptDate(DateTime dateTime, Version version)
        {
            string dateString;

            if (version.Major >= 5)
            {
                dateString = XmlConvert.ToString(dateTime, XmlDateTimeSerializationMode.Utc);
            }
            else
            {
                dateString = dateTime.ToShortDateString();
            }

            return EncryptionHelpers.Encrypt(dateString, encryptionKey);
        }

        /// <summary>
        /// Nullable variant: a value is encoded like the overload above, and null becomes the
        /// encryption of an empty string, which reads back as null.
        /// </summary>
        private static string EncryptDate(DateTime? dateTime, Version version)
        {
            if (dateTime.HasValue)
            {
                string dateString;

                if (version.Major >= 5)
                {
                    dateString = XmlConvert.ToString(dateTime.Value, XmlDateTimeSerializationMode.Utc);
                }
                else
                {
                    dateString = dateTime.Value.ToShortDateString();
                }

                return EncryptionHelpers.Encrypt(dateString, encryptionKey);
            }
            else
            {
                return EncryptionHelpers.Encrypt(String.Empty, encryptionKey);
            }
        }

        private static string EncryptInt32(int int32)
        {
            // XmlConvert writes the integer in culture-invariant form before encryption.
            string intString = XmlConvert.ToString(int32);
            return EncryptionHelpers.Encrypt(intString, encryptionKey);
        }

        public void Dispose()
        {
            // Closes this process's handle to the mutex. The named mutex stays alive while other
            // processes hold handles.
            fileAccessMutex.Dispose();
        }

        private string CommonAppDataPath
        {
            get
            {
                // Resolved once and cached. It is also used in the error messages.
                if (commonAppDataPath == null)
                {
                    commonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                }

                return commonAppDataPath;
            }
        }

        private string VendorDataPath
        {
            get
            {
                if (vendorDataPath == null)
                {
                    // Vendor subfolder of the common data folder. LoadXml creates it if it is
                    // missing.
                    vendorDataPath = Path.Combine(CommonAppDataPath, "Example Vendor");
                }

                return vendorDataPath;
            }
        }

        private string ActivationFilePath
        {
            get
            {
                if (activationFilePath == null)
                {
                    // Every store in every process resolves the same file, so all products share
                    // one XML document.
                    activationFilePath = Path.Combine(VendorDataPath, activationFileName);
                }

                return activationFilePath;
            }
        }

        /// <summary>
        /// The Global prefix puts the mutex in the machine-wide namespace, so processes in
        /// different sessions share it.
        /// </summary>
        private const string GlobalMutexAccessName = "Global\\TELTANORActivation";
        private const string activationFileName = "Activation.xml";

        [NonSerialized]
        private readonly object syncRoot = new object();

        private readonly string productCode;
        private readonly string productName;
        private readonly int trialPeriodDays;
        private readonly ActivationService activationService;
        /// <summary>
        /// Shared between LoadXml and SaveXml. It is null until a load succeeds in reading a file
        /// or a save creates a new document.
        /// </summary>
        private XmlDocument xmlDoc;
        private readonly Mutex fileAccessMutex;
        private string commonAppDataPath;
        private string vendorDataPath;
        private string activationFilePath;
        /// <summary>
        /// One key for every encrypted attribute and element. Values already in files were written
        /// with it and can only be read back with it.
        /// </summary>
        private static readonly byte[] encryptionKey = { 0x3B, 0x05, 0x07, 0x34, 0xB6, 0x17, 0x82, 0x5E };
    }
}
