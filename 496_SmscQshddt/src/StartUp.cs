/*
 * Prepares next year's electronic invoice book declarations from this year's books, then posts
 * them into the book catalogue. Show asks for a year and loads the working table ExQshddt through
 * the SmscQshddt_load procedure. It then opens a FormBrowse grid over that table with extra
 * toolbar buttons; keys and buttons route to handlers that share the Mode field so that one action
 * runs at a time. Add, edit, delete and auto-fill write straight to the ExQshddt database table
 * with SQL built from the row's columns, and AcceptChanges keeps the in-memory table in step.
 * XuLyButton_Click checks the prepared codes with checkvalidcode, then for each pending row
 * inserts the book, its template, report entries and user rights, and marks the row processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Diagnostics;
using LorlaNor;
using JalroTra;
using SmDefine;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.FormBrowse;
using LordeVik;
using SmErrorLib;
using Infragistics.Windows.DataPresenter.Events;

using System.Data.Common;
using System.Windows.Input;
using System.Windows.Media;

namespace SmscQs_hddt
{
    /// <summary>
    /// Entry point for the screen. Run is the only override, and Show fills every field before the
    /// grid opens, so the handlers below assume Show has completed.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Option value read in Show. When it is "1", the template sequence is the part of mau_hd
        /// after the first '/'; otherwise the fixed "001" is used (see CreateMaFile and
        /// XuLyButton_Click).
        /// </summary>
        public static String M_TT_AD_HDDT;
        /// <summary>
        /// Result of SmscQshddt_load. Its first table backs the ExQshddt property and the grid's
        /// view, so every handler reads and edits the same rows.
        /// </summary>
        private DataSet ExQshddtSource;
        

        /// <summary>
        /// Working year, replaced by the year typed into the filter dialog; it is embedded as the
        /// nam condition in every UPDATE, DELETE and Newsource query.
        /// </summary>
        public static int nYear = DateTime.Now.Year;
        /// <summary>
        /// Table name used for the generated UPDATE, INSERT and DELETE statements and to fetch
        /// column lengths in AutoButton_Click.
        /// </summary>
        public static String sTableName ="ExQshddt";
        /// <summary>
        /// Menu command row; its Title/Title2 and Vbrowse1/Ebrowse1 columns give the captions and
        /// the grid column list for the current language.
        /// </summary>
        private DataRow drCommandInfo;
        private FormBrowse oBrowse;
        /// <summary>
        /// Action in progress. Handlers return early unless it is None, so a second key press
        /// cannot open another dialog while one is open.
        /// </summary>
        private SmDefine.ActionTask atMode = ActionTask.None;
        public static DateTime M_NGAY_KY1;

        /// <summary>
        /// One-row table with a single int column nam; it serves as the filter dialog's DataContext
        /// to give it a default year.
        /// </summary>
        public static DataTable data = null;
        
        /// <summary>
        /// Columns left out of the generated UPDATE statements: keys, source-book fields, creation
        /// stamps and display-only values such as status_name and so_luong. AddNewRow does not use
        /// this list.
        /// </summary>
        private string[] NotUpdateColList = new string[] {"ma_qs_goc", "ma_qs_hddt", "mau_hd", "loai_hd", "so_seri", "so_ct1", "so_ct2",
            "ngay_qs1","ngay_qs2","date0","time0","user_id0","stt","status_name","status_name2","so_luong","ten_qs","ten_qs2","stt_rec", "user_name","user_name0","ten_qs_goc","ten_qs_goc2"};

        /// <summary>
        /// Sets Namespace on the base class before Show, then opens the screen for Menu_Id.
        /// </summary>
        public override void Run()
        {
            Namespace = "SmscQs_hddt";
            Show(Menu_Id);
        }


        /// <summary>
        /// Drives the whole session: read settings, ask for the year, load the rows, build the
        /// grid, then block in ShowDialog until the user closes it. Returning early at any step
        /// leaves the grid unopened.
        /// </summary>
        private void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);

            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            // Without a command row the screen cannot run. The application shuts down unless the
            // current process has one specific name, in which case only this screen returns.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) 
                    Application.Current.Shutdown();
                return;
            }

            M_TT_AD_HDDT = SysObj.GetOption("M_TT_AD_HDDT").ToString();

            SmscQsLoc frmF0 = new SmscQsLoc();

            data = new DataTable();
            data.Columns.Add(new DataColumn("nam", typeof(int)));
            DataRow r1 = data.NewRow();
            // The default year follows the month: from July onward it is the current year, before
            // July the previous one. For example, in March of year Y the dialog shows Y-1.
            if (DateTime.Now.Month > 6)
                r1["nam"] = DateTime.Now.Year;
            else
                r1["nam"] = DateTime.Now.Year - 1;
            data.Rows.Add(r1);
            frmF0.DataContext = data;
            frmF0.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if( M_LAN != "V"  )
                frmF0.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

            // Cancelling the filter dialog ends the screen before any data is loaded.
            if( frmF0.ShowDialog() ==false )
            {
                return;
            }

            nYear = Convert.ToInt32(frmF0.txtBegYear.Value);
            SqlCommand sfrm = new SqlCommand("SmscQshddt_load");

            sfrm.CommandType = CommandType.StoredProcedure;
            sfrm.Parameters.Add("@Nam", SqlDbType.Int).Value = nYear;
            // @user_id is read from the first row of UserInfo, so that table must hold at least
            // one row.
            sfrm.Parameters.Add("@user_id", System.Data.SqlDbType.Int).Value = (int)SysObj.UserInfo.Rows[0]["user_id"];
            ExQshddtSource = SysObj.ExcuteReader(sfrm);
            
            // A null result or an empty DataSet stops here, because ExQshddt reads Tables[0] and
            // would fail on either.
            if (ExQshddtSource == null || ExQshddtSource.Tables.Count == 0)
                return;
           
            string sBrowseListVie = drCommandInfo["Vbrowse1"].ToString();
            string sBrowseListEng = drCommandInfo["Ebrowse1"].ToString();
            string sBrowseList = (M_LAN == "V") ? sBrowseListVie : sBrowseListEng;


            // Sorting by stt shows rows in the order numbers that OnNew, AutoButton_Click and
            // DeleteSelectedRecord maintain.
            ExQshddt.DefaultView.Sort = "stt";
            oBrowse = new FormBrowse(SysObj, ExQshddt.DefaultView, sBrowseList);
            // F2 views, F3 edits, F4 adds and F8 deletes; the preview key handler adds Ctrl+F4.
            oBrowse.F2 += new FormBrowse.GridKeyUp_F2(oBrowse_F2);
            oBrowse.F3 += new FormBrowse.GridKeyUp_F3(oBrowse_F3);
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.PreviewKeyUp += new KeyEventHandler(frmBrw_PreviewKeyUp);
            oBrowse.F8 +=new FormBrowse.GridKeyUp_F8(oBrowse_F8);
            // Re-evaluates the Edit button each time the active record changes.
            oBrowse.frmBrw.oBrowse.RecordActivated += new EventHandler<RecordActivatedEventArgs>(RecordActivated_1);
            if (M_LAN == "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["title"].ToString());
            else
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["title2"].ToString());
            // Custom buttons go only into the toolbar named tbReport; if it is absent, the grid
            // opens with its stock buttons.
            object tbr = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (tbr != null)
            {
                var tb = tbr as System.Windows.Controls.ToolBar;
                //Insert new button
                ToolBarButton btnThemMoi = new ToolBarButton();
                btnThemMoi.BorderBrush = Brushes.Transparent;
                btnThemMoi.Name = "btnThemMoi";
                btnThemMoi.Text = "Mới";
                btnThemMoi.ToolTip = "F4";
                btnThemMoi.ImagePath = "Images\\AddNew.png";
                btnThemMoi.Click += new RoutedEventHandler(newButton_Click);
                // Each Insert shifts the items after it, so indexes 0, 4, 6, 7 and 8 refer to
                // positions after the earlier inserts. Reordering these blocks changes where the
                // buttons land.
                tb.Items.Insert(0, btnThemMoi);

                ToolBarButton btnXoa = new ToolBarButton();
                btnXoa.BorderBrush = Brushes.Transparent;
                btnXoa.Name = "btnXoa";
                btnXoa.Text = "Xoá";
                btnXoa.ToolTip = "F8";
                btnXoa.ImagePath = "Images\\Delete.png";
                btnXoa.Click += new RoutedEventHandler(delButton_Click);
                tb.Items.Insert(4, btnXoa);

                ToolBarButton btnXem = new ToolBarButton();
                btnXem.BorderBrush = Brushes.Transparent;
                btnXem.Name = "btnXem";
                btnXem.Text = "Xem";
                btnXem.ToolTip = "F2";
                btnXem.ImagePath = "Images\\View.png";
                btnXem.Click += new RoutedEventHandler(viewButton_Click);
                tb.Items.Insert(6, btnXem);

                ToolBarButton btnAuto = new ToolBarButton();
                btnAuto.BorderBrush = Brushes.Transparent;
                btnAuto.Name = "btnAuto";
                btnAuto.Text = "Khai báo tự động";
                btnAuto.ImagePath = "Images\\Copy.png";
                btnAuto.Click += new RoutedEventHandler(AutoButton_Click);
                tb.Items.Insert(7, btnAuto);

                ToolBarButton btnXuly = new ToolBarButton();
                btnXuly.BorderBrush = Brushes.Transparent;
                btnXuly.Name = "btnXuly";
                btnXuly.Text = "Xử lý";
                btnXuly.ImagePath = "Images\\Save.png";
                btnXuly.Click += new RoutedEventHandler(XuLyButton_Click);
                tb.Items.Insert(8, btnXuly);
				
                // Hides stock buttons this screen does not use. The loop also visits the new
                // buttons, but their names match no case.
                foreach (ToolBarButton btn in tb.Items)
                {
                    if (btn == null)
                        continue;
                    switch (btn.Name)
                    {
                        case "btnRefresh":
                        case "btnDetail":
                        case "btnDoiMa":
                        case "btnFilter":
                        case "btnOption":
                        case "btnPrint":
                            btn.Visibility = Visibility.Hidden;
                            break;
                    }

                }
            }
            // The filter dialog becomes the main window while the grid is modal, and it is closed
            // once the grid returns, which ends the session.
            Application.Current.MainWindow = frmF0;
            oBrowse.frmBrw.LanguageID = "SmscQs_hddtBrowse";
            oBrowse.ShowDialog();
            frmF0.Close();
            

        }

        /// <summary>
        /// Ctrl+F4 is caught here and marked handled, so the grid does not also treat it as F4; it
        /// is then sent to oBrowse_F5.
        /// </summary>
        private void frmBrw_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F4 && Keyboard.Modifiers == ModifierKeys.Control)
            {
                e.Handled = true;
                oBrowse_F5(sender, e);
            }
        }

        #region XuLyButton_Click

        /// <summary>
        /// Edit is enabled only while the grid holds at least one record; the other buttons keep
        /// their state.
        /// </summary>
        void RecordActivated_1(object sender, RecordActivatedEventArgs e)
        {
            object tb = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (tb != null)
            {
                var ttb = tb as System.Windows.Controls.ToolBar;
                foreach (ToolBarButton btn in ttb.Items)
                {
                    if (btn == null)
                        continue;
                    switch (btn.Name)
                    {
                        case "btnEdit":
                            btn.IsEnabled = (oBrowse.frmBrw.oBrowse.Records.Count > 0);
                            break;
                    }
                }


            }
        }

        private void newButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(sender, e);
        }

        /// <summary>
        /// Posting flow: sync status from the catalogue view, validate, confirm, then post each
        /// pending book and mark it processed. It runs only when no other action is in progress.
        /// </summary>
        private void XuLyButton_Click(object sender, RoutedEventArgs e)
        {
            if (Mode != ActionTask.None )
            {
                return;
            }
            // Newsource runs a fresh query on each access. The copy is taken once and used both
            // for the status sync and for the posting loop.
            DataTable dtsrc = Newsource.Copy();
            for (int i = 0; i < ExQshddt.Rows.Count; i++)
            {
                DataRow dr = ExQshddt.Rows[i];
                // Status is taken from trang_thai_kb of the view row with the same stt_rec; a row
                // with no match gets "0". UpdateInfo then refreshes so_luong and the status names.
                var v = dtsrc.Rows.Cast<DataRow>().Where(x => x["stt_rec"].ToString().Trim() == dr["stt_rec"].ToString().Trim()).FirstOrDefault();
                if (v != null)
                    dr["status"] = v["trang_thai_kb"];
                else
                    dr["status"] = "0";
                
                    
                UpdateInfo(dr);
            }

            // Validation runs after the status sync, so its pending test sees the catalogue's
            // current state.
            if (checkvalidcode() == false)
                return;

            if ( ExMessageBox.Show(5000, SysObj, "Chương trình sẽ tự động chuyển khai báo quyển c.từ hđđt sang danh mục quyển chứng từ. Có chắc chắn thực hiện không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // Only rows whose trang_thai_kb is "0" are posted. Each row runs in its own try
                // block, so a failure sets isError and the loop moves on to the next row.
                if (dtsrc != null && dtsrc.Rows.Count != 0)
                {
                    bool isError = false;
                    List<String> stt_recLST = new List<string>();
                    foreach (DataRow row in dtsrc.Rows)
                    {
                        if (row["trang_thai_kb"].ToString().Trim() != "0")
                            continue;
                        
                        try
                        {
                            ///insert dmqs
                            ListFunc.inserRowInDataBase("dmqs", row, SysObj);

                            ///update csdl, chèn tiếp chứng từ hđ
                            SqlCommand sql = new SqlCommand("exec [SMQSPOSTCTHHD] @ma_qs, @so_ct1, @so_ct2");
                            sql.Parameters.Add("@ma_qs", System.Data.SqlDbType.VarChar).Value = row["ma_qs"].ToString().Trim();
                            // The start number is the smaller of so_ct1 and so_ct, and the end is
                            // so_ct. For example, so_ct1 200 with so_ct 120 gives 120, and so_ct1
                            // 1 with so_ct 120 gives 1.
                            sql.Parameters.Add("@so_ct1", System.Data.SqlDbType.Decimal).Value = Math.Min(Convert.ToDecimal(row["so_ct1"]), Convert.ToDecimal(row["so_ct"]));
                            sql.Parameters.Add("@so_ct2", System.Data.SqlDbType.Decimal).Value = row["so_ct"];
                            Sql.ExcuteNonQuery(sql);

                            // Grants book rights for the new code; the old code is passed as an
                            // empty string.
                            CreateUpdatePermissionQS(row["ma_qs"].ToString(), "");

                            ///INSERT DMMAUHD
                            SqlCommand inserMauHd = new SqlCommand("IF NOT EXISTS(SELECT 1 FROM dmmauhd WHERE mau_hd = @mau_hd)" +
                                "INSERT INTO dmmauhd(loai_hd_thue, mau_hd, stt_mau_hd, ky_hieu_mau_hd, mau_tu_in, so_lien_hd, [status], ma_file) " +
                                "VALUES(@loai_hd_thue,@mau_hd, @stt_mau_hd, @ky_hieu_mau_hd, @mau_tu_in, @so_lien_hd, @status, @ma_file)");
                            inserMauHd.Parameters.Add("@loai_hd_thue", System.Data.SqlDbType.Char).Value = row["loai_hd_thue"].ToString().Trim();
                            // mau_hd is split on '/'. When the option is "1", element 1 must
                            // exist, so a value without '/' throws and the row is counted as
                            // failed.
                            string[] ssData = row["mau_hd"].ToString().Trim().Split('/');
                            inserMauHd.Parameters.Add("@mau_hd", System.Data.SqlDbType.Char).Value = row["mau_hd"].ToString().Trim();

                            inserMauHd.Parameters.Add("@stt_mau_hd", System.Data.SqlDbType.Char).Value = (M_TT_AD_HDDT == "1") ? ssData[1] : "001";
                            //change ky hieu mau hd cho hd tren hinh se = so_sery
                            inserMauHd.Parameters.Add("@ky_hieu_mau_hd", System.Data.SqlDbType.Char).Value = row["so_seri"].ToString().Trim();
                            // Fixed values for mau_tu_in, so_lien_hd and status are written with
                            // every template; the insert is skipped when mau_hd already exists.
                            inserMauHd.Parameters.Add("@mau_tu_in", System.Data.SqlDbType.Char).Value = "2";
                            inserMauHd.Parameters.Add("@so_lien_hd", System.Data.SqlDbType.Char).Value = "0";
                            inserMauHd.Parameters.Add("@status", System.Data.SqlDbType.Char).Value = "2";
                            // ma_file comes from CreateMaFile and is reused for the report
                            // entries, so the template and its reports share one code.
                            string ma_file = CreateMaFile(row);
                            inserMauHd.Parameters.Add("@ma_file", System.Data.SqlDbType.Char).Value = ma_file;
                            Sql.ExcuteNonQuery(inserMauHd);

                            //InsertDmbcFromDmmauhd
                            InsertDmbcFromDmmauhd(ma_file, (M_TT_AD_HDDT == "1") ? ssData[1] : "001");
                            //insert tiếp khai    báo phần user quyển hóa đơn
                            SqlCommand inserUserQs = new SqlCommand("exec [SMQSPOSTDMUSERQS] @user_ids, @ma_qs");
                            inserUserQs.Parameters.Add("@user_ids", System.Data.SqlDbType.VarChar).Value = row["user_id_qs"].ToString().Trim();
                            inserUserQs.Parameters.Add("@ma_qs", System.Data.SqlDbType.VarChar).Value = row["ma_qs"].ToString().Trim();
                            Sql.ExcuteNonQuery(inserUserQs);

                            // Only rows that reach this line are marked processed in the pass
                            // below.
                            stt_recLST.Add(row["stt_rec"].ToString().Trim());

                        }
                        catch (Exception ex)
                        {
                            isError = true;
                        }

                    }

                    // Second pass: sets status "1" on the posted rows in memory and in the
                    // database through Save. Rows that failed keep their status.
                    for (int i = 0; i < ExQshddt.Rows.Count; i++)
                    {
                        DataRow dr = ExQshddt.Rows[i];
                        if (stt_recLST.Any(y => dr["stt_rec"].ToString().Trim() == y))
                        {
                            try
                            {
                                dr["status"] = "1";
                                UpdateInfo(dr);
                                Save(dr);
                            }
                            catch (Exception ex)
                            {
                                isError = true;
                            }
                        }
                    }

                   
                        // AcceptChanges clears row states so later edits start clean. The finish
                        // message appears only when no row failed, and failures raise no message
                        // here.
                        ExQshddt.AcceptChanges();
                    if (!isError)
                        ExMessageBox.Show(3522, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        /// <summary>
        /// Calls Update_Insert_dmuserqs with a new book code and an old one.
        /// </summary>
        private void CreateUpdatePermissionQS(string ma_qs_, string ma_qs_old_)
        {
            SqlCommand comm = new SqlCommand();
            comm.CommandText = "Exec [Update_Insert_dmuserqs] @ma_qs, @ma_qs_old";
            comm.Parameters.Add("@ma_qs", System.Data.SqlDbType.VarChar).Value = ma_qs_;
            comm.Parameters.Add("@ma_qs_old", System.Data.SqlDbType.VarChar).Value = ma_qs_old_;

            Sql.ExcuteNonQuery(comm);
        }
        /// <summary>
        /// Builds the template file code from characters 5 to 7 of ma_file_loaithue, then
        /// loai_hd_thue, "0" and the template sequence. For example, "ABCDEFG", "1" and mau_hd
        /// "1/005" with option "1" give "EFG10005"; any other option gives "EFG10001".
        /// ma_file_loaithue needs at least seven characters, or Substring throws.
        /// </summary>
        private string CreateMaFile(DataRow row)
        {
            ///GeberateMaFile
            String ma_file = "";
            string thueApDung = row["ma_file_loaithue"].ToString().Trim();
            ma_file = thueApDung.Substring(4, 3);
            ma_file += row["loai_hd_thue"].ToString().Trim();
            ma_file += "0";
            string[] ssData = row["mau_hd"].ToString().Trim().Split('/');
            ma_file += (M_TT_AD_HDDT == "1") ? ssData[1] : "001";
            return ma_file;
        }
        /// <summary>
        /// insert db dmbc
        /// </summary>
        public static DataSet InsertDmbcFromDmmauhd(string ma_file, string stt_mau_hd)
        {
            // Exceptions are logged through ErrorLog and the method then returns null; the caller
            // in XuLyButton_Click does not use the result.
            DataSet ds = null;
            try
            {
                SqlCommand comm = new SqlCommand();
                comm.CommandText = "exec [Proc_InsertDmbc_FromDmmauhd] @ma_file, @stt_mau_hd";
                comm.Parameters.Add("@ma_file", SqlDbType.VarChar, 64).Value = ma_file.Trim();
                comm.Parameters.Add("@stt_mau_hd", SqlDbType.VarChar, 128).Value = stt_mau_hd.Trim();
                ds = Sql.ExcuteReader(comm);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return ds;
        }
        /// <summary>
        /// Reads the catalogue view rows for nYear that have a non-empty ma_qs. The query runs on
        /// every access, and the property returns null when no table comes back.
        /// </summary>
        private DataTable Newsource
        {
            get
            {
                String sql = String.Format("SELECT * FROM v_KcDmqs WHERE nam =  {0} AND ma_qs  <> ''", nYear);
                SqlCommand sfrm = new SqlCommand(sql);
                DataSet ds = Sql.ExcuteReader(sfrm);
                if (ds == null || ds.Tables.Count == 0)
                    return null;
                else
                    return ds.Tables[0];
            }
        }

        /// <summary>
        /// Checks the rows about to be posted and returns false at the first problem, moving the
        /// grid to the offending record in most cases.
        /// </summary>
        private bool checkvalidcode()
        {
            // Max over the trimmed codes is the empty string only when every row's ma_qs_new is
            // empty, because an empty string sorts before any other string; in that case nothing
            // is declared and posting stops.
            string stt_rec_max = ExQshddt.AsEnumerable().Select(x => x["ma_qs_new"].ToString().Trim()).Max();
            if (stt_rec_max == "")
            {
                ExMessageBox.Show(2025, "Chưa khai báo quyển hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            
            DataTable dtsrc = Newsource.Copy();
            System.Collections.Generic.IEnumerable<Record> records = this.oBrowse.frmBrw.oBrowse.Records;
            Record ErrorRecord = null;
            // Walks grid records rather than table rows so the offending record can be activated.
            // Non-data records and deleted rows are skipped.
            foreach (Record item in records)
            {
                DataRowView dr;
                if (item.RecordType == RecordType.DataRecord)
                {
                    dr = ((DataRecord)item).DataItem as DataRowView;
                    if (dr.Row.RowState == DataRowState.Deleted)
                        continue;     
                }
                else
                {
                    continue;
                }

                // A row that has a code but no pending ("0") entry in the view is skipped. So only
                // rows without a code, or rows still pending, are checked.
                if (dr["ma_qs_new"].ToString().Trim() != "" &&
                    !dtsrc.Rows.Cast<DataRow>().Any(x => x["stt_rec"].ToString().Trim() == dr["stt_rec"].ToString().Trim() && x["trang_thai_kb"].ToString().Trim() == "0"))
                    continue;

                // An empty code returns at once without setting ErrorRecord, so the active record
                // is not moved in this case.
                if (dr["ma_qs_new"].ToString().Trim() == string.Empty)
                {
                    ExMessageBox.Show(2020, "Chưa vào mã quyển sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                string invalidChars = SysFunc.CheckInValidCode(SysObj, dr["ma_qs_new"].ToString().Trim());
                if (invalidChars != "")
                {
                    ExMessageBox.Show(2000, "Mã không được chứa các ký tự [" + invalidChars + "] !", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    ErrorRecord = item;
                    break;
                }
                try
                {
                    // A CheckExistListId count above zero means the code is already in dmqs;
                    // CheckStringContain then runs a second test against dmqs.
                    SqlCommand checkCmd = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @ma_qs");
                    checkCmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = "dmqs";
                    checkCmd.Parameters.Add("@ma_qs", SqlDbType.Char).Value = dr["ma_qs_new"].ToString().Trim();
                    int count = (int)Sql.ExcuteScalar(checkCmd);
                    if (count > 0)
                    {
                        ExMessageBox.Show(2010, "Mã quyển sổ đã có hoặc lồng nhau!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        ErrorRecord = item;
                        break;
                    }
                    if (SysFunc.CheckStringContain(SysObj, "dmqs", dr["ma_qs_new"].ToString().Trim()))
                    {
                        ExMessageBox.Show(715, "Mã quyển sổ đã có hoặc lồng nhau!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        ErrorRecord = item;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // A failed check is logged and treated as an error on this record.
                    ErrorLog.CatchMessage(ex);
                    ErrorRecord = item;
                    break;
                }

                if (dr["ten_qs_new"].ToString().Trim() == string.Empty)
                {
                    ExMessageBox.Show(2015, "Chưa vào tên quyển sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    ErrorRecord = item;
                    break;
                }
            }
            // Activation is queued on the grid's dispatcher at background priority, so the grid
            // applies it after its current work. When every row passes, ErrorRecord is null and
            // that null is what gets assigned.
            Action xx = delegate
            {
                this.oBrowse.frmBrw.oBrowse.ActiveRecord = ErrorRecord;
            };
            oBrowse.frmBrw.Dispatcher.BeginInvoke(xx, System.Windows.Threading.DispatcherPriority.Background);
            if (ErrorRecord != null)
                return false;
            return true;
        }



        #endregion

        #region AutoButton_Click

        /// <summary>
        /// Fills next year's declarations automatically. It reloads candidate rows, then derives
        /// codes, names, series, number range and dates for every row not yet declared.
        /// </summary>
        private void AutoButton_Click(object sender, RoutedEventArgs e)
        {
            if (Mode != ActionTask.None)
            {
                return;
            }

            SqlCommand sfrm = new SqlCommand("SmscQshddt_load");

            sfrm.CommandType = CommandType.StoredProcedure;
            sfrm.Parameters.Add("@Nam", SqlDbType.Int).Value = nYear;
            sfrm.Parameters.Add("@user_id", System.Data.SqlDbType.Int).Value = (int)SysObj.UserInfo.Rows[0]["user_id"];
            // @isReload asks the procedure for the reload set. Rows whose stt_rec is already in
            // the grid are skipped, so repeated clicks do not add duplicates.
            sfrm.Parameters.Add("@isReload", SqlDbType.Bit).Value = true;
            DataSet ds = SysObj.ExcuteReader(sfrm);

            if (ds == null || ds.Tables.Count == 0)
                return;

            for (Int32 i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                if (ExQshddt.Rows.Cast<DataRow>().Any(x => x["stt_rec"].ToString().Trim() == ds.Tables[0].Rows[i]["stt_rec"].ToString().Trim()))
                    continue;
                DataRow newdata = ExQshddt.NewRow();
                newdata.ItemArray = ds.Tables[0].Rows[i].ItemArray;
                ExQshddt.Rows.Add(newdata);

            }


            // Selects rows whose status is empty or "0" and whose ma_qs_new is empty; an empty
            // status counts as "0".
            var vDelRows = ExQshddt.AsEnumerable().Where(x => {
                string status = x["status"].ToString();
                if(string.IsNullOrEmpty(status))
                    status = "0";
                if (status == "0" && x["ma_qs_new"].ToString().Trim() == "")
                    return true;
                return false;
            });
            DataRow[] dtds = null;
            // If nothing needs filling, the method returns here, and any rows appended above get
            // neither renumbering nor AcceptChanges.
            if (vDelRows == null || vDelRows.Count() == 0)
                return;
            // The query is lazy and its predicate reads ma_qs_new, which the loop below sets, so
            // it is turned into an array first to keep the set fixed.
            dtds = vDelRows.ToArray();

            DataTable dtnv = vDelRows.CopyToDataTable();
            // TableFieldList supplies the ma_qs_new column length, so generated codes that would
            // not fit are dropped.
            DataTable TableFieldList = ListFunc.GetSqlTableFieldList(SysObj, sTableName);

            
            foreach (DataRow row in dtds)
            {
                // Takes nam from its third character on: nam 2030 gives "30", parsed to 30, and
                // every replacement below turns "30" into "31". Rows whose tail is not numeric are
                // skipped, and nam needs at least two characters.
                String namSearch = row["nam"].ToString().Trim().Substring(2);
                int nam = 0;
                
                if (int.TryParse(namSearch, out nam))
                {
                    string ma_qs_new;
                    // Highest new code already given to any row with the same ma_qs_goc. It is
                    // empty when none has one yet, since this row's own empty value is included.
                    String ma_qs_new_max = ExQshddt.Rows.Cast<DataRow>().Where(x => x["ma_qs_goc"].ToString().Trim() == row["ma_qs_goc"].ToString().Trim()).Select(x => x["ma_qs_new"].ToString()).Max();
                   
                    ma_qs_new = "";
                    // First code for a source book. If ma_qs_goc contains the year digits they are
                    // bumped, so "HD30" becomes "HD31". Otherwise IncreaseCode derives a code from
                    // ma_qs_goc against dmqs, kept only if it fits the column, with GetNewMadm as
                    // the fallback.
                    if (ma_qs_new_max == "")
                    {
                        if (row["ma_qs_goc"].ToString().Trim().Contains(namSearch))
                            ma_qs_new = row["ma_qs_goc"].ToString().Trim().Replace(namSearch, (nam + 1).ToString());
                        else
                        {
                            var value = SysFunc.IncreaseCode(SysObj, row["ma_qs_goc"].ToString().Trim(), "ma_qs", "dmqs");
                            if (!String.IsNullOrEmpty(value) && value.Length <= ListFunc.GetLengthColumn(TableFieldList, "ma_qs_new"))
                                ma_qs_new = value;
                            if(String.IsNullOrEmpty(ma_qs_new))
                                ma_qs_new = SysFunc.GetNewMadm(SysObj, "dmqs");
                        }

                    }
                    // When a sibling already has a code, or the candidate equals a code in the
                    // grid, IncreaseCode steps from the sibling's highest code (or from the
                    // candidate) against ExQshddt.ma_qs_new. A result that is empty or too long
                    // leaves ma_qs_new unchanged.
                    if (ma_qs_new_max != "" || ExQshddt.Rows.Cast<DataRow>().Any(x => x["ma_qs_new"].ToString().Trim() == ma_qs_new))
                    {
                        var value = SysFunc.IncreaseCode(SysObj, ma_qs_new_max != "" ? ma_qs_new_max : ma_qs_new, "ma_qs_new", "ExQshddt");
                        if (!String.IsNullOrEmpty(value) && value.Length <= ListFunc.GetLengthColumn(TableFieldList, "ma_qs_new"))
                            row["ma_qs_new"] = value;
                    }
                    else
                        row["ma_qs_new"] = ma_qs_new;


                    // Names, series and the e-invoice book code get the same year bump, replacing
                    // every occurrence. ma_qs_hddt_new stays empty when the old code lacks the
                    // year digits.
                    row["ten_qs_new"] = row["ten_qs"].ToString().Replace(namSearch, (nam + 1).ToString());
                    row["ten_qs_new2"] = row["ten_qs2"].ToString().Replace(namSearch, (nam + 1).ToString());
                    if (row["ma_qs_hddt"].ToString().Contains(namSearch))
                        row["ma_qs_hddt_new"] = row["ma_qs_hddt"].ToString().Trim().Replace(namSearch, (nam + 1).ToString());
                    else
                        row["ma_qs_hddt_new"] = "";
                    row["so_seri_new"] = row["so_seri"].ToString().Replace(namSearch, (nam + 1).ToString());
                    // The new range starts at 1 and keeps the old end number, so so_ct2 500 gives
                    // so_luong 500 once UpdateInfo runs.
                    row["so_ct1_new"] = "1";
                    row["so_ct2_new"] = row["so_ct2"];
                    // The dates cover all of year nYear+1: 1 January plus one year minus one day
                    // lands on 31 December.
                    row["ngay_qs1_new"] = new DateTime(nYear + 1, 1, 1);
                    row["ngay_qs2_new"] = ((DateTime)row["ngay_qs1_new"]).AddYears(1).AddDays(-1);
                    if (row["status"].ToString().Trim() == "")
                        row["status"] = "0";
                    // Save writes the row by nYear and stt_rec; UpdateInfo then fills the
                    // display-only fields, which Save skips anyway.
                    Save(row);
                    UpdateInfo(row);
                }
            }
            
            // Renumbers stt from 1 over the non-deleted rows so appended rows follow on, then
            // accepts every change.
            int stt = 1;
            for (int i = 0; i < ExQshddt.Rows.Count; i++)
            {
                if (ExQshddt.Rows[i].RowState == DataRowState.Deleted)
                    continue;
                ExQshddt.Rows[i]["stt"] = stt++;
            }
            ExQshddt.AcceptChanges();
        }
        #endregion

        #region viewButton_Click
        private void viewButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F2(sender, e);
        }

        private void delButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F8(sender, e);
        }

        #endregion

        #region oBrowse_Event

        /// <summary>
        /// Each handler sets Mode for the length of its dialog and resets it to None; a call made
        /// while another action is active does nothing.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (Mode != ActionTask.None)
            {
                return;
            }
            Mode = ActionTask.View;
            OnView();
            Mode = ActionTask.None;
        }

        /// <summary>
        /// AcceptChanges after OnEdit returns the grid table to an unchanged state whether the
        /// dialog was saved or cancelled.
        /// </summary>
        private void oBrowse_F3(object sender, EventArgs e)
        {
            
            if (Mode != ActionTask.None)
            {
                return;
            }
            Mode = ActionTask.Edit;
            OnEdit();
            Mode = ActionTask.None;
            ExQshddt.AcceptChanges();
        }


        private void oBrowse_F4(object sender, EventArgs e)
        {
            
            if (Mode != ActionTask.None)
            {
                return;
            }
            
            Mode = ActionTask.Add;
            OnNew();
            Mode = ActionTask.None;
            ExQshddt.AcceptChanges();
        }
        /// <summary>
        /// Checks Mode and accepts pending changes without opening any dialog.
        /// </summary>
        private void oBrowse_F5(object sender, EventArgs e)
        {

            if (Mode != ActionTask.None)
            {
                return;
            }

            Mode = ActionTask.Add;
            Mode = ActionTask.None;
            ExQshddt.AcceptChanges();
        }
        /// <summary>
        /// AcceptChanges afterwards removes the row that DeleteSelectedRecord marked deleted and
        /// keeps the renumbered stt values as unchanged.
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        {
            
            Mode = ActionTask.Delete;

            DeleteSelectedRecord();

            Mode = ActionTask.None;
            ExQshddt.AcceptChanges();
        }




        #endregion

        #region Action


        /// <summary>
        /// Opens the read-only dialog on a detached one-row copy of the active record, so nothing
        /// done there can change the grid.
        /// </summary>
        private void OnView()
        {
            DataTable tbl = CurrentRow;
            if (tbl == null)
                return;

            var frmF3 = new SmscQs_hddtF3();

            frmF3.Owner = oBrowse.frmBrw;
            frmF3.IsEditMode = false;
            frmF3.Title = LorlaNor.SysFunc.Cat_Dau("Xem khai báo quyển hóa đơn điện tử cho năm sau");
            frmF3.DataContext = CurrentRow;
            frmF3.currActionTask = ActionTask.View;
            if (M_LAN != "V")
                frmF3.Title = "View record information";


            frmF3.ShowDialog();
        }

        /// <summary>
        /// Rows already processed ("1") cannot be edited. On OK, the dialog's tblData gets the
        /// modifier stamp, is written with Save, and its values are copied back into the active
        /// grid row.
        /// </summary>
        private void OnEdit()
        {
            DataTable tbl = CurrentRow;
            if (tbl == null)
                return;

            if (CurrentRow.Rows[0]["status"].ToString().Trim() == "1")
            {
                ExMessageBox.Show(3000, SysObj, "Quyển c.từ đã cập nhật trạng thái “Đã xử lý”", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            var frmEdit = new SmscQs_hddtF3();
            frmEdit.Owner = oBrowse.frmBrw;
            frmEdit.IsEditMode = true;
            frmEdit.Title = LorlaNor.SysFunc.Cat_Dau("Sửa khai báo quyển hóa đơn điện tử cho năm sau");
            frmEdit.DataContext = tbl;
            frmEdit.currActionTask = ActionTask.Edit;
            if (M_LAN != "V")
                frmEdit.Title = "Edit record information";

            if (frmEdit.ShowDialog())
            {
                tbl = frmEdit.tblData;
                // Only the modification stamps are set here. The creation stamps date0, time0 and
                // user_id0 are in NotUpdateColList and keep their stored values.
                tbl.Rows[0].SetField("date", DateTime.Today);
                tbl.Rows[0].SetField("time", DateTime.Now.ToString("HH:mm:ss"));
                tbl.Rows[0].SetField("user_id", (int)SysObj.UserInfo.Rows[0]["user_id"]);
                Save(tbl);
                DataRecord record = oBrowse.ActiveRecord;
                if (record != null)
                {
                    DataRowView drv = record.DataItem as DataRowView;
                    // Copying the ItemArray replaces every column of the grid row, display fields
                    // included; UpdateInfo then recomputes so_luong and the status names.
                    drv.Row.ItemArray = tbl.Rows[0].ItemArray;
                    UpdateInfo(drv.Row);
                    drv.Row.Table.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Recomputes derived display values. so_luong is the inclusive count so_ct2_new -
        /// so_ct1_new + 1, so 1 to 500 gives 500; status "0" gets the unprocessed names and any
        /// other value the processed names.
        /// </summary>
        private void UpdateInfo(DataRow r)
        {
            r["so_luong"] = ParseDecimal(r["so_ct2_new"], 0) - ParseDecimal(r["so_ct1_new"], 0) + 1;
            string status = r["status"].ToString().Trim();
            if(string.IsNullOrEmpty(status))
                status = "0";
            if (r["status"].ToString() == "0")
            {
                r["status_name"] = "0 - Chưa xử lý";
                r["status_name2"] = "0 - Unprocessed";
            }
            else
            {
                r["status_name"] = "1 - Xử lý";
                r["status_name2"] = "1 - Processed";
            }
        }

        /// <summary>
        /// Parses through ToString, so boxed numbers and numeric strings both work; value must not
        /// be null.
        /// </summary>
        private decimal ParseDecimal(object value, decimal defaultvalue)
        {
            decimal result = defaultvalue;
            Decimal.TryParse(value.ToString(), out result);
            return result;
        }

        /// <summary>
        /// Builds a one-row table with the grid's schema and stt one past the current maximum
        /// (existing 1, 2 and 5 give 6; an empty table gives 1), then opens the add dialog on it.
        /// </summary>
        private void OnNew()
        {
            DataTable tbl = ExQshddt.Clone();
            DataRow r = tbl.NewRow();
            r["stt"] = 0;
            var vRows = ExQshddt.AsEnumerable().Select(x => ParseInt(x["stt"], 0));
            if (vRows == null || vRows.Count() == 0)
                r["stt"] = 1;
            else
                r["stt"] = vRows.Max() + 1;
            tbl.Rows.Add(r);
            var frmEdit = new SmscQs_hddtF3();
            frmEdit.Owner = oBrowse.frmBrw;
            frmEdit.IsEditMode = true;
            frmEdit.Title = LorlaNor.SysFunc.Cat_Dau("Thêm khai báo quyển hóa đơn điện tử cho năm sau");
            frmEdit.DataContext = tbl;
            frmEdit.currActionTask = ActionTask.Add;
            if (M_LAN != "V")
                frmEdit.Title = "Add record";


            if (frmEdit.ShowDialog())
            {
                tbl = frmEdit.tblData;
                // Sets both creation and modification stamps. nam is set to the working year so
                // Save and DeleteSelectedRecord can later find the row by nYear.
                tbl.Rows[0].SetField("date0", DateTime.Today);
                tbl.Rows[0].SetField("time0", DateTime.Now.ToString("HH:mm:ss"));
                tbl.Rows[0].SetField("user_id0", (int)SysObj.UserInfo.Rows[0]["user_id"]);
                tbl.Rows[0].SetField("user_name0", (string)SysObj.UserInfo.Rows[0]["user_name"]);
                tbl.Rows[0].SetField("date", DateTime.Today);
                tbl.Rows[0].SetField("time", DateTime.Now.ToString("HH:mm:ss"));
                tbl.Rows[0].SetField("user_id", (int)SysObj.UserInfo.Rows[0]["user_id"]);
                tbl.Rows[0].SetField("user_name", (string)SysObj.UserInfo.Rows[0]["user_name"]);
                tbl.Rows[0]["nam"] = nYear;

                // AddNewRow assigns stt_rec on tbl before the copy below, so the grid row carries
                // the database key that later saves and deletes need.
                AddNewRow(tbl);
                DataRow rNew = ExQshddt.NewRow();
                rNew.ItemArray = tbl.Rows[0].ItemArray;
                UpdateInfo(rNew);
                ExQshddt.Rows.Add(rNew);
                ExQshddt.AcceptChanges();
                // The new record appears in the grid only after layout, so selecting it is queued
                // at background priority and the record is matched by row reference.
                Action xx = delegate
                {
                    foreach (DataRecord record in this.oBrowse.frmBrw.oBrowse.Records) 
                    {
                        if (record.DataItem != null && ((DataRowView)record.DataItem).Row == rNew)
                        {
                            this.oBrowse.frmBrw.oBrowse.ActiveRecord = record;
                            break;
                        }
                    }
                }; 
                oBrowse.frmBrw.Dispatcher.BeginInvoke(xx, System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Next order number within nYear: MAX(stt) plus one, or 1 when no row matches.
        /// </summary>
        private decimal GetStt()
        {
            object val = ExQshddt.Compute("MAX(stt)", string.Format("nam = {0}", nYear));
            if (val is DBNull || val == null)
                return 1;
            return (decimal)val + 1;
        }


        /// <summary>
        /// Builds an UPDATE from the active grid record's cells instead of a DataRow, using the
        /// same value rules as the overloads below.
        /// </summary>
        protected void Save()
        {
            if (oBrowse.ActiveRecord == null)
                return;
            string sttRec = ((DataRecord)oBrowse.ActiveRecord).Cells["stt_rec"].Value.ToString().Trim();

            string sValue = "";
            string sField = "";


            System.Type colDataType;
            string colName;

            object Value = "";

            SqlCommand sfrm = new SqlCommand();

            int nCol = ((DataRecord)oBrowse.ActiveRecord).Cells.Count;
            for (int iCol = 0; iCol < nCol; iCol++)
            {
                Cell col = ((DataRecord)oBrowse.ActiveRecord).Cells[iCol];
                colName = col.Field.Name;
                colDataType = col.Field.DataType;
                Value = col.Value;

                if (NotUpdateColList.Any(x => x == colName))
                    continue;

                // Dates go in as 'yyyyMMdd' literals and numbers inline, with an empty number
                // written as 0. Every other type becomes an NVarChar parameter named after the
                // column index, so column 7 becomes @p7.
                if (colDataType == typeof(DateTime))
                {
                    sField = sField + "," + colName + "='" + ((DateTime)Value).ToString("yyyyMMdd") + "'";
                }
                else if (colDataType == typeof(int) || colDataType == typeof(decimal) || colDataType == typeof(double))
                {
                    string so = Value.ToString().Trim();
                    if (String.IsNullOrEmpty(Value.ToString().Trim()))
                        so = "0";
                    sField = sField + "," + colName + "=" + so;
                }
                else
                {
                    string paramName = "@p" + iCol;
                    sField = sField + "," + colName + "=" + paramName;
                    sfrm.Parameters.Add(paramName, SqlDbType.NVarChar).Value = Value.ToString();
                }
            }
            // Drops the leading comma. At least one column must pass the filters, or Substring(1)
            // on an empty string throws.
            sField = sField.Substring(1);
            sField = String.Format( "update {0} set {1} where nam = {2} and stt_rec = @stt_rec",
                                  sTableName,
                                  sField,
                                  nYear);
            sfrm.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttRec;
            sfrm.CommandText = sField;
            SysObj.ExcuteNonQuery(sfrm);
        }

        /// <summary>
        /// Writes one row using the same value rules; DBNull values are skipped, so a column
        /// holding null keeps its stored value.
        /// </summary>
        protected void Save(DataRow row)
        {
            if (row == null)
                return;
            string sValue = "";
            string sField = "";


            System.Type colDataType;
            string colName;

            object Value = "";

            SqlCommand sfrm = new SqlCommand();

            int nCol = row.Table.Columns.Count;
            for (int iCol = 0; iCol < nCol; iCol++)
            {
                colName = row.Table.Columns[iCol].ColumnName;
                colDataType = row.Table.Columns[iCol].DataType;
                Value = row[iCol];
                if (Value is DBNull)
                    continue;

                if (NotUpdateColList.Any(x => x == colName))
                    continue;

                if (colDataType == typeof(DateTime))
                {
                    sField = sField + "," + colName + "='" + ((DateTime)Value).ToString("yyyyMMdd") + "'";
                }
                else if (colDataType == typeof(int) || colDataType == typeof(decimal) || colDataType == typeof(double))
                {
                   
                    string so = Value.ToString().Trim();
                    if(String.IsNullOrEmpty(Value.ToString().Trim()))
                        so = "0";
                    sField = sField + "," + colName + "=" + so;
                }
                else
                {
                    string paramName = "@p" + iCol;
                    sField = sField + "," + colName + "=" + paramName;
                    sfrm.Parameters.Add(paramName, SqlDbType.NVarChar).Value = Value.ToString();
                }
            }
            sField = sField.Substring(1);
            sField =String.Format( "update {0} set {1} where nam = {2} and stt_rec = @stt_rec",
                                  sTableName,
                                  sField,
                                  nYear);
            // The key comes from the row's stt_rec and the year from nYear, not from the row's own
            // nam.
            sfrm.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = row["stt_rec"].ToString().Trim();
            sfrm.CommandText = sField;
            SysObj.ExcuteNonQuery(sfrm);
        }
        /// <summary>
        /// Same as Save(DataRow), applied to the first row of the table; OnEdit uses it for the
        /// dialog result.
        /// </summary>
        protected void Save(DataTable data)
        {
            
            if (data == null || data.Rows.Count == 0)
                return;

            string sValue = "";
            string sField = "";


            System.Type colDataType;
            string colName;

            object Value = "";

            SqlCommand sfrm = new SqlCommand();

            DataRow r1 = data.Rows[0];
            int nCol = data.Columns.Count;
            for (int iCol = 0; iCol < nCol; iCol++)
            {
                colName = data.Columns[iCol].ColumnName;
                colDataType = data.Columns[iCol].DataType;
                Value = data.Rows[0][iCol];
                if (Value is DBNull)
                    continue;

                if (NotUpdateColList.Any(x => x == colName))
                    continue;

                if (colDataType == typeof(DateTime))
                {
                    sField = sField + "," + colName + "='" + ((DateTime)Value).ToString("yyyyMMdd") + "'";
                }
                else if (colDataType == typeof(int) || colDataType == typeof(decimal) || colDataType == typeof(double))
                {

                    string so = Value.ToString().Trim();
                    if (String.IsNullOrEmpty(Value.ToString().Trim()))
                        so = "0";
                    sField = sField + "," + colName + "=" + so;
                }
                else
                {
                    string paramName = "@p" + iCol;
                    sField = sField + "," + colName + "=" + paramName;
                    sfrm.Parameters.Add(paramName, SqlDbType.NVarChar).Value = Value.ToString();
                }
            }

            sField = sField.Substring(1);
            sField = String.Format("update {0} set {1} where nam = {2} and stt_rec = @stt_rec",
                                  sTableName,
                                  sField,
                                  nYear);
            sfrm.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = r1["stt_rec"].ToString().Trim();
            sfrm.CommandText = sField;
            SysObj.ExcuteNonQuery(sfrm);
        }

        /// <summary>
        /// Inserts the table's first row as a new ExQshddt record after giving it a fresh stt_rec.
        /// stt, the user names and the source names are not written, and DBNull columns are left
        /// out of the INSERT.
        /// </summary>
        protected void AddNewRow(DataTable data)
        {
            if (data == null || data.Rows.Count == 0)
                return;
            String stt_rec = "";
            // The new key is "KC" plus one more than the highest numeric part of the existing
            // keys, padded to nine digits. SQL SUBSTRING from position 3 takes the nine characters
            // after "KC", so a maximum of 41 yields "KC000000042"; if the query returns no row,
            // stt_rec stays empty.
            DataSet ds = SysObj.ExcuteReader(new SqlCommand("SELECT MAX(CAST(SUBSTRING(stt_rec, 3, 9) AS INT)) AS stt FROM ExQshddt"));
            if (ds != null && ds.Tables[0].Rows.Count != 0)
                stt_rec = "KC" + (ParseInt(ds.Tables[0].Rows[0]["stt"],1) + 1).ToString().PadLeft(9).Replace(" ", "0");
            data.Rows[0]["stt_rec"] = stt_rec;
            string sValue = "";
            string sField = "";
            string sFieldName = "";
            string sFieldValue = "";


            System.Type colDataType;
            string colName;

            object Value = "";

            SqlCommand sfrm = new SqlCommand();

            DataRow rCur = data.Rows[0];
            int nCol = data.Columns.Count;
            for (int iCol = 0; iCol < nCol; iCol++)
            {
                colName = data.Columns[iCol].ColumnName;
                colDataType = data.Columns[iCol].DataType;
                Value = data.Rows[0][iCol];
                if (colName == "stt" || 
                    colName == "user_name" ||
                    colName == "user_name0" ||
                    colName == "ten_qs_goc" ||
                     colName == "ten_qs_goc2"
                    )
                    continue;

                if (Value == null || Value is DBNull)
                    continue;

                sFieldName = sFieldName + "," + colName;
                if (colDataType == typeof(DateTime))
                {
                    sFieldValue = sFieldValue + ",'" + ((DateTime)Value).ToString("yyyyMMdd")  + "'";
                }
                else if (colDataType == typeof(int) || colDataType == typeof(decimal) || colDataType == typeof(double))
                {
                    string so = Value.ToString().Trim();
                    if (so == "")
                        so = "0";
                    sFieldValue = sFieldValue + "," + so;
                }
                else
                {
                    string paramName = "@p" + iCol;
                    sFieldValue = sFieldValue + "," + paramName;
                    sfrm.Parameters.Add(paramName, SqlDbType.NVarChar).Value = Value.ToString();
                }
            }
            // Both lists drop their leading comma and line up column for column in the INSERT.
            sFieldValue = sFieldValue.Substring(1);

            sFieldName = sFieldName.Substring(1);
            sField = String.Format("INSERT INTO {0}({1}) VALUES({2})",
                                  sTableName,
                                  sFieldName, 
                                  sFieldValue);
            sfrm.CommandText = sField;

            SysObj.ExcuteNonQuery(sfrm);
        }

        /// <summary>
        /// Same parsing approach as ParseDecimal, for int; "12" gives 12.
        /// </summary>
        private int ParseInt(object value, int defaultvalue)
        {
            int result = defaultvalue;
            Int32.TryParse(value.ToString(), out result);
            return result;
        }

        /// <summary>
        /// Refuses processed rows (status "1" here, or any value other than "0" through CheckQs)
        /// and asks for confirmation. It then deletes the database row by nYear and stt_rec, marks
        /// the grid row deleted and renumbers the rest.
        /// </summary>
        private void DeleteSelectedRecord()
        {
            if (oBrowse.ActiveRecord == null)
                return;
            if (((DataRowView) ((DataRecord)oBrowse.ActiveRecord).DataItem)["status"].ToString().Trim() == "1")
            {
                ExMessageBox.Show(3000, SysObj, "Quyển c.từ đã cập nhật trạng thái “Đã xử lý”", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (!CheckQs())
                return;

            // The question defaults to No.
            if (ExMessageBox.Show(735, SysObj, "Có chắc chắn xoá không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;


            string stt_rec;

            stt_rec = ((DataRowView)((DataRecord)oBrowse.ActiveRecord).DataItem)["stt_rec"].ToString();
             string sql = String.Format("DELETE FROM {0} where nam = {1} and stt_rec = @stt_rec",
                                   sTableName,
                                   nYear);
            SqlCommand sfrm = new SqlCommand(sql);
            sfrm.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            SysObj.ExcuteNonQuery(sfrm);
           ((DataRowView)((DataRecord)oBrowse.ActiveRecord).DataItem).Delete();
            // Renumbers the remaining rows from 1, so deleting the second of three rows leaves 1
            // and 2. Deleted rows are skipped because touching their fields throws.
            int stt = 1;
            for (int i1 = 0; i1 < ExQshddt.Rows.Count; i1++)
            {
                if (ExQshddt.Rows[i1].RowState == DataRowState.Deleted)
                    continue;
                ExQshddt.Rows[i1]["stt"] = stt++;
            }
        }



        /// <summary>
        /// Unboxes a decimal column value, treating null and DBNull as 0; any other boxed type
        /// throws InvalidCastException.
        /// </summary>
        private decimal ToDec(object value)
        {
            if (value == null || value == DBNull.Value) return 0.0M;
            return (decimal)value;
        }

        /// <summary>
        /// Returns true when there is no active data record, so callers go on. Otherwise only an
        /// unprocessed status ("0" or empty) passes, and a failure shows a message first.
        /// </summary>
        private Boolean CheckQs()
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return true;
            if (((DataRecord)oBrowse.frmBrw.oBrowse.ActiveRecord).DataItem == null) return true;
            DataRow dr = (((DataRecord)oBrowse.frmBrw.oBrowse.ActiveRecord).DataItem as DataRowView).Row;

            string status = dr["status"].ToString().Trim();
            if(string.IsNullOrEmpty(status))
                status = "0";

            if (status != "0")
            {
                ExMessageBox.Show(745, SysObj, "Quyển c.từ đã cập nhật trạng thái “Đã xử lý”", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                return false;
            }

            return true;
        }


        #endregion

        #region "Properties"

        /// <summary>
        /// Thin wrapper over atMode, used as the busy flag.
        /// </summary>
        private ActionTask Mode
        {
            get { return atMode; }
            set
            {
                atMode = value;
            }
        }

        /// <summary>
        /// Detached one-row copy of the active record with the grid's schema, or null when nothing
        /// is active; dialogs edit this copy, not the grid row.
        /// </summary>
        public DataTable CurrentRow
        {
            get
            {
                if (oBrowse.ActiveRecord == null)
                    return null;
                DataTable tbl = ExQshddt.Clone();
                tbl.Rows.Add(((DataRowView)((DataRecord)oBrowse.ActiveRecord).DataItem).Row.ItemArray);
                return tbl;
            }
        }

        /// <summary>
        /// First table of the loaded DataSet; it is usable only after Show has loaded data.
        /// </summary>
        private DataTable ExQshddt
        {
            get
            {
                return ExQshddtSource.Tables[0];
            }
            set { ;}
        }
        #endregion

    }
}
