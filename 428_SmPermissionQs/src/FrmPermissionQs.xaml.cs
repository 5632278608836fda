/*
 * Edits which books a user may use. One form row holds the user and a comma-separated book list,
 * and a second DataSet holds every active book with a tag flag. On load, the current action
 * decides how the single-row table is built, then GetDmQs fills the book DataSet and presets tags
 * from the row's ds_qs. The book button hands that DataSet to FrmBookList and takes back its copy,
 * and leaving the user box stamps the chosen user_id on every book row. OK validates through
 * CheckValid, then SaveNewForm writes only the tagged book rows and refreshes the search data.
 */
using Infragistics.Windows.DataPresenter;
using LordeVik;
using SmDefine;
using SmErrorLib;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;

namespace SmPermissionQs
{
    public partial class FrmPermissionQs : FormList
    {
        #region Declaration
        EditModeBindingObject FormInEditMode;
        private DataTable newDatatable = null;
        private DataRow OldRow = null;
        public bool isChanged = false;
        /// <summary>
        /// Book list for the user. GetDmQs sets it, btnds_qs_Click replaces it, and the lost-focus
        /// handler and SaveNewForm read it, so it must be loaded before either of them runs.
        /// </summary>
        private DataSet ds = null;
        #endregion

        #region Form_Event

        public FrmPermissionQs()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
            SysFunc.LoadIcon(this);
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");

            // Deferred to Background priority so it runs after the window's higher-priority load
            // work. In view mode the confirm bar shows only OK.
            if (StartUp.currActionTask == ActionTask.View) { this.Dispatcher.BeginInvoke(new Action(() => { this.ConfirmGV.ButtonType = ConfirmButtonType.Ok; }), System.Windows.Threading.DispatcherPriority.Background); }
        }

        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = StartUp.titleWindow;

            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        // Clone copies dtSource's columns without its rows, giving an empty
                        // single-row form for a new entry.
                        newDatatable = StartUp.dtSource.Clone();
                        DataRow drInput = newDatatable.NewRow();
                        newDatatable.Rows.Add(drInput);
                    }
                    catch (Exception ex) { ErrorLog.CatchMessage(ex); }
                    break;
                case ActionTask.Edit:
                    try
                    {
                        newDatatable = StartUp.dtSource.Clone();
                        DataRow drEdit = newDatatable.NewRow();
                        drEdit.ItemArray = StartUp.GetRow().ItemArray;
                        newDatatable.Rows.Add(drEdit);
                        // OldRow refers to the same row object placed in newDatatable, not a
                        // separate snapshot.
                        OldRow = drEdit;
                    }
                    catch (Exception ex) { ErrorLog.CatchMessage(ex); }
                    break;
                // View and copy both show a copy of the selected row. Neither keeps OldRow, so
                // both go through the duplicate check.
                case ActionTask.View:
                case ActionTask.Copy:
                    try
                    {
                        newDatatable = StartUp.dtSource.Clone();
                        DataRow Row = newDatatable.NewRow();
                        Row.ItemArray = StartUp.GetRow().ItemArray;
                        newDatatable.Rows.Add(Row);
                    }
                    catch (Exception ex) { ErrorLog.CatchMessage(ex); }
                    break;
            }

            gridMain.DataContext = newDatatable;

            if (StartUp.currActionTask == ActionTask.Edit)
            {
                txtuser_name.IsEnabled = false;
                btnds_qs.Focus();
            }
            else if (StartUp.currActionTask == ActionTask.View)
            {
                btnds_qs.IsEnabled = false;
            }
            else
                txtuser_name.IsFocus = true;
            // Loads the book list for the row's current ds_qs and user_id; in Add mode these come
            // from the new blank row.
            GetDmQs(newDatatable.Rows[0]["ds_qs"].ToString().Trim(), newDatatable.Rows[0]["user_id"]);
           
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            // Resets the shared action so a later open does not reuse it, whether the form closed
            // by OK, Cancel or Escape.
            StartUp.currActionTask = ActionTask.None;
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }
        #endregion

        #region Custom Event

        #region Toolbar Event

        private void ConfirmGV_OnOk(object sender, RoutedEventArgs e)
        {
            // View mode only shows the assignment. OK closes without validating or saving.
            if (StartUp.currActionTask == ActionTask.View) { this.Close(); return; }
            if (CheckValid())
            {
                // The save runs before isChanged is set, so an exception thrown while saving
                // leaves isChanged false.
                SaveNewForm();
                StartUp.currActionTask = ActionTask.None;
                isChanged = true;
                this.Close();
            }
        }

        private void SaveNewForm()
        {
            if (StartUp.currActionTask == ActionTask.View) { return; }
            // Commits the form row's pending edits locally; the database write below uses the book
            // DataSet, not this table.
            newDatatable.AcceptChanges();
            // The filter keeps only checked books, so five books with two tagged give a two-row
            // dtU. The filter stays set on the view afterwards.
            ds.Tables[0].DefaultView.RowFilter = "tag = 1";
            DataTable dtU = ds.Tables[0].DefaultView.ToTable().Copy();
            // Passes the table name, a column pairing string and a condition built from the user,
            // such as "user_id=12" for user 12.
            StartupBase.SysObj.UpdateTable2SQL(StartUp.sqlTableName, dtU, "user_id = user_id; ma_qs = ma_qs", "user_id=" + newDatatable.Rows[0]["user_id"]);
            UpdateSearchUserInfo(newDatatable.Rows[0]["user_id"].ToString());
        }

        private bool CheckValid()
        {
            // When the row's user_id belongs to an admin in userinfo, every check below is skipped
            // and the form saves.
            if (!CheckAdmin(newDatatable.Rows[0]["user_id"]))
            {
                // Rejects a user name the lookup box cannot resolve, shows message 665 and returns
                // focus to the box.
                if (!txtuser_name.CheckLostFocus())
                {
                    ExMessageBox.Show(665, StartupBase.SysObj, "NSD không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtuser_name.IsFocus = true;
                    return false;
                }
                else if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy || (StartUp.currActionTask == ActionTask.Edit && OldRow["user_name"].ToString().Trim() != txtuser_name.Text.Trim()))
                {
                    // The duplicate check runs on Add and Copy, and on Edit only when the user
                    // name differs from OldRow; an existing dmuserqs entry blocks saving with
                    // message 675.
                    if (CheckUserInfo(newDatatable.Rows[0]["user_id"]))
                    {
                        ExMessageBox.Show(675, StartupBase.SysObj, "NSD này đã được phân quyền sử dụng quyển c.từ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtuser_name.IsFocus = true;
                        return false;
                    }

                }
            }           
            return true;
        }
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region Control Event

        private void btnds_qs_Click(object sender, RoutedEventArgs e)
        {
            // Opens the picker on the current book DataSet. Only an OK result copies its edited
            // tags back and fills txtds_qs with the joined codes, such as "A01,B02".
            FrmBookList fmlist = new FrmBookList(ds);
            if (fmlist.ShowDialog() == true)
            {
                ds = fmlist.dsBooks.Copy();
                txtds_qs.Text = fmlist.strBooks;
            }
        }

        #endregion

        #region Keyboard Event

        private void txtuser_name_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // No resolved row means an empty or unknown name, so the comment and user_id are
            // cleared.
            if (txtuser_name.RowResult == null)
            {
                txtcomment.Text = "";
                newDatatable.Rows[0]["user_id"] = DBNull.Value;
            }
            else
            {
                txtcomment.Text = txtuser_name.RowResult["comment"].ToString();
                newDatatable.Rows[0]["user_id"] = txtuser_name.RowResult["user_id"];
                // Every book row gets the same user_id, so the rows later saved from ds belong to
                // this user.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    dr["user_id"] = newDatatable.Rows[0]["user_id"];
                }
            }
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers == ModifierKeys.None) && (e.Key == Key.Escape))
            {
                e.Handled = true;
                this.Close();
            }
        }

        private bool CheckUserInfo(object user_id)
        {
            SqlCommand cmd = new SqlCommand("SELECT user_id FROM dmuserqs WHERE user_id = @user_id");
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = user_id;
            DataSet result =StartupBase.SysObj.ExcuteReader(cmd);
            // A null result or one with no tables counts as not found, as does an empty first
            // table.
            if ((result == null) || (result.Tables.Count == 0)) return false;
            else if (result.Tables[0].Rows.Count > 0) return true;
            else return false;
        }

        private bool CheckAdmin(object user_id)
        {
            SqlCommand cmd = new SqlCommand("SELECT user_id FROM userinfo WHERE user_id = @user_id AND is_admin = 1");
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = user_id;
            DataSet result =StartupBase.SysObj.ExcuteReader(cmd);
            if ((result == null) || (result.Tables.Count == 0)) return false;
            else if (result.Tables[0].Rows.Count > 0) return true;
            else return false;            
        }

        private void GetDmQs(string strds_qs, Object user_id)
        {
            // Every active dmqs book starts unchecked with user_id -1; the loop below overwrites
            // both columns.
            SqlCommand cmd = new SqlCommand("SELECT CAST(0 AS BIT) tag, CAST(-1 AS INT) user_id, ma_qs, ten_qs, ten_qs2 FROM dmqs WHERE [status] = 1 ORDER BY ma_qs");
            ds = StartupBase.SysObj.ExcuteReader(cmd);
            if ((ds == null) || (ds.Tables.Count == 0)) return;
            // Matching is exact against the split pieces: "A01,B02" yields A01 and B02, and each
            // book's trimmed ma_qs is compared against them. An empty ds_qs yields a single empty
            // piece.
            string[] strQs = strds_qs.Split(',');            
            foreach (DataRow dr in ds.Tables[0].Rows)
            { 
                dr["user_id"] =user_id;
                if (strQs.Contains(dr["ma_qs"].ToString().Trim())) dr["tag"] = true;
            }
        }

        private void UpdateSearchUserInfo(string user_id)
        {
            // Passes the table, its view, the two-column key list and user_id as the key to
            // update. All values are sent as varchar, so user_id goes as text.
            SqlCommand cmdModify = new SqlCommand("Exec SMDM_UPDATE_SEARCH @table_name, @table_view, @listKey, @KeyUpdate, @Value");
            cmdModify.Parameters.Add("@table_name", SqlDbType.VarChar).Value = "dmuserqs";
            cmdModify.Parameters.Add("@table_view", SqlDbType.VarChar).Value = "v_dmuserqs";
            cmdModify.Parameters.Add("@listKey", SqlDbType.VarChar).Value = "user_id;ma_qs";
            cmdModify.Parameters.Add("@KeyUpdate", SqlDbType.VarChar).Value = "user_id";
            cmdModify.Parameters.Add("@Value", SqlDbType.VarChar).Value = user_id;
            StartupBase.SysObj.ExcuteNonQuery(cmdModify);
        }
        #endregion

        #endregion

    }
}
