/*
 * A WPF dialog that adds, shows or edits one opening balance row of table cdhdm. The row is keyed
 * by year, unit, account, order code and customer. On load it copies the browse grid's current
 * record into lookup and numeric fields, according to StartUp.currActionTask. On OK it validates
 * and checks whether the composite key already exists. It then runs stored procedure CDHDM_F4 for
 * Add or CDHDM_F3 for Edit and mirrors the change into the grid. The lost-focus handlers chain
 * together: choosing an order fills book, date, customer and account, and the account then sets
 * the currency. Fields sttOld and ma_qsRoot carry state from loading and lookups into validation
 * and update.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmDefine;
using LorlaNor;

namespace COHDMSD0
{
    /// <summary>
    ///     Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : Form
    {
        /// <summary>
        /// Backing dependency property for currRecord. Its default is null, which is what Add sees
        /// when the browse grid has no rows.
        /// </summary>
        public static readonly DependencyProperty currRecordProperty =
            DependencyProperty.Register("currRecord", typeof(DataRecord),
                typeof(NewFrm), new UIPropertyMetadata(null));

        /// <summary>
        /// Edit-mode flag object taken from the XAML resources. EnableEditMode sets it, and
        /// txtMaNT_ValueChanged reads it before touching the foreign-currency amount fields.
        /// </summary>
        private readonly EditModeBindingObject FormInEditMode;
        public string sttOld = "";
        private string M_LAN = string.Empty;
        /// <summary>
        /// Base filter for the order lookup. For each (ngay_ct, ma_hdm) group it keeps only the
        /// lowest row_id, so an order stored as several rows is listed once.
        /// txtMa_qs_PreviewLostFocus appends a ma_qs condition to it.
        /// </summary>
        private string filterHD = "row_id IN(SELECT MIN(row_id) row_id FROM[dmhdm] GROUP BY ngay_ct, ma_hdm)";
        /// <summary>
        /// Book code taken from the chosen order or from the record being edited. ValidateData
        /// requires txtMa_qs.Text to equal it, so it stays empty until one of those two sets it.
        /// </summary>
        private string ma_qsRoot = string.Empty;

        public DataRecord currRecord
        {
            get { return (DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }

        /// <summary>
        /// Picks the record to show. It uses the browse's active record when there is one with a
        /// valid index (-1 means none). Otherwise it takes the inner grid's first record and makes
        /// it active. With an empty grid, currRecord stays null.
        /// </summary>
        public NewFrm()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            BindingSysObj = StartupBase.SysObj;
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
            {
                currRecord = StartUp.oBrowse.ActiveRecord;
            }
            else
            {
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
            // Local-currency and foreign-currency amount boxes use separate display formats from
            // StartUp.
            txtDuNo.Format = StartUp.M_IP_TIEN;
            txtDuCo.Format = StartUp.M_IP_TIEN;
            txtDuNoNT.Format = StartUp.M_IP_TIEN_NT;
            txtDuCoNT.Format = StartUp.M_IP_TIEN_NT;
        }

        /// <summary>
        /// Sets the unit first, because the lookups and the key built later depend on
        /// StartUp.M_MA_DVCS. The fields are then filled per action.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_LAN = BindingSysObj.GetOption("M_LAN").ToString();
            txtSoHD.Filter = filterHD;
            // A real data record supplies its own unit. Otherwise the first row of the unit table
            // is used.
            if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                StartUp.M_MA_DVCS = currRecord.Cells["ma_dvcs"].Value.ToString().Trim();
            else
                StartUp.M_MA_DVCS = StartupBase.SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim();
            txtMaDonVi.Text = StartUp.M_MA_DVCS;
            // SearchInit resolves the typed code into RowResult, so the unit name label can be
            // filled in the chosen language.
            txtMaDonVi.SearchInit();
            if (txtMaDonVi.RowResult != null)
            {
                if (M_LAN.Equals("V"))
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs"].ToString();
                else
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs2"].ToString();
            }
            SysFunc.LoadIcon(this);
            try
            {
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Add:
                        // In Add the unit is locked to the one chosen above, so it always matches
                        // the @ma_dvcs that ThemSoDuHopDong sends.
                        txtMaDonVi.IsReadOnly = true;
                        txtMa_qs.IsFocus = true;
                        break;
                    case ActionTask.View:
                        // View fills the same fields as Edit but does not set ma_qsRoot. That is
                        // harmless because OK skips ValidateData in View.
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            txtMaTk.Text = currRecord.Cells["tk"].Value.ToString();
                            txtMaNT.Text = currRecord.Cells["ma_nt"].Value.ToString();
                            txtSoHD.Text = currRecord.Cells["ma_hdm"].Value.ToString();
                            txtMa_qs.Text = currRecord.Cells["ma_qs"].Value.ToString();
                            txtNgay_ct.Value = currRecord.Cells["ngay_ct"].Value;
                            txtMaKhach.Text = currRecord.Cells["ma_kh"].Value.ToString();
                            if (M_LAN.Equals("V"))
                                lblTenKH.Text = currRecord.Cells["ten_kh"].Value.ToString();
                            else
                                lblTenKH.Text = currRecord.Cells["ten_kh2"].Value.ToString();
                            txtSoHD.Text = currRecord.Cells["ma_hdm"].Value.ToString();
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
                            // Called with null arguments to fill the book name and narrow
                            // txtSoHD.Filter by book. It runs before txtSoHD.SearchInit, so the
                            // order lookup resolves under that filter.
                            txtMa_qs_PreviewLostFocus(null, null);
                            txtSoHD.SearchInit();
                            if (txtSoHD.RowResult != null) lblTenSoHD.Text = txtSoHD.RowResult["dien_giai"].ToString();
                            // Key made by plain concatenation with no separators. Example: the
                            // year part followed by unit "01", account "331", order "HD01" and
                            // customer "KH1" ends in "01331HD01KH1".
                            sttOld = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1) + StartUp.M_MA_DVCS + txtMaTk.Text.Trim() +
                                     txtSoHD.Text.Trim() + txtMaKhach.Text.Trim();
                        }
                        break;
                    case ActionTask.Edit:
                        txtMa_qs.IsFocus = true;
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            txtMaTk.Text = currRecord.Cells["tk"].Value.ToString();
                            txtMaNT.Text = currRecord.Cells["ma_nt"].Value.ToString();
                            txtSoHD.Text = currRecord.Cells["ma_hdm"].Value.ToString();
                            txtMa_qs.Text = currRecord.Cells["ma_qs"].Value.ToString();
                            // Storing the record's own book code lets an Edit with the book
                            // unchanged pass ValidateData.
                            ma_qsRoot = currRecord.Cells["ma_qs"].Value.ToString().Trim();
                            txtNgay_ct.Value = currRecord.Cells["ngay_ct"].Value;
                            txtMaKhach.Text = currRecord.Cells["ma_kh"].Value.ToString();
                            if (M_LAN.Equals("V"))
                                lblTenKH.Text = currRecord.Cells["ten_kh"].Value.ToString();
                            else
                                lblTenKH.Text = currRecord.Cells["ten_kh2"].Value.ToString();
                            txtSoHD.Text = currRecord.Cells["ma_hdm"].Value.ToString();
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
                            txtMa_qs_PreviewLostFocus(null, null);
                            txtSoHD.SearchInit();
                            if (txtSoHD.RowResult != null) lblTenSoHD.Text = txtSoHD.RowResult["dien_giai"].ToString();
                            sttOld = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1) + StartUp.M_MA_DVCS + txtMaTk.Text.Trim() +
                                     txtSoHD.Text.Trim() + txtMaKhach.Text.Trim();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failure while loading is only shown. The form stays open with whatever fields
                // were filled before the error.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Selecting all on focus means typing replaces the whole amount instead of inserting into
        /// it.
        /// </summary>
        private void NumericTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var numericTextBox = sender as NumericTextBox;
            numericTextBox.SelectAll();
        }

        /// <summary>
        /// Switches the bound edit flag and IsCancel together, so both always carry the same value.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
            IsCancel = isEditMode;
        }

        /// <summary>
        /// Order of steps: validate unless in View, build the key from the current fields, count
        /// matching rows in cdhdm, then branch on the action.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (StartUp.currActionTask != ActionTask.View && !ValidateData()) return;
                // Built exactly like sttOld, so in Edit, if none of the key parts changed, stt
                // equals sttOld and an existing row is not treated as a conflict.
                string stt = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1) + StartUp.M_MA_DVCS + txtMaTk.Text.Trim() +
                             txtSoHD.Text.Trim() + txtMaKhach.Text.Trim();
                // The duplicate check runs for every action, but only Edit and Add act on its
                // result.
                bool kiemTra = KiemTraSoDuDaCo(stt);
                switch (StartUp.currActionTask)
                {
                    case ActionTask.View:
                        // View makes no database call and just closes.
                        IsCancel = false;
                        Close();
                        break;
                    case ActionTask.Edit:
                        // Edit rejects the key only when it exists and differs from the edited
                        // record's own key in sttOld. Leaving the key parts unchanged is allowed.
                        if (kiemTra && stt != sttOld)
                        {
                            ExMessageBox.Show(110, StartupBase.SysObj, "Số dư đã có!", "", MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
                            txtMaTk.IsFocus = true;
                            return;
                        }
                        // SqlException is handled inside the save methods. Any other exception is
                        // shown by the catch below, after which the dialog still reaches Close.
                        SuaSoDuHopDong();
                        break;
                    case ActionTask.Add:
                        if (kiemTra)
                        {
                            ExMessageBox.Show(115, StartupBase.SysObj, "Số dư đã có!", "", MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
                            txtMaTk.IsFocus = true;
                            return;
                        }
                        ThemSoDuHopDong();
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Reached after a successful save or after any caught exception. Only failed
            // validation and a duplicate key return early, leaving the dialog open.
            IsCancel = false;
            Close();
        }

        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void ThemSoDuHopDong()
        {
            string sql = "CDHDM_F4";
            var cmd = new SqlCommand(sql);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartUp.M_MA_DVCS;
            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = txtMaTk.Text.Trim();
            cmd.Parameters.Add("@ma_hdm", SqlDbType.VarChar).Value = txtSoHD.Text.Trim();
            cmd.Parameters.Add("@du_no00", SqlDbType.Decimal).Value = txtDuNo.Value;
            cmd.Parameters.Add("@du_no_nt00", SqlDbType.Decimal).Value = txtDuNoNT.Value;
            cmd.Parameters.Add("@du_co00", SqlDbType.Decimal).Value = txtDuCo.Value;
            cmd.Parameters.Add("@du_co_nt00", SqlDbType.Decimal).Value = txtDuCoNT.Value;
            cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
            // Date and time are passed separately; the time is a 24-hour "HH:mm:ss" string.
            cmd.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
            cmd.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
            cmd.Parameters.Add("@user_id0", SqlDbType.Decimal).Value = StartUp.M_User_Id;
            // Both the creator and the last-change user names come from the first row of UserInfo.
            cmd.Parameters.Add("@user_name", SqlDbType.NVarChar).Value =
                StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            cmd.Parameters.Add("@user_name0", SqlDbType.NVarChar).Value =
                StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char).Value = txtMaNT.Text.Trim();
            cmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = txtMaKhach.Text.Trim();

            try
            {
                if (StartupBase.SysObj.ExcuteNonQuery(cmd) > 0)
                {
                    // them 1 dong vao grid
                    var dr = StartUp.dt.NewRow();
                    dr["ma_dvcs"] = StartUp.M_MA_DVCS;
                    dr["tk"] = txtMaTk.Text.Trim();
                    dr["ma_hdm"] = txtSoHD.Text.Trim();
                    dr["ma_qs"] = txtMa_qs.Text.Trim();
                    dr["ngay_ct"] = txtNgay_ct.Value;
                    dr["dien_giai"] = lblTenSoHD.Text;
                    dr["du_no00"] = txtDuNo.Value;
                    dr["du_no_nt00"] = txtDuNoNT.Value;
                    dr["du_co00"] = txtDuCo.Value;
                    dr["du_co_nt00"] = txtDuCoNT.Value;
                    // For a new row the creation stamps (date0, time0, user_id0) and the change
                    // stamps (date, time, user_id) are all set to now and to the current user.
                    dr["date0"] = DateTime.Now.Date;
                    dr["time0"] = DateTime.Now.ToString("HH:mm:ss");
                    dr["user_id0"] = StartUp.M_User_Id;
                    dr["date"] = DateTime.Now.Date;
                    dr["time"] = DateTime.Now.ToString("HH:mm:ss");
                    dr["user_id"] = StartUp.M_User_Id;
                    dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    dr["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    dr["ma_nt"] = txtMaNT.Text.Trim();
                    dr["ma_kh"] = txtMaKhach.Text.Trim();
                    // Only the customer-name column for the current language is written; the other
                    // one is left unset in the new row.
                    if (StartupBase.M_LAN.Equals("V"))
                        dr["ten_kh"] = lblTenKH.Text.Trim();
                    else
                        dr["ten_kh2"] = lblTenKH.Text.Trim();
                    StartUp.dt.Rows.Add(dr);
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = dr;
                }
            }
            catch (SqlException ex)
            {
                MessageBox.Show("SQLERROR: " + ex);
            }
        }

        public void SuaSoDuHopDong()
        {
            string sql = "CDHDM_F3";
            var cmd = new SqlCommand(sql);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@stt", SqlDbType.VarChar).Value = sttOld;
            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = txtMaTk.Text.Trim();
            cmd.Parameters.Add("@ma_hdm", SqlDbType.VarChar).Value = txtSoHD.Text.Trim();
            cmd.Parameters.Add("@du_no00", SqlDbType.Decimal).Value = txtDuNo.Value;
            cmd.Parameters.Add("@du_no_nt00", SqlDbType.Decimal).Value = txtDuNoNT.Value;
            cmd.Parameters.Add("@du_co00", SqlDbType.Decimal).Value = txtDuCo.Value;
            cmd.Parameters.Add("@du_co_nt00", SqlDbType.Decimal).Value = txtDuCoNT.Value;
            cmd.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
            cmd.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
            cmd.Parameters.Add("@user_id", SqlDbType.Decimal).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@user_name", SqlDbType.NVarChar).Value =
                StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char).Value = txtMaNT.Text.Trim();
            cmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = txtMaKhach.Text.Trim();

            try
            {
                if (StartupBase.SysObj.ExcuteNonQuery(cmd) > 0)
                {
                    currRecord.Cells["tk"].Value = txtMaTk.Text.Trim();
                    currRecord.Cells["ma_hdm"].Value = txtSoHD.Text.Trim();
                    currRecord.Cells["ma_qs"].Value = txtMa_qs.Text.Trim();
                    currRecord.Cells["ngay_ct"].Value = txtNgay_ct.Value;
                    currRecord.Cells["dien_giai"].Value = lblTenSoHD.Text;
                    currRecord.Cells["du_no00"].Value = txtDuNo.Value;
                    currRecord.Cells["du_no_nt00"].Value = txtDuNoNT.Value;
                    currRecord.Cells["du_co00"].Value = txtDuCo.Value;
                    currRecord.Cells["du_co_nt00"].Value = txtDuCoNT.Value;
                    currRecord.Cells["date"].Value = DateTime.Now.Date;
                    currRecord.Cells["time"].Value = DateTime.Now.ToString("HH:mm:ss");
                    currRecord.Cells["user_name"].Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    currRecord.Cells["ma_nt"].Value = txtMaNT.Text.Trim();
                    currRecord.Cells["ma_kh"].Value = txtMaKhach.Text.Trim();
                    if (StartupBase.M_LAN.Equals("V"))
                        currRecord.Cells["ten_kh"].Value = lblTenKH.Text.Trim();
                    else
                        currRecord.Cells["ten_kh2"].Value = lblTenKH.Text.Trim();
                }
            }
            catch (SqlException ex)
            {
                MessageBox.Show("SQLERROR: " + ex);
            }
        }

        /// <summary>
        /// Counts cdhdm rows whose right-trimmed year, unit, account, order code and customer,
        /// concatenated, equal stt. This is the same layout that OK and Form_Loaded build in C#.
        /// STR(nam,4) turns the numeric year into text before trimming. The key is passed as a
        /// parameter.
        /// </summary>
        private bool KiemTraSoDuDaCo(string stt)
        {
            var sql =
                "SELECT COUNT(*) FROM cdhdm WHERE (RTRIM(STR(nam,4)) + RTRIM(ma_dvcs) + RTRIM(tk) + RTRIM(ma_hdm) + RTRIM(ma_kh)) = @stt";
            var cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@stt", SqlDbType.VarChar).Value = stt;
            // The scalar result is turned into text and parsed; any count of one or more means the
            // key exists.
            if (int.Parse(StartupBase.SysObj.ExcuteScalar(cmd).ToString()) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns false on the first failing rule after showing its message and moving focus.
        /// IsNullOrEmpty lets an order code made only of spaces pass this first check.
        /// </summary>
        public bool ValidateData()
        {
            if (string.IsNullOrEmpty(txtSoHD.Text))
            {
                ExMessageBox.Show(120, StartupBase.SysObj, "Chưa vào Số đh mua!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtSoHD.IsFocus = true;
                return false;
            }

            // The book number must equal the one taken from the chosen order or the edited record.
            // The comparison is exact, with no trimming, so a book number typed after the order
            // was picked is refused.
            if (txtMa_qs.Text != ma_qsRoot)
            {
                ExMessageBox.Show(890, StartupBase.SysObj, "Đơn hàng không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtSoHD.IsFocus = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates the unit name label from the lookup result, or clears it when the code did not
        /// resolve.
        /// </summary>
        private void txtMaDonVi_PreviewLostFocus(object sender,
            KeyboardFocusChangedEventArgs e)
        {
            if (txtMaDonVi.RowResult == null)
                lblTenDonVi.Text = "";
            else
            {
                if (StartupBase.M_LAN.Equals("V"))
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs"].ToString();
                else
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs2"].ToString();
            }
        }

        /// <summary>
        /// Acts only while in edit mode. The else belongs to the inner if. Home currency
        /// (StartUp.M_MA_NT0) zeroes and locks both foreign-currency amounts; any other currency
        /// unlocks them without changing their values.
        /// </summary>
        private void txtMaNT_ValueChanged()
        {
            if (FormInEditMode.IsEditMode)
                if (txtMaNT.Text.Trim().Equals(StartUp.M_MA_NT0))
                {
                    txtDuNoNT.Value = 0;
                    txtDuCoNT.Value = 0;
                    txtDuNoNT.IsReadOnly = true;
                    txtDuCoNT.IsReadOnly = true;
                }
                else
                {
                    txtDuNoNT.IsReadOnly = false;
                    txtDuCoNT.IsReadOnly = false;
                }
        }

        /// <summary>
        /// Resolves the account on every focus loss. When it is found, the name is shown and the
        /// currency is copied from the account row, then the currency rule is applied again. When
        /// it is not found, only the name is cleared and the currency is kept.
        /// </summary>
        private void txtMaTk_PreviewLostFocus(object sender,
            KeyboardFocusChangedEventArgs e)
        {
            txtMaTk.SearchInit();
            if (txtMaTk.RowResult == null)
            {
                lblTenTK.Text = "";
            }
            else
            {
                if (StartupBase.M_LAN.Equals("V"))
                    lblTenTK.Text = txtMaTk.RowResult["ten_tk"].ToString();
                else
                    lblTenTK.Text = txtMaTk.RowResult["ten_tk2"].ToString();
                txtMaNT.Text = txtMaTk.RowResult["ma_nt"].ToString().Trim();
                txtMaNT_ValueChanged();
            }
        }

        /// <summary>
        /// When an order resolves, it copies book, date, customer and account (from ma_nx) into the
        /// form. It sets ma_qsRoot, which lets ValidateData pass. It then runs the account handler
        /// so the currency follows. When the order does not resolve, only its description is
        /// cleared and the other fields keep their values.
        /// </summary>
        private void txtSoHD_PreviewLostFocus(object sender,
            KeyboardFocusChangedEventArgs e)
        {
            if (txtSoHD.RowResult == null)
            {
                lblTenSoHD.Text = "";
            }
            else
            {
                // Both language branches read the same dien_giai column.
                if (StartupBase.M_LAN.Equals("V"))
                    lblTenSoHD.Text = txtSoHD.RowResult["dien_giai"].ToString();
                else
                    lblTenSoHD.Text = txtSoHD.RowResult["dien_giai"].ToString();
                txtMa_qs.Text = txtSoHD.RowResult["ma_qs"].ToString();
                ma_qsRoot = txtSoHD.RowResult["ma_qs"].ToString();
                txtNgay_ct.Value = txtSoHD.RowResult["ngay_ct"];
                txtMaKhach.Text = txtSoHD.RowResult["ma_kh"].ToString();
                txtMaTk.Text = txtSoHD.RowResult["ma_nx"].ToString();
                txtMaTk_PreviewLostFocus(null, null);
                lblTenKH.Text = M_LAN.Equals("V") ? txtSoHD.RowResult["ten_kh"].ToString().Trim() : txtSoHD.RowResult["ten_kh2"].ToString().Trim();
            }
        }

        /// <summary>
        /// Only Key.LeftShift has a case here, and that case just breaks.
        /// </summary>
        private void _confirmGridview_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.LeftShift:
                    break;
            }
        }

        /// <summary>
        /// SearchInit runs only when there is no lookup result yet. The book name is then shown, or
        /// cleared if the code did not resolve.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_qs.RowResult == null) txtMa_qs.SearchInit();
            if (txtMa_qs.RowResult != null)
            {
                if (M_LAN.Equals("V")) lblTenQs.Text = txtMa_qs.RowResult["ten_qs"].ToString();
                else lblTenQs.Text = txtMa_qs.RowResult["ten_qs2"].ToString();
            }
            else lblTenQs.Text = "";

            // With a non-empty book code, the order filter becomes the base filter plus a LIKE on
            // ma_qs, with single quotes doubled. For example "Q1" appends " AND ma_qs LIKE 'Q1'".
            // Because it is a LIKE pattern, % and _ in the code act as wildcards. An empty code
            // leaves the previous filter in place.
            if (!string.IsNullOrEmpty(txtMa_qs.Text))
            {
                txtSoHD.Filter = filterHD + string.Format(" AND ma_qs LIKE '{0}'", txtMa_qs.Text.Replace("'", "''"));
            }
        }
    }
}
