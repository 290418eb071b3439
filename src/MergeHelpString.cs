/*
 * Shows a dialog that lists each entry of a conflict set of help strings beside the matching entry
 * of an origin set, one row per assembly, form, control and language, and lets the user choose per
 * row which text to keep. set_conflict must be called before the dialog is used: it deep-copies
 * the origin set, keeps the conflict set by reference, and fills the assembly combo box. Choosing
 * an assembly fills the form combo box, and choosing a form rebuilds the list. Selecting a row
 * loads both texts into the two text boxes, and edits there go back into the tables and the row.
 * Clicks on a Use column or on the two radio buttons move the tick, and OK copies the origin text
 * into the conflict set for every row ticked as mine.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;

namespace Syrivia {
	public class MergeHelpString: System.Windows.Forms.Form {

        /// <summary>
        /// Marker text for a ticked Use cell; OK tests only whether the mine cell is non-empty, so
        /// any non-empty text there counts as ticked.
        /// </summary>
        const string c_checked_symbol = "√";

        /// <summary>
        /// Sub-item positions in each row; they must match the order in which the constructor adds
        /// the columns and the order of the strings built for each row.
        /// </summary>
        static int col_idx_assem_name = 0;
        static int col_idx_form_name  = 1;
        static int col_idx_ctrl_name  = 2;
        static int col_idx_lang       = 3;
        static int col_idx_use_mine   = 4;
        static int col_idx_help_mine  = 5;
        static int col_idx_use_others = 6;
        static int col_idx_help_others= 7;

		private System.Windows.Forms.Button m_btn_ok;
		private System.Windows.Forms.Button m_btn_cancel;

		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ListView m_lstview_help_str;
		private System.Windows.Forms.Label m_lab_assembly;
		private System.Windows.Forms.ComboBox m_combox_assembly;
		private System.Windows.Forms.Label m_lab_Form;
		private System.Windows.Forms.ComboBox m_combox_Form;
		private System.Windows.Forms.TextBox m_txtbox_ori;
        private System.Windows.Forms.RadioButton m_radio_all_use_mine;
		private System.Windows.Forms.RadioButton m_radio_all_use_others;
		private System.Windows.Forms.Label m_lab_my_help_str;
		private System.Windows.Forms.Label m_lab_others_help_str;
		private System.Windows.Forms.TextBox m_txtbox_conflict;

        /// <summary>
        /// Deep copy of the caller's origin set, looked up by lowercased assembly name: an
        /// ArrayList of FormControl, each mapping control name to a table of language to help text.
        /// </summary>
        Hashtable m_origin_help = null;
        /// <summary>
        /// Same shape as the origin set but held by reference, so OK and edits in the others box
        /// change the caller's own tables.
        /// </summary>
        Hashtable m_conflict    = null;
        /// <summary>
        /// Row key to ListViewItem for every row shown since set_conflict, including rows the
        /// current combo choice hides; OK reads from here.
        /// </summary>
        Hashtable m_rows        = null;
        /// <summary>
        /// Set by the list's Click handler when the pointer was inside a Use column, and cleared on
        /// every selection change.
        /// </summary>
        bool      b_click_use_ori_col_before_change_idx = false;
        bool      b_click_use_con_col_before_change_idx = false;
        /// <summary>
        /// Headers of the two Use columns, taken as they are added so the Click handler can find
        /// their x ranges.
        /// </summary>
        ColumnHeader m_ori_use_me_col = null;
        ColumnHeader m_con_use_me_col = null;

        /// <summary>
        /// True only while set_text_without_TextChanged is assigning text, so the TextChanged
        /// handler does not write that text back.
        /// </summary>
        bool      change_by_lst_view = false;

		public MergeHelpString()  {
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();

            m_lstview_help_str.Columns.Add("Assembly Name",     20, HorizontalAlignment.Left);
            m_lstview_help_str.Columns.Add("Form Name",         20, HorizontalAlignment.Left);
            m_lstview_help_str.Columns.Add("Control Name",      20, HorizontalAlignment.Left);
            m_lstview_help_str.Columns.Add("Language",          20, HorizontalAlignment.Left);
            m_lstview_help_str.Columns.Add("Use",               20, HorizontalAlignment.Left);
            // The header just added is the last one; the second Use column is taken the same way
            // below.
            m_ori_use_me_col = m_lstview_help_str.Columns[m_lstview_help_str.Columns.Count-1];
            m_lstview_help_str.Columns.Add("Mine",              20, HorizontalAlignment.Left);
            m_lstview_help_str.Columns.Add("Use",               20, HorizontalAlignment.Left);
            m_con_use_me_col = m_lstview_help_str.Columns[m_lstview_help_str.Columns.Count-1];
            m_lstview_help_str.Columns.Add("Others",            20, HorizontalAlignment.Left);

            // A width of -2 has the ListView size each column to fit its header text.
            foreach (ColumnHeader ch in m_lstview_help_str.Columns)
                ch.Width = -2;
		}

        internal void set_conflict(Hashtable origin_help, Hashtable conflict) {
            Debug.Assert(origin_help != null, "set_conflict: origin_help is null");
            Debug.Assert(conflict != null, "set_conflict: conflict is null");
            // Copied so edits in the My box change only this dialog's tables; they reach the
            // caller only through OK, and only for rows ticked as mine.
            m_origin_help = duplicate_hash(origin_help);
            // Not copied: edits in the others box are written into the caller's tables as soon as
            // they are typed, whichever button then closes the dialog.
            m_conflict    = conflict;
            // Each row is kept by its assembly, form, control and language, so a row shown again
            // after the combo boxes change keeps its Use choice.
            m_rows        = new Hashtable();

          // BeginUpdate and EndUpdate sit in try/finally so redrawing resumes even if adding an
          // item throws.
          m_combox_assembly.BeginUpdate();
          m_combox_assembly.Items.Clear();
          try { 
            // The All entry goes first, so selecting index 0 below shows every conflict; one entry
            // follows for each key of conflict, a lowercased assembly file name.
            Assembly_Item item = new Assembly_Item(true, null);
            m_combox_assembly.Items.Add(item);
            foreach (DictionaryEntry de in conflict) {
                item = new Assembly_Item(false, de.Key as string);
                m_combox_assembly.Items.Add(item);
            }
          } finally {
            m_combox_assembly.EndUpdate();
          }
            if (m_combox_assembly.Items.Count > 0) 
                m_combox_assembly.SelectedIndex = 0;
            EasyHelpString.InitSingleComboBoxDropDownWidth(m_combox_assembly);
        }

        /// <summary>
        /// Copies two levels deep: a new ArrayList per assembly, a new FormControl per form with
        /// the same full form name, and a new language table per control, entry by entry.
        /// </summary>
        private static Hashtable duplicate_hash(Hashtable origin_help) {
            Hashtable new_hash = new Hashtable();

            foreach (string assem_name in origin_help.Keys) {
                ArrayList arrFormControl = new ArrayList();
                new_hash[assem_name] = arrFormControl;
                foreach (FormControl formcontrol in (origin_help[assem_name] as ArrayList)) {
                    FormControl new_formcontrol = new FormControl(formcontrol.FullFormName);
                    foreach (DictionaryEntry de in formcontrol.ControlName_VS_Lang_Help) {
                        Hashtable vs = new Hashtable();
                        // The help strings themselves are shared, since strings cannot change;
                        // only the tables are new, so writes to the copy leave the caller's tables
                        // as they were.
                        foreach (DictionaryEntry vspair in de.Value as Hashtable) {
                            vs[vspair.Key] = vspair.Value;
                        }
                        new_formcontrol.ControlName_VS_Lang_Help[de.Key] = vs;
                    }
                    arrFormControl.Add(new_formcontrol);
                }
            }

            return new_hash;
        }

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent() {
            this.m_btn_ok = new System.Windows.Forms.Button();
            this.m_btn_cancel = new System.Windows.Forms.Button();
            this.m_lstview_help_str = new System.Windows.Forms.ListView();
            this.m_lab_assembly = new System.Windows.Forms.Label();
            this.m_combox_assembly = new System.Windows.Forms.ComboBox();
            this.m_lab_Form = new System.Windows.Forms.Label();
            this.m_combox_Form = new System.Windows.Forms.ComboBox();
            this.m_txtbox_ori = new System.Windows.Forms.TextBox();
            this.m_txtbox_conflict = new System.Windows.Forms.TextBox();
            this.m_lab_my_help_str = new System.Windows.Forms.Label();
            this.m_lab_others_help_str = new System.Windows.Forms.Label();
            this.m_radio_all_use_mine = new System.Windows.Forms.RadioButton();
            this.m_radio_all_use_others = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // m_btn_ok
            // 
            this.m_btn_ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btn_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btn_ok.Location = new System.Drawing.Point(720, 482);
            this.m_btn_ok.Name = "m_btn_ok";
            this.m_btn_ok.TabIndex = 0;
            this.m_btn_ok.Text = "&OK";
            this.m_btn_ok.Click += new System.EventHandler(this.m_btn_ok_Click);
            // 
            // m_btn_cancel
            // 
            this.m_btn_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btn_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btn_cancel.Location = new System.Drawing.Point(800, 482);
            this.m_btn_cancel.Name = "m_btn_cancel";
            this.m_btn_cancel.TabIndex = 0;
            this.m_btn_cancel.Text = "&Cancel";
            // 
            // m_lstview_help_str
            // 
            this.m_lstview_help_str.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_lstview_help_str.FullRowSelect = true;
            this.m_lstview_help_str.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.m_lstview_help_str.HideSelection = false;
            this.m_lstview_help_str.Location = new System.Drawing.Point(8, 40);
            this.m_lstview_help_str.MultiSelect = false;
            this.m_lstview_help_str.Name = "m_lstview_help_str";
            this.m_lstview_help_str.Size = new System.Drawing.Size(864, 288);
            this.m_lstview_help_str.TabIndex = 1;
            this.m_lstview_help_str.View = System.Windows.Forms.View.Details;
            this.m_lstview_help_str.Click += new System.EventHandler(this.m_lstview_help_str_Click);
            this.m_lstview_help_str.SelectedIndexChanged += new System.EventHandler(this.m_lstview_help_str_SelectedIndexChanged);
            // 
            // m_lab_assembly
            // 
            this.m_lab_assembly.Location = new System.Drawing.Point(8, 8);
            this.m_lab_assembly.Name = "m_lab_assembly";
            this.m_lab_assembly.Size = new System.Drawing.Size(80, 23);
            this.m_lab_assembly.TabIndex = 2;
            this.m_lab_assembly.Text = "Assembly:";
            this.m_lab_assembly.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // m_combox_assembly
            // 
            this.m_combox_assembly.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_combox_assembly.Location = new System.Drawing.Point(104, 9);
            this.m_combox_assembly.Name = "m_combox_assembly";
            this.m_combox_assembly.Size = new System.Drawing.Size(121, 20);
            this.m_combox_assembly.TabIndex = 3;
            this.m_combox_assembly.SelectedIndexChanged += new System.EventHandler(this.m_combox_assembly_SelectedIndexChanged);
            // 
            // m_lab_Form
            // 
            this.m_lab_Form.Location = new System.Drawing.Point(240, 8);
            this.m_lab_Form.Name = "m_lab_Form";
            this.m_lab_Form.Size = new System.Drawing.Size(48, 23);
            this.m_lab_Form.TabIndex = 2;
            this.m_lab_Form.Text = "Forms:";
            this.m_lab_Form.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // m_combox_Form
            // 
            this.m_combox_Form.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_combox_Form.Location = new System.Drawing.Point(296, 8);
            this.m_combox_Form.Name = "m_combox_Form";
            this.m_combox_Form.Size = new System.Drawing.Size(121, 20);
            this.m_combox_Form.TabIndex = 3;
            this.m_combox_Form.SelectedIndexChanged += new System.EventHandler(this.m_combox_Form_SelectedIndexChanged);
            // 
            // m_txtbox_ori
            // 
            this.m_txtbox_ori.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_txtbox_ori.Location = new System.Drawing.Point(16, 360);
            this.m_txtbox_ori.Multiline = true;
            this.m_txtbox_ori.Name = "m_txtbox_ori";
            this.m_txtbox_ori.Size = new System.Drawing.Size(408, 112);
            this.m_txtbox_ori.TabIndex = 4;
            this.m_txtbox_ori.Text = "";
            this.m_txtbox_ori.TextChanged += new System.EventHandler(this.m_txtbox_ori_TextChanged);
            // 
            // m_txtbox_conflict
            // 
            this.m_txtbox_conflict.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_txtbox_conflict.Location = new System.Drawing.Point(464, 360);
            this.m_txtbox_conflict.Multiline = true;
            this.m_txtbox_conflict.Name = "m_txtbox_conflict";
            this.m_txtbox_conflict.Size = new System.Drawing.Size(408, 112);
            this.m_txtbox_conflict.TabIndex = 4;
            this.m_txtbox_conflict.Text = "";
            this.m_txtbox_conflict.TextChanged += new System.EventHandler(this.m_txtbox_ori_TextChanged);
            // 
            // m_lab_my_help_str
            // 
            this.m_lab_my_help_str.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_lab_my_help_str.Location = new System.Drawing.Point(16, 336);
            this.m_lab_my_help_str.Name = "m_lab_my_help_str";
            this.m_lab_my_help_str.Size = new System.Drawing.Size(88, 23);
            this.m_lab_my_help_str.TabIndex = 2;
            this.m_lab_my_help_str.Text = "My Help str:";
            this.m_lab_my_help_str.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // m_lab_others_help_str
            // 
            this.m_lab_others_help_str.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_lab_others_help_str.Location = new System.Drawing.Point(464, 336);
            this.m_lab_others_help_str.Name = "m_lab_others_help_str";
            this.m_lab_others_help_str.Size = new System.Drawing.Size(128, 23);
            this.m_lab_others_help_str.TabIndex = 2;
            this.m_lab_others_help_str.Text = "Help str from others";
            this.m_lab_others_help_str.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // m_radio_all_use_mine
            // 
            this.m_radio_all_use_mine.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_radio_all_use_mine.Location = new System.Drawing.Point(120, 336);
            this.m_radio_all_use_mine.Name = "m_radio_all_use_mine";
            this.m_radio_all_use_mine.TabIndex = 5;
            this.m_radio_all_use_mine.Text = "All use mine";
            this.m_radio_all_use_mine.CheckedChanged += new System.EventHandler(this.m_radio_all_use_mine_CheckedChanged);
            // 
            // m_radio_all_use_others
            // 
            this.m_radio_all_use_others.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_radio_all_use_others.Checked = true;
            this.m_radio_all_use_others.Location = new System.Drawing.Point(600, 336);
            this.m_radio_all_use_others.Name = "m_radio_all_use_others";
            this.m_radio_all_use_others.Size = new System.Drawing.Size(112, 24);
            this.m_radio_all_use_others.TabIndex = 5;
            this.m_radio_all_use_others.TabStop = true;
            this.m_radio_all_use_others.Text = "All use others";
            this.m_radio_all_use_others.CheckedChanged += new System.EventHandler(this.m_radio_all_use_mine_CheckedChanged);
            // 
            // MergeHelpString
            // 
            this.AcceptButton = this.m_btn_ok;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.CancelButton = this.m_btn_cancel;
            this.ClientSize = new System.Drawing.Size(888, 509);
            this.ControlBox = false;
            this.Controls.Add(this.m_radio_all_use_mine);
            this.Controls.Add(this.m_txtbox_ori);
            this.Controls.Add(this.m_txtbox_conflict);
            this.Controls.Add(this.m_combox_assembly);
            this.Controls.Add(this.m_lab_assembly);
            this.Controls.Add(this.m_lstview_help_str);
            this.Controls.Add(this.m_btn_ok);
            this.Controls.Add(this.m_btn_cancel);
            this.Controls.Add(this.m_lab_Form);
            this.Controls.Add(this.m_combox_Form);
            this.Controls.Add(this.m_lab_my_help_str);
            this.Controls.Add(this.m_lab_others_help_str);
            this.Controls.Add(this.m_radio_all_use_others);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MergeHelpString";
            this.ShowInTaskbar = false;
            this.Text = "MergeHelpString";
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MergeHelpString_MouseMove);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// With the left button held, releasing mouse capture and sending a non-client button-down
        /// on the caption lets the user drag this window, which has no control box, by any point of
        /// its client area.
        /// </summary>
        private void MergeHelpString_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                Native.ReleaseCapture();
                Native.SendMessage(this.Handle, Native.WM_NCLBUTTONDOWN, Native.HTCAPTION, 0);                
            }
        }

        private void m_combox_assembly_SelectedIndexChanged(object sender, System.EventArgs e) {
            Assembly_Item selected_item = m_combox_assembly.SelectedItem as Assembly_Item;
            Debug.Assert(selected_item != null, "");
            m_combox_Form.Items.Clear();
            // All has no forms of its own, so the form combo is left empty and disabled and the
            // list is rebuilt directly for every assembly.
            if (selected_item.IsAll) {
                m_combox_Form.Enabled = false;
                m_combox_Form_SelectedIndexChanged(m_combox_Form, EventArgs.Empty);
            } else {
                m_combox_Form.Enabled = true;
                // The combo shows the file name as it is on disk; lowercasing it gives back the
                // key used in m_conflict.
                ArrayList arrForms = m_conflict[selected_item.Assembly_Name.ToLower()] as ArrayList;
                Debug.Assert(arrForms != null, "");
                m_combox_Form.BeginUpdate();
                try {
                    foreach (FormControl form in arrForms )
                        m_combox_Form.Items.Add(form);
                } finally {
                    m_combox_Form.EndUpdate();
                }
                // Setting the index raises the form handler, which rebuilds the list for the first
                // form.
                if (m_combox_Form.Items.Count > 0)
                    m_combox_Form.SelectedIndex = 0;
                EasyHelpString.InitSingleComboBoxDropDownWidth(m_combox_Form);
            }
        }

        private void m_combox_Form_SelectedIndexChanged(object sender, System.EventArgs e) {
            Assembly_Item assem = m_combox_assembly.SelectedItem as Assembly_Item;
            Hashtable conflict_to_render = new Hashtable();
            // The whole conflict table is rendered as it is; it is only read here.
            if (assem.IsAll) {
                conflict_to_render = m_conflict;
            } else {
                ArrayList arrForm = new ArrayList();
                // A one-entry table of the same shape as m_conflict, so the loop below serves both
                // cases.
                arrForm.Add(m_combox_Form.SelectedItem);
                conflict_to_render[assem.Assembly_Name.ToLower()] = arrForm;
            }

          m_lstview_help_str.BeginUpdate();
          m_lstview_help_str.Items.Clear();
          try {
            foreach (DictionaryEntry de_assem_form in conflict_to_render){
                string assembly_lower_name = de_assem_form.Key as string;
                foreach (FormControl con_form_help in (de_assem_form.Value as ArrayList)) {

                    // The counterpart is the origin form matched by find_name_matched within the
                    // same assembly; the control's origin table is then looked up by the same
                    // control name.
                    FormControl ori_form_help = con_form_help.find_name_matched(m_origin_help[assembly_lower_name] as ArrayList);
                    Debug.Assert(ori_form_help != null, "Not found counter part");

                    Hashtable con_ControlName_VS_Lang_Help = con_form_help.ControlName_VS_Lang_Help;
                    Hashtable ori_ControlName_VS_Lang_Help = ori_form_help.ControlName_VS_Lang_Help;

                    foreach (DictionaryEntry de_ctrl in con_ControlName_VS_Lang_Help) {
                        Hashtable con_vs = de_ctrl.Value as Hashtable;
                        Hashtable ori_vs = ori_ControlName_VS_Lang_Help[de_ctrl.Key] as Hashtable;

                        foreach (DictionaryEntry de in con_vs) {
                            string lang = de.Key as string;
                            // The mine Use cell starts blank and the others one ticked, so a new
                            // row keeps the other text unless changed, as the initially checked
                            // All use others radio shows.
                            ListViewItem item = new ListViewItem(new string[] { 
                                Assembly_Item.GetFileName(assembly_lower_name),
                                con_form_help.FullFormName,
                                de_ctrl.Key as string,
                                lang,
                                "",
                                ori_vs[lang] as string,
                                c_checked_symbol,
                                de.Value as string});
                            item.Tag = con_form_help;
                            // A row shown before is shown again as it was left, with its Use choice.
                            string row_key = assembly_lower_name + "|" + con_form_help.FullFormName + "|" + de_ctrl.Key + "|" + lang;
                            // Example key: "a.dll|Ns.Form1|button1|en"; a freshly built item for a
                            // key already stored is dropped in favour of the stored one.
                            if (m_rows.Contains(row_key))
                                item = m_rows[row_key] as ListViewItem;
                            m_rows[row_key] = item;
                            // The list was cleared above, so a stored item is free to be added
                            // again.
                            m_lstview_help_str.Items.Add(item);
                        }
                    }
                }
            }
          } finally {
            m_lstview_help_str.EndUpdate();
          }
          // Selecting the first row raises the selection handler, which fills both text boxes.
          if (m_lstview_help_str.Items.Count > 0)
              m_lstview_help_str.Items[0].Selected = true;
        }

        private void m_lstview_help_str_SelectedIndexChanged(object sender, System.EventArgs e) {
            b_click_use_ori_col_before_change_idx = false;
            b_click_use_con_col_before_change_idx = false;
            // With nothing selected both boxes are emptied and disabled, so the TextChanged
            // handler is never reached without a selected row.
            if (m_lstview_help_str.SelectedItems.Count < 1) {
                set_text_without_TextChanged(m_txtbox_conflict, string.Empty);
                set_text_without_TextChanged(m_txtbox_ori, string.Empty);
                m_txtbox_conflict.Enabled  = m_txtbox_ori.Enabled = false;
            } else {
                m_txtbox_conflict.Enabled  = m_txtbox_ori.Enabled = true;
                ListViewItem lvi = m_lstview_help_str.SelectedItems[0];
                Debug.Assert(lvi != null, "");
                set_text_without_TextChanged(m_txtbox_ori, string.Empty);

                string lang                  = lvi.SubItems[col_idx_lang].Text;
                Debug.Assert(lang != null && lang.Length > 0, "");
                string ctrl_name             = lvi.SubItems[col_idx_ctrl_name].Text;
                // The cell holds the file name as on disk; lowercasing it matches the keys of
                // m_origin_help.
                string assem_name            = lvi.SubItems[col_idx_assem_name].Text.ToLower();
                FormControl con_form_help    = lvi.Tag as FormControl;
                FormControl ori_form_help    = con_form_help.find_name_matched(m_origin_help[assem_name] as ArrayList);
                Hashtable   con_vs           = con_form_help.ControlName_VS_Lang_Help[ctrl_name] as Hashtable;
                Hashtable   ori_vs           = ori_form_help.ControlName_VS_Lang_Help[ctrl_name] as Hashtable;
                set_text_without_TextChanged(m_txtbox_conflict, con_vs[lang] as string);
                set_text_without_TextChanged(m_txtbox_ori, ori_vs[lang] as string);               
            }
        }

        private void set_text_without_TextChanged(TextBox txtbox, string text) {
            // The flag is reset in finally so a failing assignment cannot leave later user edits
            // ignored.
            try {
                change_by_lst_view = true;
                txtbox.Text = text;
            } finally {
                change_by_lst_view = false;
            }
        }

        private void m_lstview_help_str_Click(object sender, System.EventArgs e) {
            // Click carries no position, so the current mouse position is turned into list
            // coordinates to find the item and column hit.
            Point ptClient = m_lstview_help_str.PointToClient(Control.MousePosition);
            ListViewItem lvi_hit = m_lstview_help_str.GetItemAt(ptClient.X, ptClient.Y);
            if (lvi_hit == null)
                return;
            ListViewItem lvi_cur = null;
            if (m_lstview_help_str.SelectedItems.Count > 0)
                lvi_cur = m_lstview_help_str.SelectedItems[0];

            // select new
            int pos_x = 0;
            int ori_start = 0,  ori_end = 0;
            int con_start = 0,  con_end = 0;
            // Adds widths left to right; with widths 100, 90, 120 and 60 before it, the first Use
            // column spans x 370 to 370 plus its width, both ends included.
            foreach (ColumnHeader col in m_lstview_help_str.Columns) {
                if (col == m_ori_use_me_col) {
                    ori_start = pos_x;
                    ori_end   = pos_x + col.Width;
                }
                if (col == m_con_use_me_col) {
                    con_start = pos_x;
                    con_end   = pos_x + col.Width;
                }
                pos_x += col.Width;
            }
            b_click_use_ori_col_before_change_idx = ori_start <= ptClient.X && ptClient.X <= ori_end;
            b_click_use_con_col_before_change_idx = con_start <= ptClient.X && ptClient.X <= con_end;

            // A click on a row that is not the selected one only records the flags; a tick moves
            // only when the clicked row is already selected.
            if (lvi_cur != lvi_hit) {
                return; //we will select
            }

            // select current
            // change VS when click
            ListViewItem.ListViewSubItem use_mine_item   = lvi_cur.SubItems[col_idx_use_mine];
            ListViewItem.ListViewSubItem use_others_item = lvi_cur.SubItems[col_idx_use_others];
            if (b_click_use_ori_col_before_change_idx) {
                use_mine_item.Text = c_checked_symbol;
                use_others_item.Text = string.Empty;
            }

            if(b_click_use_con_col_before_change_idx) {
                use_others_item.Text    = c_checked_symbol;
                use_mine_item.Text      = string.Empty;
            }
        }

        private void m_btn_ok_Click(object sender, System.EventArgs e) {
            // Every row is applied, also those the combo boxes hide at the moment.
            foreach (ListViewItem lvi in m_rows.Values) {
                ListViewItem.ListViewSubItem useitem = lvi.SubItems[col_idx_use_mine];
                if (useitem.Text != string.Empty) {
                    FormControl  con_form_help     = lvi.Tag as FormControl;
                    string assembly_lower_name     = lvi.SubItems[col_idx_assem_name].Text.ToLower();
                    string control_name            = lvi.SubItems[col_idx_ctrl_name].Text;
                    string lang_lower_name         = lvi.SubItems[col_idx_lang].Text.ToLower();
                    FormControl     ori_form_help  = con_form_help.find_name_matched(m_origin_help[assembly_lower_name] as ArrayList);
                    Debug.Assert(ori_form_help != null, "Not found ");
                    Hashtable       ori_vs         = ori_form_help.ControlName_VS_Lang_Help[control_name] as Hashtable;
                    Hashtable       con_vs         = con_form_help.ControlName_VS_Lang_Help[control_name] as Hashtable;

                    // Example: a row for language en ticked as mine sets con_vs["en"] to
                    // ori_vs["en"], including any edit made in the My box.
                    con_vs[lang_lower_name]        = ori_vs[lang_lower_name];
                }
            }
        }

        /// <summary>
        /// Both radio buttons share this handler; a switch raises it for the one unchecked and the
        /// one checked, and the early return lets only the checked one act.
        /// </summary>
        private void m_radio_all_use_mine_CheckedChanged(object sender, System.EventArgs e) {
            RadioButton rdo = sender as RadioButton;
            if (!rdo.Checked)
                return;
            bool b_all_use_mine = sender == m_radio_all_use_mine;
            // Only rows in the list now are changed; rows kept in m_rows for other forms keep
            // their own ticks.
            foreach (ListViewItem lvi in m_lstview_help_str.Items) {
                ListViewItem.ListViewSubItem use_mine_item   = lvi.SubItems[col_idx_use_mine];
                ListViewItem.ListViewSubItem use_others_item = lvi.SubItems[col_idx_use_others];
                use_mine_item.Text = b_all_use_mine? c_checked_symbol: "";
                use_others_item.Text = ! b_all_use_mine? c_checked_symbol: "";
            }
        }

        /// <summary>
        /// Shared by both text boxes; the sender decides whether the origin copy or the conflict
        /// table receives the text.
        /// </summary>
        private void m_txtbox_ori_TextChanged(object sender, System.EventArgs e) {
            if (change_by_lst_view)
                return;
            bool b_ori = sender == m_txtbox_ori;

            Debug.Assert(m_lstview_help_str.Items.Count > 0);
            // Works on the selected row, which exists here because the boxes are disabled whenever
            // nothing is selected.
            ListViewItem lvi             = m_lstview_help_str.SelectedItems[0];
            FormControl con_form_help    = lvi.Tag as FormControl;
            string assembly_lower_name   = lvi.SubItems[col_idx_assem_name].Text.ToLower();
            string control_name          = lvi.SubItems[col_idx_ctrl_name].Text;
            string lang_lower_name       = lvi.SubItems[col_idx_lang].Text.ToLower();
            string text                  = (sender as TextBox).Text;
            Hashtable use_me             = null;
            if (b_ori) {
                FormControl ori_form_help  = con_form_help.find_name_matched(m_origin_help[assembly_lower_name] as ArrayList);
                use_me                     = ori_form_help.ControlName_VS_Lang_Help[control_name] as Hashtable;
                // The row's cell is updated too, so the list and a later reuse of this stored row
                // show the edited text.
                lvi.SubItems[col_idx_help_mine].Text = text;
            } else {                              
                use_me                   = con_form_help.ControlName_VS_Lang_Help[control_name] as Hashtable;
                lvi.SubItems[col_idx_help_others].Text = text;
            }
            // Language keys are lowercased here; control names are looked up as they are, since
            // the tables keep each control's Name unchanged.
            use_me[lang_lower_name]      = text;
        }

        private class Assembly_Item
        {
            /// <summary>
            /// File name as on disk for the assembly this entry stands for; stays null for the All
            /// entry.
            /// </summary>
            string m_fs_assem_fname = null;
            bool   m_is_all;
            /// <summary>
            /// Sorted file names of the assemblies loaded at first use of this class; assemblies
            /// loaded later are not in it.
            /// </summary>
            static ArrayList s_arrList_assem_fnames = null;

            internal string Assembly_Name { get { return m_fs_assem_fname; } }
            internal bool IsAll           { get { return m_is_all; } }

            /// <summary>
            /// Runs once before the first use of Assembly_Item; the case-insensitive sort is what
            /// lets BinarySearch match lowercased names.
            /// </summary>
            static Assembly_Item() {
                s_arrList_assem_fnames = new ArrayList();
                foreach (System.Reflection.Assembly assem in AppDomain.CurrentDomain.GetAssemblies())
                    s_arrList_assem_fnames.Add(System.IO.Path.GetFileName(assem.Location));
                s_arrList_assem_fnames.Sort(CaseInsensitiveComparer.Default);
            }

            /// <summary>
            /// For the All entry no name is looked up; otherwise the lowercased name is mapped back
            /// to its on-disk spelling.
            /// </summary>
            internal Assembly_Item(bool is_all, string lower_assem_fname_only) {
                m_is_all = is_all;
                if (is_all)
                    return;
                // BinarySearch needs the same comparer the list was sorted with. A miss, an assembly
                // not loaded, returns a negative index and keeps the lowercased name.
                int idx = s_arrList_assem_fnames.BinarySearch(lower_assem_fname_only, CaseInsensitiveComparer.Default);
                Debug.Assert(idx > -1, string.Format("Failed to find assembly {0}", lower_assem_fname_only));
                m_fs_assem_fname = idx > -1 ? s_arrList_assem_fnames[idx] as string : lower_assem_fname_only;
            }

            /// <summary>
            /// The combo box shows each item's ToString, so this is the text the user sees.
            /// </summary>
            public override string ToString() {
                return m_is_all? "All" : m_fs_assem_fname;
            }
            /// <summary>
            /// Same lookup as the constructor, used for the assembly column; an unknown name comes
            /// back lowercased as given.
            /// </summary>
            public static string GetFileName(string assem_lcase_name) {
                int idx = s_arrList_assem_fnames.BinarySearch(assem_lcase_name, CaseInsensitiveComparer.Default);
                Debug.Assert(idx > -1, string.Format("Failed to find assembly {0}", assem_lcase_name));
                return idx > -1 ? s_arrList_assem_fnames[idx] as string : assem_lcase_name;
            }
        }
    }
	internal delegate void CommitHelpString_T(string assembly_name, string full_class_name, Control control, string lang_str, string help_str);
}
