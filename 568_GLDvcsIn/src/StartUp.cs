/*
 * Starts the module: Run opens a FrameBrowse grid over dmdvcsIn and routes function keys and
 * toolbar commands to view, edit, add, copy and delete. Static fields carry state between the
 * browser and FrmNew, mainly currActionTask, the selected key in currSqlTableKey, titleWindow and
 * LastEditTable. Each command returns at once unless currActionTask is None, then sets the task
 * and key. It then calls showWindow, which checks permission, opens FrmNew modally and reloads the
 * grid from LastEditTable. Delete is handled here instead of in the form. GetRow builds the keyed
 * SELECT used by both the form and delete.
 */
using DalnoLio;
using ZalsaNex;
using ListFunc = LordeVik.ListFunc;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

namespace GLDvcsIn
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Writes go to sqlTableName and reads to sqlTableView; SqlTableKey may list several
        /// columns separated by ";", which GetRow splits.
        /// </summary>
        public static string sqlTableName = "dmdvcsIn";
        public static string sqlTableView = "v_dmdvcsIn";
        public static string SqlTableKey = "ma_dvcs";
        public static string SqlTableObjectName = "ten_dvcs";

        /// <summary>
        /// Display name used in titles and messages; Run replaces both forms when M_LAN is not "V".
        /// </summary>
        public static string TableName = "thông tin đơn vị cơ sở";
        public static string TableName_CatDau = SysFunc.Cat_Dau(TableName);

        /// <summary>
        /// Works as a single-task lock; it returns to None in FrmNew.OnClosed, at the end of Xoa,
        /// and when showWindow is refused permission.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Key value(s) of the selected record, ";"-separated in the same order as SqlTableKey.
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;

        public static DataRow CommandInfo;
        public static FrameBrowse oBrowse;
        /// <summary>
        /// Set by FrmNew after a save and cleared on cancel; showWindow reloads the grid from its
        /// first row.
        /// </summary>
        public static DataTable LastEditTable = null;

        public override void Run()
        {
            StartupBase.Namespace = "GLDvcsIn";
			try
			{
				// Checked before titles are built so every later caption uses the chosen name.
				if (M_LAN != "V")
				{
				    TableName = "unit";
				    TableName_CatDau = "unit";
				}

				// The command row for Menu_Id supplies the browser title, from title or title2
				// depending on M_LAN.
				CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
				oBrowse = new FrameBrowse(StartupBase.SysObj, sqlTableName);
				oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
				if (M_LAN != "V")
					oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());

				// F2 views, F3 edits, F4 adds, Ctrl+F4 copies and F8 deletes; the toolbar commands
				// share the same methods.
				oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
				oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
				oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
				oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
				oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);

				oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
				oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
				oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
				oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);

				oBrowse.frmBrw.ShowInTaskbar = true;

				//Ngôn ngữ hiển thị
				oBrowse.frmBrw.LanguageID = "GLDvcsInBrowse";
				// Blocks until the browser closes, so Run returns only then; exceptions while
				// setting up are logged.
				oBrowse.ShowDialog();

			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}
		private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        /// <summary>
        /// Copy dong du lieu hien co
        /// </summary>
        private void ToolBar_Cm_Copy()
        {
            Copy();
        }

		/// <summary>
		/// HÀM XÓA
		/// </summary>
        private void ToolBar_Cm_Xoa()
        {
            Xoa();
        }

        /// <summary>
        /// Edit dong du lieu hien co
        /// </summary>
        private void ToolBar_Cm_Sua()
        {
            Sua();
        }

        /// <summary>
        /// Add dong du lieu moi
        /// </summary>
        private void ToolBar_Cm_Moi()
        {
            Them();
        }

        /// <summary>
        /// Consult existed row data
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            // View needs a selected record; its key is taken from the SqlTableKey cell.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.View;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem " + TableName : "View unit information";
            showWindow();
        }

        /// <summary>
        /// Edit existed row data
        /// </summary>
        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }
        private void Sua()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa " + TableName : "Edit unit info";
            showWindow();
        }

        /// <summary>
        /// Add a new row
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }
        private void Them()
        {
            // Add needs no selection; a selected key is recorded when present, but GetRow ignores
            // it for Add.
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Add;
            currSqlTableKey = (oBrowse.ActiveRecord != null) ? oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim() : "";
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "New unit info";
            showWindow();
        }
        private void Copy()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Copy;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            // Copy uses the Add titles; FrmNew tells it apart through currActionTask.
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "New unit info";
            showWindow();
        }

        /// <summary>
        /// HÀM XÓA
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }
        private void Xoa()
        {
            // The task is set to Delete only so the permission check can test it; confirmation
            // defaults to No.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            currActionTask = ActionTask.Delete;
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                if (ExMessageBox.Show(835, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    deleteRowByKey(sqlTableName);
                }
            }
            else
                ExMessageBox.Show(845, string.Format("Không có quyền xóa [{0}]!", TableName), MessageBoxButton.OK, MessageBoxImage.Information);

            // Reset and reload happen whether the delete ran, was declined or was refused.
            currActionTask = ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }

        /// <summary>
        /// DELETE ROW of DATABASE
        /// </summary>
		private void deleteRowByKey(string tableName)
        {
            // Reads the row by currSqlTableKey from the given table and deletes only when a row
            // was found.
            DataTable dt = GetRow(tableName);
            if (dt != null && dt.Rows.Count > 0)
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dt.Rows[0], StartupBase.SysObj);
        }

        /// <summary>
        /// Show new info data
        /// </summary>
        private void showWindow()
        {
            // Permission is checked per task; every task except View opens with editing enabled.
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                FrmNew frm = new FrmNew();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frm.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        frm.EnableEditMode(true);
                        break;
                }
                frm.ShowDialog();
				if (currActionTask == ActionTask.View) return; //Xem thi ko lam gi ca
				// Reloads the saved row only when the form was not cancelled and published a
				// table.
				if (!frm.IsCancel && StartUp.LastEditTable != null && oBrowse != null)
                    oBrowse.frmBrw.ReloadData(StartUp.LastEditTable.Rows[0]);
            }
            else
            {
				// No form will reset the task here, so it is reset directly.
				ExMessageBox.Show(855, string.Format("Không có quyền [{0}]!", titleWindow.ToLower()), MessageBoxButton.OK, MessageBoxImage.Information);
				currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Pro: GET ROW OF TABLE DATABASE
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            // Returns null when a SqlException occurs; other exceptions reach the caller's
            // handler.
            DataTable rt_dt = null;
            SqlCommand sqlComm = new SqlCommand();

            try
            {
                string sqlCommText = "select * from " + sqlTableName + " where ";

                if (currActionTask == ActionTask.Add)
                {
                    // Add selects no rows, giving an empty table with the view's columns.
                    sqlCommText += "1=0";
                }
                else
                {
                    DataTable dtF = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);
                    string[] valueArray = currSqlTableKey.Split(';');
                    string[] keyArray = SqlTableKey.Split(';');

                    // Example: SqlTableKey "ma_dvcs" and currSqlTableKey "HN" give "select * from
                    // v_dmdvcsIn where ma_dvcs=@ma_dvcs" with @ma_dvcs set to "HN", typed from the
                    // column's datatype in the field list.
                    for (int int_i = 0; int_i < keyArray.Count(); int_i++)
                    {
                        if (int_i > 0) sqlCommText += " and";
                        DataRow[] dr_s = dtF.Select("name='" + keyArray[int_i] + "'");
                        sqlCommText = sqlCommText + " " + keyArray[int_i] + "=@" + keyArray[int_i];
                        sqlComm.Parameters.Add("@" + keyArray[int_i], ListFunc.GetSqlDBType(dr_s[0]["datatype"].ToString())).Value = valueArray[int_i];
                    }
                }

                sqlComm.CommandText = sqlCommText;
                rt_dt = Sql.ExcuteReader(sqlComm).Tables[0];
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return rt_dt;
        }
    }
}
