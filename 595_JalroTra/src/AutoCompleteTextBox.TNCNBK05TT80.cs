using System.Collections.ObjectModel;
using System.Windows;

namespace JalroTra
{
    /// <summary>
    /// Search-list settings filter windows give a box (046_TNCNBK05TT80 FrmLoc): the popup's width,
    /// the field shown in the box and the field taken as its value, whether several rows may be
    /// chosen, and the list's columns (SelectItems). The boxes there name no ListID or CmdSource, so
    /// this version's lookup has no list to show them in: the box holds them, and PopupWidth sizes
    /// its popup.
    /// </summary>
    public partial class AutoCompleteTextBox
    {
        public static readonly DependencyProperty PopupWidthProperty = DependencyProperty.Register("PopupWidth",
            typeof(double), typeof(AutoCompleteTextBox), new UIPropertyMetadata(double.NaN, OnPopupWidthChanged));

        /// <summary>The width of the search popup in pixels.</summary>
        public double PopupWidth
        {
            get { return (double)GetValue(PopupWidthProperty); }
            set { SetValue(PopupWidthProperty, value); }
        }

        private static void OnPopupWidthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox owner = (AutoCompleteTextBox)sender;
            if (owner.GrdPopUp != null)
                owner.GrdPopUp.Width = (double)e.NewValue;
        }

        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register("DisplayMember",
            typeof(string), typeof(AutoCompleteTextBox), new UIPropertyMetadata(string.Empty));

        /// <summary>The field of the chosen row the box shows ("ma_ns").</summary>
        public string DisplayMember
        {
            get { return (string)GetValue(DisplayMemberProperty); }
            set { SetValue(DisplayMemberProperty, value); }
        }

        public static readonly DependencyProperty SelectedValuePathProperty = DependencyProperty.Register("SelectedValuePath",
            typeof(string), typeof(AutoCompleteTextBox), new UIPropertyMetadata(string.Empty));

        /// <summary>The field of the chosen row taken as the box's value ("ma_ns").</summary>
        public string SelectedValuePath
        {
            get { return (string)GetValue(SelectedValuePathProperty); }
            set { SetValue(SelectedValuePathProperty, value); }
        }

        public static readonly DependencyProperty AllowMultipleSelectionProperty = DependencyProperty.Register("AllowMultipleSelection",
            typeof(bool), typeof(AutoCompleteTextBox), new UIPropertyMetadata(false));

        /// <summary>True lets several rows be chosen; every box in the tree sets False.</summary>
        public bool AllowMultipleSelection
        {
            get { return (bool)GetValue(AllowMultipleSelectionProperty); }
            set { SetValue(AllowMultipleSelectionProperty, value); }
        }

        private readonly ObservableCollection<DataGridTextColumn> selectItems = new ObservableCollection<DataGridTextColumn>();

        /// <summary>The columns of the search list, in order.</summary>
        public ObservableCollection<DataGridTextColumn> SelectItems
        {
            get { return selectItems; }
        }
    }
}
