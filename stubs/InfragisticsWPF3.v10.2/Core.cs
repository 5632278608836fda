// Stand-in for the Infragistics WPF 10.2 core assembly, written for this project because the library is not available here.
// General helpers: value conversion, boxed constants, visual tree search, focus test, customised strings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Infragistics
{
    public static class CoreUtilities
    {
        // Nullable<T> gives T; every other type is returned as it is.
        public static Type GetUnderlyingType(Type type)
        {
            if (type == null) return null;
            return Nullable.GetUnderlyingType(type) ?? type;
        }

        // Converts value to convertTo (Nullable<T> is treated as T). Returns null when the value is null/DBNull
        // or cannot be converted.
        public static object ConvertDataValue(object value, Type convertTo, CultureInfo culture, string format)
        {
            if (value == null || value is DBNull || convertTo == null) return null;
            Type target = GetUnderlyingType(convertTo);
            if (target.IsInstanceOfType(value)) return value;
            IFormatProvider provider = (IFormatProvider)culture ?? CultureInfo.CurrentCulture;
            try
            {
                if (target == typeof(string))
                {
                    IFormattable f = value as IFormattable;
                    return f != null && !string.IsNullOrEmpty(format) ? f.ToString(format, provider) : Convert.ToString(value, provider);
                }
                string s = value as string;
                if (s != null)
                {
                    s = s.Trim();
                    if (s.Length == 0) return null;
                    if (target == typeof(DateTime) && !string.IsNullOrEmpty(format))
                        return DateTime.ParseExact(s, format, provider);
                    if (target.IsEnum) return Enum.Parse(target, s, true);
                    if (target == typeof(Guid)) return new Guid(s);
                    if (target == typeof(TimeSpan)) return TimeSpan.Parse(s, provider);
                }
                if (target.IsEnum) return Enum.ToObject(target, value);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                    return Convert.ChangeType(value, target, provider);
                TypeConverter tc = TypeDescriptor.GetConverter(target);
                if (tc.CanConvertFrom(value.GetType()))
                    return tc.ConvertFrom(null, culture ?? CultureInfo.CurrentCulture, value);
            }
            catch (FormatException) { }
            catch (InvalidCastException) { }
            catch (OverflowException) { }
            catch (ArgumentException) { }
            catch (NotSupportedException) { }
            return null;
        }
    }

    public static class KnownBoxes
    {
        public static readonly object TrueBox = true;
        public static readonly object FalseBox = false;
        public static readonly object HorizontalAlignmentStretchBox = HorizontalAlignment.Stretch;
        public static readonly object VerticalAlignmentStretchBox = VerticalAlignment.Stretch;

        public static object FromValue(bool value) { return value ? TrueBox : FalseBox; }
    }
}

namespace Infragistics.Windows
{
    public static class Utilities
    {
        // Walks up from descendant (visual parent, or logical parent where there is none) and returns the first
        // ancestor of the given type; allowSubclass also accepts derived types.
        public static DependencyObject GetAncestorFromType(DependencyObject descendant, Type type, bool allowSubclass)
        {
            DependencyObject d = GetParent(descendant);
            while (d != null)
            {
                if (IsOfType(d, type, allowSubclass)) return d;
                d = GetParent(d);
            }
            return null;
        }

        // Breadth-first search of the visual children of ancestor for the first element of the given type.
        public static DependencyObject GetDescendantFromType(DependencyObject ancestor, Type type, bool allowSubclass)
        {
            if (ancestor == null || type == null) return null;
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            queue.Enqueue(ancestor);
            while (queue.Count > 0)
            {
                DependencyObject d = queue.Dequeue();
                if (!(d is Visual || d is Visual3D)) continue;
                FrameworkElement fe = d as FrameworkElement;
                if (fe != null) fe.ApplyTemplate();
                int n = VisualTreeHelper.GetChildrenCount(d);
                for (int i = 0; i < n; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(d, i);
                    if (IsOfType(child, type, allowSubclass)) return child;
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        public static bool IsNumericType(Type type)
        {
            if (type == null) return false;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum) return false;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte: case TypeCode.SByte:
                case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32:
                case TypeCode.Int64: case TypeCode.UInt64:
                case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                    return true;
            }
            return false;
        }

        private static bool IsOfType(DependencyObject d, Type type, bool allowSubclass)
        {
            return type != null && (allowSubclass ? type.IsInstanceOfType(d) : d.GetType() == type);
        }

        internal static DependencyObject GetParent(DependencyObject d)
        {
            if (d == null) return null;
            DependencyObject parent = null;
            if (d is Visual || d is Visual3D) parent = VisualTreeHelper.GetParent(d);
            if (parent == null) parent = LogicalTreeHelper.GetParent(d);
            if (parent == null)
            {
                FrameworkElement fe = d as FrameworkElement;
                if (fe != null) parent = fe.TemplatedParent;
            }
            return parent;
        }
    }
}

namespace Infragistics.Windows.Helpers
{
    public static class FocusWithinManager
    {
        // True when the element holding keyboard focus is element itself or lies inside it.
        public static bool CheckFocusWithinHelper(DependencyObject element)
        {
            if (element == null) return false;
            UIElement ui = element as UIElement;
            if (ui != null && ui.IsKeyboardFocusWithin) return true;
            DependencyObject d = Keyboard.FocusedElement as DependencyObject;
            while (d != null)
            {
                if (d == element) return true;
                d = Utilities.GetParent(d);
            }
            return false;
        }
    }
}

namespace Infragistics.Windows.Resources
{
    // Replacement texts for the library's built-in strings (filter operator names, descriptions ...).
    public static class Customizer
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static void SetCustomizedString(string name, string value)
        {
            if (name == null) throw new ArgumentNullException("name");
            lock (strings)
            {
                if (value == null) strings.Remove(name);
                else strings[name] = value;
            }
        }

        internal static string GetCustomizedString(string name)
        {
            string value;
            lock (strings) return name != null && strings.TryGetValue(name, out value) ? value : null;
        }
    }
}
