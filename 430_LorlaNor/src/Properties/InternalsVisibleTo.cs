// SmReport calls internal members of Report (Auto) and QuickReport, which moved here from SmReport,
// and SmReport4 works on the same quick-report register; the tests call the internal decisions of
// Report.Checker and SysFunc.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SmReport")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SmReport4")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
