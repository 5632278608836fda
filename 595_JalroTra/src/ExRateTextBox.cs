/*
 * Numeric editor that keeps two rate values: RateF, which mirrors what is typed, and Rate, which
 * GetRate derives from RateF according to KindRate. Typed input flows from Value to
 * OnValueChanged, then to RateF, then through RateFPropertyChanged to Rate. An outside change to
 * RateF is copied into Value under the IsInternalValueChanged flag so that it does not loop back.
 * The mask follows Format through ConverterFormat, and on unload the editor drops its bindings and
 * handlers unless focus has moved into a tab control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Infragistics.Windows.Editors;
using JalroTra.ControlLib;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using System.Globalization;
using System.ComponentModel;
using System.Threading;
using Infragistics.Windows.Controls;

namespace JalroTra
{
    public class ExRateTextBox : XamNumericEditor
    {
        /// <summary>
        /// Set only around the write to Value in RateFPropertyChanged, so OnValueChanged can tell
        /// that write apart from user input and skip copying it back to RateF.
        /// </summary>
        private bool IsInternalValueChanged = false;
        #region *** Event ***
        /// <summary>
        /// Typed as object so a binding can supply int, decimal, text, null or DBNull; its change
        /// callback drives both Value and Rate.
        /// </summary>
        public static readonly DependencyProperty RateFProperty = DependencyProperty.Register("RateF", typeof(object), typeof(ExRateTextBox),
        new UIPropertyMetadata(null, RateFPropertyChanged));

        public object RateF
        {
            get { return (object)GetValue(RateFProperty); }
            set
            {
                base.SetValue(RateFProperty, value);
            }
        }
        private static void RateFPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExRateTextBox ratefrmt = sender as ExRateTextBox;
            decimal value = 0;
            // Null and DBNull give 0. A boxed int or decimal is unboxed directly. Any other type
            // fails the decimal unbox and falls back to parsing its text, so a double 1.5 becomes
            // 1.5, while text that does not parse leaves 0.
            if (args.NewValue != null && args.NewValue != DBNull.Value)
            {
                try
                {
                    Type NewValueTypes = args.NewValue.GetType();
                    if (NewValueTypes == typeof(int))
                        value = (int)args.NewValue;
                    else
                        value = (decimal)args.NewValue;
                }
                catch (Exception)
                {
                    decimal.TryParse(args.NewValue.ToString(), out value);
                }
            }
            ratefrmt.IsInternalValueChanged = true;
            ratefrmt.Value = value;
            ratefrmt.IsInternalValueChanged = false;
            // A read-only editor still shows the new value but keeps its current Rate.
            if (ratefrmt.IsReadOnly)
                return;

            ratefrmt.Rate = ExRateTextBox.GetRate(value, ratefrmt.KindRate);

        }

        public static readonly DependencyProperty RateProperty = DependencyProperty.Register("Rate", typeof(object), typeof(ExRateTextBox),
        new UIPropertyMetadata((PropertyChangedCallback)null));

        public object Rate
        {
            get { return (object)GetValue(RateProperty); }
            set
            {
                base.SetValue(RateProperty, value);
            }
        }

        /// <summary>
        /// The default of 1 makes Rate equal RateF; any other kind makes Rate the rounded
        /// reciprocal.
        /// </summary>
        public static readonly DependencyProperty KindRateProperty = DependencyProperty.Register("KindRate", typeof(int), typeof(ExRateTextBox),
        new UIPropertyMetadata(1, KindRateFPropertyChanged));

        public int KindRate
       {
            get { return (int)GetValue(KindRateProperty); }
            set
            {
                base.SetValue(KindRateProperty, value);
            }
        }

        /// <summary>
        /// Recomputes Rate from the current RateF when the kind changes, converting RateF by the
        /// same rules as RateFPropertyChanged, but leaves a read-only editor untouched.
        /// </summary>
        private static void KindRateFPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExRateTextBox ratefrmt = sender as ExRateTextBox;
            if (ratefrmt.IsReadOnly)
                return;
            decimal value = 0;

            if (ratefrmt.RateF != null && ratefrmt.RateF != DBNull.Value)
            {
                try
                {
                    Type NewValueTypes = ratefrmt.RateF.GetType();
                    if (NewValueTypes == typeof(int))
                        value = (int)ratefrmt.RateF;
                    else
                        value = (decimal)ratefrmt.RateF;
                }
                catch (Exception)
                {
                    decimal.TryParse(ratefrmt.RateF.ToString(), out value);
                }
            }
            ratefrmt.Rate = ExRateTextBox.GetRate(value, (int)args.NewValue);
        }
        #endregion

        #region *** Constructor ***
        public ExRateTextBox()
        {
            // In the designer the control keeps the base editor's defaults and attaches no
            // handlers.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            // A cloned culture is writable, so the separator properties change only this editor's
            // format and not the thread's culture.
            FormatProvider = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            Mask = "{double:-18.2}";
            PromptChar = ' ';

            this.Unloaded += new RoutedEventHandler(ExRateTextBox_Unloaded);
            GotFocus += new RoutedEventHandler(ExRateTextBox_GotFocus);


            // This one-way binding replaces the mask set above with one converted from Format;
            // while Format is empty, the converter yields the same -18.2 mask.
            ConverterFormat oConverter = new ConverterFormat();
            Binding bndFormatMask = new Binding("Format");
            bndFormatMask.Source = this;
            bndFormatMask.Mode = BindingMode.OneWay;
            bndFormatMask.Converter = oConverter;
            this.SetBinding(XamMaskedEditor.MaskProperty, bndFormatMask);
            ValueType = typeof(decimal);
            SpinIncrement = 0;
            // Hides the WPF validation adorner on this editor.
            System.Windows.Controls.Validation.SetErrorTemplate(this, null);

        }
        #endregion

        #region *** Event ***
        protected override void OnValueChanged(object previousValue, object currentValue)
        {
            base.OnValueChanged(previousValue, currentValue);
            // Only changes not raised by RateFPropertyChanged reach RateF, which then recomputes
            // Rate.
            if (!IsInternalValueChanged)
                RateF = currentValue;
        }

        private void ExRateTextBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Keyboard.FocusedElement != null)
            {
                // Clean-up is skipped when nothing has focus or focus is on a TabItemEx or inside
                // a XamTabControl. It is also skipped when ControlFunction.IsTabChanged returns
                // true for the owning grid, if the editor sits in a cell, or else for the editor
                // itself.
                if (!Keyboard.FocusedElement.GetType().Name.Equals("TabItemEx") &&
                    ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject, typeof(XamTabControl)) == null)
                {
                    CellValuePresenter cp = ControlFunction.GetCellValuePresenter(this);
                    if (cp != null)
                    {
                        if (ControlFunction.IsTabChanged(cp.DataPresenter))
                            return;
                    }
                    else
                    {
                        if (ControlFunction.IsTabChanged(this))
                            return;
                    }
                    try
                    {

                        // Clearing all bindings also removes the Mask binding set in the
                        // constructor; any failure is logged rather than rethrown.
                        Resources.Clear();
                        BindingOperations.ClearAllBindings(this);
                        Unloaded -= new RoutedEventHandler(ExRateTextBox_Unloaded);
                        GotFocus -= new RoutedEventHandler(ExRateTextBox_GotFocus);

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                }
            }
        }
        #endregion
        #region *** Internal Method ***
         /// <summary>
         /// Kind 1 returns the value unchanged. For other kinds, 0 and 1 come back as they are,
         /// which also avoids dividing by zero. Any other value gives 1/value rounded away from
         /// zero, using 2 digits unless StartupBase.SysObj is set. For example, with 2 digits, 3
         /// gives 0.33 and 8 gives 0.13, because 0.125 rounds up.
         /// </summary>
         public static decimal GetRate(decimal value, int kind)
        {
            if (kind == 1)
                return value;
            else
            {
                if (value == 0 || value == 1)
                    return value;
                int numround = 2;
                // The digit count comes from Sys.Var under the key shown; Math.Round accepts only
                // 0 to 28 digits.
                if (StartupBase.SysObj != null)
                {
                    object obj = Sys.Var["M_ROUND_TY_GIA"];
                    numround = Convert.ToInt16(Sys.Var["M_ROUND_TY_GIA"]);
                }
                decimal Result = Math.Round(1 / value, numround, MidpointRounding.AwayFromZero);
                return Result;
            }
        }
        #endregion




        /// <summary>
        /// OldValue captures nValue, which reads the derived Rate rather than the editor's Value.
        /// </summary>
        private void ExRateTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Value != null)
                OldValue = nValue;
        }
        private decimal oValue = 0;

        public decimal OldValue
        {
            get { return oValue; }
            set
            {
                oValue = value; 
            }
        }
        /// <summary>
        /// Rewrites the text from the committed Value before the base editor handles the loss of
        /// focus.
        /// </summary>
        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (Value != null)
                Text = Value.ToString();


            base.OnPreviewLostKeyboardFocus(e);

        }


        /// <summary>
        /// Escape is marked handled before the base editor sees it, so later handlers on the route
        /// that ignore handled events never receive it.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                e.Handled = true;

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Reads the derived Rate through nRate but writes the editor Value, which then flows on to
        /// RateF and Rate.
        /// </summary>
        public decimal nValue
        {
            get
            {
                return nRate;
            }
            set
            {
                Value = value;
            }
        }

        public decimal nRate
        {
            get
            {
                decimal ret = 0;
                // Null or DBNull gives 0, and a Rate that Convert.ToDecimal cannot convert also
                // gives 0 because the exception is swallowed.
                if (Rate == null || Rate == System.DBNull.Value)
                    return ret;
                try
                {
                    ret = Convert.ToDecimal(Rate);

                }
                catch (Exception)
                {
                }
                return ret;
            }
            set
            {
                Rate = value ;
            }
        }

        public decimal nRateF
        {
            get
            {
                decimal ret = 0;
                // Same rules as nRate, applied to RateF.
                if (RateF == null || RateF == System.DBNull.Value)
                    return ret;
                try
                {
                    ret = Convert.ToDecimal(RateF);

                }
                catch (Exception)
                {
                }
                return ret;
            }
            set
            {
                RateF = value;
            }
        }

        protected override void OnEditModeEnded(Infragistics.Windows.Editors.Events.EditModeEndedEventArgs args)
        {

            // Text cleared by the user is committed as 0, to the grid cell when the editor is
            // hosted in a CellValuePresenter and otherwise to Value, before the base ends edit
            // mode.
            if (string.IsNullOrEmpty(Text))
            {
                CellValuePresenter cp = ControlFunction.GetCellValuePresenter(this);
                if (cp != null)
                    cp.Value = 0;
                else
                    Value = 0;
            }
            base.OnEditModeEnded(args);
        }

        public string NumberGroupSeparator
        {
            get
            {
                return ((CultureInfo)FormatProvider).NumberFormat.NumberGroupSeparator;
            }

            set
            {
                // An empty group separator is stored as a single space.
                if (value.Equals(""))
                    value = " ";
                ((CultureInfo)FormatProvider).NumberFormat.NumberGroupSeparator = value;
            }
        }

        public string NumberDecimalSeparator
        {
            get
            {
                return ((CultureInfo)FormatProvider).NumberFormat.NumberDecimalSeparator;
            }

            set
            {
                // An empty decimal separator is rejected.
                if (value.Equals(""))
                    throw new ArgumentNullException("The value cannot empty.", new Exception());
                ((CultureInfo)FormatProvider).NumberFormat.NumberDecimalSeparator = value;
            }
        }

    }

    /// <summary>
    /// Passes values through unchanged in both directions.
    /// </summary>
    public class ConverterValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType,
                  object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>
    /// Turns a number format string into an editor mask whose decimal count matches the characters
    /// after the format's first point.
    /// </summary>
    public class ConverterFormat : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string Format = "{double:-18.2}";
            if (value != null && value != DependencyProperty.UnsetValue)
            {
                string strValue = value.ToString();
                string strFormat = "";
                // Only the section before the first ';' counts. For example,
                // "#,##0.000;(#,##0.000)" keeps "#,##0.000", whose point at index 5 leaves 3
                // characters, giving {double:-18.3}.
                if (strValue.Contains(";"))
                {
                    strFormat = strValue.Split(';')[0].Trim();
                }
                else
                {
                    strFormat = strValue.Trim();
                }
                // A format with no point gives 0 decimals; null, unset or blank input, or a point
                // that is first or last, keeps the -18.2 default.
                int PointIndex = strFormat.IndexOf('.');
                if (PointIndex > 0 && PointIndex < strFormat.Length-1 )
                {
                    Format = "{double:-18.";
                    Format += strFormat.Substring(PointIndex + 1).Length.ToString();
                    Format += "}";
                }
                else if (!string.IsNullOrEmpty(strFormat.Trim()) && PointIndex==-1)
                {
                    Format = "{double:-18.0}";
                }
            }
            return Format;
        }

        public object ConvertBack(object value, Type targetType,
                  object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
