/*
 * Two filter dialogs that gather options and close with DialogResult true only after their checks
 * pass. The options come either through the txtMst_ncc, date and txtSo_ct fields (Filter_Type 2)
 * or through picked XML files (any other type). Each constructor reads shared state
 * (Hddv.Loc.Filter_Type, Imex.Ma_ct, system options). It hides rows that do not apply by setting
 * their grid row height to zero and making the window 25 shorter per row. FrmTCTLoc2 also has a
 * group code whose value locks or frees the tax-merge field. Picked files reach callers through
 * Filenames, which also fills the text box that the OK check reads.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using DalnoLio;

namespace SeldaVia
{
    /// <summary>
    ///     Interaction logic for FrmTCTLoc2.xaml
    /// </summary>
    public partial class FrmTCTLoc2 : Form
    {
        #region Contructor

        /// <summary>
        /// Document types listed here, matched against Imex.Ma_ct, get txtGop_ht preset to "2" in
        /// the constructor.
        /// </summary>
        private static readonly string[] Ma_cts_gop2 = "BN1;PC1;PN2".Split(';');
        /// <summary>
        /// Group codes that take txtGop_thue out of the tab order; these match the "1" and "3"
        /// cases in txtMa_ms_PreviewLostFocus.
        /// </summary>
        private readonly string[] ArrCannotGop = "1;3".Split(';');  

        /// <summary>
        /// Null until files are picked; callers read it through Filenames, which never returns
        /// null.
        /// </summary>
        private string[] _filenames = null;

        public FrmTCTLoc2()
        {
            InitializeComponent();
            if (Ma_cts_gop2.Any(x => x.Equals(Imex.Ma_ct)))
                txtGop_ht.Text = "2";


            txtMa_ms.Text = Setting.M_MA_MS;

            // Rows are hidden, not only disabled: the row height goes to 0 and the window loses
            // 25. With this option off, a PKT type and Filter_Type 2, the window ends up 25+25+25
            // = 75 shorter.
            if (DalnoLio.Sys.Option["M_HDDV_GOP_VAT"].ToString().Trim() != "1")
            {
                txtGop_thue.IsEnabled = false;
                int iRow = Grid.GetRow(txtGop_thue);
                Grid grid = txtGop_thue.Parent as Grid;
                grid.RowDefinitions[iRow].Height = new GridLength(0);
                this.Height -= 25;
            }

            // Exactly one of txtGop_ht and txtGop_tt_thue stays visible, chosen by whether the
            // current type is in Imex.Ma_cts_PKT.
            if (Imex.Ma_cts_PKT.Any(x => x.Equals(Imex.Ma_ct)))
            {
                txtGop_ht.IsEnabled = false;
                int iRow = Grid.GetRow(txtGop_ht);
                Grid grid = txtGop_ht.Parent as Grid;
                grid.RowDefinitions[iRow].Height = new GridLength(0);
                this.Height -= 25;
            }
            else
            {
                txtGop_tt_thue.IsEnabled = false; //disable 
                int iRow = Grid.GetRow(txtGop_tt_thue);
                Grid grid = txtGop_tt_thue.Parent as Grid;
                grid.RowDefinitions[iRow].Height = new GridLength(0);
                this.Height -= 25;
            }

            // Filter_Type 2 keeps the code, date and number rows and drops the file row. Any other
            // value does the opposite and removes three rows at once, hence the 75 below.
            if (Hddv.Loc.Filter_Type == 2)
            {
                btnFiles.IsEnabled = false;
                int iRow = Grid.GetRow(tblFiles);
                Grid grid = tblFiles.Parent as Grid;
                grid.RowDefinitions[iRow].Height = new GridLength(0);
                this.Height -= 25;
            }
            else
            {
                txtMst_ncc.IsEnabled = false;
                int iRow = Grid.GetRow(txtMst_ncc);
                // All three rows are looked up in the grid that holds tblFiles, so they must share
                // that parent.
                Grid grid = tblFiles.Parent as Grid;
                grid.RowDefinitions[iRow].Height = new GridLength(0);

                txtNgay_ct1.IsEnabled = false;
                txtNgay_ct2.IsEnabled = false;
                iRow = Grid.GetRow(txtNgay_ct1);
                grid = tblFiles.Parent as Grid;
                grid.RowDefinitions[iRow].Height = new GridLength(0);

                txtSo_ct.IsEnabled = false;
                iRow = Grid.GetRow(txtSo_ct);
                grid = tblFiles.Parent as Grid;
                grid.RowDefinitions[iRow].Height = new GridLength(0);

                this.Height -= 75;
            }
        }
        #endregion

        #region Form Events

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_ms.SearchInit();//search

            // The handler is called directly with nulls, since it reads neither argument. This
            // makes the name label and the txtGop_thue lock match the preloaded Setting.M_MA_MS
            // before the user touches the field.
            txtMa_ms_PreviewLostFocus(null, null);

            // Focus is queued at Background priority so it runs after loading and layout finish;
            // the target depends on which rows the constructor kept.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Hddv.Loc.Filter_Type == 2)
                    txtMst_ncc.Focus();
                else
                    txtGop_ht.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }


        private void txtMa_ms_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // With no matched row the label is cleared; otherwise IsVie picks the ten_mau or
            // ten_mau2 column.
            if (txtMa_ms.RowResult == null)
                tblTen_tc.Text = "";
            else
            {
                if (IsVie)
                    tblTen_tc.Text = txtMa_ms.RowResult["ten_mau"].ToString();
                else
                    tblTen_tc.Text = txtMa_ms.RowResult["ten_mau2"].ToString();
            }

            //Nhóm hóa đơn làm tròn đến 0
            switch (txtMa_ms.Text.Trim())
            {
                // Codes "1" and "3" force txtGop_thue to "0" and lock it. Any other code unlocks
                // it but keeps whatever value it already holds.
                case "1":
                case "3":
                    txtGop_thue.Text = "0";
                    txtGop_thue.IsReadOnly = true;
                    txtGop_thue.IsTabStop = false;
                    break;
                default:
                    txtGop_thue.IsReadOnly = false;
                    txtGop_thue.IsTabStop = true;
                    break;
            }

        }

        /// <summary>
        /// Checks run in a fixed order. The first failure shows its numbered message, focuses the
        /// field and returns with DialogResult unset; the dialog closes with true only when every
        /// check passes.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!txtNgay_ct1.IsValueValid)
            {
                Ult.Msg.Show(825, "Ngày bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct1.Focus();
                return;
            }

            if (!txtNgay_ct2.IsValueValid)
            {
                Ult.Msg.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct2.Focus();
                return;
            }

            // Equal dates pass; only a start date after the end date is rejected.
            if (txtNgay_ct1.dValue > txtNgay_ct2.dValue)
            {
                Ult.Msg.Show(835, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct2.Focus();
                txtNgay_ct2.SelectAll();
                return;
            }

            if (!txtMa_ms.CheckLostFocus())
            {
                Ult.Msg.Show(845, "Nhóm hđ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMa_ms.Focus();
                return;
            }


            if (txtGop_ht.Text.Trim() == "")
            {
                Ult.Msg.Show(9911, "Chưa chọn gộp dữ liệu hạch toán!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtGop_ht.Focus();
                return;
            }

            if (txtGop_thue.Text.Trim() == "")
            {
                Ult.Msg.Show(9912, "Chưa chọn gộp thuế vào tiền hàng!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtGop_thue.Focus();
                return;
            }


            // Only Filter_Type 1 requires files. The check reads txtFiles, which is filled through
            // Filenames.
            if (Hddv.Loc.Filter_Type == 1 && txtFiles.Text.Trim() == "")
            {
                Ult.Msg.Show(899, "Chưa chọn file XML!", MessageBoxButton.OK, MessageBoxImage.Information);
                btnFiles.Focus();
                return;
            }

            DialogResult = true;
        }

        private void txtMasked_LostFocus(object sender, RoutedEventArgs e)
        {
            // A masked box left empty gets the first comma-separated entry of its InputMask, so
            // mask "0,1" gives "0".
            var element = sender as MaskedTextBox;
            if (!element.Text.Trim().Equals(""))
                return;

            element.Text = element.InputMask.Trim().Split(',')[0];
        }


        private void txtMa_ms_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire while InitializeComponent is still building the form, before
            // txtGop_thue is connected.
            if (txtGop_thue == null)
                return;

            // The tab stop updates on every edit, while the value and read-only lock change only
            // when txtMa_ms loses focus.
            txtGop_thue.IsTabStop = !ArrCannotGop.Any(x => x == txtMa_ms.Text.Trim());
        }
        #endregion

        #region Object Methods

        /// <summary>
        /// The getter returns an empty array instead of null. The setter also rewrites txtFiles
        /// with bare file names joined by commas, so dir\x.xml and dir2\y.xml show as
        /// "x.xml,y.xml"; null or an empty array clears the box.
        /// </summary>
        internal string[] Filenames
        {
            get
            {
                return _filenames ?? new string[0];
            }
            set
            {
                _filenames = value;
                if (_filenames == null || _filenames.Length == 0)
                    txtFiles.Text = "";
                else
                    txtFiles.Text = string.Join(",", _filenames.Select(x => Path.GetFileName(x)));
            }
        }

        #endregion


        #region event
        private void btnFiles_Click(object sender, RoutedEventArgs e)
        {
            // Whatever Ult.GetFiles returns replaces the previous selection and refreshes
            // txtFiles.
            Filenames = Ult.GetFiles();

        }
        #endregion

    }


    /// <summary>
    ///     Interaction logic for FrmTCTLoc.xaml
    /// </summary>
    public partial class FrmTCTLoc : Form
    {
        #region Contructor
        /// <summary>
        /// Null until files are picked; callers read it through Filenames.
        /// </summary>
        private string[] _filenames = null;
        public FrmTCTLoc()
        {
            InitializeComponent();


            // Same row hiding as FrmTCTLoc2: Filter_Type 2 drops the file row, and any other value
            // drops the code, date and number rows for 75 in total.
            if (Hddv.Loc.Filter_Type == 2)
            {
                btnFiles.IsEnabled = false;
                int iRow = Grid.GetRow(tblFiles);
                Grid grid = tblFiles.Parent as Grid;
                grid.RowDefinitions[iRow].Height = new GridLength(0);
                this.Height -= 25;
            }
            else
            {
                txtMst_ncc.IsEnabled = false;
                int iRow = Grid.GetRow(txtMst_ncc);
                Grid grid = tblFiles.Parent as Grid;
                grid.RowDefinitions[iRow].Height = new GridLength(0);

                txtNgay_ct1.IsEnabled = false;
                txtNgay_ct2.IsEnabled = false;
                iRow = Grid.GetRow(txtNgay_ct1);
                grid = tblFiles.Parent as Grid;
                grid.RowDefinitions[iRow].Height = new GridLength(0);

                txtSo_ct.IsEnabled = false;
                iRow = Grid.GetRow(txtSo_ct);
                grid = tblFiles.Parent as Grid;
                grid.RowDefinitions[iRow].Height = new GridLength(0);

                this.Height -= 75;
            }

            // The txtGop_tt_thue row stays only for document types listed in
            // Imex.Ma_cts_Gop_TTThue.
            if (!Imex.Ma_cts_Gop_TTThue.Any(x => x.Equals(Imex.Ma_ct)))
            {
                txtGop_tt_thue.IsEnabled = false; //disable 
                int iRow = Grid.GetRow(txtGop_tt_thue);
                Grid grid = txtGop_tt_thue.Parent as Grid;
                grid.RowDefinitions[iRow].Height = new GridLength(0);
                this.Height -= 25;
            }
        }
        #endregion

        #region Form Events

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued at Background priority so focus lands after loading. When the code row is
            // hidden, the file button gets focus instead.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Hddv.Loc.Filter_Type == 2)
                    txtMst_ncc.Focus();
                else
                    btnFiles.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        /// <summary>
        /// Same ordered checks as FrmTCTLoc2, without the group code and merge fields.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!txtNgay_ct1.IsValueValid)
            {
                Ult.Msg.Show(825, "Ngày bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct1.Focus();
                return;
            }

            if (!txtNgay_ct2.IsValueValid)
            {
                Ult.Msg.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct2.Focus();
                return;
            }


            if (txtNgay_ct1.dValue > txtNgay_ct2.dValue)
            {
                Ult.Msg.Show(835, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct2.Focus();
                txtNgay_ct2.SelectAll();
                return;
            }

            if (Hddv.Loc.Filter_Type == 1 && txtFiles.Text.Trim() == "")
            {
                Ult.Msg.Show(899, "Chưa chọn file XML!", MessageBoxButton.OK, MessageBoxImage.Information);
                btnFiles.Focus();
                return;
            }

            DialogResult = true;
        }


        #endregion

        #region Object Methods

        internal string[] Filenames
        {
            get
            {
                return _filenames ?? new string[0];
            }
            set
            {
                _filenames = value;
                if (_filenames == null || _filenames.Length == 0)
                    txtFiles.Text = "";
                else
                    txtFiles.Text = string.Join(",", _filenames.Select(x => Path.GetFileName(x)));
            }
        }

        #endregion


        #region event
        private void btnFiles_Click(object sender, RoutedEventArgs e)
        {
            Filenames = Ult.GetFiles();

        }
        #endregion

        private void txtMasked_LostFocus(object sender, RoutedEventArgs e)
        {
            var element = sender as MaskedTextBox;
            if (!element.Text.Trim().Equals(""))
                return;

            // Unlike FrmTCTLoc2 this takes the second comma-separated InputMask entry, so mask
            // "0,1" gives "1".
            element.Text = element.InputMask.Trim().Split(',')[1];
        }
    }

}
