/*
 * Imports exported data files back into the SQL Server database on a background thread. Start
 * reads the dmcopy table to choose which XML files to process, and Copy handles each file in turn.
 * It reads the file into a DataSet, adjusts invoice-state columns, bulk-loads every table into a
 * same-named session temp table with Upload, then runs a type-specific Copy_data_* routine that
 * trims the temp rows and replaces or adds rows in the real tables. All steps for one file share
 * one connection because the # temp tables exist only in that session, and files run in type order
 * so that state filled by earlier files is ready for later ones.
 */
using Infragistics.Windows.Editors;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Documents;

namespace SmImData
{
    /// <summary>
    /// Per-run state lives in instance fields, so Start, Stop, Copy and the Copy_data_* routines of
    /// one instance share it.
    /// </summary>
    public class Importer
    {
        public Importer() { }
        /// <summary>
        /// Worker thread started by Start; Stop aborts it and clears this reference, and a null
        /// value makes Stop do nothing.
        /// </summary>
        Thread t = null;
        /// <summary>
        /// Copy skips its work whenever this is not "NONE"; Stop sets it back to "NONE".
        /// </summary>
        string State = "NONE";
        /// <summary>
        /// Static, incremented once per file that throws in Copy and handed to MainWin.Completed;
        /// Start does not reset it, so it sums over every run and instance in the process.
        /// </summary>
        public static int ErrorCount = 0;
        /// <summary>
        /// Running total of copied vouchers, reset before the file loop and increased by GetState
        /// for each DL file.
        /// </summary>
        int tong_so_ct = 0;
        /// <summary>
        /// Rows of the dmcopy table chosen for this run, in processing order; filled on the worker
        /// thread.
        /// </summary>
        DataTable dmcopy = null;
        /// <summary>
        /// Invoice reset mode: 0 skips the resets in Update_trang_thai_hddt_cho_ct and Update_dmqs,
        /// while -1 (undecided) and 1 both let them run, since those methods test only for 0.
        /// </summary>
        int IsReset_hddt = -1;
        /// <summary>
        /// stt_rec values of DL vouchers already in the target with a nonzero tinh_trang_hddt;
        /// Copy_data_dl adds to it and Copy_data_bc keeps target rows with these keys. Nothing in
        /// this class clears it.
        /// </summary>
        List<string> issuedInvoiceKeys = new List<string>();
        /// <summary>
        /// Decides the invoice reset mode on the calling thread, where CheckCtHddt may show a
        /// confirmation box, then starts the worker thread that runs the whole import and reports
        /// to MainWin.
        /// </summary>
        public void Start()
        {
            // Each run starts undecided; only the branches below can set 0 or 1.
            IsReset_hddt = -1;
            // When vouchers are copied, CheckCtHddt checks the option itself and may ask the user;
            // otherwise the option alone decides, and with any value but "1" the mode stays -1.
            if (StartUp.Info.IsCopyDL)
                CheckCtHddt();
            else if (Sys.Option["M_SD_HDDT"].ToString().Trim() == "1")
                IsReset_hddt = 0;

            Thread thread = new Thread(p =>
              {

                  MainWin.SetMessage("Counting ...");

                  // Builds a comma-prefixed list of quoted type codes; for example, choosing DM
                  // and DL gives ",'DM', 'KB','DL', 'BC', 'NL'", whose leading comma Substring(1)
                  // drops later.
                  string loais = "";
                  if (StartUp.Info.IsCopyDM)
                      loais += ",'DM', 'KB'";
                  if (StartUp.Info.IsCopyDK)
                      loais += ",'SD'";
                  if (StartUp.Info.IsCopyDL)
                      loais += ",'DL', 'BC', 'NL'";

                  string loai_Dk = "";
                  // With no type group chosen, rows are picked only by category flags. "1 = 0" is
                  // a false seed that lets OR terms be appended, and if no flag is chosen the
                  // query returns nothing. IsCopyBTTD replaces the seed instead of being ORed to
                  // it; with only IsCopyBTHTTD the condition is " 1 = 0  OR (is_bthttd = 1) ".
                  if (string.IsNullOrEmpty(loais))
                  {
                      loai_Dk = " 1 = 0 ";
                      if (StartUp.Info.IsCopyBTTD)
                          loai_Dk = string.Format(" (is_bttd = 1) ", loais);
                      if (StartUp.Info.IsCopyBTHTTD)
                          loai_Dk += string.Format(" OR (is_bthttd = 1) ", loais);
                      if (StartUp.Info.IsCopyGTSX)
                          loai_Dk += string.Format(" OR (is_gia_thanh = 1) ", loais);
                      if (StartUp.Info.IsCopyTSCD)
                          loai_Dk += string.Format(" OR (is_tscd = 1) ", loais);
                      if (StartUp.Info.IsCopyCCDC)
                          loai_Dk += string.Format(" OR (is_ccdc = 1) ", loais);
                  }
                  else
                  {
                      loais = loais.Substring(1);

                      loai_Dk = string.Format(" type IN ({0})", loais);
                  }

                  // The sort puts DM first, SD second and DL third, then BC, KB and NL by type
                  // name. This order lets the helper tables filled by Copy_data_dm and the keys
                  // collected by Copy_data_dl exist before Copy_data_bc reads them for BC files.
                  string text = "SELECT * FROM dmcopy WHERE {0} ORDER BY CASE WHEN type = 'DM' THEN 1 WHEN type = 'SD' THEN 2 WHEN type = 'DL' THEN 3 ELSE 4 END, type, file_name";
                  text = string.Format(text, loai_Dk);

                  dmcopy = Sql.ExcuteReader(new SqlCommand(text)).Tables[0];

                  // Removes rows that carry a category flag the user did not choose. AcceptChanges
                  // is needed because Delete only marks rows; without it they would stay in Rows,
                  // and reading their fields in the counts and the loop below throws.
                  var rdels = dmcopy.Rows.Cast<DataRow>().Where(r => !IsCopy(r)).ToArray();
                  foreach (var rdel in rdels)
                  {
                      rdel.Delete();
                  }
                  dmcopy.AcceptChanges();
                  int dm_count = 0, sd_count = 0, dl_count = 0, counter = 0;
                  // Counts are grouped as shown to the user: DM with KB, DL with BC and NL, and SD
                  // alone. A row with any other type code still goes through Copy but is not
                  // counted.
                  dm_count = dmcopy.Rows.Cast<DataRow>().Where(r => r["type"].ToString().Trim() == "DM" || r["type"].ToString().Trim() == "KB").Count();
                  sd_count = dmcopy.Rows.Cast<DataRow>().Where(r => r["type"].ToString().Trim() == "SD").Count();
                  dl_count = dmcopy.Rows.Cast<DataRow>().Where(r => r["type"].ToString().Trim() == "DL" || r["type"].ToString().Trim() == "BC" ||
                              r["type"].ToString().Trim() == "NL").Count();

                  // The third column lists the counts in the order of the first column's labels,
                  // with the voucher date range in dd-MM-yyyy after the DL count.
                  MainWin.AddAction(new[] { "Danh mục:\nChứng từ:\nSố dư & Lũy kế:", "", string.Format("{0}\n{1} ({3} - {4})\n{2}", dm_count, dl_count, sd_count, StartUp.Info.Ngay_ct1.ToString("dd-MM-yyyy"), StartUp.Info.Ngay_ct2.ToString("dd-MM-yyyy")), "" });
                  MainWin.AddAction(new[] { "", "", "", "" });
                  // One extra step covers the post-processing at the end and matches the final
                  // SetValue after CalSd11.
                  MainWin.SetTableCount(dm_count + sd_count + dl_count + 1);
                  // Runs before the file loop, so it only removes rows that were already in the
                  // database before this run.
                  Del_bttd();
                  tong_so_ct = 0;
                  // Files are copied strictly one after another in dmcopy order; a failing file is
                  // logged inside Copy and the loop goes on.
                  foreach (DataRow r in dmcopy.Rows)
                  {
                      Copy(r);
                      MainWin.SetValue(++counter);
                  }

                  if (StartupBase.M_LAN == "V")
                      MainWin.AddAction(new[] { "", "", "", string.Format("Tổng cộng có {0} chứng từ được sao chép vào", tong_so_ct) });
                  else
                      MainWin.AddAction(new[] { "", "", "", string.Format("There are {0} voucher(s) coppied", tong_so_ct) });

                  MainWin.SetMessage("Processing ... ");
                  CalSd11();
                  // Removes the folder of per-type XML files recursively; a failure is ignored so
                  // that Completed is still reached.
                  try
                  {
                      Directory.Delete(StartUp.TempPath, true);
                  }
                  catch (Exception ex)
                  {

                  }

                  MainWin.SetValue(++counter);
                  // Reports the end of the run together with the static error count.
                  MainWin.Completed(ErrorCount);
              });
            // Kept so that Stop can abort this thread.
            t = thread;
            thread.Start();
        }


        /// <summary>
        /// With IsCopyBTHTTD chosen, clears existing CT00 entries with ma_ct PK2, PK3, PK4 or PK8
        /// in the selected date range, whose ma_dvcs is in the comma-separated Ma_Dvcs list and
        /// whose stt_rec starts with one of the Ws_id prefixes.
        /// </summary>
        private void Del_bttd()
        {
            if (!StartUp.Info.IsCopyBTHTTD)
                return;
            SqlCommand cm_del = new SqlCommand(@"DELETE CT00  
                                                WHERE ngay_ct BETWEEN @Ngay_ct1 AND @Ngay_ct2 
                                                        AND ma_ct IN('PK2', 'PK3', 'PK4', 'PK8') 
                                                        AND dbo.InList(ma_dvcs, @Ma_dvcs, ',') = 1 
                                                        AND  dbo.InList(LEFT(stt_rec, 1), @Ws_id, ',') = 1");
            cm_del.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = StartUp.Info.Ngay_ct1;
            cm_del.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = StartUp.Info.Ngay_ct2;
            cm_del.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp.Info.Ma_Dvcs;
            cm_del.Parameters.Add("@Ws_id", SqlDbType.VarChar).Value = StartUp.Info.Ws_id;
            Sql.ExcuteNonQuery(cm_del, true);

        }

        /// <summary>
        /// After the import, looks up the command row for StartUp.Para and runs each stored
        /// procedure named in its store_proc field, passing the ngay_ks_ky date from the first
        /// dmstt row.
        /// </summary>
        public static void CalSd11()
        {
            DataRow r = SysFunc.GetCommandInfo(StartUp.Para);
            // Without a command row there is no post-processing.
            if (r == null)
                return;
            SqlCommand cmd = new SqlCommand(" Select stt_rec,ngay_dn,ngay_ky1,ngay_ks_ky from dmstt");
            DataTable dt = Sql.ExcuteReader(cmd).Tables[0];
            // Taken from the first dmstt row; if there are no rows, the indexer throws, and a null
            // value makes the cast throw.
            DateTime dt0 = (DateTime)dt.Rows[0]["ngay_ks_ky"];
            if (!string.IsNullOrWhiteSpace(r["store_proc"].ToString().Trim()))
            {
                // store_proc holds names separated by ';', and empty entries such as the one after
                // a trailing ';' are skipped. For "p1;p2" two batches run, "Exec p1 '<date>';" and
                // then the same for p2, with the date written as eight digits: year, month, day.
                string[] chcess = r["store_proc"].ToString().Split(';');
                string chsub1 = "";
                for (int i = 0; i < chcess.Length; i++)
                {
                    if (!string.IsNullOrEmpty(chcess[i]))
                    {
                        chsub1 = @"Exec " + chcess[i] + " '" + string.Format("{0:yyyyMMdd}", dt0) + "';";
                        cmd = new SqlCommand(chsub1);
                        Sql.ExcuteNonQuery(cmd);
                    }

                }
            }


        }
        /// <summary>
        /// Aborts the worker, ignoring any error from Abort, and logs the cancel. No transaction is
        /// used in this class, so files copied before the abort stay in the database.
        /// </summary>
        public void Stop()
        {
            if (t == null)
                return;
            try
            {
                t.Abort();
            }
            catch (Exception ex)
            {

            }
            State = "NONE";
            t = null;

            MainWin.AddAction(new[] { "", "", "", "          ================= User canceled =================" });

        }

        /// <summary>
        /// Processes one dmcopy row: reads TempPath\type\file_name.xml, bulk-loads its tables into
        /// temp tables and calls the Copy_data_* routine for its type. A missing file returns with
        /// no log line, an exception is counted and logged as ERROR, and success logs OK with the
        /// GetState summary.
        /// </summary>
        void Copy(DataRow r)
        {
            if (State != "NONE")
                return;
            MainWin.SetMessage(string.Format("{0} is executing ...", r["file_name"]));
            string file_name = "";
            string type = "";
            string path = "";
            string res = "OK";
            SqlConnection conn = null;
            try
            {
                // One connection per file. The # temp tables made by Upload exist only in this
                // session, so every step below must receive conn.
                conn = GetConnection();
                file_name = r["file_name"].ToString().Trim();
                type = r["type"].ToString().Trim();
                // For example, type "DL" and file_name "PH21" give TempPath\DL\PH21.xml.
                path = Path.Combine(TempPath, string.Format(@"{0}\{1}.xml", type, file_name));

                if (!File.Exists(path))
                    return;

                if (!IsCopy(r, type))
                    return;

                DataSet ds = new DataSet();
                ds.ReadXml(path);
                // Both updates change the in-memory DataSet before Upload, so the reset invoice
                // values are what reach the temp tables.
                Update_trang_thai_hddt_cho_ct(type, ds);
                Update_dmqs(type, ds);
                // Every table in the file gets its own #table, named as in the XML, before the
                // type routine runs against them.
                foreach (var tbl in ds.Tables.Cast<DataTable>())
                    Upload(tbl, conn);

                switch (type)
                {
                    case "DM":
                        // Under type DM, loai_sc chooses the routine: "DM" uses catalog merging,
                        // and any other value uses the key-replace merge of Copy_data_sd.
                        switch (r["loai_sc"].ToString().Trim())
                        {
                            case "DM":
                                Copy_data_dm(conn, ds.Tables[0], r["key_fields"].ToString());
                                break;
                            default:
                                Copy_data_sd(conn, ds.Tables[0], r["key_fields"].ToString());
                                break;
                        }
                        break;
                    case "SD":
                        Copy_data_sd(conn, ds.Tables[0], r["key_fields"].ToString());
                        break;
                    case "DL":
                        Copy_data_dl(conn, ds, r["key_fields"].ToString());
                        break;
                    case "BC":
                        Copy_data_bc(conn, ds.Tables[0], r["key_fields"].ToString());
                        break;
                    case "NL":
                        Copy_data_nl(conn, ds, r["key_fields"].ToString());
                        break;
                    case "KB":
                        Copy_data_kb(conn, ds, r["key_fields"].ToString());
                        break;
                }
                // Computed last, so a file that fails earlier adds nothing to tong_so_ct.
                res = GetState(type, ds);


            }
            catch (Exception ex)
            {
                ErrorCount++;
                string msg = ex.Message;
                MainWin.AddAction(new[] { file_name, "ERROR", "", msg });
                return;
            }
            finally
            {
                // Closes the per-file connection whether the file succeeded, failed or was
                // skipped.
                if (conn != null)
                    conn.Dispose();
            }
            MainWin.AddAction(new[] { file_name, "OK", res, "" });
        }
        /// <summary>
        /// Kiểm tra xem có hóa đơn điện tử hay không
        /// </summary>
        void CheckCtHddt()
        {
            if (Sys.Option["M_SD_HDDT"].ToString().Trim() == "1")  // Nếu có sử dụng hóa đơn điện tử thì không reset
            {
                IsReset_hddt = 0;
            }
            else  // Nếu không sử dụng hóa đơn điện tử thì phải xét xem có hóa đơn hay không
            {
                // Scans every XML file in the DL folder. The first file whose last table holds
                // invoice data triggers the question, and the answer applies to the whole run; if
                // no file matches, the mode stays -1.
                string dl_path = Path.Combine(TempPath, "DL");
                var dl_files = Directory.GetFiles(dl_path, "*.xml");
                foreach (var dl_file in dl_files)
                {
                    try
                    {
                        DataSet ds = new DataSet();
                        ds.ReadXml(dl_file);
                        // The last table is treated as the header table, as in the Copy_data_*
                        // routines.
                        DataTable tbl = ds.Tables[ds.Tables.Count - 1];
                        string file_name = tbl.TableName;
                        if (!IsCtHddt(tbl))
                        {
                            continue;
                        }
                        else
                        {
                            // No keeps issued invoice states (mode 0); Yes sets mode 1, so the
                            // states are zeroed in the imported DL and dmqs data.
                            var result = ExMessageBox.Show(12312, "Tham số “573 - Sử dụng hđđt” đang khai báo là “0 - Không sử dụng”. Chương trình sẽ chuyển tình trạng các hóa đơn điện tử đã phát hành thành 0. Có chắc chắn thực hiện không?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No);
                            if (result == MessageBoxResult.No)
                                IsReset_hddt = 0;
                            else IsReset_hddt = 1;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A file that cannot be read is skipped here; Copy reports its own error
                        // for it later.
                        continue;
                    }
                }
            }
        }
        /// <summary>
        /// For DL files only, when the mode is not 0 and the header table holds invoice data,
        /// zeroes sd_hddt_yn and tinh_trang_hddt on every header row so the imported vouchers
        /// arrive unissued.
        /// </summary>
        void Update_trang_thai_hddt_cho_ct(string type, DataSet ds)
        {
            if (type != "DL")
                return;
            if (IsReset_hddt == 0)
                return;
            DataTable tbl = ds.Tables[ds.Tables.Count - 1];
            string file_name = tbl.TableName;
            if (!IsCtHddt(tbl))
                return;
            // sl_in is optional and is touched only if present; IsCtHddt has already confirmed the
            // other two columns exist.
            var hAsSlin = tbl.Columns.Contains("sl_in");
            foreach (DataRow drCt in tbl.Rows)
            {
                drCt["sd_hddt_yn"] = 0;
                drCt["tinh_trang_hddt"] = 0;
                if (hAsSlin)
                    drCt["sl_in"] = 0;
            }
        }

        /// <summary>
        /// For DM files whose last table is dmqs (in any case) and has an is_hddt column, turns
        /// each is_hddt of 1 into 3 unless the mode is 0. Copy_data_dm's DMQS step then writes
        /// these values onto existing rows.
        /// </summary>
        void Update_dmqs(string type, DataSet ds)
        {
            if (type != "DM")
                return;
            if (IsReset_hddt == 0)
                return;
            DataTable tbl = ds.Tables[ds.Tables.Count - 1];
            string file_name = tbl.TableName;
            if (!file_name.Equals("dmqs", StringComparison.OrdinalIgnoreCase))
                return;
            if (!tbl.Columns.Contains("is_hddt"))
                return;
            foreach (DataRow drQs in tbl.Rows)
            {
                if (Sys.Data.ToInt(drQs["is_hddt"]) == 1)
                    drQs["is_hddt"] = 3;
            }
        }
        /// <summary>
        /// True when both invoice columns exist and at least one row has sd_hddt_yn "1" or a
        /// tinh_trang_hddt other than blank or "0". A row with sd_hddt_yn "0" and tinh_trang_hddt
        /// "2" makes it true; a null status reads as blank and does not.
        /// </summary>
        bool IsCtHddt(DataTable tbl)
        {
            if (!tbl.Columns.Contains("sd_hddt_yn") || !tbl.Columns.Contains("tinh_trang_hddt"))
                return false;
            var any = tbl.Rows.Cast<DataRow>().Where(x =>
                {
                    if (x["sd_hddt_yn"].ToString().Trim() == "1")
                        return true;
                    var tttt = x["tinh_trang_hddt"].ToString().Trim();
                    if (tttt == "" || tttt == "0")
                        return false;
                    return true;
                }).Any();
            return any;
        }

        /// <summary>
        /// Merges a catalog from its temp table into the target. Rows are matched on key fields,
        /// with nulls treated as equal. Either the target's matching rows are replaced, or only new
        /// keys are added; then rows are filtered by ma_dvcs and every remaining temp row is
        /// inserted.
        /// </summary>
        void Copy_data_dm(SqlConnection connection, DataTable tbl, string keyfields)
        {
            string tableName = EscapeIdentifier(tbl.TableName);
            string tfileName = tableName.ToUpper();
            // Splitting on ';' yields a one-name list, "DMKCCTSOCT", and that table is always
            // fully replaced.
            string[] dm1 = "DMKCCTSOCT".Split(';');
            string txt = "";
            // Builds one null-safe equality per key field, joined with " AND". For keyfields
            // "ma_kh,ma_dvcs" the first term is "((a.[ma_kh] IS NULL AND b.[ma_kh] IS NULL) OR
            // a.[ma_kh] = b.[ma_kh])".
            string join = string.Join(" AND", keyfields.Split(',').Select(x =>
            {
                return string.Format("((a.[{0}] IS NULL AND b.[{0}] IS NULL) OR a.[{0}] = b.[{0}])", x);
            }).ToArray());
            string stt_rec_upd = "";
            // Replace mode (the listed table, or M_LOAI_COPY_DM "1") deletes target rows that have
            // a matching temp row, so the file's version wins. Otherwise temp rows whose key
            // already exists are dropped, keeping the target's version and adding only new keys.
            if (dm1.Any(x => x == tfileName) || StartUp.M_LOAI_COPY_DM == "1")
                txt = @"DELETE a FROM [{0}] a WHERE EXISTS(SELECT 1 FROM [#{0}] b WHERE {1}) {2};";
            else
                txt = @"DELETE a FROM [#{0}] a WHERE EXISTS(SELECT 1 FROM [{0}] b WHERE {1}) {2};";
            switch (tfileName)
            {
                // If IsCopyBTHTTD is not chosen, the imported rows lose ngay_ct, ma_qs and so_ct;
                // this runs after the delete, so it applies to the rows about to be inserted.
                case "COSXLSX-BTPBCPPH":
                    if (!StartUp.Info.IsCopyBTHTTD)
                        txt += @"UPDATE [#{0}] SET ngay_ct = NULL, ma_qs = '', so_ct = '';";
                    break;
                // Placed before the delete so that is_hddt on existing target rows, matched by
                // ma_qs, is taken from the file even in keep-target mode, where those temp rows
                // are dropped afterwards.
                case "DMQS":
                    txt = @"UPDATE a SET is_hddt = b.is_hddt       FROM [{0}] a JOIN [#{0}] b ON a.ma_qs = b.ma_qs;
" + txt;
                    break;
            }
            txt = string.Format(txt, tableName, join, stt_rec_upd);


            SqlCommand cmd = new SqlCommand(txt, connection);
            cmd.ExecuteNonQuery();


            ///Workaround DMCC and DMTS
            if (tfileName.Equals("DMCC"))
            {
                txt = @"TRUNCATE TABLE dmcccopytmp";
                cmd = new SqlCommand(txt, connection);
                cmd.ExecuteNonQuery();
                txt = @"INSERT INTO dmcccopytmp(ma_cc_me) SELECT ma_cc_me FROM DMCC";
                cmd = new SqlCommand(txt, connection);
                cmd.ExecuteNonQuery();
            }

            if (tfileName.Equals("DMTS"))
            {
                txt = @"TRUNCATE TABLE dmtscopytmp";
                cmd = new SqlCommand(txt, connection);
                cmd.ExecuteNonQuery();
                txt = @"INSERT INTO dmtscopytmp(so_the_ts) SELECT so_the_ts FROM DMTS";
                cmd = new SqlCommand(txt, connection);
                cmd.ExecuteNonQuery();
            }
            ///End of workaround
            if (!keyfields.Contains("ma_dvcs") && tbl.Columns.Contains("ma_dvcs") && StartUp.Info.Ma_Dvcs.Trim() != "")
            {
                stt_rec_upd = " dbo.InList2(a.ma_dvcs, @Ma_dvcs, ',') = 0";
                txt = @"DELETE a FROM [#{0}] a WHERE {1}";
                txt = string.Format(txt, tableName, stt_rec_upd);

                cmd = new SqlCommand(txt, connection);
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp.Info.Ma_Dvcs;
                cmd.ExecuteNonQuery();
            }

            // Identity columns are left out so that the target generates them; the list follows
            // the file's columns after GetMergeFields has removed the ones the target lacks.
            var mergeFields = GetMergeFields(tbl, false);
            txt = @"INSERT INTO [{0}]({1}) SELECT {1} FROM [#{0}];";
            txt = string.Format(txt, tableName, mergeFields);
            cmd = new SqlCommand(txt, connection);
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Kiểm tra xem tableName có phải là TSCC hay không.
        /// </summary>
        /// <param name="tblName"></param>
        /// <returns></returns>
        bool isTSCC(string tblName)
        {
            // Queries the database's dmcopy table, not the loaded rows, for an asset or tool flag
            // on this file. The caller passes the escaped name, which differs from the raw one
            // only when it contains ']'.
            string sqlText = @"SELECT 1 FROM dmcopy WHERE file_name = @File_name AND (is_tscd = 1 OR is_ccdc = 1)";
            SqlCommand cmd = new SqlCommand(sqlText);
            cmd.Parameters.Add("@File_name", SqlDbType.NVarChar).Value = tblName;
            DataTable dt = Sql.ExcuteReader(cmd).Tables[0];
            if (dt.Rows.Count > 0) return true;
            return false;
        }

        /// <summary>
        /// Key-based replace: target rows that match a temp row on the key fields are deleted, then
        /// all temp rows are inserted. In mode "2" for asset or tool files the direction flips:
        /// temp rows with existing keys are dropped, so only new keys are added.
        /// </summary>
        void Copy_data_sd(SqlConnection connection, DataTable tbl, string keyfields)
        {
            string tableName = EscapeIdentifier(tbl.TableName);
            string txt = string.Empty;
            string join = string.Empty;
            SqlCommand cmd;
            if (StartUp.M_LOAI_COPY_DM.Equals("2"))
            {
                if (isTSCC(tableName))
                {
                    txt = @"DELETE a FROM [#{0}] a WHERE EXISTS(SELECT 1 FROM [{0}] b WHERE {1})";

                    join = string.Join(" AND", keyfields.Split(',').Select(x =>
                    {
                        return string.Format("((a.[{0}] IS NULL AND b.[{0}] IS NULL) OR a.[{0}] = b.[{0}])", x);
                    }).ToArray());
                    txt = string.Format(txt, tableName, join);
                    cmd = new SqlCommand(txt, connection);
                    cmd.ExecuteNonQuery();
                }
                else
                    txt = @"DELETE a FROM [{0}] a WHERE EXISTS(SELECT 1 FROM [#{0}] b WHERE {1})";
            }
            else
            {
                txt = @"DELETE a FROM [{0}] a WHERE EXISTS(SELECT 1 FROM [#{0}] b WHERE {1})";
            }

            join = string.Join(" AND", keyfields.Split(',').Select(x =>
            {
                return string.Format("((a.[{0}] IS NULL AND b.[{0}] IS NULL) OR a.[{0}] = b.[{0}])", x);
            }).ToArray());
            txt = string.Format(txt, tableName, join);
            cmd = new SqlCommand(txt, connection);
            cmd.ExecuteNonQuery();

            var mergeFields = GetMergeFields(tbl, false);
            txt = @"INSERT INTO [{0}]({1}) SELECT {1} FROM [#{0}]";
            txt = string.Format(txt, tableName, mergeFields);
            cmd = new SqlCommand(txt, connection);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Uses the same merge as Copy_data_sd, with extra cases. In mode "2", asset and tool
        /// detail tables drop rows whose code is in the helper tables built by Copy_data_dm, and
        /// target rows tied to issued invoices are kept. When Hd_thue is not "1", EraseImexData
        /// also runs on the temp table before the insert.
        /// </summary>
        void Copy_data_bc(SqlConnection connection, DataTable tbl, string keyfields)
        {
            string tableName = EscapeIdentifier(tbl.TableName);
            string txt = string.Empty;
            string join = string.Empty;
            SqlCommand cmd;
            if (StartUp.M_LOAI_COPY_DM.Equals("2"))
            {
                if (isTSCC(tableName))
                {
                    // Names are matched exactly in upper case. HSPBTS and HSPBCC use keyfields
                    // itself as the column, so there it must hold a single column name.
                    switch (tableName)
                    {
                        case "HSPBTS":
                            txt = @"DELETE a FROM [#{0}] a WHERE {1} IN (SELECT {1} FROM dmtscopytmp)";
                            txt = string.Format(txt, tableName, keyfields);
                            cmd = new SqlCommand(txt, connection);
                            cmd.CommandTimeout = 9000000;
                            cmd.ExecuteNonQuery();
                            break;
                        case "HSPBCC":
                            txt = @"DELETE a FROM [#{0}] a WHERE {1} IN (SELECT {1} FROM dmcccopytmp)";
                            txt = string.Format(txt, tableName, keyfields);
                            cmd = new SqlCommand(txt, connection);
                            cmd.CommandTimeout = 9000000;
                            cmd.ExecuteNonQuery();
                            break;

                        case "CTKHCC":
                            txt = @"DELETE a FROM [#{0}] a WHERE ma_cc_me IN (SELECT ma_cc_me FROM dmcccopytmp)";
                            txt = string.Format(txt, tableName, keyfields);
                            cmd = new SqlCommand(txt, connection);
                            cmd.CommandTimeout = 9000000;
                            cmd.ExecuteNonQuery();
                            break;
                        case "CTPBCC":
                            txt = @"DELETE a FROM [#{0}] a WHERE ma_cc_me IN (SELECT ma_cc_me FROM dmcccopytmp)";
                            txt = string.Format(txt, tableName, keyfields);
                            cmd = new SqlCommand(txt, connection);
                            cmd.CommandTimeout = 9000000;
                            cmd.ExecuteNonQuery();
                            break;

                        case "CTKHTS":
                            txt = @"DELETE a FROM [#{0}] a WHERE so_the_ts IN (SELECT so_the_ts FROM dmtscopytmp)";
                            txt = string.Format(txt, tableName, keyfields);
                            cmd = new SqlCommand(txt, connection);
                            cmd.CommandTimeout = 9000000;
                            cmd.ExecuteNonQuery();
                            break;
                        case "CTPBTS":
                            txt = @"DELETE a FROM [#{0}] a WHERE so_the_ts IN (SELECT so_the_ts FROM dmtscopytmp)";
                            txt = string.Format(txt, tableName, keyfields);
                            cmd = new SqlCommand(txt, connection);
                            cmd.CommandTimeout = 9000000;
                            cmd.ExecuteNonQuery();
                            break;
                        default:
                            txt = @"DELETE a FROM [#{0}] a WHERE EXISTS(SELECT 1 FROM [{0}] b WHERE {1})";

                            join = string.Join(" AND", keyfields.Split(',').Select(x =>
                            {
                                return string.Format("((a.[{0}] IS NULL AND b.[{0}] IS NULL) OR a.[{0}] = b.[{0}])", x);
                            }).ToArray());
                            txt = string.Format(txt, tableName, join);
                            cmd = new SqlCommand(txt, connection);
                            cmd.CommandTimeout = 9000000;
                            cmd.ExecuteNonQuery();
                            break;

                    }
                }
                else
                    txt = @"DELETE a FROM [{0}] a WHERE EXISTS(SELECT 1 FROM [#{0}] b WHERE {1})";
            }
            else
            {
                txt = @"DELETE a FROM [{0}] a WHERE EXISTS(SELECT 1 FROM [#{0}] b WHERE {1})";
            }

            join = string.Join(" AND", keyfields.Split(',').Select(x =>
            {
                return string.Format("((a.[{0}] IS NULL AND b.[{0}] IS NULL) OR a.[{0}] = b.[{0}])", x);
            }).ToArray());
            txt = string.Format(txt, tableName, join);

            // Target rows whose stt_rec was found with an issued invoice while DL files were
            // copied are left out of the delete, so their versions stay. Embedded quotes in each
            // key are doubled, so O'K becomes 'O''K'.
            if (keyfields.Contains("stt_rec") && issuedInvoiceKeys.Count != 0)  // Add for đờ-lại hđđt
                txt = txt + " AND a.stt_rec NOT IN (" + string.Join(",", issuedInvoiceKeys.Select(x => "'" + x.Replace("'", "''") + "'")) + ")";

            cmd = new SqlCommand(txt, connection);
            // CommandTimeout is given in seconds.
            cmd.CommandTimeout = 9000000;
            cmd.ExecuteNonQuery();
            if (StartUp.Info.Hd_thue != "1")
            {
                if (tbl.Columns.Contains("stt_rec") && tbl.Columns.Contains("ma_ct"))
                {
                    // The temp table name sits inside a string literal, so its quotes are doubled
                    // before formatting; the date range, unit list and Ws_id are passed as
                    // parameters.
                    txt = @"EXEC EraseImexData '[#{0}]', @Ngay_ct1, @Ngay_ct2, @Ma_dvcs, @Ws_id ";

                    txt = string.Format(txt, tableName.Replace("'", "''"), join);
                    cmd = new SqlCommand(txt, connection);
                    cmd.CommandTimeout = 9000000;
                    cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = StartUp.Info.Ngay_ct1;
                    cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = StartUp.Info.Ngay_ct2;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp.Info.Ma_Dvcs;
                    cmd.Parameters.Add("@Ws_id", SqlDbType.VarChar).Value = StartUp.Info.Ws_id;
                    var str = DalnoLio.StartupBase.SysObj.SqlString(cmd);
                    cmd.ExecuteNonQuery();
                }
            }

            var mergeFields = GetMergeFields(tbl, false);
            txt = @"INSERT INTO [{0}]({1}) SELECT {1} FROM [#{0}]";
            txt = string.Format(txt, tableName, mergeFields);
            cmd = new SqlCommand(txt, connection);
            cmd.CommandTimeout = 9000000;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Copies KB data made of a header table (the last one in the file) and detail tables.
        /// Header rows are filtered first, then detail rows without a header are dropped, and
        /// finally each table replaces target rows with the same stt_rec, or the same stt_rec_bt
        /// for DMPBDK.
        /// </summary>
        void Copy_data_kb(SqlConnection connection, DataSet ds, string keyfields)
        {
            DataTable tbl_Ph = ds.Tables[ds.Tables.Count - 1];
            var tbl_ND = ds.Tables.Cast<DataTable>().Where(x => x.TableName != tbl_Ph.TableName).ToArray();
            string tableName = EscapeIdentifier(tbl_Ph.TableName);

            string txt2 = "";
            // "--" is an SQL comment, so the batch stays valid when no header filter applies. Each
            // detail statement starts on a new line so the comment cannot swallow it.
            string subtxt = "--";
            switch (tableName.ToUpper())
            {
                case "DMPBDK":
                    subtxt = @"DELETE a FROM [#{0}] a WHERE dbo.InList(a.ma_dvcs, @Ma_dvcs, ',') = 0;";
                    break;
                default:
                    break;
            }
            subtxt = string.Format(subtxt, tableName);

            foreach (DataTable tbl1 in tbl_ND)
            {
                string tableName1 = EscapeIdentifier(tbl1.TableName);
                switch (tableName.ToUpper())
                {
                    case "DMPBDK":
                        // With IsCopyBTHTTD chosen, DMPBDK details are kept only where the header
                        // has the same stt_rec_bt; otherwise all DMPBDK details are discarded and
                        // only header rows are merged.
                        if (StartUp.Info.IsCopyBTHTTD)
                        {
                            txt2 = @"
DELETE a FROM [#{1}] a WHERE NOT EXISTS(SELECT 1 FROM [#{0}] b WHERE a.stt_rec_bt = b.stt_rec_bt);";
                        }
                        else
                            txt2 = @"
DELETE [#{1}] ;";
                        subtxt += string.Format(txt2, tableName, tableName1);
                        break;
                    default:
                        txt2 = @"
DELETE a FROM [#{1}] a WHERE NOT EXISTS(SELECT 1 FROM [#{0}] b WHERE a.stt_rec = b.stt_rec);";
                        subtxt += string.Format(txt2, tableName, tableName1);
                        break;
                }
            }

            SqlCommand cmd = new SqlCommand(subtxt, connection);


            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = StartUp.Info.Ngay_ct1;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = StartUp.Info.Ngay_ct2;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp.Info.Ma_Dvcs;
            cmd.CommandTimeout = 9000000;
            cmd.ExecuteNonQuery();


            // Includes the header table. The header's name, not each table's own name, decides the
            // key for every table.
            foreach (DataTable tbl1 in ds.Tables)
            {
                string tabl1ColString = GetMergeFields(tbl1, false);
                string tableName1 = EscapeIdentifier(tbl1.TableName);
                switch (tableName.ToUpper())
                {
                    case "DMPBDK":
                        subtxt = @"DELETE a FROM [{0}] a WHERE EXISTS(SELECT 1 FROM [#{0}] b WHERE a.stt_rec_bt = b.stt_rec_bt);";
                        subtxt += @"INSERT INTO [{0}]({1}) SELECT {1} FROM [#{0}]";
                        subtxt = string.Format(subtxt, tableName1, tabl1ColString);
                        break;
                    default:
                        subtxt = @"DELETE a FROM [{0}] a WHERE EXISTS(SELECT 1 FROM [#{0}] b WHERE a.stt_rec = b.stt_rec);";
                        subtxt += @"INSERT INTO [{0}]({1}) SELECT {1} FROM [#{0}]";
                        subtxt = string.Format(subtxt, tableName1, tabl1ColString);
                        break;
                }


                cmd = new SqlCommand(subtxt, connection);
                cmd.CommandTimeout = 9000000;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Copies a voucher set whose last table is the header. PH92 files go to Copy_data_hddv.
        /// Other files are filtered in SQL by date range, unit, hd_thue and issued-invoice state,
        /// orphaned detail rows are dropped, and each table then replaces target rows with the same
        /// stt_rec.
        /// </summary>
        void Copy_data_dl(SqlConnection connection, DataSet ds, string keyfields)
        {
            DataTable tbl_Ph = ds.Tables[ds.Tables.Count - 1];
            string tbl_PhName = tbl_Ph.TableName;
            string txt2 = "";
            if (tbl_PhName.ToUpper().StartsWith("PH92"))
            {

                Copy_data_hddv(connection, ds, keyfields);
            }
            else
            {

                // Keeps temp rows whose stt_rec has a row dated in the range with ma_dvcs in the
                // unit list; with one header row per stt_rec this is a plain date and unit filter.
                string subtxt = @"DELETE a FROM [#{0}] a WHERE NOT EXISTS(SELECT 1 FROM [#{0}] b WHERE a.stt_rec = b.stt_rec AND b.ngay_ct BETWEEN @Ngay_ct1 AND @Ngay_ct2 AND dbo.InList(b.ma_dvcs, @Ma_dvcs, ',') = 1);";
                if (tbl_PhName.ToUpper().StartsWith("LSX"))// accept work orders posted within the time period
                    subtxt = @"DELETE a FROM [#{0}] a WHERE NOT EXISTS(SELECT 1 FROM [#{0}] b WHERE a.stt_rec = b.stt_rec AND b.ngay_lkh BETWEEN @Ngay_ct1 AND @Ngay_ct2 AND dbo.InList(b.ma_dvcs, @Ma_dvcs, ',') = 1);";
                // Unless Hd_thue is "1", header rows without hd_thue 1 are dropped, except in
                // PHCMO and PHDMO; this name test is case-sensitive, while the lists below compare
                // upper case.
                if (StartUp.Info.Hd_thue != "1")
                {
                    string[] sbt_0 = { "PHCMO", "PHDMO" };
                    if (!sbt_0.Contains(tbl_PhName))
                        subtxt += @"DELETE a FROM [#{0}] a WHERE ISNULL(hd_thue, 0) != 1;";
                }
                // For these headers, vouchers already in the target with a nonzero tinh_trang_hddt
                // are collected in #issuedInvoiceKeys and removed from the import. The trailing
                // SELECT returns them; it is the batch's only result set, so it is what Fill reads
                // below.
                string[] strh = { "PH21", "PH23", "PH24", "PH25", "PH27", "PH28", "PH81", "PH60", "PH76", "PH67", "PH84", "PH85", "PH86", "PH95" };
                if (strh.Contains(tbl_PhName.ToUpper()))
                {
                    subtxt += @"SELECT stt_rec 
INTO #issuedInvoiceKeys 
FROM [#{0}] a 
WHERE EXISTS(SELECT * FROM [{0}] b WHERE a.stt_rec = b.stt_rec AND b.tinh_trang_hddt != 0); ";
                    subtxt += @"DELETE a FROM [#{0}] a WHERE EXISTS(SELECT 1 FROM #issuedInvoiceKeys b WHERE a.stt_rec = b.stt_rec); select * from  #issuedInvoiceKeys; ";
                }
                // For unissued vouchers of these headers that have a tax code, the customer name
                // and _ph fields are refreshed from dmkh by ma_kh. dia_chi and ma_so_thue are
                // replaced only when they equal their _ph copy after trimming. PH27 gets a plain
                // overwrite of name, address and tax code.
                string[] strs = { "PH28", "PH60", "PH76", "PH81", "PH86", "PH21", "PH23", "PH24", "PH25" };
                if (strs.Contains(tbl_PhName.ToUpper()))
                    subtxt += @"UPDATE a SET a.ten_kh = b.ten_kh, a.ten_kh_ph = b.ten_kh,a.dia_chi = CASE WHEN LTRIM(RTRIM(a.dia_chi)) = LTRIM(RTRIM(a.dia_chi_ph)) THEN b.dia_chi ELSE a.dia_chi END, a.dia_chi_ph = b.dia_chi
,a.ma_so_thue = CASE WHEN LTRIM(RTRIM(a.ma_so_thue)) = LTRIM(RTRIM(a.ma_so_thue_ph)) THEN b.ma_so_thue ELSE a.ma_so_thue END, a.ma_so_thue_ph = b.ma_so_thue
FROM [#{0}] a JOIN dbo.dmkh b ON a.ma_kh = b.ma_kh
WHERE ISNULL(a.tinh_trang_hddt, 0) = 0 AND (a.ma_so_thue != '' OR a.ma_so_thue_ph != ''); ";
                else if (tbl_PhName.ToUpper() == "PH27")
                    subtxt += @"UPDATE a SET a.ten_kh = b.ten_kh, a.dia_chi = b.dia_chi, a.ma_so_thue = b.ma_so_thue
FROM [#{0}] a JOIN dbo.dmkh b ON a.ma_kh = b.ma_kh
WHERE ISNULL(a.tinh_trang_hddt, 0) = 0; ";
                subtxt = string.Format(subtxt, EscapeIdentifier(tbl_PhName));

                // These statements are appended after the header filters, so detail rows of every
                // removed header row, issued vouchers included, are dropped as well.
                DataTable[] tbl_ND = ds.Tables.Cast<DataTable>().Where(x => x.TableName != tbl_Ph.TableName).ToArray();
                foreach (DataTable tbl1 in tbl_ND)
                {
                    string tableName1 = EscapeIdentifier(tbl1.TableName);
                    txt2 = @"
DELETE a FROM [#{1}] a WHERE NOT EXISTS(SELECT 1 FROM [#{0}] b WHERE a.stt_rec = b.stt_rec);";
                    subtxt += string.Format(txt2, EscapeIdentifier(tbl_PhName), tableName1);
                }


                SqlCommand cmd = new SqlCommand(subtxt, connection);
                cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = StartUp.Info.Ngay_ct1;
                cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = StartUp.Info.Ngay_ct2;
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp.Info.Ma_Dvcs;
                cmd.CommandTimeout = 9000000;
                // Fill runs the whole batch; when the batch has no result set, check stays empty
                // and no keys are added.
                DataTable check = new DataTable();
                SqlDataAdapter adap = new SqlDataAdapter(cmd);
                adap.Fill(check);
                issuedInvoiceKeys.AddRange(check.AsEnumerable().Select(x => x["stt_rec"].ToString()).ToList());
                // Deleting by stt_rec before inserting replaces whole vouchers, while vouchers
                // removed from the temp header keep their target rows.
                foreach (DataTable tbl1 in ds.Tables)
                {
                    string tabl1ColString = GetMergeFields(tbl1, false);
                    string tableName1 = EscapeIdentifier(tbl1.TableName);

                    subtxt = @"DELETE a FROM [{0}] a WHERE EXISTS(SELECT 1 FROM [#{0}] b WHERE a.stt_rec = b.stt_rec);";
                    subtxt += @"INSERT INTO [{0}]({1}) SELECT {1} FROM [#{0}]";
                    subtxt = string.Format(subtxt, tableName1, tabl1ColString);
                    cmd = new SqlCommand(subtxt, connection);
                    cmd.CommandTimeout = 9000000;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// PH92 variant of Copy_data_dl, keyed on id_hd and dated by the header's ngay_ct0. After
        /// the merge it runs dbo.POImexInv_UpdateDocFile once per header id_hd, all in one batch.
        /// </summary>
        void Copy_data_hddv(SqlConnection connection, DataSet ds, string keyfields)
        {
            DataTable tbl_Ph = ds.Tables[ds.Tables.Count - 1];
            var tbl_ND = ds.Tables.Cast<DataTable>().Where(x => x.TableName != tbl_Ph.TableName).ToArray();
            string tableName = EscapeIdentifier(tbl_Ph.TableName);

            string txt2 = "";
            string subtxt = @"DELETE a FROM [#{0}] a WHERE NOT EXISTS(SELECT 1 FROM [#{0}] b WHERE a.id_hd = b.id_hd AND b.ngay_ct0 BETWEEN @Ngay_ct1 AND @Ngay_ct2 AND dbo.InList(b.ma_dvcs, @Ma_dvcs, ',') = 1);";
            subtxt = string.Format(subtxt, tableName);

            foreach (DataTable tbl1 in tbl_ND)
            {
                string tableName1 = EscapeIdentifier(tbl1.TableName);

                txt2 = @"
DELETE a FROM [#{1}] a WHERE NOT EXISTS(SELECT 1 FROM [#{0}] b WHERE a.id_hd = b.id_hd);";
                subtxt += string.Format(txt2, tableName, tableName1);
            }


            SqlCommand cmd = new SqlCommand(subtxt, connection);
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = StartUp.Info.Ngay_ct1;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = StartUp.Info.Ngay_ct2;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp.Info.Ma_Dvcs;
            cmd.CommandTimeout = 9000000;
            cmd.ExecuteNonQuery();


            foreach (DataTable tbl1 in ds.Tables)
            {
                string tabl1ColString = GetMergeFields(tbl1, false);
                string tableName1 = EscapeIdentifier(tbl1.TableName);

                subtxt = @"DELETE a FROM [{0}] a WHERE EXISTS(SELECT 1 FROM [#{0}] b WHERE a.id_hd = b.id_hd);";
                subtxt += @"INSERT INTO [{0}]({1}) SELECT {1} FROM [#{0}]";
                subtxt = string.Format(subtxt, tableName1, tabl1ColString);

                cmd = new SqlCommand(subtxt, connection);
                cmd.CommandTimeout = 9000000;
                cmd.ExecuteNonQuery();
            }
            // The ids come from the in-memory header table, which still holds rows that the date
            // and unit filter removed from the temp table. With no ids the method ends; otherwise
            // embedded quotes are doubled and the calls are joined by newlines.
            string[] alidhds = tbl_Ph.Rows.Cast<DataRow>().Select(x => x["id_hd"].ToString()).ToArray();
            if (alidhds.Length == 0) return;
            subtxt = string.Join("\n", alidhds.Select(x => string.Format("EXEC dbo.POImexInv_UpdateDocFile '{0}';", x.Replace("'", "''"))).ToArray());
            cmd = new SqlCommand(subtxt, connection);
            cmd.CommandTimeout = 9000000;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Copies NL data: header-specific filters by count date, period or unit, removal of detail
        /// rows without a header by stt_rec, then a key-field replace per table. No CommandTimeout
        /// is set here, so the SqlCommand default of 30 seconds applies.
        /// </summary>
        void Copy_data_nl(SqlConnection connection, DataSet ds, string keyfields)
        {
            DataTable tbl_Ph = ds.Tables[ds.Tables.Count - 1];
            var tbl_ND = ds.Tables.Cast<DataTable>().Where(x => x.TableName != tbl_Ph.TableName).ToArray();
            string tableName = EscapeIdentifier(tbl_Ph.TableName);

            string txt2 = "";
            string subtxt = "--";
            switch (tableName.ToUpper())
            {
                case "CTVTKK":
                    // CTVTKK keeps counts dated in range whose ma_kho belongs to a warehouse of a
                    // listed unit. The period tables turn nam with thang or ky into a date through
                    // dbo.PeriodToDate and test it against the range.
                    subtxt = @"DELETE a FROM [#{0}] a WHERE NOT(a.ngay_kk BETWEEN @Ngay_ct1 AND @Ngay_ct2 AND a.ma_kho in (select ma_kho FROM dmkho b WHERE dbo.InList(b.ma_dvcs, @Ma_dvcs, ',') = 1));";
                    break;
                case "CTCLGIATK":
                    subtxt = @"DELETE a FROM [#{0}] a WHERE NOT(dbo.PeriodToDate(a.nam, a.thang, 1) BETWEEN @Ngay_ct1 AND @Ngay_ct2 AND dbo.InList(a.ma_dvcs, @Ma_dvcs, ',') = 1);";
                    break;
                case "CTPBTS":
                    // In mode "2" the date filter is replaced: imported CTPBTS rows are dropped
                    // for any so_the_ts already in the target, whatever their period.
                    if (StartUp.M_LOAI_COPY_DM.Equals("2"))
                        subtxt = @"DELETE a FROM [#{0}] a WHERE so_the_ts IN (SELECT DISTINCT so_the_ts FROM [{0}])";
                    else
                        subtxt = @"DELETE a FROM [#{0}] a WHERE NOT(dbo.PeriodToDate(a.nam, a.ky, 1) BETWEEN @Ngay_ct1 AND @Ngay_ct2 AND dbo.InList(a.ma_dvcs, @Ma_dvcs, ',') = 1);";
                    break;
                case "CTPBTSKC":
                    subtxt = @"DELETE a FROM [#{0}] a WHERE NOT(dbo.PeriodToDate(a.nam, a.ky, 1) BETWEEN @Ngay_ct1 AND @Ngay_ct2 AND dbo.InList(a.ma_dvcs, @Ma_dvcs, ',') = 1);";
                    break;
                default:
                    break;
            }
            subtxt = string.Format(subtxt, tableName);

            foreach (DataTable tbl1 in tbl_ND)
            {
                string tableName1 = EscapeIdentifier(tbl1.TableName);

                txt2 = @"
DELETE a FROM [#{1}] a WHERE NOT EXISTS(SELECT 1 FROM [#{0}] b WHERE a.stt_rec = b.stt_rec);";
                subtxt += string.Format(txt2, tableName, tableName1);
            }


            SqlCommand cmd = new SqlCommand(subtxt, connection);
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = StartUp.Info.Ngay_ct1;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = StartUp.Info.Ngay_ct2;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp.Info.Ma_Dvcs;
            cmd.ExecuteNonQuery();


            foreach (DataTable tbl1 in ds.Tables)
            {
                string tabl1ColString = GetMergeFields(tbl1, false);
                string tableName1 = EscapeIdentifier(tbl1.TableName);

                // Plain equality here, unlike the null-safe joins elsewhere, so a target row with
                // a NULL key field never matches and is not deleted before the insert. For
                // keyfields "nam,ky" the condition is "a.[nam] = b.[nam] AND a.[ky] = b.[ky]".
                string join = string.Join(" AND ", keyfields.Split(',').Select(x =>
                {
                    return string.Format("a.[{0}] = b.[{0}]", x);
                }).ToArray());
                subtxt = @"DELETE a FROM [{0}] a WHERE EXISTS(SELECT 1 FROM [#{0}] b WHERE {2});";
                subtxt += @"INSERT INTO [{0}]({1}) SELECT {1} FROM [#{0}]";
                subtxt = string.Format(subtxt, tableName1, tabl1ColString, join);

                cmd = new SqlCommand(subtxt, connection);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates an empty #table with the target's column types for the columns the file shares
        /// with the target, identity included, then bulk-copies the file's rows into it.
        /// </summary>
        public void Upload(DataTable tbl, SqlConnection connection)
        {
            string tableName = EscapeIdentifier(tbl.TableName);
            string txt = "";

            // Also removes from tbl the columns the target lacks. SqlBulkCopy is given no column
            // mappings and so maps by position; this works because the temp table is created from
            // this same ordered list.
            var tblColString = GetMergeFields(tbl, true);
            // WHERE 1=0 copies the column definitions without any rows.
            txt = string.Format(@"Select {0} Into [#{1}] From [{1}] Where 1=0", tblColString, tableName);
            using (var cmd = new SqlCommand(txt, connection))
            {
                cmd.CommandTimeout = 900000;
                cmd.ExecuteNonQuery();
            }

            // KeepIdentity is not set, so an identity column in the temp table receives new server
            // values instead of the file's. Rows go in batches of 100, and BulkCopyTimeout is in
            // seconds.
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
            {
                bulkCopy.BatchSize = 100;
                bulkCopy.BulkCopyTimeout = 9000000;
                string destinationTableName = string.Format("[#{0}]", tableName);
                bulkCopy.DestinationTableName = destinationTableName;
                bulkCopy.WriteToServer(tbl);
            }
        }

        /// <summary>
        /// Returns a comma-separated list of the target columns that tbl also has, and removes
        /// every other column from tbl; with isid false, identity columns count as missing. Target
        /// columns ma_kh, ten_kh and identity id against file columns ma_kh, ten_kh and ghi_chu:
        /// ghi_chu is removed and "ma_kh,ten_kh" is returned. The removal stays in effect for later
        /// steps on tbl.
        /// </summary>
        public string GetMergeFields(DataTable tbl, bool isid)
        {
            string tableName = tbl.TableName;
            string[] tblstruct = ReadStruct(tableName, isid);

            string txt = "";
            // Column names are compared case-sensitively with the target's names.
            var rtRs = tbl.Columns.Cast<DataColumn>().Where(x => !tblstruct.Contains(x.ColumnName)).ToArray();
            foreach (var rtR in rtRs)
                tbl.Columns.Remove(rtR);
            foreach (DataColumn c in tbl.Columns)
            {
                // Names are written without brackets, so they must be valid plain identifiers in
                // the SQL built from this list.
                if (string.IsNullOrEmpty(txt.Trim()))
                    txt += c.ColumnName;
                else
                    txt += "," + c.ColumnName;
            }
            return txt;
        }

        /// <summary>
        /// Lists the column names of every table with this name in INFORMATION_SCHEMA, in any
        /// schema. With isid false, EXCEPT removes identity columns and duplicates. If no table
        /// matches, the array is empty and GetMergeFields strips every column.
        /// </summary>
        public string[] ReadStruct(string name, bool isid)
        {
            string txt = @"SELECT column_name as name FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @name";
            if (!isid)
                txt += @"
EXCEPT
SELECT a.name FROM sys.identity_columns a JOIN sys.objects b ON a.object_id = b.object_id WHERE b.name = @name";
            DataSet ds = new DataSet();
            // Opens its own connection, which is enough because it reads only permanent catalog
            // data, not the caller's temp tables.
            using (SqlConnection conn = GetConnection())
            {
                SqlCommand cmd = new SqlCommand(txt, conn);
                cmd.Parameters.Add("@name", SqlDbType.NVarChar, 128).Value = name;
                SqlDataAdapter adap = new SqlDataAdapter(cmd);

                adap.Fill(ds);
            }
            if (ds.Tables.Count == 0)
                return new string[0];
            return ds.Tables[0].Rows.Cast<DataRow>().Select(x => x["name"].ToString().Trim()).ToArray();
        }
        /// <summary>
        /// Returns an already opened connection; the caller must dispose it.
        /// </summary>
        private SqlConnection GetConnection()
        {
            SqlConnection conn = new SqlConnection(StartupBase.SysObj.M_ConnectString);
            conn.Open();
            return conn;
        }
        /// <summary>
        /// Doubles each ']' so the name can sit inside [ ] or [# ]; "a]b" becomes "a]]b", and null
        /// becomes empty.
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return (name ?? string.Empty).Replace("]", "]]");
        }
        /// <summary>
        /// Fills a DataSet with every result set of text; the adapter opens conn if it is closed
        /// and closes it again afterwards.
        /// </summary>
        public DataSet ReadData(string text, SqlConnection conn)
        {
            SqlDataAdapter adap = new SqlDataAdapter(new SqlCommand(text, conn));
            DataSet ds = new DataSet();
            adap.Fill(ds);
            return ds;
        }
        /// <summary>
        /// Root folder of the per-type XML subfolders; Start deletes it at the end of a run.
        /// </summary>
        public static string TempPath
        {
            get
            {
                return StartUp.TempPath;
            }
        }
        /// <summary>
        /// True if the row carries any flag whose category is chosen; otherwise true only when the
        /// row's type equals type. Copy passes the row's own type, so in that call the final test
        /// always succeeds.
        /// </summary>
        public static bool IsCopy(DataRow r, string type)
        {
            if (StartUp.Info.IsCopyTSCD && r["is_tscd"].ToString().Trim() == "1")
                return true;
            if (StartUp.Info.IsCopyCCDC && r["is_ccdc"].ToString().Trim() == "1")
                return true;
            if (StartUp.Info.IsCopyGTSX && r["is_gia_thanh"].ToString().Trim() == "1")
                return true;
            if (StartUp.Info.IsCopyBTTD && r["is_bttd"].ToString().Trim() == "1")
                return true;
            if (StartUp.Info.IsCopyBTHTTD && r["is_bthttd"].ToString().Trim() == "1")
                return true;
            if (r["type"].ToString().Trim() != type)
                return false;
            return true;
        }

        /// <summary>
        /// False if the row carries any flag whose category is not chosen, even when another of its
        /// flags is chosen. A row with is_tscd and is_ccdc both "1" gives false when only TSCD is
        /// chosen.
        /// </summary>
        public static bool IsCopy(DataRow r)
        {
            if (!StartUp.Info.IsCopyTSCD && r["is_tscd"].ToString().Trim() == "1")
                return false;
            if (!StartUp.Info.IsCopyCCDC && r["is_ccdc"].ToString().Trim() == "1")
                return false;
            if (!StartUp.Info.IsCopyGTSX && r["is_gia_thanh"].ToString().Trim() == "1")
                return false;
            if (!StartUp.Info.IsCopyBTTD && r["is_bttd"].ToString().Trim() == "1")
                return false;
            if (!StartUp.Info.IsCopyBTHTTD && r["is_bthttd"].ToString().Trim() == "1")
                return false;

            return true;
        }

        /// <summary>
        /// Builds the result text for a file's log line and adds DL voucher counts to tong_so_ct.
        /// The counts come from the in-memory DataSet, so rows removed by the SQL filters still
        /// count.
        /// </summary>
        string GetState(string type, DataSet ds)
        {
            string txt;
            if (ds.Tables.Count == 0)
                txt = "";
            else
            {
                switch (type.ToUpper())
                {
                    case "DL":
                        // The header is the first table whose name starts with PH, falling back to
                        // the last table.
                        DataTable tbl_Ph = ds.Tables[ds.Tables.Count - 1];
                        foreach (DataTable tbl in ds.Tables)
                        {
                            if (tbl.TableName.ToUpper().StartsWith("PH"))
                            {
                                tbl_Ph = tbl;
                                break;
                            }
                        }
                        int so_ct = 0;
                        // hd_thue is still present only if the target has that column, because
                        // GetMergeFields has already removed the others from the header; without
                        // it, every header row counts. Field<string> requires the column to hold
                        // strings.
                        if (StartUp.Info.Hd_thue == "0" && tbl_Ph.Columns.Contains("hd_thue"))
                        {
                            DataTable thueTbl = tbl_Ph.Clone();
                            tbl_Ph.AsEnumerable().Where(x => x.Field<string>("hd_thue") == "1").CopyToDataTable(thueTbl, LoadOption.PreserveChanges);
                            tong_so_ct += thueTbl.Rows.Count;
                            so_ct = thueTbl.Rows.Count;
                        }
                        else
                        {
                            tong_so_ct += tbl_Ph.Rows.Count;
                            so_ct = tbl_Ph.Rows.Count;
                        }
                        if (StartupBase.M_LAN == "V")
                            txt = string.Format("{0} c.từ", so_ct);
                        else
                            txt = string.Format("{0} voucher(s)", so_ct);
                        break;
                    case "KB":
                        // Chooses the header the same way as for DL and reports its row count as
                        // entries.
                        DataTable tbl_Ph_KB = ds.Tables[ds.Tables.Count - 1];
                        foreach (DataTable tbl in ds.Tables)
                        {
                            if (tbl.TableName.ToUpper().StartsWith("PH"))
                            {
                                tbl_Ph_KB = tbl;
                                break;
                            }
                        }
                        if (StartupBase.M_LAN == "V")
                            txt = string.Format("{0} bút toán", tbl_Ph_KB.Rows.Count);
                        else
                            txt = string.Format("{0} entries", tbl_Ph_KB.Rows.Count);
                        break;
                    default:
                        // Other types report the row count of the first table.
                        if (StartupBase.M_LAN == "V")
                            txt = string.Format("{0} dòng", ds.Tables[0].Rows.Count);
                        else
                            txt = string.Format("{0} row(s)", ds.Tables[0].Rows.Count);
                        break;
                }
            }
            return txt;
        }

    }
}
