/*
 * Shows a message window with a text block, an optional icon image and up to three buttons. The
 * caller builds the dialog, then calls SetMessageButton before SetMessageDefaultButton, because
 * the default-button logic counts the buttons left in the panel. Each kept button carries its
 * MessageBoxResult in Tag. A click copies that Tag into ButtonResult and closes the window, so the
 * caller reads ButtonResult after the dialog ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TalraLix;

namespace DalnoLio
{
    /// <summary>
    /// Interaction logic for MsgDialog.xaml
    /// </summary>
    public partial class MsgDialog : Window
    {
        public MsgDialog(string msg, string title)
        {
            InitializeComponent();
            Form.LoadIcon(this);
            txt.Text = msg;
            this.Title = title;
        }

        private MsgDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Written only by btn_Click; if the window is closed any other way it keeps its default,
        /// MessageBoxResult.None.
        /// </summary>
        public MessageBoxResult ButtonResult
        {
            get;
            private set;
        }

        public void SetSize(double width, double height)
        {
            // Sizes below 10 in either dimension are ignored. Only the text block is capped, so
            // long text is bounded to these limits.
            if (width < 10 || height < 10) return;
            txt.MaxWidth = width;
            txt.MaxHeight = height;
        }

        private ImageSource GetImage(string filename)
        {
            // Exceptions are swallowed, so a bad path or a missing file still returns this
            // BitmapImage, just without a loaded picture.
            BitmapImage image = new BitmapImage();
            try
            {
                // The path is built as AppPath\Images\filename and must be absolute for the
                // UriKind.Absolute constructor.
                string filepath = System.IO.Path.Combine(IO.AppPath, "Images");
                filepath = System.IO.Path.Combine(filepath, filename);
                Uri uri = null;
                image.BeginInit();
                uri = new Uri(filepath, UriKind.Absolute);
                image.UriSource = uri;
                image.EndInit();
            }
            catch (Exception)
            {
                
            }
            return image;
        }
        public void SetMessageIcon(MessageBoxImage icon)
        {
            // Information, Error, Stop and Warning share values with Asterisk, Hand and
            // Exclamation, so they are covered too. None or other values leave img.Source
            // unchanged.
            switch (icon)
            {
                case MessageBoxImage.Asterisk:
                    img.Source = GetImage("Info.jpg");
                    break;
                case MessageBoxImage.Hand:
                    img.Source = GetImage("Error.jpg");
                    break;
                case MessageBoxImage.Question:
                    img.Source = GetImage("Question.jpg");
                    break;
                case MessageBoxImage.Exclamation:
                    img.Source = GetImage("Warning.jpg");
                    break;
            }
        }

        public void SetMessageButton(MessageBoxButton btn, string lang)
        {
            // Unused buttons are removed from btnPanel rather than hidden, so the panel's child
            // count equals the number of choices. A lang of exactly "V" selects the alternate
            // labels; any other value, null included, gives English. The leading underscore makes
            // the next letter the button's access key.
            switch (btn)
            {
                case MessageBoxButton.OK:
                    if (lang == "V")
                        btn1.Content = "_Nhận";
                    else
                        btn1.Content = "_OK";
                    btn1.Tag = MessageBoxResult.OK;
                    btnPanel.Children.Remove(btn2);
                    btnPanel.Children.Remove(btn3);
                    break;
                case MessageBoxButton.OKCancel:
                    if (lang == "V")
                    {
                        btn1.Content = "_Nhận";
                        btn2.Content = "_Hủy";
                    }
                    else
                    {
                        btn1.Content = "_OK";
                        btn2.Content = "_Cancel";
                    }
                    btn1.Tag = MessageBoxResult.OK;
                    btn2.Tag = MessageBoxResult.Cancel;
                    btnPanel.Children.Remove(btn3);
                    break;
                case MessageBoxButton.YesNo:
                    if (lang == "V")
                    {
                        btn1.Content = "_Có";
                        btn2.Content = "_Không";
                    }
                    else
                    {
                        btn1.Content = "_Yes";
                        btn2.Content = "_No";
                    }
                    btn1.Tag = MessageBoxResult.Yes;
                    btn2.Tag = MessageBoxResult.No;
                    btnPanel.Children.Remove(btn3);
                    break;
                case MessageBoxButton.YesNoCancel:
                    if (lang == "V")
                    {
                        btn1.Content = "_Có";
                        btn2.Content = "_Không";
                        btn3.Content = "_Hủy";
                    }
                    else
                    {
                        btn1.Content = "_Yes";
                        btn2.Content = "_No";
                        btn3.Content = "_Cancel";
                    }
                    btn1.Tag = MessageBoxResult.Yes;
                    btn2.Tag = MessageBoxResult.No;
                    btn3.Tag = MessageBoxResult.Cancel;
                    break;
            }
        }

        public void SetMessageDefaultButton(MessageBoxResult btn)
        {
            // Relies on SetMessageButton having run already. For Cancel, fewer than three children
            // means OKCancel, where Cancel is btn2; otherwise it is btn3. None leaves focus where
            // it was.
            switch (btn)
            {
                case MessageBoxResult.OK:
                    btn1.Focus();
                    break;
                case MessageBoxResult.Cancel:
                    if (btnPanel.Children.Count < 3)
                        btn2.Focus();
                    else
                        btn3.Focus();
                    break;
                case MessageBoxResult.Yes:
                    btn1.Focus();
                    break;
                case MessageBoxResult.No:
                    btn2.Focus();
                    break;
            }
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            var control = sender as Button;
            // The Tag set in SetMessageButton becomes the dialog's result.
            this.ButtonResult = (MessageBoxResult)control.Tag;
            this.Close();
        }

        public Button GetButton(int id)
        {
            switch (id)
            {
                case 1:
                    return btn1;
                case 2:
                    return btn2;
                case 3:
                    return btn3;
            }
            // Ids outside 1 to 3 give null. A returned button may already have been removed from
            // the panel.
            return null;
        }
    }
}
