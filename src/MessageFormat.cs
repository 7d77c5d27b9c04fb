namespace MSMQHandler
{
    ///<summary>
    ///Indicates format of the message.
    /// </summary>
    public enum MessageFormat
    {
        /// <summary>
        /// XmlFormat Message Format
        /// </summary>
        XMLFormat = 0,
        /// <summary>
        /// BinaryFormat Message Format
        /// </summary>
        BinaryFormat = 1,
        /// <summary>
        /// ActiveXFormat Message Format
        /// </summary>
        ActiveXFormat = 2
    }
}
