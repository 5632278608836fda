/*
 * Runs one report from start to finish. It loads the command info for Menu_Id and reads system
 * options, then binds a one-row filter table to FilterDialog. It then runs the stored procedure
 * named in the command info and shows the first result table in a FormBrowse grid. Inside the
 * grid, F7 previews a report built from copies of the data, and Ctrl+R reruns the same command and
 * swaps the new data set in. The handlers share state through static fields set in Show, so Show
 * must have run first. The process ends through Environment.Exit when the filter is cancelled or
 * the grid closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using JalroTra;

namespace Zcbcctlsvv
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// One-row table bound as the dialog's DataContext; after the query it is appended to the
        /// result set, and Ctrl+R carries it into each new set.
        /// </summary>
        static DataTable dtFilter = new DataTable("Filter");
        static DataSet dsZcbcctlsvv;
        /// <summary>
        /// Supplies Title/Title2, store_proc, the Vbrowse/Ebrowse field lists and rep_file.
        /// </summary>
        static DataRow drCommandInfo;
        FormBrowse oBrowse;

        static FormBrowse detailCtrlF5;
        static DataTable dataDetailCtrlF5;
        static DataTable dtInfo;
        /// <summary>
        /// Kept so Ctrl+R can rerun the query with the same parameters.
        /// </summary>
        static SqlCommand cmdQuery;
        int nMau_bc_nt;
        static string[] sFieldArrays;
        /// <summary>
        /// Replaced in Show by the M_MA_NT0 option and used in ReportTypeCaption.
        /// </summary>
        public static string BaseCurrencyCode = "VND";
        static string sIp_gia;
        static string sIp_gia_nt;
        static string sIp_tien;
        static string sIp_tien_nt;
        static string sIp_sl;
        static string sNum_separator;
        public static DateTime M_ngay_ct0;
        static DateTime _ngay_ct1;
        static DateTime _ngay_ct2;
        public override void Run()
        {
            Namespace = "Zcbcctlsvv";
            // Menu_Id was set by the application startup before Run is called.
            Show(Menu_Id);
        }

        private static string tk = "";
        public static string LoaiSc = "0";
        public static string UnitCode = "%";

        private void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            BaseCurrencyCode = (string)SysObj.GetOption("M_MA_NT0");
            // Without command info the run stops. The application is shut down only when the
            // process is not named ZalnoVel.
            if ((drCommandInfo == null || drCommandInfo.ItemArray.Length == 0))
            {
                if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false)
                {
                    App.Current.Shutdown();
                }
                return;
            }
            // Header table for the report. Its one row is added empty here so the assignments
            // after the query have a row to write into.
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("tk", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten_tk", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten_tk2", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("M_TEN_KTT"));
            dtInfo.Columns.Add(new DataColumn("M_TEN_KTT2"));
            dtInfo.Columns.Add(new DataColumn("M_TEN_GD"));
            dtInfo.Columns.Add(new DataColumn("M_TEN_GD2"));
            dtInfo.Columns.Add(new DataColumn("ma_vv", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten_vv", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten_vv2", typeof(string)));
            dtInfo.Rows.Add(dtInfo.NewRow());

            try
            {
                // These calls run in sequence, so if one throws, every option after it keeps the
                // value it had before.
                _ngay_ct1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
                _ngay_ct2 = (DateTime)SysObj.GetSysVar("M_NGAY_CT2");
                sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
                sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
                sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)SysObj.GetOption("M_IP_SL");
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            }
            catch (Exception Err) { }
            // dtFilter is static, so it is made anew here. Otherwise a second Show would add the
            // same columns again, and the collection rejects duplicate names.
            dtFilter = new DataTable("Filter");
            // The column order must match the Rows.Add call below: two dates, the code, then
            // mau_bc. The row therefore starts with the default dates, an empty code and form 1.
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct1", typeof(DateTime)), new DataColumn("ngay_ct2", typeof(DateTime)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_vv") });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau_bc", typeof(int)) });

            dtFilter.Rows.Add(_ngay_ct1, _ngay_ct2, "", 1);

            FilterDialog frmZfilter = new FilterDialog();
            frmZfilter.DisplayLanguage = StartupBase.M_LAN;
            frmZfilter.DataContext = dtFilter;
            frmZfilter.BindingSysObj = StartupBase.SysObj;

            // Language V uses Title and any other language uses Title2, with Cat_Dau applied in
            // both cases.
            frmZfilter.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (M_LAN != "V")
            {
                frmZfilter.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            }
            SysFunc.LoadIcon(frmZfilter);

            if (frmZfilter.ShowDialog() == false)
            {
                Environment.Exit(0);
                return;
            }
            // The dates come back from the dialog's properties through a string round trip. The
            // code comes from the bound filter row, so it holds whatever the binding wrote there.
            _ngay_ct1 = DateTime.Parse(frmZfilter.M_NGAY_CT1.ToString());
            _ngay_ct2 = DateTime.Parse(frmZfilter.M_NGAY_CT2.ToString());
            object ma_vv = dtFilter.Rows[0]["ma_vv"];


            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
            cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
            cmdQuery.Parameters.Add("@Ma_vv", SqlDbType.NVarChar).Value = ma_vv;
            // The unit parameter is always sent as an empty string.
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.NVarChar).Value = "";


            dsZcbcctlsvv = SysObj.ExcuteReader(cmdQuery);
            if ((dsZcbcctlsvv == null) || (dsZcbcctlsvv.Tables.Count == 0))
            {
                if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false)
                {
                    App.Current.Shutdown();
                }
                return;
            }

            nMau_bc_nt = (int)frmZfilter.M_MAU_BC_NT;
            // The filter table is added after the procedure's own tables, so Tables[0] stays the
            // grid data and Tables[1] the second result. Adding it works because a new dtFilter
            // that belongs to no other DataSet is made on each Show.
            dsZcbcctlsvv.Tables.Add(dtFilter);

            dtInfo.Rows[0]["ngay_ct1"] = _ngay_ct1;
            dtInfo.Rows[0]["ngay_ct2"] = _ngay_ct2;
            dtInfo.Rows[0]["M_TEN_KTT"] = SysObj.GetOption("M_TEN_KTT").ToString();
            dtInfo.Rows[0]["M_TEN_KTT2"] = SysObj.GetOption("M_TEN_KTT2").ToString();
            dtInfo.Rows[0]["M_TEN_GD"] = SysObj.GetOption("M_TEN_GD").ToString();
            dtInfo.Rows[0]["M_TEN_GD2"] = SysObj.GetOption("M_TEN_GD2").ToString();
            // The code and both names are written only when the dialog has a selected row;
            // otherwise those columns stay DBNull.
            if (frmZfilter.txtMa_vv.RowResult != null)
            {
                dtInfo.Rows[0]["ma_vv"] = frmZfilter.txtMa_vv.Text.Trim();
                dtInfo.Rows[0]["ten_vv"] = frmZfilter.txtMa_vv.RowResult["ten_vv"];
                dtInfo.Rows[0]["ten_vv2"] = frmZfilter.txtMa_vv.RowResult["ten_vv2"];
            }

            // Language picks the V or E list, and M_MAU_BC_NT 0 picks list 1 while any other value
            // picks list 2. For example, an English run with form 1 reads Ebrowse2.
            if (M_LAN == "V")
            {
                if ((int)frmZfilter.M_MAU_BC_NT == 0)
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
                if ((int)frmZfilter.M_MAU_BC_NT == 0)
                {
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                }
                else
                {
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
                }
            }
            // The first entry of the '|'-separated field list is passed to FormBrowse as the
            // unique field name.
            string uniqueFieldName = sFieldArrays[0];
            oBrowse = new FormBrowse(SysObj, dsZcbcctlsvv.Tables[0].DefaultView, uniqueFieldName);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);
            UpdateSummary();

            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = StartupBase.M_LAN;
            oBrowse.frmBrw.EscToClose = true;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V")
            {
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
            }

            // Appends ". code - name" and then applies Cat_Dau to the whole title again. For
            // example, code A1 and name B give "Title. A1 - B"; a DBNull code gives an empty
            // string.
            oBrowse.frmBrw.Title += ". " + ma_vv.ToString().Trim() + " - " + frmZfilter.txtTen_vv.Text.Trim();
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(oBrowse.frmBrw.Title);

            oBrowse.frmBrw.LanguageID = "ZcbcctlsvvBrowse";
            oBrowse.ShowDialog();
            // The browse window is modal, so the process ends only after the user closes it.
            Environment.Exit(0);
        }



        private void UpdateSummary()
        {

        }

        /// <summary>
        /// Attaches one RecordsInViewChanged handler and then unsubscribes itself, so a later
        /// Loaded event does not add a second handler.
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {


            var grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += (s, args) =>
            {

                // Every record is rechecked each time the view changes. Records with no presenter
                // are skipped, data rows whose fsort equals the literal become bold, and all
                // others are set back to normal so a former match does not stay bold.
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord RecDe = grid.Records[i] as DataRecord;
                    if ((RecDe != null))
                    {
                        RecordPresenter recordPresenter = RecordPresenter.FromRecord(RecDe);
                        if (recordPresenter == null) continue;
                        if (RecDe.RecordType == RecordType.DataRecord)
                        {
                            if ((RecDe.DataItem as DataRowView)["fsort"].ToString().Equals("XXXXXXXXXXXX"))
                            {
                                recordPresenter.FontWeight = System.Windows.FontWeights.Bold;
                            }
                            else
                            {
                                recordPresenter.FontWeight = FontWeights.Normal;
                            }
                        }

                    }
                }

            };

            grid.Loaded -= DataGrid_Loaded;
        }
        /// <summary>
        /// Returns 0 when there is no active record or the cell is null or DBNull; any other value
        /// is cast, so the cell must hold a decimal.
        /// </summary>
        private decimal GetDu(string fieldName)
        {
            if (oBrowse.ActiveRecord == null) return 0;
            object obj = oBrowse.ActiveRecord.Cells[fieldName].Value;
            if ((obj == null) || (obj is DBNull)) return 0;
            return (decimal)obj;
        }

        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
        }

        private decimal GetSum(string fieldName)
        {
            // Reads the first row of the second result table, so that table must have at least one
            // row.
            object obj = dsZcbcctlsvv.Tables[1].Rows[0][fieldName];
            if ((obj == null) || (obj is DBNull)) return 0;
            return (decimal)obj;
        }

        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Runs the saved command again with the same dates and code.
            DataSet tmpDS = SysObj.ExcuteReader(cmdQuery);
            if ((dsZcbcctlsvv == null) || (tmpDS == null))
            {
                return;
            }
            string RowFilter = dsZcbcctlsvv.Tables[0].DefaultView.RowFilter;

            // Moves each table past the new result's count, such as the appended filter table,
            // from the old set to the new one. A DataTable can belong to only one DataSet, so it
            // is removed before it is added. The index is not incremented because RemoveAt shifts
            // the rest down. For example, 3 old tables and 2 new ones: i=2 moves Filter, and the
            // loop then stops.
            for (int i = tmpDS.Tables.Count; i < dsZcbcctlsvv.Tables.Count; )
            {
                DataTable tmpDT = dsZcbcctlsvv.Tables[i];
                dsZcbcctlsvv.Tables.RemoveAt(i);
                tmpDS.Tables.Add(tmpDT);
            }
            dsZcbcctlsvv = tmpDS;

            DataRecord oRec = oBrowse.ActiveRecord;
            int recIndex = 0;
            // Keeps the active row's position. It is restored below only if it still exists, so
            // with index 10 and 8 new records the grid's default active record stays.
            if (oRec != null) recIndex = oRec.Index;

            oBrowse.DataGrid.DataSource = dsZcbcctlsvv.Tables[0].DefaultView;
            // Old summary definitions are cleared before UpdateSumaryFields builds them for the
            // new source.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            if ((recIndex < oBrowse.DataGrid.Records.Count) && (oBrowse.DataGrid.Records.Count > 0))
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[recIndex];
            UpdateSummary();
        }

        private void _browser_F7(object sender, EventArgs e)
        {
            ReportManager oRep = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            DataSet ds = new DataSet();
            // The report set is built in a fixed order: info, result table 0, result table 1.
            // Copies are used because a table cannot sit in two DataSets at once.
            ds.Tables.Add(dtInfo.Copy());
            ds.Tables.Add(dsZcbcctlsvv.Tables[0].Copy());
            ds.Tables.Add(dsZcbcctlsvv.Tables[1].Copy());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds);

            oRep.Preview(ds);
        }


        public static decimal ToDecimal(object value)
        {
            // Null and DBNull give 0; anything else goes to Convert.ToDecimal, which throws on
            // text such as "abc".
            if (value == null || value == DBNull.Value) return 0;
            return Convert.ToDecimal(value);
        }

        public static String FcCaption
        {
            get
            {
                // Language V gets the Vietnamese caption and any other language gets "FC".
                if (M_LAN == "V")
                {
                    return "Ngoại tệ";
                }
                else
                {
                    return "FC";
                }
            }
        }

        public static String ReportTypeCaption
        {
            get
            {
                // With base currency VND in English this returns "Report form VND/FC".
                if (M_LAN == "V")
                {
                    return "Mẫu " + BaseCurrencyCode + "/Ngoại tệ";
                }
                else
                {
                    return "Report form " + BaseCurrencyCode + "/FC";
                }
            }
        }

    }

    public static class Checker
    {
        /// <summary>
        /// Returns at once for null data, a table with no columns, or a null or empty list.
        /// Otherwise the list splits on ';' and each entry's name is the text before ':'.
        /// </summary>
        public static void Verify(System.Data.DataTable data, String fieldList)
        {
            if ((data == null) || (data.Columns.Count == 0))
            {
                return;
            }
            if ((fieldList == null) || (fieldList.Length == 0))
            {
                return;
            }
            System.Data.DataColumnCollection cols = data.Columns;
            String[] fieldArr = fieldList.Split(";".ToCharArray());

            foreach (String f in fieldArr)
            {
                String[] fArr = f.Split(":".ToCharArray());
                if (cols.Contains(fArr[0]) == false)
                {
                    continue;
                }
            }
        }
    }
}
