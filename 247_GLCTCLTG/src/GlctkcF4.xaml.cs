/*
 * A period dialog for year, period, unit code and exchange rate, read from a DataTable set as
 * DataContext. The constructor's mode picks a full layout or a short one that hides the rate and
 * unit fields. Leaving the period field shows the period's date range and loads the stored rate
 * for Ma_nt, year and period. OK checks the period against the closing date according to Mode, and
 * ShowDialog reports whether OK closed the form.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;
using SmErrorLib;
namespace GLCTCLTG
{
    /// <summary>
    /// Interaction logic for GlctkcF4.xaml
    /// </summary>
    public partial class GlctkcF4 : Form
    {
        /// <summary>
        /// A resource object looked up from the form's resources; its Value receives the
        /// constructor mode for whatever in the form reads it.
        /// </summary>
        private CodeValueBindingObject IsNew;
        private bool bIsOK = false; //check if OK or Cancel was pressed

        public GlctkcF4(bool mode)
        {
            InitializeComponent();
            IsNew = (CodeValueBindingObject)this.FindResource("IsNew");
            IsNew.Value = mode;
            // With mode false the grid shrinks to two 25-pixel rows, the form gets 50 shorter, and
            // the rate and unit controls are collapsed.
            if (!mode)
            {
                grd.RowCount = 2;
                this.Height -= 50;
                foreach (System.Windows.Controls.RowDefinition row in ((System.Windows.Controls.Grid)grd).RowDefinitions)
                    row.Height = new GridLength(25);
                lblTG.Visibility = Visibility.Collapsed;
                txtty_gia.Visibility = Visibility.Collapsed;
                lblTyGia.Visibility = Visibility.Collapsed;
                lblDVCS.Visibility = Visibility.Collapsed;
                txtMa_dvcs.Visibility = Visibility.Collapsed;
                txtTen_dvcs.Visibility = Visibility.Collapsed;
            }
        }

        // this method is used as showDialog with return result  bIsOK
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bIsOK;
        }

        /// <summary>
        /// Picks the closing-date message and decides whether a closed period may still be
        /// confirmed; only Print may.
        /// </summary>
        internal Action Mode { get; set; }

        public string Ma_nt { get; set; }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The first row of the DataContext table must hold int columns nam and ky, or the
            // casts throw; a zero year returns silently, and a zero period shows a message.
            DataTable tb = this.DataContext as DataTable;
            int nam = (int)tb.Rows[0]["nam"];
            int ky = (int)tb.Rows[0]["ky"];
            if (nam == 0)
                return;
            if (ky == 0)
            {
                ExMessageBox.Show(210, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // If the unit code fails its check, the dialog stays open.
            if (!txtMa_dvcs.CheckLostFocus())
                return;
            try
            {
                DateTime dtStart = LorlaNor.NgayTC.StartOfPeriod(nam, ky);
                DateTime dtEnd = LorlaNor.NgayTC.EndOfPeriod(nam, ky);
                // Example: if the period starts before M_NGAY_DONG_SO, Post and Delete show their
                // message, and any mode other than Print refocuses the period and returns; Print
                // falls through and closes with OK.
                if (dtStart < StartUp.M_NGAY_DONG_SO)
                {
                    if (Mode == Action.Post)
                        ExMessageBox.Show(320, StartupBase.SysObj, "Số liệu đã được khoá sổ không thể tạo chênh lệch!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    if (Mode == Action.Delete)
                        ExMessageBox.Show(321, StartupBase.SysObj, "Số liệu đã được khoá sổ không thể xóa chênh lệch!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    if (Mode != Action.Print)
                    {
                        txtKy.Focus();
                        return;
                    }
                }
            }
            catch (Exception Ex)
            {
                ErrorLog.CatchMessage(Ex);
                return;
            }
            bIsOK = true;
            this.Close();
        }

        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The label is updated only for years 1900 to 2079 and periods 1 to 12;
                // non-numeric text makes Convert throw, which is logged below and skips the rate
                // lookup. Start and end use the same period, so the range covers one period.
                if (!string.IsNullOrEmpty(txtYear.Text) && !string.IsNullOrEmpty(txtKy.Text) && Convert.ToInt32(txtYear.Text.Trim()) >= 1900 && Convert.ToInt32(txtYear.Text.Trim()) <= 2079 && Convert.ToInt32(txtKy.Text.Trim()) >= 1 && Convert.ToInt32(txtKy.Text.Trim()) <= 12)
                {
                    int nam = (int)txtYear.nValue;
                    int ky_bd = (int)txtKy.nValue;
                    int ky_kt = ky_bd;
                    DateTime dtStart = LorlaNor.NgayTC.StartOfPeriod(nam, ky_bd);
                    DateTime dtEnd = LorlaNor.NgayTC.EndOfPeriod(nam, ky_kt);
                    lblTuDen.Text = dtStart.Date.ToShortDateString() + " -> " + dtEnd.ToShortDateString();
                }
                // The rate lookup runs even when the values were out of range and the label was
                // left as it was.
                SetExCharge();
            }
            catch (Exception Ex)
            {
                ErrorLog.CatchMessage(Ex);
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The rate display format comes from option M_IP_TY_GIA; a missing option gives an
            // empty format.
            string format = StartupBase.SysObj.GetOption("M_IP_TY_GIA")?.ToString() ?? "";
            txtty_gia.Format = format;
            // Called with null arguments to fill the date range and rate on opening; the handler
            // does not read them.
            txtKy_LostFocus(null, null);
            txtKy.Focus();
            txtMa_dvcs.SearchInit();
            if (txtMa_dvcs.RowResult != null)
            {
                // M_LAN "V" picks the ten_dvcs column, any other value picks ten_dvcs2.
                if (StartupBase.M_LAN == "V")
                    txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                else
                    txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            }
            SetExCharge();
        }

        private void SetExCharge()
        {
            // Parameterized lookup; when rows match, ty_gia from the first one fills the rate,
            // otherwise the rate field keeps its current value.
            SqlCommand cmd = new SqlCommand("SELECT * FROM dmtgntcl WHERE ma_nt = @ma_nt AND nam = @nam AND ky = @ky");
            cmd.Parameters.AddWithValue("@ma_nt", (object)Ma_nt ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@nam", (object)txtYear.nValue ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@ky", (object)txtKy.nValue ?? DBNull.Value);
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count > 0)
            {
                txtty_gia.Value = ds.Tables[0].Rows[0]["ty_gia"];
            }
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all text on focus lets typing replace the whole number.
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;
            // No selected row clears the name; errors while reading the name are ignored.
            if (txt.RowResult == null)
            {
                txtTen_dvcs.Text = "";
            }
            else
            {
                try
                {
                    if (txt.RowResult != null)
                    {
                        if (StartupBase.M_LAN == "V")
                            txtTen_dvcs.Text = txt.RowResult["ten_dvcs"].ToString();
                        else
                            txtTen_dvcs.Text = txt.RowResult["ten_dvcs2"].ToString();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
