/*
 * Drives a WPF window that adds, edits, copies or views one currency record, held as a single-row
 * DataTable bound to the main grid. The constructor runs LoadData, which picks how to fetch or
 * build the row from the shared StartUp.currActionTask, and then sets field length limits. The
 * Loaded handler focuses the key or name box, may lock the key in edit mode, and sets which
 * end-word boxes are enabled. OK validates through CheckValid and then saves, either by updating
 * the row by key or by inserting it plus a companion dmtgnt row. The shared static state it reads
 * and writes is StartUp.currActionTask, StartUp.LastEditRow and StartUp.M_So.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using LordeVik;
using System.Data;
using JalroTra;
using System.Windows;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows.Threading;

namespace CaNT
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm : FormList
    {
        /// <summary>
        /// Shared edit-mode flag taken from the window resources; btnDoc_Click reads it, and
        /// EnableEditMode is the public way to set it.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Snapshot of the row as loaded, taken in Edit mode only. Saving uses it as the "before"
        /// row for the update by key, and CheckValid uses it to tell whether the key was changed.
        /// </summary>
        DataTable OldRow = null;
        /// <summary>
        /// Column metadata for the table, loaded in LoadData just before LoadForm uses it to cap
        /// text box lengths.
        /// </summary>
        DataTable TableFields = null;
        private string sBeginV, sPointV, sEndV, sEndPointV;
        private int    sDoc_vie;
        private string sBeginE, sPointE, sEndE,sEndPointE;
        private int    sDoc_eng;

        public newForm()
        {
            InitializeComponent();

            // The form then runs LoadData, so newDataTable is filled before the Loaded event reads
            // Rows[0].
            DisplayLanguage = StartupBase.M_LAN;

            SysFunc.LoadIcon(this);

            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

            // In View mode the confirm control gets button type 1, and LoadData still fetches the
            // row for display.
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                ConfirmGV.ButtonType = 1;            
            LoadData();
        }

        /// <summary>
        /// Gives each text box the same MaxLength as its bound column, so typed text cannot exceed
        /// what the table accepts.
        /// </summary>
        void LoadForm()
        {
            txtma_nt.MaxLength = ListFunc.GetLengthColumn(TableFields, "ma_nt");
            txtten_nt.MaxLength = ListFunc.GetLengthColumn(TableFields, "ten_nt");
            txtten_nt2.MaxLength = ListFunc.GetLengthColumn(TableFields, "ten_nt2");

            txtbegin1.MaxLength = ListFunc.GetLengthColumn(TableFields, "begin1");
            txtpoint1.MaxLength = ListFunc.GetLengthColumn(TableFields, "point1");
            txtendpoint1.MaxLength = ListFunc.GetLengthColumn(TableFields, "endpoint1");
            txtend1.MaxLength = ListFunc.GetLengthColumn(TableFields, "end1");

            txtbegin2.MaxLength = ListFunc.GetLengthColumn(TableFields, "begin2");
            txtpoint2.MaxLength = ListFunc.GetLengthColumn(TableFields, "point2");
            txtendpoint2.MaxLength = ListFunc.GetLengthColumn(TableFields, "endpoint2");
            txtend2.MaxLength = ListFunc.GetLengthColumn(TableFields, "end2");
            txtonly1.MaxLength = ListFunc.GetLengthColumn(TableFields, "only1");
            txtonly2.MaxLength = ListFunc.GetLengthColumn(TableFields, "only2");
            

            this.Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        /// <summary>
        /// Runs after the constructor, so it expects LoadData to have left at least one row in
        /// newDataTable.
        /// </summary>
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            sBeginV    = newDataTable.Rows[0]["begin1"] == null    ? ""      : newDataTable.Rows[0]["begin1"].ToString(); 
            sPointV    = newDataTable.Rows[0]["point1"] == null    ? "phẩy"  : newDataTable.Rows[0]["point1"].ToString(); 
            sEndV      = newDataTable.Rows[0]["end1"] == null      ? "đồng"  : newDataTable.Rows[0]["end1"].ToString();  
            sEndPointV = newDataTable.Rows[0]["endpoint1"] == null ? ""      : newDataTable.Rows[0]["endpoint1"].ToString(); 
            sDoc_vie   = Convert.ToInt16(newDataTable.Rows[0]["doc_vie"]);  
            
            sBeginE    = newDataTable.Rows[0]["begin2"] == null    ? ""      : newDataTable.Rows[0]["begin2"].ToString(); 
            sPointE    = newDataTable.Rows[0]["point2"] == null    ? "And Cent(s)" : newDataTable.Rows[0]["point2"].ToString(); 
            sEndE      = newDataTable.Rows[0]["end2"] == null      ? "Only"  : newDataTable.Rows[0]["end2"].ToString();  
            sEndPointE = newDataTable.Rows[0]["endpoint2"] == null ? ""      : newDataTable.Rows[0]["endpoint2"].ToString();  
            sDoc_eng   = Convert.ToInt16(newDataTable.Rows[0]["doc_eng"]);  

            // Restores the number last confirmed with OK, since ConfirmGridView_OnOk stores txtSo
            // back into StartUp.M_So.
            txtSo.Value = StartUp.M_So;
            
            // Finds the key and name boxes by building their names from column names, for example
            // key column ma_nt gives txtma_nt.
            TextBox txtCode = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            TextBox txtName = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);

            // In Add and Copy the key box gets focus with its text selected. In View, or when the
            // box is missing, only a debug message is written.
            if (txtCode != null && StartUp.currActionTask != SmDefine.ActionTask.View)
            {
                txtCode.SelectAll();
                txtCode.Focus();
            }
            else
            {
                Debug.Write("Find child not found");
            }


            
            if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
            {
                try
                {
                    // In Edit mode the stored procedure is asked about this table and key. If it
                    // returns zero or less, the code box is made read-only so the key can't be
                    // changed; a positive count leaves it editable.
                    SqlCommand SqlComm = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                    SqlComm.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                    SqlComm.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;

                    int count = (int)StartupBase.SysObj.ExcuteScalar(SqlComm);
                    if (count <= 0)
                    {
                        if (txtCode != null) txtCode.IsReadOnly = true;
                    }
                    // In Edit mode focus moves to the name box and overrides the key-box focus set
                    // above.
                    if (txtName != null)
                    {
                        txtName.SelectAll();
                        txtName.Focus();
                    }

                }
                catch (Exception exc)
                {
                    SmErrorLib.ErrorLog.CatchMessage(exc);
                }
            }

            // Calls the LostFocus handlers directly so the endpoint boxes start enabled or
            // disabled to match the loaded doc_vie and doc_eng values.
            if (StartUp.currActionTask != SmDefine.ActionTask.View)
            {
                txtdoc_vie_LostFocus(txtdoc_vie, null);
                txtdoc_eng_LostFocus(txtdoc_eng, null);
            }
        }


        /// <summary>
        /// Fills newDataTable according to the current action, binds it to the grid, and then loads
        /// the column lengths. An exception in any branch is logged, and binding still happens.
        /// </summary>
        void LoadData()
        {
            switch (StartUp.currActionTask)
            {
                case SmDefine.ActionTask.Add:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow newRow; newRow = newDataTable.NewRow();

                        // A new record starts with both doc flags at 1, so both endpoint boxes are
                        // enabled on load.
                        newRow["doc_vie"]  = 1;
                        newRow["doc_eng"]  = 1;
                        
                        // When the option M_AUTO_LIST_NUM equals "1", the key is pre-filled with a
                        // generated code. Otherwise the user types it.
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {                            
                            newRow[StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }

                        newDataTable.Rows.Add(newRow);
                    }
                    catch (Exception exc)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(exc);
                    }
                    break;
                case SmDefine.ActionTask.Edit:
                    try
                    {
                        StartUp.LastEditRow = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // The Copy is taken before any edits so it keeps the stored key and
                        // values. An empty result leaves OldRow null.
                        if (newDataTable.Rows.Count > 0) OldRow = newDataTable.Copy();
                    }
                    catch (Exception exc)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(exc);
                    }
                    break;
                case SmDefine.ActionTask.View:                    
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                    }
                    catch (Exception exc)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(exc);
                    }
                    break;
                case SmDefine.ActionTask.Copy:
                    try
                    {
                        // Copy reuses the existing row's values but, as with Add, replaces the key
                        // with a generated code when M_AUTO_LIST_NUM is "1". It is then saved as a
                        // new insert.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }
                    }
                    catch (Exception exc)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(exc);
                    }
                    break;
            }
            gridMain.DataContext = newDataTable;

            TableFields = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
            LoadForm();
        }

        /// <summary>
        /// Masked text boxes always let Enter move to the next control. Every other sender follows
        /// the base rule.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is MaskedTextBox) return true;
            else return base.IsEnterToPassObject(sender);
        }
        

        /// <summary>
        /// Stamps audit columns on the bound row and writes it. Edit updates by key using the
        /// OldRow snapshot; Add and Copy insert the row and also insert a matching dmtgnt row.
        /// </summary>
        private void saveForeignCurrency()
        {
            StartUp.LastEditRow = null;
            // View never writes. LastEditRow has already been cleared, so the caller sees no
            // edited row.
            if (StartUp.currActionTask == SmDefine.ActionTask.View) return;
            newDataTable.AcceptChanges();

            // The user id and name come from the first row of the logged-in user table.
            // Int32.Parse throws if user_id is not numeric.
            Int32 userID = Int32.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            String userName = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

            // Fills the search column only when the table has one.
            if (newDataTable.Columns.Contains("search")) //insert the searches field
                SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);

            if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"]      = DateTime.Now;
                newDataTable.Rows[0]["time"]      = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"]   = userID;
                newDataTable.Rows[0]["user_name"] = userName;

                // Without a snapshot from LoadData no update is sent, yet LastEditRow is still set
                // below.
                if (OldRow != null)
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                    
                StartUp.LastEditRow = newDataTable.Select()[0];
            }

            else
            {
                // A new record gets both the modified stamps and the created stamps (the columns
                // ending in 0), all set to the same moment and user.
                newDataTable.Rows[0]["date"]       = DateTime.Now;
                newDataTable.Rows[0]["time"]       = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"]    = userID;
                newDataTable.Rows[0]["user_name"]  = userName;
                newDataTable.Rows[0]["date0"]      = DateTime.Now;
                newDataTable.Rows[0]["time0"]      = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"]   = userID;
                newDataTable.Rows[0]["user_name0"] = userName;
                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
                StartUp.LastEditRow = newDataTable.Select()[0];
                // The condition 1=0 returns no rows, only the dmtgnt column layout, so a correctly
                // shaped empty row can be built.
                SqlCommand sql = new SqlCommand("select * from dmtgnt where 1=0");
                DataTable tmpDt = StartupBase.SysObj.ExcuteReader(sql).Tables[0];

                DataRow tmpRow = tmpDt.NewRow();

                tmpRow["date"] = DateTime.Now.Date;
                tmpRow["time"] = DateTime.Now.ToString("HH:mm:ss");
                tmpRow["user_id"] = userID;
                tmpRow["user_name"] = userName;
                tmpRow["date0"] = DateTime.Now.Date;
                tmpRow["time0"] = DateTime.Now.ToString("HH:mm:ss");
                tmpRow["user_id0"] = userID;
                tmpRow["user_name0"] = userName;
                // The companion row carries the new record's code, today's date as ngay_ct and
                // ty_gia 1. Its date columns hold the date only, without the time part used on the
                // main row.
                tmpRow["ma_nt"] = newDataTable.Rows[0]["ma_nt"];
                tmpRow["ngay_ct"] = DateTime.Now.Date;
                tmpRow["ty_gia"] = 1;
                tmpDt.Rows.Add(tmpRow);
                ListFunc.inserRowInDataBase("dmtgnt", tmpDt.Rows[0], StartupBase.SysObj);
            }
        }

        // COMMENT : CLICK "DOC SO"
        private void btnDoc_Click(object sender, RoutedEventArgs e)
        {
            // Reading the number aloud is ignored unless the shared flag says the form is in edit
            // mode.
            if(!FormInEditMode.IsEditMode)
                return;
            ReadNumber();
        }

        /// <summary>
        /// Runs checks in order. The first failure switches to the first tab, shows a message with
        /// its numbered code, focuses the offending box and sets res to false, and every later
        /// check is skipped.
        /// </summary>
        private bool CheckValid()
        {
            bool res = true;

            // check blank
            if (txtma_nt.Text.Trim() == string.Empty && res)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1035, StartupBase.SysObj, "Chưa vào mã [" + StartUp.TableName + "]!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nt.Focus();
                res = false;
            }

            if (txtma_nt.Text.Trim() != "" && res)
            {
                string listWord = "";
                // An empty result means the code has none of the disallowed characters. Otherwise
                // the returned characters are shown in the message.
                listWord = LorlaNor.SysFunc.CheckInValidCode(StartupBase.SysObj,txtma_nt.Text.Trim());
                if (listWord != "" && res)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(1040, StartupBase.SysObj, "Mã không được chứa các ký tự [" + listWord + "] !",
                        "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_nt.SelectAll();
                    txtma_nt.Focus();
                    res = false;
                }
                if (res)
                {
                    //Check for duplicate code
                    try
                    {
                        bool checkValue = true;

                        // In Edit the duplicate query runs only when the trimmed key differs from
                        // the snapshot. For example, keeping USD skips it, while changing USD to
                        // EUR counts existing EUR rows.
                        if ((StartUp.currActionTask == SmDefine.ActionTask.Edit) && res)
                        {
                            checkValue = false;
                            if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()) checkValue = true;
                        }
                        
                        if (res && checkValue)
                        {

                            SqlCommand SqlCom = new SqlCommand("SELECT COUNT(*) FROM dmnt WHERE ma_nt LIKE @ma_nt");

                            SqlCom.Parameters.Add("@ma_nt", SqlDbType.Char).Value = txtma_nt.Text.Trim();
                            int totalExist = (int)StartupBase.SysObj.ExcuteScalar(SqlCom);
                            if (totalExist > 0)
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(1050, StartupBase.SysObj, "Mã đã có!",
                                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtma_nt.SelectAll();
                                txtma_nt.Focus();
                                res = false;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(exc);
                    }
                }
            }

            // The name is checked last, so it is reported only once the code has passed all its
            // checks.
            if(txtten_nt.Text.Trim() == string.Empty && res)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1055, StartupBase.SysObj, "Chưa vào tên [" + StartUp.TableName + "]!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_nt.Focus();
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Setting this flag also controls whether btnDoc_Click does anything.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void txtSo_TextChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<string> e)
        {
            ReadNumber();
        }
        
        /// <summary>
        /// Fills the Vietnamese ("V") and English ("E") preview texts from the bound rows, the code
        /// and the number in txtSo. It is queued at Background priority, so it runs after
        /// higher-priority dispatcher work such as pending binding updates, and it does nothing
        /// while the code is blank.
        /// </summary>
        private void ReadNumber()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                if (!string.IsNullOrEmpty(txtma_nt.Text.Trim()))
                {
                	txtTV.Text = LorlaNor.DocSo.Read("V", (gridMain.DataContext as DataTable).Rows, txtma_nt.Text, Convert.ToDouble(txtSo.nValue), true);
                	txtEng.Text = LorlaNor.DocSo.Read("E", (gridMain.DataContext as DataTable).Rows, txtma_nt.Text, Convert.ToDouble(txtSo.nValue), true);
                }
            }));
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                this.Close();
                return;
            }

            // Blank doc boxes become 0 before validation, which matches the rule the LostFocus
            // handlers apply.
            if (txtdoc_vie.Text.Trim() == "") txtdoc_vie.Value = 0;
            if (txtdoc_eng.Text.Trim() == "") txtdoc_eng.Value = 0;

            if (CheckValid())
            {
                saveForeignCurrency();
                // Saved so the next window opened on this form starts with the same number, as
                // read in newForm_Loaded.
                StartUp.M_So = (double)txtSo.nValue;
                // The task is reset only after a valid save. If validation fails, the window stays
                // open with the task unchanged.
                StartUp.currActionTask = SmDefine.ActionTask.None;
                this.Close();
            }
        }

        /// <summary>
        /// A doc_vie value of 0 clears endpoint1 and takes it out of use and out of the tab order;
        /// any other value, for example 1, enables it again. Blank text counts as 0.
        /// </summary>
        void txtdoc_vie_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtdoc_vie.Text.Trim() == "") txtdoc_vie.Value = 0;
            if (Convert.ToInt16(txtdoc_vie.Value) == 0)
            {
                txtendpoint1.Text = "";
                txtendpoint1.IsEnabled = false;
                txtendpoint1.IsTabStop = false;
            }
            else
            {
                txtendpoint1.IsEnabled = true;
                txtendpoint1.IsTabStop = true;
            }
        }

        /// <summary>
        /// Same rule for the English side: a doc_eng value of 0 clears and disables endpoint2, and
        /// a nonzero value enables it.
        /// </summary>
        void txtdoc_eng_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtdoc_eng.Text.Trim() == "") txtdoc_eng.Value = 0;
            if (Convert.ToInt16(txtdoc_eng.Value) == 0)
            {
                txtendpoint2.Text = "";
                txtendpoint2.IsEnabled = false;
                txtendpoint2.IsTabStop = false;
            }
            else
            {
                txtendpoint2.IsEnabled = true;
                txtendpoint2.IsTabStop = true;
            }
        }

        private void txtma_nt_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_nt.Text = txtma_nt.Text.Trim();
        }

        /// <summary>
        /// Runs however the window closes, so the shared task never stays set after this form is
        /// gone.
        /// </summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = SmDefine.ActionTask.None;
        }

        private void txtdoc_vie_GotFocus(object sender, RoutedEventArgs e)
        {
            txtdoc_vie.SelectAll();
        }

        private void txtdoc_eng_GotFocus(object sender, RoutedEventArgs e)
        {
            txtdoc_eng.SelectAll();
        }

        /// <summary>
        /// Cancel clears LastEditRow so the caller sees no edited row.
        /// </summary>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditRow = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only Escape pressed alone closes the window, with the same effect as Cancel; Escape
            // with Ctrl, Alt or Shift is ignored.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditRow = null;
                this.Close();
            }
        }

        private void txtSo_GotFocus(object sender, RoutedEventArgs e)
        {
            txtSo.SelectAll();
        }        
    }
}
