/*
 * Implements a message-box style window. The caller sets its text, title, icon, buttons and
 * focused button before showing it, and the window records the Tag of the clicked button as its
 * result. SetMessageButton relabels and tags btn1 to btn3 and removes unused buttons from
 * btnPanel. It must therefore run before SetMessageDefaultButton, which counts the panel's
 * children. The lang argument chooses the labels, with "V" selecting the alternative set. Closing
 * without a button leaves ButtonResult at MessageBoxResult.None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace JalroTra
{
    public partial class MsgDialog : Window
    {
        /// <summary>
        /// The parameterless constructor is private, so callers must supply a message and a title.
        /// </summary>
        private MsgDialog()
        {
            InitializeComponent();
        }

        public MsgDialog(string msg, string title)
        {
            InitializeComponent();

            Form.LoadIcon(this);

            txt.Text = msg;
            Title = title;
        }

        private MessageBoxResult btnResult;
        public MessageBoxResult ButtonResult { get { return btnResult; } private set { btnResult = value; } }

        //message box icon
        private ImageSource GetImage(string filename)
        {
            // Loads the named file from the Images folder under AppPath through an absolute URI.
            // Any exception is swallowed and the BitmapImage is returned as it stands.
            var image = new BitmapImage();
            try
            {
                string folder = System.IO.Path.Combine(Britevex.Languages.IO.AppPath, "Images");
                string path = System.IO.Path.Combine(folder, filename);
                Uri uri = null;
                image.BeginInit();
                uri = new Uri(path, UriKind.Absolute);
                
                image.UriSource = uri;
                image.EndInit();
            }
            catch (Exception)
            {
            }
            return image;
        }
        
        public void SetSize(double width, double height)
        {
            // Both limits must be at least 10; otherwise the call is ignored and the text keeps
            // its current limits.
            if (width < 10 || height < 10) return;
            txt.MaxWidth = width;
            txt.MaxHeight = height;
        }

        public void SetMessageIcon(MessageBoxImage icon)
        {
            // Only four icon kinds map to images. Information, Error, Stop and Warning share
            // values with these, while None leaves the image unchanged.
            switch (icon)
            {
                case MessageBoxImage.Asterisk:
                    this.img.Source = GetImage("Info.jpg");
                    break;
                
                case MessageBoxImage.Hand:
                    this.img.Source = GetImage("Error.jpg");
                    break;
                
                case MessageBoxImage.Question:
                    this.img.Source = GetImage("Question.jpg");
                    break;
                
                case MessageBoxImage.Exclamation:
                    this.img.Source = GetImage("Warning.jpg");
                    break;
            }
        }

        public void SetMessageButton(MessageBoxButton btn, string lang)
        {
            switch (btn)
            {
                case MessageBoxButton.OK:
                    if (lang == "V") this.btn1.Content = "_Nhận";
                    else this.btn1.Content = "_OK";
                    // Each Tag carries the MessageBoxResult that btn_Click copies into
                    // ButtonResult.
                    this.btn1.Tag = MessageBoxResult.OK;
                    this.btnPanel.Children.Remove(btn2);
                    this.btnPanel.Children.Remove(btn3);
                    break;

                case MessageBoxButton.OKCancel:
                    if (lang == "V")
                    {
                        this.btn1.Content = "_Nhận";
                        this.btn2.Content = "_Hủy";
                    }
                    else
                    {
                        this.btn1.Content = "_OK";
                        this.btn2.Content = "_Cancel";
                    }
                    this.btn1.Tag = MessageBoxResult.OK;
                    this.btn2.Tag = MessageBoxResult.Cancel;
                    this.btnPanel.Children.Remove(btn3);
                    break;

                case MessageBoxButton.YesNo:
                    if (lang == "V")
                    {
                        this.btn1.Content = "_Có";
                        this.btn2.Content = "_Không";
                    }
                    else
                    {
                        this.btn1.Content = "_Yes";
                        this.btn2.Content = "_No";
                    }
                    this.btn1.Tag = MessageBoxResult.Yes;
                    this.btn2.Tag = MessageBoxResult.No;
                    this.btnPanel.Children.Remove(btn3);
                    break;

                // This is the only case in which all three buttons stay in the panel.
                case MessageBoxButton.YesNoCancel:
                    if (lang == "V")
                    {
                        this.btn1.Content = "_Có";
                        this.btn2.Content = "_Không";
                        this.btn3.Content = "_Hủy";
                    }
                    else
                    {
                        this.btn1.Content = "_Yes";
                        this.btn2.Content = "_No";
                        this.btn3.Content = "_Cancel";
                    }
                    this.btn1.Tag = MessageBoxResult.Yes;
                    this.btn2.Tag = MessageBoxResult.No;
                    this.btn3.Tag = MessageBoxResult.Cancel;
                    break;
            }
        }

        public void SetMessageDefaultButton(MessageBoxResult btn)
        {
            switch (btn)
            {
                case MessageBoxResult.OK:
                    this.btn1.Focus();
                    break;

                case MessageBoxResult.Cancel:
                    // Cancel sits on btn2 when btn3 was removed (OKCancel) and on btn3 when all
                    // three buttons remain (YesNoCancel).
                    if (btnPanel.Children.Count < 3) this.btn2.Focus();
                    else this.btn3.Focus();
                    break;

                case MessageBoxResult.Yes:
                    this.btn1.Focus();
                    break;

                case MessageBoxResult.No:
                    this.btn2.Focus();
                    break;
            }
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
            // Copies the clicked button's Tag, set by SetMessageButton, into the result before
            // closing.
            btnResult = (MessageBoxResult)btn.Tag;

            this.Close();
        }
    }
}
