/*
 * Runs a filtered browse-and-report screen. Run shows the FrmLoc dialog, and LoadData then
 * executes a stored procedure that takes the static filter fields as parameters. The first table
 * it returns is shown in a FormBrowse grid. A copy of that table, named "tbDetail", is kept in
 * DataSourceReport so that F7 can preview a report from it. Ctrl+R reloads with the current filter
 * values, and Ctrl+L reopens the filter dialog before reloading; both rebuild the grid layout and
 * replace the report copy.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport4;
using SmVcLib4;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace SOBKDCHDDRSoThue
{
    public class StartUp : StartupBase
    {
        #region Variable declaration
        #region Page variable declaration
        /// <summary>
        /// Created in Run before any handler is wired, so Refresh and oBrowse_F7 can rely on it
        /// being set.
        /// </summary>
        internal static FormBrowse obrowse = null;
        public static ActionTask currActionTask = ActionTask.Add;
        static string Title = string.Empty;
        public static DataRow CommandInfo = null;
        #endregion Page variable declaration

        #region Filter variable
        internal static string So_ct1 = string.Empty;
        internal static string So_ct2 = string.Empty;
        internal static string Mst_kh = string.Empty;
        internal static string Ten_kh = string.Empty;
        internal static string Ma_cts = string.Empty;
        internal static string Ma_qs = string.Empty;
        internal static string Tinh_trang_hd = "*";
        internal static string Ma_Dvcs = string.Empty;
        public static DateTime? Ngay_ct1;
        public static DateTime? Ngay_ct2;
        public static readonly string HOA_DON_DAU_VAO = "1";
        public static readonly string THUE_MUA_VAO = "2";
        #endregion Filter variable

        /// <summary>
        /// Holds at most one table named "tbDetail". Refresh removes the old table before adding a
        /// new one, because adding a second table with the same name would throw.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet(); // dùng cho Preview -> Report
        static int KindStyleReport = -1;
        public static string no_co;
        #endregion Variable declaration

        public override void Run()
        {
            try
            {
                Namespace = "SOBKDCHDDRSoThue";
                // This row supplies the column lists, the window titles and the report file name
                // used later.
                CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
                Ma_Dvcs = SysObj.M_ma_dvcs.Trim();
                obrowse = new FormBrowse();

                FrmLoc fFilter = new FrmLoc();
                // If the dialog is cancelled, Run returns without loading any data.
                if (fFilter.ShowDialog() != true) return;

                // Rounding settings are copied into StartUpTrans before any data is loaded. A
                // non-numeric setting makes Convert.ToInt32 throw, and the catch in Run handles
                // it.
                SetRoundValue();

                DataSet dsShow = LoadData();
                // On first load, a result with no tables ends the whole process. Refresh, by
                // contrast, simply keeps the current grid.
                if (dsShow.Tables.Count == 0)
                {
                    Environment.Exit(0);
                }


                // IsVie selects between the "Vbrowse1" and "ebrowse1" column lists, and between
                // the "bar" and "bar2" titles below.
                string browse1 = CommandInfo[IsVie ? "Vbrowse1" : "ebrowse1"].ToString().Trim();
                Title = CommandInfo[IsVie ? "bar" : "bar2"].ToString();
                Title = SysFunc.Cat_Dau(Title);

                DataTable tbDetail = dsShow.Tables[0];

                // Gán lại để dùng preview -> report cho những lần sau
                DataTable dtSourceReport = tbDetail.Copy();
                // The report uses a separate copy, so edits or sorting in the grid's view do not
                // reach the report source directly.
                dtSourceReport.TableName = "tbDetail";
                DataSourceReport.Tables.Add(dtSourceReport);

                obrowse.ObrowseView = tbDetail.DefaultView;
                obrowse.BrowseFields = browse1;
                obrowse.InitFormBrowse();
                obrowse.frmBrw.Title = Title;

                // Ctrl+L reuses the CTRL_R delegate type but goes through the filter dialog first.
                obrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(Obrowse_CTRL_R);
                obrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(btnFilter_Click);
                obrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);

                obrowse.DataGrid.GroupByAreaLocation = GroupByAreaLocation.AboveDataArea;
                obrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
                obrowse.frmBrw.LanguageID = "SOBKDCHDDRSoThue_brw";
                // ShowDialog blocks until the browse window closes, and then the process exits.
                obrowse.ShowDialog();
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                // Any failure during startup is logged and Run returns without showing the browse.
                ErrorLog.CatchMessage(ex);
                return;
            }
        }

        private void SetRoundValue()
        {
            StartUpTrans.M_ROUND = Convert.ToInt32(Sys.Var["M_ROUND"]);
            StartUpTrans.M_ROUND_NT = Convert.ToInt32(Sys.Var["M_ROUND_NT"]);
            StartUpTrans.M_ROUND_GIA = Convert.ToInt32(Sys.Var["M_ROUND_GIA"]);
            StartUpTrans.M_ROUND_GIA_NT = Convert.ToInt32(Sys.Var["M_ROUND_GIA_NT"]);
        }

        void btnFilter_Click(object sender, EventArgs e)
        {
            FrmLoc fFilter = new FrmLoc();
            if (fFilter.ShowDialog() != true) return;
            Refresh();
        }

        void Obrowse_CTRL_R(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Reloads using the current static filter values. A result with no tables leaves the grid
        /// and the report copy unchanged.
        /// </summary>
        internal void Refresh()
        {
            DataSet dsShow = LoadData();
            if (dsShow.Tables.Count == 0)
                return;
            DataTable tbDetail = dsShow.Tables[0];

            if (DataSourceReport.Tables.Contains("tbDetail"))
                DataSourceReport.Tables.Remove("tbDetail");

            // Layouts are cleared and rebuilt from the column list, because the new table is bound
            // as a fresh source.
            obrowse.DataGrid.FieldLayouts.Clear();

            string browse1 = CommandInfo[IsVie ? "Vbrowse1" : "ebrowse1"].ToString().Trim();
            FieldLayout fl = SysFunc.CreateFieldLayout(obrowse.DataGrid as BasicGridView, browse1, tbDetail);
            obrowse.DataGrid.FieldLayouts.Add(fl);

            // Gán lại để dùng preview -> report cho những lần sau
            DataTable dtSourceReport = tbDetail.Copy();
            dtSourceReport.TableName = "tbDetail";
            // This replaces the copy removed above, so F7 always previews the most recently loaded
            // data.
            DataSourceReport.Tables.Add(dtSourceReport);

            // The grid is bound to the new table's view only after its layout has been added.
            obrowse.DataGrid.DataSource = tbDetail.DefaultView;
        }

        static DataSet LoadData()
        {
            // Parameters are passed by position, so the order of this list must match the
            // procedure's parameter order.
            SqlCommand sql = new SqlCommand(@"Exec SOBKDCHDDRSoThue 
                                                @Ngay_ct1, @Ngay_ct2,
                                                @So_ct1, @So_ct2,
                                                @Mst_kh, @Ten_kh,
                                                @Ma_ct, @Ma_qs,
                                                @Ma_dvcs");
            sql.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = Ngay_ct1;
            sql.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = Ngay_ct2;
            sql.Parameters.Add("@So_ct1", SqlDbType.NVarChar, 50).Value = So_ct1;
            sql.Parameters.Add("@So_ct2", SqlDbType.NVarChar, 50).Value = So_ct2;
            sql.Parameters.Add("@Mst_kh", SqlDbType.NVarChar, 50).Value = Mst_kh;
            sql.Parameters.Add("@Ten_kh", SqlDbType.NVarChar, 255).Value = Ten_kh;
            // Ma_cts is sent as @Ma_ct.
            sql.Parameters.Add("@Ma_ct", SqlDbType.NVarChar, 50).Value = Ma_cts;
            sql.Parameters.Add("@Ma_qs", SqlDbType.NVarChar, 50).Value = Ma_qs;
            sql.Parameters.Add("@Ma_dvcs", SqlDbType.NVarChar, 50).Value = Ma_Dvcs;
            // Only Tables[0] of the result is used by the callers.
            DataSet ds = Sql.ExcuteReader(sql);
            return ds;
        }

        static void DrillDown(object sender, DrillDownArgs e)
        {
            switch (e.Field.Name)
            {
                case "so_ct_kt":
                    DataRowView dr = e.Record.DataItem as DataRowView;
                    string stt_rec_kt = dr["stt_rec_kt"].ToString().Trim();
                    string ma_ct = dr["ma_ct_kt"].ToString().Trim();
                    if (stt_rec_kt != "")
                        SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec_kt, SysObj.M_ProcessName);
                    break;
            }

            e.Handle = true;
        }

        /// <summary>
        /// Assumes the first field layout contains the "so_hd" and "chon" fields; a missing field
        /// would fail here.
        /// </summary>
        private static void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid grid = sender as XamDataGrid;

            Style styleLinkColumn = new Style(typeof(XamTextEditor), BrowseHelper.LinkVcCellStyle);
            styleLinkColumn.Setters.Add(new Setter(ValueEditor.IsReadOnlyProperty, true));
            // "so_hd" cells get the link style and cannot be edited.
            grid.FieldLayouts[0].Fields["so_hd"].Settings.EditorStyle = styleLinkColumn;

            Style styleCheckColumn = new Style(typeof(XamCheckEditor), null);
            styleCheckColumn.Setters.Add(new Setter(ValueEditor.IsReadOnlyProperty, false));
            // The trigger makes "chon" read-only on data records. Cells of any other record type
            // keep IsReadOnly false and so stay editable.
            styleCheckColumn.Triggers.Add(
                new DataTrigger()
                {
                    Binding = new Binding("RecordType"),
                    Value = RecordType.DataRecord,
                    Setters = { new Setter(ValueEditor.IsReadOnlyProperty, true) }
                });

            grid.FieldLayouts[0].Fields["chon"].Settings.EditorStyle = styleCheckColumn;
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file comes from the command row, and KindStyleReport is passed as it
            // stands.
            ReportManager ropMan = new ReportManager(CommandInfo["rep_file"].ToString(), KindStyleReport);

            // The filtered rows are copied into "tbDetail" for the preview, and the filter is
            // reset afterwards so that later previews start from the full loaded copy.
            SysFunc.DSCopyWithFilter(obrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            ropMan.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }
    }
}
