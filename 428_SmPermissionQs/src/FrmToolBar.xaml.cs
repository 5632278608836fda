/*
 * Turns toolbar button clicks into synthetic key presses, so each button triggers whatever the
 * host window binds to that key. One handler registered on the toolbar receives every bubbling
 * Button click and picks the key by the button's Name.
 */
using LordeVik;
using SmDefine;
using SmErrorLib;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using LorlaNor;

namespace SmPermissionQs
{
    public partial class FrmToolBar : UserControl
    {
        public FrmToolBar()
        {
            InitializeComponent();
            this.tbPermissionQs.AddHandler(Button.ClickEvent, new RoutedEventHandler(ToolBarButton_Click));
        }

        #region Events
        private void ToolBarButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // OriginalSource is the clicked control. If it is not a Button, btn is null, and
                // the exception from reading Name is logged by the catch below.
                Button btn = e.OriginalSource as Button;
                // Names not listed send nothing. New maps to F4 and Copy to Ctrl+F4, so the two
                // buttons share F4 and differ only in the modifier.
                switch (btn.Name)
                {
                    case "btnNew":
                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F4);
                        break;
                    case "btnEdit":
                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F3);
                        break;
                    case "btnCopy":
                        WinAPISenkey.SenKey(ModifierKeys.Control, Key.F4);
                        break;
                    case "btnView":
                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F2);
                        break;
                    case "btnDelete":
                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F8);
                        break;
                    case "btnExport":
                        WinAPISenkey.SenKey(ModifierKeys.Control, Key.S);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

    }
}
