/*
 * Maintains a per-year catalogue of automatic transfer entries stored in the dmkc table. A filter
 * dialog picks the year, the Gldmkc_load procedure loads that year's rows, and a browse grid lets
 * the user view, edit, add, copy and delete them. Each grid action sets the shared Mode flag and
 * opens a GldmkcF3 dialog on a detached one-row copy of the record. On confirmation the row is
 * written to the database with a hand-built UPDATE or INSERT and then mirrored into the in-memory
 * Dmkc table. The nOld* fields are captured before each dialog opens, and Save reads them
 * afterwards to find the row to update.
 */
using System;
using System.Data;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using LorlaNor;
using System.Windows.Input;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;

using JalroTra;

using SmDefine;
using System.Diagnostics;
using Infragistics.Windows.DataPresenter;

namespace Gldmkc
{
    /// <summary>
    /// Danh mục bút toán kết chuyển tự động
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Shared static default, replaced in Show by the M_MA_NT0 option before any form opens.
        /// </summary>
        static public string Ma_nt0 = "VND";
        /// <summary>
        /// Filled in Show from the M_NGAY_KY1 system variable; the cast requires that variable to
        /// hold a DateTime.
        /// </summary>
        static public DateTime M_NGAY_KY1;

        /// <summary>
        /// Table name formatted directly into the UPDATE, INSERT and DELETE text built by Save,
        /// AddNewRow and DeleteSelectedRecord.
        /// </summary>
        public static string sTableName = "dmkc";
        /// <summary>
        /// Starts at the current year, which prefills the filter dialog; it is then replaced by the
        /// chosen year and used in every WHERE clause and as the nam of new rows.
        /// </summary>
        int nYear = DateTime.Now.Year;
        /// <summary>
        /// The stt_kc of the record as it was before the dialog opened; Save(DataTable) uses it to
        /// choose between matching by stt_kc and matching by stt.
        /// </summary>
        string nOldStt_kc = "";
        /// <summary>
        /// Holds the result of Gldmkc_load; it stays null until Show loads it, so Dmkc and
        /// everything built on it can only be used after that.
        /// </summary>
        private DataSet dsDmkc;
        /// <summary>
        /// View name read only by DataPrint.
        /// </summary>
        private string sViewName = "v_dmkc";

        /// <summary>
        /// Backing field for Mode; ActionTask.None means no dialog action is running.
        /// </summary>
        SmDefine.ActionTask atMode = ActionTask.None;

        private decimal nOldStt = 0;
        /// <summary>
        /// Account and transfer-type values of the record before the dialog opened, captured by
        /// OnEdit, OnNew and OnCopy.
        /// </summary>
        private string sOldTk_no = "";
        private string sOldTk_co = "";
        private Decimal nOldLoai_kc = 0;

        /// <summary>
        /// Grid wrapper created in Show; every handler reads the selected row through its
        /// ActiveRecord.
        /// </summary>
        private FormBrowse oBrowse;
        /// <summary>
        /// Run chương trình
        /// </summary>
        public override void Run()
        {
            // Show reads Menu_Id, provided by StartupBase, to look up the command row that
            // supplies titles and the grid layout.
            Namespace = "Gldmkc";
            Show(Menu_Id);
        }
        DataRow drCommandInfo;
        /// <summary>
        /// Hiển thị toàn bộ chương trình
        /// </summary>
        /// <param name="id">Command ID</param>
        void Show(string id)
        {
            // The command row supplies the window titles and the column layout strings Vbrowse1
            // and Ebrowse1 used further down.
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, (string)id);

            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            Debug.WriteLine("Before Command");
            // When no command information exists the program exits, except inside the ZalnoVel
            // host, where Show simply returns.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            else
            {
                Debug.WriteLine("After Command");

                // One-row table with a single nam column, bound as the filter dialog's DataContext
                // so the dialog edits the year in place.
                DataTable tb = new DataTable("Filter");
                tb.Columns.Add("nam", typeof(Int32));
                tb.Rows.Add(nYear);

                GldmkcLoc oForm1 = new GldmkcLoc();
                oForm1.ShowInTaskbar = true;
                oForm1.DisplayLanguage = M_LAN;

                oForm1.DataContext = tb;
                oForm1.BindingSysObj = SysObj;
                oForm1.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());

                SysFunc.LoadIcon(oForm1);

                if (M_LAN != "V") oForm1.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

                // Returns without loading anything unless the filter dialog is confirmed.
                if (!(bool)oForm1.ShowDialog()) return;

                // Reads the chosen year back from row 0, column 0, which is the nam column added
                // above.
                nYear = (Int32)tb.Rows[0][0];

                SqlCommand cmd = new SqlCommand("Gldmkc_load");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = nYear;
                // Passes the copy checkbox to the procedure as 1 when ticked and 0 otherwise.
                cmd.Parameters.Add("@IsCopy", SqlDbType.Int).Value = oForm1.chkCopy.IsChecked.Value ? 1: 0;
                dsDmkc = SysObj.ExcuteReader(cmd);
                // Returns before the browse opens when the procedure gives back no table.
                if (dsDmkc == null || dsDmkc.Tables.Count == 0)
                    return;

                // Fills the display column ten_loai from loai_kc, so the first result table must
                // contain both columns.
                foreach (DataRow row in dsDmkc.Tables[0].Rows)
                    row["ten_loai"] = GetTenLoai(row["loai_kc"].ToString());

                // The layout string for the grid depends on the language: Vbrowse1 for Vietnamese,
                // Ebrowse1 otherwise.
                string filter;
                if (M_LAN == "V")
                    filter = drCommandInfo["Vbrowse1"].ToString();
                else
                    filter = drCommandInfo["Ebrowse1"].ToString();
                Debug.WriteLine(filter);

                // Sorting the view by stt makes the grid list entries in sequence order.
                Dmkc.DefaultView.Sort = "stt";
                oBrowse = new FormBrowse(SysObj, Dmkc.DefaultView, (string)filter);

                // Catch corresponding events
                oBrowse.F2 += new FormBrowse.GridKeyUp_F2(oBrowse_F2);
                // Key bindings: F2 views, F3 edits, F4 adds and F8 deletes; Ctrl+F4 for copying is
                // caught by the PreviewKeyUp handler on the next line.
                oBrowse.F3 += new FormBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.frmBrw.PreviewKeyUp +=new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyUp);
                oBrowse.F8 += new FormBrowse.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.ShowInTaskbar = true;
                
                if (M_LAN == "V")
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["title"].ToString());
                else
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["title2"].ToString());

                // Extra buttons are added only when a toolbar named tbReport exists; without it
                // the key shortcuts still work.
                var toolbar = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                if (toolbar != null)
                {
                    var TB = toolbar as ToolBar;
                    #region - Add new button -

                    // Buttons are inserted at fixed indexes, and each insert shifts later items.
                    // The indexes used for later inserts and for hiding therefore count the
                    // buttons already added; for example, inserting at 0 moves the original first
                    // item to index 1.
                    ToolBarButton addNew = new ToolBarButton();
                    addNew.BorderBrush = Brushes.Transparent;
                    addNew.Name = "btnThemMoi";
                    addNew.Text = "Mới";
                    addNew.ToolTip = "F4";
                    addNew.ImagePath = "Images\\AddNew.png";
                    addNew.Click += new RoutedEventHandler(newButton_Click);
                    TB.Items.Insert(0, addNew);


                    //Them Button Copy
                    ToolBarButton btnCopy = new ToolBarButton();
                    btnCopy.BorderBrush = Brushes.Transparent;
                    btnCopy.Name = "btnSaoChep";
                    btnCopy.Text = "Copy";
                    btnCopy.ToolTip = "Ctrl+F4";
                    btnCopy.ImagePath = "Images\\Copy.png";
                    btnCopy.Click += new RoutedEventHandler(copyButton_Click);
                    TB.Items.Insert(3, btnCopy);

                    #endregion

                    #region - View button -
                    ToolBarButton viewButton = new ToolBarButton();
                    viewButton.BorderBrush = Brushes.Transparent;
                    viewButton.Name = "btnXem";
                    viewButton.Text = "Xem";
                    viewButton.ToolTip = "F2";
                    viewButton.ImagePath = "Images\\View.png";
                    viewButton.Click += new RoutedEventHandler(viewButton_Click);
                    TB.Items.Insert(4, viewButton);

                    ToolBarButton changeCode = new ToolBarButton();
                    changeCode.BorderBrush = Brushes.Transparent;
                    changeCode.Name = "btnDoiMa";
                    changeCode.Text = "Đổi mã";
                    changeCode.ToolTip = "F6";
                    changeCode.ImagePath = "Images\\favorites-icon.png";
                    // Shown disabled and given no click handler.
                    changeCode.IsEnabled = false;
                    TB.Items.Insert(5, changeCode);
                    #endregion

                    #region - Delete button -
                    ToolBarButton delButton = new ToolBarButton();
                    delButton.BorderBrush = Brushes.Transparent;
                    delButton.Name = "btnXoa";
                    delButton.Text = "Xoá";
                    delButton.ToolTip = "F8";
                    delButton.ImagePath = "Images\\Delete.png";
                    delButton.Click += new RoutedEventHandler(delButton_Click);
                    TB.Items.Insert(8, delButton);
                    #endregion

                    // Hide Button
                    (TB.Items[1] as Button).Visibility = Visibility.Collapsed; // Save
                    (TB.Items[7] as ToolBarButton).Visibility = Visibility.Collapsed; // Print preview
                    (TB.Items[10] as Button).Visibility = Visibility.Collapsed; // Toggle grid
                }

                // The filter form becomes the application's main window while the browse dialog
                // runs, and it is closed once that dialog returns.
                SysFunc.LoadIcon(oForm1);
                Application.Current.MainWindow = oForm1;
                oBrowse.frmBrw.LanguageID = "GldmkcBrowse";

                // Blocks until the user closes the browse window.
                oBrowse.ShowDialog();
                oForm1.Close();
            }
        }

        /// <summary>
        /// A language of "V" gives the Vietnamese label; any other value gives the English one.
        /// </summary>
        string GetTenLoai(string loai)
        {
            if (M_LAN == "V")
                return GetTenLoaiV(loai);
            else
                return GetTenLoaiE(loai);
        }

        /// <summary>
        /// Trims the code and maps 1 to 4 to their labels; any other code, including an empty one,
        /// gives an empty string.
        /// </summary>
        string GetTenLoaiV(string loai)
        {
            loai = loai.Trim();
            switch (loai)
            {
                case "1": return "1 - Tk có -> tk nợ";
                case "2": return "2 - Tk nợ -> tk có";
                case "3": return "3 - K/c lãi lỗ";
                case "4": return "4 - K/c thuế gtgt";
            }
            return "";
        }

        /// <summary>
        /// English labels for the same four codes; unknown codes give an empty string.
        /// </summary>
        string GetTenLoaiE(string loai)
        {
            loai = loai.Trim();
            switch (loai)
            {
                case "1": return "Cr. Acct -> Dr. Acct";
                case "2": return "Dr. Acct -> Cr. Acct";
                case "3": return "Profit and loss";
                case "4": return "VAT tax";
            }
            return "";
        }
        /// <summary>
        /// Ctrl+F4 starts a copy; marking the key handled stops the grid from also treating it as a
        /// plain F4.
        /// </summary>
        void frmBrw_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F4 &&
                        Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Marked handled before the copy starts so the key is not processed further while
                // the dialog is open.
                e.Handled = true;
                oBrowse_F5(sender, e);
            }
        }

        #region - Button event handlers -

        /// <summary>
        /// Handle Add New button click event
        /// </summary>
        void newButton_Click(object sender, RoutedEventArgs e)
        {
            // Toolbar buttons call the same handlers as the keys, so the Mode guard applies to
            // both.
            oBrowse_F4(sender, e);
        }

        void copyButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F5(sender, e);
        }

        /// <summary>
        /// Handle View button click event
        /// </summary>
        void viewButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F2(sender, e);
        }

        /// <summary>
        /// Handle Delete button click event
        /// </summary>
        void delButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F8(sender, e);
        }
        #endregion

        #region - Events handler -
        /// <summary>
        /// Each handler returns at once while another action is running, so a second dialog cannot
        /// start on top of the first; Mode goes back to None after the dialog returns.
        /// </summary>
        void oBrowse_F2(object sender, EventArgs e)
        {
            if (Mode != ActionTask.None)
                return;

            Mode = ActionTask.View;
            OnView();
            Mode = ActionTask.None;
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            if (Mode != ActionTask.None)
                return;

            Mode = ActionTask.Edit;
            OnEdit();
            Mode = ActionTask.None;
            // Commits the row changes made by the edit so Dmkc holds no pending changes.
            Dmkc.AcceptChanges();
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            if (Mode != ActionTask.None)
                return;

            Mode = ActionTask.AddNew;
            OnNew();
            Mode = ActionTask.None;
            Dmkc.AcceptChanges();
        }

        /// <summary>
        /// Copy runs in AddNew mode, so CheckStt and CheckButtoan compare the copy against every
        /// row, including the row it was copied from.
        /// </summary>
        void oBrowse_F5(object sender, EventArgs e)
        {
            if (Mode != ActionTask.None)
                return;

            Mode = ActionTask.AddNew;
            OnCopy();
            Mode = ActionTask.None;
            Dmkc.AcceptChanges();
        }

        /// <summary>
        /// Unlike the other handlers it does not check Mode first; the AcceptChanges call commits
        /// the Delete mark, which removes the row from Dmkc.
        /// </summary>
        void oBrowse_F8(object sender, EventArgs e)
        {
            Debug.WriteLine("Delete");

            Mode = ActionTask.Delete;
            DeleteSelectedRecord();
            Mode = ActionTask.None;
            Dmkc.AcceptChanges();
        }

        #endregion
        void OnView()
        {
            // CurrentRow returns a detached one-row copy, so nothing done in the view dialog
            // reaches the grid.
            DataTable row = CurrentRow;
            if (row == null)
                return;

            GldmkcF3 iForm = new GldmkcF3();

            iForm.Year = nYear;
            iForm.Owner = oBrowse.frmBrw;
            iForm.IsEditMode = false;
            iForm.Title = SysFunc.Cat_Dau("Xem thông tin bút toán kết chuyển tự động");

            // Reading CurrentRow again builds a second copy, and the form receives that one.
            iForm.DataContext = CurrentRow;

            SysFunc.LoadIcon(iForm);

            if (M_LAN != "V") iForm.Title = "View record information";

            iForm.ShowDialog();
        }

        void OnEdit()
        {
            DataTable row = CurrentRow;
            if (row == null)
                return;

            // A blank stt_kc is replaced by a newly generated code before the dialog opens.
            // nOldStt_kc keeps the blank value, so Save matches the database row by nOldStt
            // instead.
            string sttToEdit = row.Rows[0]["stt_kc"].ToString();
            nOldStt_kc = sttToEdit;
            // The cast requires the stt column to be decimal and not null.
            nOldStt = (decimal)row.Rows[0]["stt"];
            if (sttToEdit.Trim() == "")
            {
                Debug.WriteLine(sttToEdit);
                sttToEdit = GetStt_kc();
                row.Rows[0]["stt_kc"] = sttToEdit;
                Debug.WriteLine(sttToEdit);
            }

            GldmkcF3 iForm = new GldmkcF3();

            // These values are captured before the dialog can change them. The stored stt_kc and
            // stt were captured before any missing code was filled in.
            nOldLoai_kc = (decimal)row.Rows[0]["loai_kc"];
            sOldTk_no = row.Rows[0]["tk_no"].ToString();
            sOldTk_co = row.Rows[0]["tk_co"].ToString();

            iForm.BindingSysObj = SysObj;

            iForm.Owner = oBrowse.frmBrw;
            iForm.IsEditMode = true;
            iForm.Title = SysFunc.Cat_Dau("Sửa thông tin bút toán kết chuyển tự động");

            iForm.DataContext = row;

            // Duplicate checks supplied to the dialog; they read Mode, which is Edit here, and
            // skip the active record.
            iForm.NoIsExisted = new GldmkcF3.ValidateNo(CheckStt);
            iForm.ButtoanIsExisted = new GldmkcF3.ValidateButtoan(CheckButtoan);

            SysFunc.LoadIcon(iForm);

            if (M_LAN != "V") iForm.Title = "Edit record information";

            // Reset because Save leaves chon_vv_yn out of the UPDATE.
            row.Rows[0]["chon_vv_yn"] = 0;

            if ((bool)iForm.ShowDialog())
            {
                // Stamps the modification date, time and user before saving.
                row.Rows[0].SetField("date", DateTime.Today);
                row.Rows[0].SetField("time", DateTime.Now.ToString("HH:mm:ss"));
                row.Rows[0].SetField("user_id", SysObj.UserInfo.Rows[0]["user_id"]);
                row.Rows[0].SetField("user_name", SysObj.UserInfo.Rows[0]["user_name"].ToString());

                // The database is updated before the grid, so a failing update leaves the grid row
                // unchanged.
                Save(row);

                // Copies every value from the edited copy into the grid's row. The ItemArray order
                // matches because the copy was cloned from Dmkc. The display names are then
                // rebuilt and the changes committed.
                var record = oBrowse.ActiveRecord;
                if (record != null)
                {
                    DataRowView row2 = record.DataItem as DataRowView;                  
                    row2.Row.ItemArray = row.Rows[0].ItemArray;
                    row2["ten_loai"] = GetTenLoai(row2["loai_kc"].ToString());
                    UpdateName(row2.Row);
                    row2.Row.Table.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Status "0" gets the not-in-use labels, and any other value, blank included, gets the
        /// in-use labels. th_kc "1" gets the coded-only labels, and any other value gets the
        /// all-entries labels.
        /// </summary>
        void UpdateName(DataRow r)
        {
            if (r["status"].ToString() == "0")
            {
                r["ten_status"] = "0 - Không còn sử dụng";
                r["ten_status2"] = "0 - None";
            }
            else
            {
                r["ten_status"] = "1 - Còn sử dụng";
                r["ten_status2"] = "1 - Using";
            }

            if (r["th_kc"].ToString() == "1")
            {
                r["ten_th_kc"] = "1 - Chỉ k/c các ps có mã";
                r["ten_th_kc2"] = "1 - Input code only";
            }
            else
            {
                r["ten_th_kc"] = "2 - K/c tất cả các ps";
                r["ten_th_kc2"] = "2 - All";
            }
        }
        /// <summary>
        /// Lấy mã số tự sinh
        /// </summary>
        /// <returns>Mã số</returns>
        string GetStt_kc()
        {
            // The query covers every year, so codes keep rising across years. Codes are "KC" plus
            // nine zero-padded digits, so descending text order matches numeric order.
            SqlCommand cmd = new SqlCommand("SELECT TOP 1 stt_kc FROM dmkc WHERE RTRIM(stt_kc) != '' ORDER BY stt_kc DESC");

            Debug.WriteLine(cmd.CommandText);
            DataSet sSet = SysObj.ExcuteReader(cmd);

            // With no existing code the sequence starts at KC000000001.
            if (sSet == null || sSet.Tables.Count == 0 || sSet.Tables[0].Rows.Count == 0) return String.Format("KC{0:000000000}", 1);
            object ob = sSet.Tables[0].Rows[0][0];
            if (ob is DBNull) return String.Format("KC{0:000000000}", 1);
            int n = 1;
            // Substring(2) drops the two-character prefix. For example, "KC000000041" parses to 41
            // and gives "KC000000042". A suffix that does not parse falls back to KC000000001.
            if (!int.TryParse(ob.ToString().Substring(2), out n)) return String.Format("KC{0:000000000}", 1);
            return String.Format("KC{0:000000000}", n + 1);
        }

        void OnNew()
        {
            // Clone copies only the schema, so the new row starts with nulls everywhere except
            // stt.
            DataTable row = Dmkc.Clone();
            DataRow r = row.NewRow();
            r["stt"] = 0;
            row.Rows.Add(r);

            string stt = "";
            stt = GetStt_kc();
            row.Rows[0]["stt_kc"] = stt;

            Debug.WriteLine(stt);

            GldmkcF3 iForm = new GldmkcF3();
            iForm.dz = 1;

            // Fills the columns a fresh row leaves null, so the dialog binds to real values and
            // the casts below succeed.
            if (row.Rows[0]["loai_kc"] is System.DBNull || row.Rows[0]["loai_kc"] == null)
                row.Rows[0]["loai_kc"] = 1;

            if (row.Rows[0]["tk_no"] is System.DBNull || row.Rows[0]["tk_no"] == null)
                row.Rows[0]["tk_no"] = "";

            if (row.Rows[0]["tk_co"] is System.DBNull || row.Rows[0]["tk_co"] == null)
                row.Rows[0]["tk_co"] = "";

            if (row.Rows[0]["kc_vv_yn"] is System.DBNull || row.Rows[0]["kc_vv_yn"] == null)
                row.Rows[0]["kc_vv_yn"] = 0;

            if (row.Rows[0]["chon_vv_yn"] is System.DBNull || row.Rows[0]["chon_vv_yn"] == null)
                row.Rows[0]["chon_vv_yn"] = 0;

            if (row.Rows[0]["kc_ma_bpht"] is System.DBNull || row.Rows[0]["kc_ma_bpht"] == null)
                row.Rows[0]["kc_ma_bpht"] = 0;

            if (row.Rows[0]["kc_ma_hd"] is System.DBNull || row.Rows[0]["kc_ma_hd"] == null)
                row.Rows[0]["kc_ma_hd"] = 0;

            // Next stt for the year, replacing the placeholder 0.
            row.Rows[0]["stt"] = GetStt();

            nOldStt_kc = row.Rows[0]["stt_kc"].ToString();
            // The int 1 assigned above is converted to the column's type on assignment, so this
            // cast works only when loai_kc is a decimal column.
            nOldLoai_kc = (decimal)row.Rows[0]["loai_kc"];
            sOldTk_no = row.Rows[0]["tk_no"].ToString();
            sOldTk_co = row.Rows[0]["tk_co"].ToString();

            iForm.BindingSysObj = SysObj;


            iForm.Owner = oBrowse.frmBrw;
            iForm.IsEditMode = true;
            iForm.Title = SysFunc.Cat_Dau("Thêm bút toán kết chuyển tự động");
            iForm.DataContext = row;

            iForm.NoIsExisted = new GldmkcF3.ValidateNo(CheckStt);
            iForm.ButtoanIsExisted = new GldmkcF3.ValidateButtoan(CheckButtoan);

            SysFunc.LoadIcon(iForm);

            if (M_LAN != "V") iForm.Title = "Add record";

            if ((bool)iForm.ShowDialog())
            {
                // A new row gets both the creation stamps, whose names end in 0, and the
                // modification stamps.
                row.Rows[0].SetField("date0", DateTime.Today);
                row.Rows[0].SetField("time0", DateTime.Now.ToString("HH:mm:ss"));
                row.Rows[0].SetField("user_id0", SysObj.UserInfo.Rows[0]["user_id"]);
                row.Rows[0].SetField("user_name0", SysObj.UserInfo.Rows[0]["user_name"].ToString());

                row.Rows[0].SetField("date", DateTime.Today);
                row.Rows[0].SetField("time", DateTime.Now.ToString("HH:mm:ss"));
                row.Rows[0].SetField("user_id", SysObj.UserInfo.Rows[0]["user_id"]);
                row.Rows[0].SetField("user_name", SysObj.UserInfo.Rows[0]["user_name"].ToString());

                // Ties the new row to the year being browsed.
                row.Rows[0]["nam"] = nYear;

                // Inserts into the database first, then adds a matching row to Dmkc with its
                // display columns filled in.
                AddNewRow(row);
                
                var rNew = Dmkc.NewRow();
                rNew.ItemArray = row.Rows[0].ItemArray;
                rNew["ten_loai"] = GetTenLoai(rNew["loai_kc"].ToString());
                UpdateName(rNew);
                Dmkc.Rows.Add(rNew);
                Dmkc.AcceptChanges();


                // Selecting the new record is deferred to background priority so the grid has
                // created a record for the added row before the search runs.
                oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(delegate()
                {
                    foreach (DataRecord record in oBrowse.frmBrw.oBrowse.Records)
                        if (record.DataItem != null && (record.DataItem as DataRowView).Row == rNew)
                        {
                            oBrowse.frmBrw.oBrowse.ActiveRecord = record;
                            break;
                        }
                }), System.Windows.Threading.DispatcherPriority.Background);

            }
        }

        void OnCopy()
        {
            // Starts from a copy of the active record, then gives it a fresh stt_kc and stt so it
            // becomes a new entry.
            DataTable row = CurrentRow;
            if (row == null)
                return;

            string stt = "";

            stt = GetStt_kc();
            row.Rows[0]["stt_kc"] = stt;
            Debug.WriteLine(stt);

            GldmkcF3 iForm = new GldmkcF3();

            if (row.Rows[0]["loai_kc"] is System.DBNull || row.Rows[0]["loai_kc"] == null)
                row.Rows[0]["loai_kc"] = 1;

            if (row.Rows[0]["tk_no"] is System.DBNull || row.Rows[0]["tk_no"] == null)
                row.Rows[0]["tk_no"] = "";

            if (row.Rows[0]["tk_co"] is System.DBNull || row.Rows[0]["tk_co"] == null)
                row.Rows[0]["tk_co"] = "";

            if (row.Rows[0]["kc_vv_yn"] is System.DBNull || row.Rows[0]["kc_vv_yn"] == null)
                row.Rows[0]["kc_vv_yn"] = 0;

            if (row.Rows[0]["chon_vv_yn"] is System.DBNull || row.Rows[0]["chon_vv_yn"] == null)
                row.Rows[0]["chon_vv_yn"] = 0;
            row.Rows[0]["stt"] = GetStt();
            nOldStt_kc = row.Rows[0]["stt_kc"].ToString();
            nOldLoai_kc = (decimal)row.Rows[0]["loai_kc"];
            sOldTk_no = row.Rows[0]["tk_no"].ToString();
            sOldTk_co = row.Rows[0]["tk_co"].ToString();

            iForm.BindingSysObj = SysObj;


            iForm.Owner = oBrowse.frmBrw;
            iForm.IsEditMode = true;
            iForm.Title = SysFunc.Cat_Dau("Thêm bút toán kết chuyển tự động");

            iForm.DataContext = row;

            iForm.NoIsExisted = new GldmkcF3.ValidateNo(CheckStt);
            iForm.ButtoanIsExisted = new GldmkcF3.ValidateButtoan(CheckButtoan);

            SysFunc.LoadIcon(iForm);

            if (M_LAN != "V") iForm.Title = "Add record";

            if ((bool)iForm.ShowDialog())
            {
                row.Rows[0].SetField("date0", DateTime.Today);
                row.Rows[0].SetField("time0", DateTime.Now.ToString("HH:mm:ss"));
                row.Rows[0].SetField("user_id0", SysObj.UserInfo.Rows[0]["user_id"]);
                row.Rows[0].SetField("user_name0", SysObj.UserInfo.Rows[0]["user_name"].ToString());

                row.Rows[0].SetField("date", DateTime.Today);
                row.Rows[0].SetField("time", DateTime.Now.ToString("HH:mm:ss"));
                row.Rows[0].SetField("user_id", SysObj.UserInfo.Rows[0]["user_id"]);
                row.Rows[0].SetField("user_name", SysObj.UserInfo.Rows[0]["user_name"].ToString());

                row.Rows[0]["nam"] = nYear;
                // Clears stt_rec01 to stt_rec12 in the copy; AddNewRow skips these columns anyway
                // and inserts them blank.
                for (int i = 1; i < 13; i++)
                    row.Rows[0][String.Format("stt_rec{0:00}", i)] = "";
                AddNewRow(row);

                row.Rows[0]["ten_loai"] = GetTenLoai( row.Rows[0]["loai_kc"].ToString());
                UpdateName(row.Rows[0]);
                // Adding by ItemArray creates a new Dmkc row with the same values, so the copy
                // table stays detached.
                Dmkc.Rows.Add(row.Rows[0].ItemArray);
                Dmkc.AcceptChanges();
                object stt2 = row.Rows[0]["stt"];
                // Selects the grid record whose stt equals the new stt. The loop does not stop at
                // the first match, so if several match, the last one is selected.
                foreach (DataRecord dr in oBrowse.DataGrid.Records)
                {
                    if ((decimal)dr.Cells["stt"].Value == (decimal)stt2)
                        oBrowse.DataGrid.ActiveRecord = dr;
                }
            }
        }

        /// <summary>
        /// Highest stt among rows of the year plus one; for example, with stt values 1, 2 and 5 it
        /// returns 6. With no rows, Compute gives DBNull and the result is 1.
        /// </summary>
        decimal GetStt()
        {
            object o = Dmkc.Compute("MAX(stt)", String.Format("nam = {0}", nYear));
            if (o is DBNull || o == null) return 1;
            return (decimal)o + 1;
        }

        /// <summary>
        /// Builds an UPDATE from every cell of the active grid record and matches the row by nam
        /// and the record's stt.
        /// </summary>
        protected void Save()
        {

            var record = oBrowse.ActiveRecord;
            if (record == null) return;

            string key = record.Cells["stt"].Value.ToString().Trim();
            string sSql = "";
            string so_ct = "";
            Type ptype;
            object obj = "";
            SqlCommand cmddel = new SqlCommand();
            foreach (Cell cell in record.Cells)
            {
                so_ct = cell.Field.Name;
                ptype = cell.Field.DataType;
                obj = cell.Value;

                if (ptype == typeof(DateTime))
                {
                    sSql += "," + so_ct + "='" + ((DateTime)obj).ToString("yyyyMMdd") + "'";
                    continue;
                }

                // Numbers are written inline as their text, and a blank becomes 0.
                if (ptype == typeof(int) || ptype == typeof(decimal) || ptype == typeof(double))
                {
                    string temp = obj.ToString().Trim();
                    if (temp == "") temp = "0";

                    sSql += "," + so_ct + "=" + temp;

                    continue;
                }
                // Other values become parameters named from the running count, so @p0, @p1 and so
                // on in column order.
                string pName = "@p" + cmddel.Parameters.Count;
                sSql += "," + so_ct + "=" + pName;
                cmddel.Parameters.AddWithValue(pName, obj == null ? "" : obj.ToString());
            }
            // Drops the leading comma left by the first item.
            sSql = sSql.Substring(1);

            sSql = String.Format("update {0} set {1} where nam = {2} and stt = {3}", sTableName , sSql, nYear, key);
            cmddel.CommandText = sSql;
            SysObj.ExcuteNonQuery(cmddel);
        }

        /// <summary>
        /// Writes row 0 of the given table back to the database. DBNull values and display-only
        /// columns are left out, so those database columns keep their stored values.
        /// </summary>
        protected void Save(DataTable data)
        {
            if (data == null || data.Rows.Count == 0)
                return;

            string sSql = "";
            string so_ct;
            Type ptype;
            object obj = "";
            SqlCommand cmddel = new SqlCommand();

            int cellCount = data.Columns.Count;
            for (int j = 0; j < cellCount; j++)
            {
                so_ct = data.Columns[j].ColumnName;
                ptype = data.Columns[j].DataType;
                obj = data.Rows[0][j];

                if (obj is DBNull)
                    continue;

                if (so_ct == "chon_vv_yn" || so_ct == "ten_loai")
                    continue;

                if (so_ct == "ten_th_kc" || so_ct == "ten_th_kc2")
                    continue;

                if (so_ct == "ten_status" || so_ct == "ten_status2")
                    continue;

                // The user_name prefix also covers user_name0, which comes from the join in the
                // load query rather than from dmkc.
                if (so_ct.StartsWith("user_name") || so_ct.StartsWith("user_name0"))
                    continue;

                // Dates are written as a quoted eight-digit year-month-day string.
                if (ptype == typeof(DateTime))
                {
                    sSql += "," + so_ct + "='" + ((DateTime)obj).ToString("yyyyMMdd") + "'";
                    continue;
                }

                // Numbers are written inline as their text, and a blank becomes 0.
                if (ptype == typeof(int) || ptype == typeof(decimal) || ptype == typeof(double))
                {
                    string temp = obj.ToString().Trim();
                    if (temp == "") temp = "0";

                    sSql += "," + so_ct + "=" + temp;

                    continue;
                }
                // Text values are passed as parameters named @p0, @p1 and so on, in column order.
                string pName = "@p" + cmddel.Parameters.Count;
                sSql += "," + so_ct + "=" + pName;
                cmddel.Parameters.AddWithValue(pName, obj == null ? "" : obj.ToString());
            }
            sSql = sSql.Substring(1);
            
            // The row is matched by year and by the stt_kc captured before the dialog opened, or by
            // the earlier stt when that stt_kc was blank. The SET list may change stt_kc itself,
            // because the WHERE clause uses the earlier value.
            if (nOldStt_kc.Trim() == "")
                sSql = String.Format("update {0} set {1} where nam = {2} and stt = @old_stt", sTableName, sSql, nYear);
            else
                sSql = String.Format("update {0} set {1} where nam = {2} and stt_kc = @old_stt_kc", sTableName, sSql, nYear);
            // Both parameters are always added, though the chosen WHERE clause references only one
            // of them.
            cmddel.Parameters.AddWithValue("@old_stt_kc", nOldStt_kc);
            cmddel.Parameters.AddWithValue("@old_stt", nOldStt);
            Debug.WriteLine(sSql);
            cmddel.CommandText = sSql;
            SysObj.ExcuteNonQuery(cmddel);
        }

      /// <summary>
      /// Builds an INSERT from row 0, leaving out display-only columns, null values, the user-name
      /// columns, and every stt_rec and so_ct column. Those twenty-four columns are appended
      /// afterwards with empty-string values, so a new entry always starts with them blank.
      /// </summary>
      protected void AddNewRow(DataTable data)
      {
          if (data == null || data.Rows.Count == 0)
              return;

          string sSql = "";
          string sSqlCols = "";
          string sSqlValues = "";
          string so_ct;
          Type ptype;
          object obj = "";
          SqlCommand cmddel = new SqlCommand();

          int cellCount = data.Columns.Count;
          for (int j = 0; j < cellCount; j++)
          {
              so_ct = data.Columns[j].ColumnName;
              ptype = data.Columns[j].DataType;
              obj = data.Rows[0][j];

              if (so_ct == "chon_vv_yn" || so_ct == "ten_loai")
                  continue;

              if (so_ct == "ten_th_kc" || so_ct == "ten_th_kc2")
                  continue;

              if (so_ct == "ten_status" || so_ct == "ten_status2")
                  continue;


              // The prefixes match stt_rec01 to stt_rec12 and so_ct01 to so_ct12, which are
              // appended below with blank values.
              if (so_ct.StartsWith("stt_rec") || so_ct.StartsWith("so_ct"))
                  continue;

              if (so_ct.StartsWith("user_name") || so_ct.StartsWith("user_name0"))
                  continue;

              if (obj == null || obj is DBNull)
                  continue;

              sSqlCols += "," + so_ct;
              if (ptype == typeof(DateTime))
                  sSqlValues += ",'" + ((DateTime)obj).ToString("yyyyMMdd") + "'";

              else if (ptype == typeof(int) || ptype == typeof(decimal) || ptype == typeof(double))
              {
                   string temp = obj.ToString().Trim();
                   if (temp == "") temp = "0";

                   sSqlValues += "," + temp;
              }
                  
              else
              {
                  string pName = "@p" + cmddel.Parameters.Count;
                  sSqlValues += "," + pName;
                  cmddel.Parameters.AddWithValue(pName, obj.ToString());
              }
          }

            // Twelve stt_rec and twelve so_ct columns, matched one for one by the twenty-four
            // empty strings added to the values list.
            sSqlCols += ",stt_rec01,stt_rec02,stt_rec03,stt_rec04,stt_rec05,stt_rec06,stt_rec07,stt_rec08,stt_rec09,stt_rec10,stt_rec11,stt_rec12";
            sSqlCols += ",so_ct01,so_ct02,so_ct03,so_ct04,so_ct05,so_ct06,so_ct07,so_ct08,so_ct09,so_ct10,so_ct11,so_ct12";

            sSqlValues += ",'','','','','','','','','','','',''";
            sSqlValues += ",'','','','','','','','','','','',''";

          // Drops the leading comma from both lists.
          sSqlValues = sSqlValues.Substring(1);
          sSqlCols = sSqlCols.Substring(1);

          sSql = String.Format("INSERT INTO {0}({1}) VALUES({2})", sTableName, sSqlCols, sSqlValues);
          Debug.WriteLine(sSql);
          cmddel.CommandText = sSql;
          SysObj.ExcuteNonQuery(cmddel);
      }

        /// <summary>
        /// Xoá mẫu tin đang được chọn
        /// </summary>
        private void DeleteSelectedRecord()
        {
            // Deletes only after CheckKc passes and the user confirms. The database row is removed
            // first, then the grid row is marked deleted; the AcceptChanges call in oBrowse_F8
            // completes the removal.
            var record = oBrowse.ActiveRecord;
            if (record == null) return;
            if (!CheckKc()) return;

            // The default button is No, so pressing Enter cancels.
            if (ExMessageBox.Show(735, SysObj, "Có chắc chắn xoá không?", "",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                == MessageBoxResult.No) return;

            // The database row is matched by the year and the record's stt_kc.
            string key = (record.DataItem as DataRowView)["stt_kc"].ToString();
            string sSql = String.Format("DELETE FROM {0} where nam = {1} and stt_kc = @stt_kc", sTableName, nYear);

            SqlCommand cmddel = new SqlCommand(sSql);
            cmddel.Parameters.AddWithValue("@stt_kc", key);
            SysObj.ExcuteNonQuery(cmddel);

            ((DataRowView)record.DataItem).Delete();
        }

        /// <summary>
        /// Treats null and DBNull as 0; any other value must be a boxed decimal for the cast to
        /// succeed.
        /// </summary>
        private decimal ToDec(object value)
        {
            if (value == null || value == DBNull.Value)
                return 0;
            
            return (Decimal)value;
        }

        /// <summary>
        /// Checks each of the twelve stt_rec values of the selected row against ct00. The first
        /// match blocks the delete and names its month; for example, a match on stt_rec03 reports
        /// month 3. With no selected record it returns true.
        /// </summary>
        private bool CheckKc()
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null) return true;
            if ((oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).DataItem ==null) return true;
            DataRow row = ((oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).DataItem as DataRowView).Row;
            string stt_rec = "";
            for (int i = 1; i <= 12; i++)
            {
                stt_rec = row[String.Format("stt_rec{0:00}", i)].ToString().Trim();
                string command = "SELECT TOP 1 1 FROM ct00 WHERE stt_rec = @stt_rec";
                SqlCommand cmd = new SqlCommand(command);
                cmd.Parameters.AddWithValue("@stt_rec", stt_rec);
                DataSet ds = SysObj.ExcuteReader(cmd);

                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    ExMessageBox.Show(745, SysObj, String.Format("Số liệu bút toán tháng [{0}] vẫn tồn tại. Không xoá được!", i), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false and shows a message when another row already has this stt. In Edit mode
        /// the row under the cursor is skipped, so a record does not clash with itself; in AddNew
        /// mode every row counts.
        /// </summary>
        private bool CheckStt(decimal stt)
        {
            DataRow ph = null;
            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).DataItem != null)
                ph = ((oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).DataItem as DataRowView).Row;

            if (Dmkc.Rows.Cast<DataRow>().Any(x =>
            {
                if (Mode == SmDefine.ActionTask.Edit)
                    if (x == ph) return false;
                return ToDec(x["stt"]) == stt;
            }))
            {
                ExMessageBox.Show(750, SysObj, String.Format("Stt [{0}] đã có!", stt), "", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same rule as CheckStt, but the duplicate key is trimmed tk_no and tk_co together with
        /// loai_kc.
        /// </summary>
        private bool CheckButtoan(string tk_no, string tk_co, decimal loai_kc)
        {
            DataRow ph = null;
            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).DataItem != null)
                ph = ((oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).DataItem as DataRowView).Row;

            if (Dmkc.Rows.Cast<DataRow>().Any(x =>
            {
                if (Mode == SmDefine.ActionTask.Edit)
                    if (x == ph) return false;
                return x["tk_no"].ToString().Trim() == tk_no.Trim() &&
                    x["tk_co"].ToString().Trim() == tk_co.Trim() &&
                    ToDec(x["loai_kc"]) == loai_kc;
            }))
            {
                ExMessageBox.Show(755, SysObj, "Bút toán kết chuyển đã có!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            return true;
        }

        private SmDefine.ActionTask Mode
        {
            get { return atMode; }
            set { atMode = value; }
        }

        /// <summary>
        /// Builds a new detached one-row table on each read, or returns null when nothing is
        /// selected.
        /// </summary>
        public System.Data.DataTable CurrentRow
        {
            get
            {
                DataRecord record = oBrowse.ActiveRecord;
                if (record == null)
                    return null;

                DataTable row = Dmkc.Clone();
                row.Rows.Add((record.DataItem as DataRowView).Row.ItemArray);
                return row;
            }
        }
       
        /// <summary>
        /// First table of the loaded DataSet; it is only usable after Show has loaded dsDmkc.
        /// </summary>
        private System.Data.DataTable Dmkc
        {
            get
            {
                return dsDmkc.Tables[0];
            }
        }
        /// <summary>
        /// Template with {0} for the table and {1} for the year. It prepends the chon_vv_yn and
        /// ten_loai columns that Save and AddNewRow skip, and adds the user_name and user_name0
        /// columns.
        /// </summary>
        string SelectCommand
        {
            get
            {

                return "SELECT CAST(0 AS NUMERIC(1)) AS chon_vv_yn, CAST('' AS nVARCHAR(64)) ten_loai,a.*, b.user_name, c.user_name user_name0 FROM {0} a LEFT JOIN UserInfo b ON a.[user_id] = b.[user_id] LEFT JOIN UserInfo c ON a.[user_id] = c.[user_id] WHERE nam = {1} ORDER BY a.stt";
            }
        }

        /// <summary>
        /// Template that copies the rows of year {2} into year {1} with a blank stt_kc; {3} appends
        /// further SQL after the statement.
        /// </summary>
        string OldYearCommand
        {
            get
            {
                return "INSERT INTO {0}(nam, stt, ten_bt, tk_no, tk_co, loai_kc, kc_vv_yn, kc_ma_bpht, kc_ma_hd, kc_td_yn, kc_gt_vv, stt_kc, date0, time0, user_id0, date, time, [user_id]) SELECT {1}, stt, ten_bt, tk_no, tk_co, loai_kc, kc_vv_yn, kc_ma_bpht, kc_ma_hd, kc_td_yn, kc_gt_vv, '', date0, time0, user_id0, date, time, [user_id] FROM {0} WHERE nam = {2}; {3}";
            }
        }
        /// <summary>
        /// Runs a fresh query against the view for the current year each time it is read.
        /// </summary>
        private System.Data.DataSet DataPrint
        {
            get
            {
                string command = "SELECT * FROM {0} WHERE nam = {1}";
                command = string.Format(command, sViewName, nYear);
                SqlCommand cmd = new SqlCommand(command);
                return SysObj.ExcuteReader(cmd);
            }
        }
    }
}
