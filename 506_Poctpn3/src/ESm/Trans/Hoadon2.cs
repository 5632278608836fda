using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.Controls;
using JalroTra;
namespace ESm.Trans
{
}
