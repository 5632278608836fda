using System.Windows;
using System.Windows.Controls;
using SmVcLib4;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;

using LorlaNor;
using DalnoLio;
using System.Windows.Threading;

namespace AccountsPayableVoucher
{
    /// <summary>
    /// Interaction logic for CollectionVoucherForm.xaml
    /// </summary>
    public partial class CollectionVoucherForm : FormTrans
    {
    }
}
