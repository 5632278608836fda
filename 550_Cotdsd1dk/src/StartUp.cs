/*
 * Runs a report. Run reads system options and the command row for the current menu, then opens the
 * criteria form modally. The form calls CallGridCOTDSD1DK, which on the first call builds a
 * stored-procedure command, loads detail, total and one-row info tables, and opens a browse grid
 * whose columns come from fieldShow. On later calls it reuses the same static command with new
 * values and rebinds the grid that is already open. Grid key events drive the rest: CTRL_R reruns
 * with the form's current values, CTRL_L shows the form again for new criteria, and F7 previews a
 * report from a filtered copy of the data. All of these share state through static fields, so Run
 * must set commandInfo and the form before any of them is used.
 */
using System;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using System.Data;
using JalroTra;
using System.Windows;
using Infragistics;
using System.Data.SqlClient;
using System.Data.OleDb;
using SmErrorLib;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter;
using SmReport;
using Infragistics.Windows.Editors;
namespace Cotdsd1dk
{
    class StartUp: StartupBase
    {
        /// <summary>
        /// Created only on the first load; the refresh path and every key handler use it, so they
        /// assume a first load has already happened.
        /// </summary>
        public static FormBrowse oBrowse;
        /// <summary>
        /// Stays -1 until CallGridCOTDSD1DK runs, then holds 1 when kindReport is true and 2
        /// otherwise; fieldShow and the F7 report both read it.
        /// </summary>
        public static int kindStyleReport = -1;
        public static FrmCOTDSD1DK _frmCOTDSD1DK;
        /// <summary>
        /// Set to true only after the grid dialog returns, which lets the Closing handler added in
        /// oBrowse_CTRL_L stop cancelling the form's close.
        /// </summary>
        private static bool browseClosed;
        public static string tableList = "v_dmtd";
        /// <summary>
        /// The row for the current menu, from which the titles (bar, bar2), the procedure name, the
        /// report file and the Vbrowse/Ebrowse column lists are read.
        /// </summary>
        public static DataRow commandInfo;
        public override void Run()
        {
            StartupBase.Namespace = "Cotdsd1dk";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                // If no row comes back, nothing is shown and Run simply returns.
                commandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                if (commandInfo != null)
                {
                    _frmCOTDSD1DK = new FrmCOTDSD1DK();
                    browseClosed = false;

                    // The title comes from bar when M_LAN is "V" and from bar2 otherwise; the same
                    // choice is made later for the grid title.
                    if (M_LAN != "V")
                _frmCOTDSD1DK.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                else
                _frmCOTDSD1DK.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar"].ToString());

                    // Modal: Run does not return until the form closes, which in the first-load
                    // path happens after the grid dialog ends.
                    _frmCOTDSD1DK.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any exception in setup or in the dialogs opened from it is passed to ErrorLog
                // rather than thrown to the caller.
                ErrorLog.CatchMessage(ex);
            }
        }
        
        
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        /// <summary>
        /// Shared by every call; parameters are added only on the first load, and later calls find
        /// them by name.
        /// </summary>
        static System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Both paths fill dsReport with the procedure's first two tables plus a one-row info
        /// table, named tbDetail, tbTongDorsarel and tbInfo, then show tbDetail in the grid.
        /// </summary>
        public static void CallGridCOTDSD1DK(bool isFirstLoad,object EndDate, string strFilter, string strCondition, string Kieu_bc,bool kindReport)
        {
            kindStyleReport = (kindReport)?1:2;

            // Computed before the branch because both the new grid and the rebuilt field layout
            // need the column list.
            string iCommand_zone = fieldShow(kindStyleReport, Kieu_bc);
            if (isFirstLoad)
            {
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @date, @filter, @condition, @loaiTD";
                // A non-empty EndDate is cast to DateTime and sent as eight digits in year, month,
                // day order; an EndDate whose text is empty sends an empty string.
                cmd.Parameters.Add("@date", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@filter", SqlDbType.NVarChar).Value = strFilter;
                cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = strCondition;
                cmd.Parameters.Add("@loaiTD", SqlDbType.Int).Value = Kieu_bc;
                // The procedure's result must hold at least two tables, because indexes 0 and 1
                // are renamed next.
                dsReport = StartupBase.SysObj.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbDetail";
                dsReport.Tables[1].TableName = "tbTongDorsarel";
                dsReport.Tables.Add(CreateTableInfo(_frmCOTDSD1DK.txtTaiKhoan.Text.ToString(), _frmCOTDSD1DK.tblTen_tk.Text.ToString(), (Convert.ToDateTime(EndDate)).Date.ToShortDateString(),_frmCOTDSD1DK.txtDCK.Value.ToString()));
                oBrowse = new FormBrowse(StartupBase.SysObj, dsReport.Tables[0].DefaultView,iCommand_zone);
                oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                // The grid is read-only; rows can be viewed and filtered but not edited.
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                if (StartupBase.M_LAN != "V")
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar2"].ToString());

            }
            else
            {
                // Only the values change here, which relies on the parameters added by an earlier
                // first-load call.
                cmd.Parameters["@date"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters["@filter"].Value = strFilter;
                cmd.Parameters["@condition"].Value = strCondition;
                cmd.Parameters["@loaiTD"].Value = Kieu_bc;

                // The info table is rebuilt from the current criteria before dsReport is replaced,
                // and added as Tables[2].
                DataTable tbInfo = CreateTableInfo(_frmCOTDSD1DK.txtTaiKhoan.Text.ToString(), _frmCOTDSD1DK.tblTen_tk.Text.ToString(), (Convert.ToDateTime(EndDate)).Date.ToShortDateString(), _frmCOTDSD1DK.txtDCK.Value.ToString());
                dsReport = StartupBase.SysObj.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbDetail";
                dsReport.Tables[1].TableName = "tbTongDorsarel";
                dsReport.Tables.Add(tbInfo);

                // The old layout is cleared and rebuilt before the new DataSource is set, so the
                // grid's fields follow the new column list, which depends on Kieu_bc and
                // kindReport.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fLayout = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView,iCommand_zone, dsReport.Tables[0]);
                oBrowse.DataGrid.FieldLayouts.Add(fLayout);
                LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, iCommand_zone);
                oBrowse.DataGrid.DataSource = dsReport.Tables[0].DefaultView;
                // The summaries are cleared and then rebuilt by UpdateSumaryFields against the new
                // data.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }

            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "Cotdsd1dk_0";
                // Blocks until the grid closes; the refresh calls made from its key handlers run
                // inside this dialog.
                oBrowse.ShowDialog();
                browseClosed = true;
                // Since browseClosed is now true, the Closing handler no longer cancels, so this
                // call really closes the form and Run's ShowDialog returns.
                _frmCOTDSD1DK.Close();
            }
        }
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // The form is reused to edit the criteria, so a later run goes through the refresh
            // path. While the grid is open, closing is cancelled and the form is only hidden, so its
            // fields stay readable.
            _frmCOTDSD1DK.isFirstLoad = false;
            _frmCOTDSD1DK.Visibility = Visibility.Visible;
            _frmCOTDSD1DK.txtKieuBc.Focus();
            _frmCOTDSD1DK.Closing += delegate(object ss, CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmCOTDSD1DK.Visibility = Visibility.Hidden;
            };
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            #region function oBrowse_F7
            string Exp = string.Empty;
            Exp = commandInfo["rep_file"].ToString().Trim();
            // The copy keeps all three tables, and DSCopyWithFilter then reduces tbDetail in the
            // copy to match the grid's current filter, so the preview shows what the grid shows.
            DataSet ds_F7 = dsReport.Copy();
            // kindStyleReport selects the report style that matches the layout the grid was last
            // built with.
            ReportManager oLocation = new ReportManager(StartupBase.SysObj, Exp, kindStyleReport);
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds_F7, "tbDetail");
            oLocation.Preview(ds_F7);
            #endregion
        }
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // When txtDCK is "1" the value from StartOfPeriod is sent as the end date; otherwise
            // the value from EndOfPeriod is sent. The year and period are read from txtnam and
            // txtky.
            DateTime dateEnd = LorlaNor.NgayTC.StartOfPeriod(int.Parse(_frmCOTDSD1DK.txtnam.Text.ToString()), int.Parse(_frmCOTDSD1DK.txtky.Text.Trim()));
            DateTime dateStart = LorlaNor.NgayTC.EndOfPeriod(int.Parse(_frmCOTDSD1DK.txtnam.Text.ToString()), int.Parse(_frmCOTDSD1DK.txtky.Text.Trim()));
            string filter = _frmCOTDSD1DK.getFilter();
            string condition = _frmCOTDSD1DK.getCondition();
            // cbMau_bc must hold "True" or "False", since bool.Parse throws on any other text.
            CallGridCOTDSD1DK(false, _frmCOTDSD1DK.txtDCK.Value.ToString() == "1" ? dateEnd : dateStart, filter, condition, _frmCOTDSD1DK.txtKieuBc.Value.ToString(), bool.Parse(_frmCOTDSD1DK.cbMau_bc.Value.ToString()));
        }

        /// <summary>
        /// Builds a one-row table: each column's DefaultValue carries one value, and the single
        /// NewRow added at the end takes all of them.
        /// </summary>
        public static DataTable CreateTableInfo(string ma_tk, string ten_tk, object ngay,string dau_cuoi)
        {
            DataTable table = new DataTable();
            table.TableName = "tbInfo";
            DataColumn col = new DataColumn();
            col = new DataColumn("tk", typeof(string));
            col.DefaultValue = ma_tk.Trim();
            table.Columns.Add(col);
            col = new DataColumn("ten_tk", typeof(string));
            col.DefaultValue = ten_tk.Trim();
            table.Columns.Add(col);
            col = new DataColumn("ngay_ct2", typeof(string));
            col.DefaultValue = ngay;
            table.Columns.Add(col);
            col = new DataColumn("M_IP_TIEN", typeof(string));
            col.DefaultValue = M_IP_TIEN;
            table.Columns.Add(col);
            col = new DataColumn("M_IP_TIEN_NT", typeof(string));
            col.DefaultValue = M_IP_TIEN_NT;
            table.Columns.Add(col);
            col = new DataColumn("DC", typeof(string));
            col.DefaultValue = dau_cuoi;
            table.Columns.Add(col);
            DataRow row = table.NewRow();
            table.Rows.Add(row);
            return table;
        }


        /// <summary>
        /// Returns 0 when value is null or its text does not parse, because TryParse leaves result
        /// at 0 on failure.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);
            return result;
        }
        /// <summary>
        /// Picks Vbrowse1/2 or Ebrowse1/2 by the M_LAN option and kindReport, and keeps only the
        /// text before the first '|'. With any other kindReport the list stays empty and an empty
        /// string is returned.
        /// </summary>
        public static string fieldShow(int kindReport,string Kieu_bc)
        {
            string iCommand_LAN_res = string.Empty;

            string[] iCommandLAN_split;

            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    if (kindReport == 1)
                    {
                        iCommand_LAN_res = commandInfo["Vbrowse1"].ToString();
                        iCommandLAN_split = iCommand_LAN_res.Split('|');
                        iCommand_LAN_res = iCommandLAN_split[0];
                    }
                        
                    else if(kindReport == 2)
                    {
                        iCommand_LAN_res = commandInfo["Vbrowse2"].ToString();
                        iCommandLAN_split = iCommand_LAN_res.Split('|');
                        iCommand_LAN_res = iCommandLAN_split[0];
                    }
                    break;               
                default:
                    if (kindReport == 1)
                    {
                        iCommand_LAN_res = commandInfo["Ebrowse1"].ToString();
                        iCommandLAN_split = iCommand_LAN_res.Split('|');
                        iCommand_LAN_res = iCommandLAN_split[0];
                    }
                    else if (kindReport == 2)
                    {
                        iCommand_LAN_res = commandInfo["Ebrowse2"].ToString();
                        iCommandLAN_split = iCommand_LAN_res.Split('|');
                        iCommand_LAN_res = iCommandLAN_split[0];
                    }
                    break;
            }
            // Each ';'-separated entry is tested by prefix. For example, with Kieu_bc "1",
            // "a;nh_td1x;b|rest" becomes "a;nh_td1x;b" and then "a;b".
            string[] aString = iCommand_LAN_res.Split(';');
            for (int i = 0; i < aString.Length; i++)
            {
                switch(Kieu_bc)
                {
                    case "0":
                        // Case "0" replaces the nh_td_21..23 and nh_td_31..33 entries by "aaa";
                        // every other entry is kept.
                        if (aString[i].StartsWith("nh_td_21") || aString[i].StartsWith("nh_td_22") || aString[i].StartsWith("nh_td_23") || aString[i].StartsWith("nh_td_31") || aString[i].StartsWith("nh_td_32") || aString[i].StartsWith("nh_td_33"))
                        {
                            aString[i] = "aaa";
                        }
                        break;
                    // Case "1" keeps the nh_td_21..23 entries and drops the nh_td1..3 and
                    // nh_td_31..33 ones.
                    case "1":
                        if (aString[i].StartsWith("nh_td1") || aString[i].StartsWith("nh_td2") || aString[i].StartsWith("nh_td3") || aString[i].StartsWith("nh_td_31") || aString[i].StartsWith("nh_td_32") || aString[i].StartsWith("nh_td_33"))
                        {
                            aString[i] = "aaa";
                        }
                        break;
                    // Case "2" keeps the nh_td_31..33 entries and drops the nh_td_21..23 and
                    // nh_td1..3 ones.
                    case "2":
                        if (aString[i].StartsWith("nh_td_21") || aString[i].StartsWith("nh_td_22") || aString[i].StartsWith("nh_td_23") || aString[i].StartsWith("nh_td1") || aString[i].StartsWith("nh_td2") || aString[i].StartsWith("nh_td3"))
                        {
                            aString[i] = "aaa";
                        }
                        break;
                    // Any other Kieu_bc drops all nine prefix groups.
                    default:
                        if (aString[i].StartsWith("nh_td_21") || aString[i].StartsWith("nh_td_22") || aString[i].StartsWith("nh_td_23") || aString[i].StartsWith("nh_td1") || aString[i].StartsWith("nh_td2") || aString[i].StartsWith("nh_td3") || aString[i].StartsWith("nh_td_31") || aString[i].StartsWith("nh_td_32") || aString[i].StartsWith("nh_td_33"))
                        {
                            aString[i] = "aaa";
                        }   
                        break;
                }
            }
            // Every "aaa" placeholder is dropped before the entries are joined, including a
            // leading one.
            iCommand_LAN_res =  string.Join(";", Array.FindAll(aString, delegate(string s) { return s != "aaa"; }));
            return iCommand_LAN_res;
        }
    }
}
