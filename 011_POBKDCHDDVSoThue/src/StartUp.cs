/*
 * Runs a report screen that asks for filter criteria in FrmLoc, calls the stored procedure
 * POBKDCHDDVSoThue, and shows the first returned table in a browse grid. LoadData reads every
 * parameter from the static fields below, so those fields must hold the wanted criteria before
 * each load. Each load also puts a copy of the table into DataSourceReport as "tbDetail", which F7
 * previews. Ctrl+R reloads with the same criteria, Ctrl+L reopens the filter and then reloads, and
 * clicking so_ct_kt opens the linked voucher.
 */
using System;
using SmLib4 = LorlaNor;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;

namespace POBKDCHDDVSoThue
{
    public class StartUp : DalnoLio.StartupBase
    {
        internal static LorlaNor.SM.FormBrowse.FormBrowse obrowse = null;
        public static SmDefine.ActionTask currActionTask = default(SmDefine.ActionTask);
        private static string Title = string.Empty;
        public static System.Data.DataRow CommandInfo = null;
        internal static string So_ct1 = string.Empty;
        internal static string So_ct2 = string.Empty;
        internal static string Mst_ncc = string.Empty;
        internal static string Ten_ncc = string.Empty;
        internal static string Ma_cts = string.Empty;
        internal static string Ma_qs = string.Empty;
        /// <summary>
        /// The default "*" is passed to the procedure unchanged when the status filter is left as
        /// it is.
        /// </summary>
        internal static string Tinh_trang_hd = "*";
        internal static string Ma_Dvcs = string.Empty;

        public static readonly string HOA_DON_DAU_VAO = "1";
        public static readonly string THUE_MUA_VAO = "2";
        public static DateTime? Ngay_ct1;
        public static DateTime? Ngay_ct2;
        public static string no_co;
        /// <summary>
        /// Holds at most one "tbDetail" table, because Refresh removes the old copy before adding
        /// the new one.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Passed unchanged as the style argument of ReportManager in oBrowse_F7.
        /// </summary>
        private static int KindStyleReport = -1;

        public override void Run()
        {
            try
            {
                Namespace = "POBKDCHDDVSoThue";
                CommandInfo = SmLib4.SysFunc.GetCommandInfo(Menu_Id);
                Ma_Dvcs = SysObj.M_ma_dvcs.Trim();
                obrowse = new LorlaNor.SM.FormBrowse.FormBrowse();

                FrmLoc frm = new FrmLoc();

                // ShowDialog returns a nullable bool, so a null result counts as a cancel, and Run
                // ends without loading anything.
                bool returnValue = frm.ShowDialog().GetValueOrDefault(false);
                if (!returnValue)
                    return;

                // Rounding settings are copied into StartUpTrans before any data is loaded.
                SetRoundValue();

                DataSet ds = LoadData();

                if (ds.Tables.Count == 0)
                {
                    // When the procedure returns no tables, the whole process ends here instead of
                    // showing an empty grid.
                    Environment.Exit(0);
                }

                // Holds the column list shown in the grid, taken from the Vietnamese or English
                // column of CommandInfo depending on IsVie.
                string strFielsBrowse = CommandInfo[IsVie ? "Vbrowse1" : "ebrowse1"].ToString().Trim(); //Lấy danh sách trường hiển thị từ So_nhat_ky
                Title = CommandInfo[IsVie ? "bar" : "bar2"].ToString();
                Title = SmLib4.SysFunc.Cat_Dau(Title);

                DataTable tbBrowse = ds.Tables[0];
                // The report works on a separate copy, so filtering it for printing does not
                // change the rows bound to the grid.
                DataTable tableCopy = tbBrowse.Copy();
                tableCopy.TableName = "tbDetail";
                DataSourceReport.Tables.Add(tableCopy);
                obrowse.ObrowseView = tbBrowse.DefaultView;
                obrowse.BrowseFields = strFielsBrowse;

                obrowse.InitFormBrowse();

                obrowse.frmBrw.Title = Title;
                obrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(Obrowse_CTRL_R);
                // Ctrl+L uses the same delegate type as Ctrl+R, because both handlers share the
                // (sender, EventArgs) shape.
                obrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(btnFilter_Click);
                obrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);

                obrowse.DataGrid.GroupByAreaLocation = Infragistics.Windows.DataPresenter.GroupByAreaLocation.None;
                SmLib4.DrillDownFunc.Registry(DrillDown);
                SmLib4.BrowseHelper.SetFieldVcno("so_ct_kt");
                obrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;

                obrowse.frmBrw.LanguageID = "POBKDCHDDVSoThue_brw";
                // This call blocks until the browse window closes, and then the process exits.
                obrowse.ShowDialog();
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                // Any exception during setup or browsing is logged here, and Run then returns
                // normally.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void SetRoundValue()
        {
            SmVcLib4.StartUpTrans.M_ROUND = Convert.ToInt32(DalnoLio.Sys.Var["M_ROUND"]);
            SmVcLib4.StartUpTrans.M_ROUND_NT = Convert.ToInt32(DalnoLio.Sys.Var["M_ROUND_NT"]);
            SmVcLib4.StartUpTrans.M_ROUND_GIA = Convert.ToInt32(DalnoLio.Sys.Var["M_ROUND_GIA"]);
            SmVcLib4.StartUpTrans.M_ROUND_GIA_NT = Convert.ToInt32(DalnoLio.Sys.Var["M_ROUND_GIA_NT"]);
        }

        private void btnFilter_Click(object sender, EventArgs e)
        {
            FrmLoc frm = new FrmLoc();
            bool retValue = frm.ShowDialog().GetValueOrDefault(false);
            if (!retValue) return;

            // The grid reloads only when the filter dialog is confirmed.
            Refresh();
        }

        private void Obrowse_CTRL_R(object sender, EventArgs e)
        {
            Refresh();
        }

        internal void Refresh()
        {
            DataSet ds = LoadData();
            DataTable tbBrowse = ds.Tables[0];
            // Removing the old copy first is required, because adding a second table with the same
            // name to a DataSet throws.
            if (DataSourceReport.Tables.Contains("tbDetail")) DataSourceReport.Tables.Remove("tbDetail");

            // The layouts are rebuilt from the new table so that the grid columns match what the
            // procedure returned this time.
            obrowse.DataGrid.FieldLayouts.Clear();

            string strFielsBrowse = CommandInfo[IsVie ? "Vbrowse1" : "ebrowse1"].ToString().Trim(); //Lấy danh sách trường hiển thị từ So_nhat_ky
            FieldLayout itemFieldLayouts = SmLib4.SysFunc.CreateFieldLayout(obrowse.DataGrid as DalnoLio.BasicGridView, strFielsBrowse, tbBrowse);
            obrowse.DataGrid.FieldLayouts.Add(itemFieldLayouts);

            DataTable tableCopy = tbBrowse.Copy();
            tableCopy.TableName = "tbDetail";
            DataSourceReport.Tables.Add(tableCopy);
            // Setting a new DataSource replaces the rows without reopening the window.
            obrowse.DataGrid.DataSource = tbBrowse.DefaultView;
        }

        private static DataSet LoadData()
        {
            SqlCommand cmd = new SqlCommand(@"Exec POBKDCHDDVSoThue 
                                                @Ngay_ct1, @Ngay_ct2,
                                                @So_ct1, @So_ct2,
                                                @Mst_ncc, @Ten_ncc,
                                                @Ma_ct, @Ma_qs,
                                                @Tinh_trang_hd, @Ma_dvcs");
            // SmallDateTime stores values only to the minute, within the range 1900 to 2079.
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = Ngay_ct1;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = Ngay_ct2;
            cmd.Parameters.Add("@So_ct1", SqlDbType.NVarChar, 50).Value = So_ct1;
            cmd.Parameters.Add("@So_ct2", SqlDbType.NVarChar, 50).Value = So_ct2;
            cmd.Parameters.Add("@Mst_ncc", SqlDbType.NVarChar, 50).Value = Mst_ncc;
            cmd.Parameters.Add("@Ten_ncc", SqlDbType.NVarChar, 255).Value = Ten_ncc;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.NVarChar, 50).Value = Ma_cts;
            cmd.Parameters.Add("@Ma_qs", SqlDbType.NVarChar, 50).Value = Ma_qs;
            cmd.Parameters.Add("@Tinh_trang_hd", SqlDbType.NVarChar, 50).Value = Tinh_trang_hd;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.NVarChar, 50).Value = Ma_Dvcs;

            // The procedure may return several tables, but callers read only Tables[0].
            DataSet ds = DalnoLio.Sql.ExcuteReader(cmd);

            return ds;
        }

        private static void DrillDown(object sender, LorlaNor.DrillDownArgs e)
        {
            // Only so_ct_kt has a drill-down action, and other fields fall through with no action.
            switch (e.Field.Name)
            {
                case "so_ct_kt":
                    DataRowView dataRow = e.Record.DataItem as DataRowView;
                    string stt_rec_kt = dataRow["stt_rec_kt"].ToString().Trim();
                    string ma_ct_kt = dataRow["ma_ct_kt"].ToString().Trim();

                    // If a row has no stt_rec_kt, there is no voucher to open, so a click does
                    // nothing.
                    if (stt_rec_kt != "")
                        SmLib4.SysFunc.EditVoucherFromBrowse(ma_ct_kt, stt_rec_kt, SysObj.M_ProcessName);

                    break;

            }
            // The event is marked handled for every field, including fields with no case above.
            e.Handle = true;
        }

        private static void DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.XamDataGrid dataGrid = sender as Infragistics.Windows.DataPresenter.XamDataGrid;
            // A copy of the shared link cell style is made read-only, so the two voucher-number
            // columns look like links but cannot be edited.
            var editorStyle = new System.Windows.Style(typeof(Infragistics.Windows.Editors.XamTextEditor), SmLib4.BrowseHelper.LinkVcCellStyle);
            editorStyle.Setters.Add(new System.Windows.Setter(Infragistics.Windows.Editors.ValueEditor.IsReadOnlyProperty, true));
            dataGrid.FieldLayouts[0].Fields["so_ct_kt"].Settings.EditorStyle = editorStyle;
            dataGrid.FieldLayouts[0].Fields["so_ct0"].Settings.EditorStyle = editorStyle;
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file name comes from the rep_file column of the command row.
            SmReport4.ReportManager objRpt = new SmReport4.ReportManager(CommandInfo["rep_file"].ToString(), KindStyleReport);

            // The report copy is first limited to the rows the grid currently shows, so the
            // preview matches the on-screen filter.
            SmLib4.SysFunc.DSCopyWithFilter(StartUp.obrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            objRpt.Preview(DataSourceReport);
            // The filter is then reset, so the next preview starts again from the full loaded
            // data.
            SmLib4.SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }
    }
}
