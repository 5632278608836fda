/*
 * Converts several bound values into one boolean for a WPF multi-binding, picking the rule from a
 * ConverterParameter of the form "GROUP;KEY". The result starts as true and turns false only when
 * the matching rule's condition on the parsed values holds. Unknown groups or keys and unset
 * values leave it true, and conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace DataAnalysis
{
    class BindingReadonly : IMultiValueConverter
    {
        public BindingReadonly()
        {
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isReadOnly = true;
            // The parameter is split on ';': fn[0] selects the group ("OP" or "MK") and fn[1] the
            // key, and any further parts are ignored.
            string[] fn = parameter.ToString().Split(';');
            // A parameter with no ';', such as "MK", returns true without reading any value.
            if (fn.Length < 2) return true;
            switch (fn[0])
            {
                case "OP":
                    switch (fn[1])
                    {
                        case "M_PROXY_SERVER":
                        case "M_LINK_HDDT":
                        case "M_KHONG_THUE":
                            // Under "OP" only the first value counts: "True" gives false, while an
                            // unset binding or text that bool.TryParse rejects gives true.
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                bool a = false;
                                bool.TryParse(values[0].ToString(), out a);
                                if (a) isReadOnly = false;
                            }
                            break;
                    }
                    break;
                case "MK":
                    // f and g hold the first and second values parsed as booleans, and text that
                    // does not parse leaves them false.
                    bool f = false, g = false;
                    string s = fn[1];
                    switch (s)
                    {
                        case "ten_dn":
                            // For ten_dn the result follows only the second value, though the
                            // guard tests only that the first one is set.
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                f = false;
                                bool.TryParse(values[0].ToString(), out f);

                                g = false;
                                bool.TryParse(values[1].ToString(), out g);
                                if (g) isReadOnly = false;
                            }
                            break;
                        case "ghichu":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                f = false;
                                bool.TryParse(values[0].ToString(), out f);

                                g = false;
                                bool.TryParse(values[1].ToString(), out g);
                                // Either flag being true gives false, so values "False" and "True"
                                // yield false.
                                if (f || g) isReadOnly = false;
                            }
                            break;
                        case "btnchange":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                f = false;
                                bool.TryParse(values[0].ToString(), out f);

                                g = false;
                                bool.TryParse(values[1].ToString(), out g);
                                if (g) isReadOnly = false;
                            }
                            break;
                        // btnadd follows the first value and btnchange the second, and both need
                        // both bindings set before either is read.
                        case "btnadd":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                f = false;
                                bool.TryParse(values[0].ToString(), out f);

                                g = false;
                                bool.TryParse(values[1].ToString(), out g);
                                if (f) isReadOnly = false;
                            }
                            break;
                        case "btnmk":
                        case "btncopy":
                        case "btnhuy":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                f = false;
                                bool.TryParse(values[0].ToString(), out f);

                                g = false;
                                bool.TryParse(values[1].ToString(), out g);
                                // These buttons get false only when neither value is true, e.g.
                                // "False","False" or two unparseable strings, and "True" in either
                                // keeps the result true.
                                if (!f && !g) isReadOnly = false;
                            }
                            break;
                        case "grd":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                f = false;
                                bool.TryParse(values[0].ToString(), out f);

                                g = false;
                                bool.TryParse(values[1].ToString(), out g);
                                if (f || g) isReadOnly = false;
                            }
                            break;
                    }
                    break;
            }
            return isReadOnly;
        }

        /// <summary>
        /// A binding that pushes a value back gets NotSupportedException, so bindings using this
        /// converter must not write back.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
