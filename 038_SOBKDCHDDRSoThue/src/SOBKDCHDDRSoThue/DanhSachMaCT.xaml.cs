/*
 * Lets the user pick voucher codes from a checkbox grid and hands the choice back as a
 * semicolon-separated string. LoadData fills Vouchers from dmct in the constructor and wraps the
 * list in CommunityViewModel, whose tri-state header value follows each row's IsChecked through
 * change events. The caller sets strVouchers after construction and before showing the window, so
 * Loaded marks the matching rows, and Closing rebuilds strVouchers from the checked rows.
 * UserModel and UserCommunityViewModel repeat the same pattern for user rows, and App starts the
 * program through StartUp.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using SysLib;
using SmErrorLib;

namespace SOBKDCHDDRSoThue
{
    /// <summary>
    /// Only IsChecked raises PropertyChanged, so later changes to ma_ct, ten_ct or ten_ct2 are not
    /// reported to bindings.
    /// </summary>
    public class VoucherViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isChecked;
        public bool IsChecked {
            get { return _isChecked; }
            set {
                // Returning on an unchanged value stops the event from firing, so
                // CommunityViewModel does not recompute its header needlessly.
                if (value == _isChecked) return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string ma_ct { get; set; }
        public string ten_ct { get; set; }
        public string ten_ct2 { get; set; }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        { if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));  }
    }

    public class UserModel : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isChecked;
        public bool IsChecked {
            get { return _isChecked; }
            set {
                if (value == _isChecked) return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string user_id { get; set; }
        public string user_name { get; set; }
        public string comment { get; set; }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        { if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));  }
    }


    public class CommunityViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Subscribes to each voucher in the list at construction, so toggling any of those rows
        /// makes bindings re-read AllVouchersAreChecked.
        /// </summary>
        public CommunityViewModel(List<VoucherViewModel> vouchers)
        {
            Vouchers = vouchers;
            foreach (VoucherViewModel voucher in vouchers) voucher.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "IsChecked") OnPropertyChanged("AllVouchersAreChecked");
            };
        }

        private List<VoucherViewModel> _Vouchers;
        public List<VoucherViewModel> Vouchers
        {
            get { return _Vouchers; }
            set
            {
                if (value == _Vouchers) return;
                _Vouchers = value;
                OnPropertyChanged("Vouchers");
            }
        }

        /// <summary>
        /// Tri-state header value: true or false when every row agrees, null when rows differ or
        /// the list is empty. For rows [true, true, false] the loop sets true at i=0, keeps it at
        /// i=1 and drops to null at i=2.
        /// </summary>
        public bool? AllVouchersAreChecked
        {
            get
            {
                bool? result = null;

                for (int i = 0; i < Vouchers.Count; i++)
                {
                    if (i == 0)
                    {
                        result = Vouchers[0].IsChecked;
                        continue;
                    }

                    if (result != Vouchers[i].IsChecked)
                    {
                        result = null;
                        break;
                    }
                }

                return result;
            }
            set
            {
                // A null from the checkbox is ignored, so cycling to the indeterminate state
                // leaves rows untouched; true or false is pushed to every row, and each row change
                // re-raises the header notification.
                if (!value.HasValue) return;

                foreach (VoucherViewModel voucher in Vouchers) voucher.IsChecked = value.Value;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        { if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop)); }
    }

    public class UserCommunityViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public UserCommunityViewModel(List<UserModel> users)
        {
            Users = users;
            foreach (UserModel user in users) user.PropertyChanged += (sender, e) =>
            {
                // Raises the name of this class's own AllVouchersAreChecked property, so a header
                // bound to it refreshes on any user toggle.
                if (e.PropertyName == "IsChecked") OnPropertyChanged("AllVouchersAreChecked");
            };
        }

        private List<UserModel> _User;
        public List<UserModel> Users
        {
            get { return _User; }
            set
            {
                if (value == _User) return;
                _User = value;
                OnPropertyChanged("Users");
            }
        }

        public bool? AllVouchersAreChecked
        {
            get
            {
                bool? result = null;

                for (int i = 0; i < Users.Count; i++)
                {
                    if (i == 0)
                    {
                        result = Users[0].IsChecked;
                        continue;
                    }

                    if (result != Users[i].IsChecked)
                    {
                        result = null;
                        break;
                    }
                }

                return result;
            }
            set
            {
                if (!value.HasValue) return;

                foreach (UserModel user in Users) user.IsChecked = value.Value;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        { if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop)); }
    }

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Sets up the remote system object before StartUp is built, takes the menu id from the
        /// first command-line argument or a fixed fallback, and ends the process with
        /// Environment.Exit(0) once Run returns.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(
                ref DalnoLio.StartupBase.SysObj);
            StartUp frm = new StartUp();
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.30.38";
            frm.Run();
            Environment.Exit(0);
        }
    }

    /// <summary>
    /// Interaction logic for DanhSachMaCT.xaml
    /// </summary>
    public partial class DanhSachMaCT : DalnoLio.FormList
    {
        private CodeValueBindingObject Voucher_Lan0;
        public string ma_qs = string.Empty;
        private int is_hddt = 0;
        private List<VoucherViewModel> Vouchers = null;
        /// <summary>
        /// In and out value of the dialog: the caller writes the current codes here before
        /// ShowDialog, and Closing overwrites it with the checked codes joined by ';'.
        /// </summary>
        public string strVouchers = string.Empty;
        string[] arrVoucher = null;

        public DanhSachMaCT()
        {
            InitializeComponent();
            // Loading here makes Vouchers exist before Loaded runs, which is when strVouchers has
            // already been filled in by the caller.
            LoadData();
        }

        private void DanhSachMaCT_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            // True only when StartupBase.M_LAN equals "V".
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            // Each code checks the first row whose trimmed ma_ct equals it; codes with no matching
            // row are skipped. For "HDA; HD3" the split gives "HDA" and " HD3", and both match
            // after trimming.
            if (strVouchers.Trim() != string.Empty)
            {
                arrVoucher = strVouchers.Trim().Split(';');
                bool found;

                for (int i = 0; i < arrVoucher.Count(); i++)
                {
                    found = false;
                    for (int j = 0; j < Vouchers.Count && found == false; j++)
                    {
                        if (Vouchers[j].ma_ct.Trim() == arrVoucher[i].Trim())
                        {
                            Vouchers[j].IsChecked = true;
                            found = true;
                        }
                    }
                }
            }

            if (GrdDsCT.Records.Count > 0)
            {
                // Background priority defers selecting the first record and focusing the grid
                // until higher-priority dispatcher work such as layout is done, so the grid takes
                // keyboard input on open.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    GrdDsCT.ActiveRecord = GrdDsCT.Records[0] as DataRecord;
                    GrdDsCT.Focus();
                }));
            }
        }

        private void LoadData()
        {
            try
            {
                DataTable data = new DataTable();
                // Only the listed codes whose m_phdbf and m_ctdbf are both non-empty are read, in
                // stt order; that order is also the order of codes in the returned string.
                data = DalnoLio.Sql.ExcuteReader(new System.Data.SqlClient.SqlCommand(@"select ma_ct, ten_ct, ten_ct2 
                                                    from dmct 
                                                    where ma_ct in ('HDA', 'HD1', 'HD3', 'HD8', 'HD4', 'HDR', 'PNF', 'HD5', 'PXF', 'HD7')
	                                                    and ((m_phdbf <> N'') and (m_ctdbf <> N''))
                                                    order by stt")).Tables[0];
                Vouchers = data.AsEnumerable().Select(v => new VoucherViewModel
                {
                    ma_ct = v.Field<string>("ma_ct"),
                    ten_ct = v.Field<string>("ten_ct"),
                    ten_ct2 = v.Field<string>("ten_ct2")
                }).ToList();

                GrdDsCT.DataContext = new CommunityViewModel(Vouchers);
            }
            catch (Exception ex)
            {
                // On failure the grid gets no data context, but the empty list keeps Loaded, the
                // key handlers and Closing from hitting a null.
                Vouchers = new List<VoucherViewModel>();
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Runs on every close, Escape included. With HDA and HD3 checked, temp becomes ";HDA;HD3"
        /// and the leading ';' is cut to give "HDA;HD3"; nothing checked gives an empty string.
        /// </summary>
        private void DanhSachMaCT_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string temp = string.Empty;
            for (int i = 0; i < Vouchers.Count; i++) if (Vouchers[i].IsChecked) temp = temp + ";" + Vouchers[i].ma_ct.Trim();
            strVouchers = temp.Length == 0 ? temp : temp.Substring(1);
        }

        /// <summary>
        /// Looks up the active record's data item in Vouchers, so a sorted grid toggles the right row.
        /// </summary>
        private void GrdDsCT_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int nSelect = -1;
            if (Keyboard.IsKeyDown(Key.Space))
            {
                if (GrdDsCT.ActiveRecord == null) return;
                nSelect = Vouchers.IndexOf((GrdDsCT.ActiveRecord as DataRecord)?.DataItem as VoucherViewModel);
                // IndexOf gives -1 when the active record is not a DataRecord holding a row from
                // Vouchers, and the key press is then ignored.
                if (nSelect == -1) return;
                Vouchers[nSelect].IsChecked = !Vouchers[nSelect].IsChecked;
            }
        }

        /// <summary>
        /// Acts on key up: Ctrl+A checks and Ctrl+U clears every row, each change reaching the
        /// header through CommunityViewModel; Escape with no modifiers closes without setting
        /// DialogResult.
        /// </summary>
        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control) foreach (VoucherViewModel voucher in Vouchers) voucher.IsChecked = true;
            if (e.Key == Key.U && Keyboard.Modifiers == ModifierKeys.Control) foreach (VoucherViewModel voucher in Vouchers) voucher.IsChecked = false;
            if (e.Key == Key.Escape && Keyboard.Modifiers == ModifierKeys.None) Close();
        }

        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on the modal window closes it, which runs DanhSachMaCT_Closing
            // before ShowDialog returns true to FrmLoc.
            DialogResult = true;
        }
    }
}
