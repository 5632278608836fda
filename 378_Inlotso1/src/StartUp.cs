/*
 * Drives a stock-card report. Run looks up the menu's command row and opens the FrmLoc search
 * dialog. The dialog is expected to call CallGridVouchers with its criteria. That method runs the
 * command's stored procedure, fills or refreshes one shared FormBrowse grid, and adds summary rows
 * for opening, receipts, issues and closing. The static fields hold the command row, the grid, the
 * search form and the report DataSet, so the key handlers can reuse them. Ctrl+L reopens the
 * search form, Ctrl+R reloads with its current values, and F7 previews a report from the same
 * data.
 */
using System.Windows;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using LorlaNor;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using SmReport;
using BasicGridView = JalroTra.BasicGridView;

namespace Inlotso1
{
    /// <summary>
    /// All state is static, so one report session exists per process, and the handlers below reach
    /// the same objects CallGridVouchers set up.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the grid rows as "Table" and the procedure's second result as "Table1". The F7
        /// report preview reads from this same object.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        private static FrmLoc _frmSearch;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// The menu's command row, loaded once in Run. The stored procedure, titles, layout names
        /// and report file are all read from its columns.
        /// </summary>
        private static DataRow CommandInfo;
        /// <summary>
        /// Stays -1 until CallGridVouchers first stores the caller's kind. Ctrl+R and F7 then reuse
        /// that stored value.
        /// </summary>
        private static int KindStyleReport = -1;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static string Ma_ct = "";
        private static SqlCommand cmd;
        public override void Run()
        {
            /// Create a pointer namespace to access localization database
            StartupBase.Namespace = "Inlotso1";

            try
            {
                // If the command row is missing, no dialog is shown and the process simply exits
                // below.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                if (CommandInfo != null)
                {
                    Ma_ct = CommandInfo["parameter"].ToString();
                    _frmSearch = new FrmLoc();
                    // Language "V" takes the title from column "bar", and any other language takes
                    // it from "bar2".
                    _frmSearch.Title = M_LAN.Equals("V")
                        ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString())
                        : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    // Blocks until the search form closes. Any grid shown from it through
                    // CallGridVouchers runs inside this call.
                    _frmSearch.ShowDialog();
                }
            }
            catch (Exception er)
            {
                ErrorLog.CatchMessage(er);
            }
            // Runs after the dialog closes or an error is logged, so the process always ends here.
            System.Environment.Exit(0);
        }


        /// <summary>
        /// The first load builds the grid and blocks on it. Later calls, from Ctrl+R, rebuild the
        /// layout and data of the same grid in place. Both paths then append the same four summary
        /// rows, filled from row 0 of the procedure's second result set.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, string ma_kho, string ten_kho, string ma_vt,
        string ten_vt, string ma_lot, object StartDate, object EndDate, string filter, int KindReport)
        {
            try
            {
                KindStyleReport = KindReport;
                string t = GetTableShow(KindStyleReport);
                DataTable data;
                DataTable info;
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // The procedure name is concatenated from the command row, and the dates and
                    // filter travel as parameters.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate , @EndDate , @Condition";
                    // An empty date value becomes an empty string. Any other value must unbox to
                    // DateTime and is sent as yyyyMMdd, so 5 March 2024 is sent as "20240305".
                    cmd.Parameters.Add("@StartDate", SqlDbType.Char, 16).Value = string.IsNullOrEmpty(StartDate.ToString())
                        ? ""
                        : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.Char, 8).Value = string.IsNullOrEmpty(EndDate.ToString())
                        ? ""
                        : (String.Format("{0:yyyyMMdd}", (DateTime)EndDate));
                    cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = filter;
                    cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;
                    DataSet ds = SysObj.ExcuteReader(cmd);
                    // Tables are copied and renamed so the report and the grid see the fixed names
                    // "Table" and "Table1".
                    data = ds.Tables[0].Copy(); data.TableName = "Table";
                    info = ds.Tables[1].Copy(); info.TableName = "Table1";
                    DataSourceReport.Tables.Add(data);
                    DataSourceReport.Tables.Add(info);
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, data.DefaultView, t);
                    // Subscribed only on the first load, because the same oBrowse is reused by
                    // every later reload.
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = M_LAN.Equals("V")
                        ? SysFunc.Cat_Dau("Thẻ kho" + (!string.IsNullOrEmpty(ma_kho) ? ": Kho - " + ma_kho : "") + ", " +
                                          "Vat tu" + " - " + ma_vt)
                        : SysFunc.Cat_Dau("Stock card" + (!string.IsNullOrEmpty(ma_kho) ? ": Stock - " + ma_kho : "") +
                                          ", " + "Material" + " - " + ma_vt);
                }
                else
                {
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate , @EndDate , @Condition";
                    cmd.Parameters.Add("@StartDate", SqlDbType.Char, 16).Value = string.IsNullOrEmpty(StartDate.ToString())
                        ? ""
                        : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.Char, 8).Value = string.IsNullOrEmpty(EndDate.ToString())
                        ? ""
                        : (String.Format("{0:yyyyMMdd}", (DateTime)EndDate));
                    cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = filter;
                    cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;
                    DataSet ds = SysObj.ExcuteReader(cmd);

                    // Only the "tbInfo" table carries over from the previous report DataSet.
                    // Everything else is replaced by the freshly loaded tables.
                    DataTable hea = DataSourceReport.Tables["tbInfo"];
                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(hea.Copy());
                    data = ds.Tables[0].Copy(); data.TableName = "Table";
                    info = ds.Tables[1].Copy(); info.TableName = "Table1";

                    // The old layout is cleared and a new one is built from the current layout
                    // name and data. This happens before the data source is swapped, so the
                    // columns match the new rows.
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    var fieldLayout = SysFunc.CreateFieldLayout(SysObj,
                                      oBrowse.frmBrw.oBrowse as BasicGridView, t, data);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fieldLayout);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, t);

                    oBrowse.frmBrw.oBrowse.DataSource = data.DefaultView;
                    DataSourceReport.Tables.Add(data);
                    DataSourceReport.Tables.Add(info);
                    oBrowse.SetActiveRecord();
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? CommandInfo["title"] : CommandInfo["title2"])
                                          + (!string.IsNullOrEmpty(ma_kho) ? (M_LAN.Equals("V") ? ": Kho - " : ": Stock - ") + ma_kho : "") + ", " +
                                          (M_LAN.Equals("V") ? "Vat tu" : "Material") + " - " + ma_vt);
                }
                // Each label row shows its caption in the name column, then the amount columns are
                // filled. Opening stock comes first.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    SourceFieldName = M_LAN.Equals("V") ? "ten_kh" : "ten_kh2",
                    StringFormat = M_LAN.Equals("V") ? "Tồn đầu kỳ:" : "Opening stock:",
                    Calculator = new ValueSummaryCalculator()
                });
                // A signed opening balance is split between the two columns. A value of 12 shows
                // 12 under receipts and blank under issues. A value of -5 shows blank under
                // receipts and 5 under issues.
                if ((ToDec(info.Rows[0]["tondk"]) >= 0))
                {
                    oBrowse.AddValueSummary(new[] { "sl_nhap" }, new[] { info.Rows[0]["tondk"].ToString() });
                    oBrowse.AddValueSummary(new[] { "sl_xuat" }, new[] { " " });
                }
                else
                {
                    oBrowse.AddValueSummary(new[] { "sl_nhap" }, new[] { " " });
                    oBrowse.AddValueSummary(new[] { "sl_xuat" }, new[] { (-ToDec(info.Rows[0]["tondk"])).ToString() });
                }
                if ((ToDec(info.Rows[0]["dudk"]) >= 0))
                {
                    oBrowse.AddValueSummary(new[] { "tien_nhap" }, new[] { info.Rows[0]["dudk"].ToString() });
                    oBrowse.AddValueSummary(new[] { "tien_xuat" }, new[] { " " });
                }
                else
                {
                    oBrowse.AddValueSummary(new[] { "tien_nhap" }, new[] { " " });
                    oBrowse.AddValueSummary(new[] { "tien_xuat" }, new[] { (-ToDec(info.Rows[0]["dudk"])).ToString() });
                }
                if ((ToDec(info.Rows[0]["du_ntdk"]) >= 0))
                {
                    oBrowse.AddValueSummary(new[] { "tien_nt_n" }, new[] { info.Rows[0]["du_ntdk"].ToString() });
                    oBrowse.AddValueSummary(new[] { "tien_nt_x" }, new[] { " " });
                }
                else
                {
                    oBrowse.AddValueSummary(new[] { "tien_nt_n" }, new[] { " " });
                    oBrowse.AddValueSummary(new[] { "tien_nt_x" }, new[] { (-ToDec(info.Rows[0]["du_ntdk"])).ToString() });
                }
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    SourceFieldName = M_LAN.Equals("V") ? "ten_kh" : "ten_kh2",
                    StringFormat = M_LAN.Equals("V") ? "Nhập trong kỳ:" : "Receipt in period:",
                    Calculator = new ValueSummaryCalculator()
                });
                // Receipt totals are summed over the grid rows. Their number formats come from the
                // options M_IP_SL, M_IP_TIEN_NT and M_IP_TIEN.
                oBrowse.AddTotalSummary(new[] { "sl_nhap" }, "{0:" + (SysObj.GetOption("M_IP_SL")) + "}",
                   SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new[] { "tien_nt_n" }, "{0:" + (SysObj.GetOption("M_IP_TIEN_NT")) + "}",
                    SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new[] { "tien_nhap" }, "{0:" + (SysObj.GetOption("M_IP_TIEN")) + "}",
                    SummaryCalculator.Sum);
                // Issue columns are blanked on the receipt row.
                oBrowse.AddValueSummary(new[] { "sl_xuat", "tien_xuat", "tien_nt_x" }, new[] { " " });
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    SourceFieldName = M_LAN.Equals("V") ? "ten_kh" : "ten_kh2",
                    StringFormat = M_LAN.Equals("V") ? "Xuất trong kỳ:" : "Issue in period:",
                    Calculator = new ValueSummaryCalculator()
                });
                oBrowse.AddTotalSummary(new[] { "sl_xuat" }, "{0:" + (SysObj.GetOption("M_IP_SL")) + "}",
                   SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new[] { "tien_nt_x" }, "{0:" + (SysObj.GetOption("M_IP_TIEN_NT")) + "}",
                   SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new[] { "tien_xuat" }, "{0:" + (SysObj.GetOption("M_IP_TIEN")) + "}",
                    SummaryCalculator.Sum);
                // Receipt columns are blanked on the issue row, which mirrors the receipt row.
                oBrowse.AddValueSummary(new[] { "sl_nhap", "tien_nhap", "tien_nt_n" }, new[] { " " });
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    SourceFieldName = M_LAN.Equals("V") ? "ten_kh" : "ten_kh2",
                    StringFormat = M_LAN.Equals("V") ? "Tồn cuối kỳ:" : "Closing stock:",
                    Calculator = new ValueSummaryCalculator()
                });
                // For closing stock, each column is written only when its sign applies. Unlike the
                // opening row, no blank is added to the opposite column.
                if ((ToDec(info.Rows[0]["tonck"]) >= 0))
                {
                    oBrowse.AddValueSummary(new[] { "sl_nhap" }, new[] { info.Rows[0]["tonck"].ToString() });
                }
                if ((ToDec(info.Rows[0]["tonck"]) < 0))
                {
                    oBrowse.AddValueSummary(new[] { "sl_xuat" }, new[] { (-ToDec(info.Rows[0]["tonck"])).ToString() });
                }
                if (ToDec(info.Rows[0]["duck"]) >= 0)
                {
                    oBrowse.AddValueSummary(new[] { "tien_nhap" }, new[] { info.Rows[0]["duck"].ToString() });
                }
                if (ToDec(info.Rows[0]["du_ntck"]) >= 0)
                {
                    oBrowse.AddValueSummary(new[] { "tien_nt_n" }, new[] { info.Rows[0]["du_ntck"].ToString() });
                }
                if (ToDec(info.Rows[0]["duck"]) < 0)
                {
                    oBrowse.AddValueSummary(new[] { "tien_xuat" }, new[] { (-ToDec(info.Rows[0]["duck"])).ToString() });
                }
                if (ToDec(info.Rows[0]["du_ntck"]) < 0)
                {
                    oBrowse.AddValueSummary(new[] { "tien_nt_x" }, new[] { (-ToDec(info.Rows[0]["du_ntck"])).ToString() });
                }

                // On the first load the grid is shown modally. The search form is closed only
                // after the user leaves the grid.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Inlotso1_brw";
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
            }
            catch (Exception er)
            {
                ErrorLog.CatchMessage(er);
            }
        }


        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Reuses the search form in reload mode rather than creating a new one.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            // Background priority delays the focus call until the form has become visible and been
            // laid out.
            _frmSearch.Dispatcher.BeginInvoke(
                new Action(() => { _frmSearch.TxtStartDateTime.Focus(); }),
                System.Windows.Threading.DispatcherPriority.Background, null);
            // Closing is cancelled and the form is hidden instead, so it can be shown again by the
            // next Ctrl+L.
            _frmSearch.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Null and DBNull count as 0. Any other value is unboxed directly, so it must already be a
        /// boxed decimal or the cast throws.
        /// </summary>
        private static decimal ToDec(object value)
        {
            return value == null || value is DBNull ? 0 : (decimal)value;
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Passes the search form's current values and the stored report kind, so a reload
            // matches the last chosen report type.
            string filter = _frmSearch.GetFilter();
            CallGridVouchers(false, _frmSearch.txtKho.Text, _frmSearch.lblTenKho.Text, _frmSearch.txtVatTu.Text,
            _frmSearch.lblTenVT.Text, _frmSearch.txtma_lot.Text, _frmSearch.TxtStartDateTime.Value,
            _frmSearch.TxtEndDateTime.Value, filter, KindStyleReport);
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file comes from the command row, and the report kind is the one last used
            // to load the grid.
            var rm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // The grid's current filter is copied into "Table" for the preview. Afterwards it is
            // reset so the shared DataSet is left unfiltered for the next load.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "Table");
            rm.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "Table");
        }

        /// <summary>
        /// Picks the grid layout name from the command row by language and kind. "V" uses the
        /// Vbrowse columns and any other language uses the Ebrowse ones. Kind 0 maps to column 1
        /// and kind 1 to column 2. Any other kind returns an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string tbase = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0:
                            tbase = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            tbase = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            tbase = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            tbase = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return tbase;
        }

    }
}
