namespace MSMQHandler
{
    ///<summary>
    ///Indicates the mode of a QueueWriter: SERVER writes to MSMQ, CLIENT to the shared memory channel.
    /// </summary>
    public enum NodeType
    {
        SERVER = 0,
        CLIENT = 1
    }
}
