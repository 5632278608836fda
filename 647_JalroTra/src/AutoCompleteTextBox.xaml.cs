/*
 * Implements a WPF lookup text box. The user types a code, and a popup XamDataGrid (schGrid) shows
 * matching rows from a catalogue that is described by the row Listinfo, loaded through
 * StartupBase.SysObj.GetDmdmInfo(ListID). Rows come in windows of nRow rows from a
 * FrameBrowseProvider (FrameLoader). The scroll bar Scr tracks each row's row_number, so key,
 * wheel and scroll handlers swap rows in and out of TableSource instead of loading the whole list.
 * A chosen row becomes rowResult and its value column is written to Text. CheckLostFocus decides
 * whether focus may leave, and the View/Add/Copy/Edit buttons check permissions and then open
 * other modules by reflection. Loaded and ReLoadControl run the configuration steps in a fixed
 * order and subscribe handlers; Unloaded removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;

using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

using System.ComponentModel;
using System.Globalization;
using System.Threading;

using System.Reflection;
using System.Data;
using System.Windows.Media.Animation;

using LordeVik;
using SmDefine;
using SysLib;

using JalroTra.ControlLib;

namespace JalroTra
{
    public partial class AutoCompleteTextBox : UserControl
    {

        // Fields to be showing in grid searching block
        public string[] ListNameFieldShow;
        /// <summary>
        /// Filled by EditFieldsShow by splitting FieldsShow on ';'. Each entry is a column name,
        /// optionally followed by ':'-separated options that createColumnShow parses into grid
        /// fields.
        /// </summary>
        public string[] ListFieldsShow; // Save fieldname in Text
        /// <summary>
        /// Set by createColumnShow to the bare column name of each shown entry.
        /// EditFrameBrowseProvider and CheckLostFocus skip their database work while it is null, so
        /// the columns must be built before the first load.
        /// </summary>
        private string[] fieldsName; // Save real value of field name
        // Fields to be searching
        private string[] ListFieldsSearch;

        /// <summary>
        /// Built lazily with all columns ("*") and reused for the single-row checks in
        /// CheckExistData, SearchInit, CheckLostFocus and GetDmFixCount. ReLoadControl sets it to
        /// null so the next check rebuilds it with the current table and sort order.
        /// </summary>
        FrameBrowseProvider FrameLoaderTemp;
        /// <summary>
        /// Built by EditFrameBrowseProvider with only the shown columns; it supplies every row
        /// window shown in schGrid. Scrolling, paging and search code call it without a null check,
        /// so it must exist before the popup is used.
        /// </summary>
        FrameBrowseProvider FrameLoader;
        /// <summary>
        /// The row_number at which the current window starts. It is 1 after construction, 0 after a
        /// fresh search, and is recomputed when paging upward; BtnSua_Click turns 0 back into 1
        /// before reloading.
        /// </summary>
        double nTop;
        /// <summary>
        /// Re-entrancy guard. It is true while code reloads the window or assigns Scr.Value itself,
        /// so Scr_ValueChanged, schGrid_SelectedItemsChanged and the scroll timer ignore the events
        /// those changes raise. Handlers that queue layout work clear it later, inside the queued
        /// callback.
        /// </summary>
        bool isGridProcessKey = false;
        /// <summary>
        /// Name of the view the lookup reads, taken from the table_view column of Listinfo.
        /// CheckLostFocus reloads the control while it is null.
        /// </summary>
        string SQLTableName;
        /// <summary>
        /// Cached matched row. RowResult returns it, or runs SearchInit to fill it when it is null.
        /// Assigning TableSource resets it, and the search and selection methods overwrite it.
        /// </summary>
        DataRow rowResult = null;

        /// <summary>
        /// BtnSua_Click copies this into IsDataChanged after an edit, so a true value marks the
        /// field as changed even when the text stays the same.
        /// </summary>
        private bool _iseditchanged = true;

        /// <summary>
        /// Window found by Window.GetWindow the first time ParentControl is read with a non-null
        /// result.
        /// </summary>
        private System.Windows.Window _parentctrl = null;

        /// <summary>
        /// Popup state saved when the window is deactivated and restored when it is activated
        /// again.
        /// </summary>
        bool showBeforeDeActive = false;

        /// <summary>
        /// The three timers are created in the constructor. timer (500 ms) sizes the grid once and
        /// pulls focus back into it; stimer (200 ms) debounces typed searches and has its handler
        /// swapped between inputSearch_Tick and backSearch_Tick; scrolltimer (50 ms) delays the
        /// window reload after a large scroll-bar jump.
        /// </summary>
        DispatcherTimer timer;
        DispatcherTimer stimer;
        DispatcherTimer scrolltimer;
        /// <summary>
        /// Background captured at construction. It is restored after CheckLostFocus has painted the
        /// box red.
        /// </summary>
        Brush txtBrush;
        /// <summary>
        /// Host XamDataGrid that IsContainXamDataGrid records when this control sits inside a grid
        /// cell. Unloaded checks its tab state instead of this control's.
        /// </summary>
        XamDataGrid _gridParent;

        #region Events Delegate

        /// <summary>
        /// Signatures of the public events declared further down. Value_Changed carries no
        /// arguments, so listeners read Text or RowResult themselves.
        /// </summary>
        public delegate void Text_Changed(object sender, TextChangedEventArgs e);
        public delegate void Lost_Focus(object sender, KeyboardFocusChangedEventArgs e);
        public delegate void Got_Focus(object sender, KeyboardFocusChangedEventArgs e);
        public delegate void Value_Changed();
        public delegate void Button_Click(object sender, RoutedEventArgs e);
        public delegate void GridSearchMouseDoubleClick(object sender, MouseButtonEventArgs e);

        #endregion

        /// <summary>
        /// Backing value that BtnSua_Click assigns to IsDataChanged after the edit module returns.
        /// </summary>
        public bool IsEditChanged
        {
            get { return _iseditchanged; }
            set { _iseditchanged = value; }
        }

        #region FieldsShow

        /// <summary>
        /// Semicolon-separated column list for the grid. When ListID and Listinfo are available,
        /// EditFieldsShow overwrites it with the catalogue's field or field2 column.
        /// </summary>
        public static readonly DependencyProperty FieldsShowProperty =
            DependencyProperty.Register("FieldsShow", typeof(string), typeof(AutoCompleteTextBox),
        new UIPropertyMetadata(""));
        public string FieldsShow
        {
            get { return (string)GetValue(FieldsShowProperty); }
            set { SetValue(FieldsShowProperty, value); }
        } 

        #endregion

        #region EditFieldsShow

        /// <summary>
        /// Chooses the column list by language: the catalogue's field column when StartupBase.M_LAN
        /// is "V", field2 otherwise. It then splits the list and rebuilds the grid columns, which
        /// also fills fieldsName and ListNameFieldShow for the data loader.
        /// </summary>
        private void EditFieldsShow()
        {
            if (!ListID.Trim().Equals("") && Listinfo != null)
            {
                #region [Edit Lang]
                if (StartupBase.M_LAN.Equals("V"))
                {
                    FieldsShow = Listinfo["field"].ToString();
                }
                else
                {
                    FieldsShow = Listinfo["field2"].ToString();
                }
                #endregion
            }
            if (!FieldsShow.Trim().Equals(""))
            {
                // Split on ';' returns at least one element, so after the non-empty check the
                // Count test passes; an entry such as "ma_kh;" gives a trailing empty name.
                ListFieldsShow = GetValue(FieldsShowProperty).ToString().Split(';');
                if (ListFieldsShow.Count() > 0)
                {
                    createColumnShow();
                }
            }
        }

        #endregion

        #region SelectAllOnFocus

        /// <summary>
        /// Read only by SetAllFocus. When true, the whole text is selected once keyboard focus has
        /// arrived.
        /// </summary>
        public bool SelectAllOnFocus { get; set; }

        #endregion
        #region M_QL_LOT_CK

        /// <summary>
        /// "NONE" marks the option as not yet read. The first read of M_QL_LOT_CK caches
        /// Sys.Option["M_QL_LOT_CK"], and later reads return the cached string.
        /// </summary>
        string _ql_lo_ck = "NONE";
        string M_QL_LOT_CK
        {
            get
            {
                if (_ql_lo_ck != "NONE")
                {
                    return _ql_lo_ck;
                }
                else
                {
                    _ql_lo_ck = Sys.Option["M_QL_LOT_CK"].ToString();
                    return _ql_lo_ck;
                }
            }
        }

        #endregion

        #region FieldsSearch
        
        /// <summary>
        /// Semicolon-separated list of columns the typed text is matched against. EditFieldsSearch
        /// fills it only while it is empty, so a value set in markup is kept.
        /// </summary>
        public static readonly DependencyProperty FieldsSearchProperty =
                    DependencyProperty.Register("FieldsSearch", typeof(string), typeof(AutoCompleteTextBox),
                new UIPropertyMetadata(""));
        public string FieldsSearch
        {
            get { return (string)GetValue(FieldsSearchProperty); }
            set { SetValue(FieldsSearchProperty, value); }
        } 

        #endregion

        #region EditFieldsSearch

        /// <summary>
        /// Fills FieldsSearch and ListFieldsSearch from the catalogue. When the option
        /// M_LOOKUP_TYPE is "2" and the catalogue's table has a column named search, that single
        /// column is used; otherwise the choice depends on ShowStyle. With an empty ListID or no
        /// Listinfo nothing is set, ListFieldsSearch stays null, and SearchDataMain then does
        /// nothing.
        /// </summary>
        private void EditFieldsSearch()
        {
            if (!ListID.Trim().Equals("") && Listinfo != null)
            {
                #region [Edit Field Search Database_Table]

                if (Sys.Option.M_LOOKUP_TYPE.Equals("2"))
                {
                    if (!string.IsNullOrEmpty(Listinfo["table_name"].ToString().Trim()))
                    {
                        // Counts, through information_schema, the columns named search in the
                        // table given by table_name. The table name is passed as a parameter
                        // rather than pasted into the text.
                        string strCheck = "select count(1) from information_schema.columns "
                            + "where table_name like @table_name and column_name like 'search'";
                        System.Data.SqlClient.SqlCommand oCheck = new System.Data.SqlClient.SqlCommand(strCheck);
                        oCheck.Parameters.Add("@table_name", SqlDbType.NVarChar).Value = Listinfo["table_name"].ToString().Trim();
                        int intCount = Convert.ToInt16(Sql.ExcuteScalar(oCheck));
                        if (intCount > 0)
                        {
                            FieldsSearch = "search";
                        }
                    }
                }

                #endregion

                #region [Edit Lang]

                if (string.IsNullOrEmpty(FieldsSearch))
                {
                    // Styles 0 and 2 search the catalogue's field_search list. Style 1 searches
                    // only the value column (FieldValue). Any other style leaves FieldsSearch
                    // empty, so ListFieldsSearch is not set.
                    switch (ShowStyle)
                    {
                        case 0:
                        case 2:
                            FieldsSearch = Listinfo["field_search"].ToString();
                            break;
                        case 1:
                            FieldsSearch = FieldValue;
                            break;
                    }
                }
                #endregion

                if (!FieldsSearch.Trim().Equals(""))
                {
                    // Reads back through the dependency property, which holds the value just
                    // written above. For example "ma_kh;ten_kh" gives two search columns.
                    ListFieldsSearch = GetValue(FieldsSearchProperty).ToString().Split(';');
                    SetTextSearchField();
                }
            }
        }

        #endregion

        #region HelpString

        /// <summary>
        /// Text used as the tooltip when no row is matched. SetTextSearchField sets it to the
        /// search-field labels in parentheses.
        /// </summary>
        public static readonly DependencyProperty HelpStringProperty =
                    DependencyProperty.Register("HelpString", typeof(string), typeof(AutoCompleteTextBox),
                new UIPropertyMetadata(""));
        public string HelpString
        {
            get { return (string)GetValue(HelpStringProperty); }
            set { SetValue(HelpStringProperty, value); }
        }

        #endregion

        #region SetTextSearchField
        /// <summary>
        /// Builds the "search by" label from the catalogue's field_search list, not from
        /// ListFieldsSearch. Each name is replaced by the label of the grid field with the same
        /// name, or kept as it is when no field matches; names are joined with ", ". For example
        /// "ma_kh;xyz", where ma_kh has label "Code", gives "Code, xyz" and HelpString "(Code,
        /// xyz)".
        /// </summary>
        private void SetTextSearchField()
        {
            // Needs the grid field layout, which is why both Loaded and ReLoadControl call
            // EditFieldsShow before EditFieldsSearch.
            if (schGrid.FieldLayouts.Count > 0
                && ListFieldsSearch != null && ListFieldsSearch.Length > 0)
            {
                lblSearchField.Text = "";
                string[] longSearch = Listinfo["field_search"].ToString().Split(';');
                for (int i = 0; i < longSearch.Length; i++)
                {
                    string sName = longSearch[i].Trim();
                    bool find = false;
                    for (int j = 0; j < schGrid.FieldLayouts[0].Fields.Count; j++)
                    {
                        Field field = schGrid.FieldLayouts[0].Fields[j];
                        if (field.Name.Equals(sName))
                        {
                            find = true;
                            lblSearchField.Text += field.Label;
                            break;
                        }
                    }
                    if (!find)
                    {
                        lblSearchField.Text += sName;
                    }
                    if (i < longSearch.Length - 1)
                    {
                        lblSearchField.Text += ", ";
                    }
                }
                HelpString = "(" + lblSearchField.Text + ")";
            }
        } 
        #endregion

        #region TableSource

        /// <summary>
        /// Replacing the table clears rowResult so that a match from the old table is not returned.
        /// Clear and Merge on the same table bypass this setter and leave rowResult alone.
        /// </summary>
        internal DataTable TableSource
        {
            get
            {
                return (DataTable)GetValue(TableSourceProperty);
            }
            set
            {
                SetValue(TableSourceProperty, value);
                rowResult = null;
            }
        }

        public static readonly DependencyProperty TableSourceProperty =
    DependencyProperty.Register("TableSource", typeof(DataTable), typeof(AutoCompleteTextBox),
        new UIPropertyMetadata(null));
        #endregion

        #region SysObj

        /// <summary>
        /// The getter returns StartupBase.SysObj and never reads SysObjProperty; the setter
        /// discards its value.
        /// </summary>
        public SysObject SysObj
        {
            get
            {
                return StartupBase.SysObj;
            }
            set
            {
            }
        }

        public static readonly DependencyProperty SysObjProperty =
                            DependencyProperty.Register("SysObj", typeof(SysObject), typeof(AutoCompleteTextBox),
                    new UIPropertyMetadata(null));
        #endregion

        #region nRow

        /// <summary>
        /// Values of zero or less are ignored, so once nRow is positive it cannot return to 0
        /// through this setter. EditnRow therefore only loads the catalogue value while the
        /// property still holds its default of 0.
        /// </summary>
        public int nRow
        {
            get { return (int)GetValue(nRowProperty); }
            set
            {
                if (value > 0)
                {
                    SetValue(nRowProperty, value);
                }
            }
        }

        #region EditnRow

        /// <summary>
        /// Copies the catalogue's nrow column when nRow is still 0. If the text is not a number,
        /// TryParse yields 0, the setter ignores it, and nRow stays 0.
        /// </summary>
        private void EditnRow()
        {
            if (ListID.Trim().Equals(""))
            {
                return;
            }
            if (Listinfo != null && nRow == 0)
            {
                #region [Edit Param Row No]
                int _nrow = 0;
                int.TryParse(Listinfo["nrow"].ToString(), out _nrow);
                nRow = _nrow;
                #endregion
            }
        }

        #endregion

        public static readonly DependencyProperty nRowProperty =
                            DependencyProperty.Register("nRow", typeof(int), typeof(AutoCompleteTextBox),
                    new UIPropertyMetadata(0));
        #endregion

        #region ListID

        /// <summary>
        /// Catalogue identifier. Listinfo, the filters and the frame loader all derive from it, and
        /// changing it also updates the lot-recalculation button.
        /// </summary>
        public string ListID
        {
            get { return (string)GetValue(ListIDProperty); }
            set { SetValue(ListIDProperty, value); }
        }
        public static readonly DependencyProperty ListIDProperty =
        DependencyProperty.Register("ListID", typeof(string), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata("", OnListIdChanged));
        /// <summary>
        /// Shows btnSearchCalLot only when the option M_QL_LOT_CK is "1" and the new ListID,
        /// trimmed, is "dmlotxuat"; otherwise it is collapsed. It returns early in the designer and
        /// when the named button does not exist yet.
        /// </summary>
        private static void OnListIdChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;
            if (txt == null)
                return;

            if (DesignerProperties.GetIsInDesignMode(txt))
            {
                return;
            }

            if (txt.btnSearchCalLot == null)
                return;

            if (txt.M_QL_LOT_CK != "1")
                return;

            string newValue = "";
            if (e.NewValue != null)
            {
                newValue = e.NewValue.ToString().Trim();
            }

            if (newValue == "dmlotxuat")
            {

                txt.btnSearchCalLot.Visibility = Visibility.Visible;
            }
            else
            {
                txt.btnSearchCalLot.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region EditFrameBrowseProvider
        /// <summary>
        /// Creates FrameLoader from table_view, the bracketed shown columns and the catalogue
        /// order, with ';' turned into ','. It refreshes FilterDvcs, loads the first window with
        /// the combined filter (or "1=1" when that is blank), and sets Scr.Maximum from the
        /// provider's row count. It requires SysObj, a ListID and the columns built by
        /// createColumnShow; exceptions are logged and leave the previous table in place.
        /// </summary>
        public void EditFrameBrowseProvider()
        {
            try
            {
                if (StartupBase.SysObj != null && !ListID.Trim().Equals("") && fieldsName != null)
                {
                    SQLTableName = Listinfo["table_view"].ToString().Trim();
                    string order = Listinfo["order"].ToString();
                    order = order.Replace(';', ',');
                    // ListNameFieldShow holds bracketed names, so ["[ma_kh]","[ten_kh]"] becomes
                    // "[ma_kh],[ten_kh]".
                    string strNameFieldShow = string.Join(",", ListNameFieldShow);
                    FrameLoader = new FrameBrowseProvider(StartupBase.SysObj, SQLTableName, strNameFieldShow, order);

                    AddFilterDvcs();
                    string sFilter = GetFilter();

                    DataTable frame = FrameLoader.GetFrame(
                        string.IsNullOrEmpty(sFilter.Trim()) ? "1=1" : sFilter, 1, nRow);

                    // Detaches the returned table from any DataSet that holds it before the table
                    // becomes TableSource and the grid's data source.
                    if (frame.DataSet != null)
                    {
                        DataSet ds = frame.DataSet;
                        ds.Tables.Remove(frame);
                    }

                    // Going through the setter also clears rowResult, so the next RowResult read
                    // runs a fresh exact search.
                    TableSource = frame;
                    schGrid.DataSource = TableSource.DefaultView;
                    Scr.Maximum = FrameLoader.GetRowCount();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        #region RowResult

        /// <summary>
        /// Returns the cached match. When there is none and both ListID and Text are set, it runs
        /// SearchInit, which clears and refills TableSource, so reading this property can change
        /// what the grid shows. Any exception is swallowed and null is returned.
        /// </summary>
        public DataRow RowResult
        {
            get
            {
                if (rowResult != null)
                {
                    return rowResult;
                }
                try
                {
                    if (!string.IsNullOrEmpty(ListID) && !string.IsNullOrEmpty(Text))
                    {
                        SearchInit();
                    }
                }
                catch (Exception)
                {

                }
                return rowResult;
            }
        }

        public static readonly DependencyProperty RowResultProperty =
                    DependencyProperty.Register("RowResult", typeof(DataRow), typeof(AutoCompleteTextBox),
                new UIPropertyMetadata(null));
        #endregion

        #region Listinfo
        /// <summary>
        /// Returns null in the designer or before StartupBase.SysObj exists. Otherwise it fetches
        /// the first row of GetDmdmInfo(ListID) on first use and stores it through the setter,
        /// which runs ListinfoPropertyChanged and updates the action buttons.
        /// </summary>
        public DataRow Listinfo
        {
            get
            {
                if (DesignerProperties.GetIsInDesignMode(this))
                {
                    return null;
                }
                if (StartupBase.SysObj == null)
                {
                    return null;
                }
                DataRow resultInfo = (DataRow)GetValue(ListinfoProperty);
                if (resultInfo == null && !string.IsNullOrEmpty(ListID))
                {
                    DataTable infoTable = StartupBase.SysObj.GetDmdmInfo(ListID);
                    if (infoTable != null)
                    {
                        Listinfo = resultInfo = infoTable.Rows[0];
                    }
                }
                return resultInfo;
            }
            set
            {
                SetValue(ListinfoProperty, value);
            }
        }
        public static readonly DependencyProperty ListinfoProperty =
            DependencyProperty.Register("Listinfo", typeof(DataRow), typeof(AutoCompleteTextBox),
        new UIPropertyMetadata(null, ListinfoPropertyChanged));

        /// <summary>
        /// Disables View, Add, Copy and Edit, then enables each one whose command column (f2, f4,
        /// ctrl_f4, f3) is filled. The command's first ';' part, cut at its last '.', must differ
        /// from the hosting window's prefix. For example, a window whose ToString gives
        /// "Abc.MainForm" yields "ABC", so a command starting "Abc.exe" stays disabled.
        /// </summary>
        private static void ListinfoPropertyChanged(DependencyObject sender,
                                                    DependencyPropertyChangedEventArgs args)
        {
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;
            if (DesignerProperties.GetIsInDesignMode(txt))
            {
                return;
            }
            #region [ Hide buttons for mode OPEN]
            txt.btnSearchXem.IsEnabled = false;
            txt.btnSearchThem.IsEnabled = false;
            txt.btnSearchCopy.IsEnabled = false;
            txt.btnSearchSua.IsEnabled = false;

            if (args.NewValue != null)
            {
                string _parentMa = "";
                // The prefix is the text of ParentControl.ToString() up to its first '.'. With no
                // window the prefix stays empty and any filled command enables its button.
                if (txt.ParentControl != null)
                    _parentMa = txt.ParentControl.ToString().Substring(0, txt.ParentControl.ToString().IndexOf('.'));

                DataRow info = args.NewValue as DataRow;
                if (info == null)
                    return;

                if (info["f2"] != DBNull.Value && !string.IsNullOrEmpty(info["f2"].ToString().Trim()))
                {
                    string sF2 = info["f2"].ToString().Trim().Split(';')[0].ToUpper();
                    int indexOf = sF2.LastIndexOf('.');
                    sF2 = sF2.Substring(0, indexOf);
                    if (sF2 != _parentMa.ToUpper())
                    {
                        txt.btnSearchXem.IsEnabled = true;
                    }
                }
                if (info["f4"] != DBNull.Value && !string.IsNullOrEmpty(info["f4"].ToString().Trim()))
                {
                    string sF4 = info["f4"].ToString().Trim().Split(';')[0].ToUpper();
                    int indexOf = sF4.LastIndexOf('.');
                    sF4 = sF4.Substring(0, indexOf);
                    if (sF4 != _parentMa.ToUpper())
                    {
                        txt.btnSearchThem.IsEnabled = true;
                    }
                }
                if (info["ctrl_f4"] != DBNull.Value && !string.IsNullOrEmpty(info["ctrl_f4"].ToString().Trim()))
                {
                    string sCtrlF4 = info["ctrl_f4"].ToString().Trim().Split(';')[0].ToUpper();
                    int indexOf = sCtrlF4.LastIndexOf('.');
                    sCtrlF4 = sCtrlF4.Substring(0, indexOf);
                    if (sCtrlF4 != _parentMa.ToUpper())
                    {
                        txt.btnSearchCopy.IsEnabled = true;
                    }
                }
                if (info["f3"] != DBNull.Value && !string.IsNullOrEmpty(info["f3"].ToString().Trim()))
                {
                    string sF3 = info["f3"].ToString().Trim().Split(';')[0].ToUpper();
                    int indexOf = sF3.LastIndexOf('.');
                    sF3 = sF3.Substring(0, indexOf);
                    if (sF3 != _parentMa.ToUpper())
                    {
                        txt.btnSearchSua.IsEnabled = true;
                    }
                }

            } 
            #endregion
        }
        #endregion

        #region IsReadOnly

        /// <summary>
        /// Both the setter and the change callback call EditIsReadOnly, so setting a new value
        /// through the property runs it twice; a binding runs only the callback.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set
            {
                SetValue(IsReadOnlyProperty, value);
                EditIsReadOnly();
            }
        }
        public static readonly DependencyProperty IsReadOnlyProperty =
                     DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(AutoCompleteTextBox),
                 new UIPropertyMetadata(false, EditIsReadOnlyPropertyChanged));
        private static void EditIsReadOnlyPropertyChanged(DependencyObject sender,
                                               DependencyPropertyChangedEventArgs args)
        {
            ((AutoCompleteTextBox)sender).EditIsReadOnly();
        }
        /// <summary>
        /// Copies the flag to the inner text box. Becoming read-only also closes the popup, but
        /// becoming editable does not reopen it.
        /// </summary>
        private void EditIsReadOnly()
        {
            TextInOutput.IsReadOnly = (bool)GetValue(IsReadOnlyProperty);
            if ((bool)GetValue(IsReadOnlyProperty))
            {
                EditLookupMode(false);
            }
        }
        #endregion

        #region CharacterCasing

        public CharacterCasing CharacterCasing
        {
            get { return (CharacterCasing)GetValue(CharacterCasingProperty); }
            set
            {
                SetValue(CharacterCasingProperty, value);
            }
        }

        public static readonly DependencyProperty CharacterCasingProperty =
                    DependencyProperty.Register("CharacterCasing", typeof(CharacterCasing), typeof(AutoCompleteTextBox),
                new UIPropertyMetadata(CharacterCasing.Normal));
        #endregion

        #region IsFocus

        /// <summary>
        /// The getter reports whether the inner text box really has focus, not the stored property
        /// value; only the setter and EditIsFocus use IsFocusProperty.
        /// </summary>
        public bool IsFocus
        {
            get
            {
                return TextInOutput.IsFocused;
            }
            set
            {
                SetValue(IsFocusProperty, value);
                EditIsFocus();
            }
        }
        public static readonly DependencyProperty IsFocusProperty =
                    DependencyProperty.Register("IsFocus", typeof(bool), typeof(AutoCompleteTextBox),
                new UIPropertyMetadata(false));
        /// <summary>
        /// Focus is queued at Background priority because the text box may not be focusable yet.
        /// For a read-only box with a live catalogue row, a second step at ApplicationIdle runs
        /// after the first and moves focus on to the next element, so read-only lookups are tabbed
        /// past.
        /// </summary>
        private void EditIsFocus()
        {
            if ((bool)GetValue(IsFocusProperty))
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                (Action)(() =>
                {
                    Keyboard.Focus(TextInOutput);
                }));

                if (Listinfo != null && Listinfo.RowState != DataRowState.Detached && IsReadOnly)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                    (Action)(() =>
                    {
                        TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                        UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;

                        if (elementWithFocus != null)
                            elementWithFocus.MoveFocus(request);
                    }));
                }
                SetAllFocus();
            }
        }
        /// <summary>
        /// Skipped when there is no ListID or when ListID contains "dmqs". The selection is queued
        /// so that it is applied after the queued focus has moved into the text box.
        /// </summary>
        private void SetAllFocus()
        {
            if (string.IsNullOrEmpty(ListID) || ListID.ToLower().Contains("dmqs"))
            {
                return;
            }
            if (SelectAllOnFocus)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                (Action)(() =>
                {
                    if (TextInOutput.Text.Length > 0)
                    {
                        TextInOutput.SelectionStart = 0;
                        TextInOutput.SelectionLength = TextInOutput.Text.Length;
                    }
                }));
            }
        }
        #endregion

        #region ShowStyle

        /// <summary>
        /// Selects the search behaviour. Styles 0 and 2 keep the popup handlers tied to LookupMode.
        /// Style 1 sets LookupMode to false, which closes the popup, and detaches the handlers, so
        /// typing in style 1 autocompletes by prefix instead.
        /// </summary>
        public int ShowStyle
        {
            get { return (int)GetValue(ShowStyleProperty); }
            set
            {
                SetValue(ShowStyleProperty, value);
                EditShowStyle();
            }
        }
        public static readonly DependencyProperty ShowStyleProperty =
                            DependencyProperty.Register("ShowStyle", typeof(int), typeof(AutoCompleteTextBox),
                    new UIPropertyMetadata(2));
        private void EditShowStyle()
        {
            switch ((int)GetValue(ShowStyleProperty))
            {
                case 0:
                case 2:
                    CreateEvent(LookupMode);
                    break;
                case 1:
                    LookupMode = false;
                    CreateEvent(false);
                    break;
            }
        }
        #endregion

        #region LookupMode

        /// <summary>
        /// The setter passes the value straight to EditLookupMode, so setting LookupMode to true
        /// also opens the popup immediately.
        /// </summary>
        public bool LookupMode
        {
            get { return (bool)GetValue(LookupModeProperty); }
            set
            {
                SetValue(LookupModeProperty, value);
                EditLookupMode((bool)GetValue(LookupModeProperty));
            }
        }
        public static readonly DependencyProperty LookupModeProperty =
                    DependencyProperty.Register("LookupMode", typeof(bool), typeof(AutoCompleteTextBox),
                new UIPropertyMetadata(true));
        private void EditLookupMode(bool ShowGrid)
        {
            IsShowGrid = ShowGrid;
        }
        /// <summary>
        /// A view of popup.IsOpen. Reading or writing it acts directly on the popup, with no
        /// separate state.
        /// </summary>
        public bool IsShowGrid
        {
            get
            {
                return popup.IsOpen;
            }
            set
            {
                popup.IsOpen = value;
            }
        }
        #endregion

        #region AllowSetting

        /// <summary>
        /// When false, Loaded hides btnSearchField even if the catalogue status would show it.
        /// </summary>
        public bool AllowSetting
        {
            get { return (bool)GetValue(AllowSettingProperty); }
            set { SetValue(AllowSettingProperty, value); }
        }
        public static readonly DependencyProperty AllowSettingProperty =
                    DependencyProperty.Register("AllowSetting", typeof(bool), typeof(AutoCompleteTextBox),
                new UIPropertyMetadata(true));
        #endregion

        #region AllowEmty

        /// <summary>
        /// When true, an empty text is accepted on Enter and on losing focus, and the matched row
        /// is cleared.
        /// </summary>
        public bool AllowEmty
        {
            get { return (bool)GetValue(AllowEmtyProperty); }
            set { SetValue(AllowEmtyProperty, value); }
        }
        public static readonly DependencyProperty AllowEmtyProperty =
                    DependencyProperty.Register("AllowEmty", typeof(bool), typeof(AutoCompleteTextBox),
                new UIPropertyMetadata(false));
        #endregion

        #region AllowWrong

        /// <summary>
        /// When true, CheckLostFocus accepts text that matches no catalogue row. SetReadOnly turns
        /// it on.
        /// </summary>
        public bool AllowWrong
        {
            get { return (bool)GetValue(AllowWrongProperty); }
            set { SetValue(AllowWrongProperty, value); }
        }
        public static readonly DependencyProperty AllowWrongProperty =
                    DependencyProperty.Register("AllowWrong", typeof(bool), typeof(AutoCompleteTextBox),
                new UIPropertyMetadata(false));
        #endregion

        #region IsBorderTextBox

        /// <summary>
        /// Switches the inner text box between a 1-pixel border and none; both the setter and the
        /// change callback apply it.
        /// </summary>
        public bool IsBorderTextBox
        {
            get { return (bool)GetValue(IsBorderTextBoxProperty); }
            set
            {
                SetValue(IsBorderTextBoxProperty, value);
                EditIsBorderTextBox();
            }
        }
        public static readonly DependencyProperty IsBorderTextBoxProperty =
                    DependencyProperty.Register("IsBorderTextBox", typeof(bool), typeof(AutoCompleteTextBox),
                new UIPropertyMetadata(true, IsBorderTextBoxPropertyChange));

        private static void IsBorderTextBoxPropertyChange(DependencyObject d,
                                                          DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox ctrl = (AutoCompleteTextBox)d;
            ctrl.EditIsBorderTextBox();
        }
        private void EditIsBorderTextBox()
        {
            if ((bool)GetValue(IsBorderTextBoxProperty))
            {
                TextInOutput.BorderThickness = new Thickness(1);
            }
            else
            {
                TextInOutput.BorderThickness = new Thickness(0);
            }
        }

        #endregion

        #region Text

        /// <summary>
        /// Value the control writes results to. Many methods read TextInOutput.Text directly
        /// instead of this property.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
            }

        }
        public static readonly DependencyProperty TextProperty =
                    DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteTextBox),
                new UIPropertyMetadata(""));

        #endregion

        #region FieldKey

        /// <summary>
        /// "NULLVALUE" marks the key list as not yet read. The first read caches the catalogue key
        /// column, a ';'-separated list of key columns, and ReLoadControl refreshes it. It throws
        /// if Listinfo is null on that first read.
        /// </summary>
        string _fieldKey = "NULLVALUE";
        public string FieldKey
        {
            get
            {
                if (_fieldKey == "NULLVALUE")
                {
                    _fieldKey = Listinfo["key"].ToString().Trim();
                }
                return _fieldKey;
            }
        }

        #endregion

        #region FieldValue

        /// <summary>
        /// Name of the column whose value goes into Text. Because "" is the not-loaded marker, a
        /// catalogue with an empty value column is looked up again on every read.
        /// </summary>
        string _fieldValue = "";
        public string FieldValue
        {
            get
            {
                if (_fieldValue == "")
                {
                    _fieldValue = Listinfo["value"].ToString().Trim();
                }
                return _fieldValue;
            }
        }

        #endregion

        #region IsDMFix

        /// <summary>
        /// The dmfix property overrides the catalogue: 1 forces fixed mode, -1 follows the
        /// catalogue's dmfix column (blank counts as "0"), and any other value disables it. Since
        /// &amp;&amp; binds tighter than ||, dmfix 0 with catalogue "1" gives false, and dmfix -1
        /// with catalogue "1" gives true.
        /// </summary>
        string _isdmfix = "";
        public bool IsDmFix
        {
            get
            {
                if (_isdmfix == "" && Listinfo != null)
                {
                    _isdmfix = Listinfo["dmfix"].ToString().Trim();
                    if (_isdmfix == "")
                    {
                        _isdmfix = "0";
                    }
                }
                return dmfix == 1 || _isdmfix == "1" && dmfix == -1;
            }
        }

        public int dmfix
        {
            get { return (int)GetValue(dmfixProperty); }
            set { SetValue(dmfixProperty, value); }
        }
        public static readonly DependencyProperty dmfixProperty =
                            DependencyProperty.Register("dmfix", typeof(int), typeof(AutoCompleteTextBox),
                    new UIPropertyMetadata(-1, dmfixPropertyChanged));
        /// <summary>
        /// Only when the control is in fixed mode does it reload the data window and let
        /// Form.UpdateDmFix process this control against its window.
        /// </summary>
        private static void dmfixPropertyChanged(DependencyObject sender,
                                                 DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue == args.OldValue)
                return;
            AutoCompleteTextBox ctrl = (AutoCompleteTextBox)(sender);
            if (ctrl.Listinfo == null || !(ctrl.IsDmFix))
                return;
            ctrl.EditFrameBrowseProvider();
            Form.UpdateDmFix(ctrl.ParentControl, ctrl);
        }

        #endregion

        #region Event

        /// <summary>
        /// When BtnThemClick, BtnCopyClick or BtnSuaClick has a listener, the matching button calls
        /// the listener and skips its built-in behaviour. btnSearchChonaClick is raised after the
        /// built-in selection.
        /// </summary>
        public event Button_Click BtnThemClick;
        public event Button_Click BtnCopyClick;
        public event Button_Click BtnSuaClick;
        public event Button_Click btnSearchChonaClick;
        public event Text_Changed TextChanged;
        public event Lost_Focus PreviewLostFocus;
        public event Got_Focus PreviewGotFocus;
        public event Value_Changed ValueChanged;
        public event GridSearchMouseDoubleClick DoubleClick;
        #endregion

        #region ParentControl

        /// <summary>
        /// Caches Window.GetWindow(this) once it returns a window. Before the control is in a
        /// window each read tries again. The setter discards its value.
        /// </summary>
        public Window ParentControl
        {
            get
            {
                if (_parentctrl == null)
                {
                    _parentctrl = Window.GetWindow(this);
                }
                return _parentctrl;
            }
            set
            {
            }
        }

        public static readonly DependencyProperty ParentControlProperty =
            DependencyProperty.Register("ParentControl", typeof(Window), typeof(AutoCompleteTextBox),
                new UIPropertyMetadata(null));
        
        #endregion

        #region ParentControlWindow_Activated - Deactivated

        /// <summary>
        /// Reopens the popup only if it was open when the window was deactivated.
        /// </summary>
        void ParentControl_Activated(object sender, EventArgs e)
        {
            IsShowGrid = showBeforeDeActive;
        }
        /// <summary>
        /// Saves the popup state and closes it, so the popup does not float over other windows.
        /// </summary>
        void ParentControl_Deactivated(object sender, EventArgs e)
        {
            showBeforeDeActive = IsShowGrid;
            EditLookupMode(false);
        }

        #endregion

        #region FindDvcsControl()
        /// <summary>
        /// Depth-first walk of the visual tree for a named AutoCompleteTextBox whose ListID is
        /// "dmdvcs". It does not descend into any AutoCompleteTextBox, skips this control and
        /// unnamed boxes, and returns the first match in child order, or null.
        /// </summary>
        DependencyObject FindDvcsControl(Visual parent)
        {
            if (parent == null || parent == this)
                return null;

            #region [ Kiểm tra visual nếu có name thì return parent]
            if (parent is AutoCompleteTextBox)
            {
                AutoCompleteTextBox txt = parent as AutoCompleteTextBox;
                if (string.IsNullOrEmpty(txt.Name))
                    return null;

                if (txt.ListID == "dmdvcs")
                {
                    return parent;
                }
                else
                    return null;
            } 
            #endregion

            int n = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < n; i++)
            {
                DependencyObject c = VisualTreeHelper.GetChild(parent, i);
                c = FindDvcsControl(c as Visual);
                if (c != null)
                    return c;
            }
            return null;
        }

        /// <summary>
        /// Set after the first tree search whether or not a box was found, so the search runs at
        /// most once per control.
        /// </summary>
        private bool IsSearchedDvcs { get; set; }
        #endregion

        #region TxtMa_dvcs

        /// <summary>
        /// Returns an explicitly set or previously found "dmdvcs" box. Without a window, or on a
        /// "dmdvcs" box itself, or once a search has already failed, it returns null. Otherwise it
        /// searches the window once and stores any match in the property.
        /// </summary>
        public AutoCompleteTextBox TxtMa_dvcs
        {
            get
            {
                AutoCompleteTextBox txt = (AutoCompleteTextBox)this.GetValue(TxtMa_dvcsProperty);
                #region Kiểm tra nếu là textbox cha
                if (txt != null || ParentControl == null)
                        return txt; 
                #endregion

                if (ListID == "dmdvcs")
                    return null;

                #region Nếu đã tìm qua dvcs rồi mà không thấy
                // Nếu tìm được dvcs rồi IsSearchedDvcs = true; Nếu không tìm được IsSearchedDvcs = false;
                if (IsSearchedDvcs)
                    return null;

                #endregion

                #region  Tìm lại và gán vào txt, set IsSearchedDvcs = true
                txt = (AutoCompleteTextBox)FindDvcsControl(ParentControl);
                IsSearchedDvcs = true;
                if (txt == null)
                {
                    return null;
                }

                SetValue(TxtMa_dvcsProperty, txt);
                return txt;  
                #endregion
            }
            set { this.SetValue(TxtMa_dvcsProperty, value); }
        }

        public static readonly DependencyProperty TxtMa_dvcsProperty =
            DependencyProperty.Register("TxtMa_dvcs", typeof(AutoCompleteTextBox),
            typeof(AutoCompleteTextBox), new UIPropertyMetadata(null)); 
        #endregion

        #region Filter_dvcs

        /// <summary>
        /// Lets a form turn off the automatic unit filter even when the catalogue's filter_dvcs
        /// column is "1".
        /// </summary>
        public bool Filter_dvcs
        {
            get { return (bool)GetValue(Filter_dvcsProperty); }
            set { SetValue(Filter_dvcsProperty, value); }
        }

        public static readonly DependencyProperty Filter_dvcsProperty =
            DependencyProperty.Register("Filter_dvcs", typeof(bool),
            typeof(AutoCompleteTextBox), new PropertyMetadata(true));
        #endregion
             #region Filter

        /// <summary>
        /// Base filter expression. EditFilter fills it from the catalogue when it is blank.
        /// </summary>
        public string Filter
        {
            get { return (string)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter", typeof(string),
            typeof(AutoCompleteTextBox), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Fills Filter from the catalogue when it is blank. For the "dmdvcs" list it adds the
        /// user's ma_dvcs, with quotes doubled. For example Filter "status = 1" and ma_dvcs A01
        /// give "status = 1 AND ma_dvcs = 'A01'". The IndexOf check keeps repeated reloads from
        /// appending the condition twice.
        /// </summary>
        private void EditFilter()
        {
            if (string.IsNullOrEmpty(Filter.Trim()))
            {
                if (Listinfo != null)
                {
                    Filter = Listinfo["filter"].ToString().Trim();
                }
            }
            if (ListID != "dmdvcs")
                return;

            DataRow userInfo = SysObj.UserInfo.Rows[0];
            string ma_dvcs = userInfo["ma_dvcs"].ToString().Trim();
            string mdvcs = string.Format("ma_dvcs = '{0}'", ma_dvcs.Replace("'", "''"));
            if (ma_dvcs == "")
                return;
            if (Filter == "")
            {
                Filter = mdvcs;
                return;
            }
            if (Filter.IndexOf(mdvcs) < 0)
            {
                Filter = Filter + " AND " + mdvcs;
            }

        }

        /// <summary>
        /// Joins Filter, FilterAdd and FilterDvcs with " AND ", skipping blank parts. For example
        /// "a=1", "b=2" and "" give "a=1 AND b=2". The parts are not parenthesised, which is why
        /// callers wrap the result in "(...)". The window then gets the last word.
        /// </summary>
        public string GetFilter()
        {
            string ret = Filter;
            if (!string.IsNullOrEmpty(FilterAdd.Trim()))
            {
                ret = string.IsNullOrEmpty(ret) ? FilterAdd : ret + " AND " + FilterAdd;
            }
            if (!string.IsNullOrEmpty(FilterDvcs.Trim()))
            {
                ret = string.IsNullOrEmpty(ret) ? FilterDvcs : ret + " AND " + FilterDvcs;
            }
            return GetCustomFilter(ret);
        }
        #region GetCustomFilter (filter)
        /// <summary>
        /// When the host window is a Form, its OnCustomAutoCompletextFilter receives this control,
        /// the ListID and the filter, and its return value replaces the filter.
        /// </summary>
        string GetCustomFilter(string filter)
        {
            Window window = Window.GetWindow(this);
            if (window == null)
                return filter;

            if (window is Form)
                return (window as Form).OnCustomAutoCompletextFilter(this, ListID, filter);

            return filter;
        } 
        #endregion

        /// <summary>
        /// Unit condition rebuilt by AddFilterDvcs on every load and focus. GetFilter appends it
        /// last.
        /// </summary>
        private string FilterDvcs = "";

        /// <summary>
        /// Builds the unit condition only when the catalogue has a filter_dvcs column equal to "1"
        /// and Filter_dvcs is true. The unit comes from the linked "dmdvcs" box's text when one
        /// exists, otherwise from SysObj.M_ma_dvcs. For example "A01,A02" gives
        /// "dbo.InList2('A01,A02', ma_dvcs, ',') = 1".
        /// </summary>
        private void AddFilterDvcs()
        {
            FilterDvcs = "";
            if (Listinfo == null || !Listinfo.Table.Columns.Contains("filter_dvcs") ||
                Listinfo["filter_dvcs"].ToString().Trim() != "1")
                return;

            if (!Filter_dvcs)
                return;

            string ma_dvcs = StartupBase.SysObj.M_ma_dvcs.Trim();
            if (TxtMa_dvcs != null)
            {
                ma_dvcs = TxtMa_dvcs.Text.Trim();
            }
            if (ma_dvcs != "")
            {
                FilterDvcs = string.Format("dbo.InList2('{0}', ma_dvcs, ',') = 1", ma_dvcs.Replace("'", "''"));
            }

        }


        #endregion


        #region FilterAdd

        /// <summary>
        /// Extra condition that forms add at run time; GetFilter places it between Filter and the
        /// unit condition.
        /// </summary>
        public string FilterAdd
        {
            get { return (string)GetValue(FilterAddProperty); }
            set { SetValue(FilterAddProperty, value); }
        }

        public static readonly DependencyProperty FilterAddProperty =
            DependencyProperty.Register("FilterAdd", typeof(string),
            typeof(AutoCompleteTextBox), new PropertyMetadata(string.Empty));
        #endregion

        #region IsDataChanged

        /// <summary>
        /// Text captured when focus arrives from outside the control; change detection compares
        /// against it.
        /// </summary>
        public string OldValue { get; set; }

        /// <summary>
        /// Compares trimmed old and current text. Setting true stores "\n", which trims to "", so
        /// the getter then reports a change whenever Text is non-empty. Setting false stores the
        /// current Text, so the getter reports no change.
        /// </summary>
        public bool IsDataChanged
        {
            get
            {
                string old = "";
                if (!string.IsNullOrEmpty(OldValue))
                {
                    old = OldValue.Trim();
                }
                return (old != Text.Trim());
            }
            set
            {
                if (value)
                {
                    OldValue = "\n";
                }
                else
                {
                    OldValue = Text;
                }
            }
        }
        #endregion

        #region EditLanguage
        /// <summary>
        /// Sets captions to Vietnamese when M_LAN is "V" and to English for any other code. The
        /// leading underscore marks the access key in WPF content. The lot button is resized and
        /// relabelled only when M_QL_LOT_CK is "1".
        /// </summary>
        public void EditLanguage()
        {
            string M_LAN = StartupBase.M_LAN;
            
            switch (M_LAN)
            {
                case "V":
                    if (M_QL_LOT_CK == "1")
                    {
                        btnSearchCalLot.Width = 150D;
                        btnSearchCalLot.Content = "_Tính lại tồn kho theo lô";
                    }

                    btnSearchChon.Content = "_Chọn";
                    btnSearchXem.Content = "_Xem";
                    btnSearchThem.Content = "_Thêm";
                    btnSearchCopy.Content = "_Sao chép";
                    btnSearchSua.Content = "_Sửa";

                    lblTitleSearchField.Text = "Tìm kiếm theo:";
                    hprefresh.Inlines.Clear();
                    var vnrun = new Run("Làm mới");
                    hprefresh.Inlines.Add(vnrun);
                    break;
                default:
                    if (M_QL_LOT_CK == "1")
                    {
                        btnSearchCalLot.Width = 150;
                        btnSearchCalLot.Content = "_Recalculate stock by lot";
                    }

                    btnSearchChon.Content = "_Select";
                    btnSearchXem.Content = "_View";
                    btnSearchThem.Content = "_Add";
                    btnSearchCopy.Content = "_Copy";
                    btnSearchSua.Content = "_Edit";

                    lblTitleSearchField.Text = "Search by:";
                    hprefresh.Inlines.Clear();
                    var enrun = new Run("Refresh");
                    hprefresh.Inlines.Add(enrun);
                    break;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Creates the timers but starts none of them. Only timer gets its Tick handler here;
        /// stimer and scrolltimer get theirs later, when searching or loading. Scr starts at 1
        /// because row_number values start at 1.
        /// </summary>
        public AutoCompleteTextBox()
        {
            this.InitializeComponent();

            this.IsTabStop = true;

            this.Loaded += new RoutedEventHandler(UserControl_Loaded);

            Scr.Minimum = 1;
            nTop = 1;

            this.Unloaded += new RoutedEventHandler(AutoCompleteTextBox_Unloaded);
            txtBrush = TextInOutput.Background;
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = new TimeSpan(0, 0, 0, 0, 500);

            stimer = new DispatcherTimer();
            stimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            scrolltimer = new DispatcherTimer();
            scrolltimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
        }
        #endregion

        #region IEvent
        /// <summary>
        /// Runs 50 ms after the last large scroll-bar jump and loads the window that starts at
        /// Scr.Value. The start is clamped so a full window fits: with Maximum 100, nRow 10 and
        /// value 97, nTop becomes min(91, 97) = 91, giving rows 91 to 100. The first record is
        /// activated later, and the flag is cleared inside that queued step.
        /// </summary>
        void dispatcherTimerScroll_Tick(object sender, EventArgs e)
        {
            if (isGridProcessKey || schGrid.ActiveRecord == null || TableSource.Rows.Count <= 0)
            {
                return;
            }
            isGridProcessKey = true;

            DataTable rowframe = new DataTable();
            nTop = Scr.Value;
            nTop = Math.Max(0, nTop);
            nTop = Math.Min(Scr.Maximum - nRow + 1, nTop);
            TableSource.Clear();
            DataTable frame = FrameLoader.GetFrame(nTop, nRow);
            TableSource.Merge(frame);
            frame.Clear();
            frame.Dispose();
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
            (Action)(() =>
            {
                try
                {
                    schGrid.ActiveRecord = schGrid.Records[0];
                    isGridProcessKey = false;
                }
                catch (Exception ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                }
            }));

            scrolltimer.Stop();
        }

        /// <summary>
        /// The first tick with MinHeight 0 sets it to 23.5 per row plus 27.484 (nRow 10 gives
        /// 262.484) and detaches the handler. If MinHeight is already non-zero the handler stays
        /// attached and repeats the focus check on every tick. Focus moves to the grid when nothing
        /// or the window itself holds focus.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (schGrid.MinHeight == 0)
            {
                schGrid.MinHeight = 23.5 * nRow + 27.484;
                timer.Tick -= new EventHandler(timer_Tick);
            }
            if (Keyboard.FocusedElement == null
                || Keyboard.FocusedElement == ParentControl)
            {
                schGrid.Focus();
            }
        }

        /// <summary>
        /// One-shot debounced search for typed characters; it detaches itself so a later key can
        /// attach either handler.
        /// </summary>
        void inputSearch_Tick(object sender, EventArgs e)
        {
            stimer.Stop();
            stimer.Tick -= new EventHandler(inputSearch_Tick);
            SearchDataMain(false);
        }
        /// <summary>
        /// Like inputSearch_Tick, but used after Back or Delete; it also makes the first returned
        /// row the match.
        /// </summary>
        void backSearch_Tick(object sender, EventArgs e)
        {
            stimer.Stop();
            stimer.Tick -= new EventHandler(backSearch_Tick);
            SearchDataMain(false);
            if (TableSource != null && TableSource.Rows.Count > 0)
            {
                GetRowResult(0);
            }
        }
        /// <summary>
        /// Sizes the grid to show exactly nRow rows: header height plus nRow row heights plus 5.
        /// For example a 25 header, 23 rows and nRow 10 give 260. Sizing errors are ignored. The
        /// width is always the popup width minus 32.
        /// </summary>
        private void popup_Opened(object sender, EventArgs e)
        {
            if (schGrid.Records.Count > 0)
            {
                double popupHeight = 0;
                try
                {
                    Record[] recs = schGrid.GetRecordsInView(false);
                    if (recs.Length > 0)
                    {
                        DataRecordPresenter rec = RecordPresenter.FromRecord(recs[0]) as DataRecordPresenter;
                        if (rec != null)
                        {
                            popupHeight = (schGrid.FieldLayouts[0].Fields[0].LabelHeightResolved) + rec.ActualHeight * nRow + 5;
                            schGrid.Height = popupHeight;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            schGrid.Width = GrdPopUp.ActualWidth - 32;
        }
        /// <summary>
        /// Skips teardown when the control was unloaded by a tab switch, since it will be loaded
        /// again. That covers focus on a TabItemEx, focus inside a XamTabControl, or
        /// ControlFunction.IsTabChanged on the host grid or the control. Otherwise it clears data,
        /// subscriptions and event listeners.
        /// </summary>
        void AutoCompleteTextBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)
                || Keyboard.FocusedElement == null
                || Keyboard.FocusedElement.GetType().Name.Equals("TabItemEx")
                || ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject,
                typeof(Infragistics.Windows.Controls.XamTabControl)) != null)
            {
                return;
            }

            if (_gridParent != null)
            {
                if (ControlFunction.IsTabChanged(_gridParent))
                {
                    return;
                }
            }
            else
            {
                if (ControlFunction.IsTabChanged(this))
                {
                    return;
                }
            }

            #region Giải phóng bộ nhớ
            _gridParent = null;
            this.Resources.Clear();
            // Setting Listinfo to null runs ListinfoPropertyChanged, which disables the four
            // action buttons; it also makes the next Loaded run the full configuration again.
            if (Listinfo != null)
            {
                Listinfo.Table.Clear();
                Listinfo.Table.Dispose();
                Listinfo = null;
            }
            if (ParentControl != null)
            {
                ParentControl.Activated -= new EventHandler(ParentControl_Activated);
                ParentControl.Deactivated -= new EventHandler(ParentControl_Deactivated);
                ParentControl.IsMouseCaptureWithinChanged -= new DependencyPropertyChangedEventHandler(ParentControl_IsMouseCaptureWithinChanged);
                ParentControl.LocationChanged -= new EventHandler(ParentControl_LocationChanged);

                // ClearBinding on ParentControlProperty removes any binding on that property;
                // ParentControl itself still reads the cached window.
                BindingOperations.ClearBinding(this, AutoCompleteTextBox.ParentControlProperty);
                ParentControl = null;
            }
            if (FrameLoaderTemp != null)
            {
                FrameLoaderTemp = null;
            }
            if (FrameLoader != null)
            {
                FrameLoader = null;
            }
            // When no row is cached and Text is set, reading RowResult runs SearchInit at this
            // point, before its table is cleared and disposed.
            if (RowResult != null)
            {
                RowResult.Table.Clear();
                RowResult.Table.Dispose();
            }
            if (TableSource != null)
            {
                TableSource.Clear();
                TableSource.Dispose();
            }
            popup.IsOpen = false;
            popup.Opened -= new EventHandler(popup_Opened);
            BindingOperations.ClearAllBindings(popup);
            popup.PlacementTarget = null;

            this.PreviewLostKeyboardFocus -= new KeyboardFocusChangedEventHandler(UserControl_PreviewLostKeyboardFocus);

            BindingOperations.ClearAllBindings(TextInOutput);
            TextInOutput.ParentControl = null;
            BindingOperations.ClearAllBindings(this);
            schGrid.DataSource = null;

            TextInOutput.PreviewKeyUp -= new KeyEventHandler(Control_PreviewKeyUp);
            TextInOutput.PreviewKeyDown -= new KeyEventHandler(Control_PreviewKeyDown);
            TextInOutput.PreviewGotKeyboardFocus -= new KeyboardFocusChangedEventHandler(TextInOutput_PreviewGotKeyboardFocus);
            TextInOutput.Style = null;
            LayoutRoot.Children.Remove(TextInOutput);
            btnSearchCalLot.Click -= new RoutedEventHandler(btnSearchCalLot_Click);
            btnSearchChon.Click -= new RoutedEventHandler(btnSearchChon_Click);
            btnSearchXem.Click -= new RoutedEventHandler(btnSearchXem_Click);
            btnSearchThem.Click -= new RoutedEventHandler(BtnThem_Click);
            btnSearchCopy.Click -= new RoutedEventHandler(btnSearchCopy_Click);
            btnSearchSua.Click -= new RoutedEventHandler(BtnSua_Click);
            btnSearchField.Click -= new RoutedEventHandler(btnSearchField_Click);

            btnSearchXem.PreviewGotKeyboardFocus -= new KeyboardFocusChangedEventHandler(btnSearch_PreviewGotKeyboardFocus);
            btnSearchThem.PreviewGotKeyboardFocus -= new KeyboardFocusChangedEventHandler(btnSearch_PreviewGotKeyboardFocus);
            btnSearchCopy.PreviewGotKeyboardFocus -= new KeyboardFocusChangedEventHandler(btnSearch_PreviewGotKeyboardFocus);
            btnSearchSua.PreviewGotKeyboardFocus -= new KeyboardFocusChangedEventHandler(btnSearch_PreviewGotKeyboardFocus);

            Scr.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(Scr_ValueChanged);
            schGrid.PreviewKeyUp -= new KeyEventHandler(Control_PreviewKeyUp);
            schGrid.PreviewKeyDown -= new KeyEventHandler(Control_PreviewKeyDown);
            schGrid.PreviewMouseWheel -= new MouseWheelEventHandler(schGrid_PreviewMouseWheel);
            scrolltimer.Tick -= new EventHandler(dispatcherTimerScroll_Tick);

            timer.Tick -= new EventHandler(timer_Tick);
            stimer.Tick -= new EventHandler(backSearch_Tick);
            scrolltimer.Stop();
            timer.Stop();
            stimer.Stop();
            // Detaches the text-changed and double-click handlers that CreateEvent attaches.
            CreateEvent(false);

            BtnThemClick = null;
            BtnCopyClick = null;
            BtnSuaClick = null;
            PreviewLostFocus = null;
            PreviewGotFocus = null;
            TextChanged = null;
            ValueChanged = null;
            DoubleClick = null;
            #endregion
        }
        #endregion

        #region ReLoadControl2

        /// <summary>
        /// Clears TableSource, and through its setter rowResult, before the full reload.
        /// </summary>
        public void ReLoadControl2()
        {
            TableSource = null;
            ReLoadControl();
        }
        #endregion

        #region ReLoadControl

        public void ReLoadControl()
        {
            ReLoadControl(true);
        }
        /// <summary>
        /// Reloads the catalogue row unconditionally and refreshes the key and value caches. The
        /// steps run in order: unit filter, columns (fieldsName), search fields (which need the
        /// columns), filter, row count, then the frame loader (which needs all of the above).
        /// Callers pass false when they are themselves inside a search, because the focus handler
        /// it would call runs SearchInit again.
        /// </summary>
        private void ReLoadControl(bool setfocus)
        {
            if (!ListID.Trim().Equals(""))
            {
                // Assumes GetDmdmInfo returns at least one row for the current ListID.
                Listinfo = StartupBase.SysObj.GetDmdmInfo(ListID).Rows[0];
                rowResult = null;
            }
            if (Listinfo != null)
            {
                #region [ Hide buttons for mode OPEN]
                if (Listinfo["status"].ToString().Equals("1"))
                {
                    btnSearchField.Visibility = Visibility.Visible;
                }
                #endregion
                _fieldKey = Listinfo["key"].ToString().Trim();
                _fieldValue = Listinfo["value"].ToString().Trim();

                #region [Open SQLTableName]
                SQLTableName = Listinfo["table_view"].ToString().Trim();
                #endregion
            }
            AddFilterDvcs();
            EditFieldsShow();
            EditFieldsSearch();
            EditFilter();
            EditnRow();
            EditFrameBrowseProvider();

            Form.UpdateDmFix(ParentControl, this);

            // Forces the single-row checker to be rebuilt against the possibly changed table_view
            // and order.
            FrameLoaderTemp = null;
            EditIsReadOnly();
            EditIsFocus();

            if (setfocus && IsFocus)
            {
                TextInOutput_PreviewGotKeyboardFocus(null, null);
            }

            EditShowStyle();
            EditLanguage();

            showBeforeDeActive = false;
            // Each removal before the matching addition keeps exactly one subscription however
            // many times the control reloads; removing a handler that was never added does
            // nothing.
            if (ParentControl != null)
            {
                ParentControl.Activated -= new EventHandler(ParentControl_Activated);
                ParentControl.Deactivated -= new EventHandler(ParentControl_Deactivated);
                ParentControl.IsMouseCaptureWithinChanged -= new DependencyPropertyChangedEventHandler(ParentControl_IsMouseCaptureWithinChanged);
                ParentControl.LocationChanged -= new EventHandler(ParentControl_LocationChanged);

                ParentControl.Activated += new EventHandler(ParentControl_Activated);
                ParentControl.Deactivated += new EventHandler(ParentControl_Deactivated);
                ParentControl.IsMouseCaptureWithinChanged += new DependencyPropertyChangedEventHandler(ParentControl_IsMouseCaptureWithinChanged);
                ParentControl.LocationChanged += new EventHandler(ParentControl_LocationChanged);
            }

            scrolltimer.Tick -= new EventHandler(dispatcherTimerScroll_Tick);
            scrolltimer.Tick += new EventHandler(dispatcherTimerScroll_Tick);
            scrolltimer.IsEnabled = false;

            // Inside a grid cell the text box background is transparent, as in Loaded.
            if (IsContainXamDataGrid())
            {
                // Xóa background của text box amount khi ở trong lưới XamDataGrid
                TextInOutput.Background = System.Windows.Media.Brushes.Transparent;
            }
        }

        /// <summary>
        /// Any change of mouse capture within the window closes the popup.
        /// </summary>
        private void ParentControl_IsMouseCaptureWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            EditLookupMode(false);
        }

        #endregion

        #region SetReadOnly
        /// <summary>
        /// Also sets AllowWrong, so CheckLostFocus accepts whatever text is present, and removes
        /// the text box from the tab order.
        /// </summary>
        public void SetReadOnly()
        {
            AllowWrong = true;
            IsReadOnly = true;
            TextInOutput.IsTabStop = false;
        }
        #endregion

        #region UserControl_Loaded

        /// <summary>
        /// Runs the configuration steps only while Listinfo is null, that is on the first load or
        /// after Unloaded cleared it, but rebuilds the frame loader on every load. It then
        /// re-subscribes every handler with remove-then-add pairs. Inside a grid cell it stops
        /// before loading the shared styles.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            if (StartupBase.SysObj == null)
                return;
            DataTable infoTable;
            if (Listinfo == null)
            {
                if (!ListID.Trim().Equals(""))
                {
                    infoTable = StartupBase.SysObj.GetDmdmInfo(ListID);
                    if (infoTable != null)
                    {
                        Listinfo = infoTable.Rows[0];
                    }
                }
                if (Listinfo != null)
                {
                    #region [ Hide buttons for mode OPEN]
                    if (Listinfo["status"].ToString().Equals("1"))
                    {
                        btnSearchField.Visibility = Visibility.Visible;
                    }
                    #endregion
                }

                EditFieldsShow();
                EditFieldsSearch();
                EditFilter();
                EditnRow();

                EditIsReadOnly();
                EditIsFocus();
                // IsFocus reads the text box's real focus, so the focus handler runs only when
                // focus is already there.
                if (IsFocus)
                {
                    TextInOutput_PreviewGotKeyboardFocus(null, null);
                }

                #region [Edit Grid Search Style]
                EditShowStyle();
                #endregion

                EditLanguage();
            }

            EditFrameBrowseProvider();

            Form.UpdateDmFix(ParentControl, this);

            showBeforeDeActive = false;
            if (ParentControl != null)
            {
                ParentControl.Activated -= new EventHandler(ParentControl_Activated);
                ParentControl.Deactivated -= new EventHandler(ParentControl_Deactivated);
                ParentControl.IsMouseCaptureWithinChanged -= new DependencyPropertyChangedEventHandler(ParentControl_IsMouseCaptureWithinChanged);
                ParentControl.LocationChanged -= new EventHandler(ParentControl_LocationChanged);

                ParentControl.Activated += new EventHandler(ParentControl_Activated);
                ParentControl.Deactivated += new EventHandler(ParentControl_Deactivated);
                ParentControl.IsMouseCaptureWithinChanged += new DependencyPropertyChangedEventHandler(ParentControl_IsMouseCaptureWithinChanged);
                ParentControl.LocationChanged += new EventHandler(ParentControl_LocationChanged);
            }

            popup.Opened -= new EventHandler(popup_Opened);
            popup.Opened += new EventHandler(popup_Opened);

            this.PreviewLostKeyboardFocus -= new KeyboardFocusChangedEventHandler(UserControl_PreviewLostKeyboardFocus);
            this.PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(UserControl_PreviewLostKeyboardFocus);

            TextInOutput.PreviewKeyUp -= new KeyEventHandler(Control_PreviewKeyUp);
            TextInOutput.PreviewKeyDown -= new KeyEventHandler(Control_PreviewKeyDown);
            TextInOutput.PreviewGotKeyboardFocus -= new KeyboardFocusChangedEventHandler(TextInOutput_PreviewGotKeyboardFocus);

            TextInOutput.PreviewKeyUp += new KeyEventHandler(Control_PreviewKeyUp);
            TextInOutput.PreviewKeyDown += new KeyEventHandler(Control_PreviewKeyDown);
            TextInOutput.PreviewGotKeyboardFocus += new KeyboardFocusChangedEventHandler(TextInOutput_PreviewGotKeyboardFocus);

            if (!AllowSetting)
            {
                btnSearchField.Visibility = Visibility.Hidden;
            }

            btnSearchCalLot.Click -= new RoutedEventHandler(btnSearchCalLot_Click);
            btnSearchChon.Click -= new RoutedEventHandler(btnSearchChon_Click);
            btnSearchXem.Click -= new RoutedEventHandler(btnSearchXem_Click);
            btnSearchThem.Click -= new RoutedEventHandler(BtnThem_Click);
            btnSearchCopy.Click -= new RoutedEventHandler(btnSearchCopy_Click);
            btnSearchSua.Click -= new RoutedEventHandler(BtnSua_Click);
            btnSearchField.Click -= new RoutedEventHandler(btnSearchField_Click);

            btnSearchCalLot.Click += new RoutedEventHandler(btnSearchCalLot_Click);
            btnSearchChon.Click += new RoutedEventHandler(btnSearchChon_Click);
            btnSearchXem.Click += new RoutedEventHandler(btnSearchXem_Click);
            btnSearchThem.Click += new RoutedEventHandler(BtnThem_Click);
            btnSearchCopy.Click += new RoutedEventHandler(btnSearchCopy_Click);
            btnSearchSua.Click += new RoutedEventHandler(BtnSua_Click);
            btnSearchField.Click += new RoutedEventHandler(btnSearchField_Click);

            btnSearchXem.PreviewGotKeyboardFocus -= new KeyboardFocusChangedEventHandler(btnSearch_PreviewGotKeyboardFocus);
            btnSearchThem.PreviewGotKeyboardFocus -= new KeyboardFocusChangedEventHandler(btnSearch_PreviewGotKeyboardFocus);
            btnSearchCopy.PreviewGotKeyboardFocus -= new KeyboardFocusChangedEventHandler(btnSearch_PreviewGotKeyboardFocus);
            btnSearchSua.PreviewGotKeyboardFocus -= new KeyboardFocusChangedEventHandler(btnSearch_PreviewGotKeyboardFocus);

            btnSearchXem.PreviewGotKeyboardFocus += new KeyboardFocusChangedEventHandler(btnSearch_PreviewGotKeyboardFocus);
            btnSearchThem.PreviewGotKeyboardFocus += new KeyboardFocusChangedEventHandler(btnSearch_PreviewGotKeyboardFocus);
            btnSearchCopy.PreviewGotKeyboardFocus += new KeyboardFocusChangedEventHandler(btnSearch_PreviewGotKeyboardFocus);
            btnSearchSua.PreviewGotKeyboardFocus += new KeyboardFocusChangedEventHandler(btnSearch_PreviewGotKeyboardFocus);

            Scr.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(Scr_ValueChanged);
            Scr.ValueChanged += new RoutedPropertyChangedEventHandler<double>(Scr_ValueChanged);

            scrolltimer.Tick -= new EventHandler(dispatcherTimerScroll_Tick);
            scrolltimer.Tick += new EventHandler(dispatcherTimerScroll_Tick);

            schGrid.PreviewKeyUp -= new KeyEventHandler(Control_PreviewKeyUp);
            schGrid.PreviewKeyDown -= new KeyEventHandler(Control_PreviewKeyDown);
            schGrid.PreviewMouseWheel -= new MouseWheelEventHandler(schGrid_PreviewMouseWheel);

            schGrid.PreviewKeyUp += new KeyEventHandler(Control_PreviewKeyUp);
            schGrid.PreviewKeyDown += new KeyEventHandler(Control_PreviewKeyDown);
            schGrid.PreviewMouseWheel += new MouseWheelEventHandler(schGrid_PreviewMouseWheel);
            if (IsContainXamDataGrid())
            {
                // Xóa background của text box amount khi ở trong lưới XamDataGrid
                TextInOutput.Background = System.Windows.Media.Brushes.Transparent;
                return;
            }
            // Merges the shared grid style dictionaries into this control's resources and applies
            // the text box style from a third dictionary.
            ControlFunction.AddResource(this, @"/SmStyle;component/BasicGridViewStyles.xaml");
            ControlFunction.AddResource(this, @"/SmStyle;component/BasicGridViewExpress.xaml");
            CachedResourceDictionary themes = new CachedResourceDictionary();
            themes.Source = new Uri(@"/SmStyle;component/AutoCompleteTextBoxStyles.xaml", UriKind.RelativeOrAbsolute);
            TextInOutput.Style = (Style)themes["TextBoxAutoCompleteStyle"];
        }
        /// <summary>
        /// Toggling HorizontalOffset between 0 and a tiny value makes the WPF Popup recompute its
        /// position, so an open popup follows the moved window.
        /// </summary>
        private void ParentControl_LocationChanged(object sender, EventArgs e)
        {
            popup.HorizontalOffset = popup.HorizontalOffset == 0 ? 0.00000001 : 0;
        }
        #endregion

        #region RefreshData
        /// <summary>
        /// Reassigns the grid's current DataView to itself, turns editing off and clears the active
        /// record, so no row stays selected after a reload.
        /// </summary>
        public void RefreshData()
        {
            DataView view = (DataView)schGrid.DataSource;
            schGrid.DataSource = view;
            schGrid.FieldSettings.AllowEdit = false;
            schGrid.ActiveRecord = null;
        }
        #endregion

        #region Scrool - Mouse Key Event

        /// <summary>
        /// Activates the record whose position is Scr.Value minus the first loaded row_number. For
        /// example a first row_number of 41 and Scr.Value 45 give index 4. Errors are logged and
        /// leave isGridProcessKey set.
        /// </summary>
        void ArrowDown_UpdateLayout()
        {
            try
            {
                double iCounter;
                double.TryParse(TableSource.Rows[0]["row_number"].ToString(), out iCounter);
                schGrid.ActiveRecord = schGrid.Records[(int)(Scr.Value - iCounter)] as DataRecord;
                isGridProcessKey = false;
            }
            catch (Exception exx)
            {
                SmErrorLib.ErrorLog.CatchMessage(exx);
            }
        }
        /// <summary>
        /// Same positioning as ArrowDown_UpdateLayout, after first scrolling the grid one page
        /// down.
        /// </summary>
        void ArrowUp_UpdateLayout()
        {
            try
            {
                schGrid.ScrollInfo.PageDown();
                double iCounter;
                double.TryParse(TableSource.Rows[0]["row_number"].ToString(), out iCounter);
                schGrid.ActiveRecord = schGrid.Records[(int)(Scr.Value - iCounter)] as DataRecord;
                isGridProcessKey = false;
            }
            catch (Exception exx)
            {
                SmErrorLib.ErrorLog.CatchMessage(exx);
            }
        }
        /// <summary>
        /// Queued after a page-down window reload. It scrolls, activates the last loaded record,
        /// clears the guard and starts timer so focus returns to the grid.
        /// </summary>
        void PageDown_UpdateLayout()
        {
            try
            {
                schGrid.ScrollInfo.PageUp();
                schGrid.ExecuteCommand(DataPresenterCommands.RecordLastOverall);
                isGridProcessKey = false;
                if (!timer.IsEnabled)
                {
                    timer.Start();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }
        /// <summary>
        /// Queued after a page-up window reload. It activates the first loaded record, clears the
        /// guard and starts timer.
        /// </summary>
        void PageUp_UpdateLayout()
        {
            try
            {
                schGrid.ScrollInfo.PageDown();
                schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
                isGridProcessKey = false;

                if (!timer.IsEnabled)
                {
                    timer.Start();
                }
            }
            catch (Exception exx)
            {
                SmErrorLib.ErrorLog.CatchMessage(exx);
            }
        }
        /// <summary>
        /// Wheel-down counterpart of PageDown_UpdateLayout: activates the last record and restarts
        /// focus tracking.
        /// </summary>
        void MouseWheelDown_UpdateLayout()
        {
            try
            {
                schGrid.ScrollInfo.PageUp();
                schGrid.ExecuteCommand(DataPresenterCommands.RecordLastOverall);
                isGridProcessKey = false;
                if (!timer.IsEnabled)
                {
                    timer.Start();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Wheel-up counterpart of PageUp_UpdateLayout: activates the first record and restarts
        /// focus tracking.
        /// </summary>
        void MouseWheelUp_UpdateLayout()
        {
            try
            {
                schGrid.ScrollInfo.PageDown();
                schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
                isGridProcessKey = false;
                if (!timer.IsEnabled)
                {
                    timer.Start();
                }
            }
            catch (Exception exx)
            {
                SmErrorLib.ErrorLog.CatchMessage(exx);
            }
        }

        /// <summary>
        /// Activates the first loaded record, clears the guard and starts timer, the same steps as
        /// the wheel-up version.
        /// </summary>
        void ScrollValueChange_UpdateLayout()
        {
            try
            {
                schGrid.ScrollInfo.PageDown();
                schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
                isGridProcessKey = false;
                if (!timer.IsEnabled)
                {
                    timer.Start();
                }
            }
            catch (Exception exx)
            {
                SmErrorLib.ErrorLog.CatchMessage(exx);
            }
        }

        /// <summary>
        /// A delta of -1 or more counts as wheel up. At the top record with row_number above 1, it
        /// loads the window ending at that row: id 41 and nRow 10 give nTop 32, so rows 32 to 41
        /// load and Scr moves to 32. Wheel down at the last record loads from that row_number
        /// onward, so the old last row becomes the first. Elsewhere it jumps to the first or last
        /// loaded record; the event is not marked handled.
        /// </summary>
        void schGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                DataRecord rec = schGrid.ActiveRecord as DataRecord;
                if (rec == null)
                    return;
                if (e.Delta > -1)
                {
                    if (schGrid.ActiveRecord.Index == 0 && !isGridProcessKey)
                    {
                        double id;
                        double.TryParse(((schGrid.ActiveRecord as DataRecord).DataItem as DataRowView)["row_number"].ToString(), out id);
                        if (id > 1)
                        {
                            isGridProcessKey = true;
                            nTop = Math.Max(1, id - nRow + 1);
                            TableSource.Clear();
                            DataTable frame = FrameLoader.GetFrame(nTop, nRow);
                            TableSource.Merge(frame);
                            frame.Clear();
                            frame.Dispose();
                            double.TryParse(TableSource.Rows[0]["row_number"].ToString(), out id);
                            Scr.Value = id;

                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                        (Action)(MouseWheelUp_UpdateLayout));
                        }
                    }
                    else
                    {
                        schGrid.Records.DataPresenter.ActiveRecord = schGrid.Records[0] as DataRecord;
                    }
                }
                else
                {
                    if (schGrid.ActiveRecord.Index == schGrid.Records.Count - 1
                        && !isGridProcessKey)
                    {
                        double id;
                        double.TryParse(((schGrid.ActiveRecord as DataRecord).DataItem as DataRowView)["row_number"].ToString(), out id);
                        if (id < Scr.Maximum)
                        {
                            isGridProcessKey = true;
                            TableSource.Clear();
                            DataTable frame = FrameLoader.GetFrame(id, nRow);
                            TableSource.Merge(frame);
                            frame.Clear();
                            frame.Dispose();
                            double.TryParse(TableSource.Rows[TableSource.Rows.Count - 1]["row_number"].ToString(), out id);
                            Scr.Value = id;

                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                        (Action)(MouseWheelDown_UpdateLayout));
                        }

                    }
                    else
                    {
                        schGrid.Records.DataPresenter.ActiveRecord = schGrid.Records[TableSource.Rows.Count - 1] as DataRecord;
                    }
                }
            }
            catch (Exception em)
            {
                SmErrorLib.ErrorLog.CatchMessage(em);
            }
        }

        /// <summary>
        /// Copies the active record's row_number into Scr. The guard stops Scr_ValueChanged from
        /// treating that assignment as a user scroll.
        /// </summary>
        private void schGrid_SelectedItemsChanged(object sender, Infragistics.Windows.DataPresenter.Events.SelectedItemsChangedEventArgs e)
        {
            if (isGridProcessKey)
            {
                return;
            }
            isGridProcessKey = true;
            double iCounter;
            double.TryParse(((schGrid.ActiveRecord as DataRecord).DataItem as DataRowView)["row_number"].ToString(), out iCounter);
            Scr.Value = iCounter;
            isGridProcessKey = false;
        }

        /// <summary>
        /// The sender is identified by its ToString text. The grid branch handles navigation and
        /// selection in the popup; the text-box branch handles committing with Tab or Enter and
        /// moving into the grid with Down.
        /// </summary>
        private void Control_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender.ToString().Contains("Infragistics.Windows.DataPresenter.XamDataGrid"))
            {
                if (schGrid.ActiveRecord == null)
                {
                    return;
                }
                switch (e.Key)
                {
                    // Marked handled so the grid does not process Escape itself; the key-up
                    // handler does the clearing.
                    case Key.Escape:
                        e.Handled = true;
                        break;
                    // Copies the active row into the text, returns focus and closes the popup. The
                    // key ends up handled in every case: outside a grid ok stays true, and inside
                    // one the second operand is true.
                    case Key.Enter:
                        EnterValueTextbox();
                        TextInOutput.Focus();
                        EditLookupMode(false);

                        bool ok = true;

                        if (IsContainXamDataGrid())
                        {
                            CellValuePresenter cellpresenter = ControlFunction.GetCellValuePresenter(this);
                            if (cellpresenter != null && cellpresenter.IsInEditMode)
                                ok = false;
                        }

                        if (ok || IsContainXamDataGrid())
                            e.Handled = true;

                        break;
                    // At the first loaded record with row_number id above 1, it keeps rows below
                    // id + nRow and inserts rows nTop to id - 1 at the top. Iterating backwards
                    // with InsertAt(0) keeps their order. For example id 41 and nRow 10 give nTop
                    // 31: rows 51 and above are removed, rows 31 to 40 are added, and Scr moves to
                    // 40.
                    case Key.Up:
                        {
                            if (schGrid.ActiveRecord == null)
                            {
                                schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
                                break;
                            }
                            if (schGrid.ActiveRecord.Index == 0 && !isGridProcessKey)
                            {
                                double id;
                                double.TryParse(((schGrid.Records[0] as DataRecord).DataItem as DataRowView)["row_number"].ToString(), out id);
                                if (id > 1)
                                {
                                    isGridProcessKey = true;
                                    nTop = Math.Max(1, id - nRow);
                                    var oldRecords = TableSource.Select("row_number >= " + (id + nRow).ToString());
                                    foreach (DataRow row in oldRecords)
                                    {
                                        TableSource.Rows.Remove(row);
                                    }

                                    DataTable tempFrame = FrameLoader.GetFrame(nTop, id - nTop);
                                    for (int i = tempFrame.Rows.Count - 1; i >= 0; i--)
                                    {
                                        DataRow newRow = TableSource.NewRow();
                                        newRow.ItemArray = tempFrame.Rows[i].ItemArray;
                                        TableSource.Rows.InsertAt(newRow, 0);
                                    }
                                    tempFrame.Clear();
                                    tempFrame.Dispose();

                                    schGrid.ScrollInfo.PageDown();
                                    Scr.Value = id - 1;
                                    schGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                                (Action)(() =>
                                                                {
                                                                    try
                                                                    {
                                                                        double iCounter;
                                                                        double.TryParse(TableSource.Rows[0]["row_number"].ToString(), out iCounter);
                                                                        isGridProcessKey = false;
                                                                    }
                                                                    catch (Exception ex)
                                                                    {
                                                                        SmErrorLib.ErrorLog.CatchMessage(ex);
                                                                    }
                                                                }));
                                    e.Handled = true;
                                }
                            }
                        }
                        break;
                    // At the last loaded record with row_number id below Scr.Maximum, it drops
                    // rows up to id - nRow - 2 and appends the window starting at id + 1. For
                    // example id 50 and nRow 10 drop rows up to 38, add rows 51 to 60 and set Scr
                    // to 51.
                    case Key.Down:
                        {
                            if (schGrid.ActiveRecord == null)
                            {
                                schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
                                break;
                            }
                            if (schGrid.ActiveRecord.Index == schGrid.Records.Count - 1
                                && !isGridProcessKey)
                            {
                                double id;
                                double.TryParse(((schGrid.ActiveRecord as DataRecord).DataItem as DataRowView)["row_number"].ToString(), out id);
                                if (id < Scr.Maximum)
                                {
                                    isGridProcessKey = true;
                                    var oldRecords = TableSource.Select(string.Format("row_number <= {0}", id - nRow - 2));
                                    foreach (DataRow row in oldRecords)
                                    {
                                        TableSource.Rows.Remove(row);
                                    }
                                    DataTable frame = FrameLoader.GetFrame(id + 1, nRow);
                                    TableSource.Merge(frame);
                                    frame.Clear();
                                    frame.Dispose();
                                    schGrid.ScrollInfo.PageUp();
                                    Scr.Value = id + 1;

                                    schGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                                (Action)(() =>
                                                                {
                                                                    isGridProcessKey = false;
                                                                }));
                                    e.Handled = true;
                                }
                            }
                        }
                        break;
                    // At the last record, the window reloads starting at that row's row_number, so
                    // it becomes the first row shown. Scr moves to the new last row_number, and
                    // the queued step activates the last record.
                    case Key.PageDown:
                        if (schGrid.ActiveRecord == null)
                        {
                            schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
                            break;
                        }
                        if (schGrid.ActiveRecord.Index == schGrid.Records.Count - 1
                            && !isGridProcessKey)
                        {
                            double id;
                            double.TryParse(((schGrid.ActiveRecord as DataRecord).DataItem as DataRowView)["row_number"].ToString(), out id);
                            if (id < Scr.Maximum)
                            {
                                isGridProcessKey = true;
                                TableSource.Rows.Clear();
                                DataTable frame = FrameLoader.GetFrame(id, nRow);
                                TableSource.Merge(frame);
                                frame.Clear();
                                frame.Dispose();

                                schGrid.ScrollInfo.PageUp();

                                double.TryParse(TableSource.Rows[TableSource.Rows.Count - 1]["row_number"].ToString(), out id);
                                Scr.Value = id;

                                schGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                            (Action)(PageDown_UpdateLayout));

                                e.Handled = true;

                            }
                        }

                        break;
                    // At the first record with row_number id above 1, it loads the window that
                    // ends at id: id 41 and nRow 10 load rows 32 to 41. Scr moves to 32, and the
                    // queued step activates the first record.
                    case Key.PageUp:
                        if (schGrid.ActiveRecord == null)
                        {
                            schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
                        }
                        else if (schGrid.ActiveRecord.Index == 0 && !isGridProcessKey)
                        {
                            double id;
                            double.TryParse(((schGrid.ActiveRecord as DataRecord).DataItem as DataRowView)["row_number"].ToString(), out id);
                            if (id > 1)
                            {
                                isGridProcessKey = true;
                                nTop = Math.Max(1, id - nRow + 1);
                                TableSource.Clear();
                                DataTable frame = FrameLoader.GetFrame(nTop, nRow);
                                TableSource.Merge(frame);
                                frame.Clear();
                                frame.Dispose();
                                double.TryParse(TableSource.Rows[0]["row_number"].ToString(), out id);
                                Scr.Value = id;
                                schGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                        (Action)(PageUp_UpdateLayout));

                                e.Handled = true;
                            }
                        }
                        break;
                    // A letter or digit typed in the grid clears the text and returns focus to the
                    // text box to start a new search; Backspace only returns focus.
                    default:
                        if ((e.Key >= Key.D0 && e.Key <= Key.D9)
                            || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                            || (e.Key >= Key.A && e.Key <= Key.Z)
                        )
                        {
                            Text = "";
                            TextInOutput.Focus();

                        }
                        else if (e.Key == Key.Back)
                        {
                            TextInOutput.Focus();
                        }
                        break;
                }
            }
            else
                if (sender.ToString().Contains("JalroTra.TextBoxAutoComplete"))
                {
                    // Tab and Enter commit the typed value on editable boxes. Neither key is
                    // marked handled, so Tab still moves focus after this runs.
                    switch (e.Key)
                    {
                        case Key.Tab:
                        case Key.Enter:
                            if (!IsReadOnly)
                            {
                                // Cancels any pending debounced search so that it cannot overwrite
                                // the committed value afterwards.
                                stimer.Stop();

                                if (OldValue != null && !OldValue.Trim().Equals(Text.Trim()))
                                {
                                    IsDataChanged = true;
                                }

                                // An empty text allowed by AllowEmty commits as "no row".
                                if (AllowEmty && string.IsNullOrEmpty(Text.Trim()))
                                {
                                    rowResult = null;
                                }
                                else if (IsShowGrid || IsDataChanged) // IsDataChange chỗ này dùng khi IsShowGrid = false && IsDataChange = true
                                {
                                    // With the popup closed the window may be stale, so it is
                                    // reloaded from the current text before looking for an exact
                                    // match.
                                    if (IsDataChanged && !IsShowGrid)
                                    {
                                        SearchDataMain(false);
                                    }
                                    #region [Tìm rowResult từ TableSource]

                                    // Looks for rows in the loaded window whose value column
                                    // equals the trimmed text. For int and decimal columns an
                                    // empty text is not searched. A failed select, for example
                                    // text that cannot convert to a number, leaves TextResults
                                    // null.
                                    DataRow[] TextResults = null;
                                    try
                                    {
                                        Type datatype = TableSource.Columns[FieldValue].DataType;
                                        if (datatype == typeof(int) || datatype == typeof(decimal))
                                        {
                                            if ((TextInOutput.Text.Trim() != ""))
                                            {
                                                //Config textbox need select * mode.
                                                //Just search if field_key = int, decimal
                                                TextResults = TableSource.Select(
                                                    FieldValue + " = '" + TextInOutput.Text.Trim().Replace("'", "''") + "'");
                                            }
                                        }
                                        else
                                        {
                                            TextResults = TableSource.Select(
                                                FieldValue + " = '" + TextInOutput.Text.Trim().Replace("'", "''") + "'");
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }

                                    #endregion

                                    // With no exact match it searches again and, for styles 0 and
                                    // 2, takes the first row. A single match is taken directly.
                                    // With several matches the previous rowResult is kept.
                                    if (TextResults == null
                                        || TextResults.Length == 0)
                                    {
                                        SearchDataMain(false);
                                        if (TableSource != null && TableSource.Rows.Count > 0 &&
                                            (ShowStyle == 0 || ShowStyle == 2))
                                        {
                                            GetRowResult(0);
                                        }
                                    }
                                    else if (TextResults.Length == 1)
                                    {
                                        GetRowResult(TableSource.Rows.IndexOf(TextResults[0]));
                                    }

                                    // When the text is not acceptable, an empty text falls back to
                                    // the first loaded row, and the matched row's value column
                                    // replaces the text either way.
                                    if (!CheckLostFocus())
                                    {
                                        if (TableSource != null && Text.Trim().Equals("")
                                            && TableSource.Rows.Count > 0)
                                        {
                                            GetRowResult(0);
                                        }
                                        if (rowResult != null)
                                        {
                                            TextInOutput.Background = txtBrush;
                                            if (AllowEmty || AllowWrong)
                                            {
                                                Text = rowResult[FieldValue].ToString().Trim();
                                            }
                                            else
                                            {
                                                Text = rowResult[FieldValue].ToString().Trim();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(Text.Trim()) && !AllowWrong && rowResult != null)
                                        {
                                            TextInOutput.Background = txtBrush;
                                            if (AllowEmty || AllowWrong)
                                            {
                                                Text = rowResult[FieldValue].ToString().Trim();
                                            }
                                            else
                                            {
                                                Text = rowResult[FieldValue].ToString().Trim();
                                            }
                                        }
                                        IsShowGrid = false;
                                    }
                                    // Puts the caret after the last character.
                                    TextInOutput.SelectionStart = TextInOutput.Text.Length;
                                }
                                else if (!IsShowGrid && !CheckLostFocus())
                                {
                                    IsShowGrid = true;
                                    string wheres = GetFilter();
                                    if (!string.IsNullOrEmpty(Text.Trim()))
                                    {
                                        // The text's quotes are doubled before it is passed on,
                                        // and the result is ANDed with the filter in parentheses.
                                        string cmdText = Sys.Func.GetLookupFilter(lookup_pos, TextInOutput.Text.Trim().Replace("'", "''"), ListFieldsSearch);

                                        if (!string.IsNullOrEmpty(wheres))
                                        {
                                            cmdText = "(" + wheres + ") and (" + cmdText + ")";
                                        }
                                        TableSource.Clear();
                                        DataTable table = FrameLoader.GetFrame(cmdText, 1, nRow);
                                        TableSource.Merge(table);
                                        table.Clear();
                                        table.Dispose();

                                        Scr.Maximum = FrameLoader.GetRowCount();
                                        Scr.Value = 1;
                                        RefreshData();
                                        nTop = 0;
                                        isGridProcessKey = false;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            TableSource.Clear();
                                            DataTable table = FrameLoader.GetFrame(
                                                string.IsNullOrEmpty(wheres.Trim()) ? "1=1" : wheres, 1, nRow);
                                            TableSource.Merge(table);
                                            table.Clear();
                                            table.Dispose();
                                        }
                                        catch (Exception) { }
                                    }
                                    if (TableSource != null && Text.Trim().Equals("") && rowResult == null &&
                                        TableSource.Rows.Count > 0)
                                    {
                                        GetRowResult(0);
                                    }
                                }

                                // Raised on every Tab or Enter in an editable box, even when
                                // nothing changed.
                                if (ValueChanged != null)
                                {
                                    ValueChanged();
                                }
                            }
                            break;
                        // If a debounced search is still pending it is run at once, so the grid
                        // matches the text before focus moves to its first record. The key is
                        // handled so the caret does not move.
                        case Key.Down:
                            bool stimer_ok = stimer.IsEnabled;
                            stimer.Stop();
                            if (stimer_ok)
                            {
                                SearchDataMain(false);
                                if (TableSource != null && TableSource.Rows.Count > 0)
                                {
                                    GetRowResult(0);
                                }
                            }

                            if (schGrid.Records.Count > 0 && IsShowGrid)
                            {
                                schGrid.Focus();
                                schGrid.ActiveRecord = schGrid.Records[0];
                            }
                            e.Handled = true;
                            break;
                    }

                    // With Alt held, WPF reports the key as System, so the physical T key is
                    // checked directly; Alt+T with the popup open acts like the Add button.
                    if (IsShowGrid)
                    {
                        if (Keyboard.IsKeyDown(Key.T) && Keyboard.Modifiers == ModifierKeys.Alt)
                            BtnThem_Click(btnSearchThem, e);
                    }
                }
        }

        #endregion

        #region Scr_ValueChange
        /// <summary>
        /// Ignores changes made by code while the guard is set. Jumps larger than one start or
        /// restart scrolltimer, so only the last jump reloads. Fractional steps move one row,
        /// loading more rows at either edge. A change of exactly 1 or -1 matches no branch.
        /// </summary>
        private void Scr_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isGridProcessKey || TableSource.Rows.Count <= 0)
            {
                return;
            }
            if (schGrid.ActiveRecord == null || schGrid.ActiveRecord.RecordType != RecordType.DataRecord)
            {
                schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
            }
            double first = 0;
            double last = 0;
            double current = 0;
            double.TryParse(TableSource.Rows[0]["row_number"].ToString(), out first);
            double.TryParse(TableSource.Rows[TableSource.Rows.Count - 1]["row_number"].ToString(), out last);
            double.TryParse(((schGrid.ActiveRecord as DataRecord).DataItem as DataRowView)["row_number"].ToString(), out current);
            double iDffrent = e.NewValue - e.OldValue;

            if (iDffrent > 1 || iDffrent < -1)
            {
                if (scrolltimer.IsEnabled)
                {
                    scrolltimer.Stop();
                    scrolltimer.Start();
                }
                else
                {
                    scrolltimer.Start();
                }
            }
            else if (iDffrent > 0 && iDffrent < 1)
            {
                int rowIndex = (schGrid.ActiveRecord as DataRecord).Index;

                // At the last loaded record, the same trimming and appending as the Down key:
                // current 50 with nRow 10 drops rows up to 38 and adds rows 51 to 60. The next
                // record is then activated in the queued step.
                if (rowIndex == schGrid.Records.Count - 1)
                {
                    if (current < Scr.Maximum)
                    {
                        isGridProcessKey = true;
                        var oldRecords = TableSource.Select(string.Format("row_number<={0}", current - nRow - 2));
                        foreach (DataRow row in oldRecords)
                        {
                            TableSource.Rows.Remove(row);
                        }

                        DataTable frame = FrameLoader.GetFrame(current + 1, nRow);
                        TableSource.Merge(frame);
                        frame.Clear();
                        frame.Dispose();

                        schGrid.ScrollInfo.PageUp();

                        schGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                    (Action)(() =>
                                                    {
                                                        try
                                                        {
                                                            double iCounter = schGrid.ActiveRecord.Index + 1;
                                                            schGrid.ActiveRecord = schGrid.Records[(int)iCounter] as DataRecord;
                                                            isGridProcessKey = false;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            SmErrorLib.ErrorLog.CatchMessage(ex);
                                                        }
                                                    }));
                    }
                }
                else
                {
                    // Inside the window it activates the next record and replaces the fractional
                    // value with that record's row_number; the guard keeps this from re-entering.
                    isGridProcessKey = true;
                    schGrid.ActiveRecord = schGrid.Records[rowIndex + 1] as DataRecord;
                    Scr.Value = double.Parse(((schGrid.Records[rowIndex + 1] as DataRecord).DataItem as DataRowView)["row_number"].ToString());
                    isGridProcessKey = false;
                }
            }
            else if (iDffrent < 0 && iDffrent > -1)
            {
                int rowIndex = (schGrid.ActiveRecord as DataRecord).Index;
                // At the first loaded record it loads the rows just above. Current 31 with nRow 10
                // gives nTop 21: rows 41 and above are removed, rows 21 to 30 are inserted, and
                // NewStt 9 activates row 30.
                if (rowIndex == 0)
                {
                    if (current > 0)
                    {
                        isGridProcessKey = true;
                        nTop = Math.Max(1, current - nRow);
                        var oldRecords = TableSource.Select("row_number >=" + (current + nRow).ToString());
                        foreach (DataRow row in oldRecords)
                        {
                            TableSource.Rows.Remove(row);
                        }
                        DataTable frame = FrameLoader.GetFrame(nTop, current - nTop);
                        int NewStt = frame.Rows.Count - 1;
                        for (int i = frame.Rows.Count - 1; i >= 0; i--)
                        {
                            DataRow newRow = TableSource.NewRow();
                            newRow.ItemArray = frame.Rows[i].ItemArray;
                            TableSource.Rows.InsertAt(newRow, 0);
                        }
                        frame.Clear();
                        frame.Dispose();

                        schGrid.ScrollInfo.PageDown();

                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                    (Action)(() =>
                                                    {
                                                        try
                                                        {
                                                            schGrid.ActiveRecord = schGrid.Records[Math.Max(0, NewStt)] as DataRecord;
                                                            isGridProcessKey = false;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            SmErrorLib.ErrorLog.CatchMessage(ex);
                                                        }
                                                    }));
                    }
                }
                else
                {
                    isGridProcessKey = true;
                    Scr.Value = double.Parse(((schGrid.Records[rowIndex - 1] as DataRecord).DataItem as DataRowView)["row_number"].ToString());
                    schGrid.ActiveRecord = schGrid.Records[rowIndex - 1] as DataRecord;
                    isGridProcessKey = false;
                }
            }
        }
        #endregion

        #region createColumnShow

        /// <summary>
        /// Rebuilds the grid's only field layout from ListFieldsShow. An entry without ':' becomes
        /// a plain field. In an entry with ':' the first part is the column and later parts are
        /// options: flags (E, D, N, N0, N1, NE, IV, HR, HL, HC, or a width) or key=value pairs (H
        /// for the label, F for decimals). For example "ma_kh:100:H=Code" gives field ma_kh, 100
        /// wide, labelled Code. Errors are logged and may leave a partial layout.
        /// </summary>
        private void createColumnShow()
        {
            try
            {
                if (ListFieldsShow.Count() > 0)
                {
                    fieldsName = new string[ListFieldsShow.Count()];
                    schGrid.FieldLayouts.Clear();
                    FieldLayout newFreeItem = new FieldLayout();
                    ListNameFieldShow = new string[ListFieldsShow.Count()];
                    for (int i = 0; i < ListFieldsShow.Count(); i++)
                    {
                        // format: field1:size:type:display
                        //         field2.:350:S
                        if (ListFieldsShow[i].Contains(":"))
                        {
                            string[] cell = null;
                            cell = ListFieldsShow[i].Trim().Split(':');
                            fieldsName[i] = cell[0].Trim();
                            ListNameFieldShow[i] = "[" + cell[0].Trim() + "]";
                            Field field_k = new Field()
                            {
                                Name = cell[0].Trim()
                            };
                            // Every parsed field is capped at 480 pixels, even if a larger width
                            // option follows.
                            field_k.Settings.CellMaxWidth = 480;
                            for (int j = 1; j <= cell.Length - 1; j++)
                            {
                                if (cell[j].IndexOf('=') < 0)
                                {
                                    switch (cell[j].Trim().ToUpper())
                                    {
                                        case "E":
                                            field_k.Settings.AllowEdit = true;
                                            break;
                                        case "D":
                                            field_k.Settings.EditorType = typeof(DateTextBox);
                                            break;
                                        case "N":
                                            field_k.Settings.EditorType = typeof(NumericTextBox);
                                            break;
                                        case "N0":
                                            // N0 takes its display format from the option
                                            // M_IP_TIEN and its mask decimals from
                                            // GetFormatDecimal. A format of "#,##0.00" gives the
                                            // mask "{double:-16.2}". Tag keeps a "{0:format}"
                                            // string.
                                            string format1 = (string)Sys.Option["M_IP_TIEN"];
                                            if (cell[j].ToUpper().Contains(":I0"))
                                            {
                                                format1 += ";#";
                                            }
                                            Style newStyle0 = new Style(typeof(Infragistics.Windows.Editors.XamNumericEditor));
                                            Setter newSetter0 = new Setter(Infragistics.Windows.Editors.ValueEditor.FormatProperty, format1);
                                            Setter newSetter0_1 = new Setter(Infragistics.Windows.Editors.ValueEditor.FormatProviderProperty,
                                                Thread.CurrentThread.CurrentCulture);
                                            string mask = "{" +
                                                string.Format("double:-16.{0}", GetFormatDecimal((string)Sys.Option["M_IP_TIEN"])) + "}";
                                            Style newMask0 = new Style(typeof(Infragistics.Windows.Editors.XamNumericEditor));
                                            Setter newMaskSetter0 = new Setter(Infragistics.Windows.Editors.XamMaskedEditor.MaskProperty, mask);
                                            newStyle0.Setters.Add(newMaskSetter0);
                                            newStyle0.Setters.Add(newSetter0);
                                            newStyle0.Setters.Add(newSetter0_1);

                                            field_k.Settings.EditorStyle = newStyle0;
                                            field_k.Tag = "{" + string.Format("0:{0}", (string)Sys.Option["M_IP_TIEN"]) + "}";
                                            field_k.Settings.AllowSummaries = true;

                                            break;
                                        case "N1":
                                            // Same as N0, but driven by the option M_IP_TIEN_NT.
                                            string format2 = (string)Sys.Option["M_IP_TIEN_NT"];
                                            if (cell[j].ToUpper().Contains(":I0"))
                                            {
                                                format2 += ";#";
                                            }
                                            Style newStyle1 = new Style(typeof(Infragistics.Windows.Editors.XamNumericEditor));
                                            Setter newSetter1 = new Setter(Infragistics.Windows.Editors.ValueEditor.FormatProperty, format2);
                                            Setter newSetter1_1 = new Setter(Infragistics.Windows.Editors.ValueEditor.FormatProviderProperty,
                                                Thread.CurrentThread.CurrentCulture);
                                            string mask1 = "{" +
                                                string.Format("double:-16.{0}", GetFormatDecimal((string)Sys.Option["M_IP_TIEN_NT"])) + "}";
                                            Setter newMaskSetter1 = new Setter(Infragistics.Windows.Editors.XamMaskedEditor.MaskProperty, mask1);
                                            newStyle1.Setters.Add(newSetter1);
                                            newStyle1.Setters.Add(newMaskSetter1);
                                            newStyle1.Setters.Add(newSetter1_1);

                                            field_k.Settings.EditorStyle = newStyle1;
                                            field_k.Tag = "{" + string.Format("0:{0}", (string)Sys.Option["M_IP_TIEN_NT"]) + "}";
                                            field_k.Settings.AllowSummaries = true;
                                            break;
                                        case "NE":
                                            field_k.Settings.EditorType = typeof(ExRateTextBox);
                                            break;
                                        case "IV":
                                            field_k.Visibility = Visibility.Collapsed;
                                            break;
                                        case "HR": // Hide cell right align
                                            // HR, HL and HC each replace the editor style with a
                                            // read-only text editor aligned right, left or centre;
                                            // a later option that sets EditorStyle replaces it
                                            // again.
                                            field_k.Settings.EditorStyle = new Style(typeof(Infragistics.Windows.Editors.XamTextEditor));
                                            Setter cellSetter = new Setter(Infragistics.Windows.Editors.ValueEditor.IsReadOnlyProperty, true);
                                            field_k.Settings.EditorStyle.Setters.Add(cellSetter);
                                            cellSetter = new Setter(Infragistics.Windows.Editors.ValueEditor.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Right);
                                            field_k.Settings.EditorStyle.Setters.Add(cellSetter);
                                            cellSetter = new Setter(Infragistics.Windows.Editors.ValueEditor.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Right);
                                            field_k.Settings.EditorStyle.Setters.Add(cellSetter);
                                            break;
                                        case "HL": // Hide cell left align
                                            field_k.Settings.EditorStyle = new Style(typeof(Infragistics.Windows.Editors.XamTextEditor));
                                            cellSetter = new Setter(Infragistics.Windows.Editors.ValueEditor.IsReadOnlyProperty, true);
                                            field_k.Settings.EditorStyle.Setters.Add(cellSetter);
                                            cellSetter = new Setter(Infragistics.Windows.Editors.ValueEditor.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Left);
                                            field_k.Settings.EditorStyle.Setters.Add(cellSetter);
                                            cellSetter = new Setter(Infragistics.Windows.Editors.ValueEditor.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Left);
                                            field_k.Settings.EditorStyle.Setters.Add(cellSetter);
                                            break;
                                        case "HC": // Hide cell center align
                                            field_k.Settings.EditorStyle = new Style(typeof(Infragistics.Windows.Editors.XamTextEditor));
                                            cellSetter = new Setter(Infragistics.Windows.Editors.ValueEditor.IsReadOnlyProperty, true);
                                            field_k.Settings.EditorStyle.Setters.Add(cellSetter);
                                            cellSetter = new Setter(Infragistics.Windows.Editors.ValueEditor.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Center);
                                            field_k.Settings.EditorStyle.Setters.Add(cellSetter);
                                            cellSetter = new Setter(Infragistics.Windows.Editors.ValueEditor.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
                                            field_k.Settings.EditorStyle.Setters.Add(cellSetter);
                                            break;
                                        default:
                                            // Any other flag is read as a width; text that is not
                                            // a positive number is ignored, so unknown flags do
                                            // nothing.
                                            double colWidth = -1;
                                            double.TryParse(cell[j].ToString(), out colWidth);
                                            if (colWidth > 0)
                                            {
                                                field_k.Width = new FieldLength(Convert.ToDouble(colWidth));
                                            }
                                            break;
                                    }
                                }
                                else
                                {
                                    string[] opt = cell[j].Split('=');
                                    switch (opt[0].Trim().ToUpper())
                                    {
                                        case "H":
                                            field_k.Label = opt[1];
                                            break;
                                        // F=n sets an n-decimal mask and a "#,0" display pattern.
                                        // For example F=2 gives the mask "{double:-16.2}" and the
                                        // Tag "{0:#,0.00}", while F=0 or a non-number gives
                                        // "{double:-16.0}" and "{0:#,0}".
                                        case "F":
                                            string mask = "";
                                            string format = "";
                                            double Decimals = 0;
                                            double.TryParse(opt[1].Trim(), out Decimals);
                                            if (Decimals > 0)
                                            {
                                                mask = "{" + string.Format("double:-16.{0}", Decimals) + "}";
                                                format = ".";
                                                for (int n = 0; n < Decimals; n++)
                                                {
                                                    format += "0";
                                                }
                                                field_k.Tag = "{0:#,0" + format + "}";
                                            }
                                            else
                                            {
                                                mask = "{double:-16.0}";
                                                field_k.Tag = "{0:#,0}";
                                            }
                                            Style newStyle = new Style(typeof(Infragistics.Windows.Editors.XamNumericEditor));
                                            Setter newSetter = new Setter(Infragistics.Windows.Editors.XamMaskedEditor.MaskProperty, mask);
                                            Setter newSetter1 = new Setter(Infragistics.Windows.Editors.ValueEditor.FormatProviderProperty,
                                                Thread.CurrentThread.CurrentCulture);
                                            newStyle.Setters.Add(newSetter);
                                            newStyle.Setters.Add(newSetter1);
                                            field_k.Settings.EditorStyle = newStyle;
                                            break;
                                    }
                                }
                            }
                            newFreeItem.Fields.Add(field_k);
                        }
                        else
                        {
                            fieldsName[i] = ListFieldsShow[i];

                            ListNameFieldShow[i] = "[" + fieldsName[i].ToString() + "]";
                            Field field = new Field(fieldsName[i].ToString());
                            newFreeItem.Fields.Add(field);
                        }
                    }
                    // Editing is turned off for the whole grid after the layout is added; only
                    // fields flagged E carry their own AllowEdit.
                    schGrid.FieldLayouts.Add(newFreeItem);
                    schGrid.FieldSettings.AllowEdit = false;
                    schGrid.FieldSettings.LabelTextAlignment = TextAlignment.Center;
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        #endregion

        #region btnSearch_PreviewGotKeyboardFocus

        /// <summary>
        /// The View, Add, Copy and Edit buttons take focus only by Tab. For a click, marking the
        /// preview focus event handled cancels the focus change and focus goes back to the grid, so
        /// UserControl_PreviewLostKeyboardFocus does not validate.
        /// </summary>
        private void btnSearch_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!Keyboard.IsKeyDown(Key.Tab))
            {
                e.Handled = true;
                schGrid.Focus();
            }
        }
        #endregion

        #region BtnSua_Click

        /// <summary>
        /// The built-in edit needs update permission on a menu whose procedure equals the first
        /// part of f3, and an active record that CheckExistData still finds. It passes the key
        /// values joined with ';' to the module, reloads the current window from nTop and
        /// re-selects the same index, copying it into the text.
        /// </summary>
        private void BtnSua_Click(object sender, RoutedEventArgs e)
        {
            if (BtnSuaClick != null)
            {
                BtnSuaClick(sender, e);
                return;
            }
            #region [Update]
            if (Listinfo != null)
            {
                string fuctionName = Listinfo["f3"].ToString().Trim().Split(';')[0];
                DataView finds = StartupBase.SysObj.CommandInfo.DefaultView;
                finds.Sort = "procedure";
                // FindRows only works on the sorted column, so the view's sort is set to procedure
                // first.
                DataRowView[] findResults = finds.FindRows(fuctionName);

                // Check permission
                bool ok = false;
                foreach (DataRowView drv in findResults)
                {
                    string menu_id = drv["menu_id"].ToString();
                    if (CheckPermission(StartupBase.SysObj, ActionTask.Update, menu_id))
                    {
                        ok = true;
                        break;
                    }
                }
                if (!ok)
                {
                    ExMessageBox.Show(-22, StartupBase.SysObj, "Không có quyền sửa trong mục này!", "",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (schGrid.ActiveRecord != null)
                {
                    if (CheckExistData())
                    {
                        if (!FieldKey.Equals(""))
                        {
                            string IdValues = "";
                            // A key column missing from the grid table only shows a message; that
                            // value is left out, and IdValues holds only the keys that were found.
                            foreach (string id_field in FieldKey.Split(';'))
                            {
                                if (!(schGrid.DataSource as DataView).Table.Columns.Contains(id_field.Trim()))
                                {
                                    MessageBox.Show(string.Format("Khai bao thieu cot [{0}] field trong danh muc danh muc", id_field));
                                }
                                else
                                {
                                    IdValues += (string.IsNullOrEmpty(IdValues)
                                                    ? ""
                                                    : ";"
                                                 ) + (schGrid.ActiveRecord as DataRecord).Cells[id_field.Trim()].Value.ToString().Trim();
                                }
                            }
                            object[] parameters = new object[] { StartupBase.SysObj, ActionTask.Update,
                                                         IdValues};
                            IsShowGrid = false;
                            int iRec = schGrid.ActiveRecord.Index;
                            object r = CallModule(Listinfo["f3"].ToString(), parameters);
                            TableSource.Clear();
                            if (nTop == 0)
                            {
                                nTop = 1;
                            }
                            DataTable table = FrameLoader.GetFrame(nTop, nRow);
                            TableSource.Merge(table);

                            table.Clear();
                            table.Dispose();

                            RefreshData();

                            if (schGrid.Records.Count > iRec)
                            {
                                schGrid.ActiveRecord = schGrid.Records[iRec];
                                schGrid.Focus();
                                EnterValueTextbox();
                            }
                            // IsEditChanged true stores "\n" in OldValue, so the field then counts
                            // as changed whenever its text is non-empty.
                            IsDataChanged = IsEditChanged;
                            IsShowGrid = true;


                        }
                    }
                    else
                    {
                        ExMessageBox.Show(-5, StartupBase.SysObj, "Mã không tồn tại!", "",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                        SearchDataMain(false);
                    }

                }
                else
                {
                    ExMessageBox.Show(-15, StartupBase.SysObj, "Vui lòng chọn dòng sẽ sửa!", "",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    (Action)(() =>
                    {
                        IsFocus = true;
                    }));
                }

                // Queued for after the module call: focus passes through the text box to the grid,
                // and the popup reopens.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                (Action)(() =>
                {
                    TextInOutput.Focus();
                    schGrid.Focus();
                    IsShowGrid = true;
                }));
                e.Handled = true;
            }
            #endregion
        }
        #endregion

        #region BtnChon_Click

        /// <summary>
        /// Copies the active row into the text, returns focus and closes the popup before raising
        /// btnSearchChonaClick; with no active record nothing happens.
        /// </summary>
        private void btnSearchChon_Click(object sender, RoutedEventArgs e)
        {
            if (schGrid.ActiveRecord != null)
            {
                EnterValueTextbox();
                TextInOutput.Focus();
                EditLookupMode(false);

                if (btnSearchChonaClick != null)
                    btnSearchChonaClick(sender, e);
            }
        }

        #endregion

        #region btnSearchCalLot_Click

        /// <summary>
        /// Posts a "CallLot" message carrying this control, then re-runs the search at Background
        /// priority so the grid reflects whatever the message's receivers changed.
        /// </summary>
        private void btnSearchCalLot_Click(object sender, RoutedEventArgs e)
        {
            ActionMessage.Post("CallLot", new object[] { this });

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                SearchDataMain(false);
            }), DispatcherPriority.Background);
        }

        #endregion

        #region btnSearchField_Click

        /// <summary>
        /// Opens the catalogue definition itself through the f3 command of the "dmdm" catalogue,
        /// passing this catalogue's id and ma_dm joined with ';'. Afterwards the control is
        /// reloaded and searched again, with autocomplete selection for style 1.
        /// </summary>
        private void btnSearchField_Click(object sender, RoutedEventArgs e)
        {
            if (Listinfo != null)
            {
                DataRow finfo = StartupBase.SysObj.GetDmdmInfo("dmdm").Rows[0];
                object[] parameters = new object[] { StartupBase.SysObj, ActionTask.Update,
                                                     Listinfo["id"].ToString().Trim()+";"+Listinfo["ma_dm"].ToString().Trim()};
                IsShowGrid = false;
                CallModule(finfo["f3"].ToString(), parameters);
                ReLoadControl(true);
                if (ShowStyle == 1)
                {
                    SearchDataMain(true);
                }
                else
                {
                    SearchDataMain(false);
                }
                IsShowGrid = true;
            }
        }

        #endregion

        #region CheckPermission

        /// <summary>
        /// Admins pass every check. Other users pass when the menu id appears in the '/'-separated
        /// role list for the action: add and copy use r_add, update uses r_edit, delete uses r_del,
        /// and open uses r_read. For example r_edit "10/12/15" allows menu "12" but not "1".
        /// </summary>
        bool CheckPermission(SysObject sysObj, ActionTask currActionTask, string menu_id)
        {
            List<string> roles = null;
            switch (currActionTask)
            {
                case ActionTask.Add:
                case ActionTask.Copy:
                    roles = new List<string>(sysObj.UserInfo.Rows[0]["r_add"].ToString().Split('/'));
                    break;
                case ActionTask.Update:
                    roles = new List<string>(sysObj.UserInfo.Rows[0]["r_edit"].ToString().Split('/'));
                    break;
                case ActionTask.Delete:
                    roles = new List<string>(sysObj.UserInfo.Rows[0]["r_del"].ToString().Split('/'));
                    break;
                case ActionTask.Open:
                    roles = new List<string>(sysObj.UserInfo.Rows[0]["r_read"].ToString().Split('/'));
                    break;
            }
            return sysObj.UserInfo.Rows[0]["is_admin"].ToString() == "1"
                    || roles.Contains(menu_id);
        }

        #endregion

        #region btnSearchXem_Click

        /// <summary>
        /// Like the Edit button but with open permission and the f2 command. No external override
        /// event exists, and after the module returns the active row is copied into the text.
        /// </summary>
        private void btnSearchXem_Click(object sender, RoutedEventArgs e)
        {
            #region [Open]
            try
            {
                if (Listinfo != null)
                {
                    string fuctionName = Listinfo["f2"].ToString().Trim().Split(';')[0];
                    DataView finds = StartupBase.SysObj.CommandInfo.DefaultView;
                    finds.Sort = "procedure";
                    DataRowView[] findResults = finds.FindRows(fuctionName);

                    // Check permission
                    bool ok = false;
                    foreach (DataRowView drv in findResults)
                    {
                        string menu_id = drv["menu_id"].ToString();
                        if (CheckPermission(StartupBase.SysObj, ActionTask.Open, menu_id))
                        {
                            ok = true;
                            break;
                        }
                    }
                    if (!ok)
                    {
                        ExMessageBox.Show(-21, StartupBase.SysObj, "Không có quyền xem trong mục này!", "",
                                    MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    if (schGrid.ActiveRecord != null)
                    {
                        if (CheckExistData())
                        {
                            if (!FieldKey.Equals(""))
                            {
                                string IdValues = "";
                                foreach (string id_field in FieldKey.Split(';'))
                                {
                                    if (!(schGrid.DataSource as DataView).Table.Columns.Contains(id_field.Trim()))
                                    {
                                        MessageBox.Show(string.Format("Khai bao thieu cot [{0}] field trong danh muc danh muc", id_field));
                                    }
                                    else
                                    {
                                        IdValues += (string.IsNullOrEmpty(IdValues)
                                                        ? ""
                                                        : ";"
                                                     ) + (schGrid.ActiveRecord as DataRecord).Cells[id_field.Trim()].Value.ToString().Trim();
                                    }
                                }
                                object[] parameters = new object[] { StartupBase.SysObj, ActionTask.Open,
                                                         IdValues};
                                IsShowGrid = false;
                                CallModule(Listinfo["f2"].ToString(), parameters);
                                EnterValueTextbox();
                                IsShowGrid = true;
                             
                            }
                        }
                        else
                        {
                            ExMessageBox.Show(-20, StartupBase.SysObj, "Mã không tồn tại!", "",
                                        MessageBoxButton.OK, MessageBoxImage.Information);
                            SearchDataMain(false);
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(-25, StartupBase.SysObj, "Vui lòng chọn dòng sẽ xem!", "",
                                        MessageBoxButton.OK, MessageBoxImage.Information);
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        (Action)(() =>
                        {
                            IsFocus = true;
                        }));
                    }
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    (Action)(() =>
                    {
                        TextInOutput.Focus();
                        schGrid.Focus();
                        IsShowGrid = true;
                    }));
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            #endregion
        }
        #endregion

        #region BtnThem_Click

        /// <summary>
        /// Needs add permission on the f4 command. An active record is optional and its keys, when
        /// present, are passed as a template. If the module returns a DataTable with rows, the text
        /// becomes its first row's value and a debounced search is scheduled so the new row appears
        /// in the grid.
        /// </summary>
        private void BtnThem_Click(object sender, RoutedEventArgs e)
        {
            if (BtnThemClick != null)
            {
                BtnThemClick(sender, e);
                return;
            }

            #region [Add]
            if (Listinfo != null)
            {
                string fuctionName = Listinfo["f4"].ToString().Trim().Split(';')[0];
                DataView finds = StartupBase.SysObj.CommandInfo.DefaultView;
                finds.Sort = "procedure";
                DataRowView[] findResults = finds.FindRows(fuctionName);

                // Check permission
                bool ok = false;
                foreach (DataRowView drv in findResults)
                {
                    string menu_id = drv["menu_id"].ToString();
                    if (CheckPermission(StartupBase.SysObj, ActionTask.Add, menu_id))
                    {
                        ok = true;
                        break;
                    }
                }
                if (!ok)
                {
                    ExMessageBox.Show(-24, StartupBase.SysObj, "Không có quyền thêm mới trong mục này!", "",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                string IdValues = "";
                if (schGrid.ActiveRecord != null)
                {
                    foreach (string id_field in FieldKey.Split(';'))
                    {
                        if (!(schGrid.DataSource as DataView).Table.Columns.Contains(id_field.Trim()))
                        {
                            MessageBox.Show(string.Format("Khai bao thieu cot [{0}] field trong danh muc danh muc", id_field));
                        }
                        else
                        {
                            IdValues += (string.IsNullOrEmpty(IdValues)
                                            ? ""
                                            : ";"
                                         ) + (schGrid.ActiveRecord as DataRecord).Cells[id_field.Trim()].Value.ToString().Trim();
                        }
                    }
                }
                object[] parameters = new object[] { StartupBase.SysObj, ActionTask.Add, IdValues };
                IsShowGrid = false;

                object result = CallModule(Listinfo["f4"].ToString(), parameters);
                if (result != null)
                {
                    DataTable rTable = result as DataTable;
                    if (rTable.Rows.Count > 0)
                    {
                        Text = rTable.Rows[0][FieldValue].ToString().Trim();

                        stimer.Stop();
                        stimer.Tick -= new EventHandler(backSearch_Tick);
                        stimer.Tick -= new EventHandler(inputSearch_Tick);
                        stimer.Tick += new EventHandler(inputSearch_Tick);
                        stimer.Start();
                        schGrid.Focus();

                    }
                }
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                (Action)(() =>
                {
                    TextInOutput.Focus();
                    schGrid.Focus();
                    IsShowGrid = true;
                }));
                e.Handled = true;
            }
            #endregion
        }
        #endregion

        #region btnSearchCopy_Click

        /// <summary>
        /// Like Add but with the ctrl_f4 command and copy permission. It requires an active record
        /// that still exists, and it reopens the popup directly instead of through a queued step.
        /// </summary>
        private void btnSearchCopy_Click(object sender, RoutedEventArgs e)
        {
            if (BtnCopyClick != null)
            {
                BtnCopyClick(sender, e);
                return;
            }
            #region [Copy]

            if (Listinfo != null)
            {
                string fuctionName = Listinfo["ctrl_f4"].ToString().Trim().Split(';')[0];
                DataView finds = StartupBase.SysObj.CommandInfo.DefaultView;
                finds.Sort = "procedure";
                DataRowView[] findResults = finds.FindRows(fuctionName);

                // Check permission
                bool ok = false;
                foreach (DataRowView drv in findResults)
                {
                    string menu_id = drv["menu_id"].ToString();
                    if (CheckPermission(StartupBase.SysObj, ActionTask.Copy, menu_id))
                    {
                        ok = true;
                        break;
                    }
                }
                if (!ok)
                {
                    ExMessageBox.Show(-23, StartupBase.SysObj, "Không có quyền sao chép trong mục này!", "",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (schGrid.ActiveRecord != null)
                {
                    if (CheckExistData())
                    {
                        string IdValues = "";
                        foreach (string id_field in FieldKey.Split(';'))
                        {
                            if (!(schGrid.DataSource as DataView).Table.Columns.Contains(id_field.Trim()))
                            {
                                MessageBox.Show(string.Format("Khai bao thieu cot [{0}] field trong danh muc danh muc", id_field));
                            }
                            else
                            {
                                IdValues += (string.IsNullOrEmpty(IdValues)
                                                ? ""
                                                : ";"
                                             ) + (schGrid.ActiveRecord as DataRecord).Cells[id_field.Trim()].Value.ToString().Trim();
                            }
                        }
                        object[] parameters = new object[] { StartupBase.SysObj, ActionTask.Copy,
                                                             IdValues };
                        IsShowGrid = false;
                        object result = CallModule(Listinfo["ctrl_f4"].ToString(), parameters);
                        if (result != null)
                        {
                            DataTable rTable = result as DataTable;
                            if (rTable.Rows.Count > 0)
                            {
                                Text = rTable.Rows[0][FieldValue].ToString().Trim();

                                stimer.Stop();
                                stimer.Tick -= new EventHandler(backSearch_Tick);
                                stimer.Tick -= new EventHandler(inputSearch_Tick);
                                stimer.Tick += new EventHandler(inputSearch_Tick);
                                stimer.Start();
                                schGrid.Focus();
                            }
                        }
                        IsShowGrid = true;
                    }
                    else
                    {
                        ExMessageBox.Show(-5, StartupBase.SysObj, "Mã không tồn tại!", "",
                                    MessageBoxButton.OK, MessageBoxImage.Information);
                        SearchDataMain(false);
                    }

                }
                else
                {
                    ExMessageBox.Show(-16, StartupBase.SysObj, "Vui lòng chọn dòng sẽ sao chép!", "",
                                    MessageBoxButton.OK, MessageBoxImage.Information);

                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    (Action)(() =>
                    {
                        IsFocus = true;
                    }));
                }

                e.Handled = true;
            }
            #endregion
        }
        #endregion

        #region CallModule

        /// <summary>
        /// Expects "file;Type;Method". It synchronises the file and its .xml message file, loads
        /// the assembly from the startup path (adding a trailing backslash when needed), creates
        /// the type and invokes the method. While the method runs, StartupBase.Namespace holds the
        /// file name without ".exe": "Abc.exe;..." gives "Abc". Failures are logged and return
        /// null.
        /// </summary>
        object CallModule(string StrExecute, object[] parameters)
        {
            try
            {
                string xPath_StartUp = StartupBase.SysObj.M_StartUp_Path;
                string[] parPath = StrExecute.Split(';');

                xPath_StartUp += xPath_StartUp.Substring(xPath_StartUp.Length - 1, 1) == @"\"
                        ? ""
                        : @"\";
                StartupBase.SysObj.SynchroFile(".", parPath[0].Trim());
                StartupBase.SysObj.SynchroFile(@".\Lang\Message", parPath[0].Replace(".exe", ".xml"));
                Assembly asm = Assembly.LoadFile(xPath_StartUp + parPath[0]);
                Type t = asm.GetType(parPath[1]);
                MethodInfo mi = t.GetMethod(parPath[2]);
                object o = Activator.CreateInstance(t);

                #region [Setting Browse Union Data union table]

                // When the catalogue has a browse_option value, the module's
                // Extend_oBrowse_SetProperties, if present, gets SysObj, the action and that value
                // before the main call; errors here are ignored.
                try
                {
                    if (Listinfo.Table.Columns.Contains("browse_option") &&
                        Listinfo["browse_option"].ToString().Trim() != "")
                    {
                        MethodInfo methodExtend = t.GetMethod("Extend_oBrowse_SetProperties");
                        if (methodExtend != null)
                        {
                            methodExtend.Invoke(o, new[] { StartupBase.SysObj, parameters[1], Listinfo["browse_option"] });
                        }
                    }
                }
                catch (Exception)
                {

                }

                #endregion

                string StartupBackup = StartupBase.Namespace;
                StartupBase.Namespace = parPath[0].Replace(".exe", "");
                object r = mi.Invoke(o, parameters);
                StartupBase.Namespace = StartupBackup;
                return r;

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return null;
        }
        #endregion

        #region CheckExistData

        /// <summary>
        /// Builds an equality condition on every key column from the active record's cells, for
        /// example "ma_kh='A''1' and ma_kho='K1'" with quotes doubled. It returns true when the
        /// single-row lookup finds a row. It returns false when no data record is active.
        /// </summary>
        public bool CheckExistData()
        {
            bool exist = false;
            if (schGrid.ActiveRecord != null &&
                schGrid.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                DataRecord drV = (schGrid.ActiveRecord as DataRecord);
                string[] ColNames = FieldKey.Split(';');
                string attrKey = string.Empty;

                string ColName = "";
                foreach (string colnm in ColNames)
                {
                    ColName += (ColName == "" ? "" : " and ") + colnm.Trim() + "='" + drV.Cells[colnm.Trim()].Value.ToString().Replace("'", "''") + "'";
                }

                string orderby = Listinfo["order"].ToString();
                orderby = orderby.Replace(';', ',');
                if (FrameLoaderTemp == null)
                {
                    FrameLoaderTemp = new FrameBrowseProvider(StartupBase.SysObj, SQLTableName, "*", orderby);
                }

                DataTable frame = FrameLoaderTemp.GetFrame(ColName, 1, 1);
                if (frame.Rows.Count > 0)
                {
                    exist = true;
                }
            }
            return exist;
        }
        #endregion

        #region ReloadData

        /// <summary>
        /// Reloads the grid around NewRow. The keys from FieldKey form the search condition, the
        /// catalogue filter is passed alongside, and the result replaces the window. Scr is reset
        /// to 1 and nTop becomes the first returned row_number. It assumes the search returns at
        /// least one row.
        /// </summary>
        public void ReloadData(DataRow NewRow)
        {
            //reload dữ liệu
            isGridProcessKey = true;
            TableSource.Clear();

            string[] ColNames = FieldKey.Split(';');
            string attrKey = string.Empty;

            string ColName = "";
            foreach (string colnm in ColNames)
            {
                ColName += (ColName == "" ? "" : " and ") + colnm.Trim() + "='" + NewRow[colnm.Trim()].ToString().Replace("'", "''") + "'";
            }

            DataTable frame = FrameLoader.SearchFrame(Listinfo["filter"].ToString(),
                ColName, nRow);
            TableSource.Merge(frame);
            Scr.Maximum = FrameLoader.GetRowCount();
            Scr.Value = 1;
            RefreshData();
            nTop = 0;
            isGridProcessKey = false;
            double.TryParse(frame.Rows[0]["row_number"].ToString(), out nTop);
            frame.Clear();
            frame.Dispose();
            if (TableSource.Rows.Count > 0)
            {
                schGrid.ActiveRecord = schGrid.Records[0];
            }
            isGridProcessKey = false;
        }

        #endregion

        #region Control_PreviewKeyUp

        /// <summary>
        /// Key-up handling by sender type. In the text box, styles 0 and 2 run debounced searches
        /// while in lookup mode and editable, and style 1 autocompletes. In the grid, Escape clears
        /// the text and searches again.
        /// </summary>
        private void Control_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (sender.ToString().Contains("JalroTra.TextBoxAutoComplete"))
                {
                    switch (ShowStyle)
                    {
                        case 0:
                        case 2:
                            if (!LookupMode || IsReadOnly)
                            {
                                break;
                            }
                            switch (e.Key)
                            {
                                // F5 reopens the popup without searching.
                                case Key.F5:
                                    TextInOutput.Background = txtBrush;
                                    EditLookupMode(true);
                                    break;
                                // Escape clears the text, reloads the full filtered list and opens
                                // the popup; for a non-empty result the first row becomes the
                                // match.
                                case Key.Escape:
                                    TextInOutput.Background = txtBrush;
                                    Text = "";
                                    SearchDataMain(false);
                                    IsShowGrid = true;
                                    if (TableSource != null && TableSource.Rows.Count > 0)
                                    {
                                        GetRowResult(0);
                                    }
                                    break;
                                // Back and Delete restart the 200 ms timer with backSearch_Tick,
                                // so only the last of a quick run of deletions triggers a search.
                                case Key.Back:
                                case Key.Delete:
                                    TextInOutput.Background = txtBrush;
                                    stimer.Stop();
                                    stimer.Tick -= new EventHandler(backSearch_Tick);
                                    stimer.Tick -= new EventHandler(inputSearch_Tick);
                                    stimer.Tick += new EventHandler(backSearch_Tick);
                                    stimer.Start();
                                    IsShowGrid = true;
                                    break;
                                // Each letter or digit restarts stimer with inputSearch_Tick, so
                                // the search runs 200 ms after the last key; other keys do not
                                // search.
                                default:
                                    if ((e.Key >= Key.D0 && e.Key <= Key.D9)
                                        || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                                        || (e.Key >= Key.A && e.Key <= Key.Z)
                                        )
                                    {
                                        TextInOutput.Background = txtBrush;
                                        stimer.Stop();
                                        stimer.Tick -= new EventHandler(backSearch_Tick);
                                        stimer.Tick -= new EventHandler(inputSearch_Tick);
                                        stimer.Tick += new EventHandler(inputSearch_Tick);
                                        stimer.Start();
                                    }
                                    break;
                            }
                            break;
                        // In style 1, Back or any other key that makes the text differ from the
                        // matched row's value clears or replaces the match. Other keys call
                        // SearchDataMain(true) for prefix autocomplete and raise ValueChanged;
                        // with no current match only Back can trigger a search.
                        case 1:
                            switch (e.Key)
                            {
                                case Key.Back:
                                    if (rowResult != null
                                        && !rowResult[FieldValue].ToString().Trim().Equals(TextInOutput.Text.Trim()))
                                    {
                                        rowResult = null;
                                        SearchDataMain(false);
                                    }
                                    break;
                                case Key.F5:
                                    EditLookupMode(true);
                                    break;
                                case Key.Escape:
                                    if (!IsReadOnly)
                                    {
                                        Text = "";
                                        rowResult = null;
                                    }
                                    break;
                                default:
                                    if (rowResult != null
                                        && !rowResult[FieldValue].ToString().Trim().Equals(TextInOutput.Text.Trim()))
                                    {
                                        SearchDataMain(true); // Only search from the grid box
                                        if (ValueChanged != null)
                                        {
                                            ValueChanged();
                                        }
                                    }
                                    break;

                            }
                            break;
                    }
                }
                // Grid Escape on an editable box clears the text, reloads the list and, for styles
                // 0 and 2, matches the first row before returning focus to the text box.
                if (sender.ToString().Contains("Infragistics.Windows.DataPresenter.XamDataGrid"))
                {
                    switch (e.Key)
                    {
                        case Key.Escape:
                            if (!IsReadOnly)
                            {
                                Text = "";
                                SearchDataMain(false);
                                if (TableSource != null && TableSource.Rows.Count > 0)
                                {
                                    if (ShowStyle == 0 || ShowStyle == 2)
                                    {
                                        GetRowResult(0);
                                    }
                                }
                                TextInOutput.Focus();
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        #endregion

        #region SearchInit
        public void SearchInit()
        {
            try
            {
                rowResult = null;


                if (TableSource == null || Listinfo == null)
                {
                    ReLoadControl(false);
                }

                if (Listinfo != null)
                {
                    if (!string.IsNullOrEmpty(TextInOutput.Text.Trim()))
                    {
                        if (!TextInOutput.Text.Trim().Equals(""))
                        {
                            if (AllowEmty || AllowWrong)
                            {
                                TextInOutput.Text = TextInOutput.Text.Trim();
                            }
                            string wherefield = string.Empty;
                            string wheres = GetFilter();
                            if (!string.IsNullOrEmpty(wheres))
                            {
                                wherefield = "(" + wheres + ") and ";
                            }
                            // The value is compared as an N'' literal with quotes doubled, so
                            // "O'Neil" becomes N'O''Neil'.
                            wherefield += FieldValue + " = N'" + TextInOutput.Text.Trim().Replace("'", "''") + "'";
                            string orderby = Listinfo["order"].ToString();
                            orderby = orderby.Replace(';', ',');
                            if (FrameLoaderTemp == null)
                            {
                                FrameLoaderTemp = new FrameBrowseProvider(StartupBase.SysObj, SQLTableName, "*", orderby);
                            }
                            DataTable frame = FrameLoaderTemp.GetFrame(wherefield, 1, 1);
                            if (frame.Rows.Count > 0)
                            {
                                if (FrameLoader != null)
                                {
                                    FrameLoader.SqlCmd.Parameters["@Filter"].Value = wherefield;
                                }
                                TableSource.Clear();
                                TableSource.Merge(frame);
                                RefreshData();
                                rowResult = frame.Rows[0];
                            }
                        }
                        else if (TableSource != null &&
                            TableSource.Rows.Count > 0)
                        {
                            GetRowResult(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        #region SearchDataMain

        /// <summary>
        /// Entry point for text-driven searches. It loads the search columns if needed and does
        /// nothing while there are none. Styles 0 and 2 always use SearchDataFirst. Style 1 uses it
        /// only with the popup open or without Selection, and otherwise uses the single-row prefix
        /// search.
        /// </summary>
        public void SearchDataMain(bool Selection)
        {
            if (ListFieldsSearch == null)
            {
                EditFieldsSearch();
            }
            if (ListFieldsSearch != null && ListFieldsSearch.Count() > 0)
            {
                if (TableSource == null || Listinfo == null)
                {
                    ReLoadControl(false);
                }

                if (TableSource != null)
                {
                    switch (ShowStyle)
                    {
                        case 0:
                        case 2:
                            SearchDataFirst(Selection);
                            break;
                        case 1:
                            if (IsShowGrid)
                            {
                                SearchDataFirst(Selection);
                            }
                            else
                            {
                                if (Selection)
                                {
                                    SearchDataSecond();
                                }
                                else
                                {
                                    SearchDataFirst(Selection);
                                }
                            }
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Loads the first window for the current text. Style 0 searches and always resets the
        /// scroll range, then takes the first row and, with Selection, fills in the match. Style 2
        /// resets scrolling and takes the first row only when something was found. An empty text
        /// loads the unfiltered window. For style 1 with non-empty text neither branch runs and the
        /// table is left as it is.
        /// </summary>
        private void SearchDataFirst(bool Selection)
        {
            try
            {
                string filter = GetFilter();
                if (!string.IsNullOrEmpty(TextInOutput.Text.Trim()))
                {
                    if (ShowStyle == 0)
                    {
                        string wheres = Sys.Func.GetLookupFilter(lookup_pos,
                            TextInOutput.Text.Trim().Replace("'", "''"), ListFieldsSearch);
                        if (!string.IsNullOrEmpty(filter))
                        {
                            wheres = "(" + filter + ") and (" + wheres + ")";
                        }
                        TableSource.Clear();
                        DataTable table = FrameLoader.GetFrame(wheres, 1, nRow);
                        TableSource.Merge(table);
                        table.Clear();
                        table.Dispose();

                        isGridProcessKey = true;
                        Scr.Maximum = FrameLoader.GetRowCount();
                        Scr.Value = 1;
                        RefreshData();
                        nTop = 0;
                        isGridProcessKey = false;

                        rowResult = null;
                        if (TableSource.Rows.Count > 0)
                        {
                            GetRowResult(0);
                            // SelectionLength is set to the number of characters beyond what was
                            // typed: typing "AB" with a match of "ABC12" gives 3.
                            if (Selection)
                            {
                                int cusorIndex = TextInOutput.Text.Trim().Length;
                                TextInOutput.Text = rowResult[FieldValue].ToString().Trim();
                                if (!TextInOutput.Text.Trim().Equals("") && cusorIndex < TextInOutput.Text.Length)
                                {
                                    TextInOutput.SelectionLength = TextInOutput.Text.Length - cusorIndex;
                                }
                            }

                        }
                    }
                    else if (ShowStyle == 2)
                    {
                        string wheres = Sys.Func.GetLookupFilter(lookup_pos,
                            TextInOutput.Text.Trim().Replace("'", "''"), ListFieldsSearch);
                        if (!string.IsNullOrEmpty(filter))
                        {
                            wheres = "(" + filter + ") and (" + wheres + ")";
                        }
                        TableSource.Clear();
                        DataTable table = FrameLoader.GetFrame(wheres, 1, nRow);
                        TableSource.Merge(table);
                        table.Clear();
                        table.Dispose();

                        rowResult = null;
                        if (TableSource.Rows.Count > 0)
                        {
                            isGridProcessKey = true;
                            Scr.Maximum = FrameLoader.GetRowCount();
                            Scr.Value = 1;
                            RefreshData();
                            nTop = 0;
                            isGridProcessKey = false;
                            GetRowResult(0);
                        }
                    }
                }
                else
                {
                    string where = string.Empty;
                    if (!string.IsNullOrEmpty(filter))
                    {
                        where = "(" + filter + ") and ";
                    }
                    where += "1=1";

                    TableSource.Clear();
                    DataTable table = FrameLoader.GetFrame(where, 1, nRow);
                    TableSource.Merge(table);
                    table.Clear();
                    table.Dispose();
                    if (TableSource.Rows.Count > 0)
                    {
                        isGridProcessKey = true;
                        Scr.Maximum = FrameLoader.GetRowCount();
                        Scr.Value = 1;
                        RefreshData();
                        nTop = 0;
                        isGridProcessKey = false;
                    }

                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Position code passed to Sys.Func.GetLookupFilter with the search text; it is "1" when no
        /// catalogue row is loaded.
        /// </summary>
        private string lookup_pos
        {
            get
            {
                if (Listinfo == null)
                    return "1";
                return Listinfo["lookup_pos"].ToString().Trim();
            }
        }

        /// <summary>
        /// Style 1 prefix search. It asks for one row whose value column starts with the text, for
        /// example "AB" becomes like N'AB%' plus the filter. If one row comes back it becomes the
        /// match and replaces the text; otherwise the match is cleared.
        /// </summary>
        private void SearchDataSecond()
        {
            try
            {
                if (Listinfo != null)
                {
                    string wheres = GetFilter();

                    string cmdText = FieldValue + " like N'" + TextInOutput.Text.Trim().Replace("'", "''") + "%'";
                    if (!string.IsNullOrEmpty(wheres))
                    {
                        cmdText += " and (" + wheres + ")";
                    }
                    TableSource.Clear();
                    DataTable frame = FrameLoader.GetFrame(cmdText, 1, 1);
                    TableSource.Merge(frame);

                    frame.Clear();
                    frame.Dispose();
                    if (TableSource.Rows.Count == 1)
                    {
                        GetRowResult(0);

                        int cusorIndex = TextInOutput.Text.Length;
                        TextInOutput.Text = rowResult[FieldValue].ToString().Trim();
                    }
                    else
                    {
                        rowResult = null;
                    }
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        #region CheckLostFocus
        /// <summary>
        /// Decides whether focus may leave. Only editable boxes of style 0 or 2 in lookup mode are
        /// checked. An empty text fails unless AllowEmty. An exact catalogue match loads that row
        /// and passes. Otherwise the text fails unless AllowWrong, or unless it equals the cached
        /// match's value. A null fieldsName skips the database check, and any exception counts as a
        /// pass.
        /// </summary>
        public bool CheckLostFocus()
        {
            try
            {
                if (ShowStyle == 0 || ShowStyle == 2)
                {
                    if (LookupMode && !IsReadOnly)
                    {
                        if (!AllowEmty
                            && string.IsNullOrEmpty(TextInOutput.Text.Trim()))
                        {
                            return false;
                        }
                        if (fieldsName != null && !string.IsNullOrEmpty(Text.Trim()))
                        {
                            if (Listinfo == null || SQLTableName == null)
                            {
                                ReLoadControl();
                            }
                            if (SQLTableName != null && !SQLTableName.Trim().Equals("")
                                && Listinfo != null)
                            {
                                string wheres = GetFilter();
                                string cmdText = string.Empty;
                                if (!string.IsNullOrEmpty(wheres))
                                {
                                    cmdText = "(" + wheres + ") and ";

                                }
                                cmdText += "(";
                                cmdText += FieldValue + " = N'" + TextInOutput.Text.Trim().Replace("'", "''") + "'";
                                cmdText += ")";
                                string orderby = Listinfo["order"].ToString();
                                orderby = orderby.Replace(';', ',');
                                if (FrameLoaderTemp == null)
                                {
                                    FrameLoaderTemp = new FrameBrowseProvider(StartupBase.SysObj, SQLTableName, "*", orderby);
                                }
                                DataTable frame = FrameLoaderTemp.GetFrame(cmdText, 1, 1);
                                if (frame.Rows.Count > 0)
                                {
                                    TableSource.Clear();
                                    TableSource.Merge(frame);
                                    return true;
                                }
                            }

                            if (!AllowWrong && rowResult == null)
                            {
                                return false;
                            }
                            // This comparison is case-sensitive and untrimmed on the row side,
                            // unlike the case-insensitive normalisation done when focus leaves.
                            if (!AllowWrong && !TextInOutput.Text.Trim().Equals(rowResult[FieldValue].ToString()))
                            {
                                return false;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return true;

        }
        #endregion

        #region CreateEvent

        /// <summary>
        /// Always removes both handlers first, so repeated calls never stack them; they are
        /// re-added only when lookup mode is requested.
        /// </summary>
        private void CreateEvent(bool lMode)
        {
            TextInOutput.TextChanged -= new TextChangedEventHandler(TextInOutput_TextChanged);
            schGrid.MouseDoubleClick -= new MouseButtonEventHandler(schGrid_MouseDoubleClick);
            if (lMode)
            {
                TextInOutput.TextChanged += new TextChangedEventHandler(TextInOutput_TextChanged);
                schGrid.MouseDoubleClick += new MouseButtonEventHandler(schGrid_MouseDoubleClick);
            }
        }
        #endregion

        #region EnterValueTextbox

        /// <summary>
        /// Commits the active grid record. It does nothing when the value column is not in the
        /// grid. AcceptChanges first commits any cell edits in the table; then the row is matched
        /// in the database and its value goes into Text. IsDataChanged compares the untrimmed old
        /// and new text.
        /// </summary>
        private void EnterValueTextbox()
        {
            DataRecord drV = (DataRecord)schGrid.ActiveRecord;
            if (drV == null)
                return;
            if (!schGrid.FieldLayouts[0].Fields.Any(x => x.Name == FieldValue))
                return;
            if (drV.Cells[FieldValue].Value != null)
            {
                (schGrid.DataSource as DataView).Table.AcceptChanges();
                GetRowResult(drV.Index);
                Text = drV.Cells[FieldValue].Value.ToString().Trim();
                IsDataChanged = OldValue != Text;
                if (ValueChanged != null)
                {
                    ValueChanged();
                }
            }
        }
        #endregion

        #region GetRowResult
        /// <summary>
        /// Finds the database row matching the loaded row at indexRow in the default view. It ANDs
        /// one condition per grid field except row_number. Dates become N'yyyyMMdd', decimals and
        /// doubles use '.' as the separator, other values become quoted N'' strings with quotes
        /// doubled, and nulls become IS NULL. For example: "[ma_kh] = N'A''1' AND [sl] = 2.5 AND
        /// [ghi_chu] IS NULL".
        /// </summary>
        public void GetRowResult(int indexRow)
        {
            try
            {
                string ColluomNameAndData = "";
                CultureInfo custom = CultureInfo.CreateSpecificCulture("en-En");//Wrong value with "vi-VN"
                custom.NumberFormat.NumberDecimalSeparator = ".";
                custom.NumberFormat.NumberGroupSeparator = ",";
                for (int i = 0; i < schGrid.FieldLayouts[0].Fields.Count; i++)
                {
                    Field tf = schGrid.FieldLayouts[0].Fields[i];
                    if (tf.Name.ToLower() == "row_number")
                    {
                        continue;
                    }
                    object val = TableSource.DefaultView[indexRow][schGrid.FieldLayouts[0].Fields[i].Name];
                    if (val != null && val != DBNull.Value)
                    {
                        if (val.GetType().Name.Equals("DateTime"))
                        {
                            ColluomNameAndData += "[" + tf.Name + "] = N'" + (val.ToString().Equals("") ? "" : string.Format("{0:yyyyMMdd}", (DateTime)val)) + "'";
                        }
                        else if (val.GetType().Name.Equals("Decimal")
                                 || val.GetType().Name.Equals("Int")
                                 || val.GetType().Name.Equals("Double")
                                 || val.GetType().Name.Equals("Float")
                                 )
                        {
                            if (val.ToString().Trim() == "")
                            {
                                val = "0";
                            }
                            ColluomNameAndData += "[" + tf.Name + "] = " + Convert.ToDecimal(val, custom).ToString(custom);
                        }
                        else
                        {
                            ColluomNameAndData += "[" + tf.Name + "] = N'" + val.ToString().Replace("'", "''") + "'";
                        }

                    }
                    else
                    {
                        ColluomNameAndData += "[" + tf.Name + "] IS NULL";
                    }
                    if (i != schGrid.FieldLayouts[0].Fields.Count - 1)
                    {
                        ColluomNameAndData += " AND ";
                    }
                }
                rowResult = FrameLoader.GetSQLValue(ColluomNameAndData);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        /// <summary>
        /// Double-clicking a row commits it like Enter, closes the popup, then raises DoubleClick.
        /// </summary>
        void schGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EnterValueTextbox();
            TextInOutput.Focus();
            EditLookupMode(false);

            if (DoubleClick != null)
            {
                DoubleClick(sender, e);
            }
        }

        /// <summary>
        /// Kiểm tra có nằm trong lưới XamDataGrid
        /// </summary>
        /// <returns></returns>
        private bool IsContainXamDataGrid()
        {
            // Walks up the visual tree until it finds a parent whose type name is
            // ControlHostEditor. As a side effect it records the owning XamDataGrid in
            // _gridParent, which Unloaded uses for its tab check.
            DependencyObject tmp = VisualTreeHelper.GetParent(this);
            bool test = false;

            while (tmp != null && !test)
            {
                if (tmp.GetType().Name.Equals("ControlHostEditor"))
                {
                    test = true;
                    CellValuePresenter cellpresenter = ControlFunction.GetCellValuePresenter(tmp as ControlHostEditor);
                    if (cellpresenter != null)
                    {
                        _gridParent = (cellpresenter.DataPresenter as XamDataGrid);
                    }
                }
                tmp = VisualTreeHelper.GetParent(tmp);
            }
            return test;
        }

        /// <summary>
        /// Returns the search grid of the AutoCompleteTextBox
        /// </summary>
        /// <returns>XamDataGrid</returns>
        public XamDataGrid GetXamDataGrid()
        {
            return this.schGrid;
        }

        /// <summary>
        /// Fixed read-only boxes pass focus to the next element. When the popup is already open
        /// nothing else happens. Otherwise OldValue is captured when focus comes from outside the
        /// control or from a direct call with null, and the text is matched again if it no longer
        /// equals the current match. The unit filter is refreshed, and the text is trimmed and
        /// selected unless ListID is empty or contains "dmqs".
        /// </summary>
        void TextInOutput_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Listinfo != null && Listinfo.RowState != DataRowState.Detached
                && IsDmFix && IsReadOnly)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                                            (Action)(() =>
                                            {
                                                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                                                UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;

                                                if (elementWithFocus != null)
                                                    elementWithFocus.MoveFocus(request);
                                            }));
                return;
            }
            if (IsShowGrid)
            {
                return;
            }
            if (!timer.IsEnabled)
            {
                timer.Start();
            }
            if ((e != null && e.OldFocus != null
                    && !ControlFunction.IsRelated(this, e.OldFocus as DependencyObject))
                || e == null)
            {
                OldValue = Text;
                IsDataChanged = false;
            }

            SetAllFocus();

            // Reading RowResult may already run SearchInit when nothing is cached, so a
            // mismatching text can be searched twice here.
            if (RowResult == null || !TextInOutput.Text.Trim().Equals(RowResult[FieldValue].ToString().Trim()))
            {
                SearchInit();
            }

            // The linked unit box may have changed while focus was elsewhere, so the unit
            // condition is rebuilt before the next search.
            AddFilterDvcs(); // Reload form after opened

            if (!IsReadOnly)
            {
                TextInOutput.Background = txtBrush;
                TextInOutput.Text = TextInOutput.Text.Trim();
            }
            if (PreviewGotFocus != null)
            {
                PreviewGotFocus(this, e);
            }
            if (string.IsNullOrEmpty(ListID) || ListID.ToLower().Contains("dmqs"))
            {
                return;
            }
            TextInOutput.SelectionStart = 0;
            TextInOutput.SelectionLength = TextInOutput.Text.Length;
        }

        /// <summary>
        /// Moving focus into any of the control's own parts is ignored. Otherwise CheckLostFocus
        /// decides. When the text is accepted, the popup closes, the match is tidied and
        /// PreviewLostFocus is raised. When it is rejected, the focus change is cancelled, the box
        /// turns red and focus is queued back into it.
        /// </summary>
        void UserControl_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

            try
            {
                DependencyObject LostFocusControl = (DependencyObject)e.NewFocus;

                if (LostFocusControl == null)
                {
                    return;
                }
                if (LostFocusControl == schGrid
                    || LostFocusControl == TextInOutput
                    || LostFocusControl == btnSearchThem
                    || LostFocusControl == btnSearchCopy
                    || LostFocusControl == btnSearchSua
                    || LostFocusControl == btnSearchChon
                    || LostFocusControl == btnSearchXem
                    || LostFocusControl == btnSearchField
                    || LostFocusControl == hprefresh
                    )
                {
                    return;
                }
                if (ControlFunction.IsRelated(schGrid, LostFocusControl))
                {
                    return;
                }

                if (CheckLostFocus())
                {
                    timer.Stop();
                    IsShowGrid = false;
                    if (IsContainXamDataGrid())
                    {
                        // Xóa background của text box amount khi ở trong lưới xem chứng từ
                        TextInOutput.Background = System.Windows.Media.Brushes.Transparent;
                    }
                    else
                    {
                        TextInOutput.Background = txtBrush;
                    }
                    if (AllowEmty
                        && string.IsNullOrEmpty(this.Text.Trim())
                        && TableSource != null)
                    {
                        #region [Clear rowResult]
                        rowResult = null; 
                        #endregion
                    }
                    // With AllowWrong, the match is cleared only when the text is not found in the
                    // loaded rows, so a free-text value carries no stale row.
                    if (AllowWrong && TableSource != null)
                    {
                        #region [Clear result nếu giá trị text không thuộc danh mục và rowResult != null]
                        string strWhere = FieldValue + " = '" + TextInOutput.Text.Trim().Replace("'", "''") + "'";
                        DataRow[] drResults = TableSource.Select(strWhere);
                        if (drResults.Count() == 0)
                        {
                            rowResult = null; // Clear only if record not found
                        } 
                        #endregion
                    }

                    #region [Kiểm tra giá trị cũ (OldValue) và hiện tại (Text) => IsDataChanged]
                    if (OldValue != null && !OldValue.Trim().Equals(Text.Trim()))
                    {
                        IsDataChanged = true;
                    } 
                    #endregion

                    #region [Kiểm tra giá trị text tìm đựoc có thuộc danh mục không]
                    // A match that differs only in case or spaces rewrites the text to the stored
                    // form, so "abc" becomes "ABC"; both branches assign the same value.
                    if (rowResult != null
                           && Text.Trim().ToLower().Equals(rowResult[FieldValue].ToString().Trim().ToLower()))
                    {
                        // Hiển thị giá trị gần giống nhất có thể chấp nhận được.
                        if (AllowEmty || AllowWrong)
                        {

                            Text = rowResult[FieldValue].ToString().Trim();
                        }
                        else
                        {
                            Text = rowResult[FieldValue].ToString().Trim();
                        }
                    }
                    #endregion

                    // Focus moving to a BasicGridView leaves the popup state unchanged; any other
                    // target closes it.
                    if (!LostFocusControl.GetType().Equals(typeof(BasicGridView)))
                    {
                        EditLookupMode(false);
                    }

                    if (PreviewLostFocus != null)
                    {
                        PreviewLostFocus(sender, e);
                    }
                }
                else
                {
                    e.Handled = true;
                    TextInOutput.Background = System.Windows.Media.Brushes.Red;
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    (Action)(() =>
                    {
                        IsFocus = true;
                    }));
                }
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Raises TextChanged, then opens the popup once an editable, focused box holds non-empty
        /// text that differs from OldValue. A null OldValue never opens it.
        /// </summary>
        void TextInOutput_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextChanged != null)
            {
                TextChanged(sender, e);
            }

            if (OldValue != null && !TextInOutput.Text.Trim().Equals(OldValue.Trim()))
            {
                if (!TextInOutput.Text.Trim().Equals("") && IsFocus && !IsReadOnly)
                {
                    EditLookupMode(true);

                }
            }

        }
        #region UserControl_ToolTipOpening

        /// <summary>
        /// The placement point is the negated position of the text box inside the main window.
        /// Measured from a placement target at the text box, the popup lands on the main window's
        /// top-left corner. Errors return null.
        /// </summary>
        private System.Windows.Controls.Primitives.CustomPopupPlacement[] placePopup(Size popupSize,
            Size targetSize, Point offset)
        {
            try
            {
                Point point = TextInOutput.TranslatePoint(new Point(0, 0), Application.Current.MainWindow);

                System.Windows.Controls.Primitives.CustomPopupPlacement pp = new System.Windows.Controls.Primitives.CustomPopupPlacement();
                pp.Point = new Point(-point.X, -point.Y);
                System.Windows.Controls.Primitives.CustomPopupPlacement[] ttplaces =
                    new System.Windows.Controls.Primitives.CustomPopupPlacement[] { pp };
                return ttplaces;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return null;
        }

        /// <summary>
        /// The tooltip joins the non-empty values of the shown columns from the matched row with "
        /// - ", for example "KH01 - Smith", skipping row_number. With no match it shows HelpString.
        /// Reading RowResult can run SearchInit.
        /// </summary>
        void UserControl_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (RowResult != null)
            {
                string ColluomNameAndData = "";
                for (int i = 0; i < fieldsName.Length; i++)
                {
                    if (fieldsName[i].ToLower() == "row_number")
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(RowResult[fieldsName[i]].ToString().Trim()))
                    {
                        if (!string.IsNullOrEmpty(ColluomNameAndData))
                        {
                            ColluomNameAndData += " - ";
                        }
                        ColluomNameAndData += RowResult[fieldsName[i]].ToString().Trim();
                    }
                }

                ToolTip = ColluomNameAndData;
            }
            else
            {
                ToolTip = HelpString;
            }
        }

        #endregion

        /// <summary>
        /// Counts the decimals in the first ';' section of a number format, taking the part after
        /// the first ',' and then after a '.'. "#,##0.00" gives 2, while "0.00" gives 0 because it
        /// has no ','. An empty string gives 0.
        /// </summary>
        public static int GetFormatDecimal(string s)
        {
            s = s.Trim();
            int dec = 0;
            string[] sections = s.Split(';');
            string[] ss = sections[0].Split(',');

            if (ss.Length >= 2)
            {
                string[] fraction = ss[1].Split('.');
                if (fraction.Length >= 2)
                    dec = fraction[1].Length;
            }
            return dec;
        }

        #region hprefresh_Click
        /// <summary>
        /// Runs the stored procedure SMDM_UPDATE_SEARCH with the catalogue's table_name and
        /// table_view and the key list, as parameters; the grid is not reloaded afterwards.
        /// </summary>
        private void hprefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (schGrid.ActiveRecord == null)
                {
                    schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
                }

                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
                cmd.CommandText = "exec [SMDM_UPDATE_SEARCH] @tablename, @tableview, @key";
                cmd.Parameters.Add("@tablename", SqlDbType.VarChar).Value = Listinfo["table_name"].ToString();
                cmd.Parameters.Add("@tableview", SqlDbType.VarChar).Value = Listinfo["table_view"].ToString();
                cmd.Parameters.Add("@key", SqlDbType.VarChar).Value = FieldKey;
                Sql.ExcuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        /// <summary>
        /// Set by DoUpdateDmFix so that CanFocus skips this box once it has been fixed to its only
        /// row.
        /// </summary>
        public bool IsSkipFocus { get; set; }

        /// <summary>
        /// Only when the filtered catalogue has exactly one row does it take the first loaded row
        /// as the match, write its value into the text and make the box read-only and skipped by
        /// focus.
        /// </summary>
        public void DoUpdateDmFix()
        {
            if (GetDmFixCount() != 1) return;
            GetRowResult(0);
            if (RowResult == null) return;
            Text = RowResult[FieldValue].ToString().Trim();
            IsSkipFocus = true;
            SetReadOnly();
        }

        /// <summary>
        /// A hosting Form decides through OnCanFocus. Otherwise the box is focusable when editable,
        /// enabled and not marked to skip.
        /// </summary>
        public bool CanFocus()
        {
            if (ParentControl is Form)
            {
                return (ParentControl as Form).OnCanFocus(this);
            }
            return !IsReadOnly && TextInOutput.IsEnabled && !IsSkipFocus;
        }
        #region GetDmFixCount
        
        /// <summary>
        /// Reloads the control if needed and asks for up to two rows that pass the filter, which is
        /// enough to tell "exactly one" from "several". It returns -1 on error or without Listinfo,
        /// and 0 when nothing passes.
        /// </summary>
        public int GetDmFixCount()
        {
            try
            {

                if (TableSource == null || Listinfo == null)
                {
                    ReLoadControl(false);
                }

                if (Listinfo != null)
                {
                    string wherefield = string.Empty;
                    string wheres = GetFilter();
                    if (!string.IsNullOrEmpty(wheres))
                    {
                        wherefield = "(" + wheres + ") ";
                    }
                    string orderby = Listinfo["order"].ToString();
                    orderby = orderby.Replace(';', ',');
                    if (FrameLoaderTemp == null)
                    {
                        FrameLoaderTemp = new FrameBrowseProvider(StartupBase.SysObj, SQLTableName, "*", orderby);
                    }
                    DataTable frame = FrameLoaderTemp.GetFrame(wherefield, 1, 2);
                    return frame.Rows.Count;

                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return -1;
        }
        #endregion
    }
}
