using System;
using System.Windows;
using System.Windows.Threading;

namespace JalroTra
{
    /// <summary>What a window's button bar serves: the details of one record or a grid of records.</summary>
    public enum GridButtonBarView
    {
        DetailsView,
        DataGridView
    }

    /// <summary>
    /// Settings of a list window's button bar, set on its ConfirmGridView (428_SmPermissionQs:
    /// Sm:GridButtonBar.View="DetailsView"|"DataGridView", Sm:GridButtonBar.EditMode bound to the
    /// window's EditModeBindingObject). On a details view out of edit mode the bar offers only
    /// Close (ConfirmButtonType.Ok: OK relabelled, Cancel hidden); in edit mode OK and Cancel. A
    /// grid view (a picker), the default, keeps OK and Cancel whatever the mode.
    /// </summary>
    public static class GridButtonBar
    {
        public static readonly DependencyProperty ViewProperty = DependencyProperty.RegisterAttached("View",
            typeof(GridButtonBarView), typeof(GridButtonBar),
            new UIPropertyMetadata(GridButtonBarView.DataGridView, OnBarChanged));

        public static GridButtonBarView GetView(DependencyObject obj)
        {
            return (GridButtonBarView)obj.GetValue(ViewProperty);
        }

        public static void SetView(DependencyObject obj, GridButtonBarView value)
        {
            obj.SetValue(ViewProperty, value);
        }

        public static readonly DependencyProperty EditModeProperty = DependencyProperty.RegisterAttached("EditMode",
            typeof(bool), typeof(GridButtonBar), new UIPropertyMetadata(false, OnBarChanged));

        public static bool GetEditMode(DependencyObject obj)
        {
            return (bool)obj.GetValue(EditModeProperty);
        }

        public static void SetEditMode(DependencyObject obj, bool value)
        {
            obj.SetValue(EditModeProperty, value);
        }

        private static void OnBarChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ConfirmGridView bar = sender as ConfirmGridView;
            if (bar == null)
                return;
            // After the buttons' own captions are set on Loaded, as callers of ButtonType do.
            bar.Dispatcher.BeginInvoke((Action)(() => Apply(bar)), DispatcherPriority.Background);
        }

        private static void Apply(ConfirmGridView bar)
        {
            if (GetView(bar) != GridButtonBarView.DetailsView)
                return;
            if (!GetEditMode(bar))
            {
                bar.ButtonType = ConfirmButtonType.Ok;
            }
            else if (bar.ButtonType == ConfirmButtonType.Ok)
            {
                // Back to OK and Cancel, with the OK caption of the language.
                bar.ButtonType = 0;
                bar.pnlButton.btnCancel.Visibility = Visibility.Visible;
                bar.ChangeLanguage(StartupBase.M_LAN ?? "V");
            }
        }
    }
}
