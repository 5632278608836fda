using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LordeVik;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using SmDefine;
using SmErrorLib;

namespace SOHTTT
{
    /// <summary>
    /// The e-invoice payment methods of one provider (per payment term ma_thck: the method code
    /// ma_tt and name ten_tt the provider expects), after its sibling SOQS_HDDT: frmLoc picks the
    /// provider, the list browses its rows (F2 view, F3 edit, F4 add, F8 delete) and frmNew edits
    /// one. No part names the table; it is named after the family's dmqs_einvoice.
    /// </summary>
    public class StartUp : StartupBase
    {
        private static DataRow CommandInfo;
        public static FormBrowse1 oBrowse;
        public static DataTable dt = new DataTable();
        public static ActionTask currActionTask = ActionTask.None;
        public static string sqlTableView = "dmhttt_einvoice";
        public static string sqlTableName = "dmhttt_einvoice";
        public static string TableName = "hình thức thanh toán hóa đơn điện tử";
        public static string TableName2 = "E-invoice payment method";
        public static string SqlTableKey = "ma_thck;ma_ncc";
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;
        public static string titleall = string.Empty;
        public static string _val = string.Empty;
        public static int ma_ncc = 0;
        public static DataTable tbncc = new DataTable();

        public override void Run()
        {
            Namespace = "SOHTTT";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null) return;
                tbncc = SysObj.ExcuteReader(new SqlCommand("SELECT * FROM v_dmncc where [status] = 1 and is_qshddt = 1")).Tables[0];
                titleall = SysFunc.Cat_Dau(CommandInfo[M_LAN != "V" ? "bar2" : "bar"].ToString());

                frmLoc frm = new frmLoc();
                frm.Title = titleall;
                frm.ShowDialog();
                if (frm.isClose) return;

                dt = ReadList();
                oBrowse = new FormBrowse1(SysObj, dt.DefaultView, CommandInfo[M_LAN.Equals("V") ? "VBrowse1" : "EBrowse1"].ToString().Trim());
                oBrowse.frmBrw.Title = titleall;
                oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
                oBrowse.frmBrw.ToolBar.Cm_Xem += new ListToolBar.Execute(() => oBrowse_F2(null, null));
                oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(() => oBrowse_F3(null, null));
                oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(() => oBrowse_F4(null, null));
                oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(() => oBrowse_F8(null, null));
                oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc((s, e) => oBrowse.frmBrw.Close());
                oBrowse.frmBrw.LanguageID = Namespace + "_1";
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>The provider's rows, numbered by ma_thck.</summary>
        private static DataTable ReadList()
        {
            SqlCommand cmd = new SqlCommand(string.Format("SELECT ROW_NUMBER() OVER(order by ma_thck) stt, * FROM {0} WHERE ma_ncc = @ma_ncc order by ma_thck", sqlTableView));
            cmd.Parameters.Add("@ma_ncc", SqlDbType.Int).Value = ma_ncc;
            return SysObj.ExcuteReader(cmd).Tables[0];
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None || !HasDataRecord()) return;
            currActionTask = ActionTask.View;
            currSqlTableKeyValue = GetCurrKeyValue(oBrowse.ActiveRecord);
            titleWindow = "Xem thông tin " + TableName;
            showWindow();
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None || !HasDataRecord()) return;
            currActionTask = ActionTask.Edit;
            currSqlTableKeyValue = GetCurrKeyValue(oBrowse.ActiveRecord);
            titleWindow = "Sửa thông tin " + TableName;
            showWindow();
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Add;
            titleWindow = "Thêm mới một " + TableName;
            showWindow();
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None || !HasDataRecord()) return;
            if (!SysFunc.CheckPermission(SysObj, ActionTask.Delete, Menu_Id))
            {
                ExMessageBox.Show(4050, SysObj, "Không có quyền xóa [" + TableName + "]", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (ExMessageBox.Show(4045, SysObj, "Có chắc chắn xóa không?", "Fast Book 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;
            DataRow row = (oBrowse.ActiveRecord.DataItem as DataRowView).Row;
            if (ListFunc.deleteRowInDatabaseByKey(sqlTableName, SqlTableKey, row, SysObj) >= 1)
            {
                _val = string.Empty;
                reload();
            }
        }

        private static bool HasDataRecord()
        {
            DataRecord r = oBrowse.ActiveRecord;
            return r != null && r.RecordType == RecordType.DataRecord;
        }

        /// <summary>The record's key values (SqlTableKey order), ';'-separated, as GetRow reads them.</summary>
        private static string GetCurrKeyValue(DataRecord r)
        {
            string[] keys = SqlTableKey.Split(';');
            string[] values = new string[keys.Length];
            for (int i = 0; i < keys.Length; i++)
                values[i] = (r.DataItem as DataRowView)[keys[i]].ToString().Trim();
            return string.Join(";", values);
        }

        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                frmNew frmN = new frmNew();
                frmN.Title = SysFunc.Cat_Dau(M_LAN == "V" ? titleWindow : currActionTask + " " + TableName2);
                frmN.EnableEditMode(currActionTask != ActionTask.View);
                frmN.Closed += (s, e) => currActionTask = ActionTask.None;
                frmN.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(4070, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            oBrowse.frmBrw.Focus();
        }

        /// <summary>
        /// The row of currSqlTableKeyValue; for Add, the table's columns with no rows.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable tb = null;
            SqlCommand cmd = new SqlCommand();
            try
            {
                string sql = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                    sql += "1=0";
                else
                {
                    DataTable tbfields = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] arrKeyValue = currSqlTableKeyValue.Split(';');
                    string[] arrKey = SqlTableKey.Split(';');
                    for (int i = 0; i < arrKey.Length; i++)
                    {
                        if (i > 0) sql += " and";
                        DataRow[] drs = tbfields.Select("name='" + arrKey[i] + "'");
                        sql += " " + arrKey[i] + "=@" + arrKey[i];
                        cmd.Parameters.Add("@" + arrKey[i], ListFunc.GetSqlDBType(drs[0]["datatype"].ToString())).Value = arrKeyValue[i];
                    }
                }
                cmd.CommandText = sql;
                tb = SysObj.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return tb;
        }

        /// <summary>Reads the list again and makes the row whose ma_thck is _val active.</summary>
        public static void reload()
        {
            dt = ReadList();
            oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
            oBrowse.ObrowseView = dt.DefaultView;
            if (dt.Rows.Count == 0) return;
            int index = 0;
            for (int i = 0; i < dt.Rows.Count; i++)
                if (dt.Rows[i]["ma_thck"].ToString().Trim().Equals(_val.Trim())) { index = i; break; }
            oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index] as DataRecord;
            oBrowse.DataGrid.Focus();
        }
    }
}
