/*
 * Keeps invoice files from the ct92files table as local copies under the application's Hddv
 * folder, and opens, saves or deletes them. The download paths turn a row into a local path with
 * GetHddvPath, which rejects names that land outside that folder. They then call the single-file
 * SynchroFile, which rewrites the file from the database only when it is missing or its hash
 * differs. ShowFile and SaveFile build on DownloadFile(int) and check that the file exists,
 * because download failures are swallowed and a path may still be returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using JalroTra;
using System.Windows;
using System.IO;
using System.Data.SqlClient;
using System.Windows.Markup;
using System.Xml;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;

namespace TordaZo
{
    public class Hddv
    {
        public static readonly LocInfo Loc = new LocInfo();

        /// <summary>
        /// Đồng bộ file từ ct92files vào đĩa , neu ton tại file thì ko cần đồng bộ lại và chép đè file
        /// </summary>
        public static void SynchroFile(int id, string filename, string hash)
        {
            try
            {
                // An existing file is reused only when its Ult.GetInvHash value equals the stored
                // hash; any mismatch falls through and the file is overwritten.
                if (File.Exists(filename) && hash == Ult.GetInvHash(filename)) return;

                // tao thu muc neu chua ton tai
                string dir = Path.GetDirectoryName(filename);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                // download file tu csdl
                SqlCommand cmd = new SqlCommand(@"SELECT file_contain FROM ct92files WHERE id = @Id");
                cmd.Parameters.Add("@Id", SqlDbType.VarChar).Value = id;
                object val = Sql.ExcuteScalar(cmd);
                // A null or DBNull blob writes nothing, and any exception in the whole method is
                // ignored, so the caller learns of a failure only by checking the file.
                if (val != null && val != DBNull.Value)
                {
                    File.WriteAllBytes(filename, (byte[])val);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Đồng bộ các file hóa đơn theo cột id_hd của tbl, chép cột stt từ tbl sang bảng kết quả
        /// </summary>
        public static DataTable SynchroFile(DataTable tbl)
        {
            // Returns null both when the id_hd column is missing and when the procedure finds no
            // files.
            if (!tbl.Columns.Contains("id_hd")) return null;

            string[] ids = tbl.Rows.Cast<DataRow>().Select(x => x["id_hd"].ToString().Trim()).ToArray();
            SqlCommand cmd = new SqlCommand(@"EXEC dbo.Hddv_ListImexFiles @LstId_hd");
            // The trimmed ids are sent as one comma-joined string, e.g. rows "A1" and " B2 "
            // become "A1,B2".
            cmd.Parameters.Add("@LstId_hd", SqlDbType.VarChar).Value = String.Join(",", ids);
            DataSet ds = Sql.ExcuteReader(cmd);

            if (ds.Tables[0].Rows.Count == 0) return null;

            
            DataView dv = new DataView(tbl);
            // The view is sorted on id_hd. Matching compares the trimmed id_hd values.
            dv.Sort = "id_hd";
            DataTable ret = ds.Tables[0];
            DataRowView[] r;
            foreach (DataRow row in ret.Rows)
            {
                string key = row["id_hd"].ToString().Trim();
                r = dv.Cast<DataRowView>().Where(x => x["id_hd"].ToString().Trim() == key).ToArray();
                // The first tbl row whose trimmed id_hd matches supplies stt; with no match the
                // result row keeps its own stt.
                if (r.Length > 0) row["stt"] = r[0]["stt"];

                int id = (int)row["id"];
                string hash = row["hash_code"].ToString();
                // Rows with no hash, and PDF files, keep their stored file_name and are not
                // downloaded; the extension test ignores case.
                if (string.IsNullOrEmpty(hash) || Path.GetExtension(row["file_name"].ToString()).ToLower() == ".pdf") continue;

                // Đặt tên file có pho? hợp với hddv
                string fileName = string.Format("{0}~{1}", hash, row["file_name"].ToString());
                string filePath = GetHddvPath(fileName);
                if (filePath == null) continue;
                // From here file_name holds the full local path, which GetShortFileName can cut
                // back to the display name.
                row["file_name"] = filePath;
                SynchroFile(id, filePath, hash);
            }

            return ret;
        }

        private static string GetHddvPath(string fileName)
        {
            string path = Path.Combine(JalroTra.Sys.Env.AppPath, Path.Combine("Hddv", fileName));
            try
            {
                // The base directory is normalised to end in exactly one separator, so that a
                // sibling folder such as HddvX cannot pass the prefix test.
                string baseDir = Path.GetFullPath(Path.Combine(JalroTra.Sys.Env.AppPath, "Hddv")).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                // A name whose full path leaves the Hddv folder, for example one containing "..\",
                // returns null, as does any path GetFullPath cannot parse.
                if (!full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) return null;
            }
            catch (Exception) { return null; }
            return path;
        }
        // Convert full path sang shortfile name.
        public static string[] GetShortFileName(string[] files)
        {
            // Keeps the text after the last '~', e.g. "C:\app\Hddv\h1~inv.xml" gives "inv.xml"; a
            // name without '~' is returned whole.
            string[] ret = files.Select(x => Path.GetFileName(x).Split('~')).Select(x => x[x.Length - 1]).ToArray();
            return ret;
        }

        public static string DownloadFile(string id_hd, string type)
        {
            string ret = "";
            try
            {
                SqlCommand cmd = new SqlCommand(@"EXEC dbo.Hddv_GetFile @Id_hd, @Type");
                cmd.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = id_hd;
                cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = type;
                DataSet ds = Sql.ExcuteReader(cmd);

                if (ds.Tables[0].Rows.Count == 0) return ret;

                DataRow row = ds.Tables[0].Rows[0];
                // Here file_name is used as stored, without the hash prefix that the table
                // overload adds.
                string path = GetHddvPath(row["file_name"].ToString());
                if (path == null) return ret;
                // The path is returned even if the following sync fails, since SynchroFile
                // swallows its own errors.
                ret = path;

                string hash = row["hash_code"].ToString();

                // chep vao o dia, neu ton tai thi khong can chep nua
                SynchroFile((int)row["id"], ret, hash);
            }
            catch (Exception) { }

            return ret;
        }
        /// <summary>
        /// Download theo id row
        /// </summary>
        public static string DownloadFile(int id)
        {
            string ret = "";
            try
            {
                SqlCommand cmd = new SqlCommand(@"SELECT file_name, hash_code FROM ct92files WHERE id = @Id");
                cmd.Parameters.Add("@Id", SqlDbType.VarChar).Value = id;
                DataSet ds = Sql.ExcuteReader(cmd);

                if (ds.Tables[0].Rows.Count == 0) return ret;

                DataRow row = ds.Tables[0].Rows[0];
                string path = GetHddvPath(row["file_name"].ToString());
                if (path == null) return ret;
                ret = path;

                string hash = row["hash_code"].ToString();

                // chep vao o dia, neu ton tai thi khong can chep nua
                SynchroFile(id, ret, hash);
            }
            catch (Exception) { }

            return ret;
        }

        
        public static void DeleteFile(int id)
        {
            SqlCommand cmd = new SqlCommand(@"DELETE ct92files WHERE id = @Id");
            cmd.Parameters.Add("@Id", SqlDbType.VarChar).Value = id;
            Sql.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// Xoa file theo id_hd, tru cac id trong kipIds
        /// </summary>
        public static void CleanFiles(string id_hd, params int[] kipIds)
        {
            // An empty or null skip list deletes nothing, rather than deleting every file of
            // id_hd.
            if (kipIds == null || kipIds.Length == 0) return;

            // Deletes the id_hd rows whose id dbo.InList reports as absent from the list; e.g.
            // kipIds 3 and 7 are sent as "3,7".
            SqlCommand cmd = new SqlCommand(@"DELETE ct92files WHERE Id_hd = @Id_hd AND dbo.InList(id, @Id, ',') = 0");
            cmd.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = id_hd;
            cmd.Parameters.Add("@Id", SqlDbType.VarChar).Value = String.Join(",", kipIds.Select(x => x.ToString()).ToArray());
            Sql.ExcuteNonQuery(cmd);
        }

        public static void ShowFile(int id)
        {
            string file = DownloadFile(id);
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return;

            System.Diagnostics.Process.Start(file);
        }

        public static void SaveFile(int id)
        {
            try
            {
                string file = DownloadFile(id);
                if (string.IsNullOrEmpty(file) || !File.Exists(file)) return;

                string ext = Path.GetExtension(file);
                string fileName = Path.GetFileNameWithoutExtension(file);

                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                dialog.Filter = "Xml files (*.xml)|*.xml|Web files (*.html)|*.html|PDF files (*.pdf)|*.pdf|Excel files (*.xls;*.xlsx)|*.xls;*.xlsx|All files (*.*)|*.*";
                dialog.FileName = fileName;

                // Get Filter Index
                string[] arrFilter = dialog.Filter.Split('|');
                int filterIndex = -1;
                // Splitting the filter yields alternating labels and patterns, so a match at index
                // i maps to the 1-based FilterIndex (i+1)/2. For example, ".xml" matches "*.xml"
                // at 1 giving 1, ".xls" matches "*.xls;*.xlsx" at 7 giving 4, and an empty
                // extension matches "*.*" at 9 giving 5. With no match the index stays -1.
                for (int i = arrFilter.Length - 1; i >= 0; i--)
                {
                    if (arrFilter[i].Contains(ext))
                    {
                        filterIndex = ((i + 1) / 2);
                        break;
                    }
                }
                dialog.FilterIndex = filterIndex;
                dialog.DefaultExt = ext;
                dialog.AddExtension = true;
                dialog.RestoreDirectory = true;

                if (!dialog.ShowDialog().GetValueOrDefault()) return;

                // Overwrites an existing target; errors from the dialog or the copy are ignored.
                File.Copy(file, dialog.FileName, true);
            }
            catch (Exception) { }
        }

        // Trích hóa đơn dự viet
        public static DataSet GetDsHddv(string mst_ncc, DateTime? ngay1, DateTime? ngay2, string so_hd)
        {
            SqlCommand cmd = new SqlCommand(@"EXEC dbo.Hddv_GetDsImex @Mst, @Ngay1, @Ngay2, @So_hd, @Ma_dvcs");
            cmd.Parameters.Add("@Mst", SqlDbType.VarChar).Value = mst_ncc;
            // A null date is sent as DBNull.
            cmd.Parameters.Add("@Ngay1", SqlDbType.SmallDateTime).Value = ngay1 == null ? (object)DBNull.Value : (object)ngay1;
            cmd.Parameters.Add("@Ngay2", SqlDbType.SmallDateTime).Value = ngay2 == null ? (object)DBNull.Value : (object)ngay2;
            cmd.Parameters.Add("@So_hd", SqlDbType.VarChar).Value = so_hd;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs.Trim();
            DataSet result = Sql.ExcuteReader(cmd);

            return result;
        }
    }
}
