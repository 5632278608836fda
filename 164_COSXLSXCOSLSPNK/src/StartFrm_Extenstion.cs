using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using LorlaNor.SM.FormBrowse;
using DalnoLio;
using LorlaNor;
using SmReport4;
using SysLib;
using SmErrorLib;

namespace COSXLSX.COSLSPNK
{
    public partial class StartFrm : FormFilter
    {

    }
}
