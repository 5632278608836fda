/*
 * Edits one record made of a workshop/product pair and its material lines, and writes it back to
 * the [cosxlt-Dmdmvt] header table and the [cosxlt-Dmdmvtct] detail table. Each line holds a
 * material code, a start date, an optional end date and a quantity. Form_Loaded copies the shared
 * StartUp.DataSourceReport, filters both tables by the tag the form was opened with, and binds
 * table 0 to the header fields and table 1 to GrdCt. F4, Ctrl+N and F8 add and remove lines in
 * that copy only. On OK, checkValid must pass; then, unless StartUp.isNew, the rows stored under
 * the opening keys are deleted, the header and every line are inserted again, and StartUp is asked
 * to refresh its list. Form_Closing and GrdCt_RecordDelete share isCloseForm to finish a close
 * that was held back while an empty line was active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors.Events;
using JalroTra;
using JalroTra.ControlLib;
using LorlaNor;
using SmErrorLib;


namespace COSXLT.CODMNVL
{
    /// <summary>
    /// Interaction logic for FrmCapNhat.xaml
    /// </summary>
    public partial class FrmCapNhat : Form
    {
        /// <summary>
        /// Working copy of StartUp.DataSourceReport. Table 0 feeds the header fields and table 1
        /// the grid, both filtered by sTag, and every grid edit stays here until the OK handler
        /// writes it out.
        /// </summary>
        DataSet dsTmp;
        CodeValueBindingObject Voucher_Lan0;
        private CodeValueBindingObject M_IP_SL;
        /// <summary>
        /// Resource object read by Form_Loaded, the OK handler and GrdCt_KeyUp. When IsEditMode is
        /// false the form is view-only and OK just closes it.
        /// </summary>
        internal EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Set by Form_Closing when it vetoes a close, and read by GrdCt_RecordDelete, which then
        /// closes the form itself.
        /// </summary>
        public bool isCloseForm;

        private String sTag = String.Empty;
        /// <summary>
        /// Workshop and product codes the record had when the form opened. The OK handler deletes
        /// the stored rows under these keys, and checkValid compares the current codes against them
        /// to decide whether the pair changed.
        /// </summary>
        private String sMapxOld = String.Empty;
        private String sMaspOld = String.Empty;

        /// <summary>
        /// Leaves sTag and both old keys as empty strings, so Form_Loaded filters on an empty tag.
        /// </summary>
        public FrmCapNhat()
        {
            InitializeComponent();
            this.FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
        }

        /// <summary>
        /// tag selects which rows of the shared data this form shows. mapx and masp are the edited
        /// record's original keys, used later to delete it before inserting it again.
        /// </summary>
        public FrmCapNhat(string tag, string mapx, string masp)
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
            sTag = tag;
            sMapxOld = mapx;
            sMaspOld = masp;
            this.FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            this.GrdCt.Lan = StartupBase.M_LAN;
            this.LanguageProvider.Language = StartupBase.M_LAN;

            // Working on a copy means edits made here leave the shared DataSet untouched, so
            // cancelling simply drops them.
            dsTmp = StartUp.DataSourceReport.Copy();
            // Both tables get the same tag filter, so the header and the grid show only the record
            // this form was opened for. For example, tag 'A' keeps only the rows whose tag column
            // is 'A'.
            dsTmp.Tables[0].DefaultView.RowFilter = String.Format("tag = '{0}'", sTag);
            dsTmp.Tables[1].DefaultView.RowFilter = String.Format("tag = '{0}'", sTag);
            gridLayout10.DataContext = dsTmp.Tables[0].DefaultView;
            gridLayout20.DataContext = dsTmp.Tables[1].DefaultView;
            GrdCt.DataSource = dsTmp.Tables[1].DefaultView;

            Voucher_Lan0 = (CodeValueBindingObject)frmCapNhat.FindResource("Voucher_Lan0");
            // True only when the language code is "V".
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            M_IP_SL = (CodeValueBindingObject)this.FindResource("M_IP_SL");
            M_IP_SL.Text = ((object)BindingSysObj.GetOption("M_IP_SL")).ToString();

            // Background priority runs this after the dispatcher's higher-priority work such as
            // rendering, so the lookups initialise once the form is laid out. Each name label is
            // then filled from its lookup's result, using the second-language column unless the
            // language is "V".
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
            {
                if (txtMaPx != null)
                {
                    txtMaPx.SearchInit();
                    if (txtMaPx.RowResult != null)
                        lblTenPx.Text = txtMaPx.RowResult[(StartupBase.M_LAN.Equals("V") ? "ten_px" : "ten_px2")].ToString();
                }
                if (txtMaSp != null)
                {
                    txtMaSp.SearchInit();
                    if (txtMaSp.RowResult != null)
                        lblTenSp.Text = txtMaSp.RowResult[(StartupBase.M_LAN.Equals("V") ? "ten_vt" : "ten_vt2")].ToString();
                }
                // In view mode the whole grid, including the material code column, becomes
                // read-only and the OK/Cancel bar shows a single button.
                if (!FormInEditMode.IsEditMode)
                {
                    GrdCt.DefaultFieldLayout.FieldSettings.AllowEdit = false;
                    GrdCt.DefaultFieldLayout.Fields["ma_vt"].Settings.AllowEdit = false;
                    GridOkCancel.ButtonType = 1; // was ButtonType.Cancel (one button)
                }
            }));
            // Runs straight away, before the deferred block above.
            txtMaPx.IsFocus = true;

        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void Form_Closed(object sender, EventArgs e)
        {
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // View mode has nothing to save, so OK only closes the form.
            if (!FormInEditMode.IsEditMode)
                this.Close();
            else
            {
                if (this.checkValid())
                {
                    // An existing record is replaced rather than updated. Its stored rows under
                    // the opening keys are deleted, detail first and then header, and everything
                    // is inserted again under the current keys. A changed workshop or product code
                    // is therefore handled the same way as an unchanged one.
                    if (!StartUp.isNew)
                    {
                        //Xóa chi tiết định mức theo PX, SP đang sửa
                        SqlCommand sqlCmdDel1 = new SqlCommand();
                        sqlCmdDel1.CommandText = "Delete [cosxlt-Dmdmvtct] Where ma_px = @Mapx and ma_sp = @Masp";
                        sqlCmdDel1.Parameters.Add("@Mapx", SqlDbType.Char, 16).Value = sMapxOld;
                        sqlCmdDel1.Parameters.Add("@Masp", SqlDbType.Char, 16).Value = sMaspOld;
                        StartupBase.SysObj.ExcuteNonQuery(sqlCmdDel1);

                        //Xóa định mức sản phẩm theo PX, SP đang sửa
                        SqlCommand sqlCmdDel2 = new SqlCommand();
                        sqlCmdDel2.CommandText = "Delete  [cosxlt-Dmdmvt] Where ma_px = @Mapx and ma_sp = @Masp";
                        sqlCmdDel2.Parameters.Add("@Mapx", SqlDbType.Char, 16).Value = sMapxOld;
                        sqlCmdDel2.Parameters.Add("@Masp", SqlDbType.Char, 16).Value = sMaspOld;
                        StartupBase.SysObj.ExcuteNonQuery(sqlCmdDel2);
                    }

                    //Thêm định mức sản phẩm theo PX, SP mới
                    SqlCommand sqlCmdInsertdm = new SqlCommand();
                    // One header row for the current pair. Both codes are trimmed and passed as
                    // 16-character Char parameters.
                    sqlCmdInsertdm.CommandText = "insert into [cosxlt-Dmdmvt](ma_px, ma_sp) " +
                                    "values(@Mapx, @Masp)";

                    sqlCmdInsertdm.Parameters.Add("@Mapx", SqlDbType.Char, 16).Value = txtMaPx.Text.Trim().ToString();
                    sqlCmdInsertdm.Parameters.Add("@Masp", SqlDbType.Char, 16).Value = txtMaSp.Text.Trim().ToString();
                    StartupBase.SysObj.ExcuteNonQuery(sqlCmdInsertdm);

                    //Thêm chi tiết định mức mới
                    for (int i = 0; i < dsTmp.Tables[1].DefaultView.Count; i++)
                    {
                        SqlCommand sqlCmdInsert = new SqlCommand();
                        sqlCmdInsert.CommandText = "insert into [cosxlt-Dmdmvtct](ma_px, ma_sp,ma_vt,ngay_hl1,ngay_hl2,sl_dm) " +
                                        "values (@Mapx, @Masp,@Mavt,@Ngayhl1,@Ngayhl2,@Sldm)";

                        sqlCmdInsert.Parameters.Add("@Mapx", SqlDbType.Char, 16).Value = txtMaPx.Text.Trim().ToString();
                        sqlCmdInsert.Parameters.Add("@Masp", SqlDbType.Char, 16).Value = txtMaSp.Text.Trim().ToString();
                        sqlCmdInsert.Parameters.Add("@Mavt", SqlDbType.Char, 16).Value = dsTmp.Tables[1].DefaultView[i]["ma_vt"].ToString();
                        // Dates are sent as eight-digit yyyyMMdd text. An empty start date sends
                        // an empty string, while an empty end date sends DBNull and leaves the
                        // period open.
                        sqlCmdInsert.Parameters.Add("@Ngayhl1", SqlDbType.VarChar).Value = string.IsNullOrEmpty(dsTmp.Tables[1].DefaultView[i]["ngay_hl1"].ToString()) ? "" : string.Format("{0:yyyyMMdd}", dsTmp.Tables[1].DefaultView[i]["ngay_hl1"]);
                        sqlCmdInsert.Parameters.Add("@Ngayhl2", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(dsTmp.Tables[1].DefaultView[i]["ngay_hl2"].ToString()) ? (object)DBNull.Value : string.Format("{0:yyyyMMdd}", dsTmp.Tables[1].DefaultView[i]["ngay_hl2"]));
                        // The quantity is parsed from its text form; checkValid has already
                        // rejected zero quantities by this point.
                        sqlCmdInsert.Parameters.Add("@Sldm", SqlDbType.Decimal).Value = decimal.Parse(dsTmp.Tables[1].DefaultView[i]["sl_dm"].ToString());

                        StartupBase.SysObj.ExcuteNonQuery(sqlCmdInsert);
                    }

                    //Cập nhật lại danh sách định mức
                    StartUp.CallGridVouchers(false, StartUp.sMapx, StartUp.sMasp);
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Returns false at the first failed rule, after showing its message and, for grid rules,
        /// focusing the offending cell. The rules run in this order: the focused lookup box's own
        /// check, a product code is present, the workshop/product pair is not taken, then the
        /// material lines.
        /// </summary>
        public bool checkValid()
        {
            // If focus is still in a lookup text box, its parent control's CheckLostFocus runs
            // first. A false result stops validation without a message from this method.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                var txtauto = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (txtauto.ParentControl != null && !txtauto.ParentControl.CheckLostFocus())
                {
                    return false;
                }
            }
            if (string.IsNullOrEmpty(txtMaSp.Text.Trim().ToString()))
            {
                ExMessageBox.Show(2630, StartupBase.SysObj, "Chưa vào mã sản phẩm!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaSp.IsFocus = true;
                return false;
            }
            // A new or changed pair must not already exist in the header table.
            if (StartUp.isNew
                || !string.Equals(txtMaPx.Text.Trim(), sMapxOld.Trim(), StringComparison.OrdinalIgnoreCase)
                || !string.Equals(txtMaSp.Text.Trim(), sMaspOld.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                SqlCommand sqlCmdInsertdm = new SqlCommand();
                sqlCmdInsertdm.CommandText = "Select ma_px,ma_sp From [cosxlt-Dmdmvt] Where ma_px = @Mapx and ma_sp = @Masp";
                sqlCmdInsertdm.Parameters.Add("@Mapx", SqlDbType.Char, 16).Value = txtMaPx.Text.Trim().ToString();
                sqlCmdInsertdm.Parameters.Add("@Masp", SqlDbType.Char, 16).Value = txtMaSp.Text.Trim().ToString();

                var tblSelect = StartupBase.SysObj.ExcuteReader(sqlCmdInsertdm).Tables[0];

                if (tblSelect.Rows.Count > 0)
                {
                    ExMessageBox.Show(2635, StartupBase.SysObj, "Mã phân xưởng và mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }

            // AcceptChanges commits the row states of the working table, so the copy below holds
            // current values and no rows marked deleted.
            dsTmp.Tables[1].AcceptChanges();
            var dtTable = dsTmp.Tables[1].Copy();
            // stt stores each row's position in the filtered view before sorting. After the sort,
            // a row can still be mapped back to GrdCt.Records at that index to focus its cell.
            dtTable.Columns.Add("stt", typeof(int));
            dtTable.DefaultView.RowFilter = dsTmp.Tables[1].DefaultView.RowFilter;
            // With a single row, stt stays null. The pairwise loop below does not run for one row,
            // and the per-row loop treats an empty stt as 0.
            if (dtTable.DefaultView.Count > 1)
            {
                for (int i = 0; i < dtTable.DefaultView.Count; i++)
                {
                    dtTable.DefaultView[i]["stt"] = i;
                }
            }
            // Sorting by material code and then start date puts all lines for one material next to
            // each other, so only neighbouring rows need comparing.
            dtTable.DefaultView.Sort = "ma_vt,ngay_hl1";
            if (dtTable.DefaultView.Count > 0)
            {
                int iStt = 0;
                int iStt1 = 0;
                // Compares row i with row i+1; for three rows these are the pairs (0,1) and (1,2).
                for (int i = 0; i < dtTable.DefaultView.Count - 1; i++)
                {
                    String sMavt1 = dtTable.DefaultView[i]["ma_vt"].ToString().Trim();
                    String sMavt2 = dtTable.DefaultView[i + 1]["ma_vt"].ToString().Trim();
                    String sNgay1 = dtTable.DefaultView[i]["ngay_hl1"].ToString().Trim();
                    String sNgay2 = dtTable.DefaultView[i + 1]["ngay_hl1"].ToString().Trim();
                    String sNgayKT1 = dtTable.DefaultView[i]["ngay_hl2"].ToString().Trim();
                    String sNgayKT2 = dtTable.DefaultView[i + 1]["ngay_hl2"].ToString().Trim();

                    iStt = int.Parse(dtTable.DefaultView[i]["stt"].ToString().Trim());
                    iStt1 = int.Parse(dtTable.DefaultView[i + 1]["stt"].ToString().Trim());
                    if (sMavt1.Equals(sMavt2))
                    {
                        // The same material with the same start date text, including both empty,
                        // is a duplicate line.
                        if (sNgay1.Equals(sNgay2))
                        {
                            ExMessageBox.Show(1500, StartupBase.SysObj, "Vào trùng mã vật tư!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return false;
                        }
                        else if (!string.IsNullOrEmpty(sNgay1) && !string.IsNullOrEmpty(sNgay2))
                        {
                            var sDateStart1 = DateTime.Parse(sNgay1);
                            var sDateStart2 = DateTime.Parse(sNgay2);

                            // An empty end date means an open period, modelled as
                            // DateTime.MaxValue.
                            var sDateEnd1 = string.IsNullOrEmpty(sNgayKT1) ? System.DateTime.MaxValue : DateTime.Parse(sNgayKT1);
                            var sDateEnd2 = string.IsNullOrEmpty(sNgayKT2) ? System.DateTime.MaxValue : DateTime.Parse(sNgayKT2);
                            if (string.IsNullOrEmpty(sNgayKT1) && string.IsNullOrEmpty(sNgayKT2))
                            {
                                sDateEnd2 = sDateEnd1;
                            }

                            // Overlap is first tested with the IsInPeriod extension in both
                            // directions. On a hit, focus goes to the first row of the pair when
                            // that row has no end date, and to the second row otherwise.
                            if (sDateStart1.IsInPeriod(sDateStart2, sDateEnd2) || sDateStart2.IsInPeriod(sDateStart1, sDateEnd1))
                            {
                                ExMessageBox.Show(2680, StartupBase.SysObj, "Có ngày hiệu lực trùng!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                GrdCt.ActiveCell = (GrdCt.Records[(string.IsNullOrEmpty(sNgayKT1) ? iStt : iStt1)] as DataRecord).Cells["ngay_hl1"];
                                GrdCt.Focus();
                                return false;
                            }
                            else if (IsOverlappedPeriod(sDateStart1, sDateEnd1, sDateStart2, sDateEnd2))
                            {
                                ExMessageBox.Show(2680, StartupBase.SysObj, "Có ngày hiệu lực trùng!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                GrdCt.ActiveCell = (GrdCt.Records[iStt] as DataRecord).Cells["ngay_hl1"];
                                GrdCt.Focus();
                                return false;
                            }
                        }
                    }
                }

                // The per-row checks walk the sorted copy, so messages come in material and
                // start-date order, while iStt still focuses the matching grid record.
                decimal decSLThayThe = new decimal(0);

                String sNgayHieuLuc1 = string.Empty;
                String sNgayHieuLuc2 = string.Empty;
                for (int i = 0; i < dtTable.DefaultView.Count; i++)
                {
                    String sStt = dtTable.DefaultView[i]["stt"].ToString().Trim();
                    iStt = string.IsNullOrEmpty(sStt) ? 0 : int.Parse(sStt);
                    sNgayHieuLuc1 = dtTable.DefaultView[i]["ngay_hl1"].ToString();
                    sNgayHieuLuc2 = dtTable.DefaultView[i]["ngay_hl2"].ToString();

                    if (sNgayHieuLuc1 == "")
                    {
                        ExMessageBox.Show(2645, StartupBase.SysObj, "Chưa nhập ngày bắt đầu!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdCt.ActiveCell = (GrdCt.Records[iStt] as DataRecord).Cells["ngay_hl1"];
                        GrdCt.Focus();
                        return false;
                    }
                    else if (sNgayHieuLuc1.Substring(0, 2) != "01")
                    {
                        ExMessageBox.Show(2650, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdCt.ActiveCell = (GrdCt.Records[iStt] as DataRecord).Cells["ngay_hl1"];
                        GrdCt.Focus();
                        return false;
                    }


                    // An end date is optional. When given, it must not come before the start date
                    // and must satisfy IsLastDayOfMonth.
                    if (sNgayHieuLuc2 != "")
                    {
                        if (DateTime.Parse(sNgayHieuLuc1) > DateTime.Parse(sNgayHieuLuc2))
                        {
                            ExMessageBox.Show(2655, StartupBase.SysObj, "Ngày kết thúc phải lớn hơn hoặc bằng bắt đầu!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdCt.ActiveCell = (GrdCt.Records[iStt] as DataRecord).Cells["ngay_hl2"];
                            GrdCt.Focus();
                            return false;
                        }
                        else if (!(DateTime.Parse(sNgayHieuLuc2).IsLastDayOfMonth()))
                        {
                            ExMessageBox.Show(2685, StartupBase.SysObj, "Ngày kết thúc không hợp lệ!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdCt.ActiveCell = (GrdCt.Records[iStt] as DataRecord).Cells["ngay_hl2"];
                            GrdCt.Focus();
                            return false;
                        }
                    }

                    decSLThayThe = decimal.Parse(dtTable.DefaultView[i]["sl_dm"].ToString());
                    // Zero is rejected. Rows from NewRowCt start at zero, so every added line
                    // needs its quantity filled in.
                    if (decSLThayThe == 0)
                    {
                        ExMessageBox.Show(2660, StartupBase.SysObj, "Chưa nhập số lượng định mức kế hoạch!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdCt.ActiveCell = (GrdCt.Records[iStt] as DataRecord).Cells["sl_dm"];
                        GrdCt.Focus();
                        return false;
                    }
                }
            }
            else
            {
                // With no material lines at all, the message is shown and the cursor moves to the
                // grid's first cell.
                ExMessageBox.Show(2665, StartupBase.SysObj, "Chưa nhập mã vật tư!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                GrdCt.ExecuteCommand(DataPresenterCommands.CellFirstOverall);
                GrdCt.Focus();
                return false;
            }


            return true;
        }

        /// <summary>
        /// Closed intervals overlap when each one starts no later than the other ends. Days 1–10
        /// against 5–20 gives true. Days 1–4 against 5–9 gives false, because 5 is later than 4.
        /// </summary>
        private bool IsOverlappedPeriod(DateTime tStart1, DateTime tEnd1, DateTime tStart2, DateTime tEnd2)
        {
            return (tStart1 <= tEnd2) && (tStart2 <= tEnd1);
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// After a material code cell leaves edit mode, copies both name columns from the lookup
        /// hosted in that cell's editor into the same record. Other fields need nothing here.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            if (this.GrdCt.ActiveCell == null)
                return;

            switch (e.Cell.Field.Name)
            {
                case "ma_vt":
                    // Nothing is copied when the editor value is null or the lookup found no row,
                    // so the earlier names remain.
                    if (e.Editor.Value == null)
                        return;
                    var txtAutoMaVT = ControlFunction.GetAutoCompleteControl((e.Editor as ControlHostEditor));
                    if (txtAutoMaVT.RowResult != null)
                    {
                        e.Cell.Record.Cells["ten_vt"].Value = txtAutoMaVT.RowResult["ten_vt"];
                        e.Cell.Record.Cells["ten_vt2"].Value = txtAutoMaVT.RowResult["ten_vt2"];
                    }
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Its arguments are ignored, which is why F8 can call it with nulls just to append a blank
        /// line.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            NewRowCt();
            return true;
        }

        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            // A close vetoed by Form_Closing is completed here. Otherwise, focus is moved to the
            // OK button at background priority, after the grid finishes the delete.
            if (isCloseForm)
            {
                this.Close();
                return;
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
            {
                GridOkCancel.pnlButton.btnOk.Focus();
            }));
        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!FormInEditMode.IsEditMode)
                return;
            switch (e.Key)
            {
                // F4 appends a line only when the active line already has a material code, then
                // activates the new last record's material code cell.
                case Key.F4:
                    {
                        var r = GrdCt.ActiveRecord as DataRecord;
                        if (r == null || r.Cells["ma_vt"].Value == null || r.Cells["ma_vt"].Value.ToString() == "")
                            break;
                        else
                        {
                            NewRowCt();
                            GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];
                        }
                        break;
                    }
                case Key.F8:
                    {
                        // Asks for confirmation with No as the default button; answering No leaves
                        // the grid unchanged.
                        if (ExMessageBox.Show(2670, StartupBase.SysObj, "Có chắc chắn xóa không?", "Ledger Suite 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            break;
                        var r = GrdCt.ActiveRecord as DataRecord;
                        if (r != null)
                        {
                            int iIndexHeader = 0;
                            // Deleting the only remaining line first appends a blank one, so the
                            // grid keeps a line to edit.
                            if (r.Index == 0)
                            {
                                if (GrdCt.Records.Count == 1)
                                    GrdCt_AddNewRecord(null, null);
                            }
                            // Keeps the active column's index so the same column can be
                            // reactivated on the last record; it is 0 when no cell is active.
                            iIndexHeader = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;


                            // Edit mode is ended with changes discarded before the row is removed,
                            // so no pending edit stays on it.
                            GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

                            if (iIndexHeader >= 0)
                            {
                                // The grid is bound to the filtered view, so the record's data item
                                // is the row to remove, whatever the view's order.
                                dsTmp.Tables[1].Rows.Remove((r.DataItem as DataRowView).Row);
                                dsTmp.Tables[1].AcceptChanges();
                                if (GrdCt.Records.Count > 0)
                                {
                                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                                    GrdCt.ActiveCell = (GrdCt.Records[GrdCt.Records.Count - 1] as DataRecord).Cells[iIndexHeader];
                                }
                            }

                        }
                        break;

                    }
            }
        }

        /// <summary>
        /// Ctrl+N with either Ctrl key is read from the keyboard state rather than from the event's
        /// key. It appends a line like F4 does, but without the edit-mode check.
        /// </summary>
        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.N))
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    var r = GrdCt.ActiveRecord as DataRecord;
                    if (r == null || r.Cells["ma_vt"].Value == null || r.Cells["ma_vt"].Value.ToString() == "")
                        return;
                    else
                    {
                        NewRowCt();
                        GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                        GrdCt.ActiveCell = (GrdCt.Records[GrdCt.Records.Count - 1] as DataRecord).Cells["ma_vt"];
                    }
                }
        }

        /// <summary>
        /// When focus leaves the box, refreshes the workshop name from the lookup result. With no
        /// result, the label keeps its previous text.
        /// </summary>
        private void txtMaPx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaPx != null)
            {
                if (txtMaPx.RowResult != null)
                    lblTenPx.Text = txtMaPx.RowResult[(StartupBase.M_LAN.Equals("V") ? "ten_px" : "ten_px2")].ToString();
            }
            else
            {
                lblTenPx.Text = "";
            }
        }

        /// <summary>
        /// Same as the workshop label, using ten_vt or ten_vt2 depending on the language.
        /// </summary>
        private void txtMaSp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaSp != null)
            {
                if (txtMaSp.RowResult != null)
                    lblTenSp.Text = txtMaSp.RowResult[(StartupBase.M_LAN.Equals("V") ? "ten_vt" : "ten_vt2")].ToString();
            }
            else
            {
                lblTenSp.Text = "";
            }
        }

        /// <summary>
        /// New rows get this form's tag so they pass the view's tag filter and appear in the grid.
        /// Dates start as null and the quantity as zero. Exceptions are logged, not rethrown.
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                var vRowNew = dsTmp.Tables[1].NewRow();
                vRowNew["tag"] = sTag;
                vRowNew["ngay_hl1"] = DBNull.Value;
                vRowNew["ngay_hl2"] = DBNull.Value;
                vRowNew["sl_dm"] = 0;
                dsTmp.Tables[1].Rows.Add(vRowNew);
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
        }

        /// <summary>
        /// If the active cell is the first cell of its record and that cell is empty, the close is
        /// cancelled, focus moves to Cancel, and isCloseForm is set so GrdCt_RecordDelete closes
        /// the form later. In any other state the close goes ahead.
        /// </summary>
        private void Form_Closing(object sender, CancelEventArgs e)
        {
            if ((this.GrdCt.ActiveCell != null) && (this.GrdCt.ActiveCell.Record.Cells[0].IsActive) &&
                ((this.GrdCt.ActiveCell.Record.Cells[0].Value == DBNull.Value) || (string.IsNullOrEmpty(this.GrdCt.ActiveCell.Record.Cells[0].Value.ToString()))))
            {
                this.GridOkCancel.pnlButton.btnCancel.Focus();
                e.Cancel = true;
                isCloseForm = true;
                return;
            }
            e.Cancel = false;
        }

        private void GridOkCancel_GotFocus(object sender, RoutedEventArgs e)
        {
            // Attaches pnlButton_GotFocus, whose body is empty, to the button panel's GotFocus
            // event.
            GridOkCancel.pnlButton.GotFocus += new RoutedEventHandler(pnlButton_GotFocus);
        }

        void pnlButton_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void txtDenngay_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void txtDenngay_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void txtTungay_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void txtTungay_LostFocus(object sender, RoutedEventArgs e)
        {

        }

    }
}
