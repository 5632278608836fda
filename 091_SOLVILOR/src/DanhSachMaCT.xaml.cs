/*
 * A dialog that loads voucher codes from the GetDMCT procedure into a checkable grid and returns
 * the ticked codes as one semicolon-joined string in strVouchers. The constructor fills Vouchers
 * and binds it through CommunityViewModel. The Loaded handler pre-ticks the codes the caller put
 * in strVouchers. OK runs CheckValid, which rebuilds strVouchers and refuses to close if a code
 * already recorded in cthhd for ma_qs is unticked. Closing rebuilds strVouchers from the ticks
 * once more. UserModel and UserCommunityViewModel repeat the same tick-all pattern for users.
 */
using JalroTra;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SOLVILOR
{
    public partial class DanhSachMaCT : FormList
    {
        /// <summary>
        /// Looked up from the window resources in the Loaded handler, so it is null until then.
        /// </summary>
        private CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// Kept from the constructor only to pick the message wording in CheckValid: 1 gives the
        /// HDDT text.
        /// </summary>
        private int is_hddt;
        /// <summary>
        /// Starts empty and is replaced in LoadData. The grid, key handlers, Closing and CheckValid
        /// all read this same list instance, so ticking an item here shows in the grid.
        /// </summary>
        private List<VoucherViewModel> Vouchers = new List<VoucherViewModel>();
        public string ma_qs = string.Empty;
        private string[] arrVoucher;
        /// <summary>
        /// Input and output: codes to pre-tick when Loaded runs, and the ticked codes after OK or
        /// closing.
        /// </summary>
        public string strVouchers = string.Empty;
        public DanhSachMaCT(int sd_hddt_yn, string _ma_qs)
        {
            InitializeComponent();
            ma_qs = _ma_qs;
            is_hddt = sd_hddt_yn;
            // Runs before Loaded, so Vouchers is filled by the time the pre-tick loop reads it.
            LoadData(sd_hddt_yn);
        }

        private void DanhSachMaCT_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            // True only when the language setting is exactly "V".
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");
            if (strVouchers.Trim() != String.Empty)
            {
                // Each piece is trimmed before matching, so "A; B" ticks A and B. Codes not in the
                // list are ignored.
                arrVoucher = strVouchers.Trim().Split(';');
                for (int i = 0; i < arrVoucher.Count(); i++)
                {
                    bool Found = false;
                    // Stops at the first row with an equal code, so a duplicated ma_ct gets only
                    // its first row ticked.
                    for (int j = 0; j < Vouchers.Count && Found == false; j++)
                    {
                        if (Vouchers[j].ma_ct.Trim() == arrVoucher[i].Trim())
                        {
                            Vouchers[j].IsChecked = true;
                            // Found was false here, so this sets it true and ends the inner loop.
                            Found = !Found;
                        }
                    }
                }
            }

            if (GrdDsCT.Records.Count > 0)
            {
                // BeginInvoke queues the work to run after this handler returns, so the first
                // record is activated and focused once the window has loaded.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                        (Action)(() =>
                        {
                            //Set active
                            GrdDsCT.ActiveRecord = GrdDsCT.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                            //focus
                            GrdDsCT.Focus();
                        }));
            }
        }

        private void LoadData(int sd_hddt_yn)
        {
            try
            {
                DataTable o = new DataTable();
                var sql = new SqlCommand("Exec GetDMCT @sd_hddt_yn");

                sql.Parameters.Add("@sd_hddt_yn", SqlDbType.Int).Value = sd_hddt_yn;
                // Only the first result table is used. If the query or a column read throws, the
                // error is logged, Vouchers stays empty and the grid gets no DataContext.
                o = Sql.ExcuteReader(sql).Tables[0];

                Vouchers = o.AsEnumerable().Select(v => new VoucherViewModel
                {
                    ma_ct = v.Field<string>("ma_ct"),
                    ten_ct = v.Field<String>("ten_ct"),
                    ten_ct2 = v.Field<String>("ten_ct2"),
                }).ToList();

                // The view model wraps the same list, so tick changes made through Vouchers raise
                // its AllVouchersAreChecked notification.
                GrdDsCT.DataContext = new CommunityViewModel(Vouchers);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void DanhSachMaCT_Closing(object sender, CancelEventArgs e)
        {
            String str = String.Empty;
            // Order follows the list, not the order given in strVouchers. Ticked A and C give
            // ";A;C", then "A;C"; nothing ticked gives "".
            for (int i = 0; i < Vouchers.Count; i++)
            {
                if (Vouchers[i].IsChecked == true)
                    str += ";" + Vouchers[i].ma_ct.Trim();
            }
            // Runs on every close, including Esc, so strVouchers always reflects the current
            // ticks.
            strVouchers = (str.Length == 0 ? str : str.Substring(1));
        }

        private void GrdDsCT_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int index = -1;
            // Reads the live key state rather than e.Key. The record index is used directly as a
            // position in Vouchers, so grid order must match list order.
            if (Keyboard.IsKeyDown(Key.Space) && GrdDsCT.ActiveRecord != null)
            {
                index = GrdDsCT.ActiveRecord.Index;
                if (Vouchers[index].IsChecked == true)
                    Vouchers[index].IsChecked = false;
                else
                    Vouchers[index].IsChecked = true;
            }
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+A does nothing. Handled on key
            // up for the whole window.
            if(e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach (var item in Vouchers)
                {
                    item.IsChecked = true;
                }
            }

            if (e.Key == Key.U && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach (var item in Vouchers)
                {
                    item.IsChecked = false;
                }
            }

            if (e.Key == Key.Escape && Keyboard.Modifiers == ModifierKeys.None)
            {
                // Close raises Closing, which rewrites strVouchers.
                Close();
            }
        }

        public bool CheckValid()
        {
            String str = String.Empty;
            for (int i = 0; i < Vouchers.Count; i++)
            {
                if (Vouchers[i].IsChecked == true)
                    str += ";" + Vouchers[i].ma_ct.Trim();
            }
            // Same join as in Closing. The check below compares against this freshly built string.
            strVouchers = (str.Length == 0 ? str : str.Substring(1));

            // Lists every code already used in cthhd for this ma_qs. Rows with an empty or null
            // ma_ct are excluded.
            var sql = new SqlCommand(@"SELECT DISTINCT ma_ct FROM cthhd WHERE ma_qs = @ma_qs AND ISNULL(ma_ct,'') != ''");
            sql.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = (object)ma_qs ?? DBNull.Value;
            var dt = Sql.ExcuteReader(sql).Tables[0];
            string maCts = string.Empty;
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    bool isExisted = false;
                    var arrMaCt = strVouchers.Split(';');
                    foreach (var maCt in arrMaCt)
                    {
                        // Exact, case-sensitive match. Selected codes were trimmed but the
                        // database value is not. Example: database A, B, C and selection "A;C"
                        // leave B unmatched.
                        if (maCt.Equals(dt.Rows[i]["ma_ct"].ToString()))
                        {
                            isExisted = true;
                        }
                    }

                    if (isExisted == false)
                    {
                        // Each missing code gets a leading comma, giving ",B" for the example. The
                        // first comma is cut off when the message is built.
                        maCts += String.Format(",{0}", dt.Rows[i]["ma_ct"].ToString());
                    }

                }

                if (!string.IsNullOrEmpty(maCts))
                {
                    if (is_hddt == 1)
                    {
                        // Shows the missing codes; with the example the message names "B".
                        ExMessageBox.Show(7995, string.Format("Mã chứng từ [{0}] đã có phát sinh HDDT không được bỏ chọn!", maCts.Substring(1, maCts.Length - 1)), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        ExMessageBox.Show(7996,string.Format("Mã chứng từ [{0}] đã có phát sinh không được bỏ chọn!", maCts.Substring(1, maCts.Length - 1)), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                    // Returning false keeps the dialog open, because OnOk sets DialogResult only
                    // on true.
                    return false;
                }
            }
            return true;
        }

        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true closes the dialog, which also raises Closing.
            if (CheckValid())
                DialogResult = true;
        }
    }

    /// <summary>
    /// Row model for one voucher code. The setter raises IsChecked only on a real change, so
    /// ticking an already ticked row fires no handlers.
    /// </summary>
    public class VoucherViewModel : INotifyPropertyChanged
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value == _isChecked)
                    return;

                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string ma_ct { get; set; }
        public string ten_ct { get; set; }
        public string ten_ct2 { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }

    /// <summary>
    /// Same tick pattern as VoucherViewModel, for a user row.
    /// </summary>
    public class UserModel : INotifyPropertyChanged
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value == _isChecked)
                    return;

                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string user_id { get; set; }
        public string user_name { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }

    public class CommunityViewModel : INotifyPropertyChanged
    {
        private List<VoucherViewModel> _Vouchers;
        /// <summary>
        /// Only the items present now are subscribed; assigning Vouchers later adds no handlers.
        /// Each tick change re-raises AllVouchersAreChecked for a header checkbox.
        /// </summary>
        public CommunityViewModel(List<VoucherViewModel> vouchers)
        {
            Vouchers = vouchers;
            foreach (var v in vouchers)
            {
                v.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e) {
                    if (e.PropertyName == "IsChecked")
                    {
                        this.OnPropertyChanged("AllVouchersAreChecked");
                    }
                };
            }
        }

        public List<VoucherViewModel> Vouchers
        {
            get { return _Vouchers; }
            set
            {
                if (value == _Vouchers)
                    return;

                _Vouchers = value;
                OnPropertyChanged("Vouchers");
            }
        }
        /// <summary>
        /// Three-state summary: true if every item is ticked, false if none are, null if mixed or
        /// the list is empty. Example: [true, true, false] becomes null at the third item and the
        /// loop breaks.
        /// </summary>
        public bool? AllVouchersAreChecked
        {
            get
            {
                bool? all = null;
                for (int i = 0; i < Vouchers.Count; i++)
                {
                    if (i == 0)
                    {
                        all = Vouchers[0].IsChecked;
                    }
                    else
                    {
                        if (all != Vouchers[i].IsChecked)
                        {
                            all = null;
                            break;
                        }
                    }
                }
                return all;
            }
            // A null value is ignored. Otherwise each item is set, and each real change raises
            // AllVouchersAreChecked again through the constructor handlers.
            set
            {
                if (!value.HasValue)
                    return;

                foreach (var e in Vouchers)
                {
                    e.IsChecked = (bool)value;
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }

    /// <summary>
    /// Same as CommunityViewModel but over users; the summary property keeps the name
    /// AllVouchersAreChecked, so bindings must use that name.
    /// </summary>
    public class UserCommunityViewModel : INotifyPropertyChanged
    {
        private List<UserModel> _User;
        public UserCommunityViewModel(List<UserModel> users)
        {
            Users = users;
            foreach (var v in users)
            {
                v.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e) {
                    if (e.PropertyName == "IsChecked")
                    {
                        this.OnPropertyChanged("AllVouchersAreChecked");
                    }
                };
            }
        }

        public List<UserModel> Users
        {
            get { return _User; }
            set
            {
                if (value == _User)
                    return;

                _User = value;
                OnPropertyChanged("Users");
            }
        }
        /// <summary>
        /// Same rule as the voucher version: true when all users are ticked, false when none are,
        /// null when mixed or empty. Setting null does nothing.
        /// </summary>
        public bool? AllVouchersAreChecked
        {
            get
            {
                bool? all = null;
                for (int i = 0; i < Users.Count; i++)
                {
                    if (i == 0)
                    {
                        all = Users[0].IsChecked;
                    }
                    else
                    {
                        if (all != Users[i].IsChecked)
                        {
                            all = null;
                            break;
                        }
                    }
                }
                return all;
            }
            set
            {
                if (!value.HasValue)
                    return;

                foreach (var e in Users)
                {
                    e.IsChecked = (bool)value;
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
