/*
 * Holds one row of a check-box list: a nullable IsChecked flag plus plain text fields tk, tk_tmp,
 * tk_me, ten_tk and ten_tk2. Only IsChecked raises PropertyChanged. A bound view or a parent such
 * as CommunityViewModel therefore hears about check changes, but not about later writes to the
 * text fields.
 */
using System;
using System.ComponentModel;

namespace GLTH2KH
{
	public class AccountViewModel : INotifyPropertyChanged
	{
            /// <summary>
            /// Nullable, so it can also hold an indeterminate state. The setter returns early on an
            /// equal value, so assigning the current state again raises no event.
            /// </summary>
            public System.Nullable<bool> IsChecked
            {
                get { return _isChecked; }
                set
                {
                    if (value == _isChecked) return;
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
            string _tk;
            public string tk
            {
                get
                {
                    return _tk;
                }
                set
                {
                    _tk = value;
                }
            }

            string _tk_tmp;
            public string tk_tmp
            {
                get
                {
                    return _tk_tmp;
                }
                set
                {
                    _tk_tmp = value;
                }
            }

            string _tk_me;
            public string tk_me
            {
                get
                {
                    return _tk_me;
                }
                set
                {
                    _tk_me = value;
                }
            }

            string _ten_tk;
            public string ten_tk
            {
                get
                {
                    return _ten_tk;
                }
                set
                {
                    _ten_tk = value;
                }
            }

        string _ten_tk2;
        public string ten_tk2
        {
            get
            {
                return _ten_tk2;
            }
            set
            {
                _ten_tk2 = value;
            }
        }
            /// <summary>
            /// Starts as false, so a new row reads as unchecked rather than indeterminate.
            /// </summary>
            private System.Nullable<bool> _isChecked = false;

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Raises PropertyChanged only when a handler is attached; with no subscribers it does
            /// nothing.
            /// </summary>
            private void OnPropertyChanged(string prop)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
	}
}
