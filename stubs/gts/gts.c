/*
 * 替身（stand-in）：固高 GTS 运动控制卡及其原生 SDK gts.dll。真实板卡与 SDK 不在本机。
 * 只导出 GoogolGtsCard 调用的 GT_ 函数，按其调用方式写成：
 *   卡 0~3，每卡 4 轴（轴号 1 起，掩码第 axis-1 位），通用数字 IO 各 16 点（输入回环自输出），
 *   4 路模拟量（ADC 回环自同号 DAC），坐标系 1、2（profile[轴号 - 1] = 维：1 = X，2 = Y，0 = 不参与）。
 *   运动匀速（脉冲/秒），平滑停止按最近设置的减速度减到 0，急停当场停下；读取时按单调时钟推算位置，不开线程。
 * 返回码：0 成功，1 卡未打开，2 卡号无效，3 轴号无效，5 参数无效（IO 类型、位号、通道、坐标系、文件）。
 */
#include <math.h>
#include <stdio.h>
#include <string.h>
#include <time.h>

#define AXES 4
#define SEGS 32

typedef struct { short dimension; short profile[8]; double synVelMax, synAccMax; short evenTime, setOriginFlag; int originPos[8]; } TCrdPrm;
typedef struct { short homeMode, homeDir; double homeVelH, homeVelL, homeAcc, homeOffset; short escapeStep; } THomePrm;
typedef struct { double acc, dec, smooth; } TJogPrm;
typedef struct { double acc, dec, velStart; short smoothTime; } TTrapPrm;

enum { IDLE, TRAP, JOG, HOME, CRD, STOP };
enum { MC_GPI = 4, MC_GPO = 12 }; /* IO 类型：通用输入、通用输出 */

/* 插补段：终点（脉冲）、圆心相对段起点的偏移、合成速度、方向（0 = 顺时针）、是否圆弧 */
typedef struct { double x, y, cx, cy, vel; short dir, arc; } Seg;
/* 坐标系：X/Y 轴号、维数（0 = 未设置）、缓冲段、起点（GT_CrdStart 时记下） */
typedef struct { int ax[2], dim, n; Seg seg[SEGS]; double sx, sy; } Crd;
/* 轴：运动中按 from -> via -> to 在 [t0, t1] 内匀速走完；JOG 以 speed 一直走；STOP 从 speed 以 dec 减到 0 */
typedef struct {
    int servo, mode, kind, crd, homed;
    double prf, enc, vel, dec, speed, t0, t1, from, via, to;
    THomePrm home;
} Axis;
typedef struct { int open, dout; double dac[4]; Axis ax[AXES]; Crd crd[2]; } Card;

static Card cards[4];

static double now(void) { struct timespec ts; clock_gettime(CLOCK_MONOTONIC, &ts); return ts.tv_sec + ts.tv_nsec * 1e-9; }
static int ms(void) { return (int)(long long)(now() * 1000); }
static Card *card(short n) { return n >= 0 && n < 4 && cards[n].open ? &cards[n] : NULL; }

/* 校验卡（未打开写 1）与组、通道、坐标系等参数（bad 为真写 5）；成功返回该卡，否则 NULL */
static Card *checked(short cardNo, int bad, short *rtn)
{
    Card *c = card(cardNo);
    *rtn = !c ? 1 : bad ? 5 : 0;
    return *rtn ? NULL : c;
}

/* 坐标系轨迹：e 秒时的位置写入 p，返回全程用时 */
static double crd_at(const Crd *k, double e, double p[2])
{
    double sx = k->sx, sy = k->sy, total = 0;
    p[0] = k->seg[k->n - 1].x; p[1] = k->seg[k->n - 1].y;
    for (int i = 0; i < k->n; i++) {
        const Seg *s = &k->seg[i];
        double cx = sx + s->cx, cy = sy + s->cy, r = hypot(sx - cx, sy - cy), a0 = atan2(sy - cy, sx - cx);
        double sw = s->dir ? atan2(s->y - cy, s->x - cx) - a0 : a0 - atan2(s->y - cy, s->x - cx);
        while (s->arc && sw <= 1e-9) sw += 2 * M_PI;
        double t = (s->arc ? r * sw : hypot(s->x - sx, s->y - sy)) / s->vel, f = (e - total) / t;
        if (f >= 0 && f < 1) {
            double a = a0 + (s->dir ? sw : -sw) * f;
            p[0] = s->arc ? cx + r * cos(a) : sx + (s->x - sx) * f;
            p[1] = s->arc ? cy + r * sin(a) : sy + (s->y - sy) * f;
        }
        total += t; sx = s->x; sy = s->y;
    }
    return total;
}

static double pos_at(Card *c, int i, double t)
{
    Axis *a = &c->ax[i];
    double e = fmax(t - a->t0, 0), p[2];
    if (a->kind == JOG) return a->from + a->speed * e;
    if (a->kind == STOP) { e = fmin(e, a->t1 - a->t0); return a->from + a->speed * e - copysign(a->dec * e * e / 2, a->speed); }
    if (a->kind == CRD) { crd_at(&c->crd[a->crd], e, p); return p[c->crd[a->crd].ax[1] == i]; }
    double l1 = fabs(a->via - a->from), l2 = fabs(a->to - a->via), s = (l1 + l2) * fmin(e / (a->t1 - a->t0), 1);
    return s < l1 ? a->from + copysign(s, a->via - a->from) : a->via + copysign(s - l1, a->to - a->via);
}

/* 把运动推算到此刻；走完则停下（回零走完记为回零完成） */
static void sync(Card *c, int i)
{
    Axis *a = &c->ax[i];
    if (a->kind == IDLE) return;
    double t = now();
    a->enc = pos_at(c, i, t);
    if (a->kind != TRAP) a->prf = a->enc;
    if (t < a->t1) return;
    if (a->kind == HOME) a->homed = 1;
    a->kind = IDLE;
}

static void start(Axis *a, int kind, double via, double to, double secs)
{
    a->kind = kind; a->from = a->enc; a->via = via; a->to = to; a->t0 = now(); a->t1 = a->t0 + secs;
}

/* 停在已推算到此刻的位置 */
static void stop(Axis *a) { a->kind = IDLE; a->prf = a->enc; }

/* 校验卡与 axis 起的 count 个轴并同步它们 */
static short axes(short cardNo, short axis, short count, Card **pc)
{
    Card *c = *pc = card(cardNo);
    if (!c) return 1;
    if (axis < 1 || count < 1 || axis + count > AXES + 1) return 3;
    for (int i = axis - 1; i < axis - 1 + count; i++) sync(c, i);
    return 0;
}

/* 校验卡与轴掩码 */
static short masked(short cardNo, int mask, Card **pc)
{
    return !(*pc = card(cardNo)) ? 1 : mask & ~((1 << AXES) - 1) ? 3 : 0;
}

#define AXIS(cardNo, axis) Card *c; short rtn = axes(cardNo, axis, 1, &c); if (rtn) return rtn; Axis *a = &c->ax[axis - 1]

/* ---- 设备管理 ---- */
short GT_Open(short cardNo, short mode) { if (cardNo < 0 || cardNo >= 4) return 2; cards[cardNo].open = 1; return 0; }
short GT_Close(short cardNo) { Card *c = card(cardNo); if (!c) return 1; c->open = 0; return 0; }
short GT_Reset(short cardNo) { Card *c = card(cardNo); if (!c) return 1; memset(c, 0, sizeof *c); c->open = 1; return 0; }
short GT_GetAxisCount(short cardNo, short *count) { if (!card(cardNo)) return 1; *count = AXES; return 0; }

short GT_LoadCfg(short cardNo, const char *fileName)
{
    if (!card(cardNo)) return 1;
    FILE *f = fopen(fileName, "r");
    if (!f) return 5;
    fclose(f);
    return 0;
}

/* ---- 轴控制 ---- */
short GT_AxisOn(short cardNo, short axis) { AXIS(cardNo, axis); a->servo = 1; return 0; }
short GT_AxisOff(short cardNo, short axis) { AXIS(cardNo, axis); stop(a); a->servo = 0; return 0; }
short GT_ClrSts(short cardNo, short axis, short count) { Card *c; return axes(cardNo, axis, count, &c); }
short GT_SetPrfPos(short cardNo, short axis, double pos) { AXIS(cardNo, axis); a->prf = pos; return 0; }
short GT_SetEncPos(short cardNo, short axis, double pos) { AXIS(cardNo, axis); a->enc = pos; return 0; }
short GT_SetVel(short cardNo, short axis, double vel) { AXIS(cardNo, axis); a->vel = vel; return 0; }
short GT_PrfTrap(short cardNo, short axis) { AXIS(cardNo, axis); a->mode = TRAP; return 0; }
short GT_PrfJog(short cardNo, short axis) { AXIS(cardNo, axis); a->mode = JOG; return 0; }
/* 加减速参数只记下减速度（平滑停止用）：替身匀速运动 */
short GT_SetTrapPrm(short cardNo, short axis, TTrapPrm *prm) { AXIS(cardNo, axis); a->dec = prm->dec; return 0; }
short GT_SetJogPrm(short cardNo, short axis, TJogPrm *prm) { AXIS(cardNo, axis); a->dec = prm->dec; return 0; }

/* 读 axis 起 count 个轴的规划位置（encoder = 0）或编码器位置（encoder = 1） */
static short positions(short cardNo, short axis, double *pos, short count, int *clock, int encoder)
{
    Card *c; short rtn = axes(cardNo, axis, count, &c);
    for (int i = 0; !rtn && i < count; i++) pos[i] = encoder ? c->ax[axis - 1 + i].enc : c->ax[axis - 1 + i].prf;
    *clock = ms();
    return rtn;
}

short GT_GetPrfPos(short cardNo, short axis, double *pos, short count, int *clock) { return positions(cardNo, axis, pos, count, clock, 0); }
short GT_GetEncPos(short cardNo, short axis, double *pos, short count, int *clock) { return positions(cardNo, axis, pos, count, clock, 1); }

short GT_GetSts(short cardNo, short axis, int *status, short count, int *clock)
{
    Card *c; short rtn = axes(cardNo, axis, count, &c);
    for (int i = 0; !rtn && i < count; i++)
        status[i] = (c->ax[axis - 1 + i].servo ? 0x200 : 0) | (c->ax[axis - 1 + i].kind != IDLE ? 0x400 : 0);
    *clock = ms();
    return rtn;
}

/* 运动中为最近 1ms 的带符号速度，否则 0 */
static double vel_at(Card *c, int i, double t) { return c->ax[i].kind == IDLE ? 0 : (pos_at(c, i, t) - pos_at(c, i, t - 1e-3)) / 1e-3; }

short GT_GetEncVel(short cardNo, short axis, double *vel) { AXIS(cardNo, axis); *vel = vel_at(c, axis - 1, now()); return 0; }

/* 启动掩码内各轴：梯形走到规划位置，JOG 以带符号速度一直走 */
short GT_Update(short cardNo, int mask)
{
    Card *c; short rtn = masked(cardNo, mask, &c);
    for (int i = 0; !rtn && i < AXES; i++) {
        Axis *a = &c->ax[i];
        if (!(mask >> i & 1)) continue;
        sync(c, i);
        if (a->mode == JOG) { start(a, JOG, 0, 0, INFINITY); a->speed = a->vel; }
        else if (a->mode == TRAP && a->vel != 0) start(a, TRAP, a->enc, a->prf, fabs(a->prf - a->enc) / fabs(a->vel));
        else rtn = 5;
    }
    return rtn;
}

/* option 第 i 位为 1 急停（当场停下），为 0 平滑停止（以减速度减到 0；无减速度则当场停下） */
short GT_Stop(short cardNo, int mask, short option)
{
    Card *c; short rtn = masked(cardNo, mask, &c);
    for (int i = 0; !rtn && i < AXES; i++) {
        Axis *a = &c->ax[i];
        if (!(mask >> i & 1)) continue;
        sync(c, i);
        double v = vel_at(c, i, now());
        if (option >> i & 1 || v == 0 || a->dec <= 0) stop(a);
        else { start(a, STOP, 0, 0, fabs(v) / a->dec); a->speed = v; }
    }
    return rtn;
}

/* ---- 回零：以 homeVelH 走到原点开关（位于 0），再到 homeOffset；全程至少半秒 ---- */
short GT_SetHomePrm(short cardNo, short axis, THomePrm *prm) { AXIS(cardNo, axis); a->home = *prm; return 0; }

short GT_GoHome(short cardNo, short axis)
{
    AXIS(cardNo, axis);
    double vel = fabs(a->home.homeVelH), offset = a->home.homeOffset;
    if (vel == 0) return 5;
    start(a, HOME, 0, offset, fmax((fabs(a->enc) + fabs(offset)) / vel, 0.5));
    a->homed = 0;
    return 0;
}

short GT_GetHomeStatus(short cardNo, short axis, short *status) { AXIS(cardNo, axis); *status = (short)a->homed; return 0; }

/* ---- IO：通用数字量各 16 点（位号 1~16 对应第 0~15 位），输入回环自输出；模拟量 4 路，ADC 回环自同号 DAC ---- */
static short gp(short cardNo, int bad, int *value)
{
    short rtn; Card *c = checked(cardNo, bad, &rtn);
    if (c) *value = c->dout;
    return rtn;
}

short GT_GetDo(short cardNo, short doType, int *doValue) { return gp(cardNo, doType != MC_GPO, doValue); }
short GT_GetDi(short cardNo, short diType, int *diValue) { return gp(cardNo, diType != MC_GPI, diValue); }

short GT_SetDoBit(short cardNo, short doType, short bitNo, short value)
{
    short rtn; Card *c = checked(cardNo, doType != MC_GPO || bitNo < 1 || bitNo > 16, &rtn);
    if (c) c->dout = value ? c->dout | 1 << (bitNo - 1) : c->dout & ~(1 << (bitNo - 1));
    return rtn;
}

/* 模拟量：校验卡与 channel 起的 count 个通道 */
static Card *analog(short cardNo, short channel, short count, short *rtn)
{
    return checked(cardNo, channel < 0 || count < 1 || channel + count > 4, rtn);
}

short GT_SetDac(short cardNo, short channel, double *value, short count)
{
    short rtn; Card *c = analog(cardNo, channel, count, &rtn);
    if (c) memcpy(&c->dac[channel], value, count * sizeof *value);
    return rtn;
}

short GT_GetAdc(short cardNo, short channel, double *value, short count, int *clock)
{
    short rtn; Card *c = analog(cardNo, channel, count, &rtn);
    if (c) memcpy(value, &c->dac[channel], count * sizeof *value);
    *clock = ms();
    return rtn;
}

/* ---- 插补 ---- */
static Crd *crd(short cardNo, short crdNo, short *rtn)
{
    Card *c = checked(cardNo, crdNo < 1 || crdNo > 2, rtn);
    return c ? &c->crd[crdNo - 1] : NULL;
}

short GT_SetCrdPrm(short cardNo, short crdNo, TCrdPrm *crdPrm)
{
    short rtn; Crd *k = crd(cardNo, crdNo, &rtn);
    if (!k) return rtn;
    int ax[2] = { -1, -1 };
    for (int i = 0; i < 8; i++) {
        short d = crdPrm->profile[i];
        if (d == 0) continue;
        if (i >= AXES) return 3;
        if (d < 0 || d > 2 || ax[d - 1] >= 0) return 5;
        ax[d - 1] = i;
    }
    if (crdPrm->dimension != 2 || ax[0] < 0 || ax[1] < 0) return 5;
    k->ax[0] = ax[0]; k->ax[1] = ax[1]; k->dim = 2;
    return 0;
}

short GT_CrdClear(short cardNo, short crdNo, short fifo)
{
    short rtn; Crd *k = crd(cardNo, crdNo, &rtn);
    if (!k) return rtn;
    if (fifo != 0) return 5;
    k->n = 0;
    return 0;
}

static short add(short cardNo, short crdNo, Seg seg, short fifo)
{
    short rtn; Crd *k = crd(cardNo, crdNo, &rtn);
    if (!k) return rtn;
    if (!k->dim || fifo != 0 || seg.vel <= 0 || k->n == SEGS) return 5;
    k->seg[k->n++] = seg;
    return 0;
}

short GT_LnXY(short cardNo, short crdNo, int x, int y, double synVel, double synAcc, double velEnd, short fifo)
{
    return add(cardNo, crdNo, (Seg){ x, y, 0, 0, synVel, 0, 0 }, fifo);
}

short GT_ArcXYC(short cardNo, short crdNo, int x, int y, double xCenter, double yCenter, short dir,
    double synVel, double synAcc, double velEnd, short fifo)
{
    return add(cardNo, crdNo, (Seg){ x, y, xCenter, yCenter, synVel, dir, 1 }, fifo);
}

/* 掩码第 crd-1 位：从 X/Y 当前位置起执行缓冲段 */
short GT_CrdStart(short cardNo, short mask, short option)
{
    Card *c = card(cardNo);
    if (!c) return 1;
    if (mask == 0 || mask & ~3) return 5;
    for (int n = 0; n < 2; n++) {
        Crd *k = &c->crd[n];
        double p[2];
        if (!(mask >> n & 1)) continue;
        if (k->n == 0) return 5;
        sync(c, k->ax[0]); sync(c, k->ax[1]);
        k->sx = c->ax[k->ax[0]].enc; k->sy = c->ax[k->ax[1]].enc;
        double secs = crd_at(k, 0, p);
        for (int j = 0; j < 2; j++) { start(&c->ax[k->ax[j]], CRD, 0, 0, secs); c->ax[k->ax[j]].crd = n; }
    }
    return 0;
}
