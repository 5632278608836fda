/*
 * Dialog that edits the one or two accounts of a report row and writes them back to the database.
 * The DataContext is a DataTable whose first row supplies loai_tk, ma_bao_cao and id, and loai_tk
 * decides which account inputs are enabled. On OK, each account goes into danh_sach_tk_no or
 * danh_sach_tk_co according to its NoCo value. The lists are saved to dmbusinesscenter and then
 * copied into the DS_TK_NO and DS_TK_CO parameters of commandttqd.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using DalnoLio;
using Infragistics.Windows.Helpers;

namespace FenveDor
{
    /// <summary>
    /// Interaction logic for FrmKhaibaoTk.xaml
    /// </summary>
    public partial class FrmKhaibaoTk
    {
        public FrmKhaibaoTk()
        {
            InitializeComponent();
        }

        void Form_Loaded(object sender, RoutedEventArgs e)
        {
            var dt = DataContext as DataTable;
            // A loai_tk of "0" disables both account rows, "3" enables both, and any other value
            // enables only the first.
            var loai_tk = dt.Rows[0]["loai_tk"].ToString().Trim();

            txtTk1.IsEnabled = loai_tk != "0";
            txtTk2.IsEnabled = loai_tk == "3";
            txtNoCo1.IsEnabled = loai_tk != "0";
            txtNoCo2.IsEnabled = loai_tk == "3";
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            var dt = DataContext as DataTable;
            var loai_tk = dt.Rows[0]["loai_tk"].ToString().Trim();
            var ma_bao_cao = dt.Rows[0]["ma_bao_cao"].ToString().Trim();
            // With two accounts, equal NoCo values would put both into the same list, so the save
            // is refused with message 880 when the value is "1" and 881 otherwise.
            if (loai_tk == "3" && txtNoCo1.Text == txtNoCo2.Text)
            {
                if (txtNoCo2.Text == "1")
                    ExMessageBox.Show(880, "Không thể khai báo 2 tk nợ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                else
                    ExMessageBox.Show(881, "Không thể khai báo 2 tk có!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            string danh_sach_tk_no = "";
            string danh_sach_tk_co = "";
            // A NoCo of "1" sends the account to danh_sach_tk_no, and any other value to
            // danh_sach_tk_co. For example, Tk1 "111" with NoCo1 "1" and Tk2 "331" with NoCo2 "2"
            // gives no "111" and co "331". These list values are not trimmed, unlike tk1 and tk2
            // below.
            if (txtNoCo1.Text == "1")   danh_sach_tk_no = txtTk1.Text;
            else                        danh_sach_tk_co = txtTk1.Text;

            // Tests IsEnabled rather than loai_tk, so the second account counts only when
            // Form_Loaded enabled it.
            if (txtTk2.IsEnabled)
            {
                if (txtNoCo2.Text == "1") danh_sach_tk_no = txtTk2.Text;
                else danh_sach_tk_co = txtTk2.Text;
            }

            var id = dt.Rows[0]["id"].ToString().Trim();
            var sql = "Update dmbusinesscenter Set danh_sach_tk_no = @danh_sach_tk_no, danh_sach_tk_co = @danh_sach_tk_co, tk1 = @tk1, no_co1 = @no_co1, tk2 = @tk2, no_co2 = @no_co2  where id = @id";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.AddWithValue("@danh_sach_tk_no", danh_sach_tk_no ?? "");
            cmd.Parameters.AddWithValue("@danh_sach_tk_co", danh_sach_tk_co ?? "");
            cmd.Parameters.AddWithValue("@tk1", txtTk1.Text.Trim());
            cmd.Parameters.AddWithValue("@no_co1", txtNoCo1.Text.Trim());
            cmd.Parameters.AddWithValue("@tk2", txtTk2.Text.Trim());
            cmd.Parameters.AddWithValue("@no_co2", txtNoCo2.Text.Trim());
            cmd.Parameters.AddWithValue("@id", id);
            Sql.ExcuteScalar(cmd);

            // Both statements run as one batch on the same command after its parameters are
            // cleared. They match commandttqd rows by Res.Menu_id, Res.Tt_qd and the row's
            // ma_bao_cao.
            sql = "UPDATE commandttqd SET para = @ds_tk_co WHERE menu_id = @menu_id AND tt_qd = @tt_qd AND nh_bc = @nh_bc AND name = 'DS_TK_CO';";
            sql += "\nUPDATE commandttqd SET para = @ds_tk_no WHERE menu_id = @menu_id AND tt_qd = @tt_qd AND nh_bc = @nh_bc AND name = 'DS_TK_NO';";

            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@ds_tk_co", danh_sach_tk_co ?? "");
            cmd.Parameters.AddWithValue("@ds_tk_no", danh_sach_tk_no ?? "");
            cmd.Parameters.AddWithValue("@menu_id", String.Format("{0}", Res.Menu_id));
            cmd.Parameters.AddWithValue("@tt_qd", String.Format("{0}", Res.Tt_qd));
            cmd.Parameters.AddWithValue("@nh_bc", ma_bao_cao);
            Sql.ExcuteScalar(cmd);

            // Reached only after both updates return, and signals success to the caller.
            DialogResult = true;
        }
    }
}
