/*
 * Runs a voucher renumbering job for one menu command. Show reads the command row and system
 * options, then asks for a filter in a zcAutoso_ctLoc dialog backed by a one-row table. After the
 * dialog is confirmed, Show runs the second procedure named in store_proc and displays the rows in
 * a FormBrowse. The F4 key or the added toolbar button renumbers through the first procedure, then
 * runs zcAutoso_ct_update_vcno with the same filter values, and Ctrl+R reruns the preview command.
 * YearConverter and the two view models are binding helpers, and DanhSachMaCT uses the view models
 * for its checklist.
 */
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using LorlaNor.SM.FormBrowse;
using JalroTra;

using System;
using System.Collections.Generic;
using Infragistics.Windows.Editors;
using System.Windows.Controls;
using LorlaNor;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Data.SqlTypes;
using Infragistics.Windows.DataPresenter;
using System.Windows.Data;
using System.Windows.Threading;
using System.ComponentModel;
using SmReport;
using zcAutoso_ct.Properties;
namespace zcAutoso_ct
{
    public class StartUp : StartupBase
    {
        int nYear = DateTime.Now.Year - 1;
        zcAutoso_ctLoc loc = new zcAutoso_ctLoc();       
        
        public StartUp() : base()
        {            
        }
        private const int RF_PROCESSMESSAGE = 41251;
        private const int RF_PROCESSWAITINGSHOW = 41254;
        private const int RF_PROCESSWAITING = 41253;
        private DataRow drCommandInfo;
        private DateTime _ngay_ct1, _ngay_gia_px;
        /// <summary>
        /// Filled by Show from the system variables M_NGAY_KY1 and M_NGAY_KS.
        /// </summary>
        public static DateTime M_ngay_ct0, M_ngay_ks;
        public override void Run()
        {
            Namespace = "zcAutoso_ct";
            this.Show(Menu_Id);
        }
        string[] _fields;
        FormBrowse oBrowse;
        SqlCommand cmd;
        /// <summary>
        /// These defaults hold until Show replaces them with the M_MA_NT0 and M_LAN options.
        /// </summary>
        public static string Ma_nt0 = "VND", Language = "V";
        /// <summary>
        /// Runs the whole session: the filter dialog, then the preview browse. Outside the
        /// ZalnoVel host, closing either window ends the application.
        /// </summary>
        void Show(string id)
        {
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            if (drCommandInfo == null) Application.Current.Shutdown();	

            Ma_nt0 = (String)SysObj.GetOption("M_MA_NT0");
            Language = M_LAN = SysObj.GetOption("M_LAN").ToString();            
            // Every later step indexes columns of drCommandInfo, so a missing or empty command row
            // stops the session here.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_ngay_ks = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            _ngay_ct1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");            
            
            DataTable tb = new DataTable("Info");
            tb.Columns.Add("ngay_ct1", typeof(System.DateTime));
            tb.Columns.Add("ngay_ct2", typeof(System.DateTime));
            tb.Columns.Add("tu_so", typeof(decimal));
            tb.Columns.Add("den_so", typeof(decimal));
            tb.Columns.Add("ma_cts");
            tb.Columns.Add("ma_dvcs");
            tb.Columns.Add("expr1");
            tb.Columns.Add("expr2");
            tb.Columns.Add("transform");

            // The filter starts at day 1 of the current month and ends today, with the time part
            // left at midnight.
            DateTime dNgay_ct1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            DateTime dNgay_ct2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

            // Values follow the column order: tu_so 1, den_so 0, an empty ma_cts, the current unit
            // as ma_dvcs, and empty expr1, expr2 and transform.
            tb.Rows.Add(new object[] { dNgay_ct1, dNgay_ct2, 1, 0, "", SysObj.M_ma_dvcs.ToString(), "", "", "" });
            loc.ShowInTaskbar = true;
            loc.DataContext = tb;
            loc.Procedure = drCommandInfo["store_proc"].ToString();
            loc.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(drCommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());
            // If the filter dialog is not confirmed, nothing is queried.
            if (!loc.ShowDialog())
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                return;
            }

            // The columns are split on '|' and only _fields[0] is passed to FormBrowse. The "E"
            // language swaps in ebrowse1.
            _fields = drCommandInfo["vbrowse1"].ToString().Split('|');
            if (M_LAN.Equals("E"))
                _fields = drCommandInfo["ebrowse1"].ToString().Split('|');
            tbDetail = new DataTable();


            // store_proc must hold at least two names separated by '|'. Index 1 is the preview
            // query here, and index 0 is the renumbering procedure run in oBrowse_F4.
            cmd = new SqlCommand(drCommandInfo["store_proc"].ToString().Split('|')[1]);
            cmd.CommandType = CommandType.StoredProcedure;
            // CommandTimeout is counted in seconds.
            cmd.CommandTimeout = 900000;
            // Dates are passed as text in yyyyMMdd form, not as SQL date values.
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = loc.txtNgay_ct1.dValue.ToString("yyyyMMdd");
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = loc.txtNgay_ct2.dValue.ToString("yyyyMMdd");
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = loc.txtMa_qs.Text;

            cmd.Parameters.Add("@so_ct1", SqlDbType.Decimal).Value = Convert.ToDecimal((loc.txtso_ct1 as ValueEditor).Value);
            cmd.Parameters.Add("@so_ct2", SqlDbType.Decimal).Value = Convert.ToDecimal((loc.txtso_ct2 as ValueEditor).Value);
            cmd.Parameters.Add("@dsct", SqlDbType.VarChar).Value = loc.txtma_cts.Text;
            // The pattern is expr1, then "{#", optional zeros, "}", then expr2. With expr1 "A-",
            // append-zero "1", length 4 and expr2 "-B", it becomes "A-{#0000}-B". Without
            // append-zero "1" it becomes "A-{#}-B".
            cmd.Parameters.Add("@transform", SqlDbType.NVarChar).Value = loc.txtExpr1.Text.Trim() + "{#" + (loc.txtAppendZero.Text == "1" ? "".PadLeft((Int16)Convert.ToInt16(loc.txttransform.nValue), '0') : "") + "}" + loc.txtExpr2.Text.Trim();
            // The unit text is used as a LIKE prefix with single quotes doubled. For example, "01"
            // gives "1 = 1 and ma_dvcs like '01%'".
            cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = "1 = 1 and ma_dvcs like '" + loc.txtMa_dvcs.Text.Replace("'", "''") + "%'";
            // The preview rows are kept in the static tbDetail, and oBrowse_F4 refuses to run when
            // that table is empty.
            tbDetail = Sql.ExcuteReader(cmd).Tables[0];
            oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, _fields[0]);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);

            // If the browse toolbar has a "tbReport" bar, the renumber button goes in at position
            // 2. oBrowse_F4 later disables whatever item sits at that position.
            object obj = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (obj != null)
            {
                ToolBar tb1 = obj as ToolBar;
                ToolBarButton btnF4 = new ToolBarButton();
                btnF4.BorderBrush = Brushes.Transparent;
                btnF4.Name = "btnF4";
                btnF4.Text = "Đánh lại số c.từ";
                btnF4.ToolTip = "F4";
                btnF4.ImagePath = @"Images\AddNew.png";
                btnF4.Click += new RoutedEventHandler(AutoSoct_Click);
                tb1.Items.Insert(2, btnF4);
            }
            
            oBrowse.frmBrw.LanguageID = "AutoSo_ct_Browse";            
            oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(drCommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());
            // This call is modal, so the shutdown check below runs only after the browse window is
            // closed.
            oBrowse.ShowDialog();
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
        }
        public static DataTable tbDetail = new DataTable();
        void AutoSoct_Click(object sender, RoutedEventArgs e)
        {
            // The toolbar button reuses the F4 handler, which ignores its arguments.
            oBrowse_F4(null, null);
        }
        void oBrowse_F4(object sender, EventArgs e)
        {
            if (tbDetail.Rows.Count == 0) return;
            // No is the default answer, and choosing it leaves the vouchers unchanged.
            if (ExMessageBox.Show(556, SysObj, "Đánh lại số c.từ mới, chương trình sẽ thay thế các số c.từ cũ và ghi lại số c.từ mới!", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            FrmWaiting frmWaiting = new FrmWaiting(50);
            frmWaiting.Show();
            frmWaiting.Set(50);
            // The renumbering procedure receives exactly the preview's parameters, read again from
            // the still-open filter dialog object.
            SqlCommand cmd = new SqlCommand(drCommandInfo["store_proc"].ToString().Split('|')[0]);

            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 900000;
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = loc.txtNgay_ct1.dValue.ToString("yyyyMMdd");
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = loc.txtNgay_ct2.dValue.ToString("yyyyMMdd");
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = loc.txtMa_qs.Text;

            cmd.Parameters.Add("@so_ct1", SqlDbType.Decimal).Value = Convert.ToDecimal((loc.txtso_ct1 as ValueEditor).Value);
            cmd.Parameters.Add("@so_ct2", SqlDbType.Decimal).Value = Convert.ToDecimal((loc.txtso_ct2 as ValueEditor).Value);
            cmd.Parameters.Add("@dsct", SqlDbType.VarChar).Value = loc.txtma_cts.Text;
            cmd.Parameters.Add("@transform", SqlDbType.NVarChar).Value = loc.txtExpr1.Text.Trim() + "{#" + (loc.txtAppendZero.Text == "1" ? "".PadLeft((Int16)Convert.ToInt16(loc.txttransform.nValue), '0') : "") + "}" + loc.txtExpr2.Text.Trim();
            cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = "1 = 1 and ma_dvcs like '" + loc.txtMa_dvcs.Text.Replace("'", "''") + "%'";
            Sql.ExcuteNonQuery(cmd);

            // The second step gets the same date, ma_qs, voucher-list and unit filters, but not
            // the number range or the transform pattern.
            cmd = new SqlCommand("zcAutoso_ct_update_vcno");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 900000;
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = loc.txtNgay_ct1.dValue.ToString("yyyyMMdd");
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = loc.txtNgay_ct2.dValue.ToString("yyyyMMdd");
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = loc.txtMa_qs.Text;

            cmd.Parameters.Add("@dsct", SqlDbType.VarChar).Value = loc.txtma_cts.Text;
            cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = "1 = 1 and ma_dvcs like '" + loc.txtMa_dvcs.Text.Replace("'", "''") + "%'";
            Sql.ExcuteNonQuery(cmd);

            frmWaiting.Set(100);
            frmWaiting.Close();
            ExMessageBox.Show(557, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // After a completed run the button is disabled, so it cannot be clicked again in this
            // browse session.
            object obj = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (obj != null)
            {
                ((obj as ToolBar).Items[2] as ToolBarButton).IsEnabled = false; 
            }
        }
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // This reruns the command built in Show, so the refresh uses the filter values
            // captured then, for example to show the new numbers after renumbering.
            tbDetail = Sql.ExcuteReader(cmd).Tables[0];
            oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
        }
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] int Msg, IntPtr wParam, IntPtr lParam);
    }
    /// <summary>
    /// Shows the bound number plus one and stores the edited number minus one: a stored 5 is
    /// displayed as 6. Text that does not parse as an integer is passed back unchanged.
    /// </summary>
    [ValueConversion(typeof(int), typeof(int))]
    class YearConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)value + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int year;
            if (Int32.TryParse(value.ToString(), out year))
                return year - 1;
            else
                return value;
        }
    }
    /// <summary>
    /// One checklist row; IsChecked raises PropertyChanged only when the value actually changes, so
    /// assigning the current value is silent.
    /// </summary>
    public class VoucherViewModel : INotifyPropertyChanged
    {
        private bool _isChecked;
        /// <summary>
        /// Gets/sets whether this voucher is checked.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value == _isChecked) return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }
        public string ma_ct { get; set; }
        public string ten_ct { get; set; }
        public string ten_ct2 { get; set; }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        #endregion
    }
    /// <summary>
    /// The constructor subscribes to every voucher in the given list, so each IsChecked change
    /// raises AllVouchersAreChecked. Vouchers assigned later through the setter are not subscribed.
    /// </summary>
    public class CommunityViewModel : INotifyPropertyChanged
    {
        public CommunityViewModel(List<VoucherViewModel> vouchers)
        {
            this.Vouchers = vouchers;
            foreach (VoucherViewModel voucher in vouchers)
                voucher.PropertyChanged += (sender, e) => 
                    { if (e.PropertyName == "IsChecked") OnPropertyChanged("AllVouchersAreChecked"); };
        }

        private List<VoucherViewModel> _Vouchers;
        /// <summary>
        /// Gets the Vouchers.
        /// </summary>
        public List<VoucherViewModel> Vouchers
        {
            get { return _Vouchers; }
            set
            {
                if (value == _Vouchers) return;
                _Vouchers = value;
                OnPropertyChanged("Vouchers");
            }
        }

        /// <summary>
        /// Returns true when all rows are ticked, false when none are, and null for a mixed list or
        /// an empty list. For example, ticks true, true, false set state to true at index 0, keep
        /// it at index 1, and drop it to null at index 2.
        /// </summary>
        public bool? AllVouchersAreChecked
        {
            get
            {
                bool? state = null;
                for (int i = 0; i < this.Vouchers.Count; ++i)
                {
                    if (i == 0)
                    {
                        state = this.Vouchers[0].IsChecked;
                    }
                    else
                    {
                        if (state != this.Vouchers[i].IsChecked)
                        {
                            state = null;
                            break;
                        }
                    }
                }
                return state;
            }
            set
            {
                // A null value from an indeterminate checkbox changes nothing. Otherwise each
                // voucher is set, and each actual change raises its own notification.
                if (value == null) return;
                foreach (VoucherViewModel voucher in this.Vouchers)
                    voucher.IsChecked = value.Value;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        #endregion
    }
}
