/*
 * Builds a small form with five named controls and, once it loads, registers NumericUpDown with
 * EasyHelpString, attaches help strings to the form's controls and widens its combo box
 * drop-downs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Syrivia.EasyHelp
{
    /// <summary>
    /// The library's one short example: a form that attaches its help strings from help.xml.
    /// F1 on a control shows its help; Shift+F1 opens the editor for it.
    /// </summary>
    public class Form1 : Form
    {
        Label label1 = new Label();
        TextBox textBox1 = new TextBox();
        Button button1 = new Button();
        ComboBox comboBox1 = new ComboBox();
        NumericUpDown numericUpDown1 = new NumericUpDown();

        public Form1()
        {
            // Each control gets an explicit Name because the help tables are keyed by control
            // name, as the tests' lookups by "textBox1" show.
            label1.Name = "label1";
            label1.Text = "Name:";
            label1.Location = new Point(12, 15);
            textBox1.Name = "textBox1";
            textBox1.Location = new Point(110, 12);
            textBox1.Width = 160;
            button1.Name = "button1";
            button1.Text = "OK";
            button1.Location = new Point(110, 42);
            comboBox1.Name = "comboBox1";
            comboBox1.Location = new Point(110, 72);
            // The item is wider than the box, so InitComboBoxDropDownWidth has a drop-down to
            // widen.
            comboBox1.Items.Add("A long item that is much wider than the combo box itself");
            numericUpDown1.Name = "numericUpDown1";
            numericUpDown1.Location = new Point(110, 102);
            Controls.AddRange(new Control[] { label1, textBox1, button1, comboBox1, numericUpDown1 });
            Name = "Form1";
            Text = "EasyHelpString example";
            ClientSize = new Size(300, 140);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // This must come before InitHelpProvider, which otherwise throws. The tests show the
            // result: NumericUpDown gets its own help, and its inner parts get none.
            EasyHelpString.AddNonParentUserControl(true, new Type[] { typeof(NumericUpDown) });
            EasyHelpString.InitHelpProvider(this);
            EasyHelpString.InitComboBoxDropDownWidth(this);
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on its UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
