using Infragistics.Windows.Editors;

namespace Gldmkc
{
    /// <summary>
    /// Check editor of the tag column in the job pick list: the value in force is kept in the
    /// static CurrentValue so Escape can put it back; a change is taken into it only when the
    /// caller has set AllowValueChange just before (Space, Ctrl+A, Ctrl+U).
    /// </summary>
    public class CustomCheckBox : XamCheckEditor
    {
        public static bool AllowValueChange { get; set; }
        public static object CurrentValue { get; set; }

        public CustomCheckBox()
        {
            CurrentValue = Value;
        }

        protected override void OnValueChanged(object previousValue, object currentValue)
        {
            if (AllowValueChange)
                CurrentValue = currentValue;
            AllowValueChange = false;
            base.OnValueChanged(previousValue, currentValue);
        }
    }
}
