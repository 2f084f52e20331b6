using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;

namespace TELTANOR.Components.Activation.Windows.Views;

/// <summary>
/// Shows the licence agreement (the RTF text of the resources); Close (a cancel button) closes it.
/// </summary>
public partial class LicenseAgreementWindow
{
    public LicenseAgreementWindow()
    {
        InitializeComponent();

        var document = licenseAgreementRichTextBox.Document;
        using var stream = new MemoryStream(Encoding.ASCII.GetBytes(Properties.Resources.LicenseAgreement));
        new TextRange(document.ContentStart, document.ContentEnd).Load(stream, DataFormats.Rtf);
    }
}
