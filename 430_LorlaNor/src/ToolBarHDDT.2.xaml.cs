/*
 * Toolbar control whose buttons mostly act by sending keyboard shortcuts through WinAPISenkey,
 * leaving the work to whatever handles those keys. btnReplace instead raises Cm_Replace,
 * btnCalculator starts calc.exe and btnFeedBack calls BrowseHelper. One Click handler on tbHDDT
 * dispatches by button name. This class only ever disables buttons: btnReplace on load when
 * Cm_Replace has no subscriber, and five record-related buttons whenever NumberRecord changes to
 * zero or less.
 */
namespace LorlaNor
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    public partial class ToolBarHDDT : UserControl
    {
        public delegate void Execute();
        public ToolBarHDDT()
        {
            // Required to initialize variables
            InitializeComponent();
            // Click bubbles up from every button inside tbHDDT, so one handler serves them all,
            // and e.OriginalSource identifies the clicked button.
            tbHDDT.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ToolBarButton_Click));
            this.Loaded += ListToolBar_Loaded;
        }
        private event Execute _cmReplace;
        /// <summary>
        /// Subscribers must be added before Loaded fires; otherwise btnReplace has already been
        /// disabled.
        /// </summary>
        public event Execute Cm_Replace
        {
            add { _cmReplace += value; }
            remove { _cmReplace -= value; }
        }

        /// <summary>
        /// Names not listed do nothing. Any exception from a key send, calc.exe or the feedback
        /// call is logged rather than propagated.
        /// </summary>
        private void ToolBarButton_Click(object sender, RoutedEventArgs e)
        {

            Button _but = e.OriginalSource as Button;
            try
            {
                switch (_but.Name)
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
                        if (_cmReplace != null) _cmReplace();
                        break;
                    case "btnAdjusted":
                        WinAPISenkey.SenKey(ModifierKeys.Shift, Key.A);
                        break;
                    case "btnCancelling":
                        WinAPISenkey.SenKey(ModifierKeys.Shift,Key.C);
                        break;
                    case "btnCalculator":
                        System.Diagnostics.Process.Start("calc.exe");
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
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }


        }

        public int NumberRecord
        {
            get
            {
                return (int)GetValue(NumberRecordProperty);
            }
            set
            {
                SetValue(NumberRecordProperty, value);
            }
        }
        private void ListToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            if (_cmReplace == null)
                (tbHDDT.FindName("btnReplace") as Button).IsEnabled = false;
        }
        /// <summary>
        /// The default of -1 does not invoke the change callback, so the buttons keep their XAML
        /// state until a value is set.
        /// </summary>
        public static readonly DependencyProperty NumberRecordProperty =
            DependencyProperty.Register("NumberRecord", typeof(Int32), typeof(ToolBarHDDT), new PropertyMetadata(-1, OnNumberRecordPropertyChanged));

        private static void OnNumberRecordPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {

            ToolBarHDDT _this = (ToolBarHDDT)dependencyObject;
            // This only disables buttons; a later positive NumberRecord does not re-enable them.
            if (_this.NumberRecord <= 0)
            {
                (_this.tbHDDT.FindName("btnReleased") as Button).IsEnabled = false;
                (_this.tbHDDT.FindName("btnAdjusted") as Button).IsEnabled = false;
                (_this.tbHDDT.FindName("btnCancelling") as Button).IsEnabled = false;
                (_this.tbHDDT.FindName("btnReplace") as Button).IsEnabled = false;
                (_this.tbHDDT.FindName("btnView") as Button).IsEnabled = false;
            }
        }
    }
}
