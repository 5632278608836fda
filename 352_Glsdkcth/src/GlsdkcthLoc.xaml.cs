/*
 * Filter dialog that collects the years and account lists for a year-end carry-forward and
 * validates them before the caller continues. ShowDialog runs the base modal form and then returns
 * bIsOK. Only the OK handler sets bIsOK true, and it does so after every check passes, then hides
 * the form. On load, each account lookup box is initialised and its LostFocus handler is called
 * directly, so the name labels match any preset codes. The five LostFocus handlers share one
 * pattern: show the matched account's name, or clear the label when nothing matched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using DalnoLio;
using SmReport4;

using LorlaNor;

using Obj = DalnoLio.StartupBase;

namespace Glsdkcth
{
    public partial class GlsdkcthLoc : FormFilter
    {
        public GlsdkcthLoc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts false and is set true only in ConfirmGridView_OnOk, once all checks have passed.
        /// </summary>
        bool bIsOK = false;

        #region "Hàm"

        /// <summary>
        /// Hides the base ShowDialog with a bool version that ignores the base result and reports
        /// bIsOK instead.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bIsOK;
        }
        #endregion

        #region "Event Hander"

        /// <summary>
        /// Checks run in order and stop at the first failure, which leaves bIsOK false. date1 is
        /// the start of period 1 of txtYear2 and is compared with the lock date StartUp.M_NGAY_KS.
        /// date2 is the start of period 1 of txtYear and is compared with the start date derived
        /// from Sys.Var.M_NGAY_KY1.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DateTime date1 = NgayTC.StartOfPeriod((int)txtYear2.nValue,1);
            DateTime date2 = NgayTC.StartOfPeriod((int)txtYear.nValue, 1);
            if (date2 < NgayTC.GetStartDate(Sys.Var.M_NGAY_KY1))
            {
                ExMessageBox.Show(1705, "Năm kết chuyển phải lớn hơn hoặc bằng năm mở sổ!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                txtYear.SelectAll();

            }
            else
                if (date1 < StartUp.M_NGAY_KS)
                {
                    ExMessageBox.Show(4705, "Năm kết chuyển phải lớn hơn hoặc bằng năm khóa sổ!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtYear.Focus();
                    txtYear.SelectAll();
                }
                else
                {

                    // Each of the three account-list boxes must be non-blank after trimming, so
                    // whitespace alone counts as empty. A failure focuses that box and returns
                    // early.
                    if (txtDs_Tk_vay.Text.Trim() == "")
                    {
                        ExMessageBox.Show(4115, "Chưa nhập danh sách tk tiền vay!",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtDs_Tk_vay.SetFocus();
                        return;
                    }

                    if (txtDs_Tk_hdb.Text.Trim() == "")
                    {
                        ExMessageBox.Show(4215, "Chưa nhập danh sách tk công nợ đơn hàng bán!",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtDs_Tk_hdb.SetFocus();
                        return;
                    }

                    if (txtDs_Tk_hdm.Text.Trim() == "")
                    {
                        ExMessageBox.Show(4225, "Chưa nhập danh sách tk công nợ đơn hàng mua!",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtDs_Tk_hdm.SetFocus();
                        return;
                    }


                    // Reached only when every check passes; hiding the form ends the modal
                    // ShowDialog, which then returns true.
                    bIsOK = true;
                    Hide();
                }
        }

        /// <summary>
        /// Each box gets SearchInit first, then its handler is invoked with a null event argument,
        /// which the handlers never read, to fill the name label for the code the box already
        /// holds.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txttk_lai_nam_truoc.SearchInit();
            txttk_lai_nam_truoc_LostFocus(txttk_lai_nam_truoc, null);

            txttk_lai_nam_nay.SearchInit();
            txttk_lai_nam_nay_LostFocus(txttk_lai_nam_nay, null);

            txtDs_Tk_vay.SearchInit();
            txtDs_Tk_vay_LostFocus(txtDs_Tk_vay, null);

            txtDs_Tk_hdb.SearchInit();
            txtDs_Tk_hdb_LostFocus(txtDs_Tk_hdb, null);

            txtDs_Tk_hdm.SearchInit();
            txtDs_Tk_hdm_LostFocus(txtDs_Tk_hdm, null);

            txtYear.Focus();
        }
        #endregion

        /// <summary>
        /// A null RowResult means no account matched, so the name label is cleared. Otherwise the
        /// label shows column ten_tk when IsVie is true and ten_tk2 when it is false. If the column
        /// is missing or its value is null, the exception is only written to debug output and the
        /// label keeps its previous text.
        /// </summary>
        private void txtDs_Tk_vay_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = (AutoCompleteTextBox)sender;
            if (txt.RowResult == null)
            {
                txtTen_Ds_Tk_vay.Text = "";
            }
            else
            {
                try
                {
                    txtTen_Ds_Tk_vay.Text = txt.RowResult[IsVie ? "ten_tk" : "ten_tk2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Same pattern as txtDs_Tk_vay_LostFocus, filling txtTen_Ds_Tk_hdb.
        /// </summary>
        private void txtDs_Tk_hdb_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = (AutoCompleteTextBox)sender;
            if (txt.RowResult == null)
            {
                txtTen_Ds_Tk_hdb.Text = "";
            }
            else
            {
                try
                {
                    txtTen_Ds_Tk_hdb.Text = txt.RowResult[IsVie ? "ten_tk" : "ten_tk2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Same pattern as txtDs_Tk_vay_LostFocus, filling txtTen_Ds_Tk_hdm.
        /// </summary>
        private void txtDs_Tk_hdm_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = (AutoCompleteTextBox)sender;
            if (txt.RowResult == null)
            {
                txtTen_Ds_Tk_hdm.Text = "";
            }
            else
            {
                try
                {
                    txtTen_Ds_Tk_hdm.Text = txt.RowResult[IsVie ? "ten_tk" : "ten_tk2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Same pattern as txtDs_Tk_vay_LostFocus, filling txtTen_tk_lai_nam_truoc.
        /// </summary>
        private void txttk_lai_nam_truoc_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = (AutoCompleteTextBox)sender;
            if (txt.RowResult == null)
            {
                txtTen_tk_lai_nam_truoc.Text = "";
            }
            else
            {
                try
                {
                    txtTen_tk_lai_nam_truoc.Text = txt.RowResult[IsVie ? "ten_tk" : "ten_tk2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Same pattern as txtDs_Tk_vay_LostFocus, filling txtTen_tk_lai_nam_nay.
        /// </summary>
        private void txttk_lai_nam_nay_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = (AutoCompleteTextBox)sender;
            if (txt.RowResult == null)
            {
                txtTen_tk_lai_nam_nay.Text = "";
            }
            else
            {
                try
                {
                    txtTen_tk_lai_nam_nay.Text = txt.RowResult[IsVie ? "ten_tk" : "ten_tk2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Selects the whole number on focus, so typing replaces the year instead of inserting
        /// digits into it.
        /// </summary>
        private void txtYear_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = (NumericTextBox)sender;
            txt.SelectAll();
        }
    }
}
