using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoLio;
using System.Data.SqlClient;
using LordeVik;
using SmVcLib4;
using SmErrorLib;
using LorlaNor;

namespace SOCTQL3
{
	/// <summary>
	/// Interaction logic for FrmARCTHD1Copy.xaml
	/// </summary>
	public partial class FrmARCTHD1Copy : DalnoLio.Form
	{
        /// <summary>
        /// Static so the caller can read the confirmed values after the dialog closes. They also
        /// persist across instances. isCopy is true only after OK.
        /// </summary>
        public static DateTime ngay_ct;
        public bool isCopy = false;
		public FrmARCTHD1Copy()
		{
			this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(FrmCopy_Loaded);
            SysFunc.LoadIcon(this);
		}

        private void FrmCopy_Loaded(object sender, RoutedEventArgs e)
        {
            Title = SysFunc.Cat_Dau(Title);
            // Defaults come from the current voucher's first visible header row. An empty date shows
            // today.
            object obj = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_lct"];
            txtNgay_ct_duyet.Value = (obj is DBNull ? DateTime.Now.Date : (DateTime) obj);
            // Focus is deferred until loading and layout finish, so it is not taken away again.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
            {
                this.txtNgay_ct_duyet.Focus();
            }));
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            // Rejects both an invalid entry and an empty date.
            if (!txtNgay_ct_duyet.IsValueValid || txtNgay_ct_duyet.Value == DBNull.Value)
            {
                ExMessageBox.Show(1810, DalnoLio.StartupBase.SysObj, "Ngày lập không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                this.txtNgay_ct_duyet.Focus();
                this.txtNgay_ct_duyet.SelectAll();
                return;
            }

            // Round-trips through text, so it parses with the current culture.
            ngay_ct = DateTime.Parse(this.txtNgay_ct_duyet.Value.ToString());
            isCopy = true;
            this.Close();
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            isCopy = false;
            this.Close();
        }

        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                isCopy = false;
                this.Close();
            }
        }
	}
}
