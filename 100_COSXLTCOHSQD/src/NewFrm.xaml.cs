/*
 * Edits one row of the [cosxlt-dmhssp] table, keyed by nam and ma_sp and carrying a ma_sp0 value
 * plus twelve he_so values. The constructor picks the record to work on from StartUp.oBrowse, and
 * Form_Loaded fills the inputs from it according to StartUp.currActionTask. The OK handler
 * validates the input, checks ma_sp for duplicates through Check_Ma_SP and runs a parameterized
 * UPDATE (Edit) or INSERT (Add and Copy). After a successful write it copies the saved values into
 * the grid record or into StartUp.dt, then closes the window. The two lost-focus handlers fill the
 * name labels from each lookup box's RowResult, choosing the column by M_LAN.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Input;
using LorlaNor;
using LordeVik;
using SmDefine;
using Infragistics.Windows.DataPresenter;
using System.Windows.Threading;

namespace COSXLT.COHSQD
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : Form
    {

        
        /// <summary>
        /// Object taken from the XAML resource "IsInEditMode"; EnableEditMode writes to it, so it
        /// must be fetched in the constructor before that method can be used.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Backing dependency property for currRecord, with a default of null, so bindings in the
        /// XAML can follow the record being edited.
        /// </summary>
        public static readonly DependencyProperty currRecordProperty = DependencyProperty.Register("currRecord", typeof(DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));
        /// <summary>
        /// Grid record the form reads from in Edit and Copy and writes back to after a successful
        /// update. It stays null when StartUp.dt has no rows, and then Edit and Copy leave the
        /// inputs empty.
        /// </summary>
        public DataRecord currRecord
        {
            get { return (DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }

        /// <summary>
        /// Trimmed ma_sp as loaded in Edit mode. It serves both as the WHERE key of the UPDATE and
        /// as the baseline for deciding whether the duplicate check is needed.
        /// </summary>
        private string ma_sp_old = string.Empty;
        private string ma_sp0_old = string.Empty;
        /// <summary>
        /// Language option read in Form_Loaded. "V" selects the ten_vt column for the name labels;
        /// any other value, including the empty default, selects ten_vt2.
        /// </summary>
        private string M_LAN = string.Empty;

        public bool IsChanged = false;
        

        public NewFrm()       
        {
            // InitializeComponent must run first, because FindResource on the next line needs the
            // XAML resources to be loaded.
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            BindingSysObj = StartupBase.SysObj;

            // With no rows in StartUp.dt, currRecord is left null.
            if (StartUp.dt.Rows.Count > 0)
            {
                // Prefers the browser's active record. An Index of -1 is treated like no
                // selection.
                if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
                {
                    currRecord = StartUp.oBrowse.ActiveRecord;
                }
                else
                {
                    // Falls back to the first record of the inner browse grid and also makes it
                    // active there, so the grid selection matches the record being edited.
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
        }

        //Loaded
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Must be read before the Edit and Copy branches below, because they call the
            // lost-focus handlers, which depend on M_LAN.
            M_LAN = BindingSysObj.GetOption("M_LAN").ToString();

            // Builds one numeric mask with two decimals from the length that
            // ListFunc.GetLengthColumn reports for he_so01. For example, a reported length of 10
            // gives "{double:8.2}", which is then shared by all twelve txtthang inputs.
            DataTable dtt = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, "cosxlt-dmhssp");
            string Mask = "{double:" + (ListFunc.GetLengthColumn(dtt, "he_so01")-2) + ".2}";
            txtthang12.Mask = txtthang11.Mask = txtthang10.Mask = txtthang9.Mask= txtthang8.Mask= txtthang7.Mask = txtthang6.Mask = txtthang5.Mask = txtthang4.Mask = txtthang3.Mask = txtthang2.Mask = txtthang1.Mask = Mask;

            //Load Icon
            SysFunc.LoadIcon(this);

            try
            {
                // Add leaves every input at its XAML default and only focuses the first box. Edit
                // and Copy load the current record, and only when it exists, has a DataItem and is
                // a plain data row.
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Add ://Add
                        txtMaSanPham.IsFocus = true;
                        break;
                    case ActionTask.Edit ://Edit
                        if (currRecord != null)
                        {
                            if (currRecord.DataItem != null)
                            {
                                if (currRecord.RecordType == RecordType.DataRecord)
                                {

                                    // ma_sp is trimmed before it is kept in ma_sp_old. The
                                    // comparison in the OK handler also trims, so trailing blanks
                                    // alone do not count as a key change.
                                    ma_sp_old = txtMaSanPham.Text = (currRecord.Cells["ma_sp"].Value).ToString().Trim();
                                    ma_sp0_old = txtMaSPChuan.Text = (currRecord.Cells["ma_sp0"].Value).ToString();

                                    // he_so01 to he_so12 map one to one onto txtthang1 to
                                    // txtthang12; the OK handler writes them back in the same
                                    // order.
                                    txtthang1.Value= currRecord.Cells["he_so01"].Value;
                                    txtthang2.Value = currRecord.Cells["he_so02"].Value;
                                    txtthang3.Value = currRecord.Cells["he_so03"].Value;
                                    txtthang4.Value = currRecord.Cells["he_so04"].Value;
                                    txtthang5.Value = currRecord.Cells["he_so05"].Value;
                                    txtthang6.Value = currRecord.Cells["he_so06"].Value;
                                    txtthang7.Value = currRecord.Cells["he_so07"].Value;
                                    txtthang8.Value = currRecord.Cells["he_so08"].Value;
                                    txtthang9.Value = currRecord.Cells["he_so09"].Value;
                                    txtthang10.Value = currRecord.Cells["he_so10"].Value;
                                    txtthang11.Value = currRecord.Cells["he_so11"].Value;
                                    txtthang12.Value = currRecord.Cells["he_so12"].Value;

                                    // Each lost-focus handler is called directly, right after its
                                    // box's SearchInit, so the name label is shown without the
                                    // user leaving the box. The handlers ignore sender and e, so
                                    // passing null is allowed.
                                    txtMaSanPham.SearchInit();
                                    txtMaSanPham_PreviewLostFocus(null, null);
                                    txtMaSPChuan.SearchInit();
                                    txtMaSPChuan_PreviewLostFocus(null, null);

                                    //setFocus
                                    txtMaSanPham.IsFocus = true;
                                }
                            }
                        }
                        break;
                    case ActionTask.Copy ://Copy
                        if (currRecord != null)
                        {
                            if (currRecord.DataItem != null)
                            {
                                if (currRecord.RecordType == RecordType.DataRecord)
                                {
                                    // Copy does not set ma_sp_old. It saves through the Add path,
                                    // so an unchanged ma_sp in the same nam fails the duplicate
                                    // check there. For example, copying "A" gives Check_Ma_SP("A")
                                    // true and message 2935.
                                    txtMaSanPham.Text = (currRecord.Cells["ma_sp"].Value).ToString();
                                    txtMaSPChuan.Text = (currRecord.Cells["ma_sp0"].Value).ToString();
                                    
                                    txtthang1.Value = currRecord.Cells["he_so01"].Value;
                                    txtthang2.Value = currRecord.Cells["he_so02"].Value;
                                    txtthang3.Value = currRecord.Cells["he_so03"].Value;
                                    txtthang4.Value = currRecord.Cells["he_so04"].Value;
                                    txtthang5.Value = currRecord.Cells["he_so05"].Value;
                                    txtthang6.Value = currRecord.Cells["he_so06"].Value;
                                    txtthang7.Value = currRecord.Cells["he_so07"].Value;
                                    txtthang8.Value = currRecord.Cells["he_so08"].Value;
                                    txtthang9.Value = currRecord.Cells["he_so09"].Value;
                                    txtthang10.Value = currRecord.Cells["he_so10"].Value;
                                    txtthang11.Value = currRecord.Cells["he_so11"].Value;
                                    txtthang12.Value = currRecord.Cells["he_so12"].Value;

                                    txtMaSanPham.SearchInit();
                                    txtMaSanPham_PreviewLostFocus(null, null);
                                    txtMaSPChuan.SearchInit();
                                    txtMaSPChuan_PreviewLostFocus(null, null);


                                    //setFocus
                                    txtMaSanPham.IsFocus = true;
                                }
                            }
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                // Any exception while loading is shown as a plain message, and the window stays
                // open.
                MessageBox.Show(ex.Message);
            }
        }

        public void EnableEditMode(bool isEditMode)
        {
            // Writes the flag to the shared resource object, so XAML elements bound to
            // "IsInEditMode" can react to it.
            FormInEditMode.IsEditMode = isEditMode;
        }

        //Action Save
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            // Save flow: finish the pending lookup, validate, branch on the action, write to the
            // database, mirror the change into the grid data, then close.
            try
            {
                //Process Data
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    // When focus is still inside an autocomplete box, its parent control's
                    // lost-focus check runs first. If that check fails, the save is abandoned so
                    // an unresolved lookup is never saved.
                    TextBoxAutoComplete txtctl = Keyboard.FocusedElement as TextBoxAutoComplete;
                    if (txtctl.ParentControl != null)
                    {
                        if (!txtctl.ParentControl.CheckLostFocus())
                        {
                            return;
                        }
                    }
                }

                if (IsValid() == true)
                {
                    bool blnKQ = false;
                    // Copy jumps to the Add case, so a copied record is always inserted as a new
                    // row.
                    switch (StartUp.currActionTask)
                    {                  
                        case ActionTask.Copy:
                            goto case ActionTask.Add;
                        // tontai becomes true only when ma_sp is unchanged or the new ma_sp is not
                        // yet used in this nam. Otherwise a message is shown, focus returns to the
                        // box, and the window stays open.
                        case ActionTask.Edit: //Edit
                            {
                                bool tontai;

                                tontai = false;
                                if (txtMaSanPham.Text.Trim() != ma_sp_old.Trim())
                                {
                                    if (Check_Ma_SP(txtMaSanPham.Text) == true)
                                    {
                                        tontai = false;
                                        ExMessageBox.Show(2930, StartupBase.SysObj, "Mã sản phẩm này đã có!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                                        txtMaSanPham.IsFocus = true;
                                    }
                                    else
                                    {
                                        tontai = true;
                                    }
                                }
                                else
                                {
                                    tontai = true;
                                }

                                if (tontai == true)
                                {
                                    // Every column that is set, including ma_sp itself, comes from
                                    // the inputs. The row is found by its old key, so ma_sp can be
                                    // renamed.
                                    string strcmd = "Update [cosxlt-dmhssp] Set ";
                                    strcmd += "ma_sp = @ma_sp, ";
                                    strcmd += "ma_sp0 = @ma_sp0, ";
                                    strcmd += "he_so01 = @he_so01, ";
                                    strcmd += "he_so02 = @he_so02, ";
                                    strcmd += "he_so03 = @he_so03, ";
                                    strcmd += "he_so04 = @he_so04, ";
                                    strcmd += "he_so05 = @he_so05, ";
                                    strcmd += "he_so06 = @he_so06, ";
                                    strcmd += "he_so07 = @he_so07, ";
                                    strcmd += "he_so08 = @he_so08, ";
                                    strcmd += "he_so09 = @he_so09, ";
                                    strcmd += "he_so10 = @he_so10, ";
                                    strcmd += "he_so11 = @he_so11, ";
                                    strcmd += "he_so12 = @he_so12, ";

                                    strcmd += "date2 = @date2, ";
                                    strcmd += "time2 = @time2, ";
                                    strcmd += "user_id2 = @user_id2 ";
                                    // Both nam and the loaded ma_sp are needed to pick the row.
                                    // For example, renaming "A" to "B" in year 2024 updates the
                                    // row with nam = 2024 and ma_sp = 'A'.
                                    strcmd += " WHERE nam = @nam and ma_sp = @ma_sp_old";

                                    SqlCommand sqlcmd = new SqlCommand();
                                    sqlcmd.CommandText = strcmd;

                                    sqlcmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = txtMaSanPham.Text.Trim();
                                    sqlcmd.Parameters.Add("@ma_sp0", SqlDbType.VarChar).Value = txtMaSPChuan.Text.Trim();
                                    sqlcmd.Parameters.Add("@he_so01", SqlDbType.Decimal).Value = txtthang1.Value;
                                    sqlcmd.Parameters.Add("@he_so02", SqlDbType.Decimal).Value = txtthang2.Value;
                                    sqlcmd.Parameters.Add("@he_so03", SqlDbType.Decimal).Value = txtthang3.Value;
                                    sqlcmd.Parameters.Add("@he_so04", SqlDbType.Decimal).Value = txtthang4.Value;
                                    sqlcmd.Parameters.Add("@he_so05", SqlDbType.Decimal).Value = txtthang5.Value;
                                    sqlcmd.Parameters.Add("@he_so06", SqlDbType.Decimal).Value = txtthang6.Value;
                                    sqlcmd.Parameters.Add("@he_so07", SqlDbType.Decimal).Value = txtthang7.Value;
                                    sqlcmd.Parameters.Add("@he_so08", SqlDbType.Decimal).Value = txtthang8.Value;
                                    sqlcmd.Parameters.Add("@he_so09", SqlDbType.Decimal).Value = txtthang9.Value;
                                    sqlcmd.Parameters.Add("@he_so10", SqlDbType.Decimal).Value = txtthang10.Value;
                                    sqlcmd.Parameters.Add("@he_so11", SqlDbType.Decimal).Value = txtthang11.Value;
                                    sqlcmd.Parameters.Add("@he_so12", SqlDbType.Decimal).Value = txtthang12.Value;


                                    // date2 holds only the date part (midnight), while time2 holds
                                    // the clock time as text. For example, 14:05:09 becomes
                                    // "14:05:09".
                                    sqlcmd.Parameters.Add("@date2", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                    sqlcmd.Parameters.Add("@time2", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                    sqlcmd.Parameters.Add("@user_id2", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();

                                    // The key uses StartUp.nam, not a value from the record, so
                                    // only rows of the current nam can match.
                                    sqlcmd.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.nam;
                                    sqlcmd.Parameters.Add("@ma_sp_old", SqlDbType.VarChar).Value = ma_sp_old;

                                    //Execute
                                    if (BindingSysObj.ExcuteNonQuery(sqlcmd) > 0)
                                    {
                                        // The grid cells are updated only when the UPDATE reports
                                        // at least one affected row. The grid then shows the new
                                        // values without a reload.
                                        currRecord.Cells["ma_sp"].Value = txtMaSanPham.Text.Trim();
                                        currRecord.Cells["ma_sp0"].Value = txtMaSPChuan.Text.Trim();

                                        // ten_sp is taken from the label, so it follows whichever
                                        // of ten_vt or ten_vt2 M_LAN selected.
                                        currRecord.Cells["ten_sp"].Value = lbTenSP.Text.Trim();

                                        currRecord.Cells["he_so01"].Value = txtthang1.Value;
                                        currRecord.Cells["he_so02"].Value = txtthang2.Value;
                                        currRecord.Cells["he_so03"].Value = txtthang3.Value;
                                        currRecord.Cells["he_so04"].Value = txtthang4.Value;
                                        currRecord.Cells["he_so05"].Value = txtthang5.Value;
                                        currRecord.Cells["he_so06"].Value = txtthang6.Value;
                                        currRecord.Cells["he_so07"].Value = txtthang7.Value;
                                        currRecord.Cells["he_so08"].Value = txtthang8.Value;
                                        currRecord.Cells["he_so09"].Value = txtthang9.Value;
                                        currRecord.Cells["he_so10"].Value = txtthang10.Value;
                                        currRecord.Cells["he_so11"].Value = txtthang11.Value;
                                        currRecord.Cells["he_so12"].Value = txtthang12.Value;

                                        blnKQ = true;
                                    }
                                    // The window closes after any attempted update, even when no
                                    // row was affected; it stays open only when the duplicate
                                    // check fails.
                                    Close();
                                }

                            }
                            break;

                        case ActionTask.Add: //Add

                            // The new key is checked for duplicates in the current nam before the
                            // insert. On a duplicate, message 2935 is shown and the window stays
                            // open.
                            if (Check_Ma_SP(txtMaSanPham.Text) == true)
                            {
                                ExMessageBox.Show(2935, StartupBase.SysObj, "Mã sản phẩm đã có!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                                txtMaSanPham.IsFocus = true;
                            }
                            else
                            {


                                // The INSERT fills both the creation stamps (date0, time0,
                                // user_id0) and the change stamps (date2, time2, user_id2) with
                                // the same values.
                                string strcmd = "Insert into [cosxlt-dmhssp](nam,ma_sp,ma_sp0,he_so01,he_so02,he_so03,he_so04,he_so05,he_so06,he_so07,he_so08,he_so09,he_so10,he_so11,he_so12,date0,time0,user_id0,date2,time2,user_id2) ";
                                strcmd += "VALUES ";
                                strcmd += "(@nam, @ma_sp, @ma_sp0, @he_so01, @he_so02, @he_so03, @he_so04, @he_so05, @he_so06, @he_so07, @he_so08, @he_so09, @he_so10, @he_so11, @he_so12, @date0, @time0, @user_id0, @date2, @time2, @user_id2)";

                                SqlCommand sqlcmd = new SqlCommand();
                                sqlcmd.CommandText = strcmd;

                                sqlcmd.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.nam;
                                sqlcmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = txtMaSanPham.Text.Trim() ;
                                sqlcmd.Parameters.Add("@ma_sp0", SqlDbType.VarChar).Value = txtMaSPChuan.Text.Trim();
                                sqlcmd.Parameters.Add("@he_so01", SqlDbType.Decimal).Value = txtthang1.Value;
                                sqlcmd.Parameters.Add("@he_so02", SqlDbType.Decimal).Value = txtthang2.Value;
                                sqlcmd.Parameters.Add("@he_so03", SqlDbType.Decimal).Value = txtthang3.Value;
                                sqlcmd.Parameters.Add("@he_so04", SqlDbType.Decimal).Value = txtthang4.Value;
                                sqlcmd.Parameters.Add("@he_so05", SqlDbType.Decimal).Value = txtthang5.Value;
                                sqlcmd.Parameters.Add("@he_so06", SqlDbType.Decimal).Value = txtthang6.Value;
                                sqlcmd.Parameters.Add("@he_so07", SqlDbType.Decimal).Value = txtthang7.Value;
                                sqlcmd.Parameters.Add("@he_so08", SqlDbType.Decimal).Value = txtthang8.Value;
                                sqlcmd.Parameters.Add("@he_so09", SqlDbType.Decimal).Value = txtthang9.Value;
                                sqlcmd.Parameters.Add("@he_so10", SqlDbType.Decimal).Value = txtthang10.Value;
                                sqlcmd.Parameters.Add("@he_so11", SqlDbType.Decimal).Value = txtthang11.Value;
                                sqlcmd.Parameters.Add("@he_so12", SqlDbType.Decimal).Value = txtthang12.Value;


                                sqlcmd.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                sqlcmd.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                sqlcmd.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();

                                sqlcmd.Parameters.Add("@date2", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                sqlcmd.Parameters.Add("@time2", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                sqlcmd.Parameters.Add("@user_id2", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();

                               



                                // The local StartUp.dt is extended only after the database insert
                                // succeeds, so the two stay in step.
                                if (BindingSysObj.ExcuteNonQuery(sqlcmd) > 0)
                                {

                                    // The new row is built with the columns the grid shows,
                                    // including name columns that are not stored in
                                    // [cosxlt-dmhssp]. These come from the lookup RowResults and
                                    // are left unset when a lookup found nothing.
                                    DataRow newRow = StartUp.dt.NewRow();
                                    newRow["nam"] = StartUp.nam;
                                    newRow["ma_sp"] = txtMaSanPham.Text.Trim();
                                    newRow["ma_sp0"] = txtMaSPChuan.Text.Trim();

                                    if (txtMaSanPham.RowResult != null)
                                    {
                                        // ten_sp and ten_sp2 come from ten_vt and ten_vt2 of the
                                        // ma_sp lookup. ten_sp0 only ever gets ten_vt.
                                        newRow["ten_sp"] = txtMaSanPham.RowResult["ten_vt"].ToString().Trim();
                                        newRow["ten_sp2"] = txtMaSanPham.RowResult["ten_vt2"].ToString().Trim();
                                    }
                                    if (txtMaSPChuan.RowResult != null)
                                    {
                                        newRow["ten_sp0"] = txtMaSPChuan.RowResult["ten_vt"].ToString().Trim();
                                    }

                                    newRow["he_so01"] = txtthang1.Value;
                                    newRow["he_so02"] = txtthang2.Value;
                                    newRow["he_so03"] = txtthang3.Value;
                                    newRow["he_so04"] = txtthang4.Value;
                                    newRow["he_so05"] = txtthang5.Value;
                                    newRow["he_so06"] = txtthang6.Value;
                                    newRow["he_so07"] = txtthang7.Value;
                                    newRow["he_so08"] = txtthang8.Value;
                                    newRow["he_so09"] = txtthang9.Value;
                                    newRow["he_so10"] = txtthang10.Value;
                                    newRow["he_so11"] = txtthang11.Value;
                                    newRow["he_so12"] = txtthang12.Value;

                                    newRow["date2"] = newRow["date0"] = DateTime.Now.Date;
                                    newRow["time2"] = newRow["time0"] = DateTime.Now.Date;
                                    newRow["user_id2"] = newRow["user_id0"] = StartUp.M_User_Id;      

                                    // Adding to StartUp.dt is what makes the new row appear in the
                                    // browse grid.
                                    StartUp.dt.Rows.Add(newRow);
                                    // Selecting the new row is deferred at Background priority, so
                                    // it runs after the dispatcher has handled higher-priority
                                    // work queued by the row addition.
                                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate ()
                                    {
                                        StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = newRow;
                                    }));

                                    blnKQ = true;
                                }
                                // The window closes after any attempted insert; it stays open only
                                // when the duplicate check fails.
                                Close();
                            }
                            break;

                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions from validation, database calls or grid updates are shown as a
                // message, and the window stays open.
                MessageBox.Show(ex.Message);
            }
        }

        //Closed
        private void INSD0_Closed(object sender, EventArgs e)
        {
        }

        //Check Validation
        private bool IsValid()
        {

            // Trimming makes an input made only of spaces count as missing. Checks run in order,
            // and the first failure shows its message and returns false.
            if (string.IsNullOrEmpty(txtMaSanPham.Text.Trim()))
            {
                ExMessageBox.Show(2940, StartupBase.SysObj, "Chưa nhập mã sản phẩm!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            if (string.IsNullOrEmpty(txtMaSPChuan.Text.Trim()))
            {
                ExMessageBox.Show(2945, StartupBase.SysObj, "Chưa nhập mã sản phẩm chuẩn!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaSPChuan.IsFocus = true;
                return false;
            }
            // Only emptiness is checked here; duplicate keys are checked later in the OK handler.
            return true;
        }


        private void INSD0_KeyDown(object sender, KeyEventArgs e)
        {
           
          
            // Escape closes the window without saving, the same as Cancel.
            if (e.Key.Equals(Key.Escape)) Close();
            

        }

        /// <summary>
        /// Returns true when at least one row in [cosxlt-dmhssp] already has the current
        /// StartUp.nam and the trimmed ma_sp.
        /// </summary>
        private bool Check_Ma_SP(string ma_sp)
        {
            SqlCommand cmd = new SqlCommand();

            cmd.CommandText = "Select * from [cosxlt-dmhssp] WHERE nam = @nam and ma_sp = @ma_sp";
            cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = StartUp.nam;
            cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = ma_sp.Trim();

            // Only the first table of the returned result is read, and any row count above zero
            // counts as a match.
            DataTable dt = BindingSysObj.ExcuteReader(cmd).Tables[0];
            if (dt.Rows.Count != 0) return true; else return false;
        }

        // cancel
        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            // Closes without writing anything; inputs entered so far are discarded.
            Close();
        }

        /// <summary>
        /// Sets lbTenSP from the ma_sp lookup: it is blank when RowResult is null, otherwise ten_vt
        /// when M_LAN is "V" and ten_vt2 for any other value.
        /// </summary>
        private void txtMaSanPham_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaSanPham.RowResult == null) lbTenSP.Text = "";
            else
            {
                if (M_LAN.Equals("V")) lbTenSP.Text = txtMaSanPham.RowResult["ten_vt"].ToString().Trim(); else lbTenSP.Text = txtMaSanPham.RowResult["ten_vt2"].ToString().Trim();
            }

        }

        /// <summary>
        /// Same rule as the ma_sp handler, but for txtMaSPChuan and lbTenSPChuan.
        /// </summary>
        private void txtMaSPChuan_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaSPChuan.RowResult == null) lbTenSPChuan.Text = "";
            else
            {
                if (M_LAN.Equals("V")) lbTenSPChuan.Text = txtMaSPChuan.RowResult["ten_vt"].ToString().Trim(); else lbTenSPChuan.Text = txtMaSPChuan.RowResult["ten_vt2"].ToString().Trim();
            }
                
        }
    }
}
