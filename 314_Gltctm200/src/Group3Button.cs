/*
 * A horizontal panel that builds its buttons in code and relays each button's Click to a matching
 * public event. A click with no subscriber does nothing. The buttons are public fields, so owners
 * can restyle, relabel or hide them after construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace Gltctm200
{
    public class Group3Button : StackPanel
    {
        #region OnPrint
        /// <summary>
        /// Every delegate type here has the same signature, and OnEdit below reuses this
        /// EditHandler type instead of declaring its own.
        /// </summary>
        public delegate void EditHandler(object sender, RoutedEventArgs e);
        public event EditHandler OnPrint;
        #endregion

        #region OnSave
        public delegate void SaveHandler(object sender, RoutedEventArgs e);
        public event SaveHandler OnSave;
        #endregion

        #region OnView
        public delegate void ViewHandler(object sender, RoutedEventArgs e);
        public event ViewHandler OnView;
        #endregion

        #region OnExit
        public delegate void ExitHandler(object sender, RoutedEventArgs e);
        public event ExitHandler OnExit;
        #endregion

        #region OnDelete
        public delegate void DeleteHandler(object sender, RoutedEventArgs e);
        public event DeleteHandler OnDelete;
        #endregion

        #region OnEdit
        public event EditHandler OnEdit;
        #endregion

        #region PROPERTIES
        public Button btnPrint = new Button();
        public Button btnSave = new Button();
        public Button btnView = new Button();
        public Button btnExit = new Button();
        public Button btnDelete = new Button();
        public Button btnEdit = new Button();
        #endregion

        #region METHODS
        public Group3Button()
        {
            // Buttons appear left to right in the order of the Children.Add calls below.
            Orientation = Orientation.Horizontal;

            btnPrint.Name = "btnPrint";
            // Every button gets the same 92 by 25 size. Only the first has no left margin, so
            // later buttons sit 12 units apart.
            btnPrint.Width = 92;
            btnPrint.Height = 25;
            btnPrint.HorizontalAlignment = HorizontalAlignment.Left;
            btnPrint.Margin = new Thickness(0, 0, 0, 0);
            // The underscore makes the following letter the button's Alt access key.
            btnPrint.Content = "_In";
            btnPrint.Click += btnPrint_Click;
            Children.Add(btnPrint);

            btnSave.Name = "btnSave";
            btnSave.Width = 92;
            btnSave.Height = 25;
            btnSave.HorizontalAlignment = HorizontalAlignment.Left;
            btnSave.Margin = new Thickness(12, 0, 0, 0);
            btnSave.Content = "_Lưu";
            btnSave.Click += btnSave_Click;
            Children.Add(btnSave);

            btnView.Name = "btnView";
            btnView.Width = 92;
            btnView.Height = 25;
            btnView.HorizontalAlignment = HorizontalAlignment.Left;
            btnView.Margin = new Thickness(12, 0, 0, 0);
            btnView.Content = "_Xem";
            btnView.Click += btnView_Click;

            btnEdit.Name = "btnEdit";
            btnEdit.Width = 92;
            btnEdit.Height = 25;
            btnEdit.HorizontalAlignment = HorizontalAlignment.Left;
            btnEdit.Margin = new Thickness(12, 0, 0, 0);
            btnEdit.Content = "_Sửa";
            btnEdit.Click += btnEdit_Click;
            Children.Add(btnEdit);
            
            btnDelete.Name = "btnDelete";
            btnDelete.Width = 92;
            btnDelete.Height = 25;
            btnDelete.HorizontalAlignment = HorizontalAlignment.Left;
            btnDelete.Margin = new Thickness(12, 0, 0, 0);
            btnDelete.Content = "_Xóa";
            btnDelete.Click += btnDelete_Click;
            Children.Add(btnDelete);

            // Its Name is btnPreview, not btnExit, so lookups by name must use that string.
            btnExit.Name = "btnPreview";
            btnExit.Width = 92;
            btnExit.Height = 25;
            btnExit.HorizontalAlignment = HorizontalAlignment.Left;
            btnExit.Margin = new Thickness(12, 0, 0, 0);
            btnExit.Content = "_Quay ra";
            btnExit.Click += btnExit_Click;
            Children.Add(btnExit);
        }

        /// <summary>
        /// Each handler passes the clicked button, not the panel, as sender, and skips the call
        /// when nothing has subscribed.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (OnDelete != null) OnDelete(sender, e);
        }
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (OnPrint != null) OnPrint(sender, e);
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (OnSave != null) OnSave(sender, e);
        }
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (OnEdit != null) OnEdit(sender, e);
        }   
        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            if (OnView != null) OnView(sender, e);
        }
        /// <summary>
        /// Only raises OnExit. Closing anything is left to the subscriber.
        /// </summary>
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            if (OnExit != null) OnExit(sender, e);
        }
        #endregion
    }
}
