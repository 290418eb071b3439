/*
 * Collects help text for one control at a time, per language, and passes it through the
 * CommitHelpString delegate to the EasyHelpString cache, which writes XML files. SetHelp is the
 * entry point: it fills the read-only boxes, picks a language radio, loads the cached text and
 * shows the window. The m_curr_assem_name, m_curr_full_class_name and m_curr_control fields name
 * the target of each commit. Edits reach m_curr_help_str through TextChanged, and
 * save_current_help_str commits that value when the language, control or window changes, and on
 * Save, Save As, Close and Merge. The prev/next buttons and the context-menu shortcuts walk the
 * tab order and switch languages by reusing the same handlers.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics;

 


namespace Syrivia
{
	/// <summary>
	/// Form used to enter and edit the help string of a control.
	/// </summary>
	public class EditHelpString : System.Windows.Forms.Form
	{
		/// <summary>
		/// Win32 message sent last when a window is destroyed; DefWndProc watches for it so pending
		/// text is saved before the window goes.
		/// </summary>
		private const int WM_NCDESTROY = 0x0082;

		private System.Windows.Forms.TextBox m_txtbox_control_name;
		private System.Windows.Forms.ToolTip m_toolTip;
		private System.Windows.Forms.TextBox m_txtbox_input_help_string;
		private System.Windows.Forms.Label m_lab_control_name;
		private System.Windows.Forms.ComboBox m_combox_language;
		private System.Windows.Forms.Label m_lab_language;
		private Label m_lab_input_help_string;
		private System.Windows.Forms.Button m_btn_save;
		private System.Windows.Forms.Button m_btn_save_as;
		private System.Windows.Forms.Label m_lab_assembly_name;
		private System.Windows.Forms.TextBox m_txtbox_assembly_name;
		private System.Windows.Forms.Label m_lab_class_name;
		private System.Windows.Forms.TextBox m_txtbox_class_name;
		private System.Windows.Forms.GroupBox m_grpbox_lang;
		private System.Windows.Forms.Button m_btn_close;
		private System.Windows.Forms.RadioButton m_radio_en;
		private System.Windows.Forms.RadioButton m_radio_zh_chs;
		private System.Windows.Forms.RadioButton m_radio_zh_cht;
		private System.Windows.Forms.Button m_btn_highlight;
		private System.Windows.Forms.Button m_btn_prev;
		private System.Windows.Forms.Button m_btn_next;
		private System.Windows.Forms.HelpProvider helpProvider1;
		private System.Windows.Forms.TextBox m_txtbox_control_text;
		private System.Windows.Forms.Label m_lab_control_text;
		private System.Windows.Forms.Button m_btn_merge;
		private System.Windows.Forms.ContextMenu m_ctx_menu_poor_man_short_cut;
		private System.Windows.Forms.MenuItem ctx_menu_prev_ctrl;
		private System.Windows.Forms.MenuItem ctx_menu_next_ctrl;
		private System.Windows.Forms.MenuItem ctx_menu_lang_en;
		private System.Windows.Forms.MenuItem ctx_menu_lang_zh_chs;
		private System.Windows.Forms.MenuItem ctx_menu_lang_zh_cht;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// False until the first SetHelp call, which alone picks the starting language radio; later
		/// calls keep whichever radio is checked.
		/// </summary>
		private bool ever_SetHelp = false;
		/// <summary>
		/// Target of the next commit. These are set only at the end of SetHelp, so during SetHelp
		/// they still name the previous control, and its pending text is committed under it.
		/// </summary>
		private string	m_curr_assem_name;
		private string  m_curr_full_class_name;
		private Control m_curr_control;
		/// <summary>
		/// Language of the checked radio, set by m_radio_en_CheckedChanged; Save, Save As and Close
		/// commit under it.
		/// </summary>
		private string	m_curr_lower_lang_str;
		/// <summary>
		/// string variable storing the latest text of the help string input box.
		/// </summary>
		private string m_curr_help_str = String.Empty; 		
		/// <summary>
		/// Built on the first context menu click; maps each language menu item to its radio button.
		/// </summary>
		private Hashtable menu_VS_radio_lang = null;

#region - - - - - - - - Constructor and Destructor - - - - -


		
		/// <summary>
		/// Requried by dedicated this form to EasyHelpString class.
		/// </summary>
		internal CommitHelpString_T 		CommitHelpString = null;
		
		/// <summary>
		/// Construuct a new dedicated help information collector form.
		/// </summary>
		public EditHelpString()
		{
			InitializeComponent();

			// set help content file message.
			Assembly asCall =  Assembly.GetCallingAssembly();
			string a_file_path = Regex.Replace(asCall.Location, @"^file:///","");
			string a_dir = Path.GetDirectoryName(a_file_path);
			m_toolTip.SetToolTip(m_btn_save,"File will be saved to: "+Path.Combine(a_dir, EasyHelpString.help_file));
		}

		/// <summary>
		/// Switches the form to a control: validates arguments, commits the previous control's
		/// pending text, loads the cached text for the new one and shows the window. An empty
		/// assembly name, a null class name or a control with an empty name throws
		/// ArgumentNullException.
		/// </summary>
		internal void SetHelp(Form		owner, 
							 string 	assembly_name, 
							 string 	full_class_name, 
							 Control 	control)
		{
			if (assembly_name==null || assembly_name.Length <1)
			{
				Debug.Assert(false, "assembly_name = null");
				throw new ArgumentNullException("assembly_name");
			}
			if (full_class_name==null)
			{
				Debug.Assert(false, "full_class_name = null");
				throw new ArgumentNullException("full_class_name");
			}
			if (control==null || control.Name==null || control.Name.Length<1)
			{
				Debug.Assert(false, "control = null");
				throw new ArgumentNullException("control");
			}			

			string lang_str = null;
			if (!ever_SetHelp)
			{
				// The control name box's Tag must hold the control before a radio is checked,
				// because the checked-changed handler reads the cached text for that Tag.
				SetHelp_init_control(assembly_name, control, full_class_name);

				// Checks the radio whose text matches the current UI language; for example, UI
				// "zh-chs" checks the "zh-CH&S" radio. Checking it also runs
				// m_radio_en_CheckedChanged, which sets m_curr_lower_lang_str. If no radio
				// matches, lang_str stays null.
				foreach (RadioButton btn in m_grpbox_lang.Controls)
				{
					if (get_lower_lang_str(btn) == EasyHelpString.get_current_ui_lang_str())
					{
						btn.Checked = true;
						lang_str = get_lower_lang_str(btn);
					}
				}

				Debug.Assert(find_checked_radio() != null, "SetHelp but no Default Checked Radio");
				ever_SetHelp = true;
			}
			else
			{
				// Commits the text typed for the previous control under the checked language while
				// the m_curr_* fields still name that control, then fills the boxes for the new
				// one.
				lang_str = get_lower_lang_str(find_checked_radio());

				save_current_help_str(lang_str);
				
				SetHelp_init_control(assembly_name, control, full_class_name);
			}
			
			// Setting Text fires TextChanged, so m_curr_help_str now holds the new control's
			// cached text instead of the previous control's.
			m_txtbox_input_help_string.Text = EasyHelpString.get_cached_help_str(control, lang_str);

			// Window Position Logic
			Owner				= owner;
			// Visible is false only before the first Show or after Close hides the form, so the
			// position is set then and otherwise left where the user dragged it.
			bool firstTime		= !Visible;
			Show();
			
			if (firstTime) 
			{
				// set position for the first time
				
				Point top_right = new Point(control.Right, control.Top);
				if (control.Parent != null) 
				{
					// Right and Top are relative to the parent, so the parent converts them to
					// screen coordinates; a control with no parent uses them unchanged.
					top_right = control.Parent.PointToScreen(top_right);
				}
				
				// The window opens at the control's top-right corner in screen coordinates.
				Location = top_right;

			}
			
			m_curr_assem_name		= assembly_name;
			m_curr_full_class_name	= full_class_name;
			m_curr_control			= control;
		}

		/// <summary>
		/// Fills the read-only boxes and gives each a tooltip so long names stay readable. The Tag
		/// on the control name box is what prev/next, highlight and the language handler use as the
		/// current control.
		/// </summary>
		private void SetHelp_init_control(string assembly_name, Control control, string full_class_name)
		{
			m_txtbox_assembly_name.Text	= assembly_name;
			m_txtbox_class_name.Text	= full_class_name;
			m_txtbox_control_name.Text	= control.Name;
			m_txtbox_control_name.Tag	= control; // hold current control onto control name textbox's tag
			m_txtbox_control_text.Text	= control.Text;

			// update hint of other controls
			m_toolTip.SetToolTip(m_txtbox_assembly_name, assembly_name);
			m_toolTip.SetToolTip(m_txtbox_class_name, full_class_name);
			m_toolTip.SetToolTip(m_txtbox_control_name, control.Name);
			m_toolTip.SetToolTip(m_txtbox_control_text, control.Text);
		}

		/// <summary>
		/// Returns the first checked radio in the language group, or null if none is checked.
		/// </summary>
		private RadioButton find_checked_radio()
		{
			foreach (RadioButton btn in m_grpbox_lang.Controls)
				if (btn.Checked)
					return btn;

			Debug.Assert(false, "not found checked radio");
			return null;
		}
				
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Override CLR's DefWndProc member to save config to local file system
		/// in case of form closed without OK button clicked.
		/// </summary>
		/// <param name="msg"></param>
		protected override void DefWndProc(ref Message msg)
		{
			// Arrives when the window is destroyed, including disposal without Close; the Save
			// handler commits pending text and writes the default XML file. Any exception is
			// swallowed here after a debug assertion, so destruction continues.
			if (msg.Msg == WM_NCDESTROY)
			{
				// When the window is destroyed, call the Save button's
				// Click event handler so nothing entered gets lost.
				try	
				{
					m_btn_save_Click(m_btn_save, null);
				}
				catch (Exception ex)
				{
					Debug.Assert(false, "The last exception from EditHelpString "+Environment.NewLine+ex.ToString());
				}
			}
			base.DefWndProc (ref msg);
		}
#endregion - - - - - - - - Constructor and Destructor - - - - -


		
#region - - - - - - - - Windows Form Designer generated code - - - - -
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_txtbox_input_help_string = new System.Windows.Forms.TextBox();
			this.m_txtbox_control_name = new System.Windows.Forms.TextBox();
			this.m_lab_control_name = new System.Windows.Forms.Label();
			this.m_btn_close = new System.Windows.Forms.Button();
			this.m_combox_language = new System.Windows.Forms.ComboBox();
			this.m_lab_language = new System.Windows.Forms.Label();
			this.m_lab_input_help_string = new System.Windows.Forms.Label();
			this.m_btn_save = new System.Windows.Forms.Button();
			this.m_btn_save_as = new System.Windows.Forms.Button();
			this.m_lab_assembly_name = new System.Windows.Forms.Label();
			this.m_txtbox_assembly_name = new System.Windows.Forms.TextBox();
			this.m_lab_class_name = new System.Windows.Forms.Label();
			this.m_txtbox_class_name = new System.Windows.Forms.TextBox();
			this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.m_radio_en = new System.Windows.Forms.RadioButton();
			this.m_grpbox_lang = new System.Windows.Forms.GroupBox();
			this.m_radio_zh_chs = new System.Windows.Forms.RadioButton();
			this.m_radio_zh_cht = new System.Windows.Forms.RadioButton();
			this.m_btn_highlight = new System.Windows.Forms.Button();
			this.m_btn_prev = new System.Windows.Forms.Button();
			this.m_btn_next = new System.Windows.Forms.Button();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.m_txtbox_control_text = new System.Windows.Forms.TextBox();
			this.m_lab_control_text = new System.Windows.Forms.Label();
			this.m_btn_merge = new System.Windows.Forms.Button();
			this.m_ctx_menu_poor_man_short_cut = new System.Windows.Forms.ContextMenu();
			this.ctx_menu_prev_ctrl = new System.Windows.Forms.MenuItem();
			this.ctx_menu_next_ctrl = new System.Windows.Forms.MenuItem();
			this.ctx_menu_lang_en = new System.Windows.Forms.MenuItem();
			this.ctx_menu_lang_zh_chs = new System.Windows.Forms.MenuItem();
			this.ctx_menu_lang_zh_cht = new System.Windows.Forms.MenuItem();
			this.m_grpbox_lang.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_txtbox_input_help_string
			// 
			this.m_txtbox_input_help_string.Location = new System.Drawing.Point(8, 216);
			this.m_txtbox_input_help_string.Multiline = true;
			this.m_txtbox_input_help_string.Name = "m_txtbox_input_help_string";
			this.m_txtbox_input_help_string.Size = new System.Drawing.Size(384, 128);
			this.m_txtbox_input_help_string.TabIndex = 0;
			this.m_txtbox_input_help_string.Text = "";
			this.m_txtbox_input_help_string.TextChanged += new System.EventHandler(this.m_txtbox_input_help_string_TextChanged);
			// 
			// m_txtbox_control_name
			// 
			this.m_txtbox_control_name.Location = new System.Drawing.Point(152, 68);
			this.m_txtbox_control_name.Name = "m_txtbox_control_name";
			this.m_txtbox_control_name.ReadOnly = true;
			this.m_txtbox_control_name.Size = new System.Drawing.Size(232, 21);
			this.m_txtbox_control_name.TabIndex = 1;
			this.m_txtbox_control_name.Text = "";
			// 
			// m_lab_control_name
			// 
			this.m_lab_control_name.Location = new System.Drawing.Point(8, 68);
			this.m_lab_control_name.Name = "m_lab_control_name";
			this.m_lab_control_name.Size = new System.Drawing.Size(96, 23);
			this.m_lab_control_name.TabIndex = 2;
			this.m_lab_control_name.Text = "Control Name:";
			this.m_lab_control_name.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_btn_close
			// 
			this.m_btn_close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btn_close.Location = new System.Drawing.Point(312, 352);
			this.m_btn_close.Name = "m_btn_close";
			this.m_btn_close.TabIndex = 3;
			this.m_btn_close.Text = "&Close";
			this.m_btn_close.Click += new System.EventHandler(this.m_btn_close_Click);
			// 
			// m_combox_language
			// 
			this.m_combox_language.Location = new System.Drawing.Point(152, 136);
			this.m_combox_language.Name = "m_combox_language";
			this.m_combox_language.Size = new System.Drawing.Size(88, 20);
			this.m_combox_language.TabIndex = 4;
			this.m_combox_language.Text = "comboBox1";
			// 
			// m_lab_language
			// 
			this.m_lab_language.Location = new System.Drawing.Point(8, 136);
			this.m_lab_language.Name = "m_lab_language";
			this.m_lab_language.Size = new System.Drawing.Size(96, 23);
			this.m_lab_language.TabIndex = 2;
			this.m_lab_language.Text = "Language:";
			this.m_lab_language.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_lab_input_help_string
			// 
			this.m_lab_input_help_string.Location = new System.Drawing.Point(8, 192);
			this.m_lab_input_help_string.Name = "m_lab_input_help_string";
			this.m_lab_input_help_string.Size = new System.Drawing.Size(208, 23);
			this.m_lab_input_help_string.TabIndex = 5;
			this.m_lab_input_help_string.Text = "Input your help string here:";
			this.m_lab_input_help_string.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_btn_save
			// 
			this.m_btn_save.Location = new System.Drawing.Point(8, 352);
			this.m_btn_save.Name = "m_btn_save";
			this.m_btn_save.TabIndex = 3;
			this.m_btn_save.Text = "&Save";
			this.m_btn_save.Click += new System.EventHandler(this.m_btn_save_Click);
			// 
			// m_btn_save_as
			// 
			this.m_btn_save_as.Location = new System.Drawing.Point(96, 352);
			this.m_btn_save_as.Name = "m_btn_save_as";
			this.m_btn_save_as.Size = new System.Drawing.Size(88, 23);
			this.m_btn_save_as.TabIndex = 3;
			this.m_btn_save_as.Text = "Save &As";
			this.m_btn_save_as.Click += new System.EventHandler(this.m_btn_save_as_Click);
			// 
			// m_lab_assembly_name
			// 
			this.m_lab_assembly_name.Location = new System.Drawing.Point(8, 8);
			this.m_lab_assembly_name.Name = "m_lab_assembly_name";
			this.m_lab_assembly_name.Size = new System.Drawing.Size(96, 23);
			this.m_lab_assembly_name.TabIndex = 2;
			this.m_lab_assembly_name.Text = "Assembly Name:";
			this.m_lab_assembly_name.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_txtbox_assembly_name
			// 
			this.m_txtbox_assembly_name.Location = new System.Drawing.Point(152, 9);
			this.m_txtbox_assembly_name.Name = "m_txtbox_assembly_name";
			this.m_txtbox_assembly_name.ReadOnly = true;
			this.m_txtbox_assembly_name.Size = new System.Drawing.Size(232, 21);
			this.m_txtbox_assembly_name.TabIndex = 1;
			this.m_txtbox_assembly_name.Text = "";
			// 
			// m_lab_class_name
			// 
			this.m_lab_class_name.Location = new System.Drawing.Point(8, 38);
			this.m_lab_class_name.Name = "m_lab_class_name";
			this.m_lab_class_name.Size = new System.Drawing.Size(144, 23);
			this.m_lab_class_name.TabIndex = 2;
			this.m_lab_class_name.Text = "Container Class Name:";
			this.m_lab_class_name.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_txtbox_class_name
			// 
			this.m_txtbox_class_name.Location = new System.Drawing.Point(152, 39);
			this.m_txtbox_class_name.Name = "m_txtbox_class_name";
			this.m_txtbox_class_name.ReadOnly = true;
			this.m_txtbox_class_name.Size = new System.Drawing.Size(232, 21);
			this.m_txtbox_class_name.TabIndex = 1;
			this.m_txtbox_class_name.Text = "";
			// 
			// m_radio_en
			// 
			this.m_radio_en.Location = new System.Drawing.Point(32, 12);
			this.m_radio_en.Name = "m_radio_en";
			this.m_radio_en.Size = new System.Drawing.Size(104, 16);
			this.m_radio_en.TabIndex = 6;
			this.m_radio_en.Text = "&en";
			this.m_radio_en.CheckedChanged += new System.EventHandler(this.m_radio_en_CheckedChanged);
			// 
			// m_grpbox_lang
			// 
			this.m_grpbox_lang.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.m_radio_en,
																						this.m_radio_zh_chs,
																						this.m_radio_zh_cht});
			this.m_grpbox_lang.Location = new System.Drawing.Point(8, 160);
			this.m_grpbox_lang.Name = "m_grpbox_lang";
			this.m_grpbox_lang.Size = new System.Drawing.Size(384, 32);
			this.m_grpbox_lang.TabIndex = 7;
			this.m_grpbox_lang.TabStop = false;
			this.m_grpbox_lang.Text = "Language";
			// 
			// m_radio_zh_chs
			// 
			this.m_radio_zh_chs.Location = new System.Drawing.Point(136, 12);
			this.m_radio_zh_chs.Name = "m_radio_zh_chs";
			this.m_radio_zh_chs.Size = new System.Drawing.Size(104, 16);
			this.m_radio_zh_chs.TabIndex = 6;
			this.m_radio_zh_chs.Text = "zh-CH&S";
			this.m_radio_zh_chs.CheckedChanged += new System.EventHandler(this.m_radio_en_CheckedChanged);
			// 
			// m_radio_zh_cht
			// 
			this.m_radio_zh_cht.Location = new System.Drawing.Point(264, 12);
			this.m_radio_zh_cht.Name = "m_radio_zh_cht";
			this.m_radio_zh_cht.Size = new System.Drawing.Size(104, 16);
			this.m_radio_zh_cht.TabIndex = 6;
			this.m_radio_zh_cht.Text = "zh-CH&T";
			this.m_radio_zh_cht.CheckedChanged += new System.EventHandler(this.m_radio_en_CheckedChanged);
			// 
			// m_btn_highlight
			// 
			this.m_btn_highlight.Location = new System.Drawing.Point(248, 136);
			this.m_btn_highlight.Name = "m_btn_highlight";
			this.m_btn_highlight.TabIndex = 3;
			this.m_btn_highlight.Text = "&High Light";
			this.m_btn_highlight.Click += new System.EventHandler(this.m_btn_highlight_Click);
			// 
			// m_btn_prev
			// 
			this.m_btn_prev.Location = new System.Drawing.Point(328, 136);
			this.m_btn_prev.Name = "m_btn_prev";
			this.m_btn_prev.Size = new System.Drawing.Size(24, 23);
			this.m_btn_prev.TabIndex = 3;
			this.m_btn_prev.Text = "↑";
			this.m_toolTip.SetToolTip(this.m_btn_prev, "Ctrl + P");
			this.m_btn_prev.Click += new System.EventHandler(this.m_btn_prev_Click);
			// 
			// m_btn_next
			// 
			this.m_btn_next.Location = new System.Drawing.Point(360, 136);
			this.m_btn_next.Name = "m_btn_next";
			this.m_btn_next.Size = new System.Drawing.Size(24, 23);
			this.m_btn_next.TabIndex = 3;
			this.m_btn_next.Text = "↓";
			this.m_toolTip.SetToolTip(this.m_btn_next, "Ctrl + N");
			this.m_btn_next.Click += new System.EventHandler(this.m_btn_prev_Click);
			// 
			// m_txtbox_control_text
			// 
			this.m_txtbox_control_text.Location = new System.Drawing.Point(152, 101);
			this.m_txtbox_control_text.Name = "m_txtbox_control_text";
			this.m_txtbox_control_text.ReadOnly = true;
			this.m_txtbox_control_text.Size = new System.Drawing.Size(232, 21);
			this.m_txtbox_control_text.TabIndex = 1;
			this.m_txtbox_control_text.Text = "";
			// 
			// m_lab_control_text
			// 
			this.m_lab_control_text.Location = new System.Drawing.Point(8, 101);
			this.m_lab_control_text.Name = "m_lab_control_text";
			this.m_lab_control_text.Size = new System.Drawing.Size(96, 23);
			this.m_lab_control_text.TabIndex = 2;
			this.m_lab_control_text.Text = "Control Text:";
			this.m_lab_control_text.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_btn_merge
			// 
			this.m_btn_merge.Location = new System.Drawing.Point(192, 352);
			this.m_btn_merge.Name = "m_btn_merge";
			this.m_btn_merge.Size = new System.Drawing.Size(88, 23);
			this.m_btn_merge.TabIndex = 3;
			this.m_btn_merge.Text = "&Merge...";
			this.m_btn_merge.Click += new System.EventHandler(this.m_btn_merge_Click);
			// 
			// m_ctx_menu_poor_man_short_cut
			// 
			this.m_ctx_menu_poor_man_short_cut.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																										   this.ctx_menu_prev_ctrl,
																										   this.ctx_menu_next_ctrl,
																										   this.ctx_menu_lang_en,
																										   this.ctx_menu_lang_zh_chs,
																										   this.ctx_menu_lang_zh_cht});
			// 
			// ctx_menu_prev_ctrl
			// 
			this.ctx_menu_prev_ctrl.Index = 0;
			this.ctx_menu_prev_ctrl.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
			this.ctx_menu_prev_ctrl.Text = "Preview Control";
			this.ctx_menu_prev_ctrl.Click += new System.EventHandler(this.ctx_menu_prev_ctrl_Click);
			// 
			// ctx_menu_next_ctrl
			// 
			this.ctx_menu_next_ctrl.Index = 1;
			this.ctx_menu_next_ctrl.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.ctx_menu_next_ctrl.Text = "Next Control";
			this.ctx_menu_next_ctrl.Click += new System.EventHandler(this.ctx_menu_prev_ctrl_Click);
			// 
			// ctx_menu_lang_en
			// 
			this.ctx_menu_lang_en.Index = 2;
			this.ctx_menu_lang_en.Shortcut = System.Windows.Forms.Shortcut.Ctrl1;
			this.ctx_menu_lang_en.Text = "English Language";
			this.ctx_menu_lang_en.Click += new System.EventHandler(this.ctx_menu_prev_ctrl_Click);
			// 
			// ctx_menu_lang_zh_chs
			// 
			this.ctx_menu_lang_zh_chs.Index = 3;
			this.ctx_menu_lang_zh_chs.Shortcut = System.Windows.Forms.Shortcut.Ctrl2;
			this.ctx_menu_lang_zh_chs.Text = "Simplified Chinese";
			this.ctx_menu_lang_zh_chs.Click += new System.EventHandler(this.ctx_menu_prev_ctrl_Click);
			// 
			// ctx_menu_lang_zh_cht
			// 
			this.ctx_menu_lang_zh_cht.Index = 4;
			this.ctx_menu_lang_zh_cht.Shortcut = System.Windows.Forms.Shortcut.Ctrl3;
			this.ctx_menu_lang_zh_cht.Text = "Traditional Chinese";
			this.ctx_menu_lang_zh_cht.Click += new System.EventHandler(this.ctx_menu_prev_ctrl_Click);
			// 
			// EditHelpString
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.m_btn_close;
			this.ClientSize = new System.Drawing.Size(402, 383);
			this.ContextMenu = this.m_ctx_menu_poor_man_short_cut;
			this.ControlBox = false;
			this.Controls.Add(this.m_grpbox_lang);
			this.Controls.Add(this.m_lab_input_help_string);
			this.Controls.Add(this.m_combox_language);
			this.Controls.Add(this.m_btn_close);
			this.Controls.Add(this.m_lab_control_name);
			this.Controls.Add(this.m_txtbox_control_name);
			this.Controls.Add(this.m_txtbox_input_help_string);
			this.Controls.Add(this.m_txtbox_assembly_name);
			this.Controls.Add(this.m_txtbox_class_name);
			this.Controls.Add(this.m_btn_save);
			this.Controls.Add(this.m_btn_save_as);
			this.Controls.Add(this.m_lab_assembly_name);
			this.Controls.Add(this.m_lab_class_name);
			this.Controls.Add(this.m_btn_highlight);
			this.Controls.Add(this.m_btn_prev);
			this.Controls.Add(this.m_btn_next);
			this.Controls.Add(this.m_txtbox_control_text);
			this.Controls.Add(this.m_lab_control_text);
			this.Controls.Add(this.m_btn_merge);
			this.Controls.Add(this.m_lab_language);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditHelpString";
			this.ShowInTaskbar = false;
			this.Text = "Edit Help String";
			this.TopMost = true;
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.EditHelpString_MouseMove);
			this.m_grpbox_lang.ResumeLayout(false);
			this.ResumeLayout(false);

		}
#endregion - - - - - - - - Windows Form Designer generated code - - - - -



#region - - - - - - - - Class HelpContent - - - - -
		/// <summary>
		/// Holds a help string and raises HelpStrChanged on every assignment, even when the value
		/// is unchanged.
		/// </summary>
		class HelpContent
		{
			/// <summary>
			/// Raised whenever the help string is changed.
			/// </summary>
			public event EventHandler HelpStrChanged;

			private string m_curr_help_str = String.Empty;

			/// <summary>
			/// Public accessor of private field 'm_curr_help_str'.
			/// Any setting to this property will call the attached delegate.
			/// </summary>
			public string HelpStr
			{
				get
				{
					return m_curr_help_str;
				}
				set
				{
					m_curr_help_str = value;
					if (HelpStrChanged != null)
						HelpStrChanged(this, EventArgs.Empty);
				}
			}
		}
#endregion - - - - - - - - Class HelpContent - - - - -



#region - - - - - - - - Event Handlers - - - - -
		/// <summary>
		/// Commits the pending text, re-enables the owner window, and hides the form rather than
		/// closing it so later SetHelp calls can reuse it. It then returns activation and the
		/// foreground to the owner.
		/// </summary>
		private void m_btn_close_Click(object sender, System.EventArgs e)
		{
			save_current_help_str(m_curr_lower_lang_str);

			for (Form form = this.Owner; form != null && form.Owner != null; form = form.Owner)
			{
			}

			if (Owner != null && Owner.IsHandleCreated)
				// this statement is necessary in case that
				// the owner's Enabled property is False.
				Native.EnableWindow(Owner.Handle.ToInt32(), 1);

			// Hide keeps the handle alive, so WM_NCDESTROY does not fire here. Visible becomes
			// false, which makes the next SetHelp reposition the window.
			Hide();


			// The next statements give back the foreground windows heritage.
			if (Owner != null && Owner.IsHandleCreated)
			{
				Owner.Activate();
				Native.SetForegroundWindow(Owner.Handle.ToInt32());
			}
		}
		
		private void m_btn_save_Click(object sender, System.EventArgs e)
		{
			// Commit first so the text in the box is part of what ToXml writes.
			save_current_help_str(m_curr_lower_lang_str);

			// Saving all control help strings to local xml file. A failure is shown, not passed
			// over.
			try
			{
				EasyHelpString.ToXml();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void m_btn_save_as_Click(object sender, System.EventArgs e)
		{
			// Commits before the dialog opens, so even a cancelled Save As has already stored the
			// text in the cache.
			save_current_help_str(m_curr_lower_lang_str);

			SaveFileDialog d = new SaveFileDialog();
			d.Filter = "Context Help Files(*.xml)|*.xml";

			if (DialogResult.OK != d.ShowDialog())
				return;

			// Saving all control help strings to the file the user picked.
			try
			{
				EasyHelpString.ToXml(d.FileName);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Shared by all three language radios. When a radio loses its check, the current
		/// m_curr_help_str is committed under that radio's language. When one gains it, its
		/// language becomes current and the box is refilled from the cache for the Tag's control,
		/// which through TextChanged also replaces m_curr_help_str.
		/// </summary>
		private void m_radio_en_CheckedChanged(object sender, System.EventArgs e)
		{
			RadioButton btn = sender as RadioButton;
			string a_lower_lang_str = get_lower_lang_str(btn);
			if (!btn.Checked)
				save_current_help_str(a_lower_lang_str); 
			else
			{
				m_curr_lower_lang_str = a_lower_lang_str;
				m_txtbox_input_help_string.Text = EasyHelpString.get_cached_help_str(m_txtbox_control_name.Tag as Control, a_lower_lang_str);
			}
			m_txtbox_input_help_string.Focus();
		}

		/// <summary>
		/// Derives the language key from the radio text: "zh-CH&amp;S" lowercases to "zh-ch&amp;s",
		/// and removing the mnemonic ampersand gives "zh-chs"; "&amp;en" gives "en".
		/// </summary>
		private static string get_lower_lang_str(RadioButton r)
		{
			string a_lower_lang_str = r.Text.ToLower();

			a_lower_lang_str = Regex.Replace(a_lower_lang_str, "&","");
			Debug.Assert(a_lower_lang_str == "en" || 
						 a_lower_lang_str == "zh-chs" || 
						 a_lower_lang_str == "zh-cht", 
						 String.Format("Bad lang str:{0}", a_lower_lang_str));

			return a_lower_lang_str;
		}

		/// <summary>
		/// Shared by the up and down buttons; sender == m_btn_next picks forward tab order through
		/// the parent's GetNextControl. The found control's form supplies the owner, assembly file
		/// name and class name for SetHelp, which commits the current text first. A null result
		/// leaves the form unchanged.
		/// </summary>
		private void m_btn_prev_Click(object sender, System.EventArgs e)
		{
			Control ctrl = m_txtbox_control_name.Tag as Control;
			
			if (ctrl != null && ctrl.Parent != null)
			{
				ctrl = ctrl.Parent.GetNextControl(ctrl, sender == m_btn_next);
				if (ctrl != null)
				{
					Type	a_class =  ctrl.FindForm().GetType();
					string	a_assem	= Path.GetFileName(a_class.Assembly.Location);
					SetHelp(ctrl.FindForm(), a_assem, a_class.FullName, ctrl);
					EasyHelpString.FlashCurrentWindow(ctrl);
					
					m_txtbox_input_help_string.Focus();
					Debug.Assert(m_txtbox_input_help_string.Focused, "Fail to set focus to Input TextBox");
				}
			}
			else
				Debug.Assert(false, "The underlying control is null");
		}

		/// <summary>
		/// Flashes the control held in the Tag so the user can see which one is being edited.
		/// </summary>
		private void m_btn_highlight_Click(object sender, System.EventArgs e)
		{
			Control ctrl = m_txtbox_control_name.Tag as Control;
			if (ctrl != null)
				EasyHelpString.FlashCurrentWindow(ctrl);
			else
				Debug.Assert(false, "The underlying control is null");
		}

		/// <summary>
		/// Passes the displayed text to CommitHelpString for the control and class set by the
		/// latest SetHelp; with no delegate attached, nothing is stored.
		/// </summary>
		private void save_current_help_str(string lower_lang_str)
		{
			if (CommitHelpString != null)
				CommitHelpString(m_curr_assem_name, 
								m_curr_full_class_name, 
								m_curr_control, 
								lower_lang_str, 
								m_curr_help_str);
		}

		/// <summary>
		/// Keeps m_curr_help_str in step with the box, including when code sets Text, so commits
		/// always see what is displayed.
		/// </summary>
		private void m_txtbox_input_help_string_TextChanged(object sender, System.EventArgs e)
		{
			m_curr_help_str = m_txtbox_input_help_string.Text;
		}

		private void m_btn_merge_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog d = new OpenFileDialog();
			d.Filter = "Context Help Files(*.xml)|*.xml";

			if (DialogResult.OK != d.ShowDialog())
				return;

			string a_curr_lower_lang_str = get_lower_lang_str(find_checked_radio());

			// After user select a valid file, firstly,save all
			// cached help string that shown on the UI.
			save_current_help_str(a_curr_lower_lang_str);

			Hashtable conflict	= null;
			Hashtable tmp_ht	= new Hashtable();

			// Load the xml file that user selected.
			// and convert to the Hashtable 'tmp_ht'.
			EasyHelpString.FromXml(d.FileName, tmp_ht);

			// Check for conflict; found conflicts are returned in 'conflict'.
			EasyHelpString.merge_help_str(false, out conflict, tmp_ht);

			// Let user choose the conflict resolve way.
			if (conflict.Count > 0)
			{
				MergeHelpString frm_user = new MergeHelpString();

				//						holder		conflict hashtable
				//						|			|
				frm_user.set_conflict(EasyHelpString.assem_lower_name_VS_ArrayList_of_FormControl, conflict);

				// Cancelling the dialog abandons the whole merge, including entries that did not
				// conflict. The dialog is disposed either way; the chosen texts stay in 'conflict'.
				DialogResult result = frm_user.ShowDialog(this);
				frm_user.Dispose();
				if (result != DialogResult.OK)
					return;
			}

			// Really save user help string to the holder.
			Hashtable restore;
			// Order matters: applying conflict after tmp_ht makes the dialog's choices overwrite
			// the loaded file's text.
			EasyHelpString.merge_help_str(true, out restore, tmp_ht);
			// Then each conflicting help string gets the text chosen in the dialog.
			EasyHelpString.merge_help_str(true, out restore, conflict);

			// update the help str that show in UI.
			string user_help = 
				EasyHelpString.get_cached_help_str(
					m_txtbox_control_name.Tag as Control, a_curr_lower_lang_str);

			// The merge may have changed the current control's cached text, so the box is
			// reloaded; TextChanged then updates m_curr_help_str.
			m_txtbox_input_help_string.Text	= user_help;
		}

		/// <summary>
		/// Make this form dragable.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void EditHelpString_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Releasing mouse capture and sending WM_NCLBUTTONDOWN with HTCAPTION makes Windows
			// treat a left-button drag on the form body as a title-bar drag, so the window moves.
			if(e.Button == MouseButtons.Left)
			{
				Native.ReleaseCapture();
				Native.SendMessage(this.Handle, Native.WM_NCLBUTTONDOWN, Native.HTCAPTION, 0);
			}
		}

		/// <summary>
		/// Handles every context menu item, so the Ctrl+P, Ctrl+N and Ctrl+1 to Ctrl+3 shortcuts
		/// arrive here. Prev and next reuse the button handler with the matching button as sender.
		/// A language item checks its radio, which commits and reloads through
		/// m_radio_en_CheckedChanged.
		/// </summary>
		private void ctx_menu_prev_ctrl_Click(object sender, System.EventArgs e)
		{
			if (menu_VS_radio_lang == null)
			{
				menu_VS_radio_lang = new Hashtable();
				menu_VS_radio_lang[ctx_menu_lang_en] = m_radio_en;
				menu_VS_radio_lang[ctx_menu_lang_zh_chs] = m_radio_zh_chs;
				menu_VS_radio_lang[ctx_menu_lang_zh_cht] = m_radio_zh_cht;
			}


			if (sender == ctx_menu_prev_ctrl)
				m_btn_prev_Click(m_btn_prev, EventArgs.Empty);
			else
				if (sender == ctx_menu_next_ctrl)
					m_btn_prev_Click(m_btn_next, EventArgs.Empty);
			else
				{
					Debug.Assert(menu_VS_radio_lang.ContainsKey(sender));
					(menu_VS_radio_lang[sender] as RadioButton).Checked = true;
				}
		}
#endregion - - - - - - - - Event Handlers - - - - -
	}
}
