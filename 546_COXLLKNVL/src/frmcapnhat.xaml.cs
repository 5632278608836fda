/*
 * Edits a grid of rows keyed by ma_vt for one ma_vv and ma_dvcs pair, and saves them into table
 * lkvtsxxl under the year taken from StartUp.ngay_FrmLoc. The caller passes the pair and a
 * DataTable. Form_Loaded binds the grid to that table's default view and fills the header boxes.
 * Rows are added through NewRowCt (F4, Ctrl+N or the add hook) and removed with F8. On OK,
 * validation and duplicate checks run; an Edit first deletes the stored rows of the original pair
 * with XoaPhieuCu, then TaoPhieuMoi inserts every table row under the pair now typed in the boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows;
using SmDefine;
using JalroTra;
using JalroTra.ControlLib;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.ComponentModel;

namespace COXLLKNVL
{
    public partial class FrmCapNhat : Form
    {
        /// <summary>
        /// Shared source of the grid: NewRowCt adds to it, F8 removes from it, and the duplicate
        /// check and TaoPhieuMoi read it. Only the three-argument constructor sets it.
        /// </summary>
        DataTable tbSource = null;
        /// <summary>
        /// maVV and maDVCS keep the pair the form was opened with. XoaPhieuCu deletes under these
        /// values rather than the text boxes, and Edit compares the boxes to them to decide whether
        /// the pair check applies.
        /// </summary>
        string maVV = "";
        string maDVCS = "";
        /// <summary>
        /// Set by Form_Closing when it cancels a close. GrdCt_RecordDelete then closes the form the
        /// next time the grid reports deleted records.
        /// </summary>
        public bool isCloseForm = false;
        #region Binding
        private CodeValueBindingObject Voucher_Ma_nt0;
        private CodeValueBindingObject Voucher_Ma_nt;
        private CodeValueBindingObject Voucher_Lan0;
        #endregion

        #region Form Action Control Bind
        /// <summary>
        /// View makes OK only close the form and turns grid editing off in Form_Loaded. Add and
        /// Edit choose which checks OnOk runs before saving.
        /// </summary>
        public ActionTask FormAction = ActionTask.View;
        public EditModeBindingObject FormInEditMode;
        #endregion

        #region Control
        /// <summary>
        /// Resolves only the edit-mode resource: no icon, SysObj binding, pair or table is set
        /// here.
        /// </summary>
        public FrmCapNhat()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
        }
        /// <summary>
        /// DataTable is a reference type, so the grid edits the caller's own table rather than a
        /// separate one.
        /// </summary>
        public FrmCapNhat(string maVV,string maDVCS,DataTable tb)
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
            this.maVV = maVV;
            this.maDVCS = maDVCS;
            tbSource = tb;
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)

        {

            GrdCt.Lan = StartupBase.M_LAN;
            LanguageProvider.Language = StartupBase.M_LAN;
            

            // Binding to the table's DefaultView is why rows added to tbSource by NewRowCt show up
            // in the grid without rebinding.
            GrdCt.DataSource = tbSource.DefaultView;

            txtMaDuAn.Text = maVV;
            txtMaDVCS.Text = maDVCS;
            // When the loader's ma_dvcs value is non-blank, the ma_dvcs box is locked and dropped
            // from tab order, so only the project box stays editable.
            if (!String.IsNullOrEmpty(StartUp.ma_dvcs_FrmLoc.Trim()))
            {
                txtMaDVCS.IsReadOnly = true;
                txtMaDVCS.IsTabStop = false;
            }

            Voucher_Ma_nt0 = (CodeValueBindingObject)FindResource("Voucher_Ma_nt0");
            Voucher_Ma_nt = (CodeValueBindingObject)FindResource("Voucher_Ma_nt");
            // The two currency bindings take their text from options M_IP_TIEN_NT and M_IP_TIEN.
            // Voucher_Lan0 is true only when M_LAN is "V".
            Voucher_Ma_nt.Text = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            Voucher_Ma_nt0.Text = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            // Deferred to Background priority so it runs after loading finishes. SearchInit
            // resolves the codes already in the boxes, and then their names are shown.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
            {
                if (txtMaDuAn != null)
                {
                    txtMaDuAn.SearchInit();
                    if (txtMaDuAn.RowResult != null)
                    {
                        // "V" selects the ten_vv column; any other language selects ten_vv2.
                        if (StartupBase.M_LAN == "V")
                            lblTenDuAn.Text = txtMaDuAn.RowResult["ten_vv"].ToString();
                        else
                            lblTenDuAn.Text = txtMaDuAn.RowResult["ten_vv2"].ToString();
                    }
                }

                if (txtMaDVCS != null)
                {
                    txtMaDVCS.SearchInit();
                    // Reuses the lost-focus handler with null arguments to fill lblTenDVCS from
                    // the lookup result.
                    txtMaSp_PreviewLostFocus(txtMaDVCS, null);
                }

                // In View mode, editing is switched off, and a second Background dispatch sets the
                // button panel's ButtonType to 1 after this pass.
                if (this.FormAction == ActionTask.View)
                {
                    this.GrdCt.DefaultFieldLayout.FieldSettings.AllowEdit = false;
                    Action act = null;
                    this.Dispatcher.BeginInvoke(act = new Action(delegate
                    {
                        this.GridOkCancel.ButtonType = 1; // was AddOk_Type.Close
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }

            }));

            // Runs synchronously, before the deferred block. Fields from index 6 onward follow
            // StartUp.isreadonly, and the first six keep whatever settings they already have.
            for (int i = 6; i < GrdCt.FieldLayouts[0].Fields.Count; i++)
            {
                GrdCt.FieldLayouts[0].Fields[i].Settings.AllowEdit = !StartUp.isreadonly;
            }
            txtMaDuAn.IsFocus = true;

        }

        void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Refuses to close while the active cell is the first cell of its record and that cell is
        /// DBNull or empty. Focus moves to Cancel and isCloseForm is raised; every other state lets
        /// the close proceed.
        /// </summary>
        private void Form_Closing(object sender, CancelEventArgs e)
        {
            if (GrdCt.ActiveCell!=null && GrdCt.ActiveCell.Record.Cells[0].IsActive &&
                (GrdCt.ActiveCell.Record.Cells[0].Value == DBNull.Value || string.IsNullOrEmpty(GrdCt.ActiveCell.Record.Cells[0].Value.ToString()))
                )
            {
                this.GridOkCancel.pnlButton.btnCancel.Focus();
                e.Cancel = true;
                isCloseForm = true;
            }
            else
            {
                e.Cancel = false;
            }
        }


        /// <summary>
        /// View closes without checks. Any other action must pass ValidateData, and the
        /// project-pair lookup is run once before the switch.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (FormAction == ActionTask.View)
            {
                this.Close();
            }
                
            else
            if (ValidateData())
            {
                bool isCheck = CheckIsDuplicate_DuAn();
                switch(FormAction)
                {
                        // Add order: an already stored pair rejects the save, then an empty table,
                        // then a repeated ma_vt. Nothing is deleted before the insert.
                        case ActionTask.Add:
                        if (isCheck)
                        {
                            ExMessageBox.Show(4300, StartupBase.SysObj, "Mã dự án đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtMaDuAn.IsFocus = true;
                            return;
                        }
                        if (tbSource.Rows.Count == 0)
                        {
                            ExMessageBox.Show(4305, StartupBase.SysObj, "Chưa nhập vật tư!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdCt.ExecuteCommand(DataPresenterCommands.CellFirstOverall);
                            GrdCt.Focus();
                            return;
                        }
                        if (CheckIsDuplicate_MaVatTu())
                        {
                            ExMessageBox.Show(4310, StartupBase.SysObj, "Vào trùng mã vật tư!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdCt.Focus();
                            return;
                        }
                        break;
                        case ActionTask.Edit:
                        // The pair check applies only when a box differs from the opening pair.
                        // Example: opened as A/X and saved as A/X skips the check, since the
                        // stored rows are this form's own; changed to B/X with rows already stored
                        // for B rejects the save.
                        if (txtMaDuAn.Text.Trim() != maVV || txtMaDVCS.Text.Trim() != maDVCS)
                            if (isCheck)
                            {
                                ExMessageBox.Show(4315, StartupBase.SysObj, "Mã đơn vị cơ sở, mã dự án đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtMaDuAn.IsFocus = true;
                                return;
                            }
                        if (tbSource.Rows.Count == 0)
                        {
                            ExMessageBox.Show(4320, StartupBase.SysObj, "Chưa nhập vật tư!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdCt.ExecuteCommand(DataPresenterCommands.CellFirstOverall);
                            GrdCt.Focus();
                            return;
                        }
                        if (CheckIsDuplicate_MaVatTu())
                        {
                            ExMessageBox.Show(4325, StartupBase.SysObj, "Vào trùng mã vật tư!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdCt.Focus();
                            return;
                        }
                        // Removing the old pair's rows first makes the insert below replace them
                        // instead of adding alongside them.
                        XoaPhieuCu();
                        break;
                }
                // Reached for both Add and Edit, and also for any other action value, which passes
                // through the switch without checks. After inserting, the voucher grid is
                // refreshed and the form closes.
                TaoPhieuMoi();
                StartUp.CallGridVouchers(false);
                this.Close();

            }

        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The type match is exact, so only a focused TextBoxAutoComplete itself, not a subclass,
        /// is asked to finish its lookup; a false answer aborts the save. Blank project or ma_dvcs
        /// boxes then fail with focus moved to the box.
        /// </summary>
        public bool ValidateData()
        {
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete focusControl = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (focusControl.ParentControl != null)
                {
                    if (!focusControl.ParentControl.CheckLostFocus())
                        return false;
                }
            }

            
            if (string.IsNullOrEmpty(txtMaDuAn.Text.Trim().ToString()))
            {
                ExMessageBox.Show(4330, StartupBase.SysObj, "Chưa vào mã dự án!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaDuAn.IsFocus = true;
                return false;
            }
            if (string.IsNullOrEmpty (txtMaDVCS.Text.Trim().ToString()))
            {
                ExMessageBox.Show(4335, StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaDVCS.IsFocus = true;
                return false;
            }

            return true;
        }
        #endregion

        #region "Control Support bind event for Dependence"
        /// <summary>
        /// Acts only while the grid has an active cell. Leaving ma_vt copies both names from the
        /// lookup's RowResult, or blanks them when there is no match. Leaving sl00 makes that
        /// editor read-only.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            if (GrdCt.ActiveCell != null)
            {
                switch (e.Cell.Field.Name)
                {
                case "ma_vt":
                    // A null editor value leaves the name cells unchanged.
                    if (e.Editor.Value == null) return;
                    AutoCompleteTextBox ctl = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                    if (ctl.RowResult != null)
                    {
                        e.Cell.Record.Cells["ten_vt"].Value = ctl.RowResult["ten_vt"];
                        e.Cell.Record.Cells["ten_vt2"].Value = ctl.RowResult["ten_vt2"];
                    }
                    else
                    {
                        e.Cell.Record.Cells["ten_vt"].Value = "";
                        e.Cell.Record.Cells["ten_vt2"].Value = "";
                    }
                    break;
                case "sl00":
                    e.Editor.IsReadOnly = true;
                    break;

                }

            }
        }

        /// <summary>
        /// Ignores both arguments, which lets F8 call it with nulls.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            NewRowCt();
            return true;
        }

        /// <summary>
        /// Example: project "A01" and ma_dvcs "X" give tag "A01X". All six numeric columns start at
        /// 0, and ma_vt is left unset. Any exception is logged and not rethrown, so the caller
        /// continues without a new row.
        /// </summary>
        void NewRowCt()
        {
            try
            {
                DataRow newRow = tbSource.NewRow();
                newRow["tag"] = txtMaDuAn.Text.Trim() + txtMaDVCS.Text.Trim();
                newRow["sl_lk"] = 0;
                newRow["tien_lk"] = 0;
                newRow["tien_lk_nt"] = 0;
                newRow["sl00"] = 0;
                newRow["tien00"] = 0;
                newRow["tien_nt00"] = 0;
                tbSource.Rows.Add(newRow);
            }
            catch(Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// When isCloseForm was raised by a refused close, the deletion finishes that close.
        /// Otherwise focus is moved to OK after the grid settles.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            if (isCloseForm)
            {
                Close();
            }
            else
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    GridOkCancel.pnlButton.btnOk.Focus();
                }));
        }

        /// <summary>
        /// A row is added only when the active record already has a ma_vt, so blank lines cannot
        /// pile up. The last record, expected to be the new one, becomes active at its ma_vt cell.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F4:
                    var rc = GrdCt.ActiveRecord as DataRecord;

                    if (rc == null || rc.Cells["ma_vt"].Value == null || rc.Cells["ma_vt"].Value.ToString() =="") return;
                    NewRowCt();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];
                    break;
                case Key.F8:
                    // The confirmation defaults to No, and No leaves the grid untouched.
                    if (ExMessageBox.Show(4340, StartupBase.SysObj, "Có chắc chắn xóa không?", "Ledger Suite 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        break;
                    }
                    var rd = GrdCt.ActiveRecord as DataRecord;

                    if (rd != null)
                    {
                        int recIndex = 0;
                        int cellInex = 0;
                        Cell curCellTmp = GrdCt.ActiveCell;
                        // Deleting the only record first adds a blank one. Example: one record
                        // gives two after NewRowCt, and one blank row remains after the removal.
                        if (rd.Index == 0)
                        {
                            if (GrdCt.Records.Count == 1)
                                GrdCt_AddNewRecord(null, null);
                        }
                        else if (rd.Index == GrdCt.Records.Count - 1)
                        {
                            recIndex = rd.Index - 1;
                        }


                        // The active cell's field index, or 0 with no active cell, is always at
                        // least 0, so the removal below runs. Pending edits are discarded first so
                        // they are not written into the row being removed.
                        cellInex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (cellInex >= 0)
                        {
                            // The row is taken from the record's own data item, whatever the view's
                            // order.
                            tbSource.Rows.Remove((rd.DataItem as DataRowView).Row);
                            // Marks every remaining row Unchanged. TaoPhieuMoi iterates all rows
                            // whatever their state, so this does not alter what is saved.
                            tbSource.AcceptChanges();
                            if (GrdCt.Records.Count > 0)
                            {
                                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            }
                        }
                    }
                    break;
            }
        }

        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            // Same rule as F4, but read from the live keyboard state on KeyDown, with either Ctrl
            // key.
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                var rc = GrdCt.ActiveRecord as DataRecord;

                if (rc == null || rc.Cells["ma_vt"].Value == null || rc.Cells["ma_vt"].Value.ToString() == "") return;
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                GrdCt.ActiveCell = (GrdCt.Records[GrdCt.Records.Count - 1] as DataRecord).Cells["ma_vt"];
            }
        }

        /// <summary>
        /// Refreshes lblTenDuAn from txtMaDuAn's lookup row. When RowResult is null, the label
        /// keeps its previous text.
        /// </summary>
        private void txtMaPx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaDuAn != null)
            {
                if (txtMaDuAn.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        lblTenDuAn.Text = txtMaDuAn.RowResult["ten_vv"].ToString();
                    else
                        lblTenDuAn.Text = txtMaDuAn.RowResult["ten_vv2"].ToString();
                }
            }
            else
            {
                lblTenDuAn.Text = "";
            }
        }

        /// <summary>
        /// Same pattern for the ma_dvcs box, using ten_dvcs or ten_dvcs2.
        /// </summary>
        private void txtMaSp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaDVCS != null)
            {
                if (txtMaDVCS.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString();
                    else
                        lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString();
                }
            }
            else
            {
                lblTenDVCS.Text = "";
            }
        }

        /// <summary>
        /// Counts stored rows for the year, ma_dvcs and ma_vv currently typed in the boxes; any
        /// count above 0 means the pair exists.
        /// </summary>
        bool CheckIsDuplicate_DuAn()
        {
            string sql = "SELECT COUNT(*) FROM lkvtsxxl WHERE nam = @nam AND ma_dvcs = @ma_dvcs AND ma_vv = @ma_vv";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = LorlaNor.NgayTC.GetYearOfDate( StartUp.ngay_FrmLoc);
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtMaDVCS.Text.Trim();
            cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtMaDuAn.Text.Trim();
            int ret = int.Parse(StartupBase.SysObj.ExcuteScalar(cmd).ToString());
            if (ret > 0)
                return true;
            return false;
        }
        bool CheckIsDuplicate_MaVatTu()
        {
            // Sorting a copy leaves the grid's own view order alone. After sorting by ma_vt, equal
            // codes sit next to each other: "V1","V2","V1" becomes "V1","V1","V2", and i=0
            // matches.
            DataTable tb = tbSource.Copy();
            tb.DefaultView.Sort = "ma_vt";
            for(int i = 0; i < tb.DefaultView.Count;i++)
            {
                if (i + 1 < tb.DefaultView.Count)
                {
                    if (tb.DefaultView[i]["ma_vt"].ToString().Trim().Equals(tb.DefaultView[i + 1]["ma_vt"].ToString().Trim())){
                        return true;
                    }
                }
            }

            // Also reports a ma_vt repeated among the rows already stored for the typed pair. Any
            // non-null scalar counts as a repeat.
            string sql = "SELECT ma_vt FROM lkvtsxxl WHERE nam = @nam AND ma_dvcs = @ma_dvcs AND ma_vv = @ma_vv GROUP BY ma_vt HAVING COUNT(ma_vt) > 1";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = LorlaNor.NgayTC.GetYearOfDate( StartUp.ngay_FrmLoc);
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtMaDVCS.Text.Trim();
            cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtMaDuAn.Text.Trim();
            object ret = StartupBase.SysObj.ExcuteScalar(cmd);
            if (ret == null)
                return false;
            return true;
        }

        /// <summary>
        /// Uses the opening pair, so an Edit that changes the pair removes the rows stored under
        /// the old one.
        /// </summary>
        void XoaPhieuCu()
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "DELETE FROM lkvtsxxl WHERE nam = @nam AND ma_dvcs = @ma_dvcs AND ma_vv = @ma_vv";
            cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = LorlaNor.NgayTC.GetYearOfDate( StartUp.ngay_FrmLoc);
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = maDVCS;
            cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = maVV;
            StartupBase.SysObj.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// Runs one INSERT per table row in table order, each executed separately. The year and
        /// both codes are the same for every row, and every numeric column passes through ToDec.
        /// </summary>
        void TaoPhieuMoi()
        {
            foreach(DataRow row in tbSource.Rows)
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "INSERT INTO lkvtsxxl(nam,ma_vv,ma_vt,sl_lk,tien_lk,tien_lk_nt,ma_dvcs,sl00,tien00,tien_nt00) VALUES(@nam,@ma_vv,@ma_vt,@sl_lk,@tien_lk,@tien_lk_nt,@ma_dvcs,@sl00,@tien00,@tien_nt00)";
                cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = LorlaNor.NgayTC.GetYearOfDate( StartUp.ngay_FrmLoc);
                cmd.Parameters.Add("@ma_vv", SqlDbType.Char, 16).Value = txtMaDuAn.Text.Trim().ToString();
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char, 16).Value = txtMaDVCS.Text.Trim().ToString();
                cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar, 16).Value = row["ma_vt"].ToString();
                cmd.Parameters.Add("@sl_lk", SqlDbType.Decimal, 16).Value = ToDec(row["sl_lk"]);
                cmd.Parameters.Add("@tien_lk", SqlDbType.Decimal).Value = ToDec(row["tien_lk"]);
                cmd.Parameters.Add("@tien_lk_nt", SqlDbType.Decimal).Value = ToDec(row["tien_lk_nt"]);
                cmd.Parameters.Add("@sl00", SqlDbType.Decimal).Value = ToDec(row["sl00"]);
                cmd.Parameters.Add("@tien00", SqlDbType.Decimal).Value = ToDec(row["tien00"]);
                cmd.Parameters.Add("@tien_nt00", SqlDbType.Decimal).Value = ToDec(row["tien_nt00"]);

                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Null, DBNull or unparseable text give 0, because TryParse leaves v at 0 on failure.
        /// Example: "abc" gives 0, while a numeric string parses in the current culture.
        /// </summary>
        decimal ToDec(object value)
        {
            if (value==null || value==DBNull.Value) return 0;
            decimal v = 0;
            decimal.TryParse(value.ToString(), out v);
            return v;
        }
        #endregion
    }
}
