using System.Windows;
using System.Windows.Controls;

namespace JalroTra
{
    /// <summary>
    /// The body of a filter window: stacks its groups (GroupBox ...) from top to bottom, each
    /// stretched to the window's width, with a small gap between them.
    /// </summary>
    public class StackPanelfilter : StackPanel
    {
        public StackPanelfilter()
        {
            Orientation = Orientation.Vertical;
            Margin = new Thickness(3);
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            FrameworkElement child = visualAdded as FrameworkElement;
            if (child != null && child.ReadLocalValue(MarginProperty) == DependencyProperty.UnsetValue)
                child.Margin = new Thickness(0, 0, 0, 3);
        }
    }
}
