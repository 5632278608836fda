/*
 * Shows one fixed-asset record and its detail tables, and lets the user add, copy, edit and save
 * it. LoadData runs the FATSCD_DataForEdit procedure into the shared DataSet ds. Table 0 keeps a
 * permanent placeholder row at index 0 next to the current record, and a recid RowFilter picks the
 * row the panels bind to. Toolbar clicks and function keys go through DoAction. When
 * StartUp.IsKBTS is set, DoAction runs the form's own new/copy/edit/save flows, and otherwise it
 * hands the action to the component in the selected tab. SetMode sets the toolbar state for each
 * mode, and Save writes the master row and its detail tables.
 */
using Infragistics.Windows.DataPresenter;
using SmDefine;
using SmVoucherLib;
using JalroTra;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Markup;
using LorlaNor;
using LordeVik;
using System.Data;
using System.Data.SqlClient;
using FATSCD.Componentes;

namespace FATSCD
{
    /// <summary>
    /// Interaction logic for frmmain.xaml
    /// </summary>
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Set to true at the start of every Save call, before any validation or write, so a caller
        /// can read it even when the save fails.
        /// </summary>
        internal bool IsChanged = false;
        /// <summary>
        /// Tracks which asset key is current and answers the navigation questions (top, bottom,
        /// previous, next) that drive the toolbar buttons.
        /// </summary>
        private DataManager _datamanager = null;
        /// <summary>
        /// Shared data for every panel. Table 0 is the master row bound to the info panels, and
        /// tables 1 to 4 feed the parts, adjustment, transfer and pause grids, as set up in
        /// Form_Loaded.
        /// </summary>
        internal DataSet ds = null;
        /// <summary>
        /// Starts at None, so the first SetMode call with a real mode always goes past its
        /// same-mode check.
        /// </summary>
        private ActionTask _mode = ActionTask.None;

        /// <summary>
        /// In the designer only InitializeComponent runs, so _datamanager stays null and no mode is
        /// set.
        /// </summary>
        internal FrmMain(DataManager dataManager, ActionTask mode)
        {
            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            _datamanager = dataManager;

            // SetMode returns at once when mode equals the current _mode, so passing None here
            // leaves the toolbar as XAML defines it.
            SetMode(mode);            

            SetTabHeader();
        }

        /// <summary>
        /// When IsVie is false, tabs four to eight get English header text; otherwise the header
        /// text from the markup stays.
        /// </summary>
        private void SetTabHeader()
        {
            if (IsVie)
                return;

            (tabdctginfo.Header as TextBlock).Text = "4. Adjust asset";
            (tabDcts.Header as TextBlock).Text = "5. Transfer of assets";
            (tabTamdung.Header as TextBlock).Text = "6. Depreciation pause";
            (TabGiamts.Header as TextBlock).Text = "7. Asset reduction";
            (tabThoikc.Header as TextBlock).Text = "8. Stop depreciating";
        }

        internal ActionTask Mode
        {
            get
            {
                return _mode;
            }
        }

        /// <summary>
        /// Fills ds for the key so_the_ts. Row 0 of table 0 is a placeholder that this method adds
        /// once and never removes; the loaded record goes after it, and the detail tables are
        /// replaced from the procedure's result.
        /// </summary>
        private void LoadData(string so_the_ts)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            // Keeps the key as loaded, so a later edit that changes the code still knows which
            // stored record to replace.
            maininfo.ma_ts_old = so_the_ts.Trim();

            SqlCommand sc = new SqlCommand("exec [FATSCD_DataForEdit] @so_the_ts");

            sc.Parameters.Add("@so_the_ts", SqlDbType.Char).Value = so_the_ts;

            DataSet dataset = Sql.ExcuteReader(sc);

            DataTable dtDmts = null;

            // On the first call ds is created as a schema-only clone of the result, plus one
            // placeholder row whose so_the_ts and recid are both NONE. Navigation filters on that
            // row while the real rows are being swapped.
            if(ds == null)
            {
                ds = dataset.Clone();

                dtDmts = ds.Tables[0];

                var row = dtDmts.NewRow();

                row["chk_sua_nh_ts"] = false;
                row["chk_sua_tk_ts"] = false;
                row["chk_sua_tk_kh"] = false;

                row["so_the_ts"] = row["recid"] = "NONE";

                dtDmts.Rows.Add(row);
            }

            // When no record exists for the key, a blank row keyed by so_the_ts is appended.
            // Earlier rows are not removed here, which is why SwitchData first deletes rows with a
            // blank recid.
            if (dataset.Tables[0].Rows.Count == 0)
            {
                dtDmts = ds.Tables[0];

                var row = dtDmts.NewRow();

                row["chk_sua_nh_ts"] = false;
                row["chk_sua_tk_ts"] = false;
                row["chk_sua_tk_kh"] = false;

                row["so_the_ts"] = row["recid"] = so_the_ts;

                dtDmts.Rows.Add(row);

            }
            else
            {
                if (dtDmts == null) dtDmts = ds.Tables[0];

                // Removes every row after the placeholder before the returned record is added, so
                // table 0 holds at most two rows in this branch.
                while (dtDmts.Rows.Count > 1)
                    dtDmts.Rows.RemoveAt(1);

                if (dataset.Tables[0].Rows.Count > 0)
                    dtDmts.Rows.Add(dataset.Tables[0].Rows[0].ItemArray);

                else
                {
                    DataRow drnew = dtDmts.NewRow();

                    drnew["chk_sua_nh_ts"] = false;
                    drnew["chk_sua_tk_ts"] = false;
                    drnew["chk_sua_tk_kh"] = false;

                    drnew["so_the_ts"] = (so_the_ts);

                    dtDmts.Rows.Add(drnew);
                }

                // Each detail table present in both sets is cleared and refilled from the new
                // result. Only the tables that exist on both sides are touched.
                for (int index = 1; index < dataset.Tables.Count && index < ds.Tables.Count; index++)
                {
                    DataTable dt = ds.Tables[index];
                    dt.Rows.Clear();

                    dt.Merge(dataset.Tables[index], true);
                }                
            }
        }

        /// <summary>
        /// Gets every button click on the form, because Form_Loaded registers it for
        /// ButtonBase.ClickEvent. Clicks that do not come from a ToolBarButton are ignored.
        /// </summary>
        private void OnToolBarClicked(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == null)
                return;

            ToolBarButton btn = e.OriginalSource as ToolBarButton;

            if (btn == null)
                return;

            DataTable dt = null;

            // Table 0 is the master table, the one whose view the navigation cases refilter around
            // each reload.
            if (ds.Tables.Count > 0)
                dt = ds.Tables[0];

         
            switch (btn.Name)
            {
                case "btnNew":
                    DoAction("F4");
                    break;

                case "btnTop":
                    // Each move case follows the same order. The data manager moves first, then
                    // the filter switches to the placeholder row (recid NONE), then LoadData
                    // replaces the record row, and last the filter switches to the new key. This
                    // way the bound view never points at a row that is being removed.
                    if (_datamanager.IsTop())
                        return;
                    _datamanager.MoveTop();
                    dt.DefaultView.RowFilter = string.Format("recid = '{0}'", dt.Rows[0]["so_the_ts"].ToString());
                    LoadData(_datamanager.So_the_ts);
                    dt.DefaultView.RowFilter = string.Format("recid = '{0}'", _datamanager.So_the_ts);

                    SetNavigationButtonState();
                    break;

                case "btnPrevious":
                    if (!_datamanager.CanPrevious())
                        return;

                    _datamanager.MovePrevious();
                    dt.DefaultView.RowFilter = string.Format("recid = '{0}'", dt.Rows[0]["so_the_ts"].ToString());
                    LoadData(_datamanager.So_the_ts);
                    dt.DefaultView.RowFilter = string.Format("recid = '{0}'", _datamanager.So_the_ts);

                    SetNavigationButtonState();
                    break;

                case "btnNext":
                    if (!_datamanager.CanNext())
                        return;

                    _datamanager.MoveNext();
                    dt.DefaultView.RowFilter = string.Format("recid = '{0}'", dt.Rows[0]["so_the_ts"].ToString());
                    LoadData(_datamanager.So_the_ts);
                    dt.DefaultView.RowFilter = string.Format("recid = '{0}'", _datamanager.So_the_ts);

                    SetNavigationButtonState();
                    break;

                case "btnBottom":
                    if (_datamanager.IsBottom())
                        return;

                    _datamanager.MoveBottom();
                    dt.DefaultView.RowFilter = string.Format("recid = '{0}'", dt.Rows[0]["so_the_ts"].ToString());
                    LoadData(_datamanager.So_the_ts);
                    dt.DefaultView.RowFilter = string.Format("recid = '{0}'", _datamanager.So_the_ts);

                    SetNavigationButtonState();
                    break;


                case "btnEdit":
                    DoAction("F3");
                    break;
                case "btnView":
                    DoAction("F2");
                    break;
                case "btnDelete":
                    DoAction("F8");
                    break;
                case "btnSave":
                    DoAction("SAVE");
                    break;
                case "btnCopy":
                    DoAction("COPY");
                    break;

                case "btnCancel":

                    v_Huy();
                    break;

                // Feedback opens only when the registration table is present and its fixed cell
                // (row 12, column 1) reads true in any letter case. Otherwise a message box is
                // shown.
                case "btnFeedBack":
                    DataTable dreg = StartUp.SysObj.GetRegInfo();
                    var ok = (dreg != null) ? dreg.Rows[12][1].ToString().ToLower().Equals("true") : false;

                    if (ok)
                    {
                        string[] args = new string[] { StartUp.Menu_Id };
                        LorlaNor.SysFunc.CallModule("SMFeedBack.exe", args, Sys.Env.AppPath, StartUp.SysObj.M_ProcessName, StartUp.SysObj);
                    }
                    else
                        ExMessageBox.Show(-501, "Chương trình chưa được cấp bản quyền sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    break;

                case "btnHelp":
                    // Help is raised by sending an F1 key press, so whatever handles F1 in the
                    // program shows it.
                    Win32.SendKey(ModifierKeys.None, Key.F1);
                    break;

                case "btnPrint":
                    break;

                case "btnOptions":
                    break;

                case "btnCalculator":
                    System.Diagnostics.Process.Start("calc.exe");
                    break;

                default:

                    break;
            }
        }

        /// <summary>
        /// Save path for the form's own record: validate, write, then return to View. A failure at
        /// either step leaves the form in its current edit mode.
        /// </summary>
        private void v_Nhan()
        {
            if (!CheckValid())
                return;

            if (!Save())
                return;

            SetMode(ActionTask.View);
        }

        /// <summary>
        /// Starts a new record. SwitchData("") loads an empty key so a blank row is bound.
        /// IncreaseCode then proposes a code, defaults are filled in, and the form moves to Add
        /// mode.
        /// </summary>
        private void v_Moi()
        {
            SwitchData("");

            IncreaseCode();

            SetDefaultValue();

            SetMode(ActionTask.Add);

            InitFocus(ActionTask.Add);

        }
        /// <summary>
        /// Copy keeps the bound record's values and only replaces its code. Unlike the copy branch
        /// of Form_Loaded, it does not call EraseCopyValue.
        /// </summary>
        private void v_Copy()
        {
            IncreaseCode();
            SetMode(ActionTask.Copy);

            InitFocus(ActionTask.Copy);
        }

        private void v_Sua()
        {
            SetMode(ActionTask.Edit);

            InitFocus(ActionTask.Edit);

            // Records the key shown before editing. Save's Edit branch deletes the stored record
            // under this old key, so a code change does not leave the old record behind.
            maininfo.ma_ts_old = So_the_ts;
        }

        /// <summary>
        /// After the user confirms, RollbackMadm is called whatever the current mode, and the data
        /// manager's current record is reloaded in View mode. Answering anything but Yes keeps all
        /// edits.
        /// </summary>
        private void v_Huy()
        {
            if (ExMessageBox.Show(930, "Hủy bỏ các thay đổi?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;

            LorlaNor.SysFunc.RollbackMadm(StartUp.SysObj, StartUp.sqlTableName);
            SwitchData(_datamanager.So_the_ts);

            SetMode(ActionTask.View);
        }

        private void InitFocus(ActionTask mode)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            // Focus is posted at Background priority so it runs after the pending layout and
            // binding work from the mode change.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (mode != ActionTask.Edit)
                    maininfo.txtma_ts.Focus();

                maininfo.txtma_ts.Focus();

            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void SetNavigationButtonState()
        {
            // Navigation stays disabled while a record is being added, copied or edited, so the
            // bound row cannot be swapped under unsaved changes.
            toolbar.btnTop.IsEnabled = !IsInEditMode && !_datamanager.IsTop();
            toolbar.btnPrevious.IsEnabled = !IsInEditMode && _datamanager.CanPrevious();
            toolbar.btnNext.IsEnabled = !IsInEditMode && _datamanager.CanNext();
            toolbar.btnBottom.IsEnabled = !IsInEditMode && !_datamanager.IsBottom();

            SetTabColor();
        }

        /// <summary>
        /// Marks each tab header red and italic when that tab holds data, and black and normal
        /// otherwise. The transfer tab needs more than one row to count as filled, while the
        /// adjustment and pause tabs need more than zero.
        /// </summary>
        internal void SetTabColor()
        {
            if (dctginfo.GrdCt.DataSource != null && (dctginfo.GrdCt.DataSource as DataView).Count > 0)
                SetHeadeTexColor(tabdctginfo.Header as TextBlock, Brushes.Red);
            else
                SetHeadeTexColor(tabdctginfo.Header as TextBlock, Brushes.Black);


            if (dctsinfo.GrdCtDcts.DataSource != null && (dctsinfo.GrdCtDcts.DataSource as DataView).Count > 1)
                SetHeadeTexColor(tabDcts.Header as TextBlock, Brushes.Red);
            else
                SetHeadeTexColor(tabDcts.Header as TextBlock, Brushes.Black);


            if (tamdunginfo.GrdCtTamdung.DataSource != null && (tamdunginfo.GrdCtTamdung.DataSource as DataView).Count > 0)
                SetHeadeTexColor(tabTamdung.Header as TextBlock, Brushes.Red);
            else
                SetHeadeTexColor(tabTamdung.Header as TextBlock, Brushes.Black);


            if (giamtsinfo.txtma_giam_ts.Text.Trim() != "")
                SetHeadeTexColor(TabGiamts.Header as TextBlock, Brushes.Red);
            else
                SetHeadeTexColor(TabGiamts.Header as TextBlock, Brushes.Black);


            if ( thoikhinfo.txtngay_thoi_kh1.Value  != null && thoikhinfo.txtngay_thoi_kh1.Value  != DBNull.Value)
                SetHeadeTexColor(tabThoikc.Header as TextBlock, Brushes.Red);
            else
                SetHeadeTexColor(tabThoikc.Header as TextBlock, Brushes.Black);


        }

        /// <summary>
        /// The style is picked by comparing against the shared Brushes.Black instance, so any other
        /// brush, not only red, gives italic text.
        /// </summary>
        private void SetHeadeTexColor(TextBlock txt, Brush color)
        {
            txt.Foreground = color;
            if (color == Brushes.Black)
                txt.FontStyle = FontStyles.Normal;
            else
                txt.FontStyle = FontStyles.Italic;
        }

        /// <summary>
        /// Does nothing when the requested mode is already current, so the toolbar is only
        /// refreshed on an actual change. The new mode is stored before the navigation buttons are
        /// updated, because SetNavigationButtonState reads it through IsInEditMode.
        /// </summary>
        private void SetMode(ActionTask mode)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            if (_mode == mode)
                return;

            bool bRadio = (mode == ActionTask.Add) || (mode == ActionTask.Copy) || (mode == ActionTask.Edit);

            // Clears the pending depreciation-voucher selection on every mode change, so Save's
            // cthtts step only uses a selection made in the current mode.
            maininfo.DataChon = null;

            Title = StartUp.GetTitle(mode);

            // The KBTS edit flag is true only for Add, Copy or Edit while StartUp.IsKBTS is set.
            // The same value goes to the main, sub and parts panels.
            maininfo.KbtsEditMode.Value = bRadio && StartUp.IsKBTS;
            subinfo.KbtsEditMode.Value = bRadio && StartUp.IsKBTS;
            phutunginfo.KbtsEditMode.Value = bRadio && StartUp.IsKBTS;


            switch (mode)
            {
                case ActionTask.View:
                    toolbar.btnNew.IsEnabled = false;
                    // Edit is offered in View only when the data manager has a current item and
                    // the menu type is KBTS. The non-short-circuit & evaluates both sides.
                    toolbar.btnEdit.IsEnabled = _datamanager.HasItem & StartUp.Menu_type == "KBTS";

                    toolbar.btnSave.IsEnabled = false;
                    toolbar.btnCopy.IsEnabled = false;
                    toolbar.btnPrint.IsEnabled = false;
                    toolbar.btnCancel.IsEnabled = false;
                    break;

                case ActionTask.Edit:
                    toolbar.btnNew.IsEnabled = false;
                    toolbar.btnEdit.IsEnabled = false;
                    toolbar.btnSave.IsEnabled = true;
                    toolbar.btnCopy.IsEnabled = false;
                    toolbar.btnPrint.IsEnabled = false;
                    toolbar.btnCancel.IsEnabled = true;
                    break;

                case ActionTask.Add:
                    toolbar.btnNew.IsEnabled = false;
                    toolbar.btnEdit.IsEnabled = false;
                    toolbar.btnSave.IsEnabled = true;
                    toolbar.btnCopy.IsEnabled = false;
                    toolbar.btnPrint.IsEnabled = false;
                    toolbar.btnCancel.IsEnabled = true;
                    break;

                case ActionTask.Copy:
                    toolbar.btnNew.IsEnabled = false;
                    toolbar.btnEdit.IsEnabled = false;
                    toolbar.btnSave.IsEnabled = true;
                    toolbar.btnCopy.IsEnabled = false;
                    toolbar.btnPrint.IsEnabled = false;
                    toolbar.btnCancel.IsEnabled = true;
                    break;
            }

            _mode = mode;

            SetNavigationButtonState();
        }

        /// <summary>
        /// Sets the toolbar for the tab just selected, but only in View mode and only when not in
        /// KBTS mode. There, the selected tab's component handles F2, F3, F4 and F8.
        /// </summary>
        internal void OnTabChanged(ExTabItem tab)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            if (tab == null)
                return;

            if (StartUp.IsKBTS)
                return;

            DataView dv = null;
            var hasItem = true;

            if (tab == tabdctginfo)
            {
                dv = dctginfo.GrdCt.DataSource as DataView;
                // A tab whose grid has no DataView counts as having items. The transfer tab uses
                // the same more-than-one threshold as SetTabColor.
                hasItem = dv == null || dv.Count > 0;
            }

            if (tab == tabDcts)
            {
                dv = dctsinfo.GrdCtDcts.DataSource as DataView;
                hasItem = dv == null || dv.Count > 1;
            }

            if (tab == tabTamdung)
            {
                dv = tamdunginfo.GrdCtTamdung.DataSource as DataView;
                hasItem = dv == null || dv.Count > 0;
            }

           

            switch (_mode)
            {
                case ActionTask.View:
                    // New is offered only on the three grid tabs. Edit, view and delete are also
                    // offered on the stop-depreciation and reduction tabs, whenever hasItem is
                    // true.
                    toolbar.btnNew.IsEnabled = tab == tabdctginfo || tab == tabDcts	 || tab == tabTamdung;
                    toolbar.btnEdit.IsEnabled = hasItem && (tab == tabdctginfo || tab == tabDcts || tab == tabTamdung|| tab == tabThoikc || tab==TabGiamts);
                    toolbar.btnView.IsEnabled = hasItem && (tab == tabdctginfo || tab == tabDcts || tab == tabTamdung|| tab == tabThoikc || tab==TabGiamts);
                    toolbar.btnDelete.IsEnabled = hasItem && (tab == tabdctginfo || tab == tabDcts || tab == tabTamdung|| tab == tabThoikc || tab==TabGiamts);

                    toolbar.btnSave.IsEnabled = false;
                    toolbar.btnCopy.IsEnabled = false;
                    toolbar.btnPrint.IsEnabled = false;
                    toolbar.btnCancel.IsEnabled = false;
                    break;
            }

        }

        private bool IsInEditMode
        {
            get
            {
                return (Mode == ActionTask.Add) || (Mode == ActionTask.Copy) || (Mode == ActionTask.Edit);
            }
        }

        /// <summary>
        /// Loads the record for the opening mode and binds every panel. In Add mode the key is
        /// empty, so LoadData produces a blank row and the filter selects recid ''.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
             

            string so_the_ts = "";
            if (Mode != ActionTask.Add)

                so_the_ts = _datamanager.So_the_ts;           

            LoadData(so_the_ts);

            DataTable dt_Main = ds.Tables[0];

            // All four info panels share table 0's DefaultView, so this filter decides which
            // single row they all edit.
            dt_Main.DefaultView.RowFilter = string.Format("recid = '{0}'", so_the_ts);
           

            maininfo.DataContext = dt_Main.DefaultView;
            subinfo.DataContext = dt_Main.DefaultView;
            giamtsinfo.DataContext = dt_Main.DefaultView;
            thoikhinfo.DataContext = dt_Main.DefaultView;
           

            // Grid tables are bound by position: 1 parts, 2 adjustments, 3 transfers, 4 pauses.
            // The order of the procedure's result sets must match.
            phutunginfo.GrdCtgt.DataSource = ds.Tables[1].DefaultView;
            dctginfo.GrdCt.DataSource = ds.Tables[2].DefaultView;
            dctsinfo.GrdCtDcts.DataSource = ds.Tables[3].DefaultView;
            tamdunginfo.GrdCtTamdung.DataSource = ds.Tables[4].DefaultView;



            if (Mode == ActionTask.Add ||  Mode == ActionTask.Copy ||  Mode == ActionTask.Edit )
            {


                switch (Mode)
                {
                    case ActionTask.Add:
                        // Add proposes a code and fills defaults. Copy proposes a code and erases
                        // the history fields of the loaded record. Edit keeps the record as
                        // loaded.
                        IncreaseCode();
                        SetDefaultValue();
                        break;

                    case ActionTask.Copy:
                        IncreaseCode();
                        EraseCopyValue();
                        break;

                    case ActionTask.Edit:
                        break;
                }

                InitFocus(Mode);
            }

            // The click handler is attached at Background priority, after loading finishes.
            // Toolbar clicks before then reach no handler.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnToolBarClicked));
                SetNavigationButtonState();

                ChangeLanguage(SmVoucherLib.StartUpTrans.M_LAN, toolbar);

            }), System.Windows.Threading.DispatcherPriority.Background);          
        }

        /// <summary>
        /// Writes defaults into the first row of the main panel's view. It assumes the view is
        /// already filtered to the new blank row.
        /// </summary>
        private void SetDefaultValue()
        {

            DataRowView drv = (maininfo.DataContext as DataView)[0];

            drv["kieu_kh"] = 1;
            drv["ma_dvcs"] = StartUp.SysObj.M_ma_dvcs;
            drv["chk_sua_nh_ts"] = false;
            drv["chk_sua_tk_ts"] = false;
            drv["chk_sua_tk_kh"] = false;          
        }

        /// <summary>
        /// Prepares a copied asset. The adjustment, transfer and pause tables are emptied, and the
        /// purchase, reduction and stop-depreciation fields are blanked or set to DBNull. The parts
        /// table (index 1) is kept.
        /// </summary>
        private void EraseCopyValue()
        {
            maininfo.DataChon = null;

            DataTable dt_Main = ds.Tables[0];

            ds.Tables[2].Rows.Clear();
            ds.Tables[3].Rows.Clear();
            ds.Tables[4].Rows.Clear();

            DataRowView drv = dt_Main.DefaultView[0];

            drv["ds_ct_ht"] = drv["so_ct_mua"] = "";

            drv["ngay_mua"] = drv["ngay_dvsd"] = DBNull.Value;
            drv["ngay_giam"] = drv["ngay_kh1"] = drv["date_thoi0"] = drv["date_thoi"] = DBNull.Value;
            drv["time_thoi0"] = drv["time_thoi"] = DBNull.Value;
            drv["ly_do_thoi"] = drv["user_name_thoi0"] = drv["user_name_thoi"] = "";
            drv["ngay_kh1"] = drv["date_giam0"] = drv["date_giam"] = DBNull.Value;
            drv["time_giam0"] = drv["time_giam"] = DBNull.Value;
            drv["ma_giam_ts"] = drv["ly_do_giam"] = drv["so_ct"] = drv["user_name_giam0"] = drv["user_name_giam"] = "";
        }

        /// <summary>
        /// Proposes a code from the increase_type setting. Type 1 asks for a new code for the
        /// table. Type 2 derives one from the current key and keeps it only if it is non-empty and
        /// fits txtma_ts.MaxLength. Any other setting, or a rejected type 2 result, writes an empty
        /// code.
        /// </summary>
        private void IncreaseCode()
        {
            string madm = "";

            switch(StartUp.ListInfo["increase_type"].ToString().Trim())
            {
                case "1":
                    if (string.IsNullOrEmpty(madm))
                        madm = LorlaNor.SysFunc.GetNewMadm(StartUp.SysObj, StartUp.sqlTableName).Trim();
                    break;
                case "2":
                    string so_the_ts_new = LorlaNor.SysFunc.IncreaseCode(StartUp.SysObj, this._datamanager.So_the_ts.Trim(), StartUp.SqlTableKey, StartUp.sqlTableName).Trim();
                    if(!string.IsNullOrEmpty(so_the_ts_new) && so_the_ts_new.Length <= maininfo.txtma_ts.MaxLength)
                        madm = so_the_ts_new;
                    break;
            }            

            DataView dv = maininfo.DataContext as DataView;
            dv[0]["so_the_ts"] = madm;
        }

        /// <summary>
        /// Reloads the master row for so_the_ts. The filter first moves to the placeholder row.
        /// Rows with a blank recid, left by earlier new records, are then deleted, and after the
        /// reload the filter selects the new key.
        /// </summary>
        private void SwitchData(string so_the_ts)
        {
            DataTable dt_Main = ds.Tables[0];
            dt_Main.DefaultView.RowFilter = string.Format("recid = '{0}'", dt_Main.Rows[0]["so_the_ts"]);

            var rows = dt_Main.Rows.Cast<DataRow>().Where(x => string.IsNullOrWhiteSpace((string)x["recid"])).ToArray();

            foreach (DataRow r in rows)
                dt_Main.Rows.Remove(r);

            LoadData(so_the_ts);
            dt_Main.DefaultView.RowFilter = string.Format("recid = '{0}'", so_the_ts);
        }

        private bool CheckValid()
        {
            if(StartUp.IsKBTS)
                return CheckValid_kbts();

            return true;
        }

        /// <summary>
        /// If the focused control is an auto-complete text box (exact type only) with a parent,
        /// that parent's lost-focus check runs first, so a value still being typed is validated
        /// before the main panel checks.
        /// </summary>
        private bool CheckValid_kbts()
        {
            if (Keyboard.FocusedElement.GetType().Equals(typeof(JalroTra.TextBoxAutoComplete)))
            {
                var txt = Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete;
                if(txt.ParentControl != null)
                {
                    if (!txt.ParentControl.CheckLostFocus())
                        return false;
                }
            }

            if (!maininfo.CheckValid())
                return false;

            return true;
        }

        /// <summary>
        /// Read from the main panel's code text box, trimmed, not from the bound row. It reflects
        /// what the user has typed.
        /// </summary>
        internal string So_the_ts{
            get
            {
                return maininfo.txtma_ts.Text.Trim();
            }
        }

        /// <summary>
        /// Always returns true outside KBTS mode without writing anything. In KBTS mode it returns
        /// false at the first failing write, after showing a message.
        /// </summary>
        private bool Save()
        {
            IsChanged = true;

            if (StartUp.IsKBTS)
            {
                var dtctgt = (phutunginfo.GrdCtgt.DataSource as DataView);
                // Parts rows with a blank ten_ptkt are deleted from the grid view before the view
                // is copied, so they are not uploaded.
                var rs = dtctgt.Cast<DataRowView>().Where(x => x["ten_ptkt"].ToString().Trim() == "").ToArray();
                foreach (var r in rs)
                    r.Delete();

                // WHERE 1 = 0 returns no rows, only the column layout of the four tables. The
                // local ds declared here hides the form's field of the same name.
                var query = "SELECT * FROM dmts WHERE 1 = 0; SELECT * FROM ctdmts WHERE 1 = 0;" +
                     "SELECT * FROM ctbpts WHERE 1 = 0;" +
                     "SELECT * FROM cthtts WHERE 1 = 0;";

                var ds = Sql.ExcuteReader(query);

                var dtDmts = ds.Tables[0];
                var dtCtdmts = ds.Tables[1];
                var dtCtbpts = ds.Tables[2];
                var dtCthtts = ds.Tables[3];

                dtDmts.TableName = "dmts";
                dtCtdmts.TableName = "ctdmts";
                dtCtbpts.TableName = "ctbpts";

                var dtCtctts = dtctgt.ToTable();
                dtCtctts.TableName = "ctctts";

                var dtMainInfo = (maininfo.DataContext as DataView).ToTable();

                // Merging the bound row into the empty dmts table copies only the columns dmts
                // has; extra columns from the panel are ignored.
                dtDmts.Merge(dtMainInfo, true, MissingSchemaAction.Ignore);

                var drMainInfo = dtMainInfo.Rows[0];
                var drDmts = dtDmts.Rows[0];
                var drCtdmts = dtCtdmts.NewRow(); dtCtdmts.Rows.Add(drCtdmts);

                var so_the_ts = drDmts["so_the_ts"].ToString().Trim();

                // The cast requires ngay_mua to hold a DateTime. The purchase year and period
                // derived from it are stamped on the ctdmts and ctbpts rows.
                var ngay_mua = (DateTime)drDmts["ngay_mua"];
                var nguyen_gia = JalroTra.Sys.Data.ToDec(drDmts["nguyen_gia"]);
                var gt_da_kh = JalroTra.Sys.Data.ToDec(drDmts["gt_da_kh"]);
                var gt_cl = JalroTra.Sys.Data.ToDec(drDmts["gt_cl"]);
                var gt_kh_ky = JalroTra.Sys.Data.ToDec(drDmts["gt_kh_ky"]);

                var nam = LorlaNor.NgayTC.GetYearOfDate(ngay_mua);
                var ky = LorlaNor.NgayTC.GetPeriodOfDate(ngay_mua);

                drDmts["nguyen_gia"] = nguyen_gia;
                drDmts["gt_da_kh"] = gt_da_kh;
                drDmts["gt_cl"] = gt_cl;
                drDmts["gt_kh_ky"] = gt_kh_ky;

                drDmts["so_ct_mua"] = Func.PadLeftSo_ct(drDmts["so_ct_mua"]);
                drDmts["date"] = drDmts["date0"] = DateTime.Now.Date;

                drDmts["time"] = drDmts["time0"] = DateTime.Now.ToString("HH:mm:ss");
                drDmts["user_id"] = drDmts["user_id0"] = Sys.User.M_User_Id;
                drDmts["user_name"] = drDmts["user_name0"] = Sys.User.M_User_Name;


                drCtdmts["ts0"] = 1;
                drCtdmts["tang_giam"] = 1;
                // In Edit mode the existing history row id is reused: the smallest id with ts0 = 1
                // for the key. A new id is generated when not editing, or when the lookup gives 0.
                if (Mode == ActionTask.Edit)
                {
                    SqlCommand com = new SqlCommand("SELECT MIN(id) FROM ctdmts WHERE so_the_ts = @So_the_ts AND ts0 = 1");
                    com.Parameters.Add("@So_the_ts", SqlDbType.VarChar).Value = so_the_ts;

                    drCtdmts["id"] = Sql.ExcuteScalar(com);
                }
                if (Mode != ActionTask.Edit || JalroTra.Sys.Data.ToInt(drCtdmts["id"]) == 0)
                    drCtdmts["id"] = Func.GetCtdmtsID(drDmts["so_the_ts"].ToString().Trim());

                drCtdmts["ma_nv"] = "";
                drCtdmts["gt_tang"] = drCtdmts["gt_giam"] = 0;

                drCtdmts["so_the_ts"] = so_the_ts;
                drCtdmts["ngay_ct"] = drCtdmts["ngay_tg"] = drDmts["ngay_mua"];
                drCtdmts["so_ct"] = drDmts["so_ct_mua"];
                drCtdmts["nam"] = nam;
                drCtdmts["ky"] = ky;
                drCtdmts["ma_tg_ts"] = drDmts["ma_tg_ts"];
                drCtdmts["nguyen_gia"] = drDmts["nguyen_gia"];
                drCtdmts["gt_da_kh"] = drDmts["gt_da_kh"];
                drCtdmts["gt_cl"] = drDmts["gt_cl"];
                drCtdmts["gt_kh_ky"] = drDmts["gt_kh_ky"];

                drCtdmts["so_ky"] = drDmts["so_ky_kh"];
                drCtdmts["ngay_kh"] = drDmts["ngay_kh0"];

                drCtdmts["dien_giai"] = drMainInfo["ten_tg_ts"];

                // The ctbpts row is built by merging the finished dmts row, so it takes every
                // column name the two tables share, and then gets its own period fields.
                dtCtbpts.Merge(dtDmts, true, MissingSchemaAction.Ignore);
                var drnCtbpts = dtCtbpts.Rows[0];
                drnCtbpts["ts0"] = "1";
                drnCtbpts["nam"] = nam;
                drnCtbpts["ky"] = ky;
                drnCtbpts["ngay_kh"] = drDmts["ngay_kh0"];


                foreach (DataRow r in dtCtctts.Rows)
                    r["so_the_ts"] = so_the_ts;


                var kieu_kh = (int)JalroTra.Sys.Data.ToDec(drDmts["kieu_kh"]);

                // Depreciation is turned on only when the method has a count to work with. For
                // example, kieu_kh 1 with 36 periods in txtso_ky_kh gives tinh_kh 1, while kieu_kh
                // 2 with txttong_sl at 0 gives tinh_kh 0.
                if ((kieu_kh == 1 && maininfo.txtso_ky_kh.nValue > 0) || (kieu_kh == 2 && maininfo.txttong_sl.nValue > 0))
                    drDmts["tinh_kh"] = 1;
                else
                    drDmts["tinh_kh"] = 0;


                switch (Mode)
                {
                    case ActionTask.Add:
                        break;
                    case ActionTask.Copy:
                        break;

                    case ActionTask.Edit:
                        // Edit first deletes the stored record under its pre-edit key from
                        // ma_ts_old, then inserts fresh rows the same way Add and Copy do.
                        Func.DeleteVoucher(maininfo.ma_ts_old, true);
                        break;
                }

                LorlaNor.SysFunc.SetStrSearch(StartUp.SysObj, StartUp.sqlTableName, ref dtDmts);

                // Writes go in this order: dmts, ctbpts, ctdmts, then the parts table ctctts. A
                // write that fails shows a message and stops the save there.
                var r1 = LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, drDmts, StartUp.SysObj);
                if (r1 < 1)
                {
                    ExMessageBox.Show(1265, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                var r2 = LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableCTBPName, drnCtbpts, StartUp.SysObj,"id");
                if (r2 < 1)
                {
                    ExMessageBox.Show(1265, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                var r3 = NorvaVia.Manager.UpLoadDataTable(StartUp.SysObj, StartUp.sqlTableCTName, dtCtdmts);
                if (!r3)
                {
                    ExMessageBox.Show(1265, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                var r4 = NorvaVia.Manager.UpLoadDataTable(StartUp.SysObj, StartUp.sqlTableCTCTName, dtCtctts);
                if (!r4)
                {
                    ExMessageBox.Show(1270, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                // When voucher rows were chosen in the main panel, every cthtts row for the code
                // shown is deleted and the chosen rows are bulk-copied in under so_the_ts.
                if (maininfo.IsChonCtht)
                {

                    SqlCommand com = new SqlCommand("DELETE cthtts WHERE so_the_ts = @So_the_ts;");
                    com.Parameters.Add("@So_the_ts", SqlDbType.VarChar).Value = maininfo.txtma_ts.Text.Trim();
                    Sql.ExcuteNonQuery(com);

                    foreach (DataRow r in maininfo.DataChon.Rows)
                        r["so_the_ts"] = so_the_ts;

                    dtCthtts.TableName = "cthtts";

                    dtCthtts.Merge(maininfo.DataChon, true, MissingSchemaAction.Ignore);

                    Sql.ExcuteBulkCopy(dtCthtts);
                }

                // Points the data manager at the saved key, so navigation and Cancel work from the
                // new record.
                _datamanager.Update(so_the_ts);

                UpdateUI(dtCtdmts);
            }       

            return true;
        }

        private void UpdateUI(DataTable ctdmts )
        {
        }
        /// <summary>
        /// Closing during Add, Copy or Edit asks for confirmation, and anything but Yes cancels the
        /// close. Only Add rolls back the reserved code before closing.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            switch (Mode)
            {
                case ActionTask.Add:
                case ActionTask.Copy:
                case ActionTask.Edit:
                    if (ExMessageBox.Show(930, "Hủy bỏ các thay đổi?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                    {
                        e.Cancel = true;
                        return;
                    }
                    if (Mode == ActionTask.Add)
                        LorlaNor.SysFunc.RollbackMadm(StartUp.SysObj, StartUp.sqlTableName);
                    break;
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Single entry point for toolbar and key actions. Each action runs only when its toolbar
        /// button is enabled, so shortcuts follow the same rules as clicks. DRILLDOWN menus allow
        /// only SAVE.
        /// </summary>
        private void DoAction(string action)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            if (string.IsNullOrEmpty(action)) return;

            action = action.ToUpper();

            if (StartUp.Menu_type == "DRILLDOWN" && action != "SAVE")
                return;

            IComAction com = null;

            if (!StartUp.IsKBTS)
            {
                ExTabItem tab = this.tabctrl.SelectedItem as ExTabItem;

                // Outside KBTS mode the target is the IComAction component found in the selected
                // tab's content. F2, F3, F4 and F8 are forwarded to it.
                if (tab != null)
                    com = (IComAction)Func.FindComponent(tab.Content as UIElement);
            }

            switch (action)
            {
                case "F2":
                    if (!toolbar.btnView.IsEnabled)
                        return;
                    if (!StartUp.IsKBTS && com != null)
                        com.DoAction(action);
                    break;

                case "F3":
                    if (!toolbar.btnEdit.IsEnabled)
                        return;

                    if (StartUp.IsKBTS)
                        v_Sua();
                    else if (com != null)
                        com.DoAction(action);

                    break;

                case "F4":
                    if (!toolbar.btnNew.IsEnabled)
                        return;

                    if (StartUp.IsKBTS)
                        v_Moi();
                    else if (com != null)
                        com.DoAction(action);

                    break;

                case "F8":
                    if (!toolbar.btnDelete.IsEnabled)
                        return;

                    if (!StartUp.IsKBTS && com != null)
                        com.DoAction(action);

                    break;

                // SAVE and COPY only do something in KBTS mode. Elsewhere they pass the button
                // check and then do nothing.
                case "SAVE":
                    if (!toolbar.btnSave.IsEnabled)
                        return;

                    if (StartUp.IsKBTS)
                        v_Nhan();

                    break;

                case "COPY":
                    if (!toolbar.btnCopy.IsEnabled)
                        return;

                    if (StartUp.IsKBTS)
                        v_Copy();

                    break;
            }

        }

        private void tabctrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
                return;

            var tab = e.AddedItems[0] as ExTabItem;
            if (tab == null)
                return;

            // Opening the sub tab fills an empty in-service date (ngay_dvsd) from the depreciation
            // start date ngay_kh0 of the bound row.
            if (tab == TabSub)
            {
                DataTable dt = null;
                DataRowView drv = null;

                if (ds != null && ds.Tables.Count > 0) dt = ds.Tables[0];
                if (dt != null && dt.DefaultView.Count > 0) drv = dt.DefaultView[0];
                if (drv != null && drv["ngay_dvsd"] == DBNull.Value)
                    drv["ngay_dvsd"] = drv["ngay_kh0"];


            }

            OnTabChanged(tab);

            // The Focus action is posted at Background priority so the new tab's content exists
            // before its component is looked up.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                IComAction com = (IComAction)Func.FindComponent(tab);

                if (com == null)
                    return;

                com.DoAction("Focus");

            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// With no modifier, F2, F3, F4 and F8 map to view, edit, new and delete. With Control, S
        /// saves and F4 copies. Other combinations are ignored.
        /// </summary>
        private void FrmMain_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.F2:
                        DoAction("F2");
                        break;
                    case Key.F3:
                        DoAction("F3");
                        break;
                    case Key.F4:
                        DoAction("F4");
                        break;
                    case Key.F8:
                        DoAction("F8");
                        break;

                }
            }

            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.S:
                        DoAction("SAVE");
                        break;
                    case Key.F4:
                        DoAction("COPY");
                        break;
                }
            }
        }
        
    }
}
