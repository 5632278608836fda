/*
 * Toolbar that turns button clicks into simulated keystrokes, so the focused window reacts as if
 * the shortcut had been pressed. One routed handler on tbReport serves all the buttons by
 * switching on the button's Name. The calculator and feedback buttons act directly. The filter
 * button is shown only when the system variable M_MH_LOC_CK is "1".
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using SmErrorLib;

namespace LorlaNor
{
    public partial class PrintToolBar 
    {
        public PrintToolBar()
        {
            InitializeComponent();
            // Click bubbles up from each child button, so registering once on the container covers
            // them all.
            tbReport.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ToolBarButton_Click));
            // In the designer no system object is available, so setup stops before reading system
            // variables.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            var checkInputStoreOperation = JalroTra.StartupBase.SysObj.GetSysVar("M_MH_LOC_CK").ToString().Trim();
            if (checkInputStoreOperation != "1")
                btnFilter.Visibility = Visibility.Collapsed;
        
        }
      
        /// <summary>
        /// Names not listed do nothing; if the click did not come from a Button, btn is null and
        /// the resulting exception is caught and logged like any other failure.
        /// </summary>
        private void ToolBarButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = e.OriginalSource as Button;
            try
            {
                switch (btn.Name)
                {
                    case "btnEdit":
                        WinAPISenkey.SenKey(ModifierKeys.None,Key.F3);
                        break;
                    case "btnPrint":
                        WinAPISenkey.SenKey(ModifierKeys.None,Key.F7);
                        break;
                    case "btnDetail":
                       WinAPISenkey.SenKey(ModifierKeys.None,Key.F5);
                        break;
                    case "btnOption":
                        WinAPISenkey.SenKey(ModifierKeys.None,Key.F9);
                        break;
                    case "btnExport":
                        // Export, refresh and filter send Control+letter combinations, while the
                        // other buttons send bare function keys.
                        WinAPISenkey.SenKey(ModifierKeys.Control,Key.S);
                        break;
                    case "btnRefresh":
                        WinAPISenkey.SenKey(ModifierKeys.Control,Key.R);
                        break;
                    case "btnFilter":
                        WinAPISenkey.SenKey(ModifierKeys.Control,Key.L);
                        break;
                    case "btnCalculator":
                        Process.Start("calc.exe");
                        break;
                    case "btnFeedBack":
                        LorlaNor.BrowseHelper.CallFeedback();
                        break;
                    case "btnHelp":
                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F1);
                        break;
                }
            }
            catch (Exception exc)
            {
                // Failures from sending keys or starting the calculator are logged rather than
                // passed on to the UI.
                ErrorLog.CatchMessage(exc);
            }
        }
    }
}
