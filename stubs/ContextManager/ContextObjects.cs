// Stand-ins for the context manager's user, patient and extended-context objects. The interop
// assembly does not import their types: its methods take them as plain objects (IDispatch or
// IUnknown), so these hold only what the manager and the example use.
namespace ContextManagerStandIn
{
    public sealed class User
    {
        public string Name { get; set; }
    }

    public sealed class Patient
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>One name/value pair of a context list.</summary>
    public sealed class ExtendedContext
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
