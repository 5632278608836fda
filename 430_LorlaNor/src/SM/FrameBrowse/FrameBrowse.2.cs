/*
 * Builds and runs a modal browse window for one catalog table, and turns grid key presses into
 * events that callers subscribe to. The constructor reads the catalog's settings row from dmdm. It
 * uses that row to build the window, the grid's field layout and the combined filter, then loads
 * and binds the data. InitFrameBrowse must run before the filter is merged, because it hands the
 * same settings row to the form. Once ShowDialog opens the window, GrdBrowse_KeyDown maps each key
 * to one of the private delegate fields. Some keys are raised only when there is an active data
 * record, or, for F3 and F8, only when CheckExistsdm still finds that record in the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using LordeVik;
using SmDefine;
using LorlaNor.SM.SMFrameBrowse;
using SysLib;

namespace LorlaNor.SM.FrameBrowse
{
    /// <summary>
    /// Wraps an FrmFrame window for one catalog and exposes its grid keys as events; callers
    /// subscribe to these and then call ShowDialog.
    /// </summary>
    public class FrameBrowse
    {
        /// <summary>
        /// Form danh mục
        /// </summary>
        public FrmFrame frmBrw;

        /// <summary>
        /// Cache for Table_view; an empty string means "not read yet".
        /// </summary>
        private string _table_view = "";

        /// <summary>
        /// Name of the table or view the catalog reads from, taken once from Listinfo["table_view"]
        /// and trimmed. If that column is blank after trimming, the cache stays empty and the row
        /// is read again on every call.
        /// </summary>
        private string Table_view
        {
            get
            {
                if (_table_view == "")
                {
                    _table_view = Listinfo["table_view"].ToString().Trim();
                }
                return _table_view;
            }
        }

        public DataTable TabBrowse;

        /// <summary>
        /// Set to true on every key that reaches GrdBrowse_KeyDown; nothing here resets it.
        /// </summary>
        public bool HaveKeydown;

        /// <summary>
        /// Settings row from dmdm for this catalog. Besides table_view, the columns read here are
        /// full_field, full_field2, order, filter, key, value, f3 and f4. The form receives the
        /// same row, so changes to its filter are seen by both.
        /// </summary>
        public DataRow Listinfo;

        /// <summary>
        /// Field list chosen by interface language in the constructor; it is also used to format
        /// the text copied by Ctrl+Shift+C.
        /// </summary>
        public string BrowseFields;

        /// <summary>
        /// Grid's active record when it is a data row; otherwise null, for example when no row is
        /// active or the active row is not a DataRecord.
        /// </summary>
        public DataRecord ActiveRecord
        {
            get
            {
                if (frmBrw.GrdBrowse.ActiveRecord != null && frmBrw.GrdBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
                    return frmBrw.GrdBrowse.ActiveRecord as DataRecord;
                else
                    return null;
            }
        }

        #region KeyUP
        /// <summary>
        /// Like every event in this class, F1 uses explicit add/remove accessors that combine
        /// handlers into a private delegate field, so GrdBrowse_KeyDown can test the field for null
        /// and invoke it directly. This field is raised on F1, with or without modifiers.
        /// </summary>
        private GridKeyUp_F1 ek;

        public event GridKeyUp_F1 F1
        {
            add
            {
                ek = (GridKeyUp_F1)System.Delegate.Combine(ek, value);
            }
            remove
            {
                ek = (GridKeyUp_F1)System.Delegate.Remove(ek, value);
            }
        }

        public delegate void GridKeyUp_F1(object sender, EventArgs e);

        #endregion

        #region KeyUP
        /// <summary>
        /// Raised on F2, also when it comes through the PreviewKeyDown path, but only when the
        /// grid's active record is a data row.
        /// </summary>
        private GridKeyUp_F2 el;

        public event GridKeyUp_F2 F2
        {
            add
            {
                el = (GridKeyUp_F2)System.Delegate.Combine(el, value);
            }
            remove
            {
                el = (GridKeyUp_F2)System.Delegate.Remove(el, value);
            }
        }

        public delegate void GridKeyUp_F2(object sender, EventArgs e);
        #endregion


        #region KeyUP
        /// <summary>
        /// Raised on F3 only when the active data row is still found in the table by CheckExistsdm.
        /// </summary>
        private GridKeyUp_F3 em;

        public event GridKeyUp_F3 F3
        {
            add
            {
                em = (GridKeyUp_F3)System.Delegate.Combine(em, value);
            }
            remove
            {
                em = (GridKeyUp_F3)System.Delegate.Remove(em, value);
            }
        }

        public delegate void GridKeyUp_F3(object sender, EventArgs e);
        #endregion

        #region KeyUP
        /// <summary>
        /// Raised both by a plain F4 and by Ctrl+N. Ctrl+F4 raises Ctrl_F4 instead.
        /// </summary>
        private GridKeyUp_F4 en;

        public event GridKeyUp_F4 F4
        {
            add
            {
                en = (GridKeyUp_F4)System.Delegate.Combine(en, value);
            }
            remove
            {
                en = (GridKeyUp_F4)System.Delegate.Remove(en, value);
            }
        }

        public delegate void GridKeyUp_F4(object sender, EventArgs e);
        #endregion

        #region KeyUP
        /// <summary>
        /// Raised only when F4 is pressed with exactly the Control modifier.
        /// </summary>
        private GridKeyUp_Ctrl_F4 eo;

        public event GridKeyUp_Ctrl_F4 Ctrl_F4
        {
            add
            {
                eo = (GridKeyUp_Ctrl_F4)System.Delegate.Combine(eo, value);
            }
            remove
            {
                eo = (GridKeyUp_Ctrl_F4)System.Delegate.Remove(eo, value);
            }
        }

        public delegate void GridKeyUp_Ctrl_F4(object sender, EventArgs e);
        #endregion

        #region KeyUP
        /// <summary>
        /// Raised on F5, unless Ctrl, Shift or Alt alone is held.
        /// </summary>
        private GridKeyUp_F5 ep;

        public event GridKeyUp_F5 F5
        {
            add
            {
                ep = (GridKeyUp_F5)System.Delegate.Combine(ep, value);
            }
            remove
            {
                ep = (GridKeyUp_F5)System.Delegate.Remove(ep, value);
            }
        }

        public delegate void GridKeyUp_F5(object sender, EventArgs e);
        #endregion

        #region KeyUP
        /// <summary>
        /// Raised on F6 when the active record is a data row.
        /// </summary>
        private GridKeyUp_F6 eq;

        public event GridKeyUp_F6 F6
        {
            add
            {
                eq = (GridKeyUp_F6)System.Delegate.Combine(eq, value);
            }
            remove
            {
                eq = (GridKeyUp_F6)System.Delegate.Remove(eq, value);
            }
        }

        public delegate void GridKeyUp_F6(object sender, EventArgs e);
        #endregion

        #region KeyUP
        /// <summary>
        /// Raised by F7 or Ctrl+P, and only when the grid has at least one record.
        /// </summary>
        private GridKeyUp_F7 er;

        public event GridKeyUp_F7 F7
        {
            add
            {
                er = (GridKeyUp_F7)System.Delegate.Combine(er, value);
            }
            remove
            {
                er = (GridKeyUp_F7)System.Delegate.Remove(er, value);
            }
        }

        public delegate void GridKeyUp_F7(object sender, EventArgs e);
        #endregion

        #region KeyUP
        /// <summary>
        /// Raised on F8 after CheckExistsdm confirms the active row. Afterwards the handler tries
        /// to re-select the same row by its key columns.
        /// </summary>
        private GridKeyUp_F8 es;

        public event GridKeyUp_F8 F8
        {
            add
            {
                es = (GridKeyUp_F8)System.Delegate.Combine(es, value);
            }
            remove
            {
                es = (GridKeyUp_F8)System.Delegate.Remove(es, value);
            }
        }

        public delegate void GridKeyUp_F8(object sender, EventArgs e);
        #endregion

        #region KeyUP
        private GridKeyUp_F9 et;

        public event GridKeyUp_F9 F9
        {
            add
            {
                et = (GridKeyUp_F9)System.Delegate.Combine(et, value);
            }
            remove
            {
                et = (GridKeyUp_F9)System.Delegate.Remove(et, value);
            }
        }

        public delegate void GridKeyUp_F9(object sender, EventArgs e);
        #endregion

        #region KeyUP
        /// <summary>
        /// F9 to F12 and Enter are each raised on their key with no record checks.
        /// </summary>
        private GridKeyUp_F10 eu;

        public event GridKeyUp_F10 F10
        {
            add
            {
                eu = (GridKeyUp_F10)System.Delegate.Combine(eu, value);

            }
            remove
            {
                eu = (GridKeyUp_F10)System.Delegate.Remove(eu, value);
            }
        }

        public delegate void GridKeyUp_F10(object sender, EventArgs e);
        #endregion

        #region KeyUP
        private GridKeyUp_F11 ev;

        public event GridKeyUp_F11 F11
        {
            add
            {
                ev = (GridKeyUp_F11)System.Delegate.Combine(ev, value);

            }
            remove
            {
                ev = (GridKeyUp_F11)System.Delegate.Remove(ev, value);
            }
        }

        public delegate void GridKeyUp_F11(object sender, EventArgs e);
        #endregion

        #region KeyUP
        private GridKeyUp_F12 ew;

        public event GridKeyUp_F12 F12
        {
            add
            {
                ew = (GridKeyUp_F12)System.Delegate.Combine(ew, value);

            }
            remove
            {
                ew = (GridKeyUp_F12)System.Delegate.Remove(ew, value);
            }
        }

        public delegate void GridKeyUp_F12(object sender, EventArgs e);
        #endregion

        #region KeyUP
        private GridKeyUp_Enter ex;

        public event GridKeyUp_Enter Enter
        {
            add
            {
                ex = (GridKeyUp_Enter)System.Delegate.Combine(ex, value);

            }
            remove
            {
                ex = (GridKeyUp_Enter)System.Delegate.Remove(ex, value);
            }
        }

        public delegate void GridKeyUp_Enter(object sender, EventArgs e);
        #endregion

        #region Closing
        /// <summary>
        /// Raised from the form's Closing event. Subscribers receive a new EventArgs, not the
        /// CancelEventArgs of the window.
        /// </summary>
        private Form_Closing ey;

        public event Form_Closing Closing
        {
            add
            {
                ey = (Form_Closing)System.Delegate.Combine(ey, value);

            }
            remove
            {
                ey = (Form_Closing)System.Delegate.Remove(ey, value);
            }
        }

        public delegate void Form_Closing(object sender, EventArgs e);
        #endregion

        #region KeyUP
        /// <summary>
        /// Raised first, before any specific key event, for every key that reaches
        /// GrdBrowse_KeyDown, including keys that are later ignored.
        /// </summary>
        private GridKeyUp_All ez;

        public event GridKeyUp_All KeyUp_All
        {
            add
            {
                ez = (GridKeyUp_All)System.Delegate.Combine(ez, value);

            }
            remove
            {
                ez = (GridKeyUp_All)System.Delegate.Remove(ez, value);
            }
        }

        public delegate void GridKeyUp_All(object sender, EventArgs e);
        #endregion


        /// <summary>
        /// Hàm khởi tạo
        /// </summary>
        /// <param name="SysObj"></param>
        /// <param name="SqlTable"></param>
        public FrameBrowse(SysObject SysObj, string SqlTable)
            : this(SysObj, SqlTable, "")
        {
        }

        /// <summary>
        /// Hàm khởi tạo
        /// </summary>
        /// <param name="SysObj"></param>
        /// <param name="SqlTable"></param>
        /// <param name="filter"></param>
        public FrameBrowse(SysObject SysObj, string SqlTable, string filter)
        {
            // Gọi hàm lấy thông tin của bảng danh mục theo sqltable trong bảng dmdm
            Listinfo = DataLoader.GetSqlFieldValue(SysObj, "dmdm", "ma_dm", SqlTable);
            // On a missing catalog the constructor stops here. frmBrw and BrowseFields stay unset,
            // and the caller only sees the message box.
            if (Listinfo == null)
            {
                MessageBox.Show("Khong tim thay danh muc");
                return;
            }
            // A blank or whitespace filter becomes the always-true condition 1=1, so later
            // concatenation always has a left operand.
            if (filter.Trim() == "")
                filter = "1=1";
            // The Vietnamese interface, where M_LAN is "V", uses full_field; any other language
            // uses full_field2.
            var browsefields = JalroTra.StartupBase.M_LAN.Equals("V") ? Listinfo["full_field"].ToString() : Listinfo["full_field2"].ToString();
            BrowseFields = browsefields;
            // The order setting is stored with semicolons and passed with commas; for example
            // "ma_vt;ten_vt" becomes "ma_vt,ten_vt".
            frmBrw = new FrmFrame(SysObj, Table_view, SysFunc.GetFieldFromStrBrowse(browsefields), Listinfo["order"].ToString().Replace(";", ","));
            SqlCommand sqlCommand = new SqlCommand();
            // The where 1 = 0 query returns no rows but keeps the column schema, which is all
            // CreateFieldLayout needs to build the grid columns.
            sqlCommand.CommandText = "Select * from " + Table_view + " where 1 = 0";
            InitFrameBrowse(ref frmBrw, browsefields, SysObj.ExcuteReader(sqlCommand).Tables[0]);
            // Links the toolbar back to this wrapper and selects its browse style before the
            // window is shown.
            frmBrw.ToolBar.FrmBrowse = this;
            //Phan style toolbar
            frmBrw.ToolBar.StyleFrmBrowse = 1;
            // Add evenet xu ly khi frame browser duoc hien thi (Loaded)
            frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);
            // Because a blank filter was replaced with 1=1, this branch always runs. For example,
            // a caller filter "loai=1" with a stored filter "status=1" gives "loai=1 AND
            // status=1". This relies on InitFrameBrowse having already set frmBrw.ListInfo.
            if (filter != "")
            {
                if (frmBrw.ListInfo["filter"].ToString().Trim() != "")
                    frmBrw.ListInfo["filter"] = filter + " AND " + frmBrw.ListInfo["filter"].ToString().Trim();
                else
                    frmBrw.ListInfo["filter"] = filter;
            }
            // Gan lai mac dinh bieu thuc filter cho form
            if (string.IsNullOrEmpty(frmBrw.ListInfo["filter"].ToString().Trim()) == false)
                frmBrw.defaultfilter = frmBrw.ListInfo["filter"].ToString();
            // Goi ham load toan bo du lieu tu co so du lieu, dua vao datatable->dataset->DataSource
            frmBrw.dt = frmBrw.FrameLoader.GetFrame(frmBrw.defaultfilter, 1, 1);
            // The grid binds one way to the DataView of the loaded table. Replacing frmBrw.dt
            // later requires updating SourceBinding again.
            frmBrw.SourceBinding.Source = frmBrw.dt.DefaultView;
            frmBrw.SourceBinding.Mode = System.Windows.Data.BindingMode.OneWay;
            frmBrw.GrdBrowse.SetBinding(DataPresenterBase.DataSourceProperty, frmBrw.SourceBinding);
        }

        /// <summary>
        /// Runs once the window is loaded and the grid fields exist. The language switch is queued
        /// at Background priority, so it runs after this handler and the pending layout work.
        /// </summary>
        void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                frmBrw.ChangeLanguage();
            })
            );
            // Columns can be reordered only inside their logical row, and fixing is off by
            // default.
            frmBrw.GrdBrowse.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
            frmBrw.GrdBrowse.FieldSettings.AllowFixing = AllowFieldFixing.No;
            // Fixing is re-enabled on the near side as soon as any field of the first layout shows
            // its fix button. The first layout is the one added in InitFrameBrowse.
            for (int i = 0; i < frmBrw.GrdBrowse.FieldLayouts[0].Fields.Count; i++)
            {
                if (frmBrw.GrdBrowse.FieldLayouts[0].Fields[i].FixedButtonVisibility == Visibility.Visible)
                {
                    frmBrw.GrdBrowse.FieldSettings.AllowFixing = AllowFieldFixing.Near;
                    break;
                }
            }
        }

        /// <summary>
        /// Opens the module named in f3 in modify mode. It passes the active row's value from the
        /// column named by Listinfo["value"], and needs an active DataRecord on oBrowse.
        /// </summary>
        private void FrameBrowse_F3(object sender, System.EventArgs e)
        {
            string khoanhap = ((frmBrw.oBrowse.ActiveRecord as DataRecord).Cells[Listinfo["value"].ToString().Trim()].Value).ToString();
            object[] mangthamso = new object[]{
                JalroTra.StartupBase.SysObj,
                ActionTask.Modifi,
                 khoanhap
                };
            SysFunc.CallModule(JalroTra.StartupBase.SysObj, Listinfo["f3"].ToString(), mangthamso);
        }

        /// <summary>
        /// Opens the module named in f4 in add-new mode with an empty key.
        /// </summary>
        private void FrameBrowse_F4(object sender, System.EventArgs e)
        {
            object[] mangthamso = new object[]{
                JalroTra.StartupBase.SysObj,
                ActionTask.AddNew,
                 ""
                };
            SysFunc.CallModule(JalroTra.StartupBase.SysObj, Listinfo["f4"].ToString(), mangthamso);
        }

        /// <summary>
        /// Hien browse
        /// </summary>
        public void ShowDialog()
        {
            // ShowDialog blocks until the window closes. The focus call is therefore queued first,
            // and the modal dispatcher loop runs it once the window is up.
            BrowseHelper.ShowBrowse(frmBrw);
            frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => frmBrw.GrdBrowse.Focus()));
            frmBrw.ShowDialog();
        }

        /// <summary>
        /// Ham khoi tao thong tin cho Form Browse
        /// </summary>
        /// <param name="oForm"></param>
        /// <param name="strBrowse"></param>
        private void InitFrameBrowse(ref FrmFrame oForm, string strBrowse, DataTable dt)
        {
            // Sets the form's language from the current thread culture, so culture-dependent
            // formatting in the grid follows the user's settings.
            oForm.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            // Columns come from the browse field string, checked against the empty schema table
            // from the constructor.
            FieldLayout fl = SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, oForm.GrdBrowse, strBrowse, dt, true);
            oForm.GrdBrowse.FieldLayouts.Add(fl);

            oForm.Left = 0;
            oForm.Top = 0;

            // Keys are handled in both the preview and the bubbling phase. The preview handler
            // exists only for F2.
            oForm.GrdBrowse.KeyDown += new System.Windows.Input.KeyEventHandler(GrdBrowse_KeyDown);
            oForm.GrdBrowse.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(GrdBrowse_PreviewKeyDown);

            /* Add event Form_Closing */
            oForm.Closing += new System.ComponentModel.CancelEventHandler(oForm_Closing);
            // Must run before the constructor reads frmBrw.ListInfo["filter"]; the form and this
            // wrapper then share one DataRow.
            oForm.ListInfo = Listinfo;
        }

        /// <summary>
        /// Event xử lý PreviewKeyDown
        /// </summary>
        private void GrdBrowse_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The preview and bubbling key events share one args object, so marking F2 handled
            // here stops the grid's own F2 handling and the normal KeyDown call. GrdBrowse_KeyDown
            // is therefore called directly, exactly once.
            if (e.Key == System.Windows.Input.Key.F2)
            {
                e.Handled = true;
                GrdBrowse_KeyDown(sender, e);
            }
        }
        /// <summary>
        /// Event Interface nếu click F2, F4
        /// </summary>
        private void GrdBrowse_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // KeyUp_All fires for every key before any filtering below.
            this.HaveKeydown = true;
            if (ez != null)
            {
                EventArgs e1 = new EventArgs();
                ez(this, e1);
            }

            // The modifier tests use exact equality. Shift+F5 is swallowed here, but Ctrl+Shift+F5
            // is not equal to any single modifier and goes on to the switch.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control
                || System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift
                || System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Alt)
            {
                if (e.Key == System.Windows.Input.Key.F2
                    || e.Key == System.Windows.Input.Key.F3
                    || e.Key == System.Windows.Input.Key.F5
                    || e.Key == System.Windows.Input.Key.F6
                    || e.Key == System.Windows.Input.Key.F7
                    || e.Key == System.Windows.Input.Key.F8)
                {
                    return;
                }
            }
            // Ctrl+P is a shortcut for the F7 event and keeps the same non-empty grid rule. It
            // then falls into the switch, which has no case for P.
            if (e.Key == System.Windows.Input.Key.P && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                if (er != null && frmBrw.GrdBrowse.Records.Count > 0)
                {
                    EventArgs env = new EventArgs();
                    er(this, env);
                }
            }

            // Ctrl+N is a shortcut for the F4 event. Ctrl+N with no F4 subscriber does nothing.
            if (e.Key == System.Windows.Input.Key.N && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                if (en != null)
                {
                    EventArgs env = new EventArgs();
                    en(this, env);
                }
            }

            // Ctrl+F4 is dealt with only here; the else keeps it from also raising F4. Shift+F4
            // and Alt+F4 are not caught by the modifier filter above, so they reach the F4 case.
            if (e.Key == System.Windows.Input.Key.F4 && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                if (eo != null)
                {
                    EventArgs env = new EventArgs();
                    eo(this, env);
                }
            }
            else
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.F1:
                        if (ek != null)
                        {
                            EventArgs e1 = new EventArgs();
                            ek(this, e1);
                        }
                        break;
                    case System.Windows.Input.Key.F2:
                        if (el != null)
                        {
                            // F2, F3, F6 and F8 return without raising anything when no row is
                            // active or the active row is not a data row.
                            if (frmBrw.GrdBrowse.ActiveRecord == null
                                || frmBrw.GrdBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                                return;
                            EventArgs env = new EventArgs();
                            el(this, env);
                        }
                        break;
                    case System.Windows.Input.Key.F3:
                        if (em != null)
                        {
                            if (frmBrw.GrdBrowse.ActiveRecord == null
                                || frmBrw.GrdBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                                return;
                            // Checks that the key of the selected row still exists in the table
                            // before raising F3.
                            if (CheckExistsdm(((frmBrw.GrdBrowse.ActiveRecord as DataRecord).DataItem as DataRowView).Row) > 0)
                            {
                                var iindex = frmBrw.GrdBrowse.ActiveRecord.Index;
                                EventArgs env = new EventArgs();
                                em(this, env);
                            }
                            else
                            {
                                // When the row is gone, the user is told and the grid is reloaded,
                                // so stale rows disappear.
                                JalroTra.ExMessageBox.Show(-490, JalroTra.StartupBase.SysObj, "Mã không tồn tại!", "Doi ma danh muc", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                frmBrw.ReloadData();
                            }
                        }
                        break;
                    case System.Windows.Input.Key.F4:
                        if (en != null)
                        {
                            EventArgs e1 = new EventArgs();
                            en(this, e1);
                        }
                        break;
                    case System.Windows.Input.Key.F5:
                        if (ep != null)
                        {
                            EventArgs e1 = new EventArgs();
                            ep(this, e1);
                        }
                        break;
                    case System.Windows.Input.Key.F6:
                        if (eq != null)
                        {
                            if (frmBrw.GrdBrowse.ActiveRecord == null
                                || frmBrw.GrdBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                                return;
                            var iindex5 = frmBrw.GrdBrowse.ActiveRecord.Index;
                            EventArgs e1 = new EventArgs();
                            eq(this, e1);
                        }
                        break;
                    case System.Windows.Input.Key.F7:
                        if (er != null && frmBrw.GrdBrowse.Records.Count > 0)
                        {
                            EventArgs e1 = new EventArgs();
                            er(this, e1);
                        }
                        break;
                    case System.Windows.Input.Key.F8:
                        if (es != null)
                        {
                            if (frmBrw.GrdBrowse.ActiveRecord == null
                                || frmBrw.GrdBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                                return;
                            if (CheckExistsdm(((frmBrw.GrdBrowse.ActiveRecord as DataRecord).DataItem as DataRowView).Row) > 0)
                            {
                                // Snapshots the active row's values into a detached row with the
                                // same schema before the F8 handler runs. The handler may change
                                // or reload the data, and the snapshot keeps the values needed to
                                // find the row again afterwards.
                                DataTable nowt = frmBrw.dt.Clone();
                                DataRow nowR = nowt.NewRow();
                                // The copy is made only when the grid has more than one record.
                                // Each branch copies the record at the active index; with one
                                // record, nowR keeps its default values.
                                if (frmBrw.GrdBrowse.Records.Count > 1)
                                {
                                    if (frmBrw.GrdBrowse.ActiveRecord.Index == 0)              // Ban ghi dang duoc chon la ban ghi dau tien
                                        nowR.ItemArray = (((frmBrw.oBrowse.Records[frmBrw.GrdBrowse.ActiveRecord.Index]) as DataRecord).DataItem as DataRowView).Row.ItemArray;
                                    else if (frmBrw.GrdBrowse.ActiveRecord.Index < frmBrw.GrdBrowse.Records.Count - 1)
                                        nowR.ItemArray = (((frmBrw.oBrowse.Records[frmBrw.GrdBrowse.ActiveRecord.Index]) as DataRecord).DataItem as DataRowView).Row.ItemArray;
                                    else
                                        nowR.ItemArray = (((frmBrw.oBrowse.Records[frmBrw.GrdBrowse.ActiveRecord.Index]) as DataRecord).DataItem as DataRowView).Row.ItemArray;
                                }
                                EventArgs env = new EventArgs();
                                es(this, env);
                                // The search is queued at Background priority, so it runs after
                                // any refresh the F8 handler started has been processed.
                                frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                {
                                    string s = frmBrw.ListInfo["key"].ToString();
                                    var cols = s.Split(';');
                                    // Finds the first record whose key columns all equal the
                                    // snapshot. Date values are compared as yyyyMMdd text and
                                    // other values as their string form. For a key "ma_vt;ma_kho"
                                    // and a snapshot of A1 and K2, j reaches 2 only on a record
                                    // holding both, and that record becomes active.
                                    for (int i = 0; i < frmBrw.GrdBrowse.Records.Count; i++)
                                    {
                                        int j = 0;
                                        var record = frmBrw.GrdBrowse.Records[i] as DataRecord;
                                        foreach (var col in cols)
                                        {
                                            string tem = nowR[col.Trim()].GetType().Name.Equals("DateTime") ? string.Format("{0:yyyyMMdd}", nowR[col.Trim()]) : nowR[col.Trim()].ToString();
                                            string tem1 = record.Cells[col.Trim()].Value is DateTime ? string.Format("{0:yyyyMMdd}", record.Cells[col.Trim()].Value) : record.Cells[col.Trim()].Value.ToString();
                                            if (tem1.Equals(tem) == false)
                                                break;
                                            j++;
                                        }
                                        if (j == cols.Length)
                                        {
                                            frmBrw.GrdBrowse.ActiveRecord = frmBrw.GrdBrowse.Records[i];
                                            break;
                                        }
                                    }
                                }));
                            }
                            else
                            {
                                // Same handling as for F3: a message, then a reload to drop the
                                // missing row.
                                JalroTra.ExMessageBox.Show(-495, JalroTra.StartupBase.SysObj, "Mã không tồn tại!", "Doi ma danh muc", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                frmBrw.ReloadData();
                            }
                        }
                        break;
                    case System.Windows.Input.Key.F9:
                        if (et != null)
                        {
                            EventArgs e1 = new EventArgs();
                            et(this, e1);
                        }
                        break;
                    case System.Windows.Input.Key.F10:
                        if (eu != null)
                        {
                            EventArgs e1 = new EventArgs();
                            eu(this, e1);
                        }
                        break;
                    case System.Windows.Input.Key.F11:
                        if (ev != null)
                        {
                            EventArgs e1 = new EventArgs();
                            ev(this, e1);
                        }
                        break;
                    case System.Windows.Input.Key.F12:
                        if (ew != null)
                        {
                            EventArgs e1 = new EventArgs();
                            ew(this, e1);
                        }
                        break;
                    case System.Windows.Input.Key.Return:
                        if (ex != null)
                        {
                            EventArgs e1 = new EventArgs();
                            ex(this, e1);
                        }
                        break;
                    // Copies the grid to the clipboard only when both a Ctrl key and a Shift key
                    // are held; a plain C or Ctrl+C does nothing here.
                    case System.Windows.Input.Key.C:
                        if ((System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                            && (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift)
                             || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift)))
                        {
                            Clipboard.SetDataObject(SysFunc.GenerateStringBrowse(frmBrw.GrdBrowse, BrowseFields));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns how many rows in Table_view have the same key values as NewRow; 0 means the row
        /// no longer exists, and a null row returns 0 without a query. Key columns come from
        /// Listinfo["key"], split on semicolons and trimmed.
        /// </summary>
        public int CheckExistsdm(DataRow NewRow)
        {
            if (NewRow == null) return 0;
            string s = Listinfo["key"].ToString();
            var cols = s.Split(';');
            string where = "";
            SqlCommand resetCommand = new SqlCommand();
            int paramIndex = 0;
            foreach (string col in cols)
            {
                // Date values are sent as yyyyMMdd strings, and every other value as its ToString
                // text. Each value becomes its own parameter, not literal SQL text.
                string tem = NewRow[col.Trim()].GetType().Name.Equals("DateTime") ? string.Format("{0:yyyyMMdd}", NewRow[col.Trim()]) : NewRow[col.Trim()].ToString();
                string paramName = "@p" + paramIndex++;
                where += (where == "" ? "" : " and ") + col.Trim() + "=" + paramName;
                resetCommand.Parameters.AddWithValue(paramName, tem);
            }
            resetCommand.CommandText = "Select COUNT(1) from " + this.Table_view + " where " + where;
            // The scalar result is converted through its string form into an int count.
            return Convert.ToInt32(JalroTra.StartupBase.SysObj.ExcuteScalar(resetCommand).ToString());

        }
        /// <summary>
        /// Hàm xử lý sự kiện Form_Closing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void oForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // Forwards the window's Closing event to Closing subscribers, if there are any.
            if (ey != null)
            {
                EventArgs e1 = new EventArgs();
                ey(this, e1);
            }
        }
    }
}
