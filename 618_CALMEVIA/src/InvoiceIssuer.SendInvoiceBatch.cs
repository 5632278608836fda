/*
 * After an e-invoice batch is processed, a success adds the batch's row count to the shared
 * releasedCount. A failure, only for partner 4 with reUpdateNgayHT set to 1, calls the Update_hddt
 * stored procedure once for each row of InvData2.TablePH. Each call passes blank template, serial,
 * number and date fields, the voucher's stt_rec, and isNotSuccess set to true.
 */
using System;
using System.Data;
using System.Resources;
using System.Data.SqlClient;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using FA11Einvoice;
using LorlaNor;
using JalroTra;
using FastEInvoiceService;
using System.Linq;

namespace CALMEVIA
{
    public partial class CALMEVIA : StartupBase
    {
        private static void HDDT2(DataTable daFastSource, int st, X509Certificate2 chung_thuc)
        {
            bool success;
            ProcessEInvoice(daFastSource, st, chung_thuc, out success);
            if (success) releasedCount += daFastSource.Rows.Count;
            // The per-row update runs only when processing failed, the partner is 4 and
            // reUpdateNgayHT equals 1; any other combination returns here.
            if (success || EInfo.Partner != 4 || reUpdateNgayHT != 1)
            {
                return;
            }

            int count = InvData2.TablePH.Rows.Count;
            for (int i = 0; i < count; i++)
            {
                // A fresh command is built for every row and assigned to the shared cmd field, so
                // parameters from the previous row are not carried over.
                cmd = new SqlCommand();
                cmd.CommandText = "Update_hddt";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = VoucherCode;
                cmd.Parameters.Add("@mau_hddt", SqlDbType.VarChar).Value = string.Empty;
                cmd.Parameters.Add("@so_seri_hddt", SqlDbType.VarChar).Value = string.Empty;
                cmd.Parameters.Add("@so_ct_hddt", SqlDbType.VarChar).Value = string.Empty;
                cmd.Parameters.Add("@update_ngay_ht", SqlDbType.Int).Value = reUpdateNgayHT;
                // The issue date is sent as eight characters of text in year, month, day order
                // with no separators.
                cmd.Parameters.Add("@ngay_ph_hddt", SqlDbType.VarChar).Value = M_DATE_PH_HDDT.ToString("yyyyMMdd");
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim();
                cmd.Parameters.Add("@Sl_in", SqlDbType.Int).Value = 1;
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_USER_ID;
                cmd.Parameters.Add("@tinh_trang_hddt", SqlDbType.Int).Value = 1;
                cmd.Parameters.Add("@ma_ncc", SqlDbType.Int).Value = EInfo.Partner;
                if (EInfo.Partner == 7)
                {
                    cmd.Parameters.Add("@isUpdate_dmqs", SqlDbType.Int).Value = 0;
                }
                cmd.Parameters.Add("@ngay_hddt", SqlDbType.VarChar).Value = string.Empty;
                cmd.Parameters.Add("@isNotSuccess", SqlDbType.Bit).Value = true;
                // When the table lacks this column, the parameter is left out of the call
                // entirely.
                if (InvData2.TablePH.Columns.Contains("drd_hddt"))
                {
                    // The flag comes from the voucher's own row; it is true only when the trimmed
                    // text is exactly "1".
                    cmd.Parameters.Add("@drd_hddt", SqlDbType.Bit).Value = InvData2.TablePH.Rows[i]["drd_hddt"].ToString().Trim() == "1";
                }
                Sql.ExcuteNonQuery(cmd);
            }
        }
    }
}
