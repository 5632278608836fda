/*
 * Shows a two-grid picker of receipts, with master rows from StartUp.GetPN in GrdBrowse and their
 * lines in GrdBrowseCt, and applies the user's confirmed choice as a row filter on both tables of
 * dsPn. The constructor fills dsPn and builds both field layouts from the Vbrowse2/Ebrowse2
 * command info. When M_CP_NHIEU_PN_CK is "1" and ButtonValue is 1 (tick mode), it also adds a
 * leading tag check column. Activating a master row narrows the detail grid to that row's stt_rec
 * and stores it in the stt_rec field. In tick mode, key shortcuts tick or untick rows whose
 * da_chon is not 1. On OK, the ticked rows or the stored stt_rec become the filter, isOk is set
 * and the window closes; Escape closes with isOk still false.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;

namespace Poctpn3
{
    public partial class FrmView_pn
    {
        /// <summary>
        /// Value 1 selects tick mode, which takes effect only together with M_CP_NHIEU_PN_CK being
        /// "1"; any other value means a single pick taken from the active row.
        /// </summary>
        private int ButtonValue = 0;
        /// <summary>
        /// Runs once when the master grid loads: with M_LOAD_FRAME_TYPE equal to 1 it turns on top
        /// record fixing and filtering, queued at Background priority so it runs after pending
        /// higher-priority dispatcher work; any exception there is swallowed.
        /// </summary>
        private void oBrowse_Loaded(object sender, RoutedEventArgs e)
        {
            int loadType = Convert.ToInt32(JalroTra.StartupBase.SysObj.GetSysVar("M_LOAD_FRAME_TYPE").ToString());
            if (loadType == 1)
            {
                _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    try
                    {
                        if (GrdBrowse != null)
                        {
                            GrdBrowse.FieldLayoutSettings.AllowRecordFixing = AllowRecordFixing.Top;
                            GrdBrowse.FieldSettings.AllowRecordFiltering = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }));
            }
            // Detaching the handler keeps the settings from being reapplied if the grid is loaded
            // again.
            GrdBrowse.Loaded -= new RoutedEventHandler(oBrowse_Loaded);
        }
        /// <summary>
        /// True only after ConfirmGridView_OnOk has applied its filter; Window_Loaded resets it to
        /// false, so closing by Escape leaves it false.
        /// </summary>
        public bool isOk = false;

        public DataSet dsPn;
        /// <summary>
        /// The filter is passed to StartUp.GetPN together with the stt_rec of the first row of
        /// DsTrans table 0; table 0 of the result holds the master rows and table 1 their lines.
        /// </summary>
        public FrmView_pn(string filter, int button)
        {
            ButtonValue= button;
            InitializeComponent();
            dsPn = StartUp.GetPN(filter, StartUp.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
            GrdBrowse.DataSource = dsPn.Tables[0].DefaultView;
            GrdBrowseCt.DataSource = dsPn.Tables[1].DefaultView;
            if (StartUp.M_CP_NHIEU_PN_CK == "1")
            {
                // Receipts whose stt_rec already appears as stt_rec_pn in DsTrans table 1 get tag
                // set to true in tick mode (false otherwise) and da_chon set to 0.
                var records = StartUp.DsTrans.Tables[1].DefaultView.Cast<DataRowView>();
                foreach (DataRowView item in dsPn.Tables[0].DefaultView)
                {
                    var stt_rec_pn = item["stt_rec"].ToString();
                    if (records.Any(x => x["stt_rec_pn"].ToString() == stt_rec_pn))
                    {
                        item["tag"] = (ButtonValue == 1);
                        item["da_chon"] = 0;
                    }
                }
            }

            // Field 4 of the '|'-separated command info is the master column list and field 5 is
            // the detail one; M_LAN "V" picks Vbrowse2, anything else Ebrowse2.
            String sFields = StartUp.CommandInfo[StartUp.M_LAN == "V" ? "Vbrowse2" : "Ebrowse2"].ToString().Split('|')[4];
            if (StartUp.M_CP_NHIEU_PN_CK == "1")
            {
                if (ButtonValue == 1)
                {
                    // The tag column is prepended, so it becomes Fields[0], which
                    // GrdBrowse_FieldLayoutInitialized relies on.
                    if (StartUp.M_LAN == "V")
                        sFields = "tag:H=Chọn:FL:60;" + sFields;
                    else
                        sFields = "tag:H=Select:FL:60;" + sFields;
                }

            }
            FieldLayout fldMaster = LorlaNor.SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, GrdBrowse, sFields, dsPn.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fldMaster);

            LorlaNor.SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, GrdBrowse, sFields);
            // Subscribed after the layout is added; the handler styles the tag editor and the
            // rows.
            GrdBrowse.FieldLayoutInitialized += GrdBrowse_FieldLayoutInitialized;

            String sFieldsDt = StartUp.CommandInfo[StartUp.M_LAN == "V" ? "Vbrowse2" : "Ebrowse2"].ToString().Split('|')[5];
            
            FieldLayout fldMasterCt = LorlaNor.SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, GrdBrowseCt, sFieldsDt, dsPn.Tables[1]);
            GrdBrowseCt.FieldLayouts.Add(fldMasterCt);
            LorlaNor.SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, GrdBrowseCt, sFieldsDt);
            ((FrameworkElement)grdMain.pnlButton).Height = 25;

            GrdBrowse.Loaded += new RoutedEventHandler(oBrowse_Loaded);
        }

        private void GrdBrowse_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // The disabling style goes on Fields[0], which is the tag column, and only in tick
            // mode.
            if (ButtonValue != 1)
                return;
            if (StartUp.M_CP_NHIEU_PN_CK != "1")
                return;
            // The check editor style disables the editor whenever the owning record's data item
            // has da_chon equal to 1, found through the nearest CellValuePresenter ancestor.
            XamDataGrid grdSearch = sender as XamDataGrid;
            Style styleFieldNameValue = new Style(typeof(Infragistics.Windows.Editors.XamCheckEditor));
            DataTrigger trigger = new DataTrigger();

            Binding binding = new Binding();
            binding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            binding.Path = new PropertyPath("Record.DataItem[da_chon]");

            Setter setter = new Setter();
            setter.Property = Control.IsEnabledProperty;
            setter.Value = false;

            trigger.Binding = binding;
            trigger.Value = 1;

            trigger.Setters.Add(setter);
            styleFieldNameValue.Triggers.Add(trigger);

            grdSearch.FieldLayouts[0].Fields[0].Settings.EditorStyle = styleFieldNameValue;

            // In tick mode this branch always holds because of the earlier return; "1" yields one
            // trigger in SetRowColorByTag.
            if (StartUp.M_CP_NHIEU_PN_CK == "1")
                SetRowColorByTag("tag", "1", Colors.White, true);

        }

        /// <summary>
        /// With M_LOAD_FRAME_TYPE equal to 1, record fixing and filtering are switched off here,
        /// while oBrowse_Loaded queues switching them on.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            int loadType = Convert.ToInt32(JalroTra.StartupBase.SysObj.GetSysVar("M_LOAD_FRAME_TYPE").ToString());
            if (loadType == 1)
            {
                GrdBrowse.FieldLayoutSettings.AllowRecordFixing = AllowRecordFixing.No;
                GrdBrowse.FieldSettings.AllowRecordFiltering = false;
            }

            GrdBrowse.Focus();
            isOk = false;

            // The queued work activates the first record, which raises GrdBrowse_RecordActivated
            // and so filters the detail grid to that receipt.
            if (GrdBrowse.Records.Count > 0)
                _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    GrdBrowse.ActiveRecord = GrdBrowse.Records[0] as DataRecord;

                    // When no master row has a ma_nt other than the base currency M_ma_nt0, the
                    // foreign-currency columns of both grids are collapsed; each is checked by
                    // name first because the layouts come from configurable field lists.
                    if (!dsPn.Tables[0].Rows.Cast<DataRow>().Any(x => x["ma_nt"].ToString() != StartUp.M_ma_nt0))
                    {
                        if (GrdBrowse.FieldLayouts[0].Fields.Any(x => x.Name == "t_tien_nt0"))
                            GrdBrowse.FieldLayouts[0].Fields["t_tien_nt0"].Visibility =System.Windows.Visibility.Collapsed;

                        if (GrdBrowse.FieldLayouts[0].Fields.Any(x => x.Name == "t_cp_nt"))
                            GrdBrowse.FieldLayouts[0].Fields["t_cp_nt"].Visibility =System.Windows.Visibility.Collapsed;

                        if (GrdBrowse.FieldLayouts[0].Fields.Any(x => x.Name == "t_thue_nt"))
                            GrdBrowse.FieldLayouts[0].Fields["t_thue_nt"].Visibility =System.Windows.Visibility.Collapsed;

                        if (GrdBrowse.FieldLayouts[0].Fields.Any(x => x.Name == "t_tt_nt"))
                            GrdBrowse.FieldLayouts[0].Fields["t_tt_nt"].Visibility =System.Windows.Visibility.Collapsed;

                        if (GrdBrowse.FieldLayouts[0].Fields.Any(x => x.Name == "ma_nt"))
                            GrdBrowse.FieldLayouts[0].Fields["ma_nt"].Visibility =System.Windows.Visibility.Collapsed;

                        if (GrdBrowse.FieldLayouts[0].Fields.Any(x => x.Name == "ty_giaf"))
                            GrdBrowse.FieldLayouts[0].Fields["ty_giaf"].Visibility =System.Windows.Visibility.Collapsed;

                        if (GrdBrowseCt.FieldLayouts[0].Fields.Any(x => x.Name == "gia_nt0"))
                            GrdBrowseCt.FieldLayouts[0].Fields["gia_nt0"].Visibility =System.Windows.Visibility.Collapsed;

                        if (GrdBrowseCt.FieldLayouts[0].Fields.Any(x => x.Name == "tien_nt0"))
                            GrdBrowseCt.FieldLayouts[0].Fields["tien_nt0"].Visibility =System.Windows.Visibility.Collapsed;

                        if (GrdBrowseCt.FieldLayouts[0].Fields.Any(x => x.Name == "cp_nt"))
                            GrdBrowseCt.FieldLayouts[0].Fields["cp_nt"].Visibility =System.Windows.Visibility.Collapsed;

                        if (GrdBrowseCt.FieldLayouts[0].Fields.Any(x => x.Name == "gia_nt"))
                            GrdBrowseCt.FieldLayouts[0].Fields["gia_nt"].Visibility =System.Windows.Visibility.Collapsed;

                        if (GrdBrowseCt.FieldLayouts[0].Fields.Any(x => x.Name == "thue_nt"))
                            GrdBrowseCt.FieldLayouts[0].Fields["thue_nt"].Visibility =System.Windows.Visibility.Collapsed;
                    }

                }));
        }

        private void Form_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Closes without touching isOk or any RowFilter.
            if (e.Key.Equals(Key.Escape)) Close();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            string sFilter = "";
            // Tick mode takes every row whose tag is a boxed true; a DBNull tag counts as
            // unticked.
            if (StartUp.M_CP_NHIEU_PN_CK == "1" && ButtonValue == 1)
            {
                // With no receipt ticked dataRowViews is empty, so the filter ends up as "1 = 0".
                // With receipts A and B ticked the filter is "stt_rec = 'A' OR stt_rec = 'B'".
                var dv = GrdBrowse.DataSource as DataView;
                DataRowView[] dataRowViews = null;

                if (ButtonValue == 1)
                    dataRowViews = dv.Cast<DataRowView>().Where(x => x["tag"] is bool && (bool)x["tag"]).ToArray();
                if (dataRowViews != null && dataRowViews.Length > 0)
                    sFilter = string.Join(" OR ", dataRowViews.Select(x => string.Format("stt_rec = '{0}'", x["stt_rec"])).ToArray());
            }

            else
            {
                // Single-pick mode uses the stt_rec stored by the last record activation, and only
                // if a data record is active.
                if (GrdBrowse.ActiveRecord != null && GrdBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
                    sFilter += string.Format("{0} = '{1}'", " stt_rec ", stt_rec);
            }
            // An empty filter becomes "1 = 0" so both views show no rows instead of all of them.
            if (sFilter == "")
            {
                sFilter = "1 = 0";
            }

            // The same filter is set on both tables, which works because both carry an stt_rec
            // column.
            dsPn.Tables[0].DefaultView.RowFilter = sFilter;
            dsPn.Tables[1].DefaultView.RowFilter = sFilter;
            isOk = true;
            Close();
        }

        private string stt_rec;

        /// <summary>
        /// Rebuilds the detail filter for the newly active master row: it clears the old filter,
        /// sets " stt_rec  = 'X'" for receipt X, stores X for the OK handler and rebinds
        /// GrdBrowseCt. Errors are passed to ErrorLog.CatchMessage.
        /// </summary>
        private void GrdBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                JalroTra.BasicGridView gridView = sender as JalroTra.BasicGridView;
                if (gridView.ActiveRecord != null)
                {
                    if ((gridView.ActiveRecord.Index >= 0) && (gridView.ActiveRecord.RecordType == RecordType.DataRecord))
                    {
                        dsPn.Tables[1].DefaultView.RowFilter = "";
                        String sFilterCt = "";

                        stt_rec = ((gridView.ActiveRecord as DataRecord).DataItem as DataRowView)["stt_rec"].ToString();

                        sFilterCt += string.Format("{0} = '{1}'", " stt_rec ", stt_rec);

                        dsPn.Tables[1].DefaultView.RowFilter += sFilterCt;
                        GrdBrowseCt.DataSource = dsPn.Tables[1].DefaultView;
                    }
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        public Style defaultDataRecordCellAreaStyle;
        /// <summary>
        /// Builds a DataRecordCellArea style based on the grid's current cell-area style, or on the
        /// Office2k7Blue theme default if none is set. For each ';'-separated entry of ArrValue it
        /// adds a trigger that makes the row bold (when IsBold) where the record's da_chon equals
        /// 1. A second call bases its style on the one the first call installed, so triggers
        /// accumulate.
        /// </summary>
        public void SetRowColorByTag(string ColumnTag, string ArrValue, Color color, bool IsBold)
        {
            defaultDataRecordCellAreaStyle = GrdBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;
            Style style = new Style(typeof(DataRecordCellArea));

            if (defaultDataRecordCellAreaStyle == null)
                style.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
            else
                style.BasedOn = defaultDataRecordCellAreaStyle;

            Binding binding = new Binding("Record.DataItem.da_chon");
            // With RelativeSource Self, the binding source is the DataRecordCellArea, so the path
            // reaches the row's DataRowView through Record.DataItem.
            binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);


            Setter setterBold = new Setter(Control.FontWeightProperty, FontWeights.Bold);

            string[] lstvalues = ArrValue.Split(';');
            DataTrigger[] dataTriggers = new DataTrigger[lstvalues.Length];
            for (int i = 0; i < lstvalues.Length; i++)
            {
                dataTriggers[i] = new DataTrigger();
                dataTriggers[i].Binding = binding;
                dataTriggers[i].Value = 1;
                if (IsBold)
                {
                    dataTriggers[i].Setters.Add(setterBold);
                }
                style.Triggers.Add(dataTriggers[i]);
            }
            try
            {
                GrdBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = style;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Active only in tick mode; exactly Ctrl with A ticks all rows and Ctrl with U unticks
        /// them, while Space with no modifier toggles the active row.
        /// </summary>
        private void Form_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (ButtonValue != 1 || StartUp.M_CP_NHIEU_PN_CK != "1")
                return;
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (Keyboard.IsKeyDown(Key.Space))
                {
                    SelectEntry();
                }
            }
        }

        /// <summary>
        /// Leaves rows with da_chon equal to 1 untouched; a null or DBNull tag becomes false, so
        /// the first Space on such a row shows unticked and the second ticks it.
        /// </summary>
        private void SelectEntry()
        {
            var rec = GrdBrowse.ActiveRecord as DataRecord;
            if (rec == null || rec.RecordType != RecordType.DataRecord)
                return;

            var dataRecord = rec.DataItem as DataRowView;
            var da_chon = (int)dataRecord["da_chon"];
            if (da_chon == 1)
                return;
            Cell cell = rec.Cells["tag"];
            if (cell.Value == null || cell.Value is DBNull)
                cell.Value = false;
            else
                cell.Value = !(bool)cell.Value;
        }
        /// <summary>
        /// Walks the top-level records, skips those with da_chon equal to 1 and sets tag on the
        /// others. EndEditMode and Update commit each value to the DataRowView, where
        /// ConfirmGridView_OnOk reads tag.
        /// </summary>
        private void SelectAll(bool tag)
        {
            for (var i = 0; i < GrdBrowse.Records.Count; i++)
            {
                var rec = GrdBrowse.Records[i] as DataRecord;
                var dataRecord = rec.DataItem as DataRowView;
                var da_chon = (int)dataRecord["da_chon"];
                if (da_chon == 1)
                    continue;
                rec.Cells["tag"].Value = tag;
                rec.Cells["tag"].EndEditMode();
                rec.Update();
            }
        }
    }
}
