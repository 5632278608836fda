/*
 * A filter dialog for a tax report that collects a year, a month or quarter, and a
 * supplementary-filing number. Confirming the dialog writes these choices into static StartUp
 * fields. If the dialog is reopened after the first load, confirming also regenerates the report
 * query and refreshes the host browse. A template editor loads the template rows into a browse
 * grid. It snapshots each row's cell values when the row is activated and, when the row is left,
 * writes only the changed columns back to dmmaubcct. That write matches the row by all of its old
 * column values.
 */
using System;
using System.Windows;
using System.Data;
using JalroTra;
using LorlaNor;
using SmReport;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using SmErrorLib;
using System.Threading;
using System.Globalization;
using System.Windows.Input;

namespace TNCNTK1_TT80_2
{
    public partial class Glthuetk1nALoc : FormFilter
    {
        /// <summary>
        /// Set to true only by a successful OK, and returned by ShowDialog.
        /// </summary>
        private bool bResult = false;
        private FormBrowse oBrowse;
        /// <summary>
        /// This is static, so the snapshot is shared across instances. It is sized from the first
        /// activated record's cell count and filled by DataGrid_RecordActivated before
        /// DataGrid_RecordDeactivating reads it.
        /// </summary>
        static object[] arraySeletedCells;

        public Glthuetk1nALoc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each read regenerates the SQL from the search grid and returns the first filter string.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        public StartUp XuLy { get; set; }
        public bool isFirstLoad = true;

        /// <summary>
        /// A nonzero month marks the report as monthly, and otherwise it is treated as quarterly.
        /// The dialog is hidden rather than closed, so the same instance can be shown again.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                if (Convert.ToInt32(txtThang.Value) != 0)
                {
                    StartUp.isBaoCaoThang = true;
                }
                else
                {
                    StartUp.isBaoCaoThang = false;
                }

                StartUp.nLanbosung = (int)txtLanBosung.nValue;
                bResult = true;
                // On later openings the host already has a browse open, so its query is rebuilt
                // and reloaded in place.
                if (!isFirstLoad)
                {
                    XuLy.GenSql();
                    XuLy.oBrowse_CTRL_R(null, null);
                }

                Hide();
            }
        }

        private bool CheckValid()
        {
            bool bIsValidInput = true;
            NgayTC.GetYearOfDate(StartUp.M_ngay_ct0);
            NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0);
            int nNam = Convert.ToInt16(txtYear1.Value);
            int nThang = Convert.ToInt16(txtThang.Value);
            int nQuy = Convert.ToInt16(txtPeriod.Value);

            // At least one of month or quarter must be nonzero, and the LostFocus handlers keep at
            // most one of them nonzero.
            if (nThang == 0 && nQuy == 0)
            {
                ExMessageBox.Show(31251, BindingSysObj, "Tháng hoặc quý không hợp lệ!", "",
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);

                bIsValidInput = false;
                txtThang.Focus();
            }
            return bIsValidInput;
        }

        /// <summary>
        /// Hides the base ShowDialog result and reports whether OK was accepted.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        #region Form Events

        private void FrmGlthuetk1nALoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "TNCNTK1_TT80_2";
            GridSearch.tableList = "ct00";
            // Queued at Background priority, so the current month is filled in only after this
            // handler and the LostFocus calls below have run, and only if the month is still
            // empty.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (string.IsNullOrEmpty(this.txtThang.Text.Trim()))
                    {
                        txtThang.Text = DateTime.Now.Month.ToString();
                    }
                }
                ), System.Windows.Threading.DispatcherPriority.Background);

            // The handlers are called directly to normalise the initial values: month first, so a
            // nonzero month clears the quarter, then quarter, then year.
            txtThang_LostFocus(null, null);
            txtPeriod_LostFocus(null, null);
            txtYear1_LostFocus(null, null);
            txtThang.Focus();
        }

        /// <summary>
        /// Enter on a combo editor moves focus on to the next control.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor)
                return true;
            return base.IsEnterToPassObject(sender);
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        #endregion

        #region Edit template

        /// <summary>
        /// Returns null when the query yields no table. Outside the ZalnoVel host the application
        /// is also shut down.
        /// </summary>
        private DataTable GetTemplate()
        {
            SqlCommand _sql = new SqlCommand("select mau_bc, form, stt, ma_so0, ma_so, loai_ct, cach_tinh0, cach_tinh, chi_tieu, chi_tieu2, type, dbf, ma_thue, thue_suat, tk_no, tk_co, ds, thue, ds_nt, thue_nt, in_ck, bold, ids, iscal, auto, ma_so01, ma_so02, ma_ms from v_Glthuetk1tt28 order by stt");
            DataSet ds = StartupBase.SysObj.ExcuteReader(_sql);
            if (ds == null || ds.Tables.Count == 0)
            {
                if (System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    return null;
                }
                else
                {
                    Application.Current.Shutdown(0);
                    return null;
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Verify checks the table against the template field list before the browse is built. Any
        /// exception in building or showing the browse is logged rather than thrown.
        /// </summary>
        private void EditTemplate()
        {
            DataTable dt = GetTemplate();
            if (dt == null)
            {
                return;
            }
            string fields = StartUp.TemplateFields;
            try
            {
                StartUp.Verify(dt, fields);
                oBrowse = new FormBrowse(StartupBase.SysObj, dt.DefaultView, fields);
                oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
                oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);
                oBrowse.DataGrid.RecordDeactivating += new EventHandler<RecordDeactivatingEventArgs>(DataGrid_RecordDeactivating);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                var tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.frmBrw.DisplayLanguage = StartupBase.M_LAN;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Sửa mẫu");
                if (StartupBase.M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Edit template");
                oBrowse.frmBrw.LanguageID = "tncntk1EditTemp";
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Ctrl+R in the browse reloads the template from the database and rebinds the grid. If the
        /// query yields nothing, the current grid contents are kept.
        /// </summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataTable dt = GetTemplate();
            if (dt == null)
            {
                return;
            }
            oBrowse.DataGrid.DataSource = dt.DefaultView;
        }

        void DataGrid_RecordDeactivating(object sender, RecordDeactivatingEventArgs e)
        {
            DataRecord r = e.Record as DataRecord;
            UpdateDataChanged(arraySeletedCells, r);
        }

        /// <summary>
        /// Copies the row's current cell values so they can be compared when the row is left.
        /// </summary>
        void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord r = e.Record as DataRecord;
            if (arraySeletedCells == null)
            {
                arraySeletedCells = new object[r.Cells.Count];
            }

            for (int i = 0; i < arraySeletedCells.Length; i++)
            {
                arraySeletedCells[i] = r.Cells[i].Value;
            }
        }

        /// <summary>
        /// Gives the stt column a numeric masked editor that uses the current thread culture and a
        /// blank prompt character.
        /// </summary>
        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            try
            {
                XamDataGrid grdGrid = sender as XamDataGrid;
                Style style = new Style(typeof(XamNumericEditor));
                Setter s = new Setter(XamMaskedEditor.MaskProperty, "{double:-16.0}");
                Setter s1 = new Setter(XamNumericEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
                Setter s2 = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
                style.Setters.Add(s);
                style.Setters.Add(s1);
                style.Setters.Add(s2);
                grdGrid.FieldLayouts[0].Fields["stt"].Settings.EditorStyle = style;

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void UpdateDataChanged(object[] oldData, DataRecord newData)
        {
            CultureInfo backup = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The culture is switched to en-US while values are converted and restored at the end.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            int count = newData.Cells.Count;
            string strUpdate = "";
            string strWhere = "";
            object oldValue, newValue;
            Type type;
            string strFieldName = "";
            string strMA_SO0 = "";
            newValue = strMA_SO0;
            oldValue = strMA_SO0;
            SqlCommand _sql = new SqlCommand();

            try
            {
                for (int i = 0; i < count; i++)
                {
                    oldValue = oldData[i];
                    newValue = newData.Cells[i].Value;

                    strFieldName = newData.Cells[i].Field.Name;
                    type = newData.Cells[i].Field.DataType;

                    if (strFieldName != "tag")
                    {
                        if (!object.Equals(oldValue, newValue))
                        {
                            // Dates are cut to the date part. Null numbers become 0 and null
                            // others become an empty string, so a cleared cell is written as a
                            // value rather than NULL.
                            if (newValue != null && !(newValue is DBNull) && type == typeof(DateTime))
                            {
                                newValue = ((DateTime)newValue).Date;
                            }
                            else if (type == typeof(int) || type == typeof(decimal) || type == typeof(double))
                            {
                                if (newValue == null || newValue is DBNull) newValue = 0;
                            }
                            else
                            {
                                if (newValue == null || newValue is DBNull) newValue = "";
                                newValue = newValue.ToString();
                            }
                            strUpdate = strUpdate + "," + strFieldName + "=@u" + i;
                            _sql.Parameters.AddWithValue("@u" + i, newValue);
                        }

                        // Every non-tag column, changed or not, goes into the WHERE clause, and
                        // null old values use IS NULL, so the update only hits a row still holding
                        // exactly the snapshot values.
                        if (oldValue == null || oldValue is DBNull)
                        {
                            strWhere = strWhere + " AND " + strFieldName + " IS NULL";
                        }
                        else
                        {
                            if (type == typeof(DateTime))
                            {
                                oldValue = ((DateTime)oldValue).Date;
                            }
                            else if (!(type == typeof(int) || type == typeof(decimal) || type == typeof(double)))
                            {
                                oldValue = oldValue.ToString();
                            }
                            strWhere = strWhere + " AND " + strFieldName + "=@w" + i;
                            _sql.Parameters.AddWithValue("@w" + i, oldValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                strUpdate = "";
            }

            if (strUpdate != "")
            {
                // Substring(1) drops the leading comma and Substring(5) drops the leading " AND ".
                strUpdate = "UPDATE dmmaubcct SET " + strUpdate.Substring(1);
                strWhere = strWhere.Substring(5);
                strUpdate = strUpdate + " WHERE " + strWhere;
                _sql.CommandText = strUpdate;
                StartupBase.SysObj.ExcuteNonQuery(_sql);
            }
            System.Threading.Thread.CurrentThread.CurrentCulture = backup;
        }

        #endregion

        /// <summary>
        /// A year that is empty, zero, below 1900 or above 2078 is replaced by the current year.
        /// The keyboard-focus handler below applies the same rule.
        /// </summary>
        private void txtYear1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtYear1.Value == null || txtYear1.Value == DBNull.Value || txtYear1.Value.ToString() == "0" ||
                Convert.ToInt32(txtYear1.Value) < 1900 || Convert.ToInt32(txtYear1.Value) > 2078)
            {
                txtYear1.Text = System.DateTime.Now.Year.ToString();
            }
        }

        /// <summary>
        /// An empty supplementary-filing number defaults to "0".
        /// </summary>
        private void txtLanBosung_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtLanBosung.Text.Trim().ToString()))
            {
                this.txtLanBosung.Text = "0";
            }
        }

        private void txtLanBosung_GotFocus(object sender, RoutedEventArgs e)
        {
            txtLanBosung.SelectAll();
        }

        /// <summary>
        /// Shows the looked-up department name in the label, using ten_bpns when the language is V
        /// and ten_bpns2 otherwise. The label is cleared if there is no code or no lookup row.
        /// </summary>
        private void txtBpns_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.txtBpns.Text.Trim()) && this.txtBpns.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    this.lblTenBpns.Text = this.txtBpns.RowResult["ten_bpns"].ToString();
                }
                else
                {
                    this.lblTenBpns.Text = this.txtBpns.RowResult["ten_bpns2"].ToString();
                }
            }
            else
            {
                this.lblTenBpns.Text = "";
            }
        }

        /// <summary>
        /// An empty month becomes 0. A nonzero month clears the quarter, and txtPeriod_LostFocus
        /// does the reverse, so the two never both hold values.
        /// </summary>
        private void txtThang_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtThang.Value != null && string.IsNullOrEmpty(this.txtThang.Value.ToString()))
            {
                this.txtThang.Value = 0;
            }
            if (Convert.ToInt32(this.txtThang.Value) != 0)
            {
                this.txtPeriod.Value = 0;
            }
        }

        private void txtPeriod_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtPeriod.Value != null && string.IsNullOrEmpty(this.txtPeriod.Value.ToString()))
            {
                this.txtPeriod.Value = 0;
            }
            if (Convert.ToInt32(this.txtPeriod.Value) != 0)
            {
                this.txtThang.Value = 0;
            }
        }

        private void txtYear1_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txtYear1.Value == null || this.txtYear1.Value == DBNull.Value || this.txtYear1.Value.ToString() == "0" ||
                Convert.ToInt32(this.txtYear1.Value) < 1900 || Convert.ToInt32(this.txtYear1.Value) > 2078)
            {
                this.txtYear1.Text = System.DateTime.Now.Year.ToString();
            }
        }

    }
}
