/*
 * Runs a general-ledger account report. Run loads currency and number-format options, reads the
 * menu command row, shows the filter form modally, then ends the process when that form returns.
 * CallReport builds a WHERE fragment and executes the stored procedure named in the command row.
 * It copies the detail result set into dsGlso1 and opens a browse grid on it the first time, or
 * rebinds the same grid on later calls. Key handlers on the grid drive the rest: Ctrl+L reshows
 * the filter, Ctrl+R reruns with its current values, F5 opens a per-account detail grid with
 * balance summary rows, and F7 prints the tagged accounts. All state lives in static fields shared
 * by these handlers, and the handlers are only attached when CallReport runs with isFirstLoad
 * true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using SmErrorLib;
using System.Data.SqlClient;

namespace GLGSSO4T
{
    public class StartUp : StartupBase
    {

        #region "Khai bao bien cap phat toan cuc"
        /// <summary>
        /// Semicolon-separated list of trimmed tk values whose tag is True. Each Print call
        /// rebuilds it, and it is empty when nothing was tagged.
        /// </summary>
        public static string selected = "";
        /// <summary>
        /// Menu command row from GetCommandInfo. Its store_proc, title, title2 and Vbrowse/Ebrowse
        /// columns drive every query and grid layout here. When no row is found it stays null and
        /// Run shows nothing.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Grid data source: table 0 is a copy of the tbDetail result set and table 1 is the
        /// one-row tableInfo. Both are cleared and re-added on every rerun.
        /// </summary>
        public static DataSet dsGlso1 = new DataSet();
        /// <summary>
        /// Report layout index passed as mau_bc. It is -1 until CallReport runs, then F5 and Ctrl+R
        /// reuse it so they pick the same browse layout.
        /// </summary>
        public static int KindStyleReport = -1;
        public static string TableList = "ct00";
        public static string Title = "";
        public static String g_loc = "";
        public static String g_loc_detail = "";
        public static SqlCommand cmd = new SqlCommand();
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        /// <summary>
        /// Raw reader result. It needs at least two result sets, which are renamed tbtong and
        /// tbDetail.
        /// </summary>
        static DataSet dstmp = new DataSet();
        static FrmFilter _Form;
        /// <summary>
        /// Set true only after the first browse dialog returns. Until then the filter form's
        /// Closing handler cancels each close and hides the form instead.
        /// </summary>
        static bool browseClosed;
        /// <summary>
        /// Holds only a tableInfo copy, not the detail rows.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static string ngay_mo_so = "";
        #endregion

        /// <summary>
        /// Option values are read before the form opens because CreateTableInfo and the F5 summary
        /// formatting use them. title2 replaces title for any language other than V.
        /// Environment.Exit ends the process once the modal filter form returns, or at once when
        /// CommandInfo is null.
        /// </summary>
        public override void Run()
        {
            Namespace = "GLGSSO4T";
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();


            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);


            if (CommandInfo != null)
            {
                Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                if (M_LAN != "V") Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
                _Form = new FrmFilter();
                browseClosed = false;
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                ((JalroTra.Form)_Form).ShowDialog();
            }

            System.Environment.Exit(0);
        }

        /// <summary>
        /// Builds a single-row table of report header values. Every value is set as a column
        /// DefaultValue, so NewRow picks them all up without assigning cells. The range text is
        /// Vietnamese unless M_LAN is exactly E, with both dates formatted dd-MM-yyyy. tu_ngay and
        /// den_ngay must be DateTime values or the casts throw.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2)
        {
            DataTable tableInfo = new DataTable();
            tableInfo.TableName = "tableInfo";
            string ngay_den_ngay = "TỪ NGÀY: " + String.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay) + " ĐẾN NGÀY: " + String.Format("{0:dd-MM-yyyy}", (DateTime)den_ngay);
            if (M_LAN.Equals("E")) ngay_den_ngay = "DATE: " + String.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay) + " TO DATE: " + String.Format("{0:dd-MM-yyyy}", (DateTime)den_ngay);
            
            DataColumn myDataColumn;
            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            myDataColumn = new DataColumn("M_ma_nt0", Type.GetType("System.String"));
            myDataColumn.DefaultValue = M_ma_nt0;
            tableInfo.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("M_IP_TIEN", Type.GetType("System.String"));
            myDataColumn.DefaultValue = M_IP_TIEN;
            tableInfo.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("M_IP_TIEN_NT", Type.GetType("System.String"));
            myDataColumn.DefaultValue = M_IP_TIEN_NT;
            tableInfo.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("ngay_ct1", Type.GetType("System.DateTime"));
            myDataColumn.DefaultValue = tu_ngay;
            tableInfo.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("ngay_ct2", Type.GetType("System.DateTime"));
            myDataColumn.DefaultValue = den_ngay;
            tableInfo.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("tk", Type.GetType("System.String"));
            myDataColumn.DefaultValue = tk;
            tableInfo.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("ten_tk", Type.GetType("System.String"));
            myDataColumn.DefaultValue = ten_tk;
            tableInfo.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("ten_tk2", Type.GetType("System.String"));
            myDataColumn.DefaultValue = ten_tk2;
            tableInfo.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("ngay_den_ngay", Type.GetType("System.String"));
            myDataColumn.DefaultValue = ngay_den_ngay;
            tableInfo.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("ngay_mo_so", Type.GetType("System.String"));
            myDataColumn.DefaultValue = ngay_mo_so;
            tableInfo.Columns.Add(myDataColumn);
            // Create new DataRow objects and add to DataTable.
            DataRow row = tableInfo.NewRow();
            // NewRow fills each cell from its column DefaultValue, and adding it gives the table
            // its one data row.
            tableInfo.Rows.Add(row);
            return tableInfo;
        }

        /// <summary>
        /// Runs the main report procedure and shows or refreshes the browse grid. On first load it
        /// builds the grid, wires the key handlers and blocks in ShowDialog until the user closes
        /// the grid, then closes the filter form. Later calls from Ctrl+R clear the shared datasets
        /// and rebind the existing grid. Any exception from the query or grid setup goes to
        /// ErrorLog.CatchMessage and is not rethrown.
        /// </summary>
        public static void CallReport(bool isFirstLoad, string tk, string ma_dvcs, string ten_tk, string ten_tk2, object tu_ngay, object den_ngay, int mau_bc, object gop_tk, string tk_sc, string bac_tk)
        {
            g_loc = " 1 = 1 ";
            g_loc_detail = " 1 = 1 ";
            // Single quotes are doubled so a quote in the value stays inside the SQL literal. tk
            // matches as a prefix of the trimmed column, so tk 111 also selects 1111 and 11121.
            if (!String.IsNullOrEmpty(tk)) g_loc += " and rtrim(ltrim(tk)) like '" + tk.Replace("'", "''") + "%'";
            if (!String.IsNullOrEmpty(ma_dvcs))
            {
                g_loc += " and rtrim(ltrim(ma_dvcs)) = '" + ma_dvcs.Replace("'", "''") + "'";
                g_loc_detail += " and rtrim(ltrim(ma_dvcs)) = '" + ma_dvcs.Replace("'", "''") + "'";
            }

            String list_tab, tableList;
            var temp = CommandInfo["store_proc"].ToString();
            // store_proc holds two procedure names separated by '|': the part before it runs here
            // and the part after it runs in F5. For example, procA|procB runs procA here and procB
            // for details.
            list_tab = temp.Split('|')[0];
            var temp2 = GetTableShow(mau_bc);
            // GetTableShow returns an empty string for layouts other than 0 or 1, which leaves
            // tableList empty.
            tableList = temp2.Split('|')[0];

            KindStyleReport = mau_bc;

            try
            {
                cmd = new SqlCommand();
                // EXEC with a variable runs the procedure whose name is the @store value, so the
                // name travels as a parameter rather than in the SQL text. Dates are sent as
                // yyyyMMdd strings.
                cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @loc, @Tk_sc, @Bac_tk";
                cmd.Parameters.Add("@store", System.Data.SqlDbType.VarChar).Value = list_tab;
                cmd.Parameters.Add("@ngay_ct1", System.Data.SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
                cmd.Parameters.Add("@ngay_ct2", System.Data.SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
                cmd.Parameters.Add("@loc", System.Data.SqlDbType.VarChar, 4000).Value = g_loc;
                cmd.Parameters.Add("@Tk_sc", System.Data.SqlDbType.VarChar).Value = tk_sc;
                cmd.Parameters.Add("@Bac_tk", System.Data.SqlDbType.VarChar).Value = bac_tk;

                if (isFirstLoad)
                {
                    // The procedure must return at least two result sets, and table 1 becomes the
                    // grid rows.
                    dstmp = SysObj.ExcuteReader(cmd);
                    dstmp.Tables[0].TableName = "tbtong";
                    dstmp.Tables[1].TableName = "tbDetail";
                    dsGlso1.Tables.Add(dstmp.Tables["tbDetail"].Copy());
                    // CreateTableInfo is called once per dataset because a DataTable can belong to
                    // only one DataSet at a time.
                    dsGlso1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2).Copy());
                    dsReport.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2).Copy());

                    // The grid binds to the DefaultView of table 0, the tbDetail copy, and
                    // tableList chooses the columns shown.
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dsGlso1.Tables[0].DefaultView, tableList);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
                    oBrowse.frmBrw.Title = Title;
                    
                }
                else
                {
                    // Tables are cleared first because adding a second table with the same name to
                    // a DataSet throws.
                    dstmp.Tables.Clear();
                    dsGlso1.Tables.Clear();
                    dsReport.Tables.Clear();
                    dstmp = SysObj.ExcuteReader(cmd);
                    dstmp = SysObj.ExcuteReader(cmd);
                    dstmp.Tables[0].TableName = "tbtong";
                    dstmp.Tables[1].TableName = "tbDetail";
                    dsGlso1.Tables.Add(dstmp.Tables["tbDetail"].Copy());
                    dsGlso1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2).Copy());
                    dsReport.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2).Copy());

                    // The old layout is dropped and rebuilt against the new table. The data source
                    // is then switched and summaries recomputed before the active record is set.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableList, dsGlso1.Tables[0]);
                    oBrowse.DataGrid.FieldLayouts.Add(fieldLayout);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableList);
                    oBrowse.DataGrid.DataSource = dsGlso1.Tables[0].DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }

                string SoDuDauKy = M_LAN == "V" ? "Số dư đầu kỳ:" : "Opening balance:";
                string PhatSinhTrongKy = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:";
                string SoDuCuoiKy = M_LAN == "V" ? "Số dư cuối kỳ:" : "Closing balance:";

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "GLGSSO4T_2";
                    // ShowDialog blocks until the grid closes. Only then is browseClosed set,
                    // which lets the filter form's Closing handler allow the real close.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _Form.Close();
                }



            }
            catch (Exception err)
            {
                ErrorLog.CatchMessage(err);
            }
        }

        /// <summary>
        /// Makes the filter form visible again for a new query and clears its isFirstLoad flag.
        /// Focus moves to the start date at Background priority so it runs after the form is shown.
        /// The added Closing handler hides the form instead of closing it while the browse grid is
        /// still open.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = System.Windows.Visibility.Visible;

            _Form.Dispatcher.BeginInvoke(new Action(() =>
            {
                _Form.txtngay_ct1.Focus();

            }), System.Windows.Threading.DispatcherPriority.Background);

            _Form.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        /// <summary>
        /// Keys act only with exactly Control or with no modifier. Ctrl+A tags all rows, Ctrl+U
        /// untags all and plain Space toggles the active row, while Ctrl+Shift+A matches neither
        /// branch.
        /// </summary>
        static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                if (e.Key == System.Windows.Input.Key.A) SelectAll(true);
                if (e.Key == System.Windows.Input.Key.U) SelectAll(false);
            }
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                if (e.Key == System.Windows.Input.Key.Space) SelectEntry();
            }
        }

        /// <summary>
        /// Opens a detail grid for the account in the active row, using the second '|' part of
        /// store_proc and of the layout string. These splits run before the try, so a value without
        /// '|' throws out of this handler rather than being logged.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            string store_proc;
            store_proc = CommandInfo["store_proc"].ToString();
            string list_tab, tableList;
            FormBrowse oBrowseChild;
            DataSet dsChild;
            string tk;
            list_tab = store_proc.Split('|')[1];
            var temp2 = GetTableShow(KindStyleReport);
            tableList = temp2.Split('|')[1];

            try
            {
                // xử lý chi tiết từng tk
                if (oBrowse.ActiveRecord == null || ((Record)oBrowse.ActiveRecord).RecordType != RecordType.DataRecord) return;
                tk = string.Empty;

                // Summary, group and header records are skipped, so only a real data row yields a
                // tk value.
                DataRecord dtr = ((DataPresenterBase)oBrowse.frmBrw.oBrowse).ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                if (dtr == null) return;
                if (dtr != null)
                {
                    tk = ((Infragistics.Windows.DataPresenter.Cell)dtr.Cells["tk"]).Value.ToString().Trim();
                }

                SqlCommand cmdDetail = new SqlCommand();
                cmdDetail.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @loc, @tk";
                cmdDetail.Parameters.Add("@store", System.Data.SqlDbType.VarChar).Value = list_tab;
                // Period dates are reused from the latest CallReport command rather than reread
                // from the filter form.
                cmdDetail.Parameters.Add("@ngay_ct1", System.Data.SqlDbType.VarChar).Value = cmd.Parameters["@ngay_ct1"].Value;
                cmdDetail.Parameters.Add("@ngay_ct2", System.Data.SqlDbType.VarChar).Value = cmd.Parameters["@ngay_ct2"].Value;
                cmdDetail.Parameters.Add("@loc", System.Data.SqlDbType.VarChar, 4000).Value = g_loc_detail;
                cmdDetail.Parameters.Add("@tk", System.Data.SqlDbType.VarChar, 4000).Value = tk;

                dsChild = SysObj.ExcuteReader(cmdDetail);
                // The last result set the detail procedure returns is shown, whatever the count.
                oBrowseChild = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dsChild.Tables[dsChild.Tables.Count - 1].DefaultView, tableList);
                oBrowseChild.frmBrw.Title = (M_LAN.Equals("V") ? "Chi tiet phat sinh cua tk " : "Details of account ") + oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim();
                #region Load tong phat sinh
                string SoDuDauKy = M_LAN == "V" ? "Số dư đầu kỳ:" : "Opening balance:";
                string PhatSinhTrongKy = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:";
                string SoDuCuoiKy = M_LAN == "V" ? "Số dư cuối kỳ:" : "Closing balance:";

                decimal du_dk, du_dk_nt;

                // Balances come from the selected row. DecimalTryParse turns null, DBNull or
                // non-numeric text into 0.
                du_dk = DecimalTryParse(((Cell)dtr.Cells["du_dk"]).Value);
                du_dk_nt = DecimalTryParse(((Cell)dtr.Cells["du_dk_nt"]).Value);
                
                var no_co1 = (oBrowse.ActiveRecord.DataItem as DataRowView)["no_co1"].ToString();
                // no_co1 marks the opening balance side: N or Dr is debit, C or Cr is credit, and
                // anything else gets the plain label.
                switch (no_co1)
                {
                    case "N":
                    case "Dr":
                        SoDuDauKy = M_LAN == "V" ? "Số dư nợ đầu kỳ:" : "Opening debit balance:";
                        break;
                    case "C":
                    case "Cr":
                        SoDuDauKy = M_LAN == "V" ? "Số dư có đầu kỳ:" : "Opening credit balance:";
                        break;
                    default:
                        SoDuDauKy = M_LAN == "V" ? "Số dư đầu kỳ:" : "Opening balance:";
                        break;
                }

                decimal du_ck, du_ck_nt;
                du_ck = DecimalTryParse(oBrowse.ActiveRecord.Cells["du_ck"].Value);
                du_ck_nt = DecimalTryParse(oBrowse.ActiveRecord.Cells["du_ck_nt"].Value);

                var no_co2 = (oBrowse.ActiveRecord.DataItem as DataRowView)["no_co2"].ToString();


                switch (no_co2)
                {
                    case "N":
                    case "Dr":
                        SoDuCuoiKy = M_LAN == "V" ? "Số dư nợ cuối kỳ:" : "Closing debit balance:";
                        break;
                    case "C":
                    case "Cr":
                        SoDuCuoiKy = M_LAN == "V" ? "Số dư có cuối kỳ:" : "Closing credit balance:";
                        break;
                    default:
                        SoDuCuoiKy = M_LAN == "V" ? "Số dư cuối kỳ:" : "Closing balance:";
                        break;
                }

                decimal ps_no, ps_co, ps_no_nt, ps_co_nt;
                ps_no = DecimalTryParse(oBrowse.ActiveRecord.Cells["ps_no"].Value);
                ps_co = DecimalTryParse(oBrowse.ActiveRecord.Cells["ps_co"].Value);
                ps_no_nt = DecimalTryParse(oBrowse.ActiveRecord.Cells["ps_no_nt"].Value);
                ps_co_nt = DecimalTryParse(oBrowse.ActiveRecord.Cells["ps_co_nt"].Value);

                // Three summary rows follow: opening balance, period totals and closing balance. A
                // balance goes only in the column of its side and the other column gets 0. For
                // example, no_co1 C with du_dk 500 puts 0 under ps_no and 500 under ps_co, both
                // formatted with M_IP_TIEN; the foreign-currency columns use M_IP_TIEN_NT.
                oBrowseChild.AddValueSummary(new string[6] { "dien_giai", "dien_giai2", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                    new string[6] {
                        SoDuDauKy,
                        SoDuDauKy,
                        (no_co1 == "N" || no_co1 == "Dr" ? du_dk : 0).ToString(M_IP_TIEN),
                        (no_co1 == "C" || no_co1 == "Cr" ? du_dk : 0).ToString(M_IP_TIEN),
                        (no_co1 == "N" || no_co1 == "Dr" ? du_dk_nt : 0).ToString(M_IP_TIEN_NT),
                        (no_co1 == "C" || no_co1 == "Cr" ? du_dk_nt : 0).ToString(M_IP_TIEN_NT)
                    });

                // Period totals are shown as they are in both currencies, not split by side.
                oBrowseChild.AddValueSummary(new string[6] { "dien_giai", "dien_giai2", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                    new string[6] {
                        PhatSinhTrongKy,
                        PhatSinhTrongKy,
                        ps_no.ToString(M_IP_TIEN),
                        ps_co.ToString(M_IP_TIEN),
                        ps_no_nt.ToString(M_IP_TIEN_NT),
                        ps_co_nt.ToString(M_IP_TIEN_NT)
                    });

                // Closing balances follow the same side rule as the opening row, driven by no_co2.
                oBrowseChild.AddValueSummary(new string[6] { "dien_giai", "dien_giai2", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                    new string[6] {
                        SoDuCuoiKy,
                        SoDuCuoiKy,
                        (no_co2 == "N" || no_co2 == "Dr" ? du_ck : 0).ToString(M_IP_TIEN),
                        (no_co2 == "C" || no_co2 == "Cr" ? du_ck : 0).ToString(M_IP_TIEN),
                        (no_co2 == "N" || no_co2 == "Dr" ? du_ck_nt : 0).ToString(M_IP_TIEN_NT),
                        (no_co2 == "C" || no_co2 == "Cr" ? du_ck_nt : 0).ToString(M_IP_TIEN_NT)
                    });

                #endregion
                oBrowseChild.frmBrw.LanguageID = "GLGSSO4T_3";
                oBrowseChild.ShowDialog();
            }
            catch (Exception err)
            {
                ErrorLog.CatchMessage(err);
            }
        }

        /// <summary>
        /// Reruns the report with the filter form's current values and the layout already in use,
        /// passing gop_tk as 0.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, _Form.txttk.Text.Trim(), _Form.txtMaDVCS.Text, _Form.tblten_tk.Text.Trim(), _Form.tblten_tk2.Text.Trim(), _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, KindStyleReport, 0, _Form.txttk_sc.Text, _Form.txtBac_tk.Text);
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// Commits any edit in progress so ticked tags reach the table before they are read, then
        /// collects the tagged accounts. For example, tagged rows with tk '111 ' and '112' give
        /// selected = '111;112'. The print list opens only when something is selected, and tags are
        /// cleared afterwards either way.
        /// </summary>
        private static void Print()
        {
            // Ket thuc chinh sua nếu đang nhập liệu
            oBrowse.DataGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();

            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

            dsGlso1.Tables["tbDetail"].AcceptChanges();

            selected = "";
            for (int i = 0; i < dsGlso1.Tables["tbDetail"].Rows.Count; i++)
            {
                // Compares the text form of the tag, so only a boolean true, which prints as True,
                // counts; null or DBNull never matches.
                if (dsGlso1.Tables["tbDetail"].Rows[i]["tag"].ToString() == "True")
                    selected += (selected == "" ? "" : ";") + dsGlso1.Tables["tbDetail"].Rows[i]["tk"].ToString().Trim();
            }

            if (selected == "" )
            {
                ExMessageBox.Show(1095, SysObj, "Chưa chọn tài khoản!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                var fo = new FrmPrint();
                fo.Title = M_LAN.Equals("V") ? "Danh muc mau bao cao" : "Report from list";
                fo.ShowDialog();
            }

            //Lat cho het cac dong tag = false
            SelectAll(false);
        }

        /// <summary>
        /// Toggles the tag of the active data row. Null or DBNull becomes false, true becomes
        /// false, and false becomes true, through the comparison of 1 or 0 with 0.
        /// </summary>
        private static void SelectEntry()
        {
            DataRecord dtr = ((DataPresenterBase)oBrowse.DataGrid).ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;

            if (dtr == null || dtr.RecordType != RecordType.DataRecord) return;
            Infragistics.Windows.DataPresenter.Cell f = dtr.Cells["tag"];

            if (f.Value == null || f.Value is DBNull) f.Value = false;
            else f.Value = (((bool)f.Value ? 1 : 0) == 0);
        }
        /// <summary>
        /// Sets tag on every top-level data record and commits each row so the bound DataTable sees
        /// the value. Records that are not data records are skipped.
        /// </summary>
        private static void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                DataRecord dtr = oBrowse.DataGrid.Records[i] as Infragistics.Windows.DataPresenter.DataRecord;
                if (dtr != null)
                {
                    ((Infragistics.Windows.DataPresenter.Cell)dtr.Cells["tag"]).Value = tag;
                    ((Infragistics.Windows.DataPresenter.Cell)dtr.Cells["tag"]).EndEditMode();
                    dtr.Update();
                }
            }
        }

        /// <summary>
        /// Picks the browse layout column from CommandInfo: Vbrowse for language V and Ebrowse
        /// otherwise, with suffix 1 for mau_bc 0 and 2 for mau_bc 1. Any other mau_bc returns an
        /// empty string.
        /// </summary>
        private static string GetTableShow(int mau_bc)
        {
            string tableList = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            tableList = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            tableList = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            tableList = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            tableList =CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return tableList;
        }

        /// <summary>
        /// Returns 0 for null and for text that decimal.TryParse rejects, since TryParse leaves num
        /// at 0 on failure. Parsing uses the current culture.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal num = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out num);
            return num;
        }

        /// <summary>
        /// Counts units in dmdvcs, and COUNT(ma_dvcs) skips rows whose code is NULL.
        /// </summary>
        public static int GetCountDVCS()
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "Select count(ma_dvcs) From dmdvcs";
            int tmp = int.Parse(SysObj.ExcuteScalar(cmd).ToString());
            return tmp;
        }

    }
}
