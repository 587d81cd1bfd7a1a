/* Stand-in for Windows' crypt32.dll under Mono (Teil von libcrypt32.so): die Sperrprüfung der
 * Vertrauensprüfung, CertVerifyRevocation, über Sperrlisten (CRL Distribution Points mit
 * http-Adresse) mit OpenSSL. Online holt sie die Sperrliste (DER oder PEM) und legt sie, wie Windows,
 * in einem Zwischenspeicher ab (Cache-Ordner des Benutzers, libcrypt32/); ohne Netz
 * (CERT_VERIFY_CACHE_ONLY_BASED_REVOCATION) antwortet sie aus einer dort liegenden Sperrliste, die
 * noch nicht über NextUpdate hinaus ist. Die Liste muss vom Aussteller (pIssuerCert) signiert sein.
 * Gesperrt ist eine Seriennummer, die darin mit einem Widerrufsdatum nicht nach pftTimeToUse steht.
 * Ohne brauchbare Liste: CRYPT_E_REVOCATION_OFFLINE; ein Zertifikat ohne Sperrquelle ergibt
 * CRYPT_E_NO_REVOCATION_CHECK. OCSP fragt der Stand-in nicht. Die Sperrliste geht über
 * para->pCrlInfo hinaus (CRL_CONTEXT, CRL_INFO bis NextUpdate, CRL_ENTRY bis RevocationDate) und
 * wird mit CertFreeCRLContext frei. Fehlercodes gehen wie in crypt32.c auch als errno hinaus (Mono
 * liest ihn bei SetLastError=true). */
#include <errno.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include <openssl/evp.h>
#include <openssl/http.h>
#include <openssl/pem.h>
#include <openssl/x509.h>
#include <openssl/x509v3.h>
#include "crypt32.h"

#define CRYPT_E_REVOKED 0x80092010u
#define CRYPT_E_NO_REVOCATION_CHECK 0x80092012u
#define CRYPT_E_REVOCATION_OFFLINE 0x80092013u
#define E_INVALIDARG 0x80070057u
#define CERT_VERIFY_CACHE_ONLY_BASED_REVOCATION 2u
#define X509_ASN_ENCODING 1u
/* Windows wartet ohne Angabe 15 s auf eine Adresse. */
#define STANDARD_WARTEZEIT 15000u
#define HOECHSTENS (16u << 20)

typedef struct { uint32_t nieder, hoch; } FILETIME_;

typedef struct
{
	uint32_t cbSize, dwIndex, dwError, dwReason;
	int32_t fHasFreshnessTime;
	uint32_t dwFreshnessTime;
} CERT_REVOCATION_STATUS;

typedef struct
{
	uint32_t dwCertEncodingType;
	unsigned char *pbCrlEncoded;
	uint32_t cbCrlEncoded;
	void *pCrlInfo;
	void *hCertStore;
} CRL_CONTEXT;

typedef struct
{
	uint32_t dwVersion;
	char *pszObjId;
	uint32_t cbParameter;
	unsigned char *pbParameter;
	uint32_t cbIssuer;
	unsigned char *pbIssuer;
	FILETIME_ ThisUpdate, NextUpdate;
} CRL_INFO;

typedef struct
{
	uint32_t cbSerialNumber;
	unsigned char *pbSerialNumber;	/* wie unter Windows: niederwertiges Byte zuerst */
	FILETIME_ RevocationDate;
} CRL_ENTRY;

typedef struct
{
	uint32_t cbSize;
	CRL_CONTEXT *pBaseCrlContext, *pDeltaCrlContext;
	CRL_ENTRY *pCrlEntry;
	int32_t fDeltaCrlEntry;
} CERT_REVOCATION_CRL_INFO;

typedef struct
{
	uint32_t cbSize;
	const CERT_CONTEXT *pIssuerCert;
	uint32_t cCertStore;
	void **rgCertStore;
	void *hCrlStore;
	const FILETIME_ *pftTimeToUse;
	uint32_t dwUrlRetrievalTimeout;
	int32_t fCheckFreshnessTime;
	uint32_t dwFreshnessTime;
	const FILETIME_ *pftCurrentTime;
	CERT_REVOCATION_CRL_INFO *pCrlInfo;
} CERT_REVOCATION_PARA;

/* Was hinter einem herausgegebenen CRL_CONTEXT steht: ein Block, den CertFreeCRLContext freigibt. */
typedef struct
{
	CRL_CONTEXT kontext;
	CRL_INFO info;
	CRL_ENTRY eintrag;
} Sperrliste;

/* Reicht das Feld noch in die Struktur, die der Aufrufer mit cbSize angibt? */
#define HAT(p, feld) ((p) && (p)->cbSize >= offsetof(__typeof__(*(p)), feld) + sizeof((p)->feld))

static X509 *Zertifikat(const CERT_CONTEXT *k)
{
	const unsigned char *p = k ? k->pbCertEncoded : NULL;
	return p ? d2i_X509(NULL, &p, k->cbCertEncoded) : NULL;
}

static FILETIME_ Dateizeit(time_t t)
{
	uint64_t w = ((uint64_t)t + 11644473600u) * 10000000u;
	FILETIME_ f = { (uint32_t)w, (uint32_t)(w >> 32) };
	return f;
}

static FILETIME_ Asn1zeit(const ASN1_TIME *a)
{
	struct tm t;
	FILETIME_ leer = { 0, 0 };
	return a && ASN1_TIME_to_tm(a, &t) ? Dateizeit(timegm(&t)) : leer;
}

/* Der Ordner der zwischengespeicherten Sperrlisten, auf Wunsch angelegt; 0 ohne Cache-Ordner. */
static int Ordner(char *ziel, size_t platz, int anlegen)
{
	const char *c = getenv("XDG_CACHE_HOME"), *h = getenv("HOME");
	int n = c && *c ? snprintf(ziel, platz, "%s", c) : h && *h ? snprintf(ziel, platz, "%s/.cache", h) : -1;
	if (n < 0 || (size_t)n + 12 >= platz) return 0;
	if (anlegen) mkdir(ziel, 0700);
	strcat(ziel, "/libcrypt32");
	return !anlegen || mkdir(ziel, 0700) == 0 || errno == EEXIST;
}

/* Pfad der zwischengespeicherten Liste zu einer Adresse: SHA-256 der Adresse als Name. */
static int Ablage(const char *url, char *ziel, size_t platz, int anlegen)
{
	unsigned char h[32];
	if (!Ordner(ziel, platz, anlegen) || strlen(ziel) + 70 >= platz) return 0;
	EVP_Digest(url, strlen(url), h, NULL, EVP_sha256(), NULL);
	char *p = ziel + strlen(ziel);
	*p++ = '/';
	for (int i = 0; i < 32; i++) p += sprintf(p, "%02x", h[i]);
	strcpy(p, ".crl");
	return 1;
}

/* Die Sperrliste aus DER oder PEM */
static X509_CRL *Lies(const unsigned char *daten, long laenge)
{
	const unsigned char *p = daten;
	X509_CRL *crl = d2i_X509_CRL(NULL, &p, laenge);
	if (crl) return crl;
	BIO *b = BIO_new_mem_buf(daten, (int)laenge);
	crl = b ? PEM_read_bio_X509_CRL(b, NULL, NULL, NULL) : NULL;
	BIO_free(b);
	return crl;
}

/* Nimmt der Server die Verbindung an? Abgewiesen scheitert sie sofort, wie unter Windows; der
 * HTTP-Client von OpenSSL versuchte es bis zum Ende der Wartezeit immer wieder. */
static int Erreichbar(const char *url, time_t ende)
{
	char *host = NULL, *port = NULL;
	int ja = 0;
	BIO *b = OSSL_HTTP_parse_url(url, NULL, NULL, &host, &port, NULL, NULL, NULL, NULL) ? BIO_new_connect(host) : NULL;
	if (b && BIO_set_conn_port(b, port) > 0 && BIO_set_nbio(b, 1) > 0)
		while ((ja = BIO_do_connect(b)) <= 0 && BIO_should_retry(b) && BIO_wait(b, ende, 100) > 0);
	BIO_free_all(b);
	OPENSSL_free(host);
	OPENSSL_free(port);
	return ja > 0;
}

/* Holt die Liste über http; wartezeit in ms. Den Inhalt liest OpenSSL ohne ASN.1-Erwartung nicht
 * selbst: er kommt Stück für Stück aus der nicht blockierenden Verbindung, bis sie endet. */
static X509_CRL *Hole(const char *url, uint32_t wartezeit)
{
	int sekunden = (int)((wartezeit ? wartezeit : STANDARD_WARTEZEIT) + 999) / 1000;
	time_t ende = time(NULL) + sekunden;
	BIO *antwort = !Erreichbar(url, ende) ? NULL : OSSL_HTTP_get(url, NULL, NULL, NULL, NULL, NULL, NULL, 0, NULL, NULL, 0, HOECHSTENS, sekunden);
	if (!antwort) return NULL;
	BIO *speicher = BIO_new(BIO_s_mem());
	char puffer[16384];
	int n, ganz = 0;
	long summe = 0;
	while (speicher && summe <= HOECHSTENS)
	{
		if ((n = BIO_read(antwort, puffer, sizeof puffer)) > 0) { summe += BIO_write(speicher, puffer, n); continue; }
		ganz = n == 0 && !BIO_should_retry(antwort);
		if (ganz || !BIO_should_retry(antwort) || BIO_wait(antwort, ende, 100) <= 0) break;
	}
	BIO_free_all(antwort);
	unsigned char *daten;
	long laenge = speicher && ganz ? BIO_get_mem_data(speicher, &daten) : 0;
	X509_CRL *crl = laenge > 0 ? Lies(daten, laenge) : NULL;
	BIO_free(speicher);
	return crl;
}

static X509_CRL *AusAblage(const char *url)
{
	char pfad[4096];
	if (!Ablage(url, pfad, sizeof pfad, 0)) return NULL;
	FILE *f = fopen(pfad, "rb");
	X509_CRL *crl = f ? d2i_X509_CRL_fp(f, NULL) : NULL;
	if (f) fclose(f);
	return crl;
}

static void InAblage(const char *url, X509_CRL *crl)
{
	char pfad[4096], neu[4200];
	if (!Ablage(url, pfad, sizeof pfad, 1)) return;
	snprintf(neu, sizeof neu, "%s.%d", pfad, (int)getpid());
	FILE *f = fopen(neu, "wb");
	if (!f) return;
	int ok = i2d_X509_CRL_fp(f, crl);
	if (fclose(f) == 0 && ok) rename(neu, pfad);
	else unlink(neu);
}

/* Vom Aussteller signiert und ausgestellt? */
static int Echt(X509_CRL *crl, X509 *aussteller)
{
	EVP_PKEY *s = aussteller ? X509_get0_pubkey(aussteller) : NULL;
	return s && X509_NAME_cmp(X509_CRL_get_issuer(crl), X509_get_subject_name(aussteller)) == 0
		&& X509_CRL_verify(crl, s) == 1;
}

/* Die erste brauchbare Sperrliste der http-Adressen des Zertifikats: online geholt (und abgelegt)
 * oder aus der Ablage, dort nur bis NextUpdate. */
static X509_CRL *Finde(STACK_OF(DIST_POINT) *cdp, X509 *aussteller, int online, uint32_t wartezeit)
{
	for (int i = 0; i < sk_DIST_POINT_num(cdp); i++)
	{
		DIST_POINT_NAME *name = sk_DIST_POINT_value(cdp, i)->distpoint;
		for (int j = 0; name && name->type == 0 && j < sk_GENERAL_NAME_num(name->name.fullname); j++)
		{
			GENERAL_NAME *g = sk_GENERAL_NAME_value(name->name.fullname, j);
			if (g->type != GEN_URI) continue;
			const char *url = (const char *)ASN1_STRING_get0_data(g->d.uniformResourceIdentifier);
			if (strncmp(url, "http://", 7) != 0) continue;
			X509_CRL *crl = online ? Hole(url, wartezeit) : AusAblage(url);
			const ASN1_TIME *bis = crl ? X509_CRL_get0_nextUpdate(crl) : NULL;
			if (crl && Echt(crl, aussteller) && (online || !bis || X509_cmp_time(bis, NULL) > 0))
			{
				if (online) InAblage(url, crl);
				return crl;
			}
			X509_CRL_free(crl);
		}
	}
	return NULL;
}

/* Baut den CRL_CONTEXT; mit widerruf auch den CRL_ENTRY der Seriennummer. */
static Sperrliste *Kontext(X509_CRL *crl, X509_REVOKED *widerruf)
{
	Sperrliste *s = calloc(1, sizeof *s);
	if (!s) return NULL;
	unsigned char *roh = NULL, *aussteller = NULL;
	int n = i2d_X509_CRL(crl, &roh), m = i2d_X509_NAME(X509_CRL_get_issuer(crl), &aussteller);
	s->kontext.dwCertEncodingType = X509_ASN_ENCODING;
	s->kontext.pbCrlEncoded = n > 0 ? roh : NULL;
	s->kontext.cbCrlEncoded = n > 0 ? (uint32_t)n : 0;
	s->kontext.pCrlInfo = &s->info;
	s->info.dwVersion = (uint32_t)X509_CRL_get_version(crl);
	s->info.pbIssuer = m > 0 ? aussteller : NULL;
	s->info.cbIssuer = m > 0 ? (uint32_t)m : 0;
	s->info.ThisUpdate = Asn1zeit(X509_CRL_get0_lastUpdate(crl));
	s->info.NextUpdate = Asn1zeit(X509_CRL_get0_nextUpdate(crl));
	if (widerruf)
	{
		const ASN1_INTEGER *nr = X509_REVOKED_get0_serialNumber(widerruf);
		int l = ASN1_STRING_length(nr);
		const unsigned char *b = ASN1_STRING_get0_data(nr);
		s->eintrag.pbSerialNumber = malloc(l > 0 ? (size_t)l : 1);
		for (int i = 0; s->eintrag.pbSerialNumber && i < l; i++) s->eintrag.pbSerialNumber[i] = b[l - 1 - i];
		s->eintrag.cbSerialNumber = s->eintrag.pbSerialNumber ? (uint32_t)l : 0;
		s->eintrag.RevocationDate = Asn1zeit(X509_REVOKED_get0_revocationDate(widerruf));
	}
	return s;
}

/* Prüft ein Zertifikat gegen seinen Aussteller; 0 oder der Fehlercode, mit Grund und Sperrliste. */
static uint32_t Pruefe(const CERT_CONTEXT *k, const CERT_CONTEXT *von, int online, uint32_t wartezeit,
	time_t zeit, uint32_t *grund, Sperrliste **liste)
{
	X509 *x = Zertifikat(k), *aussteller = Zertifikat(von);
	if (!x) { X509_free(aussteller); return E_INVALIDARG; }
	STACK_OF(DIST_POINT) *cdp = X509_get_ext_d2i(x, NID_crl_distribution_points, NULL, NULL);
	AUTHORITY_INFO_ACCESS *aia = X509_get_ext_d2i(x, NID_info_access, NULL, NULL);
	uint32_t code = CRYPT_E_NO_REVOCATION_CHECK;
	/* Nennt es nur einen OCSP-Dienst, bleibt es ungeprüft, aber nicht unprüfbar. */
	for (int i = 0; aia && i < sk_ACCESS_DESCRIPTION_num(aia); i++)
		if (OBJ_obj2nid(sk_ACCESS_DESCRIPTION_value(aia, i)->method) == NID_ad_OCSP) code = CRYPT_E_REVOCATION_OFFLINE;
	if (cdp && sk_DIST_POINT_num(cdp) > 0)
	{
		code = CRYPT_E_REVOCATION_OFFLINE;
		X509_CRL *crl = Finde(cdp, aussteller, online, wartezeit);
		if (crl)
		{
			X509_REVOKED *w = NULL;
			if (X509_CRL_get0_by_serial(crl, &w, X509_get0_serialNumber(x)) == 1
				&& X509_cmp_time(X509_REVOKED_get0_revocationDate(w), &zeit) < 0)
			{
				code = CRYPT_E_REVOKED;
				ASN1_ENUMERATED *r = X509_REVOKED_get_ext_d2i(w, NID_crl_reason, NULL, NULL);
				*grund = r ? (uint32_t)ASN1_ENUMERATED_get(r) : 0;
				ASN1_ENUMERATED_free(r);
			}
			else code = 0;
			*liste = Kontext(crl, code ? w : NULL);
			X509_CRL_free(crl);
		}
	}
	sk_DIST_POINT_pop_free(cdp, DIST_POINT_free);
	AUTHORITY_INFO_ACCESS_free(aia);
	X509_free(aussteller);
	X509_free(x);
	return code;
}

int32_t CertFreeCRLContext(void *sperrliste)
{
	Sperrliste *s = sperrliste;
	if (!s) return 1;
	OPENSSL_free(s->kontext.pbCrlEncoded);
	OPENSSL_free(s->info.pbIssuer);
	free(s->eintrag.pbSerialNumber);
	free(s);
	return 1;
}

/* Jedes Zertifikat gegen das folgende, das letzte gegen pIssuerCert; das erste ungeprüfte oder
 * gesperrte endet die Prüfung, dwIndex nennt es. */
int32_t CertVerifyRevocation(uint32_t kodierung, uint32_t art, uint32_t anzahl, void **kontexte,
	uint32_t flags, CERT_REVOCATION_PARA *para, CERT_REVOCATION_STATUS *status)
{
	(void)kodierung;
	if (!status || status->cbSize < 12 || art != 1 || (anzahl && !kontexte)) { errno = (int)E_INVALIDARG; return 0; }
	status->dwIndex = 0;
	status->dwReason = 0;
	status->dwError = 0;
	int online = !(flags & CERT_VERIFY_CACHE_ONLY_BASED_REVOCATION);
	uint32_t wartezeit = HAT(para, dwUrlRetrievalTimeout) ? para->dwUrlRetrievalTimeout : 0;
	time_t zeit = time(NULL);
	if (HAT(para, pftTimeToUse) && para->pftTimeToUse)
		zeit = (time_t)((((uint64_t)para->pftTimeToUse->hoch << 32 | para->pftTimeToUse->nieder) / 10000000u) - 11644473600u);
	CERT_REVOCATION_CRL_INFO *aus = HAT(para, pCrlInfo) && HAT(para->pCrlInfo, pCrlEntry) ? para->pCrlInfo : NULL;
	Sperrliste *liste = NULL;
	for (uint32_t i = 0; i < anzahl; i++)
	{
		const CERT_CONTEXT *von = i + 1 < anzahl ? kontexte[i + 1] : HAT(para, pIssuerCert) ? para->pIssuerCert : NULL;
		CertFreeCRLContext(liste);
		liste = NULL;
		uint32_t code = Pruefe(kontexte[i], von, online, wartezeit, zeit, &status->dwReason, &liste);
		if (code)
		{
			status->dwIndex = i;
			status->dwError = code;
			break;
		}
	}
	if (aus)
	{
		aus->pBaseCrlContext = liste ? &liste->kontext : NULL;
		aus->pDeltaCrlContext = NULL;
		aus->pCrlEntry = liste && liste->eintrag.pbSerialNumber ? &liste->eintrag : NULL;
	}
	else CertFreeCRLContext(liste);
	errno = (int)status->dwError;
	return status->dwError == 0;
}
