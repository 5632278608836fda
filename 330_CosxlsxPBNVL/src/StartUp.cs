/*
 * Checks that the menu command belongs to COSXLSX and loads the opening and closing dates into
 * static fields that the filter dialog reads. It then builds a one-row filter table with the
 * default period and shows PBNVL_tbLoc modally. On OK, it calls the command's stored procedure
 * with the chosen year, month, unit and txtMa_ytcp code. It then shows the last result table and
 * the one before it in two browse windows, one after the other.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using Cosxlsx.PBNVL.Properties;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;

namespace Cosxlsx.PBNVL {
    public class StartUp : StartupBase {
        /// <summary>
        /// Static so the filter dialog can read bar and bar2 for its title.
        /// </summary>
        public static DataRow drCommandInfo;

        #region Khai báo biến

        private const int RF_PROCESSMESSAGE = 41251;
        private const int RF_PROCESSWAITINGSHOW = 41254;
        private const int RF_PROCESSWAITING = 41253;

        private DateTime _ngay_ct1, _ngay_ct2;

        #endregion

        public static String Ma_nt0 = "VND";
        /// <summary>
        /// Read by the filter dialog's year and closing-date checks, so they must be set before
        /// that dialog is shown.
        /// </summary>
        public static DateTime M_ngay_ct0, M_NGAY_DONG_SO;

        public static String KeyFilter = "";

        DateTime _ngay_gia_lsx;

        public override void Run() {
            Namespace = "Cosxlsx.PBNVL";
            Show(Menu_Id);
        }

        private void Show(String id) {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            Ma_nt0 = (String)SysObj.GetOption("M_MA_NT0");

            // Shuts down when the menu id has no command row or the row belongs to another module.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) {
                Application.Current.Shutdown();
                return;
            }

            if (!(drCommandInfo["ma_phan_he"].ToString().Trim().Equals("COSXLSX"))) {
                Application.Current.Shutdown();
                return;
            }


            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_DONG_SO = (DateTime)SysObj.GetSysVar("M_NGAY_DONG_SO");

            // Round-tripping through the short date string gives today's date with no time part.
            DateTime.TryParse(DateTime.Now.ToShortDateString(), out _ngay_ct1);
            DateTime.TryParse(DateTime.Now.ToShortDateString(), out _ngay_ct2);

            // The parsed date only feeds the debug output.
            object o = SysObj.GetOption("M_NGAY_GIA_PX");
            if (DateTime.TryParse(o.ToString(), out _ngay_gia_lsx)) {
                o = _ngay_gia_lsx;
            }
            else {
                o = null;
            }
            Debug.WriteLine(o, "Ngay");
            Debug.WriteLine(_ngay_gia_lsx, "ngay gia");
            #region Datatable ffilter
            DataTable ffilter = new DataTable("Filter");
            ffilter.Columns.Add("ky1", typeof(Int32));
            ffilter.Columns.Add("nam1", typeof(Int32));
            ffilter.Columns.Add("so_the_ts");

            // nNam1 holds the month and nNam the year, both for the filter row.
            int nNam2, nNam1, nNam;
            nNam = DateTime.Today.Year;
            nNam1 = _ngay_ct1.Month;
            nNam2 = _ngay_ct2.Month;

            DateTime dNgayHienTai = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            DateTime dNgayDauKyTC = dNgayHienTai;
            // An empty M_THANG1 falls back to the current month. If reading or converting it
            // throws, nNam1 keeps today's month from _ngay_ct1.
            try {
                object oKyTC = SysObj.GetSysVar("M_THANG1");
                nNam1 = oKyTC.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(oKyTC);
                dNgayHienTai = new DateTime(DateTime.Now.Year, nNam1, 1);
            }
            catch (Exception ex) {
                Debug.WriteLine(ex.Message);
            }

            // The column order is ky1 (month), nam1 (year), then so_the_ts.
            ffilter.Rows.Add(nNam1, nNam, "");
            #endregion

            PBNVL_tbLoc tbfilter = new PBNVL_tbLoc();
            tbfilter.ShowInTaskbar = true;
            tbfilter.DisplayLanguage = M_LAN;
            tbfilter.DataContext = ffilter;
            tbfilter.BindingSysObj = SysObj;
            tbfilter.Procedure = drCommandInfo["store_proc"].ToString();
            tbfilter.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            SysFunc.LoadIcon(tbfilter);

            // After OK, the period is read back from the filter row and the codes from the hidden
            // dialog's controls.
            if (tbfilter.ShowDialog()) {

                nNam1 = (int)ffilter.Rows[0]["ky1"];
                nNam = (int)ffilter.Rows[0]["nam1"];

                SqlCommand sqlCom = new SqlCommand(drCommandInfo["store_proc"].ToString());
                DataSet dsRe = new DataSet();
                String nTitle = "";

                sqlCom.CommandType = CommandType.StoredProcedure;
                // An empty code becomes "%", and other text gets "%" appended.
                sqlCom.Parameters.Add("@Ma_ytcp", SqlDbType.VarChar).Value = tbfilter.txtMa_ytcp.Text.Trim() + "%";
                sqlCom.Parameters.Add("@nam", SqlDbType.VarChar).Value = nNam;
                sqlCom.Parameters.Add("@thang", SqlDbType.VarChar).Value = nNam1;
                // Only the text before the first ';' is used, so "A;B" passes "A".
                sqlCom.Parameters.Add("@Loai_yt", SqlDbType.VarChar).Value = drCommandInfo["parameter"].ToString().Split(';')[0];
                sqlCom.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = DBNull.Value;
                sqlCom.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = DBNull.Value;
                sqlCom.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = "%";
                sqlCom.Parameters.Add("@So_lsx", SqlDbType.VarChar).Value = "%";
                sqlCom.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = tbfilter.txtMDVCS.Text.Trim();
                sqlCom.Parameters.Add("@Ma_sp", SqlDbType.VarChar).Value = "%";
                sqlCom.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = "%";
                sqlCom.Parameters.Add("@Type", SqlDbType.VarChar).Value = 0;
                dsRe = SysObj.ExcuteReader(sqlCom);

                // Vbrowse1 or Ebrowse1 must hold at least two '|'-separated titles, and the result
                // set must hold at least two tables. The first title goes with the last table, the
                // second title with the table before it.
                nTitle = SysObj.GetOption("M_LAN").ToString() == "V" ? drCommandInfo["Vbrowse1"].ToString().Split('|')[0] : drCommandInfo["Ebrowse1"].ToString().Split('|')[0];
                FormBrowse brw = new FormBrowse(SysObj, dsRe.Tables[dsRe.Tables.Count - 1].DefaultView, nTitle);
                // The month is padded to two digits: month 3 of 2024 gives "ky 03/2024".
                brw.frmBrw.Title = SysObj.GetOption("M_LAN").ToString() == "V" ? string.Format("{0}: ky {1:00}/{2}", SysFunc.Cat_Dau("Vật tư sản xuất phát sinh trong kỳ"), nNam1, nNam) : String.Format("{0}: period {1:00}/{2}", drCommandInfo["bar2"].ToString(), nNam1, nNam);
                brw.frmBrw.LanguageID = "Cosxlsx.PBNVL_1";
                brw.ShowDialog();

                nTitle = SysObj.GetOption("M_LAN").ToString() == "V" ? drCommandInfo["Vbrowse1"].ToString().Split('|')[1] : drCommandInfo["Ebrowse1"].ToString().Split('|')[1];
                brw = null;
                brw = new FormBrowse(SysObj, dsRe.Tables[dsRe.Tables.Count - 2].DefaultView, nTitle);
                brw.frmBrw.Title = SysObj.GetOption("M_LAN").ToString() == "V" ? string.Format("{0}: ky {1:00}/{2}", SysFunc.Cat_Dau(drCommandInfo["bar"].ToString()), nNam1, nNam) : String.Format("{0}: period {1:00}/{2}", drCommandInfo["bar2"].ToString(), nNam1, nNam);
                brw.frmBrw.LanguageID = "Cosxlsx.PBNVL_2";
                // The second browse opens only after the first one is closed, because each
                // ShowDialog is modal.
                brw.ShowDialog();

            }
            tbfilter.Close();
            // Inside the ZalnoVel host the application is left running. Standalone it shuts down.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }

        int nYear = DateTime.Now.Year - 1;
    }
}
