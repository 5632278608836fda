namespace JalroTra.vn.com.fast.active {
    using System;
    using System.ComponentModel;

    // The completion delegates and argument classes of the UpdateLookup web service client, which
    // UpdateLookup.cs raises but which are not in the tree. Every operation returns one string,
    // which Result gives back once the call has ended (RaiseExceptionIfNecessary rethrows the
    // call's error, or throws when it was cancelled).

    public delegate void Report21CompletedEventHandler(object sender, Report21CompletedEventArgs e);

    public partial class Report21CompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal Report21CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void InsertRegistryCodeCompletedEventHandler(object sender, InsertRegistryCodeCompletedEventArgs e);

    public partial class InsertRegistryCodeCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal InsertRegistryCodeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void InsertRegistryCode21CompletedEventHandler(object sender, InsertRegistryCode21CompletedEventArgs e);

    public partial class InsertRegistryCode21CompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal InsertRegistryCode21CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void InsertRegistryCode22CompletedEventHandler(object sender, InsertRegistryCode22CompletedEventArgs e);

    public partial class InsertRegistryCode22CompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal InsertRegistryCode22CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void InsertRegistryCodeACompletedEventHandler(object sender, InsertRegistryCodeACompletedEventArgs e);

    public partial class InsertRegistryCodeACompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal InsertRegistryCodeACompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void InsertHackCodeR07CompletedEventHandler(object sender, InsertHackCodeR07CompletedEventArgs e);

    public partial class InsertHackCodeR07CompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal InsertHackCodeR07CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void InsertHackCodeR08CompletedEventHandler(object sender, InsertHackCodeR08CompletedEventArgs e);

    public partial class InsertHackCodeR08CompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal InsertHackCodeR08CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void ChangePasswordCompletedEventHandler(object sender, ChangePasswordCompletedEventArgs e);

    public partial class ChangePasswordCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal ChangePasswordCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void GetRegistryNameCompletedEventHandler(object sender, GetRegistryNameCompletedEventArgs e);

    public partial class GetRegistryNameCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal GetRegistryNameCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void GetRegistryNameR07CompletedEventHandler(object sender, GetRegistryNameR07CompletedEventArgs e);

    public partial class GetRegistryNameR07CompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal GetRegistryNameR07CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void GetRegistryNameR08CompletedEventHandler(object sender, GetRegistryNameR08CompletedEventArgs e);

    public partial class GetRegistryNameR08CompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal GetRegistryNameR08CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void RegisterNameCompletedEventHandler(object sender, RegisterNameCompletedEventArgs e);

    public partial class RegisterNameCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal RegisterNameCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void RegisterNameR07CompletedEventHandler(object sender, RegisterNameR07CompletedEventArgs e);

    public partial class RegisterNameR07CompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal RegisterNameR07CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void RegisterName2CompletedEventHandler(object sender, RegisterName2CompletedEventArgs e);

    public partial class RegisterName2CompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal RegisterName2CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void RegisterNameR08CompletedEventHandler(object sender, RegisterNameR08CompletedEventArgs e);

    public partial class RegisterNameR08CompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal RegisterNameR08CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

}
