/*
 * Shows a picker window of source documents: StartUp.GetHdb fills dsHdm with header rows in table
 * 0 and their detail lines in table 1, shown in GrdBrowse and GrdBrowseCt. Activating a header
 * filters the detail grid to that header's stt_rec. A boolean "tag" column marks the selection and
 * is kept in step both ways: tagging a header tags all of its lines, and tagging a line sets its
 * header to whether any of its lines is tagged. On OK, the tagged detail lines are appended to
 * StartUpTrans.DsTrans.Tables[1] as new lines of the voucher being edited, each linked back to its
 * source document, and the window closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;

namespace ARCTHDR
{
    /// <summary>
    /// Browser
    /// </summary>
    public partial class FrmView : Form
    {
        /// <summary>
        /// True only while SelectCtFromCT writes a header tag; SelectPH checks it and then skips
        /// cascading that tag down to the detail rows.
        /// </summary>
        bool IsMyChecked = false;
        int flagChangeRec = 0;//mot so su kien no se duoc denh dau - nếu giá trị của flagCgangeRec =0 --> bỏ qua sự kiện thay đổi còn t.h khác thì chạy sự kiện
        bool isChangeRec = false;
        string key = string.Empty;
        public bool isOk = false;
        /// <summary>
        /// Table 0 holds header rows and table 1 detail rows; both carry a bool "tag" column and
        /// are joined on stt_rec.
        /// </summary>
        public DataSet dsHdm;

        public FrmView(string filter, string ma_ct)
        {
            InitializeComponent();

            // Lay du lieu
            dsHdm = StartUp.GetHdb(filter, ma_ct);

            GrdBrowse.DataSource = dsHdm.Tables[0].DefaultView;
            GrdBrowseCt.DataSource = dsHdm.Tables[1].DefaultView;

            var stringBrowse3 = StartUp.stringBrowse3;
            var stringBrowse4 = StartUp.stringBrowse4;

            var hidenFields = new List<string>();

            // Foreign-currency fields are hidden from both grids only when every header row has a
            // blank ma_nt or one equal to M_MA_NT0; then ma_nt, ty_gia, ty_giaf and the schema's
            // foreign-currency columns are dropped. A table without a ma_nt column keeps all
            // fields.
            if (dsHdm.Tables[0].DefaultView.Table.Columns.Contains("ma_nt"))
            {
                var hasForeignCurrency = dsHdm.Tables[0].DefaultView.Cast<DataRowView>().Any(x =>
                {
                    string ma_nt = x["ma_nt"].ToString().Trim();
                    if (ma_nt == "")
                        return false;
                    return ma_nt != JalroTra.StartupBase.M_MA_NT0;
                });
                if (!hasForeignCurrency)
                {
                    hidenFields = JalroTra.Sql.Schema.GetListColumnForeignCurrency().ToList();
                    hidenFields.AddRange(new[] { "ma_nt", "ty_gia", "ty_giaf" });
                }
            }
            // The layout strings are cut down to fields that exist in each table and are not
            // hidden, and the field layouts and sum lists are then built from the reduced strings.
            stringBrowse3 = GetStrBrowse(StartUp.stringBrowse3, dsHdm.Tables[0],hidenFields);
            stringBrowse4 = GetStrBrowse(StartUp.stringBrowse4, dsHdm.Tables[1], hidenFields); ;
            var FdParent = SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowse, stringBrowse3, dsHdm.Tables[0]);
            this.GrdBrowse.FieldLayouts.Add(FdParent);
            SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowse, stringBrowse3);
            var FdParentCt = SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowseCt, stringBrowse4, dsHdm.Tables[1]);
            this.GrdBrowseCt.FieldLayouts.Add(FdParentCt);
            SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowseCt, stringBrowse4);

        }


        private void checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Committing the edit first makes the row's "tag" value reflect the click that just
            // happened before it is read below.
            GrdBrowse.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            // The handler is attached to the whole grid for every button click, so anything other
            // than a checkbox bound to a DataRecord is ignored.
            CheckBox checkbox = e.OriginalSource as CheckBox;
            if (checkbox == null) checkbox = e.Source as CheckBox;
            if (checkbox == null) return;
            DataRecord dr = checkbox.DataContext as DataRecord;
            DataRowView a = dr == null ? null : (DataRowView)dr.DataItem;
            if (a == null) return;
            // The binding has already written the row's tag, so only the cascade to its detail
            // lines is needed here.
            SelectPH((bool)a["tag"], a);
        }

        private void checkbox_Checked(object sender, RoutedEventArgs e)
        {
            // One handler serves both states because the new value is read from the row, not from
            // the event.
            checkbox_Unchecked(sender, e);
        }

        private void checkboxCt_Unchecked(object sender, RoutedEventArgs e)
        {
            GrdBrowseCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            // When reached through the routed click handler the sender is the grid, so the
            // original and then the direct event source are tried next.
            CheckBox checkbox = sender as CheckBox;
            if (checkbox == null) checkbox = e.OriginalSource as CheckBox;
            if (checkbox == null) checkbox = e.Source as CheckBox;
            if (checkbox == null) return;
            DataRecord rec = checkbox.DataContext as DataRecord;
            if (rec == null) return;
            object dataitem = rec.DataItem;
            DataRowView a = (DataRowView)dataitem;
            SelectCtFromCT((bool)a["tag"], a);
        }

        private void checkboxCt_Checked(object sender, RoutedEventArgs e)
        {
            checkboxCt_Unchecked(sender, e);
        }


        private void GrdBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                BasicGridView a = sender as BasicGridView;
                if (a.ActiveRecord != null)
                {
                    if (a.ActiveRecord.Index >= 0 && a.ActiveRecord.RecordType == RecordType.DataRecord)
                    {
                        // The filter is rebuilt from scratch on every activation; for stt_rec X it
                        // becomes "1 =1  and  stt_rec = 'X'", so only that header's lines show.
                        dsHdm.Tables[1].DefaultView.RowFilter = "";
                        string string_filter = "1 =1 ";
                        if (flagChangeRec != 0)
                            isChangeRec = true;
                        string_filter += String.Format("{0} {1} = '{2}'", string_filter == "" ? "" : " and ", "stt_rec", (((object)a.ActiveRecord as DataRecord).DataItem as DataRowView)["stt_rec"].ToString());
                        dsHdm.Tables[1].DefaultView.RowFilter += string_filter;
                        GrdBrowseCt.DataSource = dsHdm.Tables[1].DefaultView;
                    }
                }
            }
            catch (Exception exx)
            {
                ErrorLog.CatchMessage(exx);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            isOk = false;
            // Deferred to background priority so the grids have generated their records;
            // activating the first record fires GrdBrowse_RecordActivated to filter the detail
            // grid, and the click handlers are attached only after that.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
            {
                if (GrdBrowse.Records.Count > 0)
                    GrdBrowse.ActiveRecord = GrdBrowse.Records[0];
                GrdBrowse.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(checkbox_Checked));
                GrdBrowseCt.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(checkboxCt_Checked));
            }));
        }

        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            key = e.Key.ToString();
            // Escape closes the window without copying anything.
            if (e.Key.Equals(Key.Escape))
                this.Close();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            var _tbHdm = dsHdm.Tables[0].Clone();
            _tbHdm.TableName = "tbPH";
            dsHdm.Tables[0].AsEnumerable().Where(x => x.Field<bool>("tag")).CopyToDataTable(_tbHdm, LoadOption.PreserveChanges);

            // Only detail rows tagged true are taken; headers count only through the tags they
            // pushed down to their lines.
            var _tbCt = dsHdm.Tables[1].Clone();
            _tbCt.TableName = "tbCT";
            dsHdm.Tables[1].AsEnumerable().Where(x => x.Field<bool>("tag")).CopyToDataTable(_tbCt, LoadOption.PreserveChanges);


            // The view is copied into an array first because deleting rows while enumerating the
            // live DefaultView would change it mid-loop; lines with a blank tk_dt are removed and
            // AcceptChanges then drops them for good.
            DataRowView[] rvRows = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray();
            foreach (DataRowView rvItem in rvRows)//Xóa dòng rổng
            {
                if (string.IsNullOrEmpty(rvItem["tk_dt"].ToString().Trim()))
                {
                    rvItem.Delete();
                }
            }
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            // New line numbers continue from the lines that remain: with 2 left, the first
            // appended row is formatted from 2 with the M_FORMAT_stt_rec0 pattern and the next
            // from 3.
            int _iSttRec0 = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
            foreach (DataRowView rv in _tbCt.DefaultView)
            {

                DataRow rowCt = StartUpTrans.DsTrans.Tables[1].NewRow();
                // Each new line takes stt_rec, so_ct and ngay_ct from the first header row of the
                // target voucher, and starts with zero price, amount and tax.
                rowCt["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                rowCt["stt_rec0"] = String.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), _iSttRec0);
                _iSttRec0 = _iSttRec0 + 1;
                rowCt["stt_rec0_hdb"] = rv["stt_rec0"];
                rowCt["ma_ct"] = StartUpTrans.Ma_ct;
                rowCt["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                rowCt["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                rowCt["so_luong"] = rv["so_luong"];
                rowCt["gia_nt2"] = 0;
                rowCt["tien_nt2"] = 0;
                rowCt["gia2"] = 0;
                rowCt["tien2"] = 0;
                rowCt["tk_dt"] = rv["tk_dt"];
                rowCt["ten_tk_dt"] = rv["ten_tk_dt"];
                rowCt["ten_tk_dt2"] = rv["ten_tk_dt2"];
                rowCt["ten_vt"] = rv["ten_vt"];
                rowCt["dien_giaii"] = rv["dien_giaii"];
                rowCt["thue_suati"] = 0;
                rowCt["thue"] = 0;
                rowCt["thue_nt"] = 0;
                rowCt["dvt"] = rv["dvt"];
                // The source document's date, number, stt_rec and stt_rec0 are stored in the *_hdb
                // columns as the link back to it.
                rowCt["ngay_hdb"] = rv["ngay_ct"];
                rowCt["so_hdb"] = rv["so_ct"];
                string hdb = rv["so_ct"].ToString();
                rowCt["stt_rec_hdb"] = rv["stt_rec"];

                // Each optional column is copied, trimmed, only when the source detail table has
                // it.
                if (_tbCt.Columns.Contains("ma_loai"))
                    rowCt["ma_loai"]=rv["ma_loai"].ToString().Trim();
                if (_tbCt.Columns.Contains("so_khung"))
                    rowCt["so_khung"] = rv["so_khung"].ToString().Trim();
                if (_tbCt.Columns.Contains("so_may"))
                    rowCt["so_may"] = rv["so_may"].ToString().Trim();
                if (_tbCt.Columns.Contains("bien_kiem_soat_ptvc"))
                    rowCt["bien_kiem_soat_ptvc"] = rv["bien_kiem_soat_ptvc"].ToString().Trim();
                if (_tbCt.Columns.Contains("ten_nguoi_gui_hang"))
                    rowCt["ten_nguoi_gui_hang"] = rv["ten_nguoi_gui_hang"].ToString().Trim();
                if (_tbCt.Columns.Contains("dc_nguoi_gui_hang"))
                    rowCt["dc_nguoi_gui_hang"] = rv["dc_nguoi_gui_hang"].ToString().Trim();
                if (_tbCt.Columns.Contains("mst_nguoi_gui_hang"))
                    rowCt["mst_nguoi_gui_hang"] = rv["mst_nguoi_gui_hang"].ToString().Trim();
                if (_tbCt.Columns.Contains("sodd_nguoi_gui_hang"))
                    rowCt["sodd_nguoi_gui_hang"] = rv["sodd_nguoi_gui_hang"].ToString().Trim();

                StartUpTrans.DsTrans.Tables[1].Rows.Add(rowCt);
            }


            // check collects distinct non-empty stt_rec_hdb values; an empty value is never added
            // because every string contains the empty string, so check stays empty unless some
            // line links to a source document.
            string check = string.Empty;
            foreach (DataRowView rv in StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                if (!check.Contains(rv["stt_rec_hdb"].ToString()))
                    check += String.Format(";{0}",rv["stt_rec_hdb"].ToString()); 
            }
            foreach (DataRowView item in StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                if (string.IsNullOrEmpty(item["so_hdb"].ToString().Trim()))
                    item["so_hdb"] = string.Empty;
                if(string.IsNullOrEmpty(item["stt_rec_hdb"].ToString().Trim()))
                    item["stt_rec_hdb"] = string.Empty;
            }
            

            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            // is_f5 on the target header is set to "1" whenever at least one line of the voucher
            // is linked to a source document.
            if (!string.IsNullOrEmpty(check.ToString()))
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["is_f5"] = "1";
            this.Close();
        }
        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            
        }

        void SelectAll(bool tag)
        {
            // Each header goes through SelectPH so that its detail lines follow; records that are
            // not DataRecords arrive as null and are skipped there.
            for (int i = 0; i < GrdBrowse.Records.Count; i++)
            {
                DataRecord rec = GrdBrowse.Records[i] as DataRecord;
                SelectPH(tag, rec);
            }
        }

        void SelectCtAll(bool tag)
        {
            // Only the detail cells change here; header tags are not recomputed.
            for (int i = 0; i < GrdBrowseCt.Records.Count; i++)
            {
                DataRecord rec = GrdBrowseCt.Records[i] as DataRecord;
                rec.Cells["tag"].Value = tag;
            }
        }

        private void GrdBrowse_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            key = e.Key.ToString();
            // Modifiers must be exactly Control, so Ctrl+A tags every header together with its
            // lines and Ctrl+U clears them all, while Ctrl+Shift or Ctrl+Alt does nothing.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                // Space with no modifier toggles the active header and cascades the new value to
                // its lines.
                if (Keyboard.IsKeyDown(Key.Space))
                {
                    DataRecord rec = GrdBrowse.ActiveRecord as DataRecord;
                    if (rec == null) return;
                    if ((bool)rec.Cells["tag"].Value) SelectPH(false, rec);
                    else SelectPH(true, rec);
                }
            }
        }

        private void GrdBrowseCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectCtAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectCtAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (Keyboard.IsKeyDown(Key.Space))
                {
                    DataRecord rec = GrdBrowseCt.ActiveRecord as DataRecord;
                    if (rec == null) return;
                    // Space toggles only the active line's cell, and focus is then handed back to
                    // the detail grid at background priority so it stays there after the toggle.
                    rec.Cells["tag"].Value = !(bool)rec.Cells["tag"].Value;
                    Dispatcher ds = GrdBrowse.Dispatcher;
                    Action _param = () =>
                    {
                        GrdBrowseCt.Focus();

                    };
                    ds.BeginInvoke(_param, DispatcherPriority.Background);

                    return;
                }
            }
        }

        void SelectPH(bool tag, DataRecord rec)
        {
            // Group, summary and other non-data records are ignored.
            if (rec == null || rec.RecordType != RecordType.DataRecord) return;
            Cell cellCheck = rec.Cells["tag"];
            cellCheck.Value = tag;
            string stt_rec = rec.Cells["stt_rec"].Value.ToString();
            // The header cell is still written while IsMyChecked is set; only the cascade to the
            // detail lines is skipped.
            if (IsMyChecked) return;
            SelectCtFromPH(tag, stt_rec);
        }

        void SelectPH(bool tag, DataRowView rec)
        {
            if (IsMyChecked) return;
            string stt_rec = rec["stt_rec"].ToString();
            SelectCtFromPH(tag, stt_rec);
        }

        void SelectCtFromPH(bool tag, string stt_rec)
        {
            // Every detail row whose trimmed stt_rec equals the given key receives the tag;
            // AcceptChanges afterwards commits the edits so the tag changes are not left pending
            // on the rows.
            foreach (DataRow dr in dsHdm.Tables[1].Rows)
            {
                if (dr["stt_rec"].ToString().Trim().Equals(stt_rec)) dr["tag"] = tag;
            }
            dsHdm.AcceptChanges();
        }

        void SelectCtFromCT(bool tag, DataRecord rec)
        {
            SelectCtFromCT(tag,rec.DataItem as DataRowView);
        }
        void SelectCtFromCT(bool tag, DataRowView rec)
        {
            GrdBrowse.ActiveCell = null;
            IsMyChecked = true;
            string stt_rec = rec["stt_rec"].ToString();
            var drow = dsHdm.Tables[0].Rows.Cast<DataRow>().FirstOrDefault(x => x["stt_rec"].ToString() == stt_rec);
            // A header is tagged when any of its lines is tagged and untagged when none is;
            // IsMyChecked stays true around the write so SelectPH, if reached meanwhile, does not
            // push the value back down to every line.
            bool b = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(a => a["stt_rec"].ToString() == stt_rec).All(x => !(bool)x["tag"]);
            bool c = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(a => a["stt_rec"].ToString() == stt_rec).Any(x => (bool)x["tag"]);
            if (b) drow["tag"] = false;
            if (c) drow["tag"] = true;
            dsHdm.Tables[0].AcceptChanges();
            IsMyChecked = false;
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            key = e.Key.ToString();
        }

        string GetStrBrowse(string fields, DataTable tbl,List<string> hidenfields)
        {
            string str = string.Empty;
            // Entries are name:rest pairs split on ';'; for example "so_ct:A;ma_nt:B;zz:C", with
            // ma_nt hidden and no zz column, gives "so_ct:A". Blank entries are dropped.
            var vs = fields.Split(';').Where(x =>
            {
                if (string.IsNullOrEmpty(x)) return false;
                var name = x.Split(':')[0];
                if (!tbl.Columns.Contains(name)) return false;
                if (hidenfields.Any(c=>c==name)) return false;
                return true;
            });
            str = String.Join(";", vs.Where(a => !string.IsNullOrEmpty(a)).ToArray());
            return str;
        }
    }
}
