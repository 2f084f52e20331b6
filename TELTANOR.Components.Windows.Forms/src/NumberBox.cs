/*
 * Numeric TextBox that checks input keystroke by keystroke, on paste, on Text assignment and again
 * when focus leaves. Key presses go through IsValid(char), which judges the text the key would
 * produce against the culture's sign, currency, decimal and group characters, the Allow flags and
 * the digit limit. Rejected keys are swallowed and explained in an error balloon. Whole strings go
 * through IsValid(string), which also enforces Minimum and Maximum. Out-of-range numbers are
 * clamped by the Value setter, which formats and writes Text again. Validation records its reason
 * in two flags that the notification and clamping code read.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Security.Permissions;

namespace TELTANOR.Components.Windows.Forms
{
    /// <summary>
    /// Represents a number box in which only numbers can be entered.
    /// </summary>
    [DefaultEvent("ValueChanged")]
    [ToolboxBitmap(typeof(NumberBox), "Resources.NumberBox.bmp")]
    public class NumberBox : TextBox
    {
        /// <summary>
        /// The culture's symbols are read once, when the control is built, and only the first
        /// character of each culture string is kept; every key and text check compares against
        /// these four chars.
        /// </summary>
        private readonly char currencySymbol =
            CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol[0];

        private readonly char decimalSeparator =
            CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];

        private readonly char groupSeparator =
            CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator[0];

        private readonly char negativeSign =
            CultureInfo.CurrentCulture.NumberFormat.NegativeSign[0];

        /// <summary>
        /// The menu and its items are created only when the OS major version is below 6; otherwise
        /// they stay null, and EnableDisableMenuItems is never reached because its Popup handler is
        /// never attached.
        /// </summary>
        private ContextMenu contextMenu;
        /// <summary>
        /// Shows the message that NotifyInvalidInput fills in for each rejection.
        /// </summary>
        private EditBalloonToolTip editBalloonToolTip;
        private MenuItem undoMenuItem;
        private MenuItem separator1MenuItem;
        private MenuItem cutMenuItem;
        private MenuItem copyMenuItem;
        private MenuItem pasteMenuItem;
        private MenuItem deleteMenuItem;
        private MenuItem separator2MenuItem;
        private MenuItem selectAllMenuItem;

        /// <summary>
        /// Holds only the numeric format part; a composite such as "[{0:N2}]" is split by the
        /// Format setter into beforeChars, this string and afterChars. Null means plain
        /// decimal.ToString() is used.
        /// </summary>
        private string format;

        private bool allowEmpty;
        private bool allowCurrencySymbol;
        private bool allowDecimalSeparator;
        private bool allowGroupSeparator;
        private bool allowNegativeSign;

        /// <summary>
        /// With the defaults 0 and decimal.MaxValue, negative numbers fail IsValid even when
        /// AllowNegativeSign is true, until Minimum is lowered.
        /// </summary>
        private decimal minimum;
        private decimal maximum = decimal.MaxValue;

        /// <summary>
        /// Set by validation when the digit limit was hit and read by NotifyInvalidInput to choose
        /// the digit-limit message; IsValid(char) clears it before each key check.
        /// </summary>
        private bool lengthExceeded;
        /// <summary>
        /// Set when decimal.Parse overflows in IsValid(string); the Text setter and OnLeave then
        /// push the value to Maximum or Minimum, depending on whether the current text holds '-'.
        /// </summary>
        private bool overflowExceptionOccurred;

        /// <summary>
        /// A value of -1 turns the digit limit off.
        /// </summary>
        private int maxSignificantFigures = 29;

        /// <summary>
        /// Literal text before and after the placeholder in Format. They are stripped with
        /// TrimStart/TrimEnd, which remove any of these characters from the ends rather than the
        /// exact string, before parsing.
        /// </summary>
        private char[] beforeChars;
        private char[] afterChars;

        private bool trimInsignificantZeros = true;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the NumberBox class.
        /// </summary>
        public NumberBox()
        {
            // The icon and title are fixed; only the message changes per rejection.
            editBalloonToolTip = new EditBalloonToolTip();
            editBalloonToolTip.Icon = BalloonIcon.Error;
            editBalloonToolTip.Title = "Not allowed";

            // Starts the box at zero through the validating Text setter.
            Text = "0";

            // On major version 6 and later, the system's default edit menu stays in place; its
            // Paste arrives as WM_PASTE, which WndProc validates.
            if (Environment.OSVersion.Version.Major < 6)
            {
                contextMenu = new ContextMenu();
                contextMenu.Popup += new EventHandler(contextMenu_Popup);

                undoMenuItem = new MenuItem("&Undo");
                undoMenuItem.Click += new EventHandler(undoMenuItem_Click);
                contextMenu.MenuItems.Add(undoMenuItem);

                separator1MenuItem = new MenuItem("-");
                contextMenu.MenuItems.Add(separator1MenuItem);

                cutMenuItem = new MenuItem("Cu&t");
                cutMenuItem.Click += new EventHandler(cutMenuItem_Click);
                contextMenu.MenuItems.Add(cutMenuItem);

                copyMenuItem = new MenuItem("&Copy");
                copyMenuItem.Click += new EventHandler(copyMenuItem_Click);
                contextMenu.MenuItems.Add(copyMenuItem);

                pasteMenuItem = new MenuItem("&Paste");
                pasteMenuItem.Click += new EventHandler(pasteMenuItem_Click);
                contextMenu.MenuItems.Add(pasteMenuItem);

                deleteMenuItem = new MenuItem("&Delete");
                deleteMenuItem.Click += new EventHandler(deleteMenuItem_Click);
                contextMenu.MenuItems.Add(deleteMenuItem);

                separator2MenuItem = new MenuItem("-");
                contextMenu.MenuItems.Add(separator2MenuItem);

                selectAllMenuItem = new MenuItem("Select &All");
                selectAllMenuItem.Click += new EventHandler(selectAllMenuItem_Click);
                contextMenu.MenuItems.Add(selectAllMenuItem);

                // Assigning ContextMenu replaces the built-in edit menu for this control.
                ContextMenu = contextMenu;
            }
        }

        #endregion

        #region Value Changed

        /// <summary>
        /// The <see cref="ValueChanged"/> event.
        /// </summary>
        private event EventHandler valueChanged;

        /// <summary>
        /// The event that occurs when the value is changed.
        /// </summary>
        public event EventHandler ValueChanged
        {
            add { valueChanged += value; }
            remove { valueChanged -= value; }
        }

        /// <summary>
        /// Raises the <see cref="ValueChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="System.EventArgs"/> that contains the event data.
        /// </param>
        protected virtual void OnValueChanged(EventArgs e)
        {
            // Raised from OnTextChanged, so it fires for each text change, including keystrokes,
            // formatting and clamping, not only when the numeric value differs.
            if (valueChanged != null)
            {
                valueChanged(this, e);
            }
        }

        #endregion

        #region EmptyText Property

        /// <summary>
        /// Placeholder for an empty value; a Text equal to it is treated like an empty string by
        /// IsEmpty, the Text and Value accessors, IsValid and NullableValue.
        /// </summary>
        private string emptyText;

        /// <summary>
        /// Gets or sets the text to display when the value is empty.
        /// This property is used only if <see cref="AllowEmpty"/> is true.
        /// </summary>
        [Category("Appearance")]
        [Description("The text to display when the value is empty.")]
        [DefaultValue("")]
        public string EmptyText
        {
            get { return emptyText; }
            set { emptyText = value; }
        }

        [Browsable(false)]
        public bool IsEmpty
        {
            get
            {
                // Null, empty and the EmptyText placeholder all count as empty.
                if (String.IsNullOrEmpty(Text) || Text == emptyText)
                {
                    return true;
                }

                return false;
            }
        }

        #endregion

        #region Format Property

        /// <summary>
        /// Represents the format string that defines how the contents of this
        /// <see cref="NumberBox"/> are formatted.
        /// </summary>
        [Category("Appearance")]
        [Description("A string specifying the formatting to use.")]
        [DefaultValue(null)]
        public string Format
        {
            get { return format; }
            set
            {
                // Assigning the same format again does nothing, so the text is not reformatted.
                if (format != value)
                {
                    format = value;

                    // A composite format is recognized only when '{', ':' and '}' all appear.
                    // Example: "[{0:N2}]" splits into "[", "0", "N2" and "]", which gives
                    // beforeChars '[', format "N2" and afterChars ']'. With no text before or
                    // after, those arrays are empty but not null.
                    if (format != null && format.IndexOf("{") >= 0 && format.IndexOf("}") >= 0 && format.IndexOf(":") >= 0)
                    {
                        string[] parts = format.Split(new char[] { '{', ':', '}' });
                        beforeChars = parts[0].ToCharArray();
                        afterChars = parts[3].ToCharArray();
                        format = parts[2];
                    }
                    else
                    {
                        beforeChars = null;
                        afterChars = null;
                    }

                    // The current text is re-read through Value, which already uses the new
                    // beforeChars and afterChars, and is rewritten in the new format through the
                    // validating Text setter.
                    Text = GetFormattedValue(Value);
                }
            }
        }

        #endregion

        #region FormatProvider

        private IFormatProvider formatProvider;

        /// <summary>
        /// Represents the format provider that defines how the function of this
        /// <see cref="NumberBox"/> are provided.
        /// </summary>
        [Category("Appearance")]
        [Description("The format provider to use.")]
        [DefaultValue(null)]
        public IFormatProvider FormatProvider
        {
            get { return formatProvider; }
            set { formatProvider = value; }
        }

        #endregion

        #region AllowEmpty Property

        /// <summary>
        /// Represents whether to allow the text to be an empty string.
        /// </summary>
        [Category("Appearance")]
        [Description("Indicates whether to allow the text to be an empty string.")]
        [DefaultValue(false)]
        public bool AllowEmpty
        {
            get { return allowEmpty; }
            set { allowEmpty = value; }
        }

        #endregion

        #region AllowNegativeSign Property

        /// <summary>
        /// Represents whether to allow the current region's negative sign
        /// to be entered.
        /// </summary>
        [Category("Appearance")]
        [Description("Indicates whether to allow the current region's negative sign to be entered.")]
        [DefaultValue(false)]
        public bool AllowNegativeSign
        {
            get { return allowNegativeSign; }
            set { allowNegativeSign = value; }
        }

        #endregion

        #region AllowDecimalSeparator Property

        /// <summary>
        /// Represents whether to allow the current region's decimal separator
        /// to be entered.
        /// </summary>
        [Category("Appearance")]
        [Description("Indicates whether to allow the current region's decimal separator to be entered.")]
        [DefaultValue(false)]
        public bool AllowDecimalSeparator
        {
            get { return allowDecimalSeparator; }
            set { allowDecimalSeparator = value; }
        }

        #endregion

        #region AllowGroupSeparator Property

        /// <summary>
        /// Represents whether to allow the current region's group separator
        /// to be entered.
        /// </summary>
        [Category("Appearance")]
        [Description("Indicates whether to allow the current region's group separator to be entered.")]
        [DefaultValue(false)]
        public bool AllowGroupSeparator
        {
            get { return allowGroupSeparator; }
            set { allowGroupSeparator = value; }
        }

        #endregion

        #region AllowCurrencySymbol Property

        /// <summary>
        /// Represents whether to allow the current region's currency symbol
        /// to be entered.
        /// </summary>
        [Category("Appearance")]
        [Description("Indicates whether to allow the current region's currency symbol to be entered.")]
        [DefaultValue(false)]
        public bool AllowCurrencySymbol
        {
            get { return allowCurrencySymbol; }
            set { allowCurrencySymbol = value; }
        }

        #endregion

        #region Minimum Property

        /// <summary>
        /// Represents the minimum allowed value.
        /// </summary>
        [Category("Appearance")]
        [Description("The minimum allowed value.")]
        public decimal Minimum
        {
            get { return minimum; }
            // Changing a bound does not re-check the current text; the bound takes effect at the
            // next validation or when focus leaves.
            set { minimum = value; }
        }

        /// <summary>
        /// ResetMinimum and ShouldSerializeMinimum follow the designer's Reset/ShouldSerialize
        /// naming pattern, giving this decimal property a default of 0 without a DefaultValue
        /// attribute.
        /// </summary>
        private void ResetMinimum()
        {
            minimum = 0;
        }

        private bool ShouldSerializeMinimum()
        {
            return minimum != 0;
        }

        #endregion

        #region Maximum Property

        /// <summary>
        /// Represents the maximum allowed value.
        /// </summary>
        [Category("Appearance")]
        [Description("The maximum allowed value.")]
        public decimal Maximum
        {
            get { return maximum; }
            set { maximum = value; }
        }

        /// <summary>
        /// Designer pair for Maximum; the value counts as default while it equals decimal.MaxValue.
        /// </summary>
        private void ResetMaximum()
        {
            maximum = decimal.MaxValue;
        }

        private bool ShouldSerializeMaximum()
        {
            return maximum != decimal.MaxValue;
        }

        #endregion

        #region MaxLength Property

        /// <summary>
        /// This property is hidden from the property browser.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(10)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override int MaxLength
        {
            // Only the getter is overridden; the attributes hide the property from the property
            // browser and keep it out of designer-generated code.
            get { return base.MaxLength; }
        }

        #endregion

        #region MaxSignificantFigures Property

        /// <summary>
        /// Represents the maximum number of significant figures that
        /// the user can type in the number box control.
        /// </summary>
        /// <remarks>
        /// Set it to -1 to indicate that there is no limit on
        /// the number of significant figures.
        /// </remarks>
        [Category("Appearance")]
        [DefaultValue(29)]
        [Description("The maximum number of significant figures that the user can type in the number box control. A value of -1 indicates that there is no limit on the number of significant figures.")]
        public int MaxSignificantFigures
        {
            get
            {
                return maxSignificantFigures;
            }

            set
            {
                // There is no range check; any value other than -1 is compared against the digit
                // count as it is.
                maxSignificantFigures = value;
            }
        }

        #endregion

        #region Text Property

        /// <summary>
        /// Gets or sets the current text in the number box. Applying a formatting
        /// is optional.
        /// </summary>
        /// <remarks>
        /// Always use this property when inputting and formatting numbers so that
        /// the input or formatting complies with the value permitted by
        /// the <see cref="Maximum"/> property.
        /// </remarks>
        [Category("Appearance")]
        [Description("The text associated with this control.")]
        [DefaultValue("0")]
        [Bindable(true)]
        public override string Text
        {
            get
            {
                return base.Text;
            }

            set
            {
                // Empty input is stored as given only when AllowEmpty is true. Otherwise it
                // becomes Value 0, which the Value setter clamps into Minimum..Maximum and
                // formats.
                if (String.IsNullOrEmpty(value) || value == emptyText)
                {
                    if (allowEmpty)
                    {
                        base.Text = value;
                        return;
                    }
                    else
                    {
                        Value = 0;
                        return;
                    }
                }

                // IsValid also updates lengthExceeded and overflowExceptionOccurred, which the
                // branches below read.
                if (IsValid(value))
                {
                    base.Text = value;
                }
                else
                {
                    // The value is too large for decimal: a '-' in the current text selects
                    // Minimum, and otherwise Maximum is used.
                    if (overflowExceptionOccurred)
                    {
                        if (Text.IndexOf('-') == -1)
                        {
                            // Positive value
                            Value = maximum;
                        }
                        else
                        {
                            Value = minimum;
                        }
                    }
                    else
                    {
                        // A number outside Minimum and Maximum goes to the Value setter, which
                        // clamps it to the nearest bound; any other invalid text becomes 0.
                        decimal number;
                        // Example: with Minimum 10 and Maximum 100, "150" parses to 150, which is
                        // above 100, so the Value setter writes "100". Text that does not parse
                        // gets 0, which the Value setter in turn clamps to 10.
                        Value = decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out number) && (number < minimum || number > maximum) ? number : 0;
                    }
                }
            }
        }

        #endregion

        #region Value Property

        /// <summary>
        /// Gets or sets the value displayed in the number box after
        /// formatting has been applied to the text.
        /// </summary>
        [Category("Appearance")]
        [Description("The value displayed in the number box.")]
        [Bindable(true)]
        public decimal Value
        {
            get
            {
                // Placeholder text, or a lone sign, currency symbol or decimal separator typed
                // before any digit, reads as 0.
                if (String.IsNullOrEmpty(Text) || Text == emptyText ||
                    Text == currencySymbol.ToString() || Text == decimalSeparator.ToString() ||
                    Text == negativeSign.ToString())
                {
                    return 0;
                }

                string textTrimmed = Text;

                // Strip the Format prefix and suffix characters before parsing.
                if (beforeChars != null)
                {
                    textTrimmed = textTrimmed.TrimStart(beforeChars);
                }

                if (afterChars != null)
                {
                    textTrimmed = textTrimmed.TrimEnd(afterChars);
                }

                // Text holding any OtherAllowedChars keeps only its digits, so "*12#" reads as 12.
                if (ContainsOtherAllowedChars(textTrimmed))
                {
                    textTrimmed = Regex.Replace(textTrimmed, "[^0-9]", String.Empty);
                }

                decimal decimalValue;
                try
                {
                    // NumberStyles.Any with the current culture accepts group separators, currency
                    // symbols, parentheses and exponents, as well as the characters the keys
                    // allow.
                    decimalValue = decimal.Parse(textTrimmed, NumberStyles.Any);
                }
                catch (ArgumentNullException)
                {
                    decimalValue = 0;
                }
                catch (FormatException)
                {
                    // Text that does not parse reads as 0.
                    decimalValue = 0;
                }
                catch (OverflowException)
                {
                    // The maximum value accepted by a decimal is
                    // plus/minus 79,228,162,514,264,337,593,543,950,335.
                    // If the user input a number beyond it, assign the
                    // maximum value to it.
                    decimalValue = maximum;
                }

                return decimalValue;
            }

            set
            {
                // Clamps to Minimum..Maximum and then assigns the formatted string to Text, whose
                // setter validates it once more. Example: with Maximum 100, setting Value to 250
                // writes GetFormattedValue(100).
                if (value < minimum)
                {
                    Text = GetFormattedValue(minimum);
                    return;
                }

                if (value > maximum)
                {
                    Text = GetFormattedValue(maximum);
                    return;
                }

                Text = GetFormattedValue(value);
            }
        }

        #region ResetValue

        /// <summary>
        /// Designer serialization: Value is written only when it is nonzero, and ResetValue
        /// restores the "0" text.
        /// </summary>
        private bool ShouldSerializeValue()
        {
            return Value != 0;
        }

        private void ResetValue()
        {
            Text = "0";
        }

        #endregion

        #endregion

        #region NullableValue Property

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Bindable(true)]
        public decimal? NullableValue
        {
            get
            {
                // Reads base.Text directly: empty text or the placeholder maps to null, and
                // anything else goes through the Value getter.
                if (String.IsNullOrEmpty(base.Text) || base.Text == emptyText)
                {
                    return null;
                }

                return Value;
            }

            set
            {
                if (value.HasValue)
                {
                    Value = value.Value;
                }
                else
                {
                    // Writes the placeholder straight into base.Text, skipping the Text setter, so
                    // it is stored even when AllowEmpty is false.
                    base.Text = emptyText;
                }
            }
        }

        #endregion

        #region TrimInsignificantZeros Property

        /// <summary>
        /// Applied only in OnLeave, through GetValueInsignificantZerosTrimmed.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(true)]
        [Description("Indicates whether to remove trailing zeros after the decimal separator.")]
        public bool TrimInsignificantZeros
        {
            get { return trimInsignificantZeros; }
            set { trimInsignificantZeros = value; }
        }

        #endregion

        #region PreserveLeadingZeros Property

        private bool preserveLeadingZeros;

        /// <summary>
        /// Indicates whether to preserve the zeros before the decimal separator.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(false)]
        [Description("Indicates whether to preserve leading zeros.")]
        public bool PreserveLeadingZeros
        {
            // Read only by OnLeave, which puts the captured zeros back in front of the formatted
            // value.
            get { return preserveLeadingZeros; }
            set { preserveLeadingZeros = value; }
        }

        #endregion

        #region OtherAllowedChars Property

        private string otherAllowedChars;

        /// <summary>
        /// Characters that may be typed besides the number, such as "*#" in a dial prefix. A text
        /// that holds any of them is kept as typed.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(null)]
        [Description("Characters that may be typed besides the number.")]
        public string OtherAllowedChars
        {
            get { return otherAllowedChars; }
            set { otherAllowedChars = value; }
        }

        /// <summary>
        /// True for any character listed in OtherAllowedChars; a null or empty list means there are
        /// no extra characters.
        /// </summary>
        private bool IsOtherAllowedChar(char value)
        {
            return !String.IsNullOrEmpty(otherAllowedChars) && otherAllowedChars.IndexOf(value) > -1;
        }

        private bool ContainsOtherAllowedChars(string text)
        {
            // A single listed character anywhere in the text switches Value, IsValid and OnLeave
            // to their handling of digits plus extra characters.
            return !String.IsNullOrEmpty(otherAllowedChars) && text != null && text.IndexOfAny(otherAllowedChars.ToCharArray()) > -1;
        }

        #endregion

        #region Private methods

        #region Formatting

        /// <summary>
        /// Without Format, this uses decimal.ToString() in the current culture; otherwise it wraps
        /// decimal.ToString(format) in the Format prefix and suffix. Example: Format "[{0:N2}]" and
        /// 1234.5 give "[1,234.50]" under an en-US culture.
        /// </summary>
        private string GetFormattedValue(decimal decimalValue)
        {
            string formattedValue;

            if (format == null)
            {
                formattedValue = decimalValue.ToString();
            }
            else
            {
                if (beforeChars != null && afterChars != null)
                {
                    formattedValue = new string(beforeChars) +
                        decimalValue.ToString(format) + new string(afterChars);
                }
                else if (beforeChars != null)
                {
                    formattedValue = new string(beforeChars) + decimalValue.ToString(format);
                }
                else if (afterChars != null)
                {
                    formattedValue = decimalValue.ToString(format) + new string(afterChars);
                }
                else
                {
                    formattedValue = decimalValue.ToString(format);
                }
            }

            return formattedValue;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Counts the number of significant figures.
        /// </summary>
        /// <param name="text">
        /// The <paramref name="text"/> whose significat figures are to be counted
        /// </param>
        /// <returns>
        /// The number of digits (0-9) in <paramref name="text"/>.
        /// </returns>
        /// <remarks>
        /// If <paramref name="text"/> contains a decimal separator (e.g., period), trailing
        /// "0"s in <paramref name="text"/> are removed.
        /// </remarks>
        private static int GetSignificantFigureCount(string text)
        {
            // Trailing zeros after a '.' are not counted. Example: "12.500" becomes "12.5" and
            // counts 3, while "1200" has no '.' and counts 4. Leading zeros count too, so "0.5"
            // counts 2.
            if (text.IndexOf('.') > -1)
            {
                text = text.TrimEnd(new char[] { '0' });
            }

            return Regex.Matches(text, "[0-9]").Count;
        }

        private static decimal GetValueInsignificantZerosTrimmed(decimal value)
        {
            // decimal keeps its scale, so 12.500m prints "12.500"; the fraction is trimmed and the
            // number reparsed. Example: "12.500" gives "12" + '.' + "5", parsed as 12.5, and
            // "3.000" becomes "3.", parsed as 3.
            string valueStr = value.ToString();
            if (valueStr.IndexOf('.') > -1)
            {
                string integer = valueStr.Substring(0, valueStr.IndexOf('.'));
                string fraction = valueStr.Substring(valueStr.IndexOf('.') + 1, valueStr.Length - valueStr.IndexOf('.') - 1);
                fraction = fraction.TrimEnd(new char[] { '0' });

                return decimal.Parse(integer + '.' + fraction);
            }

            return value;
        }

        /// <summary>
        /// Counts the number of numerals.
        /// </summary>
        /// <param name="text">
        /// The <paramref name="text"/> whose numerals are to be counted.
        /// </param>
        private static int GetNumeralCount(string text)
        {
            return Regex.Matches(text, "[0-9]").Count;
        }

        /// <summary>
        /// Returns the text with the current selection removed. Example: "12345" with
        /// SelectionStart 1 and SelectionLength 2 gives "1" + "45" = "145". When the selection
        /// reaches the end, only the part before it remains.
        /// </summary>
        private string GetUnselectedText()
        {
            string textBeforeSelection = base.Text.Substring(0, SelectionStart);

            int afterSelectionOffset = SelectionStart + base.SelectionLength;

            string textAfterSelection = null;

            if (afterSelectionOffset < base.Text.Length)
            {
                textAfterSelection = base.Text.Substring(afterSelectionOffset, base.Text.Length - afterSelectionOffset);
            }

            return textBeforeSelection + textAfterSelection;
        }

        #endregion

        #region Validation

        private bool IsValid(char keyChar)
        {
            // If keyChar is a control character, return true to allow it
            if (Char.IsControl(keyChar))
            {
                return true;
            }

            // Cleared on every non-control key, so a digit-limit state from an earlier key does
            // not pick the wrong message.
            lengthExceeded = false;

            string textToCheck;
            // This is the text the key would land in: with a selection, the selected characters
            // are removed first, since typing replaces them.
            if (SelectionLength == 0)
            {
                // Assume that the character will be inserted
                textToCheck = Text;
            }
            else
            {
                // Assume that the character will overwrite the selection
                textToCheck = GetUnselectedText();
            }

            // The first matching branch wins. Char.IsNumber also accepts numerals other than ASCII
            // 0-9.
            if (Char.IsNumber(keyChar))
            {
                return ValidateNumberKey(keyChar, textToCheck);
            }
            else if (keyChar == negativeSign)
            {
                return ValidateNegativeSignKey(textToCheck);
            }
            else if (keyChar == currencySymbol)
            {
                return ValidateCurrencySymbolKey(textToCheck);
            }
            else if (keyChar == decimalSeparator)
            {
                return ValidateDecimalSeparatorKey(textToCheck);
            }
            else if (keyChar == groupSeparator)
            {
                return ValidateGroupSeparatorKey(textToCheck);
            }
            else if (IsOtherAllowedChar(keyChar))
            {
                // Extra characters are accepted at any position, any number of times.
                return true;
            }

            // Letters and any other character are rejected.
            return false;
        }

        private bool ValidateNumberKey(char keyChar, string textToCheck)
        {
            // Under the limit, any digit is accepted.
            if (maxSignificantFigures == -1 || GetSignificantFigureCount(textToCheck) < maxSignificantFigures)
            {
                return true;
            }

            // At the limit, a '0' typed with the caret after the decimal separator is still
            // allowed, since GetSignificantFigureCount does not count trailing fractional zeros. A
            // '0' in any other place returns false without setting lengthExceeded, so the generic
            // message appears.
            if (allowDecimalSeparator && keyChar == '0')
            {
                int decimalSeparatorLocation = Text.IndexOf(decimalSeparator);
                if (decimalSeparatorLocation > -1 && decimalSeparatorLocation < SelectionStart)
                {
                    // Allow one if there is a decimal separator
                    // and can be placed before the separator
                    return true;
                }
            }
            else
            {
                lengthExceeded = true;
            }

            return false;
        }

        private bool ValidateNegativeSignKey(string textToCheck)
        {
            // Only one sign is allowed, and only at the start or right after a leading currency
            // symbol. Example: in "$5" with the caret at 1, '-' is accepted and gives "$-5".
            if (allowNegativeSign && textToCheck.IndexOf(negativeSign) == -1)
            {
                if (SelectionStart == 0 || (SelectionStart == 1 && !String.IsNullOrEmpty(Text) &&
                    Text != emptyText && Text[0] == currencySymbol))
                {
                    return true;
                }
            }

            return false;
        }

        private bool ValidateCurrencySymbolKey(string textToCheck)
        {
            // One currency symbol per text, at any position.
            if (allowCurrencySymbol && textToCheck.IndexOf(currencySymbol) == -1)
            {
                return true;
            }

            return false;
        }

        private bool ValidateDecimalSeparatorKey(string textToCheck)
        {
            // One separator per text, and only once at least one digit is present somewhere in the
            // text.
            if (allowDecimalSeparator &&
                textToCheck.IndexOf(decimalSeparator) == -1 && GetNumeralCount(textToCheck) > 0)
            {
                return true;
            }

            return false;
        }

        private bool ValidateGroupSeparatorKey(string textToCheck)
        {
            // Needs a digit and a character before the caret. That character must not be a
            // separator, sign or currency symbol, and the one after the caret must be absent, not
            // a symbol, or the decimal separator. Example: "1234" with the caret at 1 accepts ','
            // and gives "1,234", while "1,234" with the caret at 2 refuses a second one.
            if (allowGroupSeparator && GetNumeralCount(textToCheck) > 0 && SelectionStart > 0)
            {
                char prevChar = Text[SelectionStart - 1];

                if (!IsSeparatorOrValidSymbol(prevChar))
                {
                    if (SelectionStart == Text.Length)
                    {
                        return true;
                    }

                    char nextChar = Text[SelectionStart];
                    if (!IsSeparatorOrValidSymbol(nextChar) || nextChar == decimalSeparator)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool IsSeparatorOrValidSymbol(char value)
        {
            bool result = value == groupSeparator || value == decimalSeparator ||
                value == currencySymbol || value == negativeSign;
            return result;
        }

        private bool IsValid(string text)
        {
            // Empty or placeholder text is valid exactly when AllowEmpty is true.
            if (String.IsNullOrEmpty(text) || text == emptyText)
            {
                if (allowEmpty)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // A text with other allowed characters is valid when it holds only those and digits.
            if (ContainsOtherAllowedChars(text))
            {
                foreach (char c in text)
                {
                    if (!Char.IsDigit(c) && !IsOtherAllowedChar(c))
                        return false;
                }
                // Such text is never parsed, so Minimum and Maximum do not apply to it; only its
                // total digit count is limited.
                lengthExceeded = maxSignificantFigures != -1 && GetNumeralCount(text) > maxSignificantFigures;
                return !lengthExceeded;
            }

            // A text with no digit, such as a lone sign, is invalid.
            if (GetNumeralCount(text) == 0)
            {
                return false;
            }

            try
            {
                if (beforeChars != null)
                {
                    text = text.TrimStart(beforeChars);
                }

                if (afterChars != null)
                {
                    text = text.TrimEnd(afterChars);
                }

                // NumberStyles.Any accepts more than the keys allow, for example pasted text with
                // parentheses or an exponent.
                decimal decimalValue =
                    decimal.Parse(text, NumberStyles.Any);

                // A number outside Minimum and Maximum is invalid, so the Text setter and OnLeave
                // clamp it to the nearest bound.
                if (decimalValue < minimum || decimalValue > maximum)
                {
                    return false;
                }

                // Digits are counted on the parsed number's string, so symbols in the input do not
                // affect the count.
                if (maxSignificantFigures == -1 ||
                    GetSignificantFigureCount(decimalValue.ToString()) <= maxSignificantFigures)
                {
                    return true;
                }

                lengthExceeded = true;
                return false;
            }
            catch (ArgumentNullException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                // Lets the callers clamp to a bound instead of falling back to 0.
                overflowExceptionOccurred = true;
                return false;
            }
        }

        #endregion

        #region Notifications

        private void NotifyInvalidInput()
        {
            // Beeps on every rejection; the balloon is shown only where EditBalloonToolTip reports
            // support.
            NativeMethods.MessageBeep(0xFFFFFFFF);

            if (EditBalloonToolTip.IsSupported)
            {
                string message;

                // The digit-limit message takes precedence; otherwise the message lists the
                // enabled sign, currency and decimal symbols. The group separator is never listed.
                if (lengthExceeded)
                {
                    message = String.Format("You can only enter up to {0} digit(s).", maxSignificantFigures);
                }
                else if (allowNegativeSign && allowCurrencySymbol)
                {
                    if (allowDecimalSeparator)
                    {
                        message = String.Format(
                            "You can only enter a valid decimal in currency format.\r\n" +
                            "The following symbols are allowed: {0} {1} and {2}", negativeSign, currencySymbol, decimalSeparator);
                    }
                    else
                    {
                        message = String.Format(
                            "You can only enter a valid integer in currency format.\r\n" +
                            "The following symbols are allowed: {0} and {1}", negativeSign, currencySymbol);
                    }
                }
                else if (allowNegativeSign)
                {
                    if (allowDecimalSeparator)
                    {
                        message = String.Format(
                            "You can only enter a valid decimal.\r\n" +
                            "The following symbols are allowed: {0} and {1}", negativeSign, decimalSeparator);
                    }
                    else
                    {
                        message = String.Format(
                            "You can only enter a valid integer.\r\n" +
                            "The following symbols are allowed: {0}", negativeSign);
                    }
                }
                else if (allowCurrencySymbol)
                {
                    if (allowDecimalSeparator)
                    {
                        char decimalChar;
                        // The separator is read from the culture again here, with '.' used when
                        // the culture string is empty.
                        if (String.IsNullOrEmpty(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                        {
                            decimalChar = '.';
                        }
                        else
                        {
                            decimalChar = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
                        }

                        message = String.Format(
                            "You can only enter a valid decimal in currency format.\r\n" +
                            "The following symbols are allowed: {0} {1}", currencySymbol, decimalChar);
                    }
                    else
                    {
                        message = String.Format(
                            "You can only enter a valid integer in currency format.\r\n" +
                            "The following symbols are allowed: {0}", currencySymbol);
                    }
                }
                else
                {
                    if (allowDecimalSeparator)
                    {
                        message = "You can only enter a valid decimal.";
                    }
                    else
                    {
                        message = "You can only enter a valid integer.";
                    }
                }

                // Shows the balloon anchored to this control.
                editBalloonToolTip.SetToolTip(this, message);
            }
        }

        #endregion

        #region Menu Items

        private void EnableDisableMenuItems()
        {
            // Called on each popup, so the items reflect the current selection, undo buffer and
            // clipboard.
            undoMenuItem.Enabled = CanUndo;
            cutMenuItem.Enabled = SelectionLength > 0;
            copyMenuItem.Enabled = SelectionLength > 0;
            deleteMenuItem.Enabled = SelectionLength > 0;
            // Select All stays enabled unless the whole text is already selected from position 0.
            selectAllMenuItem.Enabled = SelectionStart > 0 || Text == null || SelectionLength < Text.Length;

            IDataObject data = Clipboard.GetDataObject();
            // Paste is enabled only when the resulting text passes IsValid(string), the same check
            // that WndProc applies to WM_PASTE.
            if (data.GetDataPresent(DataFormats.Text) && this.SelectionStart > -1)
            {
                // Construct the text that can potentially result from pasting
                string resultingPaste = base.Text.Substring(0, SelectionStart) +
                    (string)data.GetData(DataFormats.Text) +
                    base.Text.Substring(SelectionStart + base.SelectionLength);

                pasteMenuItem.Enabled = IsValid(resultingPaste);
            }
            else
            {
                pasteMenuItem.Enabled = false;
            }
        }

        #endregion

        #region Strictly for the ContextMenu used in systems prior to Vista

        private void undoMenuItem_Click(object sender, EventArgs e)
        {
            Undo();
        }

        private void cutMenuItem_Click(object sender, EventArgs e)
        {
            Cut();
        }

        private void copyMenuItem_Click(object sender, EventArgs e)
        {
            Copy();
        }

        private void pasteMenuItem_Click(object sender, EventArgs e)
        {
            Paste();
        }

        private void selectAllMenuItem_Click(object sender, EventArgs e)
        {
            SelectAll();
        }

        private void deleteMenuItem_Click(object sender, EventArgs e)
        {
            // Deletes by writing base.Text, so the Text setter's validation is skipped; a result
            // such as an empty box is corrected only in OnLeave.
            base.Text = GetUnselectedText();
        }

        private void contextMenu_Popup(object sender, EventArgs e)
        {
            EnableDisableMenuItems();
        }
        #endregion

        #endregion

        #region Overriding methods

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Setting Handled to true stops the TextBox from inserting the character;
            // base.OnKeyPress still runs, so KeyPress subscribers see the event with Handled set.
            if (!IsValid(e.KeyChar))
            {
                NotifyInvalidInput();

                // Swallow the input
                e.Handled = true;
            }

            base.OnKeyPress(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            // Normalization is skipped for an empty box when AllowEmpty is true, and for valid
            // text with OtherAllowedChars, which stays as typed.
            if ((!allowEmpty || !IsEmpty) && !(ContainsOtherAllowedChars(Text) && IsValid(Text)))
            {
                // The string ",." turns into ".".
                if (base.Text.IndexOf(",.") > -1)
                {
                    // Example: "1,.5" becomes "1.5"; the pair is matched as these literal
                    // characters, not through the culture's separators.
                    base.Text = base.Text.Replace(",.", ".");
                }

                // Collects leading zeros to put back in front of the formatted value; it stays
                // empty unless the preserve branch below runs.
                StringBuilder sb = new StringBuilder();
                if (!IsValid(Text))
                {
                    // The Value getter returns the parsed number even when it is out of range, so
                    // these comparisons see it. Example: with Minimum 10, the text "5" becomes
                    // Value 10.
                    if (Value < minimum)
                    {
                        Value = minimum;
                    }
                    else if (Value > maximum)
                    {
                        Value = maximum;
                    }
                    else if (overflowExceptionOccurred)
                    {
                        if (Text.IndexOf('-') == -1)
                        {
                            // Positive value
                            Value = maximum;
                        }
                        else
                        {
                            Value = minimum;
                        }
                    }
                    else
                    {
                        // Text that still does not parse becomes the placeholder when AllowEmpty
                        // is true, and 0 otherwise.
                        if (allowEmpty)
                        {
                            Text = emptyText;
                        }
                        else
                        {
                            Value = 0;
                        }
                    }
                }
                else
                {
                    // Leading zeros are captured before Value is reformatted, since formatting
                    // drops them. They are put back in front of the formatted value below. A zero
                    // followed by no further digit is the formatted value's own, so "00" stays "00".
                    if (preserveLeadingZeros && Text.StartsWith("0"))
                    {
                        // Trace: for "007", positions 0 and 1 are zeros each followed by a digit,
                        // so sb becomes "00" and the result is "00" + "7". For "0.5" the loop
                        // stops at once, because '.' is not a digit.
                        for (int i = 0; i < Text.Length - 1; i++)
                        {
                            if (Text[i] != '0' || !Char.IsDigit(Text[i + 1]))
                            {
                                break;
                            }

                            sb.Append(Text[i]);
                        }
                    }

                    if (trimInsignificantZeros)
                    {
                        // Assigns through the Value setter, so range clamping and formatting
                        // apply.
                        Value = GetValueInsignificantZerosTrimmed(Value);
                    }
                }

                // The final text goes to base.Text, bypassing the Text setter, so the restored
                // leading zeros are not validated again.
                if (sb.Length > 0)
                {
                    base.Text = sb.ToString() + GetFormattedValue(Value);
                }
                else
                {
                    base.Text = GetFormattedValue(Value);
                }
            }

            base.OnLeave(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // The base runs first, so TextChanged handlers fire before ValueChanged.
            base.OnTextChanged(e);
            OnValueChanged(new EventArgs());
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode), SecurityPermission(SecurityAction.InheritanceDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message msg)
        {
            const int WM_PASTE = 0x0302;
            bool performPaste = true;

            // The pasted text is placed at the caret in place of the selection, and the whole
            // result is validated as one string. Example: pasting "34" into "12" at position 1
            // gives "1" + "34" + "2" = "1342".
            if (msg.Msg == WM_PASTE)
            {
                IDataObject data = Clipboard.GetDataObject();

                // Construct the text that will potentially result from pasting
                string resultingPaste = base.Text.Substring(0, SelectionStart) +
                    (string)data.GetData(DataFormats.Text) +
                    base.Text.Substring(SelectionStart + base.SelectionLength);

                if (!IsValid(resultingPaste))
                {
                    // Returning without calling base.WndProc drops the message, so the edit
                    // control never pastes.
                    performPaste = false;
                    NotifyInvalidInput();
                }
            }

            if (performPaste)
            {
                base.WndProc(ref msg);
            }
        }

        #endregion
    }
}
