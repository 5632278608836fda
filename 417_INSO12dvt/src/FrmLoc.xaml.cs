/*
 * Gathers filter choices for a report, checks them and passes them to StartUp to open the result
 * grid. Resolving a code in txtKho or txtVatTu fills its name label from the lookup's RowResult,
 * using the language column chosen by M_LAN. Resolving an item also rebuilds the cboDvt choices
 * held in tblDvt. On OK the inputs are checked in a fixed order. When all pass, a one-row tbInfo
 * table goes into StartUp.DataSourceReport, the form hides, and StartUp.CallGridVouchers receives
 * the filter text built by GetFilter.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace INSO1_2dvt
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        #region Properties
        /// <summary>
        /// Passed as-is to StartUp.CallGridVouchers each time OK succeeds.
        /// </summary>
        public bool isFirstLoad = true;

        /// <summary>
        /// Single-column list behind cboDvt; its DefaultView is the combo's ItemsSource, so row
        /// changes here show up in the combo's choices.
        /// </summary>
        DataTable tblDvt = new DataTable();
        /// <summary>
        /// Set when the start date changes and checked when that box loses focus, so TxtNgayMS is
        /// overwritten only after a real edit.
        /// </summary>
        bool isvaluechanged = false;
        #endregion

        #region Involved methods
        public FrmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            tblDvt.Columns.Add("dvt", typeof(string));
            cboDvt.ItemsSource = tblDvt.DefaultView;

        }

        /// <summary>
        /// Refills the cboDvt choices for the resolved item: "*", the item's dvt, and also dvt_hai
        /// when M_2DVT_CK is "1" and dvt_hai is not empty. It returns without touching the list
        /// when no item row is resolved.
        /// </summary>
        private void UpdateDvt()
        {
            if (this.txtVatTu.RowResult == null) return;
            tblDvt.Rows.Clear();
            (tblDvt.Rows).Add("*");
            (tblDvt.Rows).Add(this.txtVatTu.RowResult["dvt"].ToString());

            if (StartUp.M_2DVT_CK == "1")
            {
                String dvt2 = this.txtVatTu.RowResult["dvt_hai"].ToString();
                if (dvt2 != "")
                {
                    (tblDvt.Rows).Add(dvt2);
                    // Index 0 is the "*" row, so a two-choice item starts on "*".
                    cboDvt.SelectedIndex = 0;

                    this.cboDvt.IsReadOnly = false;
                    this.cboDvt.IsTabStop = true;
                }
            }
            tblDvt.AcceptChanges();
            // Fewer than three rows means no dvt_hai was added. For example, dvt "kg" with an
            // empty dvt_hai gives only "*" and "kg", so the combo is emptied and locked.
            if (StartUp.M_2DVT_CK != "1" || tblDvt.Rows.Count < 3)
            {
                this.cboDvt.Value = "";
                this.cboDvt.IsReadOnly = true;
                this.cboDvt.IsTabStop = false;
            }
        }

        #endregion

        #region Events

        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

            // TxtNgayMS starts out equal to the start date; later start-date edits copy it again
            // through the lost-focus handler below.
            this.TxtNgayMS.dValue = this.TxtStartDateTime.dValue;


            // A prefilled txtKho is resolved with SearchInit so RowResult is set before the name
            // is read; if nothing resolves, the label stays unchanged.
            if (!string.IsNullOrEmpty(this.txtKho.Text.Trim()))
            {
                this.txtKho.SearchInit();

                if (this.txtKho.RowResult != null)
                {
                    if (JalroTra.StartupBase.M_LAN.Equals("V"))
                    {
                        this.lblTenKho.Text = this.txtKho.RowResult["ten_kho"].ToString();
                    }
                    else
                    {
                        this.lblTenKho.Text = this.txtKho.RowResult["ten_kho2"].ToString();
                    }
                }
            }

            if (!string.IsNullOrEmpty(this.txtVatTu.Text.Trim()))
            {
                this.txtVatTu.SearchInit();

                // Reuses the lost-focus handler with null arguments to fill lblTenVT and rebuild
                // the dvt choices; that handler never reads its arguments.
                this.txtVatTu_PreviewLostFocus(null, null);
            }

            #region ControlFilter

            // Points the extra grid filter at the shared system object and the v_INSO1_2dvt view;
            // GetFilter later reads what it produces.
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = "v_INSO1_2dvt";

            #endregion ControlFilter
            this.TxtStartDateTime.Focus();

        }

        /// <summary>
        /// Builds a SQL condition that starts at "1=1", so each part can be appended with AND.
        /// Single quotes in typed values are doubled, so O'Hara becomes O''Hara inside the literal.
        /// </summary>
        public string GetFilter()
        {
            String filter = "1=1";
            if (!string.IsNullOrEmpty(this.txtKho.Text))
                filter += "  AND ma_kho LIKE '" + this.txtKho.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(this.txtVatTu.Text))
                filter += "  AND ma_vt = '" + this.txtVatTu.Text.Trim().Replace("'", "''") + "'";
            // Matches txtMaDVCS as a prefix: "A1" keeps rows whose ma_kho is empty, or whose
            // ma_kho belongs to a dmkho entry with ma_dvcs starting with "A1".
            if (!string.IsNullOrEmpty(this.txtMaDVCS.Text))
                filter += " and (ISNULL(ma_kho, '') = '' OR  ma_kho IN ( SELECT ma_kho FROM dmkho where ma_dvcs like  '" + this.txtMaDVCS.Text.Trim().Replace("'", "''") + "%'))";
            // _GenerateSQLString has to run first so arrStrFilter holds the current grid
            // conditions; only its first entry is used, and only when it is not empty.
            GridSearch._GenerateSQLString();

            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                    filter += " and " + GridSearch.arrStrFilter[0];
            }
            return filter;
        }
        #endregion

        #region Controls' Event
        /// <summary>
        /// Validates the inputs in order and stops at the first failure, which shows a numbered
        /// message and focuses that field. Report data is built and the grid opened only when every
        /// check passes. Any exception is passed to ErrorLog.CatchMessage.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {

            try
            {
                // Empty item text and a failed CheckLostFocus are handled alike; passing this
                // check is what lets the code below read txtVatTu.RowResult.
                if (string.IsNullOrEmpty(this.txtVatTu.Text.Trim()) || !this.txtVatTu.CheckLostFocus())
                {
                    JalroTra.ExMessageBox.Show(1975, JalroTra.StartupBase.SysObj,
                                "Chưa vào vật tư!", "",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtVatTu.IsFocus = true;
                }
                
                else if(!this.TxtStartDateTime.IsValueValid){
                    JalroTra.ExMessageBox.Show(1980, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if(!TxtEndDateTime.IsValueValid){
                    JalroTra.ExMessageBox.Show(1985, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if(TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null){
                    JalroTra.ExMessageBox.Show(1990, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if(this.TxtEndDateTime.Value == DBNull.Value ||
                    this.TxtEndDateTime.Value == null){
                    JalroTra.ExMessageBox.Show(1995, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }                
                else if((DateTime)this.TxtStartDateTime.Value > (DateTime)this.TxtEndDateTime.Value){
                    JalroTra.ExMessageBox.Show(2005, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }                
                else if (!this.TxtNgayLapThe.IsValueValid)
                {
                    JalroTra.ExMessageBox.Show(2010, JalroTra.StartupBase.SysObj, "Ngày lập thẻ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtNgayLapThe.Focus();
                }
                else if (!this.TxtNgayMS.IsValueValid)
                {
                    JalroTra.ExMessageBox.Show(2015, JalroTra.StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.TxtNgayMS.Focus();
                }


                else
                {
                    #region BaoCao
                    // Drops the tables from the previous run, so DataSourceReport holds only the
                    // new tbInfo.
                    StartUp.DataSourceReport.Tables.Clear();

                    // Carries one row of header values for the report. The columns are untyped,
                    // and their order must match the arguments of the Rows.Add call below.
                    DataTable dtaInfo = new DataTable("tbInfo");
                    dtaInfo.Columns.Add("StartDateTime");
                    dtaInfo.Columns.Add("EndDateTime");
                    dtaInfo.Columns.Add("ma_kho");
                    dtaInfo.Columns.Add("ten_kho");
                    dtaInfo.Columns.Add("ten_kho2");
                    dtaInfo.Columns.Add("ma_vt");
                    dtaInfo.Columns.Add("ten_vt");
                    dtaInfo.Columns.Add("ten_vt2");
                    dtaInfo.Columns.Add("ngay_lap_the");
                    dtaInfo.Columns.Add("to_so");
                    dtaInfo.Columns.Add("ngay_ms");
                    dtaInfo.Columns.Add("dvt");
                    dtaInfo.Columns.Add("tk_vt");

                    // The "*" choice or empty text keeps the item's main unit; any other display
                    // text replaces it.
                    string dvt = (txtVatTu.RowResult["dvt"]).ToString().Trim();
                    if(cboDvt.DisplayText != "*" && !string.IsNullOrEmpty(cboDvt.DisplayText))
                        dvt = cboDvt.DisplayText;
                    dtaInfo.Rows.Clear();
                    dtaInfo.Rows.Add(this.TxtStartDateTime.Text,
                        this.TxtEndDateTime.Text,
                        this.txtKho.Text.Trim(),
                        this.lblTenKho.Text.Trim(),
                        string.IsNullOrEmpty(this.txtKho.Text.Trim()) ? "" : this.txtKho.RowResult["ten_kho2"].ToString().Trim(),
                        this.txtVatTu.Text.Trim(),
                        this.lblTenVT.Text.Trim(),
                        this.txtVatTu.RowResult["ten_vt2"].ToString().Trim(),
                        this.TxtNgayLapThe.Text,
                        this.TxtToSo.Text,
                        this.TxtNgayMS.Text,
                        dvt,
                        this.txtVatTu.RowResult["tk_vt"].ToString().Trim());

                    StartUp.DataSourceReport.Tables.Add(dtaInfo);
                    #endregion

                    // The form is hidden, not closed, before the grid opens.
                    this.Hide();



                    String filter = GetFilter();
                    // Dvt_loc gets the raw combo text, "*" included, unlike the dvt value written
                    // into tbInfo.
                    StartUp.Dvt_loc = this.cboDvt.DisplayText.Trim();
                    StartUp.CallGridVouchers(
                        isFirstLoad,
                        this.txtKho.Text.Trim(), this.lblTenKho.Text.Trim(),
                        this.txtVatTu.Text.Trim(), this.lblTenVT.Text.Trim(),
                        this.TxtStartDateTime.Value, this.TxtEndDateTime.Value,
                        filter,
                        int.Parse(cbMauBaoCao2.Value.ToString()));

                }
            }
            catch(Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Fills lblTenKho from ten_kho when M_LAN is "V", otherwise from ten_kho2. The label is
        /// cleared when the text is empty or has no resolved row.
        /// </summary>
        private void txtKho_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.txtKho.Text.Trim()) && this.txtKho.RowResult != null)
            {
                if (JalroTra.StartupBase.M_LAN.Equals("V"))
                {
                    this.lblTenKho.Text = this.txtKho.RowResult["ten_kho"].ToString();
                }
                else
                {
                    this.lblTenKho.Text = this.txtKho.RowResult["ten_kho2"].ToString();
                }
            }
            else
                this.lblTenKho.Text = "";
        }

        /// <summary>
        /// Sets the item label the same way and then rebuilds the dvt choices. When the item is
        /// cleared, the combo is emptied and locked only if M_2DVT_CK is not "1"; otherwise its
        /// previous choices stay.
        /// </summary>
        private void txtVatTu_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.txtVatTu.Text.Trim()) && this.txtVatTu.RowResult != null)
            {
                if (JalroTra.StartupBase.M_LAN.Equals("V"))
                {
                    this.lblTenVT.Text = this.txtVatTu.RowResult["ten_vt"].ToString();
                }
                else
                {

                    this.lblTenVT.Text = this.txtVatTu.RowResult["ten_vt2"].ToString();
                }
                this.UpdateDvt();
            }
            else
            {
                this.lblTenVT.Text = "";
                if (StartUp.M_2DVT_CK != "1")
                {
                    this.cboDvt.Value = "";
                    this.cboDvt.IsReadOnly = true;
                    this.cboDvt.IsTabStop = false;
                }
            }
        }


        #endregion

        #region DB Events
        /// <summary>
        /// Copies the start date into TxtNgayMS only if a value change was flagged since the last
        /// focus loss, then clears the flag. Leaving the field without editing it therefore keeps a
        /// TxtNgayMS the user typed by hand.
        /// </summary>
        private void txtngay_ct1_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (isvaluechanged)
            {
                this.TxtNgayMS.dValue = this.TxtStartDateTime.dValue;
            }
            isvaluechanged = false;
        }
        private void txtngay_ct1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            isvaluechanged = true;
        }
        #endregion

    }
}
