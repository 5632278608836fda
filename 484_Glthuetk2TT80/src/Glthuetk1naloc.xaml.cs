/*
 * Collects a year, a from and a to period, the txtMaDVCS, txtMaHS and txtLanBosung values for a
 * report, checks them and, on OK, pushes them into StartUp static fields, system variables and the
 * report's properties. Leaving the year or period boxes replaces out-of-range input and recomputes
 * the start and end dates of both periods; the year also decides whether txtMaHS can be edited. F3
 * opens a grid over the template rows of dmmaubcct. Each row's values are captured when it becomes
 * active and compared with its edited values when it is left, which writes an UPDATE.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using JalroTra;
using StartupBase = JalroTra.StartupBase;
using System.Windows.Controls;
using System.Windows.Threading;
using SmErrorLib;

namespace Glthuetk2TT80
{
    /// <summary>
    /// Interaction logic for glthuetk1naloc.xaml
    /// </summary>
    public partial class Glthuetk2nALoc : FormFilter
    {
        /// <summary>
        /// Only the OK path sets this to true, and ShowDialog returns it once the window hides.
        /// </summary>
        private bool bResult = false;
        /// <summary>
        /// While true, OK only stores the parameters; once cleared, OK also makes XuLy rebuild its
        /// SQL and refresh.
        /// </summary>
        public bool isFirstLoad = true;
        /// <summary>
        /// Grid window opened by EditTemplate; oBrowse_CTRL_R rebinds its DataSource.
        /// </summary>
        private LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// Static, so it is shared by every instance of the form. It is sized on the first row
        /// activation from that row's cell count and then overwritten in place on each later
        /// activation.
        /// </summary>
        private static object[] arraySeletedCells;
        public Glthuetk2nALoc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Regenerates the filter strings from GridSearch on every read and returns only the first
        /// one.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        /// <summary>
        /// Validation runs first, so nothing is stored when any check fails. A txtMaHS value of "0"
        /// is stored as "1". The window is hidden rather than closed.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                int m_thang1 = (int)txtPeriod1.nValue;
                int m_thang2 = (int)txtPeriod2.nValue;
                StartUp.nLanbosung = (int)txtLanBosung.nValue;
                StartUp.nMaHS = txtMaHS.Text.Trim();
                if (txtMaHS.Text.Trim().Equals("0"))
                    StartUp.nMaHS = "1";
                StartupBase.SysObj.SetSysvar("M_THANG1", m_thang1);
                StartupBase.SysObj.SetSysvar("M_THANG2", m_thang2);
                Report.Properties["M_NAM"] = txtYear2.Value;
                Report.Properties["M_THANG1"] = m_thang1;
                Report.Properties["M_THANG2"] = m_thang2;
               
                bResult = true;
                if (!isFirstLoad)
                {
                    XuLy.GenSql();
                    XuLy.oBrowse_CTRL_R(null, null);
                }
                Hide();
            }
        }

        public StartUp XuLy { get; set; }
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows a message and
        /// focuses the offending box. Both year values come from txtYear2, so the range test
        /// reduces to comparing periods. For example, year 2023 with from 5 and to 3 gives 24279
        /// &lt; 24281 and is rejected. txtMaHS is required only when StartUp.M_VER_HTKK_NEW matches
        /// an entry in StartUp.listVersion.
        /// </summary>
        private bool CheckValid()
        {
            short m_nam2 = Convert.ToInt16(txtYear2.Value);
            if (m_nam2 == 0)
            {
                ExMessageBox.Show(3925, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear2.Focus();
                return false;
            }

            short m_thang1 = Convert.ToInt16(txtPeriod1.Value);
            if (m_thang1 == 0)
            {
                ExMessageBox.Show(3125, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod1.Focus();
                return false;
            }

            short m_nam = Convert.ToInt16(txtYear2.Value);
            short m_thang2 = Convert.ToInt16(txtPeriod2.Value);
            if (m_thang2 == 0)
            {
                ExMessageBox.Show(3140, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod2.Focus();
                return false;
            }
            else if ((m_nam * 12 + m_thang2) < (m_nam2 * 12 + m_thang1))
            {
                ExMessageBox.Show(3150, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear2.Focus();
                return false;
            }
            else if (txtMaDVCS.Text != "" && !txtMaDVCS.CheckLostFocus())
            {
                ExMessageBox.Show(5610, "Mã ĐVCS không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaDVCS.Focus();
                return false;
            }
            else
            {
                bool IsVersionNew = false;
                if (StartUp.listVersion.Any(x => StartUp.M_VER_HTKK_NEW.Trim().Equals(x))) IsVersionNew = true;
                if (IsVersionNew)
                {
                    if (string.IsNullOrEmpty(txtMaHS.Text.Trim()))
                    {
                        ExMessageBox.Show(5699, "Chưa vào Mã hồ sơ khai DAĐT!", MessageBoxButton.OK, MessageBoxImage.Asterisk); ;
                        txtMaHS.Focus();
                        return false;
                    }
                }
            }

            // that's ok
            return true;
        }

        /// <summary>
        /// Blocks until the window hides and then reports whether OK passed validation.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        /// <summary>
        /// Sets the filter id and table for GridSearch. It runs both period LostFocus handlers so
        /// the period boxes get in-range values and the date boxes are filled before the user
        /// types. Focus moves to the year at Background priority, which queues it behind the
        /// higher-priority work already waiting on the dispatcher.
        /// </summary>
        private void FrmGlthuetk2nALoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.filterID = "Glthuetk2TT80";
            GridSearch.tableList = "ct00";
            txtMaHS.MaxLength = 10;//truong hop khach hang khai sai mau hoac them truong ngoai truong quy dinh cua TCT
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => txtYear2.Focus()));
        }

        /// <summary>
        /// Returns true for any XamComboEditor and defers to the base form for every other sender.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is Infragistics.Windows.Editors.XamComboEditor)
                return true;

            return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// Assumes the sender is a NumericTextBox.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        /// <summary>
        /// F3 for invoking Edit Template form
        /// </summary>
        private void FrmGlthuetk2nALoc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F3 opens the template editor only when no modifier key is held.
            if (Keyboard.Modifiers == ModifierKeys.None)
                if (e.Key == Key.F3)
                    EditTemplate();
        }

        /// <summary>
        /// Reads every template row for GLTHUETK2TT80 ordered by stt, with the name passed as a
        /// parameter. If the read yields no DataSet or no tables, the process exits.
        /// </summary>
        private DataTable GetTemplate()
        {
            string mau_bc = "GLTHUETK2TT80";
            SqlCommand cmd = new SqlCommand("select mau_bc, form, stt, ma_so0, ma_so, loai_ct, cach_tinh0, cach_tinh, chi_tieu, chi_tieu2, type, dbf, ma_thue, thue_suat, tk_no, tk_co, ds, thue, ds_nt, thue_nt, in_ck, bold, ids, iscal, auto, ma_so01, ma_so02, ma_ms from dmmaubcct WHERE mau_bc = @Mau_bc order by stt");
            cmd.Parameters.Add("@Mau_bc", SqlDbType.NVarChar).Value = mau_bc;

            var ds = Sql.ExcuteReader(cmd);
            if (ds == null || ds.Tables.Count == 0)
            {
                Environment.Exit(0);
                return null;
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Checks the rows against StartUp.TemplateFields before building the grid. The title
        /// depends on whether StartupBase.M_LAN is "V". The row activation and deactivation
        /// handlers wired here write changes back to dmmaubcct.
        /// </summary>
        private void EditTemplate()
        {
            DataTable dt = GetTemplate();
            if (dt == null) return;

            string templateFields = StartUp.TemplateFields;
            StartUp.Verify(dt, templateFields);

            oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, dt.DefaultView, templateFields);

            //Format columns having numeric values
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;

            oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;
            oBrowse.DataGrid.RecordDeactivating += DataGrid_RecordDeactivating;

            oBrowse.CTRL_R += oBrowse_CTRL_R;            
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Sửa mẫu");
            if (StartupBase.M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Edit template");
            oBrowse.frmBrw.LanguageID = "Glthuetk2TT156EditTemp";
            oBrowse.ShowDialog();
        }        

        /// <summary>
        /// Re-reads the template from the database and rebinds the grid, so rows updated by
        /// UpdateDataChanged appear with their stored values.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataTable dt = GetTemplate();
            if (dt == null) return;
            oBrowse.DataGrid.DataSource = (dt.DefaultView);
        }        

        /// <summary>
        /// Passes the values captured at activation, together with the edited record, to
        /// UpdateDataChanged.
        /// </summary>
        private void DataGrid_RecordDeactivating(object sender, Infragistics.Windows.DataPresenter.Events.RecordDeactivatingEventArgs e)
        {
            var row = e.Record as Infragistics.Windows.DataPresenter.DataRecord;
            UpdateDataChanged(arraySeletedCells, row);
        }

        /// <summary>
        /// Copies each cell value so the later comparison sees the values as they stood before
        /// editing.
        /// </summary>
        private void DataGrid_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            var row = e.Record as Infragistics.Windows.DataPresenter.DataRecord;
            if (arraySeletedCells == null) arraySeletedCells = new object[row.Cells.Count];
            for (int i = 0; i < arraySeletedCells.Length; i++)
                arraySeletedCells[i] = row.Cells[i].Value;
        }

        /// <summary>
        /// Gives the stt, in_ck and bold columns one shared numeric editor style. It uses the
        /// current thread culture and a blank prompt character.
        /// </summary>
        private void DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.XamDataGrid xamDataGrid = sender as Infragistics.Windows.DataPresenter.XamDataGrid;

            Style customEditorStyle = new Style(typeof(Infragistics.Windows.Editors.XamNumericEditor));
            Setter maskSetter = new Setter(Infragistics.Windows.Editors.XamMaskedEditor.MaskProperty, "{double:-16.0}");
            Setter formartSetter = new Setter(Infragistics.Windows.Editors.XamMaskedEditor.FormatProviderProperty, System.Threading.Thread.CurrentThread.CurrentCulture);
            Setter promptCharSetter = new Setter(Infragistics.Windows.Editors.XamMaskedEditor.PromptCharProperty, char.Parse(" "));
            customEditorStyle.Setters.Add(maskSetter);
            customEditorStyle.Setters.Add(formartSetter);
            customEditorStyle.Setters.Add(promptCharSetter);
            xamDataGrid.FieldLayouts[0].Fields["stt"].Settings.EditorStyle = customEditorStyle;
            xamDataGrid.FieldLayouts[0].Fields["in_ck"].Settings.EditorStyle = customEditorStyle;
            xamDataGrid.FieldLayouts[0].Fields["bold"].Settings.EditorStyle = customEditorStyle;
        }

        private void UpdateDataChanged(object[] oldData, Infragistics.Windows.DataPresenter.DataRecord newData)
        {
            CultureInfo currCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

            int nCount = newData.Cells.Count;
            string query = "", where = "";
            object objSource, objDest;
            Type DataType;
            string field = "";
            string value = "";
            string paramName;
            List<SqlParameter> parameters = new List<SqlParameter>();
            objDest = value;
            objSource = value;
            try
            {
                for (int i = 0; i < nCount; i++)
                {
                    objSource = oldData[i];
                    objDest = newData.Cells[i].Value;
                    field = newData.Cells[i].Field.Name;
                    DataType = newData.Cells[i].Field.DataType;

                    if (field == "tag")
                        continue;

                    if (!objSource.Equals(objDest))
                    {
                        // Parameter names follow the list count, so SET and WHERE parameters share
                        // one numbering without clashing.
                        paramName = "@p" + parameters.Count;
                        // Dates keep only their date part. Null numeric values become 0 and any
                        // other null becomes an empty string.
                        if (objDest != null && !(objDest is System.DBNull) && DataType == typeof(DateTime))
                            parameters.Add(new SqlParameter(paramName, ((DateTime)objDest).Date));
                        else if (DataType == typeof(int) || DataType == typeof(decimal) || DataType == typeof(double))
                        {
                            if (objDest == null || objDest is System.DBNull)
                                objDest = 0;
                            parameters.Add(new SqlParameter(paramName, objDest));
                        }
                        else
                        {
                            if (objDest == null || objDest is System.DBNull)
                                objDest = "";
                            parameters.Add(new SqlParameter(paramName, objDest.ToString()));
                        }
                        query = query + "," + field + "=" + paramName;
                    }

                    //where
                    if (objSource == null || objSource is System.DBNull)
                        where = where + " AND " + field + " IS NULL";
                    else
                    {
                        paramName = "@p" + parameters.Count;
                        if (DataType == typeof(DateTime))
                            parameters.Add(new SqlParameter(paramName, ((DateTime)objSource).Date));
                        else if (DataType == typeof(int) || DataType == typeof(decimal) || DataType == typeof(double))
                            parameters.Add(new SqlParameter(paramName, objSource));
                        else
                            parameters.Add(new SqlParameter(paramName, objSource.ToString()));
                        where = where + " AND " + field + "=" + paramName;
                    }
                }
            }
            catch (Exception ex)
            {
                // Clearing the query means a failure part way through writes nothing.
                ErrorLog.CatchMessage(ex);
                query = "";
            }

            // Nothing runs when no cell changed. Substring(1) drops the leading comma and
            // Substring(5) drops the leading " AND ".
            if (query != "")
            {
                query = "UPDATE dmmaubcct SET " + query.Substring(1);
                where = where.Substring(5);
                query = query + " WHERE " + where;
                Debug.WriteLine(query);
                SqlCommand cmd = new SqlCommand(query);
                cmd.Parameters.AddRange(parameters.ToArray());
                Sql.ExcuteNonQuery(cmd);
            }

            System.Threading.Thread.CurrentThread.CurrentCulture = currCulture;
        }

        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {

            // Blank, zero or out-of-range input (outside 1 to 12) is replaced with the current
            // month before the dates are recomputed.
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

            // A null value is turned into DBNull so the range check below treats it the same as an
            // empty box.
            if (txtYear2.Value == null)
                txtYear2.Value = DBNull.Value;
            // Blank, zero or out-of-range input is replaced with the current year.
            if (txtYear2.Value == DBNull.Value || txtYear2.Value.ToString() == "0" || Convert.ToInt32(txtYear2.Value) < 1900 || Convert.ToInt32(txtYear2.Value) > 2078)
                txtYear2.Text = DateTime.Now.Year.ToString();
            PeriodChanged();

            #region HTKK || Mã hồ sơ && lần bổ sung
            bool IsVersionNew = StartUp.listVersion.Any(x => StartUp.M_VER_HTKK_NEW.Trim().Equals(x));
            // txtMaHS is cleared and locked for years before 2021, or when the version is not
            // listed. Otherwise it is editable.
            if ((decimal)txtYear2.Value < 2021 || !IsVersionNew)
            {
                txtMaHS.Text = "";
                txtMaHS.IsReadOnly = true;
            }
            else txtMaHS.IsReadOnly = false;
            #endregion
        }

        /// <summary>
        /// Fills txtNgay_ct11/12 from the year and the from period, then txtNgay_ct21/22 from the
        /// year and the to period. A zero year or zero from period stops before either pair is set.
        /// Conversion errors are swallowed, so the date boxes keep their previous values.
        /// </summary>
        private void PeriodChanged()
        {
            try
            {
                int m_nam = Convert.ToInt32(txtYear2.Value);
                int m_ky = Convert.ToInt32(txtPeriod1.Value);
                if (m_nam == 0 || m_ky == 0) return;
                txtNgay_ct11.Value = NgayTC.StartOfPeriod(m_nam, m_ky);
                txtNgay_ct12.Value = NgayTC.EndOfPeriod(m_nam, m_ky);

                m_nam = Convert.ToInt32(txtYear2.Value);
                m_ky = Convert.ToInt32(txtPeriod2.Value);
                if (m_nam == 0 || m_ky == 0) return;
                txtNgay_ct21.Value = NgayTC.StartOfPeriod(m_nam, m_ky);
                txtNgay_ct22.Value = NgayTC.EndOfPeriod(m_nam, m_ky);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Matches any character other than a digit, '.' or '-'.
        /// </summary>
        static readonly Regex _regex = new Regex("[^0-9.-]+");
        private void txtLanBosung_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied supplement count goes back to "0".
            if (string.IsNullOrEmpty(txtLanBosung.Text.Trim().ToString()))
                txtLanBosung.Text = "0";
        }

        private void txtLanBosung_GotFocus(object sender, RoutedEventArgs e)
        {
            txtLanBosung.SelectAll();
        }

        private void txtMaHS_GotFocus(object sender, RoutedEventArgs e)
        {
            txtMaHS.SelectAll();
        }

        private void txtMaHS_LostFocus(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Typed text containing any character matched by _regex is rejected before it reaches the
        /// box.
        /// </summary>
        private void txtMaHS_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            return !_regex.IsMatch(text);
        }

        /// <summary>
        /// Close button event handler
        /// </summary>
        private void grdConfirm_OnCancel(object sender, RoutedEventArgs e)
        {
            // Hides without setting bResult, so ShowDialog returns false unless OK succeeded
            // earlier.
            Hide();
        }        
    }
}
