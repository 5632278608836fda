/*
 * Drives one report screen through static state that all of its methods share. Run looks up the
 * menu command's row and shows the search form modally. CallGridVouchers runs the command's first
 * stored procedure and shows the result in a browse grid. The grid's keys lead back into the same
 * class: Ctrl+R reruns the query, Ctrl+L reopens the search form, F5 drills into one customer with
 * the second procedure, and F7 builds a print data set. Run must set CommandInfo before any other
 * method runs, and the first load must create oBrowse before any key handler fires.
 */
namespace INCD1TG
{
    using System;
    using System.Data;
    using System.Windows;
    using JalroTra;
    using LorlaNor;
    using SmErrorLib;
    using System.Data.SqlClient;
    using LorlaNor.SM.FormBrowse;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.Editors;
    using System.Linq;
    using System.Diagnostics;


    internal class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the last result sets, renamed tbDetail, tbNgayct2 and tbField, with tbInfo
        /// appended. F5 and F7 look these tables up by name.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static FrmLoc _frmSearch;
        public static FormBrowse oBrowse, _formDetail;
        public static string[] Parameter = null;
        public static string ngay_ct00 = string.Empty;
        /// <summary>
        /// Set from the first-load argument by int.Parse, so non-numeric text throws into the catch
        /// of CallGridVouchers.
        /// </summary>
        public static int ky_bc = 1;
        public static string NoCo = "1";
        /// <summary>
        /// Filter text saved on the first load; Ctrl+R passes it back in, and F5 sends it to the
        /// detail procedure.
        /// </summary>
        public static string Condition = string.Empty;
        /// <summary>
        /// Command row holding store_proc, the per-language browse layouts and the titles. Every
        /// method reads it, so Run must fill it first.
        /// </summary>
        public static DataRow CommandInfo;
        public static string M_ma_nt0;
        public static DateTime M_NGAY_KY1;
        public static int KindStyleReport = -1; //MaubaoCao

        /// <summary>
        /// Blocks on the modal search form, and a standalone process shuts down once that dialog
        /// returns. Exceptions are logged, not rethrown.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "INCD1TG";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(1235, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Inside the ZalnoVel host the application keeps running. Run standalone, it
                    // exits here.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }

                // Trim removes only whitespace, so a trailing ';' still produces an empty last
                // entry.
                Parameter = CommandInfo["parameter"].ToString().Trim().Split(';');
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // The direct cast throws if the system variable is not a DateTime, and the catch
                // below logs it.
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                _frmSearch = new FrmLoc();
                // Uses bar when M_LAN is "V" and bar2 otherwise; the same rule sets the browse
                // title later.
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _frmSearch.ShowDialog();
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
           
        }


        /// <summary>
        /// Runs the procedure named before '|' in store_proc with the report type, period count,
        /// start date and filter, then binds a copy of table 0 to the grid. The first load creates
        /// oBrowse, wires its keys and shows it modally. Later calls reuse oBrowse and rebuild its
        /// layout and sums in place.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object ngayct00, string kieubc, string kybc, string AdvFilter, int KindReport)
        {
            SqlCommand cmd;
            try
            {
                DataTable tt;
                string s;
                if (isFirstLoad)
                {
                    #region FirstLoadShowData
                    ky_bc = int.Parse(kybc);
                    // A DateTime becomes eight digits in year, month, day order; empty input stays
                    // empty text.
                    ngay_ct00 = string.IsNullOrEmpty(ngayct00.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngayct00);
                    Condition = AdvFilter;
                    KindStyleReport = KindReport;

                    cmd = new SqlCommand();
                    // Only the segment before '|' is used here; F5 takes the segment after it.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @Kieu_bc,@Ky_bc,@Ngay_ct00,@Condition";
                    cmd.Parameters.Add("@Kieu_bc", SqlDbType.VarChar).Value = kieubc;
                    cmd.Parameters.Add("@Ky_bc", SqlDbType.VarChar).Value = kybc;
                    cmd.Parameters.Add("@Ngay_ct00", SqlDbType.VarChar).Value = ngay_ct00;
                    cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = Condition;
                    DataSourceReport = SysObj.ExcuteReader(cmd);
                    // The grid is bound to a copy, so renaming or filtering the tables in
                    // DataSourceReport leaves the bound view unchanged.
                    tt = DataSourceReport.Tables[0].Copy();
                    DataSourceReport.Tables[0].TableName = "tbDetail";
                    // The procedure must return at least three tables. tbNgayct2 supplies F5's end
                    // date and tbField has one row per period column.
                    DataSourceReport.Tables[1].TableName = "tbNgayct2";
                    DataSourceReport.Tables[2].TableName = "tbField";

                    #region Tao Grid Master
                    // GetStringBrowse reads Tables[2] by index, so it can run only after the
                    // result is loaded.
                    string v = GetStringBrowse(KindStyleReport);
                    oBrowse = new FormBrowse(SysObj, tt.DefaultView, v);
                    // Handlers are attached only on the first load, so refreshes do not add repeat
                    // subscriptions.
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.F5 += oBrowse_F5;
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    oBrowse.frmBrw.LanguageID = "INCD1TG_1";
                    #endregion
                    #endregion
                }
                else
                {
                    #region RefreshData
                    DataSourceReport = new DataSet();
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @Kieu_bc,@Ky_bc,@Ngay_ct00,@Condition";
                    cmd.Parameters.Add("@Kieu_bc", SqlDbType.VarChar).Value = kieubc;
                    cmd.Parameters.Add("@Ky_bc", SqlDbType.VarChar).Value = kybc;
                    // The start date comes from this call and is stored for later reruns and the
                    // F5 drill-down.
                    ngay_ct00 = string.IsNullOrEmpty(ngayct00.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngayct00);
                    cmd.Parameters.Add("@Ngay_ct00", SqlDbType.VarChar).Value = ngay_ct00;
                    // The condition is read again from the search form, while the static Condition
                    // keeps its first-load value.
                    cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = _frmSearch.GetStringCondition();
                    DataSourceReport = SysObj.ExcuteReader(cmd);
                    tt = DataSourceReport.Tables[0].Copy();
                    DataSourceReport.Tables[0].TableName = "tbDetail";
                    DataSourceReport.Tables[1].TableName = "tbNgayct2";
                    DataSourceReport.Tables[2].TableName = "tbField";

                    s = GetStringBrowse(KindStyleReport);
                    // The layout is rebuilt because a new tbField result can change how many
                    // period columns there are.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    var xxx = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, s, DataSourceReport.Tables["tbDetail"]);
                    oBrowse.DataGrid.FieldLayouts.Add(xxx);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, s);

                    oBrowse.frmBrw.oBrowse.DataSource = tt.DefaultView;
                    // Clears the previous run's summaries before UpdateSumaryFields adds the
                    // current ones.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                    // The as-cast gives null if the toolbar has no btnEdit, and the next line then
                    // throws into the catch.
                    var btnEdit = oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button;
                    btnEdit.IsEnabled = false;
                    #endregion
                }

                // tbInfo is added empty on every run; F7 copies it into the print set, so it must
                // exist even without rows.
                DataTable tb2 = new DataTable("tbInfo");
                tb2.Columns.Add("tk");
                tb2.Columns.Add("ten_tk");
                tb2.Columns.Add("ten_tk2");
                DataSourceReport.Tables.Add(tb2);

                if (isFirstLoad)
                {
                    // Blocks until the browse closes. After Ctrl+L has attached its Closing
                    // handler, the Close call below is cancelled and the form is only hidden.
                    oBrowse.ShowDialog();
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            
        }

        /// <summary>
        /// Expands the first '|' segment of the browse column. Each ';' item that starts with {0}
        /// becomes one item per tbField row, with {0} replaced by the formatted period field.
        /// Example: the item "{0}:W=100" with rows whose stt is 1 and 2 gives "ton1:H=Tồn kỳ
        /// 1:W=100;ton2:H=Tồn kỳ 2:W=100". Other items pass through unchanged. With no tbField rows
        /// the item becomes empty text.
        /// </summary>
        private static string GetStringBrowse(int KindStyleReport)
        {
            string[] xx = null;
            string fieldFormat = "ton{0}:H=Tồn kỳ {0}";
            string s;
            if (KindStyleReport == 0)
            {
                xx = CommandInfo[M_LAN == "V" ? "vbrowse1" : "ebrowse1"].ToString().Split('|');
                // Outside Vietnamese the header reads "Period n" instead.
                if (M_LAN == "V") fieldFormat = "ton{0}:H=Tồn kỳ {0}"; else fieldFormat = "ton{0}:H=Period {0}";
            }
            else
            {
                xx = CommandInfo[M_LAN == "V" ? "vbrowse2" : "ebrowse2"].ToString().Split('|');
                if (M_LAN == "V") fieldFormat = "ton{0}:H=Tồn kỳ {0}"; else fieldFormat = "ton{0}:H=Period {0}";
            }
            s = string.Join(";", xx[0].Split(';').Select(x => x.StartsWith("{0}") ? string.Join(";", DataSourceReport.Tables[2].Rows.Cast<DataRow>().Select(a => string.Format(x, string.Format(fieldFormat, a["stt"]))).ToArray()) : x).ToArray());
            return s;
        }

        /// <summary>
        /// Returns the second '|' segment, which is the layout of the F5 detail grid. A value
        /// without '|' throws here, and F5's catch logs it.
        /// </summary>
        private static string GetDetailStringBrowse(int KindStyleReport)
        {
            string[] xx = null;
            if (KindStyleReport == 0)
            {
                xx = CommandInfo[M_LAN == "V" ? "vbrowse1" : "ebrowse1"].ToString().Split('|');
            }
            else
            {
                xx = CommandInfo[M_LAN == "V" ? "vbrowse2" : "ebrowse2"].ToString().Split('|');
            }

            return xx[1];
        }

        /// <summary>
        /// Rereads the type, start date and period count from the search form but passes the stored
        /// Condition and KindStyleReport; this refresh path does not use the AdvFilter argument.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.txtKieuBc.Value.ToString().Trim(), _frmSearch.txtSokyBc.Text.Trim(), Condition, KindStyleReport);
        }

        /// <summary>
        /// Switches the search form to non-first-load mode and shows it again. Focus is set at
        /// background priority, after layout, and ends on txtKieuBc. The Closing handler cancels
        /// every later close and hides the form instead, so the same instance can be reopened.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            SysFunc.GetControl(_frmSearch);
            _frmSearch.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmSearch.txtSokyBc.Focus();
                _frmSearch.txtKieuBc.Focus();
            }), DispatcherPriority.Background);
            _frmSearch.Closing += delegate (object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true;
                SysFunc.SetControl(_frmSearch);
                _frmSearch.Visibility = Visibility.Hidden;
            };

        }
        /// <summary>
        /// Returns early for no selection, a non-data record (for example a summary row) or an
        /// empty ma_kh. Otherwise it runs the second procedure for that customer from ngay_ct00 to
        /// the end date and shows the rows in a modal browse that Esc closes.
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            SqlCommand cmd;
            FormBrowse BrowseDetail;
            //lay ra dong chinh tren luoi.
            try
            {
                if (oBrowse.ActiveRecord == null
                    || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                    return;

                var customer_id = oBrowse.ActiveRecord.Cells["ma_kh"].Value.ToString().Trim();
                string customer_name;
                // The name column depends on the language: ten_kh for "V", ten_kh2 otherwise.
                if (M_LAN == "V") customer_name = oBrowse.ActiveRecord.Cells["ten_kh"].Value.ToString().Trim(); else customer_name = oBrowse.ActiveRecord.Cells["ten_kh2"].Value.ToString().Trim();
                if (string.IsNullOrEmpty(customer_id)) return;

                #region Get Data For Detail
                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate,@EndDate,@makh,@Condition,@Maubc";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = ngay_ct00;
                // The end date comes from the first row of tbNgayct2, and an empty value is sent
                // as empty text. The table needs at least one row, or the indexer throws.
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(DataSourceReport.Tables["tbNgayct2"].Rows[0]["ngayct2"].ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)DataSourceReport.Tables["tbNgayct2"].Rows[0]["ngayct2"]);
                cmd.Parameters.Add("@makh", SqlDbType.VarChar).Value = customer_id;
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = Condition;
                // This is the only parameter sent as an Int; every other value is sent as VarChar
                // text.
                cmd.Parameters.Add("@Maubc", SqlDbType.Int).Value = KindStyleReport;
                DataSet ds = SysObj.ExcuteReader(cmd);
                ds.Tables[0].TableName = "tbDetail";

                DataTable tbDetail = ds.Tables[0].Copy();
                string v = GetDetailStringBrowse(KindStyleReport);
                _formDetail = new FormBrowse(SysObj, tbDetail.DefaultView, v);
                _formDetail.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                _formDetail.frmBrw.Title = (M_LAN.Equals("V") ? "Chi tiet ps cua khach hang: " : "Details: ") + customer_id + " - " + SysFunc.Cat_Dau(customer_name);
                _formDetail.frmBrw.LanguageID = "INCD1TG_2";
                _formDetail.ShowDialog();
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
           
        }
        /// <summary>
        /// Closes the browse that raised Esc, found through the sender rather than _formDetail.
        /// </summary>
        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            (sender as FormBrowse).frmBrw.Close();
        }
        //preview
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            frmPrint frm = new frmPrint();
            // Tables are copied because a DataTable cannot belong to two DataSets at once.
            frm.DsPrint.Tables.Add(DataSourceReport.Tables["tbInfo"].Copy());
            frm.DsPrint.Tables.Add(DataSourceReport.Tables["tbDetail"].Copy());
            frm.DsPrint.Tables.Add(DataSourceReport.Tables["tbField"].Copy());

            #region tao bang de doan ext to mang.
            DataTable tt = new DataTable("tbHeader");
            tt.Columns.Add("header1");
            tt.Columns.Add("header2");
            tt.Columns.Add("header3");
            tt.Columns.Add("header4");
            tt.Columns.Add("header5");
            frm.DsPrint.Tables.Add(tt);

            DataTable t2 = new DataTable("tbColumn");
            t2.Columns.Add("stt");
            t2.Columns.Add("ma_kh");
            t2.Columns.Add("ten_kh");
            // Five decimal amount columns; stt, ma_kh and ten_kh keep the default string type.
            t2.Columns.Add("Column1", System.Type.GetType("System.Decimal"));
            t2.Columns.Add("Column2", System.Type.GetType("System.Decimal"));
            t2.Columns.Add("Column3", System.Type.GetType("System.Decimal"));
            t2.Columns.Add("Column4", System.Type.GetType("System.Decimal"));
            t2.Columns.Add("Column5", System.Type.GetType("System.Decimal"));
            frm.DsPrint.Tables.Add(t2);

            DataTable t3 = new DataTable("tbSum");

            tt.Columns.Add("sum1");
            tt.Columns.Add("sum2");
            tt.Columns.Add("sum3");
            tt.Columns.Add("sum4");
            tt.Columns.Add("sum5");

            frm.DsPrint.Tables.Add(t3);
            #endregion
            // Passes the master grid and the print set's tbDetail to SysFunc before the print form
            // opens.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref frm.DsPrint, "tbDetail");
            SysFunc.ResetFilter(ref frm.DsPrint, "tbDetail");
            frm.ShowDialog();
        }

        /// <summary>
        /// Returns the whole browse column, including both '|' segments, for KindReport 1 or 2. Any
        /// other value yields empty text. Unlike GetStringBrowse, the language test ignores case,
        /// and the kinds are 1 and 2 rather than 0 and any other value.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport)
        {
            string query=string.Empty;
            switch (M_LAN.ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            query = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 2:
                            query = CommandInfo["Vbrowse2"].ToString(); 
                            break ; 
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            query = CommandInfo["Ebrowse1"].ToString();
                            break ; 
                        case 2:
                            query = CommandInfo["Ebrowse2"].ToString();
                            break ; 
                    }
                    break ; 
            }
            return query ; 
        }
        
    }
}
