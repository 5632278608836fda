/*
 * A DataPresenter value editor that hosts templated content for values of any type, with separate
 * render and edit DataTemplates and read-only flags that report whether each was set. Each editor
 * stores itself in an inherited attached Editor property, so elements inside its content can find
 * it through GetEditor. When embedded, it keeps Tab navigation inside the hosted content: focus
 * that arrives on the focus site is passed to the site's first or last element, and Tab or
 * Shift+Tab move between elements. On unload it clears bindings and detaches content, unless focus
 * is in a tab control or a tab change is detected.
 */
using Infragistics;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Helpers;
using JalroTra.ControlLib;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace JalroTra
{
    [TemplatePart(Name = "PART_FocusBefore", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_FocusAfter", Type = typeof(FrameworkElement))]
    public class ControlHostEditor : ValueEditor
    {
        #region Member Variables
        /// <summary>
        /// Optional template parts placed before and after the hosted content; they are collapsed
        /// when not embedded, and when Tab moves focus onto either one the key is left unhandled.
        /// </summary>
        private FrameworkElement _focusBefore = null;
        private FrameworkElement _focusAfter = null;
        /// <summary>
        /// The focus site currently subscribed for GotKeyboardFocus, kept so the handler can be
        /// detached when the site changes.
        /// </summary>
        private IInputElement _focusSite = null;

        /// <summary>
        /// Read-only flag written only through its private key by OnRenderDataTemplateChanged;
        /// callers can read it but not set it.
        /// </summary>
        private static readonly DependencyPropertyKey HasRenderDataTemplatePropertyKey;
        public static readonly DependencyProperty HasRenderDataTemplateProperty;

        public static readonly DependencyProperty RenderDataTemplateProperty;

        private static readonly DependencyPropertyKey HasEditDataTemplatePropertyKey;
        public static readonly DependencyProperty HasEditDataTemplateProperty;

        public static readonly DependencyProperty EditDataTemplateProperty;

        private static readonly DependencyPropertyKey EditorPropertyKey;
        public static readonly DependencyProperty EditorProperty;
        #endregion // Member Variables

        #region Constructor
        static ControlHostEditor()
        {
            HasRenderDataTemplatePropertyKey = DependencyProperty.RegisterReadOnly("HasRenderDataTemplate",
                typeof(bool), typeof(ControlHostEditor), new FrameworkPropertyMetadata(KnownBoxes.FalseBox));
            HasRenderDataTemplateProperty = ControlHostEditor.HasRenderDataTemplatePropertyKey.DependencyProperty;

            RenderDataTemplateProperty = DependencyProperty.Register("RenderDataTemplate",
                typeof(DataTemplate), typeof(ControlHostEditor), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(ControlHostEditor.OnRenderDataTemplateChanged)));

            HasEditDataTemplatePropertyKey = DependencyProperty.RegisterReadOnly("HasEditDataTemplate",
                typeof(bool), typeof(ControlHostEditor), new FrameworkPropertyMetadata(KnownBoxes.FalseBox));
            HasEditDataTemplateProperty = ControlHostEditor.HasEditDataTemplatePropertyKey.DependencyProperty;

            EditDataTemplateProperty = DependencyProperty.Register("EditDataTemplate",
                typeof(DataTemplate), typeof(ControlHostEditor), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(ControlHostEditor.OnEditDataTemplateChanged)));

            // Attached, inherited property that every editor sets to itself, so descendants can
            // resolve their hosting editor with GetEditor; OverridesInheritanceBehavior lets the
            // value flow across content boundaries where inheritance would normally stop.
            EditorPropertyKey = DependencyProperty.RegisterAttachedReadOnly("Editor", typeof(ControlHostEditor), typeof(ControlHostEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior));
            EditorProperty = ControlHostEditor.EditorPropertyKey.DependencyProperty;

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ControlHostEditor), new FrameworkPropertyMetadata(typeof(ControlHostEditor)));

            // Content stretches by default so hosted templates fill the editor's area.
            Control.HorizontalContentAlignmentProperty.OverrideMetadata(typeof(ControlHostEditor), new FrameworkPropertyMetadata(KnownBoxes.HorizontalAlignmentStretchBox));
            Control.VerticalContentAlignmentProperty.OverrideMetadata(typeof(ControlHostEditor), new FrameworkPropertyMetadata(KnownBoxes.VerticalAlignmentStretchBox));

            // ValueType defaults to object; together with CanEditType and CanRenderType returning
            // true, the editor accepts values of any type.
            ValueEditor.ValueTypeProperty.OverrideMetadata(typeof(ControlHostEditor), new FrameworkPropertyMetadata(typeof(object)));
        }

        public ControlHostEditor()
        {
            // The Editor value is set in the constructor, before any template content exists, so
            // children see it as soon as they join the tree.
            this.SetValue(ControlHostEditor.EditorPropertyKey, this);
            this.Unloaded += ControlHostEditor_Unloaded;
        }

        private void ControlHostEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            // Cleanup runs only when some element has keyboard focus, that element's type is not
            // named TabItemEx, and it is not inside a XamTabControl.
            if (Keyboard.FocusedElement != null && Keyboard.FocusedElement.GetType().Name.Equals("TabItemEx") == false
                && ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject, typeof(Infragistics.Windows.Controls.XamTabControl)) == null)
            {
                // Inside a grid cell the tab-change check is made on the cell's DataPresenter,
                // otherwise on the editor itself; a detected tab change also skips cleanup.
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
                // From here the editor is torn down: removing the handler makes this cleanup run
                // once, and all bindings on the editor are cleared.
                this.Unloaded -= ControlHostEditor_Unloaded;
                BindingOperations.ClearAllBindings(this);
                AutoCompleteTextBox _searchTextBox = ControlFunction.GetAutoCompleteControl(this);
                if (_searchTextBox != null)
                {
                    BindingOperations.ClearAllBindings(_searchTextBox);
                    // The editor's first visual child is cast to Grid and removed from the visual
                    // tree.
                    Grid _grid = (Grid)VisualTreeHelper.GetChild(this, 0);
                    this.RemoveVisualChild(_grid);
                }
            }
        }
        #endregion // Constructor

        #region Base Class Overrides
        /// <summary>
        /// Text form of Value captured when edit mode starts; if Value is null at that moment, the
        /// value from the previous capture is kept.
        /// </summary>
        private string oValue;
        public string OldValue
        {
            get { return oValue; }
            set { oValue = value; }
        }
        protected override void OnEditModeStarted(EditModeStartedEventArgs args)
        {
            if (this.Value != null)
            {
                // ToString is used, so OldValue holds a string whatever the value's type.
                OldValue = this.Value.ToString();
            }
            base.OnEditModeStarted(args);
        }


        #region CanEditType
        /// <summary>
        /// Returns true for every type; the hosted template decides how a value is shown or edited.
        /// </summary>
        public override bool CanEditType(Type type)
        {
            return true;
        }
        #endregion //CanEditType

        #region CanRenderType
        public override bool CanRenderType(Type type)
        {
            return true;
        }
        #endregion //CanRenderType

        #region OnApplyTemplate
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this._focusBefore = this.GetTemplateChild("PART_FocusBefore") as FrameworkElement;
            this._focusAfter = this.GetTemplateChild("PART_FocusAfter") as FrameworkElement;

            // When the editor is not embedded, the focus markers are collapsed so they take no
            // space and cannot receive focus.
            if (!this.IsEmbedded)
            {
                if (this._focusBefore != null)
                    this._focusBefore.Visibility = Visibility.Collapsed;

                if (this._focusAfter != null)
                    this._focusAfter.Visibility = Visibility.Collapsed;
            }
        }
        #endregion //OnApplyTemplate

        #region OnFocusSiteChanged
        protected override void OnFocusSiteChanged()
        {
            base.OnFocusSiteChanged();

            // Detaches from the previous focus site before attaching to the new one, so only the
            // current site triggers OnFocusSiteGotKeyboardFocus and the handler is never attached
            // twice.
            if (this._focusSite != null)
                this._focusSite.GotKeyboardFocus -= new KeyboardFocusChangedEventHandler(OnFocusSiteGotKeyboardFocus);

            this._focusSite = this.FocusSite as IInputElement;

            if (this._focusSite != null)
                this._focusSite.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(OnFocusSiteGotKeyboardFocus);
        }
        #endregion //OnFocusSiteChanged

        #region OnKeyDown
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Only Tab in an embedded editor is handled here; every other key goes straight to the
            // base.
            if (e.Key == Key.Tab && this.IsEmbedded)
            {
                bool forward;

                // Plain Tab moves forward and Shift+Tab backward; any other modifier combination
                // returns without calling base.OnKeyDown.
                if (Keyboard.Modifiers == ModifierKeys.None)
                    forward = true;
                else if (Keyboard.Modifiers == ModifierKeys.Shift)
                    forward = false;
                else
                    return;

                IInputElement oldFocus = Keyboard.FocusedElement;

                // The key is marked handled only when focus actually moved to a new element that
                // is not one of the focus markers; otherwise it reaches the base unhandled.
                if (this.MoveFocus(oldFocus, forward))
                {
                    if (oldFocus != Keyboard.FocusedElement &&
                        Keyboard.FocusedElement != this._focusBefore &&
                        Keyboard.FocusedElement != this._focusAfter)
                    {
                        e.Handled = true;
                    }
                }
            }

            base.OnKeyDown(e);
        }
        #endregion //OnKeyDown
        #endregion // Base Class Overrides

        #region Public Methods

        #region Properties

        #region RenderDataTemplate

        /// <summary>
        /// Returns a boolean indicating if the RenderDataTemplate was set.
        /// </summary>
        [ReadOnly(true)]
        [Bindable(true)]
        [Category("Behavior")]
        [Description("Returns a boolean indicating if the RenderDataTemplate was set.")]
        public bool HasRenderDataTemplate
        {
            get
            {
                return (bool)this.GetValue(ControlHostEditor.HasRenderDataTemplateProperty);
            }
        }

        /// <summary>
        /// Sets HasRenderDataTemplate to true when a template is assigned, and clears the local
        /// value when the template is null, so the flag falls back to its default of false.
        /// </summary>
        static private void OnRenderDataTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetValue(ControlHostEditor.HasRenderDataTemplatePropertyKey, e.NewValue != null ? KnownBoxes.TrueBox : DependencyProperty.UnsetValue);
        }

        /// <summary>
        /// Returns or sets the template used to provide the template when in edit mode
        /// </summary>
        [Bindable(true)]
        [Category("Behavior")]
        [Description("Returns or sets the template used to provide the template when in edit mode")]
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

        #region EditDataTemplate

        /// <summary>
        /// Returns a boolean indicating if the EditDataTemplate was set.
        /// </summary>
        [ReadOnly(true)]
        [Bindable(true)]
        [Category("Behavior")]
        [Description("Returns a boolean indicating if the EditDataTemplate was set.")]
        public bool HasEditDataTemplate
        {
            get
            {
                return (bool)this.GetValue(ControlHostEditor.HasEditDataTemplateProperty);
            }
        }

        /// <summary>
        /// Works like OnRenderDataTemplateChanged for the edit template: a null template returns
        /// the flag to false.
        /// </summary>
        static private void OnEditDataTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetValue(ControlHostEditor.HasEditDataTemplatePropertyKey, e.NewValue != null ? KnownBoxes.TrueBox : DependencyProperty.UnsetValue);
        }

        [Bindable(true)]
        [Category("Behavior")]
        [Description("Returns or sets the template used to provide the template when in edit mode")]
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

        #endregion //Properties

        #endregion //Public Methods

        #region Private Methods

        #region GetEditor
        /// <summary>
        /// Reads the inherited Editor value, so for an element inside an editor's content this
        /// returns that editor.
        /// </summary>
        public static ControlHostEditor GetEditor(DependencyObject d)
        {
            return (ControlHostEditor)d.GetValue(ControlHostEditor.EditorProperty);
        }
        #endregion //GetEditor

        #region MoveFocus
        /// <summary>
        /// Maps the Tab direction to Next or Previous traversal.
        /// </summary>
        private bool MoveFocus(IInputElement src, bool next)
        {
            return this.MoveFocus(src, next ? FocusNavigationDirection.Next : FocusNavigationDirection.Previous);
        }

        /// <summary>
        /// Only FrameworkElement and FrameworkContentElement can request traversal here; any other
        /// source returns false and moves nothing.
        /// </summary>
        private bool MoveFocus(IInputElement src, FocusNavigationDirection direction)
        {
            FrameworkElement fwe = src as FrameworkElement;
            TraversalRequest tr = new TraversalRequest(direction);

            if (fwe != null)
                return fwe.MoveFocus(tr);

            FrameworkContentElement fce = src as FrameworkContentElement;

            if (fce != null)
                return fce.MoveFocus(tr);

            return false;
        }
        #endregion //MoveFocus

        #region OnFocusSiteGotKeyboardFocus
        private void OnFocusSiteGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Acts only when the focus site itself gets focus, not one of its children, and passes
            // focus into its content: to the last element when Shift+Tab is held, otherwise to the
            // first.
            if (e.NewFocus == this._focusSite)
            {
                var dir = Keyboard.IsKeyDown(Key.Tab) &&
                          Keyboard.Modifiers == ModifierKeys.Shift
                              ? FocusNavigationDirection.Last
                              : FocusNavigationDirection.First;

                this.MoveFocus(this._focusSite, dir);
            }
        }
        #endregion //OnFocusSiteGotKeyboardFocus
        #endregion //Private Methods
    }
}
