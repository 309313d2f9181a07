namespace ContextManagerLib {
    using System.Runtime.InteropServices;
    
    /// <summary>
    ///The coclass interface of ContextManager: the default interface and the events, so that
    ///code can write new ContextManager() and reach ContextManagerClass.
    ///</summary>
    [ComImport()]
    [Guid("361CCB32-3345-434F-860A-EA0BB1E57A20")]
    [CoClass(typeof(ContextManagerClass))]
    public interface ContextManager : IContextManager, IContextManagerEvents_Event {
    }
    
    /// <summary>
    ///The coclass interface of ExtendedContextList.
    ///</summary>
    [ComImport()]
    [Guid("0E155C1D-08E2-4E19-B8AB-515D54A5C1C2")]
    [CoClass(typeof(ExtendedContextListClass))]
    public interface ExtendedContextList : IExtendedContextList {
    }
}
