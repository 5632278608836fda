/*
 * Lets the user attach the rows ticked in GrdCt to the record that is active in StartUp.oBrowse,
 * keyed by its ma_vv_gt, for a validity range that starts at txtNgay_hl1 and can end at
 * txtNgay_hl2. The caller sets iNam and iKy before showing the form: Form_Loaded uses them to
 * prefill the start date, and _CheckValid uses them to bound both dates. On OK, mode "1" in txtXL
 * refuses the whole batch if any ticked code already overlaps the range in dmvvvv. Any other mode
 * first deletes the assignments active at the end of the period, then inserts. Each inserted row
 * goes into the table from StartUp.GetRow and into the database, and that table is handed back
 * through StartUp.LastEditTable. Tick state lives in the boolean tag column, which the keyboard,
 * header-checkbox and select-all handlers all share.
 */
using System;
using System.Data;
using System.Windows;
using System.Data.SqlClient;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Linq;
using Infragistics.Windows.Editors;
using LorlaNor;
using LordeVik;
using SmErrorLib;
using System.Windows.Input;
using System.Data.OleDb;

namespace CODMPBVV
{
	/// <summary>
	/// Interaction logic for FrmCapNhat.xaml
	/// </summary>
	public partial class FrmCapNhat : JalroTra.Form
	{
        public bool IsOk = false;
        /// <summary>
        /// Header checkbox, captured when it loads; it stays null until then, and SelectAll keeps
        /// it in step with the rows.
        /// </summary>
        private System.Windows.Controls.CheckBox allBox;
        /// <summary>
        /// Set on OK to the trimmed ma_vv_gt of the active browse record.
        /// </summary>
        public string ma_vv_tt = string.Empty;
        /// <summary>
        /// Year and period (month) of the working period, set by the caller before the form loads;
        /// a period outside 1–12 makes the parse in Form_Loaded throw.
        /// </summary>
        public int iNam;
        public int iKy;
        /// <summary>
        /// Last non-empty processing mode, used by txtXL_TextChanged to refill the box when it is
        /// cleared.
        /// </summary>
        public string sXL = "1";
		public FrmCapNhat() {
			this.InitializeComponent();
		}

        private void Form_Loaded(object sender, RoutedEventArgs e) {
            SysFunc.LoadIcon(this);
            string sKy = string.Empty;
            // Pads the period to two digits (3 becomes "03") so the string parses as
            // year-month-01, the first day of the period.
            if (this.iKy.ToString().Length < 2) sKy = "0" + this.iKy.ToString(); else sKy = this.iKy.ToString();
            DateTime d1 = DateTime.Parse(this.iNam.ToString() + "-" + sKy + "-01");
            this.txtNgay_hl1.Value = d1;
            this.txtNgay_hl1.Focus(); 
        }
        private void allBox_Loaded(object sender, RoutedEventArgs e) {
            allBox = sender as System.Windows.Controls.CheckBox;
        }
        //===============================================================
        // Ham kiem tra dieu khien nhap du lieu hop le
        //===============================================================
        private bool _CheckValid()  {

            // On the first rule that fails, returns false and focuses the offending box. The start
            // date must be present, must be the first of a month and must not be after the working
            // period. Any end date must be a month end, must not be before the start and must not
            // be before the working period.
            if (txtNgay_hl1.Value == null || txtNgay_hl1.Value.ToString().Trim() == "") {
                ExMessageBox.Show(1505, StartupBase.SysObj, "Chưa nhập hiệu lực từ ngày!", StartUp.AppCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_hl1.Focus();
                return false;
            }
            DateTime dNgay_hl1 = DateTime.Parse(this.txtNgay_hl1.Value.ToString());
            // The day is read from the first two characters of the value's string form, so this
            // relies on a day-first format such as dd/MM/yyyy.
            if (this.txtNgay_hl1.Value.ToString().Substring(0, 2) != "01") {
                ExMessageBox.Show(20, StartupBase.SysObj, "Hiệu lực từ ngày phải là ngày đầu kỳ!", StartUp.AppCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_hl1.Focus();
                return false;
            } else if (dNgay_hl1.Year == this.iNam && dNgay_hl1.Month > this.iKy || dNgay_hl1.Year > this.iNam) {
                ExMessageBox.Show(201, StartupBase.SysObj, "Ngày hiệu lực không hợp lệ!", StartUp.AppCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_hl1.Focus();
                return false;
            }
            if (this.txtNgay_hl2.Value != null) {
                DateTime dNgay_hl2 = DateTime.Parse(this.txtNgay_hl2.Value.ToString());
                // Month and year are cut from positions 3–4 and 6–9 of the string, again assuming
                // dd/MM/yyyy, to find that month's last day; for month 2 of a leap year that is
                // "29", which the first two characters must match.
                string sngay2 = ((object)this.txtNgay_hl2.Value).ToString().Substring(3, 2);
                string snam = ((object)this.txtNgay_hl2.Value).ToString().Substring(6, 4);
                string slastday = DateTime.DaysInMonth(int.Parse(snam), int.Parse(sngay2)).ToString();                                
                if (this.txtNgay_hl2.Value.ToString().Substring(0, 2) != slastday) {                    
                    ExMessageBox.Show(24, StartupBase.SysObj, "Hiệu lực đến ngày phải là ngày cuối kỳ!", StartUp.AppCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_hl2.Focus();
                    return false;
                }
                if (dNgay_hl2 < dNgay_hl1) {
                    ExMessageBox.Show(38, StartupBase.SysObj, "Hiệu lực đến ngày phải lớn hơn hiệu lực từ ngày!", StartUp.AppCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_hl2.Focus();
                    return false;
                }
                // Mirrors the start check: the end may not fall in an earlier month of the working
                // year or in any earlier year, so a valid range always covers the working period.
                if (dNgay_hl2.Year == this.iNam && dNgay_hl2.Month < this.iKy || dNgay_hl2.Year < this.iNam) {
                    ExMessageBox.Show(241, StartupBase.SysObj, "Hiệu lực đến ngày không hợp lệ!", StartUp.AppCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_hl2.Focus();
                    return false;
                }
            }
            return true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)  {
            if (_CheckValid()) {
                // Ticked rows are those whose tag reads "True"; the Count guard is needed because
                // CopyToDataTable throws on an empty sequence, so with nothing ticked copy stays
                // an empty table.
                DataView view = this.GrdCt.DataSource as DataView;
                DataTable copy = new DataTable();
                if (view.Table.Select().Where(x => x["tag"].ToString() == "True").ToList().Count > 0)
                    copy = view.Table.Select().Where(x => x["tag"].ToString() == "True").CopyToDataTable();
                if (copy.Rows.Count > 0) {
                    // Without an active data record in the browse grid there is no ma_vv_gt to
                    // attach to, so the form stays open without saving.
                    if (StartUp.oBrowse.ActiveRecord == null) return;
                    if (StartUp.oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
                    try {
                        DataRecord currentRecord = StartUp.oBrowse.ActiveRecord;
                        DataTable sourceTable = StartUp.GetRow(StartUp.sqlTableView);
                        ma_vv_tt = currentRecord.Cells["ma_vv_gt"].Value.ToString().Trim();
                        // Mode "1" adds to the existing assignments; every ticked code is checked
                        // before anything is inserted, so one overlap stops the whole batch.
                        if (this.txtXL.Text.Trim() == "1") { // Them moi
                            bool bInsert = true;
                            foreach (DataRow sourceRow in copy.Rows) {
                                string ma_vv = sourceRow["ma_vv"].ToString().Trim();
                                
                                string sql = "SELECT TOP 1 1 FROM dmvvvv";
                                sql = sql + " WHERE ma_vv_gt = @ma_vv_gt";
                                sql = sql + " AND ma_vv = @ma_vv";
                                // With no end date, any existing assignment that is open-ended or
                                // ends on or after the new start overlaps the new open range;
                                // dates are compared as yyyyMMdd literals.
                                if (this.txtNgay_hl2.Value == null)
                                    sql = sql + " AND (ngay_hl2>='" + String.Format("{0:yyyyMMdd}", (DateTime)this.txtNgay_hl1.Value) + "' OR ngay_hl2 IS NULL)";
                                else {
                                    // With an end date, an existing assignment counts as a
                                    // duplicate when it starts on or before that end date and ends
                                    // on or after the start date, or is open-ended.
                                    sql = sql + " AND (ngay_hl1 <= '" + String.Format("{0:yyyyMMdd}", (DateTime)this.txtNgay_hl2.Value) + "')";
                                    sql = sql + " AND (ngay_hl2 >= '" + String.Format("{0:yyyyMMdd}", (DateTime)this.txtNgay_hl1.Value) + "' OR ngay_hl2 IS NULL)";
                                }
                                SqlCommand sqlCommand = new SqlCommand();
                                sqlCommand.CommandText = sql;
                                sqlCommand.Parameters.AddWithValue("@ma_vv_gt", currentRecord.Cells["ma_vv_gt"].Value.ToString().Trim());
                                sqlCommand.Parameters.AddWithValue("@ma_vv", ma_vv);
                                DataTable tbl = StartupBase.SysObj.ExcuteReader(sqlCommand).Tables[0];
                                // On a hit, the ticks are cleared, the first row is reselected and
                                // the method returns before Close, so the user can adjust and
                                // retry.
                                if (tbl.Rows.Count != 0) {
                                    ExMessageBox.Show(1223, StartupBase.SysObj, "Mã dự án [" + ma_vv + "] đã tồn tại!");
                                    bInsert = false; 
                                    SelectAll(this.GrdCt, false);
                                    this.GrdCt.Records[0].IsSelected = true;
                                    this.GrdCt.Records[0].IsActive = true;
                                    return;
                                }
                            }
                            if (bInsert) {
                                foreach (DataRow sourceRow in copy.Rows) {
                                    // Each new row is added to sourceTable for the caller and also
                                    // written to StartUp.sqlTableName; ngay_hl2 is left unset when
                                    // there is no end date.
                                    DataRow newRow = sourceTable.NewRow();
                                    newRow["ngay_hl1"] = this.txtNgay_hl1.Value;
                                    if (this.txtNgay_hl2.Value != null)
                                        newRow["ngay_hl2"] = this.txtNgay_hl2.Value;
                                    newRow["ma_vv"] = sourceRow["ma_vv"].ToString();
                                    newRow["ma_vv_gt"] = currentRecord.Cells["ma_vv_gt"].Value.ToString().Trim();
                                    // Xử lý chung
                                    newRow["date"] = System.DateTime.Now;
                                    newRow["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                                    newRow["user_id"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                                    newRow["date0"] = System.DateTime.Now;
                                    newRow["time0"] = System.DateTime.Now.ToString("HH:mm:ss");
                                    newRow["user_id0"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                                    newRow["ten_vv2"] = sourceRow["ten_vv2"].ToString().Trim();
                                    sourceTable.Rows.Add(newRow);
                                    LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newRow, StartupBase.SysObj, "id");
                                }
                            }
                        } else {
                            // Any other mode replaces. sNgay is the last day of the working period
                            // as yyyyMMdd (period 2 of a leap year ends in "0229"). Every
                            // assignment of this ma_vv_gt that is active on that day is deleted
                            // before the ticked codes are inserted.
                            string sMonth = this.iKy.ToString();
                            if (sMonth.Length < 2)
                                sMonth = "0" + sMonth;
                            string sNgay = this.iNam.ToString() + sMonth + DateTime.DaysInMonth(this.iNam, this.iKy).ToString();
                            string sDelSql = "DELETE FROM dmvvvv";
                            sDelSql = sDelSql + " WHERE ma_vv_gt = @ma_vv_gt";
                            sDelSql = sDelSql + " AND (ngay_hl1 <= '" + sNgay + "')";
                            sDelSql = sDelSql + " AND (ngay_hl2 >= '" + sNgay + "' OR ngay_hl2 IS NULL)";
                            SqlCommand sqlCommand1 = new SqlCommand();
                            sqlCommand1.CommandText = sDelSql;
                            sqlCommand1.Parameters.AddWithValue("@ma_vv_gt", currentRecord.Cells["ma_vv_gt"].Value.ToString().Trim());
                            StartupBase.SysObj.ExcuteScalar(sqlCommand1);
                            foreach (DataRow sourceRow in copy.Rows) {
                                DataRow newRow = sourceTable.NewRow();
                                newRow["ngay_hl1"] = this.txtNgay_hl1.Value;
                                if (this.txtNgay_hl2.Value != null)
                                    newRow["ngay_hl2"] = this.txtNgay_hl2.Value;
                                newRow["ma_vv"] = sourceRow["ma_vv"].ToString();
                                newRow["ma_vv_gt"] = currentRecord.Cells["ma_vv_gt"].Value.ToString().Trim();
                                // Xử lý chung
                                newRow["date"] = System.DateTime.Now;
                                newRow["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                                newRow["user_id"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                                newRow["date0"] = System.DateTime.Now;
                                newRow["time0"] = System.DateTime.Now.ToString("HH:mm:ss");
                                newRow["user_id0"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                                newRow["ten_vv2"] = sourceRow["ten_vv2"].ToString().Trim();
                                sourceTable.Rows.Add(newRow);
                                LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newRow, StartupBase.SysObj, "id");
                            }
                        }
                        // Afterwards, all dmvvvv rows of this ma_vv_gt get the server's current
                        // date and time, not only the new ones.
                        SqlCommand sqlCommand2 = new SqlCommand();
                        string sql01 = "UPDATE dmvvvv SET date = CONVERT(VARCHAR,GETDATE(),111),time = CONVERT(VARCHAR,GETDATE(),108)";
                        sql01 = sql01 + " WHERE ma_vv_gt=@ma_vv_gt";
                        sqlCommand2.CommandText = sql01;
                        sqlCommand2.Parameters.AddWithValue("@ma_vv_gt", currentRecord.Cells["ma_vv_gt"].Value.ToString().Trim());
                        StartupBase.SysObj.ExcuteScalar(sqlCommand2);
                        // Hands the updated table back to the caller through StartUp.
                        StartUp.LastEditTable = sourceTable;
                    } catch (Exception exc)  {
                        // Errors are logged and not rethrown; control then falls through to Close.
                        ErrorLog.CatchMessage(exc);
                    }
                } else {
                    // With nothing ticked, the form stays open and the grid's first record is made
                    // active.
                    ExMessageBox.Show(26, StartupBase.SysObj, "Bạn phải chọn ít nhất 1 dự án trực tiếp!", StartUp.AppCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.GrdCt.Focus();
                    this.GrdCt.Records[0].IsActive = true;
                    return;
                }
            } else return;
            this.Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e) {
            this.Close();
        }


        /// <summary>
        /// Ctrl+A ticks every row, Ctrl+U clears every tick, and Space with no modifier toggles the
        /// active row.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)  {
            XamDataGrid grid = sender as XamDataGrid;
            if (Keyboard.Modifiers == ModifierKeys.Control) {
                if (e.Key == Key.A) SelectAll(grid, true);
                if (e.Key == Key.U) SelectAll(grid, false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space) SelectEntry(grid);
        }

        private void SelectEntry(XamDataGrid grid)  {
            DataRecord current = grid.ActiveRecord as DataRecord;
            if (current == null) return;
            if (current.RecordType != RecordType.DataRecord) return;
            DataRowView row = current.DataItem as DataRowView;
            // The cast needs tag to hold a boolean; a DBNull value would throw here.
            bool tag = !(bool)row["tag"];
            row["tag"] = tag;
        }

        private void SelectAll(XamDataGrid grid, bool tag) {
            DataRecord current;
            // Writes through each record's DataRowView, so the change reaches the underlying
            // table, and the header checkbox is then set to match.
            for (int i = 0; i < grid.Records.Count; i++) {
                current = grid.Records[i] as DataRecord;
                (current.DataItem as DataRowView)["tag"] = tag;
            }
            if (allBox != null) allBox.IsChecked = tag;
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)  {
            var chkSelect = sender as System.Windows.Controls.CheckBox;
            DataView view = this.GrdCt.DataSource as DataView;
            bool tag;
            // IsChecked is nullable; only a definite true ticks the rows, so the indeterminate
            // state clears them.
            tag = (bool)(chkSelect.IsChecked == true && chkSelect.IsChecked != null);
            foreach (DataRowView row in view) row["tag"] = tag;
        }

        private void grb2_GotFocus(object sender, RoutedEventArgs e)  {
            this.GrdCt.Records[0].IsSelected = true;
            this.GrdCt.Records[0].IsActive = true;
            // The handler unsubscribes itself, so the first grid record is selected only the first
            // time the group gets focus.
            grb2.GotFocus -= grb2_GotFocus;
        }

        private void txtXL_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)  {
            // An emptied box is refilled with the previous mode, so sXL keeps the last non-empty
            // mode.
            if (this.txtXL.Text.Trim() == string.Empty)  {
                ExMessageBox.Show(28, StartupBase.SysObj, "Xử lý không được trống!");
                this.txtXL.Text = this.sXL;
            }
            this.sXL = this.txtXL.Text.Trim();
        }
    }
}
