/*
 * Stand-in for TSPatch.dll, the platform's native background download helper
 * (on Windows it drives the Background Intelligent Transfer Service).
 * Here: jobs live in a mutex-guarded in-process table, each transfer runs in
 * its own pthread using libcurl (http://, https://, file://) into a temporary
 * file next to the target, which TSPatchFinalize moves into place.
 * Strings cross the boundary as UTF-16 (CharSet.Unicode); bool is a 4-byte int.
 */
#include <curl/curl.h>
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

enum { ST_NOTFOUND, ST_ACTIVE, ST_TRANSFERRED, ST_FINALIZED, ST_SUSPENDED, ST_ERROR };

typedef struct job {
    struct job *next;
    char guid[39];
    char *url, *target, *tmp;
    int state;
    int cancel;
    int has_thread;
    pthread_t thread;
    curl_off_t now, total;
    char message[CURL_ERROR_SIZE + 64];
    int code;
} job;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_once_t curl_once = PTHREAD_ONCE_INIT;
static job *jobs;

/* ---- UTF-16 <-> UTF-8 ---- */

static char *from16(const uint16_t *s)
{
    size_t n = 0, o = 0;
    char *r;
    if (!s) return NULL;
    while (s[n]) n++;
    if (!(r = malloc(n * 3 + 1))) return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        else if (c >= 0xD800 && c < 0xE000)
            c = 0xFFFD;
        if (c < 0x80) r[o++] = (char)c;
        else if (c < 0x800) { r[o++] = 0xC0 | (c >> 6); r[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { r[o++] = 0xE0 | (c >> 12); r[o++] = 0x80 | ((c >> 6) & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
        else { r[o++] = 0xF0 | (c >> 18); r[o++] = 0x80 | ((c >> 12) & 0x3F); r[o++] = 0x80 | ((c >> 6) & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
    }
    r[o] = 0;
    return r;
}

/* Copies UTF-8 s into out (len UTF-16 units incl. the NUL), truncating. */
static void to16(const char *s, uint16_t *out, int len)
{
    const unsigned char *p = (const unsigned char *)s;
    int o = 0;
    if (!out || len <= 0) return;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        else if (c >= 0x80) c = 0xFFFD;
        for (; more && (*p & 0xC0) == 0x80; more--) c = (c << 6) | (*p++ & 0x3F);
        if (more) c = 0xFFFD;
        if (c >= 0x10000) {
            if (o + 2 >= len) break;
            c -= 0x10000;
            out[o++] = 0xD800 + (c >> 10);
            out[o++] = 0xDC00 + (c & 0x3FF);
        } else {
            if (o + 1 >= len) break;
            out[o++] = (uint16_t)c;
        }
    }
    out[o] = 0;
}

/* ---- job table (callers hold lock) ---- */

static job *find(const uint16_t *guid16)
{
    char *g = from16(guid16);
    job *j = NULL;
    if (g)
        for (j = jobs; j && strcasecmp(j->guid, g); j = j->next) ;
    free(g);
    return j;
}

static void unlink_job(job *j)
{
    for (job **pp = &jobs; *pp; pp = &(*pp)->next)
        if (*pp == j) { *pp = j->next; return; }
}

static void free_job(job *j)
{
    free(j->url); free(j->target); free(j->tmp); free(j);
}

static void set_error(job *j, const char *msg, int code)
{
    snprintf(j->message, sizeof j->message, "%s", msg);
    j->code = code;
    j->state = ST_ERROR;
}

static void new_guid(char *out)
{
    unsigned char b[16];
    FILE *f = fopen("/dev/urandom", "rb");
    if (!f || fread(b, 1, sizeof b, f) != sizeof b) {
        srand((unsigned)time(NULL) ^ (unsigned)getpid() ^ (unsigned)(uintptr_t)out);
        for (int i = 0; i < 16; i++) b[i] = (unsigned char)rand();
    }
    if (f) fclose(f);
    b[6] = (b[6] & 0x0F) | 0x40;
    b[8] = (b[8] & 0x3F) | 0x80;
    sprintf(out, "{%02X%02X%02X%02X-%02X%02X-%02X%02X-%02X%02X-%02X%02X%02X%02X%02X%02X}",
            b[0], b[1], b[2], b[3], b[4], b[5], b[6], b[7],
            b[8], b[9], b[10], b[11], b[12], b[13], b[14], b[15]);
}

/* ---- transfer thread ---- */

static int on_progress(void *p, curl_off_t dltotal, curl_off_t dlnow, curl_off_t ut, curl_off_t un)
{
    job *j = p;
    int stop;
    (void)ut; (void)un;
    pthread_mutex_lock(&lock);
    j->now = dlnow;
    if (dltotal > 0) j->total = dltotal;
    stop = j->cancel;
    pthread_mutex_unlock(&lock);
    return stop;
}

static void init_curl(void) { curl_global_init(CURL_GLOBAL_DEFAULT); }

static void *transfer(void *p)
{
    job *j = p;
    char err[CURL_ERROR_SIZE] = "", msg[sizeof j->message];
    CURLcode rc = CURLE_FAILED_INIT;
    long status = 0;
    int code = 0, closed;
    curl_off_t got = 0;
    FILE *f = fopen(j->tmp, "wb");

    if (!f) {
        code = errno;
        snprintf(msg, sizeof msg, "cannot create %s: %s", j->tmp, strerror(code));
    } else {
        CURL *c = curl_easy_init();
        if (c) {
            curl_easy_setopt(c, CURLOPT_URL, j->url);
            curl_easy_setopt(c, CURLOPT_PROTOCOLS_STR, "http,https,file");
            curl_easy_setopt(c, CURLOPT_FOLLOWLOCATION, 1L);
            curl_easy_setopt(c, CURLOPT_FAILONERROR, 1L);
            curl_easy_setopt(c, CURLOPT_NOSIGNAL, 1L);
            curl_easy_setopt(c, CURLOPT_WRITEDATA, f);
            curl_easy_setopt(c, CURLOPT_ERRORBUFFER, err);
            curl_easy_setopt(c, CURLOPT_NOPROGRESS, 0L);
            curl_easy_setopt(c, CURLOPT_XFERINFOFUNCTION, on_progress);
            curl_easy_setopt(c, CURLOPT_XFERINFODATA, j);
            rc = curl_easy_perform(c);
            curl_easy_getinfo(c, CURLINFO_RESPONSE_CODE, &status);
            curl_easy_getinfo(c, CURLINFO_SIZE_DOWNLOAD_T, &got);
            curl_easy_cleanup(c);
        }
        closed = fclose(f) == 0;
        if (rc == CURLE_HTTP_RETURNED_ERROR && status >= 400) {
            code = (int)status;
            snprintf(msg, sizeof msg, "HTTP %ld", status);
        } else if (rc != CURLE_OK) {
            code = (int)rc;
            snprintf(msg, sizeof msg, "%s", err[0] ? err : curl_easy_strerror(rc));
        } else if (!closed) {
            code = errno;
            snprintf(msg, sizeof msg, "cannot write %s: %s", j->tmp, strerror(code));
        }
    }

    pthread_mutex_lock(&lock);
    if (code) {
        set_error(j, msg, code);
    } else {
        j->now = j->total = got;
        j->state = ST_TRANSFERRED;
    }
    pthread_mutex_unlock(&lock);
    return NULL;
}

/* ---- exports ---- */

EXPORT int TSPatchDownload(uint16_t *jobGuid, int guidLength, const uint16_t *url,
                           const uint16_t *targetPath, const uint16_t *description, int resume)
{
    job *j;
    (void)description;
    if (!jobGuid || guidLength < (int)sizeof j->guid || !url || !targetPath)
        return 0;
    pthread_once(&curl_once, init_curl);
    if (!(j = calloc(1, sizeof *j)))
        return 0;
    j->url = from16(url);
    j->target = from16(targetPath);
    new_guid(j->guid);
    if (j->target && (j->tmp = malloc(strlen(j->target) + 16)))
        sprintf(j->tmp, "%s.%.8s.tmp", j->target, j->guid + 1);
    if (!j->url || !j->tmp) {
        free_job(j);
        return 0;
    }
    j->state = resume ? ST_ACTIVE : ST_SUSPENDED;

    pthread_mutex_lock(&lock);
    j->next = jobs;
    jobs = j;
    if (resume) {
        if (pthread_create(&j->thread, NULL, transfer, j) == 0)
            j->has_thread = 1;
        else
            set_error(j, "cannot start transfer thread", errno);
    }
    pthread_mutex_unlock(&lock);

    to16(j->guid, jobGuid, guidLength);
    return 1;
}

EXPORT int TSPatchStatus(const uint16_t *jobGuid)
{
    int st;
    pthread_mutex_lock(&lock);
    job *j = find(jobGuid);
    st = j ? j->state : ST_NOTFOUND;
    pthread_mutex_unlock(&lock);
    return st;
}

EXPORT int TSPatchDLProgress(const uint16_t *jobGuid)
{
    int pct = -1;
    pthread_mutex_lock(&lock);
    job *j = find(jobGuid);
    if (j && (j->state == ST_TRANSFERRED || j->state == ST_FINALIZED))
        pct = 100;
    else if (j && j->total > 0)
        pct = (int)(j->now * 100 / j->total);
    pthread_mutex_unlock(&lock);
    return pct < 0 ? pct : pct > 100 ? 100 : pct;
}

EXPORT int TSPatchFinalize(const uint16_t *jobGuid)
{
    int ok = 0;
    pthread_t t;
    int join = 0;
    pthread_mutex_lock(&lock);
    job *j = find(jobGuid);
    if (j && j->state == ST_TRANSFERRED) {
        if (rename(j->tmp, j->target) == 0) {
            j->state = ST_FINALIZED;
            ok = 1;
            if (j->has_thread) { t = j->thread; j->has_thread = 0; join = 1; }
        }
    }
    pthread_mutex_unlock(&lock);
    if (join)
        pthread_join(t, NULL);   /* the thread has already stored its result */
    return ok;
}

EXPORT int TSPatchDownloadCancel(const uint16_t *jobGuid)
{
    pthread_mutex_lock(&lock);
    job *j = find(jobGuid);
    if (j) {
        unlink_job(j);
        j->cancel = 1;
    }
    pthread_mutex_unlock(&lock);
    if (!j)
        return 0;
    if (j->has_thread)
        pthread_join(j->thread, NULL);
    if (j->state != ST_FINALIZED)
        unlink(j->tmp);
    free_job(j);
    return 1;
}

EXPORT int TSPatchGetErrorDetailsEx(const uint16_t *jobGuid, uint16_t *message, int messageLength, int *errorCode)
{
    int ok = 0;
    pthread_mutex_lock(&lock);
    job *j = find(jobGuid);
    if (j && j->state == ST_ERROR) {
        to16(j->message, message, messageLength);
        if (errorCode) *errorCode = j->code;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}
