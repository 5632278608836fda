/*
 * Runs a dialog that takes an account code, looks up its row and shows its names, and on OK
 * records whether the entry passed validation. When the form is not in Edit mode, a code that
 * already exists in TKCP is rejected. The caller reads OnEdit after the dialog closes to tell OK
 * from Cancel.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Data;

using JalroTra;
using LorlaNor;
using SmReport;
using SmDefine;

namespace Zcgtspdv
{
    public partial class AccountSelectForm : FormList
    {
        /// <summary>
        /// Set to true only when OK passes CheckValid, and to false on Cancel; the owner reads it
        /// after Close.
        /// </summary>
        public bool OnEdit = false;
        /// <summary>
        /// Defaults to the enum's zero value. Only ActionTask.Edit turns off the duplicate check in
        /// CheckValid.
        /// </summary>
        private ActionTask mode = new ActionTask();
        public AccountSelectForm()
        {
            InitializeComponent();
        }
        public AccountSelectForm(ActionTask _mode)
        {
            InitializeComponent();
            mode = _mode;
        }
        /// <summary>
        /// Returns false, with a message and focus back on txtTk, when the code finds no row or,
        /// outside Edit mode, is already in TKCP.
        /// </summary>
        private bool CheckValid()
        {
            // Runs the lookup first so RowResult matches the text currently typed.
            txtTk.SearchInit();
            if (txtTk.RowResult == null)
            {
                ExMessageBox.Show(8, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
                txtTk.IsFocus = true;
                return false;
            }
            if (mode != ActionTask.Edit)
                if (CheckExists())
                {
                    ExMessageBox.Show(13, StartupBase.SysObj, "Tài khoản đã tồn tại!", "", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                    txtTk.IsFocus = true;
                    return false;
                }
            return true;
        }
        /// <summary>
        /// Compares the right-trimmed tk column to the trimmed input through a parameter, so " 111
        /// " matches a stored "111  "; one or more rows means the code exists.
        /// </summary>
        private bool CheckExists()
        {
            string sql = string.Format("Select * FROM {0} WHERE Rtrim(tk) = @tk", "TKCP");
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sql);
            cmd.Parameters.AddWithValue("@tk", txtTk.Text.Trim());
            System.Data.DataSet myDs = StartupBase.SysObj.ExcuteReader(cmd);
            if (myDs.Tables[0].Rows.Count > 0) return true;
            return false;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            OnEdit = true;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            OnEdit = false;
            Close();
        }

        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            txtTk.IsFocus = true;
            txtTk.SearchInit();
            // Called directly with nulls to fill the name boxes for the starting value; the
            // handler does not use its arguments.
            txtTk_PreviewLostFocus(null, null);
        }

        private void txtTk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows ten_tk when M_LAN is "V" and ten_tk2 otherwise; all three boxes are emptied
            // when no row was found.
            txtTenTk.Text = txtTk.RowResult == null ? "" : txtTk.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
            txtTenTk1.Text = txtTk.RowResult == null ? "" : txtTk.RowResult["ten_tk"].ToString();
            txtTenTk2.Text = txtTk.RowResult == null ? "" : txtTk.RowResult["ten_tk2"].ToString();
        }
    }
}
