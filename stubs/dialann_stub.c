/*
 * Stand-in for the native tracing library, which can't be had here. Built from this file by the
 * build into DIALANN64C.DLL (and copied as libDIALANN32C.so) beside the test and example
 * assemblies. It exports the functions that Dialann.Part/src/Native64.cs and Native32.cs declare.
 *
 * DIALANN_LOG names the log file (standard output when unset); DIALANN_DATA names the settings
 * data file: hex digits, two a byte, white space ignored, bit n is bit n%8 of byte n/8.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/syscall.h>
#include <time.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

#define OPT_FLUSH     0x0001
#define OPT_RESTART   0x0002
#define OPT_TERMINATE 0x0004
#define OPT_TIME      0x0010
#define OPT_LTIME     0x0020
#define OPT_TICK      0x0040
#define OPT_MODULE    0x0100
#define OPT_PID       0x0200
#define OPT_TID       0x0400
#define OPT_FREETEXT  0x1000

typedef int32_t (*callback_t)(const uint16_t *msg);

static pthread_mutex_t g_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static FILE *g_log;
static int g_bol = 1;
static uint16_t g_opt;
static uint16_t g_indent;
static char *g_freetext;
static __thread char *t_threadname;
static int g_pause = 1;
static callback_t g_callback;
static int g_mutex_depth;
static long g_mutex_owner;

/* ---- text ---- */

static char *utf8(const uint16_t *w)
{
    size_t n = 0, o = 0;
    while (w && w[n]) n++;
    char *s = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        }
        if (c < 0x80) {
            s[o++] = c;
        } else if (c < 0x800) {
            s[o++] = 0xC0 | (c >> 6);
            s[o++] = 0x80 | (c & 0x3F);
        } else if (c < 0x10000) {
            s[o++] = 0xE0 | (c >> 12);
            s[o++] = 0x80 | ((c >> 6) & 0x3F);
            s[o++] = 0x80 | (c & 0x3F);
        } else {
            s[o++] = 0xF0 | (c >> 18);
            s[o++] = 0x80 | ((c >> 12) & 0x3F);
            s[o++] = 0x80 | ((c >> 6) & 0x3F);
            s[o++] = 0x80 | (c & 0x3F);
        }
    }
    s[o] = 0;
    return s;
}

static long thread_id(void)
{
    return (long)syscall(SYS_gettid);
}

static double clock_now(clockid_t id)
{
    struct timespec ts;
    clock_gettime(id, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

/* ---- log ---- */

static FILE *log_file(void)
{
    if (! g_log) {
        const char *path = getenv("DIALANN_LOG");
        g_log = (path && *path) ? fopen(path, "a") : NULL;
        if (! g_log) {
            g_log = stdout;
        }
    }
    return g_log;
}

static void put_time(FILE *f, int utc)
{
    struct timespec ts;
    struct tm tm;
    char buf[32];
    clock_gettime(CLOCK_REALTIME, &ts);
    if (utc) {
        gmtime_r(&ts.tv_sec, &tm);
    } else {
        localtime_r(&ts.tv_sec, &tm);
    }
    strftime(buf, sizeof buf, "%Y-%m-%d %H:%M:%S", &tm);
    fprintf(f, "[%s.%03ld%s] ", buf, ts.tv_nsec / 1000000, utc ? "Z" : "");
}

static void put_prefix(FILE *f)
{
    if (g_opt & OPT_TIME)     put_time(f, 1);
    if (g_opt & OPT_LTIME)    put_time(f, 0);
    if (g_opt & OPT_TICK)     fprintf(f, "[%lld] ", (long long)(clock_now(CLOCK_MONOTONIC) * 1000));
    if (g_opt & OPT_MODULE)   fprintf(f, "[%s] ", program_invocation_short_name);
    if (g_opt & OPT_PID)      fprintf(f, "[pid %d] ", (int)getpid());
    if (g_opt & OPT_TID)      fprintf(f, "[tid %ld%s%s] ", thread_id(), t_threadname ? " " : "", t_threadname ? t_threadname : "");
    if (g_opt & OPT_FREETEXT) fprintf(f, "[%s] ", g_freetext ? g_freetext : "");
    for (unsigned i = 0; i < g_indent; i++) {
        fputs("  ", f);
    }
}

/* Writes text; each line starts with what the options ask for and its indent. */
static void log_write(const char *text, int newline)
{
    pthread_mutex_lock(&g_lock);
    if (! (g_opt & OPT_TERMINATE)) {
        FILE *f = log_file();
        for (const char *p = text; *p; p++) {
            if (g_bol) {
                put_prefix(f);
                g_bol = 0;
            }
            fputc(*p, f);
            g_bol = (*p == '\n');
        }
        if (newline) {
            if (g_bol) {
                put_prefix(f);
            }
            fputc('\n', f);
            g_bol = 1;
        }
        if (g_opt & OPT_FLUSH) {
            fflush(f);
        }
    }
    pthread_mutex_unlock(&g_lock);
}

static void log_line(const char *fmt, ...) __attribute__((format(printf, 1, 2)));
static void log_line(const char *fmt, ...)
{
    char buf[1024];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(buf, sizeof buf, fmt, ap);
    va_end(ap);
    log_write(buf, 1);
}

static void wide_write(const uint16_t *msg, int newline)
{
    char *s = utf8(msg);
    log_write(s, newline);
    free(s);
}

void Dialann_wprint(const uint16_t *msg)   { wide_write(msg, 0); }
void Dialann_wprintln(const uint16_t *msg) { wide_write(msg, 1); }

/* ---- options and indent ---- */

static void set_options(uint16_t opt)
{
    pthread_mutex_lock(&g_lock);
    g_opt = opt;
    if ((opt & OPT_RESTART) && log_file() != stdout) {
        fflush(g_log);
        if (ftruncate(fileno(g_log), 0) != 0) {
            perror("DIALANN_LOG");
        }
        g_bol = 1;
    }
    pthread_mutex_unlock(&g_lock);
}

uint16_t Dialann_setopt(uint16_t opt)
{
    uint16_t old = g_opt;
    set_options(opt);
    return old;
}

void Dialann_setopt2(uint16_t opt1, uint16_t opt0)
{
    set_options((g_opt | opt1) & ~opt0);
}

uint16_t Dialann_getopt(void)
{
    return g_opt;
}

void Dialann_setopt_freetext(const uint16_t *msg)
{
    pthread_mutex_lock(&g_lock);
    free(g_freetext);
    g_freetext = utf8(msg);
    pthread_mutex_unlock(&g_lock);
}

void Dialann_setopt_threadname(const uint16_t *msg)
{
    free(t_threadname);
    t_threadname = utf8(msg);
}

void Dialann_indent(void)
{
    g_indent++;
}

void Dialann_unindent(void)
{
    if (g_indent > 0) {
        g_indent--;
    }
}

uint16_t Dialann_set_indent(uint16_t set)
{
    uint16_t old = g_indent;
    g_indent = set;
    return old;
}

/* ---- settings data ---- */

static uint32_t read_bits(uint32_t ofs, unsigned size)
{
    unsigned char bytes[8192];
    size_t count = 0;
    int hi = -1, c;
    const char *path = getenv("DIALANN_DATA");
    FILE *f = path ? fopen(path, "r") : NULL;
    if (f) {
        while (count < sizeof bytes && (c = fgetc(f)) != EOF) {
            int v = (c >= '0' && c <= '9') ? c - '0' : (c >= 'a' && c <= 'f') ? c - 'a' + 10
                  : (c >= 'A' && c <= 'F') ? c - 'A' + 10 : -1;
            if (v < 0) {
                continue;
            }
            if (hi < 0) {
                hi = v;
            } else {
                bytes[count++] = (unsigned char)(hi << 4 | v);
                hi = -1;
            }
        }
        fclose(f);
    }
    uint32_t bits = 0;
    for (unsigned i = 0; i < size && i < 32; i++) {
        uint64_t bit = (uint64_t)ofs + i;
        if (bit / 8 < count && (bytes[bit / 8] >> (bit % 8) & 1)) {
            bits |= 1u << i;
        }
    }
    return bits;
}

uint32_t Dialann_read_data(uint16_t ofs, uint16_t size)
{
    return read_bits(ofs, size);
}

int Dialann_isprint(uint32_t num)
{
    return (int)read_bits(num, 1);
}

/* ---- screenshots ---- */

static int x_error;
static int on_x_error(Display *d, XErrorEvent *e)
{
    (void)d;
    x_error = e->error_code;
    return 0;
}

static int write_bmp(const char *path, XImage *img, Visual *vis)
{
    FILE *f = fopen(path, "wb");
    if (! f) {
        return -1;
    }
    int w = img->width, h = img->height, row = (w * 3 + 3) & ~3;
    uint32_t size = 54 + (uint32_t)row * h;
    unsigned char hdr[54] = { 'B', 'M' };
    uint32_t v[] = { size, 0, 54, 40, (uint32_t)w, (uint32_t)h };
    memcpy(hdr + 2, v, sizeof v);
    hdr[26] = 1;
    hdr[28] = 24;
    uint32_t image = (uint32_t)row * h;
    memcpy(hdr + 34, &image, 4);
    fwrite(hdr, 1, sizeof hdr, f);
    unsigned char *line = calloc(1, row);
    unsigned long masks[3] = { vis->blue_mask, vis->green_mask, vis->red_mask }, top[3];
    int shift[3];
    for (int k = 0; k < 3; k++) {
        for (shift[k] = 0; masks[k] && ! (masks[k] >> shift[k] & 1); shift[k]++) {
        }
        top[k] = masks[k] >> shift[k];
    }
    for (int y = h - 1; y >= 0; y--) {
        for (int x = 0; x < w; x++) {
            unsigned long px = XGetPixel(img, x, y);
            for (int k = 0; k < 3; k++) {
                line[x * 3 + k] = top[k] ? (unsigned char)(((px & masks[k]) >> shift[k]) * 255 / top[k]) : 0;
            }
        }
        fwrite(line, 1, row, f);
    }
    free(line);
    return fclose(f);
}

static void screenshot(const uint16_t *file, unsigned long window, int focus)
{
    char *path = utf8(file);
    Display *d = XOpenDisplay(NULL);
    if (! d) {
        log_line("screenshot %s: error: no display", path);
        free(path);
        return;
    }
    XErrorHandler old = XSetErrorHandler(on_x_error);
    x_error = 0;
    Window win = window ? (Window)window : DefaultRootWindow(d);
    if (focus) {
        int revert;
        XGetInputFocus(d, &win, &revert);
    }
    XWindowAttributes attr;
    XImage *img = NULL;
    if (win != None && win != PointerRoot && XGetWindowAttributes(d, win, &attr) && ! x_error) {
        img = XGetImage(d, win, 0, 0, attr.width, attr.height, AllPlanes, ZPixmap);
        XSync(d, False);
    }
    if (! img || x_error) {
        log_line("screenshot %s: error: window 0x%lx can't be read", path, (unsigned long)win);
    } else if (attr.visual->class != TrueColor || write_bmp(path, img, attr.visual) != 0) {
        log_line("screenshot %s: error: %s", path, attr.visual->class != TrueColor ? "not a TrueColor visual" : strerror(errno));
    } else {
        log_line("screenshot %s: %dx%d", path, img->width, img->height);
    }
    if (img) {
        XDestroyImage(img);
    }
    XSetErrorHandler(old);
    XCloseDisplay(d);
    free(path);
}

void Dialann_screenshot1(const uint16_t *file, void *hwnd)
{
    screenshot(file, (unsigned long)hwnd, 0);
}

void Dialann_screenshot2(const uint16_t *file, uint32_t ctrl)
{
    screenshot(file, 0, ctrl != 0);
}

/* ---- pause ---- */

int Dialann_ispause(void)
{
    return g_pause;
}

void Dialann_set_callback(callback_t callback)
{
    g_callback = callback;
}

void Dialann_clr_callback(void)
{
    g_callback = NULL;
}

void Dialann_wpauseln_core(const uint16_t *msg)
{
    wide_write(msg, 1);
    callback_t callback = g_callback;
    if (g_pause && callback && callback(msg) != 0) {
        g_pause = 0;
    }
}

/* ---- stopwatches and counters ---- */

/* EStopwatch: 1 Frq, 2 Tick, 3 Time, 4 Cpu, 5 LCpu; ECounter: 1 Tick, 2 Time, 3 Cnt. */
struct clock_kind { clockid_t id; double scale; const char *unit; };
static const struct clock_kind stopwatch_clocks[] = {
    { CLOCK_MONOTONIC, 1e3, "ms" }, { CLOCK_MONOTONIC, 1e9, "ns" }, { CLOCK_MONOTONIC, 1e3, "ms" },
    { CLOCK_REALTIME, 1, "s" }, { CLOCK_PROCESS_CPUTIME_ID, 1e6, "us" }, { CLOCK_THREAD_CPUTIME_ID, 1e6, "us" },
};
static const struct clock_kind counter_clocks[] = {
    { CLOCK_MONOTONIC, 1e3, "ms" }, { CLOCK_MONOTONIC, 1e3, "ms" }, { CLOCK_REALTIME, 1, "s" }, { CLOCK_MONOTONIC, 0, "" },
};

struct label { char *code; long hits; double total; struct label *next; };
struct slot {
    uint16_t ofs;
    int ctrl, started;
    double start;
    char place[512];
    long count;
    struct label *labels;
    struct slot *next;
};
static struct slot *g_stopwatches, *g_counters;

static struct slot *slot_of(struct slot **list, uint16_t ofs)
{
    struct slot *s;
    for (s = *list; s; s = s->next) {
        if (s->ofs == ofs) {
            return s;
        }
    }
    s = calloc(1, sizeof *s);
    s->ofs = ofs;
    s->next = *list;
    *list = s;
    return s;
}

static const struct clock_kind *kind_of(const struct clock_kind *table, int count, int ctrl)
{
    return &table[(ctrl > 0 && ctrl < count) ? ctrl : 0];
}
#define KIND_OF(table, ctrl) kind_of(table, (int)(sizeof table / sizeof table[0]), ctrl)

void Dialann_stopwatch_open(int ctrl, uint16_t ofs)
{
    pthread_mutex_lock(&g_lock);
    struct slot *s = slot_of(&g_stopwatches, ofs);
    s->ctrl = ctrl;
    s->started = 0;
    pthread_mutex_unlock(&g_lock);
}

void Dialann_stopwatch_start_sub(uint16_t ofs, const char *path, const char *func, int line)
{
    pthread_mutex_lock(&g_lock);
    struct slot *s = slot_of(&g_stopwatches, ofs);
    snprintf(s->place, sizeof s->place, "%s(%d) %s", path ? path : "???", line, func ? func : "");
    s->started = 1;
    s->start = clock_now(KIND_OF(stopwatch_clocks, s->ctrl)->id);
    pthread_mutex_unlock(&g_lock);
}

void Dialann_stopwatch_ifstart_sub(uint32_t num, uint16_t ofs, const char *path, const char *func, int line)
{
    if (Dialann_isprint(num)) {
        Dialann_stopwatch_start_sub(ofs, path, func, line);
    }
}

void Dialann_stopwatch_println_sub(uint16_t ofs, const char *path, const char *func, int line)
{
    pthread_mutex_lock(&g_lock);
    struct slot *s = slot_of(&g_stopwatches, ofs);
    const struct clock_kind *k = KIND_OF(stopwatch_clocks, s->ctrl);
    if (s->started) {
        log_line("stopwatch %u: %.6g %s from %s to %s(%d) %s", ofs, (clock_now(k->id) - s->start) * k->scale,
                 k->unit, s->place, path ? path : "???", line, func ? func : "");
    } else {
        log_line("stopwatch %u: not started, at %s(%d) %s", ofs, path ? path : "???", line, func ? func : "");
    }
    pthread_mutex_unlock(&g_lock);
}

static void counter_empty(struct slot *s)
{
    while (s->labels) {
        struct label *l = s->labels;
        s->labels = l->next;
        free(l->code);
        free(l);
    }
    s->count = 0;
}

void Dialann_counter_open(int ctrl, uint16_t cat)
{
    pthread_mutex_lock(&g_lock);
    struct slot *s = slot_of(&g_counters, cat);
    counter_empty(s);
    s->ctrl = ctrl;
    s->started = 0;
    pthread_mutex_unlock(&g_lock);
}

void Dialann_counter_start(uint16_t cat)
{
    pthread_mutex_lock(&g_lock);
    struct slot *s = slot_of(&g_counters, cat);
    s->started = 1;
    s->start = clock_now(KIND_OF(counter_clocks, s->ctrl)->id);
    pthread_mutex_unlock(&g_lock);
}

void Dialann_counter_ifstart(uint32_t num, uint16_t cat)
{
    if (Dialann_isprint(num)) {
        Dialann_counter_start(cat);
    }
}

void Dialann_counter_raise(uint16_t cat, const uint16_t *code)
{
    char *text = utf8(code);
    pthread_mutex_lock(&g_lock);
    struct slot *s = slot_of(&g_counters, cat);
    const struct clock_kind *k = KIND_OF(counter_clocks, s->ctrl);
    struct label *l;
    for (l = s->labels; l && strcmp(l->code, text) != 0; l = l->next) {
    }
    if (! l) {
        l = calloc(1, sizeof *l);
        l->code = text;
        text = NULL;
        struct label **end = &s->labels;
        while (*end) {
            end = &(*end)->next;
        }
        *end = l;
    }
    l->hits++;
    if (k->scale != 0 && s->started) {
        l->total += (clock_now(k->id) - s->start) * k->scale;
    }
    pthread_mutex_unlock(&g_lock);
    free(text);
}

void Dialann_counter_clear(uint16_t cat)
{
    pthread_mutex_lock(&g_lock);
    counter_empty(slot_of(&g_counters, cat));
    pthread_mutex_unlock(&g_lock);
}

void Dialann_counter_increment(uint16_t cat)
{
    pthread_mutex_lock(&g_lock);
    slot_of(&g_counters, cat)->count++;
    pthread_mutex_unlock(&g_lock);
}

void Dialann_counter_println(uint16_t cat)
{
    pthread_mutex_lock(&g_lock);
    struct slot *s = slot_of(&g_counters, cat);
    const struct clock_kind *k = KIND_OF(counter_clocks, s->ctrl);
    log_line("counter %u: count %ld", cat, s->count);
    for (struct label *l = s->labels; l; l = l->next) {
        if (k->scale != 0) {
            log_line("counter %u: %s: %ld hits, %.6g %s", cat, l->code, l->hits, l->total, k->unit);
        } else {
            log_line("counter %u: %s: %ld hits", cat, l->code, l->hits);
        }
    }
    pthread_mutex_unlock(&g_lock);
}

/* ---- mutex check ---- */

void Dialann_add_mutexcheck(void)
{
    pthread_mutex_lock(&g_lock);
    long me = thread_id();
    if (g_mutex_depth > 0 && g_mutex_owner != me) {
        log_line("mutexcheck: warning: thread %ld entered while thread %ld is inside", me, g_mutex_owner);
    }
    if (g_mutex_depth++ == 0) {
        g_mutex_owner = me;
    }
    pthread_mutex_unlock(&g_lock);
}

void Dialann_sub_mutexcheck(void)
{
    pthread_mutex_lock(&g_lock);
    if (g_mutex_depth == 0) {
        log_line("mutexcheck: warning: thread %ld left without entering", thread_id());
    } else {
        g_mutex_depth--;
    }
    pthread_mutex_unlock(&g_lock);
}
