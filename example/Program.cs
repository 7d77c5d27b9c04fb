using System;
using System.Text;
using MSMQHandler;

namespace Example
{
    /// <summary>
    /// Usage: Example.exe queuepath mode(0 server, 1 client) label appSpecificId message [message ...]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            QueueWriter writer = new QueueWriter(args[0], QueueWriter.MessageFormat.BinaryFormat, args[2], int.Parse(args[3]), int.Parse(args[1]));
            for (int i = 4; i < args.Length; i++)
                writer.WriteQueue(Encoding.ASCII.GetBytes(args[i]));
            // Mono's RabbitMQ provider keeps its broker connection open on a foreground thread.
            Environment.Exit(0);
        }
    }
}
