/*
 * Runs a period-based posting screen: it reads system settings, asks for year, period range and
 * unit through a parameter dialog, runs a configured stored procedure and shows its last two
 * result tables in a two-grid browse window. The user tags rows in the upper grid and then acts on
 * them: F4 creates entries with one stored-procedure call per tagged row, F8 deletes them the same
 * way, and F7 opens a print form. After each change, Ctrl+R re-runs the same stored command to
 * refresh the grids. All handlers share the static fields, so Run must complete its setup before
 * any of them fire.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Input;
using JalroTra;
using LorlaNor;

namespace FXbtpbcc_Tao
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Only oBrowse_F8 reads this table, through its row count. Nothing in the shown code fills
        /// it.
        /// </summary>
        public static DataTable dt = new DataTable();
        /// <summary>
        /// Replaced by the result of every query this class runs, so it holds only the latest
        /// result.
        /// </summary>
        public static DataSet ds = new DataSet();
        public static DataTable dt_tong = new DataTable();
        public static string titleWindow = string.Empty;
        public static int M_User_Id = 0;
        public static LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowse;
        public static string M_MA_DVCS = "";

        public static DateTime M_NGAY_KY1;
        /// <summary>
        /// The closing date. Both the create check and the period-delete check refuse work on or
        /// before it.
        /// </summary>
        public static DateTime M_NGAY_DONG_SO;
        public static DataRow CommandInfo;
        /// <summary>
        /// nam, ky, ky2 and Ma_dvcs are read by Run right after the parameter dialog closes, so
        /// they must already hold the chosen year, periods and unit by then.
        /// </summary>
        public static decimal nam;
        public static decimal ky, ky2;
        public static string Ma_dvcs;
        /// <summary>
        /// Built once in Run and kept static so that oBrowse_CTRL_R can re-execute the same query
        /// with the same parameter values.
        /// </summary>
        public static SqlCommand cmd = new SqlCommand();

        string strBrowse = "";
        public override void Run()
        {
            StartupBase.Namespace = "FXbtpbcc_Tao";
            CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            M_MA_DVCS = StartupBase.SysObj.M_ma_dvcs.ToString();
            M_NGAY_KY1 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_DONG_SO = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_DONG_SO");
            // The user id comes from the first row of the user info table, so that table must have
            // at least one row.
            M_User_Id = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            
            // M_LAN "V" picks the bar column and any other value picks bar2. The same switch
            // chooses VBrowse1 or EBrowse1 below.
            titleWindow = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            StartFrm frmParam = new StartFrm();
            frmParam.Title = titleWindow;
            
            frmParam.ShowDialog();
            // The run goes on only if the dialog left itself Hidden. Any other visibility state
            // ends Run without querying.
            if (frmParam.Visibility != Visibility.Hidden) return;
            
            // The procedure name comes from the menu's command row, and the values are bound as
            // parameters. Each value is boxed when it is added, so later changes to nam, ky or ky2
            // do not change what a refresh sends.
            cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @Nam, @ky,@ky2, @Ma_dvcs";
            cmd.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam;
            cmd.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky;
            cmd.Parameters.Add("@ky2", SqlDbType.Decimal).Value = ky2;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;

            ds = SysObj.ExcuteReader(cmd);

            // The procedure must return at least two tables. The second-to-last one feeds the
            // upper grid and the last one feeds the detail grid, in the same way as in
            // oBrowse_CTRL_R.
            DataTable masterDt = ds.Tables[ds.Tables.Count - 1];
            DataTable paraDt = ds.Tables[ds.Tables.Count - 2];

            #region Hien thi du lieu ra man hinh
           
            if (M_LAN == "V")
            {
                strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
            }
            else
            {
                strBrowse = CommandInfo["EBrowse1"].ToString().Trim();
            }

            // The browse setting must contain at least one '|'. The text before it becomes the
            // first line and the text after it the second; with no '|', arr[1] throws.
            string[] arr = strBrowse.Split('|');
            string line1 = arr[0];
            string line2 = arr[1];

            // The last argument is a semicolon-separated list of column names in the result
            // tables.
            oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(SysObj, paraDt.DefaultView, masterDt.DefaultView, line1, line2, "ky;ma_dvcs;tk_kh;tk_cp");
            oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.F7 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F7(oBrowse_F7);
            oBrowse.F3 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F3(oBrowse_F3);
            oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.frmBrw.Title = titleWindow;

            // The report toolbar is looked up by name. If the template has none, the custom
            // buttons are simply not added, but F4 and F8 still work through
            // frmBrw_PreviewKeyDown.
            object tb = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (tb != null)
            {
                System.Windows.Controls.ToolBar toolBar = tb as System.Windows.Controls.ToolBar;
                ToolBarButton btnMoi = new ToolBarButton();
                btnMoi.BorderBrush = System.Windows.Media.Brushes.Transparent;
                btnMoi.Name = "btnMoi";
                btnMoi.Text = "Tạo bút toán";
                btnMoi.ToolTip = "F4";
                btnMoi.ImagePath = btnMoi.ImagePath = "Images\\AddNew.png";
                btnMoi.Click += new RoutedEventHandler(newButton_Click);
                // The inserts and removals must run in this order. For example, starting items
                // a0,a1,a2,a3 give a0,New,a1,a2,a3 after this insert, then a0,New,a1,a2,Del,a3
                // after the next one, and two RemoveAt(2) calls drop a1 and a2, which leaves
                // a0,New,Del,a3. The toolbar needs at least three items at the start.
                toolBar.Items.Insert(1, btnMoi);

                ToolBarButton btnXoa = new ToolBarButton();
                btnXoa.BorderBrush = System.Windows.Media.Brushes.Transparent;
                btnXoa.Name = "btnXoa";
                btnXoa.Text = "Xóa bút toán";
                btnXoa.ToolTip = "F8";
                btnXoa.ImagePath = "Images\\Delete.png";
                btnXoa.Click += new RoutedEventHandler(delButton_Click);
                toolBar.Items.Insert(4, btnXoa);

                toolBar.Items.RemoveAt(2);
                toolBar.Items.RemoveAt(2);
            }
            oBrowse.frmBrw.LanguageID = "FXbtpbcc_Tao_1";
            // Blocks until the browse window closes. Every later action runs from its handlers.
            oBrowse.ShowDialog();

            // Shut down only when the program runs on its own. When it is hosted in ZalnoVel,
            // closing the browse just returns.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
            #endregion

        }

        private void calculateButton_Click(object sender, RoutedEventArgs e)
        {
            #region Thuc hien ket syvario
            
            SqlCommand cmd = new SqlCommand();
            // Runs numbered procedure 5 of the FXbtpbcc_Tao group with the current period values,
            // then reloads the grids.
            cmd.CommandText = "Exec [dbo].[FXbtpbcc_Tao];5  @Nam, @ky,@ky2, @Ma_dvcs";
            cmd.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam;
            cmd.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky;
            cmd.Parameters.Add("@ky2", SqlDbType.Decimal).Value = ky2;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;

            ds = SysObj.ExcuteReader(cmd);
            ExMessageBox.Show(256, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            oBrowse_CTRL_R(null, null);
            #endregion
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Cell cell = oBrowse.DataGrid.ActiveCell;
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            #region kiem tra
            // Ending the edit and updating the active record first commits a tag checkbox the user
            // has just clicked, so the filter below sees it.
            if (oBrowse.DataGrid.ActiveCell == null) return;
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            DataView dv = oBrowse.DataGrid.DataSource as DataView;            
           
            // Collects the rows whose tag column is true. Only rows in the grid's current view are
            // included.
            DataRowView[] rows = (dv.Cast<DataRowView>().Where(x => (bool)x["tag"])).ToArray();
            if (rows.Length == 0)
            {
                ExMessageBox.Show(16, StartupBase.SysObj,"Phải đánh dấu trước khi thực hiện chức năng này!"
                    , "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            #endregion
            #region In
            FrmIn frm = new FrmIn() { Rows = rows };
            frm.ShowDialog();
            #endregion
            #region bo danh dau trong luoi
            // Clears the tags after printing. AcceptChanges then marks the rows unchanged, so the
            // clearing does not leave pending edits in the table.
            foreach (DataRowView dr in rows) dr["tag"] = false;
            dv.Table.AcceptChanges();
            #endregion
        }

        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Re-executes the static command from Run, so the refresh always shows the year and
            // periods picked at startup.
            ds = SysObj.ExcuteReader(cmd);

            DataTable masterDt = ds.Tables[ds.Tables.Count - 1];
            DataTable paraDt = ds.Tables[ds.Tables.Count - 2];

            #region Hien thi du lieu ra man hinh
            oBrowse.frmBrw.oBrowse.DataSource = paraDt.DefaultView;
            oBrowse.frmBrw.oBrowseCt.DataSource = masterDt.DefaultView;

            //UpdateSumaryFields
            oBrowse.frmBrw.oBrowse.DefaultFieldLayout.SummaryDefinitions.Clear();
            // The old summary definitions are cleared before UpdateSumaryFields, so the totals are
            // rebuilt for the new data sources.
            oBrowse.frmBrw.oBrowseCt.DefaultFieldLayout.SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();

            // Background priority delays this until the grid has built records for the new source.
            // Then the first record becomes active, so the key handlers have an active record to
            // work on.
            oBrowse.DataGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(() =>
                {
                    if (oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
                }));

            #endregion
        }
        
        private void delButton_Click(object sender, RoutedEventArgs e)
        {
            #region kiem tra
            // Without an active cell the action stops silently, before any tag check or message.
            if (oBrowse.DataGrid.ActiveCell == null) return;
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            DataView dv = oBrowse.DataGrid.DataSource as DataView;

            DataRowView[] rows = (dv.Cast<DataRowView>().Where(x => (bool)x["tag"])).ToArray();
            if (rows.Length == 0)
            {
                ExMessageBox.Show(16, StartupBase.SysObj, "Phải đánh dấu trước khi thực hiện chức năng này!"
                    , "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (ExMessageBox.Show(17, StartupBase.SysObj, "Có chắc chắn xóa không?", "",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No) return;

            SqlCommand cmd = new SqlCommand();
            // The starting values are placeholders. Each tagged row overwrites every parameter
            // before its own call, because the row's nam and ky can differ from the static ones.
            cmd.CommandText = "Exec [dbo].[FXbtpbcc_Tao_F8] @Nam, @ky, @ma_dvcs, @tk_no, @tk_co";
            cmd.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam;
            cmd.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = "";
            cmd.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = "";
            cmd.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = "";            
            #endregion

            #region chuong trinh

            
            // Each tagged row becomes a separate call. tk_cp goes to @tk_no and tk_kh to @tk_co,
            // the same mapping newButton_Click uses for creation.
            foreach (DataRowView row in rows)
            {
                // The row values are passed as trimmed strings into Decimal parameters, so they
                // must be numeric text.
                cmd.Parameters["@Nam"].Value = row["nam"].ToString().Trim();
                cmd.Parameters["@ky"].Value = row["ky"].ToString().Trim();                
                cmd.Parameters["@ma_dvcs"].Value = row["ma_dvcs"].ToString().Trim();
                cmd.Parameters["@tk_no"].Value = row["tk_cp"].ToString().Trim();
                cmd.Parameters["@tk_co"].Value = row["tk_kh"].ToString().Trim();

                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
            ExMessageBox.Show(256, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // Passing nulls is enough because oBrowse_CTRL_R ignores its arguments.
            oBrowse_CTRL_R(null, null);
            #endregion
        }

        private void newButton_Click(object sender, RoutedEventArgs e)
        {
            #region kiem tra
            if (oBrowse.DataGrid.ActiveCell == null) return;
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            DataView dv = oBrowse.DataGrid.DataSource as DataView;

            DataRowView[] rows = (dv.Cast<DataRowView>().Where(x => (bool)x["tag"])).ToArray();
            if (rows.Length == 0)
            {
                ExMessageBox.Show(16, StartupBase.SysObj, "Phải đánh dấu trước khi thực hiện chức năng này!"
                    , "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            #endregion

            #region Kiem tra hop le
            DateTime det_ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod((int)nam, (int)ky);
            DateTime det_ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod((int)nam,(int)ky);
            // Creation is refused when the closing date falls on or after the first day of the
            // chosen period.
            if (det_ngay_ct1 <= M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(1620, StartupBase.SysObj, "Số liệu đã khóa sổ không kết chuyển được!"
                    , "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Joins the non-blank stt_rec values of the tagged rows with commas. Rows that have
            // none are left out, so the existence check runs only when at least one row has one.
            string list = string.Join(",", rows.Where(x =>x["stt_rec"].ToString().Trim() != "").Select(x => x["stt_rec"].ToString()).ToArray());
            if (list != "")
            {

            SqlCommand cmd1 = new SqlCommand();
                // Looks for existing ct00 entries of type PK6 whose stt_rec is in that list. If
                // any are found, the user must confirm re-allocation or the action stops.
                cmd1.CommandText = "select stt_rec from ct00 where ma_ct = @ma_ct AND dbo.InList(stt_rec, @list, ',') = 1"; 
                               
                cmd1.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = det_ngay_ct1;
                cmd1.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = det_ngay_ct2;
                cmd1.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "PK6";
                cmd1.Parameters.Add("@list", SqlDbType.VarChar).Value = list;

                DataTable tmp1 = SysObj.ExcuteReader(cmd1).Tables[0];
                if (tmp1.Rows.Count > 0)
                {
                    if (ExMessageBox.Show(1625, StartupBase.SysObj, "Các bút toán phân bổ như vậy đã có. Có phân bổ lại không?"
                        , "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No) return;
                }
            }
            #endregion

            #region Lay gia tri tu bang ke qua tinh
            string ma_qs = "";
            string so_ct = "";
            string dien_giai = "";

            // Default code, document number and description are taken from the active grid row,
            // not from the tagged rows. With no active row they stay empty.
            if (oBrowse.DataGrid.ActiveDataItem != null)
            {
                DataRowView row = oBrowse.DataGrid.ActiveDataItem as DataRowView;
                ma_qs = row["ma_qs"].ToString();
                so_ct = row["so_ct"].ToString();
                dien_giai = row["dien_giai"].ToString();
            }

            #endregion

            #region Nhap thong tin
            FrmTaobt frm = new FrmTaobt();            
            frm.txtMa_qs.Text = ma_qs;
            frm.txtso_ct1.Text = so_ct;
            frm.txtdien_giai.Text = dien_giai;
            frm.Rows = rows;
            frm.ShowDialog();
            // isOk stays false unless the entry form accepts, and the action ends here when it
            // does.
            if (!frm.isOk) return;

            #endregion

            #region chuong trinh


            SqlCommand cmd = new SqlCommand();
            // The same command object is reused for every row. @ma_qs, @dien_giai and @User_id
            // come from the form and the user once; the rest change per row.
            cmd.CommandText = "Exec [dbo].[FXbtpbcc_Tao_F4] @Nam, @ky, @ma_dvcs, @tk_no, @tk_co, @ma_qs, @so_ct, @ngay_ct, @dien_giai, @User_id";
            cmd.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam;
            cmd.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = "";
            cmd.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = "";
            cmd.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = "";
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = frm.txtMa_qs.Text.Trim();
            cmd.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = "";
            cmd.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = DBNull.Value;
            cmd.Parameters.Add("@dien_giai", SqlDbType.NVarChar).Value = frm.txtdien_giai.Text;
            cmd.Parameters.Add("@User_id", SqlDbType.VarChar).Value = M_User_Id;

            int num = 0;
            double so_ct_double = 0;
            foreach (DataRowView row in rows)
            {
                // Each row gets the next number, starting at So_ct_num. For example, So_ct_num 15
                // and three tagged rows give 15, 16 and 17.
                so_ct_double = frm.So_ct_num + num++;
                so_ct = String.Format(frm.So_ct_format, so_ct_double);
                // The formatted number is trimmed and then left-padded with spaces to
                // So_ct_length. With length 6, "16" becomes four spaces followed by 16. A longer
                // result is left as it is.
                so_ct = so_ct.Trim().PadLeft(frm.So_ct_length);
                
                cmd.Parameters["@Nam"].Value = row["nam"].ToString().Trim();
                cmd.Parameters["@ky"].Value = row["ky"].ToString().Trim();
                // The posting date is the end of the row's own year and period, not the static
                // ones. It replaces the DBNull placeholder set above.
                cmd.Parameters["@ngay_ct"].Value = LorlaNor.NgayTC.EndOfPeriod(Convert.ToInt16(row["nam"]),Convert.ToInt16(row["ky"]));                
                cmd.Parameters["@ma_dvcs"].Value = row["ma_dvcs"].ToString().Trim();
                cmd.Parameters["@tk_no"].Value = row["tk_cp"].ToString().Trim();
                cmd.Parameters["@tk_co"].Value = row["tk_kh"].ToString().Trim();
                cmd.Parameters["@so_ct"].Value = so_ct;

                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
            ExMessageBox.Show(256, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            oBrowse_CTRL_R(null, null);
            #endregion

        }

        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            #region bat tat phim

            // Escape is marked handled and closes the browse window. Run then continues past
            // ShowDialog.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                (sender as Window).Close();
                return;
            }

            // Modifiers must be exactly Control, so Ctrl+Shift+A does nothing. These keys are not
            // marked handled, so the grid can also react to them.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A)) SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U)) SelectAll(false);
            }

            // Space with no modifier toggles the active row's tag. It is marked handled so the
            // grid does not also process the key.
            if (Keyboard.Modifiers == ModifierKeys.None && Keyboard.IsKeyDown(Key.Space))
            {
                e.Handled = true;
                SelectEntry();
            }

            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    // F4 and F8 call the button handlers directly, with null arguments, which
                    // those handlers do not read.
                    case Key.F4:
                        newButton_Click(null, null);
                        break;
                    case Key.F8:
                        delButton_Click(null, null);
                        break;
                    default: break;
                }
            }
            #endregion
        }

        private void SelectEntry()
        {            
            DataRecord record = (oBrowse.DataGrid.ActiveRecord as DataRecord);
            // Summary, group and other non-data records have no tag to toggle, so the method
            // returns for them.
            if (record == null || record.RecordType != RecordType.DataRecord) return;

            Cell zCell = record.Cells["tag"];
            // An empty tag becomes false on the first toggle, and a set tag is inverted. For
            // example, null goes to false and then to true.
            if (zCell.Value == null || zCell.Value is DBNull)
            {
                zCell.Value = false;
            }
            else
            {
                zCell.Value = !(bool)zCell.Value;
            }
        }

        private void SelectAll(bool tag)
        {
            DataView dv = oBrowse.DataGrid.DataSource as DataView;
            // Writes the tag on every row of the grid's current view.
            foreach (DataRowView row in dv) row["tag"] = tag;
        }

        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        #region xoa
        private void oBrowse_F8(object sender, EventArgs e)
        {
            #region kiem tra
            if (dt.Rows.Count == 0)
            {
                ExMessageBox.Show(1635, StartupBase.SysObj, "Không có số liệu kết chuyển!"
                    , "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Compares periods as month counts, year times twelve plus month. For example, a
            // closing month 3 of year Y with nam = Y and ky = 3 gives equal totals and is refused,
            // while ky = 4 is one more and passes.
            int m = M_NGAY_DONG_SO.Month;
            int y = M_NGAY_DONG_SO.Year;
            if (nam * 12 + ky <= y * 12 + m)
            {
                ExMessageBox.Show(1640, StartupBase.SysObj, "Số liệu đã khóa sổ không xóa được!"
                    , "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (ExMessageBox.Show(1645, StartupBase.SysObj, "Xóa bút toán kết chuyển kỳ [" + string.Format("{0:00}", ky) + "]?"
                , "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No) return;

            DateTime det_ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod((int)nam, (int)ky);
            DateTime det_ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod((int)nam, (int)ky);

            SqlCommand cmd = new SqlCommand();
            // Deletes every PK6 entry in ct00 dated inside the chosen period, whatever unit or
            // account it belongs to. ma_ct is trimmed on the database side before the comparison.
            cmd.CommandText = "delete from ct00 where(ngay_ct between @ngay_ct1 and @ngay_ct2) and (LTRIM(RTRIM(ma_ct)) = @ma_ct)";
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = det_ngay_ct1;
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = det_ngay_ct2;
            cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "PK6";
            // Any non-negative result counts as done, including zero deleted rows.
            if (SysObj.ExcuteNonQuery(cmd) >= 0)
                ExMessageBox.Show(1650, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            #endregion
        }
        #endregion


    }
}
