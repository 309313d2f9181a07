using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace LorviTor {
    // Request wrapper for FormSessionPortType.getFormView
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName = "getFormView", WrapperNamespace = "http://www.hiso.govt.nz/10014.2/1.0/formsession", IsWrapped = true)]
    public class getFormViewRequest1 {
        // sessionKey as token
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formsession", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType = "token")]
        public string sessionKey;

        // formInstanceId as normalizedString
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formsession", Order = 1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType = "normalizedString")]
        public string formInstanceId;

        public getFormViewRequest1() {
        }

        public getFormViewRequest1(string sessionKey, string formInstanceId) {
            this.sessionKey = sessionKey;
            this.formInstanceId = formInstanceId;
        }
    }

    // Request wrapper for FormSessionPortType.processAction
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName = "processAction", WrapperNamespace = "http://www.hiso.govt.nz/10014.2/1.0/formsession", IsWrapped = true)]
    public class processActionRequest1 {
        // sessionKey as token
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formsession", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType = "token")]
        public string sessionKey;

        // actionId as normalizedString
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formsession", Order = 1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType = "normalizedString")]
        public string actionId;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formsession", Order = 2)]
        public System.Xml.XmlElement actionContainer;

        public processActionRequest1() {
        }

        public processActionRequest1(string sessionKey, string actionId, System.Xml.XmlElement actionContainer) {
            this.sessionKey = sessionKey;
            this.actionId = actionId;
            this.actionContainer = actionContainer;
        }
    }

    // Service class with implementations
    [System.ServiceModel.ServiceBehaviorAttribute(InstanceContextMode = System.ServiceModel.InstanceContextMode.Single, ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Single)]
    public class FormSessionPortType : IFormSessionPortType {
        public virtual getVersionResponse1 getVersion(getVersionRequest1 request) {
            return this.getVersionImplementation(request);
        }

        public virtual getDeliveryOptionsResponse1 getDeliveryOptions(getDeliveryOptionsRequest1 request) {
            return this.getDeliveryOptionsImplementation(request);
        }

        public virtual getDataResponse1 getData(getDataRequest1 request) {
            return this.getDataImplementation(request);
        }

        public virtual saveContainerResponse1 saveContainer(saveContainerRequest1 request) {
            return this.saveContainerImplementation(request);
        }

        public virtual getFormViewResponse1 getFormView(getFormViewRequest1 request) {
            return this.getFormViewImplementation(request);
        }

        public virtual processActionResponse1 processAction(processActionRequest1 request) {
            return this.processActionImplementation(request);
        }

        public System.Object HisoService {
            get { return this._hisoService; }
            set { this._hisoService = value; }
        }

        private System.Object _hisoService = null;

        protected getVersionResponse1 getVersionImplementation(getVersionRequest1 request) {
            GetVersionResponseReturn response = ((dynamic)_hisoService).GetVersion();
            response.dictionaryVersionSpecified = true;
            var result = new getVersionResponse1();
            result.@return = response;
            return result;
        }

        protected getDeliveryOptionsResponse1 getDeliveryOptionsImplementation(getDeliveryOptionsRequest1 request) {
            GetDeliveryOptionsResponseReturn response = ((dynamic)_hisoService).GetDeliveryOptions();
            var result = new getDeliveryOptionsResponse1();
            result.@return = response;
            return result;
        }

        protected getDataResponse1 getDataImplementation(getDataRequest1 request) {
            var response = new GetDataResponseReturn();
            response.dataContainer = ((dynamic)_hisoService).GetData(request.dataContainer);
            var result = new getDataResponse1();
            result.@return = response;
            return result;
        }

        protected saveContainerResponse1 saveContainerImplementation(saveContainerRequest1 request) {
            var response = new SaveContainerResponseReturn();
            response.response = ((dynamic)_hisoService).SaveDataContainer(request);
            var result = new saveContainerResponse1();
            result.@return = response;
            return result;
        }

        protected getFormViewResponse1 getFormViewImplementation(getFormViewRequest1 request) {
            GetFormViewResponseReturn response = ((dynamic)_hisoService).GetFormView(request.formInstanceId);
            var result = new getFormViewResponse1();
            result.@return = response;
            return result;
        }

        protected processActionResponse1 processActionImplementation(processActionRequest1 request) {
            var response = new ProcessActionResponseReturn();
            response.processed = ((dynamic)_hisoService).ProcessAction(request.actionId, request.actionContainer);
            var result = new processActionResponse1();
            result.@return = response;
            return result;
        }
    }
}
