/*
 * Exports stored report layouts to a chosen folder, translates their captions into English through
 * the languagedictionary table, and can store the translated copies back in dmbc. The folder is
 * remembered in the current user's registry. For each layout picked by the first query, a
 * thread-pool work item writes the layout to disk, translates it, saves it again and queues a copy
 * row for upload. The UI thread waits on one ManualResetEvent per layout, then writes captions
 * with no dictionary entry to LanguageReport.xls. If upload is ticked and no work item failed, all
 * lan 1 rows are replaced in one transaction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Net;
using DevExpress.XtraReports.UI;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Threading;
using DevExpress.Utils;

namespace ManageFile
{
    /// <summary>
    /// Interaction logic for FrmGenerateReport.xaml
    /// </summary>
    public partial class FrmGenerateReport : Window
    {
        public FrmGenerateReport()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Fills the folder box as soon as the window opens, so the last folder used is offered
        /// again.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GetRegistryOptions();
        }
        /// <summary>
        /// If the key does not exist, the text box keeps its XAML value; a missing reportFolder
        /// value becomes an empty string through Convert.ToString.
        /// </summary>
        private void GetRegistryOptions()
        {
            RegistryKey theKey = Registry.CurrentUser.OpenSubKey("Software\\Fast\\ManageFile", true);
            if (theKey != null)
            {
                txtPath.Text = Convert.ToString(theKey.GetValue("reportFolder"));
                theKey.Close();
            }
        }
        /// <summary>
        /// Opens the key for writing, or creates it on first use, then stores the folder; if
        /// creation returns null, nothing is saved.
        /// </summary>
        private void SetRegistryOptions(string workingFolder)
        {
            RegistryKey theKey = Registry.CurrentUser.OpenSubKey("Software\\Fast\\ManageFile", true);

            if (theKey == null)
            {
                theKey = Registry.CurrentUser.CreateSubKey("Software\\Fast\\ManageFile", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (theKey == null) return;
            }
            theKey.SetValue("reportFolder", workingFolder, RegistryValueKind.String);
            theKey.Close();
        }
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Confirmation is asked only when uploading, because the upload deletes every existing
            // lan 1 row in dmbc.
            if (ckUpload.IsChecked == true)
            {
                if (MessageBox.Show("Do you want replace English reports?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No) return;
            }
            // The folder is saved before the empty check below, so an empty path is also
            // remembered.
            SetRegistryOptions(txtPath.Text);
            if (!string.IsNullOrEmpty(txtPath.Text))
            {
                // The same connection is used twice: opened and closed here to read, then reopened
                // further down for the upload transaction.
                SqlConnection conn = new SqlConnection(App.M_Connect_String);
                try
                {
                    DataTable tbFileGetVersion = new DataTable();
                    DataTable tbFileUploading = new DataTable();
                    DataTable tbLanguageDictionary = new DataTable();
                    conn.Open();
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = conn;
                    // The first result set holds, for each mau/lan/report group of rows that have
                    // layout data, mau_tu_in 0 and lan 0, only the row with the highest id; the
                    // second is the whole dictionary.
                    cmd.CommandText = "select * from dmbc where id in (SELECT max(id) from dmbc where rpt_data is not null AND mau_tu_in = 0 AND lan = 0 group by [mau],[lan],[report]); SELECT * FROM languagedictionary ";

                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    tbFileGetVersion = ds.Tables[0];
                    // Clone copies only the schema, so the upload rows have exactly the columns of
                    // the selected dmbc rows, which lets the bulk copy map columns by name.
                    tbFileUploading = tbFileGetVersion.Clone();
                    tbLanguageDictionary = ds.Tables[1];
                    conn.Close();
                    if (tbFileGetVersion.Rows.Count > 0)
                    {
                        // One event per layout; each work item signals its own event and the wait
                        // below blocks the UI thread until all have finished.
                        ManualResetEvent[] doneEvents = new ManualResetEvent[tbFileGetVersion.Rows.Count];
                        // Captured by every work item; any exception sets it, which stops the
                        // upload but not the Excel export.
                        bool anyFailed = false;
                        // Ensures a trailing backslash, so a folder typed as C:\Reports becomes
                        // C:\Reports\ before relative paths are appended.
                        string rootPath = txtPath.Text.EndsWith("\\")?txtPath.Text: txtPath.Text + "\\";
                        string destFileLanguage = rootPath + "LanguageReport.xls";
                        // Collects every caption that has no dictionary entry, with columns
                        // caption, vcaption and ecaption, for the Excel export.
                        DataSet dsExport = new DataSet("Form");
                        dsExport.Tables.Add(new DataTable("Object"));
                        dsExport.Tables[0].Columns.Add("caption", typeof(String));
                        dsExport.Tables[0].Columns.Add("vcaption", typeof(String));
                        dsExport.Tables[0].Columns.Add("ecaption", typeof(String));
                        for (int i = 0; i < tbFileGetVersion.Rows.Count; i++)
                        {
                            {
                                // A copy of i is captured, because the for loop variable is shared
                                // by all iterations and would already have moved on when the work
                                // item runs.
                                int index = i;
                                doneEvents[index] = new ManualResetEvent(false);
                                ThreadPool.QueueUserWorkItem(new WaitCallback(s => {
                                    try
                                    {
                                        DataRow dr1 = tbFileGetVersion.Rows[index];
                                        string filename = rootPath+ App.GetPathTemplateReport(dr1);
                                        // The relative path from App.GetPathTemplateReport may
                                        // contain subfolders, so they are created first.
                                        Directory.CreateDirectory(Path.GetDirectoryName(filename));
                                        byte[] buffer = (byte[])dr1["rpt_data"];
                                        // FileMode.Create overwrites any file already in the
                                        // folder with the stored layout bytes, which are then
                                        // loaded from that path.
                                        FileStream writer = new FileStream(filename, FileMode.Create);
                                        writer.Write(buffer, 0, buffer.Length);
                                        writer.Close();
                                        XtraReport report = new XtraReport();
                                        report.LoadLayout(filename);
                                        // DataTable is safe only for concurrent reads, and
                                        // SetControlsTranslate adds rows to dsExport, so
                                        // translations run one at a time.
                                        lock (dsExport)
                                        {
                                            SetControlsTranslate(report, dsExport, filename, tbLanguageDictionary, "vi|en", Encoding.UTF8);
                                        }
                                        // The translated layout overwrites the downloaded file, so
                                        // the hash and bytes read below describe the translated
                                        // version.
                                        report.SaveLayout(filename);
                                        lock (tbFileUploading)
                                        {
                                            // The copy keeps every value of the source row, takes
                                            // its title from caption2, recomputes hash and data
                                            // from the saved file, and is marked lan 1, the value
                                            // the upload deletes before inserting.
                                            DataRow dr = tbFileUploading.NewRow();
                                            dr.ItemArray = dr1.ItemArray;
                                            dr["title"] = dr["caption2"];
                                            dr["hash_code"] = App.GetMD5HashFromFile(filename);
                                            dr["rpt_data"] = App.ReadBinFileToBytes(filename);
                                            dr["lan"] = "1";
                                            tbFileUploading.Rows.Add(dr);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        anyFailed = true;
                                        MessageBox.Show(ex.Message);
                                    }
                                    // Set sits after the try/catch, so a failed layout still
                                    // signals and the wait below cannot hang on it.
                                    doneEvents[index].Set();
                                }));
                            }
                        }
                        foreach (var e1 in doneEvents) e1.WaitOne();

                        // Runs whether or not some layouts failed, so the file lists untranslated
                        // captions from every layout that got through.
                        App.ExportToExcel(dsExport.Tables[0], "caption:caption:200;vcaption:vcaption:200;ecaption:ecaption:200", "Language Report", destFileLanguage);

                        if (ckUpload.IsChecked == true && !anyFailed)
                        {
                            // The delete and the bulk insert share one transaction, so either the
                            // old lan 1 rows are fully replaced or, after a rollback, kept
                            // unchanged.
                            SqlTransaction myTrans;

                            //  Set transaction object to the Connection.  
                            conn.Open();
                            myTrans = conn.BeginTransaction();
                            // Passing the transaction makes the bulk insert part of the same
                            // commit as the delete.
                            SqlBulkCopy bulkCopy = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, myTrans);
                            try
                            {
                                cmd = new SqlCommand();
                                cmd.Connection = conn;
                                cmd.CommandText = "DELETE FROM dmbc WHERE LAN = 1";
                                cmd.Transaction = myTrans;
                                cmd.ExecuteNonQuery();
                                // Rows are sent in batches of 500; with the external transaction
                                // all batches still commit or roll back together.
                                bulkCopy.BatchSize = 500;
                                bulkCopy.DestinationTableName = "dmbc";
                                // Every column of the upload table is mapped to the dmbc column of
                                // the same name, in both directions unchanged.
                                foreach (DataColumn dc in tbFileUploading.Columns)
                                {
                                    bulkCopy.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                                }

                                bulkCopy.WriteToServer(tbFileUploading);
                                myTrans.Commit();
                                conn.Close();
                                this.Close();
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                                myTrans.Rollback();
                                conn.Close();
                            }
                        }
                        // The window closes after the export whether or not the upload ran or
                        // failed; if the first query returned no rows, it stays open.
                        this.Close();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Uses the Windows Forms folder dialog; cancelling leaves the current path unchanged.
        /// </summary>
        private void btnDlg_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtPath.Text = fbd.SelectedPath;
            }
        }
        /// <summary>
        /// Translates one report tree in place. On the report itself, quoted literals in calculated
        /// fields are translated; then each child control is visited depth-first, recursing into
        /// its children before handling the control itself. Only controls whose exact type is
        /// XRLabel, XRTableCell or XRCheckBox are changed. Captions without a dictionary entry are
        /// added to the first table of dsExport.
        /// </summary>
        private void SetControlsTranslate(object parent_control, DataSet dsExport, string filename, DataTable dsLANG, string languagePair, Encoding encoding)
        {
            {
                // Compares the exact type name, so only an object created as XtraReport itself, as
                // the caller does, has its calculated fields processed.
                if (parent_control.GetType().FullName.Equals("DevExpress.XtraReports.UI.XtraReport"))
                {
                    XtraReport parentControl = parent_control as XtraReport;
                    foreach (CalculatedField cField in parentControl.CalculatedFields)
                    {
                        string expression = cField.Expression;
                        if ((expression.Contains("'")))
                        {
                            // Splitting on apostrophes puts quoted literals at odd indexes, also
                            // when the expression starts with one. Example: "[a]+'xyz'" splits
                            // into "[a]+", "xyz", "", so stepping by 2 from 1 visits only "xyz".
                            string[] arrExpressTrans = expression.Split('\'');
                            for (int i = 1; i < arrExpressTrans.Length; i += 2)
                            {
                                string sTxtTrans = string.Empty;
                                string sENTrans = string.Empty;
                                // Dictionary matching ignores case and surrounding spaces on both
                                // sides.
                                var p = from d in dsLANG.AsEnumerable()
                                        where d.Field<String>("caption").ToLower().Trim() == arrExpressTrans[i].ToLower().Trim()
                                        select d;
                                if (p.Count() > 0)
                                {
                                    // A literal written entirely in capitals gets its English
                                    // caption in capitals, so an ecaption of Amount becomes
                                    // AMOUNT; otherwise the ecaption is used as stored.
                                    sENTrans = arrExpressTrans[i] == arrExpressTrans[i].ToUpper() ? p.First()["ecaption"].ToString().ToUpper() : p.First()["ecaption"].ToString();
                                }
                                else
                                {
                                    // An unmatched literal is logged with the same text in all
                                    // three columns and left unchanged in the expression.
                                    dsExport.Tables[0].Rows.Add(new string[] {
                                 arrExpressTrans[i],arrExpressTrans[i],arrExpressTrans[i] });
                                }
                                // sTxtTrans is only ever empty in this block, so the literal
                                // becomes the English caption when found and stays as it was
                                // otherwise.
                                arrExpressTrans[i] = !string.IsNullOrEmpty(sENTrans) ?
                                sENTrans : (!string.IsNullOrEmpty(sTxtTrans) ? sTxtTrans : arrExpressTrans[i]);
                            }
                            // Rejoining with apostrophes restores the expression, with each quoted
                            // literal replaced in its original place.
                            cField.Expression = string.Join("'", arrExpressTrans);
                        }
                    }
                }
                // Both the report and its bands and controls are XRControl, so the same walk
                // covers every nesting level.
                foreach (XRControl control in ((XRControl)parent_control).Controls)
                {
                    if (control.Controls.Count > 0) SetControlsTranslate(control, dsExport, filename, dsLANG, languagePair, encoding);
                    if (control.GetType().Equals(typeof(XRLabel)) ||
                        control.GetType().Equals(typeof(XRTableCell)) ||
                        control.GetType().Equals(typeof(XRCheckBox)))
                    {
                        // These three named controls are only renamed with a trailing 2; their
                        // text and bindings are left untouched.
                        if (control.Name == "lblten_cty")
                        {
                            control.Name = "lblten_cty2";
                        }
                        else if (control.Name == "lbldia_chi")
                        {
                            control.Name = "lbldia_chi2";
                        }
                        else if (control.Name == "lblpageinfo")
                        {
                            control.Name = "lblpageinfo2";
                        }
                        else
                        {
                            // Blank captions and any caption containing label or tablecell in any
                            // case are not translated, but their bindings are still rebuilt below.
                            if (!string.IsNullOrEmpty(control.Text.Trim()) && !control.Text.ToLower().Contains("label") && !control.Text.ToLower().Contains("tablecell"))
                            {
                                string sTxtTrans = "";
                                string sENTrans = "";
                                // Multi-line captions are translated line by line and rejoined
                                // with CRLF; empty lines are dropped, so A, blank, B becomes two
                                // lines A and B.
                                if (control.Text.Contains("\r\n"))
                                {
                                    string[] texts = control.Text.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                                    foreach (string text in texts)
                                    {
                                        var p = from d in dsLANG.AsEnumerable()
                                                where d.Field<String>("caption").ToLower().Trim() == text.ToLower().Trim()
                                                select d;
                                        if (p.Count() > 0)
                                        {
                                            if (!string.IsNullOrEmpty(sENTrans)) sENTrans += "\r\n";
                                            sENTrans += text == text.ToUpper() ? p.First()["ecaption"].ToString().ToUpper() : p.First()["ecaption"].ToString();
                                        }
                                        else
                                        {
                                            // An unmatched line is kept as written and logged with
                                            // an empty ecaption, unlike unmatched calculated-field
                                            // literals.
                                            if (!string.IsNullOrEmpty(sENTrans)) sENTrans += "\r\n";
                                            sENTrans += text;
                                            dsExport.Tables[0].Rows.Add(new string[] {
                                            text.Trim(),
                                            text.Trim(),
                                            sTxtTrans });
                                        }
                                    }
                                }
                                else
                                {
                                    // Single-line captions use the same case-insensitive lookup
                                    // and capitals rule as calculated-field literals.
                                    var p = from d in dsLANG.AsEnumerable()
                                            where d.Field<String>("caption").ToLower().Trim() == control.Text.ToLower().Trim()
                                            select d;
                                    if (p.Count() > 0)
                                    {
                                        sENTrans = control.Text == control.Text.ToUpper() ? p.First()["ecaption"].ToString().ToUpper() : p.First()["ecaption"].ToString();
                                    }
                                    else
                                    {
                                        dsExport.Tables[0].Rows.Add(new string[] {
                                    control.Text.Trim(),
                                    control.Text.Trim(),
                                    sTxtTrans });
                                    }
                                }
                                // The caption becomes the English text when one was built;
                                // otherwise the original, trimmed.
                                control.Text = !string.IsNullOrEmpty(sENTrans) ?
                                    sENTrans : (!string.IsNullOrEmpty(sTxtTrans) ? sTxtTrans : control.Text.Trim());
                            }
                            // New bindings are first collected into an array, then the whole
                            // collection is replaced in one step.
                            DevExpress.XtraReports.UI.XRBinding[] temp = new DevExpress.XtraReports.UI.XRBinding[control.DataBindings.Count];
                            for (int i = 0; i < control.DataBindings.Count; i++)
                            {
                                DevExpress.XtraReports.UI.XRBinding sourceBinding = control.DataBindings[i];
                                string dataMember = sourceBinding.DataMember;
                                if (sourceBinding.PropertyName.Equals("Text"))
                                {
                                    // Takes the last dot-separated part of the data member, or the
                                    // whole member when it has no dot.
                                    string dataMemberField = sourceBinding.DataMember.Split('.')[sourceBinding.DataMember.Split('.').Length - 1];
                                    // A Text binding whose field starts with TEN in any case is
                                    // pointed at the same name with 2 appended, so Table.ten_vt
                                    // becomes Table.ten_vt2; all other bindings are recreated
                                    // unchanged.
                                    if (dataMemberField.ToUpper().StartsWith("TEN"))
                                        dataMember = sourceBinding.DataMember.Trim() + "2";
                                }
                                DevExpress.XtraReports.UI.XRBinding newBinding = new DevExpress.XtraReports.UI.XRBinding(
                                    sourceBinding.PropertyName,
                                    sourceBinding.DataSource,
                                    dataMember,
                                    sourceBinding.FormatString);
                                temp[i] = newBinding;
                            }
                            control.DataBindings.Clear();
                            control.DataBindings.AddRange(temp);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends the text to Google Translate through a web page request and returns the text of
        /// the first span with a title attribute. CRLF is swapped for a vertical bar before the
        /// request and restored in the result. Blank input returns an empty string without any
        /// request. On any exception the message is shown and whatever result held at that moment
        /// is returned.
        /// </summary>
        private string TranslateText(string input, string languagePair, Encoding encoding)
        {
            if (string.IsNullOrEmpty(input.Trim())) return "";

            int newLinePos = -1;
            newLinePos = input.IndexOf("\r\n");
            if (newLinePos >= 0)
                input = input.Replace("\r\n", "|");

            string url = string.Format("http://www.google.com/translate_t?hl=en&ie=UTF8&text={0}&langpair={1}", input, languagePair);

            string result = string.Empty;

            try
            {
                using (WebClient webclient = new WebClient())
                {
                    webclient.Encoding = encoding;
                    result = webclient.DownloadString(url);
                }

                // Skips past the first span title attribute, then past its closing angle bracket,
                // then cuts at the next closing span, so a tag holding Hello yields Hello.
                result = result.Substring(result.IndexOf("<span title=\"") + "<span title=\"".Length);
                result = result.Substring(result.IndexOf(">") + 1);
                result = result.Substring(0, result.IndexOf("</span>"));
                if (newLinePos >= 0)
                    result = result.Replace("|", "\r\n");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return result;
        }
    }
}
