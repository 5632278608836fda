using System.Xml.Serialization;
namespace SMFeedBack.MiteRix {
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.8784")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(UpdateInfo))]
    [System.Web.Services.WebServiceBindingAttribute(Name="UpdateLookupBinding", Namespace="http://upgrade.vendor.example/soap/UpdateLookup")]
    public class UpdateLookup : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetAllUpdateInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertRegistryCodeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRegistryNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetHostInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateHostInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertFeedbackOperationCompleted;
        
        private System.Threading.SendOrPostCallback ManageFeedbackOperationCompleted;
        
        private System.Threading.SendOrPostCallback updateStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback phanHoiOperationCompleted;
        
        private System.Threading.SendOrPostCallback loginFeedBackOperationCompleted;
        
        private System.Threading.SendOrPostCallback changePasswordFeedBackOperationCompleted;
        
        private System.Threading.SendOrPostCallback getMessagesOperationCompleted;
        
        private System.Threading.SendOrPostCallback getEmailOperationCompleted;
        
        private System.Threading.SendOrPostCallback updateEmailOperationCompleted;
        
        private System.Threading.SendOrPostCallback getCtyFeedBackOperationCompleted;
        
        private System.Threading.SendOrPostCallback getuserinfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback useractionOperationCompleted;
        
        private System.Threading.SendOrPostCallback checkUserOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public UpdateLookup() {
            this.Url = global::SMFeedBack.Properties.Settings.Default.SMFeedBack_MiteRix_UpdateLookup;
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
        public event GetAllUpdateInfoCompletedEventHandler GetAllUpdateInfoCompleted;
        
        /// <remarks/>
        public event InsertRegistryCodeCompletedEventHandler InsertRegistryCodeCompleted;
        
        /// <remarks/>
        public event GetRegistryNameCompletedEventHandler GetRegistryNameCompleted;
        
        /// <remarks/>
        public event GetHostInfoCompletedEventHandler GetHostInfoCompleted;
        
        /// <remarks/>
        public event UpdateHostInfoCompletedEventHandler UpdateHostInfoCompleted;
        
        /// <remarks/>
        public event InsertFeedbackCompletedEventHandler InsertFeedbackCompleted;
        
        /// <remarks/>
        public event ManageFeedbackCompletedEventHandler ManageFeedbackCompleted;
        
        /// <remarks/>
        public event updateStatusCompletedEventHandler updateStatusCompleted;
        
        /// <remarks/>
        public event phanHoiCompletedEventHandler phanHoiCompleted;
        
        /// <remarks/>
        public event loginFeedBackCompletedEventHandler loginFeedBackCompleted;
        
        /// <remarks/>
        public event changePasswordFeedBackCompletedEventHandler changePasswordFeedBackCompleted;
        
        /// <remarks/>
        public event getMessagesCompletedEventHandler getMessagesCompleted;
        
        /// <remarks/>
        public event getEmailCompletedEventHandler getEmailCompleted;
        
        /// <remarks/>
        public event updateEmailCompletedEventHandler updateEmailCompleted;
        
        /// <remarks/>
        public event getCtyFeedBackCompletedEventHandler getCtyFeedBackCompleted;
        
        /// <remarks/>
        public event getuserinfoCompletedEventHandler getuserinfoCompleted;
        
        /// <remarks/>
        public event useractionCompletedEventHandler useractionCompleted;
        
        /// <remarks/>
        public event checkUserCompletedEventHandler checkUserCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/GetAllUpdateInfo", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public UpdateInfo[] GetAllUpdateInfo(string version) {
            object[] results = this.Invoke("GetAllUpdateInfo", new object[] {
                        version});
            return ((UpdateInfo[])(results[0]));
        }
        
        /// <remarks/>
        public void GetAllUpdateInfoAsync(string version) {
            this.GetAllUpdateInfoAsync(version, null);
        }
        
        /// <remarks/>
        public void GetAllUpdateInfoAsync(string version, object userState) {
            if ((this.GetAllUpdateInfoOperationCompleted == null)) {
                this.GetAllUpdateInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAllUpdateInfoOperationCompleted);
            }
            this.InvokeAsync("GetAllUpdateInfo", new object[] {
                        version}, this.GetAllUpdateInfoOperationCompleted, userState);
        }
        
        private void OnGetAllUpdateInfoOperationCompleted(object arg) {
            if ((this.GetAllUpdateInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAllUpdateInfoCompleted(this, new GetAllUpdateInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/InsertRegistryCode", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertRegistryCode(string code, string name, string user, string password) {
            object[] results = this.Invoke("InsertRegistryCode", new object[] {
                        code,
                        name,
                        user,
                        password});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void InsertRegistryCodeAsync(string code, string name, string user, string password) {
            this.InsertRegistryCodeAsync(code, name, user, password, null);
        }
        
        /// <remarks/>
        public void InsertRegistryCodeAsync(string code, string name, string user, string password, object userState) {
            if ((this.InsertRegistryCodeOperationCompleted == null)) {
                this.InsertRegistryCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertRegistryCodeOperationCompleted);
            }
            this.InvokeAsync("InsertRegistryCode", new object[] {
                        code,
                        name,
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
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/GetRegistryName", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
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
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/GetHostInfo", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetHostInfo(string regcode) {
            object[] results = this.Invoke("GetHostInfo", new object[] {
                        regcode});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetHostInfoAsync(string regcode) {
            this.GetHostInfoAsync(regcode, null);
        }
        
        /// <remarks/>
        public void GetHostInfoAsync(string regcode, object userState) {
            if ((this.GetHostInfoOperationCompleted == null)) {
                this.GetHostInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetHostInfoOperationCompleted);
            }
            this.InvokeAsync("GetHostInfo", new object[] {
                        regcode}, this.GetHostInfoOperationCompleted, userState);
        }
        
        private void OnGetHostInfoOperationCompleted(object arg) {
            if ((this.GetHostInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetHostInfoCompleted(this, new GetHostInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/UpdateHostInfo", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string UpdateHostInfo(string regcode, string host) {
            object[] results = this.Invoke("UpdateHostInfo", new object[] {
                        regcode,
                        host});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void UpdateHostInfoAsync(string regcode, string host) {
            this.UpdateHostInfoAsync(regcode, host, null);
        }
        
        /// <remarks/>
        public void UpdateHostInfoAsync(string regcode, string host, object userState) {
            if ((this.UpdateHostInfoOperationCompleted == null)) {
                this.UpdateHostInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateHostInfoOperationCompleted);
            }
            this.InvokeAsync("UpdateHostInfo", new object[] {
                        regcode,
                        host}, this.UpdateHostInfoOperationCompleted, userState);
        }
        
        private void OnUpdateHostInfoOperationCompleted(object arg) {
            if ((this.UpdateHostInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateHostInfoCompleted(this, new UpdateHostInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/InsertFeedback", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertFeedback(string hash_code, string ten_cty, string dia_chi, string ho_ten, string chuc_vu, string email, string sdt, int tinh_nang, int gop_y, string ghi_chu, string phien_ban, string menu_id, string phan_he, string man_hinh, string menu_cap2, string file_attach, string userName_kh, string machineName, string user0) {
            object[] results = this.Invoke("InsertFeedback", new object[] {
                        hash_code,
                        ten_cty,
                        dia_chi,
                        ho_ten,
                        chuc_vu,
                        email,
                        sdt,
                        tinh_nang,
                        gop_y,
                        ghi_chu,
                        phien_ban,
                        menu_id,
                        phan_he,
                        man_hinh,
                        menu_cap2,
                        file_attach,
                        userName_kh,
                        machineName,
                        user0});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void InsertFeedbackAsync(string hash_code, string ten_cty, string dia_chi, string ho_ten, string chuc_vu, string email, string sdt, int tinh_nang, int gop_y, string ghi_chu, string phien_ban, string menu_id, string phan_he, string man_hinh, string menu_cap2, string file_attach, string userName_kh, string machineName, string user0) {
            this.InsertFeedbackAsync(hash_code, ten_cty, dia_chi, ho_ten, chuc_vu, email, sdt, tinh_nang, gop_y, ghi_chu, phien_ban, menu_id, phan_he, man_hinh, menu_cap2, file_attach, userName_kh, machineName, user0, null);
        }
        
        /// <remarks/>
        public void InsertFeedbackAsync(string hash_code, string ten_cty, string dia_chi, string ho_ten, string chuc_vu, string email, string sdt, int tinh_nang, int gop_y, string ghi_chu, string phien_ban, string menu_id, string phan_he, string man_hinh, string menu_cap2, string file_attach, string userName_kh, string machineName, string user0, object userState) {
            if ((this.InsertFeedbackOperationCompleted == null)) {
                this.InsertFeedbackOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertFeedbackOperationCompleted);
            }
            this.InvokeAsync("InsertFeedback", new object[] {
                        hash_code,
                        ten_cty,
                        dia_chi,
                        ho_ten,
                        chuc_vu,
                        email,
                        sdt,
                        tinh_nang,
                        gop_y,
                        ghi_chu,
                        phien_ban,
                        menu_id,
                        phan_he,
                        man_hinh,
                        menu_cap2,
                        file_attach,
                        userName_kh,
                        machineName,
                        user0}, this.InsertFeedbackOperationCompleted, userState);
        }
        
        private void OnInsertFeedbackOperationCompleted(object arg) {
            if ((this.InsertFeedbackCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertFeedbackCompleted(this, new InsertFeedbackCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/ManageFeedback", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ManageFeedback(string ten_cty, string ngay_tu, string ngay_den, string status, string ho_ten, string sdt, string chuc_vu, string email, string menu_id, string phan_he, string menu_cap2, string man_hinh) {
            object[] results = this.Invoke("ManageFeedback", new object[] {
                        ten_cty,
                        ngay_tu,
                        ngay_den,
                        status,
                        ho_ten,
                        sdt,
                        chuc_vu,
                        email,
                        menu_id,
                        phan_he,
                        menu_cap2,
                        man_hinh});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ManageFeedbackAsync(string ten_cty, string ngay_tu, string ngay_den, string status, string ho_ten, string sdt, string chuc_vu, string email, string menu_id, string phan_he, string menu_cap2, string man_hinh) {
            this.ManageFeedbackAsync(ten_cty, ngay_tu, ngay_den, status, ho_ten, sdt, chuc_vu, email, menu_id, phan_he, menu_cap2, man_hinh, null);
        }
        
        /// <remarks/>
        public void ManageFeedbackAsync(string ten_cty, string ngay_tu, string ngay_den, string status, string ho_ten, string sdt, string chuc_vu, string email, string menu_id, string phan_he, string menu_cap2, string man_hinh, object userState) {
            if ((this.ManageFeedbackOperationCompleted == null)) {
                this.ManageFeedbackOperationCompleted = new System.Threading.SendOrPostCallback(this.OnManageFeedbackOperationCompleted);
            }
            this.InvokeAsync("ManageFeedback", new object[] {
                        ten_cty,
                        ngay_tu,
                        ngay_den,
                        status,
                        ho_ten,
                        sdt,
                        chuc_vu,
                        email,
                        menu_id,
                        phan_he,
                        menu_cap2,
                        man_hinh}, this.ManageFeedbackOperationCompleted, userState);
        }
        
        private void OnManageFeedbackOperationCompleted(object arg) {
            if ((this.ManageFeedbackCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ManageFeedbackCompleted(this, new ManageFeedbackCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/updateStatus", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string updateStatus(string id, string user) {
            object[] results = this.Invoke("updateStatus", new object[] {
                        id,
                        user});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void updateStatusAsync(string id, string user) {
            this.updateStatusAsync(id, user, null);
        }
        
        /// <remarks/>
        public void updateStatusAsync(string id, string user, object userState) {
            if ((this.updateStatusOperationCompleted == null)) {
                this.updateStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateStatusOperationCompleted);
            }
            this.InvokeAsync("updateStatus", new object[] {
                        id,
                        user}, this.updateStatusOperationCompleted, userState);
        }
        
        private void OnupdateStatusOperationCompleted(object arg) {
            if ((this.updateStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.updateStatusCompleted(this, new updateStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/phanHoi", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string phanHoi(string id, string phan_hoi, string user) {
            object[] results = this.Invoke("phanHoi", new object[] {
                        id,
                        phan_hoi,
                        user});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void phanHoiAsync(string id, string phan_hoi, string user) {
            this.phanHoiAsync(id, phan_hoi, user, null);
        }
        
        /// <remarks/>
        public void phanHoiAsync(string id, string phan_hoi, string user, object userState) {
            if ((this.phanHoiOperationCompleted == null)) {
                this.phanHoiOperationCompleted = new System.Threading.SendOrPostCallback(this.OnphanHoiOperationCompleted);
            }
            this.InvokeAsync("phanHoi", new object[] {
                        id,
                        phan_hoi,
                        user}, this.phanHoiOperationCompleted, userState);
        }
        
        private void OnphanHoiOperationCompleted(object arg) {
            if ((this.phanHoiCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.phanHoiCompleted(this, new phanHoiCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/loginFeedBack", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string loginFeedBack(string username, string password) {
            object[] results = this.Invoke("loginFeedBack", new object[] {
                        username,
                        password});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void loginFeedBackAsync(string username, string password) {
            this.loginFeedBackAsync(username, password, null);
        }
        
        /// <remarks/>
        public void loginFeedBackAsync(string username, string password, object userState) {
            if ((this.loginFeedBackOperationCompleted == null)) {
                this.loginFeedBackOperationCompleted = new System.Threading.SendOrPostCallback(this.OnloginFeedBackOperationCompleted);
            }
            this.InvokeAsync("loginFeedBack", new object[] {
                        username,
                        password}, this.loginFeedBackOperationCompleted, userState);
        }
        
        private void OnloginFeedBackOperationCompleted(object arg) {
            if ((this.loginFeedBackCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.loginFeedBackCompleted(this, new loginFeedBackCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/changePasswordFeedBack", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public int changePasswordFeedBack(string username, string password) {
            object[] results = this.Invoke("changePasswordFeedBack", new object[] {
                        username,
                        password});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void changePasswordFeedBackAsync(string username, string password) {
            this.changePasswordFeedBackAsync(username, password, null);
        }
        
        /// <remarks/>
        public void changePasswordFeedBackAsync(string username, string password, object userState) {
            if ((this.changePasswordFeedBackOperationCompleted == null)) {
                this.changePasswordFeedBackOperationCompleted = new System.Threading.SendOrPostCallback(this.OnchangePasswordFeedBackOperationCompleted);
            }
            this.InvokeAsync("changePasswordFeedBack", new object[] {
                        username,
                        password}, this.changePasswordFeedBackOperationCompleted, userState);
        }
        
        private void OnchangePasswordFeedBackOperationCompleted(object arg) {
            if ((this.changePasswordFeedBackCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.changePasswordFeedBackCompleted(this, new changePasswordFeedBackCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/getMessages", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string getMessages(string feedbackId) {
            object[] results = this.Invoke("getMessages", new object[] {
                        feedbackId});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void getMessagesAsync(string feedbackId) {
            this.getMessagesAsync(feedbackId, null);
        }
        
        /// <remarks/>
        public void getMessagesAsync(string feedbackId, object userState) {
            if ((this.getMessagesOperationCompleted == null)) {
                this.getMessagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetMessagesOperationCompleted);
            }
            this.InvokeAsync("getMessages", new object[] {
                        feedbackId}, this.getMessagesOperationCompleted, userState);
        }
        
        private void OngetMessagesOperationCompleted(object arg) {
            if ((this.getMessagesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getMessagesCompleted(this, new getMessagesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/getEmail", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string getEmail() {
            object[] results = this.Invoke("getEmail", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void getEmailAsync() {
            this.getEmailAsync(null);
        }
        
        /// <remarks/>
        public void getEmailAsync(object userState) {
            if ((this.getEmailOperationCompleted == null)) {
                this.getEmailOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetEmailOperationCompleted);
            }
            this.InvokeAsync("getEmail", new object[0], this.getEmailOperationCompleted, userState);
        }
        
        private void OngetEmailOperationCompleted(object arg) {
            if ((this.getEmailCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getEmailCompleted(this, new getEmailCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/updateEmail", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string updateEmail([System.Xml.Serialization.SoapElementAttribute("$email0")] string email0, [System.Xml.Serialization.SoapElementAttribute("$email")] string email, [System.Xml.Serialization.SoapElementAttribute("$password")] string password, [System.Xml.Serialization.SoapElementAttribute("$gui_nhan")] int gui_nhan) {
            object[] results = this.Invoke("updateEmail", new object[] {
                        email0,
                        email,
                        password,
                        gui_nhan});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void updateEmailAsync(string email0, string email, string password, int gui_nhan) {
            this.updateEmailAsync(email0, email, password, gui_nhan, null);
        }
        
        /// <remarks/>
        public void updateEmailAsync(string email0, string email, string password, int gui_nhan, object userState) {
            if ((this.updateEmailOperationCompleted == null)) {
                this.updateEmailOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateEmailOperationCompleted);
            }
            this.InvokeAsync("updateEmail", new object[] {
                        email0,
                        email,
                        password,
                        gui_nhan}, this.updateEmailOperationCompleted, userState);
        }
        
        private void OnupdateEmailOperationCompleted(object arg) {
            if ((this.updateEmailCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.updateEmailCompleted(this, new updateEmailCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/getCtyFeedBack", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string getCtyFeedBack() {
            object[] results = this.Invoke("getCtyFeedBack", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void getCtyFeedBackAsync() {
            this.getCtyFeedBackAsync(null);
        }
        
        /// <remarks/>
        public void getCtyFeedBackAsync(object userState) {
            if ((this.getCtyFeedBackOperationCompleted == null)) {
                this.getCtyFeedBackOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCtyFeedBackOperationCompleted);
            }
            this.InvokeAsync("getCtyFeedBack", new object[0], this.getCtyFeedBackOperationCompleted, userState);
        }
        
        private void OngetCtyFeedBackOperationCompleted(object arg) {
            if ((this.getCtyFeedBackCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getCtyFeedBackCompleted(this, new getCtyFeedBackCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/getuserinfo", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string getuserinfo() {
            object[] results = this.Invoke("getuserinfo", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void getuserinfoAsync() {
            this.getuserinfoAsync(null);
        }
        
        /// <remarks/>
        public void getuserinfoAsync(object userState) {
            if ((this.getuserinfoOperationCompleted == null)) {
                this.getuserinfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetuserinfoOperationCompleted);
            }
            this.InvokeAsync("getuserinfo", new object[0], this.getuserinfoOperationCompleted, userState);
        }
        
        private void OngetuserinfoOperationCompleted(object arg) {
            if ((this.getuserinfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getuserinfoCompleted(this, new getuserinfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/useraction", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public int useraction(int type, string username, string ho_ten, string e_mail, string password, int active, int isadmin) {
            object[] results = this.Invoke("useraction", new object[] {
                        type,
                        username,
                        ho_ten,
                        e_mail,
                        password,
                        active,
                        isadmin});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void useractionAsync(int type, string username, string ho_ten, string e_mail, string password, int active, int isadmin) {
            this.useractionAsync(type, username, ho_ten, e_mail, password, active, isadmin, null);
        }
        
        /// <remarks/>
        public void useractionAsync(int type, string username, string ho_ten, string e_mail, string password, int active, int isadmin, object userState) {
            if ((this.useractionOperationCompleted == null)) {
                this.useractionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnuseractionOperationCompleted);
            }
            this.InvokeAsync("useraction", new object[] {
                        type,
                        username,
                        ho_ten,
                        e_mail,
                        password,
                        active,
                        isadmin}, this.useractionOperationCompleted, userState);
        }
        
        private void OnuseractionOperationCompleted(object arg) {
            if ((this.useractionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.useractionCompleted(this, new useractionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/checkUser", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public int checkUser(string username) {
            object[] results = this.Invoke("checkUser", new object[] {
                        username});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void checkUserAsync(string username) {
            this.checkUserAsync(username, null);
        }
        
        /// <remarks/>
        public void checkUserAsync(string username, object userState) {
            if ((this.checkUserOperationCompleted == null)) {
                this.checkUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OncheckUserOperationCompleted);
            }
            this.InvokeAsync("checkUser", new object[] {
                        username}, this.checkUserOperationCompleted, userState);
        }
        
        private void OncheckUserOperationCompleted(object arg) {
            if ((this.checkUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.checkUserCompleted(this, new checkUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
