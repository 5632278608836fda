/*
 * Dialog for adding, editing or viewing one row of StartUp.sqlTableName, keyed by ma_vt, ma_kho,
 * the year of StartUp.M_NGAY_KY1 and the unit dvt_hai; StartUp.currActionTask picks the mode. The
 * constructor takes the row from the browse grid, Form_Loaded fills the fields, and a deferred
 * step fills the unit list and selects the row's dvt_hai. OK validates the input, builds key
 * strings from the current fields and from the keys kept at load, and checks that the new key is
 * not already taken. It then runs a parameterized UPDATE or INSERT. After an update the grid
 * record is patched in place; after an insert the browse table is reloaded. The UPDATE finds its
 * row through the keys stored during load in tk_old, ma_kh_old and dvt_old, so those must be set
 * before OK.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using JalroTra;
using SmDefine;
using LorlaNor;

namespace INSD0
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : Form
    {
        /// <summary>
        /// Holds the grid record the form works on, so XAML can bind to it; it stays null when
        /// StartUp.dt has no rows.
        /// </summary>
        public readonly static DependencyProperty currRecordProperty = DependencyProperty.Register("currRecord",
                 typeof(DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));

        /// <summary>
        /// Object taken from the IsInEditMode resource in the constructor; EnableEditMode sets its
        /// IsEditMode flag.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        public DataRecord currRecord
        {
            get { return (DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }

        /// <summary>
        /// Despite their names, ma_kh_old receives the row's ma_vt and tk_old its ma_kho in Edit
        /// mode, and dvt_old its dvt_hai; in Add mode the first two stay empty.
        /// </summary>
        string ma_kh_old = string.Empty;
        string tk_old = string.Empty;
        string dvt_old = string.Empty;

        string M_LAN = string.Empty;
        public bool IsChanged = false;
        /// <summary>
        /// One-column list of unit choices bound to cboDvt; UpdateDvt refills it from the current
        /// ma_vt lookup row.
        /// </summary>
        DataTable tblDvt = new DataTable();
        /// <summary>
        /// Picks the record to show: the grid's active record when it has a real index, otherwise
        /// the first record, which is also made active so the grid and form agree.
        /// </summary>
        public NewFrm()
        {
            this.InitializeComponent();
            FormInEditMode = this.FindResource("IsInEditMode") as EditModeBindingObject;
            BindingSysObj = StartupBase.SysObj;
            if (StartUp.dt.Rows.Count > 0)
            {
                // An active record whose Index is -1 is not a row of the list, so it is handled as
                // no selection.
                if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
                {
                    currRecord = StartUp.oBrowse.ActiveRecord;
                }
                else
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
            

            tblDvt.Columns.Add("dvt", typeof(string));
            // Binding to the default view means that clearing and re-adding rows in tblDvt updates
            // the combo's items.
            cboDvt.ItemsSource = tblDvt.DefaultView;

        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_LAN = BindingSysObj.GetOption("M_LAN").ToString();

            // Appends a condition to the ma_kho lookup: codes must start with StartUp.ma_kho,
            // ma_dvcs must start with the current SysObj.M_ma_dvcs, and ton_kho_vv must be 0.
            txtMaKho.FilterAdd += " ma_kho like '" + StartUp.ma_kho.Trim() + "%' AND ma_dvcs LIKE '" + StartupBase.SysObj.M_ma_dvcs.Trim() + "%' AND ton_kho_vv = 0";

            string mIPNT = BindingSysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "";
            string mIP = BindingSysObj.GetOption("M_IP_TIEN").ToString() ?? "";
            string mIP_SL = BindingSysObj.GetOption("M_IP_SL").ToString() ?? "";
            // Display formats come from system options: M_IP_TIEN_NT for du_nt00, M_IP_TIEN for
            // du00 and M_IP_SL for ton00_dvt_hai.
            txtDuDauNT.Format = mIPNT;
            txtDuDau.Format = mIP;
            txtTonDau.Format = mIP_SL;

            // Unless M_2DVT_CK is "1", UpdateDvt offers only one unit, so the combo is locked and
            // skipped by Tab.
            if (StartUp.M_2DVT_CK != "1")
            {
                cboDvt.IsReadOnly = true;
                cboDvt.IsTabStop = false;
            }

            LorlaNor.SysFunc.LoadIcon(this);
            try
            {
                // Each mode fills fields only when currRecord wraps a DataRowView of RecordType
                // DataRecord; records of any other type leave the fields blank.
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Add:
                        // Add copies only the selected row's ma_kho and its name, so a new entry
                        // starts under the same ma_kho with everything else blank.
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            txtMaKho.Text = currRecord.Cells["ma_kho"].Value.ToString();
                            // Name labels use ten_kho when StartupBase.M_LAN is "V" and ten_kho2
                            // otherwise; every name label in this form follows the same rule.
                            lbTenKho.Text = StartupBase.M_LAN.Equals("V") ? ((DataRowView)currRecord.DataItem)["ten_kho"].ToString() : ((DataRowView)currRecord.DataItem)["ten_kho2"].ToString();
                        }
                        txtMaKho.IsFocus = true;

                        break;
                    case ActionTask.Edit:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            // Each chained assignment also saves the loaded key, which later
                            // becomes the UPDATE's WHERE, so edited key fields move this row
                            // rather than create a new one.
                            txtMaKho.Text = tk_old = currRecord.Cells["ma_kho"].Value.ToString();
                            txtMaVT.Text = ma_kh_old = currRecord.Cells["ma_vt"].Value.ToString();
                            // Edit assigns typed Value, while View writes the values as Text.
                            txtDuDau.Value = currRecord.Cells["du00"].Value;
                            txtTonDau.Value = currRecord.Cells["ton00_dvt_hai"].Value;
                            txtDuDauNT.Value = currRecord.Cells["du_nt00"].Value;
                            lbTenKho.Text = StartupBase.M_LAN.Equals("V") ? ((DataRowView)currRecord.DataItem)["ten_kho"].ToString() : ((DataRowView)currRecord.DataItem)["ten_kho2"].ToString();
                            lbTenVT.Text = StartupBase.M_LAN.Equals("V") ? ((DataRowView)currRecord.DataItem)["ten_vt"].ToString() : ((DataRowView)currRecord.DataItem)["ten_vt2"].ToString();
                            txtMaKho.IsFocus = true;
                        }
                        break;
                    case ActionTask.View:

                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            txtMaKho.Text = currRecord.Cells["ma_kho"].Value.ToString();
                            txtMaVT.Text = currRecord.Cells["ma_vt"].Value.ToString();
                            txtDuDau.Text = currRecord.Cells["du00"].Value.ToString();
                            txtTonDau.Text = currRecord.Cells["ton00_dvt_hai"].Value.ToString();
                            txtDuDauNT.Text = currRecord.Cells["du_nt00"].Value.ToString();
                            lbTenKho.Text = StartupBase.M_LAN.Equals("V") ? ((DataRowView)currRecord.DataItem)["ten_kho"].ToString() : ((DataRowView)currRecord.DataItem)["ten_kho2"].ToString();
                            lbTenVT.Text = StartupBase.M_LAN.Equals("V") ? ((DataRowView)currRecord.DataItem)["ten_vt"].ToString() : ((DataRowView)currRecord.DataItem)["ten_vt2"].ToString();
                        }
                        // View sets the confirm panel's ButtonType to 1; in this mode OK only
                        // closes the form.
                        _confirmGridview.ButtonType = 1;
                        // Queued at Background priority, so it runs after the dispatcher's
                        // higher-priority loading work; the combo is locked in View whatever
                        // M_2DVT_CK says.
                        this.Dispatcher.BeginInvoke(
                          (Action)(() =>
                          {
                              cboDvt.IsReadOnly = true;
                              cboDvt.IsTabStop = false;
                              _confirmGridview.pnlButton.btnOk.Focus();
                          }), System.Windows.Threading.DispatcherPriority.Background);


                        break;

                }
                // Also deferred: it runs SearchInit on the ma_vt lookup, then UpdateDvt, which
                // does nothing while RowResult is null, and only then matches dvt_old to a list
                // index.
                this.Dispatcher.BeginInvoke(
                  (Action)(() =>
                  {
                      txtMaVT.SearchInit();
                      UpdateDvt();
                      if (currRecord != null)
                      {
                          DataRowView dr = currRecord.DataItem as DataRowView as DataRowView;
                          // dvt_old is read from the selected record in every mode, including Add.
                          dvt_old = dr["dvt_hai"].ToString().Trim();
                          for (int i = 0; i < tblDvt.DefaultView.Count; i++)
                          {
                              string temp = tblDvt.DefaultView[i]["dvt"].ToString().Trim();
                              // Both sides are trimmed before they are compared. Example: for
                              // choices ["A","B"] and dvt_hai "B ", SelectedIndex becomes 1; with
                              // no match the selection is left as it was.
                              if (temp.CompareTo(dvt_old) == 0)
                                  cboDvt.SelectedIndex = i;
                          }
                      }
                  }), System.Windows.Threading.DispatcherPriority.Background);


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Sets IsEditMode on the object found through the IsInEditMode resource.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            this.FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// Rebuilds the unit choices from the ma_vt lookup row: dvt comes first, then dvt_hai if
        /// M_2DVT_CK is "1" and dvt_hai is not empty. Example: dvt "A" and dvt_hai "B" give
        /// ["A","B"], while an empty dvt_hai gives ["A"]. With no lookup row the list is left
        /// unchanged.
        /// </summary>
        void UpdateDvt()
        {
            if (txtMaVT.RowResult == null)
                return;
            tblDvt.Rows.Clear();
            tblDvt.Rows.Add(new object[] { txtMaVT.RowResult["dvt"].ToString() });
            if (StartUp.M_2DVT_CK == "1")
            {
                string temp = txtMaVT.RowResult["dvt_hai"].ToString();
                if (temp != "")
                    tblDvt.Rows.Add(new object[] { temp });
            }
            // Marks the rebuilt rows as Unchanged.
            tblDvt.AcceptChanges();
        }
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // If focus is still in an autocomplete box, its parent's CheckLostFocus runs
                // first, and a false result ends OK without saving.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    var ctrl = Keyboard.FocusedElement as TextBoxAutoComplete;
                    if (ctrl.ParentControl != null)
                    {
                        if (ctrl.ParentControl.CheckLostFocus() == false)
                        {
                            return;
                        }
                    }
                }
                if (IsValid())
                {
                    // Both key strings join ma_vt, ma_kho, the year of M_NGAY_KY1 and the unit
                    // with ';' in the same order, e.g. "V1;K1;Y;A". CreateSqlfilter pairs each
                    // string with StartUp.SqlTableKey to build a WHERE clause.
                    string sWhere = "";
                    sWhere += txtMaVT.Text.Trim();
                    sWhere += ";" + txtMaKho.Text.Trim();
                    sWhere += ";" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                    sWhere += ";" + cboDvt.DisplayText.Trim();

                    // The old key comes from the values stored when Edit loaded the row.
                    string sWhereOld = "";
                    sWhereOld += ma_kh_old.Trim();
                    sWhereOld += ";" + tk_old.Trim();
                    sWhereOld += ";" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                    sWhereOld += ";" + dvt_old.Trim();



                    string whereNew = StartUp.CreateSqlfilter(StartUp.SqlTableKey, sWhere);
                    string whereOld = StartUp.CreateSqlfilter(StartUp.SqlTableKey, sWhereOld);


                    bool iCheck = true;
                    bool iResult = false;
                    // When no key part changed, the row cannot collide with another one, so the
                    // lookup is skipped; otherwise any existing row at the new key makes iResult
                    // false.
                    if (sWhere.Equals(sWhereOld))
                    {
                        iCheck = false;
                    }
                    if (iCheck)
                    {
                        string sqlCheck1 = "Select * from " + StartUp.sqlTableName + " WHERE ";

                        sqlCheck1 += whereNew;

                        SqlCommand cmdCheck1 = new SqlCommand(sqlCheck1);
                        DataTable dtCheck = BindingSysObj.ExcuteReader(cmdCheck1).Tables[0];
                        if (dtCheck.Rows.Count != 0)
                        {
                            iResult = false;
                        }
                        else
                            iResult = true;
                    }
                    else
                    {
                        iResult = true;
                    }



                    bool bUpdate = false;
                    switch (StartUp.currActionTask)
                    {
                        case ActionTask.View:
                            // View closes without touching the database.
                            this.Close();
                            break;
                        case ActionTask.Edit:
                            if (iResult)
                            {
                                // The UPDATE selects the row by the original key (whereOld), so
                                // the key columns can change. dvt and ton00 are computed in SQL by
                                // dbo.GetDvtChuan and dbo.GetSlChuan from ma_vt, the chosen unit
                                // and the entered quantity.
                                string sql = "Update " + StartUp.sqlTableName + " Set ";
                                sql += "ma_kho =@ma_kho, ";
                                sql += "ma_vt =@ma_vt, ";
                                sql += "dvt = dbo.GetDvtChuan(@ma_vt), ";
                                sql += "dvt_hai =@dvt_hai, ";
                                sql += "ton00=dbo.GetSlChuan(@ma_vt, @dvt_hai, @ton00_dvt_hai), ";
                                sql += "ton00_dvt_hai=@ton00_dvt_hai, ";
                                sql += "du00=@du00, ";
                                sql += "du_nt00=@du_nt00, ";

                                sql += "[date]=@date, ";
                                sql += "[time]=@time, ";
                                sql += "user_id=@user_id ";
                                sql += " WHERE " + whereOld;
                                SqlCommand cmd = new SqlCommand();
                                cmd.CommandText = sql;
                                cmd.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = txtMaKho.Text.Trim(); ;
                                cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = txtMaVT.Text.Trim();
                                cmd.Parameters.Add("@dvt_hai", SqlDbType.NVarChar).Value = cboDvt.DisplayText;
                                cmd.Parameters.Add("@ton00_dvt_hai", SqlDbType.Decimal).Value = txtTonDau.nValue;
                                cmd.Parameters.Add("@du00", SqlDbType.Decimal).Value = txtDuDau.nValue;
                                cmd.Parameters.Add("@du_nt00", SqlDbType.Decimal).Value = txtDuDauNT.nValue;
                                cmd.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                // Time is stored as an "HH:mm:ss" string, apart from the date-only
                                // value in @date.
                                cmd.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmd.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                // Only when a row changed is the grid record patched in place, so
                                // the browse list shows the new values without a reload.
                                if (BindingSysObj.ExcuteNonQuery(cmd) > 0)
                                {
                                    // ma_dvcs is copied only if the ma_kho lookup resolved a row.
                                    if (txtMaKho.RowResult != null)
                                    {
                                        currRecord.Cells["ma_dvcs"].Value = txtMaKho.RowResult["ma_dvcs"].ToString().Trim();
                                    }
                                    currRecord.Cells["ma_kho"].Value = txtMaKho.Text.Trim();
                                    currRecord.Cells["ma_vt"].Value = txtMaVT.Text.Trim();
                                    // The ma_vt names, tk_vt and nh_vt1 to nh_vt3 are refreshed
                                    // only when the ma_vt lookup has a row.
                                    if (txtMaVT != null && txtMaVT.RowResult != null)
                                    {
                                        ((DataRowView)currRecord.DataItem)["ten_vt"] = txtMaVT.RowResult["ten_vt"].ToString().Trim();
                                        ((DataRowView)currRecord.DataItem)["ten_vt2"] = txtMaVT.RowResult["ten_vt2"].ToString().Trim();
                                        currRecord.Cells["tk_vt"].Value = txtMaVT.RowResult["tk_vt"].ToString().Trim();
                                        currRecord.Cells["nh_vt1"].Value = txtMaVT.RowResult["nh_vt1"].ToString().Trim();
                                        currRecord.Cells["nh_vt2"].Value = txtMaVT.RowResult["nh_vt2"].ToString().Trim();
                                        currRecord.Cells["nh_vt3"].Value = txtMaVT.RowResult["nh_vt3"].ToString().Trim();
                                    }
                                    currRecord.Cells["date"].Value = DateTime.Now.Date;
                                    currRecord.Cells["time"].Value = DateTime.Now.ToString("HH:mm:ss");
                                    currRecord.Cells["user_name"].Value = StartUp.M_User_Name;
                                    currRecord.Cells["ton00_dvt_hai"].Value = txtTonDau.nValue;
                                    currRecord.Cells["du00"].Value = txtDuDau.nValue;
                                    currRecord.Cells["du_nt00"].Value = txtDuDauNT.nValue;
                                    currRecord.Cells["dvt_hai"].Value = cboDvt.DisplayText;
                                    bUpdate = true;
                                }
                                // The form closes whether or not any row was updated.
                                this.Close();
                            }
                            else
                            {
                                // The new key is already taken: message 1715 is shown and return
                                // keeps the form open for correction.
                                ExMessageBox.Show(1715, StartupBase.SysObj, "Tồn kho của mã vật tư này đã có!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                            break;
                        case ActionTask.Add:

                            // Add always checks the new key, whatever the old key strings hold.
                            string where = StartUp.CreateSqlfilter(StartUp.SqlTableKey, sWhere);
                            string sqlCheck = "Select * from " + StartUp.sqlTableName + " WHERE ";
                            sqlCheck += where;
                            SqlCommand cmdCheck = new SqlCommand(sqlCheck);
                            DataTable dt = BindingSysObj.ExcuteReader(cmdCheck).Tables[0];
                            if (dt.Rows.Count != 0)
                            {
                                // The form stays open so the key can be changed.
                                ExMessageBox.Show(1720, StartupBase.SysObj, "Tồn kho của mã vật tư này đã có!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                            else
                            {
                                // nam is the year of M_NGAY_KY1. dvt and ton00 are derived in SQL
                                // the same way as in the UPDATE. date0/time0/user_id0 and
                                // date/time/user_id are all set to the current date, time and
                                // user.
                                string sqlInsert = "Insert into " + StartUp.sqlTableName + " (nam,ma_kho,ma_vt,dvt,dvt_hai,ton00,ton00_dvt_hai,du00,du_nt00,[date],[time],user_id,date0,time0,user_id0) ";
                                sqlInsert += "VALUES ";
                                sqlInsert += " (@nam,@ma_kho,@ma_vt,dbo.GetDvtChuan(@ma_vt),@dvt_hai,dbo.GetSlChuan(@ma_vt, @dvt_hai, @ton00_dvt_hai),@ton00_dvt_hai,@du00,@du_nt00,@date,@time,@user_id,@date0,@time0,@user_id0)";
                                SqlCommand cmdInsert = new SqlCommand();
                                cmdInsert.CommandText = sqlInsert;
                                cmdInsert.Parameters.Add("@nam", SqlDbType.Char).Value = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString();
                                cmdInsert.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = txtMaKho.Text.Trim(); ;
                                cmdInsert.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = txtMaVT.Text.Trim();
                                cmdInsert.Parameters.Add("@dvt_hai", SqlDbType.NVarChar).Value = cboDvt.DisplayText;
                                cmdInsert.Parameters.Add("@ton00_dvt_hai", SqlDbType.Decimal).Value = txtTonDau.nValue;
                                cmdInsert.Parameters.Add("@du00", SqlDbType.Decimal).Value = txtDuDau.nValue;
                                cmdInsert.Parameters.Add("@du_nt00", SqlDbType.Decimal).Value = txtDuDauNT.nValue;
                                cmdInsert.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                cmdInsert.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmdInsert.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();

                                cmdInsert.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                cmdInsert.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmdInsert.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();




                                if (BindingSysObj.ExcuteNonQuery(cmdInsert) > 0)
                                {

                                    // After a successful insert the browse table is queried again
                                    // with StartUp.cmd and rebound, so the new row appears in the
                                    // grid.
                                    StartUp.dt = StartupBase.SysObj.ExcuteReader(StartUp.cmd).Tables[0];

                                    StartUp.oBrowse.frmBrw.oBrowse.DataSource = StartUp.dt.DefaultView;
                                    // Every row matching the new ma_kho and ma_vt gets a
                                    // ContextIdle call that makes it active, which runs after the
                                    // grid has handled the new data source. When several rows
                                    // match, for example with different units, the last one queued
                                    // stays active.
                                    for (int i = 0; i < StartUp.dt.Rows.Count; i++)
                                    {
                                        DataRow _dr = StartUp.dt.Rows[i];
                                        if (_dr["ma_kho"].ToString().Trim() == txtMaKho.Text.Trim() && _dr["ma_vt"].ToString().Trim() == txtMaVT.Text.Trim())
                                        {
                                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (Action)(() =>
                                            {
                                                StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = _dr;
                                            }));
                                        }
                                    }

                                    bUpdate = true;
                                }
                                // The form closes whether or not the insert changed a row.
                                this.Close();
                            }
                            break;
                    }
                    if (bUpdate)
                    {
                        bUpdate = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void INSD0_Closed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs SearchInit on both lookups, then checks ma_kho and ma_vt for blank text after Trim,
        /// in that order. Only the first blank field gets a message and focus, so when both are
        /// blank only the ma_kho message appears.
        /// </summary>
        bool IsValid()
        {
            bool iResult = true;
            txtMaKho.SearchInit();
            txtMaVT.SearchInit();

            if (string.IsNullOrEmpty(txtMaKho.Text.Trim()))
            {

                iResult = false;
                ExMessageBox.Show(1725, StartupBase.SysObj, "Chưa nhập mã kho!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaKho.IsFocus = true;
            }
            else if (string.IsNullOrEmpty(txtMaVT.Text.Trim()))
            {
                iResult = false;
                ExMessageBox.Show(1730, StartupBase.SysObj, "Chưa nhập mã vật tư!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaVT.IsFocus = true;
            }

            return iResult;
        }
        private void INSD0_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the form without saving.
            if (e.Key.Equals(Key.Escape)) this.Close();
        }

        /// <summary>
        /// Refreshes the ma_vt name label from the lookup row. If the code changed, the unit list
        /// is rebuilt and reset to index 0, which UpdateDvt always fills with the item's dvt.
        /// </summary>
        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {

            if (txtMaVT.RowResult != null)
            {
                lbTenVT.Text = StartupBase.M_LAN.Equals("V") ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();
                if (txtMaVT.IsDataChanged)
                {
                    UpdateDvt();
                    cboDvt.SelectedIndex = 0;
                }
            }
            else lbTenVT.Text = string.Empty;
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {

            // Same label rule as for ma_vt; the label is cleared when the code does not resolve to
            // a lookup row.
            if (txtMaKho.RowResult != null) lbTenKho.Text = StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            else lbTenKho.Text = string.Empty;
        }
        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancel closes the form without saving.
            this.Close();
        }

        private void txtTonDau_GotFocus(object sender, RoutedEventArgs e)
        {
            // The whole number is selected on focus, so typing replaces it instead of inserting
            // into it; the two handlers below do the same.
            txtTonDau.SelectAll();
        }

        private void txtDuDau_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDuDau.SelectAll();
        }

        private void txtDuDauNT_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDuDauNT.SelectAll();
        }


    }
}
