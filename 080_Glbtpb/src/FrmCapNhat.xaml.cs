/*
 * Implements a WPF dialog that adds, edits or views one allocation entry: a header row saved to
 * dmpbph and a grid of detail rows saved to dmpbct. On load it builds a date-based filter for the
 * voucher book lookup and, when adding, picks the book itself if only one qualifies and generates
 * the next voucher number. Field handlers keep the header debit account, allocation type and
 * coefficient method in step with the detail grid, so detail account columns and coefficient lists
 * follow the header. OK runs checkValid, fills display names, writes the header, replaces every
 * detail row, then runs a follow-up stored procedure. The bound DataRowView from DataContext is
 * both the source of header values and the row the caller gets back.
 */
using JalroTra;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LorlaNor;
using SmDefine;
using SmErrorLib;
namespace Glbtpb
{
    public partial class FrmCapNhat : JalroTra.Form
    {
        /// <summary>
        /// Edit-mode flags looked up as XAML resources; the form's controls read them, and the
        /// handlers below switch them as the coefficient method and allocation type change.
        /// </summary>
        EditModeBindingObject FormInEditMode, HsEditMode, dstkEditMode, cttknoEditMode, cttkcoEditMode;
        CodeValueBindingObject Voucher_Lan0;
        CodeValueBindingObject M_IP_SL;
        public DataRowView[] Rows { get; set; }
        public string So_ct_format { get; set; }
        /// <summary>
        /// Numeric part of the voucher number, written to so_ct_num on save; set by GetNewSoct when
        /// a number is generated and by CheckSoct when the user types one.
        /// </summary>
        public double So_ct_num { get; set; }
        /// <summary>
        /// Width of the so_ct0 database column; voucher numbers are trimmed and left-padded with
        /// spaces to this width before they are shown or saved.
        /// </summary>
        public int So_ct_length { get; set; }
        /// <summary>
        /// Set to true only after a save has fully completed, so the caller can tell a stored entry
        /// from a cancel or a failed save.
        /// </summary>
        public bool IsOk = false;
        DataRowView dataitem = null;
        /// <summary>
        /// Index order matters: cbDoi_tuong_ValueChanged shows only the box whose index equals the
        /// object-type code, so code 0 shows txtma_empty, 1 shows txtma_bpht, and so on up to 6.
        /// </summary>
        AutoCompleteTextBox[] list = null;

        #region Forms event
        /// <summary>
        /// Main constructor: resolves the edit-mode resources and the voucher number width, then
        /// sets up buttons and focus from the current action.
        /// </summary>
        public FrmCapNhat()
        {
            InitializeComponent();

            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            HsEditMode = (EditModeBindingObject)FindResource("HsEditMode");
            dstkEditMode = (EditModeBindingObject)FindResource("dstkEditMode");
            cttknoEditMode = (EditModeBindingObject)FindResource("cttknoEditMode");
            cttkcoEditMode = (EditModeBindingObject)FindResource("cttkcoEditMode");
            So_ct_length = StartupBase.SysObj.GetDatabaseFieldLength("so_ct0");
            // In View mode there is nothing to save, so the dialog starts as not cancelled; in
            // every other mode it counts as cancelled until a save succeeds.
            IsCancel = StartUp.currActionTask != ActionTask.View;
            // ButtonType 1 is set only in View mode; other modes put focus on the sequence number
            // field first.
            if (StartUp.currActionTask == ActionTask.View) GridOkCancel.ButtonType = 1; else txtStt.Focus();
            list = new AutoCompleteTextBox[] { txtma_empty, txtma_bpht, txtma_vv, txtma_phi, txtma_td1, txtma_td2, txtma_td3 };
        }
        /// <summary>
        /// Alternate constructor that resolves the same edit-mode resources and voucher number
        /// width and sets the View-mode buttons; its four arguments are not read in its body.
        /// </summary>
        public FrmCapNhat(string tag, string so_lsx, string mabpht, string masp)
        {
            InitializeComponent();
            So_ct_length = StartupBase.SysObj.GetDatabaseFieldLength("so_ct0");
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            HsEditMode = (EditModeBindingObject)FindResource("HsEditMode");
            dstkEditMode = (EditModeBindingObject)FindResource("dstkEditMode");
            cttknoEditMode = (EditModeBindingObject)FindResource("cttknoEditMode");
            cttkcoEditMode = (EditModeBindingObject)FindResource("cttkcoEditMode");
            if (StartUp.currActionTask == ActionTask.View)
            {
                GridOkCancel.ButtonType = 1;
            }
        }
        /// <summary>
        /// Runs the book filter built by SetFilterQs against v_dmqs and, only when exactly one book
        /// matches, fills the book code and a freshly generated voucher number; zero or several
        /// matches leave both fields unchanged.
        /// </summary>
        public void Auto_MaQs()
        {
            var sql = "select * from v_dmqs where ";
            // The filter text must already exist, so SetFilterQs has to run before this call.
            sql += txtMa_qs.Filter;
            var cmd = new System.Data.SqlClient.SqlCommand(sql);
            var ds = Sql.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count == 1)
            {
                txtMa_qs.Text = ds.Tables[0].Rows[0]["ma_qs"].ToString();
                txtso_ct.Text = GetNewSoct(txtMa_qs.Text);
            }
        }
        /// <summary>
        /// Builds a voucher number from the format in column 0 and the next number in column 1 of
        /// SysFunc.GetNewSoct; unlike the public overload it neither pads the result nor updates
        /// So_ct_format and So_ct_num, and any exception is logged and yields an empty string.
        /// </summary>
        private string GetNewSoct(SysLib.SysObject SysObj, string ma_qs)
        {
            try
            {
                DataTable dt = SysFunc.GetNewSoct(ma_qs);
                if (dt.Rows.Count > 0)
                {
                    var dr = dt.Rows[0];
                    if (dr[1] != null && dr[1] != DBNull.Value)
                    {
                        string so_ct_num = dr[1].ToString();
                        return string.Format(dr[0].ToString(), Convert.ToDouble(so_ct_num));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return "";
        }
        /// <summary>
        /// Finishes setup once the visual tree exists: language and number format options, padded
        /// voucher number, the book lookup and its filter, initial focus, and the automatic book
        /// choice for Add.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            // True when the interface language option is "V"; the bound flag chooses which
            // language's texts the form shows.
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");
            M_IP_SL = (CodeValueBindingObject)FindResource("M_IP_SL");
            M_IP_SL.Text = StartupBase.SysObj.GetOption("M_IP_SL").ToString();
            string format = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() ?? "";
            txtTien.Format = format;
            // Pads an existing voucher number to the column width so edits start from the stored
            // layout.
            txtso_ct.Text = txtso_ct.Text.Trim().PadLeft(So_ct_length);

            // Keeps the bound header row; ConfirmGridView_OnOk reads the same row again from
            // DataContext.
            dataitem = DataContext as DataRowView;

            //B1. Refresh du lieu AutoComplete
            txtMa_qs.SearchInit();

            // With a null event argument the handler returns at once, so this call does not
            // generate a number.
            txtMa_qs_PreviewLostFocus(txtMa_qs, null);
            SetFilterQs();
            // Deferred to Background priority so focus is set after the window has finished
            // loading; a focus call made now could be undone by layout.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (StartUp.currActionTask == ActionTask.View) GridOkCancel.pnlButton.btnOk.Focus(); else txtStt.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);

            // Add chooses the book itself when the date filter leaves exactly one.
            if(StartUp.currActionTask == ActionTask.Add) Auto_MaQs();
        }
        /// <summary>
        /// Restricts the book lookup to active books whose ma_cts contains PK4, whose valid period
        /// covers the voucher date, and which are either open to all users or assigned to the
        /// current user.
        /// </summary>
        private void SetFilterQs()
        {
            DateTime ngay_ct = txtNgay_ct.dValue;
            // Dates are written as yyyyMMdd text so the comparison does not depend on the server's
            // date format; for 5 March the bounds become '…0305'.
            txtMa_qs.Filter = "ma_cts like '%PK4%' and status=1 \r\n" +
                                        @"AND ngay_qs1 <= '" + ngay_ct.ToString("yyyyMMdd") + "'\r\n" +
                                        @"AND (ngay_qs2 IS NULL OR ngay_qs2 >= '" + ngay_ct.ToString("yyyyMMdd") + "')\r\n" +
                                        @"AND ((NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs) " +
                                        @"OR EXISTS (SELECT ma_qs FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs " +
                                        @"AND [user_id] = " + Sys.User.M_User_Id.ToString() + ")))";
        }
        /// <summary>
        /// Switches the form-wide edit flag that the bound controls read.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        #endregion Forms event
        #region Controls Even
        /// <summary>
        /// Saves the entry: validates, fills names, writes the header with an update or insert,
        /// rewrites all detail rows, runs the follow-up procedure and closes; any exception is
        /// logged and the dialog stays open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // View mode only closes, marking the dialog as not cancelled without touching the
                // database.
                if (StartUp.currActionTask == ActionTask.View)
                {
                    IsCancel = false;
                    Close();
                    return;
                }

                // Kiểm tra kết quả nhập hợp lệ.
                DataRowView r = DataContext as DataRowView;
                if (checkValid())
                {
                    // Cập nhật các trường tên
                    UpdateName(r);
                    // An empty amount becomes 0 so the tien_pb parameter never receives null.
                    if (txtTien.Value == null || txtTien.Value == DBNull.Value) txtTien.Value = 0;
                    var so_ct = txtso_ct.Text;
                    // Re-pads the voucher number so the saved value has the same width as
                    // generated numbers.
                    so_ct = so_ct.Trim().PadLeft(So_ct_length, ' ');
                    txtso_ct.Text = so_ct;
                    // Update database.
                    if (!StartUp.isNew)
                    {
                        // The local row gets its audit stamp for display; the UPDATE below sets
                        // the stored date and time on the server with GETDATE().
                        r["date"] = System.DateTime.Now;
                        r["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                        r["user_id"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
                        r["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];

                        // Existing details are deleted first because the loop after this branch
                        // inserts every grid row again; without this delete, each save would
                        // duplicate the detail rows.
                        var sQL = new System.Data.SqlClient.SqlCommand();
                        sQL.CommandText = @"Delete dmpbct Where stt_rec = @stt_rec";
                        sQL.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char).Value = r["stt_rec"];
                        Sql.ExcuteNonQuery(sQL);


                        sQL = new System.Data.SqlClient.SqlCommand();
                        // CONVERT style 114 gives hh:mi:ss:mmm and VARCHAR(8) cuts it to hh:mi:ss,
                        // the same layout as the "HH:mm:ss" value written to the local row.
                        sQL.CommandText = @"UPDATE dmpbph SET stt = @stt, ma_qs = @ma_qs, so_ct = @so_ct, so_ct_num = @so_ct_num, ten_bt = @ten_bt, tk_no = @tk_no, doi_tuong = @doi_tuong, ma_dt = @ma_dt, cach_pb = @cach_pb, tien_pb = @tien_pb, cach_hs = @cach_hs, ds_tk_no = @ds_tk_no, ds_tk_co = @ds_tk_co, trang_thai= @trang_thai, loai_pb= @Loai_pb, date = GETDATE(), time = CONVERT(VARCHAR(8), GETDATE(), 114), user_id = @User_id Where stt_rec = @stt_rec";
                        sQL.Parameters.Add("@stt_rec", System.Data.SqlDbType.VarChar).Value = r["stt_rec"];
                        sQL.Parameters.Add("@Stt", System.Data.SqlDbType.Int).Value = txtStt.Value;
                        sQL.Parameters.Add("@Ma_qs", System.Data.SqlDbType.VarChar).Value = txtMa_qs.Text.Trim().ToString();
                        sQL.Parameters.Add("@So_ct", System.Data.SqlDbType.VarChar).Value = txtso_ct.Text;
                        // So_ct_num comes from the last GetNewSoct or CheckSoct call, not from
                        // parsing txtso_ct at this point.
                        sQL.Parameters.Add("@so_ct_num", System.Data.SqlDbType.Int).Value = So_ct_num;
                        sQL.Parameters.Add("@Ten_bt", System.Data.SqlDbType.NVarChar).Value = txtTen_bt.Text.Trim().ToString();
                        sQL.Parameters.Add("@Tk_no", System.Data.SqlDbType.VarChar).Value = txttk_no.Text.Trim().ToString();
                        sQL.Parameters.Add("@Doi_tuong", System.Data.SqlDbType.VarChar).Value = cbDoi_tuong.Value;
                        sQL.Parameters.Add("@Ma_dt", System.Data.SqlDbType.VarChar).Value = r["ma_dt"];
                        sQL.Parameters.Add("@Cach_pb", System.Data.SqlDbType.VarChar).Value = txtcach_pb.Text.Trim().ToString();
                        sQL.Parameters.Add("@Tien_pb", System.Data.SqlDbType.Decimal).Value = txtTien.Value;
                        sQL.Parameters.Add("@Cach_hs", System.Data.SqlDbType.VarChar).Value = txtcach_hs.Text.Trim().ToString();
                        sQL.Parameters.Add("@ds_tk_no", System.Data.SqlDbType.VarChar).Value = txtDs_tk_no.Text.Trim().ToString();
                        sQL.Parameters.Add("@ds_tk_co", System.Data.SqlDbType.VarChar).Value = txtDs_tk_co.Text.Trim().ToString();
                        sQL.Parameters.Add("@trang_thai", System.Data.SqlDbType.VarChar).Value = txtTrang_thai.Value;
                        sQL.Parameters.Add("@Loai_pb", System.Data.SqlDbType.VarChar).Value = cbLoai_pb.Value;
                        sQL.Parameters.Add("@user_id", System.Data.SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];

                        Sql.ExcuteNonQuery(sQL);

                    }
                    else
                    {
                        // A new entry gets its record key here; the detail loop copies this key
                        // into every detail row.
                        r["stt_rec"] = StartUp.GetStt_rec();
                        r["date"] = System.DateTime.Now;
                        r["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                        r["user_id"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
                        r["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];

                        // Creation fields are stamped as well as modification fields, so a new row
                        // shows the same user and time in both.
                        r["date0"] = System.DateTime.Now;
                        r["time0"] = System.DateTime.Now.ToString("HH:mm:ss");
                        r["user_id0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
                        r["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];

                        var sQL = new System.Data.SqlClient.SqlCommand();
                        // The insert sets both the creation columns (date0, time0, user_id0) and
                        // the date2, time2, user_id2 columns to the current server time and user.
                        sQL.CommandText = @"insert into dmpbph(nam, ky, stt_rec, stt,  ma_dvcs, ma_qs, ngay_ct,so_ct, so_ct_num, ten_bt, tk_no, doi_tuong,ma_dt,cach_pb,tien_pb,cach_hs,ds_tk_no,ds_tk_co,trang_thai,loai_pb,date0, time0, user_id0, date2, time2, user_id2) " +
                                          " values(@Nam, @Ky, @stt_rec, @stt, @ma_dvcs, @ma_qs, @ngay_ct, @so_ct, @so_ct_num, @ten_bt, @tk_no, @doi_tuong,@ma_dt,@cach_pb,@tien_pb,@cach_hs,@ds_tk_no,@ds_tk_co,@trang_thai, @Loai_pb, GETDATE(), CONVERT(VARCHAR(8), GETDATE(), 114), @user_id, GETDATE(), CONVERT(VARCHAR(8), GETDATE(), 114), @user_id)";

                        sQL.Parameters.Add("@Nam", System.Data.SqlDbType.Int).Value = StartUp.Nam;
                        sQL.Parameters.Add("@Ky", System.Data.SqlDbType.Int).Value = StartUp.Ky;
                        sQL.Parameters.Add("@stt_rec", System.Data.SqlDbType.VarChar).Value = r["stt_rec"];
                        sQL.Parameters.Add("@Stt", System.Data.SqlDbType.Int).Value = txtStt.Value;
                        sQL.Parameters.Add("@Ngay_ct", System.Data.SqlDbType.SmallDateTime).Value = txtNgay_ct.Value;
                        sQL.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.VarChar).Value = r["ma_dvcs"];
                        sQL.Parameters.Add("@Ma_qs", System.Data.SqlDbType.VarChar).Value = txtMa_qs.Text.Trim().ToString();
                        sQL.Parameters.Add("@So_ct", System.Data.SqlDbType.VarChar).Value = txtso_ct.Text;
                        sQL.Parameters.Add("@so_ct_num", System.Data.SqlDbType.Int).Value = So_ct_num;
                        sQL.Parameters.Add("@Ten_bt", System.Data.SqlDbType.NVarChar).Value = txtTen_bt.Text.Trim().ToString();
                        sQL.Parameters.Add("@Tk_no", System.Data.SqlDbType.VarChar).Value = txttk_no.Text.Trim().ToString();
                        sQL.Parameters.Add("@Doi_tuong", System.Data.SqlDbType.VarChar).Value = cbDoi_tuong.Value;
                        sQL.Parameters.Add("@Ma_dt", System.Data.SqlDbType.VarChar).Value = r["ma_dt"];
                        sQL.Parameters.Add("@Cach_pb", System.Data.SqlDbType.VarChar).Value = txtcach_pb.Text.Trim().ToString();
                        sQL.Parameters.Add("@Tien_pb", System.Data.SqlDbType.Float).Value = txtTien.Value;
                        sQL.Parameters.Add("@Cach_hs", System.Data.SqlDbType.VarChar).Value = txtcach_hs.Text.Trim().ToString();
                        sQL.Parameters.Add("@ds_tk_no", System.Data.SqlDbType.VarChar).Value = txtDs_tk_no.Text.Trim().ToString();
                        sQL.Parameters.Add("@ds_tk_co", System.Data.SqlDbType.VarChar).Value = txtDs_tk_co.Text.Trim().ToString();
                        sQL.Parameters.Add("@trang_thai", System.Data.SqlDbType.VarChar).Value = txtTrang_thai.Value;
                        sQL.Parameters.Add("@Loai_pb", System.Data.SqlDbType.VarChar).Value = cbLoai_pb.Value;
                        sQL.Parameters.Add("@user_id", System.Data.SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];

                        Sql.ExcuteNonQuery(sQL);
                    }
                    // Format used for each detail line number: with a format of "{0:000}" the
                    // first row gets "001", the second "002".
                    string M_FORMAT_stt_rec0 = StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString();
                    // Clears the row's tag before returning it to the caller.
                    r["tag"] = 0;
                    //B4. Thuc hien them moi hoac cap nhat
                    var v = GrdCt.DataSource as DataView;
                    for (int i = 0; i < v.Count; i++)
                    {
                        DataRowView drv = v[i];
                        drv["stt_rec"] = r["stt_rec"];
                        // Line numbers are reassigned from 1 on each save, so after a deletion the
                        // remaining rows are renumbered without gaps.
                        drv["stt_rec0"] = string.Format(M_FORMAT_stt_rec0, i + 1);

                        var sQL = new System.Data.SqlClient.SqlCommand();
                        sQL.CommandText = @"insert into dmpbct(stt_rec, stt_rec0,stt, tk_no, tk_co, he_so, ma_bpht, ma_vv, ma_phi, ma_sp, ma_hd, ma_hdm, ma_td, ma_td2, ma_td3,ds_tk_hs_no,ds_tk_hs_co) " +
                                               "values (@stt_rec, @stt_rec0, @stt, @tk_no, @tk_co, @he_so, @ma_bpht, @ma_vv, @Ma_phi, @ma_sp, @ma_hd, @ma_hdm, @ma_td, @ma_td2, @ma_td3, @Ds_tk_hs_no, @Ds_tk_hs_co)";

                        sQL.Parameters.Add("@stt_rec", System.Data.SqlDbType.VarChar).Value = drv["stt_rec"];
                        sQL.Parameters.Add("@stt_rec0", System.Data.SqlDbType.VarChar).Value = drv["stt_rec0"];
                        sQL.Parameters.Add("@stt", System.Data.SqlDbType.Int).Value = drv["stt"];
                        sQL.Parameters.Add("@tk_no", System.Data.SqlDbType.VarChar).Value = drv["tk_no"];
                        sQL.Parameters.Add("@tk_co", System.Data.SqlDbType.VarChar).Value = drv["tk_co"];
                        sQL.Parameters.Add("@he_so", System.Data.SqlDbType.Decimal).Value = drv["he_so"];
                        sQL.Parameters.Add("@ma_bpht", System.Data.SqlDbType.VarChar).Value = drv["ma_bpht"];
                        sQL.Parameters.Add("@ma_vv", System.Data.SqlDbType.VarChar).Value = drv["ma_vv"];
                        sQL.Parameters.Add("@ma_phi", System.Data.SqlDbType.VarChar).Value = drv["ma_phi"];
                        sQL.Parameters.Add("@ma_sp", System.Data.SqlDbType.VarChar).Value = drv["ma_sp"];
                        sQL.Parameters.Add("@ma_hd", System.Data.SqlDbType.VarChar).Value = drv["ma_hd"];
                        sQL.Parameters.Add("@ma_hdm", System.Data.SqlDbType.VarChar).Value = drv["ma_hdm"];
                        sQL.Parameters.Add("@ma_td", System.Data.SqlDbType.VarChar).Value = drv["ma_td"];
                        sQL.Parameters.Add("@ma_td2", System.Data.SqlDbType.VarChar).Value = drv["ma_td2"];
                        sQL.Parameters.Add("@ma_td3", System.Data.SqlDbType.VarChar).Value = drv["ma_td3"];
                        sQL.Parameters.Add("@Ds_tk_hs_no", System.Data.SqlDbType.VarChar).Value = drv["ds_tk_hs_no"];
                        sQL.Parameters.Add("@Ds_tk_hs_co", System.Data.SqlDbType.VarChar).Value = drv["ds_tk_hs_co"];

                        Sql.ExcuteNonQuery(sQL);
                    }
                    // Runs only after all detail rows exist, because the procedure receives just
                    // the record key and works from the stored rows.
                    Update_cthhd(r["stt_rec"].ToString());
                    IsCancel = false;
                    // Snapshots the row's values before Close and writes them back afterwards, so
                    // the row returned to the caller keeps the saved values even if closing
                    // changes them.
                    object[] o = r.Row.ItemArray;
                    Close();
                    r.Row.ItemArray = o;
                    IsOk = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Calls the stored procedure whose name is at index 4 of StartUp.Procedures, passing only
        /// the record key.
        /// </summary>
        private static void Update_cthhd(string stt_rec)
        {
            var cmd = new System.Data.SqlClient.SqlCommand(StartUp.Procedures[4]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.VarChar).Value = stt_rec;
            Sql.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// Checks the form in a fixed order and stops at the first failure, showing its message and
        /// moving focus to the field involved; returns true only when every check passes.
        /// </summary>
        public bool checkValid()
        {
            // A lookup box that still has focus has not run its lost-focus check, so it is run
            // here first; if that check fails, validation stops without another message.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete ac = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (ac.ParentControl != null)
                {
                    if (ac.ParentControl.CheckLostFocus()==false)
                    {
                        return false;
                    }
                }
            }
            if (txtStt.Text.Trim() == "")
            {
                ExMessageBox.Show(600, "Chưa vào stt!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtStt.Focus();
                return false;
            }
            if (txtMa_qs.Text.Trim() == "")
            {
                ExMessageBox.Show(601, "Chưa vào quyển chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_qs.IsFocus = true;
                return false;
            }
            // A non-empty book code must also match a row of the lookup; typed text alone is not
            // enough.
            if (!txtMa_qs.CheckLostFocus())
            {
                ExMessageBox.Show(6001, "Quyển c.từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_qs.IsFocus = true;
                return false;
            }
            if (txtso_ct.Text.Trim() == "")
            {
                ExMessageBox.Show(603, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct.Focus();
                return false;
            }
            // Result 1 means a duplicate in a book that allows it after confirmation: answering No
            // stops the save, answering Yes goes on.
            if (CheckSoct_Trung(txtso_ct.Text) == 1)
            {
                if (ExMessageBox.Show(699, "Số chứng từ đã tồn tại. Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    txtso_ct.Focus();
                    return false;
                }
            }
            // Result 2 means a duplicate in a book that forbids it, so the save is refused. This
            // is a second call, so the book lookup and the check procedure run again.
            if (CheckSoct_Trung(txtso_ct.Text) == 2)
            {
                ExMessageBox.Show(694, "Số chứng từ đã tồn tại.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct.Focus();
                return false;
            }
            if (txtTen_bt.Text.Trim() == "")
            {
                ExMessageBox.Show(606, "Chưa vào tên bút toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTen_bt.Focus();
                return false;
            }
            // An empty or non-matching header account fails with the same message.
            if (txttk_no.Text.Trim() == "" || !txttk_no.CheckLostFocus())
            {
                ExMessageBox.Show(608, "Chưa vào tài khoản tập hợp phân bổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txttk_no.IsFocus = true;
                return false;
            }
            // Method "2" needs an amount entered by the user, so a zero amount is refused; method
            // "1" locks the amount at zero in txtcach_pb_ValueChanged.
            if (txtcach_pb.Text.Trim() == "2")
            {
                if (txtTien.nValue == 0)
                {
                    ExMessageBox.Show(609, "Chưa vào tiền phân bổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtTien.Focus();
                    return false;
                }
            }

            // Coefficient method "2" needs account lists either on the header or on the detail
            // rows, not on both.
            if (txtcach_hs.Text.Trim() == "2")
            {
                var v = GrdCt.DataSource as DataView;

                // chưa nhap tk_nợ và tk_co
                if (txtDs_tk_no.Text.Trim() == "" && txtDs_tk_co.Text.Trim() == "")
                {
                    // With no header lists, each detail row must carry at least one of its own
                    // lists; a single row with both empty fails.
                    if (v.Cast<DataRowView>().Any(x => x["ds_tk_hs_no"].ToString().Trim() == "" && x["ds_tk_hs_co"].ToString().Trim() == ""))
                    {
                        ExMessageBox.Show(619, "Chưa vào danh sách tài khoản nợ, có!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtDs_tk_no.Focus();
                        return false;
                    }
                }
                else
                {
                    // With any header list filled in, one detail row with its own list is enough
                    // to fail.
                    if (v.Cast<DataRowView>().Any(x => x["ds_tk_hs_no"].ToString().Trim() != "" || x["ds_tk_hs_co"].ToString().Trim() != ""))
                    {
                        ExMessageBox.Show(701, "Kiểm tra lại ds tk nợ, tk có!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtDs_tk_no.Focus();
                        return false;
                    }
                }
            }
            if (GrdCt.Records.Count == 0)
            {
                ExMessageBox.Show(620, "Chưa vào chi tiết!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            // Every detail row needs a debit account; the first empty one becomes the active cell
            // so the user lands on it.
            for (var i = 0; i < GrdCt.Records.Count; i++)
            {
                Infragistics.Windows.DataPresenter.DataRecord r = GrdCt.Records[i] as Infragistics.Windows.DataPresenter.DataRecord;
                if (r == null) continue;
                if (r.Cells["tk_no"].Value.ToString().Trim() == "")
                {
                    ExMessageBox.Show(630, "Chưa vào tài khoản nợ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    GrdCt.ActiveCell = (GrdCt.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tk_no"];
                    GrdCt.Focus();
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns 1 when the voucher number already exists and the book's chkso_ct is "1", 2 when
        /// it exists and chkso_ct is "2", and 0 otherwise, including when no book row is found.
        /// </summary>
        private int CheckSoct_Trung(string so_ct)
        {
            //Tim quyen chung tu
            txtMa_qs.SearchInit();

            // Without a matching book row there is no check setting, so no duplicate is reported.
            if (txtMa_qs.RowResult == null) return 0;
            string chkSo_ct = txtMa_qs.RowResult["chkso_ct"].ToString();
            string sql = "EXEC Glbtpb_Checkqs @Ma_qs, @So_ct, @Stt_rec";
            var cmd = new System.Data.SqlClient.SqlCommand(sql);
            cmd.Parameters.Add("@Ma_qs", System.Data.SqlDbType.VarChar).Value = txtMa_qs.Text.Trim();
            cmd.Parameters.Add("@So_ct", System.Data.SqlDbType.VarChar).Value = so_ct;
            cmd.Parameters.Add("@Stt_rec", System.Data.SqlDbType.VarChar).Value = StartUp.stt_rec;
            // Only the text "1" from Glbtpb_Checkqs counts as an existing number; the current
            // record key is passed along with the book and number.
            string ok = Sql.ExcuteScalar(cmd).ToString().Trim();

            if (chkSo_ct.Equals("1") && ok == "1") return 1;
            else if (chkSo_ct.Equals("2") && ok == "1") return 2;
            return 0;
        }
        /// <summary>
        /// Closes without saving; IsCancel keeps the value set in the constructor, so in Add and
        /// Edit modes the dialog reports a cancel.
        /// </summary>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #region Detail grid events
        /// <summary>
        /// Grid new-record hook: appends a detail row through NewRowCt and always returns true.
        /// </summary>
        bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            NewRowCt();
            return true;
        }

        /// <summary>
        /// Khi xoa record thi dat focus ve nut Ok
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                GridOkCancel.pnlButton.btnOk.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// F4 appends a row and puts the cursor in its stt cell; F8 asks for confirmation and
        /// deletes the active row. Both keys are ignored in View mode.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View) return;
            switch (e.Key)
            {
                // if press F4 new row
                case Key.F4:
                    Infragistics.Windows.DataPresenter.DataRecord lastrecord = GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                    NewRowCt();
                    // NewRowCt appends to the end of the table, so the new row is taken to be the
                    // last record.
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = (GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["stt"];
                    break;
                // if press F8 delete row
                case Key.F8:
                    // With no active row there is nothing to delete, so the handler leaves before
                    // asking.
                    if (GrdCt.ActiveRecord == null) return;
                    if (ExMessageBox.Show(1530, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        break;
                    }
                    var v = GrdCt.DataSource as DataView;
                    Infragistics.Windows.DataPresenter.DataRecord deleterecord = GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                    if (deleterecord != null)
                    {
                        var col = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                        var row = deleterecord.Index;

                        // Pending edits in the row are discarded first so the grid is not still
                        // editing a row that is about to be removed.
                        GrdCt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (col < 0) return;
                        (deleterecord.DataItem as DataRowView).Delete();
                        // Keeps the cursor at the same position: deleting index 3 of 4 rows leaves
                        // 3 rows, and as 3 is past the last index 2, row 2 becomes active; once
                        // the grid is empty, focus goes to OK.
                        if (GrdCt.Records.Count > 0) GrdCt.ActiveRecord = GrdCt.Records[row > GrdCt.Records.Count - 1 ? GrdCt.Records.Count - 1 : row]; else
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                GridOkCancel.pnlButton.btnOk.Focus();

                            }), System.Windows.Threading.DispatcherPriority.Background);

                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// Ctrl+N, with either Ctrl key, adds a row the same way as F4.
        /// </summary>
        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View) return;
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                Infragistics.Windows.DataPresenter.DataRecord lastrecord = GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                GrdCt.ActiveCell = (GrdCt.Records[GrdCt.Records.Count - 1] as Infragistics.Windows.DataPresenter.DataRecord).Cells["stt"];
            }
        }
        /// <summary>
        /// Add moi 1 dong chi tiet
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                var v = GrdCt.DataSource as DataView;
                DataRow r = v.Table.NewRow();
                r["stt"] = v.Count + 1;
                // Type "1" puts the header account in tk_co, any other type puts it in tk_no, the
                // same rule UpdateTkCt and ChangeTkCt use.
                if (cbLoai_pb.Value.ToString() == "1") r["tk_co"] = txttk_no.Text; else r["tk_no"] = txttk_no.Text;
                // Update data
                v.Table.Rows.Add(r);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion Detail grid
        /// <summary>
        /// In edit mode, entering an empty grid creates its first row, after the focus change has
        /// finished.
        /// </summary>
        private void GrdCt_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!FormInEditMode.IsEditMode) return;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (GrdCt.Records.Count == 0) GrdCt_AddNewRecord(null, null);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        #endregion Controls Event


        /// <summary>
        /// Fills in a generated voucher number when leaving the book field with the number still
        /// empty, unless focus is moving to OK.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (e == null) return;
            // Moving straight to OK skips generation, so validation then reports the empty number
            // instead of saving a number the user has not seen.
            if (e.NewFocus != GridOkCancel.pnlButton.btnOk)
            {
                if (txtso_ct.Text.Trim() == "") txtso_ct.Text = GetNewSoct(txtMa_qs.Text);
            }
        }

        /// <summary>
        /// Builds the next voucher number from the format in column 0 and the number in column 1 of
        /// SysFunc.GetNewSoct, and stores both for the save. With format "{0:00000}" and number 42
        /// the result is "00042", left-padded to So_ct_length; no row or an empty number gives "".
        /// </summary>
        public string GetNewSoct(string ma_qs)
        {
            DataTable dt = SysFunc.GetNewSoct(ma_qs);
            if (dt.Rows.Count > 0)
            {
                var dr = dt.Rows[0];
                if (dr[1] != null && dr[1] != DBNull.Value)
                {
                    So_ct_format = dr[0].ToString();
                    string so_ct_num = dr[1].ToString();
                    So_ct_num = Convert.ToDouble(so_ct_num);
                    string srt = string.Format(So_ct_format, So_ct_num);
                    srt = srt.Trim().PadLeft(So_ct_length);
                    return srt;
                }
            }
            return "";
        }

        /// <summary>
        /// Re-reads the numeric part whenever the user leaves the voucher number field.
        /// </summary>
        private void txtso_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            CheckSoct();
        }

        /// <summary>
        /// Pads the shown number, then removes the literal text around the single {…} placeholder
        /// of the book's format to get the numeric part. With format "AB{0}XY" and "AB12XY", the
        /// prefix "AB" leaves "12XY", the suffix "XY" leaves "12", and So_ct_num becomes 12.
        /// </summary>
        private bool CheckSoct()
        {
            var ma_qs = txtMa_qs.Text.Trim();
            var so_ct = txtso_ct.Text.Trim();
            txtso_ct.Text = txtso_ct.Text.Trim().PadLeft(So_ct_length);
            DataTable dt = SysFunc.GetNewSoct(ma_qs);
            if (dt.Rows.Count > 0)
            {
                var dr = dt.Rows[0];
                if (dr[1] != null && dr[1] != DBNull.Value)
                {
                    try
                    {
                        So_ct_format = dr[0].ToString().Trim();
                        // A format without '{' gives -1 here, which makes the Substring below
                        // throw; the catch turns that into false, leaving So_ct_num as it was.
                        int start = So_ct_format.IndexOf('{');
                        string str1 = So_ct_format.Substring(0, start);
                        int end = So_ct_format.IndexOf('}');
                        string str2 = "";
                        if (end + 1 <= So_ct_format.Length) str2 = So_ct_format.Substring(end + 1, So_ct_format.Length - end - 1); else return false;
                        string s = so_ct;
                        if (str1 != "")
                        {
                            if (so_ct.StartsWith(str1)) s = s.Substring(str1.Length); else return false;
                        }
                        if (str2 != "")
                        {
                            // The remaining text must be longer than the suffix, so a number made
                            // only of prefix and suffix has no digits and is rejected.
                            if (so_ct.EndsWith(str2) && s.Length > str2.Length) s = s.Substring(0, s.Length - str2.Length); else return false;
                        }
                        So_ct_num = Convert.ToDouble(s);
                    }
                    catch (Exception)
                    {
                        // A part that is not a number also ends here; the caller ignores the
                        // result, so a typed number that does not fit the format only keeps the
                        // previous So_ct_num.
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Shows the account name in the current language, or clears it when no account matched,
        /// then writes the header account into every detail row.
        /// </summary>
        private void txttk_no_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txttk_no.RowResult == null) tbltentk_no.Text = ""; else
            {
                if (StartupBase.M_LAN == "V") tbltentk_no.Text = txttk_no.RowResult["ten_tk"].ToString(); else tbltentk_no.Text = txttk_no.RowResult["ten_tk2"].ToString();
            }
            UpdateTkCt();
        }

        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox v = sender as NumericTextBox;
            // Select-all happens only in edit mode, so read-only number boxes keep the caret where
            // the user clicked.
            if (v.IsInEditMode) v.SelectAll();
        }


        private void txtLostFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox v = sender as NumericTextBox;
            // An empty number box is reset to 0.0 on leaving it, so later checks and saves see
            // zero instead of null.
            if (v.Value == null || v.Value is DBNull) v.Value = 0.0;
        }
        /// <summary>
        /// Shows only the code box that matches the chosen object type. A missing or non-numeric
        /// value counts as 0, which also clears ma_dt on the bound row; a code of 7 or more hides
        /// all seven boxes.
        /// </summary>
        private void cbDoi_tuong_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            int val = 0;
            if (cbDoi_tuong.Value != null && cbDoi_tuong.Value != DBNull.Value) int.TryParse(cbDoi_tuong.Value.ToString(), out val);
            if (val == 0) (DataContext as DataRowView)["ma_dt"] = "";
            for (int i = 0;i< list.Length; i++)
            {
                if (i == val) list[i].Visibility = Visibility.Visible; else list[i].Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Method "1" locks and clears the account lists on the header and on every detail row; any
        /// other method makes the header lists editable.
        /// </summary>
        private void txtcach_hs_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (txtcach_hs.Value == null || txtcach_hs.Value == DBNull.Value) return;
            var val = txtcach_hs.Value.ToString().Trim();
            txtDs_tk_no.IsReadOnly = txtDs_tk_co.IsReadOnly = val == "1";
            txtDs_tk_no.IsTabStop = txtDs_tk_co.IsTabStop = !txtDs_tk_no.IsReadOnly;
            // HsEditMode follows the read-only state, true for method "1", and dstkEditMode is
            // always its opposite.
            HsEditMode.IsEditMode = txtDs_tk_co.IsReadOnly;
            dstkEditMode.IsEditMode = !HsEditMode.IsEditMode;
            if (txtDs_tk_no.IsReadOnly)
            {
                // Xoa het Text nhap ds_tk_no, ds_tk_co
                txtDs_tk_no.Text = txtDs_tk_co.Text = "";
                // Xoa het ds_tk_hs_no, ds_tk_hs_co trong chi tiet
                var v = GrdCt.DataSource as DataView;
                foreach (DataRowView r in v)
                {
                    r["ds_tk_hs_no"] = "";
                    r["ds_tk_hs_co"] = "";
                }
            }
        }
        /// <summary>
        /// Method "1" forces the amount to zero and locks it; any other method unlocks it except in
        /// View mode.
        /// </summary>
        private void txtcach_pb_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (txtcach_pb.Value == null || txtcach_pb.Value == DBNull.Value) return;
            var val = txtcach_pb.Value.ToString().Trim();
            if (val == "1")
            {
                txtTien.Value = 0;
                txtTien.IsReadOnly = true;
                txtTien.IsTabStop = false;
            }
            else
            {
                txtTien.IsReadOnly = StartUp.currActionTask == ActionTask.View;
                txtTien.IsTabStop = true;
            }
        }
        /// <summary>
        /// Copies display names into the bound row from the StartUp lookup tables for the
        /// coefficient method, allocation method and object type; when a code has no match the old
        /// names stay. Status and allocation type texts are fixed: any status other than "0" counts
        /// as in use, and any type other than "1" counts as type 2.
        /// </summary>
        private void UpdateName(DataRowView r)
        {
            string cach_hs = r["cach_hs"].ToString().Trim();
            var cach = StartUp.DmCachhs.Rows.Cast<DataRow>().FirstOrDefault(x => x["cach_hs"].ToString().Trim() == cach_hs);
            if (cach != null)
            {
                r["ten_cach_hs"] = cach["ten_cach_hs"];
                r["ten_cach_hs2"] = cach["ten_cach_hs2"];
            }

            string cach_pb = r["cach_pb"].ToString().Trim();
            var cachpb = StartUp.DmCachpb.Rows.Cast<DataRow>().FirstOrDefault(x => x["cach_pb"].ToString().Trim() == cach_pb);
            if (cachpb != null)
            {
                r["ten_cach_pb"] = cachpb["ten_cach_pb"];
                r["ten_cach_pb2"] = cachpb["ten_cach_pb2"];
            }

            
            string doi_tuong = r["doi_tuong"].ToString().Trim();
            var dt = StartUp.Dmdtpb.Rows.Cast<DataRow>().FirstOrDefault(x => x["doi_tuong_pb"].ToString().Trim() == doi_tuong);
            if (dt != null)
            {
                r["ten_dt_pb"] = dt["ten_dt_pb"];
                r["ten_dt_pb2"] = dt["ten_dt_pb2"];
            }

            if (txtTrang_thai.Text.Trim() == "0")
            {
                r["ten_trang_thai"] = "0 - Không còn sử dụng";
                r["ten_trang_thai2"] = "0 - None";
            }
            else
            {
                r["ten_trang_thai"] = "1 - Còn sử dụng";
                r["ten_trang_thai2"] = "1 - Using";
            }
            if (cbLoai_pb.Value.ToString().Trim() == "1")
            {
                r["ten_loai_pb"] = "1 - Tập hợp ps nợ, phân bổ Tk có -> tk nợ";
                r["ten_loai_pb2"] = "1 - Collecting debit, allocating credit -> debit accounts";
            }
            else
            {
                r["ten_loai_pb"] = "2 - Tập hợp ps có, phân bổ Tk nợ -> tk có";
                r["ten_loai_pb2"] = "2 - Collecting credit, allocating debit -> credit accounts";
            }
        }

        /// <summary>
        /// A new voucher date changes which books are valid, so the book filter is rebuilt.
        /// </summary>
        private void txtNgay_ct_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetFilterQs();
        }

        /// <summary>
        /// Leaving the allocation type box moves the header account into the column that fits the
        /// type now chosen.
        /// </summary>
        private void cbLoai_pb_LostFocus(object sender, RoutedEventArgs e)
        {
            ChangeTkCt();
        }
        /// <summary>
        /// Swaps tk_no and tk_co on each detail row whose column for the current type does not
        /// already hold the header account. After switching from type "1" to "2", a row whose tk_co
        /// held the header account gets it moved into tk_no, and its old tk_no moves into tk_co.
        /// </summary>
        private void ChangeTkCt()
        {
            var val = cbLoai_pb.Value.ToString().Trim();
            var tk = "tk_co";
            if (val != "1") tk = "tk_no";
            var v = GrdCt.DataSource as DataView;
            foreach (DataRowView r in v)
            {
                if (r[tk].ToString().Trim() == txttk_no.Text.Trim()) continue;
                // Thay gia tri
                var o = r["tk_co"];
                r["tk_co"] = r["tk_no"];
                r["tk_no"] = o;
            }
        }
        /// <summary>
        /// Overwrites the type's column on every detail row with the header account, whatever each
        /// row held before.
        /// </summary>
        private void UpdateTkCt()
        {
            var val = cbLoai_pb.Value.ToString().Trim();
            var tk = "tk_co";
            if (val != "1") tk = "tk_no";
            var v = GrdCt.DataSource as DataView;
            foreach (DataRowView r in v) r[tk] = txttk_no.Text;
        }
        /// <summary>
        /// Sets the two detail-column edit flags opposite to each other: type "1" sets
        /// cttkcoEditMode and clears cttknoEditMode, and any other type does the reverse.
        /// </summary>
        private void cbLoai_pb_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (cbLoai_pb.Value == null) return;
            var val = cbLoai_pb.Value.ToString().Trim();
            cttknoEditMode.IsEditMode = val != "1";
            cttkcoEditMode.IsEditMode = val == "1";
        }
   }
}
