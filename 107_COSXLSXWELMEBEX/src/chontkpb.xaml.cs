/*
 * Lets the user tick accounts from dmtk in an indented grid and converts the ticks to and from a
 * comma-separated code list. SetListTKPB loads the rows, optionally only the descendants of one
 * code, into the Accounts list that every other member reads, then restores a previous list. Each
 * single-row change, from a click, Space or the restore, goes down to the children through
 * IsChecked_Tk_con and then up through IsChecked_Tk_me, which marks parents true, false or null
 * for partial. The output lists only checked accounts whose parent is not checked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using DalnoLio;
using SmErrorLib;

namespace COSXLSX.WELMEBEX
{
    public partial class ChonTKPB : Form
    {
        string tk_no = "";
        List<AccountViewModel> Accounts = null;
        /// <summary>
        /// Carries the incoming list in SetListTKPB and the result after GetListTKPB or closing,
        /// e.g. "111, 1121".
        /// </summary>
        public string strAccounts = string.Empty;
        string[] arrAccount = null;

        public ChonTKPB()
        {
            InitializeComponent();
        }

        internal string GetListTKPB()
        {
            // Null (partial) is not false, so when every row is checked or partial this also
            // returns "".
            if (!Accounts.Any(a => a.IsChecked == false))
            {
                return "";
            }

            string tk = "";

            strAccounts = "";
            for (int i = 0; i < Accounts.Count; i++)
            {
                if (Accounts[i].IsChecked == true)
                {
                    // Blank when the parent is checked, so a fully checked branch is listed once,
                    // by its top code.
                    tk = GetStringAccount(Accounts[i]);
                    if (tk != "")
                        strAccounts = strAccounts + ", " + tk.Trim();
                }
            }
            if (strAccounts != string.Empty)
            {
                // Each piece starts with ", ", so dropping one char and trimming turns ", 111,
                // 112" into "111, 112".
                strAccounts = strAccounts.Substring(1).Trim();
            }

            return strAccounts;
        }

        internal void SetListTKPB(string tk, string str)
        {
            tk_no = tk;

            string filter = "ISNULL(trang_thai_sd, 1) = 1";
            // With a code given, only strict prefix descendants load: "131" brings in "1311" but
            // not "131".
            if (tk_no != "")
                filter = "ISNULL(trang_thai_sd, 1) = 1 AND tk != @tk_no AND tk LIKE @tk_no + '%'";

            LoadData(filter);

            strAccounts = str;

            if (strAccounts.Trim() != string.Empty)
            {
                // Each trimmed code checks the first equal account and cascades down and up, so a
                // listed parent checks its whole branch; codes that were not loaded are skipped.
                arrAccount = strAccounts.Trim().Split(',');
                bool x;
                for (int i = 0; i < arrAccount.Count(); i ++)
                {
                    x = false;
                    for (int j = 0; j < Accounts.Count && !x; j++)
                    {
                        if (Accounts[j].tk.Trim() == arrAccount[i].Trim())
                        {
                            Accounts[j].IsChecked = true;
                            IsChecked_Tk_con(Accounts[j].tk, true);
                            IsChecked_Tk_me(Accounts[j].tk_me);
                            x = true;
                        }
                    }
                }

            }
        }

        private void ChonTKPB_Loaded(object sender, RoutedEventArgs e)
        {
            GrdChonTKPB.FieldSettings.AllowRecordFiltering = true;

            if(GrdChonTKPB.Records.Count > 0)
            {
                GrdChonTKPB.ActiveRecord = GrdChonTKPB.Records[0] as DataRecord;
                GrdChonTKPB.Focus();
            }

            // An M_LAN of "V" collapses ten_tk2 and any other value collapses ten_tk, leaving one
            // name column.
            GrdChonTKPB.FieldLayouts[0].Fields[StartupBase.M_LAN.Equals("V") ? "ten_tk2" : "ten_tk"].Visibility = System.Windows.Visibility.Collapsed;
        }

        private void LoadData(string filter)
        {
            try
            {
                // tk_tmp indents the code by two spaces per level: bac_tk 3 gives six leading
                // spaces.
                string query = "SELECT tk, ten_tk, ten_tk2, bac_tk, space(bac_tk * 2) + tk as tk_tmp, tk_me FROM dmtk WHERE " + filter + " ORDER BY tk";

                SqlCommand command = new SqlCommand(query);
                // Added even when the filter does not use @tk_no.
                command.Parameters.AddWithValue("@tk_no", tk_no ?? "");

                DataTable tbl = Sql.ExcuteReader(command).Tables[0];

                Accounts = tbl.AsEnumerable()
                        .Select(v => new AccountViewModel
                        {
                            tk = v.Field<string>("tk"),
                            tk_tmp = v.Field<string>("tk_tmp"),
                            tk_me = v.Field<string>("tk_me"),
                            ten_tk = v.Field<string>("ten_tk"),
                            ten_tk2 = v.Field<string>("ten_tk2")
                        }).ToList();

                // CommunityViewModel subscribes to each account, so its AllAccountsAreChecked
                // tracks the list bound here.
                GrdChonTKPB.DataContext = new CommunityViewModel(Accounts);
            }
            catch (Exception e)
            {
                // On failure Accounts keeps its previous value.
                ErrorLog.CatchMessage(e);
            }
        }

        private void GrdChonTKPB_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int index = -1;

            if (Keyboard.IsKeyDown(Key.Space))
            {
                // The account is found by the record's data item, so a sorted grid still toggles it.
                DataRecord activeRecord = GrdChonTKPB.ActiveRecord as DataRecord;
                index = activeRecord != null ? Accounts.IndexOf(activeRecord.DataItem as AccountViewModel) : -1;
                if (index == -1)
                    return;

                // True becomes false, false becomes true, and partial (null) becomes false.
                Accounts[index].IsChecked = Accounts[index].IsChecked != null ? !Accounts[index].IsChecked : false;
                // Children are set before ancestors are recomputed, because IsChecked_Tk_me counts
                // the children's current states.
                IsChecked_Tk_con(Accounts[index].tk, Accounts[index].IsChecked);
                IsChecked_Tk_me(Accounts[index].tk_me);
            }
        }

        /// <summary>
        /// Same build as GetListTKPB but without its early return, so strAccounts lists the checked
        /// top codes even when every row is checked.
        /// </summary>
        private void ChonTKPB_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string tk = "";

            strAccounts = "";
            for (int i = 0; i < Accounts.Count; i++)
            {
                if (Accounts[i].IsChecked == true)
                {
                    tk = GetStringAccount(Accounts[i]);
                    if (tk != "")
                        strAccounts = strAccounts + ", " + tk.Trim();
                }
            }
            if (strAccounts != string.Empty)
            {
                strAccounts = strAccounts.Substring(1).Trim();
            }
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every row gets the same value, so no cascade is needed.
            if (Keyboard.IsKeyDown(Key.A) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                for (int i = 0; i < Accounts.Count; i++)
                {
                    Accounts[i].IsChecked = true;
                }
            }

            if (Keyboard.IsKeyDown(Key.U) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                for (int i = 0; i < Accounts.Count; i++)
                {
                    Accounts[i].IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Recursive: sets each row whose tk_me is tk, then that row's own children, until leaves
        /// with no children end it.
        /// </summary>
        private void IsChecked_Tk_con(string tk, bool? ischecked)
        {
            List<AccountViewModel> chillds = Accounts.Where(p => p.tk_me == tk).ToList();
            if (chillds.Count > 0)
            {
                bool x;
                foreach (AccountViewModel Account in chillds)
                {
                    x = false;
                    for (int i = 0; i < Accounts.Count && !x; i++)
                    {
                        if (Accounts[i].tk == Account.tk)
                        {
                            Accounts[i].IsChecked = ischecked;
                            x = true;
                        }
                    }
                    IsChecked_Tk_con(Account.tk, ischecked);
                }

            }
        }

        /// <summary>
        /// Counts the parent's children that are exactly true: none gives false, all gives true,
        /// and anything else gives null, e.g. 2 of 3 gives null. It then repeats for the
        /// grandparent until no row has the code.
        /// </summary>
        private void IsChecked_Tk_me(string tk_me)
        {
            List<AccountViewModel> parent = Accounts.Where(p => p.tk == tk_me).ToList();
            List<AccountViewModel> chillds;
            int count_check = 0;
            bool isSetTk = false;
            if (parent.Count > 0)
            {
                chillds = Accounts.Where(p => p.tk_me == parent[0].tk).ToList();

                foreach (AccountViewModel p in chillds)
                {
                    if (p.IsChecked == true) count_check++;
                }
                for (int i = 0; i < Accounts.Count && !isSetTk; i++)
                {
                    if (Accounts[i].tk == parent[0].tk)
                    {
                        if (count_check == 0) Accounts[i].IsChecked = false;
                        else if (count_check == chillds.Count) Accounts[i].IsChecked = true;
                            else Accounts[i].IsChecked = null;
                        isSetTk = true;
                    }
                }

                IsChecked_Tk_me(parent[0].tk_me);
            }
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;

            if (chk.DataContext!=null)
            {
                DataRecord record = chk.DataContext as DataRecord;
                // Summary-row checkboxes do nothing.
                if(record !=null && record.RecordType==RecordType.SummaryRecord)
                    return;
            }

            // Tag holds the row's code; its first matching account gives the parent for the upward
            // pass.
            string tk = chk.Tag.ToString();
            List<AccountViewModel> lstAccount = Accounts.Where(p => p.tk == tk).ToList();

            IsChecked_Tk_con(tk, chk.IsChecked.Value);
            IsChecked_Tk_me(lstAccount[0].tk_me);
        }

        /// <summary>
        /// Only the direct parent is tested for true, so under a partial parent the child's own
        /// code is kept.
        /// </summary>
        private string GetStringAccount(AccountViewModel Account)
        {
            string tk = Account.tk;

            List<AccountViewModel> parent = Accounts.Where(p => p.tk == Account.tk_me).ToList();
            if (parent.Count > 0)
            {
                if (parent[0].IsChecked == true)
                    tk = "";
            }
            return tk;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
