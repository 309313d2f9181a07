/*
 * Holds the provider's explicit implementation of IContextManagerEvents_Event, plus the teardown
 * that disconnects it from the context manager's connection point. Subscribing and unsubscribing
 * pass through the explicit events to the provider's add_ and remove_ methods. The sink helpers in
 * m_aEventSinkHelpers each hold the cookie of one advise; Finalize walks that list, unadvises
 * every cookie and drops the connection point. The teardown runs under the provider's own monitor.
 */
namespace ContextManagerLib {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;
    
    internal sealed partial class IContextManagerEvents_EventProvider {
        
        /// <summary>
        ///Unadvises every event sink and releases the connection point.
        ///</summary>
#pragma warning disable CS0465
        public void Finalize() {
#pragma warning restore CS0465
            // Locks on the provider itself so the teardown cannot run while another thread holding
            // the same lock is changing the sink list.
            Monitor.Enter(this);
            try {
                // A null connection point leaves nothing to release, and since the block below
                // sets it to null, a second call finds nothing to do.
                if ((null != this.m_ConnectionPoint)) {
                    // The count is taken once before the loop; each sink's cookie is handed back
                    // to the connection point so the source stops calling that sink.
                    int numSinks = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; (i < numSinks); i = (i + 1)) {
                        IContextManagerEvents_SinkHelper sinkHelper = ((IContextManagerEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    // The connection point is copied to a local and both fields are cleared before
                    // the COM release, so the provider keeps no reference to a released object
                    // even if ReleaseComObject throws.
                    IConnectionPoint connectionPoint = this.m_ConnectionPoint;
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                    Marshal.ReleaseComObject(connectionPoint);
                }
            }
            catch (Exception) {
                // Cleanup never throws: a sink the source already dropped, or a connection point
                // that is no COM object, leaves nothing more to release.
            }
            finally {
                // Exit sits in finally so the lock is released even after an exception is
                // swallowed above.
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Each explicit event only forwards to the provider's add_ or remove_ method of the same
        /// name, which is how a += on IContextManagerEvents_Event reaches the provider.
        /// </summary>
        event IContextManagerEvents_UserLoggedInEventHandler IContextManagerEvents_Event.UserLoggedIn {
            add { this.add_UserLoggedIn(value); }
            remove { this.remove_UserLoggedIn(value); }
        }
        
        event IContextManagerEvents_PatientChangedEventHandler IContextManagerEvents_Event.PatientChanged {
            add { this.add_PatientChanged(value); }
            remove { this.remove_PatientChanged(value); }
        }
        
        event IContextManagerEvents_RequestToLogOutUserEventHandler IContextManagerEvents_Event.RequestToLogOutUser {
            add { this.add_RequestToLogOutUser(value); }
            remove { this.remove_RequestToLogOutUser(value); }
        }
        
        event IContextManagerEvents_RequestToChangePatientEventHandler IContextManagerEvents_Event.RequestToChangePatient {
            add { this.add_RequestToChangePatient(value); }
            remove { this.remove_RequestToChangePatient(value); }
        }
        
        event IContextManagerEvents_EventReceivedEventHandler IContextManagerEvents_Event.EventReceived {
            add { this.add_EventReceived(value); }
            remove { this.remove_EventReceived(value); }
        }
        
        event IContextManagerEvents_UserLoggedOutEventHandler IContextManagerEvents_Event.UserLoggedOut {
            add { this.add_UserLoggedOut(value); }
            remove { this.remove_UserLoggedOut(value); }
        }
        
        event IContextManagerEvents_ContextChangedEventHandler IContextManagerEvents_Event.ContextChanged {
            add { this.add_ContextChanged(value); }
            remove { this.remove_ContextChanged(value); }
        }
        
        event IContextManagerEvents_RequestToChangeContextEventHandler IContextManagerEvents_Event.RequestToChangeContext {
            add { this.add_RequestToChangeContext(value); }
            remove { this.remove_RequestToChangeContext(value); }
        }
        
        event IContextManagerEvents_HeartbeatEventHandler IContextManagerEvents_Event.Heartbeat {
            add { this.add_Heartbeat(value); }
            remove { this.remove_Heartbeat(value); }
        }
    }
}
