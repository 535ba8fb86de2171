/*
 * pkstub.c - A STAND-IN FOR THE USB PROGRAMMER, NOT THE REAL TOOL.
 *
 * A native library for running the program under Mono on machines with no programmer
 * and no chip. PKCore.dll.config maps hid.dll, setupapi.dll, kernel32.dll and kernel32
 * to this library, so WinUSB.cs runs unchanged: it enumerates the simulated tools, opens
 * them and exchanges 65-byte reports with them. Behind that API sit simulated tools with
 * PICkit 2 behaviour (firmware 2.32.0, with its bootloader) or PICkit 3 behaviour, and one
 * simulated target chip: a part of the device file, with program memory, EEPROM, config
 * words, user IDs, OSCCAL (last program word), band gap (config word 0) and device ID.
 * It is a plain stand-in, not an emulation of the chip's pins: a script's meaning is taken
 * from the script buffer slot it runs from, or, for a script executed inline, from which of
 * the device file's scripts it is. All tools share the one chip, and the chip answers only
 * while it has power (the tool's VDD switched on, or PKSIM_TARGET_VDD).
 *
 * Settings (environment, read again at each enumeration):
 *   PKSIM_TOOLS       tools attached, e.g. "PK2:SERIAL1,PK3:SERIAL2" (kinds PK2, PK3, PKPLUS;
 *                     no serial after the colon = a tool without serial). Unset/empty: no tool.
 *   PKSIM_PART        the target part's name in the device file. Unset: no target chip.
 *   PKSIM_DEVFILE     device file; default PKPlusDeviceFile.dat beside this library.
 *   PKSIM_STATE       state file keeping chip and tool state between runs (unset: kept in
 *                     this process only).
 *   PKSIM_TARGET_VDD  volts of an external target supply (self-powered target); default 0.
 *   PKSIM_PLUS_VENDOR, PKSIM_PLUS_PRODUCT  USB strings a PKPLUS tool reports.
 *   PKSIM_TRACE       if set, each report to and from a tool is printed on stderr.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint8_t u8;
typedef uint16_t u16;
typedef uint32_t u32;

#define MAXTOOLS 4
#define MAXPROG 0x10000
#define MAXEE 4096
#define MAXUID 64
#define FWSIZE 0x8000
#define MAXSCRIPTS 4096

enum { K_PK2, K_PK3, K_PKPLUS };
/* Roles: the script buffer slots (ScriptBufferReservedLocation), then two unslotted ones. */
enum { PROG_ENTRY, PROG_EXIT, RD_DEVID, PROGMEM_RD, ERASE_CHIP_PREP, PROGMEM_ADDRSET,
       PROGMEM_WR_PREP, PROGMEM_WR, EE_RD_PREP, EE_RD, EE_WR_PREP, EE_WR, CONFIG_RD_PREP,
       CONFIG_RD, CONFIG_WR_PREP, CONFIG_WR, USERID_RD_PREP, USERID_RD, USERID_WR_PREP,
       USERID_WR, OSCCAL_RD, OSCCAL_WR, ERASE_CHIP, ERASE_PROGMEM, ERASE_EE, R_25,
       ROW_ERASE, TESTMEM_RD, EEROW_ERASE, CFG_ERASE, TURBO_ADDR, LVP_ENTRY, NROLES };

/* ---------------------------------------------------------------- device file */
typedef struct {
    u16 id, entry, exit, devid, entryvpp;
    u32 idmask, blank;
    u8 bpl, addrinc, eebpw, eeinc, uidbytes, hexbytes, shift;
    char name[64];
} Family;

typedef struct {
    char name[64];
    u16 family, eemem, rdwords, eerdlocs, wrwords, eewrlocs, cfgmask[9], cfgblank[9];
    u32 devid, progmem, cfgaddr, bgmask;
    u8 cfgwords, uidwords, osccal;
    u16 scr[NROLES];
} Part;

static Family *fams;
static Part *parts;
static u8 (*scripts)[256];
static u16 *scriptlen;
static int nfams, nparts, nscripts;
static char devfile_loaded[1024];

static const u8 *rp, *rend;
static u32 rd(int n)
{
    u32 v = 0;
    for (int i = 0; i < n; i++) v |= (u32)(rp < rend ? *rp++ : 0) << (8 * i);
    return v;
}
static void skip(long n) { rp = n < rend - rp ? rp + n : rend; }
static void rdstr(char *dst, int cap)
{
    u32 len = 0, sh = 0, b;
    do { b = rd(1); len |= (b & 0x7F) << sh; sh += 7; } while ((b & 0x80) && sh < 35);
    if (len > (u32)(rend - rp)) len = rend - rp;
    if (dst) {
        const u8 *star = rp;     /* keep the text after the last '*' */
        for (u32 i = 0; i < len; i++) if (rp[i] == '*') star = rp + i + 1;
        u32 n = len - (star - rp);
        if (n > (u32)cap - 1) n = cap - 1;
        memcpy(dst, star, n);
        dst[n] = 0;
    }
    rp += len;
}

static int load_devfile(const char *path)
{
    if (!strcmp(path, devfile_loaded)) return 0;
    FILE *f = fopen(path, "rb");
    nfams = nparts = nscripts = 0;
    devfile_loaded[0] = 0;
    if (!f) { fprintf(stderr, "pkstub: cannot open device file %s\n", path); return -1; }
    static u8 *buf;
    free(buf);
    fseek(f, 0, SEEK_END);
    long sz = ftell(f);
    fseek(f, 0, SEEK_SET);
    buf = malloc(sz ? sz : 1);
    if (fread(buf, 1, sz, f) != (size_t)sz) sz = 0;
    fclose(f);
    rp = buf; rend = buf + sz;
    skip(12); rdstr(NULL, 0);
    nfams = rd(4); nparts = rd(4); nscripts = rd(4); skip(8);
    if (nfams < 0 || nparts < 0 || nscripts < 0 || nscripts > MAXSCRIPTS) { nfams = nparts = nscripts = 0; return -1; }
    free(fams); free(parts); free(scripts); free(scriptlen);
    fams = calloc(nfams + 1, sizeof *fams);
    parts = calloc(nparts + 1, sizeof *parts);
    scripts = calloc(nscripts + 1, sizeof *scripts);
    scriptlen = calloc(nscripts + 1, sizeof *scriptlen);
    for (int i = 0; i < nfams; i++) {
        Family *F = &fams[i];
        F->id = rd(2); skip(4); rdstr(F->name, sizeof F->name);
        F->entry = rd(2); F->exit = rd(2); F->devid = rd(2); F->idmask = rd(4); F->blank = rd(4);
        F->bpl = rd(1); F->addrinc = rd(1); skip(1); F->entryvpp = rd(2); skip(2);
        F->eebpw = rd(1); F->eeinc = rd(1); skip(1); F->uidbytes = rd(1); F->hexbytes = rd(1);
        skip(1); F->shift = rd(1); skip(4 + 2 + 4);
    }
    for (int i = 0; i < nparts; i++) {
        Part *P = &parts[i];
        u16 *s = P->scr;
        rdstr(P->name, sizeof P->name);
        P->family = rd(2); P->devid = rd(4); P->progmem = rd(4); P->eemem = rd(2); skip(4);
        P->cfgwords = rd(1); P->cfgaddr = rd(4); P->uidwords = rd(1); skip(4); P->bgmask = rd(4);
        for (int k = 0; k < 8; k++) P->cfgmask[k] = rd(2);
        for (int k = 0; k < 8; k++) P->cfgblank[k] = rd(2);
        skip(2 + 1); P->osccal = rd(1); skip(4 + 12 + 1);
        s[ERASE_CHIP] = rd(2); s[PROGMEM_ADDRSET] = rd(2); skip(1); s[PROGMEM_RD] = rd(2); P->rdwords = rd(2);
        s[EE_RD_PREP] = rd(2); s[EE_RD] = rd(2); P->eerdlocs = rd(2);
        s[USERID_RD_PREP] = rd(2); s[USERID_RD] = rd(2); s[CONFIG_RD_PREP] = rd(2); s[CONFIG_RD] = rd(2);
        s[PROGMEM_WR_PREP] = rd(2); s[PROGMEM_WR] = rd(2); P->wrwords = rd(2); skip(1 + 4);
        s[EE_WR_PREP] = rd(2); s[EE_WR] = rd(2); P->eewrlocs = rd(2);
        s[USERID_WR_PREP] = rd(2); s[USERID_WR] = rd(2); s[CONFIG_WR_PREP] = rd(2); s[CONFIG_WR] = rd(2);
        s[OSCCAL_RD] = rd(2); s[OSCCAL_WR] = rd(2);
        skip(2 + 1 + 1 + 2); s[ERASE_CHIP_PREP] = rd(2); skip(4);
        P->cfgmask[8] = rd(2); P->cfgblank[8] = rd(2);
        s[ERASE_PROGMEM] = rd(2); s[ERASE_EE] = rd(2); s[CFG_ERASE] = rd(2); s[TURBO_ADDR] = rd(2);
        skip(2); s[TESTMEM_RD] = rd(2); skip(2); s[EEROW_ERASE] = rd(2); skip(2 + 1);
        skip(9 * 2); s[ROW_ERASE] = rd(2); skip(3 * 2);
        skip(2 + 2); s[LVP_ENTRY] = rd(2);
    }
    for (int i = 0; i < nscripts; i++) {
        skip(2); rdstr(NULL, 0); skip(2 + 4);
        int n = rd(2);
        for (int k = 0; k < n; k++) { u8 b = rd(2); if (k < 256) scripts[i][k] = b; }
        scriptlen[i] = n < 256 ? n : 256;
        rdstr(NULL, 0);
    }
    snprintf(devfile_loaded, sizeof devfile_loaded, "%s", path);
    return 0;
}

/* ---------------------------------------------------------------- persistent state */
typedef struct {
    char key[64];            /* the PKSIM_TOOLS entry this state belongs to */
    char serial[16];         /* written by WR_INTERNAL_EE (B1 F0 ...) */
    u8 serial_set, bootloader, vdd_on, vpp_on, vdd_gnd, mclr_gnd;
    float vdd_set, vpp_set;
    u8 fw[FWSIZE];           /* PICkit 2 firmware flash, as the bootloader sees it */
} ToolState;

static struct {
    char magic[8], part[64];
    u32 prog[MAXPROG], ee[MAXEE], cfg[16], uid[MAXUID];
    ToolState tool[MAXTOOLS];
} st;

/* ---------------------------------------------------------------- runtime (per tool) */
typedef struct {
    int kind, present, was_reset;
    char serial[16];
    u8 slot[32][256];
    int slen[32];
    u8 dl[256]; int dln, dlr;
    u8 ul[128]; int uln;
    u8 reply[8][64]; int nreply;
    u32 prog_ptr, ee_ptr;
} Tool;

static Tool tools[MAXTOOLS];
static int ntools, dirty;
static char state_path[1024];
static double target_vdd;
static Part *part;           /* the simulated chip, or NULL */
static Family *fam;
static pthread_mutex_t mtx = PTHREAD_MUTEX_INITIALIZER;
#define LOCK pthread_mutex_lock(&mtx)
#define UNLOCK pthread_mutex_unlock(&mtx)

static __thread u32 last_error;
u32 GetLastError(void) { return last_error; }
void SetLastError(u32 e) { last_error = e; }

static void save_state(void)
{
    if (!dirty || !state_path[0]) { dirty = 0; return; }
    char tmp[1100];
    snprintf(tmp, sizeof tmp, "%s.tmp", state_path);
    FILE *f = fopen(tmp, "wb");
    if (f && fwrite(&st, sizeof st, 1, f) == 1 && fclose(f) == 0) rename(tmp, state_path);
    else { if (f) fclose(f); fprintf(stderr, "pkstub: cannot write state file %s\n", state_path); }
    dirty = 0;
}

static u32 ee_blank(void)
{
    return fam->blank == 0xFFF ? 0xFFF : fam->eeinc > 1 ? 0xFFFF : 0xFF;
}
static u32 uid_blank(void)
{
    u32 bits = 8 * fam->uidbytes - fam->shift;
    return bits >= 32 ? fam->blank : fam->blank & ((1u << bits) - 1);
}
static int cfg_in_prog(void)
{
    return part->cfgwords && fam->hexbytes && part->cfgaddr / fam->hexbytes < part->progmem;
}

static void blank_chip(int prog, int ee, int cfg, int uid)
{
    if (prog) for (u32 i = 0; i < MAXPROG; i++) st.prog[i] = fam->blank;
    if (ee) for (int i = 0; i < MAXEE; i++) st.ee[i] = ee_blank();
    if (cfg) {
        for (int i = 0; i < 16; i++) st.cfg[i] = i < 9 ? part->cfgblank[i] : 0;
        if (cfg_in_prog() && !prog)   /* config words at the top of program memory */
            for (int i = 0; i < part->cfgwords; i++) st.prog[part->cfgaddr / fam->hexbytes + i] = fam->blank;
    }
    if (uid) for (int i = 0; i < MAXUID; i++) st.uid[i] = uid_blank();
    dirty = 1;
}

static void fresh_chip(void)
{
    memset(st.part, 0, sizeof st.part);
    if (!part) return;
    snprintf(st.part, sizeof st.part, "%s", part->name);
    blank_chip(1, 1, 1, 1);
    if (part->osccal && part->progmem)       /* factory OSCCAL value in the last word */
        st.prog[part->progmem - 1] = (part->cfgmask[7] | 0x48) & fam->blank;
    if (part->bgmask)                        /* factory band gap bits in config word 0 */
        st.cfg[0] = (st.cfg[0] & ~part->bgmask) | (part->bgmask & (0u - part->bgmask));
}

static void reset_tool_state(ToolState *ts, const char *key)
{
    memset(ts, 0, sizeof *ts);
    snprintf(ts->key, sizeof ts->key, "%s", key);
    memset(ts->fw, 0xFF, sizeof ts->fw);
    ts->vdd_set = 3.3f;
    ts->vdd_gnd = 1;
}

/* Reads the settings again and reloads state; run at each enumeration. */
static void refresh(void)
{
    save_state();
    const char *e;
    char keys[MAXTOOLS][64];
    ntools = 0;
    if ((e = getenv("PKSIM_TOOLS"))) {
        char buf[512];
        snprintf(buf, sizeof buf, "%s", e);
        for (char *save, *tok = strtok_r(buf, ",", &save); tok && ntools < MAXTOOLS; tok = strtok_r(NULL, ",", &save)) {
            while (*tok == ' ') tok++;
            if (!*tok) continue;
            Tool *t = &tools[ntools];
            char *colon = strchr(tok, ':');
            size_t kl = colon ? (size_t)(colon - tok) : strlen(tok);
            t->kind = !strncasecmp(tok, "PK3", kl) && kl == 3 ? K_PK3
                    : (!strncasecmp(tok, "PKPLUS", kl) && kl == 6) || (!strncmp(tok, "PK+", kl) && kl == 3) ? K_PKPLUS
                    : K_PK2;
            snprintf(t->serial, sizeof t->serial, "%s", colon ? colon + 1 : "");
            snprintf(keys[ntools], sizeof keys[0], "%s", tok);
            ntools++;
        }
    }
    for (int i = 0; i < MAXTOOLS; i++) tools[i].present = i < ntools;

    char path[1024];
    if ((e = getenv("PKSIM_DEVFILE")) && *e) snprintf(path, sizeof path, "%s", e);
    else {
        Dl_info di;
        dladdr((void *)refresh, &di);
        const char *slash = di.dli_fname ? strrchr(di.dli_fname, '/') : NULL;
        snprintf(path, sizeof path, "%.*sPKPlusDeviceFile.dat", slash ? (int)(slash - di.dli_fname + 1) : 0, di.dli_fname);
    }
    load_devfile(path);
    part = NULL; fam = NULL;
    if ((e = getenv("PKSIM_PART")) && *e) {
        for (int i = 0; i < nparts; i++)
            if (!strcasecmp(parts[i].name, e) && parts[i].family < nfams) { part = &parts[i]; break; }
        if (!part) fprintf(stderr, "pkstub: part %s is not in %s; no target chip\n", e, path);
        else if (part->progmem > MAXPROG || part->eemem > MAXEE || part->uidwords > MAXUID) {
            fprintf(stderr, "pkstub: part %s is too large for the simulator\n", e);
            part = NULL;
        }
    }
    if (part) fam = &fams[part->family];
    target_vdd = (e = getenv("PKSIM_TARGET_VDD")) ? atof(e) : 0;

    e = getenv("PKSIM_STATE");
    int newpath = strcmp(state_path, e ? e : "") != 0;
    snprintf(state_path, sizeof state_path, "%s", e ? e : "");
    if (state_path[0] || newpath || !st.magic[0]) {
        FILE *f = state_path[0] ? fopen(state_path, "rb") : NULL;
        if (!f || fread(&st, sizeof st, 1, f) != 1 || memcmp(st.magic, "PKSIM01", 8)) {
            memset(&st, 0, sizeof st);
            memcpy(st.magic, "PKSIM01", 8);
        }
        if (f) fclose(f);
    }
    if (strcmp(st.part, part ? part->name : "")) fresh_chip();
    for (int i = 0; i < ntools; i++)
        if (strcmp(st.tool[i].key, keys[i])) { reset_tool_state(&st.tool[i], keys[i]); dirty = 1; }
}

/* ---------------------------------------------------------------- word encoding */
static u32 rev16(u32 v)
{
    v = ((v & 0xFF00) >> 8) | ((v & 0xFF) << 8);
    v = ((v & 0xF0F0) >> 4) | ((v & 0x0F0F) << 4);
    v = ((v & 0xCCCC) >> 2) | ((v & 0x3333) << 2);
    return ((v & 0xAAAA) >> 1) | ((v & 0x5555) << 1);
}
static int is_msb(void) { return fam->id == 21 || fam->id == 22; }
static int cfg_swapped(void)
{
    const char *n = part->name;
    return strstr(n, "Q40") || strstr(n, "Q41") || strstr(n, "Q43") || strstr(n, "Q83") || strstr(n, "Q84");
}
/* How the tool sends a stored word to the host, and how a downloaded word is stored. */
static u32 enc(u32 w) { if (fam->shift) w <<= 1; return is_msb() ? rev16(w) : w; }
static u32 dec(u32 raw, u32 mask)
{
    if (is_msb()) raw = rev16(raw);
    return fam->shift ? (raw >> 1) & mask : raw & mask;
}
static u32 bytes_mask(int n) { return n >= 4 ? 0xFFFFFFFFu : (1u << (8 * n)) - 1; }

static int powered(Tool *t)
{
    ToolState *ts = &st.tool[t - tools];
    double v = ts->vdd_on ? ts->vdd_set : 0;
    return part && (v > target_vdd ? v : target_vdd) >= 1.8;
}

static void up_byte(Tool *t, u8 b) { if (t->uln < (int)sizeof t->ul) t->ul[t->uln++] = b; }
static void up_word(Tool *t, u32 w, int n) { for (int i = 0; i < n; i++) up_byte(t, w >> (8 * i)); }
static u8 dl_byte(Tool *t) { return t->dlr < t->dln ? t->dl[t->dlr++] : 0xFF; }
static u32 dl_word(Tool *t, int n)
{
    u32 w = 0;
    for (int i = 0; i < n; i++) w |= (u32)dl_byte(t) << (8 * i);
    return w;
}
static u32 dl_addr(Tool *t) { return dl_word(t, 3); }

static u32 get_prog(u32 a) { return a < part->progmem ? st.prog[a] : fam->blank; }
static void set_prog(u32 a, u32 w) { if (a < part->progmem) { st.prog[a] = w; dirty = 1; } }
static u32 get_cfg(int i)
{
    return cfg_in_prog() ? get_prog(part->cfgaddr / fam->hexbytes + i) : st.cfg[i];
}
static void set_cfg(int i, u32 w)
{
    if (cfg_in_prog()) set_prog(part->cfgaddr / fam->hexbytes + i, w);
    else if (i < 16) { st.cfg[i] = w; dirty = 1; }
}

/* One run of a script whose role is known. fam_of_devid: family index of a device ID script. */
static void run_role(Tool *t, int role, int fam_of_devid)
{
    if (!part || !powered(t)) {              /* no chip answering: reads give zeros */
        if (role == RD_DEVID) up_word(t, 0, 2);
        if (role == PROGMEM_RD || role == EE_RD || role == USERID_RD || role == CONFIG_RD || role == OSCCAL_RD)
            for (int i = 0; i < 64; i++) up_byte(t, 0);
        return;
    }
    int bpl = fam->bpl, eeb = fam->eebpw;
    u32 ai = fam->addrinc ? fam->addrinc : 1, a;
    switch (role) {
    case PROG_ENTRY: case LVP_ENTRY:
        t->prog_ptr = t->ee_ptr = 0;
        break;
    case RD_DEVID: {
        u32 rev = (~fam->idmask) & 0x3 & fam->blank;   /* silicon revision 3 (where it fits) */
        up_word(t, fam_of_devid == part->family ? enc(part->devid | rev) : 0, 2);
        break;
    }
    case PROGMEM_RD:
        for (int i = 0; i < part->rdwords; i++) up_word(t, enc(get_prog(t->prog_ptr++)), bpl);
        break;
    case PROGMEM_ADDRSET: case PROGMEM_WR_PREP: case TURBO_ADDR:
        t->prog_ptr = dl_addr(t) / ai;
        break;
    case PROGMEM_WR:
        for (int i = 0; i < part->wrwords; i++) set_prog(t->prog_ptr++, dec(dl_word(t, bpl), fam->shift ? fam->blank : bytes_mask(bpl)));
        break;
    case EE_RD_PREP: case EE_WR_PREP:
        a = dl_addr(t);
        t->ee_ptr = a < part->eemem ? a : 0;
        break;
    case EE_RD:
        for (int i = 0; i < part->eerdlocs; i++, t->ee_ptr++)
            up_word(t, enc(t->ee_ptr < part->eemem ? st.ee[t->ee_ptr] : ee_blank()), eeb);
        break;
    case EE_WR:
        for (int i = 0; i < part->eewrlocs; i++, t->ee_ptr++) {
            u32 w = dec(dl_word(t, eeb), fam->shift ? ee_blank() : bytes_mask(eeb));
            if (t->ee_ptr < part->eemem) { st.ee[t->ee_ptr] = w; dirty = 1; }
        }
        break;
    case CONFIG_RD:
        for (int i = 0; i < part->cfgwords; i++) {
            u32 w = enc(get_cfg(i)) & 0xFFFF;
            up_word(t, cfg_swapped() ? ((w & 0xFF) << 8) | (w >> 8) : w, 2);
        }
        break;
    case CONFIG_WR:
        for (int i = 0; i < part->cfgwords; i++) {
            u32 w = dl_word(t, 2);
            if (is_msb()) w = rev16(w);
            if (cfg_swapped()) w = ((w & 0xFF) << 8) | (w >> 8);
            set_cfg(i, fam->shift ? (w >> 1) & fam->blank : w);
        }
        break;
    case USERID_RD:
        for (int i = 0; i < part->uidwords; i++) up_word(t, enc(st.uid[i]), fam->uidbytes);
        break;
    case USERID_WR:
        for (int i = 0; i < part->uidwords; i++) { st.uid[i] = dec(dl_word(t, fam->uidbytes), uid_blank()); dirty = 1; }
        break;
    case OSCCAL_RD:
        up_word(t, enc(get_prog(dl_addr(t) / ai)), 2);
        break;
    case OSCCAL_WR:
        a = dl_addr(t) / ai;
        set_prog(a, dec(dl_word(t, 2), fam->shift ? fam->blank : 0xFFFF));
        break;
    case ERASE_CHIP: blank_chip(1, 1, 1, 1); break;
    case ERASE_PROGMEM: blank_chip(1, 0, 1, 1); break;
    case ERASE_EE: blank_chip(0, 1, 0, 0); break;
    case CFG_ERASE: blank_chip(0, 0, 1, 0); break;
    default: break;                          /* prep and other roles: nothing to simulate */
    }
}

/* Control bytes of an inline script that is not one of the device file's scripts. */
static void run_control_bytes(Tool *t, const u8 *s, int n)
{
    ToolState *ts = &st.tool[t - tools];
    for (int i = 0; i < n; i++) {
        switch (s[i]) {
        case 0xFF: ts->vdd_on = 1; break;
        case 0xFE: ts->vdd_on = 0; break;
        case 0xFD: ts->vdd_gnd = 1; break;
        case 0xFC: ts->vdd_gnd = 0; break;
        case 0xFB: ts->vpp_on = 1; break;
        case 0xFA: ts->vpp_on = 0; break;
        case 0xF7: ts->mclr_gnd = 1; break;
        case 0xF6: ts->mclr_gnd = 0; break;
        case 0xEA: case 0xE8: case 0xE7: i++; break;   /* ops with one argument */
        default: break;
        }
    }
    dirty = 1;
}

/* EXECUTE_SCRIPT: find which device-file script this is and what role it plays. */
static void execute_inline(Tool *t, const u8 *s, int n)
{
    int idx = 0;
    for (int i = 0; i < nscripts && !idx; i++)
        if (scriptlen[i] == n && n && !memcmp(scripts[i], s, n)) idx = i + 1;
    if (!idx) { run_control_bytes(t, s, n); return; }
    for (int f = 0; f < nfams; f++) {
        if (idx == fams[f].devid) { run_role(t, RD_DEVID, f); return; }
        if (idx == fams[f].entry || idx == fams[f].entryvpp) { run_role(t, PROG_ENTRY, -1); return; }
        if (idx == fams[f].exit) { run_role(t, PROG_EXIT, -1); return; }
    }
    for (int p = 0; p < nparts; p++)
        for (int r = 0; r < NROLES; r++)
            if (parts[p].scr[r] == idx) { run_role(t, r, -1); return; }
}

static u8 *new_reply(Tool *t)
{
    if (t->nreply == 8) { memmove(t->reply[0], t->reply[1], 7 * 64); t->nreply--; }
    u8 *r = t->reply[t->nreply++];
    memset(r, 0, 64);
    return r;
}

static void bootloader_packet(Tool *t, ToolState *ts, const u8 *m)
{
    u32 addr = m[2] | m[3] << 8 | m[4] << 16, n = m[1];
    u8 *r;
    switch (m[0]) {
    case 0x76:                               /* FIRMWARE_VERSION in the bootloader */
        r = new_reply(t);
        r[0] = 0x76; r[6] = 2; r[7] = 0;
        break;
    case 0x01:                               /* READ_FLASH n bytes from addr */
        r = new_reply(t);
        memcpy(r, m, 5);
        for (u32 i = 0; i < n && i < 59; i++) r[5 + i] = addr + i < FWSIZE ? ts->fw[addr + i] : 0xFF;
        break;
    case 0x02:                               /* WRITE_FLASH n bytes at addr */
        for (u32 i = 0; i < n && i < 59; i++) if (addr + i < FWSIZE) ts->fw[addr + i] = m[5 + i];
        dirty = 1;
        break;
    case 0x03:                               /* ERASE_FLASH n blocks of 64 bytes from addr */
        for (u32 i = 0; i < n * 64; i++) if (addr + i < FWSIZE) ts->fw[addr + i] = 0xFF;
        dirty = 1;
        break;
    case 0xFF:                               /* RESETFWDEVICE: back to the firmware */
        ts->bootloader = 0; t->was_reset = 1; dirty = 1;
        break;
    }
}

static void tool_reset(Tool *t, ToolState *ts)
{
    ts->vdd_on = ts->vpp_on = ts->mclr_gnd = 0;
    ts->vdd_gnd = 1;
    memset(t->slen, 0, sizeof t->slen);
    t->dln = t->dlr = t->uln = t->nreply = 0;
    t->was_reset = 1;
    dirty = 1;
}

static void trace(const char *dir, int tool, const u8 *m)
{
    static const char *on;
    if (!on) on = getenv("PKSIM_TRACE") ? "1" : "";
    if (!*on) return;
    int n = 64;
    while (n > 0 && m[n - 1] == (dir[0] == '>' ? 0xAD : 0)) n--;
    fprintf(stderr, "pkstub %d %s", tool, dir);
    for (int i = 0; i < n; i++) fprintf(stderr, " %02X", m[i]);
    fputc('\n', stderr);
}

static int clampn(int n, int max) { return n < max ? n : max < 0 ? 0 : max; }

/* One 64-byte message from the host: one or more commands, padded with 0xAD. */
static void packet(Tool *t, const u8 *m)
{
    ToolState *ts = &st.tool[t - tools];
    int pk2 = t->kind != K_PK3, i = 0;
    u8 *r;
    if (pk2 && ts->bootloader) { bootloader_packet(t, ts, m); return; }
    if (m[0] == 0x41 && !pk2) {              /* GETVERSIONS_MPLAB */
        r = new_reply(t);
        r[0] = 0x41;
        r[6] = 0x01; r[7] = 2; r[8] = 0; r[9] = 5;      /* OS type, version 2.0.5 */
        r[10] = 0x01; r[11] = 1; r[12] = 14; r[13] = 5; /* bootloader type, version */
        r[30] = 'P'; r[31] = 'k'; r[32] = '3';          /* magic key */
        r[33] = 2; r[34] = 0; r[35] = 5;                /* running OS version */
        return;
    }
    while (i < 64) {
        u8 c = m[i++];
        int left = 64 - i;   /* bytes after the command byte; m has 0xAD padding past 64 */
        switch (c) {
        case 0x76:                           /* FIRMWARE_VERSION */
            r = new_reply(t);
            r[0] = 2; r[1] = 32; r[2] = 0;
            break;
        case 0x42:                           /* ENTER_BOOTLOADER */
            if (pk2) { ts->bootloader = 1; tool_reset(t, ts); }
            return;
        case 0xA0:                           /* SETVDD */
            if (pk2) { ts->vdd_set = (((m[i] | m[i + 1] << 8) >> 6) - 10.5) / 32; i += 3; }
            else { ts->vdd_set = (m[i] | m[i + 1] << 8) * 0.000125; i += 2; }
            dirty = 1;
            break;
        case 0xA1:                           /* SETVPP */
            if (pk2) { ts->vpp_set = m[i + 1] / 18.61; i += 3; }
            else { ts->vpp_set = (m[i] | m[i + 1] << 8) * 0.000125; i += 2; }
            dirty = 1;
            break;
        case 0xA2: {                         /* READ_STATUS */
            u16 s = (ts->vdd_gnd && !ts->vdd_on) | ts->vdd_on << 1 | ts->mclr_gnd << 2 | ts->vpp_on << 3
                  | t->was_reset << 8 | (t->dlr >= t->dln) << 12;
            t->was_reset = 0;
            r = new_reply(t);
            r[0] = s; r[1] = s >> 8;
            break;
        }
        case 0xA3: {                         /* READ_VOLTAGES */
            double vdd = ts->vdd_on ? ts->vdd_set : 0, vpp = ts->vpp_on ? ts->vpp_set : 0;
            if (target_vdd > vdd) vdd = target_vdd;
            r = new_reply(t);
            if (pk2) {
                u32 d = vdd / 5.0 * 65536, p = vpp / 13.7 * 65536;
                if (d > 0xFFFF) d = 0xFFFF;
                if (p > 0xFFFF) p = 0xFFFF;
                r[0] = d; r[1] = d >> 8; r[2] = p; r[3] = p >> 8;
            } else {                         /* VPP then VDD, big-endian, 0.125 mV units */
                u32 p = vpp / 0.000125, d = vdd / 0.000125;
                r[0] = p >> 8; r[1] = p; r[2] = d >> 8; r[3] = d;
            }
            break;
        }
        case 0xA4: {                         /* DOWNLOAD_SCRIPT slot len bytes */
            int slot = m[i] & 31, n = clampn(m[i + 1], left - 2);
            memcpy(t->slot[slot], m + i + 2, n);
            t->slen[slot] = n;
            i += 2 + n;
            break;
        }
        case 0xA5: {                         /* RUN_SCRIPT slot reps (0 = 256) */
            int slot = m[i] & 31, reps = m[i + 1] ? m[i + 1] : 256;
            i += 2;
            if (t->slen[slot])
                for (int k = 0; k < reps; k++) run_role(t, slot, part ? part->family : -1);
            break;
        }
        case 0xA6: {                         /* EXECUTE_SCRIPT len bytes */
            int n = clampn(m[i], left - 1);
            execute_inline(t, m + i + 1, n);
            i += 1 + n;
            break;
        }
        case 0xA7: t->dln = t->dlr = 0; break;                  /* CLR_DOWNLOAD_BUFFER */
        case 0xA8: {                         /* DOWNLOAD_DATA n bytes */
            int n = clampn(m[i], left - 1);
            for (int k = 0; k < n && t->dln < 256; k++) t->dl[t->dln++] = m[i + 1 + k];
            i += 1 + n;
            break;
        }
        case 0xA9: t->uln = 0; break;                           /* CLR_UPLOAD_BUFFER */
        case 0xAA: case 0xAC: {              /* UPLOAD_DATA (count first) / _NOLEN */
            int withlen = c == 0xAA, n = clampn(t->uln, 64 - withlen);
            r = new_reply(t);
            if (withlen) r[0] = n;
            memcpy(r + withlen, t->ul, n);
            t->uln -= n;
            for (int k = 0; k < t->uln; k++) t->ul[k] = t->ul[k + n];
            break;
        }
        case 0xAB: memset(t->slen, 0, sizeof t->slen); break;  /* CLR_SCRIPT_BUFFER */
        case 0xAE: tool_reset(t, ts); return;                   /* RESET */
        case 0xAF: {                         /* SCRIPT_BUFFER_CHKSUM: length sum, byte sum */
            u32 ls = 0, bs = 0;
            for (int s = 0; s < 32; s++) {
                ls += t->slen[s];
                for (int k = 0; k < t->slen[s]; k++) bs += t->slot[s][k];
            }
            r = new_reply(t);
            r[0] = ls; r[1] = ls >> 8; r[2] = bs; r[3] = bs >> 8;
            break;
        }
        case 0xB1: {                         /* WR_INTERNAL_EE addr n data; the unit ID at 0xF0 */
            int addr = m[i], n = clampn(m[i + 1], left - 2);
            const u8 *d = m + i + 2;
            if (addr == 0xF0 && n > 0) {
                memset(ts->serial, 0, sizeof ts->serial);
                if (d[0] == '#')
                    for (int k = 1; k < n && k < 16 && d[k]; k++) ts->serial[k - 1] = d[k];
                ts->serial_set = 1;
                dirty = 1;
            }
            i += 2 + n;
            break;
        }
        default:                             /* 0xAD end of buffer, or unknown: stop */
            return;
        }
    }
}

/* ---------------------------------------------------------------- Win32 API stand-ins */
typedef struct { u32 cbSize; u8 guid[16]; u32 flags; uintptr_t reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { int32_t size; u16 vid, pid, version; } HIDD_ATTRIBUTES;

#define HANDLE_BASE 0x51A0
#define MAXHANDLES 64
static int handle_tool[MAXHANDLES];          /* tool index + 1; 0 = free */
static int handle_read_ok[MAXHANDLES];
static const u8 hid_guid[16] = { 0xB2, 0x55, 0x1E, 0x4D, 0x6F, 0xF1, 0xCF, 0x11,
                                 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 };

static Tool *tool_of(intptr_t h, int *slot)
{
    intptr_t k = h - HANDLE_BASE;
    if (k < 0 || k >= MAXHANDLES || !handle_tool[k]) return NULL;
    if (slot) *slot = k;
    Tool *t = &tools[handle_tool[k] - 1];
    return t->present ? t : NULL;
}

void HidD_GetHidGuid(u8 *guid) { memcpy(guid, hid_guid, 16); }

intptr_t SetupDiGetClassDevs(const u8 *guid, const char *enumerator, int hwnd, int flags)
{
    LOCK; refresh(); UNLOCK;
    return 0x5E7;
}

int SetupDiEnumDeviceInterfaces(intptr_t set, int devinfo, const u8 *guid, int index, SP_DEVICE_INTERFACE_DATA *d)
{
    if (index < 0 || index >= ntools) { last_error = 259; return 0; }   /* ERROR_NO_MORE_ITEMS */
    memcpy(d->guid, hid_guid, 16);
    d->flags = 1;
    d->reserved = index + 1;
    return 1;
}

int SetupDiGetDeviceInterfaceDetail(intptr_t set, SP_DEVICE_INTERFACE_DATA *d, u8 *detail, int size, int *required, void *devinfo)
{
    char path[64];
    snprintf(path, sizeof path, "\\\\?\\pksim#%d", (int)d->reserved - 1);
    int need = 4 + (int)strlen(path) + 1;
    if (required) *required = need;
    if (!detail || size < need) { last_error = 122; return 0; }        /* ERROR_INSUFFICIENT_BUFFER */
    memcpy(detail + 4, path, need - 4);
    return 1;
}

int SetupDiDestroyDeviceInfoList(intptr_t set) { return 1; }

intptr_t CreateFile(const char *name, u32 access, u32 share, void *sa, int disposition, u32 flags, int templ)
{
    int idx;
    LOCK;
    if (!name || sscanf(name, "\\\\?\\pksim#%d", &idx) != 1 || idx < 0 || idx >= ntools) {
        UNLOCK; last_error = 2; return -1;                              /* ERROR_FILE_NOT_FOUND */
    }
    for (int k = 0; k < MAXHANDLES; k++)
        if (!handle_tool[k]) { handle_tool[k] = idx + 1; handle_read_ok[k] = 0; UNLOCK; return HANDLE_BASE + k; }
    UNLOCK;
    last_error = 4;                                                     /* ERROR_TOO_MANY_OPEN_FILES */
    return -1;
}

int CloseHandle(intptr_t h)
{
    intptr_t k = h - HANDLE_BASE;
    LOCK;
    if (k >= 0 && k < MAXHANDLES) handle_tool[k] = 0;
    save_state();
    UNLOCK;
    return 1;
}

int HidD_GetAttributes(intptr_t h, HIDD_ATTRIBUTES *a)
{
    Tool *t = tool_of(h, NULL);
    if (!t) { last_error = 6; return 0; }
    a->vid = t->kind == K_PKPLUS ? 0x1209 : 0x04D8;
    a->pid = t->kind == K_PK3 ? 0x900A : t->kind == K_PKPLUS ? 0x2006 : 0x0033;
    a->version = 2;
    return 1;
}

static int put_wstr(u8 *buf, u32 len, const char *s)
{
    u32 n = 0;
    for (; s && *s && 2 * n + 4 <= len; n++, s++) { buf[2 * n] = (u8)*s; buf[2 * n + 1] = 0; }
    if (2 * n + 2 <= len) buf[2 * n] = buf[2 * n + 1] = 0;
    return 1;
}

int HidD_GetSerialNumberString(intptr_t h, u8 *buf, u32 len)
{
    Tool *t = tool_of(h, NULL);
    if (!t) return put_wstr(buf, len, ""), 0;
    ToolState *ts = &st.tool[t - tools];
    return put_wstr(buf, len, t->kind != K_PK3 && ts->bootloader ? "" : ts->serial_set ? ts->serial : t->serial);
}

int HidD_GetManufacturerString(intptr_t h, u8 *buf, u32 len)
{
    Tool *t = tool_of(h, NULL);
    const char *s = !t ? "" : t->kind == K_PKPLUS ? getenv("PKSIM_PLUS_VENDOR") : "Microchip Technology Inc.";
    return put_wstr(buf, len, s);
}

int HidD_GetProductString(intptr_t h, u8 *buf, u32 len)
{
    Tool *t = tool_of(h, NULL);
    const char *s = !t ? "" : t->kind == K_PK3 ? "PICkit 3" : t->kind == K_PKPLUS ? getenv("PKSIM_PLUS_PRODUCT")
                  : "PICkit 2 Microcontroller Programmer";
    return put_wstr(buf, len, s);
}

int WriteFile(intptr_t h, const u8 *buf, int n, int *written, void *overlapped)
{
    LOCK;
    Tool *t = tool_of(h, NULL);
    if (!t || n < 2) { UNLOCK; last_error = 1167; if (written) *written = 0; return 0; }  /* ERROR_DEVICE_NOT_CONNECTED */
    u8 m[128];
    memset(m, 0xAD, sizeof m);
    memcpy(m, buf + 1, n - 1 < 64 ? n - 1 : 64);
    trace(">", t - tools, m);
    packet(t, m);
    UNLOCK;
    if (written) *written = n;
    return 1;
}

/* Completes at once when a reply is queued; otherwise stays pending, and the host times out. */
int ReadFile(intptr_t h, u8 *buf, int n, int *nread, uintptr_t *overlapped)
{
    int k;
    LOCK;
    Tool *t = tool_of(h, &k);
    if (!t) { UNLOCK; last_error = 1167; return 0; }
    if (!t->nreply) { handle_read_ok[k] = 0; UNLOCK; last_error = 997; return 0; }  /* ERROR_IO_PENDING */
    u8 pkt[65] = { 0 };
    memcpy(pkt + 1, t->reply[0], 64);
    trace("<", t - tools, t->reply[0]);
    memmove(t->reply[0], t->reply[1], (t->nreply - 1) * 64);
    t->nreply--;
    memcpy(buf, pkt, n < 65 ? n : 65);
    handle_read_ok[k] = 1;
    UNLOCK;
    if (nread) *nread = n < 65 ? n : 65;
    if (overlapped) { overlapped[0] = 0; overlapped[1] = n < 65 ? n : 65; }
    last_error = 0;
    return 1;
}

int GetOverlappedResult(intptr_t h, void *overlapped, u32 *transferred, int wait)
{
    int k;
    LOCK;
    Tool *t = tool_of(h, &k);
    int ok = t && handle_read_ok[k];
    if (ok) handle_read_ok[k] = 0;
    UNLOCK;
    if (!t) { last_error = 1167; return 0; }
    if (!ok) { last_error = 996; return 0; }                            /* ERROR_IO_INCOMPLETE */
    if (transferred) *transferred = 65;
    return 1;
}

/* A read that found no reply never completes here, so there is nothing to cancel. */
int CancelIo(intptr_t h)
{
    if (!tool_of(h, NULL)) { last_error = 6; return 0; }                /* ERROR_INVALID_HANDLE */
    return 1;
}

__attribute__((destructor)) static void flush_at_exit(void)
{
    LOCK; save_state(); UNLOCK;
}
