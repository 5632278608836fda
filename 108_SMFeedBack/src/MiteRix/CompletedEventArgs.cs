// The event argument classes and the UpdateInfo type of the generated web-service client UpdateLookup
// (Reference.cs / UpdateLookup.cs) that the tree does not hold, written as System.Web.Services 2.0
// generates them: Result is the return value of the web method.
using System;
using System.ComponentModel;

namespace SMFeedBack.MiteRix
{
    public partial class GetAllUpdateInfoCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetAllUpdateInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public UpdateInfo[] Result { get { RaiseExceptionIfNecessary(); return (UpdateInfo[])results[0]; } }
    }

    public partial class InsertRegistryCodeCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal InsertRegistryCodeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class GetRegistryNameCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetRegistryNameCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class GetHostInfoCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetHostInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class UpdateHostInfoCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal UpdateHostInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class InsertFeedbackCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal InsertFeedbackCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class ManageFeedbackCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal ManageFeedbackCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class updateStatusCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal updateStatusCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class phanHoiCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal phanHoiCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class loginFeedBackCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal loginFeedBackCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class changePasswordFeedBackCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal changePasswordFeedBackCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public int Result { get { RaiseExceptionIfNecessary(); return (int)results[0]; } }
    }

    public partial class getMessagesCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal getMessagesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class getEmailCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal getEmailCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class updateEmailCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal updateEmailCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class getCtyFeedBackCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal getCtyFeedBackCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class getuserinfoCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal getuserinfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class useractionCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal useractionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public int Result { get { RaiseExceptionIfNecessary(); return (int)results[0]; } }
    }

    public partial class checkUserCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal checkUserCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public int Result { get { RaiseExceptionIfNecessary(); return (int)results[0]; } }
    }

    /// <summary>
    /// One update the upgrade service lists (GetAllUpdateInfo). The service's other fields are not in
    /// the source; link, the address of the update's file, is the one 519_Downloads reads.
    /// </summary>
    [System.Xml.Serialization.SoapType(Namespace = "http://localhost/upgrade/index.php")]
    public partial class UpdateInfo
    {
        public string link;
    }
}
