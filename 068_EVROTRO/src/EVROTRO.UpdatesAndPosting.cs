/*
 * Prepares electronic invoice data and records its state in the database around sending.
 * Master/detail DataSets are reshaped to a partner's expected columns, then status, XML logs,
 * hashes and invoice numbers are written back, and posting procedures run for each voucher.
 * Several helpers share static state of the partial class: the cmd field, M_USER_ID, M_MA_CT,
 * strLan, isHuyHDDT, daDmPostHDDT and MesCV_Released. Order matters in two places: daDmPostHDDT
 * must be filled, for example from GetDmPostHDDT, before Post2 runs. checkVoucher_Released calls
 * must come before MesCheckVoucher_Released, because the latter only displays the invoice numbers
 * they collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Controls;
using System.Text;
using System.Windows;
using System.IO;
using FastEInvoiceService.Implements;
using System.Reflection;
using JalroTra;
namespace EVROTRO
{
    public partial class EVROTRO : StartupBase
    {
        #region CallModule
        /// <summary>
        /// StrExecute holds three parts split on ';': file name, full type name and method name,
        /// for example "X.dll;Ns.Cls;Run". The file is resolved against the folder of the executing
        /// assembly. A new instance is made through the public parameterless constructor, and the
        /// method is invoked with the given parameters. GetMethod by name alone finds public
        /// methods only and throws AmbiguousMatchException when the name is overloaded.
        /// </summary>
        public static object CallModule(string StrExecute, params object[] parameters)
        {
            string fn = Assembly.GetExecutingAssembly().Location;
            fn = fn.Substring(0, fn.LastIndexOf("\\") + 1);
            string[] parts = StrExecute.Split(';');
            fn += ((fn.Substring(fn.Length - 1, 1) == "\\") ? "" : "\\");
            Assembly DLL = Assembly.LoadFile(fn + parts[0]);
            Type Type = DLL.GetType(parts[1]);
            MethodInfo Method = Type.GetMethod(parts[2]);
            object instance = Activator.CreateInstance(Type);
            return Method.Invoke(instance, parameters);
        }
        #endregion
        
        public static string GetIdInvoice(string stt_rec)
        {
            string id = "";
            DataSet ds = new DataSet();
            SqlCommand sql = new SqlCommand();
            sql.CommandText = "EXEC GetMaHDDT @ma_ct, @stt_rec";
            // The voucher code is characters 1 to 3 of stt_rec, so "XHD1000001" gives "HD1".
            // stt_rec must be at least four characters, or Substring throws.
            sql.Parameters.Add("@ma_ct", SqlDbType.Char).Value = stt_rec.Substring(1, 3);
            sql.Parameters.Add("@stt_rec", SqlDbType.Char).Value = stt_rec;
            ds = Sql.ExcuteReader(sql);
            // Returns an empty string when the procedure yields no rows.
            if (ds.Tables[0].Rows.Count > 0) id = ds.Tables[0].Rows[0]["ma_hddt"].ToString().Trim();
            return id;
        }

        /// <summary>
        /// Partners 2 and 6 share ColumnThaiSon, with trang_thai_dc chosen from status st: 2 and 9
        /// give 1, 3 gives 5, and 4 gives 3. Any other st leaves the data as it is. Partner 3 goes
        /// through DataMinvoice. Partner 1 and any unlisted partner get the DataSet back unchanged.
        /// </summary>
        private static DataSet GetDataFromPartner(int Partner, int st, DataSet data)
        {
            switch (Partner)
            {
                case 1: /*SIV*/
                    break;
                case 2: /*ThaiSon*/
                case 6: /*Bkav*/
                    switch (st)
                    {
                        case 2:         /*phat hanh*/
                            data = ColumnThaiSon(data, 1);
                            break;
                        case 3:         /*dieu chinh*/
                            data = ColumnThaiSon(data, 5);
                            break;
                        case 4:         /*thay the*/
                            data = ColumnThaiSon(data, 3);
                            break;
                        case 9:
                            data = ColumnThaiSon(data, 1);
                            break;
                        default:
                            break;
                    }
                    break;
                case 3:/*Minvoice*/
                    data = DataMinvoice(data);
                    break;
            }
            return data;
        }

        #region ColumnThaiSon
        /// <summary>
        /// Mutates and returns the same DataSet, touching only row 0 of Master, so Master needs at
        /// least one row. Master must also have mau_hddt, ngay_lct, ma_tt and thue_suat columns.
        /// Columns added without a type are string columns.
        /// </summary>
        private static DataSet ColumnThaiSon(DataSet dsData, int trang_thai_dc)
        {
            // When registration info exists, its rows 1 and 4 supply company name and address, so
            // it must have at least five rows.
            var DaRegInfo = SysObj.GetRegInfo();
            if (dsData.Tables.Contains("Master"))
            {
                if (dsData.Tables["Master"].Columns.Contains("loai_kh"))
                {
                    // loai_kh "0" blanks the customer code and name while leaving the rest of the
                    // customer row intact.
                    if (dsData.Tables["Master"].Rows[0]["loai_kh"].ToString().Equals("0"))
                    {
                        dsData.Tables["Master"].Rows[0]["ma_kh"] = string.Empty;
                        dsData.Tables["Master"].Rows[0]["ten_kh"] = string.Empty;
                    }
                }

                if (!dsData.Tables["Master"].Columns.Contains("ma_loai_hd"))
                {
                    dsData.Tables["Master"].Columns.Add("ma_loai_hd");
                }
                // Both the type code and type name are looked up from the invoice template in
                // mau_hddt, via dmmauhd.
                dsData.Tables["Master"].Rows[0]["ma_loai_hd"] = EVROTRO.GetMaLoaiHD(dsData.Tables["Master"].Rows[0]["mau_hddt"].ToString());

                if (!dsData.Tables["Master"].Columns.Contains("ten_loai_hd"))
                {
                    dsData.Tables["Master"].Columns.Add("ten_loai_hd");
                }
                dsData.Tables["Master"].Rows[0]["ten_loai_hd"] = EVROTRO.GetTenLoaiHD(dsData.Tables["Master"].Rows[0]["mau_hddt"].ToString());

                // ngay_hd is reparsed with the current culture and rewritten as yyyy-MM-dd text. A
                // value the culture cannot parse throws FormatException.
                if (dsData.Tables["Master"].Columns.Contains("ngay_hd"))
                    dsData.Tables["Master"].Rows[0]["ngay_hd"] = DateTime.Parse(dsData.Tables["Master"].Rows[0]["ngay_hd"].ToString().Trim()).ToString("yyyy-MM-dd").Replace('/', '-');
                if (!dsData.Tables["Master"].Columns.Contains("ma_dvcs"))
                {
                    dsData.Tables["Master"].Columns.Add("ma_dvcs");
                }
                dsData.Tables["Master"].Rows[0]["ma_dvcs"] = M_DVCS;

                if (!dsData.Tables["Master"].Columns.Contains("ngay_xuat"))
                {
                    dsData.Tables["Master"].Columns.Add("ngay_xuat");
                }
                // The export date comes from ngay_lct, not from ngay_hd.
                dsData.Tables["Master"].Rows[0]["ngay_xuat"] = DateTime.Parse(dsData.Tables["Master"].Rows[0]["ngay_lct"].ToString().Trim()).ToString("yyyy-MM-dd").Replace('/', '-');

                if (!dsData.Tables["Master"].Columns.Contains("mst_cty"))
                {
                    dsData.Tables["Master"].Columns.Add("mst_cty");
                }
                dsData.Tables["Master"].Rows[0]["mst_cty"] = SysObj.GetOption("M_MA_THUE");

                if (!dsData.Tables["Master"].Columns.Contains("ten_cty"))
                {
                    dsData.Tables["Master"].Columns.Add("ten_cty");
                }
                // Without registration info, the company name and address are sent as empty
                // strings.
                dsData.Tables["Master"].Rows[0]["ten_cty"] = (DaRegInfo != null) ? DaRegInfo.Rows[1]["content"].ToString() : string.Empty;

                if (!dsData.Tables["Master"].Columns.Contains("dia_chi_cty"))
                {
                    dsData.Tables["Master"].Columns.Add("dia_chi_cty");
                }
                dsData.Tables["Master"].Rows[0]["dia_chi_cty"] = (DaRegInfo != null) ? DaRegInfo.Rows[4]["content"].ToString() : string.Empty;

                if (!dsData.Tables["Master"].Columns.Contains("tam_ung"))
                {
                    dsData.Tables["Master"].Columns.Add("tam_ung",typeof(decimal));
                }
                // The advance amount is always reset to zero, overwriting any incoming value.
                dsData.Tables["Master"].Rows[0]["tam_ung"] = 0;

                if (!dsData.Tables["Master"].Columns.Contains("trang_thai_dc"))
                {
                    dsData.Tables["Master"].Columns.Add("trang_thai_dc",typeof(int));
                }
                dsData.Tables["Master"].Rows[0]["trang_thai_dc"] = trang_thai_dc;

                if (!dsData.Tables["Master"].Columns.Contains("user_name"))
                {
                    dsData.Tables["Master"].Columns.Add("user_name");
                }
                dsData.Tables["Master"].Rows[0]["user_name"] = SysObj.UserInfo.Rows[0]["user_name"];

                // A blank payment method falls back to the M_HTTT option.
                if (String.IsNullOrEmpty(dsData.Tables["Master"].Rows[0]["ma_tt"].ToString().Trim()))
                    dsData.Tables["Master"].Rows[0]["ma_tt"] = SysObj.GetOption("M_HTTT").ToString().Trim();

                // The three *00 columns are only ensured to exist. Nothing here fills them, so new
                // ones stay null.
                if (!dsData.Tables["Master"].Columns.Contains("so_ct_hddt00"))
                    dsData.Tables["Master"].Columns.Add("so_ct_hddt00");

                if (!dsData.Tables["Master"].Columns.Contains("mau_hddt00"))
                    dsData.Tables["Master"].Columns.Add("mau_hddt00");

                if (!dsData.Tables["Master"].Columns.Contains("so_seri_hddt00"))
                    dsData.Tables["Master"].Columns.Add("so_seri_hddt00");

                // sign and sent_mail are set only when the column is newly added, so values a
                // caller already supplied survive. sign is 0 when option M_IMPORT_HDDT is "1",
                // otherwise 1.
                if (!dsData.Tables["Master"].Columns.Contains("sign"))
                {
                    dsData.Tables["Master"].Columns.Add("sign",typeof(int));
                    bool isImportHDDT = SysObj.GetOption("M_IMPORT_HDDT").ToString().Trim().Equals("1") ? true : false;
                    if (isImportHDDT == false) dsData.Tables["Master"].Rows[0]["sign"] = 1;
                    else dsData.Tables["Master"].Rows[0]["sign"] = 0;
                }
                if (!dsData.Tables["Master"].Columns.Contains("sent_mail"))
                {
                    dsData.Tables["Master"].Columns.Add("sent_mail",typeof(int));
                    dsData.Tables["Master"].Rows[0]["sent_mail"] = 1;
                }
                // This test reads FA11Einvoice.EInfo.Partner, not the Partner argument of
                // GetDataFromPartner. For vouchers HD3 or HD4 it negates t_tt, t_thue and t_tien.
                // These casts require decimal, non-null values. Running ColumnThaiSon twice on the
                // same DataSet flips the signs back.
                if (FA11Einvoice.EInfo.Partner == 2)
                    if (M_MA_CT.Equals("HD3") || M_MA_CT.Equals("HD4"))
                    {
                        dsData.Tables["Master"].Rows[0]["t_tt"] = -(decimal)dsData.Tables["Master"].Rows[0]["t_tt"];
                        dsData.Tables["Master"].Rows[0]["t_thue"] = -(decimal)dsData.Tables["Master"].Rows[0]["t_thue"];
                        dsData.Tables["Master"].Rows[0]["t_tien"] = -(decimal)dsData.Tables["Master"].Rows[0]["t_tien"];
                    }                
            }

            // The detail table is looked up as "detail", separate from the "Master" name used
            // above.
            if (dsData.Tables.Contains("detail"))
            {
                if (!dsData.Tables["detail"].Columns.Contains("stt"))
                    dsData.Tables["detail"].Columns.Add("stt",typeof(int));
                if (!dsData.Tables["detail"].Columns.Contains("thue_suat"))
                    dsData.Tables["detail"].Columns.Add("thue_suat",typeof(decimal));
                if (!dsData.Tables["detail"].Columns.Contains("t_thue"))
                    dsData.Tables["detail"].Columns.Add("t_thue",typeof(decimal));

                int rs = dsData.Tables["detail"].Rows.Count;
                // Requires Master row 0 with a thue_suat that decimal.Parse accepts.
                decimal thue_suat_table = decimal.Parse(dsData.Tables["Master"].Rows[0]["thue_suat"].ToString());
                bool isDC = false;
                if (dsData.Tables["detail"].Columns.Contains("loai_dc")) isDC = true;

                // Rows are numbered 1..n in stt. The tax rate comes per row from thue_suati when
                // IsNhieuts(M_MA_CT) is true, otherwise every row gets the Master rate. t_thue
                // copies thue, and loai_dc is forced to -1 wherever that column exists.
                for (int r = 0; r < rs; r++)
                {
                    dsData.Tables["detail"].Rows[r]["stt"] = (r + 1);
                    if (IsNhieuts(M_MA_CT))
                        dsData.Tables["detail"].Rows[r]["thue_suat"] = dsData.Tables["detail"].Rows[r]["thue_suati"];
                    else dsData.Tables["detail"].Rows[r]["thue_suat"] = thue_suat_table;
                    dsData.Tables["detail"].Rows[r]["t_thue"] = dsData.Tables["detail"].Rows[r]["thue"];
                    if (isDC) dsData.Tables["detail"].Rows[r]["loai_dc"] = -1;
                }
            }
            return dsData;
        }
        /// <summary>
        /// Despite the parameter name, the value is an invoice template code matched on
        /// dmmauhd.mau_hd. The subquery must return at most one row, or SQL Server raises an error.
        /// Null becomes an empty string, and no match returns an empty string.
        /// </summary>
        public static string GetMaLoaiHD(string loai_hd_thue)
        {
            string MaLoaiHD = string.Empty;
            string cmdtext = "SELECT ma_loai_hd_thue FROM dmloaihdthue WHERE loai_hd_thue = (SELECT loai_hd_thue FROM dmmauhd where mau_hd = @mau_hd)";
            SqlCommand cmd = new SqlCommand(cmdtext);
            cmd.Parameters.Add("@mau_hd", SqlDbType.NVarChar).Value = loai_hd_thue ?? string.Empty;
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count > 0)
                MaLoaiHD = ds.Tables[0].Rows[0]["ma_loai_hd_thue"].ToString().Trim();
            return MaLoaiHD;
        }

        /// <summary>
        /// Returns the loai_hd_thue value itself from dmqs, not the ma_loai_hd_thue code that
        /// GetMaLoaiHD returns.
        /// </summary>
        public static string GetMaLoaiHDSInvoice(string ma_qs)
        {
            string MaLoaiHD = string.Empty;
            string cmdtext = "SELECT loai_hd_thue FROM dmqs WHERE ma_qs  = @ma_qs";
            SqlCommand cmd = new SqlCommand(cmdtext);
            cmd.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = ma_qs ?? string.Empty;
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count > 0)
                MaLoaiHD = ds.Tables[0].Rows[0]["loai_hd_thue"].ToString().Trim();
            return MaLoaiHD;
        }

        /// <summary>
        /// Same lookup path as GetMaLoaiHD, but returns ten_loai_hd_thue.
        /// </summary>
        public static string GetTenLoaiHD(string loai_hd_thue)
        {
            string TenLoaiHD = string.Empty;
            string cmdtext = "SELECT ten_loai_hd_thue FROM dmloaihdthue WHERE loai_hd_thue = (SELECT loai_hd_thue FROM dmmauhd where mau_hd = @mau_hd)";
            SqlCommand cmd = new SqlCommand(cmdtext);
            cmd.Parameters.Add("@mau_hd", SqlDbType.NVarChar).Value = loai_hd_thue ?? string.Empty;
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count > 0)
                TenLoaiHD = ds.Tables[0].Rows[0]["ten_loai_hd_thue"].ToString().Trim();
            return TenLoaiHD;
        }
        #endregion

        #region Update
        /// <summary>
        /// Writes status fields for one voucher into table phName, stamping server date as yyyymmdd
        /// (style 112), time as hh:mi:ss (style 108) and M_USER_ID. It assigns the shared static
        /// cmd field. Only stt_rec is a parameter; the table name and numbers are formatted into
        /// the text.
        /// </summary>
        private static void updateCho(string _stt_rec, string phName, int tinh_trang, int status)
        {
            cmd = new SqlCommand(string.Format("UPDATE  {0} SET tinh_trang_hddt = {1},[status] = {2},[date] = CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]={3} WHERE stt_rec = @stt_rec", phName, tinh_trang, status, M_USER_ID));
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = _stt_rec ?? string.Empty;
            Sql.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// Same update once per row, taking the table name from m_phdbf and the key from stt_rec of
        /// that row.
        /// </summary>
        private static void updateCho2(DataTable daFastSource, int tinh_trang, int status)
        {
            foreach (DataRow r in daFastSource.Rows)
            {
                cmd = new SqlCommand(string.Format("UPDATE  {0} SET tinh_trang_hddt = {1},[status] = {2},[date] = CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]={3} WHERE stt_rec = @stt_rec", r["m_phdbf"].ToString().Trim(), tinh_trang, status, M_USER_ID));
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = r["stt_rec"].ToString().Trim();
                Sql.ExcuteNonQuery(cmd);
            }
        }
        /// <summary>
        /// -1 tells the overload below to take each row's own tinh_trang_hddt from o[2].
        /// </summary>
        private static void updateCho3(List<object[]> tt0info)
        {
            updateCho3(tt0info, -1);
        }

        /// <summary>
        /// Each array holds stt_rec in [0], table name in [1], tinh_trang_hddt in [2] and status in
        /// [3]. Passing 3 writes tinh_trang_hddt = 3 for every entry, while passing -1 uses each
        /// entry's o[2].
        /// </summary>
        private static void updateCho3(List<object[]> tt0info, int tinh_trang_hddt_dc)
        {
            int tinh_trang_hddt = tinh_trang_hddt_dc;
            foreach (object[] o in tt0info)
            {
                if (tinh_trang_hddt_dc == -1)
                    tinh_trang_hddt = JalroTra.Sys.Data.ToInt(o[2]);
                cmd = new SqlCommand(string.Format("UPDATE  {0} SET tinh_trang_hddt = {1},[status] = {2},[date] = CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]={3} WHERE stt_rec = @stt_rec", o[1].ToString().Trim(), tinh_trang_hddt, o[3], M_USER_ID));
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = o[0].ToString().Trim();
                Sql.ExcuteNonQuery(cmd);
            }
        }


        /// <summary>
        /// BinaryWriter.Write(string) stores a 7-bit encoded length prefix before the UTF-8 bytes,
        /// so readers of inv_data must skip it, as BinaryReader.ReadString does. Every exception is
        /// swallowed, so a failed log leaves no row and no error.
        /// </summary>
        private static void UpdateXML(string stt_rec, string xml, string hash_code, string ma_ct, string ma_qs, string so_ct, string ngay_ct, string so_ct0)
        {
            try
            {
                MemoryStream m = new MemoryStream();
                BinaryWriter w = new BinaryWriter(m);
                w.Write(xml);
                SqlCommand cmd = new SqlCommand("INSERT INTO invdatalogs (stt_rec, inv_data, hash_code, ma_ct, ma_qs, so_ct, ngay_ct, so_ct0, user_id, host_name) VALUES(@stt_rec, @Xml, @hash_code, @ma_ct, @ma_qs, @so_ct, @ngay_ct, @so_ct0, @user_id, @host_name)");
                cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec;
                cmd.Parameters.Add("@Xml", SqlDbType.Image).Value = m.ToArray();
                cmd.Parameters.Add("@hash_code", SqlDbType.NVarChar).Value = hash_code;
                cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct;
                cmd.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = ma_qs;
                cmd.Parameters.Add("@so_ct", SqlDbType.NVarChar).Value = so_ct;
                // ngay_ct must parse under the current culture; only its date part is kept.
                cmd.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = DateTime.Parse(ngay_ct).Date;
                cmd.Parameters.Add("@so_ct0", SqlDbType.NVarChar).Value = so_ct0;
                // Convert.ToInt16 throws for user ids above 32767, and that exception is swallowed
                // by the catch below.
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                cmd.Parameters.Add("@host_name", SqlDbType.NVarChar).Value = System.Environment.MachineName;
                Sql.ExcuteNonQuery(cmd);
                w.Close();
                m.Close();
            }
            catch (Exception)
            {                
            }
        }

        /// <summary>
        /// Unlike UpdateXML there is no try/catch, so insert failures reach the caller.
        /// </summary>
        public static void UpdateDmDataLogs(string stt_rec, string hash_code)
        {
            SqlCommand cmd = new SqlCommand("INSERT INTO dminvdatalogs (stt_rec, hash_code) VALUES(@stt_rec, @hash_code)");
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec;
            cmd.Parameters.Add("@hash_code", SqlDbType.NVarChar).Value = hash_code;
            Sql.ExcuteNonQuery(cmd);
        }
        #endregion

        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-256 and returns 64 lowercase hex characters. Null input
        /// throws from GetBytes.
        /// </summary>
        public static string GetHashFromString(string input)
        {
            string hash = string.Empty;
            using (System.Security.Cryptography.SHA256 generator = System.Security.Cryptography.SHA256.Create())
            {
                byte[] fileArray = generator.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
                System.Text.StringBuilder fileString = new System.Text.StringBuilder();

                for (int i = 0; i < fileArray.Length; i++)
                {
                    fileString.Append(fileArray[i].ToString("x2"));
                }
                hash = fileString.ToString();
            }
            return hash;
        }

        #region Post
        private static void Post(int ispostck, string ma_ct, string _stt_rec)
        {
            SqlCommand cmd = null;
            string sp_post = string.Empty;
            // Also stores the browse definition in the shared Command_strbrw field.
            Command_strbrw = LorlaNor.SysFunc.GetStringBrowse(SysObj, ma_ct, Menu_Id, strLan);
            if (Command_strbrw != null) sp_post = Command_strbrw["sp_post"].ToString();
            if (sp_post != string.Empty)
            {
                cmd = new SqlCommand("exec [dbo].[" + sp_post + "] @stt_rec");
                if (isHuyHDDT)
                {
                    SqlCommand cm = new SqlCommand("SELECT [procedure] FROM dmct WHERE ma_ct = @ma_ct");
                    cm.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct ?? string.Empty;
                    cmd = new SqlCommand(Sql.ExcuteReader(cm).Tables[0].Rows[0][0].ToString());
                }
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = _stt_rec;
                Sql.ExcuteNonQuery(cmd);
            }
            else
            {
                SqlCommand cm = new SqlCommand("SELECT [procedure] FROM dmct WHERE ma_ct = @ma_ct");
                cm.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct ?? string.Empty;
                cmd = new SqlCommand(Sql.ExcuteReader(cm).Tables[0].Rows[0][0].ToString());
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = _stt_rec;
                Sql.ExcuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Loads the whole dmPostHDDT mapping. Post2 reads it through daDmPostHDDT, so that field
        /// must be filled first.
        /// </summary>
        public static DataTable GetDmPostHDDT()
        {
            SqlCommand cmd = new SqlCommand("SELECT * FROM dmPostHDDT");
            return Sql.ExcuteReader(cmd).Tables[0];
        }

        /// <summary>
        /// For each dmPostHDDT row of ma_ct, column_name is split on ';' and each column in
        /// table_name is set to so_ct_hddt for the voucher. For example, "so_ct_hddt;so_hd" issues
        /// two UPDATEs. A null invoice number is written as an empty string.
        /// </summary>
        public static void Post2(string so_ct_hddt, string ma_ct, string _stt_rec)
        {
            DataTable table = daDmPostHDDT.Clone();
            daDmPostHDDT.AsEnumerable().Where(p => p.Field<string>("ma_ct") == ma_ct).CopyToDataTable(table, LoadOption.PreserveChanges);
            foreach (DataRow r in table.Rows)
            {
                string[] arrcolumn_name = r["column_name"].ToString().Split(';');
                foreach (string x in arrcolumn_name)
                {
                    SqlCommand cmd = new SqlCommand(string.Format("UPDATE {0} SET {1} = @so_ct_hddt WHERE stt_rec = @stt_rec", r["table_name"].ToString().Trim(), x.ToString().Trim()));
                    cmd.Parameters.Add("@so_ct_hddt", SqlDbType.NVarChar).Value = so_ct_hddt ?? string.Empty;
                    cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = _stt_rec;
                    Sql.ExcuteNonQuery(cmd);
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns 1 when no matching series has ngay_qs1 &lt;= ngay_ct, and 2 when none is
        /// assigned to the user in dmuserqs. It returns 3 when none has ngay_ct &lt;= ngay_ct, and
        /// 0 when all three checks pass. ma_qs is matched with LIKE, so wildcards in it widen the
        /// match. ngay_ct is sent as text, so its format must convert under the server's date
        /// rules.
        /// </summary>
        public static int CheckQS(string ma_qs, string ngay_ct, int user_id)
        {
            SqlCommand cmd = new SqlCommand();

            cmd.CommandText = "if not exists (select 1 from dmqs where ngay_qs1 <= @ngay_ct and ma_qs like @ma_qs )";
            cmd.CommandText += "\tselect 1";
            cmd.CommandText += "\nelse";
            cmd.CommandText += "\tif not exists (select 1 from dmqs where ma_qs in (select ma_qs from dmuserqs where [user_id] = @user_id) and ma_qs like @ma_qs )";
            cmd.CommandText += "\t\tselect 2";
            cmd.CommandText += "\telse";
            cmd.CommandText += "\t    if not exists (select 1 from dmqs where ngay_ct <= @ngay_ct and ma_qs like @ma_qs )";
            cmd.CommandText += "\t\t    select 3";
            cmd.CommandText += "\t    else";
            cmd.CommandText += "\t\t    select 0";
            cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar).Value = ngay_ct ?? string.Empty;
            cmd.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = ma_qs;
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = user_id;
            return Convert.ToInt32(Sql.ExcuteScalar(cmd));
        }

        #region InsertDmDeleteVoucher
        /// <summary>
        /// The INSERT has no column list, so dmdeletevoucher must have exactly these two columns in
        /// this order.
        /// </summary>
        public static void InsertDelVoucher(string stt_rec, string isdeletevoucher)
        {
            SqlCommand cmd = new SqlCommand("INSERT INTO dmdeletevoucher VALUES(@stt_rec, @isdelete_voucher)");
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec;
            cmd.Parameters.Add("@isdelete_voucher", SqlDbType.Char).Value = isdeletevoucher;
            Sql.ExcuteNonQuery(cmd);
        }
        #endregion

        /// <summary>
        /// True only when a series row is found with a non-empty mau_hd and its from_dmqs column,
        /// if present, is not "1". No row gives false.
        /// </summary>
        private static bool CheckND51(string ma_qs)
        {
            bool isCheck = false;
            DataRow r = GetQs(ma_qs);
            if (r != null && !String.IsNullOrEmpty(r["mau_hd"].ToString().Trim())) isCheck = true;
            else
                isCheck = false;
            if (r != null && r.Table.Columns.Contains("from_dmqs"))
                if (r["from_dmqs"].ToString().Trim().Equals("1")) isCheck = false;
            return isCheck;
        }

        private static DataRow GetQs(string ma_qs)
        {
            // LIKE matching may return several series; only the first returned row is used.
            SqlCommand cmd = new SqlCommand() { CommandText = "SELECT * FROM dmqs a LEFT JOIN dmmauhd b ON a.mau_hd = b.mau_hd WHERE ma_qs LIKE @ma_qs;" };
            cmd.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = ma_qs ?? string.Empty;
            DataTable daqs = Sql.ExcuteReader(cmd).Tables[0];
            return daqs.Rows.Count == 0 ? null : daqs.Rows[0];
        }

        /// <summary>
        /// Does nothing if any argument is an empty string. A non-null scalar from
        /// hddt_EnableCancel also stops it. Otherwise it marks the voucher tinh_trang_hddt = '2'
        /// (LTRIM(STR(2)) gives '2'), stamps date, time and user, and then runs Post for the
        /// voucher.
        /// </summary>
        private static void Update_hdb(string stt_rec, string ma_ct, string ph)
        {
            if (stt_rec == "" || ma_ct == "" || ph == "") return;
            SqlCommand cm = new SqlCommand("EXEC hddt_EnableCancel @Stt_rec");
            cm.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            object obj = Sql.ExcuteScalar(cm);
            if (obj != null && obj != DBNull.Value) return;
            string tt_hddt = "2";
            SqlCommand cmd = new SqlCommand("UPDATE  " + ph + " set tinh_trang_hddt = LTRIM(STR(" + tt_hddt + "))," +
                "[date]=CONVERT(varchar(8), getdate(), 112)," +
                "[time]=CONVERT(VARCHAR(8),GETDATE(),108)," +
                "[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") " +
                "WHERE stt_rec = @stt_rec"
                );
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            Sql.ExcuteNonQuery(cmd);
            Post(0, ma_ct, stt_rec);
        }

        /// <summary>
        /// value must read "True" or "False" in any case, or bool.Parse throws FormatException.
        /// True maps to 1, false to 0. stt_rec is trimmed, so null throws rather than defaulting as
        /// ma_ct does.
        /// </summary>
        public static void update_recieve_mail(string ma_ct, string stt_rec, string value)
        {
            int isRecieveMail = 0;
            if (bool.Parse(value.Trim())) isRecieveMail = 1;

            string cstr = "EXEC Update_RecieveMail @ma_ct, @stt_rec, @isRecieveMail";
            SqlCommand cmd = new SqlCommand(cstr);
            cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct ?? string.Empty;
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec.Trim();
            cmd.Parameters.Add("@isRecieveMail", SqlDbType.Int).Value = isRecieveMail;
            Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Same call once per row. A DBNull or blank isrecieve_mail_hddt becomes an empty string,
        /// which bool.Parse rejects.
        /// </summary>
        public static void update_recieve_mail2(DataTable daSourcee)
        {
            for (int i = 0; i < daSourcee.Rows.Count; i++)
            {
                string ma_ct = daSourcee.Rows[i]["ma_ct"].ToString();
                string stt_rec = daSourcee.Rows[i]["stt_rec"].ToString();
                string isrecieve_mail_hddt = daSourcee.Rows[i]["isrecieve_mail_hddt"].ToString();

                int isRecieveMail = 0;
                if (bool.Parse(isrecieve_mail_hddt.Trim())) isRecieveMail = 1;

                string cstr = "EXEC Update_RecieveMail @ma_ct, @stt_rec, @isRecieveMail";
                SqlCommand cmd = new SqlCommand(cstr);
                cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct;
                cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec.Trim();
                cmd.Parameters.Add("@isRecieveMail", SqlDbType.Int).Value = isRecieveMail;
                Sql.ExcuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Joins so_ct of rows whose flag is true. Flags true, false, true with so_ct A, B, C give
        /// "A,C", and no true flags give an empty string.
        /// </summary>
        public static string getInv_UnRecMail(DataTable dt)
        {
            string invArt = string.Empty;
            foreach (DataRow r in dt.Rows)
                if (bool.Parse(r["isrecieve_mail_hddt"].ToString().Trim())) invArt += "," + r["so_ct"].ToString().Trim();
            // Every entry was prefixed with a comma, so only the first one needs stripping.
            if (invArt.IndexOf(",") == 0)
                invArt = invArt.Substring(1, invArt.Length - 1);
            return invArt;
        }

        #region Check
        /// <summary>
        /// Uses the first 10 characters of _date, reparsed with the current culture and sent as
        /// yyyy/MM/dd. Returns true when the procedure's scalar is anything but 1. The (int) cast
        /// needs an int result; null or another type throws.
        /// </summary>
        public static bool checkVoucher_Changes(string ma_ct, string stt_rec, string _date, string _time)
        {
            _date = DateTime.Parse(_date.Substring(0, 10)).ToString("yyyy/MM/dd");
            bool check = false;
            SqlCommand cmd = new SqlCommand("EXEC CheckVoucher_Changes @ma_ct, @stt_rec, @date, @time");
            cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct.Trim();
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec.Trim();
            cmd.Parameters.Add("@date", SqlDbType.VarChar).Value = _date.Trim();
            cmd.Parameters.Add("@time", SqlDbType.VarChar).Value = _time.Trim();
            if ((int)Sql.ExcuteScalar(cmd) != 1)
                check = true;
            return check;
        }

        /// <summary>
        /// Passes 0 to UpdateInvReleased for every row's ma_ct and stt_rec.
        /// </summary>
        public static void Unlock_Released(DataTable dt)
        {
            foreach (DataRow r in dt.Rows)
                UpdateInvReleased(r["ma_ct"].ToString().Trim(), r["stt_rec"].ToString().Trim(), 0);
        }

        /// <summary>
        /// strLan "V" selects the Vietnamese text and any other value the English. Statuses other
        /// than 2, 3, 4, 9 and 20 return an empty string.
        /// </summary>
        public static string getMesStatusHDDT(int st)
        {
            string MesFinal = "";
            switch (st)
            {
                case 2: MesFinal = strLan.Trim().Equals("V") ? "phát hành" : "released"; break;
                case 3: MesFinal = strLan.Trim().Equals("V") ? "điều chỉnh" : "adjusted"; break;
                case 4: MesFinal = strLan.Trim().Equals("V") ? "thay thế" : "replace"; break;
                case 9: MesFinal = strLan.Trim().Equals("V") ? "hủy" : "cancel"; break;
                case 20: MesFinal = strLan.Trim().Equals("V") ? "xem trước mẫu in" : "preview"; break;
            }
            return MesFinal;
        }

        /// <summary>
        /// True when the procedure's first cell is non-zero, in which case so_ct plus a trailing
        /// comma is appended to the shared MesCV_Released. No rows gives false, and nothing here
        /// resets the accumulated text.
        /// </summary>
        public static bool checkVoucher_Released(string ma_ct, string stt_rec, string so_ct)
        {
            bool check = false;
            SqlCommand cmd = new SqlCommand("EXEC CheckVoucher_Released @ma_ct, @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct ?? string.Empty;
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec ?? string.Empty;
            DataTable dt = Sql.ExcuteReader(cmd).Tables[0];
            if (dt.Rows.Count > 0 && int.Parse(dt.Rows[0][0].ToString().Trim()) != 0)
            {
                MesCV_Released += so_ct.Trim() + ",";
                check = true;
            }
            return check;
        }

        /// <summary>
        /// Drops one trailing comma, so "12,15," becomes "12,15", then shows message 5153 with the
        /// numbers in brackets. MesCV_Released is not cleared, so later checks keep appending to
        /// it.
        /// </summary>
        public static void MesCheckVoucher_Released()
        {
            if (MesCV_Released != string.Empty && MesCV_Released.LastIndexOf(",") == MesCV_Released.Length - 1)
                MesCV_Released = MesCV_Released.Substring(0, MesCV_Released.Length - 1);
            string aa = string.Empty;
            if (strLan.Trim().Equals("V")) aa = "Phiếu xuất số " + MesCV_Released + " đã được phát hành!";
            else
                aa = "Invoice no " + MesCV_Released + " has been released!";
            Msg.Show(5153, "[" + aa + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        #endregion
    }
}
