/*
 * Drives the asset-card program. Run sets the namespace and calls Show, which looks up the command
 * row for Menu_Id, reads some options and opens the filter form modally, with this object as its
 * Xuly. CallReport runs the command's stored procedure. On first load it builds the browse grid,
 * wires its keys and shows it modally; later calls only rebind fresh data. In the grid, Ctrl+R
 * refreshes using the filter form's values, Ctrl+L reopens the filter form, and F7 prints the
 * ticked rows through FrmPrint. Static fields such as CommandInfo, dsReport, nYear and
 * KindStyleReport are shared with FrmPrint.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmReport;
using SysLib;


namespace FaTheTs
{
    public class StartUp : StartupBase
    {
        #region Variables

        /// <summary>
        /// Settings row for the current menu id, read for the stored procedure name, report file,
        /// titles and browse layouts; null means the command is not declared.
        /// </summary>
        public static DataRow CommandInfo;

        /// <summary>
        /// Latest result of the stored procedure; its first table feeds the browse grid and is the
        /// source that Print filters on the tag column.
        /// </summary>
        public static DataSet DsTrans;

        /// <summary>
        /// Stays -1 until the first CallReport stores mau_bc here; 0 and 1 pick the browse layout
        /// in GetTableShow, and FrmPrint passes this value to ReportManager.
        /// </summary>
        public static int KindStyleReport = -1; // chi tiết/tổng hợp

        /// <summary>
        /// Shared with FrmPrint, which overwrites it on each report pass.
        /// </summary>
        public static DataSet dsReport;

        /// <summary>
        /// Current year as text, fixed when the type initialises; FrmPrint and Ctrl+R pass it as
        /// the integer year parameter.
        /// </summary>
        public static string nYear = DateTime.Now.Year.ToString();

        public static string Title = "";
        public static string TableList = "v_dmts";
        public static DateTime M_ngay_ct0 = new DateTime();
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        private static SqlCommand cmd = new SqlCommand();
        public static bool bIsOK = false;
        private static object[] arraySeletedCells;
        /// <summary>
        /// The filter form is kept in a static field so Ctrl+R and Ctrl+L can read it and show it
        /// again.
        /// </summary>
        private static FrmFilter _Form;
        /// <summary>
        /// False while the browse grid is open; it is set true once the browse dialog returns,
        /// which lets the filter form's close go through.
        /// </summary>
        private static bool browseClosed;
        public bool isFirstLoad = true;
        #endregion

        #region SM protocol

        public override void Run()
        {
            StartupBase.Namespace = "FaTheTs";
            Show(JalroTra.StartupBase.Menu_Id);
        }

        #endregion SM protocol

        #region Methods
        /// <summary>
        /// Hàm xử lý lời gọi chương trình thông qua Command và menu_id
        /// </summary>
        /// <param name="id"></param>

        private void Show(string id)
        {
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo == null)
            {
                ExMessageBox.Show(1090, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // The process is shut down only when running on its own. Under the ZalnoVel host
                // it is left running.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            else
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                if (CommandInfo != null)
                {
                    _Form = new FrmFilter();
                    browseClosed = false;
                    _Form.Xuly = this;
                    SysFunc.LoadIcon(_Form);
                    _Form.BindingSysObj = SysObj;
                    // The title comes from the bar column when the language is V, and from bar2
                    // otherwise.
                    _Form.Title = SysFunc.Cat_Dau(CommandInfo[SysObj.GetOption("M_LAN").ToString().Equals("V") ? "bar" : "bar2"].ToString());
                    // ShowDialog blocks until the filter form closes; a first-load CallReport
                    // shows the browse while this form is still open, then closes the form
                    // afterwards.
                    _Form.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Chọn hàng dữ liệu
        /// </summary>
        private void SelectEntry()
        {
            // Toggles the tag of the active row; a tag that is null or DBNull becomes false rather
            // than true, and records that are not data records are ignored.
            DataRecord r = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (r == null || r.RecordType != RecordType.DataRecord) return;
            Cell c = r.Cells["tag"];
            if (c.Value == null || c.Value is DBNull)
            {
                c.Value = false;
            }
            else
                c.Value = !(bool)c.Value ? true : false;
        }

        /// <summary>
        /// Chọn tất cả dữ liệu
        /// </summary>
        /// <param name="tag"></param>
        private void SelectAll(bool tag)
        {
            DataRecord r;
            // Calling Update after EndEditMode commits each value to the bound row, so Print sees
            // the new tags when it filters DsTrans.
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                r = oBrowse.DataGrid.Records[i] as DataRecord;
                r.Cells["tag"].Value = tag;
                r.Cells["tag"].EndEditMode();
                r.Update();
            }
        }

        #endregion Methods

        #region Events

        /// <summary>
        /// Khi có sự kiện chọn 1 hàng dữ liệu bình thường(không phải thêm mới), cho cờ kiểm soát ràng buộc dữ liệu tại record đó là false
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;

            // The buffer is sized once, from the first activated record, and is then refilled with
            // the current record's cell values on every activation.
            if (arraySeletedCells == null)
                arraySeletedCells = new object[record.Cells.Count];

            for (int i = 0; i < arraySeletedCells.Length; i++)
                arraySeletedCells[i] = record.Cells[i].Value;
                    
        }
        /// <summary>
        /// Chỉnh sửa Field cột hiển thị trong lưới
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // The tag field is edited as a bool checkbox and set editable at field level, while
            // CallReport turns editing off in the grid's general field settings.
            Field f = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            f.Settings.EditAsType = typeof(bool);
            f.Settings.EditorType = typeof(Infragistics.Windows.Editors.XamCheckEditor);
            f.Settings.AllowEdit = true;
        }

        /// <summary>
        /// Preview kíu tắt trong doubt list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must be exactly Control: Ctrl+A ticks every row and Ctrl+U clears every
            // row. Space with no modifier toggles the active row.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (Keyboard.IsKeyDown(Key.Space))
                    SelectEntry();
            }
        }

        /// <summary>
        /// Tạo bảng thông tin mặc định để hiển thị report
        /// </summary>
        /// <param name="nam"></param>
        /// <param name="ky"></param>
        /// <returns></returns>
        private System.Data.DataTable CreateTableInfo(object nam, object ky)
        {
            // Builds a one-row tbInfo table; the row is added after both columns exist, so it
            // takes nam and ky as its Nam and Ky values.
            System.Data.DataTable table = new System.Data.DataTable();
            table.TableName = "tbInfo";

            DataColumn column = new DataColumn("Nam", typeof(System.String));
            column.DefaultValue = nam;
            table.Columns.Add(column);

            column = new DataColumn("Ky", typeof(System.String));
            column.DefaultValue = ky;
            table.Columns.Add(column);

            System.Data.DataRow row = table.NewRow();
            table.Rows.Add(row);
            return table;
        }

        /// <summary>
        /// isFirstLoad true builds and shows the browse grid; false refreshes the data in the
        /// existing grid. Both paths run the command's stored procedure with the year, ma_bpts and
        /// the filter text as typed parameters. Any exception goes to ErrorLog.CatchMessage instead
        /// of propagating.
        /// </summary>
        public void CallReport(bool isFirstLoad,object Nam,string ma_bpts, string DkLoc,int mau_bc)
        {
            try
            {
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // Only the procedure name is concatenated from the command row; the three
                    // values are passed as parameters.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString() + " @nNam,@ma_bpts,@sDkLoc";
                    cmd.Parameters.Add("@nNam", SqlDbType.Int).Value = Nam;
                    cmd.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = ma_bpts;
                    cmd.Parameters.Add("@sDkLoc", SqlDbType.NVarChar).Value = DkLoc;
                    DsTrans = SysObj.ExcuteReader(cmd);

                    KindStyleReport = mau_bc;
                    // The browse columns depend on mau_bc through GetTableShow, so the layout
                    // chosen at first load stays for later refreshes.
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, DsTrans.Tables[0].DefaultView, GetTableShow(KindStyleReport));

                    // Handlers are attached only in the first-load branch, so a refresh does not
                    // attach them again.
                    oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);
                    oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
                    oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[StartupBase.M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                   

                }
                else
                {
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString() + " @nNam,@ma_bpts,@sDkLoc";
                    cmd.Parameters.Add("@nNam", SqlDbType.Int).Value = Nam;
                    cmd.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = ma_bpts;
                    cmd.Parameters.Add("@sDkLoc", SqlDbType.NVarChar).Value = DkLoc;
                    DsTrans = SysObj.ExcuteReader(cmd);
                    // After rebinding, the summary definitions are cleared and rebuilt so the
                    // totals match the new rows.
                    oBrowse.frmBrw.oBrowse.DataSource = DsTrans.Tables[0].DefaultView;
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                    //Cập nhật lại Enable vai trò một số button
                    (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).IsEnabled = false;
                                    }

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "FaTheTs_2";
                    // ShowDialog blocks until the browse closes; browseClosed is set before the
                    // filter form is closed, so the Closing handler from Ctrl+L does not cancel
                    // that close.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _Form.Close();
                }
            }

            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        private  void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, StartUp.nYear, _Form.txtBpTS.Text.Trim(), _Form.condition, _Form.mau_bc);

        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // The form's isFirstLoad is set false before the form is shown again. Focus goes to
            // txtNam at Background priority so it happens after the window becomes visible.
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            _Form.Dispatcher.BeginInvoke(new Action(() => _Form.txtNam.Focus()), System.Windows.Threading.DispatcherPriority.Background);
            // While the browse is open, closing is cancelled and the form is hidden instead, so
            // _Form stays usable for later refreshes.
            _Form.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            });
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        private void Print()
        {
            // Pending grid edits are committed first, so a tick just made is in DsTrans before
            // filtering.
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            DataTable tbPrint = DsTrans.Tables[0].Copy();
            // Filtering a copy and calling ToTable gives a separate table holding only the tagged
            // rows, which can then be added to FrmPrint's DataSet.
            tbPrint.DefaultView.RowFilter = "tag=1";
            tbPrint = tbPrint.DefaultView.ToTable();
            DataRow[] r = tbPrint.Select();
            if (r.Count() == 0)
            {
                ExMessageBox.Show(1095, SysObj, "Chọn tài sản trước khi in!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            else
            {
                FrmPrint frmPrint = new FrmPrint();
                frmPrint.DsPrint.Tables.Add(tbPrint);
                string s = "";
                for (int i = 0; i < r.Count(); i++)
                {
                    // For card numbers A and B, s becomes "; A; B" and Substring(1) leaves " A;
                    // B"; FrmPrint trims this text before use.
                    s = s + "; " + r[i]["so_the_ts"].ToString().Trim();
                }
                frmPrint.txtSelected.Text = s.Substring(1);
                frmPrint.ShowDialog();


            }
            // All tags are cleared once the print dialog closes or the warning has been shown.
            SelectAll(false);
        }
        /// <summary>
        /// Load Field chi tiết hoặc tổng hợp từ command
        /// </summary>
        /// <param name="KindReport"></param>
        /// <returns></returns>
        private string GetTableShow(int KindReport)
        {
            // Language V (checked after upper-casing) selects the Vbrowse columns and any other
            // language selects the Ebrowse ones; a KindReport other than 0 or 1 returns an empty
            // string.
            string res = string.Empty;
            string lang =SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (lang)
            {
                case "V":
                    switch (KindReport)
                    {
                         case 0: // chi tiết
                            res = CommandInfo["Vbrowse1"].ToString();
                            break;
                         case 1: // tổng hợp
                            res = CommandInfo["Vbrowse2"].ToString();
                            break;
                     }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0: // chi tiết
                            res = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1: // tổng hợp
                            res = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            } return res;
        }

        private decimal DecimalTryParse(object value)
        {
            // Returns 0 for null or unparseable input, because TryParse leaves zero in temp when
            // it fails; parsing follows the current culture.
            decimal temp = new decimal(0);
            if (value != null)
                decimal.TryParse(value.ToString(), out temp);
            return temp;
        }


        private LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        
        #endregion
    }
}
