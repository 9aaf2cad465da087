/*
 * Device stand-in for the scanner's hardware: the panels behind HardwareAbstractionLayer.dll, the
 * I2C bus to the front LCD and the ADC, the GPIO driver and the system calls of coredll.dll /
 * CoreDll.dll, and CommonOperations.dll. It is not the device: it answers the calls the program makes from a small
 * text file the user writes, and writes what the device would show (LEDs, LCDs, ids) to an event
 * log. One library serves the three names (libHardwareAbstractionLayer.so, libcoredll.so,
 * libCoreDll.so and libCommonOperations.so are the same file), so they share one state.
 *
 * SCANSIM_IN names the input file; it is read again whenever it changes, so write it whole (write
 * another file and rename it over this one): a file read half written drops panels. Numbers are 1-based,
 * as in the program's log; "#" starts a comment:
 *   scanner sw=0x21 hw=0x31                  getScannerInfo
 *   panel PP1 hw=0x41 sw=0x12 [ports=0x06] [id=0x800001]
 *                                            a panel on scanner port PP1 (PP1..PP4, CC1..CC4)
 *   cord PP1:3 CC1:5                         a patch cord; both ends are ports in use
 *   use PP2:4 [flap]                         a port in use without a cord; flap: in use every other read
 *   outlet PP1:3 open|outlet|dev|devsw|flap what the outlet test reads (default open); flap: outlet and open by turns
 *   p2p CC1:5 CC1:6                          two switch ports linked (both directions)
 *   key 0x2A                                 LCD menu items, read once each, then 0xFF
 *   adc 512                                  the ADC value
 * SCANSIM_OUT names the event log (standard error when unset): one line an event, e.g.
 * "LED PP1:3 on", "WO PP1", "STATUS LED1 on", "ID CC1 0x80000c", "PANEL-LCD CC1 show-panel-info",
 * "LCD3 PP:1--- CC:1---", "GPIO 5 1", "CLOCK 2026-12-13 10:00:00", "RESTART".
 * A panel keeps the id setPanelID writes, as its memory would, in "<SCANSIM_IN>.ids" across runs,
 * until the panel file drops the panel; an id= in the panel file sets the id each time it is read.
 */
#include <ctype.h>
#include <dirent.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <pthread.h>
#include <time.h>
#include <unistd.h>

typedef int32_t BOOL;
typedef struct { uint8_t sw, hw, ports; } panel_info;
typedef struct { uint8_t b1, b2, b3; } panel_id;
typedef struct { uint8_t op, p1, p2, p3; } command;

#define PANELS 8
#define PORTS 48
#define MAXLINKS 256
#define R_CONNECTED 0x00
#define R_DISCONNECTED 0x11
#define R_OPEN 0x22

static struct {
    int present, hw, sw, ports, id, has_id;
    uint8_t outlet[PORTS], use[PORTS];
} panel[2][PANELS];
static int cords[MAXLINKS][4], ncords;   /* pp panel, pp port, cc panel, cc port */
static int p2p[MAXLINKS][4], np2p;       /* type, panel, port1, port2 */
static int scanner_sw = 0x21, scanner_hw = 0x31, adc_value;
static uint8_t keys[256];
static int nkeys, next_key;
static time_t loaded_mtime;
static long loaded_nsec, loaded_size = -1;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void event(const char *fmt, ...)
{
    const char *path = getenv("SCANSIM_OUT");
    FILE *f = path ? fopen(path, "a") : stderr;
    if (!f) return;
    va_list ap;
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    if (f != stderr) fclose(f); else fflush(f);
}

static const char *side(int type) { return type ? "CC" : "PP"; }

/* "PP1" or "CC2:5" -> type, panel (0-based), port (0-based, -1 when absent) */
static int parse_place(const char *s, int *type, int *n, int *port)
{
    if (strncasecmp(s, "PP", 2) == 0) *type = 0;
    else if (strncasecmp(s, "CC", 2) == 0) *type = 1;
    else return 0;
    char *end;
    long v = strtol(s + 2, &end, 10);
    if (v < 1 || v > PANELS) return 0;
    *n = (int)v - 1;
    *port = -1;
    if (*end == ':') {
        long p = strtol(end + 1, &end, 10);
        if (p < 1 || p > PORTS) return 0;
        *port = (int)p - 1;
    }
    return 1;
}

static int value_of(const char *line, const char *key, int *value)
{
    const char *p = strstr(line, key);
    if (!p) return 0;
    *value = (int)strtol(p + strlen(key), NULL, 0);
    return 1;
}

/* The ids the panels keep: "<SCANSIM_IN>.ids", one "PP1 0x00000c" line a panel. */
static FILE *ids_file(const char *mode)
{
    const char *in = getenv("SCANSIM_IN");
    char path[4096];
    if (!in) return NULL;
    snprintf(path, sizeof path, "%s.ids", in);
    return fopen(path, mode);
}

static void save_ids(void)
{
    FILE *f = ids_file("w");
    if (!f) return;
    for (int t = 0; t < 2; t++)
        for (int n = 0; n < PANELS; n++)
            if (panel[t][n].present && panel[t][n].has_id) fprintf(f, "%s%d 0x%06x\n", side(t), n + 1, panel[t][n].id);
    fclose(f);
}

static void parse(FILE *f)
{
    int old_id[2][PANELS], old_has[2][PANELS];
    static int first = 1;
    for (int t = 0; t < 2; t++)
        for (int n = 0; n < PANELS; n++) {
            old_id[t][n] = panel[t][n].id;
            old_has[t][n] = panel[t][n].present && panel[t][n].has_id;
        }
    FILE *kept = first ? ids_file("r") : NULL;
    char place[16];
    int t, n, port, v;
    while (kept && fscanf(kept, "%15s %i", place, &v) == 2)
        if (parse_place(place, &t, &n, &port)) { old_id[t][n] = v; old_has[t][n] = 1; }
    if (kept) fclose(kept);
    first = 0;
    memset(panel, 0, sizeof panel);
    ncords = np2p = nkeys = next_key = 0;
    char line[512], word[64], a[64], b[64];
    while (fgets(line, sizeof line, f)) {
        char *hash = strchr(line, '#');
        if (hash) *hash = 0;
        if (sscanf(line, "%63s", word) != 1) continue;
        int t2, n2, port2;
        if (!strcmp(word, "scanner")) {
            value_of(line, "sw=", &scanner_sw);
            value_of(line, "hw=", &scanner_hw);
        } else if (!strcmp(word, "panel") && sscanf(line, "%*s %63s", a) == 1 && parse_place(a, &t, &n, &port)) {
            panel[t][n].present = 1;
            value_of(line, "hw=", &panel[t][n].hw);
            value_of(line, "sw=", &panel[t][n].sw);
            value_of(line, "ports=", &panel[t][n].ports);
            if (value_of(line, "id=", &v)) {
                panel[t][n].id = v;
                panel[t][n].has_id = 1;
            } else if (old_has[t][n]) {
                panel[t][n].id = old_id[t][n];
                panel[t][n].has_id = 1;
            }
            for (int p = 0; p < PORTS; p++) panel[t][n].outlet[p] = R_OPEN;
        } else if ((!strcmp(word, "cord") || !strcmp(word, "p2p")) && sscanf(line, "%*s %63s %63s", a, b) == 2
                   && parse_place(a, &t, &n, &port) && parse_place(b, &t2, &n2, &port2) && port >= 0 && port2 >= 0) {
            if (word[0] == 'c' && ncords < MAXLINKS) {
                int *c = cords[ncords++];
                c[0] = n; c[1] = port; c[2] = n2; c[3] = port2;
            } else if (word[0] == 'p' && np2p < MAXLINKS && t == t2 && n == n2) {
                int *c = p2p[np2p++];
                c[0] = t; c[1] = n; c[2] = port; c[3] = port2;
            }
        } else if (!strcmp(word, "use") && sscanf(line, "%*s %63s", a) == 1 && parse_place(a, &t, &n, &port) && port >= 0) {
            panel[t][n].use[port] = strstr(line, "flap") ? 2 : 1;
        } else if (!strcmp(word, "outlet") && sscanf(line, "%*s %63s %63s", a, b) == 2 && parse_place(a, &t, &n, &port) && port >= 0) {
            panel[t][n].outlet[port] = !strcmp(b, "outlet") ? 0x55 : !strcmp(b, "dev") ? 0x33 : !strcmp(b, "devsw") ? 0x44 : !strcmp(b, "flap") ? 0xF0 : R_OPEN;
        } else if (!strcmp(word, "key") && sscanf(line, "%*s %i", &v) == 1 && nkeys < 256) {
            keys[nkeys++] = (uint8_t)v;
        } else if (!strcmp(word, "adc")) {
            sscanf(line, "%*s %i", &adc_value);
        }
    }
    for (int i = 0; i < ncords; i++) {
        panel[0][cords[i][0]].use[cords[i][1]] = 1;
        panel[1][cords[i][2]].use[cords[i][3]] = 1;
    }
    save_ids();
}

/* Reads the input file again when it changed; call with the lock held. */
static void refresh(void)
{
    const char *path = getenv("SCANSIM_IN");
    struct stat st;
    if (!path || stat(path, &st) != 0) return;
    if (st.st_mtim.tv_sec == loaded_mtime && st.st_mtim.tv_nsec == loaded_nsec && st.st_size == loaded_size) return;
    FILE *f = fopen(path, "r");
    if (!f) return;
    parse(f);
    fclose(f);
    loaded_mtime = st.st_mtim.tv_sec;
    loaded_nsec = st.st_mtim.tv_nsec;
    loaded_size = st.st_size;
}

#define LOCKED(...) do { pthread_mutex_lock(&lock); refresh(); __VA_ARGS__; pthread_mutex_unlock(&lock); } while (0)

static int present(int type, int n) { return type >= 0 && type < 2 && n >= 0 && n < PANELS && panel[type][n].present; }

static int has_cord(int pp, int ppp, int cc, int ccp)
{
    for (int i = 0; i < ncords; i++)
        if (cords[i][0] == pp && cords[i][1] == ppp && cords[i][2] == cc && cords[i][3] == ccp) return 1;
    return 0;
}

static int has_p2p(int type, int n, int p1, int p2)
{
    for (int i = 0; i < np2p; i++)
        if (p2p[i][0] == type && p2p[i][1] == n && ((p2p[i][2] == p1 && p2p[i][3] == p2) || (p2p[i][2] == p2 && p2p[i][3] == p1))) return 1;
    return 0;
}

/* A flapping port (2, 3) answers in use and free by turns. */
static int in_use(int type, int n, int port)
{
    if (!present(type, n) || port < 0 || port >= PORTS) return 0;
    uint8_t *use = &panel[type][n].use[port];
    if (*use >= 2) *use ^= 1;
    return *use & 1;
}
/* A flapping outlet (0xF0, 0xF1) answers outlet and open by turns. */
static int outlet_code(int type, int n, int port)
{
    if (!present(type, n) || port < 0 || port >= PORTS) return R_OPEN;
    uint8_t *code = &panel[type][n].outlet[port];
    if ((*code & 0xF0) == 0xF0) return (*code ^= 1) & 1 ? 0x55 : R_OPEN;
    return *code;
}

/* ---- HardwareAbstractionLayer.dll: start-up, panels and scans ---- */

BOOL setTimeoutAll(int32_t ms) { return 1; }
BOOL setBaudRateAll(int32_t baud) { return 1; }
BOOL SetDelays(int32_t panelDelay, int32_t portDelay) { return 1; }
BOOL connectAll(BOOL toConnect) { return 1; }
BOOL selectPpPort(uint8_t port) { return 1; }
BOOL selectCcPort(uint8_t port) { return 1; }

BOOL AreAlivePanel(int32_t type, uint8_t n) { BOOL r; LOCKED(r = present(type, n)); return r; }
BOOL AreAlivePanelIAP(int32_t type, uint8_t n) { return AreAlivePanel(type, n); }
BOOL initializePanel(int32_t type, uint8_t n) { return AreAlivePanel(type, n); }

BOOL getPanelID(int32_t type, uint8_t n, panel_id *id)
{
    BOOL r;
    LOCKED(r = present(type, n);
           int v = r ? panel[type][n].id : 0;
           id->b1 = v & 0xFF; id->b2 = (v >> 8) & 0xFF; id->b3 = (v >> 16) & 0xFF);
    return r;
}

BOOL setPanelID(int32_t type, uint8_t n, const uint8_t *id)
{
    BOOL r;
    LOCKED(r = present(type, n);
           if (r) { panel[type][n].id = id[0] | id[1] << 8 | id[2] << 16; panel[type][n].has_id = 1;
                    event("ID %s%d 0x%06x", side(type), n + 1, panel[type][n].id); save_ids(); });
    return r;
}

BOOL getPanelInfo(int32_t type, uint8_t n, panel_info *info)
{
    BOOL r;
    LOCKED(r = present(type, n);
           info->sw = r ? panel[type][n].sw : 0; info->hw = r ? panel[type][n].hw : 0; info->ports = r ? panel[type][n].ports : 0);
    return r;
}

BOOL getScannerInfo(panel_info *info)
{
    LOCKED(info->sw = scanner_sw; info->hw = scanner_hw; info->ports = 0);
    return 1;
}

/* Outlet modes read the outlet; the induction modes 0x22/0x23 read port use (0x11 = in use). */
BOOL testOutlet(int32_t type, uint8_t n, uint8_t port, int32_t mode, int32_t poe, BOOL fromPanel, int32_t *status)
{
    BOOL r;
    LOCKED(r = present(type, n);
           *status = (mode == 0x22 || mode == 0x23) ? (in_use(type, n, port) ? R_DISCONNECTED : R_CONNECTED) : outlet_code(type, n, port));
    return r;
}

BOOL testCCOutlet(uint8_t n, uint8_t port, int32_t scannerMode, int32_t panelMode, int32_t poe, int32_t *status)
{
    BOOL r;
    LOCKED(r = present(1, n); *status = outlet_code(1, n, port));
    return r;
}

BOOL getOutletStatus(uint8_t n, uint8_t port, BOOL first, int32_t *status)
{
    BOOL r;
    LOCKED(r = present(0, n); *status = outlet_code(0, n, port));
    return r;
}

static BOOL port_use(int32_t type, uint8_t n, int32_t *results, int from)
{
    BOOL r;
    LOCKED(r = present(type, n);
           for (int p = 0; p < 24; p++) results[p] = in_use(type, n, from + p) ? R_CONNECTED : R_DISCONNECTED);
    return r;
}

BOOL testPortUseType1(int32_t type, uint8_t n, int32_t *results) { return port_use(type, n, results, 0); }
BOOL testPortUseType1High(int32_t type, uint8_t n, int32_t *results) { return port_use(type, n, results, 24); }

/* 0 when both panels answer, else the panel error code the scan expects. */
int32_t testPatchCord(uint8_t pp, uint8_t ppPort, uint8_t cc, uint8_t ccPort, int32_t poe, int32_t delay, int32_t *result)
{
    int32_t r = 0;
    LOCKED(if (!present(0, pp)) r = -2086338559;
           else if (!present(1, cc)) r = -2086338558;
           *result = has_cord(pp, ppPort, cc, ccPort) ? R_CONNECTED : R_DISCONNECTED);
    return r;
}

int32_t testTrueCcPatchCord(uint8_t pp, uint8_t ppPort, uint8_t cc, uint8_t cc1, uint8_t cc2, int32_t poe, BOOL isHigh,
                            uint8_t delay, uint8_t retries, int32_t *results)
{
    int32_t result;
    int32_t r = testPatchCord(pp, ppPort, cc, cc1, poe, 0, &result);
    for (int i = 0; i < retries; i++) results[i] = result;
    return r;
}

BOOL testP2P(int32_t type, uint8_t n, uint8_t p1, uint8_t p2, uint8_t delay, uint8_t retries, int32_t *results)
{
    BOOL r;
    LOCKED(r = present(type, n);
           for (int i = 0; i < retries; i++) results[i] = has_p2p(type, n, p1, p2) ? R_CONNECTED : R_DISCONNECTED);
    return r;
}

/* ---- LEDs, scanner-port (WO) LEDs, panel LCDs, restart ---- */

static const char *led(int32_t state) { return state == 0x11 ? "on" : "off"; }

BOOL setPortLed(int32_t type, uint8_t n, uint8_t port, int32_t state)
{
    event("LED %s%d:%d %s", side(type), n + 1, port + 1, led(state));
    return AreAlivePanel(type, n);
}

BOOL setPanelLed(int32_t type, uint8_t n, int32_t state)
{
    event("PANEL-LED %s%d %s", side(type), n + 1, led(state));
    return AreAlivePanel(type, n);
}

static int wo[2] = { -1, -1 };

static BOOL select_wo(int type, uint8_t n)
{
    pthread_mutex_lock(&lock);
    if (wo[type] != n) {
        wo[type] = n;
        if (n < 4) event("WO %s%d", side(type), n + 1); else event("WO %s off", side(type));
    }
    pthread_mutex_unlock(&lock);
    return 1;
}

BOOL selectPpWO(uint8_t n) { return select_wo(0, n); }
BOOL selectCcWO(uint8_t n) { return select_wo(1, n); }

int32_t openGPIOForLEDS(void) { return 1; }
int32_t setGPIOToOutputMode(int32_t id) { return 1; }

static int status_led[2] = { -1, -1 };

static int32_t set_status_led(int32_t id, int on)
{
    int i = id == 0x7B ? 0 : 1;
    pthread_mutex_lock(&lock);
    if (status_led[i] != on) {
        status_led[i] = on;
        event("STATUS LED%d %s", i + 1, on ? "on" : "off");
    }
    pthread_mutex_unlock(&lock);
    return 1;
}

int32_t turnOnLED(int32_t id) { return set_status_led(id, 1); }
int32_t turnOffLED(int32_t id) { return set_status_led(id, 0); }

static BOOL panel_lcd(int32_t type, uint8_t n, const char *what)
{
    event("PANEL-LCD %s%d %s", side(type), n + 1, what);
    return AreAlivePanel(type, n);
}

BOOL PanelLcd_ShowPanelPort(int32_t type, uint8_t n) { return panel_lcd(type, n, "show-panel-port"); }
BOOL PanelLcd_ShowWoPort(int32_t type, uint8_t n) { return panel_lcd(type, n, "show-wo-port"); }
BOOL PanelLcd_ShowPanelInfo(int32_t type, uint8_t n) { return panel_lcd(type, n, "show-panel-info"); }
BOOL PanelLcd_EraseLcd(int32_t type, uint8_t n) { return panel_lcd(type, n, "erase"); }
BOOL PanelLcd_ShowLogo(int32_t type, uint8_t n, uint8_t brand) { return panel_lcd(type, n, "show-logo"); }

/* The program ends with 3, which the host's start script takes as a reboot. A reboot keeps the
 * registry: Mono saves a changed key 3 s after the change, so first wait 4 s (the rest of them
 * after each signal the runtime sends its threads). */
void RestartComputer(void)
{
    struct timespec left = { 4, 0 };
    event("RESTART");
    while (nanosleep(&left, &left) != 0) continue;
    exit(3);
}

/* ---- the remote console's factory calls: one selected panel and port pair a side ---- */

static struct { int n, p1, p2, mode; } sel[2];

BOOL closePpPanel(void) { return 1; }
BOOL closeCcPanel(void) { return 1; }
BOOL selectPpPanel(uint8_t n) { sel[0].n = n; return 1; }
BOOL selectCcPanel(uint8_t n) { sel[1].n = n; return 1; }
BOOL selectPpPorts(uint8_t p1, uint8_t p2, uint8_t pair) { sel[0].p1 = p1; sel[0].p2 = p2; return 1; }
BOOL selectCcPorts(uint8_t p1, uint8_t p2, uint8_t pair) { sel[1].p1 = p1; sel[1].p2 = p2; return 1; }
BOOL setScanner(int32_t mode, int32_t poe) { return 1; }
BOOL setPpPanel(int32_t mode) { sel[0].mode = mode; return 1; }
BOOL setCcPanel(int32_t mode) { sel[1].mode = mode; return 1; }
BOOL setPpPanel2(int32_t mode, int32_t sub) { return setPpPanel(mode); }
BOOL setCcPanel2(int32_t mode, int32_t sub) { return setCcPanel(mode); }
BOOL initPpAdc(void) { return 1; }
BOOL initCcAdc(void) { return 1; }
BOOL getScanner(int32_t *result) { *result = R_CONNECTED; return 1; }

/* Patch-cord modes read the cord between the selected PP and CC ports, outlet modes the outlet,
   the others port use. */
static BOOL panel_result(int type, int32_t *result, int32_t *adc)
{
    BOOL r;
    LOCKED(int n = sel[type].n, p = sel[type].p1;
           r = present(type, n);
           if (sel[type].mode == 0x11 || sel[type].mode == 0x12)
               *result = has_cord(sel[0].n, sel[0].p1, sel[1].n, sel[1].p1) ? R_CONNECTED : R_DISCONNECTED;
           else if (sel[type].mode >= 0x20 && sel[type].mode <= 0x21)
               *result = outlet_code(type, n, p);
           else
               *result = in_use(type, n, p) ? R_CONNECTED : R_DISCONNECTED;
           *adc = adc_value);
    return r;
}

static BOOL panel_p2p(int type, int32_t *result, int32_t *adc)
{
    BOOL r;
    LOCKED(r = present(type, sel[type].n);
           *result = has_p2p(type, sel[type].n, sel[type].p1, sel[type].p2) ? R_CONNECTED : R_DISCONNECTED;
           *adc = adc_value);
    return r;
}

BOOL getPpPanel(int32_t *result) { int32_t adc; return panel_result(0, result, &adc); }
BOOL getCcPanel(int32_t *result) { int32_t adc; return panel_result(1, result, &adc); }
void Delay(int32_t ms) { usleep((useconds_t)ms * 1000); }
BOOL getPpPanelResult(int32_t *result, int32_t *adc) { return panel_result(0, result, adc); }
BOOL getCcPanelResult(int32_t *result, int32_t *adc) { return panel_result(1, result, adc); }
BOOL getPpPanelP2P(int32_t *result, int32_t *adc) { return panel_p2p(0, result, adc); }
BOOL getCcPanelP2P(int32_t *result, int32_t *adc) { return panel_p2p(1, result, adc); }
BOOL getPpPanelPCP2P(int32_t *result, BOOL isHigh, int32_t *adc) { return panel_p2p(0, result, adc); }
BOOL getCcPanelPCP2P(int32_t *result, BOOL isHigh, int32_t *adc) { return panel_p2p(1, result, adc); }

BOOL getPpPanelPanelInfo(panel_info *info) { return getPanelInfo(0, sel[0].n, info); }
BOOL getCcPanelPanelInfo(panel_info *info) { return getPanelInfo(1, sel[1].n, info); }
BOOL getPpPanelPanelID(panel_id *id) { return getPanelID(0, sel[0].n, id); }
BOOL getCcPanelPanelID(panel_id *id) { return getPanelID(1, sel[1].n, id); }
BOOL setPpPanelPanelID(const uint8_t *id) { return setPanelID(0, sel[0].n, id); }
BOOL setCcPanelPanelID(const uint8_t *id) { return setPanelID(1, sel[1].n, id); }

static BOOL set_selected_info(int type, panel_info info)
{
    BOOL r;
    LOCKED(int n = sel[type].n; r = present(type, n);
           if (r) { panel[type][n].hw = info.hw; panel[type][n].sw = info.sw; panel[type][n].ports = info.ports;
                    event("INFO %s%d hw=0x%02x sw=0x%02x", side(type), n + 1, info.hw, info.sw); });
    return r;
}

BOOL setPpPanelPanelInfo(panel_info info) { return set_selected_info(0, info); }
BOOL setCcPanelPanelInfo(panel_info info) { return set_selected_info(1, info); }
BOOL setPpPanelLed(int32_t state) { return setPanelLed(0, sel[0].n, state); }
BOOL setCcPanelLed(int32_t state) { return setPanelLed(1, sel[1].n, state); }
BOOL setPpPortLed(uint8_t port, int32_t state) { return setPortLed(0, sel[0].n, port, state); }
BOOL setCcPortLed(uint8_t port, int32_t state) { return setPortLed(1, sel[1].n, port, state); }

/* Raw commands are echoed back, as a device that understood them would. */
static BOOL echo(const uint8_t *request, command *reply)
{
    reply->op = request[0]; reply->p1 = request[1]; reply->p2 = request[2]; reply->p3 = 0;
    return 1;
}

BOOL executePpCommand(const uint8_t *request, command *reply) { return echo(request, reply); }
BOOL executeCcCommand(const uint8_t *request, command *reply) { return echo(request, reply); }
BOOL executeScannerCommand(const uint8_t *request, command *reply) { return echo(request, reply); }
BOOL executePpCommandIAP(const uint8_t *request, command *reply) { return echo(request, reply); }
BOOL executeCcCommandIAP(const uint8_t *request, command *reply) { return echo(request, reply); }
BOOL executeScannerCommandIAP(const uint8_t *request, command *reply) { return echo(request, reply); }

static uint8_t fenratia[2][10];

static BOOL fenratia_write(int type, const uint8_t *request, int32_t len)
{
    memset(fenratia[type], 0, 10);
    memcpy(fenratia[type], request, len < 10 ? len : 10);
    return 1;
}

BOOL FenratiaWritePPCommand(const uint8_t *request, int32_t len) { return fenratia_write(0, request, len); }
BOOL FenratiaWriteCCCommand(const uint8_t *request, int32_t len) { return fenratia_write(1, request, len); }
BOOL FenratiaReadPPCommand(uint8_t *response, int32_t len) { memcpy(response, fenratia[0], 10); return 1; }
BOOL FenratiaReadCCCommand(uint8_t *response, int32_t len) { memcpy(response, fenratia[1], 10); return 1; }
BOOL FenratiaFlushPPCommand(void) { return 1; }
BOOL FenratiaFlushCCCommand(void) { return 1; }

static BOOL firmware(const char *what, int32_t len)
{
    event("FIRMWARE %s %d bytes", what, len);
    return 1;
}

BOOL updatePanelFirmware(const uint8_t *fw, int32_t len, int32_t type, uint8_t n) { return firmware(type ? "CC-panel" : "PP-panel", len); }
BOOL updatePanelLcdFirmware(const uint8_t *fw, int32_t len, int32_t type, uint8_t n) { return firmware("panel-LCD", len); }
BOOL updateScannerFirmware(const uint8_t *fw, int32_t len) { return firmware("scanner", len); }
BOOL verifyLCDFirmware(const uint8_t *fw, int32_t len, uint8_t version, uint8_t memorySize) { return len > 0; }
int32_t firmwareHeaderSize(void) { return 0; }
int32_t wordSize(void) { return 0; }

/* ---- coredll.dll: the I2C bus (LCD at 0x0E, ADC at 0x36), memory division, clock ---- */

#define I2C_HANDLE ((void *)(intptr_t)0x12C)
#define GPIO_HANDLE ((void *)(intptr_t)0x610)
static uint32_t slave, gpio_mode[256], gpio_bit[256];
static int reply = -1, adc_request;
static char lcd_line[2][21];

void *CreateFile(const char *name, uint32_t access, uint32_t share, uint32_t sa, uint32_t disposition, uint32_t flags, uint32_t tmpl)
{
    return strncmp(name, "I2C", 3) == 0 ? I2C_HANDLE : strncmp(name, "GIO", 3) == 0 ? GPIO_HANDLE : (void *)(intptr_t)-1;
}

int32_t CloseHandle(void *h) { return h == I2C_HANDLE || h == GPIO_HANDLE; }

/* I2C: 0x220800 sets the slave address. GPIO pins (id first in the input): 0x220C10 sets the mode,
   0x220C14 reads it, 0x220C00 / 0x220C04 set and clear the bit, 0x220C0C reads it. */
BOOL DeviceIoControl(void *h, uint32_t code, void *in, uint32_t inSize, void *out, uint32_t outSize, int32_t *returned, void *ov)
{
    if (returned) *returned = 0;
    if (h == I2C_HANDLE) {
        if (code == 0x220800 && in && inSize >= 1) slave = inSize >= 4 ? *(uint32_t *)in : *(uint8_t *)in;
        return 1;
    }
    if (h != GPIO_HANDLE || !in || inSize < 4) return 0;
    uint32_t id = *(uint32_t *)in & 0xFF;
    switch (code) {
    case 0x220C10: if (inSize < 8) return 0; gpio_mode[id] = ((uint32_t *)in)[1]; break;
    case 0x220C00: gpio_bit[id] = 1; event("GPIO %u 1", id); break;
    case 0x220C04: gpio_bit[id] = 0; event("GPIO %u 0", id); break;
    case 0x220C14: case 0x220C0C:
        if (!out || outSize < 4) return 0;
        *(uint32_t *)out = code == 0x220C14 ? gpio_mode[id] : gpio_bit[id];
        if (returned) *returned = 4;
        break;
    default: return 0;
    }
    return 1;
}

uint32_t SetFilePointer(void *h, int32_t distance, void *high, uint32_t method) { return 0; }

/* LCD frames [op][20 characters, space-padded][sum of the 21 bytes before]: 0x11 writes line 3,
   0x12 line 4; the LCD drops a frame whose length or checksum is wrong. The version and test
   requests are answered by the next read. */
BOOL WriteFile(void *h, const uint8_t *buf, int32_t n, int32_t *written, void *ov)
{
    if (h != I2C_HANDLE || n < 1) return 0;
    pthread_mutex_lock(&lock);
    if (slave == 0x36) {
        adc_request = buf[0] == 0x01 || (n > 1 && buf[1] == 0x01);
    } else if ((buf[0] == 0x11 || buf[0] == 0x12) && n >= 21) {
        uint8_t sum = 0;
        for (int i = 0; i < 21; i++) sum += buf[i];
        if (n != 22 || sum != buf[21]) {
            event("LCD%d frame rejected: bad length or checksum", buf[0] - 0x11 + 3);
            pthread_mutex_unlock(&lock);
            *written = n;
            return 1;
        }
        char text[21];
        int len = 20;
        memcpy(text, buf + 1, 20);
        while (len > 0 && (text[len - 1] == ' ' || text[len - 1] == 0)) len--;
        text[len] = 0;
        int line = buf[0] - 0x11;
        if (strcmp(lcd_line[line], text) != 0) {
            strcpy(lcd_line[line], text);
            event("LCD%d %s", line + 3, text);
        }
    } else if (buf[0] == 0x13 || buf[0] == 0x14) {
        reply = 0x10;                                  /* LCD firmware / hardware version 1.0 */
    } else if (buf[0] == 0x18 || buf[0] == 0x19 || buf[0] == 0x1C || buf[0] == 0x1D || buf[0] == 0x4D || buf[0] == 0x4E) {
        reply = buf[0];                                /* acknowledged, defaults in use */
    } else if (buf[0] >= 0x1A && buf[0] < 0x1C + 8) {
        reply = 0x99;                                  /* button test passed */
    } else if (buf[0] == 0x16 && n > 3) {             /* LCD firmware loader: alive, page, back to main */
        reply = buf[2] == 0x22 ? 0x72 : buf[2] == 0x26 ? buf[3] : 0xFF;
        if (buf[2] == 0x26) event("LCD-FIRMWARE page %d", buf[3]);
    }
    pthread_mutex_unlock(&lock);
    *written = n;
    return 1;
}

BOOL ReadFile(void *h, uint8_t *buf, int32_t n, int32_t *nread, void *ov)
{
    if (h != I2C_HANDLE) return 0;
    LOCKED(if (slave == 0x36) {
               int v = adc_request ? adc_value : 0;
               buf[0] = (v >> 8) & 3;
               if (n > 1) buf[1] = v & 0xFF;
           } else if (reply >= 0) {
               buf[0] = (uint8_t)reply;
               reply = -1;
           } else {
               buf[0] = next_key < nkeys ? keys[next_key++] : 0xFF;
           }
           for (int i = slave == 0x36 ? 2 : 1; i < n; i++) buf[i] = 0xFF);
    *nread = n;
    return 1;
}

BOOL GetSystemMemoryDivision(int32_t *store, int32_t *ram, int32_t *pageSize)
{
    *store = 3000; *ram = 1000; *pageSize = 4096;
    return 1;
}

BOOL SetSystemMemoryDivision(int32_t storePages) { return 1; }
BOOL KernelIoControl(int32_t code, void *in, int32_t inSize, void *out, int32_t outSize, void *ret) { return 0; }

typedef struct { uint16_t year, month, weekday, day, hour, minute, second, ms; } systemtime;

/* The machine's clock is not changed: the time the server gave is logged. */
BOOL SetSystemTime(const systemtime *t)
{
    event("CLOCK %04d-%02d-%02d %02d:%02d:%02d", t->year, t->month, t->day, t->hour, t->minute, t->second);
    return 1;
}

BOOL SetTimeZoneInformation(const int32_t *tz)
{
    event("TIMEZONE bias=%d", tz[0]);
    return 1;
}

/* ---- CommonOperations.dll ---- */

/* The MAC of this machine's first network interface that has one. */
void GetMac(uint8_t *address, uint8_t *size)
{
    *size = 0;
    DIR *d = opendir("/sys/class/net");
    struct dirent *e;
    while (d && (e = readdir(d)) && *size == 0) {
        char path[300];
        unsigned int m[6];
        snprintf(path, sizeof path, "/sys/class/net/%s/address", e->d_name);
        FILE *f = fopen(path, "r");
        if (!f) continue;
        if (fscanf(f, "%x:%x:%x:%x:%x:%x", &m[0], &m[1], &m[2], &m[3], &m[4], &m[5]) == 6 && (m[0] | m[1] | m[2] | m[3] | m[4] | m[5])) {
            for (int i = 0; i < 6; i++) address[i] = (uint8_t)m[i];
            *size = 6;
        }
        fclose(f);
    }
    if (d) closedir(d);
}

void RenewIp(void) { event("RENEW-IP"); }
