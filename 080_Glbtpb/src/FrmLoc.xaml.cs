/*
 * Period-selection dialog for a year, a period and a unit code. Leaving a date field recomputes
 * the period's start and end dates into StartUp and shows them. OK validates the inputs and then
 * writes the unit, the copy flag and a one-row date table into StartUp. On later passes it also
 * reloads data. The dialog hides rather than closes, so the same instance can be shown again.
 */
using System;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using SmReport;

namespace Glbtpb;

/// <summary>
/// Interaction logic for FrmLoc.xaml
/// </summary>
public partial class FrmLoc : FormFilter
{
    /// <summary>
    /// Set true only when every check in OK passes.
    /// </summary>
    public bool IsOK = false;
    public bool isFirstLoad = true;

    public FrmLoc()
    {
        InitializeComponent();
    }

    private void FrmFrmLoc_Loaded(object sender, RoutedEventArgs e)
    {
        txtMDVCS.Text = StartupBase.SysObj.M_ma_dvcs;
        txtMDVCS.SearchInit();
        // Called directly with null event arguments so the unit name label is filled on open; the
        // handler never reads them.
        txtMDVCS_PreviewLostFocus(txtMDVCS, null);
        txtYear.Focus();
    }

    private void txtMDVCS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Without a matched row, the label keeps its previous text.
        if (txtMDVCS.RowResult is null)
            return;
        if (StartupBase.M_LAN == "V")
            lblTen_dvcs.Text = txtMDVCS.RowResult["ten_dvcs"].ToString();
        else
            lblTen_dvcs.Text = txtMDVCS.RowResult["ten_dvcs2"].ToString();
    }

    private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
    {
        var period = (int)txtPeriod.nValue;
        var year = (int)txtYear.nValue;
        // Checks run in the order year, period, unit. The first failure shows its message and
        // takes focus, so only one error is reported per click.
        if (year is < 1900 or > 2070)
        {
            ExMessageBox.Show(110, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            txtYear.Focus();
        }
        else if (period is < 1 or > 12)
        {
            ExMessageBox.Show(111, "Kỳ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            txtPeriod.Focus();
        }
        else if (!txtMDVCS.CheckLostFocus())
        {
            ExMessageBox.Show(302, "Chưa vào mã đơn vị cơ sở!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            txtMDVCS.SetFocus();
        }
        else
        {
            IsOK = true;
            StartUp.Ma_dvcs = txtMDVCS.Text.Trim();
            StartUp.IsCopy = chkCopy.IsChecked is true;
            StartUp.tbinfo.TableName = "tblInfo";
            // Clearing keeps the table at exactly one row of current dates.
            StartUp.tbinfo.Rows.Clear();
            // Columns are added only on first load, because DataTable rejects duplicate column
            // names.
            if (isFirstLoad)
            {
                StartUp.tbinfo.Columns.Add("ngay_ct1", typeof(DateTime));
                StartUp.tbinfo.Columns.Add("ngay_ct2", typeof(DateTime));
            }

            StartUp.tbinfo.Rows.Add(StartUp.Ngay_ct1, StartUp.Ngay_ct2);
            if (!isFirstLoad) StartUp.ReloadData();

            // Hiding keeps the instance and its state for reuse.
            Hide();
        }
    }

    private void txtGotFocus(object sender, RoutedEventArgs e)
    {
        (sender as XamMaskedEditor)!.SelectAll();
    }

    private void txt_LostFocus(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        DateChanged();
    }

    private void DateChanged()
    {
        var dt = DataContext as DataTable;
        var period = (int)txtPeriod.nValue;
        var year = (int)txtYear.nValue;
        // Uses the same bounds as OK. Out-of-range input leaves the StartUp values and the label
        // unchanged.
        if (period is > 0 and <= 12 && year >= 1900 && year <= 2070)
        {
            try
            {
                StartUp.Ngay_ct1 = NgayTC.StartOfPeriod(year, period);
                StartUp.Ngay_ct2 = NgayTC.EndOfPeriod(year, period);
            }
            catch (Exception)
            {
                // If EndOfPeriod throws, Ngay_ct1 has already been updated, but Nam, Ky and the
                // label have not.
                return;
            }

            StartUp.Nam = year;
            StartUp.Ky = period;
            // Keeps the first ten characters of each culture-formatted date-time, which is the
            // date part in a dd/MM/yyyy style culture.
            lblNgay_ct1.Text = $"{StartUp.Ngay_ct1.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10)} -> " +
                               $"{StartUp.Ngay_ct2.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10)}";
        }
    }
}
