using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Net.NetworkInformation;
using System.Xml;
using System.Collections.Generic;
using System.CodeDom;
using System.Xml.Schema;
using System.ComponentModel;
using System.Diagnostics;
using System.Security;
using System.Security.Policy;
using System.Security.Permissions;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.ServiceModel.Channels;
using ElroDor;
namespace LorviTor
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta")]
    public class FormMetaData {
        
        public FormMetaDataFormInstanceId formInstanceId;
        
        public FormMetaDataFormInstanceVersion formInstanceVersion;
        
        public FormMetaDataFormEngineId formEngineId;
        
        public FormMetaDataFormInstanceCreationDate formInstanceCreationDate;
        
        public FormMetaDataFormInstanceOperationMode formInstanceOperationMode;
        
        public FormMetaDataFormInstanceDescription formInstanceDescription;
        
        public FormMetaDataFormDefinitionId formDefinitionId;
        
        public FormMetaDataFormDefinitionVersion formDefinitionVersion;
        
        public FormMetaDataFormDefinitionDescription formDefinitionDescription;
        
        public FormMetaDataFormDefinitionTitle formDefinitionTitle;
        
        public FormMetaDataEncryptedFlag encryptedFlag;
        
        public FormMetaDataSignatures signatures;
        
        public FormMetaDataRecipientAccount recipientAccount;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("ccRecipientAccount", IsNullable=false)]
        public System.Collections.Generic.List<FormMetaDataCcRecipientAccount> copyToRecipientAccounts;

        public virtual bool ShouldSerializecopyToRecipientAccounts() {
            return this.copyToRecipientAccounts != null && this.copyToRecipientAccounts.Count > 0;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession")]
    public class SaveContainerRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string sessionKey;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string resumePath;
        
        public FormData dataContainer;
        
        public string view;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string viewType;

        public string viewSignature;
        
        public bool completed;
        
        public bool continueSession;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool continueSessionSpecified;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getVersion", WrapperNamespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", IsWrapped=true)]
    public class getVersionRequest1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string sessionKey;
        
        public getVersionRequest1() {
        }
        
        public getVersionRequest1(string sessionKey) {
            this.sessionKey = sessionKey;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDeliveryOptions", WrapperNamespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", IsWrapped=true)]
    public class getDeliveryOptionsRequest1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string sessionKey;
        public getDeliveryOptionsRequest1() {
        }
        
        public getDeliveryOptionsRequest1(string sessionKey) {
            this.sessionKey = sessionKey;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getData", WrapperNamespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", IsWrapped=true)]
    public class getDataRequest1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string sessionKey;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=1)]
        public FormData dataContainer;        
        public getDataRequest1() {
        }
        
        public getDataRequest1(string sessionKey, FormData dataContainer) {
            this.sessionKey = sessionKey;
            this.dataContainer = dataContainer;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="saveContainer", WrapperNamespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", IsWrapped=true)]
    public class saveContainerRequest1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string sessionKey;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string resumePath;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=2)]
        public FormData dataContainer;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=3)]
        public string view;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=4)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string viewType;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=5)]
        public string viewSignature;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=6)]
        public bool completed;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", Order=7)]
        public bool continueSession;

        public saveContainerRequest1() {
        }
        
        public saveContainerRequest1(string sessionKey, string resumePath, FormData dataContainer, string view, string viewType, string viewSignature, bool completed, bool continueSession) {
            this.sessionKey = sessionKey;
            this.resumePath = resumePath;
            this.dataContainer = dataContainer;
            this.view = view;
            this.viewType = viewType;
            this.viewSignature = viewSignature;
            this.completed = completed;
            this.continueSession = continueSession;
        }
    }
}
