/*
 * Derives licensing codes for a product from a system identifier. RequestCode encrypts the system
 * ID with Rijndael, keyed by the product name, and turns the cipher bytes into a dashed code built
 * from productID and digits. ActivationCode and TrialExtendCode reuse the request code's digit
 * blocks, mix them arithmetically, encrypt the result and keep the leading digits in the same
 * dashed layout. Each code is built once and cached, and changing ExtensionCount clears only the
 * cached trial extend code. The two challenge properties hash the request and activation codes
 * with SHA-1, joined in opposite orders.
 */
namespace TELTANOR.Components.Activation.BusinessLogic
{
  using System;
  using System.Linq;
  using System.Text;
  using System.Security.Cryptography;
  using System.IO;

  public class CodeGenerator
  {
    /// <summary>
    /// The same IV is used for every encryption here, so equal input and key always give equal
    /// output, which keeps every derived code reproducible.
    /// </summary>
    private static readonly byte[] iv = { 21, 210, 43, 56, 44, 78, 33, 90, 105, 94, 87, 13, 103, 23, 38, 194 };

    private readonly string productID;
    private readonly string productName;
    private readonly string systemID;

    private byte[] encryptionKey;
    private int extensionCount;
    private string requestCode;
    private string activationCode;
    private string trialExtendCode;

    public CodeGenerator(string productID, string productName, int extensionCount, string requestCode, string systemID)
    {
      this.productID = productID;
      this.productName = productName;
      this.extensionCount = extensionCount;
      this.requestCode = requestCode;
      this.systemID = systemID;
    }

    #region Properties

    /// <summary>
    /// The product name is cut or space-padded to 16 characters; for example, a 10-character name
    /// gets six spaces and a 20-character name is cut to 16. UTF-8 then gives 16 bytes, a 128-bit
    /// key, only when those characters are ASCII.
    /// </summary>
    private byte[] EncryptionKey
    {
      get
      {
        if (encryptionKey == null)
        {
          string encryptionKeyString;
          if (productName.Length > 16)
          {
            encryptionKeyString = productName.Substring(0, 16);
          }
          else if (productName.Length < 16)
          {
            encryptionKeyString = productName.PadRight(16, ' ');
          }
          else
          {
            encryptionKeyString = productName;
          }

          encryptionKey = Encoding.UTF8.GetBytes(encryptionKeyString);

        }

        return encryptionKey;
      }
    }

    public int ExtensionCount
    {
      get
      {
        return extensionCount;
      }
      internal set
      {
        if (extensionCount != value)
        {
          // We need to clear the trialExtendCode as it is dependant on the extensionCount.
          extensionCount = value;
          trialExtendCode = null;
        }
      }
    }

    public string RequestCode
    {
      get
      {
        // Starts with productID and a dash, then appends decimal character codes. The body is
        // forced to 26 characters, and dashes are inserted at offsets 11, 17 and 23. With a
        // five-character productID the result is five blocks of five characters, 29 in all.
        if (requestCode == null)
        {
          // Build the request code string builder.
          StringBuilder requestCodeSb = new StringBuilder(29);
          requestCodeSb.Append(productID);
          requestCodeSb.Append("-");

          byte[] temp = Encoding.Default.GetBytes(systemID);

          // Encrypt the system id.
          Rijndael rijndael = Rijndael.Create(); 
          ICryptoTransform cryptoTransform = rijndael.CreateEncryptor(EncryptionKey, iv);
          MemoryStream memoryStream = new MemoryStream();
          CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
          cryptoStream.Write(temp, 0, temp.Length);
          cryptoStream.FlushFinalBlock();
          byte[] encryptedSystemIDArray = memoryStream.ToArray();

          // Get the encrypted systemID as string
          string systemIdEncryptedStr = Encoding.Default.GetString(encryptedSystemIDArray);

          // Create the unique bit for the request code.
          int numberOfLoopsRequired;
          // Up to 22 characters are all used; 23 or more are cut to the first 20. Each character
          // adds its numeric code in decimal; for example, code 201 appends "201".
          if (systemIdEncryptedStr.Length < 23)
          {
            numberOfLoopsRequired = systemIdEncryptedStr.Length;
          }
          else
          {
            numberOfLoopsRequired = 20;
          }

          for (int i = 0; i < numberOfLoopsRequired; i++)
          {
            int asciiValue = systemIdEncryptedStr[i];
            requestCodeSb.Append(asciiValue.ToString());
          }

          // Make sure the request code is no longer than the required length.
          if (requestCodeSb.Length > 26)
          {
            requestCodeSb.Length = 26;
          }
          else if (requestCodeSb.Length < 26)
          { // Just to ensure we don't accidentally have a short unique bit.
            // The padding appends i / 3 in integer division; for example, four missing characters
            // append "0001".
            int fillLength = 26 - requestCodeSb.Length;
            for (int i = 0; i < fillLength; i++)
            {
              requestCodeSb.Append(i / 3);
            }
          }

          // Add the '-' to make the entire request code.
          requestCodeSb.Insert(11, "-");
          requestCodeSb.Insert(17, "-");
          requestCodeSb.Insert(23, "-");

          requestCode = requestCodeSb.ToString();
        }

        return requestCode;
      }
    }

    public string ActivationCode
    {
      get
      {
        if (activationCode == null)
        {
          StringBuilder activationCodeSb = new StringBuilder(29);

          // RequestCode blocks
          string requestCodeBlock01 = RequestCode.Substring(0, 5);

          // Start by changing the first block so it looks different.
          byte[] requestCodeByteArray = Encoding.UTF8.GetBytes(requestCodeBlock01);

          // We like them back to front.
          System.Array.Reverse(requestCodeByteArray);

          // We don't want their keys clashing, so we change the character around a bit.
          for (int i = 0; i < requestCodeByteArray.Length; i++)
          {
            byte requestCodeByte = requestCodeByteArray[i];

            // All upper case chars change to the next char below it.
            if (requestCodeByte > 65 && requestCodeByte < 90)
            {
              requestCodeByte = (byte)(requestCodeByte - 1);
            }
            else if (requestCodeByte == 65)
            {
              requestCodeByte = 90;
            }
            else if (requestCodeByte == 90)
            {
              requestCodeByte = 65;
            }
            requestCodeByteArray[i] = requestCodeByte;
          }

          string encryptedRequestCodeBlock01 = Encoding.UTF8.GetString(requestCodeByteArray);
          activationCodeSb.Append(encryptedRequestCodeBlock01);
          activationCodeSb.Append("-");

          // Get the other blocks so we can combine them.
          string requestCodeBlock02 = RequestCode.Substring(6, 5);
          string requestCodeBlock03 = RequestCode.Substring(12, 5);
          string requestCodeBlock04 = RequestCode.Substring(18, 5);
          string requestCodeBlock05 = RequestCode.Substring(24, 5);

          // Blocks two to five hold digits written by RequestCode, so each parses as a number up
          // to 99999, and every sum below fits in an int.
          int requestCodeInt02 = Convert.ToInt32(requestCodeBlock02);
          int requestCodeInt03 = Convert.ToInt32(requestCodeBlock03);
          int requestCodeInt04 = Convert.ToInt32(requestCodeBlock04);
          int requestCodeInt05 = Convert.ToInt32(requestCodeBlock05);

          // We are going to use this code later.
          long validationCode = requestCodeInt02 + requestCodeInt03 + requestCodeInt04 + requestCodeInt05;

          // We also need this code so we should do it now.
          requestCodeInt02 = requestCodeInt02 * 5;
          requestCodeInt03 = requestCodeInt03 * 5;
          requestCodeInt04 = requestCodeInt04 * 5;
          requestCodeInt05 = requestCodeInt05 * 5;

          // Get the unique id.
          long uniqueID = requestCodeInt02 + requestCodeInt03 + requestCodeInt04 + requestCodeInt05;

          // For example, blocks 10000, 20000, 30000 and 40000 give validationCode 100000 and
          // uniqueID 500000, so the text encrypted is "500000100000".
          string hashString = string.Concat(uniqueID.ToString(), validationCode);

          byte[] hashStringByteArray = Encoding.UTF8.GetBytes(hashString);

          Rijndael rijndael = Rijndael.Create();
          ICryptoTransform cryptoTransform = rijndael.CreateEncryptor(EncryptionKey, iv);
          MemoryStream memoryStream = new MemoryStream();
          CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
          cryptoStream.Write(hashStringByteArray, 0, hashStringByteArray.Length);
          cryptoStream.FlushFinalBlock();
          byte[] encryptedHashStringArray = memoryStream.ToArray();

          foreach (byte encryptedHashStringValue in encryptedHashStringArray)
          {
            // Each cipher byte appends one to three decimal digits; the code is cut to 26
            // characters and then dashed like RequestCode.
            activationCodeSb.Append(encryptedHashStringValue.ToString());
          }

          if (activationCodeSb.Length > 26)
          {
            activationCodeSb.Length = 26;
          }

          // Add the '-' to make the entire activation code.
          activationCodeSb.Insert(11, "-");
          activationCodeSb.Insert(17, "-");
          activationCodeSb.Insert(23, "-");

          activationCode = activationCodeSb.ToString();

        }

        return activationCode;
      }
    }

    public string TrialExtendCode
    {
      get
      {
        if (trialExtendCode == null)
        {
          // Mirrors ActivationCode, but with three differences. Block one comes from productID,
          // and uppercase letters move up one instead of down. Each block is multiplied by 6 and
          // has extensionCount added, so every extension count gives a different code.
          StringBuilder activationCodeSb = new StringBuilder(29);

          // We can generate this from the request and activation codes ... but an additional check cannot hurt.            
          byte[] productIdByteArray = Encoding.UTF8.GetBytes(productID);

          // We like them back to front.
          System.Array.Reverse(productIdByteArray);

          // We don't want their keys clashing, so we change the character around a bit.
          for (int i = 0; i < productIdByteArray.Length; i++)
          {
            byte productIdByte = productIdByteArray[i];
            if (productIdByte > 65 && productIdByte < 90)
            {
              productIdByte = (byte)(productIdByte + 1);
            }
            else if (productIdByte == 65)
            {
              productIdByte = 90;
            }
            else if (productIdByte == 90)
            {
              productIdByte = 65;
            }
            productIdByteArray[i] = productIdByte;
          }

          string encryptedProductIdBlock01 = Encoding.UTF8.GetString(productIdByteArray);
          activationCodeSb.Append(encryptedProductIdBlock01);
          activationCodeSb.Append("-");

          // Get the other blocks so we can combine them.
          string requestCodeBlock02 = RequestCode.Substring(6, 5);
          string requestCodeBlock03 = RequestCode.Substring(12, 5);
          string requestCodeBlock04 = RequestCode.Substring(18, 5);
          string requestCodeBlock05 = RequestCode.Substring(24, 5);

          int requestCodeInt02 = Convert.ToInt32(requestCodeBlock02);
          int requestCodeInt03 = Convert.ToInt32(requestCodeBlock03);
          int requestCodeInt04 = Convert.ToInt32(requestCodeBlock04);
          int requestCodeInt05 = Convert.ToInt32(requestCodeBlock05);

          long validationCode = requestCodeInt02 + requestCodeInt03 + requestCodeInt04 + requestCodeInt05;

          requestCodeInt02 = requestCodeInt02 * 6;
          requestCodeInt03 = requestCodeInt03 * 6;
          requestCodeInt04 = requestCodeInt04 * 6;
          requestCodeInt05 = requestCodeInt05 * 6;

          requestCodeInt02 = requestCodeInt02 + extensionCount;
          requestCodeInt03 = requestCodeInt03 + extensionCount;
          requestCodeInt04 = requestCodeInt04 + extensionCount;
          requestCodeInt05 = requestCodeInt05 + extensionCount;

          // For example, blocks 10000, 20000, 30000 and 40000 with extensionCount 1 give uniqueID
          // 600004 and validationCode 100000, so the text encrypted is "600004100000".
          long uniqueID = requestCodeInt02 + requestCodeInt03 + requestCodeInt04 + requestCodeInt05;

          string hashString = string.Concat(uniqueID.ToString(), validationCode);

          byte[] hashStringByteArray = Encoding.UTF8.GetBytes(hashString);

          Rijndael rijndael = Rijndael.Create();
          ICryptoTransform cryptoTransform = rijndael.CreateEncryptor(EncryptionKey, iv);
          MemoryStream memoryStream = new MemoryStream();
          CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
          cryptoStream.Write(hashStringByteArray, 0, hashStringByteArray.Length);
          cryptoStream.FlushFinalBlock();
          byte[] encryptedHashStringArray = memoryStream.ToArray();

          foreach (byte encryptedHashStringValue in encryptedHashStringArray)
          {
            activationCodeSb.Append(encryptedHashStringValue.ToString());
          }

          if (activationCodeSb.Length > 26)
          {
            activationCodeSb.Length = 26;
          }

          // Add the '-' to make the entire activation code.
          activationCodeSb.Insert(11, "-");
          activationCodeSb.Insert(17, "-");
          activationCodeSb.Insert(23, "-");

          trialExtendCode = activationCodeSb.ToString();

        }

        return trialExtendCode;
      }
    }
    #endregion Properties

    #region Methods
    public string TransferActivationChallenge
    {
      get
      {
        // Request code first, then activation code; CompleteActivationTransferChallenge uses the
        // reverse order, so the two challenges differ.
        string stringToHash = this.RequestCode + this.ActivationCode;
        return this.CreateChallenge(stringToHash);
      }
    }

    public string CompleteActivationTransferChallenge
    {
      get
      {
        string stringToHash = this.ActivationCode + this.RequestCode;
        return this.CreateChallenge(stringToHash);
      }
    }

    private string CreateChallenge(string challengeCode)
    {
      byte[] stringToHash = Encoding.UTF8.GetBytes(challengeCode);
      SHA1 sha = SHA1.Create();
      byte[] hashBytes = sha.ComputeHash(stringToHash);
      string shaHashString = TELTANOR.Components.Text.HexConverter.ToHexString(hashBytes);
      // The hex text of the SHA-1 hash is upper-cased, and its first two characters are dropped.
      string challengeRequest = shaHashString.ToUpper().Substring(2, shaHashString.Length - 2);
      return challengeRequest;
    }
    #endregion Methods
  }
}
