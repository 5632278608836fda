/*
 * Runs one report screen. It shows a filter dialog bound to a one-row filter table, turns the
 * dialog inputs into a SQL condition string, and runs the first stored procedure named in the
 * command info with the date range and that string. The result appears in a read-only grid window.
 * Keys on that grid reopen the filter (Ctrl+L), rerun the query (Ctrl+R), open a detail list for
 * the active row (F5) or preview a printed report of the grid rows (F7). GenSql must run before
 * each query, because it sets both the condition and the flag that says the customer and material
 * codes matched anything.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Controls;
using LorlaNor.SM.FormBrowseDynamic;
using System.Windows;
using System.Linq;
using Infragistics;
using Infragistics.Windows.DataPresenter;

namespace Poth2
{
    /// <summary>
    /// Holds the dialog, the filter row, the last query and its result set as instance fields, so
    /// every grid key handler works on the state that Show left behind.
    /// </summary>
    public class StartUp : StartupBase
    {
        string _advance = "1=1";
        private DataSet dsPoth2;
        /// <summary>
        /// Only read within this class, so every F7 preview passes -1 to the report manager.
        /// </summary>
        static int KindStyleReport = -1;//-1 mặc định
        public static string Ma_nt0 = "VND";
        /// <summary>
        /// Command settings row loaded in Show. Its rep_file, Title, Title2, store_proc, parameter,
        /// Vbrowse1 and Ebrowse1 columns drive titles, procedure names, voucher codes and grid
        /// layouts.
        /// </summary>
        public static DataRow drCommandInfo = null;
        public static string ReportID = "";
        public static string ReportGroup = "";
        DataTable dtInfo;
        DataTable dtFilter;
        FormBrowseDynamic oBrowse;
        /// <summary>
        /// Language-specific field lists split on '|'. F5 uses element 0 as the detail grid layout.
        /// </summary>
        string[] sFieldArrays;        
        /// <summary>
        /// Kept so LoadTemplate can run the same query again. Show and Ctrl+R replace it with a
        /// command built from the current filter.
        /// </summary>
        SqlCommand cmdQuery;
        /// <summary>
        /// Set by GenSql from CheckKhVt. Show and Ctrl+R stop before querying when it is false.
        /// </summary>
        bool _filterOk = true;
        
        /// <summary>
        /// Number-format option values copied from the system options in Show and exposed
        /// statically.
        /// </summary>
        public static string M_IP_SL;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string sIp_gia;
        public static string sIp_gia_nt;
        public static string sIp_tien;
        public static string sIp_tien_nt;
        public static string sIp_sl;
        public static string sNum_separator;
        
        /// <summary>
        /// Filter values copied from the dialog by GenSql, stored statically so they are readable
        /// outside this instance.
        /// </summary>
        public static string Ma_kh;
        public static string Ma_vt;
        public static string Ma_gd;
        public static string Ma_dvcs;
        public static string Ma_kho;
        public static string Tk_no;
        public static string DsManx;
        
        public StartUp()
        {
        }

        Poth2Loc loc;
        /// <summary>
        /// Sets the namespace, then runs the flow on a fresh instance rather than on this one.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Poth2";
            new StartUp().Show(StartupBase.Menu_Id);
        }
        /// <summary>
        /// The whole report flow: load settings, show the modal filter, query, then show the browse
        /// window. Each failure point returns early.
        /// </summary>
        private void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();

            // Without command info the app shuts down, except inside a process named ZalnoVel,
            // where it only returns so the host keeps running.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                return;
            }
            // Report file id used later by the F7 preview.
            ReportID = drCommandInfo["rep_file"].ToString();

            // Header table for the printed report, refilled by GenSql with bilingual column
            // captions and the chosen period.
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ma", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ma2", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten2", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            // A failing read or cast here is swallowed. It stops the remaining reads, so the later
            // separator and precision fields can stay null.
            try
            {    
                sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
                sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
                sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)SysObj.GetOption("M_IP_SL");
            }
            catch (Exception)
            {
                // ignore
            }
            
            // One-row DataContext of the filter dialog with eight columns: loai_bc, ct_theo, mau,
            // gd, ma_kh, ma_vt, ma_dvcs and ma_kho.
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.AddRange(new DataColumn[] {
                new DataColumn("loai_bc", typeof(int)),
                new DataColumn("ct_theo", typeof(int)),
                });

            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau", typeof(int)), });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("gd", typeof(string)), });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_kh", typeof(string)), });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_vt", typeof(string)), });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_dvcs", typeof(string)), });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_kho", typeof(string)), });
            
            // Values fill the columns in that order: loai_bc, ct_theo and mau get 1, gd gets 0
            // stored as text in its string column, and the four code columns start empty.
            dtFilter.Rows.Add(1, 1, 1, 0, "", "", "", "");

            loc = new Poth2Loc();
            loc.DisplayLanguage = StartupBase.M_LAN;
            loc.DataContext = dtFilter;
            loc.BindingSysObj = StartupBase.SysObj;
            // Gives the dialog a reference back to this object.
            loc.XuLy = this;

            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            SysFunc.LoadIcon(loc);
            if (StartupBase.M_LAN != "V")
                loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

            // A cancelled dialog ends the flow with no query and no shutdown.
            if (!loc.ShowDialog()) return;

            //----Gọi SQL-----
            GenSql();
            // A customer or material prefix that matched nothing has already shown a message
            // inside GenSql.
            if (!_filterOk) return;

            // store_proc holds procedure names separated by '|'. The first runs the main list and
            // the second runs the F5 detail.
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString().Split('|')[0]);
            cmdQuery.CommandType = CommandType.StoredProcedure;
            (cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime)).Value = loc.txtNgay_ct1.Value;
            (cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime)).Value = loc.txtNgay_ct2.Value;
            (cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar)).Value = _advance;

            // An empty or missing result set exits under the same ZalnoVel rule as missing command
            // info.
            dsPoth2 = StartupBase.SysObj.ExcuteReader(cmdQuery);
            if (dsPoth2 == null || dsPoth2.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                return;
            }

            // Appends the filter table after the result tables. Ctrl+R later carries every table
            // past the new result's count over, so this table survives reruns.
            dsPoth2.Tables.Add(dtFilter);

            // Picks the Vietnamese or the other field list from the language code.
            if (StartupBase.M_LAN=="V") sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToArray()); else sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToArray());

            oBrowse = new FormBrowseDynamic(SysObj,"Poth2.exe","v_Poth2");
            oBrowse.F5 += new FormBrowseDynamic.GridKeyUp_F5(_browser_F5);
            oBrowse.F7 += new FormBrowseDynamic.GridKeyUp_F7(_browser_F7);
            oBrowse.CTRL_R += new FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            // Ctrl+L is wired through the Ctrl+R delegate type, since both take the same sender
            // and EventArgs.
            oBrowse.CTRL_L += new FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            oBrowse.LoadTemplate += new FormBrowseDynamic.GridLoadTemplate(oBrowse_LoadTemplate);
            oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            SysFunc.LoadIcon(oBrowse.frmBrw);
            
            // Only the first result table is shown in the grid.
            oBrowse.ObrowseView = dsPoth2.Tables[0].DefaultView;
            oBrowse.frmBrw.DisplayLanguage = StartupBase.M_LAN;

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (StartupBase.M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());

            oBrowse.frmBrw.LanguageID = "Poth2Browse";
            oBrowse.ShowDialog();
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal: O'Hara becomes
        /// O''Hara. Null becomes an empty string.
        /// </summary>
        private static string Quote(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Reads the dialog controls into the static filter fields and validates the customer and
        /// material prefixes. It then refills dtInfo and rebuilds _advance from scratch, so no
        /// condition from a previous run remains once validation passes.
        /// </summary>
        public void GenSql()
        {
            int mau = 1;
            mau = (int)dtFilter.Rows[0]["mau"];

            Ma_kh = loc.txtMa_kh.Text.Trim();
            Ma_vt = loc.txtMa_vt.Text.Trim();
            Ma_dvcs = loc.txtma_dvcs.Text.ToString();
            Ma_kho = loc.txtMaKho.Text.Trim();

            Tk_no = loc.txtTkno.Text.Trim();
            DsManx = loc.txtDsManx.Text.Trim();
            string loai_bc = dtFilter.Rows[0]["loai_bc"].ToString();

            // Validation comes first. On failure _advance keeps its earlier value, and callers
            // return on _filterOk.
            _filterOk = CheckKhVt(Ma_kh, Ma_vt);
            if (!_filterOk) return;

            DateTime ngay_ct1 = Convert.ToDateTime(loc.txtNgay_ct1.Value);
            DateTime ngay_ct2 = Convert.ToDateTime(loc.txtNgay_ct2.Value);
            
            // Clearing before adding keeps dtInfo at exactly one row for the report header.
            dtInfo.Rows.Clear();
            dtInfo.Rows.Add("MÃ \nKHÁCH HÀNG", "CUSTOMER ID", "TÊN KHÁCH HÀNG", "CUSTOMER NAME", ngay_ct1, ngay_ct2);
            _advance = "1=1";
            // An empty voucher code falls back to the comma-separated list in the command info's
            // parameter column.
            if (Ma_gd == "")
                _advance += " AND dbo.InList(ma_ct,'" + drCommandInfo["parameter"].ToString() + "', ',') = 1";
            else
                _advance += " AND dbo.InList(ma_ct,'" + Quote(Ma_gd) + "', ',') = 1";
            // Code filters match by prefix through LIKE with a trailing %. Blank inputs add
            // nothing.
            if (Ma_kh.Length > 0)
                _advance += " AND ma_kh LIKE '" + Quote(Ma_kh) + "%'";
            if (Ma_vt.Length > 0)
                _advance += " AND ma_vt LIKE '" + Quote(Ma_vt) + "%'";
            if (Ma_kho.Length > 0)
                _advance += " and ma_kho like '" + Quote(Ma_kho) + "%'";
            if (Ma_dvcs.Length > 0)
                _advance += "  AND ma_dvcs LIKE '" + Quote(Ma_dvcs.Trim()) + "%'";
            // Account and code lists are passed whole to dbo.InList with a comma separator, not
            // matched by prefix.
            if (!string.IsNullOrEmpty(Tk_no))
            {
                _advance += " and dbo.[InList](tk_vt,'" + Quote(Tk_no) + "',',') = 1";
            }
            if (!string.IsNullOrEmpty(DsManx))
            {
                _advance += " and dbo.[InList](ma_nx,'" + Quote(DsManx) + "',',') = 1";
            }

            // The dialog's own advanced filter is added unless it is null, empty or the neutral
            // "1=1".
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length != 0 && loc.AdvanceFilter != "1=1")
                _advance += " AND " + loc.AdvanceFilter;

            Debug.WriteLine(_advance);
        }

        /// <summary>
        /// Shows the existing filter dialog again as a non-modal window over the grid.
        /// </summary>
        public void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = System.Windows.Visibility.Visible;
            SysFunc.GetControl(loc);

            // Focus is queued at Background priority so it runs after pending layout and render
            // work of the newly visible dialog.
            loc.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    loc.txtNgay_ct1.Focus();
                }), System.Windows.Threading.DispatcherPriority.Background);

            // Closing is cancelled and the dialog is hidden instead, so the same loc instance and
            // its bound filter stay usable by Ctrl+R.
            loc.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true;
                SysFunc.SetControl(loc);
                loc.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        /// <summary>
        /// Reruns the saved query and rebuilds the grid's only field layout from the chosen
        /// template field list. It then binds a copy of the first table and rebuilds the summaries,
        /// which belong to the replaced layout.
        /// </summary>
        private void oBrowse_LoadTemplate(string vbrowse,string select,string join)
        {
            DataTable data = SysObj.ExcuteReader(cmdQuery).Tables[0].Copy();

            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
            FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, vbrowse, data);
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);
            oBrowse.frmBrw.oBrowse.DataSource = data.DefaultView;

            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        /// <summary>
        /// Checks that each non-empty prefix matches at least one customer in dmkh or material in
        /// dmvt. Both lookups go into one parameterised batch, so the result has one table per
        /// supplied prefix, in that order. Both empty, or a null result set, counts as valid.
        /// </summary>
        private bool CheckKhVt(string ma_kh, string ma_vt)
        {
            SqlCommand command = new SqlCommand();
            string sql = "";
            if (ma_kh != "")
            {
                sql += "SELECT TOP 1 ma_kh FROM dmkh WHERE ma_kh LIKE @ma_kh + '%'\n";
                command.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = ma_kh;
            }
            if (ma_vt != "")
            {
                sql += "SELECT TOP 1 ma_vt FROM dmvt WHERE ma_vt LIKE @ma_vt + '%'\n";
                command.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt;
            }
            if (sql == "") return true;

            command.CommandText = sql;
            DataSet data = SysObj.ExcuteReader(command);
            if (data != null && data.Tables.Count > 0)
            {
                // Table 0 is the customer lookup when a customer prefix was given, otherwise the
                // material lookup. Its column name decides which message appears.
                if (data.Tables[0].Rows.Count == 0)
                {
                    if (data.Tables[0].Columns[0].ColumnName == "ma_kh")
                        ExMessageBox.Show(1640, SysObj, "Không có khách hàng nào thỏa điều kiện lọc!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    else
                        ExMessageBox.Show(1645, SysObj, "Không có vật tư nào thỏa điều kiện lọc!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                // A second table exists only when both prefixes were given, so it is always the
                // material lookup. Example: customer found, material not, shows message 1650.
                if(data.Tables.Count> 1 && data.Tables[1].Rows.Count == 0)
                {
                    ExMessageBox.Show(1650, SysObj, "Không có vật tư nào thỏa điều kiện lọc!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Bolds grid rows whose tag column is blank and shows the others in normal weight,
        /// re-applied whenever the records in view change. It unhooks itself from Loaded so the
        /// handler is attached only once per grid.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (sender as BasicGridView);

            grid.RecordsInViewChanged += delegate(object s, Infragistics.Windows.DataPresenter.Events.RecordsInViewChangedEventArgs args)
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord record = grid.Records[i] as DataRecord;

                    if (record != null)
                    {
                        // Only records with a realized presenter can be styled. Records outside
                        // the view return null and are skipped.
                        RecordPresenter recordPresenter = RecordPresenter.FromRecord(record);

                        if (recordPresenter != null)
                        {
                            if (record.RecordType == RecordType.DataRecord)
                            {
                                if ((record.DataItem as System.Data.DataRowView)["tag"].ToString().Trim() == "")
                                {
                                    recordPresenter.FontWeight = System.Windows.FontWeights.Bold;
                                }
                                else
                                {
                                    recordPresenter.FontWeight = System.Windows.FontWeights.Normal;
                                }
                            }
                        }
                    }

                }
            };

            grid.Loaded -= DataGrid_Loaded;
        }

        /// <summary>
        /// Null and DBNull give an empty string. Any other value must be a boxed decimal, or the
        /// unboxing cast throws.
        /// </summary>
        private string ToS(object value, string format)
        {
            if (value == null || value is DBNull) return "";
            return ((decimal)value).ToString(format);
        }

        private string ToS(object value)
        {
            // Null gives "0". The en-US culture fixes '.' as the decimal mark, so 1234.5 becomes
            // "1234.5" whatever the user's locale.
            if (value == null || value is DBNull) return "0";
            return ((decimal)value).ToString(new CultureInfo("en-US"));
        }

        private decimal ToDec(object value)
        {
            // Null and DBNull give 0. Any other value must be a boxed decimal.
            if (value == null || value is DBNull) return 0;
            return (decimal)value;            
        }
             
        private void oBrowse_F11(object sender, EventArgs e)
        {
        }

        //kiểm tra tính hợp lệ của các trường.
        public static void Verify(DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0) return;
            if (fieldList == null || fieldList.Length == 0) return;

            bool isColumnExist = false;
            DataColumnCollection columns = data.Columns;
            foreach (string field in fieldList.Split(";".ToCharArray()))
            {
                string[] properties = field.Split(":".ToCharArray());
                isColumnExist = false;
                for (int i = 0; i < columns.Count; i++)
                {
                    if (columns[i].ColumnName == properties[0])
                    {
                        isColumnExist = true;
                        break;
                    }
                }
                if(!isColumnExist) Debug.WriteLine(string.Format("Column {0} is invalid.", properties[0]));
            }
        }

        /// <summary>
        /// A null obj parses the text of defaultvalue. Text that fails to parse yields 0, because
        /// TryParse sets its out value to zero on failure.
        /// </summary>
        public decimal ParseDecimal(Object obj, decimal defaultvalue)
        {
            decimal result = defaultvalue;
            decimal.TryParse((obj != null) ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
        }

        /// <summary>
        /// Reruns GenSql and the main procedure with the current dialog values. It keeps any extra
        /// tables of the old result set (such as the filter table) and rebinds the grid to the new
        /// first table.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            GenSql();
            if (!_filterOk) return;

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString().Split('|')[0]);
            cmdQuery.CommandType = CommandType.StoredProcedure;
            (cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime)).Value = loc.txtNgay_ct1.Value;
            (cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime)).Value = loc.txtNgay_ct2.Value;
            (cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar)).Value = _advance;

            DataSet dsData = StartupBase.SysObj.ExcuteReader(cmdQuery);
            // If either result set is missing, the grid keeps its old data.
            if (dsPoth2 == null || dsData == null)
                return;

            //UPDATE DATASET THAT VA KEM. CO THE 2 TABLE, 3 TABLE...
            DataTable tblData;
            string filter = dsPoth2.Tables[0].DefaultView.RowFilter;
            DataRecord record = oBrowse.ActiveRecord;
            int index = 0;
            if (record != null)
                index = record.Index;

            // i starts at the new table count and is not incremented, because RemoveAt shifts the
            // next table into slot i. Example: new result has 2 tables and the old set had 3, so
            // only old table 2 moves. A table must leave its old DataSet before it can join
            // another.
            for (int i = dsData.Tables.Count; i < dsPoth2.Tables.Count; )
            {
                tblData = dsPoth2.Tables[i];
                dsPoth2.Tables.RemoveAt(i);
                dsData.Tables.Add(tblData);
            }

            dsPoth2 = dsData;
            oBrowse.DataGrid.DataSource = dsPoth2.Tables[0].DefaultView;
            // Summaries are cleared and rebuilt because they were computed for the previous data
            // source.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();

            Button btnEdit = oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button;
            // The edit button is disabled after each refresh.
            btnEdit.IsEnabled = false;
        }       

        /// <summary>
        /// Opens a detail list for the active grid row. It needs a non-blank code and stt, and runs
        /// the second procedure named in store_proc.
        /// </summary>
        private void _browser_F5(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveRecord == null) return;
            DataTable tb = dsPoth2.Tables[1];
            DataRecord record = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (record == null) return;

            string ma = "";
            // When the layout has both ma_kh and ma, the later check wins, so ma is used.
            if (oBrowse.DataGrid.FieldLayouts[0].Fields.Any(x => x.Name == "ma_kh"))
                ma = record.Cells["ma_kh"].Value.ToString();
            if (oBrowse.DataGrid.FieldLayouts[0].Fields.Any(x => x.Name == "ma"))
                ma = record.Cells["ma"].Value.ToString();

            string ten = "";
            // The name shown in the title comes from ten_kh or ten for Vietnamese, otherwise
            // ten_kh2 or ten2. The plain ten fields win when both exist.
            if (StartupBase.M_LAN == "V" && oBrowse.DataGrid.FieldLayouts[0].Fields.Any(x => x.Name == "ten_kh"))
                ten = record.Cells["ten_kh"].Value.ToString();
            if (StartupBase.M_LAN == "V" && oBrowse.DataGrid.FieldLayouts[0].Fields.Any(x => x.Name == "ten"))
                ten = record.Cells["ten"].Value.ToString();
            if (StartupBase.M_LAN != "V"  && oBrowse.DataGrid.FieldLayouts[0].Fields.Any(x => x.Name == "ten_kh2"))
                ten = record.Cells["ten_kh2"].Value.ToString();
            if (StartupBase.M_LAN != "V"  && oBrowse.DataGrid.FieldLayouts[0].Fields.Any(x => x.Name == "ten2"))
                ten = record.Cells["ten2"].Value.ToString();

            string stt = record.Cells["stt"].Value.ToString();
            if (ma.Trim() == "" || stt.Trim() == "") return;

            // A local command, so the main grid's saved cmdQuery is left untouched for
            // LoadTemplate.
            SqlCommand cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString().Split('|')[1]);
            cmdQuery.CommandType = CommandType.StoredProcedure;
            (cmdQuery.Parameters.Add("@ma_kh", SqlDbType.VarChar)).Value = ma;
            (cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime)).Value = loc.txtNgay_ct1.Value;
            (cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime)).Value = loc.txtNgay_ct2.Value;
            (cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar)).Value = _advance;

            DataTable dt = StartupBase.SysObj.ExcuteReader(cmdQuery).Tables[0];
            DataView dtView = dt.DefaultView;

            string procedure = FormBrowseDynamic.procedure;
            string name = FormBrowseDynamic.ten_bang;

            // Picks one dynamicreport row for the browse's current procedure and language. Sorting
            // by ISNULL(b.id, -1) DESC and then [default] DESC puts the highest id joined from
            // this user's dmbcuser entries first, then the default flag.
            string commandText = "select TOP 1 a.* from dynamicreport a LEFT JOIN dmbcuser b ON a.[procedure] = b.ma_file AND a.id = b.id" +
            "\tAND b.user_name LIKE @user where a.[procedure] LIKE @procedure AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";

            SqlCommand cmdSql = new SqlCommand(commandText);
            cmdSql.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = procedure;
            cmdSql.Parameters.Add("@lan", SqlDbType.NVarChar).Value = StartupBase.M_LAN;
            cmdSql.Parameters.Add("@user", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            DataTable dtCheck = StartupBase.SysObj.ExcuteReader(cmdSql).Tables[0];
            
            string vbrowse = sFieldArrays[0];
            // Equals(1) compares with a boxed int, so only an int 1 in mau keeps the field list
            // unchanged. Any other value marks the currency fields.
            if (dtCheck.Rows.Count > 0 && !dtCheck.DefaultView[0]["mau"].Equals(1))
                vbrowse = EditFields(vbrowse);

            LorlaNor.SM.FormBrowse.FormBrowse browse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dtView, vbrowse);
            SysFunc.LoadIcon(browse.frmBrw);
            if (StartupBase.M_LAN == "V")
                browse.frmBrw.Title = SysFunc.Cat_Dau(string.Format("Chi tiết phát sinh của {0} - {1}", ma.Trim(), ten.Trim()));
            else
                browse.frmBrw.Title = SysFunc.Cat_Dau(string.Format("Detail of {0} - {1}", ma.Trim(), ten.Trim()));
            browse.frmBrw.Title = SysFunc.Cat_Dau(browse.frmBrw.Title);

            browse.frmBrw.LanguageID = "Poth2Detail";
            browse.ShowDialog();
        }

        /// <summary>
        /// Fields whose entries get ":IV" appended by EditFields.
        /// </summary>
        private static string[] hiddenFields = new string[] { "ma_nt", "gia_nt0", "tien_nt_n", "ty_gia", "tien_nt0" };
        /// <summary>
        /// Appends ":IV" to each entry whose name is in hiddenFields and keeps the others and empty
        /// entries unchanged. Example: "ma_vt:100;ma_nt:50;" becomes "ma_vt:100;ma_nt:50:IV;".
        /// </summary>
        private static string EditFields(string values)
        {
            string[] newFields = values.Split(';').ToArray();
            newFields = newFields.Select(x =>
            {
                if (x == "") return x;

                string[] properties = x.Split(':');
                if (hiddenFields.Any(a => a == properties[0]))
                    return x + ":IV";
                else
                    return x;
            }).ToArray();
            return string.Join(";", newFields);
        }

        /// <summary>
        /// Null or unparsable text gives 0.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);
            return result;
        }

        #region Xu ly tinh tong

        /// <summary>
        /// Grid summary that adds numeric cell values only from records whose ma cell is non-blank.
        /// The running total lives in nSum: BeginCalculation resets it, Aggregate adds to it per
        /// record, and EndCalculation returns it.
        /// </summary>
        class SumIfSummaryCalculator : SummaryCalculator
        {
            decimal nSum;

            public SumIfSummaryCalculator()
            {
            }

            public override string Description
            {
                get { return "Sum"; }
            }

            public override string DisplayName
            {
                get { return "Sum"; }
            }

            public override string Name
            {
                get { return "Sum"; }
            }

            public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
            {
                decimal a;
                // Assumes every aggregated record is a DataRecord with an ma cell.
                string ma = ((record as DataRecord).Cells["ma"].Value).ToString().Trim();
                if (ToDecimal(dataValue, out a, summaryResult, record) && ma.Length > 0)
                {
                    nSum += a;
                }
            }

            public override void BeginCalculation(SummaryResult summaryResult)
            {
                nSum = 0;
            }

            public override bool CanProcessDataType(Type dataType)
            {
                // Nullable types are unwrapped first, so int? and decimal? columns are accepted
                // like int and decimal.
                Type safeType = CoreUtilities.GetUnderlyingType(dataType);
                return Infragistics.Windows.Utilities.IsNumericType(safeType);
            }

            public override object EndCalculation(SummaryResult summaryResult)
            {
                return this.nSum;
            }

            /// <summary>
            /// Treats null, DBNull and the empty string as no value.
            /// </summary>
            public bool IsNullOrEmpty(object value)
            {
                if (null == value || DBNull.Value == value)
                    return true;

                string stringValue = value as string;
                if (null != stringValue && 0 == stringValue.Length)
                    return true;

                return false;
            }

            /// <summary>
            /// Rejects missing values, NaN and infinities. Other values are converted to decimal
            /// through CoreUtilities, and the result counts only if it is a decimal. Example: int 5
            /// becomes 5m and returns true.
            /// </summary>
            private bool ToDecimal(object val, out decimal number, SummaryResult summaryResult, Record record)
            {
                number = 0;

                if (this.IsNullOrEmpty(val))
                    return false;
                if (false == val is decimal)
                {
                    if (val is double && double.IsNaN((double)val))
                    {
                        return false;
                    }

                    if (val is double)
                    {
                        if (double.IsNaN((double)val) || double.IsInfinity((double)val))
                            return false;
                    }
                    else if (val is float)
                    {
                        if (float.IsNaN((float)val) || float.IsInfinity((float)val))
                            return false;
                    }

                    val = CoreUtilities.ConvertDataValue(val, typeof(decimal), null, null);
                }

                if (val is decimal)
                {
                    number = (decimal)val;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Sums a nullable decimal column over rows where two string key columns equal the given
        /// values. Both strKey and valueKey must hold at least two ';'-separated parts. Example:
        /// "ma_kh;ma_vt" with "KH01;VT01".
        /// </summary>
        private decimal SumFunction(DataTable datatable, string columnname, string strKey, string valueKey)
        {
            decimal result = 0;

            string[] key = strKey.Split(';');
            string[] value = valueKey.Split(';');

            var row = from r in datatable.AsEnumerable()
                      where r.Field<string>(key[0]) == value[0] && r.Field<string>(key[1]) == value[1]
                      select r;
            // Null cells are skipped, and no matching rows sums to 0.
            decimal? sum = row.Sum(x => x.Field<decimal?>(columnname));

            // The sum goes through a text round trip in ParseDecimal before being returned.
            if (sum.HasValue) result = ParseDecimal(sum, 0);

            return result;
        }
        #endregion

        /// <summary>
        /// Previews the printed report from what the grid shows. ToTable applies the view's current
        /// filter and sort, and dtInfo's copy supplies the header row.
        /// </summary>
        private void _browser_F7(object sender, EventArgs e)
        {
            DataTable tb1 = null;
            DataSet dataSet = new DataSet();

            tb1 = (oBrowse.frmBrw.oBrowse.DataSource as DataView).ToTable();
            tb1.TableName = "Table1";

            SmReport.ReportManager rpt = new SmReport.ReportManager(SysObj, ReportID, KindStyleReport, ReportGroup);
            DataSet buffer = new DataSet();
            buffer.Tables.Add(dtInfo.Copy());
            buffer.Tables.Add(tb1);
            // The report receives the header table first and Table1 second.
            rpt.Preview(buffer);
        }

        public static string FcCaption
        {
            get
            {
                // Caption for foreign currency, chosen by the language code.
                return StartupBase.M_LAN == "V" ? "Ngoại tệ" : "Fc";
            }
        }

        public static string ReportTypeCaption
        {
            get
            {
                // Includes the home currency code read from M_MA_NT0 in Show. Example: "Report
                // form VND/Fc" when the code is VND.
                return StartupBase.M_LAN == "V" ? ("Mẫu " + Ma_nt0 + "/Ngoại tệ") : ("Report form " + Ma_nt0 + "/Fc");
            }
        }

        /// <summary>
        /// Counts rows of dmdvcs with a non-null ma_dvcs, since COUNT of a column skips nulls. The
        /// scalar is parsed from its text form.
        /// </summary>
        public static int GetCountDVCS()
        {
            SqlCommand sql = new SqlCommand();
            sql.CommandType = CommandType.Text;
            sql.CommandText = "Select count(ma_dvcs) From dmdvcs";

            int _dem = int.Parse(StartupBase.SysObj.ExcuteScalar(sql).ToString());
            return _dem;
        }
    }
}
