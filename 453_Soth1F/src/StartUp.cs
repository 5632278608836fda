/*
 * Runs a date-range report from a stored procedure and shows it in a browse grid that has keys for
 * drill-down, printing, grouping and refresh. Show reads the command row for the menu id, takes
 * dates and filter codes from a Soth1FLoc dialog, builds cmdQuery and binds the first result table
 * to the shared oBrowse. The key handlers then work on that state: F5 opens item detail, F7
 * previews the report, F9 inserts group rows, CTRL_L asks for new filters and CTRL_R re-runs
 * cmdQuery. cmdQuery, loc, sFieldArrays and dsSoth1F are set in Show before the grid opens, and
 * the handlers rely on them being there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DalnoLio;
using System.Data;
using System.Data.SqlClient;
using Soth1F.Properties;
using LorlaNor;
using SmErrorLib;
using LorlaNor.SM.FormBrowse;
using SmReport4;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Helpers;

namespace Soth1F
{
    /// <summary>
    /// Entry point started through StartupBase.Run, which sets Namespace and then opens the filter
    /// dialog for Menu_Id.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the current query result, with the report rows in Tables[0]; it is static so the
        /// static F9 handler can group the same table the instance handlers refresh and print.
        /// </summary>
        private static DataSet dsSoth1F;
        /// <summary>
        /// Static for the same reason: _browser_F9 is static and must rebind this grid.
        /// </summary>
        static FormBrowse oBrowse = new FormBrowse();
        private DataRow drCommandInfo;
        private DataTable dtInfo, dtFilter;
        /// <summary>
        /// Browse field specs split on '|': index 0 lists the main grid columns and index 1 the F5
        /// detail columns, so the command row's browse string needs both parts for F5 to work.
        /// </summary>
        private string[] sFieldArrays;
        /// <summary>
        /// Built once in Show and reused by LoadRefresh and F5; CTRL_L only changes its parameter
        /// values.
        /// </summary>
        private SqlCommand cmdQuery;
        private Soth1FLoc loc;
        /// <summary>
        /// Group catalog cache loaded by F9 on first use; CTRL_R sets it back to null so the next
        /// F9 reads the table again.
        /// </summary>
        public static DataTable DtGroupInfo = null;
        /// <summary>
        /// Last grouping options confirmed in the F9 dialog, passed back into that dialog the next
        /// time it opens.
        /// </summary>
        public static DataTable GroupSelected = null;
        /// <summary>
        /// Semicolon-separated columns that InsertListGroup totals on the group rows.
        /// </summary>
        private static string SumFields = "so_luong;tien;tien_nt;tien2;tien_nt2;thue;thue_nt;ck;ck_nt;pt;pt_nt;lai;lai_nt";
        public override void Run()
        {
            Namespace = "Soth1F";
            Show(Menu_Id);
        }

        private void Show(string id)
        {
            // No command row, or an empty one, means no report is configured for this id, so
            // nothing is shown.
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;
            dtInfo = new System.Data.DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(System.DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(System.DateTime)));
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.AddRange(new System.Data.DataColumn[] { new System.Data.DataColumn("ma_kh", typeof(string)) });
            dtFilter.Columns.AddRange(new System.Data.DataColumn[] { new System.Data.DataColumn("ma_vt", typeof(string)) });
            // One empty row gives the dialog a record to edit; the handlers read the filter codes
            // from row 0.
            dtFilter.Rows.Add(new Object[] { "", "" });
            loc = new Soth1FLoc();
            loc.DataContext = dtFilter;
            loc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());
            // Cancelling the filter dialog ends the report without running any query.
            if (!loc.ShowDialog()) return;
            dtInfo.Rows.Add(Convert.ToDateTime(loc.txtNgay_ct1.Value), Convert.ToDateTime(loc.txtNgay_ct2.Value));
            String sMa_kh = dtFilter.Rows[0]["ma_kh"].ToString().Trim();
            String sMa_vt = dtFilter.Rows[0]["ma_vt"].ToString().Trim();
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = loc.txtNgay_ct1.Value;
            cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = loc.txtNgay_ct2.Value;
            cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = GetAdvance();
            // An empty or null result stops here, before the grid is built.
            dsSoth1F = Sql.ExcuteReader(cmdQuery);
            if (dsSoth1F == null || dsSoth1F.Tables.Count == 0) return;
            // The filter table rides along in the result set; LoadRefresh moves it into each
            // refreshed DataSet.
            dsSoth1F.Tables.Add(dtFilter);
            // Picks the field spec by language and by report template: for example, M_LAN "V" with
            // txtMau_bc 1 uses Vbrowse1, and any other template value uses Vbrowse2.
            if (M_LAN.Equals("V")) 
                if (Convert.ToInt16(loc.txtMau_bc.Value) == 1)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if(Convert.ToInt16(loc.txtMau_bc.Value) == 1)
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            else sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            string sBrwFields = "";
            sBrwFields = sFieldArrays[0];
            // Adds the helper columns the grouping code needs; LoadRefresh repeats this because a
            // fresh query table lacks them.
            SysFunc.AddColumnForGroup(dsSoth1F.Tables[0]);
            oBrowse.ObrowseView = dsSoth1F.Tables[0].DefaultView;
            oBrowse.BrowseFields = sBrwFields;
            oBrowse.InitFormBrowse();
            oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
            oBrowse.F9 += new FormBrowse.GridKeyUp_F9(_browser_F9);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());
            oBrowse.SetRowColorByTag("ftag", "1", System.Windows.Media.Color.FromRgb(0,0,0), true);
            oBrowse.frmBrw.LanguageID = "Soth1F_1";
            // Blocks until the grid is closed, and the application shuts down when it returns.
            oBrowse.ShowDialog();
            System.Windows.Application.Current.Shutdown();
        }

        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            LoadRefresh();
            
            // Cleared after the reload so the next F9 fetches the group catalog again.
            DtGroupInfo = null;
        }

        private void LoadRefresh()
        {

            // Resets the stored grouping choice, because the reloaded table has no group rows; the
            // next F9 dialog opens with these values.
            if (GroupSelected != null && GroupSelected.Rows.Count > 0)
                GroupSelected.Rows[0].ItemArray = new object[] { "0", "0", "0", "1", 0, 0, 0, 0, 0, 0, 0, 0 };
            
            DataSet dsLoad = Sql.ExcuteReader(cmdQuery);
            if (dsSoth1F == null || dsLoad == null) return;

            // Chosen again because CTRL_L may have replaced loc with a different report template.
            if (M_LAN.Equals("V"))
                if (Convert.ToInt16(loc.txtMau_bc.Value) == 1)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if(Convert.ToInt16(loc.txtMau_bc.Value) == 1)
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
            string sBrwFields = "";
            sBrwFields = sFieldArrays[0];
            DataTable dtTemp;
            string strRowFilter = dsSoth1F.Tables[0].DefaultView.RowFilter;
            DataRecord active = oBrowse.ActiveRecord;
            int selectedRowIndex = 0;
            // The active row's index is kept so the same position can be selected again after
            // rebinding.
            if (active != null)
                selectedRowIndex = active.Index;
            // Tables past the count the query returned, such as the Filter table added in Show,
            // are moved from the old DataSet into the new one.
            for(int i = dsLoad.Tables.Count; i < dsSoth1F.Tables.Count; i++)
            {
                dtTemp = dsSoth1F.Tables[i];
                dsSoth1F.Tables.RemoveAt(i);
                dsLoad.Tables.Add(dtTemp);
            }
            dsSoth1F = dsLoad;
            SysFunc.AddColumnForGroup(dsSoth1F.Tables[0]);
            
            // Summaries and layouts are cleared and rebuilt from the field spec, since the new
            // table can have a different schema.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.DataGrid.FieldLayouts.Clear();
            FieldLayout oLayoutSource = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, sBrwFields, dsSoth1F.Tables[0]);
            oBrowse.DataGrid.FieldLayouts.Add(oLayoutSource);
            SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, sBrwFields);

            oBrowse.DataGrid.DataSource = dsSoth1F.Tables[0].DefaultView;
            // Reselects the row at the saved index only if the new data still has that many
            // records; otherwise no row is activated.
            if (selectedRowIndex < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[selectedRowIndex];
        }
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            Soth1FLoc newLoc = new Soth1FLoc();
            newLoc.DataContext = dtFilter;
            newLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());
            // On cancel, loc and the query parameters keep their earlier values and nothing is
            // reloaded.
            if (!newLoc.ShowDialog()) return;
            loc = newLoc;
            cmdQuery.Parameters["@Ngay_ct1"].Value = loc.txtNgay_ct1.Value;
            cmdQuery.Parameters["@Ngay_ct2"].Value = loc.txtNgay_ct2.Value;
            cmdQuery.Parameters["@Advance"].Value = GetAdvance();
            LoadRefresh();
        }
        string GetAdvance()
        {
            string sAdvance = "1=1";
            if(!string.IsNullOrEmpty(loc.txtMa_kh.Text))
                sAdvance += " AND ma_kh like '"+loc.txtMa_kh.Text.Trim().Replace("'", "''")+"%'";
            if(!string.IsNullOrEmpty(loc.txtMa_vt.Text))
                sAdvance += " AND ma_vt like '" + loc.txtMa_vt.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(loc.txtMaKho.Text))
                sAdvance += " AND ma_kho LIKE '" + loc.txtMaKho.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(loc.txtMaDVCS.Text))
                sAdvance += " AND ma_dvcs LIKE '" + loc.txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            // The dialog's advanced filter is appended as given, unless it is null, empty or the
            // neutral "1=1".
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && loc.AdvanceFilter != "1=1")
                sAdvance += " AND " + loc.AdvanceFilter;
            return sAdvance;
        }
        void _browser_F5(object sender, EventArgs e)
        {
            // Only data records open detail; group or summary records and an empty grid are
            // ignored.
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
            DataRow drCurrent = ((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;
            // Rows with a blank item code have nothing to drill into.
            if (drCurrent["ma_vt"].ToString().Trim() == "") return;
            SqlCommand cmdSource = new SqlCommand();
            cmdSource.CommandText = "exec [Soth1F_detail] @Ngay_ct1,@Ngay_ct2,@Advance";
            // Copies the date and filter parameters from cmdQuery, then narrows @Advance to the
            // chosen item: for item "VT01" and advance "1=1" it becomes "ma_vt = 'VT01' AND 1=1".
            foreach (SqlParameter rows in cmdQuery.Parameters) cmdSource.Parameters.AddWithValue(rows.ParameterName, rows.Value);
            cmdSource.Parameters["@Advance"].Value = string.Format("ma_vt = '{0}' AND {1}", drCurrent["ma_vt"].ToString().Trim().Replace("'", "''"), cmdQuery.Parameters["@Advance"].Value);
            DataTable dtSource = Sql.ExcuteReader(cmdSource).Tables[0];
            string strFields = sFieldArrays[1];

            DataView dtView = dtSource.DefaultView;
            dtView.Sort = "ngay_ct, stt_ct_nkc, so_ct";
            FormBrowse oBrw = new FormBrowse(SysObj, dtSource.DefaultView, strFields);

            // The Vietnamese layout shows ten_vt and any other language shows ten_vt2 in the
            // title.
            if (M_LAN.Equals("V"))
                oBrw.frmBrw.Title = string.Format(M_LAN.Equals("V") ? "Chi tiết phát sinh của {0} - {1}" : "Detail of {0} - {1}", drCurrent["ma_vt"].ToString().Trim(), drCurrent["ten_vt"].ToString().Trim());
            else
                oBrw.frmBrw.Title = string.Format(M_LAN.Equals("V") ? "Chi tiết phát sinh của {0} - {1}" : "Detail of {0} - {1}", drCurrent["ma_vt"].ToString().Trim(), drCurrent["ten_vt2"].ToString().Trim());
            oBrw.frmBrw.Title = SysFunc.Cat_Dau(oBrw.frmBrw.Title);
            oBrw.frmBrw.LanguageID = "Soth1F_2";
            oBrw.ShowDialog();
        }

        void _browser_F7(object sender, EventArgs e)
        {
            ReportManager oReport = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            // Without an active grid filter, dsfilter is dsSoth1F itself, so the else branch
            // rebuilds that DataSet's own tables.
            DataSet dsfilter = dsSoth1F;
            dtInfo.Clear();
            // Refreshes the header table with the dates currently in loc, which CTRL_L may have
            // changed.
            dtInfo.Rows.Add( loc.txtNgay_ct1.dValue, loc.txtNgay_ct2.dValue);
            DataTable dtTbl = dsSoth1F.Tables[0];
            // Totals come from the grid as displayed, not from the DataTable, so they follow any
            // grid filter.
            DataTable dtTotal = ConditionSummaryCalculator.SumAll(oBrowse.DataGrid);
            dtTotal.TableName = "tbTC";
            String strSortOlds = dsSoth1F.Tables[0].DefaultView.Sort;
            
            // When the grid has filter conditions, the report is built from a copy so the shared
            // table and its view are left untouched.
            if (oBrowse.DataGrid.FieldLayouts[0].RecordFilters.Any(x => x.Conditions.Count > 0))
            {
                dsfilter = new System.Data.DataSet();
                dtTbl = dsSoth1F.Tables[0].Copy();
                dtTbl.TableName = "Table";
                dsfilter.Tables.Add(dtInfo.Copy());
                dsfilter.Tables.Add(dtTbl);
                dtTbl.DefaultView.Sort = dsSoth1F.Tables[0].DefaultView.Sort;

                SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsfilter, "Table");
            }
            else
            {
                dtTbl.TableName = "Table";
                // Drops the extra tables, such as Filter, and puts dtInfo ahead of the data table.
                dsfilter.Tables.Clear();
                dsfilter.Tables.Add(dtInfo);
                dsfilter.Tables.Add(dtTbl);
            }
            dtTbl.DefaultView.Sort = strSortOlds;
            dsfilter.Tables.Add(dtTotal);
            oReport.Preview(dsfilter);
            // Removing the header table after preview puts the data table back at Tables[0] of
            // dsSoth1F, where the other handlers read it.
            if (dsfilter.Tables.Contains(dtInfo.TableName)) dsfilter.Tables.Remove(dtInfo.TableName);
        }

        static void _browser_F9(object sender, EventArgs e)
        {
            // The dialog opens with the previous choice; null is passed on the first use and after
            // a refresh.
            Soth1FF10 f = new Soth1FF10(GroupSelected);
            f.Title = SysFunc.Cat_Dau(f.Title);
            try
            {
                if(f.ShowDialog()){
                    GroupSelected = f.DataOption.Copy();
                    if (DtGroupInfo == null)
                    {
                        SqlCommand sql = new SqlCommand("Select loai_nh, ma_nh, ten_nh, ten_nh2 from dmnhvt");
                        DtGroupInfo = Sql.ExcuteReader(sql).Tables[0];
                    }
                    //Thiết lập các trường group và sort
                    string sGroup = "", sSort = "";
                    int nSortby = 0;
                    int iGroup1 = 0, iGroup2 = 0, iGroup3 = 0;
                    // A value that does not parse counts as 0, and a group level equal to 0 is
                    // left out.
                    int.TryParse(f.DataOption.Rows[0]["group1"].ToString(), out iGroup1);
                    int.TryParse(f.DataOption.Rows[0]["group2"].ToString(), out iGroup2);
                    int.TryParse(f.DataOption.Rows[0]["group3"].ToString(), out iGroup3);
                    int.TryParse(f.DataOption.Rows[0]["sortby"].ToString(), out nSortby);
                    // Nonzero levels are joined in order with ';': for example, group1 "2", group2
                    // "0" and group3 "1" give "2;1".
                    if (iGroup1 != 0)
                        sGroup += (sGroup == "" ? "" : ";") + f.DataOption.Rows[0]["group1"].ToString();
                    if (iGroup2 != 0)
                        sGroup += (sGroup == "" ? "" : ";") + f.DataOption.Rows[0]["group2"].ToString();
                    if (iGroup3 != 0)
                        sGroup += (sGroup == "" ? "" : ";") + f.DataOption.Rows[0]["group3"].ToString();
                    // Sort choice 0 sorts by the item name for the current language and 1 by item
                    // code; any other value leaves the sort empty.
                    switch (nSortby)
                    {
                        case 0:
                            sSort = M_LAN == "V" ? "ten_vt" : "ten_vt2";
                            break;
                        case 1:
                            sSort = "ma_vt";
                            break;
                    }
                    SysFunc.InsertListGroup(dsSoth1F.Tables[0], DtGroupInfo, "nh_vt", sGroup, "ten_vt;ten_vt2", sSort, SumFields);
                    //Binding lại Grid
                    oBrowse.DataGrid.DataSource = dsSoth1F.Tables[0].DefaultView;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the dialog, the catalog query or the grouping is logged, and the
                // grid keeps its current data.
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
