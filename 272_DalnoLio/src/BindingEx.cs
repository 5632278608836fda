/*
 * Defines a Binding subclass that starts as two-way and updates its source on every property
 * change, and that can swap its path to Path2 when StartupBase.M_LAN is "E". It also defines a
 * dependency object that carries a bool Value and a string Text. Only setting Path2 to a new value
 * runs the language check that may replace Path.
 */
using System;
using Infragistics.Windows.Editors;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using SmErrorLib;

namespace DalnoLio
{
    /// <summary>
    /// EN : Kế thừa Binding, đảm bảo Binding Outgoing update
    /// VN : Kế thừa Binding, đảm bảo Binding Outgoing update
    /// </summary>
    public class BindingEx : Binding
    {
        private string path2;

        public string Path2
        {
            get { return path2; } 
            set
            {
                // Assigning the same string again returns early, so OnChange and its Path swap run
                // only on a real change.
                if (path2 == value)
                    return;

                path2 = value;
                OnChange();
            }
        }

        public string Lang { get; set; }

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
            // Lang is overwritten from StartupBase.M_LAN here, so a value set earlier through the
            // property is lost. Path is replaced only when that value is exactly "E" and Path2 is
            // non-empty; otherwise the constructor's path stays.
            Lang = StartupBase.M_LAN;
            if (!string.IsNullOrEmpty(Lang) && Lang.Equals("E") && !string.IsNullOrEmpty(path2))
                Path = new PropertyPath(path2);
        }
    }

    public class CodeValueBindingObject : DependencyObject
    {
        /// <summary>
        /// The field is named ValueTmp but registers the property "Value". With no metadata given,
        /// Value defaults to false.
        /// </summary>
        public static DependencyProperty ValueTmp =
        DependencyProperty.Register("Value", typeof(bool), typeof(CodeValueBindingObject));

        public bool Value
        {
            get { return (bool)GetValue(ValueTmp); }
            set { SetValue(ValueTmp, value); }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(CodeValueBindingObject), new UIPropertyMetadata(string.Empty));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
