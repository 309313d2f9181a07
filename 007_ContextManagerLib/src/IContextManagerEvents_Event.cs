/*
 * Lists, as managed events, the same nine notifications the context manager raises, for code that
 * attaches handlers with +=. The ComEventInterface attribute ties the interface to
 * IContextManagerEvents_EventProvider, whose explicit event implementations forward each add and
 * remove to its own methods; the example program reads that attribute to build a provider by
 * reflection. The interface is hidden in type libraries and not visible to COM.
 */
namespace ContextManagerLib {
    using System.Runtime.InteropServices;
    
    /// <summary>
    ///The managed events of the IContextManagerEvents source interface. The runtime serves them
    ///through IContextManagerEvents_EventProvider.
    ///</summary>
    [ComEventInterface(typeof(IContextManagerEvents), typeof(IContextManagerEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface IContextManagerEvents_Event {
        
        event IContextManagerEvents_UserLoggedInEventHandler UserLoggedIn;
        
        event IContextManagerEvents_PatientChangedEventHandler PatientChanged;
        
        event IContextManagerEvents_RequestToLogOutUserEventHandler RequestToLogOutUser;
        
        event IContextManagerEvents_RequestToChangePatientEventHandler RequestToChangePatient;
        
        event IContextManagerEvents_EventReceivedEventHandler EventReceived;
        
        event IContextManagerEvents_UserLoggedOutEventHandler UserLoggedOut;
        
        event IContextManagerEvents_ContextChangedEventHandler ContextChanged;
        
        event IContextManagerEvents_RequestToChangeContextEventHandler RequestToChangeContext;
        
        event IContextManagerEvents_HeartbeatEventHandler Heartbeat;
    }
}
