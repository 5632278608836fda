/*
 * Filter window for the ZCARSO1NCC report, built on FormFilter, which gathers a date range, an
 * account, a customer, a txtma_vv code, a report type, cbMauBaoCao2 and txtma_dvcs, then passes
 * them to StartUp. On load it shows lookup names and enables txtma_dvcs only when
 * StartUp.GetCountDVCS() returns more than one. The OK handler runs its checks in a fixed order
 * and stops at the first failure. On success it stores the chosen names in static fields and
 * rebuilds the one-row tbInfo table in StartUp.DataSourceReport. It then hides the window and
 * calls StartUp.CallGridVouchers with the values and the GridSearch filter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.Editors;
using SmErrorLib;
using System.Data;
using Infragistics.Windows.DataPresenter;
using SmReport;


namespace ZCARSO1NCC
{
    public partial class FrmLoc : FormFilter
    {
        #region Variable

        /// <summary>
        /// Boolean dependency property that defaults to true; Form_Loaded sets it opposite to the
        /// tab-stop state of txtma_dvcs.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty =
            DependencyProperty.Register("ReadOnlyMaDVCS", typeof(bool), typeof(System.Windows.Window), new PropertyMetadata(true));
        public bool MaDVCS
        {
            get { return (bool)GetValue(MaDVCSProperty); }
            set { SetValue(MaDVCSProperty, value); }
        }
        /// <summary>
        /// While false, the OK handler removes the previous tbInfo table before adding a new one.
        /// The shown code never sets it.
        /// </summary>
        public bool isFirstLoad = true;
       
                
        /// <summary>
        /// Static, so the values are shared by every instance. A pair is overwritten only when its
        /// lookup returns a row; otherwise it keeps the values from an earlier OK.
        /// </summary>
        public static string ten_tk = "", ten_tk2 = "", ten_kh = "", ten_kh2 = "", ten_vv = "", ten_vv2 = "";
        
        private string M_LAN;

       

        #endregion

        #region Constructor

        public FrmLoc()
        {
            InitializeComponent();

            LorlaNor.SysFunc.LoadIcon(this);

            // Gives the FormFilter base the same shared system object that App passed to
            // InitClientRemoteObject.
            this.BindingSysObj = StartupBase.SysObj;

        }

        #endregion

        #region frmLoad.... Events

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
          
            M_LAN = (StartupBase.SysObj.GetOption("M_LAN")).ToString();
          
            // Called directly so the AllowEmty rules for txtCustomer and txtma_vv match the report
            // type already in txtKieu_bc before the user edits it.
            txtKieu_bc_LostFocus(null, null);
            // A prefilled account is looked up so its label shows a name. When StartupBase.M_LAN,
            // trimmed and uppercased, is "V", the ten_tk column is shown; otherwise ten_tk2.
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()))
            {
                txtAccount.SearchInit();
                if (txtAccount.RowResult != null)
                {
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    {
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                    }
                    else
                    {
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                    }
                }

            }
            // Same lookup for the customer, though M_LAN is only uppercased here, not trimmed.
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()))
            {
                txtCustomer.SearchInit();
                if (txtCustomer.RowResult != null)
                {
                    if (StartupBase.M_LAN.ToUpper().Equals("V"))
                    {
                        lblNameCustomer.Text = txtCustomer.RowResult["ten_kh"].ToString();
                    }
                    else
                    {
                        lblNameCustomer.Text = txtCustomer.RowResult["ten_kh2"].ToString();
                    }
                }
            }
            
            // GridSearch builds the extra WHERE clause over v_ZCARSO1NCC that GetFilter later
            // reads.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = ("v_ZCARSO1NCC");
            txtKieu_bc.Focus();
            // With more than one unit, MaDVCS turns false and txtma_dvcs joins the tab order. With
            // one or none, it is left out of the tab order.
            if (StartUp.GetCountDVCS() > 1)
            {
                MaDVCS = false;
                txtma_dvcs.IsTabStop = true;
            }
            else
            {
                MaDVCS = true;
                txtma_dvcs.IsTabStop = false;
            }
        }
        #endregion
        #region
        /// <summary>
        /// Refreshes the account name label. An empty box or a failed lookup clears the label.
        /// </summary>
        private void txtAccount_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()) && txtAccount.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                }
                else
                {
                    lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                }
            }
            else lblNameAccount.Text = "";
        }
        /// <summary>
        /// Refreshes the customer name label from ten_kh or ten_kh2, or clears it when the box is
        /// empty or no row was found.
        /// </summary>
        private void txtCustomer_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()) && txtCustomer.RowResult != null)
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                {
                    lblNameCustomer.Text = txtCustomer.RowResult["ten_kh"].ToString();
                }
                else
                {
                    lblNameCustomer.Text = txtCustomer.RowResult["ten_kh2"].ToString();
                }
            }
            else lblNameCustomer.Text = "";
        }

        

        /// <summary>
        /// Only the first failing check shows its numbered message and moves focus. Nothing is sent
        /// to StartUp until every check passes.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {

                 
                if (TxtStartDateTime.IsValueValid == false)
                {
                    ExMessageBox.Show(2050, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    TxtStartDateTime.Focus();
                }

                else if (TxtEndDateTime.IsValueValid == false)
                {
                    ExMessageBox.Show(2055, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    TxtEndDateTime.Focus();
                }
                else if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(2060, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    TxtStartDateTime.Focus();
                }
                    
                else if (TxtEndDateTime.Value == DBNull.Value || TxtEndDateTime.Value == null)
                {
                    ExMessageBox.Show(2065, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    TxtEndDateTime.Focus();
                }
                
                else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(2075, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                   
                    TxtEndDateTime.Focus();
                }
              
           
                
                else if (string.IsNullOrEmpty(txtAccount.Text.Trim()))
                {
                    JalroTra.ExMessageBox.Show(2080, StartupBase.SysObj, "Chưa vào tài khoản công nợ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtAccount.IsFocus = true;                    
                }
                else if (!txtAccount.CheckLostFocus())
                {
                    JalroTra.ExMessageBox.Show(2085, StartupBase.SysObj, "Tài khoản công nợ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtAccount.IsFocus = true;
                }          
                else if (txtKieu_bc.Text.Trim() == "1" && string.IsNullOrEmpty(txtma_vv.Text.Trim()))
                {
                    JalroTra.ExMessageBox.Show(3090, StartupBase.SysObj, "Chưa vào dự án!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtma_vv.IsFocus = true;
                }
                else if (txtKieu_bc.Text.Trim() == "1" && !txtma_vv.CheckLostFocus())
                {
                    JalroTra.ExMessageBox.Show(3095, StartupBase.SysObj, "Mã dự án không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtma_vv.IsFocus = true;
                }
                else if(txtKieu_bc.Text.Trim()=="2" && string.IsNullOrEmpty(txtCustomer.Text.Trim()))
                {
                    JalroTra.ExMessageBox.Show(2090, StartupBase.SysObj, "Chưa vào khách hàng!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtCustomer.IsFocus = true;
                }
                else if (txtKieu_bc.Text.Trim() == "2" && !txtCustomer.CheckLostFocus())
                {
                    JalroTra.ExMessageBox.Show(2095, StartupBase.SysObj, "Mã khách hàng không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtCustomer.IsFocus = true;
                }


                else
                {
                    // Lookups are re-run so the RowResult values used below match the final text
                    // in each box.
                    txtAccount.SearchInit();
                    txtCustomer.SearchInit();
                    txtma_vv.SearchInit();


                    if (txtCustomer.RowResult != null)
                    {
                        ten_kh = txtCustomer.RowResult["ten_kh"].ToString();
                        ten_kh2 = txtCustomer.RowResult["ten_kh2"].ToString();
                    }
                    if (txtAccount.RowResult != null)
                    {
                        ten_tk = txtAccount.RowResult["ten_tk"].ToString();
                        ten_tk2 = txtAccount.RowResult["ten_tk2"].ToString();
                    }
                    if (txtma_vv.RowResult != null)
                    {
                        ten_vv = txtma_vv.RowResult["ten_vv"].ToString();
                        ten_vv2 = txtma_vv.RowResult["ten_vv2"].ToString();
                    }


                    // Throws when txtKieu_bc is not an integer. The catch block below then logs
                    // the error, and the window stays open.
                    int kieuBc = int.Parse(txtKieu_bc.Text);

                    // A DataSet cannot hold two tables with the same name, so the old tbInfo table
                    // has to go before the Add below.
                    if (!isFirstLoad)
                        StartUp.DataSourceReport.Tables.Remove("tbInfo");

                    // One-row header table for the report. The columns are untyped, so the dates
                    // are stored as the editors' display text.
                    DataTable dt = new DataTable("tbInfo");

                    dt.Columns.Add("StartDateTime");
                    dt.Columns.Add("EndDateTime");
                    dt.Columns.Add("tk");
                    dt.Columns.Add("ten_tk");
                    dt.Columns.Add("ten_tk2");
                    dt.Columns.Add("ma_kh");
                    dt.Columns.Add("ten_kh");
                    dt.Columns.Add("ten_kh2");
                    dt.Columns.Add("ma_vv");
                    dt.Columns.Add("ten_vv");
                    dt.Columns.Add("ten_vv2");
                    dt.Columns.Add("Ma_nt0");

                    // Values are added by position and must stay in the same order as the twelve
                    // columns above. The last value is the M_MA_NT0 option.
                    dt.Rows.Add(TxtStartDateTime.Text, TxtEndDateTime.Text,
                                    txtAccount.Text.Trim(), ten_tk, ten_tk2, txtCustomer.Text.Trim(), ten_kh, ten_kh2,
                                    txtma_vv.Text.Trim(), ten_vv, ten_vv2, StartupBase.SysObj.GetOption("M_MA_NT0").ToString());


                    StartUp.DataSourceReport.Tables.Add(dt);
                    
                        // Convert.ToInt16 turns a null Value into 0. A non-numeric value throws
                        // and ends up in the catch block.
                        int MDThuc = Convert.ToInt16(cbMauBaoCao2.Value);
                   
                    // The window is hidden, not closed, before the report call, so the same
                    // instance and its field values stay in place.
                    Hide();
                    StartUp.CallGridVouchers(isFirstLoad, txtAccount.Text.Trim(),
                        txtCustomer.Text.Trim(),
                        txtma_vv.Text.Trim(), lblNameCustomer.Text.Trim(),
                        lblten_vv.Text.Trim(),
                        TxtStartDateTime.Value, TxtEndDateTime.Value,
                        kieuBc, MDThuc,
                       txtma_dvcs.Text.Trim(),
                        GetFilter());
                 

                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Builds the WHERE text from GridSearch. It starts from "1 = 1" so that an extra condition
        /// can always be appended with " and ".
        /// </summary>
        public string GetFilter()
        {
            // Must run first because it fills arrStrFilter. For example, if arrStrFilter[0] is
            // "ma_kh = 'A'", the result is "1 = 1 and ma_kh = 'A'". A null array or an empty first
            // entry gives just "1 = 1".
            GridSearch._GenerateSQLString();
            string whereStrFilter = "1 = 1";
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    whereStrFilter += " and " + GridSearch.arrStrFilter[0];
                }

            }


            return whereStrFilter;
        }     

        
        
        
       
       
     

        #endregion

      
        /// <summary>
        /// Shows ten_vv when StartupBase.M_LAN equals "V" as is, with no trim or case change, and
        /// ten_vv2 otherwise. With no lookup row the label is blanked.
        /// </summary>
        private void txtma_vv_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblten_vv.Text = (txtma_vv.RowResult == null ? "" : txtma_vv.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vv" : "ten_vv2"].ToString());
           
        }

        /// <summary>
        /// Type "1" lets txtCustomer be empty, and type "2" lets txtma_vv be empty. Any other text,
        /// including empty, makes both required at the control level.
        /// </summary>
        private void txtKieu_bc_LostFocus(object sender, RoutedEventArgs e)
        {
            txtCustomer.AllowEmty = txtKieu_bc.Text.Trim() == "1";
            txtma_vv.AllowEmty = txtKieu_bc.Text.Trim() == "2";
          }
                
    }
}
