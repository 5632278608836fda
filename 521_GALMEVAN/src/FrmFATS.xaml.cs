/*
 * Loads and edits one record held in StartUpTrans.DsTrans: table 0's first row drives the main
 * layout, tables 1 and 2 fill two detail grids, and, outside the "KBTS" menu, tables 4, 6, 7 and 8
 * fill further tab grids. The constructor stores the action task in the shared static
 * FormTrans.currActionTask, so it must run before the Loaded handler, which branches on that task.
 * The Loaded handler fetches shared binding objects, binds IsEditMode to KbtsEditMode, and sets up
 * tabs and summaries. It then prepares the row for View, Edit, Copy or Add and defers the final
 * refresh to idle time. OnClosing reads the bound IsEditMode to decide whether to ask before
 * discarding changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Infragistics.Windows.DataPresenter;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using JalroTra;
using SmDefine;
using SmVoucherLib;
using System.Collections.Generic;
using System.Windows.Threading;
using SmErrorLib;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Data;
using LordeVik;
using System.Windows.Media.Effects;
using LorlaNor;

namespace GALMEVAN
{
    /// <summary>
    /// Interaction logic for FrmFATS.xaml
    /// </summary>
    public partial class FrmFATS : FormTrans
    {
        /// <summary>
        /// Static, so every open form shares these objects; each form's Loaded handler assigns them
        /// again from FormMain's resources, and other code reads them through the class.
        /// </summary>
        public static CodeValueBindingObject KbtsEditMode;
        public static CodeValueBindingObject GiamtsEditMode;
        public static CodeValueBindingObject TamdungEditMode;
        public static CodeValueBindingObject ThoikcEditMode;
        public static CodeValueBindingObject DctsEditMode;
        public static CodeValueBindingObject TanggttsEditMode;
        public static CodeValueBindingObject GiamgttsEditMode;
        CodeValueBindingObject IsCheckedSua_kh_ky;
        CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// M_IP_SL and M_IP_TIEN get their Text from the system options of the same names when the
        /// form loads.
        /// </summary>
        public static CodeValueBindingObject M_IP_SL;
        public static CodeValueBindingObject M_IP_TIEN;

        /// <summary>
        /// Set to true only as the last step of the deferred idle callback in the Loaded handler.
        /// It stays false if that handler returns early for an empty View or throws.
        /// </summary>
        private bool isloaded = false;
        private DataTable _dmkieukh = null;
        private DataTable _dmnhts = null;
        private TabItem olditem = null;
        private Dictionary<string, object> ItemList = new Dictionary<string, object>();
        public FrmFATS(ActionTask acTask)
            : base()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FormTrans_Loaded);
            Closing += delegate(object s, CancelEventArgs e) { IsClosing = true; };
            FormTrans.currActionTask = acTask;
            // int.Parse throws if M_ROUND is not an integer. The result goes into a static that
            // every voucher form shares, so the latest form constructed sets it.
            SmVoucherLib.StartUpTrans.M_ROUND = int.Parse(JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND").ToString()); // so le cho tien
            // Without braces, the if governs only the next statement, so the help id is set just
            // when the menu type is not "KBTS".
            if (StartUp.Menu_type != "KBTS")
            ContextHelp.SetHelpId(this, "GALMEVAN_frm_TDTS");
            // The masks allow a sign. txttong_sl takes up to 12 integer digits and 3 decimals, and
            // txtso_ky_kh takes up to 3 integer digits and no decimals.
            txttong_sl.SetValue(XamMaskedEditor.MaskProperty, "{double:-12.3}");
            txtso_ky_kh.SetValue(XamMaskedEditor.MaskProperty, "{double:-3.0}");
        }

        /// <summary>
        /// All setup runs inside one try. If a step throws, the error is logged and the steps after
        /// it are skipped, so the form can be left partly set up.
        /// </summary>
        void FormTrans_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                #region Unchanged

                // These objects come from FormMain's resources, so they are shared across forms.
                // M_IP_SL, M_IP_TIEN and Voucher_Lan0 below come from this form's own resources.
                KbtsEditMode = (CodeValueBindingObject)FormMain.FindResource("KbtsEditMode");
                GiamtsEditMode = (CodeValueBindingObject)FormMain.FindResource("GiamtsEditMode");
                TamdungEditMode = (CodeValueBindingObject)FormMain.FindResource("TamdungEditMode");
                ThoikcEditMode = (CodeValueBindingObject)FormMain.FindResource("ThoikcEditMode");
                DctsEditMode = (CodeValueBindingObject)FormMain.FindResource("DctsEditMode");
                TanggttsEditMode = (CodeValueBindingObject)FormMain.FindResource("TanggttsEditMode");
                GiamgttsEditMode = (CodeValueBindingObject)FormMain.FindResource("GiamgttsEditMode");
                IsCheckedSua_kh_ky = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_kh_ky");
                M_IP_SL = (CodeValueBindingObject)FindResource("M_IP_SL");
                M_IP_SL.Text = JalroTra.StartupBase.SysObj.GetOption("M_IP_SL").ToString();
                M_IP_TIEN = (CodeValueBindingObject)FindResource("M_IP_TIEN");
                M_IP_TIEN.Text = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();

                Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
                // Voucher_Lan0 is true only when the language code M_LAN is "V".
                Voucher_Lan0.Value = StartUpTrans.M_LAN.Equals("V");
                
                //--------------- ADD -----------------------

                Binding binding = new Binding("Value");
                // With this one-way binding, IsEditMode follows KbtsEditMode.Value. Setting that
                // value in the switch below turns edit mode on or off, and OnClosing reads the
                // result.
                binding.Source = KbtsEditMode;
                binding.Mode = BindingMode.OneWay;
                SetBinding(IsEditModeProperty, binding);

                // Max length from server
                txtten_ts.MaxLength = ListFunc.GetLengthColumn(StartUp.TableFields, "ten_ts");
                txtten_ts2.MaxLength = ListFunc.GetLengthColumn(StartUp.TableFields, "ten_ts2");

                // A View with no row returns before any grid is bound or the toolbar is set up,
                // and isloaded stays false.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0 && FormTrans.currActionTask == ActionTask.View)
                {
                    return;
                }

                // Trims the key value of the first row, so "TS01  " becomes "TS01" before it
                // reaches the bound text box.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    StartUpTrans.DsTrans.Tables[0].Rows[0][StartUp.SqlTableKey] = StartUpTrans.DsTrans.Tables[0].Rows[0][StartUp.SqlTableKey].ToString().Trim();

                GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView; // Main TAB
                GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView; // Sub tab Kháº¥u hao
                GrdCtgt.DataSource = StartUpTrans.DsTrans.Tables[2].DefaultView; // Sub tab Phï¿½n bï¿½? chi phï¿½
                
                // Hide and disable edit cell TG Voucher Tang TS
                if (StartUp.Menu_type == "KBTS")
                {
                    // Under the "KBTS" menu the sua_kh_ky checkbox and its label show and six tabs
                    // collapse. The grids for tables 4, 6, 7 and 8 are bound only in the else
                    // branch.
                    chkSua_kh_ky.Visibility = Visibility.Visible;
                    lblTb_kbts.Visibility = Visibility.Visible;
                    lblTb_tdts.Visibility = Visibility.Collapsed;

                    TabGiamts.Visibility = Visibility.Collapsed;
                    tabTamdung.Visibility = Visibility.Collapsed;
                    tabThoikc.Visibility = Visibility.Collapsed;
                    tabDcts.Visibility = Visibility.Collapsed;
                    tabTanggtts.Visibility = Visibility.Collapsed;
                    tabGiamgtts.Visibility = Visibility.Collapsed;
                }
                else
                {
                    chkSua_kh_ky.Visibility = Visibility.Collapsed;
                    lblTb_kbts.Visibility = Visibility.Collapsed;
                    lblTb_tdts.Visibility = Visibility.Visible;

                    GrdCtTamdung.DataSource = StartUpTrans.DsTrans.Tables[4].DefaultView; // Tam ngung
                    GrdCtDcts.DataSource = StartUpTrans.DsTrans.Tables[6].DefaultView; // Sua thong tin
                    GrdCtTanggtts.DataSource = StartUpTrans.DsTrans.Tables[7].DefaultView; // Tăng gia trị
                    GrdCtGiamgtts.DataSource = StartUpTrans.DsTrans.Tables[8].DefaultView; // Giam gia trị
                    // When kieu_kh of the first row trims to "2", the value increase and decrease
                    // tabs are hidden, but their grids stay bound to tables 7 and 8.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0 && StartUpTrans.DsTrans.Tables[0].Rows[0]["kieu_kh"].ToString().Trim() == "2")
                    {
                        tabTanggtts.Visibility = Visibility.Collapsed;
                        tabGiamgtts.Visibility = Visibility.Collapsed;
                    }

                    SetRowColorByTag(GrdCtDcts, "ts0", "1", Color.FromRgb(0, 0, 0), true);
                }

                // Each summary counts so_ct values in the grid's first field layout, with a label
                // chosen by M_LAN. If a grid has no field layout, the index throws and the outer
                // catch ends the setup.
                SummaryDefinition mySummary = new SummaryDefinition();
                mySummary.StringFormat = StartUpTrans.M_LAN.Equals("V") ? "Tổng cộng:" : "Total:";
                mySummary.SourceFieldName = "so_ct";
                mySummary.Calculator = SummaryCalculator.Count;
                GrdCt.FieldLayouts[0].SummaryDefinitions.Add(mySummary);
                
                // Tăng gia tri
                SummaryDefinition mySummarytggt = new SummaryDefinition();
                mySummarytggt.StringFormat = StartUpTrans.M_LAN.Equals("V") ? "Tổng cộng:" : "Total:";
                mySummarytggt.SourceFieldName = "so_ct";
                mySummarytggt.Calculator = SummaryCalculator.Count;
                GrdCtTanggtts.FieldLayouts[0].SummaryDefinitions.Add(mySummarytggt);

                // Giam gia tri
                SummaryDefinition mySummarytgggt = new SummaryDefinition();
                mySummarytgggt.StringFormat = StartUpTrans.M_LAN.Equals("V") ? "Tổng cộng:" : "Total:";
                mySummarytgggt.SourceFieldName = "so_ct";
                mySummarytgggt.Calculator = SummaryCalculator.Count;
                GrdCtGiamgtts.FieldLayouts[0].SummaryDefinitions.Add(mySummarytgggt);

                switch (FormTrans.currActionTask)
                {
                    case ActionTask.View:
                        // In View, edit mode is turned off and Toolbar.IsQL is set, so the form
                        // opens read-only.
                        KbtsEditMode.Value = false;
                        Toolbar.IsQL = true;
                        var btnPrint = Toolbar.FindName("btnPrint") as ToolBarButton;
                        btnPrint.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)delegate ()
                        {
                            
                });
                        break;
                    case ActionTask.Edit:
                        // In Edit, edit mode is on only under the "KBTS" menu. kieu_kh starts
                        // read-only and is unlocked below only when CheckKHTS returns 0 for the
                        // card number.
                        KbtsEditMode.Value = StartUp.Menu_type == "KBTS" ? true : false;
                        txtkieu_kh.IsReadOnly = true;
                        // Keeps the trimmed so_the_ts as ma_ts_old. When CheckDeleteListDmts
                        // returns 0 for it, the code box is locked and focus goes to
                        // txtma_tra_cuu. Otherwise the code box stays editable and gets focus.
                        StartUp.ma_ts_old = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_the_ts"].ToString().Trim();
                        if (StartUp.CheckDeleteListDmts(StartUp.ma_ts_old) == 0)
                        {
                            txtma_ts.IsReadOnly = true;
                            txtma_tra_cuu.Focus();
                        }
                        else
                        {
                            txtma_ts.IsReadOnly = false;
                            txtma_ts.Focus();
                        }
                        if (StartUp.CheckKHTS(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_the_ts"].ToString()) == 0)
                        {
                            txtkieu_kh.IsReadOnly = false;
                        }
                        break;
                    case ActionTask.Copy:
                        KbtsEditMode.Value = StartUp.Menu_type == "KBTS" ? true : false;
                        // Runs only when option M_AUTO_LIST_NUM is "1". An IncreaseCode result
                        // replaces the copied key only if it is non-empty and fits
                        // txtma_ts.MaxLength. If the key is still blank after that, GetNewMadm
                        // supplies one. Otherwise the copied key is kept.
                        if (JalroTra.StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            // The filter needs a non-empty currSqlTableKey and a DmdmInfo row
                            // whose ma_dm matches sqlTableName and whose increase_type is 2.
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && JalroTra.StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = " + 2).Length > 0)
                            {
                                string prefix = LorlaNor.SysFunc.IncreaseCode(JalroTra.StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                if (!string.IsNullOrEmpty(prefix) && prefix.Length <= txtma_ts.MaxLength) StartUpTrans.DsTrans.Tables[0].DefaultView[0][StartUp.SqlTableKey] = prefix;
                            }
                            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0][StartUp.SqlTableKey].ToString().Trim()))
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0][StartUp.SqlTableKey] = LorlaNor.SysFunc.GetNewMadm(JalroTra.StartupBase.SysObj, StartUp.sqlTableName); // NewAuto with dmdm
                        }

                        #region Khoi tao null cac gia tri ngay gio nguoi thay doi va nguoi thao tac
                        DataRowView rowView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                        // Dates and user ids become DBNull and times and names become empty
                        // strings. This must run before the copy into the "0" fields below, so
                        // those fields are blank as well.
                        rowView["date_giam"] = rowView["date_thoi"] = System.DBNull.Value;
                        rowView["time_giam"] = rowView["time_thoi"] = "";
                        rowView["user_id_giam"] = rowView["user_id_thoi"] = System.DBNull.Value;
                        rowView["user_name_giam"] = rowView["user_name_thoi"] = "";
                        #endregion

                        #region Khoi tao du lieu ngay gio nguoi thay doi va nguoi thao tac cho tiêu đề tab
                        rowView["date_giam0"] = rowView["date_giam"];
                        rowView["time_giam0"] = rowView["time_giam"];
                        rowView["user_id_giam0"] = rowView["user_id_giam"];
                        rowView["user_name_giam0"] = rowView["user_name_giam"];
                        rowView["date_thoi0"] = rowView["date_thoi"];
                        rowView["time_thoi0"] = rowView["time_thoi"];
                        rowView["user_id_thoi0"] = rowView["user_id_thoi"];
                        rowView["user_name_thoi0"] = rowView["user_name_thoi"];
                        #endregion

                        // Empties every table from index 3 up, so a copy carries only the main row
                        // and the rows of tables 1 and 2.
                        for (int i = 3; i < StartUpTrans.DsTrans.Tables.Count; i++)
                        {
                            StartUpTrans.DsTrans.Tables[i].Rows.Clear();
                        }
                        txtma_ts.Focus();
                        break;
                    case ActionTask.Add:
                        // Add builds the new rows through these three helpers before it sets edit
                        // mode and focuses the code box.
                        NewRowDmts();
                        NewRowCtDmts(true);
                        NewRowCtctts();

                        KbtsEditMode.Value = StartUp.Menu_type == "KBTS" ? true : false;
                        txtma_ts.Focus();
                        break;
                }
                // Without braces, only InitToolbar depends on the menu type. ChangeLanguage always
                // runs.
                if (StartUp.Menu_type != "KBTS")
                InitToolbar();
                ChangeLanguage();
                // Queued at ApplicationIdle, so this runs after the bindings above have filled the
                // controls. The handlers are called directly with null event arguments to refresh
                // the fields that depend on them.
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)delegate()
                {
                    txtkieu_kh_ValueChanged(null, null);
                    // The unit field is enabled only for Add or Copy, judged by
                    // StartUp.currActionTask.
                    txtMa_dvcs.IsEnabled = StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy;

                    txtma_tg_ts.SearchInit();
                    txtma_giam_ts_PreviewLostFocus(txtma_tg_ts, null);
                    txtnh_ts.SearchInit();
                    txtnh_ts_PreviewLostFocus(txtnh_ts, null);

                    // Show tên trên title form
                    if (FormTrans.currActionTask == ActionTask.Edit || FormTrans.currActionTask == ActionTask.View)
                    {
                        // For Edit or View, the title gains code and name, for example "Title,
                        // TS01 - Name". The name comes from ten_ts when M_LAN is "V" and from
                        // ten_ts2 otherwise.
                        if (StartUpTrans.M_LAN == "V") Title = string.Format("{0}, {1} - {2}", Title.Trim(), txtma_ts.Text.Trim(), txtten_ts.Text.Trim());
                        else Title = string.Format("{0}, {1} - {2}", Title.Trim(), txtma_ts.Text.Trim(), txtten_ts2.Text.Trim());
                    }

                    // A null IsChecked counts as unchecked, so the shared flag is true only when
                    // the checkbox is checked.
                    IsCheckedSua_kh_ky.Value = chkSua_kh_ky.IsChecked.GetValueOrDefault() && chkSua_kh_ky.IsChecked != null ? true : false;
                    // Set last, so isloaded turns true only after every deferred step above has
                    // run.
                    isloaded = true;
                });



                #endregion Unchanged
            }
            catch (Exception ex)
            {
                // Any exception in the handler is passed to ErrorLog.CatchMessage instead of
                // escaping the Loaded event.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Outside edit mode the window closes without a prompt. In edit mode the dialog defaults
        /// to No. Yes calls V_Huy and lets the close go ahead, and any other answer cancels it,
        /// whatever the Escape check set before.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            IsClosing = true;
            if (IsEditMode)
            {
                if (Keyboard.IsKeyDown(Key.Escape)) e.Cancel = true;
                if (ExMessageBox.Show(1175, FormTrans.SysO, "Hủy bỏ các thay đổi?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    V_Huy();
                    e.Cancel = false;
                }
                else e.Cancel = true;
            }
        }
    }
}
