/*
 * A filter dialog that collects a date range, prefixes for ma_vv and ma_dvcs, and extra conditions
 * from a search grid. On OK it validates the dates, builds the grid's SQL, hides itself and passes
 * the values to StartUp.CallReport. The form is hidden rather than closed, so its controls keep
 * their values. StartUp later reopens it and rereads them through GetStringAdvance and the date
 * controls. isFirstLoad decides whether CallReport opens a new browse window or reruns the query
 * into the existing one.
 */
using System;
using System.Data.SqlClient;

using SysLib;
using JalroTra;

using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using SmReport;
using SmErrorLib;
using LorlaNor.SM.FormBrowse;
using LorlaNor;

namespace Covvlk1
{
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    public partial class FrmFilter : FormFilter
    {        
        /// <summary>
        /// StartUp sets this to false when the filter is reopened from the browse window, so a
        /// later OK reruns the query instead of building a second browse.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmFilter()
        {
            this.InitializeComponent();
            base.BindingSysObj = JalroTra.StartupBase.SysObj;
            base.DisplayLanguage = JalroTra.StartupBase.M_LAN;
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            /// Gan cac gia tri cho lan dau chay :
            
            /// Gan gia tri cho cac control. 
            GridSearch.SysObj = JalroTra.StartupBase.SysObj; 
            // GridSearch builds its conditions against the table list held by StartUp.
            GridSearch.tableList = StartUp.TableList;  
                              
            txtngay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // This fills GridSearch.arrStrFilter, which GetStringAdvance reads when it builds
                // the condition.
                GridSearch._GenerateSQLString();
                GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                // Hidden, not closed: on first load CallReport closes the form only after the
                // browse window is dismissed.
                this.Hide();
                StartUp.CallReport(isFirstLoad, 
                                    txtngay_ct1.Value, 
                                    txtngay_ct2.Value, 
                                    GetStringAdvance());
            }
        }

        /// <summary>
        /// Builds a WHERE condition that starts with "1=1", so every optional part can be appended
        /// with AND. Each text box adds a prefix match with its single quotes doubled; for example,
        /// a ma_vv of A'B gives "1=1 AND ma_vv like 'A''B%'". The grid condition is appended as it
        /// stands.
        /// </summary>
        public String GetStringAdvance()
        {
            int len_so_ct = BindingSysObj.GetDatabaseFieldLength("so_ct");

            String advance = "1=1";

            if (!String.IsNullOrEmpty(txtMa_vv.Text)) advance = advance + " AND ma_vv like '" + txtMa_vv.Text.Replace("'", "''") + "%'";
            if (!String.IsNullOrEmpty(txtMaDVCS.Text)) advance = advance + " and ma_dvcs like '" + txtMaDVCS.Text.Replace("'", "''") + "%'";

            if (!String.IsNullOrEmpty(GridSearch.arrStrFilter[0])) advance = advance + " AND " + GridSearch.arrStrFilter[0];

            return advance;
        }


        /// <summary>
        /// The checks run in order, and each one is guarded by okValid, so only the first failure
        /// shows a message and moves focus. Each check passes its own message id to ExMessageBox.
        /// </summary>
        private bool CheckValid()
        {
            bool okValid = true;
            if (okValid && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(4180, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                okValid = false;
                txtngay_ct1.Focus();
            }
            if (okValid && !(txtngay_ct1.IsValueValid))
            {
                ExMessageBox.Show(4185, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                okValid = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            if (okValid && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(4195, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                okValid = false;
                txtngay_ct2.Focus();
            }
            if (okValid && !(txtngay_ct2.IsValueValid))
            {
                ExMessageBox.Show(4200, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                okValid = false;
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
            }
            // The casts rely on both dates having passed the checks above. Equal dates are
            // accepted, and only a start date later than the end date is rejected.
            if (okValid && ((DateTime)txtngay_ct1.Value) > ((DateTime)txtngay_ct2.Value))
            {
                ExMessageBox.Show(4205, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                okValid = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            return okValid;
        }

        private void txtMa_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            // With no matching row the name label is cleared. Otherwise it shows ten_vv when the
            // language is "V" and ten_vv2 for any other language.
            if (txtMa_vv.RowResult == null)
                tblTen_vv.Text = "";
            else
                tblTen_vv.Text = JalroTra.StartupBase.M_LAN == "V" ? txtMa_vv.RowResult["ten_vv"].ToString().Trim() : txtMa_vv.RowResult["ten_vv2"].ToString().Trim();
        }

        private void btnXem_tklk_Click(object sender, RoutedEventArgs e)
        {
            
            // Opens the linked-account list modally over the filter.
            DsTk dsTk = new DsTk();
            dsTk.ShowDialog();
        }
        
               
    }

}
