/*
 * Defines check-box view models for binding a list of accounts to a WPF view, plus two plain data
 * holders. Each AccountViewModel raises PropertyChanged only when IsChecked really changes.
 * CommunityViewModel listens to every account passed to its constructor and re-raises that change
 * as AllAccountsAreChecked, so a select-all box stays in step. Setting the select-all value pushes
 * it to each account.
 */
using System;
using System.Windows; 
using System.Windows.Controls;
using Sm;
using System.Windows.Markup;
using System.Collections.Generic;
using System.Reflection;
using SysLib;
using System.ComponentModel;
namespace LorlaNor
{
    /// <summary>
    /// Groups a key with an assembly, a type, a method and an instance object.
    /// </summary>
    public class Module
    {
        public string key;
        public Assembly refmodule;
        public Type t;
        public MethodInfo theMethod;
        public Object obj;
    }

    public class AccountViewModel : INotifyPropertyChanged
    {
        private bool? _isChecked = false;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Leaving out the event on an unchanged value means redundant assignments, such as
                // those made by the select-all setter, cause no extra notifications.
                if (value == _isChecked) return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string tk { get; set; }
        public string tk_tmp { get; set; }

        public string tk_me { get; set; }

        public string ten_tk { get; set; }

        public string ten_tk2 { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

    public class CommunityViewModel : INotifyPropertyChanged
    {
        public CommunityViewModel(List<AccountViewModel> accounts)
        {
            this.Accounts = accounts;

            // Each IsChecked change on an account makes the aggregate state notify again, so bound
            // views re-read it.
            foreach (AccountViewModel account in accounts)
                account.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e)
                {
                    if (e.PropertyName == "IsChecked")
                        this.OnPropertyChanged("AllAccountsAreChecked");
                };
        }

        List<AccountViewModel> _Accounts;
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
        /// The getter returns the shared value when every account agrees and null otherwise. For
        /// example, true, true, false stops at index 2 and returns null. An empty list also yields
        /// null.
        /// </summary>
        public bool? AllAccountsAreChecked
        {
            get
            {
                bool? value = null;
                for (int i = 0; i < this.Accounts.Count; i++)
                {
                    if (i == 0)
                        value = this.Accounts[0].IsChecked;
                    else if (value != this.Accounts[i].IsChecked)
                    {
                        value = null;
                        break;
                    }
                }
                return value;
            }
            set
            {
                // Null is the indeterminate state, and it is ignored so that account values are
                // never cleared. Each assignment below fires that account's own event, which
                // re-raises this property.
                if (!value.HasValue) return;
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
    
    /// <summary>
    /// Holds options for spelling out numbers as words. Being a struct, it is copied on assignment.
    /// </summary>
    public struct ReadNumberSetting
    {
        public string BeginText; //(0,1) vd 'HAI MUOI '
        public string PointText; //(1) vd: 'MUOI,'
        public string EndText; //(0, 0) vd 'DO LA CHAN'
        public string EndPointText; //(1) vd 'PHAY'
        public string Only; //HUNDRER
        public int Read; //HANDLE FOR READ 20XX - 0: MULTIPLICATION HUNDRED, 1: CHAR
        public bool IsMultiplicationForHundred; //use for SetReadingConversionNumber
    }
}
