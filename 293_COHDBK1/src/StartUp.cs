/*
 * Runs a filtered report on one account and shows it in a browse grid. Run reads system options
 * and the menu's command row, then opens the filter form as a modal dialog. CallGridReport
 * executes the stored procedure named in that row and keeps the whole result in dsReport. It shows
 * a copy of the detail table in the grid, with totals taken from the first result table. Key
 * handlers on the browse reopen the filter (CTRL_L), reload in another style (CTRL_R) or preview a
 * print (F7), all through the static fields that hold the last filter, command and dataset. The
 * first CallGridReport call must pass isFirstLoad true, because only that path creates the browse
 * and the command parameters that later reloads reuse.
 */
using System;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Data;
using COHDBK1;
using SmReport;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using LorlaNor.SM.SMFormBrowse;
using System.Data.SqlClient;

namespace COHDBK1
{
    class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Browse window. It is created only on a first load and reused by every later reload.
        /// </summary>
        public static FormBrowse oBrowse;

        /// <summary>
        /// Filter form. After the first load it is hidden and shown again rather than closed, so
        /// its controls keep the last choices.
        /// </summary>
        public static FrmLoc _frmLoc;
        /// <summary>
        /// False while the browse dialog is open. The Closing handler added in oBrowse_CTRL_L
        /// cancels a close only while this is false.
        /// </summary>
        private static bool browseClosed;

        public static DataRow commandInfo;

        public static DateTime M_NGAY_KY1;

        public static string M_IP_TIEN;

        public static string M_IP_TIEN_NT;

        public static string M_ma_nt0;
        public static DataSet dsReport = new DataSet();
        public static DataSet dsPrint = new DataSet();
        public static DataSet dsReport_Ct = new DataSet();

        public static string tableList = "v_COHDBK1";

        /// <summary>
        /// The last date range, condition, account-side code and style passed to CallGridReport.
        /// CTRL_R and F7 reuse them.
        /// </summary>
        public static object g_ctTuNg;

        public static object g_ctDenNg;
        /// <summary>
        /// A single command object for the class. The reload path only rewrites its parameter
        /// values, so the parameters must already have been added by a first load.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();

        public static int kindStyleReport = -1;
        public static string g_noCo = string.Empty;
        public static string g_strCondition = string.Empty;
        /// <summary>
        /// Reads the currency option and the two amount format strings used by the totals, plus a
        /// system date. A null command row leaves nothing shown. Any exception goes to
        /// ErrorLog.CatchMessage.
        /// </summary>
        public override void Run()
        {
            Namespace = "COHDBK1";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    // The title comes from column bar when M_LAN is "V" and from bar2 otherwise.
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// NoCo is "*", "1" or "2". It picks which totals are shown and, through isNeo, which part
        /// of the field list is used. kindReport picks the field-list column (0 or 1) and whether
        /// foreign-currency totals are added.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, object ctTuNg, object ctDenNg, string strCondition, string NoCo, int kindReport)
        {
            // A null date becomes DBNull. DBNull.ToString() is empty, so the parameter below is
            // then sent as DBNull instead of a date string.
            if (ctTuNg == null || ctTuNg == DBNull.Value) ctTuNg = DBNull.Value;
            if (ctDenNg == null || ctDenNg == DBNull.Value) ctDenNg = DBNull.Value;
            g_ctTuNg = ctTuNg;
            g_ctDenNg = ctDenNg;
            g_strCondition = strCondition;
            g_noCo = NoCo;
            kindStyleReport = kindReport;

            int isNeo;
            // Any NoCo other than "*" must be numeric, or int.Parse throws FormatException. "2"
            // gives isNeo 2, which selects the third part of the field list.
            if (NoCo == "*")
                isNeo = 0;
            else
                isNeo = int.Parse(NoCo);

            DataTable tbSum;
            string tableSum = string.Empty;
            FieldLayout layoutSum = new FieldLayout();

            if (isFirstLoad)
            {

                cmd.CommandText = "Exec " + commandInfo["store_proc"] + "  @ctTuNg, @ctDenNg, @condition";
                cmd.Parameters.Clear();
                // The cast needs a DateTime. yyyyMMdd turns it into an eight-digit year-month-day
                // string for the VarChar parameter.
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = !string.IsNullOrEmpty(ctTuNg.ToString()) ? string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg) : (object)DBNull.Value;
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = !string.IsNullOrEmpty(ctDenNg.ToString()) ? string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg) : (object)DBNull.Value;
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;

                // The procedure is expected to return at least two tables. The first holds totals,
                // and the second holds detail rows with a tag column.
                dsReport = SysObj.ExcuteReader(cmd);
                // The grid is bound to a copy, so F7 changes to dsReport's detail table never
                // reach the rows on screen.
                tbSum = dsReport.Tables[1].Copy();

                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";

                tbSum.TableName = "tbDetail";

                // Adds a one-row table with the date range to dsReport, next to tbtong and
                // tbDetail, for the printed report.
                dsReport.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg).Copy());

                oBrowse = new FormBrowse(SysObj, tbSum.DefaultView, fieldShow(kindStyleReport, isNeo));
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                ///////////// cau hinh browse
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                // Rows whose tag is "1" get their own color. F7 zeroes the amounts of these same
                // rows before printing.
                oBrowse.SetRowColorByTag("tag", "1");
            }
            else
            {
                cmd.Parameters["@ctTuNg"].Value = !string.IsNullOrEmpty(ctTuNg.ToString()) ? string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg) : (object)DBNull.Value;
                cmd.Parameters["@ctDenNg"].Value = !string.IsNullOrEmpty(ctDenNg.ToString()) ? string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg) : (object)DBNull.Value;
                cmd.Parameters["@condition"].Value = strCondition;
                // On a reload, the field list is computed for the new style first, and the grid's
                // layout and sum fields are rebuilt from it. The browse was created for the old
                // layout.
                tableSum = fieldShow(kindStyleReport, isNeo);
                // Old tables are cleared before the dataset is replaced with the new result.
                dsReport.Tables.Clear();
                dsReport = SysObj.ExcuteReader(cmd);
                tbSum = dsReport.Tables[1].Copy();
                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";

                tbSum.TableName = "tbDetail";

                dsReport.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg).Copy());

                oBrowse.DataGrid.FieldLayouts.Clear();
                layoutSum = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, tableSum, tbSum);
                oBrowse.DataGrid.FieldLayouts.Add(layoutSum);

                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, tableSum);
                oBrowse.DataGrid.DataSource = tbSum.DefaultView;

                // Grid summary definitions are removed. The totals rows below come from the
                // procedure's first table instead.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
            }
            oBrowse.SetActiveRecord();
            // The label is "Total: " when M_LAN is "E". Any other language keeps the Vietnamese
            // text.
            string m_Tcong = "Tổng cộng: ";
            if (M_LAN == "E") m_Tcong = "Total: ";
            // Style 0 shows only base-currency totals formatted with M_IP_TIEN. Other styles also
            // show foreign-currency totals formatted with M_IP_TIEN_NT. NoCo "*" shows both sides,
            // "1" only ps_no and "2" only ps_co. Row 0 of tbtong must exist, or indexing it
            // throws.
            if (kindStyleReport == 0)
            {
                if (NoCo == "*")
                {
                    oBrowse.AddValueSummary(new string[] { "so_ct", "ps_no", "ps_co" },
                new string[] { m_Tcong,
                    DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no"]).ToString(M_IP_TIEN),
                    DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co"]).ToString(M_IP_TIEN)});
                }
                if (NoCo == "1")
                {
                    oBrowse.AddValueSummary(new string[] { "so_ct", "ps_no" },
                new string[] { m_Tcong,
                    DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no"]).ToString(M_IP_TIEN)
                });
                }

                if (NoCo == "2")
                {
                    oBrowse.AddValueSummary(new string[] { "so_ct", "ps_co" },
                new string[] { m_Tcong,
                    DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co"]).ToString(M_IP_TIEN)
                });
                }
            }
            else
            {
                if (NoCo == "*")
                {
                    oBrowse.AddValueSummary(new string[] { "so_ct", "ps_no_nt", "ps_co_nt", "ps_no", "ps_co"},
                new string[] {
                    m_Tcong,
                    DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no_nt"]).ToString(M_IP_TIEN_NT),
                    DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co_nt"]).ToString(M_IP_TIEN_NT),
                    DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no"]).ToString(M_IP_TIEN),
                    DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co"]).ToString(M_IP_TIEN)});
                }
                if (NoCo == "1")
                {
                    oBrowse.AddValueSummary(new string[] { "so_ct", "ps_no_nt", "ps_no" },
                new string[] {
                    m_Tcong,
                    DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no_nt"]).ToString(M_IP_TIEN_NT),
                    DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no"]).ToString(M_IP_TIEN)
                });
                }

                if (NoCo == "2")
                {
                    oBrowse.AddValueSummary(new string[] { "so_ct", "ps_co_nt", "ps_co" },
                new string[] {
                    m_Tcong,
                   DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co_nt"]).ToString(M_IP_TIEN_NT),
                    DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co"]).ToString(M_IP_TIEN)
                });
                }
            }

            // The grid title appends the account code and name from the filter form's account
            // lookup, using ten_tk in Vietnamese and ten_tk2 otherwise.
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() + ", tk " + _frmLoc.txtTaiKhoan.Text.Trim() + " - " + _frmLoc.txtTaiKhoan.RowResult["ten_tk"].ToString() : commandInfo["bar2"].ToString() + ", account " + _frmLoc.txtTaiKhoan.Text.Trim() + " - " + _frmLoc.txtTaiKhoan.RowResult["ten_tk2"].ToString());

            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "COHDBK1_1";
                // Blocks until the browse closes. Only then is browseClosed set, so the filter
                // form's Close below goes through.
                oBrowse.ShowDialog();
                browseClosed = true;
                _frmLoc.Close();
            }
        }
        /// <summary>
        /// Shows the hidden filter form again with isFirstLoad false.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;
            SysFunc.GetControl(_frmLoc);
            // The focus request is queued at Background priority, so it runs after the form has
            // become visible and laid out.
            _frmLoc.Dispatcher.BeginInvoke(new Action(delegate()
            {
                _frmLoc.txtTaiKhoan.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);

            // While the browse is still open, closing the filter form is cancelled and the form is
            // hidden instead, so it can be reused. This handler is added every time CTRL_L is
            // pressed.
            _frmLoc.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                SysFunc.SetControl(_frmLoc);
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            });
        }

        /// <summary>
        /// Returns 0 for null, DBNull (its ToString is empty) or text that does not parse under the
        /// current culture.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;

            if (value != null)
                decimal.TryParse(value.ToString(), out result);
            return result;
        }

        /// <summary>
        /// dsExc refers to the same DataSet as dsReport, so the zeroing below changes dsReport
        /// itself, which is then previewed. The grid's copy is not affected.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            DataSet dsExc = new DataSet();
            dsExc = dsReport;
            // The report type follows g_noCo: "1" and "2" pass through, and "*" or anything else
            // gives "0".
            string type = "0";
            switch (g_noCo)
            {
                case "1":
                    type = "1";
                    break;
                case "2":
                    type = "2";
                    break;
            }

            for (int i = 0; i < dsExc.Tables["tbDetail"].Rows.Count; i++)
            {
                if (dsExc.Tables["tbDetail"].Rows[i]["tag"].ToString().Trim().Equals("1"))
                {
                    dsExc.Tables["tbDetail"].Rows[i]["ps_no"] = 0;
                    dsExc.Tables["tbDetail"].Rows[i]["ps_co"] = 0;
                    dsExc.Tables["tbDetail"].Rows[i]["ps_no_nt"] = 0;
                    dsExc.Tables["tbDetail"].Rows[i]["ps_co_nt"] = 0;
                }
            }

            // The layout file comes from the command row's rep_file, and the preview uses the
            // current style.
            ReportManager rpMng = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport, type);
            rpMng.Preview(dsReport);

            SysFunc.ResetFilter(ref dsExc, "tbDetail");
        }

        /// <summary>
        /// Reloads with the stored filter and only a new style from the form's cbMau_bc. A value
        /// that does not parse gives style 0.
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int style = 0;
            int.TryParse(_frmLoc.cbMau_bc.Value.ToString(), out style);
            CallGridReport(false,
                g_ctTuNg,
                g_ctDenNg,
                g_strCondition,
                g_noCo,
                style);
        }

        /// <summary>
        /// Splits the Vbrowse or Ebrowse column on '|' and returns the part at index isDetail (0 to
        /// 2). For example, "a|b|c" with isDetail 1 returns "b". Any language other than "V" uses
        /// the E columns. A kindReport outside 0 and 1, or an isDetail outside 0 to 2, returns an
        /// empty string. With fewer than three parts, a high index throws.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string result = string.Empty;
            string[] fieldLists = new string[2];
            string m_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (m_LAN)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 0:
                            fieldLists = commandInfo["Vbrowse1"].ToString().Split('|');
                            if (isDetail == 0) { result = fieldLists[0]; }
                            if (isDetail == 1) { result = fieldLists[1]; }
                            if (isDetail == 2) { result = fieldLists[2]; }
                            break;
                        case 1:
                            fieldLists = commandInfo["Vbrowse2"].ToString().Split('|');
                            if (isDetail == 0) { result = fieldLists[0]; }
                            if (isDetail == 1) { result = fieldLists[1]; }
                            if (isDetail == 2) { result = fieldLists[2]; }
                            break;
                    }

                    break;
                default:
                    switch (kindReport)
                    {
                        case 0:
                            fieldLists = commandInfo["Ebrowse1"].ToString().Split('|');
                            if (isDetail == 0) { result = fieldLists[0]; }
                            if (isDetail == 1) { result = fieldLists[1]; }
                            if (isDetail == 2) { result = fieldLists[2]; }
                            break;
                        case 1:
                            fieldLists = commandInfo["Ebrowse2"].ToString().Split('|');
                            if (isDetail == 0) { result = fieldLists[0]; }
                            if (isDetail == 1) { result = fieldLists[1]; }
                            if (isDetail == 2) { result = fieldLists[2]; }
                            break;
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// Builds a one-row table. The row takes the two dates through the column default values,
        /// so a DBNull date leaves that cell empty.
        /// </summary>
        public static DataTable CreateTableInfo(object ctTuNg, object ctDenNg)
        {
            DataTable tableinfo = new DataTable();
            tableinfo.TableName = "tableInfo";
            DataColumn column0 = new DataColumn("ctTuNgay", typeof(DateTime));
            DataColumn column1 = new DataColumn("ctDenNgay", typeof(DateTime));
            column0.DefaultValue = ctTuNg;
            column1.DefaultValue = ctDenNg;

            tableinfo.Columns.Add(column0);
            tableinfo.Columns.Add(column1);

            DataRow dr = tableinfo.NewRow();
            tableinfo.Rows.Add(dr);
            return tableinfo;
        }
    }
}
