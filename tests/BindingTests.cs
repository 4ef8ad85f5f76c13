/*
 * Tests how controls whose IDs name a data field, such as txt_Name_D1, are bound to object
 * properties, dictionary entries and DataRow columns by a panel, by static helpers over a control
 * tree, and by posted form values. The digits in an ID and the int argument of LoadData, SaveData,
 * ClearData and SetDisabled together decide which controls take part, as the tag test shows case
 * by case. Each test builds its own controls and runs its calls in order on one panel, so each
 * step starts from the control and container state the previous step left behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebControls.Web.UI;
using WebHelper.Web.UI;
using Xunit;

namespace Tests
{
    public class BindingTests
    {
        /// <summary>
        /// Holds one property of each kind the binding converts: string, int, bool, an enum and a
        /// nullable enum.
        /// </summary>
        public class Person
        {
            public string Name { get; set; }
            public int Age { get; set; }
            public bool Active { get; set; }
            public Level Level { get; set; }
            public Level? Rank { get; set; }
            public string Note { get; set; }
        }

        /// <summary>A BindingControl whose ControlTemplate holds the given controls, initialised as a page would.</summary>
        class Panel : BindingControl
        {
            /// <summary>
            /// ControlTemplate is set before OnInit because the tests expect the template's
            /// controls to be bound once OnInit has run, and no page runs the life cycle here.
            /// </summary>
            public Panel(params Control[] controls)
            {
                ControlTemplate = new Template(controls);
                OnInit(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adds the very control instances it was given, so the tests can read and change those
        /// controls directly.
        /// </summary>
        class Template : ITemplate
        {
            readonly Control[] controls;

            public Template(Control[] controls) { this.controls = controls; }

            public void InstantiateIn(Control container)
            {
                foreach (Control c in controls) container.Controls.Add(c);
            }
        }

        /// <summary>
        /// A TextBox with the given ID, empty unless text is given.
        /// </summary>
        static TextBox Text(string id, string text = "")
        {
            return new TextBox { ID = id, Text = text };
        }

        /// <summary>
        /// Offers the items "0" and "2"; loading Level.High selects "2".
        /// </summary>
        static DropDownList Levels()
        {
            DropDownList list = new DropDownList { ID = "ddl_Level_D1" };
            list.Items.Add("0");
            list.Items.Add("2");
            return list;
        }

        /// <summary>
        /// Uses one panel of six controls across objects, dictionaries, DataRows and a Type as the
        /// container, in order.
        /// </summary>
        [Fact]
        public void PanelLoadsAndSavesObjectsDictionariesAndRows()
        {
            TextBox name = Text("txt_Name_D1"), age = Text("txt_Age_D1");
            CheckBox active = new CheckBox { ID = "chk_Active_D1" };
            DropDownList level = Levels(), rank = Levels();
            rank.ID = "ddl_Rank_D1";
            Panel panel = new Panel(name, age, active, level, rank, new Label { ID = "lbl_Note_D1" });
            // Loading turns the int 5 into "5", the bool into Checked and both enums into the
            // matching item value.
            panel.LoadData(new Person { Name = "Ann", Age = 5, Active = true, Level = Level.High, Rank = Level.High }, 0);
            Assert.Equal(new object[] { "Ann", "5", true, "2", "2" }, new object[] { name.Text, age.Text, active.Checked, level.SelectedValue, rank.SelectedValue });

            // The surrounding spaces are gone after saving, and the Label bound to Note saves ""
            // rather than null.
            name.Text = " Zed ";
            age.Text = "7";
            Person p = panel.SaveData<Person>(0);
            Assert.Equal(new object[] { "Zed", 7, true, Level.High, Level.High, "" }, new object[] { p.Name, p.Age, p.Active, p.Level, p.Rank, p.Note });

            // Into a dictionary, the text box value stays the string "7", the checkbox is stored
            // as 1 and the dropdown as "2", while the existing Note key is removed.
            IDictionary d = new Hashtable { { "Note", "old" } };
            panel.SaveData(d, 0);
            Assert.Equal(new object[] { "Zed", "7", 1, "2", null }, new[] { d["Name"], d["Age"], d["Active"], d["Level"], d["Note"] });
            Assert.False(d.Contains("Note"));

            // With a DataTable as container, SaveData(0) returns a new row that fills only the
            // table's columns, converts Age to int and is not added to Rows.
            DataTable table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Age", typeof(int));
            panel.DataContainer = table;
            DataRow row = (DataRow)panel.SaveData(0);
            Assert.Equal(new object[] { "Zed", 7 }, row.ItemArray);
            Assert.Equal(0, table.Rows.Count);
            // Empty text saved into the int column gives DBNull.
            age.Text = "";
            panel.SaveData(row, 0);
            Assert.Equal(DBNull.Value, row["Age"]);
            // With a row as container, SaveData(0) returns a new row rather than that row, still
            // carrying DBNull for Age.
            panel.DataContainer = row;
            DataRow fresh = (DataRow)panel.SaveData(0);
            Assert.Equal(new object[] { "Zed", DBNull.Value }, fresh.ItemArray);
            Assert.NotSame(row, fresh);
            // A DBNull value loads as an empty box.
            panel.LoadData(row, 0);
            Assert.Equal("", age.Text);

            // With a Type as container, SaveData(0) creates an instance of that type.
            panel.DataContainer = typeof(Person);
            Assert.Equal("Zed", ((Person)panel.SaveData(0)).Name);
            // Age 0 loads as an empty box here, unlike 5 earlier.
            panel.LoadData(new Person(), 0);
            Assert.Equal("", age.Text);
            // No object is given and the container is only a Type, so loading throws exactly
            // Exception.
            Assert.Throws<Exception>(() => panel.LoadData(0));
            // A null dictionary value empties the box.
            panel.LoadData(new Hashtable { { "Name", null } }, 0);
            Assert.Equal("", name.Text);
        }

        /// <summary>
        /// Five text boxes carry different tags, and each call's argument selects which of them are
        /// used.
        /// </summary>
        [Fact]
        public void TagsChooseWhichFieldsLoadSaveClearAndDisable()
        {
            TextBox name = Text("txt_Name_D1"), age = Text("txt_Age_D2E2"), note = Text("txt_Note_D2E4");
            TextBox kept = Text("txt_Active_D4E1", "1"), nulls = Text("txt_Level_D4E8");
            Panel panel = new Panel(name, age, note, kept, nulls);
            // With 2, only note (D2E4) loads; name (D1) and age (D2E2) stay empty.
            panel.LoadData(new Person { Name = "Ann", Age = 5, Note = "n" }, 2);
            Assert.Equal(new[] { "", "", "n" }, new[] { name.Text, age.Text, note.Text });
            // With 1, name loads.
            panel.LoadData(new Person { Name = "Ann" }, 1);
            Assert.Equal("Ann", name.Text);

            IDictionary d = new Hashtable();
            // Saving with 0 writes only Active, Level and Name; Level is saved as null although
            // its box is empty, and Active keeps the box's "1".
            panel.SaveData(d, 0);
            Assert.Equal(new[] { "Active", "Level", "Name" }, d.Keys.Cast<string>().OrderBy(k => k));
            Assert.Null(d["Level"]);
            Assert.Equal("1", d["Active"]);

            // ClearData(4) leaves both name and kept as they were.
            panel.ClearData(4);
            Assert.Equal(new[] { "Ann", "1" }, new[] { name.Text, kept.Text });
            // SetDisabled(0) disables all but kept.
            panel.SetDisabled(0);
            Assert.Equal(new[] { false, false, false, true, false }, new[] { name, age, note, kept, nulls }.Select(t => t.Enabled));
            d.Clear();
            // Once disabled, controls are no longer saved, so only Active is written.
            panel.SaveData(d, 0);
            Assert.Equal(new[] { "Active" }, d.Keys.Cast<string>());
        }

        /// <summary>
        /// One panel with a single Age box covers the Initial event, a failed conversion, the
        /// locked control tree and rendering.
        /// </summary>
        [Fact]
        public void InitialEventBadValuesTemplateAndRendering()
        {
            TextBox age = Text("txt_Age_D1", "old");
            Panel panel = new Panel(age) { ID = "bp", CssClass = "box", Style = "width:1px" };
            // LoadData(0) with no container set raises Initial first, then loads from the
            // container the handler supplies: Age 3 shows as "3".
            panel.Initial += (s, e) => ((BindingPanel)s).DataContainer = new Person { Age = 3 };
            panel.LoadData(0);
            Assert.Equal("3", age.Text);
            age.Text = "old";
            // A failed conversion names the control ID, the text and the target type in the
            // message.
            Assert.Equal("'txt_Age_D1' convert 'old' to Type 'Int32' failed.", Assert.Throws<Exception>(() => panel.SaveData(new Person(), 0)).Message);
            // After OnInit, controls can no longer be added directly, and ControlTemplate cannot
            // be replaced.
            Assert.Throws<InvalidOperationException>(() => panel.Controls.Add(new Label()));
            Assert.Throws<InvalidOperationException>(() => panel.ControlTemplate = null);

            StringWriter html = new StringWriter();
            panel.RenderControl(new HtmlTextWriter(html));
            // The first render writes a div carrying the panel's ID, class and style around the
            // bound input.
            Assert.Matches("^<div id=\"bp\" class=\"box\" style=\"width:1px\">\\s*<input .*txt_Age_D1.*</div>$", html.ToString().Replace("\n", ""));
            // A second render of the same panel writes nothing.
            panel.RenderControl(new HtmlTextWriter(html = new StringWriter()));
            Assert.Equal("", html.ToString());
        }

        [Fact]
        public void StaticHelpersBindControlTreesAndPostedValues()
        {
            TextBox name = Text("txt_Name_D1"), hidden = Text("txt_Note_D1");
            // Only the placeholder named plh_Box_ is searched: name inside it is found, hidden
            // inside other is not.
            PlaceHolder box = new PlaceHolder { ID = "plh_Box_" }, other = new PlaceHolder { ID = "other" };
            box.Controls.Add(name);
            other.Controls.Add(hidden);
            Control root = new Control();
            root.Controls.Add(box);
            root.Controls.Add(other);
            Assert.Equal(new[] { "Name" }, BindingPanel.GetControlValueObjects(root).Select(c => c.DataField));
            // hidden stays empty although Note has a value, because it lies outside the searched
            // placeholder.
            BindingPanel.LoadData(root, new Person { Name = "Ann", Note = "n" }, 0);
            Assert.Equal(new[] { "Ann", "" }, new[] { name.Text, hidden.Text });

            // Posted keys are the control IDs; "plain" does not follow the pattern and is ignored.
            NameValueCollection posted = new NameValueCollection { { "txt_Name_D1", "Bo" }, { "txt_Age_D2", "4" }, { "txt_Level_D1E4", "2" }, { "txt_Note_D1E8", "" }, { "plain", "x" } };
            ControlValueObject tagged = BindingPanel.GetControlValueObjects(posted)["Level"];
            // "D1E4" gives DataTag 1 and ExtenTag 4, and ValidateTag 0 because the ID gives none.
            Assert.Equal(new[] { 1, 4, 0 }, new[] { tagged.DataTag, tagged.ExtenTag, tagged.ValidateTag });
            // With 2, only txt_Age_D2 is taken: Name stays null, Age becomes 4 and Level ends as
            // Level.Low.
            Person p = BindingPanel.SaveData<Person>(posted, 2);
            Assert.Equal(new object[] { null, 4, Level.Low }, new object[] { p.Name, p.Age, p.Level });
            // A null collection gives null.
            Assert.Null(BindingPanel.SaveData<Person>(null, 0));
            IDictionary d = new Hashtable { { "Name", "keep" } };
            // With 1, "keep" is overwritten by "Bo" and Note is added as "".
            BindingPanel.SaveData(d, posted, 1);
            Assert.Equal(new[] { "Name=Bo", "Note=" }, d.Keys.Cast<string>().OrderBy(k => k).Select(k => k + "=" + d[k]));

            // A null string in the second object leaves the first's value (Note stays "n"), but
            // its int is copied, so Age 9 becomes 0.
            Person merged = BindingPanel.SaveData<Person>(new Person { Name = "old", Note = "n", Age = 9 }, new Person { Name = "new" });
            Assert.Equal(new object[] { "new", "n", 0 }, new object[] { merged.Name, merged.Note, merged.Age });
            IDictionary values = new Hashtable { { "Age", "5" }, { "Level", "2" }, { "Active", DBNull.Value }, { "Name", "Al" } };
            // Strings are converted to the property types ("5" to 5, "2" to Level.High), and
            // DBNull gives false.
            Person t = new Panel().TransformData<Person>(values);
            Assert.Equal(new object[] { "Al", 5, Level.High, false }, new object[] { t.Name, t.Age, t.Level, t.Active });
            // A null dictionary gives a Person with default values, and the int 2 becomes
            // Level.High.
            Assert.Equal(0, BindingPanel.TransformData2<Person>(null).Age);
            Assert.Equal(Level.High, BindingPanel.TransformData2<Person>(new Hashtable { { "Level", 2 } }).Level);
        }
    }
}
