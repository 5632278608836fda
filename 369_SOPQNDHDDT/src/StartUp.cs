/*
 * Runs a browse screen over the pqndhddt table, keyed by ma_nsd. Run loads the command info for
 * Menu_Id and limits rows to the current user unless that user is an admin. It then wires grid
 * keys and toolbar commands and shows the browse modally. The view, add, edit and delete handlers
 * share the static currActionTask, which blocks a second action while one is running; each action
 * is checked with SysFunc.CheckPermission before showWindow opens newForm or the row is deleted.
 * GetRow builds the keyed select used by deletion, CatChuoi picks one language's part of a split
 * string, and Encrypt and GetHashCode turn strings into AES ciphertext or MD5 hex.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using JalroTra;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using LorlaNor;
using SysLib;
using SmDefine;
using SmErrorLib;
using LordeVik;
using LorlaNor.SM.FrameBrowse;
using System.IO;
using System.Windows.Media;
using System.Linq;
using SmReport;

namespace SOPQND_HDDT
{
    public class StartUp : StartupBase
    {
        public static string sqlTableUpdateName = "pqndhddt";
        public static string sqlTableName = "pqndhddt";
        public static string sqlTableView = "pqndhddt";
        public static string SqlTableKey = "ma_nsd";
        public static string SqlTableObjectName = "ten_nsd";
        public static string TableName = "Khai báo tài khoản kết nối theo người sử dụng";
        public static string TableName_CatDau = "khai bao tai khoan ket noi theo nguoi su dung";
        public static string TableName_CatDau2 = "Declare accounts connected according to the user";
        /// <summary>
        /// Every action handler returns early unless this is None, so a second key press or toolbar
        /// click cannot start an action while another is in progress. It is also the action passed
        /// to SysFunc.CheckPermission, and GetRow reads it to choose between an empty select and a
        /// keyed one.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Key value of the record being acted on; GetRow splits it on ';' to match the parts of
        /// SqlTableKey, so a composite key must list its values in the same order.
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Extend_oBrowse_Command clears this before the form opens; once the form closes,
        /// showWindow reloads the grid at its first row and Extend_oBrowse_Command returns it to
        /// the caller.
        /// </summary>
        public static DataTable LastEditTable = null;
        public static DataRow CommandInfo;
        public static FrameBrowse oBrowse;

        public static string Parameter = "";
        public static bool isAdmin = false;
        public static string M_SD_TOKEN = string.Empty;
        public override void Run()
        {
            StartUp.Namespace = "SOPQND_HDDT";
            try
            {
                //get command info
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // The command info row for Menu_Id also supplies the bar/bar2 titles and the
                // rep_file report used by In.
                Parameter = CommandInfo["parameter"].ToString().Trim();
                //Lấy giá trị SD_TOKEN
                M_SD_TOKEN = (string)SysObj.GetOption("M_SD_TOKEN");
                // Only the first row of UserInfo is read; is_admin must be exactly "1" after
                // trimming.
                isAdmin = SysObj.UserInfo.Rows[0]["is_admin"].ToString().Trim().Equals("1");

                string fillter_where = string.Empty;
                // Non-admins see only their own rows; quotes in the user name are doubled, so
                // O'Neil becomes ma_nsd = 'O''Neil' and stays one literal.
                if (!isAdmin)
                    fillter_where = string.Format("ma_nsd = '{0}'", SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim().Replace("'", "''"));

                oBrowse = new FrameBrowse(SysObj, sqlTableName, fillter_where);

                // The title comes from bar when M_LAN is "V" and from bar2 otherwise, passed
                // through SysFunc.Cat_Dau.
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                // Add (F4, New) and delete (F8, Delete) are wired only for admins; view (F2) and
                // edit (F3, Edit) are wired for everyone.
                if (isAdmin)
                {
                    oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                    oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);
                    oBrowse.frmBrw.ToolBar.Cm_Moi += ToolBar_Cm_Moi;
                    oBrowse.frmBrw.ToolBar.Cm_Xoa += ToolBar_Cm_Xoa;
                }
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);

                oBrowse.frmBrw.ToolBar.Cm_Sua += ToolBar_Cm_Sua;
                // Removes the btnGetChrErr button when present. Cast throws if a toolbar item is
                // not a ToolBarButton, and SingleOrDefault throws if more than one item has that
                // name; both exceptions reach the catch below.
                object toolBarObject = oBrowse.frmBrw.ToolBar.FindName("tbList");
                if (toolBarObject != null)
                {
                    System.Windows.Controls.ToolBar toolBar = toolBarObject as System.Windows.Controls.ToolBar;
                    IEnumerable<ToolBarButton> tbiList = from item in toolBar.Items.Cast<ToolBarButton>() select item;

                    if (tbiList != null)
                    {
                        var itemToRemove = tbiList.SingleOrDefault(x => x.Name == "btnGetChrErr");
                        if (itemToRemove != null)
                            toolBar.Items.Remove(itemToRemove);
                    }
                }

                oBrowse.frmBrw.LanguageID = "SOPQND_HDDT_1";
                // Modal, so Run returns only after the browse window is closed.
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                // Any failure while setting up or showing the browse is logged, not rethrown.
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Depth-first search of the visual tree from parent, itself included, returning the first
        /// XamDataGrid found or null.
        /// </summary>
        private XamDataGrid FindDataGrid(DependencyObject parent)
        {
            if (parent == null)
                return null;

            if (parent is XamDataGrid)
                return parent as XamDataGrid;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var result = FindDataGrid(VisualTreeHelper.GetChild(parent, i));
                if (result != null && result is XamDataGrid)
                    return result as XamDataGrid;
            }
            return null;
        }
        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }
        private void ToolBar_Cm_DoiMa()
        {
            DoiMa();
        }
        private void ToolBar_Cm_Copy()
        {
            Copy();
        }
        private void ToolBar_Cm_In()
        {
            In();
        }
        private void ToolBar_Cm_Xoa()
        {
            Xoa();
        }
        private void ToolBar_Cm_Sua()
        {
            Sua();
        }
        private void ToolBar_Cm_Moi()
        {
            Them();
        }
        /// <summary>
        /// Opens the form read-only for the active record; does nothing while another action runs
        /// or when no row is selected.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None)
                return;

            if (oBrowse.ActiveRecord == null)
                return;

            currActionTask = ActionTask.View;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem " + TableName_CatDau : "View " + TableName_CatDau2;
            showWindow();
        }
        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }
        /// <summary>
        /// Edit path shared by F3 and the Edit toolbar command. currActionTask is set before the
        /// permission check because the check is made for that action; on refusal it is reset to
        /// None and the grid reloaded so later keys work again.
        /// </summary>
        private void Sua()
        {
            if (currActionTask != ActionTask.None)
                return;

            if (oBrowse.ActiveRecord == null)
                return;

            currActionTask = ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    // The key is passed as a parameter; a SqlException here is logged and the
                    // method still goes on to open the form.
                    SqlCommand cmd = new SqlCommand(string.Format("SELECT * FROM {0} WHERE {1} = @{1}", sqlTableName, SqlTableKey));
                    cmd.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;
                    DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
                }
                catch (SqlException ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            else
            {
                ExMessageBox.Show(1820, SysObj, "Không có quyền sửa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
                oBrowse.frmBrw.ReloadData();
                return;
            }
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa " + TableName_CatDau : "Edit " + TableName_CatDau2;
            showWindow();
        }
        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }
        /// <summary>
        /// Add needs no selected row: when one exists its trimmed key is stored, otherwise
        /// currSqlTableKey keeps its previous value.
        /// </summary>
        private void Them()
        {
            if (currActionTask != ActionTask.None)
                return;

            currActionTask = ActionTask.Add;
            if (oBrowse.ActiveRecord != null)
            {
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            }
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName_CatDau : "Add " + TableName_CatDau2;
            showWindow();
        }
        private void Copy()
        {
        }
        private void oBrowse_F6(object sender, EventArgs e)
        {
        }
        private void DoiMa()
        {
        }
        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }
        /// <summary>
        /// Selects the browse's full_field columns from sqlTableView, passes the grid's data and
        /// that DataSet (by ref, table index 0) to SysFunc.DSCopyWithFilter, then previews the
        /// report named by rep_file.
        /// </summary>
        private void In()
        {
            SqlCommand cmd = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet ds = SysObj.ExcuteReader(cmd);
            ReportManager rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, 0);
            rpt.Preview(ds);
        }
        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }
        
        /// <summary>
        /// Delete path shared by F8 and the Delete toolbar command.
        /// </summary>
        private void Xoa()
        {
            if (currActionTask != ActionTask.None)
                return;

            if (oBrowse.ActiveRecord == null)
                return;

            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            currActionTask = ActionTask.Delete;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    SqlCommand cmd = new SqlCommand(String.Format("SELECT * FROM {0} WHERE {1} = @{1}", sqlTableName, SqlTableKey));
                    cmd.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;
                    DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
                    // The confirmation defaults to No; only an explicit Yes deletes the row.
                    if (ExMessageBox.Show(1810, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        // GetRow builds a keyed select here because currActionTask is Delete, not
                        // Add.
                        deleteRowByKey(sqlTableUpdateName);
                    }
                }
                catch (SqlException ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            else
            {
                ExMessageBox.Show(1820, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Reached after a delete, a refusal, a No answer or a logged SqlException; the guard
            // is released and the grid reloaded.
            currActionTask = ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }
        /// <summary>
        /// Deletes nothing when GetRow returns null or no rows; otherwise only the first row goes
        /// to ListFunc.deleteRowInDatabaseByKey.
        /// </summary>
        void deleteRowByKey(string tableName)
        {
            DataTable dtn = GetRow(tableName);
            if (dtn != null && dtn.Rows.Count > 0) ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dtn.Rows[0], SysObj);
        }
        /// <summary>
        /// Opens the form for a caller outside the browse, using the caller's SysObj and key, and
        /// sets IsLoadFromLookUp. It returns LastEditTable, which stays null when permission is
        /// refused or Mode is not Add, Copy, Edit or View.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            LastEditTable = null;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            // showWindow and GetRow read the shared static SysObj, not this
                            // parameter, so it is replaced first.
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName_CatDau2;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                    // Copy reuses the Add title, and showWindow opens it editable like Add and
                    // Edit.
                    case ActionTask.Copy:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName_CatDau2;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa " + TableName : "Edit " + TableName_CatDau2;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case ActionTask.View:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem " + TableName : "View " + TableName_CatDau2;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                }
            }
            else
            {
                // titleWindow may still hold an earlier action's title here, since it is only set
                // in the permitted branch.
                ExMessageBox.Show(1825, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            return LastEditTable;
        }
        /// <summary>
        /// Checks permission again for currActionTask, so the F2 view and Add paths, which have no
        /// check of their own, are covered too.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm frm = new newForm();
                switch (currActionTask)
                {
                     // View opens the form read-only; Edit, Copy and Add open it editable; other
                     // values make no EnableEditMode call.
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
                // View never reloads the grid. For the other modes the grid is reloaded at the
                // first row of LastEditTable only when the form was not cancelled, a table exists
                // and oBrowse is set, which it is not when Run has never been called.
                if (currActionTask == ActionTask.View)
                    return;
                if (!frm.IsCancel && LastEditTable != null && oBrowse != null)
                    oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(1830, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }
        /// <summary>
        /// Reads the shared statics currActionTask, currSqlTableKey and SqlTableKey, so they must
        /// be set first. It returns an empty table for Add, otherwise the rows whose key columns
        /// equal the parts of currSqlTableKey.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            #region xử lý lấy ra 1 DataRow theo key truyền vào

            DataTable dt = null;
            SqlCommand cmd = new SqlCommand();
            try
            {
                string stmt_colnew = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                {
                    // 1=0 matches no row, so Add gets an empty table that still carries the column
                    // layout.
                    stmt_colnew += "1=0";
                }
                else
                {
                    DataTable dtf = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);
                    // Names and values pair by position: SqlTableKey "a;b" with currSqlTableKey
                    // "1;2" gives where a=@a and b=@b, with @a=1 and @b=2. Fewer values than
                    // names, or a name absent from the field list, throws an exception that is not
                    // a SqlException.
                    string[] v = currSqlTableKey.Split(new[] { ";" }, StringSplitOptions.None);
                    string[] k = SqlTableKey.Split(new[] { ";" }, StringSplitOptions.None);
                    for (int j = 0; j < k.Count(); j++)
                    {
                        if (j > 0)
                            stmt_colnew += " and";
                        DataRow[] rowF = dtf.Select("name='" + k[j] + "'");
                        stmt_colnew += " " + k[j] + "=@" + k[j];
                        // Each parameter's SqlDbType comes from that column's datatype in the
                        // table's field list.
                        cmd.Parameters.Add("@" + k[j], ListFunc.GetSqlDBType(rowF[0]["datatype"].ToString())).Value = v[j];
                    }
                }

                cmd.CommandText = stmt_colnew;

                dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught; dt is then returned as null.
                ErrorLog.CatchMessage(ex);
            }
            #endregion
            return dt;
        }
        /// <summary>
        /// Splits on "*|": "Xin chào*|Hello" gives "Xin chào" when M_LAN is V and "Hello"
        /// otherwise, while "abc" gives "abc" for V and "" otherwise. Blank input returns an empty
        /// string, and null input throws at Trim.
        /// </summary>
        public static string CatChuoi(string lstString, string M_LAN)
        {
            string rCat = string.Empty;
            string[] source = { "*|" };
            if (!string.IsNullOrEmpty(lstString.Trim()))
                if (M_LAN.ToUpper().Trim().Equals("V"))
                {
                    rCat = lstString.Split(source, StringSplitOptions.None)[0];
                }
                else if (lstString.Split(source, StringSplitOptions.None).Length > 1)
                {
                    rCat = lstString.Split(source, StringSplitOptions.None)[1];
                }
            return rCat;
        }
        public static string Encrypt(string clearText)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(clearText);

            using (Aes aes = Aes.Create())
            {
                // Password and salt are fixed, so the same clear text always produces the same
                // Base64 output.
                Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes("ENCRYPTION_PASSWORD_PLACEHOLDER", new byte[]
                {
                0,
                0,
                0,
                0,
                0,
                0,
                0,
                0
                });

                // Key and IV are drawn in sequence from one derivation stream: the first 32 bytes
                // form the AES-256 key and the next 16 the IV, so swapping these calls changes
                // every output.
                aes.Key = rfc2898DeriveBytes.GetBytes(32);
                aes.IV = rfc2898DeriveBytes.GetBytes(16);
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(bytes, 0, bytes.Length);
                        // Closing the CryptoStream writes the final padded block, which must
                        // happen before memoryStream is read.
                        cryptoStream.Close();
                    }
                    // Example: UTF-16 turns "ab" into 4 bytes, the default PKCS7 padding fills one
                    // 16-byte block, and Base64 of 16 bytes is 24 characters.
                    clearText = Convert.ToBase64String(memoryStream.ToArray());
                }
            }
            return clearText;
        }
        /// <summary>
        /// Returns the MD5 of the string's Windows-1252 bytes as 32 lowercase hex characters, two
        /// per byte via "x2", so a byte of 10 becomes "0a". Characters outside that code page are
        /// replaced by the encoding's fallback before hashing.
        /// </summary>
        public static string GetHashCode(string s)
        {
            MD5CryptoServiceProvider hashMD5 = new MD5CryptoServiceProvider();

            byte[] retVal = hashMD5.ComputeHash(Encoding.GetEncoding(1252).GetBytes(s));

            StringBuilder stringBuild = new StringBuilder();

            for (int ii = 0; ii < retVal.Length; ii++)
                stringBuild.Append(retVal[ii].ToString("x2"));

            return stringBuild.ToString();
        }
    }

}
