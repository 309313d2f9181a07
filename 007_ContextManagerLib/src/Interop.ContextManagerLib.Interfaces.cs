/*
 * Declares the managed side of a COM context-manager type library. It holds a dual interface for
 * registering an application and for changing or reading user, patient and named context values,
 * and a dispatch-only interface the component calls back through. It also holds one delegate type
 * per callback, with the same parameters, and a small list interface. No method has a managed
 * body, so every call goes through the runtime's COM interop to the underlying object. The change
 * methods report their outcome through a ref int and a ref BSTR string that the callee writes, so
 * callers pass variables and read them after the call returns.
 */
namespace ContextManagerLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// ComImport with FDual means this interface is reached both through its vtable and through
    /// IDispatch. The vtable slots follow the order in which the methods are declared here, so
    /// reordering, inserting or removing a member shifts every later slot away from the COM
    /// object's layout. Casting an object to this type queries for this Guid, so the Guid must
    /// match the interface the component implements.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("361CCB32-3345-434F-860A-EA0BB1E57A20")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IContextManager
    {

        /// <summary>
        /// Late-bound callers invoke each member by its DispId, so these numbers must stay as the
        /// type library defines them. InternalCall with the Runtime code type means the body is the
        /// interop stub, not managed code.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Register([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string szAppName);

        /// <summary>
        /// IUser is passed by value as an IDispatch pointer, so the manager cannot return a new
        /// object through it; a result can reach the caller only through members of the object the
        /// caller supplies.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetCurrentUser([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object IUser);

        /// <summary>
        /// Same shape as GetCurrentUser: the patient object goes in by value as IDispatch.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetCurrentPatient([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object IPatient);

        /// <summary>
        /// bAccepted and bstrDeniedReason are in/out. The runtime sends their current values to the
        /// callee and copies the callee's values back on return, so the caller's variables hold the
        /// outcome afterwards. The string crosses as a BSTR both ways, and a null string goes as a
        /// null BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void LoginUser([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object IUser, ref int bAccepted, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string bstrDeniedReason);

        /// <summary>
        /// Uses the same outcome pair as LoginUser, with the patient object marshaled in only as
        /// IDispatch.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ChangePatient([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object IPatient, ref int bAccepted, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string bstrDeniedReason);

        /// <summary>
        /// Because PreserveSig is not set on this ComImport interface, a failing HRESULT from this
        /// or any member here surfaces as an exception instead of a return value.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Unregister();

        /// <summary>
        /// Carries only the outcome pair, so the caller must still supply variables for bAccepted
        /// and bstrDeniedReason even though nothing else is passed.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ClosePatient(ref int bAccepted, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string bstrDeniedReason);

        /// <summary>
        /// Same outcome pair as ClosePatient, read from the caller's variables once the call
        /// returns.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void LogoutUser(ref int bAccepted, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string bstrDeniedReason);

        /// <summary>
        /// The name and value strings go in only, and lLevel is a 32-bit int by value. For example,
        /// with accepted = 0 and reason = null before the call, both variables hold whatever the
        /// manager wrote once it returns.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ChangeContext([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrContextName, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrValue, int lLevel, ref int bAccepted, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string bstrDeniedReason);

        /// <summary>
        /// Only bstrValue is ref, so it needs a variable. Whatever it holds beforehand is sent in
        /// as well, and afterwards it holds the string the manager wrote.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetCurrentContext([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrContextName, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string bstrValue);

        /// <summary>
        /// bstrEvent is marshaled in only and nothing comes back apart from a possible failure
        /// HRESULT.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SendNotification([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrEvent);

        /// <summary>
        /// ContextList is marshaled as IUnknown, so any COM object can be passed, and a managed
        /// object gets a COM wrapper from the runtime.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ChangeContextList([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object ContextList, ref int bAccepted, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string bstrDeniedReason);

        /// <summary>
        /// Passed by value as IDispatch like GetCurrentUser, so results can only come through the
        /// supplied object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetCurrentContextList([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object IContextList);

        /// <summary>
        /// AutoLogoutTimeInSeconds is an unsigned 32-bit in/out value (0 to 4294967295). The callee
        /// may write a different number back, so read the variable after the call along with the
        /// outcome pair.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ChangeAutoLogoutTime(ref uint AutoLogoutTimeInSeconds, ref int bAccepted, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string bstrDeniedReason);
    }
    
    /// <summary>
    /// InterfaceIsIDispatch means the component reaches a sink only through IDispatch::Invoke,
    /// matched by DispId. Member order therefore does not matter here, but every DispId must match
    /// the numbers the component raises.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("817AA4C8-8CBB-4E24-873B-CA11A21EB4F6")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IContextManagerEvents
    {

        /// <summary>
        /// The user arrives by value as IDispatch.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void UserLoggedIn([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object IUser);

        /// <summary>
        /// The patient arrives by value as IDispatch.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void PatientChanged([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object IPatient);

        /// <summary>
        /// bAccepted is ref, so whatever the handler leaves in it is returned to the component when
        /// Invoke completes.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void RequestToLogOutUser(ref int bAccepted);

        /// <summary>
        /// Both bAccepted and bstrDeniedReason flow back to the component, the string as a BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void RequestToChangePatient(ref int bAccepted, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string bstrDeniedReason);

        /// <summary>
        /// bstrEvent is passed in by value; the handler returns nothing.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void EventReceived([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrEvent);

        /// <summary>
        /// Carries no arguments.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void UserLoggedOut();

        /// <summary>
        /// Both strings are by value; changing them in the handler has no effect on the component.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ContextChanged([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrContextName, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrValue);

        /// <summary>
        /// The context name comes in by value, and only bAccepted is written back.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void RequestToChangeContext([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrContextName, ref int bAccepted);

        /// <summary>
        /// Both strings are ref, so values the handler assigns travel back to the component.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Heartbeat([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string bstrUsername, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string bstrPatientID);
    }
    
    /// <summary>
    /// ComVisible(false) keeps these delegate types out of any exported type library. Each copies
    /// the parameter list of the matching event method, including ref and marshaling, so a handler
    /// can be invoked with that method's arguments unchanged.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IContextManagerEvents_UserLoggedInEventHandler([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object IUser);
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IContextManagerEvents_PatientChangedEventHandler([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object IPatient);
    
    /// <summary>
    /// The ref int keeps the in/out contract: a handler's write to bAccepted is visible to whoever
    /// invoked the delegate.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IContextManagerEvents_RequestToLogOutUserEventHandler(ref int bAccepted);
    
    /// <summary>
    /// Both the flag and the reason string are ref, matching RequestToChangePatient.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IContextManagerEvents_RequestToChangePatientEventHandler(ref int bAccepted, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string bstrDeniedReason);
    
    /// <summary>
    /// No parameters, matching UserLoggedOut.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IContextManagerEvents_UserLoggedOutEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IContextManagerEvents_ContextChangedEventHandler([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrContextName, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrValue);
    
    /// <summary>
    /// Only bAccepted is ref; the context name is read-only to the handler.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IContextManagerEvents_RequestToChangeContextEventHandler([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrContextName, ref int bAccepted);
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IContextManagerEvents_EventReceivedEventHandler([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrEvent);
    
    /// <summary>
    /// Both strings are ref, so a handler can replace either value for the caller.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IContextManagerEvents_HeartbeatEventHandler([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string bstrUsername, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string bstrPatientID);
    
    /// <summary>
    /// Same dual-interface rules as IContextManager: vtable slots follow the declaration order
    /// GetAt then Add, and the Guid must match the component's interface.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("0E155C1D-08E2-4E19-B8AB-515D54A5C1C2")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IExtendedContextList
    {

        /// <summary>
        /// nPos is a 32-bit int by value, and pExtendedContext goes in by value as IDispatch, so an
        /// item can reach the caller only through the object supplied.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetAt(int nPos, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object pExtendedContext);

        /// <summary>
        /// The item is marshaled in only, as IUnknown, so any COM object or wrapped managed object
        /// can be passed.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Add([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object pExtendedContext);
    }
}
