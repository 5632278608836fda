using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using SmLib4.SM.FormBrowse;
using DalnoLio;
using SmLib4;
using SmReport4;
using SysLib;
using SmErrorLib;

namespace COSXLSX.COSLSPNK
{
    public partial class StartFrm : FormFilter
    {

    }
}
