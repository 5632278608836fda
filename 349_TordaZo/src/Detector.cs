/*
 * Checks and fills in an imported invoice held in a DataSet, where table 0 has the header row and
 * table 1 has the detail lines. The check methods return true to let the import go on; some decide
 * alone and some ask the user with a Yes/No box. The detect methods query the database and write
 * customer or item values back into the rows. For items, the detail table is bulk-copied into a
 * session temp table on one open connection, and then a stored procedure on that same connection
 * returns the matches, keyed by stt_rec0. The static CheckSuatien checks that quantity times price
 * equals amount for a fixed set of voucher codes.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;

using JalroTra;
using System.Data.SqlClient;

namespace TordaZo
{
    internal sealed class Detector
    {
        /// <summary>
        /// Table 0 holds the header and table 1 holds the detail lines; every method that reads
        /// this indexes the tables directly, so both tables must exist.
        /// </summary>
        DataSet dsData;
        /// <summary>
        /// Static, so all instances share it. The constructor overwrites it with the single code
        /// "3" when the system variable is "0", and nothing here sets it back, so the narrowed
        /// value stays for later instances.
        /// </summary>
        internal static string[] ds_tchat_ck = "3,4".Split(',');
        public Detector(DataSet ds)
        {
            dsData = ds;

            if (StartupBase.SysObj.GetSysVar("M_IMEX_HDDV_TCHAT4").ToString() == "0")
            {
                string xxx = "3";
                ds_tchat_ck = xxx.Split(',');
            }
        }

        /// <summary>
        /// The hashes are joined with ';' (for example {"a","b"} becomes "a;b"). If the procedure
        /// returns no row, the invoice counts as not yet imported and the method returns true.
        /// Otherwise the box shows the date and number of the first earlier voucher, and the method
        /// returns true only when the user answers Yes.
        /// </summary>
        internal bool CheckHash(string[] ds_hash_inv)
        {
            var cmd = new SqlCommand("EXEC [CheckInvHash] @Hash; ");
            cmd.Parameters.Add("@Hash", SqlDbType.VarChar).Value = string.Join(";", ds_hash_inv);

            var dsInv = Sql.ExcuteReader(cmd, true);
            if (dsInv == null || dsInv.Tables.Count == 0 || dsInv.Tables[0].Rows.Count == 0)
            {
                return true;
            }

            var dr = dsInv.Tables[0].Rows[0];
            var ngay_ct = string.Format("{0:dd-MM-yyyy}", dr["ngay_ct"]);
            var so_ct = dr["so_ct"].ToString().Trim();

            MessageBoxResult rs = Ult.Msg.Show(8080, $"Chứng từ ngày [{ngay_ct}], số [{so_ct}] đã import hoá đơn này, có import lại không?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            return rs == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Reads only the first header row and runs the tax-code check and then the date check,
        /// stopping at the first one that returns false. An empty header table returns true.
        /// ngay_ct0 must hold a DateTime, or the cast throws.
        /// </summary>
        internal bool CheckInvoice()
        {
            var tblCt = dsData.Tables[0];
            var tblCt71 = dsData.Tables[1];

            if (tblCt.Rows.Count == 0)
                return true;

            var dr = tblCt.Rows[0];

            // Check MST
            string mst = dr["mst_inv"].ToString().Trim();
            if (!CheckMst(mst))
                return false;

            // Check ngay ct
            string ma_ct = dr["ma_ct"].ToString().Trim();
            DateTime ngay_ct0 = (DateTime)dr["ngay_ct0"];
            if (!CheckVoucherOutofDate(ma_ct, ngay_ct0))
                return false;

            return true;
        }

        /// <summary>
        /// The lookup returns key/value rows, and each value is read from column index 1. If the
        /// lookup finds nothing, the method returns true. If there is no "status" row, it shows an
        /// error and returns false. Status "00" returns true. Any other status shows the
        /// "tinh_trang" text, or a default text when that row is missing, and the method returns
        /// the user's Yes/No.
        /// </summary>
        private bool CheckMst(string mst)
        {
            var tblInv = Sys.Func.GetMstInfo(mst);
            if (tblInv == null || tblInv.Rows.Count == 0)
            {
                return true;
            }

            DataRow drr = tblInv.Rows.Cast<DataRow>().FirstOrDefault(x => "status".Equals(x["key"].ToString(), StringComparison.OrdinalIgnoreCase));
            if (drr == null)
            {
                Ult.Msg.Show(8001, string.Format("Mã số thuế [{0}] không hợp lệ!", mst));
                return false;
            }
            string status = drr[1].ToString().Trim();
            if (status == "00")
            {
                return true;
            }

            drr = tblInv.Rows.Cast<DataRow>().FirstOrDefault(x => "tinh_trang".Equals(x["key"].ToString(), StringComparison.OrdinalIgnoreCase));
            string ten = "không hợp lệ";
            if (drr != null)
            {
                ten = drr[1].ToString().Trim();
            }

            MessageBoxResult rs = Ult.Msg.Show(8002, string.Format("Mã số thuế [{0}] là '[{1}]'!", mst, ten), MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            return rs == MessageBoxResult.Yes;
        }


        /// <summary>
        /// Applies only when ma_ct appears inside the M_LIST_INPUT_VC text; this is a substring
        /// test, not a list match. An empty M_MONTH_OFD turns the check off.
        /// </summary>
        public bool CheckVoucherOutofDate(string ma_ct, DateTime ngay_ct0)
        {
            if (Sys.Var["M_LIST_INPUT_VC"].ToString().Contains(ma_ct) == false)
                return true;

            var month_ofd = Sys.Option["M_MONTH_OFD"].ToString();
            if (month_ofd == "")
                return true;

            var m_month_ofd = Sys.Data.TryToInt(month_ofd);
            // The cutoff is day 1 of the current month minus N months. For example, with N = 2 and
            // the current month M, any document dated before day 1 of month M-2 is overdue.
            DateTime date_ofd = (new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1)).AddMonths(-m_month_ofd);
            if (date_ofd > ngay_ct0)
            {
                // A setting of "2" blocks the import, "1" asks the user, and any other value lets
                // an overdue invoice through.
                switch (Sys.Option["M_AC_MONTH_OFD"].ToString())
                {
                    case "2":
                        Ult.Msg.Show(8003, "Hóa đơn đã quá hạn [" + month_ofd + "] tháng, không import được!");
                        return false;

                    case "1":
                        MessageBoxResult rs = Ult.Msg.Show(8004, "Hóa đơn đã quá hạn [" + month_ofd + "] tháng, có import không?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                        return rs == MessageBoxResult.Yes;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the customer first and then the item codes; DetectDV only fills the customer.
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
        /// Matches active customers by the header's tax code and copies the first match into ma_kh,
        /// ten_kh and ten_kh2, so the header must have those columns. When nothing matches, the
        /// fields are left as they are.
        /// </summary>
        private void Detect_Ma_kh()
        {
            var tblCt = dsData.Tables[0];
            if (tblCt.Rows.Count == 0 || !tblCt.Columns.Contains("mst_inv"))
            {
                return;
            }

            var dr = tblCt.Rows[0];

            string mst = dr["mst_inv"].ToString().Trim();
            var cmd = new SqlCommand("SELECT ma_kh, ten_kh, ten_kh2 FROM dmkh WHERE ma_so_thue = @Mst and status = 1");
            cmd.Parameters.Add("@Mst", SqlDbType.VarChar).Value = mst;
            var ds = Sql.ExcuteReader(cmd, true);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                DataRow dr1 = ds.Tables[0].Rows[0];
                dr["ma_kh"] = dr1["ma_kh"];
                dr["ten_kh"] = dr1["ten_kh"];
                dr["ten_kh2"] = dr1["ten_kh2"];
            }
        }

        private void Detect_Ma_vt()
        {
            var tblct = dsData.Tables[1];

            var ds = GetDetectMa_vt(tblct);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return;
            }

            try
            {
                var tbl = ds.Tables[0];
                // FindRows searches on the view's sort key, so the sort must be set to stt_rec0
                // before any lookup.
                tbl.DefaultView.Sort = "stt_rec0";
                // Only columns found in both the result and the detail table are copied back, so
                // extra result columns are ignored.
                string[] colName = tbl.Columns.Cast<DataColumn>().Where(a => tblct.Columns.Contains(a.ColumnName)).Select(b => b.ColumnName).ToArray();

                foreach (DataRow row in tblct.Rows)
                {
                    var ff = tbl.DefaultView.FindRows(row["stt_rec0"]);
                    if (ff.Length != 0)
                    {
                        foreach (string c in colName)
                        {
                            row[c] = ff[0][c];
                        }

                        if (tblct.Columns.Contains("ma_kho_i"))
                        {
                            // The detail warehouse is taken from the result's ma_kho_def column,
                            // not from a column of the same name.
                            row["ma_kho_i"] = ff[0]["ma_kho_def"];
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds an empty temp table with the column types of ct71inv, limited to the columns the
        /// detail table also has, with ma_vt left out. Because a # table lives only for its
        /// session, the bulk copy and the procedure must run on this same open connection, in this
        /// order. The method returns null if any step throws.
        /// </summary>
        public DataSet GetDetectMa_vt(DataTable tbl)
        {
            try
            {
                SqlConnection cnn = GetConnection();

                string[] fieldsNotInTable = Sql.Schema.GetFieldList("ct71inv").Where(x => !"ma_vt".Equals(x, StringComparison.OrdinalIgnoreCase) && tbl.Columns.Contains(x)).ToArray();
                // WHERE 1 = 0 copies the column structure without copying any rows.
                var sql = $"SELECT {string.Join(",", fieldsNotInTable)} INTO #ItemInvTmp FROM ct71inv WHERE 1 = 0";
                using (SqlCommand cmd = new SqlCommand(sql, cnn))
                {
                    cmd.CommandTimeout = 900 * 1000;
                    cmd.ExecuteNonQuery();
                }

                using (var copy = new SqlBulkCopy(cnn))
                {
                    copy.BatchSize = 100;
                    copy.BulkCopyTimeout = 9000 * 1000;
                    copy.DestinationTableName = "#ItemInvTmp";

                    // Columns are mapped by name, so the order of the detail table's columns does
                    // not matter.
                    foreach (var name in fieldsNotInTable)
                    {
                        copy.ColumnMappings.Add(name, name);
                    }

                    copy.WriteToServer(tbl);
                }


                // Detect
                SqlCommand myCommand = new SqlCommand("EXEC [dbo].[GetDetectInvCode]", cnn);
                SqlDataAdapter myDA = new SqlDataAdapter(myCommand);

                DataSet myDataSet = new DataSet();

                myDA.Fill(myDataSet);
                cnn.Close();

                return myDataSet;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Works like Detect_Ma_vt but against the description procedure, and it does not set a
        /// warehouse.
        /// </summary>
        private void Detect_Dien_giai()
        {
            var tblct = dsData.Tables[1];

            var ds = GetDetectDien_giai(tblct);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return;
            }

            try
            {
                var tbl = ds.Tables[0];
                tbl.DefaultView.Sort = "stt_rec0";
                string[] colName = tbl.Columns.Cast<DataColumn>().Where(a => tblct.Columns.Contains(a.ColumnName)).Select(b => b.ColumnName).ToArray();

                foreach (DataRow row in tblct.Rows)
                {
                    var ff = tbl.DefaultView.FindRows(row["stt_rec0"]);
                    if (ff.Length != 0)
                    {
                        foreach (string c in colName)
                        {
                            row[c] = ff[0][c];
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same steps as GetDetectMa_vt, but it uses ct31inv as the column source and keeps ma_vt
        /// among the copied columns.
        /// </summary>
        public DataSet GetDetectDien_giai(DataTable tbl)
        {
            try
            {
                SqlConnection cnn = GetConnection();

                string[] fieldsInTable = Sql.Schema.GetFieldList("ct31inv").Where(x => tbl.Columns.Contains(x)).ToArray();
                var sql = $"SELECT {string.Join(",", fieldsInTable)} INTO #ItemInvTmp FROM ct31inv WHERE 1 = 0";
                using (SqlCommand cmd = new SqlCommand(sql, cnn))
                {
                    cmd.CommandTimeout = 900 * 1000;
                    cmd.ExecuteNonQuery();
                }

                using (var copy = new SqlBulkCopy(cnn))
                {
                    copy.BatchSize = 100;
                    copy.BulkCopyTimeout = 9000 * 1000;
                    copy.DestinationTableName = "#ItemInvTmp";

                    foreach (var name in fieldsInTable)
                    {
                        copy.ColumnMappings.Add(name, name);
                    }

                    copy.WriteToServer(tbl);
                }

                // Detect
                SqlCommand myCommand = new SqlCommand("EXEC [dbo].[GetDetectInvDescription]", cnn);
                SqlDataAdapter myDA = new SqlDataAdapter(myCommand);

                DataSet myDataSet = new DataSet();

                myDA.Fill(myDataSet);
                cnn.Close();

                return myDataSet;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns a connection that is already open; the caller must close it when done.
        /// </summary>
        private SqlConnection GetConnection()
        {
            SqlConnection Conn = new SqlConnection(StartupBase.SysObj.M_ConnectString);
            Conn.Open();
            return Conn;
        }

        static string[] Ma_ct_suatien = "PNA;PNB;PNG;PNF;HD5".Split(';');
        /// <summary>
        /// Returns 1 if any row's quantity times price differs from its amount, and 0 otherwise. It
        /// also returns 0 when the current voucher code is not in the list, when the table is
        /// empty, or when reading the rows throws. For example, 3 × 10 against 31 gives 1. The
        /// comparison is exact, so any rounding difference counts as a mismatch.
        /// </summary>
        internal static int CheckSuatien(DataTable tbl)
        {
            if (!Ma_ct_suatien.Any(x => x == Imex.Ma_ct))
            {
                return 0;
            }

            if (tbl == null || tbl.Rows.Count == 0)
            {
                return 0;
            }

            string field_sl = "so_luong";
            string field_gia = "gia0";
            string field_tien = "tien0";

            // PNF reads price and amount from gia2 and tien2, and HD5 reads them from gia and
            // tien2; every other listed code uses gia0 and tien0.
            if (Imex.Ma_ct == "PNF")
            {
                field_gia = "gia2";
                field_tien = "tien2";
            }

            if (Imex.Ma_ct == "HD5")
            {
                field_gia = "gia";
                field_tien = "tien2";
            }

            try
            {
                if (tbl.Rows.Cast<DataRow>().Any(x => {
                    var pSoLuong = Sys.Data.ToDec(x[field_sl]);
                    var pGia = Sys.Data.ToDec(x[field_gia]);
                    var pTien = Sys.Data.ToDec(x[field_tien]);
                    return pSoLuong * pGia != pTien;
                }))
                {
                    return 1;
                }
                return 0;
            }
            catch (Exception)
            {
            }
            return 0;

        }
    }
}
