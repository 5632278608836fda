/*
 * Handles keyboard shortcuts and focus changes on a stock-issue voucher form. Keys pressed in the
 * detail grid GrdCt add, copy, price or delete rows. Leaving header fields fills the header row
 * from lookup results and picks voucher numbers. The header is the first row of
 * StartUpTrans.DsTrans.Tables[0].DefaultView, and detail rows live in Tables[1]. Several handlers
 * post work to the Dispatcher at Background priority, so it runs after the current focus change or
 * grid command has finished. Later posts at the same priority run after earlier ones.
 */
using System;
using System.Xml.Linq;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using System.Collections.Generic;
using JalroTra;
using ControlLib = JalroTra.ControlLib;
using SmVoucherLib;
using SmDefine;
using System.Windows.Markup;

namespace INSOCTPXE
{
    public partial class FrmINSOCTPXE : FormTrans
    {
        /// <summary>
        /// Ctrl+N reads the live key state through Keyboard.IsKeyDown rather than e.Key, so either
        /// Ctrl key works. After NewRowCt, the code treats the last grid record as the new row and
        /// puts the active cell on ma_vt.
        /// </summary>
        void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;

            if (System.Windows.Input.Keyboard.IsKeyDown(Key.N) && (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowCt();
                // Move to last record
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];
                return;
            }
        }

        /// <summary>
        /// Runs on key release and ignores every shortcut outside edit mode or when IsEInvoice is
        /// true.
        /// </summary>
        void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            if (IsEInvoice) return;

            switch (e.Key)
            {
                case Key.F4: // insert
                    // StartEditMode moves focus into the cell editor first. If that editor is an
                    // autocomplete box, CheckLostFocus validates its pending text, and a false
                    // result stops the F4 handling before any row is added.
                    GrdCt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                    if (Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                    {
                        AutoCompleteTextBox txt = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                        if (!txt.CheckLostFocus())
                            return;
                    }
                    // Plain F4 appends a row and Ctrl+F4 inserts or copies rows. Any other
                    // modifier combination does nothing.
                    switch (Keyboard.Modifiers)
                    {
                        case (ModifierKeys.None):
                            NewRowCt();
                            
                            // Move to last record
                            GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];

                            break;
                        case (ModifierKeys.Control): // Copy the selected records
                            // With nothing selected, InsertRecord uses NewRowCt to create the row.
                            // Otherwise CopyMultiRecord duplicates every selected record. Both
                            // then target the ma_vt column.
                            DataRecord[] dRecords = GrdCt.GetSelectedRecords().Cast<DataRecord>().ToArray();
                            if (dRecords.Length == 0) this.InsertRecord(()=>NewRowCt(), GrdCt, "ma_vt");
                            else this.CopyMultiRecord(dRecords, GrdCt, "ma_vt");
                            break;
                    }

                    break;
				// F5 needs an active data record whose ma_vt editor is not blank. It looks up
				// receipt prices for that item and lets the user pick one in FrmINSOCTPXE_PN.
				case Key.F5: // Chọn phiếu nhập
                    if (GrdCt.ActiveRecord!=null)
                    if (GrdCt.ActiveRecord.RecordType == RecordType.DataRecord)
                    {
						CellValuePresenter cvppn = CellValuePresenter.FromCell((GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"]);
						if (cvppn!=null)
						{
							ControlHostEditor editorpn = cvppn.Editor as ControlHostEditor;
							if (editorpn!=null)
							{
							AutoCompleteTextBox txtpn = ControlLib.ControlFunction.GetAutoCompleteControl(editorpn);
							if (String.IsNullOrEmpty(txtpn.Text.Trim())){
                        JalroTra.ExMessageBox.Show(1340, "Chưa nhập mã vật tư!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        break;
								}
							if (txtpn!=null)
							{
							DataRecord dtrow = (GrdCt.ActiveRecord as DataRecord);
							if (txtpn.CheckLostFocus())
							{
							// The voucher date becomes eight digits, year then month then day, to
							// match the format GetGiaPN is passed. It is an empty string when no
							// date is set.
							string ngay_ct    = txtNgay_ct.Value == null ? "" : String.Format("{0:yyyyMMdd}",txtNgay_ct.dValue);
							string ma_vt      = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"].Value.ToString();
							string ma_kho     = txtMa_kho_x.Text;
							string lot_nbr    = "";
							// lot_nbr is read only when the first field layout contains that
							// field. Otherwise the lookup gets an empty lot.
							if (dtrow.DataPresenter.FieldLayouts[0].Fields.Any(x => x.Name == "lot_nbr"))
								lot_nbr = dtrow.Cells["lot_nbr"].Value.ToString().Trim();
							
							// The query is keyed by date, item code, issuing warehouse txtMa_kho_x
							// and lot. An empty result shows the information message and ends the
							// F5 handling.
							DataTable dt = StartUp.GetGiaPN(ngay_ct, ma_vt, ma_kho, lot_nbr);
							if (dt.Rows.Count>0)
								{
                        FrmINSOCTPXE_PN f = new FrmINSOCTPXE_PN(dt, GrdCt.ActiveRecord,Voucher_Ma_nt0);
                        f.ShowDialog();
                            if (f.isOk)
                            {
                            // Once the dialog is confirmed, a gia_ton text of "1" or "4" turns on
                            // ChkSuaGia and IsCheckedSua_gia. Totals and stock figures are then
                            // recomputed for the changed row.
                            if ((GrdCt.ActiveRecord as  DataRecord).Cells["gia_ton"].Value.ToString().Equals("1") || (GrdCt.ActiveRecord as  DataRecord).Cells["gia_ton"].Value.ToString().Equals("4"))
                            {
                                ChkSuaGia.IsChecked = true;
                                IsCheckedSua_gia.Value = true;
                            }
                            this.UpdateTotal();
                            this.UpdateTonKho();

                                }
                                }else{
                                JalroTra.ExMessageBox.Show(1345, "Không có phiếu nhập cho vật tư này!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
								break;
                                }
                            }else{
                            JalroTra.ExMessageBox.Show(1350, "Không có phiếu nhập cho vật tư này!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
								break;
                            }
								}
							}
						}
						// This step runs after the price lookup, unless one of the earlier breaks
						// ended the case. When the active cell is lot_nbr, its autocomplete has a
						// chosen row and the grid has han_sd_lot, that row's ngay_lot is copied
						// into han_sd_lot.
						var cvp = GrdCt.ActiveCell;

						if(cvp != null && cvp.Field.Name == "lot_nbr"){
							var textEditor = (CellValuePresenter.FromCell(cvp).Editor as ControlHostEditor);
							var txt = ControlLib.ControlFunction.GetAutoCompleteControl(textEditor);
							if(GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "han_sd_lot") && txt.RowResult != null)
							{
								((GrdCt.ActiveRecord as DataRecord).Cells["han_sd_lot"].Value)= txt.RowResult["ngay_lot"];

							}
						}
					}
				break;				
                // F8 asks a different Yes/No question depending on whether records are selected.
                // No is the default, and answering No leaves every row in place.
                case Key.F8: // Delete the record

                    // Get selected record(s)
                    Infragistics.Windows.DataPresenter.Record[] dtRecords = GrdCt.GetSelectedRecords();
                    if (dtRecords.Length == 0)
                    {
                        if (JalroTra.ExMessageBox.Show(1355, "Có xoá dòng ghi hiện thời không?",
                            System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }
                    else
                    {
                        if (JalroTra.ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?",
                            System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == MessageBoxResult.No)
                            return;

                    }

                    // The row used to place the cursor afterwards is the active record. If there
                    // is none, it falls back to the first selected record.
                    Infragistics.Windows.DataPresenter.DataRecord real_record = GrdCt.ActiveRecord as DataRecord;

                    if (real_record == null && dtRecords.Length!=0)
                        real_record = dtRecords[0] as DataRecord;
                    if (real_record != null)
                    {
                        int index = 0;          // position of deleted recordx
                        int l_column = 0;         // position of last column
                        Cell active_cell = GrdCt.ActiveCell;
                        index = real_record.Index;
                        // Deleting the only row first adds a blank one through GrdCt_AddNewRecord,
                        // so one row remains. Deleting the last row moves index back by one; for
                        // example, with 5 rows, deleting index 4 leaves index 3 active.
                        if (real_record.Index == 0)
                        {   // deleted record is the first on 
                            if (GrdCt.Records.Count == 1)
                            {
                                GrdCt_AddNewRecord(null, null);
                            }
                        }
                        else if (real_record.Index == GrdCt.Records.Count - 1)
                        {
                            index = real_record.Index - 1; // deleted record is the last
                        }
                        l_column = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                        // The pending cell edit is discarded before the underlying rows are
                        // removed from the table.
                        GrdCt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (l_column >= 0)
                        {
                            // Each record's own data item gives the DataRow to remove, whatever
                            // the order of the detail table's DefaultView.
                            if (dtRecords.Length == 0)
                                StartUpTrans.DsTrans.Tables[1].Rows.Remove((real_record.DataItem as DataRowView).Row);
                            else
                                foreach (Infragistics.Windows.DataPresenter.DataRecord record in dtRecords)
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove((record.DataItem as DataRowView).Row);

                            // AcceptChanges commits the whole detail table, so the edits on the
                            // remaining rows are marked unchanged as well.
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                            if (GrdCt.Records.Count > 0)
                                GrdCt.ActiveRecord = GrdCt.Records[index > GrdCt.Records.Count - 1 ? GrdCt.Records.Count - 1 : index];


                            this.UpdateTotal();
                        }
                    }

                    break;

            }

        }

        /// <summary>
        /// After a delete, focus is queued to move to the Save button. For an e-invoice voucher
        /// whose currency equals M_MA_NT0, when M_MA_NT0 does not contain "VND", the form then
        /// opens tabHDDT. Its second queued action runs later and so takes focus into txtTy_gia_hd.
        /// </summary>
        void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                (this.Toolbar.FindName("btnSave")   as ToolBarButton).Focus();
            }));

            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1" &&
                (!JalroTra.StartupBase.M_MA_NT0.Contains("VND") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().ToUpper() == JalroTra.StartupBase.M_MA_NT0))
            {
                this.TabInfo.SelectedItem = tabHDDT;
                
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    this.txtTy_gia_hd.SelectAll();
                    this.txtTy_gia_hd.Focus();
                }));
            }
        }

        #region Generate the controls
		/// <summary>
		/// Language strings are resolved entirely by StartUp.GetLanguageString.
		/// </summary>
		public override string GetLanguageString(string code, string language)
        {
            return StartUp.GetLanguageString(code, language);
        }

        #endregion


		/// <summary>
		/// After editing, field visibility is refreshed. Voucher_Ma_nt0 is marked true when the
		/// currency box equals the base currency M_MA_NT0, and its Text is taken from the header's
		/// ma_nt.
		/// </summary>
		private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
		{
			IsVisibilityFieldsXamDataGridBySua_Tien();
			Voucher_Ma_nt0.Value = (txtma_nt.Text.Trim() == JalroTra.StartupBase.M_MA_NT0);
			Voucher_Ma_nt0.Text  = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
		}

		private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
		{
            
            // For a voucher in the base currency, tab navigation on GrNT is set to Continue and
            // Win32.SendKey sends Return with no modifiers.
            if (Voucher_Ma_nt0.Value)
            {
                System.Windows.Input.KeyboardNavigation.SetTabNavigation(this.GrNT, System.Windows.Input.KeyboardNavigationMode.Continue);
                JalroTra.Win32.SendKey(ModifierKeys.None, Key.Return);
            }
			
		}

		/// <summary>
		/// Returns a boxed int: 1 only when the trimmed text is "1". Null, DBNull (whose text is
		/// empty) and any other value give 0, which the (int) cast in the deferred action relies
		/// on.
		/// </summary>
		private object GetSd_hddt_yn(object is_hddt){
			if (is_hddt==null)
				return 0;
			else
				if (is_hddt.ToString().Trim()=="1")
					return 1;
			return 0;
		}
		/// <summary>
		/// Acts only in edit mode, with a chosen lookup row, and while the header's tinh_trang_hddt
		/// is "0". The e-invoice flag, exchange rate, qs_hddt and grid fields are updated
		/// immediately, and the numbering and field copying are deferred.
		/// </summary>
		private void txtMa_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			DataRowView row = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
			DataRow drow = txtMa_qs.RowResult;
            
			if (!IsInEditMode.Value) return;
			if (drow == null) return;
			if (row["tinh_trang_hddt"].ToString().Trim()!="0")
				return;
				
			row["sd_hddt_yn"] = GetSd_hddt_yn(drow["is_hddt"]);
            if (row["sd_hddt_yn"].ToString().Trim() == "0")
                row["ty_gia_hd"] = 0;
            
			qs_hddt = 0;
			// TryParse leaves qs_hddt at 0 when is_hddt is not an integer.
			int.TryParse(drow["is_hddt"].ToString(),out qs_hddt);
            LoadCtGridField();
                        		
		    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
			{
				// The header row is read again because the deferred action runs after the focus
				// change has completed.
				row= StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                // Numbering is skipped when focus moves to a toolbar button.
                if (IsInEditMode.Value && (e.NewFocus == null || !e.NewFocus.GetType().Equals(typeof(ToolBarButton))))
                    if (!String.IsNullOrEmpty(row["ma_qs"].ToString()))
                    {
                        // A new number is generated when so_ct is empty, or when IsNd51 is set and
                        // the code changed. The cached so_cttmp is reused only when it exists,
                        // ma_qs still equals ma_qstmp and IsNd51 is false. For example, a cache of
                        // "A" with the code still "A" keeps the cached number, while switching to
                        // "B" draws a new number and recaches both values.
                        if (String.IsNullOrEmpty(row["so_ct"].ToString().Trim()) || (IsNd51 && txtMa_qs.IsDataChanged))
                        {
                            if (!(!String.IsNullOrEmpty(row["so_cttmp"].ToString().Trim()) && row["ma_qs"].ToString().Trim().Equals(row["ma_qstmp"].ToString().Trim())) || IsNd51)
                            {
								txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
								row["so_cttmp"] = txtSo_ct.Text;
								row["ma_qstmp"] = txtMa_qs.Text;
								
                            }
                            else
                                txtSo_ct.Text = row["so_cttmp"].ToString().Trim();
                        }
                    }
                
				if (txtMa_qs.RowResult == null) return;
				row["sd_hddt_yn"] = GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]);

				// The so_ct_hddt field is left-padded with spaces to the database length of so_ct.
				// For example, with a length of 12, "123" becomes nine spaces followed by "123".
				if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"])==1)
				{
					row["mau_hddt"]     = txtMa_qs.RowResult["mau_hd"].ToString();
					row["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
					row["so_ct_hddt"]   = row["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"),' ');
				}
				else
				{
					row["mau_hddt"]     = String.Empty;
					row["so_seri_hddt"] = String.Empty;
					row["so_ct_hddt"]   = String.Empty;
				}

				// Each of these fields is copied only when the lookup value is not blank, so a
				// blank lookup value keeps the header's existing value.
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["so_seri"].ToString()))
					row["so_seri"]       = txtMa_qs.RowResult["so_seri"];
					
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["so_ct1"].ToString()))
					row["so_ct1"]       = txtMa_qs.RowResult["so_ct1"];
					
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["so_ct2"].ToString()))
					row["so_ct2"]       = txtMa_qs.RowResult["so_ct2"];
					
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["transform"].ToString()))
					row["transform"]       = txtMa_qs.RowResult["transform"];
				
				// mau_hddt and so_seri_hddt are assigned again from the lookup row whatever
				// is_hddt is, so their final values come from this step.
				row["mau_hddt"]      = txtMa_qs.RowResult["mau_hd"];
				row["so_seri_hddt"]  = txtMa_qs.RowResult["so_seri"];
					
                if (!String.IsNullOrEmpty(txtMa_qs.RowResult["so_lien_hd"].ToString()))
					row["so_lien_hd"]    = txtMa_qs.RowResult["so_lien_hd"];
					
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien1"].ToString()))
					row["ten_lien1"]       = txtMa_qs.RowResult["ten_lien1"];
					
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien2"].ToString()))
					row["ten_lien2"]       = txtMa_qs.RowResult["ten_lien2"];
					
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien3"].ToString()))
					row["ten_lien3"]       = txtMa_qs.RowResult["ten_lien3"];
					
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien4"].ToString()))
					row["ten_lien4"]       = txtMa_qs.RowResult["ten_lien4"];
					
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien5"].ToString()))
					row["ten_lien5"]       = txtMa_qs.RowResult["ten_lien5"];
					
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien6"].ToString()))
					row["ten_lien6"]       = txtMa_qs.RowResult["ten_lien6"];
					
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien7"].ToString()))
					row["ten_lien7"]       = txtMa_qs.RowResult["ten_lien7"];
					
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien8"].ToString()))
					row["ten_lien8"]       = txtMa_qs.RowResult["ten_lien8"];
					
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien9"].ToString()))
					row["ten_lien9"]       = txtMa_qs.RowResult["ten_lien9"];
					
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["ten_dn_in"].ToString()))
					row["ten_dn_in"]       = txtMa_qs.RowResult["ten_dn_in"];
					
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["mst_dn_in"].ToString()))
					row["mst_dn_in"]       = txtMa_qs.RowResult["mst_dn_in"];
					
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["mau_hd"].ToString()))
					row["mau_hd"]       = txtMa_qs.RowResult["mau_hd"];
				
				if (!String.IsNullOrEmpty(txtMa_qs.RowResult["ma_file"].ToString()))
					row["ma_file"]       = txtMa_qs.RowResult["ma_file"];
				
                
			}));

		}

        /// <summary>
        /// Picks the receipt voucher number when the receipt series code loses focus. The work is
        /// deferred and skipped when focus goes to a toolbar button.
        /// </summary>
        private void txtMa_qs_pn_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            DataRow row = this.txtMa_qs_pn.RowResult;
            
            if (!IsInEditMode.Value)
                return;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (e.NewFocus == null || !e.NewFocus.GetType().Equals(typeof(ToolBarButton)))
                {
                DataRowView drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];


                if (!String.IsNullOrEmpty(drv["ma_qs_pn"].ToString()))
                {
                    // On the first choice, when both caches are empty, the code and a new number
                    // are cached. If a cached number exists it is reused. If only the code is
                    // cached, a fresh number is drawn without being stored. An empty series code
                    // clears the number.
                    if (String.IsNullOrEmpty(drv["ma_qs_pntmp"].ToString()) && String.IsNullOrEmpty(drv["so_ct_pntmp"].ToString()))
                    {
                        drv["ma_qs_pntmp"] = txtMa_qs_pn.Text;
                        txtSo_ct_pn.Text = GetNewSoct(JalroTra.StartupBase.SysObj, txtMa_qs_pn.Text);
                        drv["so_ct_pntmp"] = txtSo_ct_pn.Text;
                    }
                    else
                        if (!String.IsNullOrEmpty(drv["so_ct_pntmp"].ToString()))
                            txtSo_ct_pn.Text = drv["so_ct_pntmp"].ToString().Trim();
                        else
                            if (String.IsNullOrEmpty(drv["so_ct_pntmp"].ToString()))
                                txtSo_ct_pn.Text = GetNewSoct(JalroTra.StartupBase.SysObj, txtMa_qs_pn.Text);
                }
                else
                    txtSo_ct_pn.Text = String.Empty;
                }
            }));
        }

		/// <summary>
		/// In edit mode, Alt+Return inserts a line break at the caret. Plain Return jumps to the
		/// Save button. Both cases mark the key as handled, so the text box does not process it
		/// again.
		/// </summary>
		private void txtghi_chu_PreviewKeyDown(Object sender,KeyEventArgs e){
			if (IsInEditMode.Value){
				if (Keyboard.IsKeyDown(Key.Return) && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))) 
					{
						System.Windows.Controls.TextBox stx = sender as System.Windows.Controls.TextBox;
				
						stx.SelectedText = System.Environment.NewLine;
				
						//Set Cursor to edit position
						stx.SelectionStart = stx.SelectionStart + 1;
				
						stx.SelectionLength=0;
				
						e.Handled = true;
					
					
				}
				else if (Keyboard.IsKeyDown(Key.Return))
				{
					(this.Toolbar.FindName("btnSave")   as ToolBarButton).Focus();
					e.Handled = true;
				}
			}
			
		}


        /// <summary>
        /// Return moves to the Save button whether or not the form is in edit mode.
        /// </summary>
        private void txtHan_tt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                (this.Toolbar.FindName("btnSave")   as ToolBarButton).Focus();
                e.Handled = true;
            }

        }

       
        /// <summary>
        /// An empty voucher date is replaced with the current time.
        /// </summary>
        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct.Value == System.DBNull.Value)
            {
                txtNgay_ct.Value = System.DateTime.Now;
            }
            // IsFocusWithin ignores focus moving between the date control's own parts. During Add,
            // Edit or Copy, the date is copied to txtngay_lct when M_ngay_lct is "0" or
            // txtngay_lct is unset, and only if the voucher date itself is set.
            if (!txtNgay_ct.IsFocusWithin)
                if (FormTrans.currActionTask == ActionTask.Add || FormTrans.currActionTask == ActionTask.Edit ||
                    FormTrans.currActionTask == ActionTask.Copy)
            {
                if ((StartUpTrans.M_ngay_lct.Equals("0") || txtngay_lct.dValue == new DateTime()) && txtNgay_ct.dValue != new DateTime()) txtngay_lct.Value = txtNgay_ct.dValue.Date;
            }
        }

        /// <summary>
        /// During Add, Edit or Copy, the user is warned when the two dates fall on different days.
        /// Neither value is changed.
        /// </summary>
        private void txtngay_lct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtngay_lct.IsFocusWithin)
                if (FormTrans.currActionTask == ActionTask.Add || FormTrans.currActionTask == ActionTask.Edit ||
                    FormTrans.currActionTask == ActionTask.Copy)
            {
                if (txtNgay_ct.dValue.Date != txtngay_lct.dValue.Date)
                {
                    JalroTra.ExMessageBox.Show(1360, "Ngày lập chứng từ khác với ngày hạch toán!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
            }
        }

		
    }
}
