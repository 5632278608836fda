using System.Windows;
using System.Windows.Controls;

namespace JalroTra
{
    /// <summary>
    /// A ScrollViewer whose vertical offset can be animated: VerticalOffset is read-only, so a
    /// storyboard targets CurrentVerticalOffset, and each change scrolls to the new value.
    /// </summary>
    public class AniScrollViewer : ScrollViewer
    {
        #region CurrentVerticalOffsetProperty
        public static readonly DependencyProperty CurrentVerticalOffsetProperty = DependencyProperty.Register(
                                                                "CurrentVerticalOffset",
                                                                typeof(double),
                                                                typeof(AniScrollViewer),
                                                                new UIPropertyMetadata(0.0, OnCurrentVerticalOffsetChanged));

        public double CurrentVerticalOffset
        {
            get { return (double)GetValue(CurrentVerticalOffsetProperty); }
            set { SetValue(CurrentVerticalOffsetProperty, value); }
        }

        private static void OnCurrentVerticalOffsetChanged(DependencyObject dependencyObject,
                                                DependencyPropertyChangedEventArgs e)
        {
            AniScrollViewer viewer = dependencyObject as AniScrollViewer;
            if (viewer != null)
                viewer.ScrollToVerticalOffset((double)e.NewValue);
        }
        #endregion
    }
}
