/*
 * A WPF dialog that adds, edits, copies or views one record keyed by the ma_vv and ma_gd pair,
 * working on a single-row DataTable bound to gridMain. On load, StartUp.currActionTask decides how
 * that table is filled, and the ma_vv, ma_gd and ma_nt lookups are refreshed once loading work is
 * done. Confirming runs CheckValid and then save, which stamps audit columns, writes the row by
 * insert or keyed update and publishes the table through StartUp.LastEditTable. Cancel, Escape and
 * View mode leave LastEditTable null, and the Closed handler resets currActionTask to None.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using SmDefine;
using LordeVik;
using System.Data.Odbc;
using SmErrorLib;
using SmReport;
using JalroTra;
using Infragistics.Windows.Editors;
using System.Windows.Threading;

namespace ZCCOKLVV
{
    public partial class newForm : FormList
    {
        /// <summary>
        /// Resource object fetched in the constructor; EnableEditMode only flips its IsEditMode
        /// flag.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Working table bound to gridMain; save, CheckValid and the ma_nt handler all index
        /// Rows[0], so they rely on the load step having put a row here.
        /// </summary>
        private DataTable newDataTable = new DataTable();
        /// <summary>
        /// Snapshot of the loaded row, taken only in Edit mode when a row came back; CheckValid
        /// compares it with the edited row to see whether the key changed, and save passes it as
        /// the original row for the keyed update, skipping the update while it is null.
        /// </summary>
        private DataTable OldRow = null;

        public newForm()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
            SysFunc.LoadIcon(this);
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            if (StartUp.currActionTask == ActionTask.View)
                ConfirmGV.ButtonType = 1; // was ConfirmButtonType.Close
        }

        /// <summary>
        /// Sizes the two amount masks from the column lengths that ListFunc.GetLengthColumn
        /// reports; a reported length of 15 gives "{double:15.0}" for gia_tri, allowing whole
        /// numbers only, and "{double:15.2}" for gia_tri_nt, allowing two decimals.
        /// </summary>
        private void LoadForm()
        {
            DataTable fieldList = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
            txtgia_tri.Mask = "{double:" + ListFunc.GetLengthColumn(fieldList, "gia_tri") + ".0}";
            txtgia_tri_nt.Mask = "{double:" + ListFunc.GetLengthColumn(fieldList, "gia_tri_nt") + ".2}";
            txtgia_tri.Format = "#,0";
            txtgia_tri_nt.Format = "#,0.00";
            Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            // A preset project code locks the project field in every mode, so rows added here are
            // created under that code.
            if (!String.IsNullOrEmpty(StartUp.ma_vv)) txtma_vv.IsReadOnly = true;
            LoadForm();
            try
            {
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Add:
                        // Add builds a fresh row with ma_vv preset and both amounts set to zero,
                        // so the amount editors start from 0 rather than an empty value.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow newRow = newDataTable.NewRow();
                        newRow["ma_vv"] = StartUp.ma_vv;
                        newRow["gia_tri"] = newRow["gia_tri_nt"] = 0;
                        newDataTable.Rows.Add(newRow);
                        break;
                    case ActionTask.Edit:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (newDataTable.Rows.Count > 0)
                        {
                            // Copied before any edits reach the table, so it keeps the stored
                            // values for the later comparison and update.
                            OldRow = newDataTable.Copy();
                        }
                        // Asks dbo.CheckDeleteListId about the current key; a result of zero or
                        // less locks both key fields so that only non-key fields can change, and
                        // focus moves to the start date instead.
                        SqlCommand sql = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @value");
                        sql.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        sql.Parameters.Add("@value", SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        int result = (int)StartupBase.SysObj.ExcuteScalar(sql);
                        if (result <= 0)
                        {
                            txtma_vv.IsReadOnly = true;
                            txtma_gd.IsReadOnly = true;
                            txtStartDate.SelectAll();
                            txtStartDate.Focus();
                        }
                        break;
                    case ActionTask.View:
                        // Cleared so that a View session hands no table back to the caller.
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        ConfirmGV.ButtonType = 1; // was ConfirmButtonType.Close
                        break;
                    // Copy loads the source row unchanged; save sends it down the insert branch
                    // and CheckValid runs the duplicate check, so the pair must be changed before
                    // it can be saved.
                    case ActionTask.Copy:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        break;
                    default:
                        break;
                }
                // Bound only after the mode has chosen the table; the default case binds the empty
                // table created with the field.
                gridMain.DataContext = newDataTable;
                // Focus goes to the first key field that is still editable.
                if (!txtma_vv.IsReadOnly) txtma_vv.IsFocus = true;
                else if (!txtma_gd.IsReadOnly) txtma_gd.IsFocus = true;

                Dispatcher mydispatcher = Dispatcher;
                // Queued on the dispatcher so it runs after the loading work; each LostFocus
                // handler is then called directly to fill its name label and, for ma_nt, to apply
                // the VND rule, and the null arguments do no harm because the handlers never read
                // them.
                mydispatcher.BeginInvoke((Action)(() =>
                {
                    txtma_vv.SearchInit();
                    txtma_vv_LostFocus(null, null);
                    txtma_gd.SearchInit();
                    txtma_gd_LostFocus(null, null);
                    txtma_nt.SearchInit();
                    txtma_nt_LostFocus(null, null);

                }));
            }
            catch (Exception ex){ErrorLog.CatchMessage(ex);}// Loi Load From
        }

        private void save()
        {
            // Cleared first so that a View return or an exception leaves it null. It is set
            // again only after the row has been written.
            StartUp.LastEditTable = null;
            // View mode returns here with LastEditTable already cleared, so nothing is written.
            if (StartUp.currActionTask == ActionTask.View) return;
            newDataTable.AcceptChanges();
            // User id and name are read from the first row of UserInfo; int.Parse throws if
            // user_id is not numeric.
            int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            // The search column is filled by SetStrSearch only when the table has one.
            if (newDataTable.Columns.Contains("search"))
                LorlaNor.SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);
            // Edit stamps only the last-change columns; the insert branch, which Add and Copy both
            // take, also stamps the date0, time0 and user_id0 creation columns. Time is stored as
            // text, for example "14:05:09".
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                if (OldRow != null)
                {
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                }
            }
            else // add
            {// Chuan bi cac tham so
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
            }
            // Set only after the insert or update call has returned.
            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// The required codes are checked in the order ma_vv, ma_gd, ma_nt, and the check stops at
        /// the first empty one: it switches to the first tab, shows the message with that number,
        /// focuses the field and returns false.
        /// </summary>
        private bool CheckValid()
        {
            if (txtma_vv.Text.Trim() == string.Empty)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1740, StartupBase.SysObj,
                           "Chưa vào mã dự án!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_vv.IsFocus = true;
                return false;
            }
            if (txtma_gd.Text.Trim() == string.Empty)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1745, StartupBase.SysObj,
                           "Chưa vào mã giai đoạn!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_gd.IsFocus = true;
                return false;
            }
            if (txtma_nt.Text.Trim() == string.Empty)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1750, StartupBase.SysObj,
                           "Chưa vào mã ngoại tệ!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nt.IsFocus = true;
                return false;
            }
            try
            {
                // isNew is false only in Edit mode when the key is unchanged; the duplicate query
                // is then skipped, because editing pair A/1 without touching it would count the
                // record itself and block the save.
                bool isNew = true;
                // Them sua
                if (StartUp.currActionTask == ActionTask.Edit) // Kiem tra xem có thay doi khoa hay khong
                    if (StartUp.IsSameKeyValue(OldRow.Rows[0], newDataTable.Rows[0])) isNew = false;
                if (isNew)
                {
                    // Counts existing rows with the same ma_vv and ma_gd pair; any count above
                    // zero rejects the entry.
                    SqlCommand sql = new SqlCommand("select count(*) from " + StartUp.sqlTableName + " where ma_vv = @ma_vv and ma_gd = @ma_gd");
                    sql.Parameters.Add("@ma_vv", SqlDbType.Char).Value = txtma_vv.Text;
                    sql.Parameters.Add("@ma_gd", SqlDbType.Char).Value = txtma_gd.Text;
                    int result = (int)StartupBase.SysObj.ExcuteScalar(sql);
                    if (result > 0)
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(1755, StartupBase.SysObj,
                           "Giá trị nghiệm thu đã có!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtma_gd.IsFocus = true;
                        return false;
                    }
                }

            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }//loi check trong

            return true;
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// OK handler: View closes straight away, and other modes save and close only when
        /// validation passes.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // In View mode the form is only a view and writes nothing here.
            if (StartUp.currActionTask == ActionTask.View)
            {
                Close();
                return;
            }
            if (CheckValid()) // Nut XAC NHAN
            {
                save();
                // Reset before Close; the Closed handler sets None again whichever way the window
                // closes.
                StartUp.currActionTask = ActionTask.None;
                Close();
            }
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Cancel clears LastEditTable so the caller sees no result.
        /// </summary>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditTable = null;
            Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // A plain Escape, with no modifier held, behaves like Cancel.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditTable = null;
                Close();
            }
        }

        private void txtma_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            // Shows ten_vv when the display language is "V" and ten_vv2 otherwise, and shows empty
            // text when the lookup found no row; the two handlers below follow the same rule.
            tblten_vv.Text = txtma_vv.RowResult == null ? "" :
                            txtma_vv.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vv" : "ten_vv2"].ToString();
        }

        private void txtma_gd_LostFocus(object sender, RoutedEventArgs e)
        {
            tblten_gd.Text = txtma_gd.RowResult == null ? "" :
                            txtma_gd.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_gd" : "ten_gd2"].ToString();
        }

        private void txtma_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            tblten_nt.Text = txtma_nt.RowResult == null ? "" :
                            txtma_nt.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_nt" : "ten_nt2"].ToString();
            // VND zeroes the foreign amount in both the row and the editor and disables that
            // editor, while any other currency enables it; switching from USD to VND therefore
            // discards a typed foreign amount.
            if ("VND".Equals(txtma_nt.Text.Trim()))
            {
                newDataTable.Rows[0]["gia_tri_nt"] = txtgia_tri_nt.Value = 0;
            }
            txtgia_tri_nt.IsEnabled = "VND".Equals(txtma_nt.Text.Trim()) ? false : true;
        }

        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Enter puts a line break at the caret in the notes box and moves the caret past
            // it, leaving nothing selected.
            if (Keyboard.IsKeyDown(Key.Return) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                TextBox tb = sender as TextBox;
                tb.SelectedText = Environment.NewLine;
                tb.SelectionStart = tb.SelectionStart + Environment.NewLine.Length;
                tb.SelectionLength = 0;
            }
        }

        /// <summary>
        /// Enter with Alt held in the notes box is not passed on to the next control, so the
        /// PreviewKeyDown handler can insert the line break; every other case falls back to the
        /// base rule.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is TextBox && (sender as TextBox).Name == "txtghi_chu" && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                return false;
            }
            return base.IsEnterToPassObject(sender);
        }
    }
}
