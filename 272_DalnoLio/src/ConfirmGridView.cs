/*
 * Lays out a two-row grid with an OkCancelButton panel in the second row, and re-raises that
 * panel's OK and Cancel clicks as its own OnOk and OnCancel events. ButtonType 1 turns the panel
 * into a single close button, and ChangeLanguage relabels the OK button later on the dispatcher.
 * When nobody handles Cancel, the control closes its parent Window itself.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Documents.Excel;

namespace DalnoLio
{
    public class ConfirmGridView : GridLayout
    {
        #region Define

        public delegate void OkHandler(object sender, RoutedEventArgs e);

        public delegate void CancelHandler(object sender, RoutedEventArgs e);

        public event OkHandler OnOk;

        public event CancelHandler OnCancel;
        
        public OkCancelButton pnlButton = new OkCancelButton();

        public static readonly DependencyProperty ButtonTypeProperty =
                DependencyProperty.Register("ButtonType", typeof(int), typeof(ConfirmGridView), new UIPropertyMetadata(0));

        public int ButtonType
        {
            get { return (int)GetValue(ButtonTypeProperty); }
            set
            {
                SetValue(ButtonTypeProperty, value);
                // Only the value 1 changes the buttons here. The label is "Đó_ng" when
                // StartupBase.M_LAN is null or "V", and "_Close" for any other value. Setting
                // another value afterwards does not bring the Cancel button back.
                if (ButtonType == 1) // Chỉ nút đóng
                {
                    if (StartupBase.M_LAN == null || StartupBase.M_LAN.Equals("V"))
                        pnlButton.btnOk.Content = "Đó_ng";
                    else
                        pnlButton.btnOk.Content = "_Close";

                    pnlButton.btnCancel.Visibility = Visibility.Collapsed;
                    pnlButton.btnOk.Focus();
                }
            }
        }

        #endregion

        #region Init
        /// <summary>
        /// Khai báo UI
        /// </summary>
        public ConfirmGridView()
            : base()
        {
            RowCount = 2;
            RowHeights = "*,49";
            pnlButton.Margin = new Thickness(12, 0, 0, 0);

            Children.Add(pnlButton);
            SetRow(pnlButton, 1);

            // In the designer the constructor stops here, so the panel is shown but its clicks are
            // not forwarded.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            //Đăng ký sự kiện

            pnlButton.OnOk += new OkCancelButton.OkHandler(pnlButton_OnOk);
            pnlButton.OnCancel += new OkCancelButton.CancelHandler(pnlButton_OnCancel);
        }

        /// <summary>
        /// Danh sách sự kiện Ok
        /// </summary>
        /// <returns></returns>
        public Delegate[] ListEventOnOk()
        {
            // Returns an empty array rather than null when no handler is attached, so callers can
            // count or iterate it directly.
            return OnOk == null ? new Delegate[0] : OnOk.GetInvocationList();
        }

        #endregion

        #region Event
        /// <summary>
        /// Sự kiện Click Nút Ok
        /// </summary>
        private void pnlButton_OnOk(object sender, RoutedEventArgs e)
        {
            if (OnOk != null)
                OnOk(sender, e);
        }

        /// <summary>
        /// Sự kiện Click Nút Huỷ
        /// </summary>
        private void pnlButton_OnCancel(object sender, RoutedEventArgs e)
        {
            if (OnCancel != null)
            {
                OnCancel(sender, e);
            }
            else
            {
                // Without an OnCancel handler the click closes the host window, but only when this
                // grid is directly the Window's content; if it is nested deeper, Parent is not a
                // Window and nothing happens.
                Window w = Parent as Window;
                if (w != null)
                    w.Close();
            }
        }

        public void ChangeLanguage(string language)
        {
            // The relabel is queued at Background priority, so Content has not changed yet when
            // this method returns.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (ButtonType == 1) // Chỉ nút đóng
                {
                    if (language.Equals("V"))
                        pnlButton.btnOk.Content = "Đó_ng";
                    else
                        pnlButton.btnOk.Content = "_Close";
                }
                else
                {
                    // Unlike the ButtonType setter, this branch also relabels the default OK
                    // button: "_Nhận" for "V", "_Ok" for anything else.
                    if (language.Equals("V"))
                        pnlButton.btnOk.Content = "_Nhận";
                    else
                        pnlButton.btnOk.Content = "_Ok";
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        #endregion
    }
}
