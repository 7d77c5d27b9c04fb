using System;
using System.Text;
using System.Messaging;
using System.Collections;
using Newtonsoft.Json;

namespace MSMQHandler
{
    /// <summary>
    /// This Class is use to writing into a MSMQ Queue 
    /// You need to create an <code>QueueWriter</code> object providing the queue path and message format as parameter.
    /// </summary>
    public class QueueWriter
	{
		/// <summary>
		/// iAppSpecific is a public static field, which holds the MSMQ Appspecific Integer value passed to the constructor.
		/// </summary>
		public static int iAppSpecific=0;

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
        } ;
		/// <summary>
		/// sMessageLabel is a public static field, which holds the message label passed to the constructor.
		/// </summary>
		public static string sMessageLabel="";
        
        private IntPtr m_hIPC;
        private bool bValid;
        private MessageQueue queue;
        private System.Messaging.IMessageFormatter iMsgformat;

        private string[] ProducerTopic;
           // brokers, topic, start_offset
        private KafkaProducerTopic m_kafkaProducerTopic;
        private int m_nType = 2;
        private String strMSMQName = String.Empty;
        private String strErrorMessage = String.Empty;

        private string strQueuePath = "";
        private string KafkaProducerString = "";
        /// <summary>
        /// Constructor for the MSMQ Writer class.
        /// After creation the <code>QueueWriter</code> will instantiate and create a connection to any queue.
        /// You specify the Queue path and Message format as parameters. (Message formats are Binary, XML and COM)
        /// </summary>
        /// <param name="queuepath">Queue path string</param>
        /// <param name="msgformat">Message format for the queue</param>
        public QueueWriter(string queuepath,MessageFormat msgformat,string sMsgLabel, int iAppSpecificID, int nType=0)
        {
            try
            {
                strQueuePath = queuepath;
                // Label and app-specific ID are static, so every QueueWriter instance overwrites
                // the values set by earlier ones.
                sMessageLabel = sMsgLabel;
                iAppSpecific    =   iAppSpecificID;
                m_nType = nType;

                if (nType == (int)NodeType.CLIENT)
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["ErrorLogging"] == "ON")
                        ErrorLogging.ErrorLogs.WriteLog("QueueWriter", "QueueWriter", "Queue writer called :: Mode " + nType);

                    m_ShareMemoryIPC = new IPC32();
                    strMSMQName = queuepath;
                    // The queue path is read as "brokers/topic/start_offset"; fewer than three
                    // segments makes the indexing below throw, which the catch rethrows as a plain
                    // Exception.
                    ProducerTopic = queuepath.Split('/');
                    m_kafkaProducerTopic = new KafkaProducerTopic();
                    m_kafkaProducerTopic.brokers = ProducerTopic[0];
                    m_kafkaProducerTopic.topic = ProducerTopic[1];
                    m_kafkaProducerTopic.start_offset = ProducerTopic[2];
                    // The channel is named by the JSON form of the topic settings, ASCII-encoded,
                    // so the same path always yields the same channel name.
                    KafkaProducerString = JsonConvert.SerializeObject(m_kafkaProducerTopic);
                    byte[] bKafkaProducerString = Encoding.ASCII.GetBytes(KafkaProducerString);
                    bool bReadOnly = false;

                    m_hIPC = m_ShareMemoryIPC.Initialize(bKafkaProducerString, m_nType, 1, bReadOnly);

                    // A zero handle from Initialize marks the writer invalid instead of throwing,
                    // so construction still succeeds in client mode.
                    if (m_hIPC == IntPtr.Zero)
                    {
                        bValid = false;
                        strErrorMessage = "Write permission denied!";
                    }
                    else
                    {
                        bValid = true;
                        strErrorMessage = "-";
                    }
                    
                }
                else
                {
                    // In server mode this queue only carries the chosen formatter; it is never
                    // given a path, and WriteQueue opens its own queue from strQueuePath.
                    queue = new MessageQueue();

                    // A format value outside the three members leaves the formatter null.
                    if (msgformat == MessageFormat.XMLFormat)
                    {
                        iMsgformat = new System.Messaging.XmlMessageFormatter(new System.Type[] { typeof(byte[]) });
                    }
                    else if (msgformat == MessageFormat.BinaryFormat)
                    {
                        iMsgformat = new System.Messaging.BinaryMessageFormatter(System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple, System.Runtime.Serialization.Formatters.FormatterTypeStyle.TypesWhenNeeded);
                    }
                    else if (msgformat == MessageFormat.ActiveXFormat)
                    {
                        iMsgformat = new System.Messaging.ActiveXMessageFormatter();
                    }
                    queue.Formatter = iMsgformat;
                }
            }
            catch (MessageQueueException excp)
            {
                if (System.Configuration.ConfigurationManager.AppSettings["ErrorLogging"] == "ON")
                    ErrorLogging.ErrorLogs.WriteLog("QueueWriter", "QueueWriter", "MsgQueue excp: " + excp.Message.Trim());
                // The original exception type and stack trace are dropped; callers only see a
                // plain Exception with the trimmed message.
                throw new Exception(excp.Message.Trim());
            }
            catch (Exception exc)
            {

                if (System.Configuration.ConfigurationManager.AppSettings["ErrorLogging"] == "ON")
                ErrorLogging.ErrorLogs.WriteLog("QueueWriter", "QueueWriter", "Exception: " + exc.Message.Trim());
                throw new Exception(exc.Message.Trim());
            }
        }

        private SharedMemoryIPC m_ShareMemoryIPC;

        /// <summary>
        /// Write a message into the queue, or into the shared memory channel in client mode.
        /// </summary>
        /// <param name="data"></param>
        public void WriteQueue(byte[] data)
        {
			try
			{				
                if (m_nType == (int)NodeType.CLIENT)
                {
                    // In client mode the data goes only through shared memory; an invalid channel
                    // or a refused write is thrown, as any other failure.
                    if (!bValid)
                        throw new Exception(strErrorMessage);
                    if (!m_ShareMemoryIPC.SendData(data))
                        throw new Exception("Shared memory write failed!");
                }
                else
                {
                      // Each write opens, uses and disposes a fresh queue, so no connection is
                      // held between calls, even when Send throws.
                      using (MessageQueue MQQueue = new MessageQueue(strQueuePath))
                      {

                    // Sending uses MsgFormatter regardless of the format chosen in the
                    // constructor.
				   MQQueue.Formatter = new MsgFormatter();
				
				   MQQueue.Send( data);
                    MQQueue.Close();
                    MQQueue.Dispose();
                      }
                }
				return;
			}
			catch (MessageQueueException excp)
			{
				// As in the constructor, exceptions are rethrown as plain Exceptions carrying only
				// the trimmed message.
				throw new Exception  (excp.Message.Trim());
			}
			catch (Exception exc)
			{
				throw new Exception  (exc.Message.Trim());
			}
			finally
			{
                if (m_nType != (int)NodeType.CLIENT)
                {
                    // After the first server-mode write this disposes the constructor's queue, so
                    // its formatter setting is gone for later calls.
                    queue.Dispose();
                }
			}
        }

        public void ReadQueue()
        {

        }

        /// <summary>
        /// Property names match the JSON keys written into the channel name, so renaming them
        /// changes the name the other side must open.
        /// </summary>
        public class KafkaProducerTopic
        {
            public string brokers { get; set; }
            public string topic { get; set; }
            public string start_offset { get; set; }

            public KafkaProducerTopic()
            {

            }

        }

    }
}
