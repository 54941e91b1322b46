/*
 * Stand-in for IntelIccLib, the native base-clock (ICC) library that bralezo.CPU.IntelIcc
 * imports: one simulated clock generator. The base clock starts at 100 MHz and may be set from
 * 90 to 115 MHz; frequencies are in Hz (MHz x 1000000). State lives for the process.
 */
#include <stdint.h>

enum { STATUS_SUCCESS = 0, STATUS_INVALID_PARAMETERS = 1, STATUS_OUT_OF_RANGE = 2 };

typedef struct { uint16_t major, minor; } LIB_VERSION;
typedef struct {
    uint32_t frequencyMax, frequencyMin;
    uint8_t sscCenterAllowed, sscChangeAllowed, sscDownAllowed, sscHaltAllowed, sscPercentMax, sscUpAllowed;
    uint16_t usageMask;
} CLOCK_RANGES;
typedef struct { int32_t dmiPegRatio; uint32_t frequency; int32_t sscMode; uint8_t sscPercent; } CLOCK_SETTINGS;

enum { DEFAULT_FREQUENCY = 100000000, MIN_FREQUENCY = 90000000, MAX_FREQUENCY = 115000000 };

/* The one clock generator: every instance is a handle to it. */
static uint32_t s_frequency = DEFAULT_FREQUENCY;

void *CreateInstance(void) { return &s_frequency; }

void DisposeInstance(void *instance) { (void)instance; }

int32_t GetInfo(void *instance, LIB_VERSION *version, uint8_t *clockCount)
{
    if (!instance) return STATUS_INVALID_PARAMETERS;
    version->major = 1;
    version->minor = 0;
    *clockCount = 1;
    return STATUS_SUCCESS;
}

int32_t GetBclkFrequency(void *instance, uint32_t *frequency)
{
    if (!instance) return STATUS_INVALID_PARAMETERS;
    *frequency = s_frequency;
    return STATUS_SUCCESS;
}

int32_t SetBclkFrequency(void *instance, uint32_t frequency)
{
    if (!instance) return STATUS_INVALID_PARAMETERS;
    if (frequency < MIN_FREQUENCY || frequency > MAX_FREQUENCY) return STATUS_OUT_OF_RANGE;
    s_frequency = frequency;
    return STATUS_SUCCESS;
}

int32_t GetBclkClockRange(void *instance, CLOCK_RANGES *ranges)
{
    if (!instance) return STATUS_INVALID_PARAMETERS;
    ranges->frequencyMax = MAX_FREQUENCY;
    ranges->frequencyMin = MIN_FREQUENCY;
    ranges->sscCenterAllowed = ranges->sscChangeAllowed = ranges->sscDownAllowed = 1;
    ranges->sscHaltAllowed = ranges->sscUpAllowed = 0;
    ranges->sscPercentMax = 5;
    ranges->usageMask = 1;
    return STATUS_SUCCESS;
}

int32_t GetBclkDefaultBootSettings(void *instance, CLOCK_SETTINGS *settings)
{
    if (!instance) return STATUS_INVALID_PARAMETERS;
    settings->dmiPegRatio = 0;
    settings->frequency = DEFAULT_FREQUENCY;
    settings->sscMode = 0;
    settings->sscPercent = 0;
    return STATUS_SUCCESS;
}
