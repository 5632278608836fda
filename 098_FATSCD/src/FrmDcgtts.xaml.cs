/*
 * A dialog that edits one adjustment of the asset identified by MainWin.So_the_ts. LoadDk calls
 * FATSCD_Getgtts to fill the "_dk" boxes with the values before the adjustment, fills any adjusted
 * box still at zero with those values, and shows adjusted minus before in the "_cl" boxes. The
 * lost-focus handlers keep gt_cl, gt_kh_ky and the differences in step as the user types. The OK
 * handler checks the code and both dates against the row from FATSCD_GetLastgtts before it sets
 * DialogResult. MainWin must be assigned and DataContext must be a DataView before the form loads,
 * because both queries read them.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;

namespace FATSCD
{
    /// <summary>
    /// Interaction logic for FrmDcgtts.xaml
    /// </summary>
    public partial class FrmDcgtts : Form
    {
        #region public & internal variables

        /// <summary>
        /// Static, so every open instance shares it; Form_Loaded sets it from the resource and
        /// copies in Sys.Option.M_IP_TIEN.
        /// </summary>
        public static CodeValueBindingObject M_IP_TIEN;
        public LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse = null;
        /// <summary>
        /// Resource object whose IsEditMode is set in Form_Loaded, true in every mode except View.
        /// </summary>
        EditModeBindingObject FormInEditMode;

        #endregion

        #region Constructor & Destructor

        private FrmMain _owner = null;

        public FrmDcgtts()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
        }

        /// <summary>
        /// In View mode the form closes with DialogResult false and no checks. Otherwise the checks
        /// run in order, and the first that fails shows its message, moves focus and leaves the
        /// form open; only when all pass is DialogResult set to true.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (Mode == SmDefine.ActionTask.View)
            {
                IsCancel = false;
                DialogResult = false;
            }
            else
            {
                // Runs SearchInit when no lookup row is resolved yet, so the code can be checked.
                if (txtma_tg_ts.RowResult == null) txtma_tg_ts.SearchInit() ;
                if (txtma_tg_ts.Text.Trim() == "" || !txtma_tg_ts.CheckLostFocus())
                {
                    ExMessageBox.Show(122, "Chưa vào mã tăng giảm!", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtma_tg_ts.SetFocus();
                }
                else if (!txtma_tg_ts.CheckLostFocus())
                {
                    ExMessageBox.Show(123, "Mã tăng giảm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtma_tg_ts.SetFocus();
                }
                else if (txtngay_ct.Value == null || txtngay_ct.Value == DBNull.Value || !txtngay_ct.IsValueValid)
                {
                    ExMessageBox.Show(210, "Ngày c.từ (điều chỉnh)", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtngay_ct.Focus();
                }
                else
                {
                    object ngay_kh = txtngay_kh.Value;
                    if (ngay_kh == null || ngay_kh == DBNull.Value || !txtngay_kh.IsValueValid)
                    {
                        ExMessageBox.Show(1215, "Chưa vào ngày tính khấu hao!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtngay_kh.Focus();
                    }
                    else
                    {
                        // Queries the database each time OK reaches this point; a null row leaves
                        // both dates DBNull, and the next check then rejects them.
                        DataRow dr = CheckNgaykh(txtngay_kh.dValue);
                        object ngay_tg = DBNull.Value;
                        object ngay_khDC = DBNull.Value;
                        if (dr != null)
                        {
                            ngay_tg = dr["ngay_tg"]; ngay_khDC = dr["ngay_kh"];
                        }
                        // The ngay_tg of the returned row must exist and fall strictly before
                        // ngay_ct; if the two are the same day, the check fails.
                        if (ngay_tg == DBNull.Value || (DateTime)ngay_tg >= txtngay_ct.dValue)
                        {
                            ExMessageBox.Show(71, "Ngày c.từ (điều chỉnh) không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtngay_ct.Focus();
                        }
                        else if (ngay_khDC == DBNull.Value || (DateTime)ngay_khDC > (DateTime)ngay_kh)
                        {
                            ExMessageBox.Show(41221, "Kiểm tra lại ngày bắt đầu tính  khấu hao!", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtngay_kh.Focus();
                        }
                        else
                        {
                            // so_ct is padded only on a successful close, after all checks pass.
                            txtso_ct.Text = Func.PadLeftSo_ct(txtso_ct.Text);
                            IsCancel = false;
                            DialogResult = true;
                        }
                    }
                }
            }
        }

        #endregion

        #region Properties
        public SmDefine.ActionTask Mode { get; set; }
        public string Tang_giam { get; set; }
        #endregion

        #region Event handling

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LoadDk();
            M_IP_TIEN = (CodeValueBindingObject)FindResource("M_IP_TIEN");
            M_IP_TIEN.Text = JalroTra.Sys.Option.M_IP_TIEN;

            // In edit modes IsCancel stays true until the OK handler passes its checks and clears
            // it.
            IsCancel = (Mode != SmDefine.ActionTask.View);

            FormInEditMode.IsEditMode = (Mode != SmDefine.ActionTask.View);

            // set focus
            Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new Action(() =>
                {
                    // Queued at Background priority so it runs after the pending load work.
                    // txtma_tg_ts.SetFocus runs in every mode, even after the OK button gets focus
                    // in View mode.
                    txtso_ct.Text = txtso_ct.Text.Trim();
                    if (Mode == SmDefine.ActionTask.View)
                    {
                        grdOk.ButtonType = 0; // enumButtonType.OK
                        grdOk.pnlButton.btnOk.Focus();
                    }
                    txtma_tg_ts.SetFocus();

                }));
        }
        #endregion
        /// <summary>
        /// LoadDk and CheckNgaykh read MainWin.So_the_ts, so this must be set before the form loads
        /// or the date changes.
        /// </summary>
        internal FrmMain MainWin
        {
            get { return _owner; }
            set { _owner = value; }
        }

        #region Method
        //Load GTCL, GTÐK cua DC  GT, so ky
        private void LoadDk()
        {
            // Needs DataContext to be a DataView; an empty view sends id -1 to the procedure.
            DataView dv = DataContext as DataView;
            int id = -1;
            if (dv.Count > 0)
                id = JalroTra.Sys.Data.ToInt(dv[0]["id"]);
            object ngay_ct = DBNull.Value;
            // Only the date part is sent; an empty box sends DBNull.
            if (txtngay_ct.Value != null)
                ngay_ct = txtngay_ct.dValue.Date;
            SqlCommand cmd = new SqlCommand("exec [FATSCD_Getgtts] @so_the_ts, @Id, @Ngay_tg");
            cmd.Parameters.Add("@so_the_ts", SqlDbType.Char).Value = MainWin.So_the_ts;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = id;
            cmd.Parameters.Add("@Ngay_tg", SqlDbType.SmallDateTime).Value = ngay_ct;

            // Only the first row of the first table is used; with no rows, every box keeps its
            // current value.
            DataSet ds = JalroTra.Sql.ExcuteReader(cmd);

            DataTable dtB1 = ds.Tables[0];
            if (dtB1.Rows.Count == 0) return;
            DataRow row = dtB1.Rows[0];
            decimal nguyen_gia; txtnguyen_gia_dk.Value = nguyen_gia = JalroTra.Sys.Data.ToDec(row["nguyen_gia"]);
            decimal gt_da_kh; txtgt_da_kh_dk.Value = gt_da_kh = JalroTra.Sys.Data.ToDec(row["gt_da_kh"]);
            decimal gt_cl; txtgt_cl_dk.Value = gt_cl = JalroTra.Sys.Data.ToDec(row["gt_cl"]); //trước diều chỉnh
            decimal gt_kh_ky; txtgt_kh_ky_dk.Value = gt_kh_ky = JalroTra.Sys.Data.ToDec(row["gt_kh_ky"]); //trước diều chỉnh
            decimal so_ky; txtso_ky_dk.Value = so_ky = JalroTra.Sys.Data.ToDec(row["so_ky"]);//trước diều chỉnh

            decimal nguyen_giaCL = txtnguyen_gia.nValue;
            decimal gt_da_khCL = txtgt_da_kh.nValue;
            decimal gt_clCL = txtgt_cl.nValue;
            decimal gt_kh_kyCL = txtgt_kh_ky.nValue;
            decimal so_kyCL = txtso_ky.nValue;

            // Zero counts as empty. Example: nguyen_gia is 100 and the adjusted box is 0, so the
            // box becomes 100 and the difference is 0; if the box already holds 120, it is kept
            // and the difference is 20.
            if (nguyen_giaCL == 0) txtnguyen_gia.Value = nguyen_giaCL = nguyen_gia;
            if (gt_da_khCL == 0) txtgt_da_kh.Value = gt_da_khCL = gt_da_kh;
            if (gt_clCL == 0) txtgt_cl.Value = gt_clCL = gt_cl;
            if (gt_kh_kyCL == 0) txtgt_kh_ky.Value = gt_kh_kyCL = gt_kh_ky;
            if (so_kyCL == 0) txtso_ky.Value = so_kyCL = so_ky;

            // Each "_cl" box holds adjusted minus before.
            txtnguyen_gia_cl.Value = nguyen_giaCL - nguyen_gia;
            txtgt_da_kh_cl.Value = gt_da_khCL - gt_da_kh;
            txtgt_cl_cl.Value = gt_clCL - gt_cl;
            txtgt_kh_ky_cl.Value = gt_kh_kyCL - gt_kh_ky;
            txtso_ky_cl.Value = so_kyCL - so_ky;


        }
        ////check ngay_kh  DC
        private DataRow CheckNgaykh(DateTime ngay_kh)
        {
            // Same parameters as LoadDk, sent to FATSCD_GetLastgtts; the first row is returned or
            // null, and the caller reads its ngay_tg and ngay_kh.
            DataView dv = DataContext as DataView;
            int id = -1;
            if (dv.Count > 0)
                id = JalroTra.Sys.Data.ToInt(dv[0]["id"]);
            object ngay_ct = DBNull.Value;
            if (txtngay_ct.Value != null)
                ngay_ct = txtngay_ct.dValue.Date;
            SqlCommand cmd = new SqlCommand("exec [FATSCD_GetLastgtts] @so_the_ts, @Id, @Ngay_tg");
            cmd.Parameters.Add("@so_the_ts", SqlDbType.Char).Value = MainWin.So_the_ts;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = id;
            cmd.Parameters.Add("@Ngay_tg", SqlDbType.SmallDateTime).Value = ngay_ct;

            DataSet ds = JalroTra.Sql.ExcuteReader(cmd);

            DataTable dtB1 = ds.Tables[0];
            if (dtB1.Rows.Count == 0) return null;
            DataRow row = dtB1.Rows[0];
            return row; //  return tung  DC
        }
        private void txtma_tg_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows ten_tg_ts or ten_tg_ts2 depending on StartupBase.IsVie, and is blank when no
            // row is resolved.
            tblten_tg_ts.Text = txtma_tg_ts.RowResult == null ? "" : StartupBase.IsVie ? txtma_tg_ts.RowResult["ten_tg_ts"].ToString() : txtma_tg_ts.RowResult["ten_tg_ts2"].ToString();
        }

        /// <summary>
        /// Shared focus handler that selects the whole number so typing replaces it.
        /// </summary>
        private void txtnum_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();

        }

        private void txtgt_da_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            // Does nothing when the value equals OldValue, so leaving without an edit does not
            // recompute.
            if ((sender as NumericTextBox).OldValue == (sender as NumericTextBox).nValue)
                return;
            decimal nguyen_gia = txtnguyen_gia.nValue;
            decimal gt_da_kh = txtgt_da_kh.nValue;
            decimal gt_cl = txtgt_cl.nValue;
            decimal nguyen_giaDK = txtnguyen_gia_dk.nValue;
            decimal gt_da_khDK = txtgt_da_kh_dk.nValue;
            decimal gt_clDK = txtgt_cl_dk.nValue;

            // gt_cl is recomputed only when nguyen_gia is nonzero: 1000 and 300 give 700. With
            // nguyen_gia 0 the current gt_cl box value is kept.
            if (nguyen_gia != 0) gt_cl = nguyen_gia - gt_da_kh;
            txtgt_cl.Value = gt_cl;
            txtnguyen_gia_cl.Value = nguyen_gia - nguyen_giaDK;
            txtgt_da_kh_cl.Value = gt_da_kh - gt_da_khDK;
            txtgt_cl_cl.Value = gt_cl - gt_clDK;

            // The new gt_cl changes the per-period value, so it is derived again.
            Tinh_gt_kh_ky();
        }

        private void txtso_ky_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as NumericTextBox).OldValue == (sender as NumericTextBox).nValue)
                return;

            // The difference is updated first, then the per-period value is recomputed from the
            // new so_ky.
            txtso_ky_cl.Value = txtso_ky.nValue - txtso_ky_dk.nValue;
            Tinh_gt_kh_ky();
        }

        private void txtgt_kh_ky_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as NumericTextBox).OldValue == (sender as NumericTextBox).nValue)
                return;
            // A hand-typed gt_kh_ky updates only its difference and is kept until gt_da_kh or
            // so_ky change again.
            txtgt_kh_ky_cl.Value = txtgt_kh_ky.nValue - txtgt_kh_ky_dk.nValue;
        }
        /// <summary>
        /// Sets gt_kh_ky to gt_cl divided by so_ky, rounded by SysFunc.Round: 700 over 7 periods
        /// gives 100. When so_ky is 0 the current box value is kept. The difference is taken
        /// against txtgt_kh_ky_dk.
        /// </summary>
        private void Tinh_gt_kh_ky()
        {
            decimal nguyen_giaCL = txtnguyen_gia.nValue;
            decimal gt_clCL = txtgt_cl.nValue;
            decimal so_kyCL = txtso_ky.nValue;
            decimal gt_kh_kyCL = txtgt_kh_ky.nValue;
            decimal gt_kh_ky = txtgt_kh_ky_dk.nValue;

            if (so_kyCL != 0)
            {
                gt_kh_kyCL = gt_clCL / so_kyCL;
                gt_kh_kyCL = LorlaNor.SysFunc.Round(gt_kh_kyCL);
            }

            txtgt_kh_ky.Value = gt_kh_kyCL;
            txtgt_kh_ky_cl.Value = gt_kh_kyCL - gt_kh_ky;
        }

        private void txtso_ct_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// An empty or invalid date does nothing. A blank ngay_kh is filled with ngay_ct. LoadDk
        /// then reloads the before values for the new date, replaces only adjusted boxes that are
        /// zero, and recomputes every difference.
        /// </summary>
        private void txtngay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtngay_ct.Value == null || txtngay_ct.Value == DBNull.Value) return;
            if (!txtngay_ct.IsValueValid) return;
            if (txtngay_kh.Value == null || txtngay_kh.Value == DBNull.Value) txtngay_kh.Value = txtngay_ct.dValue;
            LoadDk();
        }
        #endregion
    }
}
