/*
 * Wraps a Word document being edited for an Outlook item, together with that item's body format.
 * It lists the signature names stored in Word's e-mail options. It maps a signature name and body
 * format to a signature file under the user's roaming application data folder. Dispose hands the
 * document to the release helper, drops the reference and forces a garbage collection.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using word = Microsoft.Office.Interop.Word;
using outlook = Microsoft.Office.Interop.Outlook;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
	public class WordDocumentWrapper : IDisposable
	{
		private const string SignatureBookmarkName = "_MailAutoSig";
		private const string OriginalMessageBookmarkName = "_MailOriginal";
		private const char WhiteSpaceChar = ' ';

		private word.Document document;

		private readonly outlook.OlBodyFormat bodyFormat;
		private const string SignatureFolderPath = @"Microsoft\Signatures";
		private const string RtfExtension = ".rtf";

		public WordDocumentWrapper(word.Document document, outlook.OlBodyFormat bodyFormat)
		{
			this.document = document;
			this.bodyFormat = bodyFormat;
		}

		public Collection<string> Signatures
		{
			get
			{
				word.Application wordApplication = this.document.Application;
				word.EmailOptions emailOptions = wordApplication.EmailOptions;
				word.EmailSignature emailSignature = emailOptions.EmailSignature;
				word.EmailSignatureEntries emailSignatureEntries = emailSignature.EmailSignatureEntries;
				Collection<string> signatures = new Collection<string>();

				// Names are added in the order the enumerator yields them, so the collection is
				// empty when Word has no signature entries.
				foreach (word.EmailSignatureEntry signatureEntry in emailSignatureEntries.GetComEnumerator<word.EmailSignatureEntry>())
				{
					signatures.Add(signatureEntry.Name);
				}

				wordApplication.SafelyReleaseComObject();
				emailOptions.SafelyReleaseComObject();
				emailSignature.SafelyReleaseComObject();
				wordApplication.SafelyReleaseComObject();
				// Forcing a collection and waiting for finalizers lets the runtime wrappers for
				// the released COM objects be finalized before the names are returned.
				GC.Collect();
				GC.WaitForPendingFinalizers();

				return signatures;
			}
		}

		private static string GetSignatureFilePath(string signatureName, outlook.OlBodyFormat bodyFormat)
		{
			string applicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string signaturesDirectoryPath = Path.Combine(applicationDataPath, SignatureFolderPath);

			string signatureFileName;

			// Any format other than rich text or HTML, plain text included, falls to ".txt"; for
			// example "Work" with olFormatHTML becomes "Work.htm".
			if (bodyFormat == outlook.OlBodyFormat.olFormatRichText)
			{
				signatureFileName = signatureName + RtfExtension;
			}
			else if (bodyFormat == outlook.OlBodyFormat.olFormatHTML)
			{
				signatureFileName = signatureName + ".htm";
			}
			else
			{
				signatureFileName = signatureName + ".txt";
			}

			// Each character from the invalid path set is swapped for a space, so the file name
			// keeps its length.
			char[] invalidFileChars = Path.GetInvalidPathChars();
			foreach (char invalidFileChar in invalidFileChars)
			{
				if (signatureFileName.IndexOf(invalidFileChar) > -1)
				{
					signatureFileName = signatureFileName.Replace(invalidFileChar, WhiteSpaceChar);
				}
			}

			string signatureFilePath = Path.Combine(signaturesDirectoryPath, signatureFileName);

			// Callers get null rather than a path when no file exists for that name and format.
			if (File.Exists(signatureFilePath))
			{
				return signatureFilePath;
			}
			else
			{
				return null;
			}
		}

		public void Dispose()
		{
			this.document.SafelyReleaseComObject();
			// After Dispose, reading Signatures throws, because it dereferences this field.
			this.document = null;

			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
	}
}
