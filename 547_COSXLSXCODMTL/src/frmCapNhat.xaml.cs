/*
 * Edits one allocation header in [cosxlsx-Dmpbph], keyed by so_lsx, ma_ytcp and ma_bpht, together
 * with its detail rows in [cosxlsx-Dmpbct], which hold products, effective date ranges and
 * coefficients. Form_Loaded works on a copy of StartUp.DataSourceReport whose two tables are
 * filtered by the tag passed to the constructor. It prefills and locks the key boxes from
 * StartUp's filter values, then lets txtMa_ytcp_PreviewLostFocus decide from the cost element's
 * loai_cp which other keys are editable. The grid handlers fill lookup columns and add or delete
 * detail rows in that copy only. On OK, checkValid must pass before anything is written: the
 * header is then inserted or updated, the old detail rows of an existing header are deleted, and
 * every detail row visible under the tag filter is inserted. Form_Loaded reads Mode, so SetMode
 * has to run before the form loads for Add mode to start with empty tables.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using DalnoLio;
using DalnoLio.ControlLib;
using SmErrorLib;
using SmDefine;
using LorlaNor;

namespace COSXLSX.CODMTL
{
    public partial class FrmCapNhat : Form
    {
        /// <summary>
        /// Working copy made in Form_Loaded: table 0 binds to the header layout and table 1 to the
        /// detail grid. Nothing here writes back to StartUp.DataSourceReport; changes reach only
        /// the database, on OK.
        /// </summary>
        DataSet dsTmp;

        /// <summary>
        /// Tag value that both DefaultView filters match on and that NewRowCt stamps on each new
        /// detail row, so rows added here stay visible under the filter.
        /// </summary>
        private string sTag = string.Empty;
        /// <summary>
        /// Key values the header had when the form opened. OK uses them in the WHERE clauses that
        /// delete old detail rows and update the header, so a key changed in the text boxes still
        /// finds the stored row.
        /// </summary>
        private string sSo_lsxOld = string.Empty;
        private string sma_ytcpOld = string.Empty;
        private string sma_bphtOld = string.Empty;
        /// <summary>
        /// Set by Form_Closing when it holds back a close on an empty first cell;
        /// GrdCt_RecordDelete then closes the form instead of moving focus to OK.
        /// </summary>
        public bool isCloseForm = false;
        /// <summary>
        /// Set to true once the OK handler has run in a mode other than View.
        /// </summary>
        public bool IsOk = false;

        /// <summary>
        /// XAML resource whose IsEditMode mirrors Mode != View; txtMa_ytcp_PreviewLostFocus reads
        /// it to decide whether key boxes may be cleared or unlocked.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Resource whose Value is set to true when StartupBase.M_LAN is "V".
        /// </summary>
        private CodeValueBindingObject Voucher_Lan0;

        /// <summary>
        /// Resource holding the loai_cp of the selected cost element, reset to "0" on load;
        /// grdct_bpht_PreviewGotFocus reads it to filter the grid's ma_bpht2 lookup.
        /// </summary>
        private CodeValueBindingObject LoaiCP;
        /// <summary>
        /// Static resource filled from Sys.Option.M_IP_SL in the constructor.
        /// </summary>
        public static CodeValueBindingObject M_IP_SL;

        /// <summary>
        /// The three header key boxes in the order used when picking which one to focus: cost
        /// element first, then production order, then accounting department.
        /// </summary>
        private AutoCompleteTextBox[] alist = null;

        /// <summary>
        /// The three key arguments become the old keys used by the update, and the tag is kept for
        /// filtering.
        /// </summary>
        public FrmCapNhat(string tag, string so_lsx, string ma_ytcp, string ma_bpht)
        {
            InitializeComponent();
            sTag = tag;
            sSo_lsxOld = so_lsx;
            sma_ytcpOld = ma_ytcp;
            sma_bphtOld = ma_bpht;

            // FindResource runs after InitializeComponent so that the XAML resources already
            // exist.
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            alist = new AutoCompleteTextBox[] { txtMa_ytcp, txtSo_lsx, txtma_bpht };

            M_IP_SL = (CodeValueBindingObject)FindResource("M_IP_SL");
            M_IP_SL.Text = Sys.Option.M_IP_SL;

            // Uses StartUp.currActionTask rather than Mode, because Mode is still at its default
            // while the constructor runs.
            if (StartUp.currActionTask == ActionTask.View) GridOkCancel.ButtonType = 1; // 1: the one Close button (ConfirmType.Cancel)
        }

        public ActionTask Mode { get; set; }
        /// <summary>
        /// Besides storing Mode, switches the edit-mode resource and sets IsCancel to true in every
        /// mode except View; IsCancel is cleared again only after a successful save or a close in
        /// View.
        /// </summary>
        public void SetMode(ActionTask mode)
        {
            Mode = mode;
            FormInEditMode.IsEditMode = mode != ActionTask.View;
            IsCancel = mode != ActionTask.View;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Copy gives a separate DataSet, so grid edits and deletions leave
            // StartUp.DataSourceReport as it was. In Add mode both tables are emptied so the user
            // starts with a blank header and no detail rows.
            dsTmp = StartUp.DataSourceReport.Copy();
            if (Mode == ActionTask.Add) { dsTmp.Tables[0].Clear(); dsTmp.Tables[1].Clear(); }

            //filter all tables
            dsTmp.Tables[0].DefaultView.RowFilter = string.Format("tag = '{0}'", sTag);
            // sTag goes into the filter text between single quotes, so each view shows only this
            // header's rows.
            dsTmp.Tables[1].DefaultView.RowFilter = string.Format("tag = '{0}'", sTag);

            //link data to gridlayout
            gridLayout10.DataContext = dsTmp.Tables[0].DefaultView;
            gridLayout20.DataContext = dsTmp.Tables[1].DefaultView;
            // The grid binds the same view as gridLayout20, so rows added to table 1 with this tag
            // appear in both.
            GrdCt.DataSource = dsTmp.Tables[1].DefaultView;

            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            LoaiCP = (CodeValueBindingObject)FindResource("LoaiCP");
            LoaiCP.Text = "0";

            // The prefill is queued at Background priority so that it runs after the loading work
            // already queued at higher priority, when the text boxes exist.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (txtSo_lsx != null)
                {
                    // A non-empty StartUp filter value locks the box, and in Add and Edit it also
                    // replaces the bound value. A saved record therefore matches the filter, and
                    // checkValid checks this again.
                    if (StartUp.sSo_lsx.Trim() != "")
                    {
                        if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Edit) txtSo_lsx.Text = StartUp.sSo_lsx.Trim();
                        txtSo_lsx.IsReadOnly = true;
                    }
                    // SearchInit is called before each label handler, which reads RowResult;
                    // passing null as the event argument marks the call as coming from code.
                    txtSo_lsx.SearchInit();
                    txtSo_lsx_PreviewLostFocus(txtSo_lsx, null);
                }
                if (StartUp.sma_bpht.Trim() != "")
                {
                    if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Edit) txtma_bpht.Text = StartUp.sma_bpht.Trim();
                    txtma_bpht.IsReadOnly = true;
                }
                txtma_bpht.SearchInit();
                txtbpht_PreviewLostFocus(txtma_bpht, null);
                if (txtMa_ytcp != null)
                {
                    if (StartUp.sMa_ytcp.Trim() != "")
                    {
                        if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Edit) txtMa_ytcp.Text = StartUp.sMa_ytcp.Trim();
                        txtMa_ytcp.IsReadOnly = true;
                    }
                    txtMa_ytcp.SearchInit();
                    // With a null event argument, txtMa_ytcp_PreviewLostFocus sets up the other
                    // keys from loai_cp without jumping to them, then focuses the first editable
                    // key box or the grid.
                    txtMa_ytcp_PreviewLostFocus(null, null);
                }
            }));
        }

        #region OkButton...
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // In View nothing is saved; IsCancel is set to false to mark this as a normal close.
            if (Mode == ActionTask.View)
            {
                IsCancel = false;
                Close();
            }
            else
            {
                if (checkValid())
                {
                    #region update [cosxlsx-Dmpbph]
                    // StartUp.isNew chooses between inserting and updating the header; the update
                    // path works from the old keys given to the constructor.
                    if (!StartUp.isNew)
                    {
                        //xóa bảng [cosxlsx-Dmpbct] cũ
                        SqlCommand sqlCmdDel = new SqlCommand();

                        // Deletes only the stored detail rows still in force on or after
                        // StartUp.Ngay_ct2, meaning no end date or an end on or after that day;
                        // rows that ended earlier stay in the table. Null old keys are sent as
                        // empty strings.
                        var sql = "Delete [cosxlsx-Dmpbct] Where so_lsx = @so_lsxOld and ma_ytcp = @ma_ytcpOld and ma_bpht = @ma_bphtOld  and (ngay_hl2 is null OR ngay_hl2 >= @Ngayct2)";
                        sqlCmdDel.Parameters.Add("@so_lsxOld", SqlDbType.VarChar).Value = sSo_lsxOld ?? "";
                        sqlCmdDel.Parameters.Add("@ma_ytcpOld", SqlDbType.VarChar).Value = sma_ytcpOld ?? "";
                        sqlCmdDel.Parameters.Add("@ma_bphtOld", SqlDbType.VarChar).Value = sma_bphtOld ?? "";
                        sqlCmdDel.Parameters.Add("@Ngayct2", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartUp.Ngay_ct2.ToString()) ? "" : string.Format("{0:yyyyMMdd}", StartUp.Ngay_ct2);
                        sqlCmdDel.CommandText = sql;
                        // The delete runs before the header update, while the old keys still
                        // identify the detail rows.
                        Sql.ExcuteNonQuery(sqlCmdDel);

                        SqlCommand cm = new SqlCommand();
                        // Moves the header to the keys now in the boxes and stamps date2, time2
                        // and user_id2; style 114 cut to 8 characters gives hh:mi:ss. doi_tuong_gt
                        // is always written as "1".
                        sql = "UPDATE [cosxlsx-Dmpbph] SET so_lsx = @so_lsx, ma_bpht = @ma_bpht, ma_ytcp = @ma_ytcp, doi_tuong_gt = @doi_tuong_gt, date2 = GETDATE(), time2 = CONVERT(VARCHAR(8), GETDATE(), 114), user_id2 = @User_id Where so_lsx = @so_lsxOld and ma_bpht = @ma_bphtOld and ma_ytcp = @Ma_ytcpOld";
                        cm.CommandText = sql;
                        cm.Parameters.Add("@so_lsxOld", SqlDbType.Char).Value = sSo_lsxOld;
                        cm.Parameters.Add("@ma_bphtOld", SqlDbType.Char).Value = sma_bphtOld;
                        cm.Parameters.Add("@Ma_ytcpOld", SqlDbType.Char).Value = sma_ytcpOld;
                        cm.Parameters.Add("@so_lsx", SqlDbType.Char).Value = txtSo_lsx.Text.Trim();
                        cm.Parameters.Add("@ma_bpht", SqlDbType.Char).Value = txtma_bpht.Text.Trim();
                        cm.Parameters.Add("@ma_ytcp", SqlDbType.Char).Value = txtMa_ytcp.Text.Trim();
                        cm.Parameters.Add("@doi_tuong_gt", SqlDbType.Char).Value = "1";
                        cm.Parameters.Add("@user_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
                        Sql.ExcuteNonQuery(cm);
                    }
                    else
                    {
                        SqlCommand cm = new SqlCommand();
                        // A new header gets the same timestamp and user in both the creation
                        // columns (date0, time0, user_id0) and the change columns (date2, time2,
                        // user_id2).
                        cm.CommandText = "insert into [cosxlsx-Dmpbph](so_lsx, ma_ytcp, ma_bpht, doi_tuong_gt, date0, time0, user_id0, date2, time2, user_id2) values(@So_lsx, @ma_ytcp, @ma_bpht, @doi_tuong_gt, GETDATE(), CONVERT(VARCHAR(8), GETDATE(), 114), @user_id, GETDATE(), CONVERT(VARCHAR(8), GETDATE(), 114), @user_id)";
                        cm.Parameters.Add("@So_lsx", SqlDbType.Char, 16).Value = txtSo_lsx.Text.Trim();
                        cm.Parameters.Add("@ma_ytcp", SqlDbType.Char, 16).Value = txtMa_ytcp.Text.Trim();
                        cm.Parameters.Add("@ma_bpht", SqlDbType.Char, 16).Value = txtma_bpht.Text.Trim();
                        cm.Parameters.Add("@doi_tuong_gt", SqlDbType.Char, 16).Value = "1";
                        cm.Parameters.Add("@user_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
                        Sql.ExcuteNonQuery(cm);
                    }
                    #endregion
                    #region Update table chi tiet  [cosxlsx-Dmpbct]
                    // Iterates the filtered view rather than the table, so only this tag's rows
                    // are saved, and rows deleted in the grid are already out of the view. Each
                    // row is written under the key values from the text boxes.
                    for (int i = 0; i < dsTmp.Tables[1].DefaultView.Count; i++)
                    {
                        SqlCommand cm = new SqlCommand();
                        var sql = "insert into [cosxlsx-Dmpbct](so_lsx, ma_bpht, ma_ytcp,ma_sp,ngay_hl1,ngay_hl2,he_so, so_lsx2, ma_bpht2) values (@So_lsx, @ma_bpht, @ma_ytcp,@Masp,@Ngayhl1,@Ngayhl2,@Heso, @so_lsx2, @ma_bpht2)";
                        // Dates are sent as yyyyMMdd text. An empty ngay_hl2 is sent as an empty
                        // string, which checkValid treats as a range with no end.
                        cm.Parameters.Add("@Ngayhl2", SqlDbType.VarChar).Value = string.IsNullOrEmpty(dsTmp.Tables[1].DefaultView[i]["ngay_hl2"].ToString()) ? "" : string.Format("{0:yyyyMMdd}", dsTmp.Tables[1].DefaultView[i]["ngay_hl2"]);
                        cm.Parameters.Add("@So_lsx", SqlDbType.VarChar).Value = txtSo_lsx.Text.Trim();
                        cm.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = txtMa_ytcp.Text.Trim();
                        cm.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = txtma_bpht.Text.Trim();

                        cm.Parameters.Add("@Masp", SqlDbType.VarChar).Value = dsTmp.Tables[1].DefaultView[i]["ma_sp"].ToString();
                        // DBNull.Value.ToString() is an empty string, so a missing start date
                        // would be sent the same way; checkValid rejects such a row before this
                        // point.
                        cm.Parameters.Add("@Ngayhl1", SqlDbType.VarChar).Value = string.IsNullOrEmpty(dsTmp.Tables[1].DefaultView[i]["ngay_hl1"].ToString()) ? DBNull.Value.ToString() : string.Format("{0:yyyyMMdd}", dsTmp.Tables[1].DefaultView[i]["ngay_hl1"]);
                        // checkValid has already parsed every he_so from the same text and
                        // rejected zeros.
                        cm.Parameters.Add("@Heso", SqlDbType.Decimal).Value = Decimal.Parse(dsTmp.Tables[1].DefaultView[i]["he_so"].ToString());

                        cm.Parameters.Add("@So_lsx2", SqlDbType.VarChar).Value = dsTmp.Tables[1].DefaultView[i]["so_lsx2"].ToString();
                        cm.Parameters.Add("@ma_bpht2", SqlDbType.VarChar).Value = dsTmp.Tables[1].DefaultView[i]["ma_bpht2"].ToString();

                        cm.CommandText = sql;
                        Sql.ExcuteNonQuery(cm);
                    }
                    #endregion
                    // Passes StartUp's filter keys, not the edited ones, to
                    // StartUp.CallGridVouchers before the form closes.
                    StartUp.CallGridVouchers(false, StartUp.sSo_lsx, StartUp.sMa_ytcp, StartUp.sma_bpht);
                    IsCancel = false;
                    Close();
                }
                IsOk = true;
            }
        }

        /// <summary>
        /// Returns true only when every header and detail rule holds. Each failure shows a numbered
        /// message, focuses the offending box or grid cell and returns at once, so only the first
        /// problem found is reported.
        /// </summary>
        public bool checkValid()
        {
            // If an autocomplete box still has focus, its pending lost-focus check runs here, and
            // a failure stops the save.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete txtMasterCheck = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (txtMasterCheck.ParentControl != null)
                {
                    //Nếu check lostfocus false thì không cho close form
                    if (txtMasterCheck.ParentControl.CheckLostFocus() == false) return false;
                }
            }
            if (string.IsNullOrEmpty(txtMa_ytcp.Text.Trim()))
            {
                ExMessageBox.Show(1720, "Chưa vào mã yếu tố chi phí!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_ytcp.IsFocus = true;
                return false;
            }
            else if (StartUp.sMa_ytcp.Trim() != "" && txtMa_ytcp.Text.Trim() != StartUp.sMa_ytcp.Trim())
            {
                ExMessageBox.Show(1722, "Mã yếu tố chi phí khác mã yếu tố chi phí của điều kiện lọc!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_ytcp.IsFocus = true;
                return false;
            }
            else if (string.IsNullOrEmpty(txtSo_lsx.Text.Trim()) && (txtloai_cp.Text == "3" || txtloai_cp.Text == "6"))
            {
                ExMessageBox.Show(14, "Chưa vào số lệnh sản xuất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtSo_lsx.IsFocus = true;
                return false;
            }
            else if (string.IsNullOrEmpty(txtma_bpht.Text.Trim()) && ((txtloai_cp.Text == "2" || txtloai_cp.Text == "4") || txtloai_cp.Text == "6"))
            {
                ExMessageBox.Show(13, "Chưa vào bộ phận hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_bpht.IsFocus = true;
                return false;
            }
            else if (StartUp.sSo_lsx.Trim() != "" && txtSo_lsx.Text.Trim() != StartUp.sSo_lsx.Trim())
            {
                ExMessageBox.Show(1422, "Số lệnh sản xuất khác số lệnh sản xuất của điều kiện lọc!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtSo_lsx.IsFocus = true;
                return false;
            }
            else if (StartUp.sma_bpht.Trim() != "" && txtma_bpht.Text.Trim() != StartUp.sma_bpht.Trim())
            {
                ExMessageBox.Show(1522, "Mã bộ phận hạch toán khác mã bộ phận hạch toán của điều kiện lọc!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_bpht.IsFocus = true;
                return false;
            }
            else
            {
                switch (txtloai_cp.Text)
                {
                    case "2":
                    case "4":
                        if (string.IsNullOrEmpty(txtma_bpht.Text.Trim()))
                        {
                            ExMessageBox.Show(13, "Chưa vào bộ phận hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtma_bpht.IsFocus = true;
                            return false;
                        }
                        break;
                    case "3":
                        if (string.IsNullOrEmpty(txtSo_lsx.Text.Trim()))
                        {
                            ExMessageBox.Show(14, "Chưa vào số lệnh sản xuất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtSo_lsx.IsFocus = true;
                            return false;
                        }
                        break;
                    default:
                        break;
                }
                // For a new header, any stored row with the same three keys blocks the save. The
                // message names the key that loai_cp makes the distinguishing one, and a loai_cp
                // with no case returns false with no message.
                if (StartUp.isNew)
                {
                    SqlCommand cm = new SqlCommand();
                    cm.CommandText = "Select so_lsx,ma_ytcp from [cosxlsx-Dmpbph] where so_lsx = @So_lsx and ma_ytcp = @ma_ytcp and ma_bpht = @ma_bpht";
                    cm.Parameters.Add("@So_lsx", SqlDbType.VarChar).Value = txtSo_lsx.Text.Trim();
                    cm.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = txtMa_ytcp.Text.Trim();
                    cm.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = txtma_bpht.Text.Trim();
                    // Sql.ExcuteReader returns a DataSet, and only its first table is read.
                    DataTable dtCheck = Sql.ExcuteReader(cm).Tables[0];
                    if (dtCheck.Rows.Count > 0)
                    {
                        switch (txtloai_cp.Text)
                        {
                            case "2":
                            case "4":
                                ExMessageBox.Show(301, "Bộ phận hạch toán đã có!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtma_bpht.IsFocus = true;
                                break;
                            case "3":
                                ExMessageBox.Show(302, "Lệnh sản xuất đã có!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtSo_lsx.IsFocus = true;
                                break;
                            case "5":
                                ExMessageBox.Show(303, "Khai báo này đã có!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtMa_ytcp.IsFocus = true;
                                break;
                            case "6":
                                ExMessageBox.Show(304, "Mã bộ phận hạch toán và số lệnh sản xuất đã có!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtSo_lsx.IsFocus = true;
                                break;
                            default:
                                break;
                        }

                        return false;
                    }
                }
                // Validation works on a sorted copy so the grid's order is untouched. The copy
                // keeps the tag filter, and sorting by ma_sp, so_lsx2, ma_bpht2 and ngay_hl1 puts
                // rows of the same product and target next to each other in date order.
                DataView dvTmp = dsTmp.Tables[1].Copy().DefaultView;
                dvTmp.RowFilter = dsTmp.Tables[1].DefaultView.RowFilter;
                dvTmp.Sort = "ma_sp, so_lsx2, ma_bpht2, ngay_hl1";

                if (dvTmp.Count > 0)
                {
                    // The doi_tuong_gt of the first sorted row decides, for every row, whether
                    // so_lsx2 must be filled (listed in StartUp.list_lsx) and whether ma_bpht2
                    // must be filled (listed in StartUp.list_bpht).
                    string doi_tuong_gt = dvTmp[0]["doi_tuong_gt"].ToString().Trim();
                    string so_lsx2, ma_bpht2;
                    so_lsx2 = dvTmp[0]["so_lsx2"].ToString().Trim();
                    ma_bpht2 = dvTmp[0]["ma_bpht2"].ToString().Trim();
                    if (so_lsx2 == "" && StartUp.list_lsx.Any(x => x == doi_tuong_gt))
                    {
                        ExMessageBox.Show(567, "Chưa vào số lsx!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdCt.ActiveCell = (GrdCt.Records[0] as DataRecord).Cells["so_lsx2"];
                        return false;
                    }
                    if (ma_bpht2 == "" && StartUp.list_bpht.Any(x => x == doi_tuong_gt))
                    {
                        ExMessageBox.Show(568, "Chưa vào mã bpht!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdCt.ActiveCell = (GrdCt.Records[0] as DataRecord).Cells["ma_bpht2"];
                        return false;
                    }
                    // Compares each row with the next. Because the view is sorted, rows equal in
                    // ma_sp, so_lsx2, ma_bpht2 and ngay_hl1 sit together and such a pair is
                    // rejected. Rows after the first also get their required target columns
                    // checked here. Example: two rows for product A with the same order and the
                    // same start are rejected; with starts one quarter apart they pass on to the
                    // overlap check.
                    for (int i = 0; i < dvTmp.Count - 1; i++)
                    {
                        var ma_sp = dvTmp[i]["ma_sp"].ToString().Trim();
                        var ma_spCount = dvTmp[i + 1]["ma_sp"].ToString().Trim();

                        var so_lsx = dvTmp[i]["so_lsx2"].ToString().Trim();
                        var so_lsxCount = dvTmp[i + 1]["so_lsx2"].ToString().Trim();

                        var bpht = dvTmp[i]["ma_bpht2"].ToString().Trim();
                        var bphtCount = dvTmp[i + 1]["ma_bpht2"].ToString().Trim();

                        var ngayHL = dvTmp[i]["ngay_hl1"].ToString().Trim();
                        var ngayHLCount = dvTmp[i + 1]["ngay_hl1"].ToString().Trim();

                        if (so_lsxCount == "" && StartUp.list_lsx.Any(x => x == doi_tuong_gt))
                        {
                            ExMessageBox.Show(567, "Chưa vào số lsx!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdCt.ActiveCell = (GrdCt.Records[i + 1] as DataRecord).Cells["so_lsx2"];
                            return false;
                        }
                        if (bphtCount == "" && StartUp.list_bpht.Any(x => x == doi_tuong_gt))
                        {
                            ExMessageBox.Show(568, "Chưa vào mã bpht!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdCt.ActiveCell = (GrdCt.Records[i + 1] as DataRecord).Cells["ma_bpht2"];
                            return false;
                        }
                        
                        if (ma_sp.Equals(ma_spCount) && ngayHL.Equals(ngayHLCount) && so_lsx.Equals(so_lsxCount) && bpht.Equals(bphtCount))
                        {
                            ExMessageBox.Show(1732, "Ngày hiệu lực không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return false;
                        }
                    }
                    decimal heso;
                    string ngay_hl1 = string.Empty;
                    string ngay_hl2 = string.Empty;
                    // Per-row rules, in order: a start date is present, the start is a period
                    // start, any end is a period end and not before the start, the start is not
                    // before Sys.Var.M_NGAY_KY1, and he_so is not zero.
                    for (int k = 0; k < dvTmp.Count; k++)
                    {
                        ngay_hl1 = dvTmp[k]["ngay_hl1"].ToString();
                        ngay_hl2 = dvTmp[k]["ngay_hl2"].ToString();
                        if (ngay_hl1 == "")
                        {
                            ExMessageBox.Show(1735, "Chưa nhập ngày bắt đầu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdCt.ActiveCell = (GrdCt.Records[k] as DataRecord).Cells["ngay_hl1"];
                            GrdCt.Focus();
                            return false;
                        }

                        // The cell's text is parsed back with the same current culture that
                        // produced it.
                        DateTime myDate1 = DateTime.Parse(ngay_hl1);
                        // NgayTC.GetStartDate gives the start of the period that contains myDate1;
                        // only the day numbers are compared, so any date whose day equals that
                        // start's day passes.
                        if (NgayTC.GetStartDate(myDate1).Day != myDate1.Day)
                        {
                            ExMessageBox.Show(20, "Hiệu lực từ ngày phải là ngày đầu kỳ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdCt.ActiveCell = (GrdCt.Records[k] as DataRecord).Cells["ngay_hl1"];
                            GrdCt.Focus();
                            return false;
                        }
                        if (ngay_hl2 != "")
                        {
                            DateTime myDate2 = DateTime.Parse(ngay_hl2);
                            // The expected end is built from the end date's own year and month
                            // with the period start day, then moved one month forward and one day
                            // back. Example: with a start day of 1 and an end in a 30-day month,
                            // day 1 plus one month minus one day is the 30th, so only the month's
                            // last day is accepted.
                            DateTime lastDayOfMonth = new DateTime(myDate2.Year, myDate2.Month, NgayTC.StartDate.Day).AddMonths(1).AddDays(-1);
                            if (lastDayOfMonth != myDate2)
                            {
                                ExMessageBox.Show(24, "Hiệu lực đến ngày phải là ngày cuối kỳ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                GrdCt.ActiveCell = (GrdCt.Records[k] as DataRecord).Cells["ngay_hl2"];
                                GrdCt.Focus();
                                return false;
                            }
                            // Equal start and end dates are allowed.
                            if (myDate1 > myDate2)
                            {
                                ExMessageBox.Show(1740, "Ngày kết thúc phải lớn hơn hoặc bằng bắt đầu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                GrdCt.ActiveCell = (GrdCt.Records[k] as DataRecord).Cells["ngay_hl2"];
                                GrdCt.Focus();
                                return false;
                            }
                        };
                        // The start date may not fall before the opening date in
                        // Sys.Var.M_NGAY_KY1; the message shows both dates.
                        var open_book = Sys.Var.M_NGAY_KY1;
                        if(myDate1 < open_book)
                        {
                            ExMessageBox.Show(2012, $"Ngày mở sổ là: [{open_book.ToShortDateString()}] - Ngày hiệu lực là: [{myDate1.ToShortDateString()}]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdCt.ActiveCell = (GrdCt.Records[k] as DataRecord).Cells["ngay_hl1"];
                            GrdCt.Focus();
                            return false;
                        }
                        // Zero means the coefficient was never entered, since NewRowCt starts
                        // every row at 0.
                        heso = Decimal.Parse(dvTmp[k]["he_so"].ToString());
                        if (heso == 0)
                        {
                            ExMessageBox.Show(1745, "Chưa vào hệ số phân bổ chi phí!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdCt.ActiveCell = (GrdCt.Records[k] as DataRecord).Cells["he_so"];
                            GrdCt.Focus();
                            return false;
                        }
                    }

                }
                else
                {
                    // A header with no detail rows fails; at least one product row is needed.
                    ExMessageBox.Show(1750, "Chưa vào mã sản phẩm phân bổ chi phí!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    GrdCt.ExecuteCommand(DataPresenterCommands.CellFirstOverall);
                    GrdCt.Focus();
                    return false;
                }

                #region check valid ngay_hl1,ngay_hl2  
                // Pairwise overlap check over rows with the same ma_sp, so_lsx2 and ma_bpht2, with
                // each pair seen from both sides. index tracks the position of row within rows so
                // that a row is never compared with itself.
                DataRow[] rows = dvTmp.ToTable().Select().ToArray();
                int index = 0;
                foreach (DataRow row in rows)
                {
                    for (int i = 0; i < rows.Count(); i++)
                    {
                        if (i != index)
                        {
                            if (rows[i]["ma_sp"].ToString().Trim().Equals(row["ma_sp"].ToString().Trim())
                                && rows[i]["so_lsx2"].ToString().Trim().Equals(row["so_lsx2"].ToString().Trim())
                                && rows[i]["ma_bpht2"].ToString().Trim().Equals(row["ma_bpht2"].ToString().Trim())
                                )
                            {
                                // When row starts on or after the other row, the other must have
                                // an end and row must start strictly after it; otherwise row must
                                // have an end strictly before the other's start. Example: A runs
                                // months 1 to 3 and B starts in month 4, and both sides pass. If A
                                // had no end, B's side fails. Equal starts always fail, because
                                // each end is already on or after its start.
                                if (DateTime.Parse(row["ngay_hl1"].ToString().Trim()) >= DateTime.Parse(rows[i]["ngay_hl1"].ToString().Trim()))
                                {
                                    if (rows[i]["ngay_hl2"].ToString().Trim() == "")
                                    {
                                        ExMessageBox.Show(9995, "Kiểm tra lại ngày kết thúc!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        GrdCt.Focus();
                                        return false;
                                    }
                                    if (DateTime.Parse(row["ngay_hl1"].ToString().Trim()) <= DateTime.Parse(rows[i]["ngay_hl2"].ToString().Trim()))
                                    {
                                        ExMessageBox.Show(9995, "Kiểm tra lại ngày kết thúc!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        GrdCt.Focus();
                                        return false;
                                    }
                                }
                                else
                                {
                                    if (row["ngay_hl2"].ToString().Trim() == "")
                                    {
                                        ExMessageBox.Show(9995, "Kiểm tra lại ngày kết thúc!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        GrdCt.Focus();
                                        return false;
                                    }
                                    if (DateTime.Parse(row["ngay_hl2"].ToString().Trim()) >= DateTime.Parse(rows[i]["ngay_hl1"].ToString().Trim()))
                                    {
                                        ExMessageBox.Show(9995, "Kiểm tra lại ngày kết thúc!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        GrdCt.Focus();
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                    index++;
                }
                #endregion
                return true;
            }
        }

        #endregion
        /// <summary>
        /// Closes directly, though Form_Closing may still hold the close back.
        /// </summary>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// After a cell edit ends, copies display columns into the same record from the lookup row
        /// of the edited column's autocomplete box. A null editor value leaves the record
        /// unchanged.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            if (GrdCt.ActiveCell != null)
            {
                switch (e.Cell.Field.Name)
                {
                    case "ma_sp":
                        {
                            if (e.Editor.Value == null) return;
                            AutoCompleteTextBox txtAc = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (txtAc.RowResult != null)
                            {
                               e.Cell.Record.Cells["ten_sp"].Value = txtAc.RowResult["ten_vt"];
                               e.Cell.Record.Cells["ten_sp2"].Value = txtAc.RowResult["ten_vt2"];
                               e.Cell.Record.Cells["dvt"].Value = txtAc.RowResult["dvt"];
                               e.Cell.Record.Cells["doi_tuong_gt"].Value = txtAc.RowResult["doi_tuong_gt"];
                               e.Cell.Record.Cells["ten_dt_gt"].Value = txtAc.RowResult["ten_dt_gt"];
                               e.Cell.Record.Cells["ten_dt_gt2"].Value = txtAc.RowResult["ten_dt_gt2"];
                                // The chosen product's doi_tuong_gt decides which target columns
                                // are reset. "1" clears both the order and department columns, "2"
                                // clears only the department, "3" clears only the order, and "4"
                                // or any other value keeps both.
                                var doi_tuong_gt = txtAc.RowResult["doi_tuong_gt"].ToString();
                                switch (doi_tuong_gt)
                               {
                                   case "1":
                                       e.Cell.Record.Cells["so_lsx2"].Value = "";
                                       e.Cell.Record.Cells["ngay_lkh"].Value = DBNull.Value;
                                       e.Cell.Record.Cells["ma_bpht2"].Value = "";
                                       e.Cell.Record.Cells["ten_bpht"].Value = "";
                                       e.Cell.Record.Cells["ten_bpht2"].Value = "";
                                       break;
                                   case "2":
                                       e.Cell.Record.Cells["ma_bpht2"].Value = "";
                                       e.Cell.Record.Cells["ten_bpht"].Value = "";
                                       e.Cell.Record.Cells["ten_bpht2"].Value = "";
                                       break;
                                   case "3":
                                       e.Cell.Record.Cells["so_lsx2"].Value = "";
                                       e.Cell.Record.Cells["ngay_lkh"].Value = DBNull.Value;
                                       break;
                                    case "4":
                                        break;
                                   default:
                                       break;
                               }
                                    

                            }
                            break;
                        }
                    case "so_lsx2":
                        {
                            if (e.Editor.Value == null) return;
                            AutoCompleteTextBox txtAc = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            // A so_lsx2 with no lookup match has its ngay_lkh set to DBNull rather
                            // than keeping an earlier value.
                            if (txtAc.RowResult != null)
                            {
                                e.Cell.Record.Cells["ngay_lkh"].Value = txtAc.RowResult["ngay_lkh"];
                            }
                            else e.Cell.Record.Cells["ngay_lkh"].Value = DBNull.Value;
                            break;
                        }
                    case "ma_bpht2":
                        {
                            if (e.Editor.Value == null) return;
                            AutoCompleteTextBox txtAc = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            // Without a lookup match, the department names are blanked rather than
                            // kept from an earlier choice.
                            if (txtAc.RowResult != null)
                            {
                                e.Cell.Record.Cells["ten_bpht"].Value = txtAc.RowResult["ten_bpht"];
                                e.Cell.Record.Cells["ten_bpht2"].Value = txtAc.RowResult["ten_bpht2"];
                            }
                            else
                            {
                                e.Cell.Record.Cells["ten_bpht"].Value = "";
                                e.Cell.Record.Cells["ten_bpht2"].Value = "";
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Adds one blank detail row and always returns true. The F8 handler also calls it directly
        /// with null arguments.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            NewRowCt();
            return true;
        }

        /// <summary>
        /// Closes the form when Form_Closing held back a close; otherwise moves focus to the OK
        /// button.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            if (isCloseForm) Close();
            else GridOkCancel.pnlButton.btnOk.Focus();
        }

        /// <summary>
        /// F4 appends a blank row only if the active row already has a ma_sp, then activates the
        /// new last row's ma_sp cell. Since that new row is empty, repeated F4 adds no more rows.
        /// F8 deletes the active row after a confirmation that defaults to No.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F4:
                    {
                        if (Mode == ActionTask.View) return;
                        DataRecord irow = GrdCt.ActiveRecord as DataRecord;
                        if (irow != null && irow.Cells["ma_sp"].Value != null && irow.Cells["ma_sp"].Value.ToString() != "")
                        {
                            NewRowCt();
                            GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_sp"];
                        }
                        break;
                    }
                case Key.F8:
                    {
                        if (Mode == ActionTask.View) return;
                        if (GrdCt.ActiveRecord == null) return;
                        if (ExMessageBox.Show(1755, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
                        DataRecord irow = GrdCt.ActiveRecord as DataRecord;
                        if (irow == null) return;
                        // Discards the edit in progress before deleting. When the grid has a
                        // single row, a blank one is added first so the grid is never left empty.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (GrdCt.Records.Count == 1) GrdCt_AddNewRecord(null, null);
                        int index = irow.Index;
                        DataRowView currentRow = irow.DataItem as DataRowView;
                        currentRow.Delete();
                        // Reselection is deferred until the grid has updated its records, and the
                        // old index is clamped to the last record. Example: with 3 rows, deleting
                        // index 2 leaves 2 records, so index 1 is selected.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (index >= GrdCt.Records.Count) index = GrdCt.Records.Count - 1;
                            GrdCt.ActiveRecord = GrdCt.Records[index];
                        }), System.Windows.Threading.DispatcherPriority.Background);
                        break;
                    }
                default:
                    break;
            }
        }
        /// <summary>
        /// Ctrl+N does the same as F4, read from the keyboard state on key down.
        /// </summary>
        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (Mode == ActionTask.View) return;
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                DataRecord irow = GrdCt.ActiveRecord as DataRecord;
                if (irow != null && irow.Cells["ma_sp"].Value != null && irow.Cells["ma_sp"].Value.ToString() != "")
                {
                    NewRowCt();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = (GrdCt.Records[GrdCt.Records.Count - 1] as DataRecord).Cells["ma_sp"];
                }
            }
        }

        /// <summary>
        /// Shows the cost element's name in the language given by StartupBase.M_LAN. From its
        /// loai_cp, decides which of the order and department boxes are editable, blanks the locked
        /// ones in edit mode and sets the department lookup filter. A box also stays locked when
        /// StartUp supplied a filter value for it.
        /// </summary>
        private void txtMa_ytcp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_ytcp.RowResult != null)
            {
                if (StartupBase.M_LAN == "V") lblTen_ytcp.Text = txtMa_ytcp.RowResult["ten_ytcp"].ToString();
                else lblTen_ytcp.Text = txtMa_ytcp.RowResult["ten_ytcp2"].ToString();

                // loai_cp goes both to the visible box and to the LoaiCP resource, which later
                // drives the grid's department filter.
                txtloai_cp.Text = LoaiCP.Text = txtMa_ytcp.RowResult["loai_cp"].ToString();
                switch (txtloai_cp.Text.Trim())
                {
                    // Cases "2" and "4" differ only in the status2 filter: '1' for loai_cp 2 and
                    // '2' for loai_cp 4.
                    case "2":
                        if (FormInEditMode.IsEditMode) txtSo_lsx.Text = "";
                        txtSo_lsx.IsReadOnly = true;
                        txtma_bpht.IsReadOnly = !FormInEditMode.IsEditMode || StartUp.sma_bpht.Trim() != "";

                        // e is non-null only for a real focus change, so focus jumps to the
                        // department box only when the user leaves the cost element box.
                        if (e != null) txtma_bpht.IsFocus = true;

                        txtSo_lsx.IsTabStop = false;
                        txtma_bpht.IsTabStop = !txtma_bpht.IsReadOnly;
                        txtma_bpht.Filter = "status = '1' AND status2 = '1'";
                        txtSo_lsx.SearchInit();
                        txtSo_lsx_PreviewLostFocus(txtSo_lsx, null);
                        break;
                    case "3":

                        if (e != null) txtSo_lsx.IsFocus = true;

                        txtSo_lsx.IsReadOnly = !FormInEditMode.IsEditMode || StartUp.sSo_lsx.Trim() != "";
                        txtma_bpht.IsReadOnly = true;
                        if (FormInEditMode.IsEditMode) { txtma_bpht.Text = ""; }
                        txtSo_lsx.IsTabStop = !txtSo_lsx.IsReadOnly;
                        txtma_bpht.IsTabStop = false;
                        txtma_bpht.SearchInit();
                        txtbpht_PreviewLostFocus(txtma_bpht, null);
                        break;
                    case "4":
                        if (FormInEditMode.IsEditMode) txtSo_lsx.Text = "";
                        txtSo_lsx.IsReadOnly = true;
                        txtma_bpht.IsReadOnly = !FormInEditMode.IsEditMode || StartUp.sma_bpht.Trim() != "";

                        if (e != null) txtma_bpht.IsFocus = true;

                        txtSo_lsx.IsTabStop = false;
                        txtma_bpht.IsTabStop = !txtma_bpht.IsReadOnly;
                        txtma_bpht.Filter = "status = '1' AND status2 = '2'";
                        txtSo_lsx.SearchInit();
                        txtSo_lsx_PreviewLostFocus(txtSo_lsx, null);
                        break;
                    case "5":
                        if (FormInEditMode.IsEditMode) { txtSo_lsx.Text = ""; txtma_bpht.Text = ""; }
                        txtSo_lsx.IsReadOnly = true;
                        txtma_bpht.IsReadOnly = true;
                        txtSo_lsx.IsTabStop = false;
                        txtma_bpht.IsTabStop = false;
                        txtSo_lsx.SearchInit();
                        txtSo_lsx_PreviewLostFocus(txtSo_lsx, null);
                        txtma_bpht.SearchInit();
                        txtbpht_PreviewLostFocus(txtma_bpht, null);
                        break;
                    // Any other loai_cp, including 6, leaves both boxes open unless StartUp locked
                    // them, and allows either status2.
                    default:
                        txtSo_lsx.IsReadOnly = !FormInEditMode.IsEditMode || StartUp.sSo_lsx.Trim() != "";
                        txtma_bpht.IsReadOnly = !FormInEditMode.IsEditMode || StartUp.sma_bpht.Trim() != "";
                        txtSo_lsx.IsTabStop = !txtSo_lsx.IsReadOnly;
                        txtma_bpht.IsTabStop = !txtma_bpht.IsReadOnly;
                        txtma_bpht.Filter = "status = '1' AND (status2 = '1' OR status2 = '2')";
                        break;
                }

            }
            else lblTen_ytcp.Text = "";
            // When called from code, focus is set later at Background priority: to the first
            // unlocked box in alist, or to the grid when all three are locked.
            if (e == null) Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                foreach (var item in alist)
                {
                    if (!item.IsReadOnly)
                    {
                        item.IsFocus = true;
                        return;
                    }
                }
                GrdCt.Focus();
            }));
        }

        #region Void...
        /// <summary>
        /// Builds a detail row stamped with sTag so that it passes the view filter, with empty
        /// dates and a coefficient of 0. Any exception is passed to ErrorLog.CatchMessage.
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                DataRow newrow = dsTmp.Tables[1].NewRow();
                newrow["tag"] = sTag;
                newrow["ngay_hl1"] = DBNull.Value;
                newrow["ngay_hl2"] = DBNull.Value;
                newrow["he_so"] = 0;
                dsTmp.Tables[1].Rows.Add(newrow);
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }
        #endregion
        /// <summary>
        /// Holds back the close while the active cell is the first cell of its record and is empty.
        /// Focus moves to Cancel and isCloseForm is set, so GrdCt_RecordDelete closes the form if a
        /// record-deleted event follows.
        /// </summary>
        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (GrdCt.ActiveCell != null &&
                GrdCt.ActiveCell.Record.Cells[0].IsActive &&
                (GrdCt.ActiveCell.Record.Cells[0].Value == DBNull.Value ||
                string.IsNullOrEmpty(GrdCt.ActiveCell.Record.Cells[0].Value.ToString())))
            {
                GridOkCancel.pnlButton.btnCancel.Focus();
                e.Cancel = true;
                isCloseForm = true;
            }
            else e.Cancel = false;
        }

        /// <summary>
        /// Shows the production order's ngay_lkh as dd-MM-yyyy. The label stays blank when the box
        /// is empty, has no lookup match, or the date is DBNull.
        /// </summary>
        private void txtSo_lsx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtSo_lsx.Text.Trim()) && txtSo_lsx.RowResult != null)
            {
                if (txtSo_lsx.RowResult["ngay_lkh"] == DBNull.Value) lblTen_lsx.Text = "";
                else lblTen_lsx.Text = ((DateTime)txtSo_lsx.RowResult["ngay_lkh"]).Date.ToString("dd-MM-yyyy");
            }
            else lblTen_lsx.Text = "";
        }

        /// <summary>
        /// SearchInit runs before RowResult is read. The department name is then shown in the
        /// language given by StartupBase.M_LAN, or blank when there is no match.
        /// </summary>
        private void txtbpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtma_bpht.SearchInit();
            lblten_bpht.Text = txtma_bpht.RowResult == null ? "" : StartupBase.M_LAN == "V" ? txtma_bpht.RowResult["ten_bpht"].ToString() : txtma_bpht.RowResult["ten_bpht2"].ToString();
        }

        /// <summary>
        /// When a grid department lookup gains focus, filters it by LoaiCP: "2" and "4" both allow
        /// only status2 '1', and any other value allows '1' or '2'.
        /// </summary>
        private void grdct_bpht_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox txtAc = sender as AutoCompleteTextBox;
            var pba = LoaiCP.Text.Trim();
            switch (pba)
            {
                case "2":
                    txtAc.Filter = "status = 1 AND status2 = '1'";
                    break;
                case "4":
                    txtAc.Filter = "status = 1 AND status2 = '1'";
                    break;
                default:
                    txtAc.Filter = "status = 1 AND (status2 = '1' OR status2 = '2')";
                    break;
            }
        }
    }
}
