/*
 * Contract for report controls exposing a unit code and report kind.
 */
namespace CytaVel
{
    public interface IBusinessCenter
    {
        string Ma_dvcs { get; set; }
        ReportTypes ReportType { get; }
    }

    public enum ReportTypes
    {
        None, Data, Chart
    }
}
