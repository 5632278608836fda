/*
 * Report toolbar control whose buttons raise keyboard shortcuts: clicks that bubble up from its
 * buttons are mapped by button name to a key combination, which is passed to WinAPISenkey.SenKey.
 * It also exposes the toolbar items and lets callers attach or detach their own Click handlers on
 * the whole control. DisableOpacity and IsInEditMode are held as dependency properties. The
 * constructor and most methods first pass their arguments to Call.Method under
 * "WeltaLor.ReportToolBar", and a non-null reply skips the local code; edit-mode changes are only
 * forwarded there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Sm;
using JalroTra;

namespace LorlaNor
{
    public partial class ReportToolBar : UserControl
    {
        /// <summary>
        /// Defaults to 0.3; this file only stores and returns the value.
        /// </summary>
        public static readonly DependencyProperty DisableOpacityProperty =
              DependencyProperty.Register
                (
                   "DisableOpacity",
                   typeof(double),
                   typeof(ReportToolBar),
                   new UIPropertyMetadata(0.3)
                );
        /// <summary>
        /// OnEditModeChanged runs through the metadata only when the stored value actually changes,
        /// including changes made by bindings that bypass the CLR setter.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty =
                DependencyProperty.Register
                (
                    "IsInEditMode",
                    typeof(bool),
                    typeof(ReportToolBar),
                    new UIPropertyMetadata(false, OnEditModeChanged)
                );

        public ReportToolBar()
        {
            object[] oPara = { this };
            // If the hook answers, InitializeComponent is skipped, so the XAML parts such as
            // tbReport are not loaded.
            if (Call.Method("WeltaLor.ReportToolBar", "ReportToolBarConstructor", null, oPara) != null) { return; }

            this.InitializeComponent();
        }

        private void ToolBarButton_Click(object sender, RoutedEventArgs e)
        {
            object[] oPara = { this, sender, e };
            if (Call.Method("WeltaLor.ReportToolBar", "ToolBarButton_Click", null, oPara) != null) { return; }

            // Any exception in the switch, including one from a click whose original source is not
            // a Button, is logged through ErrorLog.CatchMessage instead of propagating; button
            // names not listed do nothing.
            Button tbButn = e.OriginalSource as Button;
            try {
                switch (tbButn.Name) {
                    case "btnEdit":
                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F3); break;
                    case "btnPrint":
                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F7); break;
                    case "btnDetail":
                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F5); break;
                    case "btnOption":
                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F11); break;
                    case "btnExport":
                        WinAPISenkey.SenKey(ModifierKeys.Control, Key.S); break;
                }
            } catch (Exception ex) {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        public void AddButtonClick(Delegate handler)
        {
            object[] oPara = { this, handler };
            if (Call.Method("WeltaLor.ReportToolBar", "AddButtonClick", null, oPara) != null) { return; }

            // Click is a bubbling routed event, so the handler also receives clicks from every
            // button inside the control.
            this.AddHandler(ButtonBase.ClickEvent, handler);
        }
        public void RemoveButtonClick(RoutedEventHandler handler)
        {
            object[] oPara = { this, handler };
            if (Call.Method("WeltaLor.ReportToolBar", "RemoveButtonClick", null, oPara) != null) { return; }

            this.RemoveHandler(ButtonBase.ClickEvent, handler);
        }
        public ButtonCollection Buttons
        {
            get
            {
                // Returns null rather than an empty collection when the toolbar has no items;
                // items that are not ToolBarButton are added as null by the as-cast.
                if (this.tbReport.Items.Count == 0) { return null; }
                ButtonCollection btnC = new ButtonCollection();
                for (int i = 0; i < this.tbReport.Items.Count; i++) {
                    ToolBarButton btn = this.tbReport.Items[i] as ToolBarButton;
                    btnC.Add(btn);
                }
                return btnC;
            }
        }
        public double DisableOpacity
        {
            get { return (double)GetValue(DisableOpacityProperty); }
            set { SetValue(DisableOpacityProperty, value); }
        }
        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set 
            {
                SetValue(IsInEditModeProperty, value);
                // The CLR setter calls the instance hook on every set, even with an unchanged
                // value, in addition to the static callback that runs only on a change.
                this.OnIsInEditModeChanged();
            }
        }
        static public void OnEditModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            object[] oPara = { sender, e };
            Call.Method("WeltaLor.ReportToolBar", "OnEditModeChanged", null, oPara);
        }
        private void OnIsInEditModeChanged()
        {
            object[] oPara = { this };
            Call.Method("WeltaLor.ReportToolBar", "OnIsInEditModeChanged", null, oPara);
        }
    }
}
