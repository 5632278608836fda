/*
 * Report filter dialog: it checks the year and dates, turns the unit code and the search grid's
 * conditions into a SQL filter string, and passes them to StartUp.CallGridVouchers along with a
 * one-row tbInfo table. StartUp calls GetFilter again on each refresh, so the form is hidden
 * rather than closed while the browse is open, and its controls keep the last inputs. isFirstLoad
 * tells StartUp whether to build the browse window or reuse the open one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Input;
using LorlaNor;
using SmReport;
using SmErrorLib;
using JalroTra;
using JalroTra.ControlLib;
using Infragistics.Windows.Editors;



namespace FaSoTs1A
{
    public partial class FrmLoc : SmReport.FormFilter
    {
        /// <summary>
        /// Starts true, so the first OK builds the browse window; StartUp sets it false when the
        /// user reopens this form from the browse, and after that OK only refreshes the existing
        /// grid.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            this.InitializeComponent();
            SysFunc.LoadIcon(this);
            this.BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_NGAY_MS = M_NGAY_CT1;
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_dmts";

            txtnam.Value = DateTime.Now.Year;
            // TxtNgay_giam_ts defaults to the first day of the next month; AddMonths rolls
            // December over to January of the next year.
            TxtNgay_giam_ts.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1);
            (txtnam as XamMaskedEditor).Focus();

        }


        /// <summary>
        /// Starts from "1=1" so every clause can be appended with AND. Through the out values it
        /// returns the loai_ts code and the two names of the chosen type, all empty when none is
        /// set. As a side effect it writes the ma_bpts value into txtMa_bp_ts.
        /// </summary>
        public string GetFilter(out string _loai_ts, out string _ten_loai, out string _ten_loai2)
        {
             _loai_ts="";
             _ten_loai = "";
             _ten_loai2 = "";
             string filter = "1=1";


            if (!string.IsNullOrEmpty(txtMa_dvcs.Text))
            {
                // Single quotes are doubled so the typed unit code stays inside the SQL literal;
                // the trailing % makes it a prefix match, so "A1" also matches "A10".
                filter = filter + " AND ma_dvcs LIKE '" + txtMa_dvcs.Text.Trim().Replace("'", "''") + "%'";
            }

            // Called first so that arrStrFilter is read only after the grid conditions have been
            // generated.
            GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                string temp = GridSearch.arrStrFilter[0];
                string[] arrTemp = temp.Split(new string[] { " AND" }, StringSplitOptions.None);
                for (int i = 0; i < arrTemp.Length; i++)
                {
                    string str = arrTemp[i];
                    if (str.Contains("ma_bpts "))
                    {
                        // Keeps the text after the first quote, minus the last two characters. For
                        // a clause such as ma_bpts LIKE 'AB%' the quote sits at index 13 of 18
                        // characters, so Substring(14, 2) gives AB. The clause then becomes 1=1
                        // because the code travels separately as @Ma_bpts.
                        string _str = str.Substring(str.IndexOf("'") + 1, (str.Length - str.IndexOf("'")) - 3);
                        txtMa_bp_ts.Text = _str;
                        arrTemp[i] = "1=1";
                    }

                    if (str.Contains("loai_ts "))
                    {
                        // Same cut as for ma_bpts, then any remaining % is removed; unlike
                        // ma_bpts, the loai_ts clause stays in the filter.
                        _loai_ts = str.Substring(str.IndexOf("'") + 1, (str.Length - str.IndexOf("'")) - 3);
                        _loai_ts = _loai_ts.Replace("%", "");
                    }
                }

                // Replaced clauses stay in the list as 1=1, which keeps the AND chain well formed.
                filter = filter + " and " + String.Join(" AND ", arrTemp);
                // Finds the grid row whose column_id is loai_ts and reads both names from the row
                // chosen in its autocomplete editor. The names stay empty when there is no editor
                // or no chosen row, and the loop stops at the first match.
                for (int i = 0; i < GridSearch.GrdSearch.Records.Count; i++)
                {
                    Infragistics.Windows.DataPresenter.DataRecord dataRecord = GridSearch.GrdSearch.Records[i] as Infragistics.Windows.DataPresenter.DataRecord;
                    if (dataRecord.Cells["column_id"].Value.ToString().Trim() == "loai_ts")
                    {
                        AutoCompleteTextBox txtLoai_ts = ControlFunction.GetAutoCompleteControl(((Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(dataRecord.Cells["giatri1"])).Editor as ControlHostEditor));
                        if (txtLoai_ts!=null)
                        {
                            if(txtLoai_ts.RowResult!=null)
                            {
                                _ten_loai = txtLoai_ts.RowResult["ten_loai"].ToString();
                                _ten_loai2 = txtLoai_ts.RowResult["ten_loai2"].ToString();
                            }
                        }

                        break;
                    }
                }
            }

            return filter;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                #region check  loc
                // Checks run in order: the year is present, the year is within 1900 to 2078, the
                // opening date is valid, and the filter date is valid. Each failure shows a
                // message, focuses the field and stops.
                if (String.IsNullOrEmpty(this.txtnam.Text))
                {
                    ExMessageBox.Show(900, StartupBase.SysObj, "Kỳ lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.txtnam.Focus();
                    return;
                }

                if (Convert.ToDecimal(this.txtnam.Value) < 1900 || Convert.ToDecimal(this.txtnam.Value) > 2078)
                { 
                    ExMessageBox.Show(915, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.txtnam.Focus();
                    return;
                }



                if (!this.TxtNgay_ms.IsValueValid)
                {
                    ExMessageBox.Show(925, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.TxtNgay_ms.Focus();
                    return;
                }

                if (!this.TxtNgay_giam_ts.IsValueValid)
                {
                    ExMessageBox.Show(930, StartupBase.SysObj, "Ngày lọc không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.TxtNgay_giam_ts.Focus();
                    return;
                }


                #endregion

                // Clears tables left by an earlier run, so the report data set holds only this
                // run's tbInfo and, after the query, tbDetail.
                StartUp.DataSourceReport.Tables.Clear();
                DataTable tbParameter = new DataTable("tbInfo");
                tbParameter.Columns.Add("Nam", Type.GetType("System.Int32"));
                tbParameter.Columns.Add("Ky", Type.GetType("System.Int32"));
                tbParameter.Columns.Add("NgayMS", Type.GetType("System.DateTime"));
                tbParameter.Columns.Add("loai_ts", Type.GetType("System.String"));


                tbParameter.Columns.Add("ten_loai", Type.GetType("System.String"));
                tbParameter.Columns.Add("ten_loai2", Type.GetType("System.String"));

                string _loai_ts;
                string _ten_loai;
                string _ten_loai2;
                string strFilter = GetFilter(out _loai_ts, out _ten_loai,out _ten_loai2);
                // GetFilter must run before the row is added, because the loai_ts code and names
                // come from its out values. Ky is 1 in this row, while the query below receives
                // 12.
                tbParameter.Rows.Add(txtnam.Value, 1, TxtNgay_ms.Value, _loai_ts, _ten_loai, _ten_loai2);
                StartUp.DataSourceReport.Tables.Add(tbParameter);
                // Hidden rather than closed so StartUp can read the same controls again when
                // refreshing or reopening the filter.
                this.Hide();

                bool KindReport = true;

                // Choosing "1" selects the second layout; StartUp maps true to kind 1 and false to
                // kind 2.
                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                    KindReport = false;

                SmReport.Report.Properties["M_NAM"] = this.txtnam.Value;

                // On first load this call blocks while the browse window is shown; later calls
                // only refresh the open grid.
                StartUp.CallGridVouchers(isFirstLoad, this.txtnam.Text,12, this.TxtNgay_giam_ts.Value,
                    this.txtMa_bp_ts.Text, strFilter,KindReport);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void txtMa_bp_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // On leaving the code box, the name field shows ten_bpts when the language is V and
            // ten_bpts2 otherwise, and it is cleared if no row was chosen.
            if (txtMa_bp_ts.RowResult != null)
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                    txtten_bp_ts.Text = txtMa_bp_ts.RowResult["ten_bpts"].ToString();
                else
                    txtten_bp_ts.Text = txtMa_bp_ts.RowResult["ten_bpts2"].ToString();
            }
            else
                txtten_bp_ts.Text = "";
        }

        /// <summary>
        /// Selecting all the text lets typing replace the whole value.
        /// </summary>
        private void NamKy_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as XamMaskedEditor).SelectAll();
        }

    }
}
