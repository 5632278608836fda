using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System;
using Infragistics;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.DataPresenter;
using System.ComponentModel;
using JalroTra.ControlLib;
using Infragistics.Windows.Controls;

namespace JalroTra
{
	#region ControlHostEditor Class
	/// <summary>
	/// Represents a hosting Control element within a XamDataGrid container.
	/// </summary>
	[TemplatePart(Name = "PART_FocusBefore", Type = typeof(FrameworkElement))]
	[TemplatePart(Name = "PART_FocusAfter", Type = typeof(FrameworkElement))]
    public class ControlHostEditor : ValueEditor
	{
		#region Member Variables

		private FrameworkElement	_focusBefore;
		private FrameworkElement	_focusAfter;
		private IInputElement		_focusSite;

		#endregion Member Variables

		#region Constructors

		/// <summary>
		/// Static metadata applies to every instance. Content alignment is stretched so the hosted
		/// control fills the whole cell instead of sizing to its content.
		/// </summary>
		static ControlHostEditor()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ControlHostEditor), new FrameworkPropertyMetadata(typeof(ControlHostEditor)));

			Control.HorizontalContentAlignmentProperty.OverrideMetadata(typeof(ControlHostEditor), new FrameworkPropertyMetadata(KnownBoxes.HorizontalAlignmentStretchBox));
			Control.VerticalContentAlignmentProperty.OverrideMetadata(typeof(ControlHostEditor), new FrameworkPropertyMetadata(KnownBoxes.VerticalAlignmentStretchBox));

			// The ValueType default is object so that no value is converted to a narrower type,
			// which matches CanEditType and CanRenderType accepting every type.
			ValueTypeProperty.OverrideMetadata( typeof( ControlHostEditor ), 
				new FrameworkPropertyMetadata( typeof( object ) ) );
		}

		#endregion Constructors

        string oValue = null;
        public ControlHostEditor()
        {
            // Publishes this instance through the inherited attached Editor property, so any
            // element inside the template can reach it with GetEditor.
            SetValue(EditorPropertyKey, this);
            this.Unloaded += new RoutedEventHandler(ControlHostEditor_Unloaded);
        }

        void ControlHostEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            // Skip cleanup while focus is on a TabItemEx or inside a XamTabControl, or when the
            // tab changed. Switching tabs unloads the grid only for a while and reloads it, and
            // bindings cleared here would not come back.
            if (Keyboard.FocusedElement != null &&
                !Keyboard.FocusedElement.GetType().Name.Equals("TabItemEx") &&
                ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject, typeof(XamTabControl)) == null)
            {
                CellValuePresenter cvp = ControlFunction.GetCellValuePresenter(this);
                if (cvp != null)
                {
                    if (ControlFunction.IsTabChanged(cvp.DataPresenter))
                    {
                        return;
                    }
                }
                else
                {
                    if (ControlFunction.IsTabChanged(this))
                    {
                        return;
                    }
                }
                // From here on cleanup is final. The handler is detached first so it runs at most
                // once.
                this.Unloaded -= new RoutedEventHandler(ControlHostEditor_Unloaded);
                BindingOperations.ClearAllBindings(this);
                AutoCompleteTextBox act = ControlFunction.GetAutoCompleteControl(this);
                if (act != null)
                {
                    BindingOperations.ClearAllBindings(act);
                    // Assumes the first visual child is a Grid; any other type makes this cast
                    // throw.
                    Grid gd = (Grid)VisualTreeHelper.GetChild(this, 0);
                    base.RemoveVisualChild(gd);
                }
            }
        }

        /// <summary>
        /// Text of Value as it was when edit mode began. It stays null until an edit starts with a
        /// non-null Value.
        /// </summary>
        public string OldValue
        {
            set
            {
                oValue = value;
            }
            get
            {
                return oValue;
            }
        }

        protected override void OnEditModeStarted(EditModeStartedEventArgs args)
        {
            // A null Value sets OldValue to null.
            if (Value != null)
            {
                OldValue = Value.ToString();
            }
            else
            {
                OldValue = null;
            }
            base.OnEditModeStarted(args);
        }

		#region Base Class Overrides

		public override bool CanEditType( Type type )
		{
            return true;
		}

		public override bool CanRenderType( Type type )
		{
            return true;
		}

		/// <summary>
		/// Called when the template has been applied.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			this._focusBefore = GetTemplateChild("PART_FocusBefore") as FrameworkElement;
			this._focusAfter  = GetTemplateChild("PART_FocusAfter")  as FrameworkElement;

			// The focus site parts only serve as tab stops while hosted in a grid cell.
			if (!(IsEmbedded))
			{
				// If the control is not currentl embedded as an editor the make sure the focus 
				// site element are hidden so that embedded controls are the tab stop iterators
				if (null != _focusBefore)
					_focusBefore.Visibility = Visibility.Collapsed;

				if (null != _focusAfter)
					_focusAfter.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Called when the value of the <see cref="ValueEditor.FocusSite" />
		/// is assigned or changed.
		/// </summary>
		/// <remarks>
		/// <p class="note"><b>Note:</b> When overriding this method, be sure
		/// to call the base method.</p>
		/// </remarks>
		protected override void OnFocusSiteChanged()
		{
			base.OnFocusSiteChanged();

			// Detach from the previous focus site before hooking the new one. Otherwise a replaced
			// site keeps calling back and a reassigned one would fire twice.
			if (null != _focusSite)
			{
				_focusSite.GotKeyboardFocus -= new KeyboardFocusChangedEventHandler(this.OnFocusSiteGotKeyboardFocus);
			}

			_focusSite = this.FocusSite as IInputElement;

			if (null != _focusSite)
			{
				_focusSite.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(this.OnFocusSiteGotKeyboardFocus);
			}
		}

		/// <summary>
		/// Called before the <see cref="UIElement.KeyDown">KeyDown</see> event occurs.
		/// </summary>
		/// <param name="e">Event information.</param>
		/// <remarks>
		/// <p class="note"><b>Note:</b> When overriding this method, be sure
		/// to call the base method.</p>
		/// </remarks>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// We have to do this for the situtations when the embedded editor isn't 
			// moving the focus in response to a tab request (i.e. there isn't enough
			// content for it to navigate to.) For now, we have to deal with just
			// the plain tab situation.
			if (e.Key == Key.Tab && this.IsEmbedded)
			{
				// Only plain Tab and Shift+Tab are handled. Any other modifier returns here
				// without reaching base.OnKeyDown.
				bool forward;

				if ( Keyboard.Modifiers == ModifierKeys.None )
					forward = true;
				else if ( Keyboard.Modifiers == ModifierKeys.Shift )
					forward = false;
				else
					return;

				// remember whether we have kb focus at the start
				IInputElement focusOrg = Keyboard.FocusedElement;

				// try to move the focus
				if (MoveFocus(focusOrg, forward))
				{
					// if the focus actually moved to another element that is not one of
					// the focus sites, mark the key as handled
					IInputElement fe = Keyboard.FocusedElement;
					// Leave the key unhandled if focus stayed put or only reached a focus site
					// part. The grid then moves on to the next cell.
					if ( focusOrg != fe
						&& fe != _focusBefore
						&& fe != _focusAfter )
					{
						e.Handled = true;
					}
				}
			}

			base.OnKeyDown(e);
		}

		#endregion Base Class Overrides

		#region Properties

		#region HasRenderDataTemplate

		/// <summary>
		/// Identifies the <see cref="HasRenderDataTemplate"/> dependency property
		/// </summary>
		private static readonly DependencyPropertyKey HasRenderDataTemplatePropertyKey = DependencyProperty.RegisterReadOnly("HasRenderDataTemplate", typeof(bool), typeof(ControlHostEditor), new FrameworkPropertyMetadata(KnownBoxes.FalseBox));
		public static readonly DependencyProperty HasRenderDataTemplateProperty = HasRenderDataTemplatePropertyKey.DependencyProperty;

		/// <summary>
		/// Returns a boolean indicating if the RenderDataTemplate was set.
		/// </summary>
		[Bindable(true), Category("Behavior"), ReadOnly(true), Description("Returns a boolean indicating if the RenderDataTemplate was set.")]
		public bool HasRenderDataTemplate
		{
			get { return (bool)this.GetValue(HasRenderDataTemplateProperty); }
		}

		private static void OnRenderDataTemplateChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			// UnsetValue clears the local value, so the flag falls back to its default of false
			// rather than storing false.
			d.SetValue( HasRenderDataTemplatePropertyKey, e.NewValue != null ? KnownBoxes.TrueBox : DependencyProperty.UnsetValue );
		}

		#endregion HasRenderDataTemplate	

		#region RenderDataTemplate

		/// <summary>
		/// Identifies the <see cref="RenderDataTemplate"/> dependency property
		/// </summary>
		public static readonly DependencyProperty RenderDataTemplateProperty = DependencyProperty.Register("RenderDataTemplate", typeof(DataTemplate), typeof(ControlHostEditor), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnRenderDataTemplateChanged)));

		/// <summary>
		/// Returns or sets the template used to provide the template when in edit mode
		/// </summary>
		[Bindable(true), Category("Behavior"), Description("Returns or sets the template used to provide the template when in edit mode")]
		public DataTemplate RenderDataTemplate
		{
			get { return (DataTemplate)this.GetValue(RenderDataTemplateProperty); }
			set { this.SetValue(RenderDataTemplateProperty, value); }
		}

		#endregion RenderDataTemplate

		#region HasEditDataTemplate

		/// <summary>
		/// Identifies the <see cref="HasEditDataTemplate"/> dependency property
		/// </summary>
		private static readonly DependencyPropertyKey HasEditDataTemplatePropertyKey = DependencyProperty.RegisterReadOnly("HasEditDataTemplate", typeof(bool), typeof(ControlHostEditor), new FrameworkPropertyMetadata(KnownBoxes.FalseBox));
		public static readonly DependencyProperty HasEditDataTemplateProperty = HasEditDataTemplatePropertyKey.DependencyProperty;

		/// <summary>
		/// Returns a boolean indicating if the EditDataTemplate was set.
		/// </summary>
		[Bindable(true), Category("Behavior"), ReadOnly(true), Description("Returns a boolean indicating if the EditDataTemplate was set.")]
		public bool HasEditDataTemplate
		{
			get { return (bool)this.GetValue(HasEditDataTemplateProperty); }
		}

		private static void OnEditDataTemplateChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			// Same rule as HasRenderDataTemplate: true while a template is set, default false once
			// it is cleared.
			d.SetValue( HasEditDataTemplatePropertyKey, e.NewValue != null ? KnownBoxes.TrueBox : DependencyProperty.UnsetValue );
		}

		#endregion HasEditDataTemplate	

		#region EditDataTemplate

		/// <summary>
		/// Identifies the EditDataTemplate dependency property
		/// </summary>
		public static readonly DependencyProperty EditDataTemplateProperty = DependencyProperty.Register("EditDataTemplate", typeof(DataTemplate), typeof(ControlHostEditor), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnEditDataTemplateChanged)));

        [Bindable(true), Category("Behavior"), Description("Returns or sets the template used to provide the template when in edit mode")]
        private DataTemplate EditDataTemplateMain;
		public DataTemplate EditDataTemplate
		{
			get { return (DataTemplate)this.GetValue(EditDataTemplateProperty); }
			set { this.SetValue(EditDataTemplateProperty, value); }
		}

		#endregion EditDataTemplate

		#endregion Properties	

		#region Public Methods

		/// <summary>
		/// Returns the ControlHostEditor this dependency object uses.
		/// </summary>
		/// <param name="d">The dependency object whose Editor this method returns.</param>
		/// <returns>A reference to the <see cref="ControlHostEditor"/> this element uses, or null if the object does not use one.</returns>
		public static ControlHostEditor GetEditor(DependencyObject d)
		{
			// Returns null when no ancestor set the Editor property; d must not be null.
			return (ControlHostEditor)d.GetValue(EditorProperty);
		}

		#endregion Public Methods

		#region Private Event Handlers

		// Supports tabbing to the hosted control if one is focusable.

		#region OnFocusSiteGotKeyboardFocus

		private void OnFocusSiteGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Acts only when the focus site itself takes focus, not one of its descendants. Focus
			// is then passed on to the hosted content: the last element for Shift+Tab, the first
			// otherwise.
			if (e.NewFocus == _focusSite)
			{
				FocusNavigationDirection direction =
					Keyboard.IsKeyDown(Key.Tab) && Keyboard.Modifiers == ModifierKeys.Shift ?
					FocusNavigationDirection.Last
					: FocusNavigationDirection.First;

				MoveFocus(_focusSite, direction);
			}
		}

		#endregion //OnFocusSiteGotKeyboardFocus	

		#endregion Private Event Handlers

		#region Private Methods

		#region MoveFocus
        
		private bool MoveFocus(IInputElement src, bool next)
		{
			return this.MoveFocus(src, next ? FocusNavigationDirection.Next : FocusNavigationDirection.Previous);
		}

		/// <summary>
		/// Only FrameworkElement and FrameworkContentElement can move focus. A null source or any
		/// other input element gives false, and the caller treats that as "not moved".
		/// </summary>
		private bool MoveFocus(IInputElement src, FocusNavigationDirection direction)
		{
			FrameworkElement fe	   = src as FrameworkElement;
			TraversalRequest tr    = new TraversalRequest(direction);
			 
			if (null != fe)
				return fe.MoveFocus(tr);

			FrameworkContentElement fce = src as FrameworkContentElement;

			if (null != fce)
				return fce.MoveFocus(tr);

			return false;
		}

		#endregion MoveFocus 
                
		#endregion Private Methods

       
        #region Dependency Properties

        /// <summary>
        /// Inherits lets descendants read the value. OverridesInheritanceBehavior lets it carry on
        /// where property inheritance would normally stop.
        /// </summary>
        private static readonly DependencyPropertyKey EditorPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("Editor", typeof(ControlHostEditor), typeof(ControlHostEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior));
        public static readonly DependencyProperty EditorProperty = EditorPropertyKey.DependencyProperty;



        #endregion


    }
	#endregion ControlHostEditor Class
}
