/*
 * Applies the translations stored by LanguageEditor to a live WPF window. ChangeLanguage loads the
 * window's rows into LangData and replaces the title. It then walks the visual tree with
 * ScanChildren and ChangeObjectLanguage, building the same parent.name ids that the editor records
 * and swapping each string caption through GetLanguageString. Captions that start with
 * ExpressionStartWith are expanded by GetLanguageStringValue, which asks the GetCodeValue event
 * for each bracketed code. EditLanguage shows the editor and then reapplies the translations with
 * a forced reload. Language and the cached LangData are shared across calls.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Collections.Generic;
using System.Linq;

namespace TalraLix
{
    public class LanguageProvider : DependencyObject, ILanguage
    {
        #region Dependency property
        public static readonly DependencyProperty EditorProperty = DependencyProperty.Register("Editor", typeof(ILanguageEditor), typeof(LanguageProvider), new UIPropertyMetadata(null));
        /// <summary>
        /// The defaults give the expression form "=text [code] text", and GetLanguageStringValue
        /// reads these markers; the language defaults to VIETNAMESE.
        /// </summary>
        public static readonly DependencyProperty ExpressionStartWithProperty = DependencyProperty.Register("ExpressionStartWith", typeof(string), typeof(LanguageProvider), new UIPropertyMetadata("="));
        public static readonly DependencyProperty CodeStartWithProperty = DependencyProperty.Register("CodeStartWith", typeof(string), typeof(LanguageProvider), new UIPropertyMetadata("["));
        public static readonly DependencyProperty CodeEndWithProperty = DependencyProperty.Register("CodeEndWith", typeof(string), typeof(LanguageProvider), new UIPropertyMetadata("]"));
        public static readonly DependencyProperty LanguageValueExpressionSpliterProperty = DependencyProperty.Register("LanguageValueExpressionSpliter", typeof(string), typeof(LanguageProvider), new UIPropertyMetadata("+"));
        public static readonly DependencyProperty LanguageProperty = DependencyProperty.Register("Language", typeof(string), typeof(LanguageProvider), new UIPropertyMetadata(Languages.VIETNAMESE));

        #endregion



        #region Implements LanguageProvider members
        /// <summary>
        /// A handler receives each code found between CodeStartWith and CodeEndWith, together with
        /// the current language, and returns the text that replaces it. With no handler the code
        /// itself is kept.
        /// </summary>
        public delegate string CodeValue(string code, string language);
        public event CodeValue GetCodeValue;

        /// <summary>
        /// Rows of the last loaded window file. This is null until a load finds rows, and
        /// GetLanguageString needs it to be non-null.
        /// </summary>
        protected List<Tranlang> LangData;
        protected Window _winForm;
        #endregion



        #region Implements ILanguage Interface
        public string Language
        {
            get
            {
                return (string)GetValue(LanguageProperty);
            }
            set
            {
                SetValue(LanguageProperty, value);
            }
        }

        public void ChangeLanguage(Visual obj, string winId, string language)
        {
            ChangeLanguage(obj, winId, language, false);
        }
        /// <summary>
        /// Language is stored even when obj or winId is missing and nothing else happens. Rows are
        /// reread when isLoadData is true or none are cached; otherwise cached rows are reused,
        /// even for another winId. A file without rows clears the cache and leaves the window
        /// untouched, so GetLanguageString never runs with null data.
        /// </summary>
        public void ChangeLanguage(Visual obj, string winId, string language, bool isLoadData)
        {
            Language = language;
            if (obj == null || string.IsNullOrEmpty(winId)) return;
            if (isLoadData || LangData == null)
            {
                LangData = LanguageEditor.GetData(winId);
                if (LangData.Count == 0)
                {
                    LangData = null;
                    return;
                }
            }
            // The window title is looked up under <winId>.Title, and the window's Content then
            // becomes the root of the walk.
            if (obj is System.Windows.Window)
            {
                System.Windows.Window win = obj as Window;
                string sValue = GetLanguageString(language, winId + ".Title", win.Title);
                if (sValue != win.Title) win.Title = sValue;
                obj = (Visual)win.Content;
            }


            ScanChildren(obj, language, winId);




        }

        /// <summary>
        /// Stops at excluded visuals, lets ChangeObjectLanguage handle known types, and descends
        /// only when it returns true, keeping parentName unchanged.
        /// </summary>
        private void ScanChildren(Visual myVisual, string language,  string parentName)
        {
            if (IsNotTranslateObject(myVisual))
            {
                return;
            }

            if (!ChangeObjectLanguage(myVisual, language, parentName))
            {
                return;
            }

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(myVisual); i++)
            {
                Visual visual = (Visual)System.Windows.Media.VisualTreeHelper.GetChild(myVisual, i);

                ScanChildren(visual, language, parentName);
            }
        }
        protected virtual bool IsNotTranslateObject(Visual obj)
        {
            return LanguageLib.IsNotTranslateObject(obj);
        }
        /// <summary>
        /// Mirrors LanguageEditor.UpdateChildrenData. Each branch rebuilds the id the editor stored
        /// and returns false to stop the generic descent, while true means the type is not handled.
        /// Each new text is written only when it differs from the current one.
        /// </summary>
        private bool ChangeObjectLanguage(Visual child, string language, string parentName)
        {
            
            if (child == null) return false;
            // ButtonBase covers Button, CheckBox, RadioButton and other toggle buttons in one
            // branch. Visual content is walked with the button's Name as parent, which matches the
            // editor's ids.
            if (child is System.Windows.Controls.Primitives.ButtonBase)
            {
                var childButton = (child as System.Windows.Controls.Primitives.ButtonBase);
                if (childButton.Content == null || string.IsNullOrEmpty(childButton.Name)) return false;

                if (Type.GetTypeCode(childButton.Content.GetType()) == TypeCode.String)
                {
                    string LangId = parentName + "." + childButton.Name;
                    string sNewStr = GetLanguageString(language, LangId, childButton.Content.ToString());
                    if (sNewStr != childButton.Content.ToString()) childButton.Content = sNewStr;


                    return false;
                }
                else
                {
                    if (childButton.Content is Visual) ScanChildren((Visual)childButton.Content, language, childButton.Name);
                    return false;
                }
            }

            else if (child is System.Windows.Controls.TextBlock)
            {
                var childTextBlock = (child as System.Windows.Controls.TextBlock);
                if (childTextBlock.Text == null || string.IsNullOrEmpty(childTextBlock.Name)) return false;
                string LangId = parentName + "." + childTextBlock.Name;
                string sNewStr = GetLanguageString(language, LangId, childTextBlock.Text);
                if (sNewStr != childTextBlock.Text) childTextBlock.Text = sNewStr;
                return false;
            }
            else if (child is System.Windows.Controls.Label)
            {
                var childLabel = (child as System.Windows.Controls.Label);
                if (childLabel.Content == null || string.IsNullOrEmpty(childLabel.Name) || Type.GetTypeCode(childLabel.Content.GetType()) != TypeCode.String) return false;
                string LangId = parentName + "." + childLabel.Name;
                string sNewStr = GetLanguageString(language, LangId, childLabel.Content.ToString());
                if (sNewStr != childLabel.Content.ToString()) childLabel.Content = sNewStr;


                return false;
            }
            else if (child is XamDataGrid)
            {
                // Fields with a string label that are not tagged "NT" are looked up under
                // parent.grid.field.
                var datagrid = (child as XamDataGrid);
                if (string.IsNullOrEmpty(datagrid.Name) || datagrid.FieldLayouts.Count == 0) return false;

                foreach (var fieldLayout in datagrid.FieldLayouts)
                {
                    foreach (var field in fieldLayout.Fields)
                    {


                        if (field.Label == null || !(field.Label is string) || (field.Tag != null && field.Tag.ToString().Equals("NT")))
                            continue;
                        string LangId = parentName + "." + datagrid.Name + "." + field.Name;

                        string sNewStr = GetLanguageString(language, LangId, field.Label.ToString());
                        if (sNewStr != field.Label.ToString()) field.Label = sNewStr;


                    }

                }

                return false;

            }
            else if (child is System.Windows.Controls.TabControl)
            {
                // A tab whose header is not a string is skipped together with its content.
                var tabcontrol = (child as System.Windows.Controls.TabControl);
                if (tabcontrol.Name == "" || tabcontrol.Items.Count == 0) return false;
                foreach (var tab in tabcontrol.Items)
                {

                    System.Windows.Controls.TabItem firstTab = tab as System.Windows.Controls.TabItem;
                    if (firstTab == null || firstTab.Name == "" || firstTab.Header == null || !(firstTab.Header is string)) continue;

                    string LangId = parentName + "." + tabcontrol.Name + "." + firstTab.Name;
                    string sNewStr = GetLanguageString(language, LangId + ".Header", firstTab.Header.ToString());
                    if (sNewStr != firstTab.Header.ToString()) firstTab.Header = sNewStr;

                    if (firstTab.Content is Visual) ScanChildren((Visual)firstTab.Content, language, LangId);

                }
                return false;
            }

            else if (child is System.Windows.Controls.GroupBox)
            {
                // The header is translated only when it is a string, and the content is walked
                // either way under parent.group.
                var groupBox = child as System.Windows.Controls.GroupBox;
                if (string.IsNullOrEmpty(groupBox.Name)) return false;
                string LangId = parentName + "." + groupBox.Name;
                if (groupBox.Header != null && groupBox.Header is string)
                {
                    string sNewStr = GetLanguageString(language, LangId + ".Header", groupBox.Header.ToString());
                    if (sNewStr != groupBox.Header.ToString()) groupBox.Header = sNewStr;
                }
                if (groupBox.Content is Visual) ScanChildren((Visual)groupBox.Content, language, LangId);

                return false;
            }

            else if (child is System.Windows.Controls.ToolBar)
            {
                // Each item is passed straight to ChangeObjectLanguage as a Button. Items that are
                // not buttons become null and return at once.
                var childToolBar = child as System.Windows.Controls.ToolBar;
                if (string.IsNullOrEmpty(childToolBar.Name)) return false;
                string LangId = parentName + "." + childToolBar.Name;
                foreach (var item in childToolBar.Items)
                {
                    ChangeObjectLanguage(item as System.Windows.Controls.Button, language, LangId);

                }



                return false;


            }
            return true;
        }

        /// <summary>
        /// Falls back to DefValue when the id has no row or the chosen text is empty, and
        /// DEFAULT picks the row's design-time caption. Placeholders are expanded in every case.
        /// </summary>
        protected string GetLanguageString(string language, string Id, string DefValue)
        {
            if (string.IsNullOrEmpty(Id)) return GetLanguageStringValue(DefValue, language);

            // The first row with an equal id wins, and no trimming is applied.
            Tranlang tr = LangData.FirstOrDefault(v => v.object_id == Id);


            if (tr == null) return GetLanguageStringValue(DefValue, language);

            string sValue;

            // DEFAULT takes the stored caption untrimmed, ENGLISH takes the trimmed ecaption, and
            // any other code takes the trimmed vcaption.
            if (language == Languages.DEFAULT)
                sValue = tr.caption;
            else if (language == Languages.ENGLISH)
                sValue = tr.ecaption.Trim();
            else
                sValue = tr.vcaption.Trim();
            // An empty translation falls back to the on-screen text, e.g. ENGLISH with ecaption "
            // " keeps the current caption.
            sValue = sValue == "" ? DefValue : sValue;

            return GetLanguageStringValue(sValue, language);

        }
        /// <summary>
        /// Text that does not start with ExpressionStartWith is returned unchanged. Otherwise one
        /// leading character is dropped and each marked code is replaced in turn. For example,
        /// "=Total [qty] items" becomes "Total 5 items" with a handler returning "5", and "Total
        /// qty items" with no handler.
        /// </summary>
        protected string GetLanguageStringValue(string value, string language)
        {
            if (string.IsNullOrEmpty(value) || !value.StartsWith(ExpressionStartWith)) return value;
            value = value.Substring(1);
            string sReturn = "";

            // A code is the text between a start marker and the next end marker, with both markers
            // treated as one character long; the text after the last pair is copied as it is.
            int iStart = value.IndexOf(CodeStartWith);
            int iEnd = value.IndexOf(CodeEndWith);
            int iFirst = 0;
            while (iStart != -1 && iEnd != -1)
            {
                sReturn += value.Substring(iFirst, iStart - iFirst);
                var code = value.Substring(iStart + 1, iEnd - iStart - 1);
                sReturn += GetCodeValue == null ? code : GetCodeValue(code, language);
                iFirst = iEnd + 1;

                iStart = value.IndexOf(CodeStartWith, iFirst);
                // The end marker is searched from just after the new start marker. When no start
                // remains, iStart is -1 and the loop ends.
                iEnd = value.IndexOf(CodeEndWith, iStart + 1);


            }
            sReturn += value.Substring(iFirst);

            return sReturn;
        }

        #endregion

        #region Implements of ILanguage


        /// <summary>
        /// Does nothing without an Editor. After ShowEditor returns, the window is reapplied with a
        /// forced reload, so whatever the file holds at that point takes effect.
        /// </summary>
        public void EditLanguage(Window winForm, string winId)
        {
            if (Editor == null) return;

            Editor.ShowEditor(winForm, winId);
            ChangeLanguage(winForm, winId, this.Language, true);

        }



        public ILanguageEditor Editor
        {
            get
            {
                return (ILanguageEditor)GetValue(EditorProperty);
            }
            set
            {
                SetValue(EditorProperty, value);
            }
        }

        public string ExpressionStartWith
        {
            get
            {
                return (string)GetValue(ExpressionStartWithProperty);
            }
            set
            {
                SetValue(ExpressionStartWithProperty, value);
            }
        }

        public string CodeStartWith
        {
            get
            {
                return (string)GetValue(CodeStartWithProperty);
            }
            set
            {
                SetValue(CodeStartWithProperty, value);
            }
        }

        public string CodeEndWith
        {
            get
            {
                return (string)GetValue(CodeEndWithProperty);
            }
            set
            {
                SetValue(CodeEndWithProperty, value);
            }
        }

        public string LanguageValueExpressionSpliter
        {
            get
            {
                return (string)GetValue(LanguageValueExpressionSpliterProperty);
            }
            set
            {
                SetValue(LanguageValueExpressionSpliterProperty, value);
            }
        }



        #endregion



    }


}
