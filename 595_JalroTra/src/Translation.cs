using System.Windows;
using System.Windows.Automation;

namespace JalroTra
{
    /// <summary>
    /// Ties an input control to the label that names it: Label holds the label's x:Name, and the
    /// control is then labelled by that element (AutomationProperties.LabeledBy), so the label's
    /// text is the control's name for screen readers and UI automation.
    /// </summary>
    public static class Translation
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.RegisterAttached("Label",
            typeof(string), typeof(Translation), new PropertyMetadata(null, OnLabelChanged));

        public static string GetLabel(DependencyObject element) { return (string)element.GetValue(LabelProperty); }
        public static void SetLabel(DependencyObject element, string value) { element.SetValue(LabelProperty, value); }

        private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            if (element == null) return;
            if (!Link(element))
            {
                element.Loaded -= Element_Loaded;
                element.Loaded += Element_Loaded;
            }
        }

        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            element.Loaded -= Element_Loaded;
            Link(element);
        }

        private static bool Link(FrameworkElement element)
        {
            string name = GetLabel(element);
            if (string.IsNullOrEmpty(name)) return true;
            UIElement label = element.FindName(name) as UIElement;
            if (label == null) return false;
            AutomationProperties.SetLabeledBy(element, label);
            return true;
        }
    }
}
