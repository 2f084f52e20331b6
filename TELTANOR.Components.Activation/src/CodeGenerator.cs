using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TELTANOR.Components.Activation
{
    /// <summary>
    /// Derives the request, activation and trial-extension codes and two transfer challenges from
    /// the product and system values. Each code is built on first read and then cached; the
    /// challenges are recomputed on every read.
    /// </summary>
    public class CodeGenerator
    {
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

        private byte[] EncryptionKey
        {
            get
            {
                if (encryptionKey == null)
                {
                    string key;

                    // The name is cut or space-padded to exactly 16 characters. That gives a
                    // 16-byte AES key only when those characters are single-byte in UTF-8; AES
                    // accepts only 16, 24 or 32 bytes.
                    if (productName.Length > 16)
                        key = productName.Substring(0, 16);
                    else if (productName.Length < 16)
                        key = productName.PadRight(16, ' ');
                    else key = productName;

                    encryptionKey = Encoding.UTF8.GetBytes(key);
                }

                return encryptionKey;
            }
        }

        public int ExtensionCount
        {
            get { return extensionCount; }
            // Only the trial-extension code depends on the extension count, so only that cache is
            // cleared.
            internal set
            {
                if (extensionCount != value)
                {
                    extensionCount = value;
                    trialExtendCode = null;
                }
            }
        }

        public string RequestCode
        {
            get
            {
                // The slicing in ActivationCode and TrialExtendCode expects this layout: a
                // five-character product ID, then digit groups. The result is
                // "PPPPP-ddddd-ddddd-ddddd-ddddd", 29 characters.
                if (requestCode == null)
                {
                    StringBuilder productCode = new StringBuilder(29);
                    productCode.Append(productID);
                    productCode.Append("-");

                    var temp = systemID;
                    byte[] clearBytes;

                    // A product ID containing any digit is also mixed into the encrypted text.
                    if (productID.Any(char.IsNumber))
                        clearBytes = Encoding.Default.GetBytes(temp + productID);
                    else 
                        clearBytes = Encoding.Default.GetBytes(temp);

                    Aes aes = Aes.Create();
                    ICryptoTransform cryptoTransform = aes.CreateEncryptor(EncryptionKey, iv);
                    MemoryStream memoryStream = new MemoryStream();
                    CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
                    cryptoStream.Write(clearBytes, 0, clearBytes.Length);
                    cryptoStream.FlushFinalBlock();
                    byte[] cipherBytes = memoryStream.ToArray();
                    // Encoding.Default varies between runtimes and machines. The same inputs can
                    // therefore give different request codes on different systems.
                    var cipherString = Encoding.Default.GetString(cipherBytes);

                    int cipherCount;
                    // Each character's code is appended as one or more decimal digits. Twenty
                    // characters therefore normally give enough digits to reach 26; shorter output
                    // may need padding.
                    if (cipherString.Length < 23)
                        cipherCount = cipherString.Length;
                    else
                        cipherCount = 20;
                    for (int i = 0; i < cipherCount; i++)
                    {
                        int value = cipherString[i];
                        productCode.Append(value.ToString());
                    }

                    if (productCode.Length > 26)
                        productCode.Length = 26;
                    else if (productCode.Length < 26)
                    {
                        int missing = 26 - productCode.Length;
                        // Padding digits come from i / 3, giving 0,0,0,1,1,1,… For example, four
                        // missing characters append "0001".
                        for (int i = 0; i < missing; i++)
                            productCode.Append(i / 3);
                    }

                    // Each position counts the dashes already inserted, so these inserts must stay
                    // in this order. Together they turn 26 characters into 29.
                    productCode.Insert(11, "-");
                    productCode.Insert(17, "-");
                    productCode.Insert(23, "-");

                    requestCode = productCode.ToString();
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
                    StringBuilder activationCode = new StringBuilder(29);
                    // Each byte in 'B'..'Y' is shifted down one letter, and 'A' and 'Z' swap.
                    // Other bytes are kept, after the five characters are reversed.
                    string reqString = RequestCode.Substring(0, 5);
                    byte[] numericString = Encoding.UTF8.GetBytes(reqString);
                    Array.Reverse(numericString);
                    for (int i = 0; i < numericString.Length; i++)
                    {
                        byte chr = numericString[i];

                        if ((chr > 0x41) && (chr < 0x5A)) chr--;
                        else if (chr == 0x41) chr = 0x5A;
                        else if (chr == 0x5A) chr = 0x41;

                        numericString[i] = chr;
                    }

                    string alteredString = Encoding.UTF8.GetString(numericString);
                    activationCode.Append(alteredString);
                    activationCode.Append("-");
                    // These offsets are the four five-digit groups of the request code.
                    // Convert.ToInt32 throws if a group is not numeric.
                    string group2 = RequestCode.Substring(6, 5);
                    string group3 = RequestCode.Substring(12, 5);
                    string group4 = RequestCode.Substring(18, 5);
                    string group5 = RequestCode.Substring(24, 5);
                    int group2Number = Convert.ToInt32(group2);
                    int group3Number = Convert.ToInt32(group3);
                    int group4Number = Convert.ToInt32(group4);
                    int group5Number = Convert.ToInt32(group5);
                    // Groups 12345, 00001, 00002 and 00003 give odds 12351 and evens 61755. The
                    // encrypted text is then "6175512351".
                    long odds = group2Number + group3Number + group4Number + group5Number;
                    group2Number *= 5;
                    group3Number *= 5;
                    group4Number *= 5;
                    group5Number *= 5;
                    long evens = group2Number + group3Number + group4Number + group5Number;
                    string encryptThis = evens.ToString() + odds.ToString();
                    byte[] clearBytes = Encoding.UTF8.GetBytes(encryptThis);
                    Aes aes = Aes.Create();
                    ICryptoTransform cryptoTransform = aes.CreateEncryptor(EncryptionKey, iv);
                    MemoryStream memoryStream = new MemoryStream();
                    CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
                    cryptoStream.Write(clearBytes, 0, clearBytes.Length);
                    cryptoStream.FlushFinalBlock();
                    byte[] cipherBytes = memoryStream.ToArray();

                    // Each cipher byte becomes 1 to 3 decimal digits. The result is only truncated
                    // to 26 characters, never padded.
                    foreach (byte b in cipherBytes)
                        activationCode.Append(b.ToString());

                    if (activationCode.Length > 26)
                        activationCode.Length = 26;
                    activationCode.Insert(11, "-");
                    activationCode.Insert(17, "-");
                    activationCode.Insert(23, "-");
                    // The local builder shadows the cached field of the same name, hence the
                    // explicit this.
                    this.activationCode = activationCode.ToString();
                }

                return this.activationCode;
            }
        }

        public string TrialExtendCode
        {
            get
            {
                if (trialExtendCode == null)
                {
                    StringBuilder extenderCode = new StringBuilder(29);

                    // Unlike ActivationCode, this uses the whole product ID. Letters are shifted
                    // up instead of down, with 'A' and 'Z' still swapped.
                    byte[] encryptionBytes = Encoding.UTF8.GetBytes(productID);
                    Array.Reverse(encryptionBytes);
                    for (int i = 0; i < encryptionBytes.Length; i++)
                    {
                        byte chr = encryptionBytes[i];

                        if ((chr > 0x41) && (chr < 0x5A)) chr++;
                        else if (chr == 0x41) chr = 0x5A;
                        else if (chr == 0x5A) chr = 0x41;

                        encryptionBytes[i] = chr;
                    }

                    string alteredString = Encoding.UTF8.GetString(encryptionBytes);
                    extenderCode.Append(alteredString);
                    extenderCode.Append("-");
                    string group2 = RequestCode.Substring(6, 5);
                    string group3 = RequestCode.Substring(12, 5);
                    string group4 = RequestCode.Substring(18, 5);
                    string group5 = RequestCode.Substring(24, 5);
                    int group2Number = Convert.ToInt32(group2);
                    int group3Number = Convert.ToInt32(group3);
                    int group4Number = Convert.ToInt32(group4);
                    int group5Number = Convert.ToInt32(group5);
                    long odds = group2Number + group3Number + group4Number + group5Number;
                    group2Number *= 6;
                    group3Number *= 6;
                    group4Number *= 6;
                    group5Number *= 6;
                    // Adding the count to each group makes evens = 6 × odds + 4 × extensionCount.
                    // Each extension therefore changes the code.
                    group2Number += extensionCount;
                    group3Number += extensionCount;
                    group4Number += extensionCount;
                    group5Number += extensionCount;
                    long evens = group2Number + group3Number + group4Number + group5Number;
                    string encryptThis = evens.ToString() + odds.ToString();
                    byte[] clearBytes = Encoding.UTF8.GetBytes(encryptThis);
                    Aes aes = Aes.Create();
                    ICryptoTransform cryptoTransform = aes.CreateEncryptor(EncryptionKey, iv);
                    MemoryStream memoryStream = new MemoryStream();
                    CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
                    cryptoStream.Write(clearBytes, 0, clearBytes.Length);
                    cryptoStream.FlushFinalBlock();
                    byte[] cipherBytes = memoryStream.ToArray();

                    foreach (byte b in cipherBytes)
                        extenderCode.Append(b.ToString());

                    if (extenderCode.Length > 26)
                        extenderCode.Length = 26;

                    extenderCode.Insert(11, "-");
                    extenderCode.Insert(17, "-");
                    extenderCode.Insert(23, "-");
                    this.trialExtendCode = extenderCode.ToString();
                }

                return this.trialExtendCode;
            }
        }

        public string TransferActivationChallenge 
        {
            get
            {
                // This hashes the request code followed by the activation code. The completing
                // challenge uses the opposite order, so the two values differ.
                var challenge = Encoding.UTF8.GetBytes(RequestCode + ActivationCode);
                var challengeSHA = SHA1.Create();
                var challengeSHAResult = challengeSHA.ComputeHash(challenge);
                var challengeHexString = Components.Text.HexConverter.ToHexString(challengeSHAResult, true);
                var result = challengeHexString.ToUpper().Substring(2, challengeHexString.Length - 2);
                return result;
            }
        }

        public string CompleteActivationTransferChallenge
        {
            get
            {
                var challenge = Encoding.UTF8.GetBytes(ActivationCode + RequestCode);
                var challengeSHA = SHA1.Create();
                var challengeSHAResult = challengeSHA.ComputeHash(challenge);
                var challengeHexString = Components.Text.HexConverter.ToHexString(challengeSHAResult, true);
                var result = challengeHexString.ToUpper().Substring(2, challengeHexString.Length - 2);
                return result;
            }
        }

        private static readonly byte[] iv = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    }
}
