using System.Collections.Generic;
using System.ComponentModel;

namespace SOKBPH
{
    /// <summary>
    /// One voucher type of the DanhSachMaCT pick list (a GetDMCT row) with its check mark.
    /// </summary>
    public class VoucherViewModel : INotifyPropertyChanged
    {
        private bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value == _isChecked) return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string ma_ct { get; set; }
        public string ten_ct { get; set; }
        public string ten_ct2 { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

    /// <summary>
    /// Data context of the DanhSachMaCT grid: the voucher types it lists.
    /// </summary>
    public class CommunityViewModel
    {
        public CommunityViewModel(List<VoucherViewModel> vouchers)
        {
            Vouchers = vouchers;
        }

        public List<VoucherViewModel> Vouchers { get; set; }
    }
}
