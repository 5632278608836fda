/*
 * Loads, edits and saves one row of amount fields (lk_no through lk_co_nt1). Each row is keyed by
 * year, unit code, account, project code and fee code, and StartUp.currActionTask picks add, edit
 * or view mode. The constructor picks the browse grid record to work on. Form_Loaded fills the
 * code and amount boxes from that record, and AutoCompleteTextBox_LostFocus turns each code into
 * its name label and, for the account, sets IsNo and IsCo. On OK, ValidateData runs first, then
 * KiemTraSoPhatSinhDaCo checks a concatenated key against table lkvv, and ThemSoPhatSinhLuyKe or
 * SuaSoPhatSinhLuyKe sends every field to stored procedure BELDELOR_F3. After a successful call, a
 * new row is added to StartUp.dt or the edited grid record's cells are overwritten, so the browse
 * shows the change.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using System.Resources;


namespace BELDELOR
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : JalroTra.Form
    {
        #region Khai báo biến
        public int nam;
        /// <summary>
        /// Resource keyed IsInEditMode, fetched once in the constructor; EnableEditMode only writes
        /// its IsEditMode flag.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Language option read at the start of Form_Loaded; "V" selects the ten_* name columns,
        /// and any other value selects the ten_*2 columns.
        /// </summary>
        private string M_LAN = string.Empty;

        public NewFrm()
        {
            InitializeComponent();            
            this.BindingSysObj = StartupBase.SysObj;
            // FindResource throws when the key is missing, and the cast throws if the resource is
            // of another type, so the form cannot be built without this resource.
            this.FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            // An active record with Index -1 is treated as none. The form then falls back to the
            // first browse record and makes it active; with no records, or no browse when opened
            // through Extend_oBrowse_Command, currRecord stays null and the Edit and View branches
            // load nothing.
            if (StartUp.oBrowse != null && StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
            {
                this.currRecord = StartUp.oBrowse.ActiveRecord;
            }
            else
            {
                if (StartUp.oBrowse != null && StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0) 
                {
                    this.currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
            // Display formats come from system options: M_IP_TIEN for the four boxes without NT in
            // their names, M_IP_TIEN_NT for the four with NT.
            txtLKNo1.Format = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            txtLKCo1.Format = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            txtLKNoNT1.Format = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            txtLKCoNT1.Format = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            txtLKNo.Format = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            txtLKCo.Format = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            txtLKNoNT.Format = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            txtLKCoNT.Format = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
        }
        #endregion

        #region Xử lý sự kiện

        #region Form

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Lấy ngôn ngữ .......
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            txtMaTk.IsFocus = true;
            // nam must be set here, before any save, because both save methods send it as @nam.
            nam = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1); 
            LorlaNor.SysFunc.LoadIcon(this);

            try
            {
                // Only Add, Edit and View are handled; any other task leaves every box empty.
                switch (StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.Add:
                        // A new row starts with the logged-in unit code; SearchInit looks it up,
                        // and if nothing matches, the unit name label stays blank.
                        txtMaDonVi.Text = StartupBase.SysObj.M_ma_dvcs; 
                        txtMaDonVi.SearchInit();
                        if(txtMaDonVi.RowResult != null)
                        lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs"].ToString();

                        // From the browse record, only the account is copied into a new row; the
                        // other codes and all amounts start empty.
                        if(currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            this.txtMaTk.Text = this.currRecord.Cells["tk"].Value.ToString().Trim();
                            this.txtMaTk.SearchInit();
                            if(txtMaTk.RowResult != null)
                            {
							this.lblTenTK.Text = this.txtMaTk.RowResult["ten_tk"].ToString();
                            // no_co sets the flags: "0" sets both IsNo and IsCo, "1" only IsNo,
                            // and any other value only IsCo. Unlike AutoCompleteTextBox_LostFocus,
                            // this path does not zero the amount boxes of the cleared side.
                            string tk_no_co = this.txtMaTk.RowResult["no_co"].ToString().Trim();
                            if (tk_no_co == "0")
                            {
                                IsNo = true;
                                IsCo = true;
                            }
                            else if (tk_no_co == "1")
                            {
                                IsNo = true;
                                IsCo = false;
                            }
                            else
                            {
                                IsNo = false;
                                IsCo = true;
                            }
                            }
                            
                        }
                        // Only Add sets maNT; in Edit and View it keeps its initial empty string,
                        // which is what the save methods then pass as @ma_nt.
                        maNT = StartUp.M_MA_NT0;
                        break;
                    case SmDefine.ActionTask.Edit:
                        // Edit and View load the same fields. Each code is looked up with
                        // SearchInit, then passed to AutoCompleteTextBox_LostFocus with a null
                        // event argument to fill its name label.
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            this.txtMaTk.Text = this.currRecord.Cells["tk"].Value.ToString();
                            this.txtMaTk.SearchInit();
                            // The account lookup runs before the amounts are copied in. The
                            // zeroing that AutoCompleteTextBox_LostFocus does for a one-sided
                            // account therefore hits the still-empty boxes, and the stored amounts
                            // loaded below survive.
                            this.AutoCompleteTextBox_LostFocus(txtMaTk, null);

                            this.txtMaDonVi.Text = this.currRecord.Cells["ma_dvcs"].Value.ToString().Trim();
                            this.txtMaDonVi.SearchInit();
                            this.AutoCompleteTextBox_LostFocus(txtMaDonVi, null);

                            this.txtMaDuAn.Text = this.currRecord.Cells["ma_vv"].Value.ToString().Trim();
                            this.txtMaDuAn.SearchInit();
                            this.AutoCompleteTextBox_LostFocus(txtMaDuAn, null);

                            this.txtMaPhi.Text = this.currRecord.Cells["ma_phi"].Value.ToString().Trim();
                            this.txtMaPhi.SearchInit();
                            this.AutoCompleteTextBox_LostFocus(txtMaPhi, null);


                            maVVOld = this.txtMaDuAn.Text;
                            // Amounts are assigned from cell values through Value, not Text; the
                            // save methods later read them back through Text.
                            this.txtLKNo.Value = this.currRecord.Cells["lk_no"].Value;
                            this.txtLKNoNT.Value = this.currRecord.Cells["lk_no_nt"].Value;
                            this.txtLKCo.Value = this.currRecord.Cells["lk_co"].Value;
                            this.txtLKCoNT.Value = this.currRecord.Cells["lk_co_nt"].Value;
                            this.txtLKNo1.Value = this.currRecord.Cells["lk_no1"].Value;
                            this.txtLKNoNT1.Value = this.currRecord.Cells["lk_no_nt1"].Value;
                            this.txtLKCo1.Value = this.currRecord.Cells["lk_co1"].Value;
                            this.txtLKCoNT1.Value = this.currRecord.Cells["lk_co_nt1"].Value;

                            // Key of the row as loaded: the year followed by the trimmed unit,
                            // account, project and fee codes, with no separator. For example, unit
                            // "01", account "131", project "P1" and an empty fee give year +
                            // "01131P1". There is no separator, so any code set that concatenates
                            // to the same text counts as the same key.
                            this.sttOld = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString() + this.txtMaDonVi.Text.Trim() + this.txtMaTk.Text.Trim() + this.txtMaDuAn.Text.Trim() + this.txtMaPhi.Text.Trim();

								
                        }

                        break;
                        
                    case SmDefine.ActionTask.View:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            this.txtMaTk.Text = this.currRecord.Cells["tk"].Value.ToString();
                            this.txtMaTk.SearchInit();
                            this.AutoCompleteTextBox_LostFocus(txtMaTk, null);

                            this.txtMaDonVi.Text = this.currRecord.Cells["ma_dvcs"].Value.ToString().Trim();
                            this.txtMaDonVi.SearchInit();
                            this.AutoCompleteTextBox_LostFocus(txtMaDonVi, null);

                            this.txtMaDuAn.Text = this.currRecord.Cells["ma_vv"].Value.ToString().Trim();
                            this.txtMaDuAn.SearchInit();
                            this.AutoCompleteTextBox_LostFocus(txtMaDuAn, null);

                            this.txtMaPhi.Text = this.currRecord.Cells["ma_phi"].Value.ToString().Trim();
                            this.txtMaPhi.SearchInit();
                            this.AutoCompleteTextBox_LostFocus(txtMaPhi, null);

                            maVVOld = this.txtMaDuAn.Text;
                            this.txtLKNo.Value = this.currRecord.Cells["lk_no"].Value;
                            this.txtLKNoNT.Value = this.currRecord.Cells["lk_no_nt"].Value;
                            this.txtLKCo.Value = this.currRecord.Cells["lk_co"].Value;
                            this.txtLKCoNT.Value = this.currRecord.Cells["lk_co_nt"].Value;
                            this.txtLKNo1.Value = this.currRecord.Cells["lk_no1"].Value;
                            this.txtLKNoNT1.Value = this.currRecord.Cells["lk_no_nt1"].Value;
                            this.txtLKCo1.Value = this.currRecord.Cells["lk_co1"].Value;
                            this.txtLKCoNT1.Value = this.currRecord.Cells["lk_co_nt1"].Value;

                            this.sttOld = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString() + this.txtMaDonVi.Text.Trim() + this.txtMaTk.Text.Trim() + this.txtMaDuAn.Text.Trim() + this.txtMaPhi.Text.Trim();
                       
                        }
					// The button type is queued at Background priority, so it is applied after
					// this handler and the pending load work, not inside it. In View, the single
					// OK then only closes the form.
					this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                        {
                            this._confirmGridview.ButtonType = 1; // was JalroTra.ConfirmButton.Ok (one button)
                        }));
                    
						
                        break;
                }
				
			}
            catch (Exception Ex) 
            {
                // Any lookup or cell error shows its message and leaves the form open with
                // whatever was already filled.
                MessageBox.Show(Ex.Message);
            }
        }
        #endregion

        #region Toolbar
        #endregion

        #region Control

        #region Hiển thị tên theo mã
        /// <summary>
        /// Also called directly from Form_Loaded with a null event argument, so it must not touch
        /// e. The sender is cast with as, so it must be one of the lookup boxes.
        /// </summary>
        private void AutoCompleteTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;

            // Without a lookup match nothing changes, except for the fee box: its label is
            // cleared. The fee code can therefore stay unmatched, and ValidateData does not
            // require it.
            if (txt.RowResult == null && txt.Name != "txtMaPhi")
                return;
            else
            {
                string tk_no_co;
                switch (txt.Name)
                {
                    case "txtMaTk":
                        if (M_LAN == "V")
                            this.lblTenTK.Text = this.txtMaTk.RowResult["ten_tk"].ToString();
                        else
                            this.lblTenTK.Text = this.txtMaTk.RowResult["ten_tk2"].ToString();

                        // For the account, no_co also decides which amounts are kept. "1" zeroes
                        // the four Co boxes, "0" keeps both sides, and any other value zeroes the
                        // four No boxes.
                        tk_no_co = this.txtMaTk.RowResult["no_co"].ToString().Trim();
                        if (tk_no_co == "0")
                        {
                            IsNo = true;
                            IsCo = true;
                        }
                        else if (tk_no_co == "1")
                        {
                            IsNo = true;
                            IsCo = false; 
                            this.txtLKCo.Value = 0;
                            this.txtLKCoNT.Value = 0;
                            this.txtLKCo1.Value = 0;
                            this.txtLKCoNT1.Value = 0;
                        }
                        else
                        {
                            IsNo = false;
                            IsCo = true;
                            this.txtLKNo.Value = 0;
                            this.txtLKNoNT.Value = 0;
                            this.txtLKNo1.Value = 0;
                            this.txtLKNoNT1.Value = 0;
                        }

                        break;
                    // The project name shown here is also what both save methods send as @ten_vv
                    // and store as ten_vv.
                    case "txtMaDuAn":
                        if (M_LAN == "V")
                            this.lblTenDuAn.Text = this.txtMaDuAn.RowResult["ten_vv"].ToString();
                        else
                            this.lblTenDuAn.Text = this.txtMaDuAn.RowResult["ten_vv2"].ToString();      
                        break;
                    case "txtMaPhi":
                        if(M_LAN == "V")
                        this.lblTenPhi.Text = this.txtMaPhi.RowResult == null ? "" : this.txtMaPhi.RowResult["ten_phi"].ToString();
                        else
                            this.lblTenPhi.Text = this.txtMaPhi.RowResult == null ? "" : this.txtMaPhi.RowResult["ten_phi2"].ToString();

                        break;
                    case "txtMaDonVi":
                        if(M_LAN == "V")
                        this.lblTenDonVi.Text = this.txtMaDonVi.RowResult["ten_dvcs"].ToString();
                        else
                            this.lblTenDonVi.Text = this.txtMaDonVi.RowResult["ten_dvcs2"].ToString();
                        break;
                }
            }
        }
        #endregion

        #region Numeric Controls
        
        // **** Gợi Focus *************************************************
        private void NumericTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting the whole text on focus makes typing replace the amount instead of adding
            // digits to it.
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }
        #endregion

        #region AutoComplete TextBox
        #endregion
        #endregion
        #endregion

        #region Property
        

        #region IsNo
        /// <summary>
        /// Set from the account's no_co by both account lookup paths; true when the No side
        /// applies.
        /// </summary>
        public bool IsNo
        {
            get { return (bool)GetValue(IsNoProperty); }
            set { SetValue(IsNoProperty, value); }
        }
        /// <summary>
        /// The default true for IsNo and IsCo means that, until an account is resolved, both flags
        /// are set.
        /// </summary>
        public static readonly DependencyProperty IsNoProperty = DependencyProperty.Register("IsNo", typeof(bool), typeof(NewFrm), new UIPropertyMetadata(true));

        #endregion

        #region IsCo
        public bool IsCo
        {
            get { return (bool)GetValue(IsCoProperty); }
            set { SetValue(IsCoProperty, value); }
        }
        public static readonly DependencyProperty IsCoProperty = DependencyProperty.Register("IsCo", typeof(bool), typeof(NewFrm), new UIPropertyMetadata(true));
        #endregion

        #region currRecord
        /// <summary>
        /// Browse grid record being edited or viewed; null when the browse is missing or empty.
        /// SuaSoPhatSinhLuyKe writes the saved values back into its cells.
        /// </summary>
        public DataRecord currRecord
        {
            get { return (DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value);}
        }
        public static readonly DependencyProperty currRecordProperty = DependencyProperty.Register("currRecord", typeof(Infragistics.Windows.DataPresenter.DataRecord), typeof(NewFrm), new UIPropertyMetadata(null, null));
        #endregion
        #endregion

        #region Method
        public string sttOld = "";
        public string maNT = "";
        public string maVVOld = "";
        /// <summary>
        /// Only forwards the flag to the shared IsInEditMode resource; the form itself does not
        /// read it.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            this.FormInEditMode.IsEditMode = isEditMode;
        }
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // In View mode OK only closes; there is no validation and no database call.
                if (StartUp.currActionTask == SmDefine.ActionTask.View)
                {
                    this.Close();
                    return;
                }
                // ValidateData has already shown a message and moved focus when it fails, so this
                // just stops.
                if (!ValidateData())
                    return;
                // StartUp.m_tk is set before the duplicate check, so it holds this account even
                // when the save is rejected or fails.
                StartUp.m_tk = this.txtMaTk.Text.Trim();

                    // Built in the same field order as the SQL expression in
                    // KiemTraSoPhatSinhDaCo, so the two strings can be compared directly.
                    string stt = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString() + this.txtMaDonVi.Text.Trim() + this.txtMaTk.Text.Trim() + this.txtMaDuAn.Text.Trim() + this.txtMaPhi.Text.Trim();
                    bool kq = KiemTraSoPhatSinhDaCo(stt);
                    switch (StartUp.currActionTask)
                    {
                        case SmDefine.ActionTask.Edit:
                                // In Edit, a match counts as a duplicate only when the key
                                // changed; an unchanged key matches the row's own entry.
                                if (kq && stt != sttOld) {
                                    ExMessageBox.Show(3865, StartupBase.SysObj, "Mã đã có hoặc lồng nhau!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    txtMaDuAn.IsFocus = true;
                                    return;
                                }
                                SuaSoPhatSinhLuyKe();
                            break;
                        case SmDefine.ActionTask.Add:
                            // In Add, any existing row with this key rejects the save, and focus
                            // goes to the project box.
                            if (kq)
                            {
                                ExMessageBox.Show(3870, StartupBase.SysObj, "Mã đã có hoặc lồng nhau!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtMaDuAn.IsFocus = true;
                                return;
                            }
                            ThemSoPhatSinhLuyKe();
                            break;
                    }
            }
            catch (Exception Ex)
            {
                // This also catches FormatException from decimal.Parse in the save methods and any
                // error from the duplicate query; the form stays open.
                MessageBox.Show(Ex.Message);
            }
        }

        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Sends every field to BELDELOR_F3 in mode 'M'. Only when the procedure reports at least
        /// one affected row is the matching DataRow added to StartUp.dt and the form closed; with
        /// zero rows the form stays open without a message.
        /// </summary>
        public void ThemSoPhatSinhLuyKe()
        {
            string strSQL = "BELDELOR_F3";
            SqlCommand cmd = new SqlCommand(strSQL);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@stt", SqlDbType.VarChar).Value = sttOld;
            cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = nam;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = this.txtMaDonVi.Text.Trim();
            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = this.txtMaTk.Text.Trim();
            cmd.Parameters.Add("@ma_phi", SqlDbType.VarChar).Value = this.txtMaPhi.Text.Trim();
            cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = this.txtMaDuAn.Text.Trim();
            cmd.Parameters.Add("@ten_vv", SqlDbType.NVarChar).Value = this.lblTenDuAn.Text;
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char).Value = maNT;
            // Amounts are parsed from Text with the current culture. Text that does not parse
            // throws FormatException here, outside this method's try, so OnOk's handler catches it
            // before anything is sent.
            cmd.Parameters.Add("@lk_no", SqlDbType.Decimal).Value = decimal.Parse(this.txtLKNo.Text);
            cmd.Parameters.Add("@lk_no_nt", SqlDbType.Decimal).Value = decimal.Parse(this.txtLKNoNT.Text);
            cmd.Parameters.Add("@lk_co", SqlDbType.Decimal).Value = decimal.Parse(this.txtLKCo.Text);
            cmd.Parameters.Add("@lk_co_nt", SqlDbType.Decimal).Value = decimal.Parse(this.txtLKCoNT.Text);
            cmd.Parameters.Add("@lk_no1", SqlDbType.Decimal).Value = decimal.Parse(this.txtLKNo1.Text);
            cmd.Parameters.Add("@lk_no_nt1", SqlDbType.Decimal).Value = decimal.Parse(this.txtLKNoNT1.Text);
            cmd.Parameters.Add("@lk_co1", SqlDbType.Decimal).Value = decimal.Parse(this.txtLKCo1.Text);
            cmd.Parameters.Add("@lk_co_nt1", SqlDbType.Decimal).Value = decimal.Parse(this.txtLKCoNT1.Text);
            cmd.Parameters.Add("@user_id", SqlDbType.Decimal).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@user_name", SqlDbType.VarChar).Value = StartUp.M_User_name;
            // 'M' here and 'S' in SuaSoPhatSinhLuyKe is the only parameter that differs between
            // the two calls to BELDELOR_F3.
            cmd.Parameters.Add("@moi_sua", SqlDbType.Char).Value = 'M';
            
                try
                {
                    // Success means a positive count from ExcuteNonQuery; the local row is only
                    // added after the database call succeeds.
                    if (StartupBase.SysObj.ExcuteNonQuery(cmd) > 0) 
                    {
                        DataRow dr = StartUp.dt.NewRow();
                        dr["ma_dvcs"] = this.txtMaDonVi.Text.Trim();
                        dr["tk"] = this.txtMaTk.Text.Trim(); 
                        dr["ma_phi"] = this.txtMaPhi.Text.Trim();
                        dr["ma_vv"] = this.txtMaDuAn.Text.Trim();
                        dr["ten_vv"] = this.lblTenDuAn.Text;
                        // The local row takes the controls' Value, while the parameters above came
                        // from parsing their Text.
                        dr["lk_no"] = this.txtLKNo.Value;
                        dr["lk_no_nt"] = this.txtLKNoNT.Value;
                        dr["lk_co"] = this.txtLKCo.Value;
                        dr["lk_co_nt"] = this.txtLKCoNT.Value;
                        dr["lk_no1"] = this.txtLKNo1.Value;
                        dr["lk_no_nt1"] = this.txtLKNoNT1.Value;
                        dr["lk_co1"] = this.txtLKCo1.Value;
                        dr["lk_co_nt1"] = this.txtLKCoNT1.Value;
                        // date keeps only the day part, and time is stored separately as a 24-hour
                        // "HH:mm:ss" string.
                        dr["date"] = DateTime.Now.Date;
                        dr["time"] = DateTime.Now.ToString("HH:mm:ss");
                        dr["user_name"] = StartUp.M_User_name;
                        // For a new row, the date0, time0 and user_name0 columns get the same
                        // values as date, time and user_name; SuaSoPhatSinhLuyKe later updates
                        // only the latter three.
                        dr["date0"] = DateTime.Now.Date;
                        dr["time0"] = DateTime.Now.ToString("HH:mm:ss");
                        dr["user_name0"] = StartUp.M_User_name;

                        
                        StartUp.dt.Rows.Add(dr);
                        // Selecting the new row is deferred to Background priority, so it runs
                        // after this method and the Close call have returned. The delegate keeps
                        // its own reference to dr.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new System.Action(delegate()
                            {
                                if (StartUp.oBrowse != null)
                                    StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = dr; 
                            }));
                        this.Close();
                    }
                }
                catch (SqlException ex)
                {
                    // SQL errors are shown with the full exception text, and the form stays open
                    // for another try.
                    MessageBox.Show("SQLERROR: "+ex);
                }
        }


        /// <summary>
        /// Same parameters as ThemSoPhatSinhLuyKe, but in mode 'S'. On success it overwrites the
        /// edited grid record's cells instead of adding a row.
        /// </summary>
        public void SuaSoPhatSinhLuyKe()
        {
            string strSQL = "BELDELOR_F3";
            SqlCommand cmd = new SqlCommand(strSQL);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@stt", SqlDbType.VarChar).Value = sttOld;
            cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = nam;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = this.txtMaDonVi.Text.Trim();
            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = this.txtMaTk.Text.Trim();
            cmd.Parameters.Add("@ma_phi", SqlDbType.VarChar).Value = this.txtMaPhi.Text.Trim();
            cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = this.txtMaDuAn.Text.Trim();
            cmd.Parameters.Add("@ten_vv", SqlDbType.NVarChar).Value = this.lblTenDuAn.Text;
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char).Value = maNT;
            cmd.Parameters.Add("@lk_no", SqlDbType.Decimal).Value = decimal.Parse(this.txtLKNo.Text);
            cmd.Parameters.Add("@lk_no_nt", SqlDbType.Decimal).Value = decimal.Parse(this.txtLKNoNT.Text);
            cmd.Parameters.Add("@lk_co", SqlDbType.Decimal).Value = decimal.Parse(this.txtLKCo.Text);
            cmd.Parameters.Add("@lk_co_nt", SqlDbType.Decimal).Value = decimal.Parse(this.txtLKCoNT.Text);
            cmd.Parameters.Add("@lk_no1", SqlDbType.Decimal).Value = decimal.Parse(this.txtLKNo1.Text);
            cmd.Parameters.Add("@lk_no_nt1", SqlDbType.Decimal).Value = decimal.Parse(this.txtLKNoNT1.Text);
            cmd.Parameters.Add("@lk_co1", SqlDbType.Decimal).Value = decimal.Parse(this.txtLKCo1.Text);
            cmd.Parameters.Add("@lk_co_nt1", SqlDbType.Decimal).Value = decimal.Parse(this.txtLKCoNT1.Text);
            cmd.Parameters.Add("@user_id", SqlDbType.Decimal).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@user_name", SqlDbType.VarChar).Value = StartUp.M_User_name;
            // 'S' is the only value that differs from the call in ThemSoPhatSinhLuyKe.
            cmd.Parameters.Add("@moi_sua", SqlDbType.Char).Value = 'S';

            try
            {
                if (StartupBase.SysObj.ExcuteNonQuery(cmd) > 0)
                {

                    this.currRecord.Cells["tk"].Value = this.txtMaTk.Text.Trim(); ;
                    this.currRecord.Cells["ma_phi"].Value = this.txtMaPhi.Text.Trim();
                    this.currRecord.Cells["ma_vv"].Value = this.txtMaDuAn.Text.Trim();
                    this.currRecord.Cells["ma_dvcs"].Value = this.txtMaDonVi.Text.Trim();
                    // The column choice uses StartupBase.M_LAN, not this form's M_LAN field, so it
                    // picks ten_vv or ten_vv2 independently of the labels' language.
                    this.currRecord.Cells[StartupBase.M_LAN.Equals("V") ? "ten_vv" : "ten_vv2"].Value = this.lblTenDuAn.Text;
                    this.currRecord.Cells["lk_no"].Value = this.txtLKNo.Value;
                    this.currRecord.Cells["lk_no_nt"].Value = this.txtLKNoNT.Value;
                    this.currRecord.Cells["lk_co"].Value = this.txtLKCo.Value;
                    this.currRecord.Cells["lk_co_nt"].Value = this.txtLKCoNT.Value;
                    this.currRecord.Cells["lk_no1"].Value = this.txtLKNo1.Value;
                    this.currRecord.Cells["lk_no_nt1"].Value = this.txtLKNoNT1.Value;
                    this.currRecord.Cells["lk_co1"].Value = this.txtLKCo1.Value;
                    this.currRecord.Cells["lk_co_nt1"].Value = this.txtLKCoNT1.Value;
                    // Only the date, time and user_name columns are refreshed; date0, time0 and
                    // user_name0 keep the values set when the row was added.
                    this.currRecord.Cells["date"].Value = DateTime.Now.Date;
                    this.currRecord.Cells["time"].Value = DateTime.Now.ToString("HH:mm:ss");
                    this.currRecord.Cells["user_name"].Value = StartUp.M_User_name;

                }
            }
            catch (SqlException Ex)
            {
                MessageBox.Show("SQLERROR: " + Ex);
            }
            // Close sits outside the try, so the form closes whether the call succeeded, affected
            // no rows or raised a SqlException.
            this.Close();
        }

        /// <summary>
        /// Returns true when at least one lkvv row matches the key. The key is rebuilt on the SQL
        /// side as STR(nam,4) followed by each code with trailing spaces removed, in the same order
        /// as stt in OnOk.
        /// </summary>
        private bool KiemTraSoPhatSinhDaCo(string stt)
        {
            string strSQL = "SELECT COUNT(*) FROM lkvv WHERE " +
            "(RTRIM(STR(nam,4)) + RTRIM(ma_dvcs) + RTRIM(tk) + RTRIM(ma_vv) + RTRIM(ma_phi)) = @stt";
            SqlCommand cmd = new SqlCommand(strSQL);
            // The key goes in as a parameter, not pasted into the SQL text; a null key is sent as
            // an empty string.
            cmd.Parameters.Add("@stt", SqlDbType.VarChar).Value = stt ?? "";
            // The scalar count is turned into text and parsed back, so any result that is not a
            // plain integer throws FormatException into OnOk's handler.
            if (int.Parse(StartupBase.SysObj.ExcuteScalar(cmd).ToString()) > 0) return true;
            return false;
        }
        #endregion

        #region Check Data
        /// <summary>
        /// Checks unit, then account, then project. The first failure shows its message, focuses
        /// that box and returns false; the fee code is not required.
        /// </summary>
        public bool ValidateData()
        {
            if (string.IsNullOrEmpty(this.txtMaDonVi.Text.Trim()))
            {
                ExMessageBox.Show(3876, StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtMaDonVi.IsFocus = true;
                return false;
            }

            // SearchInit runs again here, so RowResult matches the account text now in the box
            // even if the box never lost focus after the last edit.
            this.txtMaTk.SearchInit();
            if (this.txtMaTk.RowResult == null || this.txtMaTk.Text == "")
            {
                ExMessageBox.Show(3878, StartupBase.SysObj, "Chưa vào tài khoản", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtMaTk.IsFocus = true;
                return false;
            }

            // Unlike the unit check above, the project text is not trimmed before this test.
            if (string.IsNullOrEmpty(this.txtMaDuAn.Text))
            {
                ExMessageBox.Show(3875, StartupBase.SysObj, "Chưa vào mã dự án!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtMaDuAn.IsFocus = true;
                return false;
            }

            return true;
        }
        #endregion
    }
}
