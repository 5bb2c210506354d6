/*
 * Stand-in for the card maker's native display library GvDisplayA.dll, which this repository
 * can't hold. It is not the real library and talks to no card: it exports just what
 * Invoke/GvDisplayDll.cs and Invoke/I2CDll.cs declare, so that the updater runs and is tested
 * without a graphics card. Built as a shared library named GvDisplayA.dll by the project's build.
 *
 * Settings, read from the environment at each call (numbers in hex):
 *   GVDISP_STUB_SSID    GvGetVgaInfo reports one card with this SSID; unset, no card.
 *   GVDISP_STUB_DEVICE  I2C address that answers GvReadI2C; unset, none answers.
 *   GVDISP_STUB_VENDOR  byte 1 of that device's reply (the vendor id).
 *   GVDISP_STUB_FAIL    I2C address whose GvWriteI2C calls fail.
 *   GVDISP_STUB_LOG     file that each GvWriteI2C call appends a line to: address, then the
 *                       first nDataSize bytes (256 at most), all in hex.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_CARDS 10

/* Laid out as Models/GvDisplay GVDISP_VGA_INFO marshals (ANSI chars, default packing). */
typedef struct
{
    unsigned char acBus;
    unsigned char acDevice;
    unsigned char acFunction;
} GVDISP_VGA_LOC;

typedef struct
{
    int nNumCards;
    int nCardTypes[MAX_CARDS];
    int nMemorySizes[MAX_CARDS];
    unsigned short wVIDs[MAX_CARDS];
    unsigned short wDIDs[MAX_CARDS];
    unsigned short wSSIDs[MAX_CARDS];
    unsigned short wSVIDs[MAX_CARDS];
    char szDevInsPath[MAX_CARDS * 100];
    char szDevDescs[MAX_CARDS * 64];
    char szDrvDates[MAX_CARDS * 32];
    char szDrvVersions[MAX_CARDS * 32];
    GVDISP_VGA_LOC stLocs[MAX_CARDS];
} GVDISP_VGA_INFO;

/* Laid out as Models/GvDisplay GVDISP_I2C_REGADDR marshals. */
typedef struct
{
    unsigned char nSavePort;
    int nRegAddrUsed;
    unsigned char szRegAddr[256];
    int nDataSize;
    int nI2cSpeed;
    unsigned char nDDCPort;
} GVDISP_I2C_REGADDR;

/* Returns 1 and the setting's value when the variable is set. */
static int hex_setting(const char *name, unsigned long *value)
{
    const char *text = getenv(name);
    if (text == NULL || *text == '\0')
        return 0;
    *value = strtoul(text, NULL, 16);
    return 1;
}

unsigned int GvInitDispLib(void)
{
    return 0;
}

unsigned int GvFreeDispLib(void)
{
    return 0;
}

unsigned int GvGetVgaInfo(GVDISP_VGA_INFO *vgaInfo)
{
    unsigned long ssid;
    memset(vgaInfo, 0, sizeof(*vgaInfo));
    if (hex_setting("GVDISP_STUB_SSID", &ssid))
    {
        vgaInfo->nNumCards = 1;
        vgaInfo->wSSIDs[0] = (unsigned short)ssid;
    }
    return 0;
}

unsigned int GvWriteI2C(int nGpuIndex, GVDISP_I2C_REGADDR *pRegAddr)
{
    unsigned long fail;
    const char *logPath = getenv("GVDISP_STUB_LOG");
    (void)nGpuIndex;
    if (logPath != NULL && *logPath != '\0')
    {
        FILE *log = fopen(logPath, "a");
        if (log != NULL)
        {
            int count = pRegAddr->nDataSize < 256 ? pRegAddr->nDataSize : 256;
            fprintf(log, "%02X", pRegAddr->nSavePort);
            for (int i = 0; i < count; i++)
                fprintf(log, " %02X", pRegAddr->szRegAddr[i]);
            fputc('\n', log);
            fclose(log);
        }
    }
    if (hex_setting("GVDISP_STUB_FAIL", &fail) && fail == pRegAddr->nSavePort)
        return 1;
    return 0;
}

unsigned int GvReadI2C(int nGpuIndex, GVDISP_I2C_REGADDR *pRegAddr, unsigned char *szData, int nSize)
{
    unsigned long device, vendor = 0;
    (void)nGpuIndex;
    if (!hex_setting("GVDISP_STUB_DEVICE", &device) || device != pRegAddr->nSavePort)
        return 1;
    hex_setting("GVDISP_STUB_VENDOR", &vendor);
    memset(szData, 0, nSize);
    if (nSize > 1)
        szData[1] = (unsigned char)vendor;
    return 0;
}
