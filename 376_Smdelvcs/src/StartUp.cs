/*
 * Drives a browse screen of vouchers returned by the GetDeletedVouchers procedure. Run reads
 * options and the menu's command row, then opens the FrmLoc filter dialog modally. Its OK calls
 * CallGridReport: the first call builds the FormBrowse grid, adds a delete button and key
 * handlers, and shows it modally, while later calls (CTRL+R, reload after a delete, re-filtering
 * through CTRL+L) requery and rebind the existing grid. The last filter is kept in static fields
 * so reloads can repeat the query. Rows are marked in a 'chon' column, and each marked row is
 * deleted by its stt_rec key from the tables named in its ph and ct columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport4;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using ZalsaNex;
using ListFunc = LordeVik.ListFunc;
using ToolBarButton = JalroTra.ToolBarButton;

namespace Smdelvcs
{
    /// <summary>
    /// All state is static, so FrmLoc and the grid event handlers share one browse and one filter
    /// form.
    /// </summary>
    class StartUp : StartupBase
    {
        public static DataSet dsReport = new DataSet();
        public static DataSet dsPrint = new DataSet();
        public static DataSet dsReport_Ct = new DataSet();
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Created by the first CallGridReport; every later reload and handler works on this
        /// instance.
        /// </summary>
        public static FormBrowse oBrowse;

        public static FrmLoc _frmLoc;
        /// <summary>
        /// Set false before the filter dialog opens and true once the browse's modal ShowDialog
        /// returns; the Closing handlers added on CTRL+L read it to decide whether a close only
        /// hides the filter form.
        /// </summary>
        private static bool browseClosed;

        public static string tableList = "v_ARCD1LK";

        /// <summary>
        /// Shared by every query; the reload branch clears its parameters before adding them again.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();

        /// <summary>
        /// Menu command row; when it is null Run opens nothing. Its bar/bar2, Vbrowse1/Ebrowse1 and
        /// rep_file columns supply the titles, the grid layout and the report file.
        /// </summary>
        public static DataRow commandInfo;

        /// <summary>
        /// Last filter passed to CallGridReport, replayed by ReloadData and CTRL+R.
        /// </summary>
        public static string g_ma_ct = string.Empty;
        public static string g_strCondition = string.Empty;
        public static DateTime g_ctTuNg;
        public static DateTime g_ctDenNg;
        public static DateTime M_NGAY_KY1;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_MA_NT0;

        public override void Run()
        {
            StartupBase.Namespace = "Smdelvcs";
            try
            {
                M_MA_NT0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

                // The cast needs the system variable to be a DateTime; any failure here goes to
                // the catch, and the filter form is never shown.
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    // The title comes from bar when the language is V and from bar2 otherwise.
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    // Blocks until the filter form really closes, either on Cancel or when
                    // CallGridReport closes it after the browse exits.
                    _frmLoc.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Builds a one-row table holding the account fields and both dates formatted dd/MM/yyyy;
        /// both date arguments must be boxed DateTime values or the casts throw.
        /// </summary>
        private static DataTable GetTableInfo(object ctTuNg, object ctDenNg, string tk, string ten_tk, string ten_tk2)
        {
            DataTable table = new DataTable("tbInfo");
            table.Columns.Add("tk");
            table.Columns.Add("ten_tk");
            table.Columns.Add("ten_tk2");
            table.Columns.Add("TuNgay");
            table.Columns.Add("DenNgay");
            table.Rows.Add(tk, ten_tk, ten_tk2, ((DateTime)ctTuNg).ToString("dd/MM/yyyy"), ((DateTime)ctDenNg).ToString("dd/MM/yyyy"));
            return table;
        }

        /// <summary>
        /// Stores the filter first so reloads can repeat it, then runs GetDeletedVouchers with both
        /// dates as yyyyMMdd text, the voucher code and the filter clause. With isFirstLoad true it
        /// builds and shows the browse, blocking until it closes; with false it rebinds the
        /// existing grid, so oBrowse must already exist.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, object ctTuNg, object ctDenNg, string ma_ct, string strCondition)
        {
            g_ctTuNg = (DateTime)ctTuNg;
            g_ctDenNg = (DateTime)ctDenNg;
            g_ma_ct = ma_ct;
            g_strCondition = strCondition;

            if (isFirstLoad)
            {
                cmd.CommandText = "Exec GetDeletedVouchers  @ctTuNg, @ctDenNg, @Ma_ct, @condition";
                // The cast runs whenever the value's string form is non-empty, so ctTuNg must be a
                // boxed DateTime.
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                cmd.Parameters.Add("@Ma_ct", SqlDbType.Char).Value = ma_ct;
                cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = strCondition;

                var ds1 = SysObj.ExcuteReader(cmd);

                // The grid gets a view of the first result table and the layout named by
                // GetTableShow.
                oBrowse = new FormBrowse(SysObj, ds1.Tables[0].DefaultView, GetTableShow());
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // CTRL_L is wired through the same GridKeyUp_CTRL_R delegate type as CTRL_R.
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.F8 += new FormBrowse.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
            }
            else
            {
                // Removes the parameters from the previous call so the same four names are not
                // added a second time.
                cmd.Parameters.Clear();
                cmd.CommandText = "Exec GetDeletedVouchers  @ctTuNg, @ctDenNg, @Ma_ct, @condition";
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                cmd.Parameters.Add("@Ma_ct", SqlDbType.Char).Value = ma_ct;
                cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = strCondition;

                string tableShow = GetTableShow();

                var ds1 = SysObj.ExcuteReader(cmd);

                // The field layout is rebuilt from the new result table and the sum fields are
                // recreated before the data source is swapped.
                oBrowse.DataGrid.FieldLayouts.Clear();

                var fl1 = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableShow, ds1.Tables[0]);
                oBrowse.DataGrid.FieldLayouts.Add(fl1);
                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableShow);

                /*reset du lieu*/
                oBrowse.DataGrid.DataSource = ds1.Tables[0].DefaultView;
                // Summaries are cleared and recomputed for the new rows, then the active record is
                // reset.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }

            if (isFirstLoad)
            {
                (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).Visibility = Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button).Visibility = Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnOption") as Button).Visibility = Visibility.Collapsed;

                // Extra toolbar button; its Click reaches ToolBarButton_Click, which turns it into
                // F8.
                ToolBarButton btn8 = new ToolBarButton();
                btn8.ImagePath = @"Images\Delete.png";
                btn8.Name = @"btnDelete";
                btn8.Text = @"Xóa";
                btn8.ToolTip = @"F8";
                btn8.BorderBrush = null;

                // Items from index 4 onward are pulled out last-first, the button is appended, and
                // the pulled items are put back, so btnDelete sits at index 4. With items 0..6,
                // items 6, 5 and 4 go to temp, the button becomes index 4, and the old 4, 5 and 6
                // return as 5, 6 and 7.
                var collection = ((oBrowse.frmBrw.ToolBar.Content as Grid).Children[0] as ToolBar).Items;
                List<object> temp = new List<object>();

                for (int i = collection.Count - 1; i >= 4; i--)
                {
                    object item = collection[i];
                    collection.Remove(item);
                    temp.Add(item);
                }
                ((oBrowse.frmBrw.ToolBar.Content as Grid).Children[0] as ToolBar).Items.Add(btn8);

                // temp holds the items last-first, so walking it backwards restores their original
                // order.
                for (int i = temp.Count - 1; i >= 0; i--)
                {
                    collection.Add(temp[i]);
                }

                oBrowse.frmBrw.LanguageID = typeof(StartUp).Namespace + "_" + "1";

                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);

                oBrowse.frmBrw.oBrowse.PreviewKeyDown += new KeyEventHandler(oBrowse_PreviewKeyDown);
                // One routed Click handler on the toolbar receives clicks from every button in it,
                // including the new one.
                oBrowse.frmBrw.ToolBar.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ToolBarButton_Click));
                (oBrowse.DataGrid as BasicGridView).DataSourceChanged += new BasicGridView.ExEvent(GrdBrowse_DataSourceChanged);

                oBrowse.AllowModifyVoucher = false;

                // After the browse closes, browseClosed stops the Closing handlers from
                // cancelling, so _frmLoc.Close really closes and Run's ShowDialog returns.
                oBrowse.ShowDialog();
                browseClosed = true;

                _frmLoc.Close();
            }
        }

        /// <summary>
        /// After each rebind, drops the first setter of every XamTextEditor editor style when that
        /// setter targets Template. A matching style must have at least one setter for st[0] to
        /// exist.
        /// </summary>
        private static void GrdBrowse_DataSourceChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FieldCollection fiels1 = (sender as BasicGridView).FieldLayouts[0].Fields;
            foreach (Field fld in fiels1)
            {
                if (fld.Settings.EditorStyle != null && fld.Settings.EditorStyle.TargetType.Name == "XamTextEditor")
                {
                    SetterBaseCollection st = fld.Settings.EditorStyle.Setters;
                    if (((st[0] as Setter).Property).Name == "Template")
                        st.Remove(st[0]);
                }
            }

        }

        static void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        /// <summary>
        /// Commits any pending cell edit so the last toggled chon reaches the DataTable, then works
        /// on the rows marked true. With none it warns. Otherwise it asks, deletes each row after a
        /// Yes, and reloads whether or not the answer was Yes.
        /// </summary>
        static private void Xoa()
        {
            oBrowse.frmBrw.oBrowse.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

            // The query is lazy, so Count and the foreach below each rerun it. The cast needs chon
            // to be a bool in every row; a DBNull throws.
            var listRow = (oBrowse.frmBrw.oBrowse.DataSource as DataView).Table.AsEnumerable().Where(x => (bool)x["chon"] == true);

            if (listRow.Count() == 0)
            {
                ExMessageBox.Show(5000, "Phải đánh dấu trước khi thực hiện chức năng này!", MessageBoxButton.OK,
                         MessageBoxImage.Asterisk);
            }
            else
            {
                try
                {
                    // The dialog defaults to No.
                    MessageBoxResult result = ExMessageBox.Show(1810, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                    if (result == MessageBoxResult.Yes)
                    {
                        foreach (DataRow row in listRow)
                        {
                            // Each row supplies the two table names in its ph and ct columns and
                            // the key in stt_rec.
                            deleteRowByKey(row["ph"].ToString().Trim(), row["ct"].ToString().Trim(), row["stt_rec"].ToString().Trim());
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught here; a failure part-way stops the remaining
                    // deletes, is logged, and the reload still runs.
                    ErrorLog.CatchMessage(ex);
                }

                //Reload danh sách sau khi xóa
                ReloadData();
            }
        }

        /// <summary>
        /// Load lại data
        /// </summary>
        public static void ReloadData()
        {
            try
            {
                // Replays the stored filter with isFirstLoad false, which rebinds the existing
                // grid.
                CallGridReport(false, g_ctTuNg, g_ctDenNg, g_ma_ct, g_strCondition);
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Looks up the row by stt_rec in table ph. When it is found, that same row is passed to
        /// delete by stt_rec from ph and then from ct. No match deletes nothing.
        /// </summary>
        private static void deleteRowByKey(string ph, string ct, string stt_rec)
        {
            var rowPh = GetRow(ph, "stt_rec", stt_rec);
            if (rowPh.Rows.Count > 0)
            {
                ListFunc.deleteRowInDatabaseByKey(ph, "stt_rec", rowPh.Rows[0], SysObj);
                ListFunc.deleteRowInDatabaseByKey(ct, "stt_rec", rowPh.Rows[0], SysObj);
            }
        }

        public static DataTable GetRow(string sqlTableName, string sqltableKey, string currsqltableKey)
        {
            DataTable dt = null;

            SqlCommand cmd = new SqlCommand();

            try
            {
                string sqlget = @"select * from " + sqlTableName + @" where ";

                DataTable table = ListFunc.GetSqlTableFieldList(DalnoLio.StartupBase.SysObj, sqlTableName);
                var currsqltableKeys = currsqltableKey.Split(';');
                var sqltableKeys = sqltableKey.Split(';');
                for (int i = 0; i < sqltableKeys.Count(); i++)
                {
                    if (i > 0)
                        sqlget += " and";
                    var row = table.Select("name='" + sqltableKeys[i] + "'");
                    sqlget += " " + sqltableKeys[i] + "=@" + sqltableKeys[i];
                    cmd.Parameters.Add("@" + sqltableKeys[i], ListFunc.GetSqlDBType(row[0]["datatype"].ToString())).Value = currsqltableKeys[i];
                }

                cmd.CommandText = sqlget;
                dt = Sql.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return dt;
        }
        #region Custom

        static private void ToolBarButton_Click(object sender, RoutedEventArgs e)
        {
            // If the original source is not a Button, button is null and the exception it causes
            // is caught and logged.
            Button button = e.OriginalSource as Button;
            try
            {
                switch (button.Name)
                {
                    case "btnDelete":
                        // Sends a real F8 keystroke so the delete runs through the same F8
                        // handling as the keyboard.
                        Win32.SendKey(ModifierKeys.None, Key.F8);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Ctrl+A marks the visible records, Ctrl+U clears all records, and Space with no modifier
        /// toggles the active one.
        /// </summary>
        static private void oBrowse_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == System.Windows.Input.Key.A)
                    SelectAll(!false);

                if (e.Key == Key.U)
                    SelectAll(false);
            }

            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space)
                SelectEntry();
        }

        static void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.frmBrw.oBrowse.Records.Count; i++)
            {
                var rc = oBrowse.frmBrw.oBrowse.Records[i] as DataRecord;
                // With tag true, hidden records get false, so only visible ones end up marked;
                // with tag false, every record is cleared.
                rc.Cells["chon"].Value = rc.VisibilityResolved == Visibility.Visible & tag;
                // Ending edit mode and calling Update push the value into the underlying row,
                // which Xoa then reads.
                rc.Cells["chon"].EndEditMode();
                rc.Update();
            }
        }

        /// <summary>
        /// Toggles chon on the active data record. A null or DBNull value becomes false rather than
        /// true, so the first Space on an unset cell leaves it unmarked.
        /// </summary>
        static private void SelectEntry()
        {
            DataRecord rc = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (rc == null || rc.RecordType != RecordType.DataRecord)
                return;
            var cel = rc.Cells["chon"];
            if (cel.Value == null || cel.Value is System.DBNull)
                cel.Value = false;
            else
                cel.Value = cel.Value as bool? != true;
        }

        /// <summary>
        /// Returns 0 for null input; for unparsable text TryParse leaves n at 0.
        /// </summary>
        private static Decimal DecimalTryParse(object value)
        {
            Decimal n;
            n = 0;
            if (value != null)
                Decimal.TryParse(value.ToString(), out n);
            return n;
        }

        #endregion

        #region "FRM LOC"

        /// <summary>
        /// Reopens the filter form in non-first-load mode so its OK rebinds the existing grid.
        /// Focus on the start date is queued at Background priority so it runs after the form is
        /// shown.
        /// </summary>
        static private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.Dispatcher.BeginInvoke(new System.Action(delegate
            {
                _frmLoc.txtCTTuNgay.Focus();
            }), DispatcherPriority.Background);

            // Every CTRL+L adds another handler. From then on, while the browse is open, closing
            // the filter form only hides it.
            _frmLoc.Closing += delegate (object ss, CancelEventArgs ee)
            {
                // After the browse has closed, the real Close is allowed through.
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Refreshes the grid with the stored filter.
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridReport(false, g_ctTuNg, g_ctDenNg, g_ma_ct, g_strCondition);
        }

        /// <summary>
        /// Picks Vbrowse1 for language V and Ebrowse1 for any other language; the value names the
        /// layout passed to FormBrowse and CreateFieldLayout.
        /// </summary>
        private static string GetTableShow()
        {
            string tableShow = string.Empty;

            switch (M_LAN)
            {
                case "V":
                    tableShow = commandInfo[@"Vbrowse1"].ToString();
                    break;
                default:
                    tableShow = commandInfo[@"Ebrowse1"].ToString();
                    break;
            }

            return tableShow;
        }

        static private void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager report = new ReportManager(SysObj, commandInfo[@"rep_file"].ToString());
            // The grid's rows are copied into the tbPh table of DataSourceReport, previewed with
            // the rep_file report, and the filter on that table is reset afterwards.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, @"tbPh");
            report.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, @"tbPh");
        }
        #endregion
    }
}
