/*
 * Windows Forms tests for mnemonics, list and grid binding, record navigation, the row repeater,
 * lookups, warnings, error balloons, link clicks, combo boxes and connection strings. Order adds
 * error and warning dictionaries to Person. Its indexer returns a property's error, or else its
 * warning, which is what the warning provider and the balloon test read. Each test builds
 * controls, binds them to Person or Order lists, drives them through focus changes, clicks,
 * property sets or window messages, and asserts the text, position or value that results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TELTANOR.Components.Windows.Forms;
using Xunit;

namespace TELTANOR.Tests.WindowsForms
{
    public class Order : Person, TELTANOR.Components.Data.IValidatableObject
    {
        /// <summary>
        /// Both dictionaries are keyed by property name. HasErrors and HasWarnings are true only
        /// while they hold an entry.
        /// </summary>
        public IDictionary<string, string> Errors { get; } = new Dictionary<string, string>();
        public IDictionary<string, string> Warnings { get; } = new Dictionary<string, string>();
        public bool HasErrors { get { return Errors.Count > 0; } }
        public bool HasWarnings { get { return Warnings.Count > 0; } }
        /// <summary>
        /// There is no record-level error or warning, only messages per property.
        /// </summary>
        public string Error { get { return null; } }
        public string Warning { get { return null; } }
        /// <summary>
        /// An error wins over a warning for the same property, and the result is null when neither
        /// exists.
        /// </summary>
        public string this[string propertyName] { get { return Errors.TryGetValue(propertyName, out var e) ? e : Warnings.TryGetValue(propertyName, out var w) ? w : null; } }
    }

    /// <summary>
    /// BindersCarryValuesBothWays expects EnumToList over this enum, with its second argument true,
    /// to yield the keys All and Light.
    /// </summary>
    public enum Shade { [Description("Light shade")] Light, [Description("Dark shade"), Browsable(false)] Dark, Plain }

    [Collection("Windows Forms")]
    public class JobsTests
    {
        static T Child<T>(Control parent, string name) where T : Control
        {
            // Find with true also searches nested controls. Single throws unless exactly one
            // control has that name.
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void MnemonicsFollowTabOrderSkippingTakenLettersAndOkCancel()
        {
            Ui.Run(() =>
            {
                using (var form = new Form())
                {
                    // Name already has its own mnemonic on N, so N is taken before the provider
                    // starts.
                    var name = new Label { Text = "&Name", TabIndex = 0 };
                    var save = new Button { Text = "Save", TabIndex = 1 };
                    var send = new Button { Text = "Send", TabIndex = 2 };
                    var next = new Button { Text = "New", TabIndex = 3 };
                    var ok = new Button { Text = "OK", TabIndex = 4 };
                    var excluded = new Panel { TabIndex = 5 };
                    var nested = new Button { Text = "Print" };
                    excluded.Controls.Add(new Panel { Controls = { nested } });
                    // The controls are added out of tab order, so the provider has to order them
                    // by TabIndex itself.
                    form.Controls.AddRange(new Control[] { ok, next, send, save, name, excluded });
                    var provider = new ControlMnemonicProvider();
                    provider.BeginInit();
                    // Nothing inside the excluded panel gets a mnemonic, not even the button
                    // nested one panel deeper.
                    provider.SetExcludeAutoMnemonics(excluded, true);
                    provider.SetUseAutoMnemonics(form, true);
                    provider.EndInit();
                    // Worked through in tab order: N is taken by Name, Save takes S, Send cannot
                    // use S and takes e, and New cannot use N or e and takes w. OK gets no
                    // mnemonic, and Print keeps its text because it sits in the excluded panel.
                    Assert.Equal(new[] { "&Name", "&Save", "S&end", "Ne&w", "OK", "Print" }, new[] { name.Text, save.Text, send.Text, next.Text, ok.Text, nested.Text });
                }
            });
        }

        [Fact]
        public void ClearingMnemonicsLeavesTextsTheProviderDidNotChange()
        {
            Ui.Run(() =>
            {
                using (var form = new Form())
                {
                    var apply = new Button { Text = "Apply", TabIndex = 0 };
                    // The ampersand in Q&A was in the text before the provider ran.
                    var note = new TextBox { Text = "Q&A", TabIndex = 1 };
                    form.Controls.AddRange(new Control[] { apply, note });
                    var provider = new ControlMnemonicProvider();
                    provider.SetUseAutoMnemonics(form, true);
                    Assert.Equal("&Apply", apply.Text);
                    provider.SetUseAutoMnemonics(form, false);
                    // Turning auto mnemonics off removes only the & the provider added to Apply.
                    // The note's own & stays.
                    Assert.Equal(new[] { "Apply", "Q&A" }, new[] { apply.Text, note.Text });
                }
            });
        }

        [Fact]
        public void ExtendedListViewBindsFollowsTheListAndSortsByValue()
        {
            var people = Person.List();
            // AutoGenerateColumns is on and Id is the ValueMember. The generated columns are Name,
            // Age and Active.
            Ui.OnForm(() => new ExtendedListView { View = View.Details, Dock = DockStyle.Fill, ValueMember = "Id", AutoGenerateColumns = true }, (view, form) =>
            {
                view.DataSource = people;
                Application.DoEvents();
                Assert.Equal(new[] { "Name", "Age", "Active" }, view.Columns.Select(c => c.MappingName));
                Assert.Equal(3, view.Items.Count);
                Assert.Equal("10", view.Items[0].SubItems[1].Text);
                // The view's single Label stays hidden while the list has items.
                Assert.False(view.Controls.OfType<Label>().Single().Visible);

                // The BindingList raises list-changed events and Person raises PropertyChanged for
                // Name. So both the added person and the rename show up without binding again.
                people.Add(new Person { Id = 4, Name = "Di", Age = 4 });
                people[0].Name = "Anne";
                Assert.Equal(4, view.Items.Count);
                Assert.Equal("Anne", view.Items[0].Text);

                view.SortOrder = SortOrder.Ascending;
                view.SortColumn = 1;
                // The sort is by value rather than by text. Compared as strings, "10" would sort
                // before "2".
                Assert.Equal(new[] { "2", "4", "10", "33" }, view.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
                view.Items[3].Selected = true;
                // After the sort, the fourth item is Cy, aged 33, so SelectedValue is Cy's Id, 3.
                Assert.Equal(3, view.SelectedValue);
            });
        }

        [Fact]
        public void DataNavigatorMovesAddsAndDeletesOverAList()
        {
            var people = Person.List();
            Ui.OnForm(() => new DataNavigator(), (navigator, form) =>
            {
                // The navigator works on the form's CurrencyManager for this list, so its Position
                // is what the buttons move.
                var manager = (CurrencyManager)form.BindingContext[people];
                navigator.CurrencyManager = manager;
                Child<Button>(navigator, "nextRecordThemedButton").PerformClick();
                Assert.Equal(1, manager.Position);
                // The number box shows the position plus one, so position 1 reads 2.
                Assert.Equal("2", Child<NumberBox>(navigator, "currentRecordNumberBox").Text);
                Child<Button>(navigator, "lastRecordThemedButton").PerformClick();
                Assert.Equal(2, manager.Position);
                // New adds a record, and EndCurrentEdit commits it so the list count reaches 4.
                Child<Button>(navigator, "newRecordThemedButton").PerformClick();
                manager.EndCurrentEdit();
                Assert.Equal(4, people.Count);
                // The total label follows the count of the list.
                Assert.Equal("of 4", Child<Label>(navigator, "totalRecordsLabel").Text);
                Child<Button>(navigator, "deleteRecordThemedButton").PerformClick();
                Assert.Equal(3, people.Count);
            });
        }

        [Fact]
        public void DataNavigatorHonoursCancelOnATypedRecordAndIgnoresDeleteOnAnEmptyList()
        {
            var people = Person.List();
            var other = new TextBox { Top = 100 };
            Ui.OnForm(() => new DataNavigator(), (navigator, form) =>
            {
                form.Controls.Add(other);
                var manager = (CurrencyManager)form.BindingContext[people];
                navigator.CurrencyManager = manager;
                // Every navigation is cancelled here, so typing 3 and leaving the box must leave
                // Position at 0.
                navigator.BeforeRecordNavigate += (s, e) => e.Cancel = true;
                var box = Child<NumberBox>(navigator, "currentRecordNumberBox");
                // Focusing the box, setting its text, moving focus away and pumping messages makes
                // the box act on the typed number.
                box.Focus();
                box.Text = "3";
                other.Focus();
                Application.DoEvents();
                Assert.Equal(0, manager.Position);

                // The navigator is switched to an empty list, where delete must do nothing instead
                // of throwing.
                var empty = new BindingList<Person>();
                navigator.CurrencyManager = (CurrencyManager)form.BindingContext[empty];
                Child<Button>(navigator, "deleteRecordThemedButton").PerformClick();
                Assert.Empty(empty);
            });
        }

        [Fact]
        public void DataRepeaterShowsANullValueAsEmptyText()
        {
            var people = Person.List();
            // Bob's name becomes null before binding, so his row has a null value to show.
            people[1].Name = null;
            Ui.OnForm(() => new DataRepeater { Dock = DockStyle.Fill, TemplateRow = typeof(PersonRow) }, (repeater, form) =>
            {
                repeater.DataSource = people;
                Application.DoEvents();
                // The fourth row is the blank row for a new item, so it is empty too.
                Assert.Equal(new[] { "Ann", "", "Cy", "" }, repeater.Controls.OfType<PersonRow>().Select(r => r.NameBox.Text));
            });
        }

        [Fact]
        public void DataRepeaterShowsARowPerItemWritesEditsAndAddsFromTheBlankRow()
        {
            var people = Person.List();
            Ui.OnForm(() => new DataRepeater { Dock = DockStyle.Fill, TemplateRow = typeof(PersonRow) }, (repeater, form) =>
            {
                repeater.DataSource = people;
                Application.DoEvents();
                // Three items plus the blank row make four rows.
                var rows = repeater.Controls.OfType<PersonRow>().ToList();
                Assert.Equal(4, rows.Count);
                Assert.True(rows[3].IsNew);
                // The last control in the collection is not a row, both before and after a record
                // is added.
                Assert.IsNotType<PersonRow>(repeater.Controls[repeater.Controls.Count - 1]);
                Assert.Equal(new[] { "Ann", "Bob", "Cy", "" }, rows.Select(r => r.NameBox.Text));
                // The rows are stacked without gaps, so each row's top equals the previous row's
                // top plus its height.
                Assert.Equal(rows[0].Height, rows[1].Top - rows[0].Top);

                // Moving focus to another row commits the edit to people[1].
                rows[1].NameBox.Focus();
                rows[1].NameBox.Text = "Rob";
                rows[2].NameBox.Focus();
                Assert.Equal("Rob", people[1].Name);

                // Entering text in the blank row and leaving it adds a new Person, and a fresh
                // blank row appears, five rows in all.
                rows[3].NameBox.Focus();
                rows[3].NameBox.Text = "Zed";
                rows[0].NameBox.Focus();
                Assert.Equal(4, people.Count);
                Assert.Equal("Zed", people[3].Name);
                Assert.Equal(5, repeater.Controls.OfType<PersonRow>().Count());
                Assert.IsNotType<PersonRow>(repeater.Controls[repeater.Controls.Count - 1]);
            });
        }

        [Fact]
        public void LookupFormShowsTheMatchesOfAnAsyncSearch()
        {
            Ui.Run(() =>
            {
                using (var form = new LookupForm { DataSource = new PeopleLookup(), DisplayMember = "Name", ValueMember = "Id" })
                {
                    form.Show();
                    form.SearchQuery = "C";
                    var results = Child<ExtendedListView>(form, "resultsExtendedListView");
                    // The matches may arrive from another thread, so the loop pumps messages for
                    // up to about two seconds, 100 passes of 20 ms, until an item appears.
                    for (int i = 0; i < 100 && results.Items.Count == 0; i++)
                    {
                        System.Threading.Thread.Sleep(20);
                        Application.DoEvents();
                    }
                    // Of Ann, Bob and Cy, only Cy matches C.
                    Assert.Equal(new[] { "Cy" }, results.Items.Cast<ListViewItem>().Select(item => item.Text));
                    results.Items[0].Selected = true;
                    // Selecting the item gives its Id, 3, as the value and its Name as the display
                    // name.
                    Assert.Equal(3, form.SelectedValue);
                    Assert.Equal("Cy", form.SelectedDisplayName);
                }
            });
        }

        [Fact]
        public void LookupResolvesATypedPrefixToItsRecord()
        {
            var other = new TextBox();
            Ui.OnForm(() => new LookupUserControl { DataSource = new PeopleLookup(), DisplayMember = "Name", ValueMember = "Id" }, (lookup, form) =>
            {
                form.Controls.Add(other);
                var text = lookup.Controls.OfType<LookupTextBox>().Single();
                // Bo is a prefix of Bob only, so leaving the box resolves it to the full name and
                // Id 2.
                Ui.Type(text, "Bo");
                other.Focus();
                Application.DoEvents();
                Assert.Equal("Bob", lookup.Text);
                Assert.Equal(2, lookup.SelectedValue);
            });
        }

        [Fact]
        public void WarningProviderMarksControlsOfTheFieldsWithWarnings()
        {
            var order = new Order { Name = "Al" };
            order.Warnings["Name"] = "The name is short.";
            var name = new TextBox();
            Ui.OnForm(() => new Panel(), (panel, form) =>
            {
                form.Controls.Add(name);
                DataBindingHelpers.BindTextBoxText(name, order, "Name");
                // Only DataSource is set here, while
                // WarningProviderTakesTheDataMemberBeforeTheDataSource also sets DataMember first.
                var provider = new WarningProvider(form) { DataSource = order };
                Assert.Equal("The name is short.", provider.GetError(name));
            });
        }

        [Fact]
        public void BindersCarryValuesBothWays()
        {
            // Every value differs from the controls' defaults, so the binding shows in both
            // directions.
            var person = new Person { Id = 2, Name = "Ann", Age = 41, Active = true };
            var name = new TextBox();
            var age = new NumberBox();
            var active = new CheckBox();
            var lookup = new LookupUserControl { DataSource = new PeopleLookup(), DisplayMember = "Name", ValueMember = "Id" };
            Ui.OnForm(() => new Panel { Dock = DockStyle.Fill }, (panel, form) =>
            {
                panel.Controls.AddRange(new Control[] { name, age, active, lookup });
                DataBindingHelpers.BindTextBoxText(name, person, "Name");
                DataBindingHelpers.BindNumberBoxValue(age, person, "Age");
                DataBindingHelpers.BindCheckBoxChecked(active, person, "Active");
                // The lookup binds to Id 2, which PeopleLookup resolves to Bob.
                DataBindingHelpers.BindLookupUserControl(lookup, person, "Id");
                Assert.Equal(new[] { "Ann", "41" }, new[] { name.Text, age.Text });
                Assert.True(active.Checked);

                name.Text = "Bo";
                age.Text = "42";
                active.Checked = false;
                // ValidateChildren pushes the controls' values back into the person.
                form.ValidateChildren();
                // Age comes back as 42m, because Person.Age is a decimal.
                Assert.Equal(new object[] { "Bo", 42m, false }, new object[] { person.Name, person.Age, person.Active });

                Assert.Equal("Bob", lookup.Text);
                // Choosing Id 3 and validating again writes 3 into person.Id.
                lookup.SelectedValue = 3;
                form.ValidateChildren();
                Assert.Equal(3, person.Id);
                // GetItemText reads Name through the given property descriptors and returns the
                // edited value.
                Assert.Equal("Bo", DataBindingHelpers.GetItemText(person, "Name", TypeDescriptor.GetProperties(person)));
                // With its second argument true the list starts with All. For Shade, it holds only
                // Light after that.
                Assert.Equal(new[] { "All", "Light" }, DataBindingHelpers.EnumToList(typeof(Shade), true).Select(p => p.Key));
            });
        }

        [Fact]
        public void FirstErrorInTabOrderGetsTheBalloonOnItsTabPage()
        {
            // There are two errors: Name, bound to a TabIndex 1 box on the first tab, and Active,
            // bound to a TabIndex 0 check box on the second tab.
            var order = new Order { Name = "" };
            order.Errors["Name"] = "Name is required.";
            order.Errors["Active"] = "Tick to confirm.";
            var tabs = new TabControl { Dock = DockStyle.Fill };
            var first = new TabPage("First");
            var second = new TabPage("Second");
            var name = new TextBox { TabIndex = 1 };
            var active = new CheckBox { TabIndex = 0 };
            Ui.OnForm(() => tabs, (t, form) =>
            {
                tabs.TabPages.AddRange(new[] { first, second });
                first.Controls.Add(name);
                second.Controls.Add(active);
                DataBindingHelpers.BindTextBoxText(name, order, "Name");
                DataBindingHelpers.BindCheckBoxChecked(active, order, "Active");
                // Name wins over Active although Active has the lower TabIndex, because the first
                // page comes before the second in tab order. The balloon's page is selected and
                // its control focused.
                DataBindingHelpers.ShowBalloonForFirstError(order, form.BindingContext[order]);
                Assert.Same(first, tabs.SelectedTab);
                Assert.True(name.Focused);

                // With the Name error gone, Active is the next error, so the second page is
                // selected and the removal event carries the check box.
                order.Errors.Remove("Name");
                RemoveBalloonEventArgs raised = null;
                EventHandler<RemoveBalloonEventArgs> handler = (s, e) => raised = e;
                // The event is static, so the handler is removed in finally to keep it from
                // reaching other tests.
                DataBindingHelpers.RemoveBalloonHandlersRequired += handler;
                try
                {
                    DataBindingHelpers.ShowBalloonForFirstError(order, form.BindingContext[order]);
                }
                finally
                {
                    DataBindingHelpers.RemoveBalloonHandlersRequired -= handler;
                }
                Assert.Same(second, tabs.SelectedTab);
                Assert.Same(active, raised.Control);
            });
        }

        [Fact]
        public void ExtendedLinkLabelRaisesLinkClickedWithTheLinkText()
        {
            Ui.OnForm(() => new ExtendedLinkLabel { Text = "Review the License Agreement and Privacy Policy", Width = 400 }, (label, form) =>
            {
                // LinkArea(11, 17) covers "License Agreement" and LinkArea(33, 14) covers "Privacy
                // Policy" in the label text.
                label.Links.Add(new Link { LinkArea = new LinkArea(11, 17) });
                label.Links.Add(new Link { LinkArea = new LinkArea(33, 14) });
                string clicked = null;
                label.LinkClicked += (s, e) => clicked = e.LinkText;
                // Character 35 lies inside "Privacy Policy". The point is moved 2 pixels right and
                // 3 pixels down to land on the glyph.
                Point at = label.GetPositionFromCharIndex(35);
                var wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
                // A mouse message carries y in the high 16 bits of lParam and x in the low 16
                // bits.
                IntPtr position = (IntPtr)(((at.Y + 3) << 16) | (at.X + 2));
                // 0x201 and 0x202 are the Win32 left-button down and up messages, sent straight to
                // WndProc through reflection. A wParam of 1 marks the left button as held on the
                // down message.
                foreach (int message in new[] { 0x201, 0x202 })
                    wndProc.Invoke(label, new object[] { Message.Create(label.Handle, message, (IntPtr)(message == 0x201 ? 1 : 0), position) });
                Assert.Equal("Privacy Policy", clicked);
            });
        }

        [Fact]
        public void ColorPickerAndExtendedComboBoxDrawTheirItemsAndHonourReadOnly()
        {
            Ui.OnForm(() => new ColorPicker(), (picker, form) =>
            {
                picker.SelectedColor = Color.Red;
                Assert.Equal(Color.Red, picker.SelectedColor);
                // Transparent is stored as it is, not replaced by another color.
                picker.SelectedColor = Color.Transparent;
                Assert.Equal(Color.Transparent, picker.SelectedColor);
                // Dropping the list down and pumping messages makes the picker draw its items.
                picker.DroppedDown = true;
                Application.DoEvents();
                picker.DroppedDown = false;

                var combo = new ExtendedComboBox { DataSource = new[] { "One", "Two" } };
                form.Controls.Add(combo);
                combo.SelectedIndex = 1;
                Assert.Equal("Two", combo.Text);
                // ReadOnly disables the combo box.
                combo.ReadOnly = true;
                Assert.False(combo.Enabled);

                var names = new DataTable();
                names.Columns.Add("Name");
                names.Rows.Add("Only");
                // This combo box is owner-drawn and bound to a DataTable, so its item text comes
                // through DisplayMember from each row.
                var bound = new ExtendedComboBox { DrawMode = DrawMode.OwnerDrawFixed, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name", DataSource = names };
                form.Controls.Add(bound);
                bound.DroppedDown = true;
                Application.DoEvents();
                bound.DroppedDown = false;

                // Items are added with a text and a value. An ImageList is set and later removed,
                // after which the box draws in Normal mode.
                var plain = new ExtendedComboBox { ImageList = new ImageList() };
                plain.ExtendedComboBoxItems.Add(new ExtendedComboBoxItem("One", null));
                plain.ExtendedComboBoxItems.Add(new ExtendedComboBoxItem("Two", 2));
                form.Controls.Add(plain);
                // SelectedValue 2 selects the item whose value is 2.
                plain.SelectedValue = 2;
                Assert.Equal("Two", plain.Text);
                plain.ImageList = null;
                Assert.Equal(DrawMode.Normal, plain.DrawMode);
            });
        }

        [Fact]
        public void ExtendedDataGridShowsItsColumnStyles()
        {
            var people = Person.List();
            Ui.OnForm(() => new ExtendedDataGrid { Dock = DockStyle.Fill }, (grid, form) =>
            {
                // A table style applies to the source whose list name matches MappingName. For a
                // BindingList<Person>, GetType().Name is BindingList`1.
                var style = new ExtendedDataGridTableStyle { MappingName = people.GetType().Name };
                grid.TableStyles.Add(style);
                style.GridColumnStyles.Add(new ExtendedDataGridTextBoxColumn { MappingName = "Name", HeaderText = "Name" });
                style.GridColumnStyles.Add(new ExtendedDataGridComboBoxColumn { MappingName = "Id", HeaderText = "Kind",
                    DataSource = new[] { new Person { Id = 1, Name = "First" }, new Person { Id = 2, Name = "Second" } }, DisplayMember = "Name", ValueMember = "Id" });
                style.GridColumnStyles.Add(new ExtendedDataGridButtonColumn { MappingName = "Active", HeaderText = "Go" });
                style.GridColumnStyles.Add(new ExtendedDataGridImageColumn { MappingName = "Age", HeaderText = "Image", ImageList = new ImageList() });
                grid.DataSource = people;
                form.Refresh();
                // The indexer takes the row, then the column. Row 1 is Bob, and the combo column
                // shows Second for Bob's Id 2.
                Assert.Equal("Bob", grid[1, 0]);
                Assert.Equal("Second", grid[1, 1]);
            });
        }

        [Fact]
        public void DataSourcePickerReadsAndWritesConnectionStrings()
        {
            Ui.OnForm(() => new DataSourcePicker(), (picker, form) =>
            {
                picker.ConnectionString = "Data Source=db1;Initial Catalog=Sales;User ID=app;Password=pw";
                // The picker builds the string again: Initial Catalog comes back as Database, and
                // a trailing semicolon is added.
                Assert.Equal("Data Source=db1;Database=Sales;User ID=app;Password=pw;", picker.ConnectionString);
                picker.ConnectionString = "Data Source=db2;Database=Crm;Integrated Security=SSPI";
                Assert.Equal("Data Source=db2;Database=Crm;Integrated Security=SSPI;", picker.ConnectionString);
                picker.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=C:\db\sales.mdb;User ID=me;Password=pw";
                // An OLE DB string with a Provider keeps its keys as given, and only the semicolon
                // is added.
                Assert.Equal(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=C:\db\sales.mdb;User ID=me;Password=pw;", picker.ConnectionString);
            });
        }
    }
}
