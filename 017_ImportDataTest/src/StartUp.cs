using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using DalnoLio;
using LorlaNor;
using LorlaNor.IFArgument;
using SmErrorLib;

namespace ImportDataTest
{
    /// <summary>
    /// Entry of the import tool. The menu command names the import (its parameter is ma_imex) and
    /// the procedure that returns the import's settings: table 0 the template (col, header, ...),
    /// table 1 the messages (ma_imex, stt, field, title, field2, title2), table 2 the value formats
    /// (cname, cformat) and table 3 one row with the staging table (table_name) and the posting
    /// procedure (post_proc). The chosen workbook is read, uploaded to the staging table and posted
    /// through C_ImportVoucher.
    /// </summary>
    public class StartUp : StartupBase
    {
        public static DataRow drCommandInfo;
        public static string Ma_imex = string.Empty;
        public static DataSet DataImpStruct;
        public static DataTable dtImexMessage;
        public static DataTable tbFormatEx;
        public static DataTable tbNoticErr;
        public static string M_CHECK_LONG = string.Empty;
        public static string _User_id;
        public static Window waiting;

        public override void Run()
        {
            try
            {
                StartupBase.Namespace = "ImportDataTest";
                drCommandInfo = SysFunc.GetCommandInfo(StartupBase.Menu_Id);
                if (drCommandInfo == null) return;

                Ma_imex = drCommandInfo["parameter"].ToString().Trim();
                _User_id = StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();
                M_CHECK_LONG = StartupBase.SysObj.GetOption("M_CHECK_LONG").ToString().Trim();

                // Assumed, as no caller shows how the import's settings are read (the import catalogue
                // dmimex/dmimexct holds only ma_imex, names and browse strings): the command's
                // procedure returns them for @ma_imex and @user_id.
                SqlCommand cmd = new SqlCommand("EXEC [" + drCommandInfo["store_proc"].ToString().Trim() + "] @ma_imex, @user_id");
                cmd.Parameters.AddWithValue("@ma_imex", Ma_imex);
                cmd.Parameters.AddWithValue("@user_id", _User_id);
                DataImpStruct = StartupBase.SysObj.ExcuteReader(cmd);
                // Table 0 (the template), 1 (the messages) and 2 (the value formats) are those
                // C_GetDataExcel and C_ImportVoucher read. Assumed: table 3, one row naming the
                // staging table (table_name) and the posting procedure (post_proc).
                if (DataImpStruct == null || DataImpStruct.Tables.Count < 4 || DataImpStruct.Tables[3].Rows.Count == 0)
                    throw new InvalidOperationException("The import's settings (" + drCommandInfo["store_proc"].ToString().Trim() + ") gave no table 3 row with table_name and post_proc.");
                dtImexMessage = DataImpStruct.Tables[1];
                tbFormatEx = DataImpStruct.Tables[2];
                DataRow drImex = DataImpStruct.Tables[3].Rows[0];

                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());
                dlg.Filter = "Excel (*.xls;*.xlsx)|*.xls;*.xlsx";
                if (dlg.ShowDialog() != true) return;

                NewNoticErr();
                ShowWaiting();
                try
                {
                    DataSet ds = C_GetDataExcel.GetData(dlg.FileName, DataImpStruct.Tables[0]);
                    if (!C_ImportVoucher.UploadTable(drImex["table_name"].ToString().Trim(), ds, C_GetDataExcel.StrBrowse))
                        return;

                    ImportInfo info = new ImportInfo();
                    info.Ma_Imex = Ma_imex;
                    info.PostProc = drImex["post_proc"].ToString().Trim();
                    // Assumed: the duplicate and long-value checks are always asked for; no caller
                    // shows a choice of them.
                    info.CheckTrung = "1";
                    info.CheckLong = "1";
                    info.OverWrite = ExMessageBox.Show(3000, StartupBase.M_LAN.Equals("V") ? "Ghi đè số liệu đã có?" : "Overwrite existing data?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes ? "1" : "0";
                    info.TableTemplate = drImex["table_name"].ToString().Trim();
                    info.FileName = dlg.FileName;
                    info.current_file = dlg.FileName;
                    if (C_ImportVoucher.Post(info))
                        ExMessageBox.Show(3001, StartupBase.M_LAN.Equals("V") ? "Nhận dữ liệu thành công." : "Data imported.", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                finally
                {
                    if (waiting != null) waiting.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>The notice table the checks fill: tag, title, then col1, col2, col3 (more cols are added as needed).</summary>
        static void NewNoticErr()
        {
            tbNoticErr = new DataTable("NoticErr");
            tbNoticErr.Columns.Add("tag", typeof(int));
            tbNoticErr.Columns.Add("title", typeof(string));
            tbNoticErr.Columns.Add("col1", typeof(string));
            tbNoticErr.Columns.Add("col2", typeof(string));
            tbNoticErr.Columns.Add("col3", typeof(string));
        }

        static void ShowWaiting()
        {
            waiting = new Window();
            waiting.Width = 300;
            waiting.Height = 80;
            waiting.WindowStyle = WindowStyle.ToolWindow;
            waiting.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            waiting.Topmost = true;
            waiting.Content = new TextBlock { Text = StartupBase.M_LAN.Equals("V") ? "Đang xử lý..." : "Processing...", Margin = new Thickness(10) };
            waiting.Show();
        }
    }
}
