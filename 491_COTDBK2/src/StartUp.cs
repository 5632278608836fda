/*
 * Runs a report the user filters in FrmLoc and then shows the stored procedure's rows in a
 * FormBrowse grid. Run loads the command row for the current menu ID and opens FrmLoc modally.
 * FrmLoc's OK calls CallGridVouchers: on the first load it builds the browse and shows it modally,
 * and on later loads it rebinds that same grid. Static fields carry the shared state between these
 * calls: the filter form, the browse, the command row, the report kind, and DataSourceReport,
 * which holds the "tbDetail" and "tbInfo" tables given to the report. Ctrl+L shows the hidden
 * filter form again for a new filter, Ctrl+R reloads with its current values, and F7 previews the
 * report.
 */
using SysLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmErrorLib;
using LorlaNor.SM.FormBrowse;
using SmReport;
using System.Diagnostics;

namespace COTDBK2
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Filled in Run from the system variable M_NGAY_KY1.
        /// </summary>
        public static DateTime M_ngay_ct0;

        /// <summary>
        /// Report data set shared with FrmLoc: CallGridVouchers stores "tbDetail" and FrmLoc stores
        /// "tbInfo" with the date range. A DataSet refuses a second table of the same name, so each
        /// is removed before it is added again.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        static FrmLoc _frmSearch;
        /// <summary>
        /// Set true only after the browse dialog returns; the Closing handler attached on Ctrl+L
        /// checks it so that the filter form really closes then, instead of hiding.
        /// </summary>
        private static bool browseClosed;
        static FormBrowse oBrowse;

        /// <summary>
        /// Becomes 1 or 2 on each CallGridVouchers call, choosing the browse1 or browse2 column
        /// layout; F7 also passes it to ReportManager. It stays -1 until the first load.
        /// </summary>
        static int KindStyleReport = -1;
        /// <summary>
        /// Command row for Menu_Id. It supplies the titles (bar, bar2), the procedure name
        /// (store_proc), the report file (rep_file) and the column layouts (Vbrowse1/2,
        /// Ebrowse1/2).
        /// </summary>
        static DataRow CommandInfo;
        static System.Data.SqlClient.SqlCommand cmd;
        public static string M_ma_nt0;

        //Phương thức Run sử dụng để thay thế Hàm Main hoặc Bổ sung cho các sự kiện Proccess_Exit
        public override void Run()
        {
            StartupBase.Namespace = "COTDBK2";

            try
            {
                // M_ma_nt0 is read before the null check, so the option is fetched even when no
                // command row exists.
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(3765, StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!");
                    // Inside a host process named ZalnoVel the application is left running; any
                    // other process shuts down.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        System.Windows.Application.Current.Shutdown();
                    return;
                }
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                _frmSearch = new FrmLoc();
                // Reset before the dialog so that the Closing handler hides the form for as long
                // as the browse is open.
                browseClosed = false;
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                if (M_LAN != "V")
                    _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                // Blocks for the whole session: OK in FrmLoc opens the browse modally, and when
                // the browse closes, CallGridVouchers closes this form, which lets this call
                // return.
                _frmSearch.ShowDialog();

                if(!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown();
                return;
            }
            catch (Exception ex)
            {
                // Errors are only logged; the application is not shut down on this path.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Hàm này dùng để gọi procedure đã có ở server.
        /// </summary>
        /// <param name="isFirstLoad"></param>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="filter"></param>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string filter, object nxt, string kieu_bc, bool KindReport)
        {
            // Runs the command's procedure and shows its first result table. isFirstLoad chooses
            // between creating the browse and rebinding the existing one, which must already
            // exist.
            try
            {
                DataTable dt, tbDetail;
                dt = tbDetail = null;

                string ma = "", ten = "", ten2 = "";
                // true maps to 1 and false to 2; e.g. FrmLoc sends false when cbMauBaoCao2 is "1",
                // which gives the browse2 layout.
                KindStyleReport = KindReport ? 1 : 2 ;

                string dtTableShow = GetTableShow(KindStyleReport);

                // kieu_bc "0" to "4" chooses the column names sent as @ma/@ten/@ten2 and adds a
                // lookup list to the "ma" column; e.g. "3" sends ma_bpht and turns "ma:100:h" into
                // "ma:dm=dmbpht:100:h". Any other value sends empty names and leaves the layout
                // unchanged.
                switch (kieu_bc)
                {
                    case "0":
                        ma = "ma_td";
                        ten = "ten_td";
                        ten2 = "ten_td2";
                        dtTableShow = dtTableShow.Replace("ma:100:h", "ma:dm=dmtd:100:h");
                        break;
                    case "1":
                        ma = "ma_td2";
                        ten = "ten_td_dmtd2";
                        ten2 = "ten_td2_dmtd2";
                        dtTableShow = dtTableShow.Replace("ma:100:h", "ma:dm=dmtd2:100:h");

                        break;
                    case "2":
                        ma = "ma_td3";
                        ten = "ten_td_dmtd3";
                        ten2 = "ten_td2_dmtd3";
                        dtTableShow = dtTableShow.Replace("ma:100:h", "ma:dm=dmtd3:100:h");
                        break;
                    case "3":
                        ma = "ma_bpht";
                        ten = "ten_bpht";
                        ten2 = "ten_bpht2";
                        dtTableShow = dtTableShow.Replace("ma:100:h", "ma:dm=dmbpht:100:h");
                        break;
                    case "4":
                        ma = "ma_bp";
                        ten = "ten_bp";
                        ten2 = "ten_bp2";
                        dtTableShow = dtTableShow.Replace("ma:100:h", "ma:dm=dmbp:100:h");
                        break;
                }
                cmd = new System.Data.SqlClient.SqlCommand();
                // Parameters are passed by position, so the procedure must take them in this
                // order.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"] +" @StartDate , @EndDate, @Condition, @nxt, @ma, @ten, @ten2";
                // A DateTime is sent as eight digits, year then month then day; an empty text
                // value sends an empty string.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                cmd.Parameters.Add("@nxt", SqlDbType.Int).Value = nxt;

                cmd.Parameters.Add("@ma", SqlDbType.VarChar).Value = ma;
                cmd.Parameters.Add("@ten", SqlDbType.VarChar).Value = ten;
                cmd.Parameters.Add("@ten2", SqlDbType.VarChar).Value = ten2;

                if (isFirstLoad) /*Lần đầu tiên*/
                {
                    DataSet dsLocal = JalroTra.Sql.ExcuteReader(cmd); //Hàm này trả về nhiều table, nếu procedure có nhiều table
                    dt = dsLocal.Tables[0];
                    // Taken out of its own DataSet, because a DataTable can belong to only one
                    // DataSet and this one is added to DataSourceReport further down.
                    dsLocal.Tables.Remove(dt);
                    dt.TableName = "tbDetail";
                    tbDetail = dt.Copy();

                    // On the first load the report receives a separate copy, while dt itself backs
                    // the grid.
                    DataSourceReport.Tables.Add(dt.DefaultView.ToTable());

                    oBrowse = new FormBrowse(StartupBase.SysObj, dt.DefaultView, dtTableShow);
                    // These handlers take effect only on the first load; later loads reuse the
                    // same browse and its handlers.
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    //bắt buộc phải khai báo nếu có dùng f5, ctrl_r, ctrl_l
                    //Ctrl_R
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    //Ctrl_L
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    //chức năng cho phép chọn bỏ chọn nhưng không cho sửa dữ liệu ngay trên gridForm
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    // The title follows the same bar/bar2 rule as the filter form in Run.
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    if (M_LAN != "V")
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                }
                else /*Lần thứ hai*/
                {
                    // Remove the previous detail table first, since its name must stay unique in
                    // the set.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");

                    DataSet dsLocal = JalroTra.Sql.ExcuteReader(cmd);
                    dt = dsLocal.Tables[0];
                    dsLocal.Tables.Remove(dt);
                    dt.TableName = "tbDetail";
                    tbDetail = dt.Copy();

                    // On reloads the same dt goes to both the report set and the grid.
                    DataSourceReport.Tables.Add(dt);

                    // The layout is rebuilt from dtTableShow, because the report kind or kieu_bc
                    // may have changed the columns since the last load.
                    oBrowse.DataGrid.FieldLayouts.Clear();

                    Infragistics.Windows.DataPresenter.FieldLayout pFieldLayout = SysFunc.CreateFieldLayout(StartupBase.SysObj, (oBrowse.DataGrid as BasicGridView), dtTableShow, dt);
                    oBrowse.DataGrid.FieldLayouts.Add(pFieldLayout);
                    LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, (oBrowse.DataGrid as BasicGridView), dtTableShow);

                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    // Old summary definitions are cleared before UpdateSumaryFields so that totals
                    // follow the new layout.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }


                //Hien thi sau lan dau tien
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "COTDBK2_0";
                    // Modal: the code below runs only after the user leaves the browse.
                    // browseClosed then lets the filter form close for real, and that ends Run's
                    // ShowDialog.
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

        //Hàm hiển thị được gọi khi nhấn ctrl + l
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // With isFirstLoad false, the next OK rebinds the open grid instead of creating a
            // second browse.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.txtKieuBc.Focus();
            // While the browse is open, closing the filter form only hides it, so it can be shown
            // again later.
            _frmSearch.Closing += (ss, ee) => {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden; 
            };
        }

        //Hàm được gọi khi nhấn ctrl + r
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Uses the same "1" means layout-2 rule as FrmLoc's OK.
            bool KindReport = true;
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                KindReport = false;

            // Reloads from the hidden form's current values without going through FrmLoc's date
            // checks or rebuilding tbInfo.
            CallGridVouchers(false,
                                _frmSearch.TxtStartDateTime.Value,
                                _frmSearch.TxtEndDateTime.Value,
                                _frmSearch.GetFilter(),
                                _frmSearch.cbNoCo.Value,
                                _frmSearch.txtKieuBc.Value.ToString(),
                                KindReport);
        }

        //Hàm này bắt phím F7
        static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report kind comes from the most recent load, so the report matches the layout on
            // screen.
            ReportManager m_RpMan = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport); //Chú ý tên file RDLC và tên file Stimul cần trùng nhau
            // Preview sits between DSCopyWithFilter on the browse grid and ResetFilter, which both
            // act on tbDetail, so the report is built from what the copy placed there.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            m_RpMan.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        //Hàm này để đưa vào cho grid biết dữ liệu đầu ra (table detail), nếu có nhiều thì tách ra.
        public static string GetTableShow(int KindReport)
        {
            // Returns the column layout text used by FormBrowse and CreateFieldLayout. Language
            // "V" (any case) picks the V columns and any other language picks the E columns; e.g.
            // ("v", 2) returns Vbrowse2. A KindReport other than 1 or 2 returns an empty string.
            string returnString = string.Empty;

            string _language = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (_language)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            returnString = CommandInfo["Vbrowse1"].ToString(); break;
                        case 2:
                            returnString = CommandInfo["Vbrowse2"].ToString(); break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            returnString = CommandInfo["Ebrowse1"].ToString(); break;
                        case 2:
                            returnString = CommandInfo["Ebrowse2"].ToString(); break;
                    }
                    break;
            }
            return returnString;
        }
    }
}
