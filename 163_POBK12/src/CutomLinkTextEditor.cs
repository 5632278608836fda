/*
 * Shows the editor's current value as plain text in a stack panel taken from its control template,
 * and rebuilds that panel on each value change once the template is applied.
 */
using System;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using System.Windows.Controls;

namespace POBK1_2
{
    public class CutomLinkTextEditor : DalnoLio.LinkTextEditor
    {
        static CutomLinkTextEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CutomLinkTextEditor),
            new FrameworkPropertyMetadata("MultiLinkTextStyle"));
        }
        StackPanel pnl = null;
        public CutomLinkTextEditor() : base()
        {
            this.Loaded += (s, e) =>
            {
                // FindResource throws if the application resources lack this key.
                this.Style = (Style)Application.Current.FindResource("MultiLinkTextStyle");
            };
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;

            pnl = this.GetTemplateChild("pnl_viewer") as StackPanel;
            // Renders the value that was set before the template existed, since earlier changes
            // were skipped.
            OnValueChanged(this.Value, this.Value);
        }
        protected override void OnValueChanged(Object previousValue, Object currentValue)
        {
            base.OnValueChanged(previousValue, currentValue);
            // Skipped before the template is applied, or when it has no StackPanel named
            // pnl_viewer.
            if (pnl == null) return;

            pnl.Children.Clear();
            // A null value formats as an empty string.
            pnl.Children.Add(new TextBlock() { Text = string.Format("{0}", currentValue) });
        }
    }
}
