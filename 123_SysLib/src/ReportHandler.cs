/*
 * Defines the signature for handlers that receive a ReportArgs and return nothing.
 */
namespace SysLib
{
    using System.Runtime.CompilerServices;

    public delegate void ReportHandler(ReportArgs args);
}
