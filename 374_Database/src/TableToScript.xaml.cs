using Microsoft.Win32;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Database
{
    /// <summary>
    /// Interaction logic for TableToScript.xaml
    /// </summary>
    public partial class TableToScript : Window
    {


        public TableToScript()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cbbListData.Items.Clear();
            foreach (C_Data data in FrmMain.List_database)
            {
                cbbListData.Items.Add(data.Ten);
            }
        }

        private void btTableToScript_Click(object sender, RoutedEventArgs e)
        {
            DataTable dt = new DataTable();
            if (txtTable.Text.Trim() == "")
            {
                MessageBox.Show("Chưa vào tên table cần lấy dữ liệu!");
                txtTable.Focus();
                return;
            }
            if (txtFile.Text.Trim() == "")
            {
                MessageBox.Show("Chưa chọn vị trí lưu file!");
                txtFile.Focus();
                return;
            }
            try
            {
                string str = "";
                // The include list takes precedence; the exclude list is only sent when no include
                // list is given.
                str = " EXEC sp_generate_inserts @ommit_images = 1, @table_name = '" + txtTable.Text.Trim() + "' ";
                if (!string.IsNullOrEmpty(txtTableInsert.Text.Trim()))
                    str += ", @target_table = '" + txtTableInsert.Text.Trim() + "' ";
                if (!string.IsNullOrEmpty(txtLayCot.Text.Trim()))
                    str += ", @cols_to_include = \"'" + txtLayCot.Text.Replace(" ", "").Replace(",","','") + "'\"";
                if (string.IsNullOrEmpty(txtLayCot.Text.Trim()) && !string.IsNullOrEmpty(txtLoaiCot.Text.Trim()))
                    str += ", @cols_to_exclude = \"'" + txtLoaiCot.Text.Replace(" ", "").Replace(",", "','") + "'\"";
                if (!string.IsNullOrEmpty(txtLocDuLieu.Text.Trim()))
                    str += ", @from = \"from " + txtTable.Text.Trim() + " where " + txtLocDuLieu.Text.Trim() + "\"";
                if (!string.IsNullOrEmpty(txtTop.Text.Trim()))
                    str += ", @top = " + txtTop.Text.Trim();
                DataSet ds = C_Data.GetDataQuery(str, cbbListData.Text);
                dt = ds.Tables[0];
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            try
            {
                using (StreamWriter sw = new StreamWriter(txtFile.Text.Trim()))
                {
                    // Only the first column of each row is written, one generated statement per
                    // line.
                    foreach (DataRow dr in dt.Rows)
                    {
                        sw.WriteLine(dr[0].ToString());
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }


            MessageBox.Show("Thành công!", "Thong báo");
        }

        private void btSaveScriop_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog c = new System.Windows.Forms.SaveFileDialog();
            c.Filter = "File restore (.sql)|*.sql";
            c.FileName = txtTable.Text.Trim();
            if (c.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                String path = c.FileName;
                txtFile.Text = path;

            }
            else
                txtFile.Text = "";
        }

        private void txtTable_LostFocus(object sender, RoutedEventArgs e)
        {
            // Defaults the target table name to the source table only when no target was typed.
            if (string.IsNullOrEmpty(txtTableInsert.Text))
                txtTableInsert.Text = txtTable.Text;
        }

    }
}
