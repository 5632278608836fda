// StartUp of the product-filtered cost allocation report, written after the family's built
// 319_COLSXBCPBNVL/src/StartUp.cs (same procedure parameters, where @Ma_sp was always "%"): here the
// filter window's product code (g_ma_sp) goes to @Ma_sp as a prefix like the other codes.
using System;
using System.Data;
using System.Linq;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;

namespace COLSXBCPBNVL2{
    class StartUp:StartupBase
    {
        public static DataSet dsReport = new DataSet();
        public static DataSet dsPrint = new DataSet();
        public static DataSet dsReport_Ct = new DataSet();
        public static string tableList = "v_COLSXBCPBNVL";
        /// <summary>
        /// One command is shared by the first load and every refresh.
        /// </summary>
        static System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
      
        public static LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowse;
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse_ct;
        public static FrmLoc _frmLoc;
        private static bool browseClosed;
        public static DataRow commandInfo;

        public static System.DateTime M_NGAY_KY1 = new DateTime();
        public static string M_MA_DVCS;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;

        public static string g_ma_dvcs;
        public static string g_ma_bpht;
        public static string g_ma_ytcp;
        public static string g_so_lsx;
        public static string g_ma_vt;
        public static string g_ma_sp;
        public static int g_nam;
        public static int g_thang;
        public static bool g_kindReport;
        public static int kindStyleReport = -1;
        public override void Run()
        {
          
            StartupBase.Namespace = "COLSXBCPBNVL2";
            try
            {
                //thong tin chung
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // Takes the first column of the first unit row. An empty table throws, and the
                // error is logged below.
                M_MA_DVCS = SysObj.DmdvcsInfo.Rows[0][0].ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                // This throws if the variable is not a DateTime.
                M_NGAY_KY1 = (System.DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                commandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
          
                // Without command info no window opens and Run just returns.
                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();

                }


            }
            catch (Exception ex)
            {

                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The filter is stored in the g_ fields first, so refreshes and the tableInfo row reuse
        /// it.
        /// </summary>
        public static void CallGridReport(Boolean isFirstLoad, String ma_dvcs, String ma_ytcp, String ma_bpht, String so_lsx, String ma_vt, String ma_sp, int nam, int thang, Boolean kindReport)
        {
            g_ma_dvcs = ma_dvcs;
            g_ma_ytcp = ma_ytcp;
            g_ma_bpht = ma_bpht;
            g_so_lsx = so_lsx;
            g_ma_vt = ma_vt;
            g_ma_sp = ma_sp;
            g_nam = nam;
            g_thang = thang;
            g_kindReport = kindReport;

            if (isFirstLoad)
            {
                // Parameters are created once on the shared command. The refresh path only
                // reassigns their values by name.
                cmd.CommandText = commandInfo["store_proc"].ToString();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Clear();
                // Each filter gets a trailing "%" so it matches by prefix. An empty filter becomes
                // "%" and matches everything.
                cmd.Parameters.Add("@Ma_ytcp", SqlDbType.VarChar).Value = ma_ytcp + "%";
                // Year and month are sent as strings. For example, 2024 and 3 are sent as "2024"
                // and "3".
                cmd.Parameters.Add("@nam", SqlDbType.VarChar, 52).Value = nam;
                cmd.Parameters.Add("@thang", SqlDbType.VarChar).Value = thang;
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs + "%";
                cmd.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = ma_bpht + "%";
                cmd.Parameters.Add("@So_lsx", SqlDbType.VarChar).Value = so_lsx + "%";
                cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = ma_vt + "%";
                cmd.Parameters.Add("@Ma_sp", SqlDbType.VarChar).Value = ma_sp + "%";

                dsReport = SysObj.ExcuteReader(cmd);

                // Copies are needed because a DataTable belongs to only one DataSet. The copies
                // are renamed before adding because they keep the original names, and a duplicate
                // name in the DataSet throws. The DataSet then holds Tables[0], Tables[1], tbMain,
                // tbDetail and tableInfo.
                DataTable dtbDetail = dsReport.Tables[1].Copy();
                DataTable dtbMain = dsReport.Tables[0].Copy();

                dtbMain.TableName = "tbMain";
                dtbDetail.TableName = "tbDetail";

                dsReport.Tables.Add(dtbMain);
                dsReport.Tables.Add(dtbDetail);

                // Create table mang thong tin bien bao cao
                dsReport.Tables.Add(CreateTableInfo().Copy());
  
                // 1 picks the Browse1 layouts and 2 the Browse2 layouts. The same value is passed
                // to the report manager.
                kindStyleReport = kindReport ? 1 : 2;
                string glbrowse = "", lcbrowse = "";
                string[] splitEbrowse;
                string[] splitVbrowse;

                string[] columns = { "ma_ytcp", "ma_bpht", "so_lsx", "ma_vt" };
                DataColumn[] parentColumns = dtbMain.Columns
                                                .Cast<DataColumn>()
                                                .Where(x => columns.Any(x1 => x1 == x.ColumnName)) // lay mac du lieu can lay.
                                                .ToArray();

                DataColumn[] childColumns = dtbDetail.Columns
                                                .Cast<DataColumn>()
                                                .Where(x => columns.Any(x1 => x1 == x.ColumnName)) // lay mac du lieu can lay.
                                                .ToArray();

                string relationName = "ma_vt_relation";
                // The relation pairs columns by position, and each array keeps its own table's
                // column order, not the order of "columns". Both result sets must list these four
                // columns in the same relative order. With constraints on, adding it throws if the
                // main keys repeat or a detail row has no parent.
                DataRelation relation = new DataRelation(relationName, parentColumns, childColumns, true);


                dsReport.Relations.Add(relation);

                // Only "E" selects the English layouts; any other language gets the V ones.
                if (StartupBase.M_LAN == "E")
                {
                    splitEbrowse = commandInfo["EBrowse1"].ToString().Trim().Split('|');
                    splitVbrowse = commandInfo["EBrowse2"].ToString().Trim().Split('|');

                }
                else
                {
                    splitEbrowse = commandInfo["VBrowse1"].ToString().Trim().Split('|');
                    splitVbrowse = commandInfo["VBrowse2"].ToString().Trim().Split('|');
                }

                if (kindStyleReport == 1)
                {
                    // Each browse string must contain a '|'. The part before it lays out the main
                    // grid and the part after it the detail grid. Without it, index 1 throws.
                    glbrowse = splitEbrowse[0];
                    lcbrowse = splitEbrowse[1];
                }
                else
                {
                    glbrowse = splitVbrowse[0];
                    lcbrowse = splitVbrowse[1];
                }


                // These key fields are the same four columns used in the relation.
                oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(SysObj, dtbMain.DefaultView, dtbDetail.DefaultView, glbrowse, lcbrowse, "ma_ytcp;ma_bpht;so_lsx;ma_vt");
                // Ctrl+R reruns the query with the stored filter. Ctrl+L reopens the filter
                // window.
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString()); ;
            }
            else
            {
                cmd.Parameters["@Ma_ytcp"].Value = ma_ytcp + "%";
                cmd.Parameters["@nam"].Value = nam;
                cmd.Parameters["@thang"].Value = thang;
                cmd.Parameters["@Ma_dvcs"].Value = ma_dvcs + "%";
                cmd.Parameters["@Ma_bpht"].Value = ma_bpht + "%";
                cmd.Parameters["@So_lsx"].Value = so_lsx + "%";
                cmd.Parameters["@Ma_vt"].Value = ma_vt + "%";
                cmd.Parameters["@Ma_sp"].Value = ma_sp + "%";
                dsReport.Clear();
                dsReport = SysObj.ExcuteReader(cmd);
                DataTable dtbMain = dsReport.Tables[0].Copy();
                DataTable dtbDetail = dsReport.Tables[1].Copy();

                dtbMain.TableName = "tbMain";
                dtbDetail.TableName = "tbDetail";
               
                dsReport.Tables.Add(dtbMain);
                dsReport.Tables.Add(dtbDetail);

                // Create table thong tin bao cao
                dsReport.Tables.Add(CreateTableInfo().Copy());

                string[] columns = { "ma_ytcp", "ma_bpht", "so_lsx", "ma_vt" };
                DataColumn[] parentColumns = dtbMain.Columns
                                                .Cast<DataColumn>()
                                                .Where(x => columns.Any(x1 => x1 == x.ColumnName)) // lay mac du lieu can lay.
                                                .ToArray();

                DataColumn[] childColumns = dtbDetail.Columns
                                                .Cast<DataColumn>()
                                                .Where(x => columns.Any(x1 => x1 == x.ColumnName)) // lay mac du lieu can lay.
                                                .ToArray();

                dsReport.Relations.Add(new DataRelation("ma_vt_relation", parentColumns, childColumns, true));

                string glBrowse = "", lcBrowse = "";
                string[] splitEbrowse;
                string[] splitVbrowse;

                if (StartupBase.M_LAN == "E")
                {
                    splitEbrowse = commandInfo["EBrowse1"].ToString().Trim().Split('|');
                    splitVbrowse = commandInfo["EBrowse2"].ToString().Trim().Split('|');

                }
                else
                {
                    splitEbrowse = commandInfo["VBrowse1"].ToString().Trim().Split('|');
                    splitVbrowse = commandInfo["VBrowse2"].ToString().Trim().Split('|');
                }

                if (kindStyleReport == 1)
                {
                    glBrowse = splitEbrowse[0];
                    lcBrowse = splitEbrowse[1];
                }
                else
                {
                    glBrowse = splitVbrowse[0];
                    lcBrowse = splitVbrowse[1];
                }


                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fl1 = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, glBrowse, dtbMain);
                oBrowse.DataGrid.FieldLayouts.Add(fl1);
                LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, glBrowse);


                oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowseCt, lcBrowse, dtbDetail);
                oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(fl);
                LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowseCt, lcBrowse);

                oBrowse.frmBrw.oBrowse.DataSource = dtbMain.DefaultView;
                oBrowse.frmBrw.oBrowseCt.DataSource = dtbDetail.DefaultView;

                (oBrowse.frmBrw.oBrowse.FieldLayouts[0] as FieldLayout).SummaryDefinitions.Clear();
                (oBrowse.frmBrw.oBrowseCt.FieldLayouts[0] as FieldLayout).SummaryDefinitions.Clear();

                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }

            if (isFirstLoad)
            {
                // ShowDialog blocks until the report window closes; only then is the filter window
                // closed.
                oBrowse.frmBrw.LanguageID = "COLSXBCPBNVL2_1";
                oBrowse.ShowDialog();
                browseClosed = true;

                _frmLoc.Close();
            }
        }
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;
            _frmLoc.txtYear.Focus();

            // From here on, while the report window is open, closing the filter window only hides
            // it, so it can be shown again.
            _frmLoc.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            });
        }


        /// <summary>
        /// Null or unparsable input gives 0.
        /// </summary>
        private static Decimal DecimalTryParse(object value)
        {
            decimal result = 0;

            if (value != null)
                Decimal.TryParse(value.ToString(), out result);

            return result;
        }

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // With no detail rows nothing is previewed.
            if (dsReport.Tables[1].Rows.Count == 0)
                return;

            // This snapshot lets the print-only edits below be undone after preview.
            dsPrint = dsReport.Copy();

            SmReport.ReportManager reportManager = new SmReport.ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);

            LorlaNor.SysFunc.DSCopyWithFilter((Infragistics.Windows.DataPresenter.XamDataGrid)oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
           
            // A dated row is indented first. The later checks trim, so an indented blank ma_vt
            // still counts as empty. For example, ma_vt "VT01" prints as "   VT01".
            for (int i = 0; i < dsReport.Tables["tbDetail"].Rows.Count; i++)
            {
                if (dsReport.Tables["tbDetail"].Rows[i]["ngay_ct"].ToString().Trim() != "")
                {
                    dsReport.Tables["tbDetail"].Rows[i]["ten_vt"] = "   " + dsReport.Tables["tbDetail"].Rows[i]["ten_vt"];
                    dsReport.Tables["tbDetail"].Rows[i]["ten_vt2"] = "   " + dsReport.Tables["tbDetail"].Rows[i]["ten_vt2"];
                    dsReport.Tables["tbDetail"].Rows[i]["ma_vt"] = "   " + dsReport.Tables["tbDetail"].Rows[i]["ma_vt"];
                }
                // Matching is on the trimmed, upper-cased name. Such a total row gets the fixed
                // labels "Cộng:" and "Total:" and a five-space indent on ma_vt.
                if (dsReport.Tables["tbDetail"].Rows[i]["ten_vt"].ToString().Trim().ToUpper() == "CỘNG:")
                {
                    dsReport.Tables["tbDetail"].Rows[i]["ten_vt"] = "Cộng:";
                    dsReport.Tables["tbDetail"].Rows[i]["ten_vt2"] = "Total:";
                    dsReport.Tables["tbDetail"].Rows[i]["ma_vt"] = "     " + dsReport.Tables["tbDetail"].Rows[i]["ma_vt"];
                }
                if (dsReport.Tables["tbDetail"].Rows[i]["ma_vt"].ToString().Trim() == "")
                {
                    dsReport.Tables["tbDetail"].Rows[i]["ma_vt"] = dsReport.Tables["tbDetail"].Rows[i]["ma_sp"];
                }
            }

            reportManager.Preview(dsReport);

            LorlaNor.SysFunc.ResetFilter(ref dsReport, "tbDetail");
            // Restores the unedited data so the grid's next print starts from the query result.
            dsReport = dsPrint.Copy();
        }
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            StartUp.CallGridReport(false, g_ma_dvcs, g_ma_ytcp, g_ma_bpht, g_so_lsx, g_ma_vt, g_ma_sp, g_nam, g_thang, g_kindReport);
        }
        /// <summary>
        /// Returns the whole browse string, unsplit. "V" gives the V columns and any other language
        /// the E ones. A kind other than 1 or 2 gives an empty string. The language is read from
        /// options here, not from StartupBase.M_LAN.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string init = string.Empty;
            string lan = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (lan)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            init = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 2:
                            init = commandInfo["Vbrowse2"].ToString();
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 1:
                            init = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 2:
                            init = commandInfo["Ebrowse2"].ToString();
                            break;
                        default:
                            break;
                    }
                    break;
            }
            return init;
        }
        /// <summary>
        /// The single row gets its values from the column defaults. This captures the g_ fields as
        /// they are at the time of the call.
        /// </summary>
        public static DataTable CreateTableInfo()
        {
            DataTable rpt_info = new DataTable();

            rpt_info.TableName = "tableInfo";

            DataColumn column = new DataColumn("ma_dvcs", typeof(string));
            column.DefaultValue = g_ma_dvcs;
            rpt_info.Columns.Add(column);

            column = new DataColumn("nam", typeof(int));
            column.DefaultValue = g_nam;
            rpt_info.Columns.Add(column);

            column = new DataColumn("thang", typeof(int));
            column.DefaultValue = g_thang;
            rpt_info.Columns.Add(column);

            DataRow newRow = rpt_info.NewRow();

            rpt_info.Rows.Add(newRow);
            return rpt_info;
        }
    }

}
