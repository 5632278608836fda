/*
 * Dialog that edits one row of a report template bound through a DataRowView placed in DataContext
 * by Gltctm4's F2, F3 and F4 before it is shown. On load it trims the code and enables fields
 * according to the kind value. Changing the kind resets the cboDstk value and re-runs the same
 * enable rules. In edit mode, OK rejects duplicate codes using Gltctm4.IsExitsma_so and, for kind
 * "1", requires at least one account before setting the result flag and closing. ShowDialog
 * returns that flag so the caller knows whether to write the row back; in read-only mode OK skips
 * validation and just returns true.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using JalroTra;
using SysLib;
using System.Windows.Controls.Primitives;
using Gltctm99.Models;
using SmDefine;
using LorlaNor;
using System.Data.SqlClient;
using Microsoft.Win32;

namespace Gltctm99.Dialogs
{
    /// <summary>
    /// Interaction logic for FrmGltctm4.xaml
    /// </summary>
    public partial class FrmGltctm4 : Form
    {
        /// <summary>
        /// Set only by the OK handler, so closing the window any other way makes ShowDialog return
        /// false.
        /// </summary>
        private bool bResult = false;
        internal delegate bool ValidateCode(string ma_so);
        internal ValidateCode CodeIsExisted;

        public FrmGltctm4()
        {
            InitializeComponent();
        }
        private ActionTask cu;
        public ActionTask Mode
        {
            get => cu;
            set => cu = value;
        }
        private DataTable cv;
        public DataTable ReportDataTemplate
        {
            get => cv;
            set => cv = value;
        }

        #region Event handlers

        private void FrmGltctm4_Loaded(object sender, RoutedEventArgs e)
        {
            // Requires DataContext to be a DataRowView before the window loads; the Gltctm4 F
            // methods bind a one-row copy of the edited row.
            var v = DataContext as DataRowView;
            // Writes the trimmed code back into the row so the text box shows it without padding,
            // the same trimmed form the duplicate check compares.
            v["ma_so"] = v["ma_so"].ToString().Trim();
            Refresh();

            txtMa_so.Focus();
            // The account-list picker is available only when editing.
            btndstk.IsEnabled = !IsReadOnly;

            if (IsReadOnly)
            {
                // Read-only mode shows only an Ok button; focusing it at Background priority lets
                // it run after layout and overrides the earlier focus on txtMa_so.
                grdMain.ButtonType = JalroTra.ConfirmButtonType.Ok;
                Dispatcher.BeginInvoke(new Action(() => { grdMain.pnlButton.btnOk.Focus(); })
                    , System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Read-only mode skips validation and the formula reset, so OK simply closes with a
            // true result.
            if (!IsReadOnly)
            {
                // True when another row in the shared source view already uses this trimmed code:
                // any match counts for Add and Copy, but in Edit a match on the row being edited
                // is ignored.
                if (Models.Gltctm4.IsExitsma_so(txtMa_so.Text.Trim()))
                {
                    ExMessageBox.Show(15002, "Mã số trống hoặc bị trùng, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                
                // Kind "1" rows need at least one of accounts 01, 02, 03, 04 or 06; account 05 is
                // not part of this check.
                if (((ValueEditor)txtKind).Text.Trim() == "1" && txtTk_01.Text.Trim()=="" && txtTk_02.Text.Trim()==""
                    && txtTk_03.Text.Trim() == "" && txtTk_04.Text.Trim() == "" && txtTk_06.Text.Trim() == "")
                {
                    ExMessageBox.Show(1231, "Vào các tài khoản!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    return;
                }
                // Only kind "2" keeps the formula text; any other kind clears it so no hidden
                // formula is saved.
                txtCach_tinh.Text = (((ValueEditor)txtKind).Text.Equals("2")) ? txtCach_tinh.Text : "";
            }
            bResult = true;
            Close();
        }
        public bool ShowDialog()
        {
            // The base result is ignored, and bResult reports whether OK completed.
            base.ShowDialog();
            return bResult;
        }

        /// <summary>
        /// Enables fields by kind: kind "1" enables all account and tk_du fields, kind "2" enables
        /// only the formula, and kind "3" also disables cboDstk. For example, kind "2" leaves
        /// cboDstk and txtCach_tinh enabled and every account field disabled.
        /// </summary>
        private void Refresh()
        {
            cboDstk.IsEnabled = ((ValueEditor)txtKind).Text != "3";
            txtTk_01.IsEnabled = ((ValueEditor)txtKind).Text == "1";
            txtTk_02.IsEnabled = ((ValueEditor)txtKind).Text == "1";
            txtTk_03.IsEnabled = ((ValueEditor)txtKind).Text == "1";
            txtTk_04.IsEnabled = ((ValueEditor)txtKind).Text == "1";
            txtTk_05.IsEnabled = ((ValueEditor)txtKind).Text == "1";
            txtTk_06.IsEnabled = ((ValueEditor)txtKind).Text == "1";

            txtTk_du_01.IsEnabled = ((ValueEditor)txtKind).Text == "1";
            txtTk_du_02.IsEnabled = ((ValueEditor)txtKind).Text == "1";
            txtTk_du_03.IsEnabled = ((ValueEditor)txtKind).Text == "1";
            txtTk_du_04.IsEnabled = ((ValueEditor)txtKind).Text == "1";
            txtTk_du_05.IsEnabled = ((ValueEditor)txtKind).Text == "1";
            txtTk_du_06.IsEnabled = ((ValueEditor)txtKind).Text == "1";

            txtCach_tinh.IsEnabled = ((ValueEditor)txtKind).Text == "2";
        }

        private void btndstk_Click(object sender, RoutedEventArgs e)
        {
            // The picker opens with the current comma-free text as given; whatever strAccounts
            // holds after it closes is written back unconditionally.
            var v = new TT133gltctmTSCDTTT.DsTk();
            v.strAccounts = txtTk_giam_tru.Text.Trim();
            v.ShowDialog();
            txtTk_giam_tru.Text = v.strAccounts;
        }

        private void txtKind_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // An empty kind is treated as "1" so the switch and Refresh always see a value.
            if (string.IsNullOrEmpty(((ValueEditor)txtKind).Text)) ((ValueEditor)txtKind).Text = "1";
            switch (((ValueEditor)txtKind).Text)
            {
                case "1":
                    // Kind "1" gets "PSNO" only when cboDstk is empty, keeping any existing
                    // choice; every other kind clears it.
                    if (((ValueEditor)cboDstk).Value == null ||((ValueEditor)cboDstk).Value.ToString() == "") ((ValueEditor)cboDstk).Value = "PSNO";
                    break;
                default:
                    ((ValueEditor)cboDstk).Value = "";
                    break;
            }

            Refresh();
        }

        #endregion

    }

}
