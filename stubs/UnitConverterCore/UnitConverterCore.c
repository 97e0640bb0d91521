/*
 * Stand-in for UnitConverterCore.dll, the maker's native unit library that 034_UnitConverter/src/Units.cs
 * calls through P/Invoke. It is not the real library: it holds a small catalogue of its own (length,
 * mass, temperature, volume, area, speed, time, data size and currencies) and does real conversions
 * (a factor and an offset to each kind's base unit), pattern filtering over unit names and symbols,
 * and number formatting. Currency rates are unknown until setUnitCoef gives them (the euro is the
 * base); a conversion that can't be made is NaN and formats as an empty string.
 * Strings are UTF-16 (LPWStr) both ways; callbacks are called during the call.
 * Build: gcc -shared -fPIC -o <testbin>/libUnitConverterCore.so stubs/UnitConverterCore/UnitConverterCore.c -lm
 */
#include <ctype.h>
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#define CB __stdcall
#else
#define EXPORT __attribute__((visibility("default")))
#define CB
#endif

typedef uint16_t wch;
typedef void (CB *UnitsCallback)(const wch *id, const wch *name, const wch *symbol, const wch *kindId, int fav);
typedef void (CB *KindsCallback)(const wch *id, const wch *name);
typedef void (CB *IdsCallback)(const wch *id);
typedef void (CB *ConversionCallback)(const wch *idFrom, const wch *idTo, const wch *valueStr, double value, int strict);
typedef int (CB *GetIdCallback)(int idx, void *buff, int buffSize);

typedef struct { const char *id, *name; } Kind;
typedef struct { char id[64], name[64], sym[16]; double k, off; int fav; } Unit;

static const Kind kinds[] = {
    {"/length", "Length"}, {"/mass", "Mass"}, {"/temperature", "Temperature"}, {"/volume", "Volume"},
    {"/area", "Area"}, {"/speed", "Speed"}, {"/time", "Time"}, {"/data", "Data size"}, {"/currency", "Currency"},
};
#define NKINDS (int)(sizeof(kinds) / sizeof(kinds[0]))

/* value in the kind's base unit = value * k + off */
static const struct { const char *id, *name, *sym; double k, off; } catalogue[] = {
    {"/length/metric/metre", "Metre", "m", 1, 0},
    {"/length/metric/kilometre", "Kilometre", "km", 1000, 0},
    {"/length/metric/centimetre", "Centimetre", "cm", 0.01, 0},
    {"/length/metric/millimetre", "Millimetre", "mm", 0.001, 0},
    {"/length/imperial/inch", "Inch", "in", 0.0254, 0},
    {"/length/imperial/foot", "Foot", "ft", 0.3048, 0},
    {"/length/imperial/yard", "Yard", "yd", 0.9144, 0},
    {"/length/imperial/mile_international", "Mile", "mi", 1609.344, 0},
    {"/length/nautical/mile", "Nautical mile", "nmi", 1852, 0},
    {"/mass/metric/kilogram", "Kilogram", "kg", 1, 0},
    {"/mass/metric/gram", "Gram", "g", 0.001, 0},
    {"/mass/metric/milligram", "Milligram", "mg", 1e-6, 0},
    {"/mass/metric/tonne", "Tonne", "t", 1000, 0},
    {"/mass/metric/carat_metric", "Carat", "ct", 0.0002, 0},
    {"/mass/imperial/pound", "Pound", "lb", 0.45359237, 0},
    {"/mass/imperial/ounce", "Ounce", "oz", 0.028349523125, 0},
    {"/temperature/kelvin", "Kelvin", "K", 1, 0},
    {"/temperature/celsius", "Degree Celsius", "\xC2\xB0" "C", 1, 273.15},
    {"/temperature/fahrenheit", "Degree Fahrenheit", "\xC2\xB0" "F", 5.0 / 9, 459.67 * 5 / 9},
    {"/volume/metric/litre", "Litre", "l", 1, 0},
    {"/volume/metric/millilitre", "Millilitre", "ml", 0.001, 0},
    {"/volume/metric/cubic_metre", "Cubic metre", "m\xC2\xB3", 1000, 0},
    {"/volume/us/gallon", "US gallon", "gal", 3.785411784, 0},
    {"/volume/us/fluid_ounce", "US fluid ounce", "fl oz", 0.0295735295625, 0},
    {"/area/metric/square_metre", "Square metre", "m\xC2\xB2", 1, 0},
    {"/area/metric/square_kilometre", "Square kilometre", "km\xC2\xB2", 1e6, 0},
    {"/area/metric/hectare", "Hectare", "ha", 1e4, 0},
    {"/area/imperial/square_foot", "Square foot", "ft\xC2\xB2", 0.09290304, 0},
    {"/area/imperial/acre", "Acre", "ac", 4046.8564224, 0},
    {"/speed/metre_per_second", "Metre per second", "m/s", 1, 0},
    {"/speed/kilometre_per_hour", "Kilometre per hour", "km/h", 1 / 3.6, 0},
    {"/speed/mile_per_hour", "Mile per hour", "mph", 0.44704, 0},
    {"/speed/knot", "Knot", "kn", 1852 / 3600.0, 0},
    {"/time/second", "Second", "s", 1, 0},
    {"/time/minute", "Minute", "min", 60, 0},
    {"/time/hour", "Hour", "h", 3600, 0},
    {"/time/day", "Day", "d", 86400, 0},
    {"/time/week", "Week", "wk", 604800, 0},
    {"/data/bit", "Bit", "bit", 0.125, 0},
    {"/data/byte", "Byte", "B", 1, 0},
    {"/data/kilobyte", "Kilobyte", "KB", 1e3, 0},
    {"/data/megabyte", "Megabyte", "MB", 1e6, 0},
    {"/data/gigabyte", "Gigabyte", "GB", 1e9, 0},
    {"/currency/eur", "Euro", "EUR", 1, 0},
    {"/currency/usd", "US dollar", "USD", NAN, 0},
    {"/currency/gbp", "Pound sterling", "GBP", NAN, 0},
    {"/currency/jpy", "Japanese yen", "JPY", NAN, 0},
    {"/currency/chf", "Swiss franc", "CHF", NAN, 0},
    {"/currency/cny", "Chinese yuan", "CNY", NAN, 0},
    {"/currency/cad", "Canadian dollar", "CAD", NAN, 0},
    {"/currency/aud", "Australian dollar", "AUD", NAN, 0},
};
#define NCATALOGUE (int)(sizeof(catalogue) / sizeof(catalogue[0]))

static Unit units[NCATALOGUE + 64];
static int nunits;
static char locale[16] = "en";

static void init(void)
{
    if (nunits)
        return;
    for (int i = 0; i < NCATALOGUE; i++) {
        Unit *u = &units[nunits++];
        snprintf(u->id, sizeof u->id, "%s", catalogue[i].id);
        snprintf(u->name, sizeof u->name, "%s", catalogue[i].name);
        snprintf(u->sym, sizeof u->sym, "%s", catalogue[i].sym);
        u->k = catalogue[i].k;
        u->off = catalogue[i].off;
        /* Currencies are the units whose data changes (their rates): they are the flagged ones. */
        u->fav = strncmp(u->id, "/currency/", 10) == 0;
    }
}

/* ---- UTF-16 <-> UTF-8 (the basic plane) ---- */

static void toUtf8(const wch *s, int len, char *out, int size)
{
    int o = 0;
    for (int i = 0; s && (len < 0 ? s[i] != 0 : i < len) && o < size - 4; i++) {
        unsigned c = s[i];
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = (char)(0xC0 | c >> 6); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else { out[o++] = (char)(0xE0 | c >> 12); out[o++] = (char)(0x80 | (c >> 6 & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[o] = 0;
}

static void toUtf16(const char *s, wch *out, int size)
{
    int o = 0;
    const unsigned char *p = (const unsigned char *)s;
    while (*p && o < size - 1) {
        unsigned c = *p++;
        if (c >= 0xE0 && p[0] && p[1]) { c = (c & 0x0F) << 12 | (p[0] & 0x3F) << 6 | (p[1] & 0x3F); p += 2; }
        else if (c >= 0xC0 && p[0]) { c = (c & 0x1F) << 6 | (p[0] & 0x3F); p += 1; }
        out[o++] = (wch)c;
    }
    out[o] = 0;
}

/* ---- catalogue lookups ---- */

static Unit *findUnit(const char *id)
{
    init();
    for (int i = 0; i < nunits; i++)
        if (strcmp(units[i].id, id) == 0)
            return &units[i];
    return NULL;
}

/* The kind of an id is its first path segment: "/length/metric/metre" is of "/length". */
static void kindOf(const char *id, char *out, int size)
{
    const char *end = strchr(id + (id[0] == '/'), '/');
    int len = end ? (int)(end - id) : (int)strlen(id);
    snprintf(out, size, "%.*s", len < size ? len : size - 1, id);
}

static int sameKind(const Unit *a, const Unit *b)
{
    char ka[64], kb[64];
    kindOf(a->id, ka, sizeof ka);
    kindOf(b->id, kb, sizeof kb);
    return strcmp(ka, kb) == 0;
}

static int startsWithNoCase(const char *s, const char *prefix)
{
    for (; *prefix; s++, prefix++)
        if (tolower((unsigned char)*s) != tolower((unsigned char)*prefix))
            return 0;
    return 1;
}

/* 2: the pattern is the unit's symbol or name; 1: it starts the symbol, the name or a word of the
   name; 0: no match. An empty pattern matches every unit (1). */
static int match(const Unit *u, const char *pattern)
{
    if (!*pattern)
        return 1;
    size_t len = strlen(pattern);
    if ((strlen(u->sym) == len && startsWithNoCase(u->sym, pattern)) || (strlen(u->name) == len && startsWithNoCase(u->name, pattern)))
        return 2;
    if (startsWithNoCase(u->sym, pattern))
        return 1;
    for (const char *w = u->name; w; w = strchr(w, ' ') ? strchr(w, ' ') + 1 : NULL)
        if (startsWithNoCase(w, pattern))
            return 1;
    return 0;
}

static void trimmed(const wch *pattern, char *out, int size)
{
    char buf[256];
    toUtf8(pattern, -1, buf, sizeof buf);
    char *s = buf, *e;
    while (isspace((unsigned char)*s)) s++;
    for (e = s + strlen(s); e > s && isspace((unsigned char)e[-1]); e--) {}
    *e = 0;
    snprintf(out, size, "%s", s);
}

static double convert(double value, const Unit *from, const Unit *to)
{
    if (!from || !to || !sameKind(from, to))
        return NAN;
    return (value * from->k + from->off - to->off) / to->k;
}

/* ---- numbers ---- */

static char decimalSeparator(void)
{
    static const char *comma[] = {"cs", "de", "es", "fr", "it", "pl", "ru", "pt-BR"};
    for (unsigned i = 0; i < sizeof comma / sizeof comma[0]; i++)
        if (strcmp(locale, comma[i]) == 0)
            return ',';
    return '.';
}

/* digits significant digits with no exponent, trailing zeros dropped; currencies with two
   decimals; with isExp very large or small values in exponent form. NaN and infinity give "". */
static void format(double v, int digits, int isCurrency, int isExp, char *out, int size)
{
    if (isnan(v) || isinf(v)) {
        out[0] = 0;
        return;
    }
    if (digits < 1)
        digits = 1;
    int e = v == 0 ? 0 : (int)floor(log10(fabs(v)));
    if (isCurrency)
        snprintf(out, size, "%.2f", v);
    else if (isExp && v != 0 && (e >= 12 || e < -6))
        snprintf(out, size, "%.*e", digits - 1, v);
    else {
        int decimals = digits - 1 - e;
        snprintf(out, size, "%.*f", decimals < 0 ? 0 : decimals > 15 ? 15 : decimals, v);
        if (strchr(out, '.') || strchr(out, ',')) {
            char *end = out + strlen(out);
            while (end[-1] == '0') *--end = 0;
            if (end[-1] == '.' || end[-1] == ',') *--end = 0;
        }
        if (strcmp(out, "-0") == 0)
            strcpy(out, "0");
    }
    for (char *p = out; *p && *p != 'e'; p++)
        if (*p == '.' || *p == ',')
            *p = decimalSeparator();
}

/* A number written with a dot, whatever the C locale is. */
static double parseNumber(const char *s, const char **end)
{
    double v = 0, scale = 1;
    int neg = *s == '-';
    if (*s == '-' || *s == '+') s++;
    for (; isdigit((unsigned char)*s); s++) v = v * 10 + (*s - '0');
    if (*s == '.')
        for (s++; isdigit((unsigned char)*s); s++) v += (*s - '0') * (scale /= 10);
    if (*s == 'e' || *s == 'E') {
        const char *ex = s + 1;
        double p = parseNumber(ex, &s);
        v *= pow(10, p);
    }
    *end = s;
    return neg ? -v : v;
}

/* A coefficient in reverse Polish notation, such as "1 1.08 /". */
static double evalRpn(const char *s)
{
    double stack[16];
    int n = 0;
    while (*s) {
        if (isspace((unsigned char)*s)) { s++; continue; }
        if (strchr("+-*/", *s) && (s[1] == 0 || isspace((unsigned char)s[1]))) {
            if (n < 2) return NAN;
            double b = stack[--n], a = stack[--n];
            stack[n++] = *s == '+' ? a + b : *s == '-' ? a - b : *s == '*' ? a * b : a / b;
            s++;
        } else {
            const char *end;
            double v = parseNumber(s, &end);
            if (end == s || n == 16) return NAN;
            stack[n++] = v;
            s = end;
        }
    }
    return n == 1 ? stack[0] : NAN;
}

/* ---- callbacks ---- */

static void sendUnit(const Unit *u, UnitsCallback cb)
{
    wch id[64], name[64], sym[16], kind[64];
    char k[64];
    kindOf(u->id, k, sizeof k);
    toUtf16(u->id, id, 64);
    toUtf16(u->name, name, 64);
    toUtf16(u->sym, sym, 16);
    toUtf16(k, kind, 64);
    cb(id, name, sym, kind, u->fav);
}

static void sendId(const char *s, IdsCallback cb)
{
    wch id[64];
    toUtf16(s, id, 64);
    cb(id);
}

static void sendConversion(double value, const Unit *from, const Unit *to, int strict, ConversionCallback cb)
{
    wch idFrom[64], idTo[64], text[128];
    char str[128];
    double res = convert(value, from, to);
    format(res, 6, strncmp(to->id, "/currency/", 10) == 0, 0, str, sizeof str);
    toUtf16(from->id, idFrom, 64);
    toUtf16(to->id, idTo, 64);
    toUtf16(str, text, 128);
    cb(idFrom, idTo, text, res, strict);
}

/* ---- entry points ---- */

EXPORT int getKinds(const wch *kind, KindsCallback cb)
{
    char k[64];
    toUtf8(kind, -1, k, sizeof k);
    if (*k && strcmp(k, "/") != 0)
        return 0;   /* the kinds have no sub-kinds */
    for (int i = 0; i < NKINDS; i++) {
        wch id[64], name[64];
        toUtf16(kinds[i].id, id, 64);
        toUtf16(kinds[i].name, name, 64);
        cb(id, name);
    }
    return NKINDS;
}

EXPORT int getKind(const wch *id, KindsCallback cb)
{
    char k[64];
    toUtf8(id, -1, k, sizeof k);
    for (int i = 0; i < NKINDS; i++)
        if (strcmp(kinds[i].id, k) == 0) {
            wch name[64];
            toUtf16(kinds[i].name, name, 64);
            cb(id, name);
            return 1;
        }
    return 0;
}

EXPORT int getUnits(const wch *kind, IdsCallback cb)
{
    char k[64], uk[64];
    int n = 0;
    toUtf8(kind, -1, k, sizeof k);
    init();
    for (int i = 0; i < nunits; i++) {
        kindOf(units[i].id, uk, sizeof uk);
        if (strcmp(uk, k) == 0) {
            sendId(units[i].id, cb);
            n++;
        }
    }
    return n;
}

EXPORT int getAllUnits(UnitsCallback cb)
{
    init();
    for (int i = 0; i < nunits; i++)
        sendUnit(&units[i], cb);
    return nunits;
}

/* An unknown id is described with empty texts, which the caller takes as "no such unit". */
EXPORT int getUnitInfo(const wch *id, UnitsCallback cb)
{
    char s[64];
    toUtf8(id, -1, s, sizeof s);
    Unit *u = findUnit(s);
    if (u) {
        sendUnit(u, cb);
        return 1;
    }
    wch empty[1] = {0};
    cb(id, empty, empty, empty, 0);
    return 0;
}

EXPORT double convertValue(double value, const wch *srcId, const wch *dstId)
{
    char from[64], to[64];
    toUtf8(srcId, -1, from, sizeof from);
    toUtf8(dstId, -1, to, sizeof to);
    return convert(value, findUnit(from), findUnit(to));
}

/* The candidates come from idsListCb (UTF-16 bytes without a terminator, 0 at the end); with none,
   every unit is a candidate. Exact matches come first. */
EXPORT int filterUnits(GetIdCallback idsListCb, const wch *pattern, IdsCallback cb)
{
    char p[128];
    const Unit *cand[NCATALOGUE + 64];
    int ncand = 0, n = 0;
    trimmed(pattern, p, sizeof p);
    init();
    for (int idx = 0; ncand < nunits; idx++) {
        wch buff[64];
        char id[64];
        int bytes = idsListCb(idx, buff, (int)sizeof buff);
        if (bytes <= 0)
            break;
        toUtf8(buff, bytes / 2, id, sizeof id);
        const Unit *u = findUnit(id);
        if (u) cand[ncand++] = u;
    }
    if (ncand == 0)
        for (int i = 0; i < nunits; i++) cand[ncand++] = &units[i];
    for (int strict = 2; strict >= 1; strict--)
        for (int i = 0; i < ncand; i++)
            if (match(cand[i], p) == strict) {
                sendId(cand[i]->id, cb);
                n++;
            }
    return n;
}

/* The conversions of value from unitFrom to the other units of its kind that match the pattern,
   exact matches first; count < 0 gives all. */
EXPORT int getConversionsForUnit(double value, const wch *unitFrom, const wch *pattern, int count, ConversionCallback cb)
{
    char from[64], p[128];
    int n = 0;
    toUtf8(unitFrom, -1, from, sizeof from);
    trimmed(pattern, p, sizeof p);
    const Unit *src = findUnit(from);
    if (!src)
        return 0;
    for (int strict = 2; strict >= 1; strict--)
        for (int i = 0; i < nunits && (count < 0 || n < count); i++)
            if (&units[i] != src && sameKind(src, &units[i]) && match(&units[i], p) == strict) {
                sendConversion(value, src, &units[i], strict == 2, cb);
                n++;
            }
    return n;
}

/* The units that match the typed unit text, exact matches first, each with its conversions to
   the other units of its kind. */
EXPORT int getConversionsByPattern(double value, const wch *pattern, ConversionCallback cb)
{
    char p[128];
    int n = 0;
    trimmed(pattern, p, sizeof p);
    init();
    if (!*p)
        return 0;
    for (int strict = 2; strict >= 1; strict--)
        for (int i = 0; i < nunits; i++)
            if (match(&units[i], p) == strict)
                for (int j = 0; j < nunits; j++)
                    if (j != i && sameKind(&units[i], &units[j])) {
                        sendConversion(value, &units[i], &units[j], strict == 2, cb);
                        n++;
                    }
    return n;
}

EXPORT void valueToString(double value, int digits, int isCurrency, int isExp, wch *buff, int buffSize)
{
    char s[128];
    format(value, digits, isCurrency, isExp, s, sizeof s);
    toUtf16(s, buff, buffSize);
}

EXPORT void setOptionsWithLocale(const wch *loc)
{
    toUtf8(loc, -1, locale, sizeof locale);
}

/* Sets a unit's factor to its kind's base; a currency not in the catalogue is added, named by its
   code. */
EXPORT void setUnitCoef(const wch *id, const wch *k)
{
    char s[64], expr[128];
    toUtf8(id, -1, s, sizeof s);
    toUtf8(k, -1, expr, sizeof expr);
    Unit *u = findUnit(s);
    if (!u && strncmp(s, "/currency/", 10) == 0 && s[10] && nunits < (int)(sizeof units / sizeof units[0])) {
        u = &units[nunits++];
        snprintf(u->id, sizeof u->id, "%s", s);
        snprintf(u->sym, sizeof u->sym, "%s", s + 10);
        for (char *c = u->sym; *c; c++) *c = (char)toupper((unsigned char)*c);
        memcpy(u->name, u->sym, sizeof u->sym);
        u->off = 0;
        u->fav = 1;
    }
    if (u)
        u->k = evalRpn(expr);
}
