/*
 * A WPF search dialog gathers voucher filter criteria and turns them into three SQL condition
 * strings. It passes them to the shared StartUp.TransFilterCmd and loads the matches into the
 * shared SmVoucherLib.StartUpTrans.DsTrans. Loaded seeds the fields from system variables, options
 * and DmctInfo. The OK handler validates the dates, saves them back, has GridSearch build its
 * extra conditions, runs the command and reports the count and totals. When rows exist, it shows a
 * browse window, replaces the shared tables' contents and calls StartUp.DataFilter on the chosen
 * record. The Get*FilterExpr methods read GridSearch.arrStrFilter, so _GenerateSQLString must run
 * before them.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SmErrorLib;
using SmReport;
using LordeVik;

namespace Apctpn9
{
    /// <summary>
    /// Interaction logic for frmSearchApctpn9.xaml
    /// </summary>
    public partial class FrmSearchApctpn9 : SmReport.FormFilter
    {

        /// <summary>
        /// Stores the system object both in the SysObj dependency property and in
        /// base.BindingSysObj, because GetPhFilterExpr reads field lengths through the base copy.
        /// GridSearch gets the filter id, table list and system object it needs to build its
        /// conditions.
        /// </summary>
        public FrmSearchApctpn9(SysLib.SysObject _SysObj, string _filterID, string _tableList)
        {
            InitializeComponent();
           
            this.SysObj = _SysObj; 
            base.BindingSysObj = _SysObj;
 
            GridSearch.filterID = _filterID;
            GridSearch.tableList = _tableList;
            GridSearch.SysObj = _SysObj;
        }

    

        #region Property
        /// <summary>
        /// Registered with a null default, so SysObj stays null until the constructor assigns it.
        /// </summary>
        public static readonly DependencyProperty SysObjProperty = DependencyProperty.Register("SysObj", typeof(SysLib.SysObject), typeof(FrmSearchApctpn9), new UIPropertyMetadata(null));

        public SysLib.SysObject SysObj
        {
            get { return (SysLib.SysObject)GetValue(SysObjProperty); }
            set { SetValue(SysObjProperty, value); }
        }
        #endregion

        #region Event
        private void FrmSearchApctpn9_Loaded(object sender, RoutedEventArgs e)
        {
            // SearchInit runs before RowResult is read below, so the name labels can reflect the
            // codes already in the boxes.
            txtMaDVCS.SearchInit();
            txttk.SearchInit();
            // When the M_LAN option equals "V" the name comes from ten_dvcs, otherwise from
            // ten_dvcs2. With no looked-up row the label is blank.
            lblTenDVCS.Text = txtMaDVCS.RowResult == null ? "" : JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaDVCS.RowResult["ten_dvcs"].ToString() : txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            tblten_tk.Text = txttk.RowResult == null ? "" : JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
            // The own-user flag defaults to the voucher setting m_loc_nsd, or to 0 when that
            // column is DBNull.
            txtloc_nsd.Value = SmVoucherLib.StartUpTrans.DmctInfo["m_loc_nsd"] == DBNull.Value ? 0 : SmVoucherLib.StartUpTrans.DmctInfo["m_loc_nsd"];
            txtSo_ct1.Focus();
            // The casts assume the sys vars M_ngay_ct1 and M_ngay_ct2 hold DateTime values. The OK
            // handler writes them back after a valid search.
            txtNgay_ct1.Value = (DateTime)SysObj.GetSysVar("M_ngay_ct1");
            txtNgay_ct2.Value = (DateTime)SysObj.GetSysVar("M_ngay_ct2");
            // "*" adds no debit/credit clause in GetCtFilterExpr, because only "1" and "2" do.
            txtghi_no_co.Text = "*";
        }

        #endregion

        #region Function   
        private String GetPhFilterExpr()
        {
            // The stored width of so_ct, used to pad the entered voucher numbers below.
            int sl_dodai = base.BindingSysObj.GetDatabaseFieldLength("so_ct");
            String strFilter = "1=1 ";

            if (!string.IsNullOrEmpty(txtNgay_ct1.Text))
            {
                strFilter = strFilter + " and ngay_ct >= " + ConvertDataToSql(txtNgay_ct1.Value, typeof(DateTime));
            }

            if (!string.IsNullOrEmpty(txtNgay_ct2.Text))
            {
                strFilter = strFilter + " and ngay_ct <= " + ConvertDataToSql(txtNgay_ct2.Value, typeof(DateTime));
            }
            if (!string.IsNullOrEmpty(txtSo_ct1.Text))
            {
                // Pads left with spaces to the field width so the string comparison lines up with
                // stored values. With width 12, "45" becomes ten spaces followed by "45". Single
                // quotes are doubled.
                strFilter = strFilter + " and so_ct >= '" + txtSo_ct1.Text.Trim().PadLeft(sl_dodai, ' ').Replace("'", "''") + "'";
            }

            if (!string.IsNullOrEmpty(txtSo_ct2.Text))
            {
                strFilter = strFilter + " and so_ct <= '" + txtSo_ct2.Text.Trim().PadLeft(sl_dodai, ' ').Replace("'", "''") + "'";
            }
            
            // When the flag is 1, only rows whose user_id matches the current M_User_Id are kept.
            if (Convert.ToInt16(txtloc_nsd.Value) == 1)
            {
                strFilter += " and [user_id] = " + SmVoucherLib.StartUpTrans.M_User_Id;
            }

            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                // A prefix match: entering "A" gives ma_dvcs LIKE 'A%'.
                strFilter = strFilter + " and ma_dvcs LIKE '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            }

            // Without View permission on the current menu, the search is limited to rows whose
            // user_id0 is the logged-in user's id.
            if (!LorlaNor.SysFunc.CheckPermission(SysObj, SmDefine.ActionTask.View, JalroTra.StartupBase.Menu_Id))
            {
                strFilter += " AND user_id0 = " + SysObj.UserInfo.Rows[0]["user_id"].ToString();
            }

            // The grid's first condition is appended as given. It is filled by _GenerateSQLString
            // in the OK handler.
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                strFilter = strFilter + " and " + GridSearch.arrStrFilter[0];
            }
           
            return strFilter;
        }
        private String GetCtFilterExpr()
        {
            String strFilter = "1=1 ";
           
            if (!string.IsNullOrEmpty(txttk.Text))
            {
                // Account prefix match: "331" becomes tk_i like '331%' after quoting by
                // ConvertDataToSql.
                strFilter = strFilter + " and tk_i like " + ConvertDataToSql(txttk.Text.Trim()+"%", typeof(string));
            }
            // "1" keeps lines with nonzero ps_no and "2" keeps lines with nonzero ps_co. Any other
            // text, including "*", adds nothing.
            if (txtghi_no_co.Text.Trim().Equals("1"))
            {
                strFilter += " and ps_no<>0 ";
            }
            else if (txtghi_no_co.Text.Trim().Equals("2"))
            {
                strFilter += " and ps_co<>0 ";
            }
            
            
            
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[1]))
            {
                strFilter = strFilter + " and " + GridSearch.arrStrFilter[1];
            }
          
            return strFilter;
        }
        private String GetCtgtFilterExpr()
        {
            String strFilter = "1=1 ";

            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[2]))
            {
                strFilter = strFilter + " and " + GridSearch.arrStrFilter[2];
            }

            return strFilter;
        }
        /// <summary>
        /// Renders a value as a quoted SQL literal, chosen by the full type name. Strings get their
        /// quotes doubled, DateTime becomes eight digits in year-month-day order, and anything else
        /// is quoted through its ToString form.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string strInsert = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    strInsert = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    strInsert = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    strInsert = string.Format("'{0}'", value);
                    break;
            }
            return strInsert;
        }
        #endregion

        #region Nghiệp vụ lọc dữ liệu

        /// <summary>
        /// The dialog's OK handler runs validation, the search, the browse window and the reload of
        /// the shared voucher tables.
        /// </summary>
        private void grdConfirm_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // If focus is still inside an autocomplete box, its parent control finishes its
                // lookup first. If that reports incomplete, OK does nothing.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(JalroTra.TextBoxAutoComplete)))
                {
                    JalroTra.AutoCompleteTextBox temp2 = (Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete).ParentControl;
                    bool Complete = temp2.CheckLostFocus();
                    if (!Complete) return;
                }

                if (CheckValid())
                {
                    // Saved only after validation, so the next Loaded shows the last accepted
                    // period.
                    SysObj.SetSysvar("M_ngay_ct1", txtNgay_ct1.dValue);
                    SysObj.SetSysvar("M_ngay_ct2", txtNgay_ct2.dValue);
                    bool b = false;
                    // Fills GridSearch.arrStrFilter, which the three Get*FilterExpr calls below
                    // read.
                    GridSearch._GenerateSQLString();
                    GridSearch.GrdSearch.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);
                    StartUp.TransFilterCmd.Parameters["@PhFilter"].Value = GetPhFilterExpr();
                    StartUp.TransFilterCmd.Parameters["@CtFilter"].Value = GetCtFilterExpr();
                    StartUp.TransFilterCmd.Parameters["@GtFilter"].Value = GetCtgtFilterExpr();
                    StartUp.TransFilterCmd.Parameters["@Sl_ct"].Value = 0;
                    // The result set is used as three tables: table 0 holds headers with t_tien
                    // and t_tien_nt, and tables 1 and 2 hold the related rows copied later.
                    System.Data.DataSet dtb = SmVoucherLib.DataProvider.FillCommand(JalroTra.StartupBase.SysObj, StartUp.TransFilterCmd);
                    int count = 0;

                    // Enumerable.Sum over decimal? skips nulls and returns 0 for no rows, so
                    // .Value is defined even when nothing matched. The display format comes from
                    // option M_IP_TIEN.
                    decimal t_ps = dtb.Tables[0].AsEnumerable().Select(p => p.Field<decimal?>("t_tien")).Sum().Value;
                    string s_ps = t_ps.ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                    
                    decimal t_ps_nt = dtb.Tables[0].AsEnumerable().Select(p => p.Field<decimal?>("t_tien_nt")).Sum().Value;
                    string s_ps_nt = t_ps_nt.ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());

                    count = dtb.Tables[0].Rows.Count;
                    if (count > 0)
                    {
                        b = true;
                        JalroTra.ExMessageBox.Show(885, JalroTra.StartupBase.SysObj, "Có [" + count + "] chứng từ. Tổng phát sinh  [" + s_ps_nt + "] / [" + s_ps + "]", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        // With no rows, b stays false, so the dialog stays open for new criteria.
                        JalroTra.ExMessageBox.Show(890, JalroTra.StartupBase.SysObj, "Không có chứng từ nào như vậy!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }


                    if (b)
                    {
                        // Opens a browse over the header and detail views, keyed by stt_rec, with
                        // totals on the two amount fields.
                        SmVoucherLib.FormView frmv = new SmVoucherLib.FormView(SysObj, dtb.Tables[0].DefaultView, dtb.Tables[1].DefaultView, StartUp.stringBrowse1, StartUp.stringBrowse2, "stt_rec");
                        frmv.ListFieldSum = "t_tien_nt;t_tien";
                        // The title appends the entered period, worded "Ky" when M_LAN is "V" and
                        // "Period" otherwise.
                        frmv.frmBrw.Title = StartUp.M_Tilte + (SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? ". Ky " + txtNgay_ct1.Text + " - " + txtNgay_ct2.Text : ". Period " + txtNgay_ct1.Text + " - " + txtNgay_ct2.Text);
                        SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(JalroTra.StartupBase.SysObj, frmv.frmBrw.oBrowseCt, SmVoucherLib.StartUpTrans.Ma_ct, 1);
                        frmv.frmBrw.LanguageID = "Apctpn9_5";
                        frmv.ShowDialog();

                        // Points the form at the first record of the shared tables before their
                        // contents are replaced.
                        StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());

                        int N = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count;
                        int N1 = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Count;
                        int N2 = SmVoucherLib.StartUpTrans.DsTrans.Tables[2].Rows.Count;

                        // Removes every header row except row 0, walking backwards so indexes stay
                        // valid. Tables 1 and 2 are emptied by removing index 0 once per original
                        // row.
                        for (int i = N - 1; i >= 1; i--)
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(i);
                        for (int i = 0; i < N1; i++)
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.RemoveAt(0);
                        for (int i = 0; i < N2; i++)
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[2].Rows.RemoveAt(0);

                        int n = 0;
                        n = dtb.Tables[0].Rows.Count;
                        // Copies by ItemArray, so the column order of each result table must match
                        // its shared table. With 3 result headers, shared table 0 ends with 4
                        // rows: the kept row 0, then the results at 1 to 3.
                        for (int i = 0; i < n; i++)
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Add(dtb.Tables[0].Rows[i].ItemArray);

                        n = dtb.Tables[1].Rows.Count;
                        for (int i = 0; i < n; i++)
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Add(dtb.Tables[1].Rows[i].ItemArray);

                        n = dtb.Tables[2].Rows.Count;
                        for (int i = 0; i < n; i++)
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[2].Rows.Add(dtb.Tables[2].Rows[i].ItemArray);


                        
                        if (dtb.Tables[0].Rows.Count > 0)
                        {
                            // Clamps the remembered position to the last result row, which sits
                            // after the kept row 0.
                            if (FrmApctpn9.iRow > dtb.Tables[0].Rows.Count) FrmApctpn9.iRow = dtb.Tables[0].Rows.Count;
                            StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[FrmApctpn9.iRow]["stt_rec"].ToString());
                        }
                        // If the user left a record selected in the browse, its index in the view
                        // plus one becomes iRow. The offset matches the kept row 0, and the form
                        // moves to that stt_rec.
                        if (frmv.DataGrid.ActiveRecord != null)
                        {
                            System.Data.DataView dvv = frmv.DataGrid.DataSource as DataView;
                            Infragistics.Windows.DataPresenter.DataRecord drr = frmv.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                            System.Data.DataRowView temdr = drr.DataItem as DataRowView;
                            string sttrec = temdr["stt_rec"].ToString();
                            int dtline = ((System.Collections.IList)dvv).IndexOf(temdr);
                            FrmApctpn9.iRow = dtline + 1;
                            StartUp.DataFilter(sttrec);
                        }
                        // Closes only on the path where results were found and shown.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is passed to ErrorLog.CatchMessage, and the dialog stays open.
                ErrorLog.CatchMessage(ex);
            }

        }

        #endregion
        #region Kiểm tra dữ liệu nhập liệu


        /// <summary>
        /// Runs the date checks in order. The first failure shows its message and focuses the
        /// field, and returnvalue=false skips every later check, so only one message appears.
        /// </summary>
        private bool CheckValid()
        {
            bool returnvalue = true;
            if (returnvalue)
            {
                if (txtNgay_ct1.Value == null || txtNgay_ct1.Value.ToString() == "")
                {
                    JalroTra.ExMessageBox.Show(895, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk); //Ngày lọc chứng từ không hợp lệ
                    txtNgay_ct1.Focus();
                    returnvalue = false;
                }
            }
            if (returnvalue && !txtNgay_ct1.IsValueValid)
            {
                JalroTra.ExMessageBox.Show(900, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); //Ngày lọc chứng từ không hợp lệ
                returnvalue = false;
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
            }


            if (returnvalue)
            {
                if (txtNgay_ct2.Value == null || txtNgay_ct2.Value.ToString() == "")
                {
                    JalroTra.ExMessageBox.Show(905, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk); //Ngày lọc chứng từ không hợp lệ
                    txtNgay_ct2.Focus();
                    returnvalue = false;
                }
            }
            if (returnvalue && !txtNgay_ct2.IsValueValid)
            {
                JalroTra.ExMessageBox.Show(910, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); //Ngày lọc chứng từ không hợp lệ
                returnvalue = false;
                txtNgay_ct2.Focus();
                txtNgay_ct2.SelectAll();
            }
            // Both dates are present and valid by this point. A start after the end is rejected
            // and focus returns to the start date.
            if (returnvalue && Convert.ToDateTime(txtNgay_ct1.Value) > Convert.ToDateTime(txtNgay_ct2.Value))
            {
                JalroTra.ExMessageBox.Show(915, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk); //Ngày lọc chứng từ không hợp lệ
                txtNgay_ct1.Focus();
                returnvalue = false;
            }
            return returnvalue;
        }

        
        #endregion

        /// <summary>
        /// A blank entry reverts to "*", meaning no debit/credit restriction.
        /// </summary>
        private void txtghi_no_co_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtghi_no_co.Text.Trim() == "") txtghi_no_co.Text = "*";
        }

        private void txtloc_nsd_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank entry becomes 1, which makes GetPhFilterExpr limit results to the current
            // user. This differs from the m_loc_nsd default used in Loaded.
            if (txtloc_nsd.Text.Trim() == "") txtloc_nsd.Value = 1 ;
        }

        private void txttk_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Clears the name first, so an unmatched account leaves the label empty.
            tblten_tk.Text = "";
            if (txttk.RowResult == null) return;
            if (SmVoucherLib.StartUpTrans.M_LAN.Equals("V"))
            {
                tblten_tk.Text = txttk.RowResult["ten_tk"].ToString();
            }
            else
            {
                tblten_tk.Text = txttk.RowResult["ten_tk2"].ToString();
            }
        }

        private void txtMaDVCS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Runs on the preview event, before focus actually leaves the box. The name column
            // follows M_LAN as in Loaded.
            lblTenDVCS.Text = "";
            if (txtMaDVCS.RowResult == null) return;
            if (SmVoucherLib.StartUpTrans.M_LAN.Equals("V"))
            {
                lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString();
            }
            else
            {
                lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            }
        }

        
    }
}
