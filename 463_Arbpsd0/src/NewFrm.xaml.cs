/*
 * A WPF dialog that adds, edits or views one row of the table named by StartUp.sqlTableName. The
 * row holds the codes tk, ma_bp, ma_kh, ma_dvcs and ma_nt, plus four no/co amount pairs. The
 * constructor picks the grid record to work on. Form_Loaded fills the controls according to
 * StartUp.currActionTask. The focus handlers fill the name labels and keep each no/co pair from
 * both holding a value. The OK handler validates the input, runs CheckTrung, then issues a
 * parameterized UPDATE or INSERT and refreshes the browse grid. All of this shares static state on
 * StartUp, mainly currActionTask, oBrowse, M_NGAY_KY1 and sqlTableName.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoLio;
using SmDefine;
using SmErrorLib;
using System.Data.SqlClient;

namespace Arbpsd0
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : SmReport4.FormFilter
    {
        #region Constructors and Destructors

        /// <summary>
        /// Chooses currRecord before the window loads. It uses the browse grid's active record when
        /// there is a real one. Otherwise it takes the first record of frmBrw.oBrowse and makes
        /// that record active. With no records at all, currRecord stays null.
        /// </summary>
        public NewFrm()
        {
            this.InitializeComponent();

         
            // FindResource can only see the XAML resources after InitializeComponent has run, so
            // these lookups have to stay after it.
            this.FormInEditMode = (EditModeBindingObject) this.FindResource("IsInEditMode");
            this.IsNtMode = (CodeValueBindingObject) this.FindResource("IsNtMode");
            this.IsDNMode = (CodeValueBindingObject) this.FindResource("IsDNMode");
            // IsDNMode is computed once, here. It is true only when GetPeriodOfDate returns 1 for
            // StartUp.M_NGAY_KY1, which is the same test the amount handlers below repeat.
            this.IsDNMode.Value = LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1;
           
            // IsCancel starts true for Add and Save, and false for View. The OK handler sets it
            // false before closing.
            this.IsCancel = StartUp.currActionTask != ActionTask.View;
            // An Index of -1 means the active record is not a data row, so that case falls through
            // to the first-record fallback.
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
            {
                this.currRecord = StartUp.oBrowse.ActiveRecord;
            }
            else
            {
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    this.currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
        }

        #endregion

        /// <summary>
        /// The grid record this dialog reads and writes. In Edit, its DataRowView is patched in
        /// place after a successful UPDATE. In Edit, its id also feeds the UPDATE's WHERE clause
        /// and CheckTrung.
        /// </summary>
        public Infragistics.Windows.DataPresenter.DataRecord currRecord
        {
            get
            {
                return (Infragistics.Windows.DataPresenter.DataRecord)GetValue(currRecordProperty);
            }
            set
            {
                SetValue(currRecordProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for currRecord.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty currRecordProperty =
            DependencyProperty.Register(
                "currRecord",
                typeof(Infragistics.Windows.DataPresenter.DataRecord),
                typeof(NewFrm), new UIPropertyMetadata(null));


        #region Properties

        /// <summary>
        /// Binding object taken from the IsInEditMode resource. EnableEditMode is its only writer
        /// in this class.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// True when txtMa_nt differs from StartupBase.M_MA_NT0. Form_Loaded and
        /// txtMa_nt_ValueChanged update it.
        /// </summary>
        private CodeValueBindingObject IsNtMode;
        /// <summary>
        /// Set once in the constructor from the period of M_NGAY_KY1 and never changed afterwards.
        /// </summary>
        private CodeValueBindingObject IsDNMode;

        #endregion

        #region Methods

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // SearchInit resolves the code already in txtMa_dvcs, so RowResult is ready before the
            // label is filled. When M_LAN is "V" the ten_dvcs column is shown, otherwise
            // ten_dvcs2.
            this.txtMa_dvcs.SearchInit();
            this.tblTen_dvcs.Text = txtMa_dvcs.RowResult == null ? "" : DalnoLio.StartupBase.M_LAN == "V"
                                                                    ? this.txtMa_dvcs.RowResult["ten_dvcs"].ToString()
                                                                    : this.txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            // Restricts the txtTk lookup to rows with loai_tk = 1 whose tk starts with
            // StartUp._tk. For example, _tk "131" gives "loai_tk = 1 and tk like '131%'". Single
            // quotes in _tk are doubled before the text is inserted.
            if (StartUp._tk.Length > 0)
                txtTk.FilterAdd = "loai_tk = 1 and tk like '" + StartUp._tk.Replace("'", "''") + "%'";
           

            // Only the four fields named with VND get the M_IP_TIEN display format. The NT fields
            // keep their own format.
            txtDuCoDNVND.Format = txtDuNoDNVND.Format = txtDuNoVND.Format = txtDuCoVND.Format = Sys.Option.M_IP_TIEN;
            // This first value comes from whatever txtMa_nt holds before the switch below runs.
            // The queued call further down recomputes it once the record's currency is in place.
            this.IsNtMode.Value = txtMa_nt.Text.Trim() != StartupBase.M_MA_NT0;

            // dr is read only by the Add branch, where a non-null value means a grid row was
            // selected.
            DataRowView dr = null;
            if (currRecord != null)
                dr = currRecord.DataItem as DataRowView;
            try
            {
                switch (StartUp.currActionTask)
                {
                    // Add first uses StartUp.Ma_dvcs and fills its label. If a grid row exists,
                    // the code is then replaced by StartupBase.SysObj.M_ma_dvcs. The label for
                    // that second value is refreshed by the SearchInit and txtMa_dvcs_LostFocus
                    // calls after the switch.
                    case ActionTask.Add:
                        txtMa_dvcs.Text = StartUp.Ma_dvcs;
                        this.txtMa_dvcs.SearchInit();
                        this.tblTen_dvcs.Text = txtMa_dvcs.RowResult == null ? "" : DalnoLio.StartupBase.M_LAN == "V" ? this.txtMa_dvcs.RowResult["ten_dvcs"].ToString() : this.txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
                        if (dr != null)
                        {
                            txtMa_dvcs.Text = StartupBase.SysObj.M_ma_dvcs;
                        }
                        break;

                    // Copies the record's cells into the controls by field name. If a cell is
                    // missing or its Value is null, the exception is caught below and shown in a
                    // message box, leaving the fields partly filled.
                    case ActionTask.Edit:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        {
                            txtTk.Text = currRecord.Cells["tk"].Value.ToString();
                            txtMa_bp.Text = currRecord.Cells["ma_bp"].Value.ToString();
                            txtMa_kh.Text = currRecord.Cells["ma_kh"].Value.ToString();
                            txtMa_dvcs.Text = currRecord.Cells["ma_dvcs"].Value.ToString();
                            txtMa_nt.Text = currRecord.Cells["ma_nt"].Value.ToString();
                            txtDuNoVND.Value = (object)currRecord.Cells["du_no00"].Value;
                            txtDuCoVND.Value = (object)currRecord.Cells["du_co00"].Value;
                            txtDuNoNT.Value = (object)currRecord.Cells["du_no_nt00"].Value;
                            txtDuCoNT.Value = (object)currRecord.Cells["du_co_nt00"].Value;
                            txtDuNoDNVND.Value = (object)currRecord.Cells["du_no1"].Value;
                            txtDuCoDNVND.Value = (object)currRecord.Cells["du_co1"].Value;
                            txtDuNoDNNT.Value = (object)currRecord.Cells["du_no_nt1"].Value;
                            txtDuCoDNNT.Value = (object)currRecord.Cells["du_co_nt1"].Value;
                        }
                        break;
                    // Same copy as Edit, except the four 00 amounts go through Text instead of
                    // Value.
                    case ActionTask.View:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        {
                            txtTk.Text = currRecord.Cells["tk"].Value.ToString();
                            txtMa_bp.Text = currRecord.Cells["ma_bp"].Value.ToString();
                            txtMa_kh.Text = currRecord.Cells["ma_kh"].Value.ToString();
                            txtMa_dvcs.Text = currRecord.Cells["ma_dvcs"].Value.ToString();
                            txtMa_nt.Text = currRecord.Cells["ma_nt"].Value.ToString();
                          
                            txtDuCoVND.Text = currRecord.Cells["du_co00"].Value.ToString();
                            txtDuNoVND.Text = currRecord.Cells["du_no00"].Value.ToString();
                          
                            txtDuCoNT.Text = currRecord.Cells["du_co_nt00"].Value.ToString();
                            txtDuNoNT.Text = currRecord.Cells["du_no_nt00"].Value.ToString();

                            txtDuNoDNVND.Value = (object)currRecord.Cells["du_no1"].Value;
                            txtDuCoDNVND.Value = (object)currRecord.Cells["du_co1"].Value;
                            txtDuNoDNNT.Value = (object)currRecord.Cells["du_no_nt1"].Value;
                            txtDuCoDNNT.Value = (object)currRecord.Cells["du_co_nt1"].Value;

                        }
                        // In View, button type 1 is used and the OK button gets focus, so Enter
                        // closes the window.
                        _confirmGridview.ButtonType = 1;
                        this._confirmGridview.pnlButton.btnOk.Focus();
                        break;
                }

                // The lookup handlers are called directly to fill the name labels for the loaded
                // codes. The sender passed in is not read by them. In View each handler returns
                // at once, so the labels stay empty.
                this.txtTk.SearchInit();
                // The lookup handlers are called directly to fill the name labels; in View each
                // returns at once.
                txtTk_LostFocus(txtTk, null);
                this.txtMa_kh.SearchInit();
                txtMa_kh_PreviewLostFocus(txtTk, null);
                this.txtMa_bp.SearchInit();
                txtMa_bp_LostFocus(txtTk, null);
                this.txtMa_dvcs.SearchInit();
                this.txtMa_dvcs_LostFocus(null, null);

                // This is queued at Background priority, so it runs after Form_Loaded has returned
                // and the field values set above have been applied. It then recomputes IsNtMode
                // from the loaded currency and moves focus to the account field, except in View.
                this.Dispatcher.BeginInvoke(new Action(delegate ()
                {
                    this.txtMa_nt_ValueChanged();
                    if (StartUp.currActionTask != ActionTask.View)
                        this.txtTk.SetFocus();
                }), System.Windows.Threading.DispatcherPriority.Background);

            }
            catch (Exception ex)
            {
                // Any failure while loading, such as a missing cell, is only reported. The window
                // stays open with whatever was filled so far.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// In View the loaded account and currency are left untouched. Otherwise the account name
        /// is shown in the current language, and the currency follows the account.
        /// </summary>
        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            // In View the loaded tk and ma_nt are not overwritten by the lookup.
            if (StartUp.currActionTask == ActionTask.View)
                return;
            if (this.txtTk.RowResult != null)
            {
                if (DalnoLio.StartupBase.M_LAN == "V")
                    this.lbTen_tk.Text = this.txtTk.RowResult["ten_tk"].ToString();
                else
                    this.lbTen_tk.Text = this.txtTk.RowResult["ten_tk2"].ToString();

                // ma_nt is taken from the chosen tk row. When that value equals M_MA_NT0, the call
                // below also clears all four NT amounts.
                this.txtMa_nt.Text = this.txtTk.RowResult["ma_nt"].ToString();
              
            }
            else
                this.lbTen_tk.Text = string.Empty;

            // This runs even when no row was found. In that case txtMa_nt keeps its text and
            // IsNtMode is simply re-evaluated.
            txtMa_nt_ValueChanged();

        }

        /// <summary>
        /// Pushes the flag into the IsInEditMode resource object, which the XAML can bind to.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            this.FormInEditMode.IsEditMode = isEditMode;
        }

        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            // Closing the view runs no SQL here. It only clears IsCancel and closes the window.
            if (StartUp.currActionTask == ActionTask.View)
            {
                this.IsCancel = false;
                this.Close();
                return;
            }

            try
            {
                // The exact-type check means a subclass of TextBoxAutoComplete does not take this
                // path. If the focused lookup's CheckLostFocus fails, a message chosen by the
                // parent's upper-cased Name is shown and the grid opens. A read-only txtMa_kh
                // falls through to the checks below.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    TextBoxAutoComplete control = Keyboard.FocusedElement as TextBoxAutoComplete;

                    if (control.ParentControl != null)
                    {
                        if (!control.ParentControl.CheckLostFocus())
                        {
                            switch (control.ParentControl.Name.ToUpper())
                            {
                                case "TXTTK":
                                    ExMessageBox.Show(3985, "Chưa vào tài khoản!", MessageBoxButton.OK,
                                                      MessageBoxImage.Asterisk);
                                    control.ParentControl.IsShowGrid = true;
                                    return;
                                case "TXTMA_BP":
                                    ExMessageBox.Show(3990, "Chưa vào mã nvbh!", MessageBoxButton.OK,
                                                      MessageBoxImage.Asterisk);
                                    control.ParentControl.IsShowGrid = true;
                                    return;
                                case "TXTMA_KH":
                                    if (control.ParentControl.IsReadOnly == false)
                                    {
                                        ExMessageBox.Show(3995, "Chưa vào mã khách!", MessageBoxButton.OK,
                                                          MessageBoxImage.Asterisk);
                                        control.ParentControl.IsShowGrid = true;
                                        return;
                                    }
                                    break;

                            }
                        }

                    }
                }

                // tk and ma_bp are required in both Add and Edit. The check trims, so whitespace
                // alone counts as empty.
                if (txtTk.Text.Trim().ToString().Length == 0)
                {
                    ExMessageBox.Show(4000, "Chưa vào tài khoản!", MessageBoxButton.OK,
                                              MessageBoxImage.Asterisk);
                    txtTk.IsFocus = true;
                    return;
                }
                if (txtMa_bp.Text.Trim().ToString().Length == 0)
                {
                    ExMessageBox.Show(4005, "Chưa vào nvbh!", MessageBoxButton.OK,
                                                 MessageBoxImage.Asterisk);
                    txtMa_bp.IsFocus = true;
                    return;
                }
                DataRowView dr = null;
                if (currRecord != null)
                    dr = currRecord.DataItem as DataRowView;

                switch (StartUp.currActionTask)
                {
                    case ActionTask.View:
                        this.IsCancel = false;
                        this.Close();
                        break;
                    case ActionTask.Edit:
                        // In Edit the duplicate check excludes the row's own id, so saving
                        // unchanged codes is not reported as a duplicate.
                        if (CheckTrung())
                        {
                            ExMessageBox.Show(4015, "Trùng tài khoản, nvbh và mã khách hàng!", MessageBoxButton.OK,
                                                      MessageBoxImage.Asterisk);
                            return;
                        }
                        // Only the table name is concatenated into the SQL. Every value is passed
                        // as a parameter. date0, time0 and user_id0 are left out, so an edit keeps
                        // the creation stamp.
                        string sSQL = "Update " + StartUp.sqlTableName + " Set ";
                        sSQL += "tk =@tk, ";
                        sSQL += "ma_bp =@ma_bp, ";
                        sSQL += "ma_kh =@ma_kh, ";
                        sSQL += "ma_dvcs =@ma_dvcs, ";
                        sSQL += "ma_nt =@ma_nt, ";
                        sSQL += "du_no00=@du_no00, ";
                        sSQL += "du_co00=@du_co00, ";
                        sSQL += "du_no_nt00=@du_no_nt00, ";
                        sSQL += "du_co_nt00=@du_co_nt00, ";

                        sSQL += "du_no1=@du_no1, ";
                        sSQL += "du_co1=@du_co1, ";
                        sSQL += "du_no_nt1=@du_no_nt1, ";
                        sSQL += "du_co_nt1=@du_co_nt1, ";

                        sSQL += "[date]=@date, ";
                        sSQL += "[time]=@time, ";
                        sSQL += "user_id=@user_id ";
                        sSQL += " WHERE id = @Id";
                        SqlCommand cmd = new SqlCommand();
                        cmd.CommandText = sSQL;
                        cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = this.txtTk.Text.Trim();
                        cmd.Parameters.Add("@ma_bp", SqlDbType.VarChar).Value = this.txtMa_bp.Text.Trim();
                        cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = this.txtMa_kh.Text.Trim();
                        cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = this.txtMa_dvcs.Text.Trim();
                        cmd.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = this.txtMa_nt.Text.Trim();
                        cmd.Parameters.Add("@du_no00", SqlDbType.Decimal).Value = this.txtDuNoVND.nValue;
                        cmd.Parameters.Add("@du_co00", SqlDbType.Decimal).Value = this.txtDuCoVND.nValue;
                        cmd.Parameters.Add("@du_no_nt00", SqlDbType.Decimal).Value = this.txtDuNoNT.nValue;
                        cmd.Parameters.Add("@du_co_nt00", SqlDbType.Decimal).Value = this.txtDuCoNT.nValue;

                        cmd.Parameters.Add("@du_no1", SqlDbType.Decimal).Value = this.txtDuNoDNVND.nValue;
                        cmd.Parameters.Add("@du_co1", SqlDbType.Decimal).Value = this.txtDuCoDNVND.nValue;
                        cmd.Parameters.Add("@du_no_nt1", SqlDbType.Decimal).Value = this.txtDuNoDNNT.nValue;
                        cmd.Parameters.Add("@du_co_nt1", SqlDbType.Decimal).Value = this.txtDuCoDNNT.nValue;

                        // The date is stored without its time of day, and the time is stored as
                        // text. For example, 14:05:09 on that day is stored as that date plus
                        // "14:05:09".
                        cmd.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date; ;
                        cmd.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                        cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = Sys.User.M_User_Id;

                        cmd.Parameters.Add("@Id", SqlDbType.Int).Value = dr["id"];
                        // The grid row is patched only if the UPDATE reports at least one affected
                        // row. The window closes either way.
                        if (DalnoLio.Sql.ExcuteNonQuery(cmd) > 0)
                        {
                            dr.BeginEdit();
                            dr["tk"] = this.txtTk.Text.Trim();
                            dr["ma_bp"] = this.txtMa_bp.Text;
                            dr["ma_kh"] = this.txtMa_kh.Text;
                            dr["ma_dvcs"] = this.txtMa_dvcs.Text;
                            dr["ma_nt"] = this.txtMa_nt.Text.Trim();

                            // The lookups are re-run so the name columns in the grid match the
                            // codes just saved. A code that no longer resolves leaves the old
                            // names in place.
                            this.txtMa_kh.SearchInit();
                            this.txtMa_bp.SearchInit();
                            if (this.txtMa_kh.RowResult != null)
                            {
                                dr["ten_kh2"] = this.txtMa_kh.RowResult["ten_kh2"].ToString().Trim();
                                dr["ten_kh"] = this.txtMa_kh.RowResult["ten_kh"].ToString().Trim();
                            }
                            if (this.txtMa_bp.RowResult != null)
                            {
                                dr["ten_bp"] = this.txtMa_bp.RowResult["ten_bp"].ToString();
                                dr["ten_bp2"] = this.txtMa_bp.RowResult["ten_bp2"].ToString();
                            }
                             
                            dr["date"] = DateTime.Now;
                            dr["time"] = DateTime.Now.ToString("HH:mm:ss");
                            dr["user_id"] = Sys.User.M_User_Id;
                            // user_name is read from the first row of UserInfo, so that table
                            // needs at least one row.
                            dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                            dr["du_no00"] = this.txtDuNoVND.nValue;
                            dr["du_co00"] = this.txtDuCoVND.nValue;
                            dr["du_no_nt00"] = this.txtDuNoNT.nValue;
                            dr["du_co_nt00"] = this.txtDuCoNT.nValue;

                            dr["du_no1"] = this.txtDuNoDNVND.Value;
                            dr["du_co1"] = this.txtDuCoDNVND.Value;
                              dr["du_no_nt1"] = this.txtDuNoDNNT.Value;
                            dr["du_co_nt1"] = this.txtDuCoDNNT.Value;

                            dr.EndEdit();
                        }
                        this.IsCancel = false;
                        this.Close();
                        break;
                    case ActionTask.Add:
                        // In Add, CheckTrung passes -1 as the id to exclude, so any existing row
                        // with the same nam, ma_dvcs, tk, ma_bp and ma_kh blocks the insert.
                        if (CheckTrung())
                        {
                            ExMessageBox.Show(4020, "Số dư đã có!", MessageBoxButton.OK,
                                                                                  MessageBoxImage.Asterisk);
                            return;
                        }
                      
                        // These checks use IsNullOrEmpty without trimming, unlike the tk and ma_bp
                        // checks above.
                        if (string.IsNullOrEmpty(txtMa_dvcs.Text))
                        {
                            ExMessageBox.Show(4026, "Chưa vào mã đơn vị cơ sở!", MessageBoxButton.OK,
                                                                                MessageBoxImage.Asterisk);
                            txtMa_dvcs.SetFocus();
                            return;
                        }
                        if (string.IsNullOrEmpty(txtMa_bp.Text))
                        {
                            ExMessageBox.Show(4025, "Chưa vào nvbh!", MessageBoxButton.OK,
                                                                                  MessageBoxImage.Asterisk);
                            txtMa_bp.SetFocus();
                            return;
                        }
                        // The creation fields (date0, time0, user_id0) and the change fields
                        // (date, time, user_id) are given the same moment and user. nam is the
                        // year of M_NGAY_KY1, as text.
                        string sSQL1 = "Insert into " + StartUp.sqlTableName + " (nam,ma_dvcs,ma_nt,tk,ma_bp,ma_kh,du_no00,du_co00,du_no_nt00,du_co_nt00,du_co1, du_no1, du_co_nt1, du_no_nt1,[date],[time],user_id,date0,time0,user_id0) ";
                        sSQL1 += "VALUES ";
                        sSQL1 += " (@nam,@ma_dvcs,@ma_nt,@tk,@ma_bp,@ma_kh,@du_no00,@du_co00,@du_no_nt00,@du_co_nt00,@du_co1, @du_no1, @du_co_nt1, @du_no_nt1,@date,@time,@user_id,@date0,@time0,@user_id0) ";
                        SqlCommand cmd1 = new SqlCommand();
                        cmd1.CommandText = sSQL1;

                        cmd1.Parameters.Add("@nam", SqlDbType.Char).Value =LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString();
                        cmd1.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = this.txtMa_dvcs.Text.Trim();

                        cmd1.Parameters.Add("@ma_nt", SqlDbType.Char).Value = this.txtMa_nt.Text.Trim();

                        cmd1.Parameters.Add("@tk", SqlDbType.VarChar).Value = this.txtTk.Text.Trim();

                        cmd1.Parameters.Add("@ma_bp", SqlDbType.VarChar).Value = this.txtMa_bp.Text.Trim();
                        cmd1.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = this.txtMa_kh.Text.Trim();
                        cmd1.Parameters.Add("@du_no00", SqlDbType.Decimal).Value = this.txtDuNoVND.nValue;
                        cmd1.Parameters.Add("@du_co00", SqlDbType.Decimal).Value = this.txtDuCoVND.nValue;
                        cmd1.Parameters.Add("@du_no_nt00", SqlDbType.Decimal).Value = this.txtDuNoNT.nValue;
                        cmd1.Parameters.Add("@du_co_nt00", SqlDbType.Decimal).Value = this.txtDuCoNT.nValue;

                        cmd1.Parameters.Add("@du_no1", SqlDbType.Decimal).Value = this.txtDuNoDNVND.nValue;
                        cmd1.Parameters.Add("@du_co1", SqlDbType.Decimal).Value = this.txtDuCoDNVND.nValue;
                        cmd1.Parameters.Add("@du_no_nt1", SqlDbType.Decimal).Value = this.txtDuNoDNNT.nValue;
                        cmd1.Parameters.Add("@du_co_nt1", SqlDbType.Decimal).Value = this.txtDuCoDNNT.nValue;

                        cmd1.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                        cmd1.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                        cmd1.Parameters.Add("@user_id0", SqlDbType.Int).Value = Sys.User.M_User_Id;

                        cmd1.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                        cmd1.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                        cmd1.Parameters.Add("@user_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
                        if (DalnoLio.Sql.ExcuteNonQuery(cmd1) > 0)
                        {
                            // After an insert the whole list is reloaded by re-running StartUp.cmd
                            // and rebinding the grid, so the new row appears with the id the
                            // database gave it.
                            StartUp.dt = DalnoLio.Sql.ExcuteReader(StartUp.cmd).Tables[0];
                            StartUp.oBrowse.DataGrid.DataSource = StartUp.dt.DefaultView;
                        }
                        this.IsCancel = false;
                        this.Close();
                        break;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the cdbp table already has a row with the same nam, ma_dvcs, tk, ma_bp
        /// and ma_kh but a different id. For example, editing row id 12 finds only other rows with
        /// that key, while Add's -1 excludes none of them. ma_nt is not part of the key. Empty
        /// codes match rows that hold the same empty value.
        /// </summary>
        private bool CheckTrung()
        {
            
            int i = -1;
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                DataRowView dr = null;
                if (currRecord != null)
                    dr = currRecord.DataItem as DataRowView;
                if (dr != null)
                    i = Sys.Data.ToInt(dr["id"]);
            }
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "SELECT TOP 1 tk FROM cdbp WHERE id != @Id AND nam = @Nam AND ma_dvcs = @Ma_dvcs AND tk = @Tk AND ma_bp = @Ma_bp AND ma_kh = @Ma_kh";
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = i;
            cmd.Parameters.Add("@nam", SqlDbType.Char).Value = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString();
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = this.txtMa_dvcs.Text.Trim();
            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = this.txtTk.Text.Trim();
            cmd.Parameters.Add("@ma_bp", SqlDbType.VarChar).Value = this.txtMa_bp.Text.Trim();
            cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = this.txtMa_kh.Text.Trim();
            return DalnoLio.Sql.ExcuteReader(cmd).Tables[0].Rows.Count > 0;
        }     

        private void txtDuNoVND_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            // A non-zero no amount clears the matching co amount, and in period 1 the DN co amount
            // too. Then, in period 1, the value is copied into txtDuNoDNVND unless focus is still
            // inside this box. For example, entering 500 gives co 0, DN co 0 and DN no 500.
            // Entering 0 clears nothing but still copies 0 into DN no.
            decimal ve = (sender as NumericTextBox).nValue;
            if (ve != 0)
            {
                txtDuCoVND.Value = 0;
                if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
                    txtDuCoDNVND.Value = 0;
            }

            if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
            if (!txtDuNoVND.IsFocusWithin)
                    txtDuNoDNVND.Value = ve;
        }

        /// <summary>
        /// Mirror of txtDuNoVND_LostFocus: a non-zero co clears no, and in period 1 it clears DN no
        /// and copies the value into DN co.
        /// </summary>
        private void txtDuCoVND_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            decimal ve = (sender as NumericTextBox).nValue;
            if (ve != 0)
            {
                txtDuNoVND.Value = 0;
                if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
                    txtDuNoDNVND.Value = 0;
            }
            if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
            if (!txtDuCoVND.IsFocusWithin)
                    txtDuCoDNVND.Value = ve;
        }

        /// <summary>
        /// The DN pairs only clear their partner. Nothing is copied back into the 00 fields.
        /// </summary>
        private void txtDuNoDNVND_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            if ((sender as NumericTextBox).nValue != 0)
                txtDuCoDNVND.Value = 0;
        }

        private void txtDuCoDNVND_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            if ((sender as NumericTextBox).nValue != 0)
                txtDuNoDNVND.Value = 0;
        }

        /// <summary>
        /// Same rule for the DN NT pair: a non-zero value here sets txtDuCoDNNT to 0.
        /// </summary>
        private void txtDuNoDNNT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            if ((sender as NumericTextBox).nValue != 0)
                txtDuCoDNNT.Value = 0;
        }

        private void txtDuCoDNNT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            if ((sender as NumericTextBox).nValue != 0)
                txtDuNoDNNT.Value = 0;
        }

        /// <summary>
        /// Shows ten_bp or ten_bp2 depending on M_LAN, and clears the label when the code has no
        /// lookup row. The label is not filled in View.
        /// </summary>
        private void txtMa_bp_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            if (txtMa_bp.RowResult != null)
            {
                if (DalnoLio.StartupBase.M_LAN == "V")
                    this.lbTen_bp.Text = this.txtMa_bp.RowResult["ten_bp"].ToString();
                else
                    this.lbTen_bp.Text = this.txtMa_bp.RowResult["ten_bp2"].ToString();
            }
            else
            {
                this.lbTen_bp.Text = string.Empty;
            }
        }       

        /// <summary>
        /// When read-only, every key press is swallowed, so the code cannot be typed or changed
        /// from the keyboard.
        /// </summary>
        private void txtMa_kh_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (txtMa_kh.IsReadOnly == true)
                e.Handled = true;
        }

        /// <summary>
        /// The whole amount is selected on focus, so typing replaces it instead of appending to it.
        /// In View this is skipped.
        /// </summary>
        private void txtDuNoVND_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            this.txtDuNoVND.SelectAll();
        }

        /// <summary>
        /// Same select-all behaviour as the other amount boxes, skipped in View.
        /// </summary>
        private void txtDuNoDNVND_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            this.txtDuNoDNVND.SelectAll();
        }

        private void txtDuCoVND_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            this.txtDuCoVND.SelectAll();
        }

        private void txtDuCoDNVND_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            this.txtDuCoDNVND.SelectAll();
        }

        /// <summary>
        /// Refreshes the ma_dvcs name label from the lookup row in the current language, or clears
        /// it when there is no row.
        /// </summary>
        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            if (this.txtMa_dvcs.RowResult != null)
            {
                if (DalnoLio.StartupBase.M_LAN == "V")
                    this.tblTen_dvcs.Text = this.txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                else
                    this.tblTen_dvcs.Text = this.txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            }
            else
                this.tblTen_dvcs.Text = string.Empty;
        }

        /// <summary>
        /// Unlike the ma_bp handler, this one re-runs SearchInit first, so the label reflects the
        /// text as it stands at the moment focus leaves.
        /// </summary>
        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            this.txtMa_kh.SearchInit();
            if (txtMa_kh.RowResult != null)
            {
                if (DalnoLio.StartupBase.M_LAN == "V")
                    this.lbTenKhach.Text = this.txtMa_kh.RowResult["ten_kh"].ToString();
                else
                    this.lbTenKhach.Text = this.txtMa_kh.RowResult["ten_kh2"].ToString();
            }
            else
                this.lbTenKhach.Text = string.Empty;
        }               

        /// <summary>
        /// NT version of the no/co rule. A non-zero no clears co, and in period 1 it clears DN co.
        /// In period 1 it then copies the value into txtDuNoDNNT unless focus is still inside
        /// txtDuNoNT.
        /// </summary>
        private void txtDuNoNT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            if ((sender as NumericTextBox).nValue != 0)
            {
                txtDuCoNT.Value = 0;
                if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
                    txtDuCoDNNT.Value = 0;
            }
            if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
            if (!txtDuNoNT.IsFocusWithin)
                    txtDuNoDNNT.Value = ((sender as NumericTextBox)).nValue;
        }

        private void txtDuNoNT_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            this.txtDuNoNT.SelectAll();
        }

        /// <summary>
        /// NT mirror for co: a non-zero value clears no, and in period 1 it clears DN no and copies
        /// the value into DN co.
        /// </summary>
        private void txtDuCoNT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            if ((sender as NumericTextBox).nValue != 0)
            {
                txtDuNoNT.Value = 0;
                if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
                    txtDuNoDNNT.Value = 0;
            }
            if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
            if (!txtDuCoNT.IsFocusWithin)
                    txtDuCoDNNT.Value = (sender as NumericTextBox).nValue;
        }

        private void txtDuCoNT_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            this.txtDuCoNT.SelectAll();
        }

        private void txtDuNoDNNT_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            this.txtDuNoDNNT.SelectAll();
        }

        private void txtDuCoDNNT_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            this.txtDuCoDNNT.SelectAll();
        }

        /// <summary>
        /// Re-evaluates the NT state each time focus is about to leave txtMa_nt, whether or not the
        /// text changed.
        /// </summary>
        private void txtMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.txtMa_nt_ValueChanged();
        }

        /// <summary>
        /// When the trimmed ma_nt equals M_MA_NT0, IsNtMode goes false and the four NT amounts are
        /// set to 0, so a later save writes 0 for them. Any other value only sets IsNtMode true and
        /// keeps the amounts. For example, " X " is compared as "X".
        /// </summary>
        private void txtMa_nt_ValueChanged()
        {
            if (txtMa_nt.Text.Trim() == StartupBase.M_MA_NT0)
            {
                this.IsNtMode.Value = false;

                this.txtDuNoNT.Value = 0;
                this.txtDuNoDNNT.Value = 0;
                this.txtDuCoNT.Value = 0;
                this.txtDuCoDNNT.Value = 0;
            }
            else
            {
                this.IsNtMode.Value = true;
            }
        }         

        #endregion

    }
}
