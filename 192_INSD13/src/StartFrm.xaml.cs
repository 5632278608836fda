/*
 * Dialog that collects a warehouse code, an item code, a year and, when two units are enabled, a
 * unit, then runs the INSD13 stored procedure with them. Lookups on the code boxes fill name
 * labels, and the item lookup rebuilds the unit list. The dialog reads the static option and date
 * that StartUp sets before it is shown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using JalroTra;
using Infragistics.Windows.Editors;
using LorlaNor;
using static JalroTra.StartupBase;

namespace INSD13
{
    public partial class StartFrm : Form
    {
        /// <summary>
        /// Backing table for the unit combo; it gets its single "dvt" column in Form_Loaded, which
        /// must run before UpdateDvt adds rows.
        /// </summary>
        DataTable tblDvt = new DataTable();
        public StartFrm()
        {
            InitializeComponent();
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            BindingSysObj = JalroTra.StartupBase.SysObj;

            txtMaKho.IsFocus = true;
            txtNam.Value = DateTime.Now.Year;
            tblDvt.Columns.Add("dvt", typeof(string));
            cboDvt.ItemsSource = tblDvt.DefaultView;
        }
        /// <summary>
        /// Rebuilds the unit choices from the selected item row: always the primary unit, plus
        /// "dvt_hai" when M_2DVT_CK is "1" and that field is non-empty. For example, dvt "kg" with
        /// an empty dvt_hai leaves one row, so the combo is cleared and made read-only.
        /// </summary>
        private void UpdateDvt()
        {
            if (txtMaVT.RowResult == null) return;

            tblDvt.Rows.Clear();
            tblDvt.Rows.Add(txtMaVT.RowResult["dvt"].ToString());
            if (StartUp.M_2DVT_CK == "1")
            {
                string dvt_hai = txtMaVT.RowResult["dvt_hai"].ToString();
                if (dvt_hai != "")
                {
                    tblDvt.Rows.Add(dvt_hai);
                    cboDvt.SelectedIndex = 0;
                    cboDvt.IsReadOnly = false;
                    cboDvt.IsTabStop = true;
                }
            }
            tblDvt.AcceptChanges();
            // Fewer than two units means there is nothing to choose, so the combo is locked and
            // skipped by Tab.
            if (StartUp.M_2DVT_CK != "1" || tblDvt.Rows.Count < 2)
            {
                cboDvt.Value = "";
                cboDvt.IsReadOnly = true;
                cboDvt.IsTabStop = false;
            }
        }
        /// <summary>
        /// Shows the selected warehouse name, using "ten_kho" when M_LAN is "V" and "ten_kho2"
        /// otherwise; with no match the label is cleared.
        /// </summary>
        private void txtTaiKhoan_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKho.RowResult != null)
                lbTenKho.Text = M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            else
                lbTenKho.Text = "";
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // If focus is still in an autocomplete box, its parent control must accept the typed
            // value first; otherwise the dialog stays open and nothing runs.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete txtTmp = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (txtTmp.ParentControl != null)
                {
                    if (!txtTmp.ParentControl.CheckLostFocus())
                    {
                        return;
                    }
                }
            }
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "exec INSD13 @MaKho ,@MaVt ,@Nam, @Dvt";
            // An empty warehouse code is sent as "%" in place of a code.
            if (!String.IsNullOrEmpty(txtMaKho.Text))
                cmd.Parameters.Add("@MaKho", SqlDbType.Char).Value = txtMaKho.Text;
            else
                cmd.Parameters.Add("@MaKho", SqlDbType.Char).Value = ("%");
            // A non-empty item code gets "%" appended, so "VT1" is sent as "VT1%".
            if (!String.IsNullOrEmpty(txtMaVT.Text))
                cmd.Parameters.Add("@MaVt", SqlDbType.Char).Value = txtMaVT.Text + ('%');
            else
                cmd.Parameters.Add("@MaVt", SqlDbType.Char).Value = "%";
            // The year is required: when it is blank, focus moves to it and the procedure is not
            // run.
            if (!String.IsNullOrEmpty(txtNam.Text))
                cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = txtNam.Value;
            else
            {
                txtNam.Focus();
                return;
            }
            // The unit is sent only when two units are enabled; otherwise an empty string is
            // passed.
            if (StartUp.M_2DVT_CK == "1")
                cmd.Parameters.Add("@Dvt", SqlDbType.NVarChar).Value = cboDvt.DisplayText.Trim();
            else cmd.Parameters.Add("@Dvt", SqlDbType.NVarChar).Value = "";
            int result = BindingSysObj.ExcuteNonQuery(cmd);
            // The dialog is hidden, not closed, before the completion message is shown.
            Hide();
            ExMessageBox.Show(1840, JalroTra.StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key.Equals(Key.Escape))
            {
                // Escape appends a filter on date0 after ngayKy1 and on nam equal to its year to
                // the shared preFilter before closing.
                StartUp.preFilter += " AND date0 > '" + StartUp.ngayKy1.ToShortDateString() + "' and nam =" + StartUp.ngayKy1.Year;
                Close();
            }
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            // Closing the form ends the application unless it runs inside ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) App.Current.Shutdown();
        }

        /// <summary>
        /// Fills the item name by language and, only when an item is matched, rebuilds the unit
        /// list.
        /// </summary>
        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaVT.RowResult != null)
            {
                lbTenVT.Text = M_LAN.Equals("V") ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();
                UpdateDvt();
            }
            else
                lbTenVT.Text = "";
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }
    }
}
