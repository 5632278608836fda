/*
 * Account picker window that fills its list through LoadAccounts on load. On OK it joins the tk
 * codes of the checked rows into strAccounts, which the caller reads after the window closes.
 */
using System.Linq;
using System.Windows;

namespace GLSO33
{
    public partial class DanhSachTk : JalroTra.Form
    {
        
        #region Init
        public string strAccounts { get; set; }

        #endregion

        public DanhSachTk()
        {
            InitializeComponent();
            BindingSysObj = JalroTra.StartupBase.SysObj;
           
        }

        private void DanhSachTk_Load(object sender, RoutedEventArgs e)
        {
            LoadAccounts();
        }

        private void DanhSachTk_OnOk(object sender, RoutedEventArgs e)
        {
            // Checked rows are joined in list order with a comma and a space, so rows 111 and 331
            // give "111, 331" and no checked rows give an empty string.
            string accounts = string.Join(", ",CommunityViewModel.Accounts.Where(x=> x.IsChecked ==true).Select(tk => tk.tk).ToArray());

            // When StartUp.CheckTrung returns false, the window stays open and strAccounts keeps
            // its previous value.
            if (StartUp.CheckTrung(accounts) == false)
            {
                JalroTra.ExMessageBox.Show(0, JalroTra.StartupBase.SysObj, "Tài khoản bị trùng nhau!", "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            strAccounts = accounts;
            this.Close();
        }
       

    }
}
