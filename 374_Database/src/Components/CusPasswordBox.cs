/*
 * Password field control holding a masked box Pass and a plain TextBox Text, with an eye image
 * that swaps ShowGrid and HideGrid to show one or the other. The Password dependency property
 * mirrors both boxes both ways, and _IsPasswordChanging stops values typed in a box from being
 * written back into the boxes. _isPassFocus records which box the user is in, so only that box's
 * change event copies its text. IsFocus works as a one-shot trigger: setting it true focuses the
 * visible box, and it then resets to false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Database.Components
{
    /// <summary>
    /// Interaction logic for CusPasswordBox.xaml
    /// </summary>
    public partial class CusPasswordBox : UserControl
    {
        #region phan ket noi voi cac object khac (DependencyProperty)

        /// <summary>
        /// The property is registered as "Password" with an empty default; its callback copies
        /// values set from outside into both boxes.
        /// </summary>
        public static readonly DependencyProperty PassWordProperty = DependencyProperty.Register("Password", typeof(string), typeof(CusPasswordBox), new PropertyMetadata(string.Empty, PasswordPropertyChanged));

        /// <summary>
        /// The default is false, so the first true assignment fires the callback.
        /// </summary>
        public static readonly DependencyProperty IsFocusProperty = DependencyProperty.Register("IsFocus", typeof(bool), typeof(CusPasswordBox), new PropertyMetadata(false, FocusPropertyChanged));

        private static void PasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as CusPasswordBox;
            if (c is CusPasswordBox)
            {
                ((CusPasswordBox)c).UpdatePassword();
            }
        }

        private static void FocusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as CusPasswordBox;
            if (c is CusPasswordBox)
            {
                ((CusPasswordBox)c).UpdateFocus();
            }
        }


        /// <summary>
        /// Cap nhat lai gia tri password box
        /// </summary>
        private void UpdatePassword()
        {
            // The flag is set while a box handler is updating Password, so a value that came from
            // the boxes is not written back into them.
            if (!_IsPasswordChanging)
            {
                Pass.Password = Password;
                Text.Text = Password;
            }
        }

        /// <summary>
        /// Cap nhat lai passwordBox co the dc focus
        /// </summary>
        private void UpdateFocus()
        {
            if (IsFocus)
            {
                if (ShowGrid.Visibility == Visibility.Visible)
                    Pass.Focus();
                else
                    Text.Focus();
            }
            // Resetting to false lets the next true assignment fire the callback again; this reset
            // reruns UpdateFocus with IsFocus false, which sets nothing new.
            SetValue(IsFocusProperty, false);
        }

        public string Password
        {
            get { return (string)GetValue(PassWordProperty); }
            set { SetValue(PassWordProperty, value); }
        }

        public bool IsFocus
        {
            get { return (bool)GetValue(IsFocusProperty); }
            set { SetValue(IsFocusProperty, value); }
        }
        #endregion

        /// <summary>
        /// true means the masked box is active, false the plain box, and null that the last click
        /// or Tab came from neither.
        /// </summary>
        private bool? _isPassFocus = true;
        private bool _IsPasswordChanging;

        public CusPasswordBox()
        {
            InitializeComponent();
        }

        private void Pass_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // When Text_TextChanged sets Pass.Password, this event fires with _isPassFocus false
            // and is ignored, which stops the two boxes from updating each other in a loop.
            if (_isPassFocus.HasValue && _isPassFocus.Value)
            {
                _IsPasswordChanging = true;
                Password = Pass.Password;
                Text.Text = Pass.Password;
                _IsPasswordChanging = false;

            }
        }

        private void Text_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isPassFocus.HasValue && !_isPassFocus.Value)
            {
                _IsPasswordChanging = true;
                Password = Text.Text;
                Pass.Password = Text.Text;
                _IsPasswordChanging = false;
            }
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // HideGrid is always set to the opposite of ShowGrid, and _isPassFocus then follows
            // whichever grid is visible.
            ShowGrid.Visibility = ShowGrid.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            HideGrid.Visibility = ShowGrid.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;

            if (ShowGrid.Visibility == Visibility.Visible)
                _isPassFocus = true;
            else if (HideGrid.Visibility == Visibility.Visible)
                _isPassFocus = false;
        }

        private void Chung_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var grid = sender as Grid;
            // Each box is paired with its eye image, MatHien with Pass and MatAn with Text, so
            // clicking either marks that box as the source of edits.
            if (e.Source == Pass || e.Source == MatHien)
                _isPassFocus = true;
            else if (e.Source == Text || e.Source == MatAn)
                _isPassFocus = false;
            else _isPassFocus = null;
        }

        private void Chung_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Tab gets the same source check as a mouse press; other keys leave _isPassFocus
                // unchanged.
                case Key.Tab:
                    var grid = sender as Grid;
                    if (e.Source == Pass || e.Source == MatHien)
                        _isPassFocus = true;
                    else if (e.Source == Text || e.Source == MatAn)
                        _isPassFocus = false;
                    else _isPassFocus = null;
                    break;
            }
        }

        /// <summary>
        /// Returns to the masked view. Because _isPassFocus is true, clearing Pass fires
        /// PasswordChanged and also empties the Password property, while the later TextChanged is
        /// ignored.
        /// </summary>
        public void ResetControl()
        {
            ShowGrid.Visibility = Visibility.Visible;
            HideGrid.Visibility = Visibility.Hidden;
            _isPassFocus = true;
            this.Pass.Password = string.Empty;
            this.Text.Text = string.Empty;
        }
    }
}
