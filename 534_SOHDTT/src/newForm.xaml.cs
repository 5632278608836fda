/*
 * A WPF window adds, edits or views one record built from two rows that the user picks in
 * frmChonHD dialogs (drHd0 and drHd1). On load it fetches a working table through StartUp.GetRow,
 * chosen by StartUp.currActionTask, and binds it to GrdDetail. The pick buttons copy fields of the
 * chosen rows into that table's first row through setData. OK runs CheckValid, which calls the
 * check_hdtt stored procedure, and then saveData, which stamps user and time, inserts or updates
 * through ListFunc and reloads the browse data. All shared state lives in static StartUp members,
 * which the window reads instead of taking arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using SmDefine;
using LordeVik;
using JalroTra;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using SysLib;
using System.Windows;

namespace SOHDTT
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm : FormList
    {
        /// <summary>
        /// Working table bound to GrdDetail; every read and write in this class goes through
        /// Rows[0].
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Copy of the table as loaded in Edit mode, and null in Add and View. It supplies the old
        /// row to updateRowInDatabaseByKey and the stored stt_rec0 and stt_rec1 values to
        /// CheckValid.
        /// </summary>
        DataTable OldRow = null;

        /// <summary>
        /// Rows returned by the last pick on each side; each stays null until that dialog returns a
        /// row, and when set it takes precedence over stored values in CheckValid.
        /// </summary>
        private DataRow drHd0, drHd1;
        /// <summary>
        /// Two-column table built in the constructor; its rows are cleared at the start of each
        /// pick.
        /// </summary>
        DataTable dttem;
        private frmChonHD frmChon;
        /// <summary>
        /// Resource object looked up in the constructor; EnableEditMode sets its IsEditMode.
        /// </summary>
        private EditModeBindingObject FormInEditMode;

        /// <summary>
        /// Dependency property backing currRecord, defaulting to null.
        /// </summary>
        public static readonly DependencyProperty currRecordProperty = DependencyProperty.Register(
            "currRecord",
            typeof(DataRecord),
            typeof(newForm),
            new UIPropertyMetadata(null)
            );
        
        /// <summary>
        /// Browse-grid record this window works on; in Edit, saveData writes the saved values into
        /// its cells.
        /// </summary>
        public DataRecord currRecord
        {
            get
            {
                return (DataRecord)GetValue(currRecordProperty);
            }
            set
            {
                SetValue(currRecordProperty, value);
            }
        }

        public newForm()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            this.Title = StartUp.titleall;
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
           
            // The active browse record is used only when it is a real row (Index is not -1);
            // otherwise the first record of frmBrw.oBrowse becomes both currRecord and the active
            // record, so currRecord stays null only when that list is empty.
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
            // The columns are added here, before any pick clears the rows.
            this.dttem = new DataTable();
            this.dttem.Columns.Add("ma_kh");
            this.dttem.Columns.Add("so_ct");
        }
        /// <summary>
        /// Thực thi khi mở form
        /// </summary>
        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                switch (StartUp.currActionTask)
                {
                    // Add appends a fresh row pre-filled with ma_dvcs and ma_ct from StartUp; the
                    // other columns are filled later by the picks and by saveData.
                    case ActionTask.Add:
                        this.newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow dr = newDataTable.NewRow();
                        dr["ma_dvcs"] = StartUp.M_DVCS;
                        dr["ma_ct"] =StartUp.MA_CT;
                        newDataTable.Rows.Add(dr);
                        break;

                    case ActionTask.Edit:
                        this.newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (this.newDataTable.Rows.Count > 0)
                        {
                            // The copy keeps the values as loaded, before binding can change them,
                            // and it is later passed to the update as the old row. The string cast
                            // of ma_kh throws if that column holds DBNull, and the catch below
                            // then shows the message.
                            OldRow = this.newDataTable.Copy();
                            StartUp.M_MA_KH = (string)OldRow.Rows[0]["ma_kh"];
                        }
                     
                        break;

                    case ActionTask.View:
                        this.newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // View offers only an OK button, which GrdDetail_OnOk treats as a plain
                        // close.
                        GrdDetail.ButtonType = ConfirmButtonType.Ok; // was ActionButton.OK (one button)
                        break;
                }
                
                // The DataContext is set after the switch so the binding sees the table for the
                // current mode; if GetRow throws, this line is skipped and only the message
                // appears.
                this.GrdDetail.DataContext = this.newDataTable;
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // This runs outside the try, so focus moves to the first pick button even after a load
            // error.
            if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Edit) btnChonCt.Focus();
        }

        private void GrdDetail_OnOk(object sender, RoutedEventArgs e)
        {
            // View closes without checks. In other modes the window stays open when CheckValid
            // fails; after a save, currActionTask is set to None before the window closes.
            if (StartUp.currActionTask == ActionTask.View) this.Close();
            else if (CheckValid())
            {
                saveData();
                StartUp.currActionTask = ActionTask.None;
                this.Close();
            }
        }
        /// <summary>
        /// Lưu dữ liệu
        /// </summary>
        private void saveData()
        {            
          
            // The user values come from the first UserInfo row; int.Parse throws if user_id is not
            // numeric.
            int user_id = int.Parse(StartUp.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string user_name = StartUp.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            // A single DateTime.Now feeds both stamps, so date and time agree; at 14:05:09 the row
            // gets today's date at midnight and the text "14:05:09".
            DateTime workingDay = DateTime.Now;

            newDataTable.Rows[0]["date"] = workingDay.Date;
            newDataTable.Rows[0]["time"] = workingDay.ToString("HH:mm:ss");
            newDataTable.Rows[0]["user_id"] = user_id;
            newDataTable.Rows[0]["user_name"] = user_name;
                  
            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    // In Add, the key and both stt_rec values are stored in StartUp before the
                    // insert. The creation stamps (date0, time0, user_id0, user_name0) are set
                    // only here, so Edit leaves them as stored.
                    StartUp._valrec = newDataTable.Rows[0][StartUp.SqlTableKey].ToString();
                    StartUp._rec0 = newDataTable.Rows[0]["stt_rec0"].ToString().Trim();
                    StartUp._rec1 = newDataTable.Rows[0]["stt_rec1"].ToString().Trim();
                    newDataTable.Rows[0]["date0"] = workingDay.Date;
                    newDataTable.Rows[0]["time0"] = workingDay.ToString("HH:mm:ss");
                    newDataTable.Rows[0]["user_id0"] = user_id;
                    newDataTable.Rows[0]["user_name0"] = user_name;

                    // The id column is removed from the table itself, so it is not part of the row
                    // passed to the insert.
                    if (newDataTable.Columns.Contains("id")) newDataTable.Columns.Remove("id");

                    ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartUp.SysObj);

                    // After the insert, StartUp.cmd is run again and the result becomes the browse
                    // grid's data source.
                    StartUp.dt = this.BindingSysObj.ExcuteReader(StartUp.cmd).Tables[0];
                    StartUp.oBrowse.DataGrid.DataSource = StartUp.dt.DefaultView;
                    break;
                case ActionTask.Edit:
                    // AcceptChanges marks the row unchanged; the old values for the update come
                    // from OldRow, not from the row's original version.
                    newDataTable.AcceptChanges();

                    if (newDataTable.Columns.Contains("id")) newDataTable.Columns.Remove("id");
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartUp.SysObj);                    
                    StartUp.dt = this.BindingSysObj.ExcuteReader(StartUp.cmd).Tables[0];
                    // Each ';'-separated entry of strBrowse is cut at its first ':', and empty
                    // entries stay empty; for example "ma_kh:1;so_ct:2" gives ma_kh and so_ct.
                    // Joining and re-splitting gives the same list, and every field except id and
                    // stt is copied into currRecord.
                    string[] arrField = StartUp.strBrowse.Split(';').Select(x => x != "" ? x.Split(':')[0] : x).ToArray<string>();
                    string fieldTam = string.Join(";", arrField);
                    string[] arrField2 = fieldTam.Split(char.Parse(";"));
                    foreach (string field in arrField2)
                    {
                        if (!field.Equals("id")&&!field.Equals("stt")) currRecord.Cells[field].Value = newDataTable.Rows[0][field];
                    }
                    break;
            }
        }
        /// <summary>
        /// Kiểm tra dữ liệu trước khi lưu
        /// </summary>
        /// <returns></returns>
        private bool CheckValid()
        {
            if (txtSoCt.Text == "")
            {
                ExMessageBox.Show(70, StartUp.SysObj, "Chưa vào số hóa đơn!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                btnChonCt.Focus();
                return false;
            }
            else if (txtSoTt.Text == "")
            {
                ExMessageBox.Show(75, StartUp.SysObj, "Chưa vào số hóa đơn thay thế!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                btnChonTt.Focus();
                return false;
            }           
            else
            {
               
                SqlCommand cmdCheck = new SqlCommand("check_hdtt");
                cmdCheck.CommandType = CommandType.StoredProcedure;
                // The @..00 and @..01 parameters carry the stored stt_rec0 and stt_rec1 (empty on
                // Add), sent alongside the current values in @stt_rec_hd0 and @stt_rec_hd1.
                cmdCheck.Parameters.Add("@stt_rec_hd00", SqlDbType.Char).Value = StartUp.currActionTask == ActionTask.Add ? string.Empty : (string)OldRow.Rows[0]["stt_rec0"];
                // With no new pick the stored stt_rec0 is used. On Insert OldRow stays null, so
                // the value from the last pick held in the row is used; the empty-text check above
                // relies on the number being filled only by a pick.
                cmdCheck.Parameters.Add("@stt_rec_hd0", SqlDbType.Char).Value = drHd0 != null ? (string)drHd0["stt_rec"] : OldRow != null ? (string)OldRow.Rows[0]["stt_rec0"] : newDataTable.Rows[0]["stt_rec0"].ToString();
                cmdCheck.Parameters.Add("@stt_rec_hd01", SqlDbType.Char).Value = StartUp.currActionTask == ActionTask.Add ? string.Empty : (string)OldRow.Rows[0]["stt_rec1"];
                cmdCheck.Parameters.Add("@stt_rec_hd1", SqlDbType.Char).Value = drHd1 != null ? (string)drHd1["stt_rec"] : OldRow != null ? (string)OldRow.Rows[0]["stt_rec1"] : newDataTable.Rows[0]["stt_rec1"].ToString();
                // @add is 1 only for Add and 0 for every other mode.
                cmdCheck.Parameters.Add("@add", SqlDbType.TinyInt).Value = StartUp.currActionTask == ActionTask.Add ? 1 : 0;
                cmdCheck.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartUp.MA_CT;
                // Only the first column of the first row is read. Codes "0" and "2" focus
                // btnChonCt and codes "1" and "3" focus btnChonTt; no rows or any other value
                // counts as valid.
                DataTable dt = StartUp.SysObj.ExcuteReader(cmdCheck).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    if (dt.Rows[0][0].ToString().Equals("0"))
                    {
                        ExMessageBox.Show(80, StartUp.SysObj, "Số hóa đơn đã tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        btnChonCt.Focus();
                        return false;
                    }
                    else if (dt.Rows[0][0].ToString().Equals("1"))
                    {
                        ExMessageBox.Show(85, StartUp.SysObj, "Số hóa đơn thay thế đã tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        btnChonTt.Focus();
                        return false;
                    }
                    else if (dt.Rows[0][0].ToString().Equals("2"))
                    {
                        ExMessageBox.Show(90, StartUp.SysObj, "\"Hóa đơn gốc\" phải là hđđt đã xác thực, hoặc là hddt điều chỉnh!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        btnChonCt.Focus();
                        return false;
                    }
                    else if (dt.Rows[0][0].ToString().Equals("3"))
                    {
                        ExMessageBox.Show(95, StartUp.SysObj, "\"Hóa đơn thay thế\" phải là hđđt chưa xác thực, hoặc là hddt chưa điều chỉnh!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        btnChonTt.Focus();
                        return false;
                    }
                }
            }
            return true;
        }
        private int CheckQS(string ma_qs, string ngay_ct, int user_id, string so_ct)
        {
            SqlCommand cmdCheck = new SqlCommand();
            cmdCheck.CommandText = "\nif not exists (select 1 from dmqs where ngay_qs1 <= @ngay_ct and ma_qs like @ma_qs )";
            cmdCheck.CommandText += "\n\tselect 1";
            cmdCheck.CommandText += "\n else";
            cmdCheck.CommandText += "\n\tif not exists (select 1 from dmqs where (not EXISTS(SELECT * FROM dmuserqs WHERE [user_id] = @user_id" +
                                                       " AND EXISTS(SELECT * FROM dmuserqs WHERE dmqs.ma_qs = dmuserqs.ma_qs AND [user_id] = @user_id" +
                                                       ")) OR NOT EXISTS (SELECT * FROM dmuserqs WHERE [user_id] =  @user_id" +
                                                       ") OR NOT EXISTS(SELECT 1 FROM dmuserqs WHERE dmqs.ma_qs = ma_qs)) and ma_qs like @ma_qs )\t";
            cmdCheck.CommandText += "\n\tif not exists (select 1 from dmqs where ma_qs like @ma_qs )";
            cmdCheck.CommandText += "\n\tbegin";
            cmdCheck.CommandText += "\n\t    IF EXISTS(select 1 from dmuserqs where ma_qs like @ma_qs )";
            cmdCheck.CommandText += "\n\t\t    select 2";
            cmdCheck.CommandText += "\n\tend";
            cmdCheck.CommandText += "\n\telse";
            cmdCheck.CommandText += "\n\t    if exists (select 1 from cthhd where (ngay_ct > @ngay_ct" +
                                    ")and ma_qs like @ma_qs )";
            cmdCheck.CommandText += "\n\t\t    select 3";
            cmdCheck.CommandText += "\n\t    else";
            cmdCheck.CommandText += "\n\t\t    select 0";
            // A null ngay_ct or ma_qs is sent as DBNull; comparisons with NULL are never true, so
            // the first test yields 1.
            cmdCheck.Parameters.Add("@ngay_ct", SqlDbType.VarChar).Value = (object)ngay_ct ?? DBNull.Value;
            cmdCheck.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = (object)ma_qs ?? DBNull.Value;
            cmdCheck.Parameters.Add("@user_id", SqlDbType.Int).Value = user_id;
            return System.Convert.ToInt32(StartUp.SysObj.ExcuteScalar(cmdCheck));
        }

        /// <summary>
        /// Each block runs only when its pick is non-null, so picking one side never clears the
        /// other. A blank t_tt or t_tt_nt becomes 0, since DBNull.ToString() is empty; the DateTime
        /// and string casts throw on DBNull. AcceptChanges at the end marks the row unchanged.
        /// </summary>
        private void setData()
        {
            if (this.drHd0 != null)
            {
                newDataTable.Rows[0]["stt_rec0"] = (string)this.drHd0["stt_rec"];
                newDataTable.Rows[0]["ngay_ct0"] = (DateTime)this.drHd0["ngay_ct"];
                newDataTable.Rows[0]["so_ct0"] = (string)this.drHd0["so_ct"];
                newDataTable.Rows[0]["ma_nt0"] = (string)this.drHd0["ma_nt"];
                newDataTable.Rows[0]["ma_kh0"] = (string)this.drHd0["ma_kh"];
                newDataTable.Rows[0]["t_tt_nt_0"] = (this.drHd0["t_tt"].ToString().Trim() == string.Empty ? 0 : (decimal)this.drHd0["t_tt"]);
            }
            if (this.drHd1 != null)
            {
                newDataTable.Rows[0]["stt_rec1"] = (string)this.drHd1["stt_rec"];
                newDataTable.Rows[0]["ngay_ct1"] = (DateTime)this.drHd1["ngay_ct"];
                newDataTable.Rows[0]["so_ct1"] = (string)this.drHd1["so_ct"];
                newDataTable.Rows[0]["ma_nt1"] = (string)this.drHd1["ma_nt"];
                newDataTable.Rows[0]["ma_kh1"] = (string)this.drHd1["ma_kh"];
                newDataTable.Rows[0]["t_tt_nt_1"] = (this.drHd1["t_tt"].ToString().Trim() == string.Empty ? 0 : (decimal)this.drHd1["t_tt"]);
                newDataTable.Rows[0]["t_tt_nt_11"] = (this.drHd1["t_tt_nt"].ToString().Trim() == string.Empty ? 0 : (decimal)this.drHd1["t_tt_nt"]);
            }
            newDataTable.AcceptChanges();
        }

        private void btnChonCt_Click(object sender, RoutedEventArgs e)
        {
            this.dttem.Rows.Clear();
            
            // The filter is passed to the constructor and also set on strFilter. On OK, drHd0 is
            // replaced by drRes even when that is null; Cancel keeps the previous pick.
            this.frmChon = new frmChonHD("tinh_trang_hddt in (2,3)");
            this.frmChon.strFilter = "tinh_trang_hddt in (2,3)";
            if (this.frmChon.ShowDialog() == true)
            {
                this.drHd0 = this.frmChon.drRes;
                this.setData();
                if (this.drHd0 != null)
                {
                    this.txtSoCt.Text = (string)this.drHd0["so_ct"];
                    this.txtNgayCt.Value = (DateTime)this.drHd0["ngay_ct"];
                }
            }
        }

        private void btnChonTt_Click(object sender, RoutedEventArgs e)
        {
            this.dttem.Rows.Clear();
            
            // The same flow as btnChonCt_Click with its own filter, filling drHd1, txtSoTt and
            // txtNgayTt.
            this.frmChon = new frmChonHD("tinh_trang_hddt = 0 and sd_hddt_yn = 1");
            this.frmChon.strFilter = "tinh_trang_hddt = 0 and sd_hddt_yn = 1";
            if (this.frmChon.ShowDialog() == true)
            {
                this.drHd1 = this.frmChon.drRes;
                this.setData();
                if (this.drHd1 != null)
                {
                    this.txtSoTt.Text = this.drHd1!=null?(string)this.drHd1["so_ct"]:string.Empty;
                    this.txtNgayTt.Value = (DateTime)this.drHd1["ngay_ct"];
                }
            }
        }
        /// <summary>
        /// Chuyển đổi Form Thêm mới -> Sửa đổi
        /// </summary>
        /// <param name="isEditMode"></param>
        public void EnableEditMode(bool isEditMode)
        {
            // Sets the flag on the IsInEditMode resource fetched in the constructor.
            FormInEditMode.IsEditMode = isEditMode;
        }
    }
}
