/*
 * A WPF grid panel for editing a voucher's reminder: its content, start date, a day count, a note
 * and the executing users. When it loads, it binds its IsEditMode one way to the owning FormTrans
 * window. Outside Vietnamese mode it also switches its labels to English and renames the enclosing
 * tab header. Save does not check the fields itself, while CheckValid holds the date and day-count
 * rules. Save then passes the fields to the stored procedure Smtlcbnv_SaveCtcbnv.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

using static SmcbnvLib.Notify;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmVcLib4;
using SmDialogs;
using System.Data.SqlClient;

namespace SmcbnvLib.Components
{
    /// <summary>
    /// Interaction logic for vcNhacviec.xaml
    /// </summary>
    public partial class VcNhacviec : Grid
    {
        public static readonly DependencyProperty IsEditModeProperty = DependencyProperty.Register("IsEditMode", typeof(bool), typeof(VcNhacviec), new PropertyMetadata(false));

        private FormTrans FormOwner = null;

        public VcNhacviec()
        {
            InitializeComponent();
            // The day-count choices come from Nhacviec.GetList with the bounds 1 and 31.
            cboCount.ItemsSource = Nhacviec.GetList(1, 31);
        }

        public bool IsEditMode
        {
            get { return (bool)GetValue(IsEditModeProperty); }
            set { SetValue(IsEditModeProperty, value); }
        }

        private void OnChangeLanguage()
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            if (StartupBase.IsVie) return;

            chkNhacVc.Content = "Stop reminder";
            lblNhacND.Text = "Content";
            lblNhacNgay.Text = "From date";
            lblGc.Text = "Note";
            lbUsers.Text = "Executor";
            btnUsers.Content = "List user";
            lblTrong.Text = "On";
            lblDay.Text = "Days";

            // Queued at Background priority, so the tab header is renamed only after
            // higher-priority dispatcher work has run.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Walks up the Parent chain until it finds a TabItem, and stops with null if there
                // is none.
                TabItem tab = GetTabItem(Parent as FrameworkElement);
                if (tab == null) return;
                UpdateHeaderText(tab, "Reminder");
            }), DispatcherPriority.Background);
        }

        public void Save(string stt_rec, string ma_ct)
        {
            // A voucher without both keys is never saved.
            if (string.IsNullOrEmpty(stt_rec) || string.IsNullOrEmpty(ma_ct))
                return;
            // The date goes to the database as NULL unless the editor holds a valid, non-null
            // value.
            object ngay = DBNull.Value;
            if (txtNhacNgay.IsValueValid && txtNhacNgay.Value != null) ngay = txtNhacNgay.dValue;

            var cmd = new SqlCommand("EXEC Smtlcbnv_SaveCtcbnv @Stt_rec, @Ma_ct, @Nhac, @Noi_dung, @Ngay, @Ma_dvcs, @Menu_id, @Ghi_chu, @So_ngay, @Users");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = ma_ct;
            // The checkbox means "stop reminder", so @Nhac is its inverse, and an unchecked or
            // null box sends true.
            cmd.Parameters.Add("@Nhac", SqlDbType.Bit).Value = !chkNhacVc.IsChecked.GetValueOrDefault();
            cmd.Parameters.Add("@Noi_dung", SqlDbType.NVarChar).Value = txtNhacND.Text.Trim();
            cmd.Parameters.Add("@Ngay", SqlDbType.SmallDateTime).Value = ngay;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs.Trim();
            cmd.Parameters.Add("@Menu_id", SqlDbType.NVarChar).Value = StartupBase.Menu_Id;
            cmd.Parameters.Add("@Ghi_chu", SqlDbType.NVarChar).Value = txtGc.Text.Trim();
            cmd.Parameters.Add("@So_ngay", SqlDbType.Int).Value = Sys.Data.ToInt(cboCount.Value);
            cmd.Parameters.Add("@Users", SqlDbType.NVarChar).Value = txtUsers.Text.Trim();
            Sql.ExcuteNonQuery(cmd);
        }

        public bool CheckValid()
        {
            // A stopped reminder or empty content passes without any further checks.
            if (chkNhacVc.IsChecked.Value) return true;

            if (txtNhacND.Text.Trim() == "") return true;

            if (!txtNhacNgay.IsValueValid)
            {
                Msg.Show(MsgBoxEx.TypeMsg.Warning_Ok, "Ngày nhắc việc không hợp lệ!");
                return false;
            }

            // A date that is filled in but has no day count selected is rejected.
            if (txtNhacNgay.Value != null && txtNhacNgay.Value != DBNull.Value && cboCount.SelectedIndex < 0)
            {
                Msg.Show(MsgBoxEx.TypeMsg.Error_Ok, "Chưa nhập số ngày nhắc việc!");
                return false;
            }

            return true;
        }

        private void VcNhacviec_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            // Without a FormTrans owner, nothing is bound and the labels stay in Vietnamese.
            FormOwner = Window.GetWindow(this) as FormTrans;
            if (FormOwner == null) return;

            Binding b = new Binding("IsEditMode");
            b.Source = FormOwner;
            b.Mode = BindingMode.OneWay;
            SetBinding(IsEditModeProperty, b);

            OnChangeLanguage();
        }

        private TabItem GetTabItem(FrameworkElement item)
        {
            if (item == null || item is TabItem) return (TabItem)item;

            return GetTabItem(item.Parent as FrameworkElement);
        }

        private static void UpdateHeaderText(TabItem item, string newheader)
        {
            // The header is trimmed of underscores and split on dots. For example, "_2. Tab" gives
            // ["2", " Tab"] and becomes "_2. Reminder", while a header with no dot is replaced
            // whole.
            string[] headerStrs = item.Header.ToString().Trim('_').Split('.');
            if (headerStrs.Length < 2) item.Header = newheader;
            else item.Header = string.Format("_{0}. {1}", headerStrs[0], newheader);
        }

        public void OnNew()
        {
            // A new voucher starts with the reminder active.
            chkNhacVc.IsChecked = false;
        }

        public void OnCopy()
        {
        }

        private void txtNhacNgay_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clearing the date also clears the day count.
            if (txtNhacNgay.Value == null || txtNhacNgay.Value == DBNull.Value)
            {
                cboCount.SelectedIndex = -1;
                return;
            }
            // A valid date with no count defaults to the first choice.
            if (txtNhacNgay.IsValueValid && cboCount.SelectedIndex < 0)
                cboCount.SelectedIndex = 0;
        }

        private void btnUsers_Click(object sender, RoutedEventArgs e)
        {
            // The current list is handed to the user picker, and the picker's result replaces the
            // text.
            txtUsers.Text = SmDialogs.Func.GetUserNames(txtUsers.Text.Trim());
        }
    }
}
