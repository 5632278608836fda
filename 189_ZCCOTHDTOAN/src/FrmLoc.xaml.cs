/*
 * Filter dialog that collects the end date, project code, unit code, status and report layout,
 * then starts or refreshes the report browse through StartUp.CallGridVouchers. GetFilter turns the
 * status box and the grid-search conditions into a SQL WHERE fragment that always starts with "
 * 1=1", so each further condition can be joined with AND. The end date is also written into
 * StartUp.tbInfo as a single row for the printed report. isFirstLoad stays true until the browse
 * window asks to show this form again, and it decides whether the tbInfo column is added and
 * whether a new browse window is built.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LorlaNor;
using Microsoft.Win32;
using JalroTra;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Input;
using System.Data.SqlClient;
using SmReport;
using SmErrorLib;

namespace ZCCOTHDTOAN
{
    public partial class FrmLoc : SmReport.FormFilter
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            //Load ngôn ngữ cho form
            this.BindingSysObj = StartUp.SysObj;
        }

        #region Protected Methods
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_ct2.Focus();

            GridSearch.SysObj = StartUp.SysObj;
            GridSearch.tableList = "v_ct70"; //tableTemp of form filter detail
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor)
                return true;
            return base.IsEnterToPassObject(sender);
        }

        public string GetFilter()
        {
            string filter = " 1=1";
            if (!string.IsNullOrEmpty(txtTrang_thai.Text.Trim()))
            {
                int status;
                // A non-numeric status is ignored without any message: "2" adds " AND status = 2",
                // while "x" adds nothing.
                if (int.TryParse(txtTrang_thai.Text.Trim(), out status))
                    filter = filter + " AND status = " + status;
            }
            // _GenerateSQLString must run first so that arrStrFilter reflects the current grid
            // conditions, and only its first entry is used.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter = filter + " and " + GridSearch.arrStrFilter[0];
                }
            }
            return filter;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                //Khai bao ngay_ct2 gui qua bien lam dieu kien loc tren grid
                if (isFirstLoad)
                    StartUp.tbInfo.Columns.Add("ngay_ct2");
                // Clearing before adding keeps tbInfo at exactly one row when the dialog is
                // confirmed again.
                StartUp.tbInfo.Rows.Clear();

                StartUp.tbInfo.Rows.Add(new object[] { this.txtNgay_ct2.Text });

                string filter = GetFilter();

                // The dialog is hidden rather than closed so the browse window can show it again
                // later; on first load, CallGridVouchers then blocks until the browse window
                // closes.
                Hide();
                bool KindReport = true;
                //Kiem tra neu la mau 2 thi cho mau_bc = false
                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                    KindReport = false;
                StartUp.CallGridVouchers(isFirstLoad, txtNgay_ct2.Value, txtMaDuAn.Text.Trim(), txtMaDVCS.Text.Trim(), KindReport,filter);

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }


        }

        private void txtMaDuAn_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaDuAn.RowResult != null)
            {
                // Vietnamese shows ten_vv and any other language shows ten_vv2; an empty or
                // unmatched code blanks the label.
                if (StartupBase.M_LAN.Equals("V"))
                {
                    lblTenDuAn.Text = txtMaDuAn.RowResult["ten_vv"].ToString().Trim();
                }
                else
                {
                    lblTenDuAn.Text = txtMaDuAn.RowResult["ten_vv2"].ToString().Trim();
                }
            }
            else
                lblTenDuAn.Text = "";
        }
        #endregion


    }
}
