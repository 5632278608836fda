/*
 * Runs a year-based stored-procedure report and shows the result in a browse grid whose rows can
 * be ticked for printing. Run calls Show, which loads the command row and options, shows the
 * filter form modally, and on OK calls CallReport. CallReport builds the browse window once and
 * later only rebinds it. Ctrl+L reopens the filter, Ctrl+R reruns with the stored values, and F7
 * prints the ticked rows. Static fields share state between the calls: the form, the browse
 * window, the dataset, CommandInfo and the flags. CommandInfo must be loaded before CallReport or
 * GetTableShow is used.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Controls;

namespace FxTheCc
{
    public class StartUp : StartupBase
    {
        public static DataRow CommandInfo;
        /// <summary>
        /// Holds the template index of the last run. It stays -1 until CallReport has run.
        /// </summary>
        public static int KindStyleReport = -1;
        public static DataSet DsTrans, dsReport;
        public static string nYear = DateTime.Now.Year.ToString();
        public static string Title = "";
        /// <summary>
        /// Names the table that the filter form's search grid works on.
        /// </summary>
        public static string TableList = "v_dmcc0";
        private static SqlCommand cmd = new SqlCommand();
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;                  
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        public static bool bIsOK = false;
        static object[] arraySeletedCells;
        private static FrmFilter _Form;
        /// <summary>
        /// Becomes true once the browse window has closed or the first run has failed. This lets
        /// the filter form's Closing handler allow a real close.
        /// </summary>
        private static bool browseClosed;
        private static FormBrowse oBrowse;

        public override void Run()
        {
            #region
            Namespace = "FxTheCc";
            Show(Menu_Id);
            #endregion
        }


        private void Show(string id)
        {
            #region
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo == null)
            {
                ExMessageBox.Show(1090, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                // With no command row, the whole application shuts down, unless the current
                // process is named ZalnoVel.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) System.Windows.Application.Current.Shutdown();
                return;
            }

            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();          
            
            
            if (CommandInfo != null)
            {
                _Form = new FrmFilter();
                browseClosed = false;
                SysFunc.LoadIcon(_Form);
                _Form.BindingSysObj = SysObj;
                // The title comes from the bar column when the M_LAN option is V and from bar2
                // otherwise.
                _Form.Title = SysFunc.Cat_Dau((CommandInfo[SysObj.GetOption("M_LAN").ToString().Equals("V") ? "bar" : "bar2"]).ToString());
                _Form.ShowDialog();
            }
            // bIsOK is set only by the filter form's OK, so cancelling skips the report.
            if(bIsOK)
            CallReport(true, nYear, _Form.txtBpTS.Text.Trim(), _Form.condition, _Form.mau_bc);
            #endregion
        }


        /// <summary>
        /// Flips the tag tick on the active data row. An empty or DBNull tag becomes false, so it
        /// takes a second press to tick it.
        /// </summary>
        private static void SelectEntry()
        {
            #region
            DataRecord record = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (record == null || record.RecordType != RecordType.DataRecord) return;
            Cell cell = record.Cells["tag"];
            if (cell.Value == null || cell.Value is DBNull)
                cell.Value = false;
            else
                cell.Value = !(bool)cell.Value;
            #endregion
        }

        /// <summary>
        /// Sets tag on every record and pushes it to the data row with Update. Print filters the
        /// dataset itself, so grid edits would not count without this.
        /// </summary>
        private static void SelectAll(bool tag)
        {
            #region
            DataRecord record;
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                record = oBrowse.DataGrid.Records[i] as DataRecord;
                record.Cells["tag"].Value = tag;
                record.Cells["tag"].EndEditMode();
                record.Update();
            }
            #endregion
        }

        /// <summary>
        /// Copies the values of the activated row into arraySeletedCells. The array is sized from
        /// the first activated record and then reused.
        /// </summary>
        static void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            if (record == null || record.RecordType != RecordType.DataRecord) return;
            if (arraySeletedCells == null)
            {
                arraySeletedCells = new object[record.Cells.Count];
            }
            for (int i = 0; i < arraySeletedCells.Length; i++)
                arraySeletedCells[i] = record.Cells[i].Value;
        }

        /// <summary>
        /// Makes tag an editable checkbox column. This field-level setting applies while the
        /// grid-wide default set in CallReport turns editing off.
        /// </summary>
        static void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            Field field = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            field.Settings.EditAsType = typeof(bool);
            field.Settings.EditorType = typeof(XamCheckEditor);
            field.Settings.AllowEdit = true;
        }

        static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            #region
            // Ctrl+A ticks all rows, Ctrl+U clears them all, and Space on its own toggles the
            // active row.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectAll(false);
            }
            else if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (Keyboard.IsKeyDown(Key.Space))
                    SelectEntry();
            }
            #endregion
        }

        /// <summary>
        /// Returns a one-row table named tbInfo. Its Nam and Ky columns get their values through
        /// column defaults, which the new row picks up.
        /// </summary>
        private DataTable CreateTableInfo(object nam, object ky)
        {
            DataTable dt = new DataTable();
            dt.TableName = "tbInfo";
            DataColumn dc = new DataColumn("Nam", typeof(string));
            dc.DefaultValue = nam;
            dt.Columns.Add(dc);
            dc = new DataColumn("Ky", typeof(string));
            dc.DefaultValue = ky;
            dt.Columns.Add(dc);
            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);
            return dt;
        }

        /// <summary>
        /// Runs the stored procedure named in CommandInfo["store_proc"] with the year, the unit
        /// code and the filter text as parameters. On the first load it builds and wires the browse
        /// window, then shows it modally. On a later load it keeps the window and rebuilds the
        /// layout, the sums and the data source from the new result.
        /// </summary>
        public static void CallReport(bool isFirstLoad, object Nam, string ma_bpts, string DkLoc, int mau_bc)
        {
        
            try
            {
                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @nNam,@ma_bpts,@sDkLoc";
                cmd.Parameters.Add("@nNam", SqlDbType.Int).Value = Nam;
                cmd.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = ma_bpts;
                cmd.Parameters.Add("@sDkLoc", SqlDbType.NVarChar).Value = DkLoc;
                KindStyleReport = mau_bc;
                string TableShow = GetTableShow(KindStyleReport);

                if (isFirstLoad)
                {
                    // The first result table feeds the grid. TableShow, chosen by the template,
                    // decides the columns.
                    DsTrans = SysObj.ExcuteReader(cmd);
                    oBrowse = new FormBrowse(SysObj, DsTrans.Tables[0].DefaultView, TableShow);
                    oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);
                    oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                    // Editing is off for the whole grid, so only the tag field, set up in
                    // FieldLayoutInitialized, can be edited.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau((CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"]).ToString());
                }
                else
                {
                    DsTrans = SysObj.ExcuteReader(cmd);
                    // Clears the layouts before the new one is added, so the new result's columns
                    // replace the old ones instead of stacking. The summaries are then cleared and
                    // rebuilt the same way.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, TableShow, DsTrans.Tables[0]);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, TableShow);
                    oBrowse.DataGrid.DataSource = DsTrans.Tables[0].DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "FxTheCc_2";
                    oBrowse.ShowDialog();
                    // browseClosed is set before the filter form closes, so the Closing handler
                    // added by Ctrl+L lets that close go ahead.
                    browseClosed = true;
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
               ErrorLog.CatchMessage(ex);
               // On a failed first load the error is logged and the hidden filter form is closed.
               // A failed refresh leaves the browse window as it was.
               if (isFirstLoad) { browseClosed = true; _Form.Close(); }
            }
        }
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // With isFirstLoad false, the filter form's OK refreshes this browse window directly.
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            // Focus is set at Background priority so that it runs after the form has become
            // visible.
            _Form.Dispatcher.BeginInvoke(new Action(() => {
                _Form.txtNam.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
            // While the browse window is open, closing the filter form only hides it, so it can be
            // reopened with its values kept.
            _Form.Closing += (ss, ee) => {
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns with nYear and the condition and template saved at the last OK, plus the unit
            // text now in the form.
            CallReport(false, nYear, _Form.txtBpTS.Text.Trim(), _Form.condition, _Form.mau_bc);
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        private static void Print()
        {
            #region
            // Ends any open edit and updates the active record so that a tick just made reaches
            // DsTrans before filtering.
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            DataTable dttemp = DsTrans.Tables[0].Copy();
            // Works on a copy, so the row filter does not change the grid's view. Only rows with
            // tag = 1 are printed.
            dttemp.DefaultView.RowFilter = "tag=1";
            dttemp = dttemp.DefaultView.ToTable();
            DataRow[] dr = dttemp.Select();
            if (dr.Count() == 0)
            {
                ExMessageBox.Show( 1096, SysObj, "Chọn công cụ trước khi in!", "Thong bao", System.Windows.MessageBoxButton.OK,MessageBoxImage.Information);
            }
            else
            {
                FrmPrint childForm = new FrmPrint();
                childForm.DsPrint.Tables.Add(dttemp);
                string SumMaHang = "";
                for (int i = 0; i < dr.Count(); i++)
                {
                    SumMaHang += "; " + dr[i]["ma_cc"].ToString().Trim();
                }
                // Joins the ma_cc codes and drops the first character. For example, codes A and B
                // build "; A; B", which gives " A; B".
                childForm.txtSelected.Text = SumMaHang.Substring(1);
                childForm.ShowDialog();
            }
            // After printing, or after the empty-selection message, every tick is cleared.
            SelectAll(false);
            #endregion
        }

        /// <summary>
        /// Picks the column-layout name from CommandInfo. Language V uses Vbrowse1 or Vbrowse2 and
        /// any other language uses Ebrowse1 or Ebrowse2, for templates 0 and 1. Any other template
        /// gives an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string TableShow = "";
            string M_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (M_LAN)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0:
                            TableShow = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            TableShow = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            TableShow = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            TableShow = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return TableShow;
        }
        /// <summary>
        /// Gives 0 for null or for text that decimal.TryParse rejects under the current culture.
        /// For example, "12.5x" gives 0.
        /// </summary>
        private decimal DecimalTryParse(object value)
        {
            decimal dtemp = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out dtemp);
            return dtemp;
        }
    }
}
