/* Stand-in for PACSDK.dll, the controller's I/O and serial port library, which drives hardware
   this machine lacks. It simulates a backplane whose outputs are wired back to its inputs: DI
   reads DO and AI channel n reads AO channel n of the same slot, with latches, counters,
   power-on and safe values and a module watchdog; and serial ports with a loopback plug. */
#define _GNU_SOURCE
#include <ctype.h>
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define MODULES 64
#define MAX_CH 32
#define AI_CH 8
#define AO_FULL_SCALE 10.0f

#define SOURCE_POWER_ON 0
#define SOURCE_WRITE 1
#define SOURCE_WATCHDOG 2

#define PORTS 16
#define QUEUE_SIZE 4096
#define TERM_SIZE 16
#define IN_DATA 0
#define CTS 0
#define DSR 1
#define CD 3
#define CTO_TIMEOUT_ALL 0
#define CTO_READ_TOTAL_TIMEOUT 2

typedef int (*PAC_CALLBACK_FUNC)(void);

static struct module {
    int used, slot;
    unsigned int do_mask, high_latch, low_latch, power_on_do, safe_do;
    unsigned int counter[MAX_CH];
    int overflow[MAX_CH];
    float ao[MAX_CH], power_on_ao[MAX_CH], safe_ao[MAX_CH];
    short wdt_enabled, irq_enabled, source;
    int wdt_timeout, wdt_overwrite, wdt_tripped;
    long long wdt_start;
    PAC_CALLBACK_FUNC callback;
} modules[MODULES];

static long long now_ms(void)
{
    struct timespec t;

    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000LL + t.tv_nsec / 1000000;
}

static void set_do(struct module *m, unsigned int value)
{
    unsigned int rising = value & ~m->do_mask;
    int i;

    for (i = 0; i < MAX_CH; i++)
        if ((rising >> i) & 1 && ++m->counter[i] == 0)
            m->overflow[i]++;
    m->do_mask = value;
    m->high_latch |= value;
    m->low_latch |= ~value;
}

static void watch(struct module *m)
{
    if (!m->wdt_enabled || m->wdt_tripped || now_ms() - m->wdt_start <= m->wdt_timeout)
        return;
    m->wdt_tripped = 1;
    set_do(m, m->safe_do);
    memcpy(m->ao, m->safe_ao, sizeof m->ao);
    m->source = SOURCE_WATCHDOG;
    if (m->irq_enabled && m->callback)
        m->callback();
}

static struct module *module(int slot)
{
    int i;

    for (i = 0; i < MODULES && modules[i].used && modules[i].slot != slot; i++)
        ;
    if (i == MODULES)
        return NULL;
    if (!modules[i].used) {
        modules[i].used = 1;
        modules[i].slot = slot;
        modules[i].low_latch = ~0u;
    }
    watch(&modules[i]);
    return &modules[i];
}

static struct module *channel(int slot, int ch, int total)
{
    return total >= 1 && total <= MAX_CH && ch >= 0 && ch < total ? module(slot) : NULL;
}

static unsigned int mask(int total)
{
    return total >= MAX_CH ? ~0u : (1u << total) - 1;
}

static int writable(struct module *m)
{
    return m && (!m->wdt_tripped || m->wdt_overwrite);
}

static int read_mask(int slot, int total, unsigned int value, unsigned int *out)
{
    if (!channel(slot, 0, total))
        return 0;
    *out = value & mask(total);
    return 1;
}

/* Digital I/O */

int pac_WriteDO(void *hPort, int slot, int iDO_TotalCh, unsigned int lDO_Value)
{
    struct module *m = channel(slot, 0, iDO_TotalCh);

    if (!writable(m))
        return 0;
    set_do(m, lDO_Value & mask(iDO_TotalCh));
    m->source = SOURCE_WRITE;
    return 1;
}

int pac_WriteDOBit(void *hPort, int slot, int iDO_TotalCh, int iChannel, int iBitValue)
{
    struct module *m = channel(slot, iChannel, iDO_TotalCh);

    if (!m)
        return 0;
    return pac_WriteDO(hPort, slot, iDO_TotalCh,
                       iBitValue ? m->do_mask | 1u << iChannel : m->do_mask & ~(1u << iChannel));
}

int pac_ReadDO(void *hPort, int slot, int iDO_TotalCh, unsigned int *lDO_Value)
{
    struct module *m = module(slot);

    return m && read_mask(slot, iDO_TotalCh, m->do_mask, lDO_Value);
}

int pac_ReadDI(void *hPort, int slot, int iDI_TotalCh, unsigned int *lDI_Value)
{
    return pac_ReadDO(hPort, slot, iDI_TotalCh, lDI_Value);
}

int pac_ReadDIO(void *hPort, int slot, int iDI_TotalCh, int iDO_TotalCh, unsigned int *lDI_Value, unsigned int *lDO_Value)
{
    if (!channel(slot, 0, iDI_TotalCh) || !channel(slot, 0, iDO_TotalCh))
        return 0;
    return pac_ReadDI(hPort, slot, iDI_TotalCh, lDI_Value) && pac_ReadDO(hPort, slot, iDO_TotalCh, lDO_Value);
}

int pac_WriteDO_MF(void *hPort, int slot, int iDO_TotalCh, unsigned int lDO_Value)
{
    return pac_WriteDO(hPort, slot, iDO_TotalCh, lDO_Value);
}

int pac_ReadDO_MF(void *hPort, int slot, int iDO_TotalCh, unsigned int *lDO_Value)
{
    return pac_ReadDO(hPort, slot, iDO_TotalCh, lDO_Value);
}

int pac_ReadDI_MF(void *hPort, int slot, int iDI_TotalCh, unsigned int *lDI_Value)
{
    return pac_ReadDI(hPort, slot, iDI_TotalCh, lDI_Value);
}

int pac_ReadDIO_MF(void *hPort, int slot, int iDI_TotalCh, int iDO_TotalCh, unsigned int *lDI_Value, unsigned int *lDO_Value)
{
    return pac_ReadDIO(hPort, slot, iDI_TotalCh, iDO_TotalCh, lDI_Value, lDO_Value);
}

/* DI latches: type 1 the bits that have been high since the last clear, type 0 those low */

static unsigned int *latch(struct module *m, int iLatchType)
{
    return iLatchType == 1 ? &m->high_latch : iLatchType == 0 ? &m->low_latch : NULL;
}

int pac_ReadDILatch(void *hPort, int slot, int iDI_TotalCh, int iLatchType, unsigned int *lDI_Latch_Value)
{
    struct module *m = module(slot);

    return m && latch(m, iLatchType) && read_mask(slot, iDI_TotalCh, *latch(m, iLatchType), lDI_Latch_Value);
}

int pac_ReadDIOLatch(void *hPort, int slot, int iDI_TotalCh, int iDO_TotalCh, int iLatchType,
                     unsigned int *lDI_Latch_Value, unsigned int *lDO_Latch_Value)
{
    if (!channel(slot, 0, iDI_TotalCh) || !channel(slot, 0, iDO_TotalCh))
        return 0;
    return pac_ReadDILatch(hPort, slot, iDI_TotalCh, iLatchType, lDI_Latch_Value)
        && pac_ReadDILatch(hPort, slot, iDO_TotalCh, iLatchType, lDO_Latch_Value);
}

int pac_ClearDILatch(void *hPort, int slot)
{
    struct module *m = module(slot);

    if (!m)
        return 0;
    m->high_latch = m->do_mask;
    m->low_latch = ~m->do_mask;
    return 1;
}

int pac_ClearDIOLatch(void *hPort, int slot)
{
    return pac_ClearDILatch(hPort, slot);
}

/* Counters: one a DI channel, counting its rising edges */

int pac_ReadDICNT(void *hPort, int slot, int iChannel, int iDI_TotalCh, unsigned int *lCounter_Value)
{
    struct module *m = channel(slot, iChannel, iDI_TotalCh);

    if (!m)
        return 0;
    *lCounter_Value = m->counter[iChannel];
    return 1;
}

int pac_ClearDICNT(void *hPort, int slot, int iChannel, int iDI_TotalCh)
{
    struct module *m = channel(slot, iChannel, iDI_TotalCh);

    if (!m)
        return 0;
    m->counter[iChannel] = 0;
    return 1;
}

int pac_ReadDICNT_MF(void *hPort, int slot, int iChannel, int iDI_TotalCh, unsigned int *lCounter_Value)
{
    return pac_ReadDICNT(hPort, slot, iChannel, iDI_TotalCh, lCounter_Value);
}

int pac_ClearDICNT_MF(void *hPort, int slot, int iChannel, int iDI_TotalCh)
{
    return pac_ClearDICNT(hPort, slot, iChannel, iDI_TotalCh);
}

int pac_ReadCNT(void *hPort, int slot, int iChannel, unsigned int *lCounter_Value)
{
    return pac_ReadDICNT(hPort, slot, iChannel, MAX_CH, lCounter_Value);
}

int pac_ClearCNT(void *hPort, int slot, int iChannel)
{
    return pac_ClearDICNT(hPort, slot, iChannel, MAX_CH);
}

int pac_ReadCNTOverflow(void *hPort, int slot, int iChannel, int *iOverflow)
{
    struct module *m = channel(slot, iChannel, MAX_CH);

    if (!m)
        return 0;
    *iOverflow = m->overflow[iChannel];
    return 1;
}

/* Analog I/O */

int pac_WriteAO(void *hPort, int slot, int iChannel, int iAO_TotalCh, float fValue)
{
    struct module *m = channel(slot, iChannel, iAO_TotalCh);

    if (!writable(m) || fabsf(fValue) > AO_FULL_SCALE)
        return 0;
    m->ao[iChannel] = fValue;
    m->source = SOURCE_WRITE;
    return 1;
}

int pac_WriteAO_MF(void *hPort, int slot, int iChannel, int iAO_TotalCh, float fValue)
{
    return pac_WriteAO(hPort, slot, iChannel, iAO_TotalCh, fValue);
}

int pac_ReadAO(void *hPort, int slot, int iChannel, int iAO_TotalCh, float *fValue)
{
    struct module *m = channel(slot, iChannel, iAO_TotalCh);

    if (!m)
        return 0;
    *fValue = m->ao[iChannel];
    return 1;
}

int pac_ReadAI(void *hPort, int slot, int iChannel, int iAI_TotalCh, float *fValue)
{
    return pac_ReadAO(hPort, slot, iChannel, iAI_TotalCh, fValue);
}

static int hex(float value)
{
    return (int)lroundf(value * 32767 / AO_FULL_SCALE);
}

int pac_ReadAIHex(void *hPort, int slot, int iChannel, int iAI_TotalCh, int *iValue)
{
    float value;

    if (!pac_ReadAI(hPort, slot, iChannel, iAI_TotalCh, &value))
        return 0;
    *iValue = hex(value);
    return 1;
}

int pac_ReadAIAllExt(void *hPort, int slot, float *fValue, int Buff_Len, int *Channel)
{
    struct module *m = module(slot);

    *Channel = AI_CH;
    if (!m || !fValue || Buff_Len < AI_CH)
        return 0;
    memcpy(fValue, m->ao, AI_CH * sizeof *fValue);
    return 1;
}

int pac_ReadAIAllHexExt(void *hPort, int slot, int *iValue, int Buff_Len, int *Channel)
{
    float value[AI_CH];
    int i;

    if (!iValue || !pac_ReadAIAllExt(hPort, slot, value, Buff_Len, Channel))
        return 0;
    for (i = 0; i < AI_CH; i++)
        iValue[i] = hex(value[i]);
    return 1;
}

int pac_ReadAIAll(void *hPort, int slot, float *fValue)
{
    int channels;

    return pac_ReadAIAllExt(hPort, slot, fValue, AI_CH, &channels);
}

int pac_ReadAIAllHex(void *hPort, int slot, int *iValue)
{
    int channels;

    return pac_ReadAIAllHexExt(hPort, slot, iValue, AI_CH, &channels);
}

/* Power-on and safe values */

static int store_do(int slot, int total, unsigned int value, int safe)
{
    struct module *m = channel(slot, 0, total);

    if (!m)
        return 0;
    *(safe ? &m->safe_do : &m->power_on_do) = value & mask(total);
    return 1;
}

static int load_do(int slot, int total, unsigned int *value, int safe)
{
    struct module *m = module(slot);

    return m && read_mask(slot, total, safe ? m->safe_do : m->power_on_do, value);
}

static float *stored_ao(int slot, int ch, int total, int safe)
{
    struct module *m = channel(slot, ch, total);

    return m ? (safe ? m->safe_ao : m->power_on_ao) + ch : NULL;
}

static int store_ao(int slot, int ch, int total, float value, int safe)
{
    float *p = stored_ao(slot, ch, total, safe);

    if (p)
        *p = value;
    return p != NULL;
}

static int load_ao(int slot, int ch, int total, float *value, int safe)
{
    float *p = stored_ao(slot, ch, total, safe);

    if (p)
        *value = *p;
    return p != NULL;
}

int pac_WriteModulePowerOnValueDO(void *hPort, int slot, int iDO_TotalCh, unsigned int lData) { return store_do(slot, iDO_TotalCh, lData, 0); }
int pac_ReadModulePowerOnValueDO(void *hPort, int slot, int iDO_TotalCh, unsigned int *lValue) { return load_do(slot, iDO_TotalCh, lValue, 0); }
int pac_WriteModuleSafeValueDO(void *hPort, int slot, int iDO_TotalCh, unsigned int lData) { return store_do(slot, iDO_TotalCh, lData, 1); }
int pac_ReadModuleSafeValueDO(void *hPort, int slot, int iDO_TotalCh, unsigned int *lValue) { return load_do(slot, iDO_TotalCh, lValue, 1); }
int pac_WriteModulePowerOnValueDO_MF(void *hPort, int slot, int iDO_TotalCh, unsigned int lData) { return store_do(slot, iDO_TotalCh, lData, 0); }
int pac_ReadModulePowerOnValueDO_MF(void *hPort, int slot, int iDO_TotalCh, unsigned int *lValue) { return load_do(slot, iDO_TotalCh, lValue, 0); }
int pac_WriteModuleSafeValueDO_MF(void *hPort, int slot, int iDO_TotalCh, unsigned int lData) { return store_do(slot, iDO_TotalCh, lData, 1); }
int pac_ReadModuleSafeValueDO_MF(void *hPort, int slot, int iDO_TotalCh, unsigned int *lValue) { return load_do(slot, iDO_TotalCh, lValue, 1); }

int pac_WriteModulePowerOnValueAO(void *hPort, int slot, int iChannel, int iAO_TotalCh, float fValue) { return store_ao(slot, iChannel, iAO_TotalCh, fValue, 0); }
int pac_ReadModulePowerOnValueAO(void *hPort, int slot, int iChannel, int iAO_TotalCh, float *fValue) { return load_ao(slot, iChannel, iAO_TotalCh, fValue, 0); }
int pac_WriteModuleSafeValueAO(void *hPort, int slot, int iChannel, int iAO_TotalCh, float fValue) { return store_ao(slot, iChannel, iAO_TotalCh, fValue, 1); }
int pac_ReadModuleSafeValueAO(void *hPort, int slot, int iChannel, int iAO_TotalCh, float *fValue) { return load_ao(slot, iChannel, iAO_TotalCh, fValue, 1); }
int pac_WriteModulePowerOnValueAO_MF(void *hPort, int slot, int iChannel, int iAO_TotalCh, float fValue) { return store_ao(slot, iChannel, iAO_TotalCh, fValue, 0); }
int pac_WriteModuleSafeValueAO_MF(void *hPort, int slot, int iChannel, int iAO_TotalCh, float fValue) { return store_ao(slot, iChannel, iAO_TotalCh, fValue, 1); }

/* Module watchdog: trips when enabled and not refreshed within its timeout */

int pac_SetModuleWDTConfig(void *hPort, int slot, short enStatus, int wdtTimeout, int ifWDT_Overwrite)
{
    struct module *m = module(slot);

    if (!m)
        return 0;
    m->wdt_enabled = enStatus;
    m->wdt_timeout = wdtTimeout;
    m->wdt_overwrite = ifWDT_Overwrite;
    m->wdt_start = now_ms();
    return 1;
}

int pac_GetModuleWDTConfig(void *hPort, int slot, short *enStatus, int *wdtTimeout, int *ifWDT_Overwrite)
{
    struct module *m = module(slot);

    if (!m)
        return 0;
    *enStatus = m->wdt_enabled;
    *wdtTimeout = m->wdt_timeout;
    *ifWDT_Overwrite = m->wdt_overwrite;
    return 1;
}

int pac_RefreshModuleWDT(void *hPort, int slot)
{
    struct module *m = module(slot);

    if (!m)
        return 0;
    m->wdt_start = now_ms();
    return 1;
}

int pac_ResetModuleWDT(void *hPort, int slot)
{
    struct module *m = module(slot);

    if (!m)
        return 0;
    m->wdt_tripped = 0;
    m->wdt_start = now_ms();
    return 1;
}

int pac_GetModuleWDTStatus(void *hPort, int slot)
{
    struct module *m = module(slot);

    return m && m->wdt_tripped;
}

short pac_GetModuleLastOutputSource(void *hPort, int slot)
{
    struct module *m = module(slot);

    return m ? m->source : SOURCE_POWER_ON;
}

int pac_InitModuleWDTInterrupt(int slot, PAC_CALLBACK_FUNC f)
{
    struct module *m = module(slot);

    if (!m)
        return 0;
    m->callback = f;
    return 1;
}

int pac_SetModuleWDTInterruptStatus(int slot, short enStatus)
{
    struct module *m = module(slot);

    if (!m)
        return 0;
    m->irq_enabled = enStatus;
    return 1;
}

short pac_GetModuleWDTInterruptStatus(int slot)
{
    struct module *m = module(slot);

    return m ? m->irq_enabled : 0;
}

void pac_DoEvents(void)
{
    int i;

    for (i = 0; i < MODULES && modules[i].used; i++)
        watch(&modules[i]);
}

/* Serial ports with a loopback plug: what is sent is queued as the port's input */

static struct port {
    int used, checksum;
    unsigned int queued, timeout[3];
    unsigned char queue[QUEUE_SIZE];
    char term[TERM_SIZE];
} ports[PORTS];

static struct port *port(void *hPort)
{
    size_t i = (size_t)hPort;

    return i >= 1 && i <= PORTS && ports[i - 1].used ? &ports[i - 1] : NULL;
}

static void check_sum(const unsigned char *buf, size_t len, char *sum)
{
    unsigned int total = 0;

    while (len--)
        total += *buf++;
    sprintf(sum, "%02X", total & 0xFF);
}

static int queue(struct port *p, const void *buf, size_t len)
{
    if (len > QUEUE_SIZE - p->queued)
        return 0;
    memcpy(p->queue + p->queued, buf, len);
    p->queued += len;
    return 1;
}

static void take(struct port *p, size_t len)
{
    p->queued -= len;
    memmove(p->queue, p->queue + len, p->queued);
}

static int no_data(struct port *p)
{
    usleep(p->timeout[CTO_READ_TOTAL_TIMEOUT - 1] * 1000);
    return 0;
}

static int send_line(void *hPort, const unsigned char *buf, size_t len)
{
    struct port *p = port(hPort);
    char sum[3];

    if (!p || !buf || len + (p->checksum ? 2 : 0) + strlen(p->term) > QUEUE_SIZE - p->queued)
        return 0;
    queue(p, buf, len);
    if (p->checksum) {
        check_sum(buf, len, sum);
        queue(p, sum, 2);
    }
    return queue(p, p->term, strlen(p->term));
}

static int recv_line(void *hPort, unsigned char *buf, size_t size)
{
    struct port *p = port(hPort);
    unsigned char *end;
    size_t len;
    int ok = 1;
    char sum[3];

    if (!p || !buf)
        return 0;
    end = memmem(p->queue, p->queued, p->term, strlen(p->term));
    if (!end)
        return no_data(p);
    len = end - p->queue;
    if (p->checksum) {
        if (len >= 2)
            check_sum(p->queue, len - 2, sum);
        ok = len >= 2 && memcmp(sum, end - 2, 2) == 0;
        len -= len >= 2 ? 2 : len;
    }
    if (len + 1 > size)
        return 0;
    memcpy(buf, p->queue, len);
    buf[len] = '\0';
    take(p, end - p->queue + strlen(p->term));
    return ok;
}

void *uart_Open(unsigned char *ConnectionString)
{
    const char *s = (const char *)ConnectionString;
    int baud, data, stop, n = 0, i;
    char parity;

    if (!s || strncmp(s, "COM", 3) != 0 || !isdigit((unsigned char)s[3]))
        return NULL;
    for (s += 3; isdigit((unsigned char)*s); s++)
        ;
    if (*s && (sscanf(s, ",%d,%c,%d,%d%n", &baud, &parity, &data, &stop, &n) != 4 || s[n]))
        return NULL;
    for (i = 0; i < PORTS && ports[i].used; i++)
        ;
    if (i == PORTS)
        return NULL;
    memset(&ports[i], 0, sizeof ports[i]);
    ports[i].used = 1;
    strcpy(ports[i].term, "\r");
    return (void *)(size_t)(i + 1);
}

int uart_Close(void *hPort)
{
    struct port *p = port(hPort);

    if (!p)
        return 0;
    p->used = 0;
    return 1;
}

void uart_SetTerminator(void *hPort, unsigned char *szTerm)
{
    struct port *p = port(hPort);

    if (p && szTerm)
        snprintf(p->term, TERM_SIZE, "%s", (const char *)szTerm);
}

void uart_EnableCheckSum(void *hPort, int bEnable)
{
    struct port *p = port(hPort);

    if (p)
        p->checksum = bEnable != 0;
}

void uart_SetTimeOut(void *hPort, unsigned int msec, int ctoType)
{
    struct port *p = port(hPort);
    int i;

    for (i = 1; p && i <= 3; i++)
        if (ctoType == CTO_TIMEOUT_ALL || ctoType == i)
            p->timeout[i - 1] = msec;
}

int uart_Send(void *hPort, unsigned char *buf)
{
    return buf && send_line(hPort, buf, strlen((const char *)buf));
}

int uart_Recv(void *hPort, unsigned char *buf)
{
    return recv_line(hPort, buf, SIZE_MAX);
}

int uart_SendCmd(void *hPort, unsigned char *cmd, unsigned char *szResult)
{
    return uart_Send(hPort, cmd) && uart_Recv(hPort, szResult);
}

int uart_SendExt(void *hPort, unsigned char *buf, unsigned int out_Len)
{
    return send_line(hPort, buf, out_Len);
}

int uart_RecvExt(void *hPort, unsigned char *buf, unsigned int in_Len)
{
    return recv_line(hPort, buf, in_Len);
}

int uart_SendCmdExt(void *hPort, unsigned char *ByteCmd, unsigned int in_Len, unsigned char *ByteResult, unsigned int out_Len)
{
    return uart_SendExt(hPort, ByteCmd, in_Len) && uart_RecvExt(hPort, ByteResult, out_Len);
}

int uart_BinSend(void *hPort, unsigned char *buf, unsigned int in_Len)
{
    struct port *p = port(hPort);

    return p && buf && queue(p, buf, in_Len);
}

int uart_BinRecv(void *hPort, unsigned char *buf, unsigned int in_Len)
{
    struct port *p = port(hPort);

    if (!p || !buf)
        return 0;
    if (p->queued < in_Len)
        return no_data(p);
    memcpy(buf, p->queue, in_Len);
    take(p, in_Len);
    return 1;
}

int uart_BinSendCmd(void *hPort, unsigned char *ByteCmd, unsigned int in_Len, unsigned char *ByteResult, unsigned int out_Len)
{
    return uart_BinSend(hPort, ByteCmd, in_Len) && uart_BinRecv(hPort, ByteResult, out_Len);
}

unsigned int uart_GetDataSize(void *hPort, int data_type)
{
    struct port *p = port(hPort);

    return p && data_type == IN_DATA ? p->queued : 0;
}

unsigned int uart_GetLineStatus(void *hPort, int pin)
{
    return port(hPort) && (pin == CTS || pin == DSR || pin == CD);
}
