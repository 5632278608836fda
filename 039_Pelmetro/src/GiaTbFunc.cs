/*
 * Recalculates average inventory prices for the period and filters held in StartUp's static
 * fields, then runs a follow-up step. ExtentTG is the entry point: M_GIA_VT "2" or "3" takes the
 * TGRieng path, and any other value takes the TGChung path. Both paths end with TaoCL1 or TaoCL2,
 * chosen by M_TALBEMEX_CL_CK. TGRieng reads two result tables from Pelmetro_getPN, solves prices
 * in groups of at most ten item codes through one GiaiHPT instance, bulk-copies the results into
 * dmgiaupload and then calls Pelmetro_LV. TGChung does no client-side solving and runs the stored
 * procedure named in StartUp.drCommandInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

using JalroTra;
using static JalroTra.Sys;

namespace Pelmetro
{
    public class GiaTbFunc
    {
        /// <summary>
        /// Second result table of Pelmetro_getPN, filled only by TGRieng; it is the input that
        /// Giaihe groups by ma_vt.
        /// </summary>
        private DataTable tbPN = null;
        /// <summary>
        /// First result table of Pelmetro_getPN, used only as a fallback source of rows when the
        /// second table comes back empty.
        /// </summary>
        private DataTable tbKhongGia = null;
        /// <summary>
        /// One solver instance is reused for every item group of every Giaihe call made through
        /// this object.
        /// </summary>
        private GiaiHPT giaiHPT;

        public GiaTbFunc()
        {
            giaiHPT = new GiaiHPT();
        }

        public void ExtentTG()
        {
            if (StartUp.M_GIA_VT.Equals("2") || StartUp.M_GIA_VT.Equals("3"))
                TGRieng();
            else
                TGChung();
        }

        private void TGChung()
        {
            // The procedure name comes from the store_proc column of the command settings row, so
            // that row must be loaded before this runs; _ky1 and _nam1 fill both the first and the
            // second period pair.
            SqlCommand sqlcm = new SqlCommand(StartUp.drCommandInfo["store_proc"].ToString());
            sqlcm.CommandType = CommandType.StoredProcedure;
            sqlcm.Parameters.Add("@Period1", SqlDbType.Int).Value = StartUp._ky1;
            sqlcm.Parameters.Add("@Year1", SqlDbType.Int).Value = StartUp._nam1;
            sqlcm.Parameters.Add("@Period2", SqlDbType.Int).Value = StartUp._ky1;
            sqlcm.Parameters.Add("@Year2", SqlDbType.Int).Value = StartUp._nam1;
            sqlcm.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = StartUp._ma_kho;
            sqlcm.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp._ma_dvcs;
            sqlcm.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = StartUp._ma_vt;
            sqlcm.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = StartUp._ma_vv;
            sqlcm.Parameters.Add("@Ma_lot", SqlDbType.VarChar).Value = StartUp._ma_lot;
            sqlcm.Parameters.Add("@OutMa_vts", SqlDbType.VarChar).Value = "";
            sqlcm.Parameters.Add("@Tk_vt", SqlDbType.VarChar).Value = StartUp._tk_vt;
            sqlcm.Parameters.Add("@Tk_cl_vt_loc", SqlDbType.VarChar).Value = StartUp._tk_cl_vt;
            sqlcm.Parameters.Add("@Nh_vt1", SqlDbType.VarChar).Value = StartUp._nh_vt1;
            sqlcm.Parameters.Add("@Nh_vt2", SqlDbType.VarChar).Value = StartUp._nh_vt2;
            sqlcm.Parameters.Add("@Nh_vt3", SqlDbType.VarChar).Value = StartUp._nh_vt3;
            sqlcm.Parameters.Add("@Nh_sc", SqlDbType.VarChar).Value = StartUp._nh_sc;
            sqlcm.Parameters.Add("@Dk_cl", SqlDbType.VarChar).Value = StartUp._dk_cl;
            sqlcm.Parameters.Add("@Tinh_giatb", SqlDbType.VarChar).Value = StartUp._tinh_giatb;
            // The returned DataSet is not kept; only the procedure's work on the server matters to
            // this path.
            JalroTra.Sql.ExcuteReader(sqlcm);

            // Only the exact string "1" picks TaoCL1; every other value picks TaoCL2.
            if (StartUp.M_TALBEMEX_CL_CK == "1")
                TaoCL1();
            else
                TaoCL2();
        }
        
        private void TGRieng()
        {

            SqlCommand sqlcm = new SqlCommand("Pelmetro_getPN");
            sqlcm.CommandType = CommandType.StoredProcedure;
            sqlcm.Parameters.Add("@Period1", SqlDbType.Int).Value = StartUp._ky1;
            sqlcm.Parameters.Add("@Year1", SqlDbType.Int).Value = StartUp._nam1;
            sqlcm.Parameters.Add("@Period2", SqlDbType.Int).Value = StartUp._ky1;
            sqlcm.Parameters.Add("@Year2", SqlDbType.Int).Value = StartUp._nam1;
            sqlcm.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = StartUp._ma_kho;
            sqlcm.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp._ma_dvcs;
            sqlcm.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = StartUp._ma_vv;
            sqlcm.Parameters.Add("@Ma_lot", SqlDbType.VarChar).Value = StartUp._ma_lot;
            sqlcm.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = StartUp._ma_vt;
            sqlcm.Parameters.Add("@Tk_vt", SqlDbType.VarChar).Value = StartUp._tk_vt;
            sqlcm.Parameters.Add("@Nh_vt1", SqlDbType.VarChar).Value = StartUp._nh_vt1;
            sqlcm.Parameters.Add("@Nh_vt2", SqlDbType.VarChar).Value = StartUp._nh_vt2;
            sqlcm.Parameters.Add("@Nh_vt3", SqlDbType.VarChar).Value = StartUp._nh_vt3;
            // The two tables are read by position, so the procedure must return at least two
            // result sets in this order.
            DataSet dsPN = JalroTra.Sql.ExcuteReader(sqlcm);

            tbKhongGia = dsPN.Tables[0];
            tbPN = dsPN.Tables[1];
            // With no rows in either table the method returns early, and nothing is solved,
            // uploaded, updated or run afterward. When only the second table is empty, rows of the
            // first are merged in with preserveChanges true, and columns that tbPN lacks are
            // dropped because of MissingSchemaAction.Ignore.
            if (tbPN.Rows.Count == 0)
            {
                if (tbKhongGia.Rows.Count == 0)
                    return;
                else
                    tbPN.Merge(tbKhongGia, true, MissingSchemaAction.Ignore);
            }

            DataTable dmgiaupload = Giaihe(tbPN);
            // The solved prices are uploaded before Pelmetro_LV runs.
            BulkUpload(dmgiaupload);
            
            UpdateGia();

            if (StartUp.M_TALBEMEX_CL_CK == "1")
                TaoCL1();
            else
                TaoCL2();
        }

        /// <summary>
        /// Runs Pelmetro_LV with the same filters as the other steps plus this machine's name and
        /// process id, and returns its result set, or null when no table or no row in the first
        /// table comes back.
        /// </summary>
        private DataSet UpdateGia()
        {
            SqlCommand sqlcm = new SqlCommand("Pelmetro_LV");
            sqlcm.CommandType = CommandType.StoredProcedure;
            sqlcm.Parameters.Add("@Period1", SqlDbType.Int).Value = StartUp._ky1;
            sqlcm.Parameters.Add("@Year1", SqlDbType.Int).Value = StartUp._nam1;
            sqlcm.Parameters.Add("@Period2", SqlDbType.Int).Value = StartUp._ky1;
            sqlcm.Parameters.Add("@Year2", SqlDbType.Int).Value = StartUp._nam1;
            sqlcm.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = StartUp._ma_kho;
            sqlcm.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp._ma_dvcs;
            sqlcm.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = StartUp._ma_vt;
            sqlcm.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = StartUp._ma_vv;
            sqlcm.Parameters.Add("@Ma_lot", SqlDbType.VarChar).Value = StartUp._ma_lot;
            sqlcm.Parameters.Add("@Tk_vt", SqlDbType.VarChar).Value = StartUp._tk_vt;
            sqlcm.Parameters.Add("@Nh_vt1", SqlDbType.VarChar).Value = StartUp._nh_vt1;
            sqlcm.Parameters.Add("@Nh_vt2", SqlDbType.VarChar).Value = StartUp._nh_vt2;
            sqlcm.Parameters.Add("@Nh_vt3", SqlDbType.VarChar).Value = StartUp._nh_vt3;
            sqlcm.Parameters.Add("@Nh_sc", SqlDbType.VarChar).Value = StartUp._nh_sc;
            sqlcm.Parameters.Add("@Dk_cl", SqlDbType.VarChar).Value = StartUp._dk_cl;
            sqlcm.Parameters.Add("@Tinh_giatb", SqlDbType.VarChar).Value = StartUp._tinh_giatb;
            sqlcm.Parameters.Add("@Tk_cl_vt_loc", SqlDbType.VarChar).Value = StartUp._tk_cl_vt;

            sqlcm.Parameters.Add("@computername", SqlDbType.VarChar).Value = System.Environment.MachineName;
            sqlcm.Parameters.Add("@processid", SqlDbType.VarChar).Value = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();

            DataSet ds = JalroTra.Sql.ExcuteReader(sqlcm);
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return null;
            else
                return ds;
        }

        /// <summary>
        /// Pairs each column with the same name in the target, so columns A and B give "A=A;B=B";
        /// the table's column names must therefore match the server table dmgiaupload.
        /// </summary>
        private void BulkUpload(DataTable dmgiaupload)
        {
            string columnMaps = string.Join(";", dmgiaupload.Columns.Cast<DataColumn>().Select(x => string.Format("{0}={0}", x.ColumnName)).ToArray());
            JalroTra.Sql.ExcuteBulkCopy("dmgiaupload", dmgiaupload, columnMaps);
        }

        public DataSet TaoCL1()
        {
            // Text command with positional arguments, so the order in the EXEC string, not the
            // parameter names, decides which procedure argument each value fills; it also sends
            // the current user id, and null is returned when the first result table is missing or
            // empty.
            SqlCommand sqlcm = new SqlCommand("EXEC [dbo].[Pelmetro_TinhCL] @Thang, @Nam, @Ma_kho, @Ma_dvcs, @Ma_vv, @Ma_vt, @Tk_vt, @User_id");
            sqlcm.Parameters.Add("@Thang", SqlDbType.Int).Value = StartUp._ky1;
            sqlcm.Parameters.Add("@Nam", SqlDbType.Int).Value = StartUp._nam1;
            sqlcm.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = StartUp._ma_kho;
            sqlcm.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp._ma_dvcs;
            sqlcm.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = StartUp._ma_vv;
            sqlcm.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = StartUp._ma_vt;
            sqlcm.Parameters.Add("@Tk_vt", SqlDbType.VarChar).Value = StartUp._tk_vt;
            sqlcm.Parameters.Add("@User_id", SqlDbType.Int).Value = User.M_User_Id;

            DataSet ds = JalroTra.Sql.ExcuteReader(sqlcm);
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return null;
            else
                return ds;
        }

        private DataSet TaoCL2()
        {
            // Creates two empty temp tables shaped like the listed ct70 columns plus a ten_vt
            // column typed from dmvt, in the same batch, so they exist while the numbered
            // procedure Pelmetro;5 runs and can be selected back afterward. Tables[0] is the error
            // list and Tables[1] the other list. Null is returned when the error list has no rows,
            // even if the second list has some.
            string sql = @"
                    SELECT ngay_ct, so_ct, ma_kho, ma_vt, lot_nbr, ma_vv, (select ten_vt from dmvt where 1 = 0) as ten_vt, tk_vt, ma_nx, tien_nt_x, tien_xuat
	                    INTO #PXHERRORLIST FROM ct70  WHERE 1 = 0

                    SELECT ngay_ct, so_ct, ma_kho, ma_vt, lot_nbr, ma_vv, (select ten_vt from dmvt where 1 = 0) as ten_vt, tk_vt, ma_nx, tien_nt_x, tien_xuat
	                    INTO #PXHLIST FROM ct70 WHERE 1 = 0

                    EXEC [dbo].[Pelmetro];5 @Period1, @Year1, @Ngay_ct1, @Ngay_ct2, @Ma_Kho, @Ma_dvcs, @Ma_vt,@Ma_vv, @ma_lot, @Nh_sc, @Dk_cl, @Tinh_giatb, @Tk_cl_vt_loc, @Advance;
                    
                    SELECT * FROM #PXHERRORLIST;
                    SELECT * FROM #PXHLIST;
                ";

            SqlCommand sqlcm = new SqlCommand(sql);
            sqlcm.CommandType = CommandType.Text;
            sqlcm.Parameters.Add("@Period1", SqlDbType.Int).Value = StartUp._ky1;
            sqlcm.Parameters.Add("@Year1", SqlDbType.Int).Value = StartUp._nam1;
            sqlcm.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = StartUp.Ngay_ct1;
            sqlcm.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = StartUp.Ngay_ct2;
            sqlcm.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = StartUp._ma_kho;
            sqlcm.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp._ma_dvcs;
            sqlcm.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = StartUp._ma_vt;
            sqlcm.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = StartUp._ma_vv;
            sqlcm.Parameters.Add("@Ma_lot", SqlDbType.VarChar).Value = StartUp._ma_lot;
            sqlcm.Parameters.Add("@Nh_sc", SqlDbType.VarChar).Value = StartUp._nh_sc;
            sqlcm.Parameters.Add("@Dk_cl", SqlDbType.VarChar).Value = StartUp._dk_cl;
            sqlcm.Parameters.Add("@Tinh_giatb", SqlDbType.VarChar).Value = StartUp._tinh_giatb;
            sqlcm.Parameters.Add("@Tk_cl_vt_loc", SqlDbType.VarChar).Value = StartUp._tk_cl_vt;
            sqlcm.Parameters.Add("@Advance", SqlDbType.VarChar).Value = "";

            DataSet ds = JalroTra.Sql.ExcuteReader(sqlcm);
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return null;
            else
                return ds;
        }

        
        /// <summary>
        /// Splits tbPN by distinct trimmed ma_vt into groups of at most ten codes and hands each
        /// group's rows to the shared solver together with one dmgiaupload table, which it then
        /// returns for upload. An empty tbPN yields no groups and an empty table with the upload
        /// schema.
        /// </summary>
        public DataTable Giaihe(DataTable tbPN)
        {
            // lay ra cac hang thay doi de giai he, update
            DataSet dsPN = JalroTra.Sql.ExcuteReader("SELECT * FROM dmgiaupload WHERE 1 = 0");
            // The WHERE 1 = 0 query returns no rows but the full dmgiaupload schema, so the filled
            // table lines up with the bulk copy target.
            DataTable dmgiaupload = dsPN.Tables[0];

            /* tach tung nhom giai he 
             *                     - do list ma hang se dai ra lam loi khi xu ly xml
             */
            List<string> maVtList = tbPN.Rows.Cast<DataRow>().Select(x => x["ma_vt"].ToString().Trim()).Distinct().ToList();

            // Sorting the DefaultView makes every ToTable copy below come out ordered by these six
            // columns.
            tbPN.DefaultView.Sort = "lot_nbr,ma_vv,ma_vt,ma_kho,ma_khon,ma_vv_n";

            // tach ra cac nhom mat hang
            string[] maVtItems = new string[10];
            int lenght = 0;
            // With 23 codes, i=0 copies codes 0 to 9 and sets i to 9, and the loop step makes it
            // 10. Then i=10 copies codes 10 to 19. At i=20 only 3 codes remain, so a new
            // three-slot array takes codes 20 to 22, i becomes 22 and the loop ends.
            for (int i = 0; i < maVtList.Count; i++)
            {
                if ((maVtList.Count() - i) > maVtItems.Length)
                    lenght = maVtItems.Length;
                else
                {
                    lenght = maVtList.Count() - i;
                    maVtItems = new string[lenght];
                }

                maVtList.CopyTo(i, maVtItems, 0, lenght);
                i = i + lenght - 1;     // tru 1 de ko nhay qua mathang

                if (lenght < maVtItems.Length)
                    maVtItems = maVtItems.Where((s, index) => index < lenght).ToArray();

                // Single quotes in codes are doubled so the RowFilter string literal stays valid;
                // codes X and Y give ma_vt IN ('X','Y').
                var whereinstr = string.Join("','", maVtItems.Select(x => x.Replace("'", "''")).ToArray());
                tbPN.DefaultView.RowFilter = string.Format("ma_vt IN ('{0}')", whereinstr);

                DataTable tbMatHangPN = tbPN.DefaultView.ToTable();
                // The same dmgiaupload table is passed for every group, and it is the table
                // returned at the end.
                giaiHPT.Giaihe(tbMatHangPN, dmgiaupload);
            }
            return dmgiaupload;
        }
    }
}
