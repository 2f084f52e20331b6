/*
 * Windows Forms tests for single controls of the component library, plus the small data types they
 * bind to. Person and its List supply items. PeopleLookup answers keyword searches either at once
 * through FillMatches or from a thread-pool task that raises MatchesAvailable. PersonRow is a
 * repeater row template, and Choice raises a change for all properties. The tests show and paint
 * every exported control, then cover NumberBox filtering and clamping, RadioButtonPanel rebinding,
 * lookup edits, list view sorting, the warning provider and null dates.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using TELTANOR.Components;
using TELTANOR.Components.Data;
using TELTANOR.Components.Windows.Forms;
using Xunit;

namespace TELTANOR.Tests.WindowsForms
{
    /// <summary>
    /// Only Name raises PropertyChanged, so bound controls see later changes to Name but not to Id,
    /// Age or Active.
    /// </summary>
    public class Person : INotifyPropertyChanged
    {
        string name;
        public int Id { get; set; }
        public string Name { get { return name; } set { name = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name")); } }
        public decimal Age { get; set; }
        public bool Active { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each call returns a new list, so a test can change it freely. The ages 10, 2 and 33 sort
        /// in a different order from the ids 1, 2 and 3.
        /// </summary>
        public static BindingList<Person> List()
        {
            return new BindingList<Person> {
                new Person { Id = 1, Name = "Ann", Age = 10 }, new Person { Id = 2, Name = "Bob", Age = 2 }, new Person { Id = 3, Name = "Cy", Age = 33 } };
        }
    }

    /// <summary>A search over a list of people, answering at once or from a worker thread.</summary>
    public class PeopleLookup : IAsyncLookupList
    {
        readonly BindingList<Person> people = Person.List();
        public IBindingList Matches { get; private set; }
        public event EventHandler<MatchesAvailableEventArgs> MatchesAvailable;
        public event EventHandler Refreshed;

        public void FillMatches(string keyword, KeywordSearchType searchType)
        {
            // All ignores the keyword. Exact, StartsWith and any other search type, which falls to
            // Contains, compare the keyword against Name.
            Matches = new BindingList<Person>(people.Where(p => searchType == KeywordSearchType.All
                || (searchType == KeywordSearchType.Exact ? p.Name == keyword
                : searchType == KeywordSearchType.StartsWith ? p.Name.StartsWith(keyword) : p.Name.Contains(keyword))).ToList());
        }

        public void FillMatchesAsync(string keyword, KeywordSearchType searchType)
        {
            // FillMatches runs on a thread-pool task, so MatchesAvailable is raised off the UI
            // thread, and Matches is already set when it fires.
            Task.Run(() => { FillMatches(keyword, searchType); MatchesAvailable?.Invoke(this, new MatchesAvailableEventArgs(Matches)); });
        }

        public string GetDisplayName(object value)
        {
            // Id.Equals(value) is true only for a boxed int with the same number. A value that
            // matches no person makes First throw.
            return people.First(p => p.Id.Equals(value)).Name;
        }
    }

    public class PersonRow : DataRepeaterRow
    {
        public readonly TextBox NameBox = new TextBox { Left = 40 };
        public PersonRow()
        {
            Controls.Add(NameBox);
            // Maps NameBox to the Name property of the item each row shows.
            SetMappingName(NameBox, "Name");
        }
    }

    /// <summary>A record that reports "every property changed" (a null property name).</summary>
    public class Choice : INotifyPropertyChanged
    {
        public int Kind { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A null property name means that every property changed. This is the only way Kind
        /// reports a change, because its setter raises nothing.
        /// </summary>
        public void ChangedAll() { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null)); }
    }

    [Collection("Windows Forms")]
    public class ControlsTests
    {
        [Fact]
        public void EveryPublicControlShowsAndPaintsOnAForm()
        {
            // Activator needs a concrete type with a parameterless constructor, so abstract types
            // and types without one are left out.
            var types = typeof(NumberBox).Assembly.GetExportedTypes()
                .Where(t => typeof(Control).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Where(t => t != typeof(LookupTextBox)).ToList(); // the text box inside LookupUserControl
            // Makes sure the reflection query really reaches the library's controls.
            Assert.Contains(typeof(ExtendedLinkLabel), types);
            Ui.Run(() =>
            {
                foreach (Type type in types)
                {
                    var control = (Control)Activator.CreateInstance(type);
                    // A control that is itself a form is shown directly, and any other control is
                    // hosted on a new Windows8Form.
                    Form form = control as Form ?? new Windows8Form();
                    if (control != form)
                        form.Controls.Add(control);
                    if (control is LookupUserControl)
                        ((LookupUserControl)control).DataSource = new PeopleLookup();
                    if (!(control is DateTimePicker || control is Form))
                        control.Text = "Text of " + type.Name;
                    form.Show();
                    // DoEvents lets the show and layout messages run before the forced repaint, so
                    // an error while painting surfaces inside this loop.
                    Application.DoEvents();
                    form.Refresh();
                    form.Close();
                    form.Dispose();
                }
            });
        }

        [Fact]
        public void NumberBoxFiltersKeysAndKeepsDialPrefixesOnLeave()
        {
            var other = new TextBox();
            // The box allows empty text, has a maximum of 9999, keeps at most four significant
            // figures, also allows * and #, keeps leading zeros and does not trim zeros.
            Ui.OnForm(() => new NumberBox { AllowEmpty = true, Maximum = 9999, MaxSignificantFigures = 4, OtherAllowedChars = "*#",
                PreserveLeadingZeros = true, TrimInsignificantZeros = false, Text = "" }, (box, form) =>
            {
                form.Controls.Add(other);
                // Of 0a0 the letter is dropped. The two zeros also survive losing focus because
                // PreserveLeadingZeros is set.
                Ui.Type(box, "0a0");
                Assert.Equal("00", box.Text);
                other.Focus();
                Application.DoEvents();
                Assert.Equal("00", box.Text);

                box.Text = "";
                // A dial prefix made of the extra allowed characters stays unchanged when focus
                // leaves.
                Ui.Type(box, "*82#");
                other.Focus();
                Application.DoEvents();
                Assert.Equal("*82#", box.Text);

                box.Text = "";
                Ui.Type(box, "123456");
                Assert.Equal("1234", box.Text);
            });
            // Values above Maximum are clamped to 100, whether 250 is entered before focus leaves
            // or assigned to Text in code.
            Ui.OnForm(() => new NumberBox { Maximum = 100, TrimInsignificantZeros = false }, (box, form) =>
            {
                // A new TextBox is needed, because the first one was added to the previous form.
                form.Controls.Add(other = new TextBox());
                box.SelectAll();
                Ui.Type(box, "250");
                other.Focus();
                Application.DoEvents();
                Assert.Equal("100", box.Text);
                Assert.Equal(100m, box.Value);
                box.Text = "250";
                Assert.Equal("100", box.Text);
            });
        }

        [Fact]
        public void RadioButtonPanelRebindsOnAnAllPropertiesChangeAndLeavesAReplacedSourceAlone()
        {
            var choice = new Choice { Kind = 1 };
            var one = new RadioButton { Tag = 1 };
            var two = new RadioButton { Tag = 2, Top = 30 };
            Ui.OnForm(() => new RadioButtonPanel(), (panel, form) =>
            {
                panel.Controls.Add(one);
                panel.Controls.Add(two);
                panel.ValueMember = "Kind";
                // Each button's Tag is compared with Kind to decide which button is checked, so
                // Kind 1 checks one.
                panel.DataSource = choice;
                Assert.True(one.Checked);
                choice.Kind = 2;
                choice.ChangedAll();
                // Kind changed without an event of its own, so only the all-properties change
                // makes the panel reread it.
                Assert.True(two.Checked);

                // The panel is switched to a list and then to null. Moving the list's position
                // afterwards must not reach the panel.
                var people = Person.List();
                panel.ValueMember = "Id";
                panel.DataSource = people;
                panel.DataSource = null;
                form.BindingContext[people].Position = 1;

                // The handler is attached after the position change, so the count covers only
                // checking two.
                int changes = 0;
                panel.SelectionChanged += (s, e) => changes++;
                two.Checked = true;
                Assert.Equal(2, changes);
            });
        }

        [Fact]
        public void LookupReportsTheValueDroppedByAnEditAndTakesANullSource()
        {
            Ui.OnForm(() => new LookupUserControl { DataSource = new PeopleLookup(), DisplayMember = "Name", ValueMember = "Id" }, (lookup, form) =>
            {
                // Setting SelectedValue to 2 looks up Bob through the data source.
                lookup.SelectedValue = 2;
                Assert.Equal("Bob", lookup.Text);
                int raised = 0;
                lookup.SelectedValueChanged += (s, e) => raised++;
                var text = lookup.Controls.OfType<LookupTextBox>().Single();
                // Editing the text away from the selected name clears SelectedValue and raises
                // SelectedValueChanged exactly once.
                text.Text = "Bo";
                Assert.Null(lookup.SelectedValue);
                Assert.Equal(1, raised);
                text.Text = "";
                // Setting a null source after the text is cleared must not throw.
                lookup.DataSource = null;
            });
        }

        [Fact]
        public void ExtendedListViewClearsTheSortColumnAndRefreshesTheEditedRowWhenSorted()
        {
            var people = Person.List();
            Ui.OnForm(() => new ExtendedListView { View = View.Details, Dock = DockStyle.Fill, ValueMember = "Id", AutoGenerateColumns = true }, (view, form) =>
            {
                view.DataSource = people;
                // DoEvents lets the list view fill from the source before sorting starts.
                Application.DoEvents();
                view.SortOrder = SortOrder.Ascending;
                // Column 1 is Age, so an ascending sort puts Bob, aged 2, first.
                view.SortColumn = 1;
                Assert.Equal("Bob", view.Items[0].Text);
                people[0].Name = "Anne";
                // The edited item is found by its Tag, because sorting moved it away from index 0.
                // Its text must follow the change to Name.
                Assert.Equal("Anne", view.Items.Cast<ListViewItem>().Single(i => i.Tag == people[0]).Text);
                // -1 clears the sort column and must not throw.
                view.SortColumn = -1;
            });
        }

        [Fact]
        public void WarningProviderTakesTheDataMemberBeforeTheDataSource()
        {
            var order = new Order { Name = "Al" };
            // Order's indexer returns this warning for Name.
            order.Warnings["Name"] = "The name is short.";
            var name = new TextBox();
            Ui.OnForm(() => new Panel(), (panel, form) =>
            {
                form.Controls.Add(name);
                DataBindingHelpers.BindTextBoxText(name, order, "Name");
                // The initializer sets DataMember to empty before DataSource, and the warning must
                // still be found for the bound box.
                var provider = new WarningProvider(form) { DataMember = "", DataSource = order };
                Assert.Equal("The name is short.", provider.GetError(name));
            });
        }

        [Fact]
        public void ExtendedDateTimePickerShowsNoDateForANullValue()
        {
            Ui.OnForm(() => new ExtendedDateTimePicker { ShowCheckBox = true }, (picker, form) =>
            {
                int raised = 0;
                picker.CheckedChanged += (s, e) => raised++;
                // DBNull stays the value, the custom format becomes a single space so that no date
                // shows, and CheckedChanged fires once.
                picker.DBValue = DBNull.Value;
                Assert.Equal(DBNull.Value, picker.DBValue);
                Assert.Equal(" ", ((DateTimePicker)picker).CustomFormat);
                Assert.Equal(1, raised);
                // A real date brings back the Long format.
                picker.DBValue = new DateTime(2020, 1, 2);
                Assert.Equal(DateTimePickerFormat.Long, ((DateTimePicker)picker).Format);
                // Setting NullableValue to null blanks the shown text the same way DBNull does.
                picker.NullableValue = null;
                Assert.Equal(" ", ((DateTimePicker)picker).CustomFormat);
            });
        }
    }
}
