using System;

namespace JalroTra
{
    /// <summary>
    /// Disposing drops all BaseEvent subscribers; the finalizer path leaves them untouched.
    /// </summary>
    public class Base : IDisposable
    {
        public event EventHandler BaseEvent;

        /// <summary>
        /// Raises with EventArgs.Empty and does nothing when there are no subscribers.
        /// </summary>
        protected virtual void OnBaseEvent()
        {
            if (BaseEvent != null)
                BaseEvent(this, EventArgs.Empty);
        }

        #region Implement IDisposable

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (BaseEvent != null)
                    BaseEvent = null;
            }
        }

        ~Base()
        {
            Dispose(false);
        }

        #endregion

        /// <summary>
        /// Values a module's start keeps for the whole run (reached with using static JalroTra.Base).
        /// </summary>
        public static class constant
        {
            /// <summary>
            /// The running module's key: empty until its App sets it, which the App does with its
            /// assembly name.
            /// </summary>
            public static string Key = string.Empty;
        }
    }

}
