/*
 * Collects filter settings for one menu command in a dialog, keeps them in static fields, then
 * opens a processing form, and offers helpers that show result grids. Run calls Show, which reads
 * the command's info row and system options, binds a one-row filter table to PelmetroLoc, and,
 * once that dialog is accepted, copies the row into the static fields before opening FrmProcess.
 * CallAndShowCL and ShowErrorAndCL read those static fields, drCommandInfo and the option flags,
 * so they depend on Show having run first. UpLoadDataTable bulk-copies a local table, and
 * ChangeToASCII rewrites the characters listed in charKey as their numeric codes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using LorlaNor;
using JalroTra;

namespace Pelmetro
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Filter values copied from the dialog row in Show; CallAndShowCL passes several of them
        /// to the stored procedure.
        /// </summary>
        public static int _dk_cl, _nh_sc, _ky1, _nam1;
        public static string _ma_kho, _ma_dvcs, _ma_vt, _ma_vv, _ma_lot;
        public static DateTime _ngay_ct1, _ngay_gia_px;
        public static string _nh_vt1, _nh_vt2, _nh_vt3;
        public static int _tinh_giatb;
        public static string _tk_vt, _tk_cl_vt;
        public static DateTime M_ngay_ct0, M_ngay_ks;
        public static string M_QL_LOT_CK;
        public static string M_AP_PX, M_GIA_VT, M_TALBEMEX_CL_CK, M_GIA_TB_NT;
        public static DataRow drCommandInfo;
        public static String charKey;

        private PelmetroLoc loc;
        private int nYear = DateTime.Now.Year - 1;

        public StartUp() {}

        /// <summary>
        /// "VND" is only the default; Show overwrites Ma_nt0 with the M_MA_NT0 option.
        /// </summary>
        public static string Ma_nt0 = "VND", M_TK_CL_VT = "";

        public override void Run()
        {
            Namespace = "Pelmetro";
            Show(Menu_Id);
        }

       [STAThread]
        private void Show(string id)
        {
            drCommandInfo=SysFunc.GetCommandInfo(SysObj, id);

            // When no command info is found, nothing below runs, so the static filters and option
            // fields keep their previous or default values.
            if (drCommandInfo == null) return;

            SysObj.SynchroFile(".", "Pelmetro_GiaiHePT.exe");

            Ma_nt0 = (string) SysObj.GetOption("M_MA_NT0");
            M_TK_CL_VT = SysObj.GetOption("M_TK_CL_VT").ToString().Trim();
            M_QL_LOT_CK = SysObj.GetOption("M_QL_LOT_CK").ToString().Trim();
            M_AP_PX = SysObj.GetOption("M_AP_PX").ToString().Trim();
            M_GIA_VT = SysObj.GetOption("M_GIA_VT").ToString().Trim();
            M_TALBEMEX_CL_CK = SysObj.GetOption("M_TALBEMEX_CL_CK").ToString().Trim();
			M_GIA_TB_NT = SysObj.GetOption("M_GIA_TB_NT").ToString().Trim();
            // ChangeToASCII reads this list of characters and returns its input unchanged while
            // the list is empty.
            charKey = SysObj.GetSysVar2("M_CHR_ERR").ToString().Trim();

            if (drCommandInfo != null && drCommandInfo.ItemArray.Length > 0)
            {
                M_ngay_ct0 = (DateTime) SysObj.GetSysVar("M_NGAY_KY1");
                M_ngay_ks = (DateTime) SysObj.GetSysVar("M_NGAY_KS");
                _ngay_ct1 = (DateTime) SysObj.GetSysVar("M_NGAY_CT1");
                Object dtx = null;
                // dtx stays null when the option does not parse as a date, so the filter row gets
                // no value for ngay_gia_px.
                if (DateTime.TryParse(SysObj.GetOption("M_NGAY_GIA_PX").ToString(), out _ngay_gia_px)) dtx = _ngay_gia_px;
            
                // The column order matters because Rows.Add below fills the values by position.
                DataTable tbfilter = new DataTable("Filter");
                tbfilter.Columns.Add("ky1", typeof(int));
                tbfilter.Columns.Add("nam1", typeof(int));
                tbfilter.Columns.Add("ma_kho");
                tbfilter.Columns.Add("ma_dvcs");
                tbfilter.Columns.Add("ma_vt");
                tbfilter.Columns.Add("ma_vv");
                tbfilter.Columns.Add("ma_lot");
                tbfilter.Columns.Add("tk_vt");
                tbfilter.Columns.Add("tk_cl_vt");
                tbfilter.Columns.Add("nh_vt1");
                tbfilter.Columns.Add("nh_vt2");
                tbfilter.Columns.Add("nh_vt3");
                tbfilter.Columns.Add("nh_sc", typeof(int));
                tbfilter.Columns.Add("dk_cl", typeof(int));
                tbfilter.Columns.Add("tinh_giatb", typeof(int));
                tbfilter.Columns.Add("ngay_gia_px", typeof(DateTime));
                // The year is always the current year; the period starts as the month of
                // M_NGAY_CT1 and may be replaced below.
                _nam1 = DateTime.Today.Year;
                _ky1 = _ngay_ct1.Month;
                DateTime _retday = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                try
                {
                    var a = SysObj.GetSysVar("M_THANG1");
                    var b = SysObj.GetSysVar("M_THANG2");
                    // An empty M_THANG1 means the current month. If the text does not convert, for
                    // example "abc", the exception is only logged and _ky1 keeps the month of
                    // M_NGAY_CT1.
                    _ky1 = a.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(a);
                    _retday = new DateTime(DateTime.Now.Year, _ky1, 1);
                }
                catch (Exception ex)
                {Debug.WriteLine(ex.Message);}
                String tinh_giatb = drCommandInfo["parameter"].ToString().Trim();
                // A blank command parameter defaults to "1".
                if (tinh_giatb == "") tinh_giatb = "1";
                // By position, nh_sc starts at 0, the command parameter lands in dk_cl, tinh_giatb
                // starts at 2, and ngay_gia_px gets dtx. The parameter text must convert to int,
                // or Rows.Add throws.
                tbfilter.Rows.Add(_ky1, _nam1, "", "", "", "", "", "", "", "", "", "", "0", tinh_giatb,2, dtx);
                loc = new PelmetroLoc {DataContext = tbfilter};
                loc.Procedure = drCommandInfo["store_proc"].ToString();

                // M_LAN "V" takes the title from bar, any other language from bar2; Cat_Dau is
                // applied to either.
                loc.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(drCommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());
                Application.Current.MainWindow = loc;
                // A false result leaves the static fields as they were and opens no processing
                // form.
                if (!loc.ShowDialog())return;
                if (M_TALBEMEX_CL_CK=="1")
                {
                    // With M_TALBEMEX_CL_CK set to "1", dk_cl is forced to 0 whatever the user
                    // chose; the int column converts the string.
                    tbfilter.Rows[0]["dk_cl"] = "0";
                }
                // The direct int casts rely on these columns being typed int in the filter table.
                _ky1 = (int)tbfilter.Rows[0]["ky1"];
                _nam1 = (int)tbfilter.Rows[0]["nam1"];
                _ma_kho = tbfilter.Rows[0]["ma_kho"].ToString();
                _ma_dvcs = tbfilter.Rows[0]["ma_dvcs"].ToString();
                _ma_vt = tbfilter.Rows[0]["ma_vt"].ToString();
                _ma_vv = tbfilter.Rows[0]["ma_vv"].ToString();
                _ma_lot = tbfilter.Rows[0]["ma_lot"].ToString();
                _tk_vt = tbfilter.Rows[0]["tk_vt"].ToString();
                _tk_cl_vt = tbfilter.Rows[0]["tk_cl_vt"].ToString();
                _nh_vt1 = tbfilter.Rows[0]["nh_vt1"].ToString();
                _nh_vt2 = tbfilter.Rows[0]["nh_vt2"].ToString();
                _nh_vt3 = tbfilter.Rows[0]["nh_vt3"].ToString();
                _nh_sc = (int)tbfilter.Rows[0]["nh_sc"];
                _dk_cl = (int)tbfilter.Rows[0]["dk_cl"];
                _tinh_giatb = (int)tbfilter.Rows[0]["tinh_giatb"];

                // Code filters become prefix patterns: a blank becomes "%" and " KHO1 " becomes
                // "KHO1%". _tk_cl_vt is only trimmed and gets no "%".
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
                
                FrmProcess f=new FrmProcess();
                f.ShowDialog();
                // The filter dialog stays open until the processing dialog returns.
                loc.Close();
            }
        }

        /// <summary>
        /// Picks the browse string by language and by the M_GIA_TB_NT flag, then uses its first '|'
        /// piece as the column spec for both grids.
        /// </summary>
        public static void ShowErrorAndCL(DataTable tbError, DataTable tbPXH)
        {
            //Hiển thị gia CL
            var IsNT = M_GIA_TB_NT == "1";
            String browsestring = "";
            if (M_LAN == "V")
                browsestring = drCommandInfo[IsNT ? "Vbrowse2" : "Vbrowse1"].ToString();
            else
                browsestring = drCommandInfo[IsNT ? "Ebrowse2" : "Ebrowse1"].ToString();

            // Without the NT flag, "IV:" is inserted after "tien_nt_x:" in the column spec.
            if (!IsNT) browsestring = browsestring.Replace("tien_nt_x:", "tien_nt_x:IV:");
            String spbrowse = browsestring.Split('|')[0];

            //1. in ra error
            if (tbError.Rows.Count > 0)
            {
                var frm = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, tbError.DefaultView, spbrowse);
                frm.frmBrw.Title = SysFunc.Cat_Dau("Phiếu xuất chênh lệch thiếu tài khoản");
                frm.frmBrw.ActiveMainForm = false;
                frm.frmBrw.LanguageID = "Pelmetro_2";
                frm.ShowDialog();
            }

            //2. hiển thị PXCL
            if (!IsNT) tbPXH.DefaultView.RowFilter = "tien_xuat <> 0";
            if (tbPXH.DefaultView.Count > 0)
            {
                var frm = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, tbPXH.DefaultView, spbrowse);
                frm.frmBrw.Title = SysFunc.Cat_Dau("Phiếu xuất chênh lệch");
                frm.frmBrw.ActiveMainForm = false;
                frm.frmBrw.LanguageID = "Pelmetro_1";
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Runs Pelmetro_TinhCL with the stored filters and lists the items it returns.
        /// </summary>
        public static void CallAndShowCL()
        {
            // Takes the period and the "%" patterns set in Show; _ma_lot, _tk_cl_vt and the item
            // group filters are not passed.
            SqlCommand scm = new SqlCommand("EXEC [dbo].[Pelmetro_TinhCL] @Thang, @Nam, @Ma_kho, @Ma_dvcs, @Ma_vv, @Ma_vt, @Tk_vt, @User_id");
            scm.Parameters.Add("@Thang", SqlDbType.Int).Value = _ky1;
            scm.Parameters.Add("@Nam", SqlDbType.Int).Value = _nam1;
            scm.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = _ma_kho;
            scm.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs;
            scm.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = _ma_vv;
            scm.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = _ma_vt;
            scm.Parameters.Add("@Tk_vt", SqlDbType.VarChar).Value = _tk_vt;
            // The user id comes from the first row of UserInfo.
            scm.Parameters.Add("@User_id", SqlDbType.Int).Value = SysObj.UserInfo.Rows[0]["user_id"];

            DataSet ds = Sql.ExcuteReader(scm);
            // Nothing is shown when the procedure returns no table or an empty first table.
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return;
            
            //Hiển thị gia CL
            var IsNT = M_GIA_TB_NT == "1";
            String browsestring = "";
            if (M_LAN == "V")
                browsestring = drCommandInfo[IsNT ? "Vbrowse2" : "Vbrowse1"].ToString();
            else
                browsestring = drCommandInfo[IsNT ? "Ebrowse2" : "Ebrowse1"].ToString();

            // Unlike ShowErrorAndCL, the second '|' piece is used. A browse string without '|'
            // ends the method with no grid shown.
            var pieces = browsestring.Split('|');
            if (pieces.Length < 2) return;
            var colInfo = pieces[1];
            // When lot tracking (M_QL_LOT_CK) is not "1", the five lot and date columns get "IV:"
            // in the spec.
            if (M_QL_LOT_CK != "1")
            {
                colInfo = colInfo.Replace("ngay_lot:", "ngay_lot:IV:");
                colInfo = colInfo.Replace("ngay_sx:", "ngay_sx:IV:");
                colInfo = colInfo.Replace("ngay_sd:", "ngay_sd:IV:");
                colInfo = colInfo.Replace("lot_nbr:", "lot_nbr:IV:");
                colInfo = colInfo.Replace("ten_lot:", "ten_lot:IV:");
            }
            var frm = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, ds.Tables[0].DefaultView, colInfo);
            frm.frmBrw.Title = SysFunc.Cat_Dau("Vật tư phát sinh chênh lệch");
            frm.frmBrw.ActiveMainForm = false;
            frm.frmBrw.LanguageID = "Pelmetro_CL";
            frm.ShowDialog();
        }

        /// <summary>
        /// Builds a name=name mapping only for local columns that the SQL table also has. For
        /// example, local columns ma_vt and tmp, with only ma_vt in the table, give "ma_vt=ma_vt".
        /// Returns false only when ExcuteBulkCopy returns -1.
        /// </summary>
        public Boolean UpLoadDataTable(SysLib.SysObject SysObj, String SqlTableName, DataTable LocalTable)
        {
            //Tên field trong LocalTable đã có sẵn, cần chỉ định thêm qua chỉ thị Mapping
            SqlCommand scm = new SqlCommand();
            String K_NO_RECORDS = new string(' ', 32000);
            string Mapping = "";
            //Chỉ map những field có trên bảng sql
            DataTable dtfield = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, SqlTableName);
            foreach (DataColumn dc in LocalTable.Columns)
            {
                if (dtfield.Select("name='" + dc.ColumnName + "'").Count() == 0) continue;
                Mapping += (String.IsNullOrEmpty(Mapping) ? "" : ";") + String.Format("{0}={1}", dc.ColumnName, dc.ColumnName);
            }
            return Sql.ExcuteBulkCopy(SqlTableName, LocalTable, Mapping) != -1;
        }

        #region ***** Convert from charKey to ASCII number

        /// <summary>
        /// If the trimmed input is empty, or charKey is empty, the original untrimmed string is
        /// returned. Otherwise the trimmed string comes back with each charKey character replaced
        /// by its code: with charKey "#", "A#B" becomes "A35B", or "A_35_B" when addChar is true.
        /// </summary>
        public static string ChangeToASCII(string str, bool addChar)
        {
            string _strGood = str.Trim();
            if (string.IsNullOrEmpty(_strGood)) return str;

            if (string.IsNullOrEmpty(charKey)) return str;

            char[] errorChar = charKey.ToCharArray();
            foreach (char c in errorChar)
            {
                _strGood = _strGood.Replace(c.ToString(), !addChar ? ((int)c).ToString() : "_" + ((int)c) + "_");
            }
            return _strGood;
        }
        #endregion 
    }
}
