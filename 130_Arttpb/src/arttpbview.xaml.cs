using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using System.Data.SqlClient;
using JalroTra;

namespace Arttpb
{
    public partial class ArttpbView : Form
    {
    }
}
