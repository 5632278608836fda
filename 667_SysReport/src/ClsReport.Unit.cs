using System;
using System.Data;
using System.Linq;

namespace SysReport
{
    /// <summary>
    /// The v4 report filter form (SmReport4) passes the code of the unit it prints for
    /// (ma_dvcs) after the arguments of the existing entry points. Each of these overloads does
    /// what the existing form does: the unit's report settings (fonts, header options, tax code)
    /// are the ones the host's SysObject holds for the unit it works in.
    /// </summary>
    public partial class ClsReport : MarshalByRefObject
    {
        public void ViewReport(string filePath, DataSet dataSource, string titleReport, bool isShowDialog, int mau_tu_in, bool isHDMau, string refReport, DataTable dtReport, string lang, string printerName, string pre_show, string ma_dvcs)
        {
            ViewReport(filePath, dataSource, titleReport, isShowDialog, mau_tu_in, isHDMau, refReport, dtReport, lang, printerName, pre_show);
        }

        public void ViewReport(string filePath, DataSet dataSource, string titleReport, string strSQL, int mau_tu_in, bool isHDMau, string refReport, DataTable dtReport, string lang, string printerName, string ma_dvcs)
        {
            ViewReport(filePath, dataSource, titleReport, strSQL, mau_tu_in, isHDMau, refReport, dtReport, lang, printerName);
        }

        public void ViewReport(string filePath, DataSet dataSource, string titleReport, bool isShowDialog, int mau_tu_in, bool isHDMau, DataTable dtReport, string lang, string printerName, string pre_show, string subReports, string tableForSubreports, string bandtypeforadd, string ma_dvcs)
        {
            ViewReport(filePath, dataSource, titleReport, isShowDialog, mau_tu_in, isHDMau, dtReport, lang, printerName, pre_show, subReports, tableForSubreports, bandtypeforadd);
        }

        public void PrintReport(string filePath, DataSet dataSource, string titleReport, short numberCopy, int mau_tu_in, bool isHDMau, DataTable dtReport, bool save, string lang, string printerName, string pre_show, string subReports, string tableForSubreports, string bandtypeforadd, string ma_dvcs)
        {
            PrintReport(filePath, dataSource, titleReport, numberCopy, mau_tu_in, isHDMau, dtReport, save, lang, printerName, pre_show, subReports, tableForSubreports, bandtypeforadd);
        }

        public void ExportPdf(string filePath, DataSet dataSource, string titleReport, int mau_tu_in, bool isHDMau, string refReport, DataTable dtReport, string lang, string filePdf, bool isActiveStartup, string pre_show, string ma_dvcs)
        {
            ExportPdf(filePath, dataSource, titleReport, mau_tu_in, isHDMau, refReport, dtReport, lang, filePdf, isActiveStartup, pre_show);
        }

        /// <summary>
        /// subReports ("name:offset|..." or the template's refreport list) takes the place of
        /// refReport: its names are the sub-report tables the export styles. The export job adds no
        /// footer sub-reports, so bandtypeforadd has nothing to apply to.
        /// </summary>
        public void ExportPdfAndSign(string filePath, DataSet dataSource, string titleReport, int mau_tu_in, bool isHDMau, string subReports, DataTable dtReport, string lang, string filePdf, string thumbprint, bool isDefault, string pre_show, string bandtypeforadd, string ma_dvcs)
        {
            string refReport = string.Join("|", (subReports ?? "").Split('|').Select(s => s.Split(':')[0]));
            ExportPdfAndSign(filePath, dataSource, titleReport, mau_tu_in, isHDMau, refReport, dtReport, lang, filePdf, thumbprint, isDefault, pre_show);
        }
    }
}
