using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows;
using Infragistics.Excel;
using Microsoft.Win32;

namespace ManageFile
{
    /// <summary>
    /// Takes the translated captions back into the languagedictionary table. Written for this
    /// build from FrmMain's button, its caller. FrmGenerateReport writes LanguageReport.xls into
    /// the report folder with the report captions the dictionary lacks, through App.ExportToExcel:
    /// title in rows 1-2, headers caption, vcaption, ecaption in row 3 from column 1, data from
    /// row 4. This window reads that sheet back (the report folder is its default) and, for each
    /// row with a caption and an ecaption, updates the dictionary row of that caption or inserts
    /// one, in one transaction. The columns are the ones the dictionary's readers use (caption,
    /// vcaption, ecaption: 579_BritevexLanguages' AutoTranslate, FrmGenerateReport).
    /// </summary>
    public partial class FrmUpdateLanguageDictionary : Window
    {
        public FrmUpdateLanguageDictionary()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RegistryKey theKey = Registry.CurrentUser.OpenSubKey("Software\\Fast\\ManageFile", true);
            if (theKey != null)
            {
                string folder = Convert.ToString(theKey.GetValue("reportFolder"));
                theKey.Close();
                if (!string.IsNullOrEmpty(folder))
                    txtPath.Text = (folder.EndsWith("\\") ? folder : folder + "\\") + "LanguageReport.xls";
            }
        }

        private void btnDlg_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Excel (*.xls)|*.xls";
            if (dlg.ShowDialog() == true)
            {
                txtPath.Text = dlg.FileName;
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!File.Exists(txtPath.Text)) return;
            SqlConnection conn = new SqlConnection(App.M_Connect_String);
            try
            {
                Workbook book = Workbook.Load(txtPath.Text);
                Worksheet sheet = book.Worksheets[0];

                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    foreach (WorksheetRow row in sheet.Rows)
                    {
                        if (row.Index < 4) continue;
                        string caption = Convert.ToString(row.Cells[1].Value).Trim();
                        string vcaption = Convert.ToString(row.Cells[2].Value).Trim();
                        string ecaption = Convert.ToString(row.Cells[3].Value).Trim();
                        if (caption == "" || ecaption == "") continue;

                        SqlCommand cmd = new SqlCommand();
                        cmd.Connection = conn;
                        cmd.Transaction = tran;
                        cmd.Parameters.Add("@caption", SqlDbType.NVarChar).Value = caption;
                        cmd.Parameters.Add("@vcaption", SqlDbType.NVarChar).Value = vcaption;
                        cmd.Parameters.Add("@ecaption", SqlDbType.NVarChar).Value = ecaption;
                        cmd.CommandText = "UPDATE languagedictionary SET vcaption = @vcaption, ecaption = @ecaption WHERE caption = @caption";
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            cmd.CommandText = "INSERT INTO languagedictionary(caption, vcaption, ecaption) VALUES(@caption, @vcaption, @ecaption)";
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    tran.Rollback();
                    return;
                }
                MessageBox.Show("Hoàn thành!");
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
