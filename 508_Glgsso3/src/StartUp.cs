/*
 * Reads system options and the menu's command row, shows a filter dialog, and runs the report
 * query in CallReport. That query runs the first procedure of the pipe-separated store_proc list,
 * keeps the result in the static dsGlgsso3 and shows table 0 in a browse grid. From the grid, key
 * handlers reopen the filter to refresh the same grid, print tagged rows, or open detail browses
 * backed by the other procedures in the list. The handlers share state only through static fields,
 * so CallReport must run once with isFirstLoad true before they fire: it sets oBrowse,
 * sStoreArrays, sFieldArrays and Loai_bc, which they all read.
 */
#region

using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using LordeVik;
using SmErrorLib;
using SmReport;
using Form = JalroTra.Form;

#endregion

namespace Glgsso3
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Shared result set: table 0 feeds the main grid, table 1 holds the detail rows used by
        /// Detail, and a "tableInfo" table is appended after each query. The whole set is replaced
        /// on every refresh.
        /// </summary>
        public static DataSet dsGlgsso3 = new DataSet();
        public static string TableList = "v_GLGSSO3";
        /// <summary>
        /// Menu command row for Menu_Id, from which title, title2, store_proc and the Vbrowse or
        /// Ebrowse format lists are read; when it is null, Run shows nothing and exits.
        /// </summary>
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        public static int M_THANG1, M_THANG2;
        public static string Title = "";
        private static FrmFilter _Form;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowseDetail;
        /// <summary>
        /// Pipe-split grid formats: element 0 is for the main grid, element 1 for the F5 browse,
        /// and element 2 for the nested detail_F5 browse.
        /// </summary>
        public static string[] sFieldArrays;
        public static string[] sStoreArrays;
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Main procedure name; oBrowseDetail_F5 appends "_Detail" to it to run its own query.
        /// </summary>
        private static string strstore;
        /// <summary>
        /// Set by Detail and read later by oBrowseDetail_F5 to build its window title.
        /// </summary>
        private static string _so_lo;
        /// <summary>
        /// "0" selects the browse1 format lists; any other value selects browse2. CTRL_R reuses the
        /// value so a refresh keeps the same report type.
        /// </summary>
        public static string Loai_bc = "0";
        
        public override void Run()
        {
            Namespace = "Glgsso3";

            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
            // An empty system variable falls back to the current month. Otherwise the value is
            // parsed with Convert.ToInt16 and widened to int, so non-numeric text throws here.
            M_THANG1 = SysObj.GetSysVar("M_THANG1").ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(SysObj.GetSysVar("M_THANG1"));
            M_THANG2 = SysObj.GetSysVar("M_THANG2").ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(SysObj.GetSysVar("M_THANG2"));


            // Looks up the command row by menu id; the rest of Run and every report call depend on
            // it.
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);


            if (CommandInfo != null)
            {
                Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                // Any M_LAN other than "V" swaps in the title2 column; Cat_Dau is applied to
                // whichever title is chosen.
                if (M_LAN != "V") Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["title2"].ToString());

                _Form = new FrmFilter();
                LorlaNor.SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // Blocks until the filter form is closed. On a first load, CallReport closes _Form
                // itself after its browse dialog returns, which ends this wait.
                _Form.ShowDialog();
            
            }

            // Ends the process once the dialog returns, and also when no command row was found.
            Environment.Exit(0); // ket thuc
        }

        /// <summary>
        /// Builds a one-row, one-column table named "tableInfo". The ct_goc column's DefaultValue
        /// fills the new row with the given code without an explicit assignment. Print later finds
        /// the table by that name.
        /// </summary>
        public static DataTable CreateTableInfo(string ct_goc)
        {
            var dt = new DataTable();
            dt.TableName = "tableInfo";
            var ct_goc_col = new DataColumn("ct_goc", typeof (string));
            ct_goc_col.DefaultValue = ct_goc;
            dt.Columns.Add(ct_goc_col);
            var drow = dt.NewRow();
            dt.Rows.Add(drow);
            return dt;
        }

        /// <summary>
        ///     Gọi hiển thị Browse
        /// </summary>
        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string so_ct1, string so_ct2,
                                      string ct_goc, string ma_dvcs, string loai_bc)
        {
            Loai_bc = loai_bc;
            // Only element 0 is used here; F5, detail_F5 and Print later index this array at 1 and
            // 2.
            sStoreArrays = CommandInfo["store_proc"].ToString().Split('|');
            strstore = sStoreArrays[0];
            sFieldArrays = CommandInfo[loai_bc == "0" ? "Vbrowse1" : "Vbrowse2"].ToString().Split("|".ToCharArray());
            if (M_LAN != "V") sFieldArrays = CommandInfo[loai_bc == "0" ? "Ebrowse1" : "Ebrowse2"].ToString().Split("|".ToCharArray());
            // Element 0 of the chosen list is the main grid's format.
            string _format = sFieldArrays[0];
            DataTable mTable = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, "ct00");
            // Width of the so_lo column in ct00, used to align the number bounds below.
            int _length = LordeVik.ListFunc.GetLengthColumn(mTable, "so_lo");
            // Both bounds are trimmed and left-padded with spaces to the so_lo width. For example,
            // with width 8, "12" becomes six spaces followed by "12".
            so_ct1 = so_ct1.Trim().PadLeft(_length);
            so_ct2 = so_ct2.Trim().PadLeft(_length);
            try
            {
                cmd = new SqlCommand();
                // The procedure name travels as the @store parameter, because T-SQL EXEC on a
                // variable runs the procedure that the variable names. The remaining arguments are
                // positional, so their order must match the procedure's parameter list.
                cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @so_ct1, @so_ct2, @ct_goc,@ma_dvcs";
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = tu_ngay;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = den_ngay;
                cmd.Parameters.Add("@so_ct1", SqlDbType.VarChar).Value = so_ct1;
                cmd.Parameters.Add("@so_ct2", SqlDbType.VarChar).Value = so_ct2;
                cmd.Parameters.Add("@ct_goc", SqlDbType.VarChar).Value = ct_goc;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;

                #region

                // A first load creates the browse and wires its handlers once; a refresh rebinds
                // the same oBrowse so the handlers are not attached twice.
                if (isFirstLoad)
                {

                    dsGlgsso3 = SysObj.ExcuteReader(cmd);

                    if (dsGlgsso3 != null && dsGlgsso3.Tables.Count > 0)
                    {
                        // A copy is added so the dataset owns its own "tableInfo" instance, which
                        // Print copies again by name.
                        dsGlgsso3.Tables.Add(CreateTableInfo(ct_goc).Copy());
                        oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dsGlgsso3.Tables[0].DefaultView, _format);
                        oBrowse.F7 += oBrowse_F7;
                        oBrowse.F5 += oBrowse_F5;
                        oBrowse.CTRL_R += oBrowse_CTRL_R;
                        oBrowse.CTRL_L += oBrowse_CTRL_L;
                        oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                        oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;

                        oBrowse.frmBrw.oBrowse.PreviewKeyDown += oBrowse_PreviewKeyDown;
                        // The main grid is read-only; DataGrid_FieldLayoutInitialized re-enables
                        // editing for the tag column alone.
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                        oBrowse.frmBrw.Title = Title;
                    }
                    
                }
                else
                {
                    // Refresh path: it needs a dataset from an earlier load and returns quietly if
                    // there is none.
                    if (dsGlgsso3 == null) return;
                    // Rows of the old tables, which the grid still shows, are emptied before the
                    // reference is replaced by the new query result.
                    dsGlgsso3.Tables[0].Rows.Clear();
                    dsGlgsso3.Tables[1].Rows.Clear();
                    dsGlgsso3 = SysObj.ExcuteReader(cmd);
                    
                    if (dsGlgsso3 != null && dsGlgsso3.Tables.Count > 0)
                    {
                        dsGlgsso3.Tables.Add(CreateTableInfo(ct_goc).Copy());
                        // The layout is rebuilt from the format against the new table. The
                        // summaries are then set up, the grid is rebound, and the old summary
                        // definitions are cleared before the totals are recomputed.
                        oBrowse.DataGrid.FieldLayouts.Clear();
                        FieldLayout _layout = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid, _format,
                                                                       dsGlgsso3.Tables[0]);
                        oBrowse.DataGrid.FieldLayouts.Add(_layout);


                        LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid, _format);
                        oBrowse.DataGrid.DataSource = dsGlgsso3.Tables[0].DefaultView;
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();
                    }
                   

                }

                #endregion

                #region Loai bao cao

                // Fills the display column no_co_browse from the trimmed no_co. "1" gives the
                // debit label, "2" the credit label, and anything else, including empty, gives the
                // combined label, in the language chosen by M_LAN. For example, " 2 " trims to "2"
                // and shows the credit text.
                foreach (DataRowView item in dsGlgsso3.Tables[0].DefaultView)
                {
                    switch (item["no_co"].ToString().Trim())
                    {
                        case "1":
                            item["no_co_browse"] = M_LAN == "V" ? "Nợ" : "Debit";
                            break;
                        case "2":
                            item["no_co_browse"] = M_LAN == "V" ? "Có" : "Credit";
                            break;
                        default:
                            item["no_co_browse"] = M_LAN == "V" ? "Nợ và có" : "Debit and credit";
                            break;
                    }
                }

                #endregion

                // Only a first load shows the browse modally. Closing it then closes the filter
                // form, which lets Run continue to its exit.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Glgsso3Browse";
                    oBrowse.ShowDialog();
                    _Form.Close();
                }
                
            }
            catch (Exception errMsg)
            {
                // Any failure in building or running the query is logged here and not rethrown, so
                // the caller continues normally.
                ErrorLog.CatchMessage(errMsg);
            }
        }


        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Marks the filter form as a refresh and makes it visible again. Focus is posted at
            // Background priority so it runs after the form has been shown and laid out.
            _Form.isFirstLoad = false;
            _Form.Visibility = System.Windows.Visibility.Visible;
            _Form.Dispatcher.BeginInvoke(new Action(() =>
            {
                _Form.txtngay_ct1.Focus();
                
            }), System.Windows.Threading.DispatcherPriority.Background);    


            // Cancelling the close and hiding the form instead keeps it alive, because CTRL_R and
            // oBrowseDetail_F5 read its fields after it is dismissed.
            _Form.Closing += ((ss, ee) =>
            {
                ee.Cancel = true;
                _Form.Visibility = System.Windows.Visibility.Hidden;
            });

     

        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns the report as a refresh with the filter form's current values and the stored
            // Loai_bc.
            CallReport(false, _Form.ngay_ct1, _Form.ngay_ct2, _Form.txtTu_so_CTGS.Text.Trim(),
                        _Form.txtDen_so_CTGS.Text.Trim(), _Form.txtCt_goc.Text.Trim(), _Form.txtma_dvcs.Text.Trim(),
                        Loai_bc);
        }

        private static void oBrowse_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space toggles the active row's tag: 0 becomes 1, and any other value becomes 0. The
            // row is addressed in Rows by the record's DataItemIndex.
            if (Keyboard.IsKeyDown(Key.Space))
            {
                if (oBrowse.ActiveRecord == null) return;
                int rowFocus = oBrowse.ActiveRecord.DataItemIndex;
                dsGlgsso3.Tables[0].Rows[rowFocus]["tag"] = Convert.ToInt16(dsGlgsso3.Tables[0].Rows[rowFocus]["tag"]) == 0 ? 1 : 0;
            }
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            // Reads the active row through its DataRowView. A row with an empty stt_ctgs opens
            // nothing.
            LorlaNor.SM.FormBrowse.FormBrowse _browse = sender as LorlaNor.SM.FormBrowse.FormBrowse;
            if (_browse.ActiveRecord == null) return;
            DataRecord _record = _browse.ActiveRecord;
            var view = _record.DataItem as DataRowView;
            string _stt_ctgs = view["stt_ctgs"].ToString().Trim();
            string _so_lo1 = view["so_lo"].ToString().Trim();
            if (_stt_ctgs.Length == 0) return;
            // Runs procedure element 1 for this single entry and shows the result with format
            // element 1; F5 in that browse continues to detail_F5.
            SqlCommand cmd = new SqlCommand(sStoreArrays[1]);
            cmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = _stt_ctgs;
            cmd.CommandType = CommandType.StoredProcedure;
            DataSet _ds = SysObj.ExcuteReader(cmd);
            string _format = sFieldArrays[1];
            var oBrw = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, _ds.Tables[0].DefaultView, _format);
            oBrw.F5 += detail_F5;
            LorlaNor.SysFunc.LoadIcon(oBrw.frmBrw);
            oBrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Chi tiết CTGS so " + _so_lo1);
            if (M_LAN != "V") oBrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Detail of " + _so_lo1);
            oBrw.frmBrw.ShowInTaskbar = false;
            oBrw.frmBrw.LanguageID = "Glgsso3Detail1";
            oBrw.ShowDialog();
        }

        private static void detail_F5(object sender, EventArgs e)
        {
            LorlaNor.SM.FormBrowse.FormBrowse _browse = sender as LorlaNor.SM.FormBrowse.FormBrowse;
            if (_browse.ActiveRecord == null) return;
            var _record = _browse.ActiveRecord;
            var view = _record.DataItem as DataRowView;
            string _stt_ctgs = view["stt_ctgs"].ToString().Trim();
            string _so_lo1 = view["so_lo"].ToString().Trim();
            string _tk_no = view["tk_no"].ToString().Trim();
            string _tk_co = view["tk_co"].ToString().Trim();
            if (_stt_ctgs.Length == 0) return;
            // Second drill-down level: procedure element 2 is filtered by the entry and by the
            // row's debit and credit accounts, and shown with format element 2.
            SqlCommand cmd = new SqlCommand(sStoreArrays[2]);
            cmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = _stt_ctgs;
            cmd.Parameters.Add("@Tk_no", SqlDbType.VarChar).Value = _tk_no;
            cmd.Parameters.Add("@Tk_co", SqlDbType.VarChar).Value = _tk_co;
            cmd.CommandType = CommandType.StoredProcedure;
            DataSet _ds = SysObj.ExcuteReader(cmd);
            string _format = sFieldArrays[2];
            var oBrw = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, _ds.Tables[0].DefaultView, _format);
            LorlaNor.SysFunc.LoadIcon(oBrw.frmBrw);
            oBrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Chi tiết chứng từ gốc của CTGS so " + _so_lo1);
            if (M_LAN != "V") oBrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Detail of " + _so_lo1);
            oBrw.frmBrw.ShowInTaskbar = false;
            oBrw.frmBrw.LanguageID = "Glgsso3Detail2";
            oBrw.ShowDialog();
        }

        /// <summary>
        /// Shows table 1 limited to the active header's stt_ctgs, in a browse whose F5 opens
        /// oBrowseDetail_F5.
        /// </summary>
        private static void Detail()
        {
            if (oBrowse.ActiveRecord == null) return;

            DataRecord _record = oBrowse.ActiveRecord;
            string _stt_ctgs = _record.Cells["stt_ctgs"].Value.ToString().Trim();
            _so_lo = _record.Cells["so_lo"].Value.ToString().Trim();
            // ngay_lo is formatted dd-MM-yyyy for the window title only.
            string _ngay_lo = Convert.ToDateTime(_record.Cells["ngay_lo"].Value).ToString("dd-MM-yyyy");
            if (_stt_ctgs.Length == 0) return;
            // For the same language, GetTableShow(1, Loai_bc) returns the same format as
            // sFieldArrays[1].
            string _format = GetTableShow(1, Loai_bc);
            // The filter value is quoted into the row-filter expression, so stt_ctgs is compared
            // as a string.
            dsGlgsso3.Tables[1].DefaultView.RowFilter = "stt_ctgs = '" + _stt_ctgs + "'";
            // With the sort cleared, the numbering below follows the view's unsorted order: the
            // first matching row gets stt 1, the next 2, and so on.
            dsGlgsso3.Tables[1].DefaultView.Sort = "";
            
            int stt = 1;
            foreach (DataRowView dr in dsGlgsso3.Tables[1].DefaultView)
                dr["stt"] = stt++;
            oBrowseDetail = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dsGlgsso3.Tables[1].DefaultView, _format);
            oBrowseDetail.F5 += oBrowseDetail_F5;
            oBrowseDetail.frmBrw.EscToClose = true;
            oBrowseDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            oBrowseDetail.frmBrw.Title = "CTGS so " + _so_lo + ", ngay " + _ngay_lo;
            if (M_LAN != "V") oBrowseDetail.frmBrw.Title = "Journal voucher number " + _so_lo + ", date " + _ngay_lo;
            // Adds a value summary that places the total label in the account-name column of the
            // current language.
            oBrowseDetail.AddValueSummary(new[] {M_LAN == "V" ? "ten_tk" : "ten_tk2"}, new[] {M_LAN == "V" ? "Tổng cộng:" : "Total:"});
            oBrowseDetail.frmBrw.LanguageID = "Glgsso3Detail";
            oBrowseDetail.ShowDialog();
        }

        private static void oBrowseDetail_F5(object sender, EventArgs e)
        {
            if (oBrowseDetail.ActiveRecord == null) return;
            // DataItemIndex is taken within the filtered view set up in Detail, so the row is read through
            // DefaultView and not through Rows.
            int index = oBrowseDetail.ActiveRecord.DataItemIndex;
            string _tk_no = dsGlgsso3.Tables[1].DefaultView[index]["tk_no"].ToString().Trim();
            string _tk_co = dsGlgsso3.Tables[1].DefaultView[index]["tk_co"].ToString().Trim();
            // Format element 2 of the current language and report type.
            string _format = GetTableShow(2, Loai_bc);
            SqlCommand cmd = new SqlCommand();
            // Runs the main procedure with the "_Detail" suffix. It reuses the filter form's
            // values, passing the number bounds trimmed but without the padding that CallReport
            // applies, and adds the row's debit and credit accounts.
            cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @so_ct1, @so_ct2, @ct_goc, @tk_no, @tk_co, @ma_dvcs";
            cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore + "_Detail";
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = _Form.ngay_ct1;
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = _Form.ngay_ct2;
            cmd.Parameters.Add("@so_ct1", SqlDbType.VarChar).Value = _Form.txtTu_so_CTGS.Text.Trim();
            cmd.Parameters.Add("@so_ct2", SqlDbType.VarChar).Value = _Form.txtDen_so_CTGS.Text.Trim();
            cmd.Parameters.Add("@ct_goc", SqlDbType.VarChar).Value = _Form.txtCt_goc.Text.Trim();
            cmd.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = _tk_no;
            cmd.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = _tk_co;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = _Form.txtma_dvcs.Text.Trim();
            DataSet dataset = SysObj.ExcuteReader(cmd);
            // When the result is null or has no tables, no window is shown.
            if (dataset != null && dataset.Tables.Count > 0)
            {
                var _browse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dataset.Tables[0].DefaultView, _format);
                _browse.frmBrw.EscToClose = true;
                _browse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                _browse.frmBrw.Title = "Bang tong hop chung tu goc cua CTGS so " + _so_lo + ", Tk no/co = " + _tk_no + "/" + _tk_co;
                if (M_LAN != "V")
                    _browse.frmBrw.Title = "List of original documents recorded to journal vouchers " + _so_lo + ", Dr./Cr. account = " + _tk_no +
                                           "/" + _tk_co;
                _browse.frmBrw.LanguageID = "Glgsso3DetailF5";
                _browse.ShowDialog();
            }
        }

        /// <summary>
        /// Turns the tag column into an editable check box with bool edit type, while the rest of
        /// the grid stays read-only.
        /// </summary>
        private static void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            Field tag = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            tag.Settings.EditAsType = typeof (bool);
            tag.Settings.EditorType = typeof (XamCheckEditor);
            tag.Settings.AllowEdit = true;
        }

        private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A sets every row's tag to 1. The Modifiers check needs exactly Control, so
            // Ctrl+Shift+A does nothing.
            if (Keyboard.IsKeyDown(Key.A) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // ctrl - a
                if (dsGlgsso3.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < dsGlgsso3.Tables[0].Rows.Count; i++)
                    {
                        dsGlgsso3.Tables[0].Rows[i]["tag"] = 1;
                    }
                    // AcceptChanges commits the mass update so the rows are no longer left in the
                    // Modified state.
                    dsGlgsso3.Tables[0].AcceptChanges();
                }
            }

            // Ctrl+U clears every tag to 0 in the same way.
            if (Keyboard.IsKeyDown(Key.U) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (dsGlgsso3.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < dsGlgsso3.Tables[0].Rows.Count; i++)
                    {
                        dsGlgsso3.Tables[0].Rows[i]["tag"] = 0;
                    }
                    dsGlgsso3.Tables[0].AcceptChanges();
                }
            }
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        private static void Print()
        {
            // If the active record is a data row with more than two cells, the active cell moves
            // to the second cell before the tags are read.
            var _record = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (_record != null && _record.RecordType == RecordType.DataRecord)
            {
                if (_record.Cells.Count>2) oBrowse.DataGrid.ActiveCell = _record.Cells[1];
            }

            // Counts rows whose tag converts to 1. With none tagged, a message is shown and
            // nothing is printed.
            var _listCheckCount = from tb in dsGlgsso3.Tables[0].AsEnumerable()
                                  where System.Convert.ToInt16(tb["tag"]) == 1
                                  select tb["tag"];
            if (_listCheckCount.Count() == 0) ExMessageBox.Show(1280,SysObj, "Phải đánh dấu trước khi in!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
            {
                // Collects stt_ctgs of the tagged rows and joins them with commas into @Entries.
                // For example, tagged rows "A1" and "B2" give "A1,B2" for procedure element 1.
                var _listCheck = from list in dsGlgsso3.Tables[0].AsEnumerable()
                                 where System.Convert.ToInt16(list["tag"]) == 1
                                 select list["stt_ctgs"].ToString();

                string[] _arrayData = _listCheck.ToArray();
                SqlCommand cmd = new SqlCommand(sStoreArrays[1]);
                cmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = string.Join(",", _arrayData);
                cmd.CommandType = CommandType.StoredProcedure;
                DataSet _ds = SysObj.ExcuteReader(cmd);
                // The detail result is renamed "Table1" before copying, so the print dataset sees
                // it under that name.
                _ds.Tables[0].TableName = "Table1";

                var frm = new FrmPrint();
                // The print dataset is rebuilt with three tables in this order: the main table,
                // the detail rows, and tableInfo.
                frm.dsPrint.Tables.Clear();
                frm.dsPrint.Tables.Add(dsGlgsso3.Tables[0].Copy());
                frm.dsPrint.Tables.Add(_ds.Tables[0].Copy());
                frm.dsPrint.Tables.Add(dsGlgsso3.Tables["tableInfo"].Copy());

                if (M_LAN != "V") frm.Title = "Print";
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Picks a format from the V or E browse list by M_LAN and loai_bc, then takes element
        /// BrowseType. For example, M_LAN "E", loai_bc "1" and BrowseType 2 give the third element
        /// of Ebrowse2.
        /// </summary>
        private static string GetTableShow(int BrowseType, string loai_bc)
        {
            string rResult = "";
            string[] sArray = null;
            switch (M_LAN)
            {
                case "V":
                    sArray = loai_bc == "0"
                                 ? CommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray())
                                 : CommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                    break;
                default:
                    sArray = loai_bc == "0"
                                 ? CommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray())
                                 : CommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
                    break;
            }

            switch (BrowseType)
            {
                case 0:
                    rResult = sArray[0];
                    break;
                case 1:
                    rResult = sArray[1];
                    break;
                case 2:
                    rResult = sArray[2];
                    break;
            }
            // A BrowseType other than 0, 1 or 2 returns the empty string.
            return rResult;
        }
    }
}
