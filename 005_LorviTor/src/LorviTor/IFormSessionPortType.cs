namespace LorviTor {
    using System.Xml.Serialization;
    using System;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.hiso.govt.nz/10014.2/1.0/formsession", ConfigurationName="IFormSessionPortType")]
    public interface IFormSessionPortType {
        
        // CODEGEN: Generating message contract since the operation getVersion is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://www.hiso.govt.nz/10014.2/1.0/formsession/getVersion", ReplyAction="http://www.hiso.govt.nz/10014.2/1.0/formsession/getVersionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(ProcessActionResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(ProcessActionRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetFormViewResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetFormViewRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(SaveContainerResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(SaveContainerRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDataResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDataRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDeliveryOptionsResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDeliveryOptionsRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetVersionResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetVersionRequest))]
        getVersionResponse1 getVersion(getVersionRequest1 request);
        
        // CODEGEN: Generating message contract since the operation getDeliveryOptions is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://www.hiso.govt.nz/10014.2/1.0/formsession/getDeliveryOptions", ReplyAction="http://www.hiso.govt.nz/10014.2/1.0/formsession/getDeliveryOptionsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(ProcessActionResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(ProcessActionRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetFormViewResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetFormViewRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(SaveContainerResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(SaveContainerRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDataResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDataRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDeliveryOptionsResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDeliveryOptionsRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetVersionResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetVersionRequest))]
        getDeliveryOptionsResponse1 getDeliveryOptions(getDeliveryOptionsRequest1 request);
        
        // CODEGEN: Generating message contract since the operation getData is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://www.hiso.govt.nz/10014.2/1.0/formsession/getData", ReplyAction="http://www.hiso.govt.nz/10014.2/1.0/formsession/getDataResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(ProcessActionResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(ProcessActionRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetFormViewResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetFormViewRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(SaveContainerResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(SaveContainerRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDataResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDataRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDeliveryOptionsResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDeliveryOptionsRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetVersionResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetVersionRequest))]
        getDataResponse1 getData(getDataRequest1 request);
        
        // CODEGEN: Generating message contract since the operation saveContainer is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://www.hiso.govt.nz/10014.2/1.0/formsession/saveContainer", ReplyAction="http://www.hiso.govt.nz/10014.2/1.0/formsession/saveContainerResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(ProcessActionResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(ProcessActionRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetFormViewResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetFormViewRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(SaveContainerResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(SaveContainerRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDataResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDataRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDeliveryOptionsResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDeliveryOptionsRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetVersionResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetVersionRequest))]
        saveContainerResponse1 saveContainer(saveContainerRequest1 request);
        
        // CODEGEN: Generating message contract since the operation getFormView is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://www.hiso.govt.nz/10014.2/1.0/formsession/getFormView", ReplyAction="http://www.hiso.govt.nz/10014.2/1.0/formsession/getFormViewResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(ProcessActionResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(ProcessActionRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetFormViewResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetFormViewRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(SaveContainerResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(SaveContainerRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDataResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDataRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDeliveryOptionsResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDeliveryOptionsRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetVersionResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetVersionRequest))]
        getFormViewResponse1 getFormView(getFormViewRequest1 request);
        
        // CODEGEN: Generating message contract since the operation processAction is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://www.hiso.govt.nz/10014.2/1.0/formsession/processAction", ReplyAction="http://www.hiso.govt.nz/10014.2/1.0/formsession/processActionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(ProcessActionResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(ProcessActionRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetFormViewResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetFormViewRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(SaveContainerResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(SaveContainerRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDataResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDataRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDeliveryOptionsResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetDeliveryOptionsRequest))]
        [System.ServiceModel.ServiceKnownType(typeof(GetVersionResponse))]
        [System.ServiceModel.ServiceKnownType(typeof(GetVersionRequest))]
        processActionResponse1 processAction(processActionRequest1 request);
    }
}
