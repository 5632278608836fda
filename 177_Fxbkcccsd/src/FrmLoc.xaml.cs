/*
 * A search dialog collects a year, a period, a txtDaukyCuoiky value, a txtBpTS code and grid
 * search conditions, checks them, and hands them to StartUp.CallGridVouchers. GetFilter builds the
 * SQL filter text from a ma_dvcs prefix match plus the search grid's conditions. Any ma_bpcc
 * condition is moved into txtBpTS and replaced by 1=1. On OK the form hides rather than closes, so
 * StartUp can show it again and read its fields. isFirstLoad decides whether the browse window is
 * created or only refreshed, and StartUp sets it to false when the browse reopens this form.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Controls.Interactions;
using JalroTra;
using SmReport;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using LorlaNor;
using Infragistics.Windows.Editors;


namespace Fxbkcccsd
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    /// 
    public partial class FrmLoc : FormFilter
    {
        public FrmLoc()
        {
            InitializeComponent();
            this.LoadIcon();            
        }
        /// <summary>
        /// This stays true until StartUp reopens the form from the browse window, and it is passed
        /// to CallGridVouchers to choose between creating and refreshing the browse.
        /// </summary>
        public bool isFirstLoad = true;
        /// <summary>
        /// The filter starts from the always-true " 1 = 1 " so that each condition can be appended
        /// with " and ". It also writes txtBpTS as a side effect, which is why ConfirmGridView_OnOk
        /// calls it before reading txtBpTS.
        /// </summary>
        public string GetFilter()
        {
            string filter = " 1 = 1 ";
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text))
            {
                // Quotes are doubled so the typed text stays inside the literal, and the trailing
                // % makes it a prefix match; for example, A'B gives ma_dvcs LIKE 'A''B%'.
                filter += " and ma_dvcs LIKE '" + txtMa_dvcs.Text.Replace("'", "''") + "%'";
            }
            // This is called before arrStrFilter[0] is read, and only that first entry is used
            // below.
            GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                var filter_ctu = GridSearch.arrStrFilter[0];
                // The split separator " AND" is case-sensitive, so conditions joined by a
                // lowercase "and" stay in one piece.
                var datas = filter_ctu.Split(new[] { " AND" }, StringSplitOptions.None);
                for (int i = 0; i < datas.Length; i++)
                {
                    var originalString = datas[i];
                    if (originalString.Contains("ma_bpcc "))
                    {
                        // This keeps the text after the first quote minus the last two characters.
                        // For example, " ma_bpcc = 'X01' " has length 17 with the quote at 11,
                        // which gives Substring(12, 3) = X01.
                        var x = originalString.Substring(originalString.IndexOf("'") + 1, originalString.Length - originalString.IndexOf("'") - 3);
                        txtBpTS.Text = x;
                        // The code goes to the procedure separately through txtBpTS as @ma_bpts,
                        // so its condition is turned into a no-op here.
                        datas[i] = "1=1";
                    }
                }

                filter += " and " + string.Join(" AND ", datas);
            }
            return filter;
        }

        /// <summary>
        /// The grid is pointed at v_dmcc0 and the defaults are set. The LostFocus handlers are then
        /// called directly so that the period date label and the txtDaukyCuoiky fallback apply
        /// before any input.
        /// </summary>
        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_dmcc0";
            DateTime date = new DateTime();
            date = DateTime.Now;
            txtNam.Text = date.Year.ToString();
            txtKy.Text = StartupBase.SysObj.GetSysVar("M_THANG1").ToString();
            txtDaukyCuoiky.Text = "2";
            // Null arguments are fine because both handlers only read and write the text boxes.
            this.txtKy_LostFocus(null, null);
            this.txtDaukyCuoiky_LostFocus(null, null);
            this.txtNam.Focus();
        }

        /// <summary>
        /// Each failed check shows a message, resets or focuses the field, and returns before the
        /// filter is built or the form is hidden.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.txtNam.Text.Trim() == "0")
                {
                    ExMessageBox.Show(245, StartupBase.SysObj, "Chưa vào năm báo cáo!", icon: MessageBoxImage.Asterisk);
                    this.txtNam.Focus(); return;
                }
                if (Convert.ToInt16(this.txtNam.Value) < 1900
                    || Convert.ToInt16(this.txtNam.Value) > 2079)
                {
                    ExMessageBox.Show(250, StartupBase.SysObj, "Năm báo cáo không hợp lệ!", icon: MessageBoxImage.Asterisk);
                    this.txtNam.Text = DateTime.Now.Year.ToString();
                    this.txtNam.Focus(); return;
                }
                else if (Convert.ToInt16(this.txtKy.Value) < 1
                    || Convert.ToInt16(this.txtKy.Value) > 12)
                {
                    ExMessageBox.Show(260, StartupBase.SysObj, "Kỳ báo cáo không hợp lệ!", icon: MessageBoxImage.Asterisk);
                    this.txtKy.Text = DateTime.Now.Month.ToString();
                    this.txtKy.Focus();
                    return;
                }
              
                if (Convert.ToDecimal(this.txtNam.Value) < 1900
                   || Convert.ToDecimal(this.txtNam.Value) > 2078)
                {
                    ExMessageBox.Show(265, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", icon: MessageBoxImage.Asterisk);
                    this.txtNam.Focus();
                    return;
                }
                string filter = GetFilter();
                // The form is hidden, not closed, so that CTRL_L in the browse can show it again
                // and CTRL_R can read its fields.
                Hide();
                bool isDetail = true;
                // A value of 1 selects the non-detail layout, which CallGridVouchers turns into
                // report style 2; any other value gives style 1.
                if (this.cbMauBaoCao2.Value.ToString().Equals("1"))
                    isDetail = false;
                Report.Properties["M_KY"] = this.txtKy.Value;
                Report.Properties["M_NAM"] = this.txtNam.Value;
                // On first load this blocks, because CallGridVouchers shows the browse as a dialog
                // and returns only after it closes.
                StartUp.CallGridVouchers(isFirstLoad, this.txtNam.Value, this.txtKy.Value, this.txtDaukyCuoiky.Value, this.txtBpTS.Text.Trim(), filter, isDetail);

            }
            catch (Exception ee)
            {
                ErrorLog.CatchMessage(ee);
            }
        }

        /// <summary>
        /// The name comes from column ten_bpts when M_LAN is V and from ten_bpts2 otherwise, and it
        /// is cleared when no row matched.
        /// </summary>
        private void txtBpTS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txtBpTS.RowResult != null)
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                    this.txtten_Bpts.Text = this.txtBpTS.RowResult["ten_bpts"].ToString();
                else
                    this.txtten_Bpts.Text = this.txtBpTS.RowResult["ten_bpts2"].ToString();
            }
            else
                this.txtten_Bpts.Text = "";
        }

        /// <summary>
        /// An empty period becomes the current month. For 1 to 12, the label shows the first and
        /// last day that NgayTC gives for that period of the year in txtNam.
        /// </summary>
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtKy.Text.Trim().ToString()))
            {
                this.txtKy.Text = DateTime.Now.Month.ToString();
            }
           
            if (int.Parse(this.txtKy.Text.Trim()) > 0 && int.Parse(this.txtKy.Text.Trim()) < 13)
            {
                var firstday = NgayTC.StartOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtKy.Text.Trim()));
                var lastday = NgayTC.EndOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtKy.Text.Trim()));
                lblKyDes.Text = string.Format("{0} -> {1}", firstday.ToShortDateString(), lastday.ToShortDateString());
            }
        }

        /// <summary>
        /// The year is reset to the current year when it is DBNull, 0, or outside 1900 to 2079.
        /// </summary>
        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtNam.Value == DBNull.Value || this.txtNam.Value.ToString() == "0"
                        || Convert.ToInt32(this.txtNam.Value) < 1900 || Convert.ToInt32(this.txtNam.Value) > 2079)
            {
                this.txtNam.Text = System.DateTime.Now.Year.ToString();
            }
        }

        private void txtNam_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While the browse is open, the Closing handler that StartUp adds cancels this close
            // and hides the form instead.
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Selecting all lets the typed digits replace the old value.
        /// </summary>
        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtKy.SelectAll();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtNam.SelectAll();
        }

        /// <summary>
        /// An empty value falls back to 2, the same default set on load.
        /// </summary>
        private void txtDaukyCuoiky_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtDaukyCuoiky.Text.Trim()))
                this.txtDaukyCuoiky.Text = "2";
        }
    }
}
