/*
 * Numeric editor for an exchange rate that keeps three values in step: the displayed Value, the
 * externally bound RateF, and Rate, which GetRate derives from RateF and KindRate. A change to
 * RateF sets Value and recomputes Rate. A user edit to Value is written back into RateF, which
 * then runs the same path. A change to KindRate recomputes Rate from RateF. The mask's decimal
 * places follow the Format property through ConverterFormat, and bindings and handlers are dropped
 * on unload under certain focus conditions.
 */
using System;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using System.Globalization;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using DalnoLio.ControlLib;

namespace DalnoLio
{
    public class ExRateTextBox : XamNumericEditor
    {
        /// <summary>
        /// Set while RateF or Value is being written from inside the control, so the other change
        /// handler returns early instead of echoing the value back.
        /// </summary>
        private Boolean IsInternalValueChanged = false;
        private decimal oValue = 0;
        public decimal OldValue { get { return oValue; } set { oValue = value; } }

        // DataPresenter Control의 Data Binding시 사용되는 속성임. 외부에서는 이 RateF만 Data Binding시 사용해야 함.
        public static readonly DependencyProperty RateFProperty = DependencyProperty.Register("RateF", typeof(object), typeof(ExRateTextBox), new UIPropertyMetadata(null, new PropertyChangedCallback(RateFPropertyChanged)));
        public object RateF
        {
            get { return (object)GetValue(RateFProperty); }
            set { SetValue(RateFProperty, value); }
        }
        
        private static void RateFPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExRateTextBox nt = sender as ExRateTextBox;
            if (nt.IsInternalValueChanged)   // 내부 값이 변경 되는 경우(즉 RateF가 변경되는 경우는 값을 갱신시키지 않는다.)
                return;
            nt.IsInternalValueChanged = true;

            // Editor로 사용될 경우의 값의 표시
            if (nt.IsReadOnly == true)
            {
                // A read-only editor shows RateF exactly as given, with no decimal conversion, and
                // leaves Rate unchanged.
                nt.Value = args.NewValue;
                nt.IsInternalValueChanged = false;
                return;
            }

            decimal newValue = 0m;
            if (args.NewValue != null && args.NewValue != DBNull.Value)
            {                
                try
                {
                    // An int is widened and anything else is unboxed as decimal. Other types, such
                    // as a boxed double, throw; the fallback then parses their text with the
                    // current culture, turning 1.5 into 1.5m, or leaves 0 when parsing fails.
                    Type t = args.NewValue.GetType();
                    if (t == typeof(int))
                        newValue = (int)args.NewValue;
                    else
                        newValue = (decimal)args.NewValue;
                }
                catch (Exception)
                {
                    decimal.TryParse(args.NewValue.ToString(), out newValue);
                }
            }

            // Assigning Value re-enters OnValueChanged, which returns at once because the flag is
            // still set.
            nt.Value = newValue;
            nt.Rate = GetRate(newValue, nt.KindRate);

            nt.IsInternalValueChanged = false;
        }

        // DataPresenter Control의 Data Binding시 사용되는 속성임. 외부에서는 이 Rate원본값을 받아와서 사용.
        public static readonly DependencyProperty RateProperty = DependencyProperty.Register("Rate", typeof(object), typeof(ExRateTextBox), new UIPropertyMetadata(null));
        public object Rate
        {
            get { return (object)GetValue(RateProperty); }
            set { SetValue(RateProperty, value); }
        }

        public static readonly DependencyProperty KindRateProperty = DependencyProperty.Register("KindRate", typeof(int), typeof(ExRateTextBox), new UIPropertyMetadata(1, new PropertyChangedCallback(KindRateFPropertyChanged)));
        public int KindRate
        {
            get { return (int)GetValue(KindRateProperty); }
            set { SetValue(KindRateProperty, value); }
        }

        /// <summary>
        /// Read-only editors skip the recalculation. Otherwise RateF is converted as in
        /// RateFPropertyChanged, and Rate is recomputed with the new kind.
        /// </summary>
        private static void KindRateFPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExRateTextBox nt = sender as ExRateTextBox;
            if (nt.IsReadOnly == true)
                return;

            decimal newValue = 0m;
            if (nt.RateF != null && nt.RateF != DBNull.Value)
            {
                try
                {
                    Type t = nt.RateF.GetType();
                    if (t == typeof(int))
                        newValue = (int)nt.RateF;
                    else
                        newValue = (decimal)nt.RateF;
                }
                catch (Exception)
                {
                    decimal.TryParse(nt.RateF.ToString(), out newValue);
                }
            }            
            nt.Rate = GetRate(newValue, (int)args.NewValue);
        }

        public ExRateTextBox()
        {            
            // In design mode nothing below runs, so no mask, binding or handlers are set up.
            if (DesignerProperties.GetIsInDesignMode(this) == true )
                return;

            // A clone is used because the separator setters below modify this culture's
            // NumberFormat; a cloned CultureInfo is writable and leaves the thread's culture
            // untouched.
            FormatProvider = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            Mask = "{double:-18.2}";
            PromptChar = ' ';

            Unloaded += new RoutedEventHandler(ExRateTextBox_Unloaded);
            GotFocus += new RoutedEventHandler(ExRateTextBox_GotFocus);

            ConverterFormat converter = new ConverterFormat();

            Binding binding = new Binding("Format");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;  // 변화가 올 때 마다 Mask를 다시 확인
            binding.Converter = converter;
            SetBinding(Infragistics.Windows.Editors.XamMaskedEditor.MaskProperty, binding);

            ValueType = typeof(decimal);
            SpinIncrement = 0;
                        
            // Wpf의 Validation Adorner가 Error를 표시하는 것을 막기 위해서
            Validation.SetErrorTemplate(this, null);            
        }

        protected override void OnValueChanged(object previousValue, object currentValue)
        {
            base.OnValueChanged(previousValue, currentValue);
            if (IsInternalValueChanged)
                return;
            // When the editor is editable, the flag stays false, so setting RateF runs
            // RateFPropertyChanged, which normalises Value to decimal and recomputes Rate. When it
            // is read-only, RateF takes the value without that step.
            IsInternalValueChanged = IsReadOnly;    // Read Only 일 경우만 내부 값이 변경될 수 있도록 함
           
            RateF = currentValue;   // 외부변수에 Data Binding이 되어 있을 수 있으므로 이 속성을 변경시켜서 링크된 변수에 값이 반영되도록함.

            IsInternalValueChanged = false;
        }

        void ExRateTextBox_Unloaded(object sender, RoutedEventArgs e)
        {
            // Cleanup runs only when the focused element is not a TabItemEx and is not inside a
            // XamTabControl. ControlFunction.IsTabChanged must also report false, for the cell's
            // DataPresenter or, outside a cell, for this editor.
            if (Keyboard.FocusedElement != null && Keyboard.FocusedElement.GetType().Name.Equals("TabItemEx") != true && ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject, typeof(Infragistics.Windows.Controls.XamTabControl)) == null)
            {
                if (ControlFunction.GetCellValuePresenter(this) is CellValuePresenter cvp)
                {
                    if (ControlFunction.IsTabChanged(cvp.DataPresenter) == true)
                        return;
                }
                else
                {
                    if (ControlFunction.IsTabChanged(this) == true)
                        return;
                }

                try
                {
                    Resources.Clear();
                    // Clearing all bindings also removes the Format-to-Mask binding set in the
                    // constructor and any external RateF binding.
                    BindingOperations.ClearAllBindings(this);
                    Unloaded -= ExRateTextBox_Unloaded;
                    GotFocus -= ExRateTextBox_GotFocus;
                }
                catch (Exception ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                }
            }
        }

        /// <summary>
        /// Kind 1 returns the value unchanged. Any other kind returns the reciprocal rounded away
        /// from zero to Sys.Var.M_ROUND_TY_GIA places, except that 0 and 1 come back unchanged.
        /// With 4 places, 3 gives 0.3333 and 0.5 gives 2.
        /// </summary>
        public static decimal GetRate(decimal value, int kind)
        {
            //내수(1 == 내수), 수출(0 == 수출)
            if (kind == 1)
                return value;

            if (value == 0 || value == 1)
                return value;

            int round = Sys.Var.M_ROUND_TY_GIA;
            decimal convertvalue = Math.Round(1 / value, round, MidpointRounding.AwayFromZero);

            return convertvalue;
        }

        void ExRateTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The snapshot is taken from nValue, which reads Rate, not Value.
            if (Value != null)
                OldValue = nValue;
        }

        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Mask가 바뀌려 할 때 실제 Value값으로 Text를 변경(변경하지 않으면 실제 값과 Text값이 불일치함) 
            if (Value != null)
                Text = Value.ToString();

            base.OnPreviewLostKeyboardFocus(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Any other key has Handled reset to false before the base handler runs.
            e.Handled = e.Key == Key.Escape; //이 키에 대해서는 처리하지 않도록 함.
            base.OnKeyDown(e);
        }

        // for External
        public decimal nValue { get { return nRate; } set { Value = value; } }
        /// <summary>
        /// Converts Rate with Convert.ToDecimal and returns 0 for null, DBNull or a value that
        /// cannot be converted. The setter stores the decimal in Rate directly, without GetRate.
        /// </summary>
        public decimal nRate
        {
            get
            {
                decimal rate = 0m;
                if (Rate == null || Rate == DBNull.Value)
                    return rate;
                try
                {
                    rate = Convert.ToDecimal(Rate);
                }
                catch (Exception)
                {
                }
                return rate;
            }
            set
            {
                Rate = value;
            }
        }

        /// <summary>
        /// Same conversion for RateF; setting it goes through RateFPropertyChanged like any
        /// external change.
        /// </summary>
        public decimal nRateF
        {
            get
            {
                decimal rate = 0m;
                if (RateF == null || RateF == DBNull.Value)
                    return rate;
                try
                {
                    rate = Convert.ToDecimal(RateF);
                }
                catch (Exception)
                {
                }
                return rate;
            }
            set
            {
                RateF = value;
            }
        }

        // 값을 입력하지 않거나 잘못된 값을 입력했을 때 '0'이 할당되게 함
        protected override void OnEditModeEnded(EditModeEndedEventArgs args)
        {
            // Inside a grid cell the zero goes to the cell's CellValuePresenter so the record
            // receives it; otherwise it goes to the editor's own Value.
            if (string.IsNullOrEmpty(this.Text))
            {
                if(ControlFunction.GetCellValuePresenter(this) is CellValuePresenter cvp)
                    cvp.Value = 0;
                else
                    this.Value = 0;
            }
            base.OnEditModeEnded(args);
        }

        public string NumberGroupSeparator
        {
            get { return (FormatProvider as CultureInfo).NumberFormat.NumberGroupSeparator; }
            set
            {
                // An empty group separator is stored as a single space. Both setters change the
                // CultureInfo assigned in the constructor.
                if (value.Equals(""))
                    value = " ";
                (FormatProvider as CultureInfo).NumberFormat.NumberGroupSeparator = value;
            }
        }
        public string NumberDecimalSeparator
        {
            get { return (FormatProvider as CultureInfo).NumberFormat.NumberDecimalSeparator; }
            set
            {
                if (value.Equals(""))
                    throw new ArgumentNullException("The value cannot empty.", new Exception());
                (FormatProvider as CultureInfo).NumberFormat.NumberDecimalSeparator = value;
            }
        }
    }
}
