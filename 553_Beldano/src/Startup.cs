/*
 * Runs one menu command end to end: it reads the command's caption, shows a filter dialog, fetches
 * rows for the current user through a stored procedure, and decrypts their byte columns into text.
 * It then shows a count dialog and a check form, and writes selected rows into a local XML file or
 * back to a database table. Everything is static and shared: show() fills loccontext and _Form,
 * and CallReport fills dsBeldano. DeleteOldRow reads loccontext's first row, so show() must run
 * before CallReport or UploadTable. UploadTable clones dsBeldano's first table, so it expects
 * CallReport to have loaded rows first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using DalnoLio;
using LorlaNor;
using System.Data;
using System.Data.SqlClient;
using SmErrorLib;
using System.Xml.Linq;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using System.Globalization;

namespace Beldano
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Result of the latest CallReport; it is replaced on every call, and its first table is
        /// renamed "tbtrcnghiem" and given extra decrypted text columns.
        /// </summary>
        public static DataSet dsBeldano = new DataSet();
        public static DataRow CommandInfo;
        public static string Title = "";
        public static string M_User_name = string.Empty;
        /// <summary>
        /// Filter dialog created by show(); CallReport either reopens it or sets its iscloseWindow
        /// flag, so it must not be null when CallReport runs.
        /// </summary>
        public static FrmFilter _Form;
        public static frmCheck _Formcheck;
        /// <summary>
        /// One-row filter table bound to the filter dialog; DeleteOldRow reads Rows[0] to decide
        /// which optional filter conditions to add.
        /// </summary>
        private static DataTable loccontext;
        private static LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic oBrowse = new LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic();

        /// <summary>
        /// Returns without showing anything when the command row is null or has no items; otherwise
        /// it builds the filter table and blocks on the modal dialog.
        /// </summary>
        private void show()
        {

            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo == null || CommandInfo.ItemArray.Length == 0)
            {
                return;
            }
            // Lay ngon ngu:
            Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            loccontext = new DataTable("Filter");
            loccontext.Columns.Add("ma_hoc_phan", typeof(string));
            loccontext.Columns.Add("ten_hoc_phan", typeof(string));
            loccontext.Columns.Add("ten_hoc_phan2", typeof(string));
            loccontext.Columns.Add("ma_chu_de", typeof(string));
            loccontext.Columns.Add("ten_chu_de", typeof(string));
            loccontext.Columns.Add("ten_chu_de2", typeof(string));
            loccontext.Columns.Add("ma_bac", typeof(string));
            loccontext.Columns.Add("ten_bac", typeof(string));
            loccontext.Columns.Add("ten_bac2", typeof(string));
            loccontext.Columns.Add("status", typeof(int));
            // This single row is required because DeleteOldRow reads Rows[0]; empty strings mean
            // "no filter", so those conditions are left out of the delete.
            loccontext.Rows.Add(new object[] {  "", "", "", "", "", "","","","",0});
            _Form = new FrmFilter();
            _Form.Title = Title;
            _Form.DataContext = loccontext;
            // ShowDialog blocks until the filter form closes, so Run's shutdown check below
            // happens only after the user is done.
            _Form.ShowDialog();
        }

        public override void Run()
        {
            Namespace = "Beldano";
            // Takes the trimmed user_name from the first UserInfo row; CallReport and UploadTable
            // use it to identify the user's rows.
            M_User_name = SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            show();
            // When hosted outside the ZalnoVel process, the application shuts down once the
            // filter form closes.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }

        /// <summary>
        /// Rewrites tuluanloc.xml in the application's base directory: every Cauhoi element under
        /// the first Root is removed, then one Cauhoi is appended per row of dt.
        /// </summary>
        public static void UpdateXmlfile(DataTable dt)
        {
            string currentDirectory = string.Empty;
            currentDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            string file = currentDirectory + "tuluanloc.xml";
            // If the file is absent it is first fetched through SynchroFile; XDocument.Load throws
            // if it is still missing.
            if (!System.IO.File.Exists(file)) StartupBase.SysObj.SynchroFile(".", "tuluanloc.xml");
            XDocument doc = XDocument.Load(file);
            // FirstOrDefault yields null when there is no Root element, and the Descendants call
            // on the next line then throws NullReferenceException.
            XElement itemRecord = doc.Descendants("Root").FirstOrDefault();
            // Copying to an array before removing keeps the removals from disturbing the live
            // Descendants enumeration.
            Array itemrmvs = itemRecord.Descendants("Cauhoi").ToArray();
            foreach (XElement itemrmv in itemrmvs)
            {
                itemrmv.Remove();
            }
            int i = 0;
            foreach (DataRow dr in dt.Rows)
            {
                // The assignment inside the attribute numbers the questions from 1: the first row
                // gets Name 1, the second Name 2.
                XElement cauhoi = new XElement("Cauhoi", new XAttribute("Name", i = i + 1));
                // dt must contain every column read here, including loai_dap_an, ten_cau_hoi and
                // ten_cau_hoi2; a missing column throws ArgumentException.
                XElement ma_mh = new XElement("Thanhphan", new XAttribute("Name", "ma_hoc_phan"), new XAttribute("Value", dr["ma_hoc_phan"].ToString().Trim()), new XAttribute("Value1", dr["ten_hoc_phan"].ToString().Trim()), new XAttribute("Value2", dr["ten_hoc_phan2"].ToString().Trim()), new XAttribute("Value3", dr["loai_dap_an"].ToString().Trim()));
                cauhoi.Add(ma_mh);
                XElement ma_cd = new XElement("Thanhphan", new XAttribute("Name", "ma_chu_de"), new XAttribute("Value", dr["ma_chu_de"].ToString().Trim()), new XAttribute("Value1", dr["ten_chu_de"].ToString().Trim()), new XAttribute("Value2", dr["ten_chu_de2"].ToString().Trim()));
                cauhoi.Add(ma_cd);
                XElement ma_ch = new XElement("Thanhphan", new XAttribute("Name", "ma_cau_hoi"), new XAttribute("Value", dr["ma_cau_hoi"].ToString().Trim()), new XAttribute("Value1", dr["ten_cau_hoi"].ToString().Trim()), new XAttribute("Value2", dr["ten_cau_hoi2"].ToString().Trim()));
                cauhoi.Add(ma_ch);

                XElement xda_chuoi1 = new XElement("Thanhphan", new XAttribute("Name", "da_chuoi1"), new XAttribute("Value", dr["da_chuoi1"].ToString().Trim()));
                cauhoi.Add(xda_chuoi1);
                XElement xxda_chuoi1 = new XElement("Thanhphan", new XAttribute("Name", "xda_chuoi1"), new XAttribute("Value", dr["xda_chuoi1"].ToString().Trim()));
                cauhoi.Add(xxda_chuoi1);
                XElement ket_qua = new XElement("Thanhphan", new XAttribute("Name", "ket_qua"), new XAttribute("Value", dr["ket_qua"].ToString().Trim()));
                cauhoi.Add(ket_qua);
                XElement ngay1 = new XElement("Thanhphan", new XAttribute("Name", "ngay1"), new XAttribute("Value", dr["ngay1"].ToString().Trim()));
                cauhoi.Add(ngay1);
                XElement gio1 = new XElement("Thanhphan", new XAttribute("Name", "gio1"), new XAttribute("Value", dr["gio1"].ToString().Trim()));
                cauhoi.Add(gio1);
                XElement ngay2 = new XElement("Thanhphan", new XAttribute("Name", "ngay2"), new XAttribute("Value", dr["ngay2"].ToString().Trim()));
                cauhoi.Add(ngay2);
                XElement gio2 = new XElement("Thanhphan", new XAttribute("Name", "gio2"), new XAttribute("Value", dr["gio2"].ToString().Trim()));
                cauhoi.Add(gio2);
                XElement thoi_gian = new XElement("Thanhphan", new XAttribute("Name", "thoi_gian"), new XAttribute("Value", dr["thoi_gian"].ToString().Trim()));
                cauhoi.Add(thoi_gian);
                itemRecord.Add(cauhoi);

                // The file is saved after each row, so the disk copy grows row by row. With an
                // empty table the loop never runs, the removals stay in memory only, and the file
                // keeps its old contents.
                doc.Save(file);
            }

        }

        /// <summary>
        /// Builds a one-row table whose values come entirely from column defaults: NewRow copies
        /// each DefaultValue into the row, so M_MA_NT0, ngay_ct1 and ngay_ct2 hold the currency
        /// code and the two dates passed in.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            DataTable dt = new DataTable();
            dt.TableName = "TableInfo";
            DataColumn dc = new DataColumn("M_MA_NT0", typeof(System.String));
            dc.DefaultValue = StartupBase.M_MA_NT0;
            dt.Columns.Add(dc);

            dc = new DataColumn("ngay_ct1", typeof(System.DateTime));
            dc.DefaultValue = tu_ngay;
            dt.Columns.Add(dc);
            dc = new DataColumn("ngay_ct2", typeof(System.DateTime));
            dc.DefaultValue = den_ngay;
            dt.Columns.Add(dc);

            DataRow _dr = dt.NewRow();
            dt.Rows.Add(_dr);
            return dt;

        }

        /// <summary>
        /// One static command shared by every CallReport call; its parameters are cleared each time
        /// so earlier values do not pile up.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static void CallReport(string advance, int isfull)
        {
            try
            {
                // T-SQL EXEC with a variable runs the procedure whose name the variable holds, so
                // @store selects GetCauHoilt and the other three are passed positionally.
                cmd.CommandText = "EXEC @store @Advance,@user_name, @IsFull";
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = "GetCauHoilt";
                cmd.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = M_User_name;
                cmd.Parameters.Add("@Advance", SqlDbType.VarChar).Value = advance;
                cmd.Parameters.Add("@IsFull", SqlDbType.Int).Value = isfull;
                dsBeldano = DalnoLio.Sql.ExcuteReader(cmd);
                if (dsBeldano != null && dsBeldano.Tables.Count > 0)
                {
                    dsBeldano.Tables[0].TableName = "tbtrcnghiem";
                    // These columns start empty; DecryptData fills them from the matching
                    // k-prefixed byte columns.
                    dsBeldano.Tables[0].Columns.Add(new DataColumn("ten_cau_hoi", typeof(string)));
                    dsBeldano.Tables[0].Columns.Add(new DataColumn("ten_cau_hoi2", typeof(string)));
                    dsBeldano.Tables[0].Columns.Add(new DataColumn("da_chuoi1", typeof(string)));
                    dsBeldano.Tables[0].Columns.Add(new DataColumn("da_chuoi2", typeof(string)));
                    dsBeldano.Tables[0].Columns.Add(new DataColumn("da_so1", typeof(string)));
                    dsBeldano.Tables[0].Columns.Add(new DataColumn("da_ngay1", typeof(string)));
                    DecryptData(dsBeldano.Tables[0]);

                    // Shows the row count. If the dialog reports isquayra, the filter form is
                    // reopened unless it was marked closed. Otherwise the check form runs and may
                    // end the session.
                    LocRport x = new LocRport();
                    x.tbl_thong_bao.Text = "Có tất cả " + dsBeldano.Tables[0].Rows.Count.ToString() + " câu hỏi.";
                    x.slcauhoilt = dsBeldano.Tables[0].Rows.Count;
                    x.ShowDialog();
                    if (x.isquayra)
                    {
                        if (!_Form.iscloseWindow) _Form.ShowDialog();
                    }
                    else
                    {
                        x.Close();
                        _Formcheck = new frmCheck();
                        _Formcheck.ShowDialog();
                        if (_Formcheck.isketthuc)
                        {
                            _Form.iscloseWindow = true;
                        }

                        // int.Parse throws FormatException when ket_qua is not an integer,
                        // including DBNull, whose ToString is empty; the catch below logs it.
                        // Example: ket_qua values 0, 3 and 2 select the first and third rows.
                        IEnumerable<DataRow> query = from table in dsBeldano.Tables[0].AsEnumerable() where int.Parse(table["ket_qua"].ToString()) == 0 || int.Parse(table["ket_qua"].ToString()) == 1 || int.Parse(table["ket_qua"].ToString()) == 2 select table;
                        if (query.Count() != 0)
                        {
                            if (_Formcheck.isketthuc)
                            {
                                var uktl = from table in dsBeldano.Tables[0].AsEnumerable() where int.Parse(table["ket_qua"].ToString()) == 0 || int.Parse(table["ket_qua"].ToString()) == 1 || int.Parse(table["ket_qua"].ToString()) == 2 select table;
                                // CopyToDataTable throws on an empty sequence, which the Count
                                // check above rules out.
                                UpdateXmlfile(uktl.CopyToDataTable());
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                // Every failure in the fetch, decrypt or dialog steps ends here: it is logged and
                // not rethrown.
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// For each row, decrypts the kda_* byte columns, and kten_cau_hoi/kten_cau_hoi2 when
        /// present, using para1 as key and para2 as IV. A DBNull in any of these fails the byte[]
        /// cast with InvalidCastException.
        /// </summary>
        public static void DecryptData(DataTable dt)
        {
            foreach (DataRow dr in dt.Rows)
            {
                if (dt.Columns.Contains("kten_cau_hoi")) dr["ten_cau_hoi"] = DecryptStringFromBytes((Byte[])dr["kten_cau_hoi"], (Byte[])dr["para1"], (Byte[])dr["para2"]);
                if (dt.Columns.Contains("kten_cau_hoi2")) dr["ten_cau_hoi2"] = DecryptStringFromBytes((Byte[])dr["kten_cau_hoi2"], (Byte[])dr["para1"], (Byte[])dr["para2"]);
                dr["da_chuoi1"] = DecryptStringFromBytes((Byte[])dr["kda_chuoi1"], (Byte[])dr["para1"], (Byte[])dr["para2"]);
                dr["da_chuoi2"] = DecryptStringFromBytes((Byte[])dr["kda_chuoi2"], (Byte[])dr["para1"], (Byte[])dr["para2"]);
                dr["da_so1"] = DecryptStringFromBytes((Byte[])dr["kda_so1"], (Byte[])dr["para1"], (Byte[])dr["para2"]);
                dr["da_ngay1"] = DecryptStringFromBytes((Byte[])dr["kda_ngay1"], (Byte[])dr["para1"], (Byte[])dr["para2"]);
            }
            // Marks the filled-in values as unchanged so they do not count as pending edits.
            dt.AcceptChanges();

        }

        /// <summary>
        /// Rijndael with default settings uses CBC mode, PKCS7 padding and a 16-byte block. The key
        /// must be 16, 24 or 32 bytes and the IV 16 bytes, or the setters throw
        /// CryptographicException. The decrypted bytes are read as text by StreamReader, which
        /// detects a byte-order mark and otherwise reads UTF-8.
        /// </summary>
        private static string DecryptStringFromBytes(Byte[] cipherText, Byte[] Key, Byte[] IV)
        {
            // An empty array is rejected the same way as null, so an empty encrypted field throws
            // rather than decrypting to "".
            if (cipherText == null || cipherText.Length == 0) throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length == 0) throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0) throw new ArgumentNullException("IV");
            string plaintext = null;
            // Create an RijndaelManaged object
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);
                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            plaintext = srDecrypt.ReadToEnd();
                    }
                }
            }
            // Trimming strips the padding spaces that the stored text may carry.
            return plaintext.Trim();

        }
        /// <summary>
        /// Writes one row to tableName. A row with ket_qua 3 is skipped and reported as success.
        /// Any other row is copied into a clone of dsBeldano's first table, its earlier stored row
        /// is deleted, and it is bulk-copied into the target's schema. It returns false only when
        /// the bulk copy step throws.
        /// </summary>
        public static bool UploadTable(string tableName, DataRowView row)
        {
            DataTable tbltemp = null;
            if (int.Parse(row["ket_qua"].ToString()) != 3)
            {
                tbltemp = dsBeldano.Tables[0].Clone();
                DataRow r = tbltemp.NewRow();
                // Copying ItemArray by position assumes the view's row has the same column layout
                // as dsBeldano.Tables[0].
                r.ItemArray = row.Row.ItemArray;
                tbltemp.Rows.Add(r);
            }
            if (tbltemp == null) return true;

            // Deleting first means the bulk copy below adds the user's new row for this question
            // in place of the old one, within the current filter.
            DeleteOldRow("ketqualt", tbltemp.Rows[0]["ma_cau_hoi"].ToString().Trim(), M_User_name);
            // WHERE 1 = 0 returns no rows but gives the target table's column schema, into which
            // the data is merged.
            DataSet _result = DalnoLio.Sql.ExcuteReader(string.Format("SELECT * FROM {0} WHERE 1 = 0", tableName));
            DataTable tblupload = _result.Tables[0];

            var tbldata = tbltemp;
            ConvertData(tblupload, tbldata);
            // MissingSchemaAction.Ignore drops source columns the target table lacks, such as the
            // decrypted text columns, so only matching names are uploaded.
            tblupload.Merge(tbldata, false, MissingSchemaAction.Ignore);
            tblupload.AcceptChanges();

            string condition = "";
            try
            {
                // Builds name pairs joined by semicolons, for example columns ma_cau_hoi and
                // ket_qua give "ma_cau_hoi=ma_cau_hoi;ket_qua=ket_qua".
                condition = string.Join(";", tblupload.Columns.Cast<DataColumn>().Select(x => string.Format("{0}={0}", x.ColumnName)).ToArray()).ToString();
                DalnoLio.Sql.ExcuteBulkCopy(tableName, tblupload, condition);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
            return true;

        }
        public static void DeleteOldRow(string tableName, string ma_cau_hoi, string ma_nsd)
        {
            string sqlCommandText = "DELETE FROM {0} WHERE ";
            string sqlFiler = "";
            string ma_hoc_phan = loccontext.Rows[0]["ma_hoc_phan"].ToString().Trim();
            string ma_chu_de = loccontext.Rows[0]["ma_chu_de"].ToString().Trim();
            string ma_bac = loccontext.Rows[0]["ma_bac"].ToString().Trim();
            if (!String.IsNullOrEmpty(ma_hoc_phan)) sqlFiler += " AND  a.ma_hoc_phan = @ma_hoc_phan";
            if (!String.IsNullOrEmpty(ma_chu_de)) sqlFiler += " AND  a.ma_chu_de = @ma_chu_de";
            if (!String.IsNullOrEmpty(ma_bac)) sqlFiler += " AND  a.ma_bac = @ma_bac";
            // The exists subquery names ketqualt directly, so it matches only when tableName is
            // ketqualt.
            if (!String.IsNullOrEmpty(sqlFiler)) sqlFiler = " exists(select * from dmcauhoilt a where ketqualt.ma_cau_hoi = a.ma_cau_hoi " + sqlFiler + ") AND ";
            sqlCommandText = sqlCommandText + sqlFiler + "ma_nsd = @ma_nsd AND ";
            sqlCommandText = sqlCommandText + "ma_cau_hoi = @ma_cau_hoi";
            // Requests a 10000-second connect timeout unless the configured connection string
            // already sets one.
            SqlConnection cnn = new SqlConnection(GetConnectionString(10000));
            cnn.Open();
            SqlCommand command= new SqlCommand();
            command.CommandText = string.Format(sqlCommandText, tableName);
            if (!String.IsNullOrEmpty(ma_hoc_phan)) command.Parameters.Add("@ma_hoc_phan", SqlDbType.NVarChar).Value = ma_hoc_phan;
            if (!String.IsNullOrEmpty(ma_chu_de)) command.Parameters.Add("@ma_chu_de", SqlDbType.NVarChar).Value = ma_chu_de;
            if (!String.IsNullOrEmpty(ma_bac)) command.Parameters.Add("@ma_bac", SqlDbType.NVarChar).Value = ma_bac;
            // A null user or question code becomes an empty string instead of a missing parameter
            // value.
            command.Parameters.Add("@ma_nsd", SqlDbType.NVarChar).Value = ma_nsd ?? string.Empty;
            command.Parameters.Add("@ma_cau_hoi", SqlDbType.NVarChar).Value = ma_cau_hoi ?? string.Empty;
            command.Connection = cnn;
            command.ExecuteNonQuery(); cnn.Close();
        }

        /// <summary>
        /// Appends "Connect Timeout" only when the string has no "TIMEOUT" in any letter case.
        /// Example: "Server=s;Database=d" with 30 becomes "Server=s;Database=d;Connect Timeout =
        /// 30". Any exception, such as a null connection string, is logged and "" is returned.
        /// </summary>
        public static string GetConnectionString(int _time)
        {
            string query = "";
            try
            {
                query = DalnoLio.StartupBase.SysObj.M_ConnectString;
                if (!query.ToUpper().Contains("TIMEOUT"))
                    query += ";Connect Timeout = " + _time.ToString();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return "";
            }
            return query;
        }
        /// <summary>
        /// Picks the tbldata columns whose same-named tblupload column is DateTime while theirs is
        /// another type. Each is swapped for a DateTime column parsed from the yyyyMMdd text, so
        /// Merge can load it into the target schema.
        /// </summary>
        private static void ConvertData(DataTable tblupload, DataTable tbldata)
        {
            DataColumn[] ucolumns = tblupload.Columns.Cast<DataColumn>().ToArray();
            DataColumn[] dcolumns = tbldata.Columns.Cast<DataColumn>().ToArray();

            DataColumn[] change_list = dcolumns.Where(a =>
            {
                var col = ucolumns.FirstOrDefault(b => a.ColumnName == b.ColumnName);
                if (col == null) return false;
                else if (col.DataType == a.DataType)
                    return false;
                else if (col.DataType == typeof(DateTime))
                    return true;
                else
                    return false;
            }).ToArray();

            if (change_list.Length == 0)
                return;


            CultureInfo provider = CultureInfo.InvariantCulture;

            DataColumn[] change_columns = ucolumns.Where(a => change_list.Any(b => a.ColumnName == b.ColumnName)).ToArray();

            foreach (DataColumn col in change_columns)
            {
                // A temporary name lets the typed column sit beside the original while values are
                // copied across.
                string tempcol = string.Format("{0}_changetype", col.ColumnName.Trim());
                tbldata.Columns.Add(tempcol, col.DataType);
                foreach (DataRow row in tbldata.Rows)
                {
                    object value = row[col.ColumnName];

                    if (value == null || value == DBNull.Value)
                        continue;

                    DateTime dt;
                    // Values that do not match the eight-digit yyyyMMdd form exactly are left
                    // DBNull in the new column rather than raising an error.
                    if (DateTime.TryParseExact(value.ToString(), "yyyyMMdd", provider, DateTimeStyles.None, out dt))
                        row[tempcol] = dt;
                }

                // The original is removed and the new column takes its name; the column moves to
                // the end, which Merge tolerates because it matches by name.
                tbldata.Columns.Remove(col.ColumnName);
                tbldata.Columns[tempcol].ColumnName = col.ColumnName;
            }

        }
    }
}
