/* Stand-in for Windows' wintrust.dll under Mono: WinVerifyTrust (Authenticode, generic verify v2)
 * gibt die Prüfung an Debians osslsigncode ab (verify, ohne Netz) und bildet dessen Ausgabe auf die
 * Codes von WinVerifyTrust ab; vertraut werden die Wurzeln der System-CA-Datei und die der Datei,
 * die die Umgebungsvariable FILETORRAVO_CA_DATEI nennt. Nach einem gültigen Urteil stehen Signierer,
 * Kette (aus dem PKCS#7 der Datei, gegen dieselben CA-Dateien gebaut) und Prüfzeit in den
 * Anbieterdaten (WTHelperProvDataFromStateData, WTHelperGetProvSignerFromChain). Eine
 * Katalogdatenbank gibt es hier nicht: die Katalogsuche (CryptCATAdmin*) findet keinen Katalog.
 * Strukturen im Layout von wintrust.h/mscat.h für 64 Bit (DWORD = uint32_t). */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>
#include <openssl/pkcs7.h>
#include <openssl/evp.h>
#include <openssl/x509.h>
#include <openssl/x509v3.h>
#include "crypt32.h"

#define SYSTEM_CA "/etc/ssl/certs/ca-certificates.crt"
#define CA_VARIABLE "FILETORRAVO_CA_DATEI"

#define WTD_CHOICE_FILE 1u
#define WTD_CHOICE_CATALOG 2u
#define WTD_STATEACTION_VERIFY 1u
#define WTD_STATEACTION_CLOSE 2u

#define TRUST_E_SUBJECT_FORM_UNKNOWN 0x800B0003u
#define TRUST_E_NOSIGNATURE 0x800B0100u
#define CERT_E_EXPIRED 0x800B0101u
#define CERT_E_UNTRUSTEDROOT 0x800B0109u
#define CERT_E_CHAINING 0x800B010Au
#define TRUST_E_FAIL 0x800B010Bu
#define CERT_E_WRONG_USAGE 0x800B0110u
#define TRUST_E_TIME_STAMP 0x80096005u
#define TRUST_E_BAD_DIGEST 0x80096010u
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NOT_FOUND 1168

typedef struct { uint32_t nieder, hoch; } FILETIME_;

typedef struct
{
	uint32_t cbStruct;
	void *pPolicyCallbackData, *pSIPClientData;
	uint32_t dwUIChoice, fdwRevocationChecks, dwUnionChoice;
	void *pInfo;
	uint32_t dwStateAction;
	void *hWVTStateData;
	uint16_t *pwszURLReference;
	uint32_t dwProvFlags, dwUIContext;
	void *pSignatureSettings;
} WINTRUST_DATA;

typedef struct
{
	uint32_t cbStruct;
	const uint16_t *pcwszFilePath;
	void *hFile, *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct
{
	uint32_t cbStruct, dwCatalogVersion;
	const uint16_t *pcwszCatalogFilePath, *pcwszMemberTag, *pcwszMemberFilePath;
	void *hMemberFile;
	uint8_t *pbCalculatedFileHash;
	uint32_t cbCalculatedFileHash;
	void *pcCatalogContext, *hCatAdmin;
} WINTRUST_CATALOG_INFO;

typedef struct
{
	uint32_t cbStruct;
	CERT_CONTEXT *pCert;
	int32_t fCommercial, fTrustedRoot, fSelfSigned, fTestCert;
	uint32_t dwRevokedReason, dwConfidence, dwError;
	void *pTrustListContext;
	int32_t fTrustListSignerCert;
	void *pCtlContext;
	uint32_t dwCtlError;
	int32_t fIsCyclic;
	void *pChainElement;
} CRYPT_PROVIDER_CERT;

typedef struct CRYPT_PROVIDER_SGNR
{
	uint32_t cbStruct;
	FILETIME_ sftVerifyAsOf;
	uint32_t csCertChain;
	CRYPT_PROVIDER_CERT *pasCertChain;
	uint32_t dwSignerType;
	void *psSigner;
	uint32_t dwError, csCounterSigners;
	struct CRYPT_PROVIDER_SGNR *pasCounterSigners;
	void *pChainContext;
} CRYPT_PROVIDER_SGNR;

/* Was hWVTStateData hält; die Anbieterdaten (CRYPT_PROVIDER_DATA) liest der Aufrufer nicht selbst,
 * er reicht sie nur an WTHelperGetProvSignerFromChain weiter. */
typedef struct
{
	int hatSignierer;
	CRYPT_PROVIDER_SGNR signierer, zeitstempel;
	CRYPT_PROVIDER_CERT *glieder;
	CERT_CONTEXT *kontexte;
} Zustand;

static char *Utf8(const uint16_t *w)
{
	size_t n = 0, i = 0;
	if (!w) return NULL;
	while (w[n]) n++;
	char *s = malloc(n * 3 + 1), *p = s;
	for (; i < n; i++)
	{
		uint32_t c = w[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
		if (c < 0x80) *p++ = c;
		else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
		else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | ((c >> 12) & 0x3F); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
	}
	*p = 0;
	return s;
}

static FILETIME_ Dateizeit(time_t t)
{
	uint64_t f = ((uint64_t)t + 11644473600ull) * 10000000ull;
	FILETIME_ z = { (uint32_t)f, (uint32_t)(f >> 32) };
	return z;
}

/* Die CA-Dateien als eine Datei für osslsigncode (es nimmt nur ein -CAfile): im Speicher
 * (memfd), dem Kindprozess als fd 3 gegeben; -1 ohne Variable, dann gilt die System-CA-Datei. */
static int CaDatei(void)
{
	const char *zusatz = getenv(CA_VARIABLE);
	if (!zusatz || !*zusatz) return -1;
	int fd = memfd_create("filetorravo-ca", MFD_CLOEXEC);
	if (fd < 0) return -1;
	const char *quellen[2] = { SYSTEM_CA, zusatz };
	char puffer[65536];
	for (int i = 0; i < 2; i++)
	{
		FILE *q = fopen(quellen[i], "rb");
		size_t n;
		if (!q) continue;
		while ((n = fread(puffer, 1, sizeof puffer, q)) > 0) if (write(fd, puffer, n) < 0) break;
		if (write(fd, "\n", 1) < 0) { }
		fclose(q);
	}
	return fd;
}

/* osslsigncode verify laufen lassen; Standard- und Fehlerausgabe zusammen, NUL-terminiert. */
static char *Osslsigncode(const char *datei, const char *katalog, int cafd)
{
	const char *ca = cafd < 0 ? SYSTEM_CA : "/dev/fd/3";
	const char *arg[20];
	int n = 0, rohr[2];
	arg[n++] = "osslsigncode"; arg[n++] = "verify"; arg[n++] = "-in"; arg[n++] = datei;
	if (katalog) { arg[n++] = "-catalog"; arg[n++] = katalog; }
	arg[n++] = "-index"; arg[n++] = "0";
	arg[n++] = "-CAfile"; arg[n++] = ca; arg[n++] = "-TSA-CAfile"; arg[n++] = ca;
	arg[n++] = "-ignore-crl"; arg[n] = NULL;
	if (pipe(rohr) < 0) return NULL;
	posix_spawn_file_actions_t fa;
	posix_spawn_file_actions_init(&fa);
	posix_spawn_file_actions_addopen(&fa, 0, "/dev/null", O_RDONLY, 0);
	if (cafd >= 0) posix_spawn_file_actions_adddup2(&fa, cafd, 3);
	posix_spawn_file_actions_adddup2(&fa, rohr[1], 1);
	posix_spawn_file_actions_adddup2(&fa, rohr[1], 2);
	posix_spawn_file_actions_addclose(&fa, rohr[0]);
	posix_spawn_file_actions_addclose(&fa, rohr[1]);
	extern char **environ;
	pid_t pid;
	int ok = posix_spawnp(&pid, "osslsigncode", &fa, NULL, (char *const *)arg, environ) == 0;
	posix_spawn_file_actions_destroy(&fa);
	close(rohr[1]);
	size_t laenge = 0, platz = 8192;
	char *text = malloc(platz);
	ssize_t r;
	while (ok && (r = read(rohr[0], text + laenge, platz - laenge - 1)) != 0)
	{
		if (r < 0) { if (errno == EINTR) continue; break; }
		laenge += r;
		if (platz - laenge < 2) text = realloc(text, platz *= 2);
	}
	close(rohr[0]);
	if (ok) while (waitpid(pid, NULL, 0) < 0 && errno == EINTR) { }
	if (!ok) { free(text); return NULL; }
	text[laenge] = 0;
	return text;
}

/* Ausgabe von osslsigncode → Ergebnis von WinVerifyTrust */
static uint32_t Urteil(const char *a)
{
	if (strstr(a, "Initialization error or unsupported input file type")) return TRUST_E_SUBJECT_FORM_UNKNOWN;
	if (strstr(a, "No signature found")) return TRUST_E_NOSIGNATURE;
	if (strstr(a, "MISMATCH")) return TRUST_E_BAD_DIGEST;
	if (strstr(a, "Signature verification: ok") && strstr(a, "\nSucceeded")) return 0;
	if (strstr(a, "Timestamp Server Signature verification: failed")) return TRUST_E_TIME_STAMP;
	if (strstr(a, "certificate has expired") || strstr(a, "certificate is not yet valid")) return CERT_E_EXPIRED;
	if (strstr(a, "self-signed certificate")) return CERT_E_UNTRUSTEDROOT;
	if (strstr(a, "unable to get local issuer certificate") || strstr(a, "unable to get issuer certificate")) return CERT_E_CHAINING;
	if (strstr(a, "unsupported certificate purpose")) return CERT_E_WRONG_USAGE;
	return TRUST_E_FAIL;
}

/* "Signature verification time: May 20 18:40:00 2020 GMT" – die Zeit des angenommenen Zeitstempels */
static int Pruefzeit(const char *a, time_t *zeit)
{
	static const char monate[] = "JanFebMarAprMayJunJulAugSepOctNovDec";
	const char *p = strstr(a, "Timestamp Server Signature verification: ok") ? strstr(a, "Signature verification time: ") : NULL;
	char mon[4];
	struct tm t = { 0 };
	if (!p || sscanf(p + 29, "%3s %d %d:%d:%d %d", mon, &t.tm_mday, &t.tm_hour, &t.tm_min, &t.tm_sec, &t.tm_year) != 6) return 0;
	const char *m = strstr(monate, mon);
	if (!m || strlen(mon) != 3) return 0;
	t.tm_mon = (m - monate) / 3;
	t.tm_year -= 1900;
	*zeit = timegm(&t);
	return 1;
}

static unsigned char *Lies(int fd, off_t ab, size_t laenge)
{
	unsigned char *b = malloc(laenge ? laenge : 1);
	size_t n = 0;
	while (n < laenge)
	{
		ssize_t r = pread(fd, b + n, laenge - n, ab + n);
		if (r <= 0) { free(b); return NULL; }
		n += r;
	}
	return b;
}

/* Das PKCS#7 der Datei: aus der Zertifikatstabelle einer PE-Datei, sonst (Katalog) die ganze Datei. */
static PKCS7 *Signaturblock(const char *pfad)
{
	int fd = open(pfad, O_RDONLY);
	if (fd < 0) return NULL;
	PKCS7 *p7 = NULL;
	unsigned char *kopf = Lies(fd, 0, 64), *b = NULL;
	off_t ab = 0;
	size_t laenge = 0;
	if (kopf && kopf[0] == 'M' && kopf[1] == 'Z')
	{
		uint32_t pe = kopf[0x3C] | kopf[0x3D] << 8 | kopf[0x3E] << 16 | (uint32_t)kopf[0x3F] << 24;
		unsigned char *nt = Lies(fd, pe, 24 + 112 + 5 * 8);
		if (nt && !memcmp(nt, "PE\0\0", 4))
		{
			unsigned char *v = nt + 24 + ((nt[24] | nt[25] << 8) == 0x20B ? 112 : 96) + 4 * 8;
			uint32_t o = v[0] | v[1] << 8 | v[2] << 16 | (uint32_t)v[3] << 24;
			uint32_t g = v[4] | v[5] << 8 | v[6] << 16 | (uint32_t)v[7] << 24;
			if (o && g > 8 && g < (128u << 20)) { ab = o + 8; laenge = g - 8; }
		}
		free(nt);
	}
	else if (kopf)
	{
		off_t ende = lseek(fd, 0, SEEK_END);
		if (ende > 0 && ende < (64 << 20)) laenge = ende;
	}
	if (laenge && (b = Lies(fd, ab, laenge)))
	{
		const unsigned char *p = b;
		p7 = d2i_PKCS7(NULL, &p, laenge);
	}
	free(b);
	free(kopf);
	close(fd);
	return p7;
}

/* Signierer und Kette (Signierer zuerst) in den Zustand; die Kette wird zur Prüfzeit gegen die
 * CA-Dateien gebaut, mit den Zertifikaten des Signaturblocks als Zwischenglieder. */
static int NichtsZuruecken(int ok, X509_STORE_CTX *k) { (void)ok; (void)k; return 1; }

static void Signierer(Zustand *z, const char *pfad, time_t zeit)
{
	PKCS7 *p7 = Signaturblock(pfad);
	if (!p7 || !PKCS7_type_is_signed(p7)) { PKCS7_free(p7); return; }
	STACK_OF(X509) *sig = PKCS7_get0_signers(p7, NULL, 0);
	X509_STORE *st = X509_STORE_new();
	X509_STORE_CTX *k = X509_STORE_CTX_new();
	const char *zusatz = getenv(CA_VARIABLE);
	X509_STORE_load_file(st, SYSTEM_CA);
	if (zusatz && *zusatz) X509_STORE_load_file(st, zusatz);
	X509_STORE_set_verify_cb(st, NichtsZuruecken);
	if (sig && sk_X509_num(sig) > 0 && X509_STORE_CTX_init(k, st, sk_X509_value(sig, 0), p7->d.sign->cert))
	{
		X509_STORE_CTX_set_time(k, 0, zeit);
		X509_verify_cert(k);
		STACK_OF(X509) *kette = X509_STORE_CTX_get1_chain(k);
		int n = kette ? sk_X509_num(kette) : 0;
		z->glieder = calloc(n + 1, sizeof(CRYPT_PROVIDER_CERT));
		z->kontexte = calloc(n + 1, sizeof(CERT_CONTEXT));
		for (int i = 0; i < n; i++)
		{
			CERT_CONTEXT *c = &z->kontexte[i];
			unsigned char *roh = NULL;
			int laenge = i2d_X509(sk_X509_value(kette, i), &roh);
			c->dwCertEncodingType = 0x00010001u;
			c->pbCertEncoded = malloc(laenge > 0 ? laenge : 1);
			c->cbCertEncoded = laenge > 0 ? laenge : 0;
			if (laenge > 0) memcpy(c->pbCertEncoded, roh, laenge);
			OPENSSL_free(roh);
			z->glieder[i].cbStruct = sizeof(CRYPT_PROVIDER_CERT);
			z->glieder[i].pCert = c;
			z->glieder[i].fSelfSigned = i == n - 1 && (X509_get_extension_flags(sk_X509_value(kette, i)) & EXFLAG_SS) != 0;
			z->glieder[i].fTrustedRoot = z->glieder[i].fSelfSigned;
		}
		z->signierer.csCertChain = n;
		z->signierer.pasCertChain = z->glieder;
		z->hatSignierer = n > 0;
		sk_X509_pop_free(kette, X509_free);
	}
	X509_STORE_CTX_free(k);
	X509_STORE_free(st);
	sk_X509_free(sig);
	PKCS7_free(p7);
}

static void ZustandFrei(Zustand *z)
{
	if (!z) return;
	for (uint32_t i = 0; z->kontexte && i < z->signierer.csCertChain; i++) free(z->kontexte[i].pbCertEncoded);
	free(z->kontexte);
	free(z->glieder);
	free(z);
}

int32_t WinVerifyTrust(void *fenster, const void *aktion, WINTRUST_DATA *d)
{
	(void)fenster; (void)aktion;
	if (!d) return (int32_t)0x80070057u;
	if (d->dwStateAction == WTD_STATEACTION_CLOSE)
	{
		ZustandFrei(d->hWVTStateData);
		d->hWVTStateData = NULL;
		return 0;
	}
	char *datei = NULL, *katalog = NULL;
	if (d->dwUnionChoice == WTD_CHOICE_FILE && d->pInfo)
		datei = Utf8(((WINTRUST_FILE_INFO *)d->pInfo)->pcwszFilePath);
	else if (d->dwUnionChoice == WTD_CHOICE_CATALOG && d->pInfo)
	{
		datei = Utf8(((WINTRUST_CATALOG_INFO *)d->pInfo)->pcwszMemberFilePath);
		katalog = Utf8(((WINTRUST_CATALOG_INFO *)d->pInfo)->pcwszCatalogFilePath);
	}
	if (!datei) { free(katalog); return (int32_t)0x80070057u; }
	uint32_t code;
	Zustand *z = calloc(1, sizeof(Zustand));
	int fd = open(datei, O_RDONLY);
	if (fd < 0) code = 0x80070000u | (errno == EACCES ? 5u : errno == ENOENT ? 2u : 31u);
	else
	{
		close(fd);
		int ca = CaDatei();
		char *ausgabe = Osslsigncode(datei, katalog, ca);
		if (ca >= 0) close(ca);
		code = ausgabe ? Urteil(ausgabe) : TRUST_E_FAIL;
		if (code == 0)
		{
			time_t zeit = time(NULL);
			int mitZeit = Pruefzeit(ausgabe, &zeit);
			z->signierer.cbStruct = sizeof(CRYPT_PROVIDER_SGNR);
			z->signierer.sftVerifyAsOf = Dateizeit(zeit);
			if (mitZeit)
			{
				z->zeitstempel.cbStruct = sizeof(CRYPT_PROVIDER_SGNR);
				z->zeitstempel.sftVerifyAsOf = z->signierer.sftVerifyAsOf;
				z->signierer.csCounterSigners = 1;
				z->signierer.pasCounterSigners = &z->zeitstempel;
			}
			Signierer(z, katalog ? katalog : datei, zeit);
		}
		free(ausgabe);
	}
	free(datei);
	free(katalog);
	if (d->dwStateAction == WTD_STATEACTION_VERIFY) d->hWVTStateData = z;
	else ZustandFrei(z);
	return (int32_t)code;
}

void *WTHelperProvDataFromStateData(void *zustand)
{
	return zustand;
}

CRYPT_PROVIDER_SGNR *WTHelperGetProvSignerFromChain(void *daten, uint32_t signierer, int32_t gegen, uint32_t gegenIndex)
{
	Zustand *z = daten;
	if (!z || !z->hatSignierer || signierer != 0) return NULL;
	if (!gegen) return &z->signierer;
	return gegenIndex < z->signierer.csCounterSigners ? &z->zeitstempel : NULL;
}

/* Katalogverwaltung: ohne Katalogdatenbank nur Griff und Dateihash. */
int32_t CryptCATAdminAcquireContext(void **verwaltung, const void *subsystem, uint32_t flags)
{
	(void)subsystem; (void)flags;
	if (!verwaltung) { errno = 87; return 0; }
	*verwaltung = malloc(1);
	return 1;
}

/* SHA-1 über den Dateiinhalt (Windows nimmt bei PE-Dateien den Authenticode-Hash; ohne
 * Katalogdatenbank trifft der Wert hier ohnehin keinen Katalog). Der Griff ist unter Mono der fd. */
int32_t CryptCATAdminCalcHashFromFileHandle(intptr_t datei, uint32_t *laenge, uint8_t *hash, uint32_t flags)
{
	(void)flags;
	if (!laenge) { errno = 87; return 0; }
	if (!hash || *laenge < 20) { *laenge = 20; errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
	EVP_MD_CTX *c = EVP_MD_CTX_new();
	unsigned char puffer[65536];
	off_t ab = 0;
	ssize_t r;
	EVP_DigestInit_ex(c, EVP_sha1(), NULL);
	while ((r = pread((int)datei, puffer, sizeof puffer, ab)) > 0) { EVP_DigestUpdate(c, puffer, r); ab += r; }
	if (r == 0) EVP_DigestFinal_ex(c, hash, NULL);
	EVP_MD_CTX_free(c);
	if (r < 0) { errno = 30; return 0; }
	*laenge = 20;
	return 1;
}

void *CryptCATAdminEnumCatalogFromHash(void *verwaltung, const uint8_t *hash, uint32_t laenge, uint32_t flags, void **vorher)
{
	(void)verwaltung; (void)hash; (void)laenge; (void)flags; (void)vorher;
	errno = ERROR_NOT_FOUND;
	return NULL;
}

int32_t CryptCATCatalogInfoFromContext(void *katalog, void *info, uint32_t flags)
{
	(void)katalog; (void)info; (void)flags;
	errno = 87;
	return 0;
}

int32_t CryptCATAdminReleaseCatalogContext(void *verwaltung, void *katalog, uint32_t flags)
{
	(void)verwaltung; (void)katalog; (void)flags;
	return 1;
}

int32_t CryptCATAdminReleaseContext(void *verwaltung, uint32_t flags)
{
	(void)flags;
	free(verwaltung);
	return 1;
}
