// Stand-in for the update web service client (SmGetUpdate.fast.upgrade), written for this project
// because the service and its generated client are not part of the source. No server can be reached
// here: a call sends nothing and fails as an unreachable service does (WebException), never answers
// with update data. The completed-event-args classes are those the module's generated delegates
// (Reference.cs) name.
using System;
using System.ComponentModel;
using System.Data;
using System.Net;

namespace SmGetUpdate.fast.upgrade
{
    public class UpdateService
    {
        public string Url { get; set; }

        /// <summary>The files of the product's updates (a table with their link): here a failed call.</summary>
        public DataSet GetAllUpdateInfo(string product)
        {
            throw new WebException("The update service is not available here (SmGetUpdate stand-in), nothing was asked.", WebExceptionStatus.ConnectFailure);
        }
    }

    public class GetAllUpdateInfoCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        public GetAllUpdateInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public DataSet Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return (DataSet)results[0];
            }
        }
    }

    public class GetRegistryNameCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        public GetRegistryNameCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return (string)results[0];
            }
        }
    }

    public class InsertRegistryCodeCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        public InsertRegistryCodeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return (string)results[0];
            }
        }
    }
}
