/*
 * A dialog edits the single lock date held on the first row of StartUp.dt. On OK it writes the
 * date to the table, stores it in two system variables, runs the command's procedures through
 * CalSd11 and closes. Its button opens the per-document browse instead.
 */
using System;
using System.Windows;
using JalroTra;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LordeVik;

namespace SmNamKSKy
{
    /// <summary>
    /// Interaction logic for FrmNamKSKy.xaml
    /// </summary>
    public partial class FrmNamKSKy
    {
        public FrmNamKSKy()
        {
            InitializeComponent();
            TxtDateTime.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // An editor left at default(DateTime) counts as empty and gets the same message as
                // an invalid value.
                if (TxtDateTime.dValue != default(DateTime) && TxtDateTime.IsValueValid)
                {
                    var _dr_new = StartUp.dt.NewRow();
                    // The original row and a copy that differs only in ngay_ks are passed together
                    // to the update, along with the key column and the SqlNonUpdate column list.
                    _dr_new.ItemArray = StartUp.dt.Rows[0].ItemArray;
                    _dr_new["ngay_ks"] = TxtDateTime.dValue;
                    // Only a result of exactly 1 sets the variables, runs the procedures and
                    // closes the form. Any other result leaves the dialog open and shows no
                    // message.
                    if (ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, StartUp.dt.Rows[0], _dr_new, StartupBase.SysObj, StartUp.SqlNonUpdate) == 1)
                    {
                        StartupBase.SysObj.SetSysvar("M_NGAY_KS", TxtDateTime.dValue);
                        StartupBase.SysObj.SetSysvar2("M_NGAY_KS", TxtDateTime.dValue);
                        // CalSd11 reads StartUp.CommandInfo, which Run sets before this form is
                        // shown.
                        StartUp.CalSd11(TxtDateTime.dValue);
                        Close();
                    }
                }
                else
                {
                    ExMessageBox.Show(600, StartupBase.SysObj, "Ngày khóa số liệu không hợp lệ!",
                        "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            StartUp.Ks_theo_ct();
        }
    }
}
