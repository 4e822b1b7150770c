/* Stand-in for the macOS native plug-in FileSystem (FilesystemUtils' DllImport "FileSystem"): the space available to the
   user on the disk of the home folder, as the plug-in reports it; -1 when it cannot be read. */
#include <stdint.h>
#include <stdlib.h>
#include <sys/statvfs.h>

int64_t _getAvailableDiskSpace(void)
{
    const char *home = getenv("HOME");
    struct statvfs fs;
    if (statvfs(home != NULL ? home : "/", &fs) != 0)
        return -1;
    return (int64_t)fs.f_bavail * (int64_t)fs.f_frsize;
}
