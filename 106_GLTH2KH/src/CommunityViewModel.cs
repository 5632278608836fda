/*
 * Folds a list of AccountViewModel rows into one tri-state value. Each row's IsChecked change is
 * re-raised as an AllAccountsAreChecked change, so a bound header box follows the rows. Setting
 * that value pushes it to every row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GLTH2KH
{
	public class CommunityViewModel : INotifyPropertyChanged
	{
		public CommunityViewModel(List<AccountViewModel> accounts)
		{
			this.Accounts = accounts;
			// Rows are subscribed only here, in the constructor.
			foreach (AccountViewModel kids in accounts)
				kids.PropertyChanged += new PropertyChangedEventHandler(delegate(object sender, PropertyChangedEventArgs e)
				{
					if (e.PropertyName == "IsChecked") OnPropertyChanged("AllAccountsAreChecked");
				});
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
		/// Gives the shared value if all rows agree, and null if they differ or the list is empty.
		/// For example, true, true, false gives true, then null at the third row.
		/// </summary>
		public System.Nullable<bool> AllAccountsAreChecked
		{
			get
			{
				System.Nullable<bool> result= default(System.Nullable<bool>);
				for (int i = 0; i < Accounts.Count; i++)
				{
					if (i == 0)
					{
						result=Accounts[0].IsChecked;
					}
					else
					{
						if (result != Accounts[i].IsChecked)
						{
							result = default(System.Nullable<bool>);
							break;
						}
					}
				}
				return result;
			}
			set
			{ 

				// Null is ignored because the mixed state cannot be applied to each row.
				if (value == null) { return; }

			foreach (AccountViewModel kids in Accounts)
				kids.IsChecked = value;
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
