using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmErrorLib;

namespace ZCCOVV
{
    public partial class newForm : FormList
    {
    }
}
