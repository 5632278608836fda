/*
 * Combines a list of AccountViewModel items into one three-state "all checked" value. Each item's
 * IsChecked change re-raises AllAccountsAreChecked, and assigning that value pushes it down to
 * every item.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Data.Common;
using SmErrorLib;
using JalroTra;
using SysLib;
using System.Windows;

namespace GLSO34
{
  public class CommunityViewModel : INotifyPropertyChanged
  {
    public CommunityViewModel(List<AccountViewModel> accounts)
    {
      Accounts = accounts;
      foreach (AccountViewModel account in accounts)
        account.PropertyChanged +=
            (sender, args) =>
            {
              // Only IsChecked changes can alter the combined value, so other property names are
              // ignored.
              if (args.PropertyName == "IsChecked")
                OnPropertyChanged("AllAccountsAreChecked");
            };
    }

    private List<AccountViewModel> _Accounts;
    public List<AccountViewModel> Accounts
    {
      get { return _Accounts; }
      set
      {
        if (value == _Accounts) return;
        _Accounts = value;
        OnPropertyChanged("Accounts");
      }
    }

    /// <summary>
    /// Compares every item to the first. For example, [true, true] gives true, [true, false] gives
    /// null, and an empty list gives null.
    /// </summary>
    public bool? AllAccountsAreChecked
    {
      get
      {
        bool? result = null;
        for (int i = 0; i < Accounts.Count; i++)
        {
          if (i == 0)
          {
            result = Accounts[0].IsChecked;
          }
          else if (result != Accounts[i].IsChecked)
          {
            result = null;
            break;
          }
        }
        return result;
      }
      set
      {
        // A null value, as a three-state checkbox produces, leaves the items unchanged. Each item
        // assignment raises AllAccountsAreChecked again through the handlers set up in the
        // constructor.
        if (value == null)
          return;
        foreach (AccountViewModel account in Accounts)
          account.IsChecked = value.Value;
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged(string prop)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(prop));
    }
  }
}
