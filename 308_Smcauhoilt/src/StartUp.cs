using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;

using SmDefine;
using DalnoLio;
using ListFunc = LordeVik.ListFunc;
using Sql = DalnoLio.Sql;
using SmErrorLib;
using LorlaNor.SM.FrameBrowse;
using LorlaNor;
using SmReport4;
using SysLib;

namespace Smcauhoilt
{
    /// <summary>
    /// The theory question list (dmcauhoilt, keyed ma_cau_hoi, named ten_cau_hoi): the browse of
    /// the list and newForm for view (F2), edit (F3), add (F4) and copy (Ctrl+F4), print (F7) and
    /// delete (F8), in the pattern of the family's v4 list modules (035_FAPLTS). The static fields
    /// hold the state newForm reads and writes while one entry is open.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>The list's name in the catalogue of lists (dmdm), for codes and rollbacks.</summary>
        public static string sqlTableName = "dmcauhoilt";

        /// <summary>What the browse and newForm read.</summary>
        public static string sqlTableView = "dmcauhoilt";

        /// <summary>Where newForm writes.</summary>
        public static string sqlTableUpdateName = "dmcauhoilt";

        /// <summary>
        /// May hold several key fields separated by ';'; GetRow pairs them by position with the
        /// values in currSqlTableKey.
        /// </summary>
        public static string SqlTableKey = "ma_cau_hoi";

        public static string SqlTableObjectName = "ten_cau_hoi";

        /// <summary>None while no entry is open; the browse handlers act only then.</summary>
        public static ActionTask currActionTask = ActionTask.None;

        public static string currSqlTableKey = string.Empty;

        public static string titleWindow = string.Empty;

        public static bool IsLoadFromLookUp = false;

        /// <summary>Set by newForm after a save, null after a cancel; refreshes the browse row.</summary>
        public static DataTable LastEditTable = null;

        public static DataRow CommandInfo;

        public static string TableName;

        public static FrameBrowse oBrowse;

        public override void Run()
        {
            Namespace = "Smcauhoilt";

            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                oBrowse = new FrameBrowse(SysObj, sqlTableName);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[(IsVie) ? "bar" : "bar2"].ToString());

                TableName = (IsVie) ? "câu hỏi" : "question";

                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F7 += new FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(Them);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(Xoa);
                oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(In);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(Copy);

                oBrowse.frmBrw.LanguageID = "Smcauhoilt_1";

                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = ActionTask.View;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                titleWindow = (IsVie) ? "Xem thông tin " + TableName : "View " + TableName + " information";
                showWindow();
            }
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        private void Sua()
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = ActionTask.Edit;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                titleWindow = (IsVie) ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                showWindow();
            }
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        /// <summary>newForm's add mode is AddNew; the selected key is the base for an increased code.</summary>
        private void Them()
        {
            if (currActionTask == ActionTask.None)
            {
                currActionTask = ActionTask.AddNew;
                currSqlTableKey = oBrowse.ActiveRecord != null
                                      ? oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim()
                                      : string.Empty;
                titleWindow = ((IsVie) ? "Thêm " : "Add new ") + TableName;
                showWindow();
            }
        }

        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        private void Copy()
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = ActionTask.Copy;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
                titleWindow = ((IsVie) ? "Thêm " : "Add new ") + TableName;
                showWindow();
            }
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        private void In()
        {
            // The report's columns follow the browse's field list; the rows are narrowed to the
            // grid's current data.
            SqlCommand cmd = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet ds = Sql.ExcuteReader(cmd);
            ReportManager rep = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, 0);
            rep.Preview(ds);
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        private void Xoa()
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                // The key and the Delete mode are set first: GetRow reads both.
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                currActionTask = ActionTask.Delete;
                if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                {
                    try
                    {
                        SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey);
                        cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlTableName;
                        cmd.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;
                        // Above zero the entry is unused and may be deleted.
                        if ((int)Sql.ExcuteScalar(cmd) > 0)
                        {
                            if (ExMessageBox.Show(840, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                  MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                DataTable tb = GetRow(sqlTableUpdateName);
                                if (tb != null && tb.Rows.Count > 0)
                                    ListFunc.deleteRowInDatabaseByKey(sqlTableUpdateName, SqlTableKey, tb.Rows[0], SysObj);
                            }
                        }
                        else
                        {
                            ExMessageBox.Show(845, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    catch (SqlException ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                }
                else
                {
                    ExMessageBox.Show(850, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                currActionTask = ActionTask.None;
                oBrowse.frmBrw.ReloadData();
            }
        }

        /// <summary>
        /// Opens newForm for the current mode (read-only for View) and refreshes the browse row
        /// after a save.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm myForm = new newForm();
                myForm.EnableEditMode(currActionTask != ActionTask.View);
                myForm.ShowDialog();
                if (currActionTask == ActionTask.View)
                {
                    currActionTask = ActionTask.None;
                    return;
                }
                if (!myForm.IsCancel && LastEditTable != null && oBrowse != null)
                    oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(860, "Không có quyền [" + titleWindow.ToLower() + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Loads the rows for currSqlTableKey, or only the columns (no row) on add. Null if the
        /// query fails.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable tb = null;
            SqlCommand cmd = new SqlCommand();
            try
            {
                string sqlQuery = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.AddNew)
                {
                    sqlQuery += "1=0";
                }
                else
                {
                    DataTable fields = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] keyValue = currSqlTableKey.Split(';');
                    string[] tableKey = SqlTableKey.Split(';');
                    for (int i = 0; i < tableKey.Count(); i++)
                    {
                        if (i > 0) sqlQuery += " and";
                        DataRow[] dr = fields.Select("name='" + tableKey[i] + "'");
                        sqlQuery += " " + tableKey[i] + "=@" + tableKey[i];
                        cmd.Parameters.Add("@" + tableKey[i], ListFunc.GetSqlDBType(dr[0]["datatype"].ToString())).Value = keyValue[i];
                    }
                }
                cmd.CommandText = sqlQuery;
                tb = Sql.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return tb;
        }

        /// <summary>
        /// The inverse of the question data's decryption (553_Beldano and 613_Beldanoct
        /// DecryptData): each k column gets its plain column encrypted with the row's key (para1)
        /// and IV (para2), as RijndaelManaged's defaults (CBC, PKCS7) and UTF-8 text. A row with no
        /// key yet (add, copy) gets a new key and IV. The cipher columns are the ones the
        /// decryption reads; the answers' plain columns are the ones newForm binds (chuoi1, chuoi2),
        /// so1 and ngay1 are assumed by analogy. A pair the table lacks is skipped, and a table
        /// without para1 and para2 is left as it is.
        /// </summary>
        public static void EncryptData(DataTable data)
        {
            string[,] pairs = { { "ten_cau_hoi", "kten_cau_hoi" }, { "ten_cau_hoi2", "kten_cau_hoi2" },
                                { "chuoi1", "kda_chuoi1" }, { "chuoi2", "kda_chuoi2" },
                                { "so1", "kda_so1" }, { "ngay1", "kda_ngay1" } };
            if (!(data.Columns.Contains("para1") && data.Columns.Contains("para2")))
                return;
            foreach (DataRow dr in data.Rows)
            {
                if (!(dr["para1"] is byte[]) || ((byte[])dr["para1"]).Length == 0 || !(dr["para2"] is byte[]) || ((byte[])dr["para2"]).Length == 0)
                {
                    using (RijndaelManaged rijAlg = new RijndaelManaged())
                    {
                        dr["para1"] = rijAlg.Key;
                        dr["para2"] = rijAlg.IV;
                    }
                }
                for (int i = 0; i < pairs.GetLength(0); i++)
                    if (data.Columns.Contains(pairs[i, 0]) && data.Columns.Contains(pairs[i, 1]))
                        dr[pairs[i, 1]] = EncryptStringToBytes(dr[pairs[i, 0]].ToString(), (byte[])dr["para1"], (byte[])dr["para2"]);
            }
        }

        /// <summary>
        /// The inverse of DecryptStringFromBytes (553_Beldano): RijndaelManaged with the given key
        /// and IV, the text written as UTF-8 without a byte-order mark.
        /// </summary>
        private static byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
        {
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;
                ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            swEncrypt.Write(plainText);
                    }
                    return msEncrypt.ToArray();
                }
            }
        }
    }
}
