using JalroTra;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Windows.Controls;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using System.Windows.Threading;

namespace ARCTHD8
{
    public partial class FrmArcthd1 : FormTrans
    {
    }
}
