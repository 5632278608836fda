using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO;
using DalnoLio;

namespace SmVcLib4
{
    /// <summary>
    /// The v4 twin of JalroTra.ToolBarButton, for the voucher toolbar on DalnoLio.
    /// Toolbar button whose content is an icon followed by a caption. The caption comes from Text
    /// or Text2 depending on StartupBase.M_LAN.
    /// </summary>
    public class ToolBarButton : Button
    {
        Image myImage3 = new Image();
        private TextBlock txt = new TextBlock();
        public ToolBarButton()
        {
            // Fill ignores the source aspect ratio, so every icon is drawn at exactly 22 by 24.5
            // units.
            myImage3.Stretch = Stretch.Fill;
            myImage3.Width = 22;
            myImage3.Height = 24.5;
            txt.Name = "lblbutton";
            // Text still holds its empty default here; the real caption arrives through
            // OnTextChanged.
            txt.Text = Text;
            txt.Margin = new Thickness(5, 0, 5, 0);
            txt.VerticalAlignment = VerticalAlignment.Center;
            var stack = new StackPanel { Name = "stkButton" };
            stack.Children.Add(myImage3);
            stack.Children.Add(txt);
            stack.Orientation = Orientation.Horizontal;
            // Deferred at Background priority so it runs after XAML and bindings have set Text.
            // The visibility check then sees the final caption, not the empty default.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (StartupBase.M_LAN == "V" && string.IsNullOrEmpty(this.txt.Text))
                    this.txt.Visibility = Visibility.Hidden;
                else
                    this.txt.Visibility = Visibility.Visible;


            }));
            Content = stack;
        }

        public string ImagePath
        {
            get { return (string)GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Text2
        {
            get { return (string)GetValue(Text2Property); }
            set { SetValue(Text2Property, value); }
        }

        // Using a DependencyProperty as the backing store for ImagePath.  This enables animation, styling, binding, etc...        
        public static readonly DependencyProperty ImagePathProperty =
            DependencyProperty.Register("ImagePath", typeof(string), typeof(ToolBarButton), new UIPropertyMetadata("", OnImagePathChanged));

        // Using a DependencyProperty as the backing store for Text.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ToolBarButton), new UIPropertyMetadata("", OnTextChanged));
        public static readonly DependencyProperty Text2Property =
           DependencyProperty.Register("Text2", typeof(string), typeof(ToolBarButton), new UIPropertyMetadata("", OnTextChanged));
        public static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ToolBarButton control = sender as ToolBarButton;
            // Text2 is shown whenever M_LAN holds anything other than "V"; a null M_LAN falls back
            // to Text. Text and Text2 share this handler, so changing either one re-evaluates the
            // choice.
            if (StartupBase.M_LAN != null && !StartupBase.M_LAN.Equals("V"))
                control.txt.Text = control.Text2;
            else
                control.txt.Text = control.Text;
            // Hidden, not Collapsed, so a button with an empty caption keeps its layout slot.
            if (string.IsNullOrEmpty(control.txt.Text))
                control.txt.Visibility = Visibility.Hidden;
            else
                control.txt.Visibility = Visibility.Visible;
        }

        public static void OnImagePathChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ToolBarButton control = sender as ToolBarButton;
            string url = e.NewValue as string;
            // A path relative to the application folder wins when that file exists. Otherwise the
            // value is used as given, as an absolute path or a relative URI. An absolute value
            // makes Path.Combine return it unchanged.
            string _url = Path.Combine(Sys.Env.AppPath, url);
            if (File.Exists(_url))
                url = _url;
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new Uri(url, UriKind.RelativeOrAbsolute);
            bmp.EndInit();
            control.myImage3.Source = bmp;
        }
    }
}
