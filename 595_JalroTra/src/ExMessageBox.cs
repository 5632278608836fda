/*
 * Shows message boxes through MsgBox when Sys.Var.CustomMsgBox is "1", and through
 * SmWinMessage.CMessageBox otherwise, handing keyboard focus back to the element that held it
 * before the box opened. Overloads that take an int id first look the text up by that id in a
 * language XML file, put the bracketed parts of the given text into numbered placeholders, and add
 * unknown ids to that file. LangDic keeps one DataSet per lower-cased file name in a static cache,
 * so repeated lookups and newly added rows share it. ConvertToFormatString and GetSubString
 * produce the placeholder form of a text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Data;
using JalroTra.ControlLib;

namespace JalroTra
{
    public class ExMessageBox
    {
        #region A
        /// <summary>
        /// Text-only overload; in the CMessageBox path it also waits until Return is released
        /// before restoring focus.
        /// </summary>
        public static MessageBoxResult Show(string m_lan, string text)
        {
            if (Sys.Var.CustomMsgBox == "1")
                return MsgBox.Show(m_lan, text, Sys.Var.M_FAST_VER);
            else
            {
                // Focus is captured before the box opens so that Keyboard.Focus can hand it back
                // once the box has closed.
                MessageBoxResult result = MessageBoxResult.None;

                // Focus previous control
                IInputElement fc = Keyboard.FocusedElement;

                // The returned value is cast to MessageBoxResult by its numeric value.
                result = (MessageBoxResult) SmWinMessage.CMessageBox.Show(m_lan, text);

                // thêm vòng lặp, chờ 1 thời điểm bắt đầu cho phép tiếp tục focus. Tại thời điểm này viewmanager đã nhảy từ file thêm mới sang file edit. và dữ liệu vẫn chưa gộp file lại.
                //Call SourceBD.UpdateList => EditmanagerList.current mới nhảy. chưa synch.
                //MsgBox.show như chưa từng tồn tại xảy ra. 
                do
                {
                    // DoEvents keeps pending messages flowing while the loop spins, and the loop
                    // ends only once Return is up, so the key press that closed the box is
                    // finished before focus returns.
                    System.Windows.Forms.Application.DoEvents();
                } while (Keyboard.IsKeyDown(Key.Return));

                // Set focus lại vào control trước
                Keyboard.Focus(fc);

                return result;
            }
        }
        /// <summary>
        /// Unlike the two-argument overload, this one restores focus straight away without waiting
        /// for Return to be released.
        /// </summary>
        public static MessageBoxResult Show(string m_lan, string text, string caption)
        {
            if (Sys.Var.CustomMsgBox == "1")
                return MsgBox.Show(m_lan, text, caption);
            else
            {
                MessageBoxResult result = MessageBoxResult.None;

                // Focus previous control
                IInputElement fc = Keyboard.FocusedElement;

                result = (MessageBoxResult)SmWinMessage.CMessageBox.Show(m_lan, text, caption);

                // Set focus lại vào control trước
                Keyboard.Focus(fc);

                return result;
            }
        }
        public static MessageBoxResult Show(string m_lan, string text, string caption, MessageBoxButton buttons)
        {
            if (Sys.Var.CustomMsgBox == "1")
                return MsgBox.Show(m_lan, text, caption, buttons);
            else
            {
                MessageBoxResult result = MessageBoxResult.None;

                // Focus previous control
                IInputElement fc = Keyboard.FocusedElement;

                // The button enum is cast by number: OK, OKCancel, YesNoCancel and YesNo have the
                // same values in the WPF and Windows Forms enums.
                result = (MessageBoxResult)SmWinMessage.CMessageBox.Show(m_lan, text, caption, (System.Windows.Forms.MessageBoxButtons)buttons);

                // Set focus lại vào control trước
                Keyboard.Focus(fc);

                return result;
            }
        }
        public static MessageBoxResult Show(string m_lan, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon)
        {
            if (Sys.Var.CustomMsgBox == "1")
                return MsgBox.Show(m_lan, text, caption, buttons, icon);
            else
            {
                MessageBoxResult result = MessageBoxResult.None;

                // Focus previous control
                IInputElement fc = Keyboard.FocusedElement;

                // The icon enum is cast by number as well; the WPF and Windows Forms icon values
                // share their numbers.
                result = (MessageBoxResult)SmWinMessage.CMessageBox.Show(m_lan, text, caption, (System.Windows.Forms.MessageBoxButtons)buttons, (System.Windows.Forms.MessageBoxIcon)icon);

                // Focus previous control
                Keyboard.Focus(fc);

                return result;
            }
        }
        public static MessageBoxResult Show(string m_lan, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            if (Sys.Var.CustomMsgBox == "1")
                return MsgBox.Show(m_lan, text, caption, buttons, icon, defaultButton);
            else
            {
                // Button1 is the fallback, so None or any result not listed below leaves the first
                // button as the default.
                System.Windows.Forms.MessageBoxDefaultButton mbDefaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button1;

                // The default is chosen by position: Yes or OK pick the first button, No the
                // second, Cancel the third; with YesNoCancel and No, Button2 becomes the default.
                switch (defaultButton)
                {
                    case MessageBoxResult.OK:
                    case MessageBoxResult.Yes:
                        mbDefaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button1;
                        break;
                    case MessageBoxResult.No:
                        mbDefaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button2;
                        break;
                    case MessageBoxResult.Cancel:
                        mbDefaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button3;
                        break;
                }

                MessageBoxResult result = MessageBoxResult.None;

                // Focus previous control
                IInputElement fc = Keyboard.FocusedElement;

                result = (MessageBoxResult)SmWinMessage.CMessageBox.Show(m_lan, text, caption, (System.Windows.Forms.MessageBoxButtons)buttons, (System.Windows.Forms.MessageBoxIcon)icon, mbDefaultButton);

                // Focus previous control
                Keyboard.Focus(fc);

                return result;
            }
        }

        /// <summary>
        /// SysObject overloads take the language from StartupBase.M_LAN; this one, like the
        /// two-argument string overload, waits for Return to be released before restoring focus.
        /// </summary>
        public static MessageBoxResult Show(SysLib.SysObject SysObj, string text)
        {
            if (Sys.Var.CustomMsgBox == "1")
                return MsgBox.Show(StartupBase.M_LAN, text, Sys.Var.M_FAST_VER);
            else
            {
                MessageBoxResult result = MessageBoxResult.None;

                // Focus previous control
                IInputElement fc = Keyboard.FocusedElement;

                result = (MessageBoxResult)SmWinMessage.CMessageBox.Show(StartupBase.M_LAN, text, Sys.Var.M_FAST_VER);

                // thêm vòng lặp, chờ 1 thời điểm bắt đầu cho phép tiếp tục focus. Tại thời điểm này viewmanager đã nhảy từ file thêm mới sang file edit. và dữ liệu vẫn chưa gộp file lại.
                //Call SourceBD.UpdateList => EditmanagerList.current mới nhảy. chưa synch.
                //MsgBox.show như chưa từng tồn tại xảy ra. 
                do
                {
                    System.Windows.Forms.Application.DoEvents();
                } while (Keyboard.IsKeyDown(Key.Return));

                // Set focus lại vào control trước
                Keyboard.Focus(fc);

                return result;
            }
        }
        public static MessageBoxResult Show(SysLib.SysObject SysObj, string text, string caption)
        {
            if (Sys.Var.CustomMsgBox == "1")
                return MsgBox.Show(StartupBase.M_LAN, text, caption);
            else
            {
                MessageBoxResult result = MessageBoxResult.None;

                // Focus previous control
                IInputElement fc = Keyboard.FocusedElement;

                result = (MessageBoxResult)SmWinMessage.CMessageBox.Show(StartupBase.M_LAN, text, Sys.Var.M_FAST_VER);

                // Set focus lại vào control trước
                Keyboard.Focus(fc);

                return result;
            }
        }
        public static MessageBoxResult Show(SysLib.SysObject SysObj, string text, string caption, MessageBoxButton buttons)
        {
            if (Sys.Var.CustomMsgBox == "1")
                return MsgBox.Show(StartupBase.M_LAN, text, caption, buttons);
            else
            {
                MessageBoxResult result = MessageBoxResult.None;

                // Focus previous control
                IInputElement fc = Keyboard.FocusedElement;

                result = (MessageBoxResult)SmWinMessage.CMessageBox.Show(StartupBase.M_LAN, text, Sys.Var.M_FAST_VER, (System.Windows.Forms.MessageBoxButtons)buttons);

                // Set focus lại vào control trước
                Keyboard.Focus(fc);

                return result;
            }
        }
        public static MessageBoxResult Show(SysLib.SysObject SysObj, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon)
        {
            if (Sys.Var.CustomMsgBox == "1")
                return MsgBox.Show(StartupBase.M_LAN, text, caption, buttons, icon);
            else
            {
                MessageBoxResult result = MessageBoxResult.None;

                // Focus previous control
                IInputElement fc = Keyboard.FocusedElement;

                result = (MessageBoxResult)SmWinMessage.CMessageBox.Show(StartupBase.M_LAN, text, Sys.Var.M_FAST_VER, (System.Windows.Forms.MessageBoxButtons)buttons, (System.Windows.Forms.MessageBoxIcon)icon);

                // Focus previous control
                Keyboard.Focus(fc);

                return result;
            }
        }
        /// <summary>
        /// Same position-based default-button mapping as the language-string overload above.
        /// </summary>
        public static MessageBoxResult Show(SysLib.SysObject SysObj, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            if (Sys.Var.CustomMsgBox == "1")
                return MsgBox.Show(StartupBase.M_LAN, text, caption, buttons, icon, defaultButton);
            else
            {
                System.Windows.Forms.MessageBoxDefaultButton mbDefaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button1;

                switch (defaultButton)
                {
                    case MessageBoxResult.OK:
                    case MessageBoxResult.Yes:
                        mbDefaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button1;
                        break;
                    case MessageBoxResult.No:
                        mbDefaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button2;
                        break;
                    case MessageBoxResult.Cancel:
                        mbDefaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button3;
                        break;
                }

                MessageBoxResult result = MessageBoxResult.None;

                // Focus previous control
                IInputElement fc = Keyboard.FocusedElement;

                result = (MessageBoxResult)SmWinMessage.CMessageBox.Show(StartupBase.M_LAN, text, Sys.Var.M_FAST_VER, (System.Windows.Forms.MessageBoxButtons)buttons, (System.Windows.Forms.MessageBoxIcon)icon, mbDefaultButton);

                // Set focus lại vào control trước
                Keyboard.Focus(fc);

                return result;
            }
        }
        #endregion

        #region B
        /// <summary>
        /// Id-based overloads all end in the six-argument version, which fills a missing caption,
        /// buttons, icon and default with Sys.Var.M_FAST_VER, OK, None and None.
        /// </summary>
        public static MessageBoxResult Show(int id, string text)
        {
            return Show(id, text, Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, string text, string caption)
        {
            return Show(id, text, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, string text, string caption, MessageBoxButton buttons)
        {
            return Show(id, text, caption, buttons, MessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon)
        {
            return Show(id, text, caption, buttons, icon, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, string text, MessageBoxButton buttons, MessageBoxImage icon)
        {
            return Show(id, text, Sys.Var.M_FAST_VER, buttons, icon, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            // A null or empty caption also falls back to Sys.Var.M_FAST_VER.
            if (string.IsNullOrEmpty(caption))
                caption = Sys.Var.M_FAST_VER;

            return ShowEx(id, text, caption, buttons, icon, defaultButton);
        }

        public static MessageBoxResult Show(int id, string text, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            return Show(id, text, Sys.Var.M_FAST_VER, buttons, icon, defaultButton);
        }
        #endregion

        #region C

        /// <summary>
        /// These overloads pass null for SysObj and go through the seven-argument overload, which
        /// hands the id and text to ShowEx.
        /// </summary>
        public static MessageBoxResult Show(int id, SysLib.SysObject SysObj, string text)
        {
            return Show(id, null, text, Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, SysLib.SysObject SysObj, string text, string caption)
        {
            return Show(id, null, text, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, SysLib.SysObject SysObj, string text, string caption, MessageBoxButton buttons)
        {
            return Show(id, null, text, caption, buttons, MessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, SysLib.SysObject SysObj, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon)
        {
            return Show(id, null, text, caption, buttons, icon, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, SysLib.SysObject SysObj, string text, string caption = null, MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultButton = MessageBoxResult.None)
        {
            caption = Sys.Var.M_FAST_VER;

            return ShowEx(id, text, caption, buttons, icon, defaultButton);
        }

        /// <summary>
        /// Shows the text as given, with no id lookup or placeholder handling.
        /// </summary>
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            return ShowEx(text, caption, buttons, icon, defaultButton);
        }
        #endregion

        #region function


        /// <summary>
        /// Negative ids are looked up in the MessageLib file and all others in the file named by
        /// StartupBase.Namespace, both in language StartupBase.M_LAN; the given text is the
        /// fallback and the source of the bracketed values.
        /// </summary>
        private static MessageBoxResult ShowEx(int id, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            string result = "";

            ////process text for not translate system message: '[<text want to not translate>]'
            if (id < 0)
                result = GetMessage("MessageLib", id, StartupBase.M_LAN, text);
            else
                result = GetMessage(StartupBase.Namespace, id, StartupBase.M_LAN, text);

            return ShowEx(result, caption, buttons, icon, defaultButton);
        }

        /// <summary>
        /// Shared final step for the id-based and plain-text overloads: it maps the default button,
        /// shows CMessageBox in StartupBase.M_LAN and restores focus. This path does not branch on
        /// CustomMsgBox, so it never uses MsgBox.
        /// </summary>
        private static MessageBoxResult ShowEx(string text, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            string result = text;

            System.Windows.Forms.MessageBoxDefaultButton mbDefaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button1;

            switch (defaultButton)
            {
                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    mbDefaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button1;
                    break;
                case MessageBoxResult.No:
                    mbDefaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button2;
                    break;
                case MessageBoxResult.Cancel:
                    mbDefaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button3;
                    break;
            }

            MessageBoxResult mbresult = MessageBoxResult.None;

            // Focus previous control
            IInputElement fc = Keyboard.FocusedElement;

            mbresult = (MessageBoxResult)SmWinMessage.CMessageBox.Show(StartupBase.M_LAN, result, Sys.Var.M_FAST_VER, (System.Windows.Forms.MessageBoxButtons)buttons, (System.Windows.Forms.MessageBoxIcon)icon, mbDefaultButton);

            // Set focus lại vào control trước
            Keyboard.Focus(fc);

            return mbresult;
        }
        #endregion

        #region pro text translate
        /// <summary>
        /// Replaces each bracketed part of the text with a number in order of appearance, so "Row
        /// [12] of [abc]" becomes "Row [0] of [1]". Spaces just inside the brackets are removed
        /// first, so "[ x ]" is handled as "[x]".
        /// </summary>
        private static string ConvertToFormatString(string text)
        {
            string result = string.Empty;
            text = text.Replace("[ ", "[");
            text = text.Replace(" ]", "]");
            int count = 0;
            string tempText = text;
            while (tempText.Contains("[") && tempText.Contains("]"))
            {
                string str = GetSubString(tempText, "[", "]");
                // Replace works on the whole text, so every copy of the same bracketed value
                // receives the same number.
                text = text.Replace("[" + str + "]", "[" + count + "]");
                tempText = text;
                // Scanning resumes after the last occurrence of the new placeholder, so parts that
                // are already numbered are not picked up again.
                int indBeginStr = tempText.IndexOf("[" + count + "]");
                int nee = indBeginStr;
                while (!(nee < 0))
                {
                    indBeginStr = nee;
                    nee = tempText.IndexOf("[" + count + "]", nee + 1);
                }
                if (indBeginStr < 0)
                {
                    break;
                }
                try
                {
                    tempText = tempText.Substring(indBeginStr + ("[" + count + "]").Length);
                }
                catch
                {
                    break;
                }
                // For "Row [12] of [abc]", the first pass finds "12" and leaves " of [abc]" to
                // scan; the second finds "abc" and leaves nothing.
                count++;
            }
            result = text;
            return result;
        }

        /// <summary>
        /// Returns the text following the first begin marker up to its end marker; for "x[12]y"
        /// with "[" and "]" it returns "12".
        /// </summary>
        private static string GetSubString(string text, string begin, string end)
        {
            int br = 0;
            int bl = 0;
            string result = string.Empty;
            // When both markers are the same, it returns the text between the first two
            // occurrences; for "a|bc|d" with "|" that is "bc".
            if (begin.Equals(end))
            {
                br = text.IndexOf(begin);
                br = br < 0 ? 0 : br;
                bl = text.Substring(br != 0 ? br + 1 : br).IndexOf(end);
                bl = bl < 0 ? 0 : bl;
                br = br != 0 ? br + 1 : br;
                result = text.Substring(br, bl);
                return result;
            }
            else
            {
                br = text.IndexOf(begin);
                // With no begin marker, it returns the text before the first end marker, or an
                // empty string when there is no end marker either.
                if (br < 0)
                {
                    br = 0;
                    bl = text.IndexOf(end);
                    bl = bl < 0 ? 0 : bl;
                    result = text.Substring(br != 0 ? br + 1 : br, bl);
                    return result;
                }
                else
                {
                    string strClear = text;
                    int c = 0;
                    int e = text.Length;
                    int bs = 0;
                    int check = 0;
                    int ByE = 0;
                    // Moves through the text one marker at a time, with bs counting begin markers
                    // passed and check counting end markers; the loop stops once the counts are
                    // equal.
                    while (strClear != "")
                    {
                        br = strClear.IndexOf(begin) + 1;
                        bl = strClear.IndexOf(end);
                        if (bs == 0) c = br >= 0 ? br : 0;
                        if (br > 0 && br <= bl)
                        {
                            try
                            {
                                strClear = strClear.Substring(br);
                            }
                            catch
                            {
                            }
                            bs += 1;
                        }
                        else if (bl >= 0 && bl < br || bl >= 0 && br <= 0)
                        {
                            try
                            {
                                strClear = strClear.Substring(bl + 1);
                            }
                            catch
                            {

                            }
                            ByE += bl + 1;
                            check += 1;
                        }
                        else
                            break;
                        if (bs == check)
                        {
                            break;
                        }
                    }
                    // c points just past the first begin marker, and ByE gives the length from the
                    // end-marker steps.
                    result = text.Substring(c, ByE - 1 <= 0 ? 1 : ByE - 1);
                    return result;
                }
            }
        }
        #endregion

        #region LangDic

         /// <summary>
         /// Each call builds a new LangDic, but its DataSet comes from the static cache, so a given
         /// file is read at most once per run.
         /// </summary>
         internal static string GetMessage(string winForm, int messageId, string lang, string text)
        {
            LangDic dic = LangDic.GetDic(winForm);
            return dic.GetText(messageId, lang, text);
        }

        static Dictionary<string, DataSet> lst = new Dictionary<string, DataSet>();

        class LangDic
        {
            DataSet ds = null;
            string FileName = "";
            /// <summary>
            /// Language files live in the Lang\Message folder under the application path, one file
            /// per name with an .xml extension.
            /// </summary>
            static string LangPath = Britevex.Languages.IO.AppPath + @"\Lang\Message\";
            public LangDic()
            {
            }

            public LangDic(string langid)
            {
                string a = string.Format("{0}.xml", langid);
                FileName = System.IO.Path.Combine(LangPath, string.Format("{0}.xml", langid));
            }

            /// <summary>
            /// Collects the text between each '[' and the next ']' of the caller's text, looks up
            /// the message by id, and writes those values into "[0]", "[1]" and so on. A stored
            /// message "Item [0] in [1]" with text "Item [12] in [abc]" gives "Item 12 in abc".
            /// </summary>
            internal string GetText(int messageId, string lang, string text)
            {
                List<string> lstText = new List<string>();
                if (text.Contains("[") && text.Contains("]"))
                {
                    string tempText = "";
                    bool read = false;
                    for (int i = 0; i < text.Length; i++)
                    {
                        // The ']' test comes before the append and the '[' test after it, so
                        // neither bracket ends up in the collected value.
                        if (text[i].Equals(']'))
                        {
                            lstText.Add(tempText);
                            read = false;
                            tempText = "";
                        }

                        if (read)
                            tempText += text[i];

                        if (text[i].Equals('['))
                            read = true;
                    }
                }

                string rs = GetText(messageId.ToString(), lang, text);
                if (lstText.Count > 0)
                {
                    for (int i = 0; i < lstText.Count; i++)
                        rs = rs.Replace("[" + i + "]", lstText[i]);
                }

                if (string.IsNullOrEmpty(rs)) return rs;
                // A literal backslash-n pair in the stored message becomes a real line break.
                return rs.Replace("\\n", Environment.NewLine);
            }

            /// <summary>
            /// Matches the first row whose trimmed id equals id. Language "V" returns vcaption and
            /// any other language returns ecaption. An empty caption, or any exception (including a
            /// null DataSet when no name was given), returns the original text.
            /// </summary>
            private string GetText(string id, string lang, string text)
            {
                try
                {
                    DataTable dt = ds.Tables[0];
                    
                    var t = dt.AsEnumerable().FirstOrDefault(x => x.Field<string>("id").Trim() == id);
                   
                    if (t == null)
                    {
                        // An unknown id is stored in placeholder form so that later calls with
                        // different bracketed values can reuse the same row.
                        string gg = ConvertToFormatString(text);
                        string langtranslate = ControlFunction.TranslateText(gg, "vi|en", System.Text.Encoding.UTF8);
                       
                        // Values are added by column position; in EmptyDataSet those columns are
                        // id, caption, vcaption and ecaption. The new row stays in the cached
                        // DataSet for the rest of the run even if writing the file fails.
                        ds.Tables[0].Rows.Add(id, gg, gg, langtranslate);

                        try
                        {
                            ds.WriteXml(FileName);
                        }
                        catch (Exception)
                        {
                        }
                        // The returned text still holds numbered placeholders, which the caller
                        // fills from the bracketed values.
                        if (lang.Equals("V")) return gg;
                        return langtranslate;
                    }

                    string v = t["vcaption"].ToString().Trim();
                    string e = t["ecaption"].ToString().Trim();
                    if (lang.Equals("V") && v != "") return v;
                    if (!lang.Equals("V") && e != "") return e;
                }
                catch (Exception)
                {
                }
                return text;
            }

            internal static LangDic GetDic(string langid)
            {
                LangDic ld = new LangDic(langid);
                ld.Load(langid);
                return ld;
            }

            static Dictionary<string, DataSet> dic = new Dictionary<string, DataSet>();

            private void Load(string langid)
            {
                if (string.IsNullOrEmpty(langid)) return;
                
                langid = langid.ToLower();

                // The cache key is the lower-cased name, so names that differ only in case share
                // one DataSet, including an empty one cached after a failed read.
                if (dic.Keys.Any(x => x == langid))
                    ds = dic[langid];
                else
                {
                    ds = Read(langid);
                    dic.Add(langid, ds);
                }
            }

            // nhổ xml vào
            private DataSet Read(string langid)
            {
                try
                {
                    string a = string.Format("{0}.xml", langid);
                    FileName = System.IO.Path.Combine(LangPath, string.Format("{0}.xml", langid));

                    // SynchroFile is asked for the file when it is missing locally, and existence
                    // is checked again afterwards.
                    if (!System.IO.File.Exists(FileName))
                        StartupBase.SysObj.SynchroFile(".\\Lang\\Message", a);

                    // không tìm thấy, tạo dataset dummy
                    if (!System.IO.File.Exists(FileName)) return EmptyDataSet;

                    DataSet ds = new DataSet("Form");
                    ds.ReadXml(FileName);
                    return ds;
                }
                catch (Exception)
                {

                }
                return EmptyDataSet;
            }

            // dataset trắng
            DataSet EmptyDataSet
            {
                // A new instance on each access: a "Form" DataSet with one table that has the four
                // string columns that lookups and added rows expect.
                get
                {
                    DataSet ds = new DataSet("Form");
                    DataTable dt = new DataTable("Object");
                    dt.Columns.Add("id", typeof(string));
                    dt.Columns.Add("caption", typeof(string));
                    dt.Columns.Add("vcaption", typeof(string));
                    dt.Columns.Add("ecaption", typeof(string));
                    ds.Tables.Add(dt);
                    return ds;
                }
            }
        }
        #endregion
    }
}
