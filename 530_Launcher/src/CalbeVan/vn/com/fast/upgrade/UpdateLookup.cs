namespace CalbeVan.vn.com.fast.upgrade {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using Launcher;
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="UpdateLookupBinding", Namespace="http://upgrade.vendor.example/soap/UpdateLookup")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(UpdateInfo))]
    public partial class UpdateLookup : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetAllUpdateInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback OnLinkClickedOperationCompleted;
        
        private System.Threading.SendOrPostCallback OnShowEventOperationCompleted;
        
        private System.Threading.SendOrPostCallback OnEventActionOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertOrUpdateNewsOperationCompleted;
        
        private System.Threading.SendOrPostCallback IsLoginOperationCompleted;
        
        private System.Threading.SendOrPostCallback ChangePasswordOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteNewsOperationCompleted;
        
        private System.Threading.SendOrPostCallback ChangeDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetNewsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetEventsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetConentNewsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetListNewsOperationCompleted;
        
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
        
        /// <remarks/>
        public UpdateLookup() {
            this.Url = global::CalbeVan.Properties.Settings.Default.CalbeVan_vn_com_fast_upgrade_UpdateLookup;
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
        public event StatusChangedEventHandler1 GetAllUpdateInfoCompleted;
        
        /// <remarks/>
        public event DataChangedEventHandler OnLinkClickedCompleted;
        
        /// <remarks/>
        public event StatusChangedHandler OnShowEventCompleted;
        
        /// <remarks/>
        public event NotificationHandler06 OnEventActionCompleted;
        
        /// <remarks/>
        public event ServiceCompletedEventHandler001 InsertOrUpdateNewsCompleted;
        
        /// <remarks/>
        public event IsLoginCompletedEventHandler IsLoginCompleted;
        
        /// <remarks/>
        public event ServiceCompletedEventHandler002 ChangePasswordCompleted;
        
        /// <remarks/>
        public event StatusChangedEventHandler5 DeleteNewsCompleted;
        
        /// <remarks/>
        public event ValueChangedHandler ChangeDateCompleted;
        
        /// <remarks/>
        public event NotificationHandler02 GetNewsCompleted;
        
        /// <remarks/>
        public event GetEventsCompletedEventHandler GetEventsCompleted;
        
        /// <remarks/>
        public event GetConentNewsCompletedEventHandler GetConentNewsCompleted;
        
        /// <remarks/>
        public event GetListNewsCompletedEventHandler GetListNewsCompleted;
        
        /// <remarks/>
        public event NotificationHandler07 InsertFeedbackCompleted;
        
        /// <remarks/>
        public event ManageFeedbackCompletedEventHandler ManageFeedbackCompleted;
        
        /// <remarks/>
        public event ServiceCompletedEventHandler006 updateStatusCompleted;
        
        /// <remarks/>
        public event NotificationHandler01 phanHoiCompleted;
        
        /// <remarks/>
        public event StatusChangedEventHandler4 loginFeedBackCompleted;
        
        /// <remarks/>
        public event NotificationHandler03 changePasswordFeedBackCompleted;
        
        /// <remarks/>
        public event GetMessagesCompletedEventHandler getMessagesCompleted;
        
        /// <remarks/>
        public event NotificationHandler04 getEmailCompleted;
        
        /// <remarks/>
        public event UpdateEmailCompletedEventHandler updateEmailCompleted;
        
        /// <remarks/>
        public event GetCtyFeedBackCompletedEventHandler getCtyFeedBackCompleted;
        
        /// <remarks/>
        public event ServiceCompletedEventHandler007 getuserinfoCompleted;
        
        /// <remarks/>
        public event NotificationHandler09 useractionCompleted;
        
        /// <remarks/>
        public event ServiceCompletedEventHandler005 checkUserCompleted;
        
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
                this.GetAllUpdateInfoCompleted(this, new UpdateInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/OnLinkClicked", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string OnLinkClicked(string Id, string Product, string CustId, string User) {
            object[] results = this.Invoke("OnLinkClicked", new object[] {
                        Id,
                        Product,
                        CustId,
                        User});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void OnLinkClickedAsync(string Id, string Product, string CustId, string User) {
            this.OnLinkClickedAsync(Id, Product, CustId, User, null);
        }
        
        /// <remarks/>
        public void OnLinkClickedAsync(string Id, string Product, string CustId, string User, object userState) {
            if ((this.OnLinkClickedOperationCompleted == null)) {
                this.OnLinkClickedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnOnLinkClickedOperationCompleted);
            }
            this.InvokeAsync("OnLinkClicked", new object[] {
                        Id,
                        Product,
                        CustId,
                        User}, this.OnLinkClickedOperationCompleted, userState);
        }
        
        private void OnOnLinkClickedOperationCompleted(object arg) {
            if ((this.OnLinkClickedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.OnLinkClickedCompleted(this, new StringResultCompletedEventArgs1(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/OnShowEvent", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string OnShowEvent(string Id, string Product, string CustId, string User) {
            object[] results = this.Invoke("OnShowEvent", new object[] {
                        Id,
                        Product,
                        CustId,
                        User});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void OnShowEventAsync(string Id, string Product, string CustId, string User) {
            this.OnShowEventAsync(Id, Product, CustId, User, null);
        }
        
        /// <remarks/>
        public void OnShowEventAsync(string Id, string Product, string CustId, string User, object userState) {
            if ((this.OnShowEventOperationCompleted == null)) {
                this.OnShowEventOperationCompleted = new System.Threading.SendOrPostCallback(this.OnOnShowEventOperationCompleted);
            }
            this.InvokeAsync("OnShowEvent", new object[] {
                        Id,
                        Product,
                        CustId,
                        User}, this.OnShowEventOperationCompleted, userState);
        }
        
        private void OnOnShowEventOperationCompleted(object arg) {
            if ((this.OnShowEventCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.OnShowEventCompleted(this, new StringResultCompletedEventArgs2(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/OnEventAction", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        public string OnEventAction(string Id, string Product, string CustId, string User, int Action) {
            object[] results = this.Invoke("OnEventAction", new object[] {
                        Id,
                        Product,
                        CustId,
                        User,
                        Action});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void OnEventActionAsync(string Id, string Product, string CustId, string User, int Action) {
            this.OnEventActionAsync(Id, Product, CustId, User, Action, null);
        }
        
        /// <remarks/>
        public void OnEventActionAsync(string Id, string Product, string CustId, string User, int Action, object userState) {
            if ((this.OnEventActionOperationCompleted == null)) {
                this.OnEventActionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnOnEventActionOperationCompleted);
            }
            this.InvokeAsync("OnEventAction", new object[] {
                        Id,
                        Product,
                        CustId,
                        User,
                        Action}, this.OnEventActionOperationCompleted, userState);
        }
        
        private void OnOnEventActionOperationCompleted(object arg) {
            if ((this.OnEventActionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.OnEventActionCompleted(this, new StringResultCompletedEventArgs3(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/InsertOrUpdateNews", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string InsertOrUpdateNews(string Id, int No, string Event_name, string User, string Pass, string Date1, string Date2, string product, string template, string content, string status) {
            object[] results = this.Invoke("InsertOrUpdateNews", new object[] {
                        Id,
                        No,
                        Event_name,
                        User,
                        Pass,
                        Date1,
                        Date2,
                        product,
                        template,
                        content,
                        status});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void InsertOrUpdateNewsAsync(string Id, int No, string Event_name, string User, string Pass, string Date1, string Date2, string product, string template, string content, string status) {
            this.InsertOrUpdateNewsAsync(Id, No, Event_name, User, Pass, Date1, Date2, product, template, content, status, null);
        }
        
        /// <remarks/>
        public void InsertOrUpdateNewsAsync(string Id, int No, string Event_name, string User, string Pass, string Date1, string Date2, string product, string template, string content, string status, object userState) {
            if ((this.InsertOrUpdateNewsOperationCompleted == null)) {
                this.InsertOrUpdateNewsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertOrUpdateNewsOperationCompleted);
            }
            this.InvokeAsync("InsertOrUpdateNews", new object[] {
                        Id,
                        No,
                        Event_name,
                        User,
                        Pass,
                        Date1,
                        Date2,
                        product,
                        template,
                        content,
                        status}, this.InsertOrUpdateNewsOperationCompleted, userState);
        }
        
        private void OnInsertOrUpdateNewsOperationCompleted(object arg) {
            if ((this.InsertOrUpdateNewsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertOrUpdateNewsCompleted(this, new StringResultCompletedEventArgs4(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/IsLogin", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string IsLogin(string User, string Pass) {
            object[] results = this.Invoke("IsLogin", new object[] {
                        User,
                        Pass});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void IsLoginAsync(string User, string Pass) {
            this.IsLoginAsync(User, Pass, null);
        }
        
        /// <remarks/>
        public void IsLoginAsync(string User, string Pass, object userState) {
            if ((this.IsLoginOperationCompleted == null)) {
                this.IsLoginOperationCompleted = new System.Threading.SendOrPostCallback(this.OnIsLoginOperationCompleted);
            }
            this.InvokeAsync("IsLogin", new object[] {
                        User,
                        Pass}, this.IsLoginOperationCompleted, userState);
        }
        
        private void OnIsLoginOperationCompleted(object arg) {
            if ((this.IsLoginCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.IsLoginCompleted(this, new StringResultCompletedEventArgs5(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/ChangePassword", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ChangePassword(string User, string PassOld, string PassNew) {
            object[] results = this.Invoke("ChangePassword", new object[] {
                        User,
                        PassOld,
                        PassNew});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ChangePasswordAsync(string User, string PassOld, string PassNew) {
            this.ChangePasswordAsync(User, PassOld, PassNew, null);
        }
        
        /// <remarks/>
        public void ChangePasswordAsync(string User, string PassOld, string PassNew, object userState) {
            if ((this.ChangePasswordOperationCompleted == null)) {
                this.ChangePasswordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnChangePasswordOperationCompleted);
            }
            this.InvokeAsync("ChangePassword", new object[] {
                        User,
                        PassOld,
                        PassNew}, this.ChangePasswordOperationCompleted, userState);
        }
        
        private void OnChangePasswordOperationCompleted(object arg) {
            if ((this.ChangePasswordCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ChangePasswordCompleted(this, new StringResultCompletedEventArgs6(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/DeleteNews", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string DeleteNews(string Id, string User, string Pass) {
            object[] results = this.Invoke("DeleteNews", new object[] {
                        Id,
                        User,
                        Pass});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void DeleteNewsAsync(string Id, string User, string Pass) {
            this.DeleteNewsAsync(Id, User, Pass, null);
        }
        
        /// <remarks/>
        public void DeleteNewsAsync(string Id, string User, string Pass, object userState) {
            if ((this.DeleteNewsOperationCompleted == null)) {
                this.DeleteNewsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteNewsOperationCompleted);
            }
            this.InvokeAsync("DeleteNews", new object[] {
                        Id,
                        User,
                        Pass}, this.DeleteNewsOperationCompleted, userState);
        }
        
        private void OnDeleteNewsOperationCompleted(object arg) {
            if ((this.DeleteNewsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteNewsCompleted(this, new StringResultCompletedEventArgs7(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/ChangeDate", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ChangeDate(string Id, string User, string Pass, string Date1, string Date2, string product) {
            object[] results = this.Invoke("ChangeDate", new object[] {
                        Id,
                        User,
                        Pass,
                        Date1,
                        Date2,
                        product});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ChangeDateAsync(string Id, string User, string Pass, string Date1, string Date2, string product) {
            this.ChangeDateAsync(Id, User, Pass, Date1, Date2, product, null);
        }
        
        /// <remarks/>
        public void ChangeDateAsync(string Id, string User, string Pass, string Date1, string Date2, string product, object userState) {
            if ((this.ChangeDateOperationCompleted == null)) {
                this.ChangeDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnChangeDateOperationCompleted);
            }
            this.InvokeAsync("ChangeDate", new object[] {
                        Id,
                        User,
                        Pass,
                        Date1,
                        Date2,
                        product}, this.ChangeDateOperationCompleted, userState);
        }
        
        private void OnChangeDateOperationCompleted(object arg) {
            if ((this.ChangeDateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ChangeDateCompleted(this, new StringResultCompletedEventArgs8(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/GetNews", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetNews(string product) {
            object[] results = this.Invoke("GetNews", new object[] {
                        product});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetNewsAsync(string product) {
            this.GetNewsAsync(product, null);
        }
        
        /// <remarks/>
        public void GetNewsAsync(string product, object userState) {
            if ((this.GetNewsOperationCompleted == null)) {
                this.GetNewsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetNewsOperationCompleted);
            }
            this.InvokeAsync("GetNews", new object[] {
                        product}, this.GetNewsOperationCompleted, userState);
        }
        
        private void OnGetNewsOperationCompleted(object arg) {
            if ((this.GetNewsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetNewsCompleted(this, new StringResultCompletedEventArgs9(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/GetEvents", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetEvents(string product, string CustId) {
            object[] results = this.Invoke("GetEvents", new object[] {
                        product,
                        CustId});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetEventsAsync(string product, string CustId) {
            this.GetEventsAsync(product, CustId, null);
        }
        
        /// <remarks/>
        public void GetEventsAsync(string product, string CustId, object userState) {
            if ((this.GetEventsOperationCompleted == null)) {
                this.GetEventsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetEventsOperationCompleted);
            }
            this.InvokeAsync("GetEvents", new object[] {
                        product,
                        CustId}, this.GetEventsOperationCompleted, userState);
        }
        
        private void OnGetEventsOperationCompleted(object arg) {
            if ((this.GetEventsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetEventsCompleted(this, new StringResultCompletedEventArgs10(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/GetConentNews", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetConentNews(string product, string Id) {
            object[] results = this.Invoke("GetConentNews", new object[] {
                        product,
                        Id});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetConentNewsAsync(string product, string Id) {
            this.GetConentNewsAsync(product, Id, null);
        }
        
        /// <remarks/>
        public void GetConentNewsAsync(string product, string Id, object userState) {
            if ((this.GetConentNewsOperationCompleted == null)) {
                this.GetConentNewsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetConentNewsOperationCompleted);
            }
            this.InvokeAsync("GetConentNews", new object[] {
                        product,
                        Id}, this.GetConentNewsOperationCompleted, userState);
        }
        
        private void OnGetConentNewsOperationCompleted(object arg) {
            if ((this.GetConentNewsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetConentNewsCompleted(this, new StringResultCompletedEventArgs11(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/GetListNews", RequestNamespace="http://localhost/upgrade/index.php", ResponseNamespace="http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetListNews(string tungay, string denngay) {
            object[] results = this.Invoke("GetListNews", new object[] {
                        tungay,
                        denngay});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetListNewsAsync(string tungay, string denngay) {
            this.GetListNewsAsync(tungay, denngay, null);
        }
        
        /// <remarks/>
        public void GetListNewsAsync(string tungay, string denngay, object userState) {
            if ((this.GetListNewsOperationCompleted == null)) {
                this.GetListNewsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetListNewsOperationCompleted);
            }
            this.InvokeAsync("GetListNews", new object[] {
                        tungay,
                        denngay}, this.GetListNewsOperationCompleted, userState);
        }
        
        private void OnGetListNewsOperationCompleted(object arg) {
            if ((this.GetListNewsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetListNewsCompleted(this, new StringResultCompletedEventArgs12(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
                this.InsertFeedbackCompleted(this, new StringResultCompletedEventArgs13(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
                this.ManageFeedbackCompleted(this, new StringResultCompletedEventArgs14(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
                this.updateStatusCompleted(this, new StringResultCompletedEventArgs15(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
                this.phanHoiCompleted(this, new StringResultCompletedEventArgs16(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
                this.loginFeedBackCompleted(this, new StringResultCompletedEventArgs17(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
                this.changePasswordFeedBackCompleted(this, new IntResultCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
                this.getMessagesCompleted(this, new StringResultCompletedEventArgs18(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
                this.getEmailCompleted(this, new StringResultCompletedEventArgs19(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
                this.updateEmailCompleted(this, new StringResultCompletedEventArgs20(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
