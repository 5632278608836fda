/*
 * Reads the menu's command row and options, opens a filter form, runs a stored procedure to fill a
 * report DataSet, and shows its detail table in a browse grid. Keys on the grid trigger XML export
 * (F4), print preview (F7), a reload (Ctrl+R) and reopening the filter form (Ctrl+L). All state
 * lives in static fields shared by these handlers, including one reused SqlCommand. Run must run
 * first so that commandInfo and ListParameter are set. A first CallGridReport call with
 * isFirstLoad true must come before any reload, because it creates oBrowse and builds tbMaSoThue.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;

using DalnoLio;

using SmLib4;

using SmErrorLib;
using SmReport4;
using System.Data.Common;

namespace TNCNTK1_TT80_2
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Replaced by a new DataSet on every load; F7 previews whatever it holds at that moment.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static SmLib4.SM.FormBrowse.FormBrowse oBrowse;
        public static string M_VERSION_HTKK = "";
        public static string tableList = "ctcn30";
        /// <summary>
        /// One command reused across loads: the first load sets its text, type and parameters, and
        /// reloads clear and re-add only the parameters.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static DataTable tbInfo = new DataTable();

        public static FrmLoc _frmLoc;
        /// <summary>
        /// Read by the Closing handler added in oBrowse_CTRL_L. While false, closing the filter
        /// form only hides it; it turns true after the browse dialog returns, so _frmLoc.Close
        /// really closes.
        /// </summary>
        private static bool browseClosed;
        public static DataRow commandInfo;

        #region Khai bao bien
        public static DataTable tbDetail;
        /// <summary>
        /// Built once on the first load with one char column per tax-code character, then reused as
        /// copies on reloads.
        /// </summary>
        public static DataTable tbMaSoThue = new DataTable();
        /// <summary>
        /// Stays -1 until the first load, which sets it to 1 or 2; fieldShow uses it to pick the
        /// browse column list.
        /// </summary>
        public static int kindStyleReport = -1;
        /// <summary>
        /// Written into tbInfo's bosunglan column as text.
        /// </summary>
        public static int nLanbosung = 0;
        /// <summary>
        /// Filled from parameter split on ';'. CallGridReport reads entries 0 to 3 and parses
        /// entries 2 and 3 as int, so parameter needs at least four entries and numbers in the last
        /// two.
        /// </summary>
        public static string[] ListParameter;
        public static DateTime tungay;
        public static DateTime denngay;
        public static DateTime g_ngay1;
        public static DateTime g_ngay2;
        public static string parameter = "";
        public static string rep_file = "";
        public static string Title = "";
        public static string K_XML = "";
        #endregion

        /// <summary>
        /// Loads options and the command row for Menu_Id, then shows the filter form modally. The
        /// process ends through Environment.Exit after that form closes, after an error is logged,
        /// or at once if no command row is found.
        /// </summary>
        public override void Run()
        {
            Namespace = "TNCNTK1_TT80_2";
            try
            {
                // The option value is cast directly to string, so it must already be a string or
                // null.
                M_VERSION_HTKK = (string)(object)SysObj.GetOption("M_VER_HTKK_NEW");
                K_XML = SysObj.GetOption("K_XML").ToString();

                // The columns are added here and nowhere else, which relies on Run executing once
                // per process.
                tbInfo.TableName = "tbInfo";
                tbInfo.Columns.Add("Nam");
                tbInfo.Columns.Add("TuKy");
                tbInfo.Columns.Add("DenKy");
                tbInfo.Columns.Add("bosunglan");

                commandInfo = SysFunc.GetCommandInfo(Menu_Id);
                if (commandInfo != null)
                {
                    Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    parameter = commandInfo["parameter"].ToString().Trim();
                    rep_file = commandInfo["rep_file"].ToString().Trim();
                    ListParameter = parameter.Split(';');
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    _frmLoc.Title = Title;
                    // Blocks until the filter form closes; the exit below follows that.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            Environment.Exit(0);
        }
        /// <summary>
        /// Puts the filter into tbInfo's single row, runs the procedure and binds the detail table.
        /// The first load builds the browse and blocks in its dialog. Later loads rebind the
        /// existing grid and return at once.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, int nam, int tu_thang, int den_thang, DateTime ngay1, DateTime ngay2, string ma_ns, string ma_bpns, string ma_dvcs, bool kindReport)
        {
            tbInfo.Rows.Clear();
            tbInfo.Rows.Add(nam, tu_thang, den_thang, nLanbosung.ToString());
            // Kept so that Ctrl+R can rerun with the same date range, since it reads only the
            // other fields from the filter form.
            g_ngay1 = ngay1;
            g_ngay2 = ngay2;
            //Lấy filter: nam, tu_thang, den_thang
            if (isFirstLoad)
            {
                cmd.CommandText = commandInfo["store_proc"].ToString();
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@ma_tn", SqlDbType.VarChar).Value = ListParameter[0];
                cmd.Parameters.Add("@thue_suatTP", SqlDbType.VarChar).Value = ListParameter[1];
                cmd.Parameters.Add("@hdld_ck", SqlDbType.Int).Value = int.Parse(ListParameter[2]);
                cmd.Parameters.Add("@total_ck", SqlDbType.Int).Value = int.Parse(ListParameter[3]);
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = ngay1;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = ngay2;
                cmd.Parameters.Add("@ma_ns", SqlDbType.VarChar).Value = ma_ns;
                cmd.Parameters.Add("@ma_bpns", SqlDbType.VarChar).Value = ma_bpns;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                // The result must hold at least two tables, or three for the menu id tested below.
                dsReport = Sql.ExcuteReader(cmd);

                //Ten table cho Tong hop
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                // For this one menu id, detail rows come from the third result table instead of
                // the second.
                if (Menu_Id != "60.04.13")
                {
                    tbDetail = dsReport.Tables[1];
                    dsReport.Tables[1].TableName = "tbDetail";
                }
                else
                {
                    tbDetail = dsReport.Tables[2];
                    dsReport.Tables[2].TableName = "tbDetail";
                }
                tbDetail.TableName = "tbDetail";
                // A copy is added because a DataTable can belong to only one DataSet; adding
                // tbInfo itself would fail on the next load, when tbInfo would still be owned by
                // the old DataSet.
                dsReport.Tables.Add(tbInfo.Copy());

                String ma_tns;
                ma_tns = SysObj.GetOption("M_MA_THUE").ToString();
                //Xóa dấu gạch ngang
                ma_tns = ma_tns.Replace("-", "");
                //Xóa khoảng trắng
                ma_tns = ma_tns.Replace(" ", "");
                tbMaSoThue.TableName = "masothue";
                // For example, "12-34 5" becomes "12345", giving columns So0 to So4 and one row
                // holding '1','2','3','4','5'.
                String[] ma_tntc = new string[ma_tns.Length];
                for (int i = 0; i < ma_tns.Length; i++)
                {
                    tbMaSoThue.Columns.Add("So" + i, typeof(char));
                    ma_tntc[i] = ma_tns[i].ToString();
                }
                tbMaSoThue.Rows.Add(ma_tntc);
                // The table itself goes into this first DataSet, which is why reloads add copies.
                dsReport.Tables.Add(tbMaSoThue);

                kindStyleReport = kindReport ? 1 : 2;

                oBrowse = new SmLib4.SM.FormBrowse.FormBrowse(tbDetail.DefaultView, fieldShow(kindStyleReport, 0));
                //Nạp sự kiện cho F4, F7
                oBrowse.F4 += new SmLib4.SM.FormBrowse.FormBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.F7 += new SmLib4.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new SmLib4.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // Ctrl+L is wired through the Ctrl+R delegate type with its own handler.
                oBrowse.CTRL_L += new SmLib4.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                dynamic tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                if (tbReport != null)
                {
                    ToolBar tbReport1 = tbReport as ToolBar;

                    ToolBarButton btnExp = new ToolBarButton();
                    btnExp.BorderBrush = Brushes.Transparent;
                    btnExp.Name = "btnF4";
                    btnExp.Text = "Xuất XML";
                    btnExp.ToolTip = "F4";
                    btnExp.ImagePath = "Images\\AddNew.png";
                    btnExp.Click += new RoutedEventHandler(exportXml_Click);
                    // Inserting at index 2 shifts the former items 2 and 3 to positions 3 and 4,
                    // which are then collapsed. The new button thus takes their place, assuming
                    // those positions hold ToolBarButton items.
                    tbReport1.Items.Insert(2, btnExp);
                    (tbReport1.Items[3] as ToolBarButton).Visibility = Visibility.Collapsed;
                    (tbReport1.Items[4] as ToolBarButton).Visibility = Visibility.Collapsed;
                }

                //Hiện thị dòng title là tên menu chọn
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
            }
            else
            {
                // Without this, the parameters from the previous load would be added a second
                // time; CommandText and CommandType remain from the first load.
                cmd.Parameters.Clear();

                cmd.Parameters.Add("@ma_tn", SqlDbType.VarChar).Value = ListParameter[0];
                cmd.Parameters.Add("@thue_suatTP", SqlDbType.VarChar).Value = ListParameter[1];
                cmd.Parameters.Add("@hdld_ck", SqlDbType.Int).Value = int.Parse(ListParameter[2]);
                cmd.Parameters.Add("@total_ck", SqlDbType.Int).Value = int.Parse(ListParameter[3]);
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = ngay1;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = ngay2;
                cmd.Parameters.Add("@ma_ns", SqlDbType.VarChar).Value = ma_ns;
                cmd.Parameters.Add("@ma_bpns", SqlDbType.VarChar).Value = ma_bpns;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;

                dsReport = Sql.ExcuteReader(cmd);

                //Ten table cho Tong hop
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                if (Menu_Id != "60.04.13")
                {
                    tbDetail = dsReport.Tables[1];
                    dsReport.Tables[1].TableName = "tbDetail";
                }
                else
                {
                    tbDetail = dsReport.Tables[2];
                    dsReport.Tables[2].TableName = "tbDetail";
                }

                dsReport.Tables.Add(tbInfo.Copy());
                dsReport.Tables.Add(tbMaSoThue.Copy());

                string fld = fieldShow(kindStyleReport, 0);

                // The grid is rebound to a new DataTable, so its field layout and sum fields are
                // rebuilt from the column list.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fl = SysFunc.CreateFieldLayout(oBrowse.DataGrid as BasicGridView, fld, tbDetail);
                oBrowse.DataGrid.FieldLayouts.Add(fl);
                SysFunc.CreateSumFieldList(oBrowse.DataGrid as BasicGridView, fld);

                oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
                oBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Clear();

                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            //Tự set màu
            oBrowse.SetRowColorByTag("ftag", "0");

            // Only the first load blocks here. browseClosed is set before _frmLoc.Close so the
            // Closing handler lets the form actually close and Run can exit.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "TNCNBK05_TT12_1";
                oBrowse.ShowDialog();
                browseClosed = true;
                _frmLoc.Close();
            }
        }
        /// <summary>
        /// Shows the hidden filter form again in reload mode. Focus is queued at Background
        /// priority, so it runs after the window has become visible. The Closing handler turns a
        /// close into a hide while the browse is still open.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;

            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.txtNam.Focus();
            }), DispatcherPriority.Background);

            _frmLoc.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            });
        }
        /// <summary>
        /// Returns 0 for null or text that does not parse as a decimal; otherwise returns the
        /// parsed value.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal number = new decimal();
            if (value != null)
                decimal.TryParse(value.ToString(), out number);
            return number;
        }

        /// <summary>
        /// The toolbar button added in CallGridReport runs the same handler as F4.
        /// </summary>
        public static void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Opens the export window modally with the menu title in the current language.
        /// </summary>
        public static void oBrowse_F4(object sender, EventArgs e)
        {

            Glthuetk1nAF4 wdXmlThue = new Glthuetk1nAF4();
            if (DalnoLio.StartupBase.M_LAN == "V")
                wdXmlThue.Title = SysFunc.Cat_Dau(commandInfo["Bar"].ToString().Trim());
            else
                wdXmlThue.Title = SysFunc.Cat_Dau(commandInfo["Bar2"].ToString().Trim());
            wdXmlThue.ShowDialog();
        }

        /// <summary>
        /// Copies the grid's rows into dsReport's tbDetail and previews the report file. Except for
        /// the special menu, only rows with ftag = 1 are shown. Afterwards the view filter is reset
        /// ("1 = 1" matches every row) so the grid is not left filtered.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rm = new ReportManager(commandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            if (Menu_Id != "60.04.13")
            {
                dsReport.Tables["tbDetail"].DefaultView.RowFilter = "ftag = 1";
            }
            rm.Preview(dsReport);
            dsReport.Tables["tbDetail"].DefaultView.RowFilter = "1 = 1";
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        /// <summary>
        /// Reloads from the filter form's current fields with the stored dates. Empty or
        /// non-numeric year or period text makes int.Parse throw here.
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindReport = true;
            // The value's text must be "True" or "False" in any letter case, or bool.Parse throws.
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                kindReport = false;
            }
            
            CallGridReport(false, int.Parse(_frmLoc.txtNam.Text.Trim()), int.Parse(_frmLoc.txtTuKy.Text.Trim()), int.Parse(_frmLoc.txtDenKy.Text.Trim()), g_ngay1, g_ngay2, _frmLoc.txtMa_ns.Text.Trim(),_frmLoc.txtMa_bpns.Text.Trim(),_frmLoc.txtMaDVCS.Text.Trim(), kindReport);
        }
        /// <summary>
        /// Returns the column list for the browse from commandInfo, chosen by language and report
        /// kind. A kind other than 1 or 2 returns an empty string.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string fld = string.Empty;
            // Reads the language option, upper-cased, so "v" and "V" both select the Vietnamese
            // lists. Any other value selects the English lists.
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            fld = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 2:
                            fld = commandInfo["Vbrowse2"].ToString();
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 1:
                            fld = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 2:
                            fld = commandInfo["Ebrowse2"].ToString();
                            break;
                        default:
                            break;
                    }
                    break;
            }
            return fld;
        }


    }
}
