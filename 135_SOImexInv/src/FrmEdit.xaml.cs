/*
 * Loads one voucher's header and detail rows by id through a stored procedure, binds the header
 * row to pnlMain and the detail table to GrdCt, and writes back a fixed set of header and detail
 * columns when OK is pressed. Lookup text boxes on the panel and in grid cells refresh their
 * display names and copy defaults into the bound rows as focus leaves them or an edit ends.
 * CheckValid runs before Save, and Save writes nothing when the form was opened in Load mode. Two
 * ActionMessage handlers registered in the constructor serve values from the header row and the
 * active detail row, and OnClosed unregisters them. Several steps are queued on the Dispatcher at
 * Background priority so they run after loading and layout work already queued.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls;
using Infragistics.Windows.Licensing;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows;
using DalnoLio;
using SmDefine;
using DalnoLio.ControlLib;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using System.Data.SqlClient;
using static ZalsaNex.SqlHelper;

namespace SOImexInv
{
    /// <summary>
    /// Interaction logic for FrmEdit.xaml
    /// </summary>
    public partial class FrmEdit : Form
    {
        /// <summary>
        /// XAML resources that bindings read; the constructor assigns their Text or Value once,
        /// before the voucher is loaded.
        /// </summary>
        readonly CodeValueBindingObject Voucher_Lan0;
        readonly CodeValueBindingObject main_vc_Ma_nt0, Sd2Dvt;

        /// <summary>
        /// Voucher key passed to Func.CheckCt and to the load procedure; it must be set before
        /// LoadVc runs.
        /// </summary>
        string Id_hd = "";
        internal string Ma_ct = "";

        /// <summary>
        /// Table 0 holds the header, of which only the first row is used, and table 1 holds the
        /// detail rows bound to GrdCt; Save reads both tables.
        /// </summary>
        internal DataSet ds = null;

        private SmDefine.ActionTask _mode = default(SmDefine.ActionTask);

        /// <summary>
        /// The order matters: Id_hd and _mode are assigned before LoadVc, which needs the id, and
        /// the handlers are registered last under the same keys that OnClosed removes.
        /// </summary>
        internal FrmEdit(string id_hd, SmDefine.ActionTask mode)
        {
            InitializeComponent();

            #region Init & Load Data
            this.Voucher_Lan0 = (CodeValueBindingObject)this.FindResource("Voucher_Lan0");
            this.Voucher_Lan0.Value = IsVie;

            this.main_vc_Ma_nt0 = (CodeValueBindingObject)this.FindResource("Voucher_Ma_nt0");
            this.main_vc_Ma_nt0.Text = StartupBase.M_MA_NT0;

            this.Sd2Dvt = (CodeValueBindingObject)this.FindResource("sd2dvt");
            this.Sd2Dvt.Text = Sys.Option.M_2DVT_CK;
            this.Sd2Dvt.Value = (DalnoLio.Sys.Option.M_2DVT_CK == "1");

            Id_hd = id_hd;
            this._mode = mode;

            // Load mode shows OK and Cancel on the grid container, and Save then returns true
            // without writing.
            if (mode == SmDefine.ActionTask.Load)
                conGrid.ButtonType = ButtonType.OKCancel;

            LoadVc();

            ActionMessage.Registry("Ma_kh_Def_Val", new ActionMessage.GetIt(OnGetKh));
            ActionMessage.Registry("Ma_vt_Def_Val", new ActionMessage.GetIt(OnGetVt));
            #endregion Init & Load Data
        }
        internal SmDefine.ActionTask Mode { get { return _mode; } }

        #region LoadVc
        private void LoadVc()
        {
            // Skips the database call when the form is hosted in a designer.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            Func.CheckCt(id_hd: Id_hd);

            string fu = "EXEC SOImexInv_LoadEditVc @Id_hd";
            SqlCommand cmd = new SqlCommand(fu);
            // The id is passed as a VarChar parameter rather than being joined into the SQL text.
            cmd.Parameters.Add("@Id_hd", System.Data.SqlDbType.VarChar).Value = Id_hd;
            ds = Sql.ExcuteReader(cmd);

            // With fewer than two tables or no header row, pnlMain and GrdCt stay unbound and the
            // filter on txtMa_qs is never set.
            if (ds == null || ds.Tables.Count < 2) return;
            if (ds.Tables[0].Rows.Count == 0) return;

            DataTable mtable = ds.Tables[0];
            DataRow rw = mtable.Rows[0];
            // The other handlers cast pnlMain.DataContext back to DataRowView, so this must stay a
            // row view of the header table.
            pnlMain.DataContext = mtable.DefaultView[0];
            GrdCt.DataSource = ds.Tables[1].DefaultView;

            // Deferred so that it runs after binding work already queued, letting txtNgay_ct0 hold
            // the loaded date when SetFilterQs reads it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SetFilterQs();
            }), DispatcherPriority.Background);

        }
        #endregion LoadVc

        #region OnOK_Clicked
        /// <summary>
        /// Validation comes first; DialogResult is set only when Save succeeds, so a failed check
        /// or save leaves the form open.
        /// </summary>
        private void OnOK_Clicked(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;

            IsCancel = false;
            if (!Save()) return;
            DialogResult = true;
        }
        #endregion OnOK_Clicked

        #region Form_Loaded
        /// <summary>
        /// Each lookup is initialised and then its lost-focus handler runs with a null sender,
        /// which fills display names without applying the defaults that txtMa_kh_PreviewLostFocus
        /// copies only on a real focus change.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_kh.SearchInit();
            txtMa_kh_PreviewLostFocus(null, null);

            txtMa_nx.SearchInit();
            txtMa_nx_PreviewLostFocus(null, null);

            txtMa_bp.SearchInit();
            txtMa_bp_PreviewLostFocus(null, null);

            // Focus is set after pending layout work, since the control may not accept it earlier.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMa_kh.SetFocus();
            }), DispatcherPriority.Background);
        }
        #endregion Form_Loaded

        #region CheckValid
        /// <summary>
        /// Checks the four header lookups in a fixed order and stops at the first failure with its
        /// own message, then the lookup in the active grid cell, then any lookup whose inner text
        /// box has focus.
        /// </summary>
        private bool CheckValid()
        {
            if (!txtMa_kh.CheckLostFocus())
            {
                ExMessageBox.Show(9001, "Mã khách không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (!txtMa_nx.CheckLostFocus())
            {
                ExMessageBox.Show(9002, "Tài khoản nợ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (!txtMa_bp.CheckLostFocus())
            {
                ExMessageBox.Show(9003, "Mã NVBH không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (!txtMa_qs.CheckLostFocus())
            {
                ExMessageBox.Show(9004, "Quyển chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            // A grid field not listed in the switch shows no message but still fails validation.
            AutoCompleteTextBox txtctrl = null;
            Cell cell = this.GrdCt.ActiveCell;
            if (cell != null)
            {
                txtctrl = ControlFunction.GetAutoCompleteControl(cell);
                if (txtctrl != null && !txtctrl.CheckLostFocus())
                {
                    switch (cell.Field.Name)
                    {
                        case "ma_vt":
                            ExMessageBox.Show(9101, "Mã vật tư không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            break;
                        case "ma_kho_i":
                            ExMessageBox.Show(9102, "Mã kho không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            break;
                        case "lot_nbr":
                            ExMessageBox.Show(9103, "Mã lô không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            break;
                        case "ma_thue_i":
                            ExMessageBox.Show(9104, "Mã thuế suất không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            break;
                        case "tk_dt":
                            ExMessageBox.Show(9105, "Tk doanh thu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            break;
                        case "tk_ck":
                            ExMessageBox.Show(9106, "Tk chiết khấu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            break;
                        case "tk_thue_i":
                            ExMessageBox.Show(9107, "Tk thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            break;
                        case "tk_vt":
                            ExMessageBox.Show(9108, "Tk kho không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            break;
                        case "tk_gv":
                            ExMessageBox.Show(9109, "Tk giá vốn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            break;
                    }
                    return false;
                }
            }
            // Covers a lookup that has focus but is not the active grid cell; its ParentControl is
            // checked and no message is shown here.
            IInputElement fe = FocusManager.GetFocusedElement(this);
            if (fe != null && fe is TextBoxAutoComplete)
            {
                TextBoxAutoComplete txt = (TextBoxAutoComplete)fe;
                txtctrl = txt.ParentControl;
                if (!txtctrl.CheckLostFocus()) return false;
            }

            return true;
        }
        #endregion CheckValid

        #region Save
        /// <summary>
        /// Writes the header columns first and the detail columns second; each call gets the table,
        /// a target name, the key columns and the columns to write, with the lists separated by
        /// semicolons, so only the listed columns are sent.
        /// </summary>
        private bool Save()
        {
            // Returning true lets OnOK_Clicked close the form with DialogResult true while nothing
            // is written.
            if (Mode == ActionTask.Load) return true;
            DataTable ph = ds.Tables[0];
            DataTable ct = ds.Tables[1];
            DataRowView rw = ph.DefaultView[0];

            string updatehd = Scripts.GetUpdateStringCommand(ph, "ph93", "id_hd", "ma_kh;ma_nx;ma_bp;ma_qs;ma_thck;han_tt;hinh_thuc_tt;dien_giai");
            Sql.ExcuteNonQuery(updatehd);

            string updatect = Scripts.GetUpdateStringCommand(ct, "ct93", "id_hd;stt", "ma_vt;dvt;ma_kho_i;lot_nbr;ma_thue_i;thue_suati;tk_dt;tk_ck;tk_thue_i;tk_vt;tk_gv");
            Sql.ExcuteNonQuery(updatect);

            return true;
        }
        #endregion Save

        #region Auto Filter

        #region Khách hàng
        /// <summary>
        /// han_tt is taken from the selected row only while the current value converts to 0; a
        /// value of 30 is kept, while an empty value or 0 is replaced.
        /// </summary>
        private void txtMa_thck_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtMa_thck.SearchInit();

            if (txtMa_thck.RowResult != null && Sys.Data.ToInt(txtHan_tt.Value) == 0)
                txtHan_tt.Value = txtMa_thck.RowResult["han_tt"];
        }
        private void txtHan_tt_GotFocus(object sender, RoutedEventArgs e)
        {
            txtHan_tt.SelectAll();
        }


        /// <summary>
        /// Public; also called from Form_Loaded with a null sender. IsVie chooses between ten_kh
        /// and ten_kh2 for the displayed name, and nothing happens when the lookup found no row or
        /// the text is blank.
        /// </summary>
        public void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DataRowView rw = pnlMain.DataContext as DataRowView;
            DataRow row = this.txtMa_kh.RowResult;
            if (row == null || string.IsNullOrEmpty(txtMa_kh.Text.Trim())) return;

            this.txtTen_kh.Text = row[IsVie ? "ten_kh" : "ten_kh2"].ToString();

            // Defaults are copied from the customer only after a real focus change in Add mode,
            // and only when the code was changed. Each default fills an empty or zero field and
            // never overwrites a value already there.
            if (sender == null || Mode != ActionTask.Add) return;

            // Leaving the box again without changing the code does not apply the defaults a second
            // time.
            if (!txtMa_kh.IsDataChanged) return;

            if (string.IsNullOrEmpty(rw["ma_thck"].ToString().Trim()))
                rw["ma_thck"] = row["ma_thck"];
            if (Sys.Data.ToInt(rw["han_tt"]) == 0)
                rw["han_tt"] = row["han_tt"];
            // ma_nx is filled through its text box rather than the row; SearchInit then resolves
            // the new code so that txtTen_nx can show its name, or be cleared when tk matches
            // nothing.
            if (rw["ma_nx"].ToString().Trim() == "")
            {
                this.txtMa_nx.Text = row["tk"].ToString().Trim();
                txtMa_nx.SearchInit();
                if(this.txtMa_nx.RowResult!=null)
                    this.txtTen_nx.Text = this.txtMa_nx.RowResult[IsVie ? "ten_tk" : "ten_tk2"].ToString();
                else
                    this.txtTen_nx.Text = "";
            }
            // Applied only when the lookup row has a ma_nvbh column.
            if (string.IsNullOrEmpty(rw["ma_bp"].ToString().Trim()) && row.Table.Columns.Contains("ma_nvbh"))
            {
                this.txtMa_bp.Text = row["ma_nvbh"].ToString().Trim();
                txtMa_bp.SearchInit();

                if (txtMa_bp.RowResult == null) this.txtTen_bp.Text = ""; else
                    this.txtTen_bp.Text = this.txtMa_bp.RowResult[IsVie ? "ten_bp" : "ten_bp2"].ToString();
            }

        }
        /// <summary>
        /// When no row is found the name box keeps its previous text.
        /// </summary>
        private void txtMa_nx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txtMa_nx.RowResult == null) return;

            if (this.txtMa_nx.RowResult != null) this.txtTen_nx.Text = this.txtMa_nx.RowResult[IsVie ? "ten_tk" : "ten_tk2"].ToString();
            else this.txtTen_nx.Text = "";
        }
        /// <summary>
        /// Unlike the ma_nx handler, this clears the name when the code does not resolve.
        /// </summary>
        public void txtMa_bp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txtMa_bp.RowResult == null) this.txtTen_bp.Text = ""; else
                this.txtTen_bp.Text = this.txtMa_bp.RowResult[IsVie ? "ten_bp" : "ten_bp2"].ToString();
        }
        #endregion Khách hàng

        #region vật tư + lot
        /// <summary>
        /// Fills dependent cells after a grid edit ends, by field name. Any exception is caught, so
        /// cells already written at that point stay as they are.
        /// </summary>
        private void GrdCt_PreviewEditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                if (this.GrdCt.ActiveCell == null) return;

                DataRowView ph = pnlMain.DataContext as DataRowView;

                DataRecord record = e.Cell.Record;
                DataRowView rw = record.DataItem as System.Data.DataRowView;

                // Reading or writing the fields of a deleted or detached row would throw.
                if (rw == null || rw.Row.RowState == System.Data.DataRowState.Deleted || rw.Row.RowState == System.Data.DataRowState.Detached) return;

                switch (e.Cell.Field.Name)
                {
                    case "ma_vt":
                        if (e.Editor.Value == null) return;

                        AutoCompleteTextBox ma_vt = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                        // An unchanged code leaves accounts that were edited by hand untouched.
                        if (ma_vt == null || !ma_vt.IsDataChanged) return;

                        DataRow r = ma_vt.RowResult;
                        // An unresolved code clears the name and unit cells and shows the same
                        // message that CheckValid uses.
                        if (r == null)
                        {
                            record.Cells["ten_vt"].Value = "";
                            record.Cells["ten_vt2"].Value = "";
                            record.Cells["dvt"].Value = "";
                            ExMessageBox.Show(9101, "Mã vật tư không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        string Loai_vt = "";

                        record.Cells["ten_vt"].Value = r["ten_vt"];
                        record.Cells["ten_vt2"].Value = r["ten_vt2"];
                        record.Cells["dvt"].Value = r["dvt"];
                        record.Cells["loai_vt"].Value = (Loai_vt = r["loai_vt"].ToString());

                        // These two values are set on the data row directly instead of through
                        // record.Cells.
                        rw["dmvt_dvt"] = r["dvt"];
                        rw["dmvt_dvt_hai"] = r["dvt_hai"];

                        // Each account is copied only when the item row supplies a non-blank
                        // value, so a blank keeps what the cell had; tk_ck also needs a nonzero ck
                        // on the detail row.
                        if (r["tk_vt"].ToString().Trim() != "")
                            record.Cells["tk_vt"].Value = r["tk_vt"];
                        if (Sys.Data.ToDec(rw["ck"]) != 0 && r["tk_ck"].ToString().Trim() != "")
                            record.Cells["tk_ck"].Value = r["tk_ck"];
                        if (r["tk_dt"].ToString().Trim() != "")
                            record.Cells["tk_dt"].Value = r["tk_dt"];
                        if (r["tk_gv"].ToString().Trim() != "")
                            record.Cells["tk_gv"].Value = r["tk_gv"];

                        if (r["ma_kho_def"].ToString().Trim() != "")
                            record.Cells["ma_kho_i"].Value = r["ma_kho_def"];
                        // For these two loai_vt values ma_kho_i ends up empty even when ma_kho_def
                        // was just copied.
                        if (Loai_vt == "71" || Loai_vt == "81")
                        {
                            record.Cells["ma_kho_i"].Value = "";
                        }

                        break;
                    // SearchInit resolves the code before RowResult is read. A resolved code that
                    // was not changed returns early, while an unresolved one always clears
                    // tk_thue_i and sets thue_suati to 0.
                    case "ma_thue_i":
                        if (e.Editor.Value == null) return;
                        AutoCompleteTextBox ma_thue = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);

                        CellCollection record_cells = record.Cells;
                        ma_thue.SearchInit();
                        DataRow row = ma_thue.RowResult;
                        if (row != null && !ma_thue.IsDataChanged) return;
                        if (row != null)
                        {
                            record_cells["tk_thue_i"].Value = row["tk_thue_co"].ToString().Trim();
                            record_cells["thue_suati"].Value = row["thue_suat"];
                        }
                        else
                        {
                            record_cells["tk_thue_i"].Value = "";
                            record_cells["thue_suati"].Value = 0;
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// For lot_nbr, the filter update is queued and the read-only state is set straight away.
        /// </summary>
        private void GrdCt_CellActivating(object sender, CellActivatingEventArgs e)
        {
            switch (e.Cell.Field.Name)
            {
                case "lot_nbr":
                    UpdateFilterMa_lot(e.Cell);
                    SetReadonlyLot(e.Cell);
                    break;
            }
        }
        /// <summary>
        /// The lot editor becomes read-only when ma_vt resolves and either vt_ton_lot is not "1" or
        /// loai_vt is "81"; for example, vt_ton_lot "0" makes it read-only, and "1" with loai_vt
        /// "71" leaves it editable. An unresolved ma_vt leaves it editable.
        /// </summary>
        private void SetReadonlyLot(Cell cellma_lot)
        {
            if (cellma_lot == null) return;

            try
            {
                XamDataGrid dataGrid = cellma_lot.DataPresenter as XamDataGrid;
                DataRecord record = cellma_lot.Record;

                // Check read only
                CellValuePresenter cellvalma_lot = CellValuePresenter.FromCell(cellma_lot);
                AutoCompleteTextBox txtcode = ControlFunction.GetAutoCompleteControl(cellvalma_lot.Editor as ControlHostEditor);
                txtcode.EditFrameBrowseProvider();
                CellValuePresenter cellvama_vt = CellValuePresenter.FromCell(record.Cells["ma_vt"]);
                AutoCompleteTextBox txtvt = ControlFunction.GetAutoCompleteControl(cellvama_vt.Editor as ControlHostEditor);
                txtvt.SearchInit();
                bool b = false;
                if (txtvt.RowResult != null)
                {
                    string vt_ton_lot = txtvt.RowResult["vt_ton_lot"].ToString().Trim();
                    string sLoai_vt = txtvt.RowResult["loai_vt"].ToString().Trim();
                    b = b || vt_ton_lot != "1" || sLoai_vt == "81";
                }
                txtcode.IsReadOnly = b;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Queued so that the cell's presenter and editor exist when the filter is applied, and it
        /// returns quietly if they are not found.
        /// </summary>
        internal void UpdateFilterMa_lot(Cell cellma_lot)
        {
            if (cellma_lot == null) return;

            DataRowView rw1 = this.pnlMain.DataContext as DataRowView;

            XamDataGrid grid = cellma_lot.DataPresenter as XamDataGrid;

            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                CellValuePresenter cellvama_lot = CellValuePresenter.FromCell(cellma_lot);
                if (cellvama_lot == null) return;
                AutoCompleteTextBox txtcode = ControlFunction.GetAutoCompleteControl(cellvama_lot.Editor as ControlHostEditor);
                if (txtcode == null) return;

                #region Thêm điều kiện
                DataRecord record = cellma_lot.Record;
                FieldCollection fields = grid.FieldLayouts[0].Fields;
                // Single quotes in the code are doubled, so O'K becomes 'O''K' inside the filter;
                // lots are limited to this ma_vt with ngay_lot on or before the header's ngay_ct0,
                // written as yyyyMMdd.
                string strFilter = " ma_vt LIKE '" + record.Cells["ma_vt"].Value.ToString().Trim().Replace("'", "''") + "' ";

                DateTime ngay_ct = Convert.ToDateTime(rw1["ngay_ct0"]);
                strFilter += " AND ngay_lot <= '" + ngay_ct.ToString("yyyyMMdd") + "'";

                txtcode.FilterAdd = strFilter;
                #endregion
            }));
        }
        #endregion vật tư + lot

        #region Quyển chứng từ
        /// <summary>
        /// Does nothing while the drop-down grid is shown, and keeps focus logic unchanged for a
        /// non-blank code that does not resolve; otherwise it moves focus to the grid after pending
        /// work.
        /// </summary>
        private void txtMa_qs_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_qs.IsShowGrid) return;
            if (txtMa_qs.Text.Trim() != "" && !txtMa_qs.CheckLostFocus()) return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.GrdCt.Focus();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Limits txtMa_qs to rows with status 1 whose ngay_qs1 to ngay_qs2 range holds the voucher
        /// date, where a null ngay_qs2 counts as open-ended, and whose ma_cts matches one of the
        /// listed patterns. A row also needs either no dmuserqs entries for that ma_qs or one for
        /// the current user. Only LoadVc queues this, so it uses the date as loaded.
        /// </summary>
        private void SetFilterQs()
        {
            DateTime datetimeNgay_ct = this.txtNgay_ct0.dValue;
            txtMa_qs.Filter = @"  status=1  AND ngay_qs1 <= '" + datetimeNgay_ct.ToString("yyyyMMdd") + @"'
                                        AND (ngay_qs2 IS NULL OR ngay_qs2 >= '" + datetimeNgay_ct.ToString("yyyyMMdd") + @"')
                                        AND (ma_cts LIKE '%HDA%' OR ma_cts LIKE '%HD1' OR ma_cts LIKE '%HD3' OR ma_cts LIKE '%HD4' OR ma_cts LIKE '%HD5' OR ma_cts LIKE '%HD8' OR ma_cts LIKE '%HDR' OR ma_cts LIKE '%PNF')
                                        AND ((NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs) 
                                        OR EXISTS (SELECT ma_qs FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs 
                                        AND [user_id] = " + Sys.User.M_User_Id.ToString() + ")))";
        }
        #endregion Quyển chứng từ

        #endregion Auto Filter

        #region Move On Grid

        /// <summary>
        /// Focus goes back to txtMa_thck after the grid's own focus handling has run.
        /// </summary>
        private void GrdCt_CellStopMoved(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMa_thck.SetFocus();
            }), DispatcherPriority.Background);
        }
        #endregion

        #region Unload
        /// <summary>
        /// Removes the handlers registered in the constructor before the base close logic runs.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            ActionMessage.UnRegistry("Ma_kh_Def_Val");
            ActionMessage.UnRegistry("Ma_vt_Def_Val");
            base.OnClosed(e);
        }
        #endregion

        #region OnGetKh,Vt
        /// <summary>
        /// Returns the header row's ten_dv_mua, mst_mua and dia_chi_mua under the keys ten_kh, mst
        /// and dia_chi, or null if reading them throws, for example when no row is bound.
        /// </summary>
        private object OnGetKh(string id, params object[] args)
        {
            try
            {
                #region
                DataRowView ph = this.pnlMain.DataContext as DataRowView;
                Dictionary<string, string> dics = new Dictionary<string, string>();
                dics.Add("ten_kh", ph["ten_dv_mua"].ToString());
                dics.Add("mst", ph["mst_mua"].ToString());
                dics.Add("dia_chi", ph["dia_chi_mua"].ToString());
                return dics;
                #endregion
            }
            catch (Exception)
            {
            }

            return null;
        }
        /// <summary>
        /// Returns ten_vt_inv of the active detail row under the key ten_vt, or null when no data
        /// record is active or reading fails.
        /// </summary>
        private object OnGetVt(string id, params object[] args)
        {
            #region
            try
            {
                DataRecord record = this.GrdCt.ActiveRecord as DataRecord;
                if (record == null) return null;
                DataRowView rw = record.DataItem as System.Data.DataRowView;
                if (rw == null) return null;
                Dictionary<string, string> ps = new Dictionary<string, string>();
                ps.Add("ten_vt", rw["ten_vt_inv"].ToString());
                return ps;
            }
            catch (Exception)
            {
            }
            return null;
            #endregion
        }
        #endregion OnGetKh,Vt
    }
}
