/*
 * Panel that shows one invoice record bound through its DataContext and opens the linked
 * accounting voucher when its voucher number is clicked. Owner is found lazily through
 * Window.GetWindow as the hosting FrmMain.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Input;

using DalnoLio;
using LorlaNor;
using SmErrorLib;

using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using System.Windows.Automation;
using System.Data.SqlClient;
using SOImexInv.Imex;

namespace SOImexInv.Componentes
{
    /// <summary>
    /// Interaction logic for InfoVoucher.xaml
    /// </summary>
    public partial class InfoVoucher : GridLayout
    {
        public InfoVoucher()
            : base()
        {
            InitializeComponent();
        }
        private FrmMain _owner = null;
        private FrmMain Owner
        {
            get
            {
                if (_owner == null)
                    _owner = (FrmMain)Window.GetWindow(this);
                return _owner;
            }
        }
        /// <summary>
        /// Null when the DataContext is not a DataRowView, so the handler below needs a bound row.
        /// </summary>
        private DataRowView Data
        {
            get
            {
                var dta = DataContext as DataRowView;
                return dta;
            }
        }

        /// <summary>
        /// Opens the voucher identified by ma_ct_kt and stt_rec_kt; when stt_rec_kt is blank the
        /// click does nothing.
        /// </summary>
        private void txtSo_ct_kt_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string stt_rec_kt = Data["stt_rec_kt"].ToString().Trim();
            string ma_ct_kt = Data["ma_ct_kt"].ToString().Trim();
            if (stt_rec_kt != "")
                SysFunc.EditVoucherFromBrowse(ma_ct_kt, stt_rec_kt, StartupBase.SysObj.M_ProcessName);
        }
    }
}
