/*
 * Stores a local template file in the database under a name the user picks, and lists the
 * templates already saved for the current language. The constructor loads those dmtemplate rows
 * into the grid. Activating a grid row pre-fills the name and descriptions. On OK the name gets an
 * .xml suffix and UploadData hashes and reads the file, then, inside one transaction, does one of
 * three things. It inserts new dmfile and dmtemplate rows, refuses a name owned by another
 * language, or, after the user confirms, overwrites the stored content and descriptions. Once
 * committed, FrmTemplateOption opens for the affected template number.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using SysLib;
using System.Data.SqlClient;
using LordeVik;
using System.Windows.Forms;   
using System.IO;
using System.Security.Cryptography;
using SmErrorLib;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using JalroTra.ControlLib;

namespace JalroTra
{
    /// <summary>
    /// Interaction logic for FrmSaveTemplate.xaml
    /// </summary>
    public partial class FrmSaveTemplate : Form
    {
        /// <summary>
        /// Rows of the constructor query, bound through DefaultView as the grid's data source.
        /// </summary>
        DataTable tbLstTemplate;
                /// <summary>
                /// Filters the template list, is stamped on new dmtemplate rows, and is compared
                /// with an existing row's language before any replacement.
                /// </summary>
                string languageId;
        /// <summary>
        /// Local file whose bytes and MD5 hash get stored; it is read only when OK is pressed.
        /// </summary>
        private string newTemplatePath;
      

        public FrmSaveTemplate(SysObject _sysObj, string _languageId, string _newTemplatePath)
        {
            InitializeComponent();
            languageId = _languageId;
            newTemplatePath = _newTemplatePath;
            SqlCommand cmForm = new SqlCommand();
            // Loads only the file name and the two description columns, which
            // GrdTemplate_RecordActivated later copies back into the text boxes.
            cmForm.CommandText = "SELECT a.file_name, a.dien_giai, a.dien_giai2 FROM dmtemplate a WHERE languageid LIKE @languageid";
            SqlParameter paraLanguageid = cmForm.Parameters.Add("@languageid", SqlDbType.NVarChar);
            paraLanguageid.Value = languageId;
            tbLstTemplate = LordeVik.Sql.ExcuteReader(cmForm).Tables[0];
            GrdTemplate.DataSource = tbLstTemplate.DefaultView;            
            // Puts the cursor in the name box so the user can type a new name straight away.
            txtTemplateName.Focus();
        }


        /// <summary>
        /// The suffix test ignores case, so "Report.XML" stays as is while "report" becomes
        /// "report.xml"; an empty box yields just ".xml". The dialog closes after UploadData
        /// whatever the outcome, including a refusal or a declined replace.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {            
            string filePathName =  txtTemplateName.Text;
            if (!filePathName.ToLower().EndsWith(".xml"))
            {
                filePathName += ".xml";
            }
            UploadData(filePathName);
            this.Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// All three commands share one connection and transaction, so the dmfile and dmtemplate
        /// writes are committed or rolled back together.
        /// </summary>
        private void UploadData(string file_name)
        {
            SqlConnection cnn = new SqlConnection(StartupBase.SysObj.M_ConnectString);
            cnn.Open();
            SqlTransaction transaction = cnn.BeginTransaction();
            SqlCommand cm = new SqlCommand();
            cm.Transaction = transaction;
            cm.Connection = cnn;
            SqlCommand cmDmFile = new SqlCommand();
            cmDmFile.Transaction = transaction;
            cmDmFile.Connection = cnn;
            try
            {
                // Hash and content are read before any write, so a missing or unreadable file
                // fails into the catch block and nothing is stored.
                string hashCodeFile = ControlFunction.GetMD5HashFromFile(newTemplatePath);

                byte[] contentfile = ControlFunction.ReadBinFileToBytes(newTemplatePath);
                // Joins dmtemplate to dmfile on path and name within the .\Template folder. The
                // row returned, if any, supplies the stt_mau and languageid that choose the branch
                // below.
                cm.CommandText = "Select Top 1 a.stt_mau ,b.*, a.languageid FROM dmtemplate a INNER JOIN dmfile b ON a.path = b.path AND a.file_name = b.file_name WHERE b.path LIKE '.\\Template' " +
                    "AND b.file_name LIKE @file_name";
                SqlParameter paraFile_name = cm.Parameters.Add("@file_name", SqlDbType.NVarChar);
                paraFile_name.Value = file_name;
                SqlDataAdapter daTemplate = new SqlDataAdapter(cm);
                DataTable tbTemplate = new DataTable();
                daTemplate.Fill(tbTemplate);
                int records = tbTemplate.Rows.Count;
                // -1 means no template number to open afterwards. It stays -1 when the name
                // belongs to another language or the user declines replacement.
                int stt_mau = -1;

                // Unknown name: the dmfile row is written first, then the dmtemplate row that
                // points at it.
                if (records == 0)
                {
                    cmDmFile.CommandText = "INSERT INTO dmfile([start_up],[path],[file_name],[file_group],[hash_code],[file_contain],[is_zip],[is_obfuscator],[date_time],[host]) " +
                        "VALUES(@start_up,@path,@file_name,@file_group,@hash_code,@file_contain,@is_zip,@is_obfuscator,@date_time,@host)";
                    SqlParameter paraStartUp = cmDmFile.Parameters.Add("@start_up", SqlDbType.Int);
                    SqlParameter paraPath = cmDmFile.Parameters.Add("@path", SqlDbType.NVarChar);
                    SqlParameter paraFileName = cmDmFile.Parameters.Add("@file_name", SqlDbType.NVarChar);
                    SqlParameter paraFileGroup = cmDmFile.Parameters.Add("@file_group", SqlDbType.NVarChar);
                    SqlParameter paraHashCode = cmDmFile.Parameters.Add("@hash_code", SqlDbType.NVarChar);
                    SqlParameter paraContentFile = cmDmFile.Parameters.Add("@file_contain", SqlDbType.Image);
                    SqlParameter paraZip = cmDmFile.Parameters.Add("@is_zip", SqlDbType.Int);
                    SqlParameter paraObfuscator = cmDmFile.Parameters.Add("@is_obfuscator", SqlDbType.Int);
                    SqlParameter paraFileDate = cmDmFile.Parameters.Add("@date_time", SqlDbType.SmallDateTime);
                    SqlParameter paraHost = cmDmFile.Parameters.Add("@host", SqlDbType.NVarChar);
                    // The flag columns are set to 0 and the file group left empty. Local time and
                    // machine name record when and where the upload happened.
                    paraStartUp.Value = 0;
                    paraPath.Value = ".\\Template";
                    paraFileName.Value = file_name;
                    paraFileGroup.Value = ""; ;
                    paraHashCode.Value = hashCodeFile;
                    paraContentFile.Value = contentfile;
                    paraZip.Value = 0;
                    paraObfuscator.Value = 0;
                    paraFileDate.Value = DateTime.Now;
                    paraHost.Value = Environment.MachineName;
                    cmDmFile.ExecuteNonQuery();

                    //upload du lieu vao dmtemplate
                    SqlCommand cmFind = new SqlCommand("SELECT MAX(stt_mau) FROM dmtemplate ");
                    // Next number is the current maximum plus one: a maximum of 7 gives 8, and an
                    // empty table returns DBNull, giving 0 and then 1.
                    object maxStt = LordeVik.Sql.ExcuteScalar(cmFind);
                    stt_mau = (maxStt == null || maxStt == DBNull.Value) ? 0 : (int)maxStt;
                    stt_mau++;
                    SqlCommand cmTemplate = new SqlCommand();
                    cmTemplate.Transaction = transaction;
                    cmTemplate.Connection = cnn;
                    // Uses the same path and file_name as the dmfile row, which is what the lookup
                    // join above matches on.
                    cmTemplate.CommandText = "INSERT INTO dmtemplate(stt_mau,languageid,path,file_name,dien_giai,dien_giai2) " +
                        "VALUES(@stt_mau,@languageid,@path,@file_name,@dien_giai,@dien_giai2)";
                    SqlParameter paraSTT_mau = cmTemplate.Parameters.Add("@stt_mau", SqlDbType.Int);
                    SqlParameter paraLanguageId = cmTemplate.Parameters.Add("@languageid", SqlDbType.NVarChar);
                    SqlParameter paraPath_TPL = cmTemplate.Parameters.Add("@path", SqlDbType.VarChar);
                    SqlParameter paraFile_name_TPL = cmTemplate.Parameters.Add("@file_name", SqlDbType.VarChar);
                    SqlParameter paraDien_giai = cmTemplate.Parameters.Add("@dien_giai", SqlDbType.NVarChar);
                    SqlParameter paraDien_giai2 = cmTemplate.Parameters.Add("@dien_giai2", SqlDbType.NVarChar);
                    paraSTT_mau.Value = stt_mau;
                    paraLanguageId.Value = languageId;
                    paraPath_TPL.Value = ".\\Template";
                    paraFile_name_TPL.Value = file_name;
                    paraDien_giai.Value = txtDescription.Text;
                    paraDien_giai2.Value = txtDescription2.Text;
                    cmTemplate.ExecuteNonQuery();                    
                }
                else if (!tbTemplate.Rows[0]["languageid"].Equals(languageId))
                {
                  System.Windows.MessageBox.Show("File already exists with another languageId!");
                }
                else
                {                 
                    // Yes is the default button, so pressing Enter replaces the file.
                    var result = System.Windows.MessageBox.Show("File already exists. Do you want to replace the exisiting file?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes);
                    if (result == MessageBoxResult.Yes)
                    {
                        // A replaced template keeps its existing number, so its options form opens
                        // on the same record.
                        stt_mau = Convert.ToInt16(tbTemplate.Rows[0]["stt_mau"].ToString());
                        // Two UPDATE statements run as one batch. @file_name2 repeats the name for
                        // the second statement, and cmDmFile holds no parameters yet on this
                        // branch. Date and host columns are left unchanged.
                        cmDmFile.CommandText = "UPDATE dmfile SET [hash_code] = @hash_code, [file_contain] = @file_contain where path LIKE '.\\Template' AND file_name like @file_name;" +
                        "UPDATE dmtemplate SET [dien_giai] = @dien_giai, [dien_giai2] = @dien_giai2 where languageid LIKE @languageid AND path LIKE '.\\Template' AND file_name like @file_name2";
                        SqlParameter paraFileName = cmDmFile.Parameters.Add("@file_name", SqlDbType.NVarChar);
                        SqlParameter paraHashCode = cmDmFile.Parameters.Add("@hash_code", SqlDbType.NVarChar);
                        SqlParameter paraContentFile = cmDmFile.Parameters.Add("@file_contain", SqlDbType.Image);
                        SqlParameter paraLanguageId = cmDmFile.Parameters.Add("@languageid", SqlDbType.NVarChar);
                        SqlParameter paraFileName2 = cmDmFile.Parameters.Add("@file_name2", SqlDbType.NVarChar) ;
                        SqlParameter paraDien_giai = cmDmFile.Parameters.Add("@dien_giai", SqlDbType.NVarChar);
                        SqlParameter paraDien_giai2 = cmDmFile.Parameters.Add("@dien_giai2", SqlDbType.NVarChar);
                        paraFileName.Value = file_name;
                        paraHashCode.Value = hashCodeFile;
                        paraContentFile.Value = contentfile;
                        paraLanguageId.Value = languageId;
                        paraFileName2.Value = file_name;
                        paraDien_giai.Value = txtDescription.Text;
                        paraDien_giai2.Value = txtDescription2.Text;
                        cmDmFile.ExecuteNonQuery();
                    }
                }

                // Commit runs on every branch that reaches here, even when nothing was written.
                transaction.Commit();

                // The options form opens only after the commit, for a newly inserted or replaced
                // template.
                if (stt_mau != -1)
                {
                    FrmTemplateOption frm = new FrmTemplateOption(StartupBase.SysObj, stt_mau);
                    frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // The error is logged before rolling back, so a failure in either insert leaves
                // neither row behind.
                ErrorLog.CatchMessage(ex);
                transaction.Rollback();
            }
            finally
            {
                // Closes the connection on success and failure alike.
                cnn.Close();
            }
        }

        /// <summary>
        /// Fills the fields only while the name box is blank or whitespace, so a typed name is
        /// never overwritten. Once filled, activating another row changes nothing, and pressing OK
        /// with an existing name leads to the replace prompt.
        /// </summary>
        private void GrdTemplate_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            if (GrdTemplate.ActiveRecord != null && GrdTemplate.ActiveRecord.RecordType == RecordType.DataRecord && 
                string.IsNullOrEmpty(txtTemplateName.Text.Trim()))
            {
                // Cells are looked up by the column names selected in the constructor query.
                var records = (GrdTemplate.ActiveRecord as DataRecord).Cells;
                txtTemplateName.Text = records["file_name"].Value.ToString();
                txtDescription.Text = records["dien_giai"].Value.ToString();
                txtDescription2.Text = records["dien_giai2"].Value.ToString();

            }
        }


    }
}
