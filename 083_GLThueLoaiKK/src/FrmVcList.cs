/*
 * Shows a checklist dialog of codes loaded by the GLThueLoaiKK_vclist procedure and hands the
 * checked codes back as one semicolon-separated string in strVouchers. The constructor loads rows
 * into VoucherViewModel items and binds them through a CommunityViewModel, whose three-state
 * AllVouchersAreChecked both reports and sets all items at once. A preselection can be passed to
 * the constructor, and strVouchers can also be set before the window loads; each ticks matching
 * codes. Space, Ctrl+A, Ctrl+U and Escape toggle checks or close the form, and both OK and closing
 * rebuild strVouchers from the current checks. UserModel and UserCommunityViewModel repeat the
 * pattern for user rows.
 */
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using System.ComponentModel;
using System.Windows.Media.Effects;
using Infragistics.Windows.Editors;
using System.Security.AccessControl;
using Infragistics.Windows.Helpers;
using System.Windows.Media.Animation;
using SmReport;

using SmErrorLib;
using System.Data.SqlClient;
using SysLib;
using LordeVik;
using Sql = JalroTra.Sql;
using Infragistics.Windows.DataPresenter.Events;
    
namespace GLThueLoaiKK      
{
    /// <summary>
    /// Grid row item; raising PropertyChanged for IsChecked lets the row checkbox and the owning
    /// CommunityViewModel react to a toggle.
    /// </summary>
    public class VoucherViewModel : INotifyPropertyChanged
    {
        bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Skipping an equal value avoids a change event, and with it a needless recount of
                // AllVouchersAreChecked.
                if (value == _isChecked) return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }   
        }

        public string ma_ct { get; set; }
        public string ten_ct { get; set; }
        public string ten_ct2 { get; set; }

        public event PropertyChangedEventHandler PropertyChanged; 
        void OnPropertyChanged(string prop) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop)); }
    }

    /// <summary>
    /// Same checkable pattern as VoucherViewModel, holding user_id and user_name instead.
    /// </summary>
    public class UserModel : INotifyPropertyChanged
    {
        bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value == _isChecked) return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string user_id { get; set; }
        public string user_name { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string prop) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop)); }
    }

    public class CommunityViewModel : INotifyPropertyChanged
    {
        public CommunityViewModel(List<VoucherViewModel> vouchers)
        {
            this.Vouchers = vouchers;
            // Each item's IsChecked change re-raises AllVouchersAreChecked so a bound header
            // checkbox re-reads its state; only items in the list passed here are subscribed.
            foreach (var voucher in vouchers)
                voucher.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "IsChecked")
                        OnPropertyChanged("AllVouchersAreChecked");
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
        /// Returns the shared IsChecked value when all items agree and null when they differ, e.g.
        /// true,true,false gives null at the third item while false,false gives false; an empty
        /// list also gives null.
        /// </summary>
        public bool? AllVouchersAreChecked
        {
            get
            {
                bool? returnVal = null;
                for (int i=0; i< Vouchers.Count; i++)
                {
                    if (i == 0) returnVal = new bool?(Vouchers[0].IsChecked);
                    else if (returnVal != Vouchers[i].IsChecked)
                    {
                        returnVal = null;
                        break;
                    }
                }
                return returnVal;
            }
            set
            {
                // A null, such as the indeterminate state of a three-state checkbox, is ignored;
                // true or false is pushed to every item, each raising its own change.
                if (value == null) return;
                foreach (var voucher in Vouchers)
                    voucher.IsChecked = value.Value;
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

    /// <summary>
    /// Mirrors CommunityViewModel over UserModel items, including the change named
    /// AllVouchersAreChecked.
    /// </summary>
    public class UserCommunityViewModel : INotifyPropertyChanged
    {
        public UserCommunityViewModel(List<UserModel> users)
        {
            this.Users = users;
            foreach (var voucher in users)
                voucher.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "IsChecked")
                        OnPropertyChanged("AllVouchersAreChecked");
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
                bool? returnVal = null;
                for (int i = 0; i < Users.Count; i++)
                {
                    if (i == 0) returnVal = new bool?(Users[0].IsChecked);
                    else if (returnVal != Users[i].IsChecked)
                    {
                        returnVal = null;
                        break;
                    }
                }
                return returnVal;
            }
            set
            {
                if (value == null) return;
                foreach (var voucher in Users)
                    voucher.IsChecked = value.Value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

    public partial class FrmVcList : FormList
    {
        /// <summary>
        /// Preselection from the constructor; when empty, every loaded code starts checked.
        /// </summary>
        private string ma_cts = "";
        private List<VoucherViewModel> Vouchers = new List<VoucherViewModel>();
        /// <summary>
        /// Result read by the caller, e.g. "A;B"; if set before the window loads, its codes are
        /// ticked too.
        /// </summary>
        public string strVouchers = string.Empty;
        private string[] arrVoucher = null;
        public FrmVcList(string _ma_cts)
        {
            this.InitializeComponent();
            ma_cts = _ma_cts;
            LoadData();
            // Only one name column stays visible: ten_ct2 is hidden when IsVie is true, ten_ct
            // otherwise.
            if (IsVie)
                GrdDsCT.FieldLayouts[0].Fields["ten_ct2"].Visibility = System.Windows.Visibility.Collapsed;
            else
                GrdDsCT.FieldLayouts[0].Fields["ten_ct"].Visibility = System.Windows.Visibility.Collapsed;
        }

        private void FrmVcList_Loaded(object sender, RoutedEventArgs e)
        {
            #region check
            // Runs after LoadData, so codes listed here are ticked on top of the constructor's
            // selection and nothing is unticked; both sides are trimmed before comparing.
            if (strVouchers.Trim() != string.Empty)
            {
                arrVoucher = strVouchers.Trim().Split(';');
                bool put;
                for (int i = 0; i < arrVoucher.Count(); i++)
                {
                    put = false;
                    // The put flag stops at the first matching row, so one row per listed code is
                    // ticked.
                    for (int j = 0; j < Vouchers.Count && put == false; j++)
                        if (Vouchers[j].ma_ct.Trim() == arrVoucher[i].Trim())
                        {
                            Vouchers[j].IsChecked = true;
                            put = true;
                        }
                }
            }
            #endregion
            if (GrdDsCT.Records.Count > 0)
            {
                // Background priority defers setting the active record and focus until the grid
                // has laid out its records.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    GrdDsCT.ActiveRecord = GrdDsCT.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                    GrdDsCT.Focus();
                }));
            }
        }

        private void LoadData()
        {
            try
            {
                DataTable _tb = new DataTable();
                SqlCommand sequel = new SqlCommand("EXEC GLThueLoaiKK_vclist");
                _tb = Sql.ExcuteReader(sequel).Tables[0];
                // Every row starts checked, so with no preselection the dialog opens with all
                // codes selected.
                Vouchers = _tb.AsEnumerable().Select(v => new VoucherViewModel { IsChecked = true, ma_ct = v.Field<string>("ma_ct"), ten_ct = v.Field<string>("ten_ct"), ten_ct2 = v.Field<string>("ten_ct2") }).ToList();
                // With a preselection, all rows are cleared and only codes equal to a split item
                // are rechecked; this comparison is exact, without trimming, so " B" does not
                // match "B".
                if (!String.IsNullOrEmpty(ma_cts))
                {
                    foreach (var item in Vouchers)
                        item.IsChecked = false;

                    foreach (string item in ma_cts.Split(';'))
                    {
                        foreach (var voucher in Vouchers)
                        {
                            if (item.Equals(voucher.ma_ct))
                                voucher.IsChecked = true;
                        }
                    }
                }
                // If the query throws, the catch logs it, Vouchers stays the empty list from its
                // initializer and no DataContext is assigned.
                GrdDsCT.DataContext = new CommunityViewModel(Vouchers);
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
        }

        private void FrmVcList_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            #region return list vouchers
            string tempVcs = string.Empty;
            for (int i = 0; i < Vouchers.Count; i++)
            {
                if (Vouchers[i].IsChecked)
                    tempVcs += ";" + Vouchers[i].ma_ct.Trim();
            }
            // Each checked code is prefixed with ';' and the first character dropped, e.g. checked
            // A and B gives ";A;B" then "A;B"; no checks gives an empty string.
            strVouchers = tempVcs.Length == 0 ? tempVcs : tempVcs.Substring(1);
            #endregion
        }

        private void GrdDsCT_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int currRow = -1;

            if (Keyboard.IsKeyDown(Key.Space) && GrdDsCT.ActiveRecord != null)
            {
                // The active record's index is used directly as a position in Vouchers, relying on
                // grid row order matching list order.
                currRow = GrdDsCT.ActiveRecord.Index;
                Vouchers[currRow].IsChecked = !Vouchers[currRow].IsChecked;
            }
        }
        
        private void FormList_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            #region check or uncheck
            // Ctrl+A checks and Ctrl+U clears every code; each change also refreshes
            // AllVouchersAreChecked.
            if ((e.Key == Key.A) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                foreach (var voucher in Vouchers)
                    voucher.IsChecked = true;
            }
            if ((e.Key == Key.U) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                foreach (var voucher in Vouchers)
                    voucher.IsChecked = false;
            }
            // Escape closes without setting DialogResult, but FrmVcList_Closing still rebuilds
            // strVouchers from the current checks.
            if ((e.Key == Key.Escape) && (Keyboard.Modifiers == ModifierKeys.None))
                this.Close();

            #endregion

        }

        /// <summary>
        /// Builds strVouchers the same way as FrmVcList_Closing and always returns true, so OK is
        /// never blocked.
        /// </summary>
        public bool CheckValid()
        {
            string tempVcs = string.Empty;
            for (int i = 0; i < Vouchers.Count; i++)
            {
                if (Vouchers[i].IsChecked)
                    tempVcs += ";" + Vouchers[i].ma_ct.Trim();
            }
            strVouchers = tempVcs.Length == 0 ? tempVcs : tempVcs.Substring(1);
            return true;
        }

        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            if (this.CheckValid())
            {
                // Setting DialogResult on a window shown as a dialog closes it, which runs
                // FrmVcList_Closing once more.
                this.DialogResult = true;
            }
        }
    }
}
