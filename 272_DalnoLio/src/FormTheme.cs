/*
 * Keeps a process-wide list of named form themes, each supplying a background brush, font and
 * window start position, and converts between themes and their names for designers and XAML. The
 * static constructor registers the lazily created Standard and Voucher instances, so both names
 * resolve from first use of the class. Register, UnRegister and GetTheme work on the list under a
 * lock on it, and the type converter resolves names through GetTheme.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace DalnoLio
{
    [TypeConverter(typeof(FormTheme.ThemeConverter))]
    public abstract class FormTheme
    {



        /// <summary>
        /// There is one shared instance per built-in theme, created on first access through
        /// Standard or Voucher. The static constructor triggers both accesses.
        /// </summary>
        private static StandardFormTheme _standardFormTheme;
        
        private static VoucherFormTheme _voucherFormTheme;
        
        /// <summary>
        /// danh sách các giao diện
        /// </summary>
        private static List<FormTheme> _registedThems;

        static FormTheme()
        {
            _registedThems = new List<FormTheme>();

            Register(FormTheme.Standard);
            Register(FormTheme.Voucher);
           
        }
        /// <summary>
        /// Get the name of the theme
        /// </summary>
        public abstract string Name { get;}
        /// <summary>
        /// Get a brush for the form background
        /// </summary>
        public abstract Brush Background { get; }
        /// <summary>
        /// Get the default font for text in a form
        /// </summary>
        
        public virtual string FontName
        {
            get { return "Tahoma"; }
        }
        
        /// <summary>
        /// Like FontName and WindowStartupLocation, this is a virtual default that neither built-in
        /// theme overrides, so both report 12.
        /// </summary>
        public virtual double FontSize
        {
            get { return 12; }
        }
      
        public virtual WindowStartupLocation WindowStartupLocation
        {
            get { return WindowStartupLocation.CenterScreen; }
        }

        public static StandardFormTheme Standard
        {
            get
            {
                if (_standardFormTheme == null)
                    _standardFormTheme = new StandardFormTheme();
                
                return _standardFormTheme;
            }
        }
        
        /// <summary>
        /// The Parent control of theme
        /// </summary>
        public Form FormParent
        {
            // This is set per instance. Because Standard and Voucher return shared instances, a
            // FormParent assigned by one caller is what Background reads for every other user of
            // that theme.
            get;
            set;
        }
        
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
        /// Exposes the live registration list itself, so later Register or UnRegister calls are
        /// visible through it.
        /// </summary>
        public static IEnumerable<FormTheme> RegisteredTheme
        {
            get { return _registedThems; }
        }
        /// <summary>
        /// Does a linear search by exact, case-sensitive name and returns null when nothing
        /// matches. For example, "standard" finds nothing because the registered name is
        /// "Standard".
        /// </summary>
        internal static FormTheme GetTheme(string name)
        {
            lock (_registedThems)
            {
                foreach (FormTheme p in _registedThems)
                {
                    if (p.Name == name)
                        return p;
                }
            }
            return null;
        }
        /// <summary>
        /// Registers a theme so that it is known to the runtime.  This
        /// must be called before the theme can be applied.
        /// </summary>
        /// <param name="theme">The theme to register</param>
        public static void Register(FormTheme theme)
        {
            // Removing any theme with the same name first keeps names unique, so registering
            // another theme named "Voucher" replaces the built-in one instead of adding a second
            // entry.
            UnRegister(theme);

            lock (_registedThems)
            { 
                 _registedThems.Add(theme);
            }
        }
        /// <summary>
        /// Unregisters a theme.
        /// </summary>
        /// <param name="theme">The theme to unregister.</param>
        public static void UnRegister(FormTheme theme)
        {
            lock (_registedThems)
            {
                for (int i = 0; i < _registedThems.Count; i++)
                {
                    FormTheme t = _registedThems[i];
                    // Matching is by Name, not by reference, and stops at the first hit.
                    // Register's removal step means at most one entry can match.
                    if (t.Name == theme.Name)
                    {
                        _registedThems.RemoveAt(i);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Return Theme Name list
        /// </summary>
        /// <returns></returns>
        public static string[] GetThemeNames()
        {
            // Names come out in current list order; a re-registered theme moves to the end.
            List<string> arraystring = new List<string>();
            for (int i = 0; i < _registedThems.Count; i++)
            {
                arraystring.Add(_registedThems[i].Name);
            }
            return arraystring.ToArray();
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

            public override object ConvertFrom(ITypeDescriptorContext context,
                CultureInfo culture, object value)
            {
                // Strings resolve through GetTheme, so an unknown name converts to null instead of
                // throwing.
                string name = value as string;
                if (name != null)
                    return GetTheme(name);

                return base.ConvertFrom(context, culture, value);

            }

            public override object ConvertTo(ITypeDescriptorContext context,
                CultureInfo culture, object value, Type destinationType)
            {
                FormTheme theme = value as FormTheme;
                if (theme != null)
                    return theme.Name;

                return base.ConvertTo(context, culture, value, destinationType);
            }

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                // Registered themes are offered as standard values only when the object being
                // edited is itself a FormTheme; otherwise the base converter's result is returned.
                if (context.Instance is FormTheme)
                {
                    
                    List<FormTheme> list = RegisteredTheme.ToList();
                   
                    if (list != null && list.Count > 0)
                        return new StandardValuesCollection(list);

                }
                return base.GetStandardValues(context);
            }

        }


    }
}
