/*
 * Runs the user-log viewer. Run loads the command row for Menu_Id and some system variables, then
 * shows StartFrm to collect a filter. It queries the log view with that filter and shows the rows
 * in a browse window, which it sorts and titles from the command row. State lives in static fields
 * shared with StartFrm, mainly preFilter, which StartFrm fills before Run reads it. Helpers turn a
 * record's key columns into a semicolon-joined string and such strings into an equality filter.
 * deleteRowByKey removes the active row from the database and the grid, then moves the selection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using JalroTra;
using Infragistics.Windows.DataPresenter.Events;
using SmDefine;
using LorlaNor;
using System.Data;
using Infragistics.Windows.Controls;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using SysLib;

namespace Smusernk
{
    class StartUp : StartupBase
    {
        #region Biến , hằng số
        
	    public static string sqlTableName = "userlog2";
        /// <summary>
        /// The view that Run queries and filters with preFilter.
        /// </summary>
        public static string sqlTableView = "v_userlog2";

        /// <summary>
        /// Several keys would be separated by ';', because the key helpers split on that character.
        /// </summary>
        public static string SqlTableKey = "date";

        public static string TableName = "userlog2";

        /// <summary>
        /// Holds the rows of the last query. The browse window is bound to its DefaultView.
        /// </summary>
        public static DataTable dt = new DataTable();

        //Data control
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;

        public static LorlaNor.SM.FormBrowse1.FormBrowse1 oBrowse;
        
        public static int M_User_Id = 0;


        #endregion

        #region Kiểm tra
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;
        

        public static SqlCommand cmd;

        public static string ma_tk = "";
        public static string preFilter = "1=1 ";

        public static string M_MA_DVCS = "";
        public static string TenDVCS = "";
        public static string M_TK_DU0 = string.Empty;

        #endregion
        

        private string strBrowse = "";
        
        /// <summary>
        /// The command row for Menu_Id. It supplies titles (bar or bar2) and the browse layout
        /// (VBrowse1 or EBrowse1), chosen by language.
        /// </summary>
        private static DataRow CommandInfo;

        public override void Run()
        {
            Namespace = "Smusernk";
            // Menu_Id must already be set, which App does before calling Run.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            // Taken from the first UserInfo row. Convert.ToInt16 throws on values outside the
            // Int16 range.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());

            //Form

            M_TK_DU0 = SysObj.GetOption("M_TK_DU0").ToString();
            StartFrm w = new StartFrm();
            // When M_LAN is V the bar column is used; any other value uses bar2.
            w.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            w.ShowDialog();

            // After a cancel or a close, Run returns here without querying.
            if (w.isClose) return;

            SqlCommand cmd = new SqlCommand();
            // A filter longer than one character becomes the WHERE clause. Otherwise the whole
            // view is read.
            if(preFilter.Length > 1)
            {
                cmd = new SqlCommand("SELECT * FROM " + sqlTableView + " WHERE " + preFilter);
            }
            else
            {
                cmd = new SqlCommand("SELECT * FROM " + sqlTableView);
            }
            
            // The first table of the result replaces dt.
            dt = SysObj.ExcuteReader(cmd).Tables[0];
            strBrowse = M_LAN.Equals("V") ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["EBrowse1"].ToString().Trim();
            oBrowse = new LorlaNor.SM.FormBrowse1.FormBrowse1(SysObj, dt.DefaultView, strBrowse);

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());


            // The Export button is collapsed only when the list toolbar is found.
            System.Windows.Controls.ToolBar tb = oBrowse.frmBrw.ToolBar.FindName("tbList") as System.Windows.Controls.ToolBar;
            if (tb != null)
            {
                JalroTra.ToolBarButton btn = tb.FindName("btnExport") as JalroTra.ToolBarButton;
                btn.Visibility = Visibility.Collapsed;
            }

            oBrowse.Esc += new LorlaNor.SM.FormBrowse1.FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);
            // The grid sorts by tk and then by ma_kh, both ascending, and the view's own Sort
            // string is emptied.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("tk", System.ComponentModel.ListSortDirection.Ascending, false));
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ma_kh", System.ComponentModel.ListSortDirection.Ascending, false));
            oBrowse.ObrowseView.Sort = "";



            oBrowse.frmBrw.LanguageID = "Smusernk_4";
            oBrowse.ShowDialog();
            // After the browse window closes, the application shuts down unless the process is
            // named ZalnoVel.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        /// <summary>
        /// Joins the trimmed value of each listed key column with ';' and skips DBNull values. For
        /// example, keys "a;b" with values "x " and "y" give "x;y". A null record or null data item
        /// gives an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if ((r != null) && (r.DataItem != null))
            {
                string[] keyArr = SqlTableKey.Split(';');
                string _str = string.Empty;

                for (int i = 0; i < keyArr.Length; i++)
                {
                    string key = keyArr[i];
                    if ((r.DataItem as DataRowView)[keyArr[i]] != DBNull.Value)
                        _str += (r.DataItem as DataRowView)[keyArr[i]].ToString().Trim() + ";";
                }

                // The trailing ';' is removed only when the string is longer than two characters,
                // so a single one-character value such as "x;" keeps it.
                if (_str.Length > 2)
                    _str = _str.Substring(0, _str.Length - 1);

                return _str;
            }

            return string.Empty;
        }

        /// <summary>
        /// Pairs each key with the value at the same position. For example, "a;b" and "1;2" give "
        /// a = '1' and b = '2' ". Fewer values than keys throws IndexOutOfRangeException, and extra
        /// values are ignored.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] sqlKey = _listSqlKey.Split(';');
            string[] sqlKeyValue = _listSQlKeyValue.Split(';');

            string filter = "";

            for (int i = 0; i < sqlKey.Length; i++)
            {
                filter += " " + sqlKey[i] + " = '" + sqlKeyValue[i] + "' and";
            }

            if (filter.Length > 3)
            {
                // Cuts the final "and", which leaves a trailing space.
                filter = filter.Substring(0, filter.Length - 3);
                return filter;
            }

            return string.Empty;
        }
        private void btnF11_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Esc in the grid closes the browse window.
        /// </summary>
        private void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }
        private void oBrowse_F11(object sender, EventArgs e)
        {

        }
        private void v_Sua()
        {
        }
        private void oBrowse_F2(object sender, EventArgs e)
        {

        }
        private void oBrowse_F3(object sender, EventArgs e)
        {
        }
        private void v_Them()
        {
        }
        private void oBrowse_F4(object sender, EventArgs e)
        {
        }
        private void v_Xoa()
        {
        }
        private void oBrowse_F8(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Deletes the active record's row in the database. Only when that reports a positive count
        /// does it remove the row from dt, rebind the grid and move the selection.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysLib.SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                int Index = oBrowse.ActiveRecord.Index;
                int DataItemIndex = oBrowse.ActiveRecord.DataItemIndex;
                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;
                int IsDelete = LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[DataItemIndex], SysObj);
                if (IsDelete > 0)
                {
                    dt.Rows[DataItemIndex].Delete();
                    // AcceptChanges turns the row that Delete marked into a true removal from
                    // dt.Rows.
                    dt.AcceptChanges();
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    // Deferred at Background priority so the grid can rebuild its records from the
                    // new view first. It picks the record near the old visible position, or the
                    // last one when fewer remain.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() =>
                        {
                            if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(visibleIndex - 1);
                            else
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault<DataRecord>();

                            // A second deferred pass picks the last record if the chosen one is
                            // not visible, that is, its VisibleIndex is -1.
                            oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() =>
                        {
                            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault<DataRecord>();
                        }));
                        }));

                }

            }
        }
    }
}
