// The reply messages of IFormSessionPortType, their payloads, the body types it names as known
// types, and the form's data container, in the style of the request classes beside them.
using System.Xml;
using System.Xml.Serialization;

namespace LorviTor {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getVersionResponse", WrapperNamespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", IsWrapped=true)]
    public class getVersionResponse1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=0)]
        public GetVersionResponseReturn @return;
        
        public getVersionResponse1() {
        }
        
        public getVersionResponse1(GetVersionResponseReturn @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDeliveryOptionsResponse", WrapperNamespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", IsWrapped=true)]
    public class getDeliveryOptionsResponse1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=0)]
        public GetDeliveryOptionsResponseReturn @return;
        
        public getDeliveryOptionsResponse1() {
        }
        
        public getDeliveryOptionsResponse1(GetDeliveryOptionsResponseReturn @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDataResponse", WrapperNamespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", IsWrapped=true)]
    public class getDataResponse1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=0)]
        public GetDataResponseReturn @return;
        
        public getDataResponse1() {
        }
        
        public getDataResponse1(GetDataResponseReturn @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="saveContainerResponse", WrapperNamespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", IsWrapped=true)]
    public class saveContainerResponse1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=0)]
        public SaveContainerResponseReturn @return;
        
        public saveContainerResponse1() {
        }
        
        public saveContainerResponse1(SaveContainerResponseReturn @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getFormViewResponse", WrapperNamespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", IsWrapped=true)]
    public class getFormViewResponse1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=0)]
        public GetFormViewResponseReturn @return;
        
        public getFormViewResponse1() {
        }
        
        public getFormViewResponse1(GetFormViewResponseReturn @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="processActionResponse", WrapperNamespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", IsWrapped=true)]
    public class processActionResponse1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=0)]
        public ProcessActionResponseReturn @return;
        
        public processActionResponse1() {
        }
        
        public processActionResponse1(ProcessActionResponseReturn @return) {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class GetVersionResponseReturn {
        
        public string dictionaryVersion;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dictionaryVersionSpecified;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class GetDeliveryOptionsResponseReturn {
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public XmlElement[] Any;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class GetDataResponseReturn {
        
        public FormData dataContainer;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class SaveContainerResponseReturn {
        
        public string response;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class GetFormViewResponseReturn {
        
        public string view;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string viewType;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class ProcessActionResponseReturn {
        
        public bool processed;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class FormData {
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public XmlElement[] Any;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class GetVersionRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string sessionKey;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class GetVersionResponse {
        
        public GetVersionResponseReturn @return;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class GetDeliveryOptionsRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string sessionKey;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class GetDeliveryOptionsResponse {
        
        public GetDeliveryOptionsResponseReturn @return;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class GetDataRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string sessionKey;
        
        public FormData dataContainer;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class GetDataResponse {
        
        public GetDataResponseReturn @return;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class SaveContainerResponse {
        
        public SaveContainerResponseReturn @return;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class GetFormViewRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string sessionKey;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string formInstanceId;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class GetFormViewResponse {
        
        public GetFormViewResponseReturn @return;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class ProcessActionRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string sessionKey;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string actionId;
        
        public XmlElement actionContainer;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class ProcessActionResponse {
        
        public ProcessActionResponseReturn @return;
    }
}
