using System.Web;

namespace ToolboxCommon.License
{
    /// <summary>
    /// Shared table of numeric result codes: zero and positive values mean success, negative values
    /// mean an error. Each group takes its own hundred (1xx portal, 2xx portal licensing, 3xx
    /// storage, 4xx licence checks, 5xx tests, 6xx API), so a new code belongs in its group's range
    /// and must not reuse a number already taken.
    /// </summary>
    public class ErrorCodes
    {
        /// <summary>
        /// Negates the given number, so a code declared as 101 is stored as -101. Callers can then
        /// test any result with "&lt; 0" for failure. Passing 0 returns 0, which would read as
        /// success.
        /// </summary>
        public static int PBX_RESULT_DECLARE_ERROR(int value) { return -(value); }
        /// <summary>
        /// Returns the number unchanged, so success codes keep their declared value (0 stays 0, 4
        /// stays 4).
        /// </summary>
        public static int PBX_RESULT_DECLARE_SUCCESS(int value) { return value; }


        /*
         * Основные
         */
        public static readonly int PBX_ERR_SUCCESS = PBX_RESULT_DECLARE_SUCCESS(0);
        /// <summary>
        /// Generic failure, stored as -1.
        /// </summary>
        public static readonly int PBX_ERR_FAILURE = PBX_RESULT_DECLARE_ERROR(1);
        public static readonly int PBX_ERR_UNEXPECTED = PBX_RESULT_DECLARE_ERROR(2);
        public static readonly int PBX_ERR_UNIMPLEMENTED = PBX_RESULT_DECLARE_ERROR(3);
        /// <summary>
        /// Declared as a success with value 4, although the name describes a missing file. A result
        /// of 4 still passes a "&gt;= 0" success test, so the missing file is not treated as an
        /// error.
        /// </summary>
        public static readonly int PBX_SUC_PDKEYCHAIN_FILE_NOT_FOUND = PBX_RESULT_DECLARE_SUCCESS(4);

        /* ======================================= */

        /*
         * Ошибки связанные с клиентским WEB порталом
         */

        public static readonly int PBX_ERR_WEB_PORTAL_CONNECT_ERROR = PBX_RESULT_DECLARE_ERROR(101); //отсутствует подключение к интернету
        /// <summary>
        /// Catch-all for portal errors that have no more specific code in this range.
        /// </summary>
        public static readonly int PBX_ERR_WEB_PORTAL_COMMON = PBX_RESULT_DECLARE_ERROR(102); //общая ошибка
        public static readonly int PBX_ERR_WEB_PORTAL_UNEXPECTED = PBX_RESULT_DECLARE_ERROR(103); //Сервер API недоступен
        // ожидается на портале соответствующая страница с ошибкой
        public static readonly int PBX_ERR_WEB_PORTAL_UNAUTHORIZED = PBX_RESULT_DECLARE_ERROR(104);
        public static readonly int PBX_ERR_WEB_PORTAL_BAD_REQUEST = PBX_RESULT_DECLARE_ERROR(105);
        public static readonly int PBX_ERR_WEB_PORTAL_FORBIDDEN = PBX_RESULT_DECLARE_ERROR(106);
        public static readonly int PBX_ERR_WEB_PORTAL_NOT_FOUND = PBX_RESULT_DECLARE_ERROR(107);
        public static readonly int PBX_ERR_WEB_PORTAL_CONFLICT = PBX_RESULT_DECLARE_ERROR(108);
        public static readonly int PBX_ERR_WEB_PORTAL_SERVICE_UNAVAILABLE = PBX_RESULT_DECLARE_ERROR(109);
        public static readonly int PBX_ERR_WEB_PORTAL_ACCOUNT_ALREADY_EXISTS = PBX_RESULT_DECLARE_ERROR(110);

        // Social Accounts error codes has been seaprated from the above common error codes,
        // due to the above error codes related to entire API text response and only one text byte may be returned from the entire API text answer.
        public static readonly int PBX_ERR_WEB_PORTAL_SOCIAL_SERVICE_BAD_RESPONSE = PBX_RESULT_DECLARE_ERROR(111);

        /// <summary>
        /// The MessageErrorButton attributes list the button names that the error dialog offers for
        /// this code. The names are strings, so they must match the dialog's button names exactly.
        /// </summary>
        [MessageErrorButton("btnContinue")]
        public static readonly int PBX_ERR_WEB_PORTAL_SOCIAL_UNCONFIRMED_ACCOUNT = PBX_RESULT_DECLARE_ERROR(112);
        [MessageErrorButton("btnContinue")]
        public static readonly int PBX_ERR_WEB_PORTAL_SOCIAL_CONFIRM_EMAIL_SENT = PBX_RESULT_DECLARE_ERROR(113);
        public static readonly int PBX_ERR_WEB_PORTAL_SOCIAL_PROHIBITED_FOR_BA = PBX_RESULT_DECLARE_ERROR(114);
        public static readonly int PBX_ERR_WEB_PORTAL_SOCIAL_NO_EMAIL = PBX_RESULT_DECLARE_ERROR(115);
        public static readonly int PBX_ERR_WEB_PORTAL_SOCIAL_APP_DENIED = PBX_RESULT_DECLARE_ERROR(116);
        public static readonly int PBX_ERR_WEB_PORTAL_SOCIAL_SERVICE_UNAVAILABLE = PBX_RESULT_DECLARE_ERROR(117);

        public static readonly int PBX_ERR_WEB_PORTAL_INVALID_LOGIN_OR_PASSWORD = PBX_RESULT_DECLARE_ERROR(118);
        public static readonly int PBX_ERR_WEB_PORTAL_ACCOUNT_DISABLED = PBX_RESULT_DECLARE_ERROR(119);

        public static readonly int PBX_ERR_WEB_PORTAL_UNCOMPLETED_CONSENT_TO_CREATE_ACCOUNT = PBX_RESULT_DECLARE_ERROR(120);
        public static readonly int PBX_ERR_WEB_PORTAL_CONSENT_BOUND_TO_ANOTHER_ACCOUNT = PBX_RESULT_DECLARE_ERROR(121);

        // Referral codes error codes
        public static readonly int PBX_ERR_WEB_PORTAL_REF_WRONG_PROGRAM_ID = PBX_RESULT_DECLARE_ERROR(122);
        /// <summary>
        /// HWID stays as written; these referral codes fill 122 to 128, directly after the account
        /// codes.
        /// </summary>
        public static readonly int PBX_ERR_WEB_PORTAL_REF_HWID_NOT_FOUND = PBX_RESULT_DECLARE_ERROR(123);
        public static readonly int PBX_ERR_WEB_PORTAL_REF_PROGRAM_IS_NOT_ACTIVE = PBX_RESULT_DECLARE_ERROR(124);
        public static readonly int PBX_ERR_WEB_PORTAL_REF_CODE_IS_UNKNOWN = PBX_RESULT_DECLARE_ERROR(125);
        public static readonly int PBX_ERR_WEB_PORTAL_REF_CODE_HAS_UNSUPPORTED_OWNER = PBX_RESULT_DECLARE_ERROR(126);
        public static readonly int PBX_ERR_WEB_PORTAL_REF_HWID_ALREADY_REGISTERED = PBX_RESULT_DECLARE_ERROR(127);
        public static readonly int PBX_ERR_WEB_PORTAL_REF_CODE_ALREADY_USED = PBX_RESULT_DECLARE_ERROR(128);

        /* ======================================= */

        /*
         * Ошибки связанные лицензированием на портале
         */

        public static readonly int PBX_ERR_WEB_PORTAL_LIC_UNREGISTERED = PBX_RESULT_DECLARE_ERROR(201);
        public static readonly int PBX_ERR_WEB_PORTAL_LIC_BLACKLISTED = PBX_RESULT_DECLARE_ERROR(202);
        public static readonly int PBX_ERR_WEB_PORTAL_LIC_ALREADY_OCCUPIED = PBX_RESULT_DECLARE_ERROR(203);
        public static readonly int PBX_ERR_WEB_PORTAL_LIC_EXPIRED = PBX_RESULT_DECLARE_ERROR(204);
        public static readonly int PBX_ERR_WEB_PORTAL_LIC_HOST_IS_NOT_ACTIVATED = PBX_RESULT_DECLARE_ERROR(205);
        public static readonly int PBX_ERR_WEB_PORTAL_LIC_HOST_USED_ANOTHER_LICENSE = PBX_RESULT_DECLARE_ERROR(206);
        public static readonly int PBX_ERR_WEB_PORTAL_LIC_COMMON_ERROR = PBX_RESULT_DECLARE_ERROR(207);

        /// <summary>
        /// Each button gets its own attribute, and the three are listed in the order buy, cancel,
        /// activate.
        /// </summary>
        [MessageErrorButton("btnBuyLicense")]
        [MessageErrorButton("btnCancel")]    
        [MessageErrorButton("btnActivate")]
        // here we cannot possibly tell if you have deactivate any computers hence NO "btnSubscriptions"
        public static readonly int PBX_ERR_WEB_PORTAL_LIC_LIMIT_REACHED_CONSUMER = PBX_RESULT_DECLARE_ERROR(208);

        public static readonly int PBX_ERR_WEB_PORTAL_LIC_INVALID_KEY = PBX_RESULT_DECLARE_ERROR(209);

        public static readonly int PBX_ERR_WEB_PORTAL_LIC_ALREADY_REGISTERED_HERE = PBX_RESULT_DECLARE_ERROR(210);
        public static readonly int PBX_ERR_WEB_PORTAL_LIC_ALREADY_REGISTERED_ANOTHER = PBX_RESULT_DECLARE_ERROR(211);
        public static readonly int PBX_ERR_WEB_PORTAL_LIC_FOR_PERSONAL_ACCOUNT_ONLY = PBX_RESULT_DECLARE_ERROR(212);
        public static readonly int PBX_ERR_WEB_PORTAL_LIC_FOR_BUSINESS_ACCOUNT_ONLY = PBX_RESULT_DECLARE_ERROR(213);

        /// <summary>
        /// Business counterpart of 208 (consumer), but with no dialog buttons attached.
        /// </summary>
        public static readonly int PBX_ERR_WEB_PORTAL_LIC_LIMIT_REACHED_BUSINESS = PBX_RESULT_DECLARE_ERROR(214);
        

        /// <summary>
        /// The dialog for this code offers buy and activate only.
        /// </summary>
        [MessageErrorButton("btnBuyLicense")]
        [MessageErrorButton("btnActivate")]
        public static readonly int PBX_ERR_WEB_PORTAL_HOSTS_POOL_EXCEEDED = PBX_RESULT_DECLARE_ERROR(215);        // user tries to activate new host, after maximum host count (hosts pool) has been reached

        /// <summary>
        /// Password and email validation codes sit in the licensing range at 216 to 219, so their
        /// numbers do not follow the section heading.
        /// </summary>
        public static readonly int PBX_ERR_WEB_PORTAL_TOO_SHORT_PASSWORD = PBX_RESULT_DECLARE_ERROR(216);
        public static readonly int PBX_ERR_WEB_PORTAL_TOO_LONG_PASSWORD = PBX_RESULT_DECLARE_ERROR(217);
        public static readonly int PBX_ERR_WEB_PORTAL_INVALID_PASSWORD = PBX_RESULT_DECLARE_ERROR(218);
        public static readonly int PBX_ERR_WEB_PORTAL_INVALID_EMAIL = PBX_RESULT_DECLARE_ERROR(219);

        public static readonly int PBX_ERR_WEB_PORTAL_LIC_SUBSCR_UUID_IS_WRONG = PBX_RESULT_DECLARE_ERROR(220);
        public static readonly int PBX_ERR_WEB_PORTAL_LIC_WRONG_PRODUCT_TO_ACTIVATE = PBX_RESULT_DECLARE_ERROR(221);
        public static readonly int PBX_ERR_WEB_PORTAL_LIC_WAS_DEACTIVATED = PBX_RESULT_DECLARE_ERROR(222);

        public static readonly int PBX_ERR_WEB_PORTAL_LIC_WRONG_PRODUCT_VERSION_TO_ACTIVATE = PBX_RESULT_DECLARE_ERROR(223);

        // Example: a user signed in with one account tries to activate forcibly with keys licensed for another account
        public static readonly int PBX_ERR_WEB_PORTAL_LIC_WRONG_LICENSE_OWNER_TO_ACTIVATE_FORCIBLY = PBX_RESULT_DECLARE_ERROR(224);

        public static readonly int PBX_ERR_WEB_PORTAL_UNAUTHORIZED_WITH_LICENSE_KEY = PBX_RESULT_DECLARE_ERROR(225);

        // Both server and client code needed. Client code should know whether current build is a beta build or "usual" production release build.
        public static readonly int PBX_ERR_WEB_PORTAL_WRONG_KEY_FOR_BETA_BUILD = PBX_RESULT_DECLARE_ERROR(226);
        /// <summary>
        /// Counterpart of 226 and the reverse case. 405 and 406 form the same pair for local
        /// licence checks.
        /// </summary>
        public static readonly int PBX_ERR_WEB_PORTAL_BETA_KEY_FOR_NOT_BETA_BUILD = PBX_RESULT_DECLARE_ERROR(227);

        // a new error added related to host blacklisting by non-payment charges
        public static readonly int PBX_ERR_WEB_PORTAL_LIC_HOST_BLACKLISTED = PBX_RESULT_DECLARE_ERROR(228);

        /* ======================================= */

        /*
         * Ошибки доступа к приватному хранилищу (могут происходить на ОС Windows 7 - Vista при отсутствии
         * конкретных прав доступа к папке с файлами приложения. Уникальны для каждого пользователя)
         */

        public static readonly int PBX_ERR_STORAGE_SAVE_ERROR = PBX_RESULT_DECLARE_ERROR(301);
        /// <summary>
        /// Codes from 302 on sit in the storage section but describe licence signature and
        /// activation states.
        /// </summary>
        public static readonly int PBX_ERR_LIC_SIGNATURE_CHECK_FAILED = PBX_RESULT_DECLARE_ERROR(302);
        public static readonly int PBX_ERR_NEED_PDB_LICENSE_CHECK = PBX_RESULT_DECLARE_ERROR(303);
        public static readonly int PBX_ERR_AUTOACTIVATE_NO_LICENSE_FOUND = PBX_RESULT_DECLARE_ERROR(304);

        /* ======================================= */

        /*
         * Лицензии
         */

        public static readonly int PBX_ERR_LICENSE_NOT_VALID = PBX_RESULT_DECLARE_ERROR(401);
        /// <summary>
        /// The 40x codes come from local licence checks, unlike the 2xx codes, which come from the
        /// portal.
        /// </summary>
        public static readonly int PBX_ERR_LICENSE_WITH_WRONG_HWID = PBX_RESULT_DECLARE_ERROR(402);
        public static readonly int PBX_ERR_LICENSE_WITH_WRONG_PRODUCT_ID = PBX_RESULT_DECLARE_ERROR(403);
        public static readonly int PBX_ERR_LICENSE_WITH_WRONG_VERSION = PBX_RESULT_DECLARE_ERROR(404);
        // Both server and client code needed. Client code should know whether current build is a beta build or "usual" production release build.
        public static readonly int PBX_ERR_LICENSE_WRONG_KEY_FOR_BETA_BUILD = PBX_RESULT_DECLARE_ERROR(405);
        public static readonly int PBX_ERR_LICENSE_BETA_KEY_FOR_NOT_BETA_BUILD = PBX_RESULT_DECLARE_ERROR(406);

        /* ======================================= */

        /*
         * Ошибки для тестов 
         */

        public static readonly int PBX_ERR_TEST_ERROR_CODE = PBX_RESULT_DECLARE_ERROR(500);

        /// <summary>
        /// Test-only code with two placeholder buttons, kept for exercising multi-button dialogs.
        /// </summary>
        [MessageErrorButton("btnTestOption0")]
        [MessageErrorButton("btnTestOption1")]
        public static readonly int PBX_ERR_TEST_ERROR_CODE_2 = PBX_RESULT_DECLARE_ERROR(501);


        /* Ошибки связанные с использованием API */

        public static readonly int PBX_ERR_API_INVALID_HANDLE = PBX_RESULT_DECLARE_ERROR(600);
        public static readonly int PBX_ERR_API_INVALID_ARG = PBX_RESULT_DECLARE_ERROR(601);
        public static readonly int PBX_ERR_API_BUFFER_OVERRUN = PBX_RESULT_DECLARE_ERROR(602);
        public static readonly int PBX_ERR_API_OUT_OF_MEMORY = PBX_RESULT_DECLARE_ERROR(603);
        public static readonly int PBX_ERR_API_NO_DATA = PBX_RESULT_DECLARE_ERROR(604);
        public static readonly int PBX_ERR_API_NO_INITED = PBX_RESULT_DECLARE_ERROR(605);
    };
};
