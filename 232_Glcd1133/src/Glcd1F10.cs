using JalroTra;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

namespace Glcd1133
{
    /// <summary>
    /// Display options dialog. On OK it only stores the txtSc text in StartUp.LoaiSc.
    /// </summary>
    public partial class Glcd1F10 : SmReport.FormFilter
    {
#if PASTED_GENERATED_CODE // the fields the markup compiler generates from glcd1f10.xaml
        internal JalroTra.ConfirmGridView grdMain;
        internal GroupBox gpMain;
        internal JalroTra.GridLayout grdLayout;
        internal RadioButton rdoSc;
        internal CustomTextBox txtSc;
        internal TextBlock lblBu_tru1;
        internal RadioButton rdoTk;
        internal JalroTra.AutoCompleteTextBox txtTk;
        internal RadioButton rdoBac;
        internal JalroTra.NumericTextBox txtBac;
        internal RadioButton rdoAll;
        internal RadioButton rdoTkCt;
        private bool _contentLoaded;
#endif


        public Glcd1F10()
        {
            this.InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The radio choices, txtTk and txtBac are not read here. txtSc is copied as typed,
            // empty text included.
            StartUp.LoaiSc = this.txtSc.Text;
            // Setting DialogResult closes the window and makes ShowDialog return true.
            this.DialogResult = new bool?(true);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is deferred to Background priority so it lands after loading and layout
            // finish. A direct Focus call in Loaded can be lost.
            this.Dispatcher.BeginInvoke((Delegate)(Action)(() => this.rdoSc.Focus()), DispatcherPriority.Background, new object[0]);
        }

        /// <summary>
        /// Selecting the whole value lets typing replace it. This is wired only to txtBac and
        /// assumes the sender is a NumericTextBox.
        /// </summary>
        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as JalroTra.NumericTextBox).SelectAll();
        }

#if PASTED_GENERATED_CODE // InitializeComponent and Connect, generated from glcd1f10.xaml
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri("/Glcd1133;component/glcd1f10.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        internal Delegate _CreateDelegate(System.Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Connection IDs follow the element order in glcd1f10.xaml. Case 1 hooks Loaded
            // without keeping a field.
            switch (connectionId)
            {
                case 1:
                    ((Glcd1F10)target).Loaded += new RoutedEventHandler(this.Form_Loaded);
                    break;
                case 2:
                    this.grdMain = (JalroTra.ConfirmGridView)target;
                    this.grdMain.OnOk += new JalroTra.ConfirmGridView.OkHandler(this.ConfirmGridView_OnOk);
                    break;
                case 3:
                    this.gpMain = (GroupBox)target;
                    break;
                case 4:
                    this.grdLayout = (JalroTra.GridLayout)target;
                    break;
                case 5:
                    this.rdoSc = (RadioButton)target;
                    break;
                case 6:
                    this.txtSc = (CustomTextBox)target;
                    break;
                case 7:
                    this.lblBu_tru1 = (TextBlock)target;
                    break;
                case 8:
                    this.rdoTk = (RadioButton)target;
                    break;
                case 9:
                    this.txtTk = (JalroTra.AutoCompleteTextBox)target;
                    break;
                case 10:
                    this.rdoBac = (RadioButton)target;
                    break;
                case 11:
                    this.txtBac = (JalroTra.NumericTextBox)target;
                    this.txtBac.GotFocus += new RoutedEventHandler(this.txtNum_GotFocus);
                    break;
                case 12:
                    this.rdoAll = (RadioButton)target;
                    break;
                case 13:
                    this.rdoTkCt = (RadioButton)target;
                    break;
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
#endif
    }
}
