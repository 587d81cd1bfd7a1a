/* Stand-in for Windows' crypt32.dll under Mono (Teil von libcrypt32.so): die Sperrprüfung der
 * Vertrauensprüfung, CertVerifyRevocation. Hier liegen keine Sperrlisten oder OCSP-Antworten im
 * Zwischenspeicher, und das Netz ist nicht erreichbar: ein Zertifikat, das eine Sperrliste
 * (CRL Distribution Points) oder einen OCSP-Dienst nennt, ergibt CRYPT_E_REVOCATION_OFFLINE, eines
 * ohne beides CRYPT_E_NO_REVOCATION_CHECK – wie Windows ohne Sperrquelle. Eine Sperrliste wird nie
 * zurückgegeben; CertFreeCRLContext hat daher nichts freizugeben. Fehlercodes gehen wie in
 * crypt32.c auch als errno hinaus (Mono liest ihn bei SetLastError=true). */
#include <errno.h>
#include <stdint.h>
#include <openssl/x509.h>
#include <openssl/x509v3.h>
#include "crypt32.h"

#define CRYPT_E_NO_REVOCATION_CHECK 0x80092012u
#define CRYPT_E_REVOCATION_OFFLINE 0x80092013u
#define E_INVALIDARG 0x80070057u

typedef struct
{
	uint32_t cbSize, dwIndex, dwError, dwReason;
	int32_t fHasFreshnessTime;
	uint32_t dwFreshnessTime;
} CERT_REVOCATION_STATUS;

/* Nennt das Zertifikat eine Sperrquelle: Sperrliste oder OCSP-Dienst? */
static int HatSperrquelle(const CERT_CONTEXT *k)
{
	const unsigned char *p = k->pbCertEncoded;
	X509 *x = k->pbCertEncoded ? d2i_X509(NULL, &p, k->cbCertEncoded) : NULL;
	if (!x) return 0;
	STACK_OF(DIST_POINT) *cdp = X509_get_ext_d2i(x, NID_crl_distribution_points, NULL, NULL);
	AUTHORITY_INFO_ACCESS *aia = X509_get_ext_d2i(x, NID_info_access, NULL, NULL);
	int ja = cdp && sk_DIST_POINT_num(cdp) > 0;
	for (int i = 0; aia && i < sk_ACCESS_DESCRIPTION_num(aia); i++)
		if (OBJ_obj2nid(sk_ACCESS_DESCRIPTION_value(aia, i)->method) == NID_ad_OCSP) ja = 1;
	sk_DIST_POINT_pop_free(cdp, DIST_POINT_free);
	AUTHORITY_INFO_ACCESS_free(aia);
	X509_free(x);
	return ja;
}

int32_t CertVerifyRevocation(uint32_t kodierung, uint32_t art, uint32_t anzahl, void **kontexte,
	uint32_t flags, void *para, CERT_REVOCATION_STATUS *status)
{
	(void)kodierung; (void)flags; (void)para;
	if (!status || status->cbSize < 12 || art != 1 || (anzahl && !kontexte)) { errno = (int)E_INVALIDARG; return 0; }
	status->dwIndex = 0;
	status->dwReason = 0;
	status->dwError = 0;
	if (anzahl == 0) return 1;
	/* Schon das erste Zertifikat bleibt ungeprüft; dwIndex nennt es. */
	status->dwError = HatSperrquelle(kontexte[0]) ? CRYPT_E_REVOCATION_OFFLINE : CRYPT_E_NO_REVOCATION_CHECK;
	errno = (int)status->dwError;
	return 0;
}

int32_t CertFreeCRLContext(void *sperrliste)
{
	(void)sperrliste;
	return 1;
}
