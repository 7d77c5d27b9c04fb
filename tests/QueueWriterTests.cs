/*
 * Tests QueueWriter in both modes, and the IPC32 channel that client mode writes into. The server
 * test writes two messages to a new private queue and reads them back with MsgFormatter, checking
 * body, label and app-specific ID. The client tests write through QueueWriter and read with a
 * second IPC32 opened as SERVER. The log tests read ErrorLog.txt before and after a call and
 * search only the text appended in between.
 */
using System;
using System.IO;
using System.Messaging;
using System.Text;
using MSMQHandler;
using Xunit;

namespace MSMQHandler.Tests
{
    // One class, so that the static label and ID and the one log file are never used by two tests at once.
    public class QueueWriterTests
    {
        /// <summary>
        /// Returns "" when no log exists yet, so the caller's length still works as a Substring
        /// start.
        /// </summary>
        private static string LogText()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        [Fact]
        public void ServerModeSendsEachMessageWithLabelAndAppSpecificId()
        {
            // A new GUID in the name keeps messages from earlier runs out of the receives below.
            string path = @".\private$\test" + Guid.NewGuid().ToString("N");
            QueueWriter writer = new QueueWriter(path, QueueWriter.MessageFormat.BinaryFormat, "orders", 42);
            writer.WriteQueue(Encoding.ASCII.GetBytes("first"));
            writer.WriteQueue(Encoding.ASCII.GetBytes("second"));

            MessageQueue queue = new MessageQueue(path);
            // MsgFormatter.Read rewinds the body and returns its bytes, which the byte[] cast
            // below needs.
            queue.Formatter = new MsgFormatter();
            foreach (string expected in new[] { "first", "second" })
            {
                // Waits up to ten seconds for each message, and expects them in the order they
                // were sent.
                Message message = queue.Receive(TimeSpan.FromSeconds(10));
                Assert.Equal(expected, Encoding.ASCII.GetString((byte[])message.Body));
                Assert.Equal("orders", message.Label);
                Assert.Equal(42, message.AppSpecific);
            }
        }

        [Fact]
        public void ClientModeWritesIntoTheChannelThatAReaderReceivesInOrder()
        {
            string topic = "orders" + Guid.NewGuid().ToString("N");
            // The path's three slash-separated parts reappear below as brokers, topic and
            // start_offset in the channel name the reader opens.
            QueueWriter writer = new QueueWriter("localhost:9092/" + topic + "/0", QueueWriter.MessageFormat.BinaryFormat, "", 0, (int)NodeType.CLIENT);
            writer.WriteQueue(Encoding.ASCII.GetBytes("first"));
            writer.WriteQueue(Encoding.ASCII.GetBytes("second!"));
            // 1001 bytes is one over the limit that the channel test checks. Here the refusal
            // surfaces as an Exception.
            Assert.Throws<Exception>(() => writer.WriteQueue(new byte[1001]));

            IPC32 reader = new IPC32();
            byte[] name = Encoding.ASCII.GetBytes("{\"brokers\":\"localhost:9092\",\"topic\":\"" + topic + "\",\"start_offset\":\"0\"}");
            Assert.NotEqual(IntPtr.Zero, reader.Initialize(name, (int)NodeType.SERVER, 0, true));
            byte[] buffer = new byte[1000];
            uint nSize = 0, dwLabel = 0;
            foreach (string expected in new[] { "first", "second!" })
            {
                // Each receive sets nSize to the message length and dwLabel to 1.
                Assert.True(reader.RecvData(buffer, ref nSize, "", ref dwLabel, 1000));
                Assert.Equal(expected, Encoding.ASCII.GetString(buffer, 0, (int)nSize));
                Assert.Equal(1u, dwLabel);
            }
            // Both messages have been consumed, so a further receive returns false.
            Assert.False(reader.RecvData(buffer, ref nSize, "", ref dwLabel, 50));
            reader.Close();
            // Removes the temp-directory file named after the channel.
            File.Delete(Path.Combine(Path.GetTempPath(), Encoding.ASCII.GetString(name)));
        }

        [Fact]
        public void ChannelRefusesReadOnlyWritesAndOversizedMessages()
        {
            byte[] name = Encoding.ASCII.GetBytes("test" + Guid.NewGuid().ToString("N"));
            IPC32 reader = new IPC32();
            reader.Initialize(name, (int)NodeType.SERVER, 0, true);
            // The side opened as SERVER cannot send.
            Assert.False(reader.SendData(new byte[1]));
            IPC32 writer = new IPC32();
            writer.Initialize(name, (int)NodeType.CLIENT, 1, false);
            Assert.False(writer.SendData(new byte[1001]));
            // Exactly 1000 bytes is accepted.
            Assert.True(writer.SendData(new byte[1000]));
            reader.Close();
            writer.Close();
            File.Delete(Path.Combine(Path.GetTempPath(), Encoding.ASCII.GetString(name)));
        }

        [Fact]
        public void ClientModeStartIsLogged()
        {
            string before = LogText();
            new QueueWriter("localhost:9092/orders/0", QueueWriter.MessageFormat.BinaryFormat, "", 0, (int)NodeType.CLIENT);
            Assert.Contains("Queue writer called :: Mode 1", LogText().Substring(before.Length));
        }

        [Fact]
        public void ClientModePathWithFewerThanThreePartsThrowsAndIsLogged()
        {
            string before = LogText();
            // "localhost:9092/orders" has only two parts, so the constructor throws, and its
            // message is logged after "Exception: ".
            Exception thrown = Assert.Throws<Exception>(() => new QueueWriter("localhost:9092/orders", QueueWriter.MessageFormat.BinaryFormat, "", 0, (int)NodeType.CLIENT));
            Assert.Contains("Exception: " + thrown.Message, LogText().Substring(before.Length));
        }
    }
}
