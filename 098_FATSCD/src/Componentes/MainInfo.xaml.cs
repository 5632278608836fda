/*
 * Holds the main-information panel of a fixed-asset record, bound to a DataView whose first row is
 * the record being edited. Lookup lost-focus handlers copy names and defaults from the chosen
 * lookup row into that row or into labels. Date, period and value handlers recompute the
 * depreciation end date and the value per period. The voucher button loads candidate voucher lines
 * through a stored procedure and merges the user's picks into the cached DataChon table. The
 * picked voucher numbers are written into ds_ct_ht, which the text-changed handler turns into
 * clickable links. CheckValid runs the field checks in a fixed order and stops at the first
 * failure, while the owning FrmMain's Mode decides the edit-only behaviour.
 */
namespace FATSCD.Componentes
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Data.SqlClient;
    using System.Data;
    using System.Windows.Threading;
    using Infragistics.Windows.DataPresenter;
    using JalroTra;
    using SmDefine;
    using SmErrorLib;
    using LorlaNor;
    using SmVoucherLib;
    using static JalroTra.Sys;

    /// <summary>
    /// Interaction logic for MainInfo.xaml
    /// </summary>
    public partial class MainInfo : GridLayout, IComAction
    {
        #region Khai báo

        /// <summary>
        /// Taken from the control's resources in the constructor, so it stays null in design mode.
        /// </summary>
        public CodeValueBindingObject KbtsEditMode;

        /// <summary>
        /// Asset code as it was before the edit. DataChon uses it to load the saved voucher lines,
        /// CheckValid uses it to skip the self-match in duplicate checks, and Loaded uses it to
        /// decide whether the depreciation type may change.
        /// </summary>
        internal string ma_ts_old = "";
        /// <summary>
        /// Cache for Owner; it is filled on first access.
        /// </summary>
        private FrmMain _owner = null;

        #endregion

        #region Khởi tạo
        /// <summary>
        /// Resource lookup and the column-length query are skipped in the designer, because they
        /// need the running application.
        /// </summary>
        public MainInfo()
        {
            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this)) return;

            KbtsEditMode = (CodeValueBindingObject)this.FindResource("KbtsEditMode");
            // Caps the code box at the width of the so_the_ts column, so a typed code always fits
            // the table.
            txtma_ts.MaxLength = LordeVik.ListFunc.GetLengthColumn(StartUp.TableFields, "so_the_ts");
        }                
        #endregion

        #region Properties

        /// <summary>
        /// The bound record. Handlers read and write Data[0], so they assume the view has at least
        /// one row.
        /// </summary>
        private DataView Data
        {
            get { return DataContext as DataView; }
        }

        /// <summary>
        /// Get Data của ctht chọn
        /// </summary>
        private DataTable tblchon = null;
        /// <summary>
        /// Selected voucher lines, loaded lazily and then cached until reassigned. With no old
        /// code, the query returns the cthtts schema with zero rows; otherwise the stored procedure
        /// returns the lines saved for that asset code.
        /// </summary>
        internal DataTable DataChon
        {
            get
            {
                if (tblchon != null) return tblchon;
                // WHERE 1 = 0 returns no rows but keeps the column layout, so an empty selection
                // still has the expected schema.
                SqlCommand cmd = new SqlCommand("SELECT * FROM cthtts WHERE 1 = 0;");
                if (!string.IsNullOrEmpty(ma_ts_old))
                {
                    cmd.CommandText = "exec FATSCD_GetCthtts @So_the_ts;";
                    cmd.Parameters.Add("@So_the_ts", SqlDbType.VarChar).Value = ma_ts_old;
                }
                DataSet ds = Sql.ExcuteReader(cmd);
                tblchon = ds.Tables[0];
                tblchon.TableName = "cthtts";
                // The sort on stt_rec, tk, tk_du is required by every FindRows call on this table,
                // which passes keys in that order.
                tblchon.DefaultView.Sort = "stt_rec,tk,tk_du";
                return tblchon;
            }
            set
            {
                // Assigning null makes the next read reload from the database.
                tblchon = value;
                if (tblchon != null) tblchon.TableName = "cthtts";
            }
        }

        /// <summary>
        /// True once the selection has been loaded or assigned. Reading DataChon sets it, because
        /// the getter fills tblchon.
        /// </summary>
        internal bool IsChonCtht
        {
            get
            {
                return tblchon != null;
            }
        }

        /// <summary>
        /// Get FrmMain KHTS.
        /// </summary>
        private FrmMain Owner
        {
            get
            {
                // Resolved from the visual tree and cast to FrmMain, so it only works once the
                // control is hosted in that window.
                if (_owner == null)
                    _owner = (FrmMain)Window.GetWindow(this);
                return _owner;
            }
        }
        #endregion

        #region Xử lý sự kiện

        /// <summary>
        /// Shows the asset group name in the current language, or clears the label when no lookup
        /// row is matched. txtloai_ts_PreviewLostFocus also calls it directly with null arguments.
        /// </summary>
        private void txtnh_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtnh_ts.RowResult != null)
            {
                if (StartupBase.IsVie) lblTen_nh_ts.Text = txtnh_ts.RowResult["ten_nh_ts"].ToString();
                else lblTen_nh_ts.Text = txtnh_ts.RowResult["ten_nh_ts2"].ToString();
            }
            else lblTen_nh_ts.Text = "";
        }

        private void txtloai_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Runs only when the category value was changed, so leaving the box untouched keeps
            // manual edits to the group and accounts.
            if (!txtloai_ts.IsDataChanged) return;
            DataRowView drv = Data[0];
            if (txtloai_ts.RowResult == null) //clear
            {
                drv[StartupBase.IsVie ? "ten_loai" : "ten_loai2"] = "";
            }
            else
            {
                var row = txtloai_ts.RowResult;
                drv[StartupBase.IsVie ? "ten_loai" : "ten_loai2"] = row[StartupBase.IsVie ? "ten_loai" : "ten_loai2"];
                string nh_ts = (row["nh_ts"].ToString()).Trim();
                string tk_ts = (row["tk_ts"].ToString()).Trim();
                string tk_kh = (row["tk_kh"].ToString()).Trim();
                // Each box is checked when the category leaves that field empty, and a filled
                // field is copied over only when its box is unchecked. For example, a category
                // with group "MM" and an empty tk_ts copies "MM", leaves the asset account as
                // typed and checks chkTk_ts.
                chkNh_ts.IsChecked = nh_ts == "";
                chkTk_ts.IsChecked = tk_ts == "";
                chkTk_kh.IsChecked = tk_kh == "";

                if (chkNh_ts.IsChecked != true) txtnh_ts.Text = nh_ts;
                if (chkTk_ts.IsChecked != true) txttk_ts.Text = tk_ts;
                if (chkTk_kh.IsChecked != true) txttk_kh.Text = tk_kh;

                // Re-runs the group lookup on the new text, then refreshes its name label the same
                // way a real focus loss would.
                txtnh_ts.SearchInit();
                txtnh_ts_PreviewLostFocus(null, null);                                
            }
        }

        private void txtma_tg_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Copies the increase-reason name into the bound row when a lookup row was matched.
            if (txtma_tg_ts.RowResult != null)
            {
                if (StartupBase.IsVie)
                    Data[0][StartupBase.IsVie ? "ten_tg_ts" : "ten_tg_ts2"] =
                        txtma_tg_ts.RowResult[StartupBase.IsVie ? "ten_tg_ts" : "ten_tg_ts"];
            }
        }

        private void txtma_bpts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_bpts.RowResult == null) return;
            // Fills the accounting department from the user department's default only when it is
            // still empty, so an explicit choice is kept.
            if (txtbpht.Text.Trim() == "") txtbpht.Text = txtma_bpts.RowResult["ma_bpht"].ToString();
            if (StartupBase.IsVie) lblTen_bpts.Text = txtma_bpts.RowResult["ten_bpts"].ToString();
            else lblTen_bpts.Text = txtma_bpts.RowResult["ten_bpts2"].ToString();
        }

        private void txtngay_kh0_LostFocus(object sender, RoutedEventArgs e)
        {
            // The default is applied only after focus has left the whole date control: an empty
            // usage date then takes the depreciation start date. The end date is recomputed either
            // way.
            if (!txtngay_kh0.IsFocusWithin)
            {
                DataRowView drv = null;
                if (Data != null && Data.Count > 0) drv = Data[0];
                if (drv["ngay_dvsd"] == DBNull.Value) drv["ngay_dvsd"] = drv["ngay_kh0"];
            }
            Tinh_ngay_kt_kh();
        }

        private void txtkieu_kh_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Depreciation type "2" shows the total quantity field in place of the period count,
            // and disables and clears the per-period value. Any other type restores the period
            // fields.
            if (txtkieu_kh.Value == null) return;
            Tinh_ngay_kt_kh();
            string kieu = txtkieu_kh.Value.ToString();
            switch (kieu)
            {
                case "2":
                    txttong_sl.Visibility = Visibility.Visible;
                    tbltong_sl.Visibility = Visibility.Visible;
                    tblso_ky_kh.Visibility = Visibility.Hidden;
                    txtso_ky_kh.Visibility = Visibility.Hidden;
                    txtgt_kh_ky.IsEnabled = false;
                    txtgt_kh_ky.Value = DBNull.Value;
                    break;
                default:
                    txttong_sl.Visibility = Visibility.Hidden;
                    tbltong_sl.Visibility = Visibility.Hidden;
                    tblso_ky_kh.Visibility = Visibility.Visible;
                    txtso_ky_kh.Visibility = Visibility.Visible;
                    txtgt_kh_ky.IsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// End date = start date plus the period count in months, minus one day. Example: 15 Jan
        /// 2024 with 12 periods gives 14 Jan 2025. Nothing changes for type "2", an empty start
        /// date or fewer than one period.
        /// </summary>
        private void Tinh_ngay_kt_kh()
        {
            if (txtkieu_kh.Value == null) return;
            if (txtkieu_kh.Value.ToString() == "2") return;
            if (txtngay_kh0.Value == null || txtngay_kh0.Value == DBNull.Value) return;
            // Tinh ngay_kt_kh!
            DateTime ngay_kh0 = txtngay_kh0.dValue;
            int so_ky_kh = (int)txtso_ky_kh.nValue;
            if (so_ky_kh < 1) return;
            txtngay_kt_kh.Value = ngay_kh0.AddMonths(so_ky_kh).AddDays(-1);
        }

        private void txtso_ky_kh_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Skips recomputation when the number did not actually change.
            if ((sender as NumericTextBox).OldValue == (sender as NumericTextBox).nValue) return;
            Tinh_ngay_kt_kh();
        }

        /// <summary>
        /// Xử lý: Select toàn bộ nội dung khi GotFocus
        /// </summary>        
        private void Numeric_GotFocus(object sender, RoutedEventArgs e)
        {
            // Queued at background priority so the selection is applied after pending focus and
            // input processing; selecting at once could be undone by that processing.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    if (sender != null && (sender as NumericTextBox).IsInEditMode)
                        (sender as NumericTextBox).SelectAll();
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }));
        }

        #endregion

        #region Xử lý ctht mua

        /// <summary>
        /// Hiển thị Form lọc cthtts.
        /// </summary>
        private void btnct_ht_Click(object sender, RoutedEventArgs e)
        {
            // The filter dialog opens with the asset account as typed, and the search is run only
            // when the dialog returns true.
            var frm = new FrmLocCtht();
            frm.txtTk_ts.Text = txttk_ts.Text.Trim();
            if (frm.ShowDialog() != true) return;

            ///--------------------
            SqlCommand cmd = new SqlCommand("exec [FATSCD_LoadCthtts] @So_the_ts, @ngay_ct1, @ngay_ct2, @So_ct1, @So_ct2, @ma_qs, @Tk_ts, @ma_dvcs");

            // An empty date bound is sent as DBNull, and a filled one as the date part only.
            if (frm.txtNgay_ct1.Value == null || frm.txtNgay_ct1.Value == DBNull.Value)
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = DBNull.Value;
            else
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = frm.txtNgay_ct1.dValue.Date;

            if (frm.txtNgay_ct2.Value == null || frm.txtNgay_ct2.Value == DBNull.Value)
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = DBNull.Value;
            else
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = frm.txtNgay_ct2.dValue.Date;

            cmd.Parameters.Add("@So_ct1", SqlDbType.VarChar).Value = frm.txtSo_ct1.Text.Trim();
            cmd.Parameters.Add("@So_ct2", SqlDbType.VarChar).Value = frm.txtSo_ct2.Text.Trim();
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = frm.txtMa_qs.Text.Trim();
            // The account filter is sent with % appended.
            cmd.Parameters.Add("@Tk_ts", SqlDbType.VarChar).Value = frm.txtTk_ts.Text.Trim() + "%";
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = frm.txtma_dvcs.Text.Trim();
            cmd.Parameters.Add("@So_the_ts", SqlDbType.VarChar).Value = txtma_ts.Text.Trim();

            DataSet ds = Sql.ExcuteReader(cmd);
            // The procedure returns the candidate lines first; its second table supplies the
            // starting selection when none exists yet.
            var tbl = ds.Tables[0];

            ///-------------------------------
            // ghep DataChon
            if (tblchon == null || tblchon.Rows.Count == 0)
            {
                // Lần đầu tiên
                tblchon = ds.Tables[1];
                // Detached from its DataSet, since a DataTable can belong to only one DataSet at a
                // time and this one is kept as the selection.
                ds.Tables.Remove(tblchon);
                tblchon.DefaultView.Sort = "stt_rec,tk,tk_du";
            }
            ds.Tables.Remove(tbl);

            if (DataChon.Rows.Count > 0)
            {
                // Check lại lựa chọn trước đó!
                foreach (DataRow row in tbl.Rows)
                {
                    // Pre-ticks candidate lines that are already selected, matching on the
                    // stt_rec, tk, tk_du key.
                    if (DataChon.DefaultView.FindRows(new[] { row["stt_rec"], row["tk"], row["tk_du"] }).Length != 0)
                        row["chon"] = true;
                }
            }
            ///------------------------------
            // Hiển thị FrmCthtView
            var frm2 = new FrmCthtView();
            frm2.GrdCtht.DataSource = tbl.DefaultView;
            // If the pick dialog is cancelled, the selection and ds_ct_ht stay as they were.
            if (frm2.ShowDialog() != true) return;

            ///-------------------
            // Tính lại DataChon
            tbl.DefaultView.Sort = "stt_rec,tk,tk_du";
            var chon = DataChon;
            // Xoá trong DataChon!
            var deleteRows = DataChon.Rows.Cast<DataRow>().Where(a =>
            {
                if (Sys.Data.ToInt(a["vc"]) == 1) return false; // giữ lại bộ chứng từ
                var bs = tbl.DefaultView.FindRows(new[] { a["stt_rec"].ToString(), a["tk"].ToString(), a["tk_du"].ToString() });
                if (bs.Length == 0) return false; // không có trong kết quả lọc => không xóa
                return bs.All(b => !(bool)b["chon"]);
            }).ToArray();
            foreach (DataRow row in deleteRows) chon.Rows.Remove(row);
            // Chèn thêm vào!
            tbl.DefaultView.RowFilter = "chon = 1";
            var insertRows = tbl.DefaultView.ToTable();
            insertRows.DefaultView.Sort = "stt_rec,tk,tk_du";
            deleteRows = insertRows.Rows.Cast<DataRow>().Where(a =>
            {
                var bs = chon.DefaultView.FindRows(new[] { a["stt_rec"].ToString(), a["tk"].ToString(), a["tk_du"].ToString() });
                return bs.Length == 0;
            }).ToArray();
            if (deleteRows.Length != 0)
                chon.Merge(deleteRows.CopyToDataTable<DataRow>(), true, MissingSchemaAction.Ignore);

            ///--------------
            // Tính select 
            var listSo_ct = chon.Rows.Cast<DataRow>().Select(x => x["so_ct"].ToString().Trim()).Distinct().ToArray();
            if (listSo_ct.Length == 0)
            {
                Data[0]["ds_ct_ht"] = "";
                return;
            }

            Array.Sort(listSo_ct);
            Data[0]["ds_ct_ht"] = string.Join(",", listSo_ct);

            //Xử lý chn_mua
            string so_ct_mua = txtSo_ct_mua.Text.Trim();
            // A purchase voucher number that is still among the selected lines is kept. Otherwise
            // the date and number are taken from the first row of the selection table.
            if (so_ct_mua != "" && chon.Rows.Cast<DataRow>().Any(x => x["so_ct"].ToString().Trim() == so_ct_mua)) return;

            txtngay_mua.Value = chon.Rows[0]["ngay_ct"];
            txtSo_ct_mua.Text = chon.Rows[0]["so_ct"].ToString().Trim();
        }

        #endregion

        #region Check Valid - Chọn CtHT

        /// <summary>
        /// Each check shows a coded message, moves focus to the field at fault and returns false.
        /// Later checks run only when the earlier ones pass, and on success the purchase voucher
        /// number is padded.
        /// </summary>
        internal bool CheckValid()
        {
            if (string.IsNullOrEmpty(txtma_ts.Text.Trim()))
            {
                ExMessageBox.Show(1180, "Chưa vào mã tài sản!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_ts.Focus();
                return false;
            }

            if (txtma_ts.Text.Trim().Contains(" "))
            {
                ExMessageBox.Show(1185, "Mã không được chứa các ký tự !", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_ts.Focus();
                return false;
            }
            // Outside edit mode there is no previous code, so the duplicate checks treat the
            // entered code as new.
            if (Owner.Mode != ActionTask.Edit) ma_ts_old = "";
            // Rejects a code that already exists or nests with another, ignoring the record's own
            // previous code.
            if (SysFunc.CheckStringContain(StartupBase.SysObj, StartUp.sqlTableName, StartUp.SqlTableKey, txtma_ts.Text.Trim(), ma_ts_old))
            {
                ExMessageBox.Show(1190, "Mã đã có hoặc lồng nhau!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_ts.Focus();
                return false;
            }

            // Kiểm tra mã tài sản loại này đã có trong DB: dmts chưa?
            string so_the_ts = txtma_ts.Text.Trim();
            //Cập nhật chỉ xét trường hợp mã tài sản mới <> cũ
            if (ma_ts_old != so_the_ts)
            {
                // Checks dmts directly for the new code; this runs only when the code differs from
                // the previous one.
                SqlCommand cmdd = new SqlCommand("SELECT COUNT(*) FROM dmts where so_the_ts = @so_the_ts");
                cmdd.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = txtma_ts.Text.Trim();
                DataSet dss = Sql.ExcuteReader(cmdd);
                DataTable tblTemp = dss.Tables[0];
                if (tblTemp.Rows[0][0].ToString() != "0")
                {
                    ExMessageBox.Show(11900, "Mã tài sản đã có!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_ts.Focus();
                    return false;
                }
            }

            if (txtten_ts.Text.Trim() == "")
            {
                ExMessageBox.Show(1195, "Chưa vào tên tài sản!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_ts.Focus();
                return false;
            }

            if (txtloai_ts.Text.Trim() == "")
            {
                ExMessageBox.Show(1200, "Chưa vào loại tài sản!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtloai_ts.SetFocus();
                return false;
            }

            if (txtma_tg_ts.Text.Trim() == "")
            {
                ExMessageBox.Show(1205, "Chưa vào lý do tăng tài sản!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_tg_ts.SetFocus();
                return false;
            }

            if (txtngay_mua.Value == null || txtngay_mua.Value == DBNull.Value || !txtngay_mua.IsValueValid)
            {
                ExMessageBox.Show(211, "Chưa vào ngày c.từ (ghi tăng)!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_mua.Focus();
                return false;
            }

            if (txtngay_kh0.Value == null || txtngay_kh0.Value == DBNull.Value || !txtngay_kh0.IsValueValid)
            {
                ExMessageBox.Show(1215, "Chưa vào ngày tính khấu hao!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_kh0.Focus();
                return false;
            }

            // Month + Year * 13 gives a key that sorts by year, then by month. Dec 2023 is 26311
            // and Jan 2024 is 26313, so a start month before the purchase month is rejected, while
            // the same month passes.
            if (txtngay_mua.dValue.Month + txtngay_mua.dValue.Year * 13 > txtngay_kh0.dValue.Month + txtngay_kh0.dValue.Year * 13)
            {
                ExMessageBox.Show(1220, "Tháng tính khấu hao không được nhỏ hơn tháng tăng tài sản!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_kh0.Focus();
                return false;
            }

            if (txtma_bpts.Text.Trim() == "")
            {
                ExMessageBox.Show(1225, "Chưa vào bộ phận sử dụng tài sản!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_bpts.SetFocus();
                return false;
            }

            if (txttk_kh.Text.Trim() == "")
            {
                ExMessageBox.Show(1235, "Chưa vào tài khoản khấu hao!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txttk_kh.SetFocus();
                return false;
            }

            if (txttk_cp.Text.Trim() == "")
            {
                ExMessageBox.Show(1240, "Chưa vào tài khoản chi phí!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txttk_cp.SetFocus();
                return false;
            }

            // Limits the budget-code lookup to the current job code, with quotes doubled inside
            // the literal, before checking it the way a focus loss would.
            txtma_td4.FilterAdd = string.Format("ma_vv = '{0}'", txtma_vv.Text.Trim().Replace("'", "''"));
            if (!txtma_td4.CheckLostFocus())
            {
                ExMessageBox.Show(1245, "Mã dự toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_td4.SetFocus();
                return false;
            }

            // Format 6 số
            txtSo_ct_mua.Text = FATSCD.Func.PadLeftSo_ct(txtSo_ct_mua.Text);

            return true;
        }
        #endregion

        #region Link ds_ct_ht

        /// <summary>
        /// Only works when drill-down type is "1". The clicked link's text, without its trailing
        /// comma, is matched against so_ct in the selection, which may trigger a database load, and
        /// the matching voucher is opened by ma_ct and stt_rec.
        /// </summary>
        private void pnlct_ht_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            if (BrowseHelper.DrillDownType != "1") return;
            var lnk = e.Source as TextBlock;
            if (lnk == null) return;
            string text = lnk.Text.Trim().Trim(',');
            DataRow row = DataChon.Rows.Cast<DataRow>().FirstOrDefault(x => text == x["so_ct"].ToString().Trim());
            if (row == null) return;
            string stt_rec = row["stt_rec"].ToString();
            string ma_ct = row["ma_ct"].ToString();
            SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);
        }

        /// <summary>
        /// Rebuilds the link panel from the comma list: one TextBlock per non-empty number, styled
        /// as a link when drill-down is on. The last block loses its trailing ", ". The panel can
        /// still be null while the XAML is loading, which is why the null check comes first.
        /// </summary>
        private void lblct_ht_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (pnlct_ht == null) return;
            pnlct_ht.Children.Clear();
            TextBox txt = sender as TextBox;
            if (txt.Text.Trim() == "") return;
            string[] sl = txt.Text.Trim().Split(',');
            for (int i = 0; i < sl.Length; i++)
            {
                string s = sl[i].Trim();
                if (s == "" || s == ",") continue;
                TextBlock tblk = new TextBlock();
                tblk.Text = s + ", ";
                if (BrowseHelper.DrillDownType == "1")
                {
                    tblk.Foreground = Brushes.Blue;
                    tblk.Margin = new Thickness(0, 0, 5, 0);
                    tblk.Cursor = Cursors.Hand;
                    tblk.TextDecorations = TextDecorations.Underline;
                }
                pnlct_ht.Children.Add(tblk);
            }
            if (pnlct_ht.Children.Count > 0)
            {
                TextBlock tblk = pnlct_ht.Children[pnlct_ht.Children.Count - 1] as TextBlock;
                tblk.Text = tblk.Text.Trim().Trim(',');
            }
        }
        #endregion

        /// <summary>
        /// Recomputes only when the entered amount differs from the previous value.
        /// </summary>
        private void txtgtts_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as NumericTextBox).OldValue == (sender as NumericTextBox).nValue) return;
            Tinh_gt_kh_ky();
        }

        /// <summary>
        /// Remaining value = cost minus depreciation taken, always recomputed. When per-period
        /// editing is unchecked and periods are non-zero, M_PP_KH "2" divides the remaining value
        /// by the periods, and other options divide the cost. Example: 120,000,000 cost, 20,000,000
        /// taken and 10 periods give 10,000,000 or 12,000,000, rounded to M_ROUND.
        /// </summary>
        private void Tinh_gt_kh_ky()
        {
            decimal nguyen_gia = txtnguyen_gia.nValue;
            decimal gt_da_kh = txtgt_da_kh.nValue;
            decimal gt_cl = txtgt_cl.nValue;
            decimal gt_kh_ky = txtgt_kh_ky.nValue;
            decimal so_ky_kh = txtso_ky_kh.nValue;
            // Tính lại gt_cl, gt_kh_ky
            txtgt_cl.Value = gt_cl = nguyen_gia - gt_da_kh;
            if (chkSua_kh_ky.IsChecked == true) return;
            if (so_ky_kh != 0)
            {
                if (StartupBase.SysObj.Option["M_PP_KH"].Str == "2") txtgt_kh_ky.Value = LorlaNor.SysFunc.Round(gt_cl / so_ky_kh, StartUpTrans.M_ROUND);
                else txtgt_kh_ky.Value = LorlaNor.SysFunc.Round(nguyen_gia / so_ky_kh, StartUpTrans.M_ROUND);
            }
        }

        private void MainInfo_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            // In edit mode the depreciation type becomes editable only when CheckKHTS returns 0
            // for the previous code.
            if (Owner.Mode == ActionTask.Edit)
            {
                if (FATSCD.Func.CheckKHTS(ma_ts_old) == 0)
                    txtkieu_kh.IsReadOnly = false;
            }
        }

        private void txtngay_mua_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty depreciation start date takes a valid purchase date, and the start-date
            // handler is then run to fill the usage date and end date.
            if (txtngay_mua.Value == null || txtngay_mua.Value == DBNull.Value) return;
            if (!txtngay_mua.IsValueValid) return;
            if (txtngay_kh0.Value == null || txtngay_kh0.Value == DBNull.Value)
            {
                txtngay_kh0.Value = txtngay_mua.dValue;
                // Tự động tính tiếp!
                txtngay_kh0_LostFocus(null, null);
            }
        }

        /// <summary>
        /// Implements IComAction; it does nothing for any action string.
        /// </summary>
        public void DoAction(string action)
        {
        }

        private void txtSo_ct_mua_LostFocus(object sender, RoutedEventArgs e)
        {
            // Pads the purchase voucher number when the box loses focus, in the same way
            // CheckValid does.
            txtSo_ct_mua.Text = FATSCD.Func.PadLeftSo_ct(txtSo_ct_mua.Text);
        }

        private void chkSua_kh_ky_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking manual per-period editing restores the computed per-period value.
            Tinh_gt_kh_ky();
        }

        private void txtma_td4_GotFocus(object sender, RoutedEventArgs e)
        {
            // Sets the job-code filter when the box gains focus, so the lookup list shows only
            // budget codes for the current job.
            txtma_td4.FilterAdd = string.Format("ma_vv = '{0}'", txtma_vv.Text.Trim().Replace("'", "''"));
        }
    }
}
