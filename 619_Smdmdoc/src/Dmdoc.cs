/*
 * Stores files as binary rows in the SQL Server tables dmdoc and dmdoc2, and removes or checks
 * them later. dmdoc rows are keyed by stt_rec and dmdoc2 rows by the pair ma_dm and ma. Within a
 * key, doc_id numbers each file. Upload reads the current highest doc_id, builds new rows in
 * memory and writes them in one bulk copy. The Delete and Clean methods remove rows by key and
 * doc_id, and HasExisted compares incoming file names with the names already stored under a key.
 */
using JalroTra;
using System;
using System.Linq;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using static JalroTra.Sys;

namespace Smdmdoc
{
    public sealed class Dmdoc
    {
        #region -- Upload -------

        /// <summary>
        /// Tải tệp lên máy chủ. Trả về bảng dữ liệu cập nhật vừa upload
        /// </summary>
        /// <param name="stt_rec">Khóa chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="srcfiles">Đường dẫn của các tệp cần upload</param>
        public static DataTable Upload(string stt_rec, string ma_ct, string[] srcfiles)
        {
            return Upload(stt_rec, ma_ct, srcfiles, null);
        }

        /// <summary>
        /// Tải tệp lên máy chủ. Trả về bảng dữ liệu cập nhật vừa upload. Hỗ trợ thay tên tệp.
        /// </summary>
        /// <param name="stt_rec">Khóa chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="srcfiles">Đường dẫn của các tệp cần upload</param>
        /// <param name="filenames">Mảng tên theo thứ tự tương ứng tệp upload</param>
        public static DataTable Upload(string stt_rec, string ma_ct, string[] srcfiles, string[] filenames)
        {
            // The first query returns no rows because of WHERE 1 = 0, but it gives an empty table
            // with dmdoc's column schema for the new rows. The second query finds the highest
            // doc_id already used for this stt_rec. The query runs outside the try block, so a
            // database error here reaches the caller instead of the message box.
            SqlCommand cmd = new SqlCommand(@"SELECT id,stt_rec,ma_ct,doc_id,file_name,hash_code,file_contain,date_time,[user_id],host FROM dmdoc WHERE 1 = 0;
                                            SELECT MAX(doc_id) FROM dmdoc WHERE stt_rec = @Stt_rec;");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            DataSet ds = Sql.ExcuteReader(cmd);
            DataTable dtDoc = ds.Tables[0];
            DataTable dtDocMax = ds.Tables[1];
            // New files are numbered from the current maximum plus one. For example, if stored
            // doc_ids are 1..3, two uploaded files get 4 and 5.
            int newId = 1;
            if (dtDocMax.Rows.Count > 0)
                newId = Data.ToInt(dtDocMax.Rows[0][0]) + 1;

            try
            {
                // Sql.ExcuteBulkCopy receives only the DataTable, so the table is named here after
                // the database table its schema came from.
                dtDoc.TableName = "dmdoc";
                int ifile = -1;
                foreach (var file in srcfiles)
                {
                    // ifile advances before the existence check, so it counts every entry of
                    // srcfiles, including skipped ones. This keeps filenames aligned with srcfiles
                    // by position. Example: srcfiles {a, b, c} with b missing and filenames {x, y,
                    // z} stores a as x and c as z.
                    ifile++;
                    if (!File.Exists(file))
                        continue;

                    string name = System.IO.Path.GetFileName(file);
                    // A filenames array that is null or shorter than srcfiles falls back to the
                    // file's own name for the positions it does not cover.
                    if (filenames != null && filenames.Length > ifile)
                        name = filenames[ifile];

                    string hash = Data.GetMD5HashFromFile(file);
                    DataRow row = dtDoc.NewRow();
                    row["stt_rec"] = stt_rec;
                    row["ma_ct"] = ma_ct;
                    // doc_id increases only for files that exist, so stored numbers stay
                    // consecutive even when paths are skipped.
                    row["doc_id"] = newId++;
                    row["file_name"] = name;
                    row["hash_code"] = hash;
                    row["file_contain"] = File.ReadAllBytes(file);
                    row["date_time"] = DateTime.Now;
                    row["user_id"] = User.M_User_Id;
                    row["host"] = Environment.MachineName;
                    dtDoc.Rows.Add(row);
                }

                // All rows are written in a single call after the loop, so nothing from this batch
                // is sent before every file has been read and hashed.
                Sql.ExcuteBulkCopy(dtDoc);
            }
            catch (Exception ex)
            {
                // Any failure while reading files or copying is shown to the user and reported to
                // the caller as a null result. A successful call returns the table of inserted
                // rows, including their file contents.
                System.Windows.MessageBox.Show(ex.Message);
                return null;
            }

            return dtDoc;
        }

        /// <summary>
        /// Tải tệp đến máy chủ cho các danh mục. Trả về bảng dữ liệu cập nhật vừa upload.
        /// </summary>
        /// <param name="ma_dm">Mã danh mục</param>
        /// <param name="ma">Mã trong danh mục</param>
        /// <param name="srcfiles">Đường dẫn của các tệp cần upload</param>
        public static DataTable Upload2(string ma_dm, string ma, string[] srcfiles)
        {
            // This works like Upload but on dmdoc2, where the owner key is the pair ma_dm and ma
            // rather than stt_rec. The empty first result supplies the schema, and the second
            // gives the highest doc_id for that pair.
            SqlCommand cmd = new SqlCommand(@"SELECT id,ma_dm,ma,doc_id,file_name,hash_code,file_contain,date_time,[user_id],host FROM dmdoc2 WHERE 1 = 0;
SELECT MAX(doc_id) FROM dmdoc2 WHERE ma = @Ma AND ma_dm = @Ma_dm;");
            cmd.Parameters.Add("@Ma", SqlDbType.VarChar).Value = ma;
            cmd.Parameters.Add("@Ma_dm", SqlDbType.VarChar).Value = ma_dm;
            DataSet ds = Sql.ExcuteReader(cmd);
            DataTable dtDoc = ds.Tables[0];
            DataTable dtDocMax = ds.Tables[1];
            int newId = 1;
            if (dtDocMax.Rows.Count > 0)
                newId = Data.ToInt(dtDocMax.Rows[0][0]) + 1;

            try
            {
                dtDoc.TableName = "dmdoc2";
                // There is no rename array here, so every stored file_name is the source file's
                // own name.
                foreach (var file in srcfiles)
                {
                    if (!File.Exists(file))
                        continue;

                    string hash = Data.GetMD5HashFromFile(file);
                    DataRow row = dtDoc.NewRow();
                    row["ma"] = ma;
                    row["ma_dm"] = ma_dm;
                    row["doc_id"] = newId++;
                    row["file_name"] = System.IO.Path.GetFileName(file);
                    row["hash_code"] = hash;
                    row["file_contain"] = File.ReadAllBytes(file);
                    row["date_time"] = DateTime.Now;
                    row["user_id"] = User.M_User_Id;
                    row["host"] = Environment.MachineName;
                    dtDoc.Rows.Add(row);
                }

                Sql.ExcuteBulkCopy(dtDoc);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return null;
            }

            return dtDoc;
        }

        #endregion

        #region -- Xóa -------

        /// <summary>
        /// Xóa các bản ghi liên quan đến một chứng từ
        /// </summary>
        public static void Delete(string stt_rec)
        {
            // Removes every stored file of the document, whatever its doc_id.
            const string s = @"DELETE dmdoc WHERE stt_rec = @Stt_rec;";
            SqlCommand c = new SqlCommand(s);
            c.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            Sql.ExcuteNonQuery(c);
        }

        /// <summary>
        /// Xóa bản ghi với sttrec và docid
        /// </summary>
        public static void Delete(string stt_rec, int doc_id)
        {
            const string s = @"DELETE dmdoc WHERE stt_rec = @Stt_rec AND doc_id = @Doc_id;";
            SqlCommand c = new SqlCommand(s);
            c.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            c.Parameters.Add("@Doc_id", SqlDbType.Int).Value = doc_id;
            Sql.ExcuteNonQuery(c);
        }

        /// <summary>
        /// Xóa nhiều bản ghi với sttrec và mảng docid
        /// </summary>
        public static void Delete(string stt_rec, int[] doc_id_list)
        {
            // Each id is formatted as an integer and placed in the SQL text; only stt_rec is a
            // parameter. Example: {2, 5} produces "doc_id IN (2,5)".
            string s = string.Join(",", doc_id_list.Select(x => string.Format("{0}", x)).ToArray());
            string t = string.Format("DELETE dmdoc WHERE stt_rec = @Stt_rec AND doc_id IN ({0});", s);
            SqlCommand c = new SqlCommand(t);
            c.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            Sql.ExcuteNonQuery(c);
        }

        /// <summary>
        /// Xóa các bản ghi liên quan đến một mã trong danh mục
        /// </summary>
        public static void Delete2(string ma_dm, string ma)
        {
            // Both ma and ma_dm must match, so rows with the same ma under another ma_dm are kept.
            const string s = @"DELETE dmdoc2 WHERE ma = @Ma AND ma_dm = @Ma_dm;";
            SqlCommand c = new SqlCommand(s);
            c.Parameters.Add("@Ma", SqlDbType.VarChar).Value = ma;
            c.Parameters.Add("@Ma_dm", SqlDbType.VarChar).Value = ma_dm;
            Sql.ExcuteNonQuery(c);
        }

        /// <summary>
        /// Xóa bản ghi với ma_dm, ma và docid
        /// </summary>
        public static void Delete2(string ma_dm, string ma, int doc_id)
        {
            const string s = @"DELETE dmdoc2 WHERE ma = @Ma AND ma_dm = @Ma_dm AND doc_id = @Doc_id;";
            SqlCommand c = new SqlCommand(s);
            c.Parameters.Add("@Ma", SqlDbType.VarChar).Value = ma;
            c.Parameters.Add("@Ma_dm", SqlDbType.VarChar).Value = ma_dm;
            c.Parameters.Add("@Doc_id", SqlDbType.Int).Value = doc_id;
            Sql.ExcuteNonQuery(c);
        }

        /// <summary>
        /// Xóa nhiều bản ghi với ma_dm, ma và mảng docid
        /// </summary>
        public static void Delete2(string ma_dm, string ma, int[] doc_id_list)
        {
            // The id list is built the same way as in Delete with an array, but the owner key is
            // the ma_dm and ma pair.
            string s = string.Join(",", doc_id_list.Select(x => string.Format("{0}", x)).ToArray());
            string t = string.Format("DELETE dmdoc2 WHERE ma =  @Ma AND ma_dm = @Ma_dm AND doc_id IN ({0});", s);
            SqlCommand c = new SqlCommand(t);
            c.Parameters.Add("@Ma", SqlDbType.VarChar).Value = ma;
            c.Parameters.Add("@Ma_dm", SqlDbType.VarChar).Value = ma_dm;
            Sql.ExcuteNonQuery(c);
        }
        #endregion

        #region -- Dọn rác ------

        /// <summary>
        /// Xóa các bản ghi không nằm trong danh sách
        /// </summary>
        public static void Clean(string stt_rec, string keep_ids)
        {
            // An empty array is the default, so a null or empty keep_ids string leads the int
            // overload to delete all files of stt_rec.
            int[] list = new int[0];
            if (!string.IsNullOrEmpty(keep_ids))
            {
                // The text is split only on carriage returns. For example, "1\r3" gives the pieces
                // "1" and "3", and each is converted with Data.TryToInt.
                string[] s = keep_ids.Split(new char[] { '\r' });
                list = s.Select(x => Data.TryToInt(x)).ToArray();
            }

            Clean(stt_rec, list);
        }

        /// <summary>
        /// Xóa các bản ghi không nằm trong danh sách
        /// </summary>
        public static void Clean(string stt_rec, int[] keep_ids)
        {
            // With no stt_rec the method does nothing, so an empty key can never match and delete
            // rows.
            if (string.IsNullOrEmpty(stt_rec))
                return;

            // Example: keep_ids {1, 4} produces "doc_id NOT IN (1,4)", which deletes every other
            // file of the document.
            string s = keep_ids == null ? string.Empty : string.Join(",", keep_ids.Select(x => string.Format("{0}", x)).ToArray());
            string t = string.Format("DELETE dmdoc WHERE stt_rec = @Stt_rec AND doc_id NOT IN ({0});", s);
            // An empty keep list would leave "NOT IN ()" in the text, so the statement is replaced
            // with one that deletes all rows for stt_rec.
            if (keep_ids == null || keep_ids.Length == 0)
                t = "DELETE dmdoc WHERE stt_rec = @Stt_rec;";

            SqlCommand c = new SqlCommand(t);
            c.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            Sql.ExcuteNonQuery(c);
        }

        /// <summary>
        /// Xóa các bản ghi không nằm trong danh sách
        /// </summary>
        public static void Clean2(string ma_dm, string ma, string keep_ids)
        {
            // This parses the string the same way as Clean, with '\r' as the separator, and passes
            // the ids on for the ma_dm and ma pair.
            int[] list = new int[0];
            if (!string.IsNullOrEmpty(keep_ids))
            {
                string[] s = keep_ids.Split(new char[] { '\r' });
                list = s.Select(x => Data.TryToInt(x)).ToArray();
            }

            Clean2(ma_dm, ma, list);
        }

        /// <summary>
        /// Xóa các bản ghi không nằm trong danh sách
        /// </summary>
        public static void Clean2(string ma_dm, string ma, int[] keep_ids)
        {
            // Only ma is checked for emptiness, and ma_dm is passed through as given.
            if (string.IsNullOrEmpty(ma))
                return;

            string s = keep_ids == null ? string.Empty : string.Join(",", keep_ids.Select(x => string.Format("{0}", x)).ToArray());
            string t = string.Format("DELETE dmdoc2 WHERE ma =  @Ma AND ma_dm = @Ma_dm AND doc_id NOT IN ({0});", s);
            // As in Clean, an empty or null keep list switches to deleting every row stored under
            // the ma_dm and ma pair.
            if (keep_ids == null || keep_ids.Length == 0)
                t = "DELETE dmdoc2 WHERE ma =  @Ma AND ma_dm = @Ma_dm;";

            SqlCommand c = new SqlCommand(t);
            c.Parameters.Add("@Ma", SqlDbType.VarChar).Value = ma;
            c.Parameters.Add("@Ma_dm", SqlDbType.VarChar).Value = ma_dm;
            Sql.ExcuteNonQuery(c);
        }
        #endregion

        #region -- Có kiểm tra trùng tên hay không -------

        /// <summary>
        /// Trả về mảng tệp bị trùng
        /// </summary>
        internal static string[] HasExisted(string stt_rec, string[] filenames)
        {
            // Returns null instead of an empty array when there are no duplicates, so callers test
            // for null.
            if (filenames == null || filenames.Length == 0)
                return null;

            // Incoming entries are trimmed and cut down to their file-name part before comparing.
            // Example: " C:\x\Report.PDF" becomes "Report.PDF".
            filenames = filenames.Select(x => Path.GetFileName(x.Trim())).ToArray();
            SqlCommand cmd = new SqlCommand("SELECT file_name FROM dmdoc WHERE stt_rec = @Stt_rec");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count == 0)
                return null;

            // Stored names are trimmed too, and the comparison ignores case, so "report.pdf"
            // stored matches "Report.PDF" incoming.
            var files = ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString().Trim()).ToArray();
            // The result keeps the order of the incoming names, and a name given twice appears
            // twice.
            var dupFiles = filenames.Where(a => files.Any(b => b.Equals(a, StringComparison.OrdinalIgnoreCase))).ToArray();
            if (dupFiles.Length == 0)
                return null;

            // The message text is chosen by StartupBase.IsVie. It is shown before the duplicates
            // are returned, so the user is told even if the caller ignores the result.
            string msg = string.Format("Tệp '{0}' đã có!", string.Join(", ", dupFiles));
            if (!StartupBase.IsVie)
                msg = string.Format("File '{0}' is already existed!", string.Join(", ", dupFiles));

            ExMessageBox.Show(StartupBase.M_LAN, msg, Var.M_FAST_VER, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            return dupFiles;
        }

        /// <summary>
        /// Trả về mảng tệp bị trùng
        /// </summary>
        internal static string[] HasExisted2(string ma_dm, string ma, string[] filenames)
        {
            // This behaves like HasExisted but looks up dmdoc2 names under the ma_dm and ma pair.
            if (filenames == null || filenames.Length == 0)
                return null;

            filenames = filenames.Select(x => Path.GetFileName(x.Trim())).ToArray();
            SqlCommand cmd = new SqlCommand("SELECT file_name FROM dmdoc2 WHERE ma =  @Ma AND ma_dm = @Ma_dm");
            cmd.Parameters.Add("@Ma", SqlDbType.VarChar).Value = ma;
            cmd.Parameters.Add("@Ma_dm", SqlDbType.VarChar).Value = ma_dm;
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count == 0)
                return null;

            // Stored and incoming names are trimmed and compared ignoring case, the same way as in
            // HasExisted.
            var files = ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString().Trim()).ToArray();
            var dupFiles = filenames.Where(a => files.Any(b => b.Equals(a, StringComparison.OrdinalIgnoreCase))).ToArray();
            if (dupFiles.Length == 0)
                return null;

            // The language is chosen the same way as in HasExisted: Vietnamese text unless
            // StartupBase.IsVie is false.
            string msg = string.Format("Tệp '{0}' đã có!", string.Join(", ", dupFiles));
            if (!StartupBase.IsVie)
                msg = string.Format("File '{0}' is already existed!", string.Join(", ", dupFiles));

            ExMessageBox.Show(StartupBase.M_LAN, msg, Var.M_FAST_VER, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            return dupFiles;
        }
        #endregion
    }
}
