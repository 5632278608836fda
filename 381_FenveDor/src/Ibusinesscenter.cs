/*
 * Declares what a business-center report control exposes to its host, plus the enum telling data
 * from chart reports.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenveDor
{
    public interface IBusinessCenter
    {
        string Ma_dvcs { get; set; }
        ReportTypes ReportType { get; }
        bool IsDashboard
        {
            get;
            set;
        }
        void Update(bool isframe);
    }

    public enum ReportTypes
    {
        None,
        Data,
        Chart
    }

}
