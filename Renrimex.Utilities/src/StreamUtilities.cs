using System.IO;
using System.Runtime.InteropServices;

namespace Renrimex.Utilities
{
    /// <summary> Binary stream helpers </summary>
    public static class StreamUtilities
    {
        /// <summary> Reads a structure, laid out as in memory, from the stream's current position </summary>
        /// <remarks> Where the stream ends before the structure does, the rest of the structure is zero </remarks>
        public static T ReadStruct<T>(Stream stream) where T : struct
        {
            // Marshal.SizeOf gives the unmanaged layout size, which can differ from the managed
            // size.
            var buffer = new byte[Marshal.SizeOf(typeof(T))];
            var read = 0;
            // Read may return fewer bytes than asked, so this loops until the buffer is full or
            // the stream ends.
            while (read < buffer.Length)
            {
                var count = stream.Read(buffer, read, buffer.Length - read);
                if (count == 0)
                {
                    break;
                }
                read += count;
            }
            // Pinning keeps the buffer from moving while PtrToStructure copies out of it.
            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
