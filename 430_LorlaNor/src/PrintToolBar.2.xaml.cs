/*
 * Clicks on the report toolbar are turned into simulated key presses, so the hosting window's own
 * keyboard handling carries out each action, while a few buttons act directly. The nested
 * Browse.Wait class keeps a static dictionary of waiting windows keyed by an id, so they are
 * shown, hidden or reused by id. Wait.Show and Wait.Close pass the current StartupBase.Menu_Id as
 * the id, and Post does nothing when StartupBase.IsDoWaiting is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using System.Diagnostics;
using JalroTra;
using Button = System.Windows.Controls.Button;

namespace LorlaNor
{
    /// <summary>
    /// Interaction logic for PrintToolBar.xaml
    /// </summary>
    public partial class PrintToolBar : UserControl
    {
        public PrintToolBar()
        {
            InitializeComponent();
            // One handler attached to tbReport catches the Click event bubbling up from every
            // button inside it, so individual buttons need no handlers of their own.
            this.tbReport.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(this.ToolBarButton_Click));
            // In the designer the constructor stops here, so StartupBase.SysObj is not reached.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            string M_MH_LOC_CK = StartupBase.SysObj.GetSysVar("M_MH_LOC_CK").ToString().Trim();
            // The filter button stays visible only when the system variable, trimmed, equals "1";
            // Hidden keeps its space in the layout.
            if (M_MH_LOC_CK != "1")
            {
                btnFilter.Visibility = Visibility.Hidden;
            }
        }
        private void ToolBarButton_Click(object sender, RoutedEventArgs e)
        {
            Button rb = e.OriginalSource as Button;
            try
            {

                // The button's Name selects the action, and a name not listed here does nothing.
                // For example, btnExport sends Ctrl+S and btnPrint sends F7.
                switch (rb.Name)
                {
                    case "btnEdit":
                        WinAPISenkey.SenKey(ModifierKeys.None, System.Windows.Input.Key.F3);
                        break;
                    case "btnPrint":
                        WinAPISenkey.SenKey(ModifierKeys.None, System.Windows.Input.Key.F7);
                        break;
                    case "btnDetail":
                        WinAPISenkey.SenKey(ModifierKeys.None, System.Windows.Input.Key.F5);
                        break;
                    case "btnOption":
                        WinAPISenkey.SenKey(ModifierKeys.None, System.Windows.Input.Key.F9);
                        break;
                    case "btnExport":
                        WinAPISenkey.SenKey(ModifierKeys.Control, System.Windows.Input.Key.S);
                        break;
                    case "btnRefresh":
                        WinAPISenkey.SenKey(ModifierKeys.Control, System.Windows.Input.Key.R);
                        break;
                    case "btnFilter":
                        WinAPISenkey.SenKey(ModifierKeys.Control, System.Windows.Input.Key.L);
                        break;
                    case "btnCalculator":
                        Process.Start("calc.exe");
                        break;
                    case "btnFeedBack":
                        BrowseHelper.CallFeedback();
                        break;
                    case "btnHelp":
                        WinAPISenkey.SenKey(ModifierKeys.None, System.Windows.Input.Key.F1);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from an action is logged here, and the toolbar keeps working.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
    }

    public class Browse
    {
        public class Wait
        {
            /// <summary>
            /// This dictionary is static, so all callers share one waiting window per id.
            /// </summary>
            private static Dictionary<string, LorlaNor.FrmWaiting> list = new Dictionary<string, FrmWaiting>();

            /// <summary>
            /// If the id is already present the call returns early, so the first form registered
            /// under an id is kept.
            /// </summary>
            private static void Register(string id, FrmWaiting frm)
            {
                if (list.Any(x => x.Key == id)) return ;
                list.Add(id, frm);
            }

            public static void Post(string id, int state)
            {
                if (!StartupBase.IsDoWaiting) return;
                FrmWaiting frm = null;
                switch (state)
                {
                    case 1://show
                        frm = new FrmWaiting(6);
                        frm.Topmost = false;
                        frm.ShowAndRun();
                        // The indexer replaces any form already stored under this id with the new
                        // one.
                        list[id] = frm;
                        break;
                    case 2://close
                        // On a dictionary, FirstOrDefault returns a default pair with a null Key
                        // when nothing matches, so the Key comparison below detects an unknown id.
                        var item = list.FirstOrDefault(x => x.Key == id);
                        if (item.Key != id) return;
                        frm = item.Value;
                        // The form is hidden, not closed, so state 3 can show the same instance
                        // again.
                        frm.Hide();
                        break;
                    case 3://rebind
                        // State 3 reuses the stored form for this id, or creates and registers a
                        // new one, and then shows it.
                        item = list.FirstOrDefault(x => x.Key == id);
                        if (item.Key == id)
                            frm = item.Value;
                        else
                        {
                            frm = new FrmWaiting(6);
                            frm.Topmost = false;
                            Register(id, frm);
                        }
                        frm.ShowAndRun();
                        break;
                }

            }
            #region base
            public static void Show()
            {
                Post(StartupBase.Menu_Id, 1);
            }

            public static void Close()
            {
                Post(StartupBase.Menu_Id, 2);
            }
            #endregion
        }
    }
}
