// Written for 458_GLSO33: the members DanhSachTk.xaml.cs uses and no part holds (its CommunityViewModel, the account
// list behind the grid), after the sibling dialog of 228_Glso32 (frmfilter.xaml.cs: v_GLSO31_DMTK, pre-checking the
// caller's strAccounts on load).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SmErrorLib;

namespace GLSO33
{
    public partial class DanhSachTk
    {
        /// <summary>The account list the grid binds to (DataContext); DanhSachTk_OnOk reads its Accounts.</summary>
        public CommunityViewModel CommunityViewModel { get; private set; }

        /// <summary>
        /// Loads the accounts of v_GLSO31_DMTK and checks those the caller passed in strAccounts
        /// (codes separated by commas, matched after trimming).
        /// </summary>
        private void LoadAccounts()
        {
            try
            {
                SqlCommand cm = new SqlCommand("select * from v_GLSO31_DMTK order by tk");
                DataTable tbAccounts = JalroTra.StartupBase.SysObj.ExcuteReader(cm).Tables[0];
                var accounts = tbAccounts.AsEnumerable()
                    .Select(v => new AccountViewModel()
                    {
                        tk = v.Field<string>("tk"),
                        tk_tmp = v.Field<string>("tk_tmp"),
                        tk_me = v.Field<string>("tk_me"),
                        ten_tk = v.Field<string>("ten_tk"),
                        ten_tk2 = v.Field<string>("ten_tk2")
                    })
                    .ToList();
                string[] selected = (strAccounts ?? "").Split(',').Select(x => x.Trim()).Where(x => x != "").ToArray();
                foreach (AccountViewModel account in accounts)
                    if (account.tk != null && selected.Contains(account.tk.Trim()))
                        account.IsChecked = true;
                CommunityViewModel = new CommunityViewModel(accounts);
                DataContext = CommunityViewModel;
                if (JalroTra.StartupBase.M_LAN.Equals("V"))
                    GrdDsTk.FieldLayouts[0].Fields["ten_tk2"].Visibility = System.Windows.Visibility.Collapsed;
                else
                    GrdDsTk.FieldLayouts[0].Fields["ten_tk"].Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
