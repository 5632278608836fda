/*
 * Declares a delegate type for callbacks that take a ReportArgs value and return nothing.
 */
using System.Net.Mail;
using System.Net.Mime;
using System.Windows;
using SysReport;

namespace SysLib
{
    public delegate void ReportHandler(ReportArgs args);

}
