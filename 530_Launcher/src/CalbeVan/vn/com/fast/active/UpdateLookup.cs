namespace CalbeVan.vn.com.fast.active {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    using Launcher;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="UpdateLookupBinding", Namespace="http://activation.example/soap/UpdateLookup")]
    public partial class UpdateLookup : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback InsertFALogsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertOrUpdateFAUserLogsOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateUserLogsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUserLogsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUserR08LogsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUserR09LogsOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateDateLogOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertRegistryCodeOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertRegistryCode21OperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertRegistryCode22OperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertRegistryCode26OperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertRegistryCodeAOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertHackCodeR07OperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertHackCodeR08OperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertHackCodeR09OperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertHackCodeR08AOperationCompleted;
        
        private System.Threading.SendOrPostCallback ChangePasswordOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRegistryNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRegistryNameR07OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRegistryNameR07AOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRegistryNameR08OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRegistryNameR08AOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRegistryNameR09AOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRegistryNameR09BOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRegistryNameR07BOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRegistryNameR08BOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterNameR07OperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterName2OperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterNameR08OperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterNameR09OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetThuocVPOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterNameRxOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateLydocapOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public UpdateLookup() {
            this.Url = global::CalbeVan.Properties.Settings.Default.CalbeVan_vn_com_fast_active_UpdateLookup;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event NotificationHandler05 InsertFALogsCompleted;
        
        public event DataLoadedHandler InsertOrUpdateFAUserLogsCompleted;
        
        public event PageLoadedEventHandler UpdateUserLogsCompleted;
        
        public event InsertUserLogsCompletedEventHandler InsertUserLogsCompleted;
        
        public event InsertUserR08LogsCompletedEventHandler InsertUserR08LogsCompleted;
        
        public event ServiceProgressEventHandler InsertUserR09LogsCompleted;
        
        public event UpdateDateLogCompletedEventHandler UpdateDateLogCompleted;
        
        public event InsertRegistryCodeCompletedEventHandler InsertRegistryCodeCompleted;
        
        public event ServiceCompletedEventHandler003 InsertRegistryCode21Completed;
        
        public event InsertRegistryCode22CompletedEventHandler InsertRegistryCode22Completed;
        
        public event InsertRegistryCode26CompletedEventHandler InsertRegistryCode26Completed;
        
        public event InsertRegistryCodeACompletedEventHandler InsertRegistryCodeACompleted;
        
        public event InsertHackCodeR07CompletedEventHandler InsertHackCodeR07Completed;
        
        public event InsertHackCodeR08CompletedEventHandler InsertHackCodeR08Completed;
        
        public event ItemAddedHandler InsertHackCodeR09Completed;
        
        public event InsertHackCodeR08ACompletedEventHandler InsertHackCodeR08ACompleted;
        
        public event StatusChangedEventHandler6 ChangePasswordCompleted;
        
        public event ServiceCompletedEventHandler004 GetRegistryNameCompleted;
        
        public event GetRegistryNameR07CompletedEventHandler GetRegistryNameR07Completed;
        
        public event GetRegistryNameR07ACompletedEventHandler GetRegistryNameR07ACompleted;
        
        public event StatusChangedEventHandler7 GetRegistryNameR08Completed;
        
        public event StatusChangedEventHandler2 GetRegistryNameR08ACompleted;
        
        public event NotificationHandler08 GetRegistryNameR09ACompleted;
        
        public event StatusChangedEventHandler8 GetRegistryNameR09BCompleted;
        
        public event GetRegistryNameR07BCompletedEventHandler GetRegistryNameR07BCompleted;
        
        public event ErrorRaisedHandler GetRegistryNameR08BCompleted;
        
        public event RegisterNameCompletedEventHandler RegisterNameCompleted;
        
        public event RegisterNameR07CompletedEventHandler RegisterNameR07Completed;
        
        public event StatusChangedEventHandler3 RegisterName2Completed;
        
        public event SessionEndedHandler RegisterNameR08Completed;
        
        public event StatusChangedEventHandler9 RegisterNameR09Completed;
        
        public event ErrorRaisedEventHandler GetThuocVPCompleted;
        
        public event RegisterNameRxCompletedEventHandler RegisterNameRxCompleted;
        
        public event ServiceCompletedEventHandler UpdateLydocapCompleted;
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/InsertFALogs", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertFALogs(string customerid, string menuid, string tenmenu, string phanhe, string username) {
            object[] results = this.Invoke("InsertFALogs", new object[] {
                        customerid,
                        menuid,
                        tenmenu,
                        phanhe,
                        username});
            return ((string)(results[0]));
        }
        
        public void InsertFALogsAsync(string customerid, string menuid, string tenmenu, string phanhe, string username) {
            this.InsertFALogsAsync(customerid, menuid, tenmenu, phanhe, username, null);
        }
        
        public void InsertFALogsAsync(string customerid, string menuid, string tenmenu, string phanhe, string username, object userState) {
            if ((this.InsertFALogsOperationCompleted == null)) {
                this.InsertFALogsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertFALogsOperationCompleted);
            }
            this.InvokeAsync("InsertFALogs", new object[] {
                        customerid,
                        menuid,
                        tenmenu,
                        phanhe,
                        username}, this.InsertFALogsOperationCompleted, userState);
        }
        
        private void OnInsertFALogsOperationCompleted(object arg) {
            if ((this.InsertFALogsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertFALogsCompleted(this, new InsertFALogsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/InsertOrUpdateFAUserLogs", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertOrUpdateFAUserLogs(string customerid, string menuid, string tenmenu, string phanhe, string username, string date0, string date, int count) {
            object[] results = this.Invoke("InsertOrUpdateFAUserLogs", new object[] {
                        customerid,
                        menuid,
                        tenmenu,
                        phanhe,
                        username,
                        date0,
                        date,
                        count});
            return ((string)(results[0]));
        }
        
        public void InsertOrUpdateFAUserLogsAsync(string customerid, string menuid, string tenmenu, string phanhe, string username, string date0, string date, int count) {
            this.InsertOrUpdateFAUserLogsAsync(customerid, menuid, tenmenu, phanhe, username, date0, date, count, null);
        }
        
        public void InsertOrUpdateFAUserLogsAsync(string customerid, string menuid, string tenmenu, string phanhe, string username, string date0, string date, int count, object userState) {
            if ((this.InsertOrUpdateFAUserLogsOperationCompleted == null)) {
                this.InsertOrUpdateFAUserLogsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertOrUpdateFAUserLogsOperationCompleted);
            }
            this.InvokeAsync("InsertOrUpdateFAUserLogs", new object[] {
                        customerid,
                        menuid,
                        tenmenu,
                        phanhe,
                        username,
                        date0,
                        date,
                        count}, this.InsertOrUpdateFAUserLogsOperationCompleted, userState);
        }
        
        private void OnInsertOrUpdateFAUserLogsOperationCompleted(object arg) {
            if ((this.InsertOrUpdateFAUserLogsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertOrUpdateFAUserLogsCompleted(this, new DataLoadedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/UpdateUserLogs", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string UpdateUserLogs(string customerid, string menuid, string username) {
            object[] results = this.Invoke("UpdateUserLogs", new object[] {
                        customerid,
                        menuid,
                        username});
            return ((string)(results[0]));
        }
        
        public void UpdateUserLogsAsync(string customerid, string menuid, string username) {
            this.UpdateUserLogsAsync(customerid, menuid, username, null);
        }
        
        public void UpdateUserLogsAsync(string customerid, string menuid, string username, object userState) {
            if ((this.UpdateUserLogsOperationCompleted == null)) {
                this.UpdateUserLogsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateUserLogsOperationCompleted);
            }
            this.InvokeAsync("UpdateUserLogs", new object[] {
                        customerid,
                        menuid,
                        username}, this.UpdateUserLogsOperationCompleted, userState);
        }
        
        private void OnUpdateUserLogsOperationCompleted(object arg) {
            if ((this.UpdateUserLogsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateUserLogsCompleted(this, new UpdateUserLogsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/InsertUserLogs", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertUserLogs(string customerid, string menuid, string tenmenu, string phanhe, string username) {
            object[] results = this.Invoke("InsertUserLogs", new object[] {
                        customerid,
                        menuid,
                        tenmenu,
                        phanhe,
                        username});
            return ((string)(results[0]));
        }
        
        public void InsertUserLogsAsync(string customerid, string menuid, string tenmenu, string phanhe, string username) {
            this.InsertUserLogsAsync(customerid, menuid, tenmenu, phanhe, username, null);
        }
        
        public void InsertUserLogsAsync(string customerid, string menuid, string tenmenu, string phanhe, string username, object userState) {
            if ((this.InsertUserLogsOperationCompleted == null)) {
                this.InsertUserLogsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUserLogsOperationCompleted);
            }
            this.InvokeAsync("InsertUserLogs", new object[] {
                        customerid,
                        menuid,
                        tenmenu,
                        phanhe,
                        username}, this.InsertUserLogsOperationCompleted, userState);
        }
        
        private void OnInsertUserLogsOperationCompleted(object arg) {
            if ((this.InsertUserLogsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertUserLogsCompleted(this, new InsertUserLogsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/InsertUserR08Logs", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertUserR08Logs(string customerid, string menuid, string tenmenu, string phanhe, string username) {
            object[] results = this.Invoke("InsertUserR08Logs", new object[] {
                        customerid,
                        menuid,
                        tenmenu,
                        phanhe,
                        username});
            return ((string)(results[0]));
        }
        
        public void InsertUserR08LogsAsync(string customerid, string menuid, string tenmenu, string phanhe, string username) {
            this.InsertUserR08LogsAsync(customerid, menuid, tenmenu, phanhe, username, null);
        }
        
        public void InsertUserR08LogsAsync(string customerid, string menuid, string tenmenu, string phanhe, string username, object userState) {
            if ((this.InsertUserR08LogsOperationCompleted == null)) {
                this.InsertUserR08LogsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUserR08LogsOperationCompleted);
            }
            this.InvokeAsync("InsertUserR08Logs", new object[] {
                        customerid,
                        menuid,
                        tenmenu,
                        phanhe,
                        username}, this.InsertUserR08LogsOperationCompleted, userState);
        }
        
        private void OnInsertUserR08LogsOperationCompleted(object arg) {
            if ((this.InsertUserR08LogsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertUserR08LogsCompleted(this, new InsertUserR08LogsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/InsertUserR09Logs", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertUserR09Logs(string customerid, string menuid, string tenmenu, string phanhe, string username) {
            object[] results = this.Invoke("InsertUserR09Logs", new object[] {
                        customerid,
                        menuid,
                        tenmenu,
                        phanhe,
                        username});
            return ((string)(results[0]));
        }
        
        public void InsertUserR09LogsAsync(string customerid, string menuid, string tenmenu, string phanhe, string username) {
            this.InsertUserR09LogsAsync(customerid, menuid, tenmenu, phanhe, username, null);
        }
        
        public void InsertUserR09LogsAsync(string customerid, string menuid, string tenmenu, string phanhe, string username, object userState) {
            if ((this.InsertUserR09LogsOperationCompleted == null)) {
                this.InsertUserR09LogsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUserR09LogsOperationCompleted);
            }
            this.InvokeAsync("InsertUserR09Logs", new object[] {
                        customerid,
                        menuid,
                        tenmenu,
                        phanhe,
                        username}, this.InsertUserR09LogsOperationCompleted, userState);
        }
        
        private void OnInsertUserR09LogsOperationCompleted(object arg) {
            if ((this.InsertUserR09LogsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertUserR09LogsCompleted(this, new InsertUserR09LogsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/UpdateDateLog", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string UpdateDateLog(string customerid, string data) {
            object[] results = this.Invoke("UpdateDateLog", new object[] {
                        customerid,
                        data});
            return ((string)(results[0]));
        }
        
        public void UpdateDateLogAsync(string customerid, string data) {
            this.UpdateDateLogAsync(customerid, data, null);
        }
        
        public void UpdateDateLogAsync(string customerid, string data, object userState) {
            if ((this.UpdateDateLogOperationCompleted == null)) {
                this.UpdateDateLogOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateDateLogOperationCompleted);
            }
            this.InvokeAsync("UpdateDateLog", new object[] {
                        customerid,
                        data}, this.UpdateDateLogOperationCompleted, userState);
        }
        
        private void OnUpdateDateLogOperationCompleted(object arg) {
            if ((this.UpdateDateLogCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateDateLogCompleted(this, new UpdateDateLogCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/InsertRegistryCode", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertRegistryCode(string code, string name, string product, string activetimes, string user, string password) {
            object[] results = this.Invoke("InsertRegistryCode", new object[] {
                        code,
                        name,
                        product,
                        activetimes,
                        user,
                        password});
            return ((string)(results[0]));
        }
        
        public void InsertRegistryCodeAsync(string code, string name, string product, string activetimes, string user, string password) {
            this.InsertRegistryCodeAsync(code, name, product, activetimes, user, password, null);
        }
        
        public void InsertRegistryCodeAsync(string code, string name, string product, string activetimes, string user, string password, object userState) {
            if ((this.InsertRegistryCodeOperationCompleted == null)) {
                this.InsertRegistryCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertRegistryCodeOperationCompleted);
            }
            this.InvokeAsync("InsertRegistryCode", new object[] {
                        code,
                        name,
                        product,
                        activetimes,
                        user,
                        password}, this.InsertRegistryCodeOperationCompleted, userState);
        }
        
        private void OnInsertRegistryCodeOperationCompleted(object arg) {
            if ((this.InsertRegistryCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertRegistryCodeCompleted(this, new InsertRegistryCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/InsertRegistryCode21", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertRegistryCode21(string code, string name, string product, string activetimes, string user, string password, string com_type, string com_addr, int full_ver, int station_count, string ws) {
            object[] results = this.Invoke("InsertRegistryCode21", new object[] {
                        code,
                        name,
                        product,
                        activetimes,
                        user,
                        password,
                        com_type,
                        com_addr,
                        full_ver,
                        station_count,
                        ws});
            return ((string)(results[0]));
        }
        
        public void InsertRegistryCode21Async(string code, string name, string product, string activetimes, string user, string password, string com_type, string com_addr, int full_ver, int station_count, string ws) {
            this.InsertRegistryCode21Async(code, name, product, activetimes, user, password, com_type, com_addr, full_ver, station_count, ws, null);
        }
        
        public void InsertRegistryCode21Async(string code, string name, string product, string activetimes, string user, string password, string com_type, string com_addr, int full_ver, int station_count, string ws, object userState) {
            if ((this.InsertRegistryCode21OperationCompleted == null)) {
                this.InsertRegistryCode21OperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertRegistryCode21OperationCompleted);
            }
            this.InvokeAsync("InsertRegistryCode21", new object[] {
                        code,
                        name,
                        product,
                        activetimes,
                        user,
                        password,
                        com_type,
                        com_addr,
                        full_ver,
                        station_count,
                        ws}, this.InsertRegistryCode21OperationCompleted, userState);
        }
        
        private void OnInsertRegistryCode21OperationCompleted(object arg) {
            if ((this.InsertRegistryCode21Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertRegistryCode21Completed(this, new InsertRegistryCode21CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/InsertRegistryCode22", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertRegistryCode22(string code, string name, string product, string activetimes, string user, string password, string com_type, string com_addr, int full_ver, int station_count, string ws, string mst) {
            object[] results = this.Invoke("InsertRegistryCode22", new object[] {
                        code,
                        name,
                        product,
                        activetimes,
                        user,
                        password,
                        com_type,
                        com_addr,
                        full_ver,
                        station_count,
                        ws,
                        mst});
            return ((string)(results[0]));
        }
        
        public void InsertRegistryCode22Async(string code, string name, string product, string activetimes, string user, string password, string com_type, string com_addr, int full_ver, int station_count, string ws, string mst) {
            this.InsertRegistryCode22Async(code, name, product, activetimes, user, password, com_type, com_addr, full_ver, station_count, ws, mst, null);
        }
        
        public void InsertRegistryCode22Async(string code, string name, string product, string activetimes, string user, string password, string com_type, string com_addr, int full_ver, int station_count, string ws, string mst, object userState) {
            if ((this.InsertRegistryCode22OperationCompleted == null)) {
                this.InsertRegistryCode22OperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertRegistryCode22OperationCompleted);
            }
            this.InvokeAsync("InsertRegistryCode22", new object[] {
                        code,
                        name,
                        product,
                        activetimes,
                        user,
                        password,
                        com_type,
                        com_addr,
                        full_ver,
                        station_count,
                        ws,
                        mst}, this.InsertRegistryCode22OperationCompleted, userState);
        }
        
        private void OnInsertRegistryCode22OperationCompleted(object arg) {
            if ((this.InsertRegistryCode22Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertRegistryCode22Completed(this, new InsertRegistryCode22CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/InsertRegistryCode26", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertRegistryCode26(string code, string name, string product, string activetimes, string user, string password, string com_type, string com_addr, int full_ver, int station_count, string ws, string mst, string tinh_thanh, string kh_thuoc_vp, string ly_do_cap, string nuoc, string note) {
            object[] results = this.Invoke("InsertRegistryCode26", new object[] {
                        code,
                        name,
                        product,
                        activetimes,
                        user,
                        password,
                        com_type,
                        com_addr,
                        full_ver,
                        station_count,
                        ws,
                        mst,
                        tinh_thanh,
                        kh_thuoc_vp,
                        ly_do_cap,
                        nuoc,
                        note});
            return ((string)(results[0]));
        }
        
        public void InsertRegistryCode26Async(string code, string name, string product, string activetimes, string user, string password, string com_type, string com_addr, int full_ver, int station_count, string ws, string mst, string tinh_thanh, string kh_thuoc_vp, string ly_do_cap, string nuoc, string note) {
            this.InsertRegistryCode26Async(code, name, product, activetimes, user, password, com_type, com_addr, full_ver, station_count, ws, mst, tinh_thanh, kh_thuoc_vp, ly_do_cap, nuoc, note, null);
        }
        
        public void InsertRegistryCode26Async(string code, string name, string product, string activetimes, string user, string password, string com_type, string com_addr, int full_ver, int station_count, string ws, string mst, string tinh_thanh, string kh_thuoc_vp, string ly_do_cap, string nuoc, string note, object userState) {
            if ((this.InsertRegistryCode26OperationCompleted == null)) {
                this.InsertRegistryCode26OperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertRegistryCode26OperationCompleted);
            }
            this.InvokeAsync("InsertRegistryCode26", new object[] {
                        code,
                        name,
                        product,
                        activetimes,
                        user,
                        password,
                        com_type,
                        com_addr,
                        full_ver,
                        station_count,
                        ws,
                        mst,
                        tinh_thanh,
                        kh_thuoc_vp,
                        ly_do_cap,
                        nuoc,
                        note}, this.InsertRegistryCode26OperationCompleted, userState);
        }
        
        private void OnInsertRegistryCode26OperationCompleted(object arg) {
            if ((this.InsertRegistryCode26Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertRegistryCode26Completed(this, new InsertRegistryCode26CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/InsertRegistryCodeA", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertRegistryCodeA(string code, string name, string product, string com_type, string com_addr, string mst) {
            object[] results = this.Invoke("InsertRegistryCodeA", new object[] {
                        code,
                        name,
                        product,
                        com_type,
                        com_addr,
                        mst});
            return ((string)(results[0]));
        }
        
        public void InsertRegistryCodeAAsync(string code, string name, string product, string com_type, string com_addr, string mst) {
            this.InsertRegistryCodeAAsync(code, name, product, com_type, com_addr, mst, null);
        }
        
        public void InsertRegistryCodeAAsync(string code, string name, string product, string com_type, string com_addr, string mst, object userState) {
            if ((this.InsertRegistryCodeAOperationCompleted == null)) {
                this.InsertRegistryCodeAOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertRegistryCodeAOperationCompleted);
            }
            this.InvokeAsync("InsertRegistryCodeA", new object[] {
                        code,
                        name,
                        product,
                        com_type,
                        com_addr,
                        mst}, this.InsertRegistryCodeAOperationCompleted, userState);
        }
        
        private void OnInsertRegistryCodeAOperationCompleted(object arg) {
            if ((this.InsertRegistryCodeACompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertRegistryCodeACompleted(this, new InsertRegistryCodeACompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/InsertHackCodeR07", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertHackCodeR07(string code, string name, string com_addr, string product) {
            object[] results = this.Invoke("InsertHackCodeR07", new object[] {
                        code,
                        name,
                        com_addr,
                        product});
            return ((string)(results[0]));
        }
        
        public void InsertHackCodeR07Async(string code, string name, string com_addr, string product) {
            this.InsertHackCodeR07Async(code, name, com_addr, product, null);
        }
        
        public void InsertHackCodeR07Async(string code, string name, string com_addr, string product, object userState) {
            if ((this.InsertHackCodeR07OperationCompleted == null)) {
                this.InsertHackCodeR07OperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertHackCodeR07OperationCompleted);
            }
            this.InvokeAsync("InsertHackCodeR07", new object[] {
                        code,
                        name,
                        com_addr,
                        product}, this.InsertHackCodeR07OperationCompleted, userState);
        }
        
        private void OnInsertHackCodeR07OperationCompleted(object arg) {
            if ((this.InsertHackCodeR07Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertHackCodeR07Completed(this, new InsertHackCodeR07CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/InsertHackCodeR08", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertHackCodeR08(string code, string name, string com_addr, string product) {
            object[] results = this.Invoke("InsertHackCodeR08", new object[] {
                        code,
                        name,
                        com_addr,
                        product});
            return ((string)(results[0]));
        }
        
        public void InsertHackCodeR08Async(string code, string name, string com_addr, string product) {
            this.InsertHackCodeR08Async(code, name, com_addr, product, null);
        }
        
        public void InsertHackCodeR08Async(string code, string name, string com_addr, string product, object userState) {
            if ((this.InsertHackCodeR08OperationCompleted == null)) {
                this.InsertHackCodeR08OperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertHackCodeR08OperationCompleted);
            }
            this.InvokeAsync("InsertHackCodeR08", new object[] {
                        code,
                        name,
                        com_addr,
                        product}, this.InsertHackCodeR08OperationCompleted, userState);
        }
        
        private void OnInsertHackCodeR08OperationCompleted(object arg) {
            if ((this.InsertHackCodeR08Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertHackCodeR08Completed(this, new InsertHackCodeR08CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/InsertHackCodeR09", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertHackCodeR09(string code, string name, string com_addr, string product, string curver) {
            object[] results = this.Invoke("InsertHackCodeR09", new object[] {
                        code,
                        name,
                        com_addr,
                        product,
                        curver});
            return ((string)(results[0]));
        }
        
        public void InsertHackCodeR09Async(string code, string name, string com_addr, string product, string curver) {
            this.InsertHackCodeR09Async(code, name, com_addr, product, curver, null);
        }
        
        public void InsertHackCodeR09Async(string code, string name, string com_addr, string product, string curver, object userState) {
            if ((this.InsertHackCodeR09OperationCompleted == null)) {
                this.InsertHackCodeR09OperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertHackCodeR09OperationCompleted);
            }
            this.InvokeAsync("InsertHackCodeR09", new object[] {
                        code,
                        name,
                        com_addr,
                        product,
                        curver}, this.InsertHackCodeR09OperationCompleted, userState);
        }
        
        private void OnInsertHackCodeR09OperationCompleted(object arg) {
            if ((this.InsertHackCodeR09Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertHackCodeR09Completed(this, new InsertHackCodeR09CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/InsertHackCodeR08A", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertHackCodeR08A(string code, string name, string com_addr, string product, string curver) {
            object[] results = this.Invoke("InsertHackCodeR08A", new object[] {
                        code,
                        name,
                        com_addr,
                        product,
                        curver});
            return ((string)(results[0]));
        }
        
        public void InsertHackCodeR08AAsync(string code, string name, string com_addr, string product, string curver) {
            this.InsertHackCodeR08AAsync(code, name, com_addr, product, curver, null);
        }
        
        public void InsertHackCodeR08AAsync(string code, string name, string com_addr, string product, string curver, object userState) {
            if ((this.InsertHackCodeR08AOperationCompleted == null)) {
                this.InsertHackCodeR08AOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertHackCodeR08AOperationCompleted);
            }
            this.InvokeAsync("InsertHackCodeR08A", new object[] {
                        code,
                        name,
                        com_addr,
                        product,
                        curver}, this.InsertHackCodeR08AOperationCompleted, userState);
        }
        
        private void OnInsertHackCodeR08AOperationCompleted(object arg) {
            if ((this.InsertHackCodeR08ACompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertHackCodeR08ACompleted(this, new InsertHackCodeR08ACompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/ChangePassword", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ChangePassword(string user, string password, string newpass) {
            object[] results = this.Invoke("ChangePassword", new object[] {
                        user,
                        password,
                        newpass});
            return ((string)(results[0]));
        }
        
        public void ChangePasswordAsync(string user, string password, string newpass) {
            this.ChangePasswordAsync(user, password, newpass, null);
        }
        
        public void ChangePasswordAsync(string user, string password, string newpass, object userState) {
            if ((this.ChangePasswordOperationCompleted == null)) {
                this.ChangePasswordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnChangePasswordOperationCompleted);
            }
            this.InvokeAsync("ChangePassword", new object[] {
                        user,
                        password,
                        newpass}, this.ChangePasswordOperationCompleted, userState);
        }
        
        private void OnChangePasswordOperationCompleted(object arg) {
            if ((this.ChangePasswordCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ChangePasswordCompleted(this, new ChangePasswordCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/GetRegistryName", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetRegistryName(string regcode) {
            object[] results = this.Invoke("GetRegistryName", new object[] {
                        regcode});
            return ((string)(results[0]));
        }
        
        public void GetRegistryNameAsync(string regcode) {
            this.GetRegistryNameAsync(regcode, null);
        }
        
        public void GetRegistryNameAsync(string regcode, object userState) {
            if ((this.GetRegistryNameOperationCompleted == null)) {
                this.GetRegistryNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRegistryNameOperationCompleted);
            }
            this.InvokeAsync("GetRegistryName", new object[] {
                        regcode}, this.GetRegistryNameOperationCompleted, userState);
        }
        
        private void OnGetRegistryNameOperationCompleted(object arg) {
            if ((this.GetRegistryNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetRegistryNameCompleted(this, new GetRegistryNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/GetRegistryNameR07", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        [return: System.Xml.Serialization.XmlElementAttribute("return")]
        public string GetRegistryNameR07(string regcode) {
            object[] results = this.Invoke("GetRegistryNameR07", new object[] {
                        regcode});
            return ((string)(results[0]));
        }
        
        public void GetRegistryNameR07Async(string regcode) {
            this.GetRegistryNameR07Async(regcode, null);
        }
        
        public void GetRegistryNameR07Async(string regcode, object userState) {
            if ((this.GetRegistryNameR07OperationCompleted == null)) {
                this.GetRegistryNameR07OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRegistryNameR07OperationCompleted);
            }
            this.InvokeAsync("GetRegistryNameR07", new object[] {
                        regcode}, this.GetRegistryNameR07OperationCompleted, userState);
        }
        
        private void OnGetRegistryNameR07OperationCompleted(object arg) {
            if ((this.GetRegistryNameR07Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetRegistryNameR07Completed(this, new GetRegistryNameR07CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/GetRegistryNameR07A", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetRegistryNameR07A(string regcode, string curver) {
            object[] results = this.Invoke("GetRegistryNameR07A", new object[] {
                        regcode,
                        curver});
            return ((string)(results[0]));
        }
        
        public void GetRegistryNameR07AAsync(string regcode, string curver) {
            this.GetRegistryNameR07AAsync(regcode, curver, null);
        }
        
        public void GetRegistryNameR07AAsync(string regcode, string curver, object userState) {
            if ((this.GetRegistryNameR07AOperationCompleted == null)) {
                this.GetRegistryNameR07AOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRegistryNameR07AOperationCompleted);
            }
            this.InvokeAsync("GetRegistryNameR07A", new object[] {
                        regcode,
                        curver}, this.GetRegistryNameR07AOperationCompleted, userState);
        }
        
        private void OnGetRegistryNameR07AOperationCompleted(object arg) {
            if ((this.GetRegistryNameR07ACompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetRegistryNameR07ACompleted(this, new GetRegistryNameR07ACompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/GetRegistryNameR08", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetRegistryNameR08(string regcode) {
            object[] results = this.Invoke("GetRegistryNameR08", new object[] {
                        regcode});
            return ((string)(results[0]));
        }
        
        public void GetRegistryNameR08Async(string regcode) {
            this.GetRegistryNameR08Async(regcode, null);
        }
        
        public void GetRegistryNameR08Async(string regcode, object userState) {
            if ((this.GetRegistryNameR08OperationCompleted == null)) {
                this.GetRegistryNameR08OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRegistryNameR08OperationCompleted);
            }
            this.InvokeAsync("GetRegistryNameR08", new object[] {
                        regcode}, this.GetRegistryNameR08OperationCompleted, userState);
        }
        
        private void OnGetRegistryNameR08OperationCompleted(object arg) {
            if ((this.GetRegistryNameR08Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetRegistryNameR08Completed(this, new GetRegistryNameR08CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/GetRegistryNameR08A", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetRegistryNameR08A(string regcode, string curver) {
            object[] results = this.Invoke("GetRegistryNameR08A", new object[] {
                        regcode,
                        curver});
            return ((string)(results[0]));
        }
        
        public void GetRegistryNameR08AAsync(string regcode, string curver) {
            this.GetRegistryNameR08AAsync(regcode, curver, null);
        }
        
        public void GetRegistryNameR08AAsync(string regcode, string curver, object userState) {
            if ((this.GetRegistryNameR08AOperationCompleted == null)) {
                this.GetRegistryNameR08AOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRegistryNameR08AOperationCompleted);
            }
            this.InvokeAsync("GetRegistryNameR08A", new object[] {
                        regcode,
                        curver}, this.GetRegistryNameR08AOperationCompleted, userState);
        }
        
        private void OnGetRegistryNameR08AOperationCompleted(object arg) {
            if ((this.GetRegistryNameR08ACompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetRegistryNameR08ACompleted(this, new GetRegistryNameR08ACompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/GetRegistryNameR09A", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetRegistryNameR09A(string regcode, string curver) {
            object[] results = this.Invoke("GetRegistryNameR09A", new object[] {
                        regcode,
                        curver});
            return ((string)(results[0]));
        }
        
        public void GetRegistryNameR09AAsync(string regcode, string curver) {
            this.GetRegistryNameR09AAsync(regcode, curver, null);
        }
        
        public void GetRegistryNameR09AAsync(string regcode, string curver, object userState) {
            if ((this.GetRegistryNameR09AOperationCompleted == null)) {
                this.GetRegistryNameR09AOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRegistryNameR09AOperationCompleted);
            }
            this.InvokeAsync("GetRegistryNameR09A", new object[] {
                        regcode,
                        curver}, this.GetRegistryNameR09AOperationCompleted, userState);
        }
        
        private void OnGetRegistryNameR09AOperationCompleted(object arg) {
            if ((this.GetRegistryNameR09ACompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetRegistryNameR09ACompleted(this, new GetRegistryNameR09ACompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/GetRegistryNameR09B", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetRegistryNameR09B(string regcode, string curver, string updated_date) {
            object[] results = this.Invoke("GetRegistryNameR09B", new object[] {
                        regcode,
                        curver,
                        updated_date});
            return ((string)(results[0]));
        }
        
        public void GetRegistryNameR09BAsync(string regcode, string curver, string updated_date) {
            this.GetRegistryNameR09BAsync(regcode, curver, updated_date, null);
        }
        
        public void GetRegistryNameR09BAsync(string regcode, string curver, string updated_date, object userState) {
            if ((this.GetRegistryNameR09BOperationCompleted == null)) {
                this.GetRegistryNameR09BOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRegistryNameR09BOperationCompleted);
            }
            this.InvokeAsync("GetRegistryNameR09B", new object[] {
                        regcode,
                        curver,
                        updated_date}, this.GetRegistryNameR09BOperationCompleted, userState);
        }
        
        private void OnGetRegistryNameR09BOperationCompleted(object arg) {
            if ((this.GetRegistryNameR09BCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetRegistryNameR09BCompleted(this, new GetRegistryNameR09BCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/GetRegistryNameR07B", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetRegistryNameR07B(string regcode, string curver, string updated_date) {
            object[] results = this.Invoke("GetRegistryNameR07B", new object[] {
                        regcode,
                        curver,
                        updated_date});
            return ((string)(results[0]));
        }
        
        public void GetRegistryNameR07BAsync(string regcode, string curver, string updated_date) {
            this.GetRegistryNameR07BAsync(regcode, curver, updated_date, null);
        }
        
        public void GetRegistryNameR07BAsync(string regcode, string curver, string updated_date, object userState) {
            if ((this.GetRegistryNameR07BOperationCompleted == null)) {
                this.GetRegistryNameR07BOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRegistryNameR07BOperationCompleted);
            }
            this.InvokeAsync("GetRegistryNameR07B", new object[] {
                        regcode,
                        curver,
                        updated_date}, this.GetRegistryNameR07BOperationCompleted, userState);
        }
        
        private void OnGetRegistryNameR07BOperationCompleted(object arg) {
            if ((this.GetRegistryNameR07BCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetRegistryNameR07BCompleted(this, new GetRegistryNameR07BCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/GetRegistryNameR08B", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetRegistryNameR08B(string regcode, string curver, string updated_date) {
            object[] results = this.Invoke("GetRegistryNameR08B", new object[] {
                        regcode,
                        curver,
                        updated_date});
            return ((string)(results[0]));
        }
        
        public void GetRegistryNameR08BAsync(string regcode, string curver, string updated_date) {
            this.GetRegistryNameR08BAsync(regcode, curver, updated_date, null);
        }
        
        public void GetRegistryNameR08BAsync(string regcode, string curver, string updated_date, object userState) {
            if ((this.GetRegistryNameR08BOperationCompleted == null)) {
                this.GetRegistryNameR08BOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRegistryNameR08BOperationCompleted);
            }
            this.InvokeAsync("GetRegistryNameR08B", new object[] {
                        regcode,
                        curver,
                        updated_date}, this.GetRegistryNameR08BOperationCompleted, userState);
        }
        
        private void OnGetRegistryNameR08BOperationCompleted(object arg) {
            if ((this.GetRegistryNameR08BCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetRegistryNameR08BCompleted(this, new ErrorRaisedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/RegisterName", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string RegisterName(string regcode) {
            object[] results = this.Invoke("RegisterName", new object[] {
                        regcode});
            return ((string)(results[0]));
        }
        
        public void RegisterNameAsync(string regcode) {
            this.RegisterNameAsync(regcode, null);
        }
        
        public void RegisterNameAsync(string regcode, object userState) {
            if ((this.RegisterNameOperationCompleted == null)) {
                this.RegisterNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterNameOperationCompleted);
            }
            this.InvokeAsync("RegisterName", new object[] {
                        regcode}, this.RegisterNameOperationCompleted, userState);
        }
        
        private void OnRegisterNameOperationCompleted(object arg) {
            if ((this.RegisterNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterNameCompleted(this, new RegisterNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/RegisterNameR07", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string RegisterNameR07(string regcode) {
            object[] results = this.Invoke("RegisterNameR07", new object[] {
                        regcode});
            return ((string)(results[0]));
        }
        
        public void RegisterNameR07Async(string regcode) {
            this.RegisterNameR07Async(regcode, null);
        }
        
        public void RegisterNameR07Async(string regcode, object userState) {
            if ((this.RegisterNameR07OperationCompleted == null)) {
                this.RegisterNameR07OperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterNameR07OperationCompleted);
            }
            this.InvokeAsync("RegisterNameR07", new object[] {
                        regcode}, this.RegisterNameR07OperationCompleted, userState);
        }
        
        private void OnRegisterNameR07OperationCompleted(object arg) {
            if ((this.RegisterNameR07Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterNameR07Completed(this, new RegisterNameR07CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/RegisterName2", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string RegisterName2(string regcode) {
            object[] results = this.Invoke("RegisterName2", new object[] {
                        regcode});
            return ((string)(results[0]));
        }
        
        public void RegisterName2Async(string regcode) {
            this.RegisterName2Async(regcode, null);
        }
        
        public void RegisterName2Async(string regcode, object userState) {
            if ((this.RegisterName2OperationCompleted == null)) {
                this.RegisterName2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterName2OperationCompleted);
            }
            this.InvokeAsync("RegisterName2", new object[] {
                        regcode}, this.RegisterName2OperationCompleted, userState);
        }
        
        private void OnRegisterName2OperationCompleted(object arg) {
            if ((this.RegisterName2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterName2Completed(this, new RegisterName2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/RegisterNameR08", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        public string RegisterNameR08(string regcode) {
            object[] results = this.Invoke("RegisterNameR08", new object[] {
                        regcode});
            return ((string)(results[0]));
        }
        
        public void RegisterNameR08Async(string regcode) {
            this.RegisterNameR08Async(regcode, null);
        }
        
        public void RegisterNameR08Async(string regcode, object userState) {
            if ((this.RegisterNameR08OperationCompleted == null)) {
                this.RegisterNameR08OperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterNameR08OperationCompleted);
            }
            this.InvokeAsync("RegisterNameR08", new object[] {
                        regcode}, this.RegisterNameR08OperationCompleted, userState);
        }
        
        private void OnRegisterNameR08OperationCompleted(object arg) {
            if ((this.RegisterNameR08Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterNameR08Completed(this, new RegisterNameR08CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/RegisterNameR09", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string RegisterNameR09(string code, string name, string com_addr, string product, string curver) {
            object[] results = this.Invoke("RegisterNameR09", new object[] {
                        code,
                        name,
                        com_addr,
                        product,
                        curver});
            return ((string)(results[0]));
        }
        
        public void RegisterNameR09Async(string code, string name, string com_addr, string product, string curver) {
            this.RegisterNameR09Async(code, name, com_addr, product, curver, null);
        }
        
        public void RegisterNameR09Async(string code, string name, string com_addr, string product, string curver, object userState) {
            if ((this.RegisterNameR09OperationCompleted == null)) {
                this.RegisterNameR09OperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterNameR09OperationCompleted);
            }
            this.InvokeAsync("RegisterNameR09", new object[] {
                        code,
                        name,
                        com_addr,
                        product,
                        curver}, this.RegisterNameR09OperationCompleted, userState);
        }
        
        private void OnRegisterNameR09OperationCompleted(object arg) {
            if ((this.RegisterNameR09Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterNameR09Completed(this, new RegisterNameR09CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/GetThuocVP", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetThuocVP(string user) {
            object[] results = this.Invoke("GetThuocVP", new object[] {
                        user});
            return ((string)(results[0]));
        }
        
        public void GetThuocVPAsync(string user) {
            this.GetThuocVPAsync(user, null);
        }
        
        public void GetThuocVPAsync(string user, object userState) {
            if ((this.GetThuocVPOperationCompleted == null)) {
                this.GetThuocVPOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetThuocVPOperationCompleted);
            }
            this.InvokeAsync("GetThuocVP", new object[] {
                        user}, this.GetThuocVPOperationCompleted, userState);
        }
        
        private void OnGetThuocVPOperationCompleted(object arg) {
            if ((this.GetThuocVPCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetThuocVPCompleted(this, new GetThuocVPCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/RegisterNameRx", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string RegisterNameRx(string regcode, string curver) {
            object[] results = this.Invoke("RegisterNameRx", new object[] {
                        regcode,
                        curver});
            return ((string)(results[0]));
        }
        
        public void RegisterNameRxAsync(string regcode, string curver) {
            this.RegisterNameRxAsync(regcode, curver, null);
        }
        
        public void RegisterNameRxAsync(string regcode, string curver, object userState) {
            if ((this.RegisterNameRxOperationCompleted == null)) {
                this.RegisterNameRxOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterNameRxOperationCompleted);
            }
            this.InvokeAsync("RegisterNameRx", new object[] {
                        regcode,
                        curver}, this.RegisterNameRxOperationCompleted, userState);
        }
        
        private void OnRegisterNameRxOperationCompleted(object arg) {
            if ((this.RegisterNameRxCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterNameRxCompleted(this, new RegisterNameRxCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/UpdateLydocap", RequestNamespace="http://activation.example/index.php", ResponseNamespace="http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string UpdateLydocap(string stt, string ly_do_cap) {
            object[] results = this.Invoke("UpdateLydocap", new object[] {
                        stt,
                        ly_do_cap});
            return ((string)(results[0]));
        }
        
        public void UpdateLydocapAsync(string stt, string ly_do_cap) {
            this.UpdateLydocapAsync(stt, ly_do_cap, null);
        }
        
        public void UpdateLydocapAsync(string stt, string ly_do_cap, object userState) {
            if ((this.UpdateLydocapOperationCompleted == null)) {
                this.UpdateLydocapOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateLydocapOperationCompleted);
            }
            this.InvokeAsync("UpdateLydocap", new object[] {
                        stt,
                        ly_do_cap}, this.UpdateLydocapOperationCompleted, userState);
        }
        
        private void OnUpdateLydocapOperationCompleted(object arg) {
            if ((this.UpdateLydocapCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateLydocapCompleted(this, new UpdateLydocapCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}
