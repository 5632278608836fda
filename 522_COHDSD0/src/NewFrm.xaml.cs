/*
 * Edits one row of a balance table keyed by year, unit, account (tk), contract (ma_hd) and
 * customer (ma_kh), in four modes chosen by StartUp.currActionTask: Add, Edit, View and Copy. The
 * constructor picks the grid row to work on, and Form_Loaded sets the working unit and fills the
 * controls from that row. The lost-focus handlers chain the lookups: contract fills the ma_qs
 * code, date, customer and account; account fills the currency; currency locks or unlocks the
 * foreign amounts. On OK, ValidateData and the key check in KiemTraSoDuDaCo run, then Add calls
 * the CDHD_F4 stored procedure and Edit calls CDHD_F3. On success each writes the values back into
 * the shared StartUp.dt table or the grid record. sttOld, built at load, carries the row's key as
 * loaded so Edit can find and replace it.
 */
using System;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using SmDefine;
using DalnoLio;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace COHDSD0
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : Form
    {
        /// <summary>
        /// Taken from the XAML resource "IsInEditMode". EnableEditMode sets its flag, and both the
        /// OK handler and txtMaNT_ValueChanged read it.
        /// </summary>
        EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Backs currRecord with a default of null, so the property stays null until the
        /// constructor finds a row.
        /// </summary>
        public static readonly DependencyProperty currRecordProperty = DependencyProperty.
                    Register("currRecord", typeof(DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));

        /// <summary>
        /// The grid row shown in the form. Form_Loaded reads its cells, and SuaSoDuHopDong writes
        /// new values back into the same cells.
        /// </summary>
        public DataRecord currRecord
        {
            get { return (DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }
        public string sttOld = "";
        /// <summary>
        /// Language option. "V" selects the name columns without a suffix; any other value selects
        /// the columns ending in 2.
        /// </summary>
        private string M_LAN = string.Empty;
        /// <summary>
        /// Base filter that always matches, so txtMa_qs_PreviewLostFocus can append " AND ..."
        /// clauses without checking for an empty filter.
        /// </summary>
        private string filterHD = "1=1";
        /// <summary>
        /// The ma_qs value that ValidateData requires txtMa_qs to equal. It stays "" until a loaded
        /// Edit/View record or the contract lookup sets it.
        /// </summary>
        private string ma_qsRoot = string.Empty;
        //---------------------------------------------------
        #region *** Constructor		                    ***
        //---------------------------------------------------
        public NewFrm()
        {
            // Must run before FindResource, because the resource is declared in the XAML that this
            // call loads.
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            BindingSysObj = StartupBase.SysObj;

            // An Index of -1 means the active record is not a placed data row. In that case the
            // first row of the inner grid is used and also made active, so the grid and the form
            // point at the same row. With an empty grid, currRecord stays null.
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
                currRecord = StartUp.oBrowse.ActiveRecord;
            else
            {
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
        }
        #endregion

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The language is read once here, and every later label choice uses this copy.
            M_LAN = BindingSysObj.GetOption("M_LAN").ToString();
            // Resets the contract lookup to the base filter before any ma_qs narrowing is applied.
            txtSoHD.Filter = filterHD;

            if (StartUp.currActionTask == ActionTask.Edit || StartUp.currActionTask == ActionTask.View)
            {
                // Keeps the record's own ma_qs, so an unchanged record passes the ma_qs check in
                // ValidateData.
                ma_qsRoot = currRecord.Cells["ma_qs"].Value.ToString().Trim();
                // Edit and View work in the record's own unit. Add and Copy use the login unit.
                if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                    StartUp.M_MA_DVCS = currRecord.Cells["ma_dvcs"].Value.ToString().Trim();
            }
            else
                StartUp.M_MA_DVCS = StartupBase.SysObj.M_ma_dvcs;

            // Amounts in the base currency use M_IP_TIEN, and the NT fields use the foreign format
            // M_IP_TIEN_NT.
            txtDuNo.Format = StartUp.M_IP_TIEN;
            txtDuNoNT.Format = StartUp.M_IP_TIEN_NT;
            txtDuCo.Format = StartUp.M_IP_TIEN;
            txtDuCoNT.Format = StartUp.M_IP_TIEN_NT;

            // RowResult is read right after SearchInit. When it is null, the unit name label keeps
            // its current text.
            txtMaDonVi.Text = StartUp.M_MA_DVCS;
            txtMaDonVi.SearchInit();
            if (txtMaDonVi.RowResult != null)
            {
                if (M_LAN.Equals("V"))
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs"].ToString();
                else
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs2"].ToString();
            }

            SysFunc.LoadIcon((Window)this);

            // An exception while filling the controls is shown as a message, and the form stays
            // open with whatever was filled so far.
            try
            {
                switch (StartUp.currActionTask)
                {
                    // Add keeps the login unit set above and locks it, so a new row always goes to
                    // that unit.
                    case ActionTask.Add:
                        txtMaDonVi.IsReadOnly = true;
                        txtMa_qs.IsFocus = true;
                        break;
                    case ActionTask.View:
                    case ActionTask.Edit:
                        txtMa_qs.IsFocus = true;
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            // Fills the controls from the grid cells. The customer name comes from
                            // ten_kh or ten_kh2 depending on the language.
                            txtMaTk.Text = currRecord.Cells["tk"].Value.ToString();
                            txtMaNT.Text = currRecord.Cells["ma_nt"].Value.ToString();
                            txtMa_qs.Text = currRecord.Cells["ma_qs"].Value.ToString();
                            txtSoHD.Text = currRecord.Cells["ma_hd"].Value.ToString();
                            txtNgay_ct.Value = currRecord.Cells["ngay_ct"].Value;
                            txtMaKhach.Text = currRecord.Cells["ma_kh"].Value.ToString();

                            if (M_LAN.Equals("V"))
                                lblTenKH.Text = currRecord.Cells["ten_kh"].Value.ToString();
                            else
                                lblTenKH.Text = currRecord.Cells["ten_kh2"].Value.ToString();

                            txtDuNo.Value = currRecord.Cells["du_no00"].Value;
                            txtDuNoNT.Value = currRecord.Cells["du_no_nt00"].Value;
                            txtDuCo.Value = currRecord.Cells["du_co00"].Value;
                            txtDuCoNT.Value = currRecord.Cells["du_co_nt00"].Value;

                            // Looks up the account so its name label matches the loaded account
                            // code.
                            txtMaTk.SearchInit();
                            if (txtMaTk.RowResult != null)
                            {
                                if (M_LAN.Equals("V"))
                                    lblTenTK.Text = txtMaTk.RowResult["ten_tk"].ToString();
                                else
                                    lblTenTK.Text = txtMaTk.RowResult["ten_tk2"].ToString();
                            }

                            // Called with nulls to refresh the ma_qs name and narrow txtSoHD's
                            // filter before the contract lookup below, so that lookup runs under
                            // the record's ma_qs.
                            txtMa_qs_PreviewLostFocus(null, null);

                            txtSoHD.SearchInit();
                            if (txtSoHD.RowResult != null)
                                lblTenSoHD.Text = txtSoHD.RowResult["dien_giai"].ToString();

                            // Applies the currency rule to the loaded values. It acts only while
                            // FormInEditMode.IsEditMode is true.
                            txtMaNT_ValueChanged();

                            // The key is the year digits of M_NGAY_KY1 followed by unit, account,
                            // contract and customer. For example, unit "A", account "131",
                            // contract "HD1" and customer "K1" give the year digits followed by
                            // "A131HD1K1".
                            sttOld = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString() + StartUp.M_MA_DVCS + txtMaTk.Text.Trim() + txtSoHD.Text.Trim() + txtMaKhach.Text.Trim();
                        }
                        break;
                    // Copy fills the same fields as Edit but does not call txtMaNT_ValueChanged,
                    // and it refreshes ma_qs only after sttOld is built.
                    case ActionTask.Copy:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            txtMaTk.Text = currRecord.Cells["tk"].Value.ToString();
                            txtMaNT.Text = currRecord.Cells["ma_nt"].Value.ToString();
                            txtMa_qs.Text = currRecord.Cells["ma_qs"].Value.ToString();
                            txtSoHD.Text = currRecord.Cells["ma_hd"].Value.ToString();
                            txtNgay_ct.Value = currRecord.Cells["ngay_ct"].Value;
                            txtMaKhach.Text = currRecord.Cells["ma_kh"].Value.ToString();

                            if (M_LAN.Equals("V"))
                                lblTenKH.Text = currRecord.Cells["ten_kh"].Value.ToString();
                            else
                                lblTenKH.Text = currRecord.Cells["ten_kh2"].Value.ToString();

                            txtDuNo.Value = currRecord.Cells["du_no00"].Value;
                            txtDuNoNT.Value = currRecord.Cells["du_no_nt00"].Value;
                            txtDuCo.Value = currRecord.Cells["du_co00"].Value;
                            txtDuCoNT.Value = currRecord.Cells["du_co_nt00"].Value;

                            txtMaTk.SearchInit();
                            if (txtMaTk.RowResult != null)
                            {
                                if (M_LAN.Equals("V"))
                                    lblTenTK.Text = txtMaTk.RowResult["ten_tk"].ToString();
                                else
                                    lblTenTK.Text = txtMaTk.RowResult["ten_tk2"].ToString();
                            }

                            txtSoHD.SearchInit();
                            if (txtSoHD.RowResult != null)
                                lblTenSoHD.Text = txtSoHD.RowResult["dien_giai"].ToString();

                            // Built the same way as in Edit. In Copy the OK handler only closes
                            // the form and never passes this value to a write.
                            sttOld = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString() + StartUp.M_MA_DVCS + txtMaTk.Text.Trim() + txtSoHD.Text.Trim() + txtMaKhach.Text.Trim();

                            txtMa_qs_PreviewLostFocus(null, null);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure while filling the form ends up here.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Selecting all on focus makes the next keystroke replace the whole number.
        /// </summary>
        private void NumericTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox tmpTextBox = sender as NumericTextBox;
            tmpTextBox.SelectAll();
        }

        #region *** Edit mode management ***
        /// <summary>
        /// The edit flag and IsCancel move together. Entering edit mode marks the form as cancelled
        /// until a completed OK sets IsCancel back to false.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {

            FormInEditMode.IsEditMode = isEditMode;
            IsCancel = isEditMode;
        }
        #endregion

        /// <summary>
        /// OK handler: validates the input, checks the key for duplicates, then writes according to
        /// the current mode.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            // OK button pressed
            if (!FormInEditMode.IsEditMode)
            {   // View mode
                // In View mode the form closes with IsCancel left unchanged and nothing is
                // written.
                Close();
                return;
            }

            try
            {
                // A failed check has already shown a message and focused the field, so the form
                // just stays open.
                if (!ValidateData()) return;

                // Kiem tra co trung khong: stt = nam+ma_dvcs+tk+ma_hd+ma_kh
                string stt = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString() + StartUp.M_MA_DVCS.Trim() + txtMaTk.Text.Trim() + txtSoHD.Text.Trim() + txtMaKhach.Text.Trim();
                // True when cdhd already holds a row whose concatenated key equals stt.
                bool m_re = KiemTraSoDuDaCo(stt);
                switch (StartUp.currActionTask)
                {
                    // Copy closes with IsCancel false without calling either write method, and
                    // m_re is not consulted.
                    case ActionTask.Copy:
                        IsCancel = false;
                        Close();
                        break;
                    // In Edit, a match counts as a duplicate only when the key changed. An
                    // unchanged key would match the record's own row.
                    case ActionTask.Edit:
                        //Neu bị trung
                        if (m_re && stt != sttOld)
                        {
                            ExMessageBox.Show(485, StartupBase.SysObj, "Số dư đã có!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtMaTk.IsFocus = true;
                            return;
                        }

                        SuaSoDuHopDong();
                        break;
                    // In Add, any existing row with the same key blocks the insert.
                    case ActionTask.Add:
                        if (m_re)
                        {
                            ExMessageBox.Show(490, StartupBase.SysObj, "Số dư đã có!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtMaTk.IsFocus = true;
                            return;
                        }
                        ThemSoDuHopDong();
                        break;
                }
            }
            catch (Exception exx)
            {
                MessageBox.Show(exx.Message);
            }

            // Luu lai ket qua
            IsCancel = false;
            Close();
        }

        /// <summary>
        /// Cancel closes without touching IsCancel, so it keeps the value EnableEditMode gave it.
        /// </summary>
        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Inserts through CDHD_F4 with the trimmed control values. When the call reports at least
        /// one affected row, it adds a matching row to StartUp.dt and makes that row the grid's
        /// active item. A result of 0 leaves the grid unchanged and shows no message.
        /// </summary>
        public void ThemSoDuHopDong()
        {
            string cmdExec = "CDHD_F4";
            SqlCommand sqlCommnad = new SqlCommand(cmdExec);
            sqlCommnad.CommandType = CommandType.StoredProcedure;

            sqlCommnad.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartUp.M_MA_DVCS;
            sqlCommnad.Parameters.Add("@tk", SqlDbType.VarChar).Value = txtMaTk.Text.Trim();
            sqlCommnad.Parameters.Add("@ma_hd", SqlDbType.VarChar).Value = txtSoHD.Text.Trim();
            sqlCommnad.Parameters.Add("@du_no00", SqlDbType.Decimal).Value = txtDuNo.Value;
            sqlCommnad.Parameters.Add("@du_no_nt00", SqlDbType.Decimal).Value = txtDuNoNT.Value;
            sqlCommnad.Parameters.Add("@du_co00", SqlDbType.Decimal).Value = txtDuCo.Value;
            sqlCommnad.Parameters.Add("@du_co_nt00", SqlDbType.Decimal).Value = txtDuCoNT.Value;
            // @nam is the year of M_NGAY_KY1 as a decimal, the same year that leads the duplicate
            // key.
            sqlCommnad.Parameters.Add("@nam", SqlDbType.Decimal).Value = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
            // The date and the time are sent separately. The time uses a 24-hour "HH:mm:ss" text,
            // for example 14:05:09.
            sqlCommnad.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
            sqlCommnad.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
            sqlCommnad.Parameters.Add("@user_id0", SqlDbType.Decimal).Value = StartUp.M_User_Id;
            sqlCommnad.Parameters.Add("@ma_nt", SqlDbType.Char).Value = txtMaNT.Text.Trim();
            sqlCommnad.Parameters.Add("@ma_kh", SqlDbType.Char).Value = txtMaKhach.Text.Trim();

            try
            {
                // The user name is read before the call. Only SqlException is caught below, so a
                // failure here reaches the OK handler's catch.
                string M_USER_NAME = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
                if (StartupBase.SysObj.ExcuteNonQuery(sqlCommnad) > 0)
                {
                    DataRow newRowSPNK = StartUp.dt.NewRow();
                    newRowSPNK["ma_dvcs"] = StartUp.M_MA_DVCS;
                    newRowSPNK["tk"] = txtMaTk.Text.Trim();
                    // The grid copy of ma_hd is left-padded to the database length of so_ct, while
                    // CDHD_F4 received the unpadded trimmed text.
                    newRowSPNK["ma_hd"] = StartUp.PadLeft(txtSoHD.Text.Trim(), StartupBase.SysObj.GetDatabaseFieldLength("so_ct"));
                    newRowSPNK["ma_qs"] = txtMa_qs.Text.Trim();
                    newRowSPNK["ngay_ct"] = txtNgay_ct.Value;
                    newRowSPNK["dien_giai"] = lblTenSoHD.Text;
                    newRowSPNK["du_no00"] = txtDuNo.Value;
                    newRowSPNK["du_no_nt00"] = txtDuNoNT.Value;
                    newRowSPNK["du_co00"] = txtDuCo.Value;
                    newRowSPNK["du_co_nt00"] = txtDuCoNT.Value;
                    // A new row gets the same date, time and user in both the creation columns
                    // (suffix 0) and the last-change columns.
                    newRowSPNK["date0"] = DateTime.Now.Date;
                    newRowSPNK["time0"] = DateTime.Now.ToString("HH:mm:ss");
                    newRowSPNK["user_name0"] = M_USER_NAME;
                    newRowSPNK["date"] = DateTime.Now.Date;
                    newRowSPNK["time"] = DateTime.Now.ToString("HH:mm:ss");
                    newRowSPNK["user_name"] = M_USER_NAME;
                    newRowSPNK["ma_nt"] = txtMaNT.Text.Trim();
                    newRowSPNK["ma_kh"] = txtMaKhach.Text.Trim();
                    // Reads StartupBase.M_LAN rather than the form's M_LAN field, and fills only
                    // the name column for that language.
                    if (StartupBase.M_LAN.Equals("V"))
                        newRowSPNK["ten_kh"] = lblTenKH.Text.Trim();
                    else
                        newRowSPNK["ten_kh2"] = lblTenKH.Text.Trim();
                    StartUp.dt.Rows.Add(newRowSPNK);
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = newRowSPNK;
                }
            }
            catch (SqlException sqlException)
            {
                System.Windows.MessageBox.Show("SQLERROR: " + sqlException.ToString());
            }
        }
        public void SuaSoDuHopDong()
        {
            string cmdExec = "CDHD_F3";
            SqlCommand sqlCommnad = new SqlCommand(cmdExec);
            sqlCommnad.CommandType = CommandType.StoredProcedure;

            sqlCommnad.Parameters.Add("@stt", SqlDbType.VarChar).Value = sttOld;
            sqlCommnad.Parameters.Add("@tk", SqlDbType.VarChar).Value = txtMaTk.Text.Trim();
            sqlCommnad.Parameters.Add("@ma_hd", SqlDbType.VarChar).Value = txtSoHD.Text.Trim();
            sqlCommnad.Parameters.Add("@du_no00", SqlDbType.Decimal).Value = txtDuNo.Value;
            sqlCommnad.Parameters.Add("@du_no_nt00", SqlDbType.Decimal).Value = txtDuNoNT.Value;
            sqlCommnad.Parameters.Add("@du_co00", SqlDbType.Decimal).Value = txtDuCo.Value;
            sqlCommnad.Parameters.Add("@du_co_nt00", SqlDbType.Decimal).Value = txtDuCoNT.Value;
            sqlCommnad.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
            sqlCommnad.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
            sqlCommnad.Parameters.Add("@user_id", SqlDbType.Decimal).Value = StartUp.M_User_Id;
            sqlCommnad.Parameters.Add("@ma_nt", SqlDbType.Char).Value = txtMaNT.Text.Trim();
            sqlCommnad.Parameters.Add("@ma_kh", SqlDbType.Char).Value = txtMaKhach.Text.Trim();
            try
            {
                string M_USER_NAME = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
                if (StartupBase.SysObj.ExcuteNonQuery(sqlCommnad) > 0)
                {
                    currRecord.Cells["tk"].Value = txtMaTk.Text.Trim();
                    // Padded the same way as in ThemSoDuHopDong, so edited and new rows look alike
                    // in the grid.
                    currRecord.Cells["ma_hd"].Value = StartUp.PadLeft(txtSoHD.Text.Trim(), StartupBase.SysObj.GetDatabaseFieldLength("so_ct"));
                    currRecord.Cells["ma_qs"].Value = txtMa_qs.Text.Trim();
                    currRecord.Cells["ngay_ct"].Value = txtNgay_ct.Value;
                    currRecord.Cells["dien_giai"].Value = lblTenSoHD.Text;
                    currRecord.Cells["du_no00"].Value = txtDuNo.Value;
                    currRecord.Cells["du_no_nt00"].Value = txtDuNoNT.Value;
                    currRecord.Cells["du_co00"].Value = txtDuCo.Value;
                    currRecord.Cells["du_co_nt00"].Value = txtDuCoNT.Value;
                    currRecord.Cells["date"].Value = DateTime.Now.Date;
                    currRecord.Cells["time"].Value = DateTime.Now.ToString("HH:mm:ss");
                    currRecord.Cells["user_name"].Value = M_USER_NAME;
                    currRecord.Cells["ma_nt"].Value = txtMaNT.Text.Trim();
                    currRecord.Cells["ma_kh"].Value = txtMaKhach.Text.Trim();
                    if (StartupBase.M_LAN.Equals("V"))
                        currRecord.Cells["ten_kh"].Value = lblTenKH.Text.Trim();
                    else
                        currRecord.Cells["ten_kh2"].Value = lblTenKH.Text.Trim();
                }
            }
            catch (SqlException sqlException)
            {
                MessageBox.Show("SQLERROR: " + sqlException.ToString());
            }
        }
        /// <summary>
        /// Rebuilds each row's key in SQL and compares it with stt. STR(nam,4) gives the year as
        /// four characters, and RTRIM strips trailing spaces from every part, so a stored ma_dvcs
        /// of "A  " matches the "A" in stt. Returns true when the count is above 0.
        /// </summary>
        private bool KiemTraSoDuDaCo(string stt)
        {
            string mSQL = "SELECT COUNT(*) FROM cdhd WHERE (RTRIM(STR(nam,4)) + RTRIM(ma_dvcs) + RTRIM(tk) + RTRIM(ma_hd) + RTRIM(ma_kh)) = @stt";
            SqlCommand newCmd = new SqlCommand(mSQL);
            newCmd.Parameters.Add("@stt", SqlDbType.VarChar).Value = stt;
            // The scalar comes back as an object, and its text is parsed as an int below.
            var obj = StartupBase.SysObj.ExcuteScalar(newCmd);
            if (int.Parse(obj.ToString()) > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Runs three checks in order: contract, account, then ma_qs. The first failure shows a
        /// message, focuses a field and returns false.
        /// </summary>
        public bool ValidateData()
        {
            if (string.IsNullOrEmpty(txtSoHD.Text))
            {
                ExMessageBox.Show(590, StartupBase.SysObj, "Chưa vào Số đh bán!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtSoHD.IsFocus = true;
                return false;
            }

            if (string.IsNullOrEmpty(txtMaTk.Text))
            {
                ExMessageBox.Show(495, StartupBase.SysObj, "Chưa nhập mã tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaTk.IsFocus = true;
                return false;
            }

            // An exact comparison with no trimming. The focus goes to the contract field because
            // picking a contract is what sets ma_qsRoot.
            if (txtMa_qs.Text != ma_qsRoot)
            {
                ExMessageBox.Show(890, StartupBase.SysObj, "Đơn hàng không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtSoHD.IsFocus = true;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Uses the RowResult already present without running a new lookup, and clears the name
        /// label when there is none.
        /// </summary>
        private void txtMaDonVi_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMaDonVi.RowResult == null)
                lblTenDonVi.Text = "";
            else
            {
                if (M_LAN.Equals("V"))
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs"].ToString();
                else
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs2"].ToString();
            }

        }
        /// <summary>
        /// Only acts in edit mode. When the currency equals the base currency M_MA_NT0, both
        /// foreign amounts are set to 0, made read-only and dropped from the tab order. Any other
        /// currency unlocks them and keeps their values.
        /// </summary>
        private void txtMaNT_ValueChanged()
        {
            if (FormInEditMode.IsEditMode)
                if (txtMaNT.Text.Trim().Equals(StartUp.M_MA_NT0))
                {
                    txtDuNoNT.Value = 0; txtDuCoNT.Value = 0;
                    txtDuNoNT.IsTabStop = false;
                    txtDuCoNT.IsTabStop = false;
                    txtDuNoNT.IsReadOnly = true;
                    txtDuCoNT.IsReadOnly = true;
                }
                else
                {
                    txtDuNoNT.IsTabStop = true;
                    txtDuCoNT.IsTabStop = true;
                    txtDuNoNT.IsReadOnly = false;
                    txtDuCoNT.IsReadOnly = false;
                }
        }

        /// <summary>
        /// Looks up the account and shows its name, then takes the currency from the account's
        /// ma_nt and applies the currency rule. With no match, the label is cleared and the
        /// currency is left as it was.
        /// </summary>
        private void txtMaTk_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            txtMaTk.SearchInit();
            if (txtMaTk.RowResult == null)
                lblTenTK.Text = "";
            else
            {
                if (M_LAN.Equals("V"))
                    lblTenTK.Text = txtMaTk.RowResult["ten_tk"].ToString();
                else
                    lblTenTK.Text = txtMaTk.RowResult["ten_tk2"].ToString();

                txtMaNT.Text = txtMaTk.RowResult["ma_nt"].ToString().Trim();
                txtMaNT_ValueChanged();
            }
        }

        /// <summary>
        /// A contract match drives most of the form. It sets ma_qs, the date, the customer, the
        /// customer name and the account (from ma_nx), then runs the account handler, which in turn
        /// sets the currency.
        /// </summary>
        private void txtSoHD_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtSoHD.RowResult == null)
                lblTenSoHD.Text = "";
            else
            {
                // Both branches read dien_giai, so the contract text does not depend on the
                // language.
                if (M_LAN.Equals("V"))
                    lblTenSoHD.Text = txtSoHD.RowResult["dien_giai"].ToString();
                else
                    lblTenSoHD.Text = txtSoHD.RowResult["dien_giai"].ToString();

                txtMa_qs.Text = txtSoHD.RowResult["ma_qs"].ToString();
                // Setting ma_qsRoot here is what lets ValidateData accept the ma_qs that came with
                // the chosen contract.
                ma_qsRoot = txtSoHD.RowResult["ma_qs"].ToString();
                txtNgay_ct.Value = txtSoHD.RowResult["ngay_ct"];
                txtMaKhach.Text = txtSoHD.RowResult["ma_kh"].ToString();
                txtMaTk.Text = txtSoHD.RowResult["ma_nx"].ToString();
                // Called with nulls so the account name, currency and NT lock follow the account
                // that was just filled in.
                txtMaTk_PreviewLostFocus(null, null);
                lblTenKH.Text = M_LAN.Equals("V") ? txtSoHD.RowResult["ten_kh"].ToString().Trim() : txtSoHD.RowResult["ten_kh2"].ToString().Trim();
            }
        }

        /// <summary>
        /// Behaves the same as NumericTextBox_GotFocus for any NumericTextBox sender.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        /// <summary>
        /// Looks up the ma_qs only when no result is held yet, then shows its name or clears the
        /// label. A non-empty code narrows the contract lookup.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_qs.RowResult == null)
                txtMa_qs.SearchInit();

            if (txtMa_qs.RowResult != null)
            {
                if (M_LAN.Equals("V"))
                    lblTenQs.Text = txtMa_qs.RowResult["ten_qs"].ToString();
                else
                    lblTenQs.Text = txtMa_qs.RowResult["ten_qs2"].ToString();
            }
            else
                lblTenQs.Text = "";

            if (!string.IsNullOrEmpty(txtMa_qs.Text))
            {
                // The filter is rebuilt from the base each time, so clauses never pile up. Quotes
                // are doubled to stay inside the literal: "Q'1" gives "1=1 AND ma_qs LIKE 'Q''1'".
                // An empty code leaves the previous filter in place.
                txtSoHD.Filter = filterHD + string.Format(" AND ma_qs LIKE '{0}'", txtMa_qs.Text.Replace("'", "''"));
            }
        }
    }
}
