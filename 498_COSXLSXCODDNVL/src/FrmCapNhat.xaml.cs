/*
 * Adds, edits or views one header record in [cosxlsx-cdvtsxph] together with its detail lines in
 * [cosxlsx-cdvtsx]. The key is the unit, StartUp.nYear and StartUp.nKy, ma_bpht, so_lsx, ma_sp and
 * ma_ytcp. Form_Loaded works on a copy of StartUp.DataSourceReport filtered by the caller's tag:
 * table 0 feeds the header fields and table 1 feeds the GrdCt detail grid. The OK button runs
 * checkValid, then writes the header and each coded detail line through SysObj, refreshes the
 * browse list with CallGridVouchers and closes. The selected product's doi_tuong_gt value is
 * copied into txtdoi_tuong_gt, and that value decides whether txtLSx and txtMaPX are editable and
 * required. The old key values passed to the constructor are used only when Edit deletes the
 * existing rows.
 */
using System;
using System.Data;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using Sm;
using JalroTra;
using JalroTra.ControlLib;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;


namespace COSXLSX.CODDNVL
{
    public partial class FrmCapNhat : Form
    {
        #region khai báo phương thức, thuộc tính
        /// <summary>
        /// Working copy of the shared report data: table 0 holds the header and table 1 the detail
        /// lines. DataSet.Copy copies the rows, so grid edits touch the database only when OK
        /// writes them.
        /// </summary>
        DataSet dsTmp;
        /// <summary>
        /// Set by Form_Closing when it cancels a close because the active first cell is empty.
        /// GrdCt_RecordDelete then finishes the close once the blank row has been removed.
        /// </summary>
        public bool isCloseForm = false;
        private string sTag = string.Empty;
        //Câu xử lý để xóa
        private string sMapxOld = string.Empty;
        /// <summary>
        /// Key values of the record as it was opened. The delete statements on Edit use these
        /// rather than the current text boxes, so the old rows are still found after the user
        /// changes key fields.
        /// </summary>
        private string sMalsxOld = string.Empty;
        private string sMaspOld = string.Empty;
        private string sMaytcpOld = string.Empty;
        /// <summary>
        /// Binding objects declared as XAML resources. Form_Loaded fills the Voucher_* ones and the
        /// constructor sets IsInEditMode.
        /// </summary>
        CodeValueBindingObject Voucher_Lan0;
        CodeValueBindingObject Voucher_Ma_nt0;
        CodeValueBindingObject Voucher_Ma_nt;
        CodeValueBindingObject Voucher_SL;
        CodeValueBindingObject IsInEditMode;
        public FrmCapNhat()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The tag picks this record's rows out of the shared data source. The four codes are kept
        /// as the old key, and ismodify goes into the IsInEditMode resource. BindingSysObj is set
        /// here because the save path later reads the current user from it.
        /// </summary>
        public FrmCapNhat(string tag, string mapx, string malsx, string masp, string ma_ytcp, bool ismodify)
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
            sTag = tag;
            sMapxOld = mapx;
            sMalsxOld = malsx;
            sMaspOld = masp;
            sMaytcpOld = ma_ytcp;
            // FindResource throws if the resource key does not exist, so the XAML must declare
            // IsInEditMode.
            IsInEditMode = (CodeValueBindingObject)FindResource("IsInEditMode");
            IsInEditMode.Value = ismodify;
        }
        #endregion
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GrdCt.Lan = StartupBase.M_LAN;
            LanguageProvider.Language = StartupBase.M_LAN;
            // Copied before any change, so cancelling the form leaves StartUp.DataSourceReport
            // exactly as it was.
            dsTmp = StartUp.DataSourceReport.Copy();
            // Both tables are filtered on the same tag. Every view index used later, when saving
            // and validating, counts only this record's rows.
            dsTmp.Tables[0].DefaultView.RowFilter = string.Format("tag = '{0}'", this.sTag);
            dsTmp.Tables[1].DefaultView.RowFilter = string.Format("tag = '{0}'", this.sTag);
            // In Add mode the form starts empty. Rows.Clear removes every header row regardless of
            // the filter, while the detail table loses only the rows that the tag filter shows.
            if (StartUp._currentTask == SmDefine.ActionTask.Add)
            {
                if (dsTmp.Tables[0].DefaultView.Count > 0)
                {
                    dsTmp.Tables[0].Rows.Clear();
                    // Deletes run from the last index down, because each delete shifts the later
                    // view positions. With 3 visible rows the order is 2, 1, 0.
                    for (int i1 = dsTmp.Tables[1].DefaultView.Count - 1; i1 >= 0; i1--)
                    {
                        dsTmp.Tables[1].DefaultView.Delete(i1);
                    }
                    // Commits the deletions so the removed rows do not linger in the table with a
                    // Deleted state.
                    dsTmp.Tables[1].AcceptChanges();
                }
            }
            gridLayout10.DataContext = dsTmp.Tables[0].DefaultView;
            gridLayout20.DataContext = dsTmp.Tables[1].DefaultView;
            GrdCt.DataSource = dsTmp.Tables[1].DefaultView;
            // The texts of these resources come from the system options M_IP_TIEN, M_IP_TIEN_NT
            // and M_IP_SL. The XAML bindings read them from there.
            Voucher_Ma_nt0 = (CodeValueBindingObject)this.FindResource("Voucher_Ma_nt0");
            Voucher_Ma_nt0.Text = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            Voucher_Ma_nt = (CodeValueBindingObject)this.FindResource("Voucher_Ma_nt");
            Voucher_Ma_nt.Text = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            Voucher_SL = (CodeValueBindingObject)this.FindResource("Voucher_SL");
            Voucher_SL.Text = StartupBase.SysObj.GetOption("M_IP_SL").ToString();
            Voucher_Lan0 = (CodeValueBindingObject)this.FindResource("Voucher_Lan0");
            // True only when the session language code is "V"; the bindings use it to choose
            // between the two name columns.
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");
            if (StartUp._currentTask == SmDefine.ActionTask.View)
            {
                // Deferred at Background priority so it runs after the form has finished loading.
                // Setting focus any earlier would not stick.
                Dispatcher.BeginInvoke(new Action(delegate
                {
                    this.GridOkCancel.ButtonType = 1;
                    this.GridOkCancel.pnlButton.btnOk.Focus();
                }), DispatcherPriority.Background, new object[] { });
            }
            else
            {
                this.txtMaSp.IsFocus = true;
            }
            // Runs after the bindings have pushed codes into the lookup boxes. SearchInit resolves
            // each code to its lookup row, and the name labels are filled from that row. Language
            // "V" reads the plain name column, any other language reads the column ending in 2,
            // and the production order label always reads dien_giai.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(delegate
            {

                if (txtMaPX != null)
                {
                    txtMaPX.SearchInit();
                    if (txtMaPX.RowResult != null)
                    {
                        if (StartupBase.M_LAN == "V")
                        {
                            lblTenPX.Text = txtMaPX.RowResult["ten_bpht"].ToString();
                        }
                        else
                        {
                            lblTenPX.Text = txtMaPX.RowResult["ten_bpht2"].ToString();
                        }
                    }
                }

                if (txtLSx != null)
                {
                    txtLSx.SearchInit();
                    if (txtLSx.RowResult != null)
                    {
                        if (StartupBase.M_LAN == "V")
                        {
                            lblTenLsx.Text = txtLSx.RowResult["dien_giai"].ToString();
                        }
                        else
                        {
                            lblTenLsx.Text = txtLSx.RowResult["dien_giai"].ToString();
                        }
                    }
                }
                if (txtMaSp != null)
                {
                    txtMaSp.SearchInit();
                    if (txtMaSp.RowResult != null)
                    {
                        if (StartupBase.M_LAN == "V")
                        {
                            lblTenSp.Text = txtMaSp.RowResult["ten_vt"].ToString();
                        }
                        else
                        {
                            lblTenSp.Text = txtMaSp.RowResult["ten_vt2"].ToString();
                        }
                    }
                }
                if (txtMaYTCP != null)
                {
                    txtMaYTCP.SearchInit();
                    // Reuses the lost-focus handler to fill the cost factor label. That handler
                    // ignores its arguments, so passing nulls is fine.
                    txtMaYTCP_PreviewLostFocus(null, null);
                }
            }));
        }


        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Close still goes through Form_Closing, which can cancel it while an empty first
                // cell is active.
                Close();
            }
        }

        private void Form_Closed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// In View mode OK only closes. In the other modes nothing is written unless checkValid
        /// passes, and on failure the form stays open with focus on the offending field.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp._currentTask == SmDefine.ActionTask.View)
            {
                Close();
                return;
            }
            if (checkValid())
            {
                SqlCommand sql;
                // Edit replaces the records rather than updating them. The detail rows and the
                // header row under the old key of the current year and period are deleted first,
                // then both are inserted again from the form.
                if (StartUp._currentTask == SmDefine.ActionTask.Edit)
                {
                    sql = new SqlCommand();
                    sql.CommandText = "Delete [cosxlsx-cdvtsx] Where ma_bpht = @ma_bpht AND so_lsx = @Malsx and ma_sp = @Masp and ma_ytcp = @Maytcp and ma_dvcs = @ma_dvcs and nam = @nam and thang = @thang";

                    // Parameters carry the original key, not the text boxes. The record is removed
                    // even if the user has retyped the product, order, section or cost factor.
                    sql.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = sMapxOld;
                    sql.Parameters.Add("@Malsx", SqlDbType.VarChar).Value = sMalsxOld;
                    sql.Parameters.Add("@Masp", SqlDbType.VarChar).Value = sMaspOld;
                    sql.Parameters.Add("@Maytcp", SqlDbType.VarChar).Value = sMaytcpOld;
                    sql.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs;
                    sql.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.nYear;
                    sql.Parameters.Add("@thang", SqlDbType.Int).Value = StartUp.nKy;
                    StartupBase.SysObj.ExcuteNonQuery(sql);

                    sql = new SqlCommand();
                    sql.CommandText = "Delete [cosxlsx-cdvtsxph] Where ma_bpht = @ma_bpht AND so_lsx = @Malsx and ma_sp = @Masp and ma_ytcp = @Maytcp and ma_dvcs = @ma_dvcs and nam = @nam and thang = @thang";

                    sql.Parameters.Add("@ma_bpht", SqlDbType.Char, 16).Value = sMapxOld;
                    sql.Parameters.Add("@Malsx", SqlDbType.Char, 16).Value = sMalsxOld;
                    sql.Parameters.Add("@Masp", SqlDbType.Char, 16).Value = sMaspOld;
                    sql.Parameters.Add("@Maytcp", SqlDbType.VarChar).Value = sMaytcpOld;
                    sql.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs;
                    sql.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.nYear;
                    sql.Parameters.Add("@thang", SqlDbType.Int).Value = StartUp.nKy;
                    StartupBase.SysObj.ExcuteNonQuery(sql);
                }
                // Header insert, used for every mode. On Edit it recreates the row deleted above.
                sql = new SqlCommand();

                sql.CommandText = "insert into [cosxlsx-cdvtsxph](ma_dvcs,ma_ytcp,thang,nam,ma_bpht,so_lsx, ma_sp,[date],[time],[user_id],[user_name],[date0],[time0],[user_id0],[user_name0]) values(@ma_dvcs,@ma_ytcp,@thang,@nam,@ma_bpht,@malsx,@masp,@date,@time,@user_id,@user_name,@date0,@time0,@user_id0,@user_name0)";
                sql.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs;
                sql.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = txtMaYTCP.Text.Trim();
                sql.Parameters.Add("@thang", SqlDbType.Int).Value = StartUp.nKy;
                sql.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.nYear;
                sql.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = txtMaPX.Text.Trim().ToString();
                sql.Parameters.Add("@malsx", SqlDbType.VarChar).Value = txtLSx.Text.Trim().ToString();
                sql.Parameters.Add("@masp", SqlDbType.VarChar).Value = txtMaSp.Text.Trim().ToString();
                // The date, time and user columns always get the current date, time and user.
                sql.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                // Time is stored as a 24-hour string, e.g. 14:05:09.
                sql.Parameters.Add("@time", SqlDbType.VarChar).Value = DateTime.Now.ToString("HH:mm:ss");
                // The user id and name come from the first row of the session's UserInfo table.
                sql.Parameters.Add("@user_id", SqlDbType.VarChar).Value = BindingSysObj.UserInfo.Rows[0]["user_id"].ToString();
                sql.Parameters.Add("@user_name", SqlDbType.VarChar).Value = BindingSysObj.UserInfo.Rows[0]["user_name"].ToString();
                // Add and Copy stamp the creation columns with the current moment too. Edit copies
                // them from the record active in the browse window, so a delete and reinsert keeps
                // the original creation details.
                if (StartUp._currentTask == SmDefine.ActionTask.Add || StartUp._currentTask == SmDefine.ActionTask.Copy)
                {
                    sql.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                    sql.Parameters.Add("@time0", SqlDbType.VarChar).Value = DateTime.Now.ToString("HH:mm:ss");
                    sql.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = BindingSysObj.UserInfo.Rows[0]["user_id"].ToString();
                    sql.Parameters.Add("@user_name0", SqlDbType.VarChar).Value = BindingSysObj.UserInfo.Rows[0]["user_name"].ToString();
                }
                else
                {
                    // Requires that the browse window still has the edited record active and that
                    // this record exposes a DataRowView.
                    DataRowView dr = (StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView;
                    sql.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = dr["date0"];
                    sql.Parameters.Add("@time0", SqlDbType.VarChar).Value = dr["time0"];
                    sql.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = dr["user_id0"];
                    sql.Parameters.Add("@user_name0", SqlDbType.VarChar).Value = dr["user_name0"];
                }

                StartupBase.SysObj.ExcuteNonQuery(sql);
                // One detail row is written for each row in the filtered grid view. Only the
                // opening quantity and amounts come from the grid; sl, tien_ps, tien_ps_nt, tien
                // and tien_nt always start at 0. An emptied amount or quantity is saved as 0, and a
                // line with no material code is not saved.
                for (int i = 0; i < dsTmp.Tables[1].DefaultView.Count; i++)
                {
                    if (dsTmp.Tables[1].DefaultView[i]["ma_vt"].ToString().Trim() == "")
                        continue;
                    sql = new SqlCommand();
                    sql.CommandText = "insert into [cosxlsx-cdvtsx](ma_dvcs,thang,nam,ma_bpht,so_lsx,ma_sp,ma_vt,ma_ytcp,tien_dd,tien_dd_nt,sl_dd,sl,tien_ps,tien_ps_nt,tien,tien_nt) values(@ma_dvcs,@thang,@nam,@ma_bpht,@malsx,@masp,@mavt,@mayt,@tiendd,@tienddnt,@sl_dd,0,0,0,0,0)";
                    sql.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs;
                    sql.Parameters.Add("@thang", SqlDbType.Int).Value = StartUp.nKy;
                    sql.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.nYear;
                    sql.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = txtMaPX.Text.Trim().ToString();
                    sql.Parameters.Add("@malsx", SqlDbType.VarChar).Value = txtLSx.Text.Trim().ToString();
                    sql.Parameters.Add("@masp", SqlDbType.VarChar).Value = txtMaSp.Text.Trim().ToString();
                    sql.Parameters.Add("@mavt", SqlDbType.VarChar).Value = dsTmp.Tables[1].DefaultView[i]["ma_vt"].ToString();
                    sql.Parameters.Add("@mayt", SqlDbType.VarChar).Value = txtMaYTCP.Text.Trim();
                    // A cleared cell holds DBNull, and ToDecimal turns it into 0 before it reaches
                    // the decimal parameter.
                    sql.Parameters.Add("@sl_dd", SqlDbType.Decimal).Value = ToDecimal(dsTmp.Tables[1].DefaultView[i]["sl_dd"]);
                    sql.Parameters.Add("@tiendd", SqlDbType.Decimal).Value = ToDecimal(dsTmp.Tables[1].DefaultView[i]["tien_dd"]);
                    sql.Parameters.Add("@tienddnt", SqlDbType.Decimal).Value = ToDecimal(dsTmp.Tables[1].DefaultView[i]["tien_dd_nt"]);
                    StartupBase.SysObj.ExcuteNonQuery(sql);
                }

                // Reloads the browse list for the same year and period, so the saved record shows
                // up before the form closes.
                StartUp.CallGridVouchers(false, StartUp.nYear, StartUp.nKy);
                Close();
            }
        }

        /// <summary>
        /// DBNull gives 0; any other value goes through Convert.ToDecimal. For example "12.5" is
        /// parsed under the current culture, and a plain null also yields 0.
        /// </summary>
        private static decimal ToDecimal(object value)
        {
            return Convert.IsDBNull(value) ? 0 : Convert.ToDecimal(value);
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows its message and
        /// focuses the related control. The order is: pending lookup, product, the fields
        /// doi_tuong_gt requires, cost factor, an existing database record (Add/Copy only), then
        /// the detail lines.
        /// </summary>
        public bool checkValid()
        {
            // Exact type match, so subclasses are not checked. A code still being typed in a
            // lookup box is validated by its parent control before anything else; if that fails,
            // the save stops silently.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete txt = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (txt.ParentControl != null)
                {
                    if (!txt.ParentControl.CheckLostFocus())
                    {
                        return false;
                    }
                }
            }
            if (string.IsNullOrEmpty(txtMaSp.Text.Trim().ToString()))
            {
                ExMessageBox.Show(1670, StartupBase.SysObj, "Chưa vào mã sản phẩm!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaSp.IsFocus = true;
                return false;
            }
            // Reads the product lookup row, which SearchInit or a lookup filled. "1" needs nothing
            // more, "2" needs an order number, "3" needs a section code and "4" needs both. Any
            // other value adds no requirement. Example: with "4", a filled order and an empty
            // section, message 1666 appears and the section box gets focus.
            switch (txtMaSp.RowResult["doi_tuong_gt"].ToString())
            {
                case "1":
                    break;
                case "2"://Số lệnh
                    if (txtLSx.Text.Trim() == "")
                    {
                        ExMessageBox.Show(1665, StartupBase.SysObj, "Chưa nhập lệnh sản xuất!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtLSx.IsFocus = true;
                        return false;
                    }
                    break;
                case "3"://Phân xưởng
                    if (txtMaPX.Text.Trim() == "")
                    {
                        ExMessageBox.Show(1666, StartupBase.SysObj, "Chưa vào mã bộ phận hạch toán!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtMaPX.IsFocus = true;
                        return false;
                    }
                    break;
                case "4":
                    if (txtLSx.Text.Trim() == "")
                    {
                        ExMessageBox.Show(1665, StartupBase.SysObj, "Chưa nhập lệnh sản xuất!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtLSx.IsFocus = true;
                        return false;
                    }
                    if (txtMaPX.Text.Trim() == "")
                    {
                        ExMessageBox.Show(1666, StartupBase.SysObj, "Chưa vào mã bộ phận hạch toán!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtMaPX.IsFocus = true;
                        return false;
                    }
                    break;
            }
            if (string.IsNullOrEmpty(txtMaYTCP.Text.Trim().ToString()))
            {
                ExMessageBox.Show(1715, StartupBase.SysObj, "Chưa vào mã yếu tố chi phí!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaYTCP.IsFocus = true;
                return false;
            }
            // Skipped on Edit, which replaces the record under its old key. The match uses
            // section, order, product, cost factor, year and unit; thang is not among the
            // conditions.
            if (StartUp._currentTask == SmDefine.ActionTask.Add || StartUp._currentTask == SmDefine.ActionTask.Copy)
            {
                SqlCommand sql = new SqlCommand();
                sql.CommandText = "Select so_lsx,ma_sp from [cosxlsx-cdvtsxph] where ma_bpht = @ma_bpht AND so_lsx = @malsx and ma_sp = @masp and nam = @nam and ma_ytcp = @ma_ytcp and ma_dvcs = @ma_dvcs";
                sql.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = txtMaPX.Text.Trim().ToString();
                sql.Parameters.Add("@malsx", SqlDbType.VarChar).Value = txtLSx.Text.Trim().ToString();
                sql.Parameters.Add("@masp", SqlDbType.VarChar).Value = txtMaSp.Text.Trim().ToString();
                sql.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = txtMaYTCP.Text.Trim().ToString();
                sql.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.nYear;
                sql.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs;
                DataTable dt = StartupBase.SysObj.ExcuteReader(sql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    // The message depends on doi_tuong_gt, then focus returns to the product box.
                    // A value outside 1 to 4 still fails, just without a message.
                    switch (txtMaSp.RowResult["doi_tuong_gt"].ToString())
                    {
                        case "1"://mã vật tư
                            ExMessageBox.Show(2116, StartupBase.SysObj, "Mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        case "2"://Số lệnh
                            ExMessageBox.Show(2115, StartupBase.SysObj, "Số lệnh sản xuất và mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        case "3":
                            ExMessageBox.Show(2127, StartupBase.SysObj, "Mã bộ phận hạch toán và mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        case "4":
                            ExMessageBox.Show(2128, StartupBase.SysObj, "Số lệnh sản xuất, mã bộ phận hạch toán và mã sản phẩm đã có!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                    }
                    txtMaSp.IsFocus = true;
                    return false;
                }
            }
            // The detail table is copied with the same filter, so only this voucher's rows are
            // compared. Every pair is compared after trimming, so "A01" and "A01 " count as
            // duplicates. Rows with no code are left out. The comparison is case-sensitive. A
            // grid with no coded row is rejected and its first cell gets focus.
            DataTable dtTmp = dsTmp.Tables[1].Copy();
            // The original tag filter is kept in parentheses, so the added AND cannot change its
            // meaning. TRIM and ISNULL are DataColumn expression functions, and they drop lines
            // that are null, empty or blank.
            dtTmp.DefaultView.RowFilter = "(" + dsTmp.Tables[1].DefaultView.RowFilter + ") AND TRIM(ISNULL(ma_vt, '')) <> ''";
            if (dtTmp.DefaultView.Count > 0)
            {
                // Each pair is checked once. The outer loop stops one short because the last row
                // has no later partner; for 3 rows the pairs are (0,1), (0,2) and (1,2).
                for (int i = 0; i < dtTmp.DefaultView.Count - 1; i++)
                {
                    string str1 = dtTmp.DefaultView[i]["ma_vt"].ToString().Trim();
                    for (int j = i + 1; j < dtTmp.DefaultView.Count; j++)
                    {
                        string str2 = dtTmp.DefaultView[j]["ma_vt"].ToString().Trim();
                        if (str1.Equals(str2))
                        {
                            ExMessageBox.Show(1680, StartupBase.SysObj, "Vào trùng mã vật tư!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            return false;
                        }
                    }
                }
            }
            else
            {
                ExMessageBox.Show(1685, StartupBase.SysObj, "Chưa nhập vật tư!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Information);
                // Moves to the grid's first cell so the user can start typing a material code
                // right away.
                GrdCt.ExecuteCommand(DataPresenterCommands.CellFirstOverall);
                GrdCt.Focus();
                return false;
            }
            return true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Only the ma_vt column is handled. After a code is chosen, the lookup row fills ten_vt,
        /// ten_vt2 and dvt on the same grid row. If the lookup found nothing, or the editor value
        /// is null, those cells keep their previous values.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            if (GrdCt.ActiveCell != null)
            {
                switch (e.Cell.Field.Name)
                {
                    case "ma_vt":
                        if (e.Editor.Value == null)
                        {
                            return;
                        }
                        else
                        {
                            JalroTra.AutoCompleteTextBox acTxt = ControlFunction.GetAutoCompleteControl(e.Editor as JalroTra.ControlHostEditor);
                            if (acTxt.RowResult != null)
                            {
                                e.Cell.Record.Cells["ten_vt"].Value = acTxt.RowResult["ten_vt"];
                                e.Cell.Record.Cells["ten_vt2"].Value = acTxt.RowResult["ten_vt2"];
                                e.Cell.Record.Cells["dvt"].Value = acTxt.RowResult["dvt"];
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Has the event's signature but ignores both arguments. The F8 path calls it with nulls
        /// just to append a blank line.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            NewRowCt();
            return true;
        }

        /// <summary>
        /// Closes the form if Form_Closing had postponed a close for an empty row. Otherwise focus
        /// goes to OK.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            if (isCloseForm)
            {
                Close();
            }
            else
            {
                GridOkCancel.pnlButton.btnOk.Focus();
            }
        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {

            switch (e.Key)
            {
                // A new line is added only when the active row already has a material code, so F4
                // cannot stack blank lines. The new row is taken to be the last record, and its
                // ma_vt cell is activated.
                case Key.F4:
                    Infragistics.Windows.DataPresenter.DataRecord dataR = GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                    if (dataR == null || dataR.Cells["ma_vt"].Value == null || dataR.Cells["ma_vt"].Value.ToString() == "")
                    {
                        return;
                    }
                    NewRowCt();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = (GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma_vt"];
                    break;
                case Key.F8:
                    {
                        // The confirmation defaults to No, so pressing Enter on the prompt keeps
                        // the row.
                        if (ExMessageBox.Show(1690, StartupBase.SysObj, "Có chắc chắn xóa không?", "Ledger Suite 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            break;
                        }
                        Infragistics.Windows.DataPresenter.DataRecord dataRecord = GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                        if (dataRecord != null)
                        {
                            int iCurentCol = 0;
                            // When the only row is being deleted, a blank line is appended first.
                            // Example: 1 row, add one to get 2, remove the first, and 1 blank line
                            // remains, so the grid never ends up with no row to type in.
                            if (dataRecord.Index == 0)
                            {
                                if (GrdCt.Records.Count == 1)
                                {
                                    GrdCt_AddNewRecord(null, null);
                                }
                            }

                            if (GrdCt.ActiveCell == null)
                            {
                                iCurentCol = 0;
                            }
                            else
                            {
                                iCurentCol = GrdCt.ActiveCell.Field.Index;
                            }
                            // Pending edits are discarded before the row is removed. The row is
                            // taken from the record's own data item, whatever the view's order.
                            GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                            if (iCurentCol >= 0)
                            {
                                // The DataRow itself is removed rather than marked deleted, and
                                // AcceptChanges commits that. The last remaining record then
                                // becomes active.
                                dsTmp.Tables[1].Rows.Remove((dataRecord.DataItem as DataRowView).Row);
                                dsTmp.Tables[1].AcceptChanges();
                                if (GrdCt.Records.Count > 0)
                                {
                                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                                }
                            }
                        }
                    }
                    break;
            }
        }

        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            // Reads the live keyboard state rather than e.Key, so Ctrl+N is caught whichever key
            // arrived last. Like F4, it adds a line only after the current one has a material
            // code.
            if (Keyboard.IsKeyDown(Key.N))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    Infragistics.Windows.DataPresenter.DataRecord dataR = GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                    if (dataR == null || dataR.Cells["ma_vt"].Value == null || dataR.Cells["ma_vt"].Value.ToString() == "")
                    {
                        return;
                    }
                    NewRowCt();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = (GrdCt.Records[GrdCt.Records.Count - 1] as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma_vt"];
                }
            }
        }

        /// <summary>
        /// Clears the section name when the lookup found no row; otherwise it shows the name column
        /// for the current language.
        /// </summary>
        private void txtMaPx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaPX.RowResult == null)
            {
                lblTenPX.Text = "";
            }
            else
            {
                if (StartupBase.M_LAN == "V")
                {
                    lblTenPX.Text = txtMaPX.RowResult["ten_bpht"].ToString();
                }
                else
                {
                    lblTenPX.Text = txtMaPX.RowResult["ten_bpht2"].ToString();
                }
            }

        }

        /// <summary>
        /// The product name label changes only when the lookup has a row, and otherwise keeps its
        /// old text. txtdoi_tuong_gt always gets the lookup's doi_tuong_gt, or "" when there is no
        /// row or the value is DBNull; txtdoi_tuong_gt_ValueChanged switches on that value.
        /// </summary>
        private void txtMaSp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

            if (txtMaSp != null)
            {
                if (txtMaSp.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                    {
                        lblTenSp.Text = txtMaSp.RowResult["ten_vt"].ToString();
                    }
                    else
                    {
                        lblTenSp.Text = txtMaSp.RowResult["ten_vt2"].ToString();
                    }
                }
            }
            else
            {
                lblTenSp.Text = "";
            }
            txtdoi_tuong_gt.Text = txtMaSp.RowResult == null || txtMaSp.RowResult["doi_tuong_gt"] == DBNull.Value ? "" : txtMaSp.RowResult["doi_tuong_gt"].ToString();
        }

        /// <summary>
        /// Sets tag so the new row passes the tag filter on the view; without it the row would be
        /// hidden from the grid and never saved. The three opening values start at 0, and any
        /// failure is logged instead of thrown.
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                DataRow dr = dsTmp.Tables[1].NewRow();
                dr["tag"] = sTag;
                dr["sl_dd"] = 0;
                dr["tien_dd_nt"] = 0;
                dr["tien_dd"] = 0;
                dsTmp.Tables[1].Rows.Add(dr);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Closing is refused while the active cell is the first cell of its record and that cell
        /// is empty. Focus goes to Cancel and isCloseForm is set, so GrdCt_RecordDelete finishes
        /// the close after the blank row is removed. In every other case the close goes ahead.
        /// </summary>
        private void Form_Closing(object sender, CancelEventArgs e)
        {
            if (GrdCt.ActiveCell != null && GrdCt.ActiveCell.Record.Cells[0].IsActive)
            {
                if (GrdCt.ActiveCell.Record.Cells[0].Value == DBNull.Value || string.IsNullOrEmpty(GrdCt.ActiveCell.Record.Cells[0].Value.ToString()))
                {
                    GridOkCancel.pnlButton.btnCancel.Focus();
                    e.Cancel = true;
                    isCloseForm = true;
                    return;
                }
            }
            e.Cancel = false;
        }

        private void GridOkCancel_GotFocus(object sender, RoutedEventArgs e)
        {
            GridOkCancel.pnlButton.GotFocus += new RoutedEventHandler(pnlButton_GotFocus);
        }

        void pnlButton_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The order label reads dien_giai in both languages. When the lookup found no row the
        /// label keeps its previous text.
        /// </summary>
        private void txtLSx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtLSx != null)
            {
                if (txtLSx.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                    {
                        lblTenLsx.Text = txtLSx.RowResult["dien_giai"].ToString();
                    }
                    else
                    {
                        lblTenLsx.Text = txtLSx.RowResult["dien_giai"].ToString();
                    }
                }

            }
            else
            {
                lblTenLsx.Text = "";
            }
        }

        /// <summary>
        /// Clears the cost factor name when the lookup found no row; otherwise it shows ten_ytcp or
        /// ten_ytcp2 depending on the language.
        /// </summary>
        private void txtMaYTCP_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaYTCP.RowResult == null)
            {
                lblTenYTCP.Text = "";
            }
            else
            {
                if (StartupBase.M_LAN == "V")
                {
                    lblTenYTCP.Text = txtMaYTCP.RowResult["ten_ytcp"].ToString();
                }
                else
                {
                    lblTenYTCP.Text = txtMaYTCP.RowResult["ten_ytcp2"].ToString();
                }
            }
        }

        /// <summary>
        /// "1" locks both order and section, "2" opens only the order, "3" opens only the section
        /// and "4" opens both. Any other value leaves the boxes as they are. A box is emptied when
        /// it is locked, because the save writes its text as so_lsx or ma_bpht; for example, "3"
        /// saves so_lsx as an empty string.
        /// </summary>
        private void txtdoi_tuong_gt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            switch (txtdoi_tuong_gt.Text.Trim())
            {
                //Mã sản phẩm
                case "1":
                    txtLSx.Text = "";
                    lblTenLsx.Text = "";
                    txtLSx.IsReadOnly = true;
                    txtLSx.IsTabStop = false;
                    // Deferred until the application is idle. If the box just made read-only still
                    // holds focus, focus moves to the next element so the user is not left in a
                    // locked field.
                    Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(delegate { if (txtLSx.IsFocus) { TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next); UIElement keyboardFocus = Keyboard.FocusedElement as UIElement; if (keyboardFocus != null) keyboardFocus.MoveFocus(tRequest); } }));
                    txtMaPX.Text = "";
                    lblTenPX.Text = "";
                    txtMaPX.IsReadOnly = true;
                    txtMaPX.IsTabStop = false;
                    Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(delegate { if (txtMaPX.IsFocus) { TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next); UIElement keyboardFocus = Keyboard.FocusedElement as UIElement; if (keyboardFocus != null) keyboardFocus.MoveFocus(tRequest); } }));
                    break;
                //Số lệnh
                case "2":
                    txtLSx.IsReadOnly = false;
                    txtLSx.IsTabStop = true;
                    txtMaPX.Text = "";
                    lblTenPX.Text = "";
                    txtMaPX.IsReadOnly = true;
                    txtMaPX.IsTabStop = false;
                    Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(delegate { if (txtMaPX.IsFocus) { TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next); UIElement keyboardFocus = Keyboard.FocusedElement as UIElement; if (keyboardFocus != null) keyboardFocus.MoveFocus(tRequest); } }));
                    break;
                //Phân xưởng
                case "3":
                    txtLSx.Text = "";
                    lblTenLsx.Text = "";
                    txtLSx.IsReadOnly = true;
                    txtLSx.IsTabStop = false;
                    Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(delegate { if (txtLSx.IsFocus) { TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next); UIElement keyboardFocus = Keyboard.FocusedElement as UIElement; if (keyboardFocus != null) keyboardFocus.MoveFocus(tRequest); } }));
                    txtMaPX.IsReadOnly = false;
                    txtMaPX.IsTabStop = true;
                    break;
                //Số lệnh + Mã sản phẩm + Phân xưởng
                case "4":
                    txtLSx.IsReadOnly = false;
                    txtLSx.IsTabStop = true;
                    txtMaPX.IsReadOnly = false;
                    txtMaPX.IsTabStop = true;
                    break;
            }
        }
    }
}
