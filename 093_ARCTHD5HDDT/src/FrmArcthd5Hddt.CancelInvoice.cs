/*
 * Cancels the voucher being edited. It first checks the chosen book against the voucher date and
 * the current user, and stops on either failure code. It then marks the master record with status
 * 3 and saves it. Next it stamps the master's date, number and voucher code onto every detail row
 * and saves those rows too. Finally it starts posting on a background thread.
 */
using System;
using System.Windows;

using System.Data;
using System.Windows.Media.Animation;
using JalroTra;
using System.Windows.Markup;


using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;


using System.Data.SqlClient;

using System.Windows.Media.Effects;


using SmVoucherLib;
using SmErrorLib;
using System.Xml.XPath;
using System.Threading;
using SmDefine;

namespace ARCTHD5_HDDT
{
    public partial class FrmArcthd5Hddt : FormTrans
    {
        

        private void V_HuyHD()
        {
            try
            {
                bool bError = false;
                // The check runs only when both controls exist; the date is sent as an eight-digit
                // year-month-day string. Codes 1 and 2 block cancellation, and any other value
                // lets it proceed.
                if (C_QS != null && C_NgayHT != null)
                {
                    int error = StartUpTrans.CheckQS(C_QS.Text, C_NgayHT.dValue.ToString("yyyyMMdd"), Convert.ToInt16(SysO.UserInfo.Rows[0]["user_id"].ToString()));

                    if (error == 1)
                    {
                        ExMessageBox.Show(1000, SysO, "Ngày bắt đầu sử dụng quyển sổ không hợp lệ!");
                        bError = true;
                    }
                    else if (error == 2)
                    {
                        ExMessageBox.Show(1005, SysO, "Quyền sử dụng quyển sổ không hợp lệ!");
                        bError = true;
                    }
                        
                }
                if (!bError)
                {
                    // The first row of the master default view is the record being cancelled.
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"] = 3;

                    // Clone copies only the schema, so just this one row is saved to the table
                    // named by m_phdbf, matched on stt_rec.
                    DataTable dtFull = StartUpTrans.DsTrans.Tables[0].Clone();
                    dtFull.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);

                    if (!DataProvider.UpdateDataTable(JalroTra.StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dtFull, "stt_rec;row_id"))
                    {
                        ExMessageBox.Show(1010, "Lưu không thành công, kiểm tra lại dữ liệu!");
                        return;
                    }

                    DataTable dtctFull = StartUpTrans.DsTrans.Tables[1].Clone();
                    // Writing through the DataRowView also changes the in-memory detail rows, not
                    // just the copies.
                    foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        dr["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                        dr["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                        dr["ma_ct"] = StartUpTrans.Ma_ct;
                        dtctFull.Rows.Add(dr.Row.ItemArray);
                    }
                    if (!DataProvider.UpdateCtTable(JalroTra.StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dtctFull, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(1010, "Lưu không thành công, kiểm tra lại dữ liệu!");
                        return;
                    }
                    
                    // The key is read on this thread; the worker only sets the shared postStt_rec
                    // field before calling Post, so the form stays responsive.
                    string _stt_rec1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    ThreadStart tstart = delegate()
                    {
                        postStt_rec = _stt_rec1;
                        Post();
                    };
                    new Thread(tstart).Start();
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing user_id row, is logged here rather than passed
                // to the caller.
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
