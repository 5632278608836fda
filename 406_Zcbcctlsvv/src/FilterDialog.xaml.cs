/*
 * Modal filter dialog that checks a code and a date range before it accepts. The OK handler checks
 * the fields in a fixed order. Only when every check passes does it set bResult and hide the
 * window, which ends the modal call so the ShowDialog override can report the outcome. On load,
 * GridSearch gets the system object, filter id and table list. Leaving the code box copies the
 * name from the selected row.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using SysLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using JalroTra;

namespace Zcbcctlsvv;

public partial class FilterDialog : FormFilter
{
    public FilterDialog()
    {
        InitializeComponent();
        BindingSysObj = StartupBase.SysObj;
    }

    /// <summary>
    /// Stays false unless every check in the OK handler passes, so closing the window any other way
    /// makes ShowDialog return false.
    /// </summary>
    bool bResult = false;
    public string AdvanceFilter
    {
        get
        {
            // The filter SQL is rebuilt from GridSearch on every read, so the value follows the
            // grid's current state.
            GridSearch._GenerateSQLString();
            return GridSearch.arrStrFilter[0];
        }
    }

    private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
    {
        if (!txtMa_vv.CheckLostFocus())
        {
            ExMessageBox.Show(3246, StartupBase.SysObj, "Chưa vào mã dự án!", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
            txtMa_vv.IsFocus = true;
            return;
        }


        // A date fails when it is DBNull, null, flagged invalid or empty text, and both dates must
        // pass before the cast further down.
        if (txtNgay_ct1.Value is DBNull || txtNgay_ct1.Value == null || !(txtNgay_ct1.IsValueValid) || txtNgay_ct1.Value.ToString() == "")
        {
            ExMessageBox.Show(165, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
            txtNgay_ct1.Focus();
            return;
        }

        if (txtNgay_ct2.Value is DBNull || txtNgay_ct2.Value == null || !(txtNgay_ct2.IsValueValid) || txtNgay_ct2.Value.ToString() == "")
        {
            ExMessageBox.Show(170, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
            txtNgay_ct2.Focus();
            return;
        }

        // Only a start date later than the end date fails, so a range from one day to the same day
        // is accepted.
        if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
        {

            ExMessageBox.Show(180, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
            txtNgay_ct2.Focus();
            return;
        }
        bResult = true;
        Hide();
    }
    /// <summary>
    /// This hides the base method rather than overriding it, so a call made through a FormFilter
    /// reference does not get bResult back.
    /// </summary>
    public new bool ShowDialog()
    {
        base.ShowDialog();
        return bResult;
    }

    private void FrmZcbcctlsvvLoc_Loaded(object sender, RoutedEventArgs e)
    {
        GridSearch.SysObj = BindingSysObj;
        GridSearch.filterID = "Zcbcctlsvv";
        GridSearch.tableList = "ct00";
        txtNgay_ct1.Focus();
    }

    private void txtMa_vv_LostFocus(object sender, RoutedEventArgs e)
    {
        AutoCompleteTextBox txtxDaCa = sender as AutoCompleteTextBox;
        // With no selected row the name is cleared; otherwise language V reads ten_vv, any other
        // language reads ten_vv2, and an exception leaves the name as it was.
        if ((txtxDaCa.RowResult == null))
        {
            txtTen_vv.Text = "";
            return;
        }
        try
        {
            if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
            {
                txtTen_vv.Text = txtMa_vv.RowResult["ten_vv"].ToString();
            }
            else
            {
                txtTen_vv.Text = txtMa_vv.RowResult["ten_vv2"].ToString();

            }
        }
        catch (Exception Er)
        {
            return;
        }

    }
}
