/*
 * Runs a date-range report: Run sets the namespace and calls Show, which reads system options and
 * asks for a date range, branch and condition in a FilterWindow. It then executes the stored
 * procedure named in the command info and shows the first result table in a FormBrowse grid. Grid
 * keys call back into this class: Ctrl+R re-runs the saved ReportCommand through Reload, Ctrl+L
 * reopens the filter window, F7 previews the report file, Space toggles a row's tag and Ctrl+A
 * tags every row. Static fields (ResultDataSet, ReportCommand, oBrowse, loc, dtFilter) carry state
 * between these steps, so Reload needs Show to have built them first. VoucherViewModel and
 * CommunityViewModel form a checkable voucher list with a tri-state "all checked" value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Data;
using System.Diagnostics;
using System.Windows.Input;
using System.Data.SqlClient;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using Infragistics.Windows.Editors;
using System.Windows.Controls;
using LorlaNor.SM.FormBrowse;

namespace Glgsktct
{
    public class StartUp:StartupBase
    {
        private string _listMa_ct = "";
        private string _ma_vv = "";
        private string _tk = "";
        private string _tk_du = "";
        private int _loc = 1;
        public StartUp()
            : base()
        {

        }
        /// <summary>
        /// Set by Show from the system variable M_NGAY_KY1.
        /// </summary>
        public static DateTime M_ngay_ct0;

        public override void Run()
        {
            Namespace = "Glgsktct";
            this.Show(Menu_Id);
        }

        private static string _ma_dvcs = "";
        public static string HomeCurrencyCode = "VND";
        public static DataSet ResultDataSet;

        private DataSet dsF3;

        /// <summary>
        /// A one-row table with the columns ngay_ct1 and ngay_ct2. It is the filter window's
        /// DataContext, so dates edited there land in row 0, which Show and Reload read back.
        /// </summary>
        public static DataTable dtFilter = new DataTable("Filter");
        public static DataRow drCommandInfo;
        public static FormBrowse oBrowse;
        private LorlaNor.SM.FormBrowse1.FormBrowse1 oBrw;
        private DataTable dtInfo;
        public static DataTable resultTable;
        /// <summary>
        /// Static and kept after the first dialog, so Ctrl+L can show the same window again and
        /// Reload can read its branch box, checkbox and condition.
        /// </summary>
        private static FilterWindow loc;
        private string[] sFieldArrays;
        public static DateTime _ngay_ctgs1;
        public static DateTime _ngay_ctgs2;

        private string sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl, sNum_separator;

        private string sWs_id;
        
        private string _stt_ctgs;
        private string _so_lo;
        private DateTime _ngay_lo;
        private DateTime _ngay_ct1;
        private DateTime _ngay_ct2;
        
        public static DataTable dtRegInfo;


        /// <summary>
        /// Built from the filter values each time they are confirmed. Reload(true) reuses it
        /// unchanged, so Ctrl+R repeats the last query with the same parameters.
        /// </summary>
        public static SqlCommand ReportCommand;
        
        static string _branchCode;
        public static string BranchCode {
            get {
                return _branchCode;
            }
            set {
                _branchCode = value;
            }
        }

        /// <summary>
        /// Called from Run with Menu_Id. It reads the options on the next lines before checking the
        /// command info, so those reads run even when the method then returns without showing
        /// anything.
        /// </summary>
        private void Show(string id)
        {
            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            HomeCurrencyCode = (string)SysObj.GetOption("M_MA_NT0");
            sWs_id = SysObj.GetOption("M_WS_ID").ToString().Trim();
            string ma_gd = SysObj.GetOption("M_TEN_GD").ToString();
            string ma_ktt = SysObj.GetOption("M_TEN_KTT").ToString();

            // Without command info there is no title, procedure or browse layout, so nothing is
            // shown.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            // Any exception while reading the formatting options or the registration info is only
            // written to debug output. The fields set before the failing line keep their values
            // and the rest keep their previous values.
            try
            {
                sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
                sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
                sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)SysObj.GetOption("M_IP_SL");
                _ma_dvcs = SysObj.M_ma_dvcs.ToString();
                dtRegInfo = SysObj.GetRegInfo();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("so_lo", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ngay_lo", typeof(DateTime)));

            // Default dates for the filter. They are cast rather than converted, so the system
            // variables must already hold DateTime values.
            _ngay_ctgs1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
            _ngay_ctgs2 = (DateTime)SysObj.GetSysVar("M_NGAY_CT2");

            dtFilter = new DataTable("Filter");

            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct1", typeof(DateTime) ), 
                                                                   new DataColumn("ngay_ct2", typeof(DateTime) ), 
                                                                   });
            
            // Only one row is added; every later read uses Rows[0].
            dtFilter.Rows.Add(new object[] { _ngay_ctgs1, _ngay_ctgs2});

            loc = new FilterWindow();
            loc.DataContext = dtFilter;
            loc.BindingSysObj = SysObj;
            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());


            // Any language other than "V" replaces the title with the Title2 column.
            if (M_LAN != "V") loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

            // Cancelling the filter ends the module. The application is shut down only when it is
            // not hosted in ZalnoVel.
            if (!loc.ShowDialog())
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                return;
            }
            // Runs only after the dialog is confirmed. The dates are stored back as system
            // variables, so the next time the filter opens it shows these dates.
            _ngay_ctgs1 = Convert.ToDateTime(dtFilter.Rows[0]["ngay_ct1"]);
            _ngay_ctgs2 = Convert.ToDateTime(dtFilter.Rows[0]["ngay_ct2"]);
            BranchCode = loc.txtMa_dvcs.Text;

            SysObj.SetSysvar("M_NGAY_CT1", _ngay_ctgs1);
            SysObj.SetSysvar("M_NGAY_CT2", _ngay_ctgs2);

            // Only the first '|'-separated part of store_proc is used: "procA|procB" gives "exec
            // procA @ngay_ct1, @ngay_ct2, @ma_dvcs,@IsNoCTGS,@condition". The values are passed by
            // position in this order.
            ReportCommand = new SqlCommand("exec " + drCommandInfo["store_proc"].ToString().Split('|')[0] + " @ngay_ct1, @ngay_ct2, @ma_dvcs,@IsNoCTGS,@condition");

            // Dates are sent as eight-digit year-month-day text with no separators, not as date
            // types.
            ReportCommand.Parameters.Add(new SqlParameter("@ngay_ct1", SqlDbType.VarChar)).Value = _ngay_ctgs1.ToString("yyyyMMdd");
            ReportCommand.Parameters.Add(new SqlParameter("@ngay_ct2", SqlDbType.VarChar)).Value = _ngay_ctgs2.ToString("yyyyMMdd");
            ReportCommand.Parameters.Add(new SqlParameter("@ma_dvcs", SqlDbType.VarChar)).Value = loc.txtMa_dvcs.Text.ToString().Trim();

            // IsChecked is a bool?, so an unchecked or indeterminate box both send 0.
            ReportCommand.Parameters.Add(new SqlParameter("@IsNoCTGS", SqlDbType.Int)).Value = loc.lblctgs.IsChecked == true ? 1 : 0 ;
            ReportCommand.Parameters.Add(new SqlParameter("@condition", SqlDbType.VarChar)).Value = loc.GetCondition();

            ReportCommand.CommandType = CommandType.Text;

            // A null result or a result with no tables ends the module in the same way as
            // cancelling the filter.
            ResultDataSet = SysObj.ExcuteReader(ReportCommand);
            if (ResultDataSet == null || ResultDataSet.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                return;
            }
            resultTable = ResultDataSet.Tables[0];

            // The browse definition is a '|'-separated string taken from Vbrowse1, or from
            // Ebrowse1 for languages other than "V". Only its first part is passed to FormBrowse.
            sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            if (M_LAN != "V") sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

            string _query = sFieldArrays[0];

            oBrowse = new FormBrowse(SysObj, resultTable.DefaultView, _query);
            // The key handlers are attached before ShowDialog, which blocks until the browse
            // window closes.
            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
			oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
            
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());

            oBrowse.frmBrw.LanguageID = "GlgsktctBrowse";
            oBrowse.ShowDialog();
        }

        /// <summary>
        /// Previews rep_file with the whole ResultDataSet. After a Reload this holds the latest
        /// query result.
        /// </summary>
        private void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager f = new SmReport.ReportManager(SysObj, drCommandInfo["rep_file"].ToString(), 0, "");
            f.Preview(ResultDataSet);
        }

        /// <summary>
        /// Reopens the filter window without blocking the grid. Focus is moved in a
        /// Background-priority dispatcher call, so it runs after the window has become visible. The
        /// Closing handler cancels the close and hides the window instead, so the same instance
        /// stays usable for Reload.
        /// </summary>
        private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            loc.Dispatcher.BeginInvoke(new Action(() =>
            {
                loc.txtNgay_ct1.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
            loc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                loc.Visibility = Visibility.Hidden;
            };
        }

        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            Reload(true);
        }

        #region private void SelectEntry ()
        /// <summary>
        /// Handles only plain Space and Ctrl+A. e.Handled is never set, so these keys also reach
        /// the grid.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
                switch (e.Key)
                {
                    case Key.Space:
                        SelectEntry();
                        break;

                }

            if (Keyboard.Modifiers == ModifierKeys.Control)
                switch (e.Key)
                {
                    case Key.A:
                        SelectAll(true);
                        break;
                }
        }

        /// <summary>
        /// With true, re-executes the saved ReportCommand and rebinds the grid while keeping the
        /// cursor near its old place. With false, rebuilds the command from dtFilter and the filter
        /// window, in the same way as Show, and rebinds through frmBrw.oBrowse. If the query
        /// returns nothing, the grid keeps its old data.
        /// </summary>
        public static void Reload(bool isFirstLoad)
        {
            if (isFirstLoad)
            {
                ResultDataSet = SysObj.ExcuteReader(ReportCommand);
                if (ResultDataSet == null || ResultDataSet.Tables.Count == 0) return;

                // The active record index is saved before rebinding, because the old records are
                // replaced.
                int last_record_index = 0;
                if (oBrowse.DataGrid.ActiveRecord != null)
                    last_record_index = oBrowse.DataGrid.ActiveRecord.Index;
                resultTable = ResultDataSet.Tables[0];
                oBrowse.DataGrid.DataSource = null;
                oBrowse.DataGrid.DataSource = resultTable.DefaultView;
                
                // Restores the saved position with a clamp. For example, if index 7 was active and
                // the new result has 5 rows, the last row (index 4) becomes active. An index of -1
                // selects the first row.
                if (oBrowse.DataGrid.Records.Count > 0)
                    if (last_record_index == -1)
                    {
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
                    }
                    else
                    {
                        if (last_record_index >= oBrowse.DataGrid.Records.Count)
                            oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                        else
                            oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[last_record_index];
                    }
            }
            else
            {
                _ngay_ctgs1 = Convert.ToDateTime(dtFilter.Rows[0]["ngay_ct1"]);
                _ngay_ctgs2 = Convert.ToDateTime(dtFilter.Rows[0]["ngay_ct2"]);
                BranchCode = loc.txtMa_dvcs.Text;

                SysObj.SetSysvar("M_NGAY_CT1", _ngay_ctgs1);
                SysObj.SetSysvar("M_NGAY_CT2", _ngay_ctgs2);

                ReportCommand = new SqlCommand("exec " + drCommandInfo["store_proc"].ToString().Split('|')[0] + " @ngay_ct1, @ngay_ct2, @ma_dvcs,@IsNoCTGS,@condition");

                ReportCommand.Parameters.Add(new SqlParameter("@ngay_ct1", SqlDbType.VarChar)).Value = _ngay_ctgs1.ToString("yyyyMMdd");
                ReportCommand.Parameters.Add(new SqlParameter("@ngay_ct2", SqlDbType.VarChar)).Value = _ngay_ctgs2.ToString("yyyyMMdd");
                ReportCommand.Parameters.Add(new SqlParameter("@ma_dvcs", SqlDbType.VarChar)).Value = loc.txtMa_dvcs.Text.ToString().Trim();
                ReportCommand.Parameters.Add(new SqlParameter("@IsNoCTGS", SqlDbType.Int)).Value = loc.lblctgs.IsChecked == true ? 1 : 0;
                ReportCommand.Parameters.Add(new SqlParameter("@condition", SqlDbType.VarChar)).Value = loc.GetCondition();

                ReportCommand.CommandType = CommandType.Text;

                ResultDataSet = SysObj.ExcuteReader(ReportCommand);
                
                if (ResultDataSet == null || ResultDataSet.Tables.Count == 0) return;
                oBrowse.frmBrw.oBrowse.DataSource = ResultDataSet.Tables[0].DefaultView;
                // The summary rows of the first field layout are cleared before
                // UpdateSumaryFields, so they are computed again from the new view.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
        }

        /// <summary>
        /// Toggles the boolean "tag" cell of the active row. Group or summary rows are ignored. An
        /// empty or DBNull tag becomes false, not true, so a new row needs two presses to become
        /// tagged.
        /// </summary>
        private void SelectEntry()
        {
            DataRecord dataRecord = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (dataRecord == null || dataRecord.RecordType != RecordType.DataRecord)
                return;

            Cell cell = dataRecord.Cells["tag"];
            if (cell.Value == null || cell.Value is DBNull)
                cell.Value = false;
            else
                cell.Value = !(bool)cell.Value;
        }
        #endregion

        /// <summary>
        /// Sets "tag" on every record. EndEditMode commits the cell edit and Update writes the
        /// record back to its source row. The shown code calls it only with true.
        /// </summary>
        private void SelectAll(bool tag)
        {
            DataRecord dataRecord;
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                dataRecord = oBrowse.DataGrid.Records[i] as DataRecord;
                dataRecord.Cells["tag"].Value = tag;
                dataRecord.Cells["tag"].EndEditMode();
                dataRecord.Update();
            }
        }
    }
    /// <summary>
    /// IsChecked raises PropertyChanged only when its value actually changes. The three voucher
    /// text properties raise no notification, so bound views do not refresh when they are set.
    /// </summary>
    public class VoucherViewModel : INotifyPropertyChanged
    {
        bool _isChecked;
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

        private string _ma_ct;
        public string VoucherCode
        {
            get { return _ma_ct; }
            set { _ma_ct = value; }
        }

        private string _ten_ct;
        public string VoucherName
        {
            get { return _ten_ct; }
            set { _ten_ct = value; }
        }

        private string _ten_ct2;
        public string VoucherNameSecondary
        {
            get { return _ten_ct2; }
            set { _ten_ct2 = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

    /// <summary>
    /// The constructor subscribes to the IsChecked changes of each voucher in the list it is given,
    /// and raises AllVouchersAreChecked each time one changes. Vouchers in a list assigned later
    /// through the setter are not subscribed.
    /// </summary>
    public class CommunityViewModel : INotifyPropertyChanged
    {
        public CommunityViewModel(List<VoucherViewModel> vouchers)
        {
            this.Vouchers = vouchers;
            foreach (VoucherViewModel model in vouchers)

                model.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "IsChecked")
                        OnPropertyChanged("AllVouchersAreChecked");
                };
        }

        List<VoucherViewModel> _Vouchers;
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
        /// Returns null for an empty list, the common value when all vouchers agree, and null at
        /// the first mismatch. For example, [true, true, false] gives true at index 0, stays true
        /// at 1, and becomes null at 2.
        /// </summary>
        public bool? AllVouchersAreChecked
        {
            get
            {
                bool? ret = null;
                for (int i = 0; i < Vouchers.Count; i++)
                {
                    if (i == 0)
                    {
                        ret = Vouchers[0].IsChecked; // set initial value!
                    }
                    else if (ret != Vouchers[i].IsChecked)
                    {
                        ret = null; // indetermined!
                        break; // stop checking for the rest...
                    }
                }

                return ret;
            }
            // Setting true or false updates each voucher. Each voucher that actually changes
            // raises its own IsChecked event, which raises AllVouchersAreChecked again once for
            // each such voucher.
            set
            {
                if (value == null) return; // user can't set null!

                // user set a value - so update all VM's:
                foreach (var model in Vouchers)
                    model.IsChecked = value.Value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
