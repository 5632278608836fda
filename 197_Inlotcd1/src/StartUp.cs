/*
 * Runs an inventory report screen that lists lots, with a drill-down from each lot into its
 * movements. Run reads the menu's command row and system settings into static fields, then opens
 * the FrmLoc search dialog. QueryData runs the first stored procedure named in store_proc and puts
 * its two result tables into DataSourceReport and the browse grid. On the first call QueryData
 * builds the grid and wires its keys; on later calls, made from Ctrl+R, it rebuilds the layout on
 * the same grid. F5 runs the second procedure for the active lot and shows its rows with computed
 * unit-price summary lines, and F7 previews the printed report from DataSourceReport.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media; 
using System.ComponentModel;
using System.Linq;

using Microsoft.CSharp;

 


 
using JalroTra;
using SmReport;
using System.Data.SqlClient;
using System.Data;
using LorlaNor;
using LorlaNor.SM.FormBrowse ;

namespace Inlotcd1
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Kept for the whole run: Ctrl+L shows it again and Ctrl+R reads its current filter, dates
        /// and choices, so it must not be disposed after the first query.
        /// </summary>
        private static FrmLoc _frmSearch;
        /// <summary>
        /// Main browse window, created once by the first QueryData call and reused by every refresh
        /// and by the F5 and F7 handlers.
        /// </summary>
        private static FormBrowse oBrowse;

        /// <summary>
        /// Holds tables named tbDetail and tbSum. A refresh removes and re-adds them by name, and
        /// F7 hands the whole set to the report.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Command row the report works from. When the menu row names a menu_copy, this becomes
        /// that other menu's row, with the display and report-file columns taken from CommandInfo0.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// The row read for Menu_Id itself. Its bar, bar2, title, title2 and rep_file values
        /// override those of a copied menu row.
        /// </summary>
        public static DataRow CommandInfo0;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static int m_Tinh_dc = 1;
        /// <summary>
        /// Set to 1 or 2 by QueryData from its KReport flag; stays -1 until the first query. It
        /// picks the Vbrowse1/Ebrowse1 or Vbrowse2/Ebrowse2 column list and is the style passed to
        /// ReportManager.
        /// </summary>
        private static int KindStyleReport = -1;
        private static int KindPrint = -1;
        /// <summary>
        /// Condition, StartDate and EndDate hold the last query's inputs so F5 can run its detail
        /// procedure with the same filter and date range.
        /// </summary>
        private static string Condition = string.Empty;
        private static string StartDate = string.Empty;
        private static string EndDate = string.Empty;
        public static string[] parameters;
        public static string TableList = "v_INCD1";
        /// <summary>
        /// Shared by every QueryData call: the first load sets its text and adds the five
        /// parameters, and refreshes only assign new values, so the parameters are never added a
        /// second time.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Detached copies of the procedure's first and second result tables. They are replaced on
        /// every query, and the grid is bound to tbDetail's DefaultView.
        /// </summary>
        public static DataTable tbDetail = null;
        public static DataTable tbSum = null;
        /// <summary>
        /// Decimal places used when F5 rounds unit prices, read from system variables in Run; the
        /// _NT one applies to the foreign-currency prices.
        /// </summary>
        public static int M_ROUND_GIA = 0;
        public static int M_ROUND_GIA_NT = 0;

        /// <summary>
        /// Entry point. It loads settings, opens the search dialog and ends the process when that
        /// dialog closes.
        /// </summary>
        public override void Run()
        {
            Namespace = "Inlotcd1";
            try
            {
                // Both fields start as the same row reference; CommandInfo is replaced below only
                // when a menu copy is configured.
                CommandInfo = CommandInfo0 = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // The casts assume the system variables hold a DateTime and ints. A mismatch
                // throws InvalidCastException, which is logged by the catch below, and the process
                // then exits.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_ROUND_GIA = (int)SysObj.GetSysVar("M_ROUND_GIA");
                M_ROUND_GIA_NT = (int)SysObj.GetSysVar("M_ROUND_GIA_NT");
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
               
                // With no command row for this menu, no dialog is shown and the process goes
                // straight to Exit.
                if (CommandInfo != null)
                {
                    _frmSearch = new FrmLoc ();
                    // M_LAN "V" takes the bar column and any other value takes bar2;
                    // SysFunc.Cat_Dau is applied to the chosen text before it becomes the window
                    // title.
                    _frmSearch.Title = (M_LAN.Equals("V")) ? (SysFunc.Cat_Dau(CommandInfo["bar"].ToString())) : SysFunc.Cat_Dau (CommandInfo["bar2"].ToString());

                    string menu_id1 = CommandInfo0["menu_copy"].ToString().Trim();
                    // A blank menu_copy keeps the current row. If the copied menu has no row, the
                    // code falls back to CommandInfo0, so CommandInfo is never null past this
                    // point.
                    if (menu_id1 != "")
                    {
                        CommandInfo = SysFunc.GetCommandInfo(SysObj, menu_id1);
                        if (CommandInfo == null)
                            CommandInfo = CommandInfo0;
                        else
                        {
                            CommandInfo["rep_file"] = CommandInfo0["rep_file"];
                            CommandInfo["bar"] = CommandInfo0["bar"];
                            CommandInfo["bar2"] = CommandInfo0["bar2"];
                            CommandInfo["title"] = CommandInfo0["title"];
                            CommandInfo["title2"] = CommandInfo0["title2"];
                        }
                    }
                    // Semicolon-separated values, e.g. "a;b" gives ["a","b"]. This is read from
                    // the possibly copied row, not from CommandInfo0.
                    parameters = CommandInfo["parameter"].ToString().Trim().Split(';');
                    // Modal: Run stays here until the search form closes. The browse windows
                    // opened through QueryData are also modal, so they are all closed by the time
                    // the next line runs.
                    _frmSearch.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            // Ends the process with code 0 whether the dialog closed normally or an exception was
            // logged.
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Runs the report query and shows the result. With isFirstLoad true it builds and shows
        /// the browse window modally; with false it reloads the existing grid in place.
        /// </summary>
        public static void QueryData(bool isFirstLoad, object SDate, object EDate, string filter, string filterSD, string kind, bool KReport, int KPrint)
        {
            try
            {
                // KReport true gives style 1 and false gives style 2. The Ctrl+R handler passes
                // false when the search form's cbmau_bc value is "1".
                KindStyleReport = (KReport) ? 1 : 2;
                KindPrint = KPrint;
                Condition = filter;

                // Dates are sent as text in yyyyMMdd form: four-digit year, then two-digit month
                // and two-digit day. A value whose ToString is empty becomes "" instead of being
                // cast to DateTime.
                StartDate = string.IsNullOrEmpty(SDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)SDate);
                EndDate = string.IsNullOrEmpty(EDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EDate);

                if (isFirstLoad)
                {
                    // The procedure name is the part of store_proc before the first '|'; the part
                    // after it is used by F5. Parameters go by position in the order StartDate,
                    // EndDate, Condition, kind, ConditionSD.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate , @EndDate , @Condition,@kind,@ConditionSD";
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = Condition;
                    cmd.Parameters.Add("@kind", SqlDbType.Char,1).Value = kind;
                    cmd.Parameters.Add("@ConditionSD", SqlDbType.NVarChar).Value = filterSD;

                    // The procedure must return at least two result sets: the first fills the grid
                    // rows and the second is the sum table.
                    DataSet ds = SysObj.ExcuteReader(cmd);

                    // Copy detaches the tables from ds. ADO.NET lets a DataTable belong to only
                    // one DataSet, so adding the originals to DataSourceReport would throw.
                    tbDetail = ds.Tables[0].Copy();
                    tbDetail.TableName = "tbDetail";

                    tbSum = ds.Tables[1].Copy();
                    tbSum.TableName = "tbSum";

                    
                    DataSourceReport.Tables.Add(tbDetail);
                    DataSourceReport.Tables.Add(tbSum);

                    // The grid's columns come from GetTableShow for the current style and
                    // KindPrint, and its rows from tbDetail's DefaultView.
                    oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, GetTableShow(KindStyleReport, KindPrint));

                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                    oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    // Ctrl+L reuses the GridKeyUp_CTRL_R delegate type, bound to its own handler.
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false; 
                    oBrowse.frmBrw.Title = (M_LAN.Equals("V")) ? (SysFunc.Cat_Dau(CommandInfo["bar"].ToString())) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
 
                  

                    // Drill-down styling for the ma column is applied when the grid's field layout
                    // is initialized, which is handled by oBrowse_FieldLayoutInitialized.
                    oBrowse.frmBrw.oBrowse.FieldLayoutInitialized += new EventHandler<Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs>(oBrowse_FieldLayoutInitialized);
                    oBrowse.frmBrw.oBrowse.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(GrdBrowse_PreviewMouseLeftButtonDown);

                    // Registers DrillDown as the handler that BrowseHelper's drill-down calls.
                    // Clicks on the ma column are then turned into a lot lookup.
                    DrillDownFunc.Registry(DrillDown);
                    BrowseHelper.SetFieldVcno("ma;so_ct;so_ct0;so_ct_nhap;so_ct_xuat"); 
                    // Rows whose ftag is "0" get their own colour. The mouse handler below also
                    // swallows left clicks on those same rows.
                    oBrowse.SetRowColorByTag( "ftag", "0");
                }
                else
                {
                    // Only the values change, because the parameters were already added to the
                    // shared cmd on the first load. This branch needs that first load to have run,
                    // or the indexers find no parameter and the catch logs the error.
                    cmd.Parameters["@StartDate"].Value = StartDate;
                    cmd.Parameters["@EndDate"].Value = EndDate;
                    cmd.Parameters["@Condition"].Value = Condition;
                    cmd.Parameters["@kind"].Value = kind;
                    cmd.Parameters["@ConditionSD"].Value = filterSD;
 
                    // Table names must be unique within DataSourceReport, so the previous tbDetail
                    // and tbSum are removed before the fresh copies are added under the same
                    // names. A table already missing (after an earlier failed refresh) is skipped.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");
                    if (DataSourceReport.Tables.Contains("tbSum"))
                        DataSourceReport.Tables.Remove("tbSum");

                    DataSet ds = SysObj.ExcuteReader(cmd);
                    tbDetail = ds.Tables[0].Copy();
                    tbDetail.TableName = "tbDetail";

                    tbSum = ds.Tables[1].Copy();
                    tbSum.TableName = "tbSum";

                    DataSourceReport.Tables.Add(tbDetail);
                    DataSourceReport.Tables.Add(tbSum);

                    // The layout is rebuilt instead of kept, because the new KindStyleReport may
                    // select a different column list than the one the grid was created with.
                    string TableShow = GetTableShow(KindStyleReport, KindPrint);
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    Infragistics.Windows.DataPresenter.FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, TableShow, tbDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, TableShow);
                    oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
 
                    // Old summary definitions are cleared before UpdateSumaryFields, so the totals
                    // are rebuilt for the new layout and not added next to the old ones.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                   oBrowse.SetActiveRecord();
                }


                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Inlotcd1_br";
                    // Modal: this call returns only when the browse window closes, and the search
                    // form is closed after that, on the first-load path only.
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Swallows left clicks on data rows whose ftag is "0" by setting Handled, so the grid's
        /// own click handling does not run for them. Clicks on filter rows, outside a cell, or on
        /// rows without a DataRowView or an ftag column pass through.
        /// </summary>
        static void GrdBrowse_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // FindAncestor walks up from the clicked visual to the cell presenter. A null result
            // means the click was not inside a data cell.
            Infragistics.Windows.DataPresenter.CellValuePresenter p = (Infragistics.Windows.DataPresenter.CellValuePresenter)BrowseHelper.FindAncestor(e.OriginalSource as System.Windows.DependencyObject);
            if (p == null || p.Record is Infragistics.Windows.DataPresenter.FilterRecord)
            {
                return;
            }

            Infragistics.Windows.DataPresenter.DataRecord r = p.Record as Infragistics.Windows.DataPresenter.DataRecord;
            if (r == null)
            {
                return;
            }

            DataRowView rv = r.DataItem as DataRowView;
            if (rv == null)
            {
                return;
            }

            if (rv.Row.Table.Columns.Contains("ftag") && rv["ftag"].ToString().Trim() == "0")
                e.Handled = true;
        }

        /// <summary>
        /// Runs when a field layout is initialized. When drill-down type "1" is active and the grid
        /// allows it, it gives the ma column an editor style that decides, per row when the editor
        /// loads, whether the cell looks like a link.
        /// </summary>
        static void oBrowse_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            JalroTra.BasicGridView oBrowse = (JalroTra.BasicGridView)sender;
            if (oBrowse == null) return;

            if (BrowseHelper.DrillDownType != "1") return;
            if (!oBrowse.AllowDrillDown) return;

            Infragistics.Windows.DataPresenter.Field maField = null;

            // Looks up ma with Any first, so grids without an ma column leave the handler without
            // touching any field.
            if (oBrowse.FieldLayouts[0].Fields.Any(x => x.Name == "ma"))
            {
                maField = oBrowse.FieldLayouts[0].Fields["ma"];
            }

            if (maField == null) return;

            Style styleTxtEdit = new Style(typeof(Infragistics.Windows.Editors.XamTextEditor));
            // The decision is made in the editor's Loaded event because only then is the
            // DataContext bound to the row's DataRecord.
            styleTxtEdit.Setters.Add(new EventSetter(FrameworkElement.LoadedEvent, new RoutedEventHandler(
                   (object s, RoutedEventArgs ev) =>
                   {
                       Infragistics.Windows.Editors.XamTextEditor txtEdit = s as Infragistics.Windows.Editors.XamTextEditor;
                       if (txtEdit == null)
                           return;
 
 
                       if (txtEdit.DataContext != null && txtEdit.DataContext is Infragistics.Windows.DataPresenter.DataRecord &&
                           (txtEdit.DataContext as Infragistics.Windows.DataPresenter.DataRecord).DataItem is DataRowView)
                       {
                           DataRowView rv = (txtEdit.DataContext as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView;
                           if (rv.Row.Table.Columns.Contains("ftag"))
                           {
                               string ftag = (((txtEdit.DataContext as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView)["ftag"]).ToString().Trim();
                               // A row with ftag "0" gets plain text in the fixed green from
                               // FromRgb(0,128,64) and no link style, matching the rows whose
                               // clicks are swallowed above. Any other ftag value gets the link
                               // style.
                               if (ftag == "0")
                               {
                                   txtEdit.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 128, 64));
 
                               }
                               else
                               {
                                   Style dcellStyle = BrowseHelper.GetLinkPadCellStyle(maField.Name);
                                   txtEdit.Style = dcellStyle;
                               }
                           }
                            else
                           {

                               // Tables without an ftag column show every ma cell as a link.
                               Style dcellStyle = BrowseHelper.GetLinkPadCellStyle(maField.Name);
                               txtEdit.Style = dcellStyle;

                           }

                       }

                   }
            )));
            // The style is set on the ma field only, so other columns keep their normal editors.
            maField.Settings.EditorStyle = styleTxtEdit;
        }

        /// <summary>
        /// Drill-down handler registered in QueryData. Only the ma column has behaviour; other
        /// fields are left unhandled for the caller.
        /// </summary>
        static void DrillDown(object sender, DrillDownArgs e)
        {
            Infragistics.Windows.DataPresenter.Field field = (Infragistics.Windows.DataPresenter.Field)e.Field;

            switch (field.Name)
            {
                case "ma":
                    {
                        DataRowView rv = e.Record.DataItem as DataRowView;

                        string dt = rv["ma"].ToString().Trim();
                        string ma_vt = rv["ma_vt"].ToString().Trim();

                        

                        if (dt != "" && ma_vt != "")
                        {
                            // Looks up by lot_nbr using the key "ma_vt;ma". For example ma_vt "A1"
                            // and ma "L01" give "A1;L01". Rows where either part is blank make no
                            // lookup.
                            BrowseHelper.DrillDownCodeBy("lot_nbr", string.Format("{0};{1}",ma_vt,dt));
                        }
                        // Set even when nothing was looked up, so a click on a blank ma is still
                        // treated as handled.
                        e.Handle = true;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Ctrl+L shows the hidden search form again in refresh mode, so its next search goes
        /// through the non-first-load branch of QueryData.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {

         
                _frmSearch.isFirstLoad = false;
                _frmSearch.Visibility = System.Windows.Visibility.Visible;
                _frmSearch.TxtStartDateTime.Focus();
        

                // Closing is cancelled and the form only hidden, which keeps _frmSearch alive for
                // the Ctrl+R handler that reads its fields.
                _frmSearch.Closing += delegate(object ss, CancelEventArgs ee)
                                          {
                                              ee.Cancel = true;
                                              _frmSearch.Visibility = System.Windows.Visibility.Hidden;
                                          };
 
        }

        /// <summary>
        /// Ctrl+R re-runs QueryData as a refresh with the search form's current filter and dates,
        /// always with KindPrint 1.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool chk = true;
            // A cbmau_bc value of "1" selects style 2; any other value selects style 1.
            if (_frmSearch.cbmau_bc.Value.ToString().Equals("1"))
            {
                chk = false;
            }
            
               string filterSD;
            // GetFilter returns the main condition and gives the second filter through the out
            // parameter; both are passed on to the procedure.
            string filter = _frmSearch.GetFilter(out filterSD);
      
                QueryData(false,
                          _frmSearch.TxtStartDateTime.Value,
                          _frmSearch.TxtEndDateTime.Value,
                          filter,
                          filterSD,
                          _frmSearch.txtType.Text ,chk, 1);
            
        }

        /// <summary>
        /// Plain F5 with no modifier keys runs the same detail view as the grid's F5 event.
        /// Shift+F5 or Ctrl+F5 does not open it.
        /// </summary>
        private static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F5) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                oBrowse_F5(null, null);
            }
        }

        /// <summary>
        /// Opens a modal detail window for the active row's item and lot. It runs the second
        /// store_proc procedure and adds summary lines for opening, receipt, issue and closing
        /// quantities, amounts and unit prices.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Nothing opens for summary or filter rows or when no row is active; a data row is
                // needed for the cell lookups below.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                    return;

                string ma_vt = oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim();
                string lot_nbr = oBrowse.ActiveRecord.Cells["lot_nbr"].Value.ToString().Trim();

                // Both ma_vt and lot_nbr must be non-blank before a detail query is made.
                if (ma_vt == "" || lot_nbr == "") return;

                // A separate local command, so the shared cmd and its five parameters stay as
                // QueryData set them.
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate , @EndDate , @Condition";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                // The last query's Condition is narrowed to one item and lot. Single quotes are
                // doubled inside the literals, so a value O'K is sent as 'O''K'.
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = Condition + " and ma_vt = '" + ma_vt.Replace("'", "''") + "' and lot_nbr = '" + lot_nbr.Replace("'", "''") + "'";

                DataTable tb_slq = SysObj.ExcuteReader(cmd).Tables[0].Copy();

                // The detail grid's columns come from GetTable4DetailShow, the second '|' segment
                // of the browse column setting.
                FormBrowse frmBrw = new FormBrowse(SysObj, tb_slq.DefaultView, GetTable4DetailShow(KindStyleReport, KindPrint));

                frmBrw.frmBrw.oBrowse.FieldSettings.AllowEdit = false; 
                frmBrw.frmBrw.Title = (SysFunc.Cat_Dau((M_LAN.Equals("V")) ? "Chi tiết phát sinh của vật tư" : "Details arising of the item"));

                // Four label lines in the ten_kh or ten_kh2 column. Each later group of
                // AddValueSummary calls gives its values in this same order: opening, receipt,
                // issue, closing.
                frmBrw.AddValueSummary(new string[] { (M_LAN.Equals("V")) ? "ten_kh" : "ten_kh2" }, new string[] { (M_LAN.Equals("V")) ? "Tồn đầu kỳ:" : "Opening balance:" });
                frmBrw.AddValueSummary(new string[] { (M_LAN.Equals("V")) ? "ten_kh" : "ten_kh2" }, new string[] { (M_LAN.Equals("V")) ? "Nhập trong kỳ:" : "Receipt amount:" });
                frmBrw.AddValueSummary(new string[] { (M_LAN.Equals("V")) ? "ten_kh" : "ten_kh2" }, new string[] { (M_LAN.Equals("V")) ? "Xuất trong kỳ:" : "Issue amount:" });
                frmBrw.AddValueSummary(new string[] { (M_LAN.Equals("V")) ? "ten_kh" : "ten_kh2" }, new string[] { (M_LAN.Equals("V")) ? "Tồn cuối kỳ:" : "Closing balance:" });

                decimal ton_dau, sl_nhap, sl_xuat, ton_cuoi;
                // TryParse leaves 0 when a cell does not parse, so a bad quantity is handled like
                // a zero quantity in the price lines below.
                decimal.TryParse(oBrowse.ActiveRecord.Cells["ton_dau"].Value.ToString(), out ton_dau);
                decimal.TryParse(oBrowse.ActiveRecord.Cells["sl_nhap"].Value.ToString(), out sl_nhap);
                decimal.TryParse(oBrowse.ActiveRecord.Cells["sl_xuat"].Value.ToString(), out sl_xuat);
                decimal.TryParse(oBrowse.ActiveRecord.Cells["ton_cuoi"].Value.ToString(), out ton_cuoi);

               

                decimal du_dau, tien_nhap, tien_xuat, du_cuoi;
                decimal.TryParse(oBrowse.ActiveRecord.Cells["du_dau"].Value.ToString(), out du_dau);
                decimal.TryParse(oBrowse.ActiveRecord.Cells["tien_nhap"].Value.ToString(), out tien_nhap);
                decimal.TryParse(oBrowse.ActiveRecord.Cells["tien_xuat"].Value.ToString(), out tien_xuat);
                decimal.TryParse(oBrowse.ActiveRecord.Cells["du_cuoi"].Value.ToString(), out du_cuoi);

                // Unit price is amount divided by quantity, rounded to M_ROUND_GIA. For example
                // du_dau 1500 and ton_dau 12 give 125. A zero quantity shows 0 instead of
                // dividing, because decimal division by zero throws.
                if (ton_dau != 0)
                    frmBrw.AddValueSummary(new string[] { "gia" }, new string[] {string.Format("{0:" + SysObj.GetOption("M_IP_GIA") + "}", SysFunc.Round(du_dau / ton_dau, M_ROUND_GIA))});
                else
                    frmBrw.AddValueSummary(new string[] { "gia" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_GIA") + "}", 0) });

                if (sl_nhap != 0)
                    frmBrw.AddValueSummary(new string[] { "gia" }, new string[] {string.Format("{0:" + SysObj.GetOption("M_IP_GIA") + "}", SysFunc.Round(tien_nhap / sl_nhap, M_ROUND_GIA))});
                else
                    frmBrw.AddValueSummary(new string[] { "gia" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_GIA") + "}", 0) });

                if (sl_xuat != 0)
                    frmBrw.AddValueSummary(new string[] { "gia" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_GIA") + "}", SysFunc.Round(tien_xuat / sl_xuat, M_ROUND_GIA)) });
                else
                    frmBrw.AddValueSummary(new string[] { "gia" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_GIA") + "}", 0) });

                if (ton_cuoi != 0)
                    frmBrw.AddValueSummary(new string[] { "gia" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_GIA") + "}", SysFunc.Round(du_cuoi / ton_cuoi, M_ROUND_GIA)) });
                else
                    frmBrw.AddValueSummary(new string[] { "gia" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_GIA") + "}", 0) });
                

                // The opening and closing lines put their quantity and amount under the receipt
                // columns, and the issue columns get two-space placeholders so each column still
                // has one value per line.
                frmBrw.AddValueSummary(new string[] { "sl_nhap" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_SL") + "}", oBrowse.ActiveRecord.Cells["ton_dau"].Value) });
                frmBrw.AddValueSummary(new string[] { "tien_nhap" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN") + "}",oBrowse.ActiveRecord.Cells["du_dau"].Value) });
                frmBrw.AddValueSummary(new string[] { "sl_xuat" }, new string[] { "  " });
                frmBrw.AddValueSummary(new string[] { "tien_xuat" }, new string[] { "  " });


                frmBrw.AddValueSummary(new string[] { "sl_nhap" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_SL") + "}", oBrowse.ActiveRecord.Cells["sl_nhap"].Value) });
                frmBrw.AddValueSummary(new string[] { "tien_nhap" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN") + "}", oBrowse.ActiveRecord.Cells["tien_nhap"].Value) });
                frmBrw.AddValueSummary(new string[] { "sl_xuat" }, new string[] { "  " });
                frmBrw.AddValueSummary(new string[] { "tien_xuat" }, new string[] { "  " });


                // Only the issue line fills the sl_xuat and tien_xuat columns; the receipt columns
                // get placeholders.
                frmBrw.AddValueSummary(new string[] { "sl_nhap" }, new string[] { "  " });
                frmBrw.AddValueSummary(new string[] { "tien_nhap" }, new string[] { "  " });
                frmBrw.AddValueSummary(new string[] { "sl_xuat" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_SL") + "}", oBrowse.ActiveRecord.Cells["sl_xuat"].Value) });
                frmBrw.AddValueSummary(new string[] { "tien_xuat" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN") + "}", oBrowse.ActiveRecord.Cells["tien_xuat"].Value) });


                frmBrw.AddValueSummary(new string[] { "sl_nhap" }, new string[] {string.Format("{0:" + SysObj.GetOption("M_IP_SL") + "}",oBrowse.ActiveRecord.Cells["ton_cuoi"].Value)});
                frmBrw.AddValueSummary(new string[] { "tien_nhap" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN") + "}",oBrowse.ActiveRecord.Cells["du_cuoi"].Value)});
                frmBrw.AddValueSummary(new string[] { "sl_xuat" }, new string[] { "  " });                           
                frmBrw.AddValueSummary(new string[] { "tien_xuat" }, new string[] { "  " });   
                
                // The foreign-currency lines are added only when the main grid's layout has a
                // tien_nt_n field.
                if (oBrowse.DataGrid.DefaultFieldLayout.Fields.Where(p => p.Name == "tien_nt_n").Count() > 0)
                {
                    //Nguyên tệ
                    decimal du_dau_nt, tien_nt_n, tien_nt_x, du_cuoi_nt;
                    decimal.TryParse(oBrowse.ActiveRecord.Cells["du_dau_nt"].Value.ToString(), out du_dau_nt);
                    decimal.TryParse(oBrowse.ActiveRecord.Cells["tien_nt_n"].Value.ToString(), out tien_nt_n);
                    decimal.TryParse(oBrowse.ActiveRecord.Cells["tien_nt_x"].Value.ToString(), out tien_nt_x);
                    decimal.TryParse(oBrowse.ActiveRecord.Cells["du_cuoi_nt"].Value.ToString(), out du_cuoi_nt);

                    
                    // Foreign-currency unit prices divide the _nt amounts by the same base
                    // quantities as above and round to M_ROUND_GIA_NT; a zero quantity again shows
                    // 0.
                    if (ton_dau  != 0)
                        frmBrw.AddValueSummary(new string[] { "gia_nt" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_GIA_NT") + "}", SysFunc.Round(du_dau_nt / ton_dau, M_ROUND_GIA_NT)) });
                    else
                        frmBrw.AddValueSummary(new string[] { "gia_nt" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_GIA_NT") + "}", 0) });

                    if (sl_nhap != 0)
                        frmBrw.AddValueSummary(new string[] { "gia_nt" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_GIA_NT") + "}", SysFunc.Round(tien_nt_n / sl_nhap, M_ROUND_GIA_NT)) });
                    else
                        frmBrw.AddValueSummary(new string[] { "gia_nt" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_GIA_NT") + "}", 0) });

                    if (sl_xuat != 0)
                        frmBrw.AddValueSummary(new string[] { "gia_nt" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_GIA_NT") + "}", SysFunc.Round(tien_nt_x / sl_xuat, M_ROUND_GIA_NT)) });
                    else
                        frmBrw.AddValueSummary(new string[] { "gia_nt" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_GIA_NT") + "}", 0) });

                    if (ton_cuoi != 0)
                        frmBrw.AddValueSummary(new string[] { "gia_nt" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_GIA_NT") + "}", SysFunc.Round(du_cuoi_nt / ton_cuoi, M_ROUND_GIA_NT)) });
                    else
                        frmBrw.AddValueSummary(new string[] { "gia_nt" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_GIA_NT") + "}", 0) });

                    

                    // Same line pattern as the base amounts: opening, receipt and closing go under
                    // tien_nt_n, and only the issue line fills tien_nt_x.
                    frmBrw.AddValueSummary(new string[] { "tien_nt_n" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN_NT") + "}",oBrowse.ActiveRecord.Cells["du_dau_nt"].Value) });
                    frmBrw.AddValueSummary(new string[] { "tien_nt_x" }, new string[] { "  " });

              
                    frmBrw.AddValueSummary(new string[] { "tien_nt_n" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN_NT") + "}",oBrowse.ActiveRecord.Cells["tien_nt_n"].Value) });
                    frmBrw.AddValueSummary(new string[] { "tien_nt_x" }, new string[] { "  " });

          
                    // Here tien_nt_x is given before tien_nt_n, but each is still that column's
                    // third value, the issue line.
                    frmBrw.AddValueSummary(new string[] { "tien_nt_x" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN_NT") + "}", oBrowse.ActiveRecord.Cells["tien_nt_x"].Value) });
                    frmBrw.AddValueSummary(new string[] { "tien_nt_n" }, new string[] { "  " });

                    frmBrw.AddValueSummary(new string[] { "tien_nt_n" }, new string[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN_NT") + "}", oBrowse.ActiveRecord.Cells["du_cuoi_nt"].Value) });
                    frmBrw.AddValueSummary(new string[] { "tien_nt_x" }, new string[] { "  " });
                }             


                frmBrw.frmBrw.LanguageID = "Inlotcd1_2";
                frmBrw.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// F7 previews the printed report with the rep_file layout and the current style, using
        /// DataSourceReport.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {             
            ReportManager rpm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);

            // Passes the live grid and DataSourceReport by ref, under the name tbDetail, to
            // SysFunc.DSCopyWithFilter before the preview reads the data set.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");           
            rpm.Preview(DataSourceReport);
        }

        /// <summary>
        /// Picks the grid's column list. M_LAN "V" reads the V columns and any other value the E
        /// columns; style 1 reads *browse1 and style 2 *browse2, split on '|', and KindPrint 1 to 3
        /// takes segment 0 to 2.
        /// </summary>
        public static string GetTableShow(int KindReport, int KindPrint)
        {
            string TableShow = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    {
                        switch (KindReport)
                        {
                            case 1:
                                {
                                    // For example a Vbrowse1 of "x|y|z" with KindPrint 2 gives
                                    // "y".
                                    string[] showTableV = CommandInfo["Vbrowse1"].ToString().Split('|');

                                    switch (KindPrint)
                                    {
                                        case 1: TableShow = showTableV[0];
                                            break;
                                        case 2: TableShow = showTableV[1];
                                            break;
                                        case 3: TableShow = showTableV[2];
                                            break;
                                        // A KindPrint other than 1 to 3, or a style other than 1
                                        // or 2, leaves TableShow as the empty string.
                                        default:
                                            break;
                                    }
                                    
                                    break;
                                }

                            case 2:
                                {
                                    string[] showTableV = CommandInfo["Vbrowse2"].ToString().Split('|');

                                    switch (KindPrint)
                                    {
                                        case 1:
                                            TableShow = showTableV[0];
                                            break;
                                        case 2:
                                            TableShow = showTableV[1];
                                            break;
                                        case 3:
                                            TableShow = showTableV[2];
                                            break;
                                        default:
                                            break;
                                    }

                                    break;
                                }

                            default:
                                break;
                        }
                        break;
                    }

                // The comparison is exact, so a lowercase "v" also takes this English branch.
                default: //E
                    switch (KindReport)
                    {
                        case 1:
                            {
                                string[] showTableE = CommandInfo["Ebrowse1"].ToString().Split('|');

                                switch (KindPrint)
                                {
                                    case 1: TableShow = showTableE[0];
                                        break;
                                    case 2: TableShow = showTableE[1];
                                        break;
                                    case 3: TableShow = showTableE[2];
                                        break;
                                }

                                break;
                            }

                        case 2:
                            {
                                string[] showTableE = CommandInfo["Ebrowse2"].ToString().Split('|');

                                switch (KindPrint)
                                {
                                    case 1:
                                        TableShow = showTableE[0];
                                        break;
                                    case 2:
                                        TableShow = showTableE[1];
                                        break;
                                    case 3:
                                        TableShow = showTableE[2];
                                        break;

                                }

                                break;
                            }
                    }
                    break;
            }
            return TableShow;
        }

        /// <summary>
        /// Picks the column list for the F5 detail grid, always the second '|' segment of the same
        /// column setting. It returns a value only for KindPrint 1 and styles 1 or 2, and the empty
        /// string otherwise.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport, int KindPrint)
        {
            string TableShow = string.Empty;

            // Upper-cased first, so "v" and "V" both select the Vietnamese column setting here.
            switch (M_LAN.ToUpper())
            {
                case "V":
                    {
                        switch (KindReport)
                        {
                            case 1:
                                {
                                    string[] showTableV = CommandInfo["Vbrowse1"].ToString().Split('|');

                                    switch (KindPrint)
                                    {
                                        case 1: TableShow = showTableV[1];
                                            break;                                        
                                        default:
                                            break;
                                    }

                                    break;
                                }

                            case 2:
                                {
                                    string[] showTableV = CommandInfo["Vbrowse2"].ToString().Split('|');

                                    switch (KindPrint)
                                    {
                                        case 1:
                                            TableShow = showTableV[1];
                                            break;                                        
                                        default:
                                            break;
                                    }
                                    break;
                                }

                            default:
                                break;
                        }

                        break;
                    }

                default: //E
                    switch (KindReport)
                    {
                        case 1:
                            {
                                string[] showTableE = CommandInfo["Ebrowse1"].ToString().Split('|');

                                switch (KindPrint)
                                {
                                    // The second segment is used for KindPrint 1, the only value
                                    // the Ctrl+R path passes. For example an Ebrowse2 of "x|y|z"
                                    // gives "y".
                                    case 1:
                                        TableShow = showTableE[1];
                                        break;                                    
                                    default:
                                        break;
                                }
                                break;
                            }

                        case 2:
                            {
                                string[] showTableE = CommandInfo["Ebrowse2"].ToString().Split('|');

                                switch (KindPrint)
                                {
                                    case 1:
                                        TableShow = showTableE[1];
                                        break;                                    
                                    default:
                                        break;
                                }

                                break;
                            }

                        default: break;
                    }
                    break;
            }

            return TableShow;
        }
    }
}
