/*
 * Edits an invoice held in a DataSet: the first row of table 0 is the header, bound to grdMain,
 * and table 1 holds the detail lines in GrdCt, while table 2 only takes part in the stt_rec
 * reordering. Imex.Ma_ct shapes the form: "PN3" hides the item columns and skips the ma_vt check,
 * and "PNC" hides only ma_vt_inv. DataSource must be set before loading. Resolving a customer code
 * or a ma_vt copies lookup columns into the header or the detail row. A paste validates codes and
 * caches dmvt rows in dsdm, reads them line by line, and then clears the cache.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using DalnoLio;
using SmVcLib4;

namespace SeldaVia
{
    /// <summary>
    /// Interaction logic for FrmInvVT.xaml
    /// </summary>
    public partial class FrmInvVT : Form
    {
        /// <summary>
        /// Binding objects taken from the XAML resources; each exposes a Text and a boolean Value
        /// that the markup can bind to.
        /// </summary>
        CodeValueBindingObject Voucher_Lan0, Voucher_Ma_nt0, Sd2Dvt;
        /// <summary>
        /// Null until DataSource is set; the load, focus and validation handlers read it without
        /// checking.
        /// </summary>
        DataSet ds = null;
        /// <summary>
        /// Per-paste cache of dmvt rows, filled when a paste is prepared and emptied when it
        /// completes.
        /// </summary>
        CodeChecker dsdm = new CodeChecker();

        public FrmInvVT()
        {
            InitializeComponent();
            Voucher_Lan0 = FindResource("Voucher_Lan0") as CodeValueBindingObject;
            // True only when the startup language M_LAN equals "V".
            Voucher_Lan0.Value = DalnoLio.StartupBase.M_LAN.Equals("V");

            Voucher_Ma_nt0 = FindResource("Voucher_Ma_nt0") as CodeValueBindingObject;
            Sd2Dvt = FindResource("sd2dvt") as CodeValueBindingObject;
            if (!DalnoLio.StartupBase.IsVie)
                Title = "Invoice";
            // The columns are hidden once, at construction, from the first field layout, so the
            // value of Imex.Ma_ct at that moment decides the layout for the form's lifetime.
            FieldCollection fields = GrdCt.FieldLayouts[0].Fields;
            // "PN3" hides all four item columns, which is why checkValid skips the ma_vt check for
            // it.
            if (Imex.Ma_ct == "PN3")
            {
                fields["ma_vt_inv"].Visibility = Visibility.Collapsed;
                fields["ma_vt"].Visibility = Visibility.Collapsed;
                fields["ten_vt"].Visibility = Visibility.Collapsed;
                fields["dvt"].Visibility = Visibility.Collapsed;
            }
            if (Imex.Ma_ct == "PNC")
            {
                fields["ma_vt_inv"].Visibility = Visibility.Collapsed;
            }
        }

        public DataSet DataSource
        {
            set
            {
                ds = value;
            }
            get
            {
                return ds;
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // With no header row the grids are not bound and nothing further is set up.
            if (ds.Tables[0].Rows.Count == 0)
                return;

            // Passes both detail tables, so DataSource needs at least three tables; a two-table
            // set fails at Tables[2].
            Ult.ReorderSttrec0(ds.Tables[0].DefaultView[0]["stt_rec"].ToString(), new DataTable[] { ds.Tables[1], ds.Tables[2] });
            grdMain.DataContext = ds.Tables[0].DefaultView;
            GrdCt.DataSource = ds.Tables[1].DefaultView;

            // Sorting the bound view orders the lines by ngay_ct0, then so_seri0, so_ct0 and
            // stt_rec0.
            ds.Tables[1].DefaultView.Sort = "ngay_ct0,so_seri0,so_ct0,stt_rec0";
            Voucher_Ma_nt0.Text = ds.Tables[0].DefaultView[0]["ma_nt"].ToString();
            // True when the header ma_nt equals M_MA_NT0, and false for any other currency.
            Voucher_Ma_nt0.Value = ds.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(DalnoLio.StartupBase.M_MA_NT0);

            Sd2Dvt.Text = DalnoLio.Sys.Option.M_2DVT_CK;
            // Only the exact text "1" makes Value true.
            Sd2Dvt.Value = DalnoLio.Sys.Option.M_2DVT_CK == "1";

            // Background priority defers focusing the code box until the pending loading and
            // layout work has run.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMa_kh.SetFocus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A failed check leaves the dialog open with focus already on the problem control.
            if (!checkValid()) return;
            DialogResult = true;
        }

        /// <summary>
        /// Checks the customer code first: empty text and an unresolved code each show a message
        /// and refocus txtMa_kh.
        /// </summary>
        public bool checkValid()
        {
            if (string.IsNullOrEmpty(txtMa_kh.Text))
            {
                Ult.Msg.Show(2, "Chưa vào mã nhà cung cấp!");
                txtMa_kh.SetFocus();
                return false;
            }
            else if (txtMa_kh.RowResult == null)
            {
                Ult.Msg.Show(3, "Mã nhà cung cấp không hợp lệ!");
                txtMa_kh.SetFocus();
                return false;
            }
            // Under "PN3" the item columns are hidden, so lines without ma_vt are accepted.
            if (Imex.Ma_ct == "PN3") return true;
            // The first record with a null or blank ma_vt is activated and focused, and the method
            // returns false.
            foreach (DataRecord record in GrdCt.Records)
            {
                Cell cell = record.Cells["ma_vt"];
                if (cell.Value == null || string.IsNullOrEmpty(cell.Value.ToString()))
                {
                    Ult.Msg.Show(1, "Chưa vào mã vật tư!");
                    GrdCt.ActiveCell = cell;
                    GrdCt.Focus();
                    return false;
                }

            }
            return true;
        }
        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            CellCollection cells = e.Cell.Record.Cells;
            // Edits with no active cell are ignored.
            if (GrdCt.ActiveCell == null)
                return;

            switch (e.Cell.Field.Name)
            {
                case "ma_vt":
                    // A cleared ma_vt cell leaves the other item columns as they were.
                    if (e.Editor.Value == null)
                        return;
                    AutoCompleteTextBox editor = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl(e.Editor as DalnoLio.ControlHostEditor);
                    // After SearchInit, RowResult holds the matched item row, or null when the
                    // typed code matched nothing.
                    editor.SearchInit();
                    var dataRow = editor.RowResult;
                    if (editor.RowResult == null)
                        return;
                    DataRowView dataRowView = e.Cell.Record.DataItem as DataRowView;
                    DataTable dataTable = dataRowView.Row.Table;
                    string loai_vt = editor.RowResult["loai_vt"].ToString().Trim();
                    // loai_vt, ten_vt, ten_vt2, dvt, tk_vt, vt_ton_kho, gia_ton, ma_kho_i and
                    // sua_tk_vt are written without a Contains check, so the detail table must
                    // contain them.
                    if (dataTable.Columns.Contains("sua_ten_vt")) dataRowView["sua_ten_vt"] = editor.RowResult["sua_ten_vt"].ToString().Trim();
                    dataRowView["loai_vt"] = loai_vt;
                    dataRowView["ten_vt"] = editor.RowResult["ten_vt"];
                    dataRowView["ten_vt2"] = editor.RowResult["ten_vt2"];
                    dataRowView["dvt"] = editor.RowResult["dvt"];
                    dataRowView["tk_vt"] = editor.RowResult["tk_vt"];
                    dataRowView["vt_ton_kho"] = editor.RowResult["vt_ton_kho"];
                    dataRowView["gia_ton"] = editor.RowResult["gia_ton"];
                    // ma_kho_i takes the item's ma_kho_def value; dataRow is the same row as
                    // RowResult.
                    dataRowView["ma_kho_i"] = dataRow["ma_kho_def"];
                    dataRowView["sua_tk_vt"] = editor.RowResult["sua_tk_vt"];
                    if (dataTable.Columns.Contains("dmvt_dvt")) dataRowView["dmvt_dvt"] = editor.RowResult["dvt"];
                    if (dataTable.Columns.Contains("dmvt_dvt_hai")) dataRowView["dmvt_dvt_hai"] = editor.RowResult["dvt_hai"];
                    // tk_nvl is copied only when the detail table has that column, just as the
                    // paste path does.
                    if (dataTable.Columns.Contains("tk_nvl")) dataRowView["tk_nvl"] = editor.RowResult["tk_nvl"];
                    break;
            }
        }

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The names are copied only after the code resolves to a row.
            if (txtMa_kh.RowResult == null)
                return;
            ds.Tables[0].DefaultView[0]["ten_kh"] = txtMa_kh.RowResult["ten_kh"].ToString().Trim();
            ds.Tables[0].DefaultView[0]["ten_kh2"] = txtMa_kh.RowResult["ten_kh2"].ToString().Trim();


        }

        protected override void OnPrepairPasteValuesIn(CellMatrix cells)
        {
            // ma_vt values missing from dmvt under status = 1 are marked as errors before the base
            // step.
            cells.AddErrorCode("ma_vt", CodeChecker.CheckNotExist("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1"));

            base.OnPrepairPasteValuesIn(cells);
            // An error skips the cache load, so OnPastingLine runs only for pastes that passed
            // checking.
            if (cells.HasError) return;
            dsdm.Clear();
            // The cache is rebuilt from scratch for the codes in this paste.
            dsdm.Load("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1");
        }
        protected override void OnCompletedPasteValuesIn(CellMatrix cells)
        {
            if (dsdm == null) return;
            // Clearing here keeps the rows from one paste from serving lookups in the next.
            dsdm.Clear();
            base.OnCompletedPasteValuesIn(cells);
        }

        protected override void OnPastingLine(PasteLineArgs e)
        {
            DataGridView grd = e.DataGrid as DataGridView;
            if (grd == null) return;
            int key = e.RecordIndex;
            DataRecord record = null;
            // Indexes inside the grid overwrite existing records; an index equal to or beyond the
            // count appends a record through NewRecord.
            if (key < grd.Records.Count)
                record = grd.Records[key] as DataRecord;
            else
            {
                record = grd.NewRecord();
                if (record == null) return;
            }

            foreach (DataPastedValue item in e.Values)
            {
                Cell cell = record.Cells[item.Field];
                if (cell == null)
                {
                    continue;
                }

                // The raw pasted value is stored before the cache lookup, so an unknown code still
                // lands in the cell.
                cell.Value = item.Value;
                DataRowView[] rows = null;
                DataRowView drow = null;
                switch (item.Field.Name)
                {
                    case "ma_vt":
                        rows = dsdm.FindRows("dmvt", "ma_vt", item.Value.ToString());
                        if (rows.Length == 0)
                        {
                            // With no cached row, continue skips Handled and the base call for
                            // this value.
                            continue;
                        }
                        // Takes the first cached match for the code.
                        UpdateMaVtRelatedFields(record, rows[0].Row);

                        break;
                }
                // These run once per pasted value.
                e.Handled = true;
                base.OnPastingLine(e);
            }
        }
        private void UpdateMaVtRelatedFields(DataRecord record, DataRow vt)
        {
            // Fills a detail row from a dmvt row during a paste; each column is copied only if the
            // detail table has it.
            if (record == null || vt == null) return;
            DataRowView detDataRow = record.DataItem as DataRowView;
            if (detDataRow == null) return;
            DataTable dataTable = detDataRow.Row.Table;
            if (dataTable.Columns.Contains("sua_ten_vt")) detDataRow["sua_ten_vt"] = vt["sua_ten_vt"].ToString().Trim();
            if (dataTable.Columns.Contains("loai_vt")) detDataRow["loai_vt"] = vt["loai_vt"].ToString().Trim();
            if (dataTable.Columns.Contains("ten_vt")) detDataRow["ten_vt"] = vt["ten_vt"];
            if (dataTable.Columns.Contains("ten_vt2")) detDataRow["ten_vt2"] = vt["ten_vt2"];
            if (dataTable.Columns.Contains("dvt")) detDataRow["dvt"] = vt["dvt"];
            if (dataTable.Columns.Contains("tk_vt")) detDataRow["tk_vt"] = vt["tk_vt"];
            if (dataTable.Columns.Contains("vt_ton_kho")) detDataRow["vt_ton_kho"] = vt["vt_ton_kho"];
            if (dataTable.Columns.Contains("gia_ton")) detDataRow["gia_ton"] = vt["gia_ton"];
            if (dataTable.Columns.Contains("ma_kho_i")) detDataRow["ma_kho_i"] = vt["ma_kho_def"];
            if (dataTable.Columns.Contains("sua_tk_vt")) detDataRow["sua_tk_vt"] = vt["sua_tk_vt"];
            if (dataTable.Columns.Contains("dmvt_dvt")) detDataRow["dmvt_dvt"] = vt["dvt"];
            if (dataTable.Columns.Contains("dmvt_dvt_hai")) detDataRow["dmvt_dvt_hai"] = vt["dvt_hai"];
            if (dataTable.Columns.Contains("tk_nvl")) detDataRow["tk_nvl"] = vt["tk_nvl"];

            // EndEdit commits the copied values to the underlying row.
            detDataRow.EndEdit();

        }
    }
}
