/* Stand-in for Windows' kernel32.dll under Mono (erreicht über die dllmap in FileTorravo.exe.config,
 * weil Mono kernel32 sonst selbst abbildet): nur LocalFree (Blöcke aus CryptDecodeObjectEx, die
 * dessen Ersatz mit malloc anlegt), CreateFileW für "Pfad:Strom" (dieses Dateisystem kennt keine
 * alternativen Datenströme) und GetFileInformationByHandle, gelesen mit fstat aus dem fd, den Monos
 * SafeFileHandle hält. */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

#define UNGUELTIG ((void *)(intptr_t)-1)	/* INVALID_HANDLE_VALUE */
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_NOT_SUPPORTED 50
#define FILE_ATTRIBUTE_READONLY 0x01
#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define FILE_ATTRIBUTE_NORMAL 0x80

typedef struct { uint32_t dwLowDateTime, dwHighDateTime; } FILETIME;

typedef struct
{
	uint32_t dwFileAttributes;
	FILETIME ftCreationTime, ftLastAccessTime, ftLastWriteTime;
	uint32_t dwVolumeSerialNumber, nFileSizeHigh, nFileSizeLow, nNumberOfLinks, nFileIndexHigh, nFileIndexLow;
} BY_HANDLE_FILE_INFORMATION;

void *LocalFree(void *h)
{
	free(h);
	return NULL;
}

/* Mono liest bei SetLastError=true unter Unix errno als letzten Fehler; ENOENT ist wie
 * ERROR_FILE_NOT_FOUND die 2. Ein Name mit Stromteil (Doppelpunkt im letzten Glied) findet nie
 * etwas; einen Griff für eine gewöhnliche Datei nähme Mono ohnehin nicht an. */
void *CreateFileW(const uint16_t *name, uint32_t zugriff, uint32_t freigabe, void *sicherheit,
	uint32_t anlegen, uint32_t flags, void *vorlage)
{
	int strom = 0;
	(void)zugriff; (void)freigabe; (void)sicherheit; (void)anlegen; (void)flags; (void)vorlage;
	for (const uint16_t *z = name; z && *z; z++)
	{
		if (*z == '/' || *z == '\\') strom = 0;
		else if (*z == ':') strom = 1;
	}
	errno = strom ? ERROR_FILE_NOT_FOUND : ERROR_NOT_SUPPORTED;
	return UNGUELTIG;
}

/* Sekunden und Nanosekunden seit 1970 als 100-ns-Schritte seit 1601 */
static FILETIME Zeit(struct timespec t)
{
	uint64_t w = ((uint64_t)t.tv_sec + 11644473600ULL) * 10000000ULL + (uint64_t)t.tv_nsec / 100;
	FILETIME f = { (uint32_t)w, (uint32_t)(w >> 32) };
	return f;
}

/* Der Griff ist unter Mono der POSIX-fd. Dateikennung = Gerät (Datenträger) + Inode (Index). */
int GetFileInformationByHandle(void *griff, BY_HANDLE_FILE_INFORMATION *info)
{
	struct stat s;
	if (!info || fstat((int)(intptr_t)griff, &s) != 0) return 0;	/* errno bleibt stehen */
	memset(info, 0, sizeof *info);
	info->dwFileAttributes = S_ISDIR(s.st_mode) ? FILE_ATTRIBUTE_DIRECTORY : 0;
	if (!(s.st_mode & 0222)) info->dwFileAttributes |= FILE_ATTRIBUTE_READONLY;
	if (!info->dwFileAttributes) info->dwFileAttributes = FILE_ATTRIBUTE_NORMAL;
	/* Eine Geburtszeit kennt stat nicht: die frühere von Änderung und Statusänderung */
	info->ftCreationTime = Zeit(s.st_ctim.tv_sec < s.st_mtim.tv_sec ? s.st_ctim : s.st_mtim);
	info->ftLastAccessTime = Zeit(s.st_atim);
	info->ftLastWriteTime = Zeit(s.st_mtim);
	uint64_t geraet = (uint64_t)s.st_dev, index = (uint64_t)s.st_ino, laenge = (uint64_t)s.st_size;
	info->dwVolumeSerialNumber = (uint32_t)(geraet ^ (geraet >> 32));
	info->nFileSizeHigh = (uint32_t)(laenge >> 32);
	info->nFileSizeLow = (uint32_t)laenge;
	info->nNumberOfLinks = (uint32_t)s.st_nlink;
	info->nFileIndexHigh = (uint32_t)(index >> 32);
	info->nFileIndexLow = (uint32_t)index;
	return 1;
}
