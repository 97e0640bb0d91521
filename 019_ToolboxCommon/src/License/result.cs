/*
 * Turns integer result codes from the native license library into Result values carrying the
 * matching message text, button labels and JSON parameters. A Result is built either from a code,
 * with no native object, or from a native handle; in the handle case a ResultPtr reads the code
 * and keeps the handle for later JSON queries. Either way initFromCode looks the code up in
 * LicenseErrorsMatcher and logs unmatched codes and matched failures. PbxException reports failed
 * native calls and resolves its code to a message through Result. Negative codes mean failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

using JavaScriptSerializer = System.Web.Script.Serialization.JavaScriptSerializer;

using ToolboxCommon;

namespace ToolboxCommon.License
{
    public class PbxException : Exception
    {
        /// <summary>
        /// msg is a format string whose {0} receives the code, so callers put that placeholder in
        /// it.
        /// </summary>
        public PbxException(string msg, int code)
            : base(String.Format(msg, code))
        {
            _code = code;
        }

        public int Code { get { return _code; } }

        /// <summary>
        /// Looked up on each access by building a new Result, which also logs the code when it is a
        /// failure.
        /// </summary>
        public string DetailedMessage
        {
            get
            {
                Result result = new Result(_code);
                return result.Message;
            }
        }

        private int _code;
    };

    /// <summary>
    /// this class deals with 'Result' - an opaque type that we use to return various results from the library. 
    /// </summary>
    public class ResultPtr : BaseEntity
    {
        /// <summary>
        /// Native exports return a status code, where a negative value means the call failed.
        /// </summary>
        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Pbx_CreateResult(int code, ref IntPtr outPtr);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PbxRes_GetCode(IntPtr hResult, ref int outCode);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PbxRes_GetParamsAsJson(IntPtr hResult, [MarshalAs(UnmanagedType.LPStr)] StringBuilder outMsg, ref uint buffLength);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PbxRes_GetJsonWString(IntPtr hResult, ReceiveWStringDelegate recvFn);

        /// <summary>
        /// Reads the code from a native handle held by BaseEntity; if that read fails, PbxException
        /// is thrown.
        /// </summary>
        internal ResultPtr(IntPtr handle, out int code)
            : base(handle)
        {
            code = -1;
            int pbxRes = PbxRes_GetCode(_handle, ref code);
            if (Result.IsFailed(pbxRes))
            {
                throw new PbxException("Can't get error code from PbxResult, {0}", pbxRes);
            }
        }

        /// <summary>
        /// Asks the library to create a native result for code and stores the handle in _handle;
        /// throws PbxException if creation fails.
        /// </summary>
        internal ResultPtr(int code)
        {
            int pbxRes = Pbx_CreateResult(code, ref _handle);
            if (Result.IsFailed(pbxRes))
            {
                throw new PbxException("Can't construct PbxResult from code = " + code.ToString() + ", {0}", pbxRes);
            }
        }

        public string GetParamsAsJson()
        {
            return execGetString(PbxRes_GetParamsAsJson, 0);
        }

        private delegate void ReceiveWStringDelegate([MarshalAs(UnmanagedType.LPWStr)] string str);

        /// <summary>
        /// The native call passes the JSON text to the callback, which stores it in a captured
        /// local; null is returned if the callback is never invoked.
        /// </summary>
        public string getJsonString ()
        {
            string str = null;
            ReceiveWStringDelegate receiver = (data) =>
            {
                str = data;
            };

            PbxRes_GetJsonWString(_handle, receiver);
            return str;
        }
    }

    /// <summary>
    /// struct for storing result as (code, msg) and some other service fields 
    /// if msg == null (not just empty) => there are no description for certain result and it's true failure
    /// otherwise 
    ///   if code >= 0 - it's successful result, 
    ///   if code < - it's failure result
    /// use the matching functions IsFailed, IsSuccess, IsDescribed
    /// </summary>
    public struct Result
    {
        /// <summary>
        /// Null for results built from a code, so JSON queries then return null.
        /// </summary>
        private ResultPtr _ptr;
        /// <summary>
        /// Null when LicenseErrorsMatcher does not know the code; the accessors then fall back to
        /// empty text, -1 or zero buttons.
        /// </summary>
        private ErrorMessage errorMessage;

        /// <summary>
        /// Built during type initialization, so LicenseErrorsMatcher is consulted at that point.
        /// </summary>
        public static readonly Result SUCCESS = new Result(ErrorCodes.PBX_ERR_SUCCESS);
        public static readonly Result FAILURE = new Result(ErrorCodes.PBX_ERR_FAILURE);

        public Result(int code)
        {
            _ptr = null;
            errorMessage = null;
            initFromCode(code);
        }

        /// <summary>
        /// Throws PbxException if the code cannot be read from the handle.
        /// </summary>
        public Result(IntPtr handle)
        {
            int code = -1;
            _ptr = new ResultPtr(handle, out code);
            errorMessage = null;
            initFromCode(code);
        }

        private void initFromCode(int code)
        {
            errorMessage = LicenseErrorsMatcher.Instance.Find(code);

            if (errorMessage == null)
                Logging.PTLogExt("LicenseErrorsMatcher cant match error code {0}", code);

            if (IsFailed(code))
            {
                if (errorMessage != null)
                    Logging.PTLog("License error: {0} ({1}). {2}", errorMessage.SymbolicName, code, errorMessage.LongMessage);
            }
        }

        public string GetMessage(bool isBrief)
        {
            if (errorMessage == null)
                return "";
            return isBrief ? errorMessage.ShortMessage : errorMessage.LongMessage;
        }

        /// <summary>
        /// Taken from the matched message rather than the constructor argument, so an unmatched
        /// code reads as -1 and IsSuccess() returns false for it even if the original code was
        /// non-negative.
        /// </summary>
        public int Code { get { return errorMessage != null ? errorMessage.Code : -1; } }
        public string ShortMessage { get { return GetMessage(true); } }
        public string Message { get { return GetMessage(false); } }
        public int ButtonsCount { get { return errorMessage != null ? errorMessage.Buttons.Length : 0; } }

        /// <summary>
        /// Unmatched codes and indexes past the end of the button list return an empty string.
        /// </summary>
        public string GetButtonText(uint index)
        {
            if (errorMessage == null || errorMessage.Buttons.Length < (index + 1))
                return "";
            return errorMessage.Buttons[index];
        }

        public string GetParamsAsJson()
        {
            return _ptr != null ? _ptr.GetParamsAsJson() : null;
        }

        /// <summary>
        /// Referral codes treated as a rejected request; program-not-active and unsupported-owner
        /// also count as invalid in IsReferralIdInvalid.
        /// </summary>
        public static bool IsReferralFailed(int code)
        {
            return code == ErrorCodes.PBX_ERR_WEB_PORTAL_REF_WRONG_PROGRAM_ID ||
                    code == ErrorCodes.PBX_ERR_WEB_PORTAL_REF_HWID_NOT_FOUND ||
                    code == ErrorCodes.PBX_ERR_WEB_PORTAL_REF_PROGRAM_IS_NOT_ACTIVE ||
                    code == ErrorCodes.PBX_ERR_WEB_PORTAL_REF_CODE_ALREADY_USED ||
                    code == ErrorCodes.PBX_ERR_WEB_PORTAL_REF_CODE_HAS_UNSUPPORTED_OWNER;
        }

        public static bool IsReferralIdInvalid(int code)
        {
            return code == ErrorCodes.PBX_ERR_WEB_PORTAL_REF_CODE_IS_UNKNOWN ||
                    code == ErrorCodes.PBX_ERR_WEB_PORTAL_REF_PROGRAM_IS_NOT_ACTIVE ||
                    code == ErrorCodes.PBX_ERR_WEB_PORTAL_REF_CODE_HAS_UNSUPPORTED_OWNER ||
                    code == ErrorCodes.PBX_ERR_WEB_PORTAL_REF_HWID_ALREADY_REGISTERED;
        }

        public static bool IsInternetConnectionFailed(int code)
        {
            return code == ErrorCodes.PBX_ERR_WEB_PORTAL_COMMON ||
                    code == ErrorCodes.PBX_ERR_WEB_PORTAL_CONNECT_ERROR;
        }

        /// <summary>
        /// The static checks use the raw code, while the instance versions below use Code, the
        /// matched one.
        /// </summary>
        public static bool IsSuccess(int code)
        {
            return code >= 0;
        }

        public static bool IsFailed(int code)
        {
            return code < 0;
        }

        public bool IsSuccess()
        {
            return IsSuccess(Code);
        }
        public bool IsFailed()
        {
            return IsFailed(Code);
        }

        /// <summary>
        /// Wraps the native JSON text; for a result with no native handle the wrapped text is null.
        /// </summary>
        public JsonData getJson()
        {
            return new JsonData(_ptr?.getJsonString());
        }

        /// <summary>
        /// Deserializes the native parameters JSON into a dictionary; returns null when there is no
        /// native handle or when parsing throws, and logs the exception in that case.
        /// </summary>
        public IDictionary<string, object> getJsonDictionary ()
        {
            string json = GetParamsAsJson();
            if (json == null)
                return null;

            try
            {
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                return jsonSerializer.Deserialize<IDictionary<string, object>>(json);
            }
            catch (Exception ex)
            {
                Logging.PTLog(string.Format("Failed to parse Json: {0}", ex));
            }

            return null;
        }
    }
}
