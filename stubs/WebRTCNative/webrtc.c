/*
 * Stand-in for the native WebRTC library (loaded by the app as DllImport("WebRTC"), i.e.
 * libWebRTC.so).  It exports the entry points declared in
 * src/WelsaRen/WebRTCImplementation.NativeApiAndManagedClosures.cs (class WebRTCNative) with the same arguments.
 *
 * It is not a WebRTC implementation (no ICE, DTLS or SCTP).  Each peer connection listens on
 * 127.0.0.1 at an ephemeral port; the offer/answer carry that port, and one host candidate
 * naming it is announced.  The answering side connects over TCP on the loopback interface and
 * both sides then exchange framed messages carrying channel ids over that one stream.
 *
 * Wire format (all integers big-endian), one frame = 12-byte header + payload:
 *   u8 type, u8 flags (bit 0: the channel was created by the sender of this frame),
 *   u16 zero, u32 channel id (numbered by the side that created the channel), u32 length.
 *   types: 1 HELLO "<sender ufrag> <receiver ufrag>", 2 HELLO_OK "<sender ufrag>",
 *          3 OPEN (u8 ordered + label), 4 OPEN_ACK, 5 TEXT, 6 BINARY, 7 CLOSE.
 *
 * Threads: each peer connection has an accept thread, a writer thread (which also makes the
 * outgoing connection), a reader thread (once connected) and an event thread.  Every callback
 * into the caller runs on the peer connection's event thread, one at a time and in order,
 * never while a lock is held and never inside the call that caused it (except callDelegate).
 *
 * deletePC ends the connection's threads and sockets, but its memory (and mutex) and its
 * channels' stay valid: a call that still comes on those handles finds the connection closed
 * and does nothing (no event is queued, nothing is called back), and a second deletePC returns
 * at once.
 *
 * Build: gcc -shared -fPIC -O2 -pthread -o libWebRTC.so webrtc.c
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <errno.h>
#include <fcntl.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

/* C# bool parameters and delegate arguments are marshalled as 4-byte ints. */
typedef void (*fAction)(void);
typedef void (*on_ice_candidate_fn)(const char *sdpMid, int sdpMLineIndex, const char *candidate);
typedef void (*on_connection_state_change_fn)(void);
typedef void (*on_datachannel_fn)(void *dc);
typedef void (*success_sdp_fn)(const char *sdp);
typedef void (*failure_sdp_fn)(void);
typedef void (*success_set_sdp_fn)(void);
typedef void (*failure_set_sdp_fn)(void);
typedef void (*dc_on_state_change_fn)(int state);
typedef void (*dc_on_message_fn)(int isBinary, const void *data, intptr_t len);
typedef void (*dc_on_ba_change_fn)(uint64_t left, uint64_t sent);

enum { F_HELLO = 1, F_HELLO_OK, F_OPEN, F_OPEN_ACK, F_TEXT, F_BINARY, F_CLOSE };
enum { DC_CONNECTING = 0, DC_OPEN = 1, DC_CLOSING = 2, DC_CLOSED = 3 };
enum { PC_NEW, PC_CONNECTING, PC_CONNECTED, PC_DISCONNECTED, PC_FAILED, PC_CLOSED };
enum { ROLE_NONE, ROLE_OFFERER, ROLE_ANSWERER };
enum { EV_SDP_OK, EV_SDP_FAIL, EV_SET_OK, EV_SET_FAIL, EV_ICE, EV_CONN, EV_DATACHANNEL,
       EV_DC_STATE, EV_DC_MSG, EV_DC_BA };

#define HDR 12
#define MAX_PAYLOAD (256u * 1024u * 1024u)
#define UFRAG_LEN 16

typedef struct event event_t;
typedef struct frame frame_t;
typedef struct dc dc_t;
typedef struct pc pc_t;
typedef struct reg { dc_t *dc; } reg_t;

struct event {
    event_t *next;
    int kind;
    dc_t *dc;
    void (*fn)(void);      /* sdp callbacks */
    int num;               /* dc state, isBinary */
    uint64_t a, b;         /* buffered-amount left / sent */
    char *str;             /* sdp text */
    unsigned char *data;   /* message payload (NUL-terminated copy) */
    size_t len;
};

struct frame {
    frame_t *next;
    dc_t *dc;              /* channel whose buffered amount this frame counts in, or NULL */
    size_t acct;           /* payload bytes counted */
    size_t len;            /* bytes in data */
    unsigned char data[];
};

struct dc {
    dc_t *next;
    pc_t *pc;
    int local;             /* created on this side */
    uint32_t id;
    int ordered;
    char *label;
    int state;
    int deleted;
    uint64_t buffered;
    int reg_state;         /* 0 never registered, 1 registered, 2 unregistered */
    reg_t *reg;
    dc_on_state_change_fn on_state;
    dc_on_message_fn on_msg;
    dc_on_ba_change_fn on_ba;
    event_t *pend_head, *pend_tail;  /* events held until callbacks are registered */
};

struct pc {
    pthread_mutex_t mu;
    pthread_cond_t cv_out, cv_ev, cv_disp;
    char ufrag[UFRAG_LEN + 1];
    char remote_ufrag[64];
    int listen_fd, port, fd;
    int accept_fd, connect_fd;         /* sockets still in the handshake */
    int role, local_set, remote_set, remote_offer, local_offer, remote_port;
    int connect_requested, conn_state, candidate_sent, closing, free_in_event_thread;
    uint64_t sess_id, sdp_version;
    uint32_t next_id;
    dc_t *dcs;
    frame_t *out_head, *out_tail;
    event_t *ev_head, *ev_tail;
    dc_t *dispatching;
    int in_dispatch;
    pthread_t accept_th, writer_th, reader_th, event_th;
    int reader_started;
    on_ice_candidate_fn on_ice;
    on_connection_state_change_fn on_conn;
    on_datachannel_fn on_dc;
};

/* ---------- small helpers ---------- */

static void put32(unsigned char *p, uint32_t v) { p[0] = v >> 24; p[1] = v >> 16; p[2] = v >> 8; p[3] = v; }
static uint32_t get32(const unsigned char *p) { return ((uint32_t)p[0] << 24) | ((uint32_t)p[1] << 16) | ((uint32_t)p[2] << 8) | p[3]; }

static void random_bytes(unsigned char *buf, size_t n)
{
    int fd = open("/dev/urandom", O_RDONLY | O_CLOEXEC);
    size_t got = 0;
    if (fd >= 0) {
        while (got < n) {
            ssize_t r = read(fd, buf + got, n - got);
            if (r <= 0) break;
            got += (size_t)r;
        }
        close(fd);
    }
    if (got < n) {
        struct timespec ts;
        clock_gettime(CLOCK_REALTIME, &ts);
        uint64_t x = (uint64_t)ts.tv_nsec ^ ((uint64_t)ts.tv_sec << 20) ^ (uint64_t)(uintptr_t)buf;
        for (size_t i = got; i < n; i++) { x = x * 6364136223846793005ULL + 1442695040888963407ULL; buf[i] = (unsigned char)(x >> 33); }
    }
}

static int write_all(int fd, const unsigned char *p, size_t n)
{
    while (n > 0) {
        ssize_t w = send(fd, p, n, MSG_NOSIGNAL);
        if (w < 0) { if (errno == EINTR) continue; return 0; }
        p += w; n -= (size_t)w;
    }
    return 1;
}

static int read_all(int fd, unsigned char *p, size_t n)
{
    while (n > 0) {
        ssize_t r = recv(fd, p, n, 0);
        if (r < 0) { if (errno == EINTR) continue; return 0; }
        if (r == 0) return 0;
        p += r; n -= (size_t)r;
    }
    return 1;
}

static void set_rcv_timeout(int fd, int ms)
{
    struct timeval tv = { ms / 1000, (ms % 1000) * 1000 };
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
}

static frame_t *frame_new(int type, int flags, uint32_t id, const void *payload, size_t len)
{
    frame_t *f = malloc(sizeof *f + HDR + len);
    if (!f) return NULL;
    f->next = NULL; f->dc = NULL; f->acct = 0; f->len = HDR + len;
    f->data[0] = (unsigned char)type; f->data[1] = (unsigned char)flags; f->data[2] = 0; f->data[3] = 0;
    put32(f->data + 4, id);
    put32(f->data + 8, (uint32_t)len);
    if (len) memcpy(f->data + HDR, payload, len);
    return f;
}

/* Sends one frame directly (handshake only). */
static int send_frame(int fd, int type, const char *payload)
{
    frame_t *f = frame_new(type, 0, 0, payload, strlen(payload));
    int ok = f && write_all(fd, f->data, f->len);
    free(f);
    return ok;
}

/* Reads one frame of the given type with a payload of at most 127 bytes into buf. */
static int recv_small_frame(int fd, int type, char *buf)
{
    unsigned char h[HDR];
    if (!read_all(fd, h, HDR) || h[0] != type) return 0;
    uint32_t len = get32(h + 8);
    if (len > 127 || !read_all(fd, (unsigned char *)buf, len)) return 0;
    buf[len] = 0;
    return 1;
}

/* ---------- queues (pc->mu held) ---------- */

static event_t *ev_new(int kind, dc_t *dc)
{
    event_t *e = calloc(1, sizeof *e);
    if (e) { e->kind = kind; e->dc = dc; }
    return e;
}

static void ev_free(event_t *e)
{
    if (!e) return;
    free(e->str); free(e->data); free(e);
}

static void ev_push(pc_t *pc, event_t *e)
{
    if (!e) return;
    e->next = NULL;
    if (pc->ev_tail) pc->ev_tail->next = e; else pc->ev_head = e;
    pc->ev_tail = e;
    pthread_cond_signal(&pc->cv_ev);
}

static void push_fn(pc_t *pc, int kind, void (*fn)(void), char *str)
{
    event_t *e = ev_new(kind, NULL);
    if (!e) { free(str); return; }
    e->fn = fn; e->str = str;
    ev_push(pc, e);
}

static void push_dc_state(dc_t *dc, int state)
{
    event_t *e = ev_new(EV_DC_STATE, dc);
    if (e) { e->num = state; ev_push(dc->pc, e); }
}

static void push_ba(dc_t *dc, uint64_t sent)
{
    event_t *e = ev_new(EV_DC_BA, dc);
    if (e) { e->a = dc->buffered; e->b = sent; ev_push(dc->pc, e); }
}

static void out_push(pc_t *pc, frame_t *f)
{
    if (!f) return;
    if (pc->out_tail) pc->out_tail->next = f; else pc->out_head = f;
    pc->out_tail = f;
    pthread_cond_signal(&pc->cv_out);
}

/* Drops unsent frames, giving their bytes back to the channels' buffered amounts. */
static void drop_out(pc_t *pc, int report)
{
    frame_t *f = pc->out_head;
    pc->out_head = pc->out_tail = NULL;
    while (f) {
        frame_t *n = f->next;
        if (f->dc && f->acct) {
            f->dc->buffered -= f->acct;
            if (report) push_ba(f->dc, 0);
        }
        free(f);
        f = n;
    }
}

static dc_t *find_dc(pc_t *pc, int local, uint32_t id)
{
    for (dc_t *d = pc->dcs; d; d = d->next)
        if (d->local == local && d->id == id && !d->deleted) return d;
    return NULL;
}

/* The connection is gone: every channel not yet closed becomes closed. */
static void connection_lost(pc_t *pc, int new_state)
{
    if (pc->conn_state == PC_DISCONNECTED || pc->conn_state == PC_FAILED || pc->conn_state == PC_CLOSED)
        return;
    pc->conn_state = new_state;
    for (dc_t *d = pc->dcs; d; d = d->next)
        if (d->state != DC_CLOSED && !d->deleted) { d->state = DC_CLOSED; push_dc_state(d, DC_CLOSED); }
    drop_out(pc, 1);
    push_fn(pc, EV_CONN, NULL, NULL);
    pthread_cond_broadcast(&pc->cv_out);
}

/* ---------- threads ---------- */

static void *reader_main(void *arg);

static void on_connected(pc_t *pc, int fd)
{
    int one = 1;
    setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
    pc->fd = fd;
    pc->conn_state = PC_CONNECTED;
    if (pthread_create(&pc->reader_th, NULL, reader_main, pc) == 0) pc->reader_started = 1;
    else shutdown(fd, SHUT_RDWR);
    push_fn(pc, EV_CONN, NULL, NULL);
    shutdown(pc->listen_fd, SHUT_RDWR);   /* one connection per peer connection: stop accepting */
    pthread_cond_broadcast(&pc->cv_out);
}

static void *accept_main(void *arg)
{
    pc_t *pc = arg;
    for (;;) {
        int cfd = accept4(pc->listen_fd, NULL, NULL, SOCK_CLOEXEC);
        if (cfd < 0) {
            if (errno == EINTR || errno == ECONNABORTED) continue;
            break;
        }
        pthread_mutex_lock(&pc->mu);
        int stop = pc->closing || pc->conn_state == PC_CONNECTED;
        if (!stop) pc->accept_fd = cfd;
        pthread_mutex_unlock(&pc->mu);
        if (stop) { close(cfd); break; }

        char hello[128], expect[64];
        set_rcv_timeout(cfd, 5000);
        int ok = recv_small_frame(cfd, F_HELLO, hello);
        if (ok) {
            char *sp = strchr(hello, ' ');
            ok = sp && strcmp(sp + 1, pc->ufrag) == 0;   /* the peer must know our ufrag */
            if (ok) { *sp = 0; snprintf(expect, sizeof expect, "%.63s", hello); }
        }
        if (ok) ok = send_frame(cfd, F_HELLO_OK, pc->ufrag);
        set_rcv_timeout(cfd, 0);

        pthread_mutex_lock(&pc->mu);
        pc->accept_fd = -1;
        if (ok && !pc->closing && pc->conn_state != PC_CONNECTED) {
            if (!pc->remote_ufrag[0]) snprintf(pc->remote_ufrag, sizeof pc->remote_ufrag, "%s", expect);
            on_connected(pc, cfd);
            pthread_mutex_unlock(&pc->mu);
            break;
        }
        stop = pc->closing || pc->conn_state == PC_CONNECTED;
        pthread_mutex_unlock(&pc->mu);
        close(cfd);
        if (stop) break;
    }
    return NULL;
}

/* Connects to the remote listener and does the handshake; returns the socket or -1. */
static int do_connect(pc_t *pc, int port, const char *remote_ufrag)
{
    for (int attempt = 0; attempt < 50; attempt++) {
        pthread_mutex_lock(&pc->mu);
        int closing = pc->closing;
        pthread_mutex_unlock(&pc->mu);
        if (closing) return -1;

        int fd = socket(AF_INET, SOCK_STREAM | SOCK_CLOEXEC, 0);
        if (fd < 0) return -1;
        struct sockaddr_in sa;
        memset(&sa, 0, sizeof sa);
        sa.sin_family = AF_INET;
        sa.sin_port = htons((uint16_t)port);
        sa.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
        if (connect(fd, (struct sockaddr *)&sa, sizeof sa) != 0) {
            close(fd);
            if (errno == ECONNREFUSED || errno == EINTR || errno == EAGAIN) { usleep(100000); continue; }
            return -1;
        }
        pthread_mutex_lock(&pc->mu);
        closing = pc->closing;
        pc->connect_fd = fd;
        pthread_mutex_unlock(&pc->mu);
        if (closing) { close(fd); return -1; }

        char hello[128], reply[128];
        snprintf(hello, sizeof hello, "%s %s", pc->ufrag, remote_ufrag);
        set_rcv_timeout(fd, 5000);
        int ok = send_frame(fd, F_HELLO, hello) && recv_small_frame(fd, F_HELLO_OK, reply) &&
                 strcmp(reply, remote_ufrag) == 0;
        set_rcv_timeout(fd, 0);

        pthread_mutex_lock(&pc->mu);
        pc->connect_fd = -1;
        pthread_mutex_unlock(&pc->mu);
        if (ok) return fd;
        close(fd);
        return -1;
    }
    return -1;
}

static void *writer_main(void *arg)
{
    pc_t *pc = arg;
    pthread_mutex_lock(&pc->mu);
    for (;;) {
        if (pc->closing) break;
        if (pc->connect_requested && pc->conn_state == PC_CONNECTING) {
            pc->connect_requested = 0;
            int port = pc->remote_port;
            char ruf[64];
            snprintf(ruf, sizeof ruf, "%s", pc->remote_ufrag);
            pthread_mutex_unlock(&pc->mu);
            int fd = do_connect(pc, port, ruf);
            pthread_mutex_lock(&pc->mu);
            if (pc->closing) { if (fd >= 0) close(fd); break; }
            if (pc->conn_state == PC_CONNECTED) { if (fd >= 0) close(fd); continue; }  /* accepted meanwhile */
            if (fd >= 0) on_connected(pc, fd);
            else connection_lost(pc, PC_FAILED);
            continue;
        }
        if (pc->conn_state == PC_CONNECTED && pc->out_head) {
            frame_t *f = pc->out_head;
            pc->out_head = f->next;
            if (!pc->out_head) pc->out_tail = NULL;
            int fd = pc->fd;
            pthread_mutex_unlock(&pc->mu);
            int ok = write_all(fd, f->data, f->len);
            pthread_mutex_lock(&pc->mu);
            if (f->dc && f->acct) { f->dc->buffered -= f->acct; push_ba(f->dc, f->acct); }
            free(f);
            if (!ok) shutdown(fd, SHUT_RDWR);   /* the reader sees the end and reports it */
            continue;
        }
        if (pc->out_head && pc->conn_state > PC_CONNECTED) { drop_out(pc, 1); continue; }
        pthread_cond_wait(&pc->cv_out, &pc->mu);
    }
    pthread_mutex_unlock(&pc->mu);
    return NULL;
}

static void handle_frame(pc_t *pc, int type, int flags, uint32_t id, unsigned char *payload, size_t len)
{
    int local = !(flags & 1);
    dc_t *d = find_dc(pc, local, id);
    switch (type) {
    case F_OPEN: {
        if (local || d || len < 1) return;
        d = calloc(1, sizeof *d);
        if (!d) return;
        d->label = malloc(len);
        if (!d->label) { free(d); return; }
        memcpy(d->label, payload + 1, len - 1);
        d->label[len - 1] = 0;
        d->pc = pc; d->local = 0; d->id = id; d->ordered = payload[0]; d->state = DC_OPEN;
        d->next = pc->dcs; pc->dcs = d;
        event_t *e = ev_new(EV_DATACHANNEL, d);
        ev_push(pc, e);
        push_dc_state(d, DC_OPEN);
        out_push(pc, frame_new(F_OPEN_ACK, 0, id, NULL, 0));
        return;
    }
    case F_OPEN_ACK:
        if (d && d->state == DC_CONNECTING) { d->state = DC_OPEN; push_dc_state(d, DC_OPEN); }
        return;
    case F_TEXT:
    case F_BINARY: {
        if (!d || d->state != DC_OPEN) return;
        event_t *e = ev_new(EV_DC_MSG, d);
        if (!e) return;
        e->num = type == F_BINARY;
        e->data = malloc(len + 1);
        if (!e->data) { free(e); return; }
        memcpy(e->data, payload, len);
        e->data[len] = 0;
        e->len = len;
        ev_push(pc, e);
        return;
    }
    case F_CLOSE:
        if (!d || d->state == DC_CLOSED) return;
        if (d->state != DC_CLOSING) out_push(pc, frame_new(F_CLOSE, d->local, d->id, NULL, 0));
        d->state = DC_CLOSED;
        push_dc_state(d, DC_CLOSED);
        return;
    }
}

static void *reader_main(void *arg)
{
    pc_t *pc = arg;
    int fd = pc->fd;
    unsigned char h[HDR];
    for (;;) {
        if (!read_all(fd, h, HDR)) break;
        uint32_t len = get32(h + 8);
        if (len > MAX_PAYLOAD) break;
        unsigned char *payload = malloc(len ? len : 1);
        if (!payload) break;
        if (len && !read_all(fd, payload, len)) { free(payload); break; }
        pthread_mutex_lock(&pc->mu);
        if (!pc->closing) handle_frame(pc, h[0], h[1], get32(h + 4), payload, len);
        pthread_mutex_unlock(&pc->mu);
        free(payload);
    }
    pthread_mutex_lock(&pc->mu);
    if (!pc->closing) connection_lost(pc, PC_DISCONNECTED);
    pthread_mutex_unlock(&pc->mu);
    return NULL;
}

static void cleanup(pc_t *pc);

static void *event_main(void *arg)
{
    pc_t *pc = arg;
    pthread_mutex_lock(&pc->mu);
    for (;;) {
        while (!pc->ev_head && !pc->closing) pthread_cond_wait(&pc->cv_ev, &pc->mu);
        if (pc->closing) break;
        event_t *e = pc->ev_head;
        pc->ev_head = e->next;
        if (!pc->ev_head) pc->ev_tail = NULL;
        e->next = NULL;
        dc_t *d = e->dc;
        dc_on_state_change_fn fs = NULL;
        dc_on_message_fn fm = NULL;
        dc_on_ba_change_fn fb = NULL;
        if (e->kind == EV_DC_STATE || e->kind == EV_DC_MSG || e->kind == EV_DC_BA) {
            if (d->deleted || d->reg_state == 2) { ev_free(e); continue; }
            if (d->reg_state == 0) {   /* hold until registerDCCallbacks */
                if (d->pend_tail) d->pend_tail->next = e; else d->pend_head = e;
                d->pend_tail = e;
                continue;
            }
            fs = d->on_state; fm = d->on_msg; fb = d->on_ba;
        }
        on_ice_candidate_fn fi = pc->on_ice;
        on_connection_state_change_fn fc = pc->on_conn;
        on_datachannel_fn fd = pc->on_dc;
        char cand[128];
        if (e->kind == EV_ICE)
            snprintf(cand, sizeof cand, "candidate:1 1 tcp 2130706431 127.0.0.1 %d typ host tcptype passive", pc->port);
        pc->dispatching = d;
        pc->in_dispatch = 1;
        pthread_mutex_unlock(&pc->mu);

        switch (e->kind) {
        case EV_SDP_OK: if (e->fn) ((success_sdp_fn)e->fn)(e->str); break;
        case EV_SDP_FAIL: if (e->fn) ((failure_sdp_fn)e->fn)(); break;
        case EV_SET_OK: if (e->fn) ((success_set_sdp_fn)e->fn)(); break;
        case EV_SET_FAIL: if (e->fn) ((failure_set_sdp_fn)e->fn)(); break;
        case EV_ICE: if (fi) fi("0", 0, cand); break;
        case EV_CONN: if (fc) fc(); break;
        case EV_DATACHANNEL: if (fd) fd(d); break;
        case EV_DC_STATE: if (fs) fs(e->num); break;
        case EV_DC_MSG: if (fm) fm(e->num, e->data, (intptr_t)e->len); break;
        case EV_DC_BA: if (fb) fb(e->a, e->b); break;
        }

        pthread_mutex_lock(&pc->mu);
        pc->dispatching = NULL;
        pc->in_dispatch = 0;
        pthread_cond_broadcast(&pc->cv_disp);
        ev_free(e);
    }
    int self_free = pc->free_in_event_thread;
    pthread_mutex_unlock(&pc->mu);
    if (self_free) { pthread_detach(pthread_self()); cleanup(pc); }
    return NULL;
}

/* ---------- SDP ---------- */

/* Finds "key" at the start of a line; copies the rest of that line (up to cap-1 chars). */
static int sdp_line(const char *sdp, const char *key, char *out, size_t cap)
{
    size_t kl = strlen(key);
    for (const char *p = sdp; p && *p; ) {
        if (strncmp(p, key, kl) == 0) {
            const char *v = p + kl;
            size_t n = strcspn(v, "\r\n");
            if (n >= cap) n = cap - 1;
            memcpy(out, v, n);
            out[n] = 0;
            return 1;
        }
        p = strchr(p, '\n');
        if (p) p++;
    }
    return 0;
}

/* "candidate:F C tcp PRIO 127.0.0.1 PORT typ host ..." (optionally prefixed "a="); returns the
 * port of a loopback candidate, or 0. */
static int candidate_port(const char *c)
{
    if (!c) return 0;
    if (strncmp(c, "a=", 2) == 0) c += 2;
    if (strncmp(c, "candidate:", 10) == 0) c += 10;
    char addr[64];
    unsigned port = 0;
    if (sscanf(c, "%*s %*s %*s %*s %63s %u", addr, &port) != 2) return 0;
    if (strcmp(addr, "127.0.0.1") != 0 || port == 0 || port > 65535) return 0;
    return (int)port;
}

/* Reads ufrag and the loopback port from a description; 0 if the text is not one of ours. */
static int parse_sdp(const char *sdp, char *ufrag, size_t cap, int *port)
{
    char line[256];
    *port = 0;
    if (!sdp || !sdp_line(sdp, "a=ice-ufrag:", ufrag, cap) || !ufrag[0]) return 0;
    if (sdp_line(sdp, "m=application ", line, sizeof line)) {
        unsigned p = (unsigned)strtoul(line, NULL, 10);
        char addr[64] = "127.0.0.1";
        if (sdp_line(sdp, "c=IN IP4 ", line, sizeof line)) snprintf(addr, sizeof addr, "%.63s", line);
        /* 9 is the usual "no port yet" placeholder: the candidate brings the port then */
        if (p > 0 && p != 9 && p <= 65535 && strcmp(addr, "127.0.0.1") == 0) *port = (int)p;
    }
    if (!*port && sdp_line(sdp, "a=candidate:", line, sizeof line)) *port = candidate_port(line);
    return 1;
}

static char *make_sdp(pc_t *pc, int offer)
{
    char *s = malloc(512);
    if (!s) return NULL;
    snprintf(s, 512,
             "v=0\r\n"
             "o=- %llu %llu IN IP4 127.0.0.1\r\n"
             "s=-\r\n"
             "t=0 0\r\n"
             "a=group:BUNDLE 0\r\n"
             "m=application %d TCP/LOOPBACK webrtc-datachannel\r\n"
             "c=IN IP4 127.0.0.1\r\n"
             "a=ice-ufrag:%s\r\n"
             "a=setup:%s\r\n"
             "a=mid:0\r\n",
             (unsigned long long)pc->sess_id, (unsigned long long)++pc->sdp_version,
             pc->port, pc->ufrag, offer ? "actpass" : "active");
    return s;
}

/* The answering side connects once it has both descriptions and the offerer's port. */
static void maybe_connect(pc_t *pc)
{
    if (pc->role == ROLE_ANSWERER && pc->local_set && pc->remote_set && pc->remote_port > 0 &&
        pc->conn_state == PC_NEW) {
        pc->conn_state = PC_CONNECTING;
        pc->connect_requested = 1;
        push_fn(pc, EV_CONN, NULL, NULL);
        pthread_cond_broadcast(&pc->cv_out);
    }
}

/* ---------- exported entry points ---------- */

EXPORT void callDelegate(fAction f)
{
    if (f) f();
}

EXPORT void *createPeerConnection(const char *config, on_ice_candidate_fn on_ice,
                                  on_connection_state_change_fn on_conn, on_datachannel_fn on_dc)
{
    (void)config;   /* ICE servers are of no use on the loopback interface */
    pc_t *pc = calloc(1, sizeof *pc);
    if (!pc) return NULL;
    pthread_mutex_init(&pc->mu, NULL);
    pthread_cond_init(&pc->cv_out, NULL);
    pthread_cond_init(&pc->cv_ev, NULL);
    pthread_cond_init(&pc->cv_disp, NULL);
    pc->fd = -1; pc->accept_fd = -1; pc->connect_fd = -1;
    pc->on_ice = on_ice; pc->on_conn = on_conn; pc->on_dc = on_dc;

    unsigned char rnd[UFRAG_LEN / 2 + 8];
    random_bytes(rnd, sizeof rnd);
    for (int i = 0; i < UFRAG_LEN / 2; i++) sprintf(pc->ufrag + 2 * i, "%02x", rnd[i]);
    memcpy(&pc->sess_id, rnd + UFRAG_LEN / 2, 8);
    pc->sess_id &= 0x7fffffffffffffffULL;

    pc->listen_fd = socket(AF_INET, SOCK_STREAM | SOCK_CLOEXEC, 0);
    struct sockaddr_in sa;
    socklen_t sl = sizeof sa;
    memset(&sa, 0, sizeof sa);
    sa.sin_family = AF_INET;
    sa.sin_port = 0;
    sa.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (pc->listen_fd < 0 || bind(pc->listen_fd, (struct sockaddr *)&sa, sizeof sa) != 0 ||
        listen(pc->listen_fd, 4) != 0 || getsockname(pc->listen_fd, (struct sockaddr *)&sa, &sl) != 0) {
        if (pc->listen_fd >= 0) close(pc->listen_fd);
        free(pc);
        return NULL;
    }
    pc->port = ntohs(sa.sin_port);

    int ok_ev = pthread_create(&pc->event_th, NULL, event_main, pc) == 0;
    int ok_wr = ok_ev && pthread_create(&pc->writer_th, NULL, writer_main, pc) == 0;
    int ok_ac = ok_wr && pthread_create(&pc->accept_th, NULL, accept_main, pc) == 0;
    if (!ok_ac) {
        pthread_mutex_lock(&pc->mu);
        pc->closing = 1;
        pthread_cond_broadcast(&pc->cv_ev);
        pthread_cond_broadcast(&pc->cv_out);
        pthread_mutex_unlock(&pc->mu);
        if (ok_wr) pthread_join(pc->writer_th, NULL);
        if (ok_ev) pthread_join(pc->event_th, NULL);
        close(pc->listen_fd);
        free(pc);
        return NULL;
    }
    return pc;
}

EXPORT void *createDataChannel(void *pcp, const char *label, int ordered)
{
    pc_t *pc = pcp;
    if (!pc) return NULL;
    pthread_mutex_lock(&pc->mu);
    dc_t *d = NULL;
    if (!pc->closing && pc->conn_state <= PC_CONNECTED && (d = calloc(1, sizeof *d))) {
        const char *l = label ? label : "";
        size_t ll = strlen(l);
        d->label = strdup(l);
        unsigned char *open = malloc(ll + 1);
        if (!d->label || !open) { free(d->label); free(open); free(d); d = NULL; }
        else {
            d->pc = pc; d->local = 1; d->id = pc->next_id++; d->ordered = ordered != 0; d->state = DC_CONNECTING;
            d->next = pc->dcs; pc->dcs = d;
            open[0] = (unsigned char)(ordered != 0);
            memcpy(open + 1, l, ll);
            out_push(pc, frame_new(F_OPEN, 1, d->id, open, ll + 1));
            free(open);
        }
    }
    pthread_mutex_unlock(&pc->mu);
    return d;
}

EXPORT const char *getDCLabel(void *dcp)
{
    dc_t *d = dcp;
    return d ? d->label : NULL;
}

EXPORT int getDCReadyState(void *dcp)
{
    dc_t *d = dcp;
    if (!d) return DC_CLOSED;
    pthread_mutex_lock(&d->pc->mu);
    int s = d->state;
    pthread_mutex_unlock(&d->pc->mu);
    return s;
}

/* pc->mu held */
static void close_dc_locked(dc_t *d)
{
    pc_t *pc = d->pc;
    if (d->state != DC_CONNECTING && d->state != DC_OPEN) return;
    if (pc->conn_state <= PC_CONNECTED && !pc->closing) {
        d->state = DC_CLOSING;           /* closed when the other side answers the CLOSE */
        push_dc_state(d, DC_CLOSING);
        out_push(pc, frame_new(F_CLOSE, d->local, d->id, NULL, 0));
    } else {
        d->state = DC_CLOSED;
        push_dc_state(d, DC_CLOSED);
    }
}

EXPORT void closeDC(void *dcp)
{
    dc_t *d = dcp;
    if (!d) return;
    pthread_mutex_lock(&d->pc->mu);
    close_dc_locked(d);
    pthread_mutex_unlock(&d->pc->mu);
}

EXPORT void addIceCandidate(void *pcp, const char *candidate, const char *sdpMid, int sdpMLineIndex)
{
    (void)sdpMid; (void)sdpMLineIndex;
    pc_t *pc = pcp;
    if (!pc) return;
    int port = candidate_port(candidate);
    pthread_mutex_lock(&pc->mu);
    if (port && !pc->remote_port && !pc->closing) pc->remote_port = port;
    maybe_connect(pc);
    pthread_mutex_unlock(&pc->mu);
}

EXPORT void createOffer(void *pcp, success_sdp_fn s, failure_sdp_fn f)
{
    pc_t *pc = pcp;
    if (!pc) { if (f) f(); return; }
    pthread_mutex_lock(&pc->mu);
    if (pc->closing) { pthread_mutex_unlock(&pc->mu); return; }
    char *sdp = pc->conn_state <= PC_CONNECTED ? make_sdp(pc, 1) : NULL;
    if (sdp) push_fn(pc, EV_SDP_OK, (void (*)(void))s, sdp);
    else push_fn(pc, EV_SDP_FAIL, (void (*)(void))f, NULL);
    pthread_mutex_unlock(&pc->mu);
}

EXPORT void createAnswer(void *pcp, success_sdp_fn s, failure_sdp_fn f)
{
    pc_t *pc = pcp;
    if (!pc) { if (f) f(); return; }
    pthread_mutex_lock(&pc->mu);
    if (pc->closing) { pthread_mutex_unlock(&pc->mu); return; }
    char *sdp = pc->remote_offer && pc->conn_state <= PC_CONNECTED ? make_sdp(pc, 0) : NULL;
    if (sdp) push_fn(pc, EV_SDP_OK, (void (*)(void))s, sdp);
    else push_fn(pc, EV_SDP_FAIL, (void (*)(void))f, NULL);
    pthread_mutex_unlock(&pc->mu);
}

EXPORT void setLocalDescription(void *pcp, int isOffer, const char *sdp, success_set_sdp_fn s, failure_set_sdp_fn f)
{
    pc_t *pc = pcp;
    if (!pc) { if (f) f(); return; }
    char uf[64];
    int port;
    int ok = parse_sdp(sdp, uf, sizeof uf, &port) && strcmp(uf, pc->ufrag) == 0;
    pthread_mutex_lock(&pc->mu);
    if (pc->closing) { pthread_mutex_unlock(&pc->mu); return; }
    if (ok && pc->conn_state > PC_CONNECTED) ok = 0;
    if (ok) {
        if (isOffer) { if (pc->role == ROLE_NONE) pc->role = ROLE_OFFERER; pc->local_offer = 1; }
        else ok = pc->remote_offer;
    }
    if (ok) {
        pc->local_set = 1;
        push_fn(pc, EV_SET_OK, (void (*)(void))s, NULL);
        if (!pc->candidate_sent) { pc->candidate_sent = 1; push_fn(pc, EV_ICE, NULL, NULL); }
        maybe_connect(pc);
    } else {
        push_fn(pc, EV_SET_FAIL, (void (*)(void))f, NULL);
    }
    pthread_mutex_unlock(&pc->mu);
}

EXPORT void setRemoteDescription(void *pcp, int isOffer, const char *sdp, success_set_sdp_fn s, failure_set_sdp_fn f)
{
    pc_t *pc = pcp;
    if (!pc) { if (f) f(); return; }
    char uf[64];
    int port;
    int ok = parse_sdp(sdp, uf, sizeof uf, &port) && strcmp(uf, pc->ufrag) != 0;
    pthread_mutex_lock(&pc->mu);
    if (pc->closing) { pthread_mutex_unlock(&pc->mu); return; }
    if (ok && pc->conn_state > PC_CONNECTED) ok = 0;
    if (ok) {
        if (isOffer) { if (pc->role == ROLE_NONE) pc->role = ROLE_ANSWERER; pc->remote_offer = 1; }
        else ok = pc->local_offer;
    }
    if (ok) {
        pc->remote_set = 1;
        if (!pc->remote_ufrag[0] || pc->conn_state == PC_NEW) snprintf(pc->remote_ufrag, sizeof pc->remote_ufrag, "%s", uf);
        if (port && !pc->remote_port) pc->remote_port = port;
        push_fn(pc, EV_SET_OK, (void (*)(void))s, NULL);
        maybe_connect(pc);
    } else {
        push_fn(pc, EV_SET_FAIL, (void (*)(void))f, NULL);
    }
    pthread_mutex_unlock(&pc->mu);
}

EXPORT void *registerDCCallbacks(void *dcp, dc_on_state_change_fn s, dc_on_message_fn m, dc_on_ba_change_fn b)
{
    dc_t *d = dcp;
    if (!d) return NULL;
    pc_t *pc = d->pc;
    reg_t *r = malloc(sizeof *r);
    if (!r) return NULL;
    r->dc = d;
    pthread_mutex_lock(&pc->mu);
    if (pc->closing) { pthread_mutex_unlock(&pc->mu); free(r); return NULL; }
    free(d->reg);
    d->reg = r;
    d->on_state = s; d->on_msg = m; d->on_ba = b;
    d->reg_state = 1;
    if (d->pend_head) {   /* held events go first, in their order */
        d->pend_tail->next = pc->ev_head;
        pc->ev_head = d->pend_head;
        if (!pc->ev_tail) pc->ev_tail = d->pend_tail;
        d->pend_head = d->pend_tail = NULL;
        pthread_cond_signal(&pc->cv_ev);
    }
    pthread_mutex_unlock(&pc->mu);
    return r;
}

/* pc->mu held; returns once no callback of this channel is running (unless called from one). */
static void unregister_locked(dc_t *d)
{
    pc_t *pc = d->pc;
    d->on_state = NULL; d->on_msg = NULL; d->on_ba = NULL;
    d->reg_state = 2;
    free(d->reg);
    d->reg = NULL;
    while (pc->in_dispatch && pc->dispatching == d && !pthread_equal(pthread_self(), pc->event_th))
        pthread_cond_wait(&pc->cv_disp, &pc->mu);
}

EXPORT void sendDC(void *dcp, int isBinary, const void *data, intptr_t len)
{
    dc_t *d = dcp;
    if (!d || len < 0 || (len > 0 && !data) || (uint64_t)len > MAX_PAYLOAD) return;
    pc_t *pc = d->pc;
    pthread_mutex_lock(&pc->mu);
    if ((d->state == DC_OPEN || d->state == DC_CONNECTING) && !pc->closing && pc->conn_state <= PC_CONNECTED) {
        frame_t *f = frame_new(isBinary ? F_BINARY : F_TEXT, d->local, d->id, data, (size_t)len);
        if (f) {
            f->dc = d;
            f->acct = (size_t)len;
            d->buffered += (uint64_t)len;
            out_push(pc, f);
            push_ba(d, 0);
        }
    }
    pthread_mutex_unlock(&pc->mu);
}

EXPORT void unRegisterDCCallbacks(void *dcp, void *cbp)
{
    dc_t *d = dcp;
    if (!d) return;
    pthread_mutex_lock(&d->pc->mu);
    if (d->reg && d->reg == cbp) unregister_locked(d);
    pthread_mutex_unlock(&d->pc->mu);
}

EXPORT void deleteDC(void *pcp, void *dcp)
{
    dc_t *d = dcp;
    (void)pcp;
    if (!d) return;
    pc_t *pc = d->pc;
    pthread_mutex_lock(&pc->mu);
    close_dc_locked(d);
    unregister_locked(d);
    d->deleted = 1;   /* memory (and the label) is freed with the peer connection */
    for (event_t *e = d->pend_head; e; ) { event_t *n = e->next; ev_free(e); e = n; }
    d->pend_head = d->pend_tail = NULL;
    pthread_mutex_unlock(&pc->mu);
}

static void cleanup(pc_t *pc)
{
    pthread_join(pc->accept_th, NULL);
    pthread_join(pc->writer_th, NULL);
    if (pc->reader_started) pthread_join(pc->reader_th, NULL);
    if (pc->fd >= 0) close(pc->fd);
    close(pc->listen_fd);
    pthread_mutex_lock(&pc->mu);
    drop_out(pc, 0);
    for (event_t *e = pc->ev_head; e; ) { event_t *n = e->next; ev_free(e); e = n; }
    pc->ev_head = pc->ev_tail = NULL;
    for (dc_t *d = pc->dcs; d; d = d->next) {
        for (event_t *e = d->pend_head; e; ) { event_t *en = e->next; ev_free(e); e = en; }
        d->pend_head = d->pend_tail = NULL;
    }
    pthread_mutex_unlock(&pc->mu);   /* pc and its channels stay for calls still to come */
}

EXPORT void deletePC(void *pcp)
{
    pc_t *pc = pcp;
    if (!pc) return;
    pthread_mutex_lock(&pc->mu);
    if (pc->closing) { pthread_mutex_unlock(&pc->mu); return; }
    pc->closing = 1;
    pc->conn_state = PC_CLOSED;
    for (dc_t *d = pc->dcs; d; d = d->next) d->state = DC_CLOSED;
    int self = pthread_equal(pthread_self(), pc->event_th);
    if (self) pc->free_in_event_thread = 1;
    shutdown(pc->listen_fd, SHUT_RDWR);
    if (pc->fd >= 0) shutdown(pc->fd, SHUT_RDWR);
    if (pc->accept_fd >= 0) shutdown(pc->accept_fd, SHUT_RDWR);
    if (pc->connect_fd >= 0) shutdown(pc->connect_fd, SHUT_RDWR);
    pthread_cond_broadcast(&pc->cv_ev);
    pthread_cond_broadcast(&pc->cv_out);
    pthread_cond_broadcast(&pc->cv_disp);
    pthread_mutex_unlock(&pc->mu);
    if (self) return;   /* the event thread frees everything once the running callback returns */
    pthread_join(pc->event_th, NULL);
    cleanup(pc);
}
