/*
 * Copies selected accounting data out of a SQL Server database into one compressed archive, on a
 * worker thread. Start reads the dmcopy definition table, filtered by the user's copy options, and
 * Prepare builds a fresh temp folder tree. Each remaining row is passed to Save, which runs that
 * row's script through the shared Command, writes the result as an XML file with schema under
 * TempPath, and reports progress to MainWin. Document rows fill dmcopytmp with voucher keys that
 * later report rows filter on, so the row order matters. Compress then runs rar.exe over TempPath
 * to produce StartUp.Info.FileName.
 */
using JalroTra;
using System;
using System.IO;
using Path = System.IO.Path;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;


namespace WellaRel
{
    public class Exporter
    {
        /// <summary>
        /// Static, so failures add up across every Exporter instance and run; Start hands the total
        /// to MainWin.Completed when it finishes.
        /// </summary>
        public static int ErrorCount = 0;

        /// <summary>
        /// The worker thread created by Start; Stop aborts it and clears it.
        /// </summary>
        private Thread t;

        /// <summary>
        /// Save does nothing unless this is "NONE", and Stop resets it to "NONE".
        /// </summary>
        private string State = "NONE";

        /// <summary>
        /// Progress text template where {0} is the row's file_name; Start swaps in an English
        /// template when M_LAN is not "V".
        /// </summary>
        private string string_action = "Đang thực hiện {0}";

        /// <summary>
        /// Running total of exported vouchers, reset by Start and added to by GetState for each
        /// "DL" row.
        /// </summary>
        private int tong_so_ct = 0;

        #region Properties

        private string _appPath = "";
        /// <summary>
        /// Resolves the folder of the executing assembly on first read and keeps it in _appPath for
        /// later reads.
        /// </summary>
        private string AppPath { get { if (_appPath != "") return _appPath; _appPath = Assembly.GetExecutingAssembly().Location; _appPath = Path.GetDirectoryName(_appPath); return _appPath; } }
        /// <summary>
        /// Holds the system temp root until Prepare points it at a per-export subfolder; Save,
        /// Compress and the cleanup in Start all use the updated value.
        /// </summary>
        public static string TempPath = Path.GetTempPath();

        private DataTable dmcopy;

        /// <summary>
        /// Built lazily by the Command property and reused for every row.
        /// </summary>
        private SqlCommand _command = null;
        #endregion

        /// <summary>
        /// Returns true when a row carries the flag of any category the user enabled; otherwise the
        /// row qualifies only if its type column equals the given type.
        /// </summary>
        public static bool IsCopy(DataRow r, string type)
        {
            if (StartUp.Info.IsCopyTSCD)
                if (r["is_tscd"].ToString().Trim() == "1")
                    return true;
            if (StartUp.Info.IsCopyCCDC)
                if (r["is_ccdc"].ToString().Trim() == "1")
                    return true;
            if (StartUp.Info.IsCopyGTSX)
                if (r["is_gia_thanh"].ToString().Trim() == "1")
                    return true;
            if (StartUp.Info.IsCopyBTTD)
                if (r["is_bttd"].ToString().Trim() == "1")
                    return true;
            if (StartUp.Info.IsCopyBTHTTD)
                if (r["is_bthttd"].ToString().Trim() == "1")
                    return true;
            return r["type"].ToString().Trim() == type;
        }

        public void Start()
        {
            // A single flag picks the language: only "V" keeps the Vietnamese texts, and any other
            // value switches to English.
            if (StartupBase.M_LAN != "V")
                string_action = "{0} is executing";

            t = new Thread(new ParameterizedThreadStart(x =>
            {
                if (StartupBase.M_LAN == "V")
                    MainWin.SetMessage("Chuẩn bị ...");
                else
                    MainWin.SetMessage("Preparing ...");
                Prepare();

                // Collects a comma-prefixed list of quoted type codes for the SQL IN clause. With
                // DM and DL both chosen it becomes ",'DM', 'KB','DL', 'BC', 'NL'".
                string list_type = "";
                if (StartUp.Info.IsCopyDM)
                    list_type += ",'DM', 'KB'";
                if (StartUp.Info.IsCopyDK)
                    list_type += ",'SD'";
                if (StartUp.Info.IsCopyDL)
                    list_type += ",'DL', 'BC', 'NL'";
                var condition = "";

                // With no type group chosen, rows are selected only by the special category flags.
                // The starting " 1 = 0 " matches nothing, so each appended " OR (...)" alone
                // decides which rows come back; the BTTD option replaces the seed instead of
                // extending it.
                if (string.IsNullOrEmpty(list_type))
                {
                    condition = " 1 = 0 ";
                    if (StartUp.Info.IsCopyBTTD)
                        condition = string.Format(" (is_bttd = 1) ", list_type);
                    if (StartUp.Info.IsCopyBTHTTD)
                        condition += string.Format(" OR (is_bthttd = 1) ", list_type);
                    if (StartUp.Info.IsCopyGTSX)
                        condition += string.Format(" OR (is_gia_thanh = 1) ", list_type);
                    if (StartUp.Info.IsCopyTSCD)
                        condition += string.Format(" OR (is_tscd = 1) ", list_type);
                    if (StartUp.Info.IsCopyCCDC)
                        condition += string.Format(" OR (is_ccdc = 1) ", list_type);
                }
                else
                {
                    // Drops the leading comma, giving for example " type IN ('DM', 'KB','DL',
                    // 'BC', 'NL')".
                    list_type = list_type.Substring(1);
                    condition = string.Format(" type IN ({0})", list_type);
                }
                // The CASE order puts DM first, SD second and DL third, with KB, BC and NL after
                // them. Report (BC) rows are therefore saved after document (DL) rows, which lets
                // them filter on the keys the DL rows put into dmcopytmp.
                var sql = "SELECT * FROM dmcopy WHERE {0} ORDER BY CASE WHEN type = 'DM' THEN 1 WHEN type = 'SD' THEN 2 WHEN type = 'DL' THEN 3 ELSE 4 END, type, file_name";
                sql = string.Format(sql, condition);

                dmcopy = Sql.ExcuteReader(new SqlCommand(sql)).Tables[0];
                // Xoá bỏ những dòng không thoả mãn kiểu sao chép...
                var r_delete = dmcopy.Rows.Cast<DataRow>().Where(r => !IsCopy(r)).ToArray();
                foreach (var r in r_delete)
                    r.Delete();
                // AcceptChanges removes the deleted rows from the table, so the loop below and the
                // counts see only the rows that will be copied.
                dmcopy.AcceptChanges();

                // Bước phụ 1: Đưa thông tin lên khung Actions
                var countDM = 0;
                var countDL = 0;
                var countDK = 0;
                countDM = dmcopy.Rows.Cast<DataRow>().Where(r => r["type"].ToString().Trim() == "DM" || r["type"].ToString().Trim() == "KB").Count();
                countDK = dmcopy.Rows.Cast<DataRow>().Where(r =>
                {
                    return r["type"].ToString().Trim() == "SD";
                }).Count();
                countDL = dmcopy.Rows.Cast<DataRow>().Where(r => r["type"].ToString().Trim() == "DL" || r["type"].ToString().Trim() == "BC" || r["type"].ToString().Trim() == "NL").Count();
                MainWin.AddAction("Danh mục:\nChứng từ:\nSố dư & Lũy kế:", "", string.Format("{0}\n{1} ({3} - {4})\n{2}", countDM, countDL, countDK,
                    StartUp.Info.Ngay_ct1.ToString("dd-MM-yyyy"), StartUp.Info.Ngay_ct2.ToString("dd-MM-yyyy")), "");
                MainWin.AddAction("Ws id sao chép ra:\nWs id trong chương trình:", "", string.Format("{0}\n{1}", StartUp.Ws_Id, GetStt_recList()), "");
                MainWin.AddAction("", "", "", "");
                // The extra 1 is the compression step, which ends the run with the final SetValue
                // call below.
                MainWin.SetTableCount(countDM + countDL + countDK + 1);

                // Clears the voucher keys left from an earlier run before DL rows add new ones.
                Sql.ExcuteNonQuery(new SqlCommand("TRUNCATE TABLE dmcopytmp"));

                // Bước chính: thực hiện việc sao chép
                var nStep = 1;
                tong_so_ct = 0;
                // Each row is one step of progress; nStep ends one past the row count, which is
                // the step the compression uses.
                foreach (DataRow r in dmcopy.Rows)
                {
                    Save(r);
                    MainWin.SetValue(nStep++);
                }
                
                if (StartupBase.M_LAN == "V")
                    MainWin.AddAction("", "", "", string.Format("Tổng cộng có {0} chứng từ được sao chép ra", tong_so_ct));
                else
                    MainWin.AddAction("", "", "", string.Format("There are {0} voucher(s) coppied", tong_so_ct));

                // Bước cuối cùng: thực hiện việc nén file
                if (StartupBase.M_LAN == "V")
                    MainWin.SetMessage("Đang nén file ...");
                else
                    MainWin.SetMessage("File is Compressing ... ");
                Compress(StartUp.Info.FileName);
                try
                {
                    // The temp tree is needed only until the archive exists; a failed delete is
                    // ignored so completion still gets reported.
                    Directory.Delete(TempPath, true);
                }
                catch (Exception)
                {

                }

                MainWin.SetValue(nStep++);
                MainWin.Completed(ErrorCount);
            }));
            t.Start();
        }

        /// <summary>
        /// Returns false when a row is flagged for a category the user did not enable; rows with no
        /// such flag are always kept.
        /// </summary>
        public static bool IsCopy(DataRow r)
        {
            if (!StartUp.Info.IsCopyTSCD)
                if (r["is_tscd"].ToString().Trim() == "1")
                    return false;
            if (!StartUp.Info.IsCopyCCDC)
                if (r["is_ccdc"].ToString().Trim() == "1")
                    return false;
            if (!StartUp.Info.IsCopyGTSX)
                if (r["is_gia_thanh"].ToString().Trim() == "1")
                    return false;
            if (!StartUp.Info.IsCopyBTTD)
                if (r["is_bttd"].ToString().Trim() == "1")
                    return false;
            if (!StartUp.Info.IsCopyBTHTTD)
                if (r["is_bthttd"].ToString().Trim() == "1")
                    return false;
            return true;
        }

        /// <summary>
        /// Aborts the worker thread if there is one, ignores any error from the abort, and records
        /// the cancel in the actions list.
        /// </summary>
        public void Stop()
        {
            if (t == null) return;
            try
            {
                t.Abort();
            }
            catch (Exception)
            {

            }
            State = "NONE";
            t = null;
            MainWin.AddAction("", "", "", "          ================= User canceled =================");
        }

        /// <summary>
        /// Lists the distinct first characters of stt_rec in ct00 within the chosen date range,
        /// joined by commas, or returns "" when there are no rows. Start shows the result next to
        /// StartUp.Ws_Id.
        /// </summary>
        private string GetStt_recList()
        {
            var sql = "SELECT DISTINCT LEFT(stt_rec, 1) id FROM ct00 WHERE ngay_ct BETWEEN @Ngay_ct1 AND @Ngay_ct2";
            var c = new SqlCommand(sql);
            c.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = StartUp.Info.Ngay_ct1;
            c.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = StartUp.Info.Ngay_ct2;
            var ds = Sql.ExcuteReader(c);
            if (ds.Tables[0].Rows.Count == 0)
                return "";
            return string.Join(",", ds.Tables[0].Rows.Cast<DataRow>().Select(x => x["id"].ToString()).ToArray());
        }

        /// <summary>
        /// Ghi 1 dòng dữ liệu define trong dmcopy
        /// </summary>
        private void Save(DataRow r)
        {
            // Once State is not "NONE", every remaining row is skipped silently.
            if (State != "NONE") return;

            MainWin.SetMessage(string.Format(string_action, r["file_name"]));

            var state = "OK";
            var file_name = "";
            var ma_ct = "";
            var path = "";
            var CT00 = "";

            // Bước 1: Xác định câu lệnh truy vấn
            try
            {
                file_name = r["file_name"].ToString().Trim();

                ma_ct = r["ma_ct"].ToString().Trim();

                var type = r["type"].ToString().Trim();

                // Document codes that take the second script when Hd_thue is "0".
                string[] patt = { "HD3", "LSX", "HD8", "HDR", "HDS", "BC1", "BN1", "HD1", "HD4", "HD5", "HD9", "HDA", "HDB", "HDM",
                                    "PC1", "PK1", "PN1", "PN2", "PN9", "PNA", "PNB", "PNC", "PND", "PNF", "PNG", "PNK", "PT1", "PXD", "PXE", "PXF", "PXV" };
                // Values of a row's table_list that make BC rows filter on stt_rec through
                // dmcopytmp.
                string[] table_list = { "cosxlsx-cdspytcp", "CT00", "CT70", "CTCMO", "CTDMO", "CTGT20", "CTGT30", "CTGTGT", "CTHHD", "CTPBCCKC", "CTTT20", "CTTT30" };

                // Output goes to TempPath\<type>\<file_name>.xml, inside one of the subfolders
                // Prepare created.
                path = Path.Combine(TempPath, string.Format("{0}\\{1}.xml", r["type"].ToString().Trim(), file_name));

                bool dk = false;
                // Kiểm tra nếu file xuất ra là file không có hoá đơn thì không điều kiện vào lệnh sau.
                if (StartUp.Info.Hd_thue == "0")
                    if (patt.Any(x => x == ma_ct))
                        dk = true;
                // dk is true only when Hd_thue is "0" and ma_ct is in patt. Such rows run script2
                // instead of script.
                if (dk)
                {
                    var sql = r["script2"].ToString().Trim();

                    if (type.Equals("DL"))
                    {
                        // Stores the keys of the selected vouchers from #phtmp in dmcopytmp.
                        // Appending this to script2 sends it in the same batch, so it sees the
                        // temp table that batch works with.
                        sql += "; INSERT INTO dmcopytmp(stt_rec) SELECT stt_rec FROM #phtmp";
                        if (file_name.Equals("PXE"))
                            sql += "; INSERT INTO dmcopytmp(stt_rec) SELECT REPLACE(stt_rec, 'PXE', 'PNE') FROM #phtmp";
                        if (file_name.Equals("PXV"))
                            sql += "; INSERT INTO dmcopytmp(stt_rec) SELECT REPLACE(stt_rec, 'PXV', 'PNV') FROM #phtmp";
                        if (file_name.Equals("PNG"))
                            sql += "; INSERT INTO dmcopytmp(stt_rec) SELECT REPLACE(stt_rec, 'PNG', 'PXG') FROM #phtmp";
                    }
                    Command.CommandText = sql;
                }
                else
                {

                    var sql = r["script"].ToString().Trim();
                    var table_list1 = r["table_list"].ToString().Trim();
                    // When Hd_thue is "0", BC rows are narrowed to the vouchers in dmcopytmp.
                    // CTTT21 and CTTT31 match on stt_rec_hd and CTTT30BC on stt_rec_pn. Any other
                    // file whose table_list is in table_list matches on stt_rec, and that includes
                    // CTTT21 and CTTT31 when their table_list is listed.
                    if (type.Equals("BC") && StartUp.Info.Hd_thue.Equals("0"))
                    {
                        if (file_name.ToUpper() == "CTTT21" || file_name.ToUpper() == "CTTT31")
                            sql += " AND stt_rec_hd IN(SELECT stt_rec FROM dmcopytmp)";
                        if (file_name.ToUpper() == "CTTT30BC")
                            sql += " AND stt_rec_pn IN(SELECT stt_rec FROM dmcopytmp)";
                        else
                        if (table_list.Any(x => x == table_list1))
                            sql += " AND stt_rec IN(SELECT stt_rec FROM dmcopytmp)";
                    }
                    Command.CommandText = sql;
                }


                // Keeps the SQL text of the CT00 query so an error message for that row can show
                // it.
                if (file_name == "CT00")
                {
                    CT00 = StartupBase.SysObj.SqlString(Command);
                }
                

                // Bước 2: Đọc dữ liệu
                var ds = ReadData();
                ds.DataSetName = "ds";

                // Names result tables in order from the comma-separated table_list. Names beyond
                // the number of returned tables are ignored, and tables without a name keep their
                // default names.
                var list_table = r["table_list"].ToString().Trim().Split(',');
                for (int i = 0; i < list_table.Length; i++)
                    if (i < ds.Tables.Count)
                        ds.Tables[i].TableName = list_table[i];

                // Bước 3: Ghi ra xml
                ds.WriteXml(path, System.Data.XmlWriteMode.WriteSchema);

                // Computed only after the XML was written, so "DL" vouchers count toward
                // tong_so_ct only for files that were saved.
                state = GetState(r["type"].ToString().Trim(), ds);
            }
            catch (Exception ex)
            {
                // The error is logged as an action and the method returns early, so no "OK" line
                // is added for this row.
                ErrorCount++;

                string s = ex.Message;
                if (!string.IsNullOrEmpty(CT00))
                    s += "\n\n" + CT00;
                MainWin.AddAction(file_name, "ERROR", "", s);
                return;
            }

            // Bước 4: Thực hiện các đếm & thông báo
            MainWin.AddAction(file_name, "OK", state, "");
        }

        /// <summary>
        /// Fills a new DataSet from the shared Command, one DataTable per result set the current
        /// CommandText returns.
        /// </summary>
        public DataSet ReadData()
        {
            var da = new SqlDataAdapter(Command);
            var ds = new DataSet();
            da.Fill(ds);
            return ds;
        }

        /// <summary>
        /// Builds the count text for the actions list. "DL" and "KB" count rows in the first table
        /// whose name starts with "PH", or the last table if none does. Other types count rows in
        /// the first table, and an empty DataSet gives "".
        /// </summary>
        private string GetState(string type, DataSet ds)
        {
            if (ds.Tables.Count == 0)
                return "";
            switch (type.ToUpper())
            {
                case "DL":
                    DataTable tbl = ds.Tables[ds.Tables.Count - 1];
                    foreach (DataTable t in ds.Tables)
                        if (t.TableName.ToUpper().StartsWith("PH"))
                        {
                            tbl = t;
                            break;
                        }
                    // Only "DL" results add to the voucher total that Start reports at the end.
                    tong_so_ct += tbl.Rows.Count;
                    if (StartupBase.M_LAN == "V")
                        return string.Format("{0} c.từ", tbl.Rows.Count);
                    return string.Format("{0} voucher(s)", tbl.Rows.Count);
                case "KB":
                    DataTable tbl1 = ds.Tables[ds.Tables.Count - 1];
                    foreach (DataTable t in ds.Tables)
                        if (t.TableName.ToUpper().StartsWith("PH"))
                        {
                            tbl1 = t;
                            break;
                        }
                    if (StartupBase.M_LAN == "V")
                        return string.Format("{0} bút toán", tbl1.Rows.Count);
                    return string.Format("{0} entries", tbl1.Rows.Count);
            }
            if (StartupBase.M_LAN == "V")
                return string.Format("{0} dòng", ds.Tables[0].Rows.Count);
            return string.Format("{0} row(s)", ds.Tables[0].Rows.Count);
        }

        /// <summary>
        /// Created on first use with the connection string and the shared parameters, then reused
        /// for all rows. Save changes only CommandText, so the dates, unit and Ws_id are read from
        /// StartUp.Info once, on first access.
        /// </summary>
        private SqlCommand Command
        {
            get
            {
                if (_command != null) return _command;

                //Khởi tạo câu lệnh với các tham số chung
                SqlConnection conn = new SqlConnection(StartupBase.SysObj.M_ConnectString);
                _command = new SqlCommand("", conn);
                _command.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = StartUp.Info.Ngay_ct1;
                _command.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = StartUp.Info.Ngay_ct2;
                _command.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp.Info.Ma_Dvcs;
                _command.Parameters.Add("@Ws_id", SqlDbType.VarChar).Value = StartUp.Ws_Id;
                // The timeout is in seconds, so large exports can run for a long time before the
                // command gives up.
                _command.CommandTimeout = 9000000;
                return _command;
            }
        }

        /// <summary>
        /// Thực hiện chuẩn bị đường dẫn
        /// </summary>
        public void Prepare()
        {
            // The temp folder is named after the output file without its extension. For example,
            // an output of "data.rar" gives <system temp>\data.
            var file_name = Path.GetFileNameWithoutExtension(StartUp.Info.FileName);
            TempPath = Path.Combine(Path.GetTempPath(), file_name);
            try
            {
                // Xoá thư mục tạm trước
                if (Directory.Exists(TempPath))
                    Directory.Delete(TempPath, true);
                if (!Directory.Exists(TempPath))
                    Directory.CreateDirectory(TempPath);

                // Creates one subfolder per type code, matching the <type> part of the paths built
                // in Save.
                var s = Path.Combine(TempPath, "DM");
                if (!Directory.Exists(s))
                    Directory.CreateDirectory(s);
                s = Path.Combine(TempPath, "SD");
                if (!Directory.Exists(s))
                    Directory.CreateDirectory(s);
                s = Path.Combine(TempPath, "DL");
                if (!Directory.Exists(s))
                    Directory.CreateDirectory(s);
                s = Path.Combine(TempPath, "BC");
                if (!Directory.Exists(s))
                    Directory.CreateDirectory(s);
                s = Path.Combine(TempPath, "NL");
                if (!Directory.Exists(s))
                    Directory.CreateDirectory(s);
                s = Path.Combine(TempPath, "KB");
                if (!Directory.Exists(s))
                    Directory.CreateDirectory(s);

                // Runs after the folder exists, so StartUp.Info.Save can write into TempPath.
                StartUp.Info.Save(TempPath);
            }
            catch (Exception ex)
            {
                // Errors are only reported here, and Start goes on with the copy anyway.
                MainWin.AddAction("Prepare", "ERROR", "", ex.Message);
            }
        }

        private static void Compress(string outFile)
        {
            var p = Path.GetDirectoryName(outFile);
            if (!Directory.Exists(p)) Directory.CreateDirectory(p);
            // An existing archive is deleted so that rar's add command builds a new one instead of
            // adding to the old file.
            if (File.Exists(outFile)) File.Delete(outFile);

            var path = Directory.GetCurrentDirectory();
            // rar runs with TempPath as the process-wide current directory, so "*.*" with -r adds
            // the type subfolders under relative paths. The earlier directory is restored after
            // rar exits.
            Directory.SetCurrentDirectory(TempPath);
            var str = string.Format("a \"{0}\" -r \"{1}\"", outFile, "*.*");
            var process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo(StartupBase.SysObj.M_StartUp_Path + "rar.exe", str);
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo = startInfo;
            process.Start();
            // Blocks the worker thread until rar exits, so Start deletes the temp folder only
            // after the archive is written.
            process.WaitForExit();
            Directory.SetCurrentDirectory(path);
        }
    }
}
