/*
 * Filter dialog for a date range and a ma_qs value. On confirmation it validates the inputs and
 * writes the range into StartUp's shared dtInfo row and FromDate/ToDate. It then either opens the
 * browse grid for the first time or re-queries the grid that is already open. Closing the window
 * shuts down the whole application, so the dialog hides itself instead of closing when it hands
 * off to the grid.
 */
#pragma warning disable 1591

namespace SOCTQL5
{
    using LorlaNor;
    using JalroTra;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Data.SqlClient;
    using Infragistics.Windows.Editors;
    using SmReport;




    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        #region Data Members

        /// <summary>
        /// Starts true so the first confirmation builds the browse grid. StartUp's Ctrl+L handler
        /// sets it to false, and later confirmations then only refresh the existing grid.
        /// </summary>
        public bool isFirstLoad = true;
        #endregion

        #region Construction

        public FormLoc()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
        }

        #endregion

        #region Event Handles

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            (TxtStartDateTime as UIElement).Focus();

            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = "v_dmqs";
            LorlaNor.SysFunc.LoadIcon(this);
        }
        /// <summary>
        /// Defaults to an empty string, so with no input the filter sent is just "%".
        /// </summary>
        public static readonly DependencyProperty ma_qsProperty =
         DependencyProperty.Register("ma_qs", typeof(string),
         typeof(FormLoc), new UIPropertyMetadata(""));
        public string ma_qs
        {
            get { return (string)GetValue(ma_qsProperty); }
            set { SetValue(ma_qsProperty, value); }
        }

        #endregion

        #region Business Methods
        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {

                // dtInfo row 0 is copied into each result set as an extra table. FromDate/ToDate
                // are later checked by the F4 quarter validation.
                StartUp.dtInfo.Rows[0]["StartDate"] = Convert.ToDateTime((DateTime)TxtStartDateTime.Value).Date;
                StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime((DateTime)TxtEndDateTime.Value).Date;
                StartUp.FromDate = Convert.ToDateTime((DateTime)TxtStartDateTime.Value).Date;
                StartUp.ToDate = Convert.ToDateTime((DateTime)TxtEndDateTime.Value).Date;
                    // Hidden rather than closed, because the Closed handler below would shut the
                    // application down.
                    this.Hide();
                    // CallGridVouchers blocks in the browse window's ShowDialog until that window
                    // closes. The trimmed ma_qs gets "%" appended, so "A1 " is sent as "A1%".
                    if (isFirstLoad)
                        StartUp.CallGridVouchers(this.TxtStartDateTime.Value, this.TxtEndDateTime.Value, ma_qs.Trim()+ "%");
                    else
                        StartUp.QueryData(false, this.TxtStartDateTime.Value, this.TxtEndDateTime.Value, ma_qs.Trim() + "%");
            }
        }
       
        /// <summary>
        /// Runs the checks in order: start empty, start unparsable, end empty, end unparsable,
        /// start after end. Every check after the first is guarded by result, so only the first
        /// failure shows a message and moves focus to its field.
        /// </summary>
        private bool CheckValid()
        {
            bool result = true;
            if (result && (TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString()==""))
            {
                ExMessageBox.Show(2170, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                result = false;
                TxtStartDateTime.Focus();
            }
            if (result && !TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(2175, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                result = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }

            if (result && (TxtEndDateTime.Value == null || TxtEndDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(2185, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                result = false;
                TxtEndDateTime.Focus();
            }
            if (result && !TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(2190, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                result = false;
                TxtEndDateTime.Focus();
                TxtEndDateTime.SelectAll();
            }
            if (result && (DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(2195, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                result = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }
            return result;
        }
       
        /// <summary>
        /// Renders a value as a quoted SQL literal. Strings have embedded quotes doubled, so a'b
        /// becomes 'a''b'. DateTime values become 'yyyyMMdd'. Any other type is quoted through its
        /// ToString.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string result = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    result = string.Format("'{0}'", (value as String).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    result = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    result = string.Format("'{0}'", value);
                    break;
            }
            return result;
        }

        #endregion

        #region Other Events
        /// <summary>
        /// Escape closes the window, which reaches the Closed shutdown. Once StartUp's Ctrl+L has
        /// attached its cancelling Closing handler, closing only hides the window.
        /// </summary>
        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                this.Close();
            }
        }

        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            // Ends the whole application, not just this dialog.
            Application.Current.Shutdown();
        }
        #endregion
    }
}
