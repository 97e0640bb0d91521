/*
 * Frames data over streams, such as the instance pipe. A string is written as a 4-byte Int32 byte
 * count in machine byte order followed by UTF-8 bytes. An array is written as a 4-byte element
 * count followed by that many strings. The readers go through readExact, which loops until exactly
 * the requested bytes arrive, and safeClose closes a stream without throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;

namespace ToolboxCommon {
    public static class StreamExtension {
        /// <summary>
        /// Returns false when the stream is already disposed or closing fails; other failures are
        /// logged.
        /// </summary>
        public static bool safeClose(this Stream stream) {
            try {
                stream.Close();
                stream.Dispose();
                return true;
            }
            catch (ObjectDisposedException) {
                return false;
            }
            catch (Exception e) {
                Logging.PTLog("Failed to close stream: {0}", e);
                return false;
            }
        }

        public static void writeString(this Stream stream, string message) {
            byte[] msgBody = Encoding.UTF8.GetBytes(message);
            // For example, "ab" gives a 2-byte body with prefix 02 00 00 00 on a little-endian
            // machine.
            byte[] msgLen = BitConverter.GetBytes(msgBody.Length);
            stream.Write(msgLen, 0, msgLen.Length);
            stream.Write(msgBody, 0, msgBody.Length);
        }

        public static void writeStringArray(this Stream stream, string[] arr) {
            byte[] msgLen = BitConverter.GetBytes(arr.Length);
            stream.Write(msgLen, 0, msgLen.Length);
            foreach (var str in arr) {
                writeString(stream, str);
            }
        }

        public static string readString(this Stream stream) {
            // Reads the 4-byte prefix, then exactly that many body bytes; a zero prefix yields "".
            var headerData = readExact(stream, Marshal.SizeOf(typeof(int)));
            var msgData = readExact(stream, BitConverter.ToInt32(headerData, 0));
            return Encoding.UTF8.GetString(msgData);
        }

        private static byte[] readExact(Stream stream, int count) {
            if (count < 0) {
                throw new InvalidDataException($"Invalid length prefix: {count}");
            }
            using (var buffer = new MemoryStream()) {
                // The chunk is capped at 81920 bytes, so a large prefix does not allocate
                // everything up front. A count of 200000 is read as 81920, 81920, then 38160
                // bytes.
                var chunk = new byte[Math.Min(count, 81920)];
                int remaining = count;
                while (remaining > 0) {
                    int read = stream.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                    // Read returning 0 means the peer closed before the frame was complete.
                    if (read <= 0) {
                        throw new EndOfStreamException();
                    }
                    buffer.Write(chunk, 0, read);
                    remaining -= read;
                }
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Any failure, including a short or invalid frame, is logged and gives an empty array.
        /// Callers therefore cannot tell a failure from an empty message, and strings already read
        /// are dropped.
        /// </summary>
        public static string[] readStringArray(this Stream stream) {
            try {
                var headerData = readExact(stream, Marshal.SizeOf(typeof(int)));
                int arrLen = BitConverter.ToInt32(headerData, 0);
                if (arrLen < 0) {
                    throw new InvalidDataException($"Invalid array length: {arrLen}");
                }
                var result = new List<string>();
                for (int i = 0; i < arrLen; ++i) {
                    result.Add(readString(stream));
                }

                return result.ToArray();
            }
            catch (Exception e) {
                Logging.PTLog("Failed to receive string array from Pipe Server: {0}", e);
                return new string[0];
            }
        }
    }
}
