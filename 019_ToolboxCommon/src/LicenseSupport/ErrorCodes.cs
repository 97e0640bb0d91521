/*
 * Defines license and web-portal result codes as integers in one numbering space, where a success
 * keeps its raw number and an error becomes its negative. Each field is initialized by passing its
 * raw number through PBX_RESULT_DECLARE_ERROR or PBX_RESULT_DECLARE_SUCCESS, so callers can test
 * the sign instead of matching every code. Raw numbers are grouped by hundreds: general results
 * below 100, web-portal account errors in the 100s, web-portal license errors in the 200s, storage
 * and signature errors in the 300s, local license checks in the 400s, test codes at 500, and API
 * errors in the 600s.
 */
namespace ToolboxCommon.LicenseSupport
{
    /// <summary>
    /// Fields are static readonly rather than const because their values come from method calls, so
    /// they can't appear in switch case labels or attribute arguments; compare them with if or
    /// equality instead.
    /// </summary>
    public class ErrorCodes
    {
        /// <summary>
        /// Raw 0 passes through unchanged, giving the zero success value callers compare against.
        /// </summary>
        public readonly static int PBX_ERR_SUCCESS = PBX_RESULT_DECLARE_SUCCESS( 0 );

        /// <summary>
        /// PBX_RESULT_DECLARE_ERROR(1) returns -1, so a generic failure is -1.
        /// </summary>
        public readonly static int PBX_ERR_FAILURE = PBX_RESULT_DECLARE_ERROR( 1 );
        public readonly static int PBX_ERR_UNEXPECTED = PBX_RESULT_DECLARE_ERROR( 2 );
        public readonly static int PBX_ERR_UNIMPLEMENTED = PBX_RESULT_DECLARE_ERROR( 3 );
        /// <summary>
        /// Declared as a success despite its name, so it is 4, not -4, and any sign test treats a
        /// missing keychain file as a success.
        /// </summary>
        public readonly static int PBX_SUC_PDKEYCHAIN_FILE_NOT_FOUND = PBX_RESULT_DECLARE_SUCCESS( 4 );


        /// <summary>
        /// Web-portal account and social-login errors take raw 101 to 121, so -101 to -121.
        /// </summary>
        public readonly static int PBX_ERR_WEB_PORTAL_CONNECT_ERROR = PBX_RESULT_DECLARE_ERROR( 101 );

        public readonly static int PBX_ERR_WEB_PORTAL_COMMON = PBX_RESULT_DECLARE_ERROR( 102 );
        public readonly static int PBX_ERR_WEB_PORTAL_UNEXPECTED = PBX_RESULT_DECLARE_ERROR( 103 );
        public readonly static int PBX_ERR_WEB_PORTAL_UNAUTHORIZED = PBX_RESULT_DECLARE_ERROR( 104 );
        public readonly static int PBX_ERR_WEB_PORTAL_BAD_REQUEST = PBX_RESULT_DECLARE_ERROR( 105 );
        public readonly static int PBX_ERR_WEB_PORTAL_FORBIDDEN = PBX_RESULT_DECLARE_ERROR( 106 );
        public readonly static int PBX_ERR_WEB_PORTAL_NOT_FOUND = PBX_RESULT_DECLARE_ERROR( 107 );
        public readonly static int PBX_ERR_WEB_PORTAL_CONFLICT = PBX_RESULT_DECLARE_ERROR( 108 );
        public readonly static int PBX_ERR_WEB_PORTAL_SERVICE_UNAVAILABLE = PBX_RESULT_DECLARE_ERROR( 109 );
        public readonly static int PBX_ERR_WEB_PORTAL_ACCOUNT_ALREADY_EXISTS = PBX_RESULT_DECLARE_ERROR( 110 );
        public readonly static int PBX_ERR_WEB_PORTAL_SOCIAL_SERVICE_BAD_RESPONSE = PBX_RESULT_DECLARE_ERROR( 111 );
        
        /// <summary>
        /// The button attribute belongs to the field, not to the number, so finding it from a code
        /// value means reflecting over the fields and matching their values.
        /// </summary>
        [MessageErrorButton("btnContinue")]
        public readonly static int PBX_ERR_WEB_PORTAL_SOCIAL_UNCONFIRMED_ACCOUNT = PBX_RESULT_DECLARE_ERROR( 112 );

        [MessageErrorButton("btnContinue")]
        public readonly static int PBX_ERR_WEB_PORTAL_SOCIAL_CONFIRM_EMAIL_SENT = PBX_RESULT_DECLARE_ERROR( 113 );

        public readonly static int PBX_ERR_WEB_PORTAL_SOCIAL_PROHIBITED_FOR_BA = PBX_RESULT_DECLARE_ERROR( 114 );
        public readonly static int PBX_ERR_WEB_PORTAL_SOCIAL_NO_EMAIL = PBX_RESULT_DECLARE_ERROR( 115 );
        public readonly static int PBX_ERR_WEB_PORTAL_SOCIAL_APP_DENIED = PBX_RESULT_DECLARE_ERROR( 116 );
        public readonly static int PBX_ERR_WEB_PORTAL_SOCIAL_SERVICE_UNAVAILABLE = PBX_RESULT_DECLARE_ERROR( 117 );
        public readonly static int PBX_ERR_WEB_PORTAL_INVALID_LOGIN_OR_PASSWORD = PBX_RESULT_DECLARE_ERROR( 118 );
        public readonly static int PBX_ERR_WEB_PORTAL_ACCOUNT_DISABLED = PBX_RESULT_DECLARE_ERROR( 119 );
        public readonly static int PBX_ERR_WEB_PORTAL_UNCOMPLETED_CONSENT_TO_CREATE_ACCOUNT = PBX_RESULT_DECLARE_ERROR( 120 );
        public readonly static int PBX_ERR_WEB_PORTAL_CONSENT_BOUND_TO_ANOTHER_ACCOUNT = PBX_RESULT_DECLARE_ERROR( 121 );



        /// <summary>
        /// License errors from the web portal use raw 201 to 227, stored as -201 to -227.
        /// </summary>
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_UNREGISTERED = PBX_RESULT_DECLARE_ERROR( 201 );
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_BLACKLISTED = PBX_RESULT_DECLARE_ERROR( 202 );
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_ALREADY_OCCUPIED = PBX_RESULT_DECLARE_ERROR( 203 );
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_EXPIRED = PBX_RESULT_DECLARE_ERROR( 204 );
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_HOST_IS_NOT_ACTIVATED = PBX_RESULT_DECLARE_ERROR( 205 );
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_HOST_USED_ANOTHER_LICENSE = PBX_RESULT_DECLARE_ERROR( 206 );
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_COMMON_ERROR = PBX_RESULT_DECLARE_ERROR( 207 );
        /// <summary>
        /// This field carries three MessageErrorButton keys, more than any other field here.
        /// </summary>
        [MessageErrorButton("btnBuyLicense")]
        [MessageErrorButton("btnActivate")]
        [MessageErrorButton("btnCancel")]
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_LIMIT_REACHED_CONSUMER = PBX_RESULT_DECLARE_ERROR( 208 );
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_INVALID_KEY = PBX_RESULT_DECLARE_ERROR( 209 );
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_ALREADY_REGISTERED_HERE = PBX_RESULT_DECLARE_ERROR( 210 );
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_ALREADY_REGISTERED = PBX_RESULT_DECLARE_ERROR( 211 );
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_FOR_PERSONAL_ACCOUNT_ONLY = PBX_RESULT_DECLARE_ERROR(212);
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_FOR_BUSINESS_ACCOUNT_ONLY = PBX_RESULT_DECLARE_ERROR(213);
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_LIMIT_REACHED_BUSINESS = PBX_RESULT_DECLARE_ERROR(214);
        [MessageErrorButton("btnBuyLicense")]
        [MessageErrorButton("btnActivate")]
        public readonly static int PBX_ERR_WEB_PORTAL_HOSTS_POOL_EXCEEDED = PBX_RESULT_DECLARE_ERROR(215);
        public readonly static int PBX_ERR_WEB_PORTAL_TOO_SHORT_PASSWORD = PBX_RESULT_DECLARE_ERROR(216);
        public readonly static int PBX_ERR_WEB_PORTAL_TOO_LONG_PASSWORD = PBX_RESULT_DECLARE_ERROR(217);
        public readonly static int PBX_ERR_WEB_PORTAL_INVALID_PASSWORD = PBX_RESULT_DECLARE_ERROR(218);
        public readonly static int PBX_ERR_WEB_PORTAL_INVALID_EMAIL = PBX_RESULT_DECLARE_ERROR(219);

        public readonly static int PBX_ERR_WEB_PORTAL_LIC_SUBSCR_UUID_IS_WRONG = PBX_RESULT_DECLARE_ERROR(220);
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_WRONG_PRODUCT_TO_ACTIVATE = PBX_RESULT_DECLARE_ERROR(221);
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_WAS_DEACTIVATED = PBX_RESULT_DECLARE_ERROR(222);
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_WRONG_PRODUCT_VERSION_TO_ACTIVATE = PBX_RESULT_DECLARE_ERROR( 223 );
        public readonly static int PBX_ERR_WEB_PORTAL_LIC_WRONG_LICENSE_OWNER_TO_ACTIVATE_FORCIBLY = PBX_RESULT_DECLARE_ERROR( 224 );
        public readonly static int PBX_ERR_WEB_PORTAL_UNAUTHORIZED_WITH_LICENSE_KEY = PBX_RESULT_DECLARE_ERROR( 225 );

        public readonly static int PBX_ERR_WEB_PORTAL_WRONG_KEY_FOR_BETA_BUILD = PBX_RESULT_DECLARE_ERROR( 226 );
        public readonly static int PBX_ERR_WEB_PORTAL_BETA_KEY_FOR_NOT_BETA_BUILD = PBX_RESULT_DECLARE_ERROR( 227 );


        /// <summary>
        /// Storage and signature failures take raw 301 to 303.
        /// </summary>
        public readonly static int PBX_ERR_STORAGE_SAVE_ERROR = PBX_RESULT_DECLARE_ERROR( 301 );
        public readonly static int PBX_ERR_LIC_SIGNATURE_CHECK_FAILED = PBX_RESULT_DECLARE_ERROR( 302 );
        public readonly static int PBX_ERR_NEED_PDB_LICENSE_CHECK = PBX_RESULT_DECLARE_ERROR( 303 );
        



        /// <summary>
        /// Locally detected license faults take raw 401 to 406, so they are -401 to -406; the sign
        /// alone can't separate them from portal errors, only the range can.
        /// </summary>
        public readonly static int PBX_ERR_LICENSE_NOT_VALID = PBX_RESULT_DECLARE_ERROR( 401 );
        public readonly static int PBX_ERR_LICENSE_WITH_WRONG_HWID = PBX_RESULT_DECLARE_ERROR( 402 );
        public readonly static int PBX_ERR_LICENSE_WITH_WRONG_PRODUCT_ID = PBX_RESULT_DECLARE_ERROR( 403 );
        public readonly static int PBX_ERR_LICENSE_WITH_WRONG_VERSION = PBX_RESULT_DECLARE_ERROR( 404 );

        public readonly static int PBX_ERR_LICENSE_WRONG_KEY_FOR_BETA_BUILD = PBX_RESULT_DECLARE_ERROR( 405 );
        public readonly static int PBX_ERR_LICENSE_BETA_KEY_FOR_NOT_BETA_BUILD = PBX_RESULT_DECLARE_ERROR( 406 );



        /// <summary>
        /// Test codes are -500 and -501; the second carries two button keys.
        /// </summary>
        public readonly static int PBX_ERR_TEST_ERROR_CODE = PBX_RESULT_DECLARE_ERROR( 500 );

        [MessageErrorButton("btnTestOption0")]
        [MessageErrorButton("btnTestOption1")]
        public readonly static int PBX_ERR_TEST_ERROR_CODE_2 = PBX_RESULT_DECLARE_ERROR(501);


        /// <summary>
        /// API-level errors take raw 600 to 605, the highest group, giving -600 to -605.
        /// </summary>
        public readonly static int PBX_ERR_API_INVALID_HANDLE = PBX_RESULT_DECLARE_ERROR( 600 );
        public readonly static int PBX_ERR_API_INVALID_ARG = PBX_RESULT_DECLARE_ERROR( 601 );
        public readonly static int PBX_ERR_API_BUFFER_OVERRUN = PBX_RESULT_DECLARE_ERROR( 602 );
        public readonly static int PBX_ERR_API_OUT_OF_MEMORY = PBX_RESULT_DECLARE_ERROR( 603 );
        public readonly static int PBX_ERR_API_NO_DATA = PBX_RESULT_DECLARE_ERROR( 604 );
        public readonly static int PBX_ERR_API_NO_INITED = PBX_RESULT_DECLARE_ERROR( 605 );


        /// <summary>
        /// Negates the raw number, so 118 gives -118; passing 0 returns 0, the same value as
        /// PBX_ERR_SUCCESS, so an error needs a positive raw number to stay distinguishable.
        /// </summary>
        public static int PBX_RESULT_DECLARE_ERROR( int value )
        {
            return -value;
        }

        /// <summary>
        /// Returns the raw number unchanged, so a success code is non-negative only when given a
        /// non-negative number; 4 stays 4.
        /// </summary>
        public static int PBX_RESULT_DECLARE_SUCCESS( int value )
        {
            return value;
        }
    }
}
