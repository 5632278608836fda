/*
 * Runs one screen. Run loads the menu's command info and system variables from the shared SysObj
 * and shows StartFrm. It then runs the menu's stored procedure with the static filter fields nam,
 * ky, Ma_dvcs, Ma_bpht and so_lsx, and shows the first result table in a FormBrowse1 grid. Keys
 * and toolbar buttons lead to three actions: F4/New creates entries through FrmTaobt and the _F4
 * procedure, F7/Print previews a report from the _F7 procedure, and F8/Delete removes ct00 rows
 * with ma_ct CO1 in the period. This file only reads the filter fields, so they must be set while
 * StartFrm is open. Create and delete each refuse a period that is not after M_NGAY_DONG_SO, but
 * they test it in different ways.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows;

using System.Windows.Controls;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using SmReport;
namespace COSXLSX.COBTKCGT {
    /// <summary>
    /// SysObj, Menu_Id, M_LAN and Namespace come from StartupBase, and App sets Menu_Id before it
    /// calls Run.
    /// </summary>
    class StartUp : StartupBase  {
        #region var
        public static FormBrowse1             oBrowse;
        /// <summary>
        /// These are static, so the handlers and the other forms in the namespace share one copy.
        /// dt is the grid's table and dt_tong is the second result table.
        /// </summary>
        public static DataTable dt = new DataTable();
        public static DataSet ds = new DataSet();
        public static DataTable dt_tong = new DataTable();
        public static string titleWindow = string.Empty;
        public static int M_User_Id = 0;
        public static string M_MA_DVCS = "";
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_DONG_SO;
        /// <summary>
        /// This one command is reused on each Run, and its parameters are cleared before they are
        /// added again.
        /// </summary>
        public static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// This row of settings for Menu_Id supplies the title columns bar/bar2, store_proc,
        /// VBrowse1/EBrowse1 and rep_file.
        /// </summary>
        static DataRow CommandInfo;
        /// <summary>
        /// nam and ky are cast to int and passed as year and period to
        /// NgayTC.StartOfPeriod/EndOfPeriod, so any fraction is dropped.
        /// </summary>
        public static decimal nam;
        public static decimal ky;
        public static string Ma_dvcs;
        public static string Ma_bpht;
        public static string so_lsx;
        #endregion
        string strBrowse = "";
        
        public override void Run()
        {
            Namespace = "COSXLSX.COBTKCGT";
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
             M_MA_DVCS = SysObj.M_ma_dvcs.ToString();
             M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
             M_NGAY_DONG_SO = (DateTime)SysObj.GetSysVar("M_NGAY_DONG_SO");
            // The id comes from the first row of UserInfo. Convert.ToInt16 throws for text that is
            // not numeric or for values outside the Int16 range, and App's handler then shows the
            // message.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            // M_LAN "V" picks the bar column and any other value picks bar2.
            titleWindow = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

           
            
            StartFrm startFrm = new StartFrm();
            startFrm.Title = titleWindow;
            startFrm.ShowDialog();
            // Run goes on only when StartFrm ended hidden. Any other way of ending it returns
            // without a query.
            if (startFrm.Visibility != Visibility.Hidden)
                return;
            // The procedure name from CommandInfo is joined into the text, and the six values
            // follow as parameters in this positional order.
            cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @Nam, @ky, @Ma_dvcs, @Ma_bpht, @so_lsx, @user_id";
            cmd.Parameters.Clear();
            cmd.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam;
            cmd.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            cmd.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = Ma_bpht;
            cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = so_lsx;
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_User_Id;
           
            
            // At least two result tables are expected: the first feeds the grid and the second
            // goes to dt_tong.
            ds = SysObj.ExcuteReader(cmd);
            dt = ds.Tables[0];
            dt_tong = ds.Tables[1];
            // The browse layout is chosen by language in the same way as the title.
            if (M_LAN == "V") strBrowse = CommandInfo["VBrowse1"].ToString().Trim();  else strBrowse = CommandInfo["EBrowse1"].ToString().Trim();  
            // The grid is bound to dt.DefaultView, so the so_ct edits that oBrowse_F4 makes to dt
            // rows act on the same data.
            oBrowse                         = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = titleWindow;

            // Keys and toolbar buttons share handlers: New calls F4, Print calls F7 and Delete
            // calls F8.
            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F7 += new FormBrowse1.GridKeyUp_F7(oBrowse_F7);
            oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);
            oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(ToolBar_Cm_In);
            object obj = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            (oBrowse.frmBrw.ToolBar.FindName("btnNew") as ToolBarButton).Text = M_LAN.Equals("V") ? "Tạo bút toán" : "Create";
            (oBrowse.frmBrw.ToolBar.FindName("btnDelete") as ToolBarButton).Text = M_LAN.Equals("V") ? "Xóa bút toán" : "Delete";
            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);
            oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);
            oBrowse.frmBrw.LanguageID = "COSXLSX.COBTKCGT_1";
            // This blocks until the browse window closes, for example through Esc.
            oBrowse.ShowDialog();

            // When hosted inside ZalnoVel the host keeps running; standalone, closing the browse
            // ends the application.
            if(!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
              Application.Current.Shutdown();
        }

        private void ToolBar_Cm_In()
        {
            // The handlers ignore sender and args, so passing null is enough.
            oBrowse_F7(null, null);
        }
        /// <summary>
        /// Previews the report file named in rep_file, using every table that the fixed _F7
        /// procedure returns for the current filters. No user id is passed to it.
        /// </summary>
        private void oBrowse_F7(object sender, System.EventArgs e)
        {
            
            // This local command hides the static cmd, so the Run query is left as it was.
            SqlCommand cmd = new SqlCommand() ;

           
            cmd.CommandText = "Exec [COSXLSX-COBTKCGT_F7]  @Nam, @ky, @Ma_dvcs, @Ma_bpht, @so_lsx";
            cmd.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam ;
            cmd.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky ;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs ;
            cmd.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = Ma_bpht ;
            cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = so_lsx;
            DataSet ds = SysObj.ExcuteReader(cmd);
     
            ReportManager rp = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), 0);
            rp.Preview(ds);
        }


        private void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }

        private void v_Them()
        {
            oBrowse_F4(null, null);
        }
        

        /// <summary>
        /// Checks that there is data and that the period is still open, warns if CO1 entries
        /// already exist, asks for ma_qs/so_ct through FrmTaobt and then runs the _F4 procedure.
        /// </summary>
        private void oBrowse_F4(object sender, System.EventArgs e)
        {
            if (dt.Rows.Count == 0)
            {

                ExMessageBox.Show(1615, StartupBase.SysObj, "Không có số liệu để kết chuyển!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            int curMonth = M_NGAY_DONG_SO.Month;
            int curYear = M_NGAY_DONG_SO.Year;
            

            // ngay_ct2, the end of the period, also becomes the default voucher date in the
            // dialog.
            DateTime ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod((int)nam, (int)ky);
            DateTime ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod((int)nam, (int)ky);

            // The period is refused when its start falls on or before the closing date. A period
            // that starts the day after M_NGAY_DONG_SO passes, and one that starts on that day
            // does not.
            if (ngay_ct1 <= M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(1620, StartupBase.SysObj, "Số liệu đã khóa sổ không kết chuyển được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            SqlCommand cmd99 = new SqlCommand();
            // Any row returned means that CO1 entries already exist in ct00 for this period. The
            // user is then asked whether to recreate them, with No as the default.
            cmd99.CommandText = "select distinct dbo.GetPeriodOfDate(ngay_ct) from ct00 where(ngay_ct between @ngay_ct1 and @ngay_ct2) and (LTRIM(RTRIM(ma_ct)) = @ma_ct)";

            cmd99.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = ngay_ct1;
            cmd99.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = ngay_ct2;
            cmd99.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "CO1";
            DataTable dtu = SysObj.ExcuteReader(cmd99).Tables[0];
            if (dtu.Rows.Count > 0)
            {
                string s9 = string.Format("{0:00}", dtu.Rows[0][0]);
                if (ExMessageBox.Show(1625, StartupBase.SysObj, "Bút toán pb cp đã có? Tạo lại?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No)
                    return;
            }
            

            string ma_qs  = "";
            string so_ct = "";
            // ma_qs and so_ct are prefilled from the active grid row when there is one. Otherwise
            // they stay empty.
            if (oBrowse.DataGrid.ActiveDataItem != null  )
            {
                DataRowView dtr = (oBrowse.DataGrid.ActiveDataItem)  as DataRowView;
                ma_qs = dtr["ma_qs"].ToString();
                so_ct =  dtr["so_ct"].ToString();
            }
            

            FrmTaobt frm = new FrmTaobt();
            frm.txtNgay_ct.Value = ngay_ct2;
            frm.txtMa_qs.Text = ma_qs;
            frm.txtso_ct.Text = so_ct ;
            frm.ShowDialog();
            // isOk becomes true only after FrmTaobt's OK validation passes.
            if (!frm.isOk) return;


            SqlCommand cmd = new SqlCommand();

            // SqlClient matches parameters by name, so adding @user_id last still binds correctly.
            cmd.CommandText = "Exec [COSXLSX-COBTKCGT_F4]  @Nam, @ky, @Ma_dvcs, @Ma_bpht, @so_lsx, @user_id, @Ma_qs, @So_ct";
            cmd.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam;
            cmd.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            cmd.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = Ma_bpht;
            cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = so_lsx;
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = frm.txtMa_qs.Text.Trim();
            cmd.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = frm.txtso_ct.Text; 
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_User_Id;
            // The done message appears only when rows were affected.
            if (SysObj.ExcuteNonQuery(cmd) > 0)
                ExMessageBox.Show(1630, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // Only the in-memory rows get the new so_ct. dt is not reloaded from the database.
            foreach (DataRow dt2 in dt.Rows)
            {
                dt2["so_ct"] = frm.txtso_ct.Text;
            }


        }


        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }
        /// <summary>
        /// Checks that there is data and that the period is still open, asks for confirmation, and
        /// then deletes the period's CO1 rows from ct00.
        /// </summary>
        private void oBrowse_F8(object sender, System.EventArgs e)
        {
            if (dt.Rows.Count == 0)
            {

                ExMessageBox.Show(1635, StartupBase.SysObj, "Không có số liệu kết chuyển!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            int curMonth = M_NGAY_DONG_SO.Month;
            int curYear = M_NGAY_DONG_SO.Year;


            // The months are compared as year*12+month. A closing date in month 3 of year nam
            // gives nam*12+3, so ky 3 is refused because the values are equal, while ky 4 passes.
            if ((nam * 12 + ky) <= (curYear * 12 + curMonth))
            {
                ExMessageBox.Show(1640, StartupBase.SysObj, "Số liệu đã khóa sổ không xóa được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // ky is shown with two digits, so 3 appears as [03]. The default answer is No.
            if (ExMessageBox.Show(1645, StartupBase.SysObj, "Xóa bút toán kết chuyển kỳ [" + string.Format("{0:00}", ky) + "]?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No)
                return;

           

             DateTime ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod((int)nam, (int)ky);
            DateTime ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod((int)nam, (int)ky);


            SqlCommand cmd = new SqlCommand();
            // BETWEEN includes both ends, so rows dated on either end of the period are deleted
            // too.
            cmd.CommandText = "delete from ct00 where(ngay_ct between @ngay_ct1 and @ngay_ct2) and (LTRIM(RTRIM(ma_ct)) = @ma_ct)";

            cmd.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = ngay_ct1;
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = ngay_ct2;
            cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "CO1";
           

            // A count of zero also passes, so the message appears even when nothing was deleted.
            // dt and the grid are not refreshed.
            if (SysObj.ExcuteNonQuery(cmd) >= 0)
            {
                ExMessageBox.Show(1650, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Returns 0 for null or for text that TryParse rejects. Parsing uses the current culture.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);
            return result;
        }

    }
}
