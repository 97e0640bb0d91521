namespace ToolboxCommon.Properties {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class LicenseStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LicenseStrings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ToolboxCommon.Properties.LicenseStrings", typeof(LicenseStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activate.
        /// </summary>
        public static string btnActivate {
            get {
                return ResourceManager.GetString("btnActivate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Buy Now.
        /// </summary>
        public static string btnBuyLicense {
            get {
                return ResourceManager.GetString("btnBuyLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string btnCancel {
            get {
                return ResourceManager.GetString("btnCancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Continue.
        /// </summary>
        public static string btnContinue {
            get {
                return ResourceManager.GetString("btnContinue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Buy License.
        /// </summary>
        public static string btnTestOption0 {
            get {
                return ResourceManager.GetString("btnTestOption0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to I already have the license key.
        /// </summary>
        public static string btnTestOption1 {
            get {
                return ResourceManager.GetString("btnTestOption1", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Could not accept GDPR because of server error.
        /// </summary>
        public static string GDPR_ACCEPT_FALIED {
            get {
                return ResourceManager.GetString("GDPR_ACCEPT_FALIED", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Could not display GDPR because of server error.
        /// </summary>
        public static string GDPR_SHOW_FAILED {
            get {
                return ResourceManager.GetString("GDPR_SHOW_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You cannot take over the Business Account with this license, choose the Non-Business version..
        /// </summary>
        public static string licBusinessToConsumerError {
            get {
                return ResourceManager.GetString("licBusinessToConsumerError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сurrent version of Internet Explorer is too old to be used.
        ///You need to upgrade it at least to version 11..
        /// </summary>
        public static string oldIEVersion {
            get {
                return ResourceManager.GetString("oldIEVersion", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package buffer overrun, please try to update the software.
        /// </summary>
        public static string PBX_ERR_API_BUFFER_OVERRUN_L {
            get {
                return ResourceManager.GetString("PBX_ERR_API_BUFFER_OVERRUN_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Api buffer overrun.
        /// </summary>
        public static string PBX_ERR_API_BUFFER_OVERRUN_S {
            get {
                return ResourceManager.GetString("PBX_ERR_API_BUFFER_OVERRUN_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package API invalid argument, please try to update the software.
        /// </summary>
        public static string PBX_ERR_API_INVALID_ARG_L {
            get {
                return ResourceManager.GetString("PBX_ERR_API_INVALID_ARG_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Api invalid argument.
        /// </summary>
        public static string PBX_ERR_API_INVALID_ARG_S {
            get {
                return ResourceManager.GetString("PBX_ERR_API_INVALID_ARG_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package notification handle invalid, please try to update the software.
        /// </summary>
        public static string PBX_ERR_API_INVALID_HANDLE_L {
            get {
                return ResourceManager.GetString("PBX_ERR_API_INVALID_HANDLE_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Api notification handle invalid.
        /// </summary>
        public static string PBX_ERR_API_INVALID_HANDLE_S {
            get {
                return ResourceManager.GetString("PBX_ERR_API_INVALID_HANDLE_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package no data handled, please try to update the software.
        /// </summary>
        public static string PBX_ERR_API_NO_DATA_L {
            get {
                return ResourceManager.GetString("PBX_ERR_API_NO_DATA_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Api no data.
        /// </summary>
        public static string PBX_ERR_API_NO_DATA_S {
            get {
                return ResourceManager.GetString("PBX_ERR_API_NO_DATA_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package not enough memory, please try to update the software.
        /// </summary>
        public static string PBX_ERR_API_OUT_OF_MEMORY_L {
            get {
                return ResourceManager.GetString("PBX_ERR_API_OUT_OF_MEMORY_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Api out of memory.
        /// </summary>
        public static string PBX_ERR_API_OUT_OF_MEMORY_S {
            get {
                return ResourceManager.GetString("PBX_ERR_API_OUT_OF_MEMORY_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package failure, please try to update the software.
        /// </summary>
        public static string PBX_ERR_FAILURE_L {
            get {
                return ResourceManager.GetString("PBX_ERR_FAILURE_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Failure.
        /// </summary>
        public static string PBX_ERR_FAILURE_S {
            get {
                return ResourceManager.GetString("PBX_ERR_FAILURE_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package license signature check failed, please try to update the software.
        /// </summary>
        public static string PBX_ERR_LIC_SIGNATURE_CHECK_FAILED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_LIC_SIGNATURE_CHECK_FAILED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to License signature check failed.
        /// </summary>
        public static string PBX_ERR_LIC_SIGNATURE_CHECK_FAILED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_LIC_SIGNATURE_CHECK_FAILED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package download beta version, please try to update the software.
        /// </summary>
        public static string PBX_ERR_LICENSE_BETA_KEY_FOR_NOT_BETA_BUILD_L {
            get {
                return ResourceManager.GetString("PBX_ERR_LICENSE_BETA_KEY_FOR_NOT_BETA_BUILD_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Download beta version.
        /// </summary>
        public static string PBX_ERR_LICENSE_BETA_KEY_FOR_NOT_BETA_BUILD_S {
            get {
                return ResourceManager.GetString("PBX_ERR_LICENSE_BETA_KEY_FOR_NOT_BETA_BUILD_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package license not valid, please try to update the software.
        /// </summary>
        public static string PBX_ERR_LICENSE_NOT_VALID_L {
            get {
                return ResourceManager.GetString("PBX_ERR_LICENSE_NOT_VALID_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to License not valid.
        /// </summary>
        public static string PBX_ERR_LICENSE_NOT_VALID_S {
            get {
                return ResourceManager.GetString("PBX_ERR_LICENSE_NOT_VALID_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package license with wrong hardware ID, please try to update the software.
        /// </summary>
        public static string PBX_ERR_LICENSE_WITH_WRONG_HWID_L {
            get {
                return ResourceManager.GetString("PBX_ERR_LICENSE_WITH_WRONG_HWID_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to License with wrong hardware ID.
        /// </summary>
        public static string PBX_ERR_LICENSE_WITH_WRONG_HWID_S {
            get {
                return ResourceManager.GetString("PBX_ERR_LICENSE_WITH_WRONG_HWID_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package wrong product ID, please try to update the software.
        /// </summary>
        public static string PBX_ERR_LICENSE_WITH_WRONG_PRODUCT_ID_L {
            get {
                return ResourceManager.GetString("PBX_ERR_LICENSE_WITH_WRONG_PRODUCT_ID_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to License with wrong product ID.
        /// </summary>
        public static string PBX_ERR_LICENSE_WITH_WRONG_PRODUCT_ID_S {
            get {
                return ResourceManager.GetString("PBX_ERR_LICENSE_WITH_WRONG_PRODUCT_ID_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package download beta version, please try to update the software.
        /// </summary>
        public static string PBX_ERR_LICENSE_WRONG_KEY_FOR_BETA_BUILD_L {
            get {
                return ResourceManager.GetString("PBX_ERR_LICENSE_WRONG_KEY_FOR_BETA_BUILD_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Also download beta version.
        /// </summary>
        public static string PBX_ERR_LICENSE_WRONG_KEY_FOR_BETA_BUILD_S {
            get {
                return ResourceManager.GetString("PBX_ERR_LICENSE_WRONG_KEY_FOR_BETA_BUILD_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package need download PDB license check, your PC needs to be connected to the Internet, please try to update the software.
        /// </summary>
        public static string PBX_ERR_NEED_PDB_LICENSE_CHECK_L {
            get {
                return ResourceManager.GetString("PBX_ERR_NEED_PDB_LICENSE_CHECK_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Need PDB license check.
        /// </summary>
        public static string PBX_ERR_NEED_PDB_LICENSE_CHECK_S {
            get {
                return ResourceManager.GetString("PBX_ERR_NEED_PDB_LICENSE_CHECK_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package storage save error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_STORAGE_SAVE_ERROR_L {
            get {
                return ResourceManager.GetString("PBX_ERR_STORAGE_SAVE_ERROR_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Storage save error.
        /// </summary>
        public static string PBX_ERR_STORAGE_SAVE_ERROR_S {
            get {
                return ResourceManager.GetString("PBX_ERR_STORAGE_SAVE_ERROR_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package success, please try to update the software.
        /// </summary>
        public static string PBX_ERR_SUCCESS_L {
            get {
                return ResourceManager.GetString("PBX_ERR_SUCCESS_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Success.
        /// </summary>
        public static string PBX_ERR_SUCCESS_S {
            get {
                return ResourceManager.GetString("PBX_ERR_SUCCESS_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package test error code 2, please try to update the software.
        /// </summary>
        public static string PBX_ERR_TEST_ERROR_CODE_2_L {
            get {
                return ResourceManager.GetString("PBX_ERR_TEST_ERROR_CODE_2_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Test error code 2.
        /// </summary>
        public static string PBX_ERR_TEST_ERROR_CODE_2_S {
            get {
                return ResourceManager.GetString("PBX_ERR_TEST_ERROR_CODE_2_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package test error code, please try to update the software.
        /// </summary>
        public static string PBX_ERR_TEST_ERROR_CODE_L {
            get {
                return ResourceManager.GetString("PBX_ERR_TEST_ERROR_CODE_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Test error code.
        /// </summary>
        public static string PBX_ERR_TEST_ERROR_CODE_S {
            get {
                return ResourceManager.GetString("PBX_ERR_TEST_ERROR_CODE_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package face unexpected, please try to update the software.
        /// </summary>
        public static string PBX_ERR_UNEXPECTED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_UNEXPECTED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Unexpected.
        /// </summary>
        public static string PBX_ERR_UNEXPECTED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_UNEXPECTED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package error unimplemented, please try to update the software.
        /// </summary>
        public static string PBX_ERR_UNIMPLEMENTED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_UNIMPLEMENTED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Unimplemented.
        /// </summary>
        public static string PBX_ERR_UNIMPLEMENTED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_UNIMPLEMENTED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to An account with this email already exists..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_ACCOUNT_ALREADY_EXISTS_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_ACCOUNT_ALREADY_EXISTS_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to User with this email already exists.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_ACCOUNT_ALREADY_EXISTS_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_ACCOUNT_ALREADY_EXISTS_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Account disabled.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_ACCOUNT_DISABLED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_ACCOUNT_DISABLED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This license cannot be reused..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_ACCOUNT_DISABLED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_ACCOUNT_DISABLED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Bad request.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_BAD_REQUEST_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_BAD_REQUEST_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package bad request error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_BAD_REQUEST_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_BAD_REQUEST_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Got the beta key for not beta build.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_BETA_KEY_FOR_NOT_BETA_BUILD_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_BETA_KEY_FOR_NOT_BETA_BUILD_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package got the beta key for not beta build, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_BETA_KEY_FOR_NOT_BETA_BUILD_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_BETA_KEY_FOR_NOT_BETA_BUILD_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Error..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_COMMON_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_COMMON_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package common error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_COMMON_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_COMMON_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Wrong activation method..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_CONFLICT_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_CONFLICT_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package conflict error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_CONFLICT_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_CONFLICT_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Connection failed.
        ///Please check your internet connection..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_CONNECT_ERROR_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_CONNECT_ERROR_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Connection failed.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_CONNECT_ERROR_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_CONNECT_ERROR_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to The Apple ID is already bound to another account..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_CONSENT_BOUND_TO_ANOTHER_ACCOUNT_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_CONSENT_BOUND_TO_ANOTHER_ACCOUNT_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package consent already bound to another account error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_CONSENT_BOUND_TO_ANOTHER_ACCOUNT_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_CONSENT_BOUND_TO_ANOTHER_ACCOUNT_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Invalid security token..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_FORBIDDEN_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_FORBIDDEN_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Invalid session or csrf token.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_FORBIDDEN_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_FORBIDDEN_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to You’ve used all 3 seats that are included in your license..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_HOSTS_POOL_EXCEEDED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_HOSTS_POOL_EXCEEDED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Seats used out..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_HOSTS_POOL_EXCEEDED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_HOSTS_POOL_EXCEEDED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Email address entered in an invalid format..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_INVALID_EMAIL_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_INVALID_EMAIL_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package invalid email error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_INVALID_EMAIL_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_INVALID_EMAIL_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to User not found or password is incorrect..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_INVALID_LOGIN_OR_PASSWORD_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_INVALID_LOGIN_OR_PASSWORD_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Invalid login or password.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_INVALID_LOGIN_OR_PASSWORD_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_INVALID_LOGIN_OR_PASSWORD_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Incorrect password..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_INVALID_PASSWORD_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_INVALID_PASSWORD_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package invalid password error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_INVALID_PASSWORD_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_INVALID_PASSWORD_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This license can only be used on one computer. You can use your license key upon receipt or use another source..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_ALREADY_OCCUPIED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_ALREADY_OCCUPIED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package license already occupied error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_ALREADY_OCCUPIED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_ALREADY_OCCUPIED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to The license was activated previously and used on another computer. You can log into your account and take the license away from a different computer you had used before..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_ALREADY_REGISTERED_ANOTHER_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_ALREADY_REGISTERED_ANOTHER_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package license already registered another error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_ALREADY_REGISTERED_ANOTHER_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_ALREADY_REGISTERED_ANOTHER_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to The license was previously used here, but then - deactivated. You can log into your account and use or deactivate the license key on our website..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_ALREADY_REGISTERED_HERE_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_ALREADY_REGISTERED_HERE_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package license already registered here error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_ALREADY_REGISTERED_HERE_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_ALREADY_REGISTERED_HERE_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This license is blacklisted..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_BLACKLISTED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_BLACKLISTED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to License blacklisted.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_BLACKLISTED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_BLACKLISTED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to License common error..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_COMMON_ERROR_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_COMMON_ERROR_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package license common error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_COMMON_ERROR_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_COMMON_ERROR_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This license expired..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_EXPIRED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_EXPIRED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to License expired.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_EXPIRED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_EXPIRED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to The provided license is for the Business Account only. Please log in to the Business Account section and add the license to the account. You can skip the Registration stage..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_FOR_BUSINESS_ACCOUNT_ONLY_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_FOR_BUSINESS_ACCOUNT_ONLY_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package license for Business Account only error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_FOR_BUSINESS_ACCOUNT_ONLY_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_FOR_BUSINESS_ACCOUNT_ONLY_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Sorry, the license provided is reserved for the Individual Account only. Please log in to your account and take the license away..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_FOR_PERSONAL_ACCOUNT_ONLY_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_FOR_PERSONAL_ACCOUNT_ONLY_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to License for Personal Account only.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_FOR_PERSONAL_ACCOUNT_ONLY_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_FOR_PERSONAL_ACCOUNT_ONLY_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to License on host blacklisted..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_HOST_BLACKLISTED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_HOST_BLACKLISTED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to License on host blacklisted error.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_HOST_BLACKLISTED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_HOST_BLACKLISTED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Host not activated.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_HOST_IS_NOT_ACTIVATED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_HOST_IS_NOT_ACTIVATED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package license on host is not activated error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_HOST_IS_NOT_ACTIVATED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_HOST_IS_NOT_ACTIVATED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to License key already occupied..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_HOST_USED_ANOTHER_LICENSE_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_HOST_USED_ANOTHER_LICENSE_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to License key already occupied error.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_HOST_USED_ANOTHER_LICENSE_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_HOST_USED_ANOTHER_LICENSE_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Invalid license key..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_INVALID_KEY_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_INVALID_KEY_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package license invalid key error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_INVALID_KEY_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_INVALID_KEY_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to You’ve used all 5 seats that are included in your license. Go to your account, remove any unnecessary activations and try again..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_LIMIT_REACHED_BUSINESS_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_LIMIT_REACHED_BUSINESS_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Seats used out.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_LIMIT_REACHED_BUSINESS_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_LIMIT_REACHED_BUSINESS_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This license can only be used on one computer. You can use your license key upon receipt or use another source..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_LIMIT_REACHED_CONSUMER_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_LIMIT_REACHED_CONSUMER_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package license limit reached for consumer error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_LIMIT_REACHED_CONSUMER_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_LIMIT_REACHED_CONSUMER_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This license uuid of subscribtion is wrong..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_SUBSCR_UUID_IS_WRONG_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_SUBSCR_UUID_IS_WRONG_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Higher or lower seats count..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_SUBSCR_UUID_IS_WRONG_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_SUBSCR_UUID_IS_WRONG_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to License is not registered..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_UNREGISTERED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_UNREGISTERED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to License unregistered.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_UNREGISTERED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_UNREGISTERED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This license was deactivated..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_WAS_DEACTIVATED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_WAS_DEACTIVATED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to License deactivated.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_WAS_DEACTIVATED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_WAS_DEACTIVATED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Only Apple IDs used to purchase the license can take over such licenses..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_WRONG_LICENSE_OWNER_TO_ACTIVATE_FORCIBLY_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_WRONG_LICENSE_OWNER_TO_ACTIVATE_FORCIBLY_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Wrong user to activation license forcibly.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_WRONG_LICENSE_OWNER_TO_ACTIVATE_FORCIBLY_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_WRONG_LICENSE_OWNER_TO_ACTIVATE_FORCIBLY_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to A PDFXChange Viewer license key cannot be applied to the PDFXChange Editor software..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_WRONG_PRODUCT_TO_ACTIVATE_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_WRONG_PRODUCT_TO_ACTIVATE_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Wrong product to activate license.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_WRONG_PRODUCT_TO_ACTIVATE_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_WRONG_PRODUCT_TO_ACTIVATE_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Please download and install the latest version of the software..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_WRONG_PRODUCT_VERSION_TO_ACTIVATE_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_WRONG_PRODUCT_VERSION_TO_ACTIVATE_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to The license key is outdated for your current build.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_LIC_WRONG_PRODUCT_VERSION_TO_ACTIVATE_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_LIC_WRONG_PRODUCT_VERSION_TO_ACTIVATE_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Not found..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_NOT_FOUND_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_NOT_FOUND_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package not found error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_NOT_FOUND_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_NOT_FOUND_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This referral code has already been used at least once and cannot be used again..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_REF_CODE_ALREADY_USED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_REF_CODE_ALREADY_USED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package ref code already used error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_REF_CODE_ALREADY_USED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_REF_CODE_ALREADY_USED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This referral code has unsupported owner..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_REF_CODE_HAS_UNSUPPORTED_OWNER_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_REF_CODE_HAS_UNSUPPORTED_OWNER_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package ref code unsupported owner error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_REF_CODE_HAS_UNSUPPORTED_OWNER_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_REF_CODE_HAS_UNSUPPORTED_OWNER_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This referral code is not accepted in our system..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_REF_CODE_IS_UNKNOWN_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_REF_CODE_IS_UNKNOWN_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package ref code unknown error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_REF_CODE_IS_UNKNOWN_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_REF_CODE_IS_UNKNOWN_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This HostID is already registered..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_REF_HWID_ALREADY_REGISTERED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_REF_HWID_ALREADY_REGISTERED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package HWID already registered error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_REF_HWID_ALREADY_REGISTERED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_REF_HWID_ALREADY_REGISTERED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Machine ID not found.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_REF_HWID_NOT_FOUND_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_REF_HWID_NOT_FOUND_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to HWID not found.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_REF_HWID_NOT_FOUND_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_REF_HWID_NOT_FOUND_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChanged software package program not found error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_REF_PROGRAM_IS_NOT_ACTIVE_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_REF_PROGRAM_IS_NOT_ACTIVE_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Program not found error.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_REF_PROGRAM_IS_NOT_ACTIVE_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_REF_PROGRAM_IS_NOT_ACTIVE_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChanged software package wrong program ID error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_REF_WRONG_PROGRAM_ID_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_REF_WRONG_PROGRAM_ID_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Wrong program ID error.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_REF_WRONG_PROGRAM_ID_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_REF_WRONG_PROGRAM_ID_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Service unavailable..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_SERVICE_UNAVAILABLE_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_SERVICE_UNAVAILABLE_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package service unavailable error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_SERVICE_UNAVAILABLE_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_SERVICE_UNAVAILABLE_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Access denied..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_SOCIAL_APP_DENIED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_SOCIAL_APP_DENIED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Access denied.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_SOCIAL_APP_DENIED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_SOCIAL_APP_DENIED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Account linked into our system. To confirm your account please follow a link into the link sent to the email..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_SOCIAL_CONFIRM_EMAIL_SENT_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_SOCIAL_CONFIRM_EMAIL_SENT_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to E-mail confirmation required.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_SOCIAL_CONFIRM_EMAIL_SENT_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_SOCIAL_CONFIRM_EMAIL_SENT_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Service does not provide an email address..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_SOCIAL_NO_EMAIL_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_SOCIAL_NO_EMAIL_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Service returned no email address.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_SOCIAL_NO_EMAIL_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_SOCIAL_NO_EMAIL_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Social authorization prohibited for Business Account..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_SOCIAL_PROHIBITED_FOR_BA_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_SOCIAL_PROHIBITED_FOR_BA_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Social authorization prohibited for Business Account.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_SOCIAL_PROHIBITED_FOR_BA_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_SOCIAL_PROHIBITED_FOR_BA_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Service responds incorrectly..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_SOCIAL_SERVICE_BAD_RESPONSE_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_SOCIAL_SERVICE_BAD_RESPONSE_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package service bad response, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_SOCIAL_SERVICE_BAD_RESPONSE_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_SOCIAL_SERVICE_BAD_RESPONSE_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Service unavailable..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_SOCIAL_SERVICE_UNAVAILABLE_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_SOCIAL_SERVICE_UNAVAILABLE_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package service unavailable error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_SOCIAL_SERVICE_UNAVAILABLE_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_SOCIAL_SERVICE_UNAVAILABLE_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Email unconfirmed..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_SOCIAL_UNCONFIRMED_ACCOUNT_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_SOCIAL_UNCONFIRMED_ACCOUNT_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to GMail account is not verified.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_SOCIAL_UNCONFIRMED_ACCOUNT_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_SOCIAL_UNCONFIRMED_ACCOUNT_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to The password is too long. Try to use a different password..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_TOO_LONG_PASSWORD_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_TOO_LONG_PASSWORD_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package too long password error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_TOO_LONG_PASSWORD_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_TOO_LONG_PASSWORD_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to The password is too short. This statement is 6 characters in length..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_TOO_SHORT_PASSWORD_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_TOO_SHORT_PASSWORD_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Too short password.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_TOO_SHORT_PASSWORD_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_TOO_SHORT_PASSWORD_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Unauthorized.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_UNAUTHORIZED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_UNAUTHORIZED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package unauthorized error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_UNAUTHORIZED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_UNAUTHORIZED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Incorrect License Key..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_UNAUTHORIZED_WITH_LICENSE_KEY_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_UNAUTHORIZED_WITH_LICENSE_KEY_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Unauthorized with license key.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_UNAUTHORIZED_WITH_LICENSE_KEY_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_UNAUTHORIZED_WITH_LICENSE_KEY_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to The process of account creation didn not finished correctly.
        ///Please create the account once more..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_UNCOMPLETED_CONSENT_TO_CREATE_ACCOUNT_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_UNCOMPLETED_CONSENT_TO_CREATE_ACCOUNT_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Account not created. Try again..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_UNCOMPLETED_CONSENT_TO_CREATE_ACCOUNT_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_UNCOMPLETED_CONSENT_TO_CREATE_ACCOUNT_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Unexpected error..
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_UNEXPECTED_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_UNEXPECTED_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package unexpected error, please try to update the software.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_UNEXPECTED_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_UNEXPECTED_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Beta key used on stable build.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_WRONG_KEY_FOR_BETA_BUILD_L {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_WRONG_KEY_FOR_BETA_BUILD_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Wrong key for beta build error.
        /// </summary>
        public static string PBX_ERR_WEB_PORTAL_WRONG_KEY_FOR_BETA_BUILD_S {
            get {
                return ResourceManager.GetString("PBX_ERR_WEB_PORTAL_WRONG_KEY_FOR_BETA_BUILD_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your PDFXChange software package key chain file not found error, please try to update the software.
        /// </summary>
        public static string PBX_SUC_PDKEYCHAIN_FILE_NOT_FOUND_L {
            get {
                return ResourceManager.GetString("PBX_SUC_PDKEYCHAIN_FILE_NOT_FOUND_L", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Key chain file not found error.
        /// </summary>
        public static string PBX_SUC_PDKEYCHAIN_FILE_NOT_FOUND_S {
            get {
                return ResourceManager.GetString("PBX_SUC_PDKEYCHAIN_FILE_NOT_FOUND_S", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Your Apple ID blocked full access to email..
        /// </summary>
        public static string siwaAccessDenied {
            get {
                return ResourceManager.GetString("siwaAccessDenied", resourceCulture);
            }
        }
    }
}
