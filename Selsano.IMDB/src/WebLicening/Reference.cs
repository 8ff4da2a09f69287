namespace Selsano.IMDB.WebLicening {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="LicensingSoap", Namespace="http://mailservice.example/")]
    public class Licensing : System.Web.Services.Protocols.SoapHttpClientProtocol{
        
        private System.Threading.SendOrPostCallback GetLicenseKeyOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public Licensing() {
            this.Url = global::Selsano.IMDB.Properties.Settings.Default.Selsano_IMDB_WebLicening_Licensing;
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
        
        public event GetLicenseKeyCompletedEventHandler GetLicenseKeyCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://mailservice.example/GetLicenseKey", RequestNamespace="http://mailservice.example/", ResponseNamespace="http://mailservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetLicenseKey(int customerId, string machineCode) {
            object[] results = this.Invoke("GetLicenseKey", new object[] {
                        customerId,
                        machineCode});
            return ((string)(results[0]));
        }
        
        public void GetLicenseKeyAsync(int customerId, string machineCode) {
            this.GetLicenseKeyAsync(customerId, machineCode, null);
        }
        
        public void GetLicenseKeyAsync(int customerId, string machineCode, object userState) {
            if ((this.GetLicenseKeyOperationCompleted == null)) {
                this.GetLicenseKeyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLicenseKeyOperationCompleted);
            }
            this.InvokeAsync("GetLicenseKey", new object[] {
                        customerId,
                        machineCode}, this.GetLicenseKeyOperationCompleted, userState);
        }
        
        private void OnGetLicenseKeyOperationCompleted(object arg) {
            if ((this.GetLicenseKeyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLicenseKeyCompleted(this, new GetLicenseKeyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetLicenseKeyCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetLicenseKeyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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
