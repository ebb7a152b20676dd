namespace Garmedex.Messages
{
    /// <summary>
    /// IMessageFactory takes a block of data (like an incoming network stream) 
    /// and parses that block into a Message object.  Once a message is parses
    /// you can cast that Message to the appropriate message class and use the
    /// propeties of the message. 
    /// 
    /// Takes a Byte array containing a message and converts the  
    /// data to the proper Message subclass and returning it in the proper interface 
    /// pointer.
    /// </summary>
    public interface IMessageFactory
    {
        /// <summary>
        /// Builds a message of the given runtime type instead of parsing one from bytes.
        /// </summary>
        Message Create(System.Type type);
        
        Message Parse(byte[] buff);
        /// <summary>
        /// Parses only the bytes in [offset, offset + length) of the buffer.
        /// </summary>
        Message Parse(byte[] buffer, int offset, int length);
        
        /// <summary>
        /// Returns a message obtained from this factory once the caller no longer uses it.
        /// </summary>
        void Release(Message msg);
    }
}
