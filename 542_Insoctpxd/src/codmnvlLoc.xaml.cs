using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmErrorLib;
using SmVoucherLib;
using static JalroTra.Sys;

namespace Insoctpxd
{
    /// <summary>
    /// Picks a product's material norm (btnDM_Click): OK loads the norm lines of the workshop and
    /// product valid on the voucher date from [cosxlt-Dmdmvtct] (the table 294_COSXLTCODMNVL
    /// writes, sl_dm per product unit) into the voucher's lines, puts the product code on the
    /// voucher and the allow-change value (txt_xtdm) in tbl_AllowChange. isClose stays true when
    /// the window is closed without loading.
    /// </summary>
    public partial class codmnvlLoc : Form
    {
        /// <summary>Material code of the voucher's first line ("" when there is none).</summary>
        public string _CheckMaVT = "";
        /// <summary>Allow-change value the voucher had when the window was opened.</summary>
        public string _ChangeMat = "";
        /// <summary>Number of lines the voucher had when the window was opened.</summary>
        public int isNull = 0;
        public bool isClose = true;

        public codmnvlLoc()
        {
            InitializeComponent();
            this.Loaded += (s, e) =>
            {
                this.Title = LorlaNor.SysFunc.Cat_Dau(this.Title);
                txtMa_px.Focus();
            };
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FrmInsoctpxd frm = Application.Current.Windows.OfType<FrmInsoctpxd>().FirstOrDefault();
                if (frm == null) return;
                if (txtMa_sp.Text.Trim() == string.Empty)
                {
                    ExMessageBox.Show(8130, "Chưa nhập mã sản phẩm!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMa_sp.Focus();
                    return;
                }
                DataRowView ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                SqlCommand cmd = new SqlCommand(
                    "select a.ma_vt, a.sl_dm, b.ten_vt, b.ten_vt2, b.dvt, b.tk_vt" +
                    " from [cosxlt-Dmdmvtct] a left join dmvt b on a.ma_vt = b.ma_vt" +
                    " where a.ma_px = @ma_px and a.ma_sp = @ma_sp and a.ngay_hl1 <= @ngay_ct" +
                    " and (a.ngay_hl2 is null or a.ngay_hl2 >= @ngay_ct) order by a.ma_vt");
                cmd.Parameters.Add("@ma_px", SqlDbType.Char, 16).Value = txtMa_px.Text.Trim();
                cmd.Parameters.Add("@ma_sp", SqlDbType.Char, 16).Value = txtMa_sp.Text.Trim();
                cmd.Parameters.Add("@ngay_ct", SqlDbType.DateTime).Value = ph["ngay_ct"] == DBNull.Value ? (object)DateTime.Now.Date : ph["ngay_ct"];
                DataSet ds = DataProvider.FillCommand(StartupBase.SysObj, cmd);
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    ExMessageBox.Show(8135, "Không có định mức cho sản phẩm này!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // Lines already on the voucher are replaced by the norm lines.
                if (isNull > 0 && _CheckMaVT != string.Empty
                    && ExMessageBox.Show(8140, "Thay các dòng vật tư hiện có bằng định mức?", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;

                DataRowView[] olds = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray();
                foreach (DataRowView old in olds)
                    StartUpTrans.DsTrans.Tables[1].Rows.Remove(old.Row);
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                decimal sl_sp = frm.txtso_luongSP.nValue;
                int i = 1;
                foreach (DataRow dm in ds.Tables[0].Rows)
                {
                    DataRow dtbRow = StartUpTrans.DsTrans.Tables[1].NewRow();
                    dtbRow["stt_rec"] = ph["stt_rec"];
                    dtbRow["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, i++);
                    dtbRow["ma_ct"] = StartUpTrans.Ma_ct;
                    dtbRow["so_ct"] = ph["so_ct"];
                    dtbRow["ngay_ct"] = ph["ngay_ct"];
                    dtbRow["ma_vt"] = dm["ma_vt"];
                    dtbRow["ten_vt"] = dm["ten_vt"];
                    dtbRow["ten_vt2"] = dm["ten_vt2"];
                    dtbRow["dvt"] = dm["dvt"];
                    dtbRow["tk_vt"] = dm["tk_vt"];
                    dtbRow["ma_kho_i"] = frm.txtMa_kho.Text.Trim();
                    dtbRow["ma_nx_i"] = ph["ma_nx"];
                    dtbRow["sl_dm"] = dm["sl_dm"];
                    // Line quantity = sl_dm x product quantity, as txtso_luongSP_LostFocus.
                    decimal sl_dm = 0;
                    decimal.TryParse(dm["sl_dm"].ToString(), out sl_dm);
                    dtbRow["so_luong"] = LorlaNor.SysFunc.Round(sl_dm * sl_sp, Var.M_ROUND_SL);
                    dtbRow["gia_nt"] = 0;
                    dtbRow["tien_nt"] = 0;
                    dtbRow["gia"] = 0;
                    dtbRow["tien"] = 0;
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(dtbRow);
                }

                frm.txtMa_sp.Text = txtMa_sp.Text.Trim();
                frm.tbl_AllowChange.Text = txt_xtdm.Value == null || txt_xtdm.Value == DBNull.Value
                    ? _ChangeMat : txt_xtdm.Value.ToString().Trim();
                isClose = false;
                Close();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            isClose = true;
            Close();
        }

        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                isClose = true;
                Close();
            }
        }
    }
}
