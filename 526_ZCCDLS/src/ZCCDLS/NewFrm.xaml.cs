/*
 * Provides the add, edit and view dialog for one record keyed by a document date (ngay_ct) and a
 * project code (ma_vv), holding a document number and three amounts. The constructor takes the
 * record to show from the shared browse grid in StartUp, and Form_Loaded copies its cells into the
 * editors according to StartUp.currActionTask. OK validates the input, rejects a duplicate
 * date/code pair, and runs the zccdls_update procedure with mode 0 for Add or 1 for Edit. After an
 * Add the whole view table is reloaded into the grid; after an Edit the current grid record's
 * cells are overwritten in place. The original date, the original code and the key string captured
 * at load time are the state that links loading to saving.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using SmDefine;
using LordeVik;
using LorlaNor;
using SmReport;
using SysLib;
using System.Data.SqlClient;
using System.Windows.Threading;
using SmErrorLib;

namespace ZCCDLS
{
    public partial class NewFrm : FormFilter, IComponentConnector
    {
        #region Khai báo biến để xác định form sửa
        /// <summary>
        /// Dependency property backing currRecord, with a default of null. It holds the grid record
        /// whose cells fill the form and, in Edit, receive the saved values.
        /// </summary>
        public static readonly DependencyProperty currRecordProperty =
           DependencyProperty.Register("currRecord", typeof(DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));

        public DataRecord currRecord
        {
            get { return (DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }
        #endregion
        /// <summary>
        /// Language option read in Form_Loaded. Only txtMaVV_LostFocus uses it, to choose between
        /// ten_vv and ten_vv2; the loading code checks StartupBase.M_LAN instead.
        /// </summary>
        private string M_LAN = string.Empty;
        /// <summary>
        /// Edit-mode flag object taken from the XAML resources in the constructor and toggled
        /// through EnableEditMode.
        /// </summary>
        private EditModeBindingObject FormInEditMode;


        public DateTime ngay_ct_old;
        /// <summary>
        /// Load-time key, formed from the date as yyyyMMdd followed by the trimmed project code, so
        /// a code DA01 gives the eight date digits followed by DA01.
        /// </summary>
        public string listkeyold = string.Empty;
        /// <summary>
        /// Save-time key built the same way; in Edit, the duplicate check runs only when it differs
        /// from listkeyold.
        /// </summary>
        public string listkeynew = string.Empty;
        public string ma_vv_old = string.Empty;


        /// <summary>
        /// Chooses the record to edit before the form loads, so currRecord is already set when
        /// Form_Loaded reads it.
        /// </summary>
        public NewFrm()
        {
            InitializeComponent();
            // FindResource throws if the IsInEditMode resource is missing from the XAML, so the
            // constructor fails at this point in that case.
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            BindingSysObj = StartupBase.SysObj;
            //Lấy dữ liệu dòng hiện tại
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
            {
                // Uses the browse's active record only when one exists and its Index is not -1.
                currRecord = StartUp.oBrowse.ActiveRecord;
            }
            else
            {
                // Otherwise falls back to the grid's first record and also makes it active, so the
                // grid shows the row being edited. With an empty grid currRecord stays null and no
                // fields are filled.
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
        }
        #region Khởi tạo Form, load dữ liệu
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The column lengths come from the view table. The so_ct length set here is also the
            // width that the save code pads the document number to.
            DataTable my_dt = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableView);
            //Lấy thông tin về số chứng từ của form ZCCDLS
            txtso_ct.MaxLength = ListFunc.GetLengthColumn(my_dt, "so_ct");
            //Gán ngôn ngữ của ứng dụng
            M_LAN = BindingSysObj.GetOption("M_LAN").ToString();
            //định dạng biến
            this.txttien_cdt.Format = StartUp.M_IP_TIEN;
            this.txttien_giu.Format = StartUp.M_IP_TIEN;
            this.txttien_tu.Format = StartUp.M_IP_TIEN;

            //Load icon cho form
            SysFunc.LoadIcon(this);
            // Any exception while filling fields, such as a DBNull cell passed to
            // Convert.ToDateTime, is logged, and the form stays open with whatever was filled so
            // far.
            try
            {
                //Phụ thuộc vào kiểu thao tác: Sửa, thêm , xóa
                switch (StartUp.currActionTask)
                {
                    //Thao tác thêm
                    case ActionTask.Add:
                        #region code them moi
                        // Add pre-fills the editors from the current record as a template but does
                        // not set ngay_ct_old or ma_vv_old; the Add save sends the new date and an
                        // empty code as the old values.
                        if (currRecord != null)
                        {
                            if (currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                            {
                                //Gán dữ liệu từ bản ghi vào Form
                                this.txtngay_ct.dValue = Convert.ToDateTime(currRecord.Cells["ngay_ct"].Value);
                                // The number is trimmed for display; the save pads it back to
                                // MaxLength.
                                this.txtso_ct.Text = currRecord.Cells["so_ct"].Value.ToString().Trim();
                                this.txtMaVV.Text = currRecord.Cells["ma_vv"].Value.ToString();
                                this.txttien_cdt.Value = Convert.ToDecimal(currRecord.Cells["tien_cdt"].Value);
                                this.txttien_giu.Value = Convert.ToDecimal(currRecord.Cells["tien_giu"].Value);
                                this.txttien_tu.Value = Convert.ToDecimal(currRecord.Cells["tien_tu"].Value);
                                // Language "V" shows ten_vv and any other value shows ten_vv2,
                                // read straight from the underlying DataRowView.
                                this.lbTenVV.Text = (StartupBase.M_LAN.Equals("V")) ? (currRecord.DataItem as System.Data.DataRowView)["ten_vv"].ToString() : (currRecord.DataItem as System.Data.DataRowView)["ten_vv2"].ToString();
                            }
                        }
                        //Đưa trỏ lệnh vào TextBox ngay_ct
                        this.txtngay_ct.Focus();
                        #endregion
                        break;
                    //Thao tác sửa
                    case ActionTask.Edit:

                        #region code sua
                        // Edit fills the same fields as Add and also remembers the original date
                        // and code for the update call.
                        if (currRecord != null)
                        {
                            if (currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                            {
                                // Gán dữ liệu 
                                this.txtngay_ct.dValue = Convert.ToDateTime(currRecord.Cells["ngay_ct"].Value);
                                this.txtso_ct.Text = currRecord.Cells["so_ct"].Value.ToString().Trim();
                                this.txtMaVV.Text = currRecord.Cells["ma_vv"].Value.ToString();
                                this.txttien_cdt.Value = Convert.ToDecimal(currRecord.Cells["tien_cdt"].Value);
                                this.txttien_giu.Value = Convert.ToDecimal(currRecord.Cells["tien_giu"].Value);
                                this.txttien_tu.Value = Convert.ToDecimal(currRecord.Cells["tien_tu"].Value);
                                this.lbTenVV.Text = (StartupBase.M_LAN.Equals("V")) ? (currRecord.DataItem as System.Data.DataRowView)["ten_vv"].ToString() : (currRecord.DataItem as System.Data.DataRowView)["ten_vv2"].ToString();
                                // Captured from the editors right after filling, so they hold the
                                // stored values before any user change.
                                this.ngay_ct_old = txtngay_ct.dValue;
                                this.ma_vv_old = txtMaVV.Text;
                            }
                        }
                        this.txtngay_ct.Focus();
                        #endregion
                        break;

                    //Thao tác xem
                    case ActionTask.View:
                        #region code xem
                        // View fills the fields like Edit but saves nothing on OK, because the
                        // save switch has no View case.
                        if (currRecord != null)
                        {
                            if (currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                            {
                                //Gán dữ liệu cho form
                                this.txtngay_ct.dValue = Convert.ToDateTime(currRecord.Cells["ngay_ct"].Value);
                                this.txtso_ct.Text = currRecord.Cells["so_ct"].Value.ToString().Trim();
                                this.txtMaVV.Text = currRecord.Cells["ma_vv"].Value.ToString();
                                this.txttien_cdt.Value = Convert.ToDecimal(currRecord.Cells["tien_cdt"].Value);
                                this.txttien_giu.Value = Convert.ToDecimal(currRecord.Cells["tien_giu"].Value);
                                this.txttien_tu.Value = Convert.ToDecimal(currRecord.Cells["tien_tu"].Value);
                                this.lbTenVV.Text = (StartupBase.M_LAN.Equals("V")) ? (currRecord.DataItem as System.Data.DataRowView)["ten_vv"].ToString() : (currRecord.DataItem as System.Data.DataRowView)["ten_vv2"].ToString();
                                this.ngay_ct_old = txtngay_ct.dValue;
                                this.ma_vv_old = txtMaVV.Text;
                            }
                        }
                        // View locks the date and document number; the record is only shown, and
                        // OK saves nothing for it.
                        this.txtngay_ct.IsReadOnly = true;
                        this.txtso_ct.IsReadOnly = true;
                        // Queued at Background priority, so the button type change runs after this
                        // handler and after pending higher-priority dispatcher work.
                        this.Dispatcher.BeginInvoke((Action)(() => _confirmGridview.ButtonType = 0 /* ButtonTypes.Delete */), DispatcherPriority.Background);

                        #endregion
                        break;

                }
                // Computed after the switch for every action. For Add with no record it holds the
                // editor's default date and an empty code.
                listkeyold = txtngay_ct.dValue.ToString("yyyyMMdd").Trim() + txtMaVV.Text.Trim();

            }
            catch (Exception exc)
            {
                // Errors are logged rather than rethrown, so loading never closes the form.
                ErrorLog.CatchMessage(exc);
            }


        }
        /// <summary>
        /// Sets the shared edit-mode flag object that the XAML resource exposes.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        #endregion


        /// <summary>
        /// The form closes only when validation passes and the action branch finishes. A duplicate
        /// code returns early and an exception is logged, and in both cases the form stays open.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckValid())
                {
                    SqlCommand myCommand;
                    // Any action other than Add or Edit, including View, skips straight to Close.
                    switch (StartUp.currActionTask)
                    {
                        #region Thêm mới

                        case ActionTask.Add:
                            // Add always checks the exact (date, code) pair against the table
                            // before inserting.
                            if (CheckTrungMa(this.txtngay_ct.dValue, this.txtMaVV.Text.Trim()))
                            {
                                ExMessageBox.Show(5, StartupBase.SysObj, "Mã đã có!", "Fast Accounting 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                            //Tạo câu lệnh thêm mới
                            myCommand = new SqlCommand();
                            // The procedure receives its arguments by position, so the parameter
                            // order here must match the call text.
                            myCommand.CommandText = @"Exec [dbo].[zccdls_update] @mode, @ngay_ct, @ngay_ct_old, @so_ct, @ma_vv, @ma_vv_old, @tien_cdt, @tien_giu, @tien_tu, @user_id";
                            // Mode 0 selects insert.
                            myCommand.Parameters.Add("@mode", SqlDbType.Int).Value = 0;
                            myCommand.Parameters.Add("@ngay_ct", SqlDbType.DateTime).Value = txtngay_ct.dValue;
                            // For Add the old date equals the new date and the old code is empty.
                            myCommand.Parameters.Add("@ngay_ct_old", SqlDbType.DateTime).Value = txtngay_ct.dValue;
                            // PadLeft right-aligns the number to MaxLength: with MaxLength 8, "12"
                            // becomes six spaces followed by "12". Text that is already longer is
                            // left unchanged. Unlike Edit, the text is not trimmed first.
                            myCommand.Parameters.Add("@so_ct", SqlDbType.Char).Value = this.txtso_ct.Text.PadLeft(this.txtso_ct.MaxLength,' ');
                            myCommand.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = this.txtMaVV.Text.Trim();
                            myCommand.Parameters.Add("@ma_vv_old", SqlDbType.VarChar).Value = "";
                            myCommand.Parameters.Add("@tien_cdt", SqlDbType.Decimal).Value = this.txttien_cdt.nValue;
                            myCommand.Parameters.Add("@tien_giu", SqlDbType.Decimal).Value = this.txttien_giu.nValue;
                            myCommand.Parameters.Add("@tien_tu", SqlDbType.Decimal).Value = this.txttien_tu.nValue;
                            myCommand.Parameters.Add("@user_id", SqlDbType.Int).Value = StartUp.M_User_Id;
                            //Thực thi câu lệnh
                            StartupBase.SysObj.ExcuteNonQuery(myCommand);

                            //Đẩy dữ liệu ra gridview
                            myCommand = new SqlCommand("SELECT * FROM " + StartUp.sqlTableView);
                            // Reloads the entire view table and rebinds the grid, rather than
                            // adding one row.
                            StartUp.dt = StartupBase.SysObj.ExcuteReader(myCommand).Tables[0];
                            // The same three-column sort is set on the table view and on the
                            // browse view.
                            StartUp.dt.DefaultView.Sort = "ngay_ct,ma_vv,so_ct";
                            StartUp.oBrowse.frmBrw.oBrowse.DataSource = StartUp.dt.DefaultView;
                            StartUp.oBrowse.ObrowseView.Sort = "ngay_ct,ma_vv,so_ct";

                            // Single quotes are doubled so that the code is a valid string literal
                            // in the DataTable.Select filter. For O'K the filter reads ma_vv =
                            // 'O''K'.
                            DataRow[] drs = StartUp.dt.Select("ma_vv = '"+this.txtMaVV.Text.Trim().Replace("'", "''")+"'");
                            if (drs.Length > 0)
                            {
                                DataRow dr = null;
                                foreach (DataRow drr in drs)
                                {
                                    // Exact DateTime equality, so a stored time-of-day part would
                                    // prevent a match. If several rows match, the last one wins.
                                    if (Convert.ToDateTime(drr["ngay_ct"]) == this.txtngay_ct.dValue) dr = drr;
                                }
                                if (dr != null)
                                {
                                    // Deferred to Background priority, so the grid has finished
                                    // rebinding to the new DataSource before the new row is made
                                    // active.
                                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                    {
                                        StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = dr;
                                    }));
                                }
                            }
                            break;
                        #endregion
                        #region Sửa
                        case ActionTask.Edit:
                            // Same key format as listkeyold. An unchanged date and code skip the
                            // duplicate check, so the record does not count as a duplicate of
                            // itself.
                            listkeynew = txtngay_ct.dValue.ToString("yyyyMMdd").Trim() + txtMaVV.Text.Trim();
                            if (!listkeynew.Equals(listkeyold))
                            {
                                if (CheckTrungMa(txtngay_ct.dValue, txtMaVV.Text.Trim()))
                                {
                                    ExMessageBox.Show(5, StartupBase.SysObj, "Mã đã có!", "Fast Accounting 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return;
                                }
                            }
                            //Tạo câu lệnh 
                            myCommand = new SqlCommand();
                            myCommand.CommandText = @"Exec [dbo].[zccdls_update] @mode, @ngay_ct, @ngay_ct_old, @so_ct, @ma_vv, @ma_vv_old, @tien_cdt, @tien_giu, @tien_tu, @user_id";
                            // Mode 1 selects update; the old date and old code come from the
                            // values captured when the form loaded.
                            myCommand.Parameters.Add("@mode", SqlDbType.Int).Value = 1;
                            myCommand.Parameters.Add("@ngay_ct", SqlDbType.DateTime).Value = txtngay_ct.dValue;
                            myCommand.Parameters.Add("@ngay_ct_old", SqlDbType.DateTime).Value = ngay_ct_old;
                            // Unlike Add, the number is trimmed before padding, so leading spaces
                            // the user typed are dropped.
                            myCommand.Parameters.Add("@so_ct", SqlDbType.Char).Value = this.txtso_ct.Text.Trim().PadLeft(this.txtso_ct.MaxLength,' ');
                            myCommand.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = this.txtMaVV.Text.Trim();
                            myCommand.Parameters.Add("@ma_vv_old", SqlDbType.VarChar).Value = ma_vv_old;
                            myCommand.Parameters.Add("@tien_cdt", SqlDbType.Decimal).Value = this.txttien_cdt.nValue;
                            myCommand.Parameters.Add("@tien_giu", SqlDbType.Decimal).Value = this.txttien_giu.nValue;
                            myCommand.Parameters.Add("@tien_tu", SqlDbType.Decimal).Value = this.txttien_tu.nValue;

                            myCommand.Parameters.Add("@user_id", SqlDbType.Int).Value = StartUp.M_User_Id;
                            //Thực thi câu lệnh
                            StartupBase.SysObj.ExcuteNonQuery(myCommand);

                            // Updates the shown record's cells directly instead of reloading the
                            // table, so the grid reflects the save without a new query.
                            currRecord.Cells["ngay_ct"].Value = txtngay_ct.dValue;
                            currRecord.Cells["so_ct"].Value = this.txtso_ct.Text.Trim().PadLeft(this.txtso_ct.MaxLength, ' ');
                            currRecord.Cells["ma_vv"].Value = this.txtMaVV.Text;
                            if (StartupBase.M_LAN.Equals("V"))
                            {
                                currRecord.Cells["ten_vv"].Value = this.lbTenVV.Text.Trim();
                            }
                            else
                            {
                                currRecord.Cells["ten_vv2"].Value = this.lbTenVV.Text.Trim();
                            }
                            // The amount cells receive the editors' Text, whereas the command
                            // above sent nValue.
                            currRecord.Cells["tien_cdt"].Value = this.txttien_cdt.Text;
                            currRecord.Cells["tien_giu"].Value = this.txttien_giu.Text;
                            currRecord.Cells["tien_tu"].Value = this.txttien_tu.Text;

                            // The date and time stamps come from the local clock and are set only
                            // on this in-place copy.
                            currRecord.Cells["date"].Value = DateTime.Now.Date; ;
                            currRecord.Cells["time"].Value = DateTime.Now.ToString("HH:mm:ss");
                            (currRecord.DataItem as System.Data.DataRowView)["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
                            break;
                        #endregion

                    }
                    // Reached after a completed Add or Edit, and immediately for View.
                    Close();

                }
            }
            catch (Exception exc)
            {
                // Failures from the database calls or the cell updates are logged, and the dialog
                // remains open.
                ErrorLog.CatchMessage(exc);
            }

        }
        #region Hàm kiểm tra tính hợp lệ: Không Null, không empty
        /// <summary>
        /// Checks the project code first and then the date. The first failure shows a message,
        /// moves focus to that editor and returns false.
        /// </summary>
        public bool CheckValid()
        {
            //Kiểm tra chưa chọn mã dự án
            if (string.IsNullOrEmpty(this.txtMaVV.Text.Trim()))
            {
                ExMessageBox.Show(10, StartupBase.SysObj, "Chưa vào mã dự án!", "Fast Accounting 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaVV.IsFocus = true;
                return false;
            }
            //Kiểm tra ngày chứng từ không hợp lệ
            if (string.IsNullOrEmpty(this.txtngay_ct.Text.Trim()) || !this.txtngay_ct.IsValueValid || this.txtngay_ct.dValue == DateTime.MinValue)
            {
                // Reached when the date text is empty, the editor reports an invalid value, or
                // dValue is DateTime.MinValue.
                ExMessageBox.Show(15, StartupBase.SysObj, "Ngày chứng từ không hợp lệ!", "Fast Accounting 11", MessageBoxButton.OK,
                                            MessageBoxImage.Asterisk);
                this.txtngay_ct.Focus();
                return false;
            }
            return true;
        }
        #endregion
        //kiểm tra xem ngày và mã dự án đã nhập chưa
        public bool CheckTrungMa(DateTime ngay_ct,string ma_vv)
        {
            // Counts the table rows with exactly this date and code. Any count above zero means
            // the pair is already taken.
            SqlCommand scom = new SqlCommand();
            scom.CommandText = "Select Count(1) From zccdls Where ngay_ct = @ngay_ct and ma_vv = @ma_vv";
            scom.Parameters.Add("@ngay_ct", SqlDbType.DateTime).Value = ngay_ct;
            scom.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = ma_vv;
            // ExcuteScalar's result is converted with Convert.ToInt32; a count of 0 returns false.
            int type = System.Convert.ToInt32(StartupBase.SysObj.ExcuteScalar(scom));
            if (type > 0)
                return true;
            else return false;
        }


        /// <summary>
        /// Empty Closed handler; closing the form runs no cleanup here.
        /// </summary>
        private void COVVSD0_Closed(object sender, EventArgs e)
        {
        }
        #region Tìm lại tên dự án khi gõ tham số (Mã dự án) ở Textbox.Lostfocus
        /// <summary>
        /// When the lookup produced no row, the previous name label is left unchanged.
        /// </summary>
        private void txtMaVV_LostFocus(object sender, RoutedEventArgs e)
        {
            // The name column follows M_LAN: "V" uses ten_vv and any other value uses ten_vv2.
            if (txtMaVV.RowResult != null)
            {
                if (M_LAN == "V")
                    lbTenVV.Text = txtMaVV.RowResult["ten_vv"].ToString();
                else
                    lbTenVV.Text = txtMaVV.RowResult["ten_vv2"].ToString();
            }
        }

        #endregion

        /// <summary>
        /// Closes without saving; no database call is made and currRecord is left untouched.
        /// </summary>
        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
