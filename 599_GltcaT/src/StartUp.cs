using System;
using System.Collections.Generic;
using System.Linq;
using LorlaNor;
using LorlaNor.SM;
using System.Windows;
using System.Data;
using JalroTra;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;

using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Input;
using System.Data.SqlClient;
using StringBrowseCompare = Gltca99T.StringBrowseCompare;

namespace GltcaT
{
    /// <summary>
    /// StartUp of GltcaT, after the siblings 527_GltccT and 601_GltcdT (and Gltca99T's, whose report
    /// it shares): filter GltcaTLoc with template key Gltca, browse, F5 detail, F7 print GltcaTIn.
    /// </summary>
    public class StartUp : StartupBase
    {

        public static DataSet dsGltcaT;
        public static DataRow drCommandInfo;
        public static DataTable dtInfo;
        public static DataTable dtFilter = new DataTable("Filter");
        public static DataTable dtGltcaT;
        public static SqlCommand cmdQuery;
        private static int mau_bc_nt = 0;
        private GltcaTLoc loc;
        public static string[] sFieldArrays;
        DateTime _ngay_ct1;
        DateTime _ngay_ct2;
        DateTime _ngay_ct3;
        DateTime _ngay_ct4;
        public static string M_MAU_TT_QD = "";
        public static string M_ma_nt0 = "VND";
        private static string sIp_gia;
        private static string sIp_gia_nt;
        private static string sIp_tien;
        private static string sIp_tien_nt;
        private static string sIp_sl;
        private static string sNum_separator;
        private static string sMau_report = "";
        private static string _ma_dvcs = "";
        public static string TemplateFields = "";
        public static DateTime M_ngay_ct0;
        public static DateTime Ngay_ct0;
        public static bool _Luy_ke = false;
        public static int Month;
        public static int Year;
        public static int Kieu_bc;
        public static string[] pivotFields;
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static int kindStyleReport;

        public static DataTable dt_Bieu_Do;
        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "GltcaT";
            Show(Menu_Id);
        }

        public static string M_Ip_Tien
        {
            get { return sIp_tien; }
        }

        public static string M_Ip_Tien_nt
        {
            get { return sIp_tien_nt; }
        }
        /// <summary>
        /// Loads the money formats early so NumToString can be used before Show runs. If loading
        /// fails, they stay null and decimal.ToString falls back to its general format.
        /// </summary>
        static StartUp()
        {
            try
            {
                SysLib.RemotingClient.InitClientRemoteObject(ref SysObj);
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
            }
            catch
            {
            }

        }

        /// <summary>
        /// Columns are added to the static dtFilter here, so this must run only once per process.
        /// Cancelling the filter dialog, or getting no result, ends the process.
        /// </summary>
        private void Show(string id)
        {
            M_MAU_TT_QD = SysObj.GetOption("M_MAU_TT_QD").ToString();
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);

            sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
            sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
            sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
            sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
            sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
            sIp_sl = (string)SysObj.GetOption("M_IP_SL");

            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            Ngay_ct0 = DateTime.Today.AddDays(-27);
            M_ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            string sdt_gd = SysObj.GetOption("M_TEN_GD").ToString();
            string sdt_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                return;
            }

            dtInfo = new DataTable("tbInfo");

            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            dtInfo.Columns.Add(new DataColumn("ngay_ct0", typeof(DateTime)));
            dtInfo.Columns.AddRange(new DataColumn[] { new DataColumn("kieu_bc", typeof(int)) });
            dtInfo.Columns.AddRange(new DataColumn[] { new DataColumn("ky_bc", typeof(int)) });

            dtInfo.Columns.Add("M_IP_TIEN");
            dtInfo.Columns.Add("M_IP_TIEN_NT");

            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct1", typeof(DateTime)),
                                                         new DataColumn("ngay_ct2", typeof(DateTime))});

            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct3", typeof(DateTime)),
                                                         new DataColumn("ngay_ct4", typeof(DateTime))});
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("luy_ke", typeof(Boolean))});
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau_bc", typeof(int))});
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("chon_mau", typeof(string))});

            dtFilter.Columns.Add(new DataColumn("ngay_ct0", typeof(DateTime)));
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("kieu_bc", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ky_bc", typeof(int)) });

            // Values follow the column order above: ngay_ct1, ngay_ct2, ngay_ct3, ngay_ct4,
            // luy_ke, mau_bc, chon_mau, ngay_ct0, kieu_bc, ky_bc. The defaults are kieu_bc 2 and
            // ky_bc 4 from today minus 27 days, so the four 7-day periods end today: start + 4*7 -
            // 1 = today.
            dtFilter.Rows.Add(this._ngay_ct1, this._ngay_ct2, null, null, _Luy_ke, 1, "GltcaT", Ngay_ct0, 2, 4);

            if (M_LAN == "V")
            {
                sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            }
            else
            {
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            }
            // The browse spec is "|"-separated. Segments 0, 1, 2, 3 and 4 are all indexed, so it
            // needs at least five. Segment 1 is the detail layout, and segment 3 is read here
            // before the filter dialog.
            TemplateFields = sFieldArrays[3];
            loc = new GltcaTLoc();
            this.loc.DataContext = dtFilter; //filter parametters
            loc.Xuly = this;

            loc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (M_LAN != "V")
            {
                loc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            }
            if (!(bool)loc.ShowDialog())
            {
                Environment.Exit(0);
                return;
            }


            GenSql();
            dsGltcaT = Sql.ExcuteReader(StartUp.cmdQuery);

            if (dsGltcaT == null || dsGltcaT.Tables.Count == 0)
            {
                Environment.Exit(0);
                return;
            }
            StartUp.dtGltcaT = StartUp.dsGltcaT.Tables[0];
            // The filter table is attached to the result set so it travels with it; the refresh in
            // CTRL_R moves it to the new set.
            StartUp.dsGltcaT.Tables.Add(dtFilter);

            dtInfo.Rows.Add(this._ngay_ct1, this._ngay_ct2, sdt_gd, sdt_ktt, Ngay_ct0, Kieu_bc, dtFilter.Rows[0]["ky_bc"], StartUp.sIp_tien, StartUp.sIp_tien_nt);
            mau_bc_nt = JalroTra.Sys.Data.ToInt(loc.M_MAU_BC_NT);
            kindStyleReport = JalroTra.Sys.Data.ToInt(loc.M_MAU_BC_NT);
            if (M_LAN == "V")
            {
                if (kindStyleReport == 0)
                {
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                }
                else
                {
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                }
            }
            else
            {
                if (kindStyleReport == 0)
                {
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                }
                else
                {
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
                }
            }


            // The cumulative flag is reread from the filter row because the dialog edits that row
            // directly.
            _Luy_ke = (bool)dtFilter.Rows[0]["luy_ke"];
            string columnFields;

            if (_Luy_ke)
            {
                columnFields = sFieldArrays[2];
            }
            else
            {
                columnFields = sFieldArrays[0];
            }

            // The column spec is the fixed head (cumulative or not), then one column per pivot
            // field from the second result table, then the fixed tail in segment 4.
            columnFields += GetStringBrowse(dsGltcaT.Tables[1]) + ";" + sFieldArrays[4];

            oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, StartUp.dtGltcaT.DefaultView, columnFields);
            oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(_browser_F5);
            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(_browser_F7);
            oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);

            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V")
            {
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
            }
            //Filter chỉ lấy các dòng được chọn
            RecordFilter inCkFilter = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
            // The same condition is applied again after a refresh because clearing the field
            // layouts drops it.
            ComparisonCondition inCkCondition = new ComparisonCondition();
            inCkCondition.ComparisonOperator = ComparisonOperator.Equals;
            inCkCondition.CompareValue = 1;
            inCkFilter.Conditions.Add(inCkCondition);
            oBrowse.frmBrw.LanguageID = "GltcaTBrowse";

            oBrowse.ShowDialog();

            Environment.Exit(0);
        }

        /// <summary>
        /// Reopens the filter window for a new query without treating it as the first load.
        /// </summary>
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            // Focus is deferred to Background priority so it applies after the window has become
            // visible.
            loc.Dispatcher.BeginInvoke(new Action(() => loc.cboKieu_bc.Focus()), System.Windows.Threading.DispatcherPriority.Background);
        }
        public void GenSql()
        {
            _ngay_ct1 = DateTime.Parse(loc.M_NGAY_CT1.ToString());
            switch (loc.cboKieu_bc.Value.ToString())
            {
                case "1":
                    // The end date is the last day of the last period, inclusive. For example, 3
                    // monthly periods from 01/01 give AddMonths(3) = 01/04, minus one day = 31/03.
                    // Any other type value leaves _ngay_ct2 as it was.
                    _ngay_ct2 = _ngay_ct1.AddDays(Convert.ToDouble(loc.txtKy_bc.nValue)).AddDays(-1);
                    break;

                case "2":
                    _ngay_ct2 = _ngay_ct1.AddDays(Convert.ToDouble(loc.txtKy_bc.nValue * 7)).AddDays(-1);
                    break;

                case "3":
                    _ngay_ct2 = _ngay_ct1.AddMonths(Convert.ToInt16(loc.txtKy_bc.nValue)).AddDays(-1);
                    break;

                case "4":
                    _ngay_ct2 = _ngay_ct1.AddMonths(Convert.ToInt16(loc.txtKy_bc.nValue * 3)).AddDays(-1);
                    break;

                case "5":
                    _ngay_ct2 = _ngay_ct1.AddMonths(Convert.ToInt16(loc.txtKy_bc.nValue * 6)).AddDays(-1);
                    break;
            }
            object temp;
            temp = dtFilter.Rows[0]["ngay_ct3"];
            // A blank comparison range defaults to the same dates one year earlier.
            if (temp == null || temp is System.DBNull)
                _ngay_ct3 = _ngay_ct1.AddMonths(-12);
            else
                _ngay_ct3 = (DateTime)dtFilter.Rows[0]["ngay_ct3"];

            temp = dtFilter.Rows[0]["ngay_ct4"];
            if (temp == null || temp is System.DBNull)
                _ngay_ct4 = _ngay_ct2.AddMonths(-12);
            else
                _ngay_ct4 = (DateTime)dtFilter.Rows[0]["ngay_ct4"];


            sMau_report = dtFilter.Rows[0]["chon_mau"].ToString().Trim();
            _ma_dvcs = loc.txtMaDVCS.Text.Trim();
            Ngay_ct0 = loc.txtNgay_ct0.dValue;
            //:Create cmdQuery input
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Ngay_ct0", SqlDbType.SmallDateTime).Value = Ngay_ct0;
            // The trailing "%" makes the unit code a prefix match, so an empty code selects every
            // unit.
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
            cmdQuery.Parameters.Add("@Luyke", SqlDbType.Bit).Value = dtFilter.Rows[0]["luy_ke"];
            cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
            // Assigning the static Kieu_bc here as well matters: GetDateStr reads it when the
            // column captions are built, so GenSql must run before GetStringBrowse.
            cmdQuery.Parameters.Add("@Kieu_bc", SqlDbType.VarChar).Value = Kieu_bc = (int)dtFilter.Rows[0]["kieu_bc"];
            cmdQuery.Parameters.Add("@Ky_bc", SqlDbType.VarChar).Value = loc.txtKy_bc.nValue;
            // The advanced filter is sent only when it says something; an empty filter or one
            // containing "1=1" leaves the parameter off the command entirely.
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && loc.AdvanceFilter.IndexOf("1=1") == -1)
            {
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = loc.AdvanceFilter;
            }
        }

        private string GetStringBrowse(DataTable dataTable)
        {
            if (dataTable.Rows.Count == 0)
            {
                return "";
            }
            string fieldString = dataTable.Rows[0][0].ToString();
            if (fieldString == "")
            {
                return "";
            }
            string convertString = "";
            pivotFields = fieldString.Split(';');
            Array.Sort(pivotFields, new StringBrowseCompare());
            foreach (string pivotField in pivotFields)
            {
                convertString += ConvertStringBrowse(pivotField.Trim());
            }

            return convertString;
        }

        private string ConvertStringBrowse(string item)
        {

            // A segment must be non-empty. "A"+n and "B"+n need a numeric period after the letter,
            // and bracketed items need at least four characters.
            string type = item.Substring(0, 1);
            string browse = ";" + item + ":H=";
            if (type == "[")
            {
                // For a bracketed item such as "[T_A]", only the three inner characters become the
                // field name.
                browse = ";" + item.Substring(1, 3) + ":H=";
            }

            switch (type)
            {
                case "A":
                    if (M_LAN == "V")
                    {
                        browse += GetDateStr(int.Parse(item.Substring(1))) + " (n.tệ):N1:I0";
                    }
                    else
                    {
                        browse += "FC " + GetDateStr(int.Parse(item.Substring(1))) + ":N1:I0";
                    }
                    // The foreign-currency columns are kept in the layout but hidden (":IV") when
                    // the base-currency form is chosen.
                    if(mau_bc_nt == 0)
                    {
                        browse += ":IV";
                    }
                    break;
                case "B":
                    browse += GetDateStr(int.Parse(item.Substring(1))) + ":N0:I0";
                    break;
                default:
                    type = item.Substring(1, 3);
                    switch (type)
                    {
                        case "T_A":
                            if (M_LAN == "V")
                                browse += "Tổng cộng n.tệ:N1:I0";
                            else
                                browse += "FC total:N1:I0";
                            if (mau_bc_nt == 0)
                            {
                                browse += ":IV";
                            }
                            break;
                        case "T_B":
                            if (M_LAN == "V")
                                browse += "Tổng cộng:N0:I0";
                            else
                                browse += "Total:N0:I0";
                            break;
                        default:
                            // Unrecognised bracketed items produce no column at all.
                            return "";
                    }
                    break;
            }
            return browse;

        }

        /// <summary>
        /// Builds the caption of pivot column number period, counted from 1 at Ngay_ct0. For
        /// example, monthly with Ngay_ct0 15/01 and period 2 gives "15/02/yyyy -&gt; 14/03/yyyy".
        /// An unknown Kieu_bc gives an empty caption.
        /// </summary>
        private string GetDateStr(int period)
        {
            DateTime dt1, dt2;
            dt1 = dt2 = Ngay_ct0;
            switch (Kieu_bc)
            {
                case 1:
                    // Day type shows one date, so period 3 is Ngay_ct0 plus 2 days.
                    if (period > 1) { dt1 = dt2 = Ngay_ct0.AddDays(period - 1); }
                    break;
                case 2:
                    if (period > 1) { dt1 = Ngay_ct0.AddDays((period - 1) * 7); }
                    dt2 = Ngay_ct0.AddDays(period * 7).AddDays(-1);
                    break;
                case 3:
                    if (period > 1) { dt1 = Ngay_ct0.AddMonths((period - 1)); }
                    dt2 = Ngay_ct0.AddMonths(period).AddDays(-1);
                    break;
                case 4:
                    if (period > 1) { dt1 = Ngay_ct0.AddMonths((period - 1) * 3); }
                    dt2 = Ngay_ct0.AddMonths(period * 3).AddDays(-1);
                    break;
                case 5:
                    if (period > 1) { dt1 = Ngay_ct0.AddMonths((period - 1) * 6); }
                    dt2 = Ngay_ct0.AddMonths(period * 6).AddDays(-1);
                    break;
                default:
                    {
                        return "";
                    }
            }
            if (Kieu_bc == 1)
            {
                return dt2.ToString("dd/MM/yyyy");
            }
            return dt1.ToString("dd/MM/yyyy") + " -> " + dt2.ToString("dd/MM/yyyy");
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (BasicGridView)sender;
            grid.RecordsInViewChanged +=
             (object s, RecordsInViewChangedEventArgs args) =>
             {
                 for (int i = 0; i < grid.Records.Count; i++)
                 {
                     DataRecord record = grid.Records[i] as DataRecord;
                     if (record != null)
                     {
                         RecordPresenter recordPresenter = RecordPresenter.FromRecord(record);
                         if (recordPresenter != null && record.RecordType == RecordType.DataRecord)
                         {
                             // The weight is set both ways so a presenter never keeps the bold of
                             // a record it showed earlier.
                             if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                             {
                                 recordPresenter.FontWeight = FontWeights.Bold;
                             }
                             else
                             {
                                 recordPresenter.FontWeight = FontWeights.Normal;
                             }
                         }
                     }
                 }
             };
            // Unhooking after the first load keeps the RecordsInViewChanged handler from being
            // attached again if the grid reloads.
            grid.Loaded -= DataGrid_Loaded;
        }
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet _dsGltcaT = Sql.ExcuteReader(cmdQuery);
            if (dsGltcaT == null || _dsGltcaT == null)
            {
                return;
            }

            DataTable table;
            // A DataTable can belong to only one DataSet at a time, so each table beyond the fresh
            // result's count (the filter table added in Show) is removed from the old set before
            // it is added to the new one.
            for (int t = _dsGltcaT.Tables.Count; t < dsGltcaT.Tables.Count; t++)
            {
                table = dsGltcaT.Tables[t];
                dsGltcaT.Tables.RemoveAt(t);
                _dsGltcaT.Tables.Add(table);
            }
            dsGltcaT = _dsGltcaT;
            dtGltcaT = dsGltcaT.Tables[0];
            // A refresh always returns to the base-currency form, so the foreign-currency columns
            // become hidden again and the browse1 specs apply.
            mau_bc_nt = 0;
            kindStyleReport = 0;
            if (M_LAN == "V")
            {
                if (kindStyleReport == 0)
                {
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                }
                else
                {
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                }
            }
            else
            {
                if (kindStyleReport == 0)
                {
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                }
                else
                {
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
                }
            }
            _Luy_ke = (bool)dtFilter.Rows[0]["luy_ke"];
            string columnFields;
            if (_Luy_ke)
            {
                columnFields = sFieldArrays[2].ToString();
            }
            else
            {
                columnFields = sFieldArrays[0].ToString();
            }
            columnFields += GetStringBrowse(dsGltcaT.Tables[1]) + ";" + sFieldArrays[4].ToString();

            // The pivot columns depend on the new result, so the whole field layout is rebuilt
            // instead of only rebinding the data.
            oBrowse.DataGrid.FieldLayouts.Clear();
            FieldLayout fieldLayout = SysFunc.CreateFieldLayout(SysObj, (oBrowse.DataGrid as BasicGridView), columnFields, dtGltcaT);
            oBrowse.DataGrid.FieldLayouts.Add(fieldLayout);
            SysFunc.CreateSumFieldList(SysObj, (oBrowse.DataGrid as BasicGridView), columnFields);

            oBrowse.DataGrid.DataSource = dtGltcaT.DefaultView;
            RecordFilter inCkFilter = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
            ComparisonCondition inCkCondition = new ComparisonCondition();
            inCkCondition.ComparisonOperator = ComparisonOperator.Equals;
            inCkCondition.CompareValue = 1;
            inCkFilter.Conditions.Add(inCkCondition);

            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();
        }

        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F5 without modifiers opens the detail even when the grid does not pass the key on.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                _browser_F5(null, null);
            }
        }
        private void _browser_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) { return; }
            CellCollection cells = oBrowse.ActiveRecord.Cells;
            // Only rows of kind "2" have vouchers behind them; other rows do nothing.
            if (!cells["kind"].Value.ToString().Trim().Equals("2"))
            {
                return;
            }

            // Spaces are removed so "111, 112" splits into clean prefixes.
            string tk_no = cells["tk_no"].Value.ToString().Trim().Replace(" ", "");
            string tk_co = cells["tk_co"].Value.ToString().Trim().Replace(" ", "");
            if (tk_co == "" && tk_no == "")
            {
                return;
            }
            SqlCommand cmdQueryDetail = new SqlCommand();
            string conditions = "";
            if (tk_no.Length > 0 && tk_no != "#")
            {
                // Either amount being non-zero keeps a line, so entries with only a
                // foreign-currency amount still show.
                conditions = " AND (ABS(ct00.ps_no) + ABS(ct00.ps_no_nt)) != 0";
                conditions += " AND " + LikeAny(cmdQueryDetail, "ct00.tk", tk_no);
                if (tk_co.Length > 0 && tk_co != "#")
                {
                    conditions += " AND " + LikeAny(cmdQueryDetail, "ct00.tk_du", tk_co);
                }
                else if (tk_co.Length > 0)
                {
                    // "#" as the credit side means any counter-account except those already listed
                    // on the other rows for the same debit accounts.
                    string OtherAccount = OtherAccounts(tk_no, "CO");
                    if (OtherAccount.Length > 0)
                    {
                        conditions += " AND NOT " + LikeAny(cmdQueryDetail, "ct00.tk_du", OtherAccount);
                    }
                }
            }
            else
            {
                conditions = " AND (ABS(ct00.ps_co) + ABS(ct00.ps_co_nt)) != 0";
                conditions += " AND " + LikeAny(cmdQueryDetail, "ct00.tk", tk_co);
                if (tk_no == "#")
                {
                    string OtherAccount = OtherAccounts(tk_co, "NO");
                    if (OtherAccount.Length > 0)
                    {
                        conditions += " AND NOT " + LikeAny(cmdQueryDetail, "ct00.tk_du", OtherAccount);
                    }
                }
            }
            // Dates are written as yyyyMMdd, which SQL Server reads the same way under any
            // language setting. The batch's only result set is #tmp, which becomes Tables[0].
            cmdQueryDetail.CommandText = "SELECT IDENTITY(int,1,1) as stt, ct00.* , dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 into #tmp "
                + " FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct "
                + " LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh "
                + " WHERE ngay_ct BETWEEN '" + _ngay_ct1.ToString("yyyyMMdd") + "' AND '" + _ngay_ct2.ToString("yyyyMMdd") + "'" + conditions
                + " AND ct00.ma_dvcs LIKE @Ma_dvcs"
                + " ORDER BY ngay_ct, so_ct; SELECT * FROM #tmp";
            cmdQueryDetail.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";

            DataSet dataSetDetail = Sql.ExcuteReader(cmdQueryDetail);
            string fieldArrays = sFieldArrays[1];
            LorlaNor.SM.FormBrowse.FormBrowse oBrowseDetail = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dataSetDetail.Tables[0].DefaultView, fieldArrays);
            if (M_LAN == "V")
            {
                oBrowseDetail.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết các Tk: " + tk_no + "," + tk_co);
            }
            else
            {
                oBrowseDetail.frmBrw.Title = SysFunc.Cat_Dau("Detail of account: " + tk_no + "," + tk_co);
            }

            var pvs = new SummaryDefinition();
            // The footer row carries only a fixed label under dien_giai, not a computed value.
            pvs.Calculator = new ValueSummaryCalculator { Value = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total in period:" };
            pvs.Key = "tcPstk";
            pvs.StringFormat = "{0}";
            pvs.SourceFieldName = "dien_giai";
            oBrowseDetail.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(pvs);

            oBrowseDetail.frmBrw.LanguageID = "GltcaTDetail";
            oBrowseDetail.ShowDialog();
        }

        private static string LikeAny(SqlCommand command, string column, string accounts)
        {
            string[] items = accounts.Split(',');
            string[] parts = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                // The name comes from the current parameter count, so repeated calls on one
                // command never reuse a name. @Ma_dvcs is added after the conditions and cannot
                // clash.
                string name = "@p" + command.Parameters.Count;
                command.Parameters.Add(name, SqlDbType.VarChar).Value = items[i] + "%";
                parts[i] = column + " LIKE " + name;
            }
            return "(" + string.Join(" OR ", parts) + ")";
        }

        /// <summary>
        /// Collects the counter-accounts of the other rows whose account list covers every prefix
        /// in tk. A row with tk_no "111,112" counts 2 matches for tk "111,112", equals the item
        /// count, and its tk_co is kept. The result is comma separated for LikeAny.
        /// </summary>
        private string OtherAccounts(string tk, string type)
        {
            DataRow[] rows;
            if (type == "CO")
            {
                // Only rows with a real counter-account are considered, never other "#" rows or
                // rows with a blank counter-account.
                rows = dtGltcaT.Select("tk_co <> '#' AND TRIM(tk_co) <> ''");
            }
            else
            {
                rows = dtGltcaT.Select("tk_no <> '#' AND TRIM(tk_no) <> ''");
            }
            object obj1, obj2;
            string tk1, tk2, value;
            int sum;
            value = "";
            foreach (DataRow row in rows)
            {
                obj1 = row["tk_no"];
                obj2 = row["tk_co"];

                if (obj1 == null || obj1 is System.DBNull)
                    obj1 = "";

                if (obj2 == null || obj2 is System.DBNull)
                    obj2 = "";

                sum = 0;
                if (type == "CO")
                {
                    tk1 = obj1.ToString();
                    tk2 = obj2.ToString();
                }
                else
                {
                    tk1 = obj2.ToString();
                    tk2 = obj1.ToString();
                }
                foreach (string item in tk.Split(",".ToCharArray()))
                {
                    foreach (string acc in tk1.Split(",".ToCharArray()))
                    {
                        if (acc.StartsWith(item))
                        {
                            sum++;
                        }
                    }
                }
                if (sum == tk.Split(",".ToCharArray()).Length)
                {
                    value += "," + tk2.Trim();
                }
            }
            if (value.Length == 0) { return ""; }
            return value.Substring(1);
        }

        private void _browser_F7(object sender, EventArgs e)
        {
            GltcaTIn frm_GltcaIn = new GltcaTIn();
            frm_GltcaIn.Title = LorlaNor.SysFunc.Cat_Dau("Danh mục mẫu báo cáo");
            if (M_LAN != "V")
            {
                frm_GltcaIn.Title = "Report form list";
            }
            frm_GltcaIn.Title = LorlaNor.SysFunc.Cat_Dau(frm_GltcaIn.Title);

            DataSet dsPrint = new DataSet();
            dsPrint.Tables.Add(dtInfo.Copy());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGltcaT, "Table");
            // Printing uses the same in_ck = 1 rule as the grid filter, so the printout matches
            // the visible rows. tbInfo must stay the first table and tbDetail the second.
            DataRow[] printRows = dsGltcaT.Tables[0].Select("in_ck = 1");
            dsPrint.Tables.Add(printRows.Length > 0 ? printRows.CopyToDataTable() : dsGltcaT.Tables[0].Clone());
            dsPrint.Tables[1].TableName = "tbDetail";
            frm_GltcaIn.dsPrint = dsPrint;
            frm_GltcaIn.ShowDialog();
        }

        public static string FcCaption
        {
            get
            {
                if (M_LAN == "V")
                    return "Ngoại tệ";
                else
                    return "Fc";
            }
        }
        public static string ReportTypeCaption
        {
            get
            {
                if (M_LAN == "V")
                    return "Mẫu " + M_ma_nt0 + "/Ngoại tệ";
                else
                    return "Report form " + M_ma_nt0 + "/Fc";
            }
        }
        public static string Bu_tru0
        {
            get
            {
                if (M_LAN == "V")
                    return "Không";
                else
                    return "No";
            }
        }
        public static string Bu_tru1
        {
            get
            {
                if (M_LAN == "V")
                    return "Có";
                else
                    return "Yes";
            }
        }
        //Thêm dấu ngoặc đơn nếu giá trị < 0
        public static string NumToString(object value)
        {
            // Null, DBNull and text that does not parse all print as zero. Negative values print
            // as their magnitude in parentheses, so -1500 becomes "(1500)" in the M_IP_TIEN
            // format.
            if (value is System.DBNull || value == null)
                value = 0;
            decimal d = 0;

            if (!decimal.TryParse(value.ToString(), out d))
            {
                d = 0;
            }

            if (d < 0)
                return string.Format("({0})", (-d).ToString(M_Ip_Tien));
            else
                return string.Format("{0}", d.ToString(M_Ip_Tien));
        }

        public static string NumToStringFC(object value)
        {
            if (value is System.DBNull || value == null)
                value = 0;
            decimal d = 0;

            if (!decimal.TryParse(value.ToString(), out d))
            {
                d = 0;
            }

            if (d < 0)
                return string.Format("({0})", (-d).ToString(M_Ip_Tien_nt));
            else
                return string.Format("{0}", d.ToString(M_Ip_Tien_nt));
        }
    }


}
