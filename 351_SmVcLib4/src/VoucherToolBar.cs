using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DalnoLio;

namespace SmVcLib4
{
    /// <summary>
    /// The toolbar of a voucher window: a horizontal StackPanel (its Content) of ToolBarButtons
    /// named btnNew, btnCopy, btnEdit, btnSave, btnCancel, btnDelete, btnPrint, btnView,
    /// btnSearch, btnTop, btnPrevious, btnNext, btnBottom, btnVoucherConextMenu,
    /// btnTemplate, btnCalculator and btnHelp, found with FindName.
    /// </summary>
    public class VoucherToolBar : ContentControl
    {
        private readonly FormTrans form;
        private readonly StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly Dictionary<string, ToolBarButton> actionButtons = new Dictionary<string, ToolBarButton>();
        private readonly List<ToolBarButton> utilityButtons = new List<ToolBarButton>();

        // Actions that change or leave the voucher shown: not offered while it is edited.
        private static readonly string[] browseActions = { "Moi", "Copy", "Sua", "Xoa", "In", "Xem", "Tim", "Dau", "Truoc", "Sau", "Cuoi" };
        // Actions that need a saved voucher on screen.
        private static readonly string[] recordActions = { "Copy", "Sua", "Xoa", "In" };

        internal VoucherToolBar(FormTrans owner)
        {
            form = owner;
            NameScope.SetNameScope(this, new NameScope());
            Content = panel;
            AddAction("Moi", "btnNew", "Mới", "New", "F4", "AddNew");
            AddAction("Copy", "btnCopy", "Sao chép", "Copy", "Ctrl+F4", "Copy");
            AddAction("Sua", "btnEdit", "Sửa", "Edit", "F3", "Edit");
            AddAction("Nhan", "btnSave", "Lưu", "Save", "Ctrl+S, F10", "Save");
            AddAction("Huy", "btnCancel", "Hủy", "Cancel", "Esc", "Cancel");
            AddAction("Xoa", "btnDelete", "Xóa", "Delete", "F8", "Delete");
            AddAction("In", "btnPrint", "In", "Print", "F7", "Print");
            AddAction("Xem", "btnView", "Xem", "View", "F5", "View");
            AddAction("Tim", "btnSearch", "Tìm", "Find", "Ctrl+F", "Search");
            AddAction("Dau", "btnTop", "", "", "Ctrl+Home", "Top");
            AddAction("Truoc", "btnPrevious", "", "", "PgUp", "Previous");
            AddAction("Sau", "btnNext", "", "", "PgDn", "Next");
            AddAction("Cuoi", "btnBottom", "", "", "Ctrl+End", "Bottom");

            ToolBarButton menu = AddUtility("btnVoucherConextMenu", "Chức năng", "Functions", "Menu");
            menu.ContextMenu = VoucherMenu.Create(form, menu);
            menu.Click += (s, e) => { menu.ContextMenu.PlacementTarget = menu; menu.ContextMenu.IsOpen = true; };
            ToolBarButton template = AddUtility("btnTemplate", "Mẫu", "Template", "Template");
            template.Click += (s, e) => form.ShowTemplateOption();
            ToolBarButton calc = AddUtility("btnCalculator", "", "", "Calculator");
            calc.Click += (s, e) => StartCalculator();
            ToolBarButton help = AddUtility("btnHelp", "", "", "Help");
            help.ToolTip = "F1";
            help.Click += (s, e) => Win32.SendKey(ModifierKeys.None, Key.F1);
        }

        private ToolBarButton NewButton(string name, string text, string text2, string image)
        {
            ToolBarButton b = new ToolBarButton();
            b.Name = name;
            b.BorderBrush = Brushes.Transparent;
            b.Text = text;
            b.Text2 = text2;
            // The icons ship in the program folder; a missing one leaves the button without icon.
            string icon = @"VoucherToolBarImages\" + image + ".png";
            if (File.Exists(Path.Combine(Sys.Env.AppPath ?? "", icon))) b.ImagePath = icon;
            b.Focusable = true;
            panel.Children.Add(b);
            RegisterName(name, b);
            return b;
        }

        private void AddAction(string action, string name, string text, string text2, string key, string image)
        {
            ToolBarButton b = NewButton(name, text, text2, image);
            if (key != "") b.ToolTip = key;
            b.Click += (s, e) => form.RunAction(action);
            actionButtons[action] = b;
        }

        private ToolBarButton AddUtility(string name, string text, string text2, string image)
        {
            ToolBarButton b = NewButton(name, text, text2, image);
            utilityButtons.Add(b);
            return b;
        }

        private static void StartCalculator()
        {
            try
            {
                Process.Start("calc.exe");
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Whether an action may run now, by the rules the buttons show.
        /// </summary>
        internal bool IsActionEnabled(string action)
        {
            if (form.IsEditMode) return action == "Nhan" || action == "Huy";
            if (action == "Nhan" || action == "Huy") return false;
            if (recordActions.Contains(action) && !form.HasCurrentVoucher()) return false;
            return browseActions.Contains(action);
        }

        /// <summary>
        /// Shows the buttons whose Cm_ event has a handler and enables them by the current state.
        /// </summary>
        internal void UpdateState()
        {
            foreach (KeyValuePair<string, ToolBarButton> p in actionButtons)
            {
                bool shown = form.HasHandler(p.Key);
                p.Value.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
                bool enabled = shown && IsActionEnabled(p.Key);
                p.Value.IsEnabled = enabled;
                p.Value.Opacity = enabled ? 1 : 0.3;
            }
            foreach (ToolBarButton b in utilityButtons)
            {
                bool enabled = b.Name != "btnTemplate" || !form.IsEditMode;
                b.IsEnabled = enabled;
                b.Opacity = enabled ? 1 : 0.3;
            }
        }

        internal ToolBarButton FirstUsableButton()
        {
            ToolBarButton b;
            if (actionButtons.TryGetValue("Moi", out b) && b.IsVisible && b.IsEnabled) return b;
            return panel.Children.OfType<ToolBarButton>().FirstOrDefault(x => x.IsVisible && x.IsEnabled);
        }
    }
}
