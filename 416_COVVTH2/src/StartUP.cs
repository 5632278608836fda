/*
 * Runs a voucher summary report driven by a menu command row. Run loads that row and some system
 * values, then shows the filter form FrmLoc as a modal dialog. CallGridVouchers with isFirstLoad
 * true builds a stored-procedure command from the row, loads the result into a FormBrowseDynamic
 * grid, wires its key handlers and shows the grid modally. Later calls reuse the same static
 * command and grid, changing only parameter values and the data source. The handlers share the
 * static cmd, oBrowse and _frmSearch fields, so a first load must already have run before CTRL_R,
 * CTRL_L, F5, F7 or the template handler use them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowseDynamic;
using SmReport;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;

namespace COVVTH2
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Row of menu configuration for Menu_Id, read by column name (store_proc, bar, bar2,
        /// VBrowse1, EBrowse1, rep_file and the browse2 columns).
        /// </summary>
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;

        private static FrmLoc _frmSearch;
        /// <summary>
        /// Becomes true once the main grid dialog has returned, so the filter form's Closing
        /// handlers stop cancelling the close and let it really close.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Command built on first load and kept for reuse: reloads only change its parameter
        /// values, and F5 and LoadTemplate read its current values or execute it again.
        /// </summary>
        static SqlCommand cmd;
        /// <summary>
        /// Never reassigned in this class, so it stays -1; start_stringbr then takes its "browse2"
        /// branch and ReportManager receives -1.
        /// </summary>
        private static int KindStyleReport = -1;
        private static FormBrowseDynamic oBrowse;
        private static string[] sumFields;
        public static string LoaiBaoCao;
        public static string string_browse_F5_nt = "";

        /// <summary>
        /// Without CommandInfo, the application shuts down unless hosted in ZalnoVel. The title
        /// uses bar, or bar2 for other languages.
        /// </summary>
        public override void Run()
        {
            Namespace = "COVVTH2";
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

            if (CommandInfo == null)
            {
                ExMessageBox.Show(255, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                // When the process is named ZalnoVel the application is not shut down; the method
                // only returns.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                return;
            }

            _frmSearch = new FrmLoc();
            browseClosed = false;
            _frmSearch.TxtStartDateTime.Focus();

            _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            if (M_LAN != "V")
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

            // Blocks until the filter form is really closed, which happens after the main grid
            // dialog returns in CallGridVouchers.
            _frmSearch.ShowDialog();
        }

        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string outgroup, string ingroup, string filter)
        {
            try
            {
                DataTable myTable;
                if (isFirstLoad)
                {
                    oBrowse = new FormBrowseDynamic(SysObj, "COVVTH2.exe", "v_ct70");

                    string db_proc = CommandInfo["store_proc"].ToString();
                    // Only the part before the first '|' of store_proc names this procedure;
                    // oBrowse_F5 uses the second part.
                    cmd = new SqlCommand(db_proc.Split('|')[0]);
                    cmd.CommandType = CommandType.StoredProcedure;

                    // An empty value sends an empty string; any other value must be a DateTime or
                    // the cast throws into the catch below. It is sent as eight digits, year then
                    // month then day.
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value =  (string.IsNullOrEmpty(StartDate.ToString()) ? ""
                                : string.Format("{0:yyyyMMdd}", (DateTime)StartDate));
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(EndDate.ToString())) ? ""
                                : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@OutGroup", SqlDbType.VarChar).Value = outgroup;
                    cmd.Parameters.Add("@InGroup", SqlDbType.VarChar).Value = ingroup;
                    cmd.Parameters.Add("@Advance", SqlDbType.VarChar).Value = filter;


					var dsTemp = SysObj.ExcuteReader(cmd);
					myTable = dsTemp.Tables[0];					
                    // Detaches the table from its DataSet, since a DataTable can belong to only
                    // one DataSet at a time.
                    dsTemp.Tables.Remove(myTable);
                    myTable.TableName = "tbDetail";
                                                        
                    // Browse fields are taken from the first '|' segment of the language's browse
                    // column only if the browse does not already have them.
                    if (string.IsNullOrEmpty(oBrowse.BrowseFields))
                    {
                        if (M_LAN.Equals("V")) oBrowse.BrowseFields = CommandInfo["VBrowse1"].ToString().Split('|')[0].Trim();
                        else oBrowse.BrowseFields = CommandInfo["EBrowse1"].ToString().Split('|')[0].Trim();
                    }
                    			
					oBrowse.ObrowseView = myTable.DefaultView;
                    oBrowse.frmBrw.Loaded += (s, e) =>
                    {
                        // Queued at Background priority so the sort setting is applied after
                        // pending higher-priority work on the loaded window.
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        new Action(
                        () =>
                        {
                            oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = Infragistics.Windows.DataPresenter.LabelClickAction.SortByOneFieldOnly;
                        }));
                    };

                    oBrowse.F5 += new FormBrowseDynamic.GridKeyUp_F5(oBrowse_F5);
                    oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                    oBrowse.CTRL_R += new FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.F7 += new FormBrowseDynamic.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.LoadTemplate += new FormBrowseDynamic.GridLoadTemplate(oBrowse_LoadTemplate);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    if (M_LAN != "V")
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    var tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                    if (tbReport != null)
                    {
                        ToolBarButton btnSearch = new ToolBarButton
                        {
                            Text = M_LAN.Equals("V") ? "Màn hình lọc" : "Filter Windows",
                            Name = "btnSelect",
                            ImagePath = @"Images\Search.png",
                            BorderBrush = null
                        };

                        // The filter form is reused: while the grid is open, closing it is
                        // cancelled and it is only hidden, so it can be shown again with its
                        // values.
                        btnSearch.Click += (s, e) =>
                        {
                            _frmSearch.isFirstLoad = false;
                            _frmSearch.Visibility = Visibility.Visible;
                            _frmSearch.TxtStartDateTime.Focus();
                            // A new Closing handler is added on each click, and all of them check
                            // browseClosed.
                            _frmSearch.Closing += (ss, ee) =>
                            {
                                if (browseClosed) return;
                                ee.Cancel = true;
                                _frmSearch.Visibility = Visibility.Hidden;
                            };
                        };
                    }
                }
                else
                {                    
                    cmd.Parameters["@ngay_ct1"].Value = (string.IsNullOrEmpty(StartDate.ToString()) ? ""
                                : string.Format("{0:yyyyMMdd}", (DateTime)StartDate));
                    cmd.Parameters["@ngay_ct2"].Value = (string.IsNullOrEmpty(EndDate.ToString())) ? ""
                                : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@OutGroup"].Value = outgroup;
                    cmd.Parameters["@InGroup"].Value = ingroup;
                    cmd.Parameters["@Advance"].Value = filter;
                    

					var dsTemp = SysObj.ExcuteReader(cmd);
					myTable = dsTemp.Tables[0];					
                    dsTemp.Tables.Remove(myTable);
                    myTable.TableName = "tbDetail";
                                                          
					// Only when both the old grid and the new table have rows, the first record is
					// made active. This is queued on the dispatcher, so it runs after the new data
					// source below has been set.
					if (oBrowse.DataGrid.Records.Count > 0 && myTable.DefaultView.Count > 0)
                        oBrowse.frmBrw.Dispatcher.BeginInvoke((Action)(() => oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0]), DispatcherPriority.Background, new object[0]);

                    oBrowse.frmBrw.oBrowse.DataSource = myTable.DefaultView;
                    // Summaries are cleared and rebuilt because the data source has just been
                    // replaced.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                }

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "COVVTH2Browse";
                    // Blocks until the grid is closed. Setting browseClosed first lets the filter
                    // form's Close go through instead of being cancelled and hidden.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Same behaviour as the filter button in the grid toolbar: shows the hidden filter form
        /// again for a reload.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            _frmSearch.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Runs cmd again with its current parameter values and rebuilds the single field layout
        /// from vbrowse against the fresh table.
        /// </summary>
        static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            var dtTemp = SysObj.ExcuteReader(cmd);
            var myTable = dtTemp.Tables[0];
            dtTemp.Tables.Remove(myTable);

            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
            var myFieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, vbrowse, myTable);
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(myFieldLayout);

            oBrowse.frmBrw.oBrowse.DataSource = myTable.DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }


        /// <summary>
        /// Picks one dynamicreport template for COVVTH2.exe and the current language. Rows linked
        /// to the current user in dmbcuser come first, then rows with [default] set. The template's
        /// mau column decides the result: 1 gives false, 0 and any other number give true. An empty
        /// result or a non-numeric mau throws.
        /// </summary>
        public static bool Ktra_mau()
        {
           
            bool f = true;
            string s_app = M_LAN;
            string user = SysObj.UserInfo.Rows[0]["user_name"].ToString();
            string aa = "select TOP 1 a.*\r\nfrom dynamicreport a\r\n\tLEFT JOIN dmbcuser b\r\n\t\tON a.[procedure] = b.ma_file\r\n\t\t\tAND a.id = b.id\r\n\t\t\tAND b.user_name LIKE @user_name where a.[procedure] LIKE '"
            + "COVVTH2.exe" + "' AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";
            SqlCommand ps = new SqlCommand(aa);
            ps.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = user;
            ps.Parameters.Add("@lan", SqlDbType.NVarChar).Value = s_app;
            DataTable d_dt = SysObj.ExcuteReader(ps).Tables[0];
            ps = new SqlCommand("select * from dynamicreport where id=@id");
            ps.Parameters.AddWithValue("@id", d_dt.Rows[0]["id"]);
            DataTable mau;
            mau = SysObj.ExcuteReader(ps).Tables[0];

            string ten_chi_tiet = mau.Rows[0]["ten_dstruong"].ToString();
            int k_mau = int.Parse(mau.Rows[0]["mau"].ToString());
            if (k_mau == 1) return false;
            else if (k_mau == 0) return true;
            else return f;

        }


        /// <summary>
        /// Stores the second '|' segment of a browse2 column in string_browse_F5_nt. Replacing "1"
        /// with "2" turns Vbrowse1 into Vbrowse2, so the column read always ends in 2.
        /// </summary>
        public static void start_stringbr(int KindReport)
        {
            string b = "V".Equals(M_LAN)
                                ? KindReport == 0 ? "Vbrowse1" : "Vbrowse2"
                                : KindReport == 0 ? "Ebrowse1" : "Ebrowse2";
            string b1 = b;
            b1 = b1.Replace("1", "2");
            String[] start_string = CommandInfo[b1].ToString().Split('|');
            string_browse_F5_nt = start_string[1];
        }

        private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F5 with no modifier keys opens the detail grid directly through oBrowse_F5.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                oBrowse_F5(null, null);
            }
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            // Does nothing without a selected row, because the detail filter is built from its
            // values.
            if (oBrowse.ActiveRecord == null) return;

            try
            {
                string filter = cmd.Parameters["@Advance"].Value.ToString();
                string filter_1 = cmd.Parameters["@InGroup"].Value.ToString();
                string[] filter_2;
                filter_2 = filter_1.Split(',');
                DataRowView r = oBrowse.ActiveRecord.DataItem as DataRowView;

                // Each InGroup field adds an equality-style LIKE on the active row's value, with
                // single quotes doubled. For example, field ma_vt with value A'1 appends " AND
                // ma_vt LIKE 'A''1'".
                foreach (string s1 in filter_2)
                {
                    filter += " AND " + s1 + " LIKE '" + r[s1.Trim()].ToString().Trim().Replace("'", "''") + "'";
                }

                string db_proc2 = CommandInfo["store_proc"].ToString();
                string[] a = db_proc2.Split('|');
                SqlCommand ps = new SqlCommand();
                // Runs the procedure named by the second '|' segment of store_proc, with the main
                // command's dates and the extended filter.
                ps.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @advance";
                ps.Parameters.Add("@store", SqlDbType.VarChar).Value = a[1];
                ps.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = cmd.Parameters["@ngay_ct1"].Value;
                ps.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = cmd.Parameters["@ngay_ct2"].Value;
                ps.Parameters.Add("@advance", SqlDbType.NVarChar).Value = filter;

                var dsReport2 = SysObj.ExcuteReader(ps);

                string fn;
                if (M_LAN.Equals("V")) fn = CommandInfo["VBrowse1"].ToString().Split('|')[1].Trim();
                else fn = CommandInfo["EBrowse1"].ToString().Split('|')[1].Trim();
                FormBrowse fnf = new FormBrowse();
                start_stringbr(KindStyleReport);
                // A Ktra_mau result of false uses the browse2 layout from start_stringbr. A result
                // of true uses the second segment of VBrowse1 or EBrowse1.
                if (!Ktra_mau())
                {
                    fnf = new FormBrowse(SysObj, dsReport2.Tables[0].DefaultView, string_browse_F5_nt);
                }
                else
                {
                    fnf = new FormBrowse(SysObj, dsReport2.Tables[0].DefaultView, fn);
                }
                fnf.frmBrw.EscToClose = true;
                fnf.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                fnf.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? "Chi tiet p.sinh" : "Details arising");
                fnf.frmBrw.LanguageID = "COVVTH2_2";
                fnf.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // GetListIndex gives the selected item positions as a comma-separated list. If
            // position 0 is selected, only item 0's value goes into inGroup and outGroup stays
            // empty. Otherwise each item from position 1 goes to inGroup or outGroup, for example
            // selections "1,3" over three items give inGroup "v1,v3" and outGroup "v2".
            string cbi = _frmSearch.txtNhom.GetListIndex();
            string[] arr = cbi.Split(',');
            string outGroup = "";
            string inGroup = "";
            if (arr.Contains("0"))
            {
                inGroup = ((_frmSearch.txtNhom.Items[0] as ExComboBoxDataItem).Value).ToString();
            }
            else
            {
                for (int i = 1; i < _frmSearch.txtNhom.Items.Count; i++)
                {
                    if (arr.Contains(i + ""))
                    {
                        inGroup += (_frmSearch.txtNhom.Items[i] as ExComboBoxDataItem).Value + ",";
                    }
                    else
                    {
                        outGroup += (_frmSearch.txtNhom.Items[i] as ExComboBoxDataItem).Value + ",";
                    }
                }
                // Drops the trailing comma left by the loop.
                if (!string.IsNullOrEmpty(inGroup)) inGroup = inGroup.Substring(0, inGroup.Length - 1);
                if (!string.IsNullOrEmpty(outGroup)) outGroup = outGroup.Substring(0, outGroup.Length - 1);
            }

            // Reloads the existing grid in place rather than opening a new one.
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, outGroup, inGroup,
                _frmSearch.GetStringAdvance());
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
          
            DataSet dataSet = new DataSet();
            ReportManager report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // Copies the grid's data, as filtered on screen, into table tbDetail of the new
            // DataSet for the report preview. ResetFilter is called on the same table after the
            // preview.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dataSet, "tbDetail");
            report.Preview(dataSet);
            SysFunc.ResetFilter(ref dataSet, "tbDetail");
        }
    }
}
