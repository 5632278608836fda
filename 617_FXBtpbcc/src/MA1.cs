/*
 * Starts the application, reads the home-currency and language options, and runs one menu command
 * whose stored procedure lists, allocates, reports and deletes allocation entries for an
 * accounting period. StartUp.Show loads the command's settings row and lets the user choose year,
 * period, grouping flags, description and unit in a filter window. It then builds one SqlCommand
 * whose @Action starts as SEL to fill a browse list. The toolbar and key handlers reuse that
 * command and only switch @Action to F4, F7 or F8, so every action runs on the filter chosen
 * before the list opened. F4 and F8 are refused for periods up to the closing date M_Ngay_ks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using SysLib;
using LorlaNor;
using SmReport;
using LorlaNor.SM.FormBrowse1;
using LorlaNor.SM.SMFormBrowse1;
using JalroTra;
using System.Linq;

namespace FXBtpbcc
{
    public partial class App  : Application
    {
        /// <summary>
        /// These defaults are overwritten in Application_Startup from the options M_MA_NT0 and
        /// M_LAN.
        /// </summary>
        public static string HomeCurrency = "VND";
         
        public static string Language = "V";
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // SysObj must be initialised here before the GetOption calls and before StartUp, which
            // reads all its settings through it.
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            HomeCurrency = JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            Language = JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString();
           
            // With no command-line argument the default menu id "25.01.10" is used. Otherwise the
            // first argument selects the command row.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() < 1 ? "25.01.10" : e.Args[0].ToString();
            new StartUp().Run();
            // Run returns only after its modal windows close. The application shuts down then,
            // except when it runs inside the process named ZalnoVel.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Current.Shutdown();
        }
        /// <summary>
        /// Returns the Vietnamese caption only when Language is exactly "V"; any other value gives
        /// the English one.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                if (Language == "V")
                    return "Ngoại tệ";
                return"Fc";
            }
        }
        public static string ReportTypeCaption
        {
            get
            {
                if (Language == "V")
                    return "Mẫu "+HomeCurrency+"/"+"Ngoại tệ";
                // With HomeCurrency "VND" and a non-"V" language this gives "Report form VND/Fc".
                return "Report form " + HomeCurrency + "/" + "Fc";
            }
        }
    }

    internal class StartUp : StartupBase
    {
        /// <summary>
        /// A one-row table that the filter window edits in place through DataContext, and that Show
        /// reads back after the dialog closes.
        /// </summary>
        DataTable dtFilter = new DataTable("Filter");
        string storeUpdate = "";
        /// <summary>
        /// Stays 0 in this class, so Show always picks the Vbrowse1 or Ebrowse1 column list.
        /// </summary>
        int nMau_bc = 0;
        int nYear = DateTime.Now.Year;
        int nMonth = DateTime.Now.Month;
  
        public StartUp() { }
        DataSet dsFXBtpbcc;
        DataRow drCommandInfo;
        LorlaNor.SM.FormBrowse1.FormBrowse1 oBrowse;
        private SqlCommand cmdQuery;
  
        public static DateTime ngay_loc; 
        public static DateTime M_ngay_ct0;
        public static DateTime M_Ngay_ks;  
        string[] sFieldArrays;
        string sPb_Phi, sPb_bpht, sPb_Px, sPb_vv, sPb_tk, sDien_giai, sMa_dvcs;
        DateTime ngay_ct1, ngay_ct2;
        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "FXBtpbcc";
            Show(JalroTra.StartupBase.Menu_Id);
        }
        private void Show(string menu_Id)
        {
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, menu_Id);
            // When the command row is missing, Show returns inside the ZalnoVel host; otherwise it
            // requests application shutdown.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown();
                else
                    return;
            }
            M_ngay_ct0 = (DateTime)JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            // M_Ngay_ks is the closing date. The allocate, delete and print handlers compare the
            // chosen period's month against it.
            M_Ngay_ks = (DateTime)JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KS");
            nMonth = int.Parse(JalroTra.StartupBase.SysObj.GetSysVar("M_THANG1").ToString());
            // These dates only seed the filter row; they are recomputed from the chosen year and
            // period after the dialog.
            ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(DateTime.Now.Year, DateTime.Now.Month);
            ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(DateTime.Now.Year, DateTime.Now.Month);
            dtFilter.Columns.Add("nam", typeof(int));
            dtFilter.Columns.Add("ky", typeof(int));
            dtFilter.Columns.Add("ngay_ct1", typeof(DateTime));
            dtFilter.Columns.Add("ngay_ct2", typeof(DateTime));
            dtFilter.Columns.Add("ma_phi_yn");
            dtFilter.Columns.Add("ma_bpht_yn");
            dtFilter.Columns.Add("ma_px_yn");
            dtFilter.Columns.Add("ma_vv_yn");
            dtFilter.Columns.Add("tk_yn");
            dtFilter.Columns.Add("dien_giai");
            dtFilter.Columns.Add("ma_dvcs");
            // Values follow the column order above: the current year, the stored period, the
            // current month's dates, every grouping flag "1", a default description and an empty
            // unit.
            dtFilter.Rows.Add(new object[] {DateTime.Now.Year,nMonth,ngay_ct1,ngay_ct2,"1","1","1","1","1", "Bút toán phân bỏ CCDC", ""});

            var frm = new ToolAllocationWindow();
            frm.DisplayLanguage = App.Language;
            frm.DataContext = dtFilter;
            frm.BindingSysObj = JalroTra.StartupBase.SysObj;
            frm.Title = LorlaNor.SysFunc.Cat_Dau((drCommandInfo)[JalroTra.StartupBase.M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
            LorlaNor.SysFunc.LoadIcon(frm);
            var dialogResult = frm.ShowDialog();
            // Returns on both Cancel (false) and a dialog closed without a result (null).
            if (!dialogResult.GetValueOrDefault() || !dialogResult.HasValue)
                return;

            // store_proc holds the procedure name first; an optional second part after ';' is kept
            // in storeUpdate.
            string[] storeparam = drCommandInfo["store_proc"].ToString().Split(";".ToCharArray());
            if (storeparam.Length == 0) return;
            if (storeparam.Length > 1)
            {
                storeUpdate = storeparam[1];
            }
            sPb_Phi = sDien_giai = sMa_dvcs = sPb_tk = "";
            nYear = (int)dtFilter.Rows[0]["nam"]; 
            nMonth = (int)dtFilter.Rows[0]["ky"];
            sPb_Phi = dtFilter.Rows[0]["ma_phi_yn"].ToString().Trim();
            sPb_bpht = dtFilter.Rows[0]["ma_bpht_yn"].ToString().Trim();
            sPb_Px = dtFilter.Rows[0]["ma_px_yn"].ToString().Trim();
            sPb_vv = dtFilter.Rows[0]["ma_vv_yn"].ToString().Trim();
            sPb_tk = dtFilter.Rows[0]["tk_yn"].ToString().Trim(); 
            sDien_giai = dtFilter.Rows[0]["dien_giai"].ToString().Trim();
            sMa_dvcs = dtFilter.Rows[0]["ma_dvcs"].ToString().Trim();

            ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(nYear, nMonth);
            ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(nYear, nMonth);
            // Writes the chosen period back to M_THANG1, so the next run's filter starts on it.
            JalroTra.StartupBase.SysObj.SetSysvar("M_THANG1", nMonth);


            cmdQuery = new SqlCommand(storeparam[0]);
            cmdQuery.CommandType = CommandType.StoredProcedure;

            cmdQuery.Parameters.Add("@Nam", SqlDbType.Int).Value = nYear;
            cmdQuery.Parameters.Add("@Ky", SqlDbType.Int).Value = nMonth;
            cmdQuery.Parameters.Add("@Pb_phi", SqlDbType.Char).Value = sPb_Phi;
            cmdQuery.Parameters.Add("@Pb_bpht", SqlDbType.Char).Value = sPb_bpht;
            cmdQuery.Parameters.Add("@Pb_px", SqlDbType.Char).Value = sPb_Px;
            cmdQuery.Parameters.Add("@Pb_vv", SqlDbType.Char).Value = sPb_vv;
            cmdQuery.Parameters.Add("@pb_tk", SqlDbType.Char).Value = sPb_tk;
            cmdQuery.Parameters.Add("@Dien_giai", SqlDbType.NVarChar).Value = sDien_giai;
            // An empty unit becomes the "%" wildcard; @Ma_dvcs0 always takes the unit in the first
            // row of DmdvcsInfo.
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = string.IsNullOrEmpty(sMa_dvcs) ? "%" : sMa_dvcs;
            cmdQuery.Parameters.Add("@Ma_dvcs0", SqlDbType.VarChar).Value = JalroTra.StartupBase.SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"];
            // This command object is kept in cmdQuery. Later handlers change only @Action, so
            // year, period, flags and unit stay as chosen here.
            cmdQuery.Parameters.Add("@Action", SqlDbType.Char).Value = "SEL";
            dsFXBtpbcc = JalroTra.StartupBase.SysObj.ExcuteReader(cmdQuery);
            if (dsFXBtpbcc == null || dsFXBtpbcc.Tables.Count == 0) return;

            if (JalroTra.StartupBase.M_LAN.Equals("V"))
                if (nMau_bc == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (nMau_bc == 0)
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            // The first entry of the browse definition is a column list with a {0} slot for the
            // optional grouping columns built below.
            string str = sFieldArrays[0];
            string strImport = "";
            if (sPb_vv == "1")
            {
                strImport += ";ma_vv:H=Mã dự án:100";
            }
            if (sPb_bpht == "1")
            {
                strImport += ";ma_bpht:H=Mã bpht:100";
            }
            if (sPb_Phi == "1")
            {
                strImport += ";ma_phi:H=Mã phí:100";
            }
            if (sPb_Px == "1")
            {
                strImport += ";ma_px:H=Mã phân xưởng:100";
            }
            // Removing the ';' before {0} lets each added column bring its own leading ';'. For
            // example "a:H=x:80;{0}" with the project and fee flags set becomes
            // "a:H=x:80;ma_vv:H=Mã dự án:100;ma_phi:H=Mã phí:100", and with no flags it becomes
            // "a:H=x:80".
            str = str.Replace(";{0}", "{0}");
            str = string.Format(str, strImport);
            oBrowse = new LorlaNor.SM.FormBrowse1.FormBrowse1(JalroTra.StartupBase.SysObj, dsFXBtpbcc.Tables[0].DefaultView, str);
            // Plain F4 is handled in PreviewKeyUp, and the F4 event handler itself does nothing.
            // F7 prints through the F7 event only.
            oBrowse.frmBrw.PreviewKeyUp += frmBrw_PreviewKeyUp;
            oBrowse.F4 += oBrowse_F4;
            oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Moi);
            oBrowse.F7 += oBrowse_F7;
            oBrowse.frmBrw.ToolBar.Cm_In += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_In);
            oBrowse.F8 += oBrowse_F8;
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xoa);
            // Renames toolbar items 0 and 7 to create and delete entry and enables item 7,
            // assuming tbList contains at least eight ToolBarButton items.
            var o = oBrowse.frmBrw.ToolBar.FindName("tbList");
            if (o != null)
            {
                var tlbb = o as ToolBar;
                (tlbb.Items[0] as ToolBarButton).Text = !JalroTra.StartupBase.M_LAN.Equals("V") ? "Create entry" : "Tạo bút toán";
                (tlbb.Items[7] as ToolBarButton).Text = !JalroTra.StartupBase.M_LAN.Equals("V") ? "Delete entry" : "Xoá bút toán";
                
                (tlbb.Items[7] as ToolBarButton).IsEnabled = true;
                // Writes every toolbar button's text with its index to the debug output.
                for (int i = 0; i < tlbb.Items.Count; i++)
                    System.Diagnostics.Debug.WriteLine((tlbb.Items[i] as ToolBarButton).Text, i.ToString());
            }


            LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = App.Language;
            oBrowse.frmBrw.EscToClose = true;
            oBrowse.frmBrw.Title = drCommandInfo[JalroTra.StartupBase.M_LAN.Equals("V") ? "bar" : "bar2"].ToString().Trim();
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(oBrowse.frmBrw.Title);
            oBrowse.frmBrw.LanguageID = "FXBtpbcc_1";
            // Blocks until the browse window closes; the handlers wired above run while it is
            // open.
            oBrowse.ShowDialog();
        }

        private void frmBrw_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only F4 without modifiers starts allocation; Shift+F4 and similar are ignored here.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None && e.Key == System.Windows.Input.Key.F4)
                ToolBar_Cm_Moi();
        }

        /// <summary>
        /// Runs F4 before F7 when the period is not closed, so the report data is read after the
        /// allocation has run. This path skips the empty-list and duplicate checks done in ToolBar_Cm_Moi.
        /// </summary>
        private void ToolBar_Cm_In()
        {
            DataTable tblInfo = new DataTable("tblInfo");
            tblInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            tblInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            tblInfo.Columns.Add(new DataColumn("ngay_loc", typeof(DateTime)));

            // This extra table is appended to the F7 result so the report can show the period
            // dates and ngay_loc.
            tblInfo.Rows.Add(new object[] { ngay_ct1, ngay_ct2, ngay_loc }); 

            var ngay = LorlaNor.NgayTC.StartOfPeriod(nYear, nMonth);
            // Year*12+month turns a date into one month counter. For example March 2024 gives
            // 24291 and a February 2024 closing date gives 24290, so the period counts as open and
            // is allocated again before printing.
            if (ngay.Year*12 + ngay.Month > M_Ngay_ks.Year*12 + M_Ngay_ks.Month)
            {
                cmdQuery.Parameters["@Action"].Value = "F4";//Phân bổ
                JalroTra.StartupBase.SysObj.ExcuteReader(cmdQuery);
            }

            // Leaves @Action at "F7" on the shared command after printing.
            cmdQuery.Parameters["@Action"].Value = "F7";
            var data = JalroTra.StartupBase.SysObj.ExcuteReader(cmdQuery);
            data.Tables.Add(tblInfo);
            // The report template is the rep_file of the command row, filled with the F7 tables
            // plus tblInfo.
            new SmReport.ReportManager(JalroTra.StartupBase.SysObj, drCommandInfo["rep_file"].ToString()).Preview(data); 
        }
        private void oBrowse_F7(object sender, EventArgs e)
        {
            ToolBar_Cm_In();
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
             
        }
        private void ToolBar_Cm_Moi()
        {
            var ngay = LorlaNor.NgayTC.StartOfPeriod(nYear, nMonth);
            // A period whose month counter is at or below the closing month is locked, so
            // allocation stops with a message.
            if (ngay.Year*12 +ngay.Month <= M_Ngay_ks.Year*12 + M_Ngay_ks.Month)
            {
                JalroTra.ExMessageBox.Show(385, JalroTra.StartupBase.SysObj,
                                                      "Số liệu đã được khoá sổ không thể phân bổ được!", "",
                                                      MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Checks the list loaded at startup; this handler does not reload it first.
            if (dsFXBtpbcc.Tables[0].DefaultView.Count == 0)
            {
                JalroTra.ExMessageBox.Show(386, JalroTra.StartupBase.SysObj,
                                                      "Không có số liệu để phân bổ!", "", MessageBoxButton.OK,
                                                      MessageBoxImage.Asterisk);
                return;
            }

            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The culture is switched to en-US only while the query is built, and restored before
            // it runs.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            // Looks for existing PK6 vouchers in the period for units starting with the chosen
            // unit; an empty unit matches every unit through LIKE '%'.
            SqlCommand sqlQuery = new SqlCommand("SELECT 1 FROM CT00 WHERE ngay_ct BETWEEN @Ngay_ct1 AND @Ngay_ct2 AND ma_ct = 'PK6' AND ma_dvcs LIKE @Ma_dvcs + '%'");
            sqlQuery.Parameters.Add("@Ngay_ct1", SqlDbType.DateTime).Value = ngay_ct1.Date;
            sqlQuery.Parameters.Add("@Ngay_ct2", SqlDbType.DateTime).Value = ngay_ct2.Date;
            sqlQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = sMa_dvcs ?? "";
            System.Diagnostics.Debug.WriteLine(sqlQuery.CommandText, "Check command");
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            var dsTmp = JalroTra.StartupBase.SysObj.ExcuteReader(sqlQuery);
            if (dsTmp != null && dsTmp.Tables.Count > 0 && dsTmp.Tables[0].Rows.Count > 0)
            {
                // The default button is No, so allocation for a period that already has entries
                // runs again only on an explicit Yes.
                if (ExMessageBox.Show(390, JalroTra.StartupBase.SysObj, string.Format("Các phân bổ như vậy của kỳ [{0}] đã có. Có phân bổ lại không?", nMonth), "",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
            }

            System.Diagnostics.Debug.WriteLine("F4-Phân bổ");
            cmdQuery.Parameters["@Action"].Value = "F4";//Phân bổ
            JalroTra.StartupBase.SysObj.ExcuteReader(cmdQuery);
            JalroTra.ExMessageBox.Show(395, JalroTra.StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        void ToolBar_Cm_Xoa()
        {
            // Passes nulls because oBrowse_F8 uses neither argument.
            oBrowse_F8(null, null);
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            var ngay = LorlaNor.NgayTC.StartOfPeriod(nYear, nMonth);
            // Uses the same month-counter lock test as allocation, so entries of a closed period
            // cannot be deleted.
            if (ngay.Year*12 + ngay.Month <= M_Ngay_ks.Year*12 + M_Ngay_ks.Month)
            {
                JalroTra.ExMessageBox.Show(400, JalroTra.StartupBase.SysObj,
                                                      "Số liệu đã được khoá sổ không thể xoá phân bổ được!", "",
                                                      MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Deletion needs an explicit Yes; No is the default button.
            if (JalroTra.ExMessageBox.Show(405, JalroTra.StartupBase.SysObj,
                                                      string.Format("Xóa bút toán phân bổ của kỳ [{0}]?", nMonth), "",
                                                      MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                      MessageBoxResult.No) == MessageBoxResult.No) return;
            System.Diagnostics.Debug.WriteLine("F8-Xoá phân bổ");
            cmdQuery.Parameters["@Action"].Value = "F8";//Xoa
            JalroTra.StartupBase.SysObj.ExcuteReader(cmdQuery);
            JalroTra.ExMessageBox.Show(410, JalroTra.StartupBase.SysObj,
                                                  "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK,
                                                  MessageBoxImage.Asterisk);
             
        }

        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int nIndex = 0;
            if (oBrowse.ActiveRecord != null) nIndex = oBrowse.ActiveRecord.Index; 
            dsFXBtpbcc = JalroTra.StartupBase.SysObj.ExcuteReader(cmdQuery);
            if (dsFXBtpbcc == null || dsFXBtpbcc.Tables.Count == 0) return; 

            oBrowse.DataGrid.DataSource = dsFXBtpbcc.Tables[0].DefaultView;
            if (nIndex > 0 && oBrowse.DataGrid.Records.Count > 0 && oBrowse.DataGrid.Records.Count > nIndex)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[nIndex];
        }

    }
}
