using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using LorlaNor; using System.Data.SqlClient;
using LordeVik;
using SmErrorLib;
using SmVoucherLib;
using JalroTra;
using JalroTra.ControlLib;

namespace Insoctpxd
{
    /// <summary>
    /// Interaction logic for FrmInsoctpxd.xaml
    /// </summary>
    public partial class FrmInsoctpxd : FormTrans
    {
#if OTHER_VERSION // repeats of FrmInsoctpxd.xaml.cs's iRow, IsInEditMode and constructor
        public static int iRow = 0;
        CodeValueBindingObject IsInEditMode = new CodeValueBindingObject { Value = false };
        public FrmInsoctpxd()
        {
            InitializeComponent();
        }
#endif

        private void GrdCt_PreviewEditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            try
            {
                // While the flag is false, every field edit is ignored: no recalculation, no
                // totals, no lookups.
                if (!IsInEditMode.Value) return;//Binding lại, không xử lý trong trường hợp sửa dữ liệu ở hàm EditedCtLoad

                DataRowView drMaster = StartUpTrans.DsTrans.Tables["master"].DefaultView[0];

                Infragistics.Windows.DataPresenter.DataRecord dataRecord = e.Cell.Record as Infragistics.Windows.DataPresenter.DataRecord;
                DataRowView drCtView = dataRecord.DataItem as DataRowView;
                if (drCtView.Row.RowState == DataRowState.Deleted || drCtView.Row.RowState == DataRowState.Detached)
                    return;

                if (GrdCt.ActiveCell != null)
                {
                    Decimal ty_gia = JalroTra.Sys.Data.ToDec(drMaster["ty_gia"]); //Valuechange sẽ thay đổi giá trị
                    Int32 sua_tien = (Int32)JalroTra.Sys.Data.ToDec(drMaster["sua_tien"]);

                    switch (e.Cell.Field.Name)
                    {
                        //TH1: có 1 textbox tại detail -------------------------------------
                        //do không ghi nhận change của textbox (nó nằm trong control host) nên phải xử lý tại detail
                        case "ma_vt":
                            // A null value leaves the whole handler through return, not break, so
                            // nothing further runs for this edit.
                            if (e.Editor.Value == null) return;
                            AutoCompleteTextBox ac = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            // A changed item goes through OnMa_vt_Changed. An unchanged item in
                            // edit mode only reloads the warehouse lookup and rechecks it.
                            if (ac.IsDataChanged)
                            {
                                OnMa_vt_Changed(e.Cell, ac);

                            }
                            else
                            {
                                if (this.IsEditMode)
                                {
                                    Infragistics.Windows.DataPresenter.CellValuePresenter dataPresenter = Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_kho_i"]);
                                    AutoCompleteTextBox ac1 = ControlFunction.GetAutoCompleteControl(dataPresenter.Editor as ControlHostEditor);
                                    if (ac1 != null)
                                    {
                                        ac1.SearchInit();
                                        CheckDmfixDmkho(ac1);
                                    }
                                }
                            }

                            break;

                        case "dvt": //TH1: textbox có dạng combobox, nolock list nên sinh ra column (3 column)
                            if (e.Editor.Value == null) return;
                            UpdateTonKho(e.Cell.Record);
                            break;
                        case "ma_kho_i":
                            if (e.Editor.Value == null) return;
                            if (e.Cell.IsDataChanged)
                            {
                                DataRowView dataRowVitem = e.Cell.Record.DataItem as DataRowView;
                                Infragistics.Windows.DataPresenter.CellValuePresenter dataPresenter = Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_vt"]);
                                AutoCompleteTextBox ac1 = ControlFunction.GetAutoCompleteControl(dataPresenter.Editor as ControlHostEditor);
                                // The item lookup row may not be loaded yet when only the
                                // warehouse changed. SearchInit fills it so sua_tk_vt and tk_vt
                                // can be read. An item with sua_tk_vt 0 gets its account forced
                                // onto the line.
                                if (ac1.RowResult == null) ac1.SearchInit();
                                if (ac1.RowResult != null)
                                {
                                    if (ac1.RowResult["sua_tk_vt"] != DBNull.Value && Convert.ToDecimal(ac1.RowResult["sua_tk_vt"]) == 0)
                                    {
                                        e.Cell.Record.Cells["tk_vt"].Value = ac1.RowResult["tk_vt"].ToString();
                                        dataRowVitem["tk_vt_dmvt"] = ac1.RowResult["tk_vt"].ToString();
                                    }
                                }

                                AutoCompleteTextBox ac2 = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                                if (ac2 != null)
                                {
                                    ac2.SearchInit();
                                    if (ac2.RowResult != null)
                                    {
                                        // This runs after the item account is applied above, so a
                                        // non-blank warehouse tk_dl always wins over the item's
                                        // tk_vt for both tk_vt and tk_vt_dmvt.
                                        if (ac2.RowResult["tk_dl"] != DBNull.Value && !String.IsNullOrEmpty(ac2.RowResult["tk_dl"].ToString().Trim()))
                                        {
                                            if (ac2.RowResult["tk_dl"].ToString() != "")
                                                e.Cell.Record.Cells["tk_vt"].Value = ac2.RowResult["tk_dl"].ToString();
                                            dataRowVitem["tk_vt_dmvt"] = ac2.RowResult["tk_dl"].ToString();
                                        }
                                        // Each name and address copy is guarded because the
                                        // warehouse lookup row may not carry these columns.
                                        if (ac2.RowResult.Table.Columns.Contains("dia_chi")) e.Cell.Record.Cells["dia_chi_kho"].Value = ac2.RowResult["dia_chi"];
                                        if (ac2.RowResult.Table.Columns.Contains("ten_kho")) e.Cell.Record.Cells["ten_kho"].Value = ac2.RowResult["ten_kho"];
                                        if (ac2.RowResult.Table.Columns.Contains("ten_kho2")) e.Cell.Record.Cells["ten_kho2"].Value = ac2.RowResult["ten_kho2"];
                                    }
                                }
                                // Stock is refreshed only when the item lookup row was found.
                                if (ac1.RowResult != null) UpdateTonKho(e.Cell.Record);
                            }
                            break;

                        case "so_luong":
                            Boolean b_so_luong = false;
                            if (e.Editor.Value == null)
                                b_so_luong = true;
                            else
                                if (e.Editor.Value.ToString().Trim() == "")
                                b_so_luong = true;

                            // A blank quantity is written back as 0 so the reads below and the
                            // column sum see a number.
                            if (b_so_luong) e.Cell.Record.Cells["so_luong"].Value = 0;

                            Int32 Gia_ton1 = 0;
                            Decimal So_luong1 = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["so_luong"].Value);
                            AutoCompleteTextBox ac1_So_luong = ControlFunction.GetAutoCompleteControl(Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_vt"]).Editor as ControlHostEditor);
                            if (ac1_So_luong.RowResult != null)
                            {
                                Gia_ton1 = (Int32)JalroTra.Sys.Data.ToDec(ac1_So_luong.RowResult["gia_ton"]);
                                if (Gia_ton1 == 3)
                                {
                                    // A zero quantity for a gia_ton 3 item stops here unless
                                    // M_SL0_NTXT_CK is "1". The 0 stays in the cell, but no
                                    // amounts or totals are recalculated.
                                    if (StartUp.M_SL0_NTXT_CK != "1" && So_luong1 == 0)
                                    {
                                        ExMessageBox.Show(1050, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                                        return;
                                    }
                                }

                            }
                            // This override runs after the zero-quantity check above, so that
                            // check still uses the item's gia_ton. From here on, px_gia_dd "1"
                            // makes every line recompute tien_nt and tien from the stored prices,
                            // whatever the item's own gia_ton is.
                            if (drMaster["px_gia_dd"].ToString().Trim() == "1") Gia_ton1 = 2;//Xử lý ngoại lệ, xác định chiều ở các detail

                            if (e.Cell.IsDataChanged) //Cell này thay đổi, thường tất cả các detail của ct xày ra
                            {
                                // The total is summed over the whole detail table, not just the
                                // edited record, so every line's quantity counts.
                                drMaster["t_so_luong"] = SumFunction(StartUpTrans.DsTrans.Tables["detail"], "so_luong", 0);

                                Decimal Tien_nt21 = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["tien_nt2"].Value);
                                Decimal Tien_nt1 = JalroTra.Sys.Data.ToDec(drCtView["tien_nt"]); //Object gốc, không thay đổi

                                Decimal Tien21 = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["tien2"].Value);
                                Decimal Tien1 = JalroTra.Sys.Data.ToDec(drCtView["tien"]);

                                Decimal Gia_nt21 = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["gia_nt2"].Value);
                                Decimal Gia_nt1 = JalroTra.Sys.Data.ToDec(drCtView["gia_nt"]);

                                // The local price is the foreign price times the rate, rounded to
                                // M_ROUND_GIA. Example: 12.5 × 23000 gives 287500.
                                Decimal Gia21_noi_te = SysFunc.Round(Gia_nt21 * ty_gia, StartUpTrans.M_ROUND_GIA);
                                Decimal Gia1_noi_te = SysFunc.Round(Gia_nt1 * ty_gia, StartUpTrans.M_ROUND_GIA);

                                // Original tien_nt and tien are rebuilt only when the stored price
                                // is non-zero, so a line with no price keeps its typed amount.
                                // Example: So_luong1 4 × Gia_nt1 12.5 gives tien_nt 50.
                                if (Gia_ton1 == 2)
                                {
                                    if (Gia_nt1 != 0) { drCtView["tien_nt"] = Tien_nt1 = SysFunc.Round(So_luong1 * Gia_nt1, StartUpTrans.M_ROUND_NT); }
                                    if (Gia1_noi_te != 0) { drCtView["tien"] = Tien1 = SysFunc.Round(So_luong1 * Gia1_noi_te, StartUpTrans.M_ROUND); }
                                }
                                Tien_nt21 = SysFunc.Round(So_luong1 * Gia_nt21, StartUpTrans.M_ROUND_NT);
                                if (Gia21_noi_te != 0) { e.Cell.Record.Cells["gia2"].Value = Gia21_noi_te; }
                                // A zero result leaves the previous tien_nt2 in place. Setting
                                // quantity or price to 0 therefore does not clear the amount.
                                if (Tien_nt21 != 0) { e.Cell.Record.Cells["tien_nt2"].Value = Tien_nt21; }

                                drMaster["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables["detail"], "tien_nt2", 0);
                                drMaster["t_tien_nt"] = SumFunction(StartUpTrans.DsTrans.Tables["detail"], "tien_nt", 0); //tự động update master

                                drMaster["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables["detail"], "tien2", 0);
                                drMaster["t_tien"] = SumFunction(StartUpTrans.DsTrans.Tables["detail"], "tien", 0);
                                // In base currency, local values are overwritten by the foreign
                                // ones. This must follow the sums above, or the t_tien and t_tien2
                                // just computed would stand instead of the foreign totals.
                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    e.Cell.Record.Cells["gia2"].Value = e.Cell.Record.Cells["gia_nt2"].Value;
                                    drCtView["gia"] = drCtView["gia_nt"];
                                    e.Cell.Record.Cells["tien2"].Value = e.Cell.Record.Cells["tien_nt2"].Value;
                                    drCtView["tien"] = drCtView["tien_nt"];

                                    drMaster["t_tien"] = drMaster["t_tien_nt"];
                                    drMaster["t_tien2"] = drMaster["t_tien_nt2"];
                                }
                            }
                            break;
                        case "gia_nt2":
                            Boolean b_gia_nt2 = false;
                            if (e.Editor.Value == null)
                                b_gia_nt2 = true;
                            else
                                if (e.Editor.Value.ToString().Trim() == "")
                                b_gia_nt2 = true;

                            if (b_gia_nt2) e.Cell.Record.Cells["gia_nt2"].Value = 0;

                            Decimal so_luong = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["so_luong"].Value);
                            Decimal gia_nt2 = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["gia_nt2"].Value);
                            Decimal gia2_noi_te = SysFunc.Round(gia_nt2 * ty_gia, StartUpTrans.M_ROUND_GIA);

                            if (so_luong != 0 && gia2_noi_te != 0)
                                e.Cell.Record.Cells["gia2"].Value = gia2_noi_te;

                            //Nếu là tiền nhập và Keypress thì không tính toán lại tiền.
                            Decimal tien_nt2;
                            tien_nt2 = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["tien_nt2"].Value);
                            // When sua_tien is not "1", the amount always follows quantity ×
                            // price. When it is "1", the typed tien_nt2 is kept and only converted
                            // to tien2 below.
                            if (drMaster["sua_tien"].ToString().Trim() != "1")
                            {
                                tien_nt2 = SysFunc.Round(so_luong * gia_nt2, StartUpTrans.M_ROUND_NT);
                                if (tien_nt2 != 0)
                                {
                                    e.Cell.Record.Cells["tien_nt2"].Value = tien_nt2;
                                    drMaster["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables["detail"], "tien_nt2", 0);
                                }
                            }

                            // Local amount from the foreign amount: for example, 50 × 23000 gives
                            // 1150000, rounded to M_ROUND. A zero result leaves the old tien2 and
                            // total untouched.
                            Decimal tien2 = LorlaNor.SysFunc.Round(tien_nt2 * ty_gia, StartUpTrans.M_ROUND);
                            if (tien2 != 0)
                            {
                                e.Cell.Record.Cells["tien2"].Value = tien2;
                                drMaster["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables["detail"], "tien2", 0);
                            }
                            if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                            {
                                e.Cell.Record.Cells["gia2"].Value = e.Cell.Record.Cells["gia_nt2"].Value;
                                e.Cell.Record.Cells["tien2"].Value = e.Cell.Record.Cells["tien_nt2"].Value;
                                drMaster["t_tien2"] = drMaster["t_tien_nt2"];
                            }

                            //Tính tiền lại theo số lượng, gia2 luôn đc tính lại
                            so_luong = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["so_luong"].Value);
                            if (e.Cell.IsDataChanged)
                            {
                                gia_nt2 = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["gia_nt2"].Value);
                                gia2_noi_te = LorlaNor.SysFunc.Round(gia_nt2 * ty_gia, StartUpTrans.M_ROUND_GIA);
                                if (so_luong != 0 && gia2_noi_te != 0)
                                {
                                    e.Cell.Record.Cells["gia2"].Value = gia2_noi_te;

                                }
                            }
                            break;
                        case "tien_nt2":
                            if (!e.Cell.IsDataChanged) break;
                            Boolean b_tien_nt2 = false;
                            if (e.Editor.Value == null)
                                b_tien_nt2 = true;
                            else
                                if (e.Editor.Value.ToString().Trim() == "")
                                b_tien_nt2 = true;

                            if (b_tien_nt2) e.Cell.Record.Cells["tien_nt2"].Value = 0;

                            Decimal tien_nt22 = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["tien_nt2"].Value);
                            Decimal so_luong22 = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["so_luong"].Value);
                            Decimal gia_nt22 = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["gia_nt2"].Value);

                            // A price is derived from the amount only while gia_nt2 is 0. Example:
                            // tien_nt2 100 over so_luong 8 gives 12.5. With zero quantity there is
                            // no division and the price is written as 0.
                            if (gia_nt22 == 0)
                            {
                                if (so_luong22 != 0) gia_nt22 = LorlaNor.SysFunc.Round(tien_nt22 / so_luong22, StartUpTrans.M_ROUND_GIA);
                                e.Cell.Record.Cells["gia_nt2"].Value = gia_nt22;

                                e.Cell.Record.Cells["gia2"].Value = LorlaNor.SysFunc.Round(gia_nt22 * ty_gia, StartUpTrans.M_ROUND_GIA);
                            }
                            drMaster["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables["detail"], "tien_nt2", 0);

                            decimal tien22 = LorlaNor.SysFunc.Round(tien_nt22 * ty_gia, StartUpTrans.M_ROUND);
                            if (tien22 != 0)
                            {
                                e.Cell.Record.Cells["tien2"].Value = tien22;
                                drMaster["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables["detail"], "tien2", 0);
                            }
                            if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                            {
                                e.Cell.Record.Cells["tien2"].Value = e.Cell.Record.Cells["tien_nt2"].Value;
                                drMaster["t_tien2"] = drMaster["t_tien_nt2"];
                            }
                            break;
                        case "tien2":
                            // Editing the local amount only re-totals t_tien2. It does not touch
                            // tien_nt2 or any price.
                            if (!e.Cell.IsDataChanged) break;
                            Boolean b_tien2 = false;
                            if (e.Editor.Value == null)
                                b_tien2 = true;
                            else
                                if (e.Editor.Value.ToString().Trim() == "")
                                b_tien2 = true;

                            if (b_tien2) e.Cell.Record.Cells["tien2"].Value = 0;

                            drMaster["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables["detail"], "tien2", 0);
                            break;
                        case "ma_vv_i":
                            //Update ma_td4 tương ứng với cột ma_vv_i 
                            if (e.Cell.IsDataChanged)
                            {
                                this.UpdateTonKho(e.Cell.Record);
                                Infragistics.Windows.DataPresenter.FieldCollection FC = e.Cell.DataPresenter.FieldLayouts[0].Fields;

                                // ma_td4_i is filled only when both columns exist in the grid
                                // layout. A "FALSE" result from get_matd4 keeps the current value.
                                if (FC.Any(x => x.Name == "ma_vv_i") && FC.Any(x => x.Name == "ma_td4_i"))
                                {

                                    string matd4 = StartUpTrans.get_matd4(StartUpTrans.Ma_ct, e.Cell.Record.Cells["ma_vt"].Value.ToString().Trim(), e.Cell.Record.Cells["ma_vv_i"].Value.ToString().Trim());
                                    if (!matd4.Equals("FALSE"))
                                        e.Cell.Record.Cells["ma_td4_i"].Value = matd4;

                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so the edit itself is still accepted.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Sự kiện EditModeEnded chỉ dùng trong Datagridview. Không dùng trong Field trong grid
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e) //Phát sinh dữ liệu dòng mới cho detail
        {
            // With this layout shown and tbl_AllowChange "0", no line can be added.
            if (GrdLayout11.Visibility == Visibility.Visible)
            {
                if (tbl_AllowChange.Text == "0")
                    return false;
            }
            Boolean Result = false;

            // chạy từ lưới nhap
            if (!this.IsEInvoice)
                Result = NewRowCt();
            
            return Result;
        }

        /// <summary>
        /// True only when M_SD_HDDT is "1", the unit's service row has dich_vu_hddt "4", and the
        /// selected txtMa_qs has is_hddt 1. Only the first service row is checked.
        /// </summary>
        bool IsFastEinvoice(string ma_dvcs)
        {
            // SearchInit runs first so RowResult reflects the current txtMa_qs text before is_hddt
            // is read.
            txtMa_qs.SearchInit();
            if (JalroTra.Sys.Option.M_SD_HDDT.Equals("1"))
            {
                // The subquery compares with =, so SQL Server raises an error if a unit maps to
                // more than one ma_kn. That error reaches the caller's catch and no line is added.
                string s_Sql = "SELECT dich_vu_hddt FROM tkhddt WHERE ma_kn = (SELECT ma_kn FROM tkhddtdv WHERE ma_dvcs = @ma_dvcs)";
                SqlCommand cmd = new SqlCommand(s_Sql);
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = ma_dvcs;
                DataTable dtrr = JalroTra.Sql.ExcuteReader(cmd).Tables[0];
                if (dtrr.Rows.Count == 0) return false;

                if (dtrr.Rows[0]["dich_vu_hddt"].ToString().Equals("4"))
                    if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1) return true; else return false;
                else return false;
            }
            else return false;
        }
        /// <summary>
        /// Thêm 1 dòng vào grid detail
        /// </summary>
        Boolean NewRowCt()
        {
            try
            {
                if (IsFastEinvoice(StartUpTrans.DsTrans.Tables["master"].DefaultView[0]["ma_dvcs"].ToString()))
                {
                    // The new line is counted before the check. Example: with a limit of 10 and 10
                    // visible lines, 11 exceeds it and the add is refused.
                    int iSoLuongDong = StartUpTrans.DsTrans.Tables["detail"].DefaultView.Count + 1;
                    if (iSoLuongDong > StartUp.M_LIMIT_HDDT_CT)
                    {
                        JalroTra.ExMessageBox.Show(8015, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        return false;
                    }
                }

                DataRow newRow;
                newRow = StartUpTrans.DsTrans.Tables["detail"].NewRow();

                newRow["stt_rec"] = StartUpTrans.DsTrans.Tables["master"].DefaultView[0]["stt_rec"];

                Int32 stt_rec0 = 1;
                // Max compares stt_rec0 as strings, so the next number is right only while all
                // stt_rec0 values have the same width. Deleted rows are skipped, so a removed last
                // line's number can be handed out again.
                String tmp = StartUpTrans.DsTrans.Tables["detail"].AsEnumerable()
                                .Where(r => r.RowState != DataRowState.Deleted)
                                .Where(b => b.Field<String>("stt_rec") == StartUpTrans.DsTrans.Tables["master"].DefaultView[0]["stt_rec"].ToString())
                                .Max(x => x.Field<String>("stt_rec0"));

                if (tmp != null)
                {
                    // If tmp does not parse, stt_rec0 becomes 0 and then 1 after the increment.
                    // With no existing lines, tmp is null and numbering starts at 1.
                    int.TryParse(tmp.ToString(), out stt_rec0);
                    stt_rec0++;
                    newRow["ma_kho_i"] = (GrdCt.Records[GrdCt.Records.Count - 1] as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma_kho_i"].Value; //lấy giá trị mh chọn kho mới nhất
                }
                newRow["stt_rec0"] = String.Format(JalroTra.Sys.Var.M_FORMAT_STT_REC0, stt_rec0);

                newRow["ma_ct"] = StartUpTrans.Ma_ct;

                newRow["so_ct"] = StartUpTrans.DsTrans.Tables["master"].DefaultView[0]["so_ct"];

                // An empty voucher date falls back to today's date.
                newRow["ngay_ct"] = (txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.dValue.Date);

                newRow["so_luong"] = 0;
                newRow["gia_nt"] = 0;
                newRow["tien_nt"] = 0;
                newRow["gia"] = 0;

                newRow["tien"] = 0;
                newRow["gia_nt2"] = 0;
                newRow["tien_nt2"] = 0;

                newRow["gia2"] = 0;
                newRow["tien2"] = 0;
                
                newRow["sl_dm"] = -1;

                newRow["ton13"] = DBNull.Value;
                newRow["ton13_dvt_hai"] = DBNull.Value;//Tính tồn 1 phát ra liền

                // The header warehouse wins. When it is blank, the previous line's warehouse is
                // carried down.
                newRow["ma_kho_i"] = txtMa_kho.Text;
                int lastRow = StartUpTrans.DsTrans.Tables["detail"].DefaultView.Count;

                if (lastRow > 0)
                {
                    if (txtMa_kho.Text.Trim() == "") newRow["ma_kho_i"] = StartUpTrans.DsTrans.Tables["detail"].DefaultView[lastRow - 1].Row["ma_kho_i"];
                    newRow["ma_nx_i"] = StartUpTrans.DsTrans.Tables["detail"].DefaultView[lastRow - 1].Row["ma_nx_i"];
                }
                else
                    newRow["ma_nx_i"] = StartUpTrans.DsTrans.Tables["master"].Rows[iRow]["ma_nx"];
                // Warehouse defaults and free-code fields are filled before Rows.Add, so the row
                // already holds them when it appears in the grid.
                LoadDmfixDmkho(newRow, "ma_kho_i");
                // Xử lý Freecode trong detail
                SmVoucherLib.FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct,
                    StartUpTrans.DsTrans.Tables["detail"].DefaultView, newRow, 1);

                // Thêm dòng VTCT trống đầu tiên
                StartUpTrans.DsTrans.Tables["detail"].Rows.Add(newRow);

                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                // On any failure no row is added and the caller sees false.
                return false;
            }
        }
    }
}
