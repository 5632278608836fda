/*
 * Filter window that collects a date, a unit-code prefix, grid conditions and a layout choice. On
 * OK it hands them to StartUp.CallGridVouchers, storing the date as text in StartUp.tbinfo. It
 * also maintains the debit and credit account pairs kept in table dmtdtt. LoadAccount shows the
 * TIEN_HD and TIEN_TT pairs in text boxes. EditTk copies the table into tbMau and opens a browse
 * grid on it. Grid events track the active record and uppercase its account cells, and F3 edits
 * one row in a dialog. After the grid closes, every row of tbMau is written back in one batched
 * UPDATE and the text boxes are reloaded.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JalroTra;

namespace ZCCOBCTDTT2
{
    public partial class FrmLoc
    {
        #region Khoi tao!!!

        public FrmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            this.BindingSysObj = StartupBase.SysObj;

          

        }

        static public string sqlTableUpdateName = "dmtdtt";
        static public string sqlTableName = "dmtdtt";
        static public string sqlTableView = "dmtdtt";
        static public string SqlTableKey = "ten";
        static public SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        static public string currSqlTableKey = string.Empty;
        static public string titleWindow = string.Empty;
        static public bool IsLoadFromLookUp = false;
        static public System.Data.DataTable LastEditTable = null;
        public bool isFirstLoad = true;
        static public LorlaNor.SM.FrameBrowse.FrameBrowse frame_Browse;
        public static System.Data.DataRow CommandInfo;
        /// <summary>
        /// Last record activated in the browse grid; F3 edits this record and does nothing while it
        /// is null.
        /// </summary>
        private Infragistics.Windows.DataPresenter.DataRecord DataRec = null;
        /// <summary>
        /// Snapshot of dmtdtt shared by EditTk, oBrowse_F3 and UpdateData; the browse grid edits it
        /// in place.
        /// </summary>
        private System.Data.DataTable tbMau = new System.Data.DataTable();
        #endregion Khoi tao


        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores the report type and status last confirmed, which ConfirmGridView_OnOk
            // stores back into StartUp.
            this.txtKieu_bc.Text = StartUp.Kieu_xem;
            this.txtTrang_thai.Text = StartUp.Trang_thai;
            this.TxtStartDateTime.Focus();
            this.GridSearch.SysObj = StartupBase.SysObj;
            this.GridSearch.tableList = "v_ct00";

            // Fills the account text boxes as soon as the window opens.
            LoadAccount();
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Combo editors are treated as passing Enter on; other senders defer to the base rule.
            if (sender is Infragistics.Windows.Editors.XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }

        public string GetFilter()
        {
            // Starting with an always-true term lets each optional condition be appended with "
            // and ".
            string query = " 1=1";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                // Prefix match on the unit code with quotes doubled. Example: "A'B" becomes " and
                // ma_dvcs Like 'A''B%'".
                query = query + " and ma_dvcs Like '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
            }

            // Must run first so arrStrFilter reflects the grid's current conditions; only its
            // first entry is used.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    query = query + " and " + GridSearch.arrStrFilter[0];

                }
            }

            return query;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
               
                // An invalid or empty date stops here with the message and puts focus back on the
                // date box.
                if (!TxtStartDateTime.IsValueValid || TxtStartDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(115, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    this.TxtStartDateTime.Focus();
                    return;
                }
                StartUp.Kieu_xem =  txtKieu_bc.Text.Trim();
                StartUp.Trang_thai = txtTrang_thai.Text.Trim();
                string query = GetFilter();
                this.Hide();
                // The column is added only on the first load, since adding a second column with
                // the same name to a DataTable throws.
                if (this.isFirstLoad)
                {
                    StartUp.tbinfo.TableName = "tbInfo";
                    StartUp.tbinfo.Columns.Add("ngay_ct", typeof(string));
                }
                StartUp.tbinfo.Rows.Clear();
                // tbinfo always ends up with exactly one row holding the date as dd-MM-yyyy text.
                StartUp.tbinfo.Rows.Add(new Object[]{(TxtStartDateTime.Value == DBNull.Value) ? ""
                                        : Convert.ToDateTime(TxtStartDateTime.Value).ToString("dd-MM-yyyy")});

                bool isViewByMaterialType = true;
                // Layout value "1" switches off the material-type view; any other value keeps it
                // on.
                if (cbMauBaoCao2.Value.ToString().Equals("1")) isViewByMaterialType = false;

                StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, query, isViewByMaterialType);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex); 
            }

            
        }

        private void ToolBar_Cm_Sua()
        {
            oBrowse_F3(null, null);
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            // Without an activated record there is nothing to edit.
            if (DataRec == null) return;

            newForm f = new newForm();
            f.DisplayLanguage = DisplayLanguage;
            // The dialog edits a copy, so the grid record changes only when the dialog reports
            // OnEdit.
            System.Data.DataTable tb = tbMau.Copy();

            // Filters the copy to the row whose ten matches the active record, with quotes
            // doubled.
            tb.DefaultView.RowFilter = " ten = '" + DataRec.Cells["ten"].Value.ToString().Replace("'", "''") + "'";
            
            if (tbMau.DefaultView.Count <= 0) return;
            f.DataContext = tb.DefaultView;
            f.BindingSysObj = this.BindingSysObj;

            f.Title = "Sua tai khoan";

            LorlaNor.SysFunc.LoadIcon(f);
            f.ShowDialog();

            if (f.OnEdit)
            {
                // Copies the edited accounts from the first filtered row back into the grid record
                // and commits it, so tbMau sees the change.
                DataRec.Cells["tk_no"].Value = tb.DefaultView[0]["tk_no"];
                DataRec.Cells["tk_co"].Value = tb.DefaultView[0]["tk_co"];
                DataRec.Update();
            }
        }

        private void EditTk()
        {
           
            string query = "SELECT ten, ten2, Rtrim(tk_no) as tk_no, RTrim(tk_co) as tk_co FROM dmtdtt";
            System.Data.DataSet ds = StartupBase.SysObj.ExcuteReader(new System.Data.SqlClient.SqlCommand(query));
            if (ds == null || ds.Tables.Count == 0) return;

            // A copy, so tbMau is detached from the DataSet returned by the query.
            tbMau = ds.Tables[0].Copy();

            // Each column spec is name:H=header:width, separated by ';'; English headers are used
            // when M_LAN is not "V".
            string gridList = "ten:H=Tên cột:130;ten2:H=Diễn giải:180;tk_no:H=Tk nợ:100;tk_co:H=Tk có:100";
            if (StartupBase.M_LAN != "V") gridList = "ten:H=Name:130;ten2:H=Decription:180;tk_no:H=Debit account:100;tk_co:H=Credit account:100";
            
            LorlaNor.SM.FormBrowse.FormBrowse boform = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, tbMau.DefaultView,gridList);

            // Deactivating uppercases the account cells, and activating records which record F3
            // will edit.
            boform.DataGrid.RecordDeactivating += DataGrid_RecordDeactivating;
            boform.DataGrid.RecordActivated += DataGrid_RecordActivated;

            boform.frmBrw.Title = "Sua tai khoan";

            if (StartupBase.M_LAN != "V") boform.frmBrw.Title = "Edit account";

            boform.F3 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F3(oBrowse_F3);
            
            boform.frmBrw.LanguageID = "ZCCOBCTDTT2Edit";

            boform.ShowDialog();

            // Ends any open cell edit and commits the active record so the last change reaches
            // tbMau before saving.
            if (boform.DataGrid.ActiveCell != null) boform.DataGrid.ActiveCell.EndEditMode();
            if (boform.DataGrid.ActiveRecord != null) (boform.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Update();

            // Invoke waits for the action, and at Background priority pending higher-priority
            // dispatcher work runs first. Then every row is written back and the text boxes are
            // refreshed.
            this.Dispatcher.Invoke(new Action(() => {
                                                        UpdateData(tbMau);
                                                        LoadAccount();
                                                    })
                                    , System.Windows.Threading.DispatcherPriority.Background);

        }

        void DataGrid_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            DataRec = e.Record as Infragistics.Windows.DataPresenter.DataRecord;
        }

        void DataGrid_RecordDeactivating(object sender, Infragistics.Windows.DataPresenter.Events.RecordDeactivatingEventArgs e)
        {
            Infragistics.Windows.DataPresenter.DataRecord _DataRec = e.Record as Infragistics.Windows.DataPresenter.DataRecord;

            _DataRec.Cells["tk_no"].Value = _DataRec.Cells["tk_no"].Value.ToString().ToUpper();
            _DataRec.Cells["tk_co"].Value = _DataRec.Cells["tk_co"].Value.ToString().ToUpper();
        }

        private void UpdateData(System.Data.DataTable data)
        {
            // Template for one row; {0} is the row index, so each row gets its own parameter names
            // within a single batch.
            string query = "UPDATE dmtdtt SET tk_no=@tk_no{0}, tk_co = @tk_co{0} WHERE ten = @ten{0}\n";

            string queryFull = "";
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            int index = 0;

            // Example: two rows give @tk_no0, @tk_co0, @ten0 and @tk_no1, @tk_co1, @ten1, with one
            // UPDATE line each.
            foreach (System.Data.DataRow r in data.Rows)
            {
                queryFull += string.Format(query, index);
                cmd.Parameters.AddWithValue("@tk_no" + index, r["tk_no"].ToString());
                cmd.Parameters.AddWithValue("@tk_co" + index, r["tk_co"].ToString());
                cmd.Parameters.AddWithValue("@ten" + index, r["ten"].ToString());
                index++;
            }

            // Debug.WriteLine is compiled only into debug builds.
            System.Diagnostics.Debug.WriteLine(queryFull);

            // An empty table builds no statements, so no command is sent.
            if(queryFull != "")
            {
                cmd.CommandText = queryFull;
                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
        }

        private void btnXem_khai_bao_Click(object sender, RoutedEventArgs e)
        {
            EditTk();
            return;
        }

        /// <summary>
        /// A failed or empty query returns and leaves the text boxes unchanged.
        /// </summary>
        private void LoadAccount()
        {
            string query = "SELECT ten, ten2, Rtrim(tk_no) as tk_no, RTrim(tk_co) as tk_co FROM dmtdtt";
            System.Data.DataSet ds = StartupBase.SysObj.ExcuteReader(new System.Data.SqlClient.SqlCommand(query));
            if (ds == null || ds.Tables.Count == 0) return;


            // Matches trimmed ten against "TIEN_HD" and takes the first hit; if there is no such
            // row, the debit and credit boxes keep their current text.
            var rowDa = ds.Tables[0].Rows.Cast<System.Data.DataRow>().FirstOrDefault(x => x["ten"].ToString().Trim() == "TIEN_HD");
            if (rowDa != null)
            {
                txtDa_tk_no_dt.Text = rowDa["tk_no"].ToString().Trim();
                txtDa_tk_co_dt.Text = rowDa["tk_co"].ToString().Trim();
            }

            var rowDa_1 = ds.Tables[0].Rows.Cast<System.Data.DataRow>().FirstOrDefault(x => x["ten"].ToString().Trim() == "TIEN_TT");
            if (rowDa_1 != null)
            {
                txtDa_tk_no_tt.Text = rowDa_1["tk_no"].ToString().Trim();
                txtDa_tk_co_tt.Text = rowDa_1["tk_co"].ToString().Trim();
            }
        }
    }
}
