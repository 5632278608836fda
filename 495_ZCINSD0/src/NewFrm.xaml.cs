/*
 * Edits one row of the table named by StartUp.sqlTableName in the Add, Edit or View mode given by
 * StartUp.currActionTask, working against the shared browse grid in StartUp.oBrowse. The
 * constructor picks the record from that grid. Form_Loaded fills the inputs from it, then in a
 * deferred dispatcher call builds the unit list and selects the stored dvt_hai. On OK, IsValid
 * checks the inputs, and key strings built from the new and the loaded values decide whether a
 * duplicate check is needed. Then an UPDATE or INSERT runs, the grid is reloaded from StartUp.cmd
 * and the matching row is made active, and stored procedure INSD13 is run. Lost-focus handlers
 * refresh the name labels and unit list, and the ma_kho lookup's ton_kho_vv value decides whether
 * txtMaVv can be edited.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using JalroTra;
using SmDefine;
using LorlaNor;

namespace ZCINSD0
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : JalroTra.Form
    {
        /// <summary>
        /// Resource "IsInEditMode" looked up in the constructor; EnableEditMode writes its
        /// IsEditMode flag.
        /// </summary>
        private EditModeBindingObject FormInEditMode;

        /// <summary>
        /// Holds the ma_vt value loaded in Edit mode; together with the next three fields it
        /// rebuilds the row's original key for the UPDATE's WHERE clause.
        /// </summary>
        String ma_kh_old = String.Empty;
        /// <summary>
        /// Holds the ma_kho value loaded in Edit mode; stays empty in Add and View.
        /// </summary>
        String tk_old = String.Empty;
        String ma_vv_old = String.Empty;
        /// <summary>
        /// Set in the deferred part of Form_Loaded from the record's dvt_hai in every mode, and
        /// used to select the matching combo entry.
        /// </summary>
        String dvt_old = String.Empty;
        String M_LAN = String.Empty;
        public bool IsChanged = false;
        /// <summary>
        /// Single-column list behind cboDvt, rebuilt by UpdateDvt: row 0 is the item's dvt, and row
        /// 1 is its dvt_hai when the two-unit option is on.
        /// </summary>
        private readonly System.Data.DataTable tblDvt = new DataTable();

        #region Record dependency property
        /// <summary>
        /// Current record value display on window's title
        /// </summary>
        public Infragistics.Windows.DataPresenter.DataRecord currRecord
        {
            get { return (Infragistics.Windows.DataPresenter.DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }
        /// <summary>
        /// Defaults to null; the constructor sets it only when the browse table has rows, so a null
        /// value means there is nothing to prefill.
        /// </summary>
        public static readonly DependencyProperty currRecordProperty =
            DependencyProperty.Register("currRecord", typeof(Infragistics.Windows.DataPresenter.DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));
        #endregion

        /// <summary>
        /// khoi tao 
        /// </summary>
        public NewFrm()
        {
            this.InitializeComponent();
            // The lookup must come after InitializeComponent, because the resource is defined in
            // the XAML it loads.
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // gan BindingSysObj
            this.BindingSysObj = StartupBase.SysObj;
            // With an empty browse table, currRecord stays null and every mode in Form_Loaded
            // leaves the inputs blank.
            if (StartUp.dt.Rows.Count > 0)
            {
                // An Index of -1 marks a record that is not a real row, so it is not used as the
                // current record.
                if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
                    currRecord = StartUp.oBrowse.ActiveRecord; ;

                // Without a usable active record, the first record of the frmBrw grid is taken and
                // also made active there, so grid and form point at the same row.
                if (StartUp.oBrowse.ActiveRecord == null || StartUp.oBrowse.ActiveRecord.Index == -1)
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
            // The column must exist before binding, so that the combo's DefaultView exposes "dvt".
            tblDvt.Columns.Add("dvt", typeof(string));
            cboDvt.ItemsSource = tblDvt.DefaultView;

        }

        /// <summary>
        /// khi load from
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_LAN = this.BindingSysObj.GetOption("M_LAN").ToString();
            // Limits the ma_kho lookup to codes starting with StartUp.ma_kho and units starting
            // with M_ma_dvcs; e.g. "K1" matches "K1" and "K10". The text is appended to the
            // existing FilterAdd value.
            txtMaKho.FilterAdd += " ma_kho like '" + StartUp.ma_kho.Trim() + "%' AND ma_dvcs LIKE '" + StartupBase.SysObj.M_ma_dvcs.Trim() + "%'";
            String M_IP_TIEN_NT = this.BindingSysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "";
            String M_IP_TIEN = this.BindingSysObj.GetOption("M_IP_TIEN").ToString() ?? "";
            String M_IP_SL = this.BindingSysObj.GetOption("M_IP_SL").ToString() ?? "";

            // Number display formats come from the system options: M_IP_TIEN for the du00 amount
            // and M_IP_SL for the quantity.
            txtDuDau.Format = M_IP_TIEN;
            txtTonDau.Format = M_IP_SL;

            // Unless M_2DVT_CK is "1", UpdateDvt yields a single unit, so the combo is locked and
            // skipped by Tab.
            if (StartUp.M_2DVT_CK != "1")
            {
                cboDvt.IsReadOnly = true;
                cboDvt.IsTabStop = false;
            }

            SysFunc.LoadIcon(this);
            try
            {
                switch (StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.Add:
                        // Guards against a null record and against group or header records, whose
                        // cells would not hold these columns.
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        {
                            // Add prefills only ma_kho and its name from the current row; all
                            // other inputs start empty.
                            txtMaKho.Text = currRecord.Cells["ma_kho"].Value.ToString();
                            // "V" selects the ten_kho column and any other language selects
                            // ten_kho2; every name label in this form follows the same rule.
                            lbTenKho.Text = StartupBase.M_LAN.Equals("V") ? (currRecord.DataItem as System.Data.DataRowView)["ten_kho"].ToString() : (currRecord.DataItem as System.Data.DataRowView)["ten_kho2"].ToString();
                        }
                        txtMaKho.IsFocus = true;
                        break;
                    case SmDefine.ActionTask.Edit:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        {
                            // Each chained assignment fills the textbox and also keeps the loaded
                            // value, so the UPDATE can find the row even after its key fields are
                            // edited.
                            tk_old = txtMaKho.Text = currRecord.Cells["ma_kho"].Value.ToString();
                            ma_kh_old = txtMaVT.Text = currRecord.Cells["ma_vt"].Value.ToString();
                            ma_vv_old = txtMaVv.Text = currRecord.Cells["ma_vv"].Value.ToString();
                            txtDuDau.Value = currRecord.Cells["du00"].Value;
                            // The form shows and edits ton00_dvt_hai, the quantity in the second
                            // unit; ton00 itself is never shown.
                            txtTonDau.Value = currRecord.Cells["ton00_dvt_hai"].Value;
                            lbTenKho.Text = StartupBase.M_LAN.Equals("V") ? (currRecord.DataItem as System.Data.DataRowView)["ten_kho"].ToString() : (currRecord.DataItem as System.Data.DataRowView)["ten_kho2"].ToString();
                            lbTenVv.Text = StartupBase.M_LAN.Equals("V") ? (currRecord.DataItem as System.Data.DataRowView)["ten_vv"].ToString() : (currRecord.DataItem as System.Data.DataRowView)["ten_vv2"].ToString();
                            lbTenVT.Text = StartupBase.M_LAN.Equals("V") ? (currRecord.DataItem as System.Data.DataRowView)["ten_vt"].ToString() : (currRecord.DataItem as System.Data.DataRowView)["ten_vt2"].ToString();
                            txtMaKho.IsFocus = true;
                        }
                        break;
                    // View fills the same inputs as text and locks the combo; saving is prevented
                    // later, in _confirmGridview_OnOk.
                    case SmDefine.ActionTask.View:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        {
                            txtMaKho.Text = currRecord.Cells["ma_kho"].Value.ToString();
                            txtMaVT.Text = currRecord.Cells["ma_vt"].Value.ToString();
                            txtMaVv.Text = currRecord.Cells["ma_vv"].Value.ToString();
                            txtDuDau.Text = currRecord.Cells["du00"].Value.ToString();
                            txtTonDau.Text = currRecord.Cells["ton00_dvt_hai"].Value.ToString();
                            cboDvt.IsReadOnly = true;
                            cboDvt.IsTabStop = false;
                            lbTenKho.Text = StartupBase.M_LAN.Equals("V") ? (currRecord.DataItem as System.Data.DataRowView)["ten_kho"].ToString() : (currRecord.DataItem as System.Data.DataRowView)["ten_kho2"].ToString();
                            lbTenVT.Text = StartupBase.M_LAN.Equals("V") ? (currRecord.DataItem as System.Data.DataRowView)["ten_vt"].ToString() : (currRecord.DataItem as System.Data.DataRowView)["ten_vt2"].ToString();
                            lbTenVv.Text = StartupBase.M_LAN.Equals("V") ? (currRecord.DataItem as System.Data.DataRowView)["ten_vv"].ToString() : (currRecord.DataItem as System.Data.DataRowView)["ten_vv2"].ToString();
                        }
                        _confirmGridview.ButtonType = 0; // 0: OK + Cancel (ButtonType.OkCancel)
                        _confirmGridview.pnlButton.btnOk.Focus();
                        break;
                }
                // Deferred at Background priority so it runs after dispatcher work already queued
                // at higher priority. UpdateDvt returns early while txtMaVT.RowResult is null,
                // which is why SearchInit is called first.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (System.Action)(() =>
                {
                    txtMaVT.SearchInit();
                    UpdateDvt();
                    if (currRecord == null) return;
                    var drView = currRecord.DataItem as DataRowView;
                    // DataItem is read without a null check here, unlike in the switch above.
                    dvt_old = drView["dvt_hai"].ToString().Trim();
                    // Selects the combo entry that equals the stored unit; e.g. list ["cai","hop"]
                    // with dvt_hai "hop" gives index 1. There is no break, so the last match wins;
                    // with no match the index is left as it was.
                    for (int i = 0; i < tblDvt.DefaultView.Count; i++)
                    {
                        String dvt = tblDvt.DefaultView[i]["dvt"].ToString().Trim();
                        if (dvt.CompareTo(dvt_old) == 0) cboDvt.SelectedIndex = i;
                    }
                }));
            }
            catch (Exception ex)
            {
                // Any load error is only shown; the form stays open with whatever was filled
                // before the error.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// functor of hien thi cac che do form
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            this.FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// Returns without touching the list while no item has been resolved, so an earlier list
        /// survives an unresolved entry.
        /// </summary>
        private void UpdateDvt()
        {
            if (txtMaVT.RowResult == null) return;
            tblDvt.Rows.Clear();
            tblDvt.Rows.Add(txtMaVT.RowResult["dvt"].ToString());
            // With dvt "cai" and dvt_hai "hop", the list becomes ["cai","hop"] when M_2DVT_CK is
            // "1"; with the option off, or with an empty dvt_hai, it is just ["cai"].
            if (StartUp.M_2DVT_CK == "1")
            {
                var dvt1 = txtMaVT.RowResult["dvt_hai"].ToString();
                if (dvt1 != "") tblDvt.Rows.Add(dvt1);
            }
            // Marks the rebuilt rows as unchanged, so the table keeps no pending edits.
            tblDvt.AcceptChanges();
        }

        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            // View never writes; OK just closes.
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                Close();
                return;
            }

            try
            {
                // When focus is still inside an autocomplete box, its parent control validates the
                // pending text first. A false result stops the save, so a value that was not
                // confirmed is not stored.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    TextBoxAutoComplete txt = Keyboard.FocusedElement as TextBoxAutoComplete;
                    if (txt.ParentControl != null)
                    {
                        if (txt.ParentControl.CheckLostFocus() == false)
                        {
                            return;
                        }
                    }
                }

                if (IsValid())
                {
                    // New key text in the fixed order ma_vt;ma_kho;ma_vv;year;unit. For example,
                    // ma_vt VT01, ma_kho K1 and an empty ma_vv give "VT01;K1;;" followed by the
                    // year and the unit.
                    string sqlfilter = "";
                    sqlfilter += txtMaVT.Text.Trim();
                    sqlfilter += ";" + txtMaKho.Text.Trim();
                    sqlfilter += ";" + txtMaVv.Text.Trim();
                    sqlfilter += ";" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                    sqlfilter += ";" + cboDvt.DisplayText.Trim();

                    // Same order built from the loaded values; in Add the first three parts are
                    // empty, so it differs from the new key whenever ma_vt or ma_kho is filled.
                    string sqlfilter1 = "";
                    sqlfilter1 += ma_kh_old.Trim();
                    sqlfilter1 += ";" + tk_old.Trim();
                    sqlfilter1 += ";" + ma_vv_old.Trim();
                    sqlfilter1 += ";" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                    sqlfilter1 += ";" + dvt_old.Trim();

                    // Both key strings are turned into WHERE conditions by StartUp.CreateSqlfilter
                    // with StartUp.SqlTableKey; the new one is used to look for duplicates and the
                    // old one to target the UPDATE.
                    string sqlfilter_new = StartUp.CreateSqlfilter(StartUp.SqlTableKey, sqlfilter);
                    string sqlfilter_old = StartUp.CreateSqlfilter(StartUp.SqlTableKey, sqlfilter1);

                    Boolean chk_ton_kho = true;
                    Boolean chk_cam_giao = false;

                    // An unchanged key needs no duplicate check, because the only matching row is
                    // the one being edited; chk_cam_giao then stays true and allows the update.
                    if (sqlfilter.Equals(sqlfilter1))
                    {
                        chk_ton_kho = false;
                    }

                    //check da co ma vt ton kho chua
                    if (chk_ton_kho)
                    {
                        string query = "Select * from " + StartUp.sqlTableName + " WHERE ";
                        query = query + sqlfilter_new;
                        SqlCommand cmd = new SqlCommand(query);
                        DataTable dt = BindingSysObj.ExcuteReader(cmd).Tables[0];

                        int count_row = dt.Rows.Count;
                        // Any existing row with the new key sets chk_cam_giao to false, which
                        // blocks the Edit branch below.
                        if (count_row != 0)
                        {
                            chk_cam_giao = false;
                        }
                        else chk_cam_giao = true;
                    }
                    else
                    {
                        chk_cam_giao = true;
                    }

                    //find index of data grid record in browse
                    bool bIndex = false;
                    switch (StartUp.currActionTask)
                    {
                        case SmDefine.ActionTask.View:
                            {
                                Close();
                                break;
                            }
                        case SmDefine.ActionTask.Edit:
                            {
                                // The update runs only when the key is unchanged or the new key is
                                // still free.
                                if (chk_cam_giao)
                                {
                                    string query;
                                    query = "Update " + StartUp.sqlTableName + " Set ";
                                    query += "ma_kho =@ma_kho, ";
                                    query += "ma_vt =@ma_vt, ";
                                    query += "ma_vv =@ma_vv, ";
                                    // The form sends only ma_vt, dvt_hai and ton00_dvt_hai; the
                                    // dvt and ton00 columns are computed in the statement by the
                                    // database functions dbo.GetDvtChuan and dbo.GetSlChuan.
                                    query += "dvt = dbo.GetDvtChuan(@ma_vt), ";
                                    query += "dvt_hai =@dvt_hai, ";
                                    query += "ton00=dbo.GetSlChuan(@ma_vt, @dvt_hai, @ton00_dvt_hai), ";
                                    query += "ton00_dvt_hai=@ton00_dvt_hai, ";
                                    query += "du00=@du00, ";
                                    query += "du_nt00=@du_nt00, ";
                                    query += "[date]=@date, ";
                                    query += "[time]=@time, ";
                                    query += "user_id=@user_id ";
                                    // The WHERE clause uses the loaded key, so the original row is
                                    // the one updated even when its key columns change.
                                    query += " WHERE " + sqlfilter_old;
                                    SqlCommand cmdDetails = new SqlCommand();
                                    cmdDetails.CommandText = query;
                                    cmdDetails.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = txtMaKho.Text.Trim();
                                    cmdDetails.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = txtMaVT.Text.Trim();
                                    cmdDetails.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtMaVv.Text.Trim();
                                    cmdDetails.Parameters.Add("@dvt_hai", SqlDbType.NVarChar).Value = cboDvt.DisplayText;
                                    cmdDetails.Parameters.Add("@ton00_dvt_hai", SqlDbType.Decimal).Value = txtTonDau.nValue;
                                    cmdDetails.Parameters.Add("@du00", SqlDbType.Decimal).Value = txtDuDau.nValue;
                                    // du_nt00 is always written as 0.
                                    cmdDetails.Parameters.Add("@du_nt00", SqlDbType.Decimal).Value = 0;
                                    cmdDetails.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                    // The time is stored as text such as "14:05:09", and the date
                                    // column gets only the day part of now.
                                    cmdDetails.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                    cmdDetails.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                    // Only when at least one row changed is the browse data
                                    // reloaded by rerunning StartUp.cmd and rebinding the grid.
                                    if (BindingSysObj.ExcuteNonQuery(cmdDetails) > 0)
                                    {
                                        StartUp.dt = StartupBase.SysObj.ExcuteReader(StartUp.cmd).Tables[0];
                                        StartUp.oBrowse.frmBrw.oBrowse.DataSource = StartUp.dt.DefaultView;
                                        for (int i = 0; i < StartUp.dt.Rows.Count; i++)
                                        {
                                            Action action = null;
                                            DataRow _dr = StartUp.dt.Rows[i];
                                            // A row matches when its trimmed ma_kho, ma_vt, ma_vv
                                            // and dvt_hai equal the inputs. Activation is queued
                                            // at Render priority so it runs after the grid takes
                                            // the new DataSource.
                                            if (_dr["ma_kho"].ToString().Trim() == txtMaKho.Text.Trim() && _dr["ma_vt"].ToString().Trim() == txtMaVT.Text.Trim() && _dr["ma_vv"].ToString().Trim() == txtMaVv.Text.Trim() && _dr["dvt_hai"].ToString().Trim() == cboDvt.DisplayText.Trim())
                                            {

                                                // _dr is declared inside the loop, so each queued
                                                // lambda captures its own row; if several rows
                                                // match, the last one queued is the one left active.
                                                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, action ?? (action = () => { StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = _dr; }));
                                            }
                                        }
                                        bIndex = true;
                                    }
                                    // Closes after the UPDATE whether or not any row was affected.
                                    Close();
                                }
                                else
                                {
                                    // The return keeps the form open for correction and also skips
                                    // INSD13.
                                    ExMessageBox.Show( 1715, StartupBase.SysObj, 
                                        "Tồn kho của mã vật tư này đã có!", base.BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return;
                                }
                                break;
                            }
                        case SmDefine.ActionTask.Add:
                            {
                                string string_cond_new = StartUp.CreateSqlfilter(StartUp.SqlTableKey, sqlfilter);
                                string query1 = "Select * from " + StartUp.sqlTableName + " WHERE ";
                                query1 += string_cond_new;
                                SqlCommand cmd1 = new SqlCommand(query1);
                                DataTable dt1 = BindingSysObj.ExcuteReader(cmd1).Tables[0];
                                // When a row with the new key already exists, a message is shown
                                // and no insert is made; the form is not closed.
                                if (dt1.Rows.Count != 0)
                                {
                                    ExMessageBox.Show( 1720, StartupBase.SysObj, 
                                        "Tồn kho của mã vật tư này đã có!", base.BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                                else
                                {
                                    string query;
                                    // The insert writes date0, time0, user_id0 and date, time,
                                    // user_id with the same current values.
                                    query = "Insert into " + StartUp.sqlTableName + " (nam,ma_kho,ma_vt,ma_vv,dvt,dvt_hai,ton00,ton00_dvt_hai,du00,du_nt00,[date],[time],user_id,date0,time0,user_id0) ";
                                    query += "VALUES ";
                                    query += " (@nam,@ma_kho,@ma_vt,@ma_vv,dbo.GetDvtChuan(@ma_vt),@dvt_hai,dbo.GetSlChuan(@ma_vt, @dvt_hai, @ton00_dvt_hai),@ton00_dvt_hai,@du00,@du_nt00,@date,@time,@user_id,@date0,@time0,@user_id0)";
                                    SqlCommand cmdDetails = new SqlCommand();
                                    cmdDetails.CommandText = query;
                                    // nam is the year of StartUp.M_NGAY_KY1 as text, the same year
                                    // that is part of the key strings.
                                    cmdDetails.Parameters.Add("@nam", SqlDbType.Char).Value = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString();
                                    cmdDetails.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = txtMaKho.Text.Trim();
                                    cmdDetails.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = txtMaVT.Text.Trim();
                                    cmdDetails.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtMaVv.Text.Trim();
                                    cmdDetails.Parameters.Add("@dvt_hai", SqlDbType.NVarChar).Value = cboDvt.DisplayText;
                                    cmdDetails.Parameters.Add("@ton00_dvt_hai", SqlDbType.Decimal).Value = txtTonDau.nValue;
                                    cmdDetails.Parameters.Add("@du00", SqlDbType.Decimal).Value = txtDuDau.nValue;
                                    cmdDetails.Parameters.Add("@du_nt00", SqlDbType.Decimal).Value = 0;
                                    cmdDetails.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                    cmdDetails.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                    cmdDetails.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                    cmdDetails.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                    cmdDetails.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                    cmdDetails.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                    if (BindingSysObj.ExcuteNonQuery(cmdDetails) > 0)
                                    {
                                        StartUp.dt = StartupBase.SysObj.ExcuteReader(StartUp.cmd).Tables[0];
                                        StartUp.oBrowse.frmBrw.oBrowse.DataSource = StartUp.dt.DefaultView;
                                        for (int i = 0; i < StartUp.dt.Rows.Count; i++)
                                        {
                                            Action action = null;
                                            DataRow _dr = StartUp.dt.Rows[i];
                                            if (_dr["ma_kho"].ToString().Trim() == txtMaKho.Text.Trim() && _dr["ma_vt"].ToString().Trim() == txtMaVT.Text.Trim() && _dr["ma_vv"].ToString().Trim() == txtMaVv.Text.Trim() && _dr["dvt_hai"].ToString().Trim() == cboDvt.DisplayText.Trim())
                                            {
                                                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, action ?? (action = () => { StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = _dr; }));
                                            }
                                        }
                                        bIndex = true;
                                    }

                                    Close();
                                }
                                break;
                            }
                    }

                    // After the save, stored procedure INSD13 runs for the entered ma_kho and
                    // ma_vt and the year of M_NGAY_KY1.
                    if (StartUp.currActionTask != SmDefine.ActionTask.View)
                    {
                        SqlCommand cmd2 = new SqlCommand("INSD13");
                        cmd2.CommandType = CommandType.StoredProcedure;
                        cmd2.Parameters.Add("@MaKho", SqlDbType.NVarChar).Value = txtMaKho.Text.Trim();
                        cmd2.Parameters.Add("@MaVt", SqlDbType.NVarChar).Value = txtMaVT.Text.Trim();
                        cmd2.Parameters.Add("@Nam", SqlDbType.NVarChar).Value = StartUp.M_NGAY_KY1.Year;
                        StartupBase.SysObj.ExcuteNonQuery(cmd2);
                    }

                    if (bIndex) bIndex = true;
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
        /// ma_kho must be typed and also resolved by its lookup (RowResult). Only the first failure
        /// of ma_kho or ma_vt is reported, but the ton_kho_vv rule below is checked anyway, so two
        /// messages can appear, with focus ending on txtMaVv.
        /// </summary>
        private bool IsValid()
        {
            bool isValid = true;

            if (String.IsNullOrEmpty(txtMaKho.Text.Trim()) || txtMaKho.RowResult==null)
            {
                isValid = false;
                ExMessageBox.Show( 1725, StartupBase.SysObj, 
                    "Chưa nhập mã kho!", base.BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaKho.IsFocus = true;
            }
            else if (String.IsNullOrEmpty(txtMaVT.Text.Trim()))
            {
                isValid = false;
                ExMessageBox.Show( 1730, StartupBase.SysObj, 
                    "Chưa nhập mã vật tư!", base.BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaVT.IsFocus = true;
            }

            // Null when ma_kho has not been resolved, which skips the rule. Only the values "0"
            // and "1" are checked, and they are compared without trimming.
            String ton_kho_vv = txtMaKho.RowResult != null ? txtMaKho.RowResult["ton_kho_vv"].ToString() : null;
            if (ton_kho_vv != null)
            {
                switch (ton_kho_vv)
                {
                    // "0" forbids a ma_vv value, and "1" requires one.
                    case "0":
                        if (!String.IsNullOrEmpty(txtMaVv.Text.Trim()))
                        {
                            isValid = false;
                            ExMessageBox.Show(1726, StartupBase.SysObj,
                                "Mã kho không theo dõi tồn theo dự án, không nhập mã dự án!", base.BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtMaVv.IsFocus = true;
                        }
                        break;
                    case "1":
                        if (String.IsNullOrEmpty(txtMaVv.Text.Trim()))
                        {
                            isValid = false;
                            ExMessageBox.Show(1727, StartupBase.SysObj,
                                "Mã kho theo dõi tồn theo dự án, nhập mã dự án!", base.BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtMaVv.IsFocus = true;
                        }
                        break;
                }
            }
      

            return isValid;
        }

        private void INSD0_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the form without saving.
            if (e.Key.Equals(Key.Escape))
                this.Close();
        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            // View mode skips the label refresh in this handler and in the other focus handlers
            // below.
            if (StartUp.currActionTask == SmDefine.ActionTask.View) return;
            if (txtMaVT.RowResult != null)
            {
                lbTenVT.Text = StartupBase.M_LAN.Equals("V") ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();
                
                // The unit list is rebuilt and reset to the first unit (dvt) only when the item
                // code really changed, so leaving the field unchanged keeps the chosen unit.
                if (txtMaVT.IsDataChanged) {
                    UpdateDvt();
                    cboDvt.SelectedIndex = 0;
                }
            }
            else lbTenVT.Text = string.Empty;
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View) return;
            if (txtMaKho.RowResult != null)
            {
                lbTenKho.Text = StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
                // Calls the TextChanged handler directly with null arguments, so txtMaVv's
                // editability follows the newly resolved ma_kho.
                txtMaKho_TextChanged(txtMaKho, null);
            }
            else lbTenKho.Text = string.Empty;
        }

        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtTonDau_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View) return;
            // Selecting all on focus lets typing replace the whole number.
            txtTonDau.SelectAll();
        }

        private void txtDuDau_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View) return;
            txtDuDau.SelectAll();
        }

        private void txtMaVV_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View) return;
            // Clears the name when the ma_vv text does not resolve to a lookup row.
            if (txtMaVv.RowResult != null)
                lbTenVv.Text = StartupBase.M_LAN.Equals("V") ? txtMaVv.RowResult["ten_vv"].ToString() : txtMaVv.RowResult["ten_vv2"].ToString();
            else lbTenVv.Text = string.Empty;
        }

        private void txtMaKho_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtMaKho.RowResult != null)
            {
                // Reading a column of a deleted or detached row would throw, so such rows are
                // ignored and the current state is kept.
                if (txtMaKho.RowResult.RowState == DataRowState.Deleted || txtMaKho.RowResult.RowState == DataRowState.Detached) return;
                // ton_kho_vv "1" makes ma_vv editable and reachable by Tab; any other value locks
                // it. Without a resolved row, nothing changes.
                if (txtMaKho.RowResult["ton_kho_vv"].ToString().Trim() == "1")
                {
                    txtMaVv.IsReadOnly = false;
                    txtMaVv.IsTabStop = true;
                }
                else
                {
                    txtMaVv.IsReadOnly = true;
                    txtMaVv.IsTabStop = false;
                }
            }
        }
    }
}
