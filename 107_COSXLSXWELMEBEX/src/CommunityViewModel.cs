using System.Collections.Generic;
using System.ComponentModel;

namespace COSXLSX.WELMEBEX
{
    public class CommunityViewModel : INotifyPropertyChanged
    {
        private List<AccountViewModel> _Accounts;

        /// <summary>
        /// Only the items passed in are watched; items added to the list later are not.
        /// </summary>
        public CommunityViewModel(List<AccountViewModel> accounts)
        {
            Accounts = accounts;

            // to listen when underling items changed we also need subscribe for each item PropertyChange event
            foreach (AccountViewModel account in accounts)
                account.PropertyChanged += (sender, e) =>
                    {
                        // Every tick change makes the header checkbox re-read
                        // AllAccountsAreChecked.
                        if (e.PropertyName == "IsChecked") OnPropertyChanged("AllAccountsAreChecked");
                    };
        }

        public List<AccountViewModel> Accounts
        {
            get => _Accounts;
            set
            {
                if (value == _Accounts) return;
                _Accounts = value;
                OnPropertyChanged("Accounts");
            }
        }

        // Главный флаг, чтоб сразу показать есть ли пустующие пользователи в юзерконтроле.
        // Это же УПРАВЛЯЮЩЕЕ свойство(через него стейт всей юзер-контрол меняется)
        public bool? AllAccountsAreChecked
        {
            // The first item's value is the reference, and any differing item gives null. True,
            // true, null gives null, and an empty list also gives null.
            get
            {
                bool? firstItemValue = null;

                for (int i = 0; i < Accounts.Count; i++)
                {
                    if (i == 0)//значение первого элемента считаем ЭТАЛОННЫМ ЗНАЧЕНИЕМ.
                    {
                        firstItemValue = Accounts[0].IsChecked;
                        continue;
                    }

                    // как только нашли пользователя, у которого атрибут IsChecked отличается от ЭТАЛОННОГО, сбрасываем результат и выходим.
                    if (firstItemValue != Accounts[i].IsChecked)
                    {
                        firstItemValue = null;
                        break;
                    }
                }

                return firstItemValue;
            }
            set
            {
                if (!value.HasValue)//устанавливать значение приложение может только true или false, но не государство неопределенности (null), так что просто выходим.
                    return;

                // Each changed item raises the header refresh once. Parent and child state stays
                // consistent because every row gets the same value.
                foreach (AccountViewModel model in Accounts)// Проходим по всей коллекции и присваиваем установленное нами значение.
                    model.IsChecked = value.Value;
            }
        }

        // standard ViewModel stuff
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
