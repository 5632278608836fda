using System.Collections.Generic;
using System.ComponentModel;

namespace SOKBPH
{
    /// <summary>A voucher type in DanhSachMaCT, ticked when chosen.</summary>
    public class VoucherViewModel : INotifyPropertyChanged
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value == _isChecked)
                    return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string ma_ct { get; set; }
        public string ten_ct { get; set; }
        public string ten_ct2 { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

    /// <summary>The voucher list DanhSachMaCT's grid shows.</summary>
    public class CommunityViewModel : INotifyPropertyChanged
    {
        private List<VoucherViewModel> _Vouchers;

        public CommunityViewModel(List<VoucherViewModel> vouchers)
        {
            Vouchers = vouchers;
        }

        public List<VoucherViewModel> Vouchers
        {
            get { return _Vouchers; }
            set
            {
                if (value == _Vouchers)
                    return;
                _Vouchers = value;
                OnPropertyChanged("Vouchers");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

    /// <summary>A user in DanhSachUsers, ticked when chosen.</summary>
    public class UserModel : INotifyPropertyChanged
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value == _isChecked)
                    return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string user_id { get; set; }
        public string user_name { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

    /// <summary>The user list DanhSachUsers's grid shows.</summary>
    public class UserCommunityViewModel
    {
        public UserCommunityViewModel(List<UserModel> users)
        {
            Users = users;
        }

        public List<UserModel> Users { get; private set; }
    }
}
