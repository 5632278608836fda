/*
 * Lets the user add, edit or view one row of the table named by StartUp.sqlTableName, keyed by
 * ma_dvcs, ma_ku, tk and a year derived from StartUp.M_NGAY_KY1. The constructor picks the grid
 * record to work from, and Form_Loaded fills the controls from it according to
 * StartUp.currActionTask. On OK, _confirmGridview_OnOk checks the inputs, looks for key clashes
 * through AddKeyFilter, then runs a parameterised UPDATE or INSERT. After a successful write it
 * copies the values back into the grid record or the shared StartUp.dt table so the browse grid
 * shows the change. The ma_dvcs_old, ma_kh_old and tk_old fields link loading and saving:
 * Form_Loaded captures them in Edit mode, and the save uses them to find the row being replaced.
 */
namespace CAKUSD0
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    using Infragistics.Windows.DataPresenter;

    using JalroTra;

    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : Form
    {
        #region Khai báo

        /// <summary>
        /// Bản ghi hiện hành
        /// </summary>
        public static readonly DependencyProperty currRecordProperty = DependencyProperty.Register("currRecord", typeof(DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));

        /// <summary>
        /// Bản ghi hiện hành
        /// </summary>
        public DataRecord currRecord
        {
            get { return (DataRecord)this.GetValue(currRecordProperty); }
            set { this.SetValue(currRecordProperty, value); }
        }

        // Giá trị cũ của  trường khoá
        private string ma_kh_old = string.Empty;

        /// <summary>
        /// Mã tài khoản cũ dùng để tìm
        /// </summary>
        private string tk_old = string.Empty;

        /// <summary>
        /// Mã dvcs cũ dùng để tìm
        /// </summary>
        private string ma_dvcs_old = string.Empty;

        // Biến hỗ trợ đa ngôn ngữ
        private string M_LAN = string.Empty;
        /// <summary>
        /// Shared edit-mode flag object taken from the XAML resources; EnableEditMode writes to it,
        /// and anything bound to that resource reacts to the change.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        #endregion

        /// <summary>
        /// Giá trị xác nhận có bấm cập nhật 
        /// Dùng lúc gọi popup để xác định phải load lại dữ liệu ở cha hay ko
        /// </summary>
        public bool IsChanged = false;

        #region Khởi tạo

        /// <summary>
        /// Khởi tạo form thêm mới tài khoản
        /// </summary>
        public NewFrm()
        {
            this.InitializeComponent();
            // The lookup must come after InitializeComponent, because the "IsInEditMode" resource
            // only exists once the XAML has loaded; FindResource throws if the key is missing.
            this.FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            this.BindingSysObj = StartupBase.SysObj;

            // Load current record
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
            {
                // An ActiveRecord whose Index is -1 is not taken as the current record, so the
                // code falls back to the first grid record below.
                this.currRecord = StartUp.oBrowse.ActiveRecord;
            }
            else
            {
                // If the grid has no records, currRecord stays null, and every branch of
                // Form_Loaded skips the fill and leaves the defaults in place.
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    this.currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    // Making the first record active keeps the grid selection in step with the
                    // record this form shows.
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
        }

        #endregion

        #region Load

        /// <summary>
        /// Load dữ liệu lên Form
        /// </summary>
        /// <param name="sender">Sender mặc định</param>
        /// <param name="e">E mặc định</param>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Held in the form, but the language choices below read StartupBase.M_LAN instead.
            this.M_LAN = this.BindingSysObj.GetOption("M_LAN").ToString();

            // Đưa fortmat ra ở đây đẻ set 0 khử đuôi .00 = config sẵn khi rê nút 
            string ipTienNT = this.BindingSysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "";
            // These option strings set the display format of the four amount boxes; the two
            // foreign-currency boxes share one format and the two base-currency boxes share the
            // other.
            string ipTien = this.BindingSysObj.GetOption("M_IP_TIEN").ToString() ?? "";
            txtDuCoNT.Format = txtDuNoNT.Format = ipTienNT;
            txtDuCoVND.Format = txtDuNoVND.Format = ipTien;

            // Chuyển mã đơn vị cho mã đvcs được đặt ở mã ban đầu
            this.txtma_dvcs.Text = StartUp.M_MA_DVCS;
            this.lbTenDVCS.Text = StartUp.TenDVCS;

            // Load Icon
            LorlaNor.SysFunc.LoadIcon(this);

            // Theo trạng thái mà Load dữ liệu
            try
            {
                // txtma_dvcs has just been set from StartUp.M_MA_DVCS; the Add, Edit and View
                // branches below overwrite it with the record's ma_dvcs when a data record is
                // present.
                switch (StartUp.currActionTask)
                {
                    // Add copies only ma_dvcs, tk and the tk name from the current row, so a new
                    // entry starts under the same unit and tk while ma_ku, the other codes and the
                    // amounts stay blank.
                    case SmDefine.ActionTask.Add: // Thêm mới
                        {
                            if (currRecord != null)
                            {
                                if (currRecord.DataItem != null)
                                {
                                    if (currRecord.RecordType == RecordType.DataRecord)
                                    {
                                        // The row is read through the DataRowView behind the grid
                                        // record, which also gives access to ten_tk and ten_tk2.
                                        var data = currRecord.DataItem as System.Data.DataRowView;
                                        this.txtma_dvcs.Text = data["ma_dvcs"].ToString();
                                        this.txtMaTaiKhoan.Text = data["tk"].ToString();
                                        // With M_LAN "V" the ten_tk column is shown; any other
                                        // value shows ten_tk2.
                                        this.lbTenTaiKhoan.Text = (StartupBase.M_LAN.Equals("V")) ? data["ten_tk"].ToString() : data["ten_tk2"].ToString();
                                    }
                                }
                            }

                            // Focus goes to the first field still needing input: the unit code if
                            // it is blank, otherwise the tk box.
                            if (this.txtma_dvcs.Text.Trim() == "")
                                this.txtma_dvcs.IsFocus = true;
                            else
                                this.txtMaTaiKhoan.IsFocus = true;
                            break;
                        }

                    // Edit fills every field and also stores the original key parts, which the
                    // save later uses to find and overwrite this exact row.
                    case SmDefine.ActionTask.Edit:
                        {
                            if (currRecord != null)
                            {
                                if (currRecord.DataItem != null)
                                {
                                    if (currRecord.RecordType == RecordType.DataRecord)
                                    {
                                        // tk_old, ma_kh_old and ma_dvcs_old are set only here. In
                                        // Add they stay empty, so the old key built on save can
                                        // never match a fully entered new key.
                                        this.txtMaTaiKhoan.Text = tk_old = currRecord.Cells["tk"].Value.ToString();
                                        this.txtMaKu.Text = ma_kh_old = currRecord.Cells["ma_ku"].Value.ToString();
                                        this.txtSoHD.Text = currRecord.Cells["ma_hd"].Value.ToString();
                                        this.txtMaVV.Text = currRecord.Cells["ma_vv"].Value.ToString();
                                        this.txtma_dvcs.Text = ma_dvcs_old = currRecord.Cells["ma_dvcs"].Value.ToString();
                                        // Amounts are given as raw cell values rather than
                                        // strings, so the numeric boxes apply the formats set
                                        // earlier.
                                        this.txtDuCoVND.Value = currRecord.Cells["du_co00"].Value;
                                        this.txtDuNoVND.Value = currRecord.Cells["du_no00"].Value;
                                        this.txtDuCoNT.Value = currRecord.Cells["du_co_nt00"].Value;
                                        this.txtDuNoNT.Value = currRecord.Cells["du_no_nt00"].Value;
                                        // Names are not stored as grid cells here, so they come
                                        // from the DataRowView using the same "V" language rule.
                                        this.lbTenTaiKhoan.Text = (StartupBase.M_LAN.Equals("V")) ? (currRecord.DataItem as System.Data.DataRowView)["ten_tk"].ToString() : (currRecord.DataItem as System.Data.DataRowView)["ten_tk2"].ToString();
                                        this.lbTenKu.Text = (StartupBase.M_LAN.Equals("V")) ? (currRecord.DataItem as System.Data.DataRowView)["ten_ku"].ToString() : (currRecord.DataItem as System.Data.DataRowView)["ten_ku2"].ToString();
                                    }
                                }
                            }

                            // Focus control
                            if (this.txtma_dvcs.Text.Trim() == "")
                                this.txtma_dvcs.IsFocus = true;
                            else
                                this.txtMaTaiKhoan.IsFocus = true;
                            break;
                        }

                    // View fills the same fields as Edit but stores no old key values, and it
                    // writes the amounts as plain strings through ToString.
                    case SmDefine.ActionTask.View:
                        {
                            if (currRecord != null)
                            {
                                if (currRecord.DataItem != null)
                                {
                                    if (currRecord.RecordType == RecordType.DataRecord)
                                    {
                                        this.txtma_dvcs.Text = currRecord.Cells["ma_dvcs"].Value.ToString();
                                        this.txtMaTaiKhoan.Text = currRecord.Cells["tk"].Value.ToString();
                                        this.txtMaKu.Text = currRecord.Cells["ma_ku"].Value.ToString();
                                        this.txtSoHD.Text = currRecord.Cells["ma_hd"].Value.ToString();
                                        this.txtMaVV.Text = currRecord.Cells["ma_vv"].Value.ToString();
                                        this.txtDuCoVND.Text = currRecord.Cells["du_co00"].Value.ToString();
                                        this.txtDuNoVND.Text = currRecord.Cells["du_no00"].Value.ToString();
                                        this.txtDuCoNT.Text = currRecord.Cells["du_co_nt00"].Value.ToString();
                                        this.txtDuNoNT.Text = currRecord.Cells["du_no_nt00"].Value.ToString();
                                        this.lbTenTaiKhoan.Text = (StartupBase.M_LAN.Equals("V")) ? (currRecord.DataItem as System.Data.DataRowView)["ten_tk"].ToString() : (currRecord.DataItem as System.Data.DataRowView)["ten_tk2"].ToString();
                                        this.lbTenKu.Text = (StartupBase.M_LAN.Equals("V")) ? (currRecord.DataItem as System.Data.DataRowView)["ten_ku"].ToString() : (currRecord.DataItem as System.Data.DataRowView)["ten_ku2"].ToString();

                                        // Remove cac nút update và cancel
                                        this._confirmGridview.ButtonType = 1;
                                    }
                                }
                            }

                            break;
                        }
                }

                // Load MA DVCS
                this.Dispatcher.BeginInvoke(
                    DispatcherPriority.Background,
                    new Action(
                        delegate
                            {
                                // Queued at Background priority, so it runs after the loading work
                                // already waiting on the dispatcher. A blank unit code gets focus;
                                // otherwise the lookup is started so RowResult can fill the unit
                                // name.
                                if (string.IsNullOrEmpty(this.txtma_dvcs.Text.Trim()))
                                    this.txtma_dvcs.IsFocus = true;
                                else
                                {
                                    this.txtma_dvcs.SearchInit();
                                    // The handler ignores its sender and event arguments, so
                                    // passing nulls works; it only copies the looked-up unit name
                                    // into tlbTenDVCS.
                                    this.txtma_dvcs_PreviewLostFocus(null, null);
                                }
                            }));
            }
            catch (Exception ex)
            {
                // Any exception while loading is shown as a message, and the form stays open with
                // whatever had been filled in.
                MessageBox.Show(ex.Message);
            }
        }


        #endregion

        #region Event

        /// <summary>
        /// Lost focus tài khoản: hiển thị tên tài khoản theo ngôn ngữ
        /// </summary>
        /// <param name="sender">sender mặc định</param>
        /// <param name="e">e mặc định</param>
        private void txtMaTaiKhoan_LostFocus(object sender, RoutedEventArgs e)
        {
            // RowResult is the row found by the lookup for the typed tk; when nothing was found,
            // the name label is cleared instead of keeping a stale value.
            if (this.txtMaTaiKhoan.RowResult != null)
                this.lbTenTaiKhoan.Text = StartupBase.M_LAN.Equals("V") ? this.txtMaTaiKhoan.RowResult["ten_tk"].ToString() : this.txtMaTaiKhoan.RowResult["ten_tk2"].ToString();
            else
                this.lbTenTaiKhoan.Text = string.Empty;
        }

        /// <summary>
        /// Sự kiện FormInEditMode
        /// </summary>
        /// <param name="isEditMode">Bool FormInEditMode</param>
        public void EnableEditMode(bool isEditMode)
        {
            // Passes the flag to the shared resource object; this form itself never calls it.
            this.FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// Hoa toc Ok_Cancel
        /// </summary>
        /// <param name="sender">sender mặc định</param>
        /// <param name="e">Event mặc định</param>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            // Checks run in a fixed order and the first failure returns early, leaving the form
            // open. Next the new and old keys are compared to decide whether a duplicate check is
            // needed, and then the branch for the current action writes to the database.
            try
            {
                // Check dvcs
                if (string.IsNullOrEmpty(txtma_dvcs.Text.Trim()) || txtma_dvcs.RowResult == null)
                {
                    // The unit code needs both text and a resolved lookup row, so a typed code
                    // that matches no unit is rejected here too.
                    ExMessageBox.Show(1899, StartupBase.SysObj, "Chưa vào mã ĐVCS!", string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // Check tài khoản
                if (string.IsNullOrEmpty(this.txtMaTaiKhoan.Text.Trim()))
                {
                    // Only the text is checked for tk and ma_ku; unlike the unit code, a code with
                    // no lookup match passes.
                    ExMessageBox.Show(1900, StartupBase.SysObj, "Chưa vào tài khoản!", string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // Check khế ước
                if (string.IsNullOrEmpty(this.txtMaKu.Text.Trim()))
                {
                    ExMessageBox.Show(1905, StartupBase.SysObj, "Chưa vào mã khế ước!", string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // Xây dựng primarry key
                string m_dvcs = txtma_dvcs.Text.Trim();
                // The key joins the trimmed unit, ma_ku, tk and year with ";". For example, unit
                // "A", ma_ku "K1" and tk "111" give "A;K1;111;" followed by the year number.
                string key = "";
                key += this.txtma_dvcs.Text.Trim();
                key += ";" + this.txtMaKu.Text.Trim();
                key += ";" + this.txtMaTaiKhoan.Text.Trim();
                key += ";" + LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);

                // Xây dựng key để xoá dòng cũ 
                string oldkey = "";                
                // Built from the values captured when Edit loaded. In Add they are empty, so
                // oldkey becomes ";;;" plus the year and differs from any key that passed the
                // checks above.
                oldkey += this.ma_dvcs_old.Trim();
                oldkey += ";" + this.ma_kh_old.Trim();
                oldkey += ";" + this.tk_old.Trim();
                oldkey += ";" + LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);

                // The same year value goes into every key filter as a string parameter, bound as
                // Char by AddKeyFilter.
                string nam = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString();

                // Check có edit ko
                bool isedit = true;
                bool okekey = false;
                // Equal keys mean none of the key fields changed, so the row can be overwritten in
                // place without checking for a clash.
                if (key.Equals(oldkey))
                {
                    isedit = false;
                }

                // Check trùng key
                if (isedit)
                {
                    // The "k_" prefix names the filter parameters; any row found with the new key
                    // counts as a clash.
                    SqlCommand sqlcmd = new SqlCommand();
                    string sql = "Select * from " + StartUp.sqlTableName + " WHERE ";
                    sql += this.AddKeyFilter(sqlcmd, "k_", this.txtma_dvcs.Text.Trim(), this.txtMaKu.Text.Trim(), this.txtMaTaiKhoan.Text.Trim(), nam);
                    sqlcmd.CommandText = sql;
                    var dt = this.BindingSysObj.ExcuteReader(sqlcmd).Tables[0];
                    // okekey ends up true only when no row already holds the new key.
                    if (dt.Rows.Count != 0)
                    {
                        okekey = false;
                    }
                    else
                        okekey = true;
                }
                else
                {
                    okekey = true;
                }

                // Push data
                bool check = false;
                // View closes without writing; Edit and Add each perform their own database write.
                switch (StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.View: // Xem
                        {
                            this.Close();
                            break;
                        }

                    case SmDefine.ActionTask.Edit: // Cập nhật
                        {

                            // A clash blocks the update. Without this check, the UPDATE could move
                            // the row onto a key another row already uses.
                            if (okekey)
                            {
                                string strUpdate = "Update " + StartUp.sqlTableName + " Set ";
                                strUpdate += "ma_dvcs =@ma_dvcs, ";
                                strUpdate += "tk =@tk, ";
                                strUpdate += "ma_ku =@ma_ku, ";
                                strUpdate += "ma_hd =@ma_hd, ";
                                strUpdate += "ma_vv =@ma_vv, ";
                                strUpdate += "du_no00=@du_no00, ";
                                strUpdate += "du_co00=@du_co00, ";
                                strUpdate += "du_no_nt00=@du_no_nt00, ";
                                strUpdate += "du_co_nt00=@du_co_nt00, ";
                                strUpdate += "[date]=@date, ";
                                strUpdate += "[time]=@time, ";
                                strUpdate += "user_id=@user_id, ";
                                strUpdate += "user_name=@user_name ";
                                SqlCommand cmdUpdate = new SqlCommand();
                                // The WHERE clause uses the "old_" prefix, so its parameters
                                // (@old_ma_dvcs and so on) do not clash with the SET parameters of
                                // the same names without a prefix.
                                strUpdate += " WHERE " + this.AddKeyFilter(cmdUpdate, "old_", this.ma_dvcs_old.Trim(), this.ma_kh_old.Trim(), this.tk_old.Trim(), nam);
                                cmdUpdate.CommandText = strUpdate;
                                // Every text value is trimmed before saving, so leading or
                                // trailing spaces typed by the user are not stored.
                                cmdUpdate.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = this.txtma_dvcs.Text.Trim();
                                cmdUpdate.Parameters.Add("@tk", SqlDbType.VarChar).Value = this.txtMaTaiKhoan.Text.Trim();
                                cmdUpdate.Parameters.Add("@ma_ku", SqlDbType.VarChar).Value = this.txtMaKu.Text.Trim();
                                cmdUpdate.Parameters.Add("@ma_hd", SqlDbType.VarChar).Value = this.txtSoHD.Text.Trim();
                                cmdUpdate.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = this.txtMaVV.Text.Trim();
                                cmdUpdate.Parameters.Add("@du_no00", SqlDbType.Decimal).Value = txtDuNoVND.nValue;
                                cmdUpdate.Parameters.Add("@du_co00", SqlDbType.Decimal).Value = txtDuCoVND.nValue;
                                cmdUpdate.Parameters.Add("@du_no_nt00", SqlDbType.Decimal).Value = txtDuNoNT.nValue;
                                cmdUpdate.Parameters.Add("@du_co_nt00", SqlDbType.Decimal).Value = txtDuCoNT.nValue;
                                // The date is stored without its time part, and the time is stored
                                // separately as an "HH:mm:ss" string, such as "14:05:09".
                                cmdUpdate.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                cmdUpdate.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmdUpdate.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                // The user name is read from the first row of UserInfo, so that
                                // table must hold at least one row or this line throws.
                                cmdUpdate.Parameters.Add("@user_name", SqlDbType.VarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                                // The grid cells are updated only when the database reports at
                                // least one affected row; they mirror the saved values so the
                                // browse grid shows them without a reload.
                                if (this.BindingSysObj.ExcuteNonQuery(cmdUpdate) > 0)
                                {
                                    this.currRecord.Cells["ma_dvcs"].Value = this.txtma_dvcs.Text.Trim();
                                    this.currRecord.Cells["tk"].Value = this.txtMaTaiKhoan.Text.Trim();
                                    this.currRecord.Cells["ma_ku"].Value = this.txtMaKu.Text.Trim();
                                    this.currRecord.Cells["ma_hd"].Value = this.txtSoHD.Text.Trim();
                                    this.currRecord.Cells["ma_vv"].Value = this.txtMaVV.Text.Trim();

                                    // Names for ma_ku are copied only when its lookup found a row;
                                    // otherwise the cells keep their earlier names.
                                    if (this.txtMaKu.RowResult != null)
                                    {
                                        this.currRecord.Cells["ten_ku"].Value = this.txtMaKu.RowResult["ten_ku"].ToString().Trim();
                                        this.currRecord.Cells["ten_ku2"].Value = this.txtMaKu.RowResult["ten_ku2"].ToString().Trim();
                                    }
                                    this.currRecord.Cells["date"].Value = DateTime.Now.ToShortDateString();
                                    this.currRecord.Cells["time"].Value = DateTime.Now.ToString("HH:mm:ss");
                                    this.currRecord.Cells["user_name"].Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                    this.currRecord.Cells["du_no00"].Value = txtDuNoVND.nValue;
                                    this.currRecord.Cells["du_co00"].Value = txtDuCoVND.nValue;
                                    this.currRecord.Cells["du_no_nt00"].Value = txtDuNoNT.nValue;
                                    this.currRecord.Cells["du_co_nt00"].Value = txtDuCoNT.nValue;
                                    check = true;
                                }

                                // The form closes once the update has run, whether or not any row
                                // was affected.
                                this.Close();
                            }
                            else
                            {
                                // The form stays open and focus returns to tk so the user can
                                // change the clashing key.
                                ExMessageBox.Show(1895, StartupBase.SysObj, "Trùng tài khoản và mã khế ước!", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                this.txtMaTaiKhoan.IsFocus = true;
                            }

                            break;
                        }

                    case SmDefine.ActionTask.Add: // Them moi
                        {
                            // Add runs its own clash check on the new key. A matching row blocks
                            // the insert, so two rows can never be inserted with the same unit,
                            // ma_ku, tk and year from this form.
                            SqlCommand cmdSelect = new SqlCommand();
                            string strSelect = "Select * from " + StartUp.sqlTableName + " WHERE ";
                            strSelect += this.AddKeyFilter(cmdSelect, "k_", this.txtma_dvcs.Text.Trim(), this.txtMaKu.Text.Trim(), this.txtMaTaiKhoan.Text.Trim(), nam);
                            cmdSelect.CommandText = strSelect;
                            var dtSelectSmallFilter = this.BindingSysObj.ExcuteReader(cmdSelect).Tables[0];
                            if (dtSelectSmallFilter.Rows.Count != 0)
                            {
                                ExMessageBox.Show(1902, StartupBase.SysObj, "Trùng tài khoản và mã khế ước!", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                this.txtMaTaiKhoan.IsFocus = true;
                            }
                            else
                            {
                                // The insert fills both the date/time/user columns and the
                                // date0/time0/user_id0/user_name0 columns, with identical values
                                // taken at the same moment.
                                string strInsert = "Insert into " + StartUp.sqlTableName + " (nam,ma_dvcs,tk,ma_ku,ma_hd,ma_vv,du_no00,du_co00,du_no_nt00,du_co_nt00,[date],[time],user_id,user_name,date0,time0,user_id0,user_name0) ";
                                strInsert += "VALUES ";
                                strInsert += " (@nam,@ma_dvcs,@tk,@ma_ku,@ma_hd,@ma_vv,@du_no00,@du_co00,@du_no_nt00,@du_co_nt00,@date,@time,@user_id,@user_name,@date0,@time0,@user_id0,@user_name0) ";

                                SqlCommand cmdInsert = new SqlCommand();
                                cmdInsert.CommandText = strInsert;
                                // nam is the year from M_NGAY_KY1 as a string, the same value used
                                // in the key filters.
                                cmdInsert.Parameters.Add("@nam", SqlDbType.Char).Value = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString();
                                cmdInsert.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = m_dvcs;
                                cmdInsert.Parameters.Add("@tk", SqlDbType.VarChar).Value = this.txtMaTaiKhoan.Text.Trim();
                                cmdInsert.Parameters.Add("@ma_ku", SqlDbType.VarChar).Value = this.txtMaKu.Text.Trim();
                                cmdInsert.Parameters.Add("@ma_hd", SqlDbType.VarChar).Value = this.txtSoHD.Text.Trim();
                                cmdInsert.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = this.txtMaVV.Text.Trim();
                                cmdInsert.Parameters.Add("@du_no00", SqlDbType.Decimal).Value = txtDuNoVND.nValue;
                                cmdInsert.Parameters.Add("@du_co00", SqlDbType.Decimal).Value = txtDuCoVND.nValue;
                                cmdInsert.Parameters.Add("@du_no_nt00", SqlDbType.Decimal).Value = txtDuNoNT.nValue;
                                cmdInsert.Parameters.Add("@du_co_nt00", SqlDbType.Decimal).Value = txtDuCoNT.nValue;
                                // DateTime.Now is read separately for each column; all of them
                                // come from the same save.
                                cmdInsert.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                cmdInsert.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmdInsert.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                cmdInsert.Parameters.Add("@user_name0", SqlDbType.VarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                cmdInsert.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                cmdInsert.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmdInsert.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                cmdInsert.Parameters.Add("@user_name", SqlDbType.VarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                                // StartUp.dt gets a new row only after the database confirms the
                                // insert, so the local table never shows a row that was not saved.
                                if (this.BindingSysObj.ExcuteNonQuery(cmdInsert) > 0)
                                {
                                    // ten_tk and ten_ku are filled only when their lookups found a
                                    // row; otherwise those columns stay at the new row's defaults.
                                    var dtRow = StartUp.dt.NewRow();
                                    dtRow["nam"] = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                                    dtRow["ma_dvcs"] = m_dvcs;
                                    dtRow["tk"] = this.txtMaTaiKhoan.Text;
                                    dtRow["ma_ku"] = this.txtMaKu.Text;
                                    dtRow["ma_hd"] = this.txtSoHD.Text;
                                    dtRow["ma_vv"] = this.txtMaVV.Text;
                                    if (this.txtMaKu.RowResult != null)
                                    {
                                        dtRow["ten_ku"] = this.txtMaKu.RowResult["ten_ku"].ToString().Trim();
                                        dtRow["ten_ku2"] = this.txtMaKu.RowResult["ten_ku2"].ToString().Trim();
                                    }
                                    if (this.txtMaTaiKhoan.RowResult != null)
                                    {
                                        dtRow["ten_tk"] = this.txtMaTaiKhoan.RowResult["ten_tk"].ToString().Trim();
                                        dtRow["ten_tk2"] = this.txtMaTaiKhoan.RowResult["ten_tk2"].ToString().Trim();
                                    }
                                    dtRow["du_no00"] = this.txtDuNoVND.nValue;
                                    dtRow["du_co00"] = this.txtDuCoVND.nValue;
                                    dtRow["du_no_nt00"] = this.txtDuNoNT.nValue;
                                    dtRow["du_co_nt00"] = this.txtDuCoNT.nValue;
                                    dtRow["date"] = dtRow["date0"] = DateTime.Now.Date;
                                    dtRow["time"] = dtRow["time0"] = DateTime.Now.ToString("HH:mm:ss");
                                    dtRow["user_id"] = dtRow["user_id0"] = StartUp.M_User_Id;
                                    dtRow["user_name"] = dtRow["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                    // Adding the row to the shared table is what makes it appear
                                    // in the browse grid.
                                    StartUp.dt.Rows.Add(dtRow);

                                    // The selection is deferred to Background priority, so it runs
                                    // after the work already queued on the dispatcher, such as the
                                    // grid's handling of the added row.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate
                                    {
                                        StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = dtRow;
                                    });

                                    check = true;
                                }

                                // As in Edit, the form closes after the insert attempt, whatever
                                // the affected-row count was.
                                this.Close();
                            }

                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Errors from the database or the grid update are shown as a message, and the form
                // stays open.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Lost Foucs DuNoVND (Nợ VND)
        /// </summary>
        /// <param name="sender">Sender mặc định</param>
        /// <param name="e">e mặc định</param>
        private void txtDuNoVND_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal value;
            // A du_no amount and a du_co amount are kept mutually exclusive: a non-zero du_no here
            // clears both du_co boxes. For example, du_no00 = 500 sets du_co00 and du_co_nt00 to
            // 0.
            if(decimal.TryParse(((sender as NumericTextBox).Value).ToString(),out value))
            {
                // Zero leaves the other boxes alone, so clearing this box does not wipe an amount
                // already entered on the other side.
                if(value != 0)
                {
                    this.txtDuCoVND.Value = 0;
                    this.txtDuCoNT.Value = 0;
                }
            }
            else
            {
                // A value that does not parse as a decimal is replaced with 0.
                this.txtDuNoVND.Value = 0;
            }
        }

        /// <summary>
        /// Lost Foucs DuCoVND (Có VND)
        /// </summary>
        /// <param name="sender">Sender mặc định</param>
        /// <param name="e">e mặc định</param>
        private void txtDuCoVND_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal value;
            // This is the mirror of the du_no handlers: a non-zero du_co00 clears both du_no
            // boxes, and text that does not parse resets this box to 0.
            if (decimal.TryParse(((sender as NumericTextBox).Value).ToString(), out value))
            {
                if (value != 0)
                {
                    this.txtDuNoVND.Value = 0;
                    this.txtDuNoNT.Value = 0;
                }
            }
            else
            {
                this.txtDuCoVND.Value = 0;
            }
        }

        /// <summary>
        /// Lost Foucs DuNoNT (Nợ NT)
        /// </summary>
        /// <param name="sender">Sender mặc định</param>
        /// <param name="e">e mặc định</param>
        private void txtDuNoNT_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal value;
            // This works like the du_no00 handler, for the foreign-currency debit box: a non-zero
            // value clears both du_co boxes.
            if (decimal.TryParse(((sender as NumericTextBox).Value).ToString(), out value))
            {
                if (value != 0)
                {
                    this.txtDuCoVND.Value = 0;
                    this.txtDuCoNT.Value = 0;
                }
            }
            else
            {
                this.txtDuNoNT.Value = 0;
            }
        }

        /// <summary>
        /// Lost Foucs DuCoNT (Có NT)
        /// </summary>
        /// <param name="sender">Sender mặc định</param>
        /// <param name="e">e mặc định</param>
        private void txtDuCoNT_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal value;
            // This works like the du_co00 handler, for the foreign-currency credit box: a non-zero
            // value clears both du_no boxes.
            if (decimal.TryParse(((sender as NumericTextBox).Value).ToString(), out value))
            {
                if (value != 0)
                {
                    this.txtDuNoVND.Value = 0;
                    this.txtDuNoNT.Value = 0;
                }
            }
            else
            {
                this.txtDuCoNT.Value = 0;
            }
        }

        /// <summary>
        /// Got focus mã khế ước
        /// </summary>
        /// <param name="sender">Sender mặc định</param>
        /// <param name="e">e mặc định</param>
        private void txtMaKhach_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Sự kiện click icon cancel
        /// </summary>
        /// <param name="sender">Sender mặc định</param>
        /// <param name="e">Event mặc định</param>
        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            // The form closes without writing anything.
            this.Close();
        }

        /// <summary>
        /// Focus và chọn dữ liệu textbox Nợ VND
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtDuNoVND_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all the text on focus means typing replaces the old amount instead of
            // adding to it.
            this.txtDuNoVND.SelectAll();
        }

        /// <summary>
        /// Focus và chọn dữ liệu textbox Có VND
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtDuCoVND_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtDuCoVND.SelectAll();
        }

        /// <summary>
        /// Focus và chọn dữ liệu textbox Nợ NT
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtDuNoNT_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtDuNoNT.SelectAll();
        }

        /// <summary>
        /// Focus và chọn dữ liệu textbox Có NT
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtDuCoNT_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtDuCoNT.SelectAll();
        }

        /// <summary>
        /// Sự kiện Preview LostFocus Khế Ước
        /// </summary>
        /// <param name="sender">Sender mặc định</param>
        /// <param name="e">Event mặc định</param>
        private void txtMaKu_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // This runs on PreviewLostFocus, before focus leaves the box. The ma_ku name follows
            // the same "V" language rule and is cleared when the lookup found no row.
            if (this.txtMaKu.RowResult != null)
                this.lbTenKu.Text = StartupBase.M_LAN.Equals("V") ? this.txtMaKu.RowResult["ten_ku"].ToString() : this.txtMaKu.RowResult["ten_ku2"].ToString();
            else
                this.lbTenKu.Text = string.Empty;
        }

        /// <summary>
        /// Preview Lost Focus SoHD
        /// </summary>
        /// <param name="sender">Sender mặc định</param>
        /// <param name="e">Event mặc định</param>
        private void txtSoHD_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // The dien_giai column is shown for any language; it is blank when the lookup found
            // nothing.
            this.tblTenHD.Text = this.txtSoHD.RowResult == null ? "" : this.txtSoHD.RowResult["dien_giai"].ToString();
        }

        /// <summary>
        /// Preview Lost Focus MaVV
        /// </summary>
        /// <param name="sender">Sender mặc định</param>
        /// <param name="e">Event mặc định</param>
        private void txtMaVV_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // The column name itself is chosen by language: ten_vv for "V", ten_vv2 otherwise.
            this.tblTenVV.Text = this.txtMaVV.RowResult == null ? "" : this.txtMaVV.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vv" : "ten_vv2"].ToString();
        }

        /// <summary>
        /// Preview Lost Focus mã ĐVCS
        /// </summary>
        /// <param name="sender">Sender mặc định</param>
        /// <param name="e">Event mặc định</param>
        private void txtma_dvcs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // This is also called directly from Form_Loaded after SearchInit, so the unit name
            // shows without the user leaving the box.
            this.tlbTenDVCS.Text = this.txtma_dvcs.RowResult == null ? "" : this.txtma_dvcs.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_dvcs" : "ten_dvcs2"].ToString();
        }

        /// <summary>
        /// Điều kiện lọc theo khoá (ma_dvcs, ma_ku, tk, nam) dùng tham số
        /// </summary>
        private string AddKeyFilter(SqlCommand cmd, string prefix, string maDvcs, string maKu, string tk, string nam)
        {
            // The prefix keeps the parameter names unique when one command needs two key filters
            // or a filter alongside SET parameters. For example, prefix "old_" adds @old_ma_dvcs,
            // @old_ma_ku, @old_tk and @old_nam to cmd.
            cmd.Parameters.Add("@" + prefix + "ma_dvcs", SqlDbType.VarChar).Value = maDvcs;
            cmd.Parameters.Add("@" + prefix + "ma_ku", SqlDbType.VarChar).Value = maKu;
            cmd.Parameters.Add("@" + prefix + "tk", SqlDbType.VarChar).Value = tk;
            cmd.Parameters.Add("@" + prefix + "nam", SqlDbType.Char).Value = nam;
            // Returns only the condition text, without "WHERE". The caller appends it and must run
            // the same cmd, because the values live in that command's Parameters.
            return "ma_dvcs = @" + prefix + "ma_dvcs AND ma_ku = @" + prefix + "ma_ku AND tk = @" + prefix + "tk AND nam = @" + prefix + "nam";
        }
        #endregion
    }
}
