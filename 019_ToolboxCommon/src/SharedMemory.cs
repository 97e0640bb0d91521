using System;
using System.IO;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;

namespace ToolboxCommon
{
    /// <summary>
    /// Provides a wrapper for the access to the OS shared memory.
    /// </summary>
    public class SharedMemory
    {
        #region fields
        static private readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// The shared block holds an Int32 byte count followed by that many BinaryFormatter bytes.
        /// </summary>
        private IntPtr _pBuf;
        private IntPtr _fileMapping;
        private string _identifier;
        private string _mappedIdentifier;
        private int _mappedSize;

        static Mutex mutex = new Mutex(false, "Elratix-Toolbox-SM-Mutex");
        #endregion

        #region enums and structs
        [Flags]
        public enum FileMapProtection : uint
        {
            PageReadonly = 0x02,
            PageReadWrite = 0x04,
            PageWriteCopy = 0x08,
            PageExecuteRead = 0x20,
            PageExecuteReadWrite = 0x40,
            SectionCommit = 0x8000000,
            SectionImage = 0x1000000,
            SectionNoCache = 0x10000000,
            SectionReserve = 0x4000000,
        }

        [Flags]
        public enum FileMapAccessType : uint
        {
            FileMapCopy = 0x0001,
            FileMapWrite = 0x0002,
            FileMapRead = 0x0004,
            FileMapAllAccess = 0x001f,
            FileMapExecute = 0x0020,
        }

        internal struct ConvData<T> where T : struct
        {
            internal T data;
        }
        #endregion

        #region native methods
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpFileMappingAttributes, FileMapProtection flProtect,
            Int32 dwMaximumSizeHigh, Int32 dwMaximumSizeLow, [MarshalAs(UnmanagedType.LPWStr)] string lpName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr OpenFileMapping(UInt32 dwDesiredAccess, bool bInheritHandle, 
            [MarshalAs(UnmanagedType.LPWStr)] string lpName);

        [DllImport("kernel32.dll")]
        static extern IntPtr MapViewOfFileEx(IntPtr hFileMappingObject, FileMapAccessType dwDesiredAccess,
            UInt32 dwFileOffsetHigh, UInt32 dwFileOffsetLow, UIntPtr dwNumberOfBytesToMap, IntPtr lpBaseAddress);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hHandle);
        #endregion

        #region methods
        public SharedMemory(string identifier)
        {
            _identifier = identifier;
        }

        public SharedMemory()
        {

        }

        private string checkIdentifier(string identifier)
        {
            return String.IsNullOrEmpty(identifier) ? _identifier : identifier;
        }

        /// <summary>
        /// Each identifier gets its own named mutex, "Mutex." + identifier, which other processes
        /// can reach by name. Returns null on failure, and callers then give up.
        /// </summary>
        static private Mutex createMutex(string identifier)
        {
            try
            {
                // We need to check if mutex already exists, because if so, we shouldn't create a new one, we should open existing.
                // This shouldn't be possible, because the first process that creates the mutex should also delete it (CloseMemory()). But,
                // what if that doesn't happen? What if somehow during crash of Toolbox shared memory wouldn't be closed? Then another 
                // process, for example TB.Player.exe, instance of which was created by first toolbox process, can't open mutex since there is
                // already mutex with identical name.
                Mutex mtx;
                Mutex.TryOpenExisting("Mutex." + identifier, out mtx);

                // We need to create the mutex, this way it is created in the global scope.
                var tmp = (mtx == null ? new Mutex(false, "Mutex." + identifier) : mtx);

                return tmp;
            }
            catch (Exception ex)
            {
                Logging.PTLog("Could not create mutex:\n{0}",ex);
                return null;
            }
        }

        /// <summary>
        /// T must be serializable by BinaryFormatter, or the exception is caught and false is
        /// returned. A null or empty identifier falls back to the one passed to the constructor.
        /// </summary>
        public bool SetData<T>(T data, string identifier = null)
        {
            identifier = checkIdentifier(identifier);
            var mtx = createMutex(identifier);
            if (mtx == null)
                return false;

            MemoryStream ms = null;
            try
            {
                mtx.WaitOne();

                // Serialize object.
                ms = new MemoryStream();
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, data);

                // Get array of bytes of the object.
                int count = ms.ToArray().Length;

                // The existing mapping is reused only for the same name and when the data plus its
                // 4-byte prefix fits. Example: writing 100 bytes maps 104; a later 90-byte write
                // reuses it, and a 120-byte write recreates it at 124.
                if (_fileMapping != IntPtr.Zero && (identifier != _mappedIdentifier || count + 4 > _mappedSize))
                {
                    if (_pBuf != IntPtr.Zero)
                    {
                        UnmapViewOfFile(_pBuf);
                        _pBuf = IntPtr.Zero;
                    }
                    CloseHandle(_fileMapping);
                    _fileMapping = IntPtr.Zero;
                }

                if (_fileMapping == IntPtr.Zero)
                {
                    // Create space in the shared memory for data existence you can specified file, etc.
                    _fileMapping = CreateFileMapping(INVALID_HANDLE_VALUE, IntPtr.Zero, FileMapProtection.PageReadWrite, 0,
                        count + 4, identifier);

                    //if certain mapping failed return false
                    if (_fileMapping == IntPtr.Zero)
                    {
                        Logging.PTLog("Could not create file mapping object ({0})",
                            Marshal.GetLastWin32Error());
                        return false;
                    }
                    // Recorded so the next call can decide whether to reuse the mapping.
                    _mappedIdentifier = identifier;
                    _mappedSize = count + 4;
                }

                // The view stays mapped between calls, and the handle stays open until Close. As
                // long as the handle is open, the named mapping remains for readers.
                if (_pBuf == IntPtr.Zero)
                {
                    // Map the bytes to memory
                    _pBuf = MapViewOfFileEx(
                        _fileMapping,
                        FileMapAccessType.FileMapAllAccess,
                        0,
                        0,
                        UIntPtr.Zero,
                        IntPtr.Zero);

                    //if certain mapping view failed return false
                    if (_pBuf == IntPtr.Zero)
                    {
                        Logging.PTLog("Could not map view of file ({0})",
                            Marshal.GetLastWin32Error());
                        // Closing the handle here makes the next call create the mapping afresh.
                        CloseHandle(_fileMapping);
                        _fileMapping = IntPtr.Zero;
                        return false;
                    }
                }

                // firstly save the length beacause while deserializing,
                // you have to know which number bytes are belongs to your data.
                Marshal.WriteInt32(_pBuf, count);

                // Write data
                Marshal.Copy(ms.ToArray(), 0, _pBuf + 4, count);

                return true;
            }
            catch (Exception ex)
            {
                Logging.PTLog("An error occurred while adding state to shared memory for tool {0} - {1}",identifier,ex.Message);
                return false;
            }
            finally
            {
                if(ms!=null) 
                    ms.Dispose();

                // Runs on every return path, including the early failures after WaitOne.
                mtx.ReleaseMutex();
            }
        }

        /// <summary>
        /// Uses the constructor identifier for the mutex, even if SetData wrote under another name.
        /// Once no process holds a handle, the named mapping disappears and GetData returns
        /// default.
        /// </summary>
        public void Close()
        {
            var mtx = createMutex(_identifier);

            try
            {
                if (mtx != null)
                    mtx.WaitOne();

                // Unmap the bytes
                if (_pBuf != IntPtr.Zero)
                {
                    UnmapViewOfFile(_pBuf);
                    _pBuf = IntPtr.Zero;
                }

                if (_fileMapping != IntPtr.Zero)
                {
                    // Close the mapping
                    CloseHandle(_fileMapping);
                    _fileMapping = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog("An error occurred while closing shared memory for tool {0} - {1}",_identifier,ex.Message);
            }
            finally
            {
                if (mtx != null)
                    mtx.ReleaseMutex();
            }
        }

        /// <summary>
        /// Opens the mapping by name, read-only, and unmaps and closes it on every call. Returns
        /// default(T) if the name is absent, the view fails, or deserialization fails.
        /// </summary>
        static public T GetData<T>(string identifier)
        {
            T data = default(T);
            var mtx = createMutex(identifier);

            if (mtx == null)
                return data;

            IntPtr handle = IntPtr.Zero;
            IntPtr pView = IntPtr.Zero;
            try
            {
                mtx.WaitOne();

                handle = OpenFileMapping(
                    (uint)FileMapAccessType.FileMapRead, // Read access
                    false, // Do not inherit the name
                    identifier); // Mapping name
                if (handle == IntPtr.Zero)
                    return data;

                pView = MapViewOfFileEx(
                    handle,
                    FileMapAccessType.FileMapRead,
                    0,
                    0,
                    UIntPtr.Zero,
                    IntPtr.Zero);

                //if certain mapping view failed return the default value
                if (pView == IntPtr.Zero)
                {
                    Logging.PTLog("Could not map view of file ({0})",
                        Marshal.GetLastWin32Error());
                    return data;
                }

                //Read bytes length
                int length = Marshal.ReadInt32(pView);

                byte[] bytes = new byte[length];
                Marshal.Copy(pView + 4, bytes, 0, length);

                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    data = (T)bf.Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog("An error occurred while reading shared memory for tool {0} - {1}",identifier,ex.Message);
            }
            finally
            {
                // Unmap the bytes
                UnmapViewOfFile(pView);

                // Close the mapping
                CloseHandle(handle);

                mtx.ReleaseMutex();
            }

            return data;
        }

        /// <summary>
        /// simply gets single data object in a hashtable in shared memory by specified key in one go;
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="identifier"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        static public object GetDataSingleFromHashTable<T>(string identifier,string key)
        {
            var hashTable = GetData<Hashtable>(identifier);
            if (hashTable != null && hashTable.ContainsKey(key))
                return hashTable[key];
            return null;
        }
        #endregion
    }
}
