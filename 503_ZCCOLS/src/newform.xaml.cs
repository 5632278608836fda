/*
 * Shows a WPF dialog that edits a single row of a per-year table: a code in txtma_vv, twelve
 * amounts tl_ls01 to tl_ls12 and tl_gl. The static StartUp fields drive everything: currActionTask
 * picks how newForm_Loaded fills newDataTable, and LoadForm runs first to set masks and the title.
 * OK runs CheckValid and then save, which writes the row and puts it in StartUp.LastEditTable for
 * the caller. Cancel, Escape and failed saves leave LastEditTable null, and every close resets
 * currActionTask to None.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Controls;

namespace ZCCOLS
{
    public partial class newForm : FormList
    {
        /// <summary>
        /// Resource object found in the constructor, and EnableEditMode sets its IsEditMode flag.
        /// </summary>
        EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Holds the single row bound to gridMain, and save always writes Rows[0].
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Copy of the loaded row, taken only in Edit when a row came back. It supplies the
        /// original key for the update and for IsSameKeyValue, and stays null in Add, Copy and
        /// View.
        /// </summary>
        DataTable OldRow = null;

        public newForm()
        {
            InitializeComponent();

            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;

            SysFunc.LoadIcon(this);

            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                ConfirmGV.ButtonType = 0; // was ConfirmGridView.ButtonTypes.OK
            }
        }


        void LoadForm()
        {
            DataTable dtable = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj,StartUp.sqlTableName);

            // All thirteen amount fields share one mask sized from tl_ls01's column length with
            // two decimals. A length of 18 gives "{double:18.2}".
            txttl_gl.Mask = "{double:" + LordeVik.ListFunc.GetLengthColumn(dtable,"tl_ls01") + ".2}";
            txttl_ls04.Mask = txttl_ls03.Mask = txttl_ls02.Mask = txttl_ls01.Mask = txttl_gl.Mask;
            txttl_ls08.Mask = txttl_ls07.Mask = txttl_ls06.Mask = txttl_ls05.Mask = txttl_gl.Mask;
            txttl_ls12.Mask = txttl_ls11.Mask = txttl_ls10.Mask = txttl_ls09.Mask = txttl_gl.Mask;

            // Groups thousands and keeps two decimals, so 1234.5 shows as 1,234.50.
            txttl_ls04.Format = txttl_ls03.Format = txttl_ls02.Format = txttl_ls01.Format = "#,0.00";
            txttl_ls08.Format = txttl_ls07.Format = txttl_ls06.Format = txttl_ls05.Format = txttl_ls01.Format;
            txttl_ls12.Format = txttl_ls11.Format = txttl_ls10.Format = txttl_ls09.Format = txttl_ls01.Format;
            txttl_gl.Format = txttl_ls01.Format;

            Title = SysFunc.Cat_Dau( StartUp.titleWindow );
        }

        void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            
            try
            {
                switch (StartUp.currActionTask)
                {
                    // The new row gets the current year and zero in every amount, so the bound
                    // fields start at 0 rather than empty.
                    case SmDefine.ActionTask.Add:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow rowSave = newDataTable.NewRow();
                        rowSave["nam"] = StartUp.year;
                        rowSave["tl_ls01"] = rowSave["tl_ls02"] = rowSave["tl_ls03"] = rowSave["tl_ls04"] = 0;
                        rowSave["tl_ls05"] = rowSave["tl_ls06"] = rowSave["tl_ls07"] = rowSave["tl_ls08"] = 0;
                        rowSave["tl_ls09"] = rowSave["tl_ls10"] = rowSave["tl_ls11"] = rowSave["tl_ls12"] = 0;
                        rowSave["tl_gl"] = 0;
                        newDataTable.Rows.Add(rowSave);
                        break;
                    case SmDefine.ActionTask.Edit:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // Without a loaded row OldRow stays null, and save then writes nothing for
                        // this edit.
                        if (newDataTable.Rows.Count > 0)
                        {
                            OldRow = newDataTable.Copy();
                        }
                        var command = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @value");
                        command.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        command.Parameters.Add("@value", SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        // The scalar is cast straight to int. If the cast throws, the catch logs
                        // it and the rest of this method is skipped, including the DataContext
                        // binding.
                        var result = (int)StartupBase.SysObj.ExcuteScalar(command);

                        // When the procedure returns zero or less, the code field is locked and
                        // focus moves to the first amount.
                        if (result <= 0)
                        {
                            txtma_vv.IsReadOnly = true;
                            txttl_ls01.SelectAll();
                            txttl_ls01.Focus();
                        }
                        break;
                    case SmDefine.ActionTask.View:
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        ConfirmGV.ButtonType = 0; // was ConfirmGridView.ButtonTypes.OK
                        break;
                    // The existing row is loaded unchanged. Because save updates only in Edit,
                    // this row is inserted as a new one.
                    case SmDefine.ActionTask.Copy:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        break;
                }
                // Binding happens after the switch so every mode binds whatever table it loaded.
                gridMain.DataContext = newDataTable;

                if (txtma_vv.IsReadOnly == false)
                {
                    txtma_vv.IsFocus = true;
                }

                // search hkd
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    // This runs from the dispatcher queue after loading finishes. It initialises
                    // the lookup and then calls the LostFocus handler directly to fill the name
                    // label for the loaded code.
                    txtma_vv.SearchInit();
                    txtma_vv_LostFocus(null, null);
                }));
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        void save()
        {
            // LastEditTable is cleared first, so View and any failed save leave it null. It is
            // set again only after the write completes.
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return;
            //bo sung search
            newDataTable.AcceptChanges();
            int userID = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string userName = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

            // The search column is filled only when the table has one, and it is passed by ref so
            // the table may be replaced.
            if (newDataTable.Columns.Contains("search"))
                SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);
            // In Edit with a null OldRow nothing is written, yet LastEditTable is still set below.
            if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
            {
                if (OldRow != null)
                {
                    LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                }
            }
            else
                LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
            // The caller reads LastEditTable to learn which row was saved.
            StartUp.LastEditTable = newDataTable;
        }

        bool CheckValid()
        {
            // An empty or whitespace-only code is rejected, the first tab is selected and the code
            // field gets focus.
            if (txtma_vv.Text.Trim() == string.Empty)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1745, StartupBase.SysObj, "Chưa vào mã dự án!", "Xac nhan nhap lieu",
                                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_vv.Focus();
                return false;
            }
            else
            {
                try
                {
                    var check = true;
                    // In Edit with an unchanged key the duplicate check is skipped, so the row
                    // does not count itself as a duplicate.
                    if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
                    {
                        if (StartUp.IsSameKeyValue(OldRow.Rows[0], newDataTable.Rows[0]))
                            check = false;
                    }

                    if (check)
                    {
                        /*
                         * Kiem tra phan tu da ton tai trong CSDL chua
                        */
                        var command = new SqlCommand("select count(*) from " + StartUp.sqlTableName + " where nam = " + StartUp.year + " and ma_vv = @ma_vv");
                        // Counts rows for the current year with the same code. The code is bound
                        // as a parameter while the year is concatenated into the SQL text.
                        command.Parameters.Add("@ma_vv", SqlDbType.NVarChar).Value = txtma_vv.Text;
                        var result = (int)StartupBase.SysObj.ExcuteScalar(command);

                        // Any match, even one, rejects the input.
                        if (result > 0)
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(1755, StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!", "Xac nhan nhap lieu",
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtma_vv.Focus();
                            return false;
                        }
                    }
                }
                catch (Exception Ex)
                {
                    // Any exception during the check is logged and validation then passes.
                    SmErrorLib.ErrorLog.CatchMessage(Ex);
                }

                return true;
            }
        }

        public void EnableEditMode(bool isEditMode)
        {
            // Sets the flag on the shared resource that the XAML binds to.
            FormInEditMode.IsEditMode = isEditMode;
        }

        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // View mode saves nothing here; OK only closes the dialog.
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                Close();
                return;
            }

            // Invalid input leaves the dialog open with the field focused.
            if (CheckValid())
            {
                save();

                // The task is reset before Close, and FormList_Closed resets it again.
                StartUp.currActionTask = SmDefine.ActionTask.None;
                Close();
            }
        }

        void FormList_Closed(object sender, EventArgs e)
        {
            // Every way of closing passes through here, so no stale task survives the dialog.
            StartUp.currActionTask = SmDefine.ActionTask.None;
        }

        void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // Clearing the result tells the caller that nothing was saved.
            StartUp.LastEditTable = null;
            Close();
        }

        void FormList_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only a bare Escape closes the dialog, so Ctrl+Escape and other combinations are
            // ignored.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    StartUp.LastEditTable = null;
                    Close();
                }
            }
        }
        private void txtma_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            // The label is empty when the lookup found no row. Language "V" shows ten_vv and any
            // other value shows ten_vv2.
            tblten_vv.Text = txtma_vv.RowResult == null ? "" : (StartupBase.M_LAN.Equals("V") ? txtma_vv.RowResult["ten_vv"].ToString() : txtma_vv.RowResult["ten_vv2"].ToString());
        }
    }
}
