/*
 * Toolbar control that turns button clicks into actions. Most buttons send a keystroke through
 * WinAPISenkey for the focused view to handle, Replace raises the Cm_Replace event, and Calculator
 * and Feedback launch outside tools. One routed Click handler on tbHDDT dispatches by button name
 * and logs any exception instead of letting it propagate. The Replace button is disabled at load
 * when nobody has subscribed, and NumberRecord disables the record-dependent buttons when there
 * are no records.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Input;
using SmErrorLib;
using JalroTra;

namespace LorlaNor
{
    public partial class ToolBarHDDT : UserControl
    {
        /// <summary>
        /// The default is -1, but WPF does not run the change callback for a default value, so
        /// these buttons stay enabled until a value is actually set.
        /// </summary>
        public static readonly DependencyProperty NumberRecordProperty =
            DependencyProperty.Register("NumberRecord", typeof(int), typeof(ToolBarHDDT),
                new PropertyMetadata(-1, OnNumberRecordPropertyChanged));

        public delegate void Execute();

        public ToolBarHDDT()
        {
            InitializeComponent();

            // A single handler on the container catches Click bubbling up from every child button,
            // so a new button needs only a matching case by Name.
            tbHDDT.AddHandler(Button.ClickEvent, new RoutedEventHandler(ToolBarButton_Click));
            Loaded += ListToolBar_Loaded;
        }

        event Execute replaceHandler;
        public event Execute Cm_Replace
        {
            add { replaceHandler += value; }
            remove { replaceHandler -= value; }
        }
        void ToolBarButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = e.OriginalSource as Button;
            try
            {
                switch (btn.Name)
                {
                    case "btnView":
                        WinAPISenkey.SenKey(ModifierKeys.Shift, Key.V);
                        break;
                    case "btnDetail":
                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F5);
                        break;
                    case "btnReleased":
                        WinAPISenkey.SenKey(ModifierKeys.Shift, Key.R);
                        break;
                    case "btnReplace":
                        // The event is raised only when at least one subscriber exists, and with
                        // none the click does nothing.
                        if (replaceHandler != null) replaceHandler();
                        break;
                    case "btnAdjusted":
                        WinAPISenkey.SenKey(ModifierKeys.Shift, Key.A);
                        break;
                    case "btnCancelling":
                        WinAPISenkey.SenKey(ModifierKeys.Shift, Key.C);
                        break;
                    case "btnCalculator":
                        Process.Start("calc.exe");
                        break;
                    case "btnExport":
                        WinAPISenkey.SenKey(ModifierKeys.Control, Key.S);
                        break;
                    case "btnRefresh":
                        WinAPISenkey.SenKey(ModifierKeys.Control, Key.R);
                        break;
                    case "btnFeedBack":
                        BrowseHelper.CallFeedback();
                        break;
                    case "btnHelp":
                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F1);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        void ListToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            // This is checked once at load, so Cm_Replace must be subscribed before the control
            // loads or the button stays disabled.
            if (replaceHandler == null)
            {
                (FindName("btnReplace") as Button).IsEnabled = false;
            }
        }

        public int NumberRecord
        {
            get { return (int)GetValue(NumberRecordProperty); }
            set { SetValue(NumberRecordProperty, value); }
        }

        private static void OnNumberRecordPropertyChanged(DependencyObject dependencyObject,
                                                              DependencyPropertyChangedEventArgs e)
        {

            ToolBarHDDT obj = (ToolBarHDDT)dependencyObject;
            // A count of zero or less disables View, Released, Adjusted, Cancelling and Replace,
            // and nothing here re-enables them if the count later rises.
            if (obj.NumberRecord <= 0)
            {
                (obj.FindName("btnReleased") as Button).IsEnabled = false;
                (obj.FindName("btnAdjusted") as Button).IsEnabled = false;
                (obj.FindName("btnCancelling") as Button).IsEnabled = false;
                (obj.FindName("btnReplace") as Button).IsEnabled = false;
                (obj.FindName("btnView") as Button).IsEnabled = false;
            }
        }
    }
}
