/*
 * Edit dialog for one report-line row, bound through DataContext to row 0 of a DataTable. On load
 * it fills defaults for Add, locks the fields for View, turns the signed dau value into the 1/2
 * ThuChi choice and applies the kind rules through txtKind_ValueChanged. On OK it runs the
 * caller's CodeIsExisted check, clears the fields the kind does not use, checks the order number
 * and formula, and writes dau and audit stamps back into the row. It then closes with bResult set,
 * and ShowDialog returns that flag to tell the caller whether the row was accepted.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using DalnoLio;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Action = SmDefine.ActionTask;
using static DalnoLio.StartupBase;
using SmReport4;

namespace GltcdT
{
    public partial class GltcdTF : FormFilter
    {
        /// <summary>
        /// Set by the constructor; in this class only the audit stamping in ConfirmGridView_OnOk
        /// reads it.
        /// </summary>
        private Action mode;
        /// <summary>
        /// Supplied by the caller; a true result means the code is taken, and OK then returns
        /// without closing.
        /// </summary>
        internal ValidateCode CodeIsExisted;
        bool bResult = false;
        internal delegate bool ValidateCode(string ma_so);
        /// <summary>
        /// Code captured at load, so that Edit rechecks uniqueness only when the user has changed
        /// the code.
        /// </summary>
        string OldCode = "";
        #region Constructors
        public GltcdTF(Action mode)
        {
            InitializeComponent();
            this.mode = mode;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Set apart from the constructor argument; the Add defaults, the View lock and the code
        /// check read this property.
        /// </summary>
        public Action Mode { get; set; }
        public string Kind { get; set; }
        #endregion
        #region Events
        private void FrmGltcdTF_Loaded(object sender, RoutedEventArgs e)
        {

            // DataContext must be a DataTable with at least one row; every handler edits row 0.
            DataRow rowView = (DataContext as DataTable).Rows[0];
            OldCode = rowView["ma_so"].ToString();
            if (Mode == Action.Add)
            {
                txtStt.Text="";
                txtMa_so.Text="";
                txtChi_tieu.Text = "";
                txtChi_tieu2.Text = "";
                txtTh_minh.Text = "";
                txtIn_ck.Text = "1";
                txtBold.Text = "0";
                txtKind.Text = "1";
                txtThuChi.Text = "1";
                txtTk_no.Text = "";
                txtTk_co.Text = "";
                txtCach_tinh.Text = "";


            }
            if (Mode ==Action.View)
            {
                txtStt.IsReadOnly = true;
                txtMa_so.IsReadOnly = true;
                txtChi_tieu.IsReadOnly = true;
                txtChi_tieu2.IsReadOnly = true;
                txtTh_minh.IsReadOnly = true;
                txtIn_ck.IsReadOnly = true;
                txtBold.IsReadOnly = true;
                txtKind.IsReadOnly = true;
                txtThuChi.IsReadOnly = true;
                txtTk_no.IsReadOnly = true;
                txtTk_co.IsReadOnly = true;
                txtCach_tinh.IsReadOnly = true;
            }
            // The cast needs dau to hold a decimal; a positive value gives "1" and zero or a
            // negative value gives "2", so -1 gives "2".
            Decimal newLine =1;
            if (!(rowView["dau"] is DBNull) && rowView["dau"] != null)
            {
                newLine = (decimal)rowView["dau"];
                if (newLine > 0) txtThuChi.Text = "1";
                else txtThuChi.Text = "2";
            }
            else txtThuChi.Text = "";
            // An empty choice falls back to the first character of the field's input mask.
            if (txtThuChi.Text.Trim().Length == 0) txtThuChi.Text = txtThuChi.InputMask.Substring(0, 1);
            if (txtIn_ck.Text.Trim().Length == 0) txtIn_ck.Text = txtIn_ck.InputMask.Substring(0, 1);
            if (txtBold.Text.Trim().Length == 0) txtBold.Text = txtBold.InputMask.Substring(0, 1);
            // Called with null arguments so that the enabling rules for the loaded kind apply
            // before the user edits anything.
            txtKind_ValueChanged(null, null);
            txtStt.Focus();
        }

        public  DataTable ReportDataTemplate { get; set; }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataRow rowView = (DataContext as DataTable).Rows[0];
            // Only Add, Copy, or Edit with a changed code is checked. Other modes skip it.
            if ((Mode == Action.Add || Mode == Action.Copy || (Mode == Action.Edit && OldCode != txtMa_so.Text)) && CodeIsExisted != null)
            {
                if (CodeIsExisted(txtMa_so.Text)) return;
            }
            // Kinds 3 and 4 drop both account fields, and kind 4 also drops the formula; every
            // other kind keeps the accounts and drops the formula.
            if (txtKind.Text == "3" || txtKind.Text == "4")
            {
                txtTk_no.Text = "";
                txtTk_co.Text = "";
                if (txtKind.Text == "4")
                    txtCach_tinh.Text = "";
            }
            else
                txtCach_tinh.Text = "";
            // An order number that is null, DBNull or "0" counts as missing.
            if (txtStt.Value is DBNull || txtStt.Value==null || txtStt.Value.ToString()=="0")
            {
                ExMessageBox.Show(2345, SysObj, "Chưa nhập số thứ tự!", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtStt.Focus();
                return;
            }
            if (txtKind.Text == "3" && txtCach_tinh.Text.Trim() == "")
            {
                ExMessageBox.Show(2350, SysObj, "Chưa khai báo công thức!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCach_tinh.Focus();
                return;
            }
            // ReportDataTemplate must be set for kind 3; the formula is checked against a copy, so
            // the template is not changed.
            if (txtKind.Text == "3" && !GltcdTLoc.CheckNorm(ReportDataTemplate.Copy(),txtCach_tinh.Text, true)) return;
            // Inverse of the load mapping: "1" stores 1, "2" stores -1, and anything else stores
            // DBNull.
            if (txtThuChi.Text.Trim() =="1") rowView["dau"] =1;
            else if (txtThuChi.Text.Trim() == "2") rowView["dau"] = -1;
            else rowView["dau"]= DBNull.Value;
            if (mode != Action.View)
            {
                // Creation stamps are written only for Add and Copy; modification stamps are
                // written for every mode but View, with user_id parsed as int from UserInfo's
                // first row.
                if (mode == Action.Add || mode == Action.Copy)
                {
                    rowView["date0"] = DateTime.Now.Date;
                    rowView["time0"] = DateTime.Now.ToString("HH:mm:ss");
                    rowView["user_id0"] = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                    rowView["user_name0"] = SysObj.UserInfo.Rows[0]["user_name"].ToString();
                }
                rowView["date"] = DateTime.Now.Date;
                rowView["time"] = DateTime.Now.ToString("HH:mm:ss");
                rowView["user_id"] = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                rowView["user_name"] = SysObj.UserInfo.Rows[0]["user_name"].ToString();

            }
            bResult = true;
            this.Close();
        }



        /// <summary>
        /// Blocks until the window closes; it returns true only when OK passed every check.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Makes Enter move on from CustomTextBox fields instead of being handled by the box.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is CustomTextBox)
                return true;
            return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// Kinds other than 2 jump to the debit account; kind 2 goes to the formula field.
        /// </summary>
        private void txtKind_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtKind.Text != "2")
                txtTk_no.IsFocus = true;
            else txtCach_tinh.Focus();
        }

        /// <summary>
        /// Example: kind "1" sets thuchi to "1" and enables only the debit account; kind "2" keeps
        /// thuchi (or "1" if it is DBNull) and enables both accounts and ThuChi; kind "3" nulls
        /// thuchi and enables only the formula; kind "4" nulls thuchi and enables none of these
        /// four.
        /// </summary>
        private void txtKind_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            DataRow rowView = (DataContext as DataTable).Rows[0];
            if (txtKind.Text == "3" || txtKind.Text == "4") rowView["thuchi"] = DBNull.Value;
            else if (txtKind.Text == "1" || rowView["thuchi"] == DBNull.Value)
                rowView["thuchi"] = "1";
            txtTk_no.IsEnabled = txtKind.Text != "3" && txtKind.Text != "4";
            txtTk_co.IsEnabled = txtKind.Text != "1" && txtKind.Text != "3" && txtKind.Text != "4";
            txtThuChi.IsEnabled = txtKind.Text != "1" && txtKind.Text != "3" && txtKind.Text != "4";
            txtCach_tinh.IsEnabled = txtKind.Text == "3";
        }
        #endregion
    }
}
