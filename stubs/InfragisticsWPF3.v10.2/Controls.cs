// Stand-in for the Infragistics WPF 10.2 core assembly, written for this project because the library is not available here.
// Tab control and the filter condition model (ICondition, ComparisonCondition, ConditionGroup).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Resources;

namespace Infragistics.Windows.Controls
{
    public class XamTabControl : TabControl
    {
        protected override DependencyObject GetContainerForItemOverride() { return new TabItemEx(); }
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is TabItem; }
    }

    public class TabItemEx : TabItem
    {
    }

    public enum SelectionType { None, Single, Extended }

    public enum LogicalOperator { And, Or }

    public enum ComparisonOperator
    {
        Equals, NotEquals, LessThan, LessThanOrEqualTo, GreaterThan, GreaterThanOrEqualTo,
        Contains, DoesNotContain, StartsWith, DoesNotStartWith, EndsWith, DoesNotEndWith,
        Like, NotLike, Match, DoesNotMatch
    }

    // Information passed to a condition while it is evaluated. The stand-in carries nothing; callers may pass null.
    public class ConditionEvaluationContext
    {
    }

    public interface ICondition : ICloneable
    {
        bool IsMatch(object value, ConditionEvaluationContext context);
    }

    // Custom comparison hook: a non-null result decides the comparison.
    public interface IFilterEvaluator
    {
        bool? Evaluate(ComparisonOperator comparisonOperator, ref object lhs, ref object rhs, ConditionEvaluationContext context);
    }

    // "value <operator> Value". String operators ignore case; Equals and the ordering operators compare numbers
    // as numbers and dates as dates, anything else as text.
    public class ComparisonCondition : ICondition
    {
        public ComparisonCondition() { }

        public ComparisonCondition(ComparisonOperator comparisonOperator, object value)
        {
            Operator = comparisonOperator;
            Value = value;
        }

        public ComparisonOperator Operator { get; set; }
        public object Value { get; set; }

        public ComparisonOperator ComparisonOperator { get { return Operator; } set { Operator = value; } }
        public object CompareValue { get { return Value; } set { Value = value; } }

        public object Clone() { return new ComparisonCondition(Operator, Value); }

        public bool IsMatch(object value, ConditionEvaluationContext context)
        {
            if (value is DBNull) value = null;
            object operand = Value is DBNull ? null : Value;
            switch (Operator)
            {
                case ComparisonOperator.Equals: return Compare(value, operand) == 0;
                case ComparisonOperator.NotEquals: return Compare(value, operand) != 0;
                case ComparisonOperator.LessThan: return value != null && operand != null && Compare(value, operand) < 0;
                case ComparisonOperator.LessThanOrEqualTo: return value != null && operand != null && Compare(value, operand) <= 0;
                case ComparisonOperator.GreaterThan: return value != null && operand != null && Compare(value, operand) > 0;
                case ComparisonOperator.GreaterThanOrEqualTo: return value != null && operand != null && Compare(value, operand) >= 0;
            }
            string text = Text(value), pattern = Text(operand);
            CompareInfo ci = CultureInfo.CurrentCulture.CompareInfo;
            switch (Operator)
            {
                case ComparisonOperator.Contains: return ci.IndexOf(text, pattern, CompareOptions.IgnoreCase) >= 0;
                case ComparisonOperator.DoesNotContain: return ci.IndexOf(text, pattern, CompareOptions.IgnoreCase) < 0;
                case ComparisonOperator.StartsWith: return ci.IsPrefix(text, pattern, CompareOptions.IgnoreCase);
                case ComparisonOperator.DoesNotStartWith: return !ci.IsPrefix(text, pattern, CompareOptions.IgnoreCase);
                case ComparisonOperator.EndsWith: return ci.IsSuffix(text, pattern, CompareOptions.IgnoreCase);
                case ComparisonOperator.DoesNotEndWith: return !ci.IsSuffix(text, pattern, CompareOptions.IgnoreCase);
                case ComparisonOperator.Like: return IsLike(text, pattern);
                case ComparisonOperator.NotLike: return !IsLike(text, pattern);
                case ComparisonOperator.Match: return Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase);
                case ComparisonOperator.DoesNotMatch: return !Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase);
            }
            return false;
        }

        public override string ToString()
        {
            string op = Customizer.GetCustomizedString("ComparisonOperator_" + Operator) ?? Operator.ToString();
            return op + " " + Text(Value);
        }

        private static string Text(object value)
        {
            return value == null || value is DBNull ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        // '*' matches any run of characters and '?' one character.
        private static bool IsLike(string text, string pattern)
        {
            string rx = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(text, rx, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        internal static int Compare(object x, object y)
        {
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
            if (IsNumber(x) || IsNumber(y))
            {
                decimal dx, dy;
                if (TryDecimal(x, out dx) && TryDecimal(y, out dy)) return dx.CompareTo(dy);
            }
            if (x is DateTime || y is DateTime)
            {
                DateTime tx, ty;
                if (TryDate(x, out tx) && TryDate(y, out ty)) return tx.CompareTo(ty);
            }
            if (x is bool || y is bool)
            {
                bool bx, by;
                if (bool.TryParse(Text(x), out bx) && bool.TryParse(Text(y), out by)) return bx.CompareTo(by);
            }
            if (x.GetType() == y.GetType() && x is IComparable) return ((IComparable)x).CompareTo(y);
            return string.Compare(Text(x), Text(y), true, CultureInfo.CurrentCulture);
        }

        private static bool IsNumber(object o) { return Utilities.IsNumericType(o.GetType()); }

        private static bool TryDecimal(object o, out decimal d)
        {
            d = 0;
            if (Utilities.IsNumericType(o.GetType()))
            {
                try { d = Convert.ToDecimal(o, CultureInfo.InvariantCulture); return true; }
                catch (OverflowException) { return false; }
            }
            return decimal.TryParse(Text(o), NumberStyles.Any, CultureInfo.CurrentCulture, out d);
        }

        private static bool TryDate(object o, out DateTime t)
        {
            if (o is DateTime) { t = (DateTime)o; return true; }
            return DateTime.TryParse(Text(o), CultureInfo.CurrentCulture, DateTimeStyles.None, out t);
        }
    }

    // A list of conditions joined with LogicalOperator. An empty group matches every value.
    public class ConditionGroup : ObservableCollection<ICondition>, ICondition
    {
        private LogicalOperator logicalOperator;

        public LogicalOperator LogicalOperator
        {
            get { return logicalOperator; }
            set
            {
                if (logicalOperator == value) return;
                logicalOperator = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("LogicalOperator"));
            }
        }

        public bool IsMatch(object value, ConditionEvaluationContext context)
        {
            if (Count == 0) return true;
            bool any = LogicalOperator == LogicalOperator.Or;
            foreach (ICondition c in this)
            {
                if (c == null) continue;
                if (c.IsMatch(value, context) == any) return any;
            }
            return !any;
        }

        public object Clone()
        {
            ConditionGroup g = new ConditionGroup();
            g.LogicalOperator = LogicalOperator;
            foreach (ICondition c in this) g.Add(c == null ? null : (ICondition)c.Clone());
            return g;
        }

        // The text set with Customizer under "ConditionGroup_Description" wins; otherwise the conditions joined
        // by the operator.
        public override string ToString()
        {
            string custom = Customizer.GetCustomizedString("ConditionGroup_Description");
            if (custom != null) return custom;
            List<string> parts = new List<string>();
            foreach (ICondition c in this) if (c != null) parts.Add(c.ToString());
            return string.Join(" " + LogicalOperator + " ", parts);
        }
    }
}

namespace Infragistics.Windows.Controls.Events
{
    // Raised before an editor executes one of its commands; setting Cancel stops the command.
    public class ExecutingCommandEventArgs : RoutedEventArgs
    {
        public ExecutingCommandEventArgs(System.Windows.Input.ICommand command) { Command = command; }
        public System.Windows.Input.ICommand Command { get; private set; }
        public bool Cancel { get; set; }
    }

    // Raised after an editor executed one of its commands.
    public class ExecutedCommandEventArgs : RoutedEventArgs
    {
        public ExecutedCommandEventArgs(System.Windows.Input.ICommand command) { Command = command; }
        public System.Windows.Input.ICommand Command { get; private set; }
    }
}
