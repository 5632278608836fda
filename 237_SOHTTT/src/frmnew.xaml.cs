/*
 * Edits one record of the table named by StartUp.sqlTableName in a dialog whose behaviour follows
 * StartUp.currActionTask. On load, SOHTTTNew_Loaded fills newDataTable from StartUp.GetRow and
 * binds it to GrdDetail; for Edit it also keeps a copy in OldRow and the loaded ma_thck. Pressing
 * OK runs CheckValid, then saveData inserts or updates the row, then StartUp.reload runs and the
 * task is reset to None before the form closes. In View mode OK only closes the form. The form and
 * StartUp share state through static members such as currActionTask, ma_ncc, oBrowse and _val.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System.Data;
using System.Data.SqlClient;

namespace SOHTTT
{
    public partial class frmNew : JalroTra.FormList
    {
        /// <summary>
        /// Resource object looked up in the constructor; EnableEditMode sets its IsEditMode flag.
        /// </summary>
        private EditModeBindingObject FormInEditMode = null;
        public static readonly DependencyProperty currRecordProperty = DependencyProperty.Register("currRecord", typeof(DataRecord), typeof(frmNew), new UIPropertyMetadata(null));
        public DataRecord currRecord { get { return (DataRecord)GetValue(currRecordProperty); } set { SetValue(currRecordProperty, value); } }
        /// <summary>
        /// Holds the row being edited; it is replaced on load and bound to GrdDetail, and saveData
        /// reads only Rows[0].
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Before-image of the row for the update by key; it is set only when an Edit loads at
        /// least one row, otherwise it stays null.
        /// </summary>
        DataTable OldRow = null;
        /// <summary>
        /// Code as loaded for Edit, so CheckValid can skip the duplicate query when the code is
        /// unchanged.
        /// </summary>
        string strOldmatt = string.Empty;
        public frmNew()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            this.Title = StartUp.titleall;
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;

            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // The browse's active record is used when its Index is not -1; otherwise the first
            // record of frmBrw.oBrowse is used and made active, and with no records currRecord
            // stays null.
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
            {
                currRecord = StartUp.oBrowse.ActiveRecord;
            }
            else
            {
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
            txtma_tt.MaxLength = 2;
        }

        private void GrdDetail_OnOk(object sender, RoutedEventArgs e)
        {
            // View needs no validation or saving, so OK just closes.
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                this.Close();
            }
            else if (CheckValid())
            {

                // Order matters: the row is saved before the browse reloads, and the task is reset
                // to None before closing.
                saveData();
                StartUp.reload();
                StartUp.currActionTask = SmDefine.ActionTask.None;
                this.Close();

            }
        }

        private void saveData()
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View) return;
            if (newDataTable.Rows.Count == 0) return;
            // ma_ncc is always taken from StartUp, whatever the bound value holds.
            newDataTable.Rows[0]["ma_ncc"] = StartUp.ma_ncc;
            newDataTable.AcceptChanges();
            // StartUp._val gets the trimmed code, e.g. " A1 " becomes "A1".
            StartUp._val = newDataTable.Rows[0]["ma_thck"].ToString().Trim();
            // User id and name come from the first UserInfo row; int.Parse throws if user_id is
            // not numeric.
            int userId = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string userName = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            // Edit stamps only the change fields, while an insert stamps both the change fields
            // and the creation fields ending in 0 with the same time and user.
            if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;
                // With no before-image, no update is sent.
                if (OldRow != null)
                {

                    LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                }
            }
            else
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = userId;
                newDataTable.Rows[0]["user_name0"] = userName;
                LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
            }

        }

        private Boolean CheckValid()
        {
            // Checks run in order: empty ma_thck, ma_thck failing its lookup, empty ma_tt, then a
            // duplicate code; the first failure shows a message, focuses the field and returns
            // false.
            if (string.IsNullOrEmpty(txtma_thck.Text))
            {
                ExMessageBox.Show(62, StartupBase.SysObj, "Chưa vào mã điều khoản thanh toán!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_thck.IsFocus = true;
                return false;

            }
            if (!txtma_thck.CheckLostFocus())
            {
                ExMessageBox.Show(63, StartupBase.SysObj, "Mã điều khoản thanh toán không hợp lệ!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_thck.IsFocus = true;
                return false;

            }
            if (string.IsNullOrEmpty(txtma_tt.Text))
            {
                ExMessageBox.Show(10, StartupBase.SysObj, "Chưa vào mã hình thức thanh toán!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_tt.Focus();
                return false;
            }

            if (StartUp.currActionTask == SmDefine.ActionTask.Add || StartUp.currActionTask == SmDefine.ActionTask.Copy || StartUp.currActionTask == SmDefine.ActionTask.Edit)
            {

                // In Edit an unchanged code passes without a query, e.g. loaded "A1" and typed "
                // A1" compare equal after trimming.
                if (txtma_thck.Text.Trim().ToString() == strOldmatt.Trim() && StartUp.currActionTask == SmDefine.ActionTask.Edit)
                {

                    return true;
                }
                // Values go in as parameters; a null ma_ncc is sent as an empty string, and any
                // returned row counts as a duplicate for that supplier.
                string checkCode = string.Format(@"SELECT 1 from {0} where ma_ncc = @ma_ncc and ma_thck = @ma_thck", StartUp.sqlTableName); SqlCommand sqlCommandCode = new SqlCommand(checkCode);
                sqlCommandCode.Parameters.AddWithValue("@ma_ncc", (object)StartUp.ma_ncc ?? string.Empty);
                sqlCommandCode.Parameters.AddWithValue("@ma_thck", txtma_thck.Text.Trim());
                if (StartupBase.SysObj.ExcuteReader(sqlCommandCode).Tables[0].Rows.Count > 0)
                {
                    ExMessageBox.Show(25, StartupBase.SysObj, "Mã điều khoản thanh toán đã tồn tại!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_thck.IsFocus = true;
                    return false;
                }
            }
            return true;
        }

        public void EnableEditMode(Boolean isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }
        private void SOHTTTNew_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                switch (StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.Add:
                        // A blank row is added so that Rows[0] exists for binding and for
                        // saveData.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow newDR = newDataTable.NewRow();
                        newDataTable.Rows.Add(newDR);
                        break;
                    case SmDefine.ActionTask.Edit:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (newDataTable.Rows.Count > 0)
                        {
                            // Copy is taken before binding, so it keeps the values as loaded while
                            // the bound table changes.
                            OldRow = newDataTable.Copy();
                            strOldmatt = OldRow.Rows[0]["ma_thck"].ToString().Trim();
                        }
                        txtma_thck.Focus();
                        break;
                    case SmDefine.ActionTask.View:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // View shows only an OK button.
                        GrdDetail.ButtonType = ConfirmButtonType.Ok;
                        break;

                }
                if (StartUp.currActionTask == SmDefine.ActionTask.Add || StartUp.currActionTask == SmDefine.ActionTask.Copy)
                {
                    // Focus is queued at Background priority so it runs after loading finishes.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background
                    , new Action(delegate ()
                    {
                        this.txtma_thck.IsFocus = true;
                    }));
                }
                // DataContext is set only after the table for the current task has been chosen.
                GrdDetail.DataContext = newDataTable;

            }
            catch (Exception vEx)
            {
                // Any load error is shown as a message and the form stays open.
                MessageBox.Show(vEx.Message);
            }
        }

        private void txtma_thck_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Once the code lookup has a result row, its ht_tt value fills txtten_tt; without a
            // result the name is left as is.
            if (txtma_thck.RowResult != null)
            {
                txtten_tt.Text = txtma_thck.RowResult["ht_tt"].ToString().Trim();
            }
        }
    }
}
