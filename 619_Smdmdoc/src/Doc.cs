/*
 * Stores and fetches file attachments in the dmdoc and dmdoc2 tables. Attachments are picked with
 * an open dialog and uploaded through Dmdoc, saved to a path the user picks, or written into the
 * user's Personal folder and opened. Methods without a suffix key rows by stt_rec, and on upload
 * by ma_ct too; the methods ending in 2 key rows by ma_dm and ma. A Doc instance holds matching
 * arrays of document ids and file names and converts them to and from carriage-return-separated
 * strings. Open and Open2 first call SynchroFile or SynchroFile2, which reuse a local copy whose
 * hash equals the stored hash_code before writing a new one.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Diagnostics;
using Microsoft.Win32;
using JalroTra;
using static JalroTra.Sys;
using System.Windows;
using System.Data.SqlClient;

namespace Smdmdoc {
    /// <summary>
    /// Ids[i] and FileNames[i] describe the same attachment when the Doc is built by the upload
    /// methods, because both arrays are read from the same rows in the same order.
    /// </summary>
    public sealed class Doc {
        /// <summary>
        /// Being private, this constructor leaves every public way to build a Doc going through one
        /// of the data-taking constructors.
        /// </summary>
        private Doc() { }
        private int[] Ids = null;
        private string[] FileNames = null;
        public Doc(int[] ids, string[] filenames) {
            Ids = ids;
            FileNames = filenames;
        }
        /// <summary>
        /// Reverses Doc_Ids and Doc_FileNames by splitting on '\r'. Trim also removes a '\n' left
        /// over from "\r\n" line breaks, so "5\r\n7" still yields the pieces "5" and "7".
        /// </summary>
        public Doc(string ids, string filenames) {
            Ids = ids.Split('\r').Select(x => Data.TryToInt(x.Trim())).ToArray();
            FileNames = filenames.Split('\r').Select(x => x.Trim()).ToArray();
        }
        /// <summary>
        /// Joins the ids with '\r', so [5, 7] becomes "5\r7". A null or empty array gives ""
        /// instead of throwing.
        /// </summary>
        public string Doc_Ids {
            get {
                if (Ids == null || Ids.Length == 0) return "";
                return string.Join("\r", Ids.Select(x => x.ToString()).ToArray());
            }
        }
        public string Doc_FileNames {
            get {
                if (FileNames == null || FileNames.Length == 0) return "";
                return string.Join("\r", FileNames);
            }
        }
        /// <summary>
        /// Returns the stored array itself, not a copy, or a new empty array when there is none, so
        /// callers never receive null.
        /// </summary>
        public int[] Doc_Id_List {
            get {
                if (Ids == null || Ids.Length == 0) return new int[0];
                return Ids;
            }
        }
        public string[] Doc_File_List {
            get {
                if (FileNames == null || FileNames.Length == 0) return new string[0];
                return FileNames;
            }
        }

        /// <summary>
        /// Joins two '\r'-separated lists without a stray separator: "5" and "7\r9" give "5\r7\r9",
        /// and if either side is null or empty the other is returned unchanged.
        /// </summary>
        public static string Concat(string str1, string str2) {
            if (string.IsNullOrEmpty(str1)) return str2;
            if (string.IsNullOrEmpty(str2)) return str1;
            return string.Join("\r", new string[] { str1, str2 });
        }
        /// <summary>
        /// Returns null when the dialog is cancelled, when every chosen file is reported by
        /// Dmdoc.HasExisted, or when the upload returns no rows. Otherwise it returns the ids and
        /// names of the rows Dmdoc.Upload returned.
        /// </summary>
        public static Doc GetFiles(string stt_rec, string ma_ct) {
            OpenFileDialog myOFD = new OpenFileDialog();
            myOFD.Multiselect = true;
            myOFD.Filter = "Xml files (*.xml)|*.xml|PDF files (*.pdf)|*.pdf|Excel files (*.xls;*.xlsx)|*.xls;*.xlsx|All files (*.*)|*.*";
            // FilterIndex counts from 1, so 4 preselects the "All files" entry.
            myOFD.FilterIndex = 4;
            myOFD.RestoreDirectory = true;
            // ShowDialog returns a bool?, so only an explicit true continues.
            if (myOFD.ShowDialog() != true) return null;
            var filepaths = myOFD.FileNames;
            if (filepaths == null || filepaths.Length == 0) return null;
            var dupfiles = Dmdoc.HasExisted(stt_rec, filepaths);
            // Duplicates are matched on the bare file name, ignoring case: "C:\a\Report.PDF" is
            // dropped when HasExisted lists "report.pdf".
            if (dupfiles != null && dupfiles.Length > 0) filepaths = filepaths.Where(a => !dupfiles.Any(b => b.Equals(Path.GetFileName(a), StringComparison.OrdinalIgnoreCase))).ToArray();
            if (!filepaths.Any()) return null;
            DataTable data = Dmdoc.Upload(stt_rec, ma_ct, filepaths);
            if (data == null || data.Rows.Count == 0) return null;
            // Rows are grouped by stt_rec and only the first group is kept, so if the upload
            // result held rows for several stt_rec values, only the first one's ids and names end
            // up in the Doc.
            var r = (from s in data.Rows.Cast<DataRow>().GroupBy(x => x["stt_rec"].ToString()).ToArray()
                     select new {
                         Ids = (from a in s select Data.ToInt(a["doc_id"])).ToArray(),
                         FileNames = (from a in s select a["file_name"].ToString()).ToArray()
                     }).FirstOrDefault();
            if (r == null) return null;
            return new Doc(r.Ids, r.FileNames);
        }
        public static Doc UploadFiles(string stt_rec, string ma_ct, string[] filenames) { return UploadFiles(stt_rec, ma_ct, filenames, null); }
        /// <summary>
        /// Skips the dialog and the duplicate check and passes newnames straight to Dmdoc.Upload.
        /// Null is returned for an empty list or an empty result.
        /// </summary>
        public static Doc UploadFiles(string stt_rec, string ma_ct, string[] filenames, string[] newnames) {
            if (filenames == null || filenames.Length == 0) return null;
            DataTable data = Dmdoc.Upload(stt_rec, ma_ct, filenames, newnames);
            if (data == null || data.Rows.Count == 0) return null;
            // Sorting by file_name and then grouping on the constant 1 puts every row into one
            // group, so the returned ids follow file-name order.
            var r = (from s in data.Rows.Cast<DataRow>().OrderBy(o => o["file_name"]).GroupBy(x => 1).ToArray()
                     select new {
                         Ids = (from a in s select Data.ToInt(a["doc_id"])).ToArray(),
                         FileNames = (from a in s select a["file_name"].ToString()).ToArray()
                     }).FirstOrDefault();
            if (r == null) return null;
            return new Doc(r.Ids, r.FileNames);
        }
        /// <summary>
        /// Follows the same steps as GetFiles, but for dmdoc2 keyed by ma_dm and ma, using
        /// HasExisted2 and Upload2 and grouping the result by ma.
        /// </summary>
        public static Doc GetFiles2(string ma_dm, string ma) {
            OpenFileDialog myOFD = new OpenFileDialog();
            myOFD.Multiselect = true;
            myOFD.Filter = "Xml files (*.xml)|*.xml|PDF files (*.pdf)|*.pdf|Excel files (*.xls;*.xlsx)|*.xls;*.xlsx|All files (*.*)|*.*";
            myOFD.FilterIndex = 4;
            myOFD.RestoreDirectory = true;
            if (myOFD.ShowDialog() != true) return null;
            var filepaths = myOFD.FileNames;
            if (filepaths == null || filepaths.Length == 0) return null;
            var dupfiles = Dmdoc.HasExisted2(ma_dm, ma, filepaths);
            if (dupfiles != null && dupfiles.Length > 0) filepaths = filepaths.Where(a => !dupfiles.Any(b => b.Equals(Path.GetFileName(a), StringComparison.OrdinalIgnoreCase))).ToArray();
            if (!filepaths.Any()) return null;
            DataTable data = Dmdoc.Upload2(ma_dm, ma, filepaths);
            if (data == null || data.Rows.Count == 0) return null;
            var r = (from s in data.Rows.Cast<DataRow>().GroupBy(x => x["ma"].ToString()).ToArray()
                     select new {
                         Ids = (from a in s select Data.ToInt(a["doc_id"])).ToArray(),
                         FileNames = (from a in s select a["file_name"].ToString()).ToArray()
                     }).FirstOrDefault();
            if (r == null) return null;
            return new Doc(r.Ids, r.FileNames);
        }
        /// <summary>
        /// Reads one dmdoc row and writes its stored bytes to a path the user picks. It returns
        /// silently when there is no row, no content or a blank name, and any exception is shown in
        /// a message box.
        /// </summary>
        public static void SaveAs(string stt_rec, int doc_id) {
            try {
                SqlCommand cmd = new SqlCommand("SELECT file_name,file_contain FROM dmdoc WHERE stt_rec = @Stt_rec AND doc_id = @Doc_id;");
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
                cmd.Parameters.Add("@Doc_id", SqlDbType.Int).Value = doc_id;
                DataSet ds = Sql.ExcuteReader(cmd);
                if (ds == null || ds.Tables.Count == 0) return;
                DataTable data = ds.Tables[0];
                // Column 1 is file_contain; DBNull there means no bytes are stored, so there is
                // nothing to save.
                if (data.Rows.Count == 0 || data.Rows[0][1] == DBNull.Value) return;
                string filename = data.Rows[0][0].ToString().Trim();
                if (string.IsNullOrEmpty(filename)) return;
                string ext = Path.GetExtension(filename);
                filename = Path.GetFileNameWithoutExtension(filename);
                SaveFileDialog myOFD = new SaveFileDialog();
                myOFD.Filter = "Xml files (*.xml)|*.xml|Web files (*.html)|*.html|PDF files (*.pdf)|*.pdf|Excel files (*.xls;*.xlsx)|*.xls;*.xlsx|All files (*.*)|*.*";
                myOFD.FileName = filename;
                //get filter index
                string[] filters = myOFD.Filter.Split('|');
                // Splitting the filter on '|' alternates descriptions and patterns, so element i
                // belongs to the 1-based filter (i + 1) / 2. Scanning from the end hits the
                // pattern before its description: for ".pdf", element 5 "*.pdf" gives 3. An empty
                // extension is contained in every element, so the last one, "*.*", wins: (9 + 1) /
                // 2 = 5. When no element contains ext, for example with different letter case,
                // ifilter stays -1.
                int ifilter = -1;
                for (int i = filters.Length - 1; i >= 0; i--) {
                    if (!filters[i].Contains(ext)) continue;
                    ifilter = (i + 1) / 2;
                    break;
                }
                //save file
                myOFD.FilterIndex = ifilter;
                // DefaultExt and AddExtension append the stored extension when the user types a
                // name without one.
                myOFD.DefaultExt = ext;
                myOFD.AddExtension = true;
                myOFD.RestoreDirectory = true;
                if (myOFD.ShowDialog() != true) return;
                // The stored bytes are written unchanged, replacing any file already at the chosen
                // path.
                File.WriteAllBytes(myOFD.FileName, (byte[])data.Rows[0][1]);
            }
            catch (Exception err) {
                MessageBox.Show(err.Message);
            }
        }
        /// <summary>
        /// Mirrors SaveAs for a dmdoc2 row matched on ma, ma_dm and doc_id.
        /// </summary>
        public static void SaveAs2(string ma_dm, string ma, int doc_id) {
            try {
                SqlCommand cmd = new SqlCommand("SELECT file_name,file_contain FROM dmdoc2 WHERE ma =  @Ma AND ma_dm = @Ma_dm AND doc_id = @Doc_id;");
                cmd.Parameters.Add("@Ma", SqlDbType.VarChar).Value = ma;
                cmd.Parameters.Add("@Ma_dm", SqlDbType.VarChar).Value = ma_dm;
                cmd.Parameters.Add("@Doc_id", SqlDbType.Int).Value = doc_id;
                DataSet ds = Sql.ExcuteReader(cmd);
                if (ds == null || ds.Tables.Count == 0) return;
                DataTable data = ds.Tables[0];
                if (data.Rows.Count == 0 || data.Rows[0][1] == DBNull.Value) return;
                string filename = data.Rows[0][0].ToString().Trim();
                if (string.IsNullOrEmpty(filename)) return;
                string ext = Path.GetExtension(filename);
                filename = Path.GetFileNameWithoutExtension(filename);
                SaveFileDialog myOFD = new SaveFileDialog();
                // This filter has no Web entry, so indexes differ from SaveAs: ".pdf" sits in
                // element 3 and maps to 2.
                myOFD.Filter = "Xml files (*.xml)|*.xml|PDF files (*.pdf)|*.pdf|Excel files (*.xls;*.xlsx)|*.xls;*.xlsx|All files (*.*)|*.*";
                myOFD.FileName = filename;
                //get filter index
                string[] filters = myOFD.Filter.Split('|');
                int ifilter = -1;
                for (int i = filters.Length - 1; i >= 0; i--) {
                    if (!filters[i].Contains(ext)) continue;
                    ifilter = (i + 1) / 2;
                    break;
                }
                //save file
                myOFD.FilterIndex = ifilter;
                myOFD.DefaultExt = ext;
                myOFD.AddExtension = true;
                myOFD.RestoreDirectory = true;
                if (myOFD.ShowDialog() != true) return;
                File.WriteAllBytes(myOFD.FileName, (byte[])data.Rows[0][1]);
            }
            catch (Exception err) {
                MessageBox.Show(err.Message);
            }
        }
        /// <summary>
        /// These support files are copied beside html documents, from the application folder rather
        /// than from the database.
        /// </summary>
        private static readonly string[] JsAndImgFiles =
"details.js;sign-check.jpg;viewinvoice-bg.jpg".Split(';');//Load file from sourece Js and Img (instead db_table)
        /// <summary>
        /// Copies each listed file from the Hddv folder under Env.AppPath into destFolder, only
        /// when the source exists and the destination does not, so existing copies are never
        /// overwritten. Errors are swallowed so a failed copy does not stop the document from
        /// opening.
        /// </summary>
        private static void SynchroJsAndImgFiles(string destFolder) {
            try {
                //Load file from folder
                string srcFolder = Path.Combine(Env.AppPath, "Hddv"); string srcPath, destPath;
                //Synchronous all Js and Img file
                foreach (string filename in JsAndImgFiles) {
                    srcPath = Path.Combine(srcFolder, filename);
                    destPath = Path.Combine(destFolder, filename);
                    if (File.Exists(srcPath) && !File.Exists(destPath)) File.Copy(srcPath, destPath);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Returns a local path holding the stored content of one dmdoc row, or "" when the row or
        /// its content is missing or an error occurs. The content is only fetched when no reusable
        /// copy is found.
        /// </summary>
        public static string SynchroFile(string stt_rec, int doc_id) {
            try {
                SqlCommand cmd = new SqlCommand("SELECT file_name,hash_code FROM dmdoc WHERE stt_rec = @Stt_rec AND doc_id = @Doc_id;");
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
                cmd.Parameters.Add("@Doc_id", SqlDbType.Int).Value = doc_id;
                // Tables[0] is read without a check; a failure here is caught below and shown as a
                // message.
                DataSet ds = Sql.ExcuteReader(cmd); DataTable data = ds.Tables[0];
                if (data.Rows.Count == 0) return "";//Row not found
                DataRow r = data.Rows[0];
                string hashCode = r["hash_code"].ToString();
                //Check exist
                string filename = r["file_name"].ToString().Trim();
                string rootPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string file = Path.GetFileNameWithoutExtension(filename);
                string ext = Path.GetExtension(filename);
                filename = Path.Combine(rootPath, Path.GetFileName(filename));
                // Example for "a.pdf": if it exists with another hash, the name becomes "a_1.pdf",
                // and the first name that does not exist ends the loop and receives the content.
                // After 99 renames the loop stops, and name_99 is written without a hash check.
                for (int k = 1; k < 100 && File.Exists(filename); k++) {
                    string hashCodeExists = JalroTra.Sys.Data.GetMD5HashFromFile(filename);
                    // A file whose hash equals hash_code already holds this content, so its path
                    // is returned and nothing is written.
                    if (hashCodeExists == hashCode) return filename;//Old file exists
                    //Change filename
                    filename = Path.Combine(rootPath, string.Format("{0}_{1}{2}", file, k, ext));
                }
                //Loaf file from db_table
                cmd = new SqlCommand("SELECT file_contain FROM dmdoc WHERE stt_rec = @Stt_rec AND hash_code = @Hash_code;");
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
                cmd.Parameters.Add("@Hash_code", SqlDbType.VarChar).Value = hashCode;
                object bs = Sql.ExcuteScalar(cmd);
                if (bs == null || bs == DBNull.Value) return "";//Not found file content in data
                //Save file for old file (create folder if not exists)
                string destFolder = Path.GetDirectoryName(filename);
                // Creates the target folder first, because WriteAllBytes fails when the folder is
                // missing.
                if (!Directory.Exists(destFolder)) Directory.CreateDirectory(destFolder);
                File.WriteAllBytes(filename, (byte[])bs);//WriteAllText: Byte[] to string so wrong data error file
                //Copy Js and Img from resource
                if (ext.Equals(".html", StringComparison.OrdinalIgnoreCase)) SynchroJsAndImgFiles(rootPath);
                return filename;
            }
            catch (Exception err) {
                MessageBox.Show(err.Message);
                return "";
            }
        }
        /// <summary>
        /// Mirrors SynchroFile for dmdoc2 rows keyed by ma_dm and ma, using the same renaming loop,
        /// but copies no support files.
        /// </summary>
        public static string SynchroFile2(string ma_dm, string ma, int doc_id) {
            try {
                SqlCommand cmd = new SqlCommand("SELECT file_name,hash_code FROM dmdoc2 WHERE ma =  @Ma AND ma_dm = @Ma_dm AND doc_id = @Doc_id;");
                cmd.Parameters.Add("@Ma", SqlDbType.VarChar).Value = ma;
                cmd.Parameters.Add("@Ma_dm", SqlDbType.VarChar).Value = ma_dm;
                cmd.Parameters.Add("@Doc_id", SqlDbType.Int).Value = doc_id;
                DataSet ds = Sql.ExcuteReader(cmd); DataTable data = ds.Tables[0];
                if (data.Rows.Count == 0) return "";//Row not found
                DataRow r = data.Rows[0];
                string hashCode = r["hash_code"].ToString();
                //Check exist
                string filename = r["file_name"].ToString().Trim();
                string rootPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string file = Path.GetFileNameWithoutExtension(filename);
                string ext = Path.GetExtension(filename);
                filename = Path.Combine(rootPath, Path.GetFileName(filename));
                for (int k = 1; k < 100 && File.Exists(filename); k++) {
                    string hashCodeExists = JalroTra.Sys.Data.GetMD5HashFromFile(filename);
                    if (hashCodeExists == hashCode) return filename;//Old file exists
                    //Change filename
                    filename = Path.Combine(rootPath, string.Format("{0}_{1}{2}", file, k, ext));
                }
                //Loaf file from db_table
                cmd = new SqlCommand("SELECT file_contain FROM dmdoc2 WHERE ma =  @Ma AND ma_dm = @Ma_dm AND hash_code = @Hash_code;");
                cmd.Parameters.Add("@Ma", SqlDbType.VarChar).Value = ma;
                cmd.Parameters.Add("@Ma_dm", SqlDbType.VarChar).Value = ma_dm;
                cmd.Parameters.Add("@Hash_code", SqlDbType.VarChar).Value = hashCode;
                object bs = Sql.ExcuteScalar(cmd);
                if (bs == null || bs == DBNull.Value) return "";//Not found file content in data
                //Save file for old file (create folder if not exists)
                string destFolder = Path.GetDirectoryName(filename);
                if (!Directory.Exists(destFolder)) Directory.CreateDirectory(destFolder);
                File.WriteAllBytes(filename, (byte[])bs);
                return filename;
            }
            catch (Exception err) {
                MessageBox.Show(err.Message);
                return "";
            }
        }
        /// <summary>
        /// Gets or creates the local copy and hands its path to Process.Start; an empty result from
        /// SynchroFile means nothing is started.
        /// </summary>
        public static void Open(string stt_rec, int doc_id) {
            string filename = SynchroFile(stt_rec, doc_id);
            if (string.IsNullOrEmpty(filename)) return;
            Process.Start(filename);
        }
        /// <summary>
        /// Does the same for dmdoc2 through SynchroFile2.
        /// </summary>
        public static void Open2(string ma_dm, string ma, int doc_id) {
            string filename = SynchroFile2(ma_dm, ma, doc_id);
            if (string.IsNullOrEmpty(filename)) return;
            Process.Start(filename);
        }
    }
}
