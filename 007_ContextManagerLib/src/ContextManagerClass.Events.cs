/*
 * Declares the nine events of the ContextManager coclass as extern virtual members with no
 * accessor bodies, so adding or removing a handler is carried out by the runtime's COM interop
 * rather than by code here. They match one to one the events of IContextManagerEvents_Event, which
 * the ContextManager interface inherits, so a handler attached through new ContextManager()
 * reaches the same sources.
 */
namespace ContextManagerLib {
    
    /// <summary>
    ///The events of the CoClass ContextManager, served by the runtime.
    ///</summary>
    public partial class ContextManagerClass {
        
        public virtual extern event IContextManagerEvents_UserLoggedInEventHandler UserLoggedIn;
        
        public virtual extern event IContextManagerEvents_PatientChangedEventHandler PatientChanged;
        
        public virtual extern event IContextManagerEvents_RequestToLogOutUserEventHandler RequestToLogOutUser;
        
        public virtual extern event IContextManagerEvents_RequestToChangePatientEventHandler RequestToChangePatient;
        
        public virtual extern event IContextManagerEvents_EventReceivedEventHandler EventReceived;
        
        public virtual extern event IContextManagerEvents_UserLoggedOutEventHandler UserLoggedOut;
        
        public virtual extern event IContextManagerEvents_ContextChangedEventHandler ContextChanged;
        
        public virtual extern event IContextManagerEvents_RequestToChangeContextEventHandler RequestToChangeContext;
        
        public virtual extern event IContextManagerEvents_HeartbeatEventHandler Heartbeat;
    }
}
