/*
 * Runs a report screen built around a modal filter form and a modal browse grid. Run looks up the
 * command row for the menu id, reads options and the title, then shows FrmFilter as a dialog. The
 * form's OK calls CallReport with isFirstLoad true. That runs the command's stored procedure,
 * stores a header table and the result table in dsglso1, and opens the browse window, which blocks
 * until it closes. Inside the browse, CTRL_L shows the filter form again with isFirstLoad false,
 * CTRL_R reruns CallReport(false, ...) with the form's current values, and F7 previews dsglso1.
 * All state sits in static fields, so a refresh only works after a first load has created oBrowse
 * and filled dsglso1.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LorlaNor;
using System.Data;
using System.Data.SqlClient;
using SmReport;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;


namespace POTH2HH
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Data set handed to the report preview; after CallReport it holds exactly two tables,
        /// "tableInfo" and "tbDetail".
        /// </summary>
        public static System.Data.DataSet dsglso1 = new System.Data.DataSet();
        /// <summary>
        /// Command row for the current menu id; CallReport and GetTableShow read store_proc,
        /// bar/bar2 and the browse column-list fields from it.
        /// </summary>
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static String M_IP_TIEN;
        public static String M_IP_TIEN_NT;
        public static string M_ma_nt0, no_co, M_MA_KH, Title = "";
        /// <summary>
        /// Table list given to the filter form's search grid.
        /// </summary>
        public static string TableList = "v_poth2hh";
        static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// Template index that the current browse summary fields were built for; a refresh compares
        /// it with the combo box to decide how to rebuild them.
        /// </summary>
        public static int _maubc;

        private static FrmFilter _Form;
        /// <summary>
        /// Stays false while the browse window is open, so the Closing handler added in
        /// oBrowse_CTRL_L cancels closes; it is set true once the browse window returns.
        /// </summary>
        private static bool browseClosed;
        private static SqlCommand cmd;
        public override void Run()
        {
            StartupBase.Namespace = "POTH2HH";

            // A null row means the menu id has no command declared.
            CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);

            if (CommandInfo == null)
            {
                ExMessageBox.Show(2535, SysObj, "Chưa khai báo command hoặc command ngầm định sai!");
                // Inside the ZalnoVel host, only this run ends; when running standalone, the
                // whole application shuts down.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) App.Current.Shutdown();
                return;
            }
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            // Title comes from "bar" when the language is V and from "bar2" otherwise; CallReport
            // uses the same rule for the browse title.
            Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            if (StartupBase.M_LAN != "V") Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

            _Form = new FrmFilter();
            browseClosed = false;
            SysFunc.LoadIcon(_Form);
            _Form.Title = Title;
            // Blocks until the filter form closes; on a first load that happens only after the
            // browse window has been closed.
            _Form.ShowDialog();
        }

        /// <summary>
        /// Builds and runs the report query, then opens or refreshes the browse. With isFirstLoad
        /// true it creates the browse window and shows it modally. With false it reuses the
        /// existing oBrowse and swaps its data and layout.
        /// </summary>
        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string tk,
            string condition, string ma_kh, string tk_du, string filter)
        {
            if (no_co == "*") no_co = "0"; // N && C nhu nhau
            DataTable b;
            if (isFirstLoad)
            {
                //Lọc theo mẫu báo cáo
                string tableList = GetTableShow(_Form.cbmau_bc.SelectedIndex);

                string proc = CommandInfo["store_proc"].ToString();
                // Converts the start date to an 8-character yyyyMMdd string. For example, day 5 of
                // month 3 becomes "yyyy0305". Convert.ToString(null) returns "", so a null date is
                // sent as an empty string.
                string t_ngay_ct = string.IsNullOrEmpty(Convert.ToString(tu_ngay)) ? "" : string.Format("{0:yyyyMMdd}", tu_ngay);
                string d_ngay_ct = string.IsNullOrEmpty(Convert.ToString(den_ngay)) ? "" : string.Format("{0:yyyyMMdd}", den_ngay);
                _maubc = _Form.cbmau_bc.SelectedIndex;
                // The procedure name goes in as a parameter; T-SQL EXEC with a variable runs the
                // module named in it, so the name is never pasted into the command text.
                cmd = new SqlCommand("EXEC @store @ngay_ct1, @ngay_ct2, @tk, @condition, @ma_kh, @tk_du, @filter");
                cmd.Parameters.Add("@store", System.Data.SqlDbType.VarChar).Value = proc;
                cmd.Parameters.Add("@ngay_ct1", System.Data.SqlDbType.Char).Value = t_ngay_ct;
                cmd.Parameters.Add("@ngay_ct2", System.Data.SqlDbType.Char).Value = d_ngay_ct;
                cmd.Parameters.Add("@tk", System.Data.SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@condition", System.Data.SqlDbType.VarChar).Value = condition;
                cmd.Parameters.Add("@ma_kh", System.Data.SqlDbType.VarChar).Value = ma_kh;
                cmd.Parameters.Add("@tk_du", System.Data.SqlDbType.VarChar).Value = tk_du;
                cmd.Parameters.Add("@filter", System.Data.SqlDbType.VarChar).Value = filter;
                DataSet newDataSet = SysObj.ExcuteReader(cmd);
                // Only the first result set is used. It is renamed "tbDetail" because F7 and the
                // refresh branch look it up by that name.
                b = newDataSet.Tables[0];
                b.TableName = "tbDetail";
                //Tạo 1 bảng các biến lọc
                dsglso1 = new System.Data.DataSet();
                // The header table takes the customer name label twice (for ten_kh and ten_kh2),
                // the contra account as ma_nx and the unit code as ma_dvqs. b already belongs to
                // newDataSet, and a DataTable can live in only one DataSet, so a copy is added.
                dsglso1.Tables.Add((CreateTableInfo(tu_ngay, _Form.txtCustomer.Text, _Form.lblNameCustomer.Text, _Form.lblNameCustomer.Text, _Form.txttk_du.Text,_Form.txtMaDVCS.Text)).Copy());
                dsglso1.Tables.Add(b.Copy());
                // The grid is bound to b's view, not to the copy in dsglso1; F7 copies the grid's
                // rows back into dsglso1 before previewing.
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, b.DefaultView, tableList);
                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                //Thiết lập tên cho form
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(StartupBase.M_LAN == "V" ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            }
            else
            {
                // Refresh path. It needs a prior first load, because DataTableCollection.Remove
                // throws ArgumentException when the named table is absent and oBrowse would be
                // null.
                string tableList = GetTableShow(_Form.cbmau_bc.SelectedIndex);

                // The old tables must be removed first, because adding a second table with the same
                // name to the DataSet throws.
                dsglso1.Tables.Remove("tableInfo");
                dsglso1.Tables.Remove("tbDetail");
                string proc = CommandInfo["store_proc"].ToString();
                string t_ngay_ct = string.IsNullOrEmpty(Convert.ToString(tu_ngay)) ? "" : string.Format("{0:yyyyMMdd}", tu_ngay);
                string d_ngay_ct = string.IsNullOrEmpty(Convert.ToString(den_ngay)) ? "" : string.Format("{0:yyyyMMdd}", den_ngay);
                cmd = new SqlCommand("EXEC @store @ngay_ct1, @ngay_ct2, @tk, @condition, @ma_kh, @tk_du,@filter");
                cmd.Parameters.Add("@store", System.Data.SqlDbType.VarChar).Value = proc;
                cmd.Parameters.Add("@ngay_ct1", System.Data.SqlDbType.Char).Value = t_ngay_ct;
                cmd.Parameters.Add("@ngay_ct2", System.Data.SqlDbType.Char).Value = d_ngay_ct;
                cmd.Parameters.Add("@tk", System.Data.SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@condition", System.Data.SqlDbType.VarChar).Value = condition;
                cmd.Parameters.Add("@ma_kh", System.Data.SqlDbType.VarChar).Value = ma_kh;
                cmd.Parameters.Add("@tk_du", System.Data.SqlDbType.VarChar).Value = tk_du;
                cmd.Parameters.Add("@filter", System.Data.SqlDbType.VarChar).Value = filter;
                DataSet newDataSet = SysObj.ExcuteReader(cmd);
                b = newDataSet.Tables[0];
                b.TableName = "tbDetail";
                dsglso1.Tables.Add((CreateTableInfo(tu_ngay, _Form.txtCustomer.Text, _Form.lblNameCustomer.Text, _Form.lblNameCustomer.Text, _Form.txttk_du.Text,_Form.txtMaDVCS.Text)).Copy());
                dsglso1.Tables.Add(b.Copy());

                // The field layout is rebuilt from the column list of the template chosen now,
                // fitted to the columns of the new result b.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableList, b);
                oBrowse.DataGrid.FieldLayouts.Add(fLayout);

                //Clear trường lọc sum
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                // If the template differs from the one recorded at first load, summary fields are
                // created from the new column list; otherwise the browse updates its existing
                // ones.
                if (_maubc != _Form.cbmau_bc.SelectedIndex)
                {
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableList);
                }
                else
                {
                    oBrowse.UpdateSumaryFields();
                }

                // Bound after the layout and summaries are rebuilt, so the grid shows the new data
                // with the new layout.
                oBrowse.frmBrw.oBrowse.DataSource = b.DefaultView;
            }
            SysFunc.LoadIcon(_Form);
            _Form.Title = Title;
            // Only the first load opens the browse window. Refreshes return at once into the
            // already open window.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "POTH2HH_1";
                oBrowse.frmBrw.WindowState = System.Windows.WindowState.Maximized;
                // Blocks until the user closes the browse.
                oBrowse.frmBrw.ShowDialog();
                // Set before Close so the Closing handler from CTRL_L lets the form close instead
                // of hiding it.
                browseClosed = true;
                _Form.Close();
            }

        }

        /// <summary>
        /// Builds the one-row "tableInfo" header table for the report. Only the date, customer code
        /// and names, ma_nx, ma_dvqs and the two filter date texts get values; every other column
        /// is an empty string. It reads _Form directly, so Run must have created the form first.
        /// </summary>
        public static DataTable CreateTableInfo(object ngay_ct, string ma_kh, string ten_kh, string ten_kh2, string ma_nx, string ma_dvqs)
        {
            DataTable dtable = new DataTable("tableInfo");
            dtable.Columns.Add("stt");
            dtable.Columns.Add("ngay_ct");
            dtable.Columns.Add("so_ct");
            dtable.Columns.Add("ngay_hds");
            dtable.Columns.Add("so_hds");
            dtable.Columns.Add("ma_kh");
            dtable.Columns.Add("ten_kh");
            dtable.Columns.Add("ten_kh2");
            dtable.Columns.Add("ma_nx");
            dtable.Columns.Add("t_tien");
            dtable.Columns.Add("t_tien_nt");
            dtable.Columns.Add("t_thue");
            dtable.Columns.Add("t_thue_nt");
            dtable.Columns.Add("t_tt");
            dtable.Columns.Add("t_tt_nt");
            dtable.Columns.Add("dien_giai");
            dtable.Columns.Add("ngay_lct");
            dtable.Columns.Add("ma_qs");
            dtable.Columns.Add("ma_ct");
            dtable.Columns.Add("ma_dvqs");

            // Đoạn từ ngày
            dtable.Columns.Add("ngay_ct1");

            // Đoạn đến ngày

            dtable.Columns.Add("ngay_ct2");

            string stt = string.Empty;
            string so_ct = string.Empty;
            string ngay_lct = string.Empty;
            object ngay_hds = string.Empty;
            string so_hds = string.Empty;
            string t_tien = string.Empty;
            string t_tien_nt = string.Empty;
            string t_thue = string.Empty;
            string t_thue_nt = string.Empty;
            string t_tt = string.Empty;
            string t_tt_nt = string.Empty;
            string dien_giai = string.Empty;
            string ma_qs = string.Empty;
            string ma_ct = string.Empty;
            object ngay_ct1 = string.Empty;

            // Formats the date as dd-MM-yyyy, for example day 5 of month 3 gives "05-03-yyyy"; a
            // null or empty value gives "".
            string t_ngay_ct = string.IsNullOrEmpty(Convert.ToString(ngay_ct)) ? "" : string.Format("{0:dd-MM-yyyy}", ngay_ct);
            string t_ngay_lct = string.IsNullOrEmpty(ngay_ct1.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", ngay_ct1);
            string t_ngay_hds = string.IsNullOrEmpty(ngay_hds.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", ngay_hds);
            // Values are matched to columns by position, so this order must follow the Columns.Add
            // order above. The two date range columns get the form's date texts exactly as
            // displayed.
            dtable.Rows.Add(
                stt, t_ngay_ct, so_ct, t_ngay_lct, so_hds, ma_kh, ten_kh, ten_kh2, ma_nx,
                t_tien, t_tien_nt, t_thue, t_thue_nt, t_tt, t_tt_nt, dien_giai, t_ngay_hds, ma_qs, ma_ct, ma_dvqs,
                _Form.txtngay_ct1.Text, _Form.txtngay_ct2.Text);
            return dtable;
        }

        /// <summary>
        /// Reopens the filter form over the browse. isFirstLoad false makes its next OK refresh the
        /// open browse rather than open a new one.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;

            //Delay để focus
            _Form.Dispatcher.BeginInvoke((Action)delegate ()
            {
                _Form.txtngay_ct1.Focus();
            }, DispatcherPriority.Background);

            // Once attached, this handler cancels every close of the form while the browse window
            // is open, and hides the form instead.
            _Form.Closing += delegate (object ss, System.ComponentModel.CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            }; //Ngăn bắt sự kiện đóng Form
        }

        /// <summary>
        /// Reruns the query in place, using the filter form's current field values.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string strCondition = _Form.GetStringCondition();
            string strFilter = _Form.GetFilter();

            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txttk.Text, strCondition, _Form.txtCustomer.Text, _Form.txttk_du.Text, strFilter);
        }

        /// <summary>
        /// Previews the report from dsglso1 through a ReportManager for this namespace.
        /// SysFunc.DSCopyWithFilter first refills the "tbDetail" table from the browse grid.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager _rp = new ReportManager(SysObj, JalroTra.StartupBase.Namespace);
            SysFunc.DSCopyWithFilter((oBrowse.frmBrw.oBrowse), ref dsglso1, "tbDetail");
            _rp.Preview(dsglso1);
        }

        /// <summary>
        /// Trả về mẫu báo cáo
        /// </summary>
        /// <param name="mau_bc">Chỉ số mẫu bc</param>
        /// <returns></returns>
        private static string GetTableShow(int mau_bc)
        {
            string tableList = "";
            switch (StartupBase.M_LAN)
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
                            tableList = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }

            return tableList;
        }

        /// <summary>
        /// Hàm chuyển giá trị sang double để show crystal report
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static double DoubleTryParse(object value)
        {
            double result = 0;
            if (value != null)
                double.TryParse(value.ToString(), out result);

            return result;
        }
    }
}
