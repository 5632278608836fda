/*
 * Run reads session values, options and registration data into static fields, then shows the start
 * dialog. If that dialog is confirmed, it runs the account update procedure for the chosen unit
 * and loads the account rows from the view into the shared table dt. It then shows them in a
 * browse grid that has edit (F3 or toolbar), Esc and sum (F11 or an added button) handlers.
 * currActionTask is the shared guard: F3 sets it to an edit mode, and closing the edit window or a
 * failed permission check resets it to None. SumFrm reads dt and oBrowse directly.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using SmDefine;
using SysLib;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;

namespace GLSD0
{
    class StartUp : StartupBase
    {
        public static string sqlTableName = "cdtk";
        public static string sqlTableView = "v_cdtk";
        /// <summary>
        /// Key columns in the order GetCurrKeyValueToString and CreateSqlfilter expect, separated
        /// by semicolons.
        /// </summary>
        public static string SqlTableKey = "tk;nam";
        public static string SqlTableObjectName = "ten_tk";
        public static string TableName = "cdtk";
        /// <summary>
        /// Filled by Run, and read by SumFrm when it totals over every loaded row instead of only
        /// the grid's filtered records.
        /// </summary>
        public static DataTable dt = new DataTable();
        /// <summary>
        /// None means no edit window is open. F3 and F11 act only in that state, so only one edit
        /// or sum dialog opens at a time.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;
        public static FormBrowse1 oBrowse;
        public static bool IsLoadFromLookUp = false;
        public static int M_User_Id = 0;
        public static string ma_tk = string.Empty;
        public static string M_MA_DVCS = string.Empty;
        public static string strMa_dvcs = string.Empty;
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;
        public static string M_MA_NT0;
        public static string M_TK_DU0 = string.Empty;
        public static SqlCommand cmd;
        private static DataRow CommandInfo;
        /// <summary>
        /// The default is " 1=1 ", whose length is 5. So the first branch in Run is taken, and the
        /// query becomes "... WHERE loai_tk = 1 AND  1=1 ", which matches the same rows as the
        /// second branch.
        /// </summary>
        public static string preFilter = " 1=1 ";
        private string strBrowse = "";
        public static bool IsTkCn = false;
        public static DataTable dtRegInfo;
        public override void Run()
        {
            Namespace = "GLSD0";
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            M_MA_DVCS = SysObj.GetSysVar("M_MA_DVCS").ToString();
            M_TK_DU0 = SysObj.GetOption("M_TK_DU0").ToString();
            // Convert.ToInt16 throws OverflowException for a user id outside -32768..32767, and
            // indexing Rows[0] needs at least one user row.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            dtRegInfo = SysObj.GetRegInfo();
            StartFrm oStart = new StartFrm();
            // The title is changed only when the language is not "V"; otherwise the dialog keeps
            // its own title.
            if (M_LAN != "V") oStart.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
            oStart.ShowDialog();

            // Closing the start dialog ends Run here, before the update, the browse grid, the
            // final procedure and the shutdown check.
            if (oStart.isClosed) return;
            SqlCommand cmdUpdate = new SqlCommand("Exec Glsd0_UpdateTK @M_TK_DU0, @ma_dvcs");
            cmdUpdate.Parameters.Add("@M_TK_DU0", SqlDbType.NVarChar, 4000).Value = M_TK_DU0;
            // The unit code comes from the start dialog's text box, trimmed. The procedure also
            // receives the M_TK_DU0 option read at the start of Run.
            cmdUpdate.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = oStart.txtMa_dvcs.Text.Trim();
            SysObj.ExcuteNonQuery(cmdUpdate);
            if (preFilter.Length > 1)
            {
                cmd = new SqlCommand("select * FROM " + sqlTableView + " WHERE loai_tk = 1 AND " + preFilter);
            }
            else
            {
                cmd = new SqlCommand("select * from " + sqlTableView + " WHERE loai_tk = 1 ");
            }
            dt = SysObj.ExcuteReader(cmd).Tables[0];
            // The browse column layout comes from the command info, with EBrowse1 replacing
            // VBrowse1 when the language is not "V".
            strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
            if (M_LAN != "V") strBrowse = CommandInfo["EBrowse1"].ToString().Trim();
            M_MA_NT0 = (SysObj.GetOption("M_MA_NT0").ToString());
            oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
            // The toolbar's edit command and the F3 key both end in oBrowse_F3, so the two open
            // the same edit path.
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);
            oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);
            oBrowse.F11 += new FormBrowse1.GridKeyUp_F11(oBrowse_F11);
            // add button F11 on toolbar
            JalroTra.ToolBarButton button = new JalroTra.ToolBarButton();
            button.Text = "Tính tổng";
            button.Name = "btnTong";
            button.ToolTip = "F11";
            button.ImagePath = @"Images\PreView.png";
            button.BorderBrush = null;
            button.Click += new RoutedEventHandler(btnF11_Click);
            // The sum button is added only when the toolbar contains an element named tbList; the
            // F11 key still works without it.
            ToolBar toolbottom = oBrowse.frmBrw.ToolBar.FindName("tbList") as ToolBar;
            if (toolbottom != null)
            {
                toolbottom.Items.Add(button);
            }
            // The grid field and the underlying view are both sorted by tk ascending, so the
            // display order and the view order agree.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("tk", System.ComponentModel.ListSortDirection.Ascending, false));
            oBrowse.ObrowseView.Sort = "tk";
            oBrowse.frmBrw.LanguageID = "GLSD0Browse";
            // ShowDialog blocks until the browse window closes, for example through Esc. Only then
            // does the GLSD0 procedure run and the shutdown check follow.
            oBrowse.ShowDialog();
            SqlCommand cmdInst = new SqlCommand();
            cmdInst.CommandText = "exec GLSD0";
            SysObj.ExcuteNonQuery(cmdInst);
            // The application is shut down only when it is not hosted in ZalnoVel.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();

        }

        void oBrowse_Esc(object sender, EventArgs e)
        {
            (sender as FormBrowse1).frmBrw.Close();
        }

        /// <summary>
        /// The toolbar button reuses the F11 handler with a null sender and event args; that
        /// handler uses neither.
        /// </summary>
        private void btnF11_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F11(null, null);
        }
        /// <summary>
        /// The sum dialog opens only when no edit is in progress.
        /// </summary>
        void oBrowse_F11(object sender, EventArgs e)
        {
            if (currActionTask == ActionTask.None)
            {
                SumFrm oF = new SumFrm();
                if (M_LAN != "V") oF.Title = "Sum";
                oF.sysObj = SysObj;
                oF.ShowDialog();
            }
        }

        void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            // Edits are allowed only while M_NGAY_KS is earlier than M_NGAY_KY1. When it is equal
            // or later, message 1640 is shown and nothing opens.
            if (M_NGAY_KS < M_NGAY_KY1)
            {

                DataRecord r = oBrowse.ActiveRecord;
                if (r != null)
                {
                    if (currActionTask == ActionTask.None)
                    {
                        string tk_cn = (r.DataItem as DataRowView)["tk_cn"].ToString().Trim();
                        // A tk_cn value of "1" after trimming selects Edit. Any other value,
                        // including an empty one, selects EditSDD, which showWindow opens with
                        // EnableEditMode(true).
                        IsTkCn = tk_cn.Equals("1") ? true : false;
                        if (IsTkCn) currActionTask = ActionTask.Edit;
                        else currActionTask = ActionTask.EditSDD;
                        // With tk "1111" and nam "1" in the active row, the key value becomes
                        // "1111;1".
                        currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                        titleWindow = "Sửa thông tin " + TableName;
                        if (StartupBase.M_LAN != "V") titleWindow = "Edit";
                        showWindow();
                    }
                }
            }
            else
            {
                JalroTra.ExMessageBox.Show(1640, StartupBase.SysObj, "Số liệu đã khóa sổ!", "Accounting Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
        }
        #region
        /// <summary>
        /// The method joins the trimmed values of the listed key columns with ";" and drops the
        /// final separator. A column whose value is DBNull is left out. A null record, or a record
        /// without a data item, gives an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] array_SqlTableKey = SqlTableKey.Split(';');
                string currKeyValue = string.Empty;
                for (int i = 0; i < array_SqlTableKey.Length; ++i)
                {
                    if (((r.DataItem as DataRowView)[array_SqlTableKey[i]] != DBNull.Value))
                    {
                        currKeyValue += (r.DataItem as DataRowView)[array_SqlTableKey[i]].ToString().Trim() + ";";
                    }
                }
                if (currKeyValue.Length > 2)
                {
                    currKeyValue = currKeyValue.Substring(0, currKeyValue.Length - 1);
                    return currKeyValue;
                }
                return currKeyValue;
            }
            return string.Empty;
        }

        /// <summary>
        /// The method pairs keys with values by position and doubles single quotes in values. It
        /// needs at least as many values as keys; fewer makes it throw IndexOutOfRangeException.
        /// For "tk;nam" and "1111;1", the result is " tk = '1111' and nam = '1' and", and removing
        /// the last three characters gives " tk = '1111' and nam = '1' ".
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] arrkey = _listSqlKey.Split(';');
            string[] arrValue = _listSQlKeyValue.Split(';');
            string result = "";
            for (int i = 0; i < arrkey.Length; i++)
            {
                result = result + " " + arrkey[i] + " = '" + arrValue[i].Replace("'", "''") + "' and";
            }
            if (result.Length > 3)
            {
                result = result.Substring(0, result.Length - 3);
                return result;
            }
            else
            {
                return string.Empty;
            }

        }
        /// <summary>
        /// The permission check uses the mode that F3 has just set. If it is denied, the mode is
        /// reset to None so a later F3 can try again.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {

                NewFrm f = new NewFrm();
                switch (currActionTask)
                {
                    case ActionTask.Edit:
                        if (M_LAN != "V") f.Title = "Edit";
                        f.EnableEditMode(false);
                        break;
                    case ActionTask.EditSDD:
                        f.Title = "Sua so du tai khoan";
                        if (M_LAN != "V") f.Title = "Edit";
                        f.EnableEditMode(true);
                        break;
                }
                // The handler is attached before ShowDialog, so closing the edit window always
                // resets currActionTask.
                f.Closed += new EventHandler(window_Closed);
                if (f != null) f.ShowDialog();
            }
            else
            {
                JalroTra.ExMessageBox.Show(1645, StartupBase.SysObj, "Bạn không có quyền [" + titleWindow.ToLower() + "]", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        private void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }

        #endregion
    }


}
