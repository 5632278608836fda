/*
 * TextBlock that shows a comma-separated list as separate inline items, each styled as a link when
 * drill-down type 1 is set. Setting OriginalText rebuilds the inlines. LinkCellStyle builds a
 * XamTextEditor style whose template is a LinkEditor bound to the editor's trimmed Value, so a
 * grid cell renders its text this way.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JalroTra;

namespace LorlaNor
{
    public class LinkEditor : TextBlock
    {
        public string OriginalText
        {
            get { return (string)this.GetValue(OriginalTextProperty); }
            set { this.SetValue(OriginalTextProperty, value); }
        }

        public static readonly DependencyProperty OriginalTextProperty = DependencyProperty.Register("OriginalText", typeof(string), typeof(LinkEditor), new UIPropertyMetadata("", OnOriginalTextChanged));

        private static void OnOriginalTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            LinkEditor txt = sender as LinkEditor;
            // Example: "A,B,C" yields the items "A, ", "B, " and "C"; the separator is added back
            // to every item except the last.
            string[] ls = txt.OriginalText.Trim().Split(',');
            txt.Inlines.Clear();
            if (ls.Length == 0)
            {
                return;
            }

            for (int i = 0; i < ls.Length; i++)
            {
                string cs = ls[i];
                if (i != ls.Length - 1)
                {
                    cs += ", ";
                }

                // Each item is its own TextBlock placed in the inline collection, so it can carry
                // its own style and mouse-over trigger.
                txt.Inlines.Add(new TextBlock()
                {
                    Text = cs,
                    Style = LinkEditor.LinkItemStyle,
                });
            }
        }

        public static Style LinkCellStyle
        {
            get
            {
                Style ret = null;
                ControlTemplate t = new ControlTemplate(typeof(Infragistics.Windows.Editors.XamTextEditor));
                FrameworkElementFactory fInn = new FrameworkElementFactory(typeof(LinkEditor));
                // TemplatedParent ties the binding to the XamTextEditor that applies this
                // template.
                fInn.SetBinding(LinkEditor.OriginalTextProperty, new BindingEx("Value") { RelativeSource = RelativeSource.TemplatedParent, Converter = new TrimConverter() });
                t.VisualTree = fInn;
                ret = new Style(typeof(Infragistics.Windows.Editors.XamTextEditor));
                ret.Setters.Add(new Setter(Control.TemplateProperty, t));
                return ret;
            }
        }


        /// <summary>
        /// Built anew on each read, so a change to DrillDownType affects items created afterwards;
        /// any other type gives a plain style with no setters.
        /// </summary>
        public static Style LinkItemStyle
        {
            get
            {
                Style ret = null;
                ret = new Style(typeof(TextBlock));
                if (BrowseHelper.DrillDownType == "1")
                {
                    ret.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, System.Windows.TextDecorations.Underline));
                    ret.Setters.Add(new Setter(TextBlock.ForegroundProperty, System.Windows.Media.Brushes.Blue));
                    Trigger tri = new Trigger();
                    tri.Property = TextBlock.IsMouseOverProperty;
                    tri.Value = true;
                    tri.Setters.Add(new Setter(TextBlock.CursorProperty, Cursors.Hand));
                    ret.Triggers.Add(tri);
                }
                return ret;
            }
        }

    }
}
