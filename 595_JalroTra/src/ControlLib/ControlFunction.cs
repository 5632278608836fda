/*
 * Static helpers for WPF screens built on the Infragistics data presenter. Most of them climb
 * upward from a control to find an ancestor by type, the hosting CellValuePresenter, or whether
 * one element sits inside another; they use the visual tree, and the logical tree for a Hyperlink.
 * The binding refresh methods turn a cell into its editor, or into the text box inside the
 * editor's template, before they refresh. Alongside these are text helpers that strip Vietnamese
 * diacritics or translate through a web request, and file helpers that hash a file or read all of
 * it.
 */
using System;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Net;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using SmErrorLib;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using System.Windows.Media;
using System.Windows.Data;
using System.Collections;
using System.Windows.Input;
using System.Windows.Threading;
using LordeVik;
using Infragistics.Windows;
using System.Data;
using System.Security.Cryptography;
using System.IO;
namespace JalroTra.ControlLib
{
    public static class ControlFunction
    {
        /// <summary>
        /// Row 0 holds the plain letters. Every character of row i, for i from 1, is replaced by
        /// the row-0 character at i - 1, so the rows alternate lower and upper case for a, e, o, u,
        /// i, d and y.
        /// </summary>
        static readonly string[] VietNamChar = new string[]
        {
                                "aAeEoOuUiIdDyY",
                                "áàạảãâấầậẩẫăắằặẳẵ",
                                "ÁÀẠẢÃÂẤẦẬẨẪĂẮẰẶẲẴ",
                                "éèẹẻẽêếềệểễ",
                                "ÉÈẸẺẼÊẾỀỆỂỄ",
                                "óòọỏõôốồộổỗơớờợởỡ",
                                "ÓÒỌỎÕÔỐỒỘỔỖƠỚỜỢỞỠ",
                                "úùụủũưứừựửữ",
                                "ÚÙỤỦŨƯỨỪỰỬỮ",
                                "íìịỉĩ",
                                "ÍÌỊỈĨ",
                                "đ",
                                "Đ",
                                "ýỳỵỷỹ",
                                "ÝỲỴỶỸ"
        };
        /// <summary>
        /// True only when the control sits in a TabItemEx whose parent is a XamTabControl and that
        /// tab is not the selected one. Any other layout gives false, and so does any exception,
        /// which is logged.
        /// </summary>
        public static bool IsTabChanged(FrameworkElement control)
        {
            try
            {
                // The search climbs FrameworkElement.Parent, the logical tree, not the visual
                // tree.
                TabItemEx tabItem = GetParentControl2(control, typeof(TabItemEx)) as TabItemEx;
                if (tabItem != null)
                {
                    XamTabControl xamTab = tabItem.Parent as XamTabControl;
                    if (xamTab != null)
                    {
                        int tabIndex = xamTab.Items.IndexOf(tabItem);
                        if (tabIndex != xamTab.SelectedIndex)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return false;
        }
        /// <summary>
        /// Copies entries from the dictionary at the given Uri into the control's own resources.
        /// Keys the control already has are left untouched, so repeated or overlapping calls never
        /// overwrite anything. Failures are logged.
        /// </summary>
        public static void AddResource(this FrameworkElement control, string resource)
        {
            try
            {
                CachedResourceDictionary rs = new CachedResourceDictionary();
                rs.Source = new Uri(resource, UriKind.RelativeOrAbsolute);
                // a Uri already cached comes merged, not as this dictionary's own entries
                foreach (DictionaryEntry item in rs.MergedDictionaries.Count > 0 ? rs.MergedDictionaries[0] : rs)
                    if (!control.Resources.Contains(item.Key))
                        control.Resources.Add(item.Key, item.Value);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Removes diacritics with one Replace per accented character. Example: "Đường" becomes
        /// "Duong": Đ is in row 12 and maps to row 0 index 11, which is D; ư in row 7 maps to u; ờ
        /// in row 5 maps to o.
        /// </summary>
        public static string Cat_Dau(this string str)
        {
            for (int i = 1; i < VietNamChar.Length; i++)
            {
                for (int j = 0; j < VietNamChar[i].Length; j++)
                    str = str.Replace(VietNamChar[i][j], VietNamChar[0][i - 1]);
            }
            return str;
        }

        #region =====RefreshSingleBinding=====
        /// <summary>
        /// Assumes a fixed template shape: the first child is a Grid, its third child a Border,
        /// then a ContentPresenter, then the AutoCompleteTextBox. Returns null if the first child
        /// is not a Grid or if any later cast or index fails. The template must already be applied
        /// for these children to exist.
        /// </summary>
        public static AutoCompleteTextBox GetAutoCompleteControl(this ControlHostEditor e)
        {
            try
            {
                Grid grid1 = VisualTreeHelper.GetChild(e, 0) as Grid;
                if (grid1 == null) return null;
                Border border1 = (Border)VisualTreeHelper.GetChild(grid1, 2);
                ContentPresenter contentPresenter1 = (ContentPresenter)VisualTreeHelper.GetChild(border1, 0);
                AutoCompleteTextBox autoComplete = (AutoCompleteTextBox)VisualTreeHelper.GetChild(contentPresenter1, 0);
                return autoComplete;
            }
            catch 
            {
                return null;
            }
        }
        #endregion
        #region =====static DependencyObject GetParentControl(DependencyObject childControl, Type typeParent)=====
        /// <summary>
        /// Parent searching is using the "Visual Tree" ("Logical Tree" for Hyperlink).
        /// Please see "Logical vs Visual Trees"
        /// <a href="http://windowsclient.net/wpf/white-papers/trees.aspx">click here</a>
        /// </summary>
        public static DependencyObject GetParentControl(DependencyObject childControl, Type typeParent)
        {
            // Hyperlink is not a Visual, so VisualTreeHelper cannot take it and its logical parent
            // is used instead. The walk starts at the parent, so the child itself never matches.
            DependencyObject parentControl = null;
            if (!childControl.GetType().Equals(typeof(System.Windows.Documents.Hyperlink)))
                parentControl = VisualTreeHelper.GetParent(childControl);
            else parentControl = LogicalTreeHelper.GetParent(childControl);
            while (parentControl != null)
            {
                // A match is the exact type or any subclass of it. The nearest match going up is
                // returned, or null once the root is passed.
                if (parentControl.GetType().IsSubclassOf(typeParent) || parentControl.GetType().Equals(typeParent))
                    return parentControl;
                if (!parentControl.GetType().Equals(typeof(System.Windows.Documents.Hyperlink)))
                    parentControl = VisualTreeHelper.GetParent(parentControl);
                else parentControl = LogicalTreeHelper.GetParent(parentControl);
            }
            return null;
        }
        /// <summary>
        /// Climbs only through FrameworkElement.Parent. The walk ends with null as soon as a parent
        /// is missing or is not a FrameworkElement.
        /// </summary>
        public static DependencyObject GetParentControl2(FrameworkElement childControl, Type typeParent)
        {
            FrameworkElement parentControl = childControl.Parent as FrameworkElement;
            
            while (parentControl != null)
            {
                if (parentControl.GetType().IsSubclassOf(typeParent) || parentControl.GetType().Equals(typeParent))
                    return parentControl;
                parentControl = parentControl.Parent as FrameworkElement;
            }
            return null;
        }
        #endregion
        #region =====static DependencyObject GetParentControl(DependencyObject childControl, Type[] typeParents)=====
        /// <summary>
        /// Parent searching is using the "Visual Tree" ("Logical Tree" for Hyperlink).
        /// Please see "Logical vs Visual Trees"
        /// <a href="http://windowsclient.net/wpf/white-papers/trees.aspx">click here</a>
        /// </summary>
        public static DependencyObject GetParentControl(DependencyObject childControl, Type[] typeParents)
        {
            DependencyObject parentControl = null;
            if (!childControl.GetType().Equals(typeof(System.Windows.Documents.Hyperlink)))
                parentControl = VisualTreeHelper.GetParent(childControl);
            else parentControl = LogicalTreeHelper.GetParent(childControl);
            while (parentControl != null)
            {
                // At each level the types are tried in array order. Still, the nearest ancestor
                // that matches any of them wins, whatever its position in the array.
                for (int i = 0; i < typeParents.Length; i++)
                {
                    Type type = typeParents[i];
                    if (parentControl.GetType().IsSubclassOf(type) || parentControl.GetType().Equals(type))
                        return parentControl;
                }
                if (!parentControl.GetType().Equals(typeof(System.Windows.Documents.Hyperlink)))
                    parentControl = VisualTreeHelper.GetParent(parentControl);
                else parentControl = LogicalTreeHelper.GetParent(parentControl);
            }
            return null;
        }
        #endregion
        #region =====static bool IsRelated(DependencyObject parentControl, DependencyObject element)=====
        /// <summary>
        /// Parent searching is using the "Visual Tree" ("Logical Tree" for Hyperlink).
        /// Please see "Logical vs Visual Trees"
        /// <a href="http://windowsclient.net/wpf/white-papers/trees.aspx">click here</a>
        /// </summary>
        public static bool IsRelated(DependencyObject parentElement, DependencyObject element)
        {
            // True only when parentElement is a strict ancestor of element. The element itself, or
            // a null element, gives false.
            bool relatedControl = false;
            if (element != null)
            {
                DependencyObject parentControl = null;
                if (!element.GetType().Equals(typeof(System.Windows.Documents.Hyperlink)))
                    parentControl = VisualTreeHelper.GetParent(element);
                else parentControl = LogicalTreeHelper.GetParent(element);
                while (parentControl != null && !relatedControl)
                {                    
                    // PopupRoot is matched by type name. Popup content forms its own visual tree,
                    // so the walk continues through the PopupRoot's logical parent by recursion.
                    if (parentControl.GetType().Name.Equals("PopupRoot"))
                    {
                        //TextBox can open from PopupRoot so must get parent of PopupRoot
                        if ((parentControl as FrameworkElement).Parent != null)
                            return IsRelated(parentElement, (parentControl as FrameworkElement).Parent);
                        // relatedControl is always false when this branch is reached, because the
                        // loop only runs while it is false, so a PopupRoot without a parent means
                        // unrelated.
                        return relatedControl;
                    }
                    // Setting the flag does not return at once; the loop condition ends the walk
                    // on its next check.
                    if (parentControl == parentElement)
                        relatedControl = true;
                    if (!parentControl.GetType().Equals(typeof(System.Windows.Documents.Hyperlink)))
                        parentControl = VisualTreeHelper.GetParent(parentControl);
                    else parentControl = LogicalTreeHelper.GetParent(parentControl);
                }
            }
            return relatedControl;
        }
        #endregion
        #region =====static CellValuePresenter GetCellValuePresenter(DependencyObject element)=====
        /// <summary>
        /// Matches the exact type only. A subclass of CellValuePresenter is passed over and the
        /// search keeps climbing.
        /// </summary>
        public static CellValuePresenter GetCellValuePresenter(DependencyObject element)
        {
            DependencyObject parentControl = null;
            if (!element.GetType().Equals(typeof(System.Windows.Documents.Hyperlink)))
                parentControl = VisualTreeHelper.GetParent(element);
            else parentControl = LogicalTreeHelper.GetParent(element);
            while (parentControl != null)
            {
                if (parentControl.GetType().Equals(typeof(CellValuePresenter)))
                    return (CellValuePresenter)parentControl;
                if (!parentControl.GetType().Equals(typeof(System.Windows.Documents.Hyperlink)))
                    parentControl = VisualTreeHelper.GetParent(parentControl);
                else parentControl = LogicalTreeHelper.GetParent(parentControl);
            }
            return null;
        }
        #endregion
        #region =====static void RefreshSingleBinding(DependencyObject target, DependencyProperty dp)=====
        /// <summary>
        /// Re-reads the binding source into target's dp, for both a plain binding and a multi
        /// binding. A CellValuePresenter is first swapped for its editor, or for the
        /// AutoCompleteTextBox inside a ControlHostEditor (matched by type name), because those
        /// hold the bindings. If that text box cannot be found, nothing is refreshed.
        /// </summary>
        public static void RefreshSingleBinding(DependencyObject target, DependencyProperty dp)
        {
            if (target == null) return;
            if (target.GetType().Equals(typeof(CellValuePresenter)))
            {
                CellValuePresenter cell2 = target as CellValuePresenter;

                if (cell2.Editor.GetType().Name.Equals("ControlHostEditor"))
                {
                    target = GetAutoCompleteControl(cell2.Editor as ControlHostEditor);
                }
                else
                {
                    target = cell2.Editor;
                }
            }
            if (target != null && dp != null)
            {
                BindingExpression binding = BindingOperations.GetBindingExpression(target, dp);
                if (binding != null) binding.UpdateTarget();
                MultiBindingExpression multiBinding = BindingOperations.GetMultiBindingExpression(target, dp);
                if (multiBinding != null) multiBinding.UpdateTarget();
            }
        }
        #endregion
        #region =====static void RefreshSourceSingleBinding(DependencyObject target, DependencyProperty dp)=====
        /// <summary>
        /// Same target swap as RefreshSingleBinding, then UpdateSource writes the target's current
        /// value of dp back to the binding source.
        /// </summary>
        public static void RefreshSourceSingleBinding(DependencyObject target, DependencyProperty dp)
        {
            if (target.GetType().Equals(typeof(CellValuePresenter)))
            {
                CellValuePresenter cell2 = target as CellValuePresenter;

                if (cell2.Editor.GetType().Name.Equals("ControlHostEditor"))
                {
                    target = GetAutoCompleteControl(cell2.Editor as ControlHostEditor);
                }
                else
                {
                    target = cell2.Editor;
                }
            }
            if (target != null && dp != null)
            {
                BindingExpression binding = BindingOperations.GetBindingExpression(target, dp);
                if (binding != null) binding.UpdateSource();
                MultiBindingExpression multiBinding = BindingOperations.GetMultiBindingExpression(target, dp);
                if (multiBinding != null) multiBinding.UpdateSource();
            }
        }
        #endregion
        #region =====public static string GetMD5HashFromFile(string fileName)=====
        /// <summary>
        /// Hashes the whole file with MD5 and returns lowercase hex, two characters per byte, so 32
        /// characters; a byte 0x0A becomes "0a".
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        } 
        #endregion

        #region Key Public

        #region ===== public static byte[] ReadBinFileToBytes(string BinFilePathOut) =====
        /// <summary>
        /// Reads the whole file into a byte array.
        /// </summary>
        /// <returns>a byte[] or null when the file cannot be read</returns>
        public static byte[] ReadBinFileToBytes(string BinFilePathOut)
        {
            // On any failure the exception message is shown in a message box and null is returned,
            // so callers must check for null.
            byte[] Data = null;
            try
            {
                FileStream file = new FileStream(BinFilePathOut, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(file);
                Data = br.ReadBytes((int)file.Length);
                br.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return Data;
        } 
        #endregion
        #endregion

        #region =====public static string TranslateText(string input, string languagePair, Encoding encoding)=====
        /// <summary>
        /// languagePair is "source|target"; for example, "vi|en" sends sl=vi and tl=en. Blank input
        /// gives "" without any request. Any failure returns the input unchanged, whether it is a
        /// pair with no '|', a network error or a reply of another shape.
        /// </summary>
        public static string TranslateText(string input, string languagePair, Encoding encoding)
        {
            if (string.IsNullOrEmpty(input.Trim()))
                return "";
            string translation = string.Empty;
            try
            {
                string[] languages = languagePair.Split('|');
                string url = String.Format("https://translate.googleapis.com/translate_a/single?client=gtx&sl={0}&tl={1}&dt=t&q={2}", languages[0], languages[1], HttpUtility.UrlEncode(input));
                WebClient webClient = new WebClient();

                webClient.Headers.Add("user-agent", "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/41.0.2228.0 Safari/537.36");
                webClient.Headers.Add(HttpRequestHeader.AcceptCharset, "UTF-8");
                // Setting WebClient.Encoding makes DownloadString decode the reply body as UTF-8,
                // which non-ASCII translations need.
                webClient.Encoding = Encoding.UTF8;

                var result = webClient.DownloadString(url);

                try
                {
                    // The reply is a set of nested arrays. The text is taken from element
                    // [0][i][0] of every segment i and joined, and the surrounding quotes left by
                    // ToString are trimmed off.
                    JArray j = JArray.Parse(result);
                    JArray j2 = JArray.Parse(j.First.ToString());
                    StringBuilder sb = new StringBuilder();
                    foreach (JToken segment in j2)
                    {
                        JArray j3 = JArray.Parse(segment.ToString());
                        var res = j3.ToArray().Select(x => x.ToString()).ToArray();
                        sb.Append(res[0].Trim('"'));
                    }
                    translation = sb.ToString();
                }
                catch (Exception ex)
                {
                    // A reply that downloads but lacks the expected nesting also falls back to the
                    // untranslated input.
                    return input;
                }
                return translation;
            }
            catch (Exception ex)
            {
                return input;
            }
        }
        #endregion
    }
}
