/*
 * Defines an Infragistics summary calculator that ignores the records it is given and reports a
 * value set from outside, optionally reshaped by a sign rule. It also keeps lazily created shared
 * instances. BeginCalculation and Aggregate do nothing, so the result of EndCalculation depends
 * only on Value and ValueOption.
 */
using Infragistics.Windows.DataPresenter;
using System;
using System.Diagnostics;

namespace JalroTra
{
    public class ValueSummaryCalculator : SummaryCalculator
    {
        private object _value;
        private NegativeSumType _valueOption;

        public ValueSummaryCalculator()
        {
        }

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override string Name
        {
            get
            {
                return "ValueSummaryCalculator";
            }
        }

        public override string DisplayName
        {
            get
            {
                return "Value";
            }
        }

        /// <summary>
        /// Accepts every column type, because the record data is never read.
        /// </summary>
        public override bool CanProcessDataType(Type dataType)
        {
            return true;
        }

        public override void BeginCalculation(SummaryResult summaryResult)
        {
        }

        public override object EndCalculation(SummaryResult summaryResult)
        {
            // Value is returned untouched for option None, for a null or non-decimal Value (parsed
            // with current culture rules), and for any option not listed below. Otherwise the
            // result is a decimal. For example, with Value -12.5, ABS, NegativeAndInverse and
            // Inverse give 12.5, Negative gives -12.5, and Positive gives 0.
            if (ValueOption == NegativeSumType.None) return this.Value;
            
            decimal value;
            if (Value == null || !decimal.TryParse(Value.ToString(), out value)) return this.Value;
            
            try
            {
                switch (ValueOption)
                {
                    case  NegativeSumType.ABS:
                        return Math.Abs(value);
                    case NegativeSumType.Negative:
                        return (value < 0) ? value : 0;
                    case NegativeSumType.NegativeAndInverse:
                        return (value < 0) ? -value : 0;
                    case NegativeSumType.Positive:
                        return (value > 0) ? value : 0;
                    case NegativeSumType.Inverse:
                        return -value;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
            return this.Value;
        }

        public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
        {
        }

        public override string Description
        {
            get
            {
                return "Value display only";
            }
        }

        public NegativeSumType ValueOption
        {
            get { return _valueOption; }
            set { _valueOption = value; }
        }
    }

    /// <summary>
    /// Each accessor creates its instance on first use and returns that same instance afterwards. A
    /// Value or ValueOption set on it is therefore seen by every later caller.
    /// </summary>
    public static class CustomCalculator
    {
        private static ValueSummaryCalculator _valueCalculator;
        public static ValueSummaryCalculator Value
        {
            get
            {
                if (null == _valueCalculator) _valueCalculator = new ValueSummaryCalculator();
                return _valueCalculator;
            }
        }

        private static NegativeSumSummaryCalculator _negativeCalculator;
        public static NegativeSumSummaryCalculator Negative
        {
            get
            {
                if (null == _negativeCalculator) _negativeCalculator = new NegativeSumSummaryCalculator();
                return _negativeCalculator;
            }
        }
    }
}
