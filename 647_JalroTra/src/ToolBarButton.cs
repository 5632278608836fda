/*
 * A WPF button whose content is a horizontal stack of a fixed-size image and a text label.
 * Callbacks on the ImagePath, Text and Text2 properties copy their values into the private Image
 * and TextBlock. The label shows Text or Text2 depending on StartupBase.M_LAN, and is collapsed
 * when the chosen string is empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace JalroTra
{
    public class ToolBarButton : Button
    {
        Image myImage3 = new Image();
        TextBlock txt = new TextBlock();

        public ToolBarButton()
        {
            this.myImage3.Stretch = System.Windows.Media.Stretch.Fill;
            this.myImage3.Width = 22;
            this.myImage3.Height = 24.5;

            this.txt.Name = "lblbutton";
            // In the constructor no property has been set yet, so this copies the registered
            // default; the real label text arrives later through OnTextChanged.
            this.txt.Text = Text;
            this.txt.Margin = new Thickness(5, 0, 5, 0);
            this.txt.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            StackPanel stk = new StackPanel();
            stk.Name = "stkButton";
            stk.Children.Add(myImage3);
            stk.Children.Add(txt);
            stk.Orientation = System.Windows.Controls.Orientation.Horizontal;

            // Deferred to Background priority so it runs after construction rather than inside it;
            // it collapses an empty label only when M_LAN is "V".
            this.Dispatcher.BeginInvoke((Action)delegate
            {
                if (StartupBase.M_LAN == "V" && string.IsNullOrEmpty(this.txt.Text))
                {
                    this.txt.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.txt.Visibility = Visibility.Visible;
                }
            }, DispatcherPriority.Background);

            this.Content = stk;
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

        public static readonly DependencyProperty ImagePathProperty
            = DependencyProperty.Register("ImagePath", typeof(string), typeof(ToolBarButton), new UIPropertyMetadata("", OnImagePathChanged));

        public static readonly DependencyProperty TextProperty
            = DependencyProperty.Register("Text", typeof(string), typeof(ToolBarButton), new UIPropertyMetadata("", OnTextChanged));

        /// <summary>
        /// Text2 shares OnTextChanged with Text, so setting either one recomputes the label from
        /// both.
        /// </summary>
        public static readonly DependencyProperty Text2Property
            = DependencyProperty.Register("Text2", typeof(string), typeof(ToolBarButton), new UIPropertyMetadata("", OnTextChanged));


        public static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ToolBarButton thisbutton = sender as ToolBarButton;

            // The language switch: an M_LAN of "V" or null shows Text, and any other value shows
            // Text2. For example, with M_LAN "E", Text "Save" and Text2 "Lưu", the label reads
            // "Lưu".
            if (StartupBase.M_LAN != null && StartupBase.M_LAN.Equals("V") == false)
            {
                thisbutton.txt.Text = thisbutton.Text2;
                
            }
            else
            {
                thisbutton.txt.Text = thisbutton.Text;
            }

            // An empty chosen string collapses the label, so the button shows only its icon.
            if (string.IsNullOrEmpty(thisbutton.txt.Text))
            {
                thisbutton.txt.Visibility = Visibility.Collapsed;
            }
            else
            {
                thisbutton.txt.Visibility = Visibility.Visible;
            }
        }

        // 이미지 경로 변경 이벤트 처리   
        public static void OnImagePathChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ToolBarButton thisbutton = sender as ToolBarButton;
            string path = e.NewValue as string;


            // UriSource is set between BeginInit and EndInit so the bitmap loads from it when
            // initialization ends.
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            // RelativeOrAbsolute accepts both relative and absolute paths for the image source.
            bitmap.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
            bitmap.EndInit();
            thisbutton.myImage3.Source = bitmap;
        }
    }
}
