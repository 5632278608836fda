/*
 * Shows one record from the browse grid in a WPF form and, in Add or Edit mode, saves it through a
 * stored procedure. The constructor picks the record. Form_Loaded fills the fields according to
 * StartUp.currActionTask. The focus handlers keep txtT_TT_NT0 in step with txtT_TT or txtT_TT_NT,
 * depending on whether txtMaNT equals StartUp.M_MA_NT0. OK runs KiemTraRangBuocF4, derives the
 * private decimal totals, then calls ThemHoaDonDauKy or SuaHoaDonDauKy, which read those totals,
 * write to the database and then update StartUp.dt or currRecord, so the save methods depend on
 * _confirmGridview_OnOk running first.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LorlaNor;
using SmDefine;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
namespace APTTSD0
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
 
    public partial class NewFrm : Form
    {
        /// <summary>
        /// Taken from the XAML resource "IsInEditMode"; its IsEditMode decides whether OK saves or
        /// only closes the form, and EnableEditMode is the way to change it.
        /// </summary>
        private EditModeBindingObject FormInEditMode;

        // khai bao thuoc tinh
        public static readonly DependencyProperty currRecordProperty =
           DependencyProperty.Register("currRecord", typeof(DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));
        /// <summary>
        /// The grid record shown by the form; Edit reads its cells on load and writes the saved
        /// values back into the same cells, and Add leaves it untouched.
        /// </summary>
        public DataRecord currRecord
        {
            get { return (DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }

        #region Biến chung

        /// <summary>
        /// Filled by _confirmGridview_OnOk from the text boxes and read by ThemHoaDonDauKy and
        /// SuaHoaDonDauKy, so they hold meaningful values only after OK has run.
        /// </summary>
        private decimal t_tt_nt0 = 0, t_tt0 = 0, t_tt1 = 0, t_tt_qd0 = 0, ty_gia=0,t_tt_qd=0;
        private string ma_nt = "";
        /// <summary>
        /// Value of txtT_TT_QD0 when the form loaded, 0 on Add; OK uses it to shift the stored
        /// t_tt_qd by only the change the user made to that box.
        /// </summary>
        private decimal t_tt_qd0_old = 0;
        /// <summary>
        /// The currency as last loaded or selected. A change against it resets amounts.
        /// </summary>
        private string ma_nt_old = "";



        #endregion


        #region ---- Form event ----
        /// <summary>
        /// If the grid has no records and no valid active record, currRecord stays null and
        /// Form_Loaded falls back to today's date and the StartUp defaults.
        /// </summary>
        public NewFrm()
        {
            InitializeComponent();

            // khoi tao form o che do nhap du lieu
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

            // An Index of -1 marks an active record that is not a real row, so the first grid
            // record is used and made active instead.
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

        /// <summary>
        /// Loads the header from currRecord when it holds a data row, then the amounts for Edit or
        /// View, then resolves code lookups into name labels and sets the currency-dependent
        /// captions.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a record of type DataRecord with a data item carries the cells read below; for
            // any other record the defaults in the else branch are used.
            if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
            {
                txtMaDVCS.Text = currRecord.Cells["ma_dvcs"].Value.ToString();
                txtNgayCT.Value = currRecord.Cells["ngay_ct"].Value;
                
                txtMaKhach.Text = currRecord.Cells["ma_kh"].Value.ToString();
                // The name column depends on the language: "ten_kh" when StartupBase.M_LAN is "V",
                // otherwise "ten_kh2"; the same pattern is used for every name label in this form.
                lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? currRecord.Cells["ten_kh"].Value.ToString() : currRecord.Cells["ten_kh2"].Value.ToString();
                txtMaNT.Text = currRecord.Cells["ma_nt"].Value.ToString();
                txtMaTKCN.Text = currRecord.Cells["tk"].Value.ToString();

            }
            else
            {
                // New entries default to the current date time, the StartUp unit code and the
                // StartUp.M_MA_NT0 currency.
                txtNgayCT.Value = DateTime.Now;
                txtMaDVCS.Text = StartUp.M_MA_DVCS;
                txtMaNT.Text = StartUp.M_MA_NT0;
            }

            txtT_TT.Format = StartUp.M_IP_TIEN;
  
            try
            {
                // Only Add, Edit and View are handled; any other task leaves the amount fields
                // empty.
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Add:
                        // With both values at 0, OK computes t_tt_qd as 0 - 0 + the entered
                        // txtT_TT_QD0, so a new entry stores exactly what was typed.
                        t_tt_qd0_old = 0;
                        t_tt_qd = 0;
                        txtMaDVCS.IsFocus = true;
                        break;

                    case ActionTask.Edit:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            txtSoCT.Text = currRecord.Cells["so_ct"].Value.ToString().Trim();
                            txtDienGiai.Text = currRecord.Cells["dien_giai"].Value.ToString();
                            txtT_TT_QD0.Value = currRecord.Cells["t_tt_qd0"].Value.ToString();


                            // An empty stored rate is treated as 1, so a record without ty_giaf
                            // loads with rate 1 for both RateF and Value.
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


                            // Recording the loaded currency means leaving txtMaNT without changing
                            // it does not trigger the amount reset in
                            // AutoComplete_PreviewLostFocus.
                            ma_nt_old = txtMaNT.Text;
                            txtT_TT_NT.Value = currRecord.Cells["t_tt_nt"].Value.ToString();
                            // For the StartUp.M_MA_NT0 currency the t_tt and t_tt0 columns fill
                            // txtT_TT and txtT_TT_NT0; for any other currency txtT_TT_NT0 comes
                            // from t_tt_nt0 and txtT_TT is not set here.
                            if (txtMaNT.Text == StartUp.M_MA_NT0)
                            {
                                txtT_TT.Value = currRecord.Cells["t_tt"].Value.ToString();
                                txtT_TT_NT0.Value = currRecord.Cells["t_tt0"].Value.ToString();
                            }
                            else
                            {
                                txtT_TT_NT0.Value = currRecord.Cells["t_tt_nt0"].Value.ToString();
                            }

                            if (txtMaNT.Text == StartUp.M_MA_NT0)
                                txtT_TT_NT0.Text = currRecord.Cells["t_tt0"].Value.ToString();

                            txtHanTT.Text = currRecord.Cells["han_tt"].Value.ToString();

                            // decimal.Parse throws if txtT_TT_QD0 is empty or not numeric; the
                            // catch at the end of this method then shows the message and skips the
                            // lookups and captions below.
                            t_tt_qd0_old = decimal.Parse(txtT_TT_QD0.Text);

                            // An empty t_tt_qd cell is read as 0 instead of letting decimal.Parse
                            // throw.
                            t_tt_qd = decimal.Parse((currRecord.Cells["t_tt_qd"].Value.ToString()== ""?"0":currRecord.Cells["t_tt_qd"].Value.ToString()));
                        }
                        txtMaDVCS.IsFocus = true;
                        break;

                    // View loads the same fields as Edit; OK still closes without saving while
                    // IsEditMode is false.
                    case ActionTask.View:
                        {
                            if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                            {      
                                txtSoCT.Text = currRecord.Cells["so_ct"].Value.ToString().Trim();
                                txtDienGiai.Text = currRecord.Cells["dien_giai"].Value.ToString();
                                txtT_TT_QD0.Value = currRecord.Cells["t_tt_qd0"].Value.ToString();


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
                                ma_nt_old = txtMaNT.Text;
                                txtT_TT_NT.Value = currRecord.Cells["t_tt_nt"].Value.ToString();

                                if (txtMaNT.Text == StartUp.M_MA_NT0)
                                {
                                    txtT_TT.Value = currRecord.Cells["t_tt"].Value.ToString();
                                    txtT_TT_NT0.Value = currRecord.Cells["t_tt0"].Value.ToString();
                                }
                                else
                                {
                                    txtT_TT_NT0.Value = currRecord.Cells["t_tt_nt0"].Value.ToString();
                                }

                                if (txtMaNT.Text == StartUp.M_MA_NT0)
                                    txtT_TT_NT0.Text = currRecord.Cells["t_tt0"].Value.ToString();

                                txtHanTT.Text = currRecord.Cells["han_tt"].Value.ToString();

                                t_tt_qd0_old = decimal.Parse(txtT_TT_QD0.Text);

                                t_tt_qd = decimal.Parse((currRecord.Cells["t_tt_qd"].Value.ToString()=="" ? "0" : currRecord.Cells["t_tt_qd"].Value.ToString()));
                            }

                            // Queued at Background priority, so the button type is changed only
                            // after the current load work has finished.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { _confirmGridview.ButtonType = (int)ActionTask.Delete; }));
                        }
                   
                        break;
                }

                // Hiển thị mã - Tên
                if (!string.IsNullOrEmpty(txtMaDVCS.Text))
                {
                    // SearchInit fills RowResult for the code already in the box; the label is set
                    // only when a matching row is found, otherwise it keeps its previous text.
                    txtMaDVCS.SearchInit();
                    if (txtMaDVCS.RowResult != null) lblTenDVCS.Text = StartupBase.M_LAN.Equals("V") ? txtMaDVCS.RowResult["ten_dvcs"].ToString() : txtMaDVCS.RowResult["ten_dvcs2"].ToString();

                }
                // khach
                if (!string.IsNullOrEmpty(txtMaKhach.Text))
                {
                    txtMaKhach.SearchInit();
                    if (txtMaKhach.RowResult != null) lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();

                }

                // tk ng
                if (!string.IsNullOrEmpty(txtMaTKCN.Text))
                {
                    txtMaTKCN.SearchInit();
                    if (txtMaTKCN.RowResult != null) lblTenTKCN.Text = StartupBase.M_LAN.Equals("V") ? txtMaTKCN.RowResult["ten_tk"].ToString() : txtMaTKCN.RowResult["ten_tk2"].ToString();
                }

                // NT
                if (!string.IsNullOrEmpty(txtMaNT.Text))
                {
                    txtMaNT.SearchInit();
                    if (txtMaNT.RowResult != null)
                    {
                        lblTenNT.Text = StartupBase.M_LAN.Equals("V") ? txtMaNT.RowResult["ten_nt"].ToString() : txtMaNT.RowResult["ten_nt2"].ToString();

                        // The rate kind comes from the currency's loai_tg column, and RateF is
                        // re-synced with Value so both match after load.
                        txtTyGia.KindRate = (int)Convert.ToInt16(txtMaNT.RowResult["loai_tg"]);
                        txtTyGia.RateF = txtTyGia.Value;
                    }
                }

                base.ChangeLanguage();

                // Queued through the dispatcher, so these captions are set after this handler
                // returns; each ends with the currency code, e.g. "Amount paid " followed by
                // txtMaNT.Text.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    lblTongTienTrenHD.Text = (StartupBase.M_LAN.Equals("V")? "Tổng tiền trên hóa đơn " : "Total amount on bills ") + txtMaNT.Text;
                    lblTongTienPhaiTra.Text = (StartupBase.M_LAN.Equals("V") ? "Tổng tiền phải trả " : "Total amount payment ") + txtMaNT.Text;
                    lblSoTienDaTra.Text = (StartupBase.M_LAN.Equals("V") ? "Số tiền đã trả " : "Amount paid ") + txtMaNT.Text;
                    lblSoTienConPhaiTra.Text = (StartupBase.M_LAN.Equals("V") ? "Số tiền còn phải trả " : "Amount payment ") + txtMaNT.Text;
                }));
            }
            catch (System.Exception ex)
            {
                // Any failure during load, including a parse error, is only shown in a message
                // box; the form stays open with whatever was filled before the error.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Supplies text for two codes: "M_MA_NT" gives the current currency in txtMaNT and
        /// "M_MA_NT0" gives StartUp.M_MA_NT0; any other code is returned as it is.
        /// </summary>
        public override string GetLanguageString(string code, string language)
        {
            if(code=="M_MA_NT") return txtMaNT.Text;
            else if (code == "M_MA_NT0") return StartUp.M_MA_NT0;
            else return code;
        }


        /// <summary>
        /// Before txtT_TT_NT0 is edited, it is refreshed from txtT_TT for the StartUp.M_MA_NT0
        /// currency, or from txtT_TT_NT for any other currency.
        /// </summary>
        private void NumericTextBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            NumericTextBox n = sender as NumericTextBox;
            n.SelectAll();
            switch (n.Name)
            {
                case "txtT_TT_NT0" :
                    if (txtMaNT.Text == StartUp.M_MA_NT0)
                        txtT_TT_NT0.Value = txtT_TT.Value;
                    else
                        txtT_TT_NT0.Value = txtT_TT_NT.Value;
                    break;
                default:
                    break;
            }

        }
        /// <summary>
        /// Leaving txtT_TT_NT or txtT_TT copies its value into txtT_TT_NT0, but only the box that
        /// matches the currency kind is copied.
        /// </summary>
        private void NumericTextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
           NumericTextBox n = sender as NumericTextBox;
           switch (n.Name)
           {
               case "txtT_TT_NT":
                   if (txtMaNT.Text != StartUp.M_MA_NT0)
                       txtT_TT_NT0.Value = txtT_TT_NT.Value;
                   break;
               case "txtT_TT":
                   if (txtMaNT.Text == StartUp.M_MA_NT0)
                       txtT_TT_NT0.Value = txtT_TT.Value;
                   break;

               default:
                   break;
           }
        }
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// Outside edit mode OK just closes. In edit mode it validates, reads the boxes into the
        /// shared fields, derives the totals and dispatches to the save method for the current
        /// task.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!FormInEditMode.IsEditMode)
            {   
                this.Close();
            }
            else
            {
                try
                {
                    // On failed validation the form stays open with focus on the field that
                    // failed.
                    if (!KiemTraRangBuocF4()) return;

                    ma_nt = txtMaNT.Text;
                    ty_gia = txtTyGia.nValue;
                    // decimal.Parse throws on empty text; the catch below reports it and nothing
                    // is saved.
                    t_tt_qd0 = decimal.Parse(txtT_TT_QD0.Text);
                    t_tt_nt0 = decimal.Parse(txtT_TT_NT0.Text);

                    // The stored total moves by the change in txtT_TT_QD0: stored 500, loaded 200,
                    // entered 300 gives 500 - 200 + 300 = 600.
                    t_tt_qd = (t_tt_qd - t_tt_qd0_old + t_tt_qd0);

                    // For the StartUp.M_MA_NT0 currency the entered amounts move into t_tt0 and
                    // t_tt1 and their source fields become 0. For any other currency they are
                    // multiplied by the rate and rounded to StartUp.M_ROUND places, e.g. 10.5 ×
                    // 23000 = 241500.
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

                    // Delete and View reach this switch without any save; only Edit and Add write
                    // to the database.
                    switch (StartUp.currActionTask)
                    {
                        case ActionTask.Delete:
                            break;

                        case ActionTask.Edit:
                            SuaHoaDonDauKy();
                            break;
                        case ActionTask.Add:
                            ThemHoaDonDauKy();
                            break;
                    }

                }
                catch (System.Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }

        private void _confirmGridview_OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion ---- Form event ----
        

        /// <summary>
        /// A cleared date is replaced by the current date time, so the cast below never sees null;
        /// the chosen date is also published as StartUp.m_ngay_ct.
        /// </summary>
        private void txtNgayCT_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (txtNgayCT.Value == null || txtNgayCT.Value.ToString() == "") txtNgayCT.Value = DateTime.Now;
                
            StartUp.m_ngay_ct = (DateTime)txtNgayCT.Value;
        }
        
        #region ---- Thêm sửa xóa  và KT ràng buộc ----

		        /// <summary>
		        /// Inserts through procedure CTHD0_F4 using totals prepared by
		        /// _confirmGridview_OnOk, so it must only be called after that handler has filled
		        /// them; on success it adds a matching row to StartUp.dt and closes the form.
		        /// </summary>
		        public void ThemHoaDonDauKy()
        {
            string strSql = "CTHD0_F4";
            SqlCommand cmd = new SqlCommand(strSql);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@mua_ban", SqlDbType.Char).Value = "M";
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartUp.M_MA_CT;
            cmd.Parameters.Add("@ma_tt", SqlDbType.Int).Value = 0;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtMaDVCS.Text;
            cmd.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = txtNgayCT.Value;
            // The number is trimmed and left-padded with spaces to the so_ct column length, e.g.
            // "12" with length 5 becomes "   12"; the grid row and SuaHoaDonDauKy use the same
            // padding so the values match.
            cmd.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = txtSoCT.Text.Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
            cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtMaKhach.Text;
            cmd.Parameters.Add("@ma_tkcn", SqlDbType.VarChar).Value = txtMaTKCN.Text;
            cmd.Parameters.Add("@dien_giai", SqlDbType.NVarChar).Value = txtDienGiai.Text;
            cmd.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = ma_nt;
            cmd.Parameters.Add("@t_tt_nt", SqlDbType.Decimal).Value = txtT_TT_NT.Value;
            cmd.Parameters.Add("@ty_gia", SqlDbType.Decimal).Value = txtTyGia.Rate;
            cmd.Parameters.Add("@ty_giaF", SqlDbType.Decimal).Value = txtTyGia.RateF;
            cmd.Parameters.Add("@t_tt", SqlDbType.Decimal).Value = txtT_TT.Value;
            cmd.Parameters.Add("@t_tt_nt0", SqlDbType.Decimal).Value = t_tt_nt0;
            cmd.Parameters.Add("@t_tt_qd0", SqlDbType.Decimal).Value = t_tt_qd;
            cmd.Parameters.Add("@t_tt_qd", SqlDbType.Decimal).Value = t_tt_qd;
            cmd.Parameters.Add("@t_tt0", SqlDbType.Decimal).Value = t_tt0;
            cmd.Parameters.Add("@t_tt1", SqlDbType.Decimal).Value = t_tt1;
            cmd.Parameters.Add("@t_cl_nt", SqlDbType.Decimal).Value = txtT_CL_NT.Value;
            // Both decimal.Parse calls throw on empty text; that exception is not a SqlException,
            // so it passes to the catch in _confirmGridview_OnOk.
            cmd.Parameters.Add("@han_tt", SqlDbType.Decimal).Value = decimal.Parse(txtHanTT.Text);
            cmd.Parameters.Add("@tat_toan", SqlDbType.Decimal).Value = decimal.Parse(txtTatToan.Text);
            cmd.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now;
            cmd.Parameters.Add("@time0", SqlDbType.VarChar).Value = DateTime.Now.ToString("HH:mm:ss");
            cmd.Parameters.Add("@user_id0", SqlDbType.Decimal).Value = StartUp.M_User_Id;
            
            cmd.Parameters.Add("@user_id", SqlDbType.Decimal).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@ma_gd", SqlDbType.VarChar).Value = "0";

            DataSet D;
            try
            {
                // The new record key is read from the first row of the first returned table and
                // stored in stt_rec of the grid row.
                D = Sql.ExcuteReader(cmd);
                if (D.Tables[0] != null)
                {
                    // The new row mirrors the values sent to the procedure and is inserted at
                    // position 0, so it appears first in StartUp.dt.
                    DataRow dr = StartUp.dt.NewRow();
                    dr["ngay_ct"] = txtNgayCT.Value;
                    dr["so_ct"] = txtSoCT.Text.Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                    dr["ma_kh"] = txtMaKhach.Text;
                    dr[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"] = lblTenKhach.Text;

                    dr["t_tt_nt0"] = t_tt_nt0;
                    dr["ma_nt"] = txtMaNT.Text;
                    dr["t_tt"] = txtT_TT.Value;
                    dr["t_tt0"] = t_tt0;
                    dr["t_tt1"] = t_tt1;

                    dr["t_tt_qd0"] = t_tt_qd;
                    dr["t_tt_qd"] = t_tt_qd;
                    dr["t_cl_nt"] = txtT_CL_NT.Value;
                    // t_cl is the difference t_tt0 - t_tt_qd, e.g. 241500 - 600 = 240900.
                    dr["t_cl"] = t_tt0 - t_tt_qd;
                    dr["han_tt"] = txtHanTT.Text;
                    dr["tat_toan"] = txtTatToan.Text;

                    dr["t_tt_nt"] = txtT_TT_NT.Value;
                    dr["ty_giaf"] = txtTyGia.RateF;
                    dr["ty_gia"] = txtTyGia.Rate;
                    dr["dien_giai"] = txtDienGiai.Text;
                    dr["tk"] = txtMaTKCN.Text;

                    dr["ma_dvcs"] = txtMaDVCS.Text;
                    dr["ma_ct"] = StartUp.M_MA_CT;
                    dr["ma_tt"] = 0;
                    dr["date0"] = DateTime.Now;
                    dr["time0"] = DateTime.Now.ToString("HH:mm:ss");
                    dr["user_name0"] = StartUp.M_User_Name;
                    dr["date"] = DateTime.Now;
                    dr["time"] = DateTime.Now.ToString("HH:mm:ss");
                    dr["user_name"] = StartUp.M_User_Name;
                    dr["stt_rec"] = D.Tables[0].Rows[0]["stt_rec"].ToString();

                    StartUp.dt.Rows.InsertAt(dr, 0);

                    // Queued at Background priority, so the grid selects the new row after this
                    // method and Close have returned.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = dr; }));
                    this.Close();
                }
            }
            catch (SqlException ex)
            {
                // A database error is shown with its full text and the form stays open for
                // correction.
                MessageBox.Show("SQLERROR: " + ex);
            }

        }

        /// <summary>
        /// Updates the record identified by currRecord's stt_rec through procedure CTHD0_F3. On
        /// success it copies the saved values into currRecord's cells and closes, which needs the
        /// fields prepared by _confirmGridview_OnOk.
        /// </summary>
        public void SuaHoaDonDauKy()
        {

            string strSql = "CTHD0_F3";
            SqlCommand cmd = new SqlCommand(strSql);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@mua_ban", SqlDbType.Char).Value = "M";
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtMaDVCS.Text.Trim();
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = currRecord.Cells["stt_rec"].Value;
            cmd.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = txtNgayCT.Value;
            cmd.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = txtSoCT.Text.Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
            cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtMaKhach.Text;

            cmd.Parameters.Add("@ma_tkcn", SqlDbType.VarChar).Value = txtMaTKCN.Text;
            cmd.Parameters.Add("@dien_giai", SqlDbType.NVarChar).Value = txtDienGiai.Text;
            cmd.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = ma_nt;

            cmd.Parameters.Add("@t_tt_nt", SqlDbType.Decimal).Value = txtT_TT_NT.Value;
            cmd.Parameters.Add("@ty_giaF", SqlDbType.Decimal).Value =  txtTyGia.RateF;
            cmd.Parameters.Add("@ty_gia", SqlDbType.Decimal).Value = txtTyGia.Rate;

            cmd.Parameters.Add("@t_tt", SqlDbType.Decimal).Value = txtT_TT.Value;
            cmd.Parameters.Add("@t_tt_nt0", SqlDbType.Decimal).Value = t_tt_nt0;
            cmd.Parameters.Add("@t_tt_nt_old", SqlDbType.Decimal).Value = t_tt_qd0_old;
            // The flag is 1 only when the currency being saved differs from the one in the grid record.
            if(ma_nt != currRecord.Cells["ma_nt"].Value.ToString())
                cmd.Parameters.Add("@ma_nt_changed", SqlDbType.Int).Value = 1;
            else
                cmd.Parameters.Add("@ma_nt_changed", SqlDbType.Int).Value = 0;

            cmd.Parameters.Add("@t_tt_qd0", SqlDbType.Decimal).Value = t_tt_qd;
            cmd.Parameters.Add("@t_tt_qd", SqlDbType.Decimal).Value = t_tt_qd;
            cmd.Parameters.Add("@t_tt1", SqlDbType.Decimal).Value = t_tt1;
            cmd.Parameters.Add("@t_tt0", SqlDbType.Decimal).Value = t_tt0;
            cmd.Parameters.Add("@t_cl_nt", SqlDbType.Decimal).Value = txtT_CL_NT.Value;
            cmd.Parameters.Add("@han_tt", SqlDbType.Decimal).Value = (txtHanTT.Text);
            cmd.Parameters.Add("@tat_toan", SqlDbType.Decimal).Value = (txtTatToan.Text);


            cmd.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now;
            cmd.Parameters.Add("@time", SqlDbType.VarChar).Value = DateTime.Now.ToString("HH:mm:ss");
            cmd.Parameters.Add("@user_id", SqlDbType.Decimal).Value = StartUp.M_User_Id;


            // ADO.NET does not send a parameter whose Value is null, so any null value is replaced
            // by DBNull.Value to pass an explicit SQL NULL.
            foreach (SqlParameter param in cmd.Parameters)
                if (null == param.Value) param.Value = DBNull.Value;
            int rowAffected;
            try
            {
                rowAffected = Sql.ExcuteNonQuery(cmd);
                // When no row was affected the grid is left unchanged and the form stays open
                // without a message.
                if (rowAffected > 0)
                {
                    currRecord.Cells["ngay_ct"].Value = txtNgayCT.Value;
                    currRecord.Cells["so_ct"].Value = txtSoCT.Text.Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                    currRecord.Cells["ma_kh"].Value = txtMaKhach.Text;
                    currRecord.Cells[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].Value = lblTenKhach.Text;

                    currRecord.Cells["t_tt_nt0"].Value = t_tt_nt0;
                    currRecord.Cells["ma_nt"].Value = txtMaNT.Text;
                    currRecord.Cells["t_tt"].Value = txtT_TT.Value;
                    currRecord.Cells["t_tt0"].Value = t_tt0;

                    currRecord.Cells["t_tt_qd0"].Value = t_tt_qd;
                    currRecord.Cells["t_tt_qd"].Value = t_tt_qd;
                    currRecord.Cells["t_tt1"].Value = t_tt1;
                    currRecord.Cells["t_cl_nt"].Value = txtT_CL_NT.Value;
                    currRecord.Cells["t_cl"].Value = t_tt0 - t_tt_qd;
                    currRecord.Cells["han_tt"].Value = txtHanTT.Text;
                    currRecord.Cells["tat_toan"].Value = txtTatToan.Text;

                    currRecord.Cells["t_tt_nt"].Value = txtT_TT_NT.Value;
                    currRecord.Cells["ty_giaf"].Value = txtTyGia.RateF;
                    currRecord.Cells["dien_giai"].Value = txtDienGiai.Text;
                    currRecord.Cells["tk"].Value = txtMaTKCN.Text;
                    
                    currRecord.Cells["date"].Value = DateTime.Now;
                    currRecord.Cells["time"].Value = DateTime.Now.ToString("HH:mm:ss");
                    currRecord.Cells["user_name"].Value = StartUp.M_User_Name;

                    this.Close();
                }
            }
            catch (SqlException ex)
            {
                MessageBox.Show("SQLERROR: " + ex);
            }
        }
        #endregion ---- Thêm sửa xóa  và KT ràng buộc ----
        #region ---- Check Rang Buoc ----
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows a message by id
        /// and moves focus to that field. The date must lie between StartUp.ngayCT1 and
        /// StartUp.ngayCT2 inclusive.
        /// </summary>
        public bool KiemTraRangBuocF4()
        {

            // chuarng buộc sau khi hiện form add
            if (txtMaDVCS.Text == "")
            {
                ExMessageBox.Show(1300, StartupBase.SysObj, "Chưa nhập mã đơn vị cơ sở!", "", MessageBoxButton.OK,
                    MessageBoxImage.Information);
                txtMaDVCS.IsFocus = true;
                return false;
            }

            else if ((txtNgayCT.dValue.Date < StartUp.ngayCT1) || (txtNgayCT.dValue.Date > StartUp.ngayCT2))
            {
                ExMessageBox.Show(1500, StartupBase.SysObj, "Ngày chứng từ nằm ngoài khoảng điều kiện lọc!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgayCT.Focus();
                return false;
            }

            else if (txtSoCT.Text == "")
            {
                ExMessageBox.Show(1305, StartupBase.SysObj, "Chưa vào số chứng từ!", "", MessageBoxButton.OK,
                    MessageBoxImage.Information);
                txtSoCT.Focus();
                return false;
            }
            else if (txtMaKhach.Text == "")
            {
                ExMessageBox.Show(1310, StartupBase.SysObj, "Chưa nhập mã khách hàng!", "", MessageBoxButton.OK,
                    MessageBoxImage.Information);
                txtMaKhach.IsFocus = true;
                return false;
            }
            else if (txtMaTKCN.Text == "")
            {
                ExMessageBox.Show(1315, StartupBase.SysObj, "Chưa nhập tài khoản công nợ!", "", MessageBoxButton.OK,
                    MessageBoxImage.Information);
                txtMaTKCN.IsFocus = true;
                return false;
            }
            
            else
                return true;
        }
        #endregion ---- Check Rang Buoc ----
        
        #region ---- Tinh toan ----

        // tinh tong tien neu ngoai tien.
        public void TinhTongTienVND()
        {
            // Only for a currency other than StartUp.M_MA_NT0: txtT_TT becomes txtT_TT_NT times
            // the rate, unrounded, e.g. 100 × 23.5 = 2350.0.
            if (txtMaNT.Text == StartUp.M_MA_NT0)
                return;

            decimal t_hd_nt = decimal.Parse(txtT_TT_NT.Text);

            decimal ty_gia = txtTyGia.nValue;
            
            txtT_TT.Text = (t_hd_nt * ty_gia).ToString();

        }
        #endregion ---- Tinh toan ----
        #region ---- Tu dong chon Now ----


        /// <summary>
        /// The sender must be a NumericTextBox, otherwise the cast yields null and SelectAll
        /// throws.
        /// </summary>
        private void TextBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }


        // Lost Focus
        private void AutoComplete_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // When leaving a lookup box its name label is refreshed from RowResult; any failure,
            // such as no matching row, clears the label. For txtMaNT a failure returns at once, so
            // the amount reset below is skipped.
            AutoCompleteTextBox t = sender as AutoCompleteTextBox;
            switch (t.Name)
            {
                case "txtMaDVCS":
                    try
                    {
                        // Hiển thị Name
                        lblTenDVCS.Text = StartupBase.M_LAN.Equals("V") ? t.RowResult["ten_dvcs"].ToString() : t.RowResult["ten_dvcs2"].ToString();
                    }
                    catch
                    {
                        lblTenDVCS.Text = "";
                    }
                    break;
                case "txtMaKhach":
                    try
                    {
                        lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? t.RowResult["ten_kh"].ToString() : t.RowResult["ten_kh2"].ToString();
                    }
                    catch
                    {
                        lblTenKhach.Text = "";
                    }
                    break;
                case "txtMaTKCN":
                    try
                    {
                        lblTenTKCN.Text = StartupBase.M_LAN.Equals("V") ? t.RowResult["ten_tk"].ToString() : t.RowResult["ten_tk2"].ToString();
                    }
                    catch
                    {
                        lblTenTKCN.Text = "";
                    }
                    break;
                case "txtMaNT":
                    try
                    {
                        lblTenNT.Text = StartupBase.M_LAN.Equals("V") ? t.RowResult["ten_nt"].ToString() : t.RowResult["ten_nt2"].ToString();

                        txtTyGia.KindRate = (int)Convert.ToInt16(t.RowResult["loai_tg"]);
                    }
                    catch
                    { 
                        return;
                    }


                    string loaiTien = txtMaNT.Text;
                    if (txtMaNT.RowResult != null)
                    {

                        txtTyGia.KindRate = (int)Convert.ToInt16(txtMaNT.RowResult["loai_tg"]);
                    }

                    // For any currency other than StartUp.M_MA_NT0, txtT_TT is bound to
                    // TongTienVND and takes its value from that binding.
                    if (loaiTien != StartUp.M_MA_NT0) txtT_TT.SetBinding(ValueEditor.ValueProperty, TongTienVND);

                    // A different currency zeroes the entered amounts and sets the rate back to 1;
                    // the new code is remembered, so leaving the box again with the same code
                    // resets nothing.
                    if (loaiTien != ma_nt_old)
                    {

                        txtT_TT_NT.Value = 0;
                        txtTyGia.RateF = 1;
                        txtTyGia.Value = 1;
                        txtT_TT_NT0.Value = 0;
                        txtT_TT_QD0.Value = 0;

                        ma_nt_old = loaiTien;
                    }

                    // Captions are rebuilt with the newly chosen currency code, queued so they run
                    // after this handler returns.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        lblTongTienTrenHD.Text = (StartupBase.M_LAN.Equals("V") ? "Tổng tiền trên hóa đơn " : "Total amount on bills ") + loaiTien;
                        lblTongTienPhaiTra.Text = (StartupBase.M_LAN.Equals("V") ? "Tổng tiền phải trả " : "Total amount payment ") + loaiTien;
                        lblSoTienDaTra.Text = (StartupBase.M_LAN.Equals("V") ? "Số tiền đã trả " : "Amount paid ") + loaiTien;
                        lblSoTienConPhaiTra.Text = (StartupBase.M_LAN.Equals("V") ? "Số tiền còn phải trả " : "Amount payment ") + loaiTien;
                    }));

                    break;
            }
        }

        
       
        #endregion ---- Tu dong chon Now ----

        private void txtPreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            
             txtTyGia.RateF = txtTyGia.Value; 
        }
        private void txtTyGia_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            txtTyGia.SelectAll();
        }


    }
}
