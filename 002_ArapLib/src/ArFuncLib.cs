/*
 * Reads a customer balance through a stored procedure and checks whether a receipt or payment
 * voucher has already been settled. GetSdkh13 returns the du13 value from the first row that
 * procedure GetSdkh13 returns. It returns zero when either argument is blank, when no row comes
 * back, or when option M_CDKH13 parses to zero. IsTt chooses which checks to run from the voucher
 * code and the transaction code, ORs their results, and shows a message when any check hits. Each
 * Da* helper passes a fixed SELECT to IsExist, which binds @stt_rec and reports whether the first
 * result table has a row.
 */
using System;
using System.Data.SqlClient;
using JalroTra;
using SmErrorLib;
using SysLib;
using System.Windows;
using System.Data;
using ArapLib;

namespace ArapLib
{
    public class ArFuncLib
    {
        public static double GetSdkh13(SysObject SysObj, string ma_kh, string tk)
        {
            double dAmt = 0;
            if (string.IsNullOrEmpty(ma_kh.Trim()) || string.IsNullOrEmpty(tk.Trim()))
            {
                return dAmt;
            }
            SqlCommand mySql = new SqlCommand("exec GetSdkh13 @ma_kh, @tk");
            mySql.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = ma_kh;
            mySql.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            DataTable dtCt = new DataTable();

            try
            {
                dtCt = SysObj.ExcuteReader(mySql).Tables[0];

                if (dtCt.Rows.Count > 0)
                {
                    // A value that will not parse sets dAmt to zero through TryParse.
                    double.TryParse(dtCt.Rows[0]["du13"].ToString(), out dAmt);
                }
            }
            catch (SqlException ex)
            {
                // Only a SqlException is logged and swallowed, leaving dAmt at zero. Any other
                // exception type propagates to the caller.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

            int m_cd13 = 0;
            // The option is applied after the query. If M_CDKH13 is "0" or not numeric, a du13 of
            // 1500 still comes back as 0.
            int.TryParse(SysObj.GetOption("M_CDKH13").ToString(), out m_cd13);
            if (m_cd13 == 0)
            {
                dAmt = 0;
            }

            return dAmt;
        }

        public static bool IsTt(SysObject sysObj, string stt_rec, string ma_ct, string ma_gd)
        {
            // The voucher is treated as unsettled when there is no SysObject or stt_rec is empty.
            // Codes not listed in the switch also leave the result false.
            if (sysObj == null || stt_rec == "")
            {
                return false;
            }

            bool isDa_Tt = false;
            // Kiểm tra thanh toán

            switch (ma_ct)
            {
                case "PT1":
                case "BC1":
                    // With ma_gd "4", both checks run, because "4" also differs from "1". With
                    // ma_gd "1", neither check runs and the result is false.
                    if (ma_gd == "4")
                    {
                        isDa_Tt |= DaPb30(sysObj, stt_rec);   // Chi trả trước => Phải bù trừ PC
                    }
                    if (ma_gd != "1")
                    {
                        isDa_Tt |= DaTt20(sysObj, stt_rec);   // Thu tiền
                    }

                    break;

                case "PC1":
                case "BN1":
                    if (ma_gd == "4")
                    {
                        isDa_Tt |= DaPb20(sysObj, stt_rec);   // Thu chi trước => Phải bù trừ PT
                    }
                    if (ma_gd != "1")
                    {
                        isDa_Tt |= DaTt30(sysObj, stt_rec);   // Chi tiền
                    }

                    break;
            }

            if (isDa_Tt)
            {
                // The warning is shown here, and the caller still receives true so it can stop the
                // edit.
                ExMessageBox.Show(-10, sysObj, "Không sửa được hoá đơn đã thanh toán!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
            }
            return isDa_Tt;
        }

        // Kiểm tra xem hoá đơn đã bù trừ với phiếu chi chưa? (Trước khi thu tiền)
        static private bool DaPb20(SysObject sysObj, string stt_rec)
        {
            string commandText = "SELECT 1 FROM cttt20 WHERE stt_rec_tt = @stt_rec";
            if (!IsExist(sysObj, commandText, stt_rec))
            {
                return false;
            }
            return true;
        }

        // Kiểm tra hoá đơn đã chi trả chưa? (Trước khi trả tiền)
        static private bool DaTt30(SysObject sysObj, string stt_rec)
        {
            string commandText = "SELECT 1 FROM cttt30 WHERE stt_rec = @stt_rec";
            if (!IsExist(sysObj, commandText, stt_rec))
            {
                return false;
            }
            return true;
        }

        // Kiểm tra xem phiếu chi đã bù trừ với hoá đơn bán? (Khi bán hàng nhưng có chi trả trước)
        static private bool DaPb30(SysObject sysObj, string stt_rec)
        {
            // Looks for a cttt30 row whose stt_rec_tt points to another cttt30 row whose
            // stt_rec_pn equals this voucher.
            string commandText = @"SELECT 1 FROM cttt30 as a JOIN (SELECT stt_rec FROM cttt30 WHERE stt_rec_pn = @stt_rec) as b  ON a.stt_rec_tt = b.stt_rec";
            if (!IsExist(sysObj, commandText, stt_rec))
            {
                return false;
            }
            return true;
        }

        // Kiểm tra hoá đơn đã thu tiền chưa
        static private bool DaTt20(SysObject sysObj, string stt_rec)
        {
            string commandText = "SELECT 1 FROM cttt20 WHERE stt_rec = @stt_rec";
            if (!IsExist(sysObj, commandText, stt_rec))
            {
                return false;
            }
            return true;
        }

        // Check exsit data
        static private bool IsExist(SysObject sysObj, string commandText, string stt_rec)
        {
            var sqlCommand = new SqlCommand(commandText);
            // A null stt_rec is sent as an empty string, so it matches only rows keyed by "".
            sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec ?? "";
            DataSet ds = sysObj.ExcuteReader(sqlCommand);
            // A null DataSet or a DataSet with no tables counts as no match. Only the first table
            // is inspected.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
    }
}
