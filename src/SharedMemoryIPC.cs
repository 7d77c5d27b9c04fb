/*
 * Abstract shared-memory channel: a subclass opens it with Initialize, where a zero handle means
 * failure to QueueWriter, moves bytes through SendData and RecvData, then Close releases it.
 */
using System;

namespace MSMQHandler
{
    public abstract class SharedMemoryIPC
    {

        protected IntPtr handleSharedMemory = IntPtr.Zero;
        protected byte[] recv_buffer = new byte[1000];
        protected uint size = 1000;
        
        protected SharedMemoryIPC()
        {
        
        }

        /// <summary>
        /// QueueWriter passes the ASCII bytes of its JSON broker, topic and offset settings as
        /// strName, with nAppSpecificId 1 and bReadOnly false.
        /// </summary>
        public abstract IntPtr Initialize(byte[] strName, int nType, uint nAppSpecificId, bool bReadOnly);

        public abstract bool SendData(byte[] pBuff);
        public abstract bool RecvData(byte[] pBuff, ref uint nSize, string cLabel, ref uint dwLabel, uint nTimeout);
        public abstract void Close();

    }
}
