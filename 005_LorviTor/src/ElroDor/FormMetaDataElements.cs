// The element types of the form instance metadata (HISO 10014.2 formInstanceMeta schema), used by
// ElroDor.FormMetaData and LorviTor.FormMetaData. No code reads their content, so each holds its
// element's text and child elements as they stand.
using System.Xml;
using System.Xml.Serialization;

namespace ElroDor {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta")]
    public class FormMetaDataFormInstanceId {
        [XmlText, XmlAnyElement]
        public XmlNode[] Any;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta")]
    public class FormMetaDataFormInstanceVersion {
        [XmlText, XmlAnyElement]
        public XmlNode[] Any;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta")]
    public class FormMetaDataFormEngineId {
        [XmlText, XmlAnyElement]
        public XmlNode[] Any;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta")]
    public class FormMetaDataFormInstanceCreationDate {
        [XmlText, XmlAnyElement]
        public XmlNode[] Any;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta")]
    public class FormMetaDataFormInstanceOperationMode {
        [XmlText, XmlAnyElement]
        public XmlNode[] Any;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta")]
    public class FormMetaDataFormInstanceDescription {
        [XmlText, XmlAnyElement]
        public XmlNode[] Any;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta")]
    public class FormMetaDataFormDefinitionId {
        [XmlText, XmlAnyElement]
        public XmlNode[] Any;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta")]
    public class FormMetaDataFormDefinitionVersion {
        [XmlText, XmlAnyElement]
        public XmlNode[] Any;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta")]
    public class FormMetaDataFormDefinitionDescription {
        [XmlText, XmlAnyElement]
        public XmlNode[] Any;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta")]
    public class FormMetaDataFormDefinitionTitle {
        [XmlText, XmlAnyElement]
        public XmlNode[] Any;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta")]
    public class FormMetaDataEncryptedFlag {
        [XmlText, XmlAnyElement]
        public XmlNode[] Any;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta")]
    public class FormMetaDataSignatures {
        [XmlText, XmlAnyElement]
        public XmlNode[] Any;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta")]
    public class FormMetaDataRecipientAccount {
        [XmlText, XmlAnyElement]
        public XmlNode[] Any;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.hiso.govt.nz/10014.2/1.0/formInstanceMeta")]
    public class FormMetaDataCcRecipientAccount {
        [XmlText, XmlAnyElement]
        public XmlNode[] Any;
    }
}
