/*
 * Stand-in for License.dll, the maker's native licence library that the files in 019_ToolboxCommon/src/License
 * call through P/Invoke (cdecl). It is not the real library and it ALWAYS REFUSES: the licence is
 * never valid, there is no trial, sign-in, activation, trial, renewal and every other portal call
 * end in PBX_ERR_WEB_PORTAL_CONNECT_ERROR (no portal is reached), and getters return empty strings,
 * "{}" or zero. Only handle bookkeeping and the UTF-8/UTF-16 helpers really work.
 * Build: gcc -shared -fPIC -o <testbin>/libLicense.so stubs/License/License.c
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

/* Codes of ToolboxCommon.License.ErrorCodes */
#define PBX_ERR_SUCCESS 0
#define PBX_ERR_WEB_PORTAL_CONNECT_ERROR (-101)
#define PBX_ERR_API_INVALID_HANDLE (-600)
#define PBX_ERR_API_INVALID_ARG (-601)
#define PBX_ERR_API_BUFFER_OVERRUN (-602)
#define PBX_ERR_API_OUT_OF_MEMORY (-603)
#define PBX_ERR_API_NO_DATA (-604)
#define REFUSED PBX_ERR_WEB_PORTAL_CONNECT_ERROR

/* LIC_HANDLE_TYPE */
enum { LHT_RESULT = 1, LHT_ACCOUNT, LHT_LICENSE };

#define MAGIC 0x4C494342u
typedef struct { uint32_t magic; int type; int refs; int code; } Handle;

static Handle *newHandle(int type, int code)
{
    Handle *h = malloc(sizeof(Handle));
    if (h) { h->magic = MAGIC; h->type = type; h->refs = 1; h->code = code; }
    return h;
}

static int isHandle(void *p, int type)
{
    Handle *h = p;
    return h && h->magic == MAGIC && (type == 0 || h->type == type);
}

static void *result(int code) { return newHandle(LHT_RESULT, code); }

/* Buffer protocol of the library: *len is the buffer size and receives the needed size (with the
 * terminator); a NULL buffer only asks for the size. */
static int putStr(const char *s, char *out, uint32_t *len)
{
    uint32_t need = (uint32_t)strlen(s) + 1;
    if (!len) return PBX_ERR_API_INVALID_ARG;
    if (!out || *len < need) { *len = need; return out ? PBX_ERR_API_BUFFER_OVERRUN : PBX_ERR_SUCCESS; }
    memcpy(out, s, need);
    *len = need;
    return PBX_ERR_SUCCESS;
}

static int getStr(void *h, int type, const char *s, char *out, uint32_t *len)
{
    return isHandle(h, type) ? putStr(s, out, len) : PBX_ERR_API_INVALID_HANDLE;
}

static int setU32(void *h, int type, uint32_t *out, uint32_t value)
{
    if (!isHandle(h, type)) return PBX_ERR_API_INVALID_HANDLE;
    if (out) *out = value;
    return PBX_ERR_SUCCESS;
}

/* Library and handles */
EXPORT int Pbx_Init(int initMode) { (void)initMode; return PBX_ERR_SUCCESS; }
EXPORT int Pbx_Deinit(void) { return PBX_ERR_SUCCESS; }

EXPORT int PbxHandle_AddRef(void *p)
{
    if (!isHandle(p, 0)) return PBX_ERR_API_INVALID_HANDLE;
    ((Handle *)p)->refs++;
    return PBX_ERR_SUCCESS;
}

EXPORT int PbxHandle_Free(void *p)
{
    Handle *h = p;
    if (!isHandle(p, 0)) return PBX_ERR_API_INVALID_HANDLE;
    if (--h->refs == 0) { h->magic = 0; free(h); }
    return PBX_ERR_SUCCESS;
}

static int create(int type, void **out)
{
    if (!out) return PBX_ERR_API_INVALID_ARG;
    *out = newHandle(type, PBX_ERR_SUCCESS);
    return *out ? PBX_ERR_SUCCESS : PBX_ERR_API_OUT_OF_MEMORY;
}

EXPORT int Pbx_CreateAccount(int productId, void **out) { (void)productId; return create(LHT_ACCOUNT, out); }

EXPORT int Pbx_CreateLicense(void *hAccount, void **out)
{
    return isHandle(hAccount, LHT_ACCOUNT) ? create(LHT_LICENSE, out) : PBX_ERR_API_INVALID_HANDLE;
}

EXPORT int Pbx_CreateResult(int code, void **out)
{
    if (!out) return PBX_ERR_API_INVALID_ARG;
    *out = result(code);
    return *out ? PBX_ERR_SUCCESS : PBX_ERR_API_OUT_OF_MEMORY;
}

EXPORT int Pbx_SetWebDomain(const char *domain, void *hAccount, void *hLicense)
{
    (void)domain; (void)hAccount; (void)hLicense;
    return PBX_ERR_SUCCESS;
}

EXPORT int Pbx_GetWebDomain(char *out, uint32_t *len) { return putStr("", out, len); }
EXPORT int Pbx_GetHwId(uint32_t format, char *out, uint32_t *len) { (void)format; return putStr("", out, len); }
EXPORT int Pbx_GetOriginalHwId(uint32_t format, char *out, uint32_t *len) { (void)format; return putStr("", out, len); }

/* Results */
EXPORT int PbxRes_GetCode(void *h, int *outCode)
{
    if (!isHandle(h, LHT_RESULT)) return PBX_ERR_API_INVALID_HANDLE;
    if (outCode) *outCode = ((Handle *)h)->code;
    return PBX_ERR_SUCCESS;
}

EXPORT int PbxRes_GetParamsAsJson(void *h, char *out, uint32_t *len) { return getStr(h, LHT_RESULT, "{}", out, len); }

/* The receiver is never called: there is no JSON to hand over. */
EXPORT int PbxRes_GetJsonWString(void *h, void (*recv)(const uint16_t *))
{
    (void)recv;
    return isHandle(h, LHT_RESULT) ? PBX_ERR_API_NO_DATA : PBX_ERR_API_INVALID_HANDLE;
}

/* Text helpers (UTF-16 is what the runtime passes for LPWStr) */
EXPORT int PbxUtils_Utf8ToWstr(const char *in, uint16_t *out, uint32_t *len)
{
    const unsigned char *s = (const unsigned char *)(in ? in : "");
    uint32_t n = 0, i;
    if (!len) return PBX_ERR_API_INVALID_ARG;
    for (int pass = 0; pass < 2; ++pass) {
        for (i = 0, n = 0; s[i];) {
            uint32_t c = s[i], extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
            c &= extra ? 0x3F >> extra : 0x7F;
            for (++i; extra && (s[i] & 0xC0) == 0x80; --extra, ++i) c = (c << 6) | (s[i] & 0x3F);
            if (c >= 0x10000) {
                if (pass) { out[n] = (uint16_t)(0xD800 + ((c - 0x10000) >> 10)); out[n + 1] = (uint16_t)(0xDC00 + ((c - 0x10000) & 0x3FF)); }
                n += 2;
            } else {
                if (pass) out[n] = (uint16_t)c;
                n += 1;
            }
        }
        if (pass) { out[n] = 0; break; }
        if (!out || *len < n + 1) { *len = n + 1; return out ? PBX_ERR_API_BUFFER_OVERRUN : PBX_ERR_SUCCESS; }
    }
    *len = n + 1;
    return PBX_ERR_SUCCESS;
}

EXPORT int PbxUtils_WStrToUtf8(const uint16_t *in, char *out, uint32_t *len)
{
    static const uint16_t empty[1] = { 0 };
    const uint16_t *s = in ? in : empty;
    uint32_t n = 0, i;
    if (!len) return PBX_ERR_API_INVALID_ARG;
    for (int pass = 0; pass < 2; ++pass) {
        for (i = 0, n = 0; s[i]; ++i) {
            uint32_t c = s[i];
            if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
                c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
            uint32_t bytes = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
            if (pass) {
                static const unsigned char lead[5] = { 0, 0, 0xC0, 0xE0, 0xF0 };
                for (uint32_t k = bytes - 1; k > 0; --k) { out[n + k] = (char)(0x80 | (c & 0x3F)); c >>= 6; }
                out[n] = (char)(lead[bytes] | c);
            }
            n += bytes;
        }
        if (pass) { out[n] = 0; break; }
        if (!out || *len < n + 1) { *len = n + 1; return out ? PBX_ERR_API_BUFFER_OVERRUN : PBX_ERR_SUCCESS; }
    }
    *len = n + 1;
    return PBX_ERR_SUCCESS;
}

/* Pretty printing is left to the caller: the JSON comes back as it was given. */
EXPORT int PbxUtils_MakePrettyJson(const char *in, char *out, uint32_t *len) { return putStr(in ? in : "", out, len); }

/* Account: never signed in; every portal call is refused. */
EXPORT void *PbxAcc_AuthWithLogin(void *hAcc, const char *login, const char *password, uint32_t *consent)
{ (void)hAcc; (void)login; (void)password; if (consent) *consent = 0; return result(REFUSED); }
EXPORT void *PbxAcc_AuthWithFacebookToken(void *hAcc, const char *token, const char *consentId, uint32_t *consent)
{ (void)hAcc; (void)token; (void)consentId; if (consent) *consent = 0; return result(REFUSED); }
EXPORT void *PbxAcc_AuthWithGoogleToken(void *hAcc, const char *token, const char *consentId, uint32_t *consent)
{ (void)hAcc; (void)token; (void)consentId; if (consent) *consent = 0; return result(REFUSED); }
EXPORT void *PbxAcc_AuthWithAppleToken(void *hAcc, const char *code, const char *email, const char *fullname, const char *consentId, uint32_t *consent)
{ (void)hAcc; (void)code; (void)email; (void)fullname; (void)consentId; if (consent) *consent = 0; return result(REFUSED); }
EXPORT void *PbxAcc_AuthWithToken(void *hAcc, const char *token, uint32_t *consent)
{ (void)hAcc; (void)token; if (consent) *consent = 0; return result(REFUSED); }
EXPORT void *PbxAcc_Signout(void *hAcc, void *hLic) { (void)hAcc; (void)hLic; return result(PBX_ERR_SUCCESS); }
EXPORT void *PbxAcc_CreateAccount(void *hAcc, const char *email, const char *password, const char *name, const char *locale, const char *consentId)
{ (void)hAcc; (void)email; (void)password; (void)name; (void)locale; (void)consentId; return result(REFUSED); }
EXPORT int PbxAccInfo_IsSignedIn(void *hAcc, uint32_t *isSignedIn) { return setU32(hAcc, LHT_ACCOUNT, isSignedIn, 0); }
EXPORT int PbxAccInfo_GetEmail(void *hAcc, char *out, uint32_t *len) { return getStr(hAcc, LHT_ACCOUNT, "", out, len); }
EXPORT void *PbxAcc_GetSuggestFeatureUrl(void *hAcc) { (void)hAcc; return result(REFUSED); }
EXPORT void *PbxAcc_CheckIfAccountExists(void *hAcc, const char *email, uint32_t *exists)
{ (void)hAcc; (void)email; if (exists) *exists = 0; return result(REFUSED); }
EXPORT void *PbxAcc_GetCloudConsent(void *hAcc, const char *locale, uint32_t dryRun, uint32_t *consent, char *consentId, uint32_t *consentIdLen, char *consentUrl, uint32_t *consentUrlLen)
{
    (void)hAcc; (void)locale; (void)dryRun;
    if (consent) *consent = 0;
    putStr("", consentId, consentIdLen);
    putStr("", consentUrl, consentUrlLen);
    return result(REFUSED);
}
EXPORT void *PbxAcc_RefreshReferralProgramStatus(void *hAcc, void *hLic, char *packId, int32_t *isAvailable)
{ (void)hAcc; (void)hLic; (void)packId; if (isAvailable) *isAvailable = 0; return result(REFUSED); }
EXPORT void *PbxAcc_GetUrlForReferralDownload(void *hAcc, void *hLic, char *packId, char *outUrl, uint32_t *len)
{ (void)hAcc; (void)hLic; (void)packId; putStr("", outUrl, len); return result(REFUSED); }
EXPORT void *PbxAcc_SetupInviteeReferralId(void *hAcc, char *referralId, int32_t dryRun)
{ (void)hAcc; (void)referralId; (void)dryRun; return result(REFUSED); }
EXPORT void *PbxAcc_GetAccountUrl(void *hAcc, const char *path) { (void)hAcc; (void)path; return result(REFUSED); }

/* License: never valid, no trial, no key or subscription is accepted. */
EXPORT void *PbxLic_ActivateWithKey(void *hLic, const char *key, const char *hwid) { (void)hLic; (void)key; (void)hwid; return result(REFUSED); }
EXPORT void *PbxLic_ActivateWithLicenseUuid(void *hLic, const char *uuid) { (void)hLic; (void)uuid; return result(REFUSED); }
EXPORT void *PbxLic_ActivateWithReferralId(void *hLic) { (void)hLic; return result(REFUSED); }
EXPORT void *PbxLic_GetTrial(void *hLic) { (void)hLic; return result(REFUSED); }
EXPORT void *PbxLic_Renew(void *hLic) { (void)hLic; return result(REFUSED); }
EXPORT int PbxLic_Reset(void *hLic) { return isHandle(hLic, LHT_LICENSE) ? PBX_ERR_SUCCESS : PBX_ERR_API_INVALID_HANDLE; }
EXPORT void *PbxLic_GetRenewUrl(void *hLic, const char *key, const char *uuid) { (void)hLic; (void)key; (void)uuid; return result(REFUSED); }
EXPORT void *PbxLic_GetSubscriptions(void *hLic) { (void)hLic; return result(REFUSED); }
EXPORT void *PbxLic_GetSubscriptionDetails(void *hLic, const char *uuid) { (void)hLic; (void)uuid; return result(REFUSED); }
EXPORT int PbxLicInfo_IsValid(void *hLic, uint32_t *isValid) { return setU32(hLic, LHT_LICENSE, isValid, 0); }
EXPORT int PbxLicInfo_GetStatus(void *hLic, int32_t *status) { return setU32(hLic, LHT_LICENSE, (uint32_t *)status, 0); }
EXPORT int PbxLicInfo_GetRawAsJson(void *hLic, char *out, uint32_t *len) { return getStr(hLic, LHT_LICENSE, "{}", out, len); }
EXPORT int PbxLicInfo_GetPreBetaLicenseUuid(void *hLic, char *out, uint32_t *len) { return getStr(hLic, LHT_LICENSE, "", out, len); }
