using System.Collections.Generic;
using System.ComponentModel;

namespace Glso32
{
    /// <summary>
    /// One account row of DanhSachTk (v_GLSO31_DMTK). IsChecked raises PropertyChanged so that the
    /// grid's check boxes follow the parent/child propagation done in code.
    /// </summary>
    public class AccountViewModel : INotifyPropertyChanged
    {
        bool? _isChecked = false;
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value == _isChecked) return;
                _isChecked = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }
        public string tk { get; set; }
        public string tk_tmp { get; set; }
        public string tk_me { get; set; }
        public string ten_tk { get; set; }
        public string ten_tk2 { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>DataContext of DanhSachTk's grid, whose DataSource binds to Accounts.</summary>
    public class CommunityViewModel
    {
        public CommunityViewModel(List<AccountViewModel> accounts)
        {
            Accounts = accounts;
        }
        public List<AccountViewModel> Accounts { get; private set; }
    }
}
