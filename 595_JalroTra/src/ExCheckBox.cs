using System;
using System.Windows;
using JalroTra.ControlLib;
using Infragistics.Windows.DataPresenter;

namespace JalroTra
{
    /// <summary>
    /// CheckBox check all the layers of grid
    /// </summary>
    public class ExCheckBox : System.Windows.Controls.CheckBox
    {
        /// <summary>
        /// This stays null when no BasicGridView ancestor is found. Checking and unchecking then do
        /// nothing.
        /// </summary>
        BasicGridView _gridMain = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public ExCheckBox()
        {
            // add event
            this.Unloaded += new RoutedEventHandler(ExCheckBox_Unloaded);
            // The handlers are attached before the deferred lookup sets IsChecked to true, so that
            // first change already expands the found grid. The lookup runs at Background priority
            // so the grid's records exist by then.
            this.Checked += new RoutedEventHandler(ExCheckBox_Checked);
            this.Unchecked += new RoutedEventHandler(ExCheckBox_Unchecked);

            // xác định grid nào nằm trên header để chạy lệnh (hàng nào chạy hàng đó)
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // Vì chạy sub nên Items không tính được chính xác => Phải thêm delay
                    DependencyObject p = ControlFunction.GetParentControl(this, typeof(BasicGridView)) as DependencyObject;
                    if (p != null)
                        _gridMain = p as BasicGridView;

                    // mặc đinh là expand hết tất cả tầng
                    this.IsChecked = true;
                }));
        }
        #region  EVENT 
        private void ExCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // The true argument collapses child records at every level, not only the top one.
            if (_gridMain != null)
                _gridMain.Records.CollapseAll(true);
        }

        private void ExCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_gridMain != null)
                _gridMain.Records.ExpandAll(true);
        }

        /// <summary>
        /// Unloaded detaches all three handlers, including itself, so a control that is loaded
        /// again no longer reacts to checking.
        /// </summary>
        private void ExCheckBox_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= new RoutedEventHandler(ExCheckBox_Unloaded);
            this.Checked -= new RoutedEventHandler(ExCheckBox_Checked);
            this.Unchecked -= new RoutedEventHandler(ExCheckBox_Unchecked);
        }
        #endregion
    }
}
