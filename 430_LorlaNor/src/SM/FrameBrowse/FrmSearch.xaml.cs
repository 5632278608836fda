/*
 * A popup search box tied to a parent browse frame (Father) that filters the parent's grid as the
 * user types. Each typed key restarts a 300 ms timer, and when the timer fires, ExecuteFilter
 * turns the text into a LIKE filter over one or more columns and reloads the parent's first page.
 * Up, Down and Return run any pending filter at once, then close the popup and focus the first
 * grid record. Escape reloads with only the default filter. The popup also closes when the parent
 * window deactivates or the text box loses keyboard focus.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace LorlaNor.SM.FrameBrowse
{
    public partial class FrmSearch : Popup
    {
        /// <summary>
        /// Every handler reads the grid, data table, scroll bar and list settings through Father,
        /// so it must be set before the popup loads or receives keys; the parameterless constructor
        /// leaves it unset.
        /// </summary>
        public static readonly DependencyProperty FatherProperty =
            DependencyProperty.Register("Father", typeof(LorlaNor.SM.SMFrameBrowse.FrmFrame), typeof(FrmSearch), new UIPropertyMetadata(null));

        public LorlaNor.SM.SMFrameBrowse.FrmFrame Father
        {
            get { return (LorlaNor.SM.SMFrameBrowse.FrmFrame)GetValue(FatherProperty); }
            set { SetValue(FatherProperty, value); }
        }

        public delegate void UpdateFilter();

        public string oldText;
        public DispatcherTimer KeyTimer = new DispatcherTimer();
        /// <summary>
        /// True while typed text is waiting for the timer; Up, Down and Return check it to run that
        /// filter before they move to the grid.
        /// </summary>
        public bool isProcessTimer = false;
        #region contructor
        public FrmSearch()
        {
            InitializeComponent();
            KeyTimer.IsEnabled = false;
            // 300 ms debounce: typing "abc" quickly restarts the timer on each key-up, so the
            // filter runs once, 300 ms after the last key.
            KeyTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            KeyTimer.Tick += new EventHandler(KeyTimer_Tick);
        }

        public FrmSearch(LorlaNor.SM.SMFrameBrowse.FrmFrame parentForm, string Firsttext)
        {
            Father = parentForm;
            InitializeComponent();
            KeyTimer.IsEnabled = false;
            KeyTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            KeyTimer.Tick += new EventHandler(KeyTimer_Tick);
        }
        #endregion
        /// <summary>
        /// Stopping first makes the timer fire once per pause instead of repeating. Clearing the
        /// flag marks that no filter is pending.
        /// </summary>
        private void KeyTimer_Tick(object sender, EventArgs e)
        {
            KeyTimer.Stop();
            isProcessTimer = false;
            ExecuteFilter();
        }

        private void txtValue_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Caret movement does not change the text, so it does not restart the search.
                case Key.Left:
                case Key.Right: break;
                case Key.Up:
                case Key.Down:
                    // Runs the pending filter synchronously so the grid already holds the filtered
                    // rows before the first record is selected.
                    if (isProcessTimer)
                    {
                        KeyTimer.Stop();
                        KeyTimer_Tick(this, null);
                    }
                    // Deferred at Background priority so the focus move runs after this key event
                    // and the popup closing have been processed.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate()
                     {
                         if (Father.GrdBrowse.Records.Count > 0)
                         {
                             Father.GrdBrowse.ActiveRecord = Father.GrdBrowse.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                             Father.GrdBrowse.Focus();
                         }
                     });
                    this.IsOpen = false;
                    break;
                case Key.Return:
                    if (isProcessTimer)
                    {
                        KeyTimer.Stop();
                        KeyTimer_Tick(this, null);
                    }
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate()
                    {
                        if (Father.GrdBrowse.Records.Count > 0)
                        {
                            Father.GrdBrowse.ActiveRecord = Father.GrdBrowse.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                            Father.GrdBrowse.Focus();
                        }
                    });
                    this.IsOpen = false;
                    break;
                // Discards the typed search: reloads rows 1 to nRow with only the default filter,
                // resets the scroll bar to the full row count at position 1, and clears nTop.
                case Key.Escape:
                    Father.isGridProcessKey = true;
                    KeyTimer.Stop();
                    Father.dt.Clear();
                    Father.dt.Merge(Father.FrameLoader.GetFrame(Father.GetAdjFilter(Father.defaultfilter), 1, Father.nRow));
                    Father.Scr.Maximum = Father.FrameLoader.GetRowCount();
                    Father.Scr.Value = 1;
                    Father.RefreshData();
                    Father.nTop = 0;
                    Father.isGridProcessKey = false;
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate()
                    {
                        Father.Focus();
                        if (Father.GrdBrowse.Records.Count > 0)
                        {
                            Father.GrdBrowse.ActiveRecord = Father.GrdBrowse.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                        }
                    });
                    this.IsOpen = false;
                    break;
                // Any other key counts as typing; Stop then Start resets the full 300 ms wait.
                default:
                    isProcessTimer = true;
                    KeyTimer.Stop();
                    KeyTimer.Start();
                    break;
            }
        }


        public void ExecuteFilter()
        {
            Father.isGridProcessKey = true;
            // field_search may list several columns separated by ';'. Each column gets its own
            // group of word conditions, and the groups are joined with OR.
            string strField = Father.ListInfo["field_search"].ToString();
            // With M_LOOKUP_TYPE "2", if the table has a column named search, that single column
            // replaces the configured fields. The table name is matched with LIKE.
            if (JalroTra.StartupBase.SysObj.GetOption("M_LOOKUP_TYPE").ToString().Equals("2"))
            {
                if (!String.IsNullOrEmpty(Father.ListInfo["table_name"].ToString().Trim()))
                {
                    SqlCommand sqlCmd = new SqlCommand("select count(1) from information_schema.columns where table_name like @table_name and column_name like 'search'");
                    sqlCmd.Parameters.AddWithValue("@table_name", Father.ListInfo["table_name"].ToString().Trim());
                    int iTable = Convert.ToInt16(JalroTra.Sql.ExcuteScalar(sqlCmd));
                    if (iTable > 0)
                        strField = "search";
                }
            }
            // Example with fields "ma;ten", text "ab cd", type "1", lookup_pos not "1": ((ma like
            // N'%ab%') and (ma like N'%cd%')) OR ((ten like N'%ab%') and (ten like N'%cd%')).
            string[] sFields = strField.Split(';');
            string filter = "";
            for (int iField = 0; iField < sFields.Count(); iField++)
            {
                filter += iField > 0 ? " OR " : "";
                filter += "(";

                // The text is split on single spaces, and every word must match within a column.
                // An empty box gives one empty word, which becomes like N'%%'.
                string[] strs = txtValue.Text.Trim().Split(' ');

                for (int i = 0; i < strs.Length; i++)
                {
                    if (i > 0)
                        filter += " and ";

                    if (JalroTra.StartupBase.SysObj.GetOption("M_LOOKUP_TYPE").ToString().Equals("1"))
                    {
                        // lookup_pos "1" matches a word at the start of the value or at the start
                        // of any space-separated word inside it. Otherwise the word may appear
                        // anywhere.
                        if (Father.ListInfo["lookup_pos"].ToString().Equals("1"))
                        {
                            // Single quotes are doubled so the word stays inside the N'...'
                            // literal.
                            filter += "(" + sFields[iField] + " like N'" + strs[i].Replace("'", "''") + "%'";
                            filter += " or " + sFields[iField] + " like N'% " + strs[i].Replace("'", "''") + "%')";
                        }
                        else
                            filter += "(" + sFields[iField] + " like N'%" + strs[i].Replace("'", "''") + "%')";
                    }
                    else
                    {
                        if (Father.ListInfo["lookup_pos"].ToString().Equals("1"))
                        {
                            // When the lookup type is not "1", each word goes through
                            // SysFunc.Cat_Dau before matching.
                            filter += "(" + sFields[iField] + " like N'" + SysFunc.Cat_Dau(strs[i].Replace("'", "''")) + "%'";
                            filter += " or " + sFields[iField] + " like N'% " + SysFunc.Cat_Dau(strs[i].Replace("'", "''")) + "%')";
                        }
                        else
                            filter += "(" + sFields[iField] + " like N'%" + SysFunc.Cat_Dau(strs[i].Replace("'", "''")) + "%')";
                    }
                }

                filter += ")";
            }
            // The list's own filter is ANDed around the whole OR group so it still applies
            // whichever column matches.
            if (!String.IsNullOrEmpty(Father.ListInfo["filter"].ToString()))
                filter = "(" + Father.ListInfo["filter"].ToString() + ") and (" + filter + ")";
            // The stored filter includes the list filter. The reload below also ANDs it with
            // defaultfilter.
            Father.filter = filter;
            Father.dt.Clear();
            // Replaces the table contents with the first nRow matching rows. The scroll bar
            // maximum then takes the total matching row count from the loader.
            Father.dt.Merge(Father.FrameLoader.GetFrame(Father.GetAdjFilter(Father.defaultfilter + " AND " + filter), 1, Father.nRow));
            Father.Scr.Maximum = Father.FrameLoader.GetRowCount();
            System.Diagnostics.Debug.WriteLine(string.Format("Row count: {0}", Father.Scr.Maximum));
            Father.Scr.Value = 1;
            Father.RefreshData();
            Father.nTop = 0;
            Father.isGridProcessKey = false;
        }

        /// <summary>
        /// Subscribed on load and removed on unload, so the parent holds no handler after the popup
        /// is gone.
        /// </summary>
        private void FrmSearch_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Father.Deactivated += new EventHandler(Father_Deactivated);
        }

        private void Father_Deactivated(object sender, EventArgs e)
        {
            this.IsOpen = false;
        }

        /// <summary>
        /// Closing as focus leaves the box covers the case where a click or focus change moves into
        /// the grid.
        /// </summary>
        private void txtValue_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.IsOpen = false;
        }

        /// <summary>
        /// Stopping on key-down keeps the filter from firing while a key is held; the matching
        /// key-up restarts the timer.
        /// </summary>
        private void txtValue_KeyDown(object sender, KeyEventArgs e)
        {
            KeyTimer.Stop();
        }

        private void Popup_Unloaded(object sender, RoutedEventArgs e)
        {
            Father.Deactivated -= new EventHandler(Father_Deactivated);
        }
    }
}
