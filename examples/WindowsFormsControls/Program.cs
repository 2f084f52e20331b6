/*
 * Builds one form with a tip, a prefix box, a label with two links and two buttons, and sets up
 * mnemonics through a ControlMnemonicProvider. Each event handler prints a console line, and the
 * form runs until it is closed. The program keeps no state; its only output is what those handlers
 * print.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TELTANOR.Components.Windows.Forms;

namespace TELTANOR.Examples.WindowsFormsControls
{
    /// <summary>
    /// The 017 controls that the programs use, on one form: type a dial prefix, click a link, press
    /// the buttons (Alt+S, Alt+C); what they do is printed.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var form = new Windows8Form { Text = "TELTANOR Windows Forms controls", ClientSize = new Size(440, 200) };
            var tip = new TipLabel { ImageType = TipLabelImageType.Information, Location = new Point(12, 12), Size = new Size(416, 40),
                Text = "Type an international dial prefix such as 00 or *82, then click a link." };
            var prefixLabel = new Label { Text = "International dial prefix:", Location = new Point(12, 68), AutoSize = true, TabIndex = 0 };
            var prefix = new NumberBox { AllowEmpty = true, Maximum = 9999, MaxSignificantFigures = 4, OtherAllowedChars = "*#",
                PreserveLeadingZeros = true, TrimInsignificantZeros = false, Text = "", Location = new Point(180, 64), Width = 60, TabIndex = 1 };
            var link = new ExtendedLinkLabel { Text = "Review the License Agreement and the Privacy Policy.", Location = new Point(12, 100), Size = new Size(416, 20) };
            // Each LinkArea is a start index and a length within the label's text. 11,17 covers
            // "License Agreement" and 37,14 covers "Privacy Policy", so both must change if the
            // text changes.
            link.Links.Add(new Link { LinkArea = new LinkArea(11, 17) });
            link.Links.Add(new Link { LinkArea = new LinkArea(37, 14) });
            var save = new Button { Text = "Save", Location = new Point(272, 160), TabIndex = 2 };
            var close = new Button { Text = "Close", Location = new Point(353, 160), TabIndex = 3 };
            form.Controls.AddRange(new Control[] { tip, prefixLabel, prefix, link, save, close });

            // The settings are made between BeginInit and EndInit. The prefix label is excluded
            // from automatic mnemonics, while the form is set to use them.
            var mnemonics = new ControlMnemonicProvider();
            mnemonics.BeginInit();
            mnemonics.SetExcludeAutoMnemonics(prefixLabel, true);
            mnemonics.SetUseAutoMnemonics(form, true);
            mnemonics.EndInit();

            link.LinkClicked += (s, e) => Console.WriteLine("Link clicked: " + e.LinkText);
            prefix.Leave += (s, e) => Console.WriteLine("Prefix: " + prefix.Text);
            save.Click += (s, e) => Console.WriteLine("Saved prefix " + prefix.Text);
            // Closing the form ends Application.Run below, so Main returns.
            close.Click += (s, e) => form.Close();
            form.Shown += (s, e) => Console.WriteLine("Buttons: " + save.Text + ", " + close.Text);
            Application.Run(form);
        }
    }
}
