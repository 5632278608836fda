using System.Windows;

namespace JalroTra
{
    public partial class Form
    {
        /// <summary>Gives this window the main window's icon, or else the program's (LoadIcon(Window)).</summary>
        public void LoadIcon()
        {
            LoadIcon(this);
        }

        /// <summary>
        /// The window's caption, set on the window or on any element inside it: the window that
        /// holds the element takes it as its Title once the element is loaded.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.RegisterAttached("Header",
            typeof(string), typeof(Form), new PropertyMetadata(null, OnHeaderChanged));

        public static string GetHeader(DependencyObject element) { return (string)element.GetValue(HeaderProperty); }
        public static void SetHeader(DependencyObject element, string value) { element.SetValue(HeaderProperty, value); }

        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            if (element == null) return;
            Window window = element as Window ?? Window.GetWindow(element);
            if (window != null)
                window.Title = (string)e.NewValue;
            else
            {
                element.Loaded -= HeaderElement_Loaded;
                element.Loaded += HeaderElement_Loaded;
            }
        }

        private static void HeaderElement_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            element.Loaded -= HeaderElement_Loaded;
            Window window = Window.GetWindow(element);
            if (window != null && GetHeader(element) != null)
                window.Title = GetHeader(element);
        }
    }
}
