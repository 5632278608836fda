/*
 * Prepares invoice DataSets for the e-invoice partner integrations and records each invoice's
 * issuing state, log entries and posting in SQL Server. PrepareDataMInvoice2 and ColumnThaiSon
 * each reshape a DataSet: dates are reformatted, some header values are replaced, missing columns
 * are added and filled, and detail lines are renumbered. GetDataFromPartner chooses between
 * ColumnThaiSon and DataMinvoice by partner number. The other helpers write status stamps, XML
 * logs, invoice numbers and mail flags back to the tables keyed by stt_rec. Several methods read
 * shared static state of the class, such as Type_HD, VoucherCode, EInfo, strLan, M_USER_ID,
 * isCancelEInvoice and daDmPostHDDT, and the updateCho methods overwrite the shared cmd field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Reflection;
using JalroTra;
using LorlaNor;
using System.IO;
using FA11Einvoice;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CALMEVIA
{
    public partial class CALMEVIA : StartupBase
    {
        /// <summary>
        /// Loops over every column of every table and applies rules keyed on the column name. Apart
        /// from the date conversion, each rule reads and writes row 0 only, so any table holding
        /// one of those columns needs at least one row. A second pass then treats Tables[1] as the
        /// line table, so the DataSet must have at least two tables.
        /// </summary>
        public static DataSet PrepareDataMInvoice2(DataSet ds)
        {
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                for (int j = 0; j < ds.Tables[i].Columns.Count; j++)
                {
                    string tableName = ds.Tables[i].Columns[j].ColumnName;
                    // Any column whose name contains "ngay_" matches, which already includes both
                    // exact names. Each non-empty value is parsed with the current culture and
                    // written back as yyyy-MM-dd text, dropping the time part.
                    if (tableName.Equals("ngay_hd") || tableName.Equals("ngay_lct") || tableName.Contains("ngay_"))
                    {
                        for (int k = 0; k < ds.Tables[i].Rows.Count; k++)
                        {
                            // DBNull and empty cells give an empty string and are skipped. A
                            // non-empty value that DateTime.Parse cannot read throws
                            // FormatException.
                            if (!string.IsNullOrEmpty(ds.Tables[i].Rows[k][j].ToString()))
                            {
                                string ngay_ct = DateTime.Parse(ds.Tables[i].Rows[k][j].ToString()).ToString("yyyy-MM-dd");
                                ds.Tables[i].Rows[k][j] = ngay_ct;
                            }
                        }
                    }

                    // Prefixes the row-0 series with the row-0 mau_hddt. For example, mau_hddt
                    // "X1" and series "Y2" give "X1Y2". When there is no mau_hddt column, the
                    // series is only trimmed.
                    if (tableName.Equals("so_seri_hddt"))
                    {
                        string mau_hddt = "", so_seri_hddt = "";
                        if (ds.Tables[i].Columns.Contains("mau_hddt"))
                            mau_hddt = ds.Tables[i].Rows[0]["mau_hddt"].ToString().Trim();

                        if (ds.Tables[i].Columns.Contains("so_seri_hddt"))
                        {
                            so_seri_hddt = ds.Tables[i].Rows[0]["so_seri_hddt"].ToString().Trim();
                            ds.Tables[i].Rows[0]["so_seri_hddt"] = string.Format("{0}{1}", mau_hddt, so_seri_hddt);
                        }
                    }

                    // A non-blank mst_lenhdd in row 0 replaces ma_so_thue. A blank mst_lenhdd, or
                    // no such column, leaves ma_so_thue as it is.
                    if (tableName.Equals("ma_so_thue"))
                    {
                        string ma_so_thue = ds.Tables[i].Rows[0]["ma_so_thue"].ToString().Trim();
                        if (ds.Tables[i].Columns.Contains("mst_lenhdd"))
                        {
                            if (!string.IsNullOrEmpty(ds.Tables[i].Rows[0]["mst_lenhdd"].ToString().Trim()))
                            {
                                ds.Tables[i].Rows[0]["ma_so_thue"] = ds.Tables[i].Rows[0]["mst_lenhdd"].ToString().Trim();
                            }
                        }
                    }
                    // This check does not depend on the current column, so for an ISSUE run it
                    // repeats once per column of the table. Each pass sets ten_kh in row 0 to the
                    // trimmed ong_ba, or to an empty string when the table has no ong_ba column.
                    if (Type_HD.Equals("ISSUE")) {
                        if (ds.Tables[i].Columns.Contains("ten_kh"))
                        {
                            if (ds.Tables[i].Columns.Contains("ong_ba"))
                            {
                                ds.Tables[i].Rows[0]["ten_kh"] = ds.Tables[i].Rows[0]["ong_ba"].ToString().Trim();
                            }
                            else
                                ds.Tables[i].Rows[0]["ten_kh"] = "";
                        }
                    }

                    // Copies the trimmed row-0 ong_ba into ong_ba_x when that column exists.
                    if (tableName.Equals("ong_ba"))
                    {
                        string ongba = ds.Tables[i].Rows[0]["ong_ba"].ToString().Trim();
                        if (ds.Tables[i].Columns.Contains("ong_ba_x"))
                        {
                            ds.Tables[i].Rows[0]["ong_ba_x"] = ongba;
                        }
                    }
                }
            }
            // Commits the edits so that every row reports Unchanged before the line-table pass.
            ds.AcceptChanges();
            // Zero-pads the line number to three digits. For example, i = 0 gives "001" and i = 11
            // gives "012". From 1000 lines on, the number is simply wider.
            string stt_rec3_format = "{0:000}";
           
            for (int i = 0; i < ds.Tables[1].Rows.Count; i++)
            {
                if (ds.Tables[1].Columns.Contains("stt_rec0"))
                {
                    ds.Tables[1].Rows[i]["stt_rec0"] = string.Format(stt_rec3_format,i+1);
                }

                // A blank ma_vt becomes "-".
                if (ds.Tables[1].Columns.Contains("ma_vt"))
                    if (string.IsNullOrEmpty(ds.Tables[1].Rows[i]["ma_vt"].ToString().Trim()))
                        ds.Tables[1].Rows[i]["ma_vt"] = "-";

                // Any nonzero numeric km_ck becomes "1". For example, "2.5" becomes "1". Zero
                // stays as it is, and so does unparseable text, because TryParse then leaves d at
                // 0.
                if (ds.Tables[1].Columns.Contains("km_ck"))
                {
                    decimal d = 0;
                    decimal.TryParse(ds.Tables[1].Rows[i]["km_ck"].ToString().Trim(), out d);
                    if (d != 0)
                        ds.Tables[1].Rows[i]["km_ck"] = "1";
                }

            }
            ds.AcceptChanges();
                        return ds;
        }

        /// <summary>
        /// StrExecute takes the form "assembly file;type full name;method name". The assembly is
        /// loaded from the folder of the executing assembly, the type is created through its
        /// parameterless constructor, and the public method is invoked with parameters. The
        /// method's return value is returned, or null for a void method. Fewer than three parts, or
        /// an unknown type or method, throws.
        /// </summary>
        public static object CallModule(string StrExecute, object[] parameters)
        {
            //get current path
            string loc = System.Reflection.Assembly.GetExecutingAssembly().Location;
            loc = loc.Substring(0, loc.LastIndexOf("\\") + 1);

            //split string by ;
            string[] arrStr = StrExecute.Split(';');
            loc += loc.Substring(loc.Length - 1, 1) == @"\" ? "" : @"\";
            Assembly thisAssembly = System.Reflection.Assembly.LoadFile(loc + arrStr[0]);
            //get module type
            Type typeModule = thisAssembly.GetType(arrStr[1]);
            //get method info to call
            MethodInfo method = typeModule.GetMethod(arrStr[2]);
            //create instance of this module type
            object module = Activator.CreateInstance(typeModule);
            //call method
            return method.Invoke(module, parameters);
        }
        /// <summary>
        /// Runs GetMaHDDT with a voucher code taken from characters 2–4 of stt_rec. For example,
        /// stt_rec "AHD1…" gives "HD1". An stt_rec shorter than four characters throws.
        /// </summary>
        public static string GetIdInvoice(string stt_rec)
        {
            string so_ct_hddt = "";
            
            DataSet dsClFrom = new DataSet();
            SqlCommand cmd2 = new SqlCommand();
            cmd2.CommandText = "EXEC GetMaHDDT @ma_ct, @stt_rec"; ;
            cmd2.Parameters.Add("@ma_ct", SqlDbType.Char).Value = stt_rec.Substring(1,3);
            cmd2.Parameters.Add("@stt_rec", SqlDbType.Char).Value = stt_rec;
            dsClFrom = Sql.ExcuteReader(cmd2);
            // No returned row leaves the result as an empty string.
            if (dsClFrom.Tables[0].Rows.Count > 0) so_ct_hddt = dsClFrom.Tables[0].Rows[0]["ma_hddt"].ToString().Trim();
            return so_ct_hddt;
        }

       

        /// <summary>
        /// Partners 2 and 6 map the status st to the trang_thai_dc passed to ColumnThaiSon: 2→1,
        /// 3→5, 4→3 and 9→1. Any other st, partner 1 and unknown partners return data unchanged.
        /// Partner 3 always goes through DataMinvoice, whatever st is.
        /// </summary>
        private static DataSet GetDataFromPartner(int Partner, int st, DataSet data)
        {
            switch (Partner)
            {
                case 1:
                    break;
                case 2:
                case 6: // Thai Son
                    switch (st)
                    {
                        case 2:
                            data = ColumnThaiSon(data, 1);
                            break;
                        case 3:
                            data = ColumnThaiSon(data, 5);
                            break;
                        case 4:
                            data = ColumnThaiSon(data, 3);
                            break;
                        case 9:
                            data = ColumnThaiSon(data, 1);
                            break;
                    }
                    break;
                case 3: // Minvoice
                    data = DataMinvoice(data);
                    break;
               
                default:
                    break;
            }
            return data;
        }
        /// <summary>
        /// Fills row 0 of "Master" and every row of "detail". Each missing column is added first
        /// and then set, so the method works on DataSets that have or lack those columns. The
        /// values come from lookups, options, the registration table and trang_thai_dc.
        /// </summary>
        private static DataSet ColumnThaiSon(DataSet dsData, int trang_thai_dc)
        {
            DataTable daReg = SysObj.GetRegInfo();
            if (dsData.Tables.Contains("Master"))
            {
                if (dsData.Tables["Master"].Columns.Contains("loai_kh"))
                {
                    // A customer type of "0" blanks both ma_kh and ten_kh.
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
                // Both lookups use the template in mau_hddt and give an empty string when
                // dmmauhd/dmloaihdthue have no match.
                dsData.Tables["Master"].Rows[0]["ma_loai_hd"] = GetMaLoaiHD(dsData.Tables["Master"].Rows[0]["mau_hddt"].ToString());

                if (!dsData.Tables["Master"].Columns.Contains("ten_loai_hd"))
                {
                    dsData.Tables["Master"].Columns.Add("ten_loai_hd");
                }
                dsData.Tables["Master"].Rows[0]["ten_loai_hd"] = GetTenLoaiHD(dsData.Tables["Master"].Rows[0]["mau_hddt"].ToString());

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
                // ngay_xuat is derived from ngay_lct, so ngay_lct must exist and be parseable, or
                // this line throws.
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
                // Row 1 of the registration table feeds ten_cty here, and row 4 feeds dia_chi_cty
                // below. A null table leaves both blank.
                dsData.Tables["Master"].Rows[0]["ten_cty"] = daReg != null ? daReg.Rows[1]["content"].ToString() : string.Empty;

                if (!dsData.Tables["Master"].Columns.Contains("dia_chi_cty"))
                {
                    dsData.Tables["Master"].Columns.Add("dia_chi_cty");
                }
                dsData.Tables["Master"].Rows[0]["dia_chi_cty"] = daReg != null ? daReg.Rows[4]["content"].ToString() : string.Empty;
                //New added column

                if (!dsData.Tables["Master"].Columns.Contains("tam_ung"))
                {
                    dsData.Tables["Master"].Columns.Add("tam_ung", typeof(decimal));
                }
                dsData.Tables["Master"].Rows[0]["tam_ung"] = 0;

                if (!dsData.Tables["Master"].Columns.Contains("trang_thai_dc"))
                {
                    dsData.Tables["Master"].Columns.Add("trang_thai_dc", typeof(int));
                }
                // Carries the status value chosen in GetDataFromPartner.
                dsData.Tables["Master"].Rows[0]["trang_thai_dc"] = trang_thai_dc;

                if (!dsData.Tables["Master"].Columns.Contains("user_name"))
                {
                    dsData.Tables["Master"].Columns.Add("user_name");
                }
                dsData.Tables["Master"].Rows[0]["user_name"] = SysObj.UserInfo.Rows[0]["user_name"];

                // A blank ma_tt falls back to option M_HTTT.
                if (string.IsNullOrEmpty(dsData.Tables["Master"].Rows[0]["ma_tt"].ToString().Trim()))
                    dsData.Tables["Master"].Rows[0]["ma_tt"] = SysObj.GetOption("M_HTTT").ToString().Trim();

                // These three columns are only ensured to exist; nothing here fills them.
                if (!dsData.Tables["Master"].Columns.Contains("so_ct_hddt00")) dsData.Tables["Master"].Columns.Add("so_ct_hddt00");
                if (!dsData.Tables["Master"].Columns.Contains("mau_hddt00")) dsData.Tables["Master"].Columns.Add("mau_hddt00");
                if (!dsData.Tables["Master"].Columns.Contains("so_seri_hddt00")) dsData.Tables["Master"].Columns.Add("so_seri_hddt00");

                // sign is set only when the column is newly added. It is 0 when option
                // M_IMPORT_HDDT is "1" and 1 otherwise. An existing sign column keeps its value,
                // and sent_mail below follows the same rule.
                if (!dsData.Tables["Master"].Columns.Contains("sign"))
                {
                    dsData.Tables["Master"].Columns.Add("sign",typeof(int));
                    bool import_hddt = SysObj.GetOption("M_IMPORT_HDDT").ToString().Trim().Equals("1") ? true : false;
                    if (!import_hddt)
                        dsData.Tables["Master"].Rows[0]["sign"] = 1;
                    else
                        dsData.Tables["Master"].Rows[0]["sign"] = 0;
                }
                if (!dsData.Tables["Master"].Columns.Contains("sent_mail"))
                {
                    dsData.Tables["Master"].Columns.Add("sent_mail", typeof(int));
                    dsData.Tables["Master"].Rows[0]["sent_mail"] = 1;
                }
               
                // Reads the shared EInfo.Partner rather than the caller's partner number, so a
                // partner-6 call does not reach this block. The decimal casts require t_tt, t_thue
                // and t_tien to be decimal-typed. For example, 1100000 becomes -1100000.
                if (EInfo.Partner == 2)
                    if (VoucherCode.Equals("HD3") || VoucherCode.Equals("PNF") || VoucherCode.Equals("HD4") || VoucherCode.Equals("HD5"))
                    {
                        dsData.Tables["Master"].Rows[0]["t_tt"] = -((decimal)dsData.Tables["Master"].Rows[0]["t_tt"]);
                        dsData.Tables["Master"].Rows[0]["t_thue"] = -((decimal)dsData.Tables["Master"].Rows[0]["t_thue"]);
                        dsData.Tables["Master"].Rows[0]["t_tien"] = -((decimal)dsData.Tables["Master"].Rows[0]["t_tien"]);
                    }
            }

            if (dsData.Tables.Contains("detail"))
            {

                if (!dsData.Tables["detail"].Columns.Contains("stt"))
                    dsData.Tables["detail"].Columns.Add("stt", typeof(int));

                if (!dsData.Tables["detail"].Columns.Contains("thue_suat"))
                    dsData.Tables["detail"].Columns.Add("thue_suat", typeof(decimal));

                if (!dsData.Tables["detail"].Columns.Contains("t_thue"))
                    dsData.Tables["detail"].Columns.Add("t_thue", typeof(decimal));

                int detailRowCount = dsData.Tables["detail"].Rows.Count;
                // The header tax rate is read from Master whenever detail exists, so Master and
                // its thue_suat must be present. A blank rate makes decimal.Parse throw.
                decimal ThueSuat = decimal.Parse(dsData.Tables["Master"].Rows[0]["thue_suat"].ToString());

                // The presence of a loai_dc column alone marks the detail lines, and each of them
                // gets loai_dc = -1.
                bool hd_dc = false;
                if (dsData.Tables["detail"].Columns.Contains("loai_dc"))
                    hd_dc = true;

                for (int i = 0; i < detailRowCount; i++)
                {
                    // Lines are numbered from 1 in table order.
                    dsData.Tables["detail"].Rows[i]["stt"] = i + 1;
                    // When IsNhieuts(VoucherCode) is true, each line keeps its own thue_suati
                    // rate. Otherwise every line gets the single header rate.
                    if (IsNhieuts(VoucherCode))
                        dsData.Tables["detail"].Rows[i]["thue_suat"] = dsData.Tables["detail"].Rows[i]["thue_suati"];
                    else
                        dsData.Tables["detail"].Rows[i]["thue_suat"] = ThueSuat;
                    dsData.Tables["detail"].Rows[i]["t_thue"] = dsData.Tables["detail"].Rows[i]["thue"];

                    if (hd_dc)
                        dsData.Tables["detail"].Rows[i]["loai_dc"] = -1;
                }
            }
            return dsData;
        }

        /// <summary>
        /// Returns the label for status codes 2, 3, 4, 9 and 20. When strLan trims to "V" the first
        /// text is chosen, otherwise the English word. Any other code returns an empty string.
        /// </summary>
        public static string getMesStatusHDDT(int st)
        {
            string strStatus = "";
            switch (st)
            {
                case 2:
                    strStatus = strLan.Trim().Equals("V") ? "phát hành" : "released";
                    break;
                case 3:
                    strStatus = strLan.Trim().Equals("V") ? "điều chỉnh" : "adjusted";
                    break;

                case 4:
                    strStatus = strLan.Trim().Equals("V") ? "thay thế" : "replace";
                    break;

                case 9:
                    strStatus = strLan.Trim().Equals("V") ? "hủy" : "cancel";
                    break;
                case 20:
                    strStatus = strLan.Trim().Equals("V") ? "xem trước mẫu in" : "preview";
                    break;
            }
            return strStatus;
            
        }
        #region
        public static string GetMaLoaiHD(string loai_hd_thue)
        {
            string ma_loai_hd = string.Empty;
            string str = "SELECT ma_loai_hd_thue FROM dmloaihdthue WHERE loai_hd_thue = (SELECT loai_hd_thue FROM dmmauhd where mau_hd = @mau_hd)";
            SqlCommand command = new SqlCommand(str);
            command.Parameters.Add("@mau_hd", SqlDbType.NVarChar).Value = loai_hd_thue ?? string.Empty;
            DataSet ds = Sql.ExcuteReader(command);
            if (ds.Tables[0].Rows.Count > 0)
                ma_loai_hd = ds.Tables[0].Rows[0]["ma_loai_hd_thue"].ToString().Trim();
            return ma_loai_hd;
        }

        /// <summary>
        /// Reads loai_hd_thue straight from dmqs by exact ma_qs. Unlike GetQs, this does not use
        /// LIKE.
        /// </summary>
        public static string GetMaLoaiHDSInvoice(string ma_qs)
        {
            string ma_loai_hd = string.Empty;
            string str = "SELECT loai_hd_thue FROM dmqs WHERE ma_qs  = @ma_qs";
            SqlCommand command = new SqlCommand(str);
            command.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = ma_qs ?? string.Empty;
            DataSet ds = Sql.ExcuteReader(command);
            if (ds.Tables[0].Rows.Count > 0)
                ma_loai_hd = ds.Tables[0].Rows[0]["loai_hd_thue"].ToString().Trim();
            return ma_loai_hd;
        }

        /// <summary>
        /// Same lookup as GetMaLoaiHD, but it returns the type name.
        /// </summary>
        public static string GetTenLoaiHD(string loai_hd_thue)
        {
            string ten_loai_hd = string.Empty;
            string str = "SELECT ten_loai_hd_thue FROM dmloaihdthue WHERE loai_hd_thue = (SELECT loai_hd_thue FROM dmmauhd where mau_hd = @mau_hd)";
            SqlCommand command = new SqlCommand(str);
            command.Parameters.Add("@mau_hd", SqlDbType.NVarChar).Value = loai_hd_thue ?? string.Empty;
            DataSet ds = Sql.ExcuteReader(command);
            if (ds.Tables[0].Rows.Count > 0)
                ten_loai_hd = ds.Tables[0].Rows[0]["ten_loai_hd_thue"].ToString().Trim();
            return ten_loai_hd;
        }

        /// <summary>
        /// Writes tinh_trang_hddt and status, stamps date as yyyymmdd (style 112) and time as
        /// hh:mi:ss (style 108), and records M_USER_ID on table phName for one stt_rec. A null
        /// stt_rec becomes an empty string.
        /// </summary>
        private static void updateCho(string _stt_rec, string phName, int tinh_trang, int status)
        {
            cmd = new SqlCommand(string.Format("UPDATE  {0} SET tinh_trang_hddt = {1},[status] = {2},[date] = CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]={3} WHERE stt_rec = @stt_rec", phName, tinh_trang, status, M_USER_ID));
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = _stt_rec ?? string.Empty;
            Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Runs one update per row. The target table comes from each row's m_phdbf column.
        /// </summary>
        private static void updateCho2(DataTable daFastSource, int tinh_trang, int status)
        {
            foreach (DataRow row in daFastSource.Rows)
            {               
                cmd = new SqlCommand(string.Format("UPDATE  {0} SET tinh_trang_hddt = {1},[status] = {2},[date] = CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]={3} WHERE stt_rec = @stt_rec", row["m_phdbf"].ToString().Trim(), tinh_trang, status, M_USER_ID));
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = row["stt_rec"].ToString().Trim();
                Sql.ExcuteNonQuery(cmd);
            }                

        }

        /// <summary>
        /// A value of -1 tells the overload to take each entry's own tinh_trang value.
        /// </summary>
        private static void updateCho3(List<object[]> tt0info)
        {
            updateCho3(tt0info, -1);
        }

        /// <summary>
        /// Each entry is {stt_rec, table name, tinh_trang_hddt, status}. With -1, entry [2] is
        /// converted per entry. Any other value applies to all entries; for example, 3 sets every
        /// row to 3.
        /// </summary>
        private static void updateCho3(List<object[]> tt0info, int tinh_trang__hddt_dc)
        {
            int my_tinh_trang__hddt_dc = tinh_trang__hddt_dc;

            foreach (object[] pair in tt0info)
            {
                if (tinh_trang__hddt_dc == -1)
                    my_tinh_trang__hddt_dc = JalroTra.Sys.Data.ToInt(pair[2]);

                cmd = new SqlCommand(string.Format("UPDATE  {0} SET tinh_trang_hddt = {1},[status] = {2},[date] = CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]={3} WHERE stt_rec = @stt_rec", pair[1].ToString().Trim(), my_tinh_trang__hddt_dc, pair[3], M_USER_ID));
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = pair[0].ToString().Trim();
                Sql.ExcuteNonQuery(cmd);
            }
        }
        #region Insert XML infomation
        /// <summary>
        /// Logs the XML with its hash and voucher identifiers. Any exception, such as an ngay_ct
        /// that cannot be parsed or a user_id above 32767 (which overflows Convert.ToInt16), is
        /// caught, and the method then returns without inserting.
        /// </summary>
        private static void UpdateXML(string stt_rec, string xml, string hash_code, string ma_ct, string ma_qs, string so_ct, string ngay_ct, string so_ct0)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                BinaryWriter w = new BinaryWriter(ms);
                // BinaryWriter.Write(string) stores a 7-bit-encoded length prefix before the UTF-8
                // bytes. For example, a 100-byte XML is stored as 101 bytes, with the prefix
                // taking one byte. Readers therefore need BinaryReader.ReadString or must skip the
                // prefix.
                w.Write(xml);

                SqlCommand cmd = new SqlCommand("INSERT INTO invdatalogs (stt_rec, inv_data, hash_code, ma_ct, ma_qs, so_ct, ngay_ct, so_ct0, user_id, host_name) VALUES(@stt_rec, @Xml, @hash_code, @ma_ct, @ma_qs, @so_ct, @ngay_ct, @so_ct0, @user_id, @host_name)");
                cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec;
                cmd.Parameters.Add("@Xml", SqlDbType.Image).Value = ms.ToArray();
                cmd.Parameters.Add("@hash_code", SqlDbType.NVarChar).Value = hash_code;
                cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct;
                cmd.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = ma_qs;
                cmd.Parameters.Add("@so_ct", SqlDbType.NVarChar).Value = so_ct;
                // Only the date part of ngay_ct is kept.
                cmd.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = DateTime.Parse(ngay_ct).Date;
                cmd.Parameters.Add("@so_ct0", SqlDbType.NVarChar).Value = so_ct0;
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                cmd.Parameters.Add("@host_name", SqlDbType.NVarChar).Value = System.Environment.MachineName;
                Sql.ExcuteNonQuery(cmd);

                w.Close();
                ms.Close();
            }
            catch (Exception ex)
            {
                
            }
        }
        #endregion
        #region
        public static void UpdateDmDataLogs(string stt_rec, string hash_code)
        {
            SqlCommand cmd = new SqlCommand("INSERT INTO dminvdatalogs (stt_rec, hash_code) VALUES(@stt_rec, @hash_code)");
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec;
            cmd.Parameters.Add("@hash_code", SqlDbType.NVarChar).Value = hash_code;
            Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Returns the SHA-256 of the UTF-8 bytes as 64 lowercase hex characters, two per byte. For
        /// example, byte 0x0A gives "0a". Null input throws.
        /// </summary>
        public static string GetHashFromString(string input)
        {
            string hash = string.Empty;
            using (var sha256Hash = System.Security.Cryptography.SHA256.Create())
            {
                // Convert the input string to a byte array and compute the hash.
                byte[] data = sha256Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));

                // Create a new Stringbuilder to collect the bytes
                // and create a string.
                StringBuilder sBuilder = new StringBuilder();

                // Loop through each byte of the hashed data 
                // and format each one as a hexadecimal string.
                for (int i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString("x2"));
                }
                hash = sBuilder.ToString();
            }

            return hash;
        }
        #endregion
        private static void Post(int ispostck, string ma_ct, string _stt_rec)
        {
            SqlCommand cmd = null;
            string procedureName = string.Empty;
            //Get Command Browse
            Command_strbrw = LorlaNor.SysFunc.GetStringBrowse(SysObj, ma_ct, Menu_Id, strLan);
            if (Command_strbrw != null)
                procedureName = Command_strbrw["sp_post"].ToString();
            if (procedureName != string.Empty)
            {
                cmd = new SqlCommand("exec [dbo].[" + procedureName + "] @stt_rec");
                if (isCancelEInvoice)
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
        /// Returns every row of dmPostHDDT. Post2 expects its ma_ct, table_name and column_name
        /// columns in daDmPostHDDT.
        /// </summary>
        public static DataTable GetDmPostHDDT()
        {
            SqlCommand cmd = new SqlCommand("SELECT * FROM dmPostHDDT");
            return Sql.ExcuteReader(cmd).Tables[0];
        }

        /// <summary>
        /// Copies the daDmPostHDDT rows whose ma_ct equals ma_ct exactly into a clone. For each
        /// row, it writes so_ct_hddt into every ';'-separated column of table_name for _stt_rec.
        /// For example, column_name "a;b" gives two UPDATE statements. When no row matches, nothing
        /// is updated.
        /// </summary>
        public static void Post2(string so_ct_hddt, string ma_ct, string _stt_rec)
        {
            DataTable dadest = daDmPostHDDT.Clone();
            daDmPostHDDT
                .AsEnumerable()
                .Where(r => r.Field<string>("ma_ct") == ma_ct)
                .CopyToDataTable(dadest, LoadOption.PreserveChanges);
            SqlCommand cmd;
            string[] column_names;
            foreach (DataRow row in dadest.Rows)
            {
                column_names = row["column_name"].ToString().Split(';');
                foreach (string column in column_names)
                {
                    cmd = new SqlCommand(string.Format("UPDATE {0} SET {1} = @so_ct_hddt WHERE stt_rec = @stt_rec", row["table_name"].ToString().Trim(), column.ToString().Trim()));
                    cmd.Parameters.Add("@so_ct_hddt", SqlDbType.NVarChar).Value = so_ct_hddt ?? string.Empty;
                    cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = _stt_rec;
                    Sql.ExcuteNonQuery(cmd);
                }
            }
        }

        public static int CheckQS(string ma_qs, string ngay_ct, int user_id)
        {
            SqlCommand cmd = new SqlCommand();

            cmd.CommandText  = "if not exists (select 1 from dmqs where ngay_qs1 <= @ngay_ct and ma_qs like @ma_qs )";
            cmd.CommandText += "\tselect 1";
            cmd.CommandText += "\nelse";
            cmd.CommandText += "\tif not exists (select 1 from dmqs where ma_qs in (select ma_qs from dmuserqs where [user_id] = " + user_id + ") and ma_qs like @ma_qs )";
            cmd.CommandText += "\t\tselect 2";
            cmd.CommandText += "\telse";
            cmd.CommandText += "\t    if not exists (select 1 from dmqs where ngay_ct <= @ngay_ct and ma_qs like @ma_qs )";
            cmd.CommandText += "\t\t    select 3";
            cmd.CommandText += "\t    else";
            cmd.CommandText += "\t\t    select 0";
            cmd.Parameters.Add("@ngay_ct", SqlDbType.NVarChar).Value = ngay_ct ?? string.Empty;
            cmd.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = ma_qs;

            return Convert.ToInt32(Sql.ExcuteScalar(cmd));
        }

        /// <summary>
        /// The insert gives no column list, so the two values fill dmdeletevoucher's first two
        /// columns in table order.
        /// </summary>
        public static void InsertDelVoucher(string stt_rec, string isdeletevoucher)
        {
            SqlCommand cmd = new SqlCommand("INSERT INTO dmdeletevoucher VALUES(@stt_rec, @isdelete_voucher)");
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec;
            cmd.Parameters.Add("@isdelete_voucher", SqlDbType.Char).Value = isdeletevoucher;
            Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// True when the series row found by GetQs has a non-blank mau_hd. It is false when no row
        /// is found, and it is forced to false when the row has a from_dmqs column equal to "1".
        /// </summary>
        private static bool CheckND51(string ma_qs)
        {
            bool check = false;
            DataRow dr = GetQs(ma_qs);
            if (dr != null && !string.IsNullOrEmpty(dr["mau_hd"].ToString().Trim()))
                    check = true;
                else
                    check = false;

            if (dr != null && dr.Table.Columns.Contains("from_dmqs"))
                if (dr["from_dmqs"].ToString().Trim().Equals("1"))
                    check = false;

            return check;
        }
        /// <summary>
        /// Returns the first row matched by LIKE, joined with its template, or null when nothing
        /// matches. With no ORDER BY, which of several matches comes first is up to the server.
        /// </summary>
        private static DataRow GetQs(string ma_qs)
        {
            string str = "SELECT * FROM dmqs a LEFT JOIN dmmauhd b ON a.mau_hd = b.mau_hd WHERE ma_qs LIKE @ma_qs;";
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = str;
            cmd.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = ma_qs ?? string.Empty;
            DataTable dt = Sql.ExcuteReader(cmd).Tables[0];
            return dt.Rows.Count == 0 ? null : dt.Rows[0];
        }
        #endregion

        /// <summary>
        /// Empty arguments return at once. A non-null scalar from hddt_EnableCancel also returns at
        /// once, with nothing changed. Otherwise tinh_trang_hddt is set to "2" (LTRIM(STR(2))), the
        /// date, time and user are stamped on table ph, and Post is called, which follows the
        /// shared isCancelEInvoice mode.
        /// </summary>
        private static void Update_hdb(string stt_rec, string ma_ct, string ph)
        {
            if (stt_rec == "" || ma_ct == "" || ph == "") return;

            SqlCommand cmd = new SqlCommand("EXEC hddt_EnableCancel @Stt_rec");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            object obj = Sql.ExcuteScalar(cmd);
            if (obj != null && obj != DBNull.Value)
                return;

            string tinh_trang_hddt = "2";
            //Update the other database value
            cmd = new SqlCommand("UPDATE  " + ph + " set tinh_trang_hddt = LTRIM(STR(" + tinh_trang_hddt + "))"
                + ",[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108)"
                + ",[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = stt_rec ?? string.Empty;
            Sql.ExcuteNonQuery(cmd);
            Post(0, ma_ct, stt_rec);
        }
        #region Lien ket email
        /// <summary>
        /// bool.Parse accepts only "True"/"False" in any case, around the trim. Other text throws
        /// FormatException. True sends 1 and false sends 0 to Update_RecieveMail.
        /// </summary>
        public static void update_recieve_mail(string ma_ct, string stt_rec, string value)
        {
            int gt_cap_nhat = 0;
            if (bool.Parse(value.Trim()))
                gt_cap_nhat = 1;

            string sql = "EXEC Update_RecieveMail @ma_ct, @stt_rec, " + gt_cap_nhat.ToString().Trim();
            SqlCommand sqlCommand = new SqlCommand(sql);
            sqlCommand.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct ?? string.Empty;
            sqlCommand.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec.Trim();
            Sql.ExcuteNonQuery(sqlCommand);                   
        }

        /// <summary>
        /// Applies the same conversion and procedure call to each row, reading ma_ct, stt_rec and
        /// isrecieve_mail_hddt from that row.
        /// </summary>
        public static void update_recieve_mail2(DataTable daSourcee)
        {
            for (int i = 0; i < daSourcee.Rows.Count; i++)
            {
                string ma_ct = daSourcee.Rows[i]["ma_ct"].ToString();
                string stt_rec = daSourcee.Rows[i]["stt_rec"].ToString();
                string isrecieve_mail_hddt = daSourcee.Rows[i]["isrecieve_mail_hddt"].ToString();

                int gt_cap_nhat = 0;
                if (bool.Parse(isrecieve_mail_hddt.Trim()))
                    gt_cap_nhat = 1;

                string sql = "EXEC Update_RecieveMail @ma_ct, @stt_rec, " + gt_cap_nhat.ToString().Trim();
                SqlCommand sqlCommand = new SqlCommand(sql);
                sqlCommand.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct;
                sqlCommand.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec.Trim();
                Sql.ExcuteNonQuery(sqlCommand);
            }
        }
        /// <summary>
        /// Joins the trimmed so_ct of rows whose isrecieve_mail_hddt parses as true. For example,
        /// rows A true, B false and C true give "A,C". An empty table or no true rows gives an
        /// empty string.
        /// </summary>
        public static string getInv_UnRecMail(DataTable dt)
        {
            string result = string.Empty;
            foreach (DataRow row in dt.Rows)
            {
                if (bool.Parse(row["isrecieve_mail_hddt"].ToString().Trim()))
                    result += "," + row["so_ct"].ToString().Trim();
            }
            // Every appended number starts with a comma, so only the leading one is removed.
            if (result.IndexOf(",") == 0)
                result = result.Substring(1, result.Length - 1);
            return result;
        }
        public static bool checkVoucher_Changes(string ma_ct, string stt_rec, string _date, string _time)
        {
            // Keeps the first ten characters, parses them with the current culture and rewrites
            // them as yyyy/MM/dd. Input shorter than ten characters throws.
            _date = DateTime.Parse(_date.Substring(0, 10)).ToString("yyyy/MM/dd");

            bool mCheck = false;
            SqlCommand sqlCommand = new SqlCommand("EXEC CheckVoucher_Changes @ma_ct, @stt_rec, @date, @time");
            sqlCommand.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct.Trim();
            sqlCommand.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec.Trim();
            sqlCommand.Parameters.Add("@date", SqlDbType.NVarChar).Value = _date.Trim();
            sqlCommand.Parameters.Add("@time", SqlDbType.NVarChar).Value = _time.Trim();
            // The result must be a boxed int. A null or non-int scalar throws. Any value other
            // than 1 yields true.
            if ((int)Sql.ExcuteScalar(sqlCommand) != 1)
                mCheck = true;
            return mCheck;
        }
        #endregion
        /// <summary>
        /// Calls UpdateInvReleased with each row's trimmed ma_ct and stt_rec and the value 0.
        /// </summary>
        public static void Unlock_Released(DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
                UpdateInvReleased(row["ma_ct"].ToString().Trim(), row["stt_rec"].ToString().Trim(), 0);
        }       
    }
}
