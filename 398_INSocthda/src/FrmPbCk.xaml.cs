using System;
using System.Data;
using System.Linq;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmVoucherLib;

namespace INSocthda
{
    /// <summary>
    /// Spreads a discount amount (in the voucher's currency) over the lines of the current invoice,
    /// by amount (tien_nt2, kind 1) or by quantity (so_luong, kind 2), into ck_nt and ck (ck_nt
    /// times the header's ty_gia); the rounding rest goes to the last line. OK applies it, and the
    /// caller then recomputes the money and the discount totals.
    /// </summary>
    public partial class FrmPbCk : Form
    {
        public FrmPbCk()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtTien_nt.Text = FrmINSocthda.SumFunction(StartUpTrans.DsTrans.Tables[1], "ck_nt", 0).ToString();
            txtTien_nt.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            decimal tien_nt;
            if (!decimal.TryParse(txtTien_nt.Text.Trim(), out tien_nt) || tien_nt < 0)
            {
                txtTien_nt.Focus();
                return;
            }
            string column = txtKieu_pb.Text.Trim() == "2" ? "so_luong" : "tien_nt2";
            DataRowView ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal ty_gia = Sys.Data.ToDec(ph["ty_gia"]);
            if (ty_gia == 0) ty_gia = 1;

            DataRowView[] lines = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray();
            decimal total = lines.Sum(r => Sys.Data.ToDec(r[column]));
            if (lines.Length == 0 || total == 0)
            {
                txtKieu_pb.Focus();
                return;
            }
            decimal rest = tien_nt;
            for (int i = 0; i < lines.Length; i++)
            {
                decimal ck_nt = i == lines.Length - 1 ? rest
                    : SysFunc.Round(tien_nt * Sys.Data.ToDec(lines[i][column]) / total, StartUpTrans.M_ROUND_NT);
                rest -= ck_nt;
                lines[i]["ck_nt"] = ck_nt;
                lines[i]["ck"] = SysFunc.Round(ck_nt * ty_gia, StartUpTrans.M_ROUND);
            }
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
