/*
 * Adds, edits or views one row of the table named by StartUp.sqlTableName, depending on
 * StartUp.currActionTask. The constructor picks the current record from the shared browse grid in
 * StartUp.oBrowse and hides the txtma_lot row unless StartUp.M_QL_LOT_CK is "1". Form_Loaded
 * copies that record into the fields, then defers lookup setup and the cboDvt unit list to a
 * background dispatcher pass. The lookup boxes' LostFocus and TextChanged handlers keep name
 * labels, cboDvt and the read-only state of txtMa_vv and txtma_lot matched to the selected lookup
 * rows. On OK, IsValid checks the inputs and a semicolon-joined key becomes a SQL filter for a
 * duplicate check; an UPDATE or INSERT then runs and the same values are copied into the grid
 * record or a new StartUp.dtBrowse row.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using JalroTra;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using SysLib;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using SmDefine;

namespace Inctkk
{
	/// <summary>
	/// Interaction logic for newfrm.xaml
	/// </summary>
	public partial class NewFrm : Form
	{
		/// <summary>
		/// Holds the browse record being edited or viewed, defaulting to null; Form_Loaded reads
		/// its cells and its DataRowView, and the OK handler writes saved values back into it.
		/// </summary>
		public static readonly DependencyProperty currRecordProperty = DependencyProperty.Register(
        "currRecord", typeof(DataRecord), typeof(NewFrm),
        new UIPropertyMetadata(null));
		public DataRecord currRecord
		{
			get { return (DataRecord)GetValue(currRecordProperty); }
			set { SetValue(currRecordProperty, value); }
		}
		
        /// <summary>
        /// Resource looked up under the key "IsInEditMode"; the "as" cast leaves this null if that
        /// resource has another type, and EnableEditMode sets its flag.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
		public NewFrm()
		{
			InitializeComponent();
			FormInEditMode = this.FindResource("IsInEditMode") as EditModeBindingObject;
            // With an empty browse table currRecord stays null, so the Edit and View branches of
            // Form_Loaded fill nothing.
            if (StartUp.dtBrowse.Rows.Count > 0)
            {
                // An active record whose Index is -1 counts as no active record: the grid's first
                // record is used and also made active.
                if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
                    currRecord = StartUp.oBrowse.ActiveRecord;
                else
                {
                    // The cast gives null when the first record is not a DataRecord, and later
                    // steps then skip the record.
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
            // cboDvt lists the single "dvt" column of tblDvt through its DefaultView, so rows that
            // UpdateDvt adds or clears later appear in the combo.
            tblDvt.Columns.Add( "dvt", typeof(string));
            cboDvt.ItemsSource = tblDvt.DefaultView;

			// When the flag is "1" the lot row stays visible. Otherwise the box is collapsed and
			// its grid row is set to zero height. The window then shrinks by the row's old height,
			// so a 28-unit row in a 300-unit window leaves 272.
			if (StartUp.M_QL_LOT_CK == "1") return;
			txtma_lot.Visibility = Visibility.Collapsed;
			int r = Grid.GetRow(txtma_lot);
			Grid g = (Grid)txtma_lot.Parent;
			double h = g.RowDefinitions[r].Height.Value;
			g.RowDefinitions[r].Height = new GridLength(0);

			this.Height -= h;
        }
        /// <summary>
        /// Key values as loaded in Edit mode; the OK handler builds old_keyEx from them to find the
        /// row for UPDATE even after the user changes key fields. In Add mode they stay empty.
        /// </summary>
        private string ma_vt_old = string.Empty;
        private string ma_kho_old = string.Empty;
        private string ma_vv_old = string.Empty;
        private string dvt_old = string.Empty;
        private string ma_lot_old = string.Empty;
        
        /// <summary>
        /// Unit list for cboDvt: the first row comes from the item lookup's "dvt" column, and an
        /// optional second row comes from "dvt_hai".
        /// </summary>
        private DataTable tblDvt = new DataTable();
		private void Form_Loaded(object sender, RoutedEventArgs e)
		{
            // Limits the txtMaKho lookup to ma_kho values starting with StartUp.ma_kho and ma_dvcs
            // values starting with M_ma_dvcs, appended to any existing filter text.
            this.txtMaKho.FilterAdd += " ma_kho like '" + StartUp.ma_kho.Trim() + "%' AND ma_dvcs LIKE '" + JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim()+"%'";

			string format_M_IP_TIEN_NT, format_M_IP_TIEN, format_M_IP_SL;
			// An option that GetOption does not return becomes an empty format string; txtTonDau
			// is formatted with the M_IP_SL option.
			format_M_IP_TIEN_NT = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN_NT")==null ?"":JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            format_M_IP_TIEN = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN")==null ?"":JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            format_M_IP_SL = JalroTra.StartupBase.SysObj.GetOption("M_IP_SL")==null ?"":JalroTra.StartupBase.SysObj.GetOption("M_IP_SL").ToString();
            txtTonDau.Format = format_M_IP_SL;
			// Closing counts as a cancel in Add and Edit until a save sets IsCancel to false; View
			// starts as not cancelled.
			this.IsCancel = StartUp.currActionTask != ActionTask.View;
			try
			{
			switch (StartUp.currActionTask)
			{
				// Add only pre-fills ma_kho with StartUp.ma_kho and focuses it; other fields start
				// empty.
				case ActionTask.Add:
                    txtMaKho.Text = StartUp.ma_kho;

					txtMaKho.IsFocus=true;
					break;
				case ActionTask.Edit:
                    // Edit shows the record and stores each key field in its *_old field in the
                    // same statement.
                    if ((currRecord != null) && (currRecord.DataItem != null) && (currRecord.RecordType == RecordType.DataRecord))
					{
						// The ma_kho and ma_vt old values are stored untrimmed, ma_vv and lot_nbr
						// trimmed; old_keyEx trims all of them later, so both forms give the same
						// key.
						txtMaKho.Text = ma_kho_old = ((object)currRecord.Cells["ma_kho"].Value).ToString();
						
						txtMaVT.Text = ma_vt_old = ((object)currRecord.Cells["ma_vt"].Value).ToString();

						txtMa_vv.Text = ma_vv_old =((object)currRecord.Cells["ma_vv"].Value).ToString().Trim();

						if (StartUp.M_QL_LOT_CK == "1")
							txtma_lot.Text = ma_lot_old = ((object)currRecord.Cells["lot_nbr"].Value).ToString().Trim();

						// Edit sets the numeric Value directly, while View below sets the text
						// form of the same cell.
						txtTonDau.Value=currRecord.Cells["sl_kk_dvt_hai"].Value;
						
						// M_LAN equal to "V" selects the ten_kho column, any other value ten_kho2;
						// the other labels use the same rule.
						lbTenKho.Text = StartupBase.M_LAN .Equals("V")?(currRecord.DataItem as System.Data.DataRowView)["ten_kho"].ToString():(currRecord.DataItem as System.Data.DataRowView)["ten_kho2"].ToString();
							
						lbTenVT.Text = StartupBase.M_LAN.Equals("V")?(currRecord.DataItem as System.Data.DataRowView)["ten_vt"].ToString():(currRecord.DataItem as System.Data.DataRowView)["ten_vt2"].ToString();
                        // Makes txtma_lot editable or read-only from the item lookup's vt_ton_lot
                        // column.
                        SetReadonlyMaLot();
                        txtMaKho.IsFocus = true;
                        
					}
					break;
				case ActionTask.View:
                    if ((currRecord != null) && (currRecord.DataItem != null) && (currRecord.RecordType == RecordType.DataRecord))
					{
						txtMaKho.Text = ((object)currRecord.Cells["ma_kho"].Value).ToString();
						txtMaVT.Text = ((object)currRecord.Cells["ma_vt"].Value).ToString();
						txtMa_vv.Text = ((object)currRecord.Cells["ma_vv"].Value).ToString().Trim();

						if (StartUp.M_QL_LOT_CK == "1")
							txtma_lot.Text = ((object)currRecord.Cells["lot_nbr"].Value).ToString().Trim();
						
						txtTonDau.Text=((object)currRecord.Cells["sl_kk_dvt_hai"].Value).ToString();
						
						lbTenKho.Text = StartupBase.M_LAN.Equals("V")?(currRecord.DataItem as System.Data.DataRowView)["ten_kho"].ToString():(currRecord.DataItem as System.Data.DataRowView)["ten_kho2"].ToString();
						lbTenVT.Text = StartupBase.M_LAN.Equals("V")?(currRecord.DataItem as System.Data.DataRowView)["ten_vt"].ToString():(currRecord.DataItem as System.Data.DataRowView)["ten_vt2"].ToString();
					}
					// View shows the OK-only button layout; focus moves to OK at Background
					// priority, after the window's pending higher-priority work.
					_confirmGridview.ButtonType = 1;
                    Dispatcher.BeginInvoke((Action)(() => { _confirmGridview.pnlButton.btnOk.Focus(); }), System.Windows.Threading.DispatcherPriority.Background, null);
					break;
			}
            // Handlers are called with null arguments to refresh the name label and txtMa_vv state
            // as if the user had left the box; the TextChanged logic runs twice, once through
            // LostFocus.
            txtMaKho.SearchInit();
            txtMaKho_LostFocus(null, null);
            txtMaKho_TextChanged(null, null);
			#region
            // Deferred to Background priority, so it runs after Form_Loaded returns: it
            // initialises the item and ma_vv lookups, fills the unit list, and selects the
            // record's dvt_hai.
            Dispatcher.BeginInvoke((Action)(() =>
            {
               
                txtMaVT.SearchInit();
                txtMa_vv.SearchInit();
              
                txtMa_vv_LostFocus(null, null);
                UpdateDvt();
                // Fewer than two units leaves nothing to choose, so cboDvt is read-only and
                // skipped by Tab, as it is in View mode.
                if (StartUp.currActionTask == ActionTask.View || tblDvt.Rows.Count < 2)
                {
                    cboDvt.IsReadOnly = true;

                    cboDvt.IsTabStop = false;
                }
                else
                {
                    cboDvt.IsReadOnly = false;

                    cboDvt.IsTabStop = true;
                }
                // currRecord is null when the browse table was empty; in Add mode with rows,
                // dvt_old is taken from the active browse record.
                if ((currRecord) == null)
                {
                    return;
                }
                System.Data.DataRowView item = (currRecord.DataItem as System.Data.DataRowView);

                dvt_old = item["dvt_hai"].ToString().Trim();
                // Compares trimmed strings; the last matching row wins, and no match leaves
                // SelectedIndex unchanged. With rows "cai","hop" and dvt_old "hop", index 1 is
                // selected.
                for (int i = 0; i < tblDvt.DefaultView.Count; i++)
                {
                    string dv = tblDvt.DefaultView[i]["dvt"].ToString().Trim();
                    if (dv.CompareTo(dvt_old) == 0)
                        cboDvt.SelectedIndex = i;
                }

            }), System.Windows.Threading.DispatcherPriority.Background, null);
			#endregion

			}
			catch(Exception ex)
			{
				// Any exception in the synchronous part shows its message, and the steps after the
				// failing one are skipped.
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Sets the shared edit-mode flag and enables or disables the unit combo with it.
		/// </summary>
		public void EnableEditMode(bool isEditMode)
		{
			FormInEditMode.IsEditMode = isEditMode;
			cboDvt.IsEnabled = isEditMode;

		}
        public bool IsChanged = false;
		private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
		{
			try
			{
                #region Lost Focus
				// When focus is in a TextBoxAutoComplete with a parent control, that control's
				// lost-focus check runs first, and a failed check stops OK so that an unconfirmed
				// lookup value is not saved. Only the exact type matches.
				if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
				{
					TextBoxAutoComplete txt = Keyboard.FocusedElement as TextBoxAutoComplete;
					if (txt.ParentControl != null)
					{
						if (!txt.ParentControl.CheckLostFocus())
							return;
					}
				}
                #endregion
				if (IsValid())
				{

					#region create key expression
					// Value for column that to locate the key field in table
					string keyEx = "";
                    // Key layout: ma_vt;ma_kho;period date as yyyyMMdd;ma_vv;unit (only when
                    // M_2DVT_CK is "1");lot. For item "A", store "K", no ma_vv or lot and unit "U"
                    // it is "A;K;" + date + ";;U;".
                    keyEx += txtMaVT.Text.Trim();
					keyEx += ";" + txtMaKho.Text.Trim();
					keyEx += ";" + String.Format("{0:yyyyMMdd}", StartUp.M_NGAY_KY1);
					keyEx += ";" + txtMa_vv.Text.Trim();
                    if (StartUp.M_2DVT_CK== "1")
						keyEx += ";" + cboDvt.DisplayText.Trim();
					keyEx += ";" + txtma_lot.Text.Trim();

					// Built the same way from the loaded values. The date part is identical in
					// both keys, so only user-edited fields can make them differ.
					string old_keyEx = "";
					old_keyEx += ma_vt_old.Trim();
					old_keyEx += ";" + ma_kho_old.Trim();
					old_keyEx += ";" + String.Format("{0:yyyyMMdd}", StartUp.M_NGAY_KY1);
					old_keyEx += ";" + ma_vv_old.Trim();
					if (StartUp.M_2DVT_CK=="1")
						old_keyEx += ";" + dvt_old.Trim();
					old_keyEx += ";" + ma_lot_old.Trim();
					#endregion

					#region Create sql filter
					// CreateSqlfilter combines each key string with StartUp.SqlTableKey to give
					// the WHERE text for the new and the old key.
					string currKeyExFilter = StartUp.CreateSqlfilter(StartUp.SqlTableKey, keyEx);
					string oldKeyExFilter = StartUp.CreateSqlfilter(StartUp.SqlTableKey, old_keyEx);
					#endregion


					#region check duplicate key
					// An unchanged key needs no database check and allows the update. A changed
					// key allows it only if no row already has the new key; Add mode also passes
					// here because its old key is nearly empty.
					bool no_duplicate_record = true;
					bool no_duplicate_update = false;
					if (keyEx.Equals(old_keyEx))//When current key not changed
						no_duplicate_record = false;

					if (no_duplicate_record)//Check the duplicate - Promise that a value for a primary key in table does not exists 
					{
						/*Promise that a value for a primary key in table does not exists */
						string sqlSelect = "Select * from " + StartUp.sqlTableName + " WHERE ";
						sqlSelect += currKeyExFilter;
						SqlCommand cmd = new SqlCommand(sqlSelect);
						// ExcuteReader returns a DataSet; its first table holds the rows matching
						// the new key.
						DataTable dt = JalroTra.StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
						if (dt.Rows.Count != 0)
						{
							no_duplicate_update = false;
						}
						else
						{
							no_duplicate_update = true;
						}

					}
					else
					{
						no_duplicate_update = true;
					}

					#endregion

					bool success = false;
					SqlCommand sqlUpdate;
					string sqlString;
					SqlCommand sqlInsert;
					string sqlselect, sqlFilter;
					switch (StartUp.currActionTask)
					{
						// In View, OK only closes the form as not cancelled.
						case ActionTask.View:
							this.IsCancel = false;
							this.Close();
							break;

						#region update a Table
						case ActionTask.Edit:
							#region sql delete update
							if (no_duplicate_update)
							{

								// The row is found through oldKeyExFilter, so key columns can be
								// rewritten to the new values in the same statement.
								sqlString = "Update " + StartUp.sqlTableName + " Set ";
								sqlString += "ma_kho =@ma_kho, ";

								sqlString += "ma_vv =@ma_vv, ";

								sqlString += "ma_vt =@ma_vt, ";

								sqlString += "lot_nbr =@lot_nbr, ";

								// dvt and sl_kk are computed on the server by dbo.GetDvtChuan and
								// dbo.GetSlChuan from ma_vt, the chosen dvt_hai and the entered
								// quantity.
								sqlString += "dvt = dbo.GetDvtChuan(@ma_vt), ";

								sqlString += "dvt_hai =@dvt_hai, ";

								sqlString += "sl_kk=dbo.GetSlChuan(@ma_vt, @dvt_hai, @sl_kk_dvt_hai), ";

								sqlString += "sl_kk_dvt_hai=@sl_kk_dvt_hai, ";

								sqlString += "[date]=@date, ";

								sqlString += "[time]=@time, ";

								sqlString += "user_id=@user_id ";
								sqlString += " WHERE " + oldKeyExFilter;

								sqlUpdate = new SqlCommand();
								sqlUpdate.CommandText = sqlString;

								sqlUpdate.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = txtMaKho.Text.Trim();

								sqlUpdate.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtMa_vv.Text.Trim();

								sqlUpdate.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = txtMaVT.Text.Trim();

								sqlUpdate.Parameters.Add("@lot_nbr", SqlDbType.VarChar).Value = txtma_lot.Text.Trim();

								// DisplayText is sent untrimmed here, while the key string used
								// the trimmed unit.
								sqlUpdate.Parameters.Add("@dvt_hai", SqlDbType.NVarChar).Value = cboDvt.DisplayText;

								sqlUpdate.Parameters.Add("@sl_kk_dvt_hai", SqlDbType.Decimal).Value = txtTonDau.nValue;

								sqlUpdate.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;

								// Time is stored as a 24-hour text, for example 14:05:09.
								sqlUpdate.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");

								sqlUpdate.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
							#endregion

								// The browse record is updated in memory only when the UPDATE
								// affects at least one row.
								if (JalroTra.StartupBase.SysObj.ExcuteNonQuery(sqlUpdate) > 0)
								{
						#region intialize records
                                    // Lookup RowResult rows supply ma_dvcs and the display names;
                                    // when a lookup has no row, its name columns are set to empty
                                    // strings.
                                    if (txtMaKho.RowResult != null)
                                        currRecord.Cells["ma_dvcs"].Value = txtMaKho.RowResult["ma_dvcs"].ToString().Trim();
                                    currRecord.Cells["ma_kho"].Value = txtMaKho.Text.Trim();
                                    currRecord.Cells["ma_vt"].Value = txtMaVT.Text.Trim();

                                    currRecord.Cells["lot_nbr"].Value = txtma_lot.Text.Trim();

									currRecord.Cells["ma_vv"].Value = txtMa_vv.Text.Trim();

									if ((txtMaVT != null) && (txtMaVT.RowResult != null))
									{
										(currRecord.DataItem as System.Data.DataRowView)["ten_vt"] = txtMaVT.RowResult["ten_vt"].ToString().Trim();
										(currRecord.DataItem as System.Data.DataRowView)["ten_vt2"] = txtMaVT.RowResult["ten_vt2"].ToString().Trim();
									}
									else
									{
										(currRecord.DataItem as System.Data.DataRowView)["ten_vt"] = "";
										(currRecord.DataItem as System.Data.DataRowView)["ten_vt2"] = "";
										
									}

                                    if ((txtMa_vv != null) && (txtMa_vv.RowResult != null))
                                    {
                                        (currRecord.DataItem as System.Data.DataRowView)["ten_vv"] = txtMa_vv.RowResult["ten_vv"].ToString().Trim();
                                        (currRecord.DataItem as System.Data.DataRowView)["ten_vv2"] = txtMa_vv.RowResult["ten_vv2"].ToString().Trim();
                                    }
                                    else
                                    {
                                        (currRecord.DataItem as System.Data.DataRowView)["ten_vv"] = "";
                                        (currRecord.DataItem as System.Data.DataRowView)["ten_vv2"] = "";
                                    }

									if ((txtMaKho != null) && (txtMaKho.RowResult != null))
									{
										(currRecord.DataItem as System.Data.DataRowView)["ten_kho"] = txtMaKho.RowResult["ten_kho"].ToString().Trim();
										(currRecord.DataItem as System.Data.DataRowView)["ten_kho2"] = txtMaKho.RowResult["ten_kho2"].ToString().Trim();
										(currRecord.DataItem as System.Data.DataRowView)["ma_dvcs"] = txtMaKho.RowResult["ma_dvcs"].ToString().Trim();
									}
									else
									{
										(currRecord.DataItem as System.Data.DataRowView)["ten_kho"] = "";
										(currRecord.DataItem as System.Data.DataRowView)["ten_kho2"] = "";
									}

									// Mirrors the audit values sent to the database, but the grid
									// shows M_User_Name while the database gets M_User_Id.
									currRecord.Cells["date"].Value = DateTime.Now.Date;
									currRecord.Cells["time"].Value = DateTime.Now.ToString("HH:mm:ss");
									currRecord.Cells["user_name"].Value = StartUp.M_User_Name;

									currRecord.Cells["sl_kk_dvt_hai"].Value = txtTonDau.nValue;
									currRecord.Cells["dvt_hai"].Value = cboDvt.DisplayText;

									if ((txtma_lot != null) && (txtma_lot.RowResult != null))
									{
										(currRecord.DataItem as System.Data.DataRowView)["ten_lot"] = txtma_lot.RowResult["ten_lot"].ToString().Trim();
										(currRecord.DataItem as System.Data.DataRowView)["ten_lot2"] = txtma_lot.RowResult["ten_lot2"].ToString().Trim();
									}
									else
									{
										(currRecord.DataItem as System.Data.DataRowView)["ten_lot"] = "";
										(currRecord.DataItem as System.Data.DataRowView)["ten_lot2"] = "";
									}

									success = true;
						#endregion
								}
								// The form closes as not cancelled whether or not any row was
								// affected.
								this.IsCancel = false;
								this.Close();
								break;
							}
							else
							{
								// Another row already has the new key: the message is shown and
								// the form stays open for correction.
								ExMessageBox.Show(1716, StartUp.SysObj,
												"Số liệu kiểm kê của mã vật tư này đã có!",
												"",
												MessageBoxButton.OK,
												MessageBoxImage.Asterisk);
								return;
							}
						#endregion
						#region sql update insert
						// Add repeats the duplicate query with the same filter it built earlier.
						case ActionTask.Add:
							sqlFilter = StartUp.CreateSqlfilter(StartUp.SqlTableKey, keyEx);

							sqlselect = "Select * from " + StartUp.sqlTableName + " WHERE ";
							sqlselect += sqlFilter;
							sqlInsert = new SqlCommand(sqlselect);

							DataTable dt = JalroTra.StartupBase.SysObj.ExcuteReader(sqlInsert).Tables[0];
							// An existing row only produces the message; break skips the insert
							// and the form stays open.
							if (dt.Rows.Count != 0)
							{
								ExMessageBox.Show(1721, StartUp.SysObj,
												"Số liệu kiểm kê của mã vật tư này đã có!",
												"",
												MessageBoxButton.OK,
												MessageBoxImage.Asterisk);
							}
							else
							{
							#region Sql Insert Command
								// ngay_kk gets the same period date that is part of the key, and
								// both audit sets (date/time/user_id and date0/time0/user_id0) get
								// the current moment and user.
								sqlString = "Insert into " +
									StartUp.sqlTableName + " (ngay_kk,ma_kho,ma_vv,ma_vt,lot_nbr,"
									+ "dvt,dvt_hai,"
									+ "sl_kk,sl_kk_dvt_hai,"
									+ "[date],[time],user_id,date0,time0,user_id0) VALUES " +
									" (@ngay_kk,@ma_kho,@ma_vv,@ma_vt,@lot_nbr,dbo.GetDvtChuan(@ma_vt),@dvt_hai,dbo.GetSlChuan(@ma_vt, @dvt_hai, @sl_kk_dvt_hai),@sl_kk_dvt_hai,@date,@time,@user_id,@date0,@time0,@user_id0)";


								sqlUpdate = new SqlCommand();
								sqlUpdate.CommandText = sqlString;

								// Parameter to Insert command
								sqlUpdate.Parameters.Add("@ngay_kk", SqlDbType.SmallDateTime).Value = StartUp.M_NGAY_KY1;
								sqlUpdate.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = txtMaKho.Text.Trim();
								sqlUpdate.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtMa_vv.Text.Trim();
								sqlUpdate.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = txtMaVT.Text.Trim();
								sqlUpdate.Parameters.Add("@lot_nbr", SqlDbType.VarChar).Value = txtma_lot.Text.Trim();
								sqlUpdate.Parameters.Add("@dvt_hai", SqlDbType.NVarChar).Value = cboDvt.DisplayText;
								sqlUpdate.Parameters.Add("@sl_kk_dvt_hai", SqlDbType.Decimal).Value = txtTonDau.nValue;
								sqlUpdate.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
								sqlUpdate.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
								sqlUpdate.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();//user_id0
								sqlUpdate.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
								sqlUpdate.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
								sqlUpdate.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
							#endregion
								// exe Insert command to insert a record
								if (JalroTra.StartupBase.SysObj.ExcuteNonQuery(sqlUpdate) > 0)
								{
						#region refind records
									// After a successful insert, a matching row is built for the
									// browse table so the grid shows the new entry without
									// reloading.
									DataRow dtrow = StartUp.dtBrowse.NewRow();
									#region Edit changed insert system
									dtrow["ngay_kk"] = StartUp.M_NGAY_KY1;
									dtrow["ma_kho"] = txtMaKho.Text.ToString();
									dtrow["ma_vv"] = txtMa_vv.Text.Trim();
									dtrow["ma_vt"] = txtMaVT.Text.ToString();
									dtrow["lot_nbr"] = txtma_lot.Text.ToString();

									if ((txtMaVT != null) && (txtMaVT.RowResult != null))
									{
										dtrow["ten_vt"] = txtMaVT.RowResult["ten_vt"].ToString().Trim();
										dtrow["ten_vt2"] = txtMaVT.RowResult["ten_vt2"].ToString().Trim();
									}
									else
									{
										dtrow["ten_vt"] = "";
										dtrow["ten_vt2"] = "";
									}

									if ((txtMaKho != null) && (txtMaKho.RowResult != null))
									{
										dtrow["ten_kho"] = txtMaKho.RowResult["ten_kho"].ToString().Trim();
										dtrow["ten_kho2"] = txtMaKho.RowResult["ten_kho2"].ToString().Trim();
										dtrow["ma_dvcs"] = txtMaKho.RowResult["ma_dvcs"].ToString().Trim();
									}
									else
									{
										dtrow["ten_kho"] = "";
										dtrow["ten_kho2"] = "";
									}

									
									if ((txtMa_vv != null) && (txtMa_vv.RowResult != null))
									{
										dtrow["ten_vv"] = txtMa_vv.RowResult["ten_vv"].ToString().Trim();
										dtrow["ten_vv2"] = txtMa_vv.RowResult["ten_vv2"].ToString().Trim();
									}
									else
									{
										dtrow["ten_vv"] = "";
										dtrow["ten_vv2"] = "";
									}
									dtrow["dvt_hai"]	= cboDvt.DisplayText;
									dtrow["sl_kk_dvt_hai"] = txtTonDau.nValue;

									// The creation and change audit columns get the same values,
									// as in the insert.
									dtrow["date"] = dtrow["date0"] = DateTime.Now.Date;
									dtrow["time"] = dtrow["time0"] = DateTime.Now.ToString("HH:mm:ss");
									dtrow["user_name"] = dtrow["user_name0"] = StartUp.M_User_Name;
									#endregion

									if ((txtma_lot != null) && (txtma_lot.RowResult != null))
									{
										dtrow["ten_lot"] = txtma_lot.RowResult["ten_lot"].ToString().Trim();
										dtrow["ten_lot2"] = txtma_lot.RowResult["ten_lot2"].ToString().Trim();
									}
									else
									{
										dtrow["ten_lot"] = "";
										dtrow["ten_lot2"] = "";
									}

                                    // Adding to StartUp.dtBrowse is what makes the new row appear
                                    // in the browse grid.
                                    StartUp.dtBrowse.Rows.Add(dtrow);
                                    
                        #endregion

									// select current record of browse forms when user edit record successfully
                                    Action action2 = (() =>
                                    {
                                        // Queued at Background priority so the grid has taken in
                                        // the new row before it is made active; nothing happens
                                        // when oBrowse is null.
                                        if (StartUp.oBrowse != null) StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = dtrow;
                                    });

									// show current record in main form
									Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, action2);
									success = true;
								}
								// Closes as not cancelled after the insert attempt, even when no
								// row was affected.
								this.IsCancel = false;
								this.Close();
							}
							break;
						#endregion
					};// End switch

				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
        }
		/// <summary>

		/// Method used to return status valid in form

		/// </summary>

		/// <returns>True: All info are valid. False: Some of those are invalid</returns>

		private bool IsValid()
		{
			// Store and item codes are checked in order with one message for the first empty one,
			// but the ton_kho_vv check below still runs, so two messages can appear.
			bool result = true;
            // SearchInit refreshes each lookup's RowResult before the checks read it.
            txtMaKho.SearchInit();
            txtMaVT.SearchInit();
			if (string.IsNullOrEmpty(txtMaKho.Text.Trim()))
			{
				result = false;
				ExMessageBox.Show(1725, StartUp.SysObj,
                            "Chưa nhập mã kho!",
                            "",
                            MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
				txtMaKho.IsFocus = true;
			}
			else if (string.IsNullOrEmpty(txtMaVT.Text.Trim()))
			{
				result = false;
				ExMessageBox.Show(1730, StartUp.SysObj,
								"Chưa nhập mã vật tư!",
								"",
								MessageBoxButton.OK,
								MessageBoxImage.Asterisk);
				txtMaVT.IsFocus = true;
			}

            // The store lookup's ton_kho_vv decides the rule: "0" forbids a ma_vv, "1" requires
            // one, and any other value or no lookup row skips the check.
            string ton_kho_vv = txtMaKho.RowResult != null ? txtMaKho.RowResult["ton_kho_vv"].ToString() : string.Empty;
            switch(ton_kho_vv)
            {
                case "0":
                    if (!string.IsNullOrEmpty(txtMa_vv.Text.Trim()))
                    {
                        result = false;

                        ExMessageBox.Show(1726, StartUp.SysObj,
                                    "Mã kho không theo dõi tồn theo dự án, không nhập mã dự án!",
                                    "",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                        txtMa_vv.IsFocus = true;
                    }
                    break;
                case "1":
                    if (string.IsNullOrEmpty(txtMa_vv.Text.Trim()))
                    {
                        result = false;
                        ExMessageBox.Show(1727, StartUp.SysObj,
                                    "Mã kho theo dõi tồn theo dự án, nhập mã dự án!",
                                    "",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                        txtMa_vv.IsFocus = true;
                    }
                    break;
            }
			// The lot is checked only when earlier checks passed and the box is visible; an empty
			// or unconfirmed lot is an error only when the box is editable.
			if (result && (txtma_lot.Visibility==Visibility.Visible))
			{
				if (string.IsNullOrEmpty(txtma_lot.Text.Trim()) || !txtma_lot.CheckLostFocus())
				{
					if (!txtma_lot.IsReadOnly)
					{
						result = false;
						ExMessageBox.Show(130, StartUp.SysObj,
										"Chưa nhập mã lô!",
										"",
										MessageBoxButton.OK,
										MessageBoxImage.Asterisk);
						txtma_lot.IsFocus = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Updates the item name label. A changed item refills the unit list and selects its first
		/// entry, the base unit, before cboDvt's read-only state is set again.
		/// </summary>
		private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
		{
			if (txtMaVT.RowResult != null)
			{
				this.lbTenVT.Text = StartupBase.M_LAN .Equals("V")?txtMaVT.RowResult["ten_vt"].ToString():txtMaVT.RowResult["ten_vt2"].ToString();
				if (txtMaVT.IsDataChanged)
				{
					UpdateDvt();
					cboDvt.SelectedIndex = 0;
				}

			}
			else
				this.lbTenVT.Text = String.Empty;
			if (StartUp.currActionTask == ActionTask.View || tblDvt.Rows.Count < 2)
			{
				cboDvt.IsReadOnly = true;

				cboDvt.IsTabStop = false;
			}
			else
			{
				cboDvt.IsReadOnly = false;

				cboDvt.IsTabStop = true;
			}
		}

		/// <summary>
		/// Shows the ma_vv name from the lookup row, or clears the label when there is none.
		/// </summary>
		private void txtMa_vv_LostFocus(object sender, RoutedEventArgs e)
		{
			if (txtMa_vv.RowResult != null)
                this.lbTen_vv.Text = StartupBase.M_LAN .Equals("V")?txtMa_vv.RowResult["ten_vv"].ToString():txtMa_vv.RowResult["ten_vv2"].ToString();
			else
				this.lbTen_vv.Text = String.Empty;
		}

		/// <summary>
		/// Refreshes the store name and then re-applies the ma_vv enable rule through
		/// txtMaKho_TextChanged.
		/// </summary>
		private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
		{
            
			if (txtMaKho.RowResult != null)
				this.lbTenKho.Text = StartupBase.M_LAN .Equals("V")?txtMaKho.RowResult["ten_kho"].ToString():txtMaKho.RowResult["ten_kho2"].ToString();
			else
				this.lbTenKho.Text = String.Empty;

			txtMaKho_TextChanged(null, null);
		}

		private void txtTonDau_GotFocus(object sender, RoutedEventArgs e)
		{
			// Selecting all lets a typed number replace the quantity.
			txtTonDau.SelectAll();
		}
		/// <summary>
		/// Without an item lookup row the current list is kept. With dvt "cai", dvt_hai "hop" and
		/// M_2DVT_CK "1" the list becomes "cai","hop"; an empty dvt_hai adds nothing. AcceptChanges
		/// leaves every row unchanged.
		/// </summary>
		private void UpdateDvt()
		{
			if (txtMaVT.RowResult == null)
				return;
			tblDvt.Rows.Clear();
			tblDvt.Rows.Add(txtMaVT.RowResult["dvt"].ToString());
			if (StartUp.M_2DVT_CK == "1")
			{
				string dvt_hai = txtMaVT.RowResult["dvt_hai"].ToString();
				if (dvt_hai != "")
					tblDvt.Rows.Add(dvt_hai);
			}
			tblDvt.AcceptChanges();
		}

		private void txtMaKho_TextChanged(object sender, TextChangedEventArgs e)
		{
            // Returns while txtMa_vv is not yet assigned, and in View, where fields never change
            // state.
            if (txtMa_vv == null)
                return;
            if (StartUp.currActionTask == ActionTask.View)
                return;
			txtMaKho.SearchInit();
			if (txtMaKho.RowResult != null)
			{
                // A lookup row that is Deleted or Detached cannot be read by column, so the method
                // stops.
                if (txtMaKho.RowResult.RowState == System.Data.DataRowState.Deleted || txtMaKho.RowResult.RowState == System.Data.DataRowState.Detached)
                    return;
                
                // Only ton_kho_vv "1" opens txtMa_vv. Any other value makes it read-only, drops it
                // from Tab order and clears it and its label, so no stale ma_vv is saved.
                if (txtMaKho.RowResult["ton_kho_vv"].ToString().Trim() == "1")
				{
					txtMa_vv.IsReadOnly = false;

					txtMa_vv.IsTabStop = true;
				}
				else
				{
					txtMa_vv.IsReadOnly = true;

					txtMa_vv.IsTabStop = false;

					txtMa_vv.Text = "";

					lbTen_vv.Text = "";
				}
			}
		}

		private void txtma_lot_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Limits lot lookups to the current item, with single quotes doubled: item A'B gives
			// ma_vt = 'A''B'.
			txtma_lot.FilterAdd = string.Format("ma_vt = '{0}'", txtMaVT.Text.Trim().Replace("'", "''"));
		}

		private void txtma_lot_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Empty text clears the lot name; non-empty text without a lookup row leaves the label
			// unchanged.
			if (!string.IsNullOrEmpty(txtma_lot.Text))
				{
					if (txtma_lot.RowResult != null)
					{
                        if (JalroTra.StartupBase.M_LAN == "V")
                            lblTen_lot.Text = txtma_lot.RowResult["ten_lot"].ToString();
                        else

                            lblTen_lot.Text = txtma_lot.RowResult["ten_lot2"].ToString();
					}
				}
            else
			{
				lblTen_lot.Text = string.Empty;
			}
		}
		
		private void txtMaVT_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (txtma_lot == null)
				return;
			
			// A new item code re-filters the lot lookup and re-applies the lot read-only rule.
			txtma_lot_PreviewGotFocus(null, null);
			SetReadonlyMaLot();
		}
		/// <summary>
		/// vt_ton_lot "1" on the item lookup row makes txtma_lot editable and a Tab stop; other
		/// values make it read-only without clearing its text. No row, or a Deleted or Detached
		/// row, leaves the state as it is.
		/// </summary>
		private void SetReadonlyMaLot()
		{
			
			if (txtMaVT == null)
				return;
			txtMaVT.SearchInit();
			if (txtMaVT.RowResult != null)
			{
                if (txtMaVT.RowResult.RowState == System.Data.DataRowState.Deleted || txtMaVT.RowResult.RowState == System.Data.DataRowState.Detached)
                    return;
                
                if (txtMaVT.RowResult["vt_ton_lot"].ToString().Trim() == "1")
				{
					txtma_lot.IsReadOnly = false;

					txtma_lot.IsTabStop = true;
				}
				else
				{
					txtma_lot.IsReadOnly = true;

					txtma_lot.IsTabStop = false;
				}
			}
		}


	}
}
