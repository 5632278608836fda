/*
 * Holds one selectable entry for a checkbox list. The nullable check state raises PropertyChanged
 * only when its value actually changes. The five string properties are plain storage and raise no
 * notification.
 */
using System.Data.Common;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using JalroTra;
using SysLib;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using SmErrorLib;
using SmReport;
using SmDefine;
namespace GLSO34
{
  public class AccountViewModel : INotifyPropertyChanged
  {
    public bool? IsChecked { 
      get { return _isChecked; } 
      set
      {
        // The early return on an equal value stops listeners, such as the per-item handler in
        // CommunityViewModel, from being notified again when a binding writes back the state it
        // already holds.
        if (value == _isChecked) return;
          _isChecked = value;
          OnPropertyChanged("IsChecked");
        } 
    }
     /// <summary>
     /// Starts as false, so a freshly built list reports all-unchecked rather than mixed.
     /// </summary>
     bool? _isChecked = false;
    string _tk;
    string _tk_tmp;
    string _tk_me;
    string _ten_tk;
    string _ten_tk2;

    public string tk { get => _tk; set => _tk = value; }
    public string tk_tmp { get => _tk_tmp; set => _tk_tmp = value; }
    public string tk_me { get => _tk_me; set => _tk_me = value; }
    public string ten_tk { get => _ten_tk; set => _ten_tk = value; }
    public string ten_tk2 { get => _ten_tk2; set => _ten_tk2 = value; }

    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged(string prop)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(prop));
    }	
  }
}
