/*
 * Collects the period range, year, business line, amendment number and unit code for a tax report
 * filter, then pushes these values into shared `StartUp` state, the report properties and a saved
 * setting. The values are pushed only when the user confirms and validation passes. Focus-loss
 * handlers keep each period and the year in range and refresh four date boxes from them. Pressing
 * F3 opens a grid over the `dmmaubcct` rows for this report's template. Each edit in that grid is
 * written back at once through an UPDATE that changes only the altered columns of the row whose
 * old values all still match.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;

namespace GLTHUETK1TT80
{
    /// <summary>
    /// Interaction logic for Glthuetk1nALoc.xaml
    /// </summary>
    public partial class Glthuetk1nALoc : FormFilter
    {
        /// <summary>
        /// Browse window created by `EditTemplate`; `oBrowse_CTRL_R` reuses it to reload the grid.
        /// </summary>
        private FormBrowse oBrowse;
        /// <summary>
        /// Set to true once OK passes validation; returned by `ShowDialog`.
        /// </summary>
        bool bResult = false;
        /// <summary>
        /// Snapshot of the active template row's cell values. It is compared against the edited
        /// record to find changed columns. It is static, so it is allocated once, sized from the
        /// first record activated.
        /// </summary>
        static object[] arraySeletedCells;
        public bool isFirstLoad = true;   //CHI FILTER TU MAN HINH THAY DOI TEM PLATE
        public Glthuetk1nALoc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Regenerates the search grid's SQL strings before reading, so the first filter string
        /// always reflects the current search criteria.
        /// </summary>
        public string AdvanceFilter { get { GridSearch._GenerateSQLString(); return GridSearch.arrStrFilter[0]; } }

        /// <summary>
        /// On OK, the form is hidden rather than closed, so `ShowDialog` can return the result and
        /// the instance can be shown again.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // These three read from the text boxes of `StartUp.loc`, while the report
                // properties below read from this form's own controls.
                StartUp.Ky1 = Convert.ToInt32(StartUp.loc.txtPeriod1.Text.Trim());
                StartUp.Ky2 = Convert.ToInt32(StartUp.loc.txtPeriod2.Text.Trim());
                StartUp.Nam2 = Convert.ToInt32(StartUp.loc.txtYear2.Text.Trim());
              

                // With no business line chosen, the three line fields are cleared to empty strings
                // rather than left from a previous run.
                if (cboxNganhNghe.SelectedItem == null)
                {
                    StartUp.ma_nganh = "";
                    StartUp.ten_nganh = "";
                    StartUp.ten_nganh2 = "";
                }
                else
                {
                    var dtrow = cboxNganhNghe.SelectedItem as System.Data.DataRowView;
                    StartUp.ma_nganh = dtrow["ma_nganh"].ToString().Trim();
                    StartUp.ten_nganh = dtrow["ten_nganh"].ToString().Trim();
                    StartUp.ten_nganh2 = dtrow["ten_nganh2"].ToString().Trim();
                }

                // Persisting the code lets the Loaded handler preselect the same line next time.
                JalroTra.Sys.Setting["GTGT.TT80.MA_NGANH"] = StartUp.ma_nganh;
                StartUp.nLanbosung = (int)txtLanBosung.nValue;

                Report.Properties["M_NAM"] = txtYear2.Value;
                Report.Properties["M_THANG1"] = (int)txtPeriod1.nValue;
                Report.Properties["M_THANG2"] = (int)txtPeriod2.nValue;
                bResult = true;
                // When the form is reopened from an already running report, the SQL is rebuilt and
                // the data refreshed immediately instead of leaving that to the caller.
                if (!isFirstLoad)   //biến nếu form từ man hinh thay đổi tem plate chạy vào đây
                {
                    XuLy.GenSql();
                    XuLy.oBrowse_CTRL_R(null, null);
                }
                Hide();
            }
        }

        public StartUp XuLy { get; set; }

        /// <summary>
        /// Validates in order: year, from-period, to-period, then period order, then unit code. It
        /// stops at the first failure, shows its message and focuses the offending box.
        /// </summary>
        private bool CheckValid()
        {
          
            int iY2 = Convert.ToInt16(txtYear2.Value);
            if (iY2 == 0)
            {
                ExMessageBox.Show(3925, "Năm không hợp lệ!",  MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear2.Focus();
                return false;
            }
            
            int iP1 = Convert.ToInt16(txtPeriod1.Value);
            if (iP1 == 0)
            {
                ExMessageBox.Show(3125, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod1.Focus();
                return false;
            }
            // `iY` and `iY2` are both read from `txtYear2`, so the order check below reduces to
            // comparing the two periods. With year Y, from 5 and to 3: Y*12+3 < Y*12+5, so it is
            // rejected.
            int iY = Convert.ToInt16(txtYear2.Value);
           
            int iP2 = Convert.ToInt16(txtPeriod2.Value);
            if (iP2 == 0)
            {
                ExMessageBox.Show(3140, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod2.Focus();
                return false;
            }
            //Kiem tra ngay nho hon ngay phai nhap
            
            if (iY * 12 + iP2 < iY2 * 12 + iP1)
            {
                ExMessageBox.Show(3150, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear2.Focus();
                return false;
            }
           
            // An empty unit code is accepted. A non-empty one must pass the box's own lost-focus
            // lookup.
            if (txtMaDVCS.Text != "" && !txtMaDVCS.CheckLostFocus())
            {
                ExMessageBox.Show(5610, "Mã ĐVCS không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaDVCS.Focus();
                return false;
            }
            return true;
        }


        /// <summary>
        /// Hides the base `ShowDialog` so callers get the OK flag instead of the window's dialog
        /// result.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        /// <summary>
        /// Configures the search grid for this report, fills the business-line combo, restores the
        /// saved selection, normalises periods and fills the dates.
        /// </summary>
        private void FrmGlthuetk1nALoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.filterID = "GLTHUETK1TT80";
            GridSearch.tableList = "ct00";

            var tbl = TorriLix.Catalogue.DM_NNKD.GetList("01_GTGT_TT80");
            Update_nn2(tbl);
            cboxNganhNghe.ItemsSource = tbl.DefaultView;
            // "V" selects the Vietnamese name column. Any other language shows the English column
            // that `Update_nn2` fills.
            if (JalroTra.StartupBase.M_LAN == "V")
                cboxNganhNghe.DisplayMemberPath = "ten_nganh";
            else
                cboxNganhNghe.DisplayMemberPath = "ten_nganh2";

            //lấy giá trị ma_nganh lưu từ lần trước xuống gán vào cboxNganhNghe
            var ma_nganh = JalroTra.Sys.Setting["GTGT.TT80.MA_NGANH"];
            if (!string.IsNullOrEmpty(ma_nganh))
            {
                // If the saved code matches no row, `FirstOrDefault` yields null and the combo is
                // left with no selection. That makes OK clear the business-line fields.
                var dr = tbl.DefaultView.Cast<System.Data.DataRowView>().FirstOrDefault(x => x["ma_nganh"].ToString() == ma_nganh);
                cboxNganhNghe.SelectedItem = dr;
            }
            else
                cboxNganhNghe.SelectedIndex = 0;

            // Calling the lost-focus handlers directly corrects any out-of-range period and fills
            // the four date boxes before the user types.
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
            // Focusing at Background priority lets the pending layout and load work finish first,
            // so the focus is not taken away again.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                txtYear2.Focus();
            }));
        }

        /// <summary>
        /// Adds the English name column when absent and fills it for five known Vietnamese names.
        /// Rows with any other name keep whatever the column already holds, which is empty for a
        /// newly added column.
        /// </summary>
        void Update_nn2(System.Data.DataTable tbl)
        {
            if (!tbl.Columns.Contains("ten_nganh2"))
                tbl.Columns.Add("ten_nganh2");

            string ten_nganh;
            foreach (System.Data.DataRow row in tbl.Rows)
            {
                ten_nganh = row["ten_nganh"].ToString();
                switch (ten_nganh)
                {
                    case "Hoạt động sản xuất kinh doanh thông thường":
                        row["ten_nganh2"] = "Ordinary production and business activities";
                        break;
                    case "Hoạt động xổ số kiến thiết, xổ số điện toán":
                        row["ten_nganh2"] = "Lottery and computerized lottery activities";
                        break;
                    case "Hoạt động thăm dò, khai thác dầu khí":
                        row["ten_nganh2"] = "Oil and gas exploration and production activities";
                        break;
                    case "Dự án đầu tư cơ sở hạ tầng, nhà để chuyển nhượng khác địa bàn tỉnh nơi đóng trụ sở chính":
                        row["ten_nganh2"] = "Infrastructure investment projects, houses for transfer other than the province where the head office is located";
                        break;
                    case "Nhà máy sản xuất điện khác địa bàn tỉnh nơi đóng trụ sở chính":
                        row["ten_nganh2"] = "Power production plant other than the province where the head office is located";
                        break;
                    default:
                        break;
                }

            }
        }
        /// <summary>
        /// Combo editors are reported as Enter-passing objects; every other control follows the
        /// base form's rule.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is Infragistics.Windows.Editors.XamComboEditor)
                return true;
            else return base.IsEnterToPassObject(sender);
        }
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        /// <summary>
        /// F3 without Ctrl, Shift or Alt opens the template editor.
        /// </summary>
        private void FrmGlthuetk1nALoc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.F3)
                EditTemplate();
        }

        /// <summary>
        /// Reads every detail row of this report's template, ordered by `stt`. If the read returns
        /// no table, the whole application process ends.
        /// </summary>
        private System.Data.DataTable GetTemplate()
        {


            var strMau_bc = "GLTHUETK1TT80";
            var cmd = new System.Data.SqlClient.SqlCommand("select mau_bc, form, stt, ma_so0, ma_so, loai_ct, cach_tinh0, cach_tinh, chi_tieu, chi_tieu2, type, dbf, ma_thue, thue_suat, tk_no, tk_co, ds, thue, ds_nt, thue_nt, in_ck, bold, ids, iscal, auto, ma_so01, ma_so02, ma_ms from dmmaubcct WHERE mau_bc = @Mau_bc order by stt");
            cmd.Parameters.Add("@Mau_bc", System.Data.SqlDbType.NVarChar).Value = strMau_bc;
            var ds2 = Sql.ExcuteReader(cmd);
            if (ds2 == null || ds2.Tables.Count == 0)
            {
                Environment.Exit(0);
                return null;
            }
            return ds2.Tables[0];
        }

        /// <summary>
        /// The grid event order matters. Activation snapshots the row, then edit-end and
        /// deactivation compare the record against that snapshot and write the differences to the
        /// database.
        /// </summary>
        private void EditTemplate()
        {
            System.Data.DataTable tblMau = GetTemplate();
            if (tblMau == null) return;

            string strField = StartUp.TemplateFields;

            oBrowse = new FormBrowse(StartUp.SysObj, tblMau.DefaultView, strField);
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
            oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;
            oBrowse.DataGrid.RecordDeactivating += DataGrid_RecordDeactivating;
            oBrowse.DataGrid.EditModeEnded += DataGrid_EditModeEnded;
            // The browse window only edits cells in place here; voucher modification is switched
            // off.
            oBrowse.AllowModifyVoucher = false;

            oBrowse.CTRL_R += oBrowse_CTRL_R;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Sửa mẫu");
            if (JalroTra.StartupBase.M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Edit template");
            oBrowse.frmBrw.LanguageID = "Glthuetk1TT156EditTemp";

            oBrowse.ShowDialog();
        }

        /// <summary>
        /// After writing the edit, the snapshot is refreshed from the record. Without this, the
        /// deactivation that follows would see the same differences and send the update again with
        /// stale WHERE values.
        /// </summary>
        void DataGrid_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            var data = e.Cell.Record as Infragistics.Windows.DataPresenter.DataRecord;
            UpdateDataChanged(arraySeletedCells, data);
            for (int direction = 0; direction < arraySeletedCells.Length; direction++)
            {
                arraySeletedCells[direction] = data.Cells[direction].Value;
            }
        }

        /// <summary>
        /// Ctrl+R in the browse window re-reads the template and rebinds the grid. Any value
        /// changed in the database shows up this way.
        /// </summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            System.Data.DataTable tblMau = GetTemplate();
            if (tblMau == null) return;
            oBrowse.DataGrid.DataSource = tblMau.DefaultView;
        }

        void DataGrid_RecordDeactivating(object sender, Infragistics.Windows.DataPresenter.Events.RecordDeactivatingEventArgs e)
        {
            var currentRecord = e.Record as Infragistics.Windows.DataPresenter.DataRecord;
            UpdateDataChanged(arraySeletedCells, currentRecord);
        }

        void DataGrid_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            var record = e.Record as Infragistics.Windows.DataPresenter.DataRecord;
            // The array is created only once, from the first activated record's cell count. Later
            // records are copied index by index up to that length.
            if (arraySeletedCells == null) arraySeletedCells = new object[record.Cells.Count];
            for (int direction = 0; direction < arraySeletedCells.Length; direction++)
            {
                arraySeletedCells[direction] = record.Cells[direction].Value;
            }
        }

        /// <summary>
        /// Gives the `stt`, `in_ck` and `bold` columns of the first field layout a numeric editor
        /// with the current culture's formatting and a blank prompt character.
        /// </summary>
        void DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            var grdList = sender as Infragistics.Windows.DataPresenter.XamDataGrid;
            Style styleTxt = new Style(typeof(Infragistics.Windows.Editors.XamNumericEditor));
            Setter setter1 = new Setter(Infragistics.Windows.Editors.XamNumericEditor.MaskProperty, "{double:-16.0}");
            Setter setter2 = new Setter(Infragistics.Windows.Editors.XamNumericEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            Setter setter3 = new Setter(Infragistics.Windows.Editors.XamNumericEditor.PromptCharProperty, ' ');
            styleTxt.Setters.Add(setter1);
            styleTxt.Setters.Add(setter2);
            styleTxt.Setters.Add(setter3);
            grdList.FieldLayouts[0].Fields["stt"].Settings.EditorStyle = styleTxt;
            grdList.FieldLayouts[0].Fields["in_ck"].Settings.EditorStyle = styleTxt;
            grdList.FieldLayouts[0].Fields["bold"].Settings.EditorStyle = styleTxt;
        }

        /// <summary>
        /// Builds one parameterised UPDATE on `dmmaubcct`. SET lists only the cells whose value
        /// differs from the snapshot. WHERE matches every compared cell's old value, so the row is
        /// found by its full previous contents.
        /// </summary>
        private void UpdateDataChanged(object[] oldData, Infragistics.Windows.DataPresenter.DataRecord newData)
        {
            var currentCulture = Thread.CurrentThread.CurrentCulture;
            // The culture is switched to en-US while the values are converted and restored at the
            // end.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            int cellCount = newData.Cells.Count;
            string strSql = "";
            string strWhere = "";
            Object OldValue, NewValue;
            string strFileName = "", paramName;
            var cmd = new System.Data.SqlClient.SqlCommand();
            int paramIndex = 0;
            try
            {
                for (int i = 0; i < cellCount; i++)
                {
                    OldValue = oldData[i];
                    NewValue = newData.Cells[i].Value;
                    strFileName = newData.Cells[i].Field.Name;
                    Type DataType = newData.Cells[i].Field.DataType;
                    // The `tag` column is skipped, and so is any cell with a null old or new
                    // value. `DBNull` is not null, so such cells are still compared and go through
                    // the null branches below.
                    if (strFileName == "tag" || NewValue == null || OldValue == null) continue;

                    if (!OldValue.Equals(NewValue))
                    {
                        // SET and WHERE parameters share one counter. If the first cell changed,
                        // it gets `@v0` for its new value and `@w1` for its old one.
                        paramName = "@v" + paramIndex++;
                        if (NewValue != null && !(NewValue is DBNull) && DataType == typeof(DateTime))
                        {
                            cmd.Parameters.AddWithValue(paramName, ((DateTime)NewValue).Date);
                        }
                        else if (DataType == typeof(int) || DataType == typeof(decimal) ||
                                 DataType == typeof(double))
                        {
                            // A database null in a numeric column is written as 0; in any other
                            // non-date column it is written as an empty string.
                            if (NewValue == null || NewValue is DBNull) NewValue = 0;
                            cmd.Parameters.AddWithValue(paramName, NewValue);
                        }
                        else
                        {
                            if (NewValue == null || NewValue is DBNull) NewValue = "";
                            cmd.Parameters.AddWithValue(paramName, NewValue.ToString());
                        }
                        strSql += "," + strFileName + "=" + paramName;
                    }

                    // An old database null is matched with `IS NULL`, because `= NULL` would never
                    // match in SQL.
                    if (OldValue == null || OldValue is DBNull)
                        strWhere += " AND " + strFileName + " IS NULL";
                    else
                    {
                        paramName = "@w" + paramIndex++;
                        if (DataType == typeof(DateTime))
                        {
                            cmd.Parameters.AddWithValue(paramName, ((DateTime)OldValue).Date);
                        }
                        else if (DataType == typeof(int) || DataType == typeof(decimal) ||
                                 DataType == typeof(double))
                        {
                            cmd.Parameters.AddWithValue(paramName, OldValue);
                        }
                        else
                            cmd.Parameters.AddWithValue(paramName, OldValue.ToString());
                        strWhere += " AND " + strFileName + "=" + paramName;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                // On any conversion error the statement is abandoned, so nothing is written for
                // this record.
                strSql = "";
            }

            if (strSql != "")
            {
                // `Substring(1)` drops the leading comma and `Substring(5)` drops the leading "
                // AND ". For example, ",bold=@v0" and " AND stt=@w1 AND bold=@w2" become "UPDATE
                // dmmaubcct SET bold=@v0 WHERE stt=@w1 AND bold=@w2".
                strSql = "UPDATE dmmaubcct SET " + strSql.Substring(1);
                strWhere = strWhere.Substring(5);
                strSql += " WHERE " + strWhere;
                cmd.CommandText = strSql;
                Sql.ExcuteNonQuery(cmd);
            }
            Thread.CurrentThread.CurrentCulture = currentCulture;
        }


        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Null, 0, or anything outside 1–12 is replaced by the current month. The null test
            // comes first, so the conversion is only reached for a real value.
            if (txtPeriod1.Value == DBNull.Value || txtPeriod1.Value.ToString() == "0" || Convert.ToInt16(txtPeriod1.Value) < 1 || Convert.ToInt16(txtPeriod1.Value) > 12)
                txtPeriod1.Text = DateTime.Now.Month.ToString();
            PeriodChanged();

        }
        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod2.Value == DBNull.Value || txtPeriod2.Value.ToString() == "0" || Convert.ToInt16(txtPeriod2.Value) < 1 || Convert.ToInt16(txtPeriod2.Value) > 12)
                txtPeriod2.Text = DateTime.Now.Month.ToString();
            PeriodChanged();
        }
        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {
            // A year outside 1900–2078 is replaced by the current year.
            if (txtYear2.Value == DBNull.Value || txtYear2.Value.ToString() == "0" || Convert.ToInt32(txtYear2.Value) < 1900 || Convert.ToInt32(txtYear2.Value) > 2078)
                txtYear2.Text = DateTime.Now.Year.ToString();
            PeriodChanged();
        }

        /// <summary>
        /// Sets the first and last day of the from-period and the to-period. Both use `txtYear2`,
        /// and the method stops early if the year or a period is 0. Conversion errors are
        /// swallowed, leaving the date boxes as they were.
        /// </summary>
        private void PeriodChanged()
        {
            try
            {
                int iY1 = Convert.ToInt32(txtYear2.Value);
                int iP1 = Convert.ToInt32(txtPeriod1.Value);
                if (iY1 == 0 || iP1 == 0)
                    return;
                //Từ ngày
                txtNgay_ct11.Value = NgayTC.StartOfPeriod(iY1, iP1);
                txtNgay_ct12.Value = NgayTC.EndOfPeriod(iY1, iP1);

                //Đến Ngay
                int iY2 = Convert.ToInt32(txtYear2.Value);
                int iP2 = Convert.ToInt32(txtPeriod2.Value);
                if (iY2 == 0 || iP2 == 0)
                    return;

                txtNgay_ct21.Value = NgayTC.StartOfPeriod(iY2, iP2);
                txtNgay_ct22.Value = NgayTC.EndOfPeriod(iY2, iP2);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// An empty amendment box is reset to "0", so OK always has a number to store in
        /// `nLanbosung`.
        /// </summary>
        private void txtLanBosung_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtLanBosung.Text.Trim().ToString()))
                txtLanBosung.Text = "0";

        }

        private void txtLanBosung_GotFocus(object sender, RoutedEventArgs e)
        {
            txtLanBosung.SelectAll();
        }


    }
}
