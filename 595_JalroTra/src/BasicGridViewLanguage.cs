using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;

namespace JalroTra
{
    /// <summary>
    /// BasicGridView's Vietnamese switch (428_SmPermissionQs FrmBookList: bound to the window's
    /// CodeValueBindingObject, true when M_LAN is "V"). BasicGridView's own file is 647_JalroTra's,
    /// so it is an attached property. Like the list pickers of the modules (069 Frmmatcthue: ten_mau
    /// / ten_mau2), a grid holding a name field and its English twin (ten_qs / ten_qs2) shows the
    /// name in Vietnamese and the twin otherwise. Unset (null), both show.
    /// </summary>
    public static class BasicGridViewLanguage
    {
        public static readonly DependencyProperty VietnameseProperty = DependencyProperty.RegisterAttached("Vietnamese",
            typeof(bool?), typeof(BasicGridViewLanguage), new UIPropertyMetadata(null, OnVietnameseChanged));

        public static bool? GetVietnamese(DependencyObject obj)
        {
            return (bool?)obj.GetValue(VietnameseProperty);
        }

        public static void SetVietnamese(DependencyObject obj, bool? value)
        {
            obj.SetValue(VietnameseProperty, value);
        }

        private static void OnVietnameseChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DataPresenterBase grid = sender as DataPresenterBase;
            if (grid == null || e.NewValue == null)
                return;
            bool vietnamese = (bool)e.NewValue;
            foreach (FieldLayout layout in grid.FieldLayouts)
            {
                foreach (Field twin in layout.Fields.Where(f => f.Name != null && f.Name.EndsWith("2")).ToList())
                {
                    Field name = layout.Fields.FirstOrDefault(f => f.Name == twin.Name.Substring(0, twin.Name.Length - 1));
                    if (name == null)
                        continue;
                    name.Visibility = vietnamese ? Visibility.Visible : Visibility.Collapsed;
                    twin.Visibility = vietnamese ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }
    }
}
