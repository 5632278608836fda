/*
 * Runs a report command from start to finish through static state that the filter form and the
 * browse window share. Run reads the command row for Menu_Id, parses its parameter string into
 * Type, Tk and Tk_thue, reads the system options and shows FrmFilter modally. When the user
 * presses OK in the filter, CallReport runs the command's stored procedure with parameters. The
 * first call fills dsZCCOTH2VV and opens a modal FormBrowse. Later calls reuse the same SqlCommand
 * and browse to refresh the data. Ctrl+L shows the filter again, Ctrl+R refreshes with the current
 * filter values, and F7 previews the report with a totals table. Run must finish parsing before
 * the filter is built, and the first CallReport must pass isFirstLoad true, because only that path
 * creates cmd and oBrowse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using LorlaNor.SM;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using ZCCOTH2VV.Properties;
using Infragistics.Windows.Editors;
using LorlaNor.SM.FormBrowse;

namespace ZCCOTH2VV
{
    public class StartUp : StartupBase
    {
        #region For non not-sm Form
        /// <summary>
        /// Data handed to the report: tableInfo at index 0 and tbDetail at index 1 after a first
        /// load, plus tbSum once F7 has been pressed.
        /// </summary>
        public static DataSet dsZCCOTH2VV = new DataSet();
        public static DataRow CommandInfo;
        /// <summary>
        /// Holds the last mau_bc passed to CallReport, which F7 forwards to ReportManager; it stays
        /// -1 until the first report.
        /// </summary>
        static int KindStyleReport = -1;
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        public static string no_co;
        public static string Title = "";
        /// <summary>
        /// Table list that FrmFilter hands to GridSearch when it loads.
        /// </summary>
        public static string TableList = "v_dmvv";
        /// <summary>
        /// Tk, Tk_thue and Type keep these defaults only until Run overwrites them from the command
        /// parameters.
        /// </summary>
        public static string Tk = "331";
        public static string Tk_thue = "133";
        public static string Type = "0";
        /// <summary>
        /// oBrowse and cmd are created once, on the first CallReport, and reused by every refresh.
        /// </summary>
        private static FormBrowse oBrowse;
        private static FrmFilter _Form;
        /// <summary>
        /// Set to true only after the browse dialog returns, so that the Closing handler added by
        /// Ctrl+L stops cancelling the filter's close.
        /// </summary>
        private static bool browseClosed;
        private static SqlCommand cmd;

        public override void Run()
        {
           
            Namespace = "ZCCOTH2VV";
            // A null row means Menu_Id matched no command; the message is shown and Run stops.
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            // Shut down only when running as its own process. Under ZalnoVel, only this command
            // returns.
            if (CommandInfo == null)
            {
                ExMessageBox.Show(2535, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }
            // Needs at least three ';'-separated parts. For example, "0;331;133" gives Type "0",
            // Tk "331" and Tk_thue "133".
            string[] parameter = CommandInfo["parameter"].ToString().Split(';');
            Type = parameter[0];
            Tk = parameter[1];
            Tk_thue = parameter[2];

            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

            // Cho bien hien thi tên form title
            Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
            // Any language other than "V" takes the second title column.
            if (M_LAN != "V")
                Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());

            // Built after Tk and Tk_thue are parsed, because the FrmFilter constructor copies them
            // into its account boxes.
            _Form = new FrmFilter();
            browseClosed = false;
            SysFunc.LoadIcon(_Form);
            _Form.Title = Title;
            // Blocks until the filter closes, which happens only after the first browse dialog has
            // been closed.
            _Form.ShowDialog();
        }
        #endregion

        /// <summary>
        /// Builds a one-row header table for the report from the account and date range. Dates come
        /// out as day-month-year with dashes. An argument whose ToString is empty gives an empty
        /// string, and the four caption columns are always empty.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2)
        {
            DataTable dtbInfo = new DataTable("tableInfo");
            dtbInfo.Columns.Add("tk");
            dtbInfo.Columns.Add("ten_tk");
            dtbInfo.Columns.Add("ten_tk2");
            dtbInfo.Columns.Add("ngay_ct1");
            dtbInfo.Columns.Add("ngay_ct2");
            dtbInfo.Columns.Add("CaptionMa");
            dtbInfo.Columns.Add("CaptionMa2");
            dtbInfo.Columns.Add("CaptionTen");
            dtbInfo.Columns.Add("CaptionTen2");
            string sCaptionMa = string.Empty;
            string sCaptionMa2 = string.Empty;
            string sCaptionTen = string.Empty;
            string sCaptionTen2 = string.Empty;
            string ngay_ct1 = (string.IsNullOrEmpty(tu_ngay.ToString())) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay);
            string ngay_ct2 = (string.IsNullOrEmpty(den_ngay.ToString())) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)den_ngay);
            

            dtbInfo.Rows.Add(new object[] { tk, ten_tk, ten_tk2, ngay_ct1, ngay_ct2, sCaptionMa, sCaptionMa2, sCaptionTen, sCaptionTen2 });
            return dtbInfo;
        }

        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2, string tk_thue, string condition, int mau_bc)
        {
            // Turns a "*" in no_co into "0" before the query runs.
            if (no_co == "*")
                no_co = "0";
            DataTable dtb;
            string store = CommandInfo["store_proc"].ToString();
            // Looks up the layout name for this language and mau_bc; a refresh uses it to rebuild
            // the grid layout.
            string sTable = GetTableShow(mau_bc, false);

            // Dates go to the procedure as yyyyMMdd character strings, or as empty strings when a
            // date is missing.
            string ngay_ct1 = (string.IsNullOrEmpty(tu_ngay.ToString())) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            string ngay_ct2 = (string.IsNullOrEmpty(den_ngay.ToString())) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
            KindStyleReport = mau_bc;
            if (isFirstLoad)
            {
                // The procedure name comes from the command row, and all filter values travel as
                // SQL parameters, so a refresh only needs to replace their values.
                cmd = new SqlCommand("EXEC " + store + " @Type, @ngay_ct1, @ngay_ct2, @tk, @Tk_thue, @condition");
                cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = Type;
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = ngay_ct1;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = ngay_ct2;
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@tk_thue", SqlDbType.VarChar).Value = tk_thue;
                cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;

                DataSet ds = SysObj.ExcuteReader(cmd);
                dtb = ds.Tables[0];
                dtb.TableName = "tbDetail";

                // Clearing first keeps tableInfo at index 0 and tbDetail at index 1, the order
                // that dsRs depends on.
                dsZCCOTH2VV.Tables.Clear();
                dsZCCOTH2VV.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2).Copy());
                // Stores a copy, because dtb already belongs to ds and a DataTable can belong to
                // only one DataSet.
                dsZCCOTH2VV.Tables.Add(dtb.Copy());

                oBrowse = new FormBrowse(SysObj, dtb.DefaultView, sTable);
                // The handlers are attached only here, once per browse instance. Ctrl+L uses the
                // Ctrl+R delegate type.
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            }
            // Runs on both paths, so the browse title always shows the account used last.
            oBrowse.frmBrw.Title = Title + ((M_LAN == "V") ? ": Tk " : ": Account ") + tk;

            if (!isFirstLoad)
            {
                // On a refresh only the parameter values change; the command text and store name
                // are reused from the first load.
                cmd.Parameters["@Type"].Value = Type;
                cmd.Parameters["@ngay_ct1"].Value = ngay_ct1;
                cmd.Parameters["@ngay_ct2"].Value = ngay_ct2;
                cmd.Parameters["@tk"].Value = tk;
                cmd.Parameters["@tk_thue"].Value = tk_thue;
                cmd.Parameters["@condition"].Value = condition;

                // The old tbDetail is removed so the new copy can be added under the same name.
                if (dsZCCOTH2VV.Tables.Contains("tbDetail"))
                    dsZCCOTH2VV.Tables.Remove("tbDetail");
                // Overwrites the values of the existing header row so the tableInfo table object
                // stays in place.
                dsZCCOTH2VV.Tables["tableInfo"].Rows[0].ItemArray = CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2).Rows[0].ItemArray;
                DataSet ds = SysObj.ExcuteReader(cmd);

                dtb = ds.Tables[0];
                dtb.TableName = "tbDetail";

                // The grid layout is rebuilt because a new mau_bc can select a different layout
                // name in sTable.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout formatDetail = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, sTable, dtb);
                oBrowse.DataGrid.FieldLayouts.Add(formatDetail);

                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, sTable);

                oBrowse.DataGrid.DataSource = dtb.DefaultView;

                dsZCCOTH2VV.Tables.Add(dtb.Copy());

                // Old summary definitions are cleared before UpdateSumaryFields sets the totals
                // again for the new data.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }

            // ShowDialog blocks until the user closes the browse. browseClosed then lets
            // _Form.Close pass the Closing handler, which ends Run's own ShowDialog.
            if (isFirstLoad)
            {
                oBrowse.SetRowColorByTag("tag", "0", Colors.Black, true);
                oBrowse.frmBrw.LanguageID = "ZCCOTH2VVBrowse"; oBrowse.ShowDialog(); browseClosed = true; _Form.Close();
            }

        }


        /// <summary>
        /// Reopens the hidden filter so OK takes the refresh path. Closing is cancelled and the
        /// form hidden while the browse is open, so the same instance stays usable for later calls.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Sets isFirstLoad to false so that OK on the filter refreshes the open browse instead
            // of creating a new one. Each press adds another Closing handler, and they all check
            // the same browseClosed flag.
            _Form.isFirstLoad = false;
            _Form.Visibility = System.Windows.Visibility.Visible;
            SysFunc.GetControl(_Form);
            _Form.txtngay_ct1.Focus();
            _Form.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                SysFunc.SetControl(_Form);
                _Form.Visibility = System.Windows.Visibility.Hidden;


            };
        }
        /// <summary>
        /// Runs the refresh path with the filter's current values without showing it. The name
        /// passed as ten_tk is the label text, which holds ten_tk or ten_tk2 depending on the
        /// language.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string control_macthungtu = "3";

            // Only 0 and 1 select a layout in GetTableShow.
            int mau_bc = Convert.ToInt16(_Form.cbmau_bc.Value);
            string condition = _Form.GetStringCondition();
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txttk.Text, _Form.tblten_tk.Text, _Form.txttk.RowResult["ten_tk2"].ToString(), _Form.txttk_thue.Text.Trim(), condition, mau_bc);
        }
        static void oBrowse_Esc(object sender, EventArgs e)
        {
            (sender as FormBrowse).frmBrw.Close();
        }
        /// <summary>
        /// Adds a one-row tbSum with the same columns as tbDetail. Its tien, thue and tt are sums
        /// over the rows whose tag is 1, and its other columns stay empty. For example, tag-1 rows
        /// with tien 100 and 250 give 350, and tag-0 rows are skipped. ds is the shared set itself,
        /// so tbSum stays in it, and every tag must parse as an integer.
        /// </summary>
        static DataSet dsRs()
        {
            DataSet ds = dsZCCOTH2VV;
            // Any earlier tbSum is removed first. After a refresh the order is tableInfo, tbSum,
            // tbDetail, and removing tbSum puts tbDetail back at index 1.
            if (ds.Tables.Contains("tbSum")) ds.Tables.Remove("tbSum");
            DataTable dtbsum = dsZCCOTH2VV.Tables[1].Clone();

            decimal tien = 0;
            decimal thue = 0;
            decimal tt = 0;

            for (int i = 0; i < dsZCCOTH2VV.Tables[1].Rows.Count; i++)
            {
                if (int.Parse(dsZCCOTH2VV.Tables[1].Rows[i]["tag"].ToString().Trim()) == 1)
                {
                    tien += decimal.Parse(dsZCCOTH2VV.Tables[1].Rows[i]["tien"].ToString().Trim());
                    thue += decimal.Parse(dsZCCOTH2VV.Tables[1].Rows[i]["thue"].ToString().Trim());
                    tt += decimal.Parse(dsZCCOTH2VV.Tables[1].Rows[i]["tt"].ToString().Trim());
                }
            }



            DataRow nrow = dtbsum.NewRow();
            nrow["tien"] = tien;
            nrow["thue"] = thue;
            nrow["tt"] = tt;

            dtbsum.Rows.Add(nrow);
            dtbsum.TableName = "tbSum";

            dtbsum.AcceptChanges();
            ds.Tables.Add(dtbsum);

            return ds;

        }
        static void oBrowse_F7(object sender, EventArgs e)
        {
            // Builds tbSum, then previews the report from rep_file in the style of the last
            // mau_bc. DSCopyWithFilter runs with the browse grid before Preview, and ResetFilter
            // runs on tbDetail afterwards.
            DataSet dsRe = dsRs();

            SmReport.ReportManager rpMan = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport, "");
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsRe, "tbDetail");
            rpMan.Preview(dsRe);
            SysFunc.ResetFilter(ref dsRe, "tbDetail");
        }


        /// <summary>
        /// Chooses the V or E browse column by language and column 1 or 2 by mau_bc, then splits
        /// the value on '|'. For example, "A|B" returns "A", or "B" when detail is true.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool detail)
        {
            string[] tableShows = null;
            switch (M_LAN)
            {
                case "V":
                    {
                        switch (mau_bc)
                        {
                            case 0: tableShows = CommandInfo["Vbrowse1"].ToString().Split('|'); break;
                            case 1: tableShows = CommandInfo["Vbrowse2"].ToString().Split('|'); break;
                        }
                        break;
                    }
                default:
                    {
                        switch (mau_bc)
                        {
                            case 0: tableShows = CommandInfo["Ebrowse1"].ToString().Split('|'); break;
                            case 1: tableShows = CommandInfo["Ebrowse2"].ToString().Split('|'); break;
                        }
                        break;
                    }
            }


            if (detail) return tableShows[1];
            else return tableShows[0];
        }


        /// <summary>
        /// Returns 0 when value is null or does not parse as a double.
        /// </summary>
        private static double DoubleTryParse(object value)
        {
            double result = 0;
            if (value != null)
                Double.TryParse(value.ToString(), out result);
            return result;
        }

    }
}
