/*
 * Provides a dialog for picking a group in the txtNhTs lookup box. When the box loses focus, the
 * chosen row's ten_nh (when M_LAN is "V") or ten_nh2 is shown in tblTen_nh. OK closes only if
 * CheckLostFocus returns true, and sets IsNhan; Cancel clears it. The caller reads IsNhan after
 * the window closes.
 */
using System;
using System.Windows;
using JalroTra;
using SmDefine;
using System.Data.SqlClient;
using SmErrorLib;
using LorlaNor;
using LordeVik;

namespace FANHTS
{
    /// <summary>
    /// Interaction logic for frmphannhom.xaml
    /// </summary>
    public partial class FrmPhanNhom : FormList
    {
        /// <summary>
        /// Stays false unless OK closes the window, so closing it any other way counts as
        /// cancelled.
        /// </summary>
        public bool IsNhan = false;
        #region boi
        public FrmPhanNhom()
            : base()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }
        #endregion
        #region Action
        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            BindingSysObj = StartupBase.SysObj;
            txtNhTs.IsFocus = true;
            
        }
        private void txtNhTs_LostFocus(object sender, RoutedEventArgs e)
        {
             // The name is shown only when the lookup has a RowResult; with none, the previous
             // text stays.
             if(txtNhTs!=null)
                    if (txtNhTs.RowResult != null)
                     {
                         tblTen_nh.Text =  txtNhTs.RowResult[StartupBase.M_LAN.Equals("V")?"ten_nh":"ten_nh2"].ToString();
                     }
        }
        #endregion

        #region Luu
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtNhTs.CheckLostFocus())
            {
                IsNhan = true;
                this.Close();
            }
        }
        #endregion
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            IsNhan = false;
            this.Close();
        }
    }
}
