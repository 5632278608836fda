/*
 * A WPF dialog that adds, edits, copies or shows for deletion one row of the table named by
 * StartUp.sqlTableName, choosing its behaviour from StartUp.currActionTask. On load it sizes the
 * input masks from the table's column lengths, fetches the row through StartUp.GetRow and binds
 * gridMain to newDataTable. OK runs CheckValid, then save, which stamps the audit columns, updates
 * by key or inserts, and publishes the table in StartUp.LastEditTable. save then stores any
 * browsed file in dmfile. Cancel and Escape clear LastEditTable, and every close resets
 * currActionTask, so the calling list can tell whether anything was saved.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using SmErrorLib;
using LordeVik;
using SmDefine;
using LorlaNor;

namespace ZCSmvbkt
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm : JalroTra.FormList
    {
        /// <summary>
        /// Resource "IsInEditMode" looked up in the constructor; EnableEditMode flips its
        /// IsEditMode flag.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Holds the row being worked on; everything below reads and writes only Rows[0].
        /// </summary>
        private DataTable newDataTable = new DataTable();
        /// <summary>
        /// Detached snapshot of the row as loaded, set only in Edit mode. save passes it to the
        /// update by key, and CheckValid uses it to skip the duplicate stt check when stt is
        /// unchanged; in Add and Copy it stays null.
        /// </summary>
        private DataRow OldRow = null;
        /// <summary>
        /// Full path picked in btnBrowse_Click; empty means there is no file to store, and SaveFile
        /// returns at once.
        /// </summary>
        private string file_path = "";

        public newForm()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            this.DisplayLanguage = StartupBase.M_LAN;

            SysFunc.LoadIcon(this);
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");

            // In Delete mode the confirm bar shows only Ok, and the OnOk handler just closes
            // without saving.
            if (StartUp.currActionTask == ActionTask.Delete) ConfirmGV.ButtonType = ConfirmButtonType.Ok;
        }

        private void LoadForm()
        {
            DataTable tbl = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);

            // Builds the stt mask from the column length, e.g. length 3 gives "{number:1-999}".
            txtstt.Mask = "{number:1-" + new string('9', ListFunc.GetLengthColumn(tbl, "stt")) + "}";
            txtten_vb.MaxLength = ListFunc.GetLengthColumn(tbl, "ten_vb");
            txtnoi_dung.MaxLength = ListFunc.GetLengthColumn(tbl, "noi_dung");
            // Takes two off the gia_tri column length, e.g. length 15 gives "{double:13.0}".
            txtgia_tri.Mask = "{double:" + (ListFunc.GetLengthColumn(tbl, "gia_tri") - 2) + ".0}";
            txtso_vb.MaxLength = ListFunc.GetLengthColumn(tbl, "so_vb");
            this.Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs first so masks and lengths are set before the row is bound.
            LoadForm();

            txtstt.Value = 1;
            this.txtstt.Focus();
            OldRow = null;

            try
            {
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Add:
                        // Add: GetRow supplies the table shape, and a fresh row gets stt =
                        // max(stt)+1 (an empty table yields DBNull, so 1; a max of 7 gives 8),
                        // gia_tri 0 and status 1.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow newRow = newDataTable.NewRow();
                        SqlCommand cmd = new SqlCommand("select max(stt) from " + StartUp.sqlTableName);
                        var nextStt = StartupBase.SysObj.ExcuteScalar(cmd);

                        newRow["stt"] = (nextStt == DBNull.Value ? 1 : Convert.ToInt32(nextStt) + 1);
                        newRow["gia_tri"] = 0;
                        newRow["status"] = 1;
                        newDataTable.Rows.Add(newRow);
                        break;

                    case ActionTask.Edit:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // Trims the key value in the bound row; this reads Rows[0] before the
                        // count check below.
                        newDataTable.Rows[0][StartUp.SqlTableKey] = newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                        if (newDataTable.Rows.Count > 0)
                        {
                            // Copy() detaches the snapshot, so edits made through the bound row do
                            // not reach OldRow.
                            OldRow = newDataTable.Copy().Rows[0];
                        }

                        // Calls CheckDeleteListId with the table name and current key; a result of
                        // zero or less locks stt and moves focus to txtma_vv.
                        SqlCommand cmd1 = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                        cmd1.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        cmd1.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        int kt = (int)StartupBase.SysObj.ExcuteScalar(cmd1);

                        if (kt <= 0)
                        {
                            this.txtstt.IsReadOnly = true;
                            this.txtma_vv.IsFocus = true;
                        }
                        break;
                    case ActionTask.Delete:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        ConfirmGV.ButtonType = ConfirmButtonType.Ok;
                        break;
                    // Copy: keeps the loaded values but assigns the next stt as in Add; OldRow
                    // stays null, so save inserts a new row.
                    case ActionTask.Copy:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        cmd = new SqlCommand("select max(stt) from " + StartUp.sqlTableName);
                        nextStt = StartupBase.SysObj.ExcuteScalar(cmd);
                        newDataTable.Rows[0]["stt"] = (nextStt == DBNull.Value ? 1 : Convert.ToInt32(nextStt) + 1);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and the form still binds whatever newDataTable holds.
                ErrorLog.CatchMessage(ex);
            }

            gridMain.DataContext = newDataTable;
        }

        private void save()
        {
            // Cleared first so that Delete mode, or an exception before the end, leaves the caller
            // with null.
            StartUp.LastEditTable = null;

            if (StartUp.currActionTask == ActionTask.Delete) return;
            // Commits pending edits from the bound controls into the row before audit values are
            // written.
            newDataTable.AcceptChanges();

            //Lấy thông tin của user đang đăng nhập
            int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

            if (newDataTable.Columns.Contains("search"))
                SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);
            // Edit refreshes only the last-changed audit columns; if OldRow is null there is no
            // database write, yet LastEditTable is still set.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;
                if (OldRow != null)
                {
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow, newDataTable.Rows[0], StartupBase.SysObj);
                }
            }
            else
            {
                // Add and Copy also fill the creation columns ending in 0 with the same time and
                // user.
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                newDataTable.Rows[0]["user_name0"] = user_name;

                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
            }

            StartUp.LastEditTable = newDataTable;

            // Runs after the row is written, in every mode that reaches this point.
            SaveFile();
        }

        private void SaveFile()
        {
            if (string.IsNullOrEmpty(file_path)) return;

            var hashFile = GetMD5HashFromFile(file_path);
            var fileContent = ReadBinFileToBytes(file_path);

            string sql = "SELECT Count(*) FROM dmfile WHERE path = @path AND file_name = @file_name";
            SqlCommand countCmd = new SqlCommand(sql);
            countCmd.Parameters.Add("@path", SqlDbType.NVarChar).Value = StartUp.path;
            countCmd.Parameters.Add("@file_name", SqlDbType.NVarChar).Value = this.txtten_file.Text;
            // The count on path and file_name decides between an update and an insert. The path is
            // StartUp.path, not the local file path, and the name is the one shown in txtten_file.
            Int16 k = Convert.ToInt16(StartupBase.SysObj.ExcuteScalar(countCmd));

                var cmd = new SqlCommand();
                cmd.Parameters.Add("@path", SqlDbType.NVarChar).Value = StartUp.path;
                cmd.Parameters.Add("@file_name", SqlDbType.NVarChar).Value = this.txtten_file.Text;
                cmd.Parameters.Add("@hash_code", SqlDbType.NVarChar).Value = hashFile;
                cmd.Parameters.Add("@file_contain", SqlDbType.Image).Value = fileContent;

                if (k > 0)
                {
                    cmd.CommandText = "UPDATE dmfile SET hash_code = @hash_code, file_contain = @file_contain WHERE path = @path AND file_name = @file_name";
                }
                else
                {
                    cmd.CommandText = "INSERT dmfile(path,file_name,hash_code,file_contain) VALUES(@path,@file_name,@hash_code,@file_contain)";
                }

                StartupBase.SysObj.ExcuteNonQuery(cmd);
        }
        private string GetMD5HashFromFile(string fileName)
        {
            FileStream file = new FileStream(fileName, FileMode.Open,FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            // ComputeHash reads the stream to its end before it is closed.
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, so the 16-byte MD5 gives a
                // 32-character string.
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }
        private byte[] ReadBinFileToBytes(string BinFilePathOut)
        {
            byte[] bytes = null;
            try
            {
                FileStream fs = new FileStream(BinFilePathOut, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);
                // Reads the whole file in one call, so its length must fit in an int. On an error
                // the message is shown and null is returned.
                bytes = br.ReadBytes((int)fs.Length);
                br.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return bytes;
        }

        private bool CheckValid()
        {
            // Checks run in order: stt not "0", ma_vv and ten_vb not blank, stt unique, ngay_hl
            // valid. The first failure selects the first tab, shows a numbered message, focuses
            // the field and returns false.
            string ma = this.txtstt.Text.Trim();
            if (this.txtstt.Text.Trim() == "0")
            {
                this.TabInfor.SelectedIndex = 0;//Chuyển đến Tabitem đầu tiên
                ExMessageBox.Show(500, StartupBase.SysObj, "Chưa vào số thứ tự!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtstt.Focus();
                return false;
            }
            if (this.txtma_vv.Text.Trim() == "")
            {
                this.TabInfor.SelectedIndex = 0;//Chuyển đến Tabitem đầu tiên
                ExMessageBox.Show(510, StartupBase.SysObj, "Chưa vào mã dự án!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtma_vv.IsFocus = true;
                return false;
            }
            if (this.txtten_vb.Text.Trim() == "")
            {
                this.TabInfor.SelectedIndex = 0;//Chuyển đến Tabitem đầu tiên

                ExMessageBox.Show(520, StartupBase.SysObj, "Chưa vào tên [" + StartUp.TableName + "]!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtten_vb.Focus();
                return false;
            }

            // Runs for Add and Copy, or when an edit changes stt; an edit that keeps stt skips it,
            // so the row is not counted against itself.
            if (OldRow == null || !ma.Equals(OldRow["stt"].ToString().Trim()))
            {
                string Sql = "select count(*) from " + StartUp.sqlTableName + " where stt = @stt";
                SqlCommand checkCmd = new SqlCommand(Sql);
                checkCmd.Parameters.AddWithValue("@stt", ma);
                int kt = Convert.ToInt32(StartupBase.SysObj.ExcuteScalar(checkCmd));
                if (kt > 0)
                {
                    this.TabInfor.SelectedIndex = 0;//Chuyển đến Tabitem đầu tiên
                    ExMessageBox.Show(530, StartupBase.SysObj, "Số thứ tự đã có!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.txtstt.Focus();
                    return false;
                }
            }

            if(txtngay_hl.IsValueValid == false)
            {
                ExMessageBox.Show(540, StartupBase.SysObj, "Ngày hiệu lực không hợp lệ!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtngay_hl.Focus();
                return false;
            }

            return true;
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // In Delete mode OK only closes; nothing is removed here.
            if (StartUp.currActionTask == ActionTask.Delete)
            {
                this.Close();
            }
            else if (CheckValid())
            {
                save();
                // Reset before Close; the Closed handler resets it again for every other way out.
                StartUp.currActionTask = ActionTask.None;
                this.Close();
            }
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // A null LastEditTable tells the caller nothing was saved.
            StartUp.LastEditTable = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only Escape with no modifier keys closes the form.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditTable = null;
                this.Close();
            }
        }

        private void txtma_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            // Shows ten_vv when M_LAN is "V", otherwise ten_vv2; blank when no lookup row was
            // matched.
            tblten_vv.Text = txtma_vv.RowResult == null ? "" : txtma_vv.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vv" : "ten_vv2"].ToString();
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            if (dlg.ShowDialog(this) == true)
            {
                // SafeFileName keeps only the name, which is stored as file_name; the full path is
                // kept for reading. Cancelling the dialog clears both.
                txtten_file.Text = dlg.SafeFileName;
                file_path = dlg.FileName;
            }
            else txtten_file.Text = file_path = "";
        }

        private void txtstt_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all on focus lets typing replace the default or suggested stt.
            txtstt.SelectAll();
        }

    }
}
