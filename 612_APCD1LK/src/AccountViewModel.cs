/*
 * Holds one row of a checkable account list: a nullable check flag that raises change
 * notifications, plus five string fields that do not. Only IsChecked calls OnPropertyChanged, and
 * only when the value really changes, so a listener sees each toggle once. Setting the string
 * properties announces nothing, so a bound view will not pick up values set after binding.
 */
using System;
using System.ComponentModel;

namespace APCD1LK
{
    public class AccountViewModel : INotifyPropertyChanged
    {
        

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String prop)
        {
            // With no subscriber the event is null and nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        #endregion // INotifyPropertyChanged Members

        /// <summary>
        /// Nullable so that null can stand for an undetermined state. It starts as false from the
        /// field initializer at the end of the class.
        /// </summary>
        public Nullable<Boolean> IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Equal values, null against null included, return early so no event fires.
                if (value == _isChecked) return;
                _isChecked = value;
                this.OnPropertyChanged("IsChecked");
            }
        }

        private string _tk;
        public string tk
        {
            get { return _tk; }
            set
            {
                _tk = value;
            }
        }


        private string _tk_tmp;
        public string tk_tmp
        {
            get { return _tk_tmp; }
            set
            {
                _tk_tmp = value;
            }
        }

        private string _tk_me;
        public string tk_me
        {
            get { return _tk_me; }
            set
            {
                _tk_me = value;
            }
        }

        private string _ten_tk;
        public string ten_tk
        {
            get { return _ten_tk; }
            set
            {
                _ten_tk = value;
               
            }
        }

        private string _ten_tk2;
        public string ten_tk2
        {
            get { return _ten_tk2; }
            set
            {
                _ten_tk2 = value;
               
            }
        }

        private Nullable<Boolean> _isChecked = false;
    }
}
