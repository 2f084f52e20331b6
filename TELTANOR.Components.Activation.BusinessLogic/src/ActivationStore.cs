/*
 * Keeps each product's activation state in one XML file in the shared application data folder,
 * where every product has its own product element keyed by id. LoadXml builds an ActivationProduct
 * from that element. Stored content that is missing, cannot be decrypted or is badly formatted
 * clears IsValid instead of aborting the load. LoadXml then initializes the product and writes it
 * straight back through SaveXml. SaveXml edits the XmlDocument that LoadXml cached, so the product
 * element is updated in place. A monitor lock serializes both methods within the process, and
 * SaveXml also takes a named global mutex around the write. Stored values are encrypted as strings
 * with a fixed key through EncryptionHelpers.
 */
namespace TELTANOR.Components.Activation.BusinessLogic
{
  using System;
  using System.IO;
  using System.Security.AccessControl;
  using System.Security.Cryptography;
  using System.Security.Principal;
  using System.Threading;
  using System.Xml;
  using Encryption = TELTANOR.Components.Activation.BusinessLogic.EncryptionHelpers;

  /// <summary>
  /// Owns a named mutex handle, so callers must Dispose it; the lock, the cached paths and the
  /// cached document all belong to the instance.
  /// </summary>
  internal sealed class ActivationStore : IDisposable
  {
    #region FieldsCtorsAndFinalizer
    // DES refuses weak keys such as all zeros, so the key must not be one.
    private static readonly byte[] encryptionKey = new byte[] { 0x08, 0x4b, 0xc7, 0xF2, 0x29, 0xa5, 0x57, 0xfe };

    /// <summary>
    /// Guards LoadXml and SaveXml within this instance. LoadXml calls SaveXml while already holding
    /// it, which works because a monitor lock can be re-entered on the same thread.
    /// </summary>
    [NonSerialized]
    private readonly object syncRoot = new object();

    /// <summary>
    /// Selects which product element this store reads and updates; SaveXml also writes it into the
    /// id attribute.
    /// </summary>
    private readonly string productID;
    private readonly string productName;
    /// <summary>
    /// Handed to every ActivationProduct and UserLicence that LoadXml creates.
    /// </summary>
    private readonly ActivationService activationService;

    // The backing XML document.
    private XmlDocument xmlDoc;
    /// <summary>
    /// Named in the Global namespace so processes in every session share one mutex; SaveXml waits
    /// on it around the file write.
    /// </summary>
    private readonly Mutex fileAccessMutex;

    /// <summary>
    /// These three paths are filled lazily by the properties below; null means not computed yet.
    /// </summary>
    private string commonAppDataPath;
    private string fenriZaPath;
    private string activationFilePath;

    /// <summary>
    /// Only stores the arguments and opens the mutex; no file is touched until LoadXml or SaveXml.
    /// </summary>
    internal ActivationStore(string productID, string productName, ActivationService activationService)
    {
      this.productID = productID;
      this.productName = productName;
      this.activationService = activationService;

      //Create a security identifier that represents everyone's account.
      var securityIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
      // Create a MuxtexSecurity object and specify who gets what access.
      var mutexSecurity = new MutexSecurity();
      // The world SID gets full control, so a process running under any account can open and wait
      // on the mutex, not only the account that created it.
      mutexSecurity.AddAccessRule(new MutexAccessRule(securityIdentifier, MutexRights.FullControl, AccessControlType.Allow));

      bool mutexCreatedNew;
      // initiallyOwned is false, so constructing it never takes ownership; if another process
      // already created the name, this opens the same mutex, and the created-new flag is not used.
      this.fileAccessMutex = new Mutex(false, "Global\\TELTANORActivation", out mutexCreatedNew, mutexSecurity);
    }
    #endregion FieldsCtorsAndFinalizer

    #region Properties

    /// <summary>
    /// Resolved once per instance; the error messages thrown by LoadXml and SaveXml also use it.
    /// </summary>
    private string CommonAppDataPath
    {
      get
      {
        if (this.commonAppDataPath == null)
        {
          // Retrieve the application data path that is shared between all users.
          this.commonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        return this.commonAppDataPath;
      }
    }

    private string FenriZaPath
    {
      get
      {
        if (this.fenriZaPath == null)
        {
          // Vendor subfolder of the shared data folder; LoadXml creates it when it does not exist.
          this.fenriZaPath = Path.Combine(this.CommonAppDataPath, "Brightline Labs");
        }

        return this.fenriZaPath;
      }
    }

    private string ActivationFilePath
    {
      get
      {
        if (this.activationFilePath == null)
        {
          // One file is shared by all products that use this store; they are told apart only by
          // the product id inside it.
          this.activationFilePath = Path.Combine(this.FenriZaPath, "Activation.xml");
        }

        return this.activationFilePath;
      }
    }

    #endregion Properties

    #region Load
    /// <summary>
    /// On the normal path this returns a product that has been initialized and saved. Content
    /// problems such as malformed XML, cryptographic failures and some date format errors clear
    /// IsValid instead of throwing. IO, security, access and platform errors are wrapped in
    /// ActivationException.
    /// </summary>
    public ActivationProduct LoadXml()
    {
      // Acquire monitor lock to prevent other threads from reading and writing while we ready the XML file.
      lock (this.syncRoot)
      {
        // Created before any branch runs, so every path below fills in and returns the same
        // object.
        ActivationProduct activationProduct = new ActivationProduct(this.productID, this.productName, this.activationService);

        try
        {
          if (!Directory.Exists(FenriZaPath))
          {
            // Creating the folder here lets the SaveXml call at the end write the file on first
            // run.
            Directory.CreateDirectory(FenriZaPath);
          }
          if (File.Exists(this.ActivationFilePath))
          {
            try
            {
              // Replaces any document from an earlier load; SaveXml later edits this same
              // instance, which keeps other products' elements in the file.
              this.xmlDoc = new XmlDocument();
              // A null resolver stops Load from fetching external DTDs or entities that the file
              // refers to.
              this.xmlDoc.XmlResolver = null;
              this.xmlDoc.Load(this.ActivationFilePath);

              string filterExpression = string.Format("product[@id='{0}']", this.productID);
              XmlNode productNode = this.xmlDoc.DocumentElement.SelectSingleNode(filterExpression);

              // The file exists but has no element for this product, for example because only
              // other products were written to it; defaults are used, and SaveXml appends a new
              // element.
              if (productNode == null)
              {
                activationProduct.SetDefaultValues();
              }
              else
              {
                // Marks that stored state was found for this product.
                activationProduct.IsNew = false;

                try
                {
                  if (productNode.Attributes["version"] != null)
                  {
                    XmlAttribute versionAttribute = productNode.Attributes["version"];
                    if (versionAttribute != null && !string.IsNullOrEmpty(versionAttribute.Value))
                    {
                      // For example, the text "5.0" gives Major 5, so the product takes the v5
                      // branch below.
                      activationProduct.Version = new Version(versionAttribute.Value);
                    }
                  }
                  else
                  {
                    // There is no version attribute in the xml node so must be v4.0.
                    activationProduct.Version = new Version(4, 0);
                  }

                  // Version 5 and later store extensionCount, requestCode, lastValidationDate,
                  // identifiers and userLicences. Older elements have only hasExtended, which the
                  // else branch maps to a count of 1 or 0.
                  if (activationProduct.Version.Major >= 5)
                  {
                    // Extension Count
                    XmlAttribute extensionCountAttribute = productNode.Attributes["extensionCount"];
                    if (extensionCountAttribute != null && !string.IsNullOrEmpty(extensionCountAttribute.Value))
                    {
                      activationProduct.ExtensionCount = DecryptInt32(extensionCountAttribute.Value);
                    }

                    // Request Code
                    XmlAttribute requestCodeAttribute = productNode.Attributes["requestCode"];
                    if (requestCodeAttribute != null && !string.IsNullOrEmpty(requestCodeAttribute.Value))
                    {
                      activationProduct.RequestCode = Encryption.Decrypt(requestCodeAttribute.Value, encryptionKey);
                    }

                    // Last Validation Date
                    XmlAttribute lastValidationDateAttribute = productNode.Attributes["lastValidationDate"];
                    if (lastValidationDateAttribute != null && !string.IsNullOrEmpty(lastValidationDateAttribute.Value))
                    {
                      try
                      {
                        // A decrypted value that is not a valid date marks the product invalid,
                        // but loading continues with the remaining attributes.
                        activationProduct.LastValidationDate = DecryptDate(lastValidationDateAttribute.Value);
                      }
                      catch (FormatException)
                      {
                        activationProduct.IsValid = false;
                      }
                    }

                    // Identifiers
                    XmlNodeList identifierNodeList = productNode.SelectNodes("identifiers/identifier");
                    if (identifierNodeList != null && identifierNodeList.Count > 0)
                    {
                      foreach (XmlNode identifierNode in identifierNodeList)
                      {
                        if (identifierNode.NodeType == XmlNodeType.Element)
                        {
                          // Each identifier is stored as its own encrypted text, and file order
                          // becomes the order of Identifiers.
                          string decryptedTrialExtensionIdentifier = Encryption.Decrypt(identifierNode.InnerText, encryptionKey);
                          activationProduct.Identifiers.Add(decryptedTrialExtensionIdentifier);
                        }
                      }
                    }

                    // UserLicences
                    XmlNodeList userLicenceNodeList = productNode.SelectNodes("userLicences/userLicence");
                    if (userLicenceNodeList != null && userLicenceNodeList.Count > 0)
                    {
                      foreach (XmlNode userLicenceNode in userLicenceNodeList)
                      {
                        if (userLicenceNode.NodeType == XmlNodeType.Element)
                        {

                          UserLicence userLicence = new UserLicence(this.activationService);

                          // LicenceCode

                          XmlAttribute encytpedLicenceCodeAttribute = userLicenceNode.Attributes["licenceCode"];
                          if (encytpedLicenceCodeAttribute != null && !string.IsNullOrEmpty(encytpedLicenceCodeAttribute.Value))
                          {
                            // The licence code is copied exactly as stored, without decryption,
                            // unlike the other licence attributes; SaveXml writes it back the same
                            // way.
                            userLicence.LicenceCode = encytpedLicenceCodeAttribute.Value;
                          }

                          // UserCount
                          XmlAttribute encryptedlUserCountAttribute = userLicenceNode.Attributes["userCount"];
                          if (encryptedlUserCountAttribute != null && !string.IsNullOrEmpty(encryptedlUserCountAttribute.Value))
                          {
                            userLicence.UserCount = DecryptInt32(encryptedlUserCountAttribute.Value);
                          }

                          // Last Validation Date
                          XmlAttribute lastValidationDateEncryptedAttribute = userLicenceNode.Attributes["lastValidationDate"];
                          if (lastValidationDateEncryptedAttribute != null && !string.IsNullOrEmpty(lastValidationDateEncryptedAttribute.Value))
                          {
                            // Becomes null when the attribute decrypts to empty text, as
                            // DecryptDate shows.
                            userLicence.LastValidationDate = DecryptDate(lastValidationDateEncryptedAttribute.Value);
                          }

                          activationProduct.UserLicences.Add(userLicence);
                        }
                      }
                    }
                  }
                  else
                  {
                    // HasExtended
                    XmlAttribute xmlAttribute = productNode.Attributes["hasExtended"];
                    if (xmlAttribute != null && !string.IsNullOrEmpty(xmlAttribute.Value))
                    {
                      // For example, decrypted text "True" sets ExtensionCount to 1 and "False"
                      // sets it to 0.
                      bool hasExtended = DecryptBoolean(xmlAttribute.Value);
                      if (hasExtended)
                      {
                        activationProduct.ExtensionCount = 1;
                      }
                      else
                      {
                        activationProduct.ExtensionCount = 0;
                      }
                    }
                  }

                  // Activation Code
                  XmlAttribute activationCodeAttribute = productNode.Attributes["activationCode"];
                  if (activationCodeAttribute != null && !string.IsNullOrEmpty(activationCodeAttribute.Value))
                  {
                    activationProduct.ActivationCode = Encryption.Decrypt(activationCodeAttribute.Value, encryptionKey);
                  }

                  // Start Date
                  XmlAttribute startDateAttribute = productNode.Attributes["trialStartDate"];
                  // trialStartDate is required: if it is absent or empty, the product is invalid.
                  if (startDateAttribute == null || string.IsNullOrEmpty(startDateAttribute.Value))
                  {
                    activationProduct.IsValid = false;
                  }
                  else
                  {
                    try
                    {
                      // If the attribute decrypts to empty text, DecryptDate returns null, and
                      // reading .Value then throws InvalidOperationException out of LoadXml.
                      activationProduct.TrialStartDate = DecryptDate(startDateAttribute.Value).Value;
                    }
                    catch (FormatException)
                    {
                      activationProduct.IsValid = false;
                    }
                  }

                  // Last Date Run
                  XmlAttribute lastDateRunAttribute = productNode.Attributes["dateLastRun"];
                  if (lastDateRunAttribute == null || string.IsNullOrEmpty(lastDateRunAttribute.Value))
                  {
                    activationProduct.IsValid = false;
                  }
                  else
                  {
                    try
                    {
                      activationProduct.DateLastRun = DecryptDate(lastDateRunAttribute.Value).Value;

                      // The limit is today's UTC midnight plus one hour. A stored value of 01:30
                      // today, or any time on a later day, marks the product invalid; 00:30 today
                      // passes.
                      if (activationProduct.DateLastRun > DateTime.UtcNow.Date.AddHours(1))
                      {
                        activationProduct.IsValid = false;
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
              // The product is still initialized and saved below, even though the file could not
              // be parsed.
              activationProduct.IsValid = false;
            }
          }
          else
          {
            activationProduct.SetDefaultValues();
          }

          // Runs before SaveXml, so whatever Initialize sets is what gets persisted.
          activationProduct.Initialize();

          // Writing back on every load persists the defaults for a new product and upgrades older
          // elements to the current layout.
          this.SaveXml(activationProduct);

          return activationProduct;
        }
        catch (IOException ioException)
        {
          // Every failure kind below is wrapped with the same message, which names the shared
          // folder.
          string message = string.Format("Write access to the shared application data folder ({0}) was denied.", this.CommonAppDataPath);
          throw new ActivationException(message, ioException);
        }
        catch (System.Security.SecurityException securityException)
        {
          string message = string.Format("Write access to the shared application data folder ({0}) was denied.", this.CommonAppDataPath);
          throw new ActivationException(message, securityException);
        }
        catch (UnauthorizedAccessException authorizationException)
        {
          string message = string.Format("Write access to the shared application data folder ({0}) was denied.", this.CommonAppDataPath);
          throw new ActivationException(message, authorizationException);
        }
        catch (PlatformNotSupportedException platformException)
        {
          string message = string.Format("Write access to the shared application data folder ({0}) was denied.", this.CommonAppDataPath);
          throw new ActivationException(message, platformException);
        }
      }
    }

    #endregion Load

    #region Save
    /// <summary>
    /// Uses the document cached by LoadXml when there is one, so other products' elements survive.
    /// Without a prior load, it starts a new document, and saving that replaces the file.
    /// </summary>
    internal void SaveXml(ActivationProduct activationProduct)
    {
      // Acquire monitor lock to prevent other threads from reading and writing while we ready the XML file.
      lock (this.syncRoot)
      {
        try
        {
          // Waits up to 5000 ms for other processes. If a process exited while holding the mutex,
          // the wait throws AbandonedMutexException, but ownership still passes to this thread, so
          // the save simply continues.
          this.fileAccessMutex.WaitOne(5000);
        }
        catch (AbandonedMutexException)
        {
          // Just ignore.
          // http://msdn.microsoft.com/en-us/library/w1tezhak.aspx
        }

        try
        {
          // Make file accessible in case it exits.
          if (File.Exists(this.ActivationFilePath))
          {
            // Clears the Hidden and System attributes set at the end of the previous save. Opening
            // a hidden file with FileMode.Create fails with UnauthorizedAccessException.
            File.SetAttributes(this.ActivationFilePath, FileAttributes.Normal);
          }

          if (this.xmlDoc == null)
          {
            // A fresh document starts with an XML 1.0 declaration so the saved file has one.
            this.xmlDoc = new XmlDocument();

            var xmlDeclaration = this.xmlDoc.CreateXmlDeclaration("1.0", null, null);
            this.xmlDoc.AppendChild(xmlDeclaration);
          }

          XmlNode rootProductsNode = this.xmlDoc.SelectSingleNode("products");
          // products is looked up as a child of the document; when it is missing, the new element
          // becomes the document's root.
          if (rootProductsNode == null)
          {
            rootProductsNode = this.xmlDoc.CreateElement("products");
            this.xmlDoc.AppendChild(rootProductsNode);
          }

          string filterExpression = string.Format("product[@id='{0}']", this.productID);
          // Resolves against DocumentElement, which is the products element found or created just
          // above.
          XmlNode productNode = this.xmlDoc.DocumentElement.SelectSingleNode(filterExpression);

          XmlAttribute idAttribute;
          XmlAttribute startDateAttribute;
          XmlAttribute lastDateRunAttribute;
          XmlAttribute requestCodeAttribute;
          XmlAttribute activationCodeAttribute;
          XmlAttribute extensionCountAttribute;
          XmlAttribute lastValidationDateAttribute;
          XmlAttribute versionCodeAttribute;
          XmlNode identifiersNodes;
          XmlNode userLicencesNode;

          if (productNode == null)
          {
            // A new product element gets every attribute, then is attached to products, then gets
            // empty identifiers and userLicences containers.
            productNode = this.xmlDoc.CreateElement("product");

            idAttribute = this.xmlDoc.CreateAttribute("id");
            productNode.Attributes.Append(idAttribute);

            startDateAttribute = this.xmlDoc.CreateAttribute("trialStartDate");
            productNode.Attributes.Append(startDateAttribute);

            lastDateRunAttribute = this.xmlDoc.CreateAttribute("dateLastRun");
            productNode.Attributes.Append(lastDateRunAttribute);

            requestCodeAttribute = this.xmlDoc.CreateAttribute("requestCode");
            productNode.Attributes.Append(requestCodeAttribute);

            activationCodeAttribute = this.xmlDoc.CreateAttribute("activationCode");
            productNode.Attributes.Append(activationCodeAttribute);

            extensionCountAttribute = this.xmlDoc.CreateAttribute("extensionCount");
            productNode.Attributes.Append(extensionCountAttribute);

            lastValidationDateAttribute = this.xmlDoc.CreateAttribute("lastValidationDate");
            productNode.Attributes.Append(lastValidationDateAttribute);

            versionCodeAttribute = this.xmlDoc.CreateAttribute("version");
            productNode.Attributes.Append(versionCodeAttribute);

            rootProductsNode.AppendChild(productNode);

            identifiersNodes = this.xmlDoc.CreateElement("identifiers");
            userLicencesNode = this.xmlDoc.CreateElement("userLicences");

            productNode.AppendChild(identifiersNodes);
            productNode.AppendChild(userLicencesNode);
          }
          else
          {
            // For an existing element, id, trialStartDate and dateLastRun are taken as found. The
            // other attributes and the two containers are added only when absent.
            idAttribute = productNode.Attributes["id"];
            startDateAttribute = productNode.Attributes["trialStartDate"];
            lastDateRunAttribute = productNode.Attributes["dateLastRun"];
            requestCodeAttribute = productNode.Attributes["requestCode"];
            if (requestCodeAttribute == null)
            {
              requestCodeAttribute = this.xmlDoc.CreateAttribute("requestCode");
              productNode.Attributes.Append(requestCodeAttribute);
            }
            activationCodeAttribute = productNode.Attributes["activationCode"];
            if (activationCodeAttribute == null)
            {
              activationCodeAttribute = this.xmlDoc.CreateAttribute("activationCode");
              productNode.Attributes.Append(activationCodeAttribute);
            }
            extensionCountAttribute = productNode.Attributes["extensionCount"];
            if (extensionCountAttribute == null)
            {
              extensionCountAttribute = this.xmlDoc.CreateAttribute("extensionCount");
              productNode.Attributes.Append(extensionCountAttribute);
            }
            XmlAttribute hasExtendedAttribute = productNode.Attributes["hasExtended"];
            if (hasExtendedAttribute != null)
            {
              // The old hasExtended attribute is dropped; its meaning is now carried by
              // extensionCount.
              productNode.Attributes.Remove(hasExtendedAttribute);
            }
            lastValidationDateAttribute = productNode.Attributes["lastValidationDate"];
            if (lastValidationDateAttribute == null)
            {
              lastValidationDateAttribute = this.xmlDoc.CreateAttribute("lastValidationDate");
              productNode.Attributes.Append(lastValidationDateAttribute);
            }

            versionCodeAttribute = productNode.Attributes["version"];
            if (versionCodeAttribute == null)
            {
              versionCodeAttribute = this.xmlDoc.CreateAttribute("version");
              productNode.Attributes.Append(versionCodeAttribute);
            }
            
            identifiersNodes = productNode.SelectSingleNode("identifiers");
            if (identifiersNodes == null)
            {
              identifiersNodes = this.xmlDoc.CreateElement("identifiers");
              productNode.AppendChild(identifiersNodes);
            }

            userLicencesNode = productNode.SelectSingleNode("userLicences");
            if (userLicencesNode == null)
            {
              userLicencesNode = this.xmlDoc.CreateElement("userLicences");
              productNode.AppendChild(userLicencesNode);
            }
          }

          // Migrate to v5.0
          if (activationProduct.Version.Major < 5)
          {
            // Products read from pre-5 elements, including unversioned ones loaded as 4.0, are
            // upgraded before any value below is written.
            activationProduct.Upgrade();
          }

          // Every attribute value is rewritten on each save, whether or not it changed.
          idAttribute.Value = this.productID;
          startDateAttribute.Value = EncryptDate(activationProduct.TrialStartDate);
          lastDateRunAttribute.Value = EncryptDate(activationProduct.DateLastRun);

          if (activationProduct.RequestCode != null)
          {
            requestCodeAttribute.Value = Encryption.Encrypt(activationProduct.RequestCode, encryptionKey);
          }
          else
          {
            // A null value leaves the attribute present but empty, and LoadXml's IsNullOrEmpty
            // check treats that as absent.
            requestCodeAttribute.Value = null;
          }

          if (activationProduct.ActivationCode != null)
          {
            activationCodeAttribute.Value = Encryption.Encrypt(activationProduct.ActivationCode, encryptionKey);
          }
          else
          {
            activationCodeAttribute.Value = null;
          }

          extensionCountAttribute.Value = EncryptInt32(activationProduct.ExtensionCount);
          // A null LastValidationDate is stored as the encryption of an empty string, which
          // DecryptDate turns back into null.
          lastValidationDateAttribute.Value = EncryptDate(activationProduct.LastValidationDate);

          // Identifiers

          identifiersNodes.RemoveAll();

          // The containers are emptied just before this and rebuilt from the product's lists, so
          // the file mirrors them exactly and earlier saves leave no duplicates.
          foreach (string identifier in activationProduct.Identifiers)
          {
            XmlElement identifierNode = this.xmlDoc.CreateElement("identifier");

            // Encypt the individual licence keys to prevent changing users.            
            identifierNode.InnerText = Encryption.Encrypt(identifier, encryptionKey);

            identifiersNodes.AppendChild(identifierNode);
          }

          // User Licences

          userLicencesNode.RemoveAll();

          foreach (UserLicence userLicence in activationProduct.UserLicences)
          {
            XmlElement userLicenceNode = this.xmlDoc.CreateElement("userLicence");

            // LicenceCode
            XmlAttribute encytpedLicenceCodeAttribute = this.xmlDoc.CreateAttribute("licenceCode");

            // Stored without encryption, matching how LoadXml reads it back.
            encytpedLicenceCodeAttribute.Value = userLicence.LicenceCode;

            userLicenceNode.Attributes.Append(encytpedLicenceCodeAttribute);

            // UserCount
            XmlAttribute encryptedUserCountAttribute = this.xmlDoc.CreateAttribute("userCount");
            encryptedUserCountAttribute.Value = EncryptInt32(userLicence.UserCount);

            userLicenceNode.Attributes.Append(encryptedUserCountAttribute);

            // Last Validation Date
            XmlAttribute lastValidationDateEncryptedAttribute = this.xmlDoc.CreateAttribute("lastValidationDate");
            lastValidationDateEncryptedAttribute.Value = EncryptDate(userLicence.LastValidationDate);

            userLicenceNode.Attributes.Append(lastValidationDateEncryptedAttribute);

            userLicencesNode.AppendChild(userLicenceNode);
          }

          // Version

          versionCodeAttribute.Value = activationProduct.Version.ToString();

          // We want the file to be overwritten (rather than appended to) if it already exists.
          FileStream fileStream = new FileStream(this.ActivationFilePath, System.IO.FileMode.Create);
          // FileMode.Create truncates an existing file, so a shorter document leaves no stale
          // tail. After the save, the file is marked Hidden and System again.
          try
          {
            // Save the xml file.
            xmlDoc.Save(fileStream);
            fileStream.Close();
          }
          finally
          {
            if (fileStream != null)
            {
              fileStream.Dispose();
            }
          }

          // Hide and protect the file.
          File.SetAttributes(this.ActivationFilePath, FileAttributes.Hidden | FileAttributes.System);
        }
        catch (IOException ioException)
        {
          string message = string.Format("Write access to the shared application data folder ({0}) was denied.", this.CommonAppDataPath);
          throw new ActivationException(message, ioException);
        }
        catch (System.Security.SecurityException securityException)
        {
          string message = string.Format("Write access to the shared application data folder ({0}) was denied.", this.CommonAppDataPath);
          throw new ActivationException(message, securityException);
        }
        catch (UnauthorizedAccessException authorizationException)
        {
          string message = string.Format("Write access to the shared application data folder ({0}) was denied.", this.CommonAppDataPath);
          throw new ActivationException(message, authorizationException);
        }
        catch (XmlException xmlException)
        {
          // An XmlException here gets the same access-denied message as the IO failures.
          string message = string.Format("Write access to the shared application data folder ({0}) was denied.", this.CommonAppDataPath);
          throw new ActivationException(message, xmlException);
        }
        finally
        {
          try
          {
            // ReleaseMutex throws ApplicationException when this thread does not own the mutex,
            // for example after the wait timed out. That exception is ignored so the outcome of
            // the save stands.
            this.fileAccessMutex.ReleaseMutex();
          }
          catch (ApplicationException)
          {
            // Just ignore.
            // http://msdn.microsoft.com/en-us/library/965s4dfx.aspx
          }
        }
      }
    }

    #endregion Save

    #region Encryption/Decryption

    /// <summary>
    /// Returns null for empty decrypted text, which is the form the nullable EncryptDate writes for
    /// "no value". Otherwise it parses XML date-time text as UTC, and XmlConvert throws
    /// FormatException for text that is not a valid date.
    /// </summary>
    private static DateTime? DecryptDate(string dateTimeString)
    {
      string decryptedDate = Encryption.Decrypt(dateTimeString, encryptionKey);
      if (!string.IsNullOrEmpty(decryptedDate))
      {
        return XmlConvert.ToDateTime(decryptedDate, XmlDateTimeSerializationMode.Utc);
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Decrypts, then parses; for example "3" gives 3. Text that is not a number throws
    /// FormatException.
    /// </summary>
    private static int DecryptInt32(string int32String)
    {
      string decrypteInt32 = Encryption.Decrypt(int32String, encryptionKey);
      return Convert.ToInt32(decrypteInt32);
    }

    /// <summary>
    /// Convert.ToBoolean accepts "True" or "False" in any letter case and throws FormatException
    /// for other text.
    /// </summary>
    private static bool DecryptBoolean(string booleanString)
    {
      string decryptBoolean = Encryption.Decrypt(booleanString, encryptionKey);
      return Convert.ToBoolean(decryptBoolean);
    }

    private static string EncryptDate(DateTime dateTime)
    {
      // Formats in XML date-time form with Utc mode, the same mode DecryptDate parses with.
      string dateTimeString = XmlConvert.ToString(dateTime, XmlDateTimeSerializationMode.Utc);
      return Encryption.Encrypt(dateTimeString, encryptionKey);
    }

    private static string EncryptDate(DateTime? dateTime)
    {
      if (dateTime.HasValue)
      {
        string dateTimeString = XmlConvert.ToString(dateTime.Value, XmlDateTimeSerializationMode.Utc);
        return Encryption.Encrypt(dateTimeString, encryptionKey);
      }
      else
      {
        // Encrypting the empty string rather than writing nothing keeps the attribute's form the
        // same as for a real date.
        return Encryption.Encrypt(string.Empty, encryptionKey);
      }
    }

    private static string EncryptInt32(int int32)
    {
      // XmlConvert gives culture-invariant digits; for example 2 becomes "2", which DecryptInt32
      // reads back.
      string int32String = XmlConvert.ToString(int32);
      return Encryption.Encrypt(int32String, encryptionKey);
    }

    #endregion Encryption/Decryption

    #region Dispose
    public void Dispose()
    {
      // Releases only the mutex handle; the cached document is left for the garbage collector.
      this.fileAccessMutex.Dispose();
    }
    #endregion Dispose
  }
}
