/*
 * A WPF form adds, edits or shows one row of a table of accumulated debit and credit amounts, each
 * row keyed by year, unit code, account and contract code. The constructor picks the record from
 * the shared browse grid in StartUp. Form_Loaded fills the boxes from that record, and the
 * LostFocus handler fills the name labels and the IsNo/IsCo flags from each lookup's RowResult. On
 * OK the form checks the inputs and checks whether the key already exists. It then runs the stored
 * procedure in add ('M') or edit ('S') mode and copies the values back into StartUp's grid data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Data;
using System.Data.SqlClient;
using System.Data.Sql;

namespace CAKULK0
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : JalroTra.Form
    {
        /// <summary>
        /// The grid record this form fills from and, in edit mode, writes back to. The constructor
        /// sets it, and it stays null when the browse grid has no records, so every branch of
        /// Form_Loaded checks it before reading cells.
        /// </summary>
        public DataRecord currRecord { get { return (DataRecord)GetValue(currRecordProperty); } set { SetValue(currRecordProperty, value); } }
        public static readonly DependencyProperty currRecordProperty = DependencyProperty.Register("currRecord", typeof(DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));
        
        public int nam = 0;

        /// <summary>
        /// Set only from the selected account's no_co value, in Form_Loaded and in the LostFocus
        /// handler for txtMaTk.
        /// </summary>
        public bool IsNo 
        { 
            get{return (bool)GetValue(IsNoProperty);} 
            set{SetValue(IsNoProperty,value);} 
        }
        public static readonly DependencyProperty IsNoProperty =
            DependencyProperty.Register("IsNo", typeof(bool), typeof(NewFrm), new UIPropertyMetadata(true));

        public bool IsCo 
        {
            get { return (bool)GetValue(IsCoProperty); }
            set { SetValue(IsCoProperty, value); }
        }
        public static readonly DependencyProperty IsCoProperty =
            DependencyProperty.Register("IsCo", typeof(bool), typeof(NewFrm), new UIPropertyMetadata(true));

        public string sttOld = "";
        public string maNT = "";
        /// <summary>
        /// The contract code captured when an existing record is loaded in Edit or View mode.
        /// </summary>
        public string ma_kuOld = "";
        /// <summary>
        /// Read from the system option in Form_Loaded. Comparing it with "V" chooses between the
        /// base name columns (ten_ku, ten_vv, ...) and their "2" variants.
        /// </summary>
        private string M_LAN = string.Empty;

        /// <summary>
        /// The shared edit-mode object from the XAML resource "IsInEditMode". The constructor looks
        /// it up, and EnableEditMode switches its flag.
        /// </summary>
        private JalroTra.EditModeBindingObject FormInEditMode;
        public NewFrm()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            FormInEditMode = (JalroTra.EditModeBindingObject)this.FindResource("IsInEditMode");
            // Uses the browse's active record only when it has a real index. Otherwise it falls
            // back to the first grid record and makes that record active, so the grid and the form
            // agree. With no records, currRecord stays null.
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
            {
                currRecord = StartUp.oBrowse.ActiveRecord;
            }else
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)//Giá trị mặc định của TextBox
        {
            // This must run before the Edit and View branches below, because the LostFocus handler
            // they call reads M_LAN to choose the label columns.
            M_LAN = BindingSysObj.GetOption("M_LAN").ToString();
            nam = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
            LorlaNor.SysFunc.LoadIcon(this); //Load Icon
            try
            {
                // Each mode fills the form differently. Add starts from the user's unit and copies
                // only the account from the selected record, while Edit and View load every field.
                switch (StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.Add://them moi
                        // The default unit is the logged-in system unit. SearchInit resolves it so
                        // that RowResult can supply the unit name.
                        txtMaDonVi.Text = JalroTra.StartupBase.SysObj.M_ma_dvcs;
                        txtMaDonVi.SearchInit();
                        if (txtMaDonVi.RowResult != null) lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs"].ToString();
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            txtMaTk.Text = currRecord.Cells["tk"].Value.ToString().Trim();
                            txtMaTk.SearchInit();
                            if (txtMaTk.RowResult != null)
                            {
                                // This line reads the static StartupBase.M_LAN rather than the
                                // M_LAN field that the LostFocus handler uses.
                                if (JalroTra.StartupBase.M_LAN.Equals("V")) lblTenTK.Text = txtMaTk.RowResult["ten_tk"].ToString(); else lblTenTK.Text = txtMaTk.RowResult["ten_tk2"].ToString();
                                string IsNoIsCo = txtMaTk.RowResult["no_co"].ToString().Trim();
                                // A no_co of "0" sets both flags true, "1" sets only IsNo, and any
                                // other value, including an empty one, sets only IsCo.
                                if (IsNoIsCo == "0") { IsNo = true; IsCo = true; }
                                else if (IsNoIsCo == "1") { IsNo = true; IsCo = false; }
                                else { IsNo = false; IsCo = true; }
                            }
                        }
                        this.maNT = StartUp.M_MA_NT0;
                        txtMaDonVi.IsFocus = true;
                        break;
                    case SmDefine.ActionTask.Edit://sua
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            txtMaTk.Text = currRecord.Cells["tk"].Value.ToString(); txtMaTk.SearchInit();
                            // Calling the LostFocus handler directly, with null event args, reuses
                            // its label and flag logic after SearchInit. This works because the
                            // handler uses only the sender.
                            AutoCompleteTextBox_LostFocus(txtMaTk, null);
                            txtMaDonVi.Text = currRecord.Cells["ma_dvcs"].Value.ToString().Trim(); txtMaDonVi.SearchInit();
                            AutoCompleteTextBox_LostFocus(txtMaDonVi, null);
                            txtMaKu.Text = currRecord.Cells["ma_ku"].Value.ToString().Trim(); txtMaKu.SearchInit();
                            AutoCompleteTextBox_LostFocus(txtMaKu, null);
                            txtMahd.Text = currRecord.Cells["ma_hd"].Value.ToString().Trim(); txtMahd.SearchInit();
                            AutoCompleteTextBox_LostFocus(txtMahd, null);
                            txtMavv.Text = currRecord.Cells["ma_vv"].Value.ToString().Trim(); txtMavv.SearchInit();
                            AutoCompleteTextBox_LostFocus(txtMavv, null);
                            // Read after the contract box is filled, so it holds the trimmed
                            // loaded code.
                            ma_kuOld = txtMaKu.Text;
                            txtLKNo.Value = currRecord.Cells["lk_no"].Value;
                            txtLKNoNT.Value = currRecord.Cells["lk_no_nt"].Value;
                            txtLKCo.Value = currRecord.Cells["lk_co"].Value;
                            txtLKCoNT.Value = currRecord.Cells["lk_co_nt"].Value;
                            txtLKNo1.Value = currRecord.Cells["lk_no1"].Value;
                            txtLKNoNT1.Value = currRecord.Cells["lk_no_nt1"].Value;
                            txtLKCo1.Value = currRecord.Cells["lk_co1"].Value;
                            txtLKCoNT1.Value = currRecord.Cells["lk_co_nt1"].Value;
                            // The key is built the same way as stt in OnOk: the year text, then
                            // the trimmed unit, account and contract codes, joined with no
                            // separator. For example, unit "A", account "131" and contract "K1"
                            // give the year followed by "A131K1".
                            sttOld = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString() + txtMaDonVi.Text.Trim() + txtMaTk.Text.Trim() + txtMaKu.Text.Trim();
                        }
                        txtMaDonVi.IsFocus = true;
                        break;
                    case SmDefine.ActionTask.View://xem
                        // View loads exactly the same fields as Edit. Only the OK button handling
                        // differs, in the step below and in OnOk.
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            txtMaTk.Text = currRecord.Cells["tk"].Value.ToString(); txtMaTk.SearchInit();
                            AutoCompleteTextBox_LostFocus(txtMaTk, null);
                            txtMaDonVi.Text = currRecord.Cells["ma_dvcs"].Value.ToString().Trim(); txtMaDonVi.SearchInit();
                            AutoCompleteTextBox_LostFocus(txtMaDonVi, null);
                            txtMaKu.Text = currRecord.Cells["ma_ku"].Value.ToString().Trim(); txtMaKu.SearchInit();
                            AutoCompleteTextBox_LostFocus(txtMaKu, null);
                            txtMahd.Text = currRecord.Cells["ma_hd"].Value.ToString().Trim(); txtMahd.SearchInit();
                            AutoCompleteTextBox_LostFocus(txtMahd, null);
                            txtMavv.Text = currRecord.Cells["ma_vv"].Value.ToString().Trim(); txtMavv.SearchInit();
                            AutoCompleteTextBox_LostFocus(txtMavv, null);
                            ma_kuOld = txtMaKu.Text;
                            txtLKNo.Value = currRecord.Cells["lk_no"].Value;
                            txtLKNoNT.Value = currRecord.Cells["lk_no_nt"].Value;
                            txtLKCo.Value = currRecord.Cells["lk_co"].Value;
                            txtLKCoNT.Value = currRecord.Cells["lk_co_nt"].Value;
                            txtLKNo1.Value = currRecord.Cells["lk_no1"].Value;
                            txtLKNoNT1.Value = currRecord.Cells["lk_no_nt1"].Value;
                            txtLKCo1.Value = currRecord.Cells["lk_co1"].Value;
                            txtLKCoNT1.Value = currRecord.Cells["lk_co_nt1"].Value;
                            sttOld = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString() + txtMaDonVi.Text.Trim() + txtMaTk.Text.Trim() + txtMaKu.Text.Trim();
                        }
                        //giấu nút ok
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            _confirmGridview.ButtonType = 0; // was ConfirmGridView.Button.Add (OK + Cancel)
                        }), System.Windows.Threading.DispatcherPriority.Background);
                        break;
                        
                }
            }
            catch (Exception ex)
            {
                // Any failure while filling the form is shown as a message, and the form stays
                // open with whatever fields were already filled.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Refreshes the name label of the lookup box that lost focus. When the lookup found
        /// nothing, it clears the label of four of the boxes. txtMaTk is not in that list, so its
        /// label and the IsNo/IsCo flags keep their earlier values.
        /// </summary>
        private void AutoCompleteTextBox_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            JalroTra.AutoCompleteTextBox txtBox = sender as JalroTra.AutoCompleteTextBox;
            if (txtBox.RowResult == null)
            {
                switch (txtBox.Name)
                {
                    case "txtMaKu":
                        lblTenKu.Text = "";
                        break;
                    case "txtMaDonVi":
                        lblTenDonVi.Text = "";
                        break;
                    case "txtMavv":
                        lblTenvv.Text = "";
                        break;
                    case "txtMahd":
                        lblTenhd.Text = "";
                        break;
                }
                return;
            }
            switch (txtBox.Name)
            {
                case "txtMaTk":
                    // The same no_co mapping to IsNo/IsCo as in the Add branch of Form_Loaded.
                    if (M_LAN == "V") lblTenTK.Text = txtMaTk.RowResult["ten_tk"].ToString(); else lblTenTK.Text = txtMaTk.RowResult["ten_tk2"].ToString();
                    string IsNoIsCo = txtMaTk.RowResult["no_co"].ToString().Trim();
                    if (IsNoIsCo == "0") { IsNo = true; IsCo = true; }
                    else if (IsNoIsCo == "1") { IsNo = true; IsCo = false; }
                    else { IsNo = false; IsCo = true; }
                    break;
                case "txtMaKu":
                    if (M_LAN == "V") lblTenKu.Text = txtMaKu.RowResult["ten_ku"].ToString();
                    else lblTenKu.Text = txtMaKu.RowResult["ten_ku2"].ToString();
                    break;
                case "txtMahd":
                    if (M_LAN == "V") lblTenhd.Text = txtMahd.RowResult["dien_giai"].ToString();
                    else lblTenhd.Text = txtMahd.RowResult["dien_giai2"].ToString();
                    break;
                case "txtMavv":
                    if (M_LAN == "V") lblTenvv.Text = txtMavv.RowResult["ten_vv"].ToString();
                    else lblTenvv.Text = txtMavv.RowResult["ten_vv2"].ToString();
                    break;
                case "txtMaDonVi":
                    if (M_LAN == "V") lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs"].ToString();
                    else lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs2"].ToString();
                    break;
            }                 
        }
        private void NumericTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            JalroTra.NumericTextBox txtBox = sender as JalroTra.NumericTextBox;
            // Selecting the whole content on focus lets typing replace the amount instead of
            // adding to it.
            txtBox.SelectAll();
        }
        /// <summary>
        /// The shared edit-mode object is presumably bound by XAML elements; switching its flag
        /// from here affects any elements that use that resource.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }
        /// <summary>
        /// The OK flow is: leave if the form is in View mode, let a focused lookup check itself,
        /// validate, build the key, check for duplicates, then call the add or edit routine. Each
        /// of those routines closes the form only when the database reports affected rows.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)//Nút Ok ở cuối màn hình
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                this.Close();
                return;
            }
            try
            {
                #region
                // The type check is an exact match, so a subclass of TextBoxAutoComplete would
                // skip this. When the focused inner box belongs to a parent lookup, that parent's
                // CheckLostFocus can stop the save.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(JalroTra.TextBoxAutoComplete)))
                {
                    JalroTra.TextBoxAutoComplete fcus = Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete;
                    if (fcus.ParentControl != null)
                    {
                        if (!fcus.ParentControl.CheckLostFocus())
                            return;
                    }
                }
                if (!ValidateData()) return;
                // The key is built the same way as sttOld in Form_Loaded, so the Edit branch can
                // compare the two strings directly.
                string stt = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString() + txtMaDonVi.Text.Trim() + txtMaTk.Text.Trim() + txtMaKu.Text.Trim();
     
                bool ktraTonTai = KiemTraSoPhatSinhDaCo(stt);
              
        
                
                switch (StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.View:
                        break;
                    case SmDefine.ActionTask.Edit:
                        #region Sửa
                        // In Edit mode a match counts as a conflict only when the key has changed.
                        // An unchanged key will always find the record's own row.
                        if (ktraTonTai && stt != sttOld)
                        {
                            JalroTra.ExMessageBox.Show(3865, StartupBase.SysObj, "Mã đã có hoặc lồng nhau!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtMaKu.IsFocus = true;
                            return;
                        }

                        SuaSoPhatSinhLuyKe();
                        #endregion
                        break;
                    case SmDefine.ActionTask.Add: //thêm mới
                        #region
                        // In Add mode any existing row with the same joined key blocks the insert.
                        if (ktraTonTai)
                        {
                            JalroTra.ExMessageBox.Show(3870, StartupBase.SysObj, "Mã đã có hoặc lồng nhau!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtMaKu.IsFocus = true;
                            return;
                        }
                        ThemSoPhatSinhLuyKe();
                        #endregion
                        break;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // This also catches parse errors from the add and edit routines, because those
                // routines catch only SqlException.
                MessageBox.Show(ex.Message); return;
            }
        }

        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)//Nút cancel ở cuối màn hình
        {
            this.Close();
        }
        public void ThemSoPhatSinhLuyKe()
        {
            string sqlText = "CAKULK0_F3";
            SqlCommand command = new SqlCommand(sqlText);
            command.CommandType = CommandType.StoredProcedure;
            // The procedure receives sttOld, the key captured at load, and the key fields
            // separately.
            command.Parameters.Add("@stt", SqlDbType.VarChar).Value = sttOld;
            command.Parameters.Add("@nam", SqlDbType.Decimal).Value = nam;
            command.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtMaDonVi.Text.Trim();
            command.Parameters.Add("@tk", SqlDbType.VarChar).Value = txtMaTk.Text.Trim();
            command.Parameters.Add("@ma_ku", SqlDbType.VarChar).Value = txtMaKu.Text.Trim();
            command.Parameters.Add("@ten_ku", SqlDbType.NVarChar).Value = lblTenKu.Text;
            command.Parameters.Add("@ma_hd", SqlDbType.VarChar).Value = txtMahd.Text.Trim();
            command.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtMavv.Text.Trim();
            command.Parameters.Add("@ma_nt", SqlDbType.Char).Value = maNT;
            // decimal.Parse uses the current culture. Empty or non-numeric text throws
            // FormatException, which the catch in OnOk reports.
            command.Parameters.Add("@lk_no", SqlDbType.Decimal).Value = decimal.Parse(txtLKNo.Text);
            command.Parameters.Add("@lk_no_nt", SqlDbType.Decimal).Value = decimal.Parse(txtLKNoNT.Text);
            command.Parameters.Add("@lk_co", SqlDbType.Decimal).Value = decimal.Parse(txtLKCo.Text);
            command.Parameters.Add("@lk_co_nt", SqlDbType.Decimal).Value = decimal.Parse(txtLKCoNT.Text);
            command.Parameters.Add("@lk_no1", SqlDbType.Decimal).Value = decimal.Parse(txtLKNo1.Text);
            command.Parameters.Add("@lk_no_nt1", SqlDbType.Decimal).Value = decimal.Parse(txtLKNoNT1.Text);
            command.Parameters.Add("@lk_co1", SqlDbType.Decimal).Value = decimal.Parse(txtLKCo1.Text);
            command.Parameters.Add("@lk_co_nt1",SqlDbType.Decimal).Value = decimal.Parse(txtLKCoNT1.Text);
            command.Parameters.Add("@user_id", SqlDbType.Decimal).Value = StartUp.M_User_Id;
            command.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            command.Parameters.Add("@moi_sua", SqlDbType.Char).Value = 'M';

            try
            {
                // When no rows are affected, nothing is added, no message appears and the form
                // stays open.
                if (StartupBase.SysObj.ExcuteNonQuery(command) > 0)
                {
                    // The local row copies the values sent to the database so the grid shows them
                    // without a reload. A failed Add on the DataTable is not caught here and
                    // reaches OnOk's catch.
                    DataRow add = StartUp.dt.NewRow();
                    add["ma_dvcs"] = txtMaDonVi.Text.Trim();
                    add["tk"] = txtMaTk.Text.Trim();
                    add["ma_ku"] = txtMaKu.Text.Trim();
                    add["ten_ku"] = lblTenKu.Text;
                    add["ma_hd"] = txtMahd.Text;
                    add["ma_vv"] = txtMavv.Text;
                    add["lk_no"] = txtLKNo.Value;
                    add["lk_no_nt"] = txtLKNoNT.Value;
                    add["lk_co"] = txtLKCo.Value;
                    add["lk_co_nt"] = txtLKCoNT.Value;
                    add["lk_no1"] = txtLKNo1.Value;
                    add["lk_no_nt1"] = txtLKNoNT1.Value;
                    add["lk_co1"] = txtLKCo1.Value;
                    add["lk_co_nt1"] = txtLKCoNT1.Value;
                    add["date"] = DateTime.Now.Date;
                    add["time"] = DateTime.Now.ToString("HH:mm:ss");
                    add["user_id"] = StartUp.M_User_Id;
                    add["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                    // On a new row the creation stamps (date0, time0, user_id0, user_name0) and
                    // the last-change stamps hold the same moment and user.
                    add["date0"] = DateTime.Now.Date;
                    add["time0"] = DateTime.Now.ToString("HH:mm:ss");
                    add["user_id0"] = StartUp.M_User_Id;
                    add["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                    StartUp.dt.Rows.Add(add);
                    // Making the new row the active data item selects it in the browse grid.
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = add;
                    this.Close();
                }
            }
            catch (SqlException Sql)
            {
                MessageBox.Show("SQLERROR: " + Sql);
            }
        }
        //Hàm dùng để sửa số phát sinh luỹ kế
        public void SuaSoPhatSinhLuyKe()
        {
            string sqlText = "CAKULK0_F3";
            SqlCommand command = new SqlCommand(sqlText);
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.Add("@stt", SqlDbType.VarChar).Value = sttOld;
            command.Parameters.Add("@nam", SqlDbType.Decimal).Value = nam;
            command.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtMaDonVi.Text.Trim();
            command.Parameters.Add("@tk", SqlDbType.VarChar).Value = txtMaTk.Text.Trim();
            command.Parameters.Add("@ma_ku", SqlDbType.VarChar).Value = txtMaKu.Text.Trim();
            command.Parameters.Add("@ten_ku", SqlDbType.NVarChar).Value = lblTenKu.Text;
            command.Parameters.Add("@ma_hd", SqlDbType.VarChar).Value = txtMahd.Text.Trim();
            command.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtMavv.Text.Trim();
            command.Parameters.Add("@ma_nt", SqlDbType.Char).Value = maNT;
            command.Parameters.Add("@lk_no", SqlDbType.Decimal).Value = decimal.Parse(txtLKNo.Text);
            command.Parameters.Add("@lk_no_nt", SqlDbType.Decimal).Value = decimal.Parse(txtLKNoNT.Text);
            command.Parameters.Add("@lk_co", SqlDbType.Decimal).Value = decimal.Parse(txtLKCo.Text);
            command.Parameters.Add("@lk_co_nt", SqlDbType.Decimal).Value = decimal.Parse(txtLKCoNT.Text);
            command.Parameters.Add("@lk_no1", SqlDbType.Decimal).Value = decimal.Parse(txtLKNo1.Text);
            command.Parameters.Add("@lk_no_nt1", SqlDbType.Decimal).Value = decimal.Parse(txtLKNoNT1.Text);
            command.Parameters.Add("@lk_co1", SqlDbType.Decimal).Value = decimal.Parse(txtLKCo1.Text);
            command.Parameters.Add("@lk_co_nt1",SqlDbType.Decimal).Value = decimal.Parse(txtLKCoNT1.Text);
            command.Parameters.Add("@user_id", SqlDbType.Decimal).Value = StartUp.M_User_Id;
            command.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            command.Parameters.Add("@moi_sua", SqlDbType.Char).Value = 'S';

            try
            {
                if (StartupBase.SysObj.ExcuteNonQuery(command) > 0)
                {
                    currRecord.Cells["tk"].Value = txtMaTk.Text.Trim();
                    currRecord.Cells["ma_ku"].Value = txtMaKu.Text.Trim();
                    currRecord.Cells["ma_dvcs"].Value = txtMaDonVi.Text.Trim();
                    // The contract name goes to ten_ku or ten_ku2, following StartupBase.M_LAN.
                    if (StartupBase.M_LAN.Equals("V")) currRecord.Cells["ten_ku"].Value = lblTenKu.Text;
                    else currRecord.Cells["ten_ku2"] .Value= lblTenKu.Text;
                    currRecord.Cells["ma_hd"].Value = txtMahd.Text;
                    currRecord.Cells["ma_vv"].Value = txtMavv.Text;
                    currRecord.Cells["lk_no"].Value = txtLKNo.Value;
                    currRecord.Cells["lk_no_nt"].Value = txtLKNoNT.Value;
                    currRecord.Cells["lk_co"].Value = txtLKCo.Value;
                    currRecord.Cells["lk_co_nt"].Value = txtLKCoNT.Value;
                    currRecord.Cells["lk_no1"].Value = txtLKNo1.Value;
                    currRecord.Cells["lk_no_nt1"].Value = txtLKNoNT1.Value;
                    currRecord.Cells["lk_co1"].Value = txtLKCo1.Value;
                    currRecord.Cells["lk_co_nt1"].Value = txtLKCoNT1.Value;
                    // Only the last-change date, time and user name are refreshed. user_id and the
                    // creation stamps keep their earlier values.
                    currRecord.Cells["date"].Value = DateTime.Now.Date;
                    currRecord.Cells["time"].Value = DateTime.Now.ToString("HH:mm:ss");
                    currRecord.Cells["user_name"].Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    this.Close();
                }
            }
            catch (SqlException Sql)
            {
                MessageBox.Show("SQLERROR: " + Sql);
            }
        }
        //Hàm này để kiểm tra xem số phát sinh này đã có trong lkku chưa
        private bool KiemTraSoPhatSinhDaCo(string stt)
        {
            // The stored columns are joined the same way as the key built in the form. STR(nam,4)
            // gives a four-character right-aligned year, and RTRIM removes trailing spaces from
            // each part. Because the parts have no separator, any row whose joined text spells the
            // same string counts as a match.
            string sqlText = "SELECT COUNT(*) FROM lkku WHERE (RTRIM(STR(nam,4)) + RTRIM(ma_dvcs) + RTRIM(tk) + RTRIM(ma_ku)) = @stt";
            SqlCommand command = new SqlCommand(sqlText);
            command.Parameters.Add("@stt", SqlDbType.VarChar).Value = stt;
            // The scalar count is read through its text form. Any count above zero means the key
            // already exists.
            if (int.Parse(StartupBase.SysObj.ExcuteScalar(command).ToString()) > 0) return true;
            else return false;
        }
        /// <summary>
        /// The checks run in this order: unit, account, contract code. The first one that fails
        /// shows its message, moves focus to that box and returns false.
        /// </summary>
        public bool ValidateData() //Kiểm tra các textbox nhập vào có  rỗng hay không ?
        {
            if (txtMaDonVi.Text.Trim().Equals(""))
            {
                JalroTra.ExMessageBox.Show(3876, StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaDonVi.IsFocus = true;
                return false;
            }
            // SearchInit runs the lookup again on the current text, so an account the user typed
            // but never left is still checked against the list.
            txtMaTk.SearchInit();
            if (txtMaTk.RowResult == null)
            {
                JalroTra.ExMessageBox.Show(3875, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaTk.IsFocus = true;
                return false;
            }
            // Unlike the unit check, this one does not trim the text.
            if (string.IsNullOrEmpty(txtMaKu.Text))
            {
                JalroTra.ExMessageBox.Show(3900, StartupBase.SysObj, "Chưa vào mã khế ước!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaKu.IsFocus = true;
                return false;
            }
            return true;
        }

        private void txtMaKu_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
