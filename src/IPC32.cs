/*
 * Passes byte messages between two processes through a memory-mapped file in the temp folder.
 * Initialize opens or creates the file, maps it and publishes the view's pointer as the handle
 * that SendData and RecvData check first. The writer fills the slot picked by the shared message
 * count, then raises that count. The reader polls that count against its own private read count,
 * so each side must call Initialize before sending or receiving.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;

namespace MSMQHandler
{
    /// <summary>
    /// Shared memory channel between two processes, backed by a file in the temp folder named by
    /// the channel name. The map holds the count of messages written, then a ring of slots, each
    /// with the message length, the app-specific ID and up to <code>size</code> bytes of data.
    /// One writer and one reader at a time; a reader that falls a whole ring behind skips to the
    /// oldest message still held.
    /// </summary>
    public class IPC32 : SharedMemoryIPC
    {
        private const int SLOTS = 64;

        private MemoryMappedFile m_map;
        private MemoryMappedViewAccessor m_view;
        private bool m_bReadOnly;
        private uint m_nAppSpecificId;
        private int m_nRead;

        /// <summary>
        /// Slots follow the 4-byte count. With size 1024, message 65 wraps to slot 1, at offset 4 +
        /// 1 * 1032 = 1036.
        /// </summary>
        private long SlotOffset(int nMessage)
        {
            return 4 + (nMessage % SLOTS) * (8 + size);
        }

        public override IntPtr Initialize(byte[] strName, int nType, uint nAppSpecificId, bool bReadOnly)
        {
            try
            {
                string path = Path.Combine(Path.GetTempPath(), Encoding.ASCII.GetString(strName));
                // Equals 4 + 64 * (8 + size), which is the end of the last slot.
                long capacity = SlotOffset(SLOTS - 1) + 8 + size;
                // The file is grown before mapping, so a read-only mapping, which cannot extend
                // it, still covers every slot.
                using (FileStream file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    if (file.Length < capacity)
                        file.SetLength(capacity);
                }
                MemoryMappedFileAccess access = bReadOnly ? MemoryMappedFileAccess.Read : MemoryMappedFileAccess.ReadWrite;
                m_map = MemoryMappedFile.CreateFromFile(path, FileMode.Open, null, capacity, access);
                m_view = m_map.CreateViewAccessor(0, capacity, access);
                m_bReadOnly = bReadOnly;
                m_nAppSpecificId = nAppSpecificId;
                m_nRead = 0;
                handleSharedMemory = m_view.SafeMemoryMappedViewHandle.DangerousGetHandle();
            }
            catch (Exception)
            {
                // Close clears the handle, so a zero return tells the caller that setup failed.
                Close();
            }
            return handleSharedMemory;
        }

        public override bool SendData(byte[] pBuff)
        {
            if (handleSharedMemory == IntPtr.Zero || m_bReadOnly || pBuff.Length > size)
                return false;
            int nWritten = m_view.ReadInt32(0);
            long offset = SlotOffset(nWritten);
            m_view.Write(offset, pBuff.Length);
            m_view.Write(offset + 4, m_nAppSpecificId);
            m_view.WriteArray(offset + 8, pBuff, 0, pBuff.Length);
            // The count is raised only after the slot is filled, so a polling reader never sees a
            // half-written message.
            m_view.Write(0, nWritten + 1);
            m_view.Flush();
            return true;
        }

        public override bool RecvData(byte[] pBuff, ref uint nSize, string cLabel, ref uint dwLabel, uint nTimeout)
        {
            if (handleSharedMemory == IntPtr.Zero)
                return false;
            Stopwatch waited = Stopwatch.StartNew();
            int nWritten;
            // Polls every millisecond until the shared count moves past this reader's. A timeout
            // of 0 gives up at once when nothing is new.
            while ((nWritten = m_view.ReadInt32(0)) == m_nRead)
            {
                if (waited.ElapsedMilliseconds >= nTimeout)
                    return false;
                Thread.Sleep(1);
            }
            // With 100 written and 10 read, the reader jumps to 36, because the slots for messages
            // 0 to 35 have been overwritten.
            if (nWritten - m_nRead > SLOTS)
                m_nRead = nWritten - SLOTS;
            long offset = SlotOffset(m_nRead++);
            int nLength = m_view.ReadInt32(offset);
            // The sender's app-specific ID is returned through dwLabel.
            dwLabel = m_view.ReadUInt32(offset + 4);
            m_view.ReadArray(offset + 8, recv_buffer, 0, nLength);
            Array.Copy(recv_buffer, pBuff, nLength);
            nSize = (uint)nLength;
            return true;
        }

        public override void Close()
        {
            // The null checks let Initialize's failure path call this after a partial setup, and
            // make repeated calls harmless.
            if (m_view != null)
                m_view.Dispose();
            if (m_map != null)
                m_map.Dispose();
            m_view = null;
            m_map = null;
            handleSharedMemory = IntPtr.Zero;
        }
    }
}
