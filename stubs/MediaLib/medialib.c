/*
 * Stand-in for MediaLib.dll, the program's native media engine (a Windows DLL that can't be had here).
 * Built into libMediaLib.so, which Mono loads for DllImport("MediaLib.dll") from beside the assembly.
 * It does the work through Debian's ffmpeg command-line tool and libavformat:
 *  - FFMpegCommand runs a '|'-separated ffmpeg argv (inputs injected from the video_path/audio_path
 *    fields), reports progress and is cancelled by SetConvertState(2); with video_path=custom it
 *    renders the timeline loaded by TimelineSetting/Set*Track (010 TimelineBuilder);
 *  - CaptureImage, GetStreamInfo and AnalyzeMedia read media files;
 *  - OpenMedia ... GetMediaInfo are a plain player: one ffmpeg child decodes scaled frames, which
 *    Play (the 20 ms tick) draws into the SetRenderHwnd X11 window. No audio is played.
 * Callers pass strings as byte[] without a NUL: under Mono the array length is the word at ptr-8.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <locale.h>
#include <pthread.h>
#include <signal.h>
#include <spawn.h>
#include <stdarg.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

#include <libavformat/avformat.h>
#include <libavutil/channel_layout.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

#define EXPORT __attribute__((visibility("default")))
#define PLAYER_FPS 25

typedef int (*CSCallback)(void *arg);

extern char **environ;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static locale_t g_c_locale;

/* ------------------------------------------------------------------------------------------------ */
/* small helpers                                                                                    */

/* Copies a string passed as a managed byte[] (no NUL; Mono keeps the length just before the data). */
static char *arg_str(const uint8_t *p)
{
    if (p == NULL)
        return NULL;
    uint64_t n = *(const uint64_t *)(p - 8);
    if (n > (1u << 28) || memchr(p, 0, n) != NULL)
        n = strlen((const char *)p);
    return strndup((const char *)p, n);
}

typedef struct
{
    char *s;
    size_t len, cap;
} strbuf;

static void sb_printf(strbuf *b, const char *fmt, ...)
{
    for (;;)
    {
        va_list ap;
        va_start(ap, fmt);
        int n = vsnprintf(b->s ? b->s + b->len : NULL, b->s ? b->cap - b->len : 0, fmt, ap);
        va_end(ap);
        if (b->s && (size_t)n < b->cap - b->len)
        {
            b->len += n;
            return;
        }
        b->cap = (b->cap + n + 1) * 2;
        b->s = realloc(b->s, b->cap);
    }
}

typedef struct
{
    char **v;
    int n, cap;
} strvec;

static void sv_push(strvec *a, const char *s)
{
    if (a->n + 2 > a->cap)
    {
        a->cap = a->cap ? a->cap * 2 : 32;
        a->v = realloc(a->v, a->cap * sizeof(char *));
    }
    a->v[a->n++] = strdup(s);
    a->v[a->n] = NULL;
}

static void sv_pushf(strvec *a, const char *fmt, ...)
{
    char buf[64];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(buf, sizeof buf, fmt, ap);
    va_end(ap);
    sv_push(a, buf);
}

static void sv_free(strvec *a)
{
    for (int i = 0; i < a->n; i++)
        free(a->v[i]);
    free(a->v);
    a->v = NULL;
    a->n = a->cap = 0;
}

/* ffmpeg wants '.' decimals whatever LC_NUMERIC the host process set. */
static double parse_num(const char *s)
{
    if (s == NULL)
        return 0;
    char buf[64];
    snprintf(buf, sizeof buf, "%s", s);
    for (char *c = buf; *c; c++)
        if (*c == ',')
            *c = '.';
    return strtod_l(buf, NULL, g_c_locale);
}

static double now_sec(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

/* Windows paths are case-insensitive (TimelineBuilder lowercases the music paths): find the file whose
 * name matches ignoring case when the exact one does not exist. */
static char *resolve_path(const char *path)
{
    struct stat st;
    if (path == NULL || stat(path, &st) == 0 || path[0] != '/')
        return path ? strdup(path) : NULL;
    char *out = strdup("");
    char *copy = strdup(path), *save = NULL;
    for (char *part = strtok_r(copy, "/", &save); part; part = strtok_r(NULL, "/", &save))
    {
        char *dirpath = *out ? out : "/";
        char *match = NULL;
        DIR *d = opendir(dirpath);
        for (struct dirent *e; d && (e = readdir(d));)
        {
            if (strcmp(e->d_name, part) == 0 || (!match && strcasecmp(e->d_name, part) == 0))
            {
                free(match);
                match = strdup(e->d_name);
            }
        }
        if (d)
            closedir(d);
        char *next;
        if (asprintf(&next, "%s/%s", out, match ? match : part) < 0)
            next = NULL;
        free(match);
        free(out);
        out = next;
    }
    free(copy);
    return out;
}

/* Starts a child with stdin from /dev/null; stdout to a new pipe (*out_fd) or /dev/null. */
static pid_t spawn(char **argv, int *out_fd, int quiet)
{
    int fds[2] = {-1, -1};
    if (out_fd && pipe2(fds, O_CLOEXEC) != 0)
        return -1;
    posix_spawn_file_actions_t fa;
    posix_spawnattr_t at;
    posix_spawn_file_actions_init(&fa);
    posix_spawn_file_actions_addopen(&fa, 0, "/dev/null", O_RDONLY, 0);
    if (out_fd)
        posix_spawn_file_actions_adddup2(&fa, fds[1], 1);
    else
        posix_spawn_file_actions_addopen(&fa, 1, "/dev/null", O_WRONLY, 0);
    if (quiet)
        posix_spawn_file_actions_addopen(&fa, 2, "/dev/null", O_WRONLY, 0);
    posix_spawnattr_init(&at);
    sigset_t none, def;
    sigemptyset(&none);
    sigemptyset(&def);
    sigaddset(&def, SIGPIPE);
    sigaddset(&def, SIGINT);
    sigaddset(&def, SIGTERM);
    sigaddset(&def, SIGQUIT);
    sigaddset(&def, SIGCHLD);
    posix_spawnattr_setsigmask(&at, &none);
    posix_spawnattr_setsigdefault(&at, &def);
    posix_spawnattr_setflags(&at, POSIX_SPAWN_SETSIGMASK | POSIX_SPAWN_SETSIGDEF);
    pid_t pid;
    int rc = posix_spawnp(&pid, argv[0], &fa, &at, argv, environ);
    posix_spawn_file_actions_destroy(&fa);
    posix_spawnattr_destroy(&at);
    if (out_fd)
    {
        close(fds[1]);
        if (rc != 0)
            close(fds[0]);
        *out_fd = rc == 0 ? fds[0] : -1;
    }
    return rc == 0 ? pid : -1;
}

static int wait_exit(pid_t pid)
{
    int status;
    while (waitpid(pid, &status, 0) < 0)
        if (errno != EINTR)
            return 255;
    if (WIFEXITED(status))
        return WEXITSTATUS(status);
    return 255;
}

/* Opens a media file with libavformat (fmt forces a demuxer, as ffmpeg's -f before -i). */
static AVFormatContext *open_media(const char *path, const char *fmt)
{
    AVFormatContext *ctx = NULL;
    const AVInputFormat *ifmt = fmt ? av_find_input_format(fmt) : NULL;
    AVDictionary *opts = NULL;
    if (fmt && strcmp(fmt, "concat") == 0)
        av_dict_set(&opts, "safe", "0", 0);
    int rc = avformat_open_input(&ctx, path, ifmt, &opts);
    av_dict_free(&opts);
    if (rc < 0)
        return NULL;
    if (avformat_find_stream_info(ctx, NULL) < 0)
    {
        avformat_close_input(&ctx);
        return NULL;
    }
    return ctx;
}

/* Duration in µs, or -1. */
static int64_t media_duration(AVFormatContext *ctx)
{
    if (ctx->duration > 0)
        return ctx->duration;
    int64_t best = -1;
    for (unsigned i = 0; i < ctx->nb_streams; i++)
    {
        AVStream *st = ctx->streams[i];
        if (st->duration > 0)
        {
            int64_t d = av_rescale_q(st->duration, st->time_base, AV_TIME_BASE_Q);
            if (d > best)
                best = d;
        }
    }
    return best;
}

static int64_t probe_duration(const char *path, const char *fmt)
{
    AVFormatContext *ctx = open_media(path, fmt);
    if (ctx == NULL)
        return -1;
    int64_t d = media_duration(ctx);
    avformat_close_input(&ctx);
    return d;
}

static int probe_has_audio(const char *path)
{
    AVFormatContext *ctx = open_media(path, NULL);
    if (ctx == NULL)
        return 0;
    int has = av_find_best_stream(ctx, AVMEDIA_TYPE_AUDIO, -1, -1, NULL, 0) >= 0;
    avformat_close_input(&ctx);
    return has;
}

/* ------------------------------------------------------------------------------------------------ */
/* fields (SetField) and progress                                                                   */

typedef struct field
{
    char *key, *val;
    struct field *next;
} field;

static field *g_fields;
static CSCallback g_progress_cb;

static void fields_set(field **list, const char *key, char *val)
{
    for (field *f = *list; f; f = f->next)
    {
        if (strcmp(f->key, key) == 0)
        {
            free(f->val);
            f->val = val;
            return;
        }
    }
    field *f = calloc(1, sizeof *f);
    f->key = strdup(key);
    f->val = val;
    f->next = *list;
    *list = f;
}

/* Returns a copy (or NULL); take g_lock around it for the global list. */
static char *fields_get(field *list, const char *key)
{
    for (field *f = list; f; f = f->next)
        if (strcmp(f->key, key) == 0)
            return f->val ? strdup(f->val) : NULL;
    return NULL;
}

static char *global_field(const char *key)
{
    pthread_mutex_lock(&g_lock);
    char *v = fields_get(g_fields, key);
    pthread_mutex_unlock(&g_lock);
    return v;
}

typedef struct
{
    int RemainingTime;
    int Progress;
} ProgressInfo;

static void report_progress(int pct, int remaining)
{
    pthread_mutex_lock(&g_lock);
    CSCallback cb = g_progress_cb;
    pthread_mutex_unlock(&g_lock);
    ProgressInfo info = {remaining, pct};
    if (cb)
        cb(&info);
}

/* The running command, for SetConvertState(2). */
static pid_t g_job_pid;
static int g_job_running, g_job_cancel;

/* Runs ffmpeg (argv[0]) with "-progress pipe:1" in its argv; total_sec > 0 gives percentages. */
static int run_job(char **argv, double total_sec)
{
    pthread_mutex_lock(&g_lock);
    g_job_running = 1;
    g_job_cancel = 0;
    pthread_mutex_unlock(&g_lock);

    int fd;
    pid_t pid = spawn(argv, &fd, 0);
    pthread_mutex_lock(&g_lock);
    g_job_pid = pid;
    if (pid > 0 && g_job_cancel)
        kill(pid, SIGTERM);
    pthread_mutex_unlock(&g_lock);

    int ret = 127;
    if (pid > 0)
    {
        double started = now_sec(), out_sec = 0;
        int last = -1;
        FILE *in = fdopen(fd, "r");
        char *line = NULL;
        size_t cap = 0;
        while (getline(&line, &cap, in) > 0)
        {
            if (strncmp(line, "out_time_us=", 12) == 0)
                out_sec = atoll(line + 12) / 1e6;
            else if (strncmp(line, "progress=", 9) == 0 && total_sec > 0)
            {
                int pct = (int)(out_sec * 100 / total_sec);
                pct = pct < 0 ? 0 : pct > 99 ? 99 : pct;
                if (pct != last)
                {
                    double spent = now_sec() - started;
                    last = pct;
                    report_progress(pct, pct > 0 ? (int)(spent * (100 - pct) / pct) : 0);
                }
            }
        }
        free(line);
        fclose(in);
        ret = wait_exit(pid);
    }

    pthread_mutex_lock(&g_lock);
    g_job_running = 0;
    g_job_pid = 0;
    if (g_job_cancel && ret == 0)
        ret = 255;
    pthread_mutex_unlock(&g_lock);
    if (ret == 0)
        report_progress(100, 0);
    return ret;
}

static void ffmpeg_base(strvec *a)
{
    sv_push(a, "ffmpeg");
    sv_push(a, "-hide_banner");
    sv_push(a, "-nostdin");
    sv_push(a, "-nostats");
    sv_push(a, "-loglevel");
    sv_push(a, "error");
    sv_push(a, "-progress");
    sv_push(a, "pipe:1");
}

/* Longest input of an ffmpeg argv in seconds, honouring -ss/-t/-to before each -i and output -t/-to. */
static double argv_total(char **args, int n)
{
    double total = -1, ss = 0, t = -1, to = -1;
    const char *fmt = NULL;
    for (int i = 0; i < n; i++)
    {
        const char *a = args[i], *v = i + 1 < n ? args[i + 1] : NULL;
        if (v == NULL)
            break;
        if (strcmp(a, "-ss") == 0)
            ss = parse_num(v), i++;
        else if (strcmp(a, "-t") == 0)
            t = parse_num(v), i++;
        else if (strcmp(a, "-to") == 0)
            to = parse_num(v), i++;
        else if (strcmp(a, "-f") == 0)
            fmt = v, i++;
        else if (strcmp(a, "-i") == 0)
        {
            int64_t us = probe_duration(v, fmt);
            double d = us > 0 ? us / 1e6 - ss : -1;
            if (to >= 0 && (d < 0 || to - ss < d))
                d = to - ss;
            if (t >= 0 && (d < 0 || t < d))
                d = t;
            if (d > total)
                total = d;
            ss = 0, t = to = -1, fmt = NULL;
            i++;
        }
    }
    /* options left after the last input belong to the output */
    if (to >= 0 && (total < 0 || to < total))
        total = to;
    if (t >= 0 && (total < 0 || t < total))
        total = t;
    return total;
}

/* ------------------------------------------------------------------------------------------------ */
/* timeline (010 TimelineBuilder)                                                                   */

/* Layouts shared with 010_TimelineBuilder/src/TimelineContexts.cs (Mono marshals the strings as UTF-8). */
typedef struct
{
    const char *method;
    const char *name;
    float duration;
} TransitionContext;

typedef struct
{
    const char *name;
    float end;
} MotionContext;

typedef struct
{
    const char *path;
    int type; /* WxMediaType: 0 video, 1 image, 2 audio */
    float start;
    float end;
    int volume;
    TransitionContext transition;
    MotionContext motion;
} VideoContext;

typedef struct
{
    const char *path;
    int type;
    float end;
    float offset;
    int volume;
    float fadein;
    float fadeout;
} AudioContext;

typedef struct
{
    int64_t duration;
} MediaInfomation;

typedef struct
{
    int fps, width, height, sample_rate, channels;
    unsigned int back_color;
} TimelineSettings;

static TimelineSettings g_timeline = {25, 640, 360, 44100, 2, 0};
static VideoContext *g_videos;
static int g_video_count;
static AudioContext *g_audios;
static int g_audio_count;

static char *dup_or_null(const char *s)
{
    return s ? strdup(s) : NULL;
}

static void free_videos(void)
{
    for (int i = 0; i < g_video_count; i++)
    {
        free((char *)g_videos[i].path);
        free((char *)g_videos[i].transition.method);
        free((char *)g_videos[i].transition.name);
        free((char *)g_videos[i].motion.name);
    }
    free(g_videos);
    g_videos = NULL;
    g_video_count = 0;
}

static void free_audios(void)
{
    for (int i = 0; i < g_audio_count; i++)
        free((char *)g_audios[i].path);
    free(g_audios);
    g_audios = NULL;
    g_audio_count = 0;
}

/* "\data\trans\shader\Wipe Left.frag" -> "wipeleft" */
static void base_name(const char *path, char *out, size_t size)
{
    const char *b = path;
    for (const char *c = path; *c; c++)
        if (*c == '/' || *c == '\\')
            b = c + 1;
    size_t n = 0;
    const char *dot = strrchr(b, '.');
    for (const char *c = b; *c && c != dot && n + 1 < size; c++)
        if (isalnum((unsigned char)*c))
            out[n++] = tolower((unsigned char)*c);
    out[n] = 0;
}

/* The ffmpeg xfade transition nearest to a theme's shader, AviSynth or image transition. */
static const char *xfade_name(const TransitionContext *t)
{
    static const char *names[] = {
        "fade", "wipeleft", "wiperight", "wipeup", "wipedown", "slideleft", "slideright", "slideup", "slidedown",
        "circlecrop", "rectcrop", "distance", "fadeblack", "fadewhite", "radial", "smoothleft", "smoothright",
        "smoothup", "smoothdown", "circleopen", "circleclose", "vertopen", "vertclose", "horzopen", "horzclose",
        "dissolve", "pixelize", "diagtl", "diagtr", "diagbl", "diagbr", "hlslice", "hrslice", "vuslice", "vdslice",
        "hblur", "fadegrays", "wipetl", "wipetr", "wipebl", "wipebr", "squeezeh", "squeezev", "zoomin", NULL};
    static const char *near[][2] = {
        {"dissolve", "dissolve"}, {"wipe", "wipeleft"}, {"slide", "slideleft"}, {"push", "slideleft"},
        {"circle", "circleopen"}, {"iris", "circleopen"}, {"radial", "radial"}, {"clock", "radial"},
        {"pixel", "pixelize"}, {"mosaic", "pixelize"}, {"blur", "hblur"}, {"black", "fadeblack"},
        {"white", "fadewhite"}, {"gray", "fadegrays"}, {"grey", "fadegrays"}, {"zoom", "zoomin"},
        {"squeeze", "squeezeh"}, {"slice", "hlslice"}, {"diag", "diagtl"}, {"door", "horzopen"},
        {"barn", "vertopen"}, {"smooth", "smoothleft"}, {NULL, NULL}};
    char b[128];
    base_name(t->name ? t->name : "", b, sizeof b);
    for (int i = 0; names[i]; i++)
        if (strcmp(b, names[i]) == 0)
            return names[i];
    for (int i = 0; near[i][0]; i++)
        if (strstr(b, near[i][0]))
            return near[i][1];
    return "fade";
}

static int shown(const VideoContext *v)
{
    return v->path != NULL;
}

static int has_transition(const VideoContext *v)
{
    return v->transition.duration > 0 &&
           ((v->transition.method && *v->transition.method) || (v->transition.name && *v->transition.name));
}

static double transition_time(const VideoContext *v, const VideoContext *next)
{
    double t = v->transition.duration;
    if (t > v->end - v->start)
        t = v->end - v->start;
    if (t > next->end - next->start)
        t = next->end - next->start;
    return t;
}

/* zoompan for a photo's motion ("zoom in move left" ...), over the frame scaled to twice the size. */
static void motion_filter(strbuf *f, const VideoContext *v, int fps, int w, int h)
{
    char b[128];
    base_name(v->motion.name, b, sizeof b);
    int zin = strstr(b, "zoomin") != NULL;
    int move = strstr(b, "move") != NULL;
    double frames = v->motion.end > 0 ? v->motion.end * fps : 1;
    char p[64], z[128], x[128], y[128];
    snprintf(p, sizeof p, "min(on/%.3f\\,1)", frames);
    /* zoom in shrinks the picture (1.2 -> 1.0), zoom out enlarges it; a move keeps room to pan */
    double lo = move ? 1.1 : 1.0;
    if (zin)
        snprintf(z, sizeof z, "%.2f-0.2*%s", lo + 0.2, p);
    else
        snprintf(z, sizeof z, "%.2f+0.2*%s", lo, p);
    snprintf(x, sizeof x, "(iw-iw/zoom)/2");
    snprintf(y, sizeof y, "(ih-ih/zoom)/2");
    if (strstr(b, "moveleft"))
        snprintf(x, sizeof x, "(iw-iw/zoom)*%s", p);
    else if (strstr(b, "moveright"))
        snprintf(x, sizeof x, "(iw-iw/zoom)*(1-%s)", p);
    else if (strstr(b, "moveup"))
        snprintf(y, sizeof y, "(ih-ih/zoom)*%s", p);
    else if (strstr(b, "movedown"))
        snprintf(y, sizeof y, "(ih-ih/zoom)*(1-%s)", p);
    sb_printf(f, "zoompan=z='%s':x='%s':y='%s':d=1:s=%dx%d:fps=%d,", z, x, y, w, h, fps);
}

/* Renders the stored timeline: photos for their time with their motion, clips trimmed, each item's
 * transition into the next as an xfade (the outgoing item is held for the transition, so the length
 * stays the sum of the items), music trimmed, faded, placed and mixed with the clips' sound. */
static int render_timeline(char **rest, int nrest)
{
    strvec a = {0};
    strbuf f = {0};
    double total = 0;
    int audio_n = 0, ret = 1;
    char tmpl[] = "/tmp/medialib-timeline-XXXXXX";

    pthread_mutex_lock(&g_lock);
    TimelineSettings s = g_timeline;
    int fps = s.fps > 0 ? s.fps : 25, w = s.width, h = s.height;
    int ch = s.channels > 0 ? s.channels : 2, sr = s.sample_rate > 0 ? s.sample_rate : 44100;
    char layout[64];
    AVChannelLayout cl;
    av_channel_layout_default(&cl, ch);
    av_channel_layout_describe(&cl, layout, sizeof layout);
    char color[16];
    snprintf(color, sizeof color, "0x%06X", s.back_color & 0xFFFFFF);

    ffmpeg_base(&a);
    int input = 0, seg = 0;
    VideoContext *prev = NULL;
    for (int i = 0; i < g_video_count; i++)
    {
        VideoContext *v = &g_videos[i];
        double d = v->end - v->start;
        if (!shown(v))
            continue;
        /* held for the transition into the next shown item: min(transition, this, next) */
        double hold = 0;
        int next = i + 1;
        while (next < g_video_count && !shown(&g_videos[next]))
            next++;
        if (next < g_video_count && has_transition(v))
            hold = transition_time(v, &g_videos[next]);
        char *path = resolve_path(v->path);
        if (v->type == 1)
        {
            sv_push(&a, "-loop");
            sv_push(&a, "1");
            sv_push(&a, "-framerate");
            sv_pushf(&a, "%d", fps);
            sv_push(&a, "-t");
            sv_pushf(&a, "%.3f", d + hold);
            sv_push(&a, "-i");
            sv_push(&a, path);
            if (v->motion.name && *v->motion.name)
            {
                sb_printf(&f, "[%d:v]scale=%d:%d:force_original_aspect_ratio=decrease,pad=%d:%d:-1:-1:color=%s,setsar=1,",
                          input, w * 2, h * 2, w * 2, h * 2, color);
                motion_filter(&f, v, fps, w, h);
            }
            else
                sb_printf(&f, "[%d:v]", input);
        }
        else
        {
            sv_push(&a, "-ss");
            sv_pushf(&a, "%.3f", v->start);
            sv_push(&a, "-t");
            sv_pushf(&a, "%.3f", d);
            sv_push(&a, "-i");
            sv_push(&a, path);
            sb_printf(&f, "[%d:v]", input);
        }
        sb_printf(&f, "scale=%d:%d:force_original_aspect_ratio=decrease,pad=%d:%d:-1:-1:color=%s,setsar=1,fps=%d,format=yuv420p,",
                  w, h, w, h, color, fps);
        /* a clip is held on its last frame for the transition (and if its picture ends early) */
        if (v->type != 1)
            sb_printf(&f, "tpad=stop_mode=clone:stop_duration=%.3f,", d + hold);
        sb_printf(&f, "trim=duration=%.3f,setpts=PTS-STARTPTS[s%d];\n", d + hold, seg);
        if (v->type != 1 && v->volume > 0 && probe_has_audio(path))
        {
            sb_printf(&f, "[%d:a]asetpts=PTS-STARTPTS,aformat=sample_fmts=fltp:sample_rates=%d:channel_layouts=%s,volume=%.2f,adelay=%d:all=1[a%d];\n",
                      input, sr, layout, v->volume / 100.0, (int)(total * 1000), audio_n++);
        }
        free(path);
        /* xfade into this item when the previous one has a transition, else a plain cut */
        if (prev == NULL)
            sb_printf(&f, "[s0]null[v0];\n");
        else if (has_transition(prev))
            sb_printf(&f, "[v%d][s%d]xfade=transition=%s:duration=%.3f:offset=%.3f[v%d];\n",
                      seg - 1, seg, xfade_name(&prev->transition), transition_time(prev, v), total, seg);
        else
            sb_printf(&f, "[v%d][s%d]concat=n=2:v=1:a=0[v%d];\n", seg - 1, seg, seg);
        prev = v;
        total += d;
        input++;
        seg++;
    }

    for (int i = 0; i < g_audio_count && seg > 0; i++)
    {
        AudioContext *m = &g_audios[i];
        double end = m->end, fi = m->fadein, fo = m->fadeout;
        if (end <= 0 || m->path == NULL)
            continue;
        if (fi + fo > end)
        {
            fi = fi * end / (fi + fo);
            fo = end - fi;
        }
        char *path = resolve_path(m->path);
        sv_push(&a, "-i");
        sv_push(&a, path);
        free(path);
        sb_printf(&f, "[%d:a]atrim=end=%.3f,asetpts=PTS-STARTPTS,aformat=sample_fmts=fltp:sample_rates=%d:channel_layouts=%s,volume=%.2f,",
                  input, end, sr, layout, m->volume / 100.0);
        if (fi > 0)
            sb_printf(&f, "afade=t=in:st=0:d=%.3f,", fi);
        if (fo > 0)
            sb_printf(&f, "afade=t=out:st=%.3f:d=%.3f,", end - fo, fo);
        sb_printf(&f, "adelay=%d:all=1[a%d];\n", (int)(m->offset * 1000), audio_n++);
        input++;
    }
    pthread_mutex_unlock(&g_lock);

    if (seg == 0)
        goto done;
    sb_printf(&f, "[v%d]null[vout]", seg - 1);
    if (audio_n > 0)
    {
        sb_printf(&f, ";\n");
        for (int i = 0; i < audio_n; i++)
            sb_printf(&f, "[a%d]", i);
        if (audio_n > 1)
            sb_printf(&f, "amix=inputs=%d:duration=longest:normalize=0,", audio_n);
        else
            sb_printf(&f, "anull,");
        sb_printf(&f, "apad=whole_dur=%.3f,atrim=end=%.3f[aout]", total, total);
    }

    int tfd = mkstemp(tmpl);
    if (tfd < 0)
        goto done;
    ssize_t written = write(tfd, f.s, f.len);
    close(tfd);
    if (written != (ssize_t)f.len)
    {
        unlink(tmpl);
        goto done;
    }
    sv_push(&a, "-filter_complex_script");
    sv_push(&a, tmpl);
    sv_push(&a, "-map");
    sv_push(&a, "[vout]");
    sv_push(&a, "-c:v");
    sv_push(&a, "libx264");
    sv_push(&a, "-preset");
    sv_push(&a, "veryfast");
    sv_push(&a, "-pix_fmt");
    sv_push(&a, "yuv420p");
    sv_push(&a, "-r");
    sv_pushf(&a, "%d", fps);
    if (audio_n > 0)
    {
        sv_push(&a, "-map");
        sv_push(&a, "[aout]");
        sv_push(&a, "-c:a");
        sv_push(&a, "aac");
        sv_push(&a, "-ar");
        sv_pushf(&a, "%d", sr);
        sv_push(&a, "-ac");
        sv_pushf(&a, "%d", ch);
    }
    for (int i = 0; i < nrest; i++)
        sv_push(&a, rest[i]);
    ret = run_job(a.v, total);
    unlink(tmpl);
done:
    free(f.s);
    sv_free(&a);
    return ret;
}

EXPORT void *Initialize(const char *company, const char *product, int mode)
{
    (void)company, (void)product, (void)mode;
    return &g_timeline;
}

EXPORT void *TimelineSetting(int fps, int width, int height, int sampleRate, int channels, unsigned int backColor)
{
    if (fps <= 0 || width <= 0 || height <= 0)
        return NULL;
    pthread_mutex_lock(&g_lock);
    g_timeline = (TimelineSettings){fps, width, height, sampleRate, channels, backColor};
    pthread_mutex_unlock(&g_lock);
    return &g_timeline;
}

EXPORT int SetVideoTrack(const VideoContext *videos, int length)
{
    pthread_mutex_lock(&g_lock);
    free_videos();
    g_videos = calloc(length > 0 ? length : 1, sizeof(VideoContext));
    for (int i = 0; i < length; i++)
    {
        g_videos[i] = videos[i];
        g_videos[i].path = dup_or_null(videos[i].path);
        g_videos[i].transition.method = dup_or_null(videos[i].transition.method);
        g_videos[i].transition.name = dup_or_null(videos[i].transition.name);
        g_videos[i].motion.name = dup_or_null(videos[i].motion.name);
    }
    g_video_count = length > 0 ? length : 0;
    pthread_mutex_unlock(&g_lock);
    return 0;
}

EXPORT int SetAudioTrack(const AudioContext *audios, int length)
{
    pthread_mutex_lock(&g_lock);
    free_audios();
    g_audios = calloc(length > 0 ? length : 1, sizeof(AudioContext));
    for (int i = 0; i < length; i++)
    {
        g_audios[i] = audios[i];
        g_audios[i].path = dup_or_null(audios[i].path);
    }
    g_audio_count = length > 0 ? length : 0;
    pthread_mutex_unlock(&g_lock);
    return 0;
}

/* The program sends these tracks empty (their contexts carry no fields): nothing to keep. */
EXPORT int SetFilterTrack(const void *filters, int length)
{
    (void)filters, (void)length;
    return 0;
}

EXPORT int SetTextTrack(const void *texts, int length)
{
    (void)texts, (void)length;
    return 0;
}

EXPORT int SetSubVideoTrack(const void *videos, int length)
{
    (void)videos, (void)length;
    return 0;
}

EXPORT void *AnalyzeMedia(const uint8_t *path)
{
    static MediaInfomation info[16];
    static int next;
    char *p = arg_str(path);
    char *real = resolve_path(p);
    int64_t d = real ? probe_duration(real, NULL) : -1;
    free(real);
    free(p);
    if (d <= 0)
        return NULL;
    pthread_mutex_lock(&g_lock);
    MediaInfomation *mi = &info[next++ % 16];
    mi->duration = d;
    pthread_mutex_unlock(&g_lock);
    return mi;
}

/* ------------------------------------------------------------------------------------------------ */
/* commands                                                                                         */

EXPORT int Init(int debug)
{
    av_log_set_level(debug ? AV_LOG_ERROR : AV_LOG_QUIET);
    return 0;
}

EXPORT int SetProgressCallback(CSCallback cb)
{
    pthread_mutex_lock(&g_lock);
    g_progress_cb = cb;
    pthread_mutex_unlock(&g_lock);
    return 0;
}

EXPORT void SetField(const char *key, const uint8_t *value)
{
    if (key == NULL)
        return;
    char *v = arg_str(value);
    pthread_mutex_lock(&g_lock);
    fields_set(&g_fields, key, v);
    pthread_mutex_unlock(&g_lock);
}

EXPORT int SetConvertState(int state)
{
    pthread_mutex_lock(&g_lock);
    if (state == 2 && g_job_running)
    {
        g_job_cancel = 1;
        if (g_job_pid > 0)
            kill(g_job_pid, SIGTERM);
    }
    pthread_mutex_unlock(&g_lock);
    return 0;
}

EXPORT intptr_t FFMpegCommand(const uint8_t *command)
{
    char *cmd = arg_str(command);
    if (cmd == NULL)
        return -1;
    locale_t old = uselocale(g_c_locale);
    strvec args = {0};
    char *save = NULL;
    for (char *t = strtok_r(cmd, "|", &save); t; t = strtok_r(NULL, "|", &save))
        sv_push(&args, t);
    free(cmd);
    int first = args.n > 0 && (strcmp(args.v[0], "ffmpeg") == 0 || strcmp(args.v[0], "ffmpeg.exe") == 0);
    char **rest = args.v + first;
    int nrest = args.n - first;

    char *video = global_field("video_path"), *audio = global_field("audio_path");
    char *audio_index = global_field("audio_index");
    int ret;
    if (video && strcmp(video, "custom") == 0)
        ret = render_timeline(rest, nrest);
    else
    {
        strvec a = {0};
        ffmpeg_base(&a);
        int base = a.n;
        if (video)
        {
            sv_push(&a, "-i");
            sv_push(&a, video);
        }
        if (audio)
        {
            sv_push(&a, "-i");
            sv_push(&a, audio);
        }
        if (video && audio && audio_index && atoi(audio_index) >= 1)
        {
            sv_push(&a, "-map");
            sv_push(&a, "0:v:0");
            sv_push(&a, "-map");
            sv_push(&a, "1:a:0");
        }
        for (int i = 0; i < nrest; i++)
            sv_push(&a, rest[i]);
        ret = run_job(a.v, argv_total(a.v + base, a.n - base));
        sv_free(&a);
    }
    free(video);
    free(audio);
    free(audio_index);
    sv_free(&args);
    uselocale(old);
    return ret;
}

/* Writes the frame at the given second to out (a .jpg); non-NULL on success. */
EXPORT void *CaptureImage(const uint8_t *file, float second, const char *out)
{
    char *in = arg_str(file);
    if (in == NULL || out == NULL)
    {
        free(in);
        return NULL;
    }
    locale_t old = uselocale(g_c_locale);
    strvec a = {0};
    sv_push(&a, "ffmpeg");
    sv_push(&a, "-hide_banner");
    sv_push(&a, "-nostdin");
    sv_push(&a, "-loglevel");
    sv_push(&a, "error");
    sv_push(&a, "-ss");
    sv_pushf(&a, "%.3f", second);
    sv_push(&a, "-i");
    sv_push(&a, in);
    sv_push(&a, "-frames:v");
    sv_push(&a, "1");
    sv_push(&a, "-q:v");
    sv_push(&a, "2");
    sv_push(&a, "-update");
    sv_push(&a, "1");
    sv_push(&a, "-y");
    sv_push(&a, out);
    pid_t pid = spawn(a.v, NULL, 0);
    int ret = pid > 0 ? wait_exit(pid) : 127;
    sv_free(&a);
    free(in);
    uselocale(old);
    return ret == 0 ? (void *)1 : NULL;
}

/* Record layout of Zenvitor.VideoEditor.Helper.Stream_Info (CharSet.Unicode, 1824 bytes). */
typedef struct
{
    int index;
    int codec_type;
    int SampleRate;
    uint16_t channel_layout[256];
    uint16_t language[256];
    uint8_t title[256];
    uint16_t codec_name[256];
    int64_t BitRate;
    double FrameRate;
} Stream_Info;

_Static_assert(offsetof(Stream_Info, language) == 524, "Stream_Info.language");
_Static_assert(offsetof(Stream_Info, title) == 1036, "Stream_Info.title");
_Static_assert(offsetof(Stream_Info, BitRate) == 1808, "Stream_Info.BitRate");
_Static_assert(sizeof(Stream_Info) == 1824, "Stream_Info size");

static void utf8_to_utf16(const char *s, uint16_t *out, int size)
{
    int n = 0;
    const unsigned char *p = (const unsigned char *)(s ? s : "");
    while (*p && n + 1 < size)
    {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more)
            c &= 0x3F >> more;
        for (; more && (*p & 0xC0) == 0x80; more--)
            c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000 && n + 2 < size)
        {
            c -= 0x10000;
            out[n++] = 0xD800 | (c >> 10);
            out[n++] = 0xDC00 | (c & 0x3FF);
        }
        else if (c < 0x10000)
            out[n++] = c;
    }
    out[n] = 0;
}

EXPORT void *GetStreamInfo(const uint8_t *path, int *size, int64_t *duration)
{
    /* per thread: callers on several threads probe at once, each copying its own result */
    static __thread void *last;
    static __thread size_t last_len;
    *size = 0;
    *duration = 0;
    char *p = arg_str(path);
    AVFormatContext *ctx = p ? open_media(p, NULL) : NULL;
    free(p);
    if (ctx == NULL)
        return NULL;
    size_t len = (ctx->nb_streams ? ctx->nb_streams : 1) * sizeof(Stream_Info);
    Stream_Info *rec = mmap(NULL, len, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
    if (rec == MAP_FAILED)
    {
        avformat_close_input(&ctx);
        return NULL;
    }
    for (unsigned i = 0; i < ctx->nb_streams; i++)
    {
        AVStream *st = ctx->streams[i];
        AVCodecParameters *par = st->codecpar;
        AVDictionaryEntry *lang = av_dict_get(st->metadata, "language", NULL, 0);
        AVDictionaryEntry *title = av_dict_get(st->metadata, "title", NULL, 0);
        char layout[256] = "";
        if (par->ch_layout.nb_channels > 0)
            av_channel_layout_describe(&par->ch_layout, layout, sizeof layout);
        rec[i].index = st->index;
        rec[i].codec_type = par->codec_type;
        rec[i].SampleRate = par->sample_rate;
        utf8_to_utf16(layout, rec[i].channel_layout, 256);
        utf8_to_utf16(lang ? lang->value : "", rec[i].language, 256);
        if (title)
            strncpy((char *)rec[i].title, title->value, 255);
        utf8_to_utf16(avcodec_get_name(par->codec_id), rec[i].codec_name, 256);
        rec[i].BitRate = par->bit_rate;
        rec[i].FrameRate = st->avg_frame_rate.den ? av_q2d(st->avg_frame_rate) : 0;
    }
    *size = ctx->nb_streams;
    int64_t d = media_duration(ctx);
    *duration = d > 0 ? d : 0;
    avformat_close_input(&ctx);
    /* the thread's previous result is freed here: callers copy the records right after the call */
    if (last)
        munmap(last, last_len);
    last = rec;
    last_len = len;
    return rec;
}

/* ------------------------------------------------------------------------------------------------ */
/* player                                                                                           */

/* Zenvitor.VideoEditor.Helper.MediaInfo: seconds, volume 0..100, picture size, 1 = playing. */
typedef struct
{
    double Duration;
    double Position;
    int Volume;
    int Width;
    int Height;
    int State;
} MediaInfo;

typedef struct player
{
    pthread_mutex_t m;
    pthread_cond_t c;
    char *path, *vf, *af, *subtitles;
    double speed, duration, duration_field, position, start_pos;
    long frames;
    int volume, paused, restart, eof, stop, width, height, has_video;
    unsigned long hwnd;
    int hwnd_dirty, win_w, win_h, depth;
    pid_t pid;
    int fd, fw, fh, reader_on, front_new;
    pthread_t reader;
    unsigned char *front, *back;
    double last_tick;
    CSCallback open_cb, render_cb, state_cb;
    struct player *next;
} player;

static player *g_players;
static Display *g_dpy;
static int g_x_error;

/* Returns id if it is an open player. */
static player *find_player(void *id)
{
    pthread_mutex_lock(&g_lock);
    player *p = g_players;
    while (p && p != id)
        p = p->next;
    pthread_mutex_unlock(&g_lock);
    return p;
}

static void *reader_main(void *arg)
{
    player *p = arg;
    size_t size = (size_t)p->fw * p->fh * 4;
    for (;;)
    {
        size_t got = 0;
        while (got < size)
        {
            ssize_t n = read(p->fd, p->back + got, size - got);
            if (n <= 0 && !(n < 0 && errno == EINTR))
                break;
            if (n > 0)
                got += n;
        }
        pthread_mutex_lock(&p->m);
        if (got < size)
        {
            p->eof = 1;
            pthread_mutex_unlock(&p->m);
            break;
        }
        /* hold the frame until the clock reaches it */
        double t = p->start_pos + p->frames * p->speed / PLAYER_FPS;
        while (!p->stop && t > p->position + 1e-6)
            pthread_cond_wait(&p->c, &p->m);
        if (p->stop)
        {
            pthread_mutex_unlock(&p->m);
            break;
        }
        unsigned char *tmp = p->front;
        p->front = p->back;
        p->back = tmp;
        p->front_new = 1;
        p->frames++;
        pthread_mutex_unlock(&p->m);
    }
    return NULL;
}

static void decoder_stop(player *p)
{
    pthread_mutex_lock(&p->m);
    p->stop = 1;
    pthread_cond_broadcast(&p->c);
    pid_t pid = p->pid;
    pthread_mutex_unlock(&p->m);
    if (pid > 0)
        kill(pid, SIGKILL);
    if (p->reader_on)
        pthread_join(p->reader, NULL);
    if (p->fd >= 0)
        close(p->fd);
    if (pid > 0)
        wait_exit(pid);
    pthread_mutex_lock(&p->m);
    p->pid = 0;
    p->fd = -1;
    p->reader_on = 0;
    p->stop = 0;
    p->eof = 0;
    pthread_mutex_unlock(&p->m);
}

/* Decodes from the current position, stretched over the whole window as the program's crop and
 * watermark overlays map the frame, as raw BGRA at PLAYER_FPS. */
static void decoder_start(player *p)
{
    pthread_mutex_lock(&p->m);
    int w = p->win_w, h = p->win_h;
    strbuf vf = {0};
    if (p->vf && *p->vf)
        sb_printf(&vf, "%s,", p->vf);
    if (p->subtitles && *p->subtitles)
        sb_printf(&vf, "subtitles=%s,", p->subtitles);
    sb_printf(&vf, "setpts=PTS/%.4f,fps=%d,scale=%d:%d,format=bgra", p->speed, PLAYER_FPS, w, h);
    strvec a = {0};
    sv_push(&a, "ffmpeg");
    sv_push(&a, "-hide_banner");
    sv_push(&a, "-nostdin");
    sv_push(&a, "-loglevel");
    sv_push(&a, "error");
    sv_push(&a, "-ss");
    sv_pushf(&a, "%.3f", p->position);
    sv_push(&a, "-copyts");
    sv_push(&a, "-i");
    sv_push(&a, p->path);
    sv_push(&a, "-an");
    sv_push(&a, "-sn");
    sv_push(&a, "-vf");
    sv_push(&a, vf.s);
    sv_push(&a, "-fps_mode");
    sv_push(&a, "passthrough");
    sv_push(&a, "-f");
    sv_push(&a, "rawvideo");
    sv_push(&a, "-");
    free(vf.s);
    p->start_pos = p->position;
    p->frames = 0;
    p->eof = 0;
    if (p->fw != w || p->fh != h)
    {
        free(p->front);
        free(p->back);
        p->front = calloc((size_t)w * h, 4);
        p->back = calloc((size_t)w * h, 4);
        p->fw = w;
        p->fh = h;
        p->front_new = 0;
    }
    p->pid = spawn(a.v, &p->fd, 0);
    if (p->pid > 0)
        p->reader_on = pthread_create(&p->reader, NULL, reader_main, p) == 0;
    pthread_mutex_unlock(&p->m);
    sv_free(&a);
}

static int x_error(Display *d, XErrorEvent *e)
{
    (void)d, (void)e;
    g_x_error = 1;
    return 0;
}

/* X calls happen on the thread that runs Play (the UI thread), with our own connection; errors of a
 * closed window are caught instead of ending the process. */
static void draw(player *p, int query)
{
    if (g_dpy == NULL && getenv("DISPLAY"))
        g_dpy = XOpenDisplay(NULL);
    if (g_dpy == NULL || p->hwnd == 0)
        return;
    int (*old)(Display *, XErrorEvent *) = XSetErrorHandler(x_error);
    g_x_error = 0;
    if (query)
    {
        XWindowAttributes wa;
        if (XGetWindowAttributes(g_dpy, p->hwnd, &wa) && !g_x_error)
        {
            p->win_w = wa.width > 1 ? wa.width & ~1 : 2;
            p->win_h = wa.height > 1 ? wa.height & ~1 : 2;
            p->depth = wa.depth;
        }
    }
    else if (p->front && (p->depth == 24 || p->depth == 32))
    {
        Visual *vis = DefaultVisual(g_dpy, DefaultScreen(g_dpy));
        XImage *img = XCreateImage(g_dpy, vis, p->depth, ZPixmap, 0, (char *)p->front, p->fw, p->fh, 32, p->fw * 4);
        if (img)
        {
            img->byte_order = LSBFirst;
            XPutImage(g_dpy, p->hwnd, DefaultGC(g_dpy, DefaultScreen(g_dpy)), img, 0, 0, 0, 0, p->fw, p->fh);
            img->data = NULL;
            XDestroyImage(img);
        }
    }
    XSync(g_dpy, False);
    XSetErrorHandler(old);
}

static double player_duration(player *p)
{
    return p->duration_field > 0 ? p->duration_field : p->duration;
}

/* "path", or a '|' argv whose -i value (else first non-option) is the file and whose -vf/-af are kept. */
EXPORT void *OpenMedia(const uint8_t *pathOrArgs, int audioDisable, int paused, float seek)
{
    (void)audioDisable;
    char *s = arg_str(pathOrArgs);
    if (s == NULL)
        return NULL;
    char *path = NULL, *vf = NULL, *af = NULL;
    if (strchr(s, '|'))
    {
        strvec a = {0};
        char *save = NULL;
        for (char *t = strtok_r(s, "|", &save); t; t = strtok_r(NULL, "|", &save))
            sv_push(&a, t);
        for (int i = 0; i < a.n; i++)
        {
            const char *v = i + 1 < a.n ? a.v[i + 1] : NULL;
            if (v && strcmp(a.v[i], "-i") == 0)
                free(path), path = strdup(v), i++;
            else if (v && strcmp(a.v[i], "-vf") == 0)
                free(vf), vf = strdup(v), i++;
            else if (v && strcmp(a.v[i], "-af") == 0)
                free(af), af = strdup(v), i++;
            else if (v && a.v[i][0] == '-')
                i++;
            else if (!path && a.v[i][0] != '-' && strcmp(a.v[i], "ffmpeg") && strcmp(a.v[i], "ffplay"))
                path = strdup(a.v[i]);
        }
        sv_free(&a);
        free(s);
    }
    else
        path = s;
    AVFormatContext *ctx = path ? open_media(path, NULL) : NULL;
    int64_t d = ctx ? media_duration(ctx) : -1;
    if (d <= 0)
    {
        if (ctx)
            avformat_close_input(&ctx);
        free(path), free(vf), free(af);
        return NULL;
    }
    player *p = calloc(1, sizeof *p);
    int v = av_find_best_stream(ctx, AVMEDIA_TYPE_VIDEO, -1, -1, NULL, 0);
    p->has_video = v >= 0;
    if (v >= 0)
    {
        p->width = ctx->streams[v]->codecpar->width;
        p->height = ctx->streams[v]->codecpar->height;
    }
    avformat_close_input(&ctx);
    pthread_mutex_init(&p->m, NULL);
    pthread_cond_init(&p->c, NULL);
    p->path = path;
    p->vf = vf;
    p->af = af;
    p->speed = 1;
    p->duration = d / 1e6;
    p->position = seek > 0 ? seek : 0;
    p->volume = 100;
    p->paused = paused;
    p->fd = -1;
    p->last_tick = now_sec();
    pthread_mutex_lock(&g_lock);
    p->next = g_players;
    g_players = p;
    pthread_mutex_unlock(&g_lock);
    return p;
}

EXPORT int CloseMedia(void *id)
{
    player *p = find_player(id);
    if (p == NULL)
        return -1;
    pthread_mutex_lock(&g_lock);
    for (player **pp = &g_players; *pp; pp = &(*pp)->next)
    {
        if (*pp == p)
        {
            *pp = p->next;
            break;
        }
    }
    pthread_mutex_unlock(&g_lock);
    decoder_stop(p);
    free(p->path), free(p->vf), free(p->af), free(p->subtitles);
    free(p->front), free(p->back);
    pthread_mutex_destroy(&p->m);
    pthread_cond_destroy(&p->c);
    free(p);
    return 0;
}

/* The 20 ms render tick: advance the clock, (re)start the decoder, draw the due frame. */
EXPORT int Play(void *id)
{
    player *p = find_player(id);
    if (p == NULL)
        return -1;
    char *loop = global_field("loop");
    int looping = loop && atoi(loop) == 2;
    free(loop);

    int ended = 0, restart, query;
    double now = now_sec();
    pthread_mutex_lock(&p->m);
    double dt = now - p->last_tick;
    p->last_tick = now;
    if (!p->paused)
    {
        p->position += (dt > 0.25 ? 0.25 : dt) * p->speed;
        double dur = player_duration(p);
        if ((dur > 0 && p->position >= dur) ||
            (p->eof && p->position > p->start_pos + (p->frames + 1) * p->speed / PLAYER_FPS))
        {
            if (looping)
            {
                p->position = 0;
                p->restart = 1;
            }
            else
            {
                if (dur > 0)
                    p->position = dur;
                p->paused = 1;
                ended = 1;
            }
        }
    }
    pthread_cond_broadcast(&p->c);
    query = p->hwnd_dirty;
    p->hwnd_dirty = 0;
    pthread_mutex_unlock(&p->m);

    if (query)
    {
        int w = p->win_w, h = p->win_h;
        draw(p, 1);
        if (p->win_w != w || p->win_h != h)
            p->restart = 1;
    }
    pthread_mutex_lock(&p->m);
    restart = p->has_video && p->hwnd && p->win_w > 0 && (p->restart || p->pid <= 0);
    p->restart = 0;
    pthread_mutex_unlock(&p->m);
    if (restart)
    {
        locale_t old = uselocale(g_c_locale);
        decoder_stop(p);
        decoder_start(p);
        uselocale(old);
    }

    pthread_mutex_lock(&p->m);
    if (p->front_new)
    {
        draw(p, 0);
        p->front_new = 0;
    }
    CSCallback state_cb = p->state_cb, render_cb = p->render_cb;
    pthread_mutex_unlock(&p->m);

    if (ended && state_cb)
        state_cb(NULL);
    if (render_cb)
        render_cb(NULL);
    return 0;
}

static int set_paused(void *id, int paused)
{
    player *p = find_player(id);
    if (p == NULL)
        return -1;
    pthread_mutex_lock(&p->m);
    int changed = p->paused != paused;
    p->paused = paused;
    double dur = player_duration(p);
    if (changed && !paused && dur > 0 && p->position >= dur - 0.05)
    {
        p->position = 0;
        p->restart = 1;
    }
    p->last_tick = now_sec();
    pthread_cond_broadcast(&p->c);
    CSCallback cb = p->state_cb;
    pthread_mutex_unlock(&p->m);
    /* only a change is reported: the handler answers with Pause/Resume */
    if (changed && cb)
        cb(paused ? NULL : (void *)1);
    return 0;
}

EXPORT int Pause(void *id)
{
    return set_paused(id, 1);
}

EXPORT int Resume(void *id)
{
    return set_paused(id, 0);
}

EXPORT int Seek(void *id, double second)
{
    player *p = find_player(id);
    if (p == NULL)
        return -1;
    pthread_mutex_lock(&p->m);
    double dur = player_duration(p);
    if (second < 0)
        second = 0;
    if (dur > 0 && second > dur)
        second = dur;
    /* the track bar echoes every reported position back as a seek: ignore those */
    if (second < p->position - 0.25 || second > p->position + 0.25)
    {
        p->position = second;
        p->restart = 1;
        pthread_cond_broadcast(&p->c);
    }
    pthread_mutex_unlock(&p->m);
    return 0;
}

EXPORT int SetVolume(void *id, int value)
{
    player *p = find_player(id);
    if (p == NULL)
        return -1;
    pthread_mutex_lock(&p->m);
    p->volume = value < 0 ? 0 : value > 100 ? 100 : value;
    pthread_mutex_unlock(&p->m);
    return 0;
}

EXPORT int GetMediaInfo(void *id, MediaInfo *mi)
{
    player *p = find_player(id);
    if (p == NULL || mi == NULL)
        return -1;
    pthread_mutex_lock(&p->m);
    mi->Duration = player_duration(p);
    mi->Position = p->position;
    mi->Volume = p->volume;
    mi->Width = p->width;
    mi->Height = p->height;
    mi->State = !p->paused;
    pthread_mutex_unlock(&p->m);
    return 0;
}

EXPORT int SetRenderHwnd(void *id, void *hwnd)
{
    player *p = find_player(id);
    if (p == NULL)
        return -1;
    pthread_mutex_lock(&p->m);
    p->hwnd = (unsigned long)hwnd;
    p->hwnd_dirty = 1;
    pthread_mutex_unlock(&p->m);
    return 0;
}

EXPORT int SetRenderCallback(void *id, CSCallback cb)
{
    player *p = find_player(id);
    if (p == NULL)
        return -1;
    pthread_mutex_lock(&p->m);
    p->render_cb = cb;
    pthread_mutex_unlock(&p->m);
    return 0;
}

/* The media is open by the time the callback is set: report it at once. */
EXPORT int SetOpenCallbackAsync(void *id, CSCallback cb)
{
    player *p = find_player(id);
    if (p == NULL)
        return -1;
    pthread_mutex_lock(&p->m);
    p->open_cb = cb;
    pthread_mutex_unlock(&p->m);
    if (cb)
        cb(p);
    return 0;
}

EXPORT int SetStateChangedCallbackAsync(void *id, CSCallback cb)
{
    player *p = find_player(id);
    if (p == NULL)
        return -1;
    pthread_mutex_lock(&p->m);
    p->state_cb = cb;
    pthread_mutex_unlock(&p->m);
    return 0;
}

/* duration (µs), speed, subtitles (a subtitles= filter value) and adelay (kept; no sound is played). */
EXPORT void SetPlayField(void *id, const char *key, const uint8_t *value)
{
    player *p = find_player(id);
    if (p == NULL || key == NULL)
        return;
    char *v = arg_str(value);
    pthread_mutex_lock(&p->m);
    if (strcmp(key, "duration") == 0)
        p->duration_field = parse_num(v) / 1e6;
    else if (strcmp(key, "speed") == 0)
    {
        double s = parse_num(v);
        p->restart |= s > 0 && s != p->speed;
        p->speed = s > 0 ? s : 1;
    }
    else if (strcmp(key, "subtitles") == 0)
    {
        p->restart |= (v == NULL) != (p->subtitles == NULL) || (v && strcmp(v, p->subtitles));
        free(p->subtitles);
        p->subtitles = v;
        v = NULL;
    }
    pthread_mutex_unlock(&p->m);
    free(v);
}

static void *set_filter(void *id, const uint8_t *filter, int video)
{
    player *p = find_player(id);
    if (p == NULL)
        return NULL;
    char *v = arg_str(filter);
    pthread_mutex_lock(&p->m);
    char **slot = video ? &p->vf : &p->af;
    p->restart |= video && ((v == NULL) != (*slot == NULL) || (v && strcmp(v, *slot)));
    free(*slot);
    *slot = v;
    pthread_mutex_unlock(&p->m);
    return p;
}

EXPORT void *SetVideoFilter(void *id, const uint8_t *filter)
{
    return set_filter(id, filter, 1);
}

/* Kept with the player; the stand-in plays no sound. */
EXPORT void *SetAudioFilter(void *id, const uint8_t *filter)
{
    return set_filter(id, filter, 0);
}

__attribute__((constructor)) static void medialib_init(void)
{
    g_c_locale = newlocale(LC_ALL_MASK, "C", (locale_t)0);
}
