/*
 * Runs a dialog that adds, copies, edits or views one row, keyed by StartUp.m_nam and
 * StartUp.m_thang plus the ma_bpht, so_lsx, ma_sp and ma_ytcp codes, with the amount tien_dd shown
 * in txtTien. The constructor picks currRecord from the browse grid in StartUp.oBrowse.
 * Form_Loaded copies that row into the lookup boxes, fills their name labels and remembers the
 * row's old key in sttOld. The doi_tuong_gt value of the chosen ma_sp decides which of txtLSX and
 * txtMaPX can be edited and which must be filled. On OK the dialog validates, checks for
 * duplicates, saves through StartUp.Them_SuaSoDuYTCP with "M" or "S", and closes with IsCancel
 * false.
 */
#pragma warning disable 1591

using System;
using System.Windows;
using System.Windows.Input;

namespace COSXLSX.COYTCPSD0 {
    
    
    /// <summary>
    /// NewFrm
    /// </summary>
    public partial class NewFrm : JalroTra.Form {
        
        /// <summary>
        /// Resource object looked up in the constructor. EnableEditMode writes its IsEditMode, so
        /// that method relies on the constructor having run.
        /// </summary>
        private JalroTra.EditModeBindingObject FormInEditMode;
        
        /// <summary>
        /// currRecord Dependency Property
        /// </summary>
        public static readonly System.Windows.DependencyProperty currRecordProperty = System.Windows.DependencyProperty.Register("currRecord", typeof(Infragistics.Windows.DataPresenter.DataRecord), typeof(NewFrm), new System.Windows.UIPropertyMetadata(null));

        /// <summary>
        /// currRecord
        /// </summary>
        public Infragistics.Windows.DataPresenter.DataRecord currRecord {
            get {
                return ((Infragistics.Windows.DataPresenter.DataRecord)(this.GetValue(NewFrm.currRecordProperty)));
            }
            set {
                this.SetValue(NewFrm.currRecordProperty, value);
            }
        }

        /// <summary>
        /// status property
        /// </summary>
        public bool isok;
        
        /// <summary>
        /// Prefers StartUp.oBrowse.ActiveRecord when it exists and its Index is not -1. Otherwise
        /// it falls back to the first record of StartUp.oBrowse.frmBrw.oBrowse and also makes that
        /// record active there. With no records, currRecord stays null and Form_Loaded loads
        /// nothing.
        /// </summary>
        public NewFrm() {
            this.InitializeComponent();
            // FindResource throws when the key is not found, so the form's resources must declare
            // "IsInEditMode".
            this.FormInEditMode = ((JalroTra.EditModeBindingObject)(this.FindResource("IsInEditMode")));
            
            // Insert code required on object creation below this point.
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1) 
                currRecord = StartUp.oBrowse.ActiveRecord;
            else {
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0) {
                    // The as cast gives null when the first record is not a DataRecord, and that
                    // leaves currRecord null.
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
        }
        
        /// <summary>
        /// Key of the row as loaded: the year, the month and the four trimmed codes joined with no
        /// separator. For example, m_nam N, m_thang 3 and codes PX1, L01, SP1, Y1 give N +
        /// "3PX1L01SP1Y1". It stays empty in Add mode and is passed only to the Edit save.
        /// </summary>
        private string sttOld="";

        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Display formats for the two amount boxes come from the system options M_IP_TIEN and
            // M_IP_TIEN_NT.
            txtTien.Format = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() ?? "";
            txtTienNT.Format = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "";
            // Fields are filled for every mode except Add, and only from a real data row that
            // carries a data item, so Copy starts from the selected row's values.
            if (StartUp.currActionTask != SmDefine.ActionTask.Add && currRecord != null &&
                currRecord.DataItem != null && currRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
            {
                txtMaPX.Text = currRecord.Cells["ma_bpht"].Value.ToString().Trim();
                // SearchInit runs on the new text. The lost-focus handler is then called directly
                // to fill the label from RowResult; none of these handlers reads sender or e, so
                // passing nulls works.
                txtMaPX.SearchInit(); txtMaPX_PreviewLostFocus(null, null);
                txtLSX.Text = currRecord.Cells["so_lsx"].Value.ToString().Trim();
                txtLSX.SearchInit(); txtLSX_PreviewLostFocus(null, null);
                txtMaSP.Text = currRecord.Cells["ma_sp"].Value.ToString().Trim();
                txtMaSP.SearchInit(); txtMaSP_PreviewLostFocus(null, null);
                txtMaYTCP.Text = currRecord.Cells["ma_ytcp"].Value.ToString().Trim();
                txtMaYTCP.SearchInit(); txtMaYTCP_PreviewLostFocus(null, null);
                txtTien.Text = currRecord.Cells["tien_dd"].Value.ToString();
                
                // Built from the trimmed box texts after the lookups, in the same order of fields
                // that the Edit check compares one by one.
                sttOld = StartUp.m_nam.ToString() + StartUp.m_thang.ToString()+ txtMaPX.Text.Trim() + txtLSX.Text.Trim() + txtMaSP.Text.Trim()+txtMaYTCP.Text.Trim();
            }

            // Every mode except View starts as cancelled, so closing by any route other than a
            // completed OK counts as cancel.
            IsCancel = (StartUp.currActionTask != SmDefine.ActionTask.View);


            //Cài đặt TAB Focus
            try
            {
                // Add, Copy and Edit put focus on the product code. View instead queues a step at
                // Background priority that sets the confirm panel's ButtonType to 1 and focuses
                // its OK button, so the step runs after the pending loading work.
                switch (StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.Add:
                    case SmDefine.ActionTask.Copy:
                        txtMaSP.IsFocus = true;
                        break;
                    case SmDefine.ActionTask.Edit:
                        txtMaSP.IsFocus = true;
                        break;

                    case SmDefine.ActionTask.View:
                        Dispatcher.BeginInvoke(
                            (System.Action)(() => {
                                _confirmGridview.ButtonType = 1;
                                _confirmGridview.pnlButton.btnOk.Focus();
                            }),
                            System.Windows.Threading.DispatcherPriority.Background);
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // A failure while setting focus is only reported; the dialog stays loaded.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Selects the whole value when a numeric box gets focus, so typing replaces it. The
        /// handler expects to be attached only to NumericTextBox controls.
        /// </summary>
        private void NumericTextBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            JalroTra.NumericTextBox txtBox = sender as JalroTra.NumericTextBox;
            txtBox.SelectAll();
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// Order matters here: View closes at once; the other modes validate, then check for
        /// duplicates, then save, and only then close.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // View skips validation and the duplicate check. Closing with IsCancel false is
                // the confirmation the caller reads.
                if (StartUp.currActionTask == SmDefine.ActionTask.View)
                {
                    IsCancel = false;
                    this.Close();
                    return;
                }
                // KiemTraRangBuoc has already shown its message and moved focus, so OK simply
                // stops.
                if (!KiemTraRangBuoc())  return;
                // The duplicate check gets the current year and month from StartUp and the
                // untrimmed text of the four codes.
                bool dup = StartUp.CheckDuplicateRows(StartUp.m_nam.ToString(), StartUp.m_thang.ToString(), txtMaPX.Text, txtLSX.Text, txtMaSP.Text, txtMaYTCP.Text);
                int s;
                
                switch(StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.Edit:
                        // A duplicate is accepted in Edit when it is the row being edited. The
                        // message appears only if any of nam, thang, ma_bpht, so_lsx, ma_sp or
                        // ma_ytcp differs from the loaded row. For example, changing just the
                        // amount keeps every key equal, so the save goes ahead.
                        if (dup)
                        {
                            if (currRecord.Cells["nam"].Value.ToString().Trim() != StartUp.m_nam.ToString().Trim() || currRecord.Cells["thang"].Value.ToString().Trim() != StartUp.m_thang.ToString().Trim() || currRecord.Cells["ma_bpht"].Value.ToString().Trim() != txtMaPX.Text.Trim() || currRecord.Cells["so_lsx"].Value.ToString().Trim() != txtLSX.Text.Trim() || currRecord.Cells["ma_sp"].Value.ToString().Trim() != txtMaSP.Text.Trim() || currRecord.Cells["ma_ytcp"].Value.ToString().Trim() != txtMaYTCP.Text.Trim())
                            {
                                // The message is chosen by the product's doi_tuong_gt, 1 to 4. Any
                                // other value shows no message but still refocuses txtMaSP and
                                // returns.
                                switch (txtMaSP.RowResult["doi_tuong_gt"].ToString())
                                {
                                    case "1": JalroTra.ExMessageBox.Show(2116, JalroTra.StartupBase.SysObj, "Mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); break;
                                    case "2": JalroTra.ExMessageBox.Show(2115, JalroTra.StartupBase.SysObj, "Số lệnh sản xuất và mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); break;
                                    case "3": JalroTra.ExMessageBox.Show(2127, JalroTra.StartupBase.SysObj, "Mã bộ phận hạch toán và mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); break;
                                    case "4": JalroTra.ExMessageBox.Show(2128, JalroTra.StartupBase.SysObj, "Số lệnh sản xuất, mã bộ phận hạch toán và mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); break;
                                }
                                txtMaSP.IsFocus = true;
                                return;
                            }
                        }
                        // Edit passes "S" and the old key sttOld, and parses the boxes' text. Text
                        // that is not a valid decimal throws, and the catch below reports it.
                        s = StartUp.Them_SuaSoDuYTCP(txtMaPX.Text, txtLSX.Text, txtMaSP.Text, txtMaYTCP.Text, decimal.Parse(txtTien.Text), decimal.Parse(txtTienNT.Text), "S", sttOld);
                        break;

                    case SmDefine.ActionTask.Add:
                    case SmDefine.ActionTask.Copy:
                        if (dup)
                        {
                            switch (txtMaSP.RowResult["doi_tuong_gt"].ToString())
                            {
                                case "1": JalroTra.ExMessageBox.Show(2116, JalroTra.StartupBase.SysObj, "Mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); break;
                                case "2": JalroTra.ExMessageBox.Show(2115, JalroTra.StartupBase.SysObj, "Số lệnh sản xuất và mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); break;
                                case "3": JalroTra.ExMessageBox.Show(2127, JalroTra.StartupBase.SysObj, "Mã bộ phận hạch toán và mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); break;
                                case "4": JalroTra.ExMessageBox.Show(2128, JalroTra.StartupBase.SysObj, "Số lệnh sản xuất, mã bộ phận hạch toán và mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); break;

                            }
                            txtMaSP.IsFocus = true;
                            return;
                        }
                        // Add and Copy pass "M" with an empty old key and use the boxes' Value
                        // properties instead of their text.
                        s = StartUp.Them_SuaSoDuYTCP(txtMaPX.Text, txtLSX.Text, txtMaSP.Text, txtMaYTCP.Text, (decimal)txtTien.Value, (decimal)txtTienNT.Value, "M", "");                        
                        // Add and Copy close here only when the save returns a positive count;
                        // otherwise the dialog stays open and reports nothing as saved.
                        if(s > 0)
                        {
                            IsCancel = false;
                            this.Close();
                        }
                        else return;

                        break;
                }
                // This is reached by Edit whatever s was, and by Add and Copy only after a
                // positive count.
                // isok and IsCancel tell the caller the dialog finished with OK.
                isok = true;
                IsCancel = false;
                this.Close();
            }
            catch (System.Exception ex)
            {
                // Errors from the check or the save are shown. The dialog stays open, isok is not
                // set and IsCancel keeps its value.
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Closes without touching IsCancel, so the value set in Form_Loaded stands: true in every
        /// mode except View.
        /// </summary>
        private void _confirmGridview_OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        //Kiem tra rang buoc
        public bool KiemTraRangBuoc()
        {
            // Checks run in a fixed order and stop at the first gap, each showing a message and
            // focusing the empty box: ma_sp first, then the codes its doi_tuong_gt requires, then
            // ma_ytcp. This test is not trimmed, unlike the txtLSX and txtMaPX tests below.
            if (String.IsNullOrEmpty(txtMaSP.Text))
            {
                JalroTra.ExMessageBox.Show(2235, JalroTra.StartupBase.SysObj,
                    "Chưa nhập mã sản phẩm!",
                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaSP.IsFocus = true;
                return false;
            }
            // Reads txtMaSP.RowResult, so the product code must have resolved to a row. Value 1,
            // or any value outside 2 to 4, requires neither txtLSX nor txtMaPX. For example, value
            // 4 with so_lsx filled and ma_bpht blank fails the second test and focuses txtMaPX.
            switch(txtMaSP.RowResult["doi_tuong_gt"].ToString())
            {
                case "2":
                    if (txtLSX.Text.Trim() == "")
                    {
                        JalroTra.ExMessageBox.Show(2230, JalroTra.StartupBase.SysObj,
                        "Chưa nhập lệnh sản xuất!",
                        "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtLSX.IsFocus = true;
                        return false;
                    }
                    break;
                case "3":
                    if (txtMaPX.Text.Trim() == "")
                    {
                        JalroTra.ExMessageBox.Show(2231, JalroTra.StartupBase.SysObj,
                            "Chưa nhập bộ phận hạch toán!",
                            "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMaPX.IsFocus = true;
                        return false;
                    }
                    break;
                case "4":
                    if (txtLSX.Text.Trim() == "")
                    {
                        JalroTra.ExMessageBox.Show(2230, JalroTra.StartupBase.SysObj,
                        "Chưa nhập lệnh sản xuất!",
                        "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtLSX.IsFocus = true;
                        return false;
                    }
                    if (txtMaPX.Text.Trim() == "")
                    {
                        JalroTra.ExMessageBox.Show(2231, JalroTra.StartupBase.SysObj,
                            "Chưa nhập bộ phận hạch toán!",
                            "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMaPX.IsFocus = true;
                        return false;
                    }
                    break;
            }


            if (String.IsNullOrEmpty(txtMaYTCP.Text))
            {
                JalroTra.ExMessageBox.Show(2240, JalroTra.StartupBase.SysObj,
                    "Chưa nhập mã yếu tố chi phí!",
                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaYTCP.IsFocus = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills the product name from ten_vt when M_LAN is "V" and from ten_vt2 otherwise. It
        /// copies doi_tuong_gt into txtdoi_tuong_gt, showing DBNull as empty, and that box's
        /// value-changed handler then locks or opens txtLSX and txtMaPX.
        /// </summary>
        private void txtMaSP_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMaSP.RowResult == null)
            {
                lblTenSP.Text = "";
                txtdoi_tuong_gt.Text = "";
            }
            else
            {
                if (JalroTra.StartupBase.M_LAN == "V") lblTenSP.Text = txtMaSP.RowResult["ten_vt"].ToString();
                else lblTenSP.Text = txtMaSP.RowResult["ten_vt2"].ToString();
                txtdoi_tuong_gt.Text = (txtMaSP.RowResult["doi_tuong_gt"] == System.DBNull.Value)? "":txtMaSP.RowResult["doi_tuong_gt"].ToString();

            }
        }

        private void txtMaYTCP_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // With no matching row the label is cleared. Otherwise ten_ytcp or ten_ytcp2 is shown,
            // picked by M_LAN in the same way as the product name.
            if (txtMaYTCP.RowResult == null)
                lblTenYTCP.Text = "";
            else
            {
                if (JalroTra.StartupBase.M_LAN=="V") lblTenYTCP.Text = txtMaYTCP.RowResult["ten_ytcp"].ToString();
                else lblTenYTCP.Text = txtMaYTCP.RowResult["ten_ytcp2"].ToString();
            }
        }

        private void txtLSX_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtLSX.RowResult == null)
                lblTenLSX.Text = "";
            else
            {
                // This label shows the date from ngay_lkh in dd-MM-yyyy form rather than a name.
                lblTenLSX.Text = Convert.ToDateTime(txtLSX.RowResult["ngay_lkh"]).ToString("dd-MM-yyyy");
            }
        }

        private void txtMaPX_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMaPX.RowResult == null)
                lblTenPx.Text = "";
            else
            {
                // Picks ten_bpht for M_LAN "V" and ten_bpht2 for any other language code.
                if (JalroTra.StartupBase.M_LAN == "V") lblTenPx.Text = txtMaPX.RowResult["ten_bpht"].ToString();
                else lblTenPx.Text = txtMaPX.RowResult["ten_bpht2"].ToString();
            }
        }

        /// <summary>
        /// Opens only the boxes the product type needs: 1 locks both txtLSX and txtMaPX, 2 opens
        /// txtLSX only, 3 opens txtMaPX only, and 4 opens both. A locked box is cleared along with
        /// its label, made read-only and taken out of the tab order. Any other value changes
        /// nothing.
        /// </summary>
        private void txtdoi_tuong_gt_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {

            switch (txtdoi_tuong_gt.Text.Trim())
            {
                case "1": // Sản phẩm
                    txtLSX.Text = "";
                    lblTenLSX.Text = "";
                    txtLSX.IsReadOnly = true;
                    txtLSX.IsTabStop = false;
                    // If the box just locked still holds focus, focus moves on to the next
                    // element. Queueing at Background priority lets the focus changes already
                    // pending finish before the check.
                    Dispatcher.BeginInvoke(
                        (System.Action)(() => {
                            if (txtLSX.IsFocus)
                            {
                                var uie = Keyboard.FocusedElement as UIElement;
                                if (uie != null)
                                {
                                    uie.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                                }
                            }
                        }),
                        System.Windows.Threading.DispatcherPriority.Background);

                    txtMaPX.Text = "";
                    lblTenPx.Text = "";
                    txtMaPX.IsReadOnly = true;
                    txtMaPX.IsTabStop = false;
                    Dispatcher.BeginInvoke(
                        (System.Action)(() => {
                            if (txtMaPX.IsFocus)
                            {
                                var uie = Keyboard.FocusedElement as UIElement;
                                if (uie != null)
                                {
                                    uie.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                                }
                            }
                        }),
                        System.Windows.Threading.DispatcherPriority.Background);
                    break;
                // Opening txtLSX does not clear it, so a value loaded for Edit or Copy stays.
                case "2": // LSX
                    txtLSX.IsReadOnly = false;
                    txtLSX.IsTabStop = true;
                    
                    txtMaPX.Text = "";
                    lblTenPx.Text = "";
                    txtMaPX.IsReadOnly = true;
                    txtMaPX.IsTabStop = false;
                    Dispatcher.BeginInvoke(
                        (System.Action)(() => {
                            if (txtMaPX.IsFocus)
                            {
                                var uie = Keyboard.FocusedElement as UIElement;
                                if (uie != null)
                                {
                                    uie.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                                }
                            }
                        }),
                        System.Windows.Threading.DispatcherPriority.Background);
                    break;
                case "3": // PX
                    txtLSX.Text = "";
                    lblTenLSX.Text = "";
                    txtLSX.IsReadOnly = true;
                    txtLSX.IsTabStop = false;
                    Dispatcher.BeginInvoke(
                        (System.Action)(() => {
                            if (txtLSX.IsFocus)
                            {
                                var uie = Keyboard.FocusedElement as UIElement;
                                if (uie != null)
                                {
                                    uie.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                                }
                            }
                        }),
                        System.Windows.Threading.DispatcherPriority.Background);
                    txtMaPX.IsReadOnly = false;
                    txtMaPX.IsTabStop = true;
                    break;
                // Nothing is cleared, so values already in both boxes stay; KiemTraRangBuoc then
                // requires both.
                case "4": // LSX & PX
                    txtLSX.IsReadOnly = false;
                    txtLSX.IsTabStop = true;
                    txtMaPX.IsReadOnly = false;
                    txtMaPX.IsTabStop = true;
                    break;
            }
        }

    }
}

#pragma warning restore 1591
