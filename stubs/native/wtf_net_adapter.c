/*
 * Stand-in for the native runtime wtf.net.adapter.dll: the product's actor system, broker and web
 * gateway, a host program that is not rebuilt here. Wtf.Net/Wtf.Net.csproj compiles this file
 * with gcc into wtf.net.adapter.dll.so next to Wtf.Net.dll, the first name .NET probes for the
 * import on Linux.
 *
 * It routes for real: a registry of actors and their named callbacks (4 endpoint kinds, 2 event
 * kinds); service proxies resolved by name that invoke the target actor's endpoint; events
 * delivered synchronously to every subscriber of a channel; log lines on standard output,
 * "YYYY-MM-DD hh:mm:ss [LEVEL] [logger] msg", filtered by WTF_LOG_LEVEL (debug, info (default),
 * error). One runtime per process. StartNativeWtf reads gtw.port, gtw.prefix_api and
 * gtw.html_root from the JSON configuration file (a relative html_root is taken from the
 * configuration file's folder; it is created when missing) and serves HTTP/1.1 on
 * 127.0.0.1:<port>, Connection: close:
 *   GET|POST /<prefix_api>/<Service>/<endpoint...>  body -> endpoint: 200 data, 500 error text,
 *                                                   404 no such service or endpoint
 *   POST /<prefix_api>/publish/<channel...>          body (default {}) -> every subscriber
 *   GET /<prefix_api>/services                       deployed actors, endpoints, channels
 * The built-in service gtw answers html_root with {"html_root":"<dir>"} and upload_folder with
 * {"upload_folder":"<dir>"} (gtw.upload_folder, resolved like html_root).
 *
 * Callback data is {int32 Passed; char* CallBackDataOrError}: it goes in as NULL and what comes
 * back was malloc'd by the .NET marshaller, so it is freed here (or handed to the caller of
 * CallServiceProxyReturnData, who gives it back to FreeServiceProxyReturnData).
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <ctype.h>
#include <errno.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

typedef struct { int32_t passed; char *data; } cb_data;     /* NativeCallBackData */
typedef void (*msg_cb)(const char *message, cb_data *data); /* kinds with a message */
typedef void (*void_cb)(cb_data *data);                     /* kinds without one */

/* Endpoint kinds first, then the two event kinds (keyed by channel). */
enum { K_INVOKE, K_VOID_RETURN, K_VOID_PARAM, K_VOID_BOTH, K_EVENT, K_EVENT_VOID_RETURN };
enum { L_DEBUG, L_INFO, L_ERROR };

typedef struct { const char *name; } logger;
typedef struct { int kind; char *name; void *fn; } callback;
typedef struct actor {
    logger log; /* its name is the actor's name */
    int deployed, inflight, ncb, retired;
    callback *cbs;
    struct actor *next;
} actor;
typedef struct proxy { char *service; int retired; struct proxy *next; } proxy;
typedef struct { char *p; size_t n, cap; } sbuf;

/* The one runtime. mu guards everything below it; cv signals ended calls and requests. */
static struct {
    logger log;
    int running, listen_fd, requests;
    char *prefix, *html_root, *upload_folder;
    actor *actors, *disposed; /* disposed actors stay readable (loggers); stopping retires both lists */
    proxy *proxies;
    pthread_t accept_thread;
    pthread_mutex_t mu;
    pthread_cond_t cv;
} R = {.log = {"wtf"}, .listen_fd = -1, .mu = PTHREAD_MUTEX_INITIALIZER, .cv = PTHREAD_COND_INITIALIZER};

static pthread_mutex_t log_mu = PTHREAD_MUTEX_INITIALIZER;

/* ---- Logging ---- */

static void wlog(int level, const char *who, const char *fmt, ...) {
    static const char *names[] = {"DEBUG", "INFO", "ERROR"};
    const char *env = getenv("WTF_LOG_LEVEL");
    int min = !env ? L_INFO : !strcasecmp(env, "debug") ? L_DEBUG : !strcasecmp(env, "error") ? L_ERROR : L_INFO;
    if (level < min) return;
    char ts[32];
    time_t now = time(NULL);
    struct tm tm;
    strftime(ts, sizeof ts, "%Y-%m-%d %H:%M:%S", localtime_r(&now, &tm));
    va_list ap;
    va_start(ap, fmt);
    pthread_mutex_lock(&log_mu);
    printf("%s [%s] [%s] ", ts, names[level], who);
    vprintf(fmt, ap);
    putchar('\n');
    fflush(stdout);
    pthread_mutex_unlock(&log_mu);
    va_end(ap);
}

EXPORT logger *GetNativeLoggerFromWtf(void *wtf) { return wtf && R.running ? &R.log : NULL; }

/* NULL for a handle that is no actor of the running runtime (actors are retired when it stops). */
EXPORT logger *GetNativeLoggerFromNativeActor(actor *a) {
    actor *found = NULL;
    pthread_mutex_lock(&R.mu);
    for (actor *list = R.actors; list && !found; list = list->next) found = list == a ? a : NULL;
    for (actor *list = R.disposed; list && !found; list = list->next) found = list == a ? a : NULL;
    pthread_mutex_unlock(&R.mu);
    return found ? &found->log : NULL;
}
EXPORT void DebugMessage(logger *l, const char *m) { wlog(L_DEBUG, l->name, "%s", m); }
EXPORT void InfoMessage(logger *l, const char *m) { wlog(L_INFO, l->name, "%s", m); }
EXPORT void ErrorMessage(logger *l, const char *m) { wlog(L_ERROR, l->name, "%s", m); }

/* ---- Text helpers ---- */

static void sb_add(sbuf *b, const char *s, size_t n) {
    if (b->n + n + 1 > b->cap) b->p = realloc(b->p, b->cap = (b->n + n + 1) * 2);
    memcpy(b->p + b->n, s, n);
    b->p[b->n += n] = 0;
}

static void sb_str(sbuf *b, const char *s) { sb_add(b, s, strlen(s)); }

/* Appends s as a JSON string literal. */
static void sb_json(sbuf *b, const char *s) {
    sb_add(b, "\"", 1);
    for (; *s; s++) {
        char esc[8];
        if (*s == '"' || *s == '\\')
            sb_add(b, esc, snprintf(esc, sizeof esc, "\\%c", *s));
        else if ((unsigned char)*s < 0x20)
            sb_add(b, esc, snprintf(esc, sizeof esc, "\\u%04x", *s));
        else
            sb_add(b, s, 1);
    }
    sb_add(b, "\"", 1);
}

/* Separates list items: a comma unless the list has just been opened. */
static void sb_sep(sbuf *b) {
    if (b->p[b->n - 1] != '[') sb_str(b, ",");
}

static char *read_file(const char *path) {
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    sbuf b = {0};
    char buf[4096];
    size_t n;
    sb_add(&b, "", 0);
    while ((n = fread(buf, 1, sizeof buf, f)) > 0) sb_add(&b, buf, n);
    fclose(f);
    return b.p;
}

/* Where the value of the first "key" in [s, e) starts, or NULL: enough for the keys of gtw. */
static const char *json_value(const char *s, const char *e, const char *key) {
    size_t kl = strlen(key);
    for (const char *p = s; s && p + kl + 2 <= e; p++) {
        if (*p != '"' || strncmp(p + 1, key, kl) || p[kl + 1] != '"') continue;
        const char *q = p + kl + 2;
        while (q < e && isspace((unsigned char)*q)) q++;
        if (q < e && *q == ':') {
            for (q++; q < e && isspace((unsigned char)*q); q++)
                ;
            return q;
        }
    }
    return NULL;
}

/* A malloc'd copy of the JSON string at p (escapes keep the escaped character), or NULL. */
static char *json_string(const char *p, const char *e) {
    if (!p || p >= e || *p != '"') return NULL;
    sbuf b = {0};
    sb_add(&b, "", 0);
    for (p++; p < e && *p != '"'; p++) {
        if (*p == '\\' && p + 1 < e) p++;
        sb_add(&b, p, 1);
    }
    return b.p;
}

static void url_decode(char *s) {
    char *o = s;
    for (; *s; s++, o++) {
        if (s[0] == '%' && isxdigit((unsigned char)s[1]) && isxdigit((unsigned char)s[2])) {
            char hex[3] = {s[1], s[2], 0};
            *o = (char)strtol(hex, NULL, 16);
            s += 2;
        } else
            *o = *s;
    }
    *o = 0;
}

/* ---- Actors ---- */

/* Call with mu held. */
static actor *find_deployed(const char *name) {
    actor *a = R.actors;
    while (a && !(a->deployed && !strcmp(a->log.name, name))) a = a->next;
    return a;
}

static void call_ended(actor *a) {
    pthread_mutex_lock(&R.mu);
    a->inflight--;
    pthread_cond_broadcast(&R.cv);
    pthread_mutex_unlock(&R.mu);
}

EXPORT actor *CreateNativeActor(void *wtf, const char *name) {
    actor *a = calloc(1, sizeof *a);
    a->log.name = strdup(name);
    pthread_mutex_lock(&R.mu);
    actor **tail = &R.actors;
    while (*tail) tail = &(*tail)->next;
    *tail = a;
    pthread_mutex_unlock(&R.mu);
    return a;
}

static void add_callback(actor *a, int kind, const char *name, void *fn) {
    pthread_mutex_lock(&R.mu);
    a->cbs = realloc(a->cbs, (a->ncb + 1) * sizeof *a->cbs);
    a->cbs[a->ncb++] = (callback){kind, strdup(name), fn};
    pthread_mutex_unlock(&R.mu);
}

EXPORT void AddInvokeCallBack(actor *a, const char *url, msg_cb fn) { add_callback(a, K_INVOKE, url, fn); }
EXPORT void AddInvokeVoidReturnCallBack(actor *a, const char *url, msg_cb fn) { add_callback(a, K_VOID_RETURN, url, fn); }
EXPORT void AddInvokeVoidParamCallBack(actor *a, const char *url, void_cb fn) { add_callback(a, K_VOID_PARAM, url, fn); }
EXPORT void AddInvokeVoidReturnAndVoidParamCallBack(actor *a, const char *url, void_cb fn) {
    add_callback(a, K_VOID_BOTH, url, fn);
}
EXPORT void AddEventsInvokeCallBack(actor *a, const char *channel, msg_cb fn) { add_callback(a, K_EVENT, channel, fn); }
EXPORT void AddEventsInvokeVoidReturnCallBack(actor *a, const char *ch, msg_cb fn) {
    add_callback(a, K_EVENT_VOID_RETURN, ch, fn);
}

/* Fails when an actor of that name is deployed already. */
EXPORT int DeployNativeActor(actor *a) {
    pthread_mutex_lock(&R.mu);
    actor *other = find_deployed(a->log.name);
    a->deployed = !other;
    pthread_mutex_unlock(&R.mu);
    if (other)
        wlog(L_ERROR, R.log.name, "Actor %s is already deployed.", a->log.name);
    else
        wlog(L_INFO, R.log.name, "Actor %s deployed with %d callbacks.", a->log.name, a->ncb);
    return !other;
}

/* Stops new calls, waits for the calls in flight, then takes the actor out of the registry. */
EXPORT void DisposeNativeActor(actor *a) {
    pthread_mutex_lock(&R.mu);
    a->deployed = 0;
    while (a->inflight) pthread_cond_wait(&R.cv, &R.mu);
    actor **pp = &R.actors;
    while (*pp && *pp != a) pp = &(*pp)->next;
    if (*pp) {
        *pp = a->next;
        a->next = R.disposed;
        R.disposed = a;
    }
    pthread_mutex_unlock(&R.mu);
    wlog(L_INFO, R.log.name, "Actor %s disposed.", a->log.name);
}

/*
 * Calls endpoint ep of service svc. The callback is copied under the lock and invoked outside it,
 * so endpoints may call others. *text gets a malloc'd reply, error text or "". Returns 200
 * (passed), 500 (failed) or 404 (no such service or endpoint).
 */
static int invoke(const char *svc, const char *ep, const char *msg, char **text) {
    callback cb = {-1};
    pthread_mutex_lock(&R.mu);
    actor *a = find_deployed(svc);
    for (int i = 0; a && i < a->ncb && cb.kind < 0; i++)
        if (a->cbs[i].kind <= K_VOID_BOTH && !strcmp(a->cbs[i].name, ep)) cb = a->cbs[i];
    if (cb.kind >= 0) a->inflight++;
    pthread_mutex_unlock(&R.mu);
    if (cb.kind < 0) {
        if (asprintf(text, a ? "Service %s has no endpoint %s." : "Service %s is not deployed.", svc, ep) < 0)
            *text = NULL;
        return 404;
    }
    cb_data d = {0, NULL};
    if (cb.kind <= K_VOID_RETURN)
        ((msg_cb)cb.fn)(msg ? msg : "", &d);
    else
        ((void_cb)cb.fn)(&d);
    call_ended(a);
    *text = d.data ? d.data : strdup("");
    return d.passed ? 200 : 500;
}

/* Delivers msg to every deployed subscriber of channel, one after the other; returns how many. */
static int publish(const char *from, const char *channel, const char *msg) {
    struct { actor *a; msg_cb fn; } *subs = NULL;
    int n = 0;
    pthread_mutex_lock(&R.mu);
    for (actor *a = R.actors; a; a = a->next)
        for (int i = 0; a->deployed && i < a->ncb; i++)
            if (a->cbs[i].kind >= K_EVENT && !strcmp(a->cbs[i].name, channel)) {
                subs = realloc(subs, (n + 1) * sizeof *subs);
                subs[n].a = a;
                subs[n++].fn = (msg_cb)a->cbs[i].fn;
                a->inflight++;
            }
    pthread_mutex_unlock(&R.mu);
    wlog(L_INFO, from, "Publishing on %s to %d subscribers.", channel, n);
    for (int i = 0; i < n; i++) {
        cb_data d = {0, NULL};
        subs[i].fn(msg, &d);
        if (!d.passed) wlog(L_ERROR, subs[i].a->log.name, "Event on %s failed: %s", channel, d.data ? d.data : "");
        free(d.data);
        call_ended(subs[i].a);
    }
    free(subs);
    return n;
}

/* A handle of a stopped runtime (retired): its calls end with an error. */
static int retired(const int *flag) {
    pthread_mutex_lock(&R.mu);
    int r = *flag;
    pthread_mutex_unlock(&R.mu);
    return r;
}

EXPORT void PublishEvent(actor *a, const char *channel, const char *msg) {
    if (retired(&a->retired))
        wlog(L_ERROR, a->log.name, "Runtime stopped: nothing published on %s.", channel);
    else
        publish(a->log.name, channel, msg);
}

/* ---- Service proxies ---- */

/* Waits (polling every 20 ms) until svc is deployed or timeoutMs passed; NULL when unresolved. */
EXPORT proxy *GetServiceProxy(actor *caller, const char *svc, double timeoutMs) {
    for (double waited = 0;; waited += 20) {
        proxy *p = NULL;
        pthread_mutex_lock(&R.mu);
        if (find_deployed(svc)) {
            for (p = R.proxies; p && strcmp(p->service, svc); p = p->next)
                ;
            if (!p) {
                p = calloc(1, sizeof *p);
                p->service = strdup(svc);
                p->next = R.proxies;
                R.proxies = p;
            }
        }
        pthread_mutex_unlock(&R.mu);
        if (p) return p;
        if (waited >= timeoutMs) {
            wlog(L_ERROR, caller ? caller->log.name : R.log.name, "Service %s not resolved within %.0f ms.", svc,
                 timeoutMs);
            return NULL;
        }
        usleep(20000);
    }
}

EXPORT void CallServiceProxyReturnData(proxy *p, cb_data *ret, const char *url, const char *msg) {
    if (retired(&p->retired)) {
        ret->passed = 0;
        ret->data = strdup("Runtime stopped.");
        return;
    }
    ret->passed = invoke(p->service, url, msg, &ret->data) == 200;
}

EXPORT void CallServiceProxyNoReturnData(proxy *p, const char *url, const char *msg) {
    char *text = NULL;
    if (retired(&p->retired) || invoke(p->service, url, msg, &text) != 200)
        wlog(L_ERROR, R.log.name, "%s/%s: %s", p->service, url, text ? text : "Runtime stopped.");
    free(text);
}

EXPORT void *FreeServiceProxyReturnData(void *data) {
    free(data);
    return NULL;
}

/* ---- Gateway ---- */

/* Built-in gtw/html_root and gtw/upload_folder: {"<name>":"<dir>"}. */
static void gtw_folder(const char *name, const char *dir, cb_data *d) {
    sbuf b = {0};
    sb_str(&b, "{\"");
    sb_str(&b, name);
    sb_str(&b, "\":");
    sb_json(&b, dir);
    sb_str(&b, "}");
    d->passed = 1;
    d->data = b.p;
}

static void gtw_html_root(const char *msg, cb_data *d) { gtw_folder("html_root", R.html_root, d); }

static void gtw_upload_folder(const char *msg, cb_data *d) { gtw_folder("upload_folder", R.upload_folder, d); }

/* A folder of the configuration, relative to the configuration file's folder; created when missing,
 * so that it has a real path. */
static char *config_folder(const char *configPath, const char *dir) {
    const char *slash = strrchr(configPath, '/');
    char *joined = NULL, *real;
    if (dir[0] != '/' &&
        asprintf(&joined, "%.*s%s", slash ? (int)(slash - configPath + 1) : 0, configPath, dir) < 0)
        joined = NULL;
    mkdir(joined ? joined : dir, 0755);
    real = realpath(joined ? joined : dir, NULL);
    if (!real)
        real = strdup(joined ? joined : dir);
    free(joined);
    return real;
}

static char *list_services(void) {
    sbuf b = {0};
    sb_str(&b, "{\"actors\":[");
    pthread_mutex_lock(&R.mu);
    for (actor *a = R.actors; a; a = a->next) {
        if (!a->deployed) continue;
        sb_sep(&b);
        sb_str(&b, "{\"name\":");
        sb_json(&b, a->log.name);
        for (int events = 0; events < 2; events++) {
            sb_str(&b, events ? "],\"channels\":[" : ",\"endpoints\":[");
            for (int i = 0; i < a->ncb; i++)
                if ((a->cbs[i].kind >= K_EVENT) == events) {
                    sb_sep(&b);
                    sb_json(&b, a->cbs[i].name);
                }
        }
        sb_str(&b, "]}");
    }
    pthread_mutex_unlock(&R.mu);
    sb_str(&b, "]}");
    return b.p;
}

/* Answers one request path; *reply gets a malloc'd body. Returns the HTTP status. */
static int route(char *path, const char *body, char **reply) {
    size_t pl = strlen(R.prefix);
    path[strcspn(path, "?")] = 0;
    url_decode(path);
    int api = path[0] == '/' && !strncmp(path + 1, R.prefix, pl) && path[pl + 1] == '/';
    char *rest = api ? path + pl + 2 : path, *slash = NULL;
    if (api && !strcmp(rest, "services")) {
        *reply = list_services();
        return 200;
    }
    if (api && !strncmp(rest, "publish/", 8)) {
        sbuf b = {0};
        int n = publish(R.log.name, rest + 8, *body ? body : "{}");
        char count[32];
        sb_str(&b, "{\"channel\":");
        sb_json(&b, rest + 8);
        snprintf(count, sizeof count, ",\"subscribers\":%d}", n);
        sb_str(&b, count);
        *reply = b.p;
        return 200;
    }
    if (!api || !(slash = strchr(rest, '/'))) {
        *reply = strdup("Not found.");
        return 404;
    }
    *slash = 0;
    return invoke(rest, slash + 1, body, reply);
}

static void send_all(int fd, const char *p, size_t n) {
    ssize_t k;
    while (n > 0 && (k = send(fd, p, n, MSG_NOSIGNAL)) > 0) {
        p += k;
        n -= k;
    }
}

/* Counts the gateway's requests in progress; StopNativeWtf waits for none. */
static void requests_add(int delta) {
    pthread_mutex_lock(&R.mu);
    R.requests += delta;
    pthread_cond_broadcast(&R.cv);
    pthread_mutex_unlock(&R.mu);
}

/* One request on its own thread: read the head, then the body by Content-Length; answer; close. */
static void *handle_request(void *arg) {
    int fd = (int)(intptr_t)arg, status = 400;
    struct timeval tv = {10, 0};
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
    sbuf in = {0};
    char buf[4096], *head_end = NULL, *reply = NULL, *path = NULL;
    ssize_t n;
    sb_add(&in, "", 0);
    while (!(head_end = strstr(in.p, "\r\n\r\n")) && (n = recv(fd, buf, sizeof buf, 0)) > 0) sb_add(&in, buf, n);
    if (head_end) {
        size_t head_len = head_end + 4 - in.p, body_len = 0;
        *head_end = 0;
        char *cl = strcasestr(in.p, "\r\nContent-Length:"), *line = strndup(in.p, strcspn(in.p, "\r"));
        char *sp1 = strchr(line, ' '), *sp2 = sp1 ? strchr(sp1 + 1, ' ') : NULL;
        if (cl) body_len = strtoul(cl + 17, NULL, 10);
        if (sp2) path = strndup(sp1 + 1, sp2 - sp1 - 1);
        while (in.n - head_len < body_len && (n = recv(fd, buf, sizeof buf, 0)) > 0) sb_add(&in, buf, n);
        in.p[head_len + (body_len < in.n - head_len ? body_len : in.n - head_len)] = 0;
        if (path) status = route(path, in.p + head_len, &reply);
        wlog(L_DEBUG, R.log.name, "%s -> %d", line, status);
        free(line);
    }
    if (!reply) reply = strdup("Bad request.");
    char head[256];
    const char *reason = status == 200 ? "OK" : status == 404 ? "Not Found" : status == 400 ? "Bad Request" : "Internal Server Error";
    int hl = snprintf(head, sizeof head,
                      "HTTP/1.1 %d %s\r\nContent-Type: %s; charset=utf-8\r\nContent-Length: %zu\r\nX-Wtf-Passed: %d\r\n"
                      "Connection: close\r\n\r\n",
                      status, reason, status == 200 ? "application/json" : "text/plain", strlen(reply), status == 200);
    send_all(fd, head, hl);
    send_all(fd, reply, strlen(reply));
    close(fd);
    free(reply);
    free(path);
    free(in.p);
    requests_add(-1);
    return NULL;
}

static void *accept_loop(void *arg) {
    for (;;) {
        int fd = accept(R.listen_fd, NULL, NULL);
        if (fd < 0 && errno == EINTR) continue;
        if (fd < 0) return NULL; /* the listening socket was shut down */
        pthread_t t;
        requests_add(1);
        if (pthread_create(&t, NULL, handle_request, (void *)(intptr_t)fd) == 0)
            pthread_detach(t);
        else {
            close(fd);
            requests_add(-1);
        }
    }
}

/* ---- Runtime ---- */

/* Actors and proxies are retired, not freed: threads of a stopped host's services may still hold
 * their handles (a dump task that logs, publishes or calls a proxy). */
static void retire_all(void) {
    for (actor **list = &R.actors; list; list = list == &R.actors ? &R.disposed : NULL)
        for (; *list; *list = (*list)->next) (*list)->retired = 1, (*list)->deployed = 0;
    for (; R.proxies; R.proxies = R.proxies->next) R.proxies->retired = 1;
    free(R.prefix);
    free(R.html_root);
    free(R.upload_folder);
    R.prefix = R.html_root = R.upload_folder = NULL;
}

/* Starts the runtime and its gateway; NULL when it runs already, the file is unreadable or
 * incomplete, or the port cannot be listened on. */
EXPORT void *StartNativeWtf(const char *configPath) {
    pthread_mutex_lock(&R.mu);
    int running = R.running;
    R.running = 1;
    pthread_mutex_unlock(&R.mu);
    if (running) {
        wlog(L_ERROR, R.log.name, "The runtime is running already.");
        return NULL;
    }
    char *text = read_file(configPath), *port = NULL, *root = NULL, *upload = NULL;
    const char *end = text ? text + strlen(text) : NULL, *gtw = json_value(text, end, "gtw");
    if (gtw) {
        port = json_string(json_value(gtw, end, "port"), end);
        R.prefix = json_string(json_value(gtw, end, "prefix_api"), end);
        root = json_string(json_value(gtw, end, "html_root"), end);
        upload = json_string(json_value(gtw, end, "upload_folder"), end);
    }
    free(text);
    int fd = -1, one = 1;
    if (port && R.prefix && root) {
        R.html_root = config_folder(configPath, root);
        R.upload_folder = config_folder(configPath, upload ? upload : "upload");
        struct sockaddr_in sa = {
            .sin_family = AF_INET, .sin_port = htons(atoi(port)), .sin_addr.s_addr = htonl(INADDR_LOOPBACK)};
        fd = socket(AF_INET, SOCK_STREAM, 0);
        setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
        if (bind(fd, (struct sockaddr *)&sa, sizeof sa) || listen(fd, 64)) {
            wlog(L_ERROR, R.log.name, "Cannot listen on 127.0.0.1:%s: %s", port, strerror(errno));
            close(fd);
            fd = -1;
        }
    } else
        wlog(L_ERROR, R.log.name, "%s: cannot read gtw.port, gtw.prefix_api and gtw.html_root.", configPath);
    free(upload);
    if (fd < 0) {
        free(port);
        free(root);
        pthread_mutex_lock(&R.mu);
        retire_all();
        R.running = 0;
        pthread_mutex_unlock(&R.mu);
        return NULL;
    }
    R.listen_fd = fd;
    actor *gtw_actor = CreateNativeActor(&R, "gtw");
    AddInvokeCallBack(gtw_actor, "html_root", gtw_html_root);
    AddInvokeCallBack(gtw_actor, "upload_folder", gtw_upload_folder);
    DeployNativeActor(gtw_actor);
    pthread_create(&R.accept_thread, NULL, accept_loop, NULL);
    wlog(L_INFO, R.log.name, "Gateway on http://127.0.0.1:%s/%s/, html_root %s.", port, R.prefix, R.html_root);
    free(port);
    free(root);
    return &R;
}

/* Closes the gateway, waits for its requests to end, then retires every actor and proxy. */
EXPORT void StopNativeWtf(void *wtf) {
    if (wtf != &R || !R.running) return;
    shutdown(R.listen_fd, SHUT_RDWR);
    pthread_join(R.accept_thread, NULL);
    close(R.listen_fd);
    R.listen_fd = -1;
    pthread_mutex_lock(&R.mu);
    while (R.requests) pthread_cond_wait(&R.cv, &R.mu);
    retire_all();
    R.running = 0;
    pthread_mutex_unlock(&R.mu);
    wlog(L_INFO, R.log.name, "Runtime stopped.");
}
