/*
 * A WPF lookup control that pairs a text box (TextInOutput) with a popup Infragistics grid
 * (schGrid) and a scroll bar (Scr), and reads its settings from a catalogue row (Listinfo) that
 * StartupBase.SysObj.GetDmdmInfo returns for ListID. Typing starts the 200 ms stimer. Its tick
 * calls SearchData, which ANDs GetFilter with a lookup clause and loads one page of nRow rows
 * through a FrameBrowseProvider into TableSource. The keys, the mouse wheel and the scroll bar
 * then page through the rows by their row_number column. Choosing a row (Enter, double-click or
 * the choose button) copies its FieldValue into Text and fetches the full row into rowResult;
 * leaving the control runs CheckLostFocus. The Add, Edit, Copy and View buttons check the user's
 * rights and then invoke an external module by reflection. The shared flag isGridProcessKey keeps
 * handlers from reacting to grid and scroll changes that the code itself makes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using System.Runtime.CompilerServices;
using Infragistics.Windows.DataPresenter.Events;
using System.Threading;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using System.Linq;
using System.Collections.Generic;
using LordeVik;
using SmErrorLib;

namespace JalroTra
{
    public partial class AutoCompleteTextBox : UserControl
    {
        #region Delegates

        /// <summary>
        /// Handler signatures for the public events declared further down; the two focus delegates
        /// take KeyboardFocusChangedEventArgs so the control can forward the same args it receives,
        /// or synthetic ones as BtnSua_Click does.
        /// </summary>
        public delegate void Button_Click(object sender, RoutedEventArgs e);
        public delegate void Text_Changed(object sender, TextChangedEventArgs e);
        public delegate void Lost_Focus(object sender,KeyboardFocusChangedEventArgs e);
        public delegate void Got_Focus(object sender, KeyboardFocusChangedEventArgs e);
        public delegate void Value_Changed();
        public delegate void GridSearchMouseDoubleClick(object sender, MouseButtonEventArgs e);
        #endregion

        #region Variables

        /// <summary>
        /// Working WHERE fragment built by EditFilter and combined in GetFilter; the "2=2" marker
        /// set by ResetSetting, like an empty value, makes GetFilter rebuild it before use.
        /// </summary>
        private string localfilter = "";
		/// <summary>
		/// While true (the default), AddFilterDvcs and the Loaded handler disable a dmdvcs list for
		/// every user who has a unit code; when false, they disable it only for non-admins.
		/// </summary>
		private bool _isreadonlydvcs = true;
		/// <summary>
		/// Value that BtnSua_Click writes into IsDataChanged once the edit module has returned.
		/// </summary>
		private bool _iseditchanged = true;
        public bool IsEditChanged
        {
            get { return _iseditchanged; }
            set { _iseditchanged = value; }
		}
        public bool IsReadonlyDvcs
        {
            get { return _isreadonlydvcs; }
            set { _isreadonlydvcs = value; }
        }
		#endregion

        /// <summary>
        /// Three dispatcher timers run on the UI thread: timer (500 ms) sizes the grid once and can
        /// pull focus into it, stimer (200 ms) delays SearchData after typing, and scrolltimer
        /// waits for scroll bar jumps to settle; Scr.Minimum is 1 because paging by row_number
        /// starts at row 1.
        /// </summary>
        public AutoCompleteTextBox()
        {
            InitializeComponent();
            this.IsTabStop = true;
            this.Loaded += new RoutedEventHandler(AutoCompleteTextBox_Loaded);
            Scr.Minimum = 1;
            nTop = 1;
            this.Unloaded += new RoutedEventHandler(AutoCompleteTextBox_Unloaded);
            // Keeps the designed background so the code that paints the text box red or
            // transparent can put it back.
            txtBrush = TextInOutput.Background;

            // timer_Tick detaches itself after sizing the grid, so later Start calls on this timer
            // only matter when MinHeight was already set in markup.
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = new TimeSpan(0, 0, 0, 0, 500);

            // inputSearch_Tick stops this timer before searching, so each Start yields one search.
            stimer = new DispatcherTimer();
            stimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            stimer.Tick += new EventHandler(inputSearch_Tick);

            // The 50 ms scroll debounce; its Tick is attached in ReLoadControl and on Loaded.
            scrolltimer = new DispatcherTimer();
            scrolltimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
        }

		#region FieldsShow
		/// <summary>
		/// ListNameFieldShow holds bracketed column names such as "[ma_kh]" that are joined into
		/// the SELECT list of the page provider; ListFieldsShow holds the raw specs split on ';'.
		/// </summary>
		public string[] ListNameFieldShow;
		public string[] ListFieldsShow;

		/// <summary>
		/// add DependencyProperty In autoComplate texbox
		/// Name of F1 column show
		/// Form: "field1;field2;field3..."
		/// </summary>
		public static readonly DependencyProperty FieldsShowProperty = DependencyProperty.Register("FieldsShow", typeof(string), typeof(AutoCompleteTextBox), new UIPropertyMetadata(""));

		/// <summary>
		/// When ListID is set and Listinfo loads, the spec in Listinfo["field"] (language "V") or
		/// Listinfo["field2"] (any other language) overwrites any FieldsShow set in markup.
		/// ListFieldsShow is assigned before createColumnShow runs, so createColumnShow's own call
		/// back here (made only while ListFieldsShow is null) does not recurse.
		/// </summary>
		private void EditFieldsShow()
		{
			if (!ListID.Trim().Equals(""))
			{
				if (Listinfo != null)
					if (StartupBase.M_LAN.Equals("V"))
						FieldsShow = Listinfo["field"].ToString();
					else
						FieldsShow = Listinfo["field2"].ToString();
			}

			// A blank spec leaves ListFieldsShow null, and FrameProvider then returns null, so no
			// search can run.
			if (!FieldsShow.Trim().Equals(""))
			{
				ListFieldsShow = this.GetValue(FieldsShowProperty).ToString().Split(';');
				if (ListFieldsShow.Count() > 0)
					createColumnShow();
			}
		}
		public string FieldsShow
		{
			get { return (string)GetValue(FieldsShowProperty); }
			set { SetValue(FieldsShowProperty, value); }
		}
		#endregion
		#region FieldsSearch

		/// <summary>
		/// add DependencyProperty In autoComplate texbox
		/// Name of F1 column Search
		/// Form: "field1;field2;field3..."
		/// </summary>
		public static readonly DependencyProperty FieldsSearchProperty = DependencyProperty.Register("FieldsSearch",
																	 typeof(string),
																	 typeof(AutoCompleteTextBox),
																	 new UIPropertyMetadata(""));
        /// <summary>
        /// When set, SetAllFocus selects the whole text once focus has moved in.
        /// </summary>
        private bool _selectAllOnFocus;
        public bool SelectAllOnFocus
        {
            get
            {
                return this._selectAllOnFocus;
            }
            set
            {
                this._selectAllOnFocus = value;
            }
        }

		/// <summary>
		/// Cache for the M_QL_LOT_CK option; "NONE" marks it as not yet read, so Sys.Option is
		/// consulted only once per instance unless the option itself holds "NONE".
		/// </summary>
		string _ql_lo_ck = "NONE";
        private string M_QL_LOT_CK
		{
            get
            {
				if (_ql_lo_ck != "NONE")
					return _ql_lo_ck;

				_ql_lo_ck = Sys.Option["M_QL_LOT_CK"].ToString();
				return _ql_lo_ck;
			}
		}

		/// <summary>
		/// Chooses the columns that the typed text is matched against. With M_LOOKUP_TYPE "2", the
		/// catalogue's table_name is checked in information_schema, and a column named search makes
		/// FieldsSearch "search". A FieldsSearch that is still empty comes from field_search for
		/// ShowStyle 0 or 2, or from the value column for ShowStyle 1. Once set, FieldsSearch is
		/// kept on later calls, and nothing runs without a ListID or Listinfo.
		/// </summary>
		private void EditFieldsSearch()
		{
			if (ListID.Trim().Equals(""))
				return;

			if (Listinfo != null)
			{
				// add "search" field for search performance
				// so no need defined "field_search" if use it
                if (Sys.Option.M_LOOKUP_TYPE.Equals("2"))
                {
                    if (!String.IsNullOrEmpty(Listinfo["table_name"].ToString().Trim()))
                    {
                        // The table name goes in as a parameter; the result is the number of
                        // columns named search in that table, so any count above zero switches the
                        // search field.
                        SqlCommand cmd = new SqlCommand("select count(1) from information_schema.columns where table_name = @table_name and column_name = 'search'");
                        cmd.Parameters.AddWithValue("@table_name", Listinfo["table_name"].ToString().Trim());
                        Int16 n = Convert.ToInt16(Sql.ExcuteScalar(cmd));
                        if (n > 0)
                            FieldsSearch = "search";
                    }
                }
				// An explicit FieldsSearch from markup or from the check above wins over the
				// catalogue settings.
				if (String.IsNullOrEmpty(FieldsSearch)) 
				{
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

				if (!FieldsSearch.Trim().Equals(""))
				{
					// ListFieldsSearch feeds Sys.Func.GetLookupFilter in SearchData, and
					// SetTextSearchField turns it into the visible caption.
					ListFieldsSearch = this.GetValue(FieldsSearchProperty).ToString().Split(';');
					SetTextSearchField();
				}
			}
		}

		public string FieldsSearch
		{
			get
			{
				return (string)GetValue(FieldsSearchProperty);
			}
			set
			{
				SetValue(FieldsSearchProperty, value);
			}
		}

        public static readonly DependencyProperty HelpStringProperty = DependencyProperty.Register("HelpString", typeof(string), typeof(AutoCompleteTextBox), new UIPropertyMetadata(""));
        public string HelpString
        {
            get { return (string)GetValue(HelpStringProperty); }
            set { SetValue(HelpStringProperty, value); }
        }

          /// <summary>
        /// Ham set text search fields
        /// </summary>
        private void SetTextSearchField()
        {
            // Builds the search-by caption from Listinfo["field_search"]: each name shows the grid
            // column's Label when a column with that name exists, and otherwise the raw name,
            // joined by ", ". Example: "ma_kh;ten_kh" with a column ma_kh labelled "Code" and no
            // column ten_kh gives "Code, ten_kh". The grid layout from createColumnShow must
            // already exist, or nothing changes.
            if (schGrid.FieldLayouts.Count > 0 && ListFieldsSearch != null && ListFieldsSearch.Length > 0)
            {
                lblSearchField.Text = ""; //clear hien thi các field neu hien thi  tra cuu  " Tìm kiếm theo:.. "
                string[] ListTitleSearchField = Listinfo["field_search"].ToString().Split(';');
                for (int i = 0; i < ListTitleSearchField.Length; i++)
                {
                    string nameF = ListTitleSearchField[i].Trim();
                    bool isFound = false;

                    //go through all field
                    for (int j = 0; j < schGrid.FieldLayouts[0].Fields.Count; j++)
                    {
                        Field field = schGrid.FieldLayouts[0].Fields[j];
                        if (field.Name.Equals(nameF))
                        {
                            isFound = true;
                            lblSearchField.Text = lblSearchField.Text + field.Label;
                            break;
                        }
                    }

                    //Show fieldName if field.Label is not found
                    if (isFound==false)
                        lblSearchField.Text = lblSearchField.Text + nameF;

                    if (i < ListTitleSearchField.Length - 1)
                        lblSearchField.Text = lblSearchField.Text + ", ";
                }
                // HelpString is what GetTooltip returns while no row is chosen.
                HelpString = "(" + lblSearchField.Text + ")";
            }
        }
		#endregion
		#region TableSource
        public static readonly DependencyProperty TableSourceProperty = DependencyProperty.Register("TableSource", typeof(DataTable), typeof(AutoCompleteTextBox), new UIPropertyMetadata(null));

		/// <summary>
		/// The setter also drops the cached rowResult, so the next read of RowResult looks the text
		/// up again; after the first assignment, SetTableSource refills this same table instead of
		/// replacing it.
		/// </summary>
		internal DataTable TableSource
		{
			get { return (DataTable)GetValue(TableSourceProperty); }
			set
			{
				SetValue(TableSourceProperty, value);
				rowResult = null;
			}
		}

        #endregion

        #region SysObj
        public static readonly DependencyProperty SysObjProperty = DependencyProperty.Register("SysObj", typeof(SysLib.SysObject), typeof(AutoCompleteTextBox), new UIPropertyMetadata(null));

        /// <summary>
        /// Always returns StartupBase.SysObj; the setter discards its value and the getter does not
        /// read SysObjProperty.
        /// </summary>
        public SysLib.SysObject SysObj
        {
            get
            {
                return StartupBase.SysObj;
            }
            set
            {
            }
        }
        #endregion

        #region nRow
        public static readonly DependencyProperty nRowProperty = DependencyProperty.Register("nRow", typeof(int), typeof(AutoCompleteTextBox), new UIPropertyMetadata(0));

        /// <summary>
        /// Page size: the number of rows each GetFrame call returns and the number the grid is
        /// sized for. The setter drops zero and negative values, so nRow stays 0 until a positive
        /// value arrives; EditnRow fills it from Listinfo["nrow"] only while it is still 0.
        /// </summary>
        public int nRow
        {
            get { return (int)GetValue(nRowProperty); }
            set
            {
                if (value > 0)
                    SetValue(nRowProperty, value);
            }
        }

        private void EditnRow()
        {
            if (ListID.Trim().Equals(""))
                return;
            if (Listinfo != null && nRow == 0)
            {
                int value = 0;
                // An nrow that cannot be parsed gives 0, which the nRow setter ignores.
                int.TryParse(Listinfo["nrow"].ToString(), out value);
                nRow = value;
            }
        }
        #endregion
		#region ListID
        /// <summary>
        /// Every change of the catalogue key runs OnListIdChanged, which drops the cached catalogue
        /// row, the data and the filter.
        /// </summary>
        public static readonly DependencyProperty ListIDProperty = DependencyProperty.Register("ListID", typeof(string), typeof(AutoCompleteTextBox), new UIPropertyMetadata("", new PropertyChangedCallback(OnListIdChanged)));

		public string ListID
		{
            get { return (string)GetValue(ListIDProperty); }
			set { SetValue(ListIDProperty, value); }
		}

        /// <summary>
        /// Ignored in the designer. With lot management on (M_QL_LOT_CK "1"), the recalc-by-lot
        /// button is shown only for the trimmed list id "dmlotxuat" and collapsed for all others.
        /// </summary>
        private static void OnListIdChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox owner = sender as AutoCompleteTextBox;
            if (owner == null)
                return;

            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(owner))
				return;

            if(owner.btnSearchCalLot != null && owner.M_QL_LOT_CK == "1")
            {
            	string s = "";
                if(e.NewValue != null)
            		s = e.NewValue.ToString().Trim();
            	if(s == "dmlotxuat")
              		owner.btnSearchCalLot.Visibility = Visibility.Visible;
              	else
              		owner.btnSearchCalLot.Visibility = Visibility.Collapsed;
            }
            
            owner.ResetSetting();
        }

        /// <summary>
        /// Drops the cached catalogue row and data so that the next read of Listinfo reloads them
        /// for the current ListID; EditFilter reads Listinfo straight away, so the reload happens
        /// here.
        /// </summary>
        private void ResetSetting()
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;

            // FieldKey and FieldValue keep their cached values; only ReLoadControl refreshes them.
            Listinfo = null;
            localfilter = "2=2";
            TableSource = null;
            EditFilter();
        }
		#endregion

		#region FrameLoader
        /// <summary>
        /// Rebuilds the page provider from Listinfo: table_view, the order with ';' turned into
        /// ',', and the bracketed show columns. It loads the first nRow rows for the current filter
        /// ("1=1" when that is blank) and sets the scroll bar maximum to the total row count.
        /// fieldsName must be set, so createColumnShow has to have run; errors go to ErrorLog.
        /// </summary>
        public void EditFrameBrowseProvider()
        {
            try
            {
                if ((StartupBase.SysObj != null)
                     && (!ListID.Trim().Equals(""))
                     && (fieldsName != null))
                {
                    SQLTableName = Listinfo["table_view"].ToString().Trim();

                    string strOrder = Listinfo["order"].ToString();
                    strOrder = strOrder.Replace(';', ',');
                    string col = string.Join(",", ListNameFieldShow);

                    FrameLoader = new LordeVik.FrameBrowseProvider(StartupBase.SysObj, SQLTableName, col, strOrder);

                    AddFilterDvcs();
                    string Filter = GetFilter();
                    // FrameProvider returns the FrameLoader assigned just above, because it is no
                    // longer null.
                    DataTable tbl = FrameProvider.GetFrame(string.IsNullOrEmpty(Filter.Trim()) ? "1=1" : Filter, 1, nRow);

                    SetTableSource(tbl);
                    Scr.Maximum = FrameLoader.GetRowCount();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
		#endregion

		#region RowResult
        public static readonly DependencyProperty RowResultProperty = DependencyProperty.Register("RowResult", typeof(DataRow), typeof(AutoCompleteTextBox), new UIPropertyMetadata(null));

		/// <summary>
		/// The chosen catalogue row. A cached row that has been deleted or detached from its table
		/// is dropped.
		/// </summary>
		public DataRow RowResult
		{ 
              get
            {
                // Detached or deleted rows can no longer be indexed by column, so they are treated
                // as no selection.
                if (rowResult != null && (rowResult.RowState == DataRowState.Deleted || rowResult.RowState == DataRowState.Detached))
                    rowResult = null;

                if (rowResult != null)
                    return rowResult;
                
                try
                {
                    // With nothing cached, some text and a ListID (or IsOwnLookup), the getter
                    // runs SearchInit and swallows any error, so reading this property can query
                    // the database.
                    if ((!string.IsNullOrEmpty(ListID) || IsOwnLookup)
                      && (!string.IsNullOrEmpty(Text)))
                        SearchInit();
                }
                catch (Exception)
                {
                }
                return rowResult;
            }
            set 
            {
                rowResult = value;
            }
        }
        #endregion
		#region Listinfo
        public static readonly DependencyProperty ListinfoProperty = DependencyProperty.Register("Listinfo", typeof(DataRow), typeof(AutoCompleteTextBox), new UIPropertyMetadata(null, new PropertyChangedCallback(ListinfoPropertyChanged)));

		/// <summary>
		/// Returns null in the designer or before StartupBase.SysObj exists. Otherwise, when no row
		/// is stored and ListID is set, it takes the first row of GetDmdmInfo(ListID) and stores
		/// it, which fires ListinfoPropertyChanged. Many members index it directly, so callers
		/// check it for null first.
		/// </summary>
		public DataRow Listinfo
		{
            get
            {
                if (DesignerProperties.GetIsInDesignMode(this))
                    return null;

                if (StartupBase.SysObj == null)
                    return null;

                DataRow dr = (DataRow)GetValue(ListinfoProperty);
                if (dr == null)
                {
                    if (!string.IsNullOrEmpty(ListID))
                    {
                        DataTable dt = StartupBase.SysObj.GetDmdmInfo(ListID);
                        if (dt != null)
                            Listinfo = dr = dt.Rows[0];
                    }
                }

                return dr;
            }
			set { SetValue(ListinfoProperty, value); }
		}

        /// <summary>
        /// Each of the View, Add, Copy and Edit buttons is first disabled and then enabled only if
        /// its column (f2, f4, ctrl_f4, f3) holds a non-blank spec whose first ';' part, cut before
        /// its last '.' and upper-cased, differs from s.
        /// </summary>
        private static void ListinfoPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            AutoCompleteTextBox owner = sender as AutoCompleteTextBox;
            if (DesignerProperties.GetIsInDesignMode(owner))
                    return;

            owner.btnSearchXem.IsEnabled = false;
            owner.btnSearchThem.IsEnabled = false;
            owner.btnSearchCopy.IsEnabled = false;
            owner.btnSearchSua.IsEnabled = false;

            if (args.NewValue != null)
            {
            	string s = "";
            	
                // s is the text before the first '.' of the host window's ToString(), or "" when
                // there is no host. Example: "Sales.FrmInvoice" gives "Sales", so a spec starting
                // "Sales.exe" gives "SALES", which matches and keeps the button disabled, while
                // "Catalog.exe" gives "CATALOG" and enables it.
                if(owner.ParentControl != null)
            		s = owner.ParentControl.ToString().Substring(0, owner.ParentControl.ToString().IndexOf('.'));
                var row = args.NewValue as DataRow;
                if (row == null)
                    return;
                
                // DBNull and blank specs leave the button disabled.
                if(row["f2"] != System.DBNull.Value)
                {
                	if(!string.IsNullOrEmpty(row["f2"].ToString().Trim()))
	                	if (row["f2"].ToString().Trim().Split(';')[0].ToUpper().Substring(0, row["f2"].ToString().Trim().Split(';')[0].ToUpper().LastIndexOf('.')) != s.ToUpper())
	                    	owner.btnSearchXem.IsEnabled = true;
                }
                
                if(row["f4"] != System.DBNull.Value)
                {
                	if(!string.IsNullOrEmpty(row["f4"].ToString().Trim()))
	                	if (row["f4"].ToString().Trim().Split(';')[0].ToUpper().Substring(0, row["f4"].ToString().Trim().Split(';')[0].ToUpper().LastIndexOf('.')) != s.ToUpper())
	                    	owner.btnSearchThem.IsEnabled = true;
                }
                
                if(row["ctrl_f4"] != System.DBNull.Value)
                {
                	if(!string.IsNullOrEmpty(row["ctrl_f4"].ToString().Trim()))
	                	if (row["ctrl_f4"].ToString().Trim().Split(';')[0].ToUpper().Substring(0, row["ctrl_f4"].ToString().Trim().Split(';')[0].ToUpper().LastIndexOf('.')) != s.ToUpper())
	                    	owner.btnSearchCopy.IsEnabled = true;
                }

                if(row["f3"] != System.DBNull.Value)
                {
                	if(!string.IsNullOrEmpty(row["f3"].ToString().Trim()))
	                	if (row["f3"].ToString().Trim().Split(';')[0].ToUpper().Substring(0, row["f3"].ToString().Trim().Split(';')[0].ToUpper().LastIndexOf('.')) != s.ToUpper())
	                    	owner.btnSearchSua.IsEnabled = true;
                }
            }
        }
		#endregion

		#region IsReadOnly
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(AutoCompleteTextBox), new UIPropertyMetadata(false, new PropertyChangedCallback(EditIsReadOnlyPropertyChanged)));

		/// <summary>
		/// The setter applies the change twice, through the property callback and by a direct call,
		/// so EditIsReadOnly has to give the same result when it is repeated.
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

		private static void EditIsReadOnlyPropertyChanged(DependencyObject sender,
		                                            DependencyPropertyChangedEventArgs args)
		{
            (sender as AutoCompleteTextBox).EditIsReadOnly();
		}

		/// <summary>
		/// Copies the flag onto the inner text box and, when it is on, closes the popup through
		/// EditLookupMode(false); turning it off does not reopen the popup.
		/// </summary>
		private void EditIsReadOnly()
		{
			TextInOutput.IsReadOnly = (bool)GetValue(IsReadOnlyProperty);
			if ((bool)GetValue(IsReadOnlyProperty))
				EditLookupMode(false);
		}
		#endregion
		#region CharacterCasing
        public static readonly DependencyProperty CharacterCasingProperty = DependencyProperty.Register("CharacterCasing", typeof(CharacterCasing), typeof(AutoCompleteTextBox), new UIPropertyMetadata(CharacterCasing.Normal));

		public CharacterCasing CharacterCasing
		{
			get { return (CharacterCasing)GetValue(CharacterCasingProperty); }
			set { SetValue(CharacterCasingProperty, value); }
		}
		#endregion
		#region IsFocus
        public static readonly DependencyProperty IsFocusProperty = DependencyProperty.Register("IsFocus", typeof(bool), typeof(AutoCompleteTextBox), new UIPropertyMetadata(false));

		/// <summary>
		/// The getter reports the inner text box's real focus, not the stored value; the setter
		/// stores the request and EditIsFocus acts on it, even when the stored value is unchanged.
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

		/// <summary>
		/// The focus request is queued at Background priority, after pending layout; nothing
		/// happens while the stored IsFocus is false.
		/// </summary>
		private void EditIsFocus()
		{
			if ((bool)GetValue(IsFocusProperty))
			{
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => Keyboard.Focus(TextInOutput)));

                // A read-only control with a live Listinfo queues a second step at
                // ApplicationIdle, which runs later than Background, and moves focus on to the
                // next element, so focus passes through it.
                if (Listinfo != null && Listinfo.RowState != DataRowState.Detached)
				{
                    if (IsReadOnly)
                    {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                             new Action(delegate()
                             {
                                 var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                                 UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                                 if (keyboardFocus != null)
                                     keyboardFocus.MoveFocus(tRequest);
                             }));
                    }
				}

                SetAllFocus();
			}
		}

		#region SelectAllOnFocus
		/// <summary>
		/// Skipped when ListID is empty or contains "dmqs" in any case. The selection is queued at
		/// Background priority, so it runs after the focus request that EditIsFocus queued earlier
		/// at the same priority.
		/// </summary>
		private void SetAllFocus()
		{
            if (string.IsNullOrEmpty(ListID) || ListID.ToLower().Contains("dmqs"))
                return;
                
			if (SelectAllOnFocus)
			{
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                 {
                  if (TextInOutput.Text.Length > 0)
                  {
                      TextInOutput.SelectionStart = 0;
                      TextInOutput.SelectionLength = TextInOutput.Text.Length;
                  }
                 }
                 ) );
			}
		}
		#endregion
		#endregion
		#region ShowStyle
        /// <summary>
        /// Display mode, 2 by default: 0 and 2 behave the same here, 1 turns lookup off, and other
        /// values leave the handlers as they are.
        /// </summary>
        public static readonly DependencyProperty ShowStyleProperty = DependencyProperty.Register("ShowStyle", typeof(int), typeof(AutoCompleteTextBox), new UIPropertyMetadata(2));

		public int ShowStyle
		{
			get { return (int)GetValue(ShowStyleProperty); }
			set
			{

				SetValue(ShowStyleProperty, value);
				EditShowStyle();
			}
		}

		/// <summary>
		/// With 0 and 2 the text-changed and double-click handlers follow LookupMode; with 1,
		/// LookupMode is forced off (closing the popup) and both handlers are detached, so typing
		/// no longer opens the grid.
		/// </summary>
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
        public static readonly DependencyProperty LookupModeProperty = DependencyProperty.Register("LookupMode", typeof(bool), typeof(AutoCompleteTextBox), new UIPropertyMetadata(true));

		/// <summary>
		/// True by default. The setter opens or closes the popup at once through EditLookupMode, so
		/// setting it to true can start a search.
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

		private void EditLookupMode(bool ShowGrid)
		{
		    IsShowGrid = ShowGrid;
		}
		#endregion

		#region IsShowGrid
		/// <summary>
		/// Reading gives the popup's open state.
		/// </summary>
		public bool IsShowGrid
		{
			get { return popup.IsOpen; }
			set
			{
				// Opening a closed popup first empties TableSource, so the grid never shows an old
				// result while the new one loads.
				if (!popup.IsOpen && value && TableSource != null)
					TableSource.Rows.Clear();

				// A changed filter forces a reload. After that, IsFilterChanged is false, so the
				// next check reloads again only if the table is still empty. Example: a filter
				// change with popup closed → rows cleared, first SearchData fills them, second is
				// skipped.
				if (value && IsFilterChanged)
				{
				    SearchData(true);
                    IsFilterChanged = false;
				}

				if (value && ( TableSource == null || TableSource.Rows.Count == 0 ))
                {
				    SearchData(true);
                    IsFilterChanged = false;
				}

				popup.IsOpen = value;
			}
		}
		#endregion
		#region AllowSetting
        public static readonly DependencyProperty AllowSettingProperty = DependencyProperty.Register("AllowSetting", typeof(bool), typeof(AutoCompleteTextBox), new UIPropertyMetadata(true));

		public bool AllowSetting
		{
			get { return (bool)GetValue(AllowSettingProperty); }
			set { SetValue(AllowSettingProperty, value); }
		}
		#endregion
		#region AllowEmty
        /// <summary>
        /// When false, CheckLostFocus rejects empty text in lookup mode; when true, empty text
        /// clears rowResult on Enter, Tab or leaving.
        /// </summary>
        public static readonly DependencyProperty AllowEmtyProperty = DependencyProperty.Register("AllowEmty", typeof(bool), typeof(AutoCompleteTextBox), new UIPropertyMetadata(false));

		public bool AllowEmty
		{
			get { return (bool)GetValue(AllowEmtyProperty); }
			set { SetValue(AllowEmtyProperty, value); }
		}
		#endregion
		#region AllowWrong
        /// <summary>
        /// When true, a text that matches no row passes CheckLostFocus, and leaving with a text
        /// absent from the loaded page clears rowResult.
        /// </summary>
        public static readonly DependencyProperty AllowWrongProperty = DependencyProperty.Register("AllowWrong", typeof(bool), typeof(AutoCompleteTextBox), new UIPropertyMetadata(false));

		public bool AllowWrong
		{
			get { return (bool)GetValue(AllowWrongProperty); }
			set { SetValue(AllowWrongProperty, value); }
		}
		#endregion

		#region IsBorderTextBox
        /// <summary>
        /// True gives the text box a 1-pixel border and false removes it; the setter and the
        /// callback both apply it.
        /// </summary>
        public static readonly DependencyProperty IsBorderTextBoxProperty = DependencyProperty.Register("IsBorderTextBox", typeof(bool), typeof(AutoCompleteTextBox), new UIPropertyMetadata(true, new PropertyChangedCallback(IsBorderTextBoxPropertyChange)));

		public bool IsBorderTextBox
		{
            get { return (bool)GetValue(IsBorderTextBoxProperty); }
			set {
				SetValue(IsBorderTextBoxProperty, value);
                EditIsBorderTextBox();
			}
		}

		private static void IsBorderTextBoxPropertyChange(DependencyObject d,DependencyPropertyChangedEventArgs e)
		{
            AutoCompleteTextBox owner = (AutoCompleteTextBox)d;
            owner.EditIsBorderTextBox();
		}

		private void EditIsBorderTextBox()
		{
            if ((bool)GetValue(IsBorderTextBoxProperty))
                TextInOutput.BorderThickness = new Thickness(1);
			else
                TextInOutput.BorderThickness = new Thickness(0);
		}
		#endregion

		#region Text
        /// <summary>
        /// Bound value shown in the text box; code that takes a row writes the trimmed FieldValue
        /// here.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteTextBox), new UIPropertyMetadata(""));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
		#endregion

		#region dmfix

        /// <summary>
        /// Counts the dmdvcs rows once per process and caches the count in a static field shared by
        /// all instances (-1 means not yet read); true only when more than one row exists.
        /// </summary>
        static bool IsAddDvcsFilter
        {
            get
            {
                if (_isAddDvcsFilter < 0)
                {
                    object n = Sql.ExcuteScalar("SELECT COUNT(1) FROM dmdvcs");

                    _isAddDvcsFilter = (int)n;
                    return _isAddDvcsFilter > 1;
                }
                return _isAddDvcsFilter > 1;
            }
        }

		private static int _isAddDvcsFilter = -1;

		/// <summary>
		/// Per-control override of the catalogue's dmfix flag: -1 (the default) follows
		/// Listinfo["dmfix"], 1 forces it on, and any other value forces it off (see IsDmFix).
		/// </summary>
		public static readonly DependencyProperty dmfixProperty = DependencyProperty.Register("dmfix", typeof(int), typeof(AutoCompleteTextBox), new UIPropertyMetadata(-1, new PropertyChangedCallback(dmfixPropertyChanged)));
		public int dmfix
		{
			get { return (int)GetValue(dmfixProperty); }
			set { SetValue(dmfixProperty, value); }
		}

        /// <summary>
        /// Acts only on a real change and only when the effective dmfix is on. It reloads the first
        /// page and then passes the host window and this control to Form.UpdateDmFix.
        /// </summary>
        private static void dmfixPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
        	if (args.NewValue == args.OldValue)
        		return;
            var owner = (AutoCompleteTextBox)sender;

            if (owner.Listinfo == null || !owner.IsDmFix)
                return;
			
            owner.EditFrameBrowseProvider();
            Form.UpdateDmFix(owner.ParentControl, owner);
        }
		#endregion

		#region ParentControl
        public static readonly DependencyProperty ParentControlProperty = DependencyProperty.Register("ParentControl", typeof(Window), typeof(AutoCompleteTextBox), new UIPropertyMetadata(null));

		/// <summary>
		/// Caches the host window on first read; Window.GetWindow gives null before the control is
		/// in a window, so the lookup repeats until it succeeds. The setter discards its value.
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
			set { }
		}
        private Window _parentctrl = null;

		/// <summary>
		/// Depth-first search of the visual tree under parent for another AutoCompleteTextBox that
		/// has a Name and ListID "dmdvcs". Any AutoCompleteTextBox it meets, matching or not, ends
		/// that branch without looking inside it, and this control itself is skipped.
		/// </summary>
		private DependencyObject FindDvcsControl(Visual parent)
		{
            if (parent == null || parent == this)
                return null;

            if (parent is AutoCompleteTextBox)
            {
                AutoCompleteTextBox uc = parent as AutoCompleteTextBox;
                if (string.IsNullOrEmpty(uc.Name))
                    return null;

                if (uc.ListID == "dmdvcs")
                    return parent;

                return null;
            }
            else
            {
                int childNumber = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < childNumber; i++)
                {
                    DependencyObject v = VisualTreeHelper.GetChild(parent, i);
                    v = FindDvcsControl(v as Visual);
                    if (v != null)
                        return v;
                }
            }
            return null;
		}

        /// <summary>
        /// Remembers that the host window has been searched once, so a miss is not repeated on
        /// every read.
        /// </summary>
        private bool IsSearchedDvcs { get; set; }
		
		/// <summary>
		/// Returns an explicitly set or earlier found dmdvcs control first. Otherwise it searches
		/// the host window once and stores any hit. A dmdvcs control, or one not yet in a window,
		/// is not linked.
		/// </summary>
		public AutoCompleteTextBox TxtMa_dvcs
		{
			get 
			{
                AutoCompleteTextBox txtDvcs = (AutoCompleteTextBox)GetValue(TxtMa_dvcsProperty);
                if (txtDvcs != null || ParentControl == null)
                    return txtDvcs;
                if (ListID == "dmdvcs")
                    return null;

                if (IsSearchedDvcs) 
                    return null;
                
                txtDvcs = (AutoCompleteTextBox)FindDvcsControl(ParentControl);
                IsSearchedDvcs = true;
				if (txtDvcs == null)
                    return null;

                SetValue(TxtMa_dvcsProperty, txtDvcs);
                return txtDvcs;
			}
            set { SetValue(TxtMa_dvcsProperty, value); }
		}

        public static readonly DependencyProperty TxtMa_dvcsProperty = DependencyProperty.Register("TxtMa_dvcs", typeof(AutoCompleteTextBox), typeof(AutoCompleteTextBox), new UIPropertyMetadata());
		/// <summary>
		/// True by default; false stops AddFilterDvcs from adding its ma_dvcs clause even when the
		/// catalogue asks for it.
		/// </summary>
		public bool Filter_dvcs
		{
			get { return (bool)GetValue(Filter_dvcsProperty); }
			set { SetValue(Filter_dvcsProperty, value); }
		}

		public static readonly DependencyProperty Filter_dvcsProperty = DependencyProperty.Register("Filter_dvcs", typeof(bool), typeof(AutoCompleteTextBox), new UIPropertyMetadata(true));

		#endregion

		#region Filter
		/// <summary>
		/// Caller-supplied WHERE fragment; when it is blank, EditFilter falls back to
		/// Listinfo["filter"].
		/// </summary>
		public string Filter
		{
			get { return (string)GetValue(FilterProperty); }
			set { SetValue(FilterProperty, value); }
		}

		public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(AutoCompleteTextBox), new UIPropertyMetadata(string.Empty, OnFilterChanged));

        /// <summary>
        /// Any change marks IsFilterChanged, so the next opening of the popup reloads, and resets
        /// the cached settings.
        /// </summary>
        private static void OnFilterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var owner = sender as AutoCompleteTextBox;
            owner.IsFilterChanged = true;

            owner.ResetSetting();
        }

		/// <summary>
		/// Builds localfilter from the trimmed Filter or, when that is blank, from the catalogue
		/// filter, and refreshes FilterDvcs. Only the dmdvcs list itself is further restricted to
		/// the user's own ma_dvcs.
		/// </summary>
		private void EditFilter()
		{
            localfilter = Filter.Trim();
			
            if (string.IsNullOrEmpty(localfilter) && Listinfo != null)
				localfilter = Listinfo["filter"].ToString().Trim();

            AddFilterDvcs();
			if (ListID != "dmdvcs") return;
            // Example: catalogue filter "status = 1" and user code X give "status = 1 AND ma_dvcs
            // = 'X'"; a blank user code adds nothing, and quotes in the code are doubled.
            string ma_dvcs = StartupBase.SysObj.UserInfo.Rows[0]["ma_dvcs"].ToString().Trim();
            string strmadvcs = String.Format("ma_dvcs = '{0}'", ma_dvcs.Replace("'", "''"));
            if (ma_dvcs == "") 
                return;
			if (localfilter == "")
				localfilter = strmadvcs;
			else
			{
				// The clause is added only when its exact text is not already in the filter, so
				// repeated calls do not stack it.
				if (localfilter.IndexOf(strmadvcs) < 0)
				localfilter = localfilter + " AND ma_dvcs = '" + ma_dvcs.Replace("'", "''") + "'";
			}
		}

        /// <summary>
        /// Set by the Filter and FilterAdd callbacks; cleared once IsShowGrid has reloaded.
        /// </summary>
        private bool IsFilterChanged { get; set; }

		/// <summary>
		/// Joins localfilter, FilterAdd and FilterDvcs with AND, skipping blank parts, and then
		/// lets a host Form rewrite the result. Example: "a=1", "b=2" and "(x)" give "a=1 AND b=2
		/// AND (x)"; with localfilter empty they give "b=2 AND (x)".
		/// </summary>
		public string GetFilter()
		{
            if (string.IsNullOrEmpty(localfilter) || localfilter == "2=2")
                EditFilter();
            
            string fil = localfilter; 
            if (!string.IsNullOrEmpty(FilterAdd.Trim()))
                fil = string.IsNullOrEmpty(fil) ? FilterAdd : fil + " AND " + FilterAdd;

            if (!string.IsNullOrEmpty(FilterDvcs.Trim()))
                fil = string.IsNullOrEmpty(fil) ? FilterDvcs : fil + " AND " + FilterDvcs;
             
		    return GetCustomFilter(fil);    
		}

        /// <summary>
        /// Only a host of type Form can change the filter, through OnCustomAutoCompletextFilter;
        /// any other window, or none, gets it back unchanged.
        /// </summary>
        private string GetCustomFilter(string filter)
        {
            Window frm = Window.GetWindow(this);
            if (frm == null)
                return filter;
            if (frm is Form)
                return (frm as Form).OnCustomAutoCompletextFilter(this, ListID, filter);
            
            return filter;
        }

        /// <summary>
        /// Recomputes FilterDvcs from scratch each time, so a condition that no longer holds
        /// removes the clause.
        /// </summary>
        private void AddFilterDvcs()
        {
            FilterDvcs = "";
            string ma_dvcs = "";
            // Stops when at most one dmdvcs row exists and the user has no unit code.
            if (!IsAddDvcsFilter && Sys.User.Ma_dvcs == "") return;
            
			if (Sys.User.Ma_dvcs != "" && !string.IsNullOrEmpty(ListID) && ListID.ToLower().StartsWith("dmdvcs") )
            {
				ma_dvcs = StartupBase.SysObj.M_ma_dvcs.Trim();
				
				if (_isreadonlydvcs || Sys.User.Is_admin != 1)
                    this.IsEnabled = false;
            }

            // The clause applies only when the catalogue has a filter_dvcs column holding "1" and
            // Filter_dvcs is true.
            if (Listinfo == null ||
                !Listinfo.Table.Columns.Contains("filter_dvcs") ||
                Listinfo["filter_dvcs"].ToString().Trim() != "1")
                return;

            if (!Filter_dvcs)
                return;

            // A linked dmdvcs control's text wins over SysObj.M_ma_dvcs, so changing that control
            // changes this lookup's rows the next time this runs.
            ma_dvcs = StartupBase.SysObj.M_ma_dvcs.Trim();
            if (TxtMa_dvcs != null)
                ma_dvcs = TxtMa_dvcs.Text.Trim();

            // Example: code "A,B" gives (ISNULL(ma_dvcs, '') = '' OR dbo.InList2('A,B', ma_dvcs,
            // ',') = 1); rows with a blank ma_dvcs pass through the first branch.
            if (ma_dvcs != "")
                FilterDvcs = string.Format("(ISNULL(ma_dvcs, '') = '' OR dbo.InList2('{0}', ma_dvcs, ',') = 1)", ma_dvcs.Replace("'", "''"));
		}
		#endregion

		#region FilterAdd
		/// <summary>
		/// Extra fragment that GetFilter ANDs after the main filter; a change behaves like a change
		/// of Filter.
		/// </summary>
		public string FilterAdd
		{
			get { return (string)GetValue(FilterAddProperty); }
			set { SetValue(FilterAddProperty, value); }
		}

		public static readonly DependencyProperty FilterAddProperty = DependencyProperty.Register("FilterAdd", typeof(string), typeof(AutoCompleteTextBox), new UIPropertyMetadata(string.Empty, OnFilterAddChanged));

        private static void OnFilterAddChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var owner = sender as AutoCompleteTextBox;
            owner.IsFilterChanged = true;

            owner.ResetSetting();
        }
		#endregion

		#region IsDataChanged

        /// <summary>
        /// Compares the trimmed OldValue (null counts as "") with the trimmed Text.
        /// </summary>
        public bool IsDataChanged
		{
			get 
			{
				string oldValue = "";
                if (!string.IsNullOrEmpty(OldValue)) oldValue = OldValue.Trim();
                return oldValue != Text.Trim();
			}
            set
            {
                // Setting true stores "\n", which trims to "", so the flag then reads true
                // whenever Text is not blank; setting false takes the current Text as the
                // baseline.
                if (value) OldValue = "\n";
                else OldValue = Text;
            }
		}
		#endregion

        /// <summary>
        /// Text captured when focus arrives from outside; TextInOutput_TextChanged opens the grid
        /// only after the text differs from it, and does nothing while it is null.
        /// </summary>
        public string OldValue { get; set; }

        #region SetBangket
        /// <summary>
        /// Language "V" gets its own captions and any other code gets the English ones; the lot
        /// button is widened and labelled only when lot management is on, and the leading
        /// underscores make access keys.
        /// </summary>
        public void EditLanguage()
        {
            string lan = StartupBase.M_LAN;
            switch (lan)
            {
                case "V":
                    {
                        if (M_QL_LOT_CK == "1")
                        {
                            btnSearchCalLot.Width = 150;
                            btnSearchCalLot.Content = "_Tính lại tồn kho theo lô";
                        }
                        btnSearchChon.Content = "_Chọn";
                        btnSearchXem.Content = "_Xem";
                        btnSearchThem.Content = "_Thêm";
                        btnSearchCopy.Content = "_Sao chép";
                        btnSearchSua.Content = "_Sửa";
                        lblTitleSearchField.Text = "Tìm kiếm theo:";
                        Run x = new Run("Làm mới");
                        hprefresh.Inlines.Clear();
                        hprefresh.Inlines.Add(x);
                    }
                    break;

                default:
                    {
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
                        Run x = new Run("Refresh");
                        hprefresh.Inlines.Clear();
                        hprefresh.Inlines.Add(x);
                    }
                    break;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Handling BtnThemClick, BtnCopyClick or BtnSuaClick replaces the built-in Add, Copy or
        /// Edit action entirely, permission check included.
        /// </summary>
        public event Button_Click BtnThemClick;
        public event Button_Click BtnCopyClick;
        public event Button_Click BtnSuaClick;
        /// <summary>
        /// Raised after the built-in choose action, not instead of it.
        /// </summary>
        public event Button_Click btnSearchChonaClick;

        public event Text_Changed TextChanged;
        public event Lost_Focus PreviewLostFocus;
        public event Got_Focus PreviewGotFocus;
        /// <summary>
        /// Raised after a value is taken from the grid or the typed text resolves to a row.
        /// </summary>
        public event Value_Changed ValueChanged;
        public event GridSearchMouseDoubleClick DoubleClick;
		#endregion

		#region btn

		/// <summary>
		/// Built-in Add: the procedure is the first ';' part of Listinfo["f4"], and the user may go
		/// on if any command row with that procedure has a menu_id that passes CheckPermission for
		/// Add. If the module returns a table with rows, its first FieldValue becomes Text and a
		/// delayed search runs; the popup is closed around the module call and reopened afterwards.
		/// </summary>
		private void BtnThem_Click(object sender, RoutedEventArgs e)
		{
            if (BtnThemClick != null) BtnThemClick(sender, e);
            else if (Listinfo != null)
            {
                string F1 = Listinfo["f4"].ToString().Trim();
                string fName = F1.Split(';')[0];

                DataView CmmDefautView = SysObj.CommandInfo.DefaultView;
                // FindRows needs the view sorted on the column it searches, so the shared default
                // view is sorted on procedure first.
                CmmDefautView.Sort = "procedure";
                DataRowView[] rs = CmmDefautView.FindRows(fName);
            
			bool assign = false;

			foreach (DataRowView row in rs) { 
				string menuid=row["menu_id"].ToString();
					
				if (CheckPermission(SysObj, SmDefine.ActionTask.Add, menuid))
				{
					assign = true;
					break;
				}
				
			}
			
			if (assign == false)
			{
				ExMessageBox.Show(-24, SysObj, "Không có quyền thêm mới trong mục này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
                string keys = "";
                if (schGrid.ActiveRecord != null)
                {
                    // Key columns missing from the grid's table are reported and skipped, so keys
                    // can hold fewer parts than FieldKey. Example: FieldKey "a;b" on a row with
                    // a=1 and b=2 gives "1;2".
                    string[] arr = FieldKey.Split(';');
                    foreach (string key in arr)
                    {
                        if (!(schGrid.DataSource as DataView).Table.Columns.Contains(key.Trim()))
                            MessageBox.Show(string.Format("Khai bao thieu cot [{0}] field trong danh muc danh muc", key));
                        else
                            keys = keys + (string.IsNullOrEmpty(keys) ? "" : ";") + ((object)(schGrid.ActiveRecord as DataRecord).Cells[key.Trim()].Value).ToString().Trim();
                    }
                }
                // The module method receives exactly three arguments: SysObj, the task and the
                // ';'-joined key string.
                object[] Params = { SysObj, SmDefine.ActionTask.Add, keys };

                IsShowGrid = false;
                // CallModule returns null on any failure, and null skips the text update.
                object o = CallModule(Listinfo["f4"].ToString(), Params);
                if (o != null)
                {
                    DataTable NewRow = o as DataTable;
                    if (NewRow.Rows.Count > 0)
                    {
                        Text = NewRow.Rows[0][FieldValue].ToString().Trim();
                        StartSearch();
                        schGrid.Focus();
                    }
                }

                IsShowGrid = true;
                e.Handled = true;
            }
		}

		/// <summary>
		/// Built-in Edit: the same permission scheme on f3 with the Edit right. It needs an active
		/// grid row that still exists in the database and a non-blank FieldKey.
		/// </summary>
		private void BtnSua_Click(object sender, RoutedEventArgs e)
		{
            if (BtnSuaClick != null) BtnSuaClick(sender, e);
            else if (Listinfo != null)
            {
                string f3 = Listinfo["f3"].ToString().Trim();
                string fName = f3.Split(';')[0];

                DataView CmmDefautView = SysObj.CommandInfo.DefaultView;
                CmmDefautView.Sort = "procedure";
                DataRowView[] rs = CmmDefautView.FindRows(fName);
            
			bool assign = false;

			foreach (DataRowView row in rs) { 
				string menuid=row["menu_id"].ToString();
					
				if (CheckPermission(SysObj, SmDefine.ActionTask.Edit, menuid))
				{
					assign = true;
					break;
				}
				
			}
			
			if (assign == false)
			{
				ExMessageBox.Show(-22, SysObj, "Không có quyền sửa trong mục này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			    return;
			}
                
                if (schGrid.ActiveRecord != null)
                {
                    if (CheckExistData())
                    {
                        if (FieldKey != "")
                        {
                            string keys = "";
                            string[] arr = FieldKey.Split(';');
                            foreach (string key in arr)
                            {
                                if (!(schGrid.DataSource as DataView).Table.Columns.Contains(key.Trim()))
                                    MessageBox.Show(string.Format("Khai bao thieu cot [{0}] field trong danh muc danh muc", key));
                                else
                                    keys = keys + (string.IsNullOrEmpty(keys) ? "" : ";") + ((object)(schGrid.ActiveRecord as DataRecord).Cells[key.Trim()].Value).ToString().Trim();
                            }

                            object[] Params = { SysObj, SmDefine.ActionTask.Edit, keys };
                            IsShowGrid = false;

                            // After the module returns, the page starting at nTop is reloaded and
                            // the record at the old index is activated again.
                            int oldIndex = schGrid.ActiveRecord.Index;
                            object o = CallModule(Listinfo["f3"].ToString(), Params);
                            // nTop is 0 after a fresh search, and 0 is read here as the first row.
                            if (nTop == 0) nTop = 1;
                            DataTable newRows = FrameProvider.GetFrame(nTop, nRow);
                            SetTableSource(newRows);
                            RefreshData();

                            // A reloaded page with fewer records than the old index skips the
                            // reselection and the value update.
                            if (schGrid.Records.Count > oldIndex)
                            {
                                schGrid.ActiveRecord = schGrid.Records[oldIndex];
                                if (o != null)
                                {
                                    DataTable NewRow = o as DataTable;
                                    Text = NewRow.Rows[0][FieldValue].ToString().Trim();
                                    rowResult = NewRow.Rows[0];
                                    IsDataChanged = true;

                                }
                                // A returned table sets Text and rowResult from its first row;
                                // then PreviewLostFocus is raised with synthetic args and the
                                // active row is applied as if it had been chosen.
                                KeyboardFocusChangedEventArgs focusArgs = new KeyboardFocusChangedEventArgs(null, 0, this, this);

                                if (PreviewLostFocus != null) PreviewLostFocus(this, focusArgs);

                                schGrid.Focus();
                                EnterValueTextbox();
                            }
                            // IsDataChanged takes the IsEditChanged setting (true by default)
                            // whatever happened above.
                            IsDataChanged = IsEditChanged;
                            IsShowGrid = true;
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(-5, SysObj, "Mã không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        SearchData(false);
                    }
                }
                else
                {
                    ExMessageBox.Show(-15, SysObj, "Vui lòng chọn dòng sẽ sửa!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Focus goes back to the text box at Background priority, after the current
                    // input has been handled.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => IsFocus = true));
                }
                e.Handled = true;
            }
		}

		/// <summary>
		/// Applies the active row to the text, returns focus to the text box and closes the popup
		/// before raising btnSearchChonaClick; without an active record nothing happens.
		/// </summary>
		private void btnSearchChon_Click(object sender, RoutedEventArgs e)
		{
			if (schGrid.ActiveRecord != null)
			{
				EnterValueTextbox();

				TextInOutput.Focus();
				EditLookupMode(false);

				if (btnSearchChonaClick != null) btnSearchChonaClick(sender, e);
			}
		}

        /// <summary>
        /// Posts "CallLot" with this control through ActionMessage, then queues a reload of the
        /// grid at Background priority so it runs after this handler returns.
        /// </summary>
        private void btnSearchCalLot_Click(object sender, RoutedEventArgs e)
		{
            ActionMessage.Post("CallLot", this);
            this.Dispatcher.BeginInvoke(new System.Action(delegate()
            {
                this.SearchData(false);
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Opens the settings module from dmdm's f3 in Edit mode with the key "id;ma_dm" of this
        /// catalogue, then reloads all settings and data so that changed columns show straight
        /// away.
        /// </summary>
        private void btnSearchField_Click(object sender, RoutedEventArgs e)
        {
            if (Listinfo != null)
            {
                DataRow dmdmInfo = SysObj.GetDmdmInfo("dmdm").Rows[0];
                object[] Params = { SysObj, SmDefine.ActionTask.Edit, Listinfo["id"].ToString().Trim() + ";" + Listinfo["ma_dm"].ToString().Trim() };
                IsShowGrid = false;
                CallModule(dmdmInfo["f3"].ToString(), Params);
                ReLoadControl(true);
                SearchData(true);
                IsShowGrid = true;
            }
		}

        /// <summary>
        /// The action buttons accept focus only while Tab is held; any other attempt is cancelled
        /// and focus goes to the grid.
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

		#region CallModule
		/// <summary>
		/// Each task has a '/'-separated rights list in UserInfo: r_add for Add and Copy, r_edit,
		/// r_del and r_read. Example: r_edit "M01/M05" allows Edit for menu "M05" but not "M02".
		/// </summary>
		private bool CheckPermission(SysLib.SysObject sysObj, SmDefine.ActionTask currActionTask, string menu_id)
		{
			List<string> lstR = null;
			switch (currActionTask)
			{
				case SmDefine.ActionTask.Add:
				case SmDefine.ActionTask.Copy:
					lstR = new List<string>(sysObj.UserInfo.Rows[0]["r_add"].ToString().Split('/'));
					break;
				case SmDefine.ActionTask.Edit:
					lstR = new List<string>(sysObj.UserInfo.Rows[0]["r_edit"].ToString().Split('/'));
					break;
				case SmDefine.ActionTask.Delete:
					lstR = new List<string>(sysObj.UserInfo.Rows[0]["r_del"].ToString().Split('/'));
					break;
				case SmDefine.ActionTask.View:
					lstR = new List<string>(sysObj.UserInfo.Rows[0]["r_read"].ToString().Split('/'));
					break;
			}
			// An is_admin value of "1" passes for every menu.
			return (sysObj.UserInfo.Rows[0]["is_admin"].ToString() == "1") || lstR.Contains(menu_id);
		}


		/// <summary>
		/// Built-in View with the View right on f2; it has no replacement event, and its errors go
		/// to ErrorLog. After the module closes, the active row is applied to the text as if
		/// chosen.
		/// </summary>
		private void btnSearchXem_Click(object sender, RoutedEventArgs e)
		{
            try{
            if (Listinfo != null)
            {
                string f2 = Listinfo["f2"].ToString().Trim();
                string fName = f2.Split(';')[0];

                DataView CmmDefautView = SysObj.CommandInfo.DefaultView;
                CmmDefautView.Sort = "procedure";
                DataRowView[] rs = CmmDefautView.FindRows(fName);
            
			bool assign = false;

			foreach (DataRowView row in rs) { 
				string menuid=row["menu_id"].ToString();
					
				if (CheckPermission(SysObj, SmDefine.ActionTask.View, menuid))
				{
					assign = true;
					break;
				}
				
			}
			
			if (assign == false)
			{
				ExMessageBox.Show(-21, SysObj, "Không có quyền xem trong mục này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
                
                if (schGrid.ActiveRecord != null)
                {
                    if (CheckExistData())
                    {
                        if (FieldKey != "")
                        {
                            string keys = "";
                            string[] arr = FieldKey.Split(';');
                            foreach (string key in arr)
                            {
                                if (!(schGrid.DataSource as DataView).Table.Columns.Contains(key.Trim()))
                                    MessageBox.Show(string.Format("Khai bao thieu cot [{0}] field trong danh muc danh muc", key));
                                else
                                    keys = keys + (string.IsNullOrEmpty(keys) ? "" : ";") + ((object)(schGrid.ActiveRecord as DataRecord).Cells[key.Trim()].Value).ToString().Trim();
                            }
                            object[] Params = { SysObj, SmDefine.ActionTask.View, keys };

                            IsShowGrid = false;
                            CallModule(Listinfo["f2"].ToString(), Params);

                            EnterValueTextbox();
                            IsShowGrid = true;
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(-20, SysObj, "Mã không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        SearchData(false);
                    }
                }
                else
                {
                    ExMessageBox.Show(-25, SysObj, "Vui lòng chọn dòng sẽ xem!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => IsFocus = true));
                }

                e.Handled = true;
                }
          }
        catch(Exception exc)
        {
                ErrorLog.CatchMessage(exc);
        }        
		}

		/// <summary>
		/// Built-in Copy with ctrl_f4 and the Copy right (r_add). It needs an active row that still
		/// exists; a returned table sets Text from its first row and starts a delayed search.
		/// </summary>
		private void btnSearchCopy_Click(object sender, RoutedEventArgs e)
        {
            if (BtnCopyClick != null) BtnCopyClick(sender, e);
            else if (Listinfo != null)
            {
                string f1c = Listinfo["ctrl_f4"].ToString().Trim();
                string fName = f1c.Split(';')[0];

                DataView CmmDefautView = SysObj.CommandInfo.DefaultView;
                CmmDefautView.Sort = "procedure";
                DataRowView[] rs = CmmDefautView.FindRows(fName);
            
			bool assign = false;

			foreach (DataRowView row in rs) { 
				string menuid=row["menu_id"].ToString();
					
				if (CheckPermission(SysObj, SmDefine.ActionTask.Copy, menuid))
				{
					assign = true;
					break;
				}
				
			}
			
			if (assign == false)
			{
				ExMessageBox.Show(-23, SysObj, "Không có quyền sao chép trong mục này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
                
                if (schGrid.ActiveRecord != null)
                {
                    if (CheckExistData())
                    {
                        string keys = "";
                        string[] arrKeys = FieldKey.Split(';');
                        foreach (string key in arrKeys)
                        {
                            if (!(schGrid.DataSource as DataView).Table.Columns.Contains(key.Trim()))
                                MessageBox.Show(string.Format("Khai bao thieu cot [{0}] field trong danh muc danh muc", key));
                            else
                                keys = keys + (string.IsNullOrEmpty(keys) ? "" : ";") + ((object)(schGrid.ActiveRecord as DataRecord).Cells[key.Trim()].Value).ToString().Trim();
                        }
                        object[] Params = { SysObj, SmDefine.ActionTask.Copy, keys };
                        IsShowGrid = false;
                        object o = CallModule(Listinfo["ctrl_f4"].ToString(), Params);
                        if (o != null)
                        {
                            DataTable NewRow = o as DataTable;
                            if (NewRow.Rows.Count > 0)
                            {
                                Text = NewRow.Rows[0][FieldValue].ToString().Trim();
                                StartSearch();
                                schGrid.Focus();
                            }
                        }
                        IsShowGrid = true;
                    }
                    else
                    {
                        ExMessageBox.Show(-5, SysObj, "Mã không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        SearchData(false);
                    }
                }
                else
                {
                    ExMessageBox.Show(-16, SysObj, "Vui lòng chọn dòng sẽ sao chép!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => IsFocus = true));
                }
                e.Handled = true;
            }
		}

        /// <summary>
        /// Runs a method of a separately deployed module. StrExecute is "file;type;method", e.g.
        /// "Catalog.exe;Catalog.FrmItem;Show". The type is created with its parameterless
        /// constructor, and the method is invoked with parameters. Errors are logged and give null.
        /// </summary>
        private object CallModule(string StrExecute, object[] parameters)
		{
			try
			{
				string dll = StartupBase.SysObj.M_StartUp_Path;
                string[] arrMoudle = StrExecute.Split(';');
                // A startup path without a trailing '\' gets one, so the file name can be
                // appended.
                dll = dll + (dll.Substring(dll.Length - 1, 1) == "\\" ? "" : "\\");
                // The module file and its .xml language file under Lang\Message are synchronised
                // before loading, so the newest copy is used.
                StartupBase.SysObj.SynchroFile(".", arrMoudle[0].Trim());

                //Check & Update Xml language
                StartupBase.SysObj.SynchroFile(@".\Lang\Message", arrMoudle[0].Replace(".exe", ".xml"));
                Assembly assembly = Assembly.LoadFile(dll + arrMoudle[0]);

                Type type = assembly.GetType(arrMoudle[1]);
				MethodInfo method = type.GetMethod(arrMoudle[2]);

				object classInstance = Activator.CreateInstance(type, null);
			    try
			    {
			        // A catalogue browse_option is first passed with SysObj and the task to
			        // Extend_oBrowse_SetProperties, when the type has it; errors from this step
			        // are ignored.
			        if (Listinfo.Table.Columns.Contains("browse_option") && Listinfo["browse_option"].ToString().Trim() != "")
			        {
			            var mb = type.GetMethod("Extend_oBrowse_SetProperties");
			            if (mb != null)
			                mb.Invoke(classInstance, new object[] {StartupBase.SysObj, parameters[1], Listinfo["browse_option"]});
			        }
			    }
			    catch (Exception)
			    {
			    }

                // StartupBase.Namespace is switched to the module name (e.g. "Catalog" for
                // "Catalog.exe") for the call and set back afterwards.
                string old_namespace = StartupBase.Namespace;
                StartupBase.Namespace = arrMoudle[0].Replace(".exe", "");
				object o = method.Invoke(classInstance, parameters);
                StartupBase.Namespace = old_namespace;
                return o;
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}

			return null;
        }
        #endregion

        #region IsUsedData
        /// <summary>
        /// Rechecks in the database that the active row still exists by its key columns and returns
        /// false without an active data record. The provider for single-row lookups is built once
        /// and reused until ReLoadControl clears it.
        /// </summary>
        public bool CheckExistData()
		{
            bool result = false;
            if (schGrid.ActiveRecord != null 
                && schGrid.ActiveRecord.RecordType ==
				Infragistics.Windows.DataPresenter.RecordType.DataRecord)
			{
				Infragistics.Windows.DataPresenter.DataRecord dtr = schGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
				string[] ItemFK = FieldKey.Split(';');
				string vWhere = "";
				// Example: FieldKey "ma_kh" and value O'K give ma_kh='O''K'; several keys are
				// joined with " and ".
				foreach (string item in ItemFK)
					vWhere += (vWhere == "" ? "" : " and ") + item.Trim() + "='" + ((object)dtr.Cells[item.Trim()].Value).ToString().Replace("'", "''") + "'";
                string newOrders = Listinfo["order"].ToString();
                    newOrders = newOrders.Replace(';', ',');
                if (FrameLoaderTemp == null)
                    FrameLoaderTemp = new LordeVik.FrameBrowseProvider(StartupBase.SysObj, SQLTableName, "*", newOrders);

                DataTable tb = FrameLoaderTemp.GetFrame(vWhere, 1, 1);
                if (tb.Rows.Count > 0)
                    result = true;
			}
            return result;
		}
        #endregion

		#region Private Property
		/// <summary>
		/// Provider for single-row lookups over all columns in catalogue order (SearchInit,
		/// CheckLostFocus, CheckExistData, GetDmFixCount).
		/// </summary>
		FrameBrowseProvider FrameLoaderTemp;
		/// <summary>
		/// Provider for pages of the show columns; created by FrameProvider or
		/// EditFrameBrowseProvider.
		/// </summary>
		FrameBrowseProvider FrameLoader;
        /// <summary>
        /// First row_number of the page last requested by paging code.
        /// </summary>
        double nTop = 0;
        string SQLTableName;
        /// <summary>
        /// Plain show column names in grid order; also the parts of the tooltip.
        /// </summary>
        private string[] fieldsName;
        private string[] ListFieldsSearch;
        /// <summary>
        /// Guard that is set while code changes the page, the active record or Scr.Value, so the
        /// scroll, selection and key handlers ignore the events these changes raise. Several paths
        /// clear it in a Background callback, once the grid has caught up.
        /// </summary>
        private bool isGridProcessKey = false;
        private string FilterDvcs = "";
        /// <summary>
        /// Grid that hosts this control as a cell editor; set by IsContainXamDataGrid and used for
        /// the tab check in Unloaded.
        /// </summary>
        private XamDataGrid _gridParent = null;
        /// <summary>
        /// Timers are created in the constructor; their Tick handlers are attached and detached
        /// elsewhere.
        /// </summary>
        private DispatcherTimer timer;
        private DispatcherTimer stimer;
        private DispatcherTimer scrolltimer;
		#endregion

		/// <summary>
		/// Shows the page holding NewRow: FrameLoader.SearchFrame, with the catalogue filter and a
		/// key WHERE built from NewRow, replaces TableSource's rows. The scroll bar goes back to 1,
		/// nTop becomes the first returned row_number and the first record is activated.
		/// TableSource and FrameLoader must already exist.
		/// </summary>
		public void ReloadData(DataRow NewRow)
		{
			isGridProcessKey = true;
            TableSource.Clear();
            
			string[] ItemFK = FieldKey.Split(';');
			string vWhere = "";
			foreach (string item in ItemFK)
				vWhere += (vWhere == "" ? "" : " and ") + item.Trim() + "='" + NewRow[item.Trim()].ToString().Replace("'", "''") + "'";
			// Uses Listinfo's own filter, not GetFilter, so Filter, FilterAdd and FilterDvcs do
			// not apply here.
			DataTable tb = FrameLoader.SearchFrame(Listinfo["filter"].ToString(), vWhere, nRow);
			TableSource.Merge(tb);
			Scr.Maximum = FrameLoader.GetRowCount();
			Scr.Value = 1;
			RefreshData();

			nTop = 0;
			isGridProcessKey = false;
			double.TryParse(tb.Rows[0]["row_number"].ToString(), out nTop);
			tb.Clear();
			tb.Dispose();
            
			if (TableSource.Rows.Count > 0)
                schGrid.ActiveRecord = schGrid.Records[0];
            
			isGridProcessKey = false;
		}

        /// <summary>
        /// Key-up for the text box and the grid, told apart by the type name in sender.ToString();
        /// errors are logged.
        /// </summary>
        private void Control_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // ShowStyle 0/2 with editable lookup: Back and Delete, and plain letters or digits
                // (unless Ctrl is the only modifier), start the 200 ms search and open the grid.
                // Escape clears the text and opens the grid, F5 closes it, and arrows and Enter
                // are handled in key-down.
                if (sender.ToString().Contains("JalroTra.TextBoxAutoComplete"))
                {
            switch (ShowStyle)
            {
                case 0:
                case 2:
                    if (LookupMode == true && IsReadOnly == false)
                    {
                     switch (e.Key)
                    {
                        case Key.Back:
                        case Key.Delete:
                            StartSearch();
                            IsShowGrid = true;
							break;
						case Key.Return:
						case Key.Left:
						case Key.Up:
						case Key.Right:
						case Key.Down:
							{
								break;
							}
						case Key.Escape:
							{
								TextInOutput.Background = txtBrush;
								Text = "";
								IsShowGrid = true;
								break;
							}
						case Key.F5:
							{
								TextInOutput.Background = txtBrush;
								IsShowGrid = false;
								break;
							}
						default:
							// Key.A–Z, D0–D9 and NumPad0–9 are contiguous ranges of the Key enum,
							// so these comparisons cover letters and both rows of digits.
							if (e.Key >= Key.A && e.Key <= Key.Z || e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
								if (Keyboard.Modifiers != ModifierKeys.Control)
								{
									StartSearch();
							        IsShowGrid = true;
								}
							break;
					}
				}
				break;
			// ShowStyle 1: once the text no longer equals the chosen row's value, Back drops the
			// row and reloads, and any other key reloads and raises ValueChanged. F5 opens the
			// grid, and Escape clears text and row when the control is editable.
			case 1:
			    switch (e.Key)
			    {
			        case Key.Back:
			            if (rowResult != null && !rowResult[FieldValue].ToString().Trim().Equals(TextInOutput.Text.Trim()))
			            {
			                rowResult = null;
			                SearchData(false);
			            }
			            break;
			        case Key.F5:
			            EditLookupMode(true);
			            break;
			        case Key.Escape:
			            if (IsReadOnly == false)
			            { 
                            Text = "";
                            rowResult = null;
			            }
		                break;

                        default:
                            if (rowResult != null && !rowResult[FieldValue].ToString().Trim().Equals(TextInOutput.Text.Trim()))
                            {
                                SearchData(true);
                                if (ValueChanged != null) ValueChanged();
                            }
                            break;
			    }
			    break;
		}
            }
                else if (sender.ToString().Contains("Infragistics.Windows.DataPresenter.XamDataGrid"))
                {
                    // Escape in the grid clears the text, reloads the unfiltered first page, takes
                    // row 0 as rowResult (ShowStyle 0/2) and returns focus to the text box.
                    switch (e.Key)
                    {
                        case Key.Escape:
                            if (IsReadOnly == false)
                            {
                            Text = "";
                                SearchData(false);

								if (TableSource != null && TableSource.Rows.Count > 0 && (ShowStyle == 0 || ShowStyle == 2)) GetRowResult(0);
                            	TextInOutput.Focus();
                        }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
		}

		/// <summary>
		/// Restores the normal background and arms stimer; its tick stops the timer and runs one
		/// SearchData, so the query runs outside the key handler.
		/// </summary>
		public void StartSearch()
		{
			TextInOutput.Background = txtBrush;
			stimer.Start();
		}

		/// <summary>
		/// Designed background captured in the constructor.
		/// </summary>
		private Brush txtBrush;

		/// <summary>
		/// Resolves the typed text to one exact row in the database; IsOwnLookup controls use
		/// OwnLookup instead.
		/// </summary>
		public void SearchInit()
		{
            if (IsOwnLookup) { OwnLookup(); return; }
            //Must be reset every time
            try
            {
                // rowResult is cleared first, so no match leaves it null; missing settings are
                // reloaded without focus handling.
                rowResult = null;
                if (TableSource == null || Listinfo == null)
                    ReLoadControl(false);

			    if (Listinfo != null && !string.IsNullOrEmpty(TextInOutput.Text.Trim()))
			    {
			        if (!TextInOutput.Text.Trim().Equals(""))
			        {
			            if (AllowEmty || AllowWrong)
			                TextInOutput.Text = TextInOutput.Text.Trim();
			            string filter = string.Empty;
			            string Filter = GetFilter();
			            if (!string.IsNullOrEmpty(Filter))
			                filter = "(" + Filter + ") and ";
			            // Example: filter "a=1", value field ma_kh and text K'01 give "(a=1) and
			            // ma_kh = N'K''01'"; at most one row is fetched.
			            filter = filter + FieldValue + " = N'" + TextInOutput.Text.Trim().Replace("'", "''") + "'";

			            string newOrders = Listinfo["order"].ToString();
			            newOrders = newOrders.Replace(';', ',');
			            if (FrameLoaderTemp == null)
			                FrameLoaderTemp = new FrameBrowseProvider(StartupBase.SysObj, SQLTableName, "*", newOrders);

			            DataTable tmpTable = FrameLoaderTemp.GetFrame(filter, 1, 1);
			            if (tmpTable.Rows.Count > 0)
			            {
			                // On a hit, the paging provider's @Filter is pointed at the same
			                // clause and that row becomes both the grid's only data and rowResult.
			                if (FrameProvider != null)
			                    FrameProvider.SqlCmd.Parameters["@Filter"].Value = filter;
			                SetTableSource(tmpTable);
			                rowResult = tmpTable.Rows[0];
			            }
			        }
			        else
			        {
			            if (TableSource != null)
			                if (TableSource.Rows.Count > 0)
			                    GetRowResult(0);
			        }
			    }
			}
            catch(Exception ex) 
		    {
		        ErrorLog.CatchMessage(ex);
            }
		}

		/// <summary>
		/// Loads the first nRow rows into the grid. Errors go to ErrorLog, and it returns without
		/// change when no provider can be built.
		/// </summary>
		public void SearchData(bool Selection)
		{
            try
            {
            string filter = GetFilter();

		    if (!string.IsNullOrEmpty(TextInOutput.Text.Trim()))
		    {
                    EditFieldsSearch();
                    EditnRow();
                    // The match clause comes from Sys.Func.GetLookupFilter with lookup_pos, the
                    // text with quotes doubled and ListFieldsSearch; a filter is added in front as
                    // "(filter) and (match)".
                    string filterLookup = Sys.Func.GetLookupFilter(lookup_pos, TextInOutput.Text.Trim().Replace("'", "''"), ListFieldsSearch);

			        if (!string.IsNullOrEmpty(filter))
			            filterLookup = "(" + filter + ") and (" + filterLookup + ")";

			        if (FrameProvider == null)
			            return;

			        DataTable newRows = FrameProvider.GetFrame(filterLookup, 1, nRow);

				SetTableSource(newRows);
				rowResult = null;

				if (TableSource.Rows.Count > 0)
				{
					// Holding the guard while Scr changes keeps Scr_ValueChanged from paging; the
					// scroll bar is reset to the new total, and row 0 becomes rowResult.
					isGridProcessKey = true;
					Scr.Maximum = FrameProvider.GetRowCount();
					Scr.Value = 1;
					nTop = 0;
					isGridProcessKey = false;
					GetRowResult(0);
				}
			}
			else
			{
				// With no text, the filter alone is used ("1=1" when blank) and rowResult is left
				// as it was.
				string filterAll = string.Empty;
                if (!string.IsNullOrEmpty(filter))
                    filterAll = "(" + filter + ") and ";
                    filterAll += "1=1";

		        if (FrameProvider == null)
		            return;
		        DataTable newRows = FrameProvider.GetFrame(filterAll, 1, nRow);

				SetTableSource(newRows);
				if (TableSource.Rows.Count > 0)
				{
					isGridProcessKey = true;
					Scr.Maximum = FrameProvider.GetRowCount();
					Scr.Value = 1;
					nTop = 0;
					isGridProcessKey = false;
				}
			}
            }
            catch(Exception ex) {
                ErrorLog.CatchMessage(ex);
            }
		}
        
		#region FrameProvider - call InitFrame
		/// <summary>
		/// Builds the paging provider on first use from table_view, the order (e.g. "ngay;so_ct"
		/// becomes "ngay,so_ct") and the bracketed show columns. It returns null, so callers stop,
		/// when Listinfo is missing or any show column name is empty; createColumnShow runs first
		/// if needed.
		/// </summary>
		LordeVik.FrameBrowseProvider FrameProvider
		{
			get
			{
				if (FrameLoader != null) 
					return FrameLoader;

				if (Listinfo == null) 
					return null;

				if (ListNameFieldShow == null) 
					createColumnShow();

				if (ListNameFieldShow == null || ListNameFieldShow.Length == 0 || ListNameFieldShow.Any(x => string.IsNullOrEmpty(x))) 
					return null;


				SQLTableName = Listinfo["table_view"].ToString().Trim();

				string strOrder = Listinfo["order"].ToString();
				strOrder = strOrder.Replace(';', ',');

				string col = string.Join(",", ListNameFieldShow);

				FrameLoader = new LordeVik.FrameBrowseProvider(StartupBase.SysObj, SQLTableName, col, strOrder);

				return FrameLoader;
			}
		}
		#endregion

        /// <summary>
        /// Trimmed lookup_pos setting passed to GetLookupFilter; "1" when there is no Listinfo.
        /// </summary>
        private string lookup_pos
        {
            get
            {
                if (Listinfo == null)
                    return "1";
                else return Listinfo["lookup_pos"].ToString().Trim();
            }
        }
		/// <summary>
		/// Looks for a row whose value starts with the typed text (like N'text%') inside the filter
		/// and fetches at most one. A returned row becomes rowResult and replaces the text with its
		/// full value; otherwise rowResult is cleared.
		/// </summary>
		private void SearchDataSecond()
		{
		    try
		    {
		        if (Listinfo != null)
		        {
		            string filter = GetFilter();
		            string sFilter = FieldValue + " like N'" + TextInOutput.Text.Trim().Replace("'", "''") +"%'";

		            if (!string.IsNullOrEmpty(filter))
		                sFilter = sFilter + " and (" + filter + ")";

		            DataTable DsFind = FrameProvider.GetFrame(sFilter, 1, 1);
		            SetTableSource(DsFind);
		            if (TableSource.Rows.Count == 1)
		            {
						GetRowResult(0);
                        TextInOutput.Text = rowResult[FieldValue].ToString().Trim();
		            }
		            else
		            {
		                rowResult = null;
		            }
		        }
		    }
		    catch(Exception ex)
		    {
		        ErrorLog.CatchMessage(ex);
            }
        }
		#region Check data
		/// <summary>
		/// Validates the text before focus leaves. Only ShowStyle 0/2 with lookup on and an
		/// editable box is checked; everything else passes, as do errors, which are logged.
		/// IsOwnLookup controls use their own check.
		/// </summary>
		public bool CheckLostFocus()
		{
            if (IsOwnLookup) return OwnCheckLostFocus();
            try
            {
		    if ((ShowStyle == 0 || ShowStyle == 2) && LookupMode && !IsReadOnly)
			{
			    if (AllowEmty == false && string.IsNullOrEmpty(TextInOutput.Text.Trim()))
				    return false;

		        // Non-blank text is checked only once grid columns exist (fieldsName). An exact
		        // FieldValue match inside the filter passes, and that row becomes the grid's data.
		        if (fieldsName != null && !string.IsNullOrEmpty(Text.Trim()))
				{
			        if (Listinfo == null || SQLTableName == null)
			            ReLoadControl();
			        if (SQLTableName != null && !SQLTableName.Trim().Equals("") && Listinfo != null)
			        {
			            string filter = GetFilter();
			            string sFilter = string.Empty;

			            if (!string.IsNullOrEmpty(filter))
			                sFilter = "(" + filter + ") and ";
			            sFilter = sFilter + "(";
			            sFilter = sFilter + FieldValue + " = N'" + TextInOutput.Text.Trim().Replace("'", "''") + "'";
			            sFilter = sFilter + ")";

			            string newOrders = Listinfo["order"].ToString();
			            newOrders = newOrders.Replace(';', ',');
			            if (FrameLoaderTemp == null)
			                FrameLoaderTemp = new FrameBrowseProvider(StartupBase.SysObj, SQLTableName, "*", newOrders);

			            DataTable tmpTable = FrameLoaderTemp.GetFrame(sFilter, 1, 1);
			            if (tmpTable.Rows.Count > 0)
			            {
			                SetTableSource(tmpTable);
							return true;
			            }
			        }

			        // Without a match, the text passes only when AllowWrong is set or it equals
			        // the chosen row's value exactly.
			        if (!AllowWrong && rowResult == null)
			            return false;
					
			        if (!AllowWrong && !TextInOutput.Text.Trim().Equals(rowResult[FieldValue].ToString()))
			            return false;
			    }
			}
            }
            catch(Exception ex)
            {
		        ErrorLog.CatchMessage(ex);
            }
            return true;
		}
		#endregion
        
		#region Create Event
		/// <summary>
		/// Detaches first so that repeated calls never add the same handler twice; true then
		/// attaches the text-changed handler (opening the grid while typing) and the grid
		/// double-click.
		/// </summary>
		private void CreateEvent(bool lMode)
		{
			TextInOutput.TextChanged -= TextInOutput_TextChanged;
			schGrid.MouseDoubleClick -= schGrid_MouseDoubleClick;
			if (lMode)
			{
				TextInOutput.TextChanged += TextInOutput_TextChanged;
				schGrid.MouseDoubleClick += schGrid_MouseDoubleClick;
			}
		}
		  
        #endregion

		#region Get Values

		/// <summary>
		/// Backing field for RowResult; many paths write it directly, which bypasses the getter's
		/// lookup.
		/// </summary>
		DataRow rowResult;

        /// <summary>
        /// Applies the active grid record. It needs a data record, a grid column named FieldValue
        /// and a non-null value.
        /// </summary>
        private void EnterValueTextbox()
        {
			Infragistics.Windows.DataPresenter.DataRecord dtr = (Infragistics.Windows.DataPresenter.DataRecord)schGrid.ActiveRecord;
			if (dtr == null) 
				return;
        
			if (!(from p in schGrid.FieldLayouts[0].Fields.AsEnumerable() where p.Name == FieldValue select p).Any())
				return;
        	
			// Pending edits in the bound table are accepted, rowResult is fetched again from the
			// database for this index, and Text gets the trimmed value.
			if (dtr.Cells[FieldValue].Value != null){
					
				(schGrid.DataSource as DataView).Table.AcceptChanges();
				GetRowResult(dtr.Index);
				Text = dtr.Cells[FieldValue].Value.ToString().Trim();
				// True stores the "\n" marker in OldValue, and false makes OldValue the new Text.
				IsDataChanged = (OldValue != Text);
				if (ValueChanged != null) ValueChanged();
			}
        }
		/// <summary>
		/// Fetches the full database row for the indexRow-th row of TableSource's default view by
		/// matching every grid column except row_number. An index out of range, or no TableSource,
		/// returns early and leaves rowResult as it was; errors are logged.
		/// </summary>
		public void GetRowResult(int indexRow)
		{
            try
            {
            if (TableSource == null) return;

			if (indexRow < 0 || indexRow >= TableSource.DefaultView.Count)
				return;
            
			string vWhere = "";
			// A culture with '.' as the decimal separator keeps the SQL number literal independent
			// of the user's culture, e.g. 1234.5 prints as 1234.5 even where ',' is the decimal
			// mark.
			System.Globalization.CultureInfo curCul =
				System.Globalization.CultureInfo.CreateSpecificCulture("en-En");
			curCul.NumberFormat.NumberDecimalSeparator = ".";
			curCul.NumberFormat.NumberGroupSeparator = ",";
            for (int i = 0; i < schGrid.FieldLayouts[0].Fields.Count; ++i)
            {
				Field f = schGrid.FieldLayouts[0].Fields[i];
				
				// row_number is a paging column of the loaded page, so it is not used to match the
				// database row.
				if (f.Name.ToLower() == "row_number")
					continue;

				object v = TableSource.DefaultView[indexRow][schGrid.FieldLayouts[0].Fields[i].Name];
			
				if (v != null && v != DBNull.Value)
				{
					// Dates compare as 'yyyyMMdd' text, Decimal and Double values as numbers, and
					// any other value as N'...' with quotes doubled; NULLs use IS NULL. Example:
					// [ma_kh] = N'K''1' AND [tien] = 1234.5 AND [ghi_chu] IS NULL.
					if (v.GetType().Name.Equals("DateTime"))
					{
						vWhere += "[" + f.Name + "] = N'" + (string.IsNullOrEmpty(v.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)v)) + "'";
					}
					else if (v.GetType().Name.Equals("Decimal") || v.GetType().Name.Equals("Int") || v.GetType().Name.Equals("Double") || v.GetType().Name.Equals("Float"))
					{
						if (v.ToString().Trim() == "") v = "0";
                        //Fix decimal ton tai dang phay
						vWhere += "[" + f.Name + "] = " + Convert.ToDecimal(v).ToString(curCul);
					}
					else
					{
						vWhere += "[" + f.Name + "] = N'" + v.ToString().Replace("'", "''") + "'";
					}
				}
				else
					vWhere += "[" + f.Name + "] IS NULL";
            
				if (i != schGrid.FieldLayouts[0].Fields.Count - 1)
					vWhere += " AND ";
			}
            // GetSQLValue runs the built condition on the page provider; a null result leaves
            // rowResult null.
            rowResult = FrameLoader.GetSQLValue(vWhere);
            }
            catch(Exception ex) {
                ErrorLog.CatchMessage(ex);
            }
		}

		#endregion
		#region Cross
		/// <summary>
		/// Key column list from Listinfo["key"], separated by ';'; read once behind the "NULLVALUE"
		/// marker and refreshed by ReLoadControl.
		/// </summary>
		string _fieldKey = "NULLVALUE";
		public string FieldKey
		{
			get
			{
				if (_fieldKey == "NULLVALUE")
                _fieldKey = Listinfo["key"].ToString().Trim();
				return _fieldKey;
			}
		}

		string _fieldValue = "";
		/// <summary>
		/// Column whose value appears in the text; read from Listinfo["value"] while the cache is
		/// empty and refreshed by ReLoadControl.
		/// </summary>
		public string FieldValue
		{
		    get
			{
				if (_fieldValue == "")
					_fieldValue = Listinfo["value"].ToString().Trim();
				
				return _fieldValue;
			}
		}


		string _isdmfix = "";
		/// <summary>
		/// dmfix 1 forces it on; -1 follows Listinfo["dmfix"] == "1", with blank counted as "0" and
		/// cached; any other dmfix value turns it off.
		/// </summary>
		public bool IsDmFix
		{
			get
			{
				if (_isdmfix == "" && Listinfo != null)
                {
					_isdmfix = Listinfo["dmfix"].ToString().Trim();
                    if (_isdmfix == "") _isdmfix = "0";
                }
				return dmfix == 1 || _isdmfix == "1" && dmfix == -1;
			}
		}
        #endregion

		#region View Grid - GridSearch

		#region LayoutControl

        /// <summary>
        /// Rebuilds the grid's single field layout from ListFieldsShow and fills fieldsName and
        /// ListNameFieldShow in the same order. Each spec is a column name, optionally followed by
        /// ':'-separated options, e.g. "ten:H=Name:200" gives column ten with header Name and width
        /// 200. Errors are logged.
        /// </summary>
        private void createColumnShow()
        {
            try
            {
				if (ListFieldsShow == null)
					EditFieldsShow();

				if (ListFieldsShow == null)
					return;

				if (ListFieldsShow.Count() > 0)
                {
                    int i, j;
                    fieldsName = new string[ListFieldsShow.Count()];

                    schGrid.FieldLayouts.Clear();
                    FieldLayout newLifLayout = new FieldLayout();
                    ListNameFieldShow = new string[ListFieldsShow.Count()];

                    for (j = 0; j < ListFieldsShow.Count(); j++)
                    {
                        // Options without '=': E editable, D date editor, N numeric editor, N0 and
                        // N1 numeric with the M_IP_TIEN or M_IP_TIEN_NT format, NE ExRateTextBox,
                        // IV hidden, HR, HL and HC read-only with right, left or centre alignment;
                        // a bare number sets the width.
                        if (ListFieldsShow[j].Contains(':'))
                        {
                            string[] arrFileField = null;
                            arrFileField = ListFieldsShow[j].Trim().Split(':');
                            fieldsName[j] = arrFileField[0].Trim();
                            ListNameFieldShow[j] = "[" + arrFileField[0].Trim() + "]";
                            Field newGridField = new Field() { Name = arrFileField[0].Trim() };
                            // Caps each configured column at 480 pixels.
                            newGridField.Settings.CellMaxWidth = 480;

                            for (i = 1; i <= arrFileField.Length - 1; i++)
							{
								if (arrFileField[i].IndexOf('=') < 0)
								{
									switch (arrFileField[i].Trim().ToUpper()) // set option in files , N
									{
										case "E":
											newGridField.Settings.AllowEdit = true;
											break;
										case "D":
											newGridField.Settings.EditorType = typeof(DateTextBox);
											break;
										case "N":
											newGridField.Settings.EditorType = typeof(NumericTextBox);
											break;
										case "N0":
                                            string ss_s = (string)Sys.Option["M_IP_TIEN"];
											if (arrFileField[i].ToUpper().Contains(":I0")) ss_s += ";#";
											Style sty_n = new Style(typeof(XamNumericEditor));
											Setter ss_setter = new Setter(XamNumericEditor.FormatProperty, ss_s);
											Setter ss_setter_f = new Setter(XamNumericEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
											// The mask is "{double:-18.d}" with d taken from
											// GetFormatDecimal, e.g. "#,##0.00" gives
											// {double:-18.2}.
											string mask_n = "{" + string.Format("double:-18.{0}", (GetFormatDecimal((string)Sys.Option["M_IP_TIEN"]))) + "}";
											Setter ss_setter_s = new Setter(XamMaskedEditor.MaskProperty, mask_n);
											sty_n.Setters.Add(ss_setter_s);
											sty_n.Setters.Add(ss_setter);
											sty_n.Setters.Add(ss_setter_f);
											
											newGridField.Settings.EditorStyle = sty_n;
											// Tag keeps a composite format string built from the
											// same option, e.g. "#,##0" gives "{0:#,##0}".
											newGridField.Tag = "{" + string.Format("0:{0}", (string)Sys.Option["M_IP_TIEN"]) + "}";
											newGridField.Settings.AllowSummaries = true;
											
											break;
										case "N1":
											string ss_ss = (string)Sys.Option["M_IP_TIEN_NT"];
											if (arrFileField[i].ToUpper().Contains(":I0")) ss_ss += ";#";
											Style sty_n1 = new Style(typeof(XamNumericEditor));
											Setter ss_setter_n1 = new Setter(XamNumericEditor.FormatProperty, ss_ss);
											Setter ss_setter_n1_f = new Setter(XamNumericEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
											string mask = "{" + string.Format("double:-18.{0}", (GetFormatDecimal((string)Sys.Option["M_IP_TIEN_NT"]))) + "}";
											Setter ss_setter_n1_s = new Setter(XamMaskedEditor.MaskProperty, mask);
											sty_n1.Setters.Add(ss_setter_n1);
											sty_n1.Setters.Add(ss_setter_n1_s);
											sty_n1.Setters.Add(ss_setter_n1_f);
											
											newGridField.Settings.EditorStyle = sty_n1;
											newGridField.Tag = "{" + string.Format("0:{0}", (string)Sys.Option["M_IP_TIEN_NT"]) + "}";													
                                            newGridField.Settings.AllowSummaries = true;
											break;
										case "NE":
											newGridField.Settings.EditorType = typeof(ExRateTextBox);
											break;
                                        case "IV":
                                            // Hidden columns are still selected and still go into
                                            // the row match in GetRowResult.
                                            newGridField.Visibility = Visibility.Collapsed;
                                            break;
                                        // The three alignment options build the same read-only
                                        // text editor style and differ only in the alignment
                                        // value.
                                        case "HR":
                                            {
                                                var readonlyInPlaceEditorStyle = new Style(typeof(XamTextEditor));
                                                Setter readOnlySetter = new Setter(ValueEditor.IsReadOnlyProperty, true);
                                                readonlyInPlaceEditorStyle.Setters.Add(readOnlySetter);
                                                Setter horAlignmentSetter =
                                                    new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Right);
                                                readonlyInPlaceEditorStyle.Setters.Add(horAlignmentSetter);
                                                horAlignmentSetter =
                                                    new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Right);
                                                readonlyInPlaceEditorStyle.Setters.Add(horAlignmentSetter);
                                                newGridField.Settings.EditorStyle = readonlyInPlaceEditorStyle;
                                            }
                                            break;
                                        case "HL":
                                            {
                                                var readonlyInPlaceEditorStyle = new Style(typeof(XamTextEditor));
                                                Setter readOnlySetter = new Setter(ValueEditor.IsReadOnlyProperty, true);
                                                readonlyInPlaceEditorStyle.Setters.Add(readOnlySetter);
                                                Setter horAlignmentSetter =
                                                    new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
                                                readonlyInPlaceEditorStyle.Setters.Add(horAlignmentSetter);
                                                horAlignmentSetter =
                                                    new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Left);
                                                readonlyInPlaceEditorStyle.Setters.Add(horAlignmentSetter);
                                                newGridField.Settings.EditorStyle = readonlyInPlaceEditorStyle;
                                            }
                                            break;
                                        case "HC":
                                            {
                                                var readonlyInPlaceEditorStyle = new Style(typeof(XamTextEditor));
                                                Setter readOnlySetter = new Setter(ValueEditor.IsReadOnlyProperty, true);
                                                readonlyInPlaceEditorStyle.Setters.Add(readOnlySetter);
                                                Setter horAlignmentSetter =
                                                    new Setter(HorizontalContentAlignmentProperty,
                                                               HorizontalAlignment.Center);
                                                readonlyInPlaceEditorStyle.Setters.Add(horAlignmentSetter);
                                                horAlignmentSetter =
                                                    new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Center);
                                                readonlyInPlaceEditorStyle.Setters.Add(horAlignmentSetter);
                                                newGridField.Settings.EditorStyle = readonlyInPlaceEditorStyle;
                                            }
                                            break;
                                        default:
                                            {
                                                // a plain number is the column width
                                                double width = -1;
                                                // A part that is not a number leaves width at 0 and
                                                // is ignored.
                                                double.TryParse(arrFileField[i].ToString(), out width);
                                                if (width > 0)
                                                    newGridField.Width = new FieldLength(Convert.ToDouble(width));
                                            }
                                            break;
									}
								}
								else
								{
									// Options with '=' are key=value pairs; only H (header text)
									// and F (decimals) are handled, and other keys are ignored.
									string[] arrTmp = arrFileField[i].Split('=');
									switch (arrTmp[0].Trim().ToUpper()) // set option like H,W
									{
										case "H":
											newGridField.Label = arrTmp[1];
											break;
										case "F": // Format kieu du lieu
											{
											
												string fault = "";
												string sc = "";
												var decimals = 0.0;
												// Example: F=2 gives the mask {double:-18.2} and Tag
												// "{0:#,0.00}"; F=0 or a non-number gives
												// {double:-18.0} and "{0:#,0}".
												double.TryParse(arrTmp[1].Trim(), out decimals);
												if (decimals > 0)
												{
													fault = "{" + string.Format("double:-18.{0}", decimals) + "}";
													sc = ".";
													for (int q = 0; q < decimals; q++)
														sc = sc + "0";
													newGridField.Tag = "{0:#,0" + sc + "}";
												}
												else
												{
													fault = "{double:-18.0}";
													newGridField.Tag = "{0:#,0}";
												}
												Style myStyle = new Style(typeof(XamNumericEditor));
												Setter s1 = new Setter(XamMaskedEditor.MaskProperty, fault);
												Setter s2 = new Setter(XamNumericEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
												myStyle.Setters.Add(s1);
												myStyle.Setters.Add(s2);

												newGridField.Settings.EditorStyle = myStyle;
											}
											break;
									}
								}
							}
                            newLifLayout.Fields.Add(newGridField);
						}
						else
						{
							// A spec without ':' is used as the column name as it stands, without
							// trimming.
							fieldsName[j] = ListFieldsShow[j];
							ListNameFieldShow[j] = "["+fieldsName[j].ToString()+"]";
							Field newGridField = new Field(fieldsName[j].ToString());
							newLifLayout.Fields.Add(newGridField);
						}	
					}
					// Editing is turned off grid-wide through FieldSettings after the layout is
					// added.
					schGrid.FieldLayouts.Add(newLifLayout);

					schGrid.FieldSettings.AllowEdit = false;
					schGrid.FieldSettings.LabelTextAlignment = System.Windows.TextAlignment.Center;
				}
			}
			catch(Exception ex)
			{
				ErrorLog.CatchMessage(ex);
            }
		}

		#endregion

        /// <summary>
        /// Runs 50 ms after the last large scroll bar jump and loads the page that starts at the
        /// scroll bar value; it is ignored while another paging step runs or the grid is empty.
        /// </summary>
        private void dispatcherTimerScroll_Tick(object sender, EventArgs e)
        {
            if (isGridProcessKey || schGrid.ActiveRecord == null || TableSource.Rows.Count <= 0)
                return;

            isGridProcessKey = true;
            nTop = Scr.Value;
            nTop = Math.Max(0, nTop);
            // The clamp keeps the last page full. Example: Maximum 100, nRow 20 and value 95 give
            // nTop min(81, 95) = 81, so rows 81–100 load.
            nTop = Math.Min(Scr.Maximum - nRow + 1, nTop);

            DataTable newRows = FrameProvider.GetFrame(nTop, nRow);
            SetTableSource(newRows);

            // The first record is activated once the grid has rebuilt, and only then is the guard
            // cleared.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    schGrid.ActiveRecord = schGrid.Records[0];
                    isGridProcessKey = false;
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }));
            scrolltimer.Stop();
        }

        #region UpdateLayout
        /// <summary>
        /// Activates the record whose offset from the page's first row_number matches Scr.Value,
        /// e.g. first row 41 and value 45 give index 4, then clears the guard.
        /// </summary>
        private void ArrowDown_UpdateLayout()
        {
            try
            {
                double firstRowNumber;
                double.TryParse(TableSource.Rows[0]["row_number"].ToString(), out firstRowNumber);
                schGrid.ActiveRecord = schGrid.Records[(int)(Scr.Value - firstRowNumber)] as DataRecord;
                isGridProcessKey = false;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Same as ArrowDown_UpdateLayout after paging the grid view down.
        /// </summary>
        private void ArrowUp_UpdateLayout()
        {
            try
            {
                schGrid.ScrollInfo.PageDown();
                double firstRowNumber;
                double.TryParse(TableSource.Rows[0]["row_number"].ToString(), out firstRowNumber);
                schGrid.ActiveRecord = schGrid.Records[(int)(Scr.Value - firstRowNumber)] as DataRecord;
                isGridProcessKey = false;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Each *_UpdateLayout below runs queued after a page reload: it scrolls the view,
        /// activates the last (down) or first (up) record, clears the guard and starts the 500 ms
        /// timer if it is idle.
        /// </summary>
        private void PageDown_UpdateLayout()
        {
            try
            {
                schGrid.ScrollInfo.PageUp();
                schGrid.ExecuteCommand(DataPresenterCommands.RecordLastOverall);
                isGridProcessKey = false;
                if (!timer.IsEnabled)
                    timer.Start();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void PageUp_UpdateLayout()
        {
            try
            {
                schGrid.ScrollInfo.PageDown();
                schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
                isGridProcessKey = false;
                if (!timer.IsEnabled)
                    timer.Start();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Wheel versions of the PageDown and PageUp follow-ups, with the same steps.
        /// </summary>
        private void MouseWheelDown_UpdateLayout()
        {
            try
            {
                schGrid.ScrollInfo.PageUp();
                schGrid.ExecuteCommand(DataPresenterCommands.RecordLastOverall);
                isGridProcessKey = false;
                if (!timer.IsEnabled)
                    timer.Start();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void MouseWheelUp_UpdateLayout()
        {
            try
            {
                schGrid.ScrollInfo.PageDown();
                schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
                isGridProcessKey = false;
                if (!timer.IsEnabled)
                    timer.Start();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Same steps as PageUp_UpdateLayout.
        /// </summary>
        private void ScrollValueChange_UpdateLayout()
        {
            try
            {
                schGrid.ScrollInfo.PageDown();
                schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
                isGridProcessKey = false;
                if (!timer.IsEnabled)
                    timer.Start();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

		/// <summary>
		/// Wheel paging. Wheel up on the first record of a page that does not start at row 1 loads
		/// the nRow rows ending at that row, and elsewhere jumps to the first record. Wheel down on
		/// the last record loads nRow rows starting at that row, and elsewhere jumps to the last
		/// record. The follow-up steps run at Background priority.
		/// </summary>
		void schGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
            try
            {
                if (!(schGrid.ActiveRecord is DataRecord))
                    return;

                double rowNumber;
                // Delta > -1 counts a zero delta as up.
                if (e.Delta > -1) //move up
                {
                    if (schGrid.ActiveRecord.Index == 0 && !isGridProcessKey)
                    {
                        double.TryParse(((((schGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord)).DataItem as DataRowView)["row_number"].ToString()), out rowNumber);
                        if (rowNumber > 1)
                        {
                            isGridProcessKey = true;
                            // Example: row 41 with nRow 20 gives nTop 22, so rows 22–41 load and
                            // the scroll bar moves to 22.
                            nTop = Math.Max(1, rowNumber - nRow + 1);

                            DataTable newRows = FrameProvider.GetFrame(nTop, nRow);
                            SetTableSource(newRows);
                            double.TryParse((TableSource.Rows[0]["row_number"].ToString()), out rowNumber);
                            Scr.Value = rowNumber;

                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                    new Action(() => MouseWheelUp_UpdateLayout()));
                        }
                    }
                    else
                    {
                        schGrid.Records.DataPresenter.ActiveRecord = schGrid.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                    }
                }
                else //move down
                {
                    if (schGrid.ActiveRecord.Index == schGrid.Records.Count - 1 && !isGridProcessKey)
                    {
                        double.TryParse(((((schGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord)).DataItem as DataRowView)["row_number"].ToString()), out rowNumber);
                        if (rowNumber < Scr.Maximum)
                        {
                            isGridProcessKey = true;

                            // The current last row becomes the first row of the new page, and the
                            // scroll bar moves to the new last row.
                            DataTable newRows = FrameProvider.GetFrame(rowNumber, nRow);
                            SetTableSource(newRows);
                            double.TryParse((TableSource.Rows[TableSource.Rows.Count - 1]["row_number"].ToString()), out rowNumber);
                            Scr.Value = rowNumber;
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                new Action(() => MouseWheelDown_UpdateLayout()));
                        }
                    }
                    else
                    {
                        schGrid.Records.DataPresenter.ActiveRecord = schGrid.Records[TableSource.Rows.Count - 1] as Infragistics.Windows.DataPresenter.DataRecord;
                    }
                }
            }
            catch(Exception ex) { 
	            ErrorLog.CatchMessage(ex);
			}
		}
		/// <summary>
		/// Keeps the scroll bar on the active record's row_number; the guard stops the resulting
		/// Scr_ValueChanged from paging.
		/// </summary>
		void schGrid_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
		{
			if (isGridProcessKey)
				return;
			isGridProcessKey = true;
			double rowNumber;
			double.TryParse(((((schGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord)).DataItem as DataRowView)["row_number"].ToString()), out rowNumber);
			Scr.Value = rowNumber;
			isGridProcessKey = false;
		}
		/// <summary>
		/// Key-down for the grid and the text box, told apart by the sender's type name.
		/// </summary>
		private void Control_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (sender.ToString().Contains("Infragistics.Windows.DataPresenter.XamDataGrid"))
			{
				if (schGrid.ActiveRecord == null)
					return;

				double rowNumber;
				switch (e.Key)
				{
					// Modifier keys, F3, F4 and Escape are marked handled in the grid; Escape is
					// then acted on in key-up.
					case Key.F3:
					case Key.F4:
					case Key.LeftShift:
					case Key.RightShift:
					case Key.LeftCtrl:
					case Key.RightCtrl:
					case Key.LeftAlt:
					case Key.RightAlt:
					case Key.Escape:
						e.Handled = true;
						break;
					// Enter applies the active row, returns focus to the text box and closes the
					// popup.
					case Key.Return:
						EnterValueTextbox();
                    
						TextInOutput.Focus();
						EditLookupMode(false);
						break;
					// Up on the first record of a page that does not start at row 1 adds the
					// previous rows at the top instead of replacing the page.
					case Key.Up:
						if (schGrid.ActiveRecord == null)
							schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
						else if (schGrid.ActiveRecord.Index == 0 && !isGridProcessKey)
						{
							double.TryParse(((((schGrid.Records[0] as Infragistics.Windows.DataPresenter.DataRecord)).DataItem as DataRowView)["row_number"].ToString()), out rowNumber);
							if (rowNumber > 1)
							{
								isGridProcessKey = true;
								nTop = Math.Max(1, rowNumber - nRow);

								// Example: row 41 with nRow 20: rows from 61 on are dropped, rows
								// 21–40 (nTop 21, count 20) are inserted in order at the top, and
								// the scroll bar moves to 40.
								DataRow[] drs = TableSource.Select("row_number >= " + (rowNumber + nRow).ToString());
								foreach (DataRow dr in drs)
									TableSource.Rows.Remove(dr);
                            
								// Rows are inserted from last to first at index 0, so they end up
								// in ascending order.
								DataTable tmpRows = FrameProvider.GetFrame(nTop, rowNumber - nTop);
                            
								for (int i = tmpRows.Rows.Count - 1; i >= 0; i--)
								{
									DataRow newRow = TableSource.NewRow();
									newRow.ItemArray = (object[])tmpRows.Rows[i].ItemArray;
									TableSource.Rows.InsertAt(newRow, 0);
								}
								tmpRows.Clear();
								tmpRows.Dispose();

								schGrid.ScrollInfo.PageDown();
								Scr.Value = rowNumber - 1;
								schGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background,
										new Action(() =>
										{
											try
											{
												double firstRowNumber;
												double.TryParse((TableSource.Rows[0]["row_number"].ToString()), out firstRowNumber);
												isGridProcessKey = false;
											}
											catch (Exception ex)
											{
												ErrorLog.CatchMessage(ex);
											}
										}
										));
								e.Handled = true;
							}
						}
						break;
					// Down on the last record of a page below Maximum appends the next rows.
					case Key.Down:
						if (schGrid.ActiveRecord == null)
							schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
						else if (schGrid.ActiveRecord.Index == schGrid.Records.Count-1 && !isGridProcessKey)
						{
							double.TryParse(((((schGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord)).DataItem as DataRowView)["row_number"].ToString()), out rowNumber);
							if (rowNumber < Scr.Maximum)
							{
								isGridProcessKey = true;

								// Example: row 60 with nRow 20 drops rows up to 38, then the 20
								// rows from 61 are merged in and the scroll bar moves to 61.
								DataRow[] dr = TableSource.Select(string.Format("row_number <= {0}", rowNumber - nRow - 2));
								foreach (DataRow row in dr)
									TableSource.Rows.Remove(row);

								DataTable tmpRows = FrameProvider.GetFrame(rowNumber + 1, nRow);
								TableSource.Merge(tmpRows);
								tmpRows.Clear();
								tmpRows.Dispose();

								schGrid.ScrollInfo.PageUp();
								Scr.Value = rowNumber + 1;
								schGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background,
										new Action(() =>
										{
											isGridProcessKey = false;
										}
										));
								e.Handled = true;
							}
						}
						break;
					// PageDown on the last record loads nRow rows starting at that row, so it
					// becomes the first row of the new page, and moves the scroll bar to the new
					// last row.
					case Key.PageDown:
						if (schGrid.ActiveRecord == null)
							schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
						else if (schGrid.ActiveRecord.Index == schGrid.Records.Count - 1 && !isGridProcessKey)
						{
							double.TryParse(((((schGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord)).DataItem as DataRowView)["row_number"].ToString()), out rowNumber);
							if (rowNumber < Scr.Maximum)
							{
								isGridProcessKey = true;
								DataTable newRows = FrameProvider.GetFrame(rowNumber, nRow);
								SetTableSource(newRows);
								schGrid.ScrollInfo.PageUp();
								double.TryParse((TableSource.Rows[TableSource.Rows.Count - 1]["row_number"].ToString()), out rowNumber);
								Scr.Value = rowNumber;
								schGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background,
										new Action(PageDown_UpdateLayout));
								e.Handled = true;
							}
						}
						break;
					// PageUp on the first record loads the nRow rows ending at it (nTop = max(1,
					// row − nRow + 1)), the same as wheel up.
					case Key.PageUp:
						if (schGrid.ActiveRecord == null)
							schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
						else if (schGrid.ActiveRecord.Index == 0 && !isGridProcessKey)
						{
							double.TryParse(((((schGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord)).DataItem as DataRowView)["row_number"].ToString()), out rowNumber);
							if (rowNumber > 1)
							{
								isGridProcessKey = true;
								nTop = Math.Max(1, rowNumber - nRow + 1);
								DataTable newRows = FrameProvider.GetFrame(nTop, nRow);
								SetTableSource(newRows);
								double.TryParse((TableSource.Rows[0]["row_number"].ToString()), out rowNumber);
								Scr.Value = rowNumber;
								schGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background,
										new Action(PageUp_UpdateLayout));
								e.Handled = true;
							}
						}
						break;
				}

				// In the grid, a letter or digit clears Text and moves focus to the text box;
				// Backspace only moves focus.
				if (e.Key >= Key.A && e.Key <= Key.Z || e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
				{
					Text = "";
					TextInOutput.Focus();
				}
				else if (e.Key == Key.Back)
					TextInOutput.Focus();
			}
			else if (sender.ToString().Contains("JalroTra.TextBoxAutoComplete"))
			{
                switch (e.Key)
                {
                    // Enter or Tab in the text box, ignored when it is read-only: cancels the
                    // pending delayed search, then reloads the first page (SearchData) and
                    // resolves the text exactly (SearchInit).
                    case Key.Tab:
                    case Key.Return:
                        {
                        	if (IsReadOnly) 
								return;
                            stimer.Stop();

                            // Marks the data changed when the text differs from OldValue; an
                            // allowed empty text drops rowResult.
                            if (OldValue != null && !OldValue.Trim().Equals(Text.Trim()))
                                IsDataChanged = true;

                            if (AllowEmty == true && string.IsNullOrEmpty(Text.Trim()))
                                rowResult = null;

                            SearchData(false);
                            SearchInit();
                            
                            // With the popup closed, only a failed validation reopens it.
                            if (IsShowGrid == false)
                            {
                                if (!CheckLostFocus())
                                    IsShowGrid = true;
                                return;
                            }

                            // With the popup open, unchanged non-empty text stops here, and a text
                            // that passes validation closes the popup.
                            if (!IsDataChanged && !string.IsNullOrEmpty(TextInOutput.Text))
                                return;

                            if (CheckLostFocus()) { IsShowGrid = false; return; }
                            DataRow[] rows = null;
                            try
                            {
                                // Otherwise the row comes from the loaded page: the first row for
                                // empty text, else the row whose value equals the text, compared
                                // as int or decimal when the column has that type and as text
                                // otherwise.
                                if (TextInOutput.Text == "")
                                {
                                    if (TableSource.Rows.Count == 0) return;
                                    rows = new DataRow[] { TableSource.Rows[0] };
                                }
                                else
                                {
                                    Type dtype = TableSource.Columns[FieldValue].DataType;
                                    if (dtype == typeof(int)) rows = TableSource.Select(FieldValue + " = " + Sys.Data.TryToInt(TextInOutput.Text.Trim()) + "");
                                    else if (dtype == typeof(decimal)) rows = TableSource.Select(FieldValue + " = " + Sys.Data.TryToDec(TextInOutput.Text.Trim()) + "");
                                    else rows = TableSource.Select(FieldValue + " = '" + TextInOutput.Text.Trim().Replace("'", "''") + "'");
                                }
                            }
                            catch (Exception){}

                            // No match, or an error in Select, falls back to row 0; the chosen
                            // row's value then replaces the text and ValueChanged fires.
                            if (rows == null || rows.Length == 0)
                                GetRowResult(0);
                            else
                                GetRowResult(TableSource.Rows.IndexOf(rows[0]));
                            if (rowResult == null)
                                return;

                            TextInOutput.Background = txtBrush;

							if (AllowEmty || AllowWrong)
								Text = rowResult[FieldValue].ToString().Trim();
							else
								Text = rowResult[FieldValue].ToString().Trim();

							TextInOutput.SelectionStart = TextInOutput.Text.Length;

                            if (ValueChanged != null) ValueChanged();
                            if (CheckLostFocus()) IsShowGrid = false;
                            break;
                        }

                    // Down in the text box runs a pending delayed search at once and takes row 0;
                    // with the popup open and rows present, it then moves focus to the grid's
                    // first record. Handled, so the text box does not act on the key.
                    case Key.Down:
                        {
                            bool temp = stimer.IsEnabled; stimer.Stop();
                            if (temp)
                            {
                                SearchData(false);
                                if (TableSource != null && TableSource.Rows.Count > 0)
                                {
                                    GetRowResult(0);
                                }
                            }

                            if (schGrid.Records.Count > 0 && IsShowGrid == true)
                            {
                                schGrid.Focus();
                                schGrid.ActiveRecord = schGrid.Records[0];
                            }
                            e.Handled = true;
                        }
                        break;
                }
                // Alt+T is read from the keyboard state rather than e.Key, which reports
                // Key.System while Alt is held; it runs Add only while the popup is open.
                if(IsShowGrid && Keyboard.IsKeyDown(Key.T) && Keyboard.Modifiers == ModifierKeys.Alt)
                    BtnThem_Click(btnSearchThem, e);
			}
        }

		/// <summary>
		/// Pages the grid when the scroll bar moves; ignored while guarded or when no rows are
		/// loaded.
		/// </summary>
		void Scr_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
            if (isGridProcessKey || TableSource.Rows.Count <= 0) return;
			if (schGrid.ActiveRecord == null || schGrid.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
				schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
        
			double nTopCurrent = 0;
			double.TryParse((((schGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord)).DataItem as DataRowView)["row_number"].ToString(), out nTopCurrent);
        
			double num = (e.NewValue - e.OldValue);
			// Changes larger than one step restart the 50 ms scrolltimer, so the page loads once
			// the jumps stop. Changes of exactly ±1 match none of the three branches and do
			// nothing here.
			if (num > 1 || num < -1)
			{
				if (scrolltimer.IsEnabled)
				{
					scrolltimer.Stop();
					scrolltimer.Start();
				}
				else
					scrolltimer.Start();
			}
			else if (num > 0 && num < 1)
			{
				// A small increase moves to the next record. On the last record it drops rows up
				// to nTopCurrent − nRow − 2, merges the next nRow rows, and moves one record down
				// once the grid has rebuilt.
				int rowIndex = (schGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Index;

				if (rowIndex == schGrid.Records.Count - 1)
				{
					if (nTopCurrent < Scr.Maximum)
					{
						isGridProcessKey = true;
						DataRow[] dr = TableSource.Select(string.Format("row_number<={0}", nTopCurrent - nRow - 2));
						foreach (DataRow row in dr)
							TableSource.Rows.Remove(row);

						DataTable tmpRows = FrameProvider.GetFrame(nTopCurrent + 1, nRow);
						TableSource.Merge(tmpRows);
						tmpRows.Clear();
						tmpRows.Dispose();

						schGrid.ScrollInfo.PageUp();
						this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
						{
							try
							{
								double newStt = schGrid.ActiveRecord.Index + 1;
								schGrid.ActiveRecord = schGrid.Records[(int)newStt] as Infragistics.Windows.DataPresenter.DataRecord;
								isGridProcessKey = false;
							}
							catch (Exception ex)
							{
								ErrorLog.CatchMessage(ex);
							}
						}));
					}
				}
				else
				{
					isGridProcessKey = true;
					schGrid.ActiveRecord = schGrid.Records[rowIndex + 1] as Infragistics.Windows.DataPresenter.DataRecord;
					Scr.Value = double.Parse((((schGrid.Records[rowIndex + 1] as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView)["row_number"].ToString()));
					isGridProcessKey = false;
				}
			}
			else if (num < 0 && num > -1)
			{
				// A small decrease moves to the previous record. On the first record it drops rows
				// from nTopCurrent + nRow on, inserts up to nRow earlier rows at the top in order,
				// and activates the last inserted one.
				int rowIndex = ((schGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord)).Index;
				if (rowIndex == 0)
				{
					if (nTopCurrent > 0)
					{
						isGridProcessKey = true;

						nTop = Math.Max(1, nTopCurrent - nRow);

						// Example: nTopCurrent 41 with nRow 20 removes rows ≥ 61 and fetches rows
						// 21–40 (nTop 21, count 20); NewStt is 19.
						DataRow[] drs = TableSource.Select("row_number >=" + (nTopCurrent + nRow).ToString());
						foreach (DataRow dr in drs)
							TableSource.Rows.Remove(dr);

						DataTable tmpRows = FrameProvider.GetFrame(nTop, nTopCurrent - nTop);
						int NewStt = tmpRows.Rows.Count - 1;

						for (int i = tmpRows.Rows.Count - 1; i >= 0; i--)
						{
							DataRow newRow = TableSource.NewRow();
							newRow.ItemArray = (object[])tmpRows.Rows[i].ItemArray;
							TableSource.Rows.InsertAt(newRow, 0);
						}
						tmpRows.Clear();
						tmpRows.Dispose();

						schGrid.ScrollInfo.PageDown();
						this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
								new Action(() =>
								{
									try
									{
										schGrid.ActiveRecord = schGrid.Records[Math.Max(0, NewStt)] as Infragistics.Windows.DataPresenter.DataRecord;
										isGridProcessKey = false;
									}
									catch (Exception ex)
									{
										ErrorLog.CatchMessage(ex);
									}
								}
								));
					}
				}
				else
				{
					isGridProcessKey = true;
					Scr.Value = double.Parse((((schGrid.Records[rowIndex - 1] as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView)["row_number"].ToString()));
					schGrid.ActiveRecord = schGrid.Records[rowIndex -1] as Infragistics.Windows.DataPresenter.DataRecord;
					isGridProcessKey = false;
				}
			}
		}

		/// <summary>
		/// Same steps as the choose button, then DoubleClick; CreateEvent attaches this only in
		/// lookup mode.
		/// </summary>
		void schGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			EnterValueTextbox();
            
			TextInOutput.Focus();
			EditLookupMode(false);

			if (DoubleClick != null) DoubleClick(sender, e);
		}

        /// <summary>
        /// Walks up the visual tree looking for an ancestor whose type is named ControlHostEditor;
        /// when it finds one, it stores the owning grid in _gridParent. Callers then make the text
        /// box transparent.
        /// </summary>
        private bool IsContainXamDataGrid()
        {
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            bool found = false;
            for (; parent != null && !found; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent.GetType().Name.Equals("ControlHostEditor"))
                {
                    found = true;
                    CellValuePresenter cellValuePresenter = JalroTra.ControlLib.ControlFunction.GetCellValuePresenter(parent as ControlHostEditor);
                    if (cellValuePresenter != null)
                        _gridParent = cellValuePresenter.DataPresenter as XamDataGrid;
                }
            }
            return found;
        }

        public XamDataGrid GetXamDataGrid()
        {
            return schGrid;
        }

		#endregion

		#region Resolve Event

		/// <summary>
		/// Toggling HorizontalOffset between 0 and a tiny value makes the popup of the last focused
		/// lookup place itself again; 0.00000001 is too small to show.
		/// </summary>
		internal static void OnLocationChanged()
		{
			if (TextBoxAutoComplete.LastFocusedTextBox != null && TextBoxAutoComplete.LastFocusedTextBox.ParentControl != null)
			{
				TextBoxAutoComplete.LastFocusedTextBox.ParentControl.popup.HorizontalOffset = TextBoxAutoComplete.LastFocusedTextBox.ParentControl.popup.HorizontalOffset == 0 ? 0.00000001 : 0;
			}
		}

		/// <summary>
		/// Closes the popup of the last focused lookup.
		/// </summary>
		internal static void OnIsMouseCaptureWithinChanged()
		{
			if (TextBoxAutoComplete.LastFocusedTextBox != null && TextBoxAutoComplete.LastFocusedTextBox.ParentControl != null)
			{
				TextBoxAutoComplete.LastFocusedTextBox.ParentControl.EditLookupMode(false);
			}
		}

        /// <summary>
        /// Popup state saved by OnDeactivated for OnActivated to restore.
        /// </summary>
        private bool showBeforeDeActive=false;

        /// <summary>
        /// Restores the saved popup state, which reloads stale data when reopening, and forgets the
        /// last focused lookup.
        /// </summary>
        internal static void OnActivated()
		{
			if (TextBoxAutoComplete.LastFocusedTextBox != null)
			{
                AutoCompleteTextBox parentControl = TextBoxAutoComplete.LastFocusedTextBox.ParentControl;
                if (parentControl != null)
                {
					parentControl.IsShowGrid = parentControl.showBeforeDeActive;
					TextBoxAutoComplete.LastFocusedTextBox = null;
				}
			}
		}

		/// <summary>
		/// Saves and closes the popup when the application deactivates; when the host window is
		/// hidden, it saves closed and forgets the lookup instead.
		/// </summary>
		internal static void OnDeactivated()
		{
			if (TextBoxAutoComplete.LastFocusedTextBox != null)
			{
				AutoCompleteTextBox parentControl = TextBoxAutoComplete.LastFocusedTextBox.ParentControl;
                if (parentControl != null)
                {
				    Window w = Window.GetWindow(parentControl);
                    if (w != null && w.Visibility != Visibility.Visible)
                    {
					    parentControl.showBeforeDeActive = false;
					    TextBoxAutoComplete.LastFocusedTextBox = null;
				    }
				    else 
				    {
					    parentControl.showBeforeDeActive = parentControl.IsShowGrid;
					    parentControl.IsShowGrid = false;
                    }
				}
			}
		}
        #endregion

		#region Update Parent

        public void RefreshData() { }
        #endregion

        #region Focus
        /// <summary>
        /// Runs when focus enters the text box, and from ReLoadControl with null args.
        /// </summary>
        private void TextInOutput_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Listinfo != null && Listinfo.RowState != DataRowState.Detached)
            {
                if (IsDmFix && IsReadOnly)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                     new Action(delegate()
                     {
                         var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                         UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                         if (keyboardFocus != null)
                             keyboardFocus.MoveFocus(tRequest);
                     }));
                    return;
                }
            }

            // A read-only dmfix control passes focus on at idle, and an open popup means focus is
            // moving inside the control, so either case returns before the rest.
            if (IsShowGrid)
                return;

            if (!timer.IsEnabled)
                timer.Start();

            // OldValue is taken and IsDataChanged cleared only when focus comes from outside this
            // control, or on the null-args call from ReLoadControl.
            if (e != null && e.OldFocus != null && !JalroTra.ControlLib.ControlFunction.IsRelated(this, e.OldFocus as DependencyObject) || e == null)
            {
                OldValue = Text;
                IsDataChanged = false;
            }

            SetAllFocus();

            // The text is looked up again when the cached row does not match it; then the dmdvcs
            // filter is refreshed, the text trimmed, PreviewGotFocus raised and the whole text
            // selected (except for an empty ListID or dmqs lists).
            if (IsOwnLookup)
            {
                if (SearchWhenGotFocus) SearchInit();
            }
            else if (RowResult == null || !TextInOutput.Text.Trim().Equals(RowResult[FieldValue].ToString().Trim()))
                SearchInit();

            AddFilterDvcs();

            if (!IsReadOnly)
            {
                TextInOutput.Background = txtBrush;
                TextInOutput.Text = TextInOutput.Text.Trim();
            }

            if (PreviewGotFocus != null) PreviewGotFocus(this, e);

            if (string.IsNullOrEmpty(ListID) || ListID.ToLower().Contains("dmqs"))
                return;

            TextInOutput.SelectionStart = 0;
            TextInOutput.SelectionLength = TextInOutput.Text.Length;
        }

        /// <summary>
        /// Guards focus leaving the control; any exception here is swallowed.
        /// </summary>
        private void UserControl_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                DependencyObject newFocus = e.NewFocus as DependencyObject;
                if (newFocus == null)
                    return;

                // Moves to nothing, or between the control's own parts (text box, grid and its
                // descendants, buttons, refresh link), are not checked.
                if (newFocus == schGrid || newFocus == TextInOutput || newFocus == btnSearchThem || newFocus == btnSearchCopy
                    || newFocus == btnSearchSua || newFocus == btnSearchChon || newFocus == btnSearchXem
                    || newFocus == btnSearchField || newFocus == hprefresh)
                    return;

                if (JalroTra.ControlLib.ControlFunction.IsRelated(schGrid, newFocus))
                    return;

                // A failed check cancels the focus change, paints the text box red and asks for
                // focus again at Background priority.
                if (!CheckLostFocus())
                {
                    e.Handled = true;
                    TextInOutput.Background = Brushes.Red;
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => IsFocus = true));
                }
                else
                {
                    timer.Stop();
                    if (IsContainXamDataGrid())
                        TextInOutput.Background = Brushes.Transparent;
                    else
                        TextInOutput.Background = txtBrush;

                    // On success, an allowed empty text, or an allowed wrong text not found in the
                    // loaded page, drops rowResult.
                    if (AllowEmty && string.IsNullOrEmpty(Text.Trim()) && TableSource != null)
                        rowResult = null;

                    if (AllowWrong && TableSource != null)
                    {
                        string filter = FieldValue + " = '" + TextInOutput.Text.Trim().Replace("'", "''") + "'";
                        DataRow[] rows = TableSource.Select(filter);
                        if (rows.Count() == 0)
                            rowResult = null;
                    }

                    if (OldValue != null && !OldValue.Trim().Equals(Text.Trim()))
                        IsDataChanged = true;

                    // Reading RowResult here can run SearchInit when nothing is cached.
                    if (RowResult != null && Text.Trim().ToLower().Equals(rowResult[FieldValue].ToString().Trim().ToLower()))
                    {
                        string value = rowResult[FieldValue].ToString().Trim();
                        string text = Text.Trim();
                        if (value != text)
                            Text = text;
                    }

                    IsShowGrid = false;
                    if (PreviewLostFocus != null) PreviewLostFocus(sender, e);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Forwards TextChanged, then opens the grid once the trimmed text differs from OldValue,
        /// is non-empty, has at least MinimalCharacter characters and the box is focused and
        /// editable.
        /// </summary>
        private void TextInOutput_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextChanged != null) TextChanged(sender, e);

            // A null OldValue means focus has not yet entered from outside, so text set by code
            // does not open the grid.
            if (OldValue == null || TextInOutput.Text.Trim().Equals(OldValue.Trim()))
                return;

            if (!TextInOutput.Text.Trim().Equals("") && TextInOutput.Text.Trim().Length >= MinimalCharacter && IsFocus && !IsReadOnly)
                EditLookupMode(true);
        }

        public bool IsSkipFocus { get; set; }

        /// <summary>
        /// A Form host decides through OnCanFocus; otherwise the control can take focus when it is
        /// editable, enabled and not IsSkipFocus.
        /// </summary>
        public bool CanFocus()
        {
            if (ParentControl is Form)
                return (ParentControl as Form).OnCanFocus(this);

            return !IsReadOnly && TextInOutput.IsEnabled && !IsSkipFocus;
        }

        public void SetFocus()
        {
            TextInOutput.Focus();
        }
        #endregion

        #region Popup
        /// <summary>
        /// Returns one placement whose point is the text box's position in the main window,
        /// negated; e.g. a text box at (120, 40) gives (-120, -40). Errors give null.
        /// </summary>
        private CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {
            try
            {
                Point point = TextInOutput.TranslatePoint(new Point(0, 0), Application.Current.MainWindow);
                CustomPopupPlacement placement = new CustomPopupPlacement();
                placement.Point = new Point(-point.X, -point.Y);
                return new CustomPopupPlacement[] { placement };
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return null;
        }
        #endregion

        #region Tooltip
        /// <summary>
        /// The tooltip is rebuilt each time it opens, so it follows the current row.
        /// </summary>
        private void UserControl_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            this.ToolTip = GetTooltip();
        }

        /// <summary>
        /// Joins the non-blank show-column values of the chosen row with " - ", skipping
        /// row_number, e.g. "K01 - Item A"; without a row it shows HelpString.
        /// </summary>
        private string GetTooltip()
        {
            if (RowResult == null)
                return HelpString;

            string tooltip = "";
            for (int i = 0; i < fieldsName.Length; i++)
            {
                if (fieldsName[i].ToLower() == "row_number")
                    continue;

                if (!string.IsNullOrEmpty(RowResult[fieldsName[i]].ToString().Trim()))
                {
                    if (!string.IsNullOrEmpty(tooltip))
                        tooltip += " - ";
                    tooltip += RowResult[fieldsName[i]].ToString().Trim();
                }
            }
            return tooltip;
        }
        #endregion

        /// <summary>
        /// Counts decimals in a number format. It takes the text before ';', then the part after
        /// the last ',', then the part after '.'. "#,##0.00" gives 2, "#,##0" gives 0, and "0.00"
        /// gives 2.
        /// </summary>
        public static int GetFormatDecimal(string s)
        {
            s = s.Trim();
            int result = 0;
            string[] parts = s.Split(';');
            // Only the section before ';' counts, so "#,##0.00;(#,##0.00)" gives 2; a format
            // ending in ',' leaves an empty last group and gives 0.
            string[] groups = parts[0].Split(',');
            if (groups.Length >= 1)
            {
                string[] decimals = groups[groups.Length - 1].Split('.');
                if (decimals.Length >= 2)
                    result = decimals[1].Length;
            }
            return result;
        }

        /// <summary>
        /// Runs SMDM_UPDATE_SEARCH with the catalogue's table_name, table_view and key columns as
        /// typed parameters; the grid is not reloaded, and errors are logged.
        /// </summary>
        private void hprefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (schGrid.ActiveRecord == null)
                    schGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);

                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "exec [SMDM_UPDATE_SEARCH] @tablename, @tableview, @key";
                cmd.Parameters.Add("@tablename", SqlDbType.VarChar).Value = Listinfo["table_name"].ToString();
                cmd.Parameters.Add("@tableview", SqlDbType.VarChar).Value = Listinfo["table_view"].ToString();
                cmd.Parameters.Add("@key", SqlDbType.VarChar).Value = FieldKey;
                Sql.ExcuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #region DmFix
        /// <summary>
        /// When exactly one row passes the filter, takes row 0 of the loaded page as the value and
        /// locks it: read-only, wrong values allowed, skipped by focus moves. A count of 0, 2 or -1
        /// leaves the control unchanged.
        /// </summary>
        public void DoUpdateDmFix()
        {
            if (GetDmFixCount() != 1)
                return;

            GetRowResult(0);
            if (RowResult == null)
                return;

            Text = RowResult[FieldValue].ToString().Trim();
            IsSkipFocus = true;
            SetReadOnly();
        }

        /// <summary>
        /// Counts the rows under the current filter by fetching at most two, so the result is 0, 1
        /// or 2, or -1 when settings cannot load or the query fails.
        /// </summary>
        public int GetDmFixCount()
        {
            try
            {
                if (TableSource == null || Listinfo == null)
                    ReLoadControl(false);
                if (Listinfo == null)
                    return -1;

                string filter = string.Empty;
                string customFilter = GetFilter();
                if (!string.IsNullOrEmpty(customFilter))
                    filter = "(" + customFilter + ") ";

                string newOrders = Listinfo["order"].ToString();
                newOrders = newOrders.Replace(';', ',');
                if (FrameLoaderTemp == null)
                    FrameLoaderTemp = new FrameBrowseProvider(StartupBase.SysObj, SQLTableName, "*", newOrders);

                // Two rows are enough to tell one match from several without reading the whole
                // table.
                DataTable tb = FrameLoaderTemp.GetFrame(filter, 1, 2);
                return tb.Rows.Count;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return -1;
        }
        #endregion

        /// <summary>
        /// The first call adopts tbl and binds the grid to its DefaultView; later calls clear the
        /// existing table, merge tbl in and accept the changes, so the grid keeps the same binding
        /// and the merged rows are not marked as added. A null tbl is ignored.
        /// </summary>
        private void SetTableSource(DataTable tbl)
        {
            if (tbl == null)
                return;

            if (TableSource == null)
            {
                TableSource = tbl;
                schGrid.DataSource = TableSource.DefaultView;
            }
            else
            {
                TableSource.Clear();
                TableSource.Merge(tbl);
                TableSource.AcceptChanges();
            }
        }

        /// <summary>
        /// On the first tick with MinHeight still 0, the grid is sized for nRow rows: 23.5 per row
        /// plus 27.484, e.g. nRow 10 gives 262.484. The handler then detaches itself.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
			if (schGrid.MinHeight == 0.0)
			{
                schGrid.MinHeight = 23.5 * nRow + 27.484;
				timer.Tick -= timer_Tick;
            }
			if (Keyboard.FocusedElement == null || Keyboard.FocusedElement == ParentControl)
			    schGrid.Focus();
		}

		/// <summary>
		/// One-shot: stops stimer and runs the delayed search.
		/// </summary>
		void inputSearch_Tick(object sender, EventArgs e)
		{
			stimer.Stop();
			SearchData(false);
		}

        /// <summary>
        /// Fits the grid height to nRow rows: the first column's header height plus the first
        /// visible row's actual height times nRow plus 5, e.g. 25 + 22 × 10 + 5 = 250. Without rows
        /// or a realised record presenter, the height is unchanged.
        /// </summary>
        void popup_Opened(object sender, EventArgs e)
        {
			if (schGrid.Records.Count > 0)
			{
				double nHeight = 0;

				try
				{
					Record[] lRecords = schGrid.GetRecordsInView(false);
					if (lRecords.Length > 0)
					{
						DataRecordPresenter drp = RecordPresenter.FromRecord(lRecords[0]) as DataRecordPresenter;
						if (drp != null)
						{
							nHeight = schGrid.FieldLayouts[0].Fields[0].LabelHeightResolved + drp.ActualHeight * nRow + 5;
							schGrid.Height = nHeight;
                        }
                    }
				}
				catch (Exception)
				{
                }
			}
        }

        /// <summary>
        /// Tears the control down only on a real removal. It is skipped in the designer, when
        /// nothing has focus, when focus is on a TabItemEx or inside a XamTabControl, or when
        /// IsTabChanged reports a tab switch for the host (or for the owning grid of a cell
        /// editor).
        /// </summary>
        private void AutoCompleteTextBox_Unloaded(object sender, RoutedEventArgs e)
        {
			//XamDataGrid is in tab, not check
			if (!DesignerProperties.GetIsInDesignMode(this) && Keyboard.FocusedElement != null && !Keyboard.FocusedElement.GetType().Name.Equals("TabItemEx") && JalroTra.ControlLib.ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject, typeof(Infragistics.Windows.Controls.XamTabControl)) == null)
			{
				if (_gridParent != null)
				{
					if (JalroTra.ControlLib.ControlFunction.IsTabChanged(_gridParent))
						return;

				}
				else
					if (JalroTra.ControlLib.ControlFunction.IsTabChanged(this))
						return;

				_gridParent = null;
               
                // Disposes the tables behind Listinfo and TableSource, drops both providers,
                // clears bindings, removes the text box from LayoutRoot, unhooks the handlers
                // attached in Loaded, stops the timers and clears the public events.
                Resources.Clear();
                if (Listinfo != null)
                {
                    Listinfo.Table.Clear();
                    Listinfo.Table.Dispose();
                    Listinfo = null;
                }
                ParentControl = null;

                FrameLoaderTemp = null;
                FrameLoader = null;

                if (TableSource != null)
                {
                    TableSource.Clear();
                    TableSource.Dispose();
                }
                popup.IsOpen = false;
                popup.Opened -= popup_Opened;
                BindingOperations.ClearAllBindings(popup);
                popup.PlacementTarget = null;


                this.PreviewLostKeyboardFocus-=UserControl_PreviewLostKeyboardFocus;

                BindingOperations.ClearAllBindings(TextInOutput);
                TextInOutput.ParentControl = null;

                BindingOperations.ClearAllBindings(this);
                
                schGrid.DataSource = null;
                TextInOutput.PreviewKeyUp -= Control_PreviewKeyUp;
                TextInOutput.PreviewKeyDown -= Control_PreviewKeyDown;
                TextInOutput.PreviewGotKeyboardFocus -= TextInOutput_PreviewGotKeyboardFocus;
                TextInOutput.Style = null;
                LayoutRoot.Children.Remove(TextInOutput);

                btnSearchCalLot.Click -= btnSearchCalLot_Click;
                btnSearchChon.Click -= btnSearchChon_Click;
                btnSearchXem.Click -= btnSearchXem_Click;
                btnSearchThem.Click -= BtnThem_Click;
                btnSearchCopy.Click -= btnSearchCopy_Click;
                btnSearchSua.Click -= BtnSua_Click;
                btnSearchField.Click -= btnSearchField_Click;

				btnSearchXem.PreviewGotKeyboardFocus -= btnSearch_PreviewGotKeyboardFocus;
				btnSearchThem.PreviewGotKeyboardFocus -= btnSearch_PreviewGotKeyboardFocus;
				btnSearchCopy.PreviewGotKeyboardFocus -= btnSearch_PreviewGotKeyboardFocus;
				btnSearchSua.PreviewGotKeyboardFocus -= btnSearch_PreviewGotKeyboardFocus;
                Scr.ValueChanged -= Scr_ValueChanged;

				schGrid.PreviewKeyUp -= Control_PreviewKeyUp;
				schGrid.PreviewKeyDown -= Control_PreviewKeyDown;
				schGrid.PreviewMouseWheel -= schGrid_PreviewMouseWheel;

                scrolltimer.Tick -= new EventHandler(dispatcherTimerScroll_Tick);

                timer.Tick -= new EventHandler(timer_Tick);
				stimer.Tick += new EventHandler(inputSearch_Tick);

                scrolltimer.Stop();
                timer.Stop();
                stimer.Stop();
                CreateEvent(false);

				BtnThemClick = null;
				BtnCopyClick = null;
				BtnSuaClick = null;
				TextChanged = null;
				PreviewLostFocus = null;
				PreviewGotFocus = null;
				ValueChanged = null;
				DoubleClick = null;
            }
        }
        #region void ReLoadControl()

        /// <summary>
        /// Drops TableSource first, so the next SetTableSource adopts a fresh table and rebinds the
        /// grid, then reloads with focus handling.
        /// </summary>
        public void ReLoadControl2()
        {
            TableSource= null;
            ReLoadControl();
        }

        public void ReLoadControl()
        {
            ReLoadControl(true);
        }

        /// <summary>
        /// Reapplies every setting from the catalogue row for ListID; it does nothing before
        /// StartupBase.SysObj exists.
        /// </summary>
        private void ReLoadControl(bool setfocus)
        {
            if (StartupBase.SysObj == null)
                return;

			// An unknown ListID returns no rows and stops here, before anything changes.
			if (!ListID.Trim().Equals(""))
			{
                // a wrong ListID has no rows in the catalogue info
                DataTable table = StartupBase.SysObj.GetDmdmInfo(ListID);
                if((table == null) || table.Rows.Count == 0) 
                    return;
                Listinfo = table.Rows[0];
				rowResult = null;
			}

            if (Listinfo != null) 
            {
                // A status of "1" shows the settings button; other values leave its visibility as
                // it is.
                if(Listinfo["status"].ToString().Equals("1"))
                    btnSearchField.Visibility = Visibility.Visible;
                _fieldKey = Listinfo["key"].ToString().Trim();
				_fieldValue = Listinfo["value"].ToString().Trim();
				SQLTableName = Listinfo["table_view"].ToString().Trim();
			}


			AddFilterDvcs();
			// EditFieldsShow must come before EditFieldsSearch, because the search caption reads
			// the column labels of the grid layout it builds.
			EditFieldsShow();
			EditFieldsSearch();
			EditFilter();
			EditnRow();
			
			// The single-row provider is rebuilt on next use, so it picks up a changed table_view
			// or order.
			FrameLoaderTemp = null;
			EditIsReadOnly();
			EditIsFocus();
			// With setfocus on and the box focused, the got-focus logic runs again to take
			// OldValue and resolve the text.
			if (setfocus && IsFocus)
				TextInOutput_PreviewGotKeyboardFocus(null, null);
			EditShowStyle();
			EditLanguage();
            showBeforeDeActive = false;

			// Removing the scroll handler before adding it keeps it attached exactly once.
			scrolltimer.Tick -= new EventHandler(dispatcherTimerScroll_Tick);
			scrolltimer.Tick += new EventHandler(dispatcherTimerScroll_Tick);
			scrolltimer.IsEnabled = false;
			if (IsContainXamDataGrid())
				   TextInOutput.Background = Brushes.Transparent;
		}
		#endregion
		#region void SetReadOnly()

		/// <summary>
		/// Locks the current value: wrong values pass validation, editing stops (which closes the
		/// popup), and Tab skips the text box.
		/// </summary>
		public void SetReadOnly()
		{
			AllowWrong = true;
			IsReadOnly = true;
			TextInOutput.IsTabStop = false;
        }
        #endregion

        #region AutoCompleteTextBox_Loaded
        /// <summary>
        /// Attaches handlers on each load and removes each one first, so repeated Loaded events
        /// never attach a handler twice; skipped in the designer or before StartupBase.SysObj
        /// exists.
        /// </summary>
        private void AutoCompleteTextBox_Loaded(object sender, RoutedEventArgs e)
        {
			if (DesignerProperties.GetIsInDesignMode(this))
				return;
            if (StartupBase.SysObj == null)
                return;

			popup.Opened -= popup_Opened;
			popup.Opened += popup_Opened;
            this.PreviewLostKeyboardFocus -= UserControl_PreviewLostKeyboardFocus;
            this.PreviewLostKeyboardFocus += UserControl_PreviewLostKeyboardFocus;
            TextInOutput.PreviewKeyUp -= Control_PreviewKeyUp;
            TextInOutput.PreviewKeyDown -= Control_PreviewKeyDown;
            TextInOutput.PreviewGotKeyboardFocus -= TextInOutput_PreviewGotKeyboardFocus;
            TextInOutput.PreviewKeyUp += Control_PreviewKeyUp;
            TextInOutput.PreviewKeyDown += Control_PreviewKeyDown;
            TextInOutput.PreviewGotKeyboardFocus += TextInOutput_PreviewGotKeyboardFocus;

            if (!AllowSetting)
                btnSearchField.Visibility = Visibility.Hidden;

			// For dmdvcs lists with a user code, fills in SysObj.M_ma_dvcs, disables the control
			// as AddFilterDvcs does, and skips it in focus moves.
			if (Sys.User.Ma_dvcs != "" && !string.IsNullOrEmpty(ListID) && ListID.ToLower().StartsWith("dmdvcs"))
            {
                Text = SysObj.M_ma_dvcs.Trim();
				
				if (_isreadonlydvcs || Sys.User.Is_admin != 1)
                    this.IsEnabled = false;
				IsSkipFocus = true;
            }

			// The button, scroll bar and grid handlers removed in Unloaded are attached again
			// here.
			btnSearchCalLot.Click -= btnSearchCalLot_Click;
			btnSearchChon.Click -= btnSearchChon_Click;
			btnSearchXem.Click -= btnSearchXem_Click;
			btnSearchThem.Click -= BtnThem_Click;
			btnSearchCopy.Click -= btnSearchCopy_Click;
			btnSearchSua.Click -= BtnSua_Click;
			btnSearchField.Click -= btnSearchField_Click;
			btnSearchCalLot.Click += btnSearchCalLot_Click;
			btnSearchChon.Click += btnSearchChon_Click;
			btnSearchXem.Click += btnSearchXem_Click;
			btnSearchThem.Click += BtnThem_Click;
			btnSearchCopy.Click += btnSearchCopy_Click;
			btnSearchSua.Click += BtnSua_Click;
			btnSearchField.Click += btnSearchField_Click;
			btnSearchXem.PreviewGotKeyboardFocus -= btnSearch_PreviewGotKeyboardFocus;
			btnSearchThem.PreviewGotKeyboardFocus -= btnSearch_PreviewGotKeyboardFocus;
			btnSearchCopy.PreviewGotKeyboardFocus -= btnSearch_PreviewGotKeyboardFocus;
			btnSearchSua.PreviewGotKeyboardFocus -= btnSearch_PreviewGotKeyboardFocus;

			btnSearchXem.PreviewGotKeyboardFocus += btnSearch_PreviewGotKeyboardFocus;
			btnSearchThem.PreviewGotKeyboardFocus += btnSearch_PreviewGotKeyboardFocus;
			btnSearchCopy.PreviewGotKeyboardFocus += btnSearch_PreviewGotKeyboardFocus;
			btnSearchSua.PreviewGotKeyboardFocus += btnSearch_PreviewGotKeyboardFocus;

            Scr.ValueChanged -= Scr_ValueChanged;
            Scr.ValueChanged += Scr_ValueChanged;

            scrolltimer.Tick -= new EventHandler(dispatcherTimerScroll_Tick);
            scrolltimer.Tick += new EventHandler(dispatcherTimerScroll_Tick);

            schGrid.PreviewKeyUp -= Control_PreviewKeyUp;
            schGrid.PreviewKeyDown -= Control_PreviewKeyDown;
            schGrid.PreviewMouseWheel -= schGrid_PreviewMouseWheel;

            schGrid.PreviewKeyUp += Control_PreviewKeyUp;
            schGrid.PreviewKeyDown += Control_PreviewKeyDown;
            schGrid.PreviewMouseWheel += schGrid_PreviewMouseWheel;

			// Inside a grid cell the text box is transparent; otherwise the shared grid style
			// dictionaries are added and the text box takes TextBoxAutoCompleteStyle.
			if (IsContainXamDataGrid())
				TextInOutput.Background = Brushes.Transparent;
			else
			{
				JalroTra.ControlLib.ControlFunction.AddResource(this, @"/SmStyle;component/BasicGridViewStyles.xaml");
				JalroTra.ControlLib.ControlFunction.AddResource(this, @"/SmStyle;component/BasicGridViewExpress.xaml");

				CachedResourceDictionary rsDic = new CachedResourceDictionary();
				rsDic.Source = new Uri(@"/SmStyle;component/AutoCompleteTextBoxStyles.xaml", UriKind.RelativeOrAbsolute);
				TextInOutput.Style = (Style)rsDic["TextBoxAutoCompleteStyle"];
			}
		}
        #endregion
    }
}
