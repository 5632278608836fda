/*
 * Collects filter values for downloading issued invoices and validates them. On confirmation it
 * opens a modal progress form that does the download, then runs a cleanup procedure for the same
 * date range. The status combo is fed from a copy of a shared status table with an added 'all'
 * row, and the user list comes from a stored procedure when the form loads. OK runs these steps in
 * order: validation, a trial check when the full feature flag is off, the modal download, then
 * cleanup.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmReport4;
using SmDefine;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SmTCT;

namespace SOImexInv
{
    /// <summary>
    /// Interaction logic for FrmLayDLTCT.xaml
    /// </summary>
    public partial class FrmLayDLTCT : FormFilter
    {
        /// <summary>
        /// Copy, so the extra row added in the constructor does not change the shared status table.
        /// </summary>
        private DataTable dt = StartUp.dmtthaihd.Copy();

        public FrmLayDLTCT()
        {
            InitializeComponent();

            // Adds an 'all' entry with stt 0 and an empty code. Sorting on stt puts it ahead of
            // rows with positive stt, so SelectedIndex 0 in Form_Loaded picks it.
            DataRow dr = dt.NewRow();
            dr["stt"] = 0;
            dr["ma_tthai"] = "";
            dr["ten_tthai"] = "Tất cả";
            dr["ten_tthai2"] = "All";
            dt.Rows.Add(dr);
            dt.DefaultView.Sort = "stt";
            cbTrang_thai_hd.ItemsSource = dt.DefaultView;
            cbTrang_thai_hd.DisplayMemberPath = IsVie ? "ten_tthai" : "ten_tthai2";
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cast throws when the end date is unset or not a DateTime, and the catch then
                // leaves it unchanged. A future end date is pulled back to today because
                // CheckValid rejects it.
                DateTime d = (DateTime)M_NGAY_CT2;
                if (d > DateTime.Today)
                    M_NGAY_CT2 = DateTime.Today.Date;
            }
            catch (Exception)
            {
                //do nothing
            }

            LoadNsd();
            cbTrang_thai_hd.SelectedIndex = 0;
            txtNgay_ct1.Focus();
        }
        private void LoadNsd()
        {
            DataTable dt = DalnoLio.Sql.ExcuteReader("EXEC SOImexInv_GetTkHddr").Tables[0];
            txtUser.ItemsSource = dt.DefaultView;
            txtUser.DisplayMemberPath = "ten_nsd";
            txtUser.ValuePath = "ten_nsd";
            // With no users nothing is selected, and CheckValid then stops on the empty user name.
            if (dt.Rows.Count == 0) return;
            DataRowView drv = dt.DefaultView[0];
            txtUser.SelectedItem = drv;
        }


        private void GetInvoice()
        {
            FrmWaiting f = new FrmWaiting();
            f.Ngay_ct1 = txtNgay_ct1.dValue;
            f.Ngay_ct2 = txtNgay_ct2.dValue;
            f.Ten_nsd = txtUser.Text.Trim();
            f.Mst_mua = txtMst_mua.Text.Trim(); 
            f.Mau_so = txtKh_mau_hd.Text.Trim();
            f.So_seri = txtSo_seri.Text.Trim();
            f.So_ct = txtSo_ct.Text.Trim();
            f.Trang_thai_hd = cbTrang_thai_hd.Value.ToString();
            f.Kiem_tra = cbKiem_tra.Value.ToString();
            // ShowDialog blocks until the progress form closes, so OnOk_Clicked resumes only after
            // the download finishes or is cancelled.
            f.ShowDialog();
        }

        private bool CheckValid()
        {
            if (txtUser.Text.Trim().Length == 0)
            {
                ExMessageBox.Show(102, "Chưa nhập tên đăng nhập!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return false;
            }

            DateTime ngayf = txtNgay_ct1.dValue;
            DateTime ngayt = txtNgay_ct2.dValue;
            // Counts whole days between the dates, truncated: 1 Jan to 1 Feb gives 31 and passes,
            // while 1 Jan to 2 Feb gives 32 and fails.
            int ngay = (int)((ngayt - ngayf).TotalDays);
            DateTime dnow = DateTime.Now.Date;

            if (ngayf > ngayt || ngayt > dnow || ngay > 31)
            {
                ExMessageBox.Show(103, "Ngày lọc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return false;
            }

            return true;
        }

        private void OnOk_Clicked(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            // The trial limit is checked only when the full feature flag is off.
            if (!DalnoLio.Sys.Env.UseHddr)
                if (!SmTCT.Hddv.CanGetInvoice(txtNgay_ct1.dValue, txtNgay_ct2.dValue))
                {
                    string msg = "Đây là chức năng dùng thử, chương trình chỉ cho phép lấy dữ liệu hóa đơn đầu ra trong 3 tháng. Số liệu cho dùng thử đã hết. Để tiếp tục sử dụng, cần liên hệ Nexvira để mua bổ sung chức năng này.";
                    if (!IsVie)
                        msg = "This is a trial function, you are only to get invoice data for 3 months. The trial version has expired, you need to contact Nexvira to purchase this additional function.";
                    StartUp.Show(msg, 440, 50);
                    return;
                }

            GetInvoice();
            // Runs after the modal download returns, including after a cancel, and uses the same
            // dates.
            CleanErrInv();
            DialogResult = true;
        }

        private void CleanErrInv()
        {
            SqlCommand sqlcm = new SqlCommand("EXEC SOImexInv_CleanErrInv @Ngay_ct1, @Ngay_ct2");
            sqlcm.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = txtNgay_ct1.dValue;
            sqlcm.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = txtNgay_ct2.dValue;
            DalnoLio.Sql.ExcuteNonQuery(sqlcm, true);
        }
    }
}
