/*
 * Code-behind for a modal WPF dialog that edits one row of a report-line table, passed in as the
 * first row of a DataTable set as DataContext. On load it reads that row and looks up the names of
 * the two account codes. Whenever the kind or off-balance field changes, it re-enables the right
 * fields for the kind. On OK it checks the code, the account and the formula, then stamps audit
 * fields on the row, and ShowDialog tells the caller whether OK completed.
 */
using System;
using System.Windows;
using System.Data;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using JalroTra;
using CustomTextBox = TT200gltctm01.CustomTextBox;
using System.Windows.Markup;
using Britevex.Windows;
using System.Diagnostics;
using System.Linq;

namespace Gltcb200
{
    /// <summary>
    /// Interaction logic for GltcbF.xaml
    /// </summary>
    public partial class GltcbF : JalroTra.Form, IComponentConnector
    {

        /// <summary>
        /// Set only by the constructor. It drives the checkbox setup on load and the audit stamping
        /// on OK.
        /// </summary>
        private SmDefine.ActionTask mode;
        private bool bResult = false;
        private DataTable _reportTemplate = null;
        
        
        /// <summary>
        /// An implementation must return true when the given ma_so already exists. The OK handler
        /// then stops, leaving the dialog open.
        /// </summary>
        internal delegate bool ValidateCode(string ma_so); // Dùng cho truyền vào để động vào Delegate 
        internal ValidateCode CodeIsExisted; // Khởi tạo 1 biến để nhận Delegate 
        /// <summary>
        /// The ma_so value the row held on load. In Edit mode the duplicate check runs only when
        /// the user has changed the code away from this value.
        /// </summary>
        private string OldCode = "";
       

        public GltcbF(SmDefine.ActionTask mode)
        {
            InitializeComponent();
            this.mode = mode;            
        }

        #region Form
        /// <summary>
        /// Backing field for Mode. It is separate from the constructor's mode, and only the
        /// duplicate-code check in the OK handler reads it.
        /// </summary>
        private SmDefine.ActionTask da = default(SmDefine.ActionTask);

        public SmDefine.ActionTask Mode
        {
            get { return this.da; }
            set { this.da = value; }
        }

        private DataTable dc = null;
        public DataTable ReportDataTemplate
        {
            get { return dc; }
            set { dc = value; }
        }
        #endregion

        #region Event Form

        private void FrmGltcbF_Loaded(object sender, RoutedEventArgs e)
        {
            #region Check control data from or not
            // Requires DataContext to be a DataTable with at least one row. Every handler reads
            // and writes row 0.
            var row = (DataContext as DataTable).Rows[0];

            if (mode == SmDefine.ActionTask.Add || mode == SmDefine.ActionTask.Copy || mode == SmDefine.ActionTask.Edit)
            {
                ckbKhong_am.IsHitTestVisible = true;
            }

            this.OldCode = row["ma_so"].ToString();
            

            #endregion

            Refresh();
            Setcn();
            // Runs at background priority, so the account lookups and the focus move happen after
            // the current load processing. The displayed name is ten_tk when M_LAN is "V",
            // otherwise ten_tk2.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
            {
                txtTk.SearchInit();
                if (txtTk.RowResult != null)
                {
                    lblTen_tk.Text = StartupBase.M_LAN == "V" ? txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString();
                }

                txtTk_du.SearchInit();
                if (txtTk_du.RowResult != null)
                {
                    lblTen_tk_du.Text = StartupBase.M_LAN == "V" ? txtTk_du.RowResult["ten_tk"].ToString() : txtTk_du.RowResult["ten_tk2"].ToString();
                }

                txtStt.Focus();

            }));
        }
        #endregion

        #region confirm button
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Drops the field that the chosen kind does not use. Kind "3" keeps only the formula,
            // and any other kind keeps only the account.
            if (txtKind.Text == "3") txtTk.Text = ""; else txtCach_tinh.Text = "";

            #region check code is existed for add new or update
            //code cu and code moi phai khac de biet la doi code se check
            //code bang null de biet doi delegate

            if ((Mode == SmDefine.ActionTask.Add || Mode == SmDefine.ActionTask.Copy || (Mode == SmDefine.ActionTask.Edit && OldCode != txtMa_so.Text)) && CodeIsExisted != null)
            {
                // A true result means the code is already used. Nothing is saved and the dialog
                // stays open.
                if (CodeIsExisted(txtMa_so.Text))
                {
                    return; // da ton tai
                }
            }
            #endregion
            // Kinds "1" and "2" need an account that is non-blank and also passes the text box's
            // own lookup check.
            if ((txtKind.Text == "1" || txtKind.Text == "2") && (txtTk.Text.Trim() == "" || !txtTk.CheckLostFocus()))
            {
                ExMessageBox.Show(2215, StartupBase.SysObj, "Chưa khai báo tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else if ((txtKind.Text == "3" && txtNgoai_Bang.Text == "1" && txtCach_tinh.Text.Trim() == ""))
            {
                ExMessageBox.Show(2220, StartupBase.SysObj, "Chưa khai báo công thức!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // kiểm tra công thức bị trùng ma_so là không đc
            if (txtKind.Text == "3" && !GltcbLoc.CheckNorm(ReportDataTemplate.Copy(), txtCach_tinh.Text, true))
            {
                return;
            }

            if (this.mode != SmDefine.ActionTask.View)
            {

                var row = (DataContext as DataTable).Rows[0];
                // Creation stamps (date0, time0, user_id0, user_name0) are written only for Add
                // and Copy. The modification stamps below are written for every mode except View.
                // The user id is parsed from the first row of UserInfo, so a non-numeric value
                // throws here.
                if (mode == SmDefine.ActionTask.Add || mode == SmDefine.ActionTask.Copy)
                {
                    row["date0"] = DateTime.Now.Date;
                    row["time0"] = DateTime.Now.ToString("HH:mm:ss");
                    row["user_id0"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                    row["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                }

                row["date"] = DateTime.Now.Date;
                row["time"] = DateTime.Now.ToString("HH:mm:ss");
                row["user_id"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                row["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                if (txtKind.Text == "3")
                {
                    // The non-negative flag has no meaning for a formula line, so it is stored as
                    // DBNull.
                    row["khong_am"] = DBNull.Value;
                }
             }

                // Also reached in View mode, where no row is changed, so OK still reports success
                // to the caller.
                bResult = true;
                this.Close();

        }
        #endregion

        #region ShowDialog
        /// <summary>
        /// Returns false unless the OK handler ran to its end before the dialog closed.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return this.bResult;
        }
        #endregion

        #region Set Enter Pass Object 
        protected override bool IsEnterToPassObject(object sender)
        {
            // Enter inside any CustomTextBox moves focus on to the next control. Other senders
            // fall back to the base rule.
            if (sender is CustomTextBox) return true;
            return base.IsEnterToPassObject(sender);
        }

        #endregion 

        /// <summary>
        /// Clears the label when the lookup found no account. Unlike the load step, it always shows
        /// ten_tk, and a read failure is only written to debug output.
        /// </summary>
        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox obj = sender as AutoCompleteTextBox;
            if (obj.RowResult == null)
            {
                lblTen_tk.Text = "";
            }
            else
            {
                try
                {
                    lblTen_tk.Text = obj.RowResult["ten_tk"].ToString();
                }
                catch (Exception er)
                {
                    Debug.WriteLine(er.Message);
                }
            }
        }
        
        private void Refresh()
        {
            var row = (DataContext as DataTable).Rows[0];
            // dorsarel_no only applies to kind "1", so any other kind clears it in the row. The
            // enabled states below follow the same kind rules: tk for "1" and "2", tk_du for "2"
            // only, and the formula and checkbox for "3".
            if (txtKind.Text.Trim() != "1")
            {
                row["dorsarel_no"] = DBNull.Value; 
            }
            txtTk.IsEnabled = new[] { "1", "2" }.Contains(txtKind.Text);
            txtTk_du.IsEnabled = new[] { "2" }.Contains(txtKind.Text);
            txtkhong_am.IsEnabled = new[] { "1", "2" }.Contains(txtKind.Text);
            txtcong_no.IsEnabled = new[] { "1" }.Contains(txtKind.Text);
            txtCach_tinh.IsEnabled = txtKind.Text == "3";
            ckbKhong_am.IsEnabled = new[] { "3" }.Contains(txtKind.Text);
        }
       

        private void txtNgoai_Bang_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Deferred so that Refresh runs after the current text change is processed. For
            // example, typing "3" in kind clears dorsarel_no, disables the account box and enables
            // the formula.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
            {
                Refresh();

            }));
        }

        private void txtKind_TextChanged(object sender, TextChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
            {
                Refresh();

            }));
        }

        /// <summary>
        /// Same pattern as txtTk_LostFocus, but for the offset account and its label.
        /// </summary>
        private void txtTk_du_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox obj = sender as AutoCompleteTextBox;
            if (obj.RowResult == null)
            {
                lblTen_tk_du.Text = "";
            }
            else
            {
                try
                {
                    lblTen_tk_du.Text = obj.RowResult["ten_tk"].ToString();
                }
                catch (Exception er)
                {
                    Debug.WriteLine(er.Message);
                }
            }
        }

        private void txtkhong_am_TextChanged(object sender, TextChangedEventArgs e)
        {
            Setcn();
        }

        private void txtTk_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Setcn();
        }
       
        private void Setcn()
        {
        }
    } //end 
}//end 
