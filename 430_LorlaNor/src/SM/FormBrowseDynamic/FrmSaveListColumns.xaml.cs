using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;

namespace LorlaNor.SM.FormBrowseDynamic
{
    /// <summary>
    /// Saves the columns of a dynamic report (browse, select and join lists) as a template of
    /// dynamicreport for the report's procedure and the current language. The template code
    /// (ma_mau) identifies it: an existing one is updated, a new one inserted. mau is the type
    /// chosen: 0 VND, 1 foreign currency. ShowDialog returns true once saved.
    /// </summary>
    public partial class FrmSaveListColumns
    {
        public string v_browse;
        public string select_cols;
        public string join_clauses;

        public FrmSaveListColumns()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            if (StartupBase.M_LAN != "V")
            {
                Title = "Save template";
                lblMa_mau.Text = "Template code";
                lblName.Text = "Template name";
                lblLoai.Text = "Template type";
                ((System.Windows.Controls.ComboBoxItem)cboxLoai.Items[1]).Content = "FC";
            }
            Loaded += (s, e) => txtName.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtMa_mau.Text.Trim() == "")
            {
                ExMessageBox.Show(-3010, StartupBase.SysObj, "Chưa vào mã mẫu!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMa_mau.Focus();
                return;
            }
            if (txtName.Text.Trim() == "")
            {
                ExMessageBox.Show(-3011, StartupBase.SysObj, "Tên mẫu không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtName.Focus();
                return;
            }
            var cmd = new SqlCommand(
                "IF EXISTS (SELECT 1 FROM dynamicreport WHERE [procedure] = @procedure AND lan = @lan AND ma_mau = @ma_mau) " +
                "UPDATE dynamicreport SET stt = @stt, ten_dstruong = @ten_dstruong, mau = @mau, [browse] = @browse, select_cols = @select_cols, join_clauses = @join_clauses " +
                "WHERE [procedure] = @procedure AND lan = @lan AND ma_mau = @ma_mau " +
                "ELSE INSERT INTO dynamicreport([procedure], lan, ma_mau, stt, ten_dstruong, mau, [browse], select_cols, join_clauses, user_id, [default]) " +
                "VALUES(@procedure, @lan, @ma_mau, @stt, @ten_dstruong, @mau, @browse, @select_cols, @join_clauses, @user_id, 0)");
            cmd.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure;
            cmd.Parameters.Add("@lan", SqlDbType.NVarChar).Value = StartupBase.M_LAN;
            cmd.Parameters.Add("@ma_mau", SqlDbType.NVarChar).Value = txtMa_mau.Text.Trim();
            cmd.Parameters.Add("@stt", SqlDbType.Int).Value = Convert.ToInt32(txtstt.nValue);
            cmd.Parameters.Add("@ten_dstruong", SqlDbType.NVarChar).Value = txtName.Text.Trim();
            cmd.Parameters.Add("@mau", SqlDbType.Int).Value = Math.Max(0, cboxLoai.SelectedIndex);
            cmd.Parameters.Add("@browse", SqlDbType.NVarChar).Value = (object)v_browse ?? DBNull.Value;
            cmd.Parameters.Add("@select_cols", SqlDbType.NVarChar).Value = (object)select_cols ?? DBNull.Value;
            cmd.Parameters.Add("@join_clauses", SqlDbType.NVarChar).Value = (object)join_clauses ?? DBNull.Value;
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = Convert.ToInt32(StartupBase.SysObj.UserInfo.Rows[0]["user_id"]);
            StartupBase.SysObj.ExcuteNonQuery(cmd);
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
