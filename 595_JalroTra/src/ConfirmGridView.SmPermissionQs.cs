using System.Windows;

namespace JalroTra
{
    public partial class ConfirmGridView
    {
        /// <summary>
        /// Whether the bar shows a Help button (428_SmPermissionQs: HelpButtonVisible="Collapsed" /
        /// "Hidden"). The bar's OkCancelButton holds OK and Cancel only, so there is no Help button
        /// to show: the value is held, and the windows that set it hide it.
        /// </summary>
        public static readonly DependencyProperty HelpButtonVisibleProperty = DependencyProperty.Register("HelpButtonVisible",
            typeof(Visibility), typeof(ConfirmGridView), new UIPropertyMetadata(Visibility.Collapsed));

        public Visibility HelpButtonVisible
        {
            get { return (Visibility)GetValue(HelpButtonVisibleProperty); }
            set { SetValue(HelpButtonVisibleProperty, value); }
        }
    }
}
