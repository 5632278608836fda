/*
 * Drives the module. Run checks that the menu entry exists and belongs to the COSXLSX subsystem,
 * then shows StartFrm for the filter. It executes the entry's stored procedure with the chosen
 * period, transaction code and unit, and shows the result in a FormBrowse grid, first warning
 * about products with a negative produced quantity. The form, Run and ExecStore pass state through
 * static fields such as StartDate, EndDate and ma_gd. Extend_oBrowse_Command takes the same inputs
 * from a dictionary and returns a message string instead of showing dialogs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using DalnoLio;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using SmErrorLib;
using COSXLSX.COSLSPNK.Properties;

namespace COSXLSX.COSLSPNK
{
    /// <summary>
    /// Class chạy form theo từng module
    /// </summary>
    class StartUp : StartupBase
    {
        public static FormBrowse oBrowse;
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_DONG_SO;

        /// <summary>
        /// Result of the procedure run by Run; its default view feeds the grid.
        /// </summary>
        public static DataTable dt = new System.Data.DataTable();
        public static string strBrowse = string.Empty;
        public static DateTime StartDate, EndDate;
        /// <summary>
        /// Last command built by ExecStore; it is replaced on each call.
        /// </summary>
        public static SqlCommand cmd;
        /// <summary>
        /// Menu row for Menu_Id, which supplies the subsystem code, the titles, the stored
        /// procedure name and the browse column layouts.
        /// </summary>
        private static DataRow CommandInfo;

        public static string ma_gd = "";
        public static string ma_dvcs = string.Empty;

        public static int M_THANG1 = DateTime.Now.Month;
        /// <summary>
        /// Period number written by Extend_oBrowse_Command and kept between calls.
        /// </summary>
        public static int ky = 0;

        public override void Run()
        {
            StartupBase.Namespace = "COSXLSX.COSLSPNK";

            // A missing menu row, or one from another subsystem, ends the application instead of
            // opening the form.
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
           
            if (CommandInfo == null)
            {
                Application.Current.Shutdown();
                return;
            }
            if (CommandInfo["ma_phan_he"].ToString().Trim() != "COSXLSX")
            {
                Application.Current.Shutdown();
                return;
            }

            M_NGAY_KY1 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_DONG_SO = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_DONG_SO");

            // Any failure reading M_THANG1, including a failed int cast, is ignored, and the
            // current-month initial value is kept.
            try { M_THANG1 = (int)StartupBase.SysObj.GetSysVar("M_THANG1"); }
            catch (Exception) { }

            StartFrm fQT = new StartFrm();
            fQT.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            fQT.ShowDialog();
            // Cancel or close on the form stops here, and no query is run.
            if (fQT.isClose) return;

            // The unit code is taken from the form's text box, not from the static ma_dvcs field.
            dt = ExecStore(CommandInfo["store_proc"].ToString().Trim(),fQT.txtMa_dvcs.Text);

            // The browse layout is chosen by language: VBrowse1 for "V", EBrowse1 otherwise.
            if (M_LAN.Equals("V")) strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
            else strBrowse = CommandInfo["EBrowse1"].ToString().Trim();

            oBrowse = new FormBrowse(StartupBase.SysObj, (DataView)dt.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = StartupBase.M_LAN == "V" ? string.Format("{0}", SysFunc.Cat_Dau(CommandInfo["bar"].ToString())) : string.Format("{0}", CommandInfo["bar2"].ToString());

            // thông báo sản phẩm có sl âm hay không
            var check= dt.AsEnumerable().Where(x=>x.Field<decimal>("sl_sx")<0).Select(y=>y.Field<string>("ma_sp")).Distinct();
            string check2=string.Empty;
            // Distinct codes of products with a negative sl_sx are each appended after a comma.
            // For example, A and B give ",A,B", and the Substring(1) below drops the first comma
            // to leave "A,B".
            if (check.Count()>0)
            {
                foreach (string item in check)
                {
                    check2 = check2 +","+ item.ToString().Trim();
                }
            }
            if(check2.Length>0)
            {
                check2 = check2.Substring(1, check2.Length - 1);
                ExMessageBox.Show(1269,string.Format( "Thành phẩm [{0}] có sl sx trong kỳ âm, cần kiểm tra lại nhập kho hoặc dở dang cuối kỳ!",check2), "",
                                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            // The language key is the namespace followed by "_1", giving "COSXLSX.COSLSPNK_1".
            oBrowse.frmBrw.LanguageID = this.GetType().Namespace + '_' + (1).ToString();
             oBrowse.ShowDialog();

            // Inside the ZalnoVel host process, the application keeps running after the grid
            // closes.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) { Application.Current.Shutdown(); }
        }

        /// <summary>
        /// Exec store for grid
        /// </summary>
        private DataTable ExecStore(string store,string _ma_dvcs)
        {
            // Builds a call to the named procedure with four positional varchar parameters,
            // sending the dates as eight-digit yyyyMMdd strings; only the first table of the
            // result is returned.
            cmd = new System.Data.SqlClient.SqlCommand();
            cmd.CommandText = "Exec " + store + " @StartDate , @EndDate, @ma_gd, @ma_dvcs";
            cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", StartDate);
            cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", EndDate);
            cmd.Parameters.Add("@ma_gd", SqlDbType.VarChar).Value = ma_gd;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs;

            return StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
        }

        public string Extend_oBrowse_Command(Dictionary<string, object> dic)
        {

            try
            {
                // Menu_Id is forced to this entry, so the stored procedure name below is always
                // looked up from it, however the program was started.
                StartupBase.Menu_Id = "12.12.01";

                int nam = DateTime.Now.Year;

                foreach (KeyValuePair<string, object> item in dic)
                {
                    // Keys match case-insensitively, and unknown keys are ignored. Missing keys
                    // keep their defaults: nam is the current year, while ky, ma_gd and ma_dvcs
                    // keep whatever earlier calls left in the static fields.
                    switch (item.Key.ToLower())
                    {
                        case "nam":
                            // On unparsable text, TryParse writes 0 into nam rather than keeping
                            // the current year.
                            int.TryParse(item.Value.ToString(), out nam);
                            break;
                        case "ky":
                            // Unparsable text sets ky to 0.
                            int.TryParse(item.Value.ToString(), out ky);
                            break;
                        case "ma_gd":
                            ma_gd = item.Value.ToString().Trim();
                            break;
                        case "ma_dvcs":
                            ma_dvcs = item.Value.ToString().Trim();
                            break;
                    }
                }

                StartDate = LorlaNor.NgayTC.StartOfPeriod(nam, ky);
                EndDate = LorlaNor.NgayTC.EndOfPeriod(nam, ky);

                DateTime M_NGAY_KY1 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                // These are the same two checks as StartFrm's OK handler, but the message is
                // returned in Vietnamese or English according to M_LAN instead of being shown.
                if (nam < NgayTC.GetYearOfDate(M_NGAY_KY1))
                    return StartupBase.M_LAN.Equals("V") ? "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!" : "Year must be greater than or equal to year of opening period!";

                if (EndDate <= (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_DONG_SO"))
                    return StartupBase.M_LAN.Equals("V") ? "Số liệu đã khóa sổ không thể tính số lượng sản phẩm nhập kho!" : "Closed data cannot calculate the number of products in stock!";

                string store = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id)["store_proc"].ToString().Trim();
                ExecStore(store, ma_dvcs);
            }
            catch (Exception ex)
            { return ex.Message; }
       
            // Success is signalled by an empty string. Any exception, such as a null dictionary
            // value or a missing menu row, returns its message instead.
            return string.Empty;
        }
    }
}
