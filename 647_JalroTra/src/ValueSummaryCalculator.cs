/*
 * Summary calculator that ignores the records and reports a preset Value, optionally reshaped by
 * ValueOption in the same ways as the negative sum calculator. BeginCalculation and Aggregate do
 * nothing, and CanProcessDataType accepts any type, so it can be attached to any field.
 */
using System;
using Infragistics.Windows.DataPresenter;

namespace JalroTra
{
    public class ValueSummaryCalculator : SummaryCalculator
    {
        public ValueSummaryCalculator()
            : base()
        {
        }
        /// <summary>
        /// Set by the caller before the summary is evaluated; it is returned unchanged when
        /// ValueOption is None or when it does not parse as a decimal.
        /// </summary>
        public object Value { get; set; }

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

        public override bool CanProcessDataType(Type dataType)
        {
            return true;
        }

        public override void BeginCalculation(SummaryResult summaryResult)
        { }

        public override object EndCalculation(SummaryResult summaryResult)
        {
            if (this.ValueOption == NegativeSumType.None) return this.Value;
            decimal value;
            // Parsing goes through ToString, so strings and numeric types both qualify. For
            // example, Value "-3" gives 3 under ABS and 0 under Positive, and the result is a
            // decimal rather than the original string.
            if (this.Value == null || !Decimal.TryParse(this.Value.ToString(), out value)) return this.Value;

            try
            {
                switch (this.ValueOption)
                {
                    case NegativeSumType.ABS:
                        return Math.Abs(value);
                    case NegativeSumType.Negative:
                        {
                            return value < 0 ? value : 0;
                        }
                    case NegativeSumType.NegativeAndInverse:
                        {
                            return value < 0 ? -value : 0;
                        }
                    case NegativeSumType.Positive:
                        {
                            return value > 0 ? value : 0;
                        }
                    case NegativeSumType.Inverse:
                        {
                            return -value;
                        }
                }
            }
            catch (Exception ex){ }

            // Reached for options the switch does not handle, or when anything in the switch
            // throws; it returns the original Value.
            return this.Value;
        }

        public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
        { }
        public override string Description
        {
            get
            {
                return "Value display only";
            }
        }
        public NegativeSumType ValueOption { get; set; }
    }
}
