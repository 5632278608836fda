using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Documents;
using JalroTra;




namespace Glgsdmctgs
{
    public class VoucherViewModel : INotifyPropertyChanged
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Raising nothing when the value is unchanged avoids extra AllVouchersAreChecked
                // notifications.
                if (value == _isChecked) return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string VoucherCode { get; set; }
        public string VoucherName { get; set; }
        public string VoucherNameAlt { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

    public class CommunityViewModel : INotifyPropertyChanged
    {
        private List<VoucherViewModel> _Vouchers;

        public CommunityViewModel(List<VoucherViewModel> vouchers)
        {
            Vouchers = vouchers;

            // Only the items in the list passed here are subscribed. A list assigned later through
            // Vouchers raises no AllVouchersAreChecked updates.
            foreach (VoucherViewModel al in vouchers)
            {
                al.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "IsChecked")
                        OnPropertyChanged("AllVouchersAreChecked");
                };
            }
        }

        public List<VoucherViewModel> Vouchers
        {
            get { return _Vouchers; }
            set
            {
                if (value == _Vouchers) return;
                _Vouchers = value;
                OnPropertyChanged("Vouchers");
            }
        }

        /// <summary>
        /// This is tri-state: true when all are checked, false when none are, and null when they
        /// are mixed or the list is empty. For example, [true, true, false] gives null.
        /// </summary>
        public bool? AllVouchersAreChecked
        {
            get
            {
                bool? result = null;
                // Vouchers must not be null.
                for (int i = 0; i < Vouchers.Count; i++)
                {
                    if (i == 0)
                    {
                        result = Vouchers[0].IsChecked;
                    }
                    else if (result != Vouchers[i].IsChecked)
                    {
                        result = null;
                        break;
                    }
                }

                return result;
            }
            set
            {
                // Null, from a three-state checkbox, is ignored. True or false is pushed to every
                // item, and each change raises its own notification.
                if (value == null) return;

                foreach (VoucherViewModel al in this.Vouchers)
                    al.IsChecked = (bool)value;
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
