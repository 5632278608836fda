using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using Infragistics.Windows.DataPresenter;
using System.Windows.Media;
using DalnoLio.ControlLib;
using Infragistics.Windows.Controls;
namespace DalnoLio
{
    #region Combined Editor

    /// <summary>
    /// EN : A combined editor and render for those checkboxes, textboxs, etc for tree and child classes
    /// </summary>
    [TemplatePart(Name = "PART_FocusBefore", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_FocusAfter", Type = typeof(FrameworkElement))]
    public class ControlHostEditor : ValueEditor
    {
        #region Base class overrides

        #region Member Variables

        // cached template children
        private FrameworkElement _focusBefore;
        /// <summary>
        /// These are the template's focus sentinels. Focus landing on one of them means there is no
        /// inner control in that direction; see OnKeyDown.
        /// </summary>
        private FrameworkElement _focusAfter;

        // cached focus elements
        private IInputElement _focusSite;
        #endregion // Member Variables

        #region Constructors
        /// <summary>
        /// Dependency Property
        /// </summary>
        static ControlHostEditor()
        {
            // listen to the DefaultStyleKeyProperty and establish a binding to
            // override its DefaultValue dynamically
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ControlHostEditor),
                new FrameworkPropertyMetadata(typeof(ControlHostEditor)));

            // Stretch alignment makes the hosted control fill the whole cell.
            Control.HorizontalContentAlignmentProperty.OverrideMetadata(typeof(ControlHostEditor), new FrameworkPropertyMetadata(Infragistics.KnownBoxes.HorizontalAlignmentStretchBox));
            Control.VerticalContentAlignmentProperty.OverrideMetadata(typeof(ControlHostEditor), new FrameworkPropertyMetadata(Infragistics.KnownBoxes.VerticalAlignmentStretchBox));
            // An object value type, together with CanEditType and CanRenderType always returning
            // true, lets this editor accept a cell of any type.
            ValueTypeProperty.OverrideMetadata(typeof(ControlHostEditor), new FrameworkPropertyMetadata(typeof(object)));
        }

        #endregion // Constructors

        /// <summary>
        /// This holds the value's text form captured at edit start. It is never cleared here, so it
        /// keeps the previous text when Value is null at the next edit start.
        /// </summary>
        string oValue = null;
        /// <summary>
        /// ctor
        /// </summary>
        public ControlHostEditor()
        {
            // Sets the inherited attached Editor property to this editor, so any element inside
            // the template can reach it through GetEditor.
            this.SetValue(EditorPropertyKey, this);
            Unloaded += new RoutedEventHandler(ControlHostEditor_Unloaded);
        }

        /// <summary>
        /// Cleanup is skipped when focus moved to a TabItemEx or into a XamTabControl, or when
        /// IsTabChanged reports true. In those cases the editor keeps its bindings and can be
        /// loaded again. If no element has keyboard focus, nothing is torn down either.
        /// </summary>
        private void ControlHostEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Keyboard.FocusedElement != null && !Keyboard.FocusedElement.GetType().Name.Equals("TabItemEx") && ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject, typeof(XamTabControl)) == null)
            {
                CellValuePresenter cell = ControlFunction.GetCellValuePresenter(this);
                if (cell != null)
                {
                    if (ControlFunction.IsTabChanged(cell.DataPresenter))
                        return;
                }
                else
                {
                    if (ControlFunction.IsTabChanged(this))
                        return;
                }

                // Unsubscribing first makes the teardown below run at most once per instance.
                Unloaded -= ControlHostEditor_Unloaded;
                BindingOperations.ClearAllBindings(this);

                AutoCompleteTextBox cAutoCompleteTextBox = ControlFunction.GetAutoCompleteControl(this);
                if (cAutoCompleteTextBox != null)
                {
                    BindingOperations.ClearAllBindings(cAutoCompleteTextBox);
                    // The first visual child must be a Grid; any other type makes this cast throw.
                    Grid child = (Grid)VisualTreeHelper.GetChild(this, 0);
                    this.RemoveVisualChild(child);
                }
            }
        }

        public string OldValue
        {
            get { return oValue; }
            set { oValue = value; }
        }

        protected override void OnEditModeStarted(EditModeStartedEventArgs args)
        {
            // The text form is taken before the base raises its edit-start handling, so handlers
            // already see OldValue.
            if (Value != null)
                OldValue = Value.ToString();
            else
                OldValue = null;

            base.OnEditModeStarted(args);
        }

        public override bool CanEditType(Type type)
        {
            return true;
        }

        public override bool CanRenderType(Type type)
        {
            return true;
        }

        /// <summary>
        /// Called when the template is applied to the visual tree. Gets the template children.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // cache the focus before and after elements
            //
            _focusBefore = this.GetTemplateChild("PART_FocusBefore") as FrameworkElement;
            _focusAfter = this.GetTemplateChild("PART_FocusAfter") as FrameworkElement;

            // The sentinels only matter inside a grid cell. A standalone editor collapses them so
            // they take no space and no focus.
            if (!this.IsEmbedded)
            {
                if (_focusBefore != null) _focusBefore.Visibility = Visibility.Collapsed;
                if (_focusAfter != null) _focusAfter.Visibility = Visibility.Collapsed;
            }
        }

        protected override void OnFocusSiteChanged()
        {
            base.OnFocusSiteChanged();

            // The handler moves from the old focus site to the new one, so at most one site is
            // subscribed at a time.
            if (_focusSite != null)
                _focusSite.GotKeyboardFocus -= new KeyboardFocusChangedEventHandler(this.OnFocusSiteGotKeyboardFocus);

            _focusSite = this.FocusSite as IInputElement;

            if (_focusSite != null)
                _focusSite.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(this.OnFocusSiteGotKeyboardFocus);
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.KeyDown"/> event occurs.
        /// </summary>
        /// <param name="e">Event data.</param>
        /// <remarks>
        /// <para style="note">If you override this method, you must call the base classes implementation
        /// of this method if you want the Keydown event to occur.</para>
        /// </remarks>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Tab && this.IsEmbedded)
            {
                // only Tab or Shift+Tab will be considered
                bool? next;
                // Only plain Tab or Shift+Tab on an embedded editor is navigated here. Other
                // modifier combinations leave without calling base.OnKeyDown.
                if (Keyboard.Modifiers == ModifierKeys.None)
                    next = true;
                else if (Keyboard.Modifiers == ModifierKeys.Shift)
                    next = false;
                else
                    return;

                IInputElement before = Keyboard.FocusedElement;
                // Navigation starts from the element that currently has focus, which is normally a
                // control inside the hosted template.
                if (this.MoveFocus(before, next.Value))
                {
                    IInputElement after = Keyboard.FocusedElement;

                    // if the move only made it to one of the template elements then
                    // we can allow the XamDataGrid to move the next cell. this is for
                    // the case where there were no other focusable cells in that direction
                    // and our cell move is deducted at the edge of the grid
                    if (before != after &&
                        after != _focusBefore &&
                        after != _focusAfter)
                    {
                        // if focus was moved then ignore the key
                        e.Handled = true;
                    }
                }
            }

            // Reached on every Tab path that did not return above, so the base sees the key even
            // when it was handled.
            base.OnKeyDown(e);
        }

        #endregion // Base class overrides

        #region Member Variables

        private static readonly DependencyPropertyKey HasRenderDataTemplatePropertyKey =
            DependencyProperty.RegisterReadOnly("HasRenderDataTemplate", typeof(bool), typeof(ControlHostEditor),
                new FrameworkPropertyMetadata(Infragistics.KnownBoxes.FalseBox));

        /// <summary>
        /// Identifies the <see cref="HasRenderDataTemplate"/> dependency property
        /// </summary>
        public static readonly DependencyProperty HasRenderDataTemplateProperty =
            HasRenderDataTemplatePropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="RenderDataTemplate"/> dependency property
        /// </summary>
        public static readonly DependencyProperty RenderDataTemplateProperty =
            DependencyProperty.Register("RenderDataTemplate", typeof(DataTemplate), typeof(ControlHostEditor),
            new FrameworkPropertyMetadata(
                null,
                new PropertyChangedCallback(OnRenderDataTemplateChanged)));
        #endregion //Member Variables

        #region Properties

        #region HasRenderDataTemplate

        /// <summary>
        /// Returns a boolean indicating if the <see cref="RenderDataTemplate"/> was set.
        /// </summary>
        /// <seealso cref="RenderDataTemplate"/>
        /// <seealso cref="HasRenderDataTemplateProperty"/>
        [Description("Returns a boolean indicating if the RenderDataTemplate was set.")]
        [Category("Behavior")]
        [Bindable(true)]
        [ReadOnly(true)]
        public bool HasRenderDataTemplate
        {
            get
            {
                return (bool)this.GetValue(ControlHostEditor.HasRenderDataTemplateProperty);
            }
        }

        private static void OnRenderDataTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Null clears the local value, so HasRenderDataTemplate falls back to its registered
            // default of false. Any template sets it to true.
            d.SetValue(ControlHostEditor.HasRenderDataTemplatePropertyKey,
                e.NewValue != null ? Infragistics.KnownBoxes.TrueBox : DependencyProperty.UnsetValue);
        }
        #endregion //HasRenderDataTemplate

        #region RenderDataTemplate

        /// <summary>
        /// Returns or sets the template used to provide the template when in edit mode
        /// </summary>
        /// <remarks>
        /// <para class="body">If the RenderDataTemplate is <see langword="null"/> then a default render data template will
        /// be used for the type specified</para>
        ///	</remarks>
        /// <seealso cref="HasRenderDataTemplate"/>
        /// <seealso cref="RenderDataTemplateProperty"/>
        [Description("Returns or sets the template used to provide the template when in edit mode")]
        [Category("Behavior")]
        [Bindable(true)]
        public DataTemplate RenderDataTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(ControlHostEditor.RenderDataTemplateProperty);
            }
            set
            {
                this.SetValue(ControlHostEditor.RenderDataTemplateProperty, value);
            }
        }
        #endregion //RenderDataTemplate
        #endregion


        #region Member Variables
        private static readonly DependencyPropertyKey HasEditDataTemplatePropertyKey =
        DependencyProperty.RegisterReadOnly("HasEditDataTemplate", typeof(bool), typeof(ControlHostEditor),
        new FrameworkPropertyMetadata(Infragistics.KnownBoxes.FalseBox));

        /// <summary>
        /// EN : Identifies the <see cref="HasEditDataTemplateProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty HasEditDataTemplateProperty =
            HasEditDataTemplatePropertyKey.DependencyProperty;

        /// <summary>
        /// EN : Identifies the <see cref="EditDataTemplateProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty EditDataTemplateProperty =
            DependencyProperty.Register("EditDataTemplate", typeof(DataTemplate), typeof(ControlHostEditor),
            new FrameworkPropertyMetadata(
            null,
            new PropertyChangedCallback(OnEditDataTemplateChanged)));

        #endregion //Member Variables

        #region Properties

        #region HasEditDataTemplate

        [Description("Returns a boolean indicating if the EditDataTemplate was set.")]
        [Category("Behavior")]
        [Bindable(true)]
        [ReadOnly(true)]
        public bool HasEditDataTemplate
        {
            get
            {
                return (bool)this.GetValue(ControlHostEditor.HasEditDataTemplateProperty);
            }

        }

        private static void OnEditDataTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Mirrors the render case: a non-null EditDataTemplate sets HasEditDataTemplate to
            // true, and null returns it to false.
            d.SetValue(ControlHostEditor.HasEditDataTemplatePropertyKey,
            e.NewValue != null ? Infragistics.KnownBoxes.TrueBox : DependencyProperty.UnsetValue);


        }

        #endregion //HasEditDataTemplate

        #region EditDataTemplate
        [Description("Returns or sets the template used to provide the template when in edit mode")]
        [Category("Behavior")]
        [Bindable(true)]
        private DataTemplate EditDataTemplateMain;

        public DataTemplate EditDataTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(ControlHostEditor.EditDataTemplateProperty);
            }
            set
            {
                this.SetValue(ControlHostEditor.EditDataTemplateProperty, value);
            }
        }

        #endregion //EditDataTemplate
        #endregion //End Properties

        #region IEditor Members

        #region EditorProperty

        /// <summary>
        /// Inherits lets every descendant in the template read the owning editor.
        /// OverridesInheritanceBehavior lets the value also cross element-tree boundaries such as
        /// popups.
        /// </summary>
        private static readonly DependencyPropertyKey EditorPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("Editor", typeof(ControlHostEditor),
            typeof(ControlHostEditor),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior));

        /// <summary>
        /// Identifies the <see cref="EditorProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty EditorProperty =
            EditorPropertyKey.DependencyProperty;

        /// <summary>
        /// Returns the <see cref="ControlHostEditor"/>
        /// </summary>
        /// <param name="d">Dependency object from which to obtain the value</param>
        public static ControlHostEditor GetEditor(DependencyObject d)
        {
            // Returns null for an element that is not inside any ControlHostEditor.
            return (ControlHostEditor)d.GetValue(ControlHostEditor.EditorProperty);
        }
        #endregion // EditorProperty

        #endregion // IEditor Members

        #region Other

        private bool MoveFocus(IInputElement src, bool next)
        {
            return this.MoveFocus(src, next ? FocusNavigationDirection.Next : FocusNavigationDirection.Previous);
        }

        private bool MoveFocus(IInputElement src, FocusNavigationDirection direction)
        {
            // Only a FrameworkElement or a FrameworkContentElement can move focus here. Any other
            // input element, or null, returns false, which leaves Tab unhandled.
            FrameworkElement element = src as FrameworkElement;
            TraversalRequest request = new TraversalRequest(direction);

            if (element != null)
                return element.MoveFocus(request);
            else
            {
                FrameworkContentElement contentElement = src as FrameworkContentElement;

                if (contentElement != null)
                    return contentElement.MoveFocus(request);
            }

            return false;
        }

        private void OnFocusSiteGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When focus lands on the focus site itself, it is pushed to the first inner control,
            // or to the last one when arriving by Shift+Tab. For example, Shift+Tab from the next
            // cell lands on the last control inside this editor.
            if (e.NewFocus == _focusSite)
            {
                // The Tab key state is read at focus time, so focus gained by a mouse click always
                // goes to the first inner control.
                FocusNavigationDirection direction = Keyboard.IsKeyDown(Key.Tab) &&
                    Keyboard.Modifiers == ModifierKeys.Shift ?
                    FocusNavigationDirection.Last : FocusNavigationDirection.First;

                this.MoveFocus(_focusSite, direction);
            }
        }
        #endregion // Other
    }
    #endregion // ControlHostEditor
}
