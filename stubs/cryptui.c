/* Stand-in for Windows' cryptui.dll under Mono: CryptUIDlgViewCertificate zeigt keinen Dialog,
 * sondern schreibt eine Zeile auf die Standardfehlerausgabe, mit dem Antragsteller des
 * Zertifikats (aus dessen Kodierung, gelesen mit OpenSSL) und der Zahl der Kettenzertifikate in
 * den übergebenen Speichern (HCERTSTORE aus libcrypt32, Aufbau in crypt32.h), und meldet Erfolg. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <openssl/bio.h>
#include <openssl/x509.h>
#include "crypt32.h"

#define E_INVALIDARG		0x80070057u
#define CRYPT_E_ASN1_BADTAG	0x8009310Bu

/* CRYPTUI_VIEWCERTIFICATE_STRUCTW wie in cryptuiapi.h */
typedef struct
{
	uint32_t dwSize;
	void *hwndParent;
	uint32_t dwFlags;
	const uint16_t *szTitle;
	const CERT_CONTEXT *pCertContext;
	const char **rgszPurposes;
	uint32_t cPurposes;
	const void *pCryptProviderData;
	int fpCryptProviderDataTrustedUsage;
	uint32_t idxSigner;
	uint32_t idxCert;
	int fCounterSigner;
	uint32_t idxCounterSigner;
	uint32_t cStores;
	Speicher **rghStores;
	uint32_t cPropSheetPages;
	const void *rgPropSheetPages;
	uint32_t nStartPage;
} CRYPTUI_VIEWCERTIFICATE_STRUCTW;

int CryptUIDlgViewCertificate(const CRYPTUI_VIEWCERTIFICATE_STRUCTW *info, int *geaendert)
{
	if (geaendert) *geaendert = 0;
	if (!info || info->dwSize != sizeof *info || !info->pCertContext)
	{
		errno = (int)E_INVALIDARG;
		return 0;
	}
	const unsigned char *p = info->pCertContext->pbCertEncoded;
	X509 *x = p ? d2i_X509(NULL, &p, info->pCertContext->cbCertEncoded) : NULL;
	if (!x)
	{
		errno = (int)CRYPT_E_ASN1_BADTAG;
		return 0;
	}
	/* Antragsteller wie .NET ihn schreibt ("CN=…, O=…, C=…"), Umlaute als UTF-8, Steuerzeichen
	 * maskiert: so bleibt es eine Zeile. */
	BIO *b = BIO_new(BIO_s_mem());
	X509_NAME_print_ex(b, X509_get_subject_name(x), 0,
		(XN_FLAG_RFC2253 & ~XN_FLAG_SEP_MASK & ~ASN1_STRFLGS_ESC_MSB) | XN_FLAG_SEP_CPLUS_SPC);
	char *text = NULL;
	long n = BIO_get_mem_data(b, &text);
	uint32_t kette = 0;
	for (uint32_t i = 0; info->rghStores && i < info->cStores; i++)
		if (info->rghStores[i]) kette += info->rghStores[i]->anzahl;
	fprintf(stderr, "CryptUIDlgViewCertificate: Zertifikat \"%.*s\", %u Kettenzertifikate\n",
		(int)n, text ? text : "", kette);
	fflush(stderr);
	BIO_free(b);
	X509_free(x);
	return 1;
}
