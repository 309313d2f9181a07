using System;
using System.Xml.Serialization;

namespace ElroDor {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta", IsNullable = true)]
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
        public FormMetaDataCcRecipientAccount[] copyToRecipientAccounts;
    }
}
