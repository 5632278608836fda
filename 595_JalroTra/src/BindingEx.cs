/*
 * Supplies binding helpers: a DependencyObject that carries one bool IsEditMode value, and a
 * Binding subclass that defaults to two-way updates on every property change and can swap its path
 * when Path2 is set under the language code "E".
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace JalroTra
{
    public class EditModeBindingObject : DependencyObject
    {
        public bool IsEditMode
        {
            get { return (bool)GetValue(IsEditModeProperty); }
            set { SetValue(IsEditModeProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so IsEditMode starts as false.
        /// </summary>
        public static DependencyProperty IsEditModeProperty =
            DependencyProperty.Register("IsEditMode", typeof(bool), typeof(EditModeBindingObject));
    }

    public class BindingEx : Binding
    {
        private string path2;
        public string Path2
        {
            get { return path2; }
            set
            {
                if (path2 == value) return;
                path2 = value;
                OnChange();
            }
        }

        private string lang;
        public string Lang
        {
            get { return lang; }
            set { lang = value; }
        }

        public BindingEx()
        {
            DefaultSetting();
        }
        public BindingEx(string path)
            : base(path)
        {
            DefaultSetting();
        }

        public void DefaultSetting()
        {
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            Mode = BindingMode.TwoWay;
        }

        private void OnChange()
        {
            this.Lang = StartupBase.M_LAN;
            // This runs only when Path2 changes. For example, BindingEx("ColA") with Path2 =
            // "ColB" binds to ColB while M_LAN is "E" and otherwise stays on ColA.
            if (!string.IsNullOrEmpty(Lang) && Lang.Equals("E") && !string.IsNullOrEmpty(path2)) Path = new PropertyPath(path2);
        }
    }
}
