/*
 * Runs the price-calculation screen. Run reads the command info row for the menu id and shows
 * FrmLoc modally, and the filter's OK runs CallGridVouchers inside that modal call. The first load
 * builds an EXEC command from the row's store_proc name, fills DataSourceReport and opens a
 * read-only FormBrowse. Ctrl+R re-runs the kept command and rebinds the grid. Static fields hold
 * the command, the browse form and the last filter values between these calls.
 * Extend_oBrowse_Command validates a year and period taken from a dictionary and runs the same
 * procedure without any grid, returning either a message or an empty string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Diagnostics;
using DalnoLio;

namespace COSXLSX.COTINH_GIA
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Created on the first load and reused by every Ctrl+R refresh.
        /// </summary>
        static FormBrowse oBrowse;
        public static DataSet DataSourceReport = new DataSet();

        /// <summary>
        /// Kept between calls so a refresh repeats exactly the text and parameter values built on
        /// the first load.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        static DataRow CommandInfo;

        /// <summary>
        /// FrmLoc reads this as the default month when the period box is out of range.
        /// </summary>
        public static DateTime StartDate;
        /// <summary>
        /// The last filter values, saved on each CallGridVouchers call and replayed by Ctrl+R and
        /// Extend_oBrowse_Command.
        /// </summary>
        static int g_nam = 0, g_ky = 0;
        static string g_ma_px = string.Empty, g_ma_sp = string.Empty, g_so_lsx = string.Empty;
        static int g_tinhgia_dc = 0;

        public override void Run()
        {
            StartupBase.Namespace = "COSXLSX.COTINH_GIA";
            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                DateTime.TryParse(StartupBase.SysObj.GetSysVar("M_NGAY_CT1").ToString(), out StartDate);
                StartDate = DateTime.Today;

                // When the menu id has no command info, no form is shown and Run returns.
                if (CommandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    // The title comes from bar when M_LAN is "V" and from bar2 otherwise, passed
                    // through Cat_Dau.
                    _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        public static FrmLoc _frmLoc;
        // Chỉ dùng để hiển thị grid từ kết qủa query ,ko cho sửa, xóa
        public static void CallGridVouchers(bool isFirstLoad, int nam, int ky, string ma_px, string ma_sp, string so_lsx, int tinhgia_dc)
        {
            try
            {
                // Values are stored before any work, so later refreshes and Extend_oBrowse_Command
                // see this call's filter.
                g_nam = nam;
                g_ky = ky;
                g_ma_px = ma_px;
                g_ma_sp = ma_sp;
                g_so_lsx = so_lsx;
                g_tinhgia_dc = tinhgia_dc;

                if (isFirstLoad)
                {
                    // The procedure name is joined into the command text, so it must match
                    // IsValidProcName. If it does not, nothing is queried and no grid opens.
                    if (!IsValidProcName(CommandInfo["store_proc"].ToString().Trim())) return;
                    // Tạo query string
                    cmd = new SqlCommand("EXEC " + CommandInfo["store_proc"].ToString() + " @nam, @thang, @ma_bpht, @ma_sp, @so_lsx,@ma_dvcs, @tinhgia_dc");
                    cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                    cmd.Parameters.Add("@thang", SqlDbType.Int).Value = ky;
                    cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_px;
                    cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = ma_sp;
                    cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = so_lsx;
                    // The unit comes from the system object, not from the unit box on FrmLoc.
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs;
                    cmd.Parameters.Add("@tinhgia_dc", SqlDbType.Int).Value = tinhgia_dc;

                    DataSourceReport = StartupBase.SysObj.ExcuteReader(cmd);
                    DataSourceReport.Tables[0].TableName = "tbMain";

                    string ID = CommandInfo["Vbrowse1"].ToString();
                    // The layout id is Vbrowse1 for any language except "E". The title below uses
                    // bar only for "V", so for other languages the layout is Vbrowse1 while the
                    // title comes from bar2.
                    if (StartupBase.M_LAN == "E") ID = CommandInfo["Ebrowse1"].ToString();

                    oBrowse = new FormBrowse(StartupBase.SysObj, DataSourceReport.Tables[0].DefaultView, ID);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                }
                else
                {
                    // A refresh reuses the command built on the first load and swaps only the
                    // grid's DataSource, so oBrowse must already exist.
                    DataSourceReport = StartupBase.SysObj.ExcuteReader(cmd);
                    DataSourceReport.Tables[0].TableName = "tbMain";

                    oBrowse.frmBrw.oBrowse.DataSource = DataSourceReport.Tables[0].DefaultView;
                }


                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "COSXLSX.COTINH_GIA_1";

                    // This call blocks until the grid closes. The filter form is then closed, and
                    // the application shuts down unless it runs inside a process named ZalnoVel.
                    oBrowse.ShowDialog();
                    _frmLoc.Close();
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The name must be non-empty and contain only word characters, dots and square brackets,
        /// so "dbo.[p_x]" passes while anything containing a space or a semicolon fails.
        /// </summary>
        static bool IsValidProcName(string name)
        {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[\w\.\[\]]+$");
        }

        /// <summary>
        /// Replays the stored filter with isFirstLoad false, which only reloads and rebinds.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridVouchers(false, g_nam, g_ky, g_ma_px, g_ma_sp, g_so_lsx, g_tinhgia_dc);
        }

        /// <summary>
        /// Builds the same command as CallGridVouchers but takes the unit from the caller and
        /// discards the returned data.
        /// </summary>
        void ExecStore(string store, int nam, int ky, string ma_px, string ma_sp, string so_lsx, string ma_dvcs, int tinhgia_dc)
        {
            if (!IsValidProcName(store)) return;
            // Tạo query string
            SqlCommand c = new SqlCommand("EXEC " + store + " @nam, @thang, @ma_bpht, @ma_sp, @so_lsx,@ma_dvcs, @tinhgia_dc");
            c.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
            c.Parameters.Add("@thang", SqlDbType.Int).Value = ky;
            c.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_px;
            c.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = ma_sp;
            c.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = so_lsx;
            c.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
            c.Parameters.Add("@tinhgia_dc", SqlDbType.Int).Value = tinhgia_dc;

            StartupBase.SysObj.ExcuteReader(c);
        }

        /// <summary>
        /// Menu_Id is forced to a fixed value, and year and period default to the current date.
        /// Keys are matched case-insensitively, and unknown keys are ignored. A value that fails
        /// int.TryParse sets its field to 0, so a "nam" of "abc" gives 0, which then fails the
        /// opening-year check.
        /// </summary>
        public string Extend_oBrowse_Command(Dictionary<string, object> dic)
        {
            try
            {
                StartupBase.Menu_Id = "12.12.04";
                int nam = DateTime.Now.Year;
                int ky = DateTime.Now.Month;
                string ma_dvcs = string.Empty;

                foreach (KeyValuePair<string, object> entry in dic)
                {
                    switch (entry.Key.ToLower())
                    {
                        case "nam":
                            int.TryParse(entry.Value.ToString(), out nam);
                            break;
                        case "ky":
                            int.TryParse(entry.Value.ToString(), out ky);
                            break;
                        case "ma_dvcs":
                            ma_dvcs = entry.Value.ToString().Trim();
                            break;

                        default:
                            break;
                    }
                }
                // Same opening-year and closing-date checks as FrmLoc.checkValid, but the failure
                // message is returned as Vietnamese text when M_LAN is "V" and English otherwise.
                DateTime n1 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                if (nam < LorlaNor.NgayTC.GetYearOfDate(n1))
                {
                    return StartupBase.M_LAN.Equals("V") ? "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!" : "Year must be greater than or equal to year of opening period!";
                }

                DateTime n2 = LorlaNor.NgayTC.StartOfPeriod(nam, ky);
                if (n2 < (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_DONG_SO"))
                {
                    return StartupBase.M_LAN.Equals("V") ? "Số liệu đã khóa sổ không thể tính giá!" : "Data is locked, function cannot be execute!";
                }

                // The procedure name is looked up again for the forced Menu_Id instead of reusing
                // CommandInfo.
                string store = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id)["store_proc"].ToString().Trim();
                // Workshop, product, order and adjustment values come from the last
                // CallGridVouchers call, or are empty strings and 0 if it never ran.
                ExecStore(store, nam, ky, g_ma_px, g_ma_sp, g_so_lsx, ma_dvcs, g_tinhgia_dc);
            }
            catch (Exception ex)
            {
                // Any exception is returned as its message text, while an empty string means the
                // procedure ran or was skipped by the name check.
                return ex.Message;
            }
            return "";
        }
    }
}
