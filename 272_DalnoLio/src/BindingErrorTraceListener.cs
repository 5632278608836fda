using System.Diagnostics;

namespace DalnoLio
{
    public class BindingErrorTraceListener : DefaultTraceListener
    {
        public static void SetTrace()
        {
#if DEBUG
            SetTrace(SourceLevels.Error, TraceOptions.None);
#endif
        }

        public static void SetTrace(SourceLevels levels, TraceOptions options)
        {
#if DEBUG
            PresentationTraceSources.DataBindingSource.Listeners.Add(new BindingErrorTraceListener());
            PresentationTraceSources.DataBindingSource.Switch.Level = levels;
            PresentationTraceSources.DataBindingSource.Listeners[0].TraceOutputOptions = options;
#endif
        }

        public static void CloseTrace()
        {
#if DEBUG
            PresentationTraceSources.DataBindingSource.Listeners.Clear();
#endif
        }


        private BindingErrorTraceListener()
        {

        }

        public override void Write(string message)
        {
#if DEBUG
            base.Write(Sys.GetStr(message));
#endif
        }

        public override void WriteLine(string message)
        {
#if DEBUG
            base.WriteLine(Sys.GetStr(message));
#endif
        }
    }
}
