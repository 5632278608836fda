/*
 * Shows a read-only summary of the current voucher. The header is the first row of the default
 * view of DsTrans.Tables[0], and the detail lines in Tables[1] are matched to it by stt_rec. The
 * detail lines are totalled by km_ck category in both the voucher currency (_nt) and the base
 * currency. A payable total is then derived from the header t_tt plus the promotion amount and
 * promotion tax. All work happens on load, and OK only closes the window.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using SmVoucherLib;
using LordeVik;

#endregion

namespace Socthda
{
    /// <summary>
    /// Interaction logic for FrmTotalInfo.xaml
    /// </summary>
    public partial class FrmTotalInfo
    {
        #region Constructor

        public FrmTotalInfo()
        {
            InitializeComponent();
            ConfirmGV.ButtonType = 1; // was ButtonType.OkOnly (one button)
        }


        #endregion

        private CodeValueBindingObject Voucher_Ma_nt0;


        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Ma_nt0 = (CodeValueBindingObject) SOCTHDATotalInfo.FindResource("Voucher_Ma_nt0");
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            // The resource's Value is true when the header's ma_nt equals StartUpTrans.M_ma_nt0,
            // and Text holds the code itself.
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            ConfirmGV.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            txtt_so_luong.Text = Func_SumSL(StartUpTrans.DsTrans.Tables[1], "so_luong", "km_ck = 0").ToString();
            // Promotion amount is the sum of tien_nt2 over detail lines with km_ck 1 through 4,
            // one Func_SumSL call per category.
            txtt_tien_km_nt.Text =
                (Func_SumSL(StartUpTrans.DsTrans.Tables[1], "tien_nt2", "km_ck = 1") +
                 Func_SumSL(StartUpTrans.DsTrans.Tables[1], "tien_nt2", "km_ck = 2") +
                 Func_SumSL(StartUpTrans.DsTrans.Tables[1], "tien_nt2", "km_ck = 3")+
                 Func_SumSL(StartUpTrans.DsTrans.Tables[1], "tien_nt2", "km_ck = 4")).ToString();
            txtt_tien_km.Text =
                (Func_SumSL(StartUpTrans.DsTrans.Tables[1], "tien2", "km_ck = 1") +
                 Func_SumSL(StartUpTrans.DsTrans.Tables[1], "tien2", "km_ck = 2") +
                 Func_SumSL(StartUpTrans.DsTrans.Tables[1], "tien2", "km_ck = 3") +
                 Func_SumSL(StartUpTrans.DsTrans.Tables[1], "tien2", "km_ck = 4")).ToString();
            // Only km_ck 3 and 4 contribute promotion tax, rounded to M_ROUND_NT digits (M_ROUND
            // for base currency below).
            txtt_thue_km_nt.Text = SysFunc.Round(Func_SumSL(StartUpTrans.DsTrans.Tables[1], "thue_nt", "km_ck IN (3,4)"), StartUpTrans.M_ROUND_NT).ToString();
            txtt_thue_km.Text = SysFunc.Round(Func_SumSL(StartUpTrans.DsTrans.Tables[1], "thue", "km_ck IN (3,4)"), StartUpTrans.M_ROUND).ToString();
            decimal t_tien_km_nt = 0;
            decimal t_tien_km = 0;
            // Totals are parsed back from the text boxes, so the displayed rounded values feed the
            // sum; unparsable text leaves 0.
            decimal.TryParse(txtt_tien_km_nt.Text, out t_tien_km_nt);
            decimal.TryParse(txtt_tien_km.Text, out t_tien_km);
            decimal t_t_tt_nt = 0;
            decimal t_t_tt = 0;
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"].ToString(), out t_t_tt_nt);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt"].ToString(), out t_t_tt);
            decimal t_thue_km_nt = 0;
            decimal t_thue_km = 0;
            decimal.TryParse(txtt_thue_km_nt.Text, out t_thue_km_nt);
            decimal.TryParse(txtt_thue_km.Text, out t_thue_km);
            // Example: t_tt_nt 1000, promotion 200, promotion tax 20 gives 1220.
            txtTien_tc_nt.Text = (t_t_tt_nt + t_tien_km_nt + t_thue_km_nt).ToString();
            txtTien_tc.Text = (t_t_tt + t_tien_km + t_thue_km).ToString();
        }
        private decimal Func_SumSL(DataTable dt, string colName, string dk)
        {
            var temp = 0.000m;
            List<DataRow> style;
            style = new List<DataRow>();
            // Rows must pass the dk filter expression and have a trimmed stt_rec equal to the
            // header's untrimmed stt_rec.
            style = dt.Select(dk).Where(x => x["stt_rec"].ToString().Trim() == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToList();
            if (style.Count > 0)
            {
                // Null column values are skipped by the nullable Sum; with no matching rows the
                // method returns 0.
                var uu = style.CopyToDataTable().AsEnumerable().Sum(x => x.Field<decimal?>(colName));
                if (uu != null) decimal.TryParse(uu.ToString().Trim(), out temp);
            }
            return temp;
        }

        private void ConfirmGV_OnOk(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
