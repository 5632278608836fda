/*
 * A horizontal button bar built in code with Edit, Default, Export and Exit buttons, laid out in
 * that order. Each button's Click is forwarded to the public event with the same role, passing the
 * clicked button as sender along with the original routed-event arguments. The host therefore
 * subscribes to OnEdit, OnDefault, OnExport and OnExit rather than to the buttons.
 */
using System.Windows.Controls;
using System.Windows;

namespace SmOptions
{
    public class Group3Button : StackPanel
    {
        /// <summary>
        /// The four delegate types share RoutedEventHandler's signature, so handlers written for a
        /// button Click can be attached directly.
        /// </summary>
        public delegate void EditHandler(object sender, System.Windows.RoutedEventArgs e);
        public event EditHandler OnEdit;

        public delegate void DefaultHandler(object sender, System.Windows.RoutedEventArgs e);
        public event DefaultHandler OnDefault;

        public delegate void ExitHandler(object sender, System.Windows.RoutedEventArgs e);
        public event ExitHandler OnExit;

        public delegate void ExportHandler(object sender, System.Windows.RoutedEventArgs e);
        public event ExportHandler OnExport;

        /// <summary>
        /// The buttons are public fields, so callers can change their text, size or enabled state
        /// after construction.
        /// </summary>
        public Button btnEdit = new Button();
        public Button btnDefault = new Button();
        public Button btnExit = new Button();
        public Button btnExport = new Button();

        public Group3Button()
        {
            Orientation = Orientation.Horizontal;

            btnEdit.Name = "btnEdit";
            btnEdit.Width = 92;
            btnEdit.Height = 25;
            btnEdit.HorizontalAlignment = HorizontalAlignment.Left;
            btnEdit.Margin = new Thickness(0, 0, 0, 0);
            // The underscore in Content marks the letter after it as the access key for an Alt
            // shortcut.
            btnEdit.Content = "_Sửa giá trị";
            btnEdit.Click += new RoutedEventHandler(btnEdit_Click);
            this.Children.Add(btnEdit);

            btnDefault.Name = "btnDefault";
            btnDefault.Width = 160;
            btnDefault.Height = 25;
            btnDefault.HorizontalAlignment = HorizontalAlignment.Left;
            // Each button after the first gets a 12-unit left margin, which gives even gaps across
            // the bar.
            btnDefault.Margin = new Thickness(12, 0, 0, 0);
            btnDefault.Content = "_Phục hồi giá trị ngầm định";
            btnDefault.Click += new RoutedEventHandler(btnDefault_Click);
            this.Children.Add(btnDefault);

            btnExport.Name = "btnExport";
            btnExport.Width = 92;
            btnExport.Height = 25;
            btnExport.HorizontalAlignment = HorizontalAlignment.Left;
            btnExport.Margin = new Thickness(12, 0, 0, 0);
            btnExport.Content = "_Xuất Excel";
            btnExport.Click += new RoutedEventHandler(btnExport_Click);
            this.Children.Add(btnExport);

            // The Exit button's element Name is btnPreview, so a lookup by name has to use that
            // string.
            btnExit.Name = "btnPreview";
            btnExit.Width = 92;
            btnExit.Height = 25;
            btnExit.HorizontalAlignment = HorizontalAlignment.Left;
            btnExit.Margin = new Thickness(12, 0, 0, 0);
            btnExit.Content = "_Quay ra";
            btnExit.Click += new RoutedEventHandler(btnExit_Click);
            this.Children.Add(btnExit);


        }

        private void btnEdit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no subscriber the event is null and the click does nothing.
            if (OnEdit != null)
                OnEdit(sender, e);
        }

        private void btnDefault_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (OnDefault != null)
                OnDefault(sender, e);
        }

        private void btnExit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (OnExit != null)
                OnExit(sender, e);
        }

        private void btnExport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (OnExport != null)
                OnExport(sender, e);
        }
    }
}
