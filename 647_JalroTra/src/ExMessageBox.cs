/*
 * Shows modal message boxes through CMessageBox.Show and returns the result cast to a WPF
 * MessageBoxResult, saving keyboard focus before the box opens and restoring it afterwards.
 * Overloads take a language code with literal text, a SysLib.SysObject, or an integer message id.
 * The id-based ones all end in ShowEx, which looks up the text with GetMessage. GetMessage keeps
 * one DataSet per XML message file in a static cache, appends a row for any id it has not seen,
 * and writes the file back, so the catalog grows as new messages are shown. Square-bracketed parts
 * of the text are treated as runtime values: ConvertToFormatString turns them into numbered
 * placeholders for the stored template, and GetMessage puts the current values back into the
 * chosen caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using System.IO;
using System.Windows.Forms;
using SmWinMessage;

namespace JalroTra
{
    /// <summary>
    /// Each public overload follows the same steps: remember Keyboard.FocusedElement, show the box,
    /// then call Keyboard.Focus on that element so the caller's control gets the keyboard back once
    /// the modal box closes.
    /// </summary>
    public class ExMessageBox
    {
        /// <summary>
        /// The caller supplies the language code and the final text; no lookup or placeholder
        /// substitution happens, and no caption, buttons or icon are passed to CMessageBox.
        /// </summary>
        public static MessageBoxResult Show(string m_lan, string text)
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.None;
            IInputElement keyBoard = Keyboard.FocusedElement;
            messageBoxResult = (MessageBoxResult)CMessageBox.Show(m_lan, text);
            // Waits while Return is reported down, pumping messages so the key state updates,
            // so focus goes back only after the key is released. Only the two-argument overloads
            // wait like this.
            do
            {
                System.Windows.Forms.Application.DoEvents();
            } while (Keyboard.IsKeyDown(Key.Return));
            Keyboard.Focus(keyBoard);
            return messageBoxResult;
        }

        /// <summary>
        /// Adds a caption; the language, text and caption are passed through unchanged.
        /// </summary>
        public static MessageBoxResult Show(string m_lan, string text, string caption)
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.None;
            IInputElement keyBoard = Keyboard.FocusedElement;
            messageBoxResult = (MessageBoxResult)CMessageBox.Show(m_lan, text, caption);
            Keyboard.Focus(keyBoard);
            return messageBoxResult;
        }

        public static MessageBoxResult Show(string m_lan, string text, string caption, MessageBoxButton buttons)
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.None;
            IInputElement keyBoard = Keyboard.FocusedElement;
            // WPF MessageBoxButton and WinForms MessageBoxButtons share numeric values for OK,
            // OKCancel, YesNoCancel and YesNo, so the cast keeps the meaning.
            messageBoxResult = (MessageBoxResult)CMessageBox.Show(m_lan, text, caption, (System.Windows.Forms.MessageBoxButtons)buttons);
            Keyboard.Focus(keyBoard);
            return messageBoxResult;
        }

        public static MessageBoxResult Show(string m_lan, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon)
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.None;
            IInputElement keyBoard = Keyboard.FocusedElement;
            // The WPF MessageBoxImage values (None, Hand, Question, Exclamation, Asterisk and
            // their aliases) match MessageBoxIcon numerically in the same way.
            messageBoxResult = (MessageBoxResult)CMessageBox.Show(m_lan, text, caption, (System.Windows.Forms.MessageBoxButtons)buttons, (System.Windows.Forms.MessageBoxIcon)icon);
            Keyboard.Focus(keyBoard);
            return messageBoxResult;
        }

        public static MessageBoxResult Show(string m_lan, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            // Maps the result the caller wants pre-selected to a button position: OK or Yes to the
            // first, No to the second, Cancel to the third. None and any other value keep Button1.
            // For YesNoCancel this lines up with Yes, No, Cancel.
            MessageBoxDefaultButton defBtn = MessageBoxDefaultButton.Button1;
            switch (defaultButton)
            {
                case System.Windows.MessageBoxResult.OK:
                case System.Windows.MessageBoxResult.Yes:
                    defBtn = MessageBoxDefaultButton.Button1;
                    break;

                case System.Windows.MessageBoxResult.No:
                    defBtn = MessageBoxDefaultButton.Button2;
                    break;

                case System.Windows.MessageBoxResult.Cancel:
                    defBtn = MessageBoxDefaultButton.Button3;
                    break;
            }

            MessageBoxResult messageBoxResult = MessageBoxResult.None;
            IInputElement keyBoard = Keyboard.FocusedElement;
            messageBoxResult = (MessageBoxResult)CMessageBox.Show(m_lan, text, caption, (System.Windows.Forms.MessageBoxButtons)buttons, (System.Windows.Forms.MessageBoxIcon)icon, defBtn);
            Keyboard.Focus(keyBoard);
            return messageBoxResult;
        }

        /// <summary>
        /// SysObj is not read. The language comes from StartupBase.M_LAN and the window caption is
        /// Sys.Var.M_FAST_VER.
        /// </summary>
        public static MessageBoxResult Show(SysLib.SysObject SysObj, string text)
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.None;
            IInputElement keyBoard = Keyboard.FocusedElement;
            messageBoxResult = (MessageBoxResult)CMessageBox.Show(StartupBase.M_LAN, text, Sys.Var.M_FAST_VER);
            do
            {
                System.Windows.Forms.Application.DoEvents();
            } while (Keyboard.IsKeyDown(Key.Return));
            Keyboard.Focus(keyBoard);
            return messageBoxResult;
        }

        /// <summary>
        /// The caption argument is not passed on; Sys.Var.M_FAST_VER is the caption in this
        /// overload and in the SysObj overloads that follow.
        /// </summary>
        public static MessageBoxResult Show(SysLib.SysObject SysObj, string text, string caption)
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.None;
            IInputElement keyBoard = Keyboard.FocusedElement;
            messageBoxResult = (MessageBoxResult)CMessageBox.Show(StartupBase.M_LAN, text, Sys.Var.M_FAST_VER);
            Keyboard.Focus(keyBoard);
            return messageBoxResult;
        }

        public static MessageBoxResult Show(SysLib.SysObject SysObj, string text, string caption, MessageBoxButton buttons)
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.None;
            IInputElement keyBoard = Keyboard.FocusedElement;
            messageBoxResult = (MessageBoxResult)CMessageBox.Show(StartupBase.M_LAN, text, Sys.Var.M_FAST_VER, (System.Windows.Forms.MessageBoxButtons)buttons);
            Keyboard.Focus(keyBoard);
            return messageBoxResult;
        }

        public static MessageBoxResult Show(SysLib.SysObject SysObj, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon)
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.None;
            IInputElement keyBoard = Keyboard.FocusedElement;
            messageBoxResult = (MessageBoxResult)CMessageBox.Show(StartupBase.M_LAN, text, Sys.Var.M_FAST_VER, (System.Windows.Forms.MessageBoxButtons)buttons, (System.Windows.Forms.MessageBoxIcon)icon);
            Keyboard.Focus(keyBoard);
            return messageBoxResult;
        }

        /// <summary>
        /// Uses the same default-button mapping as the literal six-argument overload above.
        /// </summary>
        public static MessageBoxResult Show(SysLib.SysObject SysObj, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            MessageBoxDefaultButton defBtn = MessageBoxDefaultButton.Button1;
            switch (defaultButton)
            {
                case System.Windows.MessageBoxResult.OK:
                case System.Windows.MessageBoxResult.Yes:
                    defBtn = MessageBoxDefaultButton.Button1;
                    break;

                case System.Windows.MessageBoxResult.No:
                    defBtn = MessageBoxDefaultButton.Button2;
                    break;

                case System.Windows.MessageBoxResult.Cancel:
                    defBtn = MessageBoxDefaultButton.Button3;
                    break;
            }

            MessageBoxResult messageBoxResult = MessageBoxResult.None;
            IInputElement keyBoard = Keyboard.FocusedElement;
            messageBoxResult = (MessageBoxResult)CMessageBox.Show(StartupBase.M_LAN, text, Sys.Var.M_FAST_VER, (System.Windows.Forms.MessageBoxButtons)buttons, (System.Windows.Forms.MessageBoxIcon)icon, defBtn);
            Keyboard.Focus(keyBoard);
            return messageBoxResult;
        }

        /// <summary>
        /// Each id overload without a SysObj fills in the missing arguments (caption
        /// Sys.Var.M_FAST_VER, OK button, no icon, no default) and forwards to the six-argument id
        /// overload, which calls ShowEx. The text is then looked up by id rather than shown as
        /// given.
        /// </summary>
        public static MessageBoxResult Show(int id, string text)
        {
            return Show(
                                id,
                                text,
                                Sys.Var.M_FAST_VER,
                                MessageBoxButton.OK,
                                MessageBoxImage.None,
                                MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, string text, string caption)
        {
            return Show(
                                id,
                                text,
                                caption,
                                MessageBoxButton.OK,
                                MessageBoxImage.None,
                                MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, string text, string caption, MessageBoxButton buttons)
        {
            return Show(
                                id,
                                text,
                                caption,
                                buttons,
                                MessageBoxImage.None,
                                MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon)
        {
            return Show(
                                id,
                                text,
                                caption,
                                buttons,
                                icon,
                                MessageBoxResult.None);
        }

        /// <summary>
        /// Omits the caption and passes Sys.Var.M_FAST_VER in its place.
        /// </summary>
        public static MessageBoxResult Show(int id, string text, MessageBoxButton buttons, MessageBoxImage icon)
        {
            MessageBoxResult messageBoxResult = Show(
                                                    id,
                                                    text,
                                                    Sys.Var.M_FAST_VER,
                                                    buttons,
                                                    icon,
                                                    MessageBoxResult.None);
            return messageBoxResult;
        }

        public static MessageBoxResult Show(int id, string text, string caption, MessageBoxButton buttons,
                                                                    MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.None;

            // A null or empty caption falls back to Sys.Var.M_FAST_VER; any other caption is kept.
            if (string.IsNullOrEmpty(caption))
            {
                caption = Sys.Var.M_FAST_VER;
            }

            messageBoxResult = ShowEx(
                                        id,
                                        text,
                                        caption,
                                        buttons,
                                        icon,
                                        defaultButton);

            return messageBoxResult;
        }

        /// <summary>
        /// Like the caption-less form above, but it keeps the caller's default button.
        /// </summary>
        public static MessageBoxResult Show(int id, string text, MessageBoxButton buttons
                                                                , MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.None;

            messageBoxResult = Show(
                                            id,
                                            text,
                                            Sys.Var.M_FAST_VER,
                                            buttons,
                                            icon,
                                            defaultButton);

            return messageBoxResult;
        }

        /// <summary>
        /// These overloads ignore SysObj and pass null for it. They forward to the seven-argument
        /// overload, which replaces whatever caption was given with Sys.Var.M_FAST_VER.
        /// </summary>
        public static MessageBoxResult Show(int id, SysLib.SysObject SysObj, string text)
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.None;


            messageBoxResult = Show(
                                id,
                                null,
                                text,
                                Sys.Var.M_FAST_VER,
                                MessageBoxButton.OK,
                                MessageBoxImage.None,
                                MessageBoxResult.None);

            return messageBoxResult;
        }

        public static MessageBoxResult Show(int id, SysLib.SysObject SysObj, string text, string caption)
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.None;

            messageBoxResult = Show(
                                id,
                                null,
                                text,
                                caption,
                                MessageBoxButton.OK,
                                MessageBoxImage.None,
                                MessageBoxResult.None);

            return messageBoxResult;
        }

        public static MessageBoxResult Show(int id, SysLib.SysObject SysObj, string text, string caption, MessageBoxButton buttons)
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.None;

            messageBoxResult = Show(
                                id,
                                null,
                                text,
                                caption,
                                buttons,
                                MessageBoxImage.None,
                                MessageBoxResult.None);

            return messageBoxResult;
        }

        public static MessageBoxResult Show(int id, SysLib.SysObject SysObj, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon)
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.None;

            messageBoxResult = Show(
                                id,
                                null,
                                text,
                                caption,
                                buttons,
                                icon,
                                MessageBoxResult.None);

            return messageBoxResult;
        }

        public static MessageBoxResult Show(int id, SysLib.SysObject SysObj, string text, string caption,
                                                                    MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.None;
            // The caption argument is always overwritten here, unlike the overload without SysObj,
            // which falls back only when the caption is empty.
            caption = Sys.Var.M_FAST_VER;

            messageBoxResult = ShowEx(
                                        id,
                                        text,
                                        caption,
                                        buttons,
                                        icon,
                                        defaultButton);

            return messageBoxResult;
        }

        /// <summary>
        /// Resolves the message text for an id, hides an open autocomplete lookup grid, shows the
        /// box, then restores focus. Within this class it is the one path by which id-based
        /// messages reach CMessageBox.
        /// </summary>
        static MessageBoxResult ShowEx(int id, string text, string caption, MessageBoxButton buttons,
                                                                    MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            string m_text = "";
            // Negative ids are read from the MessageLib catalog; zero and positive ids come from
            // the catalog named after StartupBase.Namespace. For example, id -3 looks in
            // MessageLib.xml and id 12 in the namespace's own file.
            if (id < 0)
            {
                m_text = GetMessage("MessageLib", id, StartupBase.M_LAN, text);
            }
            else
            {
                m_text = GetMessage(StartupBase.Namespace, id, StartupBase.M_LAN, text);
            }

            // Uses the same mapping as the other overloads. defaultButton None, the value the
            // shorter overloads pass, gives Button1.
            MessageBoxDefaultButton defBtn = MessageBoxDefaultButton.Button1;
            switch (defaultButton)
            {
                case System.Windows.MessageBoxResult.OK:
                case System.Windows.MessageBoxResult.Yes:
                    defBtn = MessageBoxDefaultButton.Button1;
                    break;

                case System.Windows.MessageBoxResult.No:
                    defBtn = MessageBoxDefaultButton.Button2;
                    break;

                case System.Windows.MessageBoxResult.Cancel:
                    defBtn = MessageBoxDefaultButton.Button3;
                    break;
            }

            MessageBoxResult messageBoxResult = MessageBoxResult.None;

            IInputElement keyBoard = Keyboard.FocusedElement;
            // If the last focused autocomplete text box has its lookup grid open, the grid is
            // closed before the modal box appears. The flag records that focus should go back into
            // that text box afterwards.
            bool isShowLookUp = false;
            if (TextBoxAutoComplete.LastFocusedTextBox != null)
            {
                if (TextBoxAutoComplete.LastFocusedTextBox.ParentControl != null)
                {
                    AutoCompleteTextBox tb = TextBoxAutoComplete.LastFocusedTextBox.ParentControl;
                    if (tb.IsShowGrid)
                    {
                        isShowLookUp = true;
                        tb.IsShowGrid = false;
                    }
                }
            }
            messageBoxResult = (MessageBoxResult)CMessageBox.Show(StartupBase.M_LAN, m_text, caption, (System.Windows.Forms.MessageBoxButtons)buttons, (System.Windows.Forms.MessageBoxIcon)icon, defBtn);
            // Focus first returns to the element that had it. When the grid was closed, focus then
            // moves into the autocomplete text box, so the text box wins when both apply.
            Keyboard.Focus(keyBoard);
            if (isShowLookUp)
                TextBoxAutoComplete.LastFocusedTextBox.Focus();

            return messageBoxResult;
        }

        /// <summary>
        /// Turns each bracketed value in the text into a numbered placeholder, counting from 0 in
        /// order of first appearance. For example, "Value [abc] of [xyz]" becomes "Value [0] of
        /// [1]". GetMessage stores this form as the template, so the same id called with other
        /// values reuses one catalog row.
        /// </summary>
        private static string ConvertToFormatString(string text)
        {
            string result = string.Empty;
            // Drops one space just inside each bracket, so "[ abc ]" is handled as "[abc]".
            text = text.Replace("[ ", "[");
            text = text.Replace(" ]", "]");
            int n = 0;

            string txtForm = text;

            // txtForm is the unprocessed tail of text; the loop stops when the tail no longer
            // holds both bracket characters.
            while (txtForm.Contains("[") && txtForm.Contains("]"))
            {
                string subtext = GetSubString(txtForm, "[", "]");
                // Replaces every occurrence, so a value that appears twice, as in "[a] and [a]",
                // gets the same number both times: "[0] and [0]".
                text = text.Replace("[" + subtext + "]", "[" + n + "]");

                txtForm = text;
                // Finds the last occurrence of the new placeholder so scanning resumes after it.
                // In the "[0] and [0]" case pos ends at 8 and the tail becomes empty.
                int pos = txtForm.IndexOf("[" + n + "]");
                int p2 = pos;
                while (p2 >= 0 )
                {
                    pos = p2;
                    p2 = txtForm.IndexOf("[" + n + "]", p2 + 1);
                }

                // If the placeholder is not found, for instance because the extracted substring
                // did not match a bracketed run in text, the loop stops and the remaining brackets
                // stay as they are.
                if (!(pos >= 0))
                {
                    break;
                }

                try
                {
                    txtForm = txtForm.Substring(pos + ("[" + n + "]").Length);
                }
                catch
                {
                    break;
                }

                n++;
            }

            result = text;
            return result;
        }

        /// <summary>
        /// Returns the text between a begin and an end delimiter, with separate rules for equal and
        /// different delimiters. ConvertToFormatString calls it with "[" and "]".
        /// </summary>
        private static string GetSubString(string text, string begin, string end)
        {
            int start = 0;
            int fin = 0;
            string result = string.Empty;

            #region begin == end

            // With equal delimiters it returns the text between the first and second occurrence.
            // Example with "|" on "a|bc|d": start is 1, the search from index 2 finds the next "|"
            // 2 characters on, and the result is "bc".
            if (begin.Equals(end))
            {
                start = text.IndexOf(begin);
                start = start < 0 ? 0 : start;

                fin = text.Substring(start != 0 ? start + 1 : start).IndexOf(end);
                fin = fin < 0 ? 0 : fin;

                start = start != 0 ? start + 1 : start;

                result = text.Substring(start, fin);
                return result;

            }
            #endregion begin == end

            #region begin != end
            start = text.IndexOf(begin);

            // With no begin delimiter it returns everything before the first end delimiter, so
            // "ab]c" gives "ab". With neither delimiter present it returns an empty string.
            if (start < 0)
            {
                start = 0;
                fin = text.IndexOf(end);

                fin = fin < 0 ? 0 : fin;

                result = text.Substring(start != 0 ? start + 1 : start, fin);
                return result;
            }
            else
            {
                // Walks a shrinking copy, oriText, counting opening delimiters (nstart) and
                // closing ones (nfins) until they balance. result_start is fixed on the first pass
                // as the index just after the first begin; fintotal adds fin + 1 for every closing
                // delimiter consumed.
                string oriText = text;

                int result_start = 0;
                int fin_len = text.Length;
                int nstart = 0;
                int nfins = 0;
                int fintotal = 0;


                while (oriText != "")
                {
                    start = oriText.IndexOf(begin) + 1;
                    fin = oriText.IndexOf(end);
                    if (nstart == 0)
                    {
                        result_start = start >= 0 ? start : 0;
                    }

                    // An opening delimiter that comes before the next closing one is consumed by
                    // cutting oriText just after it.
                    if ((start > 0 && start <= fin))
                    {
                        try
                        {
                            oriText = oriText.Substring(start);
                        }
                        catch
                        {

                        }

                        nstart++;
                    }
                    else if ((fin >= 0 && fin < start) || (fin >= 0 && start <= 0))
                    {
                        try
                        {
                            oriText = oriText.Substring(fin + 1);
                        }
                        catch
                        {
                        }

                        fintotal = fintotal + fin + 1;
                        nfins++;
                    }
                    else
                    {
                        // With neither delimiter left, the loop stops at whatever counts were
                        // reached.
                        break;
                    }

                    // Balanced counts end the search. Trace for "Value [abc] of [xyz]": start 7
                    // and fin 10 consume the "[", then "]" is found at 3 in "abc] of [xyz]", so
                    // fintotal is 4 and both counts are 1.
                    if (nstart == nfins)
                    {
                        break;
                    }
                }

                // The length is fintotal - 1, raised to 1 if that is zero or less. For the trace
                // above, Substring(7, 3) gives "abc".
                result = text.Substring(result_start, fintotal - 1 <= 0 ? 1 : fintotal - 1);
            }
            #endregion begin != end

            return result;
        }

        /// <summary>
        /// Caches message catalogs keyed by full XML path and shares them across all calls for the
        /// life of the process. Entries are added and edited in place and never removed.
        /// </summary>
        private static Dictionary<string, DataSet> lst = new Dictionary<string, DataSet>();
        /// <summary>
        /// Returns the text for messageId in language lang from the catalog file winForm.xml. It
        /// adds the id to the catalog on first use and fills bracketed values from text into the
        /// stored template.
        /// </summary>
        private static string GetMessage(string winForm, int messageId, string lang, string text)
        {
            string result = string.Empty;
            // An empty catalog name returns an empty string before any file access.
            if (winForm == "")
                return result;

            // Catalog files live in Lang\Message under the application path, and winForm names the
            // file; MessageLib, for example, gives MessageLib.xml.
            string messagePath = Languages.IO.AppPath + "\\Lang\\" + "Message" + "\\";

            string xmlPaths = messagePath + winForm + ".xml";

            DataSet dtLan;


            // The file is loaded only on the first request for this path; later calls use the
            // cached DataSet even if the file has since changed on disk.
            if (!lst.ContainsKey(xmlPaths))
            {
                if (!Directory.Exists(messagePath))
                {
                    Directory.CreateDirectory(messagePath);
                }

                dtLan = new DataSet("Form");

                if (!File.Exists(xmlPaths))
                {
                    // When the file is missing locally, SysObj.SynchroFile is asked for it under
                    // the relative Lang\Message folder, and existence is checked again.
                    StartupBase.SysObj.SynchroFile(".\\Lang\\" + "Message", winForm + ".xml");
                }

                // If the file is still missing, an empty Object table with columns id, caption,
                // vcaption and ecaption is built so that Tables[0] exists below. A file that reads
                // in with no tables gets the same table.
                if (!File.Exists(xmlPaths))
                {
                    dtLan.Tables.Add(new DataTable("Object"));
                    dtLan.Tables[0].Columns.Add("id");
                    dtLan.Tables[0].Columns.Add("caption");
                    dtLan.Tables[0].Columns.Add("vcaption");
                    dtLan.Tables[0].Columns.Add("ecaption");
                }
                else
                {
                    dtLan.ReadXml(xmlPaths);
                }

                if (dtLan.Tables.Count == 0)
                {
                    dtLan.Tables.Add(new DataTable("Object"));
                    dtLan.Tables[0].Columns.Add("id");
                    dtLan.Tables[0].Columns.Add("caption");
                    dtLan.Tables[0].Columns.Add("vcaption");
                    dtLan.Tables[0].Columns.Add("ecaption");
                }

                lst.Add(xmlPaths, dtLan);
            }
            dtLan = lst[xmlPaths];

            // An id with no row yet is appended, and the whole catalog is written back to the
            // file. Its caption and vcaption get the placeholder form of text, and its ecaption
            // gets TranslateText's result for the pair "vi|en". For example, id 5 with "Value
            // [abc] of [xyz]" adds a row whose caption and vcaption are "Value [0] of [1]".
            if (!dtLan.Tables[0].AsEnumerable().Any(x => x.Field<string>("id").Trim() == messageId.ToString()))
            {
                string m_formatText = ConvertToFormatString(text);
                dtLan.Tables[0].Rows.Add(messageId.ToString(),
                                   m_formatText, m_formatText, ControlLib.ControlFunction.TranslateText(m_formatText, "vi|en", Encoding.UTF8));
                dtLan.WriteXml(xmlPaths);
            }

            // Collects the bracketed values of the incoming text in order, for example "abc" then
            // "xyz" from "Value [abc] of [xyz]". They replace [0], [1] and so on in the chosen
            // caption.
            List<string> lstValue = new List<string>();
            if (text.Contains("[") && text.Contains("]"))
            {
                string p = "";
                bool doreplace = false;
                for (int i = 0; i < text.Length; i++)
                {
                    // The close check runs before the append and the open check after it, so
                    // neither bracket character lands in a collected value.
                    if (text[i].Equals(']'))
                    {
                        lstValue.Add(p);
                        doreplace = false;
                        p = "";
                    }

                    if (doreplace)
                    {
                        p = p + text[i];
                    }

                    if (text[i].Equals('['))
                    {
                        doreplace = true;
                    }
                }
            }

            DataRow rows = dtLan.Tables[0].AsEnumerable().FirstOrDefault(x => x.Field<string>("id").Trim() == messageId.ToString());
            if (rows != null)
            {
                string xcaption = rows["caption"].ToString().Trim();
                string vcaption = rows["vcaption"].ToString().Trim();
                string ecaption = rows["ecaption"].ToString().Trim();

                // Language "V" uses vcaption and any other code uses ecaption, each only when it
                // is not empty; otherwise the plain caption is kept.
                if (lang.Equals("V") && vcaption != "")
                {
                    xcaption = vcaption;
                }
                if (!lang.Equals("V") && ecaption != "")
                {
                    xcaption = ecaption;
                }
                result = xcaption;
            }

            // Placeholder i gets the i-th collected value, so the stored "Value [0] of [1]" with
            // values 12 and 34 gives "Value 12 of 34". A placeholder with no matching value stays
            // visible as written.
            if (lstValue.Count > 0)
            {
                for (int i = 0; i < lstValue.Count; i++)
                {
                    result = result.Replace("[" + i + "]", lstValue[i]);
                }
            }
            // Turns each two-character sequence of backslash and n stored in the catalog into a
            // real line break.
            if (result != null) return result.Replace("\\n", System.Environment.NewLine);
            else
            {
                if (!lang.Equals("V"))
                    return "Message is failed!";
                else
                    return "Lỗi thông báo!";
            }
        }
    }
}
