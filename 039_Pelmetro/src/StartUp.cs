/*
 * Runs an inventory average-price calculation from one of two entry points, a parameter dictionary
 * or an interactive filter dialog. Both fill the same public static fields: period, year,
 * "%"-suffixed match patterns, accounts and difference mode, which act as shared state for later
 * steps. Extend_oBrowse_Command checks the period against system dates and then calls
 * GiaTbFunc.ExtentTG. Run goes through Show, which builds a one-row filter table bound to the
 * dialog, copies the edited row back into the statics, shows FrmProcess and ends the process. The
 * DEBUG define keeps the Debug.WriteLine call in Show active.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using LordeVik;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using SysLib;
using JalroTra;
using System.Diagnostics;

namespace Pelmetro
{
    /// <summary>
    /// Startup module that is reached through Run or through Extend_oBrowse_Command, and also
    /// carries static helpers for showing results, bulk upload and character substitution.
    /// </summary>
    public class StartUp : JalroTra.StartupBase
    {
        public static int _dk_cl, _nh_sc;
        public static int _ky1, _nam1;
        /// <summary>
        /// The match fields normally end in "%", so an empty user value becomes "%" and a value
        /// like "K01" becomes "K01%".
        /// </summary>
        public static string _ma_kho, _ma_dvcs, _ma_vt, _ma_vv, _ma_lot;
        public static DateTime _ngay_gia_px;
        public static DateTime M_ngay_ct0, M_ngay_ks;
        public static string _nh_vt1, _nh_vt2, _nh_vt3;
        public static int _tinh_giatb;
        public static string _tk_vt;
        public static string _tk_cl_vt;
        public static string M_QL_LOT_CK, M_AP_PX;
        public static string M_GIA_VT, M_TALBEMEX_CL_CK;
        public static string M_GIA_TB_NT;
        public static string charKey;
        public static string M_TK_CL_VT = "";
        public static DateTime Ngay_ct1, Ngay_ct2;

        /// <summary>
        /// Extent_ fields take the values parsed from the dictionary passed to
        /// Extend_oBrowse_Command, and fields whose key is missing keep these defaults.
        /// </summary>
        public static string Extent_ma_kho = string.Empty;
        public static string Extent_tk_vt = string.Empty;
        public static int Extent_dk_cl = 1;
        public static string Extent_tk_cl_vt = string.Empty;
        public static int Extent_nam, Extent_ky;
        public static string Extent_ma_dvcs = string.Empty;

        /// <summary>
        /// Command row for the current menu id; the code reads its parameter, store_proc, bar,
        /// bar2, Vbrowse1/2 and Ebrowse1/2 columns.
        /// </summary>
        public static System.Data.DataRow drCommandInfo;

        private PelmetroLoc loc;

        /// <summary>
        /// Returns an empty string on success or a message on failure, and any exception is also
        /// turned into its message. The menu id is fixed to "08.01.11" before the command row is
        /// loaded.
        /// </summary>
        public string Extend_oBrowse_Command(Dictionary<string, object> dic)
        {
            try
            {
                JalroTra.StartupBase.Menu_Id = "08.01.11";
                drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                foreach (var item in dic)
                {
                    // Keys are compared in lower case and unknown keys are ignored. A null value
                    // throws here, and the catch below returns that message.
                    switch (item.Key.ToLower())
                    {
                        case "nam":
                            // int.TryParse writes 0 when parsing fails, so a bad "nam", "ky" or
                            // "ht_cl" value replaces the default with 0 rather than keeping it.
                            int.TryParse(item.Value.ToString(), out Extent_nam);
                            break;
                        case "ky":
                            int.TryParse(item.Value.ToString(), out Extent_ky);
                            break;
                        case "ma_kho":
                            Extent_ma_kho = item.Value.ToString().Trim();
                            break;
                        case "tk_vt":
                            Extent_tk_vt = item.Value.ToString().Trim();
                            break;
                        case "ht_cl":
                            int.TryParse(item.Value.ToString(), out Extent_dk_cl);
                            break;
                        case "tk_ht_cl":
                            Extent_tk_cl_vt = item.Value.ToString().Trim();
                            break;
                        case "ma_dvcs":
                            Extent_ma_dvcs = item.Value.ToString().Trim();
                            break;
                        default:
                            break;
                    }
                }

                // Period bounds come from the year and period number, and later checks use only
                // the start date.
                Ngay_ct1 = NgayTC.StartOfPeriod(Extent_nam, Extent_ky);
                Ngay_ct2 = NgayTC.EndOfPeriod(Extent_nam, Extent_ky);

                M_ngay_ct0 = (DateTime)(SysObj.GetSysVar("M_NGAY_KY1"));
                M_ngay_ks = (DateTime)(SysObj.GetSysVar("M_NGAY_KS"));

                // Checks run in order: a start before the first-period date is rejected as
                // invalid, then a start before the lock date is rejected as locked. Each message
                // is Vietnamese when M_LAN is "V".
                if (Ngay_ct1 < NgayTC.GetStartDate(M_ngay_ct0))
                    return M_LAN.Equals("V") ? "Kỳ tính giá không hợp lệ!" : "Pricing period is invalid!";
                if (Ngay_ct1 < M_ngay_ks)
                    return M_LAN.Equals("V") ? "Số liệu đã khóa sổ không thể tính giá!" : "Data is locked, function cannot be execute!";

                M_GIA_VT = SysObj.GetOption("M_GIA_VT").ToString().Trim();
                M_TALBEMEX_CL_CK = SysObj.GetOption("M_TALBEMEX_CL_CK").ToString().Trim();

                // Item, job, lot and group filters are not taken from the dictionary, so each is
                // set to "%". Here _nh_sc is 0 and _tinh_giatb is 2.
                _ky1 = Extent_ky;
                _nam1 = Extent_nam;
                _nh_sc = 0;
                _dk_cl = Extent_dk_cl;
                _tinh_giatb = 2;

                _ma_kho = Extent_ma_kho.Trim() + "%";
                _ma_dvcs = Extent_ma_dvcs.Trim() + "%";
                _ma_vt = "%";
                _ma_vv = "%";
                _ma_lot = "%";
                _tk_vt = Extent_tk_vt.Trim() + "%";
                // The difference account gets no "%", so it is used exactly as given.
                _tk_cl_vt = Extent_tk_cl_vt.Trim();
                _nh_vt1 = "%";
                _nh_vt2 = "%";
                _nh_vt3 = "%";

                // ExtentTG runs only after every static above has been set.
                GiaTbFunc gtb = new GiaTbFunc();
                gtb.ExtentTG();
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }

            return string.Empty;
        }

        public override void Run()
        {
            Namespace = "Pelmetro";
            Show(Menu_Id);
        }

        private void Show(string id)
        {
            // Returns without doing anything when the menu id has no command row.
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            if (drCommandInfo == null) return;

            SysObj.SynchroFile(".", "Pelmetro_GiaiHePT.exe");
            M_TK_CL_VT = SysObj.GetOption("M_TK_CL_VT").ToString().Trim();
            M_QL_LOT_CK = SysObj.GetOption("M_QL_LOT_CK").ToString().Trim();
            M_AP_PX = SysObj.GetOption("M_AP_PX").ToString().Trim();
            M_GIA_VT = SysObj.GetOption("M_GIA_VT").ToString().Trim();
            M_TALBEMEX_CL_CK = SysObj.GetOption("M_TALBEMEX_CL_CK").ToString().Trim();
            M_GIA_TB_NT = SysObj.GetOption("M_GIA_TB_NT").ToString().Trim();
            // This is the character list that ChangeToASCII replaces.
            charKey = SysObj.GetSysVar2("M_CHR_ERR").ToString().Trim();

            if (drCommandInfo != null && drCommandInfo.ItemArray.Length > 0)
            {
                M_ngay_ct0 = (DateTime)(SysObj.GetSysVar("M_NGAY_KY1"));
                M_ngay_ks = (DateTime)(SysObj.GetSysVar("M_NGAY_KS"));
                object ngay_gia_px = null;
                // If the option does not parse as a date, ngay_gia_px stays null for the filter
                // row.
                if (DateTime.TryParse(SysObj.GetOption("M_NGAY_GIA_PX").ToString(), out _ngay_gia_px))
                    ngay_gia_px = _ngay_gia_px;
                DataTable filter = new DataTable("Filter");
                filter.Columns.Add("ky1", typeof(Int32));
                filter.Columns.Add("nam1", typeof(Int32));
                filter.Columns.Add("ma_kho");
                filter.Columns.Add("ma_dvcs");
                filter.Columns.Add("ma_vt");
                filter.Columns.Add("ma_vv");
                filter.Columns.Add("ma_lot");
                filter.Columns.Add("tk_vt");
                filter.Columns.Add("tk_cl_vt");
                filter.Columns.Add("nh_vt1");
                filter.Columns.Add("nh_vt2");
                filter.Columns.Add("nh_vt3");
                filter.Columns.Add("nh_sc", typeof(Int32)); //default 0
                filter.Columns.Add("dk_cl", typeof(Int32));
                filter.Columns.Add("tinh_giatb", typeof(Int32));
                filter.Columns.Add("ngay_gia_px", typeof(DateTime));

                // The year defaults to the current year. The period comes from Ngay_ct1's month
                // and is then replaced by M_THANG1, or by the current month if M_THANG1 is empty.
                // Conversion errors are only logged.
                _nam1 = DateTime.Today.Year;
                _ky1 = Ngay_ct1.Month;
                object th1, th2;

                try
                {
                    th1 = SysObj.GetSysVar("M_THANG1");
                    th2 = SysObj.GetSysVar("M_THANG2");
                    _ky1 = th1.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(th1);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }

                // The command's parameter becomes the initial dk_cl and defaults to "1" when
                // blank. The Int32 column converts the string.
                string par = drCommandInfo["parameter"].ToString().Trim();
                if (par == "")
                    par = "1";
                // Values must follow the column order above. Text filters start empty, and the
                // string "0" for nh_sc is converted to Int32.
                filter.Rows.Add(new object[]{_ky1, _nam1, "", "", "", "", "", "", "", "", "", "", "0", par, 2, ngay_gia_px});

                // The dialog edits this table through DataContext, so its choices are read back
                // from row 0 after it closes.
                loc = new PelmetroLoc();
                loc.DataContext = filter;
                loc.Procedure = drCommandInfo["store_proc"].ToString();
                loc.Title = M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(drCommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());
                Application.Current.MainWindow = loc;
                // A cancelled dialog ends here and nothing is processed.
                if (loc.ShowDialog() == false) return;

                // This runs after the dialog closes, so when M_TALBEMEX_CL_CK is "1" it overrides
                // whatever dk_cl the user picked. The string "0" is converted because the column
                // is typed Int32, and that typing is what lets the (Int32) cast below succeed.
                if (M_TALBEMEX_CL_CK == "1")
                    filter.Rows[0]["dk_cl"] = "0";

                //Kiểm tra thông tin lọc
                _ky1 = Convert.ToInt32(loc.txtPeriod1.Value);
                // Period and year come from the dialog's controls directly, not from the filter
                // row.
                _nam1 = Convert.ToInt32(loc.txtYear1.Value);
                _ma_kho = filter.Rows[0]["ma_kho"].ToString();
                _ma_dvcs = filter.Rows[0]["ma_dvcs"].ToString();
                _ma_vt = filter.Rows[0]["ma_vt"].ToString();
                _ma_vv = filter.Rows[0]["ma_vv"].ToString();
                _ma_lot = filter.Rows[0]["ma_lot"].ToString();
                _tk_vt = filter.Rows[0]["tk_vt"].ToString();
                _tk_cl_vt = filter.Rows[0]["tk_cl_vt"].ToString();
                _nh_vt1 = filter.Rows[0]["nh_vt1"].ToString();
                _nh_vt2 = filter.Rows[0]["nh_vt2"].ToString();
                _nh_vt3 = filter.Rows[0]["nh_vt3"].ToString();
                // These casts need the Int32 columns to hold non-null values.
                _nh_sc = (Int32)filter.Rows[0]["nh_sc"];
                _dk_cl = (Int32)filter.Rows[0]["dk_cl"];
                _tinh_giatb = (Int32)filter.Rows[0]["tinh_giatb"];

                // The same "%" suffixing as in Extend_oBrowse_Command, so both entry points leave
                // the statics in the same form.
                _ma_kho = _ma_kho.Trim() + "%";
                _ma_dvcs = _ma_dvcs.Trim() + "%";
                _ma_vt = _ma_vt.Trim() + "%";
                _ma_vv = _ma_vv.Trim() + "%";
                _ma_lot = _ma_lot.Trim() + "%";
                _tk_vt = _tk_vt.Trim() + "%";
                _tk_cl_vt = _tk_cl_vt.Trim();
                _nh_vt1 = _nh_vt1.Trim() + "%";
                _nh_vt2 = _nh_vt2.Trim() + "%";
                _nh_vt3 = _nh_vt3.Trim() + "%";

                // After the modal process form closes, the filter dialog is closed and the process
                // exits with code 0, so Show does not return after a completed run.
                FrmProcess f = new FrmProcess();
                f.ShowDialog();
                loc.Close();

                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Shows up to two browse forms: rows from tbError, then the rows of tbPXH. The column
        /// layout is chosen by M_LAN and by whether M_GIA_TB_NT is "1".
        /// </summary>
        public static void ShowErrorAndCL(DataTable tbError, DataTable tbPXH)
        {
            //Hien thi mang khong hop le trong bang phieu
            bool GiaTBNT = M_GIA_TB_NT == "1";
            string str = "";
            if (M_LAN == "V")
                str = drCommandInfo[GiaTBNT ? "Vbrowse2" : "Vbrowse1"].ToString();
            else
                str = drCommandInfo[GiaTBNT ? "Ebrowse2" : "Ebrowse1"].ToString();
            // When M_GIA_TB_NT is not "1", the marker "IV:" is inserted after the "tien_nt_x:" key
            // in the layout string.
            if (!GiaTBNT) str = str.Replace("tien_nt_x:", "tien_nt_x:IV:");
            // Only the text before the first '|' is used, and both forms share that layout.
            string br = str.Split('|')[0];
            if (tbError.Rows.Count > 0)
            {
                FormBrowse frm = new FormBrowse(SysObj, tbError.DefaultView, br);
                frm.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Phiếu xuất chênh lệch thiếu tài khoản");
                frm.frmBrw.ActiveMainForm = false;
                frm.frmBrw.LanguageID = "Pelmetro_2";
                frm.ShowDialog();
            }
            //Hien thi phieu xuat chenh lech
            if (!GiaTBNT) tbPXH.DefaultView.RowFilter = "tien_xuat <> 0";
            if (tbPXH.DefaultView.Count > 0)
            {
                FormBrowse frm = new FormBrowse(SysObj, tbPXH.DefaultView, br);
                frm.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Phiếu xuất chênh lệch");
                frm.frmBrw.ActiveMainForm = false;
                frm.frmBrw.LanguageID = "Pelmetro_1";
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Builds a column map from the local columns that also exist in the SQL table. For
        /// example, local columns ma_vt and tmp with only ma_vt in SQL give "ma_vt=ma_vt". It
        /// returns false only when the bulk copy returns -1.
        /// </summary>
        public bool UpLoadDataTable(SysObject SysObj, string SqlTableName, DataTable LocalTable)
        {
            DataTable dt = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, SqlTableName);
            string sCol = "";
            foreach (DataColumn col in LocalTable.Columns)
            {
                if (dt.Select("name='" + col.ColumnName + "'").Count() > 0)
                    sCol += (string.IsNullOrEmpty(sCol) ? "" : ";") + string.Format("{0}={1}", col.ColumnName, col.ColumnName);
            }
            int totlen = Sql.ExcuteBulkCopy(SqlTableName, LocalTable, sCol);
            if (totlen == -1) return false;
            return true;
        }

        /// <summary>
        /// Replaces each character in charKey with its numeric code, wrapped in underscores when
        /// addChar is true. For example, if '&amp;' is in charKey, "A&amp;B" becomes "A_38_B", or
        /// "A38B" without addChar. Blank input or an empty charKey returns the original string
        /// untrimmed; otherwise the result is trimmed.
        /// </summary>
        public static string ChangeToASCII(string str, bool addChar)
        {
            string rs = str.Trim();
            if (string.IsNullOrEmpty(rs)) return str;
            if (string.IsNullOrEmpty(charKey)) return str;
            char[] chars = charKey.ToCharArray();
            foreach (char ch in chars)
                rs = rs.Replace(ch.ToString(), addChar ? "_" + ((int)ch).ToString() + "_" : ((int)ch).ToString());
            return rs;
        }
    }
}
