// Stand-in for the Infragistics WPF DataPresenter library (InfragisticsWPF3.DataPresenter.v10.2),
// written for this project because the library is not available here.
// Summaries: definitions, calculators and the results computed over a record collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>Aggregates cell values: BeginCalculation, then Aggregate once per record, then EndCalculation gives the result.</summary>
    [TypeConverter(typeof(SummaryCalculatorConverter))]
    public abstract class SummaryCalculator
    {
        private static SummaryCalculator sum, count, average, minimum, maximum;

        public static SummaryCalculator Sum { get { return sum ?? (sum = new SumSummaryCalculator()); } }
        public static SummaryCalculator Count { get { return count ?? (count = new CountSummaryCalculator()); } }
        public static SummaryCalculator Average { get { return average ?? (average = new AverageSummaryCalculator()); } }
        public static SummaryCalculator Minimum { get { return minimum ?? (minimum = new ExtremeSummaryCalculator("Minimum", -1)); } }
        public static SummaryCalculator Maximum { get { return maximum ?? (maximum = new ExtremeSummaryCalculator("Maximum", 1)); } }

        internal static IEnumerable<SummaryCalculator> BuiltIn { get { return new[] { Sum, Count, Average, Minimum, Maximum }; } }

        public abstract void BeginCalculation(SummaryResult summaryResult);
        public abstract void Aggregate(object dataValue, SummaryResult summaryResult, Record record);
        public abstract object EndCalculation(SummaryResult summaryResult);
        public abstract bool CanProcessDataType(Type dataType);

        public virtual string Name { get { return GetType().Name; } }
        public virtual string DisplayName { get { return Name; } }
        public virtual string Description { get { return DisplayName; } }

        internal static bool IsEmpty(object v) { return v == null || v == DBNull.Value || (v is string && ((string)v).Trim().Length == 0); }

        internal static bool TryDecimal(object v, out decimal d)
        {
            d = 0;
            if (IsEmpty(v)) return false;
            if (v is string) return decimal.TryParse((string)v, NumberStyles.Any, CultureInfo.CurrentCulture, out d);
            try { d = Convert.ToDecimal(v, CultureInfo.CurrentCulture); return true; }
            catch (Exception) { return false; }
        }

        internal static bool IsNumeric(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t == typeof(decimal) || t == typeof(double) || t == typeof(float) || t == typeof(int) || t == typeof(long)
                || t == typeof(short) || t == typeof(byte) || t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort)
                || t == typeof(sbyte) || t == typeof(object) || t == typeof(string);
        }
    }

    public class SummaryCalculatorConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var name = value as string;
            if (name != null)
            {
                var calc = SummaryCalculator.BuiltIn.FirstOrDefault(c => string.Equals(c.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
                if (calc == null) throw new FormatException("Unknown summary calculator '" + name + "'.");
                return calc;
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>Sum of the numeric values, as a decimal.</summary>
    public class SumSummaryCalculator : SummaryCalculator
    {
        private decimal total;

        public override void BeginCalculation(SummaryResult summaryResult) { total = 0; }

        public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
        {
            decimal d;
            if (TryDecimal(dataValue, out d)) total += d;
        }

        public override object EndCalculation(SummaryResult summaryResult) { return total; }
        public override bool CanProcessDataType(Type dataType) { return IsNumeric(dataType); }
        public override string Name { get { return "Sum"; } }
    }

    internal class CountSummaryCalculator : SummaryCalculator
    {
        private int n;
        public override void BeginCalculation(SummaryResult summaryResult) { n = 0; }
        public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record) { n++; }
        public override object EndCalculation(SummaryResult summaryResult) { return n; }
        public override bool CanProcessDataType(Type dataType) { return true; }
        public override string Name { get { return "Count"; } }
    }

    internal class AverageSummaryCalculator : SummaryCalculator
    {
        private decimal total;
        private int n;
        public override void BeginCalculation(SummaryResult summaryResult) { total = 0; n = 0; }

        public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
        {
            decimal d;
            if (TryDecimal(dataValue, out d)) { total += d; n++; }
        }

        public override object EndCalculation(SummaryResult summaryResult) { return n == 0 ? (object)null : total / n; }
        public override bool CanProcessDataType(Type dataType) { return IsNumeric(dataType); }
        public override string Name { get { return "Average"; } }
    }

    internal class ExtremeSummaryCalculator : SummaryCalculator
    {
        private readonly string name;
        private readonly int sign;
        private object best;

        public ExtremeSummaryCalculator(string name, int sign) { this.name = name; this.sign = sign; }
        public override void BeginCalculation(SummaryResult summaryResult) { best = null; }

        public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
        {
            if (IsEmpty(dataValue)) return;
            if (best == null || Comparer.Default.Compare(dataValue, best) * sign > 0) best = dataValue;
        }

        public override object EndCalculation(SummaryResult summaryResult) { return best; }
        public override bool CanProcessDataType(Type dataType) { return typeof(IComparable).IsAssignableFrom(Nullable.GetUnderlyingType(dataType) ?? dataType) || dataType == typeof(object); }
        public override string Name { get { return name; } }
    }

    public class SummaryDefinition : DependencyObject
    {
        public static readonly DependencyProperty KeyProperty = Dp.Reg<SummaryDefinition, string>("Key");
        public static readonly DependencyProperty SourceFieldNameProperty = Dp.Reg<SummaryDefinition, string>("SourceFieldName");
        public static readonly DependencyProperty CalculatorProperty = Dp.Reg<SummaryDefinition, SummaryCalculator>("Calculator");
        public static readonly DependencyProperty StringFormatProperty = Dp.Reg<SummaryDefinition, string>("StringFormat");
        public static readonly DependencyProperty StringFormatProviderProperty = Dp.Reg<SummaryDefinition, IFormatProvider>("StringFormatProvider");

        public string Key { get { return (string)GetValue(KeyProperty); } set { SetValue(KeyProperty, value); } }
        public string SourceFieldName { get { return (string)GetValue(SourceFieldNameProperty); } set { SetValue(SourceFieldNameProperty, value); } }
        public SummaryCalculator Calculator { get { return (SummaryCalculator)GetValue(CalculatorProperty); } set { SetValue(CalculatorProperty, value); } }
        public string StringFormat { get { return (string)GetValue(StringFormatProperty); } set { SetValue(StringFormatProperty, value); } }
        public IFormatProvider StringFormatProvider { get { return (IFormatProvider)GetValue(StringFormatProviderProperty); } set { SetValue(StringFormatProviderProperty, value); } }

        /// <summary>Summary values are computed from the records each time they are read, so there is nothing cached to recompute.</summary>
        public void Refresh() { }
    }

    public class SummaryDefinitionCollection : ObservableCollection<SummaryDefinition>
    {
        public SummaryDefinition this[string key] { get { return this.FirstOrDefault(d => d.Key == key); } }
    }

    /// <summary>The result of one SummaryDefinition over one record collection.</summary>
    public class SummaryResult
    {
        internal SummaryResult(SummaryResultCollection owner, SummaryDefinition definition)
        {
            ParentCollection = owner;
            SummaryDefinition = definition;
        }

        public SummaryResultCollection ParentCollection { get; }
        public SummaryDefinition SummaryDefinition { get; }

        public Field SourceField
        {
            get
            {
                var layout = ParentCollection.Records.FieldLayout;
                return layout == null ? null : layout.Fields[SummaryDefinition.SourceFieldName];
            }
        }

        /// <summary>Runs the calculator over the data records of the collection that are not filtered out.</summary>
        public object Value
        {
            get
            {
                var calc = SummaryDefinition.Calculator;
                var field = SourceField;
                if (calc == null) return null;
                if (field != null && !calc.CanProcessDataType(field.DataType)) return null;
                calc.BeginCalculation(this);
                foreach (var r in ParentCollection.Records.OfType<DataRecord>())
                {
                    if (r is FilterRecord || r.IsFilteredOut == true) continue;
                    var cell = field == null ? null : r.Cells[field];
                    calc.Aggregate(cell == null ? null : cell.Value, this, r);
                }
                return calc.EndCalculation(this);
            }
        }

        public string DisplayText
        {
            get
            {
                var v = Value;
                var fmt = SummaryDefinition.StringFormat;
                var provider = SummaryDefinition.StringFormatProvider ?? CultureInfo.CurrentCulture;
                if (string.IsNullOrEmpty(fmt)) return v == null ? string.Empty : Convert.ToString(v, provider);
                return string.Format(provider, fmt, v);
            }
        }

        public override string ToString() { return DisplayText; }
    }

    public class SummaryResultCollection : IEnumerable<SummaryResult>
    {
        private readonly Dictionary<SummaryDefinition, SummaryResult> cache = new Dictionary<SummaryDefinition, SummaryResult>();

        internal SummaryResultCollection(RecordCollectionBase records) { Records = records; }

        public RecordCollectionBase Records { get; }

        private List<SummaryResult> Items
        {
            get
            {
                var layout = Records.FieldLayout;
                var list = new List<SummaryResult>();
                if (layout == null) return list;
                foreach (var d in layout.SummaryDefinitions)
                {
                    SummaryResult r;
                    if (!cache.TryGetValue(d, out r)) { r = new SummaryResult(this, d); cache[d] = r; }
                    list.Add(r);
                }
                return list;
            }
        }

        public int Count { get { return Items.Count; } }
        public SummaryResult this[int index] { get { return Items[index]; } }
        public SummaryResult this[string key] { get { return Items.FirstOrDefault(r => r.SummaryDefinition.Key == key); } }
        public IEnumerator<SummaryResult> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
