// Stays a copy of 405_ARCTHD4's FrmView: it reads this part's StartUp (GetHdb, stringBrowse3/4), which this part's Run fills.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Data.SqlClient;
using System.Windows.Controls.Primitives;

namespace ARCTHD7
{
	/// <summary>
	/// Interaction logic for FrmView.xaml
	/// </summary>
	public partial class FrmView : Form
	{
        public bool isOk;
        public DataSet dsHdm;
        private bool IsMyChecked = false;

        private string key = string.Empty;

        public FrmView(string filter,string ma_ct)
        {
            InitializeComponent();
            dsHdm = StartUp.GetHdb(filter, ma_ct);
            GrdBrowse.DataSource = dsHdm.Tables[0].DefaultView;
            GrdBrowseCt.DataSource = dsHdm.Tables[1].DefaultView;
            string browse1 = StartUp.stringBrowse3;
            string browse2 = StartUp.stringBrowse4;

            List<string> hidenfields = new List<string>();
            var fc = dsHdm.Tables[0].DefaultView.Table.Columns.Contains("ma_nt");
            if (fc)
            {
                // Foreign-currency columns are hidden only when no invoice uses a currency other
                // than the base one. Blank ma_nt counts as base.
                var fc2 = dsHdm.Tables[0].DefaultView.Cast<DataRowView>().Any(x => x["ma_nt"].ToString().Trim() != "" && x["ma_nt"].ToString().Trim() != StartupBase.M_MA_NT0);
                if (!fc2)
                {
                    hidenfields = Sql.Schema.GetListColumnForeignCurrency().ToList();
                    hidenfields.AddRange(new string[] { "ma_nt", "ty_gia", "ty_giaf" });
                }
            }

            browse1 = GetStrBrowse(StartUp.stringBrowse3,dsHdm.Tables[0], hidenfields);
            browse2 = GetStrBrowse(StartUp.stringBrowse4, dsHdm.Tables[1], hidenfields);

            FieldLayout field1 = SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowse, browse1, dsHdm.Tables[0]);
            GrdBrowse.FieldLayouts.Add(field1);
            SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowse, browse1);

            FieldLayout field2 = SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowseCt, browse2, dsHdm.Tables[1]);
            GrdBrowseCt.FieldLayouts.Add(field2);
            SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowseCt, browse2);
        }

        private void checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            // The edit is committed first so the "tag" value read below is the one just clicked.
            GrdBrowse.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            var sourece = e.OriginalSource as CheckBox;
            if (sourece == null) sourece = e.Source as CheckBox;
            if (sourece == null) return;
            DataRecord record = sourece.DataContext as DataRecord;
            DataRowView dataItem = (DataRowView)record.DataItem;
            if (dataItem == null) return;
            // Ticking or unticking an invoice applies the same value to all of its lines.
            SelectPH((bool)dataItem["tag"], dataItem);
        }

        private void checkbox_Checked(object sender, RoutedEventArgs e)
        {
            checkbox_Unchecked(sender, e);
        }

        private void checkboxCt_Unchecked(object sender, RoutedEventArgs e)
        {
            GrdBrowseCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            var sourece = sender as CheckBox;
            if (sourece == null) sourece = e.OriginalSource as CheckBox;
            if (sourece == null) sourece = e.Source as CheckBox;
            if (sourece == null) return;
            DataRecord record = sourece.DataContext as DataRecord;
            DataRowView dataItem = (DataRowView)record.DataItem;
            // Ticking a line recalculates its invoice's tick from all of that invoice's lines.
            SelectCtFromCT((bool)dataItem["tag"], dataItem);            
        }

        private void checkboxCt_Checked(object sender, RoutedEventArgs e)
        {
            checkboxCt_Unchecked(sender, e);
        }

        private void GrdBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                var grd = sender as BasicGridView;
                if (grd.ActiveRecord != null)
                {
                    if (grd.ActiveRecord.Index >= 0 && grd.ActiveRecord.RecordType == RecordType.DataRecord)
                    {
                        // The filter is cleared before the += below, otherwise filters from
                        // earlier activations would pile up.
                        dsHdm.Tables[1].DefaultView.RowFilter = "";
                        // The "1 =1" prefix means each condition can always be joined with "and".
                        string filter = "1 =1 ";
                        filter += string.Format("{0} {1} = '{2}'", filter == "" ? "" : " and ", "stt_rec", (((DataRecord)grd.ActiveRecord).DataItem as DataRowView)["stt_rec"].ToString());
                        dsHdm.Tables[1].DefaultView.RowFilter += filter;
                        GrdBrowseCt.DataSource = dsHdm.Tables[1].DefaultView;
                    }
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            isOk = false;

            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // Deferred to Background priority so the grids have built their records before the
                // first one is activated and the click handlers are attached.
                if (GrdBrowse.Records.Count > 0) GrdBrowse.ActiveRecord = GrdBrowse.Records[0];
                // Click events from the tick boxes inside each grid bubble up to these handlers,
                // which are attached to the grid.
                GrdBrowse.AddHandler(CheckBox.ClickEvent, new RoutedEventHandler(checkbox_Checked));
                GrdBrowseCt.AddHandler(CheckBox.ClickEvent, new RoutedEventHandler(checkboxCt_Checked));
            }));

        }

        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            key = e.Key.ToString();
            // Escape closes the dialog, and isOk stays false.
            if (e.Key.Equals(Key.Escape)) Close();

        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Clone copies only the schema, so s and s2 hold just the ticked invoices and lines.
            var s = dsHdm.Tables[0].Clone();
            s.TableName = "tbPH";
            dsHdm.Tables[0].AsEnumerable().Where(x => x.Field<bool>("tag")).CopyToDataTable(s, LoadOption.PreserveChanges);
            var s2 = dsHdm.Tables[1].Clone();
            s2.TableName = "tbCT";
            dsHdm.Tables[1].AsEnumerable().Where(x => x.Field<bool>("tag")).CopyToDataTable(s2, LoadOption.PreserveChanges);
            var c = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray();
            foreach (var item in c)
            {
                // Blank detail rows (no ma_vt) are removed and committed first. Otherwise they
                // would be kept and numbered along with the copied invoice lines.
                if (string.IsNullOrEmpty(item["ma_vt"].ToString().Trim()))
                {
                    try
                    {
                        item.Delete();

                    }
                    catch (Exception) { }
                }
            }
            // AcceptChanges drops the deleted rows, so the loops below only see live rows.
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            int i = 1;
            foreach (DataRowView item in s2.DefaultView)
            {
                DataRow r = StartUpTrans.DsTrans.Tables[1].NewRow();
                // Every new line takes its key, number and date from the current voucher header,
                // which is the first row of the header view.
                r["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                // This numbering is provisional. All lines are renumbered below once the invoice
                // order is known.
                r["stt_rec0"] = string.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), i++);
                r["stt_rec0_hdb"] = item["stt_rec0"];
                r["ma_ct"] = StartUpTrans.Ma_ct;
                r["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                r["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                r["so_luong"] = item["so_luong"];
                // Prices and amounts start at zero; only the quantity is carried over from the
                // invoice line.
                r["gia_nt2"] = 0;
                r["tien_nt2"] = 0;
                r["gia2"] = 0;
                r["tien2"] = 0;
                r["ton13"] = DBNull.Value;
                r["ma_vt"] = item["ma_vt"];
                r["ten_vt"] = item["ten_vt"];
                r["ten_vt2"] = item["ten_vt2"];
                r["ma_kho_i"] = item["ma_kho_i"];
                r["dvt"] = item["dvt"];
                r["gia_ton"] = item["gia_ton"];
                r["vt_ton_kho"] = item["vt_ton_kho"];
                r["sua_tk_vt"] = item["sua_tk_vt"];
                // The item's account from the invoice line also fills tk_vt_dmvt.
                r["tk_vt_dmvt"] = item["tk_vt"];
                r["tk_dt"] = item["tk_dt"];
                r["tk_vt"] = item["tk_vt"];
                r["sl_min"] = item["sl_min"];
                r["lot_nbr"] = item["lot_nbr"];
                r["dmvt_dvt"] = item["dmvt_dvt"];
                r["dmvt_dvt_hai"] = item["dmvt_dvt_hai"];
                r["ngay_hdb"] = item["ngay_ct"];
                r["so_hdb"] = item["so_ct"];
                var pngay = item["so_ct"].ToString();
                r["stt_rec_hdb"] = item["stt_rec"];
                if(s2.Columns.Contains("ma_loai")) r["ma_loai"] = item["ma_loai"].ToString().Trim();
                if (s2.Columns.Contains("so_khung")) r["so_khung"] = item["so_khung"].ToString().Trim();
                if (s2.Columns.Contains("ma_loai")) r["so_may"] = item["so_may"].ToString().Trim();
                if (s2.Columns.Contains("bien_kiem_soat_ptvc")) r["bien_kiem_soat_ptvc"] = item["bien_kiem_soat_ptvc"].ToString().Trim();
                if (s2.Columns.Contains("ten_nguoi_gui_hang")) r["ten_nguoi_gui_hang"] = item["ten_nguoi_gui_hang"].ToString().Trim();
                if (s2.Columns.Contains("dc_nguoi_gui_hang")) r["dc_nguoi_gui_hang"] = item["dc_nguoi_gui_hang"].ToString().Trim();
                if (s2.Columns.Contains("mst_nguoi_gui_hang")) r["mst_nguoi_gui_hang"] = item["mst_nguoi_gui_hang"].ToString().Trim();
                if (s2.Columns.Contains("sodd_nguoi_gui_hang")) r["sodd_nguoi_gui_hang"] = item["sodd_nguoi_gui_hang"].ToString().Trim();
                StartUpTrans.DsTrans.Tables[1].Rows.Add(r);
            }
            string so_hdb = string.Empty;
            foreach (DataRowView item in StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                // Builds a semicolon-joined list of the invoice keys the lines point to. For
                // example, keys A1, A1 and B2 give ";A1;B2", which becomes "A1;B2" once the
                // leading separator is cut. An empty key is never added, because every string
                // contains "".
                if (!so_hdb.Contains(item["stt_rec_hdb"].ToString())) so_hdb += string.Format(";{0}", item["stt_rec_hdb"].ToString());
            }
            if (!string.IsNullOrEmpty(so_hdb)) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_hdb"] = so_hdb.Substring(1, so_hdb.Length - 1);
            int stt = 1;
            string l_M_FORMAT_stt_rec0 = StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString();
            foreach (DataRowView item in StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                if (string.IsNullOrEmpty(item["so_hdb"].ToString().Trim())) item["so_hdb"] = string.Empty;
                if (string.IsNullOrEmpty(item["stt_rec_hdb"].ToString().Trim())) item["stt_rec_hdb"] = string.Empty;
            }
            // Renumbering runs only when lines were copied in this confirm.
            if (s2.Rows.Count > 0)
            {
                try
                {
                    // Lines sort by invoice number, then invoice date, then invoice key.
                    // Left-padding to 30 makes shorter numbers sort first, so "9" comes before
                    // "12". A line with no ngay_hdb sorts as date 00000000.
                    var d = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().OrderBy(x => x["so_hdb"].ToString().Trim().PadLeft(30) + (x["ngay_hdb"] is DateTime ? ((DateTime)x["ngay_hdb"]).ToString("yyyyMMdd") : "00000000") + x["stt_rec_hdb"].ToString()).ToArray();
                    foreach (var item in d)
                    {
                        var item0 = item;
                        item0["stt_rec0"] = string.Format(l_M_FORMAT_stt_rec0, stt++);
                    }
                }
                catch (Exception)
                {
                }
            }
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            // The voucher is marked as filled only when at least one line refers to an invoice.
            if (!string.IsNullOrEmpty(so_hdb.ToString())) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["is_f5"] = "1";
            Close();
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Ctrl+A ticks and Ctrl+U unticks every invoice, and each one spreads its tick to its
        /// lines.
        /// </summary>
        private void SelectAll(bool tag)
        {
            for (int i = 0; i < GrdBrowse.Records.Count; i++)
            {
                var rec = GrdBrowse.Records[i] as DataRecord;
                SelectPH(tag, rec);
            }            
        }

        private void SelectCtAll(bool tag)
        {
            for (int i = 0; i < GrdBrowseCt.Records.Count; i++)
            {
                var rec = GrdBrowseCt.Records[i] as DataRecord;
                rec.Cells["tag"].Value = tag;
            }
        }

        private void GrdBrowse_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            key = (e.Key).ToString();
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A)) SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U)) SelectAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None)
                if (Keyboard.IsKeyDown(Key.Space))
                {
                    var rec = GrdBrowse.ActiveRecord as DataRecord;
                    if (rec == null) return;
                    // Space toggles the tick on the active invoice.
                    if ((bool)rec.Cells["tag"].Value) SelectPH(false, rec); else SelectPH(true, rec);
                }
        }

        private void GrdBrowseCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A)) SelectCtAll(true);
                if (Keyboard.IsKeyDown(Key.U)) SelectCtAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None)
                if (Keyboard.IsKeyDown(Key.Space))
                {
                    var rec = GrdBrowseCt.ActiveRecord as DataRecord;
                    if (rec == null) return;
                    rec.Cells["tag"].Value = !(bool)(rec.Cells["tag"].Value);
                    // Focus is handed back to the line grid after the toggle is processed, so
                    // Space can be pressed again.
                    GrdBrowse.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        GrdBrowseCt.Focus();
                    }), DispatcherPriority.Background);
                }
        }

        private void SelectPH(bool tag, DataRecord rec)
        {
            if (rec == null || rec.RecordType != RecordType.DataRecord) return;
            var c = rec.Cells["tag"];
            c.Value = tag;
            var stt_rec = rec.Cells["stt_rec"].Value.ToString();
            // The header cell is updated even when the flag is set; only the spread to the lines
            // is skipped.
            if (IsMyChecked) return;
            SelectCtFromPH(tag,stt_rec);            
        }

        private void SelectPH(bool tag, DataRowView rec)
        {
            if (IsMyChecked) return;
            var stt_rec = rec["stt_rec"].ToString();
            SelectCtFromPH(tag, stt_rec);
        }

        private void SelectCtFromPH(bool tag, string stt_rec)
        {
            foreach (DataRow item in dsHdm.Tables[1].Rows)
            {
                if (item["stt_rec"].ToString().Trim().Equals(stt_rec)) item["tag"] = tag;
            }
            dsHdm.AcceptChanges();
        }

        private void SelectCtFromCT(bool tag, DataRecord rec)
        {
            SelectCtFromCT(tag, ((DataRecord)rec).DataItem as DataRowView);
        }

        private void SelectCtFromCT(bool tag, DataRowView rec)
        {
            GrdBrowse.ActiveCell = null;
            // While this flag is set, SelectPH returns before pushing the header tick down to the
            // lines. This stops a line-driven header change from overwriting the user's line
            // selection.
            IsMyChecked = true;
            var stt_rec = rec["stt_rec"].ToString();
            var pPH = dsHdm.Tables[0].Rows.Cast<DataRow>().FirstOrDefault(x => x["stt_rec"].ToString() == stt_rec);
            // All() is true for an invoice with no lines, so its header gets unticked. Otherwise
            // the header stays ticked while at least one of its lines is ticked.
            var a = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(x => x["stt_rec"].ToString() == stt_rec).All(x => !(bool)x["tag"]);
            var b = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(x => x["stt_rec"].ToString() == stt_rec).Any(x => (bool)x["tag"]);
            if (a) pPH["tag"] = false;
            if (b) pPH["tag"] = true;
            dsHdm.Tables[0].AcceptChanges();
            IsMyChecked = false;
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            key = (e.Key).ToString();
        }

        private string GetStrBrowse(string fields, DataTable tbl, List<string> hidenfields)
        {
            string strFields;
            Func<string, bool> selector = delegate (string x)
            {
                if (string.IsNullOrEmpty(x))
                {
                    return false;
                }
                // A field entry has the form "name:…", and only the part before the first colon is
                // checked. Entries that are empty, not in the table, or in the hidden list are
                // left out.
                string name = x.Split(new char[] { ':' })[0];
                if (!tbl.Columns.Contains(name))
                {
                    return false;
                }
                if (hidenfields.Any<string>(d => d == name))
                {
                    return false;
                }
                return true;
            };
            strFields = string.Join(";", fields.Split(new char[] { ';' }).Where(selector).Where<string>(a => !string.IsNullOrEmpty(a)).ToArray<string>());
            return strFields;
        }
    }
}
