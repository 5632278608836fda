/*
 * Shows a two-level selection window: a header grid bound to table 0 and a detail grid bound to
 * table 1 of a data set loaded by filter, the two linked by stt_rec, with each row carrying a
 * boolean tag column that marks it as selected. The constructor pre-tags details already present
 * in StartUp.daCT and lifts those tags up to their headers. Ticking a header pushes its tag down
 * to all of its details, while ticking a detail recomputes its header, with IsMyChecked stopping
 * that header change from flowing back down. Activating a header filters the detail grid to its
 * rows, and OK sets isOk and closes the window.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace SMPBBPHT
{
    public partial class FrmView : Form
    {
        /// <summary>
        /// While set, both SelectPH overloads skip pushing a header tag down to the details, so a
        /// header change made by SelectCtFromCT cannot overwrite the detail tags that caused it.
        /// </summary>
        private bool IsMyChecked = false;
        /// <summary>
        /// Reset to false on load and set to true only by the OK handler.
        /// </summary>
        public bool isOk;
        public DataSet dsHdm;
        private int flagChangeRec = 0;
        public FrmView(string filter)
        {
            InitializeComponent();
            // Table 0 holds the headers and table 1 the details; both must have stt_rec and a
            // non-null boolean tag column, because the tag is cast to bool throughout.
            dsHdm = StartUp.GetHdb(filter);
            // A detail row starts tagged when one row in StartUp.daCT matches both its stt_rec and
            // its stt_rec0, compared after trimming.
            foreach (DataRowView rowdsct in StartUp.daCT.DefaultView)
                foreach (DataRow drhd in dsHdm.Tables[1].Rows)
                    if (drhd["stt_rec"].ToString().Trim().Equals(rowdsct["stt_rec"].ToString().Trim()) && drhd["stt_rec0"].ToString().Trim().Equals(rowdsct["stt_rec0"].ToString().Trim()))
                        drhd["tag"] = true;
            // Accepting here keeps the pre-tagging from showing up as pending row changes.
            dsHdm.Tables[1].AcceptChanges();

            foreach (DataRow dr in dsHdm.Tables[0].Rows)
            {
                // A header is tagged when at least one of its details is tagged; unlike the loop
                // above, this stt_rec comparison is not trimmed.
                bool checkedDrHd = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(a => (a["stt_rec"].ToString() == dr["stt_rec"].ToString())).Any(x => (bool)x["tag"]);
                if (checkedDrHd)
                    dr["tag"] = true;
            }
            dsHdm.Tables[0].AcceptChanges();

            GrdBrowse.DataSource = dsHdm.Tables[0].DefaultView;
            GrdBrowseCt.DataSource = dsHdm.Tables[1].DefaultView;

            // Columns and summary rows for each grid come from the layout strings, stringBrowse3
            // for headers and stringBrowse4 for details.
            var fl = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowse, StartUp.stringBrowse3, dsHdm.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fl);
            LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowse, StartUp.stringBrowse3);

            var flCt = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowseCt, StartUp.stringBrowse4, dsHdm.Tables[1]);
            GrdBrowseCt.FieldLayouts.Add(flCt);
            LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowseCt, StartUp.stringBrowse4);
        }
        private void checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Ending edit mode first commits the clicked checkbox into the row, so the tag read
            // below is the new value.
            GrdBrowse.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            var chkSender = e.OriginalSource as System.Windows.Controls.CheckBox;

            if (chkSender == null) chkSender = e.Source as System.Windows.Controls.CheckBox;

            if (chkSender == null) return;
            var myRecord = chkSender.DataContext as DataRecord;
            var dataitem = (DataRowView)myRecord.DataItem;
            if (dataitem == null) return;
            // Only propagates the header's tag to its details; the header cell itself already
            // holds the committed value.
            SelectPH((bool)dataitem["tag"], dataitem);
        }
        private void checkbox_Checked(object sender, RoutedEventArgs e)
        {
            checkbox_Unchecked(sender, e);
        }
        private void checkboxCt_Unchecked(object sender, RoutedEventArgs e)
        {
            GrdBrowseCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            // Tries the sender first, then the original and direct event sources, since the
            // clicked checkbox can arrive in any of them.
            var chkSender = sender as System.Windows.Controls.CheckBox;

            if (chkSender == null)
                chkSender = e.OriginalSource as System.Windows.Controls.CheckBox;
            if (chkSender == null)
                chkSender = e.Source as System.Windows.Controls.CheckBox;
            if (chkSender == null)
                return;

            var myRecord = chkSender.DataContext as DataRecord;
            var dataitem = (DataRowView)myRecord.DataItem;
            // Recomputes the header tag from all details sharing this stt_rec.
            SelectCtFromCT((bool)dataitem["tag"], dataitem);
        }
        private void checkboxCt_Checked(object sender, RoutedEventArgs e)
        {
            checkboxCt_Unchecked(sender, e);
        }

        private void GrdBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                var grdTest = sender as BasicGridView;
                if (grdTest.ActiveRecord != null)
                {
                    // nếu 1 record được focus và đó không phải là record trống thì tìm ct tương ứng
                    if (grdTest.ActiveRecord.Index >= 0 && grdTest.ActiveRecord.RecordType == RecordType.DataRecord)
                    {
                        dsHdm.Tables[1].DefaultView.RowFilter = "";
                        var filter = "1 =1 ";
                        // For stt_rec X the final filter reads "1 =1  and  stt_rec = 'X'", so the
                        // detail grid shows only that header's rows.
                        filter += string.Format("{0} {1} = '{2}'", filter == "" ? "" : " and ",  "stt_rec", ((((Record)grdTest.ActiveRecord) as DataRecord).DataItem as DataRowView)["stt_rec"].ToString() + "");
                        dsHdm.Tables[1].DefaultView.RowFilter+=filter;
                        GrdBrowseCt.DataSource = dsHdm.Tables[1].DefaultView;
                    }
                }
            }
            catch (System.Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            isOk = false;
            // Deferred to background priority so the grids have built their records first;
            // activating record 0 fires RecordActivated, which filters the details to the first
            // header.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
            {
                if (GrdBrowse.Records.Count > 0)
                    GrdBrowse.ActiveRecord = GrdBrowse.Records[0];
                // Both grids listen for CheckBox.ClickEvent, so any checkbox click inside them
                // reaches the handlers above.
                GrdBrowse.AddHandler(System.Windows.Controls.CheckBox.ClickEvent, new RoutedEventHandler(checkbox_Checked));
                GrdBrowseCt.AddHandler(System.Windows.Controls.CheckBox.ClickEvent, new RoutedEventHandler(checkboxCt_Checked));
            }));
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isOk = true;
            // Clones copy the schema only; Field<bool> then requires every tag to be non-null, and
            // only tagged rows are copied into tbPH and tbCT.
            DataTable dtHd = dsHdm.Tables[0].Clone();
            dtHd.TableName = "tbPH";
            dsHdm.Tables[0].AsEnumerable().Where(x => x.Field<bool>("tag")).CopyToDataTable(dtHd, LoadOption.PreserveChanges);

            DataTable dtCt = dsHdm.Tables[1].Clone();
            dtCt.TableName = "tbCT";
            dsHdm.Tables[1].AsEnumerable().Where(x => x.Field<bool>("tag")).CopyToDataTable(dtCt, LoadOption.PreserveChanges);
            string strCheckItem = string.Empty;
            // Builds a list like ";A;B" from the stt_rec of each selected header.
            for (int i = 0; i < dtHd.Rows.Count; i++)
                strCheckItem += string.Format(";{0}", dtHd.Rows[i]["stt_rec"].ToString());
            Close();
        }

        private void SelectAll(bool tag)
        {
            // Records holds only the header grid's top-level records; SelectPH skips any entry
            // that is not a data record.
            for (int i = 0; i < GrdBrowse.Records.Count; i++)
            {
                var rec = GrdBrowse.Records[i] as DataRecord;
                SelectPH(tag, rec);
            }
        }
        private void SelectCtAll(bool tag)
        {
            // The detail grid shows only the active header's rows, so Ctrl+A or Ctrl+U here
            // affects just those rows.
            for (int i = 0; i < GrdBrowseCt.Records.Count; i++)
            {
                var rec = GrdBrowseCt.Records[i] as DataRecord;
                rec.Cells["tag"].Value = tag;
            }
        }
        private void GrdBrowse_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+A does nothing; Space acts only
            // with no modifier held.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None && Keyboard.IsKeyDown(Key.Space))
            {
                var rec = GrdBrowse.ActiveRecord as DataRecord;
                if (rec == null) return;
                if ((bool)rec.Cells["tag"].Value)
                    SelectPH(false, rec);
                else
                    SelectPH(true, rec);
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
            if (Keyboard.Modifiers == ModifierKeys.None && Keyboard.IsKeyDown(Key.Space))
            {
                var rec = GrdBrowseCt.ActiveRecord as DataRecord;
                if (rec == null) return;
                rec.Cells["tag"].Value = !(bool)rec.Cells["tag"].Value;
                // Focus is put back on the detail grid at background priority, after the current
                // key handling has finished.
                GrdBrowse.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    GrdBrowseCt.Focus();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void SelectPH(bool tag, DataRecord rec)
        {
            // Writes the tag into the grid cell, then propagates it to the details unless
            // IsMyChecked is set.
            if (rec == null || rec.RecordType != RecordType.DataRecord) return;
            var cell = rec.Cells["tag"];
            cell.Value = tag;
            var stt_rec = rec.Cells["stt_rec"].Value.ToString();
            if (IsMyChecked) return;
            SelectCtFromPH(tag, stt_rec);
        }

        private void SelectPH(bool tag, DataRowView rec)
        {
            if (IsMyChecked) return;
            var stt_rec = rec["stt_rec"].ToString();            
            SelectCtFromPH(tag, stt_rec);
        }

        private void SelectCtFromPH(bool tag, string stt_rec)
        {
            foreach (DataRow dtrow in dsHdm.Tables[1].Rows)
            {
                // Detail stt_rec values are trimmed before comparing, while the argument is used
                // as given.
                if (dtrow["stt_rec"].ToString().Trim().Equals(stt_rec))
                    dtrow["tag"] = tag;
            }
            // Accepting the whole data set leaves every row unchanged, so tag edits never remain
            // as pending changes.
            dsHdm.AcceptChanges();
        }

        private void SelectCtFromCT(bool tag, DataRecord rec)
        {
            SelectCtFromCT(tag, rec.DataItem as DataRowView);
        }
        private void SelectCtFromCT(bool tag, DataRowView rec)
        {
            // The header grid's active cell is cleared before its row's tag is rewritten below.
            GrdBrowse.ActiveCell = null;
            IsMyChecked = true;
            var stt_rec = rec["stt_rec"].ToString();

            var rowToCheck = dsHdm.Tables[0].Rows.Cast<DataRow>().FirstOrDefault(x => x["stt_rec"].ToString() == stt_rec);

            var ctUsing = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(a => (a["stt_rec"].ToString() == stt_rec)).All(x => (bool)x["tag"] == false);
            var ctRemain = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(a => (a["stt_rec"].ToString() == stt_rec)).All(x => (bool)x["tag"] == true);
            var ctExists = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(a => (a["stt_rec"].ToString() == stt_rec)).Any(x => (bool)x["tag"] == true);

            // Together these checks set the header to true when any detail is tagged, otherwise
            // false: for details [true, false] only ctExists holds, giving true; for [false,
            // false] only ctUsing holds, giving false.
            if (ctUsing) // Là trường hợp tất cả ct == false => đã bỏ hết
                rowToCheck["tag"] = false;
            if (ctRemain)
                rowToCheck["tag"] = true;
            if (ctExists) // Tồn tại ít nhất 1 ct == true
                rowToCheck["tag"] = true;

            dsHdm.Tables[0].AcceptChanges();
            // Clearing the flag lets later header clicks propagate down to their details again.
            IsMyChecked = false;
        }
    }
}
