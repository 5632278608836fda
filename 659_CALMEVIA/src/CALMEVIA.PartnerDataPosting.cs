/*
 * Prepares invoice DataSets for sending and records what was sent. Header rows sit in table 0 and
 * detail lines in table 1, joined where the line's key equals the header's stt_rec. PrepareDataTax
 * fills ma_ct from dsSource0, splits header amounts into rate buckets and reconciles line values
 * with the header total. PrepareDataMInvoice2 and GetDataFromPartner reshape the result for the
 * active EInfo.Partner. The remaining methods write status, XML and hash logs through SysObj, and
 * run posting procedures named in dmct, browse settings or the table cached in daDmPostHDDT, which
 * must be loaded, for example from GetDmPostHDDT, before Post2 runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Windows.Controls;
using JalroTra;
using LorlaNor;
using System.Xml;
using System.Security.Cryptography;
using System.Data.SqlTypes;
using FA11Einvoice;

namespace CALMEVIA
{
    public partial class CALMEVIA : StartupBase
    {
        /// <summary>
        /// Changes the DataSet it is given in place and returns that same instance. A header's
        /// values flow down to its lines, or its lines' values flow up to it, depending on whether
        /// IsNhieuts accepts the header's ma_ct.
        /// </summary>
        public static DataSet PrepareDataTax(DataSet ds)
        {
            // Only the first table of dsSource0 is read, as a lookup from stt_rec to ma_ct. ma_ct
            // is removed again before returning, even if the input already had the column.
            DataSet ds0 = dsSource0;

            DataColumn dc;
            if (!ds.Tables[0].Columns.Contains("ma_ct"))
            {
                dc = new DataColumn("ma_ct", typeof(String));
                ds.Tables[0].Columns.Add(dc);
            }

            // Stops at the first stt_rec match. A header with no match keeps the value the column
            // had, which is DBNull for a freshly added column, so IsNhieuts later receives an
            // empty string.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                for (int j = 0; j < ds0.Tables[0].Rows.Count; j++)
                {
                    if (ds.Tables[0].Rows[i]["stt_rec"].ToString().Trim().Equals(ds0.Tables[0].Rows[j]["stt_rec"].ToString().Trim()))
                    {
                        ds.Tables[0].Rows[i]["ma_ct"] = ds0.Tables[0].Rows[j]["ma_ct"];
                        break;
                    }
                }
            }
            ds.AcceptChanges();


            // Each bucket column is created with default 0, so buckets not assigned below read as
            // 0 rather than DBNull.
            if (!ds.Tables[0].Columns.Contains("t_thuefree"))
            {
                dc = new DataColumn("t_thuefree", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }

            if (!ds.Tables[0].Columns.Contains("t_thue0"))
            {
                dc = new DataColumn("t_thue0", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            if (!ds.Tables[0].Columns.Contains("t_thue5"))
            {
                dc = new DataColumn("t_thue5", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            if (!ds.Tables[0].Columns.Contains("t_thue10"))
            {
                dc = new DataColumn("t_thue10", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }

            // Captured before the column is added on the next line, so it records whether the
            // lines came with their own thue_suati values. The multi-rate branch uses it to tell
            // real line rates from the defaulted zeros.
            bool hasThueSuati = ds.Tables[1].Columns.Contains("thue_suati");
            if (!ds.Tables[1].Columns.Contains("thue_suati"))
            {
                dc = new DataColumn("thue_suati", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[1].Columns.Add(dc);
            }


            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                string ma_ct = ds.Tables[0].Rows[i]["ma_ct"].ToString().Trim();
                string stt_rec = ds.Tables[0].Rows[i]["stt_rec"].ToString().Trim();
                // Single-rate path: the header's thue_suat is copied to every line, each line's
                // thue is recomputed from it, and the lines are then adjusted so they sum to the
                // header t_thue.
                if (!IsNhieuts(ma_ct))
                {
                    // decimal.Parse throws on an empty or non-numeric header rate. Rates 0, 5 and
                    // 10 choose their own bucket, and any other value, such as -1, falls into
                    // t_thuefree. The whole header t_thue goes into one bucket.
                    decimal thue_suat = decimal.Parse(ds.Tables[0].Rows[i]["thue_suat"].ToString().Trim());
                    if (thue_suat == 0)
                        ds.Tables[0].Rows[i]["t_thue0"] = ds.Tables[0].Rows[i]["t_thue"];
                    else if (thue_suat == 5)
                        ds.Tables[0].Rows[i]["t_thue5"] = ds.Tables[0].Rows[i]["t_thue"];
                    else if (thue_suat == 10)
                        ds.Tables[0].Rows[i]["t_thue10"] = ds.Tables[0].Rows[i]["t_thue"];
                    else
                        ds.Tables[0].Rows[i]["t_thuefree"] = ds.Tables[0].Rows[i]["t_thue"];

                    for (int j = 0; j < ds.Tables[1].Rows.Count; j++)
                    {
                        if (!stt_rec.Equals(ds.Tables[1].Rows[j]["key"].ToString().Trim()))
                            continue;

                        // Always true at this point, because the column was added above if it was
                        // missing.
                        if (ds.Tables[1].Columns.Contains("thue_suati"))
                            ds.Tables[1].Rows[j]["thue_suati"] = thue_suat;

                        if (ds.Tables[1].Columns.Contains("thue"))
                        {
                            decimal tien = 0, ck = 0, thue = 0;
                            int round = 0;
                            // M_ROUND is read and parsed again for every line. int.Parse throws if
                            // the option is not an integer.
                            round = int.Parse(SysObj.GetSysVar("M_ROUND").ToString().Trim());

                            if (ds.Tables[1].Columns.Contains("tien"))
                                decimal.TryParse(ds.Tables[1].Rows[j]["tien"].ToString(), out tien);

                            if (ds.Tables[1].Columns.Contains("ck"))
                                decimal.TryParse(ds.Tables[1].Rows[j]["ck"].ToString(), out ck);

                            // Example: tien 1,000,000, ck 100,000 and rate 10 give 900,000 × 0.1 =
                            // 90,000, rounded to M_ROUND places. Missing or unparsable tien or ck
                            // count as 0.
                            thue = SysFunc.Round((tien - ck) * (thue_suat / 100), round);
                            // Rates -1 and -2 would otherwise give a negative value from the
                            // formula, so they are forced to 0.
                            if (thue_suat == -1 || thue_suat == -2)
                                thue = 0;

                            // When EInfo.Partner is 5, a line with a nonzero km_ck gets both its
                            // thue and its thue_suati set to 0.
                            if (EInfo.Partner == 5)
                                if (ds.Tables[1].Columns.Contains("km_ck"))
                                {
                                    decimal km_ck = 0;
                                    decimal.TryParse(ds.Tables[1].Rows[j]["km_ck"].ToString().Trim(), out km_ck);
                                    if (km_ck != 0)
                                    {
                                        thue = 0;
                                        ds.Tables[1].Rows[j]["thue_suati"] = 0;
                                    }
                                }

                            ds.Tables[1].Rows[j]["thue"] = thue;

                        }

                    }

                    ds.Tables[1].AcceptChanges();

                    // Rounding each line separately can make the lines miss the header total. This
                    // block moves the difference onto the last line of the header. Example: header
                    // t_thue 100 with three lines of 33.33 each sum to 99.99, so the last line
                    // becomes 33.34.
                    if (EInfo.Partner != 5)
                    {
                        // Clone copies only the schema, so dt_tmp holds just this header's lines
                        // and changes to it do not reach Tables[1] until they are copied back
                        // below.
                        DataTable dt_tmp = ds.Tables[1].Clone();

                        ds.Tables[1].AsEnumerable()
                        .Where(p => stt_rec.Equals(p["key"].ToString().Trim()))
                        .CopyToDataTable(dt_tmp, LoadOption.PreserveChanges);

                        decimal tong_thue = decimal.Parse(ds.Tables[0].Rows[i]["t_thue"].ToString().Trim());
                        decimal tong_thue_detail = 0;
                        for (int j = 0; j < dt_tmp.Rows.Count; j++)
                        {
                            decimal thue = 0;
                            decimal.TryParse(dt_tmp.Rows[j]["thue"].ToString(), out thue);
                            tong_thue_detail += thue;
                        }

                        if (tong_thue != tong_thue_detail)
                        {
                            decimal thue = 0;
                            decimal.TryParse(dt_tmp.Rows[dt_tmp.Rows.Count - 1]["thue"].ToString(), out thue);
                            dt_tmp.Rows[dt_tmp.Rows.Count - 1]["thue"] = thue + (tong_thue - tong_thue_detail);
                        }
                        dt_tmp.AcceptChanges();


                        // Copies values back by position. The k-th line in Tables[1] with this key
                        // receives the k-th row of dt_tmp. This matches up because Where keeps the
                        // original row order.
                        int k = 0;
                        for (int j = 0; j < ds.Tables[1].Rows.Count && k < dt_tmp.Rows.Count; j++)
                        {
                            if (stt_rec.Equals(ds.Tables[1].Rows[j]["key"].ToString().Trim()))
                                ds.Tables[1].Rows[j]["thue"] = dt_tmp.Rows[k++]["thue"];
                        }
                    }
                }
                else
                {
                    // Multi-rate path: the lines keep their own rates, and the header is rebuilt
                    // from them.
                    decimal thue_suat = decimal.Parse(ds.Tables[0].Rows[i]["thue_suat"].ToString().Trim());

                    DataTable dt_cthd = ds.Tables[1].Clone();

                    ds.Tables[1].AsEnumerable()
                    .Where(p => stt_rec.Equals(p["key"].ToString().Trim()))
                    .CopyToDataTable(dt_cthd, LoadOption.PreserveChanges);

                    // This stays true only if the lines have no thue_suati of their own or every
                    // line's thue_suati equals the header rate. One mismatch switches to the
                    // per-rate split below.
                    bool _cothuesuat = true;
                    for (int j = 0; j < dt_cthd.Rows.Count; j++)
                    {
                        // When the lines arrived without thue_suati, no comparison is made and the
                        // single-rate branch is taken.
                        if (hasThueSuati && dt_cthd.Columns.Contains("thue_suati"))
                        {
                            decimal thue_suati = 0;
                            decimal.TryParse(dt_cthd.Rows[j]["thue_suati"].ToString().Trim(), out thue_suati);

                            if (thue_suat != thue_suati)
                            {
                                _cothuesuat = false;
                                break;
                            }
                        }
                    }

                    if (_cothuesuat)
                    {
                        ds.Tables[0].Rows[i]["thue_suat"] = thue_suat;

                        // Sum over decimal? skips nulls and gives 0 for no lines, so .Value does
                        // not fail here. Unlike the single-rate path, the header t_thue is
                        // replaced by the lines' total instead of the lines being fitted to the
                        // header.
                        decimal tong_thue = ds.Tables[1].AsEnumerable()
                            .Where(p => stt_rec.Equals(p["key"].ToString().Trim()))
                            .Select(p => p.Field<Nullable<decimal>>("thue")).Sum().Value;

                        ds.Tables[0].Rows[i]["t_thue"] = tong_thue;
                        if (thue_suat == 0)
                            ds.Tables[0].Rows[i]["t_thue0"] = tong_thue;
                        else if (thue_suat == 5)
                            ds.Tables[0].Rows[i]["t_thue5"] = tong_thue;
                        else if (thue_suat == 10)
                            ds.Tables[0].Rows[i]["t_thue10"] = tong_thue;
                        else
                            ds.Tables[0].Rows[i]["t_thuefree"] = tong_thue;

                    }
                    else
                    {
                        // The header t_thue is left unchanged here. Example: lines (rate 10, thue
                        // 50), (rate 5, thue 20) and (rate 7, thue 3) give t_thue10 50, t_thue5
                        // 20, t_thue0 0 and t_thuefree 3.
                        decimal t_thue0 = 0, t_thue5 = 0, t_thue10 = 0, t_thuefree = 0;
                        for (int j = 0; j < dt_cthd.Rows.Count; j++)
                        {
                            decimal thue_suati = 0;
                            // This branch is reached only when hasThueSuati was true, so these are
                            // the lines' own rates and not defaults.
                            decimal.TryParse(dt_cthd.Rows[j]["thue_suati"].ToString().Trim(), out thue_suati);

                            decimal thue = 0;
                            decimal.TryParse(dt_cthd.Rows[j]["thue"].ToString().Trim(), out thue);

                            if (thue_suati == 0)
                                t_thue0 += thue;
                            else if (thue_suati == 5)
                                t_thue5 += thue;
                            else if (thue_suati == 10)
                                t_thue10 += thue;
                            else
                                t_thuefree += thue;
                        }

                        ds.Tables[0].Rows[i]["t_thue0"] = t_thue0;
                        ds.Tables[0].Rows[i]["t_thue5"] = t_thue5;
                        ds.Tables[0].Rows[i]["t_thue10"] = t_thue10;
                        ds.Tables[0].Rows[i]["t_thuefree"] = t_thuefree;
                    }

                }
            }

            // The helper column is dropped so the output keeps its input shape plus the four
            // bucket columns and thue_suati.
            ds.Tables[0].Columns.Remove("ma_ct");

            ds.AcceptChanges();

            return ds;

        }

        /// <summary>
        /// In every table, every column whose name contains "ngay_" is rewritten; the two
        /// exact-name checks are already covered by that test. Nonempty values are parsed with
        /// DateTime.Parse under the current culture, so a value that does not parse throws. If a
        /// column is typed DateTime, the string is converted back on assignment, so the yyyy-MM-dd
        /// text only stays in string columns.
        /// </summary>
        public static DataSet PrepareDataMInvoice2(DataSet ds)
        {
            for (Int32 i = 0; i < ds.Tables.Count; i++)
            {
                for (Int32 j = 0; j < ds.Tables[i].Columns.Count; j++)
                {
                    String strColumnName = ds.Tables[i].Columns[j].ColumnName;
                    if (strColumnName.Equals("ngay_hd") || strColumnName.Equals("ngay_lct") || strColumnName.Contains("ngay_"))
                    {
                        for (Int32 k = 0; k < ds.Tables[i].Rows.Count; k++)
                        {
                            if (!string.IsNullOrEmpty(ds.Tables[i].Rows[k][j].ToString()))
                            {
                                String ngay = DateTime.Parse(ds.Tables[i].Rows[k][j].ToString()).ToString("yyyy-MM-dd");
                                ds.Tables[i].Rows[k][j] = ngay;
                            }
                        }
                    }
                }
            }


            ds.AcceptChanges();
            // Only detail lines are touched. A blank ma_vt becomes "-", a nonzero km_ck becomes
            // the flag "1", and zero or unparsable km_ck values are left as they are.
            for (Int32 k = 0; k < ds.Tables[1].Rows.Count; k++)
            {
                if (ds.Tables[1].Columns.Contains("ma_vt"))
                    if (string.IsNullOrEmpty(ds.Tables[1].Rows[k]["ma_vt"].ToString().Trim()))
                        ds.Tables[1].Rows[k]["ma_vt"] = "-";

                if (ds.Tables[1].Columns.Contains("km_ck"))
                {
                    decimal km_ck = 0;
                    decimal.TryParse(ds.Tables[1].Rows[k]["km_ck"].ToString().Trim(), out km_ck);

                    if (km_ck != 0)
                        ds.Tables[1].Rows[k]["km_ck"] = "1";
                }
            }
            ds.AcceptChanges();
            return ds;
        }

        /// <summary>
        /// StrExecute needs at least three ';'-separated parts: a DLL file name, resolved against
        /// the current working directory, a full type name and a public method name, e.g.
        /// "A.dll;N.T;M". The type must have a public parameterless constructor. The method is
        /// invoked on a new instance with the given parameters, and its return value is passed
        /// back.
        /// </summary>
        public static object CallModule(string StrExecute, object[] parameters)
        {

            string currentLocation = System.IO.Directory.GetCurrentDirectory();

            string[] strCommand = StrExecute.Split(';');
            // Adds a trailing backslash only when the directory path lacks one, so the file name
            // can be appended directly.
            currentLocation += currentLocation.Substring(currentLocation.Length - 1, 1) == "\\" ? "" : "\\";
            System.Reflection.Assembly DLL = System.Reflection.Assembly.LoadFile(currentLocation + strCommand[0]);
            Type type = DLL.GetType(strCommand[1]);
            MethodInfo theMethod = type.GetMethod(strCommand[2]);
            object classInstance = Activator.CreateInstance(type);
            return theMethod.Invoke(classInstance, parameters);
        }

        /// <summary>
        /// Picks the reshaping step for the given partner code. For the two cases that share the
        /// column-filling method below, st is mapped to a trang_thai_dc code: INS and Reject give
        /// 1, UPD gives 5 and DEL gives 3. Any other st, the first enum case and unknown partners
        /// return data unchanged.
        /// </summary>
        private static DataSet GetDataFromPartner(int Partner, int st, DataSet data)
        {
            switch (Partner)
            {
                case (int)EInfo.eNhaCungCap.MISA:
                    break;

                case (int)EInfo.eNhaCungCap.THAISON:
                case (int)EInfo.eNhaCungCap.SAIGONTECHNOLOGY:
                    switch (st)
                    {
                        case (int)EInfo.eFckTrangThai.INS:
                            data = ColumnThaiSon(data, 1);
                            break;
                        case (int)EInfo.eFckTrangThai.UPD:
                            data = ColumnThaiSon(data, 5);
                            break;
                        case (int)EInfo.eFckTrangThai.DEL:
                            data = ColumnThaiSon(data, 3);
                            break;
                        case (int)EInfo.eFckTrangThai.Reject:
                            data = ColumnThaiSon(data, 1);
                            break;
                        default:
                            break;
                    }
                    break;

                case (int)EInfo.eNhaCungCap.MINVOICE:
                    data = DataMinvoice(data);
                    break;
                default:
                    break;
            }
            return data;
        }

        /// <summary>
        /// Works only on row 0 of the "Master" table, so it expects one header per DataSet. Columns
        /// that are missing are added and filled. Columns that already exist keep their values, so
        /// trang_thai_dc is set only when it is absent.
        /// </summary>
        private static DataSet ColumnThaiSon(DataSet dsData, int trang_thai_dc)
        {

            // Rows 1 and 4 of its content column are read below for ten_cty and dia_chi_cty, so
            // the table needs at least five rows when it is not null.
            DataTable data = SysObj.GetRegInfo();
            if (dsData.Tables.Contains("Master"))
            {
                if (dsData.Tables["Master"].Columns.Contains("loai_kh"))
                {
                    //loai_kh = 0 ngoài VN
                    if (dsData.Tables["Master"].Rows[0]["loai_kh"].ToString().Equals("0"))
                    {
                        // The customer code and name are blanked, but other customer fields are
                        // left as they are.
                        dsData.Tables["Master"].Rows[0]["ma_kh"] = string.Empty;
                        dsData.Tables["Master"].Rows[0]["ten_kh"] = string.Empty;
                    }
                }

                if (!dsData.Tables["Master"].Columns.Contains("ma_loai_hd"))
                {
                    dsData.Tables["Master"].Columns.Add("ma_loai_hd");
                    // The type code and the type name each come from a separate database lookup
                    // keyed by mau_hddt.
                    dsData.Tables["Master"].Rows[0]["ma_loai_hd"] = GetMaLoaiHD(dsData.Tables["Master"].Rows[0]["mau_hddt"].ToString());
                }
                if (!dsData.Tables["Master"].Columns.Contains("ten_loai_hd"))
                {
                    dsData.Tables["Master"].Columns.Add("ten_loai_hd");
                    dsData.Tables["Master"].Rows[0]["ten_loai_hd"] = GetTenLoaiHD(dsData.Tables["Master"].Rows[0]["mau_hddt"].ToString());
                }

                if (dsData.Tables["Master"].Columns.Contains("ngay_hd"))
                    dsData.Tables["Master"].Rows[0]["ngay_hd"] = DateTime.Parse(dsData.Tables["Master"].Rows[0]["ngay_hd"].ToString().Trim()).ToString("yyyy-MM-dd").Replace('/', '-');
                if (!dsData.Tables["Master"].Columns.Contains("ma_dvcs"))
                {
                    dsData.Tables["Master"].Columns.Add("ma_dvcs");
                    dsData.Tables["Master"].Rows[0]["ma_dvcs"] = M_DVCS;
                }
                if (!dsData.Tables["Master"].Columns.Contains("ngay_xuat"))
                {
                    dsData.Tables["Master"].Columns.Add("ngay_xuat");
                    // ngay_xuat is derived from ngay_lct, not from ngay_hd.
                    dsData.Tables["Master"].Rows[0]["ngay_xuat"] = DateTime.Parse(dsData.Tables["Master"].Rows[0]["ngay_lct"].ToString().Trim()).ToString("yyyy-MM-dd").Replace('/', '-');
                }
                if (!dsData.Tables["Master"].Columns.Contains("mst_cty"))
                {
                    dsData.Tables["Master"].Columns.Add("mst_cty");
                    dsData.Tables["Master"].Rows[0]["mst_cty"] = SysObj.GetOption("M_MA_THUE");

                }
                if (!dsData.Tables["Master"].Columns.Contains("ten_cty"))
                {
                    dsData.Tables["Master"].Columns.Add("ten_cty");
                    dsData.Tables["Master"].Rows[0]["ten_cty"] = data != null ? data.Rows[1]["content"].ToString() : string.Empty;
                }
                if (!dsData.Tables["Master"].Columns.Contains("dia_chi_cty"))
                {
                    dsData.Tables["Master"].Columns.Add("dia_chi_cty");
                    dsData.Tables["Master"].Rows[0]["dia_chi_cty"] = data != null ? data.Rows[4]["content"].ToString() : string.Empty;
                }
                if (!dsData.Tables["Master"].Columns.Contains("tam_ung"))
                {
                    dsData.Tables["Master"].Columns.Add("tam_ung", typeof(decimal));
                    dsData.Tables["Master"].Rows[0]["tam_ung"] = 0;
                }

                if (!dsData.Tables["Master"].Columns.Contains("trang_thai_dc"))
                {
                    dsData.Tables["Master"].Columns.Add("trang_thai_dc", typeof(int));
                    dsData.Tables["Master"].Rows[0]["trang_thai_dc"] = trang_thai_dc;
                }

                if (!dsData.Tables["Master"].Columns.Contains("user_name"))
                {
                    dsData.Tables["Master"].Columns.Add("user_name");
                    dsData.Tables["Master"].Rows[0]["user_name"] = SysObj.UserInfo.Rows[0]["user_name"];
                }

                // An empty ma_tt falls back to the M_HTTT option. A value that is already set is
                // kept.
                if (string.IsNullOrEmpty(dsData.Tables["Master"].Rows[0]["ma_tt"].ToString().Trim()))
                    dsData.Tables["Master"].Rows[0]["ma_tt"] = SysObj.GetOption("M_HTTT").ToString().Trim();

                // These three columns are added empty, so later steps can read them without
                // checking that they exist.
                if (!dsData.Tables["Master"].Columns.Contains("so_ct_hddt00"))
                    dsData.Tables["Master"].Columns.Add("so_ct_hddt00");
                if (!dsData.Tables["Master"].Columns.Contains("mau_hddt00"))
                    dsData.Tables["Master"].Columns.Add("mau_hddt00");
                if (!dsData.Tables["Master"].Columns.Contains("so_seri_hddt00"))
                    dsData.Tables["Master"].Columns.Add("so_seri_hddt00");
                if (!dsData.Tables["Master"].Columns.Contains("sign"))
                {
                    dsData.Tables["Master"].Columns.Add("sign", typeof(int));
                    // sign is 1 unless the M_IMPORT_HDDT option is exactly "1", in which case it
                    // is 0.
                    bool import = SysObj.GetOption("M_IMPORT_HDDT").ToString().Trim().Equals("1");
                    if (import == false)
                        dsData.Tables["Master"].Rows[0]["sign"] = 1;
                    else
                        dsData.Tables["Master"].Rows[0]["sign"] = 0;
                }
                if (!dsData.Tables["Master"].Columns.Contains("sent_mail"))
                {
                    dsData.Tables["Master"].Columns.Add("sent_mail", typeof(int));
                    dsData.Tables["Master"].Rows[0]["sent_mail"] = 1;
                }

                //partner = 2  HD3 HD4
                if (EInfo.Partner == (int)EInfo.eNhaCungCap.THAISON)
                    if (M_MA_CT.Equals("HD3") || M_MA_CT.Equals("HD4"))
                    {
                        // The three totals are negated for HD3 and HD4 under this partner. The
                        // (decimal) casts throw unless the values are boxed decimals. Running the
                        // method twice on the same DataSet restores the original signs.
                        dsData.Tables["Master"].Rows[0]["t_tt"] = -(decimal)dsData.Tables["Master"].Rows[0]["t_tt"];
                        dsData.Tables["Master"].Rows[0]["t_thue"] = -(decimal)dsData.Tables["Master"].Rows[0]["t_thue"];
                        dsData.Tables["Master"].Rows[0]["t_tien"] = -(decimal)dsData.Tables["Master"].Rows[0]["t_tien"];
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

                // The header thue_suat is parsed once, and decimal.Parse throws if it is empty.
                int _row = dsData.Tables["detail"].Rows.Count;
                decimal thue_suat = decimal.Parse(dsData.Tables["Master"].Rows[0]["thue_suat"].ToString());
                bool hasDC = false;
                if (dsData.Tables["detail"].Columns.Contains("loai_dc"))
                    hasDC = true;

                // Lines are numbered from 1 in row order. For multi-rate documents a line takes
                // its own thue_suati, otherwise it takes the header rate, and t_thue mirrors the
                // line's thue.
                for (int i = 0; i < _row; i++)
                {
                    dsData.Tables["detail"].Rows[i]["stt"] = (i + 1);
                      if (IsNhieuts(M_MA_CT))
                        dsData.Tables["detail"].Rows[i]["thue_suat"] = dsData.Tables["detail"].Rows[i]["thue_suati"];
                    else
                        dsData.Tables["detail"].Rows[i]["thue_suat"] = thue_suat;

                    dsData.Tables["detail"].Rows[i]["t_thue"] = dsData.Tables["detail"].Rows[i]["thue"];

                    if (hasDC)
                        dsData.Tables["detail"].Rows[i]["loai_dc"] = -1;
                }
            }

            return dsData;
        }

        public static string GetMaLoaiHD(string loai_hd_thue)
        {
            string result = string.Empty;
            string sql = "SELECT ma_loai_hd_thue FROM dmloaihdthue WHERE loai_hd_thue = (SELECT loai_hd_thue FROM dmmauhd where mau_hd = @mau_hd)";
            SqlCommand command = new SqlCommand(sql);
            command.Parameters.Add("@mau_hd", SqlDbType.NVarChar).Value = (object)loai_hd_thue ?? DBNull.Value;
            DataSet data = SysObj.ExcuteReader(command);
            if (data.Tables[0].Rows.Count > 0)
                result = data.Tables[0].Rows[0]["ma_loai_hd_thue"].ToString().Trim();

            return result;
        }

        /// <summary>
        /// Same two-step lookup as GetMaLoaiHD, but returns the name column.
        /// </summary>
        public static string GetTenLoaiHD(string loai_hd_thue)
        {
            string result = string.Empty;
            string sql = "SELECT ten_loai_hd_thue FROM dmloaihdthue WHERE loai_hd_thue = (SELECT loai_hd_thue FROM dmmauhd where mau_hd = @mau_hd)";
            SqlCommand command = new SqlCommand(sql);
            command.Parameters.Add("@mau_hd", SqlDbType.NVarChar).Value = (object)loai_hd_thue ?? DBNull.Value;
            DataSet data = SysObj.ExcuteReader(command);
            if (data.Tables[0].Rows.Count > 0)
                result = data.Tables[0].Rows[0]["ten_loai_hd_thue"].ToString().Trim();

            return result;
        }

        /// <summary>
        /// Only stt_rec is passed as a parameter. phName, the two status numbers and M_USER_ID are
        /// formatted into the SQL text, so phName must be a plain table name. date is stored as
        /// yyyymmdd (style 112) and time as hh:mi:ss (style 108). The command is kept in the shared
        /// static cmd field.
        /// </summary>
        private static void updateCho(string _stt_rec, string phName, int tinh_trang, int status)
        {
            cmd = new SqlCommand(string.Format("UPDATE  {0} SET tinh_trang_hddt = {1},[status] = {2},[date] = CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]={3} WHERE stt_rec = @stt_rec", phName, tinh_trang, status, M_USER_ID));
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = (object)_stt_rec ?? DBNull.Value;
            SysObj.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Runs one UPDATE per row, taking the table name from the row's m_phdbf and the key from
        /// its stt_rec. Every row gets the same tinh_trang and status.
        /// </summary>
        private static void updateCho2(DataTable daFastSource, int tinh_trang, int status)
        {
            foreach (DataRow r in daFastSource.Rows)
            {
                cmd = new SqlCommand(string.Format("UPDATE  {0} SET tinh_trang_hddt = {1},[status] = {2},[date] = CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]={3} WHERE stt_rec = @stt_rec", r["m_phdbf"].ToString().Trim(), tinh_trang, status, M_USER_ID));
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = r["stt_rec"].ToString().Trim();
                SysObj.ExcuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// BinaryWriter.Write(string) stores a length prefix followed by the UTF-8 bytes, so the
        /// inv_data column has to be read back with BinaryReader.ReadString. ngay_ct keeps only its
        /// date part, and user_id has to fit in Int16. Any exception is caught and ignored, so the
        /// caller cannot tell whether a row was written.
        /// </summary>
        private static void UpdateXML(string stt_rec, string xml, string hash_code, string ma_ct, string ma_qs, string so_ct, string ngay_ct, string so_ct0)
        {
            try
            {
                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(xml);
                SqlCommand cmd = new SqlCommand("INSERT INTO invdatalogs (stt_rec, inv_data, hash_code, ma_ct, ma_qs, so_ct, ngay_ct, so_ct0, user_id, host_name) VALUES(@stt_rec, @Xml, @hash_code, @ma_ct, @ma_qs, @so_ct, @ngay_ct, @so_ct0, @user_id, @host_name)");
                cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec;
                cmd.Parameters.Add("@Xml", System.Data.SqlDbType.Image).Value = stream.ToArray();
                cmd.Parameters.Add("@hash_code", SqlDbType.NVarChar).Value = hash_code;
                cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct;
                cmd.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = ma_qs;
                cmd.Parameters.Add("@so_ct", SqlDbType.NVarChar).Value = so_ct;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = DateTime.Parse(ngay_ct).Date;
                cmd.Parameters.Add("@so_ct0", SqlDbType.NVarChar).Value = so_ct0;
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                cmd.Parameters.Add("@host_name", SqlDbType.NVarChar).Value = Environment.MachineName;
                SysObj.ExcuteNonQuery(cmd);
                writer.Close();
                stream.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// There is no try/catch here, so database errors reach the caller, unlike UpdateXML.
        /// </summary>
        public static void UpdateDmDataLogs(string stt_rec, string hash_code)
        {
            SqlCommand cmd = new SqlCommand("INSERT INTO dminvdatalogs (stt_rec, hash_code) VALUES(@stt_rec, @hash_code)");
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec;
            cmd.Parameters.Add("@hash_code", SqlDbType.NVarChar).Value = hash_code;
            SysObj.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Returns the SHA-256 of the UTF-8 bytes as 64 lowercase hex characters, two per byte from
        /// the "x2" format.
        /// </summary>
        public static string GetHashFromString(string input)
        {
            string result = string.Empty;
            using (SHA256 hash = SHA256.Create())
            {
                byte[] bytes = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
                var sb = new System.Text.StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    sb.Append(bytes[i].ToString("x2"));
                }
                result = sb.ToString();
            }
            return result;
        }
        static void Post(int ispostck, string ma_ct, string _stt_rec)
        {
            SqlCommand cmd = null;
            string spPath = string.Empty;
            Command_strbrw = SysFunc.GetStringBrowse(SysObj, ma_ct, Menu_Id, strLan);
            if (Command_strbrw != null)
                spPath = Command_strbrw["sp_post"].ToString();

            if (spPath != string.Empty)
            {
                // Brackets the configured name, so spPath must be a bare procedure name in dbo.
                cmd = new SqlCommand("exec [dbo].[" + spPath + "] @stt_rec");
                if (isHuyHDDT)
                {
                    string procHuy = "SELECT [procedure] FROM dmct WHERE ma_ct = @ma_ct";
                    SqlCommand cmdHuy = new SqlCommand(procHuy);
                    cmdHuy.Parameters.Add("@ma_ct", System.Data.SqlDbType.VarChar, 50).Value = (object)ma_ct ?? DBNull.Value;
                    cmd = new SqlCommand(SysObj.ExcuteReader(cmdHuy).Tables[0].Rows[0][0].ToString());
                }
                cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.VarChar, 50).Value = _stt_rec;
                SysObj.ExcuteNonQuery(cmd);
            }
            else
            {
                string proc = "SELECT [procedure] FROM dmct WHERE ma_ct = @ma_ct";
                SqlCommand cmdProc = new SqlCommand(proc);
                cmdProc.Parameters.Add("@ma_ct", System.Data.SqlDbType.VarChar, 50).Value = (object)ma_ct ?? DBNull.Value;
                cmd = new SqlCommand(SysObj.ExcuteReader(cmdProc).Tables[0].Rows[0][0].ToString());
                cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.VarChar, 50).Value = _stt_rec;
                SysObj.ExcuteNonQuery(cmd);
            }
        }

        public static DataTable GetDmPostHDDT()
        {
            SqlCommand command = new SqlCommand(@"SELECT * FROM dmPostHDDT");
            return SysObj.ExcuteReader(command).Tables[0];
        }

        /// <summary>
        /// Finds every dmPostHDDT row whose ma_ct matches after trimming. column_name can list
        /// several columns separated by ';', and each one in table_name gets so_ct_hddt. Example:
        /// "a;b" issues two UPDATEs for the same stt_rec.
        /// </summary>
        public static void Post2(string so_ct_hddt, string ma_ct, string _stt_rec)
        {
            DataTable dtfilter = daDmPostHDDT.Clone();
            daDmPostHDDT.AsEnumerable().Where(p => ma_ct.Trim().Equals(p.Field<string>("ma_ct").Trim())).CopyToDataTable(dtfilter, LoadOption.PreserveChanges);

            foreach (DataRow r in dtfilter.Rows)
            {
                string[] colName = r["column_name"].ToString().Split(';');
                foreach (string column_name in colName)
                {
                    // The table and column names are placed into the SQL text, while the values
                    // are passed as parameters.
                    SqlCommand command = new SqlCommand(string.Format("UPDATE {0} SET {1} = @so_ct_hddt WHERE stt_rec = @stt_rec", r["table_name"].ToString().Trim(), column_name.ToString().Trim()));
                    command.Parameters.Add("@so_ct_hddt", System.Data.SqlDbType.NVarChar).Value = (object)so_ct_hddt ?? DBNull.Value;
                    command.Parameters.Add("@stt_rec", System.Data.SqlDbType.VarChar, 50).Value = _stt_rec;
                    SysObj.ExcuteNonQuery(command);
                }
            }
        }
    }
}
