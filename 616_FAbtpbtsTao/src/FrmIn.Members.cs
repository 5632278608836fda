using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using DevExpress.XtraReports.UI;
using JalroTra;

namespace FAbtpbts_Tao
{
    /// <summary>
    /// What the print loop of FrmIn (FrmIn.cs) works with: the result sets of the voucher being
    /// printed, the voucher form and the checks before printing.
    /// </summary>
    public partial class FrmIn : Form
    {
        /// <summary>The result sets FAbtpbts_Tao_PRINT returned for the voucher being printed.</summary>
        DataSet ds = new DataSet();

        /// <summary>stt_rec and ma_ct of the voucher last printed.</summary>
        string Stt_rec = "", Ma_ct = "";

        /// <summary>The master of the voucher being printed: the first result set.</summary>
        DataTable pnlMaster
        {
            get { return ds.Tables[0]; }
        }

        /// <summary>The voucher form, filled for each voucher by SubSystem.InPhieu.</summary>
        XtraReport xtraReport1 = new XtraReport();

        /// <summary>
        /// The series is required and must be one of the PK5 series, as FrmTaobt checks it.
        /// </summary>
        bool ValidData()
        {
            if (string.IsNullOrEmpty(ddmMa_qs.Text.Trim()) || !ddmMa_qs.CheckLostFocus())
            {
                ExMessageBox.Show(697, StartupBase.SysObj, "Chưa vào mã quyển sổ", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ddmMa_qs.IsFocus = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// One '*' per copy the voucher type prints (its so_lien in dmct; a guess of the column), so
        /// "**" for a voucher type printed in two copies; "" when the type is not found.
        /// </summary>
        string CalcStar(string ma_ct)
        {
            SqlCommand cmd = new SqlCommand("SELECT so_lien FROM dmct WHERE ma_ct = @ma_ct");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct;
            DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
            int copies = 0;
            if (dt.Rows.Count > 0)
                int.TryParse(dt.Rows[0]["so_lien"].ToString(), out copies);
            return new string('*', Math.Max(0, copies));
        }

        private void lvRows_Loaded(object sender, RoutedEventArgs e)
        {
            lvRows.ItemsSource = Rows;
        }
    }
}
