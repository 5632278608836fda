using Infragistics.Windows.Editors;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace DalnoLio
{
    public class LinkTextEditor : ValueEditor
    {
        static LinkTextEditor()
        {
            // Points the default style key at this type, so the control's template comes from a
            // style keyed to LinkTextEditor.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LinkTextEditor), new FrameworkPropertyMetadata(typeof(LinkTextEditor)));
        }

        public override bool CanEditType(Type type)
        {
            return true;
        }

        public override bool CanRenderType(Type type)
        {
            return true;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            if (DesignerProperties.GetIsInDesignMode(this)) return;

            if (!(IsReadOnly && Value != null) || String.IsNullOrEmpty(Value.ToString())) return;

            string url = Value.ToString().Trim();
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) && !Uri.TryCreate("http://" + url, UriKind.Absolute, out uri)) return;
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) return;
            try
            {
                Process.Start(uri.AbsoluteUri);
            }
            catch (Exception)
            {

            }

        }
    }
}
