/* Gemeinsame Typen der Stand-ins für Windows' crypt32.dll (libcrypt32.so) und cryptui.dll
 * (libcryptui.so) unter Mono: CERT_CONTEXT im Layout von wincrypt.h (64 Bit, DWORD = uint32_t)
 * und der Speicher, auf den ein HCERTSTORE aus libcrypt32 zeigt. */
#ifndef CRYPT32_H
#define CRYPT32_H

#include <stdint.h>

typedef struct
{
	uint32_t dwCertEncodingType;
	unsigned char *pbCertEncoded;
	uint32_t cbCertEncoded;
	void *pCertInfo;		/* hier immer NULL: kein CERT_INFO */
	void *hCertStore;
} CERT_CONTEXT;

/* Ein Zertifikatsspeicher im Hauptspeicher (CERT_STORE_PROV_MEMORY); er besitzt seine Kontexte. */
typedef struct
{
	uint32_t anzahl;
	uint32_t platz;
	CERT_CONTEXT **zertifikate;
} Speicher;

#endif
