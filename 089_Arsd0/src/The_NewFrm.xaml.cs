/*
 * Adds, edits or views one row of the table named by StartUp.sqlTableName, keyed by ma_dvcs,
 * ma_kh, tk and a year (nam) taken from StartUp.M_NGAY_KY1. The constructor picks a record from
 * the browse grid, Form_Loaded fills and locks the editors according to StartUp.currActionTask,
 * and _confirmGridview_OnOk checks the key, runs a parameterized UPDATE or INSERT and refreshes
 * the grid. The old key values saved while loading in Edit mode let the OK handler tell a changed
 * key from an unchanged one and find the row to update. The LostFocus handlers stop both editors
 * of a no/co pair from holding nonzero values at once, and txtMaNT_ValueChanged locks the NT
 * editors when the currency equals StartUp.M_MA_NT0.
 */
#pragma warning disable 1591
using System;
using System.Diagnostics;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using SmDefine;
using Infragistics;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors.Events;


namespace Arsd0
{
	/// <summary>
	/// Interaction logic for NewFrm.xaml
	/// </summary>
	public partial class NewFrm : JalroTra.Form
	{
		/// <summary>
		/// Resource object looked up under the key IsInEditMode in the constructor. EnableEditMode
		/// writes to it, so it must be assigned before that method runs.
		/// </summary>
		private EditModeBindingObject _IsInEditMode;
		/// <summary>
		/// Grid record that the form reads in Form_Loaded and writes back to after a successful
		/// Edit. It stays null when the browse grid has no records, and every load branch checks
		/// for that before reading cells.
		/// </summary>
		public DataRecord currRecord
		{
			get { return (DataRecord)GetValue(currRecordProperty); }
			set { SetValue(currRecordProperty, value); }
		}
		/// <summary>
		/// Registered as a dependency property with a null default, so XAML can bind to the current
		/// record.
		/// </summary>
		public static readonly DependencyProperty currRecordProperty = DependencyProperty.Register("currRecord", typeof(DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));
		/// <summary>
		/// These three hold the key as it was loaded in Edit mode and stay empty in Add and View.
		/// The OK handler compares them with the typed key and puts them in the UPDATE's WHERE
		/// clause, so the row is found even when the user has changed its key.
		/// </summary>
		private string ma_kh_old = string.Empty;
		private string tk_old = string.Empty;
		private string ma_dvcs_old = string.Empty;
        /// <summary>
        /// Filled in Form_Loaded from the M_LAN option.
        /// </summary>
        private string M_LAN= string.Empty;
        public bool IsChanged = false;
		/// <summary>
		/// If the grid's active record is missing or has index -1, the first grid record is used
		/// and also made active, so the grid selection matches the form. With an empty grid,
		/// currRecord stays null.
		/// </summary>
		public NewFrm()
		{
			InitializeComponent();
			// FindResource throws when the key is absent, so the XAML must define IsInEditMode.
			this._IsInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
			// Must be set before Form_Loaded, which reads options and runs queries through
			// BindingSysObj.
			this.BindingSysObj = StartupBase.SysObj;
			if (StartUp.oBrowse.ActiveRecord != null && (StartUp.oBrowse.ActiveRecord).Index != -1)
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
		/// Runs once the window is loaded. It first appends a condition to the account box filter.
		/// When StartUp.ma_tk is set, only tk values starting with it are allowed, with single
		/// quotes doubled so the prefix stays inside the SQL string literal; a prefix of 13 gives
		/// "tk like '13%'".
		/// </summary>
		private void Form_Loaded(object sender, RoutedEventArgs e)
		{
			//Get ngon ngu
			M_LAN = BindingSysObj.GetOption("M_LAN").ToString();
			//Danh sách các tài khoản
			if(StartUp.ma_tk.Length>0)
                txtMaTaiKhoan.Filter += string.Format("tk_cn = 1 AND loai_tk = 1 and tk like '{0}%'", StartUp.ma_tk.Replace("'", "''"));
            else
                txtMaTaiKhoan.Filter += "tk_cn = 1 AND loai_tk = 1";

			//Số thập phân
			string M_IP_TIEN_NT = (this.BindingSysObj.GetOption("M_IP_TIEN_NT").ToString()??"");
			// The two format strings split the eight amount editors into four NT editors and four
			// VND editors.
			string M_IP_TIEN = (this.BindingSysObj.GetOption("M_IP_TIEN").ToString()??"");

			// When GetPeriodOfDate returns 1, the four DN editors become read-only, unfocusable
			// and skipped by Tab. The LostFocus handlers of the matching non-DN editors then copy
			// values into them instead.
			if ((LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1))
			{
                txtDuCoDNNT.IsReadOnly = txtDuNoDNNT.IsReadOnly = txtDuCoDNVND.IsReadOnly = txtDuNoDNVND.IsReadOnly = true;
                txtDuCoDNNT.Focusable = txtDuNoDNNT.Focusable = txtDuCoDNVND.Focusable = txtDuNoDNVND.Focusable = false;
                txtDuCoDNNT.IsTabStop = txtDuNoDNNT.IsTabStop = txtDuCoDNVND.IsTabStop = txtDuNoDNVND.IsTabStop = false;

			}
            txtDuCoNT.Format = txtDuNoDNNT.Format = txtDuCoDNNT.Format = txtDuNoNT.Format = M_IP_TIEN_NT;
            txtDuCoVND.Format = txtDuNoVND.Format = txtDuCoDNVND.Format = txtDuNoDNVND.Format = M_IP_TIEN;

			// Defaults that the Add branch may replace with values from the selected row.
			this.txtma_dvcs.Text = StartUp.M_MA_DVCS;
			this.lbTenDVCS.Text= StartUp.TenDVCS;

			LorlaNor.SysFunc.LoadIcon(this);
			// Any exception while filling the form is shown in a message box. Loading then carries
			// on to the dispatcher call below.
			try
			{
				//STARTING MODE
				switch (StartUp.currActionTask)
				{
					// Copies ma_dvcs, tk, the account name and ma_nt from the selected row, but
					// not ma_kh, so the user still has to enter the ma_kh part of the key. With no
					// usable record, ma_nt falls back to StartUp.M_MA_NT0.
					case ActionTask.Add:
						{
							if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
							{
								this.txtma_dvcs.Text = (currRecord.DataItem as DataRowView)["ma_dvcs"].ToString();
							    this.txtMaTaiKhoan.Text= (currRecord.DataItem as DataRowView)["tk"].ToString();
							    // StartupBase.M_LAN equal to "V" picks ten_tk; any other value
							    // picks ten_tk2. The same rule picks the name column in every
							    // lookup below.
							    this.lbTenTaiKhoan.Text= ((JalroTra.StartupBase.M_LAN.Equals("V"))? (currRecord.DataItem as DataRowView)["ten_tk"].ToString() : (currRecord.DataItem as DataRowView)["ten_tk2"].ToString());

                                this.txtMaNT.Text = (currRecord.DataItem as DataRowView)["ma_nt"].ToString();

							}
							else
							    this.txtMaNT.Text = StartUp.M_MA_NT0;
                            // A fixed StartUp.M_MA_DVCS locks the ma_dvcs box and starts focus on
                            // the account box. Otherwise focus starts on ma_dvcs.
                            if (!string.IsNullOrEmpty(StartUp.M_MA_DVCS))
                            {
                                txtma_dvcs.IsReadOnly = true;
                                txtMaTaiKhoan.IsFocus = true;
                            }
                            else
                                txtma_dvcs.IsFocus = true;

							break;
						}
					// Loads the key into both the editors and the *_old fields, then loads the
					// eight amounts through Value so the numeric editors receive the cell objects
					// directly.
					case ActionTask.Edit:
						{
							if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
							{

								this.txtMaTaiKhoan.Text = tk_old = currRecord.Cells["tk"].Value.ToString();
								this.txtMaKhach.Text = ma_kh_old = currRecord.Cells["ma_kh"].Value.ToString();
								this.txtma_dvcs.Text = ma_dvcs_old = currRecord.Cells["ma_dvcs"].Value.ToString();
								this.txtMaNT.Text = (currRecord.DataItem as DataRowView)["ma_nt"].ToString();

								txtDuCoVND.Value = currRecord.Cells["du_co00"].Value;
								txtDuNoVND.Value = currRecord.Cells["du_no00"].Value;
								txtDuCoNT.Value = currRecord.Cells["du_co_nt00"].Value;
								txtDuNoNT.Value = currRecord.Cells["du_no_nt00"].Value;
								txtDuCoDNVND.Value = currRecord.Cells["du_co1"].Value;
								txtDuNoDNVND.Value = currRecord.Cells["du_no1"].Value;
								txtDuCoDNNT.Value = currRecord.Cells["du_co_nt1"].Value;
								txtDuNoDNNT.Value = currRecord.Cells["du_no_nt1"].Value;

                                // Each SearchInit is followed by a direct call to the matching
                                // PreviewLostFocus handler, which reads RowResult to fill the name
                                // label. The handlers never use their arguments, so passing nulls
                                // works. The account handler also overwrites txtMaNT with the
                                // account's ma_nt when its lookup row exists.
                                this.txtma_dvcs.SearchInit();
                                txtma_dvcs_PreviewLostFocus(null, null);

                                this.txtMaKhach.SearchInit();
                                txtMaKhach_PreviewLostFocus(null, null);

                                this.txtMaTaiKhoan.SearchInit();
                                txtMaTaiKhoan_PreviewLostFocus(null,null);
							}
                            if (!string.IsNullOrEmpty(StartUp.M_MA_DVCS))
                            {
                                txtma_dvcs.IsReadOnly = true;
                                txtMaTaiKhoan.IsFocus = true;
                            }
                            else
                                txtma_dvcs.IsFocus = true;
							break;
						}
					// Fills the same editors as Edit, but the old key is not recorded because OK
					// in View only closes the form.
					case ActionTask.View:
						{

                            if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                            {
                                this.txtma_dvcs.Text = currRecord.Cells["ma_dvcs"].Value.ToString();
                                this.txtMaTaiKhoan.Text = currRecord.Cells["tk"].Value.ToString();
                                this.txtMaKhach.Text = currRecord.Cells["ma_kh"].Value.ToString();
                                this.txtMaNT.Text = (currRecord.DataItem as DataRowView)["ma_nt"].ToString();

                                txtDuCoVND.Text = currRecord.Cells["du_co00"].Value.ToString();
                                txtDuNoVND.Text = currRecord.Cells["du_no00"].Value.ToString();
                                txtDuCoNT.Text = currRecord.Cells["du_co_nt00"].Value.ToString();
                                txtDuNoNT.Text = currRecord.Cells["du_no_nt00"].Value.ToString();
                                txtDuCoDNVND.Value = currRecord.Cells["du_co1"].Value;
                                txtDuNoDNVND.Value = currRecord.Cells["du_no1"].Value;
                                txtDuCoDNNT.Value = currRecord.Cells["du_co_nt1"].Value;
                                txtDuNoDNNT.Value = currRecord.Cells["du_no_nt1"].Value;

                                this.txtma_dvcs.SearchInit();
                                txtma_dvcs_PreviewLostFocus(null, null);

                                this.txtMaKhach.SearchInit();
                                txtMaKhach_PreviewLostFocus(null, null);

                                this.txtMaTaiKhoan.SearchInit();
                                txtMaTaiKhoan_PreviewLostFocus(null, null);
                            }
							break;
						}
				}
			}
			catch (Exception error)
			{
                // Shows only the exception text; the form stays open in whatever partly filled
                // state it reached.
                MessageBox.Show(error.Message);
			}
            // Queued at Background priority so it runs after the load work ahead of it. The lock
            // state of the NT editors then follows whatever txtMaNT holds at that point, even if
            // the switch above threw.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMaNT_ValueChanged();
            }), System.Windows.Threading.DispatcherPriority.Background);
		}

		/// <summary>
		/// Bindings that read IsEditMode from the shared resource update when this flag is set.
		/// </summary>
		public void EnableEditMode(bool isEditMode)
		{
			this._IsInEditMode.IsEditMode = isEditMode;

		}

		private static string AddKeyFilter(SqlCommand cmd, string prefix, string ma_dvcs, string ma_kh, string tk)
		{
			cmd.Parameters.Add("@" + prefix + "ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
			cmd.Parameters.Add("@" + prefix + "ma_kh", SqlDbType.VarChar).Value = ma_kh;
			cmd.Parameters.Add("@" + prefix + "tk", SqlDbType.VarChar).Value = tk;
			// nam is the year of StartUp.M_NGAY_KY1, turned into a string and sent as Char.
			cmd.Parameters.Add("@" + prefix + "nam", SqlDbType.Char).Value = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString();
			return "ma_dvcs = @" + prefix + "ma_dvcs AND ma_kh = @" + prefix + "ma_kh AND tk = @" + prefix + "tk AND nam = @" + prefix + "nam";
		}

		/// <summary>
		/// Sự kiện xác nhận dữ liệu
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
		{
			// Runs the whole OK path: field validation, a key uniqueness check, then a branch on
			// StartUp.currActionTask. Any exception, including a SQL error, is shown in a message
			// box and leaves the form open.
			try
			{
                Debug.WriteLine("_confirmGridview_OnOk: " + DateTime.Now.ToShortTimeString());
                // The type match is exact, so only a TextBoxAutoComplete itself, not a subclass,
                // is checked. If its parent control's CheckLostFocus returns false, the save stops
                // before any query runs.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    TextBoxAutoComplete uibefore = Keyboard.FocusedElement as TextBoxAutoComplete;
                    if (uibefore.ParentControl != null)
                    {
                        if (!uibefore.ParentControl.CheckLostFocus()) return;
                    }
                }                
				// The new key is joined with ";" separators. The values A, K1 and T1 with year Y
				// give "A;K1;T1;Y".
				string ma_dvcs  =txtma_dvcs.Text.Trim();
				string keyCheck="";
				keyCheck+= txtma_dvcs.Text.Trim();
				keyCheck+= ";"+txtMaKhach.Text.Trim();
				keyCheck+= ";"+txtMaTaiKhoan.Text.Trim();
				keyCheck+= ";"+LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);

				// In Add the old fields are empty, so keyCheck0 is ";;;Y". It equals keyCheck only
				// when all three typed fields are blank.
				string keyCheck0="";
				keyCheck0+= ma_dvcs_old.Trim();
				keyCheck0+= ";"+ma_kh_old.Trim();
				keyCheck0+= ";"+tk_old.Trim();
				keyCheck0+= ";"+LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);


				// check is true when the key differs from the loaded one and so has to be looked
				// up. check_key is true when saving may go ahead, either because the key is
				// unchanged or because no row holds the new key.
				bool check=true;
				/// so sánh của muốn thì dùng == nếu mà muốn so sánh giá trị bên trong thì phải sử dụng equals
				/// dùng Equals ở đây để kiểm tra coi key in mới có giống với key cũ không
				bool check_key=false;
				if (keyCheck.Equals(keyCheck0))
				{
					check=false;
				}
				if (check)
				{
					SqlCommand cmd1			= new SqlCommand();
					string s1		  		="SELECT * FROM "+StartUp.sqlTableName+" WHERE ";
					s1+= AddKeyFilter(cmd1, "k_", txtma_dvcs.Text.Trim(), txtMaKhach.Text.Trim(), txtMaTaiKhoan.Text.Trim());
					cmd1.CommandText		= s1;
					DataTable dt1			= this.BindingSysObj.ExcuteReader(cmd1).Tables[0];
					// Any row already holding the new key counts as a duplicate.
					if (dt1.Rows.Count!=0)
					{
						check_key=false;

					}
					else
						check_key= true;
				}
				else
				{
					check_key= true;
				}
				// STARTING MODE
				SqlCommand cmd;
				DataTable dt;
				switch (StartUp.currActionTask)
				{
					// View writes nothing and only closes the form.
					case ActionTask.View:
						{
							this.Close();
							break;
						}
					case ActionTask.Edit:
						{
							// check_key is false only when the changed key already exists on
							// another row.
							if (check_key)
							{
								// The SET list includes the key columns, so an edit can move the
								// row to a new key. The WHERE clause uses the old key through the
								// k_ parameters, which keeps it apart from the new values bound to
								// @ma_dvcs, @tk and @ma_kh.
								string s = "Update " + StartUp.sqlTableName + " Set ";
								s+="ma_dvcs =@ma_dvcs, ";
                                s += "tk =@tk, ";
								s+="ma_kh =@ma_kh, ";
								s+="ma_nt =@ma_nt, ";
								s+="du_no00=@du_no00, ";
								s+="du_co00=@du_co00, ";
								s+="du_no_nt00=@du_no_nt00, ";
								s+="du_co_nt00=@du_co_nt00, ";
								s+="du_no1=@du_no1, ";
								s+="du_co1=@du_co1, ";
								s+="du_no_nt1=@du_no_nt1, ";
								s+="du_co_nt1=@du_co_nt1, ";
								s+="[date]=@date, ";
								s+="[time]=@time, ";
								s+="user_id=@user_id, ";
								s+="user_name=@user_name ";

								//Get command
								SqlCommand sql = new SqlCommand();
								s+=" WHERE "+AddKeyFilter(sql, "k_", ma_dvcs_old.Trim(), ma_kh_old.Trim(), tk_old.Trim());
								sql.CommandText = s;

								sql.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtma_dvcs.Text.Trim();
								sql.Parameters.Add("@tk", SqlDbType.VarChar).Value = txtMaTaiKhoan.Text.Trim();
								sql.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtMaKhach.Text.Trim();
								sql.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = txtMaNT.Text.Trim();
								sql.Parameters.Add("@du_no00", SqlDbType.Decimal).Value =txtDuNoVND.nValue;
								sql.Parameters.Add("@du_co00", SqlDbType.Decimal).Value = txtDuCoVND.nValue;
								sql.Parameters.Add("@du_no_nt00", SqlDbType.Decimal).Value =  txtDuNoNT.nValue;
								sql.Parameters.Add("@du_co_nt00", SqlDbType.Decimal).Value = txtDuCoNT.nValue;
								sql.Parameters.Add("@du_no1", SqlDbType.Decimal).Value =  txtDuNoDNVND.nValue;
								sql.Parameters.Add("@du_co1", SqlDbType.Decimal).Value =  txtDuCoDNVND.nValue;
								sql.Parameters.Add("@du_no_nt1", SqlDbType.Decimal).Value =   txtDuNoDNNT.nValue;
								sql.Parameters.Add("@du_co_nt1", SqlDbType.Decimal).Value =  txtDuCoDNNT.nValue;   
								// The date column gets only the date part, and time gets an
								// "HH:mm:ss" string. user_name comes from the first row of
								// UserInfo, so that table must have at least one row.
								sql.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
								sql.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
								sql.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
								sql.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
						
								// When a row was updated, the new values are copied into the grid
								// cells so the browse list shows the edit without a reload. The
								// form closes whether or not a row was affected.
								if (this.BindingSysObj.ExcuteNonQuery(sql) > 0)
								{
									currRecord.Cells["ma_dvcs"].Value = txtma_dvcs.Text.Trim();
								    currRecord.Cells["tk"].Value = txtMaTaiKhoan.Text.Trim();
								    currRecord.Cells["ma_kh"].Value = txtMaKhach.Text.Trim();
									currRecord.Cells["ma_nt"].Value = txtMaNT.Text.Trim();
									// Only one name cell is written: ten_kh when M_LAN is "V",
									// otherwise ten_kh2. This happens only when the customer
									// lookup returned a row.
									if (txtMaKhach.RowResult != null)
										if (StartupBase.M_LAN.Equals("V"))
											currRecord.Cells["ten_kh"].Value = txtMaKhach.RowResult["ten_kh"].ToString().Trim();
										else
											currRecord.Cells["ten_kh2"].Value = txtMaKhach.RowResult["ten_kh2"].ToString().Trim();
									// The grid cell gets a short date string, while the database
									// received a date value.
									currRecord.Cells["date"].Value = DateTime.Now.ToShortDateString();
                                    currRecord.Cells["time"].Value = DateTime.Now.ToString("HH:mm:ss");
                                    currRecord.Cells["user_name"].Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                    currRecord.Cells["du_no00"].Value = txtDuNoVND.nValue;
                                    currRecord.Cells["du_co00"].Value = txtDuCoVND.nValue;
                                    currRecord.Cells["du_no_nt00"].Value = txtDuNoNT.nValue;
                                    currRecord.Cells["du_co_nt00"].Value = txtDuCoNT.nValue;
                                    currRecord.Cells["du_no1"].Value = txtDuNoDNVND.nValue;
                                    currRecord.Cells["du_co1"].Value = txtDuCoDNVND.nValue;
                                    currRecord.Cells["du_no_nt1"].Value = txtDuNoDNNT.nValue;
                                    currRecord.Cells["du_co_nt1"].Value = txtDuCoDNNT.nValue;
                                    
									check = true;
								}
							this.Close();

                            }
							else
							{
								// Duplicate key: the message is shown, focus goes to the account
								// box, and the form stays open for correction.
								ExMessageBox.Show(1895, StartupBase.SysObj, "Trùng tài khoản và mã khách hàng!", "Accounting Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							    txtMaTaiKhoan.IsFocus = true;
							}

							break;
						}
					// Add always queries for the typed key, because the empty old key makes
					// check_key unreliable here.
					case ActionTask.Add:
						{
							cmd = new SqlCommand();

							string s ="Select * from "+StartUp.sqlTableName+" WHERE ";
							s+=AddKeyFilter(cmd, "k_", txtma_dvcs.Text.Trim(), txtMaKhach.Text.Trim(), txtMaTaiKhoan.Text.Trim());
							cmd.CommandText = s;
							dt = this.BindingSysObj.ExcuteReader(cmd).Tables[0];
							// The duplicate check runs first. An empty ma_kh is reported only when
							// no row already has that key with an empty ma_kh.
							if (dt.Rows.Count!=0)
							{
								ExMessageBox.Show(1900, StartupBase.SysObj, "Trùng tài khoản và mã khách hàng!", "Accounting Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtMaTaiKhoan.IsFocus = true;
							}
							else
								if (string.IsNullOrEmpty(txtMaKhach.Text.Trim().ToString()))
								{
									ExMessageBox.Show(1905, StartupBase.SysObj, "Chưa nhập mã khách hàng!", "Accounting Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									txtMaKhach.IsFocus = true;
								}
								else
								{
									// Both column sets, date0/time0/user_id0/user_name0 and
									// date/time/user_id/user_name, receive the current date, time
									// and user.
									string s2 = "Insert into " + StartUp.sqlTableName + " (nam,ma_dvcs,tk,ma_kh,ma_nt,du_no00,du_co00,du_no_nt00,du_co_nt00,du_no1,du_co1,du_no_nt1,du_co_nt1,[date],[time],user_id,user_name,date0,time0,user_id0,user_name0) ";
									s2+="VALUES ";
									s2+=" (@nam,@ma_dvcs,@tk,@ma_kh,@ma_nt,@du_no00,@du_co00,@du_no_nt00,@du_co_nt00,@du_no1,@du_co1,@du_no_nt1,@du_co_nt1,@date,@time,@user_id,@user_name,@date0,@time0,@user_id0,@user_name0) ";
									SqlCommand sql = new SqlCommand();
									sql.CommandText = s2;
									sql.Parameters.Add("@nam", SqlDbType.Char).Value = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString();
									sql.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = ma_dvcs;
								    sql.Parameters.Add("@tk", SqlDbType.VarChar).Value = txtMaTaiKhoan.Text.Trim();
									sql.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtMaKhach.Text.Trim();
									sql.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = txtMaNT.Text.Trim();
									sql.Parameters.Add("@du_no00", SqlDbType.Decimal).Value = txtDuNoVND.nValue;
									sql.Parameters.Add("@du_co00", SqlDbType.Decimal).Value = txtDuCoVND.nValue;
									sql.Parameters.Add("@du_no_nt00", SqlDbType.Decimal).Value = txtDuNoNT.nValue;
									sql.Parameters.Add("@du_co_nt00", SqlDbType.Decimal).Value = txtDuCoNT.nValue;
									sql.Parameters.Add("@du_no1", SqlDbType.Decimal).Value = txtDuNoDNVND.nValue;
									sql.Parameters.Add("@du_co1", SqlDbType.Decimal).Value = txtDuCoDNVND.nValue;
									sql.Parameters.Add("@du_no_nt1", SqlDbType.Decimal).Value = txtDuNoDNNT.nValue;
									sql.Parameters.Add("@du_co_nt1", SqlDbType.Decimal).Value = txtDuCoDNNT.nValue;   
									sql.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
									sql.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
									sql.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
									sql.Parameters.Add("@user_name0", SqlDbType.VarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();     
									sql.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
									sql.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
									sql.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
									sql.Parameters.Add("@user_name", SqlDbType.VarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
					
									// After an insert, the whole StartUp.dt is reloaded through
									// StartUp.cmd and bound back to the grid. Each row matching
									// the trimmed ma_dvcs, ma_kh and tk queues a Background call
									// that makes it the active item, so the selection is set after
									// the grid has rebuilt its records.
									if (this.BindingSysObj.ExcuteNonQuery(sql) > 0)
									{
                                        StartUp.dt = StartupBase.SysObj.ExcuteReader(StartUp.cmd).Tables[0];
										StartUp.oBrowse.frmBrw.oBrowse.DataSource = StartUp.dt.DefaultView;

										for (int i = 0; i < StartUp.dt.Rows.Count; i++)
										{

											DataRow _dr = StartUp.dt.Rows[i];
											if (_dr["ma_dvcs"].ToString().Trim() == ma_dvcs.Trim() && _dr["ma_kh"].ToString().Trim() == txtMaKhach.Text.Trim() && _dr["tk"].ToString().Trim() == txtMaTaiKhoan.Text.Trim())
												this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = _dr; }));
										}
										check = true;
									}
									// Closes whether or not the insert affected a row; the
									// duplicate and empty ma_kh branches keep the form open.
									this.Close();
								}

							break;
						}
				}
			}

			catch (Exception error)
			{
				System.Windows.MessageBox.Show(error.Message);
			}

		}

		

		/// <summary>
		/// The value is read as a string and parsed; anything unparsable resets the editor to 0. A
		/// nonzero amount zeroes the VND co editors. When the period is 1, the amount is also
		/// copied into txtDuNoDNVND; typing 500 sets txtDuCoVND and txtDuCoDNVND to 0 and
		/// txtDuNoDNVND to 500.
		/// </summary>
		private void txtDuNoVND_LostFocus(object sender, RoutedEventArgs e)
		{
			var value = ((Infragistics.Windows.Editors.ValueEditor)(sender as NumericTextBox)).Value.ToString();
			decimal result;
			if (decimal.TryParse(value, out result))
			{
				if (result != 0)
				{
					txtDuCoVND.Value = 0;
					txtDuCoDNVND.Value = 0;
					if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
					{
						txtDuCoDNNT.Value = 0;
						txtDuCoDNVND.Value = 0;
					}
				}
                // LostFocus bubbles up from parts inside the editor. The IsFocusWithin test keeps
                // the copy from running while focus is still inside txtDuNoVND.
                if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1 && !txtDuNoVND.IsFocusWithin) txtDuNoDNVND.Value = result;
			}
			else txtDuNoVND.Value = 0;
		}

		/// <summary>
		/// Same rules as txtDuNoVND_LostFocus with the sides swapped: a nonzero value zeroes the no
		/// editors, and in period 1 it is copied into txtDuCoDNVND.
		/// </summary>
		private void txtDuCoVND_LostFocus(object sender, RoutedEventArgs e)
		{
			var value = ((Infragistics.Windows.Editors.ValueEditor)(sender as NumericTextBox)).Value.ToString();
			decimal result;
			if (decimal.TryParse(value, out result))
			{
				if (result != 0)
				{
					txtDuNoVND.Value = 0;
					txtDuNoDNVND.Value = 0;
					if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
					{
						txtDuNoDNNT.Value = 0;
						txtDuNoDNVND.Value = 0;
					}
				}
				if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1 && !txtDuCoVND.IsFocusWithin) txtDuCoDNVND.Value = result;
			}
			else txtDuCoVND.Value = 0;
		}

		/// <summary>
		/// NT counterpart of txtDuNoVND_LostFocus. A nonzero value zeroes the NT co editors and, in
		/// period 1, is copied into txtDuNoDNNT.
		/// </summary>
		private void txtDuNoNT_LostFocus(object sender, RoutedEventArgs e)
		{
			var value = ((Infragistics.Windows.Editors.ValueEditor)(sender as NumericTextBox)).Value.ToString();
			decimal result;
			if (decimal.TryParse(value, out result))
			{
				if (result != 0)
				{
					txtDuCoNT.Value = 0;
					txtDuCoDNNT.Value = 0;
					if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
					{
						txtDuCoDNNT.Value = 0;
						txtDuCoDNVND.Value = 0;
					}
				}
				if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1 && !txtDuNoNT.IsFocusWithin) txtDuNoDNNT.Value = result;
			}
			else txtDuNoNT.Value = 0;
		}

		/// <summary>
		/// NT counterpart of txtDuCoVND_LostFocus. A nonzero value zeroes the NT no editors and, in
		/// period 1, is copied into txtDuCoDNNT.
		/// </summary>
		private void txtDuCoNT_LostFocus(object sender, RoutedEventArgs e)
		{
			var value = ((Infragistics.Windows.Editors.ValueEditor)(sender as NumericTextBox)).Value.ToString();
			decimal result;
			if (decimal.TryParse(value, out result))
			{
				if (result != 0)
				{
					txtDuNoNT.Value = 0;
					txtDuNoDNNT.Value = 0;
					if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
					{
						txtDuNoDNNT.Value = 0;
						txtDuNoDNVND.Value = 0;
					}
				}
				if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1 && !txtDuCoNT.IsFocusWithin) txtDuCoDNNT.Value = result;
			}
			else txtDuCoNT.Value = 0;
		}

		/// <summary>
		/// The DN handlers only clear the other side when their value is nonzero, and they copy
		/// nothing. An unparsable value resets the sender, not a fixed editor.
		/// </summary>
		private void txtDuNoDNVND_LostFocus(object sender, RoutedEventArgs e)
		{
			var value = ((Infragistics.Windows.Editors.ValueEditor)(sender as NumericTextBox)).Value.ToString();
			decimal result;
			if (decimal.TryParse(value, out result))
			{
				if (result != 0)
				{
					txtDuCoDNNT.Value = 0;
					txtDuCoDNVND.Value = 0;
				}
			}
			else (sender as NumericTextBox).Value = 0;
		}

		/// <summary>
		/// A nonzero value clears both DN no editors; an unparsable one resets the sender to 0.
		/// </summary>
		private void txtDuCoDNVND_LostFocus(object sender, RoutedEventArgs e)
		{
			var value = ((Infragistics.Windows.Editors.ValueEditor)(sender as NumericTextBox)).Value.ToString();
			decimal result;
			if (decimal.TryParse(value, out result))
			{
				if (result != 0)
				{
					txtDuNoDNNT.Value = 0;
					txtDuNoDNVND.Value = 0;
				}
			}
			else (sender as NumericTextBox).Value = 0;
		}

		/// <summary>
		/// A nonzero value clears both DN co editors; an unparsable one resets the sender to 0.
		/// </summary>
		private void txtDuNoDNNT_LostFocus(object sender, RoutedEventArgs e)
		{
			var value = ((Infragistics.Windows.Editors.ValueEditor)(sender as NumericTextBox)).Value.ToString();
			decimal result;
			if (decimal.TryParse(value, out result))
			{
				if (result != 0)
				{
					txtDuCoDNNT.Value = 0;
					txtDuCoDNVND.Value = 0;
				}
			}
			else (sender as NumericTextBox).Value = 0;
		}

		/// <summary>
		/// A nonzero value clears both DN no editors; an unparsable one resets the sender to 0.
		/// </summary>
		private void txtDuCoDNNT_LostFocus(object sender, RoutedEventArgs e)
		{
			var value = ((Infragistics.Windows.Editors.ValueEditor)(sender as NumericTextBox)).Value.ToString();
			decimal result;
			if (decimal.TryParse(value, out result))
			{
				if (result != 0)
				{
					txtDuNoDNNT.Value = 0;
					txtDuNoDNVND.Value = 0;
				}
			}
			else (sender as NumericTextBox).Value = 0;
		}

		/// <summary>
		/// Only writes a debug trace with the time.
		/// </summary>
		private void txtMaKhach_GotFocus(object sender, RoutedEventArgs e)
		{
            Debug.WriteLine("txtMaKhach_GotFocus: " + DateTime.Now.ToShortTimeString());
		}

		/// <summary>
		/// Closes without touching the database or the grid.
		/// </summary>
		private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Each amount editor selects its whole content on focus, so typing replaces the old value
		/// instead of adding to it.
		/// </summary>
		private void txtDuNoVND_GotFocus(object sender, RoutedEventArgs e)
		{
			txtDuNoVND.SelectAll();
		}
		private void txtDuNoDNVND_GotFocus(object sender, RoutedEventArgs e)
		{
			txtDuNoDNVND.SelectAll();
		}
		private void txtDuCoVND_GotFocus(object sender, RoutedEventArgs e)
		{
			txtDuCoVND.SelectAll();
		}
		private void txtDuCoDNVND_GotFocus(object sender, RoutedEventArgs e)
		{
			txtDuCoDNVND.SelectAll();
		}
		private void txtDuNoNT_GotFocus(object sender, RoutedEventArgs e)
		{
			txtDuNoNT.SelectAll();
		}
		private void txtDuNoDNNT_GotFocus(object sender, RoutedEventArgs e)
		{
			txtDuNoDNNT.SelectAll();
		}
		private void txtDuCoNT_GotFocus(object sender, RoutedEventArgs e)
		{
			txtDuCoNT.SelectAll();
		}
		private void txtDuCoDNNT_GotFocus(object sender, RoutedEventArgs e)
		{
			txtDuCoDNNT.SelectAll();
		}

        /// <summary>
        /// Shows the ma_dvcs name from the lookup row: ten_dvcs when M_LAN is "V", otherwise
        /// ten_dvcs2. With no lookup row the label is cleared. Form_Loaded also calls it directly.
        /// </summary>
        private void txtma_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_dvcs.RowResult != null)
                lbTenDVCS.Text = StartupBase.M_LAN.Equals("V") ? txtma_dvcs.RowResult["ten_dvcs"].ToString(): txtma_dvcs.RowResult["ten_dvcs2"].ToString();
                else lbTenDVCS.Text = string.Empty;
        }

        /// <summary>
        /// Besides filling the account name, it copies the account's ma_nt into txtMaNT and
        /// reapplies the NT locking. Picking another account can therefore make the NT editors
        /// editable or zero them.
        /// </summary>
        private void txtMaTaiKhoan_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Debug.WriteLine("txtMaTaiKhoan_LostFocus: " + DateTime.Now.ToShortTimeString());
            if (txtMaTaiKhoan.RowResult != null) 
			{
                lbTenTaiKhoan.Text = StartupBase.M_LAN.Equals("V") ? txtMaTaiKhoan.RowResult["ten_tk"].ToString() : txtMaTaiKhoan.RowResult["ten_tk2"].ToString();
                txtMaNT.Text=txtMaTaiKhoan.RowResult["ma_nt"].ToString();
                txtMaNT_ValueChanged();
			}
            else lbTenTaiKhoan.Text = string.Empty; 
        }

        /// <summary>
        /// Shows ten_kh or ten_kh2 from the lookup row, or clears the label when there is no lookup
        /// row.
        /// </summary>
        private void txtMaKhach_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaKhach.RowResult != null) lbTenKhach.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            else lbTenKhach.Text = string.Empty; 
        }
		
		/// <summary>
		/// Not tied to an event. It is called after loading and from the account lookup. When the
		/// trimmed txtMaNT equals StartUp.M_MA_NT0 by an exact, case-sensitive match, the four NT
		/// amounts are zeroed, made read-only and skipped by Tab. Any other currency unlocks them
		/// and keeps their values.
		/// </summary>
		private void txtMaNT_ValueChanged()
		{
			if (txtMaNT.Text.Trim().Equals(StartUp.M_MA_NT0))
			{
				txtDuNoNT.Value = 0;
				txtDuNoDNNT.Value = 0;
				txtDuCoNT.Value = 0;
				txtDuCoDNNT.Value = 0;
				txtDuNoNT.IsTabStop = false;
				txtDuNoDNNT.IsTabStop = false;
				txtDuCoNT.IsTabStop = false;
				txtDuCoDNNT.IsTabStop = false;
				txtDuNoNT.IsReadOnly = true;
				txtDuNoDNNT.IsReadOnly = true;
				txtDuCoNT.IsReadOnly = true;
				txtDuCoDNNT.IsReadOnly = true;
                return;
			}
            else
            {
                txtDuNoNT.IsTabStop = true;
                txtDuNoDNNT.IsTabStop = true;
                txtDuCoNT.IsTabStop = true;
                txtDuCoDNNT.IsTabStop = true;
                txtDuNoNT.IsReadOnly = false;
                txtDuNoDNNT.IsReadOnly = false;
                txtDuCoNT.IsReadOnly = false;
                txtDuCoDNNT.IsReadOnly = false;
                return;
            }
		}
       
	}
}
