/*
 * Drives the EasyHelpString static API through real forms: it attaches help per control, opens the
 * Shift+F1 editor, saves help.xml, round-trips XML, merges tables, runs the merge dialog and sizes
 * combo drop-downs. The provider and the assembly table are static and outlive each test, so tests
 * add entries under their own assembly, form or file names and restore help.xml afterwards.
 * Editors and dialogs are driven by finding their private controls by name and setting them as a
 * user would. Each test form is a separate subclass so its class name selects its own entries in
 * help.xml.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static Syrivia.Tests.Ui;

namespace Syrivia.Tests
{
    public class EasyHelpStringTests
    {
        /// <summary>
        /// The lower-cased test assembly name, used as the key for the test forms' entries in the
        /// tables and in help.xml.
        /// </summary>
        const string Assem = "easyhelpstring.tests.dll";

        /// <summary>
        /// Reads what the shared provider holds for the control; null means nothing was attached.
        /// </summary>
        static string Help(Control c)
        {
            return EasyHelpString.global_hlp_provider.GetHelpString(c);
        }

        [Fact]
        public void InitHelpProvider_attaches_the_files_strings_by_the_rules()
        {
            AttachForm form = new AttachForm();
            Panel panel1 = new Panel { Name = "panel1" };
            form.Controls.Add(panel1);
            // Moving textBox1 into a panel checks that a nested control still gets its form's
            // entry.
            panel1.Controls.Add(form.textBox1);
            // Set before Show, because OnLoad reads exclude when it calls InitHelpProvider.
            form.exclude = new Control[] { form.button1 };
            form.Show();

            Assert.Equal("text box help", Help(form.textBox1));
            Assert.Null(Help(form.label1));
            Assert.Null(Help(form.button1));
            Assert.Equal("number help", Help(form.numericUpDown1));
            // NumericUpDown was registered through AddNonParentUserControl, so the control itself
            // has help but its inner child controls have none.
            foreach (Control inner in form.numericUpDown1.Controls)
                Assert.Null(Help(inner));
            // The combo box is expected to hold an empty string, not null.
            Assert.Equal("", Help(form.comboBox1));
            form.Hide();
        }

        /// <summary>
        /// Runs inside the other domain. The message is passed back through domain data because the
        /// exception does not cross to the test's domain here.
        /// </summary>
        static void CallBeforeAddNonParentUserControl()
        {
            try { EasyHelpString.InitHelpProvider(null); }
            catch (Exception ex) { AppDomain.CurrentDomain.SetData("message", ex.Message); }
        }

        [Fact]
        public void InitHelpProvider_before_AddNonParentUserControl_throws_its_own_message()
        {
            // A new AppDomain starts with fresh static fields, so AddNonParentUserControl has not
            // yet been called there, even though other tests have called it in this domain.
            AppDomain fresh = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                fresh.DoCallBack(CallBeforeAddNonParentUserControl);
                Assert.Equal("You should call AddNonParentUserControl at least once before the first call of InitHelpProvider",
                    fresh.GetData("message"));
            }
            finally
            {
                // Unloaded in finally so a failed assert does not leave the domain loaded.
                AppDomain.Unload(fresh);
            }
        }

        [Fact]
        public void Editor_commits_typed_text_under_its_language_and_updates_F1()
        {
            EditForm form = new EditForm();
            form.Show();
            // ShiftF1 holds Shift through xdotool while raising a help request, then returns the
            // single open editor.
            EditHelpString editor = ShiftF1(form.textBox1);
            Assert.Equal("textBox1", Find<TextBox>(editor, "m_txtbox_control_name").Text);
            // The class name field shows the form's full type name, namespace included.
            Assert.Equal("Syrivia.Tests.EditForm", Find<TextBox>(editor, "m_txtbox_class_name").Text);

            Find<RadioButton>(editor, "m_radio_en").Checked = true;
            TextBox input = Find<TextBox>(editor, "m_txtbox_input_help_string");
            input.Text = "typed in en";
            // Switching language commits the box's text under the language that was selected
            // before. The en text is committed here and F1 shows it at once; switching back
            // commits the zh-chs text and reloads the en text.
            Find<RadioButton>(editor, "m_radio_zh_chs").Checked = true;
            Assert.Equal("typed in en", Help(form.textBox1));
            input.Text = "typed in zh-chs";
            Find<RadioButton>(editor, "m_radio_en").Checked = true;

            Assert.Equal("typed in en", input.Text);
            Assert.Equal("typed in zh-chs", EasyHelpString.get_cached_help_str(form.textBox1, "zh-chs"));
            Assert.Equal("typed in en", Help(form.textBox1));
            // Close leaves the editor hidden.
            Find<Button>(editor, "m_btn_close").PerformClick();
            Assert.False(editor.Visible);
            form.Hide();
        }

        [Fact]
        public void Save_writes_help_xml_beside_the_library_and_an_empty_string_removes_its_language()
        {
            // help.xml sits in the library's directory. Its content is kept and restored in
            // finally because Save overwrites the file that later tests read.
            string help_xml = Path.Combine(Path.GetDirectoryName(typeof(EasyHelpString).Assembly.Location), "help.xml");
            string original = File.ReadAllText(help_xml);
            SaveForm form = new SaveForm();
            form.Show();
            try
            {
                EditHelpString editor = ShiftF1(form.textBox1);
                Find<RadioButton>(editor, "m_radio_en").Checked = true;
                // The <, & and quotes check that the saved text comes back unchanged through
                // FromXml.
                Find<TextBox>(editor, "m_txtbox_input_help_string").Text = "a < b && \"c\"";
                Find<RadioButton>(editor, "m_radio_zh_chs").Checked = true;
                // The zh-chs box is loaded with the text already stored in help.xml for SaveForm.
                Assert.Equal("saved zh-chs", Find<TextBox>(editor, "m_txtbox_input_help_string").Text);
                // Clearing the text before saving removes the zh-chs entry, which is then read
                // back as null.
                Find<TextBox>(editor, "m_txtbox_input_help_string").Text = "";
                Find<Button>(editor, "m_btn_save").PerformClick();

                Hashtable read = new Hashtable();
                EasyHelpString.FromXml(help_xml, read);
                Assert.Equal("a < b && \"c\"", HelpIn(read, Assem, "Syrivia.Tests.SaveForm", "textBox1", "en"));
                Assert.Null(HelpIn(read, Assem, "Syrivia.Tests.SaveForm", "textBox1", "zh-chs"));
                // Entries of other forms survive the save.
                Assert.Equal("text box help", HelpIn(read, Assem, "Syrivia.Tests.AttachForm", "textBox1", "en"));
            }
            finally
            {
                File.WriteAllText(help_xml, original);
                form.Hide();
            }
        }

        [Fact]
        public void Ctrl_N_moves_the_editor_to_the_next_control()
        {
            StepForm form = new StepForm();
            form.Show();
            EditHelpString editor = ShiftF1(form.textBox1);
            TextBox input = Find<TextBox>(editor, "m_txtbox_input_help_string");
            // Builds a WM_KEYDOWN message for N and passes Control|N as keyData to the protected
            // ProcessCmdKey, as the key would arrive from the box.
            object[] args = { Message.Create(input.Handle, 0x100 /*WM_KEYDOWN*/, (IntPtr)Keys.N, IntPtr.Zero), Keys.Control | Keys.N };
            typeof(Control).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(input, args);

            // TestForm sets TabIndex in the order label1, textBox1, button1, so the control after
            // textBox1 is button1.
            Assert.Equal("button1", Find<TextBox>(editor, "m_txtbox_control_name").Text);
            Find<Button>(editor, "m_btn_close").PerformClick();
            form.Hide();
        }

        [Fact]
        public void ToXml_writes_a_chosen_file_that_FromXml_reads_back()
        {
            string file = Path.GetTempFileName();
            // The one-entry list is put into the shared static table, so ToXml writes it together
            // with whatever else that table holds.
            EasyHelpString.assem_lower_name_VS_ArrayList_of_FormControl["saveas.dll"] = Table("saveas.dll", "F", "c1", "zh-cht", "saved as")["saveas.dll"];
            EasyHelpString.ToXml(file);

            Hashtable read = new Hashtable();
            EasyHelpString.FromXml(file, read);
            File.Delete(file);
            Assert.Equal("saved as", HelpIn(read, "saveas.dll", "F", "c1", "zh-cht"));
            // The temp file has been deleted, so file plus "\help.xml" points into a directory
            // that does not exist and the write must fail with an IOException.
            Assert.ThrowsAny<IOException>(() => EasyHelpString.ToXml(Path.Combine(file, "help.xml")));
        }

        [Fact]
        public void Merge_reports_only_differing_non_empty_local_texts_and_merges_new_entries()
        {
            const string assem = "mergerules.dll";
            FormControl mine = new FormControl("F");
            mine.SetHelpStr("c1", "en", "mine");
            mine.SetHelpStr("same", "en", "equal");
            // gap has only a zh-chs text locally, so its en text is empty here.
            mine.SetHelpStr("gap", "zh-chs", "only zh-chs here");
            EasyHelpString.assem_lower_name_VS_ArrayList_of_FormControl[assem] = new ArrayList { mine };

            FormControl theirs = new FormControl("F");
            theirs.SetHelpStr("c1", "en", "theirs");
            theirs.SetHelpStr("same", "en", "equal");
            theirs.SetHelpStr("gap", "en", "filled");
            theirs.SetHelpStr("new_control", "en", "new control");
            FormControl new_form = new FormControl("G");
            new_form.SetHelpStr("c2", "en", "new form");
            Hashtable others = Table("newassem.dll", "H", "c3", "en", "new assembly");
            others[assem] = new ArrayList { theirs, new_form };

            Hashtable conflict;
            // With false, only conflicts are reported. c1 differs (mine vs theirs) and is reported
            // with their text. same is equal, and gap has no local en text, so neither is
            // reported. The local table keeps "mine", and new_control is not added.
            EasyHelpString.merge_help_str(false, out conflict, others);
            Hashtable table = EasyHelpString.assem_lower_name_VS_ArrayList_of_FormControl;
            Assert.Equal(new object[] { assem }, new ArrayList(conflict.Keys).ToArray());
            FormControl conflict_form = (FormControl)((ArrayList)conflict[assem])[0];
            Assert.Equal(new object[] { "c1" }, new ArrayList(conflict_form.ControlName_VS_Lang_Help.Keys).ToArray());
            Assert.Equal("theirs", HelpIn(conflict, assem, "F", "c1", "en"));
            Assert.Equal("mine", HelpIn(table, assem, "F", "c1", "en"));
            Assert.Null(HelpIn(table, assem, "F", "new_control", "en"));

            // With true, their entries are merged in: c1 takes their text, gap gains en, and the
            // new control, form and assembly are added.
            EasyHelpString.merge_help_str(true, out conflict, others);
            Assert.Equal("theirs", HelpIn(table, assem, "F", "c1", "en"));
            Assert.Equal("filled", HelpIn(table, assem, "F", "gap", "en"));
            Assert.Equal("new control", HelpIn(table, assem, "F", "new_control", "en"));
            Assert.Equal("new form", HelpIn(table, assem, "G", "c2", "en"));
            Assert.Equal("new assembly", HelpIn(table, "newassem.dll", "H", "c3", "en"));
        }

        static MergeHelpString ShowMergeDialog(Hashtable origin, Hashtable conflict)
        {
            MergeHelpString dialog = new MergeHelpString();
            // The tables are handed over before Show, so the dialog is filled when it first
            // appears.
            dialog.set_conflict(origin, conflict);
            dialog.Show();
            return dialog;
        }

        [Fact]
        public void Merge_dialog_all_use_mine_then_OK_holds_the_local_text()
        {
            Hashtable origin = Table(Assem, "F", "textBox1", "en", "mine");
            // notloaded.dll names an assembly that is not loaded in this process, so its row
            // cannot be tied to a loaded type.
            origin["notloaded.dll"] = Table("notloaded.dll", "G", "c", "en", "mine too")["notloaded.dll"];
            Hashtable conflict = Table(Assem, "F", "textBox1", "en", "theirs");
            conflict["notloaded.dll"] = Table("notloaded.dll", "G", "c", "en", "theirs too")["notloaded.dll"];
            using (MergeHelpString dialog = ShowMergeDialog(origin, conflict))
            {
                // All use mine, then OK, writes the local texts into the conflict table for both
                // assemblies, including the one whose row the combo selection hides, while origin
                // stays unchanged.
                Find<RadioButton>(dialog, "m_radio_all_use_mine").Checked = true;
                // One assembly shown: its row is built again, the other's row is hidden. The second
                // assembly is not loaded in this process.
                Find<ComboBox>(dialog, "m_combox_assembly").SelectedIndex = 1;
                Find<Button>(dialog, "m_btn_ok").PerformClick();
            }
            Assert.Equal("mine", HelpIn(conflict, Assem, "F", "textBox1", "en"));
            Assert.Equal("mine too", HelpIn(conflict, "notloaded.dll", "G", "c", "en"));
            Assert.Equal("mine", HelpIn(origin, Assem, "F", "textBox1", "en"));
        }

        [Fact]
        public void Text_typed_into_the_merge_dialog_lands_in_its_table_and_row()
        {
            Hashtable origin = Table(Assem, "F", "textBox1", "en", "mine");
            Hashtable conflict = Table(Assem, "F", "textBox1", "en", "theirs");
            using (MergeHelpString dialog = ShowMergeDialog(origin, conflict))
            {
                // Per the asserts below, column 5 of the row holds the local text and column 7
                // holds the conflicting text.
                ListViewItem row = Find<ListView>(dialog, "m_lstview_help_str").Items[0];
                Assert.Equal("theirs", Find<TextBox>(dialog, "m_txtbox_conflict").Text);
                Find<TextBox>(dialog, "m_txtbox_conflict").Text = "edited theirs";
                // Editing the conflict box writes through to the conflict table and to column 7.
                // Editing the local box changes only column 5, and origin keeps "mine".
                Find<TextBox>(dialog, "m_txtbox_ori").Text = "edited mine";

                Assert.Equal("edited theirs", HelpIn(conflict, Assem, "F", "textBox1", "en"));
                Assert.Equal("edited theirs", row.SubItems[7].Text);
                Assert.Equal("edited mine", row.SubItems[5].Text);
                Assert.Equal("mine", HelpIn(origin, Assem, "F", "textBox1", "en"));
            }
        }

        [Fact]
        public void Combo_drop_down_fits_its_longest_item_and_never_narrows_the_box()
        {
            TestForm form = new TestForm();
            string long_item = "An item much longer than the width of any combo box here";
            form.comboBox1.Items.Add(long_item);
            // A short combo inside a panel checks that nested boxes are reached and that a
            // drop-down is never made narrower than its box: it stays at 150.
            ComboBox short_box = new ComboBox { Width = 150 };
            short_box.Items.Add("x");
            Panel panel = new Panel();
            panel.Controls.Add(short_box);
            form.Controls.Add(panel);

            EasyHelpString.InitComboBoxDropDownWidth(form);

            using (Graphics g = form.comboBox1.CreateGraphics())
                Assert.Equal((int)Math.Floor(g.MeasureString(long_item, form.comboBox1.Font).Width), form.comboBox1.DropDownWidth);
            Assert.True(form.comboBox1.DropDownWidth > form.comboBox1.Width);
            Assert.Equal(150, short_box.DropDownWidth);
            // The form was never shown, so it is disposed here directly.
            form.Dispose();
        }
    }
}
