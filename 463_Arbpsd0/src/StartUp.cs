/*
 * Runs the opening-balance screen for the cdbp records. Run loads the menu's command info and the
 * period start and lock dates, then shows StartFrm to build preFilter. It loads the matching
 * v_cdbp rows into dt, numbered by tk and ma_kh, and shows them in a FormBrowse1 grid. Function
 * keys and toolbar buttons lead to view, edit, add and delete. The static currActionTask blocks a
 * second action until the current one ends. Edit, add and delete are allowed only while M_NGAY_KS
 * is earlier than M_NGAY_KY1.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using DalnoLio;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using SmReport4;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;


namespace Arbpsd0
{
    class StartUp: StartupBase
    {

        string strBrowse = "";
        public static string  sqlTableName = "cdbp";
        public static string sqlTableView = "v_cdbp";
        /// <summary>
        /// Semicolon-separated key columns, joined in this order by GetCurrKeyValueToString.
        /// </summary>
        public static string SqlTableKey = "ma_dvcs;ma_kh;ma_bp;tk;nam";
        public static string TableName = "dau ky nvbh";
        public static DataTable dt = new DataTable();
        public static FormBrowse1 oBrowse;

        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Key of the selected row, set just before showWindow for view and edit.
        /// </summary>
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;

        public static string _tk = "";
        /// <summary>
        /// StartFrm rebuilds or extends this filter before Run places it after WHERE.
        /// </summary>
        public static string preFilter = " 1=1 " ;

        public static SqlCommand cmd;
        static DataRow CommandInfo;

        public static string Ma_dvcs = "";

        public override void Run()
        {
            Namespace = "Arbpsd0";

            try
            {
                //Gan gia tri cac bien static vao class

                CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
                // Returning here ends Run without loading data, showing any window, or reaching
                // Environment.Exit.
                if (CommandInfo == null) return;

                // A system variable that is not a DateTime throws here; the catch below logs it.
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");

                var frm = new StartFrm();
                frm.Title = SysFunc.Cat_Dau(CommandInfo[IsVie ? "bar" : "bar2"].ToString());
                frm.ShowDialog();

                // Read after ShowDialog returns, which works because StartFrm's OK hides the
                // window instead of closing it.
                Ma_dvcs = frm.txtMa_dvcs.Text;

                //Nap du lieu vao dataSet
                if (preFilter.Length > 1)
                    cmd = new SqlCommand("SELECT ROW_NUMBER() OVER(order by  tk,ma_kh) stt, * FROM " + sqlTableView + " WHERE " + preFilter + " order by  tk,ma_kh");
                else
                    cmd = new SqlCommand("SELECT ROW_NUMBER() OVER(order by  tk,ma_kh) stt, * FROM " + sqlTableView + " order by tk,ma_kh");

                // ROW_NUMBER supplies the stt column, with the same tk, ma_kh order as the result.
                // Only the first result table is used.
                dt = DalnoLio.Sql.ExcuteReader(cmd).Tables[0];
               
                #region tab 1 browse

                //Lay noi dung Browse
                if (StartupBase.M_LAN == "V")
                    strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
                else
                    strBrowse = CommandInfo["EBrowse1"].ToString().Trim();

                // The grid is bound to dt.DefaultView, so deleting a DataRowView from that view
                // removes the row from the grid.
                oBrowse = new FormBrowse1(dt.DefaultView, strBrowse);

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());

                //Khai bao event OnF2
                oBrowse.F2 += oBrowse_F2;
                // Each toolbar button calls the matching key handler with null arguments; the
                // handlers never read sender or e.
                oBrowse.frmBrw.ToolBar.Cm_Xem += ToolBar_Cm_Xem;

                //Khai bao event OnF3
                oBrowse.F3 += oBrowse_F3;
                oBrowse.frmBrw.ToolBar.Cm_Sua += v_Sua;

                //Khai bao event OnF4
                oBrowse.F4 += oBrowse_F4;
                oBrowse.frmBrw.ToolBar.Cm_Moi += v_Them;

                //Khai bao event OnF8
                oBrowse.F8 += oBrowse_F8;
                oBrowse.frmBrw.ToolBar.Cm_Xoa += v_Xoa;

                //Display GUI
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[IsVie ? "bar" : "bar2"].ToString());
                
                oBrowse.frmBrw.LanguageID = "Arbpsd0Browse";
                oBrowse.ShowDialog();
                #endregion

            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }

            // Ends the process once the browse dialog closes or an error has been logged.
            Environment.Exit(0);
        }

       

        #region Broswe event

        private void ToolBar_Cm_Xem()
        {
            oBrowse_F2(null, null);
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            // Only data records can be viewed, not group or header rows of the grid.
            if (oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;

            // Blocks viewing while another view, edit or add is still open.
            if (currActionTask != ActionTask.None) return;

            currActionTask = ActionTask.View;
            currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
            titleWindow = "Xem thông tin " + TableName;
            showWindow();
        }

       

        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }
        private void oBrowse_F3(object sender, EventArgs e)
        {
            // Editing is allowed only while the lock date is earlier than the period start.
            // Example: if M_NGAY_KS equals M_NGAY_KY1, the books count as locked and the message
            // is shown.
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                if (oBrowse.ActiveRecord == null) return;
                if (oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;

                if (currActionTask != ActionTask.None) return;

                currActionTask = ActionTask.Edit;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = "Sửa thông tin " + TableName;
                showWindow();

            }
            else
            {
                ExMessageBox.Show(4035, "Số liệu đã khóa sổ!", MessageBoxButton.OK,
                                                                     MessageBoxImage.Asterisk);

            }
        }


        private void v_Them()
        {
            oBrowse_F4(null, null);
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            // Adding needs no selected record, only the same lock check and a free action slot.
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                if (currActionTask != ActionTask.None) return;

                currActionTask = ActionTask.Add;
                titleWindow = "Thêm mới " + TableName;
                showWindow();

                
            }
            else
                ExMessageBox.Show(4040, "Số liệu đã khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }
        private void oBrowse_F8(object sender, EventArgs e)
        {
            // Same lock rule as edit and add, tested first and inverted.
            if (M_NGAY_KS >= M_NGAY_KY1)
            {
                ExMessageBox.Show(4055, "Số liệu đã khóa sổ!", MessageBoxButton.OK,
                                                                            MessageBoxImage.Asterisk);
                return;
            }
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;
            // No is the default button, so the row is deleted only after an explicit Yes.
            if (ExMessageBox.Show(4045, "Có chắc chắn xóa không ?", MessageBoxButton.YesNo,
                                         MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes) return;
            // Permission is checked after the user confirms, so the user may answer Yes and still
            // be refused.
            if (!LorlaNor.SysFunc.CheckPermission(ActionTask.Delete, Menu_Id))
            {
                ExMessageBox.Show(4050, "Không có quyền xóa [" + TableName + "]",
                                                              MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                currActionTask = ActionTask.Delete;
                // ToTable builds a new table from the rows visible in the current view and stores
                // it in dt. The grid keeps the view it was built with.
                dt = dt.DefaultView.ToTable();
                deleteRowByKey();
                // Delete runs synchronously, so the action slot is freed as soon as deleteRowByKey
                // returns.
                currActionTask = ActionTask.None;
            }
     
        }
        #endregion


        #region Common Functions
        #region Business Functions
        /// <summary>
        /// Joins the trimmed values of the key columns with ";" and skips DBNull values. Example:
        /// keys "a;b" with values X and Y build "X;Y;", and the last character is then cut to give
        /// "X;Y". A result of two characters or fewer keeps its trailing ";", so a single value X
        /// gives "X;". A null record, or one without a data item, gives an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(Infragistics.Windows.DataPresenter.DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] matches = SqlTableKey.Split(';');
                string result = string.Empty;

                for (int i = 0; i < matches.Length; i++)
                {
                    if ((r.DataItem as DataRowView)[matches[i]] == (System.DBNull.Value)) continue;

                    result += (r.DataItem as DataRowView)[matches[i]].ToString().Trim() + ";";
                }
                if (result.Length > 2)
                   result = result.Substring(0, result.Length - 1);
                return result;
            }
            else
                return string.Empty;
        }
       

        /// <summary>
        /// Deletes by the row's id column from the cdbp table, not the view. The grid row is
        /// removed only when the DELETE reports at least one affected row.
        /// </summary>
        private void deleteRowByKey()
        {
            if (oBrowse.ActiveRecord == null)
                return;

            DataRowView dataRow = oBrowse.ActiveRecord.DataItem as DataRowView;
            int id = Sys.Data.ToInt(dataRow["id"]);
            if ((Sql.ExcuteNonQuery(string.Format("DELETE cdbp WHERE id = {0}",id)) ) > 0)
            {
                int index = oBrowse.ActiveRecord.Index;
                dataRow.Delete();

                // Reselects a record after the grid refreshes. It picks the record now at the same
                // index, or the last record when the deleted one was last. Example: deleting index
                // 4 of 5 records leaves 4, so index 3 becomes active.
                oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (oBrowse.frmBrw.oBrowse.Records.Count > index)
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index];
                    else if (oBrowse.frmBrw.oBrowse.Records.Count > 0)
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[oBrowse.frmBrw.oBrowse.Records.Count - 1];
                }));
            }
            
        }


        /// <summary>
        /// Opens NewFrm for the action in currActionTask if the menu grants permission for it. The
        /// title is Vietnamese by default and English when M_LAN is not "V". Edit mode is off only
        /// for viewing.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(currActionTask, Menu_Id))
            {
                var frm = new NewFrm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frm.Title = "Xem so du ban dau cua nvbh";
                        if (M_LAN != "V") frm.Title = @"View salesman openning balance";
                        frm.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        frm.Title = "Sua so du ban dau cua nvbh";
                        if (M_LAN != "V") frm.Title = @"Edit salesman openning balance";
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        frm.Title = "Them so du ban dau cua nvbh";
                        if (M_LAN != "V") frm.Title = @"Add new salesman openning balance";
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        frm.Title = "Them so du ban dau cua nvbh";
                        if (M_LAN != "V") frm.Title = @"Add new salesman openning balance";
                        frm.EnableEditMode(true);
                        break;
                }

                // window_Closed frees the action slot when the form closes.
                frm.Closed += window_Closed;
                frm.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(4070, "Không có quyền [" + titleWindow.ToLower() + "]", MessageBoxButton.OK,
                                                                       MessageBoxImage.Asterisk);
                // Without permission no form opens, so the slot is freed here instead.
                currActionTask = ActionTask.None;
            }
            // ShowDialog is modal, so focus returns to the browse window only after NewFrm has
            // closed.
            oBrowse.frmBrw.Focus();
        }

        private void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }
        #endregion        
        #endregion
    }

}
