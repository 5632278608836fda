/*
 * Creates bindings that default to two-way mode with source updates on every property change, and
 * lets Path2 replace the binding path when the startup language flag is "E".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace JalroTra
{
    public class BindingEx:Binding
    {
        private string path2;
        public string Path2
        {
            get { return path2; }
            set
            {
                if (path2 == value)
                    return;
                path2 = value;
                OnChange();
            }
        }
        public string Lang { get; set; }
        public BindingEx():base()
        {
            DefaultSetting();
        }
        public BindingEx(string path):base(path)
        {
            DefaultSetting();
        }
        public void DefaultSetting()
        {
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            Mode = BindingMode.TwoWay;
        }
        void OnChange()
        {
            // Lang is refreshed from the flag on each new Path2 value; setting the same value
            // again skips this.
            Lang = StartupBase.M_LAN;
            if (!string.IsNullOrEmpty(Lang) && Lang.Equals("E") && !string.IsNullOrEmpty(path2)) Path = new PropertyPath(path2);
        }
    }
}
