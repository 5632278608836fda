/*
 * Shows import check results in modal browse windows and looks up import message text. ShowTrung
 * and ShowError close the shared StartUp.waiting window before opening a modal browse, so the wait
 * window does not stay over the dialog. GetImexMessage reads field or title text from
 * StartUp.dtImexMessage by import code and sequence.
 */
using System;
using System.Data;
using LorlaNor;
using System.Windows.Controls;
using System.Windows;
using SysLib;
using JalroTra;
namespace NorsaNo
{
    class C_ImportVoucher
    {
         
        /// <summary>
        /// Tra ve True neu khong bi trung
        /// Nguoc lai return False
        /// </summary>
        private static bool ShowTrung(DataSet dsResult, string fields_trung, string fields_long)
        {
            // Counts the result tables that had rows and were shown; zero, including a dsResult
            // with no tables, makes the method return true.
            int flag = 0;
            LorlaNor.SM.FormBrowse.FormBrowse frmBrwObj = null;
            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
            {
 
                if (StartUp.waiting != null)
                    StartUp.waiting.Close();
                // The first table lists duplicates; one more column spec for the lan column is
                // added after a semicolon to the caller's fields_trung.
                frmBrwObj = new LorlaNor.SM.FormBrowse.FormBrowse(JalroTra.StartupBase.SysObj,
                    dsResult.Tables[0].DefaultView, fields_trung + ";lan:H=Số dòng bị trùng");
                // Vietnamese text passed through Cat_Dau when M_LAN is "V", English otherwise; the
                // second window makes the same choice.
                frmBrwObj.frmBrw.Title = JalroTra.StartupBase.M_LAN.Equals("V") == true ?
                    LorlaNor.SysFunc.Cat_Dau("Những mã trùng từ dữ liệu Excel") : "The same code excel data";
                frmBrwObj.frmBrw.LanguageID = "NorsaNo_5";
                frmBrwObj.ShowDialog();
                flag += 1;
            }

            if (dsResult.Tables.Count > 1 && dsResult.Tables[1].Rows.Count > 0)
            {
                if (StartUp.waiting != null) StartUp.waiting.Close();
                // The second table, when present and non-empty, opens in its own modal window with
                // the fields_long layout after the first window closes.
                frmBrwObj = new LorlaNor.SM.FormBrowse.FormBrowse(JalroTra.StartupBase.SysObj, dsResult.Tables[1].DefaultView, 
                    fields_long);
                frmBrwObj.frmBrw.Title =  JalroTra.StartupBase.M_LAN.Equals("V") == true ?
                    LorlaNor.SysFunc.Cat_Dau("Những mã lồng nhau") : "The nested code";
                frmBrwObj.frmBrw.LanguageID = "NorsaNo_6";
                frmBrwObj.ShowDialog();
                flag += 1;
            }
           
            if (flag == 0) 
                return true;   
            
            return false;

        }

        public static string strException = "";

        private static string ChepDe = "";
        public static void ShowError(DataTable data, string fields, string title)
        {
            if (StartUp.waiting != null)
                StartUp.waiting.Close();
            LorlaNor.SM.FormBrowse1.FormBrowse1 frmBrwObj = new LorlaNor.SM.FormBrowse1.FormBrowse1(StartupBase.SysObj, data.DefaultView, fields);
            frmBrwObj.frmBrw.Title = SysFunc.Cat_Dau(title);
            frmBrwObj.frmBrw.LanguageID = "NorsaNo_4";
            frmBrwObj.ShowDialog();

        }

        public static string GetImexMessage(string M_LAN, string ma_imex,string stt,int flag)
        {
             string str = string.Empty;
             // Single quotes are doubled so an apostrophe still gives a valid DataTable.Select
             // filter, e.g. O'B becomes 'O''B'. At least one matching row is assumed; with none,
             // indexing [0] throws IndexOutOfRangeException.
             DataRow[] rowFieldTitle = StartUp.dtImexMessage.Select(string.Format("ma_imex = '{0}' and stt = '{1}'"
                            ,ma_imex.Trim().Replace("'", "''"),stt.Trim().Replace("'", "''")));
             // M_LAN "V" reads the field and title columns, any other language reads field2 and
             // title2; flag 0 picks the field value, any other flag the title.
             if (M_LAN.Equals("V"))
             {
                 if (flag == 0)
                     str = rowFieldTitle[0]["field"].ToString().Trim();
                 else
                     str = rowFieldTitle[0]["title"].ToString().Trim();
             }
             else
             {
                 if (flag == 0)
                     str = rowFieldTitle[0]["field2"].ToString().Trim();
                 else
                     str = rowFieldTitle[0]["title2"].ToString().Trim();
             }
             return str;

        }
    }
   
}
