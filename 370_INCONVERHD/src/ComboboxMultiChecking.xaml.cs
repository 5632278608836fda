/*
 * Provides a combo box whose items each carry a check box, so the user can tick several entries at
 * once. The IndexItemCombobox converter links each item's data object to its own CheckBox, which
 * lets the item's IsChecked setter update the check box on screen. GetListIndex and GetListValue
 * read the ticked items back as comma-separated text. The check and uncheck handlers raise
 * OnValueChanged, and they share two flags so that an event raised from inside the other handler
 * is not raised again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Infragistics.Windows.Editors;
using System.Windows.Threading;

namespace INCONVERHD
{	
	public partial class ComboboxMultiChecking : ComboBox
	{
		public delegate void OnValueChangedHandle(object sender, RoutedEventArgs e);
		public event OnValueChangedHandle OnValueChanged;
		private bool _ischecking = false;
		private bool _isunchecking = false;
		public ComboboxMultiChecking()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Opening and closing the drop-down at once causes the item containers, and the check
		/// boxes in them, to be built when the control loads rather than when the user first opens
		/// the list.
		/// </summary>
		private void cbo_Loaded(object sender, RoutedEventArgs e)
		{
			IsDropDownOpen = true;
			IsDropDownOpen = false;
		}

		/// <summary>
		/// Every item must be a ComboBoxMultiCheckingDataItem. If items 0 and 2 are ticked, the
		/// result is "0,2", and it is "" when nothing is ticked.
		/// </summary>
		public string GetListIndex()
		{
			string listindex = "";
			for(int i = 0; i < Items.Count; i++)
			{
				var item = Items[i] as ComboBoxMultiCheckingDataItem;
				if (item.IsChecked == true)
				{
					listindex += "," + i;
				}
			}
			if (string.IsNullOrEmpty(listindex)) return "";
			// Drops the leading comma that each appended entry brings with it.
			return listindex.Substring(1);
		}

		public string GetListValue()
		{
			string listvalue = "";
			for (int i = 0; i < Items.Count; i++)
			{
				var item = Items[i] as ComboBoxMultiCheckingDataItem;
				if (item.IsChecked == true)
				{
					listvalue += "," + item.Value;
				}
			}
			if (string.IsNullOrEmpty(listvalue)) return "";
			return listvalue.Substring(1);
		}


		/// <summary>
		/// Each handler sets its own flag while it raises the event. If a subscriber then causes
		/// the opposite change, the other handler sees the flag and does not raise OnValueChanged a
		/// second time.
		/// </summary>
		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			_ischecking = true;
			if (OnValueChanged != null && !_isunchecking) OnValueChanged(sender, e);
			_ischecking = false;
		}

		private void CheckBoxInItem_Unchecked(object sender, RoutedEventArgs e)
		{
			_isunchecking = true;
			if (OnValueChanged != null && !_ischecking) OnValueChanged(sender, e);
			_isunchecking = false;
		}
	}

	public class IndexItemCombobox : System.Windows.Data.IMultiValueConverter
	{
		/// <summary>
		/// values holds the combo box, the item's data object and its CheckBox, in that order. The
		/// result is the index of the first item whose DisplayText matches, so duplicate texts all
		/// get the first index, and the result is -1 while any binding is unset.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{			
			if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue)
			{
				var cbo = values[0] as ComboboxMultiChecking;
				var itemdata = values[1] as ComboBoxMultiCheckingDataItem;
				var _checkbox = values[2] as CheckBox;
				if (cbo != null && itemdata != null && _checkbox != null)
				{
					// Storing the check box here lets the IsChecked setter push later changes to
					// the screen.
					itemdata._checkinThis = _checkbox;
					int selectedindex = -1;
					foreach(var item in cbo.Items)
					{
						selectedindex++;
						if ((item as ComboBoxMultiCheckingDataItem).DisplayText == itemdata.DisplayText)
						{
							break;
						}
					}					
					return selectedindex;
				}
			}
			return -1;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public class ComboBoxMultiCheckingDataItem : ComboBoxDataItem
	{
		private string _displayvalue = "";
		private string _displayText2 = "";
		private bool? _checked = false;
		public CheckBox _checkinThis = null;

		public string DisplayValue
		{
			get
			{
				return _displayvalue;
			}
			set
			{
				if (_displayvalue == value) return;
				_displayvalue = value;
			}
		}

		public string DisplayText2
		{
			get
			{
				return _displayText2;
			}
			set
			{
				if (_displayText2 == value) return;
				_displayText2 = value;
				Onchange();
			}
		}

		public bool? IsChecked
		{
			get
			{
				return _checked;
			}
			set
			{
				// The linked check box is updated only on a real change, so setting the same value
				// does not raise its events again.
				if (_checked != value)
				{
					_checked = value;
					if (_checkinThis != null)
					{
						_checkinThis.IsChecked = _checked;
					}
				}
			}
		}

		private void Onchange()
		{
			// The English text replaces DisplayText only when the language code is "E" and an
			// English text is present.
			if (!string.IsNullOrEmpty(JalroTra.StartupBase.M_LAN) && JalroTra.StartupBase.M_LAN.Equals("E") && !string.IsNullOrEmpty(DisplayText2)) base.DisplayText = DisplayText2;
		}
	}
}
