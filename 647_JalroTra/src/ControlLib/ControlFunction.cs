/*
 * Static WPF helpers built on Infragistics controls: finding ancestors in the visual and logical
 * trees, checking tab and popup relationships, refreshing bindings behind grid cells, merging
 * resources, stripping Vietnamese diacritics, reading and hashing files, and translating text over
 * the web. The methods share no mutable state; the only static data is the read-only VietNamChar
 * table. IsTabChanged builds on GetParentControl2, and both binding-refresh methods use
 * GetAutoCompleteControl to reach the editor hosted in a cell. Several methods catch exceptions
 * and return false, null or the input instead of throwing.
 */
namespace JalroTra.ControlLib
{
    using System;
    using System.Collections;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Resources;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Media;
    using Infragistics.Windows.Controls;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.Editors;
    using Newtonsoft.Json.Linq;
    using SmErrorLib;

    public class ControlFunction
    {
        /// <summary>
        /// Returns true only when the control sits in a TabItemEx whose owning XamTabControl has
        /// another tab selected, e.g. the item at index 2 while SelectedIndex is 0. The ancestor is
        /// found through the logical tree via GetParentControl2; any exception is logged and yields
        /// false.
        /// </summary>
        public static bool IsTabChanged(FrameworkElement control)
        {
            try
            {
                TabItemEx tabItemEx = ControlFunction.GetParentControl2(control, typeof(TabItemEx)) as TabItemEx;
                if (tabItemEx != null)
                {
                    XamTabControl xamTabControl = tabItemEx.Parent as XamTabControl;
                    if (xamTabControl != null)
                    {
                        int index = xamTabControl.Items.IndexOf(tabItemEx);
                        if (index != xamTabControl.SelectedIndex)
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
        /// Loads the dictionary at the given URI and copies only entries whose keys are absent, so
        /// resources already on the control are never overwritten and repeated calls add nothing. A
        /// load failure is logged, not rethrown.
        /// </summary>
        public static void AddResource(FrameworkElement control, string resource)
        {
            try
            {
                CachedResourceDictionary cachedResourceDictionary = new CachedResourceDictionary();
                cachedResourceDictionary.Source = new System.Uri(resource, UriKind.RelativeOrAbsolute);
                foreach (DictionaryEntry entry in cachedResourceDictionary)
                {
                    if (!control.Resources.Contains(entry.Key))
                    {
                        control.Resources.Add(entry.Key, entry.Value);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
        }

        /// <summary>
        /// Row 0 holds base letters; every later row i lists accented forms that map to row 0's
        /// character at index i - 1, so row 0 must keep exactly one letter per later row, in the
        /// same order (14 rows, 14 letters).
        /// </summary>
        private static readonly string[] VietNamChar = new string[]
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
        /// Replaces every character listed in rows 1 and onward with its base letter and leaves all
        /// others unchanged. Example: "Đường" becomes "Duong", since 'Đ' (row 12) maps to row 0
        /// index 11 'D', 'ư' (row 7) to 'u' and 'ờ' (row 5) to 'o'.
        /// </summary>
        public static string Cat_Dau(string str)
        {
            for (int i = 1; i < VietNamChar.Length; i++)
            {
                for (int j = 0; j < VietNamChar[i].Length; j++)
                {
                    str = str.Replace(VietNamChar[i][j], VietNamChar[0][i - 1]);
                }
            }
            return str;
        }

        /// <summary>
        /// Follows a fixed visual-tree path: first child Grid, its third child Border, that
        /// Border's first child ContentPresenter, then the presenter's first child. The path exists
        /// only after the editor's template is applied; a missing child or different type throws
        /// inside the try and yields null.
        /// </summary>
        public static AutoCompleteTextBox GetAutoCompleteControl(ControlHostEditor e)
        {
            try
            {
                Grid grid = (Grid)VisualTreeHelper.GetChild(e, 0);
                Border textBox = (Border)VisualTreeHelper.GetChild(grid, 2);
                ContentPresenter contentPresenter = (ContentPresenter)VisualTreeHelper.GetChild(textBox, 0);
                var autoTextBox = (AutoCompleteTextBox)VisualTreeHelper.GetChild(contentPresenter, 0);
                return autoTextBox;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Walks up from childControl, without testing childControl itself, and returns the first
        /// ancestor whose type equals typeParent or derives from it, or null at the root. A
        /// Hyperlink is a content element rather than a Visual, so for that one step the walk uses
        /// LogicalTreeHelper, then returns to the visual tree.
        /// </summary>
        public static DependencyObject GetParentControl(DependencyObject childControl, Type typeParent)
        {
            DependencyObject parent = null;
            if (!childControl.GetType().Equals(typeof(Hyperlink)))
            {
                parent = VisualTreeHelper.GetParent(childControl);
            }
            else
            {
                parent = LogicalTreeHelper.GetParent(childControl);
            }
            while (parent != null)
            {
                if (parent.GetType().IsSubclassOf(typeParent) || parent.GetType().Equals(typeParent))
                {
                    return parent;
                }
                if (!parent.GetType().Equals(typeof(Hyperlink)))
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }
                else
                {
                    parent = LogicalTreeHelper.GetParent(parent);
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the logical tree only, through FrameworkElement.Parent; the walk ends with null
        /// as soon as a parent is missing or is not a FrameworkElement.
        /// </summary>
        public static DependencyObject GetParentControl2(FrameworkElement childControl, Type typeParent)
        {
            for (var cp = childControl.Parent as FrameworkElement; cp != null; cp = cp.Parent as FrameworkElement)
            {
                if (cp.GetType().IsSubclassOf(typeParent) || cp.GetType().Equals(typeParent))
                {
                    return cp;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the nearest ancestor matching any entry of typeParents, so array order never
        /// changes which ancestor is found; an empty array walks to the root and returns null.
        /// </summary>
        public static DependencyObject GetParentControl(DependencyObject childControl, Type[] typeParents)
        {
            DependencyObject parent = null;
            if (!childControl.GetType().Equals(typeof(Hyperlink)))
            {
                parent = VisualTreeHelper.GetParent(childControl);
            }
            else
            {
                parent = LogicalTreeHelper.GetParent(childControl);
            }
            while (parent != null)
            {
                for (int i = 0; i < typeParents.Length; i++)
                {
                    Type typeParent = typeParents[i];
                    if (parent.GetType().IsSubclassOf(typeParent) || parent.GetType().Equals(typeParent))
                    {
                        return parent;
                    }
                }
                if (!parent.GetType().Equals(typeof(Hyperlink)))
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }
                else
                {
                    parent = LogicalTreeHelper.GetParent(parent);
                }
            }
            return null;
        }

        /// <summary>
        /// True when parentElement is a proper ancestor of element; element itself is not compared,
        /// so IsRelated(x, x) is false, and a null element gives false. On reaching a PopupRoot,
        /// matched by type name, the search recurses from the PopupRoot's logical parent, so
        /// content shown in a popup can count as related to the popup's owner.
        /// </summary>
        public static bool IsRelated(DependencyObject parentElement, DependencyObject element)
        {
            bool isRelated = false;
            if (element != null)
            {
                DependencyObject elementParent = null;
                if (!element.GetType().Equals(typeof(Hyperlink)))
                {
                    elementParent = VisualTreeHelper.GetParent(element);
                }
                else
                {
                    elementParent = LogicalTreeHelper.GetParent(element);
                }
                while (elementParent != null && !isRelated)
                {
                    if (elementParent.GetType().Name.Equals("PopupRoot"))
                    {
                        if ((elementParent as FrameworkElement).Parent != null)
                        {
                            return IsRelated(parentElement, (elementParent as FrameworkElement).Parent);
                        }
                        // isRelated is still false here, because the loop stops as soon as it
                        // turns true.
                        return isRelated;
                    }
                    if (elementParent == parentElement)
                    {
                        isRelated = true;
                    }
                    if (!elementParent.GetType().Equals(typeof(Hyperlink)))
                    {
                        elementParent = VisualTreeHelper.GetParent(elementParent);
                    }
                    else
                    {
                        elementParent = LogicalTreeHelper.GetParent(elementParent);
                    }
                }
            }
            return isRelated;
        }

        /// <summary>
        /// Unlike GetParentControl, this matches only the exact CellValuePresenter type; a subclass
        /// is passed over and the walk continues upward.
        /// </summary>
        public static CellValuePresenter GetCellValuePresenter(DependencyObject element)
        {
            DependencyObject parent = null;
            if (!element.GetType().Equals(typeof(Hyperlink)))
            {
                parent = VisualTreeHelper.GetParent(element);
            }
            else
            {
                parent = LogicalTreeHelper.GetParent(element);
            }
            while (parent != null)
            {
                if (parent.GetType().Equals(typeof(CellValuePresenter)))
                {
                    return (CellValuePresenter)parent;
                }
                if (!parent.GetType().Equals(typeof(Hyperlink)))
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }
                else
                {
                    parent = LogicalTreeHelper.GetParent(parent);
                }
            }
            return null;
        }

        /// <summary>
        /// Copies source values into target for dp, covering both a Binding and a MultiBinding. A
        /// CellValuePresenter is redirected to its editor, or, when the editor's type is named
        /// ControlHostEditor, to the AutoCompleteTextBox inside it; if that lookup gives null, or
        /// dp is null, nothing is refreshed.
        /// </summary>
        public static void RefreshSingleBinding(DependencyObject target, DependencyProperty dp)
        {
            if (target == null)
            {
                return;
            }
            if (target.GetType().Equals(typeof(CellValuePresenter)))
            {
                var cv = target as CellValuePresenter;
                if (cv.Editor.GetType().Name.Equals("ControlHostEditor"))
                {
                    target = GetAutoCompleteControl(cv.Editor as ControlHostEditor);
                }
                else
                {
                    target = cv.Editor;
                }
            }
            if (target != null && dp != null)
            {
                var binding = BindingOperations.GetBindingExpression(target, dp);
                if (binding != null)
                {
                    binding.UpdateTarget();
                }
                var mbinding = BindingOperations.GetMultiBindingExpression(target, dp);
                if (mbinding != null)
                {
                    mbinding.UpdateTarget();
                }
            }
        }

        /// <summary>
        /// Mirror of RefreshSingleBinding that pushes the target's current value back to its
        /// source, with the same redirection for grid cells.
        /// </summary>
        public static void RefreshSourceSingleBinding(DependencyObject target, DependencyProperty dp)
        {
            if (target.GetType().Equals(typeof(CellValuePresenter)))
            {
                var cv = target as CellValuePresenter;
                if (cv.Editor.GetType().Name.Equals("ControlHostEditor"))
                {
                    target = GetAutoCompleteControl(cv.Editor as ControlHostEditor);
                }
                else
                {
                    target = cv.Editor;
                }
            }
            if (target != null && dp != null)
            {
                var binding = BindingOperations.GetBindingExpression(target, dp);
                if (binding != null)
                {
                    binding.UpdateSource();
                }
                var mbinding = BindingOperations.GetMultiBindingExpression(target, dp);
                if (mbinding != null)
                {
                    mbinding.UpdateSource();
                }
            }
        }

        /// <summary>
        /// Formats the digest as lowercase hex, two characters per byte (0x0A becomes "0a"), giving
        /// 32 characters.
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

        /// <summary>
        /// Đọc file bin rồi chuyển thành mảng btye[]
        /// </summary>
        /// <param name="BinFilePathOut">Đường dẫn file bin sẽ đọc</param>
        /// <returns></returns>
        public static byte[] ReadBinFileToBytes(string BinFilePathOut)
        {
            //Khai báo mảng btype
            byte[] bytes = null;
            try
            {
                //Đọc File dưới dạng FileStream
                FileStream fileStream = new FileStream(BinFilePathOut, FileMode.Open, FileAccess.Read);

                //Dùng BinaryReader đọc filestream vừa đọc được -> chuyển thành nhị phân
                BinaryReader binaryReader = new BinaryReader(fileStream);

                //Đọc toàn bộ file
                bytes = binaryReader.ReadBytes((int)fileStream.Length);
                // Closing the reader also closes the underlying FileStream.
                binaryReader.Close();
            }
            catch (Exception ex)
            {
                // On any failure the user sees the message and the method returns null, so callers
                // must check for null.
                MessageBox.Show(ex.Message);
            }
            return bytes;
        }

        /// <summary>
        /// Translates input with one blocking request to the Google Translate web endpoint.
        /// languagePair is "source|target", e.g. "vi|en" gives source vi and target en; a pair
        /// without '|' throws inside the try. Blank input returns "" without a request, and any
        /// network or parse error returns input unchanged, so a failed translation looks like an
        /// untranslated one.
        /// </summary>
        public static string TranslateText(string input, string languagePair, Encoding encoding)
        {
            if (string.IsNullOrEmpty(input.Trim()))
            {
                return "";
            }

            string result = string.Empty;

            try
            {
                // Only the text is URL-encoded; the two language codes are inserted as given.
                var url =
                    $@"https://translate.googleapis.com/translate_a/single?client=gtx&sl={languagePair.Split('|')[0]}&tl={languagePair.Split('|')[1]}&dt=t&q={HttpUtility.UrlEncode(input)}";

                var webClient = new WebClient();
                webClient.Headers.Add("user-agent",
                    "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/41.0.2228.0 Safari/537.36");
                webClient.Headers.Add(HttpRequestHeader.AcceptCharset, "UTF-8");
                webClient.Encoding = Encoding.UTF8;
                var translation = webClient.DownloadString(url);

                // The response is a nested array. Each element of the first element is a sentence
                // segment holding its translated text at index 0, with surrounding quotes trimmed.
                JArray responseFromServer = JArray.Parse(translation);
                JArray res = JArray.Parse(responseFromServer.First.ToString());
                // A segment with no first element contributes an empty string; concatenating the
                // segments in order rebuilds the full translated text.
                string[] words = res.Select(x => x.First == null ? string.Empty : x.First.ToString().Trim('"')).ToArray();
                result = string.Concat(words);
            }
            catch (Exception ex)
            {
                return input;
            }

            return result;
        }

    }
}
