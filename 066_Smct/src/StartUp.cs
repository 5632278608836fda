using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using SmErrorLib;
using LorlaNor.SM.FrameBrowse;
using LorlaNor;
using JalroTra;
using SmDefine;
using LordeVik;

namespace Smct
{
    /// <summary>
    /// Entry point of the voucher-type list (dmct). F2 views and F3 edits a row in SmctF3; the
    /// barcode rows of that voucher type (dmctct2) are held here in dsBarcode while it is open.
    /// </summary>
    public class StartUp : StartupBase
    {
        public static string sqlTableName = "dmct";
        public static string SqlTableKey = "ma_ct";
        public static ActionTask currActionTask = ActionTask.None;
        public static DataRow CommandInfo;
        public static FrameBrowse oBrowse;
        public static DataSet dsBarcode;

        public override void Run()
        {
            Namespace = "Smct";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                oBrowse = new FrameBrowse(SysObj, sqlTableName);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.frmBrw.ToolBar.Cm_Sua += ToolBar_Cm_Sua;
                oBrowse.frmBrw.LanguageID = "Smct_1";
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void ToolBar_Cm_Sua()
        {
            ShowWindow(ActionTask.Edit);
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            ShowWindow(ActionTask.View);
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            ShowWindow(ActionTask.Edit);
        }

        private void ShowWindow(ActionTask task)
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = task;
            try
            {
                if (!SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                {
                    ExMessageBox.Show(305, SysObj, "Không có quyền thực hiện!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                string ma_ct = oBrowse.ActiveRecord.Cells["ma_ct"].Value.ToString();

                SqlCommand cmd = new SqlCommand("SELECT *, m_sl_ct0 AS m_sl_ct0_view FROM dmct WHERE ma_ct = @mact");
                cmd.Parameters.Add("@mact", SqlDbType.Char, 8).Value = ma_ct;
                DataTable dtDmct = SysObj.ExcuteReader(cmd).Tables[0];
                if (dtDmct.Rows.Count == 0) return;
                DataTable dtOld = dtDmct.Copy();

                cmd = new SqlCommand("SELECT * FROM dmctct WHERE ma_ct = @mact");
                cmd.Parameters.Add("@mact", SqlDbType.Char, 8).Value = ma_ct;
                DataTable dtDmctct = SysObj.ExcuteReader(cmd).Tables[0];

                SmctF3 frm = new SmctF3();
                frm.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                frm.DataContext = dtDmct;
                frm.Dmctct = dtDmctct;
                frm.IsEditMode = currActionTask == ActionTask.Edit;
                SysFunc.LoadIcon(frm);
                if (!frm.ShowDialog() || currActionTask != ActionTask.Edit) return;

                ListFunc.updateRowInDatabaseByKey(sqlTableName, SqlTableKey, dtOld.Rows[0], dtDmct.Rows[0], SysObj);
                SaveBarcode(ma_ct);
                oBrowse.frmBrw.ReloadData(dtDmct.Rows[0]);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            finally
            {
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Writes the barcode rows edited in SmctF3 back to dmctct2 for this voucher type.
        /// </summary>
        private static void SaveBarcode(string ma_ct)
        {
            if (dsBarcode == null || dsBarcode.Tables.Count == 0) return;
            SqlCommand cmd = new SqlCommand("DELETE FROM dmctct2 WHERE ma_ct = @mact");
            cmd.Parameters.Add("@mact", SqlDbType.Char, 8).Value = ma_ct;
            SysObj.ExcuteNonQuery(cmd);
            foreach (DataRow dr in dsBarcode.Tables[0].Rows)
            {
                if (dr.RowState == DataRowState.Deleted) continue;
                dr["ma_ct"] = ma_ct;
                ListFunc.inserRowInDataBase("dmctct2", dr, SysObj);
            }
        }
    }
}
