/*
 * A WPF filter dialog collects the parameters for a report: year, period (month), product code,
 * evaluation object type, production order, accounting department, unit code and layout. On OK it
 * checks them in a fixed order and stops at the first failure, showing a message and focusing the
 * offending box. It then hides itself, copies the values into static fields on StartUp and builds
 * a one-row "tbInfo" header table inside StartUp.DataSource. Finally it calls StartUp.QueryData.
 * While the user types, the lost-focus handler fills name labels in the session language and locks
 * or unlocks the order and department boxes to match the evaluation object type. This keeps the
 * inputs in line with what OK later requires.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmReport;
using SmErrorLib;
using System.Windows.Automation;
using System.Data;
using JalroTra;
using LorlaNor;

namespace COSXLSX.COTHE_GTSP
{
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Passed to StartUp.QueryData and checked before tbInfo is added. While it is false, the
        /// previous tbInfo table is removed first, because DataSet.Tables.Add throws on a duplicate
        /// table name.
        /// </summary>
        public bool isFirstLoad = true;
        /// <summary>
        /// Holds the M_LAN option read in Form_Loaded. The label-filling code below reads
        /// StartUp.M_LAN instead.
        /// </summary>
        private string M_LAN;
        #region Init
        /// <summary>
        /// BÁO CÁO 
        /// </summary>

        public FrmLoc()
        {
            // Any failure while building the form is shown as a message box rather than thrown, so
            // the form object is still created.
            try
            {
                DalnoLio.BindingErrorTraceListener.SetTrace();
                InitializeComponent();
                SysFunc.LoadIcon(this);
                BindingSysObj = COSXLSX.COTHE_GTSP.StartUp.SysObj;

                // Names the table list used by the search grid.
                GridSearch.tableList = "cosxlsx-cdspytcp";
                // Defaults the year box to the current year; the period box keeps its XAML
                // default.
                txtNam.Value = DateTime.Now.Date.Year;
                GridSearch.IsEnableSelectField = StartUp.CommandInfo["has_advfilter3"].ToString() == "1";//phân quyền chọn cột
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// SỰ KIỆN LOAD FORM
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Calls ToString on the option without a null check, so this line needs the option to
            // be present.
            M_LAN = COSXLSX.COTHE_GTSP.StartUp.SysObj.GetOption("M_LAN").ToString();
            GridSearch.SysObj = StartUp.SysObj;
            // This runs after the constructor, so once the form has loaded, field selection again
            // follows has_advfilter3.
            GridSearch.IsEnableSelectField = StartUp.CommandInfo["has_advfilter3"].ToString() == "1";//phân quyền chọn cột
            // Puts the caret in the year box, the first field checked on OK.
            txtNam.Focus();
        }
        /// <summary>
        /// Thực thi xong sẽ load lại filter
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
             /*thực thi lọc dữ liệu*/
            if (txtNam.Text.Trim() == "0")
            {
                // A year box showing "0" is treated as not entered. It is rejected before the
                // range check below.
                ExMessageBox.Show(1070, StartUp.SysObj, "Chưa vào năm báo cáo!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNam.Focus();
                return;
            }
            else if (string.IsNullOrWhiteSpace(Convert.ToString(txtNam.Value)) || Convert.ToInt16(txtNam.Value) < 1900 || Convert.ToInt16(txtNam.Value) > 2078)
            {
                // The accepted year range is 1900 to 2078 inclusive. For example, 1899 fails the
                // lower bound, the message is shown and the box is reset to the current year.
                ExMessageBox.Show(1075, StartUp.SysObj, "Năm báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNam.Text = DateTime.Now.Year.ToString();
                txtNam.Focus();
                return;
            }
            else if (Convert.ToInt16(txtKy.Value) < 1 || Convert.ToInt16(txtKy.Value) > 12)
            {
                // The period must be 1 to 12. A value of 13 shows this message and resets the box
                // to the current month.
                ExMessageBox.Show(1085, StartUp.SysObj, "Kỳ báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtKy.Text = DateTime.Now.Month.ToString();
                txtKy.Focus();
                return;
            }
            else if(string.IsNullOrEmpty(txtMaSP.Text))
            {
                // The product code is mandatory whatever the evaluation object type.
                ExMessageBox.Show(2065, StartUp.SysObj, "Chưa vào mã sản phẩm!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaSP.IsFocus = true;
                return;
            }

            // The evaluation object type decides which extra codes are required: "2" needs a
            // production order, "3" needs an accounting department and "4" needs both. "1" and any
            // other value need neither. This matches the boxes that the lost-focus handler unlocks
            // for each type.
            switch (txt_doi_tuong_gt.Text.Trim())
            {
                case "2":
                    if (txtLenhSX.Text.Trim() == "")
                    {
                        ExMessageBox.Show(2125, StartUp.SysObj, "Chưa nhập lệnh sản xuất!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtLenhSX.IsFocus = true;
                        return;
                    }
                    break;
                case "3":
                    if (txtma_bpht.Text.Trim() == "")
                    {
                        ExMessageBox.Show(2126, StartUp.SysObj, "Chưa nhập bộ phận hạch toán!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtma_bpht.IsFocus = true;
                        return;
                    }
                    break;
                case "4":
                    if (txtLenhSX.Text.Trim() == "")
                    {
                        ExMessageBox.Show(2125, StartUp.SysObj, "Chưa nhập lệnh sản xuất!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtLenhSX.IsFocus = true;
                        return;
                    }
                    if (txtma_bpht.Text.Trim() == "")
                    {
                        ExMessageBox.Show(2126, StartUp.SysObj, "Chưa nhập bộ phận hạch toán!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtma_bpht.IsFocus = true;
                        return;
                    }
                    break;
            }

            // The unit code is checked last, after the type-specific fields.
            if (string.IsNullOrEmpty(txtMa_dvcs.Text.Trim()))
            {
                ExMessageBox.Show(2066, StartUp.SysObj, "Chưa vào mã đơn vị cơ sở!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMa_dvcs.IsFocus = true;
                return;
            }
            try
            {
                // The report type is true unless the second template combo holds "1". The value is
                // passed to StartUp.QueryData.
                bool typeReport = true; //Dùng đồng bộ cho cả 2 trường hợp
                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                    typeReport = false;
                // The dialog is hidden before the query runs, so the report can take its place on
                // screen.
                this.Hide();
                StartUp.Year = txtNam.Value;
                StartUp.Month = txtKy.Value;
                // Stores the period in the system variable M_THANG2 as well as in StartUp.Month.
                COSXLSX.COTHE_GTSP.StartUp.SysObj.SetSysvar("M_THANG2", StartUp.Month);
                StartUp.So_lsx = txtLenhSX.Text;
                StartUp.Ma_sp= txtMaSP.Text;
                StartUp.Ma_bpht = txtma_bpht.Text;
                StartUp.Doi_tuong_gt = txt_doi_tuong_gt.Text;
                StartUp.Ma_dvcs = txtMa_dvcs.Text;
                StartUp.Kieu_xem = txt_kieu_trinh_bay.Text;

					 #region infoPrint
					  // Builds the header information for printing. Codes come from the inputs and
					  // names come from the lookup rows. Lookup-based columns stay DBNull when the
					  // user typed a code that the lookup did not resolve.
					  DataTable temps = new DataTable("tbInfo");
					  temps.Columns.Add("year");
					  temps.Columns.Add("month");
                 temps.Columns.Add("ma_sp");
                 temps.Columns.Add("ten_sp");
                 temps.Columns.Add("ten_sp2");
                 temps.Columns.Add("so_lsx");
                 // Typed as DateTime so the report can format the order date itself.
                 temps.Columns.Add("ngay_lkh", typeof(DateTime));
                 temps.Columns.Add("ma_bpht");
                 temps.Columns.Add("ten_bpht");
                 temps.Columns.Add("ten_bpht2");
                 temps.Columns.Add("sl_nk", typeof(decimal));

                 DataRow dr = temps.NewRow();
					  dr["year"] = StartUp.Year;
					  dr["month"] = StartUp.Month;
                 dr["ma_sp"] = StartUp.Ma_sp;
                 // RowResult is null when the product box has no matching lookup row, so the names
                 // are left empty.
                 if (txtMaSP.RowResult != null)
                 {
                     dr["ten_sp"] = txtMaSP.RowResult["ten_vt"];
                     dr["ten_sp2"] = txtMaSP.RowResult["ten_vt2"];
                 }
                 dr["so_lsx"] = StartUp.So_lsx;
                 // The order date comes from the production order lookup. With type "1" or "3" the
                 // order box is cleared, so this stays null.
                 if (txtLenhSX.RowResult != null)
                 {
                     dr["ngay_lkh"] = txtLenhSX.RowResult["ngay_lkh"];
                 }
                 dr["ma_bpht"] = StartUp.Ma_bpht;
                 if (txtma_bpht.RowResult != null)
                 {
                     dr["ten_bpht"] = txtma_bpht.RowResult["ten_bpht"];
                     dr["ten_bpht2"] = txtma_bpht.RowResult["ten_bpht2"];
                 }
					  temps.Rows.Add(dr);
                 // Replaces any tbInfo left from an earlier run, so the DataSet never holds two
                 // tables with the same name.
                 if (!isFirstLoad)
						  {
							  StartUp.DataSource.Tables.Remove("tbInfo");
						  }
						  StartUp.DataSource.Tables.Add(temps);
					  #endregion
					  // Runs only after every StartUp field and tbInfo are set, because QueryData
					  // reads them.
					  StartUp.QueryData(isFirstLoad, typeReport);//update fillter      
            
          }
          catch (Exception ex)
          {
              // Exceptions from building tbInfo or from the query are passed to the error logger
              // rather than rethrown.
              SmErrorLib.ErrorLog.CatchMessage(ex);
          }
			}
        

        /// <summary>
        /// One handler serves several lookup boxes and branches on the sender's control name. A
        /// name not listed here does nothing.
        /// </summary>
        private void AutoCompleteTexBox_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;
            switch (txt.Name)
            {
                // Leaving the product box copies the product's evaluation object type into
                // txt_doi_tuong_gt, or clears it if no product matched. It then re-runs this
                // handler for that box, so the type's label and the lock state of the order and
                // department boxes follow the product.
                case "txtMaSP":
                    if (txtMaSP.RowResult != null)
                    {
                        txt_doi_tuong_gt.Text = txtMaSP.RowResult["doi_tuong_gt"].ToString();

                        // A session language of "V" selects the ten_vt name column; any other
                        // language uses ten_vt2.
                        if (StartUp.M_LAN.Trim().ToUpper().Equals("V"))
                            lblTenSP.Text = txtMaSP.RowResult["ten_vt"].ToString();
                        else
                            lblTenSP.Text = txtMaSP.RowResult["ten_vt2"].ToString();
                    }
                    else txt_doi_tuong_gt.Text = "";
                    // Refreshes the type box's lookup so its RowResult reflects the text just
                    // written, before the recursive call reads it.
                    txt_doi_tuong_gt.SearchInit();
                    // The event args are not used by this handler, so passing null is enough for
                    // the recursive call.
                    AutoCompleteTexBox_PreviewLostFocus(txt_doi_tuong_gt, null);
                    break;
                // Shows the order's ngay_lkh date in dd-MM-yyyy form next to the order box, or
                // blank when no order row matched.
                case "txtLenhSX":
                    lblTenLenhSX.Text = "";
                    if (txt.RowResult != null)
                        lblTenLenhSX.Text = String.Format("{0:dd-MM-yyyy}", txt.RowResult["ngay_lkh"]);
                    break;

                // Fills the type name in the session language, then sets the order and department
                // boxes for the type. A type value not in the switch leaves both boxes as they
                // are.
                case "txt_doi_tuong_gt":
                    if (txt_doi_tuong_gt.RowResult != null)
                    {
                        if (StartUp.M_LAN.Trim().ToUpper().Equals("V"))
                            tblten_kieu_tap_hop_cp.Text = txt_doi_tuong_gt.RowResult["ten_dt_gt"].ToString();
                        else
                            tblten_kieu_tap_hop_cp.Text = txt_doi_tuong_gt.RowResult["ten_dt_gt2"].ToString();
                    }
                    else
                        tblten_kieu_tap_hop_cp.Text = "";
                    switch (txt_doi_tuong_gt.Text.Trim())
                    {
                        // Type "1" uses neither code, so both boxes are cleared, made read-only
                        // and taken out of the tab order.
                        case "1":
                            txtLenhSX.Text = "";
                            lblTenLenhSX.Text = "";
                            txtLenhSX.IsReadOnly = true;
                            txtLenhSX.IsTabStop = false;
                            // The focus move is queued at Background priority so that it runs
                            // after pending focus changes. If the now read-only order box still
                            // has focus, keyboard focus moves to the next element and the user
                            // cannot stay in a locked box.
                            this.Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Background,
                                    new Action(
                                      delegate()
                                      {
                                          if (txtLenhSX.IsFocus)
                                          {
                                              //Sets keyboard focus on the UI element that has focus in the local scope.
                                              FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;
                                              TraversalRequest request = new TraversalRequest(focusDirection);
                                              UIElement elementWithFocusInScope = Keyboard.FocusedElement as UIElement;
                                              if (elementWithFocusInScope != null)
                                              {
                                                  elementWithFocusInScope.MoveFocus(request);
                                              }
                                          }
                                      }
                                ));

                            // The same clear, lock and skip steps are applied to the department
                            // box.
                            txtma_bpht.Text = "";
                            lbTenBPHT.Text = "";
                            txtma_bpht.IsReadOnly = true;
                            txtma_bpht.IsTabStop = false;
                            this.Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Background,
                                    new Action(
                                      delegate()
                                      {
                                          if (txtma_bpht.IsFocus)
                                          {
                                              //Sets keyboard focus on the UI element that has focus in the local scope.
                                              FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;
                                              TraversalRequest request = new TraversalRequest(focusDirection);
                                              UIElement elementWithFocusInScope = Keyboard.FocusedElement as UIElement;
                                              if (elementWithFocusInScope != null)
                                              {
                                                  elementWithFocusInScope.MoveFocus(request);
                                              }
                                          }
                                      }
                                ));
                            break;

                        // Type "2" needs only the production order. The order box is unlocked, and
                        // the department box is cleared and locked with the same deferred focus
                        // move.
                        case "2":
                            txtLenhSX.IsReadOnly = false;
                            txtLenhSX.IsTabStop = true;

                            txtma_bpht.Text = "";
                            lbTenBPHT.Text = "";
                            txtma_bpht.IsReadOnly = true;
                            txtma_bpht.IsTabStop = false;
                            this.Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Background,
                                    new Action(
                                      delegate()
                                      {
                                          if (txtma_bpht.IsFocus)
                                          {
                                              //Sets keyboard focus on the UI element that has focus in the local scope.
                                              FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;
                                              TraversalRequest request = new TraversalRequest(focusDirection);
                                              UIElement elementWithFocusInScope = Keyboard.FocusedElement as UIElement;
                                              if (elementWithFocusInScope != null)
                                              {
                                                  elementWithFocusInScope.MoveFocus(request);
                                              }
                                          }
                                      }
                                ));
                            break;

                        // Type "3" needs only the accounting department. The order box is cleared
                        // and locked, and the department box is unlocked.
                        case "3":
                            txtLenhSX.Text = "";
                            lblTenLenhSX.Text = "";
                            txtLenhSX.IsReadOnly = true;
                            txtLenhSX.IsTabStop = false;
                            this.Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Background,
                                    new Action(
                                      delegate()
                                      {
                                          if (txtLenhSX.IsFocus)
                                          {
                                              //Sets keyboard focus on the UI element that has focus in the local scope.
                                              FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;
                                              TraversalRequest request = new TraversalRequest(focusDirection);
                                              UIElement elementWithFocusInScope = Keyboard.FocusedElement as UIElement;
                                              if (elementWithFocusInScope != null)
                                              {
                                                  elementWithFocusInScope.MoveFocus(request);
                                              }
                                          }
                                      }
                                ));

                            txtma_bpht.IsReadOnly = false;
                            txtma_bpht.IsTabStop = true;
                            break;

                        // Type "4" needs both codes, so both boxes become editable and tabbable.
                        // Existing text is kept.
                        case "4":
                            txtLenhSX.IsReadOnly = false;
                            txtLenhSX.IsTabStop = true;

                            txtma_bpht.IsReadOnly = false;
                            txtma_bpht.IsTabStop = true;
                            break;
                    }  
                    break;

                // Shows the department name in the session language, or clears the label when no
                // department matched.
                case "txtma_bpht":
                    if (txtma_bpht.RowResult != null)
                    {
                        if (StartUp.M_LAN.Trim().ToUpper().Equals("V"))
                            lbTenBPHT.Text = txtma_bpht.RowResult["ten_bpht"].ToString();
                        else
                            lbTenBPHT.Text = txtma_bpht.RowResult["ten_bpht2"].ToString();
                    }
                    else lbTenBPHT.Text = "";
                    break;
            }
        }

        /// <summary>
        /// The DBNull test comes first so that Convert.ToInt16 never sees an empty value. An empty,
        /// zero or out-of-range period such as 0 or 13 becomes the current month.
        /// </summary>
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtKy.Value == DBNull.Value || txtKy.Value.ToString() == "0" ||
                Convert.ToInt16(txtKy.Value) < 1 || Convert.ToInt16(txtKy.Value) > 12)
            {
                txtKy.Text = DateTime.Now.Month.ToString();
            }
        }

        /// <summary>
        /// Mirrors the 1900 to 2078 rule on OK, but corrects the year when the box is left instead
        /// of waiting for OK.
        /// </summary>
        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNam.Value == DBNull.Value || txtNam.Value.ToString() == "0" ||
                Convert.ToInt32(txtNam.Value) < 1900 || Convert.ToInt32(txtNam.Value) > 2078)
            {
                txtNam.Text = DateTime.Now.Year.ToString();
            }
        }

        /// <summary>
        /// Selecting all text on entry lets typing replace the old period instead of appending to
        /// it.
        /// </summary>
        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtKy.SelectAll();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        /// <summary>
        /// An empty layout box falls back to "1", so StartUp.Kieu_xem is never blank when it comes
        /// from this box.
        /// </summary>
        private void txt_kieu_trinh_bay_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txt_kieu_trinh_bay.Text.Trim()))
            {
                txt_kieu_trinh_bay.Text = "1";
            }
        }

        private void txt_kieu_trinh_bay_GotFocus(object sender, RoutedEventArgs e)
        {
            txt_kieu_trinh_bay.SelectAll();
        }

    }
}
