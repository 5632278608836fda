/*
 * Filter dialog that collects a date range, a project code and a report template choice, checks
 * them and hands them to StartUp.CallGridVouchers. On OK the dialog is hidden rather than closed.
 * CallGridVouchers shows the result grid modally and then closes this form itself, which ends the
 * ShowDialog call in StartUp.Run. StartUp's hotkey handlers read the date boxes, project box and
 * template combo of this hidden instance while the grid is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using JalroTra;
using System.Data.SqlClient;
using SmErrorLib;
using LorlaNor;
using SmReport;

namespace Zcbcthlsnam
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {

        public FrmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            this.BindingSysObj = StartupBase.SysObj;
        }

        //----------------------------------------------FUNCTION----------------------------------------------

        //----------------------------------------------EVENTS----------------------------------------------
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            TxtStartDateTime.Focus();
            GridSearch.SysObj = StartupBase.SysObj;
            // The grid filter builds its conditions against this view name.
            GridSearch.tableList = "v_COBCTDTT2";
        }
        protected override bool IsEnterToPassObject(object sender)
        {
            // Combo editors always return true for Enter; other controls fall back to the base
            // rule.
            if (sender is XamComboEditor)
                return true;
            else
                return base.IsEnterToPassObject(sender);
        }
        //Ham Lay After_where tra ve chuoi la After_where
        public string GetFilter()
        {
            // Always starts with " and 1=1" so the result can follow an existing WHERE; with a
            // grid condition X it becomes " and 1=1 and X".
            string after_where = " and 1=1";
            // Must run before arrStrFilter is read, and only its first entry is used.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    after_where +=" and "+ GridSearch.arrStrFilter[0];
                }
            }
            return after_where;
        }
        //---------------------------------------------- Sự kiện trên GridCard ----------------------------------
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in order: start date, end date, then range. The first failure shows a
                // message, focuses that box and leaves the dialog open.
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(115, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(117, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                // Equal dates pass, and the casts are reached only after both values were
                // confirmed valid.
                if ((DateTime)TxtEndDateTime.Value < (DateTime)TxtStartDateTime.Value)
                {
                    ExMessageBox.Show(117, StartupBase.SysObj, "Từ ngày phải nhỏ hơn hoặc bằng đến ngày!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                string after_where = GetFilter();
                this.Hide();
                bool KindReport = true;
                // A template value of "1" makes KindReport false, which selects the *_nt column
                // specifications in CallGridVouchers; any other value keeps the standard ones.
                if (cbMauBaoCao2.Value.ToString().Equals("1")) KindReport = false;
                // The unit code is passed empty, and the call blocks until the result grid is
                // closed.
                StartUp.CallGridVouchers(true, TxtStartDateTime.Value, TxtEndDateTime.Value, txtMaDuAn.Text.Trim(), "", KindReport);
            }
            catch (Exception ex)
            {
                // Any exception, including a null template value, is logged here instead of
                // propagating.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        private void txtMaDuAn_LostFocus(object sender, RoutedEventArgs e)
        {
            // With no lookup row the name label is cleared; otherwise the name column follows the
            // language, ten_vv for V and ten_vv2 otherwise.
            if (txtMaDuAn.RowResult != null)
            {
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


    }
}
