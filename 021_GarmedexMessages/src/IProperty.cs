namespace Garmedex.Messages
{
    /// <summary>
    /// The base class interface for all properties used to encode and 
    /// decode messages into a stream (byte array).
    /// </summary>
    public interface IProperty
    {
        /// <summary>
        /// Number of bytes this property occupies in an encoded message.
        /// </summary>
        int Size();
        void Clear();
        object GetValue();
        void SetValue(object value);
    }
}
