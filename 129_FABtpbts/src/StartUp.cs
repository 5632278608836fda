/*
 * Runs a menu command that creates, prints and deletes allocation postings for one period through
 * a single stored procedure. Show reads the command's settings, collects the year, period,
 * allocation flags, description and unit in a filter dialog, and then runs the procedure with
 * @Action "SEL" to fill a browse grid. The grid's keys and toolbar buttons call ToolBar_Cm_Moi,
 * ToolBar_Cm_In and oBrowse_F8. Each of these reuses the same cmdQuery and changes only @Action to
 * "F4", "F7" or "F8". They also depend on nYear, nMonth, the period dates and dsFABtpbts, which
 * Show sets before the grid opens.
 */
using System;
using System.Linq;
using System.Data;
using JalroTra;
using LorlaNor.SM.FormBrowse1;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using SmReport;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using System.Data.SqlClient;
using System.Globalization;
using System.Threading;
using System.Diagnostics;
using LorlaNor.SM.SMFormBrowse1;

namespace FABtpbts
{
    class StartUp : StartupBase
    {
        #region Variables
        DataTable dtFilter = new DataTable("Filter");
        DataSet dsFABtpbts;
        private string storeUpdate = "";
        private int nMau_bc = 0;
        int nYear = DateTime.Now.Year, nMonth = DateTime.Now.Month;
        string[] sFieldArrays;
        DataRow drCommandInfo;
        LorlaNor.SM.FormBrowse1.FormBrowse1 oBrowse;
        SqlCommand cmdQuery;
        string sPb_Phi, sPb_bpht, sPb_Px, sPb_vv, sPb_tk;
        string sDien_giai; string sMa_dvcs;
        DateTime ngay_ct1, ngay_ct2, ngay_ct0;
        /// <summary>
        /// Filled from system variables in Show. M_Ngay_ks acts as the locking month in the create,
        /// print and delete handlers: each compares year*12+month of the chosen period against it.
        /// </summary>
        public static DateTime M_ngay_ct0, M_Ngay_ks;
        #endregion
        public override void Run()
        {
            Namespace = "FABtpbts";
            Show(Menu_Id);
        }

        void Show(string menu_Id)
        {
            //Check Command
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, menu_Id);
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                // When the command row is missing, the application is shut down unless the current
                // process has the named host's name, in which case the method only returns.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown();
                else return;
            }

            //Form Loc;
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_Ngay_ks = (DateTime)SysObj.GetSysVar("M_NGAY_KS");

            nMonth = int.Parse(SysObj.GetSysVar("M_THANG1").ToString());
            ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(DateTime.Now.Year, DateTime.Now.Month);
            ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(DateTime.Now.Year, DateTime.Now.Month);
            dtFilter.Columns.Add("nam", typeof(int));
            dtFilter.Columns.Add("ky", typeof(int));
            dtFilter.Columns.Add("ngay_ct1", typeof(DateTime));
            dtFilter.Columns.Add("ngay_ct2", typeof(DateTime));
            dtFilter.Columns.Add("ma_bpht_yn");
            dtFilter.Columns.Add("ma_px_yn");
            dtFilter.Columns.Add("ma_phi_yn");
            dtFilter.Columns.Add("tk_yn");
            dtFilter.Columns.Add("ma_vv_yn");
            dtFilter.Columns.Add("dien_giai");
            dtFilter.Columns.Add("ma_dvcs");
            // Columns 4 to 8 (ma_bpht_yn, ma_px_yn, ma_phi_yn, tk_yn, ma_vv_yn) default to "1" and
            // may be overwritten from the command's parameter string below.
            dtFilter.Rows.Add(DateTime.Now.Year, nMonth, ngay_ct1, ngay_ct2, "1", "1", "1", "1", "1", "Bút toán phân bỏ TSCĐ", "");

            //Phan lap chuoi
            string[] parArray = drCommandInfo["parameter"].ToString().Split(";".ToCharArray());
            // At most five ';'-separated values are copied, in order, into columns 4 to 8. For
            // example, "1;0;1" sets ma_bpht_yn=1, ma_px_yn=0 and ma_phi_yn=1, and leaves tk_yn and
            // ma_vv_yn at "1".
            for (int i = 0; i < parArray.Length && i < 5; i++)
                dtFilter.Rows[0][i + 4] = parArray[i];

            //Gan vao form
            FABtpbtsLoc oLoc = new FABtpbtsLoc();
            oLoc.DisplayLanguage = App.Language;
            oLoc.DataContext = dtFilter;
            oLoc.BindingSysObj = SysObj;
            oLoc.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? drCommandInfo["bar"] : drCommandInfo["bar2"]).ToString());
            SysFunc.LoadIcon(oLoc);
            bool? result = oLoc.ShowDialog();
            // A cancelled or closed dialog returns null or false, and nothing is queried.
            if (!(result ?? false)) return;

            string[] storeName = drCommandInfo["store_proc"].ToString().Split(";".ToCharArray());
            if (storeName.Length == 0) return;
            // store_proc holds the query procedure first; an optional second name is kept in
            // storeUpdate.
            if (storeName.Length > 1) storeUpdate = storeName[1];

            sPb_Phi=sPb_bpht=sPb_Px=sPb_vv=sPb_tk=sDien_giai=sMa_dvcs = "";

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
            // Unlike ngay_ct1 and ngay_ct2, which come from the period helper, ngay_ct0 is always
            // the first calendar day of the chosen month. It feeds the printed report's info
            // table.
            ngay_ct0=new System.DateTime(nYear,nMonth,1);

            // Writes the chosen period back to M_THANG1, so the next run's dialog opens on it.
            SysObj.SetSysvar("M_THANG1", nMonth);
            // This command object is kept for the browse's lifetime. The handlers change only
            // @Action, so every later call uses the year, period, flags and unit chosen here.
            cmdQuery = new SqlCommand(storeName[0]);
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Nam", SqlDbType.Int).Value = nYear;
            cmdQuery.Parameters.Add("@Ky", SqlDbType.Int).Value = nMonth;
            cmdQuery.Parameters.Add("@Pb_phi", SqlDbType.Char).Value = sPb_Phi;
            cmdQuery.Parameters.Add("@Pb_bpht", SqlDbType.Char).Value = sPb_bpht;
            cmdQuery.Parameters.Add("@Pb_px", SqlDbType.Char).Value = sPb_Px;
            cmdQuery.Parameters.Add("@Pb_vv", SqlDbType.Char).Value = sPb_vv;
            cmdQuery.Parameters.Add("@pb_tk", SqlDbType.Char).Value = sPb_tk;
            cmdQuery.Parameters.Add("@Dien_giai", SqlDbType.NVarChar).Value = sDien_giai;
            // An empty unit is sent as "%". The check query in ToolBar_Cm_Moi makes the same
            // substitution for its LIKE, where "%" matches every unit.
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = !string.IsNullOrEmpty(sMa_dvcs) ? sMa_dvcs : "%"; 
            cmdQuery.Parameters.Add("@Ma_dvcs0", SqlDbType.VarChar).Value = SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"];
            cmdQuery.Parameters.Add("@Action", SqlDbType.Char).Value = "SEL";
            dsFABtpbts = SysObj.ExcuteReader(cmdQuery);
            if (dsFABtpbts == null || dsFABtpbts.Tables.Count == 0) return;

            //Form Browse
            if (M_LAN.Equals("V"))
                sFieldArrays = (nMau_bc == 0 ? drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray()) : drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray()));
            else
                sFieldArrays = (nMau_bc == 0 ? drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray()) : drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray()));

            // nMau_bc stays 0 in this class, so the browse1 layout (V or E by language) is the one
            // used. Its first '|' part is a column spec with a {0} slot for the optional code
            // columns.
            string sColumn = sFieldArrays[0];
            string strAddColumn = "";
            if (sPb_vv == "1") strAddColumn += (M_LAN.Equals("V") ? ";ma_vv:H=Mã dự án:100" : ";ma_vv:H=Project code:100");
            if (sPb_bpht == "1") strAddColumn += (M_LAN.Equals("V") ? ";ma_bpht:H=Mã bpht:100" : ";ma_bpht:H=GL department code:100");
            if (sPb_Phi == "1") strAddColumn += (M_LAN.Equals("V") ? ";ma_phi:H=Mã phí:100" : ";ma_phi:H=Cost code:100");
            if (sPb_Px == "1") strAddColumn += (M_LAN.Equals("V") ? ";ma_px:H=Mã phân xưởng:100" : ";ma_px:H=Factory code:100");
            // Each added column entry starts with ';', so the separator before {0} is removed
            // first. For example, "ngay_ct;{0};tien" becomes "ngay_ct{0};tien"; with only
            // sPb_vv="1" it yields "ngay_ct;ma_vv:H=...:100;tien", and with no flags it yields
            // "ngay_ct;tien".
            sColumn = sColumn.Replace(";{0}", "{0}");
            sColumn = string.Format(sColumn, strAddColumn);
            oBrowse = new FormBrowse1(SysObj, dsFABtpbts.Tables[0].DefaultView, sColumn);
            // F4 key-up on the grid window and the first toolbar button create postings. F7 and
            // the print button print. F8 and the delete button remove postings.
            oBrowse.frmBrw.PreviewKeyUp += new KeyEventHandler(frmBrw_PreviewKeyUp);
            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Moi);
            
            oBrowse.F7 += new FormBrowse1.GridKeyUp_F7(oBrowse_F7);
            oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(ToolBar_Cm_In);

            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
            
            //Chinh sua lai toolbar
            var oFind = oBrowse.frmBrw.ToolBar.FindName("tbList");
            if (oFind != null)
            {
                // Items 0, 6 and 7 are picked by position in the toolbar's item list: 0 is
                // relabelled as the create button, 6 as print, and 7 is enabled. The loop only
                // writes every button's text to debug output.
                ToolBar oToolbar = (oFind as ToolBar);
                (oToolbar.Items[0] as ToolBarButton).Text = "Tạo bút toán";
                (oToolbar.Items[6] as ToolBarButton).Text = "In";
                (oToolbar.Items[7] as ToolBarButton).IsEnabled = true;
                for (int i = 0; i < oToolbar.Items.Count; i++)
                    System.Diagnostics.Debug.WriteLine((oToolbar.Items[i] as ToolBarButton).Text, i.ToString());
            }

            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = App.Language;
            oBrowse.frmBrw.EscToClose = true;
            oBrowse.frmBrw.Title = (M_LAN.Equals("V") ? drCommandInfo["bar"] : drCommandInfo["bar2"]).ToString().Trim();
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(oBrowse.frmBrw.Title);
            oBrowse.frmBrw.LanguageID = "FABtpbts_1";
            // Modal, so Show returns only after the browse window closes.
            oBrowse.ShowDialog();
        }

        #region Toolbar Event
        private void frmBrw_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // F4 acts only when no modifier key is held. F7 prints through the browse F7 event.
            if ((Keyboard.Modifiers == ModifierKeys.None) && (e.Key == Key.F4)) ToolBar_Cm_Moi();
        }

        void ToolBar_Cm_In()
        {
            // Both date columns hold ngay_ct0. The table is appended to the F7 result set as
            // "tblInfo" for the report.
            DataTable dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Rows.Add(ngay_ct0, ngay_ct0);
            // The F4 action runs on the same command, when the period is not closed, before the F7
            // data is read for the report.
            DateTime checkDate = LorlaNor.NgayTC.StartOfPeriod(nYear, nMonth);
            if (checkDate.Year * 12 + checkDate.Month > M_Ngay_ks.Year * 12 + M_Ngay_ks.Month)
            {
                cmdQuery.Parameters["@Action"].Value = "F4";
                SysObj.ExcuteReader(cmdQuery);
            }
            cmdQuery.Parameters["@Action"].Value = "F7";
            DataSet dsTemp = new DataSet();
            dsTemp = SysObj.ExcuteReader(cmdQuery);
            // dsTemp is whatever the F7 call returns; the report file named by rep_file previews
            // it together with tblInfo.
            dsTemp.Tables.Add(dtInfo);

            ReportManager rManager = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            rManager.Preview(dsTemp);
        }
        void oBrowse_F7(object sender, EventArgs e) { ToolBar_Cm_In(); }
        private void oBrowse_F4(object sender, EventArgs e)
        { }

        void ToolBar_Cm_Moi()
        {
            //Check ngay khoa
            DateTime checkDate = LorlaNor.NgayTC.StartOfPeriod(nYear, nMonth);
            // Refuses when the chosen period's month is not after the month of M_Ngay_ks. For
            // example, with M_Ngay_ks in month 5 of year Y, any period of year Y up to 5 is
            // refused and period 6 goes ahead.
            if (checkDate.Year * 12 + checkDate.Month <= M_Ngay_ks.Year * 12 + M_Ngay_ks.Month)
            {
                ExMessageBox.Show(365, SysObj, "Số liệu đã được khoá sổ không thể phân bổ được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Checks the rows returned by the last SEL or F4 call stored in dsFABtpbts.
            if (dsFABtpbts.Tables[0].DefaultView.Count == 0)
            {
                ExMessageBox.Show(395,SysObj, "Không có số liệu để phân bổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            #region Kiểm tra phân bổ lại
            CultureInfo oldCI = Thread.CurrentThread.CurrentCulture;
            // en-US makes "MMM dd yyyy" produce English month abbreviations in the inline date
            // literals. The thread culture is restored as soon as the text is built, before the
            // query runs.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            //Kiem tra PB lai
            SqlCommand cmdCheck = new SqlCommand(
                string.Format(
                "SELECT 1 " +
                "FROM CT00 " +
                "WHERE ngay_ct BETWEEN '{0}' " +
                "AND '{1}' " +
                "AND ma_ct = 'PK5' "+
                "AND ma_dvcs LIKE @Ma_dvcs"
                , ngay_ct1.ToString("MMM dd yyyy")
                , ngay_ct2.ToString("MMM dd yyyy"))
                );
            cmdCheck.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = string.IsNullOrEmpty(sMa_dvcs) ? "%" : sMa_dvcs;
            Debug.WriteLine(cmdCheck.CommandText, "Check command");
            Thread.CurrentThread.CurrentCulture = oldCI;
            DataSet dsCt00 = SysObj.ExcuteReader(cmdCheck);
            // Existing 'PK5' entries in CT00 within ngay_ct1 to ngay_ct2 for the unit trigger a
            // Yes/No prompt that defaults to No. Answering No stops the run; an empty result goes
            // straight on.
            if (dsCt00 != null && dsCt00.Tables.Count > 0 &&
                dsCt00.Tables[0].Rows.Count > 0 &&
                ExMessageBox.Show(370,SysObj, string.Format("Các phân bổ như vậy của kỳ [{0}] đã có. Có phân bổ lại không?", nMonth), "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;
            #endregion

            Debug.WriteLine("F4-Phân bổ");
            cmdQuery.Parameters["@Action"].Value = "F4";
            // dsFABtpbts is replaced with the data set that the F4 call returns.
            dsFABtpbts = SysObj.ExcuteReader(cmdQuery);
            ExMessageBox.Show(375,SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        void ToolBar_Cm_Xoa() { oBrowse_F8(null, null); }
        private void oBrowse_F8(object sender, EventArgs e)
        {
            // Nothing happens when the grid has no records.
            if (oBrowse.frmBrw.oBrowse.Records.Count <= 0) return;
            //Check ngay khoa
            DateTime checkDate = LorlaNor.NgayTC.StartOfPeriod(nYear, nMonth);
            if (checkDate.Year * 12 + checkDate.Month <= M_Ngay_ks.Year * 12 + M_Ngay_ks.Month)
            {
                ExMessageBox.Show(380, SysObj, "Số liệu đã được khoá sổ không thể xoá phân bổ được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The confirmation defaults to No, and only Yes runs the F8 action. It runs as a
            // non-query, so dsFABtpbts is left unchanged.
            if (ExMessageBox.Show(385, SysObj, string.Format("Có chắc chắn xoá bút toán phân bổ của kỳ [{0}] không?", nMonth), "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            Debug.WriteLine("F8-Xoá phân bổ");
            cmdQuery.Parameters["@Action"].Value = "F8";
            SysObj.ExcuteNonQuery(cmdQuery);
            ExMessageBox.Show(390, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        //Nếu có lỗi cập nhật lại cả lưới.
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int nCurIndex = 0;
            if (oBrowse.ActiveRecord != null) nCurIndex = oBrowse.ActiveRecord.Index;
            dsFABtpbts = SysObj.ExcuteReader(cmdQuery);
            if (dsFABtpbts == null || dsFABtpbts.Tables.Count == 0) return;
            oBrowse.DataGrid.DataSource = dsFABtpbts.Tables[0].DefaultView;
            if (nCurIndex > 0 && oBrowse.DataGrid.Records.Count > 0 && oBrowse.DataGrid.Records.Count > nCurIndex)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[nCurIndex];
        }
        #endregion
    }
}
