namespace JalroTra.vn.com.fast.active {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="UpdateLookupBinding", Namespace="http://licensing.example/soap/UpdateLookup")]
    public class UpdateLookup : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback Report21OperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertRegistryCodeOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertRegistryCode21OperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertRegistryCode22OperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertRegistryCodeAOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertHackCodeR07OperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertHackCodeR08OperationCompleted;
        
        private System.Threading.SendOrPostCallback ChangePasswordOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRegistryNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRegistryNameR07OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRegistryNameR08OperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterNameR07OperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterName2OperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterNameR08OperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public UpdateLookup() {
            this.Url = JalroTra.Properties.Settings.Default.JalroTra_vn_com_fast_active_UpdateLookup;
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
        
        /// <remarks/>
        public event Report21CompletedEventHandler Report21Completed;
        
        /// <remarks/>
        public event InsertRegistryCodeCompletedEventHandler InsertRegistryCodeCompleted;
        
        /// <remarks/>
        public event InsertRegistryCode21CompletedEventHandler InsertRegistryCode21Completed;
        
        /// <remarks/>
        public event InsertRegistryCode22CompletedEventHandler InsertRegistryCode22Completed;
        
        /// <remarks/>
        public event InsertRegistryCodeACompletedEventHandler InsertRegistryCodeACompleted;
        
        /// <remarks/>
        public event InsertHackCodeR07CompletedEventHandler InsertHackCodeR07Completed;
        
        /// <remarks/>
        public event InsertHackCodeR08CompletedEventHandler InsertHackCodeR08Completed;
        
        /// <remarks/>
        public event ChangePasswordCompletedEventHandler ChangePasswordCompleted;
        
        /// <remarks/>
        public event GetRegistryNameCompletedEventHandler GetRegistryNameCompleted;
        
        /// <remarks/>
        public event GetRegistryNameR07CompletedEventHandler GetRegistryNameR07Completed;
        
        /// <remarks/>
        public event GetRegistryNameR08CompletedEventHandler GetRegistryNameR08Completed;
        
        /// <remarks/>
        public event RegisterNameCompletedEventHandler RegisterNameCompleted;
        
        /// <remarks/>
        public event RegisterNameR07CompletedEventHandler RegisterNameR07Completed;
        
        /// <remarks/>
        public event RegisterName2CompletedEventHandler RegisterName2Completed;
        
        /// <remarks/>
        public event RegisterNameR08CompletedEventHandler RegisterNameR08Completed;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://licensing.example/index.php/Report21", RequestNamespace="http://licensing.example/index.php", ResponseNamespace="http://licensing.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string Report21(string tu_ngay, string den_ngay) {
            object[] results = this.Invoke("Report21", new object[] {
                        tu_ngay,
                        den_ngay});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void Report21Async(string tu_ngay, string den_ngay) {
            this.Report21Async(tu_ngay, den_ngay, null);
        }
        
        /// <remarks/>
        public void Report21Async(string tu_ngay, string den_ngay, object userState) {
            if ((this.Report21OperationCompleted == null)) {
                this.Report21OperationCompleted = new System.Threading.SendOrPostCallback(this.OnReport21OperationCompleted);
            }
            this.InvokeAsync("Report21", new object[] {
                        tu_ngay,
                        den_ngay}, this.Report21OperationCompleted, userState);
        }
        
        private void OnReport21OperationCompleted(object arg) {
            if ((this.Report21Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.Report21Completed(this, new Report21CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://licensing.example/index.php/InsertRegistryCode", RequestNamespace="http://licensing.example/index.php", ResponseNamespace="http://licensing.example/index.php")]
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
        
        /// <remarks/>
        public void InsertRegistryCodeAsync(string code, string name, string product, string activetimes, string user, string password) {
            this.InsertRegistryCodeAsync(code, name, product, activetimes, user, password, null);
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://licensing.example/index.php/InsertRegistryCode21", RequestNamespace="http://licensing.example/index.php", ResponseNamespace="http://licensing.example/index.php")]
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
        
        /// <remarks/>
        public void InsertRegistryCode21Async(string code, string name, string product, string activetimes, string user, string password, string com_type, string com_addr, int full_ver, int station_count, string ws) {
            this.InsertRegistryCode21Async(code, name, product, activetimes, user, password, com_type, com_addr, full_ver, station_count, ws, null);
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://licensing.example/index.php/InsertRegistryCode22", RequestNamespace="http://licensing.example/index.php", ResponseNamespace="http://licensing.example/index.php")]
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
        
        /// <remarks/>
        public void InsertRegistryCode22Async(string code, string name, string product, string activetimes, string user, string password, string com_type, string com_addr, int full_ver, int station_count, string ws, string mst) {
            this.InsertRegistryCode22Async(code, name, product, activetimes, user, password, com_type, com_addr, full_ver, station_count, ws, mst, null);
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://licensing.example/index.php/InsertRegistryCodeA", RequestNamespace="http://licensing.example/index.php", ResponseNamespace="http://licensing.example/index.php")]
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
        
        /// <remarks/>
        public void InsertRegistryCodeAAsync(string code, string name, string product, string com_type, string com_addr, string mst) {
            this.InsertRegistryCodeAAsync(code, name, product, com_type, com_addr, mst, null);
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://licensing.example/index.php/InsertHackCodeR07", RequestNamespace="http://licensing.example/index.php", ResponseNamespace="http://licensing.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertHackCodeR07(string code, string name, string com_addr, string product) {
            object[] results = this.Invoke("InsertHackCodeR07", new object[] {
                        code,
                        name,
                        com_addr,
                        product});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void InsertHackCodeR07Async(string code, string name, string com_addr, string product) {
            this.InsertHackCodeR07Async(code, name, com_addr, product, null);
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://licensing.example/index.php/InsertHackCodeR08", RequestNamespace="http://licensing.example/index.php", ResponseNamespace="http://licensing.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertHackCodeR08(string code, string name, string com_addr, string product) {
            object[] results = this.Invoke("InsertHackCodeR08", new object[] {
                        code,
                        name,
                        com_addr,
                        product});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void InsertHackCodeR08Async(string code, string name, string com_addr, string product) {
            this.InsertHackCodeR08Async(code, name, com_addr, product, null);
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://licensing.example/index.php/ChangePassword", RequestNamespace="http://licensing.example/index.php", ResponseNamespace="http://licensing.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ChangePassword(string user, string password, string newpass) {
            object[] results = this.Invoke("ChangePassword", new object[] {
                        user,
                        password,
                        newpass});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ChangePasswordAsync(string user, string password, string newpass) {
            this.ChangePasswordAsync(user, password, newpass, null);
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://licensing.example/index.php/GetRegistryName", RequestNamespace="http://licensing.example/index.php", ResponseNamespace="http://licensing.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetRegistryName(string regcode) {
            object[] results = this.Invoke("GetRegistryName", new object[] {
                        regcode});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetRegistryNameAsync(string regcode) {
            this.GetRegistryNameAsync(regcode, null);
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://licensing.example/index.php/GetRegistryNameR07", RequestNamespace="http://licensing.example/index.php", ResponseNamespace="http://licensing.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetRegistryNameR07(string regcode) {
            object[] results = this.Invoke("GetRegistryNameR07", new object[] {
                        regcode});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetRegistryNameR07Async(string regcode) {
            this.GetRegistryNameR07Async(regcode, null);
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://licensing.example/index.php/GetRegistryNameR08", RequestNamespace="http://licensing.example/index.php", ResponseNamespace="http://licensing.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetRegistryNameR08(string regcode) {
            object[] results = this.Invoke("GetRegistryNameR08", new object[] {
                        regcode});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetRegistryNameR08Async(string regcode) {
            this.GetRegistryNameR08Async(regcode, null);
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://licensing.example/index.php/RegisterName", RequestNamespace="http://licensing.example/index.php", ResponseNamespace="http://licensing.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string RegisterName(string regcode) {
            object[] results = this.Invoke("RegisterName", new object[] {
                        regcode});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void RegisterNameAsync(string regcode) {
            this.RegisterNameAsync(regcode, null);
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://licensing.example/index.php/RegisterNameR07", RequestNamespace="http://licensing.example/index.php", ResponseNamespace="http://licensing.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string RegisterNameR07(string regcode) {
            object[] results = this.Invoke("RegisterNameR07", new object[] {
                        regcode});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void RegisterNameR07Async(string regcode) {
            this.RegisterNameR07Async(regcode, null);
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://licensing.example/index.php/RegisterName2", RequestNamespace="http://licensing.example/index.php", ResponseNamespace="http://licensing.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string RegisterName2(string regcode) {
            object[] results = this.Invoke("RegisterName2", new object[] {
                        regcode});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void RegisterName2Async(string regcode) {
            this.RegisterName2Async(regcode, null);
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://licensing.example/index.php/RegisterNameR08", RequestNamespace="http://licensing.example/index.php", ResponseNamespace="http://licensing.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string RegisterNameR08(string regcode) {
            object[] results = this.Invoke("RegisterNameR08", new object[] {
                        regcode});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void RegisterNameR08Async(string regcode) {
            this.RegisterNameR08Async(regcode, null);
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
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
