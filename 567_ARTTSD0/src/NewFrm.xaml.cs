/*
 * Shows and saves one customer bill record for the sale side ("B"): it opens on the browse grid's
 * current record, or on defaults when adding. It copies amounts between fields as focus moves and
 * checks the required fields on OK. Then it calls stored procedure CTHD0_F4 to add or CTHD0_F3 to
 * edit, and writes the result back into StartUp.dt or the grid record. _confirmGridview_OnOk fills
 * the private amount fields that ThemHoaDonDauKy and SuaHoaDonDauKy then send, so those save
 * methods give meaningful values only when called after it. Load and save both route errors to
 * message boxes and leave the form open.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Data.SqlClient;
using JalroTra;
using System.Windows.Controls;
using LorlaNor;
using LordeVik;

namespace ARTTSD0
{
    public partial class NewFrm : SmReport.FormFilter
    {
        /// <summary>
        /// Holds the grid record the form reads on load and, when editing, writes back to after a
        /// successful save; it keeps its null default when the constructor finds no record.
        /// </summary>
        public static readonly DependencyProperty currRecordProperty = DependencyProperty.Register("currRecord", typeof(Infragistics.Windows.DataPresenter.DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));

        public Infragistics.Windows.DataPresenter.DataRecord currRecord
        {
            get { return (Infragistics.Windows.DataPresenter.DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }

        /// <summary>
        /// Fields from here to t_tt_qd are set by _confirmGridview_OnOk from the controls and then
        /// read by the two save methods, so they hold stale or zero values until OK has been
        /// pressed.
        /// </summary>
        private decimal t_tt_nt0 = 0;
        private decimal t_tt0 = 0;
        private decimal t_tt1 = 0;
        private decimal t_tt_qd0 = 0;
        private decimal ty_gia = 0;
        private decimal t_tt_qd = 0;
        private string ma_nt = "";
        private decimal t_tt_qd0_old = 0;
        /// <summary>
        /// Currency last accepted by the currency lookup; AutoCompleteTextBox_LostFocus compares
        /// against it to decide whether to clear the amounts.
        /// </summary>
        private string ma_nt_old = "";
        /// <summary>
        /// Currency as loaded with the record; it is not reassigned after load, unlike ma_nt_old.
        /// </summary>
        private string ma_nt_loaded = "";
        /// <summary>
        /// Amount already folded into t_tt_qd by a previous OK press; null until the first press,
        /// so OnOk then subtracts t_tt_qd0_old instead.
        /// </summary>
        private decimal? t_tt_qd0_applied = null;

        private EditModeBindingObject FormInEditMode;
        private string M_LAN = string.Empty;
        /// <summary>
        /// Chooses the record to show: the active record of StartUp.oBrowse if it has a valid index
        /// (not -1), else the first record of frmBrw.oBrowse, which is also made active; with no
        /// records currRecord stays null and Form_Loaded uses defaults.
        /// </summary>
        public NewFrm()
        {
            InitializeComponent();
            // Resource object declared in the form's resources; EnableEditMode changes its
            // IsEditMode flag.
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            this.BindingSysObj = StartupBase.SysObj;

            if ((StartUp.oBrowse.ActiveRecord != null) && (StartUp.oBrowse.ActiveRecord.Index != -1))
            {
                currRecord = StartUp.oBrowse.ActiveRecord;
            }
            else
            {
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
        }
        /// <summary>
        /// Sets the document-number length from the table schema, fills header fields from
        /// currRecord or defaults, fills amounts for View and Edit, then resolves display names
        /// through the lookup boxes and adds the currency code to the amount captions.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            DataTable table = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
            this.txtSoCT.MaxLength = ListFunc.GetLengthColumn(table, "so_ct");

            M_LAN = BindingSysObj.GetOption("M_LAN").ToString();
            txtTyGia.Format = BindingSysObj.GetOption("M_IP_TY_GIA").ToString();
            // Header fields come from the record only when it is a real data row; otherwise
            // today's date, the default unit and StartUp.M_MA_NT0 as currency are used.
            if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
            {
                txtMaDVCS.Text = currRecord.Cells["ma_dvcs"].Value.ToString();
                txtNgayCT.Value = currRecord.Cells["ngay_ct"].Value;
                txtMaKhach.Text = currRecord.Cells["ma_kh"].Value.ToString();
                // Name columns are chosen by StartupBase.M_LAN: "V" takes the plain column, any
                // other value the column ending in 2.
                if (StartupBase.M_LAN.Equals("V"))
                    lblTenKhach.Text = currRecord.Cells["ten_kh"].Value.ToString();
                else
                    lblTenKhach.Text = currRecord.Cells["ten_kh2"].Value.ToString();

                txtMaNT.Text = currRecord.Cells["ma_nt"].Value.ToString();
                txtMaTKCN.Text = currRecord.Cells["tk"].Value.ToString();

            }
            else
            {
                txtNgayCT.Value = DateTime.Now;
                txtMaDVCS.Text = StartUp.M_MA_DVCS;
                txtMaNT.Text = StartUp.M_MA_NT0;

            }
            txtMaDVCS.IsFocus = true;
            txtT_TT.Format = StartUp.M_IP_TIEN;
            SysFunc.LoadIcon(this);
            try
            {
                switch (StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.Add:
                        // Starting from 0 makes OnOk's update give t_tt_qd equal to the entered
                        // amount, e.g. 0 - 0 + 300 = 300.
                        t_tt_qd0_old = 0; t_tt_qd = 0;
                        break;
                    case SmDefine.ActionTask.View:
                    case SmDefine.ActionTask.Edit:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        {
                            txtSoCT.Text = currRecord.Cells["so_ct"].Value.ToString().Trim();
                            txtDienGiai.Text = currRecord.Cells["dien_giai"].Value.ToString();
                            // Both currency fields start equal; only ma_nt_old later follows the
                            // user's lookups.
                            ma_nt_old = txtMaNT.Text;
                            ma_nt_loaded = txtMaNT.Text;
                            txtT_TT_NT.Value = currRecord.Cells["t_tt_nt"].Value.ToString();

                            // Both branches load t_tt the same way and differ only in the source
                            // of txtT_TT_NT0: column t_tt0 when the currency equals
                            // StartUp.M_MA_NT0, column t_tt_nt0 otherwise.
                            if (txtMaNT.Text == StartUp.M_MA_NT0)
                            {
                                txtT_TT.Value = currRecord.Cells["t_tt"].Value.ToString();
                                txtT_TT_NT0.Value = currRecord.Cells["t_tt0"].Value.ToString();
                            }
                            else
                            {
                                txtT_TT.Value = currRecord.Cells["t_tt"].Value.ToString();
                                txtT_TT_NT0.Value = currRecord.Cells["t_tt_nt0"].Value.ToString();
                            }

                            txtT_TT_QD0.Value = currRecord.Cells["t_tt_qd0"].Value.ToString();
                            // A DBNull cell gives "" from ToString, so a missing rate falls back
                            // to 1 for both RateF and Value.
                            if (currRecord.Cells["ty_giaf"].Value.ToString() == "")
                            {
                                txtTyGia.RateF = 1;
                                txtTyGia.Value = 1;
                            }
                            else
                            {
                                txtTyGia.RateF = currRecord.Cells["ty_giaf"].Value;
                                txtTyGia.Value = currRecord.Cells["ty_giaf"].Value;
                            }

                            if (txtMaNT.Text == StartUp.M_MA_NT0)
                                txtT_TT_NT0.Text = currRecord.Cells["t_tt0"].Value.ToString();
                            txtT_CL_NT.Value = currRecord.Cells["t_cl_nt"].Value.ToString();
                            txtHanTT.Text = currRecord.Cells["han_tt"].Value.ToString();

                            // Parses the displayed text; a non-numeric value throws here and the
                            // catch below shows its message, leaving the rest of the load undone.
                            // An empty t_tt_qd cell is read as 0.
                            t_tt_qd0_old = decimal.Parse(txtT_TT_QD0.Text);
                            t_tt_qd = decimal.Parse(currRecord.Cells["t_tt_qd"].Value.ToString() == "" ? "0" : currRecord.Cells["t_tt_qd"].Value.ToString());

                        }

                        // In View the rate can't be edited and the confirm bar is switched to
                        // ButtonType 1; OnOk in View only closes the form.
                        if (StartUp.currActionTask == SmDefine.ActionTask.View)
                        {
                            txtTyGia.IsReadOnly = true;
                            this._confirmGridview.ButtonType = 1;
                        }
                        break;
                }
                // Each lookup is resolved with SearchInit so RowResult is available for the name
                // label; an empty code or an unmatched lookup leaves its label as it was.
                if (!string.IsNullOrEmpty(this.txtMaDVCS.Text))
                {
                    this.txtMaDVCS.SearchInit();
                    if (this.txtMaDVCS.RowResult != null) lblTenDVCS.Text = (StartupBase.M_LAN.Equals("V")) ? this.txtMaDVCS.RowResult["ten_dvcs"].ToString() : this.txtMaDVCS.RowResult["ten_dvcs2"].ToString();
                }
                if (!string.IsNullOrEmpty(this.txtMaKhach.Text))
                {
                    this.txtMaKhach.SearchInit();
                    if (this.txtMaKhach.RowResult != null) lblTenKhach.Text = (StartupBase.M_LAN.Equals("V")) ? this.txtMaKhach.RowResult["ten_kh"].ToString() : this.txtMaKhach.RowResult["ten_kh2"].ToString();
                }
                if (!string.IsNullOrEmpty(this.txtMaTKCN.Text))
                {
                    this.txtMaTKCN.SearchInit();
                    if (this.txtMaTKCN.RowResult != null) lblTenTKCN.Text = (StartupBase.M_LAN.Equals("V")) ? this.txtMaTKCN.RowResult["ten_tk"].ToString() : this.txtMaTKCN.RowResult["ten_tk2"].ToString();
                }

                if (!string.IsNullOrEmpty(this.txtMaNT.Text))
                {
                    this.txtMaNT.SearchInit();
                    if (this.txtMaNT.RowResult != null)
                    {
                        lblTenNT.Text = (StartupBase.M_LAN.Equals("V")) ? this.txtMaNT.RowResult["ten_nt"].ToString() : this.txtMaNT.RowResult["ten_nt2"].ToString();
                        // The currency row sets the rate kind from loai_tg, and RateF is synced to
                        // the rate value just loaded.
                        txtTyGia.KindRate = Convert.ToInt16(txtMaNT.RowResult["loai_tg"]);
                        txtTyGia.RateF = txtTyGia.Value;
                    }
                }

                // Captions keep their designer text when no currency is set.
                string loaiTien = (txtMaNT.Text);

                if (loaiTien != "")
                {
                    lblTongTienTrenHD.Text = ((StartupBase.M_LAN.Equals("V")) ? "Tổng tiền trên hóa đơn " : "Total amount on bills ") + loaiTien;
                    lblTongTienPhaiTra.Text = ((StartupBase.M_LAN.Equals("V")) ? "Tổng tiền phải thu " : "Total amount payment ") + loaiTien;
                    lblSoTienDaTra.Text = ((StartupBase.M_LAN.Equals("V")) ? "Số tiền đã thu " : "Amount paid ") + loaiTien;
                    lblSoTienConPhaiTra.Text = ((StartupBase.M_LAN.Equals("V")) ? "Số tiền còn phải thu " : "Amount payment ") + loaiTien;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Shared by the lookup boxes; does nothing when the typed code matched no row. For the
        /// currency box a change from ma_nt_old clears the foreign amount, txtT_TT_NT0 and
        /// txtT_TT_QD0 and resets the rate to 1, so amounts of the old currency are not carried
        /// over. Going from USD to EUR and back to USD clears them twice.
        /// </summary>
        private void AutoCompleteTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox tb = sender as AutoCompleteTextBox;
            if (tb.RowResult == null) return;
            switch (tb.Name)
            {
                case "txtMaDVCS": lblTenDVCS.Text = (StartupBase.M_LAN.Equals("V")) ? tb.RowResult["ten_dvcs"].ToString() : tb.RowResult["ten_dvcs2"].ToString(); break;
                case "txtMaKhach":
                    lblTenKhach.Text = (StartupBase.M_LAN.Equals("V")) ? tb.RowResult["ten_kh"].ToString() : tb.RowResult["ten_kh2"].ToString();
                    break;
                case "txtMaTKCN": lblTenTKCN.Text = (StartupBase.M_LAN.Equals("V")) ? tb.RowResult["ten_tk"].ToString() : tb.RowResult["ten_tk2"].ToString(); break;
                case "txtMaNT":
                    lblTenNT.Text = (StartupBase.M_LAN.Equals("V")) ? tb.RowResult["ten_nt"].ToString() : tb.RowResult["ten_nt2"].ToString();
                    string loaiTien = (txtMaNT.Text);
                    if (txtMaNT.RowResult != null) txtTyGia.KindRate = Convert.ToInt16(txtMaNT.RowResult["loai_tg"]);
                    if (loaiTien != ma_nt_old)
                    {
                        txtT_TT_NT.Value = 0;
                        txtTyGia.RateF = 1;
                        txtTyGia.Value = 1;
                        txtT_TT_NT0.Value = 0;
                        txtT_TT_QD0.Value = 0;
                        ma_nt_old = loaiTien;
                    }
                    // Caption update is queued at Background priority, so it runs after this focus
                    // handler and the input work pending before it.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        lblTongTienTrenHD.Text = ((StartupBase.M_LAN.Equals("V")) ? "Tổng tiền trên hóa đơn " : "Total amount on bills ") + loaiTien;
                        lblTongTienPhaiTra.Text = ((StartupBase.M_LAN.Equals("V")) ? "Tổng tiền phải thu " : "Total amount payment ") + loaiTien;
                        lblSoTienDaTra.Text = ((StartupBase.M_LAN.Equals("V")) ? "Số tiền đã thu " : "Amount paid ") + loaiTien;
                        lblSoTienConPhaiTra.Text = ((StartupBase.M_LAN.Equals("V")) ? "Số tiền còn phải thu " : "Amount payment ") + loaiTien;
                    }), System.Windows.Threading.DispatcherPriority.Background);
                    break;
            }
        }
        /// <summary>
        /// Entering txtT_TT_NT0 refills it from txtT_TT when the currency equals StartUp.M_MA_NT0,
        /// else from txtT_TT_NT, replacing whatever it held.
        /// </summary>
        private void NumericTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
            switch (txt.Name)
            {
                case "txtT_TT_NT0":
                    if (txtMaNT.Text == StartUp.M_MA_NT0) txtT_TT_NT0.Value = txtT_TT.Value;
                    else
                        txtT_TT_NT0.Value = txtT_TT_NT.Value;
                    break;
            }
        }

        /// <summary>
        /// Leaving the source field of the current currency copies its value into txtT_TT_NT0,
        /// matching the rule used on focus above.
        /// </summary>
        private void NumericTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            switch (txt.Name)
            {
                case "txtT_TT_NT":
                    if (txtMaNT.Text != StartUp.M_MA_NT0) txtT_TT_NT0.Value = txtT_TT_NT.Value;
                    break;
                case "txtT_TT":
                    if (txtMaNT.Text == StartUp.M_MA_NT0) txtT_TT_NT0.Value = txtT_TT.Value;
                    break;
            }
        }

        /// <summary>
        /// Sets the IsEditMode flag on the shared IsInEditMode resource.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// Order matters: validation first, then a snapshot of the controls into fields, then the
        /// running-total update, then the split into amounts, and only then the save, which reads
        /// those fields.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!KiemTraRangBuocF4()) return;
                ma_nt = txtMaNT.Text;
                ty_gia = txtTyGia.nValue;
                t_tt_qd0 = (decimal)txtT_TT_QD0.Value;
                t_tt_nt0 = (decimal)txtT_TT_NT0.Value;

                // Example: loaded t_tt_qd 500 and t_tt_qd0_old 200, OK with 300 gives 500 - 200 +
                // 300 = 600. If the save fails and OK is pressed again with 250, it gives 600 -
                // 300 + 250 = 550, not counting 300 twice.
                t_tt_qd = t_tt_qd - (t_tt_qd0_applied ?? t_tt_qd0_old) + t_tt_qd0;
                t_tt_qd0_applied = t_tt_qd0;

                // In the StartUp.M_MA_NT0 currency the entered amounts move to t_tt0 and t_tt1 and
                // their own fields are zeroed. Otherwise both are multiplied by the rate and
                // rounded with SysFunc.Round to StartUp.M_ROUND, e.g. 100 × 23000 = 2300000.
                if (ma_nt == StartUp.M_MA_NT0)
                {
                    t_tt0 = t_tt_nt0;
                    t_tt_nt0 = 0;
                    t_tt1 = t_tt_qd0;
                    t_tt_qd0 = 0;
                }
                else
                {
                    t_tt0 = SysFunc.Round(t_tt_nt0 * ty_gia, StartUp.M_ROUND);
                    t_tt1 = SysFunc.Round(t_tt_qd0 * ty_gia, StartUp.M_ROUND);
                }
                switch (StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.View:
                        this.Close();
                        break;
                    case SmDefine.ActionTask.Edit:
                        SuaHoaDonDauKy();
                        break;
                    case SmDefine.ActionTask.Add:
                        ThemHoaDonDauKy();
                        break;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes without saving; no field or grid value has been changed at this point.
        /// </summary>
        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #region Process area
        /// <summary>
        /// An empty date is replaced by now; the reassigned value is non-empty, so a repeat call
        /// takes no action.
        /// </summary>
        private void txtNgayCT_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (txtNgayCT.Value.ToString() == "") txtNgayCT.Value = DateTime.Now;
        }
        /// <summary>
        /// Adds the record through CTHD0_F4 using the amounts OnOk prepared. When the procedure
        /// returns a first table, it builds a matching row with the stt_rec that table returns and
        /// puts it at the top of StartUp.dt, then closes. SqlException is shown here; other
        /// exceptions, such as parse errors, reach OnOk's catch.
        /// </summary>
        public void ThemHoaDonDauKy()
        {
            string proc = "CTHD0_F4";
            SqlCommand cmd = new SqlCommand(proc);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@mua_ban", SqlDbType.Char).Value = "B";
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartUp.M_MA_CT;
            cmd.Parameters.Add("@ma_tt", SqlDbType.Int).Value = 0;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtMaDVCS.Text;
            cmd.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = txtNgayCT.dValue.Date;
            // The number is right-aligned by left-padding with spaces to the database field
            // length, e.g. length 12 turns "15" into ten spaces then "15"; the grid row gets the
            // same padding so it matches the stored value.
            cmd.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = txtSoCT.Text.Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
            cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtMaKhach.Text;
            cmd.Parameters.Add("@ma_tkcn", SqlDbType.VarChar).Value = txtMaTKCN.Text;
            cmd.Parameters.Add("@dien_giai", SqlDbType.NVarChar).Value = txtDienGiai.Text;
            cmd.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = ma_nt;
            cmd.Parameters.Add("@t_tt_nt", SqlDbType.Decimal).Value = txtT_TT_NT.nValue;
            cmd.Parameters.Add("@ty_gia", SqlDbType.Decimal).Value = txtTyGia.Rate;
            cmd.Parameters.Add("@ty_giaF", SqlDbType.Decimal).Value = txtTyGia.RateF;
            cmd.Parameters.Add("@t_tt", SqlDbType.Decimal).Value = txtT_TT.nValue;
            cmd.Parameters.Add("@t_tt_nt0", SqlDbType.Decimal).Value = t_tt_nt0;
            cmd.Parameters.Add("@t_tt_qd0", SqlDbType.Decimal).Value = t_tt_qd;
            cmd.Parameters.Add("@t_tt_qd", SqlDbType.Decimal).Value = t_tt_qd;
            cmd.Parameters.Add("@t_tt0", SqlDbType.Decimal).Value = t_tt0;
            cmd.Parameters.Add("@t_tt1", SqlDbType.Decimal).Value = t_tt1;
            cmd.Parameters.Add("@t_cl_nt", SqlDbType.Decimal).Value = txtT_CL_NT.nValue;
            // decimal.Parse throws on empty or non-numeric text, which stops the add before
            // anything is sent.
            cmd.Parameters.Add("@han_tt", SqlDbType.Decimal).Value = decimal.Parse(txtHanTT.Text);
            cmd.Parameters.Add("@tat_toan", SqlDbType.Decimal).Value = decimal.Parse(txtTatToan.Text);
            cmd.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now;
            cmd.Parameters.Add("@time0", SqlDbType.VarChar).Value = DateTime.Now.ToString("HH:mm:ss");
            cmd.Parameters.Add("@user_id0", SqlDbType.Decimal).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@user_id", SqlDbType.Decimal).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@ma_gd", SqlDbType.VarChar).Value = "0";


            try
            {
                // The first row of the first returned table supplies stt_rec for the new grid row;
                // user_name comes from the first row of UserInfo and fills both the creator and
                // the last-user columns.
                DataSet dsRcp = StartupBase.SysObj.ExcuteReader(cmd);
                string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

                if (dsRcp.Tables[0] != null)
                {
                    DataRow dr = StartUp.dt.NewRow();
                    dr["ngay_ct"] = this.txtNgayCT.dValue;
                    dr["so_ct"] = txtSoCT.Text.Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                    dr["ma_kh"] = this.txtMaKhach.Text;
                    dr["ten_kh"] = this.lblTenKhach.Text;
                    dr["t_tt_nt0"] = this.t_tt_nt0;
                    dr["ma_nt"] = this.txtMaNT.Text;
                    dr["t_tt"] = this.txtT_TT.nValue;
                    dr["t_tt0"] = this.t_tt0;
                    dr["t_tt1"] = this.t_tt1;
                    dr["t_tt_qd0"] = this.t_tt_qd;
                    dr["t_tt_qd"] = this.t_tt_qd;
                    dr["t_cl_nt"] = this.txtT_CL_NT.nValue;
                    dr["han_tt"] = this.txtHanTT.Text;
                    dr["tat_toan"] = this.txtTatToan.Text;
                    dr["t_tt_nt"] = this.txtT_TT_NT.nValue;
                    dr["ty_giaf"] = this.txtTyGia.RateF;
                    dr["ty_gia"] = this.txtTyGia.Rate;
                    dr["dien_giai"] = this.txtDienGiai.Text;
                    dr["tk"] = this.txtMaTKCN.Text;
                    dr["ma_dvcs"] = this.txtMaDVCS.Text;
                    dr["ma_ct"] = StartUp.M_MA_CT;
                    dr["ma_tt"] = 0;
                    dr["date0"] = DateTime.Now;
                    dr["time0"] = DateTime.Now.ToString("HH:mm:ss");
                    dr["user_id0"] = StartUp.M_User_Id;
                    dr["user_name0"] = user_name;
                    dr["date"] = DateTime.Now;
                    dr["time"] = DateTime.Now.ToString("HH:mm:ss"); ;
                    dr["user_id"] = StartUp.M_User_Id;
                    dr["user_name"] = user_name;
                    dr["stt_rec"] = dsRcp.Tables[0].Rows[0]["stt_rec"].ToString();
                    StartUp.dt.Rows.InsertAt(dr, 0);

                    // The new row is made active by a queued call, which runs after Close below
                    // has returned; dr is captured by the lambda.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = dr;
                    }));
                    this.Close();
                }
            }
            catch (SqlException ex)
            {
                MessageBox.Show("SQLERROR: " + ex);
            }
        }

        /// <summary>
        /// Updates the record keyed by the current grid record's stt_rec through CTHD0_F3, using
        /// the same prepared fields as the add path plus the load-time amount and a currency-change
        /// flag. After a reported change it copies the new values into the grid cells and closes.
        /// </summary>
        public void SuaHoaDonDauKy()
        {
            string proc = "CTHD0_F3";
            SqlCommand cmd = new SqlCommand(proc);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@mua_ban", SqlDbType.Char).Value = "B";
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtMaDVCS.Text.Trim();
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = currRecord.Cells["stt_rec"].Value;
            cmd.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = txtNgayCT.dValue.Date;
            cmd.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = txtSoCT.Text.Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
            cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtMaKhach.Text;
            cmd.Parameters.Add("@ma_tkcn", SqlDbType.VarChar).Value = txtMaTKCN.Text;
            cmd.Parameters.Add("@dien_giai", SqlDbType.NVarChar).Value = txtDienGiai.Text;
            cmd.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = ma_nt;
            cmd.Parameters.Add("@t_tt_nt", SqlDbType.Decimal).Value = txtT_TT_NT.nValue;
            cmd.Parameters.Add("@ty_giaF", SqlDbType.Decimal).Value = txtTyGia.RateF;
            cmd.Parameters.Add("@ty_gia", SqlDbType.Decimal).Value = txtTyGia.Rate;
            cmd.Parameters.Add("@t_tt", SqlDbType.Decimal).Value = txtT_TT.nValue;
            cmd.Parameters.Add("@t_tt_nt0", SqlDbType.Decimal).Value = t_tt_nt0;
            cmd.Parameters.Add("@t_tt_nt_old", SqlDbType.Decimal).Value = t_tt_qd0_old;
            // The procedure is told whether ma_nt differs from the currency loaded with the record.
            if (ma_nt != ma_nt_loaded)
                cmd.Parameters.Add("@ma_nt_changed", SqlDbType.Int).Value = 1;
            else
                cmd.Parameters.Add("@ma_nt_changed", SqlDbType.Int).Value = 0;

            cmd.Parameters.Add("@t_tt_qd0", SqlDbType.Decimal).Value = t_tt_qd;
            cmd.Parameters.Add("@t_tt_qd", SqlDbType.Decimal).Value = t_tt_qd;
            cmd.Parameters.Add("@t_tt1", SqlDbType.Decimal).Value = t_tt1;
            cmd.Parameters.Add("@t_tt0", SqlDbType.Decimal).Value = t_tt0;
            cmd.Parameters.Add("@t_cl_nt", SqlDbType.Decimal).Value = txtT_CL_NT.nValue;
            // These two Decimal parameters are given the raw control text rather than parsed
            // numbers.
            cmd.Parameters.Add("@han_tt", SqlDbType.Decimal).Value = txtHanTT.Text;
            cmd.Parameters.Add("@tat_toan", SqlDbType.Decimal).Value = txtTatToan.Text;
            cmd.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now;
            cmd.Parameters.Add("@time", SqlDbType.VarChar).Value = DateTime.Now.ToString("HH:mm:ss");
            cmd.Parameters.Add("@user_id", SqlDbType.Decimal).Value = StartUp.M_User_Id;

            // A SqlParameter whose Value is null is not sent at all, so nulls are turned into
            // DBNull.Value to pass SQL NULL.
            foreach (SqlParameter sp in cmd.Parameters)
                if (sp.Value == null) sp.Value = DBNull.Value;

            try
            {
                int dsRcp = StartupBase.SysObj.ExcuteNonQuery(cmd);
                string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
                // A count of zero or less leaves the grid unchanged and the form open, with no
                // message.
                if (dsRcp > 0)
                {
                    currRecord.Cells["ma_dvcs"].Value = this.txtMaDVCS.Text.Trim();
                    currRecord.Cells["ngay_ct"].Value = this.txtNgayCT.dValue;
                    currRecord.Cells["so_ct"].Value = txtSoCT.Text.Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                    currRecord.Cells["ma_kh"].Value = this.txtMaKhach.Text;

                    // Only the name column for language "V" or "E" is updated; any other language
                    // leaves both unchanged.
                    if (StartupBase.M_LAN.Equals("V"))
                        currRecord.Cells["ten_kh"].Value = this.lblTenKhach.Text;
                    else if (StartupBase.M_LAN.Equals("E"))
                        currRecord.Cells["ten_kh2"].Value = this.lblTenKhach.Text;

                    currRecord.Cells["t_tt_nt0"].Value = this.t_tt_nt0;
                    currRecord.Cells["ma_nt"].Value = this.txtMaNT.Text;
                    currRecord.Cells["t_tt"].Value = this.txtT_TT.nValue;
                    currRecord.Cells["t_tt0"].Value = this.t_tt0;
                    currRecord.Cells["t_tt_qd0"].Value = this.t_tt_qd;
                    currRecord.Cells["t_tt_qd"].Value = this.t_tt_qd;
                    currRecord.Cells["t_tt1"].Value = this.t_tt1;
                    currRecord.Cells["t_cl_nt"].Value = this.txtT_CL_NT.nValue;
                    currRecord.Cells["han_tt"].Value = this.txtHanTT.Text;
                    currRecord.Cells["tat_toan"].Value = this.txtTatToan.Text;
                    currRecord.Cells["t_tt_nt"].Value = this.txtT_TT_NT.nValue;
                    currRecord.Cells["ty_giaf"].Value = this.txtTyGia.RateF;
                    currRecord.Cells["dien_giai"].Value = this.txtDienGiai.Text;
                    currRecord.Cells["tk"].Value = this.txtMaTKCN.Text;
                    currRecord.Cells["date"].Value = DateTime.Now;
                    currRecord.Cells["time"].Value = DateTime.Now.ToString("HH:mm:ss");
                    currRecord.Cells["user_name"].Value = user_name;
                    this.Close();
                }

            }
            catch (SqlException ex)
            {
                MessageBox.Show("SQLERROR: " + ex);
            }
        }
        #endregion

        #region Control Process Keys Processing
        /// <summary>
        /// Checks unit, document number, customer and account in that order; the first empty one
        /// shows its coded message, takes focus and returns false. The date is stored in
        /// StartUp.m_ngay_ct before StartUp.KiemTraNgayChungTu judges it, so it stays stored even
        /// when rejected.
        /// </summary>
        public bool KiemTraRangBuocF4()
        {

            if (txtMaDVCS.Text == "")
            {

                ExMessageBox.Show(2680, StartupBase.SysObj, "Chưa nhập mã đơn vị cơ sở!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaDVCS.IsFocus = true;
                return false;
            }

            if (txtSoCT.Text == "")
            {

                ExMessageBox.Show(2685, StartupBase.SysObj, "Chưa vào số chứng từ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtSoCT.Focus();
                return false;
            }

            if (txtMaKhach.Text == "")
            {

                ExMessageBox.Show(2690, StartupBase.SysObj, "Chưa nhập mã khách hàng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaKhach.IsFocus = true;
                return false;
            }

            if (txtMaTKCN.Text == "")
            {

                ExMessageBox.Show(2695, StartupBase.SysObj, "Chưa nhập tài khoản công nợ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaTKCN.IsFocus = true;
                return false;
            }



            StartUp.m_ngay_ct = txtNgayCT.dValue;

            if (!StartUp.KiemTraNgayChungTu(StartUp.m_ngay_ct))
            {
                txtNgayCT.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Selects all text on focus; the handler assumes its sender is a NumericTextBox.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        /// <summary>
        /// Recomputes txtT_TT as the foreign amount times the rate, rounded to StartUp.M_ROUND,
        /// e.g. 100 × 23000 = 2300000; any value typed into txtT_TT is overwritten.
        /// </summary>
        private void CalculateMant0()
        {
            decimal t_tt_nt = txtT_TT_NT.nValue;
            decimal ty_gia = txtTyGia.nValue;
            decimal t_tt = SysFunc.Round(t_tt_nt * ty_gia, StartUp.M_ROUND);
            txtT_TT.Value = t_tt;
        }

        /// <summary>
        /// RateF is synced to the shown rate before recomputing, so the stored rate and the total
        /// agree.
        /// </summary>
        private void txtPreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            txtTyGia.RateF = txtTyGia.Value;
            CalculateMant0();
        }

        /// <summary>
        /// Balance = txtT_TT_NT0 − txtT_TT_QD0, e.g. 1000 − 400 = 600; it is recomputed when focus
        /// leaves txtT_TT_NT0.
        /// </summary>
        private void txtT_TT_NT0_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            txtT_CL_NT.Value = txtT_TT_NT0.nValue - txtT_TT_QD0.nValue;
        }

        /// <summary>
        /// Selects the whole rate on focus so typing replaces it.
        /// </summary>
        private void txtTyGia_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            txtTyGia.SelectAll();
        }
        #endregion
    }
}
