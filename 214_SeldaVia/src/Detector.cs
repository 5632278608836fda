/*
 * Validates an imported invoice and fills lookup codes into it. Table 0 of the wrapped DataSet
 * holds the header and table 1 holds the detail lines. CheckHash and CheckInvoice return false to
 * stop the import, asking the user with Yes/No prompts that default to No. DetectVT and DetectDV
 * write customer and item codes back into the same tables. The item and description lookups create
 * a temp table on one open connection, bulk copy the detail rows into it and call a stored
 * procedure on that same connection, since the temp table exists only in that session.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using DalnoLio;
using static SeldaVia.Ult;

namespace SeldaVia
{
    sealed class Detector
    {
        internal static string[] ds_tchat_ck = "3,4".Split(',');
        private static string[] Ma_ct_suatien = "PNA;PNB;PNG;PNF;HD5".Split(';');
        /// <summary>
        /// Runs once, before the type is first used, and narrows the list to "3" when the
        /// M_IMEX_HDDV_TCHAT4 variable is "0".
        /// </summary>
        static Detector()
        {
            if(Sys.Var["M_IMEX_HDDV_TCHAT4"].ToString() == "0") ds_tchat_ck = "3".Split(',');
        }

        DataSet dsData = null;
        public Detector(DataSet ds)
        {
            dsData = ds;
        }

        /// <summary>
        /// All hashes are joined with ';' into one varchar parameter. If the procedure returns no
        /// rows the import proceeds. Otherwise the first row's date and number are shown, and the
        /// method returns true only when the user answers Yes.
        /// </summary>
        internal bool CheckHash(string[] ds_hash_inv)
        {
            var cmd = new SqlCommand("EXEC [CheckInvHash] @Hash; ");
            cmd.Parameters.Add("@Hash", SqlDbType.VarChar).Value = string.Join(";", ds_hash_inv);
            var tblAll = Sql.ExcuteReader(cmd, true);
            if (tblAll == null || tblAll.Tables.Count == 0 || tblAll.Tables[0].Rows.Count == 0) return true;
            var row = tblAll.Tables[0].Rows[0];
            var ngay_ct = string.Format("{0:dd-MM-yyyy}", row["ngay_ct"]);
            var so_ct = row["so_ct"].ToString().Trim();
            var rs = Msg.Show(8080, string.Format("Chứng từ ngày [{0}], số [{1}] đã import hoá đơn này, có import lại không?", ngay_ct, so_ct), MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No);
            return rs == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Only the first header row is checked, and an empty header table passes. The tax code
        /// check runs first, and the date check is skipped if it fails. ngay_ct0 must hold a
        /// DateTime, or the cast throws.
        /// </summary>
        internal bool CheckInvoice()
        {
            var tblct = dsData.Tables[0];
            var tblDetail = dsData.Tables[1];
            if (tblct.Rows.Count == 0) return true;
            var row = tblct.Rows[0];
            var mst = row["mst_inv"].ToString().Trim();
            if (!CheckMst(mst)) return false;

            var ma_ct = row["ma_ct"].ToString().Trim();
            var ngay_ct0 = (DateTime)row["ngay_ct0"];
            if (!CheckVoucherOutofDate(ma_ct, ngay_ct0)) return false;
            return true;
        }

        /// <summary>
        /// GetMstInfo yields key/value rows read by column 1. With no info the code passes. A
        /// missing "status" key is an error, and status "00" passes. Any other status prompts with
        /// the tinh_trang value, or a default text if that key is absent.
        /// </summary>
        private bool CheckMst(string mst)
        {
            var tbl = Sys.Func.GetMstInfo(mst);
            if (tbl == null || tbl.Rows.Count == 0) return true;
            var row = tbl.Rows.Cast<DataRow>().FirstOrDefault(x => "status".Equals(x["key"].ToString(), StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                Msg.Show(8001, string.Format("Mã số thuế [{0}] không hợp lệ!", mst));
                return false;
            }
            var status = row[1].ToString().Trim();
            if (status == "00") return true;

            row = tbl.Rows.Cast<DataRow>().FirstOrDefault(x => "tinh_trang".Equals(x["key"].ToString(), StringComparison.OrdinalIgnoreCase));
            var tinh_trang = "không hợp lệ";
            if (row != null) tinh_trang = row[1].ToString().Trim();
            var rs = Msg.Show(8002, string.Format("Mã số thuế [{0}] là '[{1}]'!", mst, tinh_trang), MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No);
            return rs == MessageBoxResult.Yes;
        }

        /// <summary>
        /// The check applies only when ma_ct occurs as a substring of M_LIST_INPUT_VC, and an empty
        /// M_MONTH_OFD disables it. The cutoff is the first day of the current month minus the
        /// given months: with 3 months and today in month M, invoices dated before the 1st of month
        /// M-3 are out of date. M_AC_MONTH_OFD "2" blocks them, "1" asks, and any other value lets
        /// them through.
        /// </summary>
        public bool CheckVoucherOutofDate(string ma_ct, DateTime ngay_ct0)
        {
            if (!Sys.Var["M_LIST_INPUT_VC"].ToString().Contains(ma_ct)) return true;
            var M_MONTH_OFD = Sys.Option["M_MONTH_OFD"].ToString();
            if (M_MONTH_OFD == "") return true;
            var months = Sys.Data.TryToInt(M_MONTH_OFD);
            var now = DateTime.Now;
            var startLastMonth = new DateTime(now.Year, now.Month, 1).AddMonths(-months);
            var ngay_ct = ngay_ct0;
            if (startLastMonth > ngay_ct)
            {
                switch (Sys.Option["M_AC_MONTH_OFD"].ToString())
                {
                    case "2":
                        {
                            Msg.Show(8003, "Hóa đơn đã quá hạn ["+M_MONTH_OFD+"] tháng, không import được!");
                            return false;
                        }
                    case "1":
                        {
                            var rs = Msg.Show(8004, "Hóa đơn đã quá hạn [" + M_MONTH_OFD + "] tháng, có import không?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No);
                            return rs == MessageBoxResult.Yes;
                        }
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the customer from the header, then the item codes in the details. DetectDV below
        /// fills only the customer.
        /// </summary>
        internal void DetectVT()
        {
            Detect_Ma_kh();
            Detect_Ma_vt();
        }
        internal void DetectDV()
        {
            Detect_Ma_kh();
        }
        /// <summary>
        /// Finds an active customer with the header's tax code whose ma_dvcs is empty or lists the
        /// current unit in a comma-separated list. The first match's code and names are written
        /// into the header row, which must have those three columns. With no match the row is left
        /// unchanged.
        /// </summary>
        void Detect_Ma_kh()
        {
            var tblct = dsData.Tables[0];
            if (tblct.Rows.Count == 0 || !tblct.Columns.Contains("mst_inv")) return;
            var row = tblct.Rows[0];
            var mst = row["mst_inv"].ToString().Trim();
            var cmd = new SqlCommand("SELECT ma_kh, ten_kh, ten_kh2 FROM dmkh WHERE ma_so_thue = @Mst and status = 1 AND (ISNULL(ma_dvcs, '') = '' OR dbo.InList2(@Ma_dvcs, ma_dvcs, ',') = 1)");
            cmd.Parameters.Add("@Mst", SqlDbType.VarChar).Value = mst;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs.Trim();
            var newDs = Sql.ExcuteReader(cmd, true);
            if (newDs != null && newDs.Tables.Count > 0 && newDs.Tables[0].Rows.Count > 0)
            {
                var newTbl = newDs.Tables[0];
                var newRow = newTbl.Rows[0];
                row["ma_kh"] = newRow["ma_kh"];
                row["ten_kh"] = newRow["ten_kh"];
                row["ten_kh2"] = newRow["ten_kh2"];
            }
        }
        #region Fill data to detail

        /// <summary>
        /// Nothing is done when Imex.Ma_ct is "PN3" or the lookup returns no rows.
        /// </summary>
        void Detect_Ma_vt()
        {
            if (Imex.Ma_ct == "PN3") return;
            var tblct = dsData.Tables[1];
            var dsInv = GetDetectMa_vt(tblct);
            if (dsInv == null || dsInv.Tables.Count == 0 || dsInv.Tables[0].Rows.Count == 0) return;
            try
            {

                var tblInv = dsInv.Tables[0];
                // FindRows needs the view sorted on stt_rec0, the key used to pair each detail
                // line with its lookup result.
                tblInv.DefaultView.Sort = "stt_rec0";
                // Only columns present in both tables are copied, so extra result columns are
                // ignored.
                var fields = tblInv.Columns.Cast<DataColumn>()
                            .Where(a => tblct.Columns.Contains(a.ColumnName))
                            .Select(b => b.ColumnName)
                            .ToArray();
                foreach (DataRow row in tblct.Rows)
                {
                    var invRows = tblInv.DefaultView.FindRows(row["stt_rec0"]);
                    if (invRows.Length == 0) continue;
                    foreach (var field in fields) row[field] = invRows[0][field];
                    // ma_kho_i is taken from the result's ma_kho_def rather than from a same-named
                    // column.
                    if (tblct.Columns.Contains("ma_kho_i")) row["ma_kho_i"] = invRows[0]["ma_kho_def"];
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The temp table gets the ct71inv columns that the detail table also has, excluding ma_vt.
        /// WHERE 1 = 0 creates it empty but with the ct71inv column types. Mappings match columns
        /// by name, so column order in tbl does not matter. Any exception returns null, and callers
        /// treat that as no result.
        /// </summary>
        public DataSet GetDetectMa_vt(DataTable tbl)
        {
            try
            {
                var mConn = GetConnection();

                var strArr = Sql.Schema.GetFieldList("ct71inv").Where(x => "ma_vt".Equals(x, StringComparison.OrdinalIgnoreCase) == false && tbl.Columns.Contains(x)).ToArray();
                var tmpSql = "SELECT " + string.Join(",", strArr) + " INTO #ItemInvTmp FROM ct71inv WHERE 1 = 0";
                using (var cmd = new SqlCommand(tmpSql, mConn)) { cmd.CommandTimeout = 15 * 60 * 1000; cmd.ExecuteNonQuery(); }
                using (var importToSql = new SqlBulkCopy(mConn))
                {
                    importToSql.BatchSize = 100;
                    importToSql.BulkCopyTimeout = 9000000;
                    importToSql.DestinationTableName = "#ItemInvTmp";
                    foreach (var c in strArr) importToSql.ColumnMappings.Add(c, c);
                    importToSql.WriteToServer(tbl);
                }
                var mCmd = new SqlCommand("EXEC [dbo].[GetDetectInvCode]", mConn);

                var da = new SqlDataAdapter(mCmd);
                var newDs = new DataSet();
                da.Fill(newDs);
                mConn.Close();
                return newDs;
            }
            catch (Exception)
            {
                return null;

            }
        }

        #endregion

        #region Fill data to DIEN GIAI

        /// <summary>
        /// Works the same way as Detect_Ma_vt, but gets description fields from
        /// GetDetectInvDescription and does no PN3 or warehouse handling.
        /// </summary>
        void Detect_Dien_giai()
        {
            var tblct = dsData.Tables[1];
            var dsInv = GetDetectDien_giai(tblct);
            if (dsInv == null || dsInv.Tables.Count == 0 || dsInv.Tables[0].Rows.Count == 0) return;
            try
            {

                var tblInv = dsInv.Tables[0];
                tblInv.DefaultView.Sort = "stt_rec0";
                string[] fields = tblInv.Columns.Cast<DataColumn>()
                            .Where(a => tblct.Columns.Contains(a.ColumnName))
                            .Select(b => b.ColumnName)
                            .ToArray();
                foreach (DataRow row in tblct.Rows)
                {
                    var invRows = tblInv.DefaultView.FindRows(row["stt_rec0"]);
                    if (invRows.Length == 0) continue;
                    foreach (string field in fields) row[field] = invRows[0][field];
                }
            }
            catch (Exception) { }
        }

        public DataSet GetDetectDien_giai(DataTable tbl)
        {
            try
            {
                SqlConnection mConn = GetConnection();

                // Unlike the item lookup, ma_vt is not excluded here.
                string[] strArr = Sql.Schema.GetFieldList("ct31inv").Where(x => tbl.Columns.Contains(x)).ToArray();
                string tmpSql = "SELECT " + string.Join(",", strArr) + " INTO #ItemInvTmp FROM ct31inv WHERE 1 = 0";
                using (var cmd = new SqlCommand(tmpSql, mConn)) { cmd.CommandTimeout = 15 * 60 * 1000; cmd.ExecuteNonQuery(); }
                using (var importToSql = new SqlBulkCopy(mConn))
                {
                    importToSql.BatchSize = 100;
                    importToSql.BulkCopyTimeout = 9000000;
                    importToSql.DestinationTableName = "#ItemInvTmp";
                    foreach (string c in strArr) importToSql.ColumnMappings.Add(c, c);
                    importToSql.WriteToServer(tbl);
                }
                SqlCommand mCmd = new SqlCommand("EXEC [dbo].[GetDetectInvDescription]", mConn);
                SqlDataAdapter da = new SqlDataAdapter(mCmd);
                DataSet newDs = new DataSet();
                da.Fill(newDs);
                mConn.Close();
                return newDs;
            }
            catch (Exception)
            {
                return null;

            }
        }

        #endregion

        /// <summary>
        /// Each call opens a new connection, and the caller is responsible for closing it.
        /// </summary>
        private SqlConnection GetConnection()
        {
            var conn = new SqlConnection(StartupBase.SysObj.M_ConnectString);
            conn.Open();
            return conn;
        }
        /// <summary>
        /// 0: Không kiểm tra, 1: tổng tiền không khớp
        /// </summary>
        internal static int CheckSuatien(DataTable tbl)
        {
            if (!Ma_ct_suatien.Any(x => x == Imex.Ma_ct)) return 0;
            if (tbl == null || tbl.Rows.Count == 0) return 0;
            string field_sl = "so_luong", field_gia = "gia0", field_tien = "tien0";

            if (Imex.Ma_ct == "PNF") { field_gia = "gia2"; field_tien = "tien2"; }
            if (Imex.Ma_ct == "HD5") { field_gia = "gia"; field_tien = "tien2"; }
            try
            {
                if (tbl.Rows.Cast<DataRow>().Any(x =>
                {
                    decimal sl = Sys.Data.ToDec(x[field_sl]);
                    decimal gia = Sys.Data.ToDec(x[field_gia]);
                    decimal tien = Sys.Data.ToDec(x[field_tien]);
                    return (sl * gia) != tien;
                })) return 1;
            }
            catch (Exception) { }
            return 0;
        }
    }
}
