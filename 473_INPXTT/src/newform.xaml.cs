/*
 * A detail form that links an original delivery document to a replacement one, working on a single
 * row loaded for the current action (add, edit or view). The two pick buttons open a chooser,
 * store the chosen rows in drHd0 and drHd1, and setData copies their fields into the working row.
 * OK runs CheckValid, which requires both numbers and asks the check_hdtt stored procedure whether
 * the pair is acceptable, then saveData stamps audit fields and inserts or updates through
 * LordeVik.ListFunc. After an insert the whole browse grid is reloaded and rebound; after an
 * update only the selected browse record is patched in place. Edit mode depends on OldRow, a
 * snapshot taken on load, both for the update key values and for the stored-procedure fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;

namespace INPXTT
{
    public partial class newForm : FormList
    {
        /// <summary>
        /// drHd0 holds the chosen original document and drHd1 the chosen replacement; each stays
        /// null until its chooser returns OK during this session.
        /// </summary>
        DataRow drHd0, drHd1;

        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Snapshot of the loaded table in Edit mode, taken before any picks change the working
        /// row; it supplies the old values for the keyed update and the stt_rec fallbacks in
        /// CheckValid.
        /// </summary>
        DataTable OldRow = null;
        frmChonHD frmChon;
        private JalroTra.EditModeBindingObject FormInEditMode;
        public static readonly DependencyProperty currRecordProperty = DependencyProperty.Register("currRecord", typeof(DataRecord), typeof(newForm), new UIPropertyMetadata(null));
        /// <summary>
        /// The browse record this form works on; saveData in Edit mode writes the saved values back
        /// into its cells.
        /// </summary>
        public DataRecord currRecord
        {
            get { return (DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }

        public newForm()
        {            
            InitializeComponent();
            Title = StartUp.titleall;
            FormInEditMode = (JalroTra.EditModeBindingObject)FindResource("IsInEditMode");
            // Uses the active browse record when it is a real row (Index not -1); otherwise it
            // takes the first record of the inner browse grid and makes that active. With no
            // records at all, currRecord stays null.
            if (StartUp.oBrowse.ActiveRecord != null && ((DataRecord)StartUp.oBrowse.ActiveRecord).Index != -1)
            {
                currRecord = (DataRecord)StartUp.oBrowse.ActiveRecord;
            }
            else
            {
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
        }

        /// <summary>
        /// The chooser lists only documents whose tinh_trang_hddt is 2 or 3; on OK the choice is
        /// copied into the row and its number and date are shown.
        /// </summary>
        private void btnChonCt_Click(object sender, RoutedEventArgs e)
        {
            frmChon = new frmChonHD(false);
            frmChon.strFilter = "tinh_trang_hddt in (2,3)";
            if (frmChon.ShowDialog() == true)
            {
                drHd0 = frmChon.drRes;
                setData();
                if (drHd0 != null)
                {
                    txtSoCt.Text = (string)drHd0["so_ct"];
                    txtNgayCt.Value = (DateTime)drHd0["ngay_ct"];
                }
            }
        }
        /// <summary>
        /// Same flow for the replacement, limited to documents with tinh_trang_hddt 0 and
        /// sd_hddt_yn 1.
        /// </summary>
        private void btnChonTt_Click(object sender, RoutedEventArgs e)
        {
            frmChon = new frmChonHD(true);
            frmChon.strFilter = "tinh_trang_hddt = 0 and sd_hddt_yn = 1";
            if (frmChon.ShowDialog() == true)
            {
                drHd1 = frmChon.drRes;
                setData();
                if (drHd1 != null)
                {
                    txtSoTt.Text = drHd1 != null ? (string)drHd1["so_ct"] : string.Empty;
                    txtNgayTt.Value = (DateTime)drHd1["ngay_ct"];
                }
            }
        }

        /// <summary>
        /// Toggles the IsInEditMode resource object fetched in the constructor.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every action loads through StartUp.GetRow; Add then appends a blank row
                // prefilled with the unit and document code chosen in the filter form, and View
                // reduces the confirm bar to a single OK button.
                switch (StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.Add:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow nrow = newDataTable.NewRow();
                        nrow["ma_dvcs"] = StartUp.M_DVCS;
                        nrow["ma_ct"] = StartUp.MA_CT;
                        newDataTable.Rows.Add(nrow);
                        break;
                    case SmDefine.ActionTask.Edit:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // The copy is taken only when a row exists, so an empty result leaves
                        // OldRow null.
                        if (newDataTable.Rows.Count > 0) OldRow = newDataTable.Copy();
                        break;
                    case SmDefine.ActionTask.View:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        GrdDetail.ButtonType = ConfirmButtonType.Ok;
                        break;
                }
                GrdDetail.DataContext = newDataTable;
            }
            catch (Exception ex)
            {
                // On failure the message is shown and DataContext is never set.
                MessageBox.Show(ex.Message);
            }

            if (StartUp.currActionTask == SmDefine.ActionTask.Add || StartUp.currActionTask == SmDefine.ActionTask.Edit)
                btnChonCt.Focus();

        }

        /// <summary>
        /// In View mode OK only closes. Otherwise a failed check keeps the form open; after a save
        /// the action is reset to None before closing.
        /// </summary>
        private void GrdDetail_OnOk(object sender, RoutedEventArgs e)
        {            
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                Close();
                return;
            }

            if (CheckValid())
            {
                saveData();
                StartUp.currActionTask = SmDefine.ActionTask.None;
                Close();
            }

        }
        /// <summary>
        /// Audit fields date, time, user_id and user_name are stamped on every save from the first
        /// row of UserInfo; time is stored as HH:mm:ss text.
        /// </summary>
        private void saveData()
        {
            int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            String user_name = JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            DateTime widate = DateTime.Now;
            newDataTable.Rows[0]["date"] = widate.Date;
            newDataTable.Rows[0]["time"] = widate.ToString("HH:mm:ss");
            newDataTable.Rows[0]["user_id"] = user_id;
            newDataTable.Rows[0]["user_name"] = user_name;
                        
            switch (StartUp.currActionTask)
            {
                case SmDefine.ActionTask.Add:
                    // The key and both linked stt_rec values are published to StartUp before the
                    // insert.
                    StartUp._valrec = newDataTable.Rows[0][StartUp.SqlTableKey].ToString();
                    StartUp._rec0 = newDataTable.Rows[0]["stt_rec0"].ToString().Trim();
                    StartUp._rec1 = newDataTable.Rows[0]["stt_rec1"].ToString().Trim();

                    // The creation stamps (date0, time0, user_id0, user_name0) are written only
                    // when adding, so later edits keep them.
                    newDataTable.Rows[0]["date0"] = widate.Date;
                    newDataTable.Rows[0]["time0"] = widate.ToString("HH:mm:ss");
                    newDataTable.Rows[0]["user_id0"] = user_id;
                    newDataTable.Rows[0]["user_name0"] = user_name;

                    // The id column is dropped before writing so that it is not sent with the row.
                    if (newDataTable.Columns.Contains("id")) newDataTable.Columns.Remove("id");
                    LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
                    // After the insert the browse data is re-read with StartUp.cmd and rebound to
                    // the grid.
                    StartUp.dt = Sql.ExcuteReader(StartUp.cmd).Tables[0];
                    (StartUp.oBrowse.DataGrid).DataSource = StartUp.dt.DefaultView;
                    break;
                case SmDefine.ActionTask.Edit:
                    // This accepts the stamped values on the row before the keyed update, which
                    // takes OldRow's first row as the old values.
                    newDataTable.AcceptChanges();
                    if (newDataTable.Columns.Contains("id")) newDataTable.Columns.Remove("id");
                    LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                    StartUp.dt = Sql.ExcuteReader(StartUp.cmd).Tables[0];

                    // Browse columns are taken from strBrowse by keeping the part before each
                    // colon, so "so_ct:100;ngay_ct:80" becomes so_ct and ngay_ct; each one except
                    // id and stt is copied from the saved row into currRecord, so the grid shows
                    // the changes without being rebound.
                    string[] cols, cols2;
                    cols = StartUp.strBrowse.Split(';');
                    cols = (from x in cols
                            select x== "" ? x : ((string)x).Split(':')[0]).ToArray();
                    string temp = string.Join(";", cols);
                    cols2 = temp.Split(';');
                    foreach (string x in cols2)
                        if (!x.Equals("id") && !x.Equals("stt")) currRecord.Cells[x].Value = newDataTable.Rows[0][x];
                    break;
            }
        }

        /// <summary>
        /// Both numbers must be filled first, and each failure focuses the button that chooses the
        /// field at fault.
        /// </summary>
        private bool CheckValid()
        {
            if (string.IsNullOrEmpty(txtSoCt.Text))
            {
                ExMessageBox.Show(70, "Chưa vào số phiếu xuất!", MessageBoxButton.OK, MessageBoxImage.Information);
                btnChonCt.Focus();
                return false;
            }
            else if (string.IsNullOrEmpty(txtSoTt.Text))
            {
                ExMessageBox.Show(75, "Chưa vào số phiếu xuất thay thế!", MessageBoxButton.OK, MessageBoxImage.Information);
                btnChonTt.Focus();
                return false;
            }

            SqlCommand cmd = new SqlCommand("check_hdtt");
            cmd.CommandType = CommandType.StoredProcedure;
            // In Add mode the old stt_rec values are sent as empty strings; a side not re-picked
            // during an edit falls back to the value stored in OldRow, and @add carries 1 for Add
            // and 0 otherwise.
            cmd.Parameters.Add("@stt_rec_hd00", SqlDbType.Char).Value = StartUp.currActionTask == SmDefine.ActionTask.Add ? string.Empty : (string)OldRow.Rows[0]["stt_rec0"];
            cmd.Parameters.Add("@stt_rec_hd0", SqlDbType.Char).Value = drHd0 != null ? (string)drHd0["stt_rec"] : (string)OldRow.Rows[0]["stt_rec0"];
            cmd.Parameters.Add("@stt_rec_hd01", SqlDbType.Char).Value = StartUp.currActionTask == SmDefine.ActionTask.Add ? string.Empty : (string)OldRow.Rows[0]["stt_rec1"];
            cmd.Parameters.Add("@stt_rec_hd1", SqlDbType.Char).Value = drHd1 != null ? (string)drHd1["stt_rec"] : (string)OldRow.Rows[0]["stt_rec1"] ;
            cmd.Parameters.Add("@add", SqlDbType.TinyInt).Value = StartUp.currActionTask == SmDefine.ActionTask.Add ? 1 : 0;
            cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartUp.MA_CT;

            DataTable dt = Sql.ExcuteReader(cmd).Tables[0];
            // Result codes 0 and 2 reject the original choice and 1 and 3 reject the replacement;
            // any other value, or no rows at all, lets the save go ahead.
            if (dt.Rows.Count > 0)
            {
                if (dt.Rows[0][0].ToString().Equals("0"))
                {
                    ExMessageBox.Show(80, "Số phiếu xuất đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Information);
                    btnChonCt.Focus();
                    return false;
                }
                if (dt.Rows[0][0].ToString().Equals("1"))
                {                 
                    ExMessageBox.Show(85, "Số phiếu xuất thay thế đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Information);
                    btnChonTt.Focus();
                    return false;
                }
                if (dt.Rows[0][0].ToString().Equals("2"))
                {
                    ExMessageBox.Show(90, "\"phiếu xuất gốc\" phải là hđđt đã xác thực, hoặc là hddt điều chỉnh!", MessageBoxButton.OK, MessageBoxImage.Information);
                    btnChonCt.Focus();
                    return false;
                }
                if (dt.Rows[0][0].ToString().Equals("3"))
                {
                    ExMessageBox.Show(95, "\"phiếu xuất thay thế\" phải là hđđt chưa xác thực, hoặc là hddt chưa điều chỉnh!", MessageBoxButton.OK, MessageBoxImage.Information);
                    btnChonTt.Focus();
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Needs newDataTable to hold a row. The original's identity fields go to the columns
        /// ending in 0, and the replacement's go to those ending in 1, along with its totals and
        /// its lenhdd fields.
        /// </summary>
        private void setData()
        {
            if (drHd0!= null)
            {
                newDataTable.Rows[0]["stt_rec0"] = drHd0["stt_rec"];
                newDataTable.Rows[0]["ngay_ct0"] = drHd0["ngay_ct"];
                newDataTable.Rows[0]["so_ct0"] = drHd0["so_ct"];
                newDataTable.Rows[0]["ma_qs0"] = drHd0["ma_qs"];
                newDataTable.Rows[0]["ma_nt0"] = drHd0["ma_nt"];
            }
            if (drHd1 != null)
            {
                newDataTable.Rows[0]["stt_rec1"] = drHd1["stt_rec"];
                newDataTable.Rows[0]["ngay_ct1"] = drHd1["ngay_ct"];
                newDataTable.Rows[0]["so_ct1"] = drHd1["so_ct"];
                newDataTable.Rows[0]["ma_qs1"] = drHd1["ma_qs"];
                newDataTable.Rows[0]["ma_nt1"] = drHd1["ma_nt"];

                newDataTable.Rows[0]["t_tien_nt2_1"] = drHd1["t_tien_nt2"];
                newDataTable.Rows[0]["t_tien2_1"] = drHd1["t_tien2"];

                newDataTable.Rows[0]["so_lenhdd"] = drHd1["so_lenhdd"];
                newDataTable.Rows[0]["nvc_lenhdd"] = drHd1["nvc_lenhdd"];
                newDataTable.Rows[0]["tenkho_x_lenhdd"] = drHd1["tenkho_x_lenhdd"];
                newDataTable.Rows[0]["tenkho_n_lenhdd"] = drHd1["tenkho_n_lenhdd"];
            }
            // Accepting here leaves the row in an unchanged state, with the picked values as its
            // current values.
            newDataTable.AcceptChanges();
        }

    }
}
