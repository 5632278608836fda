using System;
using System.Text;

namespace SmErrorLib
{
    /// <summary>
    /// The details of an exception: its messages from the outermost to the innermost, where it was
    /// thrown and its stack. Creating one writes it to the log.
    /// </summary>
    public class ErrorInformation
    {
        public string Message { get; private set; }
        public string Source { get; private set; }
        public string StackTrace { get; private set; }

        public ErrorInformation(Exception ex) : this(ex, true)
        {
        }

        internal ErrorInformation(Exception ex, bool write)
        {
            StringBuilder messages = new StringBuilder();
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (messages.Length > 0) messages.Append(" --> ");
                messages.Append(e.Message);
            }
            Message = messages.ToString();
            Source = ex.TargetSite == null ? ex.Source : ex.TargetSite.DeclaringType + "." + ex.TargetSite.Name;
            StackTrace = ex.StackTrace;
            if (write) ErrorLog.AddMsg(ToString(), ex.GetType().FullName);
        }

        public override string ToString()
        {
            return Message + Environment.NewLine + "   at " + Source + Environment.NewLine + StackTrace;
        }
    }
}
