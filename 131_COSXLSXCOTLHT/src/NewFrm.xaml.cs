/*
 * A WPF form adds, copies, edits or views one row of opening quantities for the key made of year,
 * month, txtMaPX, txtLSX, txtMaSP and txtLoaiYT. The constructor picks the record from the shared
 * browse grid. Form_Loaded copies that record into the boxes and, for Edit and View, builds
 * seekOld. The lookup lost-focus handlers fill the name labels, and the txtMaSP handler also
 * copies doi_tuong_gt into txtdoi_tuong_gt, whose change handler opens or locks txtLSX and
 * txtMaPX. OK validates with KiemTraRangBuocF4, rejects a duplicate key through
 * StartUp.CheckExist, then saves through StartUp.Them_SuaSoLuongSPDDDauKy and closes when the
 * returned status is positive.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LorlaNor;
using JalroTra;
using SmDefine;

namespace COSXLSX.COTLHT
{
    public partial class NewFrm : Form
    {
        #region local variable
        /// <summary>
        /// Old key of the record being edited or viewed: m_year + m_month followed by the trimmed
        /// ma_bpht, so_lsx, ma_sp and loai_yt cells, joined with no separator. For example, cells
        /// "PX1", "", "SP1", "1" append "PX1SP11", so an empty so_lsx simply drops out. It stays ""
        /// for AddNew and Copy and is passed unchanged to the save call.
        /// </summary>
        private string seekOld = "";
        /// <summary>
        /// Grid record the form was opened on. It is set only in the constructor and may be null
        /// when the grid is empty, so every later use is guarded except inside the Edit branch of
        /// OK.
        /// </summary>
        Infragistics.Windows.DataPresenter.DataRecord currRecord;
        /// <summary>
        /// Set to true by OK once a save call has run without a duplicate or an exception. Cancel
        /// and View never set it, and a non-positive status still sets it.
        /// </summary>
        public bool isok = false;
        #endregion

        /// <summary>
        /// Shared binding object from the form's resources. Its IsEditMode gates
        /// txtdoi_tuong_gt_ValueChanged and is switched only through EnableEditMode.
        /// </summary>
        private JalroTra.EditModeBindingObject FormInEditMode;

        public NewFrm()
        {
            #region initial application

            InitializeComponent();
            // Must follow InitializeComponent so the resource dictionary is loaded; FindResource
            // throws if "IsInEditMode" cannot be found.
            FormInEditMode = (JalroTra.EditModeBindingObject)this.FindResource("IsInEditMode");
            this.BindingSysObj = StartupBase.SysObj;
            // The form works on the grid's active record. If there is none, or its index is -1,
            // the first record is used and made active. With no records, currRecord stays null, so
            // nothing is loaded and Edit and View leave seekOld empty.
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
            {
                this.currRecord = StartUp.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            }
            else
            {
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    this.currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                    // Making the first record active keeps the grid's selection in step with the
                    // record this form loads.
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }

            #endregion
        }

        #region private method

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);

            #region load form
            try
            {
                // Both quantity boxes get the StartUp.M_IP_SL format before their values are
                // assigned below, while txtTyLeHT keeps its own format.
                txtSoLuongDD.Format = StartUp.M_IP_SL;
                txtSoLuongQD.Format = StartUp.M_IP_SL;

                #region DataRecord de copy
                // Every task except AddNew, that is Edit, Copy and View, starts from the current
                // record's values. Each lookup box is searched and its lost-focus handler is
                // called directly, with null arguments, so the name labels fill without any focus
                // change.
                if (this.currRecord != null && this.currRecord.DataItem != null && this.currRecord.RecordType == RecordType.DataRecord && StartUp.currActionTask != ActionTask.AddNew)
                {
                    // Cell.Value.ToString() turns DBNull into "", but a null Value throws. The
                    // catch then only shows the message, and the remaining boxes and the focus
                    // switch below are skipped.
                    txtMaPX.Text = this.currRecord.Cells["ma_bpht"].Value.ToString();
                    txtMaPX.SearchInit();
                    // The handler reads txtMaPX.RowResult and clears lblTenPX when it is null, so
                    // an unmatched code leaves the label empty rather than stale.
                    txtMaPX_PreviewLostFocus(null, null);
                    txtLSX.Text = this.currRecord.Cells["so_lsx"].Value.ToString();
                    txtLSX.SearchInit();
                    txtLSX_PreviewLostFocus(null, null);
                    txtMaSP.Text = this.currRecord.Cells["ma_sp"].Value.ToString();
                    txtMaSP.SearchInit();
                    // Beyond filling lblTenSP, this call writes txtdoi_tuong_gt, which can trigger
                    // txtdoi_tuong_gt_ValueChanged and lock or clear txtLSX and txtMaPX while in
                    // edit mode.
                    txtMaSP_PreviewLostFocus(null, null);
                    txtLoaiYT.Text = this.currRecord.Cells["loai_yt"].Value.ToString();
                    txtLoaiYT.SearchInit();
                    txtLoaiYT_PreviewLostFocus(null, null);
                    // An empty cell maps to "0", so DBNull gives 0. Other text is parsed with
                    // decimal.Parse under the current culture, and non-numeric text throws into
                    // the catch below.
                    txtSoLuongDD.Value = decimal.Parse(this.currRecord.Cells["sl_dd"].Value.ToString() == "" ? "0" : this.currRecord.Cells["sl_dd"].Value.ToString());
                    txtSoLuongQD.Value = decimal.Parse(this.currRecord.Cells["sl_qd"].Value.ToString() == "" ? "0" : this.currRecord.Cells["sl_qd"].Value.ToString());
                    txtTyLeHT.Value = decimal.Parse(this.currRecord.Cells["tl_ht"].Value.ToString() == "" ? "0" : this.currRecord.Cells["tl_ht"].Value.ToString());
                }
                #endregion

                // Every task puts initial focus on the product. Only Edit and View record the
                // old key.
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Copy:
                    case ActionTask.AddNew:
                        txtMaSP.IsFocus = true;
                        break;
                    case ActionTask.Edit:
                        if (this.currRecord != null && this.currRecord.DataItem != null && this.currRecord.RecordType == RecordType.DataRecord)
                        {
                            seekOld = StartUp.m_year + StartUp.m_month
                            + this.currRecord.Cells["ma_bpht"].Value.ToString().Trim()
                            + this.currRecord.Cells["so_lsx"].Value.ToString().Trim()
                            + this.currRecord.Cells["ma_sp"].Value.ToString().Trim()
                            + this.currRecord.Cells["loai_yt"].Value.ToString().Trim();
                        }
                        txtMaSP.IsFocus = true;
                        break;
                    case ActionTask.View:
                        if (this.currRecord != null && this.currRecord.DataItem != null && this.currRecord.RecordType == RecordType.DataRecord)
                        {
                            seekOld = StartUp.m_year + StartUp.m_month
                            + this.currRecord.Cells["ma_bpht"].Value.ToString().Trim()
                            + this.currRecord.Cells["so_lsx"].Value.ToString().Trim()
                            + this.currRecord.Cells["ma_sp"].Value.ToString().Trim()
                            + this.currRecord.Cells["loai_yt"].Value.ToString().Trim();
                            // Deferred to Background priority so the assignment runs after the
                            // work queued at higher priority while the form finishes loading.
                            this.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        _confirmGridview.ButtonType = 1;
                                    }), System.Windows.Threading.DispatcherPriority.Background);
                        }
                        break;


                }

            }
            catch (Exception ex)
            {
                // A loading error only shows its message; the form stays open with whatever boxes
                // were filled before the failure.
                MessageBox.Show(ex.Message);
            }

            #endregion
        }
        /// <summary>
        /// Unlike the Preview handlers, this always reads the first-language columns and leaves the
        /// labels untouched when RowResult is null. Box names other than the three listed, such as
        /// txtLSX, are ignored.
        /// </summary>
        private void AutoCompleteTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox box = sender as AutoCompleteTextBox;
            if (box.RowResult != null)
            {
                switch (box.Name)
                {
                    case "txtMaPX":
                        lblTenPX.Text = txtMaPX.RowResult["ten_bpht"].ToString();
                        break;
                    case "txtMaSP":
                        lblTenSP.Text = txtMaSP.RowResult["ten_vt"].ToString();
                        break;
                    case "txtLoaiYT":
                        lblTenLoaiYT.Text = txtLoaiYT.RowResult["ghi_chu"].ToString();
                        break;
                }
            }
        }

        /// <summary>
        /// Suggests txtSoLuongQD only while it is still 0, as sl_dd * tl_ht / 100. For example, 200
        /// and 25 give 50. Once the box holds a non-zero value, the user's entry is kept. Every
        /// numeric box then has its text selected.
        /// </summary>
        private void NumericTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox n = sender as NumericTextBox;
            switch (n.Name)
            {
                case "txtSoLuongQD":
                    if (n.nValue != 0) return;
                    decimal sl = Convert.ToDecimal(txtSoLuongDD.nValue);
                    decimal tlht = Convert.ToDecimal(txtTyLeHT.nValue);
                    n.Value = (sl * tlht / 100);
                    break;
            }
            n.SelectAll();
        }

        /// <summary>
        /// While false, txtdoi_tuong_gt_ValueChanged returns at once, so the box locking it
        /// performs is skipped.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // For View, OK only closes the form, and it does so before validation, so empty
                // or invalid fields never block it.
                if (StartUp.currActionTask == ActionTask.View)
                {
                    this.Close();
                    return;
                }
                // Validation failures already show their own message and move focus, so OK simply
                // stops here.
                if (!KiemTraRangBuocF4()) return;

                // CheckExist receives the untrimmed box texts, while the save calls below pass
                // trimmed ones.
                bool isEditSeek = StartUp.CheckExist(StartUp.
                                                                m_year, StartUp.m_month, txtMaPX.Text, txtLSX.Text, txtMaSP.Text, txtLoaiYT.Text);
                int status = 0;
                switch (StartUp.currActionTask)
                {
                    case ActionTask.View:
                        break;
                    case ActionTask.Edit:
                        // In Edit, a match blocks the save only when the key in the boxes differs
                        // from the record's own nam, thang, ma_bpht, so_lsx, loai_yt or ma_sp
                        // cells. Editing only sl_dd makes CheckExist find the record itself, but
                        // every comparison is false, so the save goes ahead.
                        if (isEditSeek
                            && (this.currRecord.Cells["nam"].Value.ToString().Trim() != StartUp.m_year.ToString()
                            || this.currRecord.Cells["thang"].Value.ToString().Trim() != StartUp.m_month.ToString()
                            || this.currRecord.Cells["ma_bpht"].Value.ToString().Trim() != txtMaPX.Text.Trim()
                            || this.currRecord.Cells["so_lsx"].Value.ToString().Trim() != txtLSX.Text.Trim()
                            || this.currRecord.Cells["loai_yt"].Value.ToString().Trim() != txtLoaiYT.Text.Trim()
                            || this.currRecord.Cells["ma_sp"].Value.ToString().Trim() != txtMaSP.Text.Trim()))
                        {
                            // The message depends on the product's doi_tuong_gt, using the same
                            // codes KiemTraRangBuocF4 checks. Any other value shows no message,
                            // but the save is still refused and focus returns to txtMaSP.
                            switch (txtMaSP.RowResult["doi_tuong_gt"].ToString())
                            {
                                case "1":
                                    ExMessageBox.Show(2116, StartupBase.SysObj, "Mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    break;
                                case "2":
                                    ExMessageBox.Show(2115, StartupBase.SysObj, "Số lệnh sản xuất và mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);//Số lệnh sản xuất và mã sản phẩm đã có!                                       
                                    break;
                                case "3":
                                    ExMessageBox.Show(2127, StartupBase.SysObj, "Mã bộ phận hạch toán và mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);//Mã bộ phận hạch toán và mã sản phẩm đã có!                                        
                                    break;
                                case "4":
                                    ExMessageBox.Show(2128, StartupBase.SysObj, "Số lệnh sản xuất, mã bộ phận hạch toán và mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);//Số lệnh sản xuất, mã bộ phận hạch toán và mã sản phẩm đã có!                                       
                                    break;
                            }
                            txtMaSP.IsFocus = true;
                            return;
                        }
                        //otherwise having error that primary key exists in database, while attempt to update a new key!!!
                        status = StartUp.Them_SuaSoLuongSPDDDauKy(txtMaPX.Text.Trim(), txtLSX.Text.Trim(), txtMaSP.Text.Trim(), txtLoaiYT.Text.Trim(), decimal.Parse(txtSoLuongDD.Text), decimal.Parse(txtTyLeHT.Text), decimal.Parse(txtSoLuongQD.Text), seekOld, "S");
                        if (status > 0)
                        {
                            this.Close();
                        }
                        break;
                    case ActionTask.AddNew:
                    case ActionTask.Copy:
                        // kiem tra trùng mã
                        if (isEditSeek)
                        {
                            switch (txtMaSP.RowResult["doi_tuong_gt"].ToString())
                            {
                                case "1":
                                    ExMessageBox.Show(2116, StartupBase.SysObj, "Mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    break;
                                case "2":
                                    ExMessageBox.Show(2115, StartupBase.SysObj, "Số lệnh sản xuất và mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);//Số lệnh sản xuất và mã sản phẩm đã có!                                       
                                    break;
                                case "3":
                                    ExMessageBox.Show(2127, StartupBase.SysObj, "Mã bộ phận hạch toán và mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);//Mã bộ phận hạch toán và mã sản phẩm đã có!                                        
                                    break;
                                case "4":
                                    ExMessageBox.Show(2128, StartupBase.SysObj, "Số lệnh sản xuất, mã bộ phận hạch toán và mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);//Số lệnh sản xuất, mã bộ phận hạch toán và mã sản phẩm đã có!                                       
                                    break;
                            }
                            txtMaSP.IsFocus = true;
                            return;
                        }
                        // "M" is passed with seekOld still "", since AddNew and Copy never set it.
                        status = StartUp.Them_SuaSoLuongSPDDDauKy(txtMaPX.Text.Trim(), txtLSX.Text.Trim(), txtMaSP.Text.Trim(), txtLoaiYT.Text.Trim(), decimal.Parse(txtSoLuongDD.Text), decimal.Parse(txtTyLeHT.Text), decimal.Parse(txtSoLuongQD.Text), seekOld, "M");

                        if (status > 0)
                        {
                            this.Close();
                        }
                        break;
                }
                // This is reached after any save attempt that found no duplicate and threw
                // nothing, whatever status was returned. A non-positive status leaves the form
                // open. View returns earlier, so isok stays false for it.
                isok = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Cancel closes without touching isok, so it stays at whatever an earlier OK left.
        /// </summary>
        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure shows its message, focuses the
        /// offending box and returns false. Order: txtMaSP present, then the boxes its doi_tuong_gt
        /// requires, then txtLoaiYT, then a non-zero txtSoLuongQD.
        /// </summary>
        public bool KiemTraRangBuocF4()
        {
            //Mã sản phẩm null
            if (txtMaSP.Text == "")
            {
                ExMessageBox.Show(2130, StartupBase.SysObj, "Chưa nhập mã sản phẩm!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);//T_PLsp
                txtMaSP.IsFocus = true;
                return false;
            }

            // Code "1", and any value not listed, adds no requirement. "2" needs txtLSX, "3" needs
            // txtMaPX, and "4" needs both, with txtLSX checked first. These mirror the boxes
            // txtdoi_tuong_gt_ValueChanged leaves open.
            switch (txtMaSP.RowResult["doi_tuong_gt"].ToString())
            {
                //bắt buộc nhập
                //1-Sản phẩm 2-LSX,Sản phâm 3-BPHT,Sản phẩm 4-LSX,BPHT,Sản phẩm
                case "2":
                    if (txtLSX.Text.Trim() == "")
                    {
                        ExMessageBox.Show(2125, StartupBase.SysObj, "Chưa nhập lệnh sản xuất!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);//T_PLlsx                   
                        txtLSX.IsFocus = true; return false;
                    }
                    break;
                case "3":
                    if (txtMaPX.Text.Trim() == "")
                    {
                        ExMessageBox.Show(2126, StartupBase.SysObj, "Chưa nhập bộ phận hạch toán!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);//T_PLbpht                                  
                        txtMaPX.IsFocus = true; return false;
                    }
                    break;
                case "4":
                    if (txtLSX.Text.Trim() == "")
                    {
                        ExMessageBox.Show(2125, StartupBase.SysObj, "Chưa nhập lệnh sản xuất!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);//T_PLlsx                   
                        txtLSX.IsFocus = true; return false;
                    }
                    if (txtMaPX.Text.Trim() == "")
                    {
                        ExMessageBox.Show(2126, StartupBase.SysObj, "Chưa nhập bộ phận hạch toán!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);//T_PLbpht                                  
                        txtMaPX.IsFocus = true; return false;
                    }
                    break;
            }
            #region F4
            if (txtLoaiYT.Text == "")
            {
                ExMessageBox.Show(2131, StartupBase.SysObj, "Chưa vào nhóm tỷ lệ hoàn thành!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);//T_PLnhomTLHT                                 
                txtLoaiYT.IsFocus = true; return false;
            }

            // A quantity of 0 fails here too, so an empty or zero txtSoLuongQD never reaches the
            // save.
            if (txtSoLuongQD.Text == "" || txtSoLuongQD.nValue == 0)
            {
                ExMessageBox.Show(2135, StartupBase.SysObj, "Chưa nhập số lượng quy đổi!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);//T_maSoLuongQD
                // Focus() is used here, unlike the IsFocus property set on the lookup boxes.
                txtSoLuongQD.Focus(); return false;
            }

            #endregion
            return true;
        }

        #endregion

        #region Event

        #region lost focus
        private void txtLoaiYT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtLoaiYT.RowResult == null) lblTenLoaiYT.Text = "";
            else
            {
                // StartupBase.M_LAN "V" selects the ghi_chu column; any other value selects
                // ghi_chu2. The other lookup labels use the same rule.
                if (StartupBase.M_LAN == "V") lblTenLoaiYT.Text = txtLoaiYT.RowResult["ghi_chu"].ToString();
                else lblTenLoaiYT.Text = txtLoaiYT.RowResult["ghi_chu2"].ToString();
            }
        }

        private void txtMaPX_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaPX.RowResult == null)
            {
                lblTenPX.Text = "";
            }
            else
            {
                if (StartupBase.M_LAN == "V") lblTenPX.Text = txtMaPX.RowResult["ten_bpht"].ToString();
                else lblTenPX.Text = txtMaPX.RowResult["ten_bpht2"].ToString();
            }
        }

        private void txtMaSP_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaSP.RowResult == null)
            { lblTenSP.Text = ""; txtdoi_tuong_gt.Text = ""; }
            else
            {
                if (StartupBase.M_LAN == "V") lblTenSP.Text = txtMaSP.RowResult["ten_vt"].ToString(); else lblTenSP.Text = txtMaSP.RowResult["ten_vt2"].ToString();
                // DBNull becomes "", which matches no case in txtdoi_tuong_gt_ValueChanged, so
                // txtLSX and txtMaPX keep their current state.
                txtdoi_tuong_gt.Text = txtMaSP.RowResult["doi_tuong_gt"] == DBNull.Value ? "" : txtMaSP.RowResult["doi_tuong_gt"].ToString();
            }
        }

        private void txtLSX_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // lblten_LSX shows the order's ngay_lkh date as dd-MM-yyyy, not a name. A DBNull date
            // or DateTime.MinValue leaves the label empty.
            if (txtLSX.RowResult == null) lblten_LSX.Text = "";
            else
            {
                DateTime d = DateTime.MinValue;
                if (txtLSX.RowResult["ngay_lkh"] != DBNull.Value) d = Convert.ToDateTime(txtLSX.RowResult["ngay_lkh"]);
                if (d != DateTime.MinValue) lblten_LSX.Text = d.ToString("dd-MM-yyyy");
                else lblten_LSX.Text = "";
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Applies the product's doi_tuong_gt. "1" clears and locks both txtLSX and txtMaPX, "2"
        /// opens txtLSX and clears txtMaPX, "3" does the reverse, and "4" opens both. Any other
        /// value, including "", changes nothing.
        /// </summary>
        private void txtdoi_tuong_gt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!FormInEditMode.IsEditMode) return;
            switch (txtdoi_tuong_gt.Text.Trim())
            {
                case "1":   // sp
                    {
                        //LSX
                        txtLSX.Text = "";
                        lblten_LSX.Text = "";
                        txtLSX.IsReadOnly = true;
                        txtLSX.IsTabStop = false;
                        // A box just made read-only may still hold keyboard focus. The deferred
                        // check moves focus to the next element once pending work is done, so the
                        // user is not left in a locked box. It is queued only when the box is
                        // enabled.
                        if (txtLSX.IsEnabled)  // tmp: fix lỗi
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                    {
                                        if (txtLSX.IsFocus)
                                        {
                                            TraversalRequest oTraversalRequest = new TraversalRequest(FocusNavigationDirection.Next);
                                            UIElement oUIElement = Keyboard.FocusedElement as UIElement;
                                            if (oUIElement != null)
                                            {
                                                oUIElement.MoveFocus(oTraversalRequest);
                                            }
                                        }
                                    }));

                        //BPHT
                        txtMaPX.Text = "";
                        lblTenPX.Text = "";
                        txtMaPX.IsReadOnly = true;
                        txtMaPX.IsTabStop = false;
                        if (txtMaPX.IsEnabled)  // tmp: fix lỗi
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    if (txtMaPX.IsFocus)
                                    {
                                        TraversalRequest oTraversalRequest = new TraversalRequest(FocusNavigationDirection.Next);
                                        UIElement oUIElement = Keyboard.FocusedElement as UIElement;
                                        if (oUIElement != null)
                                        {
                                            oUIElement.MoveFocus(oTraversalRequest);
                                        }
                                    }
                                }));
                    }
                    break;
                case "2":   //LSX
                    {
                        //LSX
                        txtLSX.IsReadOnly = false;
                        txtLSX.IsTabStop = true;
                        //BPHT
                        txtMaPX.Text = "";
                        lblTenPX.Text = "";
                        txtMaPX.IsReadOnly = true;
                        txtMaPX.IsTabStop = false;
                        if (txtMaPX.IsEnabled)  // tmp: fix lỗi
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    if (txtMaPX.IsFocus)
                                    {
                                        TraversalRequest oTraversalRequest = new TraversalRequest(FocusNavigationDirection.Next);
                                        UIElement oUIElement = Keyboard.FocusedElement as UIElement;
                                        if (oUIElement != null)
                                        {
                                            oUIElement.MoveFocus(oTraversalRequest);
                                        }
                                    }
                                }));
                    }
                    break;
                case "3":   //BPHT
                    {
                        //LSX
                        txtLSX.Text = "";
                        lblten_LSX.Text = "";
                        txtLSX.IsReadOnly = true;
                        txtLSX.IsTabStop = false;
                        if (txtLSX.IsEnabled)  // tmp: fix lỗi
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    if (txtLSX.IsFocus)
                                    {
                                        TraversalRequest oTraversalRequest = new TraversalRequest(FocusNavigationDirection.Next);
                                        UIElement oUIElement = Keyboard.FocusedElement as UIElement;
                                        if (oUIElement != null)
                                        {
                                            oUIElement.MoveFocus(oTraversalRequest);
                                        }
                                    }
                                }));
                        //BPHT
                        txtMaPX.IsReadOnly = false;
                        txtMaPX.IsTabStop = true;
                    }
                    break;
                case "4":   //LSX, BPHT
                    {
                        //LSX
                        txtLSX.IsReadOnly = false;
                        txtLSX.IsTabStop = true;
                        //BPHT
                        txtMaPX.IsReadOnly = false;
                        txtMaPX.IsTabStop = true;
                    }
                    break;
            }
        }
    }
}
