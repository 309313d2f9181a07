using System.Runtime.Serialization;

namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// GetObjectData is left empty, so the formatters that use ISerializable write none of the
    /// fields of a derived request.
    /// </summary>
    public abstract class MWSRequestBase : ISerializable
    {
        /// <summary>
        /// This function implements the GetObjectData method of the ISerializable interface.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
