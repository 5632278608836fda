/*
 * Edits one data row of mg.dt through controls bound to GrdMain. In New mode the Loaded handler
 * clones the currently bound row into a new row of the table and rebinds the grid to it; OK calls
 * mg.SaveFast and closes, and Cancel deletes that clone. mg, currentStatus and GrdMain.DataContext
 * must all be set before the window loads.
 */
using System.Data;
using System.Windows;
using Microsoft.Win32;
using JalroTra;
using SmDefine;

namespace xStartup
{
    /// <summary>
    /// Interaction logic for Frm_Detail.xaml
    /// </summary>
    public partial class FrmDetail : JalroTra.Form
    {
        public DatabaseManager mg;

        public static readonly DependencyProperty currentStatusProperty =
           DependencyProperty.Register("currentStatus", typeof(SmDefine.ActionTask), typeof(FrmDetail),
                                       new UIPropertyMetadata(default(ActionTask)));

        public ActionTask currentStatus
        {
            get { return (ActionTask)GetValue(currentStatusProperty); }
            set { SetValue(currentStatusProperty, value); }
        }

        public FrmDetail()
        {
            InitializeComponent();
          
        }
        /// <summary>
        /// Holds the row created in New mode; it is assigned only when currentStatus is New, which
        /// is the only case in which Cancel deletes it.
        /// </summary>
        private DataRowView dr;

        private void FDetail_Loaded(object sender, RoutedEventArgs e)
        {
            if (currentStatus == ActionTask.New)
            {
                dr = mg.dt.DefaultView.AddNew();

                // The grid must already be bound to a DataRowView whose values seed the new row;
                // if it is bound to anything else, rw is null and the next line throws.
                var rw = GrdMain.DataContext as DataRowView;
                dr.Row.ItemArray = rw.Row.ItemArray;
                mg.dt.Rows.Add(dr.Row);
                GrdMain.DataContext = dr;
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // In View mode OK does nothing and the window stays open.
            if (currentStatus != ActionTask.View)
            {
                mg.SaveFast();
                this.Close();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            if (currentStatus == ActionTask.New)
            {
                dr.Delete();
            }
            this.Close();
        }

        private void txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The whole password is re-encoded on every change and written into the currently
            // bound row, using XorStr with type 1, which is the subtracting direction.
            DataRowView dr = GrdMain.DataContext as DataRowView;
            dr["Login_PASSWORD"] = SmEncrypt.XorStr(txtPassword.Password, Startup.M_Login_Code_String, 1);
        }
    }
}
