/*
 * Numeric license codes. Members without a value count on from the one before, so LET_ENV_TEST is
 * 2, LIM_C_SHARP is 2 and LHT_LICENSE is 3.
 */
namespace ToolboxCommon.License {
    public enum LicenseStatus {
        Unknown,
        Invalid,
        InSignedTrial,
        InSignedTrialExpired,
        Activated,
        ActivatedInGracePeriod,
        ActivatedExpired
    }

    public enum LIC_ENV_TYPE {
        LET_ENV_TOOLBOX = 1,
        LET_ENV_TEST
    };

    public enum LIC_PRODUCT_TYPE {
        /// <summary>
        /// This refers to a member declared below it, which C# allows. FIRST and LAST are both 1,
        /// so the product range holds only LPT_TOOLBOX.
        /// </summary>
        LPT_FIRST = LPT_TOOLBOX,
        LPT_TOOLBOX = 1,
        LPT_LAST = LPT_TOOLBOX
    };

    public enum LIC_TOOLSET_TYPE {
        LTT_TOOLSET_BASE = 0,
        LTT_TOOLSET_FULL = 1
    };

    public enum LIC_INIT_MODE {
        LIM_C_CPP = 1,
        LIM_C_SHARP
    };

    public enum LIC_HANDLE_TYPE {
        LHT_RESULT = 1,
        LHT_ACCOUNT,
        LHT_LICENSE
    };

    public enum LIC_HWID_FORMAT {
        LHF_NONE = 0,
        LHF_GUID_FORMAT,
        LHF_ADD_BRACES
    };
}
