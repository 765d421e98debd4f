/* Stand-in for PACSDK_PWM.dll, the driver of PWM output modules, hardware this machine lacks.
   It simulates PWM modules keyed by slot and made on first use, 8 channels each, whose
   settings are stored and read back and whose DI inputs are wired back to the PWM outputs. */
#include <stddef.h>

#define MODULES 32
#define CHANNELS 8

struct channel {
    float duty;
    unsigned int freq;
    int mode, count;
    short config, sync, running;
};

static struct module {
    int used, slot;
    struct channel ch[CHANNELS];
} modules[MODULES];

static struct module *module(int slot)
{
    int i;

    for (i = 0; i < MODULES && modules[i].used && modules[i].slot != slot; i++)
        ;
    if (i == MODULES)
        return NULL;
    modules[i].used = 1;
    modules[i].slot = slot;
    return &modules[i];
}

static struct channel *channel(int slot, short chIndex)
{
    struct module *m = chIndex >= 0 && chIndex < CHANNELS ? module(slot) : NULL;

    return m ? &m->ch[chIndex] : NULL;
}

int pac_SetPWMDuty(void *port, int slot, short chIndex, float duty)
{
    struct channel *c = channel(slot, chIndex);

    if (!c || !(duty >= 0 && duty <= 100))
        return 0;
    c->duty = duty;
    return 1;
}

int pac_GetPWMDuty(void *port, int slot, short chIndex, float *duty)
{
    struct channel *c = channel(slot, chIndex);

    if (c)
        *duty = c->duty;
    return c != NULL;
}

int pac_SetPWMFrequency(void *port, int slot, short chIndex, unsigned int freq)
{
    struct channel *c = channel(slot, chIndex);

    if (!c || freq < 1)
        return 0;
    c->freq = freq;
    return 1;
}

int pac_GetPWMFrequency(void *port, int slot, short chIndex, unsigned int *freq)
{
    struct channel *c = channel(slot, chIndex);

    if (c)
        *freq = c->freq;
    return c != NULL;
}

int pac_SetPWMMode(void *port, int slot, short chIndex, int mode)
{
    struct channel *c = channel(slot, chIndex);

    if (c)
        c->mode = mode;
    return c != NULL;
}

int pac_GetPWMMode(void *port, int slot, short chIndex, int *mode)
{
    struct channel *c = channel(slot, chIndex);

    if (c)
        *mode = c->mode;
    return c != NULL;
}

int pac_SetPWMDITriggerConfig(void *port, int slot, short chIndex, short config)
{
    struct channel *c = channel(slot, chIndex);

    if (c)
        c->config = config;
    return c != NULL;
}

int pac_GetPWMDITriggerConfig(void *port, int slot, short chIndex, short *config)
{
    struct channel *c = channel(slot, chIndex);

    if (c)
        *config = c->config;
    return c != NULL;
}

int pac_SetPWMPulseCount(void *port, int slot, short chIndex, int cnt)
{
    struct channel *c = channel(slot, chIndex);

    if (c)
        c->count = cnt;
    return c != NULL;
}

int pac_GetPWMPulseCount(void *port, int slot, short chIndex, int *cnt)
{
    struct channel *c = channel(slot, chIndex);

    if (c)
        *cnt = c->count;
    return c != NULL;
}

int pac_SetPWMSynChannel(void *port, int slot, short chIndex, short enStatus)
{
    struct channel *c = channel(slot, chIndex);

    if (c)
        c->sync = enStatus;
    return c != NULL;
}

int pac_GetPWMSynChannel(void *port, int slot, short chIndex, short *enStatus)
{
    struct channel *c = channel(slot, chIndex);

    if (c)
        *enStatus = c->sync;
    return c != NULL;
}

static int start(int slot, short enStatus, int synced_only)
{
    struct module *m = module(slot);
    int i;

    for (i = 0; m && i < CHANNELS; i++)
        if (!synced_only || m->ch[i].sync)
            m->ch[i].running = enStatus != 0;
    return m != NULL;
}

int pac_SetPWMStart(void *port, int slot, short enStatus)
{
    return start(slot, enStatus, 0);
}

int pac_SyncPWMStart(void *port, int slot, short enStatus)
{
    return start(slot, enStatus, 1);
}

int pac_SavePWMConfig(void *port, int slot)
{
    return 1;
}

int pac_GetPWMDIOStatus(void *port, int slot, unsigned char *pwmBitArr, unsigned char *diBitArr)
{
    struct module *m = module(slot);
    int i;

    for (i = 0; m && i < CHANNELS; i++) {
        if (pwmBitArr)
            pwmBitArr[i] = (unsigned char)m->ch[i].running;
        if (diBitArr)
            diBitArr[i] = (unsigned char)m->ch[i].running;
    }
    return m != NULL;
}
