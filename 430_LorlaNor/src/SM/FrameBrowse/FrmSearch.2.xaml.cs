/*
 * Implements a popup search box that filters its owning FrmFrame's grid as the user types. Typing
 * restarts a 300 ms DispatcherTimer, so the filter runs once after a pause; ExecuteFilter turns
 * the text into a LIKE condition and reloads the parent's first page of rows through its
 * FrameLoader. Up, Down and Enter flush any pending filter, close the popup and focus the grid's
 * first record. Escape reloads the rows with only the default filter. The popup also closes when
 * the parent window is deactivated or the text box loses focus.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using LorlaNor.SM.SMFrameBrowse;



namespace LorlaNor.SM.FrameBrowse
{
    /// <summary>
    /// Interaction logic for FrmSearch.xaml
    /// </summary>
    public partial class FrmSearch : Popup
    {
        
        /// <summary>
        /// Holds the owning frame, whose grid, data table, scrollbar and filter settings every
        /// handler reads or writes. Its default is null, so it must be set before the popup loads
        /// or takes keys.
        /// </summary>
        public static readonly DependencyProperty FatherProperty =
           DependencyProperty.Register("Father", typeof(FrmFrame), typeof(FrmSearch),
                                        new UIPropertyMetadata(null));
        public FrmFrame Father
        {
            get { return (FrmFrame)GetValue(FatherProperty); }
            set { SetValue(FatherProperty, value); }
        }
        /// <summary>
        /// Runs the filter once typing pauses. It starts disabled and is only started by
        /// txtValue_KeyUp.
        /// </summary>
        public DispatcherTimer KeyTimer = new DispatcherTimer();
        public delegate void UpdateFilter();
        public string oldText;
        /// <summary>
        /// True while a filter is pending on the timer, so navigation keys know whether to run it
        /// at once before moving to the grid.
        /// </summary>
        public bool isProcessTimer;
        public  FrmSearch()
        {
            InitializeComponent();
            KeyTimer.IsEnabled = false;
            KeyTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            KeyTimer.Tick += new EventHandler(KeyTimer_Tick);

        }
        public FrmSearch(FrmFrame parentForm, string Firsttext)
        {
            Father = parentForm;
            InitializeComponent();
            KeyTimer.IsEnabled = false;
            KeyTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            KeyTimer.Tick += new EventHandler(KeyTimer_Tick);

        }
        /// <summary>
        /// Clears the pending flag before filtering so the pending filter runs only once. Key
        /// handlers also call this directly to flush a pending filter.
        /// </summary>
        void KeyTimer_Tick(object sender, EventArgs e)
        {
            KeyTimer.Stop();
            isProcessTimer = false;
            ExecuteFilter();
        }

        private void txtValue_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                    // Runs any pending filter now so the grid already holds the filtered rows when
                    // the first record is picked.
                    if (isProcessTimer)
                    {
                        KeyTimer.Stop();
                        KeyTimer_Tick(this, null);
                    }
                    // Background priority defers this until the popup has closed and pending work
                    // has run, so the grid can take focus and select its first record. It is
                    // skipped when no rows matched.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        if (Father.GrdBrowse.Records.Count > 0)
                        {
                            Father.GrdBrowse.ActiveRecord = Father.GrdBrowse.Records[0] as DataRecord;
                            Father.GrdBrowse.Focus();

                        }

                    }));
                    IsOpen = false;
                    return;

                case Key.Enter:
                    if (isProcessTimer)
                    {

                        KeyTimer.Stop();
                        KeyTimer_Tick(this, null);
                    }
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        if (Father.GrdBrowse.Records.Count > 0)
                        {
                            Father.GrdBrowse.ActiveRecord = Father.GrdBrowse.Records[0] as DataRecord;
                            Father.GrdBrowse.Focus();

                        }

                    }));
                    IsOpen = false;
                    return;

                case Key.Escape:
                    // Reloads from record 1 with only the default filter, resets the scrollbar to
                    // the new row count and the top index to 0. The grid's key handling is flagged
                    // while the table is rebuilt.
                    Father.isGridProcessKey = true;
                    KeyTimer.Stop();
                    Father.dt.Clear();
                    Father.dt.Merge(Father.FrameLoader.GetFrame(Father.defaultfilter, 1, Father.nRow));
                    Father.Scr.Maximum = Father.FrameLoader.GetRowCount();
                    Father.Scr.Value = 1;
                    Father.RefreshData();
                    Father.nTop = 0;
                    Father.isGridProcessKey = false;
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {

                        Father.Focus();
                        if (Father.GrdBrowse.Records.Count > 0)
                        {
                            Father.GrdBrowse.ActiveRecord = Father.GrdBrowse.Records[0] as DataRecord;
                   
                        }
                      
                    }));
                   
                    IsOpen = false;
                    return;

                // Caret movement must not start a new search, so these keys leave the timer alone.
                case Key.Left:
                    break;
                case Key.Right:
                    break;
                default:
                    // Any other key restarts the 300 ms wait; each keystroke pushes the search
                    // back.
                    isProcessTimer = true;
                    KeyTimer.Stop();
                    KeyTimer.Start();
                    break;
            }
        }

       
        /// <summary>
        /// Builds the filter as OR across the fields and AND across the space-separated words. For
        /// fields "code;name" and the text "ab cd" with lookup_pos other than "1", each field gets
        /// its own bracket of word tests, such as ((code like N'%ab%') and (code like N'%cd%')).
        /// Quotes in the words are doubled. Empty text gives one empty word, which matches through
        /// N'%%'.
        /// </summary>
        public void ExecuteFilter()
        {

            Father.isGridProcessKey = true;
            // Xu ly Search text
            string FilterString = Father.ListInfo["field_search"].ToString();
            
               //kiem tra co ket noi tim kiem khong dau hay khong
            if(JalroTra.StartupBase.SysObj.GetOption("M_LOOKUP_TYPE").ToString().Equals("2"))
            {
                // When the table has a column named search, that single column replaces the
                // configured search fields.
                if(!string.IsNullOrEmpty(Father.ListInfo["table_name"].ToString().Trim()))
                {
                    SqlCommand cmd = new SqlCommand("select count(1) from information_schema.columns where table_name like @table_name and column_name like 'search'");
                    cmd.Parameters.AddWithValue("@table_name", Father.ListInfo["table_name"].ToString().Trim());
                    int found = Convert.ToInt16(JalroTra.StartupBase.SysObj.ExcuteScalar(cmd));
                    if(found>0)
                    {
                        FilterString = "search";
                    }
                }
            }



            string[] FilterFields = FilterString.Split(';');
            string filter = "";
            for (int i = 0; i < FilterFields.Count(); i++)
            {
                filter += i > 0 ? " OR " : "";
                filter += "(";
                //xu ly loc
                string[] SearchKey = txtValue.Text.Trim().Split(' ');
                for (int k = 0; k < SearchKey.Length; k++)
                {
                    if (k > 0)
                        filter += " and ";

                    if (JalroTra.StartupBase.SysObj.GetOption("M_LOOKUP_TYPE").ToString().Equals("1"))
                    {
                        if (Father.ListInfo["lookup_pos"].ToString().Equals("1"))
                        {
                            // With lookup_pos "1", a word must start the value or start a word
                            // inside it, e.g. N'ab%' or N'% ab%'.
                            filter += "(" + FilterFields[i] + " like N'" + SearchKey[k].Replace("'", "''") + "%'";
                            filter += " or " + FilterFields[i] + " like N'% " + SearchKey[k].Replace("'", "''") + "%')";

                        }
                        else
                            filter += "(" + FilterFields[i] + " like N'%" + SearchKey[k].Replace("'", "''") + "%')";

                    }
                    else
                    {
                        // For any lookup type other than "1", each word first passes through
                        // SysFunc.Cat_Dau.
                        if (Father.ListInfo["lookup_pos"].ToString().Equals("1"))
                        {
                            filter += "(" + FilterFields[i] + " like N'" + SysFunc.Cat_Dau(SearchKey[k].Replace("'", "''")) + "%'";
                            filter += " or " + FilterFields[i] + " like N'% " + SysFunc.Cat_Dau(SearchKey[k].Replace("'", "''")) + "%')";

                        }
                        else
                            filter += "(" + FilterFields[i] + " like N'%" + SysFunc.Cat_Dau(SearchKey[k].Replace("'", "''")) + "%')";
                    }
                }
                filter += ")";// xu ly tung tu khoa
            }
            // Xu ly filter sẽ gọi đến mặc định
            if (!string.IsNullOrEmpty(Father.ListInfo["filter"].ToString()))
                filter = "(" + Father.ListInfo["filter"].ToString() + ") and (" + filter + ")";

            // Stores the built filter on the parent, then reloads from record 1 using the default
            // filter ANDed with it. The scrollbar and top index are reset to match the new row
            // count.
            Father.filter = filter;
            Father.dt.Clear();
            Father.dt.Merge(Father.FrameLoader.GetFrame(Father.defaultfilter + " AND " + filter, 1, Father.nRow));
            Father.Scr.Maximum = Father.FrameLoader.GetRowCount();

            Father.Scr.Value = 1;
            Father.RefreshData();
            Father.nTop = 0;
            Father.isGridProcessKey = false;
        }

        /// <summary>
        /// Subscribes here and unsubscribes in Popup_Unloaded, so the handler lives only while the
        /// popup is loaded.
        /// </summary>
        private void FrmSearch_Loaded(object sender, RoutedEventArgs e)
        {
            Father.Deactivated += new EventHandler(Father_Deactivated);
        }

        void Father_Deactivated(object sender, EventArgs e)
        {
            IsOpen = false;
        }

        private void txtValue_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsOpen = false;
        }

        /// <summary>
        /// Stops the timer on key down so a tick cannot fire between a key's press and release;
        /// KeyUp then decides whether to restart it.
        /// </summary>
        private void txtValue_KeyDown(object sender, KeyEventArgs e)
        {
            KeyTimer.Stop();
        }
        private void Popup_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate with the same target and method is equal to the one added in
            // FrmSearch_Loaded, so this removes that subscription.
            Father.Deactivated -= new EventHandler(Father_Deactivated);
        }

    }
}
