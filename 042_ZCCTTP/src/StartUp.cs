/*
 * Runs a report menu command. It reads the command's settings, shows a filter form, runs a stored
 * procedure with the chosen dates and conditions, and shows the result rows in a browse grid. The
 * grid supports previewing a printout, refreshing and reopening the filter. Everything is held in
 * static fields, so there is one report session per process. CallReport must run with isFirstLoad
 * true before any refresh, because the refresh path reuses the command and browse it creates. In
 * mode "2", some browse column definitions are expanded from rows returned by a second procedure.
 */
namespace ZCCT_TP
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Windows;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.DataPresenter.Events;
    using Infragistics.Windows.Editors;
    using Infragistics.Windows.Controls;
    using Infragistics.Windows.Editors.Events;
    using DalnoLio;
    using LorlaNor;
    using LorlaNor.SM.FormBrowse;
    using SmReport4;
    using SmErrorLib;

    internal class StartUp : StartupBase
    {
        /// <summary>
        /// Result set last loaded by CallReport: table "tbDetail" holds the procedure's first
        /// result, followed by a copy of dtInfo.
        /// </summary>
        public static DataSet ReportData = new DataSet();
        public static DataRow CommandInfo;
        public static DataTable dtInfo;

        private static FrmCOVVTH3 _Form;
        private static bool browseClosed;
        private static FormBrowse oBrowse;
        private static SqlCommand cmd;

        /// <summary>
        /// Stays -1 until CallReport copies mau_bc into it. GetTableShow and GenFields read it: 0
        /// picks the "browse1" layout, any other value picks "browse2".
        /// </summary>
        private static int KindStyleReport = -1;
        public static string Title = "";
        public static string TableList = "v_ZCCT_TP";
        public static bool Update_template = false;
        public static string Loai = "0";
        public static string AccountCode = string.Empty;
        private static string sdate;
        private static string edate;
        private static string _condition;
        private static string _advcondition;
        public static string File_maubc = "";
        private static string strstore;
        public static string DecisionCode = "";
        public static string BankReportCode = "";
        public static string DecisionTemplateCode = "";

        /// <summary>
        /// Splits the command's "parameter" value on ';' into account code and mode, so it must
        /// contain at least two parts. It then opens the filter form modally and exits the process
        /// once that dialog returns.
        /// </summary>
        public override void Run()
        {
            Namespace = "ZCCT_TP";
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            string[] s = CommandInfo["parameter"].ToString().Split(';');
            AccountCode = s[0];
            Loai = s[1];
            DecisionTemplateCode = Sys.Option["M_MAU_TT_QD"].ToString();
            Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            // Any language other than "V" takes the title from "bar2" instead of "bar".
            if (M_LAN != "V") Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
            dtInfo = new DataTable("tbInfo");
            dtInfo.Columns.Add("StartDate");
            dtInfo.Columns.Add("EndDate");
            dtInfo.Columns.Add("ma_vv");
            dtInfo.Columns.Add("ten_vv");
            dtInfo.Columns.Add("ten_vv2");
            // A single blank row; CallReport appends a copy of this table to every result set it
            // loads.
            dtInfo.Rows.Add("", "", "", "", "");
            if (CommandInfo != null)
            {
                _Form = new FrmCOVVTH3();
                browseClosed = false;
                _Form.Title = Title;
                _Form.ShowDialog();
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Loads report rows for the given range and conditions. When isFirstLoad is true it builds
        /// the command and the browse, then blocks in the browse's ShowDialog. When it is false it
        /// reruns the existing command and rebuilds the existing grid's columns and totals in
        /// place.
        /// </summary>
        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string condition, string advcondition, int mau_bc, AutoCompleteTextBox txtMa_vv)
        {
            // Rereads the command row so that changed template columns are picked up before
            // GetTableShow uses them.
            if (Update_template)
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

            strstore = CommandInfo["store_proc"].ToString();

            // Must be set before GetTableShow on the next line, which chooses the browse1 or
            // browse2 column set from this field.
            KindStyleReport = mau_bc;

            string _tableShow = GetTableShow(mau_bc, false);
            // An empty value gives ""; otherwise the value is cast to DateTime and formatted as
            // eight digits, year then month then day.
            sdate = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            edate = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
            _condition = condition;
            _advcondition = advcondition;

            try
            {
                if (isFirstLoad)
                {
                    // The procedure name itself is passed as @store, so EXEC calls whichever
                    // procedure the command row names.
                    cmd = new SqlCommand("EXEC @store @Loai,@Mau_bc, @tk, @ngay_ct1, @ngay_ct2, @condition, @advcondition");
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    // @Mau_bc is filled from File_maubc, not from the mau_bc argument.
                    cmd.Parameters.Add("@Mau_bc", SqlDbType.VarChar).Value = File_maubc;
                    cmd.Parameters.Add("@Loai", SqlDbType.VarChar).Value = Loai;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = AccountCode;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = sdate;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = edate;
                    cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = condition;
                    cmd.Parameters.Add("@advcondition", SqlDbType.NVarChar).Value = advcondition;
                    ReportData = Sql.ExcuteReader(cmd);
                    ReportData.Tables[0].TableName = "tbDetail";
                    ReportData.Tables.Add(dtInfo.Copy());

                    oBrowse = new FormBrowse(SysObj, ReportData.Tables["tbDetail"].DefaultView, _tableShow);
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
                    // The title is extended only when a project code is entered and the mode is
                    // "1". It then gets ": Dự án " or ": Project " followed by the code and the
                    // Vietnamese or second-language project name from the picked row.
                    if (string.IsNullOrEmpty(txtMa_vv.Text.Trim()))
                    {
                        oBrowse.frmBrw.Title = Title;
                    }
                    else if (Loai.Equals("1"))
                    {
                        oBrowse.frmBrw.Title = Title + (M_LAN.Equals("V") ? ": Dự án " : ": Project ") + txtMa_vv.Text.Trim() + " - " + (M_LAN.Equals("V") ? txtMa_vv.RowResult["ten_vv"].ToString().Trim() : txtMa_vv.RowResult["ten_vv2"].ToString().Trim());
                    }
                    else
                        oBrowse.frmBrw.Title = Title;
                }
                else
                {
                    cmd.Parameters["@store"].Value = strstore;
                    cmd.Parameters["@Mau_bc"].Value = File_maubc;
                    cmd.Parameters["@Loai"].Value = Loai;
                    cmd.Parameters["@tk"].Value = AccountCode;
                    cmd.Parameters["@ngay_ct1"].Value = sdate;
                    cmd.Parameters["@ngay_ct2"].Value = edate;
                    cmd.Parameters["@condition"].Value = condition;
                    cmd.Parameters["@advcondition"].Value = advcondition;
                    ReportData = Sql.ExcuteReader(cmd);
                    ReportData.Tables[0].TableName = "tbDetail";
                    ReportData.Tables.Add(dtInfo.Copy());
                    // The refreshed data may come from a different procedure result or column set,
                    // so layouts and totals are rebuilt from _tableShow rather than reused.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                   

                    var fieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, _tableShow, ReportData.Tables[0]);
                    oBrowse.DataGrid.FieldLayouts.Add(fieldLayout);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, _tableShow);
                    oBrowse.DataGrid.DataSource = ReportData.Tables[0].DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, _tableShow);
                    oBrowse.SetActiveRecord();

                    if (string.IsNullOrEmpty(txtMa_vv.Text.Trim()))
                    {
                        oBrowse.frmBrw.Title = Title;
                    }
                    else if (Loai.Equals("1"))
                    {
                        oBrowse.frmBrw.Title = Title + (M_LAN.Equals("V") ? ": Dự án " : ": Project ") + txtMa_vv.Text.Trim() + " - " + (M_LAN.Equals("V") ? txtMa_vv.RowResult["ten_vv"].ToString().Trim() : txtMa_vv.RowResult["ten_vv2"].ToString().Trim());
                    }
                    else
                        oBrowse.frmBrw.Title = Title;
                }

                // ShowDialog returns only when the browse is closed. Setting browseClosed first
                // lets the filter form's Closing handler allow the close, so Run's dialog returns
                // and the process exits.
                if(isFirstLoad) {
                    oBrowse.frmBrw.LanguageID = "ZCCT_TPBrowse";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Styles the "tk" and "tk_du" columns as read-only link cells, but only when each column
        /// is present in the first layout.
        /// </summary>
        private static void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            var grid = sender as XamDataGrid;
            if (grid.FieldLayouts[0].Fields.Any(x => x.Name == "tk"))
            {
                grid.FieldLayouts[0].Fields["tk"].Settings.EditorStyle = LinkEditor.LinkCellStyle;
                grid.FieldLayouts[0].Fields["tk"].Settings.AllowEdit = false;
            }
            if (grid.FieldLayouts[0].Fields.Any(x => x.Name == "tk_du"))
            {
                grid.FieldLayouts[0].Fields["tk_du"].Settings.EditorStyle = LinkEditor.LinkCellStyle;
                grid.FieldLayouts[0].Fields["tk_du"].Settings.AllowEdit = false;
            }
        }

        /// <summary>
        /// Shows the hidden filter form again. A Closing handler is added that, while the browse is
        /// still open, cancels the close, stores the control values and hides the form instead.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, System.EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            SysFunc.GetControl(_Form);
            _Form.txtngay_ct1.Focus();
            _Form.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                SysFunc.SetControl(_Form);
                _Form.Visibility = Visibility.Hidden;
            };
        }
        /// <summary>
        /// Refreshes the browse with the filter form's current dates and project picker. The stored
        /// conditions from the last call are reused, and mau_bc is 1 only when the template combo's
        /// value is "1", otherwise 0.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, System.EventArgs e)
        {
            var mau_bc = 0;
            if (_Form.cbmau_bc.Value.ToString().Equals("1"))
            {
                mau_bc = 1;
            }
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _condition, _advcondition, mau_bc, _Form.txtma_vv);
        }

        /// <summary>
        /// Previews the printout named by "rep_file". Only the rows passing the grid's current
        /// filter are copied into tbDetail for the preview, then the filter is reset on ReportData
        /// afterwards.
        /// </summary>
        private static void oBrowse_F7(object sender, System.EventArgs e)
        {
            var r = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);

            // Get Data Filted
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ReportData, "tbDetail");
            r.Preview(ReportData);
            SysFunc.ResetFilter(ref ReportData, "tbDetail");
        }

        /// <summary>
        /// Picks the Vietnamese ("V") or other-language browse definition and splits it on '|'.
        /// Part 0 is used when isDetail is false and part 1 otherwise. The mau_bc argument is not
        /// read; KindStyleReport decides between browse1 and browse2.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool isDetail)
        {
            string _tableShow = string.Empty;
            string[] arr = null;
            switch (M_LAN)
            {
                case "V":
                    if (KindStyleReport == 0)
                        arr = CommandInfo["Vbrowse1"].ToString().Split('|');
                    else
                        arr = CommandInfo["Vbrowse2"].ToString().Split('|');
                    break;
                default:
                    if (KindStyleReport == 0)
                        arr = CommandInfo["Ebrowse1"].ToString().Split('|');
                    else
                        arr = CommandInfo["Ebrowse2"].ToString().Split('|');
                    break;
            }
            if (isDetail == false)
            {
                _tableShow = arr[0];
            }
            else
                _tableShow = arr[1];
            _tableShow = GenStrBrowse(Loai, _tableShow);
            return _tableShow;
        }
        /// <summary>
        /// Outside mode "2" the definition is returned unchanged. In mode "2", each ';'-separated
        /// entry that begins with "{0}" is treated as a template and replaced by GenFields'
        /// expansion, and entries that expand to "" are dropped.
        /// </summary>
        private static string GenStrBrowse(string loai, string strbrowse)
        {
            if (loai != "2") return strbrowse;

            // browse 2
            var arr = strbrowse
                .Split(';')
                .Select((a) => {
                    if (!a.StartsWith("{0}")) return a; 
                    return GenFields(a); 
                 })
                .Where(b => !string.IsNullOrEmpty(b))
                .ToArray();
            return string.Join(";",arr);
        }
        private static string GenFields(string format)
        {
            var store = CommandInfo["store_proc"].ToString();
            store = $"{store}_F3";
            var grdCommand = new SqlCommand("Exec @store @Mau_bc, @Type");
            grdCommand.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
            grdCommand.Parameters.Add("@Mau_bc", SqlDbType.VarChar).Value = File_maubc;
            grdCommand.Parameters.Add("@Type", SqlDbType.Int).Value = 1;
            var ds = Sql.ExcuteReader(grdCommand, true);

            // Check Nulls
            if (ds == null) return "";
            if (ds.Tables.Count == 0) return "";
            if (ds.Tables[0].Rows.Count == 0) return "";

            var table = ds.Tables[0];
            var tableshow_array = table.Rows.Cast<DataRow>()
                .OrderBy(a => a["stt"])
                .Select(b => {
                    var fieldname = b["field_name"].ToString().Trim().ToLower();
                    if (IsVie) return string.Format(format, fieldname,b["name"].ToString().Trim());
                    return string.Format(format, fieldname, b["name2"].ToString().Trim());
                }).ToArray();

            // For any template other than 0, a foreign-currency copy of every column is also
            // produced and placed before the base columns. For example, field "PS" gives "ps_nt"
            // with " n.tệ" appended to the Vietnamese name, or "FC " prefixed to name2, followed
            // by "ps".
            if (KindStyleReport == 0) return string.Join(";", tableshow_array);

            var tableshow_array_nt = table.Rows.Cast<DataRow>()
                .OrderBy(a => a["stt"])
                .Select(b =>
                {
                    var fieldname = b["field_name"].ToString().Trim().ToLower()+"_nt";
                    if (IsVie) return string.Format(format, fieldname, b["name"].ToString().Trim()+" n.tệ");
                    return string.Format(format, fieldname, "FC "+b["name2"].ToString().Trim());
                }).ToArray();

            tableshow_array = tableshow_array_nt.Concat(tableshow_array).ToArray();
            return string.Join(";", tableshow_array);
        }
    }
}
