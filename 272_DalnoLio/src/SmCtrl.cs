/*
 * Provides grid-related dialogs. A find dialog searches the visible columns of a parent grid and
 * moves its active cell to the first, previous or next match. A save-template dialog stores an XML
 * file's bytes and hash in dmfile and its description in dmtemplate in one transaction. When that
 * template is inserted, or replaced after confirmation, its stt_mau number is passed to an option
 * dialog. The option dialog rewrites the templateoptions rows for that number in one batched
 * command. Position pairs a row and a column, and FrmRegisterF1 only confirms with DialogResult
 * true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Data;
using System.Collections;
using System.IO;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Data.OleDb;
using System.Data.SqlClient;
using MessageBox = System.Windows.MessageBox;
using System.Xml.Serialization;
namespace DalnoLio
{
    /// <summary>
    /// Row/column pair whose parameterless constructor sets both parts to -1, so a fresh instance
    /// refers to no cell.
    /// </summary>
    public class Position
    {
        public int iRow { get; set; }
        public int iColumn { get; set; }
        public Position()
        {
            iRow = -1;
            iColumn = -1;
        }
        public Position(int r, int c)
        {
            iRow = r;
            iColumn = c;
        }
    }   
    /// <summary>
    /// Interaction logic for FrmFind.xaml
    /// </summary>
    public partial class FrmFind : Form
    {
        #region Properties
        /// <summary>
        /// Match list rebuilt by CreateResultFinding on every button click; each entry is a
        /// "row,column" string of a record index and a field index in the parent grid's first field
        /// layout.
        /// </summary>
        public ArrayList index;
        public BasicGridView GridParent { get; set; }
        #endregion
        /// <summary>
        /// The parent grid is required, since every search and navigation step reads its field
        /// layout, records and active cell.
        /// </summary>
        public FrmFind(BasicGridView grid)
        {
            InitializeComponent();
            GridParent = grid;
            this.Title = "Tim kiem";
        }
        public TextBox _txtFind
        {
            get { return txtFind; }
        }
        /// <summary>
        /// Jumps to the first entry in list order; entries are grouped by field and then by row, so
        /// this is the topmost match in the leftmost visible field that has any match. With no
        /// matches nothing changes.
        /// </summary>
        private void BtnFirst_Click(object sender, RoutedEventArgs e)
        {
            CreateResultFinding();
            if (index.Count == 0) return;
            string[] arrIndex = index[0].ToString().Split(new char[] { ',' });
            int i = 0;
            int j = 0;
            int.TryParse(arrIndex[0], out i);
            int.TryParse(arrIndex[1], out j);
            GridParent.ActiveCell = (GridParent.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells[j];
            GridParent.BringCellIntoView(GridParent.ActiveCell);
        }
        /// <summary>
        /// Moves to a match before the active cell, comparing by row and then by field index; with
        /// no active record or cell, that part counts as 0.
        /// </summary>
        private void BtnPrev_Click(object sender, RoutedEventArgs e)
        {
            CreateResultFinding();
            bool check = false;
            int r = 0;
            int c = 0;
            if (GridParent.ActiveRecord != null)
                int.TryParse(GridParent.ActiveRecord.Index.ToString(), out r);
            if (GridParent.ActiveCell != null)
                int.TryParse(GridParent.ActiveCell.Field.Index.ToString(), out c);
            int row = r;
            int col = c;
            // Every match before the current position overwrites row and col, so the one kept is
            // the last such entry in list order. Example: active cell (3,2) with matches "1,0" and
            // "3,1" keeps "3,1", because it is listed later.
            for (int i = 0; i < index.Count; i++)
            {
                string[] arrIndex = index[i].ToString().Split(new char[] { ',' });
                int i1 =0; int j1 = 0;
                int.TryParse(arrIndex[0], out i1);
                int.TryParse(arrIndex[1], out j1);

                if (r == i1)
                {
                    if (c > j1) { row = i1; col = j1; check = true; }
                }
                else if (r > i1) {row = i1; col = j1; check = true; }
            }
            // If no match lies before the active cell, the selection is left as it is.
            if (check)
            {
                GridParent.ActiveCell = (GridParent.Records[row] as Infragistics.Windows.DataPresenter.DataRecord).Cells[col];
                GridParent.BringCellIntoView(GridParent.ActiveCell);
            }
        }
        /// <summary>
        /// Moves to a match after the active cell, taking the first qualifying entry in list order
        /// and stopping there. Because entries are grouped by field, with active cell (2,1) and
        /// matches "5,0" and "2,3", "5,0" comes first in the list and is chosen.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            CreateResultFinding();
            int r = 0;
            int c = 0;
            if (GridParent.ActiveRecord != null)
                int.TryParse(GridParent.ActiveRecord.Index.ToString(), out r);
            if (GridParent.ActiveCell != null)
                int.TryParse(GridParent.ActiveCell.Field.Index.ToString(), out c);
            for (int i = 0; i < index.Count; i++)
            {
                string[] arrIndex = index[i].ToString().Split(new char[] { ',' });
                int i1 = 0; int j1 = 0;
                int.TryParse(arrIndex[0], out i1);
                int.TryParse(arrIndex[1], out j1);

                if (r == i1)
                {
                    if (c < j1)
                    {
                        GridParent.ActiveCell = (GridParent.Records[i1] as Infragistics.Windows.DataPresenter.DataRecord).Cells[j1];
                        GridParent.BringCellIntoView(GridParent.ActiveCell);
                        break;
                    }
                }
                else if (r < i1) { GridParent.ActiveCell = (GridParent.Records[i1] as Infragistics.Windows.DataPresenter.DataRecord).Cells[j1]; GridParent.BringCellIntoView(GridParent.ActiveCell); break; }
            }
        }
        /// <summary>
        /// Scans only fields whose FieldItem is visible, and for each such field every record,
        /// adding "row,column" for each cell whose text contains the search box text. The outer
        /// loop over fields sets the column-then-row order that the navigation handlers rely on.
        /// </summary>
        private void CreateResultFinding()
        {
            index = new ArrayList();
            System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
            for (int i = 0; i < GridParent.FieldLayouts[0].Fields.Count; i++)
            {
                int c = i;
                if ((GridParent.FieldLayouts[0].Fields[c] as Infragistics.Windows.DataPresenter.FieldItem).Visibility == System.Windows.Visibility.Visible)
                {
                    for (int j = 0; j < GridParent.Records.Count; j++)
                    {
                        Infragistics.Windows.DataPresenter.DataRecord dr = GridParent.Records[j] as Infragistics.Windows.DataPresenter.DataRecord;
                        // Unchecked case box compares lowercased copies of both strings, so "Abc"
                        // matches "aBC". Checked uses an exact-case Contains. An empty search text
                        // is contained in every string, so every cell in a visible field is
                        // listed.
                        if (!chkCase.IsChecked.Value)
                        {
                            if (dr.Cells[c].Value.ToString().ToLower().Contains(txtFind.Text.ToLower()))
                                index.Add(j.ToString() + "," + c.ToString());
                        }
                        else
                        {
                            if (dr.Cells[c].Value.ToString().Contains(txtFind.Text))
                                index.Add(j.ToString() + "," + c.ToString());
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Interaction logic for FrmRegisterF1.xaml
    /// </summary>
    public partial class FrmRegisterF1 : Form
    {
        /// <summary>
        /// Starts with keyboard focus in the txtLinktuong_doi box.
        /// </summary>
        public FrmRegisterF1()
        {
            InitializeComponent();
            txtLinktuong_doi.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
    /// <summary>
    /// Interaction logic for FrmSaveTemplate.xaml
    /// </summary>
    public partial class FrmSaveTemplate : Form
    {
        /// <summary>
        /// Templates for the dialog's language, shown in GrdTemplate so an existing name can be
        /// picked.
        /// </summary>
        DataTable tbLstTemplate;
        private string languageId;
        private string newTemplatePath;
        /// <summary>
        /// Loads dmtemplate rows whose languageid matches with LIKE, so % or _ in the id act as SQL
        /// wildcards. newTemplatePath is the local file later uploaded under the chosen name.
        /// </summary>
        public FrmSaveTemplate(SysLib.SysObject _sysObj, string _languageId, string _newTemplatePath)
        {
            this.InitializeComponent();
            languageId = _languageId;
            newTemplatePath = _newTemplatePath;
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "SELECT a.file_name, a.dien_giai, a.dien_giai2 FROM dmtemplate a WHERE languageid LIKE @languageid";
            cmd.Parameters.Add(new SqlParameter("@languageid", SqlDbType.NVarChar)).Value = languageId;
            tbLstTemplate = Sql.ExcuteReader(cmd).Tables[0];
            GrdTemplate.DataSource = tbLstTemplate.DefaultView;
            txtTemplateName.Focus();
        }

        /// <summary>
        /// Adds ".xml" unless the name already ends with it in any letter case: "report" becomes
        /// "report.xml", while "A.XML" stays. The dialog closes after the upload attempt whatever
        /// its result.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            string fileName = txtTemplateName.Text;
            if (!fileName.ToLower().EndsWith(".xml"))
                fileName += ".xml";
            UploadData(fileName);
            this.Close();
        }

        /// <summary>
        /// Both commands share one connection and transaction, so the file row and the template row
        /// are committed or rolled back together. On any exception the error is logged and the
        /// transaction rolled back, and the connection is closed in every case.
        /// </summary>
        private void UploadData(string file_name)
        {
            SqlConnection cnn = new SqlConnection(StartupBase.SysObj.M_ConnectString);
            cnn.Open();

            SqlTransaction tran = cnn.BeginTransaction();

            SqlCommand sql = new SqlCommand();
            sql.Transaction = tran;
            sql.Connection = cnn;
            SqlCommand sqlF = new SqlCommand();
            sqlF.Transaction = tran;
            sqlF.Connection = cnn;
            try
            {
                // Hash and bytes are read before any database change, so a failure to read the
                // file ends in rollback before anything is written.
                string hash_code = Sys.Data.GetMD5HashFromFile(newTemplatePath);
                byte[] file_contain = Sys.Data.ReadAllBytes(newTemplatePath);

                // Finds an existing template under the fixed ".\Template" path with this file
                // name, bringing its stt_mau and languageid for the branch below.
                sql.CommandText = "Select Top 1 a.stt_mau ,b.*, a.languageid FROM dmtemplate a INNER JOIN dmfile b ON a.path = b.path AND a.file_name = b.file_name WHERE b.path LIKE '.\\Template' AND b.file_name = @file_name";
                sql.Parameters.Add(new SqlParameter("@file_name", SqlDbType.NVarChar)).Value = file_name;
                SqlDataAdapter adap = new SqlDataAdapter(sql);
                DataTable dtCheck = new DataTable();
                adap.Fill(dtCheck);

                int count = dtCheck.Rows.Count;
                int stt = -1;
                // New name: inserts the file row, numbers the template one above the current
                // highest stt_mau, then inserts the template row with the description boxes.
                // Example: a highest stt_mau of 14 gives the new template 15.
                if (count == 0)
                {
                    sqlF.CommandText = "INSERT INTO dmfile([start_up],[path],[file_name],[file_group],[hash_code],[file_contain],[is_zip],[is_obfuscator],[date_time],[host]) VALUES(@start_up,@path,@file_name,@file_group,@hash_code,@file_contain,@is_zip,@is_obfuscator,@date_time,@host)";
                    sqlF.Parameters.Add(new SqlParameter("@start_up", SqlDbType.Int)).Value = 0;
                    sqlF.Parameters.Add(new SqlParameter("@path", SqlDbType.NVarChar)).Value = ".\\Template"; ;
                    sqlF.Parameters.Add(new SqlParameter("@file_name", SqlDbType.NVarChar)).Value = file_name;
                    sqlF.Parameters.Add(new SqlParameter("@file_group", SqlDbType.NVarChar)).Value = "";
                    sqlF.Parameters.Add(new SqlParameter("@hash_code", SqlDbType.NVarChar)).Value = hash_code;
                    sqlF.Parameters.Add(new SqlParameter("@file_contain", SqlDbType.Image)).Value = file_contain;
                    sqlF.Parameters.Add(new SqlParameter("@is_zip", SqlDbType.Int)).Value = 0;
                    sqlF.Parameters.Add(new SqlParameter("@is_obfuscator", SqlDbType.Int)).Value = 0;
                    sqlF.Parameters.Add(new SqlParameter("@date_time", SqlDbType.SmallDateTime)).Value = DateTime.Now;
                    sqlF.Parameters.Add(new SqlParameter("@host", SqlDbType.NVarChar)).Value = Environment.MachineName;
                    sqlF.ExecuteNonQuery();

                    SqlCommand numCom = new SqlCommand("SELECT MAX(stt_mau) FROM dmtemplate");
                    stt = (int)Sql.ExcuteScalar(numCom);
                    stt++;

                    SqlCommand cmd = new SqlCommand();
                    cmd.Transaction = tran;
                    cmd.Connection = cnn;
                    cmd.CommandText = "INSERT INTO dmtemplate(stt_mau,languageid,path,file_name,dien_giai,dien_giai2) VALUES(@stt_mau,@languageid,@path,@file_name,@dien_giai,@dien_giai2)";
                    cmd.Parameters.Add(new SqlParameter("@stt_mau", SqlDbType.Int)).Value = stt;
                    cmd.Parameters.Add(new SqlParameter("@languageid", SqlDbType.NVarChar)).Value = languageId;
                    cmd.Parameters.Add(new SqlParameter("@path", SqlDbType.VarChar)).Value = ".\\Template";
                    cmd.Parameters.Add(new SqlParameter("@file_name", SqlDbType.VarChar)).Value = file_name;
                    cmd.Parameters.Add(new SqlParameter("@dien_giai", SqlDbType.NVarChar)).Value = txtDescription.Text;
                    cmd.Parameters.Add(new SqlParameter("@dien_giai2", SqlDbType.NVarChar)).Value = txtDescription2.Text;
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // The name exists: under another language only a message is shown, and nothing
                    // is written. Under the same language, the file's hash and bytes and the
                    // template's descriptions are replaced after a Yes answer. If the answer is
                    // No, stt stays -1.
                    if (!dtCheck.Rows[0]["languageid"].Equals(languageId))
                    {
                        MessageBox.Show("File already exists with another languageId!");
                    }
                    else if (MessageBox.Show("File already exists. Do you want to replace the exisiting file?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        // The existing template's number is reused, so its options in
                        // templateoptions remain linked.
                        stt = Convert.ToInt16(dtCheck.Rows[0]["stt_mau"].ToString());
                        // Both updates run as one batch. The template update repeats the file name
                        // under a second parameter name, @file_name2, with the same value.
                        sqlF.CommandText = "UPDATE dmfile SET [hash_code] = @hash_code, [file_contain] = @file_contain where path LIKE '.\\Template' AND file_name = @file_name;UPDATE dmtemplate SET [dien_giai] = @dien_giai, [dien_giai2] = @dien_giai2 where languageid LIKE @languageid AND path LIKE '.\\Template' AND file_name = @file_name2";
                        sqlF.Parameters.Add(new SqlParameter("@file_name", SqlDbType.NVarChar)).Value = file_name;
                        sqlF.Parameters.Add(new SqlParameter("@hash_code", SqlDbType.NVarChar)).Value = hash_code;
                        sqlF.Parameters.Add(new SqlParameter("@file_contain", SqlDbType.Image)).Value = file_contain;
                        sqlF.Parameters.Add(new SqlParameter("@languageid", SqlDbType.NVarChar)).Value = languageId;
                        sqlF.Parameters.Add(new SqlParameter("@file_name2", SqlDbType.NVarChar)).Value = file_name;
                        sqlF.Parameters.Add(new SqlParameter("@dien_giai", SqlDbType.NVarChar)).Value = txtDescription.Text;
                        sqlF.Parameters.Add(new SqlParameter("@dien_giai2", SqlDbType.NVarChar)).Value = txtDescription2.Text;
                        sqlF.ExecuteNonQuery();


                    }
                }
                // Commits even when nothing was written; stt is set only after an insert or a
                // confirmed replace, so only then does the option dialog open.
                tran.Commit();
                if (stt != -1)
                {
                    FrmTemplateOption frm = new FrmTemplateOption(StartupBase.SysObj, stt);
                    frm.TemplateFilename = file_name;
                    frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                tran.Rollback();
            }
            finally
            {
                cnn.Close();
            }
        }

        /// <summary>
        /// Fills the name box from the activated row only when the box is empty or whitespace, so a
        /// typed name is never overwritten. Non-data records such as group rows are ignored.
        /// </summary>
        private void GrdTemplate_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            if ((GrdTemplate.ActiveRecord != null) && (GrdTemplate.ActiveRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord))
            {
                if (string.IsNullOrEmpty(txtTemplateName.Text.Trim()))
                {
                    txtTemplateName.Text = (GrdTemplate.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["file_name"].Value.ToString();
                }
            }
        }

    }
    /// <summary>
    /// Interaction logic for FrmTemplateOption.xaml
    /// </summary>
    public partial class FrmTemplateOption : Form
    {
        /// <summary>
        /// File name written into each saved option row; when null, an empty string is stored
        /// instead.
        /// </summary>
        public string TemplateFilename { get; set; }
        private int stt;
        /// <summary>
        /// Lists every option flagged isTemplateOptions = 1, left-joined with the values stored for
        /// this template number. An option with no stored value shows an empty string, so the grid
        /// has a row to edit for each option.
        /// </summary>
        public FrmTemplateOption(SysLib.SysObject sysObj, int stt_mau)
        {
            this.InitializeComponent();
            this.stt = stt_mau;
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "SELECT a.name,a.descript, CASE WHEN b.value IS NULL THEN '' ELSE b.value END as value FROM options a LEFT JOIN templateoptions b ON (a.name = b.name AND stt_mau LIKE @stt_mau) WHERE a.isTemplateOptions = 1";
            cmd.Parameters.Add("@stt_mau", SqlDbType.Int).Value = stt_mau;
            DataTable tbOptions = Sql.ExcuteReader(cmd).Tables[0];
            GrdOptions.DataSource = tbOptions.DefaultView;
        }

        /// <summary>
        /// Rebuilds the template's options from scratch in one command: a DELETE of all rows for
        /// stt, then one INSERT per grid row whose value is non-empty after trimming. Clearing a
        /// value therefore removes that option. Errors are logged, and the dialog closes either
        /// way.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                string sql = "DELETE FROM templateoptions WHERE stt_mau = @stt_mau; ";
                SqlCommand cmd = new SqlCommand();
                cmd.Parameters.Add("@stt_mau", SqlDbType.Int).Value = stt;
                cmd.Parameters.Add("@file_name", SqlDbType.NVarChar).Value = (object)TemplateFilename ?? "";
                for (int i = 0; i < GrdOptions.Records.Count; i++)
                {
                    DataRowView drv = (GrdOptions.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView;
                    if (drv["value"] != DBNull.Value && !string.IsNullOrEmpty(drv["value"].ToString().Trim()))
                    {
                        // Parameter names carry the record index, as in @name3 and @value3, so
                        // each INSERT in the batch has its own values. @stt_mau and @file_name are
                        // shared by all of them.
                        sql += "INSERT INTO templateoptions(stt_mau,name,value, file_name) VALUES(@stt_mau,@name" + i + ",@value" + i + ",@file_name) ;";
                        cmd.Parameters.Add("@name" + i, SqlDbType.NVarChar).Value = drv["name"].ToString();
                        cmd.Parameters.Add("@value" + i, SqlDbType.NVarChar).Value = drv["value"].ToString();
                    }
                }
                cmd.CommandText = sql;
                Sql.ExcuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            this.Close();
        }
    }

}
