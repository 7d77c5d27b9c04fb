using System;
using System.IO;
using System.Messaging;

namespace MSMQHandler
{
    /// <summary>
    /// Sends raw bytes as the message body, with the label and app-specific ID given to the last
    /// <code>QueueWriter</code> constructor.
    /// </summary>
    public class MsgFormatter : IMessageFormatter
    {
        public bool CanRead(Message message)
        {
            return message.BodyStream != null;
        }

        public object Read(Message message)
        {
            // Under Mono a received body stream stands at its end.
            Stream body = message.BodyStream;
            body.Position = 0;
            byte[] data = new byte[body.Length];
            body.Read(data, 0, data.Length);
            return data;
        }

        public void Write(Message message, object obj)
        {
            message.BodyStream = new MemoryStream((byte[])obj);
            message.Label = QueueWriter.sMessageLabel;
            message.AppSpecific = QueueWriter.iAppSpecific;
        }

        public object Clone()
        {
            return new MsgFormatter();
        }
    }
}
