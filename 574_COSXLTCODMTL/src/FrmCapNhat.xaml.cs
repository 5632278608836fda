/*
 * Edits one header record and its detail rows in a WPF dialog. On load, the header and detail
 * grids bind to a copy of StartUp.DataSourceReport, filtered by the tag passed in, so grid edits
 * touch only that copy. Grid keys and handlers add, fill and remove detail rows in the copy. On
 * OK, checkValid must pass. Then, when editing, the old rows are deleted by the old keys, and the
 * header and every visible detail row are inserted again under the keys now typed. Closing is
 * deferred while the active cell is an empty first cell; the isCloseForm flag then lets the
 * record-deleted handler close the form.
 */
#pragma warning disable 1591, CS1591

namespace COSXLT.CODMTL
{
    using System;
    using System.Data.SqlClient;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Runtime.CompilerServices;
    using JalroTra;
    
    
    /// <summary>
    /// FrmCapNhat
    /// </summary>
    public partial class FrmCapNhat : JalroTra.Form
    {
        
        /// <summary>
        /// Private copy of the shared report data: table 0 holds the header and table 1 the detail
        /// rows, both viewed through a tag filter. Grid edits stay here until OK writes them out.
        /// </summary>
        private System.Data.DataSet dsTmp;
        
        private JalroTra.CodeValueBindingObject Voucher_Lan0;
        
        /// <summary>
        /// Row filter value for both tables; every new detail row is stamped with it so it stays
        /// visible.
        /// </summary>
        private string sTag=string.Empty;
        
        /// <summary>
        /// Keys the form was opened with. On save they select the rows to delete, and checkValid
        /// compares against them to tell whether the key changed.
        /// </summary>
        private string sMapxOld = string.Empty;
        
        private string sMaytOld = string.Empty;
        
        /// <summary>
        /// Set by Form_Closing when a close is put off; GrdCt_RecordDelete then closes the form
        /// instead of moving focus to OK.
        /// </summary>
        public bool isCloseForm = false;
        
        /// <summary>
        /// FrmCapNhat
        /// </summary>
        public FrmCapNhat()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Used for both new and existing entries; an empty or null mapx/mayt is sent to the delete
        /// commands as an empty string.
        /// </summary>
        public FrmCapNhat(string tag, string mapx, string mayt)
        {
            this.InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            sTag = tag;
            sMapxOld = mapx;
            sMaytOld = mayt;
        }
        
        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Voucher_Lan0 = ((JalroTra.CodeValueBindingObject)(this.FindResource("Voucher_Lan0")));
            // True only when the application language is "V"; the label lookups below use the same
            // test to choose between the ten_* and ten_*2 columns.
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");
            GrdCt.Lan = StartupBase.M_LAN;
            LanguageProvider.Language = StartupBase.M_LAN;
            
            // Filtering the copy leaves the shared DataSourceReport views unchanged.
            dsTmp = StartUp.DataSourceReport.Copy();
            dsTmp.Tables[0].DefaultView.RowFilter = string.Format("tag = '{0}'", sTag);  
            dsTmp.Tables[1].DefaultView.RowFilter = string.Format("tag = '{0}'", sTag);
            
            this.gridLayout10.DataContext = dsTmp.Tables[0].DefaultView;
            this.gridLayout20.DataContext = dsTmp.Tables[1].DefaultView;
            GrdCt.DataSource = dsTmp.Tables[1].DefaultView;
            
            // Queued at Background priority so SearchInit runs after loading has finished; each
            // lookup result then fills its name label, or the label is cleared when nothing
            // matches.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                    if (txtMaPx != null)
                    {
                        txtMaPx.SearchInit();
                        if (txtMaPx.RowResult != null)
                        {
                            lblTenPx.Text = txtMaPx.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_px" : "ten_px2"].ToString();
                        }
                        else
                            lblTenPx.Text = "";
                    }
                    if (txtMaYt != null)
                    {
                        txtMaYt.SearchInit();
                        if (txtMaYt.RowResult != null)
                        {
                            lblTenYt.Text = txtMaYt.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_ytcp" : "ten_ytcp2"].ToString();
                        }
                        else
                            lblTenYt.Text = "";
                    }
             }));
            txtMaPx.IsFocus = true;
        }
        
        private void Form_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
    	    if (e.Key == System.Windows.Input.Key.Escape)
            {            
        	    this.Close();
            }
        }
        
        private void Form_Closed(object sender, EventArgs e)
        {
            
        }
        
        /// <summary>
        /// Runs the save in order: validate, delete the old detail and header rows by the old keys
        /// (edit only), insert one header row, then one detail row per visible grid row. Deleting
        /// first means an edit that keeps the same key replaces its rows rather than adding to
        /// them.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            if (checkValid())
            {               
            	if(!StartUp.isNew)
            	{
	                SqlCommand cmd = new SqlCommand();
	                string sqlCmd = "Delete [cosxlt-Dmpbct] Where ma_px = @MapxOld and ma_ytcp = @MaytOld";
	                cmd.CommandText = sqlCmd;
	                cmd.Parameters.Add("@MapxOld", System.Data.SqlDbType.VarChar).Value = sMapxOld ?? string.Empty;
	                cmd.Parameters.Add("@MaytOld", System.Data.SqlDbType.VarChar).Value = sMaytOld ?? string.Empty;
	                StartupBase.SysObj.ExcuteNonQuery(cmd);
	                
	                SqlCommand cmd1 = new SqlCommand();
	                sqlCmd = "Delete [cosxlt-Dmpbph] Where ma_px = @MapxOld and ma_ytcp = @MaytOld";
	                cmd1.CommandText = sqlCmd;
	                cmd1.Parameters.Add("@MapxOld", System.Data.SqlDbType.VarChar).Value = sMapxOld ?? string.Empty;
	                cmd1.Parameters.Add("@MaytOld", System.Data.SqlDbType.VarChar).Value = sMaytOld ?? string.Empty;
	                StartupBase.SysObj.ExcuteNonQuery(cmd1);
            	}
            	
            	SqlCommand cmd2 = new SqlCommand();
				cmd2.CommandText = "insert into [cosxlt-Dmpbph](ma_px, ma_ytcp) values(@Mapx, @Mayt)";
				// Header keys are sent as Char of length 16, while the detail inserts below send
				// the same values as VarChar.
				cmd2.Parameters.Add("@Mapx", System.Data.SqlDbType.Char, 16).Value = txtMaPx.Text.Trim().ToString();
            	cmd2.Parameters.Add("@Mayt", System.Data.SqlDbType.Char, 16).Value = txtMaYt.Text.Trim().ToString();
            	StartupBase.SysObj.ExcuteNonQuery(cmd2);
            	
                // Walks the filtered view, so only rows carrying this form's tag are written.
                for(int i=0; i < dsTmp.Tables[1].DefaultView.Count; i++) 
                {
                    SqlCommand cmd1 = new SqlCommand();
                    cmd1.CommandText = "insert into [cosxlt-Dmpbct](ma_px, ma_ytcp,ma_sp,ngay_hl1,ngay_hl2,he_so) values (@Mapx, @Mayt,@Masp,@Ngayhl1,@Ngayhl2,@Heso)";
            		
            		cmd1.Parameters.Add("@Mapx", System.Data.SqlDbType.VarChar).Value = txtMaPx.Text.Trim().ToString();
            		cmd1.Parameters.Add("@Mayt", System.Data.SqlDbType.VarChar).Value = txtMaYt.Text.Trim().ToString();
            		cmd1.Parameters.Add("@Masp", System.Data.SqlDbType.VarChar).Value = dsTmp.Tables[1].DefaultView[i]["ma_sp"].ToString();
            		
            		// An empty cell sends DBNull.Value.ToString(); otherwise the date goes out as
            		// eight-digit yyyyMMdd text. ngay_hl2 below follows the same rule.
            		cmd1.Parameters.Add("@Ngayhl1", System.Data.SqlDbType.VarChar).Value = string.IsNullOrEmpty(dsTmp.Tables[1].DefaultView[i]["ngay_hl1"].ToString()) ? System.DBNull.Value.ToString() : string.Format("{0:yyyyMMdd}", dsTmp.Tables[1].DefaultView[i]["ngay_hl1"]);
            		cmd1.Parameters.Add("@Ngayhl2", System.Data.SqlDbType.VarChar).Value = string.IsNullOrEmpty(dsTmp.Tables[1].DefaultView[i]["ngay_hl2"].ToString()) ? System.DBNull.Value.ToString() : string.Format("{0:yyyyMMdd}", dsTmp.Tables[1].DefaultView[i]["ngay_hl2"]);
            		
            		// he_so is parsed from its text form; checkValid has already rejected zero for
            		// every row.
            		cmd1.Parameters.Add("@Heso", System.Data.SqlDbType.Decimal).Value = decimal.Parse(dsTmp.Tables[1].DefaultView[i]["he_so"].ToString());
            		
            		StartupBase.SysObj.ExcuteNonQuery(cmd1);
            	}
            
                // Called with false and StartUp.sMapx once all inserts are done, just before the
                // dialog closes.
                StartUp.CallGridVouchers(false, StartUp.sMapx);            
                this.Close();
            }
        }
        
        /// <summary>
        /// Stops at the first failed rule, shows its message and, where it can, puts focus on the
        /// offending field or cell. Checks run in this order: pending autocomplete input, a
        /// required ma_ytcp, a duplicate header key, then the detail rows.
        /// </summary>
        public bool checkValid()
        {
            // When an autocomplete box has focus, its parent control must accept the typed value
            // before anything else is checked.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(JalroTra.TextBoxAutoComplete)))
            {
                JalroTra.TextBoxAutoComplete textComplete = Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete;
                if (textComplete.ParentControl != null)
                {
                    if (!textComplete.ParentControl.CheckLostFocus())
                    {
                        return false;
                    }
                }
            }            
            
            // Only the cost-factor code is required here; an empty workshop code passes this step.
            if (string.IsNullOrEmpty(txtMaYt.Text.Trim().ToString()))
            {
                JalroTra.ExMessageBox.Show(2860, JalroTra.StartupBase.SysObj, "Chưa vào mã yếu tố chi phí!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaYt.IsFocus = true;
                return false;
            }
            
            // The duplicate-header lookup runs for a new entry and for an edit that changes the key.
            if (StartUp.isNew
                || !string.Equals(txtMaPx.Text.Trim(), (sMapxOld ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase)
                || !string.Equals(txtMaYt.Text.Trim(), (sMaytOld ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase))
            {
                SqlCommand cmd = new SqlCommand();
                // Any returned row means the new key pair already exists in the header table.
                cmd.CommandText = "Select ma_px,ma_ytcp from [cosxlt-Dmpbph] where ma_px = @Mapx and ma_ytcp = @Mayt";
                cmd.Parameters.Add("@Mapx", System.Data.SqlDbType.VarChar).Value = txtMaPx.Text.Trim().ToString();
                cmd.Parameters.Add("@Mayt", System.Data.SqlDbType.VarChar).Value = txtMaYt.Text.Trim().ToString();
                System.Data.DataTable dtTmp = JalroTra.StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                if (dtTmp.Rows.Count > 0)
                {
                    JalroTra.ExMessageBox.Show(2865, JalroTra.StartupBase.SysObj, "Mã phân xưởng đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            
            // The sort is applied to a copy so the grid's own row order does not change during
            // validation.
            System.Data.DataTable dt = dsTmp.Tables[1].Copy();
            // Reuses the tag filter so only this entry's rows are checked.
            dt.DefaultView.RowFilter = dsTmp.Tables[1].DefaultView.RowFilter;
            // Sorting by product, then by start date, puts repeats next to each other, so
            // comparing neighbours is enough.
            dt.DefaultView.Sort = "ma_sp, ngay_hl1";
            if (dt.DefaultView.Count > 0)
            {
                // Two adjacent rows with the same trimmed product code and the same start-date
                // text count as a duplicate entry.
                for (int i = 0; i < dt.DefaultView.Count - 1; i++) {
                    string maSp = dt.DefaultView[i]["ma_sp"].ToString().Trim();                     
                    string maSpNext = dt.DefaultView[i + 1]["ma_sp"].ToString().Trim();
                    string ngayHl = dt.DefaultView[i]["ngay_hl1"].ToString().Trim();
                    string ngayHlNext = dt.DefaultView[i + 1]["ngay_hl1"].ToString().Trim();
                    if (maSp.Equals(maSpNext) && ngayHl.Equals(ngayHlNext))
                    {
                        JalroTra.ExMessageBox.Show(2870, JalroTra.StartupBase.SysObj, "Vào trùng mã sản phẩm!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }
                }
            
                decimal heso = 0;   
            	string snb_hl1 = string.Empty;
            	string snb_hl2 = string.Empty;
            	string snb_hl3 = string.Empty;
                // Checks each row: a start date is required, the end date may not be earlier than
                // the start, the next period of the same product must begin after this one ends,
                // and the coefficient must be nonzero.
                for (int i = 0; i < dt.DefaultView.Count; i++) 
                {
                    //Check ngay hieu luc                   
                    snb_hl1 = dt.DefaultView[i]["ngay_hl1"].ToString();
                    snb_hl2 = dt.DefaultView[i]["ngay_hl2"].ToString();
                    if (snb_hl1 == "")
                    {
                        JalroTra.ExMessageBox.Show(2875, JalroTra.StartupBase.SysObj, "Chưa nhập ngày bắt đầu!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        this.GrdCt.ActiveCell = (this.GrdCt.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["ngay_hl1"];
                        GrdCt.Focus();
                        return false;
                    }
                    else
                    {
                        if (snb_hl2 != "")
                        {
                            // An equal end and start is allowed, giving a one-day period.
                            if (DateTime.Parse(snb_hl2) < DateTime.Parse(snb_hl1))
                            {
                                JalroTra.ExMessageBox.Show(2880, JalroTra.StartupBase.SysObj, "Ngày kết thúc phải lớn hơn hoặc bằng bắt đầu!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                this.GrdCt.ActiveCell = (this.GrdCt.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["ngay_hl2"];
                                GrdCt.Focus();
                                return false;
                            }
                        }
                    }
                    
                    // Only a following row of the same product is compared. For example, an end on
                    // day 10 followed by a start on day 10 fails, and a start on day 11 passes. A
                    // row with no end date fails whenever a later period of that product exists.
                    if (i+1 < dt.DefaultView.Count)
                    {
                        if (dt.DefaultView[i]["ma_sp"].ToString().Trim().Equals(dt.DefaultView[i + 1]["ma_sp"].ToString().Trim()))
                        {
                            snb_hl3 = dt.DefaultView[i + 1]["ngay_hl1"].ToString();
                            if ((snb_hl2 == "" && snb_hl3 != "") || DateTime.Parse(snb_hl2) >= DateTime.Parse(snb_hl3))
                            {
                                JalroTra.ExMessageBox.Show(9995, JalroTra.StartupBase.SysObj, "Kiểm tra lại ngày kết thúc!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                GrdCt.Focus();
                                return false;
                            }
                        }
                    }
                    
                    // Only zero is rejected; negative coefficients pass.
                    heso = decimal.Parse(dt.DefaultView[i]["he_so"].ToString());
                    if (heso == 0)
                    {
                        JalroTra.ExMessageBox.Show(2885, JalroTra.StartupBase.SysObj, "Chưa nhập hệ số!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        
                        this.GrdCt.ActiveCell = (this.GrdCt.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["he_so"];
                        GrdCt.Focus();
                        return false;
                    }
                }
            }
            else
            {
                // An entry must have at least one detail row; focus moves to the first cell of the
                // grid.
                JalroTra.ExMessageBox.Show(2890, JalroTra.StartupBase.SysObj, "Chưa vào mã sản phẩm phân bổ chi phí!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                GrdCt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.CellFirstOverall);
                GrdCt.Focus();
                return false;
            }
            return true;
        }
        
        private void ConfirmGridView_OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
        
        /// <summary>
        /// After a product code is edited, the product's names from the autocomplete lookup
        /// (ten_vt, ten_vt2) are copied into the row's ten_sp and ten_sp2 cells. An empty editor
        /// value or no match leaves the names as they are.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            if(GrdCt.ActiveCell != null)
            {
                switch (e.Cell.Field.Name)
                {
                    case "ma_sp":                        
                        if (e.Editor.Value == null)
                            return;
                        JalroTra.AutoCompleteTextBox txtAutoCompleteCustomerBox = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(e.Editor as JalroTra.ControlHostEditor);
                        if (txtAutoCompleteCustomerBox.RowResult != null)
                        {
                            e.Cell.Record.Cells["ten_sp"].Value = txtAutoCompleteCustomerBox.RowResult["ten_vt"];
                            e.Cell.Record.Cells["ten_sp2"].Value = txtAutoCompleteCustomerBox.RowResult["ten_vt2"];
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Used both by the grid and directly by the F8 delete path (with null arguments); it
        /// always reports success.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            NewRowCt();
            return true;
        }
        
        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            // isCloseForm is set when a close was put off in Form_Closing.
            if (isCloseForm)
            {
                this.Close();
            }
            else
            {
                GridOkCancel.pnlButton.btnOk.Focus();
            }
        }
        
        private void GrdCt_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Infragistics.Windows.DataPresenter.DataRecord dr;
            switch (e.Key)
            {
                // A new row is added only when the active row already has a product code; the
                // cursor then moves to the product cell of the new last row.
                case Key.F4:
                    dr = GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                    if (dr == null || dr.Cells["ma_sp"].Value == null || dr.Cells["ma_sp"].Value.ToString() == "") return;
                    NewRowCt();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = ((Infragistics.Windows.DataPresenter.DataRecord)GrdCt.ActiveRecord).Cells["ma_sp"];
                    break;
                // Confirmation defaults to No.
                case Key.F8:
                    if (JalroTra.ExMessageBox.Show(2895, JalroTra.StartupBase.SysObj, "Có chắc chắn xóa không?", "Ledger Suite 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) { break; }
                    dr = GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                    if (dr != null)
                    {
                        int indexRow = 0;
                        int curCell = 0;
                        Infragistics.Windows.DataPresenter.Cell curActiveCell = GrdCt.ActiveCell;
                        if (dr.Index == 0)
                        {
                            // Deleting the only row first adds a blank row, so the grid keeps one
                            // row to type into.
                            if (GrdCt.Records.Count == 1) GrdCt_AddNewRecord(null, null);
                        }
                        else if (dr.Index == GrdCt.Records.Count - 1)
                        {
                            indexRow = dr.Index - 1;
                        }
                        curCell = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                        // Pending edits are discarded before the row is removed.
                        GrdCt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if(curCell < 0) return;
                        // The row is taken from the record's own data item, whatever the view's
                        // order.
                        dsTmp.Tables[1].Rows.Remove((dr.DataItem as System.Data.DataRowView).Row);
                        // Sets the state of every remaining row in the detail table to Unchanged.
                        dsTmp.Tables[1].AcceptChanges();
                        // After a delete the last record becomes active.
                        if (GrdCt.Records.Count > 0) { GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1]; }
                    }
                    break;
            }
        }
        
        private void GrdCt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+N (either Ctrl key) behaves like F4: it adds a row only after the current one
            // has a product code.
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                Infragistics.Windows.DataPresenter.DataRecord dr = GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                if (dr == null || dr.Cells["ma_sp"].Value == null || dr.Cells["ma_sp"].Value.ToString() == "") return;
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                GrdCt.ActiveCell = ((Infragistics.Windows.DataPresenter.DataRecord)GrdCt.Records[GrdCt.Records.Count - 1]).Cells["ma_sp"];
            }
        }
        
        /// <summary>
        /// Refreshes the workshop name from the current lookup result each time the box loses
        /// focus.
        /// </summary>
        private void txtMaPx_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMaPx.RowResult != null)
                lblTenPx.Text = txtMaPx.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_px" : "ten_px2"].ToString();
            else
                lblTenPx.Text = "";
        }
        
        private void txtMaYt_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMaYt.RowResult != null)
                lblTenYt.Text = txtMaYt.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_ytcp" : "ten_ytcp2"].ToString();
            else
                lblTenYt.Text = "";
        }
        
        /// <summary>
        /// Defaults: empty dates and a zero coefficient, which checkValid rejects until the user
        /// fills them in. Failures are logged rather than thrown, so the caller carries on without
        /// a new row.
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                System.Data.DataRow dr = dsTmp.Tables[1].NewRow();
                // Without the tag, the new row would be hidden by the view's row filter.
                dr["tag"] = sTag;
                dr["ngay_hl1"] = System.DBNull.Value;
                dr["ngay_hl2"] = System.DBNull.Value;
                dr["he_so"] = 0;
                dsTmp.Tables[1].Rows.Add(dr);
            }
            catch (Exception oEx)
            {
                SmErrorLib.ErrorLog.CatchMessage(oEx);
            }
        }
        
        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
	        // A close is cancelled when the active cell is the first cell of its record and that
	        // cell is empty or DBNull. Focus moves to Cancel, and isCloseForm makes the
	        // record-deleted handler close the form.
	        if ((this.GrdCt.ActiveCell != null &&  this.GrdCt.ActiveCell.Record.Cells[0].IsActive && (this.GrdCt.ActiveCell.Record.Cells[0].Value == System.DBNull.Value || string.IsNullOrEmpty(this.GrdCt.ActiveCell.Record.Cells[0].Value.ToString()))))
	        {
	            GridOkCancel.pnlButton.btnCancel.Focus();
	            e.Cancel = true;
	            isCloseForm = true;
	        }
	        else
	        {
	            e.Cancel = false;
	        }
        }
        
        private void GridOkCancel_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each time this handler runs, it adds another subscription of pnlButton_GotFocus to
            // the button panel.
            GridOkCancel.pnlButton.GotFocus += new System.Windows.RoutedEventHandler(pnlButton_GotFocus);
        }
        
        private void pnlButton_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
        }
    }
}

namespace COSXLT.CODMTL.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so settings access is thread-safe; a single instance is
        /// created when the class is first used.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Every caller gets the same shared settings instance.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}

#pragma warning restore 1591
