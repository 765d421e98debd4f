/* Stand-in for pac_i8026W.dll, the driver of a multi-function I/O module, hardware this machine
   lacks. It simulates one module in each of slots 0 to 7: DI wired back to DO, AI channels
   wired back to the AO channels of the same number, and an ideal calibration. */
#include <math.h>
#include <string.h>

#define SLOTS 8
#define DO_CH 8
#define DI_CH 8
#define AO_CH 2
#define AI_CH 8
#define GAINS 4
#define LIB_VERSION 0x0100
#define FIRMWARE_VERSION 0x0100
#define NO_COUNT (-32768)

#define ERR_SLOT (-1)
#define ERR_CHANNEL (-2)
#define ERR_GAIN (-3)
#define ERR_RANGE (-4)

static const float full_scale[GAINS] = { 10.0f, 5.0f, 2.5f, 1.25f };

static struct module {
    int ready;
    short do_mask;
    float ao[AO_CH];
    short ao_gain[AO_CH];
} modules[SLOTS];

static struct module *ready(int slot)
{
    return slot >= 0 && slot < SLOTS && modules[slot].ready ? &modules[slot] : NULL;
}

static short check(int slot, int ch, int channels, short gain)
{
    if (!ready(slot))
        return ERR_SLOT;
    if (ch < 0 || ch >= channels)
        return ERR_CHANNEL;
    if (gain < 0 || gain >= GAINS)
        return ERR_GAIN;
    return 0;
}

static short count(float value, short gain)
{
    return (short)lroundf(value / full_scale[gain] * 32767.0f);
}

static float ai_value(struct module *m, int ch, short gain)
{
    float v = ch < AO_CH ? m->ao[ch] : 0.0f;

    return fmaxf(-full_scale[gain], fminf(full_scale[gain], v));
}

short pac_i8026W_GetLibVersion(void)
{
    return LIB_VERSION;
}

void pac_i8026W_GetLibDate(unsigned char *libDate)
{
    strcpy((char *)libDate, __DATE__);
}

short pac_i8026W_GetFirmwareVer(int slot)
{
    return ready(slot) ? FIRMWARE_VERSION : ERR_SLOT;
}

short pac_i8026W_Init(int slot)
{
    if (slot < 0 || slot >= SLOTS)
        return ERR_SLOT;
    modules[slot].ready = 1;
    return 0;
}

void pac_i8026W_WriteDO(int slot, short doVal)
{
    if (ready(slot))
        modules[slot].do_mask = doVal & ((1 << DO_CH) - 1);
}

void pac_i8026W_WriteDOBit(int slot, int chIndex, short bitVal)
{
    if (check(slot, chIndex, DO_CH, 0) != 0)
        return;
    if (bitVal)
        modules[slot].do_mask |= 1 << chIndex;
    else
        modules[slot].do_mask &= ~(1 << chIndex);
}

short pac_i8026W_ReadDIO(int slot, short *diVal, short *doVal, unsigned char *diBitArr, unsigned char *doBitArr)
{
    struct module *m = ready(slot);
    int i;

    if (!m)
        return ERR_SLOT;
    *diVal = m->do_mask;
    *doVal = m->do_mask;
    for (i = 0; i < DI_CH && diBitArr; i++)
        diBitArr[i] = (m->do_mask >> i) & 1;
    for (i = 0; i < DO_CH && doBitArr; i++)
        doBitArr[i] = (m->do_mask >> i) & 1;
    return 0;
}

short pac_i8026W_WriteAO(int slot, int chIndex, short gain, float aoData)
{
    short err = check(slot, chIndex, AO_CH, gain);

    if (err != 0)
        return err;
    if (fabsf(aoData) > full_scale[gain])
        return ERR_RANGE;
    modules[slot].ao[chIndex] = aoData;
    modules[slot].ao_gain[chIndex] = gain;
    return 0;
}

short pac_i8026W_WriteAOHex(int slot, int chIndex, short gain, short hexData)
{
    short err = check(slot, chIndex, AO_CH, gain);

    if (err != 0)
        return err;
    modules[slot].ao[chIndex] = hexData * full_scale[gain] / 32767.0f;
    modules[slot].ao_gain[chIndex] = gain;
    return 0;
}

float pac_i8026W_ReadbackAO(int slot, int chIndex)
{
    return check(slot, chIndex, AO_CH, 0) == 0 ? modules[slot].ao[chIndex] : 0.0f;
}

short pac_i8026W_ReadbackAOHex(int slot, int chIndex)
{
    if (check(slot, chIndex, AO_CH, 0) != 0)
        return NO_COUNT;
    return count(modules[slot].ao[chIndex], modules[slot].ao_gain[chIndex]);
}

void pac_i8026W_ReadAO_GainOffset(int slot, int chIndex, short gain, unsigned short *gainValue, short *offsetValue)
{
    if (check(slot, chIndex, AO_CH, gain) != 0)
        return;
    *gainValue = 32768;
    *offsetValue = 0;
}

short pac_i8026W_ReadAIHex(int slot, int chIndex, short Gain)
{
    if (check(slot, chIndex, AI_CH, Gain) != 0)
        return NO_COUNT;
    return count(ai_value(&modules[slot], chIndex, Gain), Gain);
}

short pac_i8026W_ReadAI(int slot, int chIndex, short gain)
{
    if (check(slot, chIndex, AI_CH, gain) != 0)
        return NO_COUNT;
    return (short)lroundf(ai_value(&modules[slot], chIndex, gain) * 1000.0f);
}

short pac_i8026W_ReadAIRefGainEEP(int slot, int ch, short Gain, unsigned short *GainValue)
{
    short err = check(slot, ch, AI_CH, Gain);

    if (err == 0)
        *GainValue = 32768;
    return err;
}
