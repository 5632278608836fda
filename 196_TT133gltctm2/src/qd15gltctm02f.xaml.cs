using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


using SysLib;
using SmDefine;
using System.Data.SqlClient;

using System.Data;
using JalroTra;
using DsTk = GLSNKBH.DsTk;
using Frmkh = Gltk0.Frmkh;
namespace TT133gltctm2
{
    /// <summary>
    /// Interaction logic for qd15gltctm02f.xaml
    /// </summary>
    public partial class Qd15gltctm02F : JalroTra.Form
    {
        internal delegate bool ValidateCode(string ma_so);

        private ActionTask _mode;
        public ActionTask Mode { get => _mode; set => _mode = value; }

        internal ValidateCode CodeIsExisted;
        bool bResult = false;
        private string OldCode = "";
        private DataTable _reportTemplate = null;
        private DataTable _reportDataTemplate;
        public DataTable ReportDataTemplate { get => _reportDataTemplate; set => _reportDataTemplate = value; }
        public Qd15gltctm02F()
        {

            InitializeComponent();
        }
        private void FrmQd15gltctm02F_Loaded(object sender, RoutedEventArgs e)
        {
            DataRowView v = DataContext as DataRowView;
            // The code is trimmed in the row itself before OldCode is taken, so OldCode and the
            // saved value both hold the trimmed code.
            v["ma_so"] = v["ma_so"].ToString().Trim();//5.0.0.8
            OldCode = v["ma_so"].ToString();
            // Runs once on load so the enabled state matches the loaded kind. For kinds 3 and 4
            // this also nulls the account and detail columns in the bound row.
            Refresh();
            txtMa_so.Focus();
            btndstk.IsEnabled = !IsReadOnly;//5.0.1.0
            btndstkdu.IsEnabled = !IsReadOnly;//5.0.1.0
        }
        /// <summary>
        /// Checks run in order and stop at the first failure. The dialog closes, with bResult set,
        /// only when every check passes.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {

            // A true result blocks the save. The message treats this as an empty or duplicate
            // code.
            if (StartUp.IsExitsma_so(txtMa_so.Text.Trim()) == true)
            {
                ExMessageBox.Show(15002, StartUp.SysObj, "Mã số trống hoặc bị trùng, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Fields that do not apply to the chosen kind are cleared before the required checks
            // run, so stale values from another kind are not saved. Kind 4 keeps neither the
            // account list nor the formula and needs neither.
            if (!(txtKind.Text == "1" || txtKind.Text == "2" || txtKind.Text == "5"))
                txtTk.Text = "";
            if (!(txtKind.Text == "3"))
                txtCach_tinh.Text = "";
            // Kinds 1, 2 and 5 need an account list; kind 3 needs a formula.
            if ((txtKind.Text == "1" || txtKind.Text == "2" || txtKind.Text == "5") && txtTk.Text.Trim() == "")
            {
                ExMessageBox.Show(2215, StartUp.SysObj, "Chưa khai báo tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (txtKind.Text == "3" && txtCach_tinh.Text.Trim() == "")
            {
                ExMessageBox.Show(2220, StartUp.SysObj, "Chưa khai báo công thức!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Only an exact "0" drops the customer codes; any other text, including empty, keeps
            // them.
            if (txtChi_tiet.Text.Trim() == "0")
                txtma_kh.Text = "";
            bResult = true;
            Close();
        }
        /// <summary>
        /// Returns true only when OK passed validation. The base dialog result is ignored, so
        /// closing any other way returns false.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }
        /// <summary>
        /// Enter moves on from every CustomTextBox, so the single-digit option fields do not take
        /// it as input.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is CustomTextBox)
                return true;
            return base.IsEnterToPassObject(sender);
        }
        /// <summary>
        /// Comparisons use the raw text of the option boxes, so the box content must be exactly the
        /// digit. The DataRowView indexer throws if the row lacks any column named here.
        /// </summary>
        private void Refresh()
        {
            DataRowView dataRow = this.DataContext as System.Data.DataRowView;
            if (txtKind.Text.Trim() == "3" || txtKind.Text.Trim() == "4")
            {
                dataRow["no_co"] = DBNull.Value;
                dataRow["cach_sd"] = DBNull.Value;
                dataRow["dau_cuoi"] = DBNull.Value;
                dataRow["tang_giam"] = DBNull.Value;
                dataRow["lay_am"] = DBNull.Value;
                dataRow["tk"] = DBNull.Value;
                dataRow["tk_du"] = DBNull.Value;
                dataRow["tk_giam_tru"] = DBNull.Value;
                dataRow["chi_tiet"] = DBNull.Value;
                dataRow["hien_chi_tiet"] = DBNull.Value;
                dataRow["chi_tiet_tren_tong_tu"] = DBNull.Value;
                dataRow["chi_tiet_tren_tong_den"] = DBNull.Value;
                dataRow["cac_ben_lq"] = DBNull.Value;
            }
            //neu tinh so du theo no co
            txtno_co.IsEnabled = ((txtKind.Text == "1" || txtKind.Text == "2") || txtKind.Text == "5");
            //neu vua tai khoan du no/co vua tai khoan so du
            txtdau_cuoi.IsEnabled = (txtKind.Text == "1" && txtcach_sd.Text == "2") || txtKind.Text == "5";
            //neu chon kieu chi tieu la  So phat sinh theo tai khoan
            txtcach_sd.IsEnabled = (txtKind.Text == "1" || txtKind.Text == "5");
            // Negative values can be chosen only for account-based kinds 1, 2 and 5.
            txtkhong_am.IsEnabled = (txtKind.Text == "1" || txtKind.Text == "2" || txtKind.Text == "5");
            //chi cho nhap neu chon kieu chi tieu la  So phat sinh theo tai khoan va neu chon Cach tinh so du la So phat sinh theo tai khoan
            txthien_tang_giam.IsEnabled = (txtKind.Text == "1" && txtcach_sd.Text == "1") || txtKind.Text == "3";
            //chi cho nhap neu chon kieu chi tieu khong phai kieu tinh chi tieu ngoai bang
            txtChi_tiet.IsEnabled = (txtKind.Text == "1" || txtKind.Text == "2") || txtKind.Text=="5";//5.0.1.0
            //Chi cho nhap tk doi ung khi chi tiet theo doi tuong va kieu chi tieu la so du tren tai khoan
            txthien_chi_tiet.IsEnabled = (txtChi_tiet.Text != "0") && ((txtKind.Text == "1" || txtKind.Text == "2") || txtKind.Text == "5");
            //Chi cho nhap ma kh khi chi tiet theo doi tuong va kieu chi tieu la so du tren tai khoan
            txtma_kh.IsEnabled = (txtChi_tiet.Text != "0") && ((txtKind.Text == "1" || txtKind.Text == "2") || txtKind.Text == "5");
            //Chi cho nhap ten doi tuong khi chi tiet theo doi tuong va kieu chi tieu la so du tren tai khoan
            btnChonMa_kh.IsEnabled = (txtChi_tiet.Text != "0") && ((txtKind.Text == "1" || txtKind.Text == "2") || txtKind.Text == "5");
            //Chi cho nhap chi tiet theo so du nho nhat khi chi tiet theo doi tuong va kieu chi tieu la so du tren tai khoan
            Numericchi_tiet_tren_tong_tu.IsEnabled = (txtChi_tiet.Text != "0") && ((txtKind.Text == "1" || txtKind.Text == "2") || txtKind.Text == "5");
            //Chi cho nhap chi tiet theo so du lon nhat khi chi tiet theo doi tuong va kieu chi tieu la so du tren tai khoan
            Numericchi_tiet_tren_tong_den.IsEnabled = (txtChi_tiet.Text != "0") && ((txtKind.Text == "1" || txtKind.Text == "2") || txtKind.Text == "5");
            //Chi cho nhap tk giam tru khi kieu chi tieu la No tru co
            txtTkgiamtru.IsEnabled = (txtKind.Text == "2");
            txtChi_tiet.IsEnabled = (txtKind.Text == "1" || txtKind.Text == "2") || txtKind.Text == "5";
            //Chi cho nhap cach tinh khi kieu chi tieu la Chi tieu ngoai bang
            txtCach_tinh.IsEnabled = txtKind.Text == "3";



        }



        private void txtNgoai_Bang_TextChanged(object sender, TextChangedEventArgs e)
        {
            Refresh();
        }



        private void txtKind_TextChanged(object sender, TextChangedEventArgs e)
        {
            Refresh();
        }

        private void txtChi_tiet_TextChanged(object sender, TextChangedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// The picker starts from the current list. When it closes, the text is replaced with
        /// whatever strAccounts then holds.
        /// </summary>
        private void btndstk_Click(object sender, RoutedEventArgs e)
        {
            DsTk oDsTk_no = new DsTk();
            oDsTk_no.strAccounts = txtTk.Text.Trim();
            oDsTk_no.Closed += (s, ss) =>
            {
                txtTk.Text = oDsTk_no.strAccounts;
            };
            oDsTk_no.ShowDialog();
        }

        private void btndstkdu_Click(object sender, RoutedEventArgs e)
        {
            DsTk oDsTk_no = new DsTk();
            oDsTk_no.strAccounts = txtTkdu.Text.Trim();

            oDsTk_no.Closed += (s, ss) =>
            {
                txtTkdu.Text = oDsTk_no.strAccounts;
            };
            oDsTk_no.ShowDialog();
        }

        private void txtTkdu_LostFocus(object sender, RoutedEventArgs e)
        {

        }





        private void txtTkgiamtru_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void Numericchi_tiet_tren_tong_tu_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void btnChonMa_kh_Click(object sender, RoutedEventArgs e)
        {
            Chonkh();
        }
        /// <summary>
        /// Loads every customer and pre-ticks the codes already in the comma list. On OK the ticked
        /// codes are written back in ma_kh order, so "K2,K1" with both ticked becomes "K1,K2".
        /// Codes not found in dmkh are dropped.
        /// </summary>
        private void Chonkh()
        {
            #region Load khách hàng

            string sql = "SELECT CAST(0 as BIT) as tag, ma_kh, ten_kh, ten_kh2 FROM dmkh ORDER BY ma_kh";
            DataSet data = StartUp.SysObj.ExcuteReader(new SqlCommand(sql));
            // With no data the picker is not shown and the field is left unchanged.
            if (data == null || data.Tables.Count == 0)
                return;

            #endregion
            string[] oldMa = txtma_kh.Text.Split(new char[] { ',' });
            //Nếu Ma kh có thì select check != true cho distinct
            foreach (DataRow row in data.Tables[0].Rows)
                row["tag"] = oldMa.Any(x => x == row["ma_kh"].ToString().Trim());

            Frmkh frmkh = new Frmkh();
            frmkh.GrdCt.DataSource = data.Tables[0].DefaultView;
            //5.0.1.0:
            if(StartUp.M_LAN!="V")
                frmkh.Title = "Customer list";
            if (frmkh.ShowDialog() == true)
            {
                //5.0.1.0
                DataRow[] rows = data.Tables[0].Select("tag = 1");

                txtma_kh.Text = string.Join(",", rows.Select(x => x["ma_kh"].ToString().Trim()).ToArray());

            }

        }

    }
}
