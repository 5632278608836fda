/*
 * Merges two DataTables, decides through stored procedures whether a voucher record counts as
 * already used, removes one record's rows from a DataSet, and sends an electronic invoice. The
 * check and the send both read the shared static VoucherCode. The send also reads reUpdateNgayHT,
 * InvData, M_DATE_PH_HDDT and M_USER_ID, and adds to releasedCount. When a send fails under
 * partner 4 with reUpdateNgayHT set to 1, it writes a failure status back through Update_hddt.
 */
using FA11Einvoice;
using FastEInvoiceService;
using SmErrorLib;
using LorlaNor;
using JalroTra;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

namespace CALMEVIA
{
    public partial class CALMEVIA : StartupBase
    {
        #region Function

        /// <summary>
        /// Builds a table whose columns are the distinct name and type pairs of both inputs, then
        /// stacks da1's rows followed by da2's. For example, with 2 rows in da1 and 3 in da2, the
        /// result has 5 rows, and da2's rows sit at indexes 2 to 4.
        /// </summary>
        public static DataTable MergeDataTable(DataTable da1, DataTable da2)
        {
            DataTable myDataTable = new DataTable();
            DataTable tbCol = new DataTable();
            tbCol.Clear();
            tbCol.Columns.Add("name");
            tbCol.Columns.Add("type");
            foreach (DataColumn cols in da1.Columns)
            {
                string colsName = cols.ColumnName;
                string colsType = cols.DataType.ToString();
                DataRow newRow = tbCol.NewRow();
                newRow["name"] = colsName;
                newRow["type"] = colsType;
                tbCol.Rows.Add(newRow);
            }
            foreach (DataColumn cols in da2.Columns)
            {
                string colsName = cols.ColumnName;
                string colsType = cols.DataType.ToString();
                DataRow newRow = tbCol.NewRow();
                newRow["name"] = colsName;
                newRow["type"] = colsType;
                tbCol.Rows.Add(newRow);
            }
            DataView newView = new DataView(tbCol);
            // Passing true to ToTable keeps each name and type pair once, so a column with the
            // same type in both tables is created once. If the same name has two types, adding the
            // second column throws, the empty catch ignores it, and only one of the types is kept.
            DataTable distinctValues = newView.ToTable(true, "name", "type");
            for (int i = 0; i < distinctValues.Rows.Count; i++) // tao cot cho bang ma tran moi
            {
                try
                {
                    myDataTable.Columns.Add(distinctValues.Rows[i]["name"].ToString(), Type.GetType(distinctValues.Rows[i]["type"].ToString()));
                }
                catch (Exception)
                {
                }
            }
            // Every result row is created empty first, so the copy loops below can write by index;
            // any column a source table lacks stays DBNull in that table's rows.
            for (int i = 0; i < (da1.Rows.Count + da2.Rows.Count); i++)
            {
                DataRow newRow = myDataTable.NewRow();
                myDataTable.Rows.Add(newRow);
            }
            try
            {
                // Copies da1's row i into result row i, matching columns by name; an exception
                // ends this whole loop, not just the current cell.
                for (int i = 0; i < da1.Rows.Count; i++)
                {
                    foreach (DataColumn cols in da1.Columns)
                    {
                        foreach (DataColumn dr in myDataTable.Columns)
                        {
                            if (cols.ColumnName.Equals(dr.ColumnName))
                                myDataTable.Rows[i][cols.ColumnName] = da1.Rows[i][cols.ColumnName];
                        }
                    }
                }
            }
            catch (Exception)
            { }

            try
            {
                for (int i = 0; i < da2.Rows.Count; i++)
                {
                    foreach (DataColumn cols in da2.Columns)
                    {
                        foreach (DataColumn dr in myDataTable.Columns)
                        {
                            if (cols.ColumnName.Equals(dr.ColumnName))
                            {
                                // Equal types are copied as they are. Otherwise the value goes in
                                // as text for a string column or is parsed for a decimal column;
                                // any other target type leaves the cell empty. For example, a text
                                // value "12.5" becomes 12.5 in a decimal column, while unparsable
                                // text leaves DBNull.
                                if (cols.DataType.ToString() == dr.DataType.ToString())
                                    myDataTable.Rows[i + da1.Rows.Count][cols.ColumnName] = da2.Rows[i][cols.ColumnName];
                                else
                                {
                                    if (dr.DataType.ToString() == "System.String")
                                        myDataTable.Rows[i + da1.Rows.Count][cols.ColumnName] = da2.Rows[i][cols.ColumnName].ToString();
                                    else if (dr.DataType.ToString() == "System.Decimal")
                                    {
                                        try
                                        {
                                            myDataTable.Rows[i + da1.Rows.Count][cols.ColumnName] = decimal.Parse(da2.Rows[i][cols.ColumnName].ToString());
                                        }
                                        catch (Exception)
                                        { }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
            return myDataTable;
        }

        /// <summary>
        /// Returns the int scalar from CheckEditVoucher, then possibly from CheckEditVouchertt; the
        /// result stays 0 when VoucherCode matches neither list.
        /// </summary>
        public static int CheckPhanBo(string stt_rec)
        {
            int chuatonTai = 0;
            string ma_ct = VoucherCode;
            string ma_dmct = "PN1;PN9;HD9;PN2;PN6;HD1;HD2;PC1;BN1;PT1;BC1;PNG;PNA;PNB;PNC;HDM;HDA;HDB;HDX;PXF;PNF;HD5";//Check phiếu cha
            string ma_ct_ko_phanbo = "HD3;HD4;PN9;HD9;PC1;BN1;PT1;BC1;PXF";//Check phiếu xuất chiết khấu cho hóa đơn  || phiếu không phân bổ
            // Contains runs as a substring test against the semicolon-joined list, not as an exact
            // match on a single code.
            if (ma_dmct.Contains(ma_ct))
            {
                SqlCommand cmd = new SqlCommand("exec [dbo].[CheckEditVoucher] @stt_rec");
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
                chuatonTai = (int)Sql.ExcuteScalar(cmd);
            }
            // Codes that appear in both lists, such as PN9, HD9, PC1, BN1, PT1, BC1 and PXF, reach
            // this second check only if the first one returned 0.
            if (ma_ct_ko_phanbo.Contains(ma_ct) && chuatonTai == 0)
            {
                SqlCommand cmd = new SqlCommand("exec [dbo].[CheckEditVouchertt] @stt_rec");
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
                chuatonTai = (int)Sql.ExcuteScalar(cmd);
            }
            return chuatonTai;
        }

        private static void DropRowFromFrame(DataSet ds, string stt_rec)
        {
            try
            {
                // Null becomes an empty string, and single quotes are doubled so the value stays
                // one quoted literal inside the Select filter expression.
                string filterValue = (stt_rec ?? string.Empty).Replace("'", "''");
                if (ds.Tables[0].DefaultView.Count > 0)
                {
                    // Select first gathers the matches into an array, so removing rows in the loop
                    // does not change the collection being looped over.
                    DataRow[] xkRows = ds.Tables[0].Select("stt_rec='" + filterValue + "'");
                    foreach (DataRow xkRow in xkRows)
                        ds.Tables[0].Rows.Remove(xkRow);
                }
                if (ds.Tables[1].DefaultView.Count > 0)
                {
                    DataRow[] ctRows = ds.Tables[1].Select("stt_rec='" + filterValue + "'");
                    foreach (DataRow ctRow in ctRows)
                        ds.Tables[1].Rows.Remove(ctRow);
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller carries on with whatever rows
                // were already removed.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// ProcessInvoice reports success through its out flag, and each success adds one to the
        /// shared releasedCount.
        /// </summary>
        private static void SendElectronicInvoice(string stt_rec, int st, System.Security.Cryptography.X509Certificates.X509Certificate2 chung_thuc)
        {
            bool isSucceed;
            ProcessInvoice(stt_rec, st, chung_thuc, out isSucceed);
            if (isSucceed) releasedCount++;
            // The failure write-back only runs under partner 4 with reUpdateNgayHT equal to 1. It
            // clears the form, serial and number fields and sets @isNotSuccess to true.
            if (!isSucceed && FA11Einvoice.EInfo.Partner == 4 && reUpdateNgayHT == 1)
            {
                var cmd = new SqlCommand();
                cmd.CommandText = "Update_hddt";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = VoucherCode;
                cmd.Parameters.Add("@mau_hddt", SqlDbType.VarChar).Value = string.Empty;
                cmd.Parameters.Add("@so_seri_hddt", SqlDbType.VarChar).Value = string.Empty;
                cmd.Parameters.Add("@so_ct_hddt", SqlDbType.VarChar).Value = string.Empty;
                cmd.Parameters.Add("@update_ngay_ht", SqlDbType.Int).Value = reUpdateNgayHT;
                cmd.Parameters.Add("@ngay_ph_hddt", SqlDbType.VarChar).Value = M_DATE_PH_HDDT.ToString("yyyyMMdd");
                // Reads the first row of InvData.TablePH, so that table must hold at least one row
                // when a send fails.
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                cmd.Parameters.Add("@Sl_in", SqlDbType.Int).Value = 1;
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_USER_ID;
                cmd.Parameters.Add("@tinh_trang_hddt", SqlDbType.Int).Value = 1;
                cmd.Parameters.Add("@ma_ncc", SqlDbType.Int).Value = FA11Einvoice.EInfo.Partner;
                cmd.Parameters.Add("@ngay_hddt", SqlDbType.VarChar).Value = string.Empty;
                cmd.Parameters.Add("@isNotSuccess", SqlDbType.Bit).Value = true;
                // The parameter is added only when the column exists, and it is true only when the
                // trimmed value of the first default-view row is exactly "1".
                if (InvData.TablePH.Columns.Contains("drd_hddt"))
                    cmd.Parameters.Add("@drd_hddt", SqlDbType.Bit).Value = InvData.TablePH.DefaultView[0]["drd_hddt"].ToString().Trim() == "1" ? true : false;
                Sql.ExcuteNonQuery(cmd);
            }
        }

        #endregion
    }
}
