/*
 * Runs a report from a menu command and lets the user browse, rerun and print it. Run reads the
 * command row, sets the account defaults and shows the filter form modally. CallReport executes
 * the command's stored procedure and stores a header table and the two returned tables in the
 * shared dsPoth2kh. On the first call it opens a browse grid; on later calls it rebinds that grid.
 * Keys in the browse do the rest: CTRL_L shows the hidden filter form again, CTRL_R reruns with
 * its current values, F5 opens a detail grid for the selected ma_kh, and F7 previews the printed
 * report. The statics _Form, oBrowse, cmd and dsPoth2kh are shared by these handlers, so the
 * first-load call must come before any rerun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using SmReport;

namespace POTH2KH
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Command row read by Run, CallReport and GetTableShow. The columns used here are
        /// parameter, title, title2, store_proc, rep_file and the Vbrowse/Ebrowse layout strings.
        /// </summary>
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        /// <summary>
        /// Holds tableInfo, tbDetail and tableDetail for printing and for the F5 detail view. Each
        /// rerun removes all three and adds them again.
        /// </summary>
        public static DataSet dsPoth2kh = new DataSet();
        /// <summary>
        /// Layout index from the most recent CallReport, passed to ReportManager on F7. It stays -1
        /// until a report has run.
        /// </summary>
        private static int KindStyleReport = -1;
        public static string Title = "";
        public static string no_co;
        public static string TableList = "v_GLTH2";
        private static FormBrowse oBrowse;
        /// <summary>
        /// Defaults that Run replaces with the command's parameter values.
        /// </summary>
        public static string Tk = "331";
        public static string Tk_thue = "133";
        private static FrmFilter _Form;
        /// <summary>
        /// Created by the first CallReport and reused by reruns, which clear and re-add its
        /// parameters.
        /// </summary>
        private static SqlCommand cmd;
        /// <summary>
        /// Order matters here: Tk and Tk_thue must be set before new FrmFilter(), because its
        /// constructor copies them into the account boxes. ShowDialog blocks until the filter form
        /// closes.
        /// </summary>
        public override void Run()
        {
            Namespace = "POTH2KH";
            CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, Menu_Id);

            if (CommandInfo == null)
            {
                ExMessageBox.Show(2535, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                // When the command row is missing, the application shuts down, unless the process
                // is named ZalnoVel; in that case Run just returns.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }
            // The parameter column needs at least two ';'-separated parts: the account, then the
            // tax account. For example, "331;133" gives Tk 331 and Tk_thue 133. With fewer parts,
            // the [1] index throws.
            string[] arrString = CommandInfo["parameter"].ToString().Split(';');
            Tk = arrString[0];
            Tk_thue = arrString[1];
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

            Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
            // For any M_LAN other than "V", title2 replaces title; both are passed through
            // SysFunc.Cat_Dau.
            if (StartupBase.M_LAN != "V")
                Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());

            _Form = new FrmFilter();
            SysFunc.LoadIcon(_Form);
            _Form.Title = Title;
            _Form.ShowDialog();
        }

        /// <summary>
        /// Builds the one-row header table for the report. It holds the account code, both names,
        /// both dates as dd-MM-yyyy text, and four caption columns that are always empty here. A
        /// date whose ToString is empty becomes an empty string; any other value must unbox as
        /// DateTime.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2)
        {
            DataTable tableInfo = new DataTable("tableInfo");
            tableInfo.Columns.Add("tk");
            tableInfo.Columns.Add("ten_tk");
            tableInfo.Columns.Add("ten_tk2");
            tableInfo.Columns.Add("ngay_ct1");
            tableInfo.Columns.Add("ngay_ct2");
            tableInfo.Columns.Add("CaptionMa");
            tableInfo.Columns.Add("CaptionMa2");
            tableInfo.Columns.Add("CaptionTen");
            tableInfo.Columns.Add("CaptionTen2");


            string CaptionMa = string.Empty;
            string CaptionMa2 = string.Empty;
            string CaptionTen = string.Empty;
            string CaptionTen2 = string.Empty;

            string u_ngay = (string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay));
            string d_ngay = (string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)den_ngay));

            //Fill Row
            tableInfo.Rows.Add(new object[] {tk, ten_tk, ten_tk2, u_ngay, d_ngay, CaptionMa, CaptionMa2,
                                                               CaptionTen, CaptionTen2});
            return tableInfo;
        }

        /// <summary>
        /// Both branches run the stored procedure with the same five values. The first-load branch
        /// builds a new command and a new FormBrowse and attaches its key handlers. The rerun
        /// branch reuses cmd and oBrowse and rebuilds the grid layout and sums for the current
        /// mau_bc. The procedure must return at least two tables: the first is the browse and print
        /// data, the second feeds F5.
        /// </summary>
        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2, string tk_thue, string condition, int mau_bc)
        {
            if (no_co == "*") no_co = "0";
            if (isFirstLoad)
            {
                string storeName = CommandInfo["store_proc"].ToString();
                string tableShow = GetTableShow(mau_bc, false);
                // Dates go to the procedure as yyyyMMdd char strings. An empty Value becomes an
                // empty string.
                string u_ngay = (string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay));
                string d_ngay = (string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay));
                StartUp.KindStyleReport = mau_bc;

                // EXEC @store runs the procedure whose name is held in @store; the other five
                // values are passed in that order.
                cmd = new SqlCommand("EXEC @store @ngay_ct1, @ngay_ct2, @tk, @Tk_thue, @condition");
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = storeName;
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = u_ngay;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = d_ngay;
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@tk_thue", SqlDbType.VarChar).Value = tk_thue;
                cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;


                DataSet dsTemp = StartupBase.SysObj.ExcuteReader(cmd);

                DataTable dtMain = dsTemp.Tables[0];
                dtMain.TableName = "tbDetail";

                DataTable dtSub = dsTemp.Tables[1];
                dtSub.TableName = "tableDetail";

                // Copies are added because a DataTable can belong to only one DataSet, and dtMain
                // and dtSub already belong to dsTemp.
                dsPoth2kh.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2).Copy());

                dsPoth2kh.Tables.Add(dtMain.Copy());
                dsPoth2kh.Tables.Add(dtSub.Copy());



                // The grid binds to dtMain's view, not to the copy in dsPoth2kh. F7 calls
                // DSCopyWithFilter with the grid and tbDetail before it prints.
                oBrowse = new FormBrowse(StartupBase.SysObj, dtMain.DefaultView, tableShow);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.Title = Title + (StartupBase.M_LAN == "V" ? ": Tk " : ": Account ") + tk;
            }
            else
            {
                string storeName = CommandInfo["store_proc"].ToString();
                string tableShow = GetTableShow(mau_bc, false);
                string u_ngay = (string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay));
                string d_ngay = (string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay));
                KindStyleReport = mau_bc;

                // Clearing the parameters and adding them again makes the reused command carry the
                // new filter values, while the command text from the first load is kept.
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = storeName;
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = u_ngay;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = d_ngay;
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@tk_thue", SqlDbType.VarChar).Value = tk_thue;
                cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;

                
                // Old tables are removed by name first, because adding a second table with the
                // same name to a DataSet throws.
                if (dsPoth2kh.Tables.Contains("tbDetail"))
                    dsPoth2kh.Tables.Remove("tbDetail");
                if (dsPoth2kh.Tables.Contains("tableDetail"))
                    dsPoth2kh.Tables.Remove("tableDetail");
                if (dsPoth2kh.Tables.Contains("tableInfo"))
                    dsPoth2kh.Tables.Remove("tableInfo");

                DataSet dsTemp = StartupBase.SysObj.ExcuteReader(cmd);

                DataTable dtMain = dsTemp.Tables[0];
                dtMain.TableName = "tbDetail";

                DataTable dtSub = dsTemp.Tables[1];
                dtSub.TableName = "tableDetail";

                // The field layout is rebuilt from tableShow because mau_bc may have changed, and
                // that selects a different column list.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout tbLayout = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, tableShow, dtMain);
                oBrowse.DataGrid.FieldLayouts.Add(tbLayout);

                SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, tableShow);

                oBrowse.DataGrid.DataSource = dtMain.DefaultView;

                dsPoth2kh.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2).Copy());
                dsPoth2kh.Tables.Add(dtMain.Copy());
                dsPoth2kh.Tables.Add(dtSub.Copy());

                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();

                oBrowse.SetActiveRecord();
                (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).IsEnabled = false;
            }
         
            // On the first load, ShowDialog blocks until the browse window closes, and then
            // _Form.Close is called. On reruns the browse is already open, so only its title is
            // updated with the new account.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "POTH2KHBrowse";
                oBrowse.ShowDialog();
                _Form.Close();
            }
            else
                oBrowse.frmBrw.Title = Title + (StartupBase.M_LAN == "V" ? ": Tk " : ": Account ") + tk;
        }

        /// <summary>
        /// Shows the hidden filter form again for a rerun. isFirstLoad is cleared so that OK takes
        /// CallReport's rerun branch. Focus is queued at Background priority so it lands after the
        /// form is visible. The Closing handler cancels the close and hides the form, which keeps
        /// _Form alive for the next rerun.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = System.Windows.Visibility.Visible;
            SysFunc.GetControl(_Form);
            _Form.Dispatcher.BeginInvoke(new Action(delegate()
            {
                _Form.txtngay_ct1.Focus();
            }), DispatcherPriority.Background);
            _Form.Closing += new CancelEventHandler(delegate(object ss, CancelEventArgs ee)
            {
                ee.Cancel = true;
                SysFunc.SetControl(_Form);
                _Form.Visibility = System.Windows.Visibility.Hidden;
            });
        }

        #region Browse'Events
        /// <summary>
        /// Reruns with the filter form's current values without showing the form. The name passed
        /// as ten_tk is tblten_tk's text, which depends on M_LAN; ten_tk2 is read from the account
        /// lookup row.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int mau_bc = System.Convert.ToInt16(_Form.cbmau_bc.Value);

            string condition = _Form.GetStringCondition();
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txttk.Text, _Form.tblten_tk.Text,_Form.txttk.RowResult["ten_tk2"].ToString(), _Form.txttk_thue.Text.Trim(), condition, mau_bc);
           
        }


        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            ((sender as FormBrowse).frmBrw as Window).Close();
        }

        /// <summary>
        /// Routes an F5 press with no modifier keys in the browse window to oBrowse_F5.
        /// </summary>
        static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(System.Windows.Input.Key.F5) && (Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None))
            {
                StartUp.oBrowse_F5(null, null);
            }
        }

        /// <summary>
        /// Shows, in a second modal browse, the tableDetail rows whose ma_kh matches the active
        /// record. It does nothing when there is no active record, when the record is not a data
        /// record, or when ma_kh is DBNull.
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;

            if (oBrowse.ActiveRecord.Cells["ma_kh"].Value != DBNull.Value)
            {

                // If no tableDetail row matches, CopyToDataTable throws InvalidOperationException.
                DataRow[] drTempData = dsPoth2kh.Tables["tableDetail"].Select("ma_kh='" + oBrowse.ActiveRecord.Cells["ma_kh"].Value.ToString() + "'");
                DataView dtView = drTempData.CopyToDataTable().DefaultView;

                // stt numbers each run of consecutive equal stt_rec values: the first row of a run
                // gets the next number and the rest get DBNull. For example, stt_rec A, A, B, A
                // gives stt 1, null, 2, 3.
                string stt_rec_series0 = "#";
                int so_ctu = 1;
                for (int i = 0; i < dtView.Count; i++)
                {
                    if (stt_rec_series0 == dtView[i]["stt_rec"].ToString())
                    {
                        dtView[i]["stt"] = DBNull.Value;
                    }
                    else
                    {
                        dtView[i]["stt"] = so_ctu++;
                        stt_rec_series0 = dtView[i]["stt_rec"].ToString();
                    }
                }



                // block data for subdetail report
                FormBrowse oBrowse_Detail = new FormBrowse(StartupBase.SysObj,
                                                 dtView,
                                                 GetTableShow(System.Convert.ToInt16(_Form.cbmau_bc.Value), true));

                // Esc closes only this detail window; the main browse stays open.
                oBrowse_Detail.Esc += new FormBrowse.GridKeyUp_Esc(StartUp.oBrowse_Esc);


                // The title uses ten_kh when M_LAN is "V" and ten_kh2 otherwise.
                if (StartupBase.M_LAN == "V")
                    oBrowse_Detail.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết ps của " + oBrowse.ActiveRecord.Cells["ma_kh"].Value.ToString().Trim() + " - " + oBrowse.ActiveRecord.Cells["ten_kh"].Value.ToString().Trim());
                if (StartupBase.M_LAN != "V")
                    oBrowse_Detail.frmBrw.Title = SysFunc.Cat_Dau("Detail of " + oBrowse.ActiveRecord.Cells["ma_kh"].Value.ToString().Trim() + " - " + oBrowse.ActiveRecord.Cells["ten_kh2"].Value.ToString().Trim());

                oBrowse_Detail.frmBrw.LanguageID = "POTH2KHDetail";
                oBrowse_Detail.ShowDialog();
            }
        }

        /// <summary>
        /// Previews the rep_file report from dsPoth2kh, using the layout index of the last
        /// CallReport. DSCopyWithFilter runs on tbDetail before Preview, and ResetFilter runs on it
        /// after Preview returns.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rpt = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport, "");

            //copy Data
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsPoth2kh, "tbDetail");

            rpt.Preview(dsPoth2kh);
            SysFunc.ResetFilter(ref StartUp.dsPoth2kh, "tbDetail");
        }
        #endregion







        /// <summary>
        /// Picks a command column by M_LAN and mau_bc: "V" uses Vbrowse1 for 0 and Vbrowse2 for 1;
        /// any other value uses Ebrowse1 and Ebrowse2. The string is split on '|'; the first part
        /// is the main browse layout and the second is the F5 detail layout, so "A|B" gives A or B.
        /// For a mau_bc other than 0 or 1, arrTableShow stays null and the indexing throws.
        /// </summary>
        static string GetTableShow(int mau_bc, bool detail)
        {
            string[] arrTableShow = null;
            switch (StartupBase.M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            arrTableShow = StartUp.CommandInfo["Vbrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            arrTableShow = StartUp.CommandInfo["Vbrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            arrTableShow = StartUp.CommandInfo["Ebrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            arrTableShow = StartUp.CommandInfo["Ebrowse2"].ToString().Split('|');
                            break;
                    }
                    break;

            }
            if (detail)
                return arrTableShow[1];
            else return arrTableShow[0];
        }
    }
}
