using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using Infragistics.Shared;

namespace JalroTra
{
  /// <summary>
  /// Editor that opens its value as a link when clicked while read-only.
  /// </summary>
  public class LinkTextEditor : ValueEditor
  {
    #region Constructor

    static LinkTextEditor()
    {
      //---------------------------------------------------------------------------
      // Need to augment the FrameworkElement.DefaultStyleKeyProperty of
      // the cell value presenter, if you want the control template to
      // have an implicit style key set that is different than the control's type.
      //
      // This is necessary if you're creating a custom editor or cell value presenter
      // and using the default editor's themes or creating new themes
      // for your addins that work with the default editors. The purpose
      // is to associate an implicit style key to your editors. Themes
      // are required to define styles with an x:Key equal to the style key.
      // The editor uses the style found within the theme to define
      // its control template.
      //
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
          typeof(LinkTextEditor),
          new FrameworkPropertyMetadata(typeof(LinkTextEditor)));
    }

    #endregion //Constructor


    #region Base class overrides

    #region ValueEditor

    /// <summary>
    /// Returns true/false whether this editor can edit the specified type.
    /// </summary>
    /// <param name="type">The type that the editor needs to handle.</param>
    /// <returns>True if the editor can support editing the specified type.</returns>
    public override bool CanEditType(Type type)
    {
      // Accepts every type, because the click handler only uses Value.ToString().
      return true;
    }

    /// <summary>
    /// Returns true/false whether this editor can render the specified type.
    /// </summary>
    /// <param name="type">The type that the editor needs to handle.</param>
    /// <returns>True if the editor can support rendering the specified type.</returns>
    public override bool CanRenderType(Type type)
    {
      return true;
    }

    /// <summary>
    /// Invoked when the preview mouse left button up routed event is raised.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      // The base handler runs first. The link opens only while read-only, so clicks made while
      // editing are not turned into launches, and design mode never starts a process.
      base.OnPreviewMouseLeftButtonUp(e);
      if (DesignerProperties.GetIsInDesignMode(this))
        return;
      if(IsReadOnly && Value != null && !String.IsNullOrEmpty(Value.ToString()))
                {
        // The trimmed text goes to the shell, so a URL opens in a browser and a file path opens in
        // its associated program. A missing file or a missing handler is swallowed silently.
        String path = Value.ToString().Trim();
        try
        {
          System.Diagnostics.Process.Start(path);
        }
        catch (Exception)
        {
        }

      }
    }

    #endregion //ValueEditor

    #endregion //Base class overrides
  }
}
