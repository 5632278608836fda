/*
 * Applies translations to a WPF window at run time. ChangeLanguage loads the window's language
 * file through LanguageEditor.GetData, sets the window title, then walks the visual tree. For each
 * recognised named control, it looks up the row whose id is the dotted path of names that
 * LanguageEditor writes and replaces the text with that row's caption for the chosen language.
 * Looked-up text that begins with ExpressionStartWith is expanded by GetLanguageStringValue, which
 * swaps bracketed codes for values supplied by the GetCodeValue event. EditLanguage opens the
 * assigned Editor and then reloads and reapplies the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;
using System.Data;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;

namespace Britevex.Languages
{
    public class LanguageProvider : DependencyObject, ILanguage
    {
        /// <summary>
        /// Editor to edit language data.
        /// </summary>
        public ILanguageEditor Editor
        {
            get { return (ILanguageEditor)GetValue(EditorProperty); }
            set { SetValue(EditorProperty, value); }
        }

        /// <summary>
        /// Null by default, in which case EditLanguage does nothing.
        /// </summary>
        public static readonly DependencyProperty EditorProperty =
            DependencyProperty.Register("Editor", typeof(ILanguageEditor),
            typeof(LanguageProvider),
            new UIPropertyMetadata(null));

        public string ExpressionStartWith
        {
            get { return (string)GetValue(ExpressionStartWithProperty); }
            set
            {
                SetValue(ExpressionStartWithProperty, value);
            }
        }

        /// <summary>
        /// Default "=": a looked-up value that starts with this text is treated as an expression,
        /// and GetLanguageStringValue then strips exactly one leading character.
        /// </summary>
        public static readonly DependencyProperty ExpressionStartWithProperty =
            DependencyProperty.Register("ExpressionStartWith",
            typeof(string), typeof(LanguageProvider),
            new UIPropertyMetadata("="));

        public string CodeStartWith
        {
            get { return (string)GetValue(CodeStartWithProperty); }
            set
            {
                SetValue(CodeStartWithProperty, value);
            }
        }

        /// <summary>
        /// Default "[": marks the start of a code inside an expression. The parser skips one
        /// character after it, which matches this one-character default.
        /// </summary>
        public static readonly DependencyProperty CodeStartWithProperty =
            DependencyProperty.Register("CodeStartWith", typeof(string), typeof(LanguageProvider),
            new UIPropertyMetadata("["));

        public string CodeEndWith
        {
            get { return (string)GetValue(CodeEndWithProperty); }
            set
            {
                SetValue(CodeEndWithProperty, value);
            }
        }

        /// <summary>
        /// Default "]": ends a code; the text between the two markers is the code passed to
        /// GetCodeValue.
        /// </summary>
        public static readonly DependencyProperty CodeEndWithProperty =
            DependencyProperty.Register("CodeEndWith", typeof(string), typeof(LanguageProvider),
            new UIPropertyMetadata("]"));

        public string LanguageValueExpressionSpliter
        {
            get { return (string)GetValue(LanguageValueExpressionSpliterProperty); }
            set
            {
                SetValue(LanguageValueExpressionSpliterProperty, value);
            }
        }

        public static readonly DependencyProperty LanguageValueExpressionSpliterProperty =
            DependencyProperty.Register("LanguageValueExpressionSpliter", typeof(string),
            typeof(LanguageProvider),
            new UIPropertyMetadata("+"));

        /// <summary>
        /// Receives a code from an expression and the current language, and returns the text to put
        /// in the code's place.
        /// </summary>
        public delegate string CodeValue(string code, string language);

        /// <summary>
        /// With no handler attached, each code is inserted as its bare text with the markers
        /// removed.
        /// </summary>
        public event CodeValue GetCodeValue;

        /// <summary>
        /// Data that loaded from the XML file
        /// </summary>
        protected List<Tranlang> LangData;

        protected Window _winForm;

        /// <summary>
        /// Reuses LangData when it is already loaded.
        /// </summary>
        public void ChangeLanguage(Visual obj, string winId, string language) {
            ChangeLanguage(obj, winId, language, false);
        }

        /// <summary>
        /// Language is stored before any check, so it changes even when nothing gets translated.
        /// LangData is cached from the first load and reused until isLoadData is true, so switching
        /// to another winId needs isLoadData set. An empty or missing file leaves LangData null and
        /// translates nothing.
        /// </summary>
        public void ChangeLanguage(Visual obj, string winId, string language, bool isLoadData) {
            Language = language;
            if (obj == null || string.IsNullOrEmpty(winId))
                return;
            if (isLoadData || LangData == null) {
                LangData = LanguageEditor.GetData(winId); // Load data from XML
                if (LangData.Count == 0) {
                    LangData = null;
                    return;
                }
            }

            // A Window's title is looked up as winId.Title, and the scan then starts from its
            // Content rather than from the Window; null content stops the walk in
            // IsNotTranslateObject.
            if (obj is Window) {
                Window w = obj as Window;
                string str = GetLanguageString(language, winId + ".Title", w.Title);
                if (str != w.Title) {
                    w.Title = str;
                }
                obj = (Visual)w.Content;
            }
            ScanChildren(obj, language, winId);
        }

        /// <summary>
        /// Mirrors LanguageEditor.ScanChildrenData: recognised controls translate themselves and
        /// their nested content, and only unrecognised containers have their visual children
        /// visited with the same prefix.
        /// </summary>
        private void ScanChildren(Visual myVisual, string language, string parentName) {
            if (IsNotTranslateObject(myVisual)) return;
            if (!ChangeObjectLanguage(myVisual, language, parentName)) return;

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(myVisual); i++) {
                Visual childVisual =
                  (Visual)System.Windows.Media.VisualTreeHelper.GetChild(myVisual, i);
                ScanChildren(childVisual, language, parentName);
            }
        }

        protected virtual bool IsNotTranslateObject(Visual obj) {
            return LanguageLib.IsNotTranslateObject(obj);
        }

        /// <summary>
        /// Returns true only for unrecognised controls, so that ScanChildren descends into them.
        /// Branch order matters: ButtonBase, Label and GroupBox all derive from ContentControl, so
        /// the ContentControl branch must stay last or it would catch them first.
        /// </summary>
        private bool ChangeObjectLanguage(Visual child, string language, string parentName) {
            if (child == null)
                return false;

            string name;
            string str;
            
            // ButtonBase covers Button, CheckBox, RadioButton and other toggle buttons, and
            // unnamed ones are left as they are. String content is looked up under
            // parentName.buttonName.
            if (child is System.Windows.Controls.Primitives.ButtonBase) {
                System.Windows.Controls.Primitives.ButtonBase btn = child as System.Windows.Controls.Primitives.ButtonBase;
                if (btn.Content == null) return false;
                if (string.IsNullOrEmpty(btn.Name)) return false;
                if (Type.GetTypeCode(btn.Content.GetType()) == TypeCode.String) {
                    name = parentName + "." + btn.Name;
                    str = GetLanguageString(language, name, btn.Content.ToString());
                    if (str != btn.Content.ToString())
                        btn.Content = str;
                    return false;
                }
                else {
                    // Non-string visual content is scanned with the button name as parent, matching
                    // the ids LanguageEditor writes.
                    if (btn.Content is Visual)
                        ScanChildren((Visual)btn.Content, language, btn.Name);
                    return false;
                }
            }
            else if (child is System.Windows.Controls.TextBlock) {
                System.Windows.Controls.TextBlock txb = child as System.Windows.Controls.TextBlock;
                if (txb.Text == null) return false;
                // Unnamed TextBlocks are not translated.
                if (string.IsNullOrEmpty(txb.Name)) return false;
                name = parentName + "." + txb.Name;
                str = GetLanguageString(language, name, txb.Text);
                if (str != txb.Text)
                    txb.Text = str;
                return false;
            }
            else if (child is System.Windows.Controls.Label) {
                System.Windows.Controls.Label lbl = child as System.Windows.Controls.Label;
                if (lbl.Content == null || string.IsNullOrEmpty(lbl.Name)) return false;
                // Only string content is translated; any other Label content is left alone and not
                // scanned.
                if (Type.GetTypeCode(lbl.Content.GetType()) != TypeCode.String) return false;
                name = parentName + "." + lbl.Name;
                str = GetLanguageString(language, name, (string)lbl.Content);
                if (str != lbl.Content.ToString())
                    lbl.Content = str;
                return false;
            }
            else if (child is Infragistics.Windows.DataPresenter.XamDataGrid) {
                Infragistics.Windows.DataPresenter.XamDataGrid grd = child as Infragistics.Windows.DataPresenter.XamDataGrid;
                // Each field with a string label and no "NT" tag is looked up as
                // parentName.gridName.fieldName, and its Label is replaced.
                if (string.IsNullOrEmpty(grd.Name) || grd.FieldLayouts.Count == 0) return false;
                foreach (FieldLayout fieldLayout in grd.FieldLayouts) {
                    foreach (Field fd in fieldLayout.Fields) {
                        if (fd.Label == null || !(fd.Label is string) ||
                            (fd.Tag != null && fd.Tag.ToString().Equals("NT"))) continue;

                        name = parentName + "." + grd.Name + "." + fd.Name;
                        str = GetLanguageString(language, name, fd.Label.ToString());
                        if (str != fd.Label.ToString())
                            fd.Label = str;
                    }
                }
                return false;
            }
            else if (child is System.Windows.Controls.TabControl) {
                System.Windows.Controls.TabControl tbs = child as System.Windows.Controls.TabControl;
                // For each named TabItem with a string header, the header id is
                // parentName.tabControl.tabItem.Header, and visual content is scanned with
                // parentName.tabControl.tabItem as the prefix. Tabs with any other kind of header
                // are skipped, content included.
                if (tbs.Name == "" || tbs.Items.Count == 0) return false;
                System.Windows.Controls.TabItem tb;
                foreach (var item in tbs.Items) {
                    tb = item as System.Windows.Controls.TabItem;
                    // Items that are not TabItem give null here and are skipped.
                    if (tb == null || tb.Name == "" || tb.Header == null || !(tb.Header is string)) continue;
                    name = parentName + "." + tbs.Name + "." + tb.Name;
                    str = GetLanguageString(language, name + ".Header", tb.Header.ToString());
                    if (str != tb.Header.ToString()) tb.Header = str;
                    if (tb.Content is Visual)
                        ScanChildren((Visual)tb.Content, language, name);
                }
                return false;
            }
            else if (child is System.Windows.Controls.GroupBox) {
                System.Windows.Controls.GroupBox grp = child as System.Windows.Controls.GroupBox;
                // An unnamed GroupBox is skipped with its content. A string header uses the id
                // parentName.groupName.Header, and the content uses parentName.groupName as the
                // prefix.
                if (string.IsNullOrEmpty(grp.Name)) return false;
                name = parentName + "." + grp.Name;
                if (grp.Header != null && grp.Header is string) {
                    str = GetLanguageString(language, name + ".Header", grp.Header.ToString());
                    if (str != grp.Header.ToString())
                        grp.Header = str;
                }
                if (grp.Content is Visual)
                    ScanChildren((Visual)grp.Content, language, name);
                return false;
            }
            else if(child is System.Windows.Controls.ToolBar) {
                System.Windows.Controls.ToolBar toolBar = child as System.Windows.Controls.ToolBar;
                // Button items are translated directly as parentName.toolBarName.buttonName; other
                // items are not visited.
                if (string.IsNullOrEmpty(toolBar.Name)) return false;
                name = parentName + "." + toolBar.Name;
                foreach (var item in toolBar.Items)
                    if (item is System.Windows.Controls.Button)
                        ChangeObjectLanguage((Visual)item, language, name);
                return false;
            }
            else if (child is System.Windows.Controls.ContentControl) {
                // Any other named content control passes parentName.controlName as the prefix to
                // its visual content; unnamed ones are skipped along with their content.
                System.Windows.Controls.ContentControl cct = child as System.Windows.Controls.ContentControl;
                if (string.IsNullOrEmpty(cct.Name)) return false;
                name = parentName + "." + cct.Name;
                if (cct.Content is Visual)
                    ScanChildren((Visual)cct.Content, language, name);
                return false;
            }
            // Anything else, such as panels and borders, is descended into by ScanChildren.
            return true;
        }
        /// <summary>
        /// LangData must be loaded whenever Id is non-empty. The first row whose id matches
        /// exactly, case-sensitively, is used. "[Default]" picks caption, the design-time text the
        /// file keeps, "E" picks ecaption, and any other code, "V" included, picks vcaption. The
        /// translation column must hold a value, since Trim is called on it.
        /// </summary>
        protected string GetLanguageString(string language, string Id, string DefValue) {
            if (string.IsNullOrEmpty(Id))
                return GetLanguageStringValue(DefValue, language);

            Tranlang aObj = LangData.FirstOrDefault(v => v.object_id == Id);
            // If not found, the default design-time value will be displayed.
            if (aObj == null) return GetLanguageStringValue(DefValue, language);

            string value;
            // Example: a row with caption "Save", vcaption " Luu " and ecaption "" gives "Save"
            // for [Default] and "Luu" for V; for E, the empty ecaption falls back to DefValue.
            if (language == Languages.DEFAULT)
                value = aObj.caption;
            else if (language == Languages.ENGLISH)
                value = aObj.ecaption.Trim();
            else
                value = aObj.vcaption.Trim();

            // DefValue is the control's current text, so after an earlier switch an untranslated
            // entry keeps showing the earlier language's text.
            value = value == "" ? DefValue : value;

            // The chosen text, fallback included, is expanded when it is an expression.
            return GetLanguageStringValue(value, language);
        }

        /// <summary>
        /// Replace codes from value that is based on an expression in the value with a language indicator.
        /// </summary>
        /// <param name="value">Expression</param>
        /// <param name="language">Language</param>
        /// <returns></returns>
        protected string GetLanguageStringValue(string value, string language) {
            // Empty values and non-expressions are returned unchanged.
            if (string.IsNullOrEmpty(value) || !value.StartsWith(ExpressionStartWith))
                return value;

            // Removes "=" symbol
            value = value.Substring(1); // Length ==> length - 1

            string result = "";
            string code;
            // i1 marks the start of the text not yet copied into result.
            int i1 = 0;
            // Use an expression item between an immediate following open bracket followed by close bracket
            for (int i = value.IndexOf(CodeStartWith), j = value.IndexOf(CodeEndWith);
                     i != -1 && j != -1; j = value.IndexOf(CodeEndWith, i + 1)) {
                // Example with the defaults: "=Total [qty] units" becomes "Total [qty] units",
                // with i = 6 and j = 10. "Total " is copied, and the code "qty" is replaced by the
                // handler's value or kept as "qty". Then i1 = 11, no further "[" is found, so the
                // loop ends.
                result += value.Substring(i1, i - i1);
                // The code runs from just after the one-character start marker to just before the
                // end marker.
                code = value.Substring(i + 1, j - i - 1);
                result += GetCodeValue == null ? code : GetCodeValue(code, language);
                // j + 1 so ignore ']'
                i1 = j + 1;
                // i1 has been changed by j
                i = value.IndexOf(CodeStartWith, i1);
            }
            // Text after the last code is appended, or the whole value when it contains no code.
            result += value.Substring(i1);
            return result;
        }

        /// <summary>
        /// Lấy ngôn ngữ hiện tại: [Default], V hoặc E.
        /// </summary>
        public string Language
        {
            get { return (string)GetValue(LanguageProperty); }
            set { SetValue(LanguageProperty, value); }
        }

        /// <summary>
        /// Default "V", so a new provider shows vcaption until Language is set.
        /// </summary>
        public static readonly DependencyProperty LanguageProperty =
           DependencyProperty.Register("Language", typeof(string), typeof(LanguageProvider),
           new UIPropertyMetadata("V"));

        /// <summary>
        /// Without an editor nothing happens. After the editor returns, the file is reloaded with
        /// isLoadData true and reapplied in the current Language, so changes saved to the file show
        /// at once.
        /// </summary>
        public void EditLanguage(Window winForm, string winId) {
            if (Editor == null)
                return;
            Editor.ShowEditor(winForm, winId);
            ChangeLanguage(winForm, winId, Language, true);
        }
    }

    /// <summary>
    /// Language codes used by LanguageProvider.Language; ToList returns them in the order DEFAULT,
    /// VIETNAMESE, ENGLISH for LanguageConverter's drop-down.
    /// </summary>
    public struct Languages
    {
        /// <summary>
        /// Giá trị hiển thị bằng ngôn ngữ mặc định khi thiết kế, không cần đổi.
        /// </summary>
        public const string DEFAULT = "[Default]";
        public const string VIETNAMESE = "V";
        public const string ENGLISH = "E";

        public static string[] ToList()
        {
            return new string[]{ Languages.DEFAULT, Languages.VIETNAMESE, Languages.ENGLISH};
        }
    }

}
