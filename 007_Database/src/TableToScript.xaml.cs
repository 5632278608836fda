/*
 * Exports rows of a table as INSERT statements into a .sql file by running sp_generate_inserts in
 * the database chosen in the combo box. btSaveScriop_Click picks the output path into txtFile.
 * txtTable_LostFocus pre-fills the target table name. btTableToScript_Click builds the procedure
 * call from the optional fields, runs it through C_Data.GetDataQuery, and writes the first column
 * of each returned row as one line of the file. Query errors and file errors are each reported in
 * a message box, and the file is not written if the query fails.
 */
using Database;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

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
            foreach (C_Data Cdata in FrmMain.List_database)
            {
                cbbListData.Items.Add(Cdata.Ten);
            }
        }

        /// <summary>
        /// A table name and an output path are both required before anything is run.
        /// </summary>
        private void btTableToScript_Click(object sender, RoutedEventArgs e)
        {
            DataTable dt = new DataTable();
            if (String.IsNullOrEmpty(txtTable.Text.Trim()))
            {
                System.Windows.MessageBox.Show("Chưa vào tên table cần lấy dữ liệu!");
                txtTable.Focus(); return;
            }
            if (String.IsNullOrEmpty(txtFile.Text.Trim()))
            {
                System.Windows.MessageBox.Show("Chưa chọn vị trí lưu file!");
                txtFile.Focus(); return;
            }
            try
            {
                string query = "";
                // Images are always left out, and quotes in the table name are doubled, so O'Brien
                // becomes 'O''Brien'.
                query = " EXEC sp_generate_inserts @ommit_images = 1, @table_name = '" + txtTable.Text.Trim().Replace("'", "''") +"' ";
                if (!String.IsNullOrEmpty(txtTableInsert.Text.Trim()))
                    query += ", @target_table = '" + txtTableInsert.Text.Trim().Replace("'", "''") + "' ";
                if (!String.IsNullOrEmpty(txtLayCot.Text.Trim()))
                    query += ", @cols_to_include = \"'" + txtLayCot.Text.Replace(" ", "").Replace(",", "','") + "'\"";
                // The exclude list is sent only when no include list is given, so the include list
                // wins if both are filled.
                if (String.IsNullOrEmpty(txtLayCot.Text.Trim()) && !String.IsNullOrEmpty(txtLoaiCot.Text.Trim()))
                    query += ", @cols_to_exclude = \"'" + txtLoaiCot.Text.Replace(" ", "").Replace(",", "','") + "'\"";
                if (!String.IsNullOrEmpty(txtLocDuLieu.Text.Trim()))
                    query += ", @from = \"from " + txtTable.Text.Trim() + " where " + txtLocDuLieu.Text.Trim() + "\"";
                if (!String.IsNullOrEmpty(txtTop.Text.Trim()))
                    query += ", @top = " + txtTop.Text.Trim();

                DataSet result = C_Data.GetDataQuery(query, cbbListData.Text);
                // A null result makes this line throw, and the catch below reports it before any
                // file is opened.
                dt = result.Tables[0];
            }
            catch (Exception ec)
            {
                System.Windows.MessageBox.Show(ec.Message);
                return;
            }
            try
            {
                // The StreamWriter creates the file or overwrites an existing one.
                using (StreamWriter OutputFile = new StreamWriter(txtFile.Text.Trim()))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        OutputFile.WriteLine(row[0].ToString());
                    }
                }
            }
            catch (Exception ec)
            {
                System.Windows.MessageBox.Show(ec.Message);
                return;
            }
            // The success message appears only after every row has been written.
            System.Windows.MessageBox.Show("Thành công!","Thong báo");
        }

        /// <summary>
        /// If the dialog is cancelled, txtFile is cleared, so the export then stops at its path
        /// check.
        /// </summary>
        private void btSaveScriop_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "File restore (.sql)|*.sql";
            saveFileDialog1.FileName = txtTable.Text.Trim();
            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filename = saveFileDialog1.FileName;
                txtFile.Text = filename;
            }
            else txtFile.Text = "";
        }

        /// <summary>
        /// A target name that is not empty, even one holding only spaces, is left unchanged.
        /// </summary>
        private void txtTable_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(txtTableInsert.Text))
                txtTableInsert.Text = txtTable.Text;
        }
    }
}
