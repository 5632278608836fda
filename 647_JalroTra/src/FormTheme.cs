/*
 * Abstract base for named form themes that supply font, font size, startup location and
 * background, plus a static registry keyed by theme name. The static constructor creates the
 * registry and registers the lazily created Standard and Voucher instances, so both are listed
 * from the first use of the class. Register replaces an earlier theme of the same name, and
 * GetTheme looks one up by name. The nested ThemeConverter turns a theme name string into the
 * registered theme and a theme back into its name, so a theme can be given as text, for example in
 * XAML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace JalroTra
{
    /// <summary>
    /// Routes string conversions of FormTheme values through ThemeConverter.
    /// </summary>
    [TypeConverter(typeof(ThemeConverter))]
    public abstract class FormTheme
    {
        /// <summary>
        /// Single shared instances behind the Standard and Voucher properties.
        /// </summary>
        private static StandardFormTheme _standardFormTheme;
        private static VoucherFormTheme _voucherFormTheme;

        static FormTheme()
        {
            // The list must exist before Register, which locks on it and searches it.
            _registedThems = new List<FormTheme>();
            FormTheme.Register(FormTheme.Standard);
            FormTheme.Register(FormTheme.Voucher);
        }
        public FormTheme()
        {
        }
        public abstract string Name { get; }
        /// <summary>
        /// Subclasses may override these defaults: Tahoma at size 12.
        /// </summary>
        public virtual string FontName
        {
            get
            {
                return "Tahoma";
            }
        }
        public virtual double FontSize
        {
            get
            {
                return 12;
            }
        }
        /// <summary>
        /// Standard Theme
        /// </summary>
        public static StandardFormTheme Standard
        {
            get
            {
                // Created on first access and returned on every later call, so FormParent set on
                // it is seen by every user of FormTheme.Standard.
                if (_standardFormTheme == null)
                    _standardFormTheme = new StandardFormTheme();
                return _standardFormTheme;
            }
        }
        /// <summary>
        /// Form parent
        /// </summary>
        public Form FormParent
        {
            // Form whose resources the subclasses search for the background brush; null makes them
            // use application resources.
            get;
            set;
        }
        /// <summary>
        /// Voucher Theme
        /// </summary>
        public static VoucherFormTheme Voucher
        {
            get
            {
                if (_voucherFormTheme == null)
                    _voucherFormTheme = new VoucherFormTheme();
                return _voucherFormTheme;
            }
        }
        /// <summary>
        /// Startup location of this form.
        /// Default is CenterScreen
        /// </summary>
        public virtual WindowStartupLocation WindowStartupLocation
        {
            get
            {
                return WindowStartupLocation.CenterScreen;
            }
        }

        /// <summary>
        /// Registry of themes in registration order; also the lock object for Register, UnRegister
        /// and GetTheme.
        /// </summary>
        private static List<FormTheme> _registedThems;
        /// <summary>
        /// Background of form
        /// </summary>
        public abstract Brush Background { get; }

        public static IEnumerable<FormTheme> RegisteredTheme
        {
            get
            {
                // Returns the live list, not a copy, so later registrations show up in it.
                return _registedThems;                
            }
        }
        /// <summary>
        /// Linear, case-sensitive name search returning the first match, or null when no theme has
        /// that name.
        /// </summary>
        internal static FormTheme GetTheme(string name)
        {
            lock (_registedThems) 
            {
                foreach (FormTheme f in _registedThems)
                {
                    if (f.Name == name)
                        return f;
                }
            }
            return null;
        }
        /// <summary>
        /// Đăng ký một loại Form theme
        /// </summary>
        /// <param name="theme"></param>
        public static void Register(FormTheme theme)
        {
            // Removing first makes Register replace: registering another theme named "Voucher"
            // drops the built-in one and appends the new one at the end.
            FormTheme.UnRegister(theme);
            lock (_registedThems)
            {
                _registedThems.Add(theme);
            }
        }
        /// <summary>
        /// Xóa một theme khỏi danh sách các theme đã được đăng ký
        /// </summary>
        /// <param name="theme"></param>
        public static void UnRegister(FormTheme theme)
        {
            lock (_registedThems)
            {
                // Matches by Name, not by instance, and removes at most one entry.
                for (int i = 0; i < _registedThems.Count; i++)
                {
                    FormTheme ft = _registedThems[i];
                    if (ft.Name == theme.Name)
                    {
                        _registedThems.RemoveAt(i);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Get all name of themes
        /// </summary>
        /// <returns></returns>
        public static string[] GetThemeNames() {
            // Names come back in registration order; an empty registry gives an empty array.
            List<string> tNames = new List<string>();
            for (int i = 0; i < _registedThems.Count; i++)
            {
                tNames.Add(_registedThems[i].Name);
            }
            return tNames.ToArray();
        }
        public class ThemeConverter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (typeof(String) == sourceType)
                    return true;
                return base.CanConvertFrom(context, sourceType);
            }
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (typeof(String) == destinationType)
                    return true;
                return base.CanConvertTo(context, destinationType);
            }
            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                string v = value as string;
                // An unregistered name converts to null rather than throwing.
                if (v != null)
                    return FormTheme.GetTheme(v);
                return base.ConvertFrom(context, culture, value);
            }
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                FormTheme f = value as FormTheme;
                if (f != null)
                    return f.Name;
                return base.ConvertTo(context, culture, value, destinationType);
            }
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                // Registered themes are offered as standard values only when the context instance
                // is itself a FormTheme and the registry is non-empty; otherwise the base result
                // is used.
                if (context.Instance is FormTheme)
                {
                    List<FormTheme> themes = RegisteredTheme.ToList<FormTheme>();
                    if (themes != null && themes.Count > 0)
                    {
                        return new StandardValuesCollection(themes);
                    }

                }
                return base.GetStandardValues(context);
            }
        }
    }
}
