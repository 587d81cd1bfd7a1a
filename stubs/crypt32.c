/* Stand-in for Windows' crypt32.dll under Mono (Teil von libcrypt32.so; die Funktionen der
 * Vertrauensprüfung stehen in crypt32_kette.c): CryptQueryObject holt die eingebettete
 * Authenticode-Signatur (PKCS#7) aus der Zertifikatstabelle einer PE-Datei, CryptMsgGetParam gibt
 * sie als CMSG_ENCODED_MESSAGE heraus, CryptDecodeObjectEx dekodiert X509_CERT_POLICIES, dazu
 * Zertifikatsspeicher im Hauptspeicher und Zertifikatskontexte. DER, PKCS#7 und X.509 liest OpenSSL.
 * Mono liest bei SetLastError=true unter Unix errno als letzten Fehler: Fehlercodes gehen deshalb
 * als errno hinaus, unmittelbar vor der Rückkehr gesetzt. */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include <openssl/objects.h>
#include <openssl/pkcs7.h>
#include <openssl/x509.h>
#include <openssl/x509v3.h>
#include "crypt32.h"

#define X509_ASN_ENCODING			0x00000001u
#define PKCS_7_ASN_ENCODING			0x00010000u
#define CERT_QUERY_OBJECT_FILE			1u
#define CERT_QUERY_CONTENT_PKCS7_SIGNED_EMBED	10u
#define CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED (1u << 10)
#define CERT_QUERY_FORMAT_BINARY		1u
#define CERT_QUERY_FORMAT_FLAG_BINARY		(1u << 1)
#define CMSG_ENCODED_MESSAGE			29u
#define X509_CERT_POLICIES			16u
#define CRYPT_DECODE_ALLOC_FLAG			0x8000u
#define CERT_STORE_PROV_MEMORY			2u
#define CERT_STORE_ADD_NEW			1u
#define WIN_CERT_TYPE_PKCS_SIGNED_DATA		2u

#define ERROR_FILE_NOT_FOUND			2u
#define ERROR_PATH_NOT_FOUND			3u
#define ERROR_ACCESS_DENIED			5u
#define ERROR_NOT_ENOUGH_MEMORY			8u
#define ERROR_BAD_FORMAT			11u
#define ERROR_OPEN_FAILED			110u
#define ERROR_MORE_DATA				234u
#define E_INVALIDARG				0x80070057u
#define CRYPT_E_EXISTS				0x80092005u
#define CRYPT_E_NO_MATCH			0x80092009u
#define CRYPT_E_ASN1_BADTAG			0x8009310Bu

/* Was hinter einem HCRYPTMSG steht: der PKCS#7-Block in DER, genau so lang wie seine Kodierung
 * (ohne die Auffüllung der Tabelle auf 8 Bytes). */
typedef struct
{
	unsigned char *daten;
	uint32_t laenge;
} Nachricht;

/* Die Strukturen von X509_CERT_POLICIES wie in wincrypt.h */
typedef struct
{
	uint32_t cbData;
	unsigned char *pbData;
} CRYPT_OBJID_BLOB;

typedef struct
{
	char *pszPolicyQualifierId;
	CRYPT_OBJID_BLOB Qualifier;
} CERT_POLICY_QUALIFIER_INFO;

typedef struct
{
	char *pszPolicyIdentifier;
	uint32_t cPolicyQualifier;
	CERT_POLICY_QUALIFIER_INFO *rgPolicyQualifier;
} CERT_POLICY_INFO;

typedef struct
{
	uint32_t cPolicyInfo;
	CERT_POLICY_INFO *rgPolicyInfo;
} CERT_POLICIES_INFO;

/* Setzt den letzten Fehler und gibt FALSE zurück. */
static int Fehler(uint32_t code)
{
	errno = (int)code;
	return 0;
}

static uint16_t U16(const unsigned char *p)
{
	return (uint16_t)(p[0] | p[1] << 8);
}

static uint32_t U32(const unsigned char *p)
{
	return (uint32_t)p[0] | (uint32_t)p[1] << 8 | (uint32_t)p[2] << 16 | (uint32_t)p[3] << 24;
}

/* Liest genau laenge Bytes ab der Stelle ab; 0, wenn die Datei vorher endet. */
static int Lies(int fd, void *ziel, size_t laenge, off_t ab)
{
	unsigned char *z = ziel;
	while (laenge > 0)
	{
		ssize_t n = pread(fd, z, laenge, ab);
		if (n < 0 && errno == EINTR) continue;
		if (n <= 0) return 0;
		z += n; ab += n; laenge -= (size_t)n;
	}
	return 1;
}

/* UTF-16 (LPCWSTR, so übergibt Mono bei CharSet.Unicode) → UTF-8 für open() */
static char *Utf8(const uint16_t *w)
{
	size_t n = 0;
	while (w[n]) n++;
	char *s = malloc(n * 3 + 1), *z = s;
	if (!s) return NULL;
	for (size_t i = 0; i < n; i++)
	{
		uint32_t c = w[i];
		if (c >= 0xD800 && c < 0xDC00 && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
		if (c < 0x80) *z++ = (char)c;
		else if (c < 0x800) { *z++ = (char)(0xC0 | c >> 6); *z++ = (char)(0x80 | (c & 0x3F)); }
		else if (c < 0x10000)
		{
			*z++ = (char)(0xE0 | c >> 12); *z++ = (char)(0x80 | (c >> 6 & 0x3F));
			*z++ = (char)(0x80 | (c & 0x3F));
		}
		else
		{
			*z++ = (char)(0xF0 | c >> 18); *z++ = (char)(0x80 | (c >> 12 & 0x3F));
			*z++ = (char)(0x80 | (c >> 6 & 0x3F)); *z++ = (char)(0x80 | (c & 0x3F));
		}
	}
	*z = 0;
	return s;
}

/* Holt aus der Zertifikatstabelle (Datenverzeichnis 4, WIN_CERTIFICATE-Einträge) den ersten
 * Eintrag vom Typ PKCS_SIGNED_DATA. 0 bei Erfolg, sonst der Fehlercode: CRYPT_E_NO_MATCH für
 * "keine PE-Datei" und "keine eingebettete Signatur", ERROR_BAD_FORMAT für eine Tabelle, die über
 * das Dateiende reicht oder deren Einträge nicht aufgehen. */
static uint32_t Zertifikatstabelle(int fd, unsigned char **block, uint32_t *laenge)
{
	struct stat st;
	unsigned char dos[64], nt[24 + 112 + 5 * 8];
	if (fstat(fd, &st) != 0 || !Lies(fd, dos, sizeof dos, 0) || dos[0] != 'M' || dos[1] != 'Z')
		return CRYPT_E_NO_MATCH;
	uint32_t pe = U32(dos + 0x3C);
	/* Signatur (4) + COFF-Kopf (20), dann der optionale Kopf */
	if (!Lies(fd, nt, 24 + 2, pe) || memcmp(nt, "PE\0\0", 4) != 0) return CRYPT_E_NO_MATCH;
	uint16_t optgroesse = U16(nt + 20), magie = U16(nt + 24);
	size_t verzeichnis = magie == 0x10B ? 96 : magie == 0x20B ? 112 : 0;
	if (!verzeichnis || optgroesse < verzeichnis + 5 * 8 ||
		!Lies(fd, nt, 24 + verzeichnis + 5 * 8, pe) || U32(nt + 24 + verzeichnis - 4) < 5)
		return CRYPT_E_NO_MATCH;
	/* Bei diesem Verzeichnis ist die "Adresse" ein Dateiversatz. */
	uint32_t ab = U32(nt + 24 + verzeichnis + 4 * 8), groesse = U32(nt + 24 + verzeichnis + 4 * 8 + 4);
	if (ab == 0 || groesse == 0) return CRYPT_E_NO_MATCH;
	if ((uint64_t)ab + groesse > (uint64_t)st.st_size) return ERROR_BAD_FORMAT;
	unsigned char *tabelle = malloc(groesse);
	if (!tabelle) return ERROR_NOT_ENOUGH_MEMORY;
	if (!Lies(fd, tabelle, groesse, ab))
	{
		free(tabelle);
		return ERROR_BAD_FORMAT;
	}
	uint64_t o = 0;
	while (o + 8 <= groesse)
	{
		uint32_t eintrag = U32(tabelle + o);
		if (eintrag < 8 || eintrag > groesse - o) break;
		if (U16(tabelle + o + 6) == WIN_CERT_TYPE_PKCS_SIGNED_DATA)
		{
			*laenge = eintrag - 8;
			memmove(tabelle, tabelle + o + 8, *laenge);
			*block = tabelle;
			return 0;
		}
		o += ((uint64_t)eintrag + 7) & ~(uint64_t)7;
	}
	free(tabelle);
	return o + 8 <= groesse ? ERROR_BAD_FORMAT : CRYPT_E_NO_MATCH;
}

/* Ein Kontext mit eigener Kopie der Kodierung; die Bytes müssen ein X.509-Zertifikat sein. */
static CERT_CONTEXT *Kontext(const unsigned char *roh, uint32_t laenge, void *speicher, uint32_t *code)
{
	const unsigned char *p = roh;
	X509 *x = roh ? d2i_X509(NULL, &p, laenge) : NULL;
	if (!x)
	{
		*code = CRYPT_E_ASN1_BADTAG;
		return NULL;
	}
	X509_free(x);
	CERT_CONTEXT *k = calloc(1, sizeof *k);
	unsigned char *kopie = malloc(laenge);
	if (!k || !kopie)
	{
		free(k); free(kopie);
		*code = ERROR_NOT_ENOUGH_MEMORY;
		return NULL;
	}
	memcpy(kopie, roh, laenge);
	k->dwCertEncodingType = X509_ASN_ENCODING;
	k->pbCertEncoded = kopie;
	k->cbCertEncoded = laenge;
	k->hCertStore = speicher;
	return k;
}

static void KontextFrei(CERT_CONTEXT *k)
{
	if (!k) return;
	free(k->pbCertEncoded);
	free(k);
}

/* Legt ein Zertifikat im Speicher ab. Dieselbe Kodierung schon im Speicher: mit CERT_STORE_ADD_NEW
 * ein Fehler (CRYPT_E_EXISTS), sonst bleibt das vorhandene. 0 bei Erfolg, sonst der Fehlercode. */
static uint32_t Ablegen(Speicher *s, const unsigned char *roh, uint32_t laenge, uint32_t art,
	CERT_CONTEXT **aus)
{
	uint32_t code = 0;
	CERT_CONTEXT *k = Kontext(roh, laenge, s, &code), *da = NULL;
	if (!k) return code;
	for (uint32_t i = 0; i < s->anzahl && !da; i++)
		if (s->zertifikate[i]->cbCertEncoded == laenge && !memcmp(s->zertifikate[i]->pbCertEncoded, roh, laenge))
			da = s->zertifikate[i];
	if (da)
	{
		KontextFrei(k);
		if (art == CERT_STORE_ADD_NEW) return CRYPT_E_EXISTS;
		k = da;
	}
	else
	{
		if (s->anzahl == s->platz)
		{
			uint32_t platz = s->platz ? s->platz * 2 : 8;
			CERT_CONTEXT **neu = realloc(s->zertifikate, platz * sizeof *neu);
			if (!neu)
			{
				KontextFrei(k);
				return ERROR_NOT_ENOUGH_MEMORY;
			}
			s->zertifikate = neu; s->platz = platz;
		}
		s->zertifikate[s->anzahl++] = k;
	}
	/* Der herausgegebene Kontext ist eine eigene Kopie, freizugeben mit CertFreeCertificateContext. */
	if (aus && !(*aus = Kontext(k->pbCertEncoded, k->cbCertEncoded, s, &code))) return code;
	return 0;
}

static void SpeicherFrei(Speicher *s)
{
	if (!s) return;
	for (uint32_t i = 0; i < s->anzahl; i++) KontextFrei(s->zertifikate[i]);
	free(s->zertifikate);
	free(s);
}

/* errno von open() → der Win32-Fehler, den CreateFileW unter Windows gäbe */
static uint32_t Win32Fehler(int e)
{
	switch (e)
	{
	case ENOENT: return ERROR_FILE_NOT_FOUND;
	case ENOTDIR: return ERROR_PATH_NOT_FOUND;
	case EACCES: case EPERM: return ERROR_ACCESS_DENIED;
	case ENOMEM: return ERROR_NOT_ENOUGH_MEMORY;
	default: return ERROR_OPEN_FAILED;
	}
}

/* Nur eine Datei (CERT_QUERY_OBJECT_FILE) mit eingebetteter PKCS#7-Signatur in binärer Form.
 * Ohne Signatur oder bei einer Datei, die keine PE-Datei ist: FALSE mit CRYPT_E_NO_MATCH. Der
 * Speicher enthält die Zertifikate der Nachricht, einen Kontext gibt es für diese Art nicht. */
int CryptQueryObject(uint32_t objektart, const void *objekt, uint32_t inhalte, uint32_t formate,
	uint32_t flags, uint32_t *kodierung, uint32_t *inhalt, uint32_t *format, void **speicher,
	void **nachricht, const void **kontext)
{
	(void)flags;
	if (kodierung) *kodierung = 0;
	if (inhalt) *inhalt = 0;
	if (format) *format = 0;
	if (speicher) *speicher = NULL;
	if (nachricht) *nachricht = NULL;
	if (kontext) *kontext = NULL;
	if (objektart != CERT_QUERY_OBJECT_FILE || !objekt) return Fehler(E_INVALIDARG);
	if (!(inhalte & CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED) || !(formate & CERT_QUERY_FORMAT_FLAG_BINARY))
		return Fehler(CRYPT_E_NO_MATCH);

	char *pfad = Utf8(objekt);
	if (!pfad) return Fehler(ERROR_NOT_ENOUGH_MEMORY);
	int fd = open(pfad, O_RDONLY | O_CLOEXEC);
	uint32_t code = fd < 0 ? Win32Fehler(errno) : 0;
	free(pfad);
	if (fd < 0) return Fehler(code);
	unsigned char *block = NULL;
	uint32_t laenge = 0;
	code = Zertifikatstabelle(fd, &block, &laenge);
	close(fd);
	if (code) return Fehler(code);

	const unsigned char *p = block;
	PKCS7 *p7 = d2i_PKCS7(NULL, &p, laenge);
	Nachricht *n = malloc(sizeof *n);
	Speicher *s = speicher ? calloc(1, sizeof *s) : NULL;
	if (!p7 || !PKCS7_type_is_signed(p7)) code = CRYPT_E_ASN1_BADTAG;
	else if (!n || (speicher && !s)) code = ERROR_NOT_ENOUGH_MEMORY;
	if (code)
	{
		PKCS7_free(p7); free(block); free(n); free(s);
		return Fehler(code);
	}
	n->daten = block;
	n->laenge = (uint32_t)(p - block);
	STACK_OF(X509) *zertifikate = p7->d.sign->cert;
	for (int i = 0; s && i < sk_X509_num(zertifikate); i++)
	{
		unsigned char *roh = NULL;
		int l = i2d_X509(sk_X509_value(zertifikate, i), &roh);
		if (l > 0) Ablegen(s, roh, (uint32_t)l, 0, NULL);
		OPENSSL_free(roh);
	}
	PKCS7_free(p7);

	if (kodierung) *kodierung = X509_ASN_ENCODING | PKCS_7_ASN_ENCODING;
	if (inhalt) *inhalt = CERT_QUERY_CONTENT_PKCS7_SIGNED_EMBED;
	if (format) *format = CERT_QUERY_FORMAT_BINARY;
	if (speicher) *speicher = s;
	if (nachricht) *nachricht = n;
	else
	{
		free(n->daten);
		free(n);
	}
	return 1;
}

/* Nur CMSG_ENCODED_MESSAGE: ohne Puffer die Größe, sonst die Bytes (zu kleiner Puffer:
 * ERROR_MORE_DATA mit der nötigen Größe). */
int CryptMsgGetParam(void *nachricht, uint32_t art, uint32_t index, void *daten, uint32_t *laenge)
{
	Nachricht *n = nachricht;
	(void)index;
	if (!n || !laenge || art != CMSG_ENCODED_MESSAGE) return Fehler(E_INVALIDARG);
	uint32_t platz = *laenge;
	*laenge = n->laenge;
	if (!daten) return 1;
	if (platz < n->laenge) return Fehler(ERROR_MORE_DATA);
	memcpy(daten, n->daten, n->laenge);
	return 1;
}

int CryptMsgClose(void *nachricht)
{
	Nachricht *n = nachricht;
	if (n)
	{
		free(n->daten);
		free(n);
	}
	return 1;
}

/* Nur CERT_STORE_PROV_MEMORY: ein neuer, leerer Speicher; ein anderer Anbieter ist hier nicht
 * vorhanden (ERROR_FILE_NOT_FOUND). */
void *CertOpenStore(const char *anbieter, uint32_t kodierung, void *krypto, uint32_t flags, const void *para)
{
	(void)kodierung; (void)krypto; (void)flags; (void)para;
	if ((uintptr_t)anbieter != CERT_STORE_PROV_MEMORY)
	{
		errno = (int)ERROR_FILE_NOT_FOUND;
		return NULL;
	}
	Speicher *s = calloc(1, sizeof *s);
	if (!s) errno = (int)ERROR_NOT_ENOUGH_MEMORY;
	return s;
}

int CertCloseStore(void *speicher, uint32_t flags)
{
	(void)flags;
	SpeicherFrei(speicher);
	return 1;
}

int CertAddEncodedCertificateToStore(void *speicher, uint32_t kodierung, const unsigned char *roh,
	uint32_t laenge, uint32_t art, CERT_CONTEXT **kontext)
{
	(void)kodierung;
	if (kontext) *kontext = NULL;
	if (!speicher) return Fehler(E_INVALIDARG);
	uint32_t code = Ablegen(speicher, roh, laenge, art, kontext);
	return code ? Fehler(code) : 1;
}

CERT_CONTEXT *CertCreateCertificateContext(uint32_t kodierung, const unsigned char *roh, uint32_t laenge)
{
	uint32_t code = 0;
	(void)kodierung;
	CERT_CONTEXT *k = Kontext(roh, laenge, NULL, &code);
	if (!k) errno = (int)code;
	return k;
}

int CertFreeCertificateContext(CERT_CONTEXT *kontext)
{
	KontextFrei(kontext);
	return 1;
}

/* Kodierung eines Qualifiers (der Wert hinter seiner OID) wie im Zertifikat; mit ziel == NULL nur
 * die Länge. */
static int Qualifier(const POLICYQUALINFO *q, unsigned char **ziel)
{
	switch (OBJ_obj2nid(q->pqualid))
	{
	case NID_id_qt_cps: return i2d_ASN1_IA5STRING(q->d.cpsuri, ziel);
	case NID_id_qt_unotice: return i2d_USERNOTICE(q->d.usernotice, ziel);
	default: return i2d_ASN1_TYPE(q->d.other, ziel);
	}
}

/* Eine OID als Punktschreibweise ab ziel + ende (mit ziel == NULL nur gezählt); gibt die belegten
 * Bytes samt Endnull zurück. */
static size_t Kennung(const ASN1_OBJECT *oid, unsigned char *ziel, size_t ende, char **feld)
{
	int n = OBJ_obj2txt(NULL, 0, oid, 1);
	if (n < 0) n = 0;
	if (ziel)
	{
		OBJ_obj2txt((char *)ziel + ende, n + 1, oid, 1);
		*feld = (char *)ziel + ende;
	}
	return (size_t)n + 1;
}

static int Anzahl(const STACK_OF(POLICYQUALINFO) *q)
{
	return q ? sk_POLICYQUALINFO_num(q) : 0;
}

/* Baut den CERT_POLICIES_INFO-Block in ziel (mit ziel == NULL nur die Größe): erst die Strukturen
 * (alle auf Zeigerbreite ausgerichtet), dahinter Kennungen und Qualifier-Bytes. */
static size_t Richtlinienblock(const CERTIFICATEPOLICIES *pol, unsigned char *ziel)
{
	int n = sk_POLICYINFO_num(pol), qualifier = 0;
	for (int i = 0; i < n; i++) qualifier += Anzahl(sk_POLICYINFO_value(pol, i)->qualifiers);
	size_t ende = sizeof(CERT_POLICIES_INFO) + n * sizeof(CERT_POLICY_INFO);
	size_t q = ende;		/* Versatz des nächsten CERT_POLICY_QUALIFIER_INFO */
	ende += qualifier * sizeof(CERT_POLICY_QUALIFIER_INFO);
	CERT_POLICY_INFO *info = NULL;
	if (ziel)
	{
		memset(ziel, 0, ende);
		CERT_POLICIES_INFO *kopf = (CERT_POLICIES_INFO *)ziel;
		info = (CERT_POLICY_INFO *)(ziel + sizeof *kopf);
		kopf->cPolicyInfo = (uint32_t)n;
		kopf->rgPolicyInfo = n ? info : NULL;
	}
	for (int i = 0; i < n; i++)
	{
		const POLICYINFO *pi = sk_POLICYINFO_value(pol, i);
		ende += Kennung(pi->policyid, ziel, ende, ziel ? &info[i].pszPolicyIdentifier : NULL);
		int m = Anzahl(pi->qualifiers);
		if (ziel && m)
		{
			info[i].cPolicyQualifier = (uint32_t)m;
			info[i].rgPolicyQualifier = (CERT_POLICY_QUALIFIER_INFO *)(ziel + q);
		}
		for (int j = 0; j < m; j++, q += sizeof(CERT_POLICY_QUALIFIER_INFO))
		{
			const POLICYQUALINFO *pq = sk_POLICYQUALINFO_value(pi->qualifiers, j);
			CERT_POLICY_QUALIFIER_INFO *qi = ziel ? (CERT_POLICY_QUALIFIER_INFO *)(ziel + q) : NULL;
			ende += Kennung(pq->pqualid, ziel, ende, qi ? &qi->pszPolicyQualifierId : NULL);
			int l = Qualifier(pq, NULL);
			if (l < 0) l = 0;
			if (qi && l)
			{
				unsigned char *p = ziel + ende;
				qi->Qualifier.pbData = p;
				qi->Qualifier.cbData = (uint32_t)Qualifier(pq, &p);
			}
			ende += (size_t)l;
		}
	}
	return ende;
}

/* Nur X509_CERT_POLICIES (16). Mit CRYPT_DECODE_ALLOC_FLAG ein Block aus malloc, den der Aufrufer
 * mit LocalFree (im Stand-in free) freigibt; pDecodePara (eigene Zuteilung) wird nicht beachtet. */
int CryptDecodeObjectEx(uint32_t kodierung, const char *art, const unsigned char *roh, uint32_t laenge,
	uint32_t flags, const void *para, void *ziel, uint32_t *zielLaenge)
{
	(void)kodierung; (void)para;
	if ((uintptr_t)art != X509_CERT_POLICIES) return Fehler(ERROR_FILE_NOT_FOUND);
	if (!roh || !zielLaenge || ((flags & CRYPT_DECODE_ALLOC_FLAG) && !ziel)) return Fehler(E_INVALIDARG);
	const unsigned char *p = roh;
	CERTIFICATEPOLICIES *pol = d2i_CERTIFICATEPOLICIES(NULL, &p, laenge);
	if (!pol) return Fehler(CRYPT_E_ASN1_BADTAG);
	size_t groesse = Richtlinienblock(pol, NULL);
	uint32_t code = 0;
	unsigned char *block = NULL;
	if (flags & CRYPT_DECODE_ALLOC_FLAG)
	{
		if (!(block = malloc(groesse))) code = ERROR_NOT_ENOUGH_MEMORY;
		else *(void **)ziel = block;
	}
	else if (ziel && *zielLaenge < groesse) code = ERROR_MORE_DATA;
	else block = ziel;
	if (block) Richtlinienblock(pol, block);
	if (!code || code == ERROR_MORE_DATA) *zielLaenge = (uint32_t)groesse;
	CERTIFICATEPOLICIES_free(pol);
	return code ? Fehler(code) : 1;
}
