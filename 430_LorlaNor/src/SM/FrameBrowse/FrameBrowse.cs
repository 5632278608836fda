/*
 * Opens a modal grid window listing the rows of a catalog, whose settings row is looked up by
 * code, and turns key presses in that grid into events for the caller. The constructor reads the
 * settings row into Listinfo and builds the FrmFrame window from its view name, column list and
 * sort order. InitFrameBrowse wires the grid's key and closing handlers, then the constructor
 * merges the caller's filter into the stored filter and loads and binds the first data. Callers
 * must subscribe to the F1–F12, Enter, Ctrl_F4, KeyUp_All and Closing events after construction
 * and before ShowDialog, because ShowDialog blocks until the window closes. Before F3 and F8 are
 * raised, the active row's key is checked against the view with CheckExistsdm; after F8, the row
 * with the same key is selected again.
 */
#region

using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LordeVik;
using SmDefine;
using LorlaNor.SM.SMFrameBrowse;
using SysLib;
using Sql = JalroTra.Sql;

#endregion

namespace LorlaNor.SM.FrameBrowse
{
    public class FrameBrowse
    {
        #region Member Variables

        /// <summary>
        /// The browse window; it stays null when the constructor finds no settings row.
        /// </summary>
        public FrmFrame frmBrw;
        public DataTable TabBrowse;
        /// <summary>
        /// Settings row for the catalog. It supplies the columns read by name here: table_view,
        /// full_field, full_field2, order, filter, key, value, f3 and f4.
        /// </summary>
        public DataRow Listinfo;
        /// <summary>
        /// Column list chosen by language in the constructor, kept so the Ctrl+Shift+C copy can
        /// format the grid with the same columns.
        /// </summary>
        public string BrowseFields;

        #endregion
        /// <summary>
        /// Set to true by GrdBrowse_KeyDown on every key press that reaches it, and never reset
        /// here.
        /// </summary>
        public bool HaveKeydown = false;
        #region Properties

        /// <summary>
        /// Gives the grid's active record only when it is a data row; other record types, such as
        /// group-by or summary rows, give null, as does no selection.
        /// </summary>
        public DataRecord ActiveRecord
        {
            get
            {
                if (frmBrw.GrdBrowse.ActiveRecord != null && frmBrw.GrdBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
                    return (DataRecord) frmBrw.GrdBrowse.ActiveRecord;
                return null;
            }
        }

        /// <summary>
        /// An empty string marks the view name as not yet read; Table_view fills it from Listinfo
        /// on first use.
        /// </summary>
        private string _table_view = "";

        /// <summary>
        /// View or table name used in every query here. It is read lazily and trimmed, so Listinfo
        /// must already be loaded before the first access.
        /// </summary>
        private string Table_view
        {
            get
            {
                if (_table_view == "") _table_view = Listinfo["table_view"].ToString().Trim();
                return _table_view;
            }
        }

        #endregion

        #region Event

        /// <summary>
        /// All these delegates share the EventHandler shape. Each event is raised with this wrapper
        /// as sender and a new empty EventArgs, so handlers read the grid state through frmBrw or
        /// ActiveRecord.
        /// </summary>
        public delegate void GridKeyUp_F1(object sender, EventArgs e);
        public delegate void GridKeyUp_F2(object sender, EventArgs e);
        public delegate void GridKeyUp_F3(object sender, EventArgs e);
        public delegate void GridKeyUp_F4(object sender, EventArgs e);
        public delegate void GridKeyUp_Ctrl_F4(object sender, EventArgs e);
        public delegate void GridKeyUp_F5(object sender, EventArgs e);
        public delegate void GridKeyUp_F6(object sender, EventArgs e);
        public delegate void GridKeyUp_F7(object sender, EventArgs e);
        public delegate void GridKeyUp_F8(object sender, EventArgs e);
        public delegate void GridKeyUp_F9(object sender, EventArgs e);
        public delegate void GridKeyUp_F10(object sender, EventArgs e);
        public delegate void GridKeyUp_F11(object sender, EventArgs e);
        public delegate void GridKeyUp_F12(object sender, EventArgs e);
        public delegate void GridKeyUp_Enter(object sender, EventArgs e);
        public delegate void Form_Closing(object sender, EventArgs e);
        public delegate void GridKeyUp_All(object sender, EventArgs e);


        public event GridKeyUp_F1 F1;
        public event GridKeyUp_F2 F2;
        public event GridKeyUp_F3 F3;
        public event GridKeyUp_F4 F4;
        public event GridKeyUp_Ctrl_F4 Ctrl_F4;
        public event GridKeyUp_F5 F5;
        public event GridKeyUp_F6 F6;
        public event GridKeyUp_F7 F7;
        public event GridKeyUp_F8 F8;
        public event GridKeyUp_F9 F9;
        public event GridKeyUp_F10 F10;
        public event GridKeyUp_F11 F11;
        public event GridKeyUp_F12 F12;
        public event GridKeyUp_Enter Enter;
        public event Form_Closing Closing;
        public event GridKeyUp_All KeyUp_All;

        #endregion
        #region Construction Of Function

        /// <summary>
        /// Both short constructors pass an empty filter, which the main constructor turns into 1=1.
        /// </summary>
        public FrameBrowse(SysObject SysObj, string SqlTable):this(SysObj,SqlTable,"") {}
        public FrameBrowse(string SqlTable) : this(StartupBase.SysObj, SqlTable, "") { }
        public FrameBrowse(SysObject SysObj, string SqlTable, string filter)
        {
            // Looks up the settings row for SqlTable by passing "dmdm" and "ma_dm" to the loader.
            // A null result stops construction after a message box, leaving frmBrw null.
            Listinfo = DataLoader.GetSqlFieldValue(SysObj, "dmdm", "ma_dm", SqlTable);
            if (Listinfo == null) MessageBox.Show("Khong tim thay danh muc");
            else
            {
                // After this line filter is never empty, so the merge below always runs.
                if (filter.Trim() == "") filter = "1=1";
                // M_LAN equal to "V" selects full_field; any other value selects full_field2.
                string FullField = StartupBase.M_LAN.Equals("V") ? Listinfo["full_field"].ToString(): Listinfo["full_field2"].ToString();
                BrowseFields = FullField;
                // The stored sort order uses semicolons and is turned into a comma list, e.g.
                // "ma_kh;ten_kh" becomes "ma_kh,ten_kh".
                frmBrw = new FrmFrame(SysObj, Table_view,
                                      SysFunc.GetFieldFromStrBrowse(FullField),
                                      Listinfo["order"].ToString().Replace(";", ","));
                SqlCommand sqlcmd = new SqlCommand();
                // The where 1 = 0 query returns no rows but still yields the view's column schema,
                // which the grid's field layout is built from.
                sqlcmd.CommandText = "Select * from " + Table_view + " where 1 = 0";
                // Must run before the filter code below, because InitFrameBrowse is where
                // frmBrw.ListInfo gets the Listinfo row.
                InitFrameBrowse(ref frmBrw, FullField, Sql.ExcuteReader(sqlcmd).Tables[0]);
                frmBrw.ToolBar.FrmBrowse = this;
                frmBrw.ToolBar.StyleFrmBrowse = 1;
                frmBrw.Loaded += frmBrw_Loaded;
                // Puts the caller's filter in front of the stored one. For example, "ma_nh='A'"
                // with a stored "status=1" gives "ma_nh='A' AND status=1"; with no stored filter
                // the result is the caller's filter alone, or "1=1".
                if (filter != "")
                {
                    if (frmBrw.ListInfo["filter"].ToString().Trim() != "") frmBrw.ListInfo["filter"] = filter + " AND " + frmBrw.ListInfo["filter"].ToString().Trim();
                    else frmBrw.ListInfo["filter"] = filter;
                }
                // Keeps the merged filter as the window's default filter, which the first load
                // below uses.
                if (!string.IsNullOrEmpty(frmBrw.ListInfo["filter"].ToString().Trim())) frmBrw.defaultfilter=frmBrw.ListInfo["filter"].ToString();
                frmBrw.dt = frmBrw.FrameLoader.GetFrame(frmBrw.GetAdjFilter(frmBrw.defaultfilter),1, 1);
                // Binds the loaded table's default view one way, so the grid shows the rows but
                // does not push edits back through this binding.
                frmBrw.SourceBinding.Source = frmBrw.dt.DefaultView;
                frmBrw.SourceBinding.Mode = System.Windows.Data.BindingMode.OneWay;
                frmBrw.GrdBrowse.SetBinding(DataPresenterBase.DataSourceProperty, frmBrw.SourceBinding);
                
            }
        }
        /// <summary>
        /// Language switching is queued at Background priority so it runs after the window's own
        /// loaded work has finished.
        /// </summary>
        void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                             new System.Action(() => { frmBrw.ChangeLanguage(); }));

            // Columns can be moved only within their logical row. Fixing defaults to the near
            // side.
            frmBrw.GrdBrowse.FieldLayoutSettings.AllowFieldMoving = Infragistics.Windows.DataPresenter.AllowFieldMoving.WithinLogicalRow;
            frmBrw.GrdBrowse.FieldSettings.AllowFixing = Infragistics.Windows.DataPresenter.AllowFieldFixing.Near;
            // Only the first field layout is checked. As soon as one field shows its fix button,
            // fixing switches to the far side and the loop stops.
            for (int i = 0; i < frmBrw.GrdBrowse.FieldLayouts[0].Fields.Count; i++)
            {
                if (frmBrw.GrdBrowse.FieldLayouts[0].Fields[i].FixedButtonVisibility == Visibility.Visible)
                {
                    frmBrw.GrdBrowse.FieldSettings.AllowFixing = Infragistics.Windows.DataPresenter.AllowFieldFixing.Far;
                    break;
                }
            }
            
        }

        /// <summary>
        /// Opens the edit module named in Listinfo["f3"] for the active row. The id is the cell
        /// whose column name is stored in Listinfo["value"], passed with SysObj and
        /// ActionTask.Edit.
        /// </summary>
        void FrameBrowse_F3(object sender, EventArgs e)
        {
            string tableid = (frmBrw.oBrowse.ActiveRecord as DataRecord).Cells[Listinfo["value"].ToString().Trim()].Value.ToString();
            object[] parameters = new object[] { StartupBase.SysObj, ActionTask.Edit, tableid};
            SysFunc.CallModule(StartupBase.SysObj, Listinfo["f3"].ToString(), parameters);
        }

        /// <summary>
        /// Opens the module named in Listinfo["f4"] in add mode with an empty id.
        /// </summary>
        void FrameBrowse_F4(object sender, EventArgs e)
        {
            object[] parameters = new object[] { StartupBase.SysObj, ActionTask.Add, "" };
            SysFunc.CallModule(StartupBase.SysObj, Listinfo["f4"].ToString(), parameters);
        }
        #endregion

        /// <summary>
        /// The focus request is queued at Background priority, so it runs inside the modal loop
        /// that ShowDialog starts, after the window is up, rather than before the window exists on
        /// screen.
        /// </summary>
        public void ShowDialog()
        {
            BrowseHelper.ShowBrowse(frmBrw);
            frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                          new System.Action(() => { frmBrw.GrdBrowse.Focus(); }));
            frmBrw.ShowDialog();
        }

        //------------------------------------------------
        // Xu ly su kien cua frmBrowse       
        private void InitFrameBrowse(ref FrmFrame oForm, string strBrowse, DataTable dt)
        {
            // Sets the window language from the thread's current culture, so bound values follow
            // that culture's formatting.
            oForm.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            // Builds the grid columns from the browse field string and the empty schema table.
            var fieldLayoutBrow = SysFunc.CreateFieldLayout(StartupBase.SysObj, oForm.GrdBrowse, strBrowse, dt, true);
            oForm.GrdBrowse.FieldLayouts.Add(fieldLayoutBrow);
            oForm.Left = 0;
            oForm.Top = 0;
            
            oForm.GrdBrowse.KeyDown += GrdBrowse_KeyDown;
            oForm.GrdBrowse.PreviewKeyDown += GrdBrowse_PreviewKeyDown;
            oForm.Closing += oForm_Closing;
            // frmBrw.ListInfo receives the same Listinfo row, so the filter merge in the
            // constructor works on this row.
            oForm.ListInfo = Listinfo;
        }

        /// <summary>
        /// F2 is marked handled during the preview (tunnel) phase, so the grid's own KeyDown
        /// handling never sees it. The key is then forwarded by hand to GrdBrowse_KeyDown, so F2
        /// reaches this wrapper and not the grid.
        /// </summary>
        void GrdBrowse_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.F2)
            {
                e.Handled = true;
                GrdBrowse_KeyDown(sender, e);
            }
        }

        private void GrdBrowse_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyUp_All is raised for every key, before any of the filtering below.
            HaveKeydown = true;
            if (KeyUp_All != null)
            {
                var p = new EventArgs();
                KeyUp_All(this, p);
            }
            // With exactly one of Ctrl, Shift or Alt held, F2, F3 and F5–F8 are ignored.
            // Combinations such as Ctrl+Shift+F3 are not exactly equal to one modifier, so they
            // pass through to the switch.
            if ((Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift ||
                 Keyboard.Modifiers == ModifierKeys.Alt)
                && (e.Key == Key.F2 || e.Key == Key.F3 || e.Key == Key.F5 || e.Key == Key.F6 || e.Key == Key.F7 || e.Key == Key.F8)) return;
            // Ctrl+P raises the same F7 event as plain F7, and only when the grid has records.
            // Execution then continues into the switch below, which has no case for P.
            if (e.Key == Key.P && Keyboard.Modifiers == ModifierKeys.Control)
                if (F7 != null && frmBrw.GrdBrowse.Records.Count > 0)
                {
                    var params8 = new EventArgs();
                    F7(this, params8);
                }
            // Ctrl+N raises F4, the same event as plain F4.
            if (e.Key == Key.N && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (F4 != null)
                {
                    var params7 = new EventArgs();
                    F4(this, params7);
                }
            }
            else if(e.Key == Key.F4 && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if(Ctrl_F4 != null)
                {
                    var params6 = new EventArgs();
                    Ctrl_F4(this, params6);
                }
            }
            else
            switch (e.Key)
            {
                case Key.F1:
                    if (F1 != null)
                    {
                        var params0 = new EventArgs();
                        F1(this, params0);
                    }
                    break;
                case Key.F2:
                    if (F2 != null)
                    {
                        // F2 is raised only when a data row is active.
                        if (frmBrw.GrdBrowse.ActiveRecord == null ||
                            frmBrw.GrdBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
                        var params1 = new EventArgs();
                        F2(this, params1);
                    }
                    break;
                case Key.F3:
                    if (F3 != null)
                    {
                        if (frmBrw.GrdBrowse.ActiveRecord == null || frmBrw.GrdBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
                        // Checks that the active row's key still exists in the view before F3 is
                        // raised. For a row that no longer exists, a message is shown and the grid
                        // data is reloaded instead.
                        if (CheckExistsdm((((DataRecord) frmBrw.GrdBrowse.ActiveRecord).DataItem as DataRowView).Row) > 0)
                        {
                            int a = frmBrw.GrdBrowse.ActiveRecord.Index;
                            var params2 = new EventArgs();
                            F3(this, params2);
                        }
                        else
                        {
                            ExMessageBox.Show(-490, "Mã không tồn tại!", MessageBoxButton.OK,
                                                   MessageBoxImage.Asterisk);
                            frmBrw.ReloadData();
                        }
                    }
                    break;
                case Key.F4:
                    if (F4 != null)
                    {
                        var params3 = new EventArgs();
                        F4(this, params3);
                    }
                    break;
                case Key.F5:
                    if (F5 != null)
                    {
                        var params4 = new EventArgs();
                        F5(this, params4);
                    }
                    break;
                case Key.F6:
                    if (F6 != null)
                    {
                        // F6 is raised only when a data row is active.
                        if (frmBrw.GrdBrowse.ActiveRecord == null || frmBrw.GrdBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
                        int rowIndex = frmBrw.GrdBrowse.ActiveRecord.Index;
                        var params5 = new EventArgs();
                        F6(this, params5);
                    }
                    break;
                case Key.F7:
                    // F7 is raised only when the grid has at least one record.
                    if (F7 != null && frmBrw.GrdBrowse.Records.Count > 0)
                    {
                        var params8 = new EventArgs();
                        F7(this, params8);
                    }
                    break;
                case Key.F8:
                    if (F8 != null)
                    {
                        if (frmBrw.GrdBrowse.ActiveRecord == null || frmBrw.GrdBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
                        // Same existence check as F3: a missing row gives a message and a reload
                        // instead of the event.
                        if (CheckExistsdm((((DataRecord) frmBrw.GrdBrowse.ActiveRecord).DataItem as DataRowView).Row) > 0)
                        {
                            // dr is a detached row with the grid table's schema. When the grid
                            // holds more than one record, it receives the active row's values
                            // before F8 runs, so the key can still be matched after the handler
                            // has run.
                            DataTable dt = frmBrw.dt.Clone();
                            DataRow dr = dt.NewRow();
                            if (frmBrw.GrdBrowse.Records.Count > 1)
                            {
                                if (frmBrw.GrdBrowse.ActiveRecord.Index == 0)
                                    dr.ItemArray = ((frmBrw.oBrowse.Records[frmBrw.GrdBrowse.ActiveRecord.Index] as DataRecord).DataItem as DataRowView).Row.ItemArray;

                                if (frmBrw.GrdBrowse.ActiveRecord.Index < frmBrw.GrdBrowse.Records.Count - 1)
                                    dr.ItemArray = ((frmBrw.oBrowse.Records[frmBrw.GrdBrowse.ActiveRecord.Index] as DataRecord).DataItem as DataRowView).Row.ItemArray;
                                else
                                    dr.ItemArray = ((frmBrw.oBrowse.Records[frmBrw.GrdBrowse.ActiveRecord.Index] as DataRecord).DataItem as DataRowView).Row.ItemArray;
                            }
                            var params6 = new EventArgs();
                            F8(this, params6);
                            // Queued at Background priority so the search runs after work queued
                            // by the F8 handler. It walks the grid records and selects the first
                            // one whose key columns all equal dr's.
                            frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                                          new System.Action(() =>
                                                                                {
                                                                                    string[] fK =
                                                                                        frmBrw.ListInfo["key"].ToString().
                                                                                            Split(';');
                                                                                    for (int i = 0;
                                                                                         i < frmBrw.GrdBrowse.Records.Count;
                                                                                         i++)
                                                                                    {
                                                                                        int iCountKey = 0;
                                                                                        var dr2 =
                                                                                            frmBrw.GrdBrowse.Records[i] as
                                                                                            DataRecord;
                                                                                        foreach (string s in fK)
                                                                                        {
                                                                                            // Date keys compare as yyyyMMdd text and other
                                                                                            // values as strings, with single quotes doubled on
                                                                                            // dr's side. For key "ma_vt", dr holding "A1"
                                                                                            // matches a cell "A1": iCountKey reaches 1, which
                                                                                            // equals fK.Length, and that record becomes active.
                                                                                            string s2 =
                                                                                                dr[s.Trim()].GetType().
                                                                                                    Name.Equals("DateTime")
                                                                                                    ? string.Format(
                                                                                                        "{0:yyyyMMdd}",
                                                                                                        dr[s.Trim()])
                                                                                                    : dr[s.Trim()].
                                                                                                          ToString().
                                                                                                          Replace("'",
                                                                                                                  "''");

                                                                                            string s1 =
                                                                                                dr2.Cells[s.Trim()].Value is DateTime
                                                                                                    ? string.Format(
                                                                                                        "{0:yyyyMMdd}",
                                                                                                        dr2.Cells[s.Trim()].Value)
                                                                                                    : dr2.Cells[s.Trim()].
                                                                                                          Value.ToString();
                                                                                            // Any key column that differs stops the comparison
                                                                                            // for that record, so iCountKey equals the key count
                                                                                            // only on a full match.
                                                                                            if (s1.Equals(s2)) iCountKey++;
                                                                                            else
                                                                                            {
                                                                                                break;
                                                                                            }
                                                                                        }
                                                                                        if (iCountKey == fK.Length)
                                                                                        {
                                                                                            frmBrw.GrdBrowse.ActiveRecord
                                                                                                =
                                                                                                frmBrw.GrdBrowse.Records[i];
                                                                                            break;
                                                                                        }
                                                                                    }
                                                                                }));
                        }
                        else
                        {
                            ExMessageBox.Show(-495, "Mã không tồn tại!", MessageBoxButton.OK,
                                                   MessageBoxImage.Asterisk);
                            frmBrw.ReloadData();
                        }
                    }
                    break;
                case Key.F9:
                    if (F9 != null)
                    {
                        var params9 = new EventArgs();
                        F9(this, params9);
                    }
                    break;
                case Key.F10:
                    if (F10 != null)
                    {
                        var params10 = new EventArgs();
                        F10(this, params10);
                    }
                    break;
                case Key.F11:
                    if (F11 != null)
                    {
                        var params11 = new EventArgs();
                        F11(this, params11);
                    }
                    break;
                case Key.F12:
                    if (F12 != null)
                    {
                        var params12 = new EventArgs();
                        F12(this, params12);
                    }
                    break;
                case Key.Return:
                    if (Enter != null)
                    {
                        var params13 = new EventArgs();
                        Enter(this, params13);
                    }
                    break;
                // Ctrl+Shift+C copies the grid, formatted with BrowseFields, to the clipboard. The
                // physical keys are checked, so extra modifiers do not prevent the copy.
                case Key.C:
                    if((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift)))
                        Clipboard.SetDataObject(SysFunc.GenerateStringBrowse(frmBrw.GrdBrowse, BrowseFields));
                    break;
            }
        }
        /// <summary>
        /// Returns how many rows of the view match NewRow on every column in Listinfo["key"], and
        /// returns 0 for a null row. Callers treat a result above 0 as "still exists".
        /// </summary>
        public int CheckExistsdm(DataRow NewRow)
        {
            if (NewRow == null) return 0;
            string[] ListKey = Listinfo["key"].ToString().Split(';');
            string filter = "";
            SqlCommand sqlcmd = new SqlCommand();
            int paramIndex = 0;
            foreach (string s2 in ListKey)
            {
                // Date values are sent as yyyyMMdd strings and others as their ToString text;
                // every value goes in as a parameter, not as literal SQL text.
                string s3 = NewRow[s2.Trim()].GetType().Name.Equals("DateTime") ? string.Format("{0:yyyyMMdd}", NewRow[s2.Trim()]) : NewRow[s2.Trim()].ToString();
                // For key "ma_kh;ma_dvcs" the condition becomes "ma_kh=@key0 and ma_dvcs=@key1",
                // with one parameter added per key column.
                filter += (filter == "" ? "" : " and ") + s2.Trim() + "=@key" + paramIndex;
                sqlcmd.Parameters.AddWithValue("@key" + paramIndex, s3);
                paramIndex++;
            }
            
            sqlcmd.CommandText = "Select COUNT(1) from " + Table_view + " where " + filter;
            return Convert.ToInt32(Sql.ExcuteScalar(sqlcmd).ToString());

        }

        /// <summary>
        /// Closing handlers get a plain EventArgs, not the CancelEventArgs, so they cannot cancel
        /// the close through this event.
        /// </summary>
        void oForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Closing != null)
            {
                var params14 = new EventArgs();
                Closing(this, params14);
            }
        }

        
    }
}
