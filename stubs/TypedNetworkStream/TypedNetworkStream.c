/*
 * Replacement for TypedNetworkStream.dll, the typed TCP stream of the scanner's remote console
 * (Scanner/src/Console/Remote/TypedNetworkStreamImpl.cs), over real sockets.
 *
 * Framing on the wire, both ways:
 *   int     4 bytes, big-endian
 *   short   2 bytes, big-endian
 *   char    1 byte (signed and unsigned alike)
 *   string  int length L, then L bytes of which the last is 0 (L counts the terminating 0)
 *   binary  int length L, then L bytes
 * readString hands the C# side the count with the terminating 0, at most maxLen, and drops what
 * does not fit. The server takes one connection at a time: a connection still open when the next
 * one is awaited is closed. Reads give up after 30 s of silence.
 */
#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/syscall.h>
#include <sys/time.h>

/* unistd.h stays out: it declares the libc close that this library's own close replaces. */
extern long syscall(long number, ...);

typedef int32_t BOOL;
typedef struct { int fd; } stream;

static int listener = -1;
static stream *current;

static void close_fd(int fd) { syscall(SYS_close, fd); }

static BOOL send_all(stream *s, const void *buf, size_t n)
{
    const char *p = buf;
    while (s && n > 0) {
        ssize_t k = send(s->fd, p, n, MSG_NOSIGNAL);
        if (k < 0 && errno == EINTR) continue;
        if (k <= 0) return 0;
        p += k;
        n -= k;
    }
    return s != NULL;
}

static BOOL recv_all(stream *s, void *buf, size_t n)
{
    char *p = buf;
    while (s && n > 0) {
        ssize_t k = recv(s->fd, p, n, 0);
        if (k < 0 && errno == EINTR) continue;
        if (k <= 0) return 0;
        p += k;
        n -= k;
    }
    return s != NULL;
}

BOOL initServerSocket(const char *host, int32_t port)
{
    struct sockaddr_in addr = { 0 };
    addr.sin_family = AF_INET;
    addr.sin_port = htons((uint16_t)port);
    if (!host || !*host || inet_pton(AF_INET, host, &addr.sin_addr) != 1) addr.sin_addr.s_addr = htonl(INADDR_ANY);
    int fd = socket(AF_INET, SOCK_STREAM, 0), on = 1;
    if (fd < 0) return 0;
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &on, sizeof on);
    if (bind(fd, (struct sockaddr *)&addr, sizeof addr) != 0 || listen(fd, 8) != 0) {
        close_fd(fd);
        return 0;
    }
    listener = fd;
    return 1;
}

BOOL waitForConnection(stream **h, int32_t port)
{
    *h = NULL;
    if (current) {
        close_fd(current->fd);
        free(current);
        current = NULL;
    }
    int fd;
    do fd = accept(listener, NULL, NULL); while (fd < 0 && errno == EINTR);
    if (fd < 0) return 0;
    struct timeval timeout = { 30, 0 };
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &timeout, sizeof timeout);
    current = malloc(sizeof *current);
    current->fd = fd;
    *h = current;
    return 1;
}

BOOL close(stream **h)
{
    if (!h || !*h) return 1;
    close_fd((*h)->fd);
    if (*h == current) current = NULL;
    free(*h);
    *h = NULL;
    return 1;
}

BOOL isConnected(stream *s)
{
    char c;
    return s && recv(s->fd, &c, 1, MSG_PEEK | MSG_DONTWAIT) != 0;
}

BOOL setTimeout(stream *s, int32_t sec, int32_t usec)
{
    struct timeval timeout = { sec, usec };
    return s && setsockopt(s->fd, SOL_SOCKET, SO_RCVTIMEO, &timeout, sizeof timeout) == 0;
}

BOOL writeInt(stream *s, int32_t i) { uint32_t v = htonl((uint32_t)i); return send_all(s, &v, 4); }
BOOL writeShort(stream *s, int16_t i) { uint16_t v = htons((uint16_t)i); return send_all(s, &v, 2); }
BOOL writeChar(stream *s, uint8_t c) { return send_all(s, &c, 1); }
BOOL writeUnsignedChar(stream *s, uint8_t c) { return send_all(s, &c, 1); }

BOOL writeString(stream *s, const char *str)
{
    size_t n = strlen(str) + 1;
    return writeInt(s, (int32_t)n) && send_all(s, str, n);
}

BOOL writeBinary(stream *s, const void *buf, int32_t n)
{
    return writeInt(s, n) && send_all(s, buf, (size_t)n);
}

BOOL readInt(stream *s, int32_t *i)
{
    uint32_t v;
    if (!recv_all(s, &v, 4)) return 0;
    *i = (int32_t)ntohl(v);
    return 1;
}

BOOL readShort(stream *s, int16_t *i)
{
    uint16_t v;
    if (!recv_all(s, &v, 2)) return 0;
    *i = (int16_t)ntohs(v);
    return 1;
}

BOOL readChar(stream *s, uint8_t *c) { return recv_all(s, c, 1); }
BOOL readUnsignedChar(stream *s, uint8_t *c) { return recv_all(s, c, 1); }

/* Reads a length-prefixed block into buf, keeping at most maxLen bytes and draining the rest. */
static BOOL read_block(stream *s, uint8_t *buf, int32_t maxLen, int32_t *n)
{
    int32_t len;
    *n = 0;
    if (!readInt(s, &len) || len < 0) return 0;
    int32_t keep = len < maxLen ? len : maxLen;
    if (!recv_all(s, buf, (size_t)keep)) return 0;
    for (int32_t rest = len - keep; rest > 0; rest--) {
        uint8_t c;
        if (!recv_all(s, &c, 1)) return 0;
    }
    *n = keep;
    return 1;
}

BOOL readString(stream *s, uint8_t *buf, int32_t maxLen, int32_t *n)
{
    if (!read_block(s, buf, maxLen, n) || *n == 0) return 0;
    buf[*n - 1] = 0;
    return 1;
}

BOOL readBinary(stream *s, uint8_t *buf, int32_t maxLen, int32_t *n) { return read_block(s, buf, maxLen, n); }
