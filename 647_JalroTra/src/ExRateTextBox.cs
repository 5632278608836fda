/*
 * Numeric editor for an exchange rate that keeps two values, RateF as entered and Rate as derived,
 * with KindRate choosing how CalculateRate links them. A change to RateF, Rate or KindRate reruns
 * CalculateRate. On load the control either copies the RateF or Value binding onto its editor
 * Value, or inside a grid cell binds RateF to its own Value, each time through ConverterValue. The
 * mask follows the control's Format property through ConverterFormat. Unloaded removes bindings
 * and handlers unless focus shows a tab switch.
 */
using System;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using JalroTra.ControlLib;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Threading;
using DataGridHeadersVisibility = JalroTra.ControlLib.DataGridHeadersVisibility;
using Binding = System.Windows.Data.Binding;
using DataGridCell = JalroTra.ControlLib.DataGridCell;
using MessageBoxResult = JalroTra.ControlLib.MessageBoxResult;
using Keys = System.Windows.Forms.Keys;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using System.ComponentModel;

namespace JalroTra
{
    public class ExRateTextBox : XamNumericEditor
    {
        /// <summary>
        /// Rate as entered; every change reruns CalculateRate, which may rewrite Rate.
        /// </summary>
        public object RateF
        {
            get { return (object)GetValue(RateFProperty); }
            set { SetValue(RateFProperty, value); }
        }

        /// <summary>
        /// Also used as the KindRate callback, so a change of either the entered rate or the kind
        /// recomputes Rate.
        /// </summary>
        private static void RateFPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExRateTextBox t = sender as ExRateTextBox;
            t.CalculateRate();
        }


        /// <summary>
        /// Derived rate; with KindRate 2 it holds the rounded inverse of RateF, otherwise a copy of
        /// it.
        /// </summary>
        public object Rate
        {
            get { return (object)GetValue(RateProperty); }
            set { SetValue(RateProperty, value); }
        }

        private static void RatePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExRateTextBox me = sender as ExRateTextBox;
            // A null or DBNull Rate is not kept: the old value is put back later at Background
            // priority, after this callback and CalculateRate have already run with the empty
            // value.
            if (args.NewValue == null || args.NewValue == DBNull.Value)
            {
                me.Dispatcher.BeginInvoke(DispatcherPriority.Background, (System.Threading.ThreadStart)delegate { me.Rate = args.OldValue; });
            }
            me.CalculateRate();
        }

        /// <summary>
        /// Chooses the rule in CalculateRate: 1 mirrors RateF, 2 inverts it, any other value copies
        /// RateF only when it is present.
        /// </summary>
        public int KindRate
        {
            get { return (int)GetValue(KindRateProperty); }
            set { SetValue(KindRateProperty, value); }
        }
        public ExRateTextBox()
        {
            // In the designer nothing below runs, so no culture copy, mask, handlers or Mask
            // binding are set.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            // Cloning gives a writable copy of the thread culture, which the separator setters
            // below change without touching the thread's own culture.
            FormatProvider = (System.Globalization.CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            // Initial two-decimal mask; the binding set below then drives Mask from Format.
            Mask = "{double:-14.2}";
            PromptChar = ' ';

            Loaded += ExRateTextBox_Loaded;
            Unloaded += ExRateTextBox_Unloaded;
            GotFocus += ExRateTextBox_GotFocus;

            ConverterFormat converter = new ConverterFormat();
            Binding myBinding = new Binding("Format");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.OneWay;
            myBinding.Converter = converter;
            SetBinding(MaskProperty, myBinding);
            // Values are typed as decimal, matching the decimal conversions in CalculateRate and
            // nValue.
            ValueType = typeof(decimal);
            SpinIncrement = 0;
        }

        private void ExRateTextBox_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Teardown is skipped when nothing has focus, when focus is on an element of type
            // TabItemEx or inside a XamTabControl, or when a tab change is detected, treating the
            // unload as a tab switch rather than a removal.
            if (Keyboard.FocusedElement == null || Keyboard.FocusedElement.GetType().Name.Equals("TabItemEx")
                || ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject, typeof(XamTabControl)) != null)
            {
                return;
            }
            // Inside a grid cell the tab check runs on the owning data presenter, otherwise on the
            // control itself.
            CellValuePresenter cellPresenter = ControlFunction.GetCellValuePresenter(this);
            if (cellPresenter != null)
            {
                if (ControlFunction.IsTabChanged(cellPresenter.DataPresenter))
                {
                    return;
                }
            }
            else
            {
                if (ControlFunction.IsTabChanged(this))
                {
                    return;
                }
            }

            try
            {
                // Clears resources, every binding including the Mask binding from the constructor,
                // and all three handlers; once Loaded is detached, a later load does not rebind.
                Resources.Clear();
                BindingOperations.ClearAllBindings(this);
                Loaded -= ExRateTextBox_Loaded;
                Unloaded -= ExRateTextBox_Unloaded;
                GotFocus -= ExRateTextBox_GotFocus;
            }
            catch (Exception x)
            {
                SmErrorLib.ErrorLog.CatchMessage(x);
            }
        }


        public void CalculateRate()
        {
            // KindRate 1: Rate mirrors RateF, null included.
            if (KindRate == 1)
            {
                if (Rate != RateF)
                {
                    Rate = RateF;
                }
            }
            else if (KindRate == 2 && RateF != null && RateF != DBNull.Value)
            {
                decimal dRateF = Convert.ToDecimal(RateF);
                int Round = 2;
                // Decimal places for the inverse come from system variable M_ROUND_TY_GIA when a
                // system object exists, else 2.
                if (StartupBase.SysObj != null)
                {
                    Round = Convert.ToInt16(Sys.Var["M_ROUND_TY_GIA"]);
                }

                if (dRateF != 0)
                {
                    // With Round 2: RateF 4 gives 0.25, RateF 3 gives 0.333... rounded to 0.33,
                    // and RateF 8 gives the midpoint 0.125, which rounds away from zero to 0.13.
                    decimal nRate = Math.Round(1 / dRateF, Round, MidpointRounding.AwayFromZero);

                    // Rate is written only when it is missing or numerically different from the
                    // new inverse.
                    if (Rate == null || Rate == DBNull.Value)
                    {
                        Rate = nRate;
                    }
                    else
                    {
                        if (nRate != Convert.ToDecimal(Rate))
                        {
                            Rate = nRate;
                        }
                    }

                }
                else
                {
                    // A zero RateF has no inverse, so Rate is set to 0 unless it already is 0.
                    if (Rate == null || Rate == DBNull.Value)
                    {
                        decimal nRate2 = 0;
                        Rate = nRate2;
                    }
                    else
                    {
                        if (Convert.ToDecimal(Rate) != 0)
                        {
                            decimal nRate3 = 0;
                            Rate = nRate3;
                        }
                    }
                }
            }
            else
            {
                // Other kinds copy RateF, but a missing RateF leaves Rate as it is.
                if (Rate != RateF && RateF != null && RateF != DBNull.Value)
                {
                    Rate = RateF;
                }
            }
        }

        private void ExRateTextBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // OldValue is taken from nValue, which parses Rate rather than the editor's Value.
            if (Value != null)
            {
                OldValue = nValue;
            }
        }

        private decimal oValue;
        public decimal OldValue
        {
            get { return oValue; }
            set { oValue = value; }
        }

        private void ExRateTextBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Any exception in the rebinding below is swallowed, and no later step runs after the
            // one that failed.
            try
            {
                ConverterValue converter = new ConverterValue();
                // When RateF is bound, its binding is copied by a XAML save-and-load round trip
                // and applied to Value, so the editor shows the same source as RateF; the copy is
                // cast to BindingEx.
                BindingExpression bx = BindingOperations.GetBindingExpression(this, RateFProperty);
                if (bx != null)
                {
                    string strXaml = System.Windows.Markup.XamlWriter.Save(bx.ParentBinding);
                    System.IO.StringReader stringReader = new System.IO.StringReader(strXaml);
                    System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stringReader);
                    BindingEx oBinding = (BindingEx)System.Windows.Markup.XamlReader.Load(xmlReader);
                    oBinding.Converter = converter;
                    SetBinding(ValueEditor.ValueProperty, oBinding);
                }
                else
                {
                    CellValuePresenter cellPresenter = ControlFunction.GetCellValuePresenter(this);
                    if (cellPresenter != null)
                    {
                        // In a grid cell with Rate bound, RateF is bound to this control's own
                        // Value instead, so edits feed CalculateRate.
                        bx = BindingOperations.GetBindingExpression(this, RateProperty);
                        if (bx != null)
                        {
                            BindingEx oBinding = new BindingEx("Value");
                            oBinding.Source = this;
                            oBinding.Converter = converter;
                            SetBinding(RateFProperty, oBinding);
                        }
                    }
                    else
                    {
                        // Outside a grid and with RateF unbound, the existing Value binding is
                        // copied the same way and reapplied with the pass-through converter
                        // replacing its own.
                        bx = BindingOperations.GetBindingExpression(this, ValueEditor.ValueProperty);
                        if (bx != null)
                        {
                            string strXaml = System.Windows.Markup.XamlWriter.Save(bx.ParentBinding);
                            System.IO.StringReader stringReader = new System.IO.StringReader(strXaml);
                            System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stringReader);
                            BindingEx oBinding = (BindingEx)System.Windows.Markup.XamlReader.Load(xmlReader);
                            oBinding.Converter = converter;
                            SetBinding(ValueEditor.ValueProperty, oBinding);
                        }
                    }
                }
            }
            catch
            {

            }
        }



        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (Value != null)
            {
                // Writes the current Value's string into Text before focus leaves.
                Text = Value.ToString();
            }
            base.OnPreviewLostKeyboardFocus(e);
        }



        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Handled is set to true for Escape and to false for every other key before the base
            // handler runs.
            e.Handled = (e.Key == Key.Escape);
            base.OnKeyDown(e);
        }


        /// <summary>
        /// Rate parsed as decimal; null or unparsable text gives 0. The setter writes Value, not
        /// Rate.
        /// </summary>
        public decimal nValue
        {
            get
            {
                decimal output = 0;
                if (Rate != null)
                {
                    decimal.TryParse(Rate.ToString(), out output);
                }
                return output;
            }
            set
            {
                Value = value;
            }
        }

        protected override void OnEditModeEnded(Infragistics.Windows.Editors.Events.EditModeEndedEventArgs args)
        {
            // Empty text at the end of editing commits 0, to the grid cell when inside one, else
            // to Value.
            if (string.IsNullOrEmpty(Text))
            {
                CellValuePresenter cellPresenter = ControlFunction.GetCellValuePresenter(this);
                if (cellPresenter != null)
                {
                    cellPresenter.Value = 0;
                }
                else
                {
                    Value = 0;
                }
            }
            base.OnEditModeEnded(args);
        }

        public String NumberGroupSeparator
        {
            get { return (FormatProvider as System.Globalization.CultureInfo).NumberFormat.NumberGroupSeparator; }
            set
            {
                // An empty group separator is stored as a single space.
                if (value.Equals(""))
                {
                    value = " ";
                }
                (FormatProvider as System.Globalization.CultureInfo).NumberFormat.NumberGroupSeparator = value;
            }
        }
        public String NumberDecimalSeparator
        {
            get { return (FormatProvider as System.Globalization.CultureInfo).NumberFormat.NumberDecimalSeparator; }
            set
            {
                // An empty decimal separator is rejected with ArgumentNullException.
                if (value.Equals(""))
                {
                    throw new ArgumentNullException("The value cannot empty.", new Exception());
                }
                (FormatProvider as System.Globalization.CultureInfo).NumberFormat.NumberDecimalSeparator = value;
            }
        }


        public static readonly DependencyProperty RateFProperty =
            DependencyProperty.Register("RateF", typeof(Object),
            typeof(ExRateTextBox), new UIPropertyMetadata((object)null, RateFPropertyChanged));

        public static readonly DependencyProperty RateProperty =
            DependencyProperty.Register("Rate", typeof(Object),
            typeof(ExRateTextBox), new UIPropertyMetadata((object)null, RatePropertyChanged));

        /// <summary>
        /// Defaults to 1, so a fresh control mirrors RateF into Rate.
        /// </summary>
        public static readonly DependencyProperty KindRateProperty =
            DependencyProperty.Register("KindRate", typeof(Int32),
            typeof(ExRateTextBox), new UIPropertyMetadata((Int32)1, RateFPropertyChanged));


    }
}
