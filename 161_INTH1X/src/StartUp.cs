/*
 * Runs a report screen. Run loads the menu's command record, sets a title in the chosen language
 * and shows a filter dialog. CallReport runs the stored procedure named in that record, passing
 * two eight-digit dates and a filter string, and shows the first result table in a browse window.
 * The methods share their state through static fields: the command record, the result DataSet, the
 * chosen template, the current filter form and a single browse window that is reused on reload.
 * Browse keys drive the rest: CTRL_R reloads, CTRL_L reopens the filter, F5 shows detail, F7
 * prints and F9 groups rows. Run must set CommandInfo first, because every other method reads it.
 */
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using SmReport4;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using FB = LorlaNor.SM.FormBrowse;
using InfCtrl = Infragistics.Windows.Editors;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using SMBase = JalroTra.Form;
using static DalnoLio.Sys.Data;


namespace INTH1X
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the latest result. After CallReport it contains "TableCT" (the first result set)
        /// and "TableInfo". Print and F9 grouping read it, and each CallReport replaces it with a
        /// new DataSet.
        /// </summary>
        public static System.Data.DataSet dsSoth1 = new System.Data.DataSet();
        public static DataRow CommandInfo;
        /// <summary>
        /// Template index taken from the mau_bc argument of CallReport. It stays -1 until
        /// CallReport runs, and GetTableShow only handles 0 and 1.
        /// </summary>
        private static int KindStyleReport = -1;
        public static string Title = "";
        private static FrmFilter _Form;
        /// <summary>
        /// A single browse window shared across reloads. It is initialized and its key handlers are
        /// attached only on the first-load path, so a reload only swaps its DataSource.
        /// </summary>
        private static FB.FormBrowse oBrowse = new FB.FormBrowse();
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Cache of item group rows from dmnhvt. F9 loads it when null, and CTRL_R clears it after
        /// each reload.
        /// </summary>
        public static DataTable DtGroupInfo = null;
        /// <summary>
        /// Last options confirmed in the F9 dialog. They are handed back to the dialog as its
        /// starting values.
        /// </summary>
        public static DataTable GroupSelected = null;
        private static string strstore;
        /// <summary>
        /// Semicolon-separated list of columns passed to InsertListGroup as the fields to sum.
        /// </summary>
        private static string SumFields = "so_luong;tien;tien_nt";

        /// <summary>
        /// Override function Run from StartupBase
        /// </summary>
        public override void Run()
        {
            Namespace = "INTH1X";
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            // If no command record is found, nothing is shown.
            if (CommandInfo != null)
            {
                // "V" reads the bar column and any other language reads bar2.
                Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                _Form = new FrmFilter();
                _Form.Title = Title;
                _Form.ShowDialog();
            }
        }


        /// <summary>
        /// Column defaults are set before NewRow is called, so the single added row takes the home
        /// currency code and the two dates without being assigned directly.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            DataTable dtInfo = new DataTable();
            dtInfo.TableName = "TableInfo";
            DataColumn dtCol = new DataColumn("M_MA_NT0", typeof(string));
            dtCol.DefaultValue = StartupBase.M_MA_NT0;
            dtInfo.Columns.Add(dtCol);
            dtCol = new DataColumn("ngay_ct1", typeof(DateTime));
            dtCol.DefaultValue = tu_ngay;
            dtInfo.Columns.Add(dtCol);
            dtCol = new DataColumn("ngay_ct2", typeof(DateTime));
            dtCol.DefaultValue = den_ngay;
            dtInfo.Columns.Add(dtCol);
            DataRow dtRow = dtInfo.NewRow();
            dtInfo.Rows.Add(dtRow);
            return dtInfo;
        }

        public static void CallReport(Boolean isFirstLoad, object tu_ngay, object den_ngay, string advance, int mau_bc)
        {
            // Kept in a static field so that Detail can call the same name with "_Detail"
            // appended.
            strstore = CommandInfo["store_proc"].ToString();
            // An empty value becomes ""; any other value is cast to DateTime and formatted as
            // yyyyMMdd, an eight-digit year-month-day string.
            string tu = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            string den = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
            KindStyleReport = mau_bc;
            string tableShow = GetTableShow(mau_bc, false);
            try
            {
                dsSoth1 = new DataSet();
                // EXEC @store runs the procedure whose name is held in the @store parameter, so
                // the name and the arguments are passed as parameters rather than built into the
                // SQL text.
                cmd = new SqlCommand
                {
                    CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @advance"
                };
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = tu;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = den;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
                dsSoth1 = Sql.ExcuteReader(cmd);

                // The first load builds the browse window and subscribes its handlers; a reload
                // takes the else branch and only rebinds the data.
                if (isFirstLoad == true)
                {
                    if (dsSoth1 != null && dsSoth1.Tables.Count > 0)
                    {
                        LorlaNor.SysFunc.AddColumnForGroup(dsSoth1.Tables[0]);
                        // The fixed name "TableCT" is how binding, Print and F9 find the main
                        // table.
                        dsSoth1.Tables[0].TableName = "TableCT";
                        dsSoth1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay));
                        oBrowse.ObrowseView = dsSoth1.Tables["TableCT"].DefaultView;
                        oBrowse.BrowseFields = tableShow;
                        oBrowse.InitFormBrowse();
                        oBrowse.F7 += oBrowse_F7;
                        oBrowse.F5 += oBrowse_F5;
                        oBrowse.CTRL_R += oBrowse_CTRL_R;
                        oBrowse.CTRL_L += oBrowse_CTRL_L;
                        oBrowse.F9 += oBrowse_F9;
                        oBrowse.SetRowColorByTag("ftag", "1", Color.FromRgb(0x00, 0x00, 0x00), true);//Chỉ set những row có tag_ftag = '1'
                        oBrowse.frmBrw.Title = Title;
                    }
                }
                else
                {
                    // On reload, the saved group options row is overwritten with a fixed default
                    // array before the new data is shown.
                    if (GroupSelected != null && GroupSelected.Rows.Count > 0)
                        GroupSelected.Rows[0].ItemArray = new object[] { "0", "0", "0", "1", 0, 0, 0, 0, 0, 0, 0, 0 };

                    if (dsSoth1 != null && dsSoth1.Tables.Count > 0)
                    {
                        LorlaNor.SysFunc.AddColumnForGroup(dsSoth1.Tables[0]);
                        dsSoth1.Tables[0].TableName = "TableCT";
                        dsSoth1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay));
                        // Rebinds the grid of the existing window instead of calling
                        // InitFormBrowse again, so the handlers are not attached twice.
                        oBrowse.frmBrw.oBrowse.DataSource = dsSoth1.Tables["TableCT"].DefaultView;
                        oBrowse.SetActiveRecord();
                        (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).IsEnabled = false;
                    }
                }

                // ShowDialog blocks until the browse window closes, so the filter form stays open
                // underneath and is closed only afterwards.
                if (isFirstLoad)
                {
                    ((SMBase)oBrowse.frmBrw).LanguageID = "INTH1X_1";
                    oBrowse.ShowDialog();
                    _Form.Close();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reads the dates and filter from whichever FrmFilter is current, which may be a new
            // one created by CTRL_L, and reuses the template from the last call.
            CallReport(false, ((InfCtrl.ValueEditor)_Form.TxtStartDateTime).Value, ((InfCtrl.ValueEditor)_Form.TxtEndDateTime).Value, _Form.GetStringAdvance(), KindStyleReport);
            DtGroupInfo = null;
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Replaces the shared _Form, so later reloads and detail lookups read this new form's
            // values.
            _Form = new FrmFilter();
            _Form.Title = Title;
            _Form.isFirstLoad = false;
            _Form.ShowDialog();
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            Detail();
        }

        /// <summary>
        /// Adds a ma_vt condition for the selected row to the filter, then runs strstore +
        /// "_Detail" with the current dates. Table 0 is expected to hold one totals row (t_sl,
        /// t_tien, t_tien_nt) and table 1 the detail rows.
        /// </summary>
        private static void Detail()
        {
            string tableShow = GetTableShow(KindStyleReport, true);
            string Advance = _Form.GetStringAdvance();
            string macty = "";
            string VT = "";
            // With no selected record, nothing is shown.
            if (oBrowse.ActiveRecord == null) return;
            if (oBrowse.ActiveRecord.Cells["ma_vt"].Value != null)
                macty = oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim();
            VT = M_LAN.Equals("V") ? oBrowse.ActiveRecord.Cells["ten_vt"].Value.ToString().Trim() : oBrowse.ActiveRecord.Cells["ten_vt2"].Value.ToString().Trim();

            if (macty != "")
            {
                // Single quotes are doubled so the code stays a single SQL literal; for example
                // A'B becomes 'A''B'.
                Advance += " AND ma_vt = '" + macty.Replace("'", "''") + "'";
            }
            //RUN STORE CALL DETAIL-------------------------------
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @advance";
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore + "_Detail";
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = (string.IsNullOrEmpty(((InfCtrl.ValueEditor)_Form.TxtStartDateTime).Value.ToString())) ? "" : string.Format("{0:yyyyMMdd}", (System.DateTime)((InfCtrl.ValueEditor)_Form.TxtStartDateTime).Value);
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = (string.IsNullOrEmpty(((InfCtrl.ValueEditor)_Form.TxtEndDateTime).Value.ToString())) ? "" : string.Format("{0:yyyyMMdd}", (System.DateTime)((InfCtrl.ValueEditor)_Form.TxtEndDateTime).Value);
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = Advance;
                var ds = Sql.ExcuteReader(cmd);
                if (ds != null && ds.Tables.Count > 0)
                {
                    // This local oBrowse hides the static field, so the detail window is a
                    // separate browse and the main one is left unchanged.
                    FB.FormBrowse oBrowse = new FB.FormBrowse(SysObj, ds.Tables[1].DefaultView, tableShow);
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? "Chi tiet p.sinh cua " : "Details arising of ") + macty + " - " + VT);
                    // Totals come from the first row of table 0, each formatted with its own
                    // option format string.
                    oBrowse.AddValueSummary(new string[] { "so_luong", "tien", "tien_nt" }, new string[] { ToDec(ds.Tables[0].Rows[0]["t_sl"]).ToString(DalnoLio.Sys.Option.M_IP_SL), ToDec(ds.Tables[0].Rows[0]["t_tien"]).ToString(DalnoLio.Sys.Option.M_IP_TIEN), ToDec(ds.Tables[0].Rows[0]["t_tien_nt"]).ToString(DalnoLio.Sys.Option.M_IP_TIEN_NT) });
                    ((SMBase)oBrowse.frmBrw).LanguageID = "INTH1X_2";
                    oBrowse.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        private static void Print()
        {
            // The template index chosen in CallReport selects the report layout.
            ReportManager report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            DataSet dsCopyLoc = dsSoth1;
            // If any grid filter has conditions, the DataSet is copied and filtered so that the
            // shared dsSoth1 is not changed. Otherwise dsSoth1 itself is passed to the report.
            if (oBrowse.DataGrid.FieldLayouts[0].RecordFilters.Any(x => x.Conditions.Count > 0))
            {
                dsCopyLoc = dsSoth1.Copy();
                SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsCopyLoc, "TableCT");
            }
            DataTable dtTableInfo = ConditionSummaryCalculator.SumAll(oBrowse.DataGrid);
            dtTableInfo.TableName = "tbTC";
            // In the unfiltered case dsCopyLoc is dsSoth1, so a tbTC left from an earlier print
            // would still be there; removing it keeps Add from failing on a duplicate table name.
            if (dsCopyLoc.Tables.Contains(dtTableInfo.TableName)) dsCopyLoc.Tables.Remove(dtTableInfo.TableName);
            dsCopyLoc.Tables.Add(dtTableInfo);
            report.Preview(dsCopyLoc);
            // Rebinds the grid to the full TableCT view after the preview.
            oBrowse.DataGrid.DataSource = dsSoth1.Tables["TableCT"].DefaultView;
        }

        /// <summary>
        /// kind: 0: summary report. 1: Detail report
        /// </summary>
        private static string GetTableShow(int mau_bc, bool isDetail)
        {
            string tableShow = string.Empty;
            string[] temp = null;
            // Each browse column holds two lists joined by '|': the summary list first and the
            // detail list second. For example, "a;b|c;d" gives "a;b" for the main grid and "c;d"
            // for detail.
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            temp = CommandInfo["Vbrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            temp = CommandInfo["Vbrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            temp = CommandInfo["Ebrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            temp = CommandInfo["Ebrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
            }
            if (!isDetail)
                tableShow = temp[0];
            else
                tableShow = temp[1];
            return tableShow;
        }

        private static void oBrowse_F9(object sender, EventArgs e)//Group
        {
            INTH1X.INTH1XF10 xf = new INTH1XF10(GroupSelected);
            xf.Title = SysFunc.Cat_Dau(xf.Title);
            try
            {
                // If the dialog is cancelled, the method returns and keeps the previous options
                // and data.
                if (xf.ShowDialog() == false) return;
                // Stores a copy, so the saved options are separate from the dialog's own table.
                GroupSelected = xf.DataOption.Copy();
                if (DtGroupInfo == null)
                {
                    SqlCommand cmd = new SqlCommand("Select loai_nh, ma_nh, ten_nh, ten_nh2 from dmnhvt");
                    DtGroupInfo = Sql.ExcuteReader(cmd).Tables[0];
                }
                //InsertListGroup dataSource, dtInfoGroup,  GroupField, field_groupInfo, InfoField, Sorting , SumFields
                string FieldGroup = "", Sorting = "";
                int tmp1, tmp2, tmp3, tmp4;
                tmp4 = 0;
                // A value that does not parse leaves 0, and that group level is skipped.
                int.TryParse(xf.DataOption.Rows[0]["group1"].ToString(), out tmp1);
                int.TryParse(xf.DataOption.Rows[0]["group2"].ToString(), out tmp2);
                int.TryParse(xf.DataOption.Rows[0]["group3"].ToString(), out tmp3);
                int.TryParse(xf.DataOption.Rows[0]["sortby"].ToString(), out tmp4);

                // Non-zero group levels are joined in order; for example, group1 "2", group2 "0"
                // and group3 "5" give "2;5".
                if (tmp1 != 0)
                    FieldGroup += (FieldGroup == "" ? "" : ";") + xf.DataOption.Rows[0]["group1"].ToString();
                if (tmp2 != 0)
                    FieldGroup += (FieldGroup == "" ? "" : ";") + xf.DataOption.Rows[0]["group2"].ToString();
                if (tmp3 != 0)
                    FieldGroup += (FieldGroup == "" ? "" : ";") + xf.DataOption.Rows[0]["group3"].ToString();

                // 0 sorts by the item name in the current language, 1 sorts by item code, and any
                // other value leaves Sorting empty.
                switch (tmp4)
                {
                    case 0:
                        Sorting = M_LAN == "V" ? "ten_vt" : "ten_vt2";
                        break;
                    case 1:
                        Sorting = "ma_vt";
                        break;
                    default:
                        break;
                }

                // Applies the grouping directly to the shared TableCT, using nh_vt as the group
                // field and the cached group names, with the name columns and SumFields passed as
                // shown.
                LorlaNor.SysFunc.InsertListGroup(dsSoth1.Tables["TableCT"], DtGroupInfo, "nh_vt", FieldGroup, "ten_vt;ten_vt2", Sorting, SumFields);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
