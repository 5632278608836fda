using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using DalnoLio;
using static DalnoLio.Sys;

namespace SeldaVia
{
	public class Hddv
	{
		public static readonly LocInfo Loc = new LocInfo();

		//Hàm này để down file tạm về máy
		//Đồng bộ việc down file từ server về. Kiểm tra fileHash, nếu fileHash giống nhau thì không down file lần nữa
		//Nếu fileHash khác nhau thì down file mới về thay thế file cũ  
		public static void SynchroFile(int id, string filename, string hash)
		{
			try
			{
				// Reuses the cached file when its hash matches; otherwise the body is fetched
				// again and replaces it.
				if (File.Exists(filename) && hash == Ult.GetInvHash(filename)) return;
				string directory = Path.GetDirectoryName(filename);
				if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
				var cmd = new SqlCommand("SELECT file_contain FROM ct92files WHERE id = @Id");
				cmd.Parameters.Add("@Id", SqlDbType.VarChar).Value = id;
				var body = Sql.ExcuteScalar(cmd);
				// A null or DBNull body writes nothing. Errors are swallowed, so callers must
				// check File.Exists.
				if (body != null && body != DBNull.Value)
					File.WriteAllBytes(filename, (byte[])body);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Cập nhập đường dẫn file và đồng bộ file nếu có
		/// </summary>
		/// <param name="tbl">Bảng chứa dữ liệu với cột chứa đường dẫn file lưu trên server và hashcode</param>
		/// <returns>Datatable với cột tên file được đổi thành đường dẫn file trên máy tạm</returns>
		public static DataTable SynchroFile(DataTable tbl)
		{
			// Returns null when tbl lacks id_hd or the server lists no files for the ids.
			if (!tbl.Columns.Contains("id_hd")) return null;

			var ids = tbl.Rows.Cast<DataRow>().Select(x => x["id_hd"].ToString().Trim()).ToArray();
			var cmd = new SqlCommand("EXEC dbo.Hddv_ListImexFiles @LstId_hd");
			cmd.Parameters.Add("@LstId_hd", SqlDbType.VarChar).Value = string.Join(",", ids);
			var ds = Sql.ExcuteReader(cmd);
			if (ds.Tables[0].Rows.Count == 0) return null;

			// Matching compares the trimmed id_hd values.
			var dv = new DataView(tbl) { Sort = "id_hd" };
			var tblFiles = ds.Tables[0];
			foreach (DataRow drFile in tblFiles.Rows)
			{
				string key = drFile["id_hd"].ToString().Trim();
				var drvs = dv.Cast<DataRowView>().Where(x => x["id_hd"].ToString().Trim() == key).ToArray();
				// stt is taken from the first tbl row with the same id_hd.
				if (drvs.Length > 0) drFile["stt"] = drvs[0]["stt"];
				int id = (int) drFile["id"];
				string hashcode = drFile["hash_code"].ToString();
				// Files without a hash and PDFs keep their server name and are not downloaded.
				if (string.IsNullOrEmpty(hashcode)) continue;
				if (Path.GetExtension(drFile["file_name"].ToString()).ToLower() == ".pdf")
				{
					continue;
				}
				// The hash prefix makes each file version its own cache file, for example
				// "abc~hd.xml".
				string newFileName = string.Format("{0}~{1}", hashcode, drFile["file_name"].ToString());
				string filename = GetCachePath(newFileName);
				if (filename == null) continue;
				drFile["file_name"] = filename;
				SynchroFile(id, filename, hashcode);
			}
			return tblFiles;
		}

		private static string GetCachePath(string fileName)
		{
			string baseDir = Path.Combine(Sys.Env.AppPath, "Hddv");
			string path = Path.Combine(baseDir, fileName);
			// The trailing separator keeps a sibling such as "Hddv2" from passing the prefix test.
			// Names that resolve outside Hddv give null.
			string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase) ? path : null;
		}

		// Lấy file name giản lược
		public static string[] GetShortFileName(string[] files)
		{
			var shortFiles = files.Select(
				x =>
				{
					var t = Path.GetFileName(x).Split('~');
					// "abc~hd.xml" becomes "hd.xml"; a name without '~' comes back unchanged.
					return t[t.Length - 1];
				}).ToArray();
			return shortFiles;
		}

		// Tải file từ server về theo Id_hd (tải tất cả file đồng bộ hóa trên server về và hash bằng hashcode)
		public static string DownloadFile(string id_hd, string type)
		{
			string fileName = "";
			try
			{
				var cmd = new SqlCommand("EXEC dbo.Hddv_GetFile @Id_hd, @Type");
				cmd.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = id_hd;
				cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = type;
				var ds = Sql.ExcuteReader(cmd);
				// Only the first row counts. "" means nothing was found or a step threw.
				if (ds.Tables[0].Rows.Count == 0) return fileName;
				var dr = ds.Tables[0].Rows[0];
				// The server file name is used as is, without the hash prefix used by
				// SynchroFile(DataTable).
				var path = GetCachePath(dr["file_name"].ToString());
				if (path == null) return fileName;
				fileName = path;
				var hash = dr["hash_code"].ToString();
				SynchroFile((int) dr["id"], fileName, hash);
			}
			catch (Exception)
			{
			}
			return fileName;
		}

		// Lấy đường dẫn file từ Ct92files
		public static string DownloadFile(int id)
		{
			string fileName = "";
			try
			{
				var cmd = new SqlCommand("SELECT file_name, hash_code FROM ct92files WHERE id = @Id");
				cmd.Parameters.Add("@Id", SqlDbType.VarChar).Value = id;
				var ds = Sql.ExcuteReader(cmd);
				if (ds.Tables[0].Rows.Count == 0) return fileName;
				var dr = ds.Tables[0].Rows[0];
				var path = GetCachePath(dr["file_name"].ToString());
				if (path == null) return fileName;
				fileName = path;
				var hash = dr["hash_code"].ToString();
				SynchroFile(id, fileName, hash);
			}
			catch (Exception)
			{
			}
			return fileName;
		}

		// Xóa file trên server
		public static void DeleteFile(int id)
		{
			var cmd = new SqlCommand("DELETE ct92files WHERE id = @Id");
			cmd.Parameters.Add("@Id", SqlDbType.VarChar).Value = id;
			Sql.ExcuteNonQuery(cmd);
		}

		public static void CleanFiles(string id_hd, params int[] kipIds)
		{
			// Returns early on an empty keep list, which would otherwise match every file of
			// id_hd.
			if (kipIds == null || kipIds.Length == 0) return;
			// Removes every file of id_hd whose id is not listed in kipIds.
			var cmd = new SqlCommand("DELETE ct92files WHERE Id_hd = @Id_hd AND dbo.InList(id, @Id, ',') = 0");
			cmd.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = id_hd;
			cmd.Parameters.Add("@Id", SqlDbType.VarChar).Value = string.Join(",", kipIds);
			Sql.ExcuteNonQuery(cmd);
		}

		// Mở file. Đầu vào là đường dẫn file lấy từ Ct92files
		public static void ShowFile(int id)
		{
			string filename = DownloadFile(id);
			if (string.IsNullOrEmpty(filename) || !File.Exists(filename)) return;
			Process.Start(filename);
		}

		// Lưu file chọn ra Folder được chỉ định. Đầu vào là đường dẫn file lấy từ Ct92files
		public static void SaveFile(int id)
		{
			try
			{
				string filename = DownloadFile(id);
				if (string.IsNullOrEmpty(filename) || !File.Exists(filename)) return;
				string ext = Path.GetExtension(filename);
				string shortName = Path.GetFileNameWithoutExtension(filename);
				var dialog = new SaveFileDialog
				             {
				             	Filter = "Xml files (*.xml)|*.xml|Web files (*.html)|*.html|PDF files (*.pdf)|*.pdf|Excel files (*.xls;*.xlsx)|*.xls;*.xlsx|All files (*.*)|*.*",
				             	FileName = shortName,
				             };
				var filters = dialog.Filter.Split('|');
				int idx = -1;
				for (int i = filters.Length - 1; i >= 0; i--)
				{
					if (!filters[i].Contains(ext)) continue;
					// Pattern entries sit at odd indexes and FilterIndex starts at 1, so "*.xlsx"
					// at index 7 gives (7+1)/2 = 4.
					idx = (i + 1)/2;
					break;
				}
				dialog.FilterIndex = idx;
				dialog.DefaultExt = ext;
				dialog.AddExtension = true;
				dialog.RestoreDirectory = true;
				if (dialog.ShowDialog() != true) return;
				File.Copy(filename, dialog.FileName, true);
			}
			catch (Exception)
			{
			}
		}

		// Hàm này để lấy thông tin file trên server
		// Các tham số đầu vào là client nhập vào
		public static DataSet GetDsHddv(string mst_ncc, DateTime? ngay1, DateTime? ngay2, string so_hd)
		{
			var cmd = new SqlCommand("EXEC dbo.Hddv_GetDsImex @Mst, @Ngay1, @Ngay2, @So_hd, @Ma_dvcs");
			cmd.Parameters.Add("@Mst", SqlDbType.VarChar).Value = mst_ncc;
			// A missing date goes to the procedure as SQL NULL.
			cmd.Parameters.Add("@Ngay1", SqlDbType.SmallDateTime).Value = ngay1.HasValue ? (object)ngay1 : DBNull.Value;
			cmd.Parameters.Add("@Ngay2", SqlDbType.SmallDateTime).Value = ngay2.HasValue ? (object)ngay2 : DBNull.Value;
			cmd.Parameters.Add("@So_hd", SqlDbType.VarChar).Value = so_hd;
			cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs.Trim();
			var ds = Sql.ExcuteReader(cmd);
			return ds;
		}
	}
}
