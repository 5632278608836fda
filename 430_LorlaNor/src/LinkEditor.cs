/*
 * Shows a comma-separated text as a row of separately styled pieces inside a TextBlock, and
 * supplies a XamTextEditor style whose template is just such a piece row. Whenever OriginalText
 * changes, the inlines are rebuilt from scratch, and each piece takes the LinkItemStyle that is
 * current at that moment. LinkCellStyle binds OriginalText to the editor's Value, so every Value
 * change reaches that rebuild.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using JalroTra;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;

namespace LorlaNor
{
    public class LinkEditor : TextBlock
    {
        #region OriginalText

        public string OriginalText
        {
            get { return (string)GetValue(OriginalTextProperty); }
            set { SetValue(OriginalTextProperty, value); }
        }

        /// <summary>
        /// Defaults to the empty string; every change, including one arriving through the binding
        /// built in LinkCellStyle, runs OnOriginalTextChanged.
        /// </summary>
        public static readonly DependencyProperty OriginalTextProperty =
            DependencyProperty.Register("OriginalText", typeof(string), typeof(LinkEditor), new UIPropertyMetadata("", OnOriginalTextChanged));

        private static void OnOriginalTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            LinkEditor o = (sender as LinkEditor);
            // Only the ends of the whole text are trimmed, so the spaces around each item stay:
            // "a, b" splits into "a" and " b".
            string[] Items = o.OriginalText.Trim().Split(',');
            // Clearing first makes each change replace the old pieces rather than add to them.
            o.Inlines.Clear();
            if (Items.Length == 0) return;

            for (int i = 0; i < Items.Length; i++)
            {
                string _Item = Items[i];
                // Every piece but the last gets ", " so the separators stay visible: "a,b" gives
                // the pieces "a, " and "b".
                if (i != Items.Length - 1)
                    _Item += ", ";
                // Each piece is its own TextBlock so it can carry LinkItemStyle; that style is
                // built anew on every read, so a DrillDownType change shows only after the text is
                // set again.
                o.Inlines.Add(new TextBlock() { Text = _Item, Style = LinkEditor.LinkItemStyle });
            }

        }
        #endregion

        #region LinkCellStyle

        /// <summary>
        /// Style của 1 <see cref="XamTextEditor"/>  , để hiển thị - 1 Giá trị !!!
        /// </summary>
        public static Style LinkCellStyle
        {
            get
            {
                Style _S = null;
                // Each read of LinkCellStyle builds a new template and Style, and the template's
                // visual tree is a single LinkEditor.
                ControlTemplate _TemplateEditor = new ControlTemplate(typeof(XamTextEditor));
                FrameworkElementFactory _LinkEditor = new FrameworkElementFactory(typeof(LinkEditor));
                // OriginalText follows the templated XamTextEditor's Value through TrimConverter,
                // so the editor's whole look is the LinkEditor's pieces.
                _LinkEditor.SetBinding(OriginalTextProperty, new BindingEx("Value")
                {
                    RelativeSource = RelativeSource.TemplatedParent,
                    Converter = new TrimConverter()
                });

                _TemplateEditor.VisualTree = _LinkEditor;

                _S = new Style(typeof(XamTextEditor));
                _S.Setters.Add(new Setter(XamTextEditor.TemplateProperty, _TemplateEditor));
                return _S;
            }

        }

        #endregion


        #region LinkItemStyle
        public static Style LinkItemStyle
        {
            get
            {
                Style _S = null;
                _S = new Style(typeof(TextBlock));
                // Pieces look like links (underlined, blue, hand cursor on hover) only when
                // DrillDownType is "1"; otherwise the style has no setters and the pieces look
                // like plain text.
                if (BrowseHelper.DrillDownType == "1")
                {
                    _S.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, System.Windows.TextDecorations.Underline));
                    _S.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Blue));

                    Trigger _T = new Trigger();
                    _T.Property = TextBlock.IsMouseOverProperty;
                    _T.Value = true;
                    _T.Setters.Add(new Setter(TextBlock.CursorProperty, Cursors.Hand));
                    _S.Triggers.Add(_T);
                }

                return _S;
            }
        }
        #endregion
    }



}
