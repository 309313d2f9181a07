namespace ContextManagerLib {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    /// <summary>
    ///The CoClass ContextManager.
    ///</summary>
    [ComSourceInterfaces(typeof(IContextManagerEvents))]
    [Guid("BF691BE2-A171-4F45-8F64-BEEC0F3FF9E6")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public partial class ContextManagerClass : IContextManager, ContextManager, IContextManagerEvents_Event {
        
        /// -> 1
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Register([MarshalAs(UnmanagedType.BStr)] string szAppName);
        
        /// -> 2
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern void GetCurrentUser([MarshalAs(UnmanagedType.IDispatch)] object IUser);
        
        /// -> 3
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern void GetCurrentPatient([MarshalAs(UnmanagedType.IDispatch)] object IPatient);
        
        /// -> 4
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern void LoginUser([MarshalAs(UnmanagedType.IDispatch)] object IUser, ref int bAccepted, [MarshalAs(UnmanagedType.BStr)] ref string bstrDeniedReason);
        
        /// -> 5
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern void ChangePatient([MarshalAs(UnmanagedType.IDispatch)] object IPatient, ref int bAccepted, [MarshalAs(UnmanagedType.BStr)] ref string bstrDeniedReason);
        
        /// -> 8
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern void Unregister();
        
        /// -> 9
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern void ClosePatient(ref int bAccepted, [MarshalAs(UnmanagedType.BStr)] ref string bstrDeniedReason);
        
        /// -> 10
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        public virtual extern void LogoutUser(ref int bAccepted, [MarshalAs(UnmanagedType.BStr)] ref string bstrDeniedReason);
        
        /// -> 11
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern void ChangeContext([MarshalAs(UnmanagedType.BStr)] string bstrContextName, [MarshalAs(UnmanagedType.BStr)] string bstrValue, int lLevel, ref int bAccepted, [MarshalAs(UnmanagedType.BStr)] ref string bstrDeniedReason);
        
        /// -> 12
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        public virtual extern void GetCurrentContext([MarshalAs(UnmanagedType.BStr)] string bstrContextName, [MarshalAs(UnmanagedType.BStr)] ref string bstrValue);
        
        /// -> 14
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        public virtual extern void SendNotification([MarshalAs(UnmanagedType.BStr)] string bstrEvent);
        
        /// -> 15
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(15)]
        public virtual extern void ChangeContextList([MarshalAs(UnmanagedType.IUnknown)] object ContextList, ref int bAccepted, [MarshalAs(UnmanagedType.BStr)] ref string bstrDeniedReason);
        
        /// -> 16
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        public virtual extern void GetCurrentContextList([MarshalAs(UnmanagedType.IDispatch)] object IContextList);
        
        /// -> 17
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(17)]
        public virtual extern void ChangeAutoLogoutTime(ref uint AutoLogoutTimeInSeconds, ref int bAccepted, [MarshalAs(UnmanagedType.BStr)] ref string bstrDeniedReason);
    }
    
    /// <summary>
    ///The CoClass ExtendedContextList.
    ///</summary>
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("090D84A3-5BB9-4342-9D5D-B8ADD610EE3D")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport()]
    public class ExtendedContextListClass : IExtendedContextList, ExtendedContextList {
        
        /// -> 2
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern void GetAt(int nPos, [MarshalAs(UnmanagedType.IDispatch)] object pExtendedContext);
        
        /// -> 3
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern void Add([MarshalAs(UnmanagedType.IUnknown)] object pExtendedContext);
    }
    
    /// <summary>
    ///The helper class which sinks the events
    ///</summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class IContextManagerEvents_SinkHelper : IContextManagerEvents {
        
        /// <summary>
        ///A reference to IContextManagerEvents_UserLoggedInEventHandler which points to the function to call when the event is fired.
        ///</summary>
        public IContextManagerEvents_UserLoggedInEventHandler m_UserLoggedInDelegate;
        
        /// <summary>
        ///A reference to IContextManagerEvents_PatientChangedEventHandler which points to the function to call when the event is fired.
        ///</summary>
        public IContextManagerEvents_PatientChangedEventHandler m_PatientChangedDelegate;
        
        /// <summary>
        ///A reference to IContextManagerEvents_RequestToLogOutUserEventHandler which points to the function to call when the event is fired.
        ///</summary>
        public IContextManagerEvents_RequestToLogOutUserEventHandler m_RequestToLogOutUserDelegate;
        
        /// <summary>
        ///A reference to IContextManagerEvents_RequestToChangePatientEventHandler which points to the function to call when the event is fired.
        ///</summary>
        public IContextManagerEvents_RequestToChangePatientEventHandler m_RequestToChangePatientDelegate;
        
        /// <summary>
        ///A reference to IContextManagerEvents_EventReceivedEventHandler which points to the function to call when the event is fired.
        ///</summary>
        public IContextManagerEvents_EventReceivedEventHandler m_EventReceivedDelegate;
        
        /// <summary>
        ///A reference to IContextManagerEvents_UserLoggedOutEventHandler which points to the function to call when the event is fired.
        ///</summary>
        public IContextManagerEvents_UserLoggedOutEventHandler m_UserLoggedOutDelegate;
        
        /// <summary>
        ///A reference to IContextManagerEvents_ContextChangedEventHandler which points to the function to call when the event is fired.
        ///</summary>
        public IContextManagerEvents_ContextChangedEventHandler m_ContextChangedDelegate;
        
        /// <summary>
        ///A reference to IContextManagerEvents_RequestToChangeContextEventHandler which points to the function to call when the event is fired.
        ///</summary>
        public IContextManagerEvents_RequestToChangeContextEventHandler m_RequestToChangeContextDelegate;
        
        /// <summary>
        ///A reference to IContextManagerEvents_HeartbeatEventHandler which points to the function to call when the event is fired.
        ///</summary>
        public IContextManagerEvents_HeartbeatEventHandler m_HeartbeatDelegate;
        
        /// <summary>
        ///A cookie used for registering this sink.
        ///</summary>
        public int m_dwCookie;
        
        /// <summary>
        ///Initializes a new instance of the IContextManagerEvents_SinkHelper class.
        ///</summary>
        internal IContextManagerEvents_SinkHelper() {
            // A new helper has no delegates and cookie 0. The provider sets exactly one delegate
            // after Advise, so each helper forwards only one kind of event and ignores the rest.
            this.m_dwCookie = 0;
            this.m_UserLoggedInDelegate = null;
            this.m_PatientChangedDelegate = null;
            this.m_RequestToLogOutUserDelegate = null;
            this.m_RequestToChangePatientDelegate = null;
            this.m_EventReceivedDelegate = null;
            this.m_UserLoggedOutDelegate = null;
            this.m_ContextChangedDelegate = null;
            this.m_RequestToChangeContextDelegate = null;
            this.m_HeartbeatDelegate = null;
        }
        
        /// <summary>
        ///Called when IContextManagerEvents::UserLoggedIn is fired.
        ///</summary>
        public void UserLoggedIn(object a) {
            // Each helper is advised for the whole event interface, so the source calls every
            // method on every helper. The null check lets the helpers that serve other events
            // ignore this one.
            if ((this.m_UserLoggedInDelegate != null)) {
                this.m_UserLoggedInDelegate(a);
            }
        }
        
        /// <summary>
        ///Called when IContextManagerEvents::PatientChanged is fired.
        ///</summary>
        public void PatientChanged(object a) {
            if ((this.m_PatientChangedDelegate != null)) {
                this.m_PatientChangedDelegate(a);
            }
        }
        
        /// <summary>
        ///Called when IContextManagerEvents::RequestToLogOutUser is fired.
        ///</summary>
        /// <param name = "a">
        ///PIA Signature: int* a
        ///</param>
        public void RequestToLogOutUser([In, Out, MarshalAs(UnmanagedType.I4)] ref int a) {
            // The value is passed by reference so that a change made by the handler goes back to
            // the source. If no handler is set, the value the source passed in is returned
            // unchanged.
            if ((this.m_RequestToLogOutUserDelegate != null)) {
                this.m_RequestToLogOutUserDelegate(ref a);
            }
        }
        
        /// <summary>
        ///Called when IContextManagerEvents::RequestToChangePatient is fired.
        ///</summary>
        /// <param name = "a">
        ///PIA Signature: int* a
        ///</param>
        /// <param name = "b">
        ///PIA Signature: BSTR* b
        ///</param>
        public void RequestToChangePatient([In, Out, MarshalAs(UnmanagedType.I4)] ref int a, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string b) {
            // Both arguments are in/out. Whatever the handler writes into them is marshaled back
            // to the source as the reply to this request.
            if ((this.m_RequestToChangePatientDelegate != null)) {
                this.m_RequestToChangePatientDelegate(ref a, ref b);
            }
        }
        
        /// <summary>
        ///Called when IContextManagerEvents::EventReceived is fired.
        ///</summary>
        /// <param name = "a">
        ///PIA Signature: BSTR a
        ///</param>
        public void EventReceived([MarshalAs(UnmanagedType.BStr)] string a) {
            if ((this.m_EventReceivedDelegate != null)) {
                this.m_EventReceivedDelegate(a);
            }
        }
        
        /// <summary>
        ///Called when IContextManagerEvents::UserLoggedOut is fired.
        ///</summary>
        public void UserLoggedOut() {
            if ((this.m_UserLoggedOutDelegate != null)) {
                this.m_UserLoggedOutDelegate();
            }
        }
        
        /// <summary>
        ///Called when IContextManagerEvents::ContextChanged is fired.
        ///</summary>
        /// <param name = "a">
        ///PIA Signature: BSTR a
        ///</param>
        /// <param name = "b">
        ///PIA Signature: BSTR b
        ///</param>
        public void ContextChanged([MarshalAs(UnmanagedType.BStr)] string a, [MarshalAs(UnmanagedType.BStr)] string b) {
            if ((this.m_ContextChangedDelegate != null)) {
                this.m_ContextChangedDelegate(a, b);
            }
        }
        
        /// <summary>
        ///Called when IContextManagerEvents::RequestToChangeContext is fired.
        ///</summary>
        /// <param name = "a">
        ///PIA Signature: BSTR a
        ///</param>
        /// <param name = "b">
        ///PIA Signature: int* b
        ///</param>
        public void RequestToChangeContext([MarshalAs(UnmanagedType.BStr)] string a, [In, Out, MarshalAs(UnmanagedType.I4)] ref int b) {
            // The name comes in by value, but the second argument is by reference. Only that
            // second argument carries a reply back to the source.
            if ((this.m_RequestToChangeContextDelegate != null)) {
                this.m_RequestToChangeContextDelegate(a, ref b);
            }
        }

        /// <summary>
        ///Called when IContextManagerEvents::Heartbeat is fired.
        ///</summary>
        /// <param name = "a">
        ///PIA Signature: BSTR* a
        ///</param>
        /// <param name = "b">
        ///PIA Signature: BSTR* b
        ///</param>
        public void Heartbeat([In, Out, MarshalAs(UnmanagedType.BStr)] ref string a, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string b) {
            // Both strings are in/out. The handler may rewrite them, and the new values go back to
            // the source. With no handler, the source gets its own values back.
            if ((this.m_HeartbeatDelegate != null)) {
                this.m_HeartbeatDelegate(ref a, ref b);
            }
        }
    }
    
    /// <summary>
    ///Handles advising and unadvising the event sink
    ///</summary>
    internal sealed partial class IContextManagerEvents_EventProvider : IContextManagerEvents_Event, IDisposable {
        
        /// <summary>
        ///Stores the connection point container object.
        ///</summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        ///A collection of each event sink helper.
        ///</summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        ///The connection point this sink is attached to.
        ///</summary>
        private IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        ///Initializes a new instance of the IContextManagerEvents_EventProvider class.
        ///</summary>
        /// <param name = "container">
        ///PIA Signature: Object container
        ///</param>
        public IContextManagerEvents_EventProvider(object container) {
            // The container is cast once here. If the object does not support
            // IConnectionPointContainer, the cast throws at construction and not at the first
            // subscription.
            this.m_ConnectionPointContainer = ((IConnectionPointContainer)(container));
        }
        
        /// <summary>
        ///Handles initializing the connection point.
        ///<remarks>
        /// <para>This method is called whenever an event sink is added.</para>
        ///</remarks>
        ///</summary>
        private void Init() {
            IConnectionPoint tempConnectionPoint = null;
            // This is the interface identifier of the outgoing event interface. It is passed as a
            // fixed byte array and must match the interface the source exposes, or
            // FindConnectionPoint finds no connection point.
            Guid tempGuid = new System.Guid(new byte[] {
                        200,
                        164,
                        122,
                        129,
                        187,
                        140,
                        36,
                        78,
                        135,
                        59,
                        202,
                        17,
                        162,
                        30,
                        180,
                        246});
            // FindConnectionPoint asks the container for the connection point of that interface.
            // Every Advise and Unadvise in this class goes through the point stored next.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref tempGuid, out tempConnectionPoint);
            this.m_ConnectionPoint = ((IConnectionPoint)(tempConnectionPoint));
            // A new, empty helper list is made on each Init. Any helpers from before the last
            // release are already gone, because the list was cleared together with the connection
            // point.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        ///Adds a new event sink.
        ///</summary>
        /// <param name = "newSink">IContextManagerEvents_UserLoggedInEventHandler which points to the function to call when the event is fired.</param>
        public void add_UserLoggedIn(IContextManagerEvents_UserLoggedInEventHandler newSink) {
            // Adds and removes lock on this provider so the connection point, the helper list and
            // the cookies change together. The lock does not cover event delivery, which runs
            // through the helpers.
            lock (this) {
                IContextManagerEvents_SinkHelper eventSink = null;
                int eventCookie = 0;
                // The connection point is looked up lazily on the first subscription, and again
                // after the last sink was removed and the point released. Init also replaces the
                // helper list, so it must stay inside this lock.
                if ((null == this.m_ConnectionPoint)) {
                    this.Init();
                }
                eventSink = new IContextManagerEvents_SinkHelper();
                // Every handler gets its own helper object and its own Advise call. As a result,
                // each subscription is a separate connection on the source and each one is charged
                // its own cookie.
                this.m_ConnectionPoint.Advise(eventSink, out eventCookie);
                // The cookie is kept on the helper because the matching remove call needs it to
                // Unadvise this single connection.
                eventSink.m_dwCookie = eventCookie;
                // The delegate is assigned only after Advise returns. An event fired in between
                // reaches a helper whose delegate is still null, and the null check in the helper
                // drops that event.
                eventSink.m_UserLoggedInDelegate = newSink;
                this.m_aEventSinkHelpers.Add(eventSink);
            }
        }
        
        /// <summary>
        ///Removes an event sink.
        ///</summary>
        /// <param name = "eventSink">IContextManagerEvents_UserLoggedInEventHandler which should be removed.</param>
        public void remove_UserLoggedIn(IContextManagerEvents_UserLoggedInEventHandler eventSink) {
            lock (this) {
                // The list is null before the first add and after the last sink is removed.
                // Removing in either state does nothing and does not touch the connection point.
                if ((null != this.m_aEventSinkHelpers)) {
                    int numSinks = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; (i < numSinks); i = (i + 1)) {
                        IContextManagerEvents_SinkHelper sinkHelper = ((IContextManagerEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                        // Only the first helper whose delegate equals the given handler is
                        // removed. If the same handler was added twice, it has two helpers and two
                        // cookies, so it needs two remove calls before the source stops calling
                        // it.
                        if (((null != sinkHelper.m_UserLoggedInDelegate) 
                                    && sinkHelper.m_UserLoggedInDelegate.Equals(eventSink))) {
                            // The loop stops right after this removal. That is why RemoveAt inside
                            // the loop never moves an item under a later index, and why the count
                            // captured above stays good enough for the bound.
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            // Unadvise must get the exact cookie that Advise returned for this
                            // helper. Without it the source keeps calling the helper even though
                            // it is no longer in the list.
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // numSinks was read before RemoveAt, so a value of 1 here means the
                            // sink just removed was the last one. The connection point is then
                            // released and both fields are cleared, and the next add call runs
                            // Init again and finds a fresh connection point.
                            if ((numSinks <= 1)) {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        ///Adds a new event sink.
        ///</summary>
        /// <param name = "newSink">IContextManagerEvents_PatientChangedEventHandler which points to the function to call when the event is fired.</param>
        public void add_PatientChanged(IContextManagerEvents_PatientChangedEventHandler newSink) {
            lock (this) {
                IContextManagerEvents_SinkHelper eventSink = null;
                int eventCookie = 0;
                if ((null == this.m_ConnectionPoint)) {
                    this.Init();
                }
                eventSink = new IContextManagerEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(eventSink, out eventCookie);
                eventSink.m_dwCookie = eventCookie;
                eventSink.m_PatientChangedDelegate = newSink;
                this.m_aEventSinkHelpers.Add(eventSink);
            }
        }
        
        /// <summary>
        ///Removes an event sink.
        ///</summary>
        /// <param name = "eventSink">IContextManagerEvents_PatientChangedEventHandler which should be removed.</param>
        public void remove_PatientChanged(IContextManagerEvents_PatientChangedEventHandler eventSink) {
            lock (this) {
                if ((null != this.m_aEventSinkHelpers)) {
                    int numSinks = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; (i < numSinks); i = (i + 1)) {
                        IContextManagerEvents_SinkHelper sinkHelper = ((IContextManagerEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                        if (((null != sinkHelper.m_PatientChangedDelegate) 
                                    && sinkHelper.m_PatientChangedDelegate.Equals(eventSink))) {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if ((numSinks <= 1)) {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        ///Adds a new event sink.
        ///</summary>
        /// <param name = "newSink">IContextManagerEvents_RequestToLogOutUserEventHandler which points to the function to call when the event is fired.</param>
        public void add_RequestToLogOutUser(IContextManagerEvents_RequestToLogOutUserEventHandler newSink) {
            lock (this) {
                IContextManagerEvents_SinkHelper eventSink = null;
                int eventCookie = 0;
                if ((null == this.m_ConnectionPoint)) {
                    this.Init();
                }
                eventSink = new IContextManagerEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(eventSink, out eventCookie);
                eventSink.m_dwCookie = eventCookie;
                eventSink.m_RequestToLogOutUserDelegate = newSink;
                this.m_aEventSinkHelpers.Add(eventSink);
            }
        }
        
        /// <summary>
        ///Removes an event sink.
        ///</summary>
        /// <param name = "eventSink">IContextManagerEvents_RequestToLogOutUserEventHandler which should be removed.</param>
        public void remove_RequestToLogOutUser(IContextManagerEvents_RequestToLogOutUserEventHandler eventSink) {
            lock (this) {
                if ((null != this.m_aEventSinkHelpers)) {
                    int numSinks = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; (i < numSinks); i = (i + 1)) {
                        IContextManagerEvents_SinkHelper sinkHelper = ((IContextManagerEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                        if (((null != sinkHelper.m_RequestToLogOutUserDelegate) 
                                    && sinkHelper.m_RequestToLogOutUserDelegate.Equals(eventSink))) {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if ((numSinks <= 1)) {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        ///Adds a new event sink.
        ///</summary>
        /// <param name = "newSink">IContextManagerEvents_RequestToChangePatientEventHandler which points to the function to call when the event is fired.</param>
        public void add_RequestToChangePatient(IContextManagerEvents_RequestToChangePatientEventHandler newSink) {
            lock (this) {
                IContextManagerEvents_SinkHelper eventSink = null;
                int eventCookie = 0;
                if ((null == this.m_ConnectionPoint)) {
                    this.Init();
                }
                eventSink = new IContextManagerEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(eventSink, out eventCookie);
                eventSink.m_dwCookie = eventCookie;
                eventSink.m_RequestToChangePatientDelegate = newSink;
                this.m_aEventSinkHelpers.Add(eventSink);
            }
        }
        
        /// <summary>
        ///Removes an event sink.
        ///</summary>
        /// <param name = "eventSink">IContextManagerEvents_RequestToChangePatientEventHandler which should be removed.</param>
        public void remove_RequestToChangePatient(IContextManagerEvents_RequestToChangePatientEventHandler eventSink) {
            lock (this) {
                if ((null != this.m_aEventSinkHelpers)) {
                    int numSinks = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; (i < numSinks); i = (i + 1)) {
                        IContextManagerEvents_SinkHelper sinkHelper = ((IContextManagerEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                        if (((null != sinkHelper.m_RequestToChangePatientDelegate) 
                                    && sinkHelper.m_RequestToChangePatientDelegate.Equals(eventSink))) {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if ((numSinks <= 1)) {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        ///Adds a new event sink.
        ///</summary>
        /// <param name = "newSink">IContextManagerEvents_EventReceivedEventHandler which points to the function to call when the event is fired.</param>
        public void add_EventReceived(IContextManagerEvents_EventReceivedEventHandler newSink) {
            lock (this) {
                IContextManagerEvents_SinkHelper eventSink = null;
                int eventCookie = 0;
                if ((null == this.m_ConnectionPoint)) {
                    this.Init();
                }
                eventSink = new IContextManagerEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(eventSink, out eventCookie);
                eventSink.m_dwCookie = eventCookie;
                eventSink.m_EventReceivedDelegate = newSink;
                this.m_aEventSinkHelpers.Add(eventSink);
            }
        }
        
        /// <summary>
        ///Removes an event sink.
        ///</summary>
        /// <param name = "eventSink">IContextManagerEvents_EventReceivedEventHandler which should be removed.</param>
        public void remove_EventReceived(IContextManagerEvents_EventReceivedEventHandler eventSink) {
            lock (this) {
                if ((null != this.m_aEventSinkHelpers)) {
                    int numSinks = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; (i < numSinks); i = (i + 1)) {
                        IContextManagerEvents_SinkHelper sinkHelper = ((IContextManagerEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                        if (((null != sinkHelper.m_EventReceivedDelegate) 
                                    && sinkHelper.m_EventReceivedDelegate.Equals(eventSink))) {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if ((numSinks <= 1)) {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        ///Adds a new event sink.
        ///</summary>
        /// <param name = "newSink">IContextManagerEvents_UserLoggedOutEventHandler which points to the function to call when the event is fired.</param>
        public void add_UserLoggedOut(IContextManagerEvents_UserLoggedOutEventHandler newSink) {
            lock (this) {
                IContextManagerEvents_SinkHelper eventSink = null;
                int eventCookie = 0;
                if ((null == this.m_ConnectionPoint)) {
                    this.Init();
                }
                eventSink = new IContextManagerEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(eventSink, out eventCookie);
                eventSink.m_dwCookie = eventCookie;
                eventSink.m_UserLoggedOutDelegate = newSink;
                this.m_aEventSinkHelpers.Add(eventSink);
            }
        }
        
        /// <summary>
        ///Removes an event sink.
        ///</summary>
        /// <param name = "eventSink">IContextManagerEvents_UserLoggedOutEventHandler which should be removed.</param>
        public void remove_UserLoggedOut(IContextManagerEvents_UserLoggedOutEventHandler eventSink) {
            lock (this) {
                if ((null != this.m_aEventSinkHelpers)) {
                    int numSinks = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; (i < numSinks); i = (i + 1)) {
                        IContextManagerEvents_SinkHelper sinkHelper = ((IContextManagerEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                        if (((null != sinkHelper.m_UserLoggedOutDelegate) 
                                    && sinkHelper.m_UserLoggedOutDelegate.Equals(eventSink))) {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if ((numSinks <= 1)) {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        ///Adds a new event sink.
        ///</summary>
        /// <param name = "newSink">IContextManagerEvents_ContextChangedEventHandler which points to the function to call when the event is fired.</param>
        public void add_ContextChanged(IContextManagerEvents_ContextChangedEventHandler newSink) {
            lock (this) {
                IContextManagerEvents_SinkHelper eventSink = null;
                int eventCookie = 0;
                if ((null == this.m_ConnectionPoint)) {
                    this.Init();
                }
                eventSink = new IContextManagerEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(eventSink, out eventCookie);
                eventSink.m_dwCookie = eventCookie;
                eventSink.m_ContextChangedDelegate = newSink;
                this.m_aEventSinkHelpers.Add(eventSink);
            }
        }
        
        /// <summary>
        ///Removes an event sink.
        ///</summary>
        /// <param name = "eventSink">IContextManagerEvents_ContextChangedEventHandler which should be removed.</param>
        public void remove_ContextChanged(IContextManagerEvents_ContextChangedEventHandler eventSink) {
            lock (this) {
                if ((null != this.m_aEventSinkHelpers)) {
                    int numSinks = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; (i < numSinks); i = (i + 1)) {
                        IContextManagerEvents_SinkHelper sinkHelper = ((IContextManagerEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                        if (((null != sinkHelper.m_ContextChangedDelegate) 
                                    && sinkHelper.m_ContextChangedDelegate.Equals(eventSink))) {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if ((numSinks <= 1)) {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        ///Adds a new event sink.
        ///</summary>
        /// <param name = "newSink">IContextManagerEvents_RequestToChangeContextEventHandler which points to the function to call when the event is fired.</param>
        public void add_RequestToChangeContext(IContextManagerEvents_RequestToChangeContextEventHandler newSink) {
            lock (this) {
                IContextManagerEvents_SinkHelper eventSink = null;
                int eventCookie = 0;
                if ((null == this.m_ConnectionPoint)) {
                    this.Init();
                }
                eventSink = new IContextManagerEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(eventSink, out eventCookie);
                eventSink.m_dwCookie = eventCookie;
                eventSink.m_RequestToChangeContextDelegate = newSink;
                this.m_aEventSinkHelpers.Add(eventSink);
            }
        }
        
        /// <summary>
        ///Removes an event sink.
        ///</summary>
        /// <param name = "eventSink">IContextManagerEvents_RequestToChangeContextEventHandler which should be removed.</param>
        public void remove_RequestToChangeContext(IContextManagerEvents_RequestToChangeContextEventHandler eventSink) {
            lock (this) {
                if ((null != this.m_aEventSinkHelpers)) {
                    int numSinks = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; (i < numSinks); i = (i + 1)) {
                        IContextManagerEvents_SinkHelper sinkHelper = ((IContextManagerEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                        if (((null != sinkHelper.m_RequestToChangeContextDelegate) 
                                    && sinkHelper.m_RequestToChangeContextDelegate.Equals(eventSink))) {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if ((numSinks <= 1)) {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        ///Adds a new event sink.
        ///</summary>
        /// <param name = "newSink">IContextManagerEvents_HeartbeatEventHandler which points to the function to call when the event is fired.</param>
        public void add_Heartbeat(IContextManagerEvents_HeartbeatEventHandler newSink) {
            lock (this) {
                IContextManagerEvents_SinkHelper eventSink = null;
                int eventCookie = 0;
                if ((null == this.m_ConnectionPoint)) {
                    this.Init();
                }
                eventSink = new IContextManagerEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(eventSink, out eventCookie);
                eventSink.m_dwCookie = eventCookie;
                eventSink.m_HeartbeatDelegate = newSink;
                this.m_aEventSinkHelpers.Add(eventSink);
            }
        }
        
        /// <summary>
        ///Removes an event sink.
        ///</summary>
        /// <param name = "eventSink">IContextManagerEvents_HeartbeatEventHandler which should be removed.</param>
        public void remove_Heartbeat(IContextManagerEvents_HeartbeatEventHandler eventSink) {
            lock (this) {
                if ((null != this.m_aEventSinkHelpers)) {
                    int numSinks = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; (i < numSinks); i = (i + 1)) {
                        IContextManagerEvents_SinkHelper sinkHelper = ((IContextManagerEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                        if (((null != sinkHelper.m_HeartbeatDelegate) 
                                    && sinkHelper.m_HeartbeatDelegate.Equals(eventSink))) {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if ((numSinks <= 1)) {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dispose hands the cleanup to Finalize and then suppresses finalization, so that cleanup
        /// runs once and not again on the finalizer thread.
        /// </summary>
        public void Dispose() {
            Finalize();
            GC.SuppressFinalize(this);
        }
    }
}
