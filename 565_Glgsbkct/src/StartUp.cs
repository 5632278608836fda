/*
 * Runs a voucher report module. A filter dialog collects a date range, a range of CTGS numbers and
 * a unit code, a stored procedure returns the matching vouchers, and a grid browse shows them. In
 * the browse, Space and Ctrl+A set a boolean tag column, F5 opens the lines of the active voucher,
 * F7 loads the lines of all tagged vouchers and opens FrmPrint, Ctrl+R re-runs the last query and
 * Ctrl+L reopens the filter. State is shared through static fields: FrmPrint reads drCommandInfo
 * and dsGlgsdkct_detail, and the static Reload reaches the browse, the filter form and the saved
 * command through them, so Show must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Data;
using System.Data.SqlClient;
using SysLib;
using System.Data.SqlTypes;
using LorlaNor.SM.FormBrowse1;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Threading;


namespace Glgsbkct
{
    public class StartUp : StartupBase
    {
        private string _listMa_ct = "";
        private string _ma_vv = "";
        private string _tk = "";
        private string _tk_du = "";
        private int _loc = 1;
        
        public static string Ma_nt0 = "VND";
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// One-row table bound as the filter form's DataContext; its ngay_ct1 and ngay_ct2 are read
        /// back after the dialog and again in Reload(false).
        /// </summary>
        public static DataTable dtFilter = new DataTable("Filter");
        private static string _ma_dvcs = "";
        public static string Ma_dvcs { get { return _ma_dvcs; } set { _ma_dvcs = value; } }
        public static DataSet dsGlgsdkct;
        private DataSet dsF3;
        /// <summary>
        /// Row for the current menu command; its store_proc and Vbrowse1/Ebrowse1 columns are split
        /// on '|', with part 0 serving the voucher list and part 1 the voucher lines.
        /// </summary>
        public static DataRow drCommandInfo;
        /// <summary>
        /// Static so the static Reload can rebind its grid.
        /// </summary>
        public static FormBrowse oBrowse;
        private FormBrowse1 oBrw;
        private DataTable dtInfo;
        public static DataTable dtGlgsdkct;
        /// <summary>
        /// Kept after its dialog closes so Ctrl+L can show it again and Reload(false) can read its
        /// text boxes.
        /// </summary>
        private static GlgsdkctLoc loc;
        private string[] sFieldArrays;
        public static DateTime _ngay_ctgs1;
        public static DateTime _ngay_ctgs2;
        private string sIp_gia = null;
        private string sIp_gia_nt = null;
        private string sIp_tien = null;
        private string sIp_tien_nt = null;
        private string sIp_sl = null;
        private string sNum_separator = null;
        private string sWs_id = null;

        private string _stt_ctgs;
        private string _so_lo;
        private DateTime _ngay_lo;
        private DateTime _ngay_ct1;
        private DateTime _ngay_ct2;
        public static DataTable dtRegInfo;
        
        /// <summary>
        /// Records the module namespace in StartupBase, then runs the module for the menu id App
        /// took from the command line or its default.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Glgsbkct";
            Show(StartupBase.Menu_Id);
        }
        private void Show(string id)
        {
            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));

            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);

            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            sWs_id = (SysObj.GetOption("M_WS_ID").ToString()).Trim();
            String sTen_gd = SysObj.GetOption("M_TEN_GD").ToString();
            String sTen_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            // An unknown menu id yields no command row, and the module shows nothing.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
                return;
            // A failure reading any of these options is only written to debug output; the
            // remaining assignments in the block are skipped and those fields keep their earlier
            // values.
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
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("so_lo", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ngay_lo", typeof(DateTime)));

            // Filter dates start from the period held in the M_NGAY_CT1 and M_NGAY_CT2 system
            // variables.
            _ngay_ctgs1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
            _ngay_ctgs2 = (DateTime)SysObj.GetSysVar("M_NGAY_CT2");
            // dtFilter is static, so it is made anew before its columns are added; a second run in
            // the same process would otherwise add them twice and throw.
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtFilter.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtFilter.Rows.Add(_ngay_ctgs1, _ngay_ctgs2);
            loc = new GlgsdkctLoc();
            loc.DisplayLanguage = M_LAN;
            loc.DataContext = dtFilter;
            loc.BindingSysObj = SysObj;
            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (StartupBase.M_LAN != "V") loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            SysFunc.LoadIcon(loc);
            bool bOK = loc.ShowDialog();
            // Cancelling ends the process only when it runs standalone; inside ZalnoVel the
            // module just returns to the host.
            if (!bOK)
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                return;
            }
            // The dialog edits dtFilter through binding, so the chosen dates are read back from
            // its single row.
            _ngay_ctgs1 = Convert.ToDateTime(dtFilter.Rows[0]["ngay_ct1"]);
            _ngay_ctgs2 = Convert.ToDateTime(dtFilter.Rows[0]["ngay_ct2"]);
            Ma_dvcs = loc.txtMa_dvcs.Text;
            // Saved back so that the next run of the module opens with the same period.
            SysObj.SetSysvar("M_NGAY_CT1", _ngay_ctgs1);
            SysObj.SetSysvar("M_NGAY_CT2", _ngay_ctgs2);
            // Kept in the static cmdCtgs so Ctrl+R can re-run the same query with the same
            // parameters; both dates are sent as eight-digit year, month, day text.
            cmdCtgs = new SqlCommand("exec " + drCommandInfo["store_proc"].ToString().Split('|')[0] + " @ngay_ct1, @ngay_ct2, @so_ct1, @so_ct2, @ma_dvcs");
            cmdCtgs.Parameters.Add(new SqlParameter("@ngay_ct1", SqlDbType.VarChar)).Value = _ngay_ctgs1.ToString("yyyyMMdd");
            cmdCtgs.Parameters.Add(new SqlParameter("@ngay_ct2", SqlDbType.VarChar)).Value = _ngay_ctgs2.ToString("yyyyMMdd");
            cmdCtgs.Parameters.Add("@so_ct1", SqlDbType.VarChar).Value = loc.txtTu_so_CTGS.Text;
            cmdCtgs.Parameters.Add("@so_ct2", SqlDbType.VarChar).Value = loc.txtDen_so_CTGS.Text;
            cmdCtgs.Parameters.Add(new SqlParameter("@ma_dvcs", SqlDbType.VarChar)).Value = loc.txtMa_dvcs.Text.ToString().Trim();
            cmdCtgs.CommandType = CommandType.Text;
            dsGlgsdkct = SysObj.ExcuteReader(cmdCtgs);
            // A null or tableless result ends the module the same way as cancelling.
            if (dsGlgsdkct == null || dsGlgsdkct.Tables.Count == 0)
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                return;
            }            
            dtGlgsdkct = dsGlgsdkct.Tables[0];

            // A language other than "V" uses the Ebrowse1 field lists instead of Vbrowse1; part 0
            // configures this browse and part 1 the detail browse.
            sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            if (StartupBase.M_LAN != "V")
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            String sFieldArray = sFieldArrays[0];
            oBrowse = new FormBrowse(SysObj, dtGlgsdkct.DefaultView, sFieldArray);
            // Handled at preview stage so that Space and Ctrl+A reach frmBrw_PreviewKeyDown before
            // the grid acts on them.
            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
            oBrowse.frmBrw.LanguageID = "GlgsbkctBrowse";
            // Modal; the key handlers below run while this call is blocked.
            oBrowse.ShowDialog();
        }

        private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // The same form instance is shown again rather than a new one, with the flag set to
            // mark this as a later display.
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            // Focus is queued at background priority so it runs after the window has been laid out
            // and shown.
            loc.Dispatcher.BeginInvoke(new Action(delegate() { loc.txtNgay_ct1.Focus(); }), DispatcherPriority.Background);
            // Cancelling Closing and hiding instead keeps the form, and its bound dtFilter, alive
            // for later reopenings.
            loc.Closing += (ss, ee) => { ee.Cancel = true; loc.Visibility = Visibility.Hidden; }; 
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            // Pending edits in the tag cell are committed to the data row first; otherwise a box
            // ticked just before F7 would not yet be in the row that the Select below reads.
            if ((oBrowse.DataGrid.ActiveCell != null)) (oBrowse.DataGrid.ActiveRecord as DataRecord).Cells["tag"].EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null && oBrowse.DataGrid.ActiveRecord is DataRecord) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            oBrowse.DataGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            // Queries the table itself, so grid sorting and view filters do not affect which
            // vouchers are selected.
            DataRow[] rows = dtGlgsdkct.Select("tag=true");
            if (rows.Length > 0)
            {
                selected = new string[rows.Length];
                for (int i = 0; i < rows.Length; i++)
                {
                    selected[i] = rows[i]["stt_ctgs"].ToString();
                }
                // The tags are cleared once their stt_ctgs values are copied, so a later F7 starts
                // with nothing selected.
                SelectAll(false);
                SqlCommand cmd = new SqlCommand("exec " + drCommandInfo["store_proc"].ToString().Split('|')[1] + " @stt_ctgs");
                // All selected numbers go in one comma-joined string, e.g. "12,15,40", and the
                // detail procedure returns the lines of all of them at once.
                cmd.Parameters.Add(new SqlParameter("@stt_ctgs", SqlDbType.VarChar)).Value = string.Join(",", selected);
                dsGlgsdkct_detail = SysObj.ExcuteReader(cmd);
                // Removed first, because adding a second table with the name tblSum would throw.
                if (dsGlgsdkct_detail.Tables.Contains("tblSum"))
                    dsGlgsdkct_detail.Tables.Remove("tblSum");
                DataTable tblSum = new DataTable();
                tblSum.TableName = "tblSum";
                tblSum.Columns.Add("sum_ps_no", typeof(decimal));
                // Only detail lines with tag 1 are summed; e.g. tagged ps_no values 100 and 250
                // give 350. With no such line Compute returns DBNull and the sum becomes 0.
                object sumObj = dsGlgsdkct_detail.Tables[0].Compute("Sum(ps_no)", "tag = 1");
                decimal sumPsNo = sumObj is DBNull ? 0m : Convert.ToDecimal(sumObj);
                DataRow dr = tblSum.NewRow();
                dr["sum_ps_no"] = sumPsNo;
                tblSum.Rows.Add(dr);
                // FrmPrint copies dsGlgsdkct_detail when it loads, so this table must already be
                // in place before the form is shown.
                dsGlgsdkct_detail.Tables.Add(tblSum.Copy());

                
                string sFieldArray1 = sFieldArrays[1];
                FrmPrint oBrowse1 = new FrmPrint();
                if (StartupBase.M_LAN != "V") oBrowse1.Title = "Print";
                oBrowse1.ShowDialog();
            }
            else
            {
                // Nothing is tagged, so the user is told to tag vouchers first and no query runs.
                ExMessageBox.Show(967, SysObj, "Phải đánh dấu chọn trước khi in!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
        }

        private void oBrowse_F5(object sender, EventArgs e)
        {
            // Unlike F7, F5 ignores tags and shows only the active voucher's lines.
            if (oBrowse.ActiveRecord != null)
            {
                SqlCommand cmd = new SqlCommand("exec " + drCommandInfo["store_proc"].ToString().Split('|')[1] + " @stt_ctgs");
                cmd.Parameters.Add(new SqlParameter("@stt_ctgs", SqlDbType.VarChar)).Value = (oBrowse.ActiveRecord.DataItem as DataRowView)["stt_ctgs"].ToString();
                dsGlgsdkct_detail = SysObj.ExcuteReader(cmd);
                string sFieldArray1 = sFieldArrays[1];
                FormBrowse oBrowse1 = new FormBrowse(SysObj, dsGlgsdkct_detail.Tables[0].DefaultView, sFieldArray1);
                oBrowse1.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
                if (M_LAN != "V") oBrowse1.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
                oBrowse1.frmBrw.LanguageID = "GlgsbkctBrowse2";
                // Lines whose tag is "1" are shown with a distinct row colour.
                oBrowse1.SetRowColorByTag("tag", "1");
                oBrowse1.ShowDialog();
            }
        }

        private void oBrowse_ct_F7(object sender, EventArgs e)
        {
            FrmPrint oBrowse1 = new FrmPrint();
            if (StartupBase.M_LAN != "V") oBrowse1.Title = "Print";
            oBrowse1.ShowDialog();
        }

        public static SqlCommand cmdCtgs;
        public static string[] selected;
        public static DataSet dsGlgsdkct_detail;
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Passing true re-runs the saved cmdCtgs with its parameters unchanged.
            Reload(true);
        }
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Space without modifiers and Ctrl+A are handled; every other key goes on to the
            // grid.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Space:
                        SelectEntry();
                        break;
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.A:
                        SelectAll(true);
                        break;
                }
            }
        }

        /// <summary>
        /// With true, re-runs the saved command and rebinds while keeping the cursor position; with
        /// false, rebuilds the command from the filter form's current values and rebinds.
        /// </summary>
        public static void Reload(bool isFirstLoad)
        {
            if (isFirstLoad)
            {
                dsGlgsdkct = JalroTra.StartupBase.SysObj.ExcuteReader(cmdCtgs);
                // A failed query returns early and leaves the grid showing the old data.
                if (dsGlgsdkct == null || dsGlgsdkct.Tables.Count == 0) return;
                int index = 0;
                // The position is taken before rebinding, because clearing DataSource resets the
                // active record.
                if (oBrowse.DataGrid.ActiveRecord != null) index = oBrowse.DataGrid.ActiveRecord.Index;
                dtGlgsdkct = dsGlgsdkct.Tables[0];
                oBrowse.DataGrid.DataSource = null;
                oBrowse.DataGrid.DataSource = dtGlgsdkct.DefaultView;
                // The old position is clamped: -1 goes to the first record and an index past the
                // end goes to the last, e.g. 5 with three records selects record 2.
                if (oBrowse.DataGrid.Records.Count > 0)
                {
                    if (index == -1) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
                    else if (index >= oBrowse.DataGrid.Records.Count) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                    else oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
                }
            }
            else
            {
                // Repeats the steps Show takes after the filter dialog, using the values now in
                // the filter form.
                _ngay_ctgs1 = Convert.ToDateTime(dtFilter.Rows[0]["ngay_ct1"]);
                _ngay_ctgs2 = Convert.ToDateTime(dtFilter.Rows[0]["ngay_ct2"]);
                Ma_dvcs = loc.txtMa_dvcs.Text;
                SysObj.SetSysvar("M_NGAY_CT1", _ngay_ctgs1);
                SysObj.SetSysvar("M_NGAY_CT2", _ngay_ctgs2);
                cmdCtgs = new SqlCommand("exec " + drCommandInfo["store_proc"].ToString().Split('|')[0] + " @ngay_ct1, @ngay_ct2, @so_ct1, @so_ct2, @ma_dvcs");
                cmdCtgs.Parameters.Add(new SqlParameter("@ngay_ct1", SqlDbType.VarChar)).Value = _ngay_ctgs1.ToString("yyyyMMdd");
                cmdCtgs.Parameters.Add(new SqlParameter("@ngay_ct2", SqlDbType.VarChar)).Value = _ngay_ctgs2.ToString("yyyyMMdd");
                cmdCtgs.Parameters.Add("@so_ct1", SqlDbType.VarChar).Value = loc.txtTu_so_CTGS.Text;
                cmdCtgs.Parameters.Add("@so_ct2", SqlDbType.VarChar).Value = loc.txtDen_so_CTGS.Text;
                cmdCtgs.Parameters.Add(new SqlParameter("@ma_dvcs", SqlDbType.VarChar)).Value = loc.txtMa_dvcs.Text.ToString().Trim();
                cmdCtgs.CommandType = CommandType.Text;
                dsGlgsdkct = JalroTra.StartupBase.SysObj.ExcuteReader(cmdCtgs);
                dtGlgsdkct = dsGlgsdkct.Tables[0];
                oBrowse.frmBrw.oBrowse.DataSource = dtGlgsdkct.DefaultView;
                // Existing summary definitions are cleared before UpdateSumaryFields runs on the
                // new data.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
        }

        private void SelectEntry()
        {
            // Only real data records carry a tag; any other record type is ignored.
            DataRecord dr = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (dr == null || dr.RecordType != RecordType.DataRecord) return;
            Cell c = dr.Cells["tag"];
            // A null or DBNull tag is set to false; a value that is already set is flipped, true
            // to false and false to true.
            if (c.Value == null || c.Value is DBNull) c.Value = false;
            else c.Value = !(Boolean)c.Value;
        }

        private void SelectAll(bool tag)
        {
            DataRecord dr;
            // Each data record's tag is set, taken out of edit mode and written to its row, so a
            // following dtGlgsdkct.Select sees the change; records that are not DataRecord are
            // skipped.
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                dr = oBrowse.DataGrid.Records[i] as DataRecord;
                if (dr != null)
                {
                    dr.Cells["tag"].Value = tag;
                    dr.Cells["tag"].EndEditMode();
                    dr.Update();
                }
            }
        }
    }
}
