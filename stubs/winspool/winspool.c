/*
 * Stand-in for the Windows print spooler (winspool.drv), written from this program's calls.
 * Printers and jobs are files under SPOOLER_DIR (default: "spooler" in the current folder):
 *   <printer name>/driver          one line, the printer's driver name; the printer exists while it does
 *   <printer name>/jobs/<job id>   line 1 user, line 2 document, line 3 status (JOB_STATUS_* bits)
 * Mono reads errno as the last Win32 error. Change notifications are Mono ManualResetEvents, set by a
 * thread that scans the folder every 200 ms.
 */
#include <dirent.h>
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <mono/jit/jit.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/object.h>
#include <mono/metadata/threads.h>

typedef int BOOL;
typedef uint32_t DWORD;

#define ERROR_INVALID_HANDLE        6
#define ERROR_INSUFFICIENT_BUFFER   122
#define ERROR_INVALID_PRINTER_NAME  1801
#define PRINTER_CHANGE_ADD_PRINTER    0x001
#define PRINTER_CHANGE_DELETE_PRINTER 0x004
#define PRINTER_CHANGE_ADD_JOB        0x100
#define PRINTER_CHANGE_DELETE_JOB     0x400
#define NAME_MAX_LEN 256
#define MAX_ENTRIES  256

typedef struct
{
    char *pServerName, *pPrinterName, *pShareName, *pPortName, *pDriverName, *pComment, *pLocation;
    void *pDevMode;
    char *pSepFile, *pPrintProcessor, *pDatatype, *pParameters;
    void *pSecurityDescriptor;
    DWORD Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status, cJobs, AveragePPM;
} PRINTER_INFO_2;

typedef struct
{
    DWORD cVersion;
    char *pName, *pEnvironment, *pDriverPath, *pDataFile, *pConfigFile;
} DRIVER_INFO_2;

typedef struct
{
    DWORD JobId;
    char *pPrinterName, *pMachineName, *pUserName, *pDocument, *pDatatype, *pStatus;
    DWORD Status, Priority, Position, TotalPages, PagesPrinted;
    uint16_t Submitted[8];
} JOB_INFO_1;

typedef struct
{
    uint16_t Type, Field;
    DWORD Reserved, Id;
    union { DWORD adwData[2]; struct { DWORD cbBuf; void *pBuf; } Data; } NotifyData;
} PRINTER_NOTIFY_INFO_DATA;

typedef struct
{
    DWORD Version, Flags, Count;
    PRINTER_NOTIFY_INFO_DATA aData[2];
} PRINTER_NOTIFY_INFO;

/* A printer (name) or job (file name) seen in the folder */
typedef struct
{
    char szName[NAME_MAX_LEN];
    char szDriver[NAME_MAX_LEN];
} Entry;

/* A change waiting for FindNext */
typedef struct Change
{
    struct Change *pNext;
    DWORD dwChange;
    Entry entry;
} Change;

/* A change notification handle: a printer's jobs, or the server's printers when szPrinter is "" */
typedef struct Notify
{
    struct Notify *pNext;
    char szPrinter[NAME_MAX_LEN];
    int bOptions;
    int bClosed;
    uint32_t hEvent;
    void *pHandle;
    int nSeen;
    Entry aSeen[MAX_ENTRIES];
    Change *pChanges;
} Notify;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static Notify *g_pNotifyList = NULL;
static pthread_once_t g_once = PTHREAD_ONCE_INIT;
static MonoMethod *g_pSet, *g_pReset;

static const char *SpoolDir(void)
{
    const char *pDir = getenv("SPOOLER_DIR");
    return pDir ? pDir : "spooler";
}

/* Reads up to three lines of a file; a file caught empty while being rewritten is read again */
static int ReadLines(const char *pPath, char aszLine[3][NAME_MAX_LEN])
{
    char szText[3 * NAME_MAX_LEN] = "";
    int nTry, nLine = 0;
    for (nTry = 0; nTry < 20 && 0 == szText[0]; nTry++)
    {
        FILE *pFile = fopen(pPath, "r");
        if (NULL == pFile)
        {
            return -1;
        }
        szText[fread(szText, 1, sizeof(szText) - 1, pFile)] = 0;
        fclose(pFile);
        if (0 == szText[0])
        {
            usleep(1000);
        }
    }
    memset(aszLine, 0, 3 * NAME_MAX_LEN);
    for (char *pLine = szText, *pEnd; nLine < 3 && *pLine; nLine++, pLine = pEnd + 1)
    {
        pEnd = strchr(pLine, '\n');
        if (NULL == pEnd)
        {
            pEnd = pLine + strlen(pLine) - 1;
        }
        else
        {
            *pEnd = 0;
        }
        snprintf(aszLine[nLine], NAME_MAX_LEN, "%s", pLine);
    }
    return nLine;
}

/* The printer's driver name into szDriver; false when the printer does not exist */
static int ReadDriver(const char *pPrinter, char *szDriver)
{
    char szPath[1024];
    char aszLine[3][NAME_MAX_LEN];
    snprintf(szPath, sizeof(szPath), "%s/%s/driver", SpoolDir(), pPrinter);
    if (ReadLines(szPath, aszLine) < 1 || 0 == aszLine[0][0])
    {
        return 0;
    }
    strcpy(szDriver, aszLine[0]);
    return 1;
}

static int CompareEntries(const void *p1, const void *p2)
{
    return atoi(((const Entry *)p1)->szName) - atoi(((const Entry *)p2)->szName);
}

/* The printers of the folder (pPrinter NULL or ""), or the printer's jobs in job order */
static int ListEntries(const char *pPrinter, Entry *aEntry)
{
    char szPath[1024];
    int nCount = 0;
    int bJobs = (NULL != pPrinter && 0 != pPrinter[0]);
    struct dirent *pDirent;
    if (bJobs)
    {
        snprintf(szPath, sizeof(szPath), "%s/%s/jobs", SpoolDir(), pPrinter);
    }
    else
    {
        snprintf(szPath, sizeof(szPath), "%s", SpoolDir());
    }
    DIR *pDir = opendir(szPath);
    if (NULL == pDir)
    {
        return 0;
    }
    while (nCount < MAX_ENTRIES && NULL != (pDirent = readdir(pDir)))
    {
        if ('.' == pDirent->d_name[0] || strlen(pDirent->d_name) >= NAME_MAX_LEN)
        {
            continue;
        }
        strcpy(aEntry[nCount].szName, pDirent->d_name);
        aEntry[nCount].szDriver[0] = 0;
        if (bJobs || ReadDriver(pDirent->d_name, aEntry[nCount].szDriver))
        {
            nCount++;
        }
    }
    closedir(pDir);
    if (bJobs)
    {
        qsort(aEntry, nCount, sizeof(Entry), CompareEntries);
    }
    return nCount;
}

/* Copies a string to the end part of a caller's buffer */
static char *PutString(char **ppStrings, const char *pText)
{
    char *pString = *ppStrings;
    strcpy(pString, pText);
    *ppStrings += strlen(pText) + 1;
    return pString;
}

BOOL EnumPrinters(DWORD Flags, char *Name, DWORD Level, uint8_t *pPrinterEnum, DWORD cbBuf,
                  DWORD *pcbNeeded, DWORD *pcReturned)
{
    static Entry aEntry[MAX_ENTRIES];
    pthread_mutex_lock(&g_lock);
    int nCount = ListEntries(NULL, aEntry);
    DWORD dwNeeded = nCount * sizeof(PRINTER_INFO_2);
    for (int n = 0; n < nCount; n++)
    {
        dwNeeded += strlen(aEntry[n].szName) + strlen(aEntry[n].szDriver) + 2;
    }
    *pcbNeeded = dwNeeded;
    *pcReturned = 0;
    if (cbBuf < dwNeeded)
    {
        pthread_mutex_unlock(&g_lock);
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    char *pStrings = (char *)pPrinterEnum + nCount * sizeof(PRINTER_INFO_2);
    for (int n = 0; n < nCount; n++)
    {
        PRINTER_INFO_2 *pInfo = (PRINTER_INFO_2 *)pPrinterEnum + n;
        memset(pInfo, 0, sizeof(PRINTER_INFO_2));
        pInfo->pPrinterName = PutString(&pStrings, aEntry[n].szName);
        pInfo->pDriverName = PutString(&pStrings, aEntry[n].szDriver);
    }
    *pcReturned = nCount;
    pthread_mutex_unlock(&g_lock);
    return 1;
}

/* A printer handle holds the printer's name; NULL opens the print server ("") */
BOOL OpenPrinter(const char *pPrinterName, char **phPrinter, void *pDefault)
{
    char szDriver[NAME_MAX_LEN];
    *phPrinter = NULL;
    if (NULL != pPrinterName && !ReadDriver(pPrinterName, szDriver))
    {
        errno = ERROR_INVALID_PRINTER_NAME;
        return 0;
    }
    *phPrinter = strdup(pPrinterName ? pPrinterName : "");
    return 1;
}

BOOL OpenPrinterA(const char *pPrinterName, char **phPrinter, void *pDefault)
{
    return OpenPrinter(pPrinterName, phPrinter, pDefault);
}

BOOL ClosePrinter(char *hPrinter)
{
    free(hPrinter);
    return 1;
}

BOOL GetPrinterDriver(char *hPrinter, char *pEnvironment, DWORD Level, uint8_t *pDriverInfo, DWORD cbBuf,
                      DWORD *pcbNeeded)
{
    char szDriver[NAME_MAX_LEN];
    if (!ReadDriver(hPrinter, szDriver))
    {
        errno = ERROR_INVALID_PRINTER_NAME;
        return 0;
    }
    *pcbNeeded = sizeof(DRIVER_INFO_2) + strlen(szDriver) + 1;
    if (cbBuf < *pcbNeeded)
    {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    DRIVER_INFO_2 *pInfo = (DRIVER_INFO_2 *)pDriverInfo;
    char *pStrings = (char *)(pInfo + 1);
    memset(pInfo, 0, sizeof(DRIVER_INFO_2));
    pInfo->cVersion = 3;
    pInfo->pName = PutString(&pStrings, szDriver);
    return 1;
}

BOOL EnumJobs(char *hPrinter, DWORD FirstJob, DWORD NoJobs, DWORD Level, uint8_t *pJob, DWORD cbBuf,
              DWORD *pcbNeeded, DWORD *pcReturned)
{
    char szDriver[NAME_MAX_LEN];
    char szPath[1024];
    static Entry aEntry[MAX_ENTRIES];
    static char aaszLine[MAX_ENTRIES][3][NAME_MAX_LEN];
    if (!ReadDriver(hPrinter, szDriver))
    {
        errno = ERROR_INVALID_PRINTER_NAME;
        return 0;
    }
    pthread_mutex_lock(&g_lock);
    int nCount = 0;
    int nEntries = ListEntries(hPrinter, aEntry);
    DWORD dwNeeded = 0;
    for (int n = FirstJob; n < nEntries && nCount < (int64_t)NoJobs; n++)
    {
        snprintf(szPath, sizeof(szPath), "%s/%s/jobs/%s", SpoolDir(), hPrinter, aEntry[n].szName);
        if (ReadLines(szPath, aaszLine[nCount]) >= 0)
        {
            strcpy(aEntry[nCount].szName, aEntry[n].szName);
            dwNeeded += sizeof(JOB_INFO_1) + strlen(hPrinter) + strlen(aaszLine[nCount][0]) + strlen(aaszLine[nCount][1]) + 3;
            nCount++;
        }
    }
    *pcbNeeded = dwNeeded;
    *pcReturned = 0;
    if (cbBuf < dwNeeded)
    {
        pthread_mutex_unlock(&g_lock);
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    char *pStrings = (char *)pJob + nCount * sizeof(JOB_INFO_1);
    for (int n = 0; n < nCount; n++)
    {
        JOB_INFO_1 *pInfo = (JOB_INFO_1 *)pJob + n;
        memset(pInfo, 0, sizeof(JOB_INFO_1));
        pInfo->JobId = atoi(aEntry[n].szName);
        pInfo->pPrinterName = PutString(&pStrings, hPrinter);
        pInfo->pUserName = PutString(&pStrings, aaszLine[n][0]);
        pInfo->pDocument = PutString(&pStrings, aaszLine[n][1]);
        pInfo->Status = strtoul(aaszLine[n][2], NULL, 10);
        pInfo->Position = n + 1;
    }
    *pcReturned = nCount;
    pthread_mutex_unlock(&g_lock);
    return 1;
}

/* EventWaitHandle's Set and Reset */
static void FindMethods(void)
{
    MonoClass *pEvent = mono_class_from_name(mono_get_corlib(), "System.Threading", "EventWaitHandle");
    g_pReset = mono_class_get_method_from_name(pEvent, "Reset", 0);
    g_pSet = mono_class_get_method_from_name(pEvent, "Set", 0);
}

/* Calls Set or Reset on the handle's ManualResetEvent */
static void Signal(Notify *pNotify, MonoMethod *pMethod)
{
    mono_runtime_invoke(pMethod, mono_gchandle_get_target(pNotify->hEvent), NULL, NULL);
}

/* Queues the changes between the entries last seen and now; called under g_lock */
static void Scan(Notify *pNotify)
{
    static Entry aEntry[MAX_ENTRIES];
    int nCount = ListEntries(pNotify->szPrinter, aEntry);
    Change **ppLast = &pNotify->pChanges;
    while (*ppLast)
    {
        ppLast = &(*ppLast)->pNext;
    }
    for (int nPass = 0; nPass < 2; nPass++)
    {
        Entry *aFrom = nPass ? pNotify->aSeen : aEntry, *aIn = nPass ? aEntry : pNotify->aSeen;
        int nFrom = nPass ? pNotify->nSeen : nCount, nIn = nPass ? nCount : pNotify->nSeen, nIndex;
        for (int n = 0; n < nFrom; n++)
        {
            for (nIndex = 0; nIndex < nIn && strcmp(aFrom[n].szName, aIn[nIndex].szName); nIndex++)
            {
            }
            if (nIndex == nIn)
            {
                Change *pChange = calloc(1, sizeof(Change));
                pChange->entry = aFrom[n];
                if (pNotify->szPrinter[0])
                {
                    pChange->dwChange = nPass ? PRINTER_CHANGE_DELETE_JOB : PRINTER_CHANGE_ADD_JOB;
                }
                else
                {
                    pChange->dwChange = nPass ? PRINTER_CHANGE_DELETE_PRINTER : PRINTER_CHANGE_ADD_PRINTER;
                }
                *ppLast = pChange;
                ppLast = &pChange->pNext;
            }
        }
    }
    memcpy(pNotify->aSeen, aEntry, nCount * sizeof(Entry));
    pNotify->nSeen = nCount;
}

/* Scans for the handle until it is closed, then frees it; attached to Mono only to call it, since
   an attached thread would keep the program from ending */
static void *ScanThread(void *pArg)
{
    Notify *pNotify = pArg;
    pthread_mutex_lock(&g_lock);
    while (!pNotify->bClosed)
    {
        Scan(pNotify);
        if (pNotify->pChanges)
        {
            MonoThread *pThread = mono_thread_attach(mono_get_root_domain());
            Signal(pNotify, g_pSet);
            mono_thread_detach(pThread);
        }
        pthread_mutex_unlock(&g_lock);
        usleep(200000);
        pthread_mutex_lock(&g_lock);
    }
    pthread_mutex_unlock(&g_lock);
    while (pNotify->pChanges)
    {
        Change *pChange = pNotify->pChanges;
        pNotify->pChanges = pChange->pNext;
        free(pChange);
    }
    MonoThread *pThread = mono_thread_attach(mono_get_root_domain());
    mono_gchandle_free(pNotify->hEvent);
    mono_thread_detach(pThread);
    free(pNotify);
    return NULL;
}

/* The list link to the open handle with that event handle, which is NULL when none has it;
   called under g_lock */
static Notify **FindNotify(void *hChange)
{
    Notify **ppNotify = &g_pNotifyList;
    while (*ppNotify && (*ppNotify)->pHandle != hChange)
    {
        ppNotify = &(*ppNotify)->pNext;
    }
    return ppNotify;
}

void *FindFirstPrinterChangeNotification(char *hPrinter, DWORD fdwFilter, DWORD fdwOptions, void *pPrinterNotifyOptions)
{
    pthread_t thread;
    MonoBoolean bFalse = 0;
    void *apArgs[] = { &bFalse };
    pthread_once(&g_once, FindMethods);
    MonoClass *pClass = mono_class_from_name(mono_get_corlib(), "System.Threading", "ManualResetEvent");
    MonoObject *pEvent = mono_object_new(mono_domain_get(), pClass);
    mono_runtime_invoke(mono_class_get_method_from_name(pClass, ".ctor", 1), pEvent, apArgs, NULL);
    MonoClass *pWaitHandle = mono_class_from_name(mono_get_corlib(), "System.Threading", "WaitHandle");
    MonoObject *pHandle = mono_runtime_invoke(mono_class_get_method_from_name(pWaitHandle, "get_Handle", 0), pEvent, NULL, NULL);

    Notify *pNotify = calloc(1, sizeof(Notify));
    strcpy(pNotify->szPrinter, hPrinter);
    pNotify->bOptions = (NULL != pPrinterNotifyOptions);
    pNotify->hEvent = mono_gchandle_new(pEvent, 0);
    pNotify->pHandle = *(void **)mono_object_unbox(pHandle);
    pthread_mutex_lock(&g_lock);
    pNotify->nSeen = ListEntries(hPrinter, pNotify->aSeen);
    pNotify->pNext = g_pNotifyList;
    g_pNotifyList = pNotify;
    pthread_mutex_unlock(&g_lock);
    pthread_create(&thread, NULL, ScanThread, pNotify);
    pthread_detach(thread);
    return pNotify->pHandle;
}

/* Returns the next change (0 when none) and resets the handle once none is left */
BOOL FindNextPrinterChangeNotification(void *hChange, DWORD *pdwChange, void *pPrinterNotifyOptions,
                                       PRINTER_NOTIFY_INFO **ppPrinterNotifyInfo)
{
    *pdwChange = 0;
    *ppPrinterNotifyInfo = NULL;
    pthread_mutex_lock(&g_lock);
    Notify *pNotify = *FindNotify(hChange);
    if (NULL == pNotify)
    {
        pthread_mutex_unlock(&g_lock);
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    Change *pChange = pNotify->pChanges;
    if (pChange)
    {
        pNotify->pChanges = pChange->pNext;
        *pdwChange = pChange->dwChange;
        if (pNotify->bOptions)
        {
            PRINTER_NOTIFY_INFO *pInfo = calloc(1, sizeof(PRINTER_NOTIFY_INFO) + 2 * NAME_MAX_LEN);
            char *pStrings = (char *)(pInfo + 1);
            pInfo->Version = 2;
            pInfo->Count = 2;
            pInfo->aData[0].Field = 1;  /* PRINTER_NOTIFY_FIELD_PRINTER_NAME */
            pInfo->aData[0].NotifyData.Data.pBuf = PutString(&pStrings, pChange->entry.szName);
            pInfo->aData[1].Field = 4;  /* PRINTER_NOTIFY_FIELD_DRIVER_NAME */
            pInfo->aData[1].NotifyData.Data.pBuf = PutString(&pStrings, pChange->entry.szDriver);
            for (int n = 0; n < 2; n++)
            {
                pInfo->aData[n].NotifyData.Data.cbBuf = strlen(pInfo->aData[n].NotifyData.Data.pBuf) + 1;
            }
            *ppPrinterNotifyInfo = pInfo;
        }
        free(pChange);
    }
    if (NULL == pNotify->pChanges)
    {
        Signal(pNotify, g_pReset);
    }
    pthread_mutex_unlock(&g_lock);
    return 1;
}

/* Closes the handle and wakes its waiter, whose FindNext then fails */
BOOL FindClosePrinterChangeNotification(void *hChange)
{
    pthread_mutex_lock(&g_lock);
    Notify **ppNotify = FindNotify(hChange);
    Notify *pNotify = *ppNotify;
    if (NULL == pNotify)
    {
        pthread_mutex_unlock(&g_lock);
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    *ppNotify = pNotify->pNext;
    pNotify->bClosed = 1;
    Signal(pNotify, g_pSet);
    pthread_mutex_unlock(&g_lock);
    return 1;
}

BOOL FreePrinterNotifyInfo(PRINTER_NOTIFY_INFO *pPrinterNotifyInfo)
{
    free(pPrinterNotifyInfo);
    return 1;
}
