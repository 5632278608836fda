/*
 * A WPF dialog for adding or editing one row of the zc_cp_lk list: a code (field_name), two names,
 * a type, two account fields and an order number (stt). StartUp.sActionTask must be "Edit" or
 * "Add", and currRecord must be set to the grid record the dialog was opened from, before the
 * window loads. On load the fields are copied from that record. On OK the code is checked for
 * duplicates and ZCCT_PRINEFEN_F3_Update saves the row; the grid record is then updated in place
 * for Edit, or the browse grid is reloaded and the new row made active for Add.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using SmReport4;

namespace ZCCT_PRINEFEN
{
    public partial class NewFrm : FormFilter
    {
        /// <summary>
        /// Backing store for currRecord, so the opener can set or bind the source record. It
        /// defaults to null, and then the load step leaves every field blank.
        /// </summary>
        public static readonly DependencyProperty currRecordProperty =
            DependencyProperty.Register("currRecord", typeof(Infragistics.Windows.DataPresenter.DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));

        public Infragistics.Windows.DataPresenter.DataRecord currRecord
        {
            get { return (Infragistics.Windows.DataPresenter.DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }
        private EditModeBindingObject FormInEditMode;
        string ma_cv_old = string.Empty;
        string ma_cv_new = string.Empty;

        public NewFrm()
        {
            InitializeComponent();
            // FindResource throws if no resource has this key, so the XAML must define
            // "IsInEditMode".
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            BindingSysObj = StartupBase.SysObj;
        }

        private void ZCCT_PRINEFEN_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            try
            {
                switch (StartUp.sActionTask)
                {
                    case "Edit":
                        // Fields are copied only from a real data record with a bound row; any
                        // other record type leaves them blank. Grid cells supply field_name, name,
                        // tk and tk_du, while name2, loai and stt are read from the underlying
                        // DataRowView.
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        {
                            txtma_cv.Text = currRecord.Cells["field_name"].Value.ToString().Trim();
                            // Keeps the code as loaded so OK can tell whether the user changed it.
                            ma_cv_old = currRecord.Cells["field_name"].Value.ToString().Trim();
                            txtten_cv.Text = currRecord.Cells["name"].Value.ToString().Trim();
                            txtten_cv2.Text = (currRecord.DataItem as DataRowView)["name2"].ToString().Trim();
                            
                            tblLoaiHidden.Text = (currRecord.DataItem as DataRowView)["loai"].ToString().Trim();
                            txttk.Text=currRecord.Cells["tk"].Value.ToString().Trim();
                            txttk_du.Text=currRecord.Cells["tk_du"].Value.ToString().Trim();
                            txtstt.Text = (currRecord.DataItem as DataRowView)["stt"].ToString().Trim();
                        }
                        break;
                    case "Add":
                        // In Add mode the selected record serves as a template. Every field is
                        // prefilled, but ma_cv_old is not set, so the duplicate check always runs.
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        {
                            
                            txtma_cv.Text = currRecord.Cells["field_name"].Value.ToString().Trim();
                            txtten_cv.Text = currRecord.Cells["name"].Value.ToString().Trim();
                            txtten_cv2.Text = (currRecord.DataItem as DataRowView)["name2"].ToString().Trim();
                            tblLoaiHidden.Text = (currRecord.DataItem as DataRowView)["loai"].ToString().Trim();
                            txttk.Text = currRecord.Cells["tk"].Value.ToString().Trim();
                            txttk_du.Text = currRecord.Cells["tk_du"].Value.ToString().Trim();
                            txtstt.Text = (currRecord.DataItem as DataRowView)["stt"].ToString().Trim();
                        }
                        break;
                }
                txtma_cv.Focus();
            }
            catch (Exception ex)
            {
                // Any failure while copying, such as a missing column, is logged and the dialog
                // stays open.
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Returns true when one scalar count finds any zc_cp_lk row whose field_name matches the
        /// entered code under LIKE. A count of 1 gives true and 0 gives false.
        /// </summary>
        public bool CheckTrungMa()
        {
            int n = 0;
            SqlCommand cmd = new SqlCommand("Select count(1) From zc_cp_lk Where field_name like @field_name");
            cmd.Parameters.Add("@field_name", SqlDbType.VarChar).Value = txtma_cv.Text.Trim();
            n = Convert.ToInt32(StartupBase.SysObj.ExcuteScalar(cmd));
            if (n > 0)
            {
                return true;
            }
            else { return false; }
        }

        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                ma_cv_new = txtma_cv.Text.Trim(); 
              
                if (string.IsNullOrEmpty(txtma_cv.Text.Trim()))
                {
                    ExMessageBox.Show(4235, StartupBase.SysObj, "Chưa vào mã công việc!");
                    txtma_cv.Focus();
                    return;
                }

                // The duplicate check runs for every Add. For Edit it runs only when the code
                // differs from the loaded one, so an unchanged code is not reported as its own
                // duplicate.
                if (!StartUp.sActionTask.Equals("Edit") || ma_cv_old != ma_cv_new)
                {
                    if (CheckTrungMa())
                    {
                        ExMessageBox.Show(4230, StartupBase.SysObj, "Mã đã có!");
                        txtma_cv.Focus();
                        return;
                    }

                }

                // The arguments in the EXEC text are positional, so their order must match the
                // procedure's parameter list. Mode is 1 for Edit and 0 otherwise.
                SqlCommand cmd = new SqlCommand("Exec ZCCT_PRINEFEN_F3_Update @mode, @field_name, @field_name_old, @name, @name2, @loai, @tk, @tk_du, @stt");
                if (StartUp.sActionTask.Equals("Edit"))
                    cmd.Parameters.Add("@mode", SqlDbType.Int).Value = 1;
                else cmd.Parameters.Add("@mode", SqlDbType.Int).Value = 0;
                cmd.Parameters.Add("@field_name", SqlDbType.VarChar).Value = txtma_cv.Text.Trim();
                cmd.Parameters.Add("@field_name_old", SqlDbType.VarChar).Value = ma_cv_old;
                cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = txtten_cv.Text.Trim();
                cmd.Parameters.Add("@name2", SqlDbType.NVarChar).Value = txtten_cv2.Text.Trim();
                cmd.Parameters.Add("@loai", SqlDbType.VarChar).Value = tblLoaiHidden.Text.Trim();
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = txttk.Text.Trim();
                cmd.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = txttk_du.Text.Trim();
                // Convert.ToInt32 throws on an empty or non-numeric stt before anything is sent;
                // the catch below logs it and the dialog stays open.
                cmd.Parameters.Add("@stt", SqlDbType.Int).Value = Convert.ToInt32(txtstt.Text.Trim());
                StartupBase.SysObj.ExcuteNonQuery(cmd);
                // After an edit the grid record is updated in memory instead of being reloaded, so
                // the list shows the new values without another query.
                if (StartUp.sActionTask.Equals("Edit"))
                {
                    currRecord.Cells["field_name"].Value = txtma_cv.Text.Trim();
                    currRecord.Cells["name"].Value = txtten_cv.Text.Trim();
                    currRecord.Cells["loai"].Value = tblLoaiHidden.Text.Trim();
                    currRecord.Cells["tk"].Value = txttk.Text.Trim();
                    currRecord.Cells["tk_du"].Value = txttk_du.Text.Trim();
                    (currRecord.DataItem as DataRowView)["name2"] = txtten_cv2.Text.Trim();
                    (currRecord.DataItem as DataRowView)["stt"] = Convert.ToInt32(txtstt.Text.Trim());

                }
                // After an add, the whole list is reloaded from ZCCT_PRINEFEN_F3, rebound to the
                // browse grid and sorted by stt.
                if (StartUp.sActionTask.Equals("Add"))
                {
                    cmd = new SqlCommand(("Exec ZCCT_PRINEFEN_F3"));
                    DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                    FrmCOVVTH3.oBrowseF3.frmBrw.oBrowse.DataSource = dt.DefaultView;
                    FrmCOVVTH3.oBrowseF3.ObrowseView.Sort = "stt";
                    // Quotes are doubled because DataTable.Select parses the text as a filter
                    // expression; for example, O'K becomes field_name = 'O''K'.
                    DataRow[] dr = dt.Select("field_name = '" + txtma_cv.Text.Trim().Replace("'", "''") + "'");
                    if (dr.Length > 0)
                    {
                        DataRow rec = dr[0];
                        // Activating the new row is queued at Background priority so it runs after
                        // the grid has handled the new data source.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            FrmCOVVTH3.oBrowseF3.frmBrw.oBrowse.ActiveDataItem = rec;
                        }));
                    }
                }
                // The dialog closes only after a successful save; each early return and each
                // caught exception leaves it open.
                this.Close();

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        private void txtloai_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtloai.Text.ToString().Trim()))
            {
                // An empty type box is reset to "0" when it loses focus.
                txtloai.Text = "0";
                
            }
        }


    }
}
