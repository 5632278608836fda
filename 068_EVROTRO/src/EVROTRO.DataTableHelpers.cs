/*
 * Holds static DataTable and DataSet helpers for the EVROTRO startup class. MergeDataTable builds
 * one table whose columns are the union of two tables' columns and whose rows are the first
 * table's rows followed by the second's. CheckPhanBo picks one or two stored procedures by the
 * current voucher code M_MA_CT and returns the integer they report for a voucher record.
 * DropRowFromFrame removes a record's rows from the first two tables of a data set and logs any
 * error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using JalroTra;
using System.Windows.Controls;
using SmErrorLib;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using FastEInvoiceService;
using System.Security.Cryptography;
using SysLib;
using Sql = JalroTra.Sql;

namespace EVROTRO
{
	public partial class EVROTRO : JalroTra.StartupBase
	{
        /// <summary>
        /// Works in three passes: it builds the column set, then adds empty rows, then copies
        /// values by matching column names. Most exceptions are caught and ignored, so a table is
        /// still returned, though some cells may be blank.
        /// </summary>
        public static System.Data.DataTable MergeDataTable(System.Data.DataTable da1, System.Data.DataTable da2)
        {
            DataTable tableFinal = new DataTable();
            // This scratch table holds name and type pairs from both inputs and is used only to
            // work out the distinct column set.
            DataTable tableinfor = new DataTable();
            tableinfor.Clear();
            tableinfor.Columns.Add("name");
            tableinfor.Columns.Add("type");
            foreach (DataColumn column in da1.Columns)
            {
                string name = column.ColumnName;
                string type = column.DataType.ToString();
                DataRow row = tableinfor.NewRow();
                row["name"] = name;
                row["type"] = type;
                tableinfor.Rows.Add(row);
            }

            foreach (DataColumn column in da2.Columns)
            {
                string name = column.ColumnName;
                string type = column.DataType.ToString();
                DataRow row = tableinfor.NewRow();
                row["name"] = name;
                row["type"] = type;
                tableinfor.Rows.Add(row);
            }
            DataView list10 = new DataView(tableinfor);
            // ToTable with distinct set to true drops pairs that repeat exactly. A name in both
            // inputs with different types still gives two pairs. The first, from da1, is added,
            // and the second throws on Add and is skipped by the catch below, so da1's type wins.
            DataTable t10 = list10.ToTable(true, "name", "type");


            for (int i = 0; i < t10.Rows.Count; i++)
            {
                try
                {
                    tableFinal.Columns.Add(t10.Rows[i]["name"].ToString(), Type.GetType(t10.Rows[i]["type"].ToString()));

                }
                catch (Exception)
                {

                }

            }
            // Creates one empty row per source row. With 3 rows in da1 and 2 in da2 the result has
            // 5 rows, and da2's row 0 lands at index 3.
            for (int i = 0; i < da1.Rows.Count + da2.Rows.Count; i++)
            {
                DataRow row = tableFinal.NewRow();
                tableFinal.Rows.Add(row);
            }


            // Each try wraps a whole copy loop, so one failing assignment stops copying the
            // remaining rows of that input.
            try
            {
                for (int i = 0; i < da1.Rows.Count; i++)
                {
                    foreach (DataColumn column in da1.Columns)
                    {
                        foreach (DataColumn columnn in tableFinal.Columns)
                        {
                            if (column.ColumnName.Equals(columnn.ColumnName))
                                tableFinal.Rows[i][column.ColumnName] = (da1.Rows[i][column.ColumnName]);

                        }
                    }




                }
            }
            catch (Exception)
            {

            }


            try
            {
                for (int i = 0; i < da2.Rows.Count; i++)
                {
                    foreach (DataColumn column in da2.Columns)
                    {
                        foreach (DataColumn columnn in tableFinal.Columns)
                        {
                            if (column.ColumnName.Equals(columnn.ColumnName))
                            {
                                // If da2's column type differs from the column kept from da1, the
                                // value is converted to a string or parsed as a decimal. A failed
                                // parse, or any other target type, leaves that cell empty.
                                if (column.DataType.ToString() == columnn.DataType.ToString())
                                    tableFinal.Rows[i + da1.Rows.Count][column.ColumnName] = (da2.Rows[i][column.ColumnName]);
                                else
                                {
                                    if (columnn.DataType.ToString() == "System.String")
                                        tableFinal.Rows[i + da1.Rows.Count][column.ColumnName] = (da2.Rows[i][column.ColumnName].ToString());
                                    else if (columnn.DataType.ToString() == "System.Decimal")
                                    {
                                        try
                                        {
                                            tableFinal.Rows[i + da1.Rows.Count][column.ColumnName] = (decimal.Parse(da2.Rows[i][column.ColumnName].ToString()));
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }
                                }
                            }

                        }
                    }




                }
            }
            catch (Exception)
            {

            }


            return tableFinal;
        }
        public static int CheckPhanBo(string stt_rec)
        {
            int res = 0;
            string m_ma_Ct = M_MA_CT;
            // Codes are tested with Contains against the semicolon-joined list, so a code matches
            // wherever it occurs as a substring of the whole string.
            string str_pnk_hd = "PN1;PN9;HD9;PN2;PN6;HD1;HD2;PC1;BN1;PT1;BC1;PNG;PNA;PNB;PNC;HDM;HDA;HDB;HDX;PXF;PNF;HD5";
            string str_pxk_hdb = "HD3;HD4;PN9;HD9;PC1;BN1;PT1;BC1;PXF";
            //PNK & HĐ mua hàng
            if (str_pnk_hd.Contains(m_ma_Ct))
            {
                SqlCommand sql1 = new SqlCommand("exec [dbo].[CheckEditVoucher] @stt_rec");
                sql1.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
                // The scalar is cast straight to int, so the procedure has to return an integer.
                res = (int)Sql.ExcuteScalar(sql1);
            }
            // This runs only when the first check left res at 0. Codes listed in both strings,
            // such as PN9 or PXF, can reach both procedures.
            if (str_pxk_hdb.Contains(m_ma_Ct) && res == 0) //Hoa don ban, pxk, CTPBTT, bảng kê hàng bán,SD phieu XK
            {
                SqlCommand sql1 = new SqlCommand("exec [dbo].[CheckEditVouchertt] @stt_rec");
                sql1.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
                res = (int)Sql.ExcuteScalar(sql1);
            }
            return res;
        }
        private static void DropRowFromFrame(DataSet ds, string stt_rec)
        {
            try
            {
                if (ds.Tables[0].DefaultView.Count > 0)
                {

                    // The filter places stt_rec inline inside quotes. Select returns an array, so
                    // removing rows while looping over it does not disturb the loop.
                    DataRow[] dr = ds.Tables[0].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow row in dr)
                        ds.Tables[0].Rows.Remove(row);
                }

                if (ds.Tables[1].DefaultView.Count > 0)
                {
                    DataRow[] dr = ds.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow row in dr)
                        ds.Tables[1].Rows.Remove(row);
                }
            }
            catch (Exception ex)
            {
                // A failure in either table is logged here, for example a data set with fewer than
                // two tables. Rows already removed from table 0 stay removed.
                ErrorLog.CatchMessage(ex);

            }



        }
	}
}
