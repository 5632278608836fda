/*
 * Base for a grid row that carries a checked state and exposes its fields by name through virtual
 * GetValue and SetValue, which default to an empty string and no effect.
 */
using System.ComponentModel;

namespace SmDialogs.Models
{
    public class ModelDataItem : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        public ModelDataCollection Owner { get; set; }
        #region[General]
        public string this[string name]
        {
            get { return GetValue(name); }
            set { SetValue(name, value); }
        }

        protected void Notify(string propertyName)
        {
            if (this.PropertyChanged == null) return;
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool _isChecked;
        public bool IsChecked
        {
            get { return this._isChecked; }
            set
            {
                if (value == this._isChecked) return;
                this._isChecked = value;
                Notify("IsChecked");
                // Items without an Owner still notify their own listeners but leave any
                // collection's all-checked flag untouched.
                if (this.Owner != null)
                    this.Owner.OnItemDataChanged();
            }
        }

        protected virtual string GetValue(string propertyName)
        {
            return "";
        }
        protected virtual void SetValue(string propertyName, string value)
        {

        }
        #endregion
    }
}
