/*
 * Search form for the report. On load it fills the account box from StartUp.Tk and shows the
 * account name. OK validates the date, hides the form, and hands the account pattern, date,
 * txtMaDVCS text and style choice to StartUp.QueryData. isFirstLoad decides whether that call
 * opens a new browse window or re-queries the open one; StartUp sets it false when CTRL_L brings
 * the form back.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using LorlaNor;
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;
using System.Windows.Input;

namespace GLSD2
{
    public partial class FrmLoc : SmReport.FormFilter
    {
        #region Declarations
        public bool isFirstLoad = true;
        private string M_LAN;
        #endregion

        #region Constructor
        public FrmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
        }
        #endregion

        #region Form Event
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            //Fetch language
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();

            //Read data return from system
            txtAccount.Text = StartUp.Tk;

            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()))
            {
                // Looks up the prefilled account. The name label is filled only when RowResult
                // comes back non-null, using ten_tk for V and ten_tk2 otherwise.
                txtAccount.SearchInit();
                if (txtAccount.RowResult != null)
                {
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    {
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                    }
                    else
                    {
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                    }
                }
            }

            //Load Grid Search
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_GLSD2";

            this.txtAccount.IsFocus = true;
        }
        #endregion

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // Invalid text and an empty value are separate cases, with message ids 1680 and
                // 1685.
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(1680, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.TxtStartDateTime.Focus();
                }
                else if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(1685, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.TxtStartDateTime.Focus();
                }
                else
                {
                    bool KindReport = true;
                    // A style value of '1' sends KindReport false, which StartUp maps to style 2.
                    if (cbmau_bc.Value.ToString().Equals("1"))
                    {
                        KindReport = false;
                    }

                    // StartUp needs the trailing '%', because it cuts the browse title at it.
                    string tk = txtAccount.Text.Trim() + "%";

                    // Hidden before the call because the first QueryData blocks in the browse
                    // window's ShowDialog.
                    this.Hide();
                    StartUp.QueryData(isFirstLoad, tk, lblNameAccount.Text, TxtStartDateTime.Value,
                        txtMaDVCS.Text, KindReport);
                }
            }
            catch (Exception c)
            {
                ErrorLog.CatchMessage(c);
            }
        }

        private void txtAccount_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The label follows the lookup whenever focus leaves the account box. Empty text or no
            // RowResult clears it.
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()) && txtAccount.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                }
                else
                {
                    lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                }
            }
            else lblNameAccount.Text = "";
        }
    }
}
