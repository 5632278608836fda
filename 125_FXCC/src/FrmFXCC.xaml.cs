/*
 * Edits one record held in StartUpTrans.DsTrans: table 0 holds the header row bound to the form
 * fields, table 1 the lines of GrdCt, table 2 the lines of GrdCtgt, and table 3 lends its schema
 * to a table built at save time. FormTrans_Loaded prepares rows for the ActionTask given to the
 * constructor, and field and grid handlers keep derived amounts and dates in step while the user
 * types. V_Nhan validates, writes the header, uploads three detail tables and closes. KbccEditMode
 * drives the form's edit mode through a binding, and V_Huy discards changes when a close is
 * confirmed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using JalroTra.ControlLib;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmReport;
using SmVoucherLib;
using MessageBox = JalroTra.ExMessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using TextBox = System.Windows.Controls.TextBox;
using CultureInfo = System.Globalization.CultureInfo;
using System.Windows.Markup;
using WinAPISenkey = JalroTra.ControlLib.WinAPISenkey;

namespace FXCC
{
    /// <summary>
    /// Interaction logic for FrmFXCC.xaml
    /// </summary>
    public partial class FrmFXCC : FormTrans
    {
        /// <summary>
        /// Shared flag object taken from a main-form resource on load; its Value is bound one-way
        /// to IsEditModeProperty, so writing it switches the whole form between editing and
        /// read-only, and most key handlers below return early while it is false.
        /// </summary>
        public static CodeValueBindingObject KbccEditMode;
        private CodeValueBindingObject Voucher_Lan0;
        public static CodeValueBindingObject M_IP_SL, M_IP_TIEN;
        /// <summary>
        /// Input language captured once when the class is first used; V_Huy and V_Nhan put it back,
        /// because txtnh_cc3_PreviewLostFocus switches input to vi-VN.
        /// </summary>
        public static CultureInfo ci = InputLanguageManager.Current.CurrentInputLanguage;
        /// <summary>
        /// Set true only by the deferred step at the end of FormTrans_Loaded; Tinh_ngay_kt_kh
        /// leaves ngay_kt_kh untouched until then, so change events fired while the record is being
        /// bound do not overwrite the loaded end date.
        /// </summary>
        bool isloaded = false;

        #region Khởi tạo
        /// <summary>  
        /// Luôn khởi tạo với kiểu nhập liệu:  INSERT, UPDATE... 
        /// </summary>  
        public FrmFXCC(ActionTask acTask)
        {
            InitializeComponent();
            Loaded += FormTrans_Loaded;
            // Marks the window as closing so that V_Huy, when reached from OnClosing, does not
            // call Close again on a close already in progress.
            Closing += (s, e) =>
            {
                IsClosing = true;                
            };

            currActionTask = acTask;
            // int.Parse throws here if the M_ROUND system variable is not a whole number; the
            // value is later handed to SysFunc.Round in every per-period amount this form
            // computes.
            StartUpTrans.M_ROUND = int.Parse(StartUp.SysObj.GetSysVar("M_ROUND").ToString());
            // The help topic is attached only when the menu type is anything other than KBCC.
            if (StartUp.Menu_type != "KBCC")
                ContextHelp.SetHelpId(this, "FXCC_frm_TDCC");
        }

        /// <summary>
        /// Returns a comma-separated list of the names of fields in the grid's first layout that
        /// have no column of the same name in the table, compared case-sensitively; for grid fields
        /// a, b, c over columns a, c the result is "b", and an empty string means every field has a
        /// column.
        /// </summary>
        private String CheckFields(XamDataGrid grd, DataTable data)
        {
            var columns = data.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray();

            // Fields that are not in the binding table
            var dataEntryFields = from x in grd.FieldLayouts[0].Fields
                                  where !columns.Any(c => c.Equals(x.Name, StringComparison.Ordinal))
                                  select x;
            return string.Join(", ", dataEntryFields.Select(b => b.Name).ToArray());
        }
        /// <summary>  
        /// Trong trường hợp thêm mới, nạp thông tin khởi tạo sẵn cho bản ghi mới.
        /// Chuẩn bị lưới nhập liệu. Nạp trong phương thức này thay vì trong Loaded để Form nhanh chóng xuất hiện. 
        /// </summary>  
        private void FormTrans_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // KbccEditMode comes from the main form's resources, the other three objects from
                // this window's own resources; the two option texts are read from the system
                // object each time the form loads.
                KbccEditMode = (CodeValueBindingObject)FormMain.FindResource("KbccEditMode");
                M_IP_SL = (CodeValueBindingObject)FindResource("M_IP_SL");
                M_IP_SL.Text = StartUp.SysObj.GetOption("M_IP_SL").ToString();
                M_IP_TIEN = (CodeValueBindingObject)FindResource("M_IP_TIEN");
                M_IP_TIEN.Text = StartUp.SysObj.GetOption("M_IP_TIEN").ToString();
                Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
                // Voucher_Lan0 is true only when the language setting is exactly "V".
                Voucher_Lan0.Value = StartUpTrans.M_LAN.Equals("V");

                // One-way binding: KbccEditMode.Value drives IsEditMode, never the reverse, so
                // code that ends editing has to write KbccEditMode rather than IsEditMode.
                var binding = new Binding("Value");
                binding.Source = KbccEditMode;
                binding.Mode = BindingMode.OneWay;
                SetBinding(IsEditModeProperty, binding);

                txtten_cc.MaxLength = ListFunc.GetLengthColumn(StartUp.TableFields, "ten_cc");
                txtten_cc2.MaxLength = ListFunc.GetLengthColumn(StartUp.TableFields, "ten_cc2");

                // The key of the loaded header row is trimmed in place so later comparisons and
                // the window title see it without trailing blanks.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    StartUpTrans.DsTrans.Tables[0].Rows[0][StartUp.SqlTableKey] =
                             StartUpTrans.DsTrans.Tables[0].Rows[0][StartUp.SqlTableKey].ToString().Trim();
                GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
                GrdCtgt.DataSource = StartUpTrans.DsTrans.Tables[2].DefaultView;

                // The KBCC menu shows lblTb_Kbcc and hides lblTb_Tdcc; every other menu type shows
                // the opposite label.
                if (StartUp.Menu_type == "KBCC")
                {
                    lblTb_Kbcc.Visibility = Visibility.Visible;
                    lblTb_Tdcc.Visibility = Visibility.Collapsed;
                }
                else
                {
                    lblTb_Kbcc.Visibility = Visibility.Collapsed;
                    lblTb_Tdcc.Visibility = Visibility.Visible;
                }
                // The detail grid gets a count summary labelled by language, counting values of
                // ten_bpcc when the language is "V" and of ten_bpcc2 otherwise.
                var r = new SummaryDefinition();
                r.StringFormat = StartUpTrans.M_LAN.Equals("V") ? "Tổng cộng:" : "Total:";
                r.SourceFieldName = StartUpTrans.M_LAN.Equals("V") ? "ten_bpcc" : "ten_bpcc2";
                r.Calculator = SummaryCalculator.Count;

                GrdCt.FieldLayouts[0].SummaryDefinitions.Add(r);

                switch (currActionTask)
                {
                    case ActionTask.View:
                        var tbl = new
                        {
                            btnPrint = (ToolBarButton)Toolbar.FindName("btnPrint")
                        };
                        // View turns editing off and puts the toolbar in IsQL mode before the
                        // print button is dimmed.
                        KbccEditMode.Value = false;
                        Toolbar.IsQL = true;
                        // Queued at ApplicationIdle, below normal, render and input priorities, so
                        // the button is disabled only after the pending higher-priority dispatcher
                        // work has run.
                        tbl.btnPrint.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                                                          new Action(() =>
                                                          {
                                                              tbl.btnPrint.IsEnabled = false;
                                                              tbl.btnPrint.Opacity = 0.3;
                                                          }));
                        break;
                    case ActionTask.Edit:
                        // Editing is switched on only when the menu type is KBCC; from any other
                        // menu an Edit opens read-only.
                        KbccEditMode.Value = StartUp.Menu_type == "KBCC";
                        txtkieu_kh.IsReadOnly = true;
                        // A result of 0 from CheckDeleteListdmcc locks the ma_cc_me code and
                        // starts the cursor on ma_tra_cuu; any other result leaves the code
                        // editable and focuses it.
                        if (StartUp.CheckDeleteListdmcc(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_cc_me"].ToString()) == 0)
                        {
                            txtma_cc_me.IsReadOnly = true;
                            txtma_tra_cuu.Focus();
                        }
                        else
                        {
                            txtma_cc_me.IsReadOnly = false;
                            txtma_cc_me.Focus();
                        }
                        // kieu_kh was locked just above and is unlocked again only when Checkkhcc
                        // returns 0.
                        if (StartUp.Checkkhcc(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_cc_me"].ToString()) == 0)
                        {
                            txtkieu_kh.IsReadOnly = false;
                        }

                        string machungtu = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_cc_me"].ToString().Trim();
                        // When CheckValidEditcc rejects the code, only the ma_cc column of the
                        // detail grid becomes read-only; the other columns stay editable.
                        if (!StartUp.CheckValidEditcc(machungtu))
                        {
                            GrdCt.FieldLayouts[0].Fields["ma_cc"].Settings.AllowEdit = false;
                        }
                        break;
                    case ActionTask.Copy:
                        KbccEditMode.Value = StartUp.Menu_type == "KBCC";
                        // The new key is produced at Background priority, after the form has
                        // shown. It applies only when M_AUTO_LIST_NUM is "1": IncreaseCode is
                        // tried when dmdm has a row for this table with increase_type 2, and its
                        // result is kept only if it fits txtma_cc_me.MaxLength; if the key is
                        // still blank, GetNewMadm supplies one.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            if (StartUp.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                            {
                                if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) &&
                                    StartUp.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                                {
                                    var code = SysFunc.IncreaseCode(StartUp.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                    if (!string.IsNullOrEmpty(code) && code.Length <= txtma_cc_me.MaxLength)
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0][StartUp.SqlTableKey] = code;
                                }
                                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0][StartUp.SqlTableKey].ToString().Trim()))
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartUp.SysObj, StartUp.sqlTableName);
                            }
                        }));
                        // Thông tin chính
                        var rv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                        // The copy must not carry the source record's giam and thoi stamps: dates
                        // and user ids become DBNull, times and user names empty strings, and the
                        // *0 columns are then set from those cleared values.
                        rv["date_giam"] = rv["date_thoi"] = DBNull.Value;
                        rv["time_giam"] = rv["time_thoi"] = "";
                        rv["user_id_giam"] = rv["user_id_thoi"] = DBNull.Value;
                        rv["user_name_giam"] = rv["user_name_thoi"] = "";

                        rv["date_giam0"] = rv["date_giam"];
                        rv["time_giam0"] = rv["time_giam"];
                        rv["user_id_giam0"] = rv["user_id_giam"];
                        rv["user_name_giam0"] = rv["user_name_giam"];
                        rv["date_thoi0"] = rv["date_thoi"];
                        rv["time_thoi0"] = rv["time_thoi"];
                        rv["user_id_thoi0"] = rv["user_id_thoi"];
                        rv["user_name_thoi0"] = rv["user_name_thoi"];

                        // CHi tiet cc
                        var newR = StartUpTrans.DsTrans.Tables[1].DefaultView[0];
                        newR["date_giam"] = DBNull.Value;
                        newR["time_giam"] = DBNull.Value;
                        newR["user_id_giam"] = DBNull.Value;
                        newR["date_giam0"] = DBNull.Value;
                        newR["time_giam0"] = DBNull.Value;
                        newR["user_id_giam0"] = DBNull.Value;
                        newR["ma_giam_cc"] = DBNull.Value;
                        newR["ngay_giam"] = DBNull.Value;
                        newR["ngay_kh1"] = DBNull.Value;
                        newR["ly_do_giam"] = DBNull.Value;

                        newR["date_thoi"] = DBNull.Value;
                        newR["time_thoi"] = DBNull.Value;
                        newR["user_id_thoi"] = DBNull.Value;
                        newR["date_thoi0"] = DBNull.Value;
                        newR["time_thoi0"] = DBNull.Value;
                        newR["user_id_thoi0"] = DBNull.Value;
                        newR["so_ct_giam"] = DBNull.Value;
                        newR["ngay_hong"] = DBNull.Value;
                        newR["ly_do_hong"] = DBNull.Value;

                        newR["date_hong"] = DBNull.Value;
                        newR["time_hong"] = DBNull.Value;
                        newR["user_id_hong"] = DBNull.Value;
                        newR["date_hong0"] = DBNull.Value;
                        newR["time_hong0"] = DBNull.Value;
                        newR["user_id_hong0"] = DBNull.Value;
                        newR["ma_hong_cc"] = DBNull.Value;
                        newR["so_ct_hong"] = DBNull.Value;
                        newR["ly_do_thoi"] = DBNull.Value;

                        // Tables from index 2 onward are emptied, so a copy starts with no GrdCtgt
                        // lines and no table 3 rows.
                        for (var i = 2; i < StartUpTrans.DsTrans.Tables.Count; i++)
                            StartUpTrans.DsTrans.Tables[i].Rows.Clear();
                        txtma_cc_me.Focus();

                        break;
                    case ActionTask.Add:
                        // Add needs one header row plus one starter row in each grid; NewRowCtdmcc
                        // receives true but, with table 1 still empty, takes only its default
                        // values.
                        NewRowdmcc();
                        NewRowCtdmcc(true);
                        NewRowCtctcc();
                        KbccEditMode.Value = StartUp.Menu_type == "KBCC";
                        txtma_cc_me.Focus();
                        txtnh_cc.Text = "";
                        break;
                }
                // Runs for every action and relies on a header row existing, since DefaultView[0]
                // throws on an empty view.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_bbbg"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_bbbg"].ToString().Trim();
                ChangeLanguage();
                // Deferred until the bound controls show the record: kieu_kh rules are applied,
                // ma_dvcs is editable only for Add and Copy, and for Edit or View the title gets
                // ", code - name" appended, using ten_cc for "V" and ten_cc2 otherwise. isloaded
                // is set last, which lets Tinh_ngay_kt_kh start writing.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    txtkieu_kh_ValueChanged(null, null);
                    txtMa_dvcs.IsEnabled = StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy;
                    if (currActionTask == ActionTask.Edit || currActionTask == ActionTask.View)
                    {
                        if (StartUpTrans.M_LAN == "V")
                            this.Title = string.Format("{0}, {1} - {2}", this.Title.Trim(), txtma_cc_me.Text.Trim(),
                                                   txtten_cc.Text.Trim());
                        else
                            this.Title = string.Format("{0}, {1} - {2}", this.Title.Trim(), txtma_cc_me.Text.Trim(),
                                                   txtten_cc2.Text.Trim());
                    }
                    this.isloaded = true;
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Registers a string dependency property ten_tg_cc on this form with an empty-string
        /// default.
        /// </summary>
        public static readonly DependencyProperty ten_tg_ccProperty = DependencyProperty.Register("ten_tg_cc", typeof(string), typeof(FrmFXCC), new UIPropertyMetadata(""));

        /// <summary>  
        /// Đóng của sổ: Xác nhận không ghi, thì phải hủy bỏ. 
        /// Lưu ý: Phải là phương thức Overrides  
        /// </summary>  
        protected override void OnClosing(CancelEventArgs e)
        {
            IsClosing = true;
            // Closing a form still in edit mode asks for confirmation: Yes discards through V_Huy
            // and lets the close go on, No cancels it. Outside edit mode the close proceeds
            // without a prompt.
            if (IsEditMode)
            {
                if (Keyboard.IsKeyDown(Key.Escape))
                    e.Cancel = true;
                if (MessageBox.Show(1175, SysO, "Hủy bỏ các thay đổi?", "Thông báo",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    V_Huy();
                    e.Cancel = false;
                }
                else e.Cancel = true;
            }
        }
        #endregion

        #region Phiếu: Nhận và Hủy

        /// <summary>  
        /// Hủy không nhập liệu, và ... dừng form luôn  
        /// </summary>  
        private void V_Huy()
        {
            // Restores the input language captured in ci, in case a field switched it.
            InputLanguageManager.Current.CurrentInputLanguage = ci;

            // RollbackMadm is called for the list table, then the header row's values are replaced
            // with the defaults of a fresh NewRow; the row itself stays in the table, only its
            // contents are reset.
            SysFunc.RollbackMadm(StartUp.SysObj, StartUp.sqlTableName);
            KbccEditMode.Value = false;
            currActionTask = ActionTask.None;
            StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray
                                 = StartUpTrans.DsTrans.Tables[0].NewRow().ItemArray;

            // When this runs from OnClosing, IsClosing is already true and Close is skipped;
            // called from anywhere else it closes the window itself.
            if (!IsClosing)
                Close();
        }
        #endregion

        #region Subfuction
        /// <summary>
        /// Trả về DataTable data chứa cấu trúc của bảng dmcc.
        /// </summary>
        private DataTable dmccInfo
        {
            get
            {
                // Header table shortcut used by Updatectcc; the same table as
                // StartUpTrans.DsTrans.Tables[0].
                return StartUpTrans.DsTrans.Tables[0];
            }
        }

        /// <summary>
        ///Hàm thêm rõ mới
        /// </summary>
        private void NewRowdmcc()
        {
            // Builds the header row for Add. With M_AUTO_LIST_NUM "1", the key comes from
            // IncreaseCode when dmdm has a row for this table with increase_type 2 and the code
            // fits txtma_cc_me.MaxLength, otherwise from GetNewMadm if still blank; with any other
            // option value the key stays empty for the user to type.
            DataRow r = StartUpTrans.DsTrans.Tables[0].NewRow();

            if (StartUp.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
            {
                if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) &&
                        StartUp.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                {
                    var code = SysFunc.IncreaseCode(StartUp.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                    if (!string.IsNullOrEmpty(code) && code.Length <= txtma_cc_me.MaxLength)
                        r[StartUp.SqlTableKey] = code;
                }
                if (string.IsNullOrEmpty(r[StartUp.SqlTableKey].ToString().Trim()))
                    r[StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartUp.SysObj, StartUp.sqlTableName);
            }

            // Defaults: the current unit, the logged-in user's name, kieu_kh 1, tong_sl 0 and an
            // empty nh_cc.
            r["ma_dvcs"] = StartUp.SysObj.M_ma_dvcs;
            r["user_name0"] = StartUp.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();            
            r["kieu_kh"] = 1;
            r["tong_sl"] = 0;
            r["nh_cc"] = "";            

            // The so_ky_kh field and its label are made visible for a new record.
            txtso_ky_kh.Visibility = Visibility.Visible;
            tblso_ky_kh.Visibility = Visibility.Visible;

            StartUpTrans.DsTrans.Tables[0].Rows.Add(r);
        }

        /// <summary>
        /// Hàm thêm mới chi tiết cc
        /// </summary>
        /// <param name="isCopy"></param>
        private void NewRowCtdmcc(bool isCopy)
        {
            DataRow r = StartUpTrans.DsTrans.Tables[1].NewRow();
            // When isCopy is true and lines exist, the new line starts as a copy of the last line
            // in view order and then loses ma_nv, ma_cc, ma_bpcc and both ten_bpcc names, so
            // identity fields must be entered again while amounts, accounts and dates carry over.
            if (isCopy && StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                r["dien_giai"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0][StartUpTrans.M_LAN.Equals("V") ? "ten_tg_cc" : "ten_tg_cc2"];

                r.ItemArray = StartUpTrans.DsTrans.Tables[1].DefaultView[StartUpTrans.DsTrans.Tables[1].DefaultView.Count - 1].Row.ItemArray;

                r["ma_nv"] = "";
                r["ma_cc"] = "";
                r["ma_bpcc"] = "";
                r["ten_bpcc"] = "";
                r["ten_bpcc2"] = "";
            }

            // Every new line, copied or blank, gets cc0 "1" and quantity 1.
            r["cc0"] = "1";
            r["sl_cc"] = 1;

            StartUpTrans.DsTrans.Tables[1].Rows.Add(r);
        }

        /// <summary>
        /// Hàm thêm mới chi tiết cc
        /// </summary>
        private bool NewRowCtctcc()
        {
            try
            {
                // Appends a blank GrdCtgt line with cc0 "1"; when the add throws, the error is
                // logged and false is returned, which GrdCtgt_AddNewRecord passes on to its
                // caller.
                DataRow r = StartUpTrans.DsTrans.Tables[2].NewRow();
                r["cc0"] = "1";

                StartUpTrans.DsTrans.Tables[2].Rows.Add(r);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }


        /// <summary>
        /// Hàm thêm mới chi tiết cc
        /// </summary>
        private DataTable NewRowCtbpcc()
        {
            // Builds the rows for the sqlTableCTBPName upload: one row per table-1 row, in an
            // empty clone of table 3's schema. nam and ky come from ngay_mua through NgayTC, the
            // accounts, ngay_kh and audit fields from the header, and the rest from the line;
            // ma_bpht and ma_vv fall back to the header's value when the line's is blank.
            DataRowView drvDmCc = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // Clone: bỏ dữ liệu, cung tableDt
            DataTable tblCtBpcc = StartUpTrans.DsTrans.Tables[3].Clone();

            // Iterates Rows rather than DefaultView, so row order follows the table, not any sort
            // shown in the grid.
            foreach (DataRow drv in StartUpTrans.DsTrans.Tables[1].Rows)
            {
                DataRow newR = tblCtBpcc.NewRow();
                newR["cc0"] = "1";
                newR["nam"] = NgayTC.GetYearOfDate(txtngay_mua.dValue);
                newR["ky"] = NgayTC.GetPeriodOfDate(txtngay_mua.dValue);
                newR["tk_cc"] = drvDmCc["tk_cc"];
                newR["tk_kh"] = drvDmCc["tk_kh"];
                newR["ngay_kh"] = drvDmCc["ngay_kh0"];
                newR["ma_cc"] = drv["ma_cc"];
                if (drv["ma_bpht"].ToString().Trim() == "") newR["ma_bpht"] = drvDmCc["ma_bpht"]; else newR["ma_bpht"] = drv["ma_bpht"];
                if (drv["ma_vv"].ToString().Trim() == "") newR["ma_vv"] = drvDmCc["ma_vv"]; else newR["ma_vv"] = drv["ma_vv"];
                newR["ghi_chu"] = drv["ghi_chu"];
                newR["tk_cp"] = drv["tk_cp"];
                newR["ma_bpcc"] = drv["ma_bpcc"];
                newR["sl_cc"] = drv["sl_cc"];
                newR["user_id"] = drvDmCc["user_id"];
                newR["time"] = drvDmCc["time"];
                newR["date"] = drvDmCc["date"];
                newR["user_id0"] = drvDmCc["user_id0"];
                newR["time0"] = drvDmCc["time0"];
                newR["date0"] = drvDmCc["date0"];
                tblCtBpcc.Rows.Add(newR);
            }

            return tblCtBpcc;
        }

        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            // Called with null, null from the F8 handler when the only line is being deleted,
            // which adds a blank line; any other call adds a copy of the last line. The result is
            // always true.
            if (sender == null && e == null)
                NewRowCtdmcc(false);
            else
                NewRowCtdmcc(true);
            return true;

        }

        private void GrdCt_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            try
            {
                // Recalculation runs only in edit mode, with an active cell whose record index
                // lies inside the view, and while table 1 holds no rows in Deleted state; the F8
                // handler calls AcceptChanges after removing a row so that last condition holds
                // again.
                if (IsEditMode
                    && GrdCt.ActiveCell != null
                    && StartUpTrans.DsTrans.Tables[1].DefaultView.Count > GrdCt.ActiveRecord.Index
                    && StartUpTrans.DsTrans.Tables[1].GetChanges(DataRowState.Deleted) == null)
                {
                    switch (e.Cell.Field.Name)
                    {
                        case "so_ct":
                            // so_ct is normalised by StartUp.PadLeftSo_ct as soon as the cell is
                            // left.
                            e.Cell.Value = StartUp.PadLeftSo_ct(e.Cell.Value);
                            break;
                        case "ma_bpcc":
                            
                            // Picking ma_bpcc copies both names from the lookup row's ten_bpts and
                            // ten_bpts2; ma_bpht is filled from the lookup only when the line's
                            // own ma_bpht is blank, so a value entered earlier is kept.
                            if (e.Editor.Value == null)
                                return;

                            var tbo = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (tbo.RowResult != null)
                            {
                                e.Cell.Record.Cells["ten_bpcc"].Value = tbo.RowResult["ten_bpts"];
                                e.Cell.Record.Cells["ten_bpcc2"].Value = tbo.RowResult["ten_bpts2"];
                                Cell cell = e.Cell.Record.Cells["ma_bpht"];
                                if (cell.Value.ToString().Trim() != "")
                                    return;
                                cell.Value = tbo.RowResult["ma_bpht"];
                            }
                            break;
                        case "sl_cc":
                            // Quantity scales the header's per-unit amounts onto the line.
                            // Example: sl_cc 3 with header nguyen_gia 100, gt_da_kh 40 and
                            // gt_kh_ky 10 gives 300, 120 and 30, and gt_cl becomes 300 - 120 =
                            // 180. A cell left without a change skips this, so amounts typed on
                            // the line afterwards survive.
                            if (!e.Cell.IsDataChanged) break;
                            var soluong = Convert.ToDecimal(e.Cell.Record.Cells["sl_cc"].Value);
                            var m_nguyen_gia = soluong * txtnguyen_gia.nValue;
                            var m_gt_da_kh = soluong * txtgt_da_kh.nValue;
                            var m_gt_cl = soluong * txtgt_cl.nValue;
                            var m_gt_theo_ky = soluong * txtgt_kh_ky.nValue;
                            e.Cell.Record.Cells["nguyen_gia"].Value = m_nguyen_gia;
                            e.Cell.Record.Cells["gt_da_kh"].Value = m_gt_da_kh;
                            e.Cell.Record.Cells["gt_cl"].Value = m_nguyen_gia - m_gt_da_kh;
                            e.Cell.Record.Cells["gt_kh_ky"].Value = m_gt_theo_ky;
                            break;
                        case "nguyen_gia":
                            // gt_cl is rebuilt as nguyen_gia minus gt_da_kh, and gt_kh_ky as
                            // nguyen_gia divided by the header's so_ky_kh through SysFunc.Round
                            // with M_ROUND; for example 1200 over 12 periods gives 100. With
                            // so_ky_kh 0 the per-period amount is left as it was.
                            decimal nguyenGia = Parsedecimal(e.Cell.Record.Cells["nguyen_gia"].Value, 0);
                            decimal gtDaKh = Parsedecimal(e.Cell.Record.Cells["gt_da_kh"].Value, 0);

                            e.Cell.Record.Cells["gt_cl"].Value = nguyenGia - gtDaKh;

                            if (txtso_ky_kh.nValue != 0)
                            {
                                e.Cell.Record.Cells["gt_kh_ky"].Value = LorlaNor.SysFunc.Round((nguyenGia) / txtso_ky_kh.nValue, StartUpTrans.M_ROUND);
                            }
                            break;
                        case "gt_da_kh":
                            // Same rule as for nguyen_gia: changing gt_da_kh recomputes gt_cl, and
                            // gt_kh_ky is again derived from nguyen_gia, not from the remaining
                            // value.
                            decimal nguyenGia1 = Parsedecimal(e.Cell.Record.Cells["nguyen_gia"].Value, 0);
                            decimal gtDaKh1 = Parsedecimal(e.Cell.Record.Cells["gt_da_kh"].Value, 0);
                            e.Cell.Record.Cells["gt_cl"].Value = nguyenGia1 - gtDaKh1;

                            if (txtso_ky_kh.nValue != 0)
                            {
                                e.Cell.Record.Cells["gt_kh_ky"].Value = LorlaNor.SysFunc.Round((nguyenGia1) / txtso_ky_kh.nValue, StartUpTrans.M_ROUND);
                            }
                            break;
                        case "gt_kh_ky":
                            decimal nguyenGia2 = Parsedecimal(e.Cell.Record.Cells["nguyen_gia"].Value, 0);
                            decimal gtKhKy2 = Parsedecimal(e.Cell.Record.Cells["gt_kh_ky"].Value, 0);

                            // A zero gt_kh_ky is refilled from nguyen_gia / so_ky_kh only when
                            // kieu_kh's text is "1" and so_ky_kh is non-zero; any non-zero value
                            // the user typed is kept.
                            if (txtkieu_kh.Text.Equals("1") && txtso_ky_kh.nValue != 0 && gtKhKy2 == 0)
                            {
                                e.Cell.Record.Cells["gt_kh_ky"].Value = LorlaNor.SysFunc.Round(nguyenGia2 / txtso_ky_kh.nValue, StartUpTrans.M_ROUND);
                            }
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Hàm nhận dữ liệu
        /// </summary>
        private void V_Nhan()
        {
            // Saves the record. Checks run first, and each failure shows a message, moves focus to
            // the offending field and stops the save; only when all pass are derived columns
            // filled, the header written and the three detail tables uploaded.
            InputLanguageManager.Current.CurrentInputLanguage = ci;
            try
            {
                if (KbccEditMode.Value)
                {
                    bool isError = false;

                    // Pending cell edits in both grids are committed so the DataTables hold what
                    // the user sees; without this the last typed cell would be neither validated
                    // nor saved.
                    GrdCt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);
                    GrdCtgt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);

                    // When focus is inside an autocomplete box, its parent control validates the
                    // typed value first; if CheckLostFocus fails, the save stops without a message
                    // from this method.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(JalroTra.TextBoxAutoComplete)))
                    {
                        var tbo = Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete;
                        if (tbo.ParentControl != null)
                        {
                            if (!tbo.ParentControl.CheckLostFocus())
                            {
                                return;
                            }
                        }
                    }

                    // The tk_cp and ma_cc_me checks both run regardless of earlier errors, so both
                    // messages can appear; from ten_cc onward each check runs only while no error
                    // has been found, so at most one of those messages shows.
                    if (string.IsNullOrEmpty(txttk_cp.Text.Trim()))
                    {
                        MessageBox.Show(1935, StartUp.SysObj, "Chưa vào tk chi phí!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txttk_cp.IsFocus = true;
                        isError = true;
                    }

                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_cc_me"].ToString().Trim()))
                    {
                        MessageBox.Show(1180, StartUp.SysObj, "Chưa vào mã công cụ!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtma_cc_me.Focus();
                        isError = true;
                    }
                    else if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_cc_me"].ToString().Trim().Contains(' '))
                    {
                        MessageBox.Show(1185, StartUp.SysObj, "Mã không được chứa các ký tự !", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtma_cc_me.Focus();
                        isError = true;
                        return;
                    }

                    // 1/ Kiễm tra trùng mã
                    bool check = true;
                    // When StartUp.currActionTask is Edit the record already exists, so a hit from
                    // CheckExistListId is ignored; otherwise any positive count rejects the code.
                    // The second parameter is named after the key column, e.g. "@ma_cc_me" when
                    // SqlTableKey is ma_cc_me.
                    if (StartUp.currActionTask == ActionTask.Edit)
                    {
                        check = false;
                    }
                    var check_value = new SqlCommand(
                            "exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                    check_value.Parameters.Add("@ma_dm", SqlDbType.Char)
                        .Value = StartUp.sqlTableName;
                    check_value.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char)
                        .Value = txtma_cc_me.Text.Trim();
                    var checkTen = (int)StartUp.SysObj.ExcuteScalar(check_value);                   

                    if (checkTen > 0 && check == true)
                    {
                        TabInfor.SelectedIndex = 0;
                        MessageBox.Show(1190, StartUp.SysObj, "Mã đã có hoặc lồng nhau!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtma_cc_me.SelectAll();
                        txtma_cc_me.Focus();
                        return;
                    }
                    //2/ Kiểm cặp trùng mã với mã sửa, giống mã gốc
                    if (currActionTask != ActionTask.Edit)
                        StartUp.ma_cc_me_old = "";
                    if (SysFunc.CheckStringContain(StartUp.SysObj, StartUp.sqlTableName,
                                            StartUp.SqlTableKey, txtma_cc_me.Text.Trim(), StartUp.ma_cc_me_old.Trim()))
                    {
                        MessageBox.Show(1190, StartUp.SysObj, "Mã đã có hoặc lồng nhau!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtma_cc_me.Focus();
                        isError = true;
                        return;
                    }           

                    // Detail card numbers are checked before the remaining header fields; see
                    // CheckValid_ma_cc.
                    if (!CheckValid_ma_cc())
                    {
                        GrdCt.Focus();
                        isError = true; 
                        return;
                    }

                    if (!isError && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_cc"].ToString().Trim()))
                    {
                        MessageBox.Show(1195, StartUp.SysObj, "Chưa vào tên công cụ!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtten_cc.Focus();
                        isError = true;
                    }

                    if (!isError && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["nh_cc"].ToString().Trim()))
                    {
                        MessageBox.Show(1266, StartUp.SysObj, "Chưa vào nhóm công cụ!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtloai_cc.IsFocus = true;
                        isError = true;
                    }

                    if (!isError && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_cc"].ToString().Trim()))
                    {
                        MessageBox.Show(1200, StartUp.SysObj, "Chưa vào loại công cụ!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtloai_cc.IsFocus = true;
                        isError = true;
                    }

                    if (!isError && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_tg_cc"].ToString().Trim()))
                    {
                        MessageBox.Show(1205, StartUp.SysObj, "Chưa vào lý do tăng công cụ!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtma_tg_cc.IsFocus = true;
                        isError = true;
                    }

                    if (!isError && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_mua"].ToString().Trim()))
                    {
                        MessageBox.Show(1210, StartUp.SysObj, "Chưa vào ngày tăng công cụ!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtngay_mua.Focus();
                        isError = true;
                    }

                    if (!isError && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_kh0"].ToString().Trim()))
                    {
                        MessageBox.Show(1215, StartUp.SysObj, "Chưa vào ngày tính phân bổ!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtngay_kh0.Focus();
                        isError = true;
                    }
                    else
                    {
                        // Months are compared as Month + Year * 13. A month never exceeds 12, so
                        // the year still dominates: month 12 of year Y gives 13Y + 12 while month
                        // 1 of Y + 1 gives 13Y + 14. An allocation start month earlier than the
                        // purchase month is rejected; the same month passes.
                        if (txtngay_mua.dValue.Month + txtngay_mua.dValue.Year * 13 >
                            txtngay_kh0.dValue.Month + txtngay_kh0.dValue.Year * 13)
                        {
                            MessageBox.Show(1220, StartUp.SysObj, "Tháng tính phân bổ không được nhỏ hơn tháng tăng công cụ!", "Xac nhan nhap lieu",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtngay_kh0.Focus();
                            isError = true;
                        }
                    }

                    if (!isError && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["dvt"].ToString().Trim()))
                    {
                        MessageBox.Show(4230, StartUp.SysObj, "Chưa vào đơn vị tính!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtdvt.Focus();
                        isError = true;
                    }

                    if (!isError && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_kh"].ToString().Trim()))
                    {
                        MessageBox.Show(1235, StartUp.SysObj, "Chưa vào tài khoản phân bổ!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txttk_kh.IsFocus = true;
                        isError = true;
                    }

                    if (!isError)
                    {
                        // A detail grid with no lines is rejected and the cursor is sent to the
                        // grid's first cell.
                        if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                        {
                            isError = true;
                            MessageBox.Show(1251, StartUp.SysObj, "Chưa vào chi tiết CCDC!", "Xac nhan nhap lieu",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Focus();
                            GrdCt.ActiveCell = ((Infragistics.Windows.DataPresenter.DataRecord)
                                GrdCt.Records[0]).Cells[0];
                        }
                    }

                    if (!isError)
                    {
                        // Lines are checked in view order, and the first line missing ma_cc or
                        // ma_bpcc stops the scan; i doubles as the grid record index used to place
                        // the cursor.
                        for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                        {
                            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_cc"].ToString().Trim()))
                            {
                                MessageBox.Show(3260, StartUp.SysObj, "Chưa vào số thẻ công cụ!", "Xac nhan nhap lieu",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                TabInfo.SelectedIndex = 0;
                                GrdCt.ActiveCell = ((Infragistics.Windows.DataPresenter.DataRecord)GrdCt.Records[i]).Cells["ma_cc"];
                                GrdCt.Focus();
                                isError = true;
                                break;
                            }
                            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_bpcc"].ToString().Trim()))
                            {
                                MessageBox.Show(3560, StartUp.SysObj, "Chưa vào Mã bpsd !", "Xac nhan nhap lieu",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                TabInfo.SelectedIndex = 0;
                                GrdCt.ActiveCell = ((Infragistics.Windows.DataPresenter.DataRecord)GrdCt.Records[i]).Cells["ma_bpcc"];
                                GrdCt.Focus();
                                isError = true;
                                break;
                            }
                        }
                    }

                    if (!isError)
                    {
                        if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                        {
                            // Lines with an empty ngay_ct are dropped from table 1 here, and
                            // AcceptChanges makes each removal final; i is stepped back so it
                            // keeps matching the grid record of the lines that follow. A line
                            // without tk_cp is reported, but the loop carries on.
                            int i = -1;
                            foreach (DataRowView o in StartUpTrans.DsTrans.Tables[1].DefaultView)
                            {
                                DataRow row = o.Row;
                                i++;
                                if (string.IsNullOrEmpty(o.Row["ngay_ct"].ToString().Trim()))
                                {
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove(row);
                                    StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                                    i--;
                                    continue;
                                }

                                if (string.IsNullOrEmpty(o.Row["tk_cp"].ToString().Trim()))
                                {
                                    MessageBox.Show(3289, StartUp.SysObj, "Chưa vào tk chi phí!", "Xac nhan nhap lieu",
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    GrdCt.ActiveCell = ((Infragistics.Windows.DataPresenter.DataRecord)GrdCt.Records[i]).Cells["tk_cp"];
                                    GrdCt.Focus();
                                    isError = true;
                                }
                            }
                        }
                        // If dropping the undated lines left table 1 empty, the save stops and
                        // SenKey is called with Alt+1 and then Enter.
                        if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                        {
                            MessageBox.Show(3260, StartUp.SysObj, "Chưa nhập số thẻ công cụ!", "Xac nhan nhap lieu",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            isError = true;
                            WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D1);
                            WinAPISenkey.SenKey(ModifierKeys.None, Key.Enter);
                        }

                        // GrdCtgt lines whose ten_ptkt is empty are removed before saving.
                        if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                        {
                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[2].DefaultView.Count; i++)
                            {
                                DataRowView o = StartUpTrans.DsTrans.Tables[2].DefaultView[i];
                                DataRow row = o.Row;

                                if (string.IsNullOrEmpty(o.Row["ten_ptkt"].ToString().Trim()))
                                {
                                    StartUpTrans.DsTrans.Tables[2].Rows.Remove(row);
                                    StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                                }
                            }
                        }
                    }


                    if (!isError)
                    {
                        // ngay_kh0 is stored without its time part when the date control holds a
                        // value. tinh_kh becomes 1 only for kieu_kh "1" with more than zero
                        // periods; kieu_kh "2" gives 0 whatever so_ky_kh holds.
                        if (txtngay_kh0.dValue != DateTime.MinValue) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_kh0"] = txtngay_kh0.dValue.Date;
                        if (((XamComboEditor)txtkieu_kh).Value.ToString().Equals("1") && txtso_ky_kh.nValue > 0)
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_kh"] = 1;
                        else
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_kh"] = 0;

                        // These three update the live rows in place and must run before the copies
                        // below, which take ItemArray snapshots of those rows.
                        UpdateTen(StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
                        UpdateThongtincc(StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
                        Updatectcc(StartUpTrans.DsTrans.Tables[1]);

                        DataTable tblCtBpcc = NewRowCtbpcc();
                        // Clone: bỏ dữ liệu, cung table
                        DataTable tblCtCc = StartUpTrans.DsTrans.Tables[1].Clone();
                        DataTable ctcc = StartUpTrans.DsTrans.Tables[2].Clone();

                        string ma_cc_me = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_cc_me"].ToString();

                        foreach (DataRowView dv in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            var newR = tblCtCc.NewRow();
                            newR.ItemArray = dv.Row.ItemArray;
                            newR["ma_cc_me"] = ma_cc_me;
                            newR["ngay_tg"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_mua"];
                            newR["nam"] = NgayTC.GetYearOfDate(txtngay_mua.dValue);
                            newR["ky"] = NgayTC.GetPeriodOfDate(txtngay_mua.dValue);
                            newR["tang_giam"] = 1;
                            newR["ma_tg_cc"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_tg_cc"];
                            tblCtCc.Rows.Add(newR);
                        }

                        foreach (DataRowView dv in StartUpTrans.DsTrans.Tables[2].DefaultView)
                        {
                            var newR = ctcc.NewRow();
                            newR.ItemArray = dv.Row.ItemArray;
                            newR["ma_cc_me"] = ma_cc_me;
                            ctcc.Rows.Add(newR);
                        }

                        // For Edit, StartUp.DeleteVoucher is called with the current key before
                        // anything is written back.
                        if (currActionTask == ActionTask.Edit)
                            StartUp.DeleteVoucher(StartUp.currSqlTableKey);

                        // When the header has a search column, SetStrSearch fills it on a one-row
                        // copy of the view, and the result is written back to the live row.
                        if (StartUpTrans.DsTrans.Tables[0].Columns.Contains("search"))
                        {
                            DataTable dtTemp = StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable();

                            LorlaNor.SysFunc.SetStrSearch(StartUp.SysObj, StartUp.sqlTableName, ref dtTemp);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["search"] = dtTemp.Rows[0]["search"].ToString().Trim();
                        }

                        // Sau khi add xong, cập nhật thêm dmcc vào bảng, rồi thực hiện tiếp.
                        LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName,
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row, StartUp.SysObj);

                        // Cập nhật năm SX
                        var cmdNamSx = new SqlCommand("UPDATE dmcc SET nam_sx = NULL WHERE ma_cc_me = @ma_cc_me AND nam_sx = 0");
                        // A stored nam_sx of 0 for this code is set to NULL in the database right
                        // after the header insert.
                        cmdNamSx.Parameters.Add("@ma_cc_me", SqlDbType.VarChar).Value = ma_cc_me;
                        SysO.ExcuteNonQuery(cmdNamSx);

                        // The header is written before these uploads, so a failed upload returns
                        // with the header already sent and the form still open in edit mode; the
                        // three uploads stop at the first one that fails.
                        if (!SmVoucherLib.DataProvider.UpLoadDataTable(StartUp.SysObj, StartUp.sqlTableCTName, tblCtCc))
                        {
                            MessageBox.Show(1265, StartUp.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        if (!SmVoucherLib.DataProvider.UpLoadDataTable(StartUp.SysObj, StartUp.sqlTableCTCTName, ctcc))
                        {
                            MessageBox.Show(1270, StartUp.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        if (!SmVoucherLib.DataProvider.UpLoadDataTable(StartUp.SysObj, StartUp.sqlTableCTBPName, tblCtBpcc))
                        {
                            MessageBox.Show(1270, StartUp.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        // Edit mode is switched off before Close, so OnClosing sees IsEditMode
                        // false through the binding and closes without asking to discard.
                        KbccEditMode.Value = false;
                        FrmFXCC.currActionTask = ActionTask.None;

                        Close();

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void Updatectcc(DataTable tbl)
        {

            // The header's ngay_kh0 and tien_cl, the latter normalised to a decimal first, are
            // copied onto each table-1 row; the six amount columns are rewritten through
            // Parsedecimal so blanks and DBNull become 0, ma_cc is trimmed and so_ct is padded by
            // StartUp.PadLeftSo_ct.
            DataRowView r = dmccInfo.DefaultView[0];
            r["tien_cl"] = Parsedecimal(r["tien_cl"], 0);


            var gtr = r["ngay_kh0"];
            var tien_cl = r["tien_cl"];
            foreach (DataRow drow in tbl.Rows)
            {
                drow["ngay_kh"] = gtr;
                drow["tien_cl"] = tien_cl;
                drow["ma_nv"] = drow["ma_nv"] == null ? "" : drow["ma_nv"].ToString();

                decimal gtcc = Parsedecimal(drow["nguyen_gia"], 0);
                decimal gtkhdken = Parsedecimal(drow["gt_da_kh"], 0);
                decimal gtkh = Parsedecimal(drow["gt_kh_ky"], 0);
                decimal gtkhdkho = Parsedecimal(drow["gt_da_kh0"], 0);
                decimal gttang = Parsedecimal(drow["gt_tang"], 0);
                decimal gtgiam = Parsedecimal(drow["gt_giam"], 0);
                drow["nguyen_gia"] = gtcc;
                drow["gt_da_kh"] = gtkhdken;
                drow["gt_kh_ky"] = gtkh;
                drow["gt_da_kh0"] = gtkhdkho;
                drow["gt_tang"] = gttang;
                drow["gt_giam"] = gtgiam;

                drow["ma_cc"] = drow["ma_cc"].ToString().Trim();
                drow["so_ct"] = StartUp.PadLeftSo_ct(drow["so_ct"]);
            }
        }

        /// <summary>
        ///Hàm cập nhật số lượng công cụ
        /// </summary>
        private void UpdateThongtincc(DataRowView r)
        {
            // so_luong becomes the sum of sl_cc over table 1's rows, e.g. lines of 2 and 3 give 5;
            // a nam_sx of 0 or one that does not parse becomes DBNull.
            if (r == null) return;
            DataTable dtCt = StartUpTrans.DsTrans.Tables[1];
            IEnumerable<DataRow> enumerable = dtCt.Rows.Cast<DataRow>();
            decimal total = enumerable.Sum(x => Parsedecimal(x["sl_cc"], 0));
            r["so_luong"] = total;
            if (Parsedecimal(r["nam_sx"], 0) == 0) r["nam_sx"] = DBNull.Value;
        }

        /// <summary>
        ///Hàm cập nhật tên loại, tên nh_cc, ...
        /// </summary>
        private void UpdateTen(DataRowView r)
        {
            // Copies both-language names from the dmnhomcc row whose nh_cc matches and the
            // dmkieupb row whose kieu_pb matches kieu_kh, comparing trimmed text; a code with no
            // match leaves the names as they were.
            if (r == null) return;
            string nh_cc = r["nh_cc"].ToString().Trim();
            string kieu_kh = r["kieu_kh"].ToString().Trim();
            DataRow drNhCc = Dmnhcc.Rows.Cast<DataRow>().FirstOrDefault(x => x["nh_cc"].ToString().Trim() == nh_cc);
            DataRow drPb = Dmkieupb.Rows.Cast<DataRow>().FirstOrDefault(x => x["kieu_pb"].ToString().Trim() == kieu_kh);

            if (drNhCc != null)
            {
                r["ten_nh_cc"] = drNhCc["ten_nh_cc"];
                r["ten_nh_cc2"] = drNhCc["ten_nh_cc2"];
            }
            if (drPb != null)
            {
                r["ten_kieu_pb"] = drPb["ten_kieu_pb"];
                r["ten_kieu_pb2"] = drPb["ten_kieu_pb2"];
            }

        }
        DataTable _dmkieupb = null;
        DataTable Dmkieupb
        {
            get
            {
                // Loaded from dmkieupb on first use and cached for the life of the form, so later
                // reads do not see database changes.
                if (_dmkieupb != null) return _dmkieupb;
                var sqlCmd = new SqlCommand("SELECT * FROM dmkieupb");
                DataSet ds = StartUp.SysObj.ExcuteReader(sqlCmd);
                _dmkieupb = ds.Tables[0].Copy();
                return _dmkieupb;
            }
        }

        DataTable _dmnhcc = null;
        DataTable Dmnhcc
        {
            get
            {
                // Loaded from dmnhomcc on first use and cached for the life of the form, like
                // Dmkieupb.
                if (_dmnhcc != null) return _dmnhcc;
                var sqlCmd = new SqlCommand("SELECT * FROM dmnhomcc");
                DataSet ds = StartUp.SysObj.ExcuteReader(sqlCmd);
                _dmnhcc = ds.Tables[0].Copy();
                return _dmnhcc;
            }
        }
        public decimal Parsedecimal(object obj, decimal defaultvalue)
        {
            // Converts with decimal.TryParse on ToString() under the current culture. A failed
            // parse sets the out value to 0, so defaultvalue takes effect only when obj is null;
            // DBNull, whose text is empty, yields 0. Every call in this form passes 0 as the
            // default.
            decimal dc = defaultvalue;
            decimal.TryParse((obj == null ? defaultvalue.ToString() : obj.ToString()), out dc);
            return dc;
        }

        private bool GrdCtgt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            // Adds a blank GrdCtgt line and reports whether the add succeeded.
            return NewRowCtctcc();
        }
        #endregion


        #region Event Handler

        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (KbccEditMode.Value)
            {
                // Ctrl+N appends a copy of the last line and makes it the active record; key state
                // is read from Keyboard, not from e.
                if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    NewRowCtdmcc(true);
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                }
            }
        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!KbccEditMode.Value) return;
            switch (e.Key)
            {
                case Key.F4:
                    // F4 first puts the grid in edit mode; if focus then sits in an autocomplete
                    // box whose value fails CheckLostFocus, no line is added. Otherwise the new
                    // line is a copy of the last one and the cursor goes to its ma_cc cell.
                    GrdCt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.StartEditMode);

                    if (Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                    {
                        var temp = Keyboard.FocusedElement as TextBoxAutoComplete;
                        var tbo = temp.ParentControl;
                        if (!tbo.CheckLostFocus()) return;
                    }
                    NewRowCtdmcc(true);
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = ((DataRecord)GrdCt.ActiveRecord).Cells["ma_cc"];
                    break;
                case Key.F8:
                    if (MessageBox.Show(1275, StartUp.SysObj, "Có xóa dòng ghi hiện thời không?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        return;
                    var r = GrdCt.ActiveRecord as DataRecord;
                    if (r != null)
                    {
                        int newIndex = 0;
                        int index = 0;

                        newIndex = r.Index;
                        // Deleting the only line first adds a blank one, so GrdCt keeps at least
                        // one line.
                        if (r.Index == 0)
                        {
                            if (GrdCt.Records.Count == 1)
                                GrdCt_AddNewRecord(null, null);
                        }
                        else if (r.Index == GrdCt.Records.Count - 1)
                        {
                            newIndex = r.Index - 1;
                        }

                        index = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;

                        // The pending edit is discarded, then the DataRow behind the record is
                        // removed and AcceptChanges drops it outright rather than leaving it in
                        // Deleted state, which would block GrdCt_EditModeEnded.
                        GrdCt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (index < 0) return;

                        // The row is taken from the record's own data item, whatever the view's
                        // order.
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove((r.DataItem as DataRowView).Row);
                        StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                        // Focus lands on the last remaining record, not on the neighbour of the
                        // deleted one.
                        if (GrdCt.Records.Count > 0) GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];

                    }
                    break;

            }
        }

        private void GrdCtgt_KeyDown(object sender, KeyEventArgs e)
        {
            if (!KbccEditMode.Value) return;
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // Ctrl+N adds a GrdCtgt line only when no line has a blank ten_ptkt; if the active
                // line is blank the key is swallowed, otherwise the first blank line is activated
                // at Background priority and nothing is added.
                if (GrdCtgt.ActiveRecord != null && ((GrdCtgt.ActiveRecord as DataRecord).Cells["ten_ptkt"].Value).ToString().Trim() == "")
                {
                    e.Handled = true;
                    return;
                }
                foreach (Record rr in GrdCtgt.Records)
                {
                    DataRecord r = (DataRecord)rr;
                    if (r == null) continue;
                    if (((r).Cells["ten_ptkt"].Value).ToString().Trim() == "")
                    {
                        e.Handled = true;
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            GrdCtgt.ActiveRecord = rr;
                        }));
                        return;
                    }
                }
                NewRowCtctcc();
                GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
            }

            // Ctrl+Tab commits the grid edit and moves focus to the Save button.
            if (Keyboard.IsKeyDown(Key.Tab) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                GrdCtgt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);
                ((ToolBarButton)Toolbar.FindName("btnSave")).Focus();
                e.Handled = true;
            }

        }

        private void GrdCtgt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!KbccEditMode.Value) return;

            switch (e.Key)
            {
                case Key.F4:
                    // F4 applies the same autocomplete check as in GrdCt; in addition an active
                    // NotEmptyField cell must hold a non-blank value, and the blank-ten_ptkt rule
                    // of Ctrl+N applies before the new line is added and its ten_ptkt cell
                    // activated.
                    GrdCtgt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.StartEditMode);

                    if (Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                    {
                        var temp = Keyboard.FocusedElement as TextBoxAutoComplete;
                        var tbo = temp.ParentControl;
                        if (!tbo.CheckLostFocus()) return;
                    }
                    else if (GrdCtgt.ActiveCell != null)
                    {
                        if (GrdCtgt.ActiveCell.Field.GetType().Equals(typeof(NotEmptyField)))
                        {
                            if (GrdCtgt.ActiveCell.Value == DBNull.Value || string.IsNullOrEmpty(GrdCtgt.ActiveCell.Value.ToString().Trim()))
                                return;
                        }
                    }

                    if ((GrdCtgt.ActiveRecord != null) && ((GrdCtgt.ActiveRecord as DataRecord).Cells["ten_ptkt"].Value).ToString().Trim() == "")
                    {
                        e.Handled = true;
                        break;
                    }

                    foreach (Record rr in GrdCtgt.Records)
                    {
                        DataRecord r1 = (DataRecord)rr;
                        if (r1 == null) continue;
                        if (((r1).Cells["ten_ptkt"].Value).ToString().Trim() == "")
                        {
                            e.Handled = true;
                            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                GrdCtgt.ActiveRecord = rr;
                            }));
                            return;
                        }
                    }
                    
                    NewRowCtctcc();
                    GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
                    GrdCtgt.ActiveCell = ((DataRecord)GrdCtgt.ActiveRecord).Cells["ten_ptkt"];
                    break;
                case Key.F8:
                    if (MessageBox.Show(1280, StartUp.SysObj, "Có xóa dòng ghi hiện thời không?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        break;
                    }
                    var r = GrdCtgt.ActiveRecord as DataRecord;
                    if (r != null)
                    {
                        int newIndex = 0;
                        int index = 0;

                        // F8 mirrors GrdCt: the only line is replaced by a blank one first,
                        // pending edits are discarded, the backing row is removed with
                        // AcceptChanges, and the last record becomes active.
                        if (r.Index == 0)
                        {
                            if (GrdCtgt.Records.Count == 1)
                                GrdCtgt_AddNewRecord(null, null);

                            newIndex = r.Index;
                        }
                        else if (r.Index > 0)
                        {
                            newIndex = r.Index - 1;
                        }

                        index = GrdCtgt.ActiveCell == null ? 0 : GrdCtgt.ActiveCell.Field.Index;

                        GrdCtgt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (index < 0) return;

                        StartUpTrans.DsTrans.Tables[2].Rows.Remove((r.DataItem as DataRowView).Row);
                        StartUpTrans.DsTrans.Tables[2].AcceptChanges();

                        if (GrdCtgt.Records.Count > 0) GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];

                    }
                    break;

            }
        }


        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            // After a grid delete, pending GrdCtgt edits are committed and focus moves to Save
            // once the dispatcher reaches Background priority.
            GrdCtgt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                ((ToolBarButton)Toolbar.FindName("btnSave")).Focus();
            }));
        }

        private void GrdCtgt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            // Same handling as GrdCt_RecordDelete: commit GrdCtgt edits, then focus Save at
            // Background priority.
            GrdCtgt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                ((ToolBarButton)Toolbar.FindName("btnSave")).Focus();
            }));
        }

        /// <summary>
        ///Hàm ghi chú
        /// </summary>
        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // In edit mode Alt+Enter inserts a line break at the caret and moves the caret past
            // it, while a plain Enter sends focus to Save instead of adding a line; the else pairs
            // with the inner if, so outside edit mode keys pass through untouched.
            if (KbccEditMode.Value)
                if (Keyboard.IsKeyDown(Key.Return) && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
                {
                    TextBox txtboxCalss = sender as TextBox;

                    txtboxCalss.SelectedText = Environment.NewLine;
                    txtboxCalss.SelectionStart = txtboxCalss.SelectionStart + Environment.NewLine.Length;
                    txtboxCalss.SelectionLength = 0;
                    e.Handled = true;
                }
                else if (Keyboard.IsKeyDown(Key.Return))
                {
                    ((ToolBarButton)Toolbar.FindName("btnSave")).Focus();
                    e.Handled = true;
                }
        }

        /// <summary>
        /// Kiểm tra Loại công cụ
        /// </summary>
        private void txtloai_cc_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Copies the type name for the current language from the chosen lookup row into the
            // header row; with no lookup row the name is left as it was.
            if (txtloai_cc.RowResult != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0][StartUpTrans.M_LAN.Equals("V") ? "ten_loai" : "ten_loai2"] = txtloai_cc.RowResult[StartUpTrans.M_LAN.Equals("V") ? "ten_loai" : "ten_loai2"];
            }
        }


        /// <summary>
        /// Kiểm tra lý do tăng
        /// </summary>
        private void txtma_tg_cc_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // When a reason is chosen, its name is copied to the header only while base.M_LAN is
            // "V"; if exactly one detail line exists and its dien_giai is blank, the header's
            // ten_tg_cc then becomes that line's dien_giai.
            if (txtma_tg_cc.RowResult != null)
            {
                if (base.M_LAN.Equals("V"))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0][StartUpTrans.M_LAN.Equals("V") ? "ten_tg_cc" : "ten_tg_cc2"] = txtma_tg_cc.RowResult[StartUpTrans.M_LAN.Equals("V") ? "ten_tg_cc" : "ten_tg_cc2"];
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 1 && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["dien_giai"].ToString().Trim()))
                    StartUpTrans.DsTrans.Tables[1].DefaultView[0]["dien_giai"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0][StartUpTrans.M_LAN.Equals("V") ? "ten_tg_cc" : "ten_tg_cc"];
            }
        }

        private void txtnh_cc3_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Leaving this field switches the input language to vi-VN, then calls SenKey with
            // Alt+1 and with Enter.
            InputLanguageManager.Current.CurrentInputLanguage = new CultureInfo("vi-VN"); WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D1);
            WinAPISenkey.SenKey(ModifierKeys.None, Key.Enter);
        }

        private void txtghi_chu_LostFocus(object sender, RoutedEventArgs e)
        {
            WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D1);
        }


        private void txtso_hieu_cc_GotFocus(object sender, RoutedEventArgs e)
        {
            // An empty so_hieu_cc takes the trimmed ma_cc_me when the field is entered, and its
            // text is then selected.
            if (string.IsNullOrEmpty(txtso_hieu_cc.Text.Trim()))
                txtso_hieu_cc.Text = txtma_cc_me.Text.Trim();
            txtttp_GotFocus(sender, e);
        }
        private void Numeric_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selection is queued at Background priority so it runs after the focus change has
            // finished; only a NumericTextBox that is in edit mode has its text selected, and any
            // exception is logged.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    if (sender != null)
                        if (((sender as NumericTextBox).IsInEditMode))
                            (sender as NumericTextBox).SelectAll();
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }));
        }

        /// <summary>
        ///Hàm sự kiện FormClosing
        /// </summary>
        private void FormMain_Closing(object sender, CancelEventArgs e)
        {
            // While StartUp.currActionTask is anything but None, closing calls RollbackMadm for
            // the list table; outside edit mode the close is never cancelled here.
            if (StartUp.currActionTask != ActionTask.None)
                SysFunc.RollbackMadm(StartUp.SysObj, StartUp.sqlTableName);
            if (!(KbccEditMode.Value)) e.Cancel = false;
        }
        private void txtngay_kh0_LostFocus(object sender, RoutedEventArgs e)
        {
            // An unset ngay_dvsd, read as DateTime.MinValue, takes ngay_kh0 when the latter is
            // left; a date already set is kept.
            if (txtngay_dvsd.dValue == DateTime.MinValue)
            {
                txtngay_dvsd.Value = txtngay_kh0.Value;
            }
        }


        private void txtso_ky_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only a changed period count recomputes gt_kh_ky from nguyen_gia.
            if (txtso_ky_kh.OldValue != txtso_ky_kh.nValue)
                Update_theo_gt_kh_ky(true);
        }
        private void txtnam_sx_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtnam_sx.SelectAll();
        }

        private void txtttp_GotFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                (sender as TextBox).SelectAll();
            }));

        }

        private void GrdCt_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void txtngay_kh1_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {

        }

        private void UpdateThoiGiamInfo(DataRow r)
        {
            // Stamps today's date, the time as HH:mm:ss and the current user into both the giam
            // and thoi columns; the matching *0 columns are filled only when empty or zero, so the
            // first stamp survives later ones.
            r["date_giam"] = r["date_thoi"] = DateTime.Now.Date;
            r["time_giam"] = r["time_thoi"] = (DateTime.Now).ToString("HH:mm:ss");
            r["user_id_giam"] = r["user_id_thoi"] = StartUp.SysObj.UserInfo.Rows[0]["user_id"];
            r["user_name_giam"] = r["user_name_thoi"] = StartUp.SysObj.UserInfo.Rows[0]["user_name"];

            if (r["date_giam0"] == null || r["date_giam0"] == DBNull.Value) r["date_giam0"] = r["date_giam"];
            if (r["time_giam0"] == null || r["time_giam0"].ToString().Trim() == "") r["time_giam0"] = r["time_giam"];
            if (r["user_id_giam0"] == null || Parsedecimal(r["user_id_giam0"], 0) == 0) r["user_id_giam0"] = r["user_id_giam"];
            if (r["user_name_giam0"] == null || r["user_name_giam0"].ToString().Trim() == "") r["user_name_giam0"] = r["user_name_giam"];

            if (r["date_thoi0"] == null || r["date_thoi0"] == DBNull.Value) r["date_thoi0"] = r["date_thoi"];
            if (r["time_thoi0"] == null || r["time_thoi0"].ToString().Trim() == "") r["time_thoi0"] = r["time_thoi"];
            if (r["user_id_thoi0"] == null || Parsedecimal(r["user_id_thoi0"], 0) == 0) r["user_id_thoi0"] = r["user_id_thoi"];
            if (r["user_name_thoi0"] == null || r["user_name_thoi0"].ToString().Trim() == "") r["user_name_thoi0"] = r["user_name_thoi"];

        }

        private void FormMain_PreviewKeyUp(object sender, KeyEventArgs e)
        {

        }

        private void txtkieu_kh_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Không tính nếu đang xem
            if (FrmFXCC.currActionTask == ActionTask.View)
                return;

            if (txtkieu_kh.Value == null)
                return;
            // Tinh_ngay_kt_kh returns by itself for kieu_kh "2", so the end date is only
            // recomputed for other values.
            Tinh_ngay_kt_kh();

            string svalue = txtkieu_kh.Value.ToString();
            // Value "2" fixes so_ky_kh at 2, locks it and takes it out of the tab order, then
            // recomputes gt_kh_ky = nguyen_gia / 2, e.g. 1000 gives 500. Any other value unlocks
            // the field.
            if (svalue == "2")  // Tinh tay
            {
                txtso_ky_kh.IsReadOnly = true;
                txtso_ky_kh.IsTabStop = false;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ky_kh"] = 2;
                Update_theo_gt_kh_ky(true);
            }
            else
            {
                txtso_ky_kh.IsReadOnly = false;
                txtso_ky_kh.IsTabStop = true;
            }
        }
        private void FormMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            // Up or Down pressed on kieu_kh sets its Tag to false; any other key anywhere on the
            // form sets it back to true. IsEnterToPassObject reads this flag.
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                    if (e.OriginalSource == this.txtkieu_kh || e.Source == this.txtkieu_kh)
                    {
                        this.txtkieu_kh.Tag = false;
                    }
                    else
                        break;
                    break;
                default:
                    this.txtkieu_kh.Tag = true;
                    break;
            }
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // For kieu_kh the answer is its Tag: false right after Up or Down on the combo, true
            // after any other key; other controls follow the base rule.
            if (sender == txtkieu_kh)
            {
                return (bool)txtkieu_kh.Tag;
            }
            else
                return base.IsEnterToPassObject(sender);
        }

        private void txtngay_kh0_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Tinh_ngay_kt_kh();
        }

        private void txtso_ky_kh_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Tinh_ngay_kt_kh();
        }
        private void Tinh_ngay_kt_kh()
        {
            // Không tính nếu đang set giá trị
            if (txtkieu_kh.Value == null)
                return;
            if (FrmFXCC.currActionTask == ActionTask.View)
                return;
            if (txtkieu_kh.Value.ToString().Trim() == "2")
                return;


            if (txtngay_kh0.Value == null || txtngay_kh0.Value == DBNull.Value) return;
            DateTime ngay_kh = txtngay_kh0.dValue;
            int sokyphanbo = (int)txtso_ky_kh.nValue;
            if (isloaded)
                txtngay_kt_kh.Value = ngay_kh.AddMonths(sokyphanbo).AddDays(-1);
        }



        public void SetRowColorByTag(XamDataGrid oBrowse, string ColumnTag, string ArrValue, System.Windows.Media.Color color, Boolean IsBold)
        {
            // Builds a DataRecordCellArea style based on the grid's current one, or on the
            // Office2k7Blue theme style when none is set, with one DataTrigger per
            // semicolon-separated value: when the record's ColumnTag field equals that value the
            // foreground takes color and, with IsBold, the font turns bold. For "1;3" two triggers
            // are added. The new style replaces the grid's previous one.
            System.Windows.Style style = oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;
            System.Windows.Style newStyle = new System.Windows.Style(typeof(Infragistics.Windows.DataPresenter.DataRecordCellArea));
            if (style == null)
            {
                newStyle.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
            }
            else
            {
                newStyle.BasedOn = style;
            }

            // The path runs from the cell area itself through Record.DataItem, so each trigger
            // reads the column of the row behind its record.
            System.Windows.Data.Binding bnTag = new System.Windows.Data.Binding("Record.DataItem." + ColumnTag);
            bnTag.RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.Self);
            System.Windows.Setter stcolors = new System.Windows.Setter(System.Windows.Controls.Control.ForegroundProperty, new System.Windows.Media.SolidColorBrush(color));
            System.Windows.Setter stBold = new System.Windows.Setter(System.Windows.Controls.Control.FontWeightProperty, System.Windows.FontWeights.Bold);


            string[] Arrvalue = ArrValue.Split(';');
            System.Windows.DataTrigger[] triggernew = new System.Windows.DataTrigger[Arrvalue.Length];
            for (int i = 0; i < Arrvalue.Length; i++)
            {
                triggernew[i] = new System.Windows.DataTrigger();
                triggernew[i].Binding = bnTag;
                triggernew[i].Value = Arrvalue[i];
                triggernew[i].Setters.Add(stcolors);
                if (IsBold)
                {
                    triggernew[i].Setters.Add(stBold);
                }
                //set condition into style
                newStyle.Triggers.Add(triggernew[i]);
            }
            try
            {

                oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = newStyle;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void Update_theo_gt_kh_ky(bool tinh)
        {
            // With tinh true, gt_kh_ky becomes nguyen_gia / so_ky_kh through SysFunc.Round with
            // M_ROUND, e.g. 1200 over 12 gives 100; with zero periods, or with tinh false, the
            // current gt_kh_ky is written back unchanged. Nothing happens in View.
            if (FrmFXCC.currActionTask == ActionTask.View)
                return;

            decimal gtkh = txtgt_kh_ky.nValue;
            decimal kydk = txtso_ky_kh.nValue;

            if (tinh)
            {

                if (kydk != 0)
                    gtkh = LorlaNor.SysFunc.Round((txtnguyen_gia.nValue) / kydk, StartUpTrans.M_ROUND);
                txtgt_kh_ky.Value = gtkh;
            }
        }

        private void Tinh_theo_sl_cc()
        {
            if (FrmFXCC.currActionTask == ActionTask.View)
                return;
            // gt_cl is nguyen_gia minus gt_da_kh on the header fields, e.g. 1000 - 400 = 600.
            txtgt_cl.nValue = txtnguyen_gia.nValue - txtgt_da_kh.nValue;
        }


        private void txttien_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving gt_kh_ky with a new value keeps the typed amount; leaving any other amount
            // field recomputes gt_cl, and a changed nguyen_gia also recomputes gt_kh_ky.
            if (sender == txtgt_kh_ky && txtgt_kh_ky.OldValue != txtgt_kh_ky.nValue)
            {
                //gt kh tay
                Update_theo_gt_kh_ky(false);
            }
            else
            {
                Tinh_theo_sl_cc();
                if (sender == txtnguyen_gia && txtnguyen_gia.OldValue != txtnguyen_gia.nValue)
                    Update_theo_gt_kh_ky(true);
            }
        }

        private void GrdCt_GotFocus(object sender, RoutedEventArgs e)
        {
            DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            // When the grid gains focus while it holds a single line with no ma_cc yet, that line
            // is filled from the header: quantity 1, tk_cp, ma_bpht, ma_vv, the four amounts,
            // ngay_ct and so_ct. A line that already has a ma_cc is left alone.
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 1)
            {
                DataRowView rview = StartUpTrans.DsTrans.Tables[1].DefaultView[0];
                if (rview["ma_cc"].ToString().Trim() == "")
                {
                    rview["sl_cc"] = 1;
                    rview["tk_cp"] = r["tk_cp"];
                    rview["ma_bpht"] = r["ma_bpht"];
                    rview["ma_vv"] = r["ma_vv"];
                    rview["nguyen_gia"] = r["nguyen_gia"];
                    rview["gt_da_kh"] = r["gt_da_kh"];
                    rview["gt_cl"] = r["gt_cl"];
                    rview["gt_kh_ky"] = r["gt_kh_ky"];


                    rview["ngay_ct"] = r["ngay_ct"];
                    rview["so_ct"] = r["so_ct"];
                }

            }
        }

        private bool CheckValid_ma_cc()
        {
            // Kiễm tra trùng thẻ
            var rows = StartUpTrans.DsTrans.Tables[1].Rows.Cast<DataRow>().Select(x => x["ma_cc"].ToString()).Where(y => y != "");
            // Card numbers are compared as untrimmed strings with empty values left out; A, B, A
            // gives 3 values but 2 distinct ones, which counts as a duplicate.
            var S = rows.ToArray();
            var SF = rows.ToArray().Distinct();

            if (S.Length != SF.Count())
            {
                MessageBox.Show(190,
                StartUp.SysObj, "Trùng thẻ công cụ!",
                      "Xac nhan nhap lieu", MessageBoxButton.OK,
                      MessageBoxImage.Asterisk);
                return false;
            }

            // Kiễm tra trùng mã của mã cc khác
            var ma_cc_me = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_cc_me"].ToString().Trim();
            var l_mccs = string.Join(",", S);
            
            // The remaining card numbers are sent comma-joined, e.g. "A,B", to CheckFxcc_ma_cc
            // together with ma_cc_me; any row in its first result table means another code already
            // uses one of them, while no result table or an empty one counts as valid.
            SqlCommand sqlCmd = new SqlCommand("CheckFxcc_ma_cc");
            sqlCmd.CommandType = CommandType.StoredProcedure;
            sqlCmd.Parameters.Add("@Ma_cc_me", SqlDbType.VarChar).Value = ma_cc_me;
            sqlCmd.Parameters.Add("@List_cc", SqlDbType.VarChar).Value = l_mccs;
            DataSet dsTrungcc = StartUp.SysObj.ExcuteReader(sqlCmd);
            if (dsTrungcc.Tables.Count == 0) return true;
            if (dsTrungcc.Tables[0].Rows.Count == 0) return true;
            MessageBox.Show(130,
                StartUp.SysObj, "Trùng thẻ công cụ của mã công cụ khác!",
                      "Xac nhan nhap lieu", MessageBoxButton.OK,
                      MessageBoxImage.Asterisk);
            return false;
        }

        #endregion // public method Event Handler


        private void TabInfor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Focus lại bang sau khi đã vẽ xong form
            int idx = TabInfor.SelectedIndex;

            // Switching to the tab with index 1 focuses txtSo_bbbg once the dispatcher reaches
            // Background priority.
            if (idx == 1)
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    txtSo_bbbg.Focus();
                }));

        }

        private void txtnh_cc_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Trường hợp tự gõ vào mà không đc chính xác, do cũ dùng keepFocus để gắn. Giờ phải gán lại
            if (txtnh_cc.RowResult != null)
            {
                // Shows the picked group's name for the current language; with no lookup row the
                // label is cleared.
                if (StartUpTrans.M_LAN == "V") lblTen_nh_cc.Text = txtnh_cc.RowResult["ten_nh_cc"].ToString();
                else lblTen_nh_cc.Text = txtnh_cc.RowResult["ten_nh_cc2"].ToString();
            }
            else
                lblTen_nh_cc.Text = "";
        }

        private void txttk_cp_LostFocus(object sender, RoutedEventArgs e)
        {
            // When the header's tk_cp changes, each table-1 row still holding the old account
            // takes the new one, while rows given a different account keep it: old A and new B
            // turns A lines into B and leaves C lines. OldValue then moves to the new text so the
            // next change compares against it.
            var old = txttk_cp.OldValue.Trim();
            var tex = txttk_cp.Text.Trim();
            if (txttk_cp.IsDataChanged)
            {
                foreach (DataRow row in StartUpTrans.DsTrans.Tables[1].DefaultView.Table.Rows)
                {
                    if (row["tk_cp"].ToString().Trim() == old)
                        row["tk_cp"] = tex;
                }
                txttk_cp.OldValue = tex;
            }
        }
    }

}
