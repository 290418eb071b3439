using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

// The library keeps its tables and its editor in static fields, and Windows Forms wants one
// thread: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Syrivia.Tests
{
    /// <summary>
    /// A caller's form, as the example builds it: OnLoad registers NumericUpDown and attaches help.
    /// </summary>
    public class TestForm : Form
    {
        public Label label1 = new Label();
        public TextBox textBox1 = new TextBox();
        public Button button1 = new Button();
        public ComboBox comboBox1 = new ComboBox();
        public NumericUpDown numericUpDown1 = new NumericUpDown();
        public Control[] exclude;

        public TestForm()
        {
            label1.Name = "label1";
            textBox1.Name = "textBox1";
            button1.Name = "button1";
            comboBox1.Name = "comboBox1";
            numericUpDown1.Name = "numericUpDown1";
            Controls.AddRange(new Control[] { label1, textBox1, button1, comboBox1, numericUpDown1 });
            for (int i = 0; i < Controls.Count; ++i)
            {
                Controls[i].Location = new Point(100, 10 + 30 * i);
                Controls[i].TabIndex = i;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EasyHelpString.AddNonParentUserControl(true, new Type[] { typeof(NumericUpDown) });
            EasyHelpString.InitHelpProvider(this, null, exclude);
        }
    }

    public class AttachForm : TestForm { }
    public class EditForm : TestForm { }
    public class SaveForm : TestForm { }
    public class StepForm : TestForm { }

    static class Ui
    {
        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static void Xdotool(string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
                p.WaitForExit();
        }

        /// <summary>Shift+F1 on the control: Shift held at the X server while help is asked for.</summary>
        public static EditHelpString ShiftF1(Control c)
        {
            Xdotool("keydown shift");
            try
            {
                typeof(Control).GetMethod("OnHelpRequested", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(c, new object[] { new HelpEventArgs(Point.Empty) });
            }
            finally
            {
                Xdotool("keyup shift");
            }
            return Application.OpenForms.OfType<EditHelpString>().Single();
        }

        /// <summary>The help text stored for a control of an assembly's form, or null.</summary>
        public static string HelpIn(Hashtable table, string lower_assem, string form, string control, string lang)
        {
            FormControl fc = new FormControl(form).find_name_matched((ArrayList)table[lower_assem]);
            return fc == null ? null : fc.GetHelpStr(control, lang);
        }

        public static Hashtable Table(string lower_assem, string form, string control, string lang, string help)
        {
            FormControl fc = new FormControl(form);
            fc.SetHelpStr(control, lang, help);
            Hashtable table = new Hashtable();
            table[lower_assem] = new ArrayList { fc };
            return table;
        }
    }
}
