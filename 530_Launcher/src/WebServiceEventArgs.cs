// The event argument classes and event handler delegates of the generated web-service clients
// (CalbeVan.vn.com.fast.active/upgrade.UpdateLookup) that the tree does not hold, written as
// System.Web.Services 2.0 generates them: the result of the web method is Result.
using System;
using System.ComponentModel;
using CalbeVan.vn.com.fast.upgrade;

namespace Launcher
{
    public partial class ChangePasswordCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal ChangePasswordCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class DataLoadedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal DataLoadedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class ErrorRaisedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal ErrorRaisedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class GetRegistryNameCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetRegistryNameCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class GetRegistryNameR07ACompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetRegistryNameR07ACompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class GetRegistryNameR07BCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetRegistryNameR07BCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class GetRegistryNameR07CompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetRegistryNameR07CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class GetRegistryNameR08ACompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetRegistryNameR08ACompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class GetRegistryNameR08CompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetRegistryNameR08CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class GetRegistryNameR09ACompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetRegistryNameR09ACompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class GetRegistryNameR09BCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetRegistryNameR09BCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class GetThuocVPCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetThuocVPCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class InsertFALogsCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal InsertFALogsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class InsertHackCodeR07CompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal InsertHackCodeR07CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class InsertHackCodeR08ACompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal InsertHackCodeR08ACompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class InsertHackCodeR08CompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal InsertHackCodeR08CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class InsertHackCodeR09CompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal InsertHackCodeR09CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class InsertRegistryCode21CompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal InsertRegistryCode21CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class InsertRegistryCode22CompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal InsertRegistryCode22CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class InsertRegistryCode26CompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal InsertRegistryCode26CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class InsertRegistryCodeACompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal InsertRegistryCodeACompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class InsertRegistryCodeCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal InsertRegistryCodeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class InsertUserLogsCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal InsertUserLogsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class InsertUserR08LogsCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal InsertUserR08LogsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class InsertUserR09LogsCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal InsertUserR09LogsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class IntResultCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal IntResultCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public int Result { get { RaiseExceptionIfNecessary(); return (int)results[0]; } }
    }

    public partial class RegisterName2CompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal RegisterName2CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class RegisterNameCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal RegisterNameCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class RegisterNameR07CompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal RegisterNameR07CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class RegisterNameR08CompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal RegisterNameR08CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class RegisterNameR09CompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal RegisterNameR09CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class RegisterNameRxCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal RegisterNameRxCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs1 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs1(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs10 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs10(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs11 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs11(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs12 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs12(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs13 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs13(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs14 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs14(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs15 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs15(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs16 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs16(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs17 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs17(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs18 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs18(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs19 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs19(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs2 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs2(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs20 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs20(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs3 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs3(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs4 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs4(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs5 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs5(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs6 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs6(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs7 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs7(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs8 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs8(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class StringResultCompletedEventArgs9 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal StringResultCompletedEventArgs9(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class UpdateDateLogCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal UpdateDateLogCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class UpdateInfoCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal UpdateInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public UpdateInfo[] Result { get { RaiseExceptionIfNecessary(); return (UpdateInfo[])results[0]; } }
    }

    public partial class UpdateLydocapCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal UpdateLydocapCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class UpdateUserLogsCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal UpdateUserLogsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public partial class ServiceCompletedEventArgs005 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal ServiceCompletedEventArgs005(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public int Result { get { RaiseExceptionIfNecessary(); return (int)results[0]; } }
    }

    // The client raises its event with this name; the event's handler delegate names the class above.
    public partial class checkUserCompletedEventArgs : ServiceCompletedEventArgs005
    {
        internal checkUserCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class GetCtyFeedBackCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetCtyFeedBackCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    // The client raises getCtyFeedBackCompleted with this name; its handler delegate names the class above.
    public partial class getCtyFeedBackCompletedEventArgs : GetCtyFeedBackCompletedEventArgs
    {
        internal getCtyFeedBackCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ServiceCompletedEventArgs007 : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal ServiceCompletedEventArgs007(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    // The client raises its event with this name; the event's handler delegate names the class above.
    public partial class getuserinfoCompletedEventArgs : ServiceCompletedEventArgs007
    {
        internal getuserinfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ServiceCallCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal ServiceCallCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public int Result { get { RaiseExceptionIfNecessary(); return (int)results[0]; } }
    }

    // The client raises its event with this name; the event's handler delegate names the class above.
    public partial class useractionCompletedEventArgs : ServiceCallCompletedEventArgs
    {
        internal useractionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public delegate void DataLoadedHandler(object sender, DataLoadedEventArgs e);
    public delegate void ErrorRaisedHandler(object sender, ErrorRaisedEventArgs e);
    public delegate void GetMessagesCompletedEventHandler(object sender, StringResultCompletedEventArgs18 e);
    public delegate void GetRegistryNameR07ACompletedEventHandler(object sender, GetRegistryNameR07ACompletedEventArgs e);
    public delegate void InsertHackCodeR07CompletedEventHandler(object sender, InsertHackCodeR07CompletedEventArgs e);
    public delegate void InsertHackCodeR08ACompletedEventHandler(object sender, InsertHackCodeR08ACompletedEventArgs e);
    public delegate void InsertRegistryCode22CompletedEventHandler(object sender, InsertRegistryCode22CompletedEventArgs e);
    public delegate void InsertRegistryCode26CompletedEventHandler(object sender, InsertRegistryCode26CompletedEventArgs e);
    public delegate void InsertUserLogsCompletedEventHandler(object sender, InsertUserLogsCompletedEventArgs e);
    public delegate void InsertUserR08LogsCompletedEventHandler(object sender, InsertUserR08LogsCompletedEventArgs e);
    public delegate void ItemAddedHandler(object sender, InsertHackCodeR09CompletedEventArgs e);
    public delegate void ManageFeedbackCompletedEventHandler(object sender, StringResultCompletedEventArgs14 e);
    public delegate void SessionEndedHandler(object sender, RegisterNameR08CompletedEventArgs e);
    public delegate void StatusChangedHandler(object sender, StringResultCompletedEventArgs2 e);
    public delegate void UpdateDateLogCompletedEventHandler(object sender, UpdateDateLogCompletedEventArgs e);
    public delegate void ValueChangedHandler(object sender, StringResultCompletedEventArgs8 e);




}

namespace CalbeVan.vn.com.fast.upgrade
{
    /// <summary>One update the upgrade service lists (GetAllUpdateInfo); the service's fields are not in the source.</summary>
    [System.Xml.Serialization.SoapType(Namespace = "http://localhost/upgrade/index.php")]
    public partial class UpdateInfo
    {
    }
}
