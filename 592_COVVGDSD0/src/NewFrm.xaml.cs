/*
 * Adds, edits or shows one row of the table named by StartUp.sqlTableName, in the mode given by
 * StartUp.currActionTask. The constructor picks the grid record to work on, and Form_Loaded copies
 * its cells into the code boxes, amount boxes and name labels. _confirmGridview_OnOk checks the
 * input and builds a semicolon-joined key from the unit, the two codes and a year. It checks that
 * key for duplicates, then runs a parameterised UPDATE or INSERT and pushes the result back into
 * the browse grid. In Edit mode the original codes are stored at load time, and the UPDATE's WHERE
 * clause is built from them later. The focus handlers keep the name labels in step with the lookup
 * controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using SmDefine;
using SmErrorLib;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using JalroTra;
using Infragistics.Windows.DataPresenter;

namespace COVVGDSD0
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : SmReport.FormFilter
    {
        //Binding cơ bản
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Backing dependency property for currRecord, the browse-grid record this form reads on
        /// load and, after a successful edit, writes back to. Its default is null.
        /// </summary>
        public static readonly DependencyProperty currRecordProperty = DependencyProperty.Register("currRecord", typeof(DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));
        public DataRecord currRecord
        {
            get
            {
                return (DataRecord)this.GetValue(currRecordProperty);
            }
            set { this.SetValue(currRecordProperty, value); }
        }

        public bool IsChanged = false;

        /// <summary>
        /// Uses the browse's active record when it is a real row (Index not -1). Otherwise it takes
        /// the first record of the inner grid and makes that record active too, so the grid and the
        /// form agree. If the grid is empty, currRecord stays null and Form_Loaded's null checks
        /// leave every box blank.
        /// </summary>
        public NewFrm()
        {
            InitializeComponent();
            // FindResource throws if no resource with this key is reachable, so the XAML must
            // define it.
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
            {
                this.currRecord = StartUp.oBrowse.ActiveRecord;
            }
            else
            {
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    this.currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
        }
        /// <summary>
        /// Set only in Edit mode during Form_Loaded. OnOk rebuilds the old key from them so the
        /// UPDATE targets the row as it was loaded, even after the user changes the codes. In Add
        /// and View they stay empty.
        /// </summary>
        string ma_gd_old = string.Empty, vv_old = string.Empty, ma_dvcs_old = string.Empty;


        /// <summary>
        /// Language option read on load. "V" selects the ten_* name columns and any other value
        /// selects the ten_*2 columns. The load code and the focus handlers both use this rule.
        /// </summary>
        string M_LAN = string.Empty;
        /// <summary>
        /// Loaded handler: reads options first, because the language value decides which name
        /// columns the mode-specific code below reads.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_LAN = this.BindingSysObj.GetOption("M_LAN").ToString();

            // The M_IP_TIEN option string becomes the display format shared by all three amount
            // boxes.
            string sFormat = this.BindingSysObj.GetOption("M_IP_TIEN").ToString();
            txtGiaTriNgThu.Format = txtGiaTriHD.Format = txtGiaTriTT.Format = sFormat;


            SysFunc.LoadIcon(this);
            try
            {

                switch (StartUp.currActionTask)
                {
                    case ActionTask.Add:
                        // Add mode copies only ma_vv and its name from the current row, so a new
                        // entry can start from the selected code. ma_gd and the amounts stay
                        // empty.
                        if ((this.currRecord != null && this.currRecord.DataItem != null && this.currRecord.RecordType == RecordType.DataRecord))
                        {
                            txtMaVV.Text = this.currRecord.Cells["ma_vv"].Value.ToString();
                            lbTenVV.Text = M_LAN == "V" ? (this.currRecord.DataItem as DataRowView)["ten_vv"].ToString() : (this.currRecord.DataItem as DataRowView)["ten_vv2"].ToString();
                        }
                        txtMaVV.IsFocus = true;
                        break;
                    case ActionTask.Edit:
                        if (this.currRecord != null && this.currRecord.DataItem != null && this.currRecord.RecordType == RecordType.DataRecord)
                        {
                            // The chained assignments fill the boxes and also remember the
                            // original codes. ma_dvcs_old comes from StartUp.Ma_dvcs, the same
                            // source as the first part of the new key, so only the codes can
                            // differ between the two keys.
                            vv_old = txtMaVV.Text = this.currRecord.Cells["ma_vv"].Value.ToString();
                            ma_gd_old = txtMaGD.Text = this.currRecord.Cells["ma_gd"].Value.ToString();
                            ma_dvcs_old = StartUp.Ma_dvcs;
                            txtGiaTriNgThu.Value = this.currRecord.Cells["gia_tri_ngthu"].Value;
                            txtGiaTriHD.Value = this.currRecord.Cells["gia_tri_hd"].Value;
                            txtGiaTriTT.Value = this.currRecord.Cells["gia_tri_tt"].Value;

                            lbTenGD.Text = M_LAN == "V" ? (this.currRecord.DataItem as DataRowView)["ten_gd"].ToString() : (this.currRecord.DataItem as DataRowView)["ten_gd2"].ToString();
                            lbTenVV.Text = M_LAN == "V" ? (this.currRecord.DataItem as DataRowView)["ten_vv"].ToString() : (this.currRecord.DataItem as DataRowView)["ten_vv2"].ToString();
                            txtMaVV.IsFocus = true;
                        }

                        break;
                    case ActionTask.View:
                        if (this.currRecord != null && this.currRecord.DataItem != null && this.currRecord.RecordType == RecordType.DataRecord)
                        {
                            txtMaVV.Text = this.currRecord.Cells["ma_vv"].Value.ToString();
                            txtMaGD.Text = this.currRecord.Cells["ma_gd"].Value.ToString();
                            txtGiaTriNgThu.Value = this.currRecord.Cells["gia_tri_ngthu"].Value.ToString();
                            txtGiaTriHD.Value = this.currRecord.Cells["gia_tri_hd"].Value.ToString();
                            txtGiaTriTT.Value = this.currRecord.Cells["gia_tri_tt"].Value.ToString();
                            lbTenGD.Text = M_LAN == "V" ? (this.currRecord.DataItem as DataRowView)["ten_gd"].ToString() : (this.currRecord.DataItem as DataRowView)["ten_gd2"].ToString();
                            lbTenVV.Text = M_LAN == "V" ? (this.currRecord.DataItem as DataRowView)["ten_vv"].ToString() : (this.currRecord.DataItem as DataRowView)["ten_vv2"].ToString();
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                // Any exception during loading, such as a missing column, is shown in a message
                // box and the form stays open with whatever was filled before it.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets IsEditMode on the resource object fetched in the constructor.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// Save handler. View just closes. Otherwise the steps run in this order: pending-lookup
        /// check, required codes, amount rule, key building, duplicate check, then the write for
        /// the current mode. Each failed check shows a message and returns with the form still
        /// open.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                this.Close();
                return;
            }
            try
            {
                // The type match is exact, so a subclass of TextBoxAutoComplete never takes this
                // branch. When the focused box's parent lookup has not accepted its text
                // (CheckLostFocus is false), a message is chosen by the parent's name, the lookup
                // grid is opened and nothing is saved.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    var parent = Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete;
                    if (parent.ParentControl != null && parent.ParentControl.CheckLostFocus() == false)
                    {
                        switch (parent.ParentControl.Name.ToUpper())
                        {
                            case "TXTMAVV":
                                JalroTra.ExMessageBox.Show(3990, this.BindingSysObj, "Chưa vào mã dự án!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                break;
                            case "TXTMAGD":
                                JalroTra.ExMessageBox.Show(3995, this.BindingSysObj, "Chưa vào mã giai đoạn!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                break;
                            default:
                                break;
                        }
                        parent.ParentControl.IsShowGrid = true;
                        return;
                    }
                }
                if (string.IsNullOrEmpty(txtMaVV.Text.Trim().ToString()))
                {
                    JalroTra.ExMessageBox.Show(4005, this.BindingSysObj, "Chưa vào mã dự án!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMaVV.IsFocus = true;
                    return;
                }
                if (string.IsNullOrEmpty(txtMaGD.Text.Trim().ToString()))
                {
                    JalroTra.ExMessageBox.Show(4010, this.BindingSysObj, "Chưa vào mã giai đoạn!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMaGD.IsFocus = true;
                    return;
                }

                // The first amount may not be smaller than either of the other two, and equal
                // values pass. For example, 100, 120, 50 is rejected because 100 < 120, while 100,
                // 100, 80 is accepted.
                if (txtGiaTriNgThu.nValue < txtGiaTriHD.nValue || txtGiaTriNgThu.nValue < txtGiaTriTT.nValue)
                {
                    JalroTra.ExMessageBox.Show(4100, this.BindingSysObj, "Giá trị nghiệm thu không hợp lệ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtGiaTriNgThu.Focus();
                    txtGiaTriNgThu.SelectAll();
                    return;
                }
                string newid = StartUp.Ma_dvcs;
                // The new key is unit;ma_gd;ma_vv;year, with the codes trimmed and the year taken
                // from StartUp.M_NGAY_KY1. With unit A01, ma_gd G1 and ma_vv VV1, the key is
                // "A01;G1;VV1;" followed by that year.
                string connect_key = "";
                connect_key = StartUp.Ma_dvcs;
                connect_key = connect_key + ";" + txtMaGD.Text.Trim();
                connect_key = connect_key + ";" + txtMaVV.Text.Trim();
                connect_key = connect_key + ";" + LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);


                // The old key has the same layout but uses the values stored at load. In Add mode
                // those are empty, so it reads ";;;" plus the year and never matches a new key
                // whose codes are filled in.
                string connect_key_old = "";
                connect_key_old += ma_dvcs_old.Trim();
                connect_key_old = connect_key_old + ";" + ma_gd_old.Trim();
                connect_key_old = connect_key_old + ";" + vv_old.Trim();
                connect_key_old = connect_key_old + ";" + LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);


                // StartUp.CreateSqlfilter turns both keys into WHERE fragments over
                // StartUp.SqlTableKey. The new filter is used for duplicate lookups and the old
                // one to address the row being updated.
                string sqlfilter = StartUp.CreateSqlfilter(StartUp.SqlTableKey, connect_key);
                string sqlfilter_old = StartUp.CreateSqlfilter(StartUp.SqlTableKey, connect_key_old);

                bool b_patern = true;
                bool b_result = false;

                // An unchanged key means an Edit that kept the same codes. The only matching row
                // is then the one being edited, so the duplicate query is skipped and b_result
                // becomes true.
                if (connect_key.Equals(connect_key_old))
                {
                    b_patern = false;
                }

                // A changed key is looked up with the new filter, and any returned row counts as a
                // collision (b_result false).
                if (b_patern)
                {
                    string cmd_is_exist1 = "Select * from " + StartUp.sqlTableName + " WHERE ";
                    cmd_is_exist1 += sqlfilter;
                    SqlCommand cmd_EditTF = new SqlCommand(cmd_is_exist1);
                    DataTable tableexist = this.BindingSysObj.ExcuteReader(cmd_EditTF).Tables[0];
                    if (tableexist.Rows.Count != 0)
                    {
                        b_result = false;
                    }
                    else b_result = true;
                }
                else
                {
                    b_result = true;
                }

                bool bt = false;

                switch (StartUp.currActionTask)
                {
                    case ActionTask.Delete:
                        this.Close();
                        break;
                    // Edit rewrites the codes, unit, amounts and the last-change date, time and
                    // user. The creation columns are left unchanged. The WHERE clause uses the old
                    // key, which lets the codes themselves change.
                    case ActionTask.Edit:
                        if (b_result)
                        {
                            string updatee = "Update " + StartUp.sqlTableName + " Set ";

                            updatee += "ma_vv = @ma_vv, ";
                            updatee += "ma_gd = @ma_gd, ";
                            updatee += "ma_dvcs =@ma_dvcs, ";
                            updatee += "gia_tri_ngthu = @gia_tri_ngthu, ";
                            updatee += "gia_tri_hd = @gia_tri_hd, ";
                            updatee += "gia_tri_tt = @gia_tri_tt, ";
                            updatee += "[date]=@date, ";
                            updatee += "[time]=@time, ";
                            updatee += "user_id=@user_id ";

                            updatee += " WHERE " + sqlfilter_old;

                            SqlCommand cmd_EditT = new SqlCommand();
                            cmd_EditT.CommandText = updatee;
                            cmd_EditT.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = this.txtMaVV.Text.Trim();
                            cmd_EditT.Parameters.Add("@ma_gd", SqlDbType.VarChar).Value = this.txtMaGD.Text.Trim();
                            cmd_EditT.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartUp.Ma_dvcs;
                            cmd_EditT.Parameters.Add("@gia_tri_ngthu", SqlDbType.Decimal).Value = this.txtGiaTriNgThu.nValue;
                            cmd_EditT.Parameters.Add("@gia_tri_hd", SqlDbType.Decimal).Value = this.txtGiaTriHD.nValue;
                            cmd_EditT.Parameters.Add("@gia_tri_tt", SqlDbType.Decimal).Value = this.txtGiaTriTT.nValue;
                            cmd_EditT.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = System.DateTime.Now.Date;
                            cmd_EditT.Parameters.Add("@time", SqlDbType.Char).Value = System.DateTime.Now.ToString("HH:mm:ss");
                            cmd_EditT.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                            // The grid record is updated only when the UPDATE affected at least
                            // one row. SearchInit re-runs both lookups so that RowResult matches
                            // the saved codes. Name cells are written only when the grid layout
                            // has those fields, and are cleared when a lookup finds nothing.
                            if (this.BindingSysObj.ExcuteNonQuery(cmd_EditT) > 0)
                            {
                                this.currRecord.Cells["ma_vv"].Value = this.txtMaVV.Text;
                                this.currRecord.Cells["ma_gd"].Value = this.txtMaGD.Text;
                                txtMaGD.SearchInit();
                                txtMaVV.SearchInit();

                                if (txtMaGD.RowResult != null)
                                {
                                    if (this.currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_gd"))
                                        this.currRecord.Cells["ten_gd"].Value = txtMaGD.RowResult["ten_gd"].ToString().Trim();
                                    if (this.currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_gd2"))
                                        this.currRecord.Cells["ten_gd2"].Value = txtMaGD.RowResult["ten_gd2"].ToString().Trim();
                                }
                                else
                                {
                                    if (this.currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_gd"))
                                        this.currRecord.Cells["ten_gd"].Value = string.Empty;
                                    if (this.currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_gd2"))
                                        this.currRecord.Cells["ten_gd2"].Value = string.Empty;
                                }

                                if (txtMaVV.RowResult != null)
                                {
                                    if (this.currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_vv"))
                                        this.currRecord.Cells["ten_vv"].Value = txtMaVV.RowResult["ten_vv"].ToString().Trim();
                                    if (this.currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_vv2"))
                                        this.currRecord.Cells["ten_vv2"].Value = txtMaVV.RowResult["ten_vv2"].ToString().Trim();
                                }
                                else
                                {
                                    if (this.currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_vv"))
                                        this.currRecord.Cells["ten_vv"].Value = string.Empty;
                                    if (this.currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_vv2"))
                                        this.currRecord.Cells["ten_vv2"].Value = string.Empty;
                                }

                                // The grid cell gets the full current DateTime, while the database
                                // parameter got only the date part.
                                this.currRecord.Cells["date"].Value = System.DateTime.Now;
                                this.currRecord.Cells["time"].Value = System.DateTime.Now.ToString("HH:mm:ss");
                                (this.currRecord.DataItem as DataRowView)["user_id"] = StartUp.M_User_Id;
                                ((DataRowView)this.currRecord.DataItem)["user_name"] = JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                                this.currRecord.Cells["gia_tri_ngthu"].Value = this.txtGiaTriNgThu.nValue;
                                this.currRecord.Cells["gia_tri_hd"].Value = this.txtGiaTriHD.nValue;
                                this.currRecord.Cells["gia_tri_tt"].Value = this.txtGiaTriTT.nValue;

                                bt = true;
                            }
                            // The form closes after the UPDATE whether or not a row was affected.
                            // Only a key collision keeps it open.
                            this.Close();
                        }
                        else
                        {
                            // A collision shows a message and breaks out, leaving the form open so
                            // the codes can be corrected.
                            JalroTra.ExMessageBox.Show(4015, JalroTra.StartupBase.SysObj, "Trùng mã dự án và mã giai đoạn!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            break;
                        }
                        break;
                    // Add does its own duplicate query with the new-key filter and ignores
                    // b_result. Any existing row blocks the insert and leaves the form open.
                    case ActionTask.Add:
                        string cmd_is_exist_save = "Select * from " + StartUp.sqlTableName + " WHERE " + sqlfilter;
                        SqlCommand cmd = new SqlCommand(cmd_is_exist_save);
                        DataTable table = this.BindingSysObj.ExcuteReader(cmd).Tables[0];
                        if (table.Rows.Count != 0)
                        {
                            JalroTra.ExMessageBox.Show(4020, JalroTra.StartupBase.SysObj, "Giá trị đã có!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(txtMaVV.Text.Trim()))
                            {
                                JalroTra.ExMessageBox.Show(4025, JalroTra.StartupBase.SysObj, "Chưa vào mã dự án!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtMaVV.IsFocus = true;
                                return;
                            }
                            else if (string.IsNullOrEmpty(txtMaGD.Text.Trim()))
                            {
                                JalroTra.ExMessageBox.Show(4030, JalroTra.StartupBase.SysObj, "Chưa vào mã giai đoạn!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtMaGD.IsFocus = true;
                                return;
                            }
                            else
                            {
                                // The INSERT stamps both the creation columns (date0, time0,
                                // user_id0) and the last-change columns with the same date, time
                                // and user. nam holds the year as text, and dk_ck_kc comes from
                                // StartUp.key_dk_ck_kc.
                                string insert1 = "Insert into " + StartUp.sqlTableName + " (nam,ma_dvcs,ma_vv,ma_gd,dk_ck_kc,gia_tri_ngthu,gia_tri_hd,gia_tri_tt,[date],[time],user_id,date0,time0,user_id0) ";
                                insert1 += "VALUES ";
                                insert1 += " (@nam,@ma_dvcs,@ma_vv,@ma_gd,@dk_ck_kc,@gia_tri_ngthu,@gia_tri_hd,@gia_tri_tt,@date,@time,@user_id,@date0,@time0,@user_id0) ";

                                SqlCommand cmd_Insert = new System.Data.SqlClient.SqlCommand();
                                cmd_Insert.CommandText = insert1;
                                cmd_Insert.Parameters.Add("@nam", SqlDbType.Char).Value = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString();
                                cmd_Insert.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = StartUp.Ma_dvcs;
                                cmd_Insert.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtMaVV.Text.Trim();
                                cmd_Insert.Parameters.Add("@ma_gd", SqlDbType.VarChar).Value = txtMaGD.Text.Trim();
                                cmd_Insert.Parameters.Add("@dk_ck_kc", SqlDbType.Char).Value = StartUp.key_dk_ck_kc;
                                cmd_Insert.Parameters.Add("@gia_tri_ngthu", SqlDbType.Decimal).Value = this.txtGiaTriNgThu.nValue;
                                cmd_Insert.Parameters.Add("@gia_tri_hd", SqlDbType.Decimal).Value = this.txtGiaTriHD.nValue;
                                cmd_Insert.Parameters.Add("@gia_tri_tt", SqlDbType.Decimal).Value = this.txtGiaTriTT.nValue;
                                cmd_Insert.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = System.DateTime.Now.Date;
                                cmd_Insert.Parameters.Add("@time0", SqlDbType.Char).Value = System.DateTime.Now.ToString("HH:mm:ss");
                                cmd_Insert.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                cmd_Insert.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = System.DateTime.Now.Date;
                                cmd_Insert.Parameters.Add("@time", SqlDbType.Char).Value = System.DateTime.Now.ToString("HH:mm:ss");
                                cmd_Insert.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                if (this.BindingSysObj.ExcuteNonQuery(cmd_Insert) > 0)
                                {
                                    // After a successful insert, StartUp.dt is reloaded through
                                    // StartUp.cmd and rebound as the grid's data source. The loop
                                    // then looks for rows matching the unit, both codes and
                                    // dk_ck_kc. Making such a row active is queued at Background
                                    // priority so it runs after the grid has processed the new
                                    // source. If several rows match, each one is queued and the
                                    // last one ends up active.
                                    StartUp.dt = JalroTra.StartupBase.SysObj.ExcuteReader(StartUp.cmd).Tables[0];
                                    StartUp.oBrowse.frmBrw.oBrowse.DataSource = StartUp.dt.DefaultView;

                                    for (int i = 0; i < StartUp.dt.Rows.Count; i++)
                                    {
                                        DataRow _dr = StartUp.dt.Rows[i];

                                        if (_dr["ma_dvcs"].ToString().Trim() == StartUp.Ma_dvcs && _dr["ma_vv"].ToString().Trim() == txtMaVV.Text.Trim() &&
                                            _dr["ma_gd"].ToString().Trim() == txtMaGD.Text.Trim() && _dr["dk_ck_kc"].ToString().Trim() == StartUp.key_dk_ck_kc)
                                        {
                                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                                            {
                                                StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = _dr;
                                            }));
                                        }
                                    }
                                    bt = true;
                                }
                                // The form closes once the INSERT has run, whatever the
                                // affected-row count.
                                this.Close();
                            }
                        }
                        break;
                }
                if (bt)
                {
                    bt = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the queries or the grid updates are shown as a message box, and
                // the form stays open.
                MessageBox.Show(ex.Message);
            }
        }

        private void COVVGDSD0_Closed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Escape closes the form, the same as Cancel, without saving.
        /// </summary>
        private void COVVGDSD0_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
                this.Close();
        }

        /// <summary>
        /// Refreshes the name label from the lookup row the control already holds. Unlike the ma_gd
        /// handler, it does not call SearchInit first. An empty lookup clears the label.
        /// </summary>
        private void txtMaVV_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            if (txtMaVV.RowResult != null)
            {
                if (M_LAN == "V")
                    lbTenVV.Text = txtMaVV.RowResult["ten_vv"].ToString();
                else
                    lbTenVV.Text = txtMaVV.RowResult["ten_vv2"].ToString();
            }
            else
            {
                lbTenVV.Text = string.Empty;
            }
        }

        /// <summary>
        /// While txtMaGD is read-only, every key is marked handled in the preview phase, so the
        /// lookup box never reacts to typing.
        /// </summary>
        private void txtMaGD_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (txtMaGD.IsReadOnly)
            {
                e.Handled = true;
            }
        }

        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Selecting the whole value on focus makes typing replace the amount. In View mode the
        /// text is left as it is.
        /// </summary>
        private void txtGiaTriNgThu_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            txtGiaTriNgThu.SelectAll();
        }

        private void txtGiaTriHD_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            txtGiaTriHD.SelectAll();
        }

        private void txtGiaTriTT_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            txtGiaTriTT.SelectAll();
        }

        /// <summary>
        /// Runs before focus leaves. SearchInit re-resolves the typed code so that the label shows
        /// the name for the current text, or is cleared when nothing matches.
        /// </summary>
        private void txtMaGD_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            txtMaGD.SearchInit();
            if (txtMaGD.RowResult != null)
            {
                if (M_LAN == "V")
                    lbTenGD.Text = txtMaGD.RowResult["ten_gd"].ToString();
                else
                    lbTenGD.Text = txtMaGD.RowResult["ten_gd2"].ToString();
            }
            else
                lbTenGD.Text = string.Empty;
        }
    }
}
