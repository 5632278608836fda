/*
 * Dialog that stores the file at newTemplatePath in the database as a named template for one
 * language. The constructor lists that language's existing templates in a grid, and activating a
 * row fills the name and description boxes if the name is still empty. On OK the name gets an .xml
 * suffix and UploadData writes the file content and its MD5 hash to dmfile and a matching row to
 * dmtemplate, all in one transaction. It either inserts new rows or, after the user confirms,
 * replaces the existing ones. When a template number results, FrmTemplateOption is opened with it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using JalroTra.ControlLib;
using Infragistics.Windows.DataPresenter.Events;

namespace JalroTra
{
    /// <summary>
    /// Interaction logic for FrmSaveTemplate.xaml
    /// </summary>
    public partial class FrmSaveTemplate : Form
    {
        DataTable tbLstTemplate;
        /// <summary>
        /// Language the template is saved under; it filters the grid and is written to
        /// dmtemplate.languageid.
        /// </summary>
        string languageId;
        string newTemplatePath;
        /// <summary>
        /// The _sysObj argument is not used; the database work goes through Sql and
        /// StartupBase.SysObj.
        /// </summary>
        public FrmSaveTemplate(SysLib.SysObject _sysObj, string _languageId, string _newTemplatePath)
        {
            InitializeComponent();
            this.languageId = _languageId;
            this.newTemplatePath = _newTemplatePath;
            SqlCommand cmd = new SqlCommand();

            cmd.CommandText = "SELECT a.file_name, a.dien_giai, a.dien_giai2 FROM dmtemplate a WHERE languageid = @languageid";
            cmd.Parameters.Add(new SqlParameter("@languageid", SqlDbType.NVarChar)).Value = languageId;
            

            // Only the first table of the DataSet returned by Sql.ExcuteReader is bound to the
            // grid.
            tbLstTemplate = Sql.ExcuteReader(cmd).Tables[0];
            GrdTemplate.DataSource = tbLstTemplate.DefaultView;

            txtTemplateName.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            string file_name = txtTemplateName.Text;
            // The suffix check lowercases the text first, so "Report" becomes "Report.xml" while
            // "a.XML" stays as typed. An empty box becomes ".xml".
            if (!file_name.ToLower().EndsWith(".xml"))
            {
                file_name += ".xml";
            }
            // UploadData catches its own exceptions, so the dialog closes whether or not the save
            // succeeded.
            UploadData(file_name);
           
            this.Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens its own connection instead of going through the Sql helper, so the existence check
        /// and every write share one transaction on it.
        /// </summary>
        private void UploadData(string file_name)
        {
            SqlConnection myConnection = new SqlConnection(StartupBase.SysObj.M_ConnectString);
            myConnection.Open();

            SqlTransaction transaction = myConnection.BeginTransaction();
            // Despite its name, this command runs only the existence query; myCommandUpdate
            // carries the dmfile writes.
            SqlCommand myCommandInsert = new SqlCommand();
            myCommandInsert.Transaction = transaction;
            myCommandInsert.Connection = myConnection;

            SqlCommand myCommandUpdate = new SqlCommand();
            myCommandUpdate.Transaction = transaction;
            myCommandUpdate.Connection = myConnection;
            try
            {
                // Calculate MD5 File
                string hashCode = ControlFunction.GetMD5HashFromFile(newTemplatePath);
                // Read file to byte array
                byte[] file_contain = ControlFunction.ReadBinFileToBytes(newTemplatePath);
                // Check exist file
                myCommandInsert.CommandText = @"Select Top 1 a.stt_mau ,b.*, a.languageid
                                FROM dmtemplate a INNER JOIN dmfile b ON a.path = b.path AND a.file_name = b.file_name
                                WHERE b.path = '.\Template' AND b.file_name = @file_name";
                myCommandInsert.Parameters.Add(new SqlParameter("@file_name", SqlDbType.NVarChar)).Value = file_name;


                SqlDataAdapter ad = new SqlDataAdapter(myCommandInsert);
                DataTable tbExists = new DataTable();
                ad.Fill(tbExists);

                int rowCount = tbExists.Rows.Count;

                // Sentinel -1 means "no template number": it stays -1 when the file belongs to
                // another language or the user declines to replace it, and then no options dialog
                // is shown.
                int newSttMau = -1;
                if (rowCount == 0)  // Insert to template table
                {
                    // First insert a file
                    myCommandUpdate.CommandText = @"INSERT INTO dmfile([start_up],[path],[file_name],[file_group],[hash_code],[file_contain],[is_zip],[is_obfuscator],[date_time],[host]) VALUES(@start_up,@path,@file_name,@file_group,@hash_code,@file_contain,@is_zip,@is_obfuscator,@date_time,@host)";
                    myCommandUpdate.Parameters.Add(new SqlParameter("@start_up", SqlDbType.Int)).Value = 0;
                    myCommandUpdate.Parameters.Add(new SqlParameter("@path", SqlDbType.NVarChar)).Value = @".\Template";
                    myCommandUpdate.Parameters.Add(new SqlParameter("@file_name", SqlDbType.NVarChar)).Value = file_name;
                    myCommandUpdate.Parameters.Add(new SqlParameter("@file_group", SqlDbType.NVarChar)).Value = "";
                    myCommandUpdate.Parameters.Add(new SqlParameter("@hash_code", SqlDbType.NVarChar)).Value = hashCode;
                    myCommandUpdate.Parameters.Add(new SqlParameter("@file_contain", SqlDbType.Image)).Value = file_contain;
                    myCommandUpdate.Parameters.Add(new SqlParameter("@is_zip", SqlDbType.Int)).Value = 0;
                    myCommandUpdate.Parameters.Add(new SqlParameter("@is_obfuscator", SqlDbType.Int)).Value = 0;
                    myCommandUpdate.Parameters.Add(new SqlParameter("@date_time", SqlDbType.SmallDateTime)).Value = DateTime.Now;
                    myCommandUpdate.Parameters.Add(new SqlParameter("@host", SqlDbType.NVarChar)).Value = System.Environment.MachineName;
                    myCommandUpdate.ExecuteNonQuery();
                    // Then insert template 
                    SqlCommand cmdNewSttMau = new SqlCommand("SELECT ISNULL(MAX(stt_mau), 0) FROM dmtemplate");
                    newSttMau = (int)Sql.ExcuteScalar(cmdNewSttMau);
                    newSttMau++;
                    SqlCommand myCommandTemplate = new SqlCommand();
                    myCommandTemplate.Transaction = transaction;
                    myCommandTemplate.Connection = myConnection;

                    myCommandTemplate.CommandText = @"INSERT INTO dmtemplate(stt_mau,languageid,path,file_name,dien_giai,dien_giai2) VALUES(@stt_mau,@languageid,@path,@file_name,@dien_giai,@dien_giai2)";
                    myCommandTemplate.Parameters.Add(new SqlParameter("@stt_mau", SqlDbType.Int)).Value = newSttMau;
                    myCommandTemplate.Parameters.Add(new SqlParameter("@languageid", SqlDbType.NVarChar)).Value = languageId;
                    myCommandTemplate.Parameters.Add(new SqlParameter("@path", SqlDbType.VarChar)).Value = @".\Template";
                    myCommandTemplate.Parameters.Add(new SqlParameter("@file_name", SqlDbType.VarChar)).Value = file_name;
                    myCommandTemplate.Parameters.Add(new SqlParameter("@dien_giai", SqlDbType.NVarChar)).Value = this.txtDescription.Text;
                    myCommandTemplate.Parameters.Add(new SqlParameter("@dien_giai2", SqlDbType.NVarChar)).Value = this.txtDescription2.Text;
                    myCommandTemplate.ExecuteNonQuery();

                }
                else
                {
                    // Compares the stored value with languageId using object Equals. On a mismatch
                    // only a message is shown and nothing is written, but the transaction is still
                    // committed.
                    if (!tbExists.Rows[0]["languageid"].Equals(languageId))
                    {
                        System.Windows.MessageBox.Show("File already exists with another languageId!");
                    }
                    else
                    {
                        // Yes is the default button; answering No writes nothing and leaves
                        // newSttMau at -1.
                        if (System.Windows.MessageBox.Show("File already exists. Do you want to replace the exisiting file?", "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.Yes) == System.Windows.MessageBoxResult.Yes)
                        {
                            // Reuses the existing template's number so the options dialog opens
                            // for the replaced template.
                            newSttMau = Convert.ToInt16(tbExists.Rows[0]["stt_mau"].ToString());
                            // Two UPDATE statements run as one batch in the transaction.
                            // @file_name2 carries the same value as @file_name for the second
                            // statement.
                            myCommandUpdate.CommandText = @"UPDATE dmfile SET [hash_code] = @hash_code, [file_contain] = @file_contain 
                                                            where path = '.\Template' AND file_name = @file_name;
                                                            UPDATE dmtemplate SET [dien_giai] = @dien_giai, [dien_giai2] = @dien_giai2
                                                            where languageid = @languageid AND path = '.\Template' AND file_name = @file_name2";
                            myCommandUpdate.Parameters.Add(new SqlParameter("@file_name", SqlDbType.NVarChar)).Value = file_name;
                            myCommandUpdate.Parameters.Add(new SqlParameter("@hash_code", SqlDbType.NVarChar)).Value = hashCode;
                            myCommandUpdate.Parameters.Add(new SqlParameter("@file_contain", SqlDbType.Image)).Value = file_contain;
                            myCommandUpdate.Parameters.Add(new SqlParameter("@languageid", SqlDbType.NVarChar)).Value = languageId;
                            myCommandUpdate.Parameters.Add(new SqlParameter("@file_name2", SqlDbType.NVarChar)).Value = file_name;
                            myCommandUpdate.Parameters.Add(new SqlParameter("@dien_giai", SqlDbType.NVarChar)).Value = this.txtDescription.Text;
                            myCommandUpdate.Parameters.Add(new SqlParameter("@dien_giai2", SqlDbType.NVarChar)).Value = this.txtDescription2.Text;
                            myCommandUpdate.ExecuteNonQuery();
                        }
                    }
                }
                // Commit also runs on the paths that wrote nothing.
                transaction.Commit();

                if(newSttMau != -1)
                {
                    FrmTemplateOption fTemplateOption = new FrmTemplateOption(StartupBase.SysObj, newSttMau);
                    fTemplateOption.ShowDialog();
                }

                
            }
            catch (Exception ex)
            {
                // Any failure, including reading the file, is logged and rolled back and not
                // rethrown. The options dialog opens only after a successful commit.
                SmErrorLib.ErrorLog.CatchMessage(ex);
                transaction.Rollback();
            }
            finally
            {
                // The connection is closed on every path, including after a rollback.
                myConnection.Close();
            }
        }

        private void GrdTemplate_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            // Copies values only when the name box is blank, so a name the user typed is never
            // overwritten. Rows that are not data records, such as headers, are ignored.
            if (GrdTemplate.ActiveRecord != null && GrdTemplate.ActiveRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord && String.IsNullOrEmpty(txtTemplateName.Text.Trim()))
            {
                Infragistics.Windows.DataPresenter.CellCollection cells = (GrdTemplate.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells;
                this.txtTemplateName.Text = cells["file_name"].Value.ToString();
                this.txtDescription.Text = cells["dien_giai"].Value.ToString();
                this.txtDescription2.Text = cells["dien_giai2"].Value.ToString();
            }
        }
    }
}
