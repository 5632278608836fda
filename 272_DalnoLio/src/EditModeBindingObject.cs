/*
 * DependencyObject holding one bindable Boolean, IsEditMode, so it can act as a binding source or
 * target; registered without metadata, it starts false.
 */
using System;
using System.Windows;

namespace DalnoLio
{
    public class EditModeBindingObject : DependencyObject
    {
        public static DependencyProperty IsEditModeProperty = DependencyProperty.Register("IsEditMode", typeof(Boolean), typeof(EditModeBindingObject));
        public Boolean IsEditMode
        {
            get { return (Boolean)GetValue(IsEditModeProperty); }
            set { SetValue(IsEditModeProperty, value); }
        }
    }
}
