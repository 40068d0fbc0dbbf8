/* Stand-in for the three kernel32 calls of FileTimeUpdater (CreateFile, SetFileTime,
   CloseHandle) on a machine without Windows. Reached through the dllmap in TccCE.dll.config. */
#include <fcntl.h>
#include <stdint.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define GENERIC_WRITE 0x40000000u

int CreateFile(const char *fileName, uint32_t desiredAccess, uint32_t shareMode, int securityAttributes,
               uint32_t creationDisposition, uint32_t flagsAndAttributes, int templateFile)
{
    (void)shareMode; (void)securityAttributes; (void)creationDisposition; (void)flagsAndAttributes; (void)templateFile;
    return open(fileName, (desiredAccess & GENERIC_WRITE) ? O_WRONLY : O_RDONLY);
}

/* A FILETIME counts 100 ns steps since 1601-01-01 UTC, stored as 8 little-endian bytes. */
static struct timespec to_timespec(const unsigned char *fileTime)
{
    struct timespec ts;
    int64_t ticks;
    if (fileTime == NULL) {
        ts.tv_sec = 0;
        ts.tv_nsec = UTIME_OMIT;
        return ts;
    }
    memcpy(&ticks, fileTime, sizeof ticks);
    ticks -= 116444736000000000LL;
    ts.tv_sec = ticks / 10000000LL;
    ts.tv_nsec = (ticks % 10000000LL) * 100;
    if (ts.tv_nsec < 0) {
        ts.tv_sec -= 1;
        ts.tv_nsec += 1000000000L;
    }
    return ts;
}

int SetFileTime(intptr_t handle, const unsigned char *creationTime, const unsigned char *lastAccessTime,
                const unsigned char *lastWriteTime)
{
    struct timespec times[2];
    (void)creationTime; /* this file system keeps no settable creation time */
    times[0] = to_timespec(lastAccessTime);
    times[1] = to_timespec(lastWriteTime);
    return futimens((int)handle, times) == 0;
}

int CloseHandle(intptr_t handle)
{
    return close((int)handle) == 0;
}
