/*
 * Imports purchase invoices into SQL Server. UploadInv bulk-copies each table of a DataSet into a
 * session temporary table on one open connection, runs SOImexInv_UploadInv, and reads the rows
 * left in #ph93. UploadFiles then downloads each invoice's zip through SmTCT.Hddr, extracts it
 * with 7Z.exe and stores its XML and HTML through SOImexInv_UploadFile. If that fails, it fetches
 * the detail JSON instead and maps those lines into ct93 using key=value files read by GetMapping.
 * The static State field gates that loop. Check_Mst_ban and CheckDoanhNghiepRuiRoThue add error
 * text to ph93 rows after checking the seller tax code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using static DalnoLio.Sys;
using ZalsaNex;
using SeldaVia;
using Ult = SeldaVia.Ult;
using DalnoLio;
using SmReport4;
using SmTCT;

namespace SOImexInv
{
    class Func
    {
        /// <summary>
        /// UploadFiles handles a row only while this equals 1. Any other value stops the loop
        /// before the next invoice, so changing it cancels a run between invoices.
        /// </summary>
        internal static int State;
        /// <summary>
        /// Set in the static constructor to vi-VN with "/" as the date separator. Convert and
        /// ConvertFromDetail parse date columns with it.
        /// </summary>
        public static readonly CultureInfo DateCulture;
        /// <summary>
        /// Set to vi-VN but with "." as the decimal separator and "," as the group separator, so
        /// "1,234.5" parses as 1234.5.
        /// </summary>
        public static readonly CultureInfo NumCulture;
        /// <summary>
        /// The first table of ds is the source count. Example: with 10 source rows and 7 rows left
        /// in #ph93, 3 are reported as existing; if UploadFiles returns 6 rows, 1 is reported as an
        /// error.
        /// </summary>
        public static void UploadInv(string token, DataSet ds)
        {
            if (ds == null || ds.Tables.Count == 0) return;
            // This one connection stays open until the files are handled. The #-tables made by
            // UploadTempData belong to its session, so the SELECT from #ph93 only sees them on
            // this connection.
            SqlConnection conn = GetConnection();
            foreach (DataTable dt in ds.Tables)
                UploadTempData(dt, conn);
            SqlCommand cmd = new SqlCommand("EXEC SOImexInv_UploadInv", conn);
            cmd.ExecuteNonQuery();
            DataSet ds2 = new DataSet();
            // #ph93 is a session temporary table. Its row count is taken as the number still to
            // process.
            SqlCommand cmd2 = new SqlCommand("SELECT id_hd,ttxly,mst_ban, kh_mau_hd0, ngay_ct0, so_seri0, so_ct0, tinh_trang_hd," +
                                             "ten_dv_ban, dia_chi_ban, noi_dung_loi FROM #ph93", conn);
            SqlDataAdapter ada = new SqlDataAdapter(cmd2);
            ada.Fill(ds2);
            int tot = ds.Tables[0].Rows.Count;
            int rows = ds2.Tables[0].Rows.Count;
            int exied = tot - rows;
            FrmWaiting.SetInfo(tot, exied, rows);
            // The returned list holds only the rows whose files were stored or whose detail JSON
            // was read. Every other row of #ph93 counts as an error below.
            List<DataRow> li = UploadFiles(token, ds2.Tables[0], conn);
            if (conn.State == ConnectionState.Open) conn.Close();

            int err = rows - li.Count;
            // Vietnamese summary. The English one below replaces it when StartupBase.IsVie is
            // false.
            string res = $"Tổng: {tot:#,0}, đã tồn tại: {exied:#,0}, đã xử lý: {rows:#,0}, lỗi: {err:#,0}";
            if (!StartupBase.IsVie)
                res = $"Total: {tot:#,0}, exited: {exied:#,0}, processed: {rows:#,0}, error: {err:#,0}";
            FrmWaiting.Finish(res);
        }

        /// <summary>
        /// Looks up each distinct seller tax code once through GetMstInfo, which returns key/value
        /// rows. It compares the registered name, optionally the address, and the status with each
        /// matching row, then sets tinh_trang_hd "2" and an error list on rows that differ. Finally
        /// it writes every "2" row back to ph93. Any exception ends the method silently, and rows
        /// already changed in tbl stay changed in memory only.
        /// </summary>
        public static void Check_Mst_ban(DataTable tbl, SqlConnection conn)
        {
            try
            {
                // Distinct codes mean an invoice batch from one seller costs a single lookup.
                string[] tbl_mst = tbl.Rows.Cast<DataRow>().Select(x => x["mst_ban"].ToString().Trim()).Distinct().ToArray();
                DataView dv = new DataView(tbl);
                // FindRows searches the sort column, so Sort must name mst_ban before the loop.
                dv.Sort = "mst_ban";
                foreach (string mst in tbl_mst)
                {
                    // Writing through these DataRowView items edits the rows of tbl itself, which
                    // the query at the end reads back.
                    DataRowView[] drs = dv.FindRows(mst);
                    if (drs.Length == 0) continue;
                    DataTable tblInfo = DalnoLio.Sys.Func.GetMstInfo(mst);
                    // An unknown code marks every row of that seller as an error, and none of the
                    // later comparisons run for it.
                    if (tblInfo == null || tblInfo.Rows.Count == 0)
                    {
                        foreach (DataRowView dr in drs)
                        {
                            dr["tinh_trang_hd"] = "2";
                            dr["noi_dung_loi"] = "Mã số thuế không tồn tại";
                        }

                        continue;
                    }

                    string tenDorsarelTy = "", diaChi = "", status = "", tinhTrang = "";
                    // Only four keys are used and others are ignored. If a key repeats, its last
                    // value wins.
                    foreach (DataRow drv in tblInfo.Rows)
                    {
                        string key = drv["key"].ToString().Trim();
                        switch (key)
                        {
                            case "ten_dorsarel_ty":
                                tenDorsarelTy = drv["value"].ToString().Trim();
                                break;
                            case "dia_chi":
                                diaChi = drv["value"].ToString().Trim();
                                break;
                            case "status":
                                status = drv["value"].ToString().Trim();
                                break;
                            case "tinh_trang":
                                tinhTrang = drv["value"].ToString().Trim();
                                break;
                        }
                    }
                    const string country_name = "việt nam";

                    // Both sides go through the same cleaning, so the comparison ignores case,
                    // spaces and punctuation. For example, "Công ty A.B-C" and "CONG TY ABC"
                    // differ only if their letters differ.
                    tenDorsarelTy = CleanName(tenDorsarelTy);
                    diaChi = CleanAddress(diaChi);

                    foreach (DataRowView dr in drs)
                    {
                        string ten_dv_mua = CleanName(dr["ten_dv_mua"].ToString());
                        List<string> errors = new List<string>();
                        if (!tenDorsarelTy.Equals(ten_dv_mua, StringComparison.OrdinalIgnoreCase))
                            errors.Add("Sai tên đơn vị người mua");
                        // Config.IsChkAdrr switches the address comparison on or off. The name
                        // comparison always runs.
                        if (Config.IsChkAdrr)
                        {
                            string dia_chi_mua = CleanAddress(dr["dia_chi_mua"].ToString());
                            if (dia_chi_mua.EndsWith(country_name))
                                dia_chi_mua = dia_chi_mua.Substring(0, dia_chi_mua.Length - country_name.Length).TrimEnd();
                            if (!diaChi.Equals(dia_chi_mua, StringComparison.OrdinalIgnoreCase))
                                errors.Add("Sai địa chỉ người mua");
                        }

                        // A status other than "00" adds the registry's own tinh_trang text as an
                        // error.
                        if (status != "00")
                            errors.Add(tinhTrang);
                        // Rows that pass every check keep whatever tinh_trang_hd and noi_dung_loi
                        // they already had.
                        if (errors.Count == 0)
                        {
                            continue;
                        }

                        // An existing message is kept by appending it after the new errors rather
                        // than overwriting it.
                        if (dr["noi_dung_loi"].ToString().Trim() != "")
                            errors.Add(dr["noi_dung_loi"].ToString().Trim());
                        // Index 0 keeps its capital letter and the rest are lowercased. For
                        // example, two errors join as "Sai tên đơn vị người mua, sai địa chỉ người
                        // mua".
                        for (int i = 1; i < errors.Count; i++)
                            errors[i] = errors[i].ToString().Trim().ToLower();

                        dr["tinh_trang_hd"] = "2";
                        dr["noi_dung_loi"] = string.Join(", ", errors.ToArray());
                    }
                }

                // This collects every row whose status is "2", including rows marked before this
                // method ran. It emits one UPDATE per row and doubles single quotes inside the
                // literals.
                DataRow[] drsErr = tbl.Rows.Cast<DataRow>().Where(x => x["tinh_trang_hd"].ToString() == "2").ToArray();
                if (drsErr.Length == 0) return;
                string query = string.Join("\n", drsErr.Select(x =>
                    $"UPDATE ph93 SET tinh_trang_hd = '{x["tinh_trang_hd"].ToString().Replace("'", "''")}', noi_dung_loi = N'{x["noi_dung_loi"].ToString().Replace("'", "''")}' WHERE id_hd = '{x["id_hd"].ToString().Replace("'", "''")}';").ToArray());
                SqlCommand cmd = new SqlCommand(query, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads the active (status '1') tax codes from dmdnruiro and appends a fixed note to
        /// noi_dung_loi of each ph93 row whose seller matches one of them. It works on a copy of
        /// the first table, so ds itself is not changed. An empty list, no match, or any exception
        /// leaves the database unchanged.
        /// </summary>
        internal static void CheckDoanhNghiepRuiRoThue(DataSet ds, SqlConnection conn)
        {
            try
            {
                string errorText = "Doanh nghiệp rủi ro theo công văn số 1798/TCT-TTKT ngày 16/5/2023.";
                // Holds codes already found in the list, so later invoices from the same seller
                // skip the linear scan of dmdnruiro.
                HashSet<string> companyName = new HashSet<string>();
                DataTable tbl = ds.Tables[0].Copy();
                SqlCommand cmd = new SqlCommand() { Connection = conn};
                cmd.CommandText = "select rtrim(ltrim(ma_so_thue)) as ma_so_thue from dmdnruiro where status = '1'";
                DataTable dmdnruiro = DalnoLio.Sql.ExcuteReader(cmd).Tables[0];
                if (dmdnruiro.Rows.Count == 0)
                    return;
                // CommandText is cleared so it can collect the UPDATE batch. The empty check below
                // then tells whether any row matched.
                cmd.CommandText = "";

                foreach (DataRow dr in tbl.Rows)
                {
                    string mstNguoiBan = dr["mst_ban"].ToString().Trim();
                    string id_hd = dr["id_hd"].ToString().Trim();
                    if (companyName.Contains(mstNguoiBan))
                    {
                        cmd.CommandText += GetUpdateQuerynoi_dung_loi(errorText, id_hd);
                    }
                    else if (dmdnruiro.Rows.Cast<DataRow>().Any(x => x["ma_so_thue"].ToString() == mstNguoiBan))
                    {
                        companyName.Add(mstNguoiBan);
                        cmd.CommandText += GetUpdateQuerynoi_dung_loi(errorText, id_hd);
                    }
                }
                if (cmd.CommandText == "")
                    return;
                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds one UPDATE statement ending in ";\n", so several can be concatenated into one
        /// batch.
        /// </summary>
        private static string GetUpdateQuerynoi_dung_loi(string errorText, string id_hd)
        {
            string query = "UPDATE ph93";
            // The CASE keeps earlier text. A NULL or empty value becomes the note alone, while "X"
            // becomes "X; " followed by the note.
            query += " SET noi_dung_loi = case when isnull(noi_dung_loi, '') = '' then N'" + errorText + "' else noi_dung_loi + N'; " + errorText + "' end";
            query += " WHERE id_hd = '" + (id_hd ?? "").Replace("'", "''") + "';\n";
            return query;
        }

        /// <summary>
        /// Reduces text to a lowercase key with all spaces, '.', ',', '-', '_' and '/' removed. For
        /// example, " Cty A.B - C/D " becomes "ctyabcd". Null or empty input gives "".
        /// </summary>
        private static string CleanText(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            text = text.Trim().Replace("  ", " ");
            text = text.Trim().Replace(" ", "");
            text = text.Replace(".", "").Replace(",", "").Replace("-", "").Replace("_", "");
            text = text.Trim().Replace("/", "");
            return text.ToLower();
        }

        private static string CleanName(string text)
        {
            return CleanText(text);
        }

        private static string CleanAddress(string text)
        {
            // Null or empty input comes back unchanged, so null stays null here, unlike in
            // CleanText.
            if (string.IsNullOrEmpty(text)) return text;
            // The full city name is replaced before "thành phố" and "hồ chí minh" are handled
            // separately. So "thành phố hồ chí minh" and "tp. hồ chí minh" both end as "tphcm"
            // after CleanText.
            text = text.ToLower().Trim().Replace("thành phố hồ chí minh", "tphcm");
            // The prefixes include their trailing space, so "phường 5" becomes "p5" but a word
            // merely starting with these letters is left alone.
            text = text.Replace("phường ", "p");
            text = text.Replace("quận ", "q");
            text = text.Replace("thị xã ", "tx");
            text = text.Replace("thị trấn ", "tt");
            text = text.ToLower().Trim().Replace("thành phố", "tp");
            text = text.ToLower().Trim().Replace("hồ chí minh", "hcm");
            text = text.ToLower().Trim().Replace("việt nam", "");
            return CleanText(text);
        }

        /// <summary>
        /// Creates an empty session table #&lt;TableName&gt; with the server table's column
        /// definitions by selecting no rows (WHERE 1=0), then bulk-copies tbl into it. The server
        /// table must exist under the same name. The temp table is created even when tbl is empty,
        /// so later SQL on this connection can still reference it.
        /// </summary>
        public static void UploadTempData(DataTable tbl, SqlConnection connection)
        {
            string tableName = tbl.TableName;
            // This also removes from tbl any column the server table lacks. The list keeps tbl's
            // column order, so the temp table's column ordinals match tbl.
            string fields = GetMergeFields(tbl, true);
            string q0 = $"Select {fields} Into [#{tableName}] From [{tableName}] Where 1=0";
            using (SqlCommand cmd = new SqlCommand(q0, connection))
            {
                cmd.CommandTimeout = 900000;
                cmd.ExecuteNonQuery();
            }

            if (tbl.Rows.Count == 0) return;
            // No column mappings are set, so SqlBulkCopy matches columns by position. That works
            // because the temp table was built from tbl's own column list.
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
            {
                bulkCopy.BatchSize = 100;
                bulkCopy.BulkCopyTimeout = 9000000;
                string destinationTableName = $"[#{tableName}]";
                bulkCopy.DestinationTableName = destinationTableName;
                bulkCopy.WriteToServer(tbl);
            }
        }

        /// <summary>
        /// Bulk-copies straight into the permanent table named tbl.TableName, matching columns by
        /// position. Tables built from the SELECT * templates below already have the server's
        /// column order. A null or empty table does nothing.
        /// </summary>
        public static void UploadData(DataTable tbl, SqlConnection connection)
        {
            if (tbl == null || tbl.Rows.Count == 0) return;
            string tableName = tbl.TableName;

            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
            {
                bulkCopy.BatchSize = 100;
                bulkCopy.BulkCopyTimeout = 9000000;
                bulkCopy.DestinationTableName = tableName;
                bulkCopy.WriteToServer(tbl);
            }
        }

        /// <summary>
        /// For each row of #ph93, this downloads and stores the invoice files, falling back to the
        /// detail JSON when that fails. It reports progress and removes the row's temporary folder.
        /// After the loop, it maps all collected JSON lines into ct93 and bulk-copies them on conn.
        /// </summary>
        public static List<DataRow> UploadFiles(string token, DataTable tbl, SqlConnection conn)
        {
            DataTable tblDetail = JsonData.InitDataDetail();
            List<DataRow> li = new List<DataRow>();
            int count = 0;
            foreach (DataRow dr in tbl.Rows)
            {
                // The check comes before each row, so a row already in progress always finishes.
                if (State != 1) break;
                count++;
                // The cast requires ngay_ct0 to hold a non-null DateTime. Otherwise the loop
                // throws.
                DateTime ngay_ct0 = (DateTime)dr["ngay_ct0"];
                string ngay_ct = ngay_ct0.ToString("yyyyMMdd");
                string id_hd = dr["id_hd"].ToString().Trim();
                // Each invoice gets its own folder under StartUp.TempPath, which is deleted at the
                // end of the iteration.
                string tempPath = Path.Combine(StartUp.TempPath, id_hd);
                if (!Directory.Exists(tempPath))
                    Directory.CreateDirectory(tempPath);

                string mst_ban = dr["mst_ban"].ToString().Trim();
                string ten_dv_ban = dr["ten_dv_ban"].ToString().Trim();
                string kh_mau_hd = dr["kh_mau_hd0"].ToString().Trim();
                string so_seri = dr["so_seri0"].ToString().Trim();
                string so_ct = dr["so_ct0"].ToString().Trim();
                string ttxly = dr["ttxly"].ToString().Trim();
                string file_zip = Path.Combine(tempPath, $"{id_hd}.zip");

                Thread.Sleep(1500);
                string res = "";
                // Only the exact string "OK" counts as success. Any other text is treated as an
                // error message and later written to the log.
                res = SmTCT.Hddr.DownloadFile(token, mst_ban, kh_mau_hd, so_seri, so_ct, file_zip, ttxly);
                if (res == "OK")
                {
                    // The storage result replaces res, so a storage failure also leads into the
                    // JSON fallback below.
                    res = UploadFile(id_hd, mst_ban, ngay_ct, so_seri, so_ct, file_zip, conn);
                    if (res == "OK")
                        li.Add(dr);

                    // Runs only when the files were stored; otherwise the detail JSON supplies the lines.
                    if (res == "OK")
                        CheckCt(id_hd);
                }

                if (res != "OK")
                {
                    Thread.Sleep(3500);
                    string jsondata = SmTCT.Hddr.GetInvDetail(token, mst_ban, kh_mau_hd, so_seri, so_ct, ttxly);
                    // A reply is accepted only if it looks like a JSON object. Its lines are added
                    // to tblDetail and uploaded after the loop.
                    if (!string.IsNullOrEmpty(jsondata) && jsondata.StartsWith("{") && jsondata.EndsWith("}"))
                    {
                        li.Add(dr);
                        JsonData.ToDetailTable(jsondata, tblDetail);
                    }
                }

                string ma_msg = mst_ban.Trim() + " - " + ten_dv_ban.Trim();
                FrmWaiting.SetMessage(count, ma_msg, ngay_ct0.ToString("dd-MM-yyyy"), so_ct);

                #region Dọn dẹp sau khi đã tải lên
                try
                {
                    if (Directory.Exists(tempPath))
                        Directory.Delete(tempPath, true);
                }
                catch (Exception)
                {
                }

                try
                {
                    // WriteAllText replaces the file each time, so only the most recent failure
                    // stays in UploadFile.log.
                    if (res != "OK")
                        File.WriteAllText(Path.Combine(Path.GetTempPath(), "UploadFile.log"), res + "\n" + file_zip);
                }
                catch (Exception)
                {
                }
                #endregion
            }

            // LoadCtData returns null when the ct93 template or its mapping file is missing.
            // UploadData then does nothing.
            DataTable tblct = LoadCtData(tblDetail);
            UploadData(tblct, conn);
            return li;
        }

        /// <summary>
        /// Stores invoice.xml with its hash, lookup key and link (type "1"), then invoice.html
        /// (type "2"). Errors during storage return their message. Missing files or an
        /// unreadable XML also return an error text.
        /// </summary>
        internal static string UploadFile(string id_hd, string mst_ban, string ngay_ct0, string so_seri0, string so_ct0, string file_zip, SqlConnection conn)
        {
            string ngay_ct = ngay_ct0;
            if (!File.Exists(file_zip))
                return $"File '{file_zip}' not found.";

            // The zip is unpacked into its own folder, so invoice.xml and invoice.html are looked
            // up next to it.
            Extract(file_zip);

            string file_path = Path.GetDirectoryName(file_zip);

            string file_xml = Path.Combine(file_path, "invoice.xml");
            if (!File.Exists(file_xml))
                return $"File '{file_xml}' not found.\n";

            try
            {

                DataSet ds = Ult.ReadXml(file_xml);
                if (ds == null) return "Read Xml file error.\n";
                // A NLap value in TTChung overrides the date passed in. Removing dashes turns
                // yyyy-MM-dd text into the yyyyMMdd form parsed below.
                if (ds.Tables.Contains("TTChung"))
                {
                    DataTable tblttchung = ds.Tables["TTChung"];
                    if (tblttchung.Rows.Count > 0 && tblttchung.Columns.Contains("NLap"))
                    {
                        ngay_ct0 = tblttchung.Rows[0]["NLap"].ToString();
                        ngay_ct = ngay_ct0.Replace("-", "");
                    }
                }

                // A date not in yyyyMMdd form throws here. The catch then returns the exception
                // message instead of "OK".
                DateTime date = DateTime.ParseExact(ngay_ct, "yyyyMMdd", CultureInfo.InvariantCulture);
                // The name is built from the seller code, the invoice number and the date as
                // ddMMyyyy. Any '/' in the number is replaced with '_' so the name holds no path
                // separators.
                string file_name = $"{mst_ban}_{so_ct0}_{date:ddMMyyyy}.xml".Replace('/', '_');

                string[] keysearchlink = ExtractKeySearchAndLink(file_xml);
                string hash_code = Data.GetMD5HashFromFile(file_xml);

                SqlCommand cmd = new SqlCommand("EXEC SOImexInv_UploadFile @Id_hd, @File_name, @File_type, @Hash_code, @File_contain," +
                                                "@KeySearch, @Link_Tracuu", conn);

                cmd.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = id_hd;
                cmd.Parameters.Add("@File_name", SqlDbType.VarChar).Value = file_name;
                cmd.Parameters.Add("@File_type", SqlDbType.VarChar).Value = "1";
                cmd.Parameters.Add("@Hash_code", SqlDbType.VarChar).Value = hash_code;
                cmd.Parameters.Add("@File_contain", SqlDbType.Image).Value = File.ReadAllBytes(file_xml);
                cmd.Parameters.Add("@KeySearch", SqlDbType.VarChar).Value = keysearchlink[0];
                cmd.Parameters.Add("@Link_Tracuu", SqlDbType.VarChar).Value = keysearchlink[1];

                cmd.ExecuteNonQuery();

                string file_html = Path.Combine(file_path, "invoice.html");
                // The XML has already been stored at this point, so a missing HTML file returns an
                // error while the XML row stays in the database.
                if (!File.Exists(file_html))
                    return $"File '{file_html}' not found.";

                string file_name1 = $"{mst_ban}_{so_ct0}_{date:ddMMyyyy}.html".Replace('/', '_');
                string hash_code1 = Data.GetMD5HashFromFile(file_html);

                SqlCommand cmd1 = new SqlCommand("EXEC SOImexInv_UploadFile @Id_hd, @File_name, @File_type, @Hash_code, @File_contain", conn);

                cmd1.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = id_hd;
                cmd1.Parameters.Add("@File_name", SqlDbType.VarChar).Value = file_name1;
                cmd1.Parameters.Add("@File_type", SqlDbType.VarChar).Value = "2";
                cmd1.Parameters.Add("@Hash_code", SqlDbType.VarChar).Value = hash_code1;
                cmd1.Parameters.Add("@File_contain", SqlDbType.Image).Value = File.ReadAllBytes(file_html);

                cmd1.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return "OK";
        }

        /// <summary>
        /// Always returns two elements: a lookup key and a link, each "" when not found. The
        /// MSTTCGP value picks which TTin entry under TTKhac holds them. Only two branches read a
        /// link, and any unlisted value leaves both empty.
        /// </summary>
        public static string[] ExtractKeySearchAndLink(string file_xml)
        {
            if (string.IsNullOrEmpty(file_xml) || !File.Exists(file_xml)) return new[] { "", "" };
            string keysearch = "";
            string link = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Setting XmlResolver to null stops Load from fetching external DTDs or entities
                // referenced by the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(file_xml);
                XmlNode nni = xmlDoc.SelectSingleNode("//MSTTCGP");
                if (nni == null) return new[] { "", "" };
                switch (nni.InnerText.Trim())
                {
                    case "0100109106": //Viettel
                        nni = xmlDoc.SelectSingleNode("//TTChung/TTKhac/TTin[TTruong='Mã số bí mật']/DLieu");
                        if (nni != null) keysearch = nni.InnerText.Trim();
                        break;
                    case "0100727825": //MobiFone
                        nni = xmlDoc.SelectSingleNode("//TTChung/TTKhac/TTin[TTruong = 'KeySearch']/DLieu");
                        if (nni != null) keysearch = nni.InnerText.Trim();
                        break;
                    case "0101243150": //VNPT
                        nni = xmlDoc.SelectSingleNode("//TTKhac/TTin[TTruong = 'TransactionID']/DLieu");
                        if (nni != null) keysearch = nni.InnerText.Trim();
                        break;
                    case "0101300842": //FPT
                        nni = xmlDoc.SelectSingleNode("//TTChung/TTKhac/TTin[TTruong = 'Mã TC']/DLieu");
                        if (nni != null) keysearch = nni.InnerText.Trim();
                        nni = xmlDoc.SelectSingleNode("//TTChung/TTKhac/TTin[TTruong = 'DC TC']/DLieu");
                        if (nni != null) link = nni.InnerText.Trim();
                        break;
                    case "0105987432": //CAMID
                        nni = xmlDoc.SelectSingleNode("//TTChung/TTKhac/TTin[TTruong = 'Fkey']/DLieu");
                        if (nni != null) keysearch = nni.InnerText.Trim();
                        nni = xmlDoc.SelectSingleNode("//TTChung/TTKhac/TTin[TTruong = 'PortalLink']/DLieu");
                        if (nni != null) link = nni.InnerText.Trim();
                        break;
                    case "0401486901": //BKAV
                        nni = xmlDoc.SelectSingleNode("//TTChung/TTKhac/TTin[TTruong = 'QuanLy_SoBaoMat']/DLieu");
                        if (nni != null) keysearch = nni.InnerText.Trim();
                        break;
                }
            }
            catch (XmlException)
            {
            }
            catch (Exception)
            {
            }

            return new[] { keysearch, link };
        }

        /// <summary>
        /// Runs 7Z.exe from Env.AppPath with "x" to extract with paths, -y to answer yes to every
        /// prompt, -r for recursion and -o to set the output folder, which is the zip's own folder.
        /// WaitForExit makes the extracted files exist before UploadFile checks for them. The exit
        /// code is not read, so UploadFile notices a failed extraction only through the missing
        /// invoice.xml.
        /// </summary>
        public static void Extract(string inFile)
        {
            if (!File.Exists(inFile)) return;
            string dir = Path.GetDirectoryName(inFile);
            string args = $"x \"{inFile}\" -y -r -o\"{dir}\"";
            System.Diagnostics.Process pProcess = new System.Diagnostics.Process();
            pProcess.StartInfo = new System.Diagnostics.ProcessStartInfo(Env.AppPath + "7Z.exe", args);
            pProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            pProcess.StartInfo.CreateNoWindow = true; //not diplay a windows
            pProcess.Start();
            pProcess.WaitForExit();
        }

        /// <summary>
        /// This changes the caller's DataTable by removing every column absent from the server
        /// table. It returns the remaining names comma-separated in tbl's order. If ReadStruct
        /// finds no such table, every column is removed and "" is returned.
        /// </summary>
        public static string GetMergeFields(DataTable tbl, bool isid)
        {
            string tableName = tbl.TableName;
            string[] tblstruct = ReadStruct(tableName, isid);
            string fields = "";
            var del = tbl.Columns.Cast<DataColumn>().Where(x => !tblstruct.Contains(x.ColumnName)).ToArray();
            foreach (DataColumn dc in del)
                tbl.Columns.Remove(dc);

            foreach (DataColumn cl in tbl.Columns)
            {
                if (string.IsNullOrEmpty(fields.Trim()))
                    fields += cl.ColumnName;
                else
                    fields += "," + cl.ColumnName;
            }
            return fields;
        }

        /// <summary>
        /// Lists the column names of every table with this name in INFORMATION_SCHEMA. When isid is
        /// false, the EXCEPT drops identity columns, and it also removes duplicate names.
        /// </summary>
        public static string[] ReadStruct(string name, bool isid)
        {
            string sql = "SELECT column_name as name FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @name";
            if (!isid)
                sql += "\nEXCEPT\nSELECT a.name FROM sys.identity_columns a JOIN sys.objects b ON a.object_id = b.object_id WHERE b.name = @name";
            // This opens a connection of its own on each call and closes it after the read.
            DataSet ds = new DataSet();
            using (SqlConnection conn = GetConnection())
            {
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = name ?? "";
                SqlDataAdapter ada = new SqlDataAdapter(cmd);
                ada.Fill(ds);
            }
            if (ds.Tables.Count == 0) return new string[0];
            return ds.Tables[0].Rows.Cast<DataRow>().Select(x => x["name"].ToString().Trim()).ToArray();
        }

        /// <summary>
        /// Each call opens a new connection, and the caller owns closing it.
        /// </summary>
        internal static SqlConnection GetConnection()
        {
            SqlConnection connection = new SqlConnection(StartupBase.SysObj.M_ConnectString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// The culture objects are created here rather than taken from CultureInfo.GetCultureInfo,
        /// because their formats are changed below.
        /// </summary>
        static Func()
        {
            DateCulture = new CultureInfo("vi-VN");
            NumCulture = new CultureInfo("vi-VN");
            NumCulture.NumberFormat.NumberDecimalSeparator = ".";
            NumCulture.NumberFormat.NumberGroupSeparator = ",";
            DateCulture.DateTimeFormat.DateSeparator = "/";
        }

        /// <summary>
        /// WHERE 1=0 returns only the schema of ph93 and ct93gt, in that order, so the two tables
        /// are named by position.
        /// </summary>
        private static DataSet GetPhDataTemplate()
        {
            SqlCommand cmd = new SqlCommand("SELECT * FROM ph93 WHERE 1 =0;" +
                                            "SELECT * FROM ct93gt WHERE 1 =0;");
            DataSet ds = DalnoLio.Sql.ExcuteReader(cmd);
            ds.Tables[0].TableName = "ph93";
            ds.Tables[1].TableName = "ct93gt";
            return ds;
        }

        private static DataSet GetCtDataTemplate()
        {
            SqlCommand cmd = new SqlCommand("SELECT * FROM ct93 WHERE 1 =0;" +
                                            "SELECT * FROM ct93gt WHERE 1 =0");
            DataSet ds = DalnoLio.Sql.ExcuteReader(cmd);
            ds.Tables[0].TableName = "ct93";
            ds.Tables[1].TableName = "ct93gt";
            return ds;
        }

        /// <summary>
        /// Maps the first JSON table into new ph93 rows and the second into ct93gt rows, each
        /// through its mapping file. Every early return gives back the templates as filled so far,
        /// so a missing mapping or table yields empty or partial data rather than an error.
        /// </summary>
        public static DataSet LoadPhData(string jsondata)
        {
            DataSet dsTemp = GetPhDataTemplate();
            DataSet ds = JsonData.ToDataSet(jsondata);
            if (ds.Tables.Count < 1) return dsTemp;
            DataTable tbl1 = ds.Tables[0];
            DataTable tbl2 = dsTemp.Tables[0]; //ph93
            string tablename2 = tbl2.TableName;
            if (tablename2 != "ph93") return dsTemp;
            Dictionary<string, string> dic = GetMapping("FromJson", $"{tablename2}.MAP");
            if (dic.Count == 0) return dsTemp;
            DateTime date = User.Date;
            string time = User.Time;
            int user_id = User.M_User_Id;
            string ma_dvcs = StartupBase.SysObj.M_ma_dvcs.Trim();
            foreach (DataRow dr1 in tbl1.Rows)
            {
                DataRow dr2 = tbl2.NewRow();
                // Every new row gets the unit, status "1", current user, date, time, voucher code
                // and workstation before mapped values are applied, so a mapping entry for these
                // columns overrides them.
                dr2["ma_dvcs"] = ma_dvcs;
                dr2["tinh_trang_hd"] = "1";
                dr2["date"] = dr2["date0"] = date;
                dr2["time"] = dr2["time0"] = time;
                dr2["user_id"] = dr2["user_id0"] = user_id;
                dr2["ma_ct"] = StartupBase.Ma_ct;
                dr2["ws_id"] = Option.M_WS_ID;
                foreach (KeyValuePair<string, string> p in dic)
                {
                    // Mapping keys are target columns and values are source columns. A pair naming
                    // a missing column on either side is skipped.
                    if (!tbl2.Columns.Contains(p.Key) || !tbl1.Columns.Contains(p.Value)) continue;
                    dr2[p.Key] = Convert(p.Key, tbl2.Columns[p.Key].DataType, dr1[p.Value]);
                }

                decimal t_tien = dr2["t_tien"].ToDec();
                decimal t_phi = dr2["t_phi"].ToDec();
                decimal t_ck = dr2["t_ck"].ToDec();
                // Example: with t_tien 1000, t_phi 50 and t_ck 20, t_tien and t_tien_nt become
                // 1050, while t_tien0 and t_tien_nt0 become 1070.
                dr2["t_tien"] = dr2["t_tien_nt"] = t_tien + t_phi;
                dr2["t_tien0"] = dr2["t_tien_nt0"] = t_tien + t_phi + t_ck;
                tbl2.Rows.Add(dr2);
            }
            if (ds.Tables.Count < 2) return dsTemp;
            DataTable tblctgt1 = ds.Tables[1];
            DataTable tblctgt2 = dsTemp.Tables[1]; //ct93gt
            tablename2 = tblctgt2.TableName;
            if (tablename2 != "ct93gt") return dsTemp;
            dic = GetMapping("FromJson", $"{tablename2}.MAP");
            if (dic.Count == 0) return dsTemp;
            foreach (DataRow dr1 in tblctgt1.Rows)
            {
                DataRow dr2 = tblctgt2.NewRow();
                foreach (KeyValuePair<string, string> p in dic)
                {
                    if (!tblctgt2.Columns.Contains(p.Key) || !tblctgt1.Columns.Contains(p.Value)) continue;
                    dr2[p.Key] = Convert(p.Key, tblctgt2.Columns[p.Key].DataType, dr1[p.Value]);
                }
                tblctgt2.Rows.Add(dr2);
            }

            return dsTemp;
        }

        /// <summary>
        /// Maps detail rows collected from JSON into ct93 rows using the FromJson mapping. It
        /// returns null when the template or mapping is unavailable.
        /// </summary>
        public static DataTable LoadCtData(DataTable tbl)
        {
            DataSet ds = GetCtDataTemplate();
            if (ds.Tables.Count == 0) return null;
            DataTable tbl2 = ds.Tables[0]; //ct93
            string tablename2 = tbl2.TableName;
            if (tablename2 != "ct93") return null;
            Dictionary<string, string> dic = GetMapping("FromJson", $"{tablename2}.MAP");
            if (dic.Count == 0) return null;
            foreach (DataRow dr1 in tbl.Rows)
            {
                DataRow dr2 = tbl2.NewRow();
                foreach (KeyValuePair<string, string> p in dic)
                {
                    if (!tbl2.Columns.Contains(p.Key) || !tbl.Columns.Contains(p.Value)) continue;
                    dr2[p.Key] = ConvertFromDetail(p.Key, tbl2.Columns[p.Key].DataType, dr1[p.Value]);
                    switch (p.Key)
                    {
                        case "thue_suat":
                        case "thue_suati":
                        case "tl_ck":
                            // Rates arrive as fractions and are stored as percentages. For
                            // example, 0.1 becomes 10.
                            dr2[p.Key] = dr2[p.Key].ToDec() * 100;
                            break;
                        case "ma_thue_i":
                            // A percent sign is dropped and a single digit is padded. So "5%"
                            // becomes "05", "10%" stays "10", and an empty value becomes "00".
                            string val = dr2[p.Key].ToString().Trim().Trim('%');
                            if (val.Length < 2) val = val.PadLeft(2, '0');
                            dr2[p.Key] = val;
                            break;
                    }
                }
                tbl2.Rows.Add(dr2);
            }

            return tbl2;
        }

        /// <summary>
        /// Fills ct93 from the XML's HHDVu table using the FromXML mapping, tagging each row with
        /// id_hd. It then appends one ct93 line per LPhi fee that has a TPhi amount.
        /// </summary>
        public static DataSet LoadCtData(string id_hd, DataSet invds)
        {
            DataSet ds0 = GetCtDataTemplate();
            if (invds.Tables.Count < 2) return ds0;
            DataTable tbl1 = null;
            foreach (DataTable tbl2 in ds0.Tables)
            {
                string tablename2 = tbl2.TableName;
                switch (tablename2)
                {
                    case "ph93":
                        break;
                    case "ct93":
                        tbl1 = invds.Tables["HHDVu"];
                        break;
                    case "ct93gt":
                        break;
                }

                Dictionary<string, string> dic = GetMapping("FromXML", $"{tablename2}.MAP");
                if (dic.Count == 0) continue;
                foreach (DataRow dr1 in tbl1.Rows)
                {
                    DataRow dr2 = tbl2.NewRow();
                    dr2["id_hd"] = id_hd;
                    foreach (KeyValuePair<string, string> p in dic)
                    {
                        if (!tbl2.Columns.Contains(p.Key) || !tbl1.Columns.Contains(p.Value)) continue;
                        dr2[p.Key] = Convert(p.Key, tbl2.Columns[p.Key].DataType, dr1[p.Value]);
                    }
                    tbl2.Rows.Add(dr2);
                }
            }
            if (!invds.Tables.Contains("LPhi")) return ds0;
            DataTable tblphi = invds.Tables["LPhi"];
            if (!tblphi.Columns.Contains("TLPhi") || !tblphi.Columns.Contains("TPhi")) return ds0;
            DataTable tblct = ds0.Tables["ct93"];
            int max_stt = tblct.Rows.Cast<DataRow>().Select(x => x["stt"].ToString().TryToInt()).DefaultIfEmpty(0).Max();
            // Fee lines continue the numbering. For example, if the highest stt is 3, two fees get
            // 4 and 5, and an empty ct93 starts them at 1.
            int stt = max_stt + 1;
            foreach (DataRow dr in tblphi.Rows)
            {
                object obj = dr["TPhi"];
                if (obj == null || obj == DBNull.Value || (string)obj == string.Empty) continue;
                DataRow dr2 = tblct.NewRow();
                dr2["id_hd"] = id_hd;
                dr2["stt"] = stt++;
                dr2["ten_vt_inv"] = dr["TLPhi"];
                dr2["tien0"] = ConvertFromDetail(null, typeof(decimal), obj.ToString());
                tblct.Rows.Add(dr2);
            }
            return ds0;
        }

        /// <summary>
        /// Reads lines of the form "target=source" from
        /// Env.AppPath\Template\Imex\hddr\&lt;dir&gt;\&lt;filename&gt;. Lines starting with '#' or
        /// lacking '=' are skipped, and only the first two parts of a split are used. A repeated
        /// key makes Add throw, which is caught, so the entries read before it are returned. A
        /// missing file gives an empty dictionary.
        /// </summary>
        internal static Dictionary<string, string> GetMapping(string dir, string filename)
        {
            Dictionary<string, string> mapping = new Dictionary<string, string>();
            string path = Path.Combine(Env.AppPath, "Template\\Imex\\hddr", dir, filename);
            if (!File.Exists(path)) return mapping;
            try
            {
                string[] ss = File.ReadAllLines(path);
                foreach (string s in ss)
                {
                    if (s.StartsWith("#")) continue;
                    string[] a = s.Split('=');
                    if (a.Length < 2) continue;
                    string key = a[0];
                    string val = a[1];
                    mapping.Add(key, val);
                }
            }
            catch (Exception) { }
            return mapping;
        }

        /// <summary>
        /// Converts a mapped source value to the target column type. A failed conversion or null
        /// gives DBNull.
        /// </summary>
        private static object Convert(string col, Type type, object val)
        {
            if (val == null) return DBNull.Value;
            // For thue_suat columns, only the text after the last ':' is used. For example, "Thuế
            // suất:10%" gives "10". Text not ending in '%' is passed whole to
            // SeldaVia.TCT.GetThue_suat instead.
            if (col.StartsWith("thue_suat"))
            {
                string[] arr = val.ToString().Split(':');
                string t = arr[arr.Length - 1];
                if (!t.EndsWith("%"))
                    return SeldaVia.TCT.GetThue_suat(val.ToString());

                val = t.Trim('%');
            }
            TypeCode typeCode = Type.GetTypeCode(type);
            TypeConverter cv = TypeDescriptor.GetConverter(type);
            try
            {
                string sVal = val.ToString();
                switch (typeCode)
                {
                    case TypeCode.DateTime:
                        if (string.IsNullOrEmpty(sVal)) return DBNull.Value;
                        DateTime dt = (DateTime)cv.ConvertFromString(null, DateCulture, sVal);
                        // The time part is dropped, so only the calendar date is stored.
                        return dt.Date;
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        if (string.IsNullOrEmpty(sVal)) return DBNull.Value;
                        // A comma is treated as the decimal mark. So "8,5" becomes "8.5" and
                        // parses as 8.5 with NumCulture.
                        sVal = sVal.Replace(",", ".");
                        if (sVal.EndsWith("%"))
                        {
                            decimal dv = (decimal)cv.ConvertFromString(null, NumCulture, sVal.TrimEnd('%'));
                            return dv;
                        }

                        return cv.ConvertFromString(null, NumCulture, sVal);
                    case TypeCode.String:
                        return sVal;
                    default:
                        return cv.ConvertFromString(sVal);
                }
            }
            catch (Exception) { }
            return DBNull.Value;
        }

        /// <summary>
        /// Same type conversion as Convert, but without the thue_suat handling or the comma swap.
        /// Numbers are parsed with NumCulture as given, so "1,234.5" gives 1234.5.
        /// </summary>
        internal static object ConvertFromDetail(string col, Type type, object val)
        {
            if (val == null) return DBNull.Value;
            TypeCode typeCode = Type.GetTypeCode(type);
            TypeConverter cv = TypeDescriptor.GetConverter(type);
            try
            {
                string sVal = val.ToString();
                switch (typeCode)
                {
                    case TypeCode.DateTime:
                        if (string.IsNullOrEmpty(sVal)) return DBNull.Value;
                        DateTime dt = (DateTime)cv.ConvertFromString(null, DateCulture, sVal);
                        return dt.Date;
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        if (string.IsNullOrEmpty(sVal)) return DBNull.Value;
                        return cv.ConvertFromString(null, NumCulture, sVal);
                    case TypeCode.String:
                        return sVal;
                    default:
                        return cv.ConvertFromString(sVal);
                }
            }
            catch (Exception) { }
            return DBNull.Value;
        }

        /// <summary>
        /// Downloads the stored XML (type "1") for the invoice through SeldaVia.Hddr and maps its
        /// lines into ct93. It bulk-copies them on a connection of its own, then runs
        /// SOImexInv_Ct2Ph. An empty path returns early, and any exception is swallowed.
        /// </summary>
        internal static void CheckCt(string id_hd)
        {
            string file_xml = SeldaVia.Hddr.DownloadFile(id_hd, "1");
            if (string.IsNullOrEmpty(file_xml)) return;
            try
            {
                DataSet ds = Ult.ReadXml(file_xml);
                DataSet ctds = LoadCtData(id_hd, ds);
                using (SqlConnection conn = GetConnection())
                {
                    foreach (DataTable dt in ctds.Tables)
                        UploadData(dt, conn);
                }
                UpdateCt2Ph(id_hd, ctds);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs dbo.SOImexInv_Ct2Ph for the invoice through DalnoLio.Sql, outside the connection
        /// used by UploadInv.
        /// </summary>
        internal static void UpdateCt2Ph(string id_hd, DataSet ds)
        {
            SqlCommand cmd = new SqlCommand("EXEC dbo.SOImexInv_Ct2Ph @Id_hd");
            cmd.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = id_hd;
            DalnoLio.Sql.ExcuteNonQuery(cmd);
        }
    }
}
