/*
 * Runs a report: Run reads the money format options and the menu's command row, then shows the
 * filter form as a modal dialog and exits the process when it closes. CallReport executes the
 * stored procedure named in that command row with the filter values. It then splits the result
 * sets into a detail column list, grid rows, footer summary rows and a detail table, and opens or
 * refreshes a browse grid whose columns GetStringBrowse builds. The steps share static state:
 * CommandInfo, dsReport, the SqlCommand, the browse and the filter form. So Run must set
 * CommandInfo and the options before CallReport, and CallReport must fill dsReport before IsEmpty
 * or the F7 print handler read it. Ctrl+L shows the hidden filter form again, Ctrl+R reruns the
 * query into the same browse, and Esc closes it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JalroTra;
using LorlaNor;
using SysLib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;

namespace GLSO4
{
    public class StartUp : StartupBase
    {
        public static DataSet dsGLBK2BT = new DataSet();
        /// <summary>
        /// Set by CallReport on every call and passed back unchanged by the Ctrl+R handler, so a
        /// reload keeps the report kind chosen on the last run.
        /// </summary>
        public static int KindStyleReport = -1; //0-VNĐ,1-NT 
        public static string Title = "";        
        public static string TableList = "v_glso4";
        /// <summary>
        /// Shared command: the first load adds its parameters to this instance, while a reload
        /// replaces it with a new SqlCommand before adding them.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public static int _countColumn = 7;
        /// <summary>
        /// Menu command row loaded in Run; CallReport and GetStringBrowse read its store_proc, bar,
        /// bar2 and parameter columns, so it must be set first.
        /// </summary>
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Numeric format strings passed to decimal.ToString for local-currency (M_IP_TIEN) and
        /// foreign-currency (M_IP_TIEN_NT) amounts in footers and the info table.
        /// </summary>
        public static string M_IP_TIEN, M_IP_TIEN_NT;
        public static string M_ma_nt0;
        public static DataTable tbInfo = new DataTable();

        /// <summary>
        /// Holds the stored procedure's result sets from the latest CallReport; IsEmpty and the F7
        /// handler read it afterwards.
        /// </summary>
        public static DataSet dsReport = new DataSet();

        public override void Run()
        {
            Namespace = "GLSO4";
            M_ma_nt0 = JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            // A null row means the menu id matched nothing, and the method skips straight to the
            // process exit without showing any form.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo != null)
            {
                Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                // Any language code other than V switches to the second-language title column.
                if (M_LAN != "V") Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString()); 
                _Form = new FrmFilter();
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // Modal: control stays here until the filter form closes, which CallReport does
                // after its browse dialog returns.
                _Form.ShowDialog();
            }
            // Ends the whole process whether or not the form was shown.
            Environment.Exit(0);
        }

        /// <summary>
        /// Returns a one-row table describing the filter. The local tbInfo shadows the static field
        /// of the same name, which this method leaves unchanged.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk, string noco)
        {
            DataTable tbInfo = new DataTable();
            tbInfo.TableName = "tbInfo";
            DataColumn tbCol = new DataColumn("tk", typeof(string));
            // Each value is stored as the column's DefaultValue, so the single row created below
            // picks it up without being assigned field by field.
            tbCol.DefaultValue = tk;
            tbInfo.Columns.Add(tbCol);

            tbCol = new DataColumn("ten_tk", typeof(string));
            tbCol.DefaultValue = ten_tk;
            tbInfo.Columns.Add(tbCol);

            tbCol = new DataColumn("ngay_ct1", typeof(DateTime));
            tbCol.DefaultValue = tu_ngay;
            tbInfo.Columns.Add(tbCol);

            tbCol = new DataColumn("ngay_ct2", typeof(DateTime));
            tbCol.DefaultValue = den_ngay;
            tbInfo.Columns.Add(tbCol);

            tbCol = new DataColumn("M_IP_TIEN");
            tbCol.DefaultValue = M_IP_TIEN;
            tbInfo.Columns.Add(tbCol);

            tbCol = new DataColumn("M_IP_TIEN_NT");
            tbCol.DefaultValue = M_IP_TIEN_NT;
            tbInfo.Columns.Add(tbCol);

            tbCol = new DataColumn("Refix");
            // Only the string 1 gives N; any other value, including null, gives C.
            tbCol.DefaultValue = noco == "1" ? "N" : "C";
            tbInfo.Columns.Add(tbCol);
                
            // NewRow fills every column from its DefaultValue, so this one row carries all the
            // values passed in.
            DataRow row = tbInfo.NewRow();
            tbInfo.Rows.Add(row);

            return tbInfo;
        }


        
        public static FrmFilter _Form;
        /// <summary>
        /// Browse grid shared by CallReport and the key handlers; it is created on first load and
        /// reused on every reload.
        /// </summary>
        static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// Semicolon- or comma-separated detail column names taken from the first cell of the first
        /// result set.
        /// </summary>
        public static string _detailBrowse = "";
        /// <summary>
        /// Called with isFirstLoad true to create and show the browse, and with false (from Ctrl+R)
        /// to requery into the existing one, which must already exist.
        /// </summary>
        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string tk, string ma_dvcs, string so_lsx
        , string ma_bpht, string ma_sp, string condition, int mau_bc)
        {
            String strKeyBrowse = String.Empty;
            String storeName = CommandInfo["store_proc"].ToString();
            // A null or empty date becomes an empty string; otherwise the value must be a boxed
            // DateTime for the cast, and it is sent as 8-character yyyyMMdd text.
            String sTu_Ngay = String.IsNullOrEmpty(Convert.ToString(tu_ngay)) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            String sDen_Ngay = String.IsNullOrEmpty(Convert.ToString(den_ngay)) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
            // Stored so Ctrl+R can repeat the same report kind.
            KindStyleReport = mau_bc;
            try
            {
                if (isFirstLoad)
                {
                    // EXEC with a variable runs the procedure whose name the @store parameter
                    // holds, so the procedure comes from the store_proc column of the command row.
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @Rep_vnd_nt1, @tk,@ma_dvcs, @so_lsx, @ma_bpht, @ma_sp, @condition";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = storeName;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = sTu_Ngay;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = sDen_Ngay;
                    cmd.Parameters.Add("@Rep_vnd_nt1", SqlDbType.Int).Value = mau_bc;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = so_lsx;
                    cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                    cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = ma_sp;
                    cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;
                    // At least four result sets are expected: column list, grid rows, summary rows
                    // and the detail table.
                    dsReport = JalroTra.Sql.ExcuteReader(cmd);
                    _detailBrowse = dsReport.Tables[0].Rows[0][0].ToString();
                    DataTable tbIn = dsReport.Tables[1].Copy();
                    // The detail table keeps its place in dsReport under this name, which the F7
                    // print handler looks up; the grid copy gets the same name but belongs to no
                    // DataSet.
                    dsReport.Tables[3].TableName = "tbDetail";
                    tbIn.TableName = "tbDetail";
                    DataTable tbSummary = dsReport.Tables[2].Copy();
                    tbSummary.TableName = "tbSummary";
                    // Must run after dsReport is assigned, because IsEmpty inside it reads
                    // dsReport.Tables[3].
                    strKeyBrowse = GetStringBrowse(mau_bc, _detailBrowse);
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse
                        (
                        StartupBase.SysObj, tbIn.DefaultView, strKeyBrowse
                        );
                    // Ctrl+R reloads, Ctrl+L shows the filter form again, F7 prints and Esc
                    // closes.
                    oBrowse.Esc += oBrowse_Esc;
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    // Builds the footer field list with the description column first. For example,
                    // with M_LAN V and _detailBrowse "[m111],[n112]", splitting, trimming and
                    // stripping brackets yields dien_giai, m111, n112.
                    string[] arryField = ((M_LAN.Equals("V") ? "dien_giai;" : "dien_giai2;") + _detailBrowse).Split(';', ',');
                    int count = arryField.Length;
                    for (int i = 0; i < count; i++) arryField[i] = arryField[i].Trim().Replace("[", "").Replace("]", "");
                    List<string> values = new List<string>();
                    // Each summary row becomes one footer line added to the browse.
                    foreach (DataRow row in tbSummary.Rows)
                    {
                        values.Clear();
                        // The description column is copied as text, names containing m are
                        // formatted with M_IP_TIEN, other names containing n with M_IP_TIEN_NT. A
                        // name matching none of these, such as an empty entry from a trailing
                        // separator, adds no value.
                        foreach (string field in arryField)
                            if (field.Equals(M_LAN.Equals("V") ? "dien_giai" : "dien_giai2"))
                            {
                                values.Add(row[field].ToString());
                            }
                            else if (field.Contains("m"))
                            {
                                values.Add(DecimalTryParse(row[field]).ToString(M_IP_TIEN));
                            }
                            else if (field.Contains("n"))
                            {
                                values.Add(DecimalTryParse(row[field]).ToString(M_IP_TIEN_NT));
                            }
                        //Thực hiện tính tổng cho công thức của dòng (footer)
                        oBrowse.AddValueSummary(arryField, values.ToArray());
                    }
                }
                else
                {
                    //Trường hợp Reload lại tham số browse

                    cmd = new SqlCommand();
                    // The command was replaced with a new SqlCommand just above, so these
                    // parameters go into an empty collection rather than the one filled on first
                    // load.
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @Rep_vnd_nt1, @tk,@ma_dvcs, @so_lsx, @ma_bpht, @ma_sp, @condition";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = storeName;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = sTu_Ngay;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = sDen_Ngay;
                    cmd.Parameters.Add("@Rep_vnd_nt1", SqlDbType.Int).Value = mau_bc;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = so_lsx;
                    cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                    cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = ma_sp;
                    cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;
                    dsReport = JalroTra.Sql.ExcuteReader(cmd);
                    _detailBrowse = dsReport.Tables[0].Rows[0][0].ToString();
                    DataTable tbIn = dsReport.Tables[1].Copy();
                    dsReport.Tables[3].TableName = "tbDetail";
                    tbIn.TableName = "tbDetail";
                    var tbSummary = dsReport.Tables[2].Copy();
                    tbSummary.TableName = "tbSummary";
                    strKeyBrowse = GetStringBrowse(mau_bc, _detailBrowse);
                    // New column spec for the same browse instance, since the procedure may return
                    // a different detail column list.
                    oBrowse.BrowseFields = strKeyBrowse;
                    //Reload lại tham số New FormBrowse để New lại các BrowseField

                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    // Layouts are cleared first so InitFormBrowse rebuilds the grid columns from
                    // the new BrowseFields instead of keeping the old ones.
                    oBrowse.InitFormBrowse();

                    //Reload lại data source
                    oBrowse.frmBrw.oBrowse.DataSource = tbIn.Copy().DefaultView;

                    //Set lại dòng SetActiveRecord
                    oBrowse.SetActiveRecord();

                    // Queued at Background priority so it runs after the dispatcher's
                    // higher-priority work, giving the grid a chance to rebuild its field layouts
                    // from the new data source before FieldLayouts[0] is read.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // Old footer definitions are removed so the reload does not stack new
                        // summary lines on top of the previous ones.
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        // Same field-list and footer-value logic as the first load, applied to the
                        // freshly loaded summary rows captured by the closure.
                        string[] arryField = ((M_LAN.Equals("V") ? "dien_giai;" : "dien_giai2;") + _detailBrowse).Split(';', ',');
                        int count = arryField.Length;
                        for (int i = 0; i < count; i++) arryField[i] = arryField[i].Trim().Replace("[", "").Replace("]", "");
                        List<string> values = new List<string>();
                        foreach (DataRow row in tbSummary.Rows)
                        {
                            values.Clear();
                            foreach (string field in arryField)
                                if (field.Equals(M_LAN.Equals("V") ? "dien_giai" : "dien_giai2"))
                                {
                                    values.Add(row[field].ToString());
                                }
                                else if (field.Contains("m"))
                                {
                                    values.Add(DecimalTryParse(row[field]).ToString(M_IP_TIEN));
                                }
                                else if (field.Contains("n"))
                                {
                                    values.Add(DecimalTryParse(row[field]).ToString(M_IP_TIEN_NT));
                                }
                            //Thực hiện tính tổng cho công thức của dòng (footer)
                            oBrowse.AddValueSummary(arryField, values.ToArray());
                        }
                    }));
                }
                // Only the first load shows the browse; a reload just refreshes the grid that is
                // already open.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "GLSO4Browse";
                    // Modal; when the browse closes (Esc), execution resumes here and the filter
                    // form is closed.
                    oBrowse.ShowDialog();
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as missing result sets or an empty first table, is logged and
                // the browse is not shown or refreshed.
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Builds the browse column spec from a '|'-separated template: the part before '|' comes
        /// first, then one entry per non-empty amount column, then the part after '|'. A template
        /// without '|' throws on the second index.
        /// </summary>
        public static string GetStringBrowse(int mau_bc, string lstColumnDetail)
        {
            string strRet = string.Empty;
            string cols = lstColumnDetail;
            string[] strCol = cols.Split(';');
            int countFalse = 0;
            // If the parameter column is filled, the templates come from the command row named by
            // its text before the first '|' instead of from this menu's row.
            DataRow r = CommandInfo;
            if (!string.IsNullOrEmpty(CommandInfo["parameter"].ToString().Trim()))
                r = SysFunc.GetCommandInfo(StartupBase.SysObj, CommandInfo["parameter"].ToString().Trim().Split('|')[0]);
            switch (StartupBase.M_LAN)
            {
                case "V":
                    // Report kind 0 uses m columns and kind 1 uses n columns; any other value
                    // leaves the result empty.
                    switch (mau_bc)
                    {
                        case 0:
                            string[] vArr = r["Vbrowse1"].ToString().Split('|');
                            strRet = vArr[0];
                            for (int i = 0; i < strCol.Length; i++)
                            {
                                // The test is case-insensitive and ignores surrounding spaces.
                                if (strCol[i].Trim().ToLower().StartsWith("m"))
                                {
                                    // Columns whose totals come to zero are left out of the grid.
                                    if (IsEmpty(strCol[i].Trim())) continue;
                                    // The header reuses the name minus its first letter: for
                                    // example, m111 yields ";m111:130:N0:I0:H=Nợ tk 111". The
                                    // untrimmed name is written into the spec.
                                    strRet = strRet + ";" + strCol[i] + ":130:N0:I0:H=Nợ tk " + strCol[i].Trim().Substring(1);
                                    countFalse++;
                                }
                            }
                            strRet += ";" + vArr[1];
                            break;
                        case 1:
                            vArr = r["Vbrowse2"].ToString().Split('|');
                            strRet = vArr[0];
                            for (int i = 0; i < strCol.Length; i++)
                            {
                                if (strCol[i].Trim().ToLower().StartsWith("n"))
                                {
                                    if (IsEmpty(strCol[i].Trim())) continue;
                                    strRet = strRet + ";" + strCol[i] + ":130:N1:I0:H=Nợ tk " + strCol[i].Trim().Substring(1);
                                    countFalse++;
                                }
                            }
                            strRet += ";" + vArr[1];
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            string[] eArr = r["Ebrowse1"].ToString().Split('|');
                            strRet = eArr[0];
                            for (int i = 0; i < strCol.Length; i++)
                            {
                                if (strCol[i].Trim().ToLower().StartsWith("m"))
                                {
                                    if (IsEmpty(strCol[i].Trim())) continue;
                                    strRet = strRet + ";" + strCol[i] + ":130:N0:I0:H= Debit Acc " + strCol[i].Trim().Substring(1);
                                    countFalse++;
                                }
                            }
                            strRet += ";" + eArr[1];
                            break;
                        case 1:
                            eArr = r["Ebrowse2"].ToString().Split('|');
                            strRet = eArr[0];
                            for (int i = 0; i < strCol.Length; i++)
                            {
                                // Same as the kind-1 Vietnamese branch but with the English header
                                // text.
                                if (strCol[i].Trim().ToLower().StartsWith("n"))
                                {
                                    if (IsEmpty(strCol[i].Trim())) continue;
                                    strRet = strRet + ";" + strCol[i] + ":130:N1:I0:H=Debit Acc " + strCol[i].Trim().Substring(1);
                                    countFalse++;
                                }
                            }
                            strRet += ";" + eArr[1];
                            break;
                    }
                    break;
            }
            return strRet;
        }
        /// <summary>
        /// True when the named column sums to zero over dsReport.Tables[3], ignoring rows whose
        /// cot_khoa is 21, 23 or 25. It depends on CallReport having loaded dsReport.
        /// </summary>
        public static bool IsEmpty(string field)
        {
            DataTable tbSumary = dsReport.Tables[3];
            // Rows with those three cot_khoa values are excluded from the test.
            DataRow[] rowfilter = tbSumary.Select("cot_khoa not in ('21','23','25')");
            // Null and DBNull count as 0, and any other value must be a boxed decimal. Amounts
            // that cancel out, such as 5 and -5, also sum to 0, and with no rows left the column
            // counts as empty.
            decimal sumtotal = rowfilter.AsEnumerable().Sum(x => x[field] == null || x[field] == DBNull.Value ? 0 : (decimal)x[field]);
            return sumtotal == 0;
        }

        /// <summary>
        /// Rereads every filter control on the hidden form and requeries without recreating the
        /// browse.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            //Thực hiện tính toán lại tham số khi thay đổi tham số ở form FrmFilter
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txttk.Text, _Form.txtma_dvcs.Text
        , _Form.txtLenhSX.Text.Trim(), _Form.txtpx.Text, _Form.txtsp.Text, _Form.GetStringCondition(), KindStyleReport);
        }

        /// <summary>
        /// Shows the filter form again while the browse stays open; it is reached through the
        /// browse's Ctrl+L key.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            //Hiển thị từ Browse tham số người dùng thay đổi tham số
            _Form.isFirstLoad = false;
            _Form.Visibility = System.Windows.Visibility.Visible;
            // Focus is set at Background priority so the form has become visible before the
            // account box takes it.
            _Form.Dispatcher.BeginInvoke((Action)(() =>
            {
                _Form.txttk.IsFocus = true;
            }), DispatcherPriority.Background);
            // Closing is cancelled and the form only hidden, so its controls keep their values for
            // the Ctrl+R reload and it can be shown again.
            _Form.Closing += ((ss, ee) =>
            {
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// The application is shut down only when the host process is not named ZalnoVel, so
        /// closing the browse inside that host leaves it running.
        /// </summary>
        public static void oBrowse_Esc(object sender, EventArgs e)
        {
            // Closing the browse lets its modal ShowDialog in CallReport return.
            oBrowse.frmBrw.Close();
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Builds the dataset for the print form: the info, header and column tables carry schema
        /// only and no rows, while the detail table is a copy of the loaded result set.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            FrmPrint frmPrint = new FrmPrint();
            DataTable tableInfo = new DataTable("tableInfo");
            tableInfo.Columns.Add("M_IP_TIEN");
            tableInfo.Columns.Add("M_IP_TIEN_NT");
            tableInfo.Columns.Add("tu_ngay");
            tableInfo.Columns.Add("den_ngay");
            tableInfo.Columns.Add("ngay_ms", typeof(DateTime));
            tableInfo.Columns.Add("tk");
            tableInfo.Columns.Add("ten_tk");
            tableInfo.Columns.Add("ten_tk2");
            tableInfo.Columns.Add("ma_px");
            tableInfo.Columns.Add("ten_px");
            tableInfo.Columns.Add("ten_px2");
            tableInfo.Columns.Add("ma_vt");
            tableInfo.Columns.Add("ten_vt");
            tableInfo.Columns.Add("ten_vt2");
            frmPrint.DsPrint.Tables.Add(tableInfo);

            // Found by the name CallReport gave the fourth result set; the copy is needed because
            // a DataTable can belong to only one DataSet.
            frmPrint.DsPrint.Tables.Add(dsReport.Tables["tbDetail"].Copy());

            DataTable tableHeader = new DataTable("tbHeader");
            tableHeader.Columns.Add("header1");
            tableHeader.Columns.Add("header2");
            tableHeader.Columns.Add("header3");
            tableHeader.Columns.Add("header4");
            tableHeader.Columns.Add("header5");
            tableHeader.Columns.Add("header6");
            tableHeader.Columns.Add("header7");
            tableHeader.Columns.Add("header8");
            frmPrint.DsPrint.Tables.Add(tableHeader);

            DataTable tableColumn = new DataTable("tbColumn");
            tableColumn.Columns.Add("ngay_ct", typeof(DateTime));
            tableColumn.Columns.Add("ma_ct0");
            tableColumn.Columns.Add("so_ct");
            tableColumn.Columns.Add("ngay_lct", typeof(DateTime));
            tableColumn.Columns.Add("dien_giai");
            tableColumn.Columns.Add("dien_giai2");
            tableColumn.Columns.Add("tk_du");
            tableColumn.Columns.Add("total0", typeof(decimal));
            tableColumn.Columns.Add("total", typeof(decimal));
            tableColumn.Columns.Add("Column1", typeof(decimal));
            tableColumn.Columns.Add("Column2", typeof(decimal));
            tableColumn.Columns.Add("Column3", typeof(decimal));
            tableColumn.Columns.Add("Column4", typeof(decimal));
            tableColumn.Columns.Add("Column5", typeof(decimal));
            tableColumn.Columns.Add("Column6", typeof(decimal));
            tableColumn.Columns.Add("Column7", typeof(decimal));
            tableColumn.Columns.Add("Column8", typeof(decimal));
            frmPrint.DsPrint.Tables.Add(tableColumn);

            frmPrint.ShowDialog();
        }

        /// <summary>
        /// Returns 0 for null and for any text that fails to parse in the current culture,
        /// including DBNull, whose ToString is empty; for example, "abc" gives 0.
        /// </summary>
        static decimal DecimalTryParse(object value)
        {
            decimal ret = 0;
            if (value != null) decimal.TryParse(value.ToString(), out ret);
            return ret;
        }
    }
}
