/*
 * Keeps per-control help text for WinForms forms in one static table keyed by lowercased assembly
 * file name, then the form's full type name, control name and lowercased language, and feeds it to
 * one shared HelpProvider. The static constructor loads help.xml into that table; InitHelpProvider
 * then walks a form's controls and copies matching strings into the provider, and it refuses to
 * run until AddNonParentUserControl has been called at least once. When F1 help is requested with
 * Shift held, an EditHelpString editor opens and writes edits back through CommitHelpString, and
 * ToXml saves the table through a temporary file. merge_help_str folds a second table of the same
 * shape into this one or only reports where they differ, and FormControl holds one form's slice of
 * the table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace Syrivia
{
    /// <summary>
    /// All state is static, so every form in the process shares one table, one HelpProvider and one
    /// editor.
    /// </summary>
    public class EasyHelpString
    {
        /// <summary>
        /// Please use InitHelpProvider(Control container) to initialize
        /// </summary>
        internal static HelpProvider global_hlp_provider = new HelpProvider();

        #region Member Variables

        static bool b_composing = true;

        /// <summary>
        /// help xml file name, it is looked up in the same directory as the calling assembly
        /// </summary>
        internal static string help_file = "help.xml";

        /// <summary>
        /// Holds control types, not instances; a control whose type is listed is given help itself
        /// even if it has children, instead of being descended into.
        /// </summary>
        static System.Collections.ArrayList s_non_parent_user_controls = new System.Collections.ArrayList(); //Actually it should be a set
        /// <summary>
        /// Becomes true on any call to AddNonParentUserControl, even one with a null array, and
        /// stays true.
        /// </summary>
        static bool b_ever_call_AddNonParentUserControl = false;

        /// <summary>
        /// Used as a set of controls whose HelpRequested event is already hooked, so calling
        /// InitHelpProvider again on the same form does not attach the handler twice; values are
        /// always null.
        /// </summary>
        static Hashtable Control_VS_null = new Hashtable();
        #endregion

        #region Implemetation Details

        /// <summary>
        /// Created on the first help request and reused for every later one.
        /// </summary>
        static EditHelpString s_editor = null;

        /// <summary>
        /// Key is lower assembly name, value is ArrayList of form-control mapping
        /// </summary>
        internal static System.Collections.Hashtable assem_lower_name_VS_ArrayList_of_FormControl = new Hashtable();

        /// <summary>
        /// Field initializers run before this body, so the table exists when FromXml fills it; any
        /// failure, such as a missing or malformed file, is swallowed and leaves whatever was read
        /// before it.
        /// </summary>
        static EasyHelpString()
        {
            try
            {
                string full_xml_fname = System.IO.Path.Combine(System.IO.Path.GetDirectoryName((System.Reflection.Assembly.GetCallingAssembly().Location)), help_file);
                FromXml(full_xml_fname, assem_lower_name_VS_ArrayList_of_FormControl);
            }
            catch { }
        }

        /// <summary>
        /// Location is relative to the parent's client area, so it is turned into screen
        /// coordinates through the parent; a control without a parent uses its Location as is.
        /// </summary>
        internal static void FlashCurrentWindow(Control c)
        {
            Point location = c.Location;
            if (c.Parent != null) location = c.Parent.PointToScreen(location);

            Size size = c.Size;
            Rectangle rect = new Rectangle(location, size);
            int times = 7;
            for (int i = 1; i <= times; ++i)
            {
                // DrawReversibleFrame inverts the pixels it draws over, so each draw toggles the
                // frame: seven draws leave it showing, and the eighth draw below erases it and
                // restores the screen.
                ControlPaint.DrawReversibleFrame(rect, Color.Red, FrameStyle.Thick);
                System.Threading.Thread.Sleep(100);
            }
            System.Threading.Thread.Sleep(250);
            ControlPaint.DrawReversibleFrame(rect, Color.Red, FrameStyle.Thick);
        }

        #endregion

        #region Interfaces

        #region Basic

        /// <summary>
        /// Use attached help string to initilize the help property.
        /// It should be invoked at OnLoad
        /// </summary>
        /// First invoke AddNonParentUserControl if the container contains some controls that are not the parents of its simple controls
        /// <params type=Control>container</params>
        /// <params name="force_include" type=Control[]>controls which meeting exclude condition, but should be included</params>
        /// <params name="force_exclude" type=Control[]>controls which meeting include condition, but should be excluded</params>
        public static void InitHelpProvider(Control container, params Control[] force_include)
        {
            // Passes no exclusion list; the include list is the params array, so calling with only
            // a container gives an empty array, not null.
            InitHelpProvider(container, force_include, null);
        }

        /// <summary>
        /// Recurses into child containers and passes the same include and exclude arrays down, so
        /// they apply at every depth. Leaves, and containers whose type is registered, get their
        /// help through set_help_setting.
        /// </summary>
        public static void InitHelpProvider(Control container, Control[] force_include, Control[] force_exclude)
        {
            if (!b_ever_call_AddNonParentUserControl)
            {
                throw new Exception("You should call AddNonParentUserControl at least once before the first call of InitHelpProvider");
            }

            if (container == null)
                throw new ArgumentNullException("container");
            System.Diagnostics.StackTrace st = null;
            //Set all non-parent control in predefined set to help string
            foreach (Control c in container.Controls)
            {
                Type t = c.GetType();
                // The test is on the exact type, so controls derived from Label are not skipped by
                // this rule.
                if (t == typeof(Label) && (force_include == null || Array.IndexOf<Control>(force_include, c) < 0))
                {   //skip plain label, it seems that label never need help infomation
                    continue;
                }
                // Exclusion is checked after the Label rule, so a control listed in both
                // force_include and force_exclude is skipped.
                if (force_exclude != null && Array.IndexOf<Control>(force_exclude, c) > -1)
                {
                    continue;
                }
                // A container with children gets no help string for itself unless its type is
                // registered; a container with no children at all is treated as a leaf.
                if (c.Controls.Count > 0 && !s_non_parent_user_controls.Contains(c.GetType()))
                    InitHelpProvider(c, force_include, force_exclude);
                else
                {
                    set_help_setting(c);
                }
            }

            if (st != null && s_editor != null && s_editor.Visible)
            {
                const int CALLER = 1;
                string caller_method_name = st.GetFrame(CALLER).GetMethod().Name;
                if (caller_method_name != "InitHelpProvider")
                {
                    if (s_editor.Owner != null && s_editor.Owner.IsHandleCreated)
                        s_editor.Enabled = true;
                    s_editor.Hide();
                }
            }
        }

        public static void InitHelpProvider(Control container)
        {
            InitHelpProvider(container, (Control[])null, (Control[])null);
        }

        /// <summary>
        /// With add true, types are added once each; with add false they are removed, and since no
        /// duplicates are ever added, one Remove clears a type, which the assertion checks.
        /// </summary>
        public static void AddNonParentUserControl(bool add, Type[] nonParentUserControl)
        {
            b_ever_call_AddNonParentUserControl = true;
            if (nonParentUserControl == null)
                return;
            foreach (Type item in nonParentUserControl)
            {
                if (add)
                {
                    if (!s_non_parent_user_controls.Contains(item))
                        s_non_parent_user_controls.Add(item);
                }
                else
                {
                    s_non_parent_user_controls.Remove(item);
                    System.Diagnostics.Debug.Assert(!s_non_parent_user_controls.Contains(item), string.Format("There's still a type of {0} after remove it", item.ToString()));
                }
            }
        }

        /// <summary>
        /// When the table has no entry the string is empty, so an older help string on the control
        /// is overwritten with "". Controls with an empty Name are skipped because the name is the
        /// lookup key.
        /// </summary>
        static void set_help_setting(Control c)
        {
            string help_str = "";
            string cached_help_str = get_cached_help_str(c, null);
            if (cached_help_str != null)
                help_str = cached_help_str;
            if (c.Name.Length > 0)
            {
                global_hlp_provider.SetShowHelp(c, true);

                System.Diagnostics.Debug.Assert(c.Name.Length > 0, "Control.Name.Length < 1");
                global_hlp_provider.SetHelpString(c, help_str);

                // The handler is attached only the first time a control is seen here.
                if (!Control_VS_null.ContainsKey(c))
                {
                    c.HelpRequested += new HelpEventHandler(Global_HelpRequested);
                    Control_VS_null[c] = null;
                }
            }
        }

        /// <summary>
        /// get from cached xml
        /// </summary>
        /// <params name="lower_lang_str">if null, treat as current, else, treat as lower_lang_string</params>
        /// <returns></returns>
        internal static string get_cached_help_str(Control c, string lower_lang_str)
        {
            // Needs the control to sit on a form, so it is called once the form exists; a control
            // with no form throws. Example: a form type in App.exe is looked up under "app.exe",
            // then by the form's full type name, then by control name and language; a miss at any
            // level gives null.
            Form form = c.FindForm();
            if (form == null)
            {
                System.Diagnostics.Debug.Assert(false, "FindForm() = null");
                throw new NullReferenceException("FindForm() = null");
            }
            System.Type t = form.GetType();

            string lower_name = System.IO.Path.GetFileName(t.Assembly.Location).ToLower();
            string full_class_name = t.FullName;

            if (!assem_lower_name_VS_ArrayList_of_FormControl.ContainsKey(lower_name))
                return null;
            else
            {
                // Only the first entry whose name equals the form's full type name is read.
                foreach (FormControl form_control in (System.Collections.ArrayList)assem_lower_name_VS_ArrayList_of_FormControl[lower_name])
                    if (form_control.FullFormName == full_class_name)
                    {
                        string current_lower_lang_str = lower_lang_str;
                        if (current_lower_lang_str == null)
                            current_lower_lang_str = get_current_ui_lang_str();
                        System.Diagnostics.Debug.Assert((current_lower_lang_str == "en" || current_lower_lang_str == "zh-chs" || current_lower_lang_str == "zh-cht"), string.Format("Unexpected lang str: {0}", current_lower_lang_str));
                        return form_control.GetHelpStr(c.Name, current_lower_lang_str);
                    }
                return null;
            }
        }

        /// <summary>
        /// Joins the two-letter and Windows three-letter language names and lowercases them, e.g.
        /// "zh" and "CHS" give "zh-chs"; any English culture, e.g. "en-enu", collapses to "en".
        /// </summary>
        internal static string get_current_ui_lang_str()
        {
            System.Globalization.CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
            string full_name = ci.TwoLetterISOLanguageName + "-" + ci.ThreeLetterWindowsLanguageName;
            full_name = full_name.ToLower();
            if (full_name.StartsWith("en-"))
                full_name = "en";
            return full_name;
        }



        #endregion

        #region Editing

        /// <summary>
        /// Runs on every help request from a hooked control. hlpevent.Handled is left unchanged,
        /// and the editor opens only if Shift is down when the request is handled.
        /// </summary>
        static void Global_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            if (s_editor == null)
            {
                s_editor = new EditHelpString();
                s_editor.CommitHelpString = new CommitHelpString_T(CommitHelpString);
            }
            Control c = sender as Control;
            Form form = c.FindForm();
            Type t = form.GetType();
            string assembly_name = System.IO.Path.GetFileName(t.Assembly.Location);

            if ((Native.GetAsyncKeyState(Native.VK_SHIFT) & 0x8000/*0x8000 is used to check if the high-order bit is set, which indicates the key is currently down.*/) != 0)
                s_editor.SetHelp(form, assembly_name, t.FullName, c);
        }




        /// <summary>
        /// Called by the editor through the CommitHelpString delegate. Missing assembly or form
        /// entries are created, so an edit for a form absent from help.xml starts a new entry.
        /// </summary>
        static void CommitHelpString(string assembly_name, string full_class_name, Control control, string lang_str, string help_str)
        {
            // Keys in the table are lowercased file names, so the name is lowercased to match the
            // keys that get_cached_help_str uses.
            string lower_name = assembly_name.ToLower();
            if (!assem_lower_name_VS_ArrayList_of_FormControl.ContainsKey(lower_name))
                assem_lower_name_VS_ArrayList_of_FormControl[lower_name] = new System.Collections.ArrayList();
            System.Collections.ArrayList lower_vs_mapping = (System.Collections.ArrayList)assem_lower_name_VS_ArrayList_of_FormControl[lower_name];
            bool found = false;
            FormControl find = null;
            foreach (FormControl iter in lower_vs_mapping)
            {
                if (iter.FullFormName != full_class_name)
                    continue;
                found = true;
                find = iter;
            }
            if (!found)
            {
                find = new FormControl(full_class_name);
                lower_vs_mapping.Add(find);
            }
            // An empty help_str removes that language from the table, while the provider below is
            // still set to the empty string.
            find.SetHelpStr(control.Name, lang_str, help_str);

            // Only an edit in the current UI language changes what the control shows now; other
            // languages change only the table until the next save and load.
            if (lang_str == get_current_ui_lang_str())  // if it's not current, it doesn't need to modify help property
                global_hlp_provider.SetHelpString(control, help_str);
        }

        #endregion

        #region Saving/Loading help xml files

        /// <summary>
        /// It seems that xml only can store tree, so we must store two-dimension array in tree ways
        /// save in /HelpStr/Assembly/@LowerName/FormControl/@FullName/@Control/Name/
        /// </summary>
        internal static void ToXml()
        {
            // Resolves help.xml the same way as the static constructor, next to the assembly
            // returned by GetCallingAssembly.
            string full_xml_fname = System.IO.Path.Combine(System.IO.Path.GetDirectoryName((System.Reflection.Assembly.GetCallingAssembly().Location)), help_file);
            ToXml(full_xml_fname);
        }

        /// <summary>
        /// Saves all help strings to full_xml_fname, in the same layout as help.xml
        /// </summary>
        internal static void ToXml(string full_xml_fname)
        {
            // Builds HelpStr, then one Assembly element per LowerName, one FormControl per
            // FullName, one Control per Name, then one HelpStr per LowerLangStr holding a value
            // element. Hashtable order is not fixed, so element order can differ between saves.
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XmlElement root = doc.CreateElement("HelpStr");
            doc.AppendChild(root);
            foreach (System.Collections.DictionaryEntry assembly_pair in assem_lower_name_VS_ArrayList_of_FormControl)
            {
                string lower_name = assembly_pair.Key as string;
                System.Xml.XmlElement assembly = doc.CreateElement("Assembly");
                assembly.SetAttribute("LowerName", lower_name);

                root.AppendChild(assembly);
                System.Collections.ArrayList lower_vs_mapping = assembly_pair.Value as System.Collections.ArrayList;
                foreach (FormControl form_control in lower_vs_mapping)
                {
                    System.Xml.XmlElement form = doc.CreateElement("FormControl");
                    form.SetAttribute("FullName", form_control.FullFormName);

                    assembly.AppendChild(form);

                    // A control whose languages have all been removed still gets an empty Control
                    // element.
                    foreach (System.Collections.DictionaryEntry pair in form_control.ControlName_VS_Lang_Help)
                    {
                        string name = pair.Key as string;
                        System.Collections.Hashtable lang_vs_help = pair.Value as System.Collections.Hashtable;

                        System.Xml.XmlElement control = doc.CreateElement("Control");
                        control.SetAttribute("Name", name);
                        form.AppendChild(control);

                        foreach (System.Collections.DictionaryEntry iter in lang_vs_help)
                        {
                            string lower_lang_str = iter.Key as string;
                            string help_str = iter.Value as string;

                            System.Xml.XmlElement elem = doc.CreateElement("HelpStr");
                            elem.SetAttribute("LowerLangStr", lower_lang_str);
                            control.AppendChild(elem);

                            System.Xml.XmlElement value = doc.CreateElement("value");
                            // InnerText escapes markup characters, so help text may contain angle
                            // brackets or ampersands.
                            value.InnerText = help_str;
                            elem.AppendChild(value);
                        }
                    }
                }
            }
            save_xml(doc, full_xml_fname);
        }

        /// <summary>
        /// Fills the table passed in, not necessarily the static one. An attribute that is absent
        /// reads as an empty string.
        /// </summary>
        internal static void FromXml(string full_xml_fname, System.Collections.Hashtable p_assem_lower_name_VS_ArrayList_of_FormControl)
        {
            System.Diagnostics.Debug.Assert(p_assem_lower_name_VS_ArrayList_of_FormControl != null);
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With no resolver, external resources such as a DTD referenced by the file are not
            // fetched.
            doc.XmlResolver = null;
            doc.Load(full_xml_fname);
            foreach (System.Xml.XmlElement assembly_elem in doc.SelectNodes("/HelpStr/Assembly"))
            {
                System.Collections.ArrayList list_form = new System.Collections.ArrayList();

                // Keys are assigned, not added, so a repeated Assembly element replaces the
                // earlier list instead of throwing.
                p_assem_lower_name_VS_ArrayList_of_FormControl[assembly_elem.GetAttribute("LowerName")] = list_form;
                foreach (System.Xml.XmlElement form_elem in assembly_elem.SelectNodes("FormControl"))
                {
                    FormControl form_control = new FormControl(form_elem.GetAttribute("FullName"));
                    list_form.Add(form_control);
                    foreach (System.Xml.XmlElement control_elem in form_elem.SelectNodes("Control"))
                    {
                        string name = control_elem.GetAttribute("Name");

                        // A HelpStr element without a value child makes the indexer return null
                        // and the read throw; an empty value removes that language through
                        // SetHelpStr.
                        foreach (System.Xml.XmlElement helpstr_elem in control_elem.SelectNodes("HelpStr"))
                            form_control.SetHelpStr(name, helpstr_elem.GetAttribute("LowerLangStr"), helpstr_elem["value"].InnerText);
                    }
                }
            }
        }

        /// <summary>
        /// Writes to a temporary file first and replaces the target only after the whole document
        /// has been written; the ReadOnly flag is cleared for the swap and the original attributes
        /// are put back, so a read-only file stays read-only.
        /// </summary>
        static void save_xml(System.Xml.XmlDocument doc, string full_xml_fname)
        {
            string write_to_file = null;
            System.Xml.XmlTextWriter writer = null;
            try/*write temporary file*/
            {
                System.IO.FileAttributes attributes = System.IO.FileAttributes.Normal;
                if (System.IO.File.Exists(full_xml_fname))
                {
                    attributes = System.IO.File.GetAttributes(full_xml_fname);
                    System.IO.File.SetAttributes(full_xml_fname, attributes & ~System.IO.FileAttributes.ReadOnly);
                }
                // GetTempFileName creates an empty file, which the writer then overwrites.
                write_to_file = System.IO.Path.GetTempFileName();

                // Passing false to UTF8Encoding leaves out the byte-order mark.
                writer = new System.Xml.XmlTextWriter(write_to_file, new System.Text.UTF8Encoding(false));
                writer.Formatting = System.Xml.Formatting.Indented;
                writer.Indentation = 2;
                doc.Save(writer);
                writer.Close();
                writer = null;

                if (System.IO.File.Exists(full_xml_fname))
                    System.IO.File.Delete(full_xml_fname);
                System.IO.File.Move(write_to_file, full_xml_fname);
                System.IO.File.SetAttributes(full_xml_fname, attributes);

                Console.WriteLine("HERE");
            }
            catch (Exception ex)
            {
                Console.WriteLine("HERE Exception" + ex.ToString());
                System.Diagnostics.Debug.Assert(false, "Temp file: " + write_to_file + Environment.NewLine + ex.ToString());
                // The failure goes on to the caller, so a help file that was not saved is not taken
                // for saved.
                throw;
            }
            finally
            {
                if (writer != null)
                    writer.Close();
                // After a successful Move the temporary file is gone, so this deletes it only when
                // a step failed before the move.
                if (System.IO.File.Exists(write_to_file))
                    System.IO.File.Delete(write_to_file);
            }
        }
        #endregion

        /// <summary>
        /// merged all help strings of another_help to the loaded help strings if merge is true,
        /// otherwise only collects the conflicts.
        /// </summary>
        /// <params name="merge">merge it or just get the conflicts</params>
        /// <params name="conflict">Help string that conflicts with local version, the old version, not read-only</params>
        internal static void merge_help_str(bool merge, out Hashtable conflict, Hashtable another_help)
        {
            // Any exception from the helper becomes a debug assertion and is not rethrown;
            // conflict then stays null if nothing had started, or holds whatever was collected
            // before the failure.
            conflict = null;
            try/*otherwise some unexpected thing may happen*/
            {
                merge_help_str_helper(merge, out conflict, another_help);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, "Exception in merge_help_str" + Environment.NewLine + ex.ToString());
            }
        }

        /// <summary>
        /// Walks another_help by assembly, form, control and language. With merge true, missing
        /// levels are added by reference, so the other table's lists and hashtables become shared
        /// with this one, and existing languages take the incoming text. With merge false, nothing
        /// in the loaded table changes.
        /// </summary>
        private static void merge_help_str_helper(bool merge, out Hashtable conflict, Hashtable another_help)
        {
            conflict = null;//prevent VS saying it's unassigned
            if (another_help == null)
                throw new ArgumentNullException("another_help");
            if (!merge)
                conflict = new Hashtable();

            foreach (System.Collections.DictionaryEntry pair in another_help)
            {
                string lower_name = pair.Key as string;
                ArrayList form_array = pair.Value as ArrayList;

                if (!assem_lower_name_VS_ArrayList_of_FormControl.ContainsKey(lower_name))
                {
                    if (merge)
                        assem_lower_name_VS_ArrayList_of_FormControl.Add(lower_name, form_array);
                }
                else
                {
                    ArrayList dst = assem_lower_name_VS_ArrayList_of_FormControl[lower_name] as ArrayList;
                    foreach (FormControl form in form_array)
                    {
                        // Finds the first form in the local list whose full name matches.
                        FormControl form_dst = form.find_name_matched(dst);
                        if (form_dst == null)
                        {
                            if (merge)
                                dst.Add(form);
                        }
                        else
                        {
                            foreach (System.Collections.DictionaryEntry control_pair in form.ControlName_VS_Lang_Help)
                            {
                                string control_name = control_pair.Key as string;
                                Hashtable lang_vs_help = control_pair.Value as Hashtable;

                                if (!form_dst.ControlName_VS_Lang_Help.ContainsKey(control_name))
                                {
                                    if (merge)
                                        form_dst.ControlName_VS_Lang_Help[control_name] = lang_vs_help;
                                }
                                else
                                {
                                    Hashtable lang_vs_help_dst = form_dst.ControlName_VS_Lang_Help[control_name] as Hashtable;
                                    foreach (System.Collections.DictionaryEntry lang_pair in lang_vs_help)
                                        if (merge)
                                            lang_vs_help_dst[lang_pair.Key] = lang_pair.Value;
                                        else
                                        {
                                            string help = lang_vs_help_dst[lang_pair.Key] as string;
                                            string help_add = lang_pair.Value as string;
                                            // A language that is missing, empty or identical
                                            // locally is not a conflict. Example: local "en" is
                                            // "Open file" and incoming is "Open a file", so the
                                            // entry is recorded.
                                            if (help == null || help.Length == 0 || help == help_add)
                                                continue;
                                            if (!conflict.ContainsKey(lower_name))
                                                conflict[lower_name] = new ArrayList();
                                            ArrayList conflict_forms = conflict[lower_name] as ArrayList;
                                            // The conflict table has the same shape as the help
                                            // table, and conflicting forms, controls and languages
                                            // are created there on demand.
                                            FormControl form_conflict = form.find_name_matched(conflict_forms);
                                            if (form_conflict == null)
                                            {
                                                form_conflict = new FormControl(form.FullFormName);
                                                conflict_forms.Add(form_conflict);
                                            }
                                            if (!form_conflict.ControlName_VS_Lang_Help.ContainsKey(control_name))
                                                form_conflict.ControlName_VS_Lang_Help[control_name] = new Hashtable();
                                            Hashtable lang_vs_help_conflict = form_conflict.ControlName_VS_Lang_Help[control_name] as Hashtable;
                                            // The text stored is the one from another_help, not
                                            // the local one.
                                            lang_vs_help_conflict[lang_pair.Key] = lang_pair.Value;
                                        }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region helper method to lang_cb's width
        /// <summary>
        /// Used to initilize the width of combo boxes
        /// </summary>
        /// <params name="page">cb's container, no need to be parent</params>
        public static void InitComboBoxDropDownWidth(Control page)
        {
            // A ComboBox passed directly is sized even with no items; those found by descending
            // are sized only when they have items. Exceptions become a debug assertion and are
            // swallowed.
            try
            {
                if (page is ComboBox)
                {
                    InitSingleComboBoxDropDownWidth((ComboBox)page);
                    return;
                }
                foreach (Control c in page.Controls)
                {
                    /*must recurse to invoke on child's panel*/
                    if (c.Controls.Count > 0)
                        InitComboBoxDropDownWidth(c);
                    if (c is ComboBox && ((ComboBox)c).Items.Count > 0)
                        InitSingleComboBoxDropDownWidth((ComboBox)c);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, ex.ToString()); ;
            }
        }

        /// <summary>
        /// The drop-down is never narrower than the box. Example: box width 120 and items measuring
        /// 95.6 and 143.2 pixels give max(120, 95, 143) = 143.
        /// </summary>
        internal static void InitSingleComboBoxDropDownWidth(ComboBox box)
        {
            using (System.Drawing.Graphics gdi = box.CreateGraphics())
            {
                int width = box.Width;
                for (int i = 0; i < box.Items.Count; ++i)
                {
                    System.Drawing.SizeF sf = gdi.MeasureString(box.GetItemText(box.Items[i]), box.Font);
                    width = Math.Max(width, (int)Math.Floor(sf.Width));
                }
                box.DropDownWidth = width;
                gdi.Dispose();
            }
        }
        #endregion
    }

    /// <summary>
    /// One form's help strings, keyed by control name, then by language; two instances with the
    /// same FullFormName stand for the same form.
    /// </summary>
    internal class FormControl
    {
        /// <summary>
        /// Key is control name, value is hashtable of lang help
        /// </summary>
        internal Hashtable ControlName_VS_Lang_Help
        {
            // Returns the live table, so callers such as merge_help_str change it directly without
            // the null checks in SetHelpStr.
            get { return m_control_name_VS_lang_help; }
        }

        /// <summary>
        /// Compares names with ordinal string equality and returns the first match, or null when
        /// none of the list matches.
        /// </summary>
        internal FormControl find_name_matched(ArrayList v_this)
        {
            System.Diagnostics.Debug.Assert(v_this != null);
            foreach (FormControl form in v_this)
                if (this.FullFormName == form.FullFormName)
                    return form;
            return null;
        }
        /// <summary>
        /// Namespace plus class name, e.g. Syrivia.EasyHelp.Form1
        /// </summary>
        internal string FullFormName
        {
            get { return m_full_form_name; }
        }
        Hashtable m_control_name_VS_lang_help = new Hashtable();
        string m_full_form_name;

        /// <summary>
        /// A null name throws; an empty name is accepted.
        /// </summary>
        internal FormControl(string fullFormName)
        {
            if (fullFormName == null)
            {
                System.Diagnostics.Debug.Assert(false, "fullFormName = null");
                throw new ArgumentNullException("fullFormName", "fullFormName = null");
            }
            m_full_form_name = fullFormName;
        }

        /// <summary>
        /// If helpString.Length = 0, remove from hashtable
        /// </summary>
        internal void SetHelpStr(string control_name, string langString, string helpString)
        {
            /*avoid NullRef check*/
            DefensiveNullChecking(control_name, langString, helpString);

            // The control entry is created even when the call only removes a language, so an empty
            // language table can remain.
            if (!m_control_name_VS_lang_help.ContainsKey(control_name))
                m_control_name_VS_lang_help[control_name] = new Hashtable();
            Hashtable lang_vs_help = m_control_name_VS_lang_help[control_name] as Hashtable;
            // langString is stored as given, while GetHelpStr lowercases its argument, so only
            // lowercase keys can be read back.
            if (helpString.Length > 0)
                lang_vs_help[langString] = helpString;
            else
                lang_vs_help.Remove(langString);
        }

        /// <summary>
        /// return null if not find
        /// </summary>
        internal string GetHelpStr(string control_name, string langString)
        {
            DefensiveNullChecking(control_name, langString);

            if (!m_control_name_VS_lang_help.ContainsKey(control_name))
                return null;
            Hashtable lang_vs_help = m_control_name_VS_lang_help[control_name] as Hashtable;
            string lower_lang_str = langString.ToLower();
            if (!lang_vs_help.ContainsKey(lower_lang_str))
                return null;
            // Trace.Assert stays active in release builds, unlike the Debug.Assert calls
            // elsewhere.
            System.Diagnostics.Trace.Assert(lang_vs_help[lower_lang_str] == null || lang_vs_help[lower_lang_str] is string, string.Format("Expect type of lang_help is string, actual: {0}", lang_vs_help[lower_lang_str].ToString()));
            return lang_vs_help[lower_lang_str] as string;
        }

        /// <summary>
        /// Checks every value passed in; the exception names "parameter" rather than the argument
        /// that was null.
        /// </summary>
        private void DefensiveNullChecking(params object[] all_parameters)
        {
            foreach (object parameter in all_parameters)
                if (parameter == null)
                {
                    System.Diagnostics.Debug.Assert(false, "parameter = null");
                    throw new ArgumentNullException("parameter", "parameter = null");
                }
        }

        public override string ToString()
        {
            System.Diagnostics.Debug.Assert(m_full_form_name != null, "m_full_form_name is null");
            return m_full_form_name;
        }
    }

    /// <summary>
    /// P/Invoke declarations of user32 functions and related constants.
    /// </summary>
    internal class Native
    {     //Virtual key code
        internal const int VK_SHIFT = 0x10;

        //mouse move
        internal const int WM_NCLBUTTONDOWN = 0xA1;
        internal const int HTCAPTION = 0x02;
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern int ReleaseCapture();
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern int EnableWindow(int hwnd, int fEnable);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern int SetForegroundWindow(int hwnd);
        /// <summary>
        /// GetAsyncKeyState returns a short; when the key is down it is negative, e.g. -32768
        /// widens to 0xFFFF8000, and masking with 0x8000 still leaves 0x8000.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern short GetAsyncKeyState(int vKey);
    }
}
