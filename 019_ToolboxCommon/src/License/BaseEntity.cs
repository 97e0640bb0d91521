/*
 * Base for objects that own a License.dll handle: it stores the handle, frees it once through
 * Dispose or the finalizer, and defines equality by handle value. It also declares the
 * library-wide exports, such as the account factory that Account's constructor calls. A shared
 * two-call pattern reads strings: a first call with a null buffer reports the needed length, and a
 * second call fills a buffer of that size. Static helpers read hardware ids after initializing the
 * library, so they need no instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ToolboxCommon.License
{
    public class BaseEntity : IDisposable
    {
        /// <summary>
        /// Zero means "no handle"; Free, IsHandleValid and InvalidHandle all rely on that.
        /// </summary>
        internal IntPtr _handle;

        #region DLL Wrapper

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Pbx_Init(int initMode);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Pbx_Deinit();

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int PbxHandle_AddRef(IntPtr handle);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int PbxHandle_Free(IntPtr handle);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Pbx_CreateAccount(int productId, ref IntPtr accountHandle);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Pbx_CreateLicense(IntPtr accountHandle, ref IntPtr handle);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Pbx_SetWebDomain([MarshalAs(UnmanagedType.LPStr)] string webDomain, IntPtr account, IntPtr license);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Pbx_GetWebDomain([MarshalAs(UnmanagedType.LPStr)] StringBuilder outStr, ref uint buffLength);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Pbx_GetHwId(UInt32 format, [MarshalAs(UnmanagedType.LPStr)] StringBuilder outStr, ref UInt32 buffLength);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Pbx_GetOriginalHwId(UInt32 format, [MarshalAs(UnmanagedType.LPStr)] StringBuilder outStr, ref UInt32 buffLength);

        #endregion

        internal BaseEntity(IntPtr handle)
        {
            _handle = handle;
        }

        internal BaseEntity()
        {
            _handle = IntPtr.Zero;
        }

        /// <summary>
        /// Frees the handle if Dispose was never called; after Dispose the handle is already zero,
        /// so this does nothing.
        /// </summary>
        ~BaseEntity()
        {
            Free();
        }

        public void Dispose()
        {
            Free();
        }

        /// <summary>
        /// Zeroing _handle after freeing means repeated calls, from Dispose and later the
        /// finalizer, release the native handle only once.
        /// </summary>
        private void Free()
        {
            if (IsHandleValid)
            {
                PbxHandle_Free(_handle);
                _handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Starts with a buffer five times the input length, e.g. 200 characters for a 40-character
        /// JSON string. On PBX_ERR_API_BUFFER_OVERRUN it makes one more call with a buffer of the
        /// length the first call left in strLen.
        /// </summary>
        public string ConvertJsonToPrettyFormat(string json)
        {
            uint strLen = (uint) json.Length * 5;
            var outStr = new StringBuilder((int) strLen);

            if (PbxUtils.PbxUtils_MakePrettyJson(json, outStr, ref strLen) == ErrorCodes.PBX_ERR_API_BUFFER_OVERRUN)
            {
                outStr = new StringBuilder((int) strLen);
                PbxUtils.PbxUtils_MakePrettyJson(json, outStr, ref strLen);
            }

            return outStr.ToString();
        }
        /// <summary>
        /// A buffSize of 0 means the length is unknown, so the function is first called with a null
        /// buffer to get it. Any failing status throws PbxException named after the delegate's
        /// method, and the text is decoded from UTF-8 before returning.
        /// </summary>
        protected string execGetString(GetStringMethodDelegate getStringFn, uint buffSize)
        {
            if (buffSize == 0)
            {
                int statusSize = getStringFn(_handle, null, ref buffSize);
                if (Result.IsFailed(statusSize))
                    throw new PbxException(getStringFn.Method.Name + " (size) error: {0}", statusSize);
            }

            var buff = new StringBuilder((int)buffSize);
            int status = getStringFn(_handle, buff, ref buffSize);
            if (Result.IsFailed(status))
                throw new PbxException(getStringFn.Method.Name + " error: {0}", status);
            return PbxUtils.Utf8StrToString(buff.ToString());
        }
        /// <summary>
        /// Uses the handles of the account and license passed in, not this object's own handle.
        /// </summary>
        public Result SetWebDomain(string domain, Account account, License license)
        {
            return new Result(Pbx_SetWebDomain(domain, account._handle, license._handle));
        }

        /// <summary>
        /// Same size-then-fill calls as execGetString, but with no handle and no UTF-8 decoding.
        /// </summary>
        public string GetWebDomain()
        {
            uint buffSize = 0;
            int status = Pbx_GetWebDomain(null, ref buffSize);
            if (Result.IsFailed(status))
                throw new PbxException("Pbx_GetWebDomain (size) error: {0}", status);

            var buff = new StringBuilder((int)buffSize);
            status = Pbx_GetWebDomain(buff, ref buffSize);
            if (Result.IsFailed(status))
                throw new PbxException("Pbx_GetWebDomain error: {0}", status);
            return buff.ToString();
        }
        private static string getHwIdCaller(GetHwIdDelegate fn, LIC_HWID_FORMAT format)
        {
            uint buffSize = 0;
            int status = fn((uint)format, null, ref buffSize);
            if (Result.IsFailed(status))
                throw new PbxException(fn.Method.Name + " (size) error: {0}", status);

            var buff = new StringBuilder((int)buffSize);
            status = fn((uint)format, buff, ref buffSize);
            if (Result.IsFailed(status))
                throw new PbxException(fn.Method.Name + " error: {0}", status);

            return buff.ToString();
        }
        /// <summary>
        /// Pbx_Init(2) runs before each read and its status is not checked; the read itself throws
        /// PbxException on failure.
        /// </summary>
        public static string GetHwId(LIC_HWID_FORMAT format)
        {
            Pbx_Init(2);
            return getHwIdCaller(Pbx_GetHwId, format);
        }

        public static string GetOriginalHwId(LIC_HWID_FORMAT format)
        {
            Pbx_Init(2);
            return getHwIdCaller(Pbx_GetOriginalHwId, format);
        }
        public IntPtr Handle
        {
            get { return _handle; }
        }

        public bool IsHandleValid
        {
            get { return _handle != IntPtr.Zero; }
        }

        /// <summary>
        /// Holds the zero handle, so it compares equal to any entity whose handle is zero or has
        /// been freed.
        /// </summary>
        public static readonly BaseEntity InvalidHandle = new BaseEntity { _handle = IntPtr.Zero };

        /// <summary>
        /// The (object) casts keep the null tests from calling this operator again. Two nulls are
        /// equal and one null is not; otherwise handles are compared, so separate objects that wrap
        /// one native handle are equal.
        /// </summary>
        public static bool operator ==(BaseEntity op1, BaseEntity op2)
        {
            bool isOp1Null = (object)op1 == null;
            bool isOp2Null = (object)op2 == null;

            if (!isOp1Null && !isOp2Null)
            {
                return ((IntPtr)op1._handle == (IntPtr)op2._handle);
            }

            return (isOp1Null && isOp2Null);
        }

        public static bool operator !=(BaseEntity op1, BaseEntity op2)
        {
            bool isOp1Null = (object)op1 == null;
            bool isOp2Null = (object)op2 == null;

            if (!isOp1Null && !isOp2Null)
            {
                return ((IntPtr)op1._handle != (IntPtr)op2._handle);
            }

            return (!isOp1Null || !isOp2Null);
        }

        /// <summary>
        /// Objects that are not BaseEntity fall back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is BaseEntity)
                return (this == (BaseEntity)obj);
                
            return base.Equals(obj);
        }

        /// <summary>
        /// Hashes the handle, which keeps equal entities under == on equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return ((IntPtr)_handle).GetHashCode();
        }
        /// <summary>
        /// Shape of the native string getters that execGetString accepts, such as
        /// PbxAccInfo_GetEmail.
        /// </summary>
        protected delegate int GetStringMethodDelegate(IntPtr handle, StringBuilder buffer, ref uint buffSize);

        private delegate int GetHwIdDelegate(UInt32 format, [MarshalAs(UnmanagedType.LPStr)] StringBuilder outStr, ref UInt32 buffLength);
    }
}
