/*
 * Holds the checkable items shown in the dialog grid and keeps an all-checked flag in step with
 * them both ways. Setting IsAllChecked pushes the value to every item, while each item's IsChecked
 * change calls back OnItemDataChanged to recompute the flag. GetCheckedList turns the checked
 * items into a ';'-joined string.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace SmDialogs.Models
{
    public class ModelDataCollection : ObservableCollection<ModelDataItem>, INotifyPropertyChanged
    {
        #region [General]
        public ModelDataCollection()
        {

        }

        public new ModelDataItem this[int index]
        {
            get { return this.Items[index]; }
            set { }

        }

        public event PropertyChangedEventHandler PropertyChanged;
        bool isinternalcheck = false;

        private bool _isChecked;
        public bool IsAllChecked
        {
            get { return this._isChecked; }
            set
            {
                if (value == this._isChecked)
                    return;
                // Suppresses OnItemDataChanged during the loop; otherwise ticking the first of
                // several items would find that not all are checked and reset the flag to false
                // mid-loop.
                isinternalcheck = true;
                this._isChecked = value;
                this.Notify("IsAllChecked");
                foreach (ModelDataItem dataItem in this.Items)
                    dataItem.IsChecked = value;
                isinternalcheck = false;
            }
        }

        protected void Notify(string propertyName)
        {
            if (this.PropertyChanged == null) return;
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnItemDataChanged()
        {
            if (isinternalcheck) return;
            bool allChecked = this.Items.All(x => x.IsChecked);
            if (allChecked == this._isChecked) return;
            this._isChecked = allChecked;
            this.Notify("IsAllChecked");
        }

        public string GetCheckedList(string propertyName)
        {
            // Values appear in collection order and are trimmed; with no checked items the result
            // is an empty string.
            string s = string.Join(";", Items.Where(x => x.IsChecked).Select(a => a[propertyName].Trim()));
            return s;
        }

        #endregion
    }
}
