/* Stand-in for Windows' msi.dll (and kernel32's FormatMessageW) so that the DTF assembly
 * Microsoft.Deployment.WindowsInstaller runs on Mono. Database work is done by Debian's libmsi;
 * installed products and their patches are kept in the text file named by QUADARO_MSI_STATE:
 *   product<TAB>{ProductCode}<TAB>/path/LocalPackage.msi<TAB>VersionString
 *   patch<TAB>{ProductCode}<TAB>{PatchCode}<TAB>/path/LocalPackage.msp
 * Only the exports DTF reaches from the component's calls are here. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <libgen.h>
#include <unistd.h>

/* The few glib / libmsi declarations used (no -dev headers for glib needed). */
typedef struct { uint32_t domain; int code; char *message; } GError;
void g_free(void *);
void g_error_free(GError *);
char *g_utf16_to_utf8(const uint16_t *, long, long *, long *, GError **);
uint16_t *g_utf8_to_utf16(const char *, long, long *, long *, GError **);
void *g_object_ref(void *);
void g_object_unref(void *);
void *libmsi_database_new(const char *path, unsigned flags, const char *persist, GError **);
void *libmsi_query_new(void *db, const char *query, GError **);
int libmsi_query_execute(void *q, void *rec, GError **);
void *libmsi_query_fetch(void *q, GError **);
int libmsi_query_close(void *q, GError **);
void *libmsi_query_get_column_info(void *q, int info, GError **);
void *libmsi_record_new(unsigned count);
unsigned libmsi_record_get_field_count(const void *rec);
int libmsi_record_is_null(const void *rec, unsigned field);
int libmsi_record_get_int(const void *rec, unsigned field);
int libmsi_record_set_int(void *rec, unsigned field, int val);
char *libmsi_record_get_string(const void *rec, unsigned field);
int libmsi_record_set_string(void *rec, unsigned field, const char *val);
void *libmsi_summary_info_new(void *db, unsigned update_count, GError **);
int libmsi_summary_info_get_property_type(void *si, int prop, GError **);
const char *libmsi_summary_info_get_string(void *si, int prop, GError **);
int libmsi_summary_info_get_int(void *si, int prop, GError **);
uint64_t libmsi_summary_info_get_filetime(void *si, int prop, GError **);

#define OK 0
#define E_INVALID_HANDLE 6
#define E_INVALID_PARAMETER 87
#define E_MORE_DATA 234
#define E_NO_MORE_ITEMS 259
#define E_FUNCTION_FAILED 1627
#define E_OPEN_FAILED 110
#define E_BAD_QUERY 1615
#define E_UNKNOWN_PRODUCT 1605
#define E_UNKNOWN_PROPERTY 1608
#define E_PATCH_OPEN_FAILED 1635
#define E_PATCH_TARGET_NOT_FOUND 1642
#define E_PATCH_REMOVAL_UNSUPPORTED 1646
#define E_UNKNOWN_PATCH 1647
#define CONTEXT_MACHINE 4

/* ---- handles: small positive ints over ref-counted libmsi objects ---- */
enum { H_DB = 1, H_VIEW, H_REC, H_SUMMARY, H_SESSION };
typedef struct { int kind; void *obj; } Handle;
static Handle *handles;      /* index 0 unused; grows as needed (finalisers may close late) */
static int nhandles, lowest_free = 1;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int new_handle(int kind, void *obj)
{
    if (!obj) return 0;
    pthread_mutex_lock(&lock);
    int h = lowest_free;
    while (h < nhandles && handles[h].kind) h++;
    if (h >= nhandles) {
        int n = nhandles ? nhandles * 2 : 1024;
        handles = realloc(handles, n * sizeof *handles);
        memset(handles + nhandles, 0, (n - nhandles) * sizeof *handles);
        nhandles = n;
    }
    handles[h].kind = kind;
    handles[h].obj = obj;
    lowest_free = h + 1;
    pthread_mutex_unlock(&lock);
    return h;
}

/* The object behind a handle (sessions count as databases), with a reference the caller drops. */
static void *get(int h, int kind)
{
    void *obj = NULL;
    pthread_mutex_lock(&lock);
    if (h > 0 && h < nhandles && handles[h].kind &&
        (handles[h].kind == kind || (kind == H_DB && handles[h].kind == H_SESSION)))
        obj = g_object_ref(handles[h].obj);
    pthread_mutex_unlock(&lock);
    return obj;
}

unsigned MsiCloseHandle(int h)
{
    void *obj = NULL;
    pthread_mutex_lock(&lock);
    if (h > 0 && h < nhandles && handles[h].kind) {
        obj = handles[h].obj;
        handles[h].kind = 0;
        if (h < lowest_free) lowest_free = h;
    }
    pthread_mutex_unlock(&lock);
    if (obj) g_object_unref(obj);
    return h == 0 || obj ? OK : E_INVALID_HANDLE;
}

/* ---- strings ---- */
static char *u8(const uint16_t *s) { return s ? g_utf16_to_utf8(s, -1, NULL, NULL, NULL) : NULL; }

/* Copy out the way msi.dll does: *cch is the buffer size in, the length without terminator out. */
static unsigned put(const char *value, uint16_t *buf, uint32_t *cch)
{
    long n = 0;
    uint16_t *w = g_utf8_to_utf16(value ? value : "", -1, NULL, &n, NULL);
    unsigned rc = OK;
    if (buf && cch && *cch > (uint32_t)n) memcpy(buf, w, (n + 1) * 2);
    else if (buf) { if (cch && *cch) buf[0] = 0; rc = E_MORE_DATA; }
    if (cch) *cch = n;
    g_free(w);
    return rc;
}

static void drop(GError **e) { if (*e) { g_error_free(*e); *e = NULL; } }

/* ---- databases, views, records ---- */
/* Read-only is all the callers need. The patch-file flag (0x20) is not passed on: libmsi would
 * then insist on the patch storage class id, which msibuild does not write. */
static void *open_db(const char *path)
{
    GError *e = NULL;
    void *db = access(path, R_OK) == 0 ? libmsi_database_new(path, 1 /* READONLY */, NULL, &e) : NULL;
    drop(&e);
    return db;
}

unsigned MsiOpenDatabaseW(const uint16_t *path, const uint16_t *persist, int *h)
{
    uintptr_t mode = (uintptr_t)persist;
    if (mode >= 0x10000 || (mode & ~0x20) != 0) return E_INVALID_PARAMETER; /* read-only only */
    char *p = u8(path);
    *h = new_handle(H_DB, open_db(p));
    g_free(p);
    return *h ? OK : E_OPEN_FAILED;
}

int MsiGetDatabaseState(int h) { (void)h; return 0; /* MSIDBSTATE_READ */ }

unsigned MsiDatabaseOpenViewW(int hdb, const uint16_t *query, int *hview)
{
    void *db = get(hdb, H_DB);
    if (!db) return E_INVALID_HANDLE;
    GError *e = NULL;
    char *q = u8(query);
    *hview = new_handle(H_VIEW, libmsi_query_new(db, q, &e));
    drop(&e);
    g_free(q);
    g_object_unref(db);
    return *hview ? OK : E_BAD_QUERY;
}

/* All tables of a stored database are persistent: 1 if the table is there, 2 (MSICONDITION_NONE) if not. */
int MsiDatabaseIsTablePersistentW(int hdb, const uint16_t *table)
{
    void *db = get(hdb, H_DB), *q = NULL, *rec = NULL, *arg = libmsi_record_new(1);
    if (!db) { g_object_unref(arg); return 3; /* MSICONDITION_ERROR */ }
    GError *e = NULL;
    char *t = u8(table);
    libmsi_record_set_string(arg, 1, t);
    q = libmsi_query_new(db, "SELECT `Name` FROM `_Tables` WHERE `Name` = ?", &e);
    drop(&e);
    if (q && libmsi_query_execute(q, arg, &e)) rec = libmsi_query_fetch(q, &e);
    drop(&e);
    int cond = rec ? 1 : 2;
    if (rec) g_object_unref(rec);
    if (q) g_object_unref(q);
    g_object_unref(arg);
    g_free(t);
    g_object_unref(db);
    return cond;
}

unsigned MsiViewExecute(int hview, int hrec)
{
    void *q = get(hview, H_VIEW), *rec = hrec ? get(hrec, H_REC) : NULL;
    if (!q || (hrec && !rec)) { if (q) g_object_unref(q); if (rec) g_object_unref(rec); return E_INVALID_HANDLE; }
    GError *e = NULL;
    int ok = libmsi_query_execute(q, rec, &e);
    drop(&e);
    g_object_unref(q);
    if (rec) g_object_unref(rec);
    return ok ? OK : E_FUNCTION_FAILED;
}

unsigned MsiViewFetch(int hview, int *hrec)
{
    void *q = get(hview, H_VIEW);
    *hrec = 0;
    if (!q) return E_INVALID_HANDLE;
    GError *e = NULL;
    void *rec = libmsi_query_fetch(q, &e);
    drop(&e);
    g_object_unref(q);
    if (!rec) return E_NO_MORE_ITEMS;
    *hrec = new_handle(H_REC, rec);
    return OK;
}

unsigned MsiViewGetColumnInfo(int hview, unsigned info, int *hrec)
{
    void *q = get(hview, H_VIEW);
    if (!q) return E_INVALID_HANDLE;
    GError *e = NULL;
    *hrec = new_handle(H_REC, libmsi_query_get_column_info(q, info, &e));
    drop(&e);
    g_object_unref(q);
    return *hrec ? OK : E_FUNCTION_FAILED;
}

int MsiCreateRecord(unsigned n) { return new_handle(H_REC, libmsi_record_new(n)); }

unsigned MsiRecordGetFieldCount(int h)
{
    void *r = get(h, H_REC);
    if (!r) return (unsigned)-1;
    unsigned n = libmsi_record_get_field_count(r);
    g_object_unref(r);
    return n;
}

int MsiRecordGetInteger(int h, unsigned field)
{
    void *r = get(h, H_REC);
    if (!r) return (int)0x80000000;
    int v = libmsi_record_get_int(r, field);
    g_object_unref(r);
    return v;
}

unsigned MsiRecordGetStringW(int h, unsigned field, uint16_t *buf, uint32_t *cch)
{
    void *r = get(h, H_REC);
    if (!r) return E_INVALID_HANDLE;
    char *s = libmsi_record_get_string(r, field);
    unsigned rc = put(s, buf, cch);
    g_free(s);
    g_object_unref(r);
    return rc;
}

unsigned MsiRecordSetStringW(int h, unsigned field, const uint16_t *value)
{
    void *r = get(h, H_REC);
    if (!r) return E_INVALID_HANDLE;
    char *s = u8(value);
    int ok = libmsi_record_set_string(r, field, s);
    g_free(s);
    g_object_unref(r);
    return ok ? OK : E_INVALID_PARAMETER;
}

/* ---- summary information ---- */
unsigned MsiGetSummaryInformationW(int hdb, const uint16_t *path, unsigned updates, int *hsum)
{
    void *db = hdb ? get(hdb, H_DB) : NULL;
    if (!db && path) { char *p = u8(path); db = open_db(p); g_free(p); }
    if (!db) return hdb ? E_INVALID_HANDLE : E_OPEN_FAILED;
    GError *e = NULL;
    *hsum = new_handle(H_SUMMARY, libmsi_summary_info_new(db, updates, &e));
    drop(&e);
    g_object_unref(db);
    return *hsum ? OK : E_FUNCTION_FAILED;
}

unsigned MsiSummaryInfoGetPropertyW(int hsum, unsigned prop, uint32_t *type, int *ival,
                                    int64_t *ft, uint16_t *buf, uint32_t *cch)
{
    void *si = get(hsum, H_SUMMARY);
    if (!si) return E_INVALID_HANDLE;
    GError *e = NULL;
    unsigned rc = OK;
    switch (libmsi_summary_info_get_property_type(si, prop, &e)) {
    case 1: *type = prop == 1 ? 2 : 3; *ival = libmsi_summary_info_get_int(si, prop, &e); break;   /* VT_I2 / VT_I4 */
    case 2: *type = 30; rc = put(libmsi_summary_info_get_string(si, prop, &e), buf, cch); break; /* VT_LPSTR */
    case 3: *type = 64; if (ft) *ft = (int64_t)libmsi_summary_info_get_filetime(si, prop, &e); break;
    default: *type = 0; if (cch) *cch = 0; break;                                                 /* VT_EMPTY */
    }
    drop(&e);
    g_object_unref(si);
    return rc;
}

/* ---- sessions (a product's package opened read-only, nothing is run) ---- */
static int ui_level = 1; /* INSTALLUILEVEL_DEFAULT */
int MsiSetInternalUI(int level, void *hwnd) { (void)hwnd; int old = ui_level; ui_level = level; return old; }

unsigned MsiOpenPackageExW(const uint16_t *path, unsigned options, int *hsession)
{
    (void)options;
    char *p = u8(path);
    *hsession = new_handle(H_SESSION, open_db(p));
    g_free(p);
    return *hsession ? OK : 1619; /* ERROR_INSTALL_PACKAGE_OPEN_FAILED */
}

int MsiGetLastErrorRecord(void) { return 0; /* no extended error information */ }

int MsiGetMode(int hsession, int mode) { (void)hsession; (void)mode; return 0; }

int MsiGetActiveDatabase(int hsession)
{
    void *db = get(hsession, H_SESSION);
    return db ? new_handle(H_DB, db) : 0;
}

/* ---- the state file: installed products and applied patches ---- */
typedef struct { char kind[16], a[256], b[1024], c[1024]; } Line;
static Line lines[512];
static int nlines;

static const char *state_path(void) { return getenv("QUADARO_MSI_STATE"); }

static void load(void)
{
    char buf[2400];
    nlines = 0;
    FILE *f = state_path() ? fopen(state_path(), "r") : NULL;
    if (!f) return;
    while (nlines < 512 && fgets(buf, sizeof buf, f)) {
        Line *l = &lines[nlines];
        buf[strcspn(buf, "\r\n")] = 0;
        if (sscanf(buf, "%15[^\t]\t%255[^\t]\t%1023[^\t]\t%1023[^\t]", l->kind, l->a, l->b, l->c) == 4) nlines++;
    }
    fclose(f);
}

static int save(void)
{
    FILE *f = state_path() ? fopen(state_path(), "w") : NULL;
    if (!f) return E_FUNCTION_FAILED;
    for (int i = 0; i < nlines; i++)
        if (lines[i].kind[0]) fprintf(f, "%s\t%s\t%s\t%s\n", lines[i].kind, lines[i].a, lines[i].b, lines[i].c);
    fclose(f);
    return OK;
}

static Line *product(const char *code)
{
    for (int i = 0; i < nlines; i++)
        if (!strcmp(lines[i].kind, "product") && code && !strcasecmp(lines[i].a, code)) return &lines[i];
    return NULL;
}

static Line *patch(const char *productCode, const char *patchCode)
{
    for (int i = 0; i < nlines; i++)
        if (!strcmp(lines[i].kind, "patch") && (!productCode || !strcasecmp(lines[i].a, productCode)) &&
            patchCode && !strcasecmp(lines[i].b, patchCode)) return &lines[i];
    return NULL;
}

/* MsiEnumProductsEx / MsiEnumPatchesEx share this: the index-th matching line. */
static Line *nth(const char *kind, const char *code, unsigned index)
{
    for (int i = 0; i < nlines; i++)
        if (!strcmp(lines[i].kind, kind) && (!code || !*code || !strcasecmp(lines[i].a, code)) && index-- == 0)
            return &lines[i];
    return NULL;
}

static void put39(const char *s, uint16_t *buf) { uint32_t n = 39; if (buf) put(s, buf, &n); }
static void no_sid(uint16_t *sid, uint32_t *cch) { if (sid && cch && *cch) sid[0] = 0; if (cch) *cch = 0; }

unsigned MsiEnumProductsExW(const uint16_t *code, const uint16_t *sid, int context, unsigned index,
                            uint16_t *outCode, int *outContext, uint16_t *outSid, uint32_t *cchSid)
{
    (void)sid; (void)context;
    char *c = u8(code);
    load();
    Line *l = nth("product", c, index);
    g_free(c);
    if (!l) return E_NO_MORE_ITEMS;
    put39(l->a, outCode);
    if (outContext) *outContext = CONTEXT_MACHINE;
    no_sid(outSid, cchSid);
    return OK;
}

unsigned MsiEnumPatchesExW(const uint16_t *productCode, const uint16_t *sid, int context, unsigned filter,
                           unsigned index, uint16_t *patchCode, uint16_t *targetProduct, int *outContext,
                           uint16_t *outSid, uint32_t *cchSid)
{
    (void)sid; (void)context; (void)filter;
    char *c = u8(productCode);
    load();
    Line *l = nth("patch", c, index);
    g_free(c);
    if (!l) return E_NO_MORE_ITEMS;
    put39(l->b, patchCode);
    put39(l->a, targetProduct);
    if (outContext) *outContext = CONTEXT_MACHINE;
    no_sid(outSid, cchSid);
    return OK;
}

static unsigned product_info(const uint16_t *code, const uint16_t *property, uint16_t *buf, uint32_t *cch)
{
    char *c = u8(code), *p = u8(property);
    load();
    Line *l = product(c);
    unsigned rc = !l ? E_UNKNOWN_PRODUCT
                : !strcmp(p, "LocalPackage") ? put(l->b, buf, cch)
                : !strcmp(p, "VersionString") ? put(l->c, buf, cch) : E_UNKNOWN_PROPERTY;
    g_free(c); g_free(p);
    return rc;
}

unsigned MsiGetProductInfoW(const uint16_t *code, const uint16_t *property, uint16_t *buf, uint32_t *cch)
{
    return product_info(code, property, buf, cch);
}

unsigned MsiGetProductInfoExW(const uint16_t *code, const uint16_t *sid, int context, const uint16_t *property,
                              uint16_t *buf, uint32_t *cch)
{
    (void)sid; (void)context;
    return product_info(code, property, buf, cch);
}

unsigned MsiGetPatchInfoExW(const uint16_t *patchCode, const uint16_t *productCode, const uint16_t *sid,
                            int context, const uint16_t *property, uint16_t *buf, uint32_t *cch)
{
    (void)sid; (void)context;
    char *pc = u8(patchCode), *c = u8(productCode), *p = u8(property);
    load();
    Line *l = patch(c, pc);
    unsigned rc = !product(c) ? E_UNKNOWN_PRODUCT : !l ? E_UNKNOWN_PATCH
                : !strcmp(p, "LocalPackage") ? put(l->c, buf, cch) : E_UNKNOWN_PROPERTY;
    g_free(pc); g_free(c); g_free(p);
    return rc;
}

unsigned MsiOpenProductW(const uint16_t *code, int *hsession)
{
    char *c = u8(code);
    load();
    Line *l = product(c);
    g_free(c);
    *hsession = 0;
    if (!l) return E_UNKNOWN_PRODUCT;
    *hsession = new_handle(H_SESSION, open_db(l->b));
    return *hsession ? OK : 1619;
}

/* ---- applying and removing patches ---- */
/* A patch's codes from its summary info: template = target product codes separated by ';',
 * revision number = the patch code first. */
static int patch_codes(const char *path, char *targets, char *code)
{
    void *db = open_db(path), *si = NULL;
    GError *e = NULL;
    if (db) si = libmsi_summary_info_new(db, 0, &e);
    drop(&e);
    if (!si) { if (db) g_object_unref(db); return 0; }
    const char *t = libmsi_summary_info_get_string(si, 7, &e); drop(&e);
    const char *r = libmsi_summary_info_get_string(si, 9, &e); drop(&e);
    snprintf(targets, 1024, "%s", t ? t : "");
    snprintf(code, 39, "%s", r ? r : "");
    g_object_unref(si);
    g_object_unref(db);
    return *code == '{';
}

static int copy_file(const char *from, const char *to)
{
    char buf[65536];
    size_t n;
    FILE *in = fopen(from, "rb"), *out = in ? fopen(to, "wb") : NULL;
    if (out) while ((n = fread(buf, 1, sizeof buf, in)) > 0) fwrite(buf, 1, n, out);
    if (in) fclose(in);
    return out && fclose(out) == 0;
}

unsigned MsiApplyPatchW(const uint16_t *patchPath, const uint16_t *installPackage, int type, const uint16_t *commandLine)
{
    (void)installPackage; (void)type; (void)commandLine;
    char targets[1024], code[39], *path = u8(patchPath);
    int ok = patch_codes(path, targets, code);
    unsigned rc = ok ? E_PATCH_TARGET_NOT_FOUND : E_PATCH_OPEN_FAILED;
    char *rest = NULL;
    load();
    for (char *t = ok ? strtok_r(targets, ";", &rest) : NULL; t; t = strtok_r(NULL, ";", &rest)) {
        if (!product(t)) continue;
        rc = OK;
        if (patch(t, code) || nlines >= 512) continue;
        /* Like msi.dll, keep a cached copy as the patch's LocalPackage: beside the state file. */
        Line *l = &lines[nlines++];
        char dir[1024];
        snprintf(dir, sizeof dir, "%s", state_path());
        snprintf(l->kind, sizeof l->kind, "patch");
        snprintf(l->a, sizeof l->a, "%s", t);
        snprintf(l->b, sizeof l->b, "%s", code);
        snprintf(l->c, sizeof l->c, "%s/%s.msp", dirname(dir), code);
        if (!copy_file(path, l->c)) { g_free(path); return E_FUNCTION_FAILED; }
    }
    g_free(path);
    return rc == OK ? save() : rc;
}

/* Whether a patch allows removal: its MsiPatchMetadata AllowRemoval is 1. */
static int removable(const char *path)
{
    GError *e = NULL;
    void *db = open_db(path), *q = NULL, *rec = NULL;
    if (db) q = libmsi_query_new(db, "SELECT `Value` FROM `MsiPatchMetadata` WHERE `Property` = 'AllowRemoval'", &e);
    drop(&e);
    if (q && libmsi_query_execute(q, NULL, &e)) rec = libmsi_query_fetch(q, &e);
    drop(&e);
    int yes = rec && libmsi_record_get_int(rec, 1) == 1;
    if (rec) g_object_unref(rec);
    if (q) g_object_unref(q);
    if (db) g_object_unref(db);
    return yes;
}

unsigned MsiRemovePatchesW(const uint16_t *patchList, const uint16_t *productCode, int type, const uint16_t *props)
{
    (void)type; (void)props;
    char *list = u8(patchList), *c = u8(productCode), targets[1024], code[39];
    char *rest = NULL;
    load();
    unsigned rc = product(c) ? OK : E_UNKNOWN_PRODUCT;
    for (char *p = rc ? NULL : strtok_r(list, ";", &rest); p && !rc; p = strtok_r(NULL, ";", &rest)) {
        Line *l = NULL;
        if (*p == '{') l = patch(c, p);                     /* a patch code ... */
        else if (patch_codes(p, targets, code)) l = patch(c, code); /* ... or a patch package */
        if (!l) rc = E_UNKNOWN_PATCH;
        else if (!removable(l->c)) rc = E_PATCH_REMOVAL_UNSUPPORTED;
        else { remove(l->c); l->kind[0] = 0; }
    }
    g_free(list); g_free(c);
    return rc ? rc : save();
}

/* ---- kernel32 FormatMessageW: text for the codes above ---- */
unsigned FormatMessageW(unsigned flags, void *source, unsigned id, unsigned lang, uint16_t *buf, unsigned size, void *args)
{
    (void)flags; (void)source; (void)lang; (void)args;
    static const struct { unsigned id; const char *text; } texts[] = {
        { E_INVALID_HANDLE, "The handle is invalid." },
        { E_INVALID_PARAMETER, "The parameter is incorrect." },
        { E_OPEN_FAILED, "The system cannot open the device or file specified." },
        { E_BAD_QUERY, "SQL query syntax invalid or unsupported." },
        { E_UNKNOWN_PRODUCT, "This action is only valid for products that are currently installed." },
        { E_UNKNOWN_PROPERTY, "Unknown property." },
        { 1619, "This installation package could not be opened." },
        { E_FUNCTION_FAILED, "Function failed during execution." },
        { E_PATCH_OPEN_FAILED, "This update package could not be opened." },
        { E_PATCH_TARGET_NOT_FOUND, "The upgrade cannot be installed by the Windows Installer service because the program to be upgraded may be missing, or the upgrade may update a different version of the program." },
        { E_PATCH_REMOVAL_UNSUPPORTED, "Uninstallation of the update package is not supported." },
        { E_UNKNOWN_PATCH, "The update is not applied to this product." },
    };
    for (size_t i = 0; i < sizeof texts / sizeof texts[0]; i++)
        if (texts[i].id == id) { uint32_t n = size; return put(texts[i].text, buf, &n) == OK ? n : 0; }
    return 0;
}
