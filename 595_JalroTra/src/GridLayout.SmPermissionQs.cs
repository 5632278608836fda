using System;
using System.Windows;
using System.Windows.Threading;

namespace JalroTra
{
    /// <summary>
    /// Settings list windows put on the controls of a GridLayout (428_SmPermissionQs FrmPermissionQs,
    /// FrmBookList). PositionOnGrid ("column,row" or "column,row,columns,rows") and the two
    /// Wildcard...MoveThrough flags mark where a control stands for moving the focus and whether the
    /// focus may pass over it; the layout itself is the control's Grid.Row/Grid.Column, so these
    /// are held for the window's own code. FocusOnDataGridView gives the marked grid the focus once
    /// it is loaded.
    /// </summary>
    public partial class GridLayout
    {
        #region PositionOnGrid
        public static readonly DependencyProperty PositionOnGridProperty = DependencyProperty.RegisterAttached("PositionOnGrid",
            typeof(string), typeof(GridLayout), new UIPropertyMetadata(string.Empty));

        public static string GetPositionOnGrid(DependencyObject obj)
        {
            return (string)obj.GetValue(PositionOnGridProperty);
        }

        public static void SetPositionOnGrid(DependencyObject obj, string value)
        {
            obj.SetValue(PositionOnGridProperty, value);
        }
        #endregion

        #region WildcardXMoveThrough, WildcardYMoveThrough
        public static readonly DependencyProperty WildcardXMoveThroughProperty = DependencyProperty.RegisterAttached("WildcardXMoveThrough",
            typeof(bool), typeof(GridLayout), new UIPropertyMetadata(false));

        public static bool GetWildcardXMoveThrough(DependencyObject obj)
        {
            return (bool)obj.GetValue(WildcardXMoveThroughProperty);
        }

        public static void SetWildcardXMoveThrough(DependencyObject obj, bool value)
        {
            obj.SetValue(WildcardXMoveThroughProperty, value);
        }

        public static readonly DependencyProperty WildcardYMoveThroughProperty = DependencyProperty.RegisterAttached("WildcardYMoveThrough",
            typeof(bool), typeof(GridLayout), new UIPropertyMetadata(false));

        public static bool GetWildcardYMoveThrough(DependencyObject obj)
        {
            return (bool)obj.GetValue(WildcardYMoveThroughProperty);
        }

        public static void SetWildcardYMoveThrough(DependencyObject obj, bool value)
        {
            obj.SetValue(WildcardYMoveThroughProperty, value);
        }
        #endregion

        #region FocusOnDataGridView
        public static readonly DependencyProperty FocusOnDataGridViewProperty = DependencyProperty.RegisterAttached("FocusOnDataGridView",
            typeof(bool), typeof(GridLayout), new UIPropertyMetadata(false, OnFocusOnDataGridViewChanged));

        public static bool GetFocusOnDataGridView(DependencyObject obj)
        {
            return (bool)obj.GetValue(FocusOnDataGridViewProperty);
        }

        public static void SetFocusOnDataGridView(DependencyObject obj, bool value)
        {
            obj.SetValue(FocusOnDataGridViewProperty, value);
        }

        private static void OnFocusOnDataGridViewChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
                return;
            element.Loaded -= FocusOnDataGridView_Loaded;
            if ((bool)e.NewValue)
                element.Loaded += FocusOnDataGridView_Loaded;
        }

        private static void FocusOnDataGridView_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            if (GetFocusOnDataGridView(element))
                element.Dispatcher.BeginInvoke((Action)(() => element.Focus()), DispatcherPriority.Background);
        }
        #endregion
    }
}
