/*
 * Defines window appearance settings (font, size, startup location, background brush) and keeps a
 * process-wide registry of them, keyed by Name. The static constructor creates the two built-in
 * themes, Standard and Voucher, and registers them, so both are in the registry before any other
 * static member runs. The nested ThemeConverter turns a theme into its name and a name back into a
 * theme through that registry, so a theme can be given as a string wherever a FormTheme property
 * is set. Each built-in theme is one shared instance, so its FormParent is shared by every form
 * that uses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace JalroTra
{
  /// <summary>
  /// Makes ThemeConverter the converter for every FormTheme-typed property, so a string value is
  /// looked up through GetTheme.
  /// </summary>
  [System.ComponentModel.TypeConverter(typeof(ThemeConverter))]
  public abstract class FormTheme
  {
    /// <summary>
    /// Name is the registry key: Register, UnRegister and GetTheme compare it with ==, which is
    /// ordinal and case-sensitive.
    /// </summary>
    public abstract String Name { get; }
    /// <summary>
    /// Neither built-in theme overrides FontName, FontSize or WindowStartupLocation, so both use
    /// these defaults.
    /// </summary>
    public virtual String FontName { get { return "Tahoma"; } }
    public virtual double FontSize { get { return 12; } }
    public virtual WindowStartupLocation WindowStartupLocation { get { return WindowStartupLocation.CenterScreen; } }


    public abstract System.Windows.Media.Brush Background { get; }

    static StandardFormTheme _standardFormTheme;
    /// <summary>
    /// Created on first access without locking; the static constructor makes that first access, so
    /// the instance already exists when other code reads it.
    /// </summary>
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
    /// Backing field for FormParent, the form that Background uses to look up brush resources.
    /// </summary>
    Form gd;
    /// <summary>
    /// Because Standard and Voucher are single shared instances, setting this on one of them
    /// replaces the parent for every other user of that theme.
    /// </summary>
    public Form FormParent { get => gd; set => gd = value; }

    static VoucherFormTheme _voucherFormTheme;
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
    /// Holds registered themes in registration order and also serves as the lock object for
    /// Register, UnRegister and GetTheme.
    /// </summary>
    static List<FormTheme> _registedThems;

    static FormTheme()
    {
      _registedThems = new List<FormTheme>();
      Register(FormTheme.Standard);
      Register(FormTheme.Voucher);
    }

    /// <summary>
    /// Returns the live list rather than a copy.
    /// </summary>
    public static IEnumerable<FormTheme> RegisteredTheme
    {
      get
      {
        return _registedThems;
      }
    }

    /// <summary>
    /// Linear search that returns the first theme whose Name matches, or null when none does;
    /// ThemeConverter passes that null on instead of throwing.
    /// </summary>
    internal static FormTheme GetTheme(String name)
    {

      lock (_registedThems)
      {
        foreach (FormTheme theme in _registedThems)
        {
          if (theme.Name == name)
            return theme;
        }
      }
      return null;
    }


    /// <summary>
    /// Acts as register-or-replace: any theme with the same Name is removed first, then this one is
    /// appended at the end. For example, registering a new theme named "Standard" drops the
    /// built-in one. Registering the same instance twice leaves a single entry.
    /// </summary>
    public static void Register(FormTheme theme)
    {
      UnRegister(theme);
      lock (_registedThems)
      {
        _registedThems.Add(theme);
      }
    }


    /// <summary>
    /// Matches by Name, not by reference, and removes only the first match; it does nothing when no
    /// theme has that name.
    /// </summary>
    public static void UnRegister(FormTheme theme)
    {
      lock (_registedThems)
      {
        for (int i = 0; i < _registedThems.Count; i++)
        {
          FormTheme registedTheme = _registedThems[i];
          if (registedTheme.Name == theme.Name)
          {
            _registedThems.RemoveAt(i);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Returns a snapshot of the names in registration order.
    /// </summary>
    public static string[] GetThemeNames()
    {
      List<string> lstTheme = new List<string>();
      for (int i = 0; i < _registedThems.Count; i++)
        lstTheme.Add(_registedThems[i].Name);
      return lstTheme.ToArray();
    }

    public class ThemeConverter : System.ComponentModel.TypeConverter
    {

      public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context,
        Type sourceType)
      {

        if (typeof(string) == sourceType)
          return true;

        return base.CanConvertFrom(context, sourceType);
      }

      public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context,
        Type destinationType)
      {

        if (typeof(string) == destinationType)
          return true;

        return base.CanConvertTo(context, destinationType);
      }

      public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context,
        System.Globalization.CultureInfo culture, object value)
      {

        // An unknown name yields null; a non-string value goes to the base converter.
        String themeName = value as String;
        if (null != themeName)
          return FormTheme.GetTheme(themeName);

        return base.ConvertFrom(context, culture, value);
      }

      public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context,
        System.Globalization.CultureInfo culture, object value, Type destinationType)
      {
        // Any FormTheme becomes its Name, whatever destinationType is asked for.
        FormTheme theme = value as FormTheme;
        if (null != theme)
          return theme.Name;

        return base.ConvertTo(context, culture, value, destinationType);
      }

      public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
      {
        // Offers the registered themes as a dropdown list only when the object being edited is
        // itself a FormTheme; ToList takes a snapshot of the registry.
        if (context.Instance is FormTheme && FormTheme.RegisteredTheme.ToList() is List<FormTheme> lstTheme && lstTheme != null && lstTheme.Count > 0)
          return new StandardValuesCollection(lstTheme);
        return base.GetStandardValues(context);
      }
    }
  }

  public class StandardFormTheme : FormTheme
  {
    public override string Name
    {
      get
      {
        return "Standard";
      }
    }

    /// <summary>
    /// Sys.Option.M_FORM_BG values 1 to 5 choose FormBackground through FormBackground5 from the
    /// parent form's resources. Any other value, a missing resource or a failed cast is swallowed
    /// and falls through to FormBackground.
    /// </summary>
    public override System.Windows.Media.Brush Background
    {
      get
      {
        try
        {
          if (FormParent != null)
            switch (Sys.Option.M_FORM_BG)
            {
              case 1:
                return (System.Windows.Media.LinearGradientBrush)FormParent.FindResource("FormBackground");

              case 2:
                return (System.Windows.Media.LinearGradientBrush)FormParent.FindResource("FormBackground2");

              case 3:
                return (System.Windows.Media.LinearGradientBrush)FormParent.FindResource("FormBackground3");

              case 4:
                return (System.Windows.Media.LinearGradientBrush)FormParent.FindResource("FormBackground4");

              case 5:
                return (System.Windows.Media.LinearGradientBrush)FormParent.FindResource("FormBackground5");


            }
        }
        catch (Exception)
        {

        }
        // With a parent this uses FindResource, outside the try, which throws if FormBackground is
        // missing. Without a parent it uses the application's TryFindResource, which gives null
        // when the resource or Application.Current is absent.
        return (System.Windows.Media.LinearGradientBrush)(FormParent != null ? FormParent.FindResource("FormBackground") : Application.Current?.TryFindResource("FormBackground"));
      }
    }
  }

  /// <summary>
  /// Same background logic as StandardFormTheme; it differs only in its Name.
  /// </summary>
  public class VoucherFormTheme : FormTheme
  {
    public override string Name
    {
      get
      {
        return "Voucher";
      }
    }

    public override System.Windows.Media.Brush Background
    {
      get
      {
        try
        {
          if (FormParent != null)
            switch (Sys.Option.M_FORM_BG)
            {
              case 1:
                return (System.Windows.Media.LinearGradientBrush)FormParent.FindResource("FormBackground");

              case 2:
                return (System.Windows.Media.LinearGradientBrush)FormParent.FindResource("FormBackground2");

              case 3:
                return (System.Windows.Media.LinearGradientBrush)FormParent.FindResource("FormBackground3");

              case 4:
                return (System.Windows.Media.LinearGradientBrush)FormParent.FindResource("FormBackground4");

              case 5:
                return (System.Windows.Media.LinearGradientBrush)FormParent.FindResource("FormBackground5");


            }
        }
        catch (Exception)
        {

        }
        // Same fallback as the standard theme: FindResource on the parent throws if FormBackground
        // is missing, while the application lookup yields null instead.
        return (System.Windows.Media.LinearGradientBrush)(FormParent != null ? FormParent.FindResource("FormBackground") : Application.Current?.TryFindResource("FormBackground"));
      }
    }
  }
}
