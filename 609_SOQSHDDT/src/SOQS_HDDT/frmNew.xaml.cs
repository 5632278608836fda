/*
 * Edits one record of StartUp.sqlTableName that links a book code (ma_qs) to an e-invoice book
 * code (ma_qs_hddt) for the supplier in StartUp.ma_ncc. On load, StartUp.currActionTask decides
 * whether a blank row is added, the stored row is loaded with a copy kept for comparison, or the
 * row is only shown. OK runs CheckValid, then saveData, then StartUp.reload, then resets the task
 * to None and closes. Validation queries the database so that both codes stay unique within one
 * supplier.
 */
using Sm;
using JalroTra;
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Data;
using SmDefine;

namespace SOQS_HDDT
{
    /// <summary>
    /// Interaction logic for frmNew.xaml
    /// </summary>    
    public partial class frmNew : JalroTra.FormList
    {
        /// <summary>
        /// Taken from the "IsInEditMode" resource; EnableEditMode switches its IsEditMode flag.
        /// </summary>
        private JalroTra.EditModeBindingObject FormInEditMode;

        /// <summary>
        /// Holds the row bound to GrdDetail; saveData reads and writes only Rows[0].
        /// </summary>
        private DataTable newDataTable = new DataTable();
        /// <summary>
        /// Set only in Edit, as a copy of the loaded row, and passed as the before-image to
        /// updateRowInDatabaseByKey.
        /// </summary>
        private DataTable OldRow = null;
        /// <summary>
        /// strOldmatt and oldvalue hold the loaded ma_qs and ma_qs_hddt in Edit, so the duplicate
        /// checks can skip codes that were not changed.
        /// </summary>
        string strOldmatt = string.Empty;
        string oldvalue = string.Empty;

        public static readonly DependencyProperty currRecordProperty = DependencyProperty.Register("currRecord", typeof(Infragistics.Windows.DataPresenter.DataRecord), typeof(frmNew), new UIPropertyMetadata(null));

        public Infragistics.Windows.DataPresenter.DataRecord currRecord
        {
            get { return (Infragistics.Windows.DataPresenter.DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }

        public frmNew()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            this.Title = StartUp.titleall;

            this.BindingSysObj = StartupBase.SysObj;
            this.DisplayLanguage = StartupBase.M_LAN;
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            // Uses the browse list's active record; when there is none or its index is -1, the
            // first record of the browse grid is used and also made active.
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1) this.currRecord = StartUp.oBrowse.ActiveRecord;
            else if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
            {
                this.currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
            }
            txtma_qs_hddt.MaxLength = 8;
        }

        /// <summary>
        /// View closes without validating. Otherwise the form stays open until CheckValid passes;
        /// the reload after saving lets the list show the stored values.
        /// </summary>
        private void GrdDetail_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                this.Close();
                return;
            }
            if (CheckValid())
            {
                saveData();
                StartUp.reload();
                StartUp.currActionTask = ActionTask.None;
                this.oldvalue = string.Empty;
                this.Close();
            }
        }

        private void saveData()
        {
            if (StartUp.currActionTask == ActionTask.View) return;
            if (newDataTable.Rows.Count == 0) return;
            // Stamps the supplier chosen earlier in frmLoc onto the row, whatever the bound fields
            // hold.
            newDataTable.Rows[0]["ma_ncc"] = StartUp.ma_ncc;
            this.newDataTable.AcceptChanges();

            StartUp._val = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
            // user_id and user_name come from the first row of UserInfo; int.Parse throws if
            // user_id is not numeric text.
            int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            // Edit sets only the last-change stamps; the database update runs only when a row was
            // loaded, because OldRow stays null otherwise.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                this.newDataTable.Rows[0]["date"] = System.DateTime.Now;
                this.newDataTable.Rows[0]["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                this.newDataTable.Rows[0]["user_id"] = user_id;
                this.newDataTable.Rows[0]["user_name"] = user_name;
                if (OldRow != null) LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, this.OldRow.Rows[0], this.newDataTable.Rows[0], StartupBase.SysObj);
            }
            else
            {
                // Every task other than Edit and View inserts, so both the change stamps and the
                // creation stamps (date0, time0, user_id0, user_name0) are set to the same moment.
                this.newDataTable.Rows[0]["date"] = System.DateTime.Now;
                this.newDataTable.Rows[0]["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                this.newDataTable.Rows[0]["user_id"] = user_id;
                this.newDataTable.Rows[0]["user_name"] = user_name;
                this.newDataTable.Rows[0]["date0"] = System.DateTime.Now;
                this.newDataTable.Rows[0]["time0"] = System.DateTime.Now.ToString("HH:mm:ss");
                this.newDataTable.Rows[0]["user_id0"] = user_id;
                this.newDataTable.Rows[0]["user_name0"] = user_name;
                LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
            }
        }

        /// <summary>
        /// Checks run in a fixed order: ma_qs present, ma_qs accepted by its lookup, ma_qs_hddt
        /// present, then the database checks. The first failure shows its message, moves focus to
        /// the field and returns false.
        /// </summary>
        private bool CheckValid()
        {
            if (string.IsNullOrEmpty(txtma_qs.Text))
            {
                ExMessageBox.Show(62, StartupBase.SysObj, "Chưa vào mã quyển sổ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_qs.IsFocus = true;
                return false;
            }
            else if (!txtma_qs.CheckLostFocus())
            {
                ExMessageBox.Show(63, StartupBase.SysObj, "Mã quyển sổ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_qs.IsFocus = true;
                return false;
            }
            else if (string.IsNullOrEmpty(txtma_qs_hddt.Text))
            {
                ExMessageBox.Show(10, StartupBase.SysObj, "Chưa vào mã quyển sổ hóa đơn điện tử!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_qs_hddt.Focus();
                return false;
            }

            // In Add, any stored row with the same supplier and e-invoice book code rejects the
            // entry.
            if (StartUp.currActionTask == ActionTask.Add)
            {
                SqlCommand cmd = new SqlCommand(string.Format("SELECT 1 from {0} where ma_ncc = @ma_ncc and ma_qs_hddt = @ma_qs_hddt", StartUp.sqlTableName));
                cmd.Parameters.AddWithValue("@ma_ncc", StartUp.ma_ncc);
                cmd.Parameters.AddWithValue("@ma_qs_hddt", txtma_qs_hddt.Text.Trim());
                if (StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Rows.Count > 0)
                {
                    ExMessageBox.Show(26, StartupBase.SysObj, "Mã quyển sổ hóa đơn điện tử đã tồn tại!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_qs_hddt.Focus();
                    return false;
                }
            }

            // In Edit, the database check runs only when the code differs from the loaded one, so
            // keeping the same code does not match its own row.
            if (StartUp.currActionTask == ActionTask.Edit && oldvalue != txtma_qs_hddt.Text.Trim())
            {
                SqlCommand cmd = new SqlCommand(string.Format("SELECT 1 from {0} where ma_ncc = @ma_ncc and ma_qs_hddt = @ma_qs_hddt", StartUp.sqlTableName));
                cmd.Parameters.AddWithValue("@ma_ncc", StartUp.ma_ncc);
                cmd.Parameters.AddWithValue("@ma_qs_hddt", txtma_qs_hddt.Text.Trim());
                if (StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Rows.Count > 0)
                {
                    ExMessageBox.Show(26, StartupBase.SysObj, "Mã quyển sổ hóa đơn điện tử đã tồn tại!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_qs_hddt.Focus();
                    return false;
                }
            }
            if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy || StartUp.currActionTask == ActionTask.Edit)
            {
                // In Edit, an unchanged ma_qs ends validation here: if "Q01" was loaded and is
                // still "Q01", true is returned without a query.
                if (txtma_qs.Text.ToString().Trim() == strOldmatt.Trim() && StartUp.currActionTask == ActionTask.Edit) return true;
                SqlCommand cmd = new SqlCommand(string.Format("SELECT 1 from {0} where ma_ncc = @ma_ncc and ma_qs = @ma_qs", StartUp.sqlTableName));
                cmd.Parameters.AddWithValue("@ma_ncc", StartUp.ma_ncc);
                cmd.Parameters.AddWithValue("@ma_qs", txtma_qs.Text.Trim());
                if (StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Rows.Count > 0)
                {
                    ExMessageBox.Show(25, StartupBase.SysObj, "Mã quyển sổ đã tồn tại!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_qs.IsFocus = true;
                    return false;
                }
            }

            return true;
        }

        public void EnableEditMode(bool isEditMode)
        {
            this.FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// Any exception while loading is shown as a message, and the form stays open.
        /// </summary>
        private void SOQS_HDDTNew_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Add:
                        {
                            // A blank row is appended so the bound fields have a row to edit.
                            newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                            DataRow dr = this.newDataTable.NewRow();
                            this.newDataTable.Rows.Add(dr);
                            break;
                        }
                    case ActionTask.Edit:
                        {
                            newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                            if (newDataTable.Rows.Count > 0)
                            {
                                // The copy is taken before the table is bound, so OldRow keeps the
                                // stored values while the user edits newDataTable.
                                this.OldRow = newDataTable.Copy();
                                strOldmatt = OldRow.Rows[0]["ma_qs"].ToString().Trim();
                                oldvalue = OldRow.Rows[0]["ma_qs_hddt"].ToString().Trim();
                            }
                            txtma_qs.Focus();
                            break;
                        }
                    case ActionTask.View:
                        {
                            newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                            // View loads the row without keeping a copy and sets the grid's button
                            // type to 1.
                            GrdDetail.ButtonType = 1;
                            break;
                        }
                }
                // The focus is queued at Background priority so it is applied after the window has
                // finished loading.
                if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Delete)
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { txtma_qs.IsFocus = true; }));
                // Bound after the switch so every case uses the same table; for a task that
                // matches no case, the empty table created with the field is bound.
                GrdDetail.DataContext = newDataTable;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// When the lookup found a row, fills the serial field from so_seri and the name label from
        /// ten_qs when M_LAN is "V", otherwise from ten_qs2.
        /// </summary>
        private void txtma_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtma_qs.RowResult != null)
            {
                txtten_qs.Text = txtma_qs.RowResult["so_seri"].ToString().Trim();
                if (StartupBase.M_LAN == "V") lblten_qsct.Text = txtma_qs.RowResult["ten_qs"].ToString().Trim();
                else lblten_qsct.Text = txtma_qs.RowResult["ten_qs2"].ToString().Trim();
            }

        }

        /// <summary>
        /// Strips surrounding spaces from the shown code each time the field gains focus.
        /// </summary>
        private void txtma_qs_hddt_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_qs_hddt.Text = txtma_qs_hddt.Text.Trim();
        }
    }
}
