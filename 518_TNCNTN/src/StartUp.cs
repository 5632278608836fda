/*
 * Sets up the application's startup object: its constructor sets two base-class flags to true and
 * gives the main window a fixed border style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SysLib;
using LorlaNor;
using SmErrorLib;
using SmDefine;
using System.Data.SqlClient;
using JalroTra;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Licensing;
using Infragistics.Windows.DataPresenter.Events;
#pragma warning disable 108, 114

public partial class StartUp:StartupBase
{
    public StartUp() : base()
    {
        this.setformListType = true;
        MainFormBorderStyle = FormBorderStyle.Fixed;
        this.isAutoloadformList = true;
    }
}
