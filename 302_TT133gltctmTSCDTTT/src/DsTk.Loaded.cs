// DsTk_Loaded, named by dstk.xaml and standing in no part of TT133gltctmTSCDTTT, written after the
// same handler of its twin 564_GLSNKBH/src/DsTk.xaml.cs.
using System.Linq;
using System.Windows;

namespace TT133gltctmTSCDTTT
{
    public partial class DsTk
    {
        /// <summary>
        /// Ticks the accounts passed in strAccounts ("111, 131": each code trimmed and matched
        /// exactly), with their subtrees and the recount of their parents, then puts the focus
        /// on the first row of the grid.
        /// </summary>
        private void DsTk_Loaded(object sender, RoutedEventArgs e)
        {
            if (strAccounts.Trim() != string.Empty)
            {
                arrAccount = strAccounts.Trim().Split(',');
                for (int i = 0; i < arrAccount.Count(); i++)
                {
                    bool isFound = false;
                    for (int j = 0; j < Accounts.Count && !isFound; j++)
                    {
                        if (Accounts[j].tk.Trim() == arrAccount[i].Trim())
                        {
                            Accounts[j].IsChecked = true;
                            IsChecked_Tk_con(Accounts[j].tk, true);
                            IsChecked_Tk_me(Accounts[j].tk_me);
                            isFound = true;
                        }
                    }
                }
            }
            if (GrdDsTk.Records.Count > 0)
            {
                GrdDsTk.ActiveRecord = GrdDsTk.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                GrdDsTk.Focus();
            }
        }
    }
}
