/*
 * Dialog that collects the series, the starting voucher number and the description before entries
 * are created. The caller fills txtMa_qs, txtso_ct1, txtdien_giai and Rows, then calls ShowDialog.
 * Afterwards it reads isOk together with So_ct_num, So_ct_format and So_ct_length, which the Load
 * handler fills from a query and which the caller uses to number each new voucher.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;

namespace FAbtpbts_Tao
{
    public partial class FrmTaobt
    {
        public DataRowView[] Rows = new DataRowView[] { };
        public FrmTaobt()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set only by OK; any other way of closing leaves it false, and the caller then stops.
        /// </summary>
        public bool isOk = false;

        private void FrmRpt_Load(object sender, RoutedEventArgs e)
        {
            switch (LorlaNor.SysVar.M_language)
            {
                case "U":
                    lbl_so_ct.Content = "Sốố CT"; break;
                case "V":
                    lbl_so_ct.Content = "Số CT"; break;
                default:
                    lbl_so_ct.Content = "Số CT"; break;
            }
            LorlaNor.VvarSet.MA_QS_Set(ddm_ma_qs, StartUp.DrSetInfo);
            var ds = StartUp.cmd.ExcuteReader();
            if (ds.Tables.Count > 0)
            {
                // Blank columns fall back to 0, an empty format and a length of 0. The first
                // returned table must have at least one row.
                So_ct_num = ds.Tables[0].Rows[0]["SoCT"] == DBNull.Value ? 0 : Convert.ToDouble(ds.Tables[0].Rows[0]["SoCT"]);
                So_ct_format = ds.Tables[0].Rows[0]["str"] == DBNull.Value ? "" : ds.Tables[0].Rows[0]["str"].ToString();
                So_ct_length = ds.Tables[0].Rows[0]["So_ct"] == DBNull.Value ? 0 : Convert.ToInt32(ds.Tables[0].Rows[0]["So_ct"]);
                if (string.IsNullOrWhiteSpace(txtso_ct1.Text))
                {
                    // Suggests a number by stepping back one for each tagged row. For example,
                    // SoCT 10 with 3 rows gives 7, which is formatted with So_ct_format and
                    // left-padded with spaces to So_ct_length. This only runs when the caller left
                    // the box empty.
                    double So_ct_ii = So_ct_num - Rows.Length;
                    string so_ct = string.Format(So_ct_format, So_ct_ii);
                    so_ct = so_ct.PadLeft(So_ct_length);
                    txtso_ct1.Text = so_ct;
                }
            }

            if (string.IsNullOrWhiteSpace(txtdien_giai.Text))
            {
                txtdien_giai.Text = Rows.Select(x => x["dien_giai"].ToString()).FirstOrDefault();
            }

            // Switches keyboard input to the first installed language whose name contains en-US;
            // if none is installed, the current language stays.
            var eng = InputLanguageManager.Current.AvailableInputLanguages.Cast<System.Globalization.CultureInfo>().Select(iil => iil.Name).FirstOrDefault(s => s.Contains("en-US"));
            if (eng != null)
                InputLanguageManager.Current.CurrentInputLanguage = new System.Globalization.CultureInfo(eng);

            txtdien_giai.Focus();
        }

        #region "So_ct Fromat"
        public double So_ct_num;
        public string So_ct_format;
        public int So_ct_length;
        #endregion

        #region "Events"

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            isOk = true;
            Close();
        }

        #endregion

        /// <summary>
        /// Copies the typed series into the ma_qs column of each tagged row in the browse grid's
        /// table. Each row is located with Rows.Find on stt_rec, which needs that table to have a
        /// primary key.
        /// </summary>
        private void txtMa_qs_LostFocus(object sender, RoutedEventArgs e)
        {
            foreach (var r in Rows)
            {
                ((StartUp.oBrowse.frmBrw.oBrowse as Infragistics.Windows.DataPresenter.XamDataGrid).DataSource as DataView).Table.Rows.Find(r["stt_rec"])["ma_qs"] = txtMa_qs.Text;
            }
        }
    }

}
