using System.Windows;
using System.Windows.Controls;
using DalnoLio;

namespace SmVcLib4
{
    /// <summary>
    /// The menu of the toolbar's "Functions" button. Windows hide entries by position, so the
    /// order is fixed: 0 copy lines, 1 delete lines, 2 import purchase e-invoice, 3 separator,
    /// 4 import XML invoice, 5 line up, 6 line down, 7 save all vouchers, 8 reload voucher,
    /// 9 template options, 10 last number of the series.
    /// </summary>
    internal static class VoucherMenu
    {
        public static ContextMenu Create(FormTrans form, FrameworkElement owner)
        {
            ContextMenu menu = new ContextMenu();
            MenuItem copy = Item(menu, "mnuCopyLines", "Sao chép các dòng đã chọn", "Copy selected lines", () => form.MultiRecordAction("COPY"));
            MenuItem del = Item(menu, "mnuDelLines", "Xóa các dòng đã chọn", "Delete selected lines", () => form.MultiRecordAction("DEL"));
            MenuItem hddv = Item(menu, "mnuHddv", "Nhận hóa đơn điện tử đầu vào", "Import purchase e-invoice", () => form.ImportInv("mnuHddv"));
            menu.Items.Add(new Separator());
            MenuItem xml = Item(menu, "mnuXml", "Nhận hóa đơn từ tệp XML", "Import invoice XML file", () => form.ImportInv("mnuXml"));
            MenuItem up = Item(menu, "mnuMoveUp", "Chuyển dòng lên (Ctrl+Up)", "Move line up (Ctrl+Up)", () => form.MoveActiveLine(true));
            MenuItem down = Item(menu, "mnuMoveDown", "Chuyển dòng xuống (Ctrl+Down)", "Move line down (Ctrl+Down)", () => form.MoveActiveLine(false));
            MenuItem saveAll = Item(menu, "mnuSaveAll", "Lưu lại các chứng từ đang xem", "Save all loaded vouchers again", () => form.SaveSequence());
            MenuItem reload = Item(menu, "mnuRefresh", "Lấy lại dữ liệu chứng từ", "Reload voucher", () => form.refreshData());
            MenuItem template = Item(menu, "mnuTemplateOption", "Tùy chọn theo mẫu", "Template options", () => form.ShowTemplateOption());
            MenuItem last = Item(menu, "mnuLastSoct", "Số chứng từ cuối của quyển", "Last number of the series", () => form.ShowLastSoct());
            menu.Opened += (s, e) =>
            {
                bool edit = form.IsEditMode, saved = form.HasCurrentVoucher();
                copy.IsEnabled = del.IsEnabled = up.IsEnabled = down.IsEnabled = edit;
                hddv.IsEnabled = xml.IsEnabled = !edit;
                saveAll.IsEnabled = !edit && form.SavedVoucherCount() > 0;
                reload.IsEnabled = !edit && saved;
                template.IsEnabled = !edit && form.stt_mau_temlate >= 0;
                last.IsEnabled = form.C_QS != null && form.C_QS.Text.Trim() != "";
            };
            return menu;
        }

        private static MenuItem Item(ContextMenu menu, string name, string text, string text2, System.Action action)
        {
            MenuItem item = new MenuItem { Name = name, Header = StartupBase.M_LAN == "V" ? text : text2 };
            item.Click += (s, e) => action();
            menu.Items.Add(item);
            return item;
        }
    }
}
